/*
 * Manages links between items and meta items: it lists them by item id or by meta item id, creates
 * them from a comma-separated list of item ids, and soft-deletes them. Results come back as
 * response objects that carry a status code and message, and the public methods do not throw.
 * Creation goes from Post to CreateRelationEntity and then to createRelation for the requested
 * meta item and for each of its clone meta items. Each new relation then gets properties built
 * from the item's web method input parameter tree, and those properties are copied onto item
 * relations and item service relations. Reads map stored relations to DTOs and resolve meta item
 * names through one batched word lookup. All repositories and helper actions are built in the
 * constructor against the same tenant database.
 */
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemMetaitemRelationActions;
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.ItemPropertyActions;

namespace TestSyncLibrary.Actions.ItemMetaitemRelationActions
{
    /// <summary>
    /// Each instance holds its own repositories and helper actions, so for its whole lifetime it
    /// works against the tenant database it was constructed with.
    /// </summary>
    public class ItemMetaitemRelationAction : AbstractAction
    {
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
        private ItemMetaitemRelationPropertyRepository _itemMetaitemRelationPropertyRepository;
        private ItemMetaitemRelationPropertyWordRepository _itemMetaitemRelationPropertyWordRepository;
        private WordRepository _wordRepository;
        /// <summary>
        /// Used to read the child meta items of a meta item, to resolve a meta item id from a name,
        /// and to look up the WebMethodGroup meta item by name.
        /// </summary>
        private MetaItemActions.MetaItemAction metaitemAction;
        /// <summary>
        /// Used only by DeleteItemMetaitemRelationForSP, to list item relations and delete them.
        /// </summary>
        private ItemRelationAction itemRelationAction;
        private ItemRelationPropertyRepository _itemRelationPropertyRepository;
        /// <summary>
        /// Holds the word rows attached to item relation properties, which
        /// CreateItemMetaItemRelations creates for each related item.
        /// </summary>
        private ItemRelationPropertyWordRepository _irPropertyWordRepository;
        /// <summary>
        /// Reads item properties: the show-permission-popup flag when mapping, the propertytype,
        /// objectvalue and defaultvalue entries when building relation properties, and the
        /// IsRecursive flag of a service.
        /// </summary>
        private ItemPropertyAction itemPropertyAction;
        private MetaItemRepository _metaItemRepository;
        private ItemRepository _itemRepository;
        private ItemServiceRelationRepository _itemServiceRelationRepository;
        private ItemRelationRepository _itemRelationRepository;
        private MetaItemRelationRepository _metaItemRelationRepository;
        /// <summary>
        /// The base class keeps both databases, and InitializeRepositories runs after it so it can
        /// read them. If TenantDbContext is null, every field stays null, so the public methods
        /// need a non-null tenant database.
        /// </summary>
        public ItemMetaitemRelationAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }
        /// <summary>
        /// Returns all relations of one item as DTOs. Validation writes 400 for a non-positive item
        /// id, and the repository is then not queried. Any exception, including one thrown while
        /// mapping, becomes a 500 response.
        /// </summary>
        public ItemMetaitemRelationsResponse Get(ItemMetaitemRelationByItemIdRequest request)
        {
            ItemMetaitemRelationsResponse itemMetaitemRelationsResponse = new ItemMetaitemRelationsResponse();
            try
            {
                if (ValidateGetRelationByItemIdRequest(request, itemMetaitemRelationsResponse))
                {
                    List<ItemMetaitemRelation> metaitemRelation = new List<ItemMetaitemRelation>();
                    metaitemRelation = _itemMetaitemRelationRepository.GetRelationsByItemId(request.ItemId).ToList();
                    itemMetaitemRelationsResponse.ItemMetaitemRelations = MapMetaItemRelations(metaitemRelation);
                    // This sets 200 again, although validation already did, and replaces the empty
                    // message that validation left.
                    itemMetaitemRelationsResponse.StatusCode = "200";
                    itemMetaitemRelationsResponse.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
                return itemMetaitemRelationsResponse;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                itemMetaitemRelationsResponse.StatusCode = "500";
                // The exception message is appended to the resource text, so the caller sees the
                // underlying error text in StatusMessage.
                itemMetaitemRelationsResponse.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage + exception.Message;
                return itemMetaitemRelationsResponse;
            }
        }
        /// <summary>
        /// Follows the same flow as the item-id overload but filters on the meta item side. A meta
        /// item id of 0 or less gives 400, and no query runs.
        /// </summary>
        public ItemMetaitemRelationsResponse Get(ItemMetaitemRelationByMetaitemIdRequest request)
        {
            ItemMetaitemRelationsResponse itemMetaitemRelationsResponse = new ItemMetaitemRelationsResponse();
            try
            {
                if (ValidateGetRelationByMetaitemIdRequest(request, itemMetaitemRelationsResponse))
                {
                    List<ItemMetaitemRelation> metaitemRelation = new List<ItemMetaitemRelation>();
                    metaitemRelation = _itemMetaitemRelationRepository.GetRelationsByMetaItemId(request.MetaitemId).ToList();
                    itemMetaitemRelationsResponse.ItemMetaitemRelations = MapMetaItemRelations(metaitemRelation);
                    itemMetaitemRelationsResponse.StatusCode = "200";
                    itemMetaitemRelationsResponse.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
                return itemMetaitemRelationsResponse;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                itemMetaitemRelationsResponse.StatusCode = "500";
                itemMetaitemRelationsResponse.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage + exception.Message;
                return itemMetaitemRelationsResponse;
            }
        }
        /// <summary>
        /// When validation fails, it leaves 400 with a message in the response. On success, 200 is
        /// set before the inserts so that CreateRelationEntity can still overwrite it with 400 for
        /// a non-positive id. If an insert throws, the catch turns the response into 500, but
        /// relations committed before the failure remain stored.
        /// </summary>
        public MetaItemRelationsCRUDResponse Post(ItemMetaitemRelationPostRequest request)
        {
            MetaItemRelationsCRUDResponse itemMetaitemRelationResponse = new MetaItemRelationsCRUDResponse();
            try
            {
                if (ValidateCreateRequest(request, itemMetaitemRelationResponse))
                {
                    itemMetaitemRelationResponse.StatusCode = "200";
                    itemMetaitemRelationResponse.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.RequestCompletedSuccessfully;
                    // The boolean result is not used. response.Id ends up holding the id of the
                    // last main relation created in the loop, and it keeps its default when every
                    // id was already related.
                    CreateRelationEntity(request, itemMetaitemRelationResponse);
                }
                return itemMetaitemRelationResponse;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                itemMetaitemRelationResponse.StatusCode = "500";
                itemMetaitemRelationResponse.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage + exception.Message;
                return itemMetaitemRelationResponse;
            }

        }
        /// <summary>
        /// Soft-deletes a relation by rewriting its status to include Deleted rather than removing
        /// the row. It then does the same for this item's relations to clone meta items of the
        /// relation's meta item.
        /// </summary>
        public MetaItemRelationsCRUDResponse Delete(ItemMetaitemRelationDeleteRequest request)
        {
            ItemMetaitemRelation? repoRelation;
            MetaItemRelationsCRUDResponse itemMetaitemRelationResponse = new MetaItemRelationsCRUDResponse();
            try
            {
                if (ValidateUpdateRequest(request, itemMetaitemRelationResponse))
                {
                    // The relation is loaded outside the transaction, and only the status update
                    // runs inside it.
                    repoRelation = _itemMetaitemRelationRepository.GetById(request.Id);
                    // This update commits before the clone relations are read, so a failure in the
                    // clone loop still leaves this relation marked deleted.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        // The current status is passed in along with EntityStatus.Deleted, so the
                        // new status value is derived from the existing one.
                        repoRelation.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, repoRelation.Status);
                        _itemMetaitemRelationRepository.Update(repoRelation);
                    });

                    // Relations of the same item to cloned meta items that come from this
                    // relation's meta item are soft-deleted as well. Each update runs in its own
                    // transaction, so a failure partway leaves the earlier ones committed.
                    foreach (ItemMetaitemRelation relation in _itemMetaitemRelationRepository.GetRelationForCloneMetaItemFromMetaItem(repoRelation.MetaitemId.Value).Where(r => r.ItemId == repoRelation.ItemId).ToList())
                    {
                        // Rows whose id is 0 or less are skipped, so only stored relations get
                        // updated.
                        if (relation.Id > 0)
                        {
                            TenantDbContext.RunInTransaction(() =>
                            {
                                relation.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, relation.Status);
                                _itemMetaitemRelationRepository.Update(relation);
                            });
                        }
                    }
                    // ValidateUpdateRequest left 400 in the response even though it returned true.
                    // Unless this branch runs, the caller gets 400 although the updates have
                    // already been made.
                    if (repoRelation.Id > 0)
                    {
                        itemMetaitemRelationResponse.Id = repoRelation.Id;
                        itemMetaitemRelationResponse.StatusCode = "200";
                        itemMetaitemRelationResponse.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.RequestCompletedSuccessfully;
                    }
                }
                return itemMetaitemRelationResponse;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                itemMetaitemRelationResponse.StatusCode = "500";
                itemMetaitemRelationResponse.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage + exception.Message;
                return itemMetaitemRelationResponse;
            }
        }
        /// <summary>
        /// Builds every repository against the same tenant database. The three helper actions also
        /// receive the Mongo database. The constructor does not read the return value.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
            {
                return false;
            }
            _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
            _itemMetaitemRelationPropertyRepository = new ItemMetaitemRelationPropertyRepository(TenantDbContext);
            _itemMetaitemRelationPropertyWordRepository = new ItemMetaitemRelationPropertyWordRepository(TenantDbContext);
            _itemRelationPropertyRepository = new ItemRelationPropertyRepository(TenantDbContext);
            _irPropertyWordRepository = new ItemRelationPropertyWordRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            metaitemAction = new MetaItemActions.MetaItemAction(TenantDbContext, MongoDatabase);
            itemPropertyAction = new ItemPropertyAction(TenantDbContext, MongoDatabase);
            itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _itemServiceRelationRepository = new ItemServiceRelationRepository(TenantDbContext);
            _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
            _metaItemRelationRepository = new MetaItemRelationRepository(TenantDbContext);
            return true;
        }
        /// <summary>
        /// Works in two passes. First it gathers the distinct word ids of every relation's meta
        /// item and loads those words in batches. Then it maps each relation, taking the meta
        /// item's VirtualName word from the loaded set. The item property lookup for the popup flag
        /// still runs once per relation.
        /// </summary>
        private IList<ItemMetaitemRelationDto> MapMetaItemRelations(IList<ItemMetaitemRelation> repoItemMetaitemRelations)
        {
            IList<ItemMetaitemRelationDto> itemMetaitemRelationDtos = new List<ItemMetaitemRelationDto>();
            try
            {
                // An empty input returns an empty list without querying words or item properties.
                if (repoItemMetaitemRelations.Count == 0)
                {
                    return itemMetaitemRelationDtos;
                }
                List<int> wordIds = new List<int>();
                foreach (var relation in repoItemMetaitemRelations)
                {
                    foreach (var word in relation.MetaItem.Words)
                    {
                        // Null word entries are skipped, and Contains keeps each id once, so a
                        // word shared by several meta items is loaded only once.
                        if (word != null && !wordIds.Contains(word.WordId))
                        {
                            wordIds.Add(word.WordId);
                        }
                    }
                }
                // Ids are sent to GetAllWords in chunks of at most 999. For example, 2100 ids give
                // three calls, with 999, 999 and 102 ids.
                int sqlNoInClauseNoOfBatch = 999;
                List<int> chunkwordIds = new List<int>();

                var AllWords = new List<TestSyncLibrary.Repository.Models.Word>();
                for (int i = 0; i < wordIds.Count; i += sqlNoInClauseNoOfBatch)
                {
                    chunkwordIds = wordIds.Skip(i).Take(sqlNoInClauseNoOfBatch).ToList();
                    var chunkwords = _wordRepository.GetAllWords(chunkwordIds);
                    AllWords.AddRange(chunkwords);
                }
                foreach (ItemMetaitemRelation itemMetaitemRelation in repoItemMetaitemRelations)
                {
                    bool showMappingPopup = false;
                    // Reads the related item's own properties. A property named
                    // showpermissionpopup, in any case, with a non-empty value sets the popup
                    // flag.
                    var metaProperty = itemPropertyAction.Get(new ItemPropertyListRequest() { Id = itemMetaitemRelation.ItemId }, false, false).ItemProperties;
                    if (metaProperty != null)
                    {
                        var showMappingPopupItem = metaProperty.Where(x => x.Name.ToLowerInvariant() == "showpermissionpopup" && !string.IsNullOrEmpty(x.PropertyValueWord)).FirstOrDefault();
                        // Convert.ToBoolean accepts only true or false, in any case and ignoring
                        // surrounding spaces. Any other non-empty value throws, and the public Get
                        // then reports 500.
                        showMappingPopup = showMappingPopupItem != null ? Convert.ToBoolean(showMappingPopupItem.PropertyValueWord) : false;
                    }

                    // The meta item's display name is the value of its VirtualName word. Without
                    // such a word, the name is an empty string.
                    var metaItemWord = itemMetaitemRelation.MetaItem.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.VirtualName);
                    // The word is looked up in AllWords, so it has to be among the ids gathered
                    // and loaded in the first pass.
                    string metaItemName = metaItemWord != null ? AllWords.FirstOrDefault(obj => obj.Id == metaItemWord.WordId).Value : string.Empty;

                    // Status is the stored status JSON parsed into StatusDto entries, not a single
                    // value.
                    ItemMetaitemRelationDto itemMetaitemRelationDto = new ItemMetaitemRelationDto()
                    {
                        Id = itemMetaitemRelation.Id,
                        ItemId = itemMetaitemRelation.ItemId,
                        ItemName = itemMetaitemRelation.Item.Name,
                        MetaitemId = itemMetaitemRelation.MetaitemId,
                        MetaitemName = metaItemName,
                        MetaitemPropertyId = itemMetaitemRelation.MetaitemPropertyId,
                        Status = GetDtoListObject<StatusDto>(itemMetaitemRelation.Status),
                        ShowMappingPopup = showMappingPopup
                    };
                    itemMetaitemRelationDtos.Add(itemMetaitemRelationDto);
                }
                return itemMetaitemRelationDtos;
            }
            catch (Exception)
            {

                // The rethrow keeps the original exception, and the public Get methods turn it
                // into a 500 response.
                throw;
            }
        }
        /// <summary>
        /// Resets the response to 200 with an empty message before checking, so a valid request
        /// carries no stale text. An item id of 0 or less gives 400 with the invalid-request
        /// message.
        /// </summary>
        private bool ValidateGetRelationByItemIdRequest(ItemMetaitemRelationByItemIdRequest request, ItemMetaitemRelationsResponse response)
        {
            response.StatusCode = "200";
            response.StatusMessage = string.Empty;
            if (request.ItemId > 0)
            {
                return true;
            }
            response.StatusCode = "400";
            response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.InvalidRequestMessage;
            return false;
        }
        /// <summary>
        /// Same rule as ValidateGetRelationByItemIdRequest, applied to the meta item id.
        /// </summary>
        private bool ValidateGetRelationByMetaitemIdRequest(ItemMetaitemRelationByMetaitemIdRequest request, ItemMetaitemRelationsResponse response)
        {
            response.StatusCode = "200";
            response.StatusMessage = string.Empty;
            if (request.MetaitemId > 0)
            {
                return true;
            }
            response.StatusCode = "400";
            response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.InvalidRequestMessage;
            return false;
        }
        /// <summary>
        /// Starts from 400 with the invalid-request message, so every early return already carries
        /// it. It returns true only when every comma-separated part parses as an int and the meta
        /// item id is positive. A single id that is already related fails with the already-exists
        /// message. With several ids, existing relations are not rejected here;
        /// CreateRelationEntity skips them item by item.
        /// </summary>
        private bool ValidateCreateRequest(ItemMetaitemRelationPostRequest request, MetaItemRelationsCRUDResponse response)
        {
            response.StatusCode = "400";
            response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.InvalidRequestMessage;
            var itemId = 0;
            // Every part has to parse as an int. For example, 12,15 passes, while 12,,15 or 12,15,
            // fails because of the empty part. Spaces around a number, as in 12, 15, are accepted
            // by TryParse.
            var ItemIds = request.ItemIds.Split(',');
            if ((ItemIds.Any(s => !Int32.TryParse(s, out itemId))))
            {
                return false;
            }
            if (request != null && (!string.IsNullOrEmpty(request.ItemIds) && request.MetaitemId > 0))
            {
                // The existence check runs only for a single id. Convert.ToInt32 on the whole
                // string works here because it then contains no comma.
                if ((request.ItemIds.Split(',').Length == 1) && IsRelationExist(Convert.ToInt32(request.ItemIds), request.MetaitemId, response))
                {
                    response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.RelationAlreadyExists;
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reports whether the item already has a relation to the meta item. An item whose name
        /// equals the literal here, ignoring case, is always reported as not related, so it can be
        /// linked to the same meta item again.
        /// </summary>
        private bool IsRelationExist(int itemId, int metaitemId, MetaItemRelationsCRUDResponse response)
        {
            if (string.Compare(_itemRepository.GetById(itemId).Name, "Enterprise Field Management", true) != 0)
            {
                var relationsByItemAndMetaitem = _itemMetaitemRelationRepository.GetRelationsByItemAndMetaitem(itemId, metaitemId);
                if (relationsByItemAndMetaitem.Any())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Used by Delete. It leaves 400 and the invalid-request message in the response even when
        /// it returns true, so Delete has to set 200 itself on success.
        /// </summary>
        private bool ValidateUpdateRequest(ItemMetaitemRelationDeleteRequest request, MetaItemRelationsCRUDResponse response)
        {
            response.StatusCode = "400";
            response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.InvalidRequestMessage;
            if (request.Id > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Handles the ids in list order. Ids that are already related are skipped. For each new
        /// one, a relation to the requested meta item is created first, followed by one relation
        /// per clone meta item. The returned flag reflects only the last id that was not already
        /// related: true if it was created, false if the id was not positive.
        /// </summary>
        private bool CreateRelationEntity(ItemMetaitemRelationPostRequest request, MetaItemRelationsCRUDResponse response)
        {
            bool ableToMapWss = false;
            try
            {
                var ItemIds = request.ItemIds.Trim(',').Split(',');
                foreach (string id in ItemIds)
                {
                    // Convert.ToInt32 relies on ValidateCreateRequest having already checked that
                    // every part parses as an int.
                    int itemId = Convert.ToInt32(id);
                    if (!IsRelationExist(itemId, request.MetaitemId, response))
                    {
                        // A non-positive id sets a 400 status here, and Post keeps it.
                        if (itemId > 0)
                        {
                            // The response keeps the id of the main relation, not the ids of the
                            // clone relations.
                            response.Id = createRelation(itemId, request.MetaitemId, request.MetaitemPropertyId, request.IsExportId, request.DependentId, request.DependentPath);
                            ableToMapWss = true;
                            // Clone relations get the same property id, export flag and dependency
                            // values as the main relation. Each one goes through createRelation in
                            // full, including its own properties and item relations.
                            foreach (MetaItem repoClonedMetaItem in _metaItemRepository.GetCloneMetaItemOfActualMetaItem(request.MetaitemId).ToList())
                            {
                                createRelation(itemId, repoClonedMetaItem.Id, request.MetaitemPropertyId, request.IsExportId, request.DependentId, request.DependentPath);
                            }
                        }
                        else
                        {
                            response.StatusCode = "400";
                            response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.InvalidRequestMessage;
                            ableToMapWss = false;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                throw;
            }
            return ableToMapWss;
        }
        /// <summary>
        /// Inserts one relation with a Created status in its own transaction, then builds its
        /// properties and copies them to item relations. Those later writes run outside that
        /// transaction, so the inserted row stays stored even if they fail.
        /// </summary>
        private int createRelation(int relatedItemId, int MetaitemId, int MetaitemPropertyId, bool IsExportId, int? DependentId, string DependentPath)
        {
            ItemMetaitemRelation repoRelation;
            int relationId = 0;
            try
            {
                repoRelation = new ItemMetaitemRelation()
                {
                    ItemId = relatedItemId,
                    MetaitemId = MetaitemId,
                    MetaitemPropertyId = MetaitemPropertyId,
                    IsExportId = IsExportId,
                    DependentId = DependentId,
                    DependentPath = DependentPath,
                    Status = GetEntityStatusJson(EntityStatus.Created)
                };
                TenantDbContext.RunInTransaction(() =>
                {
                    _itemMetaitemRelationRepository.Add(repoRelation);
                });
                // The id is read from the entity after Add has run and the transaction has
                // finished.
                relationId = repoRelation.Id;
                List<ItemMetaitemRelationPropertyDto> itemMetaitemRelationPropertyDtoList = new List<ItemMetaitemRelationPropertyDto>();
                // The DTO list starts empty, is filled by CreateItemMetaItemRelationProperties,
                // and is then read by CreateItemMetaItemRelations, so these two calls have to run
                // in this order.
                CreateItemMetaItemRelationProperties(relatedItemId, MetaitemId, repoRelation.Id, itemMetaitemRelationPropertyDtoList);
                // The arguments map by position: the meta item id goes to wmgRelatedMetaitemId and
                // the related item id goes to webMethodsItemId.
                CreateItemMetaItemRelations(MetaitemId, relatedItemId, itemMetaitemRelationPropertyDtoList);
            }
            catch (Exception exception)
            {
                // A failure after the insert is logged and rethrown, so Post reports it and does
                // not return the half-built relation as a success.
                Logger.Error(exception);
                throw;
            }
            return relationId;

        }
        /// <summary>
        /// Walks a fixed tree under the item. It starts with the item's non-deleted children of the
        /// WebMethod meta item, then takes their non-deleted InputParameter children, then, for
        /// each of those, the property and dto child meta items of the InputParameter meta item.
        /// Each property found is stored on the relation and added to the passed list. The id of
        /// the WebMethod child is used as the category. It returns true on every path that does not
        /// throw.
        /// </summary>
        public bool CreateItemMetaItemRelationProperties(int itemId, int metaItemId, int itemMetaItemRelationId, List<ItemMetaitemRelationPropertyDto> itemMetaitemRelationPropertyDtoList)
        {
            // Without a meta item of type "WebMethod" there are no web methods, so no properties
            // are built.
            MetaItem wsParentMetaItem = _metaItemRepository.GetMetaItemsByType("WebMethod", (int)SystemEnterprise.TestSync).FirstOrDefault();
            if (wsParentMetaItem == null)
            {
                return true;
            }
            int wsParentMetaItemId = wsParentMetaItem.Id;
            // Items that have any Deleted entry in their status list are left out. The same filter
            // is applied at every level below.
            List<Item> wsMgs = _itemRepository.GetItemsByMetaItemAndParentItem(wsParentMetaItemId, itemId).Where(w => !this.GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted))).ToList();
            if (wsMgs != null && wsMgs.Any())
            {
                // This meta item's Id is read without a null check, so an InputParameter meta item
                // has to exist whenever web method items are found.
                MetaItem repoMetaItem = _metaItemRepository.GetMetaItemsByType("InputParameter", (int)SystemEnterprise.TestSync).FirstOrDefault();
                int wsMgsParentMetaItemId = repoMetaItem.Id;
                foreach (Item wsMg in wsMgs)
                {
                    List<Item> wsMgChildItems = _itemRepository.GetItemsByMetaItemAndParentItem(wsMgsParentMetaItemId, wsMg.Id).Where(w => !this.GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted))).ToList();
                    if (wsMgChildItems != null && wsMgChildItems.Any())
                    {
                        foreach (Item item in wsMgChildItems)
                        {
                            // The child meta items depend only on the InputParameter meta item,
                            // not on the loop item, so every input parameter item fetches the same
                            // list.
                            var metaItemChildren = metaitemAction.Get(new MetaItemActions.MetaItemChildrenRequest { MetaItemId = wsMgsParentMetaItemId, MetaItemTypeId = repoMetaItem.Type }).MetaItems;
                            if (metaItemChildren != null)
                            {
                                // Names are compared in lower case, so Property and PROPERTY both
                                // match. The dto filter below works the same way.
                                var propertyMetaItems = metaItemChildren.Where(x => x.Name.ToLowerInvariant() == "property");
                                if (propertyMetaItems != null)
                                {
                                    foreach (var propertyMetaItem in propertyMetaItems)
                                    {
                                        ProcessPropertyMetaItems(propertyMetaItem, item.Id, metaItemId, itemMetaItemRelationId, itemMetaitemRelationPropertyDtoList, wsMg.Id);
                                    }
                                }
                                var dtoMetaItems = metaItemChildren.Where(x => x.Name.ToLowerInvariant() == "dto");
                                if (dtoMetaItems != null)
                                {
                                    foreach (var dtoMetaItem in dtoMetaItems)
                                    {
                                        ProcessDtoMetaItem(dtoMetaItem, item.Id, metaItemId, itemMetaItemRelationId, itemMetaitemRelationPropertyDtoList, wsMg.Id);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Creates relation properties for every non-deleted item of the given property meta item
        /// under parentId. categoryId is passed through unchanged, so all properties from one web
        /// method child share it.
        /// </summary>
        public void ProcessPropertyMetaItems(MetaItemDto propertyMetaItem, int parentId, int metaItemId, int itemMetaItemRelationId, List<ItemMetaitemRelationPropertyDto> itemMetaitemRelationPropertyDtoList, int categoryId)
        {
            var propertyItems = _itemRepository.GetItemsByMetaItemAndParentItem(propertyMetaItem.Id, parentId).Where(w => !this.GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted))).ToList();
            if (propertyItems != null)
            {
                foreach (var propertyItem in propertyItems)
                {
                    CreateItemMetaItemRelationProperty(metaItemId, propertyItem, itemMetaItemRelationId, itemMetaitemRelationPropertyDtoList, categoryId);
                }
            }
        }
        /// <summary>
        /// Handles nested dto items. For each non-deleted dto item under the parent, it first
        /// processes the property items beneath that dto item. It then calls itself with the dto
        /// item as the new parent, so dto items of this meta item nested inside one another are
        /// processed to any depth. The recursion stops at a parent that has no such dto items.
        /// </summary>
        public void ProcessDtoMetaItem(MetaItemDto dtoMetaItem, int parentItemId, int metaItemId, int itemMetaItemRelationId, List<ItemMetaitemRelationPropertyDto> itemMetaitemRelationPropertyDtoList, int categoryId)
        {
            var dtoItems = _itemRepository.GetItemsByMetaItemAndParentItem(dtoMetaItem.Id, parentItemId).Where(w => !this.GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted))).ToList();
            if (dtoItems != null)
            {
                foreach (var dtoItem in dtoItems)
                {
                    // The children fetched depend only on dtoMetaItem, so every dto item and every
                    // level of recursion fetches the same list.
                    var metaItemChildren = metaitemAction.Get(new MetaItemActions.MetaItemChildrenRequest { MetaItemId = dtoMetaItem.Id, MetaItemTypeId = dtoMetaItem.Type }).MetaItems;
                    if (metaItemChildren != null)
                    {
                        var propertyMetaItems = metaItemChildren.Where(x => x.Name.ToLowerInvariant() == "property");
                        if (propertyMetaItems != null)
                        {
                            foreach (var propertyMetaItem in propertyMetaItems)
                            {
                                ProcessPropertyMetaItems(propertyMetaItem, dtoItem.Id, metaItemId, itemMetaItemRelationId, itemMetaitemRelationPropertyDtoList, categoryId);
                            }
                        }
                        ProcessDtoMetaItem(dtoMetaItem, dtoItem.Id, metaItemId, itemMetaItemRelationId, itemMetaitemRelationPropertyDtoList, categoryId);
                    }

                }
            }
        }
        /// <summary>
        /// Turns one property item into relation properties according to its propertytype entries.
        /// Object or objectmultiselect types with an objectvalue become object-valued properties
        /// whose default is a list of item ids. Freevalue or boolean types become word-valued
        /// properties with a default word. Nothing is added when the repository already returns a
        /// property on this relation with the same name and category.
        /// </summary>
        public void CreateItemMetaItemRelationProperty(int metaItemId, Item propertyItem, int itemMetaItemRelationId, List<ItemMetaitemRelationPropertyDto> itemMetaitemRelationPropertyDtoList, int categoryId)
        {

            IList<ItemPropertyDto> itemPropertyDtos = itemPropertyAction.Get(new ItemPropertyListRequest() { Id = propertyItem.Id }, false, false).ItemProperties;
            bool itemMetaitemRelationProperty = _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationId(itemMetaItemRelationId).Where((ItemMetaitemRelationProperty obj) => obj.Name.Equals(propertyItem.Name) && obj.CategoryId == categoryId).FirstOrDefault() != null;
            if (itemPropertyDtos != null && !itemMetaitemRelationProperty)
            {
                // Both the property name and its value are matched case-insensitively.
                var itemProterties = itemPropertyDtos.Where(x => x.Name.ToLowerInvariant() == "propertytype" && (x.PropertyValueWord.ToLowerInvariant() == "object" || x.PropertyValueWord.ToLowerInvariant() == "objectmultiselect"));

                var objectEntityProperties = itemPropertyDtos.Where(x => x.Name.ToLowerInvariant() == "objectvalue" && !string.IsNullOrEmpty(x.PropertyValueWord));
                if (itemProterties.Any() && objectEntityProperties.Any())
                {
                    ItemPropertyDto getItemPropertyDto_DedaultValue = itemPropertyDtos.Where(x => x.Name.ToLowerInvariant() == "defaultvalue" && !string.IsNullOrEmpty(x.PropertyValueWord)).FirstOrDefault();

                    // Only the first objectvalue entry is used. Its value is a meta item name,
                    // resolved here to an id, and the default values are then looked up as items
                    // of that meta item.
                    int valueMetaItemId = metaitemAction.GetMetaItemIdByName(objectEntityProperties.ToList()[0].PropertyValueWord, false);
                    string defaultValue = getItemPropertyDto_DedaultValue != null ? getItemPropertyDto_DedaultValue.PropertyValueWord : string.Empty;
                    // Default values are separated by semicolons. An empty default splits into one
                    // empty entry, but the block below is skipped for an empty default.
                    string[] defaultValues = defaultValue.Split(';');
                    foreach (var itemProterty in itemProterties)
                    {
                        // ValueType is MetaItemObject for object, and MetaItemObjectMultiSelect
                        // otherwise, which the filter above limits to objectmultiselect.
                        ItemMetaitemRelationProperty repoIMRProperty = new ItemMetaitemRelationProperty() { ItemMetaitemRelationId = itemMetaItemRelationId, ValueMetaItemId = valueMetaItemId, ValueType = itemProterty.PropertyValueWord.ToLowerInvariant() == "object" ? (int)MetaItemPropertyValueType.MetaItemObject : (int)MetaItemPropertyValueType.MetaItemObjectMultiSelect, Status = GetEntityStatusJson(EntityStatus.Created), CategoryId = categoryId };
                        _itemMetaitemRelationPropertyRepository.Add(repoIMRProperty);
                        // The Name and DisplayName words both take the property item's name.
                        // repoIMRProperty.Id is read after Add so that the words point at the new
                        // row.
                        AddMetaItemRelationPropertyWord(propertyItem.Name, repoIMRProperty.Id, WordPurpose.Name);
                        AddMetaItemRelationPropertyWord(propertyItem.Name, repoIMRProperty.Id, WordPurpose.DisplayName);

                        string defaultObjectItemIds = string.Empty;
                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            // Multi-select values are wrapped in square brackets and single
                            // objects are not. For example, defaults A;B naming items 4 and 9 give
                            // [{"Id":"4"},{"Id":"9"}] for multi-select and {"Id":"4"},{"Id":"9"}
                            // for object.
                            string openSquareBracket = repoIMRProperty.ValueType == (int)MetaItemPropertyValueType.MetaItemObject ? string.Empty : "[";
                            string closeSquareBracket = repoIMRProperty.ValueType == (int)MetaItemPropertyValueType.MetaItemObject ? string.Empty : "]";
                            foreach (string item in defaultValues)
                            {
                                // Names with no matching item under valueMetaItemId are dropped.
                                // If none match, the result is [] for multi-select and an empty
                                // string for object.
                                Item objectItem = _itemRepository.GetItemByNameAndMetaItemId(item, valueMetaItemId).FirstOrDefault();
                                if (objectItem != null && objectItem.Id > 0)
                                {
                                    defaultObjectItemIds = defaultObjectItemIds + string.Format("{{\"Id\":\"{0}\"}},", objectItem.Id);
                                }
                            }
                            // Removes the comma left after the last appended entry before the
                            // brackets are added.
                            defaultObjectItemIds = defaultObjectItemIds.Trim(',');
                            defaultObjectItemIds = string.Format("{0}{1}{2}", openSquareBracket, defaultObjectItemIds, closeSquareBracket);
                        }


                        // The word value is empty because object types store their default only as
                        // object item ids.
                        AddMetaItemRelationPropertyValueWord(defaultObjectItemIds, string.Empty, repoIMRProperty);
                        ItemMetaitemRelationPropertyDto repoItemMetaitemRelationPropertyDto = new ItemMetaitemRelationPropertyDto
                        {
                            Id = repoIMRProperty.Id,
                            ItemMetaitemRelationId = itemMetaItemRelationId,
                            ValueMetaItemId = valueMetaItemId,
                            ValueType = Enum.GetName(typeof(MetaItemPropertyValueType), repoIMRProperty.ValueType),
                            Status = GetDtoListObject<StatusDto>(repoIMRProperty.Status),
                            Name = propertyItem.Name,
                            DisplayName = propertyItem.Name,
                            DefaultObjectItemIds = defaultObjectItemIds,
                            CategoryId = categoryId
                        };
                        // The DTO carries DefaultObjectItemIds so that CreateItemMetaItemRelations
                        // can copy the same default onto each item relation property.
                        itemMetaitemRelationPropertyDtoList.Add(repoItemMetaitemRelationPropertyDto);
                    }
                }
                // This runs independently of the object branch, so an item whose propertytype
                // entries include both kinds gets properties of both kinds.
                var freeTextProperties = itemPropertyDtos.Where(x => x.Name.ToLowerInvariant() == "propertytype" && (x.PropertyValueWord.ToLowerInvariant() == "freevalue" || x.PropertyValueWord.ToLowerInvariant() == "boolean"));
                foreach (ItemPropertyDto itemPropertyDto in freeTextProperties)
                {
                    ItemPropertyDto getItemPropertyDto_DedaultValue = itemPropertyDtos.Where(x => x.Name.ToLowerInvariant() == "defaultvalue" && !string.IsNullOrEmpty(x.PropertyValueWord)).FirstOrDefault();
                    string defaultWordValue = getItemPropertyDto_DedaultValue != null ? getItemPropertyDto_DedaultValue.PropertyValueWord : string.Empty;
                    // A default of {{ItemName}}, in any case, means no relation property is
                    // created for this entry.
                    if (string.Compare(defaultWordValue, "{{ItemName}}", true) == 0)
                    {
                        continue;
                    }
                    // Enum.Parse without ignoreCase needs the stored propertytype value to match a
                    // MetaItemPropertyValueType member name exactly. A value that matched the
                    // filter only in a different case throws here.
                    ItemMetaitemRelationProperty repoIMRProperty = new ItemMetaitemRelationProperty()
                    {
                        ItemMetaitemRelationId = itemMetaItemRelationId,
                        ValueType = (int)Enum.Parse(typeof(MetaItemPropertyValueType), itemPropertyDto.PropertyValueWord),
                        Status = GetEntityStatusJson(EntityStatus.Created),
                        CategoryId = categoryId
                    };
                    _itemMetaitemRelationPropertyRepository.Add(repoIMRProperty);
                    AddMetaItemRelationPropertyWord(propertyItem.Name, repoIMRProperty.Id, WordPurpose.Name);
                    AddMetaItemRelationPropertyWord(propertyItem.Name, repoIMRProperty.Id, WordPurpose.DisplayName);
                    // Passes an empty object id string together with the default word.
                    // AddMetaItemRelationPropertyValueWord picks which of the two to store from
                    // ValueType.
                    AddMetaItemRelationPropertyValueWord(string.Empty, defaultWordValue, repoIMRProperty);
                    ItemMetaitemRelationPropertyDto repoItemMetaitemRelationPropertyDto = new ItemMetaitemRelationPropertyDto
                    {
                        Id = repoIMRProperty.Id,
                        ItemMetaitemRelationId = itemMetaItemRelationId,
                        ValueType = Enum.GetName(typeof(MetaItemPropertyValueType), repoIMRProperty.ValueType),
                        Status = GetDtoListObject<StatusDto>(repoIMRProperty.Status),
                        Name = propertyItem.Name,
                        DisplayName = propertyItem.Name,
                        CategoryId = categoryId,
                        DefaultWordValue = defaultWordValue
                    };
                    itemMetaitemRelationPropertyDtoList.Add(repoItemMetaitemRelationPropertyDto);
                }
            }
        }
        /// <summary>
        /// A null or empty value adds nothing, so a property item without a name gets no name
        /// words. Otherwise, the word id comes from CreateUpdateWord on the shared word repository.
        /// </summary>
        private void AddMetaItemRelationPropertyWord(string wordValue, int mirPropertyId, WordPurpose wordPurpose)
        {
            if (string.IsNullOrEmpty(wordValue))
            {
                return;
            }
            _itemMetaitemRelationPropertyWordRepository.Add(new ItemMetaitemRelationPropWord()
            {
                ItemMetaitemRelationPropertyId = mirPropertyId,
                WordId = CreateUpdateWord(wordValue, 1501, _wordRepository),
                ObjectItemId = null,
                WordPurpose = (int)wordPurpose,
                Status = GetWordStatusJson(WordStatus.Created)
            });
        }
        /// <summary>
        /// Picks the storage form by value type. Object types keep their id list in ObjectItemId,
        /// and other types store a word. An object default whose parsed items contain no positive
        /// Id is stored as an empty string.
        /// </summary>
        private void AddMetaItemRelationPropertyValueWord(string defaultObjectItemIds, string defaultWordValue, ItemMetaitemRelationProperty repoIMRProperty)
        {
            MetaItemPropertyValueType valueType = (MetaItemPropertyValueType)repoIMRProperty.ValueType;
            if (GetObjectPropertyValueTypes().Contains((int)valueType))
            {
                if (string.IsNullOrEmpty(defaultObjectItemIds))
                {
                    defaultObjectItemIds = string.Empty;
                }
                else if (!(GetDeserializedObjectItems(defaultObjectItemIds).Any((ObjectItemDto a) => a.Id > 0)))
                {
                    defaultObjectItemIds = string.Empty;
                }
                AddMetaItemRelationPropertyValueWord(defaultObjectItemIds, repoIMRProperty.Id, WordPurpose.PropertyDefaultValue, true);
            }
            else
            {
                // For word types, an empty default still reaches AddMetaItemRelationPropertyWord,
                // which adds nothing for an empty value.
                if (string.IsNullOrEmpty(defaultWordValue))
                {
                    defaultWordValue = string.Empty;
                }
                AddMetaItemRelationPropertyValueWord(defaultWordValue, repoIMRProperty.Id, WordPurpose.PropertyDefaultValue, false);
            }
        }
        /// <summary>
        /// Object values are saved as the raw id string with no word. Other values go through the
        /// word path, which skips empty strings.
        /// </summary>
        private void AddMetaItemRelationPropertyValueWord(string wordValue, int metaItemRelationPropertyId, WordPurpose wordPurpose, bool isObjectValueType)
        {
            if (isObjectValueType)
            {
                _itemMetaitemRelationPropertyWordRepository.Add(new ItemMetaitemRelationPropWord()
                {
                    ItemMetaitemRelationPropertyId = metaItemRelationPropertyId,
                    WordId = null,
                    ObjectItemId = wordValue,
                    WordPurpose = (int)wordPurpose,
                    Status = GetWordStatusJson(WordStatus.Created)
                });
            }
            else
            {
                AddMetaItemRelationPropertyWord(wordValue, metaItemRelationPropertyId, wordPurpose);
            }
        }
        /// <summary>
        /// For every non-deleted item of the given meta item, it reuses an existing item relation
        /// for the pair or creates one from webMethodsItemId to that item. It then adds one item
        /// relation property per DTO in the list, with its default value. When fromApplication is
        /// true, it also adds an item service relation. Exceptions are logged and returned as false
        /// rather than rethrown, so createRelation carries on.
        /// </summary>
        public bool CreateItemMetaItemRelations(int wmgRelatedMetaitemId, int webMethodsItemId, List<ItemMetaitemRelationPropertyDto> itemMetaitemRelationPropertyDtoList, bool fromApplication = true)
        {
            bool status = false;
            try
            {
                int metaitemRelationId = 0;
                List<Item> wmgRelatedItems = _itemRepository.GetNonDeletedItemsByMetaItem(wmgRelatedMetaitemId).ToList();
                Item webMethodInPS = _itemRepository.GetById(webMethodsItemId);
                // Takes the first meta item relation between the web method item's meta item and
                // wmgRelatedMetaitemId. The id stays 0 when there is none, and then no new item
                // relation can be created.
                MetaItemRelation? metaItemRelation = _metaItemRelationRepository.GetMetaItemRelationsByMetaItemIds(webMethodInPS.MetaItemId, wmgRelatedMetaitemId).FirstOrDefault();
                if (metaItemRelation != null)
                {
                    metaitemRelationId = metaItemRelation.Id;
                }
                foreach (Item item in wmgRelatedItems)
                {
                    int itemRelationId = 0;
                    var itemRelation = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(item.Id, webMethodsItemId).FirstOrDefault();
                    // When fromApplication is false, nothing is created. The else branch reuses an
                    // existing relation or leaves the id at 0, which skips the item.
                    if (itemRelation == null & fromApplication)
                    {
                        // New relations are marked primary, and they need positive ids for both
                        // items and a meta item relation that was found.
                        if (webMethodsItemId > 0 && item.Id > 0 && metaitemRelationId > 0)
                        {
                            ItemRelation repoItemRelation = new ItemRelation()
                            {
                                FromItemId = webMethodsItemId,
                                ToItemId = item.Id,
                                MetaItemRelationId = metaitemRelationId,
                                IsPrimary = true,
                                Status = GetEntityStatusJson(EntityStatus.Created)
                            };
                            TenantDbContext.RunInTransaction(() =>
                            {
                                // The entity returned by Add replaces the local one, and its id is
                                // read after the transaction.
                                repoItemRelation = _itemRelationRepository.Add(repoItemRelation);
                            });
                            itemRelationId = repoItemRelation.Id;
                        }
                    }
                    else
                    {
                        itemRelationId = itemRelation != null ? itemRelation.Id : 0;
                    }
                    // Items left without an item relation get no properties and no service
                    // relation.
                    if (itemRelationId > 0)
                    {
                        foreach (ItemMetaitemRelationPropertyDto ItemMetaitemRelationPropertyDto in itemMetaitemRelationPropertyDtoList)
                        {
                            ItemRelationProperty ItemRelationProperty = new ItemRelationProperty()
                            {
                                ItemRelationId = itemRelationId,
                                ItemMetaItemRelationPropertyId = ItemMetaitemRelationPropertyDto.Id,
                                Status = GetEntityStatusJson(EntityStatus.Created)
                            };
                            // Existing item relation properties are not looked up, so each call
                            // adds one property per DTO even when the item relation was reused.
                            _itemRelationPropertyRepository.Add(ItemRelationProperty);
                            // ValueType in the DTO is the enum member name set by
                            // CreateItemMetaItemRelationProperty, so Enum.Parse turns it back into
                            // the number for the object-type check.
                            if (GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), ItemMetaitemRelationPropertyDto.ValueType)))
                            {
                                // Object defaults are copied only when non-empty, while word
                                // defaults are copied even when empty.
                                if (!string.IsNullOrEmpty(ItemMetaitemRelationPropertyDto.DefaultObjectItemIds))
                                {
                                    AddItemRelationPropertyValueWord(ItemMetaitemRelationPropertyDto.DefaultObjectItemIds, ItemRelationProperty.Id, WordPurpose.PropertyDefaultValue, true);
                                }
                            }
                            else
                            {
                                AddItemRelationPropertyValueWord(ItemMetaitemRelationPropertyDto.DefaultWordValue, ItemRelationProperty.Id, WordPurpose.PropertyDefaultValue, false);
                            }
                        }
                        if (fromApplication)
                        {
                            CreatItemServiceRelations(item.Id, webMethodsItemId, wmgRelatedMetaitemId, item.ParentId);
                        }
                    }
                }
                status = true;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
            return status;
        }
        /// <summary>
        /// Links itemId to serviceId. Where matching relations exist, it takes the parent link from
        /// those held by the item's parent or grandparent. The two branches below are separate
        /// checks, and both can add relations in the same call. When neither adds anything, isExit
        /// stays false and one relation with no parent is added.
        /// </summary>
        private void CreatItemServiceRelations(int itemId, int serviceId, int webMethodGroupTypeMetaItemId, int? ParentId)
        {
            var item = _itemRepository.GetById(itemId);
            var service = _itemRepository.GetById(serviceId);
            bool isExit = false;
            if (service.ParentId != null)
            {
                var parentItem = _itemRepository.GetById(service.ParentId.Value);
                var parentItemMetaitem = _metaItemRepository.GetById(parentItem.MetaItemId);
                string name = service.Name;

                // Applies only to items with a parent and a service whose name matches this
                // literal, ignoring case. Relations of the item's parent to this service lend
                // their ParentItemServiceId. When the parent has none, the grandparent's relations
                // are tried.
                if (ParentId != null && ParentId > 0)
                {
                    if (string.Compare(name.ToLower(), "contenttype management", true) == 0)
                    {
                        var itemServiceRelationListItem = _itemServiceRelationRepository.GetItemServiceRelationsByServiceId(serviceId);
                        if (itemServiceRelationListItem.Any() && itemServiceRelationListItem.Any(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                        {
                            isExit = true;
                            foreach (var itemServiceRelation in itemServiceRelationListItem.Where(obj => (item.ParentId.HasValue && obj.ItemId == item.ParentId.Value)))
                            {
                                _itemServiceRelationRepository.Add(new ItemServiceRelation() { ItemId = itemId, ServiceId = serviceId, ParentItemServiceId = itemServiceRelation.ParentItemServiceId, Status = GetWordStatusJson(WordStatus.Created) });
                            }
                        }
                        else
                        {
                            if (item.ParentId.HasValue)
                            {
                                var parentItemItem = _itemRepository.GetById(item.ParentId.Value);
                                if (itemServiceRelationListItem.Any() && itemServiceRelationListItem.Any(obj => ((parentItemItem.ParentId.HasValue && obj.ItemId == parentItemItem.ParentId.Value))))
                                {
                                    isExit = true;
                                    foreach (var itemServiceRelation in itemServiceRelationListItem.Where(obj => (parentItemItem.ParentId.HasValue && obj.ItemId == parentItemItem.ParentId.Value)))
                                    {
                                        _itemServiceRelationRepository.Add(new ItemServiceRelation() { ItemId = itemId, ServiceId = serviceId, ParentItemServiceId = itemServiceRelation.ParentItemServiceId, Status = GetWordStatusJson(WordStatus.Created) });
                                    }
                                }
                            }
                        }
                    }
                }

                // When the service's parent item belongs to the meta item passed in, the item's
                // parent's relations to that parent service are used, and their own ids become the
                // new ParentItemServiceId.
                if (parentItemMetaitem.Id == webMethodGroupTypeMetaItemId)
                {
                    var itemServiceRelationList = _itemServiceRelationRepository.GetItemServiceRelationsByServiceId(parentItem.Id);
                    if (itemServiceRelationList.Any() && itemServiceRelationList.Any(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                    {
                        isExit = true;
                        foreach (var itemServiceRelation in itemServiceRelationList.Where(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                        {
                            _itemServiceRelationRepository.Add(new ItemServiceRelation() { ItemId = itemId, ServiceId = serviceId, ParentItemServiceId = itemServiceRelation.Id, Status = GetWordStatusJson(WordStatus.Created) });
                        }
                    }
                    else
                    {
                        // Otherwise, a service whose IsRecursive property is true, in any case,
                        // uses the item's parent's relations to this same service as parents. The
                        // property name itself has to match exactly.
                        var obj = itemPropertyAction.Get(new ItemPropertyListRequest() { Id = serviceId }, false, false).ItemProperties;
                        if (obj != null)
                        {
                            if (obj.Any(obj => obj.Name == "IsRecursive" && !String.IsNullOrEmpty(obj.PropertyValueWord) && obj.PropertyValueWord.ToLowerInvariant() == "true"))
                            {
                                itemServiceRelationList = _itemServiceRelationRepository.GetItemServiceRelationsByServiceId(serviceId);
                                if (itemServiceRelationList.Any() && itemServiceRelationList.Any(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                                {
                                    isExit = true;
                                    foreach (var itemServiceRelation in itemServiceRelationList.Where(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                                    {
                                        _itemServiceRelationRepository.Add(new ItemServiceRelation() { ItemId = itemId, ServiceId = serviceId, ParentItemServiceId = itemServiceRelation.Id, Status = GetWordStatusJson(WordStatus.Created) });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // isExit is set only where a matching relation was found and used, so the plain
            // relation here is added only when no parent link was found.
            if (!isExit)
            {
                _itemServiceRelationRepository.Add(new ItemServiceRelation() { ItemId = itemId, ServiceId = serviceId, Status = GetWordStatusJson(WordStatus.Created) });
            }
        }
        /// <summary>
        /// Same choice as the item meta item relation version: object values go into ObjectItemId,
        /// and other values become a word.
        /// </summary>
        private void AddItemRelationPropertyValueWord(string wordValue, int itemRelationPropertyId, WordPurpose wordPurpose, bool isObjectValueType)
        {
            if (isObjectValueType)
            {
                _irPropertyWordRepository.Add(new ItemRelationPropertyWord()
                {
                    ItemRelationPropertyId = itemRelationPropertyId,
                    WordId = null,
                    ObjectItemId = wordValue,
                    WordPurpose = (int)wordPurpose,
                    Status = GetWordStatusJson(WordStatus.Created)
                });
            }
            else
            {
                AddItemRelationPropertyWord(wordValue, itemRelationPropertyId, wordPurpose);
            }
        }
        /// <summary>
        /// There is no empty-value check here, so CreateUpdateWord is called even for an empty
        /// default word.
        /// </summary>
        private void AddItemRelationPropertyWord(string wordValue, int itemRelationPropertyId, WordPurpose wordPurpose)
        {
            _irPropertyWordRepository.Add(new ItemRelationPropertyWord()
            {
                ItemRelationPropertyId = itemRelationPropertyId,
                WordPurpose = (int)wordPurpose,
                Status = GetWordStatusJson(WordStatus.Created),
                WordId = CreateUpdateWord(wordValue, 1502, _wordRepository)
            });
        }
        /// <summary>
        /// For every non-deleted item of the given meta item, deletes through ItemRelationAction
        /// each item relation listed for that item toward the WebMethodGroup meta item. The
        /// WebMethodGroup meta item is looked up by name on each call. Any error is logged and
        /// gives false.
        /// </summary>
        public bool DeleteItemMetaitemRelationForSP(int wmgRelatedMetaitemId)
        {
            bool status = false;
            try
            {
                var wmgRelatedItems = _itemRepository.GetNonDeletedItemsByMetaItem(wmgRelatedMetaitemId).ToList();
                var wmgMetaitem = metaitemAction.Get(new MetaItemActions.MetaItemByNameRequest() { Name = "WebMethodGroup", IncludeChildMetaItems = false, IsSytemMetaItem = false }).MetaItem;
                int wmgMetaitemId = wmgMetaitem.Id;
                foreach (var item in wmgRelatedItems)
                {
                    foreach (var relation in itemRelationAction.Get(new ItemRelationActions.ItemRelationListRequest() { ItemId = item.Id, ToMetaItemId = wmgMetaitemId }).ItemRelations)
                    {
                        itemRelationAction.Delete(new ItemRelationActions.ItemRelationDeleteRequest() { Id = relation.Id });
                    }
                }
                status = true;
                // Only reached after every deletion has returned, so it logs True.
                Logger.Info(status.ToString());
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
            return status;
        }
    }
}
