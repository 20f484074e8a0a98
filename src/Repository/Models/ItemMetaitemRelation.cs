/*
 * Three models for links between items and meta items. ItemMetaitemRelation joins an item to an
 * optional meta item and meta item property, with export and dependency settings.
 * ItemMetaitemRelationProperty describes an ordered, possibly mandatory property of such a link,
 * with a value type and words. ItemMetaitemRelPropValue records the item and meta item chosen for
 * one property.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class ItemMetaitemRelation : Entity
    {
        public int ItemId { get; set; }
        public int? MetaitemId { get; set; }
        public int? MetaitemPropertyId { get; set; }
        public bool IsExportId { get; set; }
        public int? DependentId { get; set; }
        public string DependentPath { get; set; }
        public bool UseParentConfiguration { get; set; }
        public string Status { get; set; }
        [IgnoreProperty]
        public Item Item { get; set; }
        [IgnoreProperty]
        public MetaItem MetaItem { get; set; }
    }

    public class ItemMetaitemRelationProperty : Entity
    {
        private List<ItemMetaitemRelationPropWord> words;
        public int Sequence { get; set; }
        public int? ValueMetaItemId { get; set; }
        public int ValueType { get; set; }
        public int ItemMetaitemRelationId { get; set; }
        public bool IsMandatory { get; set; }
        public string Status { get; set; }
        [IgnoreProperty]
        public string Name { get; set; }
        public int? CategoryId { get; set; }
        /// <summary>
        /// The getter never returns null: when no list is set, a new empty one is created on read
        /// and kept.
        /// </summary>
        [IgnoreProperty]
        public List<ItemMetaitemRelationPropWord> Words
        {
            get
            {
                if (words == null) { words = new List<ItemMetaitemRelationPropWord>(); }
                return words;
            }
            set { words = value; }
        }
    }

    public class ItemMetaitemRelPropValue : Entity
    {
        public int ItemMetaitemRelationPropertyId { get; set; }
        public int ItemId { get; set; }
        public int MetaitemId { get; set; }
        public string Status { get; set; }
    }
}
