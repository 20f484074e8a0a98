/*
 * A model with an int Id and Style and Status text.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class GuidingStatement : Entity
    {
        public string Style { get; set; }
        public string Status { get; set; }

    }
}
