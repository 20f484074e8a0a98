/*
 * Request types for the link actions. Each carries OrgId and TenantId from AbstractRequest plus
 * the ids its action needs, and the two list requests carry a JSON string of
 * PermissionMetaItemPostDto entries.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.PermissionMetaItemActions
{
    /// <summary>
    /// One entry of RelationArray: bulk create reads ItemId and MetaItemId, while bulk delete reads
    /// only RelationId.
    /// </summary>
    public class PermissionMetaItemPostDto
    {
        public int ItemId { get; set; }
        public int MetaItemId { get; set; }
        public int RelationId { get; set; }
    }
    public class PermissionItemMetaItemListCreateRequest : AbstractRequest
    {
        public string RelationArray { get; set; }
    }
    public class PermissionItemMetaItemCreateRequest : AbstractRequest
    {
        public int ItemId { get; set; }
        public int MetaItemId { get; set; }
    }
    public class PermissionItemMetaItemDeleteListRequest : AbstractRequest
    {
        public string RelationArray { get; set; }
    }
    public class PermissionItemMetaItemDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }
    public class PermissionItemMetaItemByItemIdRequest : AbstractRequest
    {
        public int ItemId { get; set; }
    }
    public class PermissionItemMetaItemByMetaItemIdRequest : AbstractRequest
    {
        public int MetaItemId { get; set; }
    }
}
