/*
 * Turns repository item records into item DTOs and maintains item words. MapItems gathers the word
 * ids of all input items, loads those words, the item versions and (optionally) the item
 * properties in batches, and then builds one ItemDto per item from these preloaded lists. Child
 * items come from GetChildItems1, which receives the next level number and a parent hierarchy
 * extended with the current id. Item levels and "A->B->C" hierarchy strings are found by walking
 * ParentId links one repository read at a time. AddItemWord and UpdateItemWord write new words,
 * and a new item version is added when a Name word is added.
 */
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ItemActions
{
    public partial class ItemAction : AbstractAction
    {
        public List<ItemDto> MapItems(List<Item> repoItems, bool includeChildItems = true,
            int versionNumber = -1, bool includeDeleted = false, int Level = 1, string Culturev = "", bool includeProperties = false, bool fetchValidated = false,
            bool isNeedForXml = false, string qWord = "", String parentHierarchy = null, List<MetaItem>? allMetaItems = null, bool getChildItemJson = true)
        {
            List<ItemDto> items = new List<ItemDto>();

            try
            {
                // A missing hierarchy starts at "0", so a root item's children receive "0|<id>".
                if (string.IsNullOrEmpty(parentHierarchy)) parentHierarchy = "0";
                // A list holding only a single null entry is treated like an empty list and yields
                // no DTOs.
                if (repoItems.Count == 0 || (repoItems.Count == 1 && repoItems[0] == null))
                {
                    items = new List<ItemDto>();
                }
                else
                {
                    // Word ids are collected for all items up front so the words are loaded in a
                    // few batched calls rather than once per item.
                    List<int> wordIds = new List<int>();
                    foreach (var item in repoItems)
                    {
                        foreach (var itemWord in item.Words)
                        {
                            wordIds.Add(itemWord.WordId);
                        }
                        if (item.MetaItemWordId > 0)//This is Signification Name Word Id
                        {
                            wordIds.Add(item.MetaItemWordId);
                        }
                    }

                    //Get all words
                    List<Word> words = GetWords(wordIds);

                    //Get item versions of all the items
                    List<ItemVersion> itemVersions = new List<ItemVersion>();
                    // Versions are requested recordCount item ids at a time, and all batches are
                    // merged into one list that is searched per item below.
                    for (int i = 0; i < repoItems.Count; i = i + recordCount)
                    {
                        List<int> itemids = repoItems.Skip(i).Take(recordCount).Select(item => item.Id).ToList();
                        IEnumerable<ItemVersion> versions = _itemVersionRepository.GetVersionByItemIds(itemids);
                        itemVersions.AddRange(versions);
                    }

                    List<ItemPropertyDto> properties = new List<ItemPropertyDto>();
                    // Properties are loaded and mapped only on request; each item later takes its
                    // own subset by ItemId.
                    if (includeProperties)// Fetch properties of the item
                    {
                        List<ItemProperty> itemProperties = GetItemPropertiesByItemIds(repoItems.Select(item => item.Id).ToList());
                        if (itemProperties.Any())
                            properties = itemPropertyAction.MapItemProperties(itemProperties, repoItems).ToList();
                    }

                    foreach (Item repoItem in repoItems)
                    {
                        //Mathch version dto object if it is not null then only set the matching properties
                        ItemVersionDto versionDto = new ItemVersionDto();
                        //if XML conversion call then  versionDto is not needed 
                        if (!isNeedForXml)
                        {
                            // With a positive versionNumber, the last loaded version with that
                            // exact number is used. Otherwise the last loaded version for the item
                            // is used, in the order the repository returned them. If nothing
                            // matches, the empty ItemVersionDto stays.
                            var version = versionNumber > 0 ? itemVersions.Where(obj => obj.ItemId == repoItem.Id && obj.VersionNumber == versionNumber).LastOrDefault() : itemVersions.Where(obj => obj.ItemId == repoItem.Id).LastOrDefault();
                            if (version != null)
                            {
                                versionDto = new ItemVersionDto()
                                {
                                    Id = version.Id,
                                    ItemId = version.ItemId,
                                    VersionNumber = version.VersionNumber,
                                    ItemWordId = version.ItemWordId
                                };
                            }
                        }

                        String name = String.Empty;
                        Int32 exportId = 0;
                        bool isNameValidated = false;
                        // Takes the last Name word whose status list has no Deleted entry. If its
                        // word is not among the loaded words, name and exportId stay empty and
                        // zero.
                        ItemWord nameWord = repoItem.Words.LastOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name && !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted)));
                        if (nameWord != null)
                        {
                            Word wordDetails = words.FirstOrDefault(obj => obj.Id == nameWord.WordId);
                            if (wordDetails != null)
                            {
                                name = wordDetails.Value;
                                exportId = wordDetails.ExportId;
                                // The name counts as validated when any status entry of the chosen
                                // item word is Validated.
                                isNameValidated = GetDtoListObject<StatusDto>(nameWord.Status).Any(ws => ws.Status.Equals((int)WordStatus.Validated));
                            }
                        }
                        // Short name, description and display name use the same rule: the last
                        // non-deleted word of that purpose, or an empty string.
                        ItemWord shortNameWord = repoItem.Words.LastOrDefault(obj => obj.WordPurpose == (int)WordPurpose.ShortName && !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted)));
                        String shortName = String.Empty;
                        if (shortNameWord != null)
                        {
                            Word wordDetails = words.FirstOrDefault(obj => obj.Id == shortNameWord.WordId);
                            if (wordDetails != null)
                            {
                                shortName = wordDetails.Value;
                            }
                        }

                        ItemWord descriptionWord = repoItem.Words.LastOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Description && !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted)));
                        String description = String.Empty;
                        if (descriptionWord != null)
                        {
                            Word wordDetails = words.FirstOrDefault(obj => obj.Id == descriptionWord.WordId);
                            if (wordDetails != null)
                            {
                                description = wordDetails.Value;
                            }
                        }

                        ItemWord displayNameWord = repoItem.Words.LastOrDefault(obj => obj.WordPurpose == (int)WordPurpose.DisplayName && !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted)));
                        String displayName = String.Empty;
                        if (displayNameWord != null)
                        {
                            Word wordDetails = words.FirstOrDefault(obj => obj.Id == displayNameWord.WordId);
                            if (wordDetails != null)
                            {
                                displayName = wordDetails.Value;
                            }
                        }

                        // The item's meta item style is the default. It is replaced by the style
                        // of the cloned meta item only when allMetaItems is given, the item's meta
                        // item has a ClonedMetaItemId and that clone is found in the list.
                        string style = repoItem.MetaItemStyle;
                        if (allMetaItems != null)
                        {
                            var currentMetaItem = allMetaItems.FirstOrDefault(obj => obj.Id == repoItem.MetaItemId);
                            if (currentMetaItem != null && currentMetaItem.ClonedMetaItemId is not null)
                            {
                                var clonedMetaItem = allMetaItems.FirstOrDefault(obj => obj.Id == currentMetaItem.ClonedMetaItemId.Value);
                                if (clonedMetaItem != null)
                                    style = clonedMetaItem.Style;
                            }
                        }
                        //Item Style Information
                        var styleDetails = styleAction.GetStyleDetails(repoItem.Style, style, isNeedForXml);

                        //item hierarchy level number
                        int itemLevelNo = 1;
                        // A null or zero ParentId means a top-level item at level 1. A positive
                        // ParentId walks up the ancestors with GetItemLevel. Only a negative
                        // ParentId falls through to the passed-in Level.
                        if (repoItem.ParentId == null) { itemLevelNo = 1; }
                        else if (repoItem.ParentId != null && repoItem.ParentId == 0) { itemLevelNo = 1; }
                        else if (repoItem.ParentId != null && repoItem.ParentId > 0) { itemLevelNo = GetItemLevel(repoItem.Id, 1); }
                        else itemLevelNo = Level;

                        //Label of item
                        CultureData? displayLabel = null;
                        // The label comes from the culture data of the item's first word, whatever
                        // its purpose, in the requested culture.
                        if (repoItem.Words != null && repoItem.Words.Count > 0)
                        {
                            displayLabel = _cultureDataRepository.GetCultureDataByWordId(repoItem.Words[0].WordId, Culturev);
                        }

                        List<ItemPropertyDto>? itemProperties = null;
                        if (includeProperties)
                        {
                            itemProperties = properties.Where(obj => obj.ItemId == repoItem.Id).ToList();
                        }

                        //Item Dto
                        var repoItemDto = new ItemDto
                        {
                            Id = repoItem.Id,
                            Name = name,
                            ShortName = shortName,
                            Description = description,
                            DisplayName = displayName,
                            SignificantName = repoItem.MetaItemWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoItem.MetaItemWordId)?.Value ?? string.Empty : string.Empty,
                            SignificantWordId = repoItem.MetaItemId,
                            MetaItemId = repoItem.MetaItemId,
                            ParentId = repoItem.ParentId,
                            Image = styleDetails.Image != null ? styleDetails.Image : new ImageDto(),
                            Color = styleDetails.Color != null ? styleDetails.Color : string.Empty,
                            BorderColor = styleDetails.BorderColor != null ? styleDetails.BorderColor : string.Empty,
                            Shape = styleDetails.Shape != null ? styleDetails.Shape : new ShapeDto(),
                            Style = repoItem.Style != null ? repoItem.Style : string.Empty,
                            Status = GetDtoListObject<StatusDto>(repoItem.Status),
                            ChildItems = includeChildItems ? GetChildItems1(
                                repoItem.Id,
                                includeDeleted,
                                itemLevelNo + 1,
                                includeProperties,
                                fetchValidated,
                                qWord,
                                string.Format("{0}|{1}", parentHierarchy, repoItem.Id),
                                allMetaItems,
                                getChildItemJson)
                            : new List<ItemDto>(),
                            ItemJson = repoItem.ItemJSON,
                            Version = versionDto,
                            Sequence = repoItem.Sequence,
                            Level = itemLevelNo,
                            IsHistoric = repoItem.IsHistoric,
                            HasChildren = repoItem.ChildItems.Count > 0,
                            Label = displayLabel != null && displayLabel.Label != null ? displayLabel.Label.Trim() : string.Empty,
                            ItemProperties = itemProperties,
                            ExportId = exportId,
                            IsNameValidated = isNameValidated,
                            MetaItemTypeName = !string.IsNullOrEmpty(repoItem.MetaItemTypeName) ? repoItem.MetaItemTypeName : string.Empty,
                            ParentHierarchy = parentHierarchy,
                            IsRecursive = repoItem.IsRecursive
                        };

                        // Each DTO's ParentHierarchy is the hierarchy passed in, without its own
                        // id; only its children get the id appended. HasChildren reflects
                        // repoItem.ChildItems even when child mapping is turned off.
                        items.Add(repoItemDto);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in mapping discards every DTO built so far, so the caller gets an
                // empty list instead of a partial one.
                Logger.Error(ex);
                items = new List<ItemDto>();
            }
            return items;
        }

        /// <summary>
        /// Ids are grouped by the total digit length of their decimal text, not by count. A batch
        /// is sent when the running length exceeds recordCount or the last id is reached, and the
        /// id that crosses the limit is part of that batch. With recordCount 5 and ids 123, 45,
        /// 6789, the length runs 3, 5, 9, so a single call gets all three. An empty list makes no
        /// repository call.
        /// </summary>
        private List<ItemProperty> GetItemPropertiesByItemIds(List<int> wordIds)
        {
            List<int> propIds = new List<int>();
            List<ItemProperty> itemProperties = new List<ItemProperty>();
            int count = 0;
            int lastIndex = 0;

            for (var i = 0; i < wordIds.Count; i++)
            {
                count = count + wordIds[i].ToString().Length;
                if (count > recordCount || i == wordIds.Count - 1)
                {
                    propIds = wordIds.Skip(lastIndex).Take(i + 1 - lastIndex).ToList();
                    IEnumerable<ItemProperty> item1 = _itemPropertyRepository.GetPropertiesByItemIds(propIds, false, false);
                    itemProperties.AddRange(item1);
                    lastIndex = i + 1;
                    count = 0;
                }
            };
            return itemProperties;
        }
        /// <summary>
        /// Batches word ids by the same digit-length rule as GetItemPropertiesByItemIds and merges
        /// the results of every GetAllWords call.
        /// </summary>
        private List<Word> GetWords(List<int> wordIds)
        {
            List<int> wrodIDs = new List<int>();
            List<Word> words = new List<Word>();
            int count = 0;
            int lastIndex = 0;

            for (var i = 0; i < wordIds.Count; i++)
            {
                count = count + wordIds[i].ToString().Length;
                if (count > recordCount || i == wordIds.Count - 1)
                {
                    wrodIDs = wordIds.Skip(lastIndex).Take(i + 1 - lastIndex).ToList();
                    IEnumerable<Word> word1 = _wordRepository.GetAllWords(wrodIDs);
                    words.AddRange(word1);
                    lastIndex = i + 1;
                    count = 0;
                }
            };
            return words;
        }

        /// <summary>
        /// Counts levels by reading each item's ParentId and recursing while the parent is positive
        /// and differs from the current id. For item 30 under 20 under a root with ParentId 0, a
        /// call with (30, 1) goes to (20, 2) and returns 2. An item that is its own parent stops
        /// the walk.
        /// </summary>
        private int GetItemLevel(int? itemId, int cntLevel)
        {
            int? parentId = 0;
            if (itemId != null && itemId > 0)
            {
                parentId = _itemRepository.GetById(itemId.Value).ParentId;
            }
            if (parentId != null && parentId > 0 && parentId != itemId.Value)
            {
                cntLevel += 1;
                return GetItemLevel(parentId, cntLevel);
            }
            else
                return cntLevel;
        }
        /// <summary>
        /// Prepends each ancestor's Name word and "-&gt;" while walking up the ParentId links,
        /// under the same stop rule as GetItemLevel. Starting with "Leaf" under "Mid" under root
        /// "Top" gives "Mid-&gt;Leaf" and then "Top-&gt;Mid-&gt;Leaf".
        /// </summary>
        public string GetItemHirarchy(int? itemId, string itemHirarchy)
        {
            int? parentId = 0;
            if (itemId != null && itemId > 0)
            {
                parentId = _itemRepository.GetById(itemId.Value).ParentId;
            }
            if (parentId != null && parentId > 0 && parentId != itemId.Value)
            {
                itemHirarchy = "->" + itemHirarchy;
                itemHirarchy = GetItemWordValue(parentId.Value, WordPurpose.Name) + itemHirarchy;
                return GetItemHirarchy(parentId, itemHirarchy);
            }
            else
                return itemHirarchy;
        }
        /// <summary>
        /// A null item yields an empty BaseItemDto. Otherwise the name is the value of the word
        /// linked by the item's Name ItemWord, or empty when there is none.
        /// </summary>
        private BaseItemDto MapBaseItem(Item repoItem)
        {
            try
            {
                if (repoItem == null)
                {
                    return new BaseItemDto();
                }
                ItemWord itemWord = GetItemWord(repoItem.Id, WordPurpose.Name, -1);
                string name = itemWord != null && itemWord.WordId > 0 ? _wordRepository.GetById(itemWord.WordId).Value : String.Empty;

                BaseItemDto item = new BaseItemDto()
                {
                    Id = repoItem.Id,
                    Name = name,
                };
                return item;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new ItemDto();
            }
        }

        /// <summary>
        /// The significant name is the last Name word of the item's meta item. When the input
        /// repeats an Id, only the first occurrence is kept.
        /// </summary>
        private List<ItemDto> MapItemFetchedWithName(List<Item> applicationItems)
        {
            List<ItemDto> items = new List<ItemDto>();
            try
            {
                foreach (var spItem in applicationItems)
                {
                    string name = spItem.Name;
                    string significantName = String.Empty;

                    List<MetaItemWord> metaItemWord = _metaItemWordRepository.GetByMetaItemId_WithWord(spItem.MetaItemId).ToList();
                    if (metaItemWord != null)
                    {
                        MetaItemWord nameWord = metaItemWord.Where(w => w.WordPurpose == (int)WordPurpose.Name).LastOrDefault();
                        if (nameWord != null)
                        {
                            significantName = nameWord.Word.Value;
                        }
                    }

                    ItemDto item = new ItemDto()
                    {
                        Id = spItem.Id,
                        MetaItemId = spItem.MetaItemId,
                        Name = name,
                        ParentId = spItem.ParentId,
                        SignificantName = significantName,
                    };
                    if (!items.Any(obj => obj.Id == spItem.Id))
                    {
                        items.Add(item);
                    }
                }

                return items;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new List<ItemDto>();
            }
        }

        /// <summary>
        /// BelongsTo is the full ancestor path ending in the item's own name, built with one
        /// repository read per ancestor.
        /// </summary>
        private List<FirstLevelItemDto> MapFirstLevelItems(IList<Item> applicationItems)
        {
            List<FirstLevelItemDto> repoItems = new List<FirstLevelItemDto>();
            foreach (var spItem in applicationItems)
            {
                string name = spItem.Name;
                string belongsTo = GetItemHirarchy(spItem.Id, name);
                FirstLevelItemDto repoItem = new FirstLevelItemDto()
                {
                    Id = spItem.Id,
                    MetaItemId = spItem.MetaItemId,
                    Name = name,
                    BelongsTo = belongsTo,
                    ParentId = spItem.ParentId
                };
                repoItems.Add(repoItem);
            }
            return repoItems;
        }

        /// <summary>
        /// An empty or null wordValue adds nothing. The new ItemWord starts with Created status and
        /// points at the word returned by CreateUpdateWord.
        /// </summary>
        private void AddItemWord(string wordValue, int itemId, WordPurpose wordPurpose, int metaItemId, int semanticWordId, bool addValidationStatus = false)
        {
            //Add new item word
            if (!String.IsNullOrEmpty(wordValue))
            {
                ItemWord semItemWord = _itemWordRepository.Add(new ItemWord
                {
                    ItemId = itemId,
                    WordPurpose = (int)wordPurpose,
                    Status = GetEntityStatusJson(EntityStatus.Created),
                    WordId = CreateUpdateWord(wordValue, semanticWordId, _wordRepository)
                });
                // Only Name words can get the Validated status appended and always create a new
                // item version, numbered by GetNextVersionNumber for that item.
                if (wordPurpose == WordPurpose.Name)
                {
                    if (addValidationStatus)
                    {
                        semItemWord.Status = AppendAndGetWordStatusJson(WordStatus.Validated, semItemWord.Status);
                        _itemWordRepository.Update(semItemWord);
                    }
                    //Create item version
                    _itemVersionRepository.Add(new ItemVersion
                    {
                        ItemId = semItemWord.ItemId,
                        ItemWordId = semItemWord.Id,
                        VersionNumber = _itemVersionRepository.GetNextVersionNumber(semItemWord.ItemId)
                    });
                }
            }
        }

        /// <summary>
        /// The word is replaced only when the stored value differs from wordValue by an exact,
        /// case-sensitive comparison. When updateExportId is set, the export id step runs even if
        /// nothing was replaced.
        /// </summary>
        private void UpdateItemWord(string wordValue, int itemId, WordPurpose wordPurpose, int metaItemId, bool updateExportId = false)
        {
            if (!GetItemWordValue(itemId, wordPurpose).Equals(wordValue))
            {
                DeleteAndAddItemWord(wordValue, itemId, wordPurpose, metaItemId);
            }
            if(updateExportId)
                SetSameExportId(itemId, wordPurpose);
        }
    }
}
