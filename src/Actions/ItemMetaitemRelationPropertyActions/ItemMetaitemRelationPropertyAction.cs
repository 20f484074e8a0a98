/*
 * Serves get, list, create, update and soft-delete requests for properties attached to an
 * item-to-metaitem relation, storing each property's texts and default value as word rows keyed by
 * purpose. Reads go through MapProperty, which assembles texts, defaults, category and
 * enterprise/perspective data into a DTO. Post creates the property on the posted relation and on
 * each relation returned by the clone lookup, then adds a matching item relation property with its
 * default value to every item relation from the relation's item to its target metaitem. Put runs
 * one update helper for the requested property and then for each clone property. Delete only
 * changes the status. All repositories share the tenant context given to the constructor, and each
 * request method turns exceptions into a "500" response.
 */
using System.Linq;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;
using System;
using System.Collections.Generic;

namespace TestSyncLibrary.Actions.ItemMetaitemRelationPropertyActions
{
    /// <summary>
    /// Request methods build their own response objects; the only instance state is the repository
    /// set below.
    /// </summary>
    public class ItemMetaitemRelationPropertyAction : AbstractAction
    {
        /// <summary>
        /// These repositories are assigned only by InitializeRepositories, so with a null tenant
        /// context they all stay null and every repository call throws.
        /// </summary>
        private EnterprisePerspectiveRepository _enterprisePerspectiveRepository;
        private MetaItemEnterprisePerspectiveRepository _metaItemEnterprisePerspectiveRepository;
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;

        private ItemMetaitemRelationPropertyRepository _itemMetaitemRelationPropertyRepository;
        private ItemMetaitemRelationPropertyWordRepository _itemMetaitemRelationPropertyWordRepository;
        private WordRepository _wordRepository;
        private ItemRepository _itemRepository;
        private ItemWordRepository _itemWordRepository;
        private MetaItemRepository _metaItemRepository;


        /// <summary>
        /// This group serves the item-level side: item relations, their properties and those
        /// properties' word rows, plus the meta relation properties that
        /// GetMetaItemRelationPropertyValueType falls back to.
        /// </summary>
        private ItemRelationRepository _itemRelationRepository;
        private ItemRelationPropertyRepository _itemRelationPropertyRepository;
        private ItemRelationPropertyWordRepository _itemRelationPropertyWordRepository;
        private MetaItemRelationPropertyRepository _metaItemRelationPropertyRepository;

        /// <summary>
        /// The base class keeps both databases; only the tenant context is used in this class.
        /// </summary>
        public ItemMetaitemRelationPropertyAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            // The boolean result is ignored; a null context is not reported here.
            InitializeRepositories();
        }

        #region Public Methods
        /// <summary>
        /// Reads one property by its id; validation first sets a "400" status, which stays unless
        /// the lookup succeeds and "200" replaces it.
        /// </summary>
        public ItemMetaitemRelationPropertyResponse Get(ItemMetaitemRelationPropertyRequest request)
        {
            var response = new ItemMetaitemRelationPropertyResponse();

            try
            {
                if (ValidateGetRequest(request, response))
                {
                    // The row is loaded a second time because ValidateGetRequest only checks that
                    // it exists.
                    var repoProperyt = _itemMetaitemRelationPropertyRepository.GetById(request.Id);
                    // MapProperty returns object, so the cast is needed; a row that maps to a
                    // non-DTO gives a null property here.
                    response.ItemMetaitemRelationProperty = MapProperty(repoProperyt, request.IncludeCategoryName) as ItemMetaitemRelationPropertyDto;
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

        /// <summary>
        /// Unlike the other Get, this overload runs no validation: if no row matches both ids,
        /// FirstOrDefault gives null and the response still reports "200" with a null property.
        /// </summary>
        public ItemMetaitemRelationPropertyResponse Get(ItemMetaitemRelationPropertyByMIDRequest request)
        {
            var response = new ItemMetaitemRelationPropertyResponse();

            try
            {
                var repoProperyt = _itemMetaitemRelationPropertyRepository.GetPropertieById(request.Id, request.MetaItemId).FirstOrDefault();

                response.ItemMetaitemRelationProperty = MapProperty(repoProperyt, request.IncludeCategoryName) as ItemMetaitemRelationPropertyDto;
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
        /// Lists the properties of one relation, with "400" when the relation id is not positive or
        /// not found.
        /// </summary>
        public ItemMetaitemRelationPropertyListResponse Get(ItemMetaitemRelationPropertyListRequest request)
        {
            var response = new ItemMetaitemRelationPropertyListResponse();

            try
            {
                if (ValidateGetListRequest(request, response))
                {
                    var properties = _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationId(request.Id).ToList();
                    // MapProperties sets CategorySequence; the filter keeps only DTOs with a
                    // positive Id, and the list is then ordered by the stored Sequence, so equal
                    // sequences keep their mapped order.
                    response.ItemMetaitemRelationProperties = MapProperties(properties, request.IncludeCategoryName).Where(w => w.Id > 0).OrderBy(o => o.Sequence).ToList();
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
        /// Creates the property on the posted relation, copies it to each clone relation, and
        /// propagates every new copy to the matching item relations.
        /// </summary>
        public ItemMetaitemRelationProeprtyCRUDResponse Post(ItemMetaitemRelationPropertyPostRequest request)
        {
            var response = new ItemMetaitemRelationProeprtyCRUDResponse();

            try
            {
                if (ValidatePostRequest(request, response))
                {
                    var repoProperty = new ItemMetaitemRelationProperty();

                    // The sequence is computed here, before the insert, from the relation's
                    // current properties.
                    repoProperty = PreparePropertyEntity(request);                    

                    // Each create runs in its own transaction, so the original copy is already
                    // committed if a later clone fails and the catch reports "500".
                    TenantDbContext.RunInTransaction(() =>
                    {
                        CreateMetaItemRelationProperty(request, repoProperty);
                    });

                    // The clone relations are looked up by the posted relation id before the loop
                    // changes that id on the request.
                    var RelatedMetaitemRelAddedIds = _itemMetaitemRelationRepository.GetRelationForCloneMetaItemFromRelation(request.ItemMetaitemRelationId).ToList();
                    // Kept so the original copy can still be propagated after the loop has changed
                    // the request.
                    var originalRelationId = request.ItemMetaitemRelationId;

                    foreach (var relId in RelatedMetaitemRelAddedIds)
                    {
                        if (relId.Id > 0)
                        {
                            // This overwrites the request's relation id, so after the loop the
                            // request refers to the last clone, not to the relation the caller
                            // posted to.
                            request.ItemMetaitemRelationId = relId.Id;
                            // A fresh entity is prepared per clone, so its Sequence is one above
                            // the highest sequence on that clone relation, not on the posted one.
                            var cloneProperty = PreparePropertyEntity(request);

                            TenantDbContext.RunInTransaction(() =>
                            {
                                CreateMetaItemRelationProperty(request, cloneProperty);
                            });

                            // Propagation passes checkBeforeCreate false, so an item relation
                            // property is added for each matching item relation without looking
                            // for an existing one.
                            AddItemMetaItemRelationPropertyToItemRelations(request.ItemMetaitemRelationId, cloneProperty, false);
                        }
                    }

                    // repoProperty here is the original relation's copy, so the returned Id and
                    // this propagation refer to the relation the caller posted to.
                    if (repoProperty.Id > 0)
                    {
                        // The Id is read after Add, as CreateMetaItemRelationProperty does for its
                        // word rows, so a positive value here means the insert assigned one.
                        response.Id = repoProperty.Id;
                        response.StatusCode = "200";
                        response.StatusMessage = Resource.MIRelationPropertyCreatedSuccessMessage;
                        AddItemMetaItemRelationPropertyToItemRelations(originalRelationId, repoProperty, false);
                    }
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
        /// Updates the requested property first and stops with "500" if that fails; clone
        /// properties are updated only after it succeeds.
        /// </summary>
        public ItemMetaitemRelationPropertyPutResponse Put(ItemMetaitemRelationPropertyPutRequest request)
        {
            var response = new ItemMetaitemRelationPropertyPutResponse();

            try
            {
                if (ValidatePutRequest(request, response))
                {
                    // The helper validates again and reports only a boolean, so its own error text
                    // does not reach this response.
                    if (!UpdateItemMetaitemRelationPropertyWord(request, request.Id))
                    {
                        response.StatusCode = "500";
                        response.StatusMessage = Resource.ResponseWithErrorMessage;
                        return response;
                    }
                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resource.PropertyUpdatedSuccessMessage;                    

                    // Clone properties are fetched by the requested property id, after that
                    // property has been updated.
                    var RelatedMetaitemProperty = _itemMetaitemRelationPropertyRepository.GetPropertiesForCloneMetaItem(request.Id).ToList();

                    foreach (var prop in RelatedMetaitemProperty)
                    {
                        if (prop.Id > 0)
                        {
                            // The result for each clone is ignored; the response keeps the "200"
                            // set for the original.
                            UpdateItemMetaitemRelationPropertyWord(request, prop.Id);
                        }
                    }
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
        /// Soft delete: the row stays and only its status changes.
        /// </summary>
        public ItemMetaitemRelationProeprtyDeleteResponse Delete(ItemMetaitemRelationPropertyDeleteRequest request)
        {
            var response = new ItemMetaitemRelationProeprtyDeleteResponse();

            try
            {
                // For a non-positive id the validator writes nothing, so the response is returned
                // with its default status and message.
                if (ValidateDeleteRequest(request, response))
                {
                    var ItemMetaitemRelationProperty = _itemMetaitemRelationPropertyRepository.GetById(request.Id);

                    TenantDbContext.RunInTransaction(() =>
                    {
                        // The stored status is replaced by AppendAndGetEntityStatusJson's result
                        // for Deleted, built from the current status, and written back inside one
                        // transaction.
                        ItemMetaitemRelationProperty.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, ItemMetaitemRelationProperty.Status);
                        _itemMetaitemRelationPropertyRepository.Update(ItemMetaitemRelationProperty);
                    });

                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resource.PropertyDeletedSuccessMessage;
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
        /// Finds the item relations that run from the relation's item to its target metaitem; for a
        /// relation with ItemId 7 and MetaitemId 3 it returns the ids of item relations from item 7
        /// to metaitem 3.
        /// </summary>
        private IList<int> GetItemRelationIdsByIMIRelId(int itemMetaItemRelationId)
        {
            IList<int> filteredItemRelationIdList = new List<int>();

            try
            {
                var itemMetaItemRelation = _itemMetaitemRelationRepository.GetById(itemMetaItemRelationId);
                if (itemMetaItemRelation != null)
                {
                    // MetaitemId is nullable and read with .Value, so a relation without a target
                    // throws; the catch then yields an empty list.
                    var toMetaitemId = itemMetaItemRelation.MetaitemId.Value;
                    var fromItemId = itemMetaItemRelation.ItemId;
                    // Both ends must be positive, otherwise no query runs and the list stays
                    // empty.
                    if (toMetaitemId > 0 && fromItemId > 0)
                    {
                        IEnumerable<ItemRelation> metaItemRelationList = _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(new List<int> { fromItemId }, new List<int> { toMetaitemId });
                        filteredItemRelationIdList = metaItemRelationList.Select(ir => ir.Id).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers get an empty list and add nothing.
                Logger.Error(ex);
            }
            return filteredItemRelationIdList;
        }

        /// <summary>
        /// Adds or refreshes the item relation property for one property on each item relation
        /// found for the given relation id.
        /// </summary>
        private void AddItemMetaItemRelationPropertyToItemRelations(int itemMetaitemRelationId, ItemMetaitemRelationProperty repoProperty, bool checkBeforeCreate)
        {
            var filteredItemRelationIdList = GetItemRelationIdsByIMIRelId(itemMetaitemRelationId);
            foreach (var itemRelationIds in filteredItemRelationIdList)
            {
                // The flag is passed on: Post sends false to always insert, while Put sends true
                // to reuse an existing row.
                AddItemRelationPropertyAndValueWord(itemRelationIds, repoProperty.Id, checkBeforeCreate);
            }
        }

        /// <summary>
        /// Resolves the value type name for an item relation property: a linked
        /// MetaItemRelationPropertyId is used first, then ItemMetaItemRelationPropertyId, and an
        /// empty string results when the row is missing or neither link is set.
        /// </summary>
        private string GetMetaItemRelationPropertyValueType(int itemRelationPropertyId)
        {
            string _ValueType = string.Empty;

            var metaItemRelationProperty = _itemRelationPropertyRepository.GetById(itemRelationPropertyId);
            if (metaItemRelationProperty != null)
            {
                if (metaItemRelationProperty.MetaItemRelationPropertyId.HasValue)
                {
                    var metaItemRelationProperties = _metaItemRelationPropertyRepository.GetById(metaItemRelationProperty.MetaItemRelationPropertyId.Value);
                    // The stored integer is cast to the enum and turned into its name, so callers
                    // can parse it back with Enum.Parse.
                    _ValueType = ((MetaItemPropertyValueType)metaItemRelationProperties.ValueType).ToString();
                }
                else if (metaItemRelationProperty.ItemMetaItemRelationPropertyId.HasValue)
                {
                    var iteMetaItemRelationProperties = _itemMetaitemRelationPropertyRepository.GetById(metaItemRelationProperty.ItemMetaItemRelationPropertyId.Value);
                    _ValueType = ((MetaItemPropertyValueType)iteMetaItemRelationProperties.ValueType).ToString();
                }
            }

            return _ValueType;
        }

        /// <summary>
        /// Refreshes the default value of an existing item relation property; a new default is
        /// written only when none is left after the check below.
        /// </summary>
        private void UpdateRelationProperty(string objectItems, string valueWord, int itemRelationPropertyId)
        {
            // Only the first default-value row for the property is examined.
            var irpw = _itemRelationPropertyWordRepository.GetItemRelationPropertyDefaultWordById(itemRelationPropertyId, (int)WordPurpose.PropertyDefaultValue).FirstOrDefault();

            // The stored row is dropped only when no object items were passed and its word text is
            // empty; a non-empty stored default is kept and nothing new is written.
            if (irpw != null && string.IsNullOrEmpty(objectItems))
            {
                if (irpw.WordId.HasValue)
                {
                    var Word = _wordRepository.GetById(irpw.WordId.Value).Value;
                    if (string.IsNullOrEmpty(Word))
                    {
                        // The row is marked Deleted and the local reference cleared, so the branch
                        // below writes a replacement.
                        irpw.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, irpw.Status);
                        _itemRelationPropertyWordRepository.Update(irpw);
                        irpw = null;
                    }
                }
            }
            if (irpw == null)
            {
                // For a non-positive id the type name is empty, and Enum.Parse throws on an empty
                // string, so the exception reaches the caller's catch.
                string mirpValueType = itemRelationPropertyId > 0 ? GetMetaItemRelationPropertyValueType(itemRelationPropertyId) : "";
                // Object value types store the object item ids; any other type stores a word.
                if (GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), mirpValueType)))
                {
                    if (objectItems != null)
                    {
                        // With object types a null objectItems writes nothing, while an empty
                        // string still writes a row.
                        AddItemRelationPropertyValueWord(objectItems, itemRelationPropertyId, WordPurpose.PropertyDefaultValue, true);
                    }
                }
                else
                {
                    // Null becomes an empty string before the row is written.
                    var valueWrd = valueWord ?? string.Empty;
                    AddItemRelationPropertyValueWord(valueWrd, itemRelationPropertyId, WordPurpose.PropertyDefaultValue, false);
                }
            }
        }
        /// <summary>
        /// Returns the first item relation property already linking this property to this item
        /// relation, or null.
        /// </summary>
        private ItemRelationProperty getItemRelationProperty(int itemMetaItemRelationPropertyId, int itemRelationId)
        {
            return _itemRelationPropertyRepository.GetIRPropertiesByItemMIRPId(new List<int> { itemMetaItemRelationPropertyId }, itemRelationId).FirstOrDefault();
        }

        /// <summary>
        /// Creates, or with checkBeforeCreate reuses, the item relation property for one item
        /// relation and writes its default value from the property's current mapped DTO.
        /// </summary>
        private void AddItemRelationPropertyAndValueWord(int itemRelationId, int itemMetaItemRelationPropertyId, bool checkBeforeCreate)
        {
            var repoitemRelationProperty = new ItemRelationProperty();

            try
            {
                var itemMetaitemRelationPropertyRequest = new ItemMetaitemRelationPropertyRequest { Id = itemMetaItemRelationPropertyId };
                if (itemMetaitemRelationPropertyRequest != null)
                {
                    // The property is read through the public Get, so the mapped DTO gives the
                    // value type as an enum name and the default as ids or text.
                    var imirp = Get(itemMetaitemRelationPropertyRequest).ItemMetaitemRelationProperty;

                    repoitemRelationProperty = new ItemRelationProperty
                    {
                        ItemRelationId = itemRelationId,
                        ItemMetaItemRelationPropertyId = itemMetaItemRelationPropertyId,
                        Status = GetEntityStatusJson(EntityStatus.Created)
                    };
                    bool alreadyExits = false;
                    // With the check, an existing row is taken over and no insert happens; its
                    // default then goes through UpdateRelationProperty instead of a new add.
                    if (checkBeforeCreate)
                    {
                        var exisitingRecord = getItemRelationProperty(itemMetaItemRelationPropertyId, itemRelationId);
                        if (exisitingRecord != null)
                        {
                            repoitemRelationProperty = exisitingRecord;
                            alreadyExits = true;
                        }
                    }
                    if (!alreadyExits)
                    {
                        // The insert has its own transaction, separate from the default-value
                        // write below.
                        TenantDbContext.RunInTransaction(() =>
                        {
                            _itemRelationPropertyRepository.Add(repoitemRelationProperty);
                        });
                    }

                    // The DTO's ValueType name is parsed back to its integer to test for object
                    // value types.
                    if (GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), imirp.ValueType)))
                    {

                        if (imirp.DefaultObjectItems != null)
                        {
                            // The raw stored id string is passed on, not the deserialized list.
                            var defaultObjIds = imirp.DefaultObjectItemIds;
                            if (!alreadyExits)
                                AddItemRelationPropertyValueWord(defaultObjIds, repoitemRelationProperty.Id, WordPurpose.PropertyDefaultValue, true);
                            else
                                UpdateRelationProperty(defaultObjIds, "", repoitemRelationProperty.Id);
                        }

                    }
                    else
                    {
                        // For a new row the default text is added directly; for an existing one
                        // UpdateRelationProperty keeps any non-empty stored default.
                        if (!alreadyExits)
                            AddItemRelationPropertyValueWord(imirp.DefaultWordValue, repoitemRelationProperty.Id, WordPurpose.PropertyDefaultValue, false);
                        else
                            UpdateRelationProperty("", imirp.DefaultWordValue, repoitemRelationProperty.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Writes one default-value row for an item relation property, each in its own transaction.
        /// </summary>
        private void AddItemRelationPropertyValueWord(string wordValue, int itemRelationPropertyId, WordPurpose wordPurpose, bool IsObjectValueType)
        {
            if (IsObjectValueType)
            {
                TenantDbContext.RunInTransaction(() =>
                {
                    // Object types keep the id string in ObjectItemId and leave WordId at its
                    // default.
                    _itemRelationPropertyWordRepository.Add(new ItemRelationPropertyWord
                    {
                        ItemRelationPropertyId = itemRelationPropertyId,
                        WordId = default,
                        ObjectItemId = wordValue,
                        WordPurpose = (int)wordPurpose,
                        Status = GetWordStatusJson(WordStatus.Created)
                    });
                });
            }
            else
            {
                TenantDbContext.RunInTransaction(() =>
                {
                    // Other types store the text through CreateUpdateWord under the
                    // ItemRelationProperty semantic word, and the row points to the returned word
                    // id.
                    _itemRelationPropertyWordRepository.Add(new ItemRelationPropertyWord
                    {
                        ItemRelationPropertyId = itemRelationPropertyId,
                        WordPurpose = (int)wordPurpose,
                        Status = GetWordStatusJson(WordStatus.Created),
                        WordId = CreateUpdateWord(wordValue, (int)SemanticWord.ItemRelationProperty, _wordRepository)
                    });
                });
            }
        }

        #endregion

        #region Private Methods
        #region Initialize
        /// <summary>
        /// Builds every repository over the same tenant context; with a null context it returns
        /// false and leaves them unset.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
            {
                return false;
            }
            _enterprisePerspectiveRepository = new EnterprisePerspectiveRepository(TenantDbContext);
            _metaItemEnterprisePerspectiveRepository = new MetaItemEnterprisePerspectiveRepository(TenantDbContext);
            _itemMetaitemRelationPropertyRepository = new ItemMetaitemRelationPropertyRepository(TenantDbContext);
            _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
            _itemMetaitemRelationPropertyWordRepository = new ItemMetaitemRelationPropertyWordRepository(TenantDbContext);
            _metaItemRelationPropertyRepository = new MetaItemRelationPropertyRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _itemWordRepository = new ItemWordRepository(TenantDbContext);
            _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
            _itemRelationPropertyRepository = new ItemRelationPropertyRepository(TenantDbContext);
            _itemRelationPropertyWordRepository = new ItemRelationPropertyWordRepository(TenantDbContext);
            return true;
        }
        #endregion

        #region Validations
        /// <summary>
        /// Sets "400" and a generic message up front; on failure the message is replaced by
        /// RecordNotFound, and on success the "400" stays for the caller to overwrite.
        /// </summary>
        private bool ValidateGetRequest(ItemMetaitemRelationPropertyRequest request, ItemMetaitemRelationPropertyResponse response)
        {
            response.StatusCode = "400";
            response.StatusMessage = Resource.InvalidRequestMessage;

            // A non-positive id skips the lookup through short-circuit evaluation.
            if (request.Id <= 0 || _itemMetaitemRelationPropertyRepository.GetById(request.Id) == null)
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, request.Id);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires a positive relation id that exists, checked against the relation repository,
        /// not the property repository.
        /// </summary>
        private bool ValidateGetListRequest(ItemMetaitemRelationPropertyListRequest request, ItemMetaitemRelationPropertyListResponse response)
        {
            if (request.Id <= 0 || _itemMetaitemRelationRepository.GetById(request.Id) == null)
            {
                response.StatusCode = "400";
                response.StatusMessage = string.Format(Resource.RecordNotFound, request.Id);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only presence is checked here; a ValueType that is not an enum name makes Enum.Parse
        /// throw later in PreparePropertyEntity, and Post then answers "500".
        /// </summary>
        private bool ValidatePostRequest(ItemMetaitemRelationPropertyPostRequest request, ItemMetaitemRelationProeprtyCRUDResponse response)
        {
            if (string.IsNullOrEmpty(request.Name) ||
                string.IsNullOrEmpty(request.ValueType))
            {
                response.StatusCode = "400";
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            // The value metaitem is checked only when positive; null or zero passes.
            if (request.ValueMetaItemId != null && request.ValueMetaItemId > 0)
            {
                var predicate = Predicates.Field<MetaItem>(p => p.Id, Operator.Eq, request.ValueMetaItemId);
                if (!_metaItemRepository.Exists(predicate))
                {
                    response.StatusCode = "400";
                    response.StatusMessage = string.Format(Resource.RecordNotFound, request.ValueMetaItemId);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only a positive id is required; existence is not checked here.
        /// </summary>
        private bool ValidatePutRequest(ItemMetaitemRelationPropertyPutRequest request, ItemMetaitemRelationPropertyPutResponse response)
        {
            if (request.Id <= 0)
            {
                response.StatusCode = "400";
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            return true;
        }

        /// <summary>
        /// On failure this validator sets no status or message, unlike the others.
        /// </summary>
        private bool ValidateDeleteRequest(ItemMetaitemRelationPropertyDeleteRequest request, ItemMetaitemRelationProeprtyDeleteResponse response)
        {
            if (request.Id > 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Mappers for Entity and DTO
        /// <summary>
        /// Maps each property and then numbers the categories: CategorySequence is the index of the
        /// category name among the sorted distinct names.
        /// </summary>
        private IList<ItemMetaitemRelationPropertyDto> MapProperties(IList<ItemMetaitemRelationProperty> repoItemProperties, Boolean IncludeCategoryName)
        {
            IList<ItemMetaitemRelationPropertyDto> itemMetaitemRelationPropertyDto = new List<ItemMetaitemRelationPropertyDto>();

            try
            {
                foreach (var property in repoItemProperties)
                {
                    var prptyDto = MapProperty(property, IncludeCategoryName) as ItemMetaitemRelationPropertyDto;
                    // Reset here and set again once all names are known.
                    prptyDto.CategorySequence = 0;
                    itemMetaitemRelationPropertyDto.Add(prptyDto);
                }

                // Example: names "B", "A", "B" give the sorted list ["A", "B"], so the DTOs get 1,
                // 0, 1; without IncludeCategoryName every name is empty and all get 0.
                var listCategory = itemMetaitemRelationPropertyDto.Select(i => i.CategoryName).Distinct().ToList();
                listCategory.Sort();

                foreach (var item in itemMetaitemRelationPropertyDto)
                {
                    item.CategorySequence = listCategory.IndexOf(item.CategoryName);
                }

                return itemMetaitemRelationPropertyDto;
            }
            catch (Exception)
            {
                // Any failure returns the DTOs mapped so far, without logging.
                return itemMetaitemRelationPropertyDto;
            }
        }
        /// <summary>
        /// Returns a property DTO, a MetaItemRelationProperty for null input, which casts to a null
        /// DTO at the callers, and rethrows a logged error.
        /// </summary>
        private object MapProperty(ItemMetaitemRelationProperty repoPoperty, Boolean IncludeCategoryName)
        {
            try
            {
                if (repoPoperty != null)
                {
                    // Each text is the first word row for its purpose; a missing row or a WordId
                    // that is null or not positive gives an empty string, because a lifted
                    // comparison with null is false.
                    var propertyName = GetMetaItemRelationPropertyWord(repoPoperty.Id, WordPurpose.Name);
                    var propertyShortName = GetMetaItemRelationPropertyWord(repoPoperty.Id, WordPurpose.ShortName);
                    var propertyDescription = GetMetaItemRelationPropertyWord(repoPoperty.Id, WordPurpose.Description);
                    var propertyDisplayName = GetMetaItemRelationPropertyWord(repoPoperty.Id, WordPurpose.DisplayName);
                    string name = propertyName != null && propertyName.WordId > 0 ? _wordRepository.GetById(propertyName.WordId.Value).Value : string.Empty;
                    string shortName = propertyShortName != null && propertyShortName.WordId > 0 ? _wordRepository.GetById(propertyShortName.WordId.Value).Value : string.Empty;
                    string description = propertyDescription != null && propertyDescription.WordId > 0 ? _wordRepository.GetById(propertyDescription.WordId.Value).Value : string.Empty;
                    string displayName = propertyDisplayName != null && propertyDisplayName.WordId > 0 ? _wordRepository.GetById(propertyDisplayName.WordId.Value).Value : string.Empty;
                    string valueWord = string.Empty;
                    IList<ObjectItemDto> defaultObjectItems = new List<ObjectItemDto>();
                    // The default value has one row; how it is read depends on whether the value
                    // type is an object type.
                    var propertyValueWord = GetMetaItemRelationPropertyWord(repoPoperty.Id, WordPurpose.PropertyDefaultValue);
                    string defaultObjectItemIds = string.Empty;
                    if (propertyValueWord != null)
                    {
                        // For object types the stored id string is deserialized, and each object
                        // item's name comes from its DisplayName word, or its Name word when there
                        // is none.
                        if (GetObjectPropertyValueTypes().Contains(repoPoperty.ValueType))
                        {
                            defaultObjectItems = GetDeserializedObjectItems(propertyValueWord.ObjectItemId);
                            defaultObjectItemIds = propertyValueWord.ObjectItemId;
                            foreach (var item in defaultObjectItems)
                            {
                                ItemWord itemWord = null;
                                itemWord = GetItemWord(item.Id, WordPurpose.DisplayName);
                                if (itemWord == null)
                                {
                                    itemWord = GetItemWord(item.Id, WordPurpose.Name);
                                }
                                if (itemWord != null)
                                {
                                    item.Name = _wordRepository.GetById(itemWord.WordId).Value;
                                }
                            }
                        }
                        else if (propertyValueWord.WordId != null)
                        {
                            valueWord = _wordRepository.GetById(propertyValueWord.WordId.Value).Value;
                        }
                    }

                    int enterpriseId;
                    int? perspectiveId;
                    // Both values stay 0 and null unless the value metaitem maps to a perspective;
                    // see GetEnterprisePerspectiveId.
                    GetEnterprisePerspectiveId(repoPoperty.ValueMetaItemId, out enterpriseId, out perspectiveId);

                    String categoryName = String.Empty;
                    int? categoryMetaItemId = null;

                    // The category item is read only when the caller asks for names and CategoryId
                    // is positive.
                    if (IncludeCategoryName)
                    {
                        if (repoPoperty.CategoryId != null && repoPoperty.CategoryId > 0)
                        {
                            var category = _itemRepository.GetById(repoPoperty.CategoryId.Value);
                            categoryMetaItemId = category.MetaItemId;
                            categoryName = category.Name;
                        }
                    }


                    // A null ValueMetaItemId becomes 0, ValueType becomes its enum name, and the
                    // default text fills both DefaultWordValue and PropertyValueWord.
                    var propertyDto = new ItemMetaitemRelationPropertyDto
                    {
                        Id = repoPoperty.Id,
                        Name = name,
                        ShortName = shortName,
                        Description = description,
                        DisplayName = displayName,
                        IsMandatory = repoPoperty.IsMandatory,
                        ValueMetaItemId = repoPoperty.ValueMetaItemId != null ? repoPoperty.ValueMetaItemId : 0,
                        ItemMetaitemRelationId = repoPoperty.ItemMetaitemRelationId,
                        ValueType = Enum.GetName(typeof(MetaItemPropertyValueType), repoPoperty.ValueType),
                        ValueMetaItemEnterpriseId = enterpriseId,
                        ValueMetaItemPerspectiveId = perspectiveId,
                        DefaultWordValue = valueWord,
                        Status = GetDtoListObject<StatusDto>(repoPoperty.Status),
                        Sequence = repoPoperty.Sequence,
                        DefaultObjectItems = defaultObjectItems,
                        DefaultObjectItemIds = defaultObjectItemIds,
                        CategoryId = repoPoperty.CategoryId,
                        CategoryMetaItemId = categoryMetaItemId,
                        CategoryName = categoryName,
                        PropertyValueWord = valueWord
                    };
                    return propertyDto;
                }
                return new MetaItemRelationProperty();
            }
            catch (Exception ex)
            {
                // The error is logged here and rethrown, so the request method's catch also logs
                // it and answers "500".
                Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds an unsaved property for the request's relation, placed one past the highest
        /// existing sequence.
        /// </summary>
        private ItemMetaitemRelationProperty PreparePropertyEntity(ItemMetaitemRelationPropertyPostRequest request)
        {
            // The cast to int? makes Max return null for a relation with no properties, so the
            // first property gets 1; existing sequences 1, 2 and 5 give 6.
            var maxSequenceNumber = _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationId(request.ItemMetaitemRelationId).Max(i => (int?)i.Sequence).GetValueOrDefault() + 1;
            var repoProperty = new ItemMetaitemRelationProperty
            {
                Sequence = maxSequenceNumber,
                IsMandatory = request.IsMandatory,
                ItemMetaitemRelationId = request.ItemMetaitemRelationId,
                ValueMetaItemId = request.ValueMetaItemId,
                ValueType = (int)Enum.Parse(typeof(MetaItemPropertyValueType), request.ValueType),
                Status = GetEntityStatusJson(EntityStatus.Created),
                CategoryId = request.CategoryId
            };
            return repoProperty;
        }

        /// <summary>
        /// Add must run first because each word row below needs the Id the insert assigns.
        /// </summary>
        private void CreateMetaItemRelationProperty(ItemMetaitemRelationPropertyPostRequest request, ItemMetaitemRelationProperty repoProperty)
        {
            _itemMetaitemRelationPropertyRepository.Add(repoProperty);
            // Empty texts create no row, so MapProperty later reports them as empty strings.
            AddMetaItemRelationPropertyWord(request.Name, repoProperty.Id, WordPurpose.Name);
            AddMetaItemRelationPropertyWord(request.ShortName, repoProperty.Id, WordPurpose.ShortName);
            AddMetaItemRelationPropertyWord(request.DisplayName, repoProperty.Id, WordPurpose.DisplayName);
            AddMetaItemRelationPropertyWord(request.Description, repoProperty.Id, WordPurpose.Description);
            AddMetaItemRelationPropertyValueWord(request.DefaultObjectItemIds, request.DefaultWordValue, repoProperty);
        }
        /// <summary>
        /// Writes a text row for a property only when the text is non-empty; the word itself comes
        /// from CreateUpdateWord under the MetaItemRelationProperty semantic word.
        /// </summary>
        private void AddMetaItemRelationPropertyWord(string wordValue, int mirPropertyId, WordPurpose wordPurpose)
        {
            if (!string.IsNullOrEmpty(wordValue))
            {
                _itemMetaitemRelationPropertyWordRepository.Add(new ItemMetaitemRelationPropWord
                {
                    ItemMetaitemRelationPropertyId = mirPropertyId,
                    WordId = CreateUpdateWord(wordValue, (int)SemanticWord.MetaItemRelationProperty, _wordRepository),
                    ObjectItemId = null,
                    WordPurpose = (int)wordPurpose,
                    Status = GetWordStatusJson(WordStatus.Created)
                });
            }
        }

        /// <summary>
        /// Writes the default-value row for a new or updated property, chosen by its value type.
        /// </summary>
        private void AddMetaItemRelationPropertyValueWord(string DefaultObjectItemIds, string DefaultWordValue, ItemMetaitemRelationProperty repoIMRProperty)
        {
            MetaItemPropertyValueType RIRPValueType = (MetaItemPropertyValueType)repoIMRProperty.ValueType;
            if (GetObjectPropertyValueTypes().Contains((int)RIRPValueType))
            {
                if (string.IsNullOrEmpty(DefaultObjectItemIds))
                {
                    DefaultObjectItemIds = string.Empty;
                }
                else
                {
                    // Ids are kept only if at least one deserialized item has a positive Id; a
                    // list whose items all have Id 0 or less is stored as an empty string.
                    var objectItems = GetDeserializedObjectItems(DefaultObjectItemIds);
                    if (!objectItems.Any(a => a.Id > 0))
                    {
                        DefaultObjectItemIds = string.Empty;
                    }
                }
                // For object types a row is written even when the ids end up empty.
                AddMetaItemRelationPropertyValueWord(DefaultObjectItemIds, repoIMRProperty.Id, WordPurpose.PropertyDefaultValue, true);
            }
            else
            {
                // For other types an empty default becomes an empty string, which
                // AddMetaItemRelationPropertyWord then skips, so no default row is written.
                if (string.IsNullOrEmpty(DefaultWordValue))
                {
                    DefaultWordValue = string.Empty;
                }

                AddMetaItemRelationPropertyValueWord(DefaultWordValue, repoIMRProperty.Id, WordPurpose.PropertyDefaultValue, false);
            }
        }

        /// <summary>
        /// Object types store the id string in ObjectItemId with no word; others go through the
        /// text path, which skips empty values.
        /// </summary>
        private void AddMetaItemRelationPropertyValueWord(string wordValue, int metaItemRelationPropertyId, WordPurpose wordPurpose, bool IsObjectValueType)
        {
            if (IsObjectValueType)
            {
                _itemMetaitemRelationPropertyWordRepository.Add(new ItemMetaitemRelationPropWord
                {
                    ItemMetaitemRelationPropertyId = metaItemRelationPropertyId,
                    WordId = default,
                    ObjectItemId = wordValue,
                    WordPurpose = (int)wordPurpose,
                    Status = GetWordStatusJson(WordStatus.Created)
                });
            }
            else
            {
                AddMetaItemRelationPropertyWord(wordValue, metaItemRelationPropertyId, wordPurpose);
            }
        }

        /// <summary>
        /// Returns the first row from GetWordByItemAndPurposeFilterDeleted for the item and
        /// purpose, or null; MapProperty uses it to name object items.
        /// </summary>
        public ItemWord GetItemWord(int itemId, WordPurpose wordPurpose)
        {
            return _itemWordRepository.GetWordByItemAndPurposeFilterDeleted(itemId, (int)wordPurpose).FirstOrDefault();
        }

        /// <summary>
        /// Enterprise and perspective are set together, only when the metaitem maps to an
        /// enterprise perspective whose host enterprise id is positive and whose perspective id is
        /// set; otherwise they stay 0 and null.
        /// </summary>
        private void GetEnterprisePerspectiveId(int? metaItemId, out int enterpriseId, out int? perspectiveId)
        {
            enterpriseId = 0;
            perspectiveId = null;

            if (metaItemId.HasValue)
            {
                // Only the first mapping for the metaitem is used.
                var metaItemEnterprisePerspective = _metaItemEnterprisePerspectiveRepository.GetEnterprisePerspectiveByMetaItem(metaItemId.Value).FirstOrDefault();
                if (metaItemEnterprisePerspective != null)
                {
                    var enterprisePrespective = _enterprisePerspectiveRepository.GetById(metaItemEnterprisePerspective.EnterprisePerspectiveId);
                    if (enterprisePrespective != null && enterprisePrespective.HostEnterpriseId > 0)
                    {
                        if (enterprisePrespective.PerspectiveId.HasValue)
                        {
                            perspectiveId = enterprisePrespective.PerspectiveId.Value;
                            enterpriseId = enterprisePrespective.HostEnterpriseId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first word row of the given purpose for a property, or null; reads and
        /// updates both go through this.
        /// </summary>
        private ItemMetaitemRelationPropWord GetMetaItemRelationPropertyWord(int metaItemRelationPropertyId, WordPurpose wordPurpose)
        {
            return _itemMetaitemRelationPropertyWordRepository.GetWordByRelationPropertyId(metaItemRelationPropertyId, (int)wordPurpose).FirstOrDefault();
        }

        /// <summary>
        /// Maps all word rows of a property to DTOs; a failure while loading is logged and gives an
        /// empty list.
        /// </summary>
        private IList<ItemMetaitemRelationPropertyWordDto> GetItemMetaitemRelationPropertyWords(int itemRelationPropertyId)
        {
            IList<ItemMetaitemRelationPropertyWordDto> words = new List<ItemMetaitemRelationPropertyWordDto>();
            try
            {
                var repoItemRelationPropertieWords = _itemMetaitemRelationPropertyWordRepository.GetWordsByRelationPropertyId(itemRelationPropertyId).ToList();
                words = MapItemMetaitemRelationPropertyWords(repoItemRelationPropertieWords);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return words;
        }

        /// <summary>
        /// A failure part way through is logged and returns the DTOs mapped so far.
        /// </summary>
        private IList<ItemMetaitemRelationPropertyWordDto> MapItemMetaitemRelationPropertyWords(IList<ItemMetaitemRelationPropWord> repoItemRelationPropertyWords)
        {
            IList<ItemMetaitemRelationPropertyWordDto> words = new List<ItemMetaitemRelationPropertyWordDto>();
            try
            {
                foreach (var repoItemRelationPropertyWord in repoItemRelationPropertyWords)
                {
                    words.Add(MapItemRelationPropertyWord(repoItemRelationPropertyWord));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return words;
        }

        /// <summary>
        /// A row whose status cannot be read is logged and replaced by an empty DTO, so one bad row
        /// does not end the list.
        /// </summary>
        private ItemMetaitemRelationPropertyWordDto MapItemRelationPropertyWord(ItemMetaitemRelationPropWord repoItemRelationPropertyWord)
        {
            try
            {
                var word = new ItemMetaitemRelationPropertyWordDto
                {
                    Id = repoItemRelationPropertyWord.Id,
                    ItemMetaitemRelationPropertyId = repoItemRelationPropertyWord.ItemMetaitemRelationPropertyId,
                    WordId = repoItemRelationPropertyWord.WordId,
                    WordPurpose = repoItemRelationPropertyWord.WordPurpose,
                    ObjectItemIds = repoItemRelationPropertyWord.ObjectItemId,
                    Status = GetDtoListObject<StatusDto>(repoItemRelationPropertyWord.Status).ToList()
                };

                return word;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new ItemMetaitemRelationPropertyWordDto();
            }
        }

        /// <summary>
        /// Applies a Put request to one property id, the requested one or a clone, and reports
        /// success as a boolean.
        /// </summary>
        private bool UpdateItemMetaitemRelationPropertyWord(ItemMetaitemRelationPropertyPutRequest request, int relationPropertyId)
        {
            // This local response only receives Id and error text; none of it reaches Put.
            ItemMetaitemRelationPropertyPutResponse response = new ItemMetaitemRelationPropertyPutResponse();
            try
            {
                if (ValidatePutRequest(request, response))
                {
                    // The stored row for the given id is updated, so clones get the same request
                    // values as the original.
                    var repoProperty = _itemMetaitemRelationPropertyRepository.GetById(relationPropertyId);
                    // A null ValueType leaves the stored type unchanged.
                    if (request.ValueType != null)
                    {
                        if (!repoProperty.ValueType.Equals((int)Enum.Parse(typeof(MetaItemPropertyValueType), request.ValueType)))
                        {
                            repoProperty.ValueType = (int)Enum.Parse(typeof(MetaItemPropertyValueType), request.ValueType);
                        }
                    }
                    TenantDbContext.RunInTransaction(() =>
                    {
                        // The value metaitem is replaced only when one is already stored; a
                        // property stored with none keeps none.
                        if (repoProperty.ValueMetaItemId != null && !repoProperty.ValueMetaItemId.Equals(request.ValueMetaItemId))
                        {
                            repoProperty.ValueMetaItemId = request.ValueMetaItemId;
                        }
                        // CategoryId changes only when the request carries a non-default value
                        // that differs from the stored one.
                        if (request.CategoryId != default && !repoProperty.CategoryId.Equals(request.CategoryId))
                        {
                            repoProperty.CategoryId = request.CategoryId;
                        }
                        // IsMandatory is always taken from the request.
                        repoProperty.IsMandatory = request.IsMandatory;
                        _itemMetaitemRelationPropertyRepository.Update(repoProperty);
                        // Each text changes only when the request value is non-null and differs
                        // from the stored word; see the word helper below.
                        UpdateItemMetaitemRelationPropertyWord(request.Name, relationPropertyId, WordPurpose.Name);
                        UpdateItemMetaitemRelationPropertyWord(request.ShortName, relationPropertyId, WordPurpose.ShortName);
                        UpdateItemMetaitemRelationPropertyWord(request.Description, relationPropertyId, WordPurpose.Description);
                        UpdateItemMetaitemRelationPropertyWord(request.DisplayName, relationPropertyId, WordPurpose.DisplayName);

                        // The default value is rewritten only when the request carries ids,
                        // default text or ValueWord.
                        if (request.DefaultObjectItemIds != null || request.DefaultWordValue != null || !string.IsNullOrEmpty(request.ValueWord))
                        {
                            UpdateMetaItemRelationPropertyValueWord(request, repoProperty);
                        }
                    });

                    // Propagation runs outside the transaction and only for ids or default text,
                    // not for ValueWord alone; with checkBeforeCreate true, existing item relation
                    // properties are reused.
                    if(request.DefaultObjectItemIds != null || request.DefaultWordValue != null)
                    {
                        AddItemMetaItemRelationPropertyToItemRelations(repoProperty.ItemMetaitemRelationId, repoProperty, true);
                    }

                    response.Id = repoProperty.Id;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // The exception is not logged, and Put only sees false, so it reports its generic
                // message.
                response.StatusCode = "500";
                response.StatusMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Replaces one text: null leaves it unchanged, equal text does nothing, and a different
        /// value marks the old row Deleted and adds a new one; an empty string therefore removes
        /// the text, since no row is added for it.
        /// </summary>
        private void UpdateItemMetaitemRelationPropertyWord(string wordValue, int relationPropertyId, WordPurpose wordPurpose)
        {
            string dbValue = string.Empty;
            var property = GetMetaItemRelationPropertyWord(relationPropertyId, wordPurpose);
            if (property != null)
            {
                // With no row for the purpose, the stored value counts as an empty string.
                dbValue = _wordRepository.GetById(property.WordId.Value).Value;
            }

            if (!dbValue.Equals(wordValue) && wordValue != null)
            {
                // The same row is fetched again to mark it Deleted before the new one is written.
                var word = GetMetaItemRelationPropertyWord(relationPropertyId, wordPurpose);
                if (word != null)
                {
                    word.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, word.Status);
                    _itemMetaitemRelationPropertyWordRepository.Update(word);
                }
                AddMetaItemRelationPropertyWord(wordValue, relationPropertyId, wordPurpose);
            }
        }

        /// <summary>
        /// The old default is marked Deleted and a new one is written from the request. It is
        /// called only when the request carries a default, so omitting it keeps the stored one.
        /// </summary>
        private void UpdateMetaItemRelationPropertyValueWord(ItemMetaitemRelationPropertyPutRequest request, ItemMetaitemRelationProperty repoRelationProperty)
        {
            // Only the first default-value row is marked Deleted.
            var imirProperty = _itemMetaitemRelationPropertyWordRepository.GetWordByRelationPropertyId(repoRelationProperty.Id, (int)WordPurpose.PropertyDefaultValue).FirstOrDefault();
            if (imirProperty != null)
            {
                imirProperty.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, imirProperty.Status);
                _itemMetaitemRelationPropertyWordRepository.Update(imirProperty);
            }

            if (!string.IsNullOrEmpty(request.ValueWord))
            {
                // ValueWord overrides DefaultWordValue by changing the request itself, so Put's
                // later clone updates get the copied value too.
                request.DefaultWordValue = request.ValueWord;
            }

            // The new row follows the property's value type as already updated, so a type change
            // switches between ids and text.
            AddMetaItemRelationPropertyValueWord(request.DefaultObjectItemIds, request.DefaultWordValue, repoRelationProperty);

        }

        private IList<ItemMetaitemRelationPropertyValueDto> GetItemRelationPropertyWords(int itemRelationPropertyId)
        {
            IList<ItemMetaitemRelationPropertyValueDto> words = new List<ItemMetaitemRelationPropertyValueDto>();
            try
            {
                var repoItemRelationPropertyValueId = _itemMetaitemRelationPropertyWordRepository.GetWordsByRelationPropertyId(itemRelationPropertyId).ToList();                
                return words;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);                
                return words;
            }
        }
        #endregion
        #endregion
    }
}
