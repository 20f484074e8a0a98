/*
 * Request and response data shapes for reading, creating and deleting links between items and
 * metaitems, each deriving from the shared abstract request or response base. Lookup requests
 * carry a single id, the post request carries the new link's settings, and responses return either
 * a relation list or a single id.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ItemMetaitemRelationActions
{
    public class ItemMetaitemRelationByItemIdRequest : AbstractRequest
    {
        public int ItemId { get; set; }
    }

    public class ItemMetaitemRelationByMetaitemIdRequest : AbstractRequest
    {
        public int MetaitemId { get; set; }
    }

    public class ItemMetaitemRelationPostRequest : AbstractRequest
    {
        public string ItemIds { get; set; }

        public int MetaitemId { get; set; }

        public int MetaitemPropertyId { get; set; }

        public string Status { get; set; }

        public bool IsExportId { get; set; }

        /// <summary>
        /// Nullable, so a post request may leave the dependent id unset.
        /// </summary>
        public int? DependentId { get; set; }

        public string DependentPath { get; set; }
    }

    public class ItemMetaitemRelationDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Declares no members of its own, so it carries only what the base request holds.
    /// </summary>
    public class SitePermissionItemMetaItemByItemIdRequest : AbstractRequest
    {

    }

    public class ItemMetaitemRelationsResponse : AbstractResponse
    {
        public ItemMetaitemRelationsResponse()
        {
            // Setting the list here means a newly built response holds an empty list rather than
            // null.
            ItemMetaitemRelations = new List<ItemMetaitemRelationDto>();
        }

        public IList<ItemMetaitemRelationDto> ItemMetaitemRelations { get; set; }
    }

    public class MetaItemRelationsCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }
}
