/*
 * Links an item to a word by non-nullable ids; WordPurpose here is text, not an int.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class ItemWordDto
{
    public int Id { get; set; }
    public int ItemId { get; set; }
    public int WordId { get; set; }
    public string WordPurpose { get; set; }
    public IList<StatusDto> Status { get; set; }
}
