/*
 * A word entry of an item property: WordId may be null, ObjectItemId is a string, and Word and
 * ObjectItems hold linked objects.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class ItemPropertyWord : Entity
    {
        public int ItemPropertyId { get; set; }
        public int? WordId { get; set; }
        public int WordPurpose { get; set; }
        public string Status { get; set; }
        public string ObjectItemId { get; set; }
        [IgnoreProperty]
        public Word Word { get; set; }
        [IgnoreProperty]
        public List<Item> ObjectItems { get; set; }
    }
}
