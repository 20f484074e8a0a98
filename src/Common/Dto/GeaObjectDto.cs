namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// Common presentation data of enterprise-frame objects: meta items, perspectives, enterprises, business questions.
/// </summary>
public class GeaObjectDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string Description { get; set; }
    public string DisplayName { get; set; }
    public string SignificantName { get; set; }
    public int SignificantWordId { get; set; }
    public ImageDto Image { get; set; }
    public string Color { get; set; }
    public string BorderColor { get; set; }
    public ShapeDto Shape { get; set; }
    public string Style { get; set; }
    public IList<StatusDto> Status { get; set; }
}
