/*
 * Copies and creates the relations of items for the partial ItemAction class.
 * CreateItemRelationsWhileCopy makes a copied item's relations match its source item. It deletes
 * destination relations with no source counterpart, reposts each source relation with the copy in
 * place of the source, records the id pair in itemRelationDictionary and copies the relation
 * property value words. CreateItemMetaitemRelations runs only when a meta item named by the word
 * WebMethodGroup exists; it relates each item linked to a meta item (or to the meta item it was
 * cloned from) to a new item, builds that link's properties and values, then calls
 * CreatItemServiceRelations to store an ItemServiceRelation, chained under an existing one when
 * the service name and parent meta item call for it. The first two methods log errors instead of
 * throwing them.
 */
namespace TestSyncLibrary.Actions.ItemActions
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Dapper;
    using Serilog;
    using global::TestSyncLibrary.Actions.Common;
    using global::TestSyncLibrary.Actions.ItemPropertyActions;
    using global::TestSyncLibrary.Actions.ItemRelationActions;
    using global::TestSyncLibrary.Actions.MetaItemPropertyActions;
    using global::TestSyncLibrary.Actions.MetaItemRelationPropertyActions;
    using global::TestSyncLibrary.Common;
    using global::TestSyncLibrary.Common.Dto;
    using global::TestSyncLibrary.Repository;
    using global::TestSyncLibrary.Repository.Models;
    using global::TestSyncLibrary.Resources.Resources;
    using Item = global::TestSyncLibrary.Repository.Models.Item;
    using global::TestSyncLibrary.Actions.MetaItemActions;
    using Resources = global::TestSyncLibrary.Resources.Resources.Resource;
    using global::TestSyncLibrary.Common.Enums;


    /// <summary>
    /// Class for Executing actions on Item
    /// </summary>
    public partial class ItemAction : AbstractAction
    {
        /// <summary>
        /// Mirrors the relations of sourceItem onto the copy whose id is response.Id. Both relation
        /// lists are read once before any change, so relations posted in the second loop are not in
        /// destItemRelations and cannot be removed by the first loop.
        /// </summary>
        private void CreateItemRelationsWhileCopy(ItemCRUDResponse response, ItemDto sourceItem)
        {
            try
            {
                ItemRelationAction itemRelationAction = new ItemRelationAction(this.TenantDbContext, this.MongoDatabase);
                List<ItemRelationDto> sourceItemRelations = itemRelationAction.Get(new ItemRelationListByItemIdRequest { Id = sourceItem.Id }).ItemRelations.ToList();
                List<ItemRelationDto> destItemRelations = itemRelationAction.Get(new ItemRelationListByItemIdRequest { Id = response.Id }).ItemRelations.ToList();

                //Delete all destination item relations those are not present in source item
                foreach (var destRelation in destItemRelations.ToList())
                {
                    // A destination relation is kept when some source relation ends at sourceItem
                    // and starts where the destination relation starts, or starts at sourceItem
                    // and ends where it ends. For example, with source relation 3→1 and sourceItem
                    // 1, a destination relation 3→9 is kept, while 4→9 is deleted unless another
                    // source relation matches it.
                    if (!sourceItemRelations.Any(obj => (obj.FromItemId == destRelation.FromItemId && obj.ToItemId == sourceItem.Id) || (obj.ToItemId == destRelation.ToItemId && obj.FromItemId == sourceItem.Id)))
                    {
                        itemRelationAction.Delete(new ItemRelationDeleteRequest { Id = destRelation.Id });
                    }
                }

                // Every source relation is reposted whether or not the destination already has it;
                // each entry that does not start at sourceItem is treated as ending there. A
                // duplicate is handled below through the RelationAlreadyExists status.
                foreach (var sourceRelation in sourceItemRelations)
                {
                    // fromItemId and toItemId keep the ends used in the Post, so the existing
                    // relation can be found if the Post is refused.
                    int fromItemId = 0;
                    int toItemId = 0;

                    ItemRelationCRUDResponse relationResponse = new ItemRelationCRUDResponse();

                    // The copy keeps the direction of the source relation. If the source item
                    // was the origin, the copy runs from the new item to the old target. Otherwise
                    // it runs from the old origin to the new item.
                    if (sourceItem.Id == sourceRelation.FromItemId)
                    {
                        relationResponse = itemRelationAction.Post(new ItemRelationPostRequest { FromItemId = response.Id, ToItemId = sourceRelation.ToItemId });
                        fromItemId = response.Id;
                        toItemId = sourceRelation.ToItemId;
                    }
                    else
                    {
                        relationResponse = itemRelationAction.Post(new ItemRelationPostRequest { FromItemId = sourceRelation.FromItemId, ToItemId = response.Id });
                        fromItemId = sourceRelation.FromItemId;
                        toItemId = response.Id;
                    }
                    // A Post refused with RelationAlreadyExists is not treated as a failure: the
                    // relation with the same ends is fetched and its id used, so the mapping and
                    // the property copy below still target it. Any other refusal leaves
                    // relationResponse.Id at zero or below, and the code goes on with that id.
                    if (relationResponse.Id <= 0 && relationResponse.StatusMessage.Equals(Resources.RelationAlreadyExists))
                    {
                        ItemRelation newRelation = _itemRelationRepository.GetItemRelationsByItemIds(fromItemId, toItemId).FirstOrDefault();
                        if (newRelation != null)
                        {
                            relationResponse.Id = newRelation.Id;
                        }
                    }
                    // itemRelationDictionary maps source relation id to copied relation id, e.g.
                    // source 42 copied to 57 adds 42→57. If the source id is already present, the
                    // first mapping is kept.
                    if (!itemRelationDictionary.ContainsKey(sourceRelation.Id))
                    {
                        itemRelationDictionary.Add(sourceRelation.Id, relationResponse.Id);
                    }
                    // Source and destination properties are paired by the definition they belong
                    // to, not by their own ids.
                    List<ItemRelationProperty> sourceIRProperties = _itemRelationPropertyRepository.GetIRPropertiesWithId(sourceRelation.Id).ToList();
                    List<ItemRelationProperty> destIRProperties = _itemRelationPropertyRepository.GetIRPropertiesWithId(relationResponse.Id).ToList();
                    if (sourceIRProperties != null && destIRProperties != null)
                    {
                        foreach (ItemRelationProperty sourceItemProperty in sourceIRProperties)
                        {
                            // A relation property belongs either to a meta item relation property
                            // definition or to an item-specific ItemMetaItemRelationProperty. Each
                            // branch finds its definition by the matching id, and a property with
                            // neither id set is skipped.
                            if (sourceItemProperty.MetaItemRelationPropertyId != null && sourceItemProperty.MetaItemRelationPropertyId > 0)
                            {
                                ItemRelationProperty destItemProperty = destIRProperties.Where(obj => obj.MetaItemRelationPropertyId == sourceItemProperty.MetaItemRelationPropertyId).FirstOrDefault();
                                // Only the first value word of the source property is copied. A
                                // property with no word gets no value on the copy.
                                ItemRelationPropertyWord sourceWordValue = _irPropertyWordRepository.GetItemRelationPropertyWordById(sourceItemProperty.Id).FirstOrDefault();
                                if (sourceWordValue != null)
                                {
                                    MetaItemRelationPropertyAction metaItemRelationPropertyAction = new MetaItemRelationPropertyAction(this.TenantDbContext, this.MongoDatabase);
                                    MetaItemRelationPropertyDto sourceMetaItemProperty = metaItemRelationPropertyAction.Get(new MetaItemRelationPropertyRequest { Id = (int)sourceItemProperty.MetaItemRelationPropertyId }).MetaItemRelationProperty;
                                    // ValueType holds a MetaItemPropertyValueType name; it is
                                    // parsed, cast to int and checked against the object value
                                    // types. Object values live in ObjectItemId and go through
                                    // AddItemRelationPropertyValueWord, while other types reuse
                                    // the source WordId directly.
                                    if (metaItemPropertyAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), sourceMetaItemProperty.ValueType)))
                                    {
                                        // In this branch an object value is written only when the
                                        // definition has default object items. Without them
                                        // nothing is copied.
                                        if (sourceMetaItemProperty.DefaultObjectItems != null)
                                        {
                                            string propertyValue = GetJsonString(sourceMetaItemProperty.DefaultObjectItems);
                                            AddItemRelationPropertyValueWord(sourceWordValue.ObjectItemId, destItemProperty.Id, WordPurpose.PropertyDefaultValue, true);
                                        }
                                    }
                                    else
                                    {
                                        // The word is shared rather than duplicated: the new row
                                        // points at the same WordId with no ObjectItemId and is
                                        // marked as the default value with Created status.
                                        this._irPropertyWordRepository.Add(new ItemRelationPropertyWord
                                        {
                                            ItemRelationPropertyId = destItemProperty.Id,
                                            WordId = sourceWordValue.WordId,
                                            ObjectItemId = null,
                                            WordPurpose = (int)WordPurpose.PropertyDefaultValue,
                                            Status = GetWordStatusJson(WordStatus.Created)
                                        });
                                    }
                                }
                            }
                            else if (sourceItemProperty.ItemMetaItemRelationPropertyId != null && sourceItemProperty.ItemMetaItemRelationPropertyId > 0)
                            {
                                // Same pairing as above, matched on the item-specific definition
                                // id.
                                ItemRelationProperty destItemProperty = destIRProperties.Where(obj => obj.ItemMetaItemRelationPropertyId == sourceItemProperty.ItemMetaItemRelationPropertyId).FirstOrDefault();
                                ItemRelationPropertyWord sourceWordValue = _irPropertyWordRepository.GetItemRelationPropertyWordById(sourceItemProperty.Id).FirstOrDefault();
                                if (sourceWordValue != null)
                                {
                                    WrapperItemMetaItemRelationPropertyAction metaItemRelationPropertyAction = new WrapperItemMetaItemRelationPropertyAction(this.TenantDbContext, this.MongoDatabase);
                                    ItemMetaitemRelationPropertyDto sourceMetaItemProperty = metaItemRelationPropertyAction.Get(new WrapperItemMetaitemRelationPropertyRequest { Id = (int)sourceItemProperty.ItemMetaItemRelationPropertyId }).ItemMetaitemRelationProperty;
                                    if (metaItemPropertyAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), sourceMetaItemProperty.ValueType)))
                                    {
                                        // Unlike the branch above, an existing value word on the
                                        // destination property is updated in place with the source
                                        // object ids, so no second row is added.
                                        ItemRelationPropertyWord destObjectItemId = _irPropertyWordRepository.GetItemRelationPropertyWordById(destItemProperty.Id).FirstOrDefault();

                                        if (destObjectItemId == null)
                                        {
                                            if (sourceMetaItemProperty.DefaultObjectItems != null)
                                            {
                                                string propertyValue = GetJsonString(sourceMetaItemProperty.DefaultObjectItems);
                                                // ObjectItemId is compared as a string with the JSON
                                                // of the definition's defaults. A value equal to
                                                // that JSON is not written; only a differing value
                                                // is added.
                                                if (!sourceWordValue.ObjectItemId.Equals(propertyValue))
                                                {
                                                    AddItemRelationPropertyValueWord(sourceWordValue.ObjectItemId, destItemProperty.Id, WordPurpose.PropertyDefaultValue, true);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            destObjectItemId.ObjectItemId = sourceWordValue.ObjectItemId;
                                            _irPropertyWordRepository.Update(destObjectItemId);
                                        }
                                    }
                                    else
                                    {
                                        this._irPropertyWordRepository.Add(new ItemRelationPropertyWord
                                        {
                                            ItemRelationPropertyId = destItemProperty.Id,
                                            WordId = sourceWordValue.WordId,
                                            ObjectItemId = null,
                                            WordPurpose = (int)WordPurpose.PropertyDefaultValue,
                                            Status = GetWordStatusJson(WordStatus.Created)
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. StatusCode is set to "200", and only
                // the message tells the caller that copying relations failed.
                Logger.Error(ex);
                response.StatusCode = "200";
                response.StatusMessage = Resources.ItemCopyRelationsFailedMessage;
            }
        }

        /// <summary>
        /// For each item related to meta item wmgRelatedMetaitemId, relates that item to newItemId,
        /// builds the relation's properties and values, then adds a service relation. Returns true
        /// when the run completes, including when nothing is created because no WebMethodGroup meta
        /// item is found. Returns false only when an exception escapes the per-property handling.
        /// </summary>
        private bool CreateItemMetaitemRelations(int wmgRelatedMetaitemId, int newItemId, int? ParentId)
        {
            bool isSucess = false;
            try
            {
                MetaItem wmgMetaItem = _metaItemRepository.GetById(wmgRelatedMetaitemId);
                List<ItemMetaitemRelation> relations = _itemMetaitemRelationRepository.GetAllRelationByMetaItemId(wmgRelatedMetaitemId).OrderBy(obj => obj.ItemId).ToList();

                // A ClonedMetaItemId of null or 0 means there is no clone source to draw extra
                // relations from.
                if (wmgMetaItem.ClonedMetaItemId != null && wmgMetaItem.ClonedMetaItemId != 0)
                {
                    // Relations of the clone source are appended only for items not already
                    // related to this meta item, so for a shared ItemId the own relation wins.
                    // Each part is sorted by ItemId on its own: own relations for items 2 and 5
                    // plus clone relations for 3 and 5 give the order 2, 5, 3.
                    var additionalRelations = _itemMetaitemRelationRepository.GetAllRelationByMetaItemId((int)wmgMetaItem.ClonedMetaItemId)
                    .Where(i => !relations.Any(y => y.ItemId == i.ItemId)).OrderBy(obj => obj.ItemId).ToList();
                    relations.AddRange(additionalRelations);
                }
                int serviceMetaItemId = 0;
                // The WebMethodGroup meta item is found through its name word: first the word with
                // that value and the MetaItem semantic, then the meta item that carries it as its
                // Name. A missing word gives 0 through FirstOrDefault.
                int serviceMetaWordId = _wordRepository.GetWordByValueAndSemanticId("WebMethodGroup", (int)SemanticWord.MetaItem).Select(s => s.Id).FirstOrDefault();
                if (serviceMetaWordId > 0)
                {
                    MetaItem metaItem = this._metaItemRepository.GetMetaItemByWordId(serviceMetaWordId, (int)WordPurpose.Name, 0, 1).FirstOrDefault();

                    if (metaItem != null)
                    {
                        serviceMetaItemId = metaItem.Id;
                    }
                }
                // Without that meta item no relation is created at all, yet the method still
                // returns true.
                if (serviceMetaItemId > 0)
                {
                    foreach (ItemMetaitemRelation metaItemRelation in relations)
                    {
                        // The new relation points from the related item to newItemId.
                        // CreateProperties is false, and the properties are built from the
                        // item-meta-item relation in the loop below instead.
                        ItemRelationCRUDResponse item_Response = itemRelationAction.Post(new ItemRelationPostRequest { FromItemId = metaItemRelation.ItemId, ToItemId = newItemId, CreateProperties = false });

                        foreach (ItemMetaitemRelationProperty imrProperty in _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationId(metaItemRelation.Id))
                        {
                            // Each property has its own guard, so a failing property is logged
                            // while the remaining properties and the service relation are still
                            // created.
                            try
                            {
                                // The property refers to its definition through
                                // ItemMetaItemRelationPropertyId, the key
                                // CreateItemRelationsWhileCopy matches on when it pairs
                                // properties.
                                ItemRelationProperty newProperty = new ItemRelationProperty
                                {
                                    ItemRelationId = item_Response.Id,
                                    ItemMetaItemRelationPropertyId = imrProperty.Id,
                                    Status = GetEntityStatusJson(EntityStatus.Created)
                                };
                                _itemRelationPropertyRepository.Add(newProperty);

                                // saving value
                                ItemMetaitemRelationPropWord sourceWordValue = _itemMetaitemRelationPropertyWordRepository.GetWordByRelationPropertyId(imrProperty.Id, (int)WordPurpose.PropertyDefaultValue).LastOrDefault();

                                // ValueType is converted to text before parsing, so Enum.Parse
                                // accepts it whether it holds a member name or its number.
                                if (GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), imrProperty.ValueType.ToString())))
                                {
                                    // An object value is written as the ObjectItemId text with the
                                    // flag true, attached to the Id of the property just added. An
                                    // empty ObjectItemId is skipped.
                                    if (sourceWordValue != null && !String.IsNullOrEmpty(sourceWordValue.ObjectItemId))
                                    {
                                        AddItemRelationPropertyValueWord(sourceWordValue.ObjectItemId, newProperty.Id, WordPurpose.PropertyDefaultValue, true);
                                    }
                                }
                                else if (sourceWordValue != null)
                                {
                                    // Other values are written by resolving WordId to its Word and
                                    // storing the word's Value with the flag false. A missing or
                                    // non-positive WordId, or a word that is not found, leaves the
                                    // property without a value.
                                    if (sourceWordValue.WordId != null && sourceWordValue.WordId.Value > 0)
                                    {
                                        Word word = GetWords(new List<int> { (int)sourceWordValue.WordId }).FirstOrDefault();
                                        if (word != null)
                                        {
                                            AddItemRelationPropertyValueWord(word.Value, newProperty.Id, WordPurpose.PropertyDefaultValue, false);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);
                            }
                        }
                        // The related item's id is passed as serviceId, so the service relation
                        // links newItemId to the item it was just related to.
                        CreatItemServiceRelations(newItemId, metaItemRelation.ItemId, serviceMetaItemId, ParentId);
                    }
                }
                isSucess = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return isSucess;
        }

        /// <summary>
        /// Stores at least one ItemServiceRelation from itemId to serviceId. When the service has a
        /// parent item, rules keyed on the service name and on the parent's meta item decide
        /// whether new rows are chained under existing service relations through
        /// ParentItemServiceId. Every chaining rule that matches sets isParentTrue. When no rule
        /// matched, a single row with no parent link is added at the end.
        /// </summary>
        private void CreatItemServiceRelations(int itemId, int serviceId, int webMethodGroupTypeMetaItemId, int? ParentId)
        {
            Item item = _itemRepository.GetById(itemId);
            Item service = _itemRepository.GetById(serviceId);
            bool isParentTrue = false;
            // A service without a parent skips every rule and gets only the plain row at the end.
            if (service.ParentId.HasValue)
            {
                Item serviceParentItem = _itemRepository.GetById((int)service.ParentId);
                MetaItem serviceParentMetaItem = _metaItemRepository.GetById(serviceParentItem.MetaItemId);
                // All name tests below compare service.Name ignoring case.
                string relatedServiceMetaItemFriendlyName = service.Name;
                // The sibling rule runs only when the caller passes a positive ParentId; the value
                // is not used otherwise.
                if (ParentId != null && ParentId > 0)
                {
                    // For the content type management services the new row copies the
                    // ParentItemServiceId of the parent item's relation with this service, so it
                    // sits beside that relation rather than under it. For example, a parent
                    // relation {Id 7, ItemId 5, ParentItemServiceId 3} gives a new row with
                    // ParentItemServiceId 3.
                    if (string.Compare(relatedServiceMetaItemFriendlyName.ToLower(), "contenttype management", true) == 0 || string.Compare(relatedServiceMetaItemFriendlyName.ToLower(), "contenttype management sitecollectie", true) == 0)
                    {
                        var serviceRelationList = this._itemServiceRelationRepository.GetItemServiceRelationsByServiceId(serviceId);
                        if (serviceRelationList.Any() && serviceRelationList.Any(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                        {
                            isParentTrue = true;
                            foreach (ItemServiceRelation parentItemRelation in serviceRelationList.Where(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                            {
                                this._itemServiceRelationRepository.Add(new ItemServiceRelation
                                {
                                    ItemId = itemId,
                                    ServiceId = serviceId,
                                    ParentItemServiceId = parentItemRelation.ParentItemServiceId,
                                    Status = GetWordStatusJson(WordStatus.Created)
                                });
                            }
                        }
                        else if (item.ParentId != null)
                        {
                            // When the parent has no matching relation, the grandparent is tried
                            // the same way; no higher ancestor is checked.
                            Item parentItem = this._itemRepository.GetById((int)item.ParentId);
                            if (serviceRelationList.Any() && serviceRelationList.Any(obj => parentItem.ParentId.HasValue && obj.ItemId == parentItem.ParentId))
                            {
                                isParentTrue = true;
                                foreach (ItemServiceRelation parentItemRelation in serviceRelationList.Where(obj => parentItem.ParentId.HasValue && obj.ItemId == parentItem.ParentId.Value))
                                {
                                    this._itemServiceRelationRepository.Add(new ItemServiceRelation
                                    {
                                        ItemId = itemId,
                                        ServiceId = serviceId,
                                        ParentItemServiceId = parentItemRelation.ParentItemServiceId,
                                        Status = GetWordStatusJson(WordStatus.Created)
                                    });
                                }
                            }
                        }
                    }
                }

                // The second set of rules applies when the service's parent item has the meta item
                // passed as webMethodGroupTypeMetaItemId. It can add rows even if the first set
                // already did.
                if (serviceParentMetaItem.Id == webMethodGroupTypeMetaItemId)
                {
                    // Here the relations of the parent service are searched, and chained rows
                    // point at the found relation's own Id.
                    var serviceRelationList = _itemServiceRelationRepository.GetItemServiceRelationsByServiceId((int)service.ParentId);
                    if (serviceRelationList != null && serviceRelationList.Count() > 0)
                    {
                        // For column management the item's own relation with the parent service is
                        // used, one new row per relation found. A row is chained to it only when
                        // that relation has a parent itself; otherwise the row is unchained.
                        if (string.Compare(relatedServiceMetaItemFriendlyName.ToLower(), "contenttype column management", true) == 0)
                        {
                            foreach (ItemServiceRelation parentItemRelation in serviceRelationList.Where(obj => obj.ItemId == item.Id))
                            {
                                isParentTrue = true;
                                if (parentItemRelation.ParentItemServiceId != null)
                                {
                                    this._itemServiceRelationRepository.Add(new ItemServiceRelation
                                    {
                                        ItemId = itemId,
                                        ServiceId = serviceId,
                                        ParentItemServiceId = parentItemRelation.Id,
                                        Status = GetWordStatusJson(WordStatus.Created)
                                    });
                                }
                                else
                                {
                                    this._itemServiceRelationRepository.Add(new ItemServiceRelation
                                    {
                                        ItemId = itemId,
                                        ServiceId = serviceId,
                                        Status = GetWordStatusJson(WordStatus.Created)
                                    });
                                }
                            }
                        }
                        else if (serviceRelationList.Any(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                        {
                            isParentTrue = true;
                            foreach (ItemServiceRelation parentItemRelation in serviceRelationList.Where(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                            {
                                this._itemServiceRelationRepository.Add(new ItemServiceRelation
                                {
                                    ItemId = itemId,
                                    ServiceId = serviceId,
                                    ParentItemServiceId = parentItemRelation.Id,
                                    Status = GetWordStatusJson(WordStatus.Created)
                                });
                            }
                        }
                        else if (string.Compare(relatedServiceMetaItemFriendlyName.ToLower(), "listmanagement configuration columns", true) == 0)
                        {
                            // List configuration columns chain to every relation of the parent
                            // service for the item itself.
                            foreach (ItemServiceRelation parentItemRelation in serviceRelationList.Where(obj => obj.ItemId == item.Id))
                            {
                                isParentTrue = true;
                                this._itemServiceRelationRepository.Add(new ItemServiceRelation
                                {
                                    ItemId = itemId,
                                    ServiceId = serviceId,
                                    ParentItemServiceId = parentItemRelation.Id,
                                    Status = GetWordStatusJson(WordStatus.Created)
                                });
                            }
                        }
                        else if (string.Compare(relatedServiceMetaItemFriendlyName.ToLower(), "folder management", true) == 0)
                        {

                            // Folder management chains only when the service's IsRecursive
                            // property reads true in any letter case, and then matches this
                            // service's own relations for the item's parent. For example, item 10
                            // with parent 5 and a row {Id 7, ItemId 5} for this service gives a
                            // new row with ParentItemServiceId 7.
                            IList<ItemPropertyDto> serviceProperties = itemPropertyAction.Get(new ItemPropertyListRequest { Id = serviceId }, false).ItemProperties;
                            if (serviceProperties != null)
                            {
                                if (serviceProperties.Any(obj => obj.Name == "IsRecursive" && !string.IsNullOrEmpty(obj.PropertyValueWord) && obj.PropertyValueWord.ToLowerInvariant() == "true"))
                                {
                                    serviceRelationList = this._itemServiceRelationRepository.GetItemServiceRelationsByServiceId(serviceId);
                                    if (serviceRelationList.Any() && serviceRelationList.Any(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                                    {
                                        isParentTrue = true;
                                        foreach (ItemServiceRelation parentItemRelation in serviceRelationList.Where(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                                        {
                                            this._itemServiceRelationRepository.Add(new ItemServiceRelation
                                            {
                                                ItemId = itemId,
                                                ServiceId = serviceId,
                                                ParentItemServiceId = parentItemRelation.Id,
                                                Status = GetWordStatusJson(WordStatus.Created)
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // When the parent service has no relations, the IsRecursive rule is
                        // applied whatever the service name.
                        IList<ItemPropertyDto> serviceProperties = itemPropertyAction.Get(new ItemPropertyListRequest { Id = serviceId }, false).ItemProperties;
                        if (serviceProperties != null)
                        {
                            if (serviceProperties.Any(obj => obj.Name == "IsRecursive" && !string.IsNullOrEmpty(obj.PropertyValueWord) && obj.PropertyValueWord.ToLowerInvariant() == "true"))
                            {
                                serviceRelationList = this._itemServiceRelationRepository.GetItemServiceRelationsByServiceId(serviceId);
                                if (serviceRelationList.Any() && serviceRelationList.Any(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                                {
                                    isParentTrue = true;
                                    foreach (ItemServiceRelation parentItemRelation in serviceRelationList.Where(obj => item.ParentId.HasValue && obj.ItemId == item.ParentId.Value))
                                    {
                                        this._itemServiceRelationRepository.Add(new ItemServiceRelation
                                        {
                                            ItemId = itemId,
                                            ServiceId = serviceId,
                                            ParentItemServiceId = parentItemRelation.Id,
                                            Status = GetWordStatusJson(WordStatus.Created)
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Fallback so the item is linked to the service even when no parent relation was found
            // to chain under.
            if (!isParentTrue)
            {
                this._itemServiceRelationRepository.Add(new ItemServiceRelation
                {
                    ItemId = itemId,
                    ServiceId = serviceId,
                    Status = GetWordStatusJson(WordStatus.Created)
                });
            }
        }
    }
}
