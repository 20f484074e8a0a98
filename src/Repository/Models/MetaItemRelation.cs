using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    /// <summary>
    /// Directed relation from one meta item to another.
    /// </summary>
    public class MetaItemRelation : Entity
    { 
    
        public int FromMetaItemId { get; set; }
        
        public int ToMetaItemId { get; set; }
        
        public bool IsPrimary { get; set; }
        
        public string Status { get; set; }
        /// <summary>
        /// Marks relations that belong to synchronization.
        /// </summary>
        public bool IsSynchronizationRelation { get; set; }

        /// <summary>
        /// Both ends are loaded separately and are null until set.
        /// </summary>
        [IgnoreProperty(true)]
        public MetaItem FromMetaItem { get; set; }
        [IgnoreProperty(true)]
        public MetaItem ToMetaItem { get; set; }
        /// <summary>
        /// The meta item at the other end from the one a query started at; filled only by the
        /// queries that select it.
        /// </summary>
        [IgnoreProperty(true)]
        public int MetaItemRelatedId { get; set; }
    }
}
