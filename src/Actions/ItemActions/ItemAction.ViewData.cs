/*
 * Builds the data table for an item view by walking a tree of view nodes, gathering the given
 * items plus their child and linked items level by level, and loading their properties, referenced
 * object items and words. All of that is handed to CreateDataTable one top-level item at a time.
 * GetData sets the shared columns field and resets relatedItemsList before the recursive fetch
 * fills it, so both are ready before any row is built. Every id lookup is split into batches, and
 * a batch closes once the total decimal digit count of its ids passes recordCount.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ItemActions
{
    public partial class ItemAction : AbstractAction
    {
        /// <summary>
        /// Returns a table with one column per distinct display name, and rows written by
        /// CreateDataTable for each entry of items. IsCSVExport is only passed through.
        /// </summary>
        private DataTable GetData(MetaItemViewDto existingMetaItemView, List<Item> items, bool IsCSVExport)
        {
            // View nodes with at least one positive property id need item properties. Nodes with a
            // property id of 0 or -4 need the items' own words.
            List<int> propertyMetaItemIds = GetMetaItemIdsForPropertyFetching(existingMetaItemView);
            List<int> wordsToFetchMIIds = GetMetaItemIdsForWordFetching(existingMetaItemView);
            // Sorting by Sequence first means the duplicate check below keeps the lowest-sequence
            // column for each display name.
            this.columns = GetAllColumns(existingMetaItemView, 0).OrderBy(obj => obj.Sequence).ToList();
            DataTable dataSet = new DataTable();
            List<MetaItemPropertyViewDto> uniqueColumns = new List<MetaItemPropertyViewDto>();
            foreach (MetaItemPropertyViewDto column in this.columns)
            {
                // For example, two columns both displayed as "Title" with sequences 2 and 5 leave
                // only the sequence 2 entry.
                if (!uniqueColumns.Any(obj => obj.DisplayName == column.DisplayName))
                {
                    uniqueColumns.Add(column);
                }
            }
            foreach (MetaItemPropertyViewDto column in uniqueColumns)
            {
                // Joining Name and Sequence gives distinct column names even when two kept columns
                // share a Name.
                dataSet.Columns.Add(new DataColumn(string.Format("{0}_{1}", column.Name, column.Sequence)));
            }
            // Uses a copy so that items still holds only the top-level rows while descItems grows
            // with descendants.
            List<Item> descItems = new List<Item>();
            descItems.AddRange(items);
            // Must be reset before the fetch below, because that fetch appends to any existing
            // list for an id. Without the reset, entries from an earlier call would remain.
            this.relatedItemsList = new Dictionary<int, List<int>>();
            List<Item> childItems = GetItemsByItemIdsAndMetaItemView(descItems.Select(obj => obj.Id).ToList(), existingMetaItemView);
            if (childItems.Any())
            {
                descItems.AddRange(childItems);
            }
            List<int> metaItemIds = descItems.Select(obj => obj.MetaItemId).ToList();
            List<MetaItem> metaItems = _metaItemRepository.GetMetaItemsByIds(metaItemIds).ToList();
            int charSize = 0, skip = 0;
            List<ItemProperty> itemPropertyValues = new List<ItemProperty>();
            List<int> itemIds = new List<int>();
            // Only items whose meta item needs properties are fetched. Distinct prevents the same
            // id from being requested twice.
            List<int> itemIdList = descItems.Where(obj => propertyMetaItemIds.Contains(obj.MetaItemId)).Select(obj => obj.Id).Distinct().ToList();
            for (int counter = 0; counter < itemIdList.Count; counter++)
            {
                charSize += itemIdList[counter].ToString().Length;
                // The id that pushes the total past recordCount is included in the batch, and the
                // last index flushes what remains. For example, with recordCount 10 and ids 1234,
                // 5678, 91011, 7, the totals are 4, 8 and then 13, so the first batch holds three
                // ids. After that skip is 3, and 7 at the last index forms a second batch. An
                // empty list makes no call.
                if (charSize > this.recordCount || counter == itemIdList.Count - 1)
                {
                    itemIds = itemIdList.Skip(skip).Take(counter + 1 - skip).ToList();
                    skip = counter + 1;
                    charSize = 0;
                    List<ItemProperty> ips = _itemPropertyRepository.GetPropertiesByItemIds(itemIds, false, false).ToList();
                    itemPropertyValues.AddRange(ips);
                }
            }
            // Removes repeats gathered across batches.
            itemPropertyValues = itemPropertyValues.Distinct().ToList();
            List<int> allObjectItemIds = new List<int>();
            List<Item> allitems = new List<Item>();
            List<int> allWordIds = new List<int>();
            // The words of the items themselves are collected only for word-fetch meta items.
            foreach (Item wordItem in descItems.Where(obj => wordsToFetchMIIds.Contains(obj.MetaItemId)))
            {
                foreach (ItemWord itemWord in wordItem.Words)
                {
                    allWordIds.Add(itemWord.WordId);
                }
            }
            foreach (ItemProperty propVal in itemPropertyValues)
            {
                // Property words with a null WordId are skipped, which is what lets the cast below
                // succeed.
                foreach (ItemPropertyWord propertyWord in propVal.Words.Where(obj => obj.WordId != null))
                {
                    allWordIds.Add((int)propertyWord.WordId);
                }
                // ObjectItemId holds a serialized list of items. Only the ids of those referenced
                // items are kept, so they can be loaded below.
                foreach (ItemPropertyWord propertyWord in propVal.Words.Where(obj => !string.IsNullOrEmpty(obj.ObjectItemId)))
                {
                    allObjectItemIds.AddRange(GetDeserializedObjectItems(propertyWord.ObjectItemId).Select(obj => obj.Id));
                }
            }
            // Object items are loaded with the same digit-count batching, after their ids are
            // deduplicated.
            if (allObjectItemIds.Count > 0)
            {
                charSize = 0;
                skip = 0;
                List<int> objectIds = new List<int>();
                allObjectItemIds = allObjectItemIds.Distinct().ToList();
                for (int counter = 0; counter < allObjectItemIds.Count; counter++)
                {
                    charSize += allObjectItemIds[counter].ToString().Length;
                    if (charSize > this.recordCount || counter == allObjectItemIds.Count - 1)
                    {
                        objectIds = allObjectItemIds.Skip(skip).Take(counter + 1 - skip).ToList();
                        skip = counter + 1;
                        charSize = 0;
                        List<Item> appendedList = _itemRepository
                        .GetAllItemsByItemIds(objectIds, false).ToList();
                        allitems.AddRange(appendedList);
                    }
                }
            }
            allWordIds = allWordIds.Distinct().ToList();
            List<Word> words = GetWords(allWordIds);
            // Rows are produced only for top-level items, in Name order. Descendants, properties,
            // object items and words go in as lookup lists.
            foreach (Item item in items.OrderBy(obj => obj.Name))
            {
                CreateDataTable(existingMetaItemView
                , item
                , descItems
                , itemPropertyValues
                , allitems
                , words
                , dataSet
                , false
                , metaItems
                , columns
                , uniqueColumns
                , 0
                , null
                , IsCSVExport
                );
            }
            return dataSet;
        }

        /// <summary>
        /// Walks the view tree depth-first and adds a node's id when any of its properties has id 0
        /// or -4. The same id can appear more than once if several nodes share a meta item.
        /// </summary>
        private List<int> GetMetaItemIdsForWordFetching(MetaItemViewDto existingMetaItemView)
        {
            List<int> propertyMetaItemIds = new List<int>();
            if (existingMetaItemView.ViewProperties.Any(obj => obj.Id == 0 || obj.Id == -4))
            {
                propertyMetaItemIds.Add(existingMetaItemView.Id);
            }
            foreach (MetaItemViewDto child in existingMetaItemView.ViewMetaItems)
            {
                List<int> childPropertyIds = GetMetaItemIdsForWordFetching(child);
                if (childPropertyIds.Any())
                {
                    propertyMetaItemIds.AddRange(childPropertyIds);
                }
            }
            return propertyMetaItemIds;
        }

        /// <summary>
        /// Returns the items below the given ids for one view node, following each child sub-view
        /// by parent item and each link sub-view by item relations. It then recurses into each
        /// sub-view with the items found for it. Recursion ends at nodes with no ViewMetaItems or
        /// when no matching items are found.
        /// </summary>
        private List<Item> GetItemsByItemIdsAndMetaItemView(List<int> list, MetaItemViewDto existingMetaItemView)
        {
            List<Item> finalList = new List<Item>();
            List<int> itemsByItemIds = new List<int>();
            List<Item> rList = new List<Item>();
            List<Item> allItems = new List<Item>();
            int charSize = 0, skip = 0;
            for (int i = 0; i < list.Count; i++)
            {
                charSize += list[i].ToString().Length;
                // Same batching rule as in GetData. Each batch is queried separately for children
                // and links.
                if (charSize > this.recordCount || i == list.Count - 1)
                {
                    itemsByItemIds = list.Skip(skip).Take(i + 1 - skip).ToList();
                    skip = i + 1;
                    charSize = 0;
                    IEnumerable<MetaItemViewDto> childMetaItems = existingMetaItemView.ViewMetaItems.Where(obj => obj.FetchType == FetchType.Child);
                    if (childMetaItems.Any())
                    {
                        // Child items whose status list contains a Deleted entry are dropped.
                        List<Item> itemChilds = _itemRepository.GetItemsByMetaItemsAndParentItems(childMetaItems.Select(obj => obj.Id).ToList(), itemsByItemIds)
                        .Where(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted)))
                        .ToList();
                        if (itemChilds.Any())
                        {
                            finalList.AddRange(itemChilds);
                            allItems.AddRange(itemChilds);
                        }
                    }
                    IEnumerable<MetaItemViewDto> linkMetaItems = existingMetaItemView.ViewMetaItems.Where(obj => obj.FetchType == FetchType.Link);
                    List<Item> relatedItems = new List<Item>();
                    if (linkMetaItems.Any())
                    {
                        // Both ends of each relation are collected, because an item in the batch
                        // may sit on either side.
                        IEnumerable<ItemRelation> itemRelations =
                        _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(itemsByItemIds, linkMetaItems.Select(obj => obj.Id).ToList());
                        relatedItems.AddRange(itemRelations.Select(obj => obj.FromItem));
                        relatedItems.AddRange(itemRelations.Select(obj => obj.ToItem));
                        if (relatedItems.Any())
                        {
                            rList.AddRange(relatedItems.Distinct());
                            finalList.AddRange(relatedItems.Distinct());
                            // For every id in the batch, records the id at the other end of each
                            // relation that touches it. The list is created once per id and
                            // extended by later batches.
                            foreach (int itemId in itemsByItemIds)
                            {
                                List<int> relatedIds = new List<int>();
                                if (!this.relatedItemsList.ContainsKey(itemId))
                                {
                                    this.relatedItemsList.Add(itemId, relatedIds);
                                }
                                else
                                {
                                    relatedIds = this.relatedItemsList[itemId];
                                }
                                foreach (ItemRelation itemRelation in itemRelations.Where(obj => obj.FromItemId == itemId || obj.ToItemId == itemId))
                                {
                                    if (itemRelation.FromItemId == itemId)
                                    {
                                        relatedIds.Add(itemRelation.ToItemId);
                                    }
                                    else
                                    {
                                        relatedIds.Add(itemRelation.FromItemId);
                                    }
                                }
                                if (relatedIds.Any())
                                {
                                    this.relatedItemsList[itemId] = relatedIds;
                                }
                            }
                        }
                    }
                }
            }
            // Child sub-views take their items from the child results, and any other fetch type
            // takes them from the relation results. Only items whose MetaItemId matches the
            // sub-view are passed down.
            foreach (MetaItemViewDto mItem in existingMetaItemView.ViewMetaItems)
            {
                List<int> itemIds = new List<int>();
                if (mItem.FetchType == FetchType.Child)
                {
                    itemIds = allItems
                    .Where(obj => obj.MetaItemId == mItem.Id)
                    .Select(obj => obj.Id)
                    .ToList();
                }
                else
                {
                    itemIds = rList
                    .Where(obj => obj.MetaItemId == mItem.Id)
                    .Select(obj => obj.Id)
                    .ToList();
                }
                if (itemIds.Any())
                {
                    foreach (Item itm in GetItemsByItemIdsAndMetaItemView(itemIds, mItem).Distinct())
                    {
                        // Items already present by Id are not added again. This matters because
                        // the same item can be reached through more than one sub-view.
                        if (!finalList.Any(obj => obj.Id == itm.Id))
                        {
                            finalList.Add(itm);
                        }
                    }
                }
            }
            return finalList;
        }

        /// <summary>
        /// Mirrors the word walk above, but a node qualifies when any of its view properties has an
        /// id greater than zero.
        /// </summary>
        private List<int> GetMetaItemIdsForPropertyFetching(MetaItemViewDto existingMetaItemView)
        {
            List<int> propertyMetaItemIds = new List<int>();
            if (existingMetaItemView.ViewProperties.Any(obj => obj.Id > 0))
            {
                propertyMetaItemIds.Add(existingMetaItemView.Id);
            }
            foreach (MetaItemViewDto child in existingMetaItemView.ViewMetaItems)
            {
                List<int> childPropertyIds = GetMetaItemIdsForPropertyFetching(child);
                if (childPropertyIds.Any())
                {
                    propertyMetaItemIds.AddRange(childPropertyIds);
                }
            }
            return propertyMetaItemIds;
        }
    }
}
