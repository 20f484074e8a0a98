/*
 * Models a directed link from one item to another under a meta item relation, with a primary flag.
 * ItemRelationProperty attaches a property to that link through two optional property ids.
 * ItemRelationPropertyWord attaches an optional word with a purpose code, Status and a string
 * ObjectItemId.
 */
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class ItemRelation : Entity
    {
        public int FromItemId { get; set; }
        public int ToItemId { get; set; }
        public bool IsPrimary { get; set; }
        public string Status { get; set; }
        public int MetaItemRelationId { get; set; }
        [IgnoreProperty]
        public Item FromItem { get; set; }
        [IgnoreProperty]
        public Item ToItem { get; set; }

    }
    public class ItemRelationProperty:Entity
    {
        public int ItemRelationId { get; set; }
        public int? MetaItemRelationPropertyId { get; set; }
        public int? ItemMetaItemRelationPropertyId { get; set; }
        public string Status { get; set; }
    }
    public class ItemRelationPropertyWord:Entity
    {
        public int ItemRelationPropertyId { get; set; }
        public int? WordId { get; set; }
        public int WordPurpose { get; set; }
        public string Status { get; set; }
        public string ObjectItemId { get; set; }
        [IgnoreProperty]
        public Word Word { get; set; }
    }
}
