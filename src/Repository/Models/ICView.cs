/*
 * Holds one stored view: its category, type, optional start-point meta item, raw JSON text,
 * status, enterprise and an IsAutoCreated flag. Alongside it, IgnoreProperty-marked members carry
 * word ids, a meta item name, parent and perspective ids and a word list.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class ICView : Entity 
    {
        private List<ViewWord> words;

        public int CategoryId { get; set; }

        public int TypeId { get; set; }

        public int? StartPointMetaItemId { get; set; }

        public string ViewJSON { get; set; }

        public string Status { get; set; }

        public int EnterpriseId { get; set; }

        [IgnoreProperty(true)]
        public int EnterpriseWordId { get; set; }

        [IgnoreProperty(true)]
        public int CategoryWordId { get; set; }

        [IgnoreProperty(true)]
        public int StartMetaItemWordId { get; set; }

        public bool IsAutoCreated { get; set; }

        [IgnoreProperty(true)]
        public string MetaItemName { get; set; }

        [IgnoreProperty(true)]
        public int? ParentMetaItemId { get; set; }

        [IgnoreProperty(true)]
        public int TypeWordId { get; set; }

        [IgnoreProperty(true)]
        public int? PerspectiveId { get; set; }

        [IgnoreProperty(true)]
        public int? PerspectiveWordId { get; set; }

        [IgnoreProperty(true)]
        public List<ViewWord> Words { get => words ?? (words = new List<ViewWord>()); set => words = value; }

        [IgnoreProperty(true)]
        public int StartPointEnterpriseId { get; set; }
    }
}
