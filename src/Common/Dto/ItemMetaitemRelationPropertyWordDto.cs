/*
 * Links a relation property to a word or object item ids; WordId is nullable and WordPurpose is an
 * int.
 */
namespace TestSyncLibrary.Common.Dto;

public class ItemMetaitemRelationPropertyWordDto
{
    public int Id { get; set; }
    public int ItemMetaitemRelationPropertyId { get; set; }
    public int? WordId { get; set; }
    public string ObjectItemIds { get; set; }
    public int WordPurpose { get; set; }
    public IList<StatusDto> Status { get; set; }
}
