/*
 * Defines the data shapes for items: a shared base record, a fuller record that nests its own
 * children and version, and lighter lookup, search, validation, first-level and export-status
 * views. Each is a set of auto-properties with no logic, so any tree building, level counting or
 * validation happens in the code that fills them.
 */
using System.ComponentModel.DataAnnotations;

namespace TestSyncLibrary.Common.Dto;
public class BaseItemDto
{
    public int Id { get; set; }
    public string SignificantName { get; set; }
    public int SignificantWordId { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string Description { get; set; }
    public string DisplayName { get; set; }
    /// <summary>
    /// Nullable, so an item may be carried without a parent.
    /// </summary>
    public int? ParentId { get; set; }
    public int MetaItemId { get; set; }
    /// <summary>
    /// Image and Shape are nested objects that stay null until a caller assigns them, as no
    /// constructor here creates them.
    /// </summary>
    public ImageDto Image { get; set; }
    public ShapeDto Shape { get; set; }
    public string Color { get; set; }
    public string BorderColor { get; set; }
    public string Style { get; set; }
    public IList<StatusDto> Status { get; set; }

    //Custom Properties for UpdateTask
    public int EnterpriseId { get; set; }
    public string EnterpriseName { get; set; }
    public int SelectedRoleCount { get; set; }
    public IList<TaskDto> Tasks { get; set; }
}

public class ItemNameDto
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class SearchItemDetailDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string SignificantName { get; set; }
    public string BelongsTo { get; set; }
    public string Synonym { get; set; }
    public string Historic { get; set; }
    /// <summary>
    /// ExportId is text here but an int on ItemDto, so copying between the two needs a conversion.
    /// </summary>
    public string ExportId { get; set; }
    public string Status { get; set; }
}

/// <summary>
/// Inherits every base member, so an ItemDto can stand wherever a BaseItemDto is expected.
/// </summary>
public class ItemDto : BaseItemDto
{
    public string ItemJson { get; set; }

    //To calculate Hierarchy
    public List<ItemDto> ChildItems { get; set; }

    //Current Properties
    public ItemVersionDto Version { get; set; }
    /// <summary>
    /// Nullable Sequence sits beside the non-nullable ItemSequence in the Excel region; the two are
    /// separate values.
    /// </summary>
    public int? Sequence { get; set; }

    public int Level { get; set; }
    public bool IsHistoric { get; set; }
    public bool IsRecursive { get; set; }

    public int ExportId { get; set; }

    public bool IsNameValidated { get; set; }

    // To check expandable effect
    public bool HasChildren { get; set; }

    /// <summary>
    /// Starts null like the other lists here, since nothing initializes it.
    /// </summary>
    public List<int> EnterpriseIds { get; set; }

    #region "ForExcel"
    public string Label { get; set; }
    public List<ItemPropertyDto> ItemProperties { get; set; }
    public Dictionary<string, string> ExtraHeaders { get; set; }
    public string MetaItemTypeName { get; set; }
    public string ParentHierarchy { get; set; }
    public bool ChildItemFetched { get; set; }
    public int ItemSequence { get; set; }
    #endregion
}

public class ItemVersionDto
{
    public int Id { get; set; }
    public int ItemId { get; set; }
    public int VersionNumber { get; set; }
    public int ItemWordId { get; set; }
}

public class ValidateItemWordDto
{
    public int PerspectiveId { get; set; }
    public string PerspectiveName { get; set; }
    public int MetaItemId { get; set; }
    public string MetaItemName { get; set; }
    public int ItemId { get; set; }
    /// <summary>
    /// Nullable ParentId, as on the base item, lets the record carry no parent.
    /// </summary>
    public int? ParentId { get; set; }
    public string ItemName { get; set; }
    public string UsedAs { get; set; }
    public string EnterpriseName { get; set; }
    public bool IsPropRel { get; set; }
    /// <summary>
    /// Carries the item's properties and relations together with validation state and modifier
    /// details; ModifiedOn is plain text, not a DateTime.
    /// </summary>
    public IList<ItemPropertyDto> ItemProperties { get; set; }
    public IList<ItemRelationDto> ItemRelations { get; set; }
    public string ModifiedBy { get; set; }
    public string OldValidatedWord { get; set; }
    public bool IsValidated { get; set; }
    public string ModifiedOn { get; set; }
}

public class FirstLevelItemDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string SignificantName { get; set; }
    public int MetaItemId { get; set; }
    public int? ParentId { get; set; }
    public string Description { get; set; }
    public string BelongsTo { get; set; }
}

public class ExportStatusDto
{
    public int Id { get; set; }
    public int ItemServiceRelationId { get; set; }
    public bool IsExported { get; set; }
    /// <summary>
    /// Member of Enums.ExportProgressStatus; with no converter attribute here, its serialized form
    /// follows the serializer's default for enums.
    /// </summary>
    public Enums.ExportProgressStatus Status { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string BelongsTo { get; set; }
    public bool ExportSuccessful { get; set; }
    public string ExportResult { get; set; }
}

public class WebApplcationItemDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public bool Exported { get; set; }
    public string BelongsTo { get; set; }
}
