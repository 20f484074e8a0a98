using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ErrorLogActions
{
    /// <summary>
    /// Class to hold the data to be sent as a response from Error Log action
    /// </summary>
    public class ErrorLogResponse : AbstractResponse
    {
    }
}
