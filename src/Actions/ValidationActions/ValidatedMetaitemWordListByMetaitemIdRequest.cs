/*
 * Request payload that carries only one meta item id, in a property spelled MetaitemId.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class ValidatedMetaitemWordListByMetaitemIdRequest : AbstractRequest
    {
        public int MetaitemId { get; set; }
    }
}
