namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// Column settings stored as JSON (PropertyJSON) on export logs and item service relations:
/// how a property's SharePoint column is shown, ordered and grouped. IsMetaitem with CategoryId
/// marks a log entry that belongs to a combined view.
/// </summary>
public class PropertyJsonDto
{
    public int CategoryId { get; set; }
    public int Sequence { get; set; }
    public bool IsMetaitem { get; set; }
    public bool IsHiddenColumn { get; set; }
    public bool EditFormDisableColumn { get; set; }
    public bool IsRequiredColumn { get; set; }
    public bool InheritedColumn { get; set; }
    public bool VisibleOnNewForm { get; set; }
    public bool UseRelatedItemForColumn { get; set; }
}

/// <summary>
/// A meta item property (or custom column) as a SharePoint column of a content type, with its
/// category, order and export state.
/// </summary>
public class MIPropertyToSharePointColumnDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string InternalName { get; set; }
    public string Type { get; set; }
    public int Sequence { get; set; }
    /// <summary>
    /// Null for a property without a category.
    /// </summary>
    public int? CategoryId { get; set; }
    public int? CategoryMetaItemId { get; set; }
    public string CategoryName { get; set; }
    public int CategorySequence { get; set; }
    public int CTColumnMgmtId { get; set; }
    public bool IsPropertyInUse { get; set; }
    public bool IsMetaItem { get; set; }
    public bool IsCustomColumn { get; set; }
    public bool IsExported { get; set; }
    public bool ColumnInheritedFromParent { get; set; }
    public bool ColumnOnlyForContentType { get; set; }
    public bool IsInheritedColumn { get; set; }
    public bool IsHiddenColumn { get; set; }
    public bool EditFormDisableColumn { get; set; }
    public bool IsRequiredColumn { get; set; }
    public bool VisibleOnNewForm { get; set; }
    public bool UseRelatedItemForColumn { get; set; }
}

/// <summary>
/// A column offered for import or directory sync, with the meta item property it fills
/// (0 when it maps to none).
/// </summary>
public class MetaItemPropertyInformation
{
    public string ColumnName { get; set; }
    public string ColumnDisplayName { get; set; }
    public string ColumnType { get; set; }
    public string ColumnMetaItem { get; set; }
    public int ColumnMetaItemPropertyId { get; set; }
}
