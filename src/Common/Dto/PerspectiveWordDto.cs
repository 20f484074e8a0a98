/*
 * Links a perspective to a word by non-nullable ids; WordPurpose is text.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class PerspectiveWordDto
{
    public int Id { get; set; }
    public int PerspectiveId { get; set; }
    public int WordId { get; set; }
    public string WordPurpose { get; set; }
    public IList<StatusDto> Status { get; set; }
}
