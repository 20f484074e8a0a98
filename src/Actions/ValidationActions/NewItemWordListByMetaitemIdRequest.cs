/*
 * Request payload with a meta item id and an isMindMap flag, without a view type.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class NewItemWordListByMetaitemIdRequest : AbstractRequest
    {
        public int MetaItemId { get; set; }

        public bool isMindMap { get; set; }
    }
}
