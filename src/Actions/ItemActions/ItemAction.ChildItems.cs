/*
 * Keeps item words in step and reads or copies an item's children. SetSameExportId and
 * DeleteAndAddItemWord work on item words whose Status field is a JSON list of StatusDto entries.
 * In that list a Deleted entry acts as a soft delete and a Validated entry marks the accepted
 * value. GetChildItems, GetChildItems1 and GetChildItemsInfo load children from the repository,
 * drop soft-deleted ones when asked, and map them to DTOs. The first two then group and order the
 * children by their meta item. CreateChildItem copies an item tree depth-first, and repository
 * errors are logged and turned into empty or error results instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ItemActions
{
    public partial class ItemAction : AbstractAction
    {
        /// <summary>
        /// Sets the same export id from source to target
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="wordPurpose"></param>
        private void SetSameExportId(int itemId, WordPurpose wordPurpose)
        {
            var itemWords = this._itemWordRepository.GetItemWordWithWordByItemAndPurpose(new List<int> { itemId }, (int) wordPurpose, true);
            // Both picks take the highest-Id match. The source is the newest record with no
            // Deleted entry, and the destination is the newest with a Validated entry, so both can
            // be the same record.
            var sourceItemWord = itemWords.OrderBy(obj => obj.Id).LastOrDefault(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(x => x.Status.Equals((int) WordStatus.Deleted)));
            var destinationItemWord = itemWords.OrderBy(obj => obj.Id).LastOrDefault(obj => GetDtoListObject<StatusDto>(obj.Status).Any(x => x.Status.Equals((int)WordStatus.Validated)));

            if (destinationItemWord != null && sourceItemWord != null)
            {
                // The word that gets changed is the one behind the source record. It receives the
                // export id of the word behind the validated record, and nothing happens unless
                // both records exist.
                var destinationWord = this._wordRepository.GetById(sourceItemWord.WordId);
                destinationWord.ExportId = destinationItemWord.Word.ExportId;
                this._wordRepository.Update(destinationWord);
            }
        }

        private void UpdateSpecialWord(string name)
        {
            // The match is ordinal and case-sensitive, so "special" does not trigger the update,
            // and a null name throws.
            if(name.Contains("Special"))
            {
                _itemVersionRepository.UpdateSpecialWordMethod(name);
            }
        }

        /// <summary>
        /// Delete and Add (if already deleted or doesn't exists)
        /// </summary>
        /// <param name="wordValue"></param>
        /// <param name="itemId"></param>
        /// <param name="wordPurpose"></param>
        /// <param name="metaItemId"></param>
        private void DeleteAndAddItemWord(string wordValue, int itemId, WordPurpose wordPurpose, int metaItemId)
        {
            // Delete item word (if any)
            var itemWord = this.GetItemWord(itemId, wordPurpose, -1);

            // A Deleted entry is appended to the status JSON and the row is updated, not removed,
            // so earlier statuses stay in the history.
            if (itemWord != null)
            {
                itemWord.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, itemWord.Status);
                _itemWordRepository.Update(itemWord);
            }

            // Check if item word not present and crease new
            var currentItemWordValue = this.GetValidatedItemWordValue(itemId, wordPurpose); // Get Validated Item Word (as validate is the default)
            // When the validated value already equals the new value, AddItemWord is told this is
            // only an item word update. For example, a current value of "Pump" and a new value of
            // "Pump" give true, while an empty current value gives false.
            var isOnlyItemWordUpdate = false;

            if (!String.IsNullOrEmpty(currentItemWordValue) && currentItemWordValue == wordValue)
               isOnlyItemWordUpdate = true;
            
            // The search space passed on is the word id of the meta item's Name word.
            var searchSpace = this.GetMetaItemWord(metaItemId, WordPurpose.Name, _metaItemWordRepository, _metaItemRepository).WordId;
            AddItemWord(wordValue, itemId, wordPurpose, metaItemId, searchSpace, isOnlyItemWordUpdate);
        }


        /// <summary>
        /// Get child items
        /// </summary>
        /// <param name="parentItemId"></param>
        /// <param name="includeDeleted"></param>
        /// <param name="fetchValidated"></param>
        /// <param name="Level"></param>
        /// <returns></returns>
        public List<ItemDto> GetChildItems(int parentItemId, bool includeDeleted = false, int Level = 0, bool fetchValidated = false, bool fetchHistoric = false)
        {
            List<ItemDto> items = new List<ItemDto>();

            try
            {
                List<Item> dbItems; 

                // Deleted children are filtered in memory after the fetch: any item whose status
                // list holds a Deleted entry is dropped.
                if(includeDeleted)
                    dbItems = _itemRepository.GetChildItems(parentItemId, fetchValidated, fetchHistoric, false).ToList();
                else
                    dbItems = _itemRepository.GetChildItems(parentItemId, fetchValidated, fetchHistoric, false).Where(i => !GetDtoListObject<StatusDto>(i.Status).Any(e => e.Status.Equals((int)WordStatus.Deleted))).ToList();

                items.AddRange(MapItems(dbItems, false, -1, includeDeleted, Level, "", false, fetchValidated, fetchHistoric, "", null, null, true));
            }
            catch (Exception exp)
            {
                // Errors are only logged, so a failed fetch or mapping returns an empty list.
                Logger.Error(exp);
            }

            List<ItemDto> itemAfterOrder = new List<ItemDto>();

            if (items.Any())
            {
                List<int> metaItemIds = items.Select(obj => obj.MetaItemId).ToList();
                // The meta items are loaded once for all child meta item ids so that each group
                // can use its own sort rule.
                var metaItemList = _metaItemRepository.GetMetaItemsByIds(metaItemIds);

                if (metaItemList.Any())
                {
                    // Groups are appended in the order the repository returns the meta items. A
                    // child whose MetaItemId is not in that list is left out of the result.
                    foreach (Repository.Models.MetaItem childMetaItem in metaItemList)
                    {
                        var itemDtos = items.Where(obj => obj.MetaItemId == childMetaItem.Id);

                        // Alphabetical meta items order their children by Name with the default
                        // string comparer; every other sort type orders them by Sequence.
                        if (childMetaItem.SortType == (int)SortType.Alphabetical)
                            itemAfterOrder.AddRange(itemDtos.OrderBy(obj => obj.Name));
                        else
                            itemAfterOrder.AddRange(itemDtos.OrderBy(obj => obj.Sequence));
                    }
                }
                else
                {
                    // When no meta items come back, all children are ordered by Sequence as one
                    // group.
                    itemAfterOrder = items.OrderBy(o => o.Sequence).ToList();
                }

                // ItemSequence is renumbered from 1 across the whole result, not per group. For
                // example, groups of 2 and 3 children get 1, 2 and then 3, 4, 5.
                for (var i = 0; i < itemAfterOrder.Count; i++)
                {
                    itemAfterOrder[i].ItemSequence = i + 1;
                }
            }

            return itemAfterOrder;
        }

        /// <summary>
        /// Get child items for enum search
        /// </summary>
        /// <param name="parentItemId"></param>
        /// <param name="includeDeleted"></param>
        /// <param name="fetchValidated"></param>
        /// <param name="Level"></param>
        /// <returns></returns>
        public List<ItemDto> GetChildItems1(int parentItemId, bool includeDeleted = false, int Level = 0, bool includeChildProperties = false, bool fetchValidated = false, string qWord = "", string? parentHierarchy = null, List<Repository.Models.MetaItem>? allMetaItems = null, bool getItemJson = false)
        {
            // Differs from GetChildItems in a few ways: historic rows are never fetched, and
            // mapping runs with its second flag set to true. The query word, parent hierarchy,
            // preloaded meta items and child-property flag are also passed through.
            List<ItemDto> items = new List<ItemDto>();

            try
            {
                List<Item> dbItems;
                // getItemJson reaches the repository only when deleted items are excluded; with
                // includeDeleted it is always false.
                if (includeDeleted)
                    dbItems = _itemRepository.GetChildItems(parentItemId, fetchValidated, false, false).ToList();
                else
                    dbItems = _itemRepository.GetChildItems(parentItemId, fetchValidated, false, getItemJson).Where(i => !GetDtoListObject<StatusDto>(i.Status).Any(e => e.Status.Equals((int)WordStatus.Deleted))).ToList();

                items.AddRange(MapItems(dbItems, true, -1, includeDeleted, Level, "", includeChildProperties, fetchValidated, false, qWord, parentHierarchy, allMetaItems, true));
            }
            catch (Exception exp)
            {
                Logger.Error(exp);
            }

            List<ItemDto> itemAfterOrder = new List<ItemDto>();

            if (items.Any())
            {
                List<int> metaItemIds = items.Select(obj => obj.MetaItemId).ToList();
                // Grouping and numbering follow the same rules as GetChildItems: unmatched meta
                // items drop children, and ItemSequence runs from 1 over the whole list.
                var metaItemList = _metaItemRepository.GetMetaItemsByIds(metaItemIds);

                if (metaItemList.Any())
                {
                    foreach (Repository.Models.MetaItem childMetaItem in metaItemList)
                    {
                        var itemDtos = items.Where(obj => obj.MetaItemId == childMetaItem.Id);

                        if (childMetaItem.SortType == (int)SortType.Alphabetical)
                            itemAfterOrder.AddRange(itemDtos.OrderBy(obj => obj.Name));
                        else
                            itemAfterOrder.AddRange(itemDtos.OrderBy(obj => obj.Sequence));
                    }
                }
                else
                {
                    itemAfterOrder = items.OrderBy(o => o.Sequence).ToList();
                }

                for (var i = 0; i < itemAfterOrder.Count; i++)
                {
                    itemAfterOrder[i].ItemSequence = i + 1;
                }
            }

            return itemAfterOrder;
        }

        private List<ItemDto> GetChildItemsInfo(int parentItemId,bool includeChildProperties)
        {
            List<ItemDto> items = new List<ItemDto>();
            try
            {
                // Deleted children are always excluded here, and the result is sorted by Name
                // only, with no grouping and no ItemSequence numbering.
                items.AddRange(this.MapItemsInfo(this._itemRepository.GetChildItems(parentItemId, false, false, false).Where(i => !this.GetDtoListObject<StatusDto>(i.Status).Any(e => e.Status.Equals((int)WordStatus.Deleted))).ToList(), true, includeChildProperties));
            }
            catch (Exception exp)
            {
                // A failure is logged and an empty list is returned.
                Logger.Error(exp);
            }
            List<ItemDto> list1 = new List<ItemDto>();
            if (items.Any())
                list1.AddRange(items.OrderBy(o => o.Name));
            return list1;
        }
        /// <summary>
        /// Adds an item property with its value word for each meta item property of the meta item
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="metaItemId"></param>
        private void DeriveItemProperties(int itemId, int metaItemId)
        {
            // The loop has no try block, so an exception stops it and leaves any properties
            // already added in place.
            var metaItemPropertyIds = GetMetaItemPropertyIds(metaItemId);

            foreach (var metaItemPropertyId in metaItemPropertyIds)
            {
                var itemPropertyPostRequest = new ItemPropertyPostRequest() 
                { 
                    ItemId = itemId, 
                    MetaItemPropertyId = metaItemPropertyId
                };
                // Each meta item property id yields a separate request, so every property and its
                // value word are added one at a time.
                itemPropertyAction.AddItemPropertyAndValueWord(itemPropertyPostRequest);
            }
        }

        /// <summary>
        /// This method will return the meta properties to derive
        /// </summary>
        /// <param name="metaItemId"></param>
        /// <returns></returns>
        private IList<MetaItemProperty> GetMetaItemProperties(int metaItemId)
        {
            // The repository's query is materialised into a list so callers can enumerate it more
            // than once.
            return _metaItemPropertyRepository.GetByMetaItemIdWithDefaultValueOnly(metaItemId).ToList();
        }

        /// <summary>
        /// Item Creation For Derived Model
        /// </summary>
        /// <param name="response"></param>
        /// <param name="itemToCreateCopy"></param>
        /// <returns></returns>
        // Exception Handled
        private ItemCRUDResponse CreateChildItem(ItemCRUDResponse response, ItemDto itemToCreateCopy, bool copyWithRelations = false)
        {
            // If the parent response is null or has no positive Id, this empty response is
            // returned and nothing is created.
            ItemCRUDResponse copiedItemCreationResponse = new ItemCRUDResponse();
            try
            {
                if (response != null && response.Id > 0)
                {
                    // The copy is created under response.Id as its parent, using the parent's
                    // MetaItemId.
                    copiedItemCreationResponse = CopyItem(itemToCreateCopy.Name, response.Id, itemToCreateCopy, true, response.MetaItemId);
                    if (copiedItemCreationResponse.Id > 0)
                    {
                        //copying the relation for the item created
                        if (copyWithRelations)
                        {
                            CreateItemRelationsWhileCopy(copiedItemCreationResponse, itemToCreateCopy);
                        }
                        if (itemToCreateCopy.ChildItems != null)
                        {
                            // Children are copied in Sequence order, and each one recurses with
                            // the new copy as its parent, so a whole subtree is finished before
                            // its next sibling starts.
                            foreach (var itemToCopy in itemToCreateCopy.ChildItems.OrderBy(obj => obj.Sequence))
                            {

                                // This reassigns the response parameter; the copy's own response,
                                // which is the value returned, is not changed.
                                response = CreateChildItem(copiedItemCreationResponse, itemToCopy, copyWithRelations);

                                if(response.Id > 0)
                                {
                                    // The new child is reloaded so its stored ParentId can be
                                    // read.
                                    var childItem = Get(new ItemRequest { Id = response.Id }, false, false);

                                    // For a leaf child, response.Id becomes the child's parent id,
                                    // or 0 when ParentId is null.
                                    if (itemToCopy.ChildItems == null || itemToCopy.ChildItems.Count == 0)
                                        response.Id = childItem.Item.ParentId.HasValue? childItem.Item.ParentId.Value : 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // On an exception the response carries status "300" and the message, while any
                // items already copied stay in place.
                copiedItemCreationResponse.StatusCode = "300";
                copiedItemCreationResponse.StatusMessage = exp.Message;
                Logger.Error(exp);
            }

            return copiedItemCreationResponse;
        }
    }
}
