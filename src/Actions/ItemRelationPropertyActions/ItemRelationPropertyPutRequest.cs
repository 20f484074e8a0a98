/*
 * Update request in which Id selects the record, the two nullable ids may stay null, and ValueWord
 * and ObjectItems carry string values.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ItemRelationPropertyActions
{
    public class ItemRelationPropertyPutRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int ItemRelationId { get; set; }
        public int? MetaItemRelationPropertyId { get; set; }
        public int? ItemMetaItemRelationPropertyId { get; set; }
        public string ValueWord { get; set; }
        public string ObjectItems { get; set; }
    }
}
