/*
 * Request type that adds two integer ids, Id and ItemId, to AbstractRequest.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ViewDataActions
{
    public class ViewDataRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
    }    
}
