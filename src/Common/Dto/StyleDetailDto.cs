namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// A style JSON resolved to colours and to the shape and image it names; an id of 0 means none.
/// </summary>
public class StyleDetailDto
{
    public string Color { get; set; }
    public string BorderColor { get; set; }
    public int? ShapeId { get; set; }
    public ShapeDto Shape { get; set; }
    public int? ImageId { get; set; }
    public ImageDto Image { get; set; }
}

/// <summary>
/// Links a shape to a word that is used for the purpose given.
/// </summary>
public class ShapeWordDto
{
    public int Id { get; set; }
    public int ShapeId { get; set; }
    public int WordId { get; set; }
    public string WordPurpose { get; set; }
    public IList<StatusDto> Status { get; set; }
}
