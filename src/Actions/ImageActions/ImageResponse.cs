/*
 * Response types that carry either one image or a list of images, along with the status fields
 * inherited from AbstractResponse.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.ImageActions
{
    public class ImageResponse : AbstractResponse
    {
        public ImageDto Image { get; set; }
    }

    public class ImageListResponse : AbstractResponse
    {
        /// <summary>
        /// Get leaves this null when it fails and returns a 500 status.
        /// </summary>
        public IList<ImageDto> Images { get; set; }
    }
}
