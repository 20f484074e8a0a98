using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ItemActions
{
    #region Read

    /// <summary>
    /// One item by Id. The fetch flags choose whether validated and historic words are loaded;
    /// VersionNumber picks the version whose words are shown.
    /// </summary>
    public class ItemRequest : AbstractRequest
    {
        public int Id { get; set; }
        /// <summary>
        /// Child items are loaded unless a caller asks for none.
        /// </summary>
        public bool IncludeChildItems { get; set; } = true;
        public bool IncludeProperties { get; set; }
        public int VersionNumber { get; set; }
        public bool fetchValidated { get; set; }
        public bool fetchHistoric { get; set; }
        /// <summary>
        /// Query-string form of the child items flag ("true"/"false"); it sets IncludeChildItems.
        /// </summary>
        public string includeChildItems { get => IncludeChildItems.ToString().ToLower(); set => IncludeChildItems = bool.Parse(value); }
    }

    /// <summary>
    /// One item by Id, with its children and properties when asked.
    /// </summary>
    public class ItemRequestById : AbstractRequest
    {
        public int Id { get; set; }
        public bool IncludeChildItems { get; set; }
        public bool IncludeProperties { get; set; }
    }

    /// <summary>
    /// The child items of the item with Id.
    /// </summary>
    public class ChildItemsRequest : AbstractRequest
    {
        public int Id { get; set; }
        public bool IncludeChildItems { get; set; }
        public bool IncludeProperties { get; set; }
    }

    /// <summary>
    /// The child items of the item with Id that are of the meta item MetaItemId.
    /// </summary>
    public class ChildItemsFromParentMetaitemRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int MetaItemId { get; set; }
        public bool IncludeChildItems { get; set; }
        public bool IncludeProperties { get; set; }
    }

    /// <summary>
    /// The top-level items of the meta item with Id.
    /// </summary>
    public class FirstLevelItemListByMetaItemRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Published items.
    /// </summary>
    public class PublishedItemsRequest : AbstractRequest
    {
    }

    /// <summary>
    /// The items of the meta item with Id. Unless Validated is set, only items that are not
    /// deleted are listed; QWord filters them by name.
    /// </summary>
    public class ItemListByMetaItemRequest : AbstractRequest
    {
        public int Id { get; set; }
        public bool IncludeChildItems { get; set; }
        public bool IncludeItemHeirarchy { get; set; }
        public bool includeProperties { get; set; }
        public string QWord { get; set; }
        public bool Validated { get; set; }
    }

    /// <summary>
    /// As ItemListByMetaItemRequest, and also lists the items of the meta items cloned from it.
    /// </summary>
    public class ItemListByMetaItemAndCloneRequest : ItemListByMetaItemRequest
    {
    }

    /// <summary>
    /// The items of the meta item with Id as a table of their values of the property
    /// PropertyName.
    /// </summary>
    public class ItemListWithPropertiesByMetaItemRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string PropertyName { get; set; }
        public bool IncludeChildItems { get; set; }
        /// <summary>
        /// Query-string form of the child items flag ("true"/"false").
        /// </summary>
        public string includeChildItems { get; set; }
    }

    /// <summary>
    /// The items of the meta item with Id whose words match SearchText.
    /// </summary>
    public class ItemListBySearchTextAndMetaItemRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string SearchText { get; set; }
    }

    /// <summary>
    /// The items of the meta items of the type called Name.
    /// </summary>
    public class ItemsByMetaItemTypeNameRequest : AbstractRequest
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// The items of the enterprise with EnterpriseId.
    /// </summary>
    public class ItemsByEnterPriseAndTypeRequest : AbstractRequest
    {
        public int EnterpriseId { get; set; }
    }

    /// <summary>
    /// The functions of the employee item with Id.
    /// </summary>
    public class FunctionsByEmployeeIdRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// The item or meta item (IsMetaItem) with Id rendered through the view ViewId, as a table or,
    /// for IsCSVExport, as CSV text with ColSep between columns (";" when empty).
    /// ImportFileName limits the rows to the items logged for that import file.
    /// </summary>
    public class ItemByViewRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int ViewId { get; set; }
        public bool IsMetaItem { get; set; }
        public bool IsCSVExport { get; set; }
        public bool ExcludeColumnRepeat { get; set; }
        public string ColSep { get; set; }
        public string ImportFileName { get; set; }
    }

    #endregion

    #region Write

    /// <summary>
    /// Fields for creating an item of the meta item MetaItemId; a ParentId of null or 0 makes a
    /// top-level item and a null Sequence puts it last.
    /// </summary>
    public class ItemPostRequest : AbstractRequest
    {
        public int MetaItemId { get; set; }
        public int? ParentId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string ItemJSON { get; set; }
        public int? Sequence { get; set; }
    }

    /// <summary>
    /// Same descriptive fields as the post request plus the Id of the item to change. A null
    /// ParentId keeps the current parent; UpdateNameWordOnly leaves the other words as they are.
    /// </summary>
    public class ItemPutRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int MetaItemId { get; set; }
        public int? ParentId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public bool UpdateNameWordOnly { get; set; }
        /// <summary>
        /// Skips the check that keeps tenant users from being renamed.
        /// </summary>
        public bool IgnoreTenantUser { get; set; }
    }

    /// <summary>
    /// Renames the items Ids (their Name word) and corrects their export ids.
    /// </summary>
    public class ItemCorrectExportIdsRequest : AbstractRequest
    {
        public List<int> Ids { get; set; }
        public string Name { get; set; }
        public int? ParentId { get; set; }
        public bool UpdateNameWordOnly { get; set; }
    }

    public class ItemStyleRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string Style { get; set; }
    }

    /// <summary>
    /// Replaces the JSON stored on the item with Id.
    /// </summary>
    public class ItemJSONRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string ItemJSON { get; set; }
    }

    public class ItemPublishRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Identifies the item to delete.
    /// </summary>
    public class ItemDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Items to delete, as a comma-separated list of ids.
    /// </summary>
    public class ItemDeleteListRequest : AbstractRequest
    {
        public string IdArray { get; set; }
    }

    /// <summary>
    /// Copies the item with Id, named ItemName, under the item DestinationItemId or, when that is
    /// not set, as a top-level item of the meta item DestinationMetaItemtId.
    /// </summary>
    public class ItemCopyRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int? DestinationItemId { get; set; }
        public int? DestinationMetaItemtId { get; set; }
        public string ItemName { get; set; }
    }

    /// <summary>
    /// As ItemCopyRequest, and also copies the item's children and relations.
    /// </summary>
    public class ItemCopyWithRelationRequest : ItemCopyRequest
    {
    }

    /// <summary>
    /// As ItemCopyWithRelationRequest, and also copies the diagrams that start at a copied item.
    /// </summary>
    public class ItemCopyWithDiagramsRequest : ItemCopyWithRelationRequest
    {
        /// <summary>
        /// The copy part of this request, for CopyWithRelation.
        /// </summary>
        public ItemCopyWithRelationRequest ToCopyRequest()
        {
            return this;
        }
    }

    /// <summary>
    /// Moves the item with Id under the item DestinationItemId or, when that is not set, to the
    /// top level of the meta item DestinationMetaItemtId.
    /// </summary>
    public class ItemMoveRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int? DestinationItemId { get; set; }
        public int? DestinationMetaItemtId { get; set; }
    }

    /// <summary>
    /// Moves the item with Id after its sibling DestinationId; a DestinationId of 0 puts it first
    /// under ParentId.
    /// </summary>
    public class ItemReOrderRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int DestinationId { get; set; }
        public int ParentId { get; set; }
    }

    #endregion
}
