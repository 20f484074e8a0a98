/*
 * Stores numbered JSON versions of a diagram, each tagged with DiagramId and VersionNumber.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class DiagramVersion : Entity
    {
        public int DiagramId { get; set; }
        public int VersionNumber { get; set; }
        public string VersionJson { get; set; }

    }
}
