/*
 * Places a meta item in a perspective at a sequence number.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class PerspectiveMetaItem : Entity 
    {
        public int PerspectiveId { get; set; }

        public int MetaItemId { get; set; }

        public int MetaItemSequence { get; set; }
    }
}
