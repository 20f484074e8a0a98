/*
 * Links an enterprise id to a business question id, with Status text.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class EnterpriseBusinessQuestion : Entity
    {
        public int EnterpriseId { get; set; }
        public int BusinessQuestionId { get; set; }
        public string Status { get; set; }

    }
}
