/*
 * Attaches a word to a RelaventRelation for a given purpose, with a status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class RelaventRelationWord : Entity
    {
        public int RelaventRelationId { get; set; }

        public int WordId { get; set; }

        public int WordPurpose { get; set; }

        public string Status { get; set; }
    }
}
