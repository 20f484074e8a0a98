/*
 * Request payload that carries only one meta item id and extends AbstractRequest.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class DeletedItemWordListByMetaitemIdRequest : AbstractRequest
    {
        public int MetaItemId { get; set; }
    }
}
