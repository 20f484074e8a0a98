/*
 * Request payload that carries only one item id and extends AbstractRequest.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class ModifiedItemWordListByItemIdRequest : AbstractRequest
    {
        public int ItemId { get; set; }
    }
}
