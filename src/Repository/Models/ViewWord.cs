/*
 * Attaches a word to a view for a given purpose, with a status.
 */
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class ViewWord : Entity
    {
        public int ViewId { get; set; }

        public int WordId { get; set; }

        public int WordPurpose { get; set; }

        public string Status { get; set; }
    }
}
