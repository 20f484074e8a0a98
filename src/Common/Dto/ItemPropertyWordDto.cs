/*
 * Ties an item property to a word or object item ids; WordPurpose is an int and Status a List, not
 * IList.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class ItemPropertyWordDto
{
    public int Id { get; set; }
    public int ItemPropertyId { get; set; }
    public int? WordId { get; set; }
    public string ObjectItemIds { get; set; }
    public int WordPurpose { get; set; }
    public List<StatusDto> Status { get; set; }
}
