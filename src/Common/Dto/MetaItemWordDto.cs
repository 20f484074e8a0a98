/*
 * Links a meta item to a word by non-nullable ids; WordPurpose is text.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class MetaItemWordDto
{
    public int Id { get; set; }
    public int MetaItemId { get; set; }
    public int WordId { get; set; }
    public string WordPurpose { get; set; }
    public IList<StatusDto> Status { get; set; }
}
