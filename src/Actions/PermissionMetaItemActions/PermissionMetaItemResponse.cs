/*
 * Response types for the link actions: the CRUD response returns the affected link Id, and the
 * list response returns the mapped links.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.PermissionMetaItemActions
{
    public class PermissionMetaItemCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
        public bool RefreshCache { get; set; }
    }

    public class PermissionMetaItemResponse : AbstractResponse
    {
        private List<PermissionMetaItemDto> permissionList;
        /// <summary>
        /// The getter creates an empty list whenever the field is null, so it never returns null,
        /// even after being set to null.
        /// </summary>
        public List<PermissionMetaItemDto> PermissionList
        {
            get
            {
                if (permissionList == null)
                {
                    permissionList = new List<PermissionMetaItemDto>();
                }
                return permissionList;
            }
            set { permissionList = value; }
        }
    }
}
