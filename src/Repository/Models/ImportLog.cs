/*
 * One import log row: file, item and entity names, the new id, whether the entry already existed,
 * comments, Status, and the CSV row number and header.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class ImportLog : Entity
    {
        public string FIleName { get; set; }
        public string ItemName { get; set; }
        public string EntityName { get; set; }
        public int NewId { get; set; }
        public string Comments { get; set; }
        public bool IsExisting { get; set; }
        public string Status { get; set; }
        public int CSVRowNo { get; set; }
        public string CSVHeaderName { get; set; }

    }
}
