/*
 * Links two perspectives by id, with a style and a status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class RelaventRelation : Entity 
    {
        public int FromPerspectiveId { get; set; }

        public int ToPerspectiveId { get; set; }

        public string Style { get; set; }

        public string Status { get; set; }
    }
}
