/*
 * Records how one entity row maps across a migration: the old entity name, id and status beside
 * the new ones.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class MigrationDetails : Entity 
    {
        public string OldEntity { get; set; }

        public int OldId { get; set; }

        public string OldStatus { get; set; }

        public string NewEntity { get; set; }

        public int NewId { get; set; }

        public string NewStatus { get; set; }
    }
}
