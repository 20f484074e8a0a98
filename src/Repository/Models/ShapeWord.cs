/*
 * Attaches a word to a shape for a given purpose, with a status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class ShapeWord : Entity 
    {
        public int ShapeId { get; set; }

        public int WordId { get; set; }

        public int WordPurpose { get; set; }

        public string Status { get; set; }
    }
}
