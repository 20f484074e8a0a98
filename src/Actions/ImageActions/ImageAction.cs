/*
 * Returns the tenant's images for display, keeping only those that are not marked deleted and
 * whose files exist on disk. Get stores the request's UI folder path in an instance field, loads
 * every image through the repository and passes them to MapImages. MapImages reads that field, so
 * the path must be set before mapping. If the path is empty, the list comes back empty. The
 * repository is built in the constructor only when a tenant database context is given; without
 * one, Get fails and reports a 500 status.
 */
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;
using Image = TestSyncLibrary.Repository.Models.Image;

namespace TestSyncLibrary.Actions.ImageActions
{
    public class ImageAction : AbstractAction
    {
        private string imageFolderLocationUrl = string.Empty;
        private ImageRepository _imageRepository;
        public ImageAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        public ImageListResponse Get(ImageRequest request)
        {

            ImageListResponse response = new ImageListResponse();
            try
            {
                // UI path used when displaying options for image property
                if (request.UIPath != null)
                {
                    // The field persists on the instance, so a later call with a null UIPath
                    // reuses the path from an earlier call.
                    this.imageFolderLocationUrl = request.UIPath;
                }

                // Each image's Status value is read as a list of StatusDto. An image is dropped if
                // any entry in that list is Deleted.
                var allImages = _imageRepository.GetAll().Where(e => !this.GetDtoListObject<StatusDto>(e.Status).Any(w => w.Status.Equals((int)TestSyncLibrary.Common.Enums.EntityStatus.Deleted))).ToList();
                response.Images = MapImages(allImages);
                response.StatusCode = "200";
                return response;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                // The exception text is added after the resource's error message so the caller
                // sees the cause.
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        private IList<ImageDto> MapImages(IList<Image> repoImages)
        {
            IList<ImageDto> images = new List<ImageDto>();
            try
            {
                foreach (var image in repoImages)
                {
                    ImageDto mappedImage = MapImage(image);
                    // With no folder path, no image passes this check, so the result is an empty
                    // list. Images with an Id of zero or less are also skipped.
                    if (mappedImage != null && mappedImage.Id > 0 && !string.IsNullOrEmpty(imageFolderLocationUrl))
                    {
                        string imageName = mappedImage.Name;
                        bool IsImageDelete = false;
                        try
                        {
                            // The length guard keeps both Substring calls in range. "layout1.png"
                            // matches because it starts with "layout" and indexes 7 to 10 hold
                            // ".png". "layout12.png" does not match, since indexes 7 to 10 hold
                            // "2.pn".
                            if (imageName.Length >= 11)
                            {
                                IsImageDelete = imageName.Substring(0, 6).Contains("layout") && imageName.Substring(7, 4).Contains(".png");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Identify image is for pagelayout or not" + ex);
                        }

                        // The parts are joined as given; a "/" is added only before the file name,
                        // not between the folder path and the image's Url.
                        string imageFullPath = imageFolderLocationUrl + mappedImage.Url + "/" + imageName;
                        try
                        {
                            // An image is kept only if its file exists and it is not a page layout
                            // image.
                            if (File.Exists(imageFullPath) && !IsImageDelete)
                            {
                                images.Add(mappedImage);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                return images;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return images;
            }
        }

        /// <summary>
        /// Copies Id, Name and URL into a DTO. A null image gives null, which MapImages then skips.
        /// </summary>
        private ImageDto MapImage(Image repoImage)
        {
            try
            {
                if (repoImage == null)
                    return null;

                var image = new ImageDto();

                image.Id = repoImage.Id;
                image.Name = repoImage.Name;
                image.Url = repoImage.URL;
                return image;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// The repository is created only when TenantDbContext is set; otherwise _imageRepository
        /// stays null.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
                return false;

            _imageRepository = new ImageRepository(TenantDbContext);

            return true;
        }
    }
}
