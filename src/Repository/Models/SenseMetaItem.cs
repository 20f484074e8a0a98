/*
 * Holds a sense meta item's host enterprise, value and status. Its WordPurpose is a string here.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class SenseMetaItem : Entity 
    {
        public string WordPurpose { get; set; }

        public int HostEnterpriseId { get; set; }

        public string Value { get; set; }

        public string Status { get; set; }
    }
}
