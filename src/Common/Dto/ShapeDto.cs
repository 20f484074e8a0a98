namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// A shape that items and meta items are drawn with.
/// </summary>
public class ShapeDto
{
    public int? Id { get; set; }
    public string Geometry { get; set; }
    public string Properties { get; set; }
    public int ParentId { get; set; }
    public IList<StatusDto> Status { get; set; }
}
