/*
 * Holds diagram JSON text for one enterprise id, with Status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class EnterpriseDiagram : Entity
    {
        public int EnterpriseId { get; set; }
        public string DiagramJSON { get; set; }
        public string Status { get; set; }

    }
}
