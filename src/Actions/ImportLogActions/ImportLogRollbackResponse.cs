using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ImportLogActions
{
    /// <summary>
    /// Result of rolling back the records logged for one import file.
    /// </summary>
    public class ImportLogRollbackResponse : AbstractResponse
    {
    }
}
