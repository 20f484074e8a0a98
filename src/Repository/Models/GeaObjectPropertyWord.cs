/*
 * Links a GeaObjectProperty to a word by id, with a purpose code and Status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class GeaObjectPropertyWord : Entity
    {
        public int GeaObjectPropertyId { get; set; }
        public int WordId { get; set; }
        public int WordPurpose { get; set; }
        public string Status { get; set; }
    }
}
