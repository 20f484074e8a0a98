/*
 * Pairs a source and target perspective id with a status list.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class RelaventRelationDto
{
    public int Id { get; set; }
    public int FromPerspectiveId { get; set; }
    public int ToPerspectiveId { get; set; }
    public IList<StatusDto> Status { get; set; }
}
