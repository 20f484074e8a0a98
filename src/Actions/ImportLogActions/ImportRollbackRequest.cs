/*
 * Names the imported file whose logged records Rollback should delete.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ImportLogActions
{
    public class ImportRollbackRequest : AbstractRequest
    {
        public string FileName { get; set; }
    }
}
