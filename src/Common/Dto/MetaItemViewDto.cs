/*
 * Defines a view as a tree of meta items, each with its own selectable properties, plus a flat
 * column record. The constructor starts both lists and the image, so a new view can be filled
 * without null checks; properties point to their view entry by MetaItemId and UniqueId.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TestSyncLibrary.Common.Dto;

public class MetaItemViewDto
{
    public MetaItemViewDto()
    {
        ViewMetaItems = new List<MetaItemViewDto>();
        ViewProperties = new List<MetaItemPropertyViewDto>();
        // The image starts as an empty ImageDto, so Image is non-null while its Id, Name, Url and
        // Status are null.
        Image = new ImageDto();
    }
    public int Id { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string ColumnDisplayName { get; set; }
    /// <summary>
    /// Written and read as the enum member's name rather than its number when System.Text.Json
    /// handles the property.
    /// </summary>
    [JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public Enums.FetchType FetchType { get; set; }
    public IList<MetaItemViewDto> ViewMetaItems { get; set; }
    public IList<MetaItemPropertyViewDto> ViewProperties { get; set; }
    public bool IsSelected { get; set; }
    public bool IsRecursive { get; set; }
    public long UniqueId { get; set; }
    public ImageDto Image { get; set; }
}
public class MetaItemPropertyViewDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public int Sequence { get; set; }
    public bool IsSelected { get; set; }
    public int CSVHeaderSeq { get; set; }
    public string CSVHeaderName { get; set; }
    public int MetaItemId { get; set; }
    /// <summary>
    /// Key of the column in the view editor, as in MetaItemViewDto.UniqueId.
    /// </summary>
    public long UniqueId { get; set; }
    /// <summary>
    /// Set on a column derived from another property of the same view: that property's Id.
    /// </summary>
    public int? ParentPropertyId { get; set; }
}
public class ViewColumn
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public int MetaItemId { get; set; }
    public int MetaItemPropertyId { get; set; }
    public bool IsMetaItem { get; set; }
    public int Sequence { get; set; }
    public bool ShowHyperLink { get; set; }
}
