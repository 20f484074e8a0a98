namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// A task (an item of a task meta item) as lists and roles show it, with the page it opens.
/// </summary>
public class TaskDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string DisplayName { get; set; }
    public int MetaItemId { get; set; }
    public string MetaItemName { get; set; }
    public string InfoBoxStyle { get; set; }
    public string ImageUrl { get; set; }
    public string TaskStyle { get; set; }
    public string PageName { get; set; }
    public string PageUrl { get; set; }
    public string VideoUrl { get; set; }
    /// <summary>
    /// Role the task is listed under; -777 marks the favourites list.
    /// </summary>
    public int RoleId { get; set; }
    public string RoleName { get; set; }
    public int RelationId { get; set; }
    public bool IsTaskType { get; set; }
    public bool IsTemplateType { get; set; }
}
