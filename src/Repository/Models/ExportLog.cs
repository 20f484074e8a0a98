/*
 * One export entry: it belongs to an export log file id, names an item with optional parent and
 * service ids, and keeps response text.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class ExportLog : Entity
    {
        public int ExportLogFileId { get; set; }
        public int ItemId { get; set; }
        public int? ParentItemId { get; set; }
        public int? ServiceItemId { get; set; }
        public string ServiceItemUniqueName { get; set; }
        public string Response { get; set; }

    }
}
