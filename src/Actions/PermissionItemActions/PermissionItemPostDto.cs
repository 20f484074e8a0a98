/*
 * Describes one relation entry parsed from a RelationArray JSON string: create reads the item ids,
 * and delete reads RelationId.
 */
namespace TestSyncLibrary.Actions.PermissionItemActions
{
    public class PermissionItemPostDto
    {
        public int ItemId { get; set; }

        public int EmployeeItemId { get; set; }

        public int RelationId { get; set; }

        public string PermissionType { get; set; }
    }
}
