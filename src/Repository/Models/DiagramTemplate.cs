/*
 * A named diagram JSON text linked to an item id and a type id.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class DiagramTemplate : Entity
    {
        public int ItemId { get; set; }
        public string Name { get; set; }
        public string DiagramJson { get; set; }
        public int TypeId { get; set; }

    }
}
