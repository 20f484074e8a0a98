/*
 * Links an employee item to an item by id, with a status. Item and EmployeeItem hold the loaded
 * objects for those ids.
 */
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class PermissionItem : Entity 
    {
        public int ItemId { get; set; }

        public int EmployeeItemId { get; set; }

        public string Status { get; set; }

        [IgnoreProperty(true)]
        public Item Item { get; set; }

        [IgnoreProperty(true)]
        public Item EmployeeItem { get; set; }

    }
}
