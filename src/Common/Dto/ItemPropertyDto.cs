/*
 * Holds one property value on an item, with its word text, object items, nested definition, export
 * id and validated flag.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class ItemPropertyDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int ItemId { get; set; }
    public int MetaItemPropertyId { get; set; }
    public IList<StatusDto> Status { get; set; }

    public string PropertyValueWord { get; set; }
    public IList<ObjectItemDto> PropertyValueItems { get; set; }
    /// <summary>
    /// Nested definition; null unless a caller fills it.
    /// </summary>
    public MetaItemPropertyDto MetaItemProperty { get; set; }

    public int ExportId { get; set; }
    public bool IsValidated { get; set; }
}
