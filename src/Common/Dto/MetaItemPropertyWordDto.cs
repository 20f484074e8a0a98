/*
 * Links a meta item property to a word or object item ids; WordId is nullable and WordPurpose is
 * text.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class MetaItemPropertyWordDto
{
    public int Id { get; set; }
    public int MetaItemPropertyId { get; set; }
    public int? WordId { get; set; }
    public string ObjectItemIds { get; set; }
    public string WordPurpose { get; set; }
    public IList<StatusDto> Status { get; set; }
}
