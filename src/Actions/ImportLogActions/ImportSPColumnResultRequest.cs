/*
 * Names the imported file whose logs Get turns into an item tree.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ImportLogActions
{
    public class ImportSPColumnResultRequest : AbstractRequest
    {
        public string FileName { get; set; }
    }
}
