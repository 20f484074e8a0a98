namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// One entry of a Status JSON array; Status comes first, as the soft-delete filter '%":4,%' reads it.
/// </summary>
public class StatusDto
{
    public int Status { get; set; }
    public string Date { get; set; }
    public int? UserId { get; set; }
}
