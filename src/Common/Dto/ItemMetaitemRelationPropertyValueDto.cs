/*
 * Holds a value set for one item-to-meta-item relation property, as word text and as a list of
 * object items, with the property's definition nested in ItemMetaitemProperty.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Common.Dto
{
    public class ItemMetaitemRelationPropertyValueDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ItemMetaitemRelationId { get; set; }
        public int ItemMetaItemRelationPropertyId { get; set; }
        public IList<StatusDto> Status { get; set; }
        public string PropertyValueWord { get; set; }
        public IList<ObjectItemDto> PropertyValueItems { get; set; }
        public ItemMetaitemRelationPropertyDto ItemMetaitemProperty { get; set; }
    }
}
