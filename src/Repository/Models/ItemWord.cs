/*
 * Joins an item and a word with a purpose code and Status; Word can carry the linked Word object.
 */
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class ItemWord : Entity
    {
        public int ItemId { get; set; }
        public int WordId { get; set; }
        public int WordPurpose { get; set; }
        public string Status { get; set; }
        [IgnoreProperty]
        public Word Word { get; set; }

    }
}
