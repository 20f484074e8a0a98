/*
 * Manages relations between items: it reads them, checks new ones against the meta-item relation
 * model, creates them and soft-deletes them, and reports the outcome through StatusCode strings on
 * response objects. A create runs ValidateRequest, inserts the row and its properties, then calls
 * CreatServiceRelations to hang the two items' service relations into a parent/child tree, and
 * asks SharePointSyncAction to sync both items. A delete appends a Deleted status and walks the
 * same service trees through DeleteServiceRelations. The repositories are built once in the
 * constructor over the shared TenantDbContext, and most public methods log exceptions and answer
 * with status 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Actions.SharePointSyncAction;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Interfaces;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;
using System.Configuration;
using Dapper;

namespace TestSyncLibrary.Actions.ItemRelationActions
{
    /// <summary>
    /// Holds no per-request state apart from the repository fields and two fixed settings, so one
    /// instance can serve several calls in a row; TenantDbContext and MongoDatabase come from the
    /// AbstractAction base and are handed on to SharePointSyncAction when a relation is created.
    /// </summary>
    public class ItemRelationAction : AbstractAction
    {
        /// <summary>
        /// The repository fields are assigned only in InitializeRepositories; if the constructor
        /// received a null TenantDbContext they all stay null, and any method that later touches
        /// one throws a NullReferenceException.
        /// </summary>
        private ItemRelationRepository _itemRelationRepository;
        private ItemRepository _itemRepository;
        private ItemWordRepository _itemWordRepository;
        private WordRepository _wordRepository;
        private MetaItemRepository _metaItemRepository;
        private MetaItemRelationRepository _metaItemRelationRepository;
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
        private MetaItemRelationPropertyRepository _metaItemRelationPropertyRepository;
        private ItemMetaitemRelationPropertyRepository _itemMetaItemRelationPropertyRepository;
        private ItemRelationPropertyRepository _itemRelationPropertyRepository;
        private ItemRelationPropertyWordRepository _irPropertyWordRepository;
        private ItemMetaitemRelationPropertyWordRepository _itemMetaitemRelationPropertyWordRepository;
        private MetaItemTypeRepository _metaItemTypeRepository;
        private CultureDataRepository _cultureDataRepository;
        private ItemServiceRelationRepository _itemServiceRelationRepository;
        private AppExportLogRepository _appExportLogRepository;
        /// <summary>
        /// Threshold used by GetWords: a batch of word ids is sent to the repository once the
        /// summed digit count of the ids gathered so far goes above 999.
        /// </summary>
        private int recordCount = 999;
        /// <summary>
        /// Service names compared against lower-cased service item names in the site-management
        /// rules of CreateItemServiceRelations and ValidRelation, so every entry here must stay
        /// lower-case to match.
        /// </summary>
        List<string> serviceNames = new List<string> { "contenttype management", "contenttype for documentsets" };
        /// <summary>
        /// Both contexts go to the base class first; the repositories are then created over
        /// TenantDbContext, so no method can be called before that wiring is done.
        /// </summary>
        public ItemRelationAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }
        /// <summary>
        /// Looks up relations either by relation id or by an exact from/to item pair and maps them
        /// to DTOs without a culture, so Label falls back to the en-Us culture data.
        /// </summary>
        public ItemRelationListResponse Get(ItemRelationPostRequest request)
        {
            ItemRelationListResponse response = new ItemRelationListResponse();
            try
            {
                IList<ItemRelation> repoItemRelations = new List<ItemRelation>();
                // RelationId takes precedence; the from/to pair is used only when RelationId is
                // not positive and both item ids are positive. With neither, the empty list stays
                // in place.
                if (request.RelationId > 0)
                    repoItemRelations = _itemRelationRepository.GetItemRelationsById(request.RelationId).ToList();
                else if (request.FromItemId > 0 && request.ToItemId > 0)
                    repoItemRelations = _itemRelationRepository.GetItemRelationsByFromAndToItemId(request.FromItemId, request.ToItemId).ToList();
                // Status 200 is set even when no lookup ran and the mapped list is empty, so
                // callers cannot tell "nothing asked" from "nothing found" by the code.
                response.StatusCode = "200";
                response.ItemRelations = MapItemRelations(repoItemRelations);
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Returns one relation by Id, mapped through the same DTO builder as the list methods.
        /// </summary>
        public ItemRelationResponse Get(ItemRelationByIdRequest request)
        {
            ItemRelationResponse response = new ItemRelationResponse();
            try
            {
                ItemRelation repoItemRelations = new ItemRelation();
                // An Id of zero or below skips everything and returns the response untouched: no
                // StatusCode and no ItemRelation.
                if (request.Id > 0)
                {
                    repoItemRelations = _itemRelationRepository.GetItemRelationsById(request.Id).FirstOrDefault();
                    // The single row is wrapped in a list so MapItemRelations can build its DTO;
                    // when no row matches, ItemRelation is null but the status is still 200.
                    response.ItemRelation = repoItemRelations != null ? MapItemRelations(new List<ItemRelation>() { repoItemRelations }).FirstOrDefault() : null;
                    response.StatusCode = "200";
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Lists the relations of one item (request.ItemId) towards a set of target meta items,
        /// then turns every relation so that the requested item is on the From side and sorts the
        /// result for display.
        /// </summary>
        public ItemRelationListResponse Get(ItemRelationListRequest request)
        {
            ItemRelationListResponse response = new ItemRelationListResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    var repoItemRelations = new List<ItemRelation>();
                    IList<int> fromItemIds = new List<int>();
                    var toMetaItemIds = new List<int>();
                    // Two request modes: a single ToMetaItemId (optionally with its descendant
                    // meta items) or, when ToMetaItemId is not positive, a comma-separated
                    // MetaItemIds list.
                    if (request.ToMetaItemId > 0)
                    {
                        toMetaItemIds.Add(request.ToMetaItemId);
                        if (request.IncludeChildRelations)
                        {
                            // With IncludeChildRelations the target list grows by every descendant
                            // meta item, so relations to sub-types of the requested meta item are
                            // returned too.
                            GetRecursiveChildMetaItems(request.ToMetaItemId, toMetaItemIds);
                        }
                        // Only the count of non-deleted items in the target meta item matters
                        // here: with none, the method returns early with no relations and with
                        // StatusCode still null, as ValidateRequest left it on success.
                        IList<int> itemPropertyValueIds = GetItemIdsByMetaItem(request.ToMetaItemId);
                        fromItemIds.Add(request.ItemId);
                        var ItemValueCount = itemPropertyValueIds.Count();
                        if (ItemValueCount.Equals(0))
                        {
                            return response;
                        }
                    }
                    else
                    {
                        // CSV mode: for example "3,8,8" yields 3, 8 and 8, and the Distinct on the
                        // query call drops the repeat. A token that is not an integer makes
                        // Convert.ToInt32 throw, which ends in the 500 branch.
                        toMetaItemIds.AddRange(request.MetaItemIds.Split(',').Select(x => Convert.ToInt32(x)));
                        fromItemIds.Add(request.ItemId);
                    }

                    // Distinct removes ids repeated in the CSV or added twice by the recursive
                    // walk before the repository query runs.
                    GetItemRelations(fromItemIds, toMetaItemIds.Distinct().ToList(), repoItemRelations);
                    var itemRelations = MapItemRelations(repoItemRelations, request.Culture, request.IncludeEnglishCulture);

                    // The query can return relations where the requested item is the To end; those
                    // are swapped in place. For example, with request.ItemId 42, a relation From 7
                    // To 42 becomes From 42 To 7, with names and meta item fields swapped
                    // alongside. Label and LabelEnglish are not swapped and still describe the
                    // stored To item.
                    foreach (var relations in itemRelations)
                    {
                        int sourceFromItemId = relations.FromItemId;
                        string sourceFromItemName = relations.FromItemName;
                        string sourceFromMetaItemName = relations.FromMetaItemName;
                        int sourceFromMetaItemId = relations.FromMetaItemId;

                        if (relations.ToItemId == request.ItemId)
                        {

                            relations.FromItemId = relations.ToItemId; relations.FromItemName = relations.ToItemName; relations.FromMetaItemName = relations.ToMetaItemName; relations.FromMetaItemId = relations.ToMetaItemId;
                            relations.ToItemId = sourceFromItemId; relations.ToItemName = sourceFromItemName; relations.ToMetaItemName = sourceFromMetaItemName; relations.ToMetaItemId = sourceFromMetaItemId;
                        }

                    }
                    // Default order is by the name of the item on the far side of the relation,
                    // after the swap above.
                    response.ItemRelations = itemRelations.OrderBy(obj => obj.ToItemName).ToList();
                    // Finds the word "View Type" with the MetaItem semantic; an Id of 0 means no
                    // such word and the name ordering stays.
                    var viewType = _wordRepository.GetWordByValueAndSemanticId("View Type", (int)SemanticWord.MetaItem).Select(s => s.Id).FirstOrDefault();

                    if (viewType > 0)
                    {
                        var viewTypeMetaItems = _metaItemRepository.GetMetaItemByWordId(viewType, 1, 0, 0).ToList();
                        // Only the first meta item carrying that word is compared; when the
                        // requested target is that meta item, ordering by Label replaces the
                        // ordering by ToItemName.
                        if (viewTypeMetaItems.Count > 0 && viewTypeMetaItems.FirstOrDefault().Id == request.ToMetaItemId)
                        {
                            response.ItemRelations = response.ItemRelations.OrderBy(o => o.Label).ToList();
                        }
                    }

                    response.StatusCode = "200";
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Depth-first walk that appends every descendant meta item id to allChildMetaItem. It
        /// keeps no visited set, so it relies on the child links forming a tree; repeats from
        /// several paths are removed later by the caller's Distinct.
        /// </summary>
        private void GetRecursiveChildMetaItems(int metaItemId, List<int> allChildMetaItem)
        {
            var childMetaitemRelations = _metaItemRepository.GetChildMetaItems(metaItemId);
            foreach (var childMetaitemRelation in childMetaitemRelations)
            {
                allChildMetaItem.Add(childMetaitemRelation.Id);
                GetRecursiveChildMetaItems(childMetaitemRelation.Id, allChildMetaItem);
            }
        }
        /// <summary>
        /// Returns the text of the item's first non-deleted Name word. There is no catch here, so
        /// an item without such a word leaves itemWord null and the read on the next line throws
        /// straight to the caller.
        /// </summary>
        public string GetListOfActivityTask(int ItemId)
        {
            int purposeId = _wordRepository.GetWordByValue("BPMNTaskType").FirstOrDefault().Id;
            ItemWord itemWord = _itemWordRepository.GetWordByItemAndPurposeFilterDeleted(ItemId, (int)WordPurpose.Name).FirstOrDefault();
            int wordId = itemWord.WordId;
            var word = _wordRepository.GetById(wordId);
            return word.Value;
        }
        /// <summary>
        /// Returns the relations the repository finds for one item id, mapped without culture;
        /// isValidate is passed unchanged to GetItemRelationsByItemId.
        /// </summary>
        public ItemRelationListResponse Get(ItemRelationListByItemIdRequest request, bool isValidate = false)
        {
            ItemRelationListResponse response = new ItemRelationListResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    var repoItemRelations = new List<ItemRelation>();
                    GetItemRelations(request.Id, repoItemRelations, isValidate);
                    response.ItemRelations = MapItemRelations(repoItemRelations);
                    response.StatusCode = "200";
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Creates several relations in one call by running the single-relation Post for each entry
        /// of a JSON array and folding their outcomes into one response.
        /// </summary>
        public ItemRelationCRUDResponse Post(ItemRelationPostListRequest request)
        {
            ItemRelationCRUDResponse response = new ItemRelationCRUDResponse();
            try
            {
                if (!string.IsNullOrEmpty(request.RelationArray))
                {
                    // RelationArray holds a JSON array of RelationPostDto; malformed JSON makes
                    // JsonSerializer throw and lands in the 500 branch. An empty string or an
                    // empty array returns a response with no StatusCode and no message.
                    var relations = JsonSerializer.Deserialize<List<RelationPostDto>>(request.RelationArray);
                    if (relations != null && relations.Any())
                    {
                        // The flag turns true as soon as any single post succeeds. For example,
                        // three entries where the first fails and the other two succeed give 200
                        // with the created message; only when all three fail is the result 500,
                        // carrying the message of the last failure.
                        bool allGoodResponse = false;
                        string message = string.Empty;
                        foreach (RelationPostDto postRelation in relations)
                        {
                            // Each entry becomes its own single-relation request carrying the
                            // batch's org, tenant and checklist flag; properties not set here,
                            // such as the favorite and create flags, keep the values a new
                            // ItemRelationPostRequest starts with.
                            ItemRelationPostRequest itemRelationPost = new ItemRelationPostRequest
                            {
                                FromItemId = postRelation.FromItemId,
                                ToItemId = postRelation.ToItemId,
                                RelationId = postRelation.RelationId,
                                OrgId = request.OrgId,
                                TenantId = request.TenantId,
                                RelationFromItemChecklist = request.RelationFromItemChecklist
                            };
                            ItemRelationCRUDResponse responseOfSingle = Post(itemRelationPost);
                            if (responseOfSingle.StatusCode != "200")
                            {
                                message = responseOfSingle.StatusMessage;
                            }
                            if (responseOfSingle.StatusCode == "200")
                            {
                                allGoodResponse = true;
                            }
                            // RefreshCache is sticky: one entry that links a task to a system role
                            // is enough to ask the caller to refresh.
                            if (responseOfSingle.RefreshCache == true)
                            {
                                response.RefreshCache = true;
                            }
                        }
                        if (allGoodResponse)
                        {
                            response.StatusMessage = Resource.ItemRelationCreatedSuccessMessage;
                            response.StatusCode = "200";
                        }
                        else
                        {
                            response.StatusMessage = message;
                            response.StatusCode = "500";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Creates one relation: validates it, enforces the favorite-task cap, inserts the row and
        /// its properties, copies workflow defaults, links service relations and triggers the
        /// SharePoint sync for both items.
        /// </summary>
        public ItemRelationCRUDResponse Post(ItemRelationPostRequest request)
        {
            ItemRelationCRUDResponse response = new ItemRelationCRUDResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    ItemRelation repoItemRelation = new ItemRelation();
                    // ValidateRequest has confirmed that both items exist, so these reads are
                    // expected to return rows whose Id and MetaItemId are used throughout the
                    // method.
                    var fromItem = _itemRepository.GetById(request.FromItemId);
                    var toItem = _itemRepository.GetById(request.ToItemId);

                    var taskMetaItemTypeId = 0;
                    // The Task meta-item type id stays 0 when no such type exists; both the
                    // favorite cap and the cache-refresh check below depend on it being positive.
                    var taskMetaItemType = _metaItemTypeRepository.GetMetaItemTypeId("Task").FirstOrDefault();
                    if (taskMetaItemType != null) taskMetaItemTypeId = taskMetaItemType.Id;
                    // Favorites are relations from a user item to task items, capped per user.
                    if (request.IsFavoriteTaskRelation)
                    {
                        // The cap comes from the MaxFavoriteTaskAllowed application setting,
                        // defaulting to "6" when it is absent or empty; a non-numeric value makes
                        // Convert.ToInt32 throw and the request ends with 500.
                        var maxmumFavoriteTaskAllowed = System.Configuration.ConfigurationSettings.AppSettings["MaxFavoriteTaskAllowed"];
                        if (string.IsNullOrEmpty(maxmumFavoriteTaskAllowed)) maxmumFavoriteTaskAllowed = "6";
                        if (taskMetaItemTypeId > 0 && fromItem.Id > 0)
                        {
                            var favResponse = GetUserAndTaskItemRelationList(fromItem.Id, taskMetaItemTypeId);
                            // The count includes relations to any task meta item. For example,
                            // with the cap at 6, a user who already has 6 task relations gets
                            // status 300 and FavoriteMaxReached, and nothing is written.
                            if(favResponse != null && favResponse.Count >= Convert.ToInt32(maxmumFavoriteTaskAllowed))
                            {
                                response.StatusCode = "300";
                                response.StatusMessage = Resource.FavoriteMaxReached;
                                return response;
                            }
                        }
                        else
                        {
                            // Without a Task meta-item type, or with a from item whose Id is not
                            // positive, favorites cannot be counted, so the request is refused
                            // with 300 before anything is inserted.
                            response.StatusCode = "300";
                            response.StatusMessage = "Failed to add.";
                            return response;
                        }
                    }
                    // The SystemRole type id is only used for the cache-refresh decision after the
                    // insert.
                    var userMetaItemTypeId = 0;
                    var userMetaItemType = _metaItemTypeRepository.GetMetaItemTypeId("SystemRole").FirstOrDefault();
                    if (userMetaItemType != null) userMetaItemTypeId = userMetaItemType.Id;
                    // PrepareItemRelationEntity returns null when the two items' meta items have
                    // no meta-item relation, in which case no row is inserted and the block below
                    // is skipped.
                    repoItemRelation = PrepareItemRelationEntity(request.FromItemId, request.ToItemId, fromItem.MetaItemId, toItem.MetaItemId, true);
                    if (repoItemRelation != null)
                    {
                        // The lambda reassigns repoItemRelation to what Add returns, so the Id
                        // used afterwards by CreateRelationProperties, the property copy and the
                        // response comes from that returned entity.
                        TenantDbContext.RunInTransaction(() => repoItemRelation = _itemRelationRepository.Add(repoItemRelation));
                        // Must run after the insert, because each new property row points at the
                        // relation Id.
                        CreateRelationProperties(repoItemRelation);
                        // Get Workflow Meta Item Id by Word Id
                        var webMethodGroupId = _wordRepository.GetWordByValueAndSemanticId("WebMethodGroup", (int)SemanticWord.MetaItem).Select(s => s.Id).FirstOrDefault();
                        // workFlowId stays 0 when the WebMethodGroup word or its meta item does
                        // not exist.
                        int workFlowId = 0;

                        if (webMethodGroupId > 0)
                        {
                            // The meta-item query runs twice, once for the count and once to read
                            // the first Id.
                            workFlowId = _metaItemRepository.GetMetaItemByWordId(webMethodGroupId, 1, 0, 0).Count() > 0 ?
                                        _metaItemRepository.GetMetaItemByWordId(webMethodGroupId, 1, 0, 0).FirstOrDefault().Id : 0;
                        }

                        // When either end belongs to the WebMethodGroup meta item, the other end's
                        // meta item selects which item-metaitem relations of the workflow item
                        // supply property templates. For example, a workflow item linked to an
                        // item whose MetaItemId is 12 keeps only its item-metaitem relations with
                        // MetaitemId 12.
                        if (fromItem.MetaItemId.Equals(workFlowId) || toItem.MetaItemId.Equals(workFlowId))
                        {
                            int workflowItemId = fromItem.MetaItemId.Equals(workFlowId) ? fromItem.Id : toItem.Id;
                            var itemRelations = _itemMetaitemRelationRepository.GetRelationsByItemId(workflowItemId).ToList();
                            if (fromItem.MetaItemId.Equals(workFlowId))
                                itemRelations = itemRelations.Where(obj => obj.MetaitemId == toItem.MetaItemId).ToList();
                            else
                                itemRelations = itemRelations.Where(obj => obj.MetaitemId == fromItem.MetaItemId).ToList();
                            // Property rows and their default values are copied only when the
                            // request sets CreateProperties.
                            if (request.CreateProperties)
                            {
                                CreateItemMetaitemRelationProperties(itemRelations, repoItemRelation.Id);
                            }
                        }
                        // A new link between a Task-type and a SystemRole-type meta item, in
                        // either direction, asks the caller to refresh its cache; both type ids
                        // must have been found for the check to run.
                        if (taskMetaItemTypeId > 0 && userMetaItemTypeId > 0)
                        {
                            var fromMetaItem = _metaItemRepository.GetById(fromItem.MetaItemId);
                            var toMetaItem = _metaItemRepository.GetById(toItem.MetaItemId);
                            if (fromMetaItem.Type == taskMetaItemTypeId && toMetaItem.Type == userMetaItemTypeId)
                            {
                                response.RefreshCache = true;
                            }
                            else if (fromMetaItem.Type == userMetaItemTypeId && toMetaItem.Type == taskMetaItemTypeId)
                            {
                                response.RefreshCache = true;
                            }
                        }
                    }
                    // Service linking and the SharePoint sync run after the insert block whether
                    // or not a row was prepared; CreatServiceRelations logs and swallows its own
                    // errors, so it cannot turn the response into a 500.
                    CreatServiceRelations(fromItem.Id, toItem.Id, false, 0);
                    // The sync receives both item ids and the "ItemRelationCreate" reason so that
                    // views of both ends are updated.
                    SharePointSyncAction.SharePointSyncAction sharePointSyncAction = new SharePointSyncAction.SharePointSyncAction(TenantDbContext, MongoDatabase);
                    sharePointSyncAction.SyncViewForItem(new List<int> { fromItem.Id, toItem.Id }, "ItemRelationCreate");
                    // A positive Id from the insert is the success signal; the message differs for
                    // favorite-task requests.
                    if (repoItemRelation.Id > 0)
                    {
                        response.Id = repoItemRelation.Id;
                        response.StatusCode = "200";
                        response.StatusMessage = request.IsFavoriteTaskRelation ? Resource.FavoriteTaskAdded : Resource.ItemRelationCreatedSuccessMessage;
                    }
                    else
                    {
                        // Reached when the insert returned an entity without a positive Id; the
                        // response then reports 404 with the relation not found message.
                        response.StatusCode = "404";
                        response.StatusMessage = string.Format(Resource.RecordNotFound, CommonActions.SystemMetaItems.ItemRelation);
                    }
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Returns the relations from a user item to items of every meta item of the Task type;
        /// Post uses the count to enforce the favorite cap.
        /// </summary>
        public List<ItemRelation> GetUserAndTaskItemRelationList(int userItemId, int taskMetaItemTypeId)
        {
            List<ItemRelation> repoItemRelations = new List<ItemRelation>();
            try
            {
                // A zero type id is looked up by name here, so callers may pass 0 to have it
                // resolved.
                if (taskMetaItemTypeId == 0)
                {
                    var taskMetaItemType = _metaItemTypeRepository.GetMetaItemTypeId("Task").FirstOrDefault();
                    if (taskMetaItemType != null) taskMetaItemTypeId = taskMetaItemType.Id;
                }

                var fromItemIds = new List<int>
                {
                    userItemId
                };

                // Every meta item of the Task type becomes a target. Errors are logged and the
                // list returned is the empty one created at the top, because the query result is
                // assigned only on success.
                var toMetaItemIds = _metaItemRepository.GetMetaItemByType(taskMetaItemTypeId).Select(o=>o.Id).ToList();

                repoItemRelations = _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(fromItemIds, toMetaItemIds).ToList();
                return repoItemRelations;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return repoItemRelations;
            }

        }
        /// <summary>
        /// Links the service relations of two newly related items. Service items form a hierarchy
        /// through ParentId; for each pair of service groups (one from each item) it finds whether
        /// one service is the parent, or the grandparent, of the other and hangs the child item's
        /// service relation under the parent item's relation through CreateItemServiceRelations.
        /// Content-type services also expand the link to child documents and folders by recursion
        /// with docRelation true.
        /// </summary>
        private void CreatServiceRelations(int fromItemId, int toItemId, bool docRelation, int documentSetId)
        {
            try
            {
                // Nothing happens unless both items have at least one service relation.
                IEnumerable<ItemServiceRelation> fromServices = _itemServiceRelationRepository.GetAllItemServiceRelationsByItemId(fromItemId);
                IEnumerable<ItemServiceRelation> toServices = _itemServiceRelationRepository.GetAllItemServiceRelationsByItemId(toItemId);
                if (fromServices.Any() && toServices.Any())
                {
                    // isFirstRelation is threaded through every call to
                    // CreateItemServiceRelations: the first successful pairing for this call of
                    // CreatServiceRelations gets first-relation handling, and later ones get the
                    // other path.
                    var isFirstRelation = true;
                    // Relations are grouped by the service they use, so each service pairing is
                    // decided once even when an item has several relations to the same service.
                    var groupFromServices = fromServices.GroupBy(o => o.ServiceId);
                    var groupToServices = toServices.GroupBy(o => o.ServiceId);

                    foreach (var fromServicesgrp in groupFromServices)
                    {
                        // Each group is represented by its first relation; the service item stored
                        // at ServiceId carries the ParentId that places the service in the
                        // hierarchy.
                        var fromItemServiceRelation = fromServicesgrp.FirstOrDefault();
                        var fromItemService = _itemRepository.GetById(fromItemServiceRelation.ServiceId);

                        foreach (var toServicesgrp in groupToServices)
                        {
                            // Tri-state result: true when the to service is a direct child of the
                            // from service, false when the from service is a direct child of the
                            // to service, null when neither holds and the grandparent checks below
                            // apply.
                            bool? comparison = null;
                            var toItemServiceRelation = toServicesgrp.FirstOrDefault();
                            var toItemService = _itemRepository.GetById(toItemServiceRelation.ServiceId);
                            //Check either from item or to item are in parent child relation
                            if (toItemService.ParentId.HasValue && toItemService.ParentId.Value == fromItemService.Id)
                            {
                                comparison = true;
                            }
                            else if (fromItemService.ParentId.HasValue && fromItemService.ParentId.Value == toItemService.Id)
                            {
                                comparison = false;
                            }
                            if (comparison.HasValue && comparison.Value)
                            {
                                // Exported relations come first, then higher ParentItemServiceId,
                                // so when isFirstRelation is still true it is used on an exported
                                // relation if one exists. Each from relation of the group is
                                // paired with the same top-ordered to relation.
                                foreach (var fromServicesRelation in fromServices.Where(obj => obj.ServiceId == fromItemServiceRelation.ServiceId).OrderByDescending(obj => obj.IsExported).ThenByDescending(obj => obj.ParentItemServiceId))
                                {
                                    var fromItemService1 = _itemRepository.GetById(fromServicesRelation.ServiceId);

                                    var toServicesRelation = toServices.Where(obj => obj.ServiceId == toItemServiceRelation.ServiceId).OrderByDescending(obj => obj.IsExported).ThenByDescending(obj => obj.ParentItemServiceId).FirstOrDefault();
                                    var toItemService1 = _itemRepository.GetById(toServicesRelation.ServiceId);
                                    // The parent check is repeated on the paired relations to
                                    // choose the direction: the service that is the parent
                                    // provides the parent relation, the other becomes the child.
                                    if (toItemService1.ParentId.HasValue && toItemService1.ParentId.Value == fromItemService1.Id)
                                    {
                                        isFirstRelation = CreateItemServiceRelations(fromServicesRelation, toServicesRelation, isFirstRelation, docRelation, documentSetId);
                                    }
                                    else if (fromItemService1.ParentId.HasValue && fromItemService1.ParentId.Value == toItemService1.Id)
                                    {
                                        isFirstRelation = CreateItemServiceRelations(toServicesRelation, fromServicesRelation, isFirstRelation, docRelation, documentSetId);
                                    }
                                }
                            }
                            else if (comparison.HasValue && !comparison.Value)
                            {
                                // Mirror of the branch above: the to relations are iterated and
                                // each is paired with the top-ordered from relation.
                                foreach (var toServicesRelation in toServices.Where(obj => obj.ServiceId == toItemServiceRelation.ServiceId).OrderByDescending(obj => obj.IsExported).ThenByDescending(obj => obj.ParentItemServiceId))
                                {
                                    var toItemService1 = _itemRepository.GetById(toServicesRelation.ServiceId);

                                    var fromServicesRelation = fromServices.Where(obj => obj.ServiceId == fromItemServiceRelation.ServiceId).OrderByDescending(obj => obj.IsExported).ThenByDescending(obj => obj.ParentItemServiceId).FirstOrDefault();
                                    var fromItemService1 = _itemRepository.GetById(fromServicesRelation.ServiceId);
                                    if (fromItemService1.ParentId.HasValue && fromItemService1.ParentId.Value == toItemService1.Id)
                                    {
                                        isFirstRelation = CreateItemServiceRelations(toServicesRelation, fromServicesRelation, isFirstRelation, docRelation, documentSetId);
                                    }
                                    else if (toItemService1.ParentId.HasValue && toItemService1.ParentId.Value == fromItemService1.Id)
                                    {
                                        isFirstRelation = CreateItemServiceRelations(fromServicesRelation, toServicesRelation, isFirstRelation, docRelation, documentSetId);
                                    }
                                }
                            }
                            else
                            {
                                // Neither service is the direct parent of the other; isNotRelated
                                // records whether the first grandparent check already handled the
                                // pair so the mirrored check below is skipped.
                                bool isNotRelated = true;
                                if (toItemService.ParentId.HasValue)
                                {
                                    // Looks two levels up: when the to service's parent has the
                                    // from service as its own parent, the pairing goes through
                                    // intermediate relations stored under the middle service.
                                    var parentServiceItem = _itemRepository.GetById(toItemService.ParentId.Value);
                                    if (parentServiceItem.ParentId.HasValue && parentServiceItem.ParentId.Value == fromItemService.Id)
                                    {
                                        isNotRelated = false;
                                        foreach (var fromServicesRelation in fromServices.Where(obj => obj.ServiceId == fromItemServiceRelation.ServiceId).OrderByDescending(obj => obj.IsExported).ThenByDescending(obj => obj.ParentItemServiceId))
                                        {
                                            // Intermediate relations are those with the middle
                                            // service as ServiceId and the current from relation
                                            // as ParentItemServiceId; each then acts as the parent
                                            // (or child) of the top-ordered to relation.
                                            foreach (var parentSericeItemRelation in _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceId(parentServiceItem.Id, fromServicesRelation.Id).Where(obj => obj.ServiceId == parentServiceItem.Id).OrderByDescending(obj => obj.IsExported).ThenByDescending(obj => obj.ParentItemServiceId))
                                            {
                                                var parentServiceItem1 = _itemRepository.GetById(parentSericeItemRelation.ServiceId);
                                                var toServicesRelation = toServices.Where(obj => obj.ServiceId == toItemServiceRelation.ServiceId).OrderByDescending(obj => obj.IsExported).ThenByDescending(obj => obj.ParentItemServiceId).FirstOrDefault();
                                                var parentSericeItemRelation2 = toServicesRelation;
                                                var toItemService1 = _itemRepository.GetById(parentSericeItemRelation2.ServiceId);
                                                //create relation if from item service and to item service in parent child relation
                                                if (toItemService1.ParentId.HasValue && toItemService1.ParentId.Value == parentServiceItem1.Id)
                                                {
                                                    // Chek ContenType Column Management Service Relation
                                                    bool isValid = true;
                                                    // A contenttype column management child is skipped
                                                    // when it belongs to a different item than the
                                                    // intermediate relation, and a listmanagement
                                                    // configuration columns child is skipped in every
                                                    // case; continue moves on to the next intermediate
                                                    // relation.
                                                    var childSericeItem2 = _itemRepository.GetById(parentSericeItemRelation2.ServiceId);
                                                    if (childSericeItem2 != null)
                                                    {
                                                        if (childSericeItem2.Name.ToLower() == "contenttype column management" && parentSericeItemRelation2.ItemId != parentSericeItemRelation.ItemId)
                                                        {
                                                            isValid = false;
                                                        }
                                                        else if (childSericeItem2.Name.ToLower() == "listmanagement configuration columns")
                                                        {
                                                            isValid = false;
                                                        }
                                                    }

                                                    if (isValid == false) continue;



                                                    isFirstRelation = CreateItemServiceRelations(parentSericeItemRelation, parentSericeItemRelation2, isFirstRelation, docRelation, documentSetId);
                                                }
                                                else if (parentServiceItem1.ParentId.HasValue && parentServiceItem1.ParentId.Value == toItemService1.Id)
                                                {
                                                    // Reverse case: the middle service is the child of
                                                    // the to service, so the to relation becomes the
                                                    // parent and the same name filters are applied to
                                                    // the intermediate relation, which is now the child.
                                                    bool isValid = true;
                                                    var childSericeItem2 = _itemRepository.GetById(parentSericeItemRelation.ServiceId);
                                                    if (childSericeItem2 != null)
                                                    {
                                                        if (childSericeItem2.Name.ToLower() == "contenttype column management" && parentSericeItemRelation.ItemId != parentSericeItemRelation2.ItemId)
                                                        {
                                                            isValid = false;
                                                        }
                                                        else if (childSericeItem2.Name.ToLower() == "listmanagement configuration columns")
                                                        {
                                                            isValid = false;
                                                        }
                                                    }

                                                    if (isValid == false) continue;

                                                    isFirstRelation = CreateItemServiceRelations(parentSericeItemRelation2, parentSericeItemRelation, isFirstRelation, docRelation, documentSetId);
                                                }
                                            }
                                        }
                                    }
                                }
                                // Runs only when the first grandparent check did not match;
                                // mirrors it with the from service two levels below the to service
                                // and the intermediate relations hanging under each to relation.
                                if (fromItemService.ParentId.HasValue && isNotRelated)
                                {
                                    var parentServiceItem = _itemRepository.GetById(fromItemService.ParentId.Value);
                                    if (parentServiceItem.ParentId.HasValue && parentServiceItem.ParentId.Value == toItemService.Id)
                                    {
                                        foreach (var toServicesRelation in toServices.Where(obj => obj.ServiceId == toItemServiceRelation.ServiceId).OrderByDescending(obj => obj.IsExported).ThenByDescending(obj => obj.ParentItemServiceId))
                                        {
                                            foreach (var parentSericeItemRelation in _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceId(parentServiceItem.Id, toServicesRelation.Id).Where(obj => obj.ServiceId == parentServiceItem.Id).OrderByDescending(obj => obj.IsExported).ThenByDescending(obj => obj.ParentItemServiceId))
                                            {
                                                var parentServiceItem1 = _itemRepository.GetById(parentSericeItemRelation.ServiceId);

                                                // The from side is represented by its top-ordered
                                                // relation for every intermediate relation in the
                                                // loop.
                                                var fromServicesRelation = fromServices.Where(obj => obj.ServiceId == fromItemServiceRelation.ServiceId).OrderByDescending(obj => obj.IsExported).ThenByDescending(obj => obj.ParentItemServiceId).FirstOrDefault();
                                                var parentSericeItemRelation2 = fromServicesRelation;
                                                var fromItemService1 = _itemRepository.GetById(parentSericeItemRelation2.ServiceId);
                                                //create relation if from item service and to item service in parent child relation
                                                if (fromItemService1.ParentId.HasValue && fromItemService1.ParentId.Value == parentServiceItem1.Id)
                                                {
                                                    // Same name filters as above, applied to whichever
                                                    // relation ends up as the child of the pairing.
                                                    bool isValid = true;
                                                    var childSericeItem2 = _itemRepository.GetById(parentSericeItemRelation2.ServiceId);
                                                    if (childSericeItem2 != null)
                                                    {
                                                        if (childSericeItem2.Name.ToLower() == "contenttype column management" && parentSericeItemRelation2.ItemId != parentSericeItemRelation.ItemId)
                                                        {
                                                            isValid = false;
                                                        }
                                                        else if (childSericeItem2.Name.ToLower() == "listmanagement configuration columns")
                                                        {
                                                            isValid = false;
                                                        }
                                                    }

                                                    if (isValid == false) continue;

                                                    isFirstRelation = CreateItemServiceRelations(parentSericeItemRelation, parentSericeItemRelation2, isFirstRelation, docRelation, documentSetId);
                                                }
                                                else if (parentServiceItem1.ParentId.HasValue && parentServiceItem1.ParentId.Value == fromItemService1.Id)
                                                {
                                                    bool isValid = true;
                                                    var childSericeItem2 = _itemRepository.GetById(parentSericeItemRelation.ServiceId);
                                                    if (childSericeItem2 != null)
                                                    {
                                                        if (childSericeItem2.Name.ToLower() == "contenttype column management" && parentSericeItemRelation.ItemId != parentSericeItemRelation2.ItemId)
                                                        {
                                                            isValid = false;
                                                        }
                                                        else if (childSericeItem2.Name.ToLower() == "listmanagement configuration columns")
                                                        {
                                                            isValid = false;
                                                        }
                                                    }
                                                    if (isValid == false) continue;
                                                    isFirstRelation = CreateItemServiceRelations(parentSericeItemRelation2, parentSericeItemRelation, isFirstRelation, docRelation, documentSetId);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // After pairing, the from service's Name word decides whether the link
                            // must spread to the content type's child documents and folders.
                            var itemWord = _itemWordRepository.GetItemWordWithWordByItemAndPurpose(new List<int> { fromItemServiceRelation.ServiceId }, (int)WordPurpose.Name, false).FirstOrDefault();
                            string wordValue = string.Empty;
                            if (itemWord != null)
                            {
                                wordValue = itemWord.Word.Value;
                            }
                            // For a contenttype management (or contenttype management
                            // sitecollectie) from service, the from item's child items and their
                            // own children are linked to the to item by recursive calls with
                            // docRelation true and documentSetId set to the content-type item's
                            // Id; levels below the folders are not visited.
                            if ((string.Compare(wordValue.ToLower(), "contenttype management", true) == 0 || string.Compare(wordValue.ToLower(), "contenttype management sitecollectie", true) == 0))
                            {
                                var documents = _itemRepository.GetChildItems(fromItemServiceRelation.ItemId);
                                foreach (var document in documents)
                                {
                                    CreatServiceRelations(document.Id, toItemId, true, fromItemServiceRelation.ItemId);
                                    var folders = _itemRepository.GetChildItems(document.Id);
                                    foreach (var folder in folders)
                                    {
                                        CreatServiceRelations(folder.Id, toItemId, true, fromItemServiceRelation.ItemId);
                                    }
                                }
                            }
                            else
                            {
                                // Mirror for a content-type to service: children and grandchildren
                                // of the to item are linked from fromItemId, while documentSetId
                                // is still taken from the from relation's ItemId.
                                itemWord = _itemWordRepository.GetItemWordWithWordByItemAndPurpose(new List<int> { toItemServiceRelation.ServiceId }, (int)WordPurpose.Name, false).FirstOrDefault();
                                wordValue = string.Empty;
                                if (itemWord != null)
                                {
                                    wordValue = itemWord.Word.Value;
                                }
                                if ((string.Compare(wordValue.ToLower(), "contenttype management", true) == 0 || string.Compare(wordValue.ToLower(), "contenttype management sitecollectie", true) == 0))
                                {
                                    var documents = _itemRepository.GetChildItems(toItemServiceRelation.ItemId);
                                    foreach (var document in documents)
                                    {
                                        CreatServiceRelations(fromItemId, document.Id, true, fromItemServiceRelation.ItemId);
                                        var folders = _itemRepository.GetChildItems(document.Id);
                                        foreach (var folder in folders)
                                        {
                                            CreatServiceRelations(fromItemId, folder.Id, true, fromItemServiceRelation.ItemId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining pairings; links already written stay, because
                // none of the writes in this method run inside a transaction.
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Hangs childItemServiceRelation under parentItemServiceRelation and returns the updated
        /// isFirstRelation for the caller to thread on. Depending on state it restores an
        /// export-deleted row, reparents the row in place, or adds a copy with the new parent, then
        /// copies the child's own sub-relations under that copy.
        /// </summary>
        private bool CreateItemServiceRelations(ItemServiceRelation parentItemServiceRelation, ItemServiceRelation childItemServiceRelation, bool isFirstRelation, bool docRelation, int documentSetId)
        {
            try
            {
                if (isFirstRelation)
                {
                    // First-relation restore: a child row that was exported, export-deleted and
                    // DirectDeleted while already pointing at this parent has its deleted status
                    // removed and its export flags cleared, instead of gaining a new row.
                    if (childItemServiceRelation.IsExported && childItemServiceRelation.IsExportDeleted)
                    {
                        if (this.GetDtoListObject<StatusDto>(childItemServiceRelation.Status).Any(obj => obj.Status == (int)EntityStatus.DirectDeleted) &&
                            childItemServiceRelation.ParentItemServiceId != null && childItemServiceRelation.ParentItemServiceId == parentItemServiceRelation.Id)
                        {
                            childItemServiceRelation.Status = RemoveAndGetEntityStatusJson(childItemServiceRelation.Status);
                            childItemServiceRelation.IsExported = false;
                            childItemServiceRelation.IsExportDeleted = false;
                            _itemServiceRelationRepository.Update(childItemServiceRelation);
                            // Returning true leaves the caller's isFirstRelation set, so the next
                            // pairing still gets first-relation handling.
                            return isFirstRelation;
                        }
                    }
                    // From here on this call counts as the first relation, so nested calls and
                    // later pairings take the other path.
                    isFirstRelation = false;
                    var childItemService = _itemRepository.GetById(childItemServiceRelation.ServiceId);
                    var parentItemService = _itemRepository.GetById(parentItemServiceRelation.ServiceId);
                    //check sharepoint folder management and document library
                    bool folderDoclib = childItemService.Name.ToLower() == "folder management" && parentItemService.Name.ToLower() == "document management sitecollectie"
                                         || parentItemService.Name.ToLower() == "folder management" && childItemService.Name.ToLower() == "document management sitecollectie";

                    // A child that already hangs under some parent is copied rather than moved,
                    // except for folder management / document management sitecollectie pairs,
                    // which fall to the else branch and are reparented in place.
                    if (childItemServiceRelation.ParentItemServiceId != null && !folderDoclib)
                    {
                        // Looks for a row that already links this service and item to this parent,
                        // so a repeated create does not add a duplicate.
                        var listItemServiceRelation = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(childItemServiceRelation.ServiceId, parentItemServiceRelation.Id, childItemServiceRelation.ItemId);

                        if (listItemServiceRelation == null || listItemServiceRelation.Count() == 0)
                        {
                            // Site rules: a content-type or site-collection service paired with
                            // site management is linked only when an item relation from the
                            // child's item to the parent's item exists.
                            bool isRelated = true;
                            if (childItemService != null && parentItemService != null)
                            {
                                if ((serviceNames.Contains(childItemService.Name.ToLower()) && parentItemService.Name.ToLower() == "site management")
                                    || (serviceNames.Contains(parentItemService.Name.ToLower()) && childItemService.Name.ToLower() == "site management")
                                    || (parentItemService.Name.ToLower() == "sitecollection management" && childItemService.Name.ToLower() == "site management")
                                    || (childItemService.Name.ToLower() == "sitecollection management" && parentItemService.Name.ToLower() == "site management")
                                    )
                                {
                                    var itemRelation = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(childItemServiceRelation.ItemId, parentItemServiceRelation.ItemId).FirstOrDefault();
                                    if (itemRelation == null)
                                    {
                                        isRelated = false;
                                    }
                                }
                            }
                            // This is the item that owns the child relation, not a service; a
                            // DirectDeleted owner blocks the copy.
                            var childItemService2 = _itemRepository.GetById(childItemServiceRelation.ItemId);
                            var isItemDeleted = this.GetDtoListObject<StatusDto>(childItemService2.Status).Any(w => w.Status.Equals((int)EntityStatus.DirectDeleted));
                            if (isRelated && isItemDeleted)
                                isRelated = false;

                            if (isRelated)
                            {
                                // The copy keeps the child's item and service, points at the new
                                // parent and starts with a Created status.
                                ItemServiceRelation dataItemServiceRelation = new ItemServiceRelation()
                                {
                                    ItemId = childItemServiceRelation.ItemId,
                                    ServiceId = childItemServiceRelation.ServiceId,
                                    ParentItemServiceId = parentItemServiceRelation.Id,
                                    Status = GetEntityStatusJson(EntityStatus.Created)
                                };
                                dataItemServiceRelation = _itemServiceRelationRepository.Add(dataItemServiceRelation);

                                // Sub-relations of the source child row are copied under the new
                                // row recursively; each must first pass ValidRelation against the
                                // source child. isFirstRelation is false by now, so they take the
                                // not-first path.
                                foreach (var childChildItemServiceRelation in _itemServiceRelationRepository.GetItemServiceRelationsByParentItemServiceId(childItemServiceRelation.Id))
                                {
                                    isRelated = true;
                                    childItemService = _itemRepository.GetById(childChildItemServiceRelation.ServiceId);
                                    if (childItemService != null)
                                    {
                                        var chidItemServiceWord = childItemService.Name;
                                        isRelated = ValidRelation(chidItemServiceWord, childChildItemServiceRelation, childItemServiceRelation, docRelation, documentSetId);
                                    }
                                    if (isRelated)
                                    {
                                        CreateItemServiceRelations(dataItemServiceRelation, childChildItemServiceRelation, isFirstRelation, docRelation, documentSetId);
                                    }
                                }
                            }
                        }
                        else if (listItemServiceRelation.Count() == 1)
                        {
                            // Exactly one existing row that is the child itself has its status
                            // rewritten by RemoveAndGetEntityStatusJson and saved; one matching
                            // row that is a different row, or two or more matches, leave
                            // everything unchanged.
                            var itemServiceRel = listItemServiceRelation.FirstOrDefault();
                            if (itemServiceRel != null && itemServiceRel.Id == childItemServiceRelation.Id)
                            {
                                childItemServiceRelation.Status = RemoveAndGetEntityStatusJson(listItemServiceRelation.FirstOrDefault().Status);
                                _itemServiceRelationRepository.Update(childItemServiceRelation);
                            }
                        }
                    }
                    else
                    {
                        // In-place reparenting: a child without a parent, or a
                        // folder/document-library pair, is moved under the new parent when
                        // ValidRelation agrees.
                        bool isRelated = true;
                        childItemService = _itemRepository.GetById(childItemServiceRelation.ServiceId);

                        if (childItemService != null)
                        {
                            var chidItemServiceWord = childItemService.Name;
                            isRelated = ValidRelation(chidItemServiceWord, childItemServiceRelation, parentItemServiceRelation, docRelation, documentSetId);
                        }

                        if (isRelated)
                        {
                            childItemServiceRelation.ParentItemServiceId = parentItemServiceRelation.Id;
                            _itemServiceRelationRepository.Update(childItemServiceRelation);
                        }
                    }
                }
                else
                {
                    // Not-first path: same shape as above, but with no export-deleted restore and
                    // no folder/document-library exception for in-place moves.
                    if (childItemServiceRelation.ParentItemServiceId != null)
                    {
                        var listItemServiceRelation = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(childItemServiceRelation.ServiceId, parentItemServiceRelation.Id, childItemServiceRelation.ItemId);
                        if (listItemServiceRelation == null || listItemServiceRelation.Count() == 0)
                        {
                            bool isRelated = true;
                            var childItemService = _itemRepository.GetById(childItemServiceRelation.ServiceId);
                            var parentItemService = _itemRepository.GetById(parentItemServiceRelation.ServiceId);

                            // A Folder Management child under document library management
                            // sitecollectie is accepted only when its item's ParentId equals the
                            // item of the parent relation's own parent relation.
                            if (string.Compare(childItemService.Name, "Folder Management", true) == 0 && parentItemService.Name.ToLower() == "document library management sitecollectie")
                            {
                                isRelated = false;
                                var appItem = _itemRepository.GetById(childItemServiceRelation.ItemId);
                                // ParentItemServiceId.Value throws when the parent relation has no
                                // parent; the catch below logs it and the call returns without
                                // writing.
                                var parentAppItem = _itemServiceRelationRepository.GetById(parentItemServiceRelation.ParentItemServiceId.Value);
                                if (appItem != null && parentAppItem != null)
                                {
                                    if (appItem.ParentId.HasValue && appItem.ParentId.Value == parentAppItem.ItemId) isRelated = true;
                                }

                            }
                            else if ((serviceNames.Contains(childItemService.Name.ToLower()) && parentItemService.Name.ToLower() == "site management")
                                || (serviceNames.Contains(parentItemService.Name.ToLower()) && childItemService.Name.ToLower() == "site management")
                                || (parentItemService.Name.ToLower() == "sitecollection management" && childItemService.Name.ToLower() == "site management")
                                || (childItemService.Name.ToLower() == "sitecollection management" && parentItemService.Name.ToLower() == "site management")
                                )
                            {
                                var itemRelation = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(childItemServiceRelation.ItemId, parentItemServiceRelation.ItemId).FirstOrDefault();
                                if (itemRelation == null)
                                {
                                    isRelated = false;
                                }
                            }

                            var childItemService2 = _itemRepository.GetById(childItemServiceRelation.ItemId);
                            var isItemDeleted = this.GetDtoListObject<StatusDto>(childItemService2.Status).Any(w => w.Status.Equals((int)EntityStatus.DirectDeleted));
                            if (isRelated && isItemDeleted)
                                isRelated = false;

                            if (isRelated)
                            {
                                ItemServiceRelation dataItemServiceRelation = new ItemServiceRelation()
                                {
                                    ItemId = childItemServiceRelation.ItemId,
                                    ServiceId = childItemServiceRelation.ServiceId,
                                    ParentItemServiceId = parentItemServiceRelation.Id,
                                    Status = GetEntityStatusJson(EntityStatus.Created)
                                };
                                dataItemServiceRelation = _itemServiceRelationRepository.Add(dataItemServiceRelation);

                                foreach (var childChildItemServiceRelation in _itemServiceRelationRepository.GetItemServiceRelationsByParentItemServiceId(childItemServiceRelation.Id))
                                {
                                    isRelated = true;
                                    childItemService = _itemRepository.GetById(childChildItemServiceRelation.ServiceId);
                                    if (childItemService != null)
                                    {
                                        var chidItemServiceWord = childItemService.Name;
                                        isRelated = ValidRelation(chidItemServiceWord, childChildItemServiceRelation, childItemServiceRelation, docRelation, documentSetId);
                                    }
                                    if (isRelated)
                                    {
                                        CreateItemServiceRelations(dataItemServiceRelation, childChildItemServiceRelation, isFirstRelation, docRelation, documentSetId);
                                    }
                                }
                            }
                        }
                        else if (listItemServiceRelation.Count() == 1)
                        {
                            var itemServiceRel = listItemServiceRelation.FirstOrDefault();
                            if (itemServiceRel != null && itemServiceRel.Id == childItemServiceRelation.Id)
                            {
                                childItemServiceRelation.Status = RemoveAndGetEntityStatusJson(listItemServiceRelation.FirstOrDefault().Status);
                                _itemServiceRelationRepository.Update(childItemServiceRelation);
                            }
                        }
                    }
                    else
                    {
                        // A child without a parent is reparented in place once ValidRelation
                        // accepts it.
                        bool isRelated = true;
                        var childItemService = _itemRepository.GetById(childItemServiceRelation.ServiceId);
                        if (childItemService != null)
                        {
                            var chidItemServiceWord = childItemService.Name;
                            isRelated = ValidRelation(chidItemServiceWord, childItemServiceRelation, parentItemServiceRelation, docRelation, documentSetId);
                        }

                        if (isRelated)
                        {
                            childItemServiceRelation.ParentItemServiceId = parentItemServiceRelation.Id;
                            _itemServiceRelationRepository.Update(childItemServiceRelation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            // Returns the flag as it stands, including after a logged exception, so the caller's
            // threading continues.
            return isFirstRelation;
        }
        /// <summary>
        /// Decides whether the relation cItemServiceRelation may hang under
        /// childItemServiceRelation, which acts as the parent here; serviceName is the service name
        /// of cItemServiceRelation. The first three rules are exclusive, but the site rule at the
        /// end is checked separately and can overturn their result.
        /// </summary>
        private bool ValidRelation(string serviceName, ItemServiceRelation cItemServiceRelation, ItemServiceRelation childItemServiceRelation, bool docRelation, int documentSetId)
        {
            bool isRelated = true;
            string parenetItemServiceWord = string.Empty;
            // The parent side's service name; it stays empty when the service item is not found,
            // which disables the parent-name rules.
            var parenetItemServiceWordRes = _itemRepository.GetById(childItemServiceRelation.ServiceId);
            if (parenetItemServiceWordRes != null)
            {
                parenetItemServiceWord = parenetItemServiceWordRes.Name;
            }
            // Column-management services stay within one item: the two relations must belong to
            // the same item.
            if (serviceName.ToLower() == "contenttype column management" && cItemServiceRelation.ItemId != childItemServiceRelation.ItemId)
            {
                isRelated = false;
            }
            else if (string.Compare(serviceName, "ContentType For List", true) == 0
                                    || string.Compare(serviceName, "ContentType For Library", true) == 0
                                    || string.Compare(serviceName, "List Management", true) == 0
                                    || string.Compare(serviceName, "Document Library Management", true) == 0
                                    )
            {
                // List and library services need an item relation from the child relation's item
                // to the parent relation's item.
                var itemRelation = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(cItemServiceRelation.ItemId, childItemServiceRelation.ItemId).FirstOrDefault();
                if (itemRelation == null)
                {
                    isRelated = false;
                }
            }
            else if (string.Compare(serviceName, "Folder Management", true) == 0 && parenetItemServiceWord.ToLower() == "document library management sitecollectie")
            {
                // Folder under document library: the folder item's ParentId must equal the item of
                // the parent relation's parent relation; ParentItemServiceId.Value throws when
                // that is empty.
                isRelated = false;
                var appItem = _itemRepository.GetById(cItemServiceRelation.ItemId);
                var parentAppItem = _itemServiceRelationRepository.GetById(childItemServiceRelation.ParentItemServiceId.Value);
                if (appItem != null && parentAppItem != null)
                {
                    if (appItem.ParentId.HasValue && appItem.ParentId.Value == parentAppItem.ItemId) isRelated = true;

                }
            }
            // Site rules, applied after the checks above: a content-type or site-collection
            // service next to site management needs a direct item relation, and its result
            // replaces any earlier one.
            if ((serviceNames.Contains(serviceName.ToLower()) && parenetItemServiceWord.ToLower() == "site management")
                                || (serviceNames.Contains(parenetItemServiceWord.ToLower()) && serviceName.ToLower() == "site management")
                                || (parenetItemServiceWord.ToLower() == "sitecollection management" && serviceName.ToLower() == "site management")
                                || (serviceName.ToLower() == "sitecollection management" && parenetItemServiceWord.ToLower() == "site management"))
            {
                var itemRelation = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(cItemServiceRelation.ItemId, childItemServiceRelation.ItemId).FirstOrDefault();
                if (itemRelation == null)
                {
                    isRelated = false;
                }
                // During document expansion (docRelation true) the direct relation may be absent;
                // a relation from the site-management side's item to the content-type item passed
                // as documentSetId then accepts the link.
                if (docRelation && itemRelation == null)
                {
                    // Picks the item of the site-management side: childItemServiceRelation's item
                    // when its service is site management, otherwise cItemServiceRelation's item.
                    var itemServiceName = parenetItemServiceWord.ToLower() == "site management" ? childItemServiceRelation.ItemId : cItemServiceRelation.ItemId;
                    itemRelation = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(itemServiceName, documentSetId).FirstOrDefault();
                    if (itemRelation != null)
                    {
                        isRelated = true;
                    }
                }
            }
            return isRelated;
        }
        /// <summary>
        /// Deletes several relations given as a JSON array of RelationPostDto, each resolved to a
        /// relation id and passed to the single Delete.
        /// </summary>
        public ItemRelationCRUDResponse Delete(ItemRelationDeleteListRequest request)
        {
            ItemRelationCRUDResponse response = new ItemRelationCRUDResponse();
            try
            {
                if (!string.IsNullOrEmpty(request.RelationArray))
                {
                    var relations = JsonSerializer.Deserialize<List<RelationPostDto>>(request.RelationArray);
                    if (relations != null && relations.Any())
                    {
                        // Unlike the batch Post, this flag starts true and turns false on the
                        // first failed delete, so one failure makes the whole batch 500 with the
                        // last failure's message.
                        bool allGoodResponse = true;
                        string message = string.Empty;
                        foreach (RelationPostDto relation in relations)
                        {
                            // A from/to pair, when both ids are positive and a relation matches,
                            // overrides RelationId; otherwise RelationId is used as given.
                            int itemRelationId = relation.RelationId;

                            if (relation.FromItemId > 0 && relation.ToItemId > 0)
                            {
                                var itemRelation = _itemRelationRepository.GetItemRelationsByFromAndToItemId(relation.FromItemId, relation.ToItemId).FirstOrDefault();
                                if (itemRelation != null)
                                {
                                    itemRelationId = itemRelation.Id;
                                }
                            }
                            // Entries that end with id 0 are skipped without touching
                            // allGoodResponse.
                            if (itemRelationId > 0)
                            {
                                ItemRelationDeleteRequest itemRelationPost = new ItemRelationDeleteRequest
                                {

                                    Id = itemRelationId,
                                    OrgId = request.OrgId,
                                    TenantId = request.TenantId
                                };
                                ItemRelationCRUDResponse responseOfSingle = Delete(itemRelationPost);
                                if (responseOfSingle.StatusCode != "200")
                                {
                                    allGoodResponse = false;
                                    message = responseOfSingle.StatusMessage;
                                }
                                if (responseOfSingle.RefreshCache == true)
                                {
                                    response.RefreshCache = true;
                                }
                            }
                        }
                        if (allGoodResponse)
                        {
                            response.StatusMessage = Resource.ItemRelationDeletedSuccessMessage;
                            response.StatusCode = "200";
                        }
                        else
                        {
                            response.StatusMessage = message;
                            response.StatusCode = "500";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Soft-deletes one relation: appends a Deleted status, flags a cache refresh for
        /// task/system-role links, and detaches the related service relations.
        /// </summary>
        public ItemRelationCRUDResponse Delete(ItemRelationDeleteRequest request)
        {
            ItemRelationCRUDResponse response = new ItemRelationCRUDResponse();
            try
            {
                if (ValidateDeletRequest(request, response))
                {
                    List<ItemRelation> repoItemRelations = new List<ItemRelation>();
                    var itemRelation = _itemRelationRepository.GetItemRelationsById(request.Id).FirstOrDefault();


                    if (itemRelation != null)
                    {
                        // Check relationship status is deleted
                        var isItemDeleted = this.GetDtoListObject<StatusDto>(itemRelation.Status).Any(s => s.Status.Equals((int)EntityStatus.DirectDeleted));
                        // A relation already marked DirectDeleted skips the status, cache and
                        // service work yet still gets 200 below. The check reads DirectDeleted
                        // while the update appends Deleted.
                        if (!isItemDeleted)
                        {
                            // Update itemrelation record
                            TenantDbContext.RunInTransaction(() =>
                            {
                                // The status append and update run in one transaction; the
                                // following service cleanup is outside it.
                                itemRelation.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, itemRelation.Status);
                                _itemRelationRepository.Update(itemRelation);
                            });

                            var taskMetaItemTypeId = 0;
                            var taskMetaItemType = _metaItemTypeRepository.GetMetaItemTypeId("Task").FirstOrDefault();
                            if (taskMetaItemType != null) taskMetaItemTypeId = taskMetaItemType.Id;

                            var userMetaItemTypeId = 0;
                            var userMetaItemType = _metaItemTypeRepository.GetMetaItemTypeId("SystemRole").FirstOrDefault();
                            if (userMetaItemType != null) userMetaItemTypeId = userMetaItemType.Id;

                            // Same rule as on create: a Task/SystemRole pair in either direction
                            // asks the caller to refresh its cache. FromItem and ToItem are read
                            // from the loaded relation.
                            if (taskMetaItemTypeId > 0 && userMetaItemTypeId > 0)
                            {
                                var fromMetaItem = _metaItemRepository.GetById(itemRelation.FromItem.MetaItemId);
                                var toMetaItem = _metaItemRepository.GetById(itemRelation.ToItem.MetaItemId);
                                if (fromMetaItem.Type == taskMetaItemTypeId && toMetaItem.Type == userMetaItemTypeId)
                                {
                                    response.RefreshCache = true;
                                }
                                else if (fromMetaItem.Type == userMetaItemTypeId && toMetaItem.Type == taskMetaItemTypeId)
                                {
                                    response.RefreshCache = true;
                                }
                            }
                            DeleteServiceRelations(itemRelation.FromItemId, itemRelation.ToItemId);
                        }
                    }
                    // Any id that passed ValidateDeletRequest is reported as deleted, including
                    // one that was already deleted or whose row could not be re-read.
                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resource.ItemRelationDeletedSuccessMessage;
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Deletes by item pair, trying the given direction first and then the reverse, so the
        /// caller need not know which end the relation was stored from.
        /// </summary>
        public ItemRelationCRUDResponse Delete(ItemRelationDeleteRequestByFromTo request)
        {

            var itemRelation = _itemRelationRepository.GetItemRelationsByFromAndToItemId(request.FromItemId, request.ToItemId).FirstOrDefault();
            if (itemRelation == null)
            {
                itemRelation = _itemRelationRepository.GetItemRelationsByFromAndToItemId(request.ToItemId, request.FromItemId).FirstOrDefault();
            }
            if (itemRelation != null)
            {
                ItemRelationDeleteRequest itemRelationDelete = new ItemRelationDeleteRequest
                {
                    Culture = request.Culture,
                    Id = itemRelation.Id,
                    OrgId = request.OrgId,
                    TenantId = request.TenantId
                };
                ItemRelationCRUDResponse response = Delete(itemRelationDelete);
                // Favorite-task removals replace the message but keep the status code from Delete.
                if (request.IsFavoriteTaskRelation)
                {
                    response.StatusMessage = Resource.FavoriteTaskRemoved;
                }
                return response;
            }
            else
            {
                // No relation in either direction gives 400 with the record not found message.
                return new ItemRelationCRUDResponse { StatusMessage = string.Format(Resource.RecordNotFound, CommonActions.SystemMetaItems.ItemRelation), StatusCode = "400" };
            }
        }

        /// <summary>
        /// Reverses CreatServiceRelations for two items: where one item's relation is linked under
        /// the other's and their services are parent and child, the child relation is detached or
        /// marked deleted, and content-type links to child documents are removed too.
        /// </summary>
        private void DeleteServiceRelations(int fromItemId, int toItemId)
        {
            IEnumerable<ItemServiceRelation> fromItemServices = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(fromItemId);
            IEnumerable<ItemServiceRelation> toItemServices = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(toItemId);
            if (fromItemServices.Any() && toItemServices.Any())
            {
                bool isFirstRelation = true;
                foreach (var fromItemServiceRelation in fromItemServices)
                {
                    var fromParentItem = _itemRepository.GetById(fromItemServiceRelation.ServiceId);
                    foreach (var toItemServiceRelation in toItemServices)
                    {
                        bool isProcessed = false;
                        var toParentItem = _itemRepository.GetById(toItemServiceRelation.ServiceId);
                        // Both the service hierarchy and the stored link must agree: the to
                        // service's parent is the from service and the to relation's
                        // ParentItemServiceId is the from relation.
                        if (toParentItem.ParentId.HasValue && toParentItem.ParentId.Value == fromParentItem.Id &&
                            toItemServiceRelation.ParentItemServiceId.HasValue && toItemServiceRelation.ParentItemServiceId.Value == fromItemServiceRelation.Id)
                        {
                            // Only the first deletion gets first-relation handling, which for a
                            // non-exported row means just clearing its parent link.
                            this.DeleteItemServiceRelations(toItemServiceRelation, isFirstRelation);
                            isFirstRelation = false;
                            isProcessed = true;
                        }
                        else if (fromParentItem.ParentId.HasValue && fromParentItem.ParentId.Value == toParentItem.Id &&
                                 fromItemServiceRelation.ParentItemServiceId.HasValue && fromItemServiceRelation.ParentItemServiceId.Value == toItemServiceRelation.Id)
                        {
                            this.DeleteItemServiceRelations(fromItemServiceRelation, isFirstRelation);
                            isFirstRelation = false;
                            isProcessed = true;
                        }
                        // After a deletion, a content-type service on either side triggers removal
                        // of the links made for that content type's documents.
                        if (isProcessed)
                        {
                            if (string.Compare(fromParentItem.Name.ToLower(), "contenttype management", true) == 0
                                        || string.Compare(fromParentItem.Name.ToLower(), "contenttype management sitecollectie", true) == 0)
                            {
                                DeleteDocumentCTRelations(toItemServiceRelation, new Item { Id = fromItemServiceRelation.ItemId }, fromParentItem);
                            }
                            else if (string.Compare(toParentItem.Name.ToLower(), "contenttype management", true) == 0
                                    || string.Compare(toParentItem.Name.ToLower(), "contenttype management sitecollectie", true) == 0)
                            {
                                DeleteDocumentCTRelations(fromItemServiceRelation, new Item { Id = toItemServiceRelation.ItemId }, toParentItem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes, for every descendant item of parentCT, the relations of serviceItem's service
        /// that hang under parentItemServiceRelation. Unlike creation, which stops at documents and
        /// folders, the recursion follows child items to any depth; errors are logged and end the
        /// walk.
        /// </summary>
        private void DeleteDocumentCTRelations(ItemServiceRelation parentItemServiceRelation, Item parentCT, Item serviceItem)
        {
            try
            {
                var documents = _itemRepository.GetChildItems(parentCT.Id);
                foreach (var document in documents)
                {
                    var repoItemServiceRelationsToBeDelete = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(serviceItem.Id, parentItemServiceRelation.Id, document.Id).ToList();
                    if (repoItemServiceRelationsToBeDelete != null && repoItemServiceRelationsToBeDelete.Count > 0)
                    {
                        foreach (var repoItemServiceRelation in repoItemServiceRelationsToBeDelete)
                        {
                            // Each match is deleted with isFirstRelation true, so a non-exported
                            // row is only detached while an exported one is marked deleted
                            // together with its sub-relations.
                            this.DeleteItemServiceRelations(repoItemServiceRelation, true);
                        }
                    }
                    DeleteDocumentCTRelations(parentItemServiceRelation, new Item { Id = document.Id }, serviceItem);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Detaches or soft-deletes a service relation. The first relation, when not exported, is
        /// simply unlinked from its parent and kept; otherwise the row gets a Deleted status and
        /// its sub-relations are deleted recursively.
        /// </summary>
        private void DeleteItemServiceRelations(ItemServiceRelation childItemServiceRelation, bool isFirstRelation)
        {

            if (isFirstRelation && !childItemServiceRelation.IsExported)
            {
                childItemServiceRelation.ParentItemServiceId = null;
                _itemServiceRelationRepository.Update(childItemServiceRelation);
                return;
            }
            var childItemService = _itemRepository.GetById(childItemServiceRelation.ServiceId);
            childItemServiceRelation.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, childItemServiceRelation.Status);
            _itemServiceRelationRepository.Update(childItemServiceRelation);
            // Sub-relations under a document library management sitecollectie service are left
            // alone; for every other service the deletion cascades down with isFirstRelation
            // false.
            if (!childItemService.Name.ToLower().Equals("document library management sitecollectie"))
            {
                foreach (var childChildItemServiceRelation in _itemServiceRelationRepository.GetItemServiceRelationsByParentItemServiceId(childItemServiceRelation.Id))
                {
                    DeleteItemServiceRelations(childChildItemServiceRelation, false);
                }
            }
        }

        /// <summary>
        /// Lists every relation from non-deleted items of FromMetaItemId to items of ToMetaItemId,
        /// mapped without culture.
        /// </summary>
        public ItemRelationListResponse Get(ItemRelationListByMetaItemsRequest request)
        {
            ItemRelationListResponse response = new ItemRelationListResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    // source ItemId lists
                    IList<int> itemIds = GetItemIdsByMetaItem(request.FromMetaItemId);

                    // Target MetaItem
                    var toMetaItemIds = new List<int>();
                    toMetaItemIds.Add(request.ToMetaItemId);

                    var repoItemRelations = new List<ItemRelation>();
                    GetItemRelations(itemIds, toMetaItemIds, repoItemRelations);
                    response.StatusCode = "200";
                    response.ItemRelations = MapItemRelations(repoItemRelations);
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Builds every repository over TenantDbContext; with a null context it returns false
        /// before any field is set, and the constructor ignores the result.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
            {
                return false;
            }
            _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _itemWordRepository = new ItemWordRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _metaItemRelationRepository = new MetaItemRelationRepository(TenantDbContext);
            _metaItemRelationPropertyRepository = new MetaItemRelationPropertyRepository(TenantDbContext);
            _itemMetaItemRelationPropertyRepository = new ItemMetaitemRelationPropertyRepository(TenantDbContext);
            _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
            _itemRelationPropertyRepository = new ItemRelationPropertyRepository(TenantDbContext);
            _irPropertyWordRepository = new ItemRelationPropertyWordRepository(TenantDbContext);
            _itemMetaitemRelationPropertyWordRepository = new ItemMetaitemRelationPropertyWordRepository(TenantDbContext);
            _metaItemTypeRepository = new MetaItemTypeRepository(TenantDbContext);
            _cultureDataRepository = new CultureDataRepository(TenantDbContext);
            _itemServiceRelationRepository = new ItemServiceRelationRepository(TenantDbContext);
            _appExportLogRepository = new AppExportLogRepository(TenantDbContext);
            return true;
        }
        /// <summary>
        /// Turns relation rows into DTOs with item names, meta item names and culture labels. Word
        /// texts are fetched in one pass up front; label lookups happen per relation. Any exception
        /// ends the mapping and returns the DTOs built so far.
        /// </summary>
        private IList<ItemRelationDto> MapItemRelations(IList<ItemRelation> repoItemRelations, string Culture = "", bool includeEnglishLabel = false)
        {
            IList<ItemRelationDto> itemRelations = new List<ItemRelationDto>();
            try
            {
                // An empty input returns an empty list without any word query.
                if (repoItemRelations.Count == 0)
                {
                    return itemRelations;
                }
                var repoWordIds = new List<int>();
                var repoWordIds1 = new List<int>();
                var words = new List<Word>();
                foreach (var repoItemRelation in repoItemRelations)
                {
                    // Collects the word ids of every word attached to both items plus both meta
                    // item word ids; duplicates are kept and simply fetched again.
                    foreach (var name in repoItemRelation.FromItem.Words)
                    {
                        if (name != null) repoWordIds.Add(name.WordId);
                    }
                    if (repoItemRelation.FromItem.MetaItemWordId > 0) repoWordIds.Add(repoItemRelation.FromItem.MetaItemWordId);
                    foreach (var name in repoItemRelation.ToItem.Words)
                    {
                        if (name != null) repoWordIds.Add(name.WordId);
                    }
                    if (repoItemRelation.ToItem.MetaItemWordId > 0) repoWordIds.Add(repoItemRelation.ToItem.MetaItemWordId);
                }
                // Ids are sent in chunks of 999. For example, 2,500 ids lead to three queries of
                // 999, 999 and 502 ids.
                var size = 999;
                for (int i = 0; i < repoWordIds.Count; i = i + size)
                {
                    repoWordIds1 = repoWordIds.Skip(i).Take(size).ToList();
                    var allWords = _wordRepository.GetAllWords(repoWordIds1);
                    words.AddRange(allWords);
                }
                foreach (var repoItemRelation in repoItemRelations)
                {
                    var fromNameWord = repoItemRelation.FromItem.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                    // Reading .Value on FirstOrDefault throws when the name word was not among the
                    // fetched words; the catch then returns only the DTOs completed before this
                    // relation.
                    var fromNmae = fromNameWord != null ? words.FirstOrDefault(obj => obj.Id == fromNameWord.WordId).Value : string.Empty;
                    var fromMetaItemName = words.FirstOrDefault(obj => obj.Id == repoItemRelation.FromItem.MetaItemWordId)?.Value ?? string.Empty;

                    var toNameWord = repoItemRelation.ToItem.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                    var toName = toNameWord != null ? words.FirstOrDefault(obj => obj.Id == toNameWord.WordId).Value : string.Empty;
                    var toMetaItemName = words.FirstOrDefault(obj => obj.Id == repoItemRelation.ToItem.MetaItemWordId)?.Value ?? string.Empty;

                    // A target item without an admin name word gets an empty label. An empty
                    // Culture means "en-Us".
                    var label = toNameWord != null ? (_cultureDataRepository.GetCultureDataByWordId(toNameWord.WordId, string.IsNullOrEmpty(Culture) ? "en-Us" : Culture).Label ?? string.Empty) : string.Empty;

                    // LabelEnglish equals Label unless an English label is requested for a
                    // non-empty, non-en-us culture, in which case the en-Us culture data is read
                    // separately.
                    var labelEnglish = label;
                    if (toNameWord != null && includeEnglishLabel && !string.IsNullOrEmpty(Culture) && Culture.ToLower() != "en-us")
                    {
                        labelEnglish = _cultureDataRepository.GetCultureDataByWordId(toNameWord.WordId, "en-Us").Label ?? string.Empty;
                    }
                    // IsValidated is true when any entry of the status JSON carries the Validated
                    // status.
                    bool isValidated = this.GetDtoListObject<StatusDto>(repoItemRelation.Status).Any(s => s.Status.Equals((int)EntityStatus.Validated));

                    ItemRelationDto itemRelationDto = new ItemRelationDto
                    {
                        Id = repoItemRelation.Id,
                        FromItemId = repoItemRelation.FromItemId,
                        FromMetaItemId = repoItemRelation.FromItem.MetaItemId,
                        ToItemId = repoItemRelation.ToItemId,
                        ToMetaItemId = repoItemRelation.ToItem.MetaItemId,
                        IsPrimary = repoItemRelation.IsPrimary,
                        FromItemName = fromNmae,
                        ToItemName = toName,
                        FromMetaItemName = fromMetaItemName,
                        ToMetaItemName = toMetaItemName,
                        Status = this.GetDtoListObject<StatusDto>(repoItemRelation.Status),
                        DomainRelationship = string.Empty,
                        Label = label,
                        LabelEnglish = labelEnglish,
                        IsValidated = isValidated
                    };
                    itemRelations.Add(itemRelationDto);
                }
                return itemRelations;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return itemRelations;
            }
        }

        /// <summary>
        /// Resolves a cloned meta item to the one it was cloned from. For example, meta item 40
        /// with ClonedMetaItemId 12 resolves to 12, while a null or 0 value keeps 40.
        /// </summary>
        private int VerifyAndGetMetaItemId(int metaItemId)
        {
            var metaItem = _metaItemRepository.GetById(metaItemId);
            if (metaItem.ClonedMetaItemId.HasValue && metaItem.ClonedMetaItemId > 0)
            {
                return metaItem.ClonedMetaItemId.Value;
            }
            return metaItemId;
        }
        /// <summary>
        /// Returns the text of the item's first non-deleted Name word; an item without one makes
        /// the read throw.
        /// </summary>
        private string GetItemName(int ItemId)
        {
            ItemWord itemWord = _itemWordRepository.GetWordByItemAndPurposeFilterDeleted(ItemId, (int)WordPurpose.Name).FirstOrDefault();
            int wordId = itemWord.WordId;
            var word = _wordRepository.GetById(wordId);
            return word.Value;
        }
        /// <summary>
        /// Builds, but does not save, a relation row for two items; it returns null when either id
        /// is not positive or when the two meta items, after clone resolution, have no meta-item
        /// relation.
        /// </summary>
        private ItemRelation PrepareItemRelationEntity(int FromItemId, int ToItemId, int fromMetaItemid, int toMetaItemid, bool isPrimary)
        {
            int metaitemRelationId = 0;
            // Clone resolution here goes through the repository, while ValidateRequest uses
            // VerifyAndGetMetaItemId; both sides of a create therefore resolve clones before the
            // meta-item relation lookup.
            int metaItemId = _metaItemRepository.GetActualMetaItemIdFromCloneMetaItemId(fromMetaItemid);
            int toMetaItemId = _metaItemRepository.GetActualMetaItemIdFromCloneMetaItemId(toMetaItemid);
            MetaItemRelation repPoMetaItemRelation = _metaItemRelationRepository.GetMetaItemRelationsByMetaItemIds(metaItemId, toMetaItemId).FirstOrDefault();
            if (repPoMetaItemRelation != null)
            {
                metaitemRelationId = repPoMetaItemRelation.Id;
            }
            if (FromItemId > 0 && ToItemId > 0 && metaitemRelationId > 0)
            {
                ItemRelation repoItemRelation = new ItemRelation
                {
                    FromItemId = FromItemId,
                    ToItemId = ToItemId,
                    MetaItemRelationId = metaitemRelationId,
                    IsPrimary = isPrimary,
                    Status = GetEntityStatusJson(EntityStatus.Created),
                };
                return repoItemRelation;
            }
            return null;
        }
        /// <summary>
        /// Appends the relations from the given items to the given meta items onto the caller's
        /// list rather than returning a new one.
        /// </summary>
        private void GetItemRelations(IList<int> fromItemIds, IList<int> toMetaItemIds, List<ItemRelation> repoItemRelations)
        {
            var queriedItemRelations = _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(fromItemIds, toMetaItemIds).ToList();
            if (queriedItemRelations.Count > 0)
            {
                repoItemRelations.AddRange(queriedItemRelations);
            }
        }
        /// <summary>
        /// Appends every relation the repository returns for the item, filtered according to
        /// isValidate.
        /// </summary>
        private void GetItemRelations(int itemId, List<ItemRelation> repoItemRelations, bool isValidate = false)
        {
            var queriedItemRelations = _itemRelationRepository.GetItemRelationsByItemId(itemId, isValidate).ToList();
            if (queriedItemRelations.Count > 0)
            {
                repoItemRelations.AddRange(queriedItemRelations);
            }
        }
        /// <summary>
        /// Appends the relations matching an exact from/to item pair.
        /// </summary>
        private void GetItemRelations(int fromItemId, int toItemId, List<ItemRelation> repoItemRelations)
        {
            var queriedItemRelations = _itemRelationRepository.GetItemRelationsByFromAndToItemId(fromItemId, toItemId).ToList();
            if (queriedItemRelations.Count > 0)
            {
                repoItemRelations.AddRange(queriedItemRelations);
            }
        }

        /// <summary>
        /// Ids of the non-deleted items of one meta item; used as a list of from items and as an
        /// emptiness check.
        /// </summary>
        private IList<int> GetItemIdsByMetaItem(int metaItemId)
        {
            return _itemRepository.GetNonDeletedItemsByMetaItem(metaItemId).Select(s => s.Id).ToList();
        }
        /// <summary>
        /// Requires a positive id that exists in the relation table. On failure only StatusMessage
        /// is set; StatusCode keeps its initial value, and Delete returns the response that way.
        /// </summary>
        private bool ValidateDeletRequest(ItemRelationDeleteRequest request, ItemRelationCRUDResponse response)
        {
            if (request.Id > 0)
            {
                IFieldPredicate idPredicate = Predicates.Field<ItemRelation>(m => m.Id, Operator.Eq, request.Id);
                if (!_itemRelationRepository.Exists(idPredicate))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, "Item Relation");
                    return false;
                }
            }
            else
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Item Relation");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Requires both meta items to exist and a meta-item relation from FromMetaItemId to
        /// ToMetaItemId. StatusCode is set to 400 up front so every failure path carries it.
        /// </summary>
        private bool ValidateRequest(ItemRelationListByMetaItemsRequest request, ItemRelationListResponse response)
        {
            response.StatusCode = "400";
            // Rejects only when both ids are non-positive; a single bad id is left to the Exists
            // checks that follow.
            if (request.FromMetaItemId <= 0 && request.ToMetaItemId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            IFieldPredicate fMIIDPredicate = Predicates.Field<MetaItem>(m => m.Id, Operator.Eq, request.FromMetaItemId);
            if (!_metaItemRepository.Exists(fMIIDPredicate))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "MetaItem");
                return false;
            }
            IFieldPredicate tMIIDPredicate = Predicates.Field<MetaItem>(m => m.Id, Operator.Eq, request.ToMetaItemId);
            if (!_metaItemRepository.Exists(tMIIDPredicate))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "MetaItem");
                return false;
            }
            var metaItemRelation = _metaItemRelationRepository.GetMetaItemRelationsByFromAndToMetaItemId(request.FromMetaItemId, request.ToMetaItemId).FirstOrDefault();
            if (metaItemRelation == null)
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Meta Item Relation");
                return false;
            }
            // Resetting StatusCode to null on success lets the caller set the final code itself.
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// Checks the list request: ItemId must exist, and either ToMetaItemId must exist or every
        /// id in MetaItemIds must exist.
        /// </summary>
        private bool ValidateRequest(ItemRelationListRequest request, ItemRelationListResponse response)
        {
            response.StatusCode = "400";
            // Rejects only when all three inputs are empty; ItemId is still checked for existence
            // on the next step, so it is required in practice.
            if (request.ItemId <= 0 && request.ToMetaItemId <= 0 && string.IsNullOrEmpty(request.MetaItemIds))
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            IFieldPredicate itemIdPredicate = Predicates.Field<Item>(m => m.Id, Operator.Eq, request.ItemId);
            if (!_itemRepository.Exists(itemIdPredicate))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, CommonActions.SystemMetaItems.Item);
                return false;
            }
            if (request.ToMetaItemId > 0)
            {
                IFieldPredicate idPredicate = Predicates.Field<MetaItem>(m => m.Id, Operator.Eq, request.ToMetaItemId);
                if (!_metaItemRepository.Exists(idPredicate))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, "MetaItem");
                    return false;
                }
            }
            else
            {
                // With ToMetaItemId not positive, the CSV is parsed here; a null MetaItemIds
                // throws on Split, and a non-numeric token throws in Convert.ToInt32, both ending
                // in the calling Get's 500 branch.
                var metaItemIds = request.MetaItemIds.Split(',').Select(x => Convert.ToInt32(x)).ToList().Distinct().ToList();
                if (metaItemIds.Count == 0)
                {
                    response.StatusMessage = Resource.InvalidRequestMessage;
                    return false;
                }
                foreach (int metaItemId in metaItemIds)
                {
                    IFieldPredicate miPredicate = Predicates.Field<MetaItem>(m => m.Id, Operator.Eq, metaItemId);
                    if (!_metaItemRepository.Exists(miPredicate))
                    {
                        response.StatusMessage = string.Format(Resource.RecordNotFound, "MetaItem");
                        return false;
                    }
                }
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Accepts only a positive Id of an existing item; 400 on failure, null StatusCode on
        /// success.
        /// </summary>
        private bool ValidateRequest(ItemRelationListByItemIdRequest request, ItemRelationListResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            if (request.Id > 0)
            {
                IFieldPredicate itemIdPredicate = Predicates.Field<Item>(m => m.Id, Operator.Eq, request.Id);
                if (!_itemRepository.Exists(itemIdPredicate))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, CommonActions.SystemMetaItems.Item);
                    return false;
                }
            }
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// Checks a create request: both items must exist, their meta items (after clone
        /// resolution) need a meta-item relation, which may be created here on request, and the
        /// pair must not already be related.
        /// </summary>
        private bool ValidateRequest(ItemRelationPostRequest request, ItemRelationCRUDResponse response)
        {
            response.StatusCode = "400";
            // Rejects only when both ids are non-positive; a single non-positive id goes on to the
            // Exists checks.
            if (request.FromItemId <= 0 && request.ToItemId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            IFieldPredicate fIPPredicate = Predicates.Field<Item>(m => m.Id, Operator.Eq, request.FromItemId);
            IFieldPredicate tIPPredicate = Predicates.Field<Item>(m => m.Id, Operator.Eq, request.ToItemId);
            if (!_itemRepository.Exists(fIPPredicate) || !_itemRepository.Exists(tIPPredicate))
            {
                // Checklist callers get a checklist-specific message; others get a "StartPoint"
                // item-not-found message.
                if (request.RelationFromItemChecklist)
                {
                    response.StatusMessage = Resource.IncorrectInputForItemCheckList;
                }
                else
                {
                    response.StatusMessage = "StartPoint " + string.Format(Resource.RecordNotFound, CommonActions.SystemMetaItems.Item);
                }
                return false;
            }
            int fROMMetaItemId = 0;
            int tOMetaItemId = 0;
            int metaItemRelationId = 0;
            // Each item is read twice, once for the null test and once for MetaItemId; a missing
            // item gives meta item 0.
            fROMMetaItemId = _itemRepository.GetById(request.FromItemId) != null ? _itemRepository.GetById(request.FromItemId).MetaItemId : 0;
            tOMetaItemId = _itemRepository.GetById(request.ToItemId) != null ? _itemRepository.GetById(request.ToItemId).MetaItemId : default(int);
            // Meta item ids are resolved to the meta item they were cloned from before looking up
            // the relation.
            fROMMetaItemId = VerifyAndGetMetaItemId(fROMMetaItemId);
            tOMetaItemId = VerifyAndGetMetaItemId(tOMetaItemId);
            MetaItemRelation repPoMetaItemRelation = _metaItemRelationRepository.GetMetaItemRelationsByMetaItemIds(fROMMetaItemId, tOMetaItemId).FirstOrDefault();
            if (repPoMetaItemRelation != null)
            {
                metaItemRelationId = repPoMetaItemRelation.Id;
            }
            // With CreateMetaItemRelation set, a missing meta-item relation is inserted here. This
            // happens before the duplicate check below, so a request refused as a duplicate still
            // leaves the new meta-item relation in place.
            if (metaItemRelationId <= 0 && request.CreateMetaItemRelation)
            {
                repPoMetaItemRelation = new MetaItemRelation
                {
                    FromMetaItemId = fROMMetaItemId,
                    ToMetaItemId = tOMetaItemId,
                    IsPrimary = true,
                    Status = GetEntityStatusJson(EntityStatus.Created)
                };
                repPoMetaItemRelation = _metaItemRelationRepository.Add(repPoMetaItemRelation);
                metaItemRelationId = repPoMetaItemRelation.Id;
            }
            // Without a meta-item relation the items cannot be related; the message again depends
            // on RelationFromItemChecklist.
            if (metaItemRelationId <= 0)
            {
                if (request.RelationFromItemChecklist)
                {
                    response.StatusMessage = Resource.IncorrectInputForItemCheckList;
                }
                else
                {
                    response.StatusMessage = Resource.MIRelationDoesNotExist;
                }
                return false;
            }
            // A pair that already has a relation is refused, with a favorite-specific message for
            // favorite-task requests.
            if (IsRelationExists(request.FromItemId, request.ToItemId))
            {
                response.StatusMessage = request.IsFavoriteTaskRelation ? "Task already added to favorite." : Resource.RelationAlreadyExists;
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// True when the repository returns any relation for the two item ids.
        /// </summary>
        private bool IsRelationExists(int fromItemId, int toItemId)
        {
            var itemRelation = _itemRelationRepository.GetItemRelationsByItemIds(fromItemId, toItemId).FirstOrDefault();
            if (itemRelation != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True when a relation with this id is found.
        /// </summary>
        public bool IsItemRelationExists(int itemRelationId)
        {
            var itemRelation = _itemRelationRepository.GetItemRelationsById(itemRelationId).FirstOrDefault();
            if (itemRelation != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Creates one property row per property template of the relation's meta-item relation, all
        /// in a single transaction; no templates means no write.
        /// </summary>
        private void CreateRelationProperties(ItemRelation repoItemRelation)
        {
            List<MetaItemRelationProperty> repPoMetaItemRelationProperties = _metaItemRelationPropertyRepository.GetMetaItemRelationProperty(repoItemRelation.MetaItemRelationId).ToList();
            List<ItemRelationProperty> addProperties = new List<ItemRelationProperty>();
            foreach (MetaItemRelationProperty mIRP in repPoMetaItemRelationProperties)
            {
                ItemRelationProperty repoItemRelationProperty = new ItemRelationProperty()
                {
                    ItemRelationId = repoItemRelation.Id,
                    MetaItemRelationPropertyId = mIRP.Id,
                    Status = GetEntityStatusJson(EntityStatus.Created),
                };
                addProperties.Add(repoItemRelationProperty);
            }
            if (addProperties.Count() > 0)
            {
                TenantDbContext.RunInTransaction(() => _itemRelationPropertyRepository.Add(addProperties));
            }
        }
        /// <summary>
        /// Copies property templates from the given item-metaitem relations onto a new relation,
        /// with their default values. Each property row is inserted in its own transaction, so a
        /// failure part-way leaves earlier rows in place.
        /// </summary>
        private void CreateItemMetaitemRelationProperties(List<ItemMetaitemRelation> imRelations, int itemRelationId)
        {
            foreach (var itemMetaItem in imRelations)
            {
                List<ItemMetaitemRelationProperty> itemMetaItemRelationProperties = _itemMetaItemRelationPropertyRepository.GetPropertiesByRelationId(itemMetaItem.Id).ToList();
                foreach (var itemMetaItemRelationProperty in itemMetaItemRelationProperties)
                {
                    ItemRelationProperty repoitemRelationProperty = new ItemRelationProperty()
                    {
                        ItemRelationId = itemRelationId,
                        ItemMetaItemRelationPropertyId = itemMetaItemRelationProperty.Id,
                        Status = GetEntityStatusJson(EntityStatus.Created),
                    };
                    // Add is called without using its return value; the Id read from
                    // repoitemRelationProperty below is that object's Id after the insert.
                    TenantDbContext.RunInTransaction(() => _itemRelationPropertyRepository.Add(repoitemRelationProperty));

                    // Get Default Property value from item metaitem relation property words table for both object and primitive types
                    var itemMetaItemRelationProWord = _itemMetaitemRelationPropertyWordRepository.GetWordByRelationPropertyId(itemMetaItemRelationProperty.Id, (int)WordPurpose.PropertyDefaultValue).LastOrDefault();
                    // ValueType is turned into MetaItemPropertyValueType by name and then to its
                    // int, which selects object-typed properties (stored by object item id) or
                    // primitive ones (stored by word).
                    if (GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), itemMetaItemRelationProperty.ValueType.ToString())))
                    {
                        // Object-typed default: the last default-value word's ObjectItemId is
                        // stored as is; an empty one stores nothing.
                        if (itemMetaItemRelationProWord != null && !string.IsNullOrEmpty(itemMetaItemRelationProWord.ObjectItemId))
                        {
                            AddItemRelationPropertyValueWord(itemMetaItemRelationProWord.ObjectItemId, repoitemRelationProperty.Id, WordPurpose.PropertyDefaultValue, true);
                        }
                    }
                    else
                    {
                        // Primitive default: the referenced word's text is read and stored through
                        // a new or reused word; a missing or non-positive WordId stores nothing.
                        if (itemMetaItemRelationProWord != null && itemMetaItemRelationProWord.WordId.HasValue)
                        {
                            if (itemMetaItemRelationProWord.WordId.Value > 0)
                            {
                                // GetWords with a single id makes one repository query for that
                                // id.
                                Word repoWord = GetWords(new List<int>() { itemMetaItemRelationProWord.WordId.Value }).FirstOrDefault();
                                if (repoWord != null)
                                {
                                    AddItemRelationPropertyValueWord(repoWord.Value, repoitemRelationProperty.Id, WordPurpose.PropertyDefaultValue,false);
                                }
                            }
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Object-typed values are stored with no word, carrying the object item id in
        /// ObjectItemId; other values go through AddItemRelationPropertyWord.
        /// </summary>
        private void AddItemRelationPropertyValueWord(string wordValue, int itemRelationPropertyId, WordPurpose wordPurpose, bool isObjectValueType)
        {
            if (isObjectValueType)
            {
                _irPropertyWordRepository.Add(new ItemRelationPropertyWord
                {
                    ItemRelationPropertyId = itemRelationPropertyId,
                    WordId = null,
                    ObjectItemId = wordValue,
                    WordPurpose = (int)wordPurpose,
                    Status = GetWordStatusJson(WordStatus.Created),
                });
            }
            else
                AddItemRelationPropertyWord(wordValue, itemRelationPropertyId, wordPurpose);
        }
        /// <summary>
        /// CreateUpdateWord returns the id of a word with this value under the ItemRelationProperty
        /// semantic, and that id links the new property word row.
        /// </summary>
        private void AddItemRelationPropertyWord(string wordValue, int itemRelationPropertyId, WordPurpose wordPurpose)
        {
            
            _irPropertyWordRepository.Add(new ItemRelationPropertyWord
            {
                ItemRelationPropertyId = itemRelationPropertyId,
                WordPurpose = (int)wordPurpose,
                Status = GetWordStatusJson(WordStatus.Created),
                WordId = CreateUpdateWord(wordValue, (int)SemanticWord.ItemRelationProperty, _wordRepository)
            });
        }

        /// <summary>
        /// Fetches words in batches whose ids' total digit count stays near recordCount. For
        /// example, ids 12 and 345 sum to 5 digits; the batch is sent when the last id is reached
        /// and contains both. A single id, as used by CreateItemMetaitemRelationProperties, is sent
        /// at once.
        /// </summary>
        private List<Word> GetWords(List<int> wordIds)
        {
            List<int> wordBatch = new List<int>();
            List<Word> allWords = new List<Word>();
            int sum = 0;
            int i = 0;
            for (int j = 0; j < wordIds.Count; j++)
            {
                sum += wordIds[j].ToString().Length;
                if (sum > recordCount || j == wordIds.Count - 1)
                {
                    wordBatch = wordIds.Skip(i).Take((j + 1) - i).ToList();
                    var res = _wordRepository.GetAllWords(wordBatch);
                    allWords.AddRange(res);
                    i = j;
                    sum = 0;
                }
            }
            return allWords;
        }
    }
}
