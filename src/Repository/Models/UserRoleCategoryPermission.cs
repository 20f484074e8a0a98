/*
 * Links an item to a category by id, with a status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class UserRoleCategoryPermission : Entity 
    {
        public int ItemId { get; set; }

        public int CategoryId { get; set; }

        public string Status { get; set; }
    }
}
