/*
 * Defines shapes for meta items: a full record inheriting GeaObjectDto, id-and-name lookups, a
 * parent with one level of children, a permission tree node, a category grouping, and records
 * pairing a meta item with its enterprise and perspective or an item with a meta item. Only the
 * constructors do work, giving lists and a key their starting values.
 */
namespace TestSyncLibrary.Common.Dto;

public class MetaItemDto : GeaObjectDto
{
    public int EnterpriseId { get; set; }
    public int PerspectiveId { get; set; }
    /// <summary>
    /// Type is an int here, while MetaItemTypeDto.Type is text.
    /// </summary>
    public int Type { get; set; }
    public int? ClonedMetaItemId { get; set; }
    public int? ParentId { get; set; }
    /// <summary>
    /// Typed as MetaItemDto, so the tree can nest to any depth; it starts null since no constructor
    /// sets it.
    /// </summary>
    public List<MetaItemDto> ChildMetaItems { get; set; }
    public int Level { get; set; }
    public int ExportId { get; set; }
    public bool IsDummy { get; set; }
    public int SortType { get; set; }
}

public class BaseMetaItemDto
{
    public int Id { get; set; }
    public string Name { get; set; }

    public int EnterpriseId { get; set; }

    public string EnterpriseName { get; set; }
    public int PerspectiveId { get; set; }

    public string PerspectiveName { get; set; }

}

public class BasicMetaItemDto
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class MetaItemWithChildrenDto : BasicMetaItemDto
{
    public MetaItemWithChildrenDto()
    {
        Childrens = new List<BasicMetaItemDto>();
    }
    /// <summary>
    /// Starts empty; elements are typed BasicMetaItemDto, so each child exposes only Id and Name.
    /// </summary>
    public List<BasicMetaItemDto> Childrens { get; set; }

    public bool IsRoot { get; set; }
}

public class TaskWiseMetaItem
{
    /// <summary>
    /// Every new instance gets the same identifyingKey; the public setter still lets a caller
    /// replace it.
    /// </summary>
    public TaskWiseMetaItem()
    {
        identifyingKey = "PermissionTaskwiseMetaItem";
    }
    /// <summary>
    /// key, name, parent and isExpanded keep lower-case names; parent is a non-nullable int.
    /// </summary>
    public int key { get; set; }
    public int MetaItemId { get; set; }
    public string name { get; set; }
    public bool IsMetaItem { get; set; }
    public int parent { get; set; }
    public bool isExpanded { get; set; }
    public string identifyingKey { get; set; }
    public string Type { get; set; }
    public string DisplayType { get; set; }
}

public class CategoryWiseMetaItemListDto
{
    public CategoryWiseMetaItemListDto()
    {
        MetaItems = new List<MetaItemDto>();
    }
    public string Category { get; set; }
    public List<MetaItemDto> MetaItems { get; set; }

}

public class MetaItemEnterpriseDto
{
    public int MetaItemId { get; set; }
    public string MetaItemName { get; set; }
    public int EnterpriseId { get; set; }
    public string EnterpriseName { get; set; }
    public int PerspectiveId { get; set; }
    public string PerspectiveName { get; set; }
}

public class ItemMetaitemRelationDto
{
    public int Id { get; set; }
    public int ItemId { get; set; }
    public string ItemName { get; set; }
    /// <summary>
    /// Meta item, property and dependent ids are nullable, so a relation may name the item without
    /// any of them.
    /// </summary>
    public int? MetaitemId { get; set; }
    public string MetaitemName { get; set; }
    public int? MetaitemPropertyId { get; set; }
    public bool IsExportId { get; set; }
    public int? DependentId { get; set; }
    public string DependentPath { get; set; }
    public bool UseParentConfiguration { get; set; }
    public IList<StatusDto> Status { get; set; }
    public bool ShowMappingPopup { get; set; }
}

public class MetaItemPerspectiveEnterpriseDto
{
    public int Id { get; set; }
    public int MetaItemId { get; set; }
    public string MetaItemName { get; set; }
    public int PerspectiveId { get; set; }
    public string PerspectiveName { get; set; }
    public int EnterpriseId { get; set; }
    public string EnterpriseName { get; set; }
}
