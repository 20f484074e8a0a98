/*
 * Response type that adds a single untyped objectData payload to AbstractResponse.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ViewDataActions
{
    public class ViewDataResponse : AbstractResponse
    {
        public object objectData { get; set; }
    }
}
