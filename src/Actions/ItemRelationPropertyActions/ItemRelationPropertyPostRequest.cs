/*
 * Create request pairing a required ItemRelationId with two nullable property ids, which stay null
 * unless supplied.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ItemRelationPropertyActions
{
    public class ItemRelationPropertyPostRequest : AbstractRequest
    {
        public int? MetaItemRelationPropertyId { get; set; }
        public int ItemRelationId { get; set; }
        public int? ItemMetaItemRelationPropertyId { get; set; }
    }
}
