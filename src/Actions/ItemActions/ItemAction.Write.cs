/*
 * Creates, edits, soft-deletes, publishes and reads items in a tenant database. Each public method
 * returns a response object whose StatusCode string ("200", "300", "400", "404" or "500") and
 * StatusMessage carry the outcome. Every public method except UpdateJson(int, string) catches
 * exceptions, logs them and turns them into a "500" response. Post writes the item and its words
 * in one transaction. Put and CorrectExportIds update words before the item-row transaction,
 * Delete removes words and relations before it, and the SharePoint view sync runs after the
 * commit. DeleteList calls Delete once per id and can retry a parent after its children, Publish
 * uses the private UpdateJson(string) to refresh component names, and Post reads and writes the
 * shared _repoItemsWhilePost field to pick a sequence number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Interfaces;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.Actions.SharePointSyncAction;
using TestSyncLibrary.Actions.Common;

namespace TestSyncLibrary.Actions.ItemActions
{
    public partial class ItemAction : AbstractAction
    {
        /// <summary>
        /// Get Service Items by Meta Item.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ItemListResponse Get(ItemsByMetaItemTypeNameRequest request)
        {
            var response = new ItemListResponse();
            try
            {
                var repoItems = new List<Item>();
                // An empty or null Name gives "300" with RecordNotFound. A Name that matches no
                // meta items for the org leaves both Items and StatusCode unset, so the caller
                // gets whatever the response defaults to.
                if (!string.IsNullOrEmpty(request.Name))
                {
                    var repoMetaItems = _metaItemRepository.GetMetaItemsByType(request.Name, request.OrgId).ToList();
                    if (repoMetaItems != null && repoMetaItems.Count > 0)
                    {
                        // Items for all matching meta item ids are fetched in one call. The words
                        // attached to those meta items are flattened into one list and passed to
                        // MapTreeItems alongside the items, and the mapped result is ordered by
                        // Name.
                        repoItems = _itemRepository.GetItemsWithWordByMetaItems(repoMetaItems.Select(obj => obj.Id).ToList()).ToList();
                        var metaItemWords = new List<Word>();
                        metaItemWords = repoMetaItems.SelectMany(obj => obj.Words).ToList().Select(obj => obj.Word).ToList();
                        response.Items = MapTreeItems(repoItems, 1, request.Culture, null, null, null, metaItemWords).OrderBy(o => o.Name).ToList();
                        response.StatusCode = "200";
                    }
                }
                else
                {
                    response.StatusCode = "300";
                    response.StatusMessage = Resource.RecordNotFound;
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
        /// Create Item.
        /// </summary>
        /// <param name="request">Item Request Details</param>
        /// <returns></returns>
        public ItemCRUDResponse Post(ItemPostRequest request)
        {
            ItemCRUDResponse response = new ItemCRUDResponse();
            try
            {
                // When ValidateRequest fails, the response is returned as that call filled it in,
                // and no item is written.
                if (ValidateRequest(request, response))
                {
                    // An explicit Sequence wins; otherwise the new item goes after its live
                    // siblings under the same meta item and parent. Example: siblings with
                    // sequences 1, 2 and 5, plus a deleted one with 9, give 6; no siblings give 1.
                    var sequence = 1;
                    if (request.Sequence != null)
                    {
                        sequence = (int)request.Sequence;
                    }
                    else
                    {
                        if (request.ParentId != null && request.ParentId > 0)
                        {
                            // Siblings with no Sequence or with a Deleted entry in their status
                            // list are dropped, so they never raise the maximum.
                            _repoItemsWhilePost = _itemRepository.GetItemsByMetaItemAndParentItem(request.MetaItemId, (int)request.ParentId)
                                .Where(w => w.Sequence != null && !GetDtoListObject<StatusDto>(w.Status)
                                .Any(e => e.Status.Equals(Convert.ToInt32(EntityStatus.Deleted)))).ToList();
                        }
                        // Without a positive ParentId the field is not reloaded above, so this
                        // count and the maximum below read whatever list _repoItemsWhilePost
                        // already held from earlier use of this instance.
                        if (_repoItemsWhilePost.Count() > 0)
                        {
                            var maximumSequenceNumber = _repoItemsWhilePost.Max(i => i.Sequence);
                            sequence = (int)maximumSequenceNumber + 1;
                        }
                    }

                    var repoItem = new Item()
                    {
                        MetaItemId = request.MetaItemId,
                        ParentId = request.ParentId == null || request.ParentId <= 0 ? null : request.ParentId,
                        Status = GetEntityStatusJson(EntityStatus.Created),
                        ItemJSON = request.ItemJSON,
                        Sequence = sequence,
                        Name = request.Name
                    };

                    // These comparisons ignore case. A ShortName, DisplayName or Description that
                    // differs from Name only by case is overwritten with Name's exact text, e.g.
                    // Name "Alpha" with ShortName "ALPHA" stores ShortName "Alpha".
                    if (string.Compare(request.Name, request.ShortName, true) == 0)
                    {
                        request.ShortName = request.Name;
                    }
                    if (string.Compare(request.Name, request.DisplayName, true) == 0)
                    {
                        request.DisplayName = request.Name;
                    }
                    if (string.Compare(request.Name, request.Description, true) == 0)
                    {
                        request.Description = request.Name;
                    }

                    // The item and its four words commit together. Add has to run first because
                    // every AddItemWord call uses repoItem.Id, and all four words reuse the WordId
                    // of the meta item's Name word.
                    base.TenantDbContext.RunInTransaction(() =>
                    {
                        _itemRepository.Add(repoItem);
                        var metaItemWord = GetMetaItemWord(repoItem.MetaItemId, WordPurpose.Name, _metaItemWordRepository, _metaItemRepository);

                        AddItemWord(request.Name, repoItem.Id, WordPurpose.Name, repoItem.MetaItemId, metaItemWord.WordId);
                        AddItemWord(request.ShortName, repoItem.Id, WordPurpose.ShortName, repoItem.MetaItemId, metaItemWord.WordId);
                        AddItemWord(request.Description, repoItem.Id, WordPurpose.Description, repoItem.MetaItemId, metaItemWord.WordId);
                        AddItemWord(request.DisplayName, repoItem.Id, WordPurpose.DisplayName, repoItem.MetaItemId, metaItemWord.WordId);
                    });

                    // Id stays at zero or below only if Add assigned none; in that case "404" is
                    // returned and none of the follow-up steps run.
                    if (repoItem.Id > 0)
                    {
                        response.Id = repoItem.Id;
                        response.Name = repoItem.Name;
                        response.StatusCode = "200";
                        response.StatusMessage = Resource.ItemCreatedSuccessMessage;
                        // Derived properties, meta item relations and the SharePoint view sync run
                        // after the commit, so an exception here produces a "500" response even
                        // though the item already exists.
                        DeriveItemProperties(repoItem.Id, repoItem.MetaItemId);
                        CreateItemMetaitemRelations(repoItem.MetaItemId, repoItem.Id, request.ParentId);
                        SharePointSyncAction.SharePointSyncAction _sharePointSyncAction = new SharePointSyncAction.SharePointSyncAction(TenantDbContext, MongoDatabase);
                        _sharePointSyncAction.SyncViewForItem(new List<int> { repoItem.Id }, "ItemCreate");
                    }
                    else
                    {
                        response.StatusCode = "404";
                        response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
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
        /// Update Json
        /// </summary>
        /// <param name="id"></param>
        /// <param name="json"></param>
        public void UpdateJson(int id, string json)
        {
            // An unknown id is ignored without any signal. Nothing here catches exceptions, so
            // repository errors reach the caller.
            var repoItem = _itemRepository.GetById(id);
            if (repoItem != null)
            {
                base.TenantDbContext.RunInTransaction(() =>
                {
                    repoItem.ItemJSON = json;
                    _itemRepository.Update(repoItem);
                });
            }
        }

        /// <summary>
        /// Apply Same Export Ids for User
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ItemCRUDResponse CorrectExportIds(ItemCorrectExportIdsRequest request)
        {
            var response = new ItemCRUDResponse();

            try
            {
                // A validation failure is reported as "500" with InvalidRequestMessage, replacing
                // whatever ValidateRequest wrote into the response.
                if (ValidateRequest(request, response))
                {
                    // Ids with no stored item are skipped silently and do not stop the "200"
                    // result.
                    foreach (var id in request.Ids)
                    {
                        var repoItem = _itemRepository.GetById(id);
                        if (repoItem != null)
                        {
                            // With a Name, the name word is updated first, with UpdateNameWordOnly
                            // passed through, and then the item row is renamed in its own
                            // transaction. Without a Name, SetSameExportId handles the Name word
                            // instead, and the row is left as it is.
                            if (!string.IsNullOrEmpty(request.Name))
                            {
                                UpdateItemWord(request.Name, id, WordPurpose.Name, repoItem.MetaItemId, request.UpdateNameWordOnly);
                                base.TenantDbContext.RunInTransaction(() =>
                                {
                                    repoItem.Name = request.Name;
                                    _itemRepository.Update(repoItem);
                                });
                            }
                            else
                            {
                                SetSameExportId(id, WordPurpose.Name);
                            }
                        }
                    }
                    // Response.Id holds only the first requested id, or 0 when Ids is empty.
                    response.Id = request.Ids.FirstOrDefault();
                    response.StatusCode = "200";
                    response.StatusMessage = Resource.ItemUpdatedSuccessMessage;
                }
                else
                {
                    response.StatusCode = "500";
                    response.StatusMessage = Resource.InvalidRequestMessage;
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
        /// Update Item.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ItemCRUDResponse Put(ItemPutRequest request)
        {
            var response = new ItemCRUDResponse();
            try
            {
                var repoItem = _itemRepository.GetById(request.Id);
                if (repoItem != null)
                {
                    // The stored parent fills in a missing ParentId before validation, so
                    // ValidateRequest checks the parent the item will actually have.
                    request.ParentId = request.ParentId ?? repoItem.ParentId;

                    if (ValidateRequest(request, response))
                    {
                        // This is the same case-only normalisation as in Post: a value that
                        // differs from Name only by case takes Name's spelling.
                        if (string.Compare(request.Name, request.ShortName, true) == 0)
                        {
                            request.ShortName = request.Name;
                        }
                        if (string.Compare(request.Name, request.DisplayName, true) == 0)
                        {
                            request.DisplayName = request.Name;
                        }
                        if (string.Compare(request.Name, request.Description, true) == 0)
                        {
                            request.Description = request.Name;
                        }

                        // Word updates run before and outside the item-row transaction below. With
                        // UpdateNameWordOnly set, only the Name word and UpdateSpecialWord are
                        // touched.
                        UpdateItemWord(request.Name, request.Id, WordPurpose.Name, repoItem.MetaItemId, request.UpdateNameWordOnly);
                        UpdateSpecialWord(request.Name);
                        if (!request.UpdateNameWordOnly)
                        {
                            UpdateItemWord(request.ShortName, request.Id, WordPurpose.ShortName, repoItem.MetaItemId);
                            UpdateItemWord(request.Description, request.Id, WordPurpose.Description, repoItem.MetaItemId);
                            UpdateItemWord(request.DisplayName, request.Id, WordPurpose.DisplayName, repoItem.MetaItemId);
                        }

                        base.TenantDbContext.RunInTransaction(() =>
                        {
                            repoItem.Name = request.Name; 
                            // After the default applied above, ParentId is null only when the
                            // stored parent is null too. A differing value of zero or below clears
                            // the parent, e.g. stored 7 and requested 0 stores null.
                            if (request.ParentId != null && repoItem.ParentId != request.ParentId)
                            {
                                repoItem.ParentId = request.ParentId == null || request.ParentId <= 0 ? null : request.ParentId;
                            }

                            // A MetaItemId of zero or below keeps the stored meta item.
                            if (request.MetaItemId > 0 && repoItem.MetaItemId != request.MetaItemId)
                            {
                                repoItem.MetaItemId = request.MetaItemId;
                            }

                            _itemRepository.Update(repoItem);
                        });

                        response.Id = request.Id;
                        response.StatusCode = "200";
                        response.StatusMessage = Resource.ItemUpdatedSuccessMessage;
                        // The SharePoint sync runs after the commit, so an error there turns an
                        // already saved update into a "500" response.
                        SharePointSyncAction.SharePointSyncAction _sharePointSyncAction = new SharePointSyncAction.SharePointSyncAction(TenantDbContext, MongoDatabase);
                        _sharePointSyncAction.SyncViewForItem(new List<int> { request.Id }, "ItemUpdate");
                    }
                }
                else
                {
                    // An unknown Id is reported as "500" with InvalidRequestMessage rather than as
                    // not found.
                    response.StatusCode = "500";
                    response.StatusMessage = Resource.InvalidRequestMessage;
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
        /// Delete Items.
        /// </summary>
        /// <param name="request">Delete by Service Items by Ids</param>
        /// <returns>Returns delete response(s)</returns>
        public ItemDeleteListResponse DeleteList(ItemDeleteListRequest request)
        {
            var response = new ItemDeleteListResponse();

            List<int> deletedItemIds = new List<int> ();
            try
            {
                ItemCRUDResponse itemDeleteResponse = null;
                int arrayLength = 0;

                // A null or empty IdArray deletes nothing; the response comes back with zero
                // counts and an empty DeletedItemIds list.
                if (!string.IsNullOrEmpty(request.IdArray))
                {
                    // Each entry is parsed with Convert.ToInt32 only when it is dequeued. A
                    // non-numeric entry throws, and the catch returns "500": deletions already
                    // done stay done, and DeletedItemIds is not set on the response.
                    string[] splitIds = request.IdArray.Split(",");
                    arrayLength = splitIds.Count();
                    // The queue lets a parent that still has children be retried after children
                    // listed later in the same request. Example: for "5,6" where 6 is a child of
                    // 5, 5 fails with ItemHasChildItems while 6 is still queued, so 5 goes to the
                    // back; 6 is deleted, then 5 is tried again.
                    var idQueue = new Queue<string>(splitIds);

                    while (idQueue.Count > 0)
                    {
                        string id = idQueue.Dequeue();
                        itemDeleteResponse = Delete(new ItemDeleteRequest { Id = Convert.ToInt32(id), TenantId = request.TenantId });

                        if (itemDeleteResponse.StatusCode == "200")
                        {
                            deletedItemIds.Add(itemDeleteResponse.Id);
                            response.StatusCode = "200";
                            response.SuccessCount++;
                        }
                        else if (itemDeleteResponse.StatusCode == "300" && itemDeleteResponse.StatusMessage == Resource.ItemHasChildItems)
                        {
                            // A child counts here unless it is both marked deleted and nameless.
                            // Children that were soft-deleted with their name kept therefore still
                            // count.
                            var childItems = _itemRepository.GetChildItems(Convert.ToInt32(id)).Where(item => !GetDtoListObject<StatusDto>(item.Status).Any(itemStatus => itemStatus.Status.Equals(Convert.ToInt32(EntityStatus.Deleted))) || !string.IsNullOrEmpty(item.Name));

                            // The parent is re-queued only when every counted child is still
                            // waiting in the queue, matched by its exact id text, and none of
                            // those children has an active word; otherwise the parent is counted
                            // as failed. A retried parent whose children have left the queue
                            // without being deleted fails on its second attempt.
                            if (childItems.All(item => (idQueue.Contains(item.Id.ToString()))) && !childItems.Any(item => (item.Words.Any(word => GetDtoListObject<StatusDto>(word.Status).Any(wordStatus => (wordStatus.Status.Equals(Convert.ToInt32(WordStatus.Active))))))))
                            {
                                idQueue.Enqueue(id);
                            }
                            else
                            {
                                response.FailedCount++;
                            }
                        }
                        else
                        {
                            response.FailedCount++;
                        }
                    }
                }
                // With more than one entry, the message reports counts. For example, three ids
                // with two deleted give ItemDeletedSuccessMessage followed by "[2]" and a
                // FailureMessage ending "[1]". StatusCode is "200" only if at least one delete
                // succeeded. With a single entry, the code and message are copied from that one
                // Delete call.
                if (arrayLength > 1)
                {
                    response.StatusMessage = string.Format("{1} [{0}]", response.SuccessCount, Resource.ItemDeletedSuccessMessage);
                    if (response.FailedCount > 0)
                    {
                        response.FailureMessage = string.Format("{1} [{0}]", response.FailedCount, Resource.ResponseWithErrorMessage);
                    }
                }
                else if (itemDeleteResponse != null)
                {
                    response.StatusMessage = itemDeleteResponse.StatusMessage;
                    response.StatusCode = itemDeleteResponse.StatusCode;
                }
                response.DeletedItemIds = deletedItemIds;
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
        /// Delete Item.
        /// </summary>
        /// <param name="request">Delete Item</param>
        /// <returns>Returns Delete Response</returns>
        public ItemCRUDResponse Delete(ItemDeleteRequest request)
        {
            ItemCRUDResponse response = new ItemCRUDResponse();
            try
            {
                // Both checks fill the response themselves when they fail, and the method then
                // returns it unchanged.
                if (ValidateBasicRequest(request.Id, response) && ValidateDeleteRequest(request.Id, response))
                {
                    var repoItem = _itemRepository.GetById(request.Id);
                    // The Name word's value is read before anything changes, because it is the
                    // user name checked below.
                    var itemWordValue = GetItemWordValue(request.Id, WordPurpose.Name);

                    // An item whose meta item is of type "SystemUser" cannot be deleted while a
                    // user with the item's name exists for the tenant, and such a match gives
                    // "400". That lookup uses a connection built from the decrypted
                    // "TenantMgmtConnection" connection string rather than TenantDbContext.
                    IEnumerable<MetaItem> metaItems = _metaItemRepository.GetMetaItemsByType("SystemUser", 0).ToList();

                    bool canItemBeDeleted = true;
                    if (metaItems.Any(obj => obj.Id == repoItem.MetaItemId))
                    {
                        string connectionString = CryptorEngine.Decrypt(System.Configuration.ConfigurationManager.ConnectionStrings["TenantMgmtConnection"].ToString(), true);
                        AspNetUserRepository _aspNetUserRepository = new AspNetUserRepository(GetDataBaseConnection(connectionString));
                        var user = _aspNetUserRepository.GetUserByNameAndTenantId(itemWordValue, request.TenantId).FirstOrDefault();
                        if (user != null)
                        {
                            response.StatusCode = "400";
                            response.StatusMessage = string.Format(Resource.UserCannotBeDeleted, "Name");
                            canItemBeDeleted = false;
                        }
                    }

                    if (canItemBeDeleted)
                    {
                        // Words, relations and the name are kept when any name word is validated and
                        // not removed. The deleted item still holds its name in that case.
                        var hideWord = _itemWordRepository.GetWordByItemAndPurpose(request.Id, (int)WordPurpose.Name);

                        bool canWordsBeRemoved = true;
                        if (hideWord.Any(i => !GetDtoListObject<StatusDto>(i.Status).Any(e => e.Status.Equals(Convert.ToInt32(WordStatus.Removed))) &&  GetDtoListObject<StatusDto>(i.Status).Any(e => e.Status.Equals(Convert.ToInt32(WordStatus.Validated)))))
                        {
                            canWordsBeRemoved = false;
                        }

                        // Deletion is soft: a Deleted entry is appended to the status list and the
                        // row itself is kept.
                        repoItem.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, repoItem.Status);

                        if (canWordsBeRemoved)
                        {
                            // Service relations and item words are removed before, and outside,
                            // the transaction that saves the item row.
                            DeleteItemServiceRelations(repoItem.Id);
                            DeleteItemWord(repoItem.Id);
                            //Set item name to null for remove unique comparison while creating same name item
                            repoItem.Name = null;
                        }
                        TenantDbContext.RunInTransaction(() =>
                        {
                            _itemRepository.Update(repoItem);                            
                        });
                        response.Id = request.Id;
                        response.StatusCode = "200";
                        response.StatusMessage = Resource.ItemDeletedSuccessMessage;
                        // The view sync runs only after the soft delete has been saved.
                        SharePointSyncAction.SharePointSyncAction _sharePointSyncAction = new SharePointSyncAction.SharePointSyncAction(TenantDbContext, MongoDatabase);
                        _sharePointSyncAction.SyncViewForItem(new List<int> { request.Id }, "ItemDelete");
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
        /// Publish Item.
        /// </summary>
        /// <param name="request">Publish Item</param>
        /// <returns>Returns Publish Response</returns>
        public ItemPublishResponse Publish(ItemPublishRequest request)
        {
            var response = new ItemPublishResponse();
            var message = "";
            try
            {
                if (ValidateBasicRequest(request.Id, response))
                {
                    var repoItem = _itemRepository.GetById(request.Id);
                    // Publish works as a toggle. An item already marked Published loses every
                    // Published entry and is reported as unpublished. Otherwise its JSON gets
                    // fresh component names and a Published entry is appended. A missing item
                    // throws inside the try and comes back as "500".
                    var status = GetDtoObject<List<StatusDto>>(repoItem.Status);
                    // status 3 means published
                    if (status.Any(s => s.Status.Equals(Convert.ToInt32(EntityStatus.Published))))
                    {
                        status = status.Where(s => s.Status != Convert.ToInt32(EntityStatus.Published)).ToList();
                        repoItem.Status = GetJsonString(status);
                        message = Resource.UnublishedMessage;
                    }
                    else
                    {
                        repoItem.ItemJSON = UpdateJson(repoItem.ItemJSON);
                        repoItem.Status = AppendAndGetEntityStatusJson(EntityStatus.Published, repoItem.Status);
                        message = Resource.PublishedMessage;
                    }
                    // Only the item row is saved. ItemStatus returns the new status JSON so the
                    // caller can see which way the toggle went.
                    TenantDbContext.RunInTransaction(() => {
                        _itemRepository.Update(repoItem);
                    });
                    response.ItemStatus = repoItem.Status;
                    response.StatusCode = "200";
                    response.StatusMessage = message;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }

        /// <summary>
        /// Replace Old component name with Updated.
        /// To Remove Static Update.
        /// </summary>
        /// <param name="json">Json for Replacing the Name</param>
        /// <returns>Returns Update Json</returns>
        private string UpdateJson(string json)
        {
            try
            {
                // Each zone's component name is replaced with the current Name of the item whose
                // id is ComponentId; zones whose item no longer exists keep their old name.
                // Example: a zone with ComponentId 12 and ComponentName "Old" ends up with the
                // name stored on item 12.
                var template = System.Text.Json.JsonSerializer.Deserialize<TemplateDataDto>(json);
                foreach (var step in template.Steps)
                {
                    foreach (var zone in step.PageLayout.Zones)
                    {
                        var repoitem = _itemRepository.GetById(zone.Component.ComponentId);
                        if (repoitem != null)
                        {
                            zone.Component.ComponentName = repoitem.Name;
                        }
                    }
                }
                return System.Text.Json.JsonSerializer.Serialize(template);
            }
            catch (Exception ex)
            {
                // Any failure, such as JSON that does not fit TemplateDataDto or a null Steps,
                // PageLayout or Zones, is logged and the input string is returned unchanged, so
                // Publish still proceeds with the old JSON.
                Logger.Error("UpdateJson" + ex.ToString());
                return json;
            }
        }

        /// <summary>
        /// Update Item Style
        /// </summary>
        /// <param name="request">Item Update Style</param>        
        public ItemCRUDResponse Put(ItemStyleRequest request)
        {
            var response = new ItemCRUDResponse();
            try
            {
                if (ValidateBasicRequest(request.Id, response))
                {
                    // The read and the write share one transaction, and only Style changes. If
                    // GetById returns null, the assignment throws and the catch returns "500".
                    TenantDbContext.RunInTransaction(() => { 
                        var repoItem = _itemRepository.GetById(request.Id);
                        repoItem.Style = request.Style;
                        _itemRepository.Update(repoItem);
                    });
                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resource.IteStyleUpdatedSuccessMessage;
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
        /// Update Item Json
        /// </summary>
        /// <param name="request">Item Update Json</param>        
        public ItemCRUDResponse Put(ItemJSONRequest request)
        {
            var response = new ItemCRUDResponse();
            try
            {
                if (ValidateBasicRequest(request.Id, response))
                {
                    // ItemJSON is replaced exactly as given, without the component-name refresh
                    // that Publish applies. The status and other columns keep their stored values.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        var repoItem = _itemRepository.GetById(request.Id);
                        repoItem.ItemJSON = request.ItemJSON;
                        _itemRepository.Update(repoItem);
                    });
                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resource.ItemUpdatedSuccessMessage;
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
    }
}
