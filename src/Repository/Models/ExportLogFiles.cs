/*
 * Records an export file name, item name, exported item id and Status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class ExportLogFiles : Entity
    {
        public string FileName { get; set; }
        public string ItemName { get; set; }
        public int ExportItemId { get; set; }
        public string Status { get; set; }

    }
}
