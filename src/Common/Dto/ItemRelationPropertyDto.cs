/*
 * Holds a value of a property on an item relation, as word text and object items.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto;

public class ItemRelationPropertyDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int ItemRelationId { get; set; }
    /// <summary>
    /// Both definition ids are nullable, and the nested MetaItemProperty and ItemMetaItemProperty
    /// may each be null, so a reader checks which is set.
    /// </summary>
    public int? MetaItemRelationPropertyId { get; set; }
    public int? ItemMetaItemRelationPropertyId { get; set; }
    public IList<StatusDto> Status { get; set; }
    public string PropertyValueWord { get; set; }
    public IList<ObjectItemDto> PropertyValueItems { get; set; }
    public MetaItemRelationPropertyDto MetaItemProperty { get; set; }
    public ItemMetaitemRelationPropertyDto ItemMetaItemProperty { get; set; }
}
