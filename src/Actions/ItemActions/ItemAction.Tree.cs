/*
 * Builds item lists for a meta item, mostly as a tree. GetItemsTree loads the items of a meta item
 * and its child meta items, splits them into roots and children by whether their parent was loaded
 * too, and passes both to MapTreeItems. MapTreeItems maps each item to an ItemDto and calls
 * GetChildItems2 for its children, which calls MapTreeItems again, so the two recurse level by
 * level over one shared child list. Get(PublishedItemsRequest) returns a flat, name-ordered list
 * of published items, and Get(ItemListByMetaItemAndCloneRequest) joins the results of the
 * per-meta-item Get overload for a meta item and its clones. Errors are logged; the public methods
 * turn them into status "500" responses, and the mapping methods turn them into empty lists.
 */
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TestSyncLibrary.Actions.ItemActions
{
    public partial class ItemAction : AbstractAction
    {
        #region Get
        /// <summary>
        /// GetItemsTree
        /// </summary>
        /// Get Items by MetaItem and create tree structure
        /// <param name="request">object of ItemListByMetaItemRequest class</param>
        /// <returns>object of ItemListResponse class</returns>
        public ItemListResponse GetItemsTree(ItemListByMetaItemRequest request, string Culture="")
        {
            // ValidateMetaItemRequest and CheckPermissionOnMetaItem both receive this response, so
            // when either check fails, any status it holds comes from them; this method sets no
            // status on that path.
            ItemListResponse response = new ItemListResponse();
            try
            {
                if (ValidateMetaItemRequest(request.Id, response))
                {
                    bool hasPermission = CheckPermissionOnMetaItem(request, response);
                    // The tree is built when no meta item permission is required, or when it is
                    // required and granted; otherwise the response is returned as the checks left
                    // it.
                    if (!IsPermissionOnMetaItemRequired || hasPermission)
                    {
                        // Get all related items of the meta item; a Validated request loads none
                        // and gets an empty tree, as the flat list does.
                        IList<Item>? repoItems = new List<Item>();
                        Dictionary<int,int>? metaItemPaths = null;
                        List<Word> allMetaItemWords = new List<Word>();
                        List<MetaItem>? tenantMetaItems = null;

                        // Get all Images styles
                        List<Image>? metaItemStyles = _imageRepository.GetAll().ToList();
                        // This stays null and reaches GetStyleDetails as its shapes argument.
                        List<Shape>? tenantShapes = null;

                        if (!request.Validated)
                        {
                            // All meta items are loaded once and reused for child meta item ids,
                            // hierarchy levels, words and clone style lookups in MapTreeItems.
                            tenantMetaItems = _metaItemRepository.GetAllMetaItems().ToList();
                            var metaItemIds = GetMetaItemWithChildMetaItems(request.Id, tenantMetaItems).Select(obj => obj.Id).ToList();
                            // MapTreeItems indexes this dictionary by each root item's MetaItemId;
                            // a missing key throws there, and MapTreeItems then returns an empty
                            // list.
                            metaItemPaths = GetMetaItemPaths(request.Id, tenantMetaItems);
                            repoItems = _itemRepository.GetItemsWithWordByMetaItems(metaItemIds).ToList();
                            // ModifiedBy.Value throws when ModifiedBy is null, which the outer
                            // catch turns into a "500" response.
                            List<PermissionItem> permissions = _permissionItemRepository.GetByEmployeeItemId(request.ModifiedBy.Value).ToList();
                            if (IsPermissionOnMetaItemRequired && hasPermission)
                            {
                                // When permission is required and granted, only items directly
                                // under the requested meta item whose ids are not among the
                                // employee's permission items are kept, so items of child meta
                                // items are dropped.
                                repoItems = repoItems.Where(w => !permissions.Select(s => s.ItemId).ToList().Contains(w.Id) && w.MetaItemId == request.Id).ToList();
                            }
                            // The words of every meta item are flattened so MapTreeItems can
                            // resolve each item's SignificantName from its MetaItemWordId.
                            allMetaItemWords = tenantMetaItems.SelectMany(obj => obj.Words).Select(obj => obj.Word).ToList();
                        }

                        // An item counts as a child only if its parent was loaded too. Example:
                        // items 1 (no parent), 2 (parent 1) and 3 (parent 99, not loaded) give
                        // children {2}, and item 3 can still become a root.
                        var filteredChildRepoItems = repoItems.Where(w => w.ParentId.HasValue && repoItems.Select(s => s.Id).ToList().Contains(w.ParentId.Value)).ToList();
                        // Roots are the non-children of the requested meta item itself, so items
                        // of child meta items only appear nested under a loaded parent.
                        var filteredParentRepoItems = repoItems.Where(w => !filteredChildRepoItems.Select(s => s.Id).ToList().Contains(w.Id) && w.MetaItemId == request.Id).ToList();

                        // Level 1 is ignored when metaItemPaths is set, because levels then come
                        // from the meta item path. Roots are sorted by name, not by their meta
                        // item's sort type.
                        List<ItemDto> itemDtos = MapTreeItems(filteredParentRepoItems, 1, Culture, filteredChildRepoItems, null, metaItemPaths, allMetaItemWords, metaItemStyles, tenantShapes, tenantMetaItems).OrderBy(o => o.Name).ToList();
                        // ItemSequence is the 1-based position after the name sort.
                        for (int i = 0; i < itemDtos.Count; i++)
                        {
                            itemDtos[i].ItemSequence = i + 1;
                        }
                        response.Items = itemDtos;
                        response.Items = response.Items.Distinct().ToList();
                        response.StatusCode = "200";
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is appended to the resource prefix and returned to the
                // caller.
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Get
        /// </summary>
        /// Get all published items for menu
        /// <returns>object of ItemListResponse class</returns>
        public ItemListResponse Get(PublishedItemsRequest request)
        {
            ItemListResponse response = new ItemListResponse();
            try
            {
                List<Item> repoItems = _itemRepository.GetAllPublished().ToList();
                // Distinct runs after the name ordering and keeps the first occurrence of each
                // value, so the result stays in name order.
                List<ItemDto> dtos = MapItems(repoItems, true, -1, false, 1, "", true, false, false, "", null, null, true).OrderBy(o => o.Name).ToList().Distinct().ToList();
                response.Items = dtos;
                response.StatusCode = "200";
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
        #region Extra Functions
        /// <summary>
        /// MapTreeItems
        /// Map tree items
        /// </summary>
        /// <param name="repoItems">List of Item class</param>
        /// <param name="Level">int value to determine the level of an item</param>
        /// <param name="Culturev">culture code in string</param>
        /// <param name="childItems">all child items of parent meta items</param>
        /// <param name="parentHierarchy">string value to track items hierarchy</param>
        /// <param name="metaItemHierachyPath">level of each meta item in the hierarchy</param>
        /// <param name="allMetaItemWords">all words of parent meta items</param>
        /// <param name="metaItemStyles">all image styles</param>
        /// <param name="allShapes">all shapes</param>
        /// <param name="allMetaItems">all meta items</param>
        /// <returns>list of items</returns>
        public List<ItemDto> MapTreeItems(List<Item> repoItems, int Level = 1, string Culturev = "", List<Item>? childItems = null, string? parentHierarchy = null, Dictionary<int, int>? metaItemHierachyPath = null, List<Word>? allMetaItemWords = null, List<Image>? metaItemStyles = null, List<Shape>? allShapes = null, IList<MetaItem>? allMetaItems = null)
        {
            try
            {
                // "0" marks the top of the path. A root 5 gets "0", its child 8 gets "0|5", and
                // 8's children get "0|5|8".
                if (string.IsNullOrEmpty(parentHierarchy)){ parentHierarchy = "0"; }
                // An empty list ends the recursion through GetChildItems2.
                if (repoItems.Count == 0) { return new List<ItemDto>(); }
                List<Word> enitymetaItemWords = allMetaItemWords == null ? new List<Word>() : allMetaItemWords;
                List<ItemDto> dtos = new List<ItemDto>();
                foreach (var repoItem in repoItems)
                {
                    string name = string.Empty;
                    int exportId = 0;
                    bool isvalidateFlag = false;
                    // Retrieve the name of the item
                    var nameItemWord = repoItem.Words.LastOrDefault(obj => obj.WordPurpose == (int)TestSyncLibrary.Common.Enums.WordPurpose.Name);
                    if (nameItemWord != null && nameItemWord.Word != null)
                    {
                        name = nameItemWord.Word.Value;
                        exportId = nameItemWord.Word.ExportId;

                        // The name counts as validated when any status entry parsed from the name
                        // word's status equals WordStatus.Validated.
                        isvalidateFlag = this.GetDtoListObject<StatusDto>(nameItemWord.Status).Any(ws => ws.Status.Equals((int)TestSyncLibrary.Common.Enums.WordStatus.Validated));
                    }
                    var nameShortItemWord = repoItem.Words.LastOrDefault(obj => obj.WordPurpose == (int)TestSyncLibrary.Common.Enums.WordPurpose.ShortName);
                    string shortName = string.Empty;
                    if (nameShortItemWord != null)
                    {
                        var nameShortWord = nameShortItemWord.Word;
                        if (nameShortWord != null)
                        {
                            shortName = nameShortWord.Value;
                        }
                    }
                    var descriptionItemWord = repoItem.Words.LastOrDefault(obj => obj.WordPurpose == (int)TestSyncLibrary.Common.Enums.WordPurpose.Description);
                    string description = string.Empty;
                    if (descriptionItemWord != null)
                    {
                        var DescriptionWord = descriptionItemWord.Word;
                        if (DescriptionWord != null)
                        {
                            description = DescriptionWord.Value;
                        }
                    }
                    var displayItemWord = repoItem.Words.LastOrDefault(obj => obj.WordPurpose == (int)TestSyncLibrary.Common.Enums.WordPurpose.DisplayName);
                    string displayName = string.Empty;
                    if (displayItemWord != null)
                    {
                        var displayWord = displayItemWord.Word;
                        if (displayWord != null)
                        {
                            displayName = displayWord.Value;
                        }
                    }
                    // The style starts as the item's meta item style and may be replaced below.
                    var MetatemStyle = repoItem.MetaItemStyle;

                    // Use the style of the cloned meta item if there is one
                    if(allMetaItems != null)
                    {
                        var currentMetaItem = allMetaItems.FirstOrDefault(obj => obj.Id == repoItem.MetaItemId);
                        if (currentMetaItem != null)
                        {
                            if (currentMetaItem.ClonedMetaItemId != null)
                            {
                                var currentCloneMetaItem = allMetaItems.FirstOrDefault(obj => obj.Id == currentMetaItem.ClonedMetaItemId.Value);
                                if (currentCloneMetaItem != null)
                                {
                                    MetatemStyle = currentCloneMetaItem.Style;
                                }
                            }
                        }
                    }
                    
                    // The item's own style and the meta item style are resolved together; any null
                    // part of the result is replaced by an empty default in the dto below.
                    var styleDto = styleAction.GetStyleDetails(repoItem.Style, MetatemStyle, false, metaItemStyles, allShapes);

                    int levelIndex = 1;
                    // Only the top call from GetItemsTree passes a path dictionary; recursive
                    // calls pass null and use Level, which is the parent's level plus one.
                    // Example: a root whose meta item is at path level 2 has children at level 3
                    // and grandchildren at level 4.
                    if (metaItemHierachyPath != null) {levelIndex = metaItemHierachyPath[repoItem.MetaItemId]; }
                    else {levelIndex = Level; }

                    // SignificantName uses the null-forgiving operator, so a positive
                    // MetaItemWordId with no matching word throws, and the catch below empties
                    // this level. ChildItems is built by recursion before this dto is added.
                    ItemDto dto = new ItemDto
                    {
                        Id = repoItem.Id,
                        Name = name,
                        ShortName = shortName,
                        Description = description,
                        DisplayName = displayName,
                        SignificantName = repoItem.MetaItemWordId > 0 ? enitymetaItemWords.FirstOrDefault(obj => obj.Id == repoItem.MetaItemWordId)!.Value : string.Empty,
                        SignificantWordId = repoItem.MetaItemId,
                        MetaItemId = repoItem.MetaItemId,
                        ParentId = repoItem.ParentId,
                        Image = styleDto.Image != null ? styleDto.Image : new ImageDto(),
                        Color = styleDto.Color != null ? styleDto.Color : string.Empty,
                        BorderColor = styleDto.BorderColor != null ? styleDto.BorderColor : string.Empty,
                        Shape = styleDto.Shape != null ? styleDto.Shape : new ShapeDto(),
                        Style = repoItem.Style != null ? repoItem.Style : string.Empty,
                        Status = this.GetDtoListObject<StatusDto>(repoItem.Status),
                        ChildItems = GetChildItems2(repoItem.Id, levelIndex+1, childItems, $"{parentHierarchy}|{repoItem.Id}", allMetaItemWords, metaItemStyles, allShapes, allMetaItems),
                        ItemJson = repoItem.ItemJSON,
                        Sequence = repoItem.Sequence,
                        Level = levelIndex,
                        IsHistoric = repoItem.IsHistoric,
                        HasChildren = childItems != null && childItems.Any(i => i.ParentId == repoItem.Id),
                        Label = string.Empty,
                        ItemProperties = null,
                        ExportId = exportId,
                        IsNameValidated = isvalidateFlag,
                        MetaItemTypeName = !string.IsNullOrEmpty(repoItem.MetaItemTypeName) ? repoItem.MetaItemTypeName : string.Empty,
                        ParentHierarchy = parentHierarchy,
                        IsRecursive = repoItem.IsRecursive
                    };
                    // Dtos keep the input order; callers sort them afterwards.
                    dtos.Add(dto);
                };
                return dtos;
            }
            catch (Exception ex)
            {
                // One failing item discards the whole level, so the caller gets an empty list, for
                // example an empty ChildItems.
                Logger.Error(ex);
                return new List<ItemDto>();
            }
        }
        
        /// <summary>
        /// GetChildItems2
        /// Get child items of an item
        /// </summary>
        /// <param name="parentItemId">parent item id of an item</param>
        /// <param name="Level">level of the child items</param>
        /// <param name="childDBItems">all child items</param> 
        /// <param name="parentHierarchy">string value to track items hierarchy</param>
        /// <param name="allMetaItemWords">all words of parent meta items</param>
        /// <param name="metaItemStyles">all image styles</param>
        /// <param name="allShapes">all shapes</param>
        /// <param name="allMetaItems">all meta items</param>
        /// <returns>List of items</returns>
        public List<ItemDto> GetChildItems2(int parentItemId, int Level = 0, List<Item>? childDBItems = null, string parentHierarchy = null, List<Word>? allMetaItemWords = null, List<Image>? metaItemStyles = null, List<Shape>? allShapes = null, IList<MetaItem>? allMetaItems = null)
        {
            List<ItemDto> itemDtos = new List<ItemDto>();
            List<ItemDto> ChildItemDtos = new List<ItemDto>();
            try
            {
                // The full child list is filtered for direct children of parentItemId and then
                // passed on whole, so deeper levels can find their own children.
                List<Item> filteredChildRepoItems = childDBItems != null ? childDBItems.Where(i => i.ParentId == parentItemId).ToList() : new List<Item>();
                // A null path dictionary makes MapTreeItems use Level for these children, and the
                // culture is passed as empty.
                itemDtos.AddRange(MapTreeItems(filteredChildRepoItems, Level, "", childDBItems, parentHierarchy, null, allMetaItemWords, metaItemStyles, allShapes, allMetaItems));
            }
            catch (Exception ex)
            {
                // On failure itemDtos stays empty and an empty list is returned.
                Logger.Error(ex);
            }

            // Sort all child items
            if (itemDtos.Any())
            {
                // This query is deferred and is read again for each meta item checked below.
                var childMetaItemIds = itemDtos.Select(obj => obj.MetaItemId);

                if (allMetaItems != null)
                {
                    // Children are grouped by meta item in the order of allMetaItems, and children
                    // whose meta item is not in that list are not added. SortType 1 sorts a group
                    // by name and any other value by Sequence. Example: A (meta 10, sequence 2), B
                    // (meta 10, sequence 1) and C (meta 20), with meta 10 listed first and
                    // SortType 0, give B, A, C.
                    foreach (var childMetaItem in allMetaItems.Where(obj => childMetaItemIds.Contains(obj.Id)))
                    {
                        var childMetaItemChildItems = itemDtos.Where(obj => obj.MetaItemId == childMetaItem.Id);
                        if (childMetaItem.SortType == 1)
                        {
                            ChildItemDtos.AddRange(childMetaItemChildItems.OrderBy(obj => obj.Name));
                        }
                        else
                        {
                            ChildItemDtos.AddRange(childMetaItemChildItems.OrderBy(obj => obj.Sequence));
                        }
                    }
                }
                else
                {
                    // Without meta items, all children are sorted by Sequence alone.
                    ChildItemDtos = itemDtos.OrderBy(o => o.Sequence).ToList();
                }

                // ItemSequence is renumbered from 1 across the combined groups.
                for (int i = 0; i < ChildItemDtos.Count; i++)
                {
                    ChildItemDtos[i].ItemSequence = i + 1;
                }
            }
            return ChildItemDtos;
        }

        /// <summary>
        /// Returns the items of a meta item together with the items of each of its cloned meta
        /// items, as one flat list.
        /// </summary>
        public ItemListResponse Get(ItemListByMetaItemAndCloneRequest request, string Culture="")
        {
            ItemListResponse response = new ItemListResponse();
            try
            {
                if (ValidateMetaItemRequest(request.Id, response))
                {
                    // Get the meta item and its cloned meta items
                    MetaItem metaItem = _metaItemRepository.GetById(request.Id);

                    // Each returned entry's Id is added as a meta item id after the actual meta
                    // item, so its items come first in the result.
                    var clonedMetaItemWords = _metaItemRepository.GetCloneMetaItemOfActualMetaItem(metaItem.Id);
                    List<int> metaItemIds = new List<int>() { metaItem.Id };
                    if (clonedMetaItemWords.Any())
                    {
                        metaItemIds.AddRange(clonedMetaItemWords.Select(obj=>obj.Id));
                    }

                    bool isitem = false;
                    string errorMsg = string.Empty;
                    foreach(var metaItemId in metaItemIds)
                    {
                        // Each meta item gets its own request that copies the caller's options, so
                        // it goes through the same validation as a direct call.
                        ItemListByMetaItemRequest itemListRequest = new ItemListByMetaItemRequest()
                        {
                            Id = metaItemId,
                            IncludeChildItems = request.IncludeChildItems,
                            IncludeItemHeirarchy = request.IncludeItemHeirarchy,
                            QWord = request.QWord,
                            ModifiedBy = request.ModifiedBy,
                            Validated = request.Validated,
                            OrgId = request.OrgId,
                            TenantId = request.TenantId
                        };

                        var itemListResponse = Get(itemListRequest);
                        // errorMsg keeps only the message of the last failed call.
                        if (itemListResponse.StatusCode != "200")
                        {
                            errorMsg = itemListResponse.StatusMessage;
                        }

                        // Items from each successful call are appended in meta item order.
                        if(itemListResponse.StatusCode == "200")
                        {
                            isitem = true;
                            foreach(var item in itemListResponse.Items)
                            {
                                response.Items.Add(item);
                            }
                        }
                    }

                    // One successful call is enough for "200", even if others failed; only when
                    // every call fails does the response carry "500" and the last error message.
                    if (isitem)
                    {
                        response.StatusCode = "200";
                    }
                    else
                    {
                        response.StatusMessage = errorMsg;
                        response.StatusCode = "500";
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is appended to the resource prefix, as in the other public
                // methods.
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }
        #endregion
    }
}
