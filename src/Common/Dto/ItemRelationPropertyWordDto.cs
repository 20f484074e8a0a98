/*
 * Ties an item relation property to a word or object item ids; WordId is nullable, WordPurpose an
 * int.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class ItemRelationPropertyWordDto
{
    public int Id { get; set; }
    public int ItemRelationPropertyId { get; set; }
    public int? WordId { get; set; }
    public string ObjectItemIds { get; set; }
    public int WordPurpose { get; set; }
    public List<StatusDto> Status { get; set; }
}
