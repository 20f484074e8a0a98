/*
 * Reply to ImportLogAction.Post, carrying the new log's Id on success.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ImportLogActions
{
    public class ImportLogCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }
}
