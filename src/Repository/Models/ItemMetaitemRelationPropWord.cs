/*
 * Attaches an optional word id to a relation property, with a purpose code, Status and an
 * ObjectItemId kept as a string.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class ItemMetaitemRelationPropWord : Entity
    {
        public int ItemMetaitemRelationPropertyId { get; set; }
        public int? WordId { get; set; }
        public int WordPurpose { get; set; }
        public string Status { get; set; }
        public string ObjectItemId { get; set; }
    }
}
