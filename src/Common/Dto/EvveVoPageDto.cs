namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// A page managed for an item (the "Page Management" service), stored as JSON on the item
/// service relation: the item's names and the page layout.
/// </summary>
public class EvveVoPageDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string Description { get; set; }
    public string DisplayName { get; set; }
    public int MetaItemId { get; set; }
    public EvveVoPageLayoutDto PageLayout { get; set; }
}

/// <summary>
/// Layout of a managed page: its sections, each holding a web part.
/// </summary>
public class EvveVoPageLayoutDto
{
    public int Id { get; set; }
    public List<EvveVoSectionDto> Sections { get; set; }
}

/// <summary>
/// A section (zone) of a managed page and the web part placed in it.
/// </summary>
public class EvveVoSectionDto
{
    public int Id { get; set; }
    public EvveVoWebPartDto WebPart { get; set; }
}

/// <summary>
/// A web part: the meta item that defines it and its property values.
/// </summary>
public class EvveVoWebPartDto
{
    public int WebPartId { get; set; }
    public IList<ItemPropertyDto> Properties { get; set; }
}
