/*
 * Describes a meta item type by name and type text, with recursion, instance and label settings.
 */
using System;

namespace TestSyncLibrary.Common.Dto;

public class MetaItemTypeDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Type { get; set; }
    public bool IsRecursive { get; set; }
    public bool AllowInstance { get; set; }
    public string Label { get; set; }
}
