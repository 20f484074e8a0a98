/*
 * Holds one item's value for a meta item property. PropertyValueType is IgnoreProperty-marked, and
 * the Words getter creates an empty list when none is set, so it never returns null.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class ItemProperty : Entity
    {
        private List<ItemPropertyWord> words;
        public int ItemId { get; set; }
        public int MetaItemPropertyId { get; set; }
        [IgnoreProperty]
        public int PropertyValueType { get; set; }
        public string Status { get; set; }
        [IgnoreProperty]
        public List<ItemPropertyWord> Words
        {
            get
            {
                if (words == null) { words = new List<ItemPropertyWord>(); }
                return words;
            }
            set { words = value; }
        }
    }
}
