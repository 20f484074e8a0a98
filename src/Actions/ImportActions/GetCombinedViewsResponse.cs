/*
 * Response carrying a list of combined views, each paired with its mapping.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ImportActions
{
    public class GetCombinedViewsResponse : AbstractResponse
    {
        public List<CombinedViewWithMapping> Views { get; set; }
    }
}
