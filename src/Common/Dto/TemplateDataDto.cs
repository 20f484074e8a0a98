namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// A task item together with its template: the steps the task walks through.
/// </summary>
public class TaskTemplateDto
{
    public ItemDto TaskItem { get; set; }
    public TemplateDataDto TemplateData { get; set; }
}

/// <summary>
/// Template of a task, stored as JSON on the task item: the page it opens and its steps.
/// </summary>
public class TemplateDataDto
{
    public string PageUrl { get; set; }
    public IList<StepDto> Steps { get; set; }
}

/// <summary>
/// A step of a task (a child item of the task) with the page layout it shows.
/// </summary>
public class StepDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string Description { get; set; }
    public string DisplayName { get; set; }
    /// <summary>
    /// The step item's significant name.
    /// </summary>
    public string Meaning { get; set; }
    public ImageDto Image { get; set; }
    public int MetaItemId { get; set; }
    public int Sequence { get; set; }
    public string InfoBoxStyle { get; set; }
    public string VideoUrl { get; set; }
    public PageLayoutDto PageLayout { get; set; }
}

/// <summary>
/// Layout of a step page: the zones that hold its components.
/// </summary>
public class PageLayoutDto
{
    public List<ZoneDto> Zones { get; set; }
}

/// <summary>
/// A zone of a step page and the component placed in it.
/// </summary>
public class ZoneDto
{
    public int Id { get; set; }
    public ComponentDto Component { get; set; }
}

/// <summary>
/// A UI component in a zone: the component item, its names and the views it shows.
/// </summary>
public class ComponentDto
{
    public int ComponentId { get; set; }
    public string Name { get; set; }
    public string ComponentName { get; set; }
    public string LocalizedComponentName { get; set; }
    public IList<ViewDto> Views { get; set; }
}
