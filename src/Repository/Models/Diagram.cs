/*
 * A named diagram whose content is JSON text, tied to a view id and a start item id.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class Diagram : Entity
    {
        public string Name { get; set; }
        public string DiagramJson { get; set; }
        public int ViewId { get; set; }
        public int StartPointItemId { get; set; }

    }
}
