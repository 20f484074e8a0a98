namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// A table (meta item) of the entity-relationship diagram, keyed by its name, with its columns.
/// </summary>
public class TableDto
{
    public string key { get; set; }
    public List<ColumnDto> items { get; set; }
}

/// <summary>
/// A column (property) of an entity-relationship table, with how the diagram draws it.
/// </summary>
public class ColumnDto
{
    public string name { get; set; }
    public string color { get; set; }
    public string figure { get; set; }
    public string isKey { get; set; }
}

/// <summary>
/// A relation between two entity-relationship tables, named by their keys.
/// </summary>
public class RelationDto
{
    public string from { get; set; }
    public string to { get; set; }
    public string text { get; set; }
    public string toText { get; set; }
}
