/*
 * Request types that carry values from callers to the meta item actions; none holds logic beyond
 * default values. Each derives from AbstractRequest, either directly or through
 * MetaItemCommonRequest. That base supplies the shared name, description, type, enterprise,
 * perspective, parent and sort fields to the post, put and sense property requests.
 */
using System;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.MetaItemActions
{
    public class MetaItemRequest : AbstractRequest
    {
        public int Id { get; set; }
        public bool UseEnterprise { get; set; }
        /// <summary>
        /// The backing field starts as true, so a request that never sets IncludeChildMetaItems
        /// asks for child meta items. The list, sense list, by-name and enterprise perspective
        /// requests use the same default.
        /// </summary>
        private bool _includeChildMetaItems = true;
        public bool IncludeChildMetaItems
        {
            get { return _includeChildMetaItems; }
            set { _includeChildMetaItems = value; }
        }
    }

    public class MetaItemDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }
    public class CloneMetaItemToEnterpriseRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int EnterpriseId { get; set; }
        public int PerspectiveId { get; set; }
    }

    /// <summary>
    /// Declares no members and carries only what AbstractRequest defines, as does
    /// AllMetaItemRequest.
    /// </summary>
    public class AllConedMetaItems : AbstractRequest
    {

    }
    public class ConedMetaItemUnlinkRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class MetaItemListRequest : AbstractRequest
    {
        private bool _includeChildMetaItems = true;
        public bool IncludeChildMetaItems
        {
            get { return _includeChildMetaItems; }
            set { _includeChildMetaItems = value; }
        }
    }

    public class AllMetaItemRequest : AbstractRequest
    {

    }

    public class RelatedMetaItemListIdRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class SenseMetaItemListRequest : AbstractRequest
    {
        private bool _includeChildMetaItems = true;

        public bool IncludeChildMetaItems
        {
            get { return _includeChildMetaItems; }
            set { _includeChildMetaItems = value; }
        }
    }

    public class MetaItemByNameRequest : AbstractRequest
    {
        private bool _includeChildMetaItems = true;

        public string Name { get; set; }
        public bool IsSytemMetaItem { get; set; }

        public bool IncludeChildMetaItems
        {
            get { return _includeChildMetaItems; }
            set { _includeChildMetaItems = value; }
        }
    }

    public class MetaItemIdByNameRequest : AbstractRequest
    {
        public string Name { get; set; }
        public bool IsSytemMetaItem { get; set; }
    }
    public class MetaItemListByEnterprisePerspectiveRequest : AbstractRequest
    {
        private bool _includeChildMetaItems = true;

        /// <summary>
        /// Unlike the child flag, this backing field has no initialiser, so IncludePageUrlMetaItem
        /// is false unless the caller sets it.
        /// </summary>
        private bool _includePageUrlMetaItem;
        public int EnterpriseId { get; set; }
        /// <summary>
        /// PerspectiveId is nullable while EnterpriseId is not, so a request can name an enterprise
        /// without a perspective.
        /// </summary>
        public int? PerspectiveId { get; set; }
        public bool IncludeChildMetaItems
        {
            get { return _includeChildMetaItems; }
            set { _includeChildMetaItems = value; }
        }

        public bool IncludePageUrlMetaItem
        {
            get { return _includePageUrlMetaItem; }
            set { _includePageUrlMetaItem = value; }
        }
    }

    /// <summary>
    /// ClonedMetaItemId is nullable, so a post can leave it out, and it is added on top of the
    /// common fields.
    /// </summary>
    public class MetaItemPostRequest : MetaItemCommonRequest
    {
        public int? ClonedMetaItemId { get; set; }
        public bool IsSenseMetaItem { get; set; }
        public string SenseProperty { get; set; }
        public string SensePropertyDescription { get; set; }
    }

    /// <summary>
    /// Copy and move share the source, destination, enterprise and perspective fields. Only copy
    /// adds Option and Name, and the nullable Ids may be omitted.
    /// </summary>
    public class CopyMetaItemRequest : AbstractRequest
    {
        public int CopiedMetaItemId { get; set; }
        public int? DestinationMetaItemId { get; set; }
        public int? EnterpriseId { get; set; }
        public int? PerspectiveId { get; set; }
        public string Option { get; set; }
        public string Name { get; set; }
    }

    public class MoveMetaItemRequest : AbstractRequest
    {
        public int CopiedMetaItemId { get; set; }
        public int? DestinationMetaItemId { get; set; }
        public int? EnterpriseId { get; set; }
        public int? PerspectiveId { get; set; }
    }

    /// <summary>
    /// Put adds the target Id and a non-nullable SensePropertyId to the common fields, which the
    /// post request lacks.
    /// </summary>
    public class MetaItemPutRequest : MetaItemCommonRequest
    {
        public int Id { get; set; }
        public bool IsSenseMetaItem { get; set; }
        public int SensePropertyId { get; set; }
        public string SenseProperty { get; set; }
        public string SensePropertyDescription { get; set; }
    }

    public class SensePropertiesRequest : MetaItemCommonRequest
    {
        public int Id { get; set; }
    }

    public class SensePropertiesDeleteRequest : MetaItemCommonRequest
    {
        /// <summary>
        /// Several Ids travel as one string rather than as a list.
        /// </summary>
        public string Ids { get; set; }
    }

    public class GetInfoRequest:AbstractRequest
    {
        public string InfoType { get; set; }
    }

    /// <summary>
    /// Base of the post, put and sense property requests; it is declared after them, which C#
    /// allows.
    /// </summary>
    public class MetaItemCommonRequest : AbstractRequest
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public int Type { get; set; }
        public int EnterpriseId { get; set; }
        public int? PerspectiveId { get; set; }
        public int ParentId { get; set; }
        public int SortType { get; set; }
    }

    public class MetaItemTypeRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string Culture { get; set; }
    }
    public class MetaItemTypeListRequest : AbstractRequest
    {
        public string Culture { get; set; }
    }
    public class ChildMetaItemListRequest : AbstractRequest
    {
        public int MetaItemId { get; set; }
    }

    /// <summary>
    /// IsRoot is a plain flag, so it is false unless it is set.
    /// </summary>
    public class MetaItemWithChildrenRequest : AbstractRequest
    {
        public int Id { get; set; }
        public bool IsRoot { get; set; }
    }
    public class MetaItemChildrenRequest : AbstractRequest
    {
        public int MetaItemId { get; set; }
        public int MetaItemTypeId { get; set; }
    }
    public class MetaItemStyleRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string Style { get; set; }
    }
    public class RelatedMetaItemListRequest : AbstractRequest
    {
        /// <summary>
        /// The constructor sets FetchFirstLevelChild to true by default, so callers must set it to
        /// false to turn it off.
        /// </summary>
        public RelatedMetaItemListRequest()
        {
            FetchFirstLevelChild = true;
        }
        public int MetaItemId { get; set; }
        public int EnterpriseId { get; set; }
        public int PerspectiveId { get; set; }
        public bool FetchFirstLevelChild { get; set; }
    }

    public class WebRelatedMetaItemListRequest : AbstractRequest
    {
        public int EnterpriseId { get; set; }
        public int PerspectiveId { get; set; }
    }
}
