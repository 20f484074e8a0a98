namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// Data of a hierarchical view: one node per item shown; the node list starts empty.
/// </summary>
public class ViewDataDto
{
    public ViewDataDto()
    {
        Nodes = new List<NodeDto>();
    }
    public int ViewId { get; set; }
    public string ViewType { get; set; }
    public List<NodeDto> Nodes { get; set; }
}

/// <summary>
/// An item as a node of a hierarchical view; Group is the parent item id (0 for the start
/// point). NodeDetail starts as an empty detail so it can be filled in place.
/// </summary>
public class NodeDto
{
    public NodeDto()
    {
        NodeDetail = new NodeDetailDto();
    }
    public int Id { get; set; }
    public int ItemId { get; set; }
    public int MetaItemId { get; set; }
    public int Group { get; set; }
    public NodeDetailDto NodeDetail { get; set; }
    public IList<int> PropertyIds { get; set; }
}

/// <summary>
/// How a view node is drawn: its text, colours and shape.
/// </summary>
public class NodeDetailDto
{
    public string Text { get; set; }
    public string Color { get; set; }
    public string BorderColor { get; set; }
    public int ShapeId { get; set; }
}

/// <summary>
/// A column header of a table view.
/// </summary>
public class TableColumnDto
{
    public string Name { get; set; }
    public string Type { get; set; }
}

/// <summary>
/// Data of a table view.
/// </summary>
public class TableDataDto
{
}
