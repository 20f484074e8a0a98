/*
 * Pairs an item with an employee item, or an item with a meta item, each by id and name.
 */
namespace TestSyncLibrary.Common.Dto;

public class PermissionItemDto
{
    public int Id { get; set; }
    public int ItemId { get; set; }
    public int EmployeeItemId { get; set; }
    public string ItemName { get; set; }
    public string EmployeeItemName { get; set; }
}


public class PermissionMetaItemDto
{
    public int Id { get; set; }
    public int ItemId { get; set; }
    public int MetaItemId { get; set; }
    public string ItemName { get; set; }
    public string MetaItemName { get; set; }
}
