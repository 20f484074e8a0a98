/*
 * Defines three models. Item holds a parent id, meta item id, names, JSON text, sequence and
 * historic flag, plus IgnoreProperty-marked links to words, child items, properties and related
 * items. ItemVersion records an item version, and Task extends Item with relation and template
 * ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class Item : Entity
    {
        private List<ItemWord> words;
        private List<ItemWord> enterpriseWords;
        private List<Item> childItems;
        public int? ParentId { get; set; }
        public int MetaItemId { get; set; }
        public string Status { get; set; }
        public string Style { get; set; }
        public string Name { get; set; }
        public string ValidatedName { get; set; }
        [IgnoreProperty]
        public string MetaItemName { get; set; }
        [IgnoreProperty]
        public string MetaItemStyle { get; set; }
        public string ItemJSON { get; set; }
        public int? Sequence { get; set; }
        public bool IsHistoric { get; set; } = false;
        [IgnoreProperty]
        public bool IsRecursive { get; set; }
        [IgnoreProperty]
        public int ChildItemId { get; set; }
        /// <summary>
        /// ChildItems, Words and EnterpriseWords build an empty list on read when none is set, so
        /// their getters never return null, even after null is assigned. EnterpriseIds,
        /// ItemProperties and RelatedItems have no such fallback and start out null.
        /// </summary>
        [IgnoreProperty]
        public List<Item> ChildItems
        {
            get
            {
                if (childItems == null) { childItems = new List<Item>(); }
                return childItems;
            }
            set { childItems = value; }
        }
        [IgnoreProperty]
        public List<ItemWord> Words
        {
            get
            {
                if (words == null) { words = new List<ItemWord>(); }
                return words;
            }
            set { words = value; }
        }
        [IgnoreProperty]
        public List<ItemWord> EnterpriseWords
        {
            get
            {
                if (enterpriseWords == null) { enterpriseWords = new List<ItemWord>(); }
                return enterpriseWords;
            }
            set { enterpriseWords = value; }
        }
        [IgnoreProperty]
        public int MetaItemWordId { get; set; }
        [IgnoreProperty]
        public List<int> EnterpriseIds { get; set; }
        [IgnoreProperty]
        public MetaItem MetaItem { get; set; }
        [IgnoreProperty]
        public List<ItemProperty> ItemProperties { get; set; }
        /// <summary>
        /// Item? and List&lt;Item&gt;? are nullable annotations; they change only compiler
        /// warnings, and only when nullable reference types are enabled.
        /// </summary>
        [IgnoreProperty]
        public Item? Parent { get; set; }
        [IgnoreProperty]
        public List<Item>? RelatedItems { get; set; }
        [IgnoreProperty]
        public List<ItemMetaitemRelation>? RelatedObjects { get; set; }
        [IgnoreProperty]
        public string MetaItemTypeName { get; set; }
    }
    public class ItemVersion : Entity
    {
        public int ItemId { get; set; }
        public int VersionNumber { get; set; }
        public int ItemWordId { get; set; }
    }
    /// <summary>
    /// Inside this namespace the name Task refers to this class, not System.Threading.Tasks.Task,
    /// because types in the enclosing namespace take precedence over using directives. The async
    /// type therefore needs its full name here.
    /// </summary>
    public class Task : Item
    {
        public int RelationId { get; set; }
        public int TemplateId { get; set; }
    }
}
