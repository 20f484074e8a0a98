/*
 * Ties an item to a service, optionally under a parent link, a property or a related item, with
 * export flags. IsExportDeleted and IsInheritedColumn start false, which is also the bool default.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class ItemServiceRelation : Entity
    {
        public int ItemId { get; set; }
        public int ServiceId { get; set; }
        public int? ParentItemServiceId { get; set; }
        public string Status { get; set; }
        public bool IsExported { get; set; }
        public bool IsExportDeleted { get; set; } = false;
        public int? MetaItemPropertyId { get; set; }
        public int? RelatedItemId { get; set; }
        public string PropertyJSON { get; set; }
        public bool IsInheritedColumn { get; set; } = false;

    }
}
