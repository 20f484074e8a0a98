/*
 * Validates item requests before reading, creating, copying or deleting items, and builds the HTML
 * text that explains why a delete is refused. Each validator writes a status code and message into
 * the response object it is given and returns a bool. The code starts as a failure value and is
 * cleared or replaced only when every check passes. Name uniqueness goes through
 * CheckForDuplicateItemName, which calls IsItemExistsWithName. Word values that hold names are
 * fetched from the word repository in batches of ids, and IsItemExistsWithName stores its filtered
 * items in the shared field _repoItemsWhilePost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using TestSyncLibrary.Common;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using System.Data;
using System.Security.Claims;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ItemActions
{
    public partial class ItemAction : AbstractAction
    {
        #region PRIVATE METHODS
        /// <summary>
        /// To validate request while get employee items
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private bool ValidateRequest(FunctionsByEmployeeIdRequest request, ItemListResponse response)
        {
            // The code is set to "400" first so that every early return reports failure; it is set
            // to null only at the end, once all checks pass.
            response.StatusCode = "400";

            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            var repoItem = _itemRepository.GetById(request.Id);

            // The item counts as not found when any entry in its status list is Deleted, not only
            // the latest entry.
            if (repoItem == null || GetDtoListObject<StatusDto>(repoItem.Status).Any(obj => obj.Status == (int)EntityStatus.Deleted))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }

            // The message starts as NotEmployeeItem and is cleared only when the relation check
            // below matches, so a null ModifiedBy or a missing synchronization relation makes the
            // request fail.
            response.StatusMessage = Resource.NotEmployeeItem;
            if (request.ModifiedBy != null)
            {
                // ModifiedBy is converted to an int and loaded as an item; that item's meta item
                // is the employee side of the synchronization relation.
                var employeeItem = _itemRepository.GetById(Convert.ToInt32(request.ModifiedBy));
                var metaItemRelation = _metaItemRelationRepository.GetMetaItemRelationsByMetaItemId(employeeItem.MetaItemId).FirstOrDefault(obj => obj.IsSynchronizationRelation);
                if (metaItemRelation != null)
                {
                    // The employee meta item may sit at either end of the relation, and the other
                    // end is the meta item the requested item must have. Example: a relation
                    // From=5 To=9 gives 9 when the employee meta item is 5, and gives 5 when it is
                    // 9.
                    var toMetaItemId = metaItemRelation.FromMetaItemId == employeeItem.MetaItemId ? metaItemRelation.ToMetaItemId : metaItemRelation.FromMetaItemId;

                    if (repoItem.MetaItemId == toMetaItemId)
                    {
                        response.StatusMessage = string.Empty;
                    }
                }
            }

            // A message that is still set means the relation check did not match.
            if (!string.IsNullOrEmpty(response.StatusMessage))
            {
                return false;
            }

            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// To validate the create item request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private bool ValidateRequest(ItemPostRequest request, ItemCRUDResponse response)
        {
            // Same pattern as above: the code stays "400" on every failure path and is set to null
            // only when all checks pass.
            response.StatusCode = "400";

            if (request.MetaItemId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            // VALIDATION ON ITEM NAME
            if (string.IsNullOrEmpty(request.Name?.Trim()))
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            var repoMetaItem = _metaItemRepository.GetById(request.MetaItemId);
            if (repoMetaItem == null)
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "MetaItem");
                return false;
            }
            // A meta item with a parent meta item requires the request to name a parent item; null
            // and 0 both count as no parent.
            if ((repoMetaItem.ParentId > 0) && (request.ParentId == null || request.ParentId == 0))
            {
                response.StatusMessage = "Parent " + string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }

            var contextMessage = string.Empty;
            // The SystemUser meta items are passed on so that the duplicate check can compare
            // names across all of them.
            var userMetaItem = _metaItemRepository.GetMetaItemsByType("SystemUser", 0).ToList();
            // The item id is null because a new item has no id of its own to exclude from the name
            // search.
            if (!CheckForDuplicateItemName(request.Name, request.ParentId, request.MetaItemId, null, userMetaItem, out contextMessage))
            {
                response.StatusMessage = contextMessage;
                return false;
            }

            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// To check for duplicate item name
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="parentId"></param>
        /// <param name="metaItemId"></param>
        /// <param name="itemId"></param>
        /// <param name="userMetaItem"></param>
        /// <param name="statusMessage"></param>
        /// <returns></returns>
        private bool CheckForDuplicateItemName(string itemName, int? parentId, int metaItemId, int? itemId, List<MetaItem> userMetaItem, out string statusMessage)
        {
            statusMessage = string.Empty;
            // Names are checked only for top-level items (parentId null or 0) with a non-empty
            // name; child items and empty names pass without any lookup.
            if (!string.IsNullOrEmpty(itemName) && (parentId == null || parentId == 0))
            {
                if (IsItemExistsWithName(metaItemId, itemName, itemId))
                {
                    statusMessage = string.Format(Resource.ItemWithNameExists);
                    return false;
                }

                // When the target meta item is a SystemUser meta item, the name must also be
                // unused under every SystemUser meta item, including the target itself a second
                // time.
                if (userMetaItem.Any(i => i.Id == metaItemId))
                {
                    foreach (var role in userMetaItem)
                    {
                        if (IsItemExistsWithName(role.Id, itemName, itemId))
                        {
                            statusMessage = string.Format(Resource.ItemWithNameExists);
                            return false;
                        }
                    }
                }

            }

            return true;
        }
        /// <summary>
        /// To get metaItemWord
        /// </summary>
        /// <param name="repoMetaItems"></param>
        /// <returns></returns>
        private List<Word> GetMetaItemWordList(List<MetaItem> repoMetaItems)
        {
            // Collects the word ids of all given meta items and then loads the words in batches,
            // so one call returns the words for many meta items.
            List<int> metaItemWordIdList = new List<int>();
            List<int> idList = new List<int>();
            List<Word> metaItemWords = new List<Word>();
            foreach (var item in repoMetaItems)
            {
                foreach (var metaItemWord in item.Words)
                {
                    // Null entries and word ids of zero or less are skipped.
                    if (metaItemWord != null && metaItemWord.WordId > 0)
                    {
                        metaItemWordIdList.Add(metaItemWord.WordId);
                    }
                }
            }
            // A batch is sent to GetAllWords when the running total of decimal digits in its ids
            // passes 999, or at the last id. After each batch, lastCount is set to i, so the next
            // Skip starts from that index.
            int maxCount = 999;
            int currentCount = 0;
            int lastCount = 0;

            for (int i = 0; i < metaItemWordIdList.Count; i++)
            {
                // Adds the digit count of the id. For example, id 1234 adds 4; ids 12, 345 and 7
                // total 6, so they go out as one batch at i=2 with Skip(0).Take(3).
                currentCount = currentCount + metaItemWordIdList[i].ToString().Length;
                if (currentCount > maxCount || i == metaItemWordIdList.Count - 1)
                {
                    idList = metaItemWordIdList.Skip(lastCount).Take(i + 1 - lastCount).ToList();
                    lastCount = i;
                    currentCount = 0;
                    var repMetaItemScript = _wordRepository.GetAllWords(idList);
                    metaItemWords.AddRange(repMetaItemScript);
                }
            }
            return metaItemWords;
        }
        /// <summary>
        /// To Get the item Name
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private string GetItemNames(IEnumerable<Item> items)
        {
            // Builds nested HTML lists. Each meta item gets a list that holds a "MetaItem :" entry
            // with its name, followed by an inner list of the names of the given items of that
            // meta item. All text is HTML-encoded.
            var itemNamesString = "";
            var metaItemIdList = items.Select(obj => obj.MetaItemId).Distinct();
            // The distinct meta item ids are loaded in one call, and their words in one batched
            // fetch, before the loop.
            var repoMetaItems = _metaItemRepository.GetMetaItemsByIds(metaItemIdList.ToList());
            List<Word> metaItemWords = GetMetaItemWordList(repoMetaItems.ToList());
            foreach (var metaItem in repoMetaItems)
            {
                var nameWord = (metaItem.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name));
                // The name is the word whose purpose is Name; a meta item without such a word
                // shows an empty name.
                var metaItemName = nameWord != null ? metaItemWords.FirstOrDefault(obj => obj.Id == nameWord.WordId).Value : string.Empty;
                // The <ul> opened here for each meta item is closed after its child list.
                itemNamesString = itemNamesString + "<ul>" + "<li>MetaItem :" + " " + WebUtility.HtmlEncode(metaItemName) + "</li>";
                var metaItemChildNames = items.Where(obj => obj.MetaItemId == metaItem.Id).Select(item => WebUtility.HtmlEncode(item.Name)).ToList();
                itemNamesString = itemNamesString + "<ul>" + "<li>" + string.Join("</li><li>", metaItemChildNames.ToArray()) + "</li>" + "</ul>";
                itemNamesString += "</ul>";
            }
            return itemNamesString;
        }
        /// <summary>
        /// To Get the MetaItem names
        /// </summary>
        /// <param name="metaItems"></param>
        /// <param name="metaItemRelations"></param>
        /// <returns></returns>
        private string GetMetaItemNames(IEnumerable<MetaItem> metaItems, IEnumerable<MetaItemRelation> metaItemRelations)
        {
            // Ids from the meta items and from both ends of every relation are gathered, so that a
            // single repository call and a single word fetch cover every name printed below.
            List<int> idList = new List<int>();
            if (metaItems != null && metaItems.Count() > 0)
            {
                idList = metaItems.Select(obj => obj.Id).ToList();
            }
            if (metaItemRelations != null && metaItemRelations.Count() > 0)
            {
                idList.AddRange(metaItemRelations.Select(obj => obj.FromMetaItemId).ToList());
                idList.AddRange(metaItemRelations.Select(obj => obj.ToMetaItemId).ToList());
            }
            List<MetaItem> metaItemList = _metaItemRepository.GetMetaItemsByIds(idList).ToList();
            var itemNamesString = "";
            List<Word> metaItemWords = GetMetaItemWordList(metaItemList.ToList());
            // Output follows the order of the input meta items, each looked up again in the loaded
            // list to get its words.
            foreach (var actualMetaItem in metaItems)
            {
                var metaItem = metaItemList.Where(obj => obj.Id == actualMetaItem.Id).FirstOrDefault();
                var nameWord = (metaItem.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name));
                var metaItemName = nameWord != null ? metaItemWords.FirstOrDefault(obj => obj.Id == nameWord.WordId).Value : string.Empty;
                itemNamesString = itemNamesString + "<li>" + WebUtility.HtmlEncode(metaItemName) + "</li>";
            }
            // The "MetaItem:" heading is added only when at least one meta item produced an entry.
            if (!string.IsNullOrEmpty(itemNamesString))
            {
                itemNamesString = "<li>MetaItem:</li>" + "<ul>" + itemNamesString + "</ul>";
            }
            var metaItemRelationsString = "";
            foreach (var metaItemRelation in metaItemRelations)
            {
                var fromMetaItem = metaItemList.Where(obj => obj.Id == metaItemRelation.FromMetaItemId).FirstOrDefault();
                var nameWord = (fromMetaItem.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name));
                var fromMetaItemName = nameWord != null ? metaItemWords.FirstOrDefault(obj => obj.Id == nameWord.WordId).Value : string.Empty;
                var toMetaItem = metaItemList.Where(obj => obj.Id == metaItemRelation.ToMetaItemId).FirstOrDefault();
                nameWord = (toMetaItem.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name));
                var toMetaItemName = nameWord != null ? metaItemWords.FirstOrDefault(obj => obj.Id == nameWord.WordId).Value : string.Empty;
                // Each relation is written as "from - to", using the names of its two meta items.
                metaItemRelationsString = metaItemRelationsString + "<li>" + WebUtility.HtmlEncode(fromMetaItemName) + " - " + WebUtility.HtmlEncode(toMetaItemName) + "</li>";
            }
            if (!string.IsNullOrEmpty(metaItemRelationsString))
            {
                metaItemRelationsString = "<li>MetaItem relation:</li>" + "<ul>" + metaItemRelationsString + "</ul>";
            }
            // Both sections sit inside one outer list; with nothing to list, the result is
            // "<ul></ul>".
            var itemName = "<ul>" + itemNamesString + metaItemRelationsString + "</ul>";
            return itemName;
        }
        /// <summary>
        /// To validate the delete request
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="itemResponse"></param>
        /// <returns></returns>
        private bool ValidateDeleteRequest(int itemId, ItemCRUDResponse itemResponse)
        {
            // The code is "300" while checking and becomes "200" with an empty message only when
            // the item is not used at all. Any exception returns false and keeps the code and
            // message set so far.
            var validationStatus = false;
            itemResponse.StatusCode = "300";
            try
            {
                var childItems = _itemRepository.GetChildItems(itemId);
                // A child blocks the delete when it is not deleted or when it has a non-empty
                // name, so a deleted child that still has a name also blocks it.
                if (childItems.Count(i => !GetDtoListObject<StatusDto>(i.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted)) || !string.IsNullOrEmpty(i.Name)) > 0)
                {
                    itemResponse.StatusMessage = Resource.ItemHasChildItems;
                    return false;
                }
                // This true value is replaced on every branch below.
                validationStatus = true;
                var itemObjects = _itemRepository.GetAllObjectItemsByItemId(itemId);

                var isValid = true;
                // Objects whose name starts with "ICLicence" are treated as licence items.
                var icLicenceItems = itemObjects.Where(o => o.Name.StartsWith("ICLicence")).ToList();
                if (icLicenceItems.Count > 0)
                {
                    var licenceItemDetails = GetLicenceItemDetails();
                    // When a licence item is configured (Id > 0), referencing objects count as use
                    // only if one of the ICLicence objects is that licence item. Example: licence
                    // Id 7 with ICLicence objects 3 and 4 leaves isValid false, so the delete
                    // moves on to the category check.
                    if (licenceItemDetails.Id > 0)
                    {
                        isValid = false;
                        foreach (var licenceItem in icLicenceItems)
                        {
                            if (licenceItem.Id == licenceItemDetails.Id)
                            {
                                isValid = true;
                                break;
                            }
                        }
                    }
                }

                // Any referencing object blocks the delete while isValid holds; the message lists
                // those objects, grouped by meta item, through GetItemNames.
                if (itemObjects.Any() && isValid)
                {
                    validationStatus = false;
                    itemResponse.StatusMessage = Resource.ItemInUse + GetItemNames(itemObjects);
                }
                else
                {
                    // Category usage is checked only when no object uses the item. Use by either
                    // meta items or meta item relations as a category blocks the delete.
                    var metaItemsUsedAsCategory = _metaItemRepository.GetMetaItemByCategoryItem(itemId).ToList();
                    var metaItemRelationsUsedAsCategory = _metaItemRelationRepository.GetMetaItemByCategoryItem(itemId).ToList();
                    if ((metaItemsUsedAsCategory != null && metaItemsUsedAsCategory.Count > 0) || (metaItemRelationsUsedAsCategory != null && metaItemRelationsUsedAsCategory.Count > 0))
                    {
                        validationStatus = false;
                        // The message lists the names of the meta items and relations that use the
                        // item as a category.
                        itemResponse.StatusMessage = Resource.ItemInUseAsCategory + GetMetaItemNames(metaItemsUsedAsCategory, metaItemRelationsUsedAsCategory);
                    }
                    else
                    {
                        itemResponse.StatusCode = "200";
                        itemResponse.StatusMessage = "";
                        validationStatus = true;
                    }
                }
            }
            catch (Exception)
            {
                validationStatus = false;
            }

            return validationStatus;
        }
        /// <summary>
        /// To validate the copy request
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="destinationItemMetaitemId"></param>
        /// <param name="response"></param>
        /// <param name="itemName"></param>
        /// <param name="destinationItemParentId"></param>
        /// <returns></returns>
        private bool ValidateCopyRequest(ItemDto? sourceItem, int destinationItemMetaitemId, ItemCRUDResponse response, string itemName, int? destinationItemParentId)
        {
            // The code starts at "400" and is set to null only after the duplicate-name check at
            // the end passes.
            response.StatusCode = "400";

            var itemId = 0;

            // A destination meta item id of 0 is rejected here; other values are checked only by
            // the lookups below.
            if (sourceItem == null || sourceItem.MetaItemId <= 0 || destinationItemMetaitemId == 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            // When the source has a parent, the meta item of that parent item is compared with the
            // destination meta item. If they differ, the method returns from the compatibility
            // check alone and skips the duplicate-name check.
            if (sourceItem.ParentId != null || IsItemExists(itemId))
            {
                itemId = (int)sourceItem.ParentId;
                // When the meta items are the same, the method goes on to the duplicate-name check
                // below.
                if (_itemRepository.GetById(itemId).MetaItemId != destinationItemMetaitemId)
                {
                    var sourceMetaItem = _metaItemRepository.GetById(sourceItem.MetaItemId);
                    var destinationItemMetaitem = _metaItemRepository.GetById(destinationItemMetaitemId);

                    // For recursive meta item without child relation if both source and destination parent are same validation breaks
                    if (_metaItemTypeRepository.GetById(destinationItemMetaitem.Type).IsRecursive && destinationItemMetaitemId == sourceMetaItem.Id)
                    {
                        return true;
                    }

                    var repoChildMetaItem = new List<MetaItem>();
                    if (destinationItemMetaitemId > 0)
                    {
                        repoChildMetaItem = _metaItemRepository.GetChildMetaItemsByMetaItemId(destinationItemMetaitemId).ToList();
                    }

                    // To verify whether the destination parent has the source record's meta-item
                    var status = false;
                    foreach (var metaItem in repoChildMetaItem)
                    {
                        // A child meta item matches when it is the source meta item, when either
                        // one is a clone of the other, or when both are clones of the same meta
                        // item. Example: a source cloned from 10 matches the child with Id 10.
                        if (metaItem.Id == sourceMetaItem.Id || (metaItem.ClonedMetaItemId != null && metaItem.ClonedMetaItemId == sourceMetaItem.Id)
                            || (sourceMetaItem.ClonedMetaItemId != null && sourceMetaItem.ClonedMetaItemId == metaItem.Id)
                            || (sourceMetaItem.ClonedMetaItemId != null && metaItem.ClonedMetaItemId != null && sourceMetaItem.ClonedMetaItemId == metaItem.ClonedMetaItemId))
                        {
                            status = true;
                            break;
                        }
                    }

                    return status;
                }
            }

            // The name is checked against the destination parent and meta item, and no item id is
            // excluded.
            var contextMessage = string.Empty;
            var userMetaItem = _metaItemRepository.GetMetaItemsByType("SystemUser", 0).ToList();
            if (!CheckForDuplicateItemName(itemName, destinationItemParentId, destinationItemMetaitemId, null, userMetaItem, out contextMessage))
            {
                response.StatusMessage = contextMessage;
                return false;
            }

            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// Check whether the Item name exists in MetaItem 
        /// </summary>
        /// <param name="metaItemId"></param>
        /// <param name="itemName"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>

        public bool IsItemExistsWithName(int metaItemId, string itemName, int? itemId)
        {
            // Any exception is logged and the method returns false, so a failed lookup reads as
            // "no such name".
            var isItemExists = false;

            try
            {
                // A null item id becomes 0 and is used both as the repository argument and as the
                // id to exclude below.
                itemId = itemId != null ? itemId : 0;
                // Keeps the loaded items, except the item itself and any item with a Deleted
                // status entry, in the class field _repoItemsWhilePost, where other members of the
                // class can read them.
                _repoItemsWhilePost = _itemRepository.GetItemsByMetaItemAndParent(metaItemId, (itemId != null ? (int)itemId : 0)).Where(w => !w.Id.Equals(itemId) && !GetDtoListObject<StatusDto>(w.Status).Any(ws => ws.Status.Equals((int)EntityStatus.Deleted))).ToList();
                var metaItemWordIdList = new List<int>();
                var idList = new List<int>();
                var metaItemWords = new List<Word>();
                foreach (var item in _repoItemsWhilePost)
                {
                    foreach (var metaItemWord in item.Words)
                    {
                        metaItemWordIdList.Add(metaItemWord.WordId);
                    }
                }
                int maxCount = 999;
                {
                    // Ids are sent in fixed batches of 999. Example: 2500 ids go out at offsets 0,
                    // 999 and 1998, in batches of 999, 999 and 502.
                    for (int i = 0; i < metaItemWordIdList.Count; i += maxCount)
                    {
                        idList = metaItemWordIdList.Skip(i).Take(maxCount).ToList();
                        var metaItemScript = _wordRepository.GetAllWords(idList);
                        metaItemWords.AddRange(metaItemScript);
                    }
                    // The comparison ignores case, and only the requested name is trimmed; stored
                    // word values are compared as they are.
                    isItemExists = metaItemWords.Any(obj => obj.Value.ToLower().Equals(itemName.Trim().ToLower()));
                    if (!isItemExists)
                    {
                        // When no stored word matches, items pending approval with the same meta
                        // item and name also count as existing.
                        isItemExists = _itemRepository.GetItemsPendingForApproval(metaItemId, itemName).Any();
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return isItemExists;
        }

        /// <summary>
        /// To check the meta item is exists or not with meta item id
        /// </summary>
        /// <param name="metaItemId"></param>
        /// <returns></returns>
        private bool IsMetaItemExists(int metaItemId)
        {
            // Builds an equality predicate on Id; Exists reports whether any meta item matches it.
            var predicate = Predicates.Field<MetaItem>(p => p.Id, Operator.Eq, metaItemId);
            return _metaItemRepository.Exists(predicate);
        }
        #endregion
    }
}
