/*
 * Carries the fields of one import log entry into ImportLogAction.Post. Post copies every field
 * except Status onto a new ImportLog, and the stored status is always Created.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ImportLogActions
{
    public class CreateImportLogRequest : AbstractRequest
    {
        public string FIleName { get; set; }
        public string ItemName { get; set; }
        public string EntityName { get; set; }
        public int NewId { get; set; }
        public string Comments { get; set; }
        public bool IsExisting { get; set; }
        public string Status { get; set; }
        public int CSVRowNo { get; set; }
        public string CSVHeaderName { get; set; }
    }
}
