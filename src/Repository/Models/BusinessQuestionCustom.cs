/*
 * Stores a text Value and a WordPurpose against two enterprise ids, with an int Id and Status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class BusinessQuestionCustom : Entity
    {
        public int EnterpriseId { get; set; }
        public int HostEnterpriseId { get; set; }
        public string Value { get; set; }
        public string WordPurpose { get; set; }
        public string Status { get; set; }

    }
}
