/*
 * Request payload that carries only one item id and extends AbstractRequest.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class ValidatedItemWordListByItemIdRequest : AbstractRequest
    {
        public int ItemId { get; set; }
    }
}
