/*
 * Copies items together with the diagrams that start at them, and rewrites each diagram's JSON so
 * that node keys, item ids, link endpoints and relation ids point at the copies. The file also
 * offers lookups of items, meta items and their words by id, name and purpose. CopyWithDiagrams
 * clears the shared itemDictionary and itemRelationDictionary fields, runs CopyWithRelation, then
 * calls CopyDiagrams to clone every diagram whose start point is a source item. Each diagram's
 * JSON passes through CopyDiagramNodes, RepointDiagramNodesToCopies and CopyDiagramLinks in that
 * order, and all of them read those two maps from old id to new id. Most repository failures are
 * logged and turned into 0, empty or default results rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.DiagramActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ItemActions
{
    public partial class ItemAction : AbstractAction
    {

        /// <summary>
        /// Stores one word row for an item relation property, with status Created. An object-typed
        /// value is the id of another item, so it goes into ObjectItemId with no WordId. Any other
        /// value is turned into a word record first.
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
                    Status = GetWordStatusJson(WordStatus.Created)
                });
            }
            else
            {
                AddItemRelationPropertyWord(wordValue, itemRelationPropertyId, wordPurpose);
            }
        }

        /// <summary>
        /// CreateUpdateWord gives the word id for wordValue, and that id is linked to the property
        /// with the given purpose and a Created status.
        /// </summary>
        private void AddItemRelationPropertyWord(string wordValue, int itemRelationPropertyId, WordPurpose wordPurpose)
        {
            _irPropertyWordRepository.Add(new ItemRelationPropertyWord
            {
                ItemRelationPropertyId = itemRelationPropertyId,
                WordPurpose = (int)wordPurpose,
                Status = GetWordStatusJson(WordStatus.Created),
                WordId = CreateUpdateWord(wordValue, 1502, _wordRepository),
            });
        }

        private int GetWebMethodGroupMetaitemId(string metaitemName)
        {
            //WebMethodGroup nolu  metaId leri getiriyor. Burada en DOGRU olanın getirilmesi gerekiyor. 
            //Ancak status durumu dikkate alındığında dğoru değer bulunamıyor

            int metaitemId = 0;
            try
            {
                // Takes the first word whose value matches the name ignoring case. When none
                // matches, FirstOrDefault yields 0, so the next query looks for links to word id
                // 0.
                int relWordId = _wordRepository.GetAll().Where(w => w.Value.Equals(metaitemName, StringComparison.OrdinalIgnoreCase)).Select(w => w.Id).FirstOrDefault();
                // Keeps meta item word links that use the word as a Name and whose status list
                // holds no Deleted entry. Status is JSON that is parsed for each row.
                List<int> relMetaitemIdList = _metaItemWordRepository.GetAll().Where(miw => miw.WordPurpose.Equals((int)WordPurpose.Name) && miw.WordId.Equals(relWordId) && !GetDtoListObject<StatusDto>(miw.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted))).Select(mw => mw.MetaItemId).ToList();

                if (relMetaitemIdList.Count > 0)
                {
                    // Among the linked meta items, the first one with Type 1 is preferred.
                    metaitemId = _metaItemRepository.GetAll().Where(mi => mi.Type == 1 && relMetaitemIdList.Contains(mi.Id)).Select(mi => mi.Id).FirstOrDefault();
                }
                else
                {
                    metaitemId = _metaItemRepository.GetAll().Where(mi => relMetaitemIdList.Contains(mi.Id)).Select(mi => mi.Id).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers get 0 both on failure and when
                // nothing matches.
                TestSyncLibrary.Common.Logger.Error(ex);
            }

            return metaitemId;
        }

        /// <summary>
        /// Re-links the ItemMetaitemRelationPropertyId of item relation properties that point at
        /// newItemId. Each one is moved from a property on the source meta item to the matching
        /// property on the relation of wmgRelatedMetaitemId. It returns true unless an exception
        /// escapes the outer block, including when no WebMethodGroup meta item exists and nothing
        /// is changed.
        /// </summary>
        private bool MoveItemMetaitemRelations(int wmgRelatedMetaitemId, int newItemId, int sourceMetaItemId)
        {
            bool result = false;
            try
            {
                MetaItem wmgRelatedMetaitem = _metaItemRepository.GetById(wmgRelatedMetaitemId);
                // Relations are handled in ascending ItemId order.
                List<ItemMetaitemRelation> existingIMRList = _itemMetaitemRelationRepository.GetAllRelationByMetaItemId(wmgRelatedMetaitemId).OrderBy(obj => obj.ItemId).ToList();

                int webMetodMetaitemId = 0;
                // Finds the meta item named WebMethodGroup through its MetaItem-semantic word. The
                // rewiring below runs only when that lookup gives a positive id.
                int webMethodGroupWordId = _wordRepository.GetWordByValueAndSemanticId("WebMethodGroup", (int)SemanticWord.MetaItem).Select(s => s.Id).FirstOrDefault();
                if (webMethodGroupWordId > 0)
                {
                    MetaItem repoMetaitem = _metaItemRepository.GetMetaItemByWordId(webMethodGroupWordId, (int)WordPurpose.Name, 0, 1).FirstOrDefault();
                    if (repoMetaitem != null)
                    {
                        webMetodMetaitemId = repoMetaitem.Id;
                    }
                }

                if (webMetodMetaitemId > 0)
                {
                    foreach (ItemMetaitemRelation repoIMR in existingIMRList)
                    {

                        // Only an existing relation from the relation's item to the new item is
                        // processed. Items with no such relation are skipped.
                        ItemRelation systemRelForRepoIMR = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(repoIMR.ItemId, newItemId).FirstOrDefault();
                        if (systemRelForRepoIMR == null)
                        {
                            continue;
                        }
                        IEnumerable<ItemRelationProperty> newItemRelationProperties = _itemRelationPropertyRepository.GetIRPropertiesWithId(systemRelForRepoIMR.Id);
                        // These are the candidate target properties, and they belong to the meta
                        // item relation currently being processed.
                        IEnumerable<ItemMetaitemRelationProperty> exiIMRPropertiesOnCreatedIMR = _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationId(repoIMR.Id);

                        foreach (var item in newItemRelationProperties)
                        {
                            try
                            {
                                if (item.ItemMetaItemRelationPropertyId.HasValue)
                                {
                                    // Null and non-positive property ids are left untouched.
                                    if (item.ItemMetaItemRelationPropertyId.Value > 0)
                                    {
                                        ItemMetaitemRelationProperty repoIMRProperty = _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationIdWithWord(item.ItemMetaItemRelationPropertyId.Value, sourceMetaItemId).FirstOrDefault();
                                        if (repoIMRProperty != null)
                                        {
                                            // A target must match the source property on all four
                                            // of Name, CategoryId, ValueMetaItemId and ValueType.
                                            // If several match, the first one wins. If none
                                            // matches, the property keeps its old link.
                                            ItemMetaitemRelationProperty destIMRProperty = exiIMRPropertiesOnCreatedIMR.Where(obj => obj.Name == repoIMRProperty.Name && obj.CategoryId == repoIMRProperty.CategoryId && obj.ValueMetaItemId == repoIMRProperty.ValueMetaItemId && obj.ValueType == repoIMRProperty.ValueType).FirstOrDefault();
                                            if (destIMRProperty != null)
                                            {
                                                item.ItemMetaItemRelationPropertyId = destIMRProperty.Id;
                                                _itemRelationPropertyRepository.Update(item);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one property is logged and the loop moves on to the
                                // next property.
                                TestSyncLibrary.Common.Logger.Error(ex);
                            }
                        }
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
            }
            return result;
        }


        public bool IsItemExists(int itemId)
        {
            // Builds a DapperExtensions field predicate Id == itemId, so the check runs as a
            // database query.
            IFieldPredicate predicateInner = Predicates.Field<Item>(r => r.Id, Operator.Eq, itemId);
            return _itemRepository.Exists(predicateInner);
        }

        /// <summary>
        /// Returns the id of the first item with this name under the meta item. It returns 0 when
        /// there is none or when the lookup throws.
        /// </summary>
        public int GetItemIdByName(string itemName, int metaItemId)
        {
            try
            {
                int itemId = 0;
                var repoItem = _itemRepository.GetItemByNameAndMetaItemId(itemName, metaItemId).FirstOrDefault();
                if (repoItem != null)
                {
                    itemId = repoItem.Id;
                }
                return itemId;
            }
            catch (Exception e)
            {
                TestSyncLibrary.Common.Logger.Error(e);
                return 0;
            }
        }

        /// <summary>
        /// Returns the id of the first meta item with this name, or 0 when none is found or an
        /// error is logged.
        /// </summary>
        public int GeMetatItemIdByName(string metaItemName)
        {
            try
            {
                int metaItemId = 0;
                var repoMetaitem = _metaItemRepository.GetMetaItemByName(metaItemName).FirstOrDefault();
                if (repoMetaitem != null)
                {
                    metaItemId = repoMetaitem.Id;
                }
                return metaItemId;
            }
            catch (Exception e)
            {
                TestSyncLibrary.Common.Logger.Error(e);
                return 0;
            }
        }

        /// <summary>
        /// A positive itemWordId fetches that exact row and skips the status filter. Otherwise the
        /// result is the first word of the item for this purpose whose status history has no
        /// Deleted entry, or null if there is none.
        /// </summary>
        public ItemWord GetItemWord(int itemId, WordPurpose wordPurpose, int itemWordId = -1)
        {
            ItemWord result = null;
            if (itemWordId > 0)
            {
                result = _itemWordRepository.GetById(itemWordId);
            }
            else
            {
                result = _itemWordRepository.GetItemWordWithWordByItemAndPurpose(new List<int> { itemId }, (int)wordPurpose, false).Where(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted))).FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Same filter as the purpose branch of GetItemWord, but every non-deleted word is returned
        /// instead of the first one.
        /// </summary>
        public List<ItemWord> GetItemWords(int itemId, WordPurpose wordPurpose)
        {
            return _itemWordRepository.GetItemWordWithWordByItemAndPurpose(new List<int> { itemId }, (int)wordPurpose, false).Where(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted))).ToList();
        }

        /// <summary>
        /// Reads ExportId from the word behind the item's current Name word. It gives 0 when the
        /// item has no such word.
        /// </summary>
        public int GetItemWordExportId(int itemId)
        {
            int wordExportId = 0;
            ItemWord itemWord = GetItemWord(itemId, WordPurpose.Name);
            if (itemWord != null)
            {
                wordExportId = _wordRepository.GetById(itemWord.WordId).ExportId;
            }
            return wordExportId;
        }


        /// <summary>
        /// Resolves the item word to its Word row and returns that word's text. It returns an empty
        /// string when no non-deleted word exists for the purpose.
        /// </summary>
        public string GetItemWordValue(int itemId, WordPurpose wordPurpose)
        {
            string wordValue = string.Empty;
            ItemWord itemWord = GetItemWord(itemId, wordPurpose);
            if (itemWord != null)
            {
                wordValue = _wordRepository.GetById(itemWord.WordId).Value;
            }
            return wordValue;
        }

        public string GetValidatedItemWordValue(int itemId, WordPurpose wordPurpose)
        {
            string wordValue = string.Empty;
            // Orders by Id and takes the last row that carries a Validated status, which is the
            // newest validated word. For example, rows 3 (Validated), 7 (no Validated) and 9
            // (Validated) give row 9.
            ItemWord itemWord = _itemWordRepository.GetItemWordWithWordByItemAndPurpose(new List<int> { itemId }, (int)wordPurpose, true).OrderBy(obj => obj.Id).LastOrDefault(obj => GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Validated)));
            if (itemWord != null)
            {
                wordValue = _wordRepository.GetById(itemWord.WordId).Value;
            }
            return wordValue;
        }


        public IList<int> GetMetaItemPropertyIds(int metaItemId)
        {
            return GetMetaItemProperties(metaItemId).Select(s => s.Id).ToList();
        }


        /// <summary>
        /// When metaItemId has a value it wins, and every non-deleted item of that meta item is
        /// listed. Otherwise only the item with itemId is considered. Items whose Name word is
        /// empty are left out of the result.
        /// </summary>
        public IList<ItemNameDto> GetItemsWithDetails(int? metaItemId, int? itemId)
        {
            IList<ItemNameDto> itemIdValues = new List<ItemNameDto>();
            try
            {
                IList<int> distinctItemList;
                if (metaItemId.HasValue)
                    distinctItemList = _itemRepository.GetAll().Where(w => w.MetaItemId == metaItemId && !GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted))).Select(s => s.Id).Distinct().ToList();
                else
                    distinctItemList = _itemRepository.GetAll().Where(w => w.Id == itemId && !GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted))).Select(s => s.Id).Distinct().ToList();

                foreach (int itemIdValue in distinctItemList)
                {
                    // GetItemWordValue runs twice for each kept item, once for the check and once
                    // for the value, and each call queries the repositories.
                    if (!string.IsNullOrEmpty(GetItemWordValue(itemIdValue, WordPurpose.Name)))
                    {
                        ItemNameDto itemNameDto = new ItemNameDto();
                        itemNameDto.Id = itemIdValue;
                        itemNameDto.Name = GetItemWordValue(itemIdValue, WordPurpose.Name);
                        itemIdValues.Add(itemNameDto);
                    }
                }
                return itemIdValues;
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                // On any error the caller gets an empty list rather than the partly filled one.
                return new List<ItemNameDto>();
            }
        }

        /// <summary>
        /// Loads the item row, then fills its words, its properties and the words of each property.
        /// This costs one query per property. GetById must return an item here, because a null
        /// result would throw when Words is set.
        /// </summary>
        public Item GetItemForMongo(int itemId)
        {
            Item item = _itemRepository.GetById(itemId);
            item.Words = _itemWordRepository.GetByItemId_WithWord(itemId).ToList();
            item.ItemProperties = _itemPropertyRepository.GetPropertiesByItemId(itemId).ToList();
            foreach (var itemProperty in item.ItemProperties)
                itemProperty.Words = _itemPropertyWordRepository.GetByItemPropertyId_WithWord(itemProperty.Id).ToList();
            return item;
        }

        public ItemCRUDResponse CopyWithDiagrams(ItemCopyWithDiagramsRequest request)
        {
            ItemCRUDResponse response = new ItemCRUDResponse();
            try
            {
                // The maps are cleared first so that old-to-new id pairs left from an earlier copy
                // on this instance do not leak into this one. CopyDiagrams reads whatever
                // CopyWithRelation leaves in them.
                itemDictionary.Clear();
                itemRelationDictionary.Clear();


                response = CopyWithRelation(request.ToCopyRequest());

                CopyDiagrams(itemDictionary);
                return response;
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                // Any failure, including one during diagram copying after the items were copied,
                // is reported as status 500 with the exception message appended.
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// For each source item to copy item pair, every diagram whose start point is the source is
        /// cloned with the copy as its start point. The name and view are kept, and the JSON is
        /// rewritten. CopyDiagramJson reads the itemDictionary field, not this parameter.
        /// </summary>
        public void CopyDiagrams(Dictionary<int, int> itemDictionary)
        {
            DiagramRepository _diagramRepository = new DiagramRepository(TenantDbContext);
            foreach (var keyValue in itemDictionary)
            {
                foreach (var diagram in _diagramRepository.GetDiagramsByStartPoint(keyValue.Key))
                {
                    //Json copy
                    string newJson = CopyDiagramJson(diagram.DiagramJson);
                    // Each new diagram is added in its own transaction, so a failure on one
                    // diagram does not undo diagrams already added.
                    TenantDbContext.RunInTransaction(() =>
                    {

                        var newDiagram = new Diagram
                        {
                            StartPointItemId = keyValue.Value,
                            DiagramJson = newJson,
                            Name = diagram.Name,
                            ViewId = diagram.ViewId
                        };

                        newDiagram = _diagramRepository.Add(newDiagram);
                    });                 
                }
            }
        }

        private string CopyDiagramJson(string json)
        {
            try
            {
                // A null deserialization result returns the original JSON unchanged.
                diagram diagram = System.Text.Json.JsonSerializer.Deserialize<diagram>(json);
                if (diagram == null) return json;
                // The order of these steps matters. The first pass negates plain numeric node
                // keys, so a later pass that writes positive copy ids cannot mistake an already
                // renamed key for one still waiting, because links are matched by exact key
                // string.
                CopyDiagramNodes(ref diagram, itemDictionary);
                RepointDiagramNodesToCopies(ref diagram, itemDictionary);
                CopyDiagramLinks(ref diagram, itemRelationDictionary);

                // Nodes are written out through their expando form, while the other diagram
                // sections are serialized as they were read.
                var expnodes = diagram.nodes.Select(x => x.GetExpando());

                json = System.Text.Json.JsonSerializer.Serialize(new
                {
                    diagram.diagramType,
                    nodes = expnodes,
                    diagram.links,
                    diagram.pallate,
                    diagram.metadata,
                    diagram.extra,
                    diagram.relations,
                    diagram.isNew
                });

                foreach (var node in diagram.nodes.OrderBy(x => x.text))
                {
                    TestSyncLibrary.Common.Logger.Info(node.ToString());
                }

                return json;

            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                // If deserializing or rewriting fails, the input JSON is returned unchanged, so
                // the copy gets the source diagram as it was.
                return json;
            }
        }

        /// <summary>
        /// Only non-group nodes are renamed. Every link end, group membership on group nodes, and
        /// parent reference that used the old key is renamed along with the node.
        /// </summary>
        private void CopyDiagramNodes(ref diagram diagram, Dictionary<int, int> itemDictionary)
        {
            try
            {
                foreach (var node in diagram.nodes.Where(x => !x.isGroup))
                {
                    string findKey = node.key;
                    // By default a positive integer key is negated, for example "12" becomes
                    // "-12". Zero, negative and non-numeric keys stay as they are.
                    string key = GetReplaceKey(findKey);

                    if (node.category == "Group")
                    {
                        // For Group-category nodes the key is mapped piece by piece through
                        // itemDictionary instead of being negated.
                        key = GetReplaceKey(findKey, itemDictionary);
                    }

                    if (node.category == "Sider")
                    {
                        // A Sider key is "S" followed by an item id. With the map {12: 50}, "S12"
                        // becomes "S50". An id that is not in the map keeps the default key.
                        if (findKey.Length > 1)
                        {
                            if (int.TryParse(findKey.Substring(1), out int id) && itemDictionary.ContainsKey(id))
                            {
                                key = "S" + itemDictionary[id];
                            }
                        }
                    }

                    node.key = key;


                    // findKey holds the key from before the rename, so links still written with
                    // the old key are found and moved to the new one.
                    var froms = diagram.links.Where(x => x.from.Equals(findKey));
                    foreach (var from in froms)
                    {
                        from.from = key;
                    }

                    var tos = diagram.links.Where(x => x.to.Equals(findKey));
                    foreach (var to in tos)
                    {
                        to.to = key;
                    }

                    var groups = diagram.nodes.Where(x => x.isGroup && x.group.Equals(findKey));
                    foreach (var group in groups)
                    {
                        group.group = key;
                    }

                    var parents = diagram.nodes.Where(x => x.parent.Equals(findKey));
                    foreach (var parent in parents)
                    {
                        parent.parent = key;
                    }

                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
            }

        }

        /// <summary>
        /// Moves each non-group node to its copied item. The key and info.id become the new item id
        /// from itemDictionary. Lane and Status nodes instead get a key mapped segment by segment.
        /// Nodes that get no replacement key keep the state left by the first pass.
        /// </summary>
        private void RepointDiagramNodesToCopies(ref diagram diagram, Dictionary<int, int> itemDictionary)
        {
            try
            {
                foreach (var node in diagram.nodes.Where(x => !x.isGroup))
                {
                    string findKey = node.key;
                    int findId = node.info.id;
                    int key = findId;

                    string replaceKey = string.Empty;
                    // With the map {12: 50}, a node with info.id 12 gets key "50" and info.id 50.
                    if (itemDictionary.ContainsKey(findId))
                    {
                        key = itemDictionary[findId];
                        replaceKey = key.ToString();
                    }

                    if (node.category == "Lane" || node.category == "Status")
                    {
                        replaceKey = GetReplaceKey(findKey, itemDictionary);
                    }


                    // An empty replaceKey means the node's item was not copied and it is not a
                    // Lane or Status node, so nothing is changed for it.
                    if (!string.IsNullOrEmpty(replaceKey))
                    {
                        node.key = replaceKey;
                        node.info.id = key;


                        var froms = diagram.links.Where(x => x.from.Equals(findKey));
                        foreach (var from in froms)
                        {
                            from.from = replaceKey;
                        }

                        var tos = diagram.links.Where(x => x.to.Equals(findKey));
                        foreach (var to in tos)
                        {
                            to.to = replaceKey;
                        }

                        var groups = diagram.nodes.Where(x => x.isGroup && x.group.Equals(findKey));
                        foreach (var group in groups)
                        {
                            group.group = replaceKey;
                        }

                        var parents = diagram.nodes.Where(x => x.parent.Equals(findKey));
                        foreach (var parent in parents)
                        {
                            parent.parent = replaceKey;
                        }

                        // Nodes whose info.parent holds the old item id are moved to the new id. A
                        // null parent is treated as -1 so that it never matches.
                        var parents2 = diagram.nodes.Where(x => (x.info.parent ?? -1) == findId);
                        foreach (var parent in parents2)
                        {
                            parent.info.parent = key;
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
            }

        }

        /// <summary>
        /// Only links whose info type is "relation" are touched. Their key and info.id become the
        /// copied relation id from itemRelationDictionary. Links with no mapping keep their
        /// original values.
        /// </summary>
        private void CopyDiagramLinks(ref diagram diagram, Dictionary<int, int> itemRelationDictionary)
        {
            try
            {
                foreach (var link in diagram.links.Where(x => x.info != null && x.info.type == "relation"))
                {
                    string findKey = link.key;
                    int findId = link.info.id;
                    if (itemRelationDictionary.ContainsKey(findId))
                    {

                        link.key = itemRelationDictionary[findId].ToString();
                        link.info.id = itemRelationDictionary[findId];

                    }
                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
            }

        }

        /// <summary>
        /// Splits the key on '-' and replaces each numeric segment found in itemDictionary with the
        /// mapped id. Non-numeric and unmapped segments are kept. With {12: 50}, "12-34" becomes
        /// "50-34", and "-12" becomes "-50" because the empty first segment is kept.
        /// </summary>
        private string GetReplaceKey(string findKey, Dictionary<int, int> itemDictionary)
        {
            int returnId;
            string key = findKey;
            try
            {
                IEnumerable<string> keys = findKey.Split('-').ToList().Select(key => int.TryParse(key, out returnId) == false ? key : !itemDictionary.ContainsKey(returnId) ? key : itemDictionary[returnId] + "");
                key = string.Join("-", keys.ToArray());
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
            }

            return key;
        }

        /// <summary>
        /// Used for the first renaming pass. Positive ids become negative so they cannot collide
        /// with the positive copy ids written in the second pass.
        /// </summary>
        private string GetReplaceKey(string findKey)
        {
            if (int.TryParse(findKey, out int id))
            {
                if (id > 0) id *= -1;
                return id + "";
            }
            return findKey;
        }
    }
}
