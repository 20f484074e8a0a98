/*
 * Defines the request and response shapes for item relation operations: listing relations,
 * fetching one by id, creating one or a batch, deleting by id, by from/to pair or in a batch, and
 * swapping an old from/to pair for a new one. Requests derive from AbstractRequest and responses
 * from AbstractResponse, and the classes hold data only. The response constructors fill in an
 * empty list or a blank dto, so a fresh response never exposes null.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;
using System.Collections.Generic;

namespace TestSyncLibrary.Actions.ItemRelationActions
{
    /// <summary>
    /// Holds the from item, to item and relation id triple, with no base class.
    /// </summary>
    public class RelationPostDto
    {
        public int FromItemId { get; set; }
        public int ToItemId { get; set; }
        public int RelationId { get; set; }
    }
    public class ItemRelationListRequest : AbstractRequest
    {
        public int ItemId { get; set; }
        public int ToMetaItemId { get; set; }
        public string MetaItemIds { get; set; }
        public string Culture { get; set; }
        public bool IncludeChildRelations { get; set; }
        public bool IncludeEnglishCulture { get; set; }
    }
    public class ItemRelationListByItemIdRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class ItemRelationByIdRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class ItemRelationPostRequest : AbstractRequest
    {
        public int RelationId { get; set; }
        public int FromItemId { get; set; }
        public int ToItemId { get; set; }
       
        /// <summary>
        /// CreateProperties is the only flag that starts true, so a request that never sets it
        /// still asks for properties; every other flag here starts false.
        /// </summary>
        public bool createProperties = true;
        public bool CreateMetaItemRelation;
        public bool isFavoriteTaskRelation;
        /// <summary>
        /// Each property reads and writes the public field beside it, so the field and the property
        /// always hold the same value.
        /// </summary>
        public bool IsFavoriteTaskRelation { get { return isFavoriteTaskRelation; } set { isFavoriteTaskRelation = value; } }
        public bool CreateProperties { get { return createProperties; } set { createProperties = value; } }

        public bool relationFromItemChecklist;
        public bool RelationFromItemChecklist { get { return relationFromItemChecklist; } set { relationFromItemChecklist = value; } }
    }

    public class ItemRelationPostListRequest : AbstractRequest
    {
        /// <summary>
        /// Carries the whole batch as one string, not as a list of RelationPostDto.
        /// </summary>
        public string RelationArray { get; set; }
        public bool relationFromItemChecklist;
        public bool RelationFromItemChecklist { get { return relationFromItemChecklist; } set { relationFromItemChecklist = value; } }
    }

    public class ItemRelationDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class ItemRelationDeleteRequestByFromTo : AbstractRequest
    {
        public int FromItemId { get; set; }
        public int ToItemId { get; set; }
        public bool isFavoriteTaskRelation;
        public bool IsFavoriteTaskRelation { get { return isFavoriteTaskRelation; } set { isFavoriteTaskRelation = value; } }
    }

    public class ItemRelationDeleteCreateRequestByFromTo : AbstractRequest
    {
        /// <summary>
        /// Holds two endpoint pairs, old and new; any pair left unset stays 0.
        /// </summary>
        public int OldFromItemId { get; set; }
        public int OldToItemId { get; set; }
        public int NewFromItemId { get; set; }
        public int NewToItemId { get; set; }
    }

    public class ItemRelationDeleteListRequest : AbstractRequest
    {
        public string RelationArray { get; set; }
    }

    public class ItemRelationListByMetaItemsRequest : AbstractRequest
    {
        public int FromMetaItemId { get; set; }
        public int ToMetaItemId { get; set; }
    }

    public class ItemRelationListResponse : AbstractResponse
    {
        /// <summary>
        /// Starting with an empty list means a response with no matches is safe to enumerate,
        /// although the setter can still assign null.
        /// </summary>
        public ItemRelationListResponse()
        {
            ItemRelations = new List<ItemRelationDto>();
        }

        public IList<ItemRelationDto> ItemRelations { get; set; }
    }

    public class ItemRelationResponse : AbstractResponse
    {
        public ItemRelationResponse()
        {
            // Starts with a blank dto instead of null, so callers can read its fields before
            // anything is assigned.
            ItemRelation = new ItemRelationDto();
        }

        public ItemRelationDto ItemRelation { get; set; }
    }

    public class ItemRelationDeleteResponse : AbstractResponse
    {
        public ItemRelationDeleteResponse()
        {
            ItemRelations = new List<ItemRelationDto>();
        }

        public IList<ItemRelationDto> ItemRelations { get; set; }
    }

    public class ItemRelationCRUDResponse : AbstractResponse
    {
        /// <summary>
        /// Id stays 0 unless the handler sets it.
        /// </summary>
        public int Id { get; set; }
        public bool RefreshCache { get; set; }
    }
}
