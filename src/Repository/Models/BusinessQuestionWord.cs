/*
 * Links a business question to a word by id, with an int purpose code and Status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class BusinessQuestionWord : Entity
    {
        public int BusinessQuestionId { get; set; }
        public int WordId { get; set; }
        public int WordPurpose { get; set; }
        public string Status { get; set; }

    }
}
