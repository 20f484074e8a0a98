/*
 * Describes one property defined on an item-to-meta-item relation: names, order, value type and
 * target meta item, mandatory flag, defaults, category placement and status list. It mirrors
 * MetaItemPropertyDto but is keyed by ItemMetaitemRelationId instead of a meta item.
 */
namespace TestSyncLibrary.Common.Dto;

public class ItemMetaitemRelationPropertyDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ShortName { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public int Sequence { get; set; }
    public int? ValueMetaItemId { get; set; }
    /// <summary>
    /// Non-nullable here, unlike ValueMetaItemEnterpriseId on MetaItemPropertyDto, so mapping from
    /// that type must supply a value when it is null.
    /// </summary>
    public int ValueMetaItemEnterpriseId { get; set; }
    public int? ValueMetaItemPerspectiveId { get; set; }
    public string ValueType { get; set; }
    public int ItemMetaitemRelationId { get; set; }
    public bool IsMandatory { get; set; }
    public IList<StatusDto> Status { get; set; }
    public string DefaultWordValue { get; set; }
    public IList<ObjectItemDto> DefaultObjectItems { get; set; }
    public bool IsPropertyInUse { get; set; }
    public string DefaultObjectItemIds { get; set; }

    public int? CategoryId { get; set; }
    public int? CategoryMetaItemId { get; set; }
    public string CategoryName { get; set; }
    public int CategorySequence { get; set; }
    public string PropertyValueWord { get; set; }
}
