/*
 * A named mapping kept as JSON text for a view id, with Status and an SpColumnMapping flag.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class ImportMappings : Entity
    {
        public string Name { get; set; }
        public int ViewId { get; set; }
        public string ImportMappingJSON { get; set; }
        public string Status { get; set; }
        public bool SpColumnMapping { get; set; }

    }
}
