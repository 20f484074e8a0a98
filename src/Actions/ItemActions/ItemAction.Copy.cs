/*
 * Copies, moves and reorders items in the item tree, and looks items up by id or by search text
 * within a meta item. Copy and CopyWithRelation pick a destination parent and meta item, create
 * the top copy through CopyItem, create the children through CreateChildItem, and then rewrite
 * step ids in the stored JSON through CopyItemJson. CopyWithRelation also copies relations, then
 * removes any relation that links a copy back to its source. CopyItem records each source-to-copy
 * id pair in the shared itemDictionary, which DeleteRelationsWithSource reads, so the dictionary
 * must be cleared before a copy starts and read only after every copy exists. Move and CopyItem
 * choose the target meta item by the same clone-matching rule, and ReOrder sets a new sequence
 * number and shifts or fills in the sequences of the siblings.
 */
using System.Text.Json;
using Serilog;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using Logger = TestSyncLibrary.Common.Logger;
using ItemWord = TestSyncLibrary.Repository.Models.ItemWord;
using Resource = TestSyncLibrary.Resources.Resources.Resource;

namespace TestSyncLibrary.Actions.ItemActions;

public partial class ItemAction : AbstractAction
{
    /// <summary>
    /// Copy the selected Item and its related item relation, item property to the another Item
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public ItemCRUDResponse Copy(ItemCopyRequest request)
    {
        var response = new ItemCRUDResponse();
        // Maps each source item id to its copy's id. CopyItemJson rewrites only the step ids that
        // appear here, so a child whose copy failed keeps its old id in the JSON.
        Dictionary<int, int> itemIds = new Dictionary<int, int>();
        try
        {
            if (!ValidateBasicRequest(request.Id, response))
            {
               
                return response;
            }
            // The source-to-copy id map is instance state that CopyItem fills; it starts empty for
            // each copy, so copying the same item again through this object does not collide.
            itemDictionary.Clear();

            // The loaded source supplies the ChildItems for the child loop and the MetaItemId that
            // CopyItemJson checks.
            var sourceItem = Get(new ItemRequest
            {
                Id = request.Id
            }, true, false).Item;
            
            int? destinationItemParentId = null;
            int destinationMetaItemId = 0;
            

            // The pattern `is > 0` is false for null, so a null or non-positive destination item
            // id falls through to the meta item id. A destination item makes the copy its child
            // and supplies the destination meta item. A meta item id alone leaves the copy without
            // a parent, and a request with neither is rejected with 400.
            if (request.DestinationItemId is > 0)
            {
                destinationItemParentId = request.DestinationItemId;
                destinationMetaItemId = Get(new ItemRequest
                {
                    Id = request.DestinationItemId.Value
                }).Item.MetaItemId;
            }
            else if(request.DestinationMetaItemtId != null)
            {
                destinationMetaItemId = request.DestinationMetaItemtId.Value;
            }else
            {
                response.StatusCode = "400";
                response.StatusMessage = Resource.CopyItemInvalidRequest;
                return response;
            }
            if (!ValidateCopyRequest(sourceItem, destinationMetaItemId, response, request.ItemName, destinationItemParentId))
            {
                response.StatusCode = "400";
                response.StatusMessage = Resource.CopyItemInvalidRequest;
                return response;
            }
            // With setSequence false, the top copy does not take the source's Sequence.
            response = CopyItem(request.ItemName, destinationItemParentId, sourceItem, false,
                destinationMetaItemId);
            // A non-positive id means Post created nothing. The status code is whatever CopyItem
            // returned, and no children or JSON are processed.
            if (response.Id <= 0)
            {
                response.StatusMessage = Resource.ItemCopiedFailMessage;
                return response;
            }
            itemIds.Add(sourceItem.Id, response.Id);
            var childresponse = new ItemCRUDResponse();
            if (sourceItem.ChildItems != null)
            {
                // Children are copied in Sequence order, each under the new top copy. A failing
                // child is logged and skipped and gets no mapping, so the copy can have fewer
                // children than the source and still report 200.
                foreach (var item in sourceItem.ChildItems.OrderBy(obj => obj.Sequence))
                {
                    try
                    {
                        childresponse = CreateChildItem(response, item, false);
                        itemIds.Add(item.Id, childresponse.Id);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error while copying child items" + ex.ToString());
                    }
                   
                }
            }

            // Runs after all children exist so that itemIds holds every mapping the JSON rewrite
            // needs.
            CopyItemJson(sourceItem, response.Id, itemIds);
            response.StatusCode = "200";
            response.StatusMessage = Resource.ItemCopiedSuccessMessage;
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
    /// Decides whether the source is a task or a step by looking for its meta item among Task-type
    /// meta items first and then Step-type ones. Any other kind of item is left untouched.
    /// </summary>
    private void CopyItemJson(ItemDto sourceItem, int destinationItemId, Dictionary<int, int> mappings)
    {
        string itemType = "Task";
        MetaItem sourceMetaItem = _metaItemRepository.GetMetaItemsByType(itemType, 0).FirstOrDefault(x => x.Id == sourceItem.MetaItemId);
        
        if (sourceMetaItem == null)
        {
            sourceMetaItem = _metaItemRepository.GetMetaItemsByType("Step", 0).FirstOrDefault(x => x.Id == sourceItem.MetaItemId);
            if (sourceMetaItem != null)
            {
                itemType = "Step";
            }
        }

        if (sourceMetaItem == null) return;

        if (itemType == "Step")
        {
            // The source is loaded again with the last flag set to true. Its own ItemJson (for a
            // step) or its children's ItemJson (for a task) is read from that result.
            var requiredSourceItem = Get(new ItemRequest
            {
                Id = sourceItem.Id
            }, true, true).Item;

            if (requiredSourceItem != null && requiredSourceItem.Id > 0 && !string.IsNullOrEmpty(requiredSourceItem.ItemJson))
            {
                // The Id inside the JSON is replaced by the copy's id when the mapping has it. For
                // example, with mappings {12→40}, JSON with Id 12 is saved as Id 40 through
                // UpdateJson(40, …). With no mapping, the Id stays the same and is passed to
                // UpdateJson unchanged.
                var step = JsonSerializer.Deserialize<StepDto>(requiredSourceItem.ItemJson);
                if (mappings.ContainsKey(step.Id))
                {
                    step.Id = mappings[step.Id];
                }
                var serializedData = JsonSerializer.Serialize(step);
                UpdateJson(step.Id, serializedData);
            }

        }
        else if (itemType == "Task")
        {
            var requiredSourceItem = Get(new ItemRequest
            {
                Id = sourceItem.Id
            }, true, true).Item;

            // Only direct children are visited, and a task with no children does nothing.
            if (requiredSourceItem != null && requiredSourceItem.Id > 0 && requiredSourceItem.ChildItems.Count > 0)
            {
                foreach (var item in requiredSourceItem.ChildItems)
                {
                    if (!string.IsNullOrEmpty(item.ItemJson))
                    {
                        var step = JsonSerializer.Deserialize<StepDto>(item.ItemJson);
                        if (mappings.ContainsKey(step.Id))
                        {
                            step.Id = mappings[step.Id];
                        }
                        var serializedData = JsonSerializer.Serialize(step);
                        UpdateJson(step.Id, serializedData);
                    }
                }
            }

        }
    }

    /// <summary>
    /// Copy the selected Item and its related item relation, item property to the another Item
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public ItemCRUDResponse CopyWithRelation(ItemCopyWithRelationRequest request)
    {
        var response = new ItemCRUDResponse();
        Dictionary<int, int> itemIds = new Dictionary<int, int>();
        try
        {
            if (!ValidateBasicRequest(request.Id, response))
            {
                return response;
            }
            itemDictionary.Clear();
            int? destinationItemParentId = null;
            int destinationMetaItemId = 0;
            
            // Unlike Copy, a missing destination is not rejected here. The meta item id stays 0
            // and the parent stays null, and the outcome then depends on ValidateCopyRequest.
            if (request.DestinationItemId is > 0)
            {
                destinationItemParentId = request.DestinationItemId;
                destinationMetaItemId = Get(new ItemRequest
                {
                    Id = request.DestinationItemId.Value
                }).Item.MetaItemId;
            }
            else if (request.DestinationMetaItemtId != null)
            {
                destinationMetaItemId = request.DestinationMetaItemtId.Value;
            }

            // The source is loaded with the default Get flags, after the destination has been
            // resolved.
            var sourceItem = Get(new ItemRequest
            {
                Id = request.Id
            }).Item;
            if (!ValidateCopyRequest(sourceItem, destinationMetaItemId, response, request.ItemName, destinationItemParentId))
            {
                response.StatusCode = "400";
                response.StatusMessage = Resource.CopyItemInvalidRequest;
                return response;
            }
            response = CopyItem(request.ItemName, destinationItemParentId, sourceItem, false, destinationMetaItemId);
            if (response.Id > 0)
            {
                itemIds.Add(sourceItem.Id, response.Id);
                // Relations are copied for the top item, and each child is created with the flag
                // set to true. There is no per-child catch here, so a failing child ends the whole
                // call in the outer catch with 500, and the relation cleanup and JSON rewrite are
                // skipped.
                CreateItemRelationsWhileCopy(response, sourceItem);
                var childResponse = new ItemCRUDResponse();
                foreach (var child in sourceItem.ChildItems)
                {
                    childResponse = CreateChildItem(response, child, true);
                    itemIds.Add(child.Id, childResponse.Id);
                }
                // Must run after every copy is registered in itemDictionary, because it uses the
                // dictionary to tell which relations link a copy to its source.
                DeleteRelationsWithSource();
                CopyItemJson(sourceItem, response.Id, itemIds);
                response.StatusMessage = Resource.ItemCopiedSuccessMessage;
            }

            else
            {
                response.StatusMessage = Resource.ItemCopiedFailMessage;
            }

            // 200 is set on both branches, so success or failure shows only in StatusMessage.
            response.StatusCode = "200";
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
    /// Delete the item relation between source items and destination items
    /// </summary>
    private void DeleteRelationsWithSource()
    {
        try
        {
            var itemRelationAction = new ItemRelationActions.ItemRelationAction(TenantDbContext, MongoDatabase);
            // itemDictionary keys are source ids and its values are copy ids. Only the relations
            // of the copies are read.
            foreach (var destItemId in itemDictionary.Values)
            {
                var destItemRelations = itemRelationAction.Get(new ItemRelationActions.ItemRelationListByItemIdRequest
                {
                    Id = destItemId
                }).ItemRelations;
                // Takes a list snapshot before the loop deletes relations.
                destItemRelations = destItemRelations.ToList();
                foreach (var itemrel in destItemRelations)
                {
                    // A relation is deleted when it joins a source id to a copy id in either
                    // direction. For example, with {10→50, 11→51}, the relation 50→10 is deleted,
                    // while 50→51 (copy to copy) and 50→99 (to an unrelated item) are kept.
                    if ((itemDictionary.ContainsKey(itemrel.FromItemId) && itemDictionary.ContainsValue(itemrel.ToItemId))
                        || (itemDictionary.ContainsKey(itemrel.ToItemId) && itemDictionary.ContainsValue(itemrel.FromItemId)))
                    {
                        itemRelationAction.Delete(new ItemRelationActions.ItemRelationDeleteRequest
                        {
                            Id = itemrel.Id
                        });
                    }
                }
            }
        }
        catch (Exception ex) 
        {
            // Errors are logged and swallowed. Deletions already made stay in place, and the
            // caller still reports success.
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Creates one copy of sourceItem under destinationItemParentId, carries over its style and
    /// property values, and registers the pair in itemDictionary.
    /// </summary>
    private ItemCRUDResponse CopyItem(string itemName, int? destinationItemParentId, ItemDto sourceItem, bool setSequence,
        int destinationMetaItemId)
    {
        var response = new ItemCRUDResponse();
        int metaitemIdToCopy = sourceItem.MetaItemId;
        var sourceMetaItem = _metaItemRepository.GetById(sourceItem.MetaItemId);
        var destinationChildMetaItems = new List<MetaItem>();
        if (destinationMetaItemId > 0)
        {
            destinationChildMetaItems =
                _metaItemRepository.GetChildMetaItemsByMetaItemId(destinationMetaItemId).ToList();
        }

        // The source's meta item is kept when the destination allows it directly. Otherwise, the
        // first destination child meta item that is a clone of the source's, that the source's was
        // cloned from, or that shares the same clone origin is used. For example, if the source
        // meta 7 was cloned from 3 and the destination children are [5 (cloned from 3), 7], then 5
        // matches first and is used.
        foreach (var destinationChildMetaItem in destinationChildMetaItems)
        {
            if (destinationChildMetaItem.Id == sourceMetaItem.Id)
            {
                break;
            }
            if ((destinationChildMetaItem.ClonedMetaItemId != null &&
                 destinationChildMetaItem.ClonedMetaItemId == sourceMetaItem.Id) ||
                (sourceMetaItem.ClonedMetaItemId != null &&
                 sourceMetaItem.ClonedMetaItemId == destinationChildMetaItem.Id) ||
                sourceMetaItem.ClonedMetaItemId != null && destinationChildMetaItem.ClonedMetaItemId != null &&
                sourceMetaItem.ClonedMetaItemId == destinationChildMetaItem.ClonedMetaItemId)
            {
                metaitemIdToCopy = destinationChildMetaItem.Id;
                break;
            }
        }
        // itemName is used for both Name and DisplayName. ItemJson is copied as it is, and its
        // step ids are rewritten later by CopyItemJson.
        var itemPostRequest = new ItemPostRequest
        {
            Name = itemName,
            Description = sourceItem.Description,
            ShortName = sourceItem.ShortName,
            DisplayName = itemName,
            MetaItemId = metaitemIdToCopy,
            ItemJSON = sourceItem.ItemJson,
            ParentId = destinationItemParentId
        };
        if (setSequence)
        {
            itemPostRequest.Sequence = sourceItem.Sequence;
        }
        response = Post(itemPostRequest);
        // The response carries the chosen meta item id whatever Post returns.
        response.MetaItemId = metaitemIdToCopy;

        var itemStyleRequest = new ItemStyleRequest
        {
            Id = response.Id,
            Style = sourceItem.Style
        };
        Put(itemStyleRequest);

        var sourceItemPropertyList = itemPropertyAction.Get(new ItemPropertyActions.ItemPropertyListRequest
        {
            Id = sourceItem.Id
        }).ItemProperties.ToList();

        // The destination's property rows are read back after Post. Only rows that exist there are
        // filled in, each matched to the first source row with the same MetaItemPropertyId. Rows
        // with no source counterpart keep their values.
        var destItemPropertyList = itemPropertyAction.Get(new ItemPropertyActions.ItemPropertyListRequest
        {
            Id = response.Id
        }).ItemProperties.ToList();

        if (sourceItemPropertyList != null && destItemPropertyList != null)
        {
            foreach (var destItemProperty in destItemPropertyList)
            {
                if (destItemProperty != null && destItemProperty.MetaItemPropertyId > 0)
                {
                    var sourceItemProperty = sourceItemPropertyList
                        .Where(obj => obj.MetaItemPropertyId == destItemProperty.MetaItemPropertyId).FirstOrDefault();
                    if (sourceItemProperty != null)
                    {
                        string objectItems = string.Empty;
                        if (sourceItemProperty.PropertyValueItems != null &&
                            sourceItemProperty.PropertyValueItems.Count > 0)
                        {
                            // A single referenced item is sent as one JSON object, such as
                            // {"Id":4], and several are sent as an array.
                            if (sourceItemProperty.PropertyValueItems.Count == 1)
                            {
                                objectItems = "{\"Id\":" + sourceItemProperty.PropertyValueItems[0].Id.ToString() + "}";
                            }
                            else
                            {
                                objectItems = "[";
                                foreach (var pitem in sourceItemProperty.PropertyValueItems)
                                {
                                    // The comma is added only once an "Id" is present, which skips
                                    // it before the first element. For ids 4 and 9, the text
                                    // builds as "[", then "[{"Id":4}", then "[{"Id":4},{"Id":9}]".
                                    if (objectItems.IndexOf("Id") > 0)
                                    {
                                        objectItems += ",";
                                    }

                                    objectItems = objectItems + "{\"Id\":" + pitem.Id.ToString() + "}";
                                }

                                objectItems += "]";
                            }
                        }

                        var valueWord = sourceItemProperty.PropertyValueWord;
                        // Password values are not carried into the copy, and an empty value word
                        // is written instead.
                        if (sourceItemProperty.MetaItemProperty.ValueType ==
                            MetaItemPropertyValueType.Password.ToString())
                        {
                            valueWord = string.Empty;
                        }

                        var itempropPutRequest = new ItemPropertyPutRequest
                        {
                            Id = destItemProperty.Id,
                            ItemId = response.Id,
                            MetaItemPropertyId = sourceItemProperty.MetaItemPropertyId,
                            ValueWord = valueWord,
                            ObjectItems = objectItems
                        };
                       
                        itemPropertyAction.Put(itempropPutRequest);
                    }
                }
            }
        }
        // Only a created copy is registered. Because Add is used, registering the same source id
        // twice in one copy run would throw.
        if(response.Id > 0)
        {
            itemDictionary.Add(sourceItem.Id, response.Id);
        }
        return response;
    }

    /// <summary>
    /// Move the item to another item
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public ItemCRUDResponse Move(ItemMoveRequest request)
    {
        var response = new ItemCRUDResponse();
        try
        {
            bool metaItemChanged = false;
            if (!ValidateBasicRequest(request.Id, response))
            {
                return response;
            }

            var destinationMetaItemId = 0;
            int? destinationItemId = null;
            int? currentParentItemId = null;
            var sourceItem = Get(new ItemRequest
            {
                Id = request.Id
            }).Item;
            if (request.DestinationItemId != null)
            {
                var destinationItem = Get(new ItemRequest
                {
                    Id = request.DestinationItemId.Value
                }).Item;
                // If DestinationItemId is given but the item is not found, the parent id becomes 0
                // rather than null. The meta item id then comes from DestinationMetaItemtId, whose
                // .Value throws when that is also null, which ends in the outer 500.
                destinationItemId = destinationItem?.Id ?? 0;
                destinationMetaItemId = destinationItem?.MetaItemId ?? request.DestinationMetaItemtId.Value;
            }
            else if (request.DestinationMetaItemtId != null)
            {
                destinationMetaItemId = request.DestinationMetaItemtId.Value;
            }
            if (sourceItem != null)
            {
                currentParentItemId = sourceItem.ParentId;
            }

            // The copy validation is reused, with the item's own name as the name.
            if (!ValidateCopyRequest(sourceItem, destinationMetaItemId, response, sourceItem.Name, destinationItemId))
            {
                response.StatusCode = "400";
                response.StatusMessage = string.Format(Resource.ItemMovedFailMessage, sourceItem.Name);
                return response;
            }
            int metaitemIdToCopy = sourceItem.MetaItemId;
            var sourceMetaItem = _metaItemRepository.GetById(sourceItem.MetaItemId);
            var destinationChildMetaItems = new List<MetaItem>();
            if (destinationMetaItemId > 0)
            {
                destinationChildMetaItems =
                    _metaItemRepository.GetChildMetaItemsByMetaItemId(destinationMetaItemId).ToList();
            }

            // Applies the same clone-matching rule as CopyItem. metaItemChanged records that the
            // item's meta item is being replaced.
            foreach (var destinationChildMetaItem in destinationChildMetaItems)
            {
                if (destinationChildMetaItem.Id == sourceMetaItem.Id)
                {
                    break;
                }
                if ((destinationChildMetaItem.ClonedMetaItemId != null &&
                    destinationChildMetaItem.ClonedMetaItemId == sourceMetaItem.Id) ||
                    (sourceMetaItem.ClonedMetaItemId != null &&
                    sourceMetaItem.ClonedMetaItemId == destinationChildMetaItem.Id) ||
                    sourceMetaItem.ClonedMetaItemId != null && destinationChildMetaItem.ClonedMetaItemId != null &&
                    sourceMetaItem.ClonedMetaItemId == destinationChildMetaItem.ClonedMetaItemId)
                {
                    metaitemIdToCopy = destinationChildMetaItem.Id;
                    metaItemChanged = true;
                    break;
                }
            }

            ItemPutRequest itemPutRequest = new ItemPutRequest
            {
                Id = sourceItem.Id,
                Name = sourceItem.Name,
                ParentId = destinationItemId,
                MetaItemId = metaitemIdToCopy
            };
            // A single Put changes the parent and the meta item together.
            response = Put(itemPutRequest);
            if (metaItemChanged)
            {
                // Relations are moved from the old meta item to the new one only when the meta
                // item actually changed.
                MoveItemMetaitemRelations(metaitemIdToCopy, sourceItem.Id, sourceMetaItem.Id);
            }
            // If Put did not return 200, its own status and message are returned unchanged.
            if (response.StatusCode == "200")
            {
                response.StatusMessage = Resource.ItemMovedSuccessMessage;
            }
            List<int> itemIds = new List<int>();
            if (currentParentItemId > 0)
            {
                IList<int> existingContainingChildItems = _itemRepository.GetNonDeletedItemsByParentItem((int)currentParentItemId).Select(i => i.Id).ToList();
                itemIds.AddRange(existingContainingChildItems);
            }
            if (destinationItemId > 0)
            {
                IList<int> existingContainingChildItems = _itemRepository.GetNonDeletedItemsByParentItem((int)destinationItemId).Select(i => i.Id).ToList();
                itemIds.AddRange(existingContainingChildItems);
            }
            // Comparing a nullable int with > 0 is false for null, so service relations move only
            // when the item goes from one parent item to another. Moves to or from the root skip
            // this step.
            if (currentParentItemId > 0 && destinationItemId > 0)
            {
                MoveItemServiceRelations(request.Id, (int)currentParentItemId, (int)destinationItemId, metaitemIdToCopy);
            }
            if (!itemIds.Contains(sourceItem.Id))
            {
                itemIds.Add(sourceItem.Id);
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
    /// Reorder the given item
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public ItemCRUDResponse ReOrder(ItemReOrderRequest request)
    {
        var response = new ItemCRUDResponse();
        try
        {
            if (ValidateBasicRequest(request.Id, response))
            {
                var sourceItem = Get(new ItemRequest
                {
                    Id = request.Id
                }).Item;
                // A DestinationId of 0 means the item goes first under ParentId. Otherwise, the
                // item is placed right after DestinationId.
                bool isFirstPosition = request.DestinationId == 0;
                var selectedItemId = isFirstPosition ? request.ParentId : request.DestinationId;
                var selectedItem = Get(new ItemRequest
                {
                    Id = selectedItemId
                }).Item;
                // For example, a destination at sequence 3 puts the item at 4. A destination with
                // no sequence, or the first position, gives 1.
                int newSequenceNo = isFirstPosition ?  1 : selectedItem.Sequence == null ? 1 : (int)selectedItem.Sequence + 1;
                var repitem = _itemRepository.GetById(sourceItem.Id);
                repitem.Sequence = newSequenceNo;

                // Each update runs in its own transaction, so a failure partway through leaves the
                // earlier sequence changes committed.
                TenantDbContext.RunInTransaction(() =>
                {
                    _itemRepository.Update(repitem);
                });

                // A root item's siblings are the other root items of its meta item.
                var items = (sourceItem.ParentId == null
                    ? MapItemsInfo(_itemRepository.GetNonDeletedItemsByParentItem2(null, sourceItem.MetaItemId).ToList(), false, false)
                    : Get(new ChildItemsRequest
                    {
                        Id = (int)sourceItem.ParentId
                    }).Items).ToList();

                var updateItem = new Item();
                int lastSequenceNumber = newSequenceNo;
                // Siblings at or after the new position move up by one, based on their sequences
                // as loaded. Siblings with a null Sequence fail the comparison and are not
                // shifted. For example, with A1, B2, C3, D4, moving A after C gives A 4 and D 5.
                foreach (var item in items.Where(s => s.Sequence >= newSequenceNo && s.Id != sourceItem.Id))
                {
                    updateItem = _itemRepository.GetById(item.Id);
                    updateItem.Sequence = item.Sequence + 1;
                    lastSequenceNumber = (int)updateItem.Sequence;
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _itemRepository.Update(updateItem);
                    });
                }

                // Numbering for unsequenced siblings starts at the largest sequence among the
                // other siblings as loaded, before shifting. If none has a sequence, it starts at
                // one past the last shifted value.
                lastSequenceNumber = items.Count(s => s.Sequence != null && s.Id != sourceItem.Id) > 0 ? (int)items.Where(s => s.Sequence != null && s.Id != sourceItem.Id).Max(m => m.Sequence) : lastSequenceNumber + 1;

                // The lambda reads lastSequenceNumber as it grows, but the value only increases,
                // so the > 1 check matters only at the start. For example, with other siblings at
                // 2 and 5 and two without a sequence, those two receive 5 and 6.
                foreach (var item in items.Where(s => s.Sequence == null && s.Id != sourceItem.Id && lastSequenceNumber > 1))
                {
                    updateItem = _itemRepository.GetById(item.Id);
                    updateItem.Sequence = lastSequenceNumber;
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _itemRepository.Update(updateItem);

                    });

                    lastSequenceNumber++;
                }

                // The response returns the moved item's id.
                response.Id = sourceItem.Id;
                response.StatusCode = "200";
                response.StatusMessage = Resource.ItemReorderedSuccessMessage;
            }
            else
            {
                response.StatusCode = "400";
                response.StatusMessage = Resource.ItemReorderedErrorMessage;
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

    public ItemListBySearchAndMetaItemResponse Get(ItemListBySearchTextAndMetaItemRequest request)
    {
        var response = new ItemListBySearchAndMetaItemResponse();
        try
        {
            // If validation fails, the response is returned without a status code being set here.
            if (ValidateMetaItemRequest(request.Id, response))
            {
                var items = _itemRepository.GetItemsBySearchTextAndMetaItem(request.Id, request.SearchText).ToList();
                foreach (var item in items)
                {
                    var itemDto = new ItemNameDto();
                    itemDto.Id = item.Id;
                    itemDto.Name = string.Empty;
                    // An item's name is its Title word if there is one, otherwise its Name word.
                    // An item with no words gets an empty name.
                    if (item.Words.Count > 0)
                    {
                        var titleWord = item.Words.Where(obj => obj.WordPurpose == (int)WordPurpose.Title)
                            .FirstOrDefault();
                        if (titleWord != null)
                        {
                            itemDto.Name = titleWord.Word.Value;
                        }
                        else
                        {
                            itemDto.Name = item.Words.Where(obj => obj.WordPurpose == (int)WordPurpose.Name).FirstOrDefault()
                                .Word.Value;
                        }
                    }

                    response.Items.Add(itemDto);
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
    public ItemResponse Get(ItemRequestById request)
    {
        var response = new ItemResponse();
        try
        {
            if (ValidateBasicRequest(request.Id, response))
            {
                var item = _itemRepository.GetItem(request.Id, false, false);
                // The single stored item is passed through the shared list mapper, and the request
                // decides whether child items and properties are included.
                response.Item = MapItemsInfo(new List<Item> { item }, request.IncludeChildItems,
                    request.IncludeProperties).FirstOrDefault();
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
}
