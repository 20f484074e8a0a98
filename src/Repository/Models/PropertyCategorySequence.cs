/*
 * Holds a sequence number for a category under a meta item, with an optional item id.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class PropertyCategorySequence : Entity
    { 
        public int MetaItemId { get; set; }
        
        public int? ItemId { get; set; }
        
        public int CategoryId { get; set; }
        
        public int Sequence { get; set; }
    }
}
