/*
 * Models a hero layout as a tree of plain objects: HeroProperty holds a list of HeroContent items,
 * and each item holds a HeroImage. Constructors fill in defaults such as a threshold of 640, a
 * carousel maximum width of 639, an empty content list and a new image, and several read-only
 * properties are computed from other fields.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.Library.SharePoint
{
    public class HeroProperty
    {
        public HeroProperty()
        {
            heroLayoutThreshold = 640;
            carouselLayoutMaxWidth = 639;
            layoutCategory = 1;
            isFullWidth = true;
            content = new List<HeroContent>();
        }

        public int heroLayoutThreshold { get; set; }
        public int carouselLayoutMaxWidth { get; set; }
        public int layoutCategory { get; set; }
        /// <summary>
        /// Computed from the list size, so three content items give layout 3; it throws if content
        /// is set to null.
        /// </summary>
        public int layout { get { return content.Count; } }
        public List<HeroContent> content { get; set; }
        public bool isFullWidth { get; set; }
    }

    public class HeroContent
    {
        public HeroContent()
        {
            type = "Web Page";
            color = 4;
            isDefaultImage = false;
            isDefaultImageLoaded = false;
            isCustomImageLoaded = true;
            image = new HeroImage();
        }

        public string type { get; set; }
        public int color { get; set; }
        public HeroImage image { get; set; }
        /// <summary>
        /// Gives 0 when image is null or its url is null or empty, and 3 otherwise; with the
        /// default new HeroImage the url is null, so the result is 0.
        /// </summary>
        public int imageDisplayOption { get { return (this.image == null || string.IsNullOrEmpty(this.image.url)) ? 0 : 3; } }
        public string title { get; set; }
        /// <summary>
        /// True only when title is non-empty, so an empty string hides the title just as null does.
        /// </summary>
        public bool showTitle { get { return !string.IsNullOrEmpty(this.title); } }
        public string callToActionText { get; set; }
        public bool showCallToAction { get { return !string.IsNullOrEmpty(this.callToActionText); } }
        public bool isDefaultImage { get; set; }
        public bool isDefaultImageLoaded { get; set; }
        public bool isCustomImageLoaded { get; set; }
        public bool showFeatureText { get; set; }
        public string link { get; set; }

    }

    public class HeroImage
    {
        public string url { get; set; }
    }
}
