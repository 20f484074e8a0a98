/*
 * Holds a shape's geometry and properties text, parent id and status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class Shape : Entity 
    {
        public string Geometry { get; set; }

        public string Properties { get; set; }

        public int ParentId { get; set; }

        public string Status { get; set; }
    }
}
