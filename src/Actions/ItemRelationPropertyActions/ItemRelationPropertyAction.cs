/*
 * Reads, creates, updates and soft-deletes the property values attached to item relations. Each
 * public entry point validates its request first: a failed check leaves status "400" with a
 * message, success sets "200", and any exception is logged and turned into "500" plus the
 * exception text. A property row points to exactly one definition, either a meta item relation
 * property or an item-metaitem relation property. Its value lives in separate property-word rows
 * with purpose PropertyDefaultValue, holding either a word id or a serialized object-item string.
 * Changing a value marks the current row deleted and adds a new one. Mapping resolves the
 * definition and the active value into a DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.Common;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.UserRoleCategoryPermissionActions;
using TestSyncLibrary.Actions.ItemMetaitemRelationPropertyActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemRelationPropertyActions;

namespace TestSyncLibrary.Actions.ItemRelationPropertyActions
{
    /// <summary>
    /// Public Get, Post, Put and Delete each pair with a private ValidateRequest overload for their
    /// request type. The mapping helpers return an empty DTO (Id 0) when a row cannot be resolved,
    /// and every list path drops those entries.
    /// </summary>
    public class ItemRelationPropertyAction : AbstractAction
    {
        /// <summary>
        /// The repositories and the two helper actions below are all created once by
        /// InitializeRepositories over the same tenant database and are shared by every method.
        /// </summary>
        private ItemRelationPropertyRepository _irPropertyRepository;
        private ItemRelationPropertyWordRepository _irPropertyWordRepository;
        private WordRepository _wordRepository;
        private ItemRepository _itemRepository;
        private ItemWordRepository _itemWordRepository;
        private ItemRelationRepository _itemRelationRepository;
        private MetaItemRelationPropertyRepository _metaItemRelationPropertyRepository;
        private ItemMetaitemRelationPropertyRepository _itemMetaitemRelationPropertyRepository;
        /// <summary>
        /// Used only by the list-request validation, for its own item relation existence check.
        /// </summary>
        private ItemRelationAction itemRelationAction;
        /// <summary>
        /// Supplies the category list of a user, which the list Get uses to filter properties by
        /// category.
        /// </summary>
        private UserRoleCategoryPermissionAction userRoleCategoryPermissionAction;
        private MetaItemRepository _metaItemRepository;
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;

        /// <summary>
        /// Repositories are built right away. Every later call depends on the base class holding a
        /// non-null tenant database.
        /// </summary>
        public ItemRelationPropertyAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        /// <summary>
        /// Returns one property row as a DTO. Mapping yields an empty DTO with Id 0, not null, when
        /// the row's item-metaitem definition does not match, and the status is still "200" in that
        /// case.
        /// </summary>
        public ItemRelationPropertyResponse Get(ItemRelationPropertyRequest request)
        {
            var _response = new ItemRelationPropertyResponse();
            try
            {
                // ValidateRequest clears StatusCode to null on success, so "200" is set only here.
                // On failure its "400" and message stay as they are.
                if (ValidateRequest(request, _response))
                {
                    var irProperty = _irPropertyRepository.GetById(request.Id);
                    // MapItemRelationProperty returns object, so the cast recovers the DTO. Every
                    // path in it produces an ItemRelationPropertyDto.
                    _response.ItemRelationProperty = MapItemRelationProperty(irProperty) as ItemRelationPropertyDto;                    
                    _response.StatusCode = "200";
                }
                return _response;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _response.StatusCode = "500";
                _response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return _response;
            }
        }

        /// <summary>
        /// Lists the properties of one relation. Mapping runs in one of two modes, and the result
        /// can then be filtered to the categories a given user may see.
        /// </summary>
        public ItemRelationPropertiesResponse Get(ItemRelationPropertyListRequest request)
        {
            var _response = new ItemRelationPropertiesResponse();
            try
            {
                if (ValidateRequest(request, _response))
                {
                    // Loads every property row of the relation. Only the first row is inspected
                    // below to pick the mapping mode.
                    IList<ItemRelationProperty> repoItemPropertiesNew = _irPropertyRepository.GetIRPropertiesWithId(request.Id).ToList();
                    if (repoItemPropertiesNew != null && repoItemPropertiesNew.Count > 0)
                    {
                        // If the first row refers to an item-metaitem definition, item-metaitem
                        // mode is forced. That mode returns only rows with an item-metaitem
                        // definition, one per definition, and leaves out rows tied to meta
                        // definitions.
                        if (repoItemPropertiesNew[0].ItemMetaItemRelationPropertyId != null)
                        {
                            request.IsItemRelation = false;
                        }
                    }
                    IList<ItemRelationPropertyDto> ItemProperties = new List<ItemRelationPropertyDto>();
                    ItemProperties = MapItemRelationProperties(repoItemPropertiesNew, request.Id, request.IsItemRelation);
                    // With no user id, the mapped list is returned as mapped and unsorted. With a
                    // user id, it is filtered and sorted by definition name.
                    if (request.UserId > 0)
                    {
                        // UserId was already checked against the item table during validation.
                        // Categories come back for that id.
                        var categoryResponse = userRoleCategoryPermissionAction.Get(new UserRoleCategoryListRequest { Id = request.UserId});

                        // An entry is kept when its meta definition or its item-metaitem
                        // definition has no category, or a category in the user's list. For
                        // example, with user categories {3, 5}, category 5 is kept, 7 is dropped
                        // and null is kept. Placeholder entries with both definitions null are
                        // dropped. Sorting uses the meta definition name and falls back to the
                        // item-metaitem definition name.
                        _response.ItemRelationProperties = ItemProperties.Where(obj => (obj.MetaItemProperty != null && (obj.MetaItemProperty.CategoryId == null || categoryResponse.Categories.Any(c => c.CategoryId == obj.MetaItemProperty.CategoryId.Value))) || (obj.ItemMetaItemProperty != null && (obj.ItemMetaItemProperty.CategoryId == null || categoryResponse.Categories.Any(c => c.CategoryId == obj.ItemMetaItemProperty.CategoryId.Value)))).OrderBy(obj => obj.MetaItemProperty?.Name ?? obj.ItemMetaItemProperty.Name).ToList();
                    }
                    else
                    {
                        _response.ItemRelationProperties = ItemProperties;
                    }
                _response.StatusCode = "200";
                }
                return _response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _response.StatusCode = "500";
                _response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return _response;
            }
        }


        /// <summary>
        /// Maps the given rows and keeps one per definition, as
        /// MapAndDeduplicateItemRelationProperties does. Mapping errors are caught inside, so this
        /// returns a list rather than throwing.
        /// </summary>
        public IList<ItemRelationPropertyDto> GetListOfItemRelationProperties(IList<ItemRelationProperty> repoRelationProperties)
        {
            var ItemProperties = new List<ItemRelationPropertyDto>();        
            return MapAndDeduplicateItemRelationProperties(repoRelationProperties.ToList());
        }

        /// <summary>
        /// Looks up the relation's property for one meta item relation property. It checks that
        /// both the relation and the definition exist, then reuses the list Get and picks the first
        /// entry whose MetaItemRelationPropertyId matches.
        /// </summary>
        public ItemRelationPropertyResponse Get(ItemRelationPropertyByMetaItemPropertyIdRequest request)
        {
            var _response = new ItemRelationPropertyResponse();
            try
            {
                if (ValidateRequest(request, _response))
                {                    
                    // Only Id is set, so the list Get runs without a user filter and with the
                    // request's default IsItemRelation value.
                    var reqItemProperty = new ItemRelationPropertyListRequest { Id = request.Id };
                    // FirstOrDefault leaves ItemRelationProperty null when no entry matches, and
                    // the status is still "200".
                    _response.ItemRelationProperty = Get(reqItemProperty).ItemRelationProperties.Where(w => w.MetaItemRelationPropertyId.Equals(request.ItemRelationPropertyId)).FirstOrDefault();
                    _response.StatusCode = "200";
                }
                return _response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _response.StatusCode = "500";
                _response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return _response;
            }
        }

        /// <summary>
        /// Soft delete: the row stays in the table and only a Deleted entry is appended to its
        /// status JSON.
        /// </summary>
        public ItemRelationPropertyCRUDResponse Delete(ItemRelationPropertyRequest request)
        {

            var _response = new ItemRelationPropertyCRUDResponse();
            try
            {
                if (ValidateRequest(request, _response))
                {
                    var ItemRelationProperty = _irPropertyRepository.GetById(request.Id);
                    // The status change and the update run in one transaction. An exception inside
                    // rolls back and reaches the catch, which reports "500".
                    TenantDbContext.RunInTransaction(() =>
                    {
                        ItemRelationProperty.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, ItemRelationProperty.Status);
                        _irPropertyRepository.Update(ItemRelationProperty);
                    });
                    _response.Id = request.Id;
                    _response.StatusCode = "200";
                    _response.StatusMessage = "ItemRelation  Property Deleted Successfully.";
                }
                return _response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _response.StatusCode = "500";
                _response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return _response;
            }
        }

        /// <summary>
        /// Creates a property row for a relation and seeds its value from the definition's
        /// defaults, not from request data.
        /// </summary>
        public ItemRelationPropertyCRUDResponse Post(ItemRelationPropertyPostRequest request)
        {
            var _response = new ItemRelationPropertyCRUDResponse();
            try
            {
                if (ValidateRequest(request, _response))
                {
                    var repoRelationProperty = new TestSyncLibrary.Repository.Models.ItemRelationProperty();
                    // The row and its value word are written in one transaction, so a failure
                    // while adding the word does not leave a property row without a value.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        repoRelationProperty = AddItemPropertyAndValueWord(request);
                    });

                    // The id is read after the transaction. AddItemPropertyAndValueWord replaced
                    // the placeholder object with the added row.
                    _response.Id = repoRelationProperty.Id;
                    _response.StatusCode = "200";
                    _response.StatusMessage = Resource.Item_Relation_Property_created_successfully;
                }
                return _response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _response.StatusCode = "500";
                _response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return _response;
            }
        }

        /// <summary>
        /// Upsert. When request.Id is not positive, an existing row is searched by relation plus
        /// definition. A row that is found, or the given Id, has its value replaced. Otherwise a
        /// new row is created from the request's values. The returned DTO is read back through the
        /// single Get.
        /// </summary>
        public ItemRelationPropertyPutResponse Put(ItemRelationPropertyPutRequest request)
        {
            var _response = new ItemRelationPropertyPutResponse();
            try
            {
                if (ValidateRequest(request, _response))
                {
                    // Example: Id 0, MetaItemRelationPropertyId 12, ItemRelationId 40. If row 77
                    // already links relation 40 to definition 12, propertyId becomes 77 and only
                    // its value is replaced. If no such row exists, propertyId stays 0 and a new
                    // row is added below.
                    int propertyId = request.Id;
                    if (propertyId <= 0)
                    {
                        // A null nullable id compares as false with "> 0", so a request carrying
                        // only an item-metaitem id falls through to the else-if.
                        if (request.MetaItemRelationPropertyId > 0)
                        {
                            ItemRelationProperty irp = _irPropertyRepository.GetIRProperties(request.MetaItemRelationPropertyId.Value, request.ItemRelationId).FirstOrDefault();
                            if (irp != null)
                            {
                                propertyId = irp.Id;
                            }
                        }
                        else if (request.ItemMetaItemRelationPropertyId > 0)
                        {
                            // The repository takes a list of item-metaitem property ids plus the
                            // relation id. A one-element list is built for this single lookup.
                            ItemRelationProperty irp = _irPropertyRepository.GetIRPropertiesByItemMIRPId(new List<int> { request.ItemMetaItemRelationPropertyId.Value }, request.ItemRelationId).FirstOrDefault();
                            if (irp != null)
                            {
                                propertyId = irp.Id;
                            }
                        }
                    }

                    // The update runs only for an existing row. The value word is marked deleted
                    // and the new one is added inside this transaction.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        if (propertyId > 0)
                        {
                            UpdateRelationPropertyValueWord(request, propertyId);
                        }
                    });
                    // Creating a new row happens outside any transaction, unlike Post. It writes
                    // the property row first and then its value word.
                    if (propertyId <= 0)
                    {
                        // Here the value comes from the request's ValueWord or ObjectItems rather
                        // than from definition defaults.
                        propertyId = AddNewItemPropertyAndValueWord(request);
                    }
                    // Re-reading through Get returns the mapped DTO with the resolved value. Any
                    // status set by that inner Get is discarded.
                    _response.ItemRelationProperty = Get(new ItemRelationPropertyRequest { Id = propertyId }).ItemRelationProperty;
                    _response.StatusCode = "200";
                    _response.StatusMessage = Resource.Item_Relation_Property_updated_successfully;
                }
                return _response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _response.StatusCode = "500";
                _response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return _response;
            }
        }

        /// <summary>
        /// Returns the first word link of the item for the given purpose whose status list has no
        /// Deleted entry, or null when every link is deleted or none exists.
        /// </summary>
        public ItemWord GetItemWord(int itemId, WordPurpose wordPurpose)
        {
            var itemWords = _itemWordRepository.GetWordByItemAndPurpose(itemId, (int)wordPurpose);
            // Status is stored as a JSON list of status entries, so deletion is detected by
            // scanning that list rather than a single column.
            return itemWords.Where(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted))).FirstOrDefault();
        }

        /// <summary>
        /// Returns every value word of a property, including deleted ones. Callers filter by
        /// purpose and status themselves.
        /// </summary>
        public IList<ItemRelationPropertyWordDto> GetItemRelationPropertyWords(int itemRelationPropertyId)
        {

            IList<ItemRelationPropertyWordDto> relationPropertyWords = new List<ItemRelationPropertyWordDto>();
            try
            {
                // If the repository throws, the catch returns the still-empty list. Mapping errors
                // are caught inside MapItemRelationPropertyWords and yield a partial list.
                IList<ItemRelationPropertyWord> repoRelationPropertyWords = _irPropertyWordRepository.GetItemRelationPropertyWordById(itemRelationPropertyId).ToList();
                relationPropertyWords = MapItemRelationPropertyWords(repoRelationPropertyWords);
                return relationPropertyWords;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return relationPropertyWords;
            }
        }

        /// <summary>
        /// Lists properties across every relation whose rows the repository returns for a meta
        /// item. Only a positive MetaItemId is checked; no ValidateRequest overload runs for this
        /// request.
        /// </summary>
        public ItemRelationPropertiesResponse Get(IRPropertiesByMetaItemRequest request)
        {
            var _response = new ItemRelationPropertiesResponse();
            try
            {
                // On a non-positive id, StatusCode stays null, not "400", and only the message is
                // set.
                if (request.MetaItemId > 0)
                {
                    // Rows whose status JSON contains Deleted are removed before mapping, so
                    // soft-deleted properties do not appear here.
                    IList<ItemRelationProperty> repoItemProperties = _irPropertyRepository.GetItemPropertiesListByMetaItemId(request.MetaItemId).Where(e => !GetDtoListObject<StatusDto>(e.Status).Any(w => w.Status.Equals((int)EntityStatus.Deleted))).ToList();
                    IList<ItemRelationPropertyDto> ItemProperties = new List<ItemRelationPropertyDto>();
                    ItemProperties = MapAndDeduplicateItemRelationProperties(repoItemProperties);
                    // Keeps only entries with a positive Id, so placeholders and unresolved rows
                    // are left out.
                    _response.ItemRelationProperties = ItemProperties.Where(w => w.Id > 0).ToList();
                    _response.StatusCode = "200";
                    return _response;

                }
                else
                {
                    _response.StatusMessage = Resource.InvalidRequestMessage;
                    return _response;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _response.StatusCode = "500";
                _response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return _response;
            }
        }

        #region Private Methods

        /// <summary>
        /// If the tenant database is null, every repository field stays null.
        /// </summary>
        private bool InitializeRepositories()
        {
            // The caller in the constructor does not read the return value.
            if (TenantDbContext == null)
            {
                return false;
            }

            _irPropertyRepository = new ItemRelationPropertyRepository(TenantDbContext);
            _irPropertyWordRepository = new ItemRelationPropertyWordRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _metaItemRelationPropertyRepository = new MetaItemRelationPropertyRepository(TenantDbContext);
            _itemMetaitemRelationPropertyRepository = new ItemMetaitemRelationPropertyRepository(TenantDbContext);
            _itemWordRepository = new ItemWordRepository(TenantDbContext);
            _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
            itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
            userRoleCategoryPermissionAction = new UserRoleCategoryPermissionAction(TenantDbContext, MongoDatabase);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
            return true;
        }

        /// <summary>
        /// Every ValidateRequest overload sets "400" first so each early return leaves it in place.
        /// Success resets it to null for the caller to replace with "200".
        /// </summary>
        private bool ValidateRequest(ItemRelationPropertyByMetaItemPropertyIdRequest request, ItemRelationPropertyResponse response)
        {
            response.StatusCode = "400";

            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else
            {
                // Request.Id here is the item relation id, and ItemRelationPropertyId names the
                // meta item relation property being searched for.
                if (!IsItemRelationExists(request.Id))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.ItemRelation);
                    return false;
                }

                if (!IsMetaItemRelationPropertyExists(request.ItemRelationPropertyId))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItemProperty);
                    return false;
                }
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Adapter so Delete, whose response type differs, reuses the id and existence checks
        /// below. The status code and message are copied across.
        /// </summary>
        private bool ValidateRequest(ItemRelationPropertyRequest request, ItemRelationPropertyCRUDResponse response)
        {
            var _response = new ItemRelationPropertyResponse();
            var result = ValidateRequest(request, _response);
            response.StatusCode = _response.StatusCode;
            response.StatusMessage = _response.StatusMessage;
            return result;
        }

        /// <summary>
        /// Used by the single Get and, through the adapter, by Delete. It requires a positive id
        /// that exists in the property table.
        /// </summary>
        private bool ValidateRequest(ItemRelationPropertyRequest request, ItemRelationPropertyResponse response)
        {
            response.StatusCode = "400";

            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else
            {
                if (!IsItemRelationPropertyExists(request.Id))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.ItemRelationProperty);
                    return false;
                }
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Both checks share the generic invalid-request message. A missing relation is not
        /// reported as not-found here.
        /// </summary>
        private bool ValidateRequest(ItemRelationPropertyListRequest request, ItemRelationPropertiesResponse response)
        {
            response.StatusCode = "400";

            // Short-circuit: the existence query runs only for a positive id.
            if (request.Id <= 0 || !itemRelationAction.IsItemRelationExists(request.Id))
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            // The user id is looked up in the item table, so a user must exist as an item. A
            // UserId of 0 skips both this check and the category filter.
            if (request.UserId > 0)
            {
                if (!IsItemExists(request.UserId))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                    return false;
                }
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Post must name a relation plus one definition. The same definition must not already be
        /// linked to that relation.
        /// </summary>
        private bool ValidateRequest(ItemRelationPropertyPostRequest request, ItemRelationPropertyCRUDResponse response)
        {
            response.StatusCode = "400";

            // A null MetaItemRelationPropertyId makes "<= 0" false, so a request that supplies
            // only an item-metaitem id passes this first check.
            if (request.MetaItemRelationPropertyId <= 0 || request.ItemRelationId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else
            {
                if (!IsItemRelationExists(request.ItemRelationId))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.ItemRelation);
                    return false;
                }
                // When both ids are given, only the meta definition is checked. The later lookup
                // also prefers the meta definition because its id is positive.
                if (request.MetaItemRelationPropertyId != null)
                {
                    if (!IsMetaItemRelationPropertyExists(request.MetaItemRelationPropertyId.Value))
                    {
                        response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItemProperty);
                        return false;
                    }
                    // A relation may hold only one property row per definition. An existing row
                    // blocks Post, and Put is the path for changing its value.
                    if (IsMetaItemRelationPropertyExists(request.ItemRelationId, request.MetaItemRelationPropertyId.Value))
                    {
                        response.StatusMessage = string.Format(Resource.SameName_ValidationMessage, "Proeprty");
                        return false;
                    }
                }
                else if (request.ItemMetaItemRelationPropertyId != null)
                {
                    // The item-metaitem definition must exist before the duplicate check against
                    // this relation runs.
                    if (!IsitemMetaitemRelationPropertyExists(request.ItemMetaItemRelationPropertyId.Value))
                    {
                        response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItemProperty);
                        return false;
                    }
                    if (IsItemMetaitemRelationPropertyExists(request.ItemRelationId, request.ItemMetaItemRelationPropertyId.Value))
                    {
                        response.StatusMessage = string.Format(Resource.SameName_ValidationMessage, "Proeprty");
                        return false;
                    }
                }
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// With a positive Id, only the existence of that property row is checked, and the relation
        /// and definition ids in the request are not validated. With Id 0 or less, the relation
        /// must be positive and exist, and every definition id given must be positive and exist.
        /// </summary>
        private bool ValidateRequest(ItemRelationPropertyPutRequest request, ItemRelationPropertyPutResponse response)
        {
            response.StatusCode = "400";
            // A definition id that is present must be positive. An absent one (null) is allowed,
            // since only one of the two is expected.
            if (request.Id <= 0)
            {
                if ((request.ItemRelationId <= 0) || (request.MetaItemRelationPropertyId != null && request.MetaItemRelationPropertyId.Value <= 0) || (request.ItemMetaItemRelationPropertyId != null && request.ItemMetaItemRelationPropertyId.Value <= 0))
                {
                    response.StatusMessage = Resource.InvalidRequestMessage;
                    return false;
                }
            }
            
            // A positive Id that is not in the property table is reported as not-found under the
            // ItemProperty label.
            if (request.Id > 0 && !IsItemRelationPropertyExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.ItemProperty);
                return false;
            }
            // These lookups matter only when no property id was given, because Put then searches
            // or creates by relation and definition.
            if (request.Id <= 0)
            {
                if (!IsItemRelationExists(request.ItemRelationId))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.ItemRelation);
                    return false;
                }
                if (request.MetaItemRelationPropertyId != null)
                {
                    if (!IsMetaItemRelationPropertyExists(request.MetaItemRelationPropertyId.Value))
                    {
                        response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItemRelationProperty);
                        return false;
                    }
                }
                if (request.ItemMetaItemRelationPropertyId != null)
                {
                    if (!IsitemMetaitemRelationPropertyExists(request.ItemMetaItemRelationPropertyId.Value))
                    {
                        response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItemRelationProperty);
                        return false;
                    }
                }
            }

            response.StatusCode = null;
            return true;
        }

        // Cehk item relation exists
        private bool IsItemRelationExists(int itemRelationId)
        {
            // Existence checks build a Dapper-extension field predicate Id == value and ask the
            // repository whether any row matches.
            IFieldPredicate predicate = Predicates.Field<ItemRelation>(p => p.Id, Operator.Eq, itemRelationId);
            return _itemRelationRepository.Exists(predicate);
        }

        /// <summary>
        /// Checks whether the relation already has a property row for this meta definition. The
        /// repository expects the definition id first and the relation id second.
        /// </summary>
        private bool IsMetaItemRelationPropertyExists(int ItemRelationId, int MetaItemRelationPropertyId)
        {
            // Any matching row counts, whatever its status.
            return _irPropertyRepository.GetIRProperties(MetaItemRelationPropertyId, ItemRelationId).Any();
        }

        /// <summary>
        /// Checks the meta item relation property table for the definition itself, not for a link
        /// to a relation.
        /// </summary>
        private bool IsMetaItemRelationPropertyExists(int metaItemRelationPropertyId)
        {
            IFieldPredicate predicate = Predicates.Field<MetaItemRelationProperty>(p => p.Id, Operator.Eq, metaItemRelationPropertyId);
            return _metaItemRelationPropertyRepository.Exists(predicate);
        }

        /// <summary>
        /// Item-metaitem counterpart of the duplicate check: true when the relation already has a
        /// row for this definition.
        /// </summary>
        private bool IsItemMetaitemRelationPropertyExists(int ItemRelationId, int itemMetaitemRelationPropertyId)
        {
            return _irPropertyRepository.GetIRPropertiesByItemMIRPId(new List<int> { itemMetaitemRelationPropertyId }, ItemRelationId).Any();
        }

        /// <summary>
        /// Existence of the item-metaitem relation property definition by id.
        /// </summary>
        private bool IsitemMetaitemRelationPropertyExists(int itemMetaItemRelationPropertyId)
        {
            IFieldPredicate predicate = Predicates.Field<ItemMetaitemRelationProperty>(p => p.Id, Operator.Eq, itemMetaItemRelationPropertyId);
            return _itemMetaitemRelationPropertyRepository.Exists(predicate);
        }


        /// <summary>
        /// Existence of the property row itself, regardless of its status.
        /// </summary>
        private bool IsItemRelationPropertyExists(int itemRelationPropertyId)
        {
            IFieldPredicate predicate = Predicates.Field<ItemRelationProperty>(p => p.Id, Operator.Eq, itemRelationPropertyId);
            return _irPropertyRepository.Exists(predicate);
        }

        /// <summary>
        /// Existence of any item by id. This is used for the user id of list requests.
        /// </summary>
        private bool IsItemExists(int itemId)
        {
            IFieldPredicate predicate = Predicates.Field<Item>(p => p.Id, Operator.Eq, itemId);
            return _itemRepository.Exists(predicate);
        }

        /// <summary>
        /// Maps each row, drops entries with Id 0, then keeps one entry per definition.
        /// Meta-definition entries come first, followed by item-metaitem entries. Rows linked to
        /// neither kind are dropped.
        /// </summary>
        private IList<ItemRelationPropertyDto> MapAndDeduplicateItemRelationProperties(IList<ItemRelationProperty> repoItemProperties)
        {
            IList<ItemRelationPropertyDto> itemProperties = new List<ItemRelationPropertyDto>();
            try
            {
                foreach (ItemRelationProperty repoItemProperty in repoItemProperties)
                {
                    ItemRelationPropertyDto itemProperty = MapItemRelationProperty(repoItemProperty) as ItemRelationPropertyDto;
                    // An Id of 0 marks a row that mapping could not resolve, such as a mismatched
                    // item-metaitem definition or an exception.
                    if (itemProperty.Id > 0)
                    {
                        itemProperties.Add(itemProperty);
                    }
                }
                var responseEntities = new List<ItemRelationPropertyDto>();
                // GroupBy keeps first-seen order, and LastOrDefault takes the last row of each
                // group. For example, rows 5 and 9 both for definition 12, plus row 11 for
                // item-metaitem definition 3, give [9, 11].
                var metaRelationProperties = itemProperties.Where(i => i.MetaItemRelationPropertyId != null).GroupBy(obj => obj.MetaItemRelationPropertyId).Select(grp => grp.LastOrDefault()).ToList();
                if (metaRelationProperties != null && metaRelationProperties.Count > 0)
                {
                    responseEntities.AddRange(metaRelationProperties);
                }
                // Same reduction for item-metaitem definitions, appended after the meta ones.
                var itemMetaitemRelationProperties = itemProperties.Where(i => i.ItemMetaItemRelationPropertyId != null).GroupBy(obj => obj.ItemMetaItemRelationPropertyId).Select(grp => grp.LastOrDefault()).ToList();
                if (itemMetaitemRelationProperties != null && itemMetaitemRelationProperties.Count > 0)
                {
                    responseEntities.AddRange(itemMetaitemRelationProperties);
                }
                return responseEntities;
            }
            catch (Exception)
            {
                // If grouping throws, the mapped but undeduplicated list is returned.
                return itemProperties;
            }
        }

        /// <summary>
        /// Builds the list for one relation. In item-metaitem mode, it returns only existing rows
        /// with an item-metaitem definition, one per definition. In relation mode, it returns one
        /// entry per meta definition of the relation's meta relation, with placeholders for unset
        /// ones.
        /// </summary>
        private IList<ItemRelationPropertyDto> MapItemRelationProperties(IList<ItemRelationProperty> repoItemProperties, int relationId, bool isItemRelation)
        {
            IList<ItemRelationPropertyDto> itemProperties = new List<ItemRelationPropertyDto>();
            try
            {
                // Rows tied to meta definitions are skipped in this branch because the grouping
                // keeps only item-metaitem ids.
                if (!isItemRelation)
                {
                    foreach (ItemRelationProperty repoItemProperty in repoItemProperties)
                    {
                        ItemRelationPropertyDto itemProperty = MapItemRelationProperty(repoItemProperty) as ItemRelationPropertyDto;
                        if (itemProperty.Id > 0)
                        {
                            itemProperties.Add(itemProperty);
                        }
                    }
                    var responseEntities = new List<ItemRelationPropertyDto>();
                    // Keeps the last mapped row per item-metaitem definition, as in
                    // MapAndDeduplicateItemRelationProperties.
                    var itemMetaitemRelationProperties = itemProperties.Where(i => i.ItemMetaItemRelationPropertyId != null).GroupBy(obj => obj.ItemMetaItemRelationPropertyId).Select(grp => grp.LastOrDefault()).ToList();
                    if (itemMetaitemRelationProperties != null && itemMetaitemRelationProperties.Count > 0)
                    {
                        responseEntities.AddRange(itemMetaitemRelationProperties);
                    }
                    return responseEntities;
                }
                else
                {
                    // Relation mode is driven by the definition list rather than by the stored
                    // rows. Rows whose definition is not in that list, and rows with item-metaitem
                    // definitions, do not appear.
                    var itemRtProp = new MetaItemRelationPropertyAction(TenantDbContext,MongoDatabase);
                    var relationMetaItem = (_itemRelationRepository.GetById(relationId));
                    var metaItemRelPropListRequest = new MetaItemRelationPropertyListRequest();
                    // The definitions come from the meta relation that the item relation is an
                    // instance of, with category names included for the user filter.
                    metaItemRelPropListRequest.Id = relationMetaItem.MetaItemRelationId;
                    metaItemRelPropListRequest.IncludeCategoryName = true;
                    // Example: definitions 12 and 13 with a stored row only for 12 give a mapped
                    // entry for 12 and a placeholder with Id 0 and an empty value for 13.
                    foreach (MetaItemRelationPropertyDto miRelationProperty in itemRtProp.Get(metaItemRelPropListRequest).MetaItemRelationProperties)
                    {
                        // If several rows share a definition, the first one is used here, whereas
                        // the deduplicating path keeps the last.
                        var repoItemProperty = repoItemProperties.FirstOrDefault(obj => obj.MetaItemRelationPropertyId == miRelationProperty.Id);
                        ItemRelationPropertyDto itemProperty;
                        if (repoItemProperty != null)
                        {
                            itemProperty = MapItemRelationProperty(repoItemProperty, miRelationProperty);
                        }
                        else
                        {
                            // The placeholder carries the definition so the category filter and
                            // name sort in the list Get still work. Its Id of 0 tells callers the
                            // property has no stored row yet.
                            itemProperty = new ItemRelationPropertyDto
                            {
                                Id = 0,
                                Name = miRelationProperty.Name,
                                ItemRelationId = relationId,
                                MetaItemRelationPropertyId = miRelationProperty.Id,
                                MetaItemProperty = miRelationProperty,
                                ItemMetaItemRelationPropertyId = null,
                                ItemMetaItemProperty = null,
                                PropertyValueWord = string.Empty,
                                PropertyValueItems = new List<ObjectItemDto>(),
                            };
                        }
                        itemProperties.Add(itemProperty);
                    }
                    return itemProperties;
                }
            }
            catch (Exception)
            {
                // On any exception, the entries built so far are returned.
                return itemProperties;
            }
        }

        /// <summary>
        /// Maps a row whose meta definition is already known, which avoids fetching the definition
        /// again. ItemMetaItemProperty stays null on this path.
        /// </summary>
        private ItemRelationPropertyDto MapItemRelationProperty(ItemRelationProperty repoItemPoperty, MetaItemRelationPropertyDto miRelationProperty)
        {
            string propertyValueWord = string.Empty;
            IList<ObjectItemDto> propertyValueItems = new List<ObjectItemDto>();
            // The active value is the first word row with purpose PropertyDefaultValue whose
            // status has no Deleted entry. Older values are marked deleted on update, not removed.
            var repoPropertyWord = GetItemRelationPropertyWords(repoItemPoperty.Id).Where(w => w.WordPurpose.Equals((int)WordPurpose.PropertyDefaultValue) && !w.Status.Any(s => s.Status.Equals((int)WordStatus.Deleted))).FirstOrDefault();
            string name = string.Empty;
            ItemMetaitemRelationPropertyDto ItemMetaItemProperty = null;

            MetaItemRelationPropertyAction MRPropAction = new MetaItemRelationPropertyAction(TenantDbContext,MongoDatabase);

            // The definition's ValueType string is parsed to the enum and compared as an int with
            // the object value types. Object-typed values hold item ids instead of a word.
            if (repoPropertyWord != null && MRPropAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), miRelationProperty.ValueType)))
            {
                // The stored string is deserialized into object items, and each item is named from
                // its first non-deleted Name word.
                propertyValueItems = MRPropAction.GetDeserializedObjectItems(repoPropertyWord.ObjectItemIds);
                foreach (ObjectItemDto item in propertyValueItems)
                {
                    var itemName = GetItemWord(item.Id, WordPurpose.Name);
                    if (itemName != null)
                    {
                        item.Name = _wordRepository.GetById(itemName.WordId).Value;
                    }
                }
            }
            else
            {
                // For plain values, the text is read from the word table. With no active word, or
                // a null WordId, the value stays empty.
                if (repoPropertyWord != null)
                {
                    if (repoPropertyWord.WordId != null)
                    {
                        propertyValueWord = _wordRepository.GetById((int)repoPropertyWord.WordId).Value;
                    }
                }
            }
            name = miRelationProperty.Name;
            var itemProperty = new ItemRelationPropertyDto
            {
                Id = repoItemPoperty.Id,
                Name = name,
                ItemRelationId = repoItemPoperty.ItemRelationId,
                MetaItemRelationPropertyId = repoItemPoperty.MetaItemRelationPropertyId,
                MetaItemProperty = miRelationProperty,
                ItemMetaItemRelationPropertyId = repoItemPoperty.ItemMetaItemRelationPropertyId,
                ItemMetaItemProperty = ItemMetaItemProperty,
                Status = GetDtoListObject<StatusDto>(repoItemPoperty.Status),
                PropertyValueWord = propertyValueWord,
                PropertyValueItems = propertyValueItems
            };
            return itemProperty;
        }

        /// <summary>
        /// General mapper: it resolves the row's definition, either a meta one or an item-metaitem
        /// one matched to the relation's item, and then the value. It returns an empty DTO with Id
        /// 0 for a null row, a definition mismatch, or any exception.
        /// </summary>
        private object MapItemRelationProperty(ItemRelationProperty repoItemPoperty)
        {
            try
            {                
                // Cleared only when the item-metaitem definition fails to match, which turns the
                // result into the empty DTO.
                var returnFlag = true;
                if (repoItemPoperty != null)
                {
                    string propertyValueWord = string.Empty;
                    IList<ObjectItemDto> propertyValueItems = new List<ObjectItemDto>();
                    // Same active-value rule as the overload above: a PropertyDefaultValue word
                    // with no Deleted status.
                    var repoPropertyWord = GetItemRelationPropertyWords(repoItemPoperty.Id).Where(w => w.WordPurpose.Equals((int)WordPurpose.PropertyDefaultValue) && !w.Status.Any(s => s.Status.Equals((int)WordStatus.Deleted))).FirstOrDefault();

                    var MRPropAction = new MetaItemRelationPropertyAction(TenantDbContext,MongoDatabase);
                    var IMRPropAction = new ItemMetaitemRelationPropertyAction(TenantDbContext,MongoDatabase);
                    string name = string.Empty;
                    MetaItemRelationPropertyDto metaIRProperty = null;
                    ItemMetaitemRelationPropertyDto metaIMRProperty = null;
                    // A row linked to neither kind of definition skips both branches and maps with
                    // an empty name and null definitions.
                    if (repoItemPoperty.MetaItemRelationPropertyId != null)
                    {
                        MetaItemRelationPropertyRequest metaIRPropRequest = new MetaItemRelationPropertyRequest();
                        metaIRPropRequest.Id = repoItemPoperty.MetaItemRelationPropertyId.Value;
                        metaIRPropRequest.IncludeCategoryName = true;
                        // The meta definition is fetched with category names so the list Get can
                        // filter and sort on it.
                        metaIRProperty = MRPropAction.Get(metaIRPropRequest).MetaItemRelationProperty;

                        // Meta definitions resolve object item names from the Name word only. The
                        // item-metaitem branch below prefers DisplayName.
                        if (repoPropertyWord != null && MRPropAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaIRProperty.ValueType)))
                        {
                            propertyValueItems = MRPropAction.GetDeserializedObjectItems(repoPropertyWord.ObjectItemIds);
                            foreach (ObjectItemDto item in propertyValueItems)
                            {
                                var itemName = GetItemWord(item.Id, WordPurpose.Name);
                                if (itemName != null)
                                {
                                    item.Name = _wordRepository.GetById(itemName.WordId).Value;
                                }
                            }
                        }
                        else
                        {
                            if (repoPropertyWord != null)
                            {
                                if (repoPropertyWord.WordId != null)
                                {
                                    propertyValueWord = _wordRepository.GetById((int)repoPropertyWord.WordId).Value;
                                }
                            }
                        }
                        name = metaIRProperty.Name;
                    }
                    else if (repoItemPoperty.ItemMetaItemRelationPropertyId != null)
                    {
                        // Works out which end of the relation is the item that carries
                        // item-metaitem definitions. GetItemRelationsById is expected to fill
                        // FromItem and ToItem.
                        var relationMetaItem = _itemRelationRepository.GetItemRelationsById(repoItemPoperty.ItemRelationId).FirstOrDefault();
                        // Finds the id of the word "WebMethodGroup" under the MetaItem semantic
                        // and the meta item named by that word in the TestSync system enterprise.
                        // That meta item marks which side of the relation is compared.
                        var metaItemTypeId = _wordRepository.GetWordByValueAndSemanticId("WebMethodGroup", (int)SemanticWord.MetaItem).Select(w => w.Id).FirstOrDefault();
                        var itemMetaItemId = _metaItemRepository.GetMetaItemByWordId(metaItemTypeId, (int)WordPurpose.Name, 0, (int)SystemEnterprise.TestSync).Select(mi => mi.Id).FirstOrDefault();
                        // If the from-item belongs to that meta item, the to-item's meta item is
                        // used. Otherwise the from-item's meta item is used.
                        var metaItemId = relationMetaItem.FromItem.MetaItemId == itemMetaItemId ? relationMetaItem.ToItem.MetaItemId : relationMetaItem.FromItem.MetaItemId;
                        // The item id comes from the opposite side of the choice above. For
                        // example, if FromItem.MetaItemId equals itemMetaItemId, then metaItemId
                        // is ToItem.MetaItemId and itemId is FromItemId.
                        var itemId = relationMetaItem.FromItem.MetaItemId == itemMetaItemId ? relationMetaItem.FromItemId : relationMetaItem.ToItemId;
                        // Starts as the row's own definition id and is replaced by a relation id
                        // when a matching item-metaitem relation is found.
                        var itemMIRelationId = repoItemPoperty.ItemMetaItemRelationPropertyId.Value;
                        // Item-metaitem relations link the chosen item to the chosen meta item.
                        // Definitions belong to one of these relations.
                        var validItemMetaItemRelations = _itemMetaitemRelationRepository.GetRelationsByItemAndMetaitem(itemId, metaItemId).ToList();
                        //fetch by clone MIRP
                        var itemMetaItem = _metaItemRepository.GetById(metaItemId);

                        // For a cloned meta item with no relations of its own, the source meta
                        // item is used instead. MetaItemId switches too, so the definition lookup
                        // below uses the source.
                        if (itemMetaItem.ClonedMetaItemId != null && itemMetaItem.ClonedMetaItemId.Value != 0)
                        {
                            if (validItemMetaItemRelations.Count() == 0)
                            {
                                metaItemId = itemMetaItem.ClonedMetaItemId.Value;
                                var itemMetaItemRelations = _itemMetaitemRelationRepository.GetRelationsByItemAndMetaitem(itemId, itemMetaItem.ClonedMetaItemId.Value).
                                    Where(i => !validItemMetaItemRelations.Any(y => y.ItemId == i.ItemId)).OrderBy(obj => obj.ItemId).ToList();
                                validItemMetaItemRelations.AddRange(itemMetaItemRelations);
                            }
                        }

                        // The first relation found is taken as the one the definition must belong
                        // to.
                        if (validItemMetaItemRelations != null && validItemMetaItemRelations.Count() > 0)
                        {
                            itemMIRelationId = validItemMetaItemRelations[0].Id;
                        }

                        // The definition is fetched in the context of the resolved meta item, with
                        // category names for filtering.
                        var reqItemProperty = new ItemMetaitemRelationPropertyByMIDRequest { Id = repoItemPoperty.ItemMetaItemRelationPropertyId.Value, MetaItemId = metaItemId, IncludeCategoryName = true };
                        metaIMRProperty = IMRPropAction.Get(reqItemProperty).ItemMetaitemRelationProperty;
                        // The definition is accepted only when its ItemMetaitemRelationId equals
                        // the chosen relation id. Otherwise the row maps to the empty DTO and
                        // callers drop it.
                        if (metaIMRProperty != null && itemMIRelationId == metaIMRProperty.ItemMetaitemRelationId)
                        {
                            if (repoPropertyWord != null && metaIMRProperty.ValueType != null && MRPropAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaIMRProperty.ValueType)))
                            {
                                propertyValueItems = MRPropAction.GetDeserializedObjectItems(repoPropertyWord.ObjectItemIds);
                                foreach (ObjectItemDto item in propertyValueItems)
                                {
                                    // Object item names prefer the DisplayName word and fall back
                                    // to the Name word. An item with neither keeps its
                                    // deserialized name.
                                    var itemName = GetItemWord(item.Id, WordPurpose.DisplayName);
                                    if (itemName == null)
                                    {
                                        itemName = GetItemWord(item.Id, WordPurpose.Name);
                                    }
                                    if (itemName != null)
                                    {
                                        item.Name = _wordRepository.GetById(itemName.WordId).Value;
                                    }
                                }
                            }
                            else
                            {
                                if (repoPropertyWord != null)
                                {
                                    if (repoPropertyWord.WordId != null)
                                    {
                                        propertyValueWord = _wordRepository.GetById((int)repoPropertyWord.WordId).Value;
                                    }
                                }
                            }
                            // The DTO name comes from the definition, not from the property row.
                            name = metaIMRProperty.Name;
                        }
                        else
                        {
                            returnFlag = false;
                        }
                    }
                    if (returnFlag)
                    {
                        var itemProperty = new ItemRelationPropertyDto
                        {
                            Id = repoItemPoperty.Id,
                            Name = name,
                            ItemRelationId = repoItemPoperty.ItemRelationId,
                            MetaItemRelationPropertyId = repoItemPoperty.MetaItemRelationPropertyId,
                            MetaItemProperty = metaIRProperty,
                            ItemMetaItemRelationPropertyId = repoItemPoperty.ItemMetaItemRelationPropertyId,
                            ItemMetaItemProperty = metaIMRProperty,
                            Status = GetDtoListObject<StatusDto>(repoItemPoperty.Status),
                            PropertyValueWord = propertyValueWord,
                            PropertyValueItems = propertyValueItems
                        };
                        return itemProperty;
                    }
                }
                // Reached for a null row or a rejected item-metaitem definition. Its Id of 0 is
                // what the list paths filter on.
                return new ItemRelationPropertyDto();

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new ItemRelationPropertyDto();
            }
        }

        /// <summary>
        /// Maps each value word row. Since each row's mapping catches its own errors, the outer
        /// catch rarely adds more than logging.
        /// </summary>
        private IList<ItemRelationPropertyWordDto> MapItemRelationPropertyWords(IList<ItemRelationPropertyWord> repoRelationPropertyWords)
        {
            IList<ItemRelationPropertyWordDto> relationPropertyWords = new List<ItemRelationPropertyWordDto>();

            try
            {
                foreach (ItemRelationPropertyWord repoRelationPropertyWord in repoRelationPropertyWords)
                {
                    relationPropertyWords.Add(MapItemRelationPropertyWord(repoRelationPropertyWord));
                }
                return relationPropertyWords;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return relationPropertyWords;
            }
        }

        /// <summary>
        /// ObjectItemIds carries the raw serialized object item string. Status is parsed from its
        /// JSON into a list.
        /// </summary>
        private ItemRelationPropertyWordDto MapItemRelationPropertyWord(ItemRelationPropertyWord repoRelationPropertyWord)
        {
            try
            {
                ItemRelationPropertyWordDto relationPropertyWord = new ItemRelationPropertyWordDto
                {
                    Id = repoRelationPropertyWord.Id,
                    ItemRelationPropertyId = repoRelationPropertyWord.ItemRelationPropertyId,
                    WordId = repoRelationPropertyWord.WordId,
                    WordPurpose = repoRelationPropertyWord.WordPurpose,
                    ObjectItemIds = repoRelationPropertyWord.ObjectItemId,
                    Status = GetDtoListObject<StatusDto>(repoRelationPropertyWord.Status).ToList()
                };
                return relationPropertyWord;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new ItemRelationPropertyWordDto();
            }
        }

        /// <summary>
        /// Creates a property row for Put and stores the request's value. Object types store
        /// ObjectItems only when it is non-empty. Other types store ValueWord, or an empty string
        /// when it is null, and encrypt it when the type is Password.
        /// </summary>
        private int AddNewItemPropertyAndValueWord(ItemRelationPropertyPutRequest request)
        {
            var iMRPropAction = new ItemMetaitemRelationPropertyAction(TenantDbContext,MongoDatabase);
            var mRPropAction = new MetaItemRelationPropertyAction(TenantDbContext,MongoDatabase);
            MetaItemRelationPropertyDto metaItemRProperty;
            ItemMetaitemRelationPropertyDto IMRProperty;
            // Exactly one of the two definitions is loaded. The meta definition is used when its
            // id is positive.
            GetMetaitemRelationProperty(request, mRPropAction, iMRPropAction, out metaItemRProperty, out IMRProperty);
            ItemRelationProperty repoItemProperty = new ItemRelationProperty()
            {
                ItemRelationId = request.ItemRelationId,
                MetaItemRelationPropertyId = request.MetaItemRelationPropertyId,
                ItemMetaItemRelationPropertyId = request.ItemMetaItemRelationPropertyId,
                Status = GetEntityStatusJson(EntityStatus.Created)
            };
            // The row is added first, and the Id read after Add becomes the foreign key of the
            // value word row.
            _irPropertyRepository.Add(repoItemProperty);
            // A null meta definition means the item-metaitem definition was loaded, so the else-if
            // branches rely on IMRProperty.
            if (metaItemRProperty != null)
            {
                if (mRPropAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemRProperty.ValueType)))
                {
                    // An empty or null ObjectItems adds no value row, so the property starts
                    // without a value.
                    if (!String.IsNullOrEmpty(request.ObjectItems))
                    {
                        AddItemRelationPropertyValueWord(request.ObjectItems, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, true);
                    }
                }
                else
                {
                    var encPwd = request.ValueWord ?? string.Empty;
                    // Passwords are encrypted with CryptorEngine before being stored as a word.
                    if ((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemRProperty.ValueType) == (int)MetaItemPropertyValueType.Password)
                    {
                        encPwd = CryptorEngine.Encrypt(encPwd, true);
                    }
                    AddItemRelationPropertyValueWord(encPwd, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, false);
                }
            }
            else if (iMRPropAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), IMRProperty.ValueType)))
            {
                if (!String.IsNullOrEmpty(request.ObjectItems))
                {
                    AddItemRelationPropertyValueWord(request.ObjectItems, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, true);
                }
            }
            else
            {
                // Plain item-metaitem values follow the same rule: a null ValueWord becomes an
                // empty string, which is encrypted when the type is Password.
                var encPwd = request.ValueWord ?? string.Empty;
                if ((int)Enum.Parse(typeof(MetaItemPropertyValueType), IMRProperty.ValueType) == (int)MetaItemPropertyValueType.Password)
                {
                    encPwd = CryptorEngine.Encrypt(encPwd, true);
                }
                AddItemRelationPropertyValueWord(encPwd, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, false);
            }
            // Put re-reads this id through Get to return the mapped DTO.
            return repoItemProperty.Id;
        }

        /// <summary>
        /// Creates the property row for Post and seeds its value from the definition's defaults.
        /// DefaultObjectItems is serialized to JSON for object types, and DefaultWordValue is used
        /// otherwise, encrypted when the type is Password.
        /// </summary>
        private ItemRelationProperty AddItemPropertyAndValueWord(ItemRelationPropertyPostRequest request)
        {
            var iMRPropAction = new ItemMetaitemRelationPropertyAction(TenantDbContext,MongoDatabase);
            var mRPropAction = new MetaItemRelationPropertyAction(TenantDbContext,MongoDatabase);
            MetaItemRelationPropertyDto metaItemRProperty;
            ItemMetaitemRelationPropertyDto IMRProperty;
            // Post validation guarantees the chosen definition exists, so the out value used below
            // is expected to be non-null.
            GetMetaitemRelationProperty(request, mRPropAction, iMRPropAction, out metaItemRProperty, out IMRProperty);
            ItemRelationProperty repoItemProperty = new ItemRelationProperty()
            {
                ItemRelationId = request.ItemRelationId,
                MetaItemRelationPropertyId = request.MetaItemRelationPropertyId,
                ItemMetaItemRelationPropertyId = request.ItemMetaItemRelationPropertyId,
                Status = GetEntityStatusJson(EntityStatus.Created)
            };
            // Add must run before the value word so the new row's Id is available.
            _irPropertyRepository.Add(repoItemProperty);
            if (metaItemRProperty != null)
            {
                if (mRPropAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemRProperty.ValueType)))
                {
                    // With no default object items, no value row is written.
                    if (metaItemRProperty.DefaultObjectItems != null)
                    {
                        // The default items are serialized into the same string format that
                        // GetDeserializedObjectItems reads back.
                        var serializedValue = this.GetJsonString(metaItemRProperty.DefaultObjectItems);
                        AddItemRelationPropertyValueWord(serializedValue, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, true);
                    }
                }
                else
                {
                    // The definition's default text is stored as the initial value, unlike Put,
                    // which takes ValueWord from the request.
                    var encPwd = metaItemRProperty.DefaultWordValue;
                    if ((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemRProperty.ValueType) == (int)MetaItemPropertyValueType.Password)
                    {            
                        encPwd = CryptorEngine.Encrypt(encPwd, true);
                    }
                    AddItemRelationPropertyValueWord(encPwd, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, false);
                }
            }
            else if (iMRPropAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), IMRProperty.ValueType)))
            {
                // Item-metaitem object defaults follow the same rule: they are stored only when
                // present.
                if (IMRProperty.DefaultObjectItems != null)
                {
                    var serializedValue = this.GetJsonString(IMRProperty.DefaultObjectItems);
                    AddItemRelationPropertyValueWord(serializedValue, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, true);
                }
            }
            else
            {
                // Plain item-metaitem default, encrypted for the Password type.
                var encPwd = IMRProperty.DefaultWordValue;
                if ((int)Enum.Parse(typeof(MetaItemPropertyValueType), IMRProperty.ValueType) == (int)MetaItemPropertyValueType.Password)
                {
                    encPwd = CryptorEngine.Encrypt(encPwd, true);
                }
                AddItemRelationPropertyValueWord(encPwd, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, false);
            }
            return repoItemProperty;
        }

        /// <summary>
        /// Loads the definition named by a Post request. The meta definition is used when its id is
        /// positive, otherwise the item-metaitem one. Both out values start null so only the loaded
        /// one is set.
        /// </summary>
        private void GetMetaitemRelationProperty(ItemRelationPropertyPostRequest request, MetaItemRelationPropertyAction MRelationPropertyAction, ItemMetaitemRelationPropertyAction IMRelationPropertyAction, out MetaItemRelationPropertyDto metaItemProperty, out ItemMetaitemRelationPropertyDto IMRProperty)
        {
            metaItemProperty = null;
            IMRProperty = null;
            if (request.MetaItemRelationPropertyId > 0)
            {
                var reqProperty = new MetaItemRelationPropertyRequest
                {
                    Id = request.MetaItemRelationPropertyId.Value
                };
                metaItemProperty = MRelationPropertyAction.Get(reqProperty).MetaItemRelationProperty;
            }
            else
            {
                // Reached when MetaItemRelationPropertyId is null or not positive. It reads
                // ItemMetaItemRelationPropertyId.Value.
                var reqProperty = new ItemMetaitemRelationPropertyRequest
                {
                    Id = request.ItemMetaItemRelationPropertyId.Value
                };
                IMRProperty = IMRelationPropertyAction.Get(reqProperty).ItemMetaitemRelationProperty;
            }
            return;
        }

        /// <summary>
        /// Same selection for a Put request, which is a separate request type.
        /// </summary>
        private void GetMetaitemRelationProperty(ItemRelationPropertyPutRequest request, MetaItemRelationPropertyAction MRelationPropertyAction, ItemMetaitemRelationPropertyAction IMRelationPropertyAction, out MetaItemRelationPropertyDto metaItemProperty, out ItemMetaitemRelationPropertyDto IMRProperty)
        {
            metaItemProperty = null;
            IMRProperty = null;
            if (request.MetaItemRelationPropertyId > 0)
            {
                var reqProperty = new MetaItemRelationPropertyRequest
                {
                    Id = request.MetaItemRelationPropertyId.Value
                };
                metaItemProperty = MRelationPropertyAction.Get(reqProperty).MetaItemRelationProperty;
            }
            else
            {
                var reqProperty = new ItemMetaitemRelationPropertyRequest
                {
                    Id = request.ItemMetaItemRelationPropertyId.Value
                };
                IMRProperty = IMRelationPropertyAction.Get(reqProperty).ItemMetaitemRelationProperty;
            }
            return;
        }


        /// <summary>
        /// Writes one PropertyDefaultValue row. For object types, the string goes into ObjectItemId
        /// with no word. Otherwise a word is created or reused, and its id is stored.
        /// </summary>
        private void AddItemRelationPropertyValueWord(string wordValue, int itemRelationPropertyId, WordPurpose wordPurpose, bool IsObjectValueType)
        {
            if (IsObjectValueType)
            {// If this is objectvalue type then we will not craete word for that value
                // The object-item string is stored verbatim, and its status starts as Created.
                ItemRelationPropertyWord defaultword = new ItemRelationPropertyWord
                {
                    ItemRelationPropertyId = itemRelationPropertyId,
                    WordId = null,
                    ObjectItemId = wordValue,
                    WordPurpose = (int)wordPurpose,
                    Status = GetWordStatusJson(WordStatus.Created)
                };
                _irPropertyWordRepository.Add(defaultword);
            }
            else
            {
                AddItemRelationPropertyWord(wordValue, itemRelationPropertyId, wordPurpose);
            }
        }
        /// <summary>
        /// Stores a plain value through the word table. CreateUpdateWord returns the word id under
        /// the ItemRelationProperty semantic.
        /// </summary>
        private void AddItemRelationPropertyWord(string wordValue, int itemRelationPropertyId, WordPurpose wordPurpose)
        {
            ItemRelationPropertyWord defaultword = new ItemRelationPropertyWord
            {
                ItemRelationPropertyId = itemRelationPropertyId,
                WordPurpose = (int)wordPurpose,
                Status = GetWordStatusJson(WordStatus.Created),
                WordId = CreateUpdateWord(wordValue, (int)SemanticWord.ItemRelationProperty, _wordRepository)
            };
            _irPropertyWordRepository.Add(defaultword);
        }


        /// <summary>
        /// Replaces the value of an existing row. The current active default-value word is marked
        /// deleted and a new word row is added. The value type comes from the stored row's
        /// definition, not from the request.
        /// </summary>
        private void UpdateRelationPropertyValueWord(ItemRelationPropertyPutRequest request, int itemRelationPropertyId)
        {
            // The repository is asked for the default-value word of this property. Only the first
            // returned row is marked deleted.
            var ItemrelationPropertyord = _irPropertyWordRepository.GetItemRelationPropertyDefaultWordById(itemRelationPropertyId, (int)WordPurpose.PropertyDefaultValue).FirstOrDefault();
            if (ItemrelationPropertyord != null)
            {
                // A Deleted entry is appended to the status JSON. The old row stays, and reads
                // skip it by this status.
                ItemrelationPropertyord.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, ItemrelationPropertyord.Status);
                _irPropertyWordRepository.Update(ItemrelationPropertyord);
            }

            var mRPropAction = new MetaItemRelationPropertyAction(TenantDbContext,MongoDatabase);
            // Put calls this only for a positive id, so the value type is looked up from the
            // stored row.
            string metaItemIRPValueType = itemRelationPropertyId > 0 ? GetMetaItemRelationPropertyValueType(itemRelationPropertyId) : "";

            // For object types, a null ObjectItems leaves the property with no active value after
            // the old one was marked deleted. An empty string is stored as given, unlike in
            // AddNewItemPropertyAndValueWord.
            if (mRPropAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemIRPValueType)))
            {
                if (request.ObjectItems != null)
                {
                    AddItemRelationPropertyValueWord(request.ObjectItems, itemRelationPropertyId, WordPurpose.PropertyDefaultValue, true);
                }
            }
            else
            {
                // Plain values: a null ValueWord becomes an empty string, which is encrypted for
                // the Password type.
                var encPwd = request.ValueWord ?? string.Empty;
                if ((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemIRPValueType) == (int)MetaItemPropertyValueType.Password)
                {
                    encPwd = CryptorEngine.Encrypt(encPwd, true);
                }
                AddItemRelationPropertyValueWord(encPwd, itemRelationPropertyId, WordPurpose.PropertyDefaultValue, false);
            }
        }

        /// <summary>
        /// Returns the enum name of the value type of the row's definition, looked up through
        /// whichever definition id is set. It returns an empty string when the row does not exist
        /// or has neither id.
        /// </summary>
        private string GetMetaItemRelationPropertyValueType(int itemRelationPropertyId)
        {
            var metaItemRelPropValueType = string.Empty;
            var itemRelProperty = _irPropertyRepository.GetById(itemRelationPropertyId);
            if (itemRelProperty != null)
            {
                if (itemRelProperty.MetaItemRelationPropertyId.HasValue)
                {
                    // The stored int is cast to the enum and turned into its name so callers can
                    // Enum.Parse it back. An int with no named member becomes its digits, which
                    // Enum.Parse also accepts.
                    metaItemRelPropValueType = ((MetaItemPropertyValueType)_metaItemRelationPropertyRepository.GetById(itemRelProperty.MetaItemRelationPropertyId.Value).ValueType).ToString();
                }
                else if (itemRelProperty.ItemMetaItemRelationPropertyId.HasValue)
                {
                    metaItemRelPropValueType = ((MetaItemPropertyValueType)_itemMetaitemRelationPropertyRepository.GetById(itemRelProperty.ItemMetaItemRelationPropertyId.Value).ValueType).ToString();
                }
            }
            return metaItemRelPropValueType;
        }

        #endregion
    }
}
