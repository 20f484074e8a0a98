/*
 * Links a guiding statement to a word by id, with a purpose code and Status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class GuidingStatementWord : Entity
    {
        public int GuidingStatementId { get; set; }
        public int WordId { get; set; }
        public int WordPurpose { get; set; }
        public string Status { get; set; }

    }
}
