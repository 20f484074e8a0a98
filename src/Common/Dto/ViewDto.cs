namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// A view with its names, type, category and start point; Definiton holds the view JSON.
/// </summary>
public class ViewDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string Description { get; set; }
    public string DisplayName { get; set; }
    public IList<StatusDto> Status { get; set; }
    public string Definiton { get; set; }
    public int CategoryId { get; set; }
    public string CategoryName { get; set; }
    public int TypeId { get; set; }
    public string ViewType { get; set; }
    /// <summary>
    /// Null when the view has no start point meta item.
    /// </summary>
    public int? StartPointMetaItemId { get; set; }
    public int MetaItemId { get; set; }
    public string MetaItemName { get; set; }
    public int EnterpriseId { get; set; }
    public int PerspectiveId { get; set; }
    public string PerspectiveName { get; set; }
    public int StartPointEnterpriseId { get; set; }
    public string StartPointEnterpriseName { get; set; }
}

/// <summary>
/// Short view entry for lists, with the localized label of its type.
/// </summary>
public class ViewBaseDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int ViewTypeId { get; set; }
    public string ViewType { get; set; }
    public string Label { get; set; }
    public string Perspective { get; set; }
    public string StartMetaItemName { get; set; }
}

/// <summary>
/// View entry for the toolbox, with its enterprise, perspective and root meta item.
/// </summary>
public class ViewBasicDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int ViewTypeId { get; set; }
    public string ViewTypeName { get; set; }
    public string EnterPriseName { get; set; }
    public string PerspectiveName { get; set; }
    public string Label { get; set; }
    public bool IsRootMetaItemView { get; set; }
    public string RootMetaItemName { get; set; }
}

/// <summary>
/// A view type: the item id of the type and its name.
/// </summary>
public class ViewTypeDto
{
    public int ViewTypeId { get; set; }
    public string ViewType { get; set; }
}

/// <summary>
/// A view type with the toolbox views of that type; the list starts empty.
/// </summary>
public class ViewTypeAndViewsDto
{
    public ViewTypeAndViewsDto()
    {
        Views = new List<ViewBasicDto>();
    }
    public int ViewTypeId { get; set; }
    public string ViewType { get; set; }
    public string Label { get; set; }
    public List<ViewBasicDto> Views { get; set; }
}

/// <summary>
/// A view type with the full views of that type; the list starts empty.
/// </summary>
public class ViewTypeWithViewsDto
{
    public ViewTypeWithViewsDto()
    {
        Views = new List<ViewDto>();
    }
    public int ViewTypeId { get; set; }
    public string ViewType { get; set; }
    public List<ViewDto> Views { get; set; }
}

/// <summary>
/// A view type with its base views, as listed by ViewTypesBaseResponse.
/// </summary>
public class ViewTypesWithBaseViewsDto
{
}

/// <summary>
/// A view template type with the template items related to it; the list starts empty.
/// </summary>
public class ViewTemplateDto
{
    public ViewTemplateDto()
    {
        Templates = new List<ItemDto>();
    }
    public int Id { get; set; }
    public string Name { get; set; }
    public List<ItemDto> Templates { get; set; }
}

/// <summary>
/// The parsed view JSON (ViewDto.Definiton): the meta items a view shows and, per meta item,
/// the properties. Ids are carried as text, as the view editor writes them.
/// </summary>
public class ViewDefinationDto
{
    public List<DefinationViewDto> DefinationView { get; set; }
}

/// <summary>
/// One part of a view definition.
/// </summary>
public class DefinationViewDto
{
    public List<DefinationViewDataDto> Data { get; set; }
}

/// <summary>
/// A meta item of a view definition with its selected properties.
/// </summary>
public class DefinationViewDataDto
{
    public string MetaItemId { get; set; }
    public List<DefinationViewPropertyDto> Properties { get; set; }
}

/// <summary>
/// A selected property of a view definition.
/// </summary>
public class DefinationViewPropertyDto
{
    public string MetaItemPropertyId { get; set; }
}

/// <summary>
/// An item in a custom grid export, with its property values and related child items.
/// </summary>
public class ViewItemDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string SignificantName { get; set; }
    public string Description { get; set; }
    public int MetaItemId { get; set; }
    public int? ParentId { get; set; }
    public List<ViewItemDto> ChildItems { get; set; }
    public List<ViewItemPropertyDto> Properties { get; set; }
}

/// <summary>
/// A property value of a ViewItemDto; SignificantName is the property's name.
/// </summary>
public class ViewItemPropertyDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string SignificantName { get; set; }
}

/// <summary>
/// A BPMN activity, gateway or document type: the item id and its name.
/// </summary>
public class BPMNMetaModelDto
{
    public int Id { get; set; }
    public string Name { get; set; }
}
