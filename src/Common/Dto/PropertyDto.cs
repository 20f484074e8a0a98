/*
 * Flat property name and value text with the owning item's id and name.
 */
namespace TestSyncLibrary.Common.Dto;

public class PropertyDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
    public int ItemId { get; set; }
    public string ItemName { get; set; }
}
