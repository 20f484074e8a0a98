/*
 * Non-generic AbstractRequest carrying two integer ids, Id and ItemRelationPropertyId, each zero
 * unless set.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ItemRelationPropertyActions
{
    public class ItemRelationPropertyByMetaItemPropertyIdRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int ItemRelationPropertyId { get; set; }
    }
}
