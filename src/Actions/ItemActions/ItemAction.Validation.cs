/*
 * Maps repository Item rows to ItemDto objects, validates incoming requests, checks a user's
 * permission on a meta item, and soft-deletes or moves the records that hang off an item. Each
 * method works through the repository and action fields that InitializeRepositories builds on the
 * tenant context. That method must succeed before anything else here runs. Most validators set a
 * failing StatusCode first and clear it to null only once every check passes, so any early return
 * leaves the error code in place. Deletions never remove rows: they append a Deleted entry to the
 * row's status JSON and update it.
 */
using System.Data;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ItemActions;

/// <summary>
/// Item Class
/// </summary>
public partial class ItemAction : AbstractAction
{
    #region Public Methods

    /// <summary>
    /// Map repo model to dto
    /// </summary>
    /// <param name="repoItems"></param>
    /// <param name="includeChildItems"></param>
    /// <returns></returns>
    public List<ItemDto> MapItemsInfo(List<Item> repoItems, bool includeChildItems, bool includeProperties)
    {
        // Any exception is logged and turned into an empty list, so a caller cannot tell a failure
        // from an input with no items.
        try
        {
            // An empty input returns before any repository query is made.
            if (repoItems.Count == 0)
            {
                return [];
            }

            // get item properties
            var itemProperties = new List<ItemPropertyDto>();
            // Properties for all items are fetched in one call by the list of item ids and mapped
            // together, then split per item inside the loop instead of being queried once per
            // item.
            if (includeProperties)
            {
                var repoItemProperties = GetItemPropertiesByItemIds(repoItems.Select(i => i.Id).ToList());
                if (repoItemProperties.Any())
                {
                    // If no property rows are found, itemProperties stays empty, so each item gets
                    // an empty list rather than null when includeProperties is true.
                    itemProperties = [.. itemPropertyAction.MapItemProperties(repoItemProperties, repoItems)];
                }
            }

            var itemDtos = new List<ItemDto>();

            foreach (var repoItem in repoItems)
            {
                var itemName = repoItem.Name;
                // An item counts as name-validated only when ValidatedName has text, so both null
                // and "" give false.
                var isNameValidated = !string.IsNullOrEmpty(repoItem.ValidatedName);
                // This stays null when includeProperties is false, so ItemProperties is null in
                // that case and a possibly empty list otherwise; each item filters the whole
                // property list by its own id.
                List<ItemPropertyDto>? properties = null;
                if (includeProperties)
                {
                    properties = itemProperties.Where(obj => obj.ItemId == repoItem.Id).ToList();
                }

                // SignificantName is looked up only when MetaItemWordId > 0, passing the item's
                // MetaItemId with WordPurpose.Name. ChildItems are filled recursively only when
                // includeChildItems is set. HasChildren comes from the repository's ChildItems
                // count either way.
                var itemDto = new ItemDto
                {
                    Id = repoItem.Id,
                    Name = itemName,
                    MetaItemId = repoItem.MetaItemId,
                    SignificantName = repoItem.MetaItemWordId > 0 ? GetMetaItemWordValue(repoItem.MetaItemId, WordPurpose.Name, _metaItemWordRepository, _wordRepository, _metaItemRepository) : string.Empty,
                    ParentId = repoItem.ParentId,
                    Status = GetDtoListObject<StatusDto>(repoItem.Status),
                    ChildItems = includeChildItems ? GetChildItemsInfo(repoItem.Id, includeProperties) : [],
                    ItemJson = repoItem.ItemJSON,
                    Sequence = repoItem.Sequence,
                    IsHistoric = repoItem.IsHistoric,
                    HasChildren = repoItem.ChildItems.Count > 0,
                    ItemProperties = properties,
                    IsNameValidated = isNameValidated,
                    MetaItemTypeName = !string.IsNullOrEmpty(repoItem.MetaItemTypeName) ? repoItem.MetaItemTypeName : string.Empty,
                    IsRecursive = repoItem.IsRecursive
                };

                itemDtos.Add(itemDto);
            }

            return itemDtos;
        }
        catch (Exception ex)
        {
            // The items mapped before the exception are dropped as well; the whole result becomes
            // empty.
            Logger.Error(ex);
            return [];
        }
    }

    /// <summary>
    /// Method to get the Licence item details
    /// </summary>
    /// <returns></returns>
    private ItemDto GetLicenceItemDetails()
    {
        // Starts as an empty ItemDto and is replaced only when every lookup below succeeds, so the
        // method returns an empty object, never null, when nothing is found or an exception
        // occurs.
        var licenceItem = new ItemDto();
        try
        {
            // FirstOrDefault over the id projection yields 0 when no word matches, and the > 0
            // test treats that as not found.
            var wordId = _wordRepository.GetWordByValueAndSemanticId("ICLicence", (int)SemanticWord.MetaItem).Select(s => s.Id).FirstOrDefault();
            if (wordId > 0)
            {
                var metaItemsByWordIds = _metaItemRepository.GetMetaItemByWordId(wordId, 1, 0, 0).ToList();
                // Meta items with Type 1 are dropped, and the id of the first remaining one is
                // used.
                var metaItems = metaItemsByWordIds.Where(o => o.Type != 1).ToList();
                if (metaItems.Count > 0)
                {
                    var metaItemId = metaItems.Select(mi => mi.Id).FirstOrDefault();
                    if (metaItemId > 0)
                    {
                        // Properties are included and child items are not, because GetAllItems
                        // passes false for child items.
                        var repoModelItems = GetAllItems(metaItemId, true).Items.ToList();
                        if (repoModelItems.Count > 0)
                        {
                            // Sorting by Name and taking the last entry picks the greatest name.
                            // For example, names "A" and "B" return the "B" item; the list is
                            // non-empty here, so the result is never null.
                            licenceItem = repoModelItems.OrderBy(obj => obj.Name).LastOrDefault();
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }

        return licenceItem;
    }

    /// <summary>
    /// All non-deleted items of one meta item, mapped without their child items; includeProperties
    /// adds each item's properties.
    /// </summary>
    private ItemListResponse GetAllItems(int metaItemId, bool includeProperties)
    {
        // StatusCode is "200" even when MapItemsInfo caught an exception and returned an empty
        // list.
        return new ItemListResponse
        {
            Items = MapItemsInfo(_itemRepository.GetAllItemsByMetaItem(metaItemId).ToList(), false, includeProperties),
            StatusCode = "200"
        };
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Method to initialize repositories
    /// </summary>
    private bool InitializeRepositories()
    {
        // With no tenant context nothing is assigned and the fields keep their previous values,
        // which are null on a first call. Callers must check the result before touching any
        // repository.
        if (TenantDbContext == null)
        {
            return false;
        }

        // Every repository is built on the same TenantDbContext, so they all work against one
        // tenant database.
        _irPropertyWordRepository = new ItemRelationPropertyWordRepository(TenantDbContext);
        _itemMetaitemRelationPropertyWordRepository = new ItemMetaitemRelationPropertyWordRepository(TenantDbContext);
        _itemMetaitemRelationPropertyRepository = new ItemMetaitemRelationPropertyRepository(TenantDbContext);
        _itemRelationPropertyRepository = new ItemRelationPropertyRepository(TenantDbContext);
        _itemRepository = new ItemRepository(TenantDbContext);
        _itemVersionRepository = new ItemVersionRepository(TenantDbContext);
        _imageRepository = new ImageRepository(TenantDbContext);
        _shapeRepository = new ShapeRepository(TenantDbContext);
        _itemWordRepository = new ItemWordRepository(TenantDbContext);
        _wordRepository = new WordRepository(TenantDbContext);
        _metaItemRepository = new MetaItemRepository(TenantDbContext);
        _metaItemWordRepository = new MetaItemWordRepository(TenantDbContext);
        _metaItemPropertyRepository = new MetaItemPropertyRepository(TenantDbContext);
        _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
        _itemPropertyWordRepository = new ItemPropertyWordRepository(TenantDbContext);
        // The action helpers also receive MongoDatabase. itemRelationAction is used by
        // CheckPermissionOnMetaItem and itemPropertyAction by MapItemsInfo.
        itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
        itemPropertyAction = new ItemPropertyAction(TenantDbContext, MongoDatabase);
        styleAction = new StyleAction(TenantDbContext, MongoDatabase);
        metaItemPropertyAction = new MetaItemPropertyAction(TenantDbContext, MongoDatabase);
        _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
        _enterpriseRepository = new EnterpriseRepository(TenantDbContext);
        _viewRepository = new ViewRepository(TenantDbContext);
        _itemPropertyRepository = new ItemPropertyRepository(TenantDbContext);
        _cultureDataRepository = new CultureDataRepository(TenantDbContext);
        _metaItemTypeRepository = new MetaItemTypeRepository(TenantDbContext);
        _itemServiceRelationRepository = new ItemServiceRelationRepository(TenantDbContext);
        _importLogRepository = new ImportLogRepository(TenantDbContext);
        _metaItemRelationRepository = new MetaItemRelationRepository(TenantDbContext);
        _permissionMetaItemRepository = new PermissionMetaItemRepository(TenantDbContext);
        _permissionItemRepository = new PermissionItemRepository(TenantDbContext);
        return true;
    }

    /// <summary>
    /// Method to validate the request
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    /// <returns></returns>
    private bool ValidateRequest(ItemJSONRequest request, ItemCRUDResponse response)
    {
        // The basic checks write to a scratch AbstractResponse, and its code and message are then
        // copied onto the CRUD response. On success the StatusCode copied is null.
        var abstractResponse = new AbstractResponse();
        var isValid = ValidateBasicRequest(request.Id, abstractResponse);
        response.StatusCode = abstractResponse.StatusCode;
        response.StatusMessage = abstractResponse.StatusMessage;
        return isValid;
    }

    /// <summary>
    /// Method to validate the request
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    /// <returns></returns>
    private bool ValidateRequest(ItemStyleRequest request, ItemCRUDResponse response)
    {
        // Same flow as the JSON request overload; only the request's Id is checked.
        var abstractResponse = new AbstractResponse();
        var isValid = ValidateBasicRequest(request.Id, abstractResponse);
        response.StatusCode = abstractResponse.StatusCode;
        response.StatusMessage = abstractResponse.StatusMessage;
        return isValid;
    }

    /// <summary>
    /// Method to check Permission On MetaItem
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    private bool CheckPermissionOnMetaItem(ItemListByMetaItemRequest request, ItemListResponse response)
    {
        // "401" is set up front so every false return below keeps it; only the two success paths
        // clear it to null.
        response.StatusCode = "401";
        // Without ModifiedBy no check runs, and the method falls through to success.
        if (request.ModifiedBy.HasValue)
        {
            // The role meta items are every "SystemRole" meta item. When OrgId is 1, the meta item
            // whose word is "Specific Role" is added to them.
            var systemRoleMetaItems = _metaItemRepository.GetMetaItemsByType("SystemRole", 0).ToList();
            if (request.OrgId == 1)
            {
                var applicationRoleWordId = _wordRepository.GetWordByValueAndSemanticId("Specific Role", (int)SemanticWord.MetaItem).Select(s => s.Id).FirstOrDefault();
                if (applicationRoleWordId > 0)
                {
                    var applicationRoleMetaItem = _metaItemRepository.GetMetaItemByWordId(applicationRoleWordId, 1, 0, request.OrgId).FirstOrDefault();
                    if (applicationRoleMetaItem != null)
                    {
                        systemRoleMetaItems.Add(applicationRoleMetaItem);
                    }
                }
            }

            // For each role meta item, the user's relations to it are fetched. If the related role
            // item is named "ic administrator" (compared after ToLower), access is granted at once
            // and the organization checks below are skipped.
            foreach (var systemRoleMetaItem in systemRoleMetaItems)
            {
                var itemRelationListRequest = new ItemRelationListRequest();
                itemRelationListRequest.ItemId = request.ModifiedBy.Value;
                itemRelationListRequest.ToMetaItemId = systemRoleMetaItem.Id;
                itemRelationListRequest.TenantId = request.TenantId;
                itemRelationListRequest.Culture = request.Culture;
                var itemRelations = itemRelationAction.Get(itemRelationListRequest);
                foreach (var item in itemRelations.ItemRelations)
                {
                    // A relation can be stored in either direction, so the end whose meta item is
                    // the role meta item gives the role item id.
                    var itemId = item.FromMetaItemId == systemRoleMetaItem.Id ? item.FromItemId : item.ToItemId;
                    var roleItem = _itemRepository.GetById(itemId);
                    if (roleItem != null && roleItem.Name.ToLower() == "ic administrator")
                    {
                        response.StatusCode = null;
                        return true;
                    }
                }
            }

            // Otherwise access is decided through the user's organization: the user item's meta
            // item is resolved from clone to actual, its synchronization relation gives the
            // organization meta item, and the organization item carrying the user's name is looked
            // up.
            var currentItem = _itemRepository.GetById(request.ModifiedBy.Value);
            if (currentItem != null)
            {
                var actualMetaItemId = _metaItemRepository.GetActualMetaItemIdFromCloneMetaItemId(currentItem.MetaItemId);
                var syncRelation = _metaItemRelationRepository.GetMetaItemRelationsByMetaItemId(actualMetaItemId).FirstOrDefault(obj => obj.IsSynchronizationRelation);
                if (syncRelation != null)
                { 
                    // The organization meta item is whichever end of the synchronization relation
                    // is not the user's own meta item.
                    var organizationMetaItemId = syncRelation.FromMetaItemId == actualMetaItemId ? syncRelation.ToMetaItemId : syncRelation.FromMetaItemId;

                    var organizationItem = _itemRepository.GetItemByNameAndMetaItemId(currentItem.Name, organizationMetaItemId).FirstOrDefault();
                    if (organizationItem != null)
                    {
                        // request.Id is treated here as a meta item id and resolved from clone to
                        // actual before its permission rows are read.
                        var actualRequestMetaItemId = _metaItemRepository.GetActualMetaItemIdFromCloneMetaItemId(request.Id);
                        var permissionMetaItem = _permissionMetaItemRepository.GetByMetaItemId(actualRequestMetaItemId);
                        if (permissionMetaItem.Any())
                        {
                            // The ItemIds of the permission rows are the role items allowed on
                            // this meta item. The role meta item is taken from the first row's
                            // Item.
                            var permissionMetaItemIds = permissionMetaItem.Select(obj => obj.ItemId).ToList();
                            var applicationRoleMetaItemId = permissionMetaItem.FirstOrDefault().Item.MetaItemId;
                            // Access is granted if the organization item relates, in either
                            // direction, to any permitted role item. For example, organization
                            // item 10 related to item 42 with permission rows for {42, 57} passes;
                            // related only to 99, it fails.
                            var relation = _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds([organizationItem.Id], [applicationRoleMetaItemId]).ToList();
                            var isUserHavePermissionOnThisRequestMetaItem = false;
                            foreach (var rl in relation)
                            {
                                var itemId = rl.FromItemId == organizationItem.Id ? rl.ToItemId : rl.FromItemId;
                                if (permissionMetaItemIds.Contains(itemId))
                                {
                                    isUserHavePermissionOnThisRequestMetaItem = true;
                                    break;
                                }
                            }
                            if (!isUserHavePermissionOnThisRequestMetaItem)
                            {
                                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.MetaItemPermission_Unauthorized;
                                return false;
                            }
                        }
                        else
                        {
                            // A meta item with no permission rows denies access instead of being
                            // open to all.
                            response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.MetaItemPermission_Unauthorized;
                            return false;
                        }
                    }
                    else
                    {
                        // Denied when no item of the organization meta item has the user's name.
                        response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.MetaItemPermission_Unauthorized;
                        return false;
                    }
                }
                else
                {
                    // Denied when the user's meta item has no synchronization relation.
                    response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.MetaItemPermission_Unauthorized;
                    return false;
                }
            }
            else
            {
                // Denied when the ModifiedBy id matches no item.
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.MetaItemPermission_Unauthorized;
                return false;
            }
        }
        // Reached only when ModifiedBy is null.
        response.StatusCode = null;
        return true;
    }

    /// <summary>
    /// Method to validate the request
    /// </summary>
    /// <param name="requestId"></param>
    /// <param name="response"></param>
    /// <returns></returns>
    private bool ValidateBasicRequest(int requestId, AbstractResponse response)
    {
        // "400" stays set unless the id is positive and the item exists. A non-positive id fails
        // without any database lookup.
        response.StatusCode = "400";
        if (requestId <= 0)
        {
            response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
            return false;
        }

        if (!IsItemExists(requestId))
        {
            response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.Item);
            return false;
        }

        response.StatusCode = null;
        return true;
    }

    /// <summary>
    /// Method to validate the request
    /// </summary>
    /// <param name="requestMetaItemId"></param>
    /// <param name="response"></param>
    /// <returns></returns>
    private bool ValidateMetaItemRequest(int requestMetaItemId, AbstractResponse response)
    {
        // Unlike the other validators this one never sets StatusCode, only StatusMessage, so the
        // caller decides the code.
        if (requestMetaItemId <= 0)
        {
            response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
            return false;
        }

        if (!IsMetaItemExists(requestMetaItemId))
        {
            response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "MetaItem");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Method to validate the request
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    /// <returns></returns>
    private bool ValidateRequest(ItemsByEnterPriseAndTypeRequest request, ItemListResponse response)
    {
        // Same pattern as the basic check, using the enterprise id and an "Enterprise" not-found
        // message.
        response.StatusCode = "400";
        if (request.EnterpriseId <= 0)
        {
            response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
            return false;
        }

        if (!IsEnterpriseExists(request.EnterpriseId))
        {
            response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "Enterprise");
            return false;
        }

        response.StatusCode = null;
        return true;
    }

    /// <summary>
    /// Check if Enterprise Exists
    /// </summary>
    /// <param name="enterpriseId"></param>
    public bool IsEnterpriseExists(int enterpriseId)
    {
        // Builds an equality predicate on Enterprise.Id for the repository's Exists query.
        var enterprisePredicate = Predicates.Field<Enterprise>(e => e.Id, Operator.Eq, enterpriseId, false);
        return _enterpriseRepository.Exists(enterprisePredicate);
    }

    /// <summary>
    /// Method to validate the request
    /// </summary>
    /// <param name="request"></param>
    /// <param name="response"></param>
    /// <returns></returns>
    private bool ValidateRequest(ItemByViewRequest request, ItemByViewResponse response)
    {
        // Both ids must be positive before any lookup. For example, Id 5 with ViewId 0 fails here
        // with the invalid-request message.
        response.StatusCode = "400";
        if (request.Id <= 0 || request.ViewId <= 0)
        {
            response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
            return false;
        }

        // IsMetaItem decides whether Id is checked as an item or as a meta item; only one of these
        // two checks can apply. The view is checked last.
        if (!request.IsMetaItem && !IsItemExists(request.Id))
        {
            response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.Item);
            return false;
        }

        if (request.IsMetaItem && !IsMetaItemExists(request.Id))
        {
            response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "MetaItem");
            return false;
        }

        if (!IsViewExists(request.ViewId))
        {
            response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "View");
            return false;
        }

        response.StatusCode = null;
        return true;
    }

    /// <summary>
    /// Method to convert data table to dictionary
    /// </summary>
    /// <param name="dt"></param>
    /// <returns></returns>
    private string ConvertDataTabletoString(DataTable dt)
    {
        // Each row becomes a dictionary keyed by column name, and the list of dictionaries is
        // serialized by GetJsonString.
        var jsonObjects = new List<Dictionary<string, object>>();
        Dictionary<string, object>? jsonData;

        foreach (DataRow dr in dt.Rows)
        {
            // A new dictionary is made for each row because the previous one is already held in
            // jsonObjects.
            jsonData = [];
            foreach (DataColumn dc in dt.Columns)
            {
                // A column named "Id", compared without case, becomes an int. DBNull or empty
                // gives 0, "12" gives 12, and a non-numeric value makes Convert.ToInt32 throw.
                if (string.Compare(dc.ColumnName, "Id", true) == 0)
                {
                    jsonData.Add(dc.ColumnName, string.IsNullOrEmpty(Convert.ToString(dr[dc])) ? 0 : Convert.ToInt32(dr[dc]));
                }
                else if (Convert.ToString(dr[dc]) == "true")
                {
                    jsonData.Add(dc.ColumnName, string.IsNullOrEmpty(Convert.ToString(dr[dc])) ? string.Empty : Resources.Resources.Resource.True_Value);
                }
                else if (Convert.ToString(dr[dc]) == "false")
                {
                    jsonData.Add(dc.ColumnName, string.IsNullOrEmpty(Convert.ToString(dr[dc])) ? string.Empty : Resources.Resources.Resource.False_Value);
                }
                else
                {
                    // Empty or DBNull cells become an empty string, and every other cell keeps its
                    // original object.
                    jsonData.Add(dc.ColumnName, string.IsNullOrEmpty(Convert.ToString(dr[dc])) ? string.Empty : dr[dc]);
                }
            }
            jsonObjects.Add(jsonData);
        }

        return GetJsonString(jsonObjects);
    }

    /// <summary>
    /// Delete All ItemWords
    /// </summary>
    /// <param name="itemId"></param>
    private void DeleteItemWord(int itemId)
    {
        // Each word row of the item is soft-deleted by appending a Deleted status and saving it
        // one update at a time.
        var itemWords = _itemWordRepository.GetWordByItemIdFilterDeleted(itemId);
        foreach (var itemWord in itemWords)
        {
            itemWord.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, itemWord.Status);
            _itemWordRepository.Update(itemWord);
        }
    }

    /// <summary>
    /// Method to delete all item service relations and child service relations
    /// </summary>
    /// <param name="itemId"></param>
    private void DeleteItemServiceRelations(int itemId)
    {
        // Every service relation of the item is deleted together with its whole subtree;
        // descendants are marked before the relation itself.
        var itemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(itemId);

        foreach (var itemServiceRelation in itemServiceRelations)
        {
            var childRelations = _itemServiceRelationRepository.GetItemServiceRelationsByParentItemServiceId(itemServiceRelation.Id);
            foreach (var childRelation in childRelations)
            {
                DeleteChildItemServiceRelations(childRelation);
            }
            itemServiceRelation.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, itemServiceRelation.Status);
            _itemServiceRelationRepository.Update(itemServiceRelation);
        }
    }

    /// <summary>
    /// Delete ChildItem Service Realtions
    /// </summary>
    /// <param name="relation"></param>
    private void DeleteChildItemServiceRelations(ItemServiceRelation relation)
    {
        // Recurses depth-first, querying children by parent id at each level, so the leaves are
        // marked Deleted before their parents.
        var childRelations = _itemServiceRelationRepository.GetItemServiceRelationsByParentItemServiceId(relation.Id);
        foreach (var childRelation in childRelations)
        {
            DeleteChildItemServiceRelations(childRelation);
        }
        relation.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, relation.Status);
        _itemServiceRelationRepository.Update(relation);
    }

    /// <summary>
    /// Method to move the ItemServiceRelations
    /// </summary>
    /// <param name="itemId"></param>
    /// <param name="oldParentItemId"></param>
    /// <param name="newParentItemId"></param>
    /// <param name="newMetaItemId"></param>
    private void MoveItemServiceRelations(int itemId, int oldParentItemId, int newParentItemId, int newMetaItemId)
    {
        // Errors are logged and swallowed, and updates already made before the exception stay in
        // place.
        try
        {
            var itemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(itemId);

            foreach (var itemServiceRelation in itemServiceRelations)
            {
                // ParentItemServiceId is read with .Value, so a relation without a parent throws.
                // The catch below then stops the loop and skips the remaining relations.
                var oldparent = _itemServiceRelationRepository.GetById(itemServiceRelation.ParentItemServiceId!.Value);

                // Only relations whose parent belongs to the old parent item are moved; the others
                // are left alone.
                if (oldparent.ItemId == oldParentItemId)
                {
                    // The old relation is soft-deleted only when CreateItemMetaitemRelations
                    // returns true. The last relation found for the same service and item is then
                    // taken as its replacement.
                    if (CreateItemMetaitemRelations(newMetaItemId, itemId, newParentItemId))
                    {
                        itemServiceRelation.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, itemServiceRelation.Status);
                        _itemServiceRelationRepository.Update(itemServiceRelation);

                        var newItemServiceRelation = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAAndItemId(itemServiceRelation.ServiceId, itemId).LastOrDefault();
                        if (newItemServiceRelation != null)
                        {
                            // Children of the old relation are pointed at the new relation and
                            // their IsExported flag is reset to false.
                            var childRelations = _itemServiceRelationRepository.GetItemServiceRelationsByParentItemServiceId(itemServiceRelation.Id);

                            foreach (var childRelation in childRelations)
                            {
                                childRelation.IsExported = false;
                                childRelation.ParentItemServiceId = newItemServiceRelation.Id;
                                _itemServiceRelationRepository.Update(childRelation);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    #endregion Private Methods
}
