using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ErrorLogActions
{
    /// <summary>
    /// Class for request parameters for Error Log actions
    /// </summary>
    public class ErrorLogRequest : AbstractRequest
    {
        /// <summary>
        /// Only written to the log, and unlike the other fields it may be null.
        /// </summary>
        public string FileName { get; set; }
        public string FunctionName { get; set; }
        public string ErrorDescription { get; set; }
    }
}
