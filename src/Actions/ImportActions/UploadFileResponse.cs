using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ImportActions
{
    /// <summary>
    /// Response to a file upload with a numeric status, the saved file path and a success-message
    /// flag.
    /// </summary>
    public class UploadFileResponse : AbstractResponse
    {
        public int Status { get; set; }
        public string ImportedFilePath { get; set; }
        public bool ShowSuccessMessage { get; set; } = false;
    }
}
