/*
 * Request typed by ItemRelationPropertyDto through AbstractRequest that selects properties by one
 * meta item id.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ItemRelationPropertyActions
{
    public class IRPropertiesByMetaItemRequest : AbstractRequest<ItemRelationPropertyDto>
    {
        public int MetaItemId { get; set; }
    }
}
