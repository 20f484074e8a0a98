/*
 * Response types for the permission item actions; StatusCode and StatusMessage come from
 * AbstractResponse and are filled in by the action methods.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.PermissionItemActions
{
    public class PermissionItemCRUDResponse : AbstractResponse
    {
        /// <summary>
        /// Id of the created, reused or deleted relation; the list methods leave it unset.
        /// </summary>
        public int Id { get; set; }

        public bool RefreshCache { get; set; }
    }

    public class PermissionItemResponse : AbstractResponse
    {
        List<PermissionItemDto>? permissionList;

        /// <summary>
        /// Reading this never yields null, because a null backing list, whether unset or assigned,
        /// is replaced with a new empty list on first read.
        /// </summary>
        public List<PermissionItemDto>? PermissionList
        {
            get
            {
                if (permissionList == null)
                {
                    permissionList = new List<PermissionItemDto>();
                }
                return permissionList;
            }
            set
            {
                permissionList = value;
            }
        }
    }
}
