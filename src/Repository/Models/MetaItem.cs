/*
 * Holds one meta item row with its parent, type, clone source, style, status and sort type, and
 * carries loaded related data beside it in IgnoreProperty-marked members. Fields, PrimaryKeyAlias
 * and TableName are static, so every instance shares them. Five of the lists build themselves
 * empty on first read, while the other lists and all object references stay null until assigned.
 */
using System;
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class MetaItem : Entity
    {
        private List<Item> items;
        private List<MetaItemWord> words;
        private List<PerspectiveWord> perspectiveWords;
        private List<EnterpriseWord> enterpriseWords;
        private List<string> enterprisePerspective;

        /// <summary>
        /// Fields is a mutable static list, so a change made through it is seen by every user of
        /// MetaItem.
        /// </summary>
        public static List<string> Fields = new List<string> { "Id", "Type", "ClonedMetaItemId", "Style", "Status", "ParentId", "ShapeType", "SortType" };
 
        public static string PrimaryKeyAlias = "MetaItemID";

        public static string TableName = "MetaItem";
 
        public int ParentId { get; set; }
        
        public int Type { get; set; }
        
        public int? ClonedMetaItemId { get; set; }
        
        public string Style { get; set; }

        [IgnoreProperty(true)]
        public string Name { get; set; }

        public string Status { get; set; }

        [IgnoreProperty(true)]
        public bool Recursive;

        [IgnoreProperty(true)]
        public int HostEnterpriseId { get; set; }

        public int? SortType { get; set; }

        [IgnoreProperty(true)]
        public string EnterpriseName { get; set; } // not in db model

        [IgnoreProperty(true)]
        public int PerspectiveId { get; set; } // not in db model

        /// <summary>
        /// Items, Words, PerspectiveWords and EnterpriseWords, like EnterprisePerspective below,
        /// are created empty on first read and recreated after being set to null.
        /// </summary>
        [IgnoreProperty(true)]
        public List<Item> Items { get => items ?? (items = new List<Item>()); set => items = value; }

        [IgnoreProperty(true)]
        public List<MetaItemWord> Words { get => words ?? (words = new List<MetaItemWord>()); set => words = value; }

        [IgnoreProperty(true)]
        public List<PerspectiveWord> PerspectiveWords { get => perspectiveWords ?? (perspectiveWords = new List<PerspectiveWord>()); set => perspectiveWords = value; }

        [IgnoreProperty(true)]
        public List<EnterpriseWord> EnterpriseWords { get => enterpriseWords ?? (enterpriseWords = new List<EnterpriseWord>()); set => enterpriseWords = value; }

        /// <summary>
        /// ClonedMetaItem and ParentMetaItem are kept apart from ClonedMetaItemId and ParentId, and
        /// setting one side does not update the other.
        /// </summary>
        [IgnoreProperty(true)]
        public MetaItem ClonedMetaItem { get; set; }

        [IgnoreProperty(true)]
        public MetaItem ParentMetaItem { get; set; }

        [IgnoreProperty(true)]
        public Perspective Perspective { get; set; }

        [IgnoreProperty(true)]
        public Enterprise Enterprise { get; set; }

        /// <summary>
        /// Unlike the lazy lists, MetaItemProperties, MetaItemRelations and RelatedMetaItems stay
        /// null until assigned, so check them before iterating.
        /// </summary>
        [IgnoreProperty(true)]
        public List<MetaItemProperty> MetaItemProperties { get; set; }

        [IgnoreProperty(true)]
        public MetaItemType MetaItemType { get; set; }

        [IgnoreProperty(true)]
        public List<MetaItemRelation> MetaItemRelations { get; set; }

        [IgnoreProperty(true)]
        public List<MetaItem> RelatedMetaItems { get; set; }

        [IgnoreProperty(true)]
        public List<string> EnterprisePerspective { get => enterprisePerspective ?? (enterprisePerspective = new List<string>()); set => enterprisePerspective = value; }
    }
}
