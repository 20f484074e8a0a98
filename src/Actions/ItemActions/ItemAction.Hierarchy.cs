/*
 * Lists the items of a meta item for two kinds of request. The first Get loads the non-deleted
 * items and keeps those whose parent is not in the same set. It maps them to DTO trees sorted and
 * numbered by name, and can narrow the trees to name matches plus their ancestors through
 * FilterByQWord, IncludeParentHierarchy, Descendants and BuildTreeAndReturnRootNodes. When the
 * meta item has parent levels, it labels each top item with its ancestor names through
 * GetHeirarchyQuery and SetBelongsTo. The second Get flattens items and their property values into
 * a DataTable whose columns come from the meta item's property names, and returns it serialized
 * with a column list. Both catch exceptions and report them as status "500" with the exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.ItemActions;

/// <summary>
/// Action class for Item operations.
/// </summary>
public partial class ItemAction : AbstractAction
{
    #region Methods

    /// <summary>
    /// get items based on metaItemId.
    /// </summary>
    /// <param name="request"></param>
    /// <param name="Culture"></param>
    /// <returns></returns>
    public ItemListResponse Get(ItemListByMetaItemRequest request, string Culture = "")
    {
        // Created before the try so the catch block can still set the error status on it.
        ItemListResponse response = new ItemListResponse();
        try
        {
            // ValidateMetaItemRequest receives the response, so when it returns false the response
            // goes back with whatever it set and no status set here.
            if (ValidateMetaItemRequest(request.Id, response))
            {
                // Starts empty, so when request.Validated is true nothing is loaded and the
                // response carries an empty item list.
                IList<Item> repoItems = new List<Item>();
                IList<Item> filteredChildRepoItems = null;
                List<Item> itemsWithoutlLevel = null;
                List<Item> repoItemHierarchyItems = null;
                List<MetaItem> levels = null;
                List<Word> wordItemHierarchyItems = null;
                // Stays true only while the meta item has no parent level; the walk below clears
                // it, which disables the recursive shortcut and drops parentless items later.
                var matchedAlways = true;

                // Only items with no Deleted entry in their status list are loaded.
                if (!request.Validated)
                {
                    //get all translated item data from org_items
                    //temporary arrangement, while publish item, draft data also getting published in some cases.
                    repoItems = _itemRepository.GetItemsByMetaItem(request.Id, false).Where(w => !this.GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted))).ToList();

                    #region get item hierarchy items

                    if (request.IncludeItemHeirarchy)
                    {
                        levels = new List<MetaItem>();
                        var parentLevelId = request.Id;
                        // Walks up the meta item chain until ParentId is 0, skipping the requested
                        // meta item itself: request 5 with parent 3 whose parent is 0 adds only 3
                        // to levels.
                        while (parentLevelId != 0)
                        {
                            var levelItem = _metaItemRepository.GetById(parentLevelId);
                            if (parentLevelId != request.Id)
                            {
                                levels.Add(levelItem);
                                matchedAlways = false;
                            }
                            parentLevelId = levelItem.ParentId;
                        }

                        #region filter items required to fetch item hierarchy
                        if (levels.Any())
                        {
                            // Ancestors are looked up only among items belonging to the parent
                            // levels.
                            repoItemHierarchyItems = GetHeirarchyQuery(repoItems.ToList(), levels);

                            if (repoItemHierarchyItems != null && repoItemHierarchyItems.Any())
                            {
                                wordItemHierarchyItems = new List<Word>();

                                var wordIds = new List<int>();
                                foreach (var item in repoItemHierarchyItems)
                                {
                                    // Each ancestor must have a Name word, or First throws and the
                                    // request ends as a 500.
                                    wordIds.Add(item.Words.First(x => x.WordPurpose == (int)WordPurpose.Name).WordId);
                                }
                                // One batch load gives SetBelongsTo the names it resolves by word
                                // id.
                                wordItemHierarchyItems = _wordRepository.GetAllWords(wordIds).ToList();
                            }
                        }
                        #endregion
                    }
                    #endregion
                }

                #region filter items if only one required
                // With no parent level and a recursive first item, nothing is treated as a child,
                // so every loaded item becomes top-level; only the first item's flag is checked.
                if (matchedAlways && repoItems != null && repoItems.Count > 0 && repoItems[0].IsRecursive)
                {
                    filteredChildRepoItems = new List<Item>();
                }
                else
                {
                    // An item counts as a child when its parent is also loaded: items 1, 2 (parent
                    // 1) and 4 (parent 9) give children {2}.
                    filteredChildRepoItems = repoItems.Where(w => w.ParentId != null && repoItems.Select(s => s.Id).ToList().Contains((int)w.ParentId)).ToList();
                }

                #endregion

                // Keeps the items not marked as children; continuing the example, 1 and 4.
                itemsWithoutlLevel = repoItems.Where(w => !filteredChildRepoItems.Select(s => s.Id).ToList().Contains(w.Id)).ToList();
                if (request.IncludeItemHeirarchy && !matchedAlways)
                {
                    // With parent levels, items without any parent are dropped, so only items
                    // attached to a parent-level item stay at top level.
                    itemsWithoutlLevel = itemsWithoutlLevel.Where(w => w.ParentId != null).ToList();
                }

                // The Name order here fixes the 1-based ItemSequence below, which
                // BuildTreeAndReturnRootNodes later sorts children by.
                var items = MapItems(itemsWithoutlLevel, request.IncludeChildItems, -1, false, 1, Culture, request.includeProperties, false, false, request.QWord, null, null, true).OrderBy(o => o.Name).ToList();

                for (var i = 0; i < items.Count; i++)
                {
                    items[i].ItemSequence = (i + 1);
                }

                response.Items = items;
                if (!string.IsNullOrEmpty(request.QWord))
                {
                    // A search with no match sets Items to null; the later null checks let that
                    // pass through.
                    response.Items = FilterByQWord(response.Items, request.QWord);
                }

                #region add belongs to for item hierarchy
                // Nothing is labelled unless parent levels existed and ancestor lookup ran.
                if (request.IncludeItemHeirarchy && response.Items != null && levels != null && repoItemHierarchyItems != null)
                {
                    foreach (var item in response.Items)
                    {
                        // Only top-level items get a Belongs_To header; their child items are not
                        // visited.
                        this.SetBelongsTo(item, null, repoItemHierarchyItems, wordItemHierarchyItems);
                    }
                }
                #endregion

                // Runs after labelling and leaves Items null when the search matched nothing.
                response.Items = response.Items?.Distinct().ToList();

                response.StatusCode = "200";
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
    /// Matches case-insensitively on Name at any depth of the trees; with no match it returns null,
    /// not an empty list.
    /// </summary>
    private static List<ItemDto> FilterByQWord(IList<ItemDto> items, string qWord)
    {
        var filteredNodes = Descendants(items).Where(x => x.Name.ToLowerInvariant().Contains(qWord.ToLowerInvariant()));

        if (filteredNodes.Any())
        {
            return IncludeParentHierarchy(filteredNodes.ToList(), items);
        }
        return null;
    }

    private static List<ItemDto> IncludeParentHierarchy(List<ItemDto> matchedNodes, IList<ItemDto> items)
    {
        // Collects the distinct ancestor ids of all matched nodes.
        var ids = new List<int>();
        if (matchedNodes != null && matchedNodes.Any())
        {
            foreach (var node in matchedNodes)
            {
                node.ChildItemFetched = true;
                var lstIds = node.ParentHierarchy;
                // ParentHierarchy is read as '|'-separated ancestor ids with an optional trailing
                // separator: "3|7|" trims to "3|7" and yields 3 and 7; each piece must parse as an
                // int or Convert.ToInt32 throws.
                lstIds = lstIds.TrimEnd('|');
                foreach (var stringElement in lstIds.Split('|'))
                {
                    var intElement = Convert.ToInt32(stringElement);
                    if (!ids.Any(x => x == intElement))
                    {
                        ids.Add(intElement);
                    }
                }
            }
            // Ancestors are searched in the full trees before any ChildItems are cleared, so an
            // ancestor lying under another matched node is still found.
            var parentHierarchyNode = Descendants(items).Where(x => ids.Contains(x.Id)).ToList();
            // Matched nodes lose their children, so unmatched descendants of a match are left out
            // of the result.
            foreach (var node in matchedNodes)
            {
                if (node.ChildItems != null)
                {
                    node.ChildItems.Clear();
                }
            }
            if (parentHierarchyNode.Any())
            {
                // Ancestors are emptied too and appended to the caller's matchedNodes list, so the
                // rebuild links only these nodes and each tree keeps just the paths down to
                // matches.
                foreach (var node in parentHierarchyNode.ToList())
                {
                    node.ChildItemFetched = true;
                    if (node.ChildItems != null)
                    {
                        node.ChildItems.Clear();
                    }
                    matchedNodes.Add(node);
                }
            }
            // The returned roots are sorted by Name.
            return BuildTreeAndReturnRootNodes(matchedNodes, items).OrderBy(obj => obj.Name).ToList();
        }
        return null;
    }

    /// <summary>
    /// Walks all nodes of the given trees depth-first with an explicit stack, yielding lazily;
    /// siblings come out in reverse list order, and each enumeration reads ChildItems as they are
    /// at that moment, including any clearing done earlier.
    /// </summary>
    private static IEnumerable<ItemDto> Descendants(IList<ItemDto> root)
    {
        var nodes = new Stack<ItemDto>(root.ToArray());
        while (nodes.Any())
        {
            ItemDto node = nodes.Pop();
            yield return node;
            if (node.ChildItems != null && node.ChildItems.Any())
            {
                foreach (ItemDto n in node.ChildItems)
                {
                    nodes.Push(n);
                }
            }
        }
    }

    private static List<ItemDto> BuildTreeAndReturnRootNodes(List<ItemDto> flatItems, IList<ItemDto> items)
    {
        // Keyed by Id; when an Id repeats, the first node with it serves as parent.
        var lookup = flatItems.ToLookup(i => i.Id);
        foreach (var item in flatItems)
        {
            // Items whose parent is not in flatItems are attached nowhere.
            if (item.ParentId != null && item.ParentId > 0)
            {
                var parent = lookup[(int)item.ParentId].FirstOrDefault();
                if (parent != null)
                {
                    if (parent.ChildItems == null)
                    {
                        parent.ChildItems = new List<ItemDto>();
                    }
                    // The Id check keeps a child from being added twice when it appears more than
                    // once in flatItems.
                    if (!parent.ChildItems.Any(x => x.Id == item.Id))
                    {
                        parent.ChildItems.Add(item);
                        // Re-sorting after each insert keeps children in the ItemSequence order
                        // set in Get.
                        parent.ChildItems = parent.ChildItems.OrderBy(o => o.ItemSequence).ToList();
                    }
                }
            }
        }

        foreach (var item in flatItems)
        {
            // Nodes are shared objects, so this finds the node in the trees and sets
            // ChildItemFetched back to false for any node with HasChildren, undoing the true set
            // in IncludeParentHierarchy.
            var data = Descendants(items).FirstOrDefault(obj => obj.Id == item.Id);
            if (data != null && data.HasChildren)
            {
                data.ChildItemFetched = false;
            }
        }

        // Only nodes with a null or 0 ParentId are returned as roots.
        return flatItems.Where(i => i.ParentId == null || i.ParentId == 0).ToList();
    }
    #region get Item with ItemProperty

    /// <summary>
    /// create items with item property based on MetaItemId & MetaItemPropertyId 
    /// </summary>
    /// <param name="request"></param>
    /// <param name="Culture"></param>
    /// <returns></returns>
    public ItemWithItemPropertyResponse Get(ItemListWithPropertiesByMetaItemRequest request, string Culture = "")
    {
        ItemWithItemPropertyResponse response = new ItemWithItemPropertyResponse();
        try
        {
            if (ValidateMetaItemRequest(request.Id, response))
            {
                // As in the other Get, items carrying a Deleted status entry are excluded.
                var repoItems = _itemRepository.GetItemsByMetaItem(request.Id, false).Where(w => !this.GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted))).ToList();

                var allWords = new List<Word>();
                var allPropertiesAndWord = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItemId(request.Id).ToList();
                // Properties without a category (null or 0) and those with one are split; from
                // both only the Name word is used, and its Value becomes a column name.
                var allProperties = allPropertiesAndWord.Where(o => o.CategoryId == null || o.CategoryId == 0).ToList();
                var propertyHeaders = allPropertiesAndWord.Where(o => (o.CategoryId != null) && (o.CategoryId > 0)).ToList();

                var wordIds = new List<int>();
                foreach (var i in allProperties)
                {
                    foreach (var j in i.Words)
                    {
                        if (Convert.ToInt32(j.WordId) > 0 && j.WordPurpose == (int)WordPurpose.Name)
                        {
                            wordIds.Add(Convert.ToInt32(j.WordId));
                        }
                    }
                }

                if (wordIds.Count > 0)
                {
                    allWords = this.GetWords(wordIds);
                    // Uncategorised names are sorted by Value and category names are appended
                    // unsorted after them, so columns run Id, the requested property, sorted
                    // property names, then category names.
                    allWords = allWords.OrderBy(o => o.Value).ToList();
                }

                wordIds = new List<int>();
                foreach (var i in propertyHeaders)
                {
                    foreach (var j in i.Words)
                    {
                        if (Convert.ToInt32(j.WordId) > 0 && j.WordPurpose == (int)WordPurpose.Name)
                        {
                            wordIds.Add(Convert.ToInt32(j.WordId));
                        }
                    }
                }
                if (wordIds.Count > 0)
                {
                    IList<Word> words = this.GetWords(wordIds);
                    allWords.AddRange(words);
                }

                var items = MapItems(repoItems, request.IncludeChildItems, -1, false, 1, Culture, true, false, false, "", null, null, true).OrderBy(o => o.Name).ToList();
                for (var i = 0; i < items.Count; i++)
                {
                    items[i].ItemSequence = (i + 1);
                }
                var filteredItems = items;
                // DataTable column names must be unique, so two words with the same Value make
                // Columns.Add throw and the request ends as a 500.
                DataTable dt = new();
                dt.Columns.Add(new DataColumn("Id"));
                // This column holds each item's display name, so a word equal to PropertyName
                // (case-insensitive) is not added again below.
                dt.Columns.Add(new DataColumn(request.PropertyName));
                foreach (var o in allWords)
                {
                    if (o != null && !o.Value.ToLower().Equals(request.PropertyName.ToLower()))
                    {
                        dt.Columns.Add(new DataColumn(o.Value));
                    }
                }
                // With no items, a single row with Id 0 is added so the table is not empty.
                if (filteredItems.Count <= 0)
                {
                    var rowTemp = dt.NewRow();
                    dt.Rows.Add(rowTemp);
                    rowTemp["Id"] = 0;
                }

                // Rows are ordered by DisplayName, falling back to Name when it is empty; the same
                // value fills the PropertyName column.
                foreach (var filteredItem in filteredItems.OrderBy(obj => string.IsNullOrEmpty(obj.DisplayName) ? obj.Name : obj.DisplayName))
                {
                    var row = dt.NewRow();
                    dt.Rows.Add(row);
                    row["Id"] = filteredItem.Id;
                    row[request.PropertyName] = string.IsNullOrEmpty(filteredItem.DisplayName) ? filteredItem.Name : filteredItem.DisplayName;

                    foreach (var itemProperty in filteredItem.ItemProperties)
                    {
                        // A property sharing the requested name is skipped, since that column
                        // already holds the display name.
                        if (itemProperty.MetaItemProperty != null && string.Compare(itemProperty.MetaItemProperty.Name, request.PropertyName, true) == 0)
                        {
                            continue;
                        }
                        // For value types in GetObjectPropertyValueTypes, linked item names are
                        // joined with ';': items A and B give "A;B", and no items give an empty
                        // string.
                        if ((itemProperty.MetaItemProperty != null) && GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), itemProperty.MetaItemProperty.ValueType.ToString())))
                        {
                            string objItems = string.Empty;
                            foreach (var item in itemProperty.PropertyValueItems)
                            {
                                if (string.IsNullOrEmpty(objItems))
                                {
                                    objItems = item.Name;
                                }
                                else
                                {
                                    objItems = objItems + ";" + item.Name;
                                }
                            }
                            // Assigning to a column the table lacks throws, so each property name
                            // must match one of the word columns.
                            row[itemProperty.MetaItemProperty.Name] = objItems;
                        }
                        else
                        {
                            string value = itemProperty.PropertyValueWord;
                            // Values of a property whose value type converts to 13 are written as
                            // "*****" instead of the stored word.
                            if (itemProperty.MetaItemProperty != null && (int)Enum.Parse(typeof(MetaItemPropertyValueType), itemProperty.MetaItemProperty.ValueType.ToString()) == 13)
                            {
                                value = "*****";
                            }
                            if (itemProperty.MetaItemProperty != null)
                            {
                                row[itemProperty.MetaItemProperty.Name] = value;
                            }
                        }
                    }
                }

                // Only the Id column is flagged as key, compared case-insensitively.
                response.Data = ConvertDataTabletoString(dt);
                response.Columns = new List<ItemObjectColumn>();
                foreach (DataColumn column in dt.Columns)
                {
                    var isKey = string.Compare(column.ColumnName, "Id", true) == 0 ? true : false;
                    response.Columns.Add(new()
                    {
                        Name = column.ColumnName,
                        isKey = isKey
                    });
                }
                response.StatusCode = "200";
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
    #endregion

    /// <summary>
    ///  to add belongs to property
    /// </summary>
    /// <param name="sourceItem"></param>
    /// <param name="allItems"></param>
    /// <returns></returns>
    private void SetBelongsTo(ItemDto sourceItem, Item parentItem, List<Item> allItems, List<Word> allWords)
    {
        // The first call starts from the DTO's parent; recursive calls pass the ancestor just
        // handled and continue from that ancestor's parent.
        var parentId = parentItem == null ? sourceItem.ParentId : parentItem.ParentId;
        if (parentId > 0)
        {
            // ExtraHeaders is created whenever the parent id is positive, even when that parent is
            // not found in allItems.
            if (sourceItem.ExtraHeaders == null)
            {
                sourceItem.ExtraHeaders = new();
            }

            var repoItem = allItems.FirstOrDefault(x => x.Id == parentId);
            if (repoItem != null)
            {
                // The ancestor needs a Name word present in allWords, otherwise First throws.
                var wordId = repoItem.Words.First(x => x.WordPurpose == (int)WordPurpose.Name).WordId;
                var parentName = allWords.First(x => x.Id == wordId).Value;
                // Each step prepends: parent "Dept" with grandparent "Site" gives "Dept" first,
                // then "Site -> Dept", so the header reads from the top ancestor down.
                if (sourceItem.ExtraHeaders.ContainsKey("Belongs_To"))
                {
                    sourceItem.ExtraHeaders["Belongs_To"] = parentName + " -> " + sourceItem.ExtraHeaders["Belongs_To"];
                }
                else
                {
                    sourceItem.ExtraHeaders.Add("Belongs_To", parentName);
                }
                // Recursion ends when the ancestor has no positive parent or its parent is not in
                // allItems.
                if (repoItem.ParentId > 0)
                {
                    this.SetBelongsTo(sourceItem, repoItem, allItems, allWords);
                }
            }
        }
    }

    /// <summary>
    /// Loads the ancestors of the given items that belong to the given meta item levels, with
    /// their words: the parents of the items, then the parents of those, one step up each time,
    /// until no parent is found on those levels.
    /// </summary>
    private List<Item> GetHeirarchyQuery(List<Item> items, List<MetaItem> levels)
    {
        // All items of the parent levels are loaded once and searched in memory on each step.
        var levelItems = _itemRepository.GetItemsByMetaItems(levels.Select(l => l.Id).ToList()).ToList();
        var result = new List<Item>();
        // Starts from the distinct positive parent ids of the given items.
        var parentIds = items.Where(i => i.ParentId > 0).Select(i => i.ParentId.Value).Distinct().ToList();
        while (parentIds.Count > 0)
        {
            // Items already in result are skipped, so the loop ends even if parent links form a
            // cycle; ids not found on those levels simply end their chain.
            var parents = levelItems.Where(i => parentIds.Contains(i.Id) && !result.Contains(i)).ToList();
            result.AddRange(parents);
            parentIds = parents.Where(i => i.ParentId > 0).Select(i => i.ParentId.Value).Distinct().ToList();
        }
        return result;
    }

    #endregion
}
