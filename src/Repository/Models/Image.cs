/*
 * A named image with a URL string and Status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class Image : Entity
    {
        public string Name { get; set; }
        public string URL { get; set; }
        public string Status { get; set; }

    }
}
