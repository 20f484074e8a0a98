/*
 * Links a perspective to a business question by id, with a status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class PerspectiveBusinessQuestion : Entity 
    {
        public int PerspectiveId { get; set; }

        public int BusinessQuestionId { get; set; }

        public string Status { get; set; }
    }
}
