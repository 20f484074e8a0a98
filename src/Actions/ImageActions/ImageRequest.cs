using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ImageActions
{
    public class ImageRequest : AbstractRequest
    {
        /// <summary>
        /// path of the ui folder
        /// </summary>
        public string UIPath { get; set; }
    }
}
