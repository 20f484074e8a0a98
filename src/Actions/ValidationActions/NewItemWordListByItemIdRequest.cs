/*
 * Request payload with an item id, an isMindMap flag and an integer view type.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class NewItemWordListByItemIdRequest : AbstractRequest
    {
        public int ItemId { get; set; }

        public bool isMindMap { get; set; }

        public int ViewType { get; set; }
    }
}
