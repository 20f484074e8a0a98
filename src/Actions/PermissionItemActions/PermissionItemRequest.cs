/*
 * Request shapes for the permission item actions. Each type extends AbstractRequest, whose OrgId
 * and TenantId the list methods copy into the per-entry requests they build.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.PermissionItemActions
{
    public class PermissionItemListCreateRequest : AbstractRequest
    {
        /// <summary>
        /// A JSON array of PermissionItemPostDto objects parsed with default System.Text.Json
        /// options, so names are case-sensitive. Only ItemId and EmployeeItemId are read from each
        /// entry.
        /// </summary>
        public string RelationArray { get; set; }
    }

    public class PermissionItemCreateRequest : AbstractRequest
    {
        public int ItemId { get; set; }

        public int EmployeeItemId { get; set; }
    }


    public class PermissionTypeCreateRequest : AbstractRequest
    {
        public int ItemId { get; set; }

        public int EmployeeItemId { get; set; }

        public string PermissionType { get; set; }
    }

    public class PermissionItemDeleteListRequest : AbstractRequest
    {
        /// <summary>
        /// Uses the same JSON shape as the create list, but only RelationId is read; entries whose
        /// RelationId is zero or less are skipped.
        /// </summary>
        public string RelationArray { get; set; }
    }

    public class PermissionItemDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class PermissionItemByItemIdRequest : AbstractRequest
    {
        public int ItemId { get; set; }
    }

    public class PermissionItemByEmployeeItemIdRequest : AbstractRequest
    {
        /// <summary>
        /// Carries the employee item id, which is passed to GetByEmployeeItemId.
        /// </summary>
        public int ItemId { get; set; }
    }

    public class PermissionItemByEmployeeAndMetaItemIdRequest : AbstractRequest
    {
        public int ItemId { get; set; }

        public int MetaItemId { get; set; }
    }
}
