/*
 * Links a perspective to a guiding statement by id, with a status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class PerspectiveGuidingStatement : Entity
    {
        public int PerspectiveId { get; set; }

        public int GuidingStatementId { get; set; }

        public string Status { get; set; }
    }
}
