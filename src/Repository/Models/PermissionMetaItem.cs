/*
 * Links an item to a meta item by id, with a status. Item and MetaItem hold the loaded objects for
 * those ids.
 */
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class PermissionMetaItem : Entity 
    {
        public int ItemId { get; set; }

        public int MetaItemId { get; set; }

        public string Status { get; set; }

        [IgnoreProperty(true)]
        public Item Item { get; set; }

        [IgnoreProperty(true)]
        public MetaItem MetaItem { get; set; }
    }
}
