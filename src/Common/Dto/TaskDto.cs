namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// A task (an item of a task meta item) as lists and roles show it.
/// </summary>
public class TaskDto
{
    public int Id { get; set; }
}
