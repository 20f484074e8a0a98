/*
 * Reads, creates, updates and soft-deletes the values that items hold for meta item properties.
 * Each call returns a response object whose StatusCode and StatusMessage report success, bad
 * request or error, instead of throwing. Most public entry points first run a matching
 * ValidateRequest overload. That overload marks the response BadRequest and clears it only when
 * every check passes; the method then works through repositories built once from the tenant
 * context. Read paths load stored property rows, gather every referenced word and object item id,
 * fetch them in size-limited batches, and build one DTO per meta property defined for the item,
 * leaving blanks where nothing is stored. Write paths store each value as an ItemPropertyWord row
 * that points either to a word or to a JSON list of object item ids, and retire old rows by
 * updating their Status instead of removing them.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.UserRoleCategoryPermissionActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.ItemPropertyActions
{
    /// <summary>
    ///  Handles the implementation of Item Property Actions.
    /// </summary>
    public class ItemPropertyAction : AbstractAction
    {
        #region PrivateFields
        /// <summary>
        /// All repository fields are created together in InitializeRepositories from the same
        /// TenantDbContext. If that context is null they stay null, so any later call that uses
        /// them throws inside its try block and comes back as an Error response or an empty result.
        /// </summary>
        ItemPropertyRepository _itemPropertyRepository;
        ItemPropertyWordRepository _itemPropertyWordRepository;
        WordRepository _wordRepository;
        ItemRepository _itemRepository;
        ItemWordRepository _itemWordRepository;
        MetaItemPropertyRepository _metaItemPropertyRepository;
        /// <summary>
        /// These two action objects are the only members that are also handed the MongoDatabase.
        /// metaItemPropertyAction supplies meta property definitions, the set of object value types
        /// and object item deserialization. userRoleCategoryPermissionAction supplies the
        /// categories a user may see.
        /// </summary>
        MetaItemPropertyAction metaItemPropertyAction;
        UserRoleCategoryPermissionAction userRoleCategoryPermissionAction;
        MetaItemRepository _metaItemRepository;
        #endregion PrivateFields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPropertyAction"/> class.
        /// </summary>
        /// <param name="TenantDbContext">The tenant database context.</param>
        /// <param name="MongoDatabase">The Mongo database.</param>
        public ItemPropertyAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase)
            : base(TenantDbContext, MongoDatabase)
        {
            // The boolean result is ignored, so construction succeeds even when the tenant context
            // is null and the fields stay unset.
            this.InitializeRepositories();
        }

        #endregion Constructor
        #region GET
        /// <summary>
        /// Get Meta Item by id.
        /// </summary>
        /// <param name="request">The ItemPropertyRequest Object.</param>
        /// <returns>The response for Item Specifictions.</returns>
        public ItemPropertyResponse Get(ItemPropertyRequest request)
        {
            // ValidateRequest rejects an Id of zero or less, or an Id with no ItemProperty row,
            // leaving StatusCode BadRequest and a message. Otherwise it leaves StatusCode null,
            // and the row is mapped and Success is set.
            ItemPropertyResponse response = new ItemPropertyResponse();
            try
            {
                if (this.ValidateRequest(request, response))//we can use this response if necessary if success reset it
                {
                    //// GET single Meta Item.
                    var repoItemProperty = this._itemPropertyRepository.GetById(request.Id);
                    // MapItemProperty returns object, hence the cast. It yields an empty
                    // ItemPropertyDto when the row is null or when mapping throws, so a Success
                    // response can carry an empty DTO.
                    response.ItemProperty = this.MapItemProperty(repoItemProperty) as ItemPropertyDto;
                    response.StatusCode = StatusCode.Success;
                }

                return response;
            }
            catch (Exception exception)
            {
                // Any exception, including one thrown by a validation query, is logged and turned
                // into an Error response that carries the exception message; nothing is rethrown.
                // The same pattern closes every public response method below.
                Logger.Error(exception);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + exception.Message;
                return response;
            }
        }

        /// <summary>
        /// Get Item Properties by Item Id.
        /// </summary>
        /// <param name="request">The ItemPropertyListRequest Object.</param>
        /// <returns>The response.</returns>
        public ItemPropertiesResponse Get(ItemPropertyListRequest request, bool isValidate = false, bool isXmlExport = false)
        {
            // Builds the item's full property list: one DTO for each meta property of the item's
            // meta item, whether the item stores a row for it or not. It then narrows that list by
            // user category permission, by value type and by stored status, in that order.
            ItemPropertiesResponse response = new ItemPropertiesResponse();
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    //// GET Item properties by Item id.
                    var repoItemProperties = this._itemPropertyRepository.GetPropertiesByItemIds(new List<int>() { request.Id }, isValidate, isXmlExport).ToList();
                    // The item is loaded so that its MetaItemId can decide which meta properties
                    // become DTOs.
                    var item = this._itemRepository.GetById(request.Id);
                    var mappedItemProperties = this.MapItemProperties(repoItemProperties, item, isXmlExport);

                    // With a UserId, a property is kept if its meta property has no category, or
                    // if its category is among those returned for the user; the list is then
                    // ordered by category name. Without a UserId every property is kept and
                    // ordering is by category sequence. Both branches then order by Sequence
                    // within a category.
                    if (request.UserId > 0)
                    {
                        UserRoleCategoryListResponse categoryResponse = this.userRoleCategoryPermissionAction.Get(new UserRoleCategoryListRequest { Id = request.UserId });
                        response.ItemProperties = mappedItemProperties.Where((obj) => obj.MetaItemProperty.CategoryId == null || categoryResponse.Categories.Any(c => c.CategoryId == obj.MetaItemProperty.CategoryId.Value)).OrderBy(obj => obj.MetaItemProperty.CategoryName).ThenBy(obj => obj.MetaItemProperty.Sequence).ToList();
                    }
                    else
                    {
                        response.ItemProperties = mappedItemProperties.OrderBy(obj => obj.MetaItemProperty.CategorySequence).ThenBy(obj => obj.MetaItemProperty.Sequence).ToList();
                    }
                    if (request.GetAllProperties == false)
                    {
                        // Enum.Parse accepts ValueType as an enum name or number and throws on
                        // anything else. Such an exception lands in the catch below and turns the
                        // whole call into an Error response.
                        response.ItemProperties = response.ItemProperties.Where(ip => !((int)Enum.Parse(typeof(MetaItemPropertyValueType), ip.MetaItemProperty.ValueType) == 21)).ToList();//Don't show system Generated properties when request.GetAllProperty is false
                    }
                    // DTOs built for meta properties that the item has no row for carry a null
                    // Status, so this keeps only properties the item actually stores.
                    if (isValidate)
                    {
                        response.ItemProperties = response.ItemProperties.Where(p => p.Status != null).ToList();
                    }
                    response.StatusCode = StatusCode.Success;
                }

                return response;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + exception.Message;
                return response;
            }
        }

        /// <summary>
        /// Batch form of the list Get for several item ids. It never calls ValidateRequest, so
        /// unknown ids simply produce no entries, and request.Ids is passed as given to both
        /// queries.
        /// </summary>
        public ItemPropertiesResponse Get(ItemPropertyListAllRequest request, bool isValidate = false, Boolean isXmlExport = false)
        {
            ItemPropertiesResponse response = new ItemPropertiesResponse();
            try
            {

                var repoItemProperties = this._itemPropertyRepository.GetPropertiesByItemIds(request.Ids, isValidate, isXmlExport).ToList();
                // DTOs are driven by the items found here, not by request.Ids, so an id with no
                // item row contributes nothing.
                var items = this._itemRepository.GetAllItemsByIds(request.Ids);
                List<ItemPropertyDto> mappedItemProperties = new List<ItemPropertyDto>();
                foreach (var item in items)
                {
                    // Each item is mapped with only its own stored rows. The private single-item
                    // MapItemProperties then loads words and meta property definitions separately
                    // for every item.
                    mappedItemProperties.AddRange(this.MapItemProperties(repoItemProperties.Where(x => x.ItemId == item.Id).ToList(), item, isXmlExport));
                }

                // Applies the same category filter, ordering, value-type filter and status filter
                // as the single-item list Get, but across all items together. Properties of
                // different items therefore interleave by category and sequence rather than
                // staying grouped by item.
                if (request.UserId > 0)
                {
                    UserRoleCategoryListResponse categoryResponse = this.userRoleCategoryPermissionAction.Get(new UserRoleCategoryListRequest { Id = request.UserId });
                    response.ItemProperties = mappedItemProperties.Where((obj) => obj.MetaItemProperty.CategoryId == null || categoryResponse.Categories.Any(c => c.CategoryId == obj.MetaItemProperty.CategoryId.Value)).OrderBy(obj => obj.MetaItemProperty.CategoryName).ThenBy(obj => obj.MetaItemProperty.Sequence).ToList();
                }
                else
                {
                    response.ItemProperties = mappedItemProperties.OrderBy(obj => obj.MetaItemProperty.CategorySequence).ThenBy(obj => obj.MetaItemProperty.Sequence).ToList();
                }
                if (request.GetAllProperties == false)
                {
                    response.ItemProperties = response.ItemProperties.Where(ip => !((int)Enum.Parse(typeof(MetaItemPropertyValueType), ip.MetaItemProperty.ValueType) == 21)).ToList();//Don't show system Generated properties when request.GetAllProperty is false
                }
                if (isValidate)
                {
                    response.ItemProperties = response.ItemProperties.Where(p => p.Status != null).ToList();
                }
                response.StatusCode = StatusCode.Success;


                return response;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + exception.Message;
                return response;
            }
        }

        /// <summary>
        /// Delete ItemProperty and Item Property word.
        /// </summary>
        /// <param name="request">The ItemPropertyRequest Object.</param>
        /// <returns>The response for item property.</returns>
        public ItemPropertyCRUDResponse Delete(ItemPropertyRequest request)
        {
            // Soft delete. Validation reuses the ItemPropertyRequest check through the
            // CRUD-response overload. The row's Status is then rebuilt and written back inside a
            // transaction, and the row and its words stay in the table.
            ItemPropertyCRUDResponse response = new ItemPropertyCRUDResponse();
            try
            {
                if (this.ValidateRequest(request, response))//we can use this response if necessary if success reset it
                {
                    var ItemProperty = this._itemPropertyRepository.GetById(request.Id);

                    // Start transaction
                    this.TenantDbContext.RunInTransaction(() =>
                    {
                        // The new Status is built from EntityStatus.Deleted and the current Status
                        // string. Read paths here that look for a Deleted entry in Status, such as
                        // IsMetaItemPropertyExists and GetItemProeprtyIds, depend on the value
                        // written here.
                        ItemProperty.Status = this.AppendAndGetEntityStatusJson(EntityStatus.Deleted, ItemProperty.Status);
                        this._itemPropertyRepository.Update(ItemProperty);
                        //// End transaction
                    });

                    response.Id = request.Id;
                    response.StatusCode = StatusCode.Success;
                    response.StatusMessage = "Item Property Deleted Successfully.";
                }

                return response;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + exception.Message;
                return response;
            }
        }

        /// <summary>
        /// Add New Item Property With Default words.
        /// </summary>
        /// <param name="request">The ItemPropertyPostRequest Object.</param>
        /// <returns>The response for Item Specifictions.</returns>
        public ItemPropertyCRUDResponse Post(ItemPropertyPostRequest request)
        {
            // Creates the property only when the item exists, the meta property exists, and the
            // item has no non-deleted property for that meta property yet. The value stored comes
            // from the meta property's defaults; the request supplies only the two ids.
            ItemPropertyCRUDResponse response = new ItemPropertyCRUDResponse();
            try
            {
                if (this.ValidateRequest(request, response))//we can use this response if necessary if success reset it
                {
                    ItemProperty repoItemProperty = new ItemProperty();

                    // Start transaction
                    repoItemProperty = this.AddItemPropertyAndValueWord(request);
                    // End transaction

                    if (repoItemProperty != null)
                    {
                        response.Id = repoItemProperty.Id;
                        response.StatusCode = StatusCode.Success;
                        response.StatusMessage = "Item Property Created Successfully.";

                    }
                    else
                    {
                        // Reached when AddItemPropertyAndValueWord returned null: the meta
                        // property is not an object type and its DefaultWordValue is empty, so no
                        // row was added. This is reported as Error rather than BadRequest.
                        response.StatusCode = StatusCode.Error;
                        response.StatusMessage = Resource.ResponseWithErrorMessage + "Item property does not created.";
                    }
                }

                return response;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + exception.Message;
                return response;
            }
        }

        /// <summary>
        /// Upate Item Property By Id and Add Update Item Property Words By Id
        /// </summary>
        /// <param name="request">The ItemPropertyPutRequest Object.</param>
        /// <returns>The updated response for Item Specifictions.</returns>

        public ItemPropertyCRUDResponse Put(ItemPropertyPutRequest request)
        {
            // Works as an upsert. If Id is positive, or if Id is zero or less and a row is found
            // for the item and meta property, the current value words are retired and a new one is
            // added inside a transaction. Otherwise a new property row and value word are created.
            ItemPropertyCRUDResponse response = new ItemPropertyCRUDResponse();
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    var Id = request.Id;

                    if (Id <= 0)
                    {
                        // When the caller sends no Id, an existing property for the same item and
                        // meta property is looked up, so that a repeated PUT updates it instead of
                        // adding a second row. Only the first match is used.
                        var itemProperty = this._itemPropertyRepository.GetPropertiesByItemIdandMetaItemPropertyId(request.MetaItemPropertyId, request.ItemId).FirstOrDefault();
                        if (itemProperty != null)
                        {
                            Id = itemProperty.Id;
                        }
                    }
                    //// Start transaction
                    this.TenantDbContext.RunInTransaction(() =>
                    {
                        // Id is captured by the lambda. When it is still zero or less, the
                        // transaction body does nothing and creation happens below.
                        if (Id > 0)
                        {
                            //// Delete existing words and add new words OR Add New Words.
                            this.UpdateItemPropertyValueWord(request, Id);
                        }
                    });
                    if (Id <= 0)
                    {
                        // The new property row and its word are added after RunInTransaction has
                        // returned, not inside it.
                        ItemProperty repoItemProperty = new ItemProperty();
                        //// Add New Item Property and Value
                        repoItemProperty = this.AddNewItemPropertyAndValueWord(request);
                        //// End transaction
                        Id = repoItemProperty.Id;
                    }
                    // The response carries either the updated id or the newly created row's id.
                    // With a positive request Id, validation has already confirmed that the row
                    // exists.
                    response.Id = Id;
                    response.StatusCode = StatusCode.Success;
                    response.StatusMessage = Resource.PropertyUpdatedSuccessMessage;
                }

                return response;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + exception.Message;
                return response;
            }
        }

        /// <summary>
        /// Get Item Property by Item Id and Meta Item Property Id.
        /// </summary>
        /// <param name="request">The ItemPropertyListRequest Object.</param>
        /// <returns>The response.</returns>
        public ItemPropertyResponse Get(ItemPropertyByMetaItemPropertyIdRequest request)
        {
            // Finds one property of an item by its meta property by going through the list Get.
            // The result therefore has the same mapping as the list, including a placeholder with
            // Id 0 when the item has no row for that meta property. It is null when the meta
            // property is not among the item's definitions at all.
            ItemPropertyResponse response = new ItemPropertyResponse();
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    //make get call to Item Properties to avoid dapper connection.                                                                                          
                    ItemPropertyListRequest itemPropertyListRequest = new ItemPropertyListRequest { Id = request.Id };
                    // The nested call sends no UserId and default flags, so no category filter
                    // applies, and that call validates the item again on its own.
                    response.ItemProperty = this.Get(itemPropertyListRequest).ItemProperties.Where(w => w.MetaItemPropertyId.Equals(request.MetaItemPropertyId)).FirstOrDefault();
                    response.StatusCode = StatusCode.Success;
                }

                return response;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + exception.Message;
                return response;
            }
        }

        /// <summary>
        /// to get the matanode item properties
        /// </summary>
        /// <param name="metaItemPropertyId"></param>
        /// <param name="startPointMetaItemId"></param>
        /// <returns></returns>
        public IList<int> GetItemPropertiesOfTypeStartPoint(int metaItemPropertyId, int startPointMetaItemId)
        {
            // Returns the ids of items whose non-deleted property for metaItemPropertyId has a
            // value word exactly equal to startPointMetaItemId as text. For example, 42 matches a
            // stored value "42" but not "042" or " 42".
            IList<int> itemIds = new List<int>();
            try
            {

                var itemProperties = this._itemPropertyRepository.GetPropertiesByMetaItemPropertyId(metaItemPropertyId).Where(e => !this.GetDtoListObject<StatusDto>(e.Status).Any(w => w.Status.Equals(EntityStatus.Deleted))).ToList();

                foreach (var property in itemProperties)
                {
                    string wordvalue = string.Empty;
                    // Each property costs one query for its words and one word lookup. Only the
                    // first non-deleted word with PropertyValue purpose is tried, so a value
                    // stored under another purpose never matches.
                    var itemPropertyWord = this.GetItemPropertyWords(property.Id).Where(w => w.WordPurpose.Equals((int)WordPurpose.PropertyValue) && !w.Status.Any(s => s.Status.Equals((int)EntityStatus.Deleted))).FirstOrDefault();

                    if (itemPropertyWord != null)
                    {
                        if (itemPropertyWord.WordId.HasValue)
                        {
                            wordvalue = this._wordRepository.GetById(itemPropertyWord.WordId.Value).Value;
                            if (!string.IsNullOrEmpty(wordvalue) && wordvalue.Equals(startPointMetaItemId.ToString()))
                            {
                                itemIds.Add(property.ItemId);
                            }
                        }
                    }
                }

                return itemIds;

            }
            catch (Exception exception)
            {
                // On an exception the ids gathered before the failure are returned, so the caller
                // gets a list either way.
                Logger.Error(exception);
                return itemIds;
            }

        }

        /// <summary>
        /// to get the item property ids of an item for the given meta item properties
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="metaItemPropertyIds"></param>
        /// <returns></returns>
        public IList<int> GetItemProeprtyIds(int itemId, List<int> metaItemPropertyIds)
        {
            // Returns the ids of the item's non-deleted properties whose meta property is in
            // metaItemPropertyIds. Duplicates in that list do not duplicate results. A null or
            // empty list, or any exception, yields the empty list, and an exception is not logged.
            IList<int> itemPropertyIds = new List<int>();
            try
            {

                itemPropertyIds = this._itemPropertyRepository.GetPropertiesByItemId(itemId).Where(e => metaItemPropertyIds.Contains(e.MetaItemPropertyId) && !this.GetDtoListObject<StatusDto>(e.Status).Any(w => w.Status.Equals(EntityStatus.Deleted))).Select(s => s.Id).ToList();
                return itemPropertyIds;

            }
            catch (Exception)
            {
                return itemPropertyIds;
            }

        }

        #endregion
        #region private methods
        /// <summary>
        /// Initialized repositories.
        /// </summary>
        private bool InitializeRepositories()
        {
            // With no tenant context, false is returned before anything is assigned, so every
            // field stays null.
            if (this.TenantDbContext == null)
            {
                return false;
            }

            // Every repository is built on this one TenantDbContext, the same object whose
            // RunInTransaction is used by Delete and Put.
            this._itemPropertyRepository = new ItemPropertyRepository(this.TenantDbContext);
            this._itemPropertyWordRepository = new ItemPropertyWordRepository(this.TenantDbContext);
            this._wordRepository = new WordRepository(this.TenantDbContext);
            this._itemRepository = new ItemRepository(this.TenantDbContext);
            this._metaItemPropertyRepository = new MetaItemPropertyRepository(this.TenantDbContext);
            this._itemWordRepository = new ItemWordRepository(this.TenantDbContext);
            this.metaItemPropertyAction = new MetaItemPropertyAction(this.TenantDbContext, this.MongoDatabase);
            this.userRoleCategoryPermissionAction = new UserRoleCategoryPermissionAction(this.TenantDbContext, this.MongoDatabase);
            this._metaItemRepository = new MetaItemRepository(this.TenantDbContext);

            return true;
        }

        /// <summary>
        /// Validates get request 
        /// </summary>
        /// <param name="request">The ItemPropertyByMetaItemPropertyIdRequest.</param>
        /// <param name="response">The ItemPropertyResponse</param>
        private bool ValidateRequest(ItemPropertyByMetaItemPropertyIdRequest request, ItemPropertyResponse response)
        {
            // Pattern shared by every ValidateRequest overload. StatusCode starts as BadRequest;
            // the first failing check sets the message and returns false. StatusCode is reset to
            // null only on success, so the caller can then set Success.
            response.StatusCode = StatusCode.BadRequest;
            // Checks run in order: an Id of zero or less never reaches the database, and a missing
            // item is reported before a missing meta property.
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else if (!this.IsItemExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }
            else if (!this.IsMetaItemPropertyExists(request.MetaItemPropertyId))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItemProperty);
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates Delete request 
        /// </summary>
        /// <param name="request">The ItemPropertyRequest.</param>
        /// <param name="response">The ItemPropertyCRUDResponse</param>
        private bool ValidateRequest(ItemPropertyRequest request, ItemPropertyCRUDResponse response)
        {
            // Adapter for the CRUD response type. It runs the ItemPropertyResponse check and
            // copies that check's StatusCode and StatusMessage, so both response types report
            // identical outcomes.
            ItemPropertyResponse resp = new ItemPropertyResponse();
            var isvalidateRequest = this.ValidateRequest(request, resp);
            response.StatusCode = resp.StatusCode;
            response.StatusMessage = resp.StatusMessage;
            return isvalidateRequest;
        }

        /// <summary>
        /// Validates get request 
        /// </summary>
        /// <param name="request">The ItemPropertyRequest.</param>
        /// <param name="response">The ItemPropertyResponse</param>
        private bool ValidateRequest(ItemPropertyRequest request, ItemPropertyResponse response)
        {
            // Existence is tested by Id alone, without reading Status, so a property already
            // marked Deleted still passes this check.
            response.StatusCode = StatusCode.BadRequest;
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else if (!this.IsItemPropertyExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.ItemProperty);
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates the request
        /// </summary>
        /// <param name="request">The ItemPropertyListRequest.</param>
        /// <param name="response">The ItemPropertiesResponse</param>
        /// <returns></returns>
        private bool ValidateRequest(ItemPropertyListRequest request, ItemPropertiesResponse response)
        {
            // A positive UserId must match an existing Item row, because IsItemExists is what
            // tests it. That failure reuses the item-not-found message.
            response.StatusCode = StatusCode.BadRequest;
            
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else if (!this.IsItemExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }
            else if (request.UserId > 0 && !this.IsItemExists(request.UserId))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates POST request 
        /// </summary>
        /// <param name="request">The ItemPropertyPostRequest.</param>
        /// <param name="response">The ItemPropertyCRUDResponse</param>
        private bool ValidateRequest(ItemPropertyPostRequest request, ItemPropertyCRUDResponse response)
        {

            // After the ids are checked to be positive and to exist, the last check refuses a
            // second live property. It fails when the item already has a property for this meta
            // property whose Status has no Deleted entry.
            response.StatusCode = StatusCode.BadRequest;
            if (request.MetaItemPropertyId <= 0 || request.ItemId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else if (!this.IsItemExists(request.ItemId))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }

            else if (!this.IsMetaItemPropertyExists(request.MetaItemPropertyId))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItemProperty);
                return false;
            }

            else if (this.IsMetaItemPropertyExists(request.ItemId, request.MetaItemPropertyId))
            {
                response.StatusMessage = string.Format(Resource.SameName_ValidationMessage, "Proeprty");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates PUT request 
        /// </summary>
        /// <param name="request">The ItemPropertyPutRequest.</param>
        /// <param name="response">The ItemPropertyCRUDResponse</param>
        private bool ValidateRequest(ItemPropertyPutRequest request, ItemPropertyCRUDResponse response)
        {

            // With a positive Id, only that row's existence is checked, and ItemId and
            // MetaItemPropertyId are not validated. With Id zero or less, both must be positive
            // and must name an existing item and meta property. For example, Id 0, ItemId 5 and
            // MetaItemPropertyId 0 fails as invalid, while Id 7 with ItemId 0 passes if property 7
            // exists.
            response.StatusCode = StatusCode.BadRequest;
            if (request.Id <= 0)
            {
                if (request.ItemId <= 0 || request.MetaItemPropertyId <= 0)
                {
                    response.StatusMessage = Resource.InvalidRequestMessage;
                    return false;
                }
            }
            if (request.Id > 0 && (!this.IsItemPropertyExists(request.Id)))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.ItemProperty);
                return false;
            }
            else if (request.Id <= 0)
            {
                if (!this.IsItemExists(request.ItemId))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                    return false;
                }

                else if (!this.IsMetaItemPropertyExists(request.MetaItemPropertyId))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItemProperty);
                    return false;
                }


            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Checks whether the Meta Item Property is already added for an Item.
        /// </summary>
        /// <param name="ItemId">The item id.</param>
        /// <param name="MetaItemPropertyId">The meta item property id.</param>
        private bool IsMetaItemPropertyExists(int ItemId, int MetaItemPropertyId)
        {
            // Loads all of the item's properties and deserializes each Status. Rows with a Deleted
            // entry do not count, so a soft-deleted property can be posted again for the same meta
            // property.
            return this._itemPropertyRepository.GetPropertiesByItemId(ItemId).Any(a => a.MetaItemPropertyId.Equals(MetaItemPropertyId) && !this.GetDtoListObject<StatusDto>(a.Status).Any(w => w.Status.Equals(EntityStatus.Deleted)));
        }

        /// <summary>
        /// Checks whether Meta Item Property exists or not.
        /// </summary>
        /// <param name="metaItemPropertyId"></param>
        /// <returns></returns>
        private bool IsMetaItemPropertyExists(int metaItemPropertyId)
        {
            // Builds a DapperExtensions field predicate Id = metaItemPropertyId and asks the
            // repository whether any row matches it; the two existence checks below follow the
            // same shape.
            IFieldPredicate predicatemp = Predicates.Field<MetaItemProperty>(p => p.Id, Operator.Eq, metaItemPropertyId);
            return this._metaItemPropertyRepository.Exists(predicatemp);
        }

        /// <summary>
        /// Checks whether Item Property exists or not.
        /// </summary>
        /// <param name="itemPropertyId"></param>
        /// <returns></returns>
        private bool IsItemPropertyExists(int itemPropertyId)
        {
            IFieldPredicate predicate = Predicates.Field<ItemProperty>(p => p.Id, Operator.Eq, itemPropertyId);
            return this._itemPropertyRepository.Exists(predicate);
        }

        /// <summary>
        /// Checks whether Item exists or not.
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        private bool IsItemExists(int itemId)
        {
            IFieldPredicate predicate = Predicates.Field<Item>(p => p.Id, Operator.Eq, itemId);
            return this._itemRepository.Exists(predicate);
        }


        /// <summary>
        /// Map Meta Item Property Repository Item Property to Data Transfer Object 
        /// Item Property.
        /// </summary>
        /// <param name="repoItemProperties"> The Meta Item Property Repository ItemProperty.</param>
        /// <returns>The Data Transfer Object Item Property List.</returns>
        public IList<ItemPropertyDto> MapItemProperties(IList<ItemProperty> repoItemProperties, List<Item> items)
        {
            // Multi-item variant of the mapping. For each item, every meta property of its
            // resolved meta item becomes one DTO, stored or not, using words and object items
            // loaded up front in batches. Unlike the private single-item version, it never sets
            // IsValidated and always reads the latest word regardless of validation.
            IList<ItemPropertyDto> itemProperties = new List<ItemPropertyDto>();
            List<int> objectItemIds = new List<int>(); List<Item> objectItems = new List<Item>(); List<int> wordIds=new List<int>();
            try
            {
                // The first pass gathers every id needed later: word ids referenced directly by
                // property words, and object item ids deserialized from each ObjectItemId JSON
                // string. Duplicates are kept.
                foreach (var ite in repoItemProperties)
                {
                    foreach (var wor in ite.Words.Where(obj => obj.WordId.HasValue))
                    {
                        wordIds.Add(wor.WordId.Value);
                    }                    
                    foreach (var itempropertyword in ite.Words.Where(obj => !string.IsNullOrEmpty(obj.ObjectItemId)))
                    {
                        objectItemIds.AddRange(this.GetDeserializedObjectItems(itempropertyword.ObjectItemId).Select(obj => obj.Id));
                    }
                }
                if (objectItemIds.Count > 0)
                {
                    // Object items are fetched in batches by GetObjectItems. The ids of their
                    // words are added so that names for object values come from the same word
                    // fetch.
                    objectItems = this.GetObjectItems(objectItemIds);
                    foreach (var item in objectItems)
                    {
                        foreach (var word in item.Words)
                        {
                            wordIds.Add(word.WordId);
                        }
                    }
                }
                // One batched fetch serves every value and object-name lookup below. A word id
                // with no row is simply absent from this list.
                List<Word> finalwordLiisting = this.GetWords(wordIds);
                // Meta property definitions are fetched once per distinct MetaItemId, with
                // category names included and the in-use check skipped.
                IList<int> metaItemIds = items.Select(i => i.MetaItemId).Distinct().ToList();
                List<MetaItemPropertyDto> metaItemProperties = new List<MetaItemPropertyDto>();
                if (metaItemIds.Any())
                {
                    foreach (var metaitemid in metaItemIds)
                    {

                        metaItemProperties.AddRange(this.metaItemPropertyAction.Get(new MetaItemPropertyListRequest { Id = metaitemid, IgnoreIsInUseCheck = true, IncludeCategoryName = true }).MetaItemProperties.ToList());
                    }
                }
                foreach (Item item in items)
                {
                    // This costs one query per item. Only definitions already loaded above whose
                    // MetaItemId equals the id returned here are used for the item.
                    int actualMetaitem = this._metaItemRepository.GetActualMetaItemIdFromCloneMetaItemId(item.MetaItemId);
                    foreach(var metaItemProperty in metaItemProperties.Where(m => m.MetaItemId == actualMetaitem).ToList())
                    {
                            // The stored row must match both the meta property and the item. When
                            // none matches, the DTO gets Id 0, a null Status, an empty value and
                            // ExportId 0.
                            var repoItemProperty = repoItemProperties.FirstOrDefault(obj => obj.MetaItemPropertyId == metaItemProperty.Id && obj.ItemId == item.Id);
                            string propertyValueWord = string.Empty;
                            int propertyExportId = 0;
                            List<ObjectItemDto> propertyValueItems = new List<ObjectItemDto>();
                            if (repoItemProperty != null)
                            {
                                // Object-typed values come out as a list of named object items.
                                // Every other type yields a text value plus the export id of the
                                // same word.
                                if (this.metaItemPropertyAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemProperty.ValueType)))
                                {
                                    propertyValueItems = this.GetObjectPropertyValue(repoItemProperty, finalwordLiisting, objectItems);
                                }
                                else
                                {
                                    propertyValueWord = this.GetPropertyValue(repoItemProperty, finalwordLiisting, false, metaItemProperty.ValueType);
                                    propertyExportId = this.GetPropertyExportId(repoItemProperty, finalwordLiisting, false, metaItemProperty.ValueType);
                                }
                            }
                            ItemPropertyDto itemProperty = new ItemPropertyDto
                            {
                                Id = repoItemProperty != null ? repoItemProperty.Id : 0,
                                Name = metaItemProperty.Name,
                                ItemId = item.Id,
                                MetaItemPropertyId = metaItemProperty.Id,
                                MetaItemProperty = metaItemProperty,
                                Status = repoItemProperty != null ? this.GetDtoListObject<StatusDto>(repoItemProperty.Status) : null,
                                PropertyValueWord = propertyValueWord,
                                PropertyValueItems = propertyValueItems,
                                ExportId = propertyExportId,
                            };
                            itemProperties.Add(itemProperty);
                        }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Errors are logged and rethrown, so the calling method's catch decides the
                // response.
                throw;
            }
            return itemProperties;
        }


        private List<Item> GetObjectItems(List<int> wordIds)
        {
            // Splits the ids into batches and loads each batch with one query. A batch closes at
            // the first id that pushes the running count of decimal digits past 999, and the last
            // id always closes the final batch; see GetWords for a traced example. An empty list
            // makes no query.
            int indicesPerRequest = 999;
            List<int> objectItemsIdList = new List<int>();
            List<Item> finalObjectItemsListing = new List<Item>();
            int totalLength = 0;
            int skipCount = 0;
            for (int i = 0; i < wordIds.Count; i++)
            {
                totalLength = totalLength + wordIds[i].ToString().Length;
                if ((totalLength > indicesPerRequest) || (i == wordIds.Count - 1))
                {
                    objectItemsIdList = wordIds.Skip(skipCount).Take((i + 1) - skipCount).ToList();
                    IEnumerable<Item> objectItemsList = this._itemRepository.GetAllItemsByItemIds(objectItemsIdList);
                    finalObjectItemsListing.AddRange(objectItemsList);
                    skipCount = i + 1;
                    totalLength = 0;
                }
            }
            return finalObjectItemsListing;
        }

        /// <summary>
        /// Map Item Property Repository Item Properties of an item to Data Transfer Object Item Properties.
        /// </summary>
        /// <param name="repoItemProperties">The Item Property  Repository Item Property.</param>
        /// <returns>The Data Transfer Object Item property.</returns>
        private IList<ItemPropertyDto> MapItemProperties(IList<ItemProperty> repoItemProperties, Item item, bool isValidated)
        {
            // Single-item mapping used by the list Gets. It builds one DTO per meta property of
            // item.MetaItemId, each joined to the stored row with that meta property id. The
            // isValidated flag only affects String values in GetPropertyValue, and ExportId always
            // comes from the latest word.
            IList<ItemPropertyDto> itemProperties = new List<ItemPropertyDto>();
            List<int> objectItemIds = new List<int>(); List<Item> objectItems = new List<Item>(); List<int> wordIds = new List<int>();
            try
            {
                foreach (var ite in repoItemProperties)
                {
                    foreach (var wor in ite.Words.Where(obj => obj.WordId.HasValue))
                    {
                        wordIds.Add(wor.WordId.Value);
                    }
                    foreach (var itempropertyword in ite.Words.Where(obj => !string.IsNullOrEmpty(obj.ObjectItemId)))
                    {
                        objectItemIds.AddRange(this.GetDeserializedObjectItems(itempropertyword.ObjectItemId).Select(obj => obj.Id));
                    }
                }
                if (objectItemIds.Count > 0)
                {
                    // Unlike the multi-item version, all object items are fetched here in one
                    // unbatched call.
                    objectItems = this._itemRepository.GetAllItemsByItemIds(objectItemIds).ToList();
                    foreach (var ite in objectItems)
                    {
                        foreach (var wor in ite.Words)
                        {
                            wordIds.Add(wor.WordId);
                        }
                    }
                }
                List<Word> finalwordLiisting = this.GetWords(wordIds);


                // Definitions come from metaItemPropertyAction for the item's own MetaItemId, in
                // whatever order it returns them; the callers do the sorting.
                foreach (var metaItemProperty in this.metaItemPropertyAction.Get(new MetaItemPropertyListRequest { Id = item.MetaItemId, IgnoreIsInUseCheck = true, IncludeCategoryName = true }).MetaItemProperties.ToList())
                {
                    // Rows are matched by meta property id only, because every row passed in
                    // belongs to this item. The first row wins if there are several.
                    var repoItemProperty = repoItemProperties.FirstOrDefault(obj => obj.MetaItemPropertyId == metaItemProperty.Id);
                    string propertyValueWord = string.Empty;
                    int propertyExportId = 0;
                    bool isWordValidated = false;
                    List<ObjectItemDto> propertyValueItems = new List<ObjectItemDto>();
                    if (repoItemProperty != null)
                    {
                        if (this.metaItemPropertyAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemProperty.ValueType)))
                        {
                            propertyValueItems = this.GetObjectPropertyValue(repoItemProperty, finalwordLiisting, objectItems);
                        }
                        else
                        {
                            propertyValueWord = this.GetPropertyValue(repoItemProperty, finalwordLiisting,isValidated,metaItemProperty.ValueType);
                            propertyExportId = this.GetPropertyExportId(repoItemProperty, finalwordLiisting,false, metaItemProperty.ValueType);
                        }
                        // check IsValidated field for words for specific property.
                        isWordValidated = repoItemProperty.Words.OrderBy(obj => obj.Id).LastOrDefault(obj => this.GetDtoListObject<StatusDto>(obj.Status).Any(s => s.Status.Equals(WordStatus.Validated))) != null;
                    }

                    // IsValidated is true when any of the row's words carries a Validated status,
                    // for object types as well as text types. It stays false when the item has no
                    // row.
                    ItemPropertyDto itemProperty = new ItemPropertyDto
                    {
                        Id = repoItemProperty != null ? repoItemProperty.Id : 0,
                        Name = metaItemProperty.Name,
                        ItemId = item.Id,
                        MetaItemPropertyId = metaItemProperty.Id,
                        MetaItemProperty = metaItemProperty,
                        Status = repoItemProperty != null ? this.GetDtoListObject<StatusDto>(repoItemProperty.Status) : null,
                        PropertyValueWord = propertyValueWord,
                        PropertyValueItems = propertyValueItems,
                        ExportId = propertyExportId,
                        IsValidated = isWordValidated
                    };

                    itemProperties.Add(itemProperty);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }

            return itemProperties;
        }

        /// <summary>
        /// Get the object items referenced by the latest non deleted Item Property Word, with their names.
        /// </summary>
        /// <param name="currentProperty"> The Repository ItemProperty.</param>
        /// <returns>The Data Transfer Object Object Item List.</returns>
        private List<ObjectItemDto> GetObjectPropertyValue(ItemProperty currentProperty, List<Word> wordList, List<Item> propertyObjectItems)
        {
            // Takes the last word, in the row's Words order, that has an ObjectItemId and no
            // Deleted status. It deserializes that word's JSON into ObjectItemDto entries and
            // names each one from the preloaded object items and words.
            List<ObjectItemDto> propertyValueItems = new List<ObjectItemDto>();
            var itemPropertyWord = currentProperty.Words.LastOrDefault(obj => !string.IsNullOrEmpty(obj.ObjectItemId) && !this.GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals(EntityStatus.Deleted)));

            if (itemPropertyWord != null)
            {
                propertyValueItems = this.GetDeserializedObjectItems(itemPropertyWord.ObjectItemId).ToList();
                foreach (var item in propertyValueItems)
                {
                    var propertyValueItem = propertyObjectItems.FirstOrDefault(obj => obj.Id == item.Id);
                    // Name starts empty, so an object item missing from propertyObjectItems, or
                    // one without words, comes back nameless.
                    item.Name = string.Empty;
                    if (propertyValueItem != null && propertyValueItem.Words != null && propertyValueItem.Words.Count > 0)
                    {
                        int wordId = 0;
                        // The Name-purpose word is preferred. When there is none, the first
                        // Caption-purpose word is used instead.
                        var itemWord = propertyValueItem.Words.Where(obj => obj.WordPurpose == (int)WordPurpose.Name).FirstOrDefault();
                        if (itemWord != null)
                        {
                            wordId = itemWord.WordId;
                        }
                        else
                        {
                            wordId = propertyValueItem.Words.Where(obj => obj.WordPurpose == (int)WordPurpose.Caption).FirstOrDefault().WordId;
                        }
                        // A word id of 0 leaves the name empty. Otherwise the value is read from
                        // the batch-loaded wordList.
                        if (wordId > 0)
                        {
                            item.Name = wordList.FirstOrDefault(obj => obj.Id == wordId).Value;
                        }
                    }
                }

            }

            return propertyValueItems;
        }

        private string GetPropertyValue(ItemProperty currentProperty, List<Word> wordList, bool isValidated,string propertyType)
        {
            // Picks the word with the highest ItemPropertyWord Id that has a WordId. For a String
            // property with isValidated set, only words carrying a Validated status qualify. For
            // example, word ids 3, 8 and 5, where only 5 is Validated, give word 8 normally and
            // word 5 when validation applies.
            string wordValue = string.Empty;
            int currentPropertyType = (int)Enum.Parse(typeof(MetaItemPropertyValueType), propertyType);
            var valueWord = isValidated && currentPropertyType == (int)MetaItemPropertyValueType.String ?   // to get only validated string property value otherwise latest for all properties.
                        currentProperty.Words.OrderBy(obj => obj.Id).LastOrDefault(obj => obj.WordId.HasValue && this.GetDtoListObject<StatusDto>(obj.Status).Any(s => s.Status.Equals(WordStatus.Validated))) :
                        currentProperty.Words.OrderBy(obj => obj.Id).LastOrDefault(obj => obj.WordId.HasValue);

            if (valueWord != null)
            {
                wordValue = wordList.FirstOrDefault(obj => obj.Id == valueWord.WordId.Value).Value;
            }
            // A DateTime value that Convert.ToDateTime cannot parse under the current culture, for
            // example "abc", is returned as empty. A parsable value is kept in its original text;
            // the parsed date is discarded.
            if ((int)Enum.Parse(typeof(MetaItemPropertyValueType), propertyType) == (int)MetaItemPropertyValueType.DateTime && !string.IsNullOrEmpty(wordValue))
            {
                try
                {
                    Convert.ToDateTime(wordValue);
                }
                catch
                {
                    wordValue = string.Empty;
                }
            }

            return wordValue;
        }

        private int GetPropertyExportId(ItemProperty currentProperty, List<Word> wordList, bool isValidated, string propertyType)
        {
            // Selects the same word as GetPropertyValue for the same flags, and returns that
            // word's ExportId instead of its text, or 0 when no word qualifies.
            int exportId = 0;
            int currentPropertyType = (int)Enum.Parse(typeof(MetaItemPropertyValueType), propertyType);
            var valueWord = isValidated && currentPropertyType == (int)MetaItemPropertyValueType.String ?   // to get only validated string property value otherwise latest for all properties.
                       currentProperty.Words.OrderBy(obj => obj.Id).LastOrDefault(obj => obj.WordId.HasValue && this.GetDtoListObject<StatusDto>(obj.Status).Any(s => s.Status.Equals(WordStatus.Validated))) :
                       currentProperty.Words.OrderBy(obj => obj.Id).LastOrDefault(obj => obj.WordId.HasValue);
            if (valueWord != null)
            {
                exportId = wordList.FirstOrDefault(obj => obj.Id == valueWord.WordId.Value).ExportId;
            }
            return exportId;
        }

        /// <summary>
        /// Get words based on wordids
        /// </summary>
        /// <param name="wordIds">The Word Id List.</param>
        /// <returns>The Repository Word List.</returns>
        private List<Word> GetWords(List<int> wordIds)
        {
            int indicesPerRequest = 999;
            List<int> wordslist = new List<int>();
            List<Word> finalwordLiisting = new List<Word>();
            int totalLength = 0;
            int skipCount = 0;
            for (int i = 0; i < wordIds.Count; i++)
            {
                totalLength = totalLength + wordIds[i].ToString().Length;
                if ((totalLength > indicesPerRequest) || (i == wordIds.Count - 1))
                {
                    wordslist = wordIds.Skip(skipCount).Take((i + 1) - skipCount).ToList();//Get index wise word id from the list
                    IEnumerable<Word> dbObjectItemResult = this._wordRepository.GetAllWords(wordslist);//Get words from DB
                    finalwordLiisting.AddRange(dbObjectItemResult);//Append list to the final list of word result
                    skipCount = i + 1;
                    totalLength = 0;
                }
            }
            return finalwordLiisting;
        }

        /// <summary>
        /// Map Meta Item Property Repository Item Property to Data Transfer Object 
        /// Item Property.
        /// </summary>
        /// <param name="repoItemPoperty"> The Meta Item Property Repository ItemPropeerty.</param>
        /// <returns>The Data Transfer Object Item Property.</returns>
        private object MapItemProperty(ItemProperty repoItemPoperty)
        {
            // Single-row mapping used by Get(ItemPropertyRequest). Unlike the list mappers, it
            // queries words, the meta property and each object item's name one at a time. Any
            // failure is logged and an empty DTO is returned, so errors here never change the
            // response status.
            try
            {
                if (repoItemPoperty == null)
                {
                    return new ItemPropertyDto();
                }

                string valueWord = string.Empty;
                IList<ObjectItemDto> objectItem = new List<ObjectItemDto>();
                // The value is the first word with PropertyValue purpose and no Deleted status,
                // taken from a fresh query of the row's words.
                var itemPropertyWord = this.GetItemPropertyWords(repoItemPoperty.Id)
                    .Where(w => w.WordPurpose.Equals((int)WordPurpose.PropertyValue) && !w.Status.Any(s => s.Status.Equals((int)EntityStatus.Deleted))).FirstOrDefault();

                MetaItemPropertyRequest metaItemPropertyRequest = new MetaItemPropertyRequest { Id = repoItemPoperty.MetaItemPropertyId };
                var metaItemProperty = this.metaItemPropertyAction.Get(metaItemPropertyRequest).MetaItemProperty;
                // Object-typed values are read only when such a word exists. Text values are read
                // only when that word has a WordId; otherwise valueWord stays empty.
                if (itemPropertyWord != null && this.metaItemPropertyAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemProperty.ValueType)))
                {
                    objectItem = this.metaItemPropertyAction.GetDeserializedObjectItems(itemPropertyWord.ObjectItemIds);
                    foreach (var obj in objectItem)
                    {
                        // Object names come only from a non-deleted Name-purpose item word. There
                        // is no Caption fallback here, unlike GetObjectPropertyValue.
                        var objectWord = this.GetItemWord(obj.Id, WordPurpose.Name);
                        if (objectWord != null)
                        {
                            obj.Name = this._wordRepository.GetById(objectWord.WordId).Value;
                        }
                    }
                }
                else
                {
                    if (itemPropertyWord != null)
                    {
                        if (itemPropertyWord.WordId.HasValue)
                        {
                            valueWord = this._wordRepository.GetById(itemPropertyWord.WordId.Value).Value;
                        }
                    }
                }
                return new ItemPropertyDto
                {
                    Id = repoItemPoperty.Id,
                    Name = metaItemProperty.Name,
                    ItemId = repoItemPoperty.ItemId,
                    MetaItemPropertyId = repoItemPoperty.MetaItemPropertyId,
                    MetaItemProperty = metaItemProperty,
                    Status = this.GetDtoListObject<StatusDto>(repoItemPoperty.Status),
                    PropertyValueWord = valueWord,
                    PropertyValueItems = objectItem
                };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return new ItemPropertyDto();
            }
        }

        /// <summary>
        /// Get Item Word by word purpose and item id.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="wordPurpose">The word purpose.</param>
        /// <returns>The Item Word.</returns>
        public ItemWord GetItemWord(int itemId, WordPurpose wordPurpose)
        {
            // Returns the first of the item's words for that purpose whose Status has no Deleted
            // entry, or null when none qualifies.
            return this._itemWordRepository.GetWordByItemAndPurpose(itemId, (int)wordPurpose).Where(obj => !this.GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals(EntityStatus.Deleted))).FirstOrDefault();
        }

        /// <summary>
        /// Get Item Property Words.
        /// </summary>
        /// <param name="itemPropertyId">The Meta Item Repository Item Property Id.</param>
        /// <returns>The Data Transfer Object Item Property Words.</returns>
        public IList<ItemPropertyWordDto> GetItemPropertyWords(int itemPropertyId)
        {
            // Loads every word row of the property, deleted ones included, and maps them to DTOs;
            // callers filter by purpose and status themselves. An exception is logged and yields
            // an empty list.
            IList<ItemPropertyWordDto> itemPropertyWordDtos = new List<ItemPropertyWordDto>();
            try
            {
                IList<ItemPropertyWord> repoItemPropertyWords = this._itemPropertyWordRepository.GetAllWordsById(itemPropertyId).ToList();
                itemPropertyWordDtos = this.MapItemPropertyWords(repoItemPropertyWords);
                return itemPropertyWordDtos;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return itemPropertyWordDtos;
            }
        }

        /// <summary>
        /// Map Meta Item Property Repository Item Property Word to Data Transfer Object 
        /// Item Property Word.
        /// </summary>
        /// <param name="repoItemPropertyWords"> The Repository Item Property Words.</param>
        /// <returns>The Data Transfer Object Item Property Word List.</returns>
        private IList<ItemPropertyWordDto> MapItemPropertyWords(IList<ItemPropertyWord> repoItemPropertyWords)
        {
            // If the loop fails partway, the DTOs mapped so far are returned. Each single-word
            // failure is already absorbed by MapItemPropertyWord.
            IList<ItemPropertyWordDto> itemPropertyWords = new List<ItemPropertyWordDto>();
            try
            {
                foreach (ItemPropertyWord repoItemPropertyWord in repoItemPropertyWords)
                {
                    itemPropertyWords.Add(this.MapItemPropertyWord(repoItemPropertyWord));
                }

                return itemPropertyWords;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return itemPropertyWords;
            }
        }

        private ItemPropertyWordDto MapItemPropertyWord(ItemPropertyWord repoItemPropertyWord)
        {
            try
            {
                // ObjectItemId is copied into ObjectItemIds, and the Status JSON is deserialized
                // into a list. Any failure gives an empty DTO instead of stopping the caller's
                // loop.
                return new ItemPropertyWordDto
                {
                    Id = repoItemPropertyWord.Id,
                    ItemPropertyId = repoItemPropertyWord.ItemPropertyId,
                    WordId = repoItemPropertyWord.WordId,
                    WordPurpose = repoItemPropertyWord.WordPurpose,
                    ObjectItemIds = repoItemPropertyWord.ObjectItemId,
                    Status = this.GetDtoListObject<StatusDto>(repoItemPropertyWord.Status).ToList()
                };
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                return new ItemPropertyWordDto();
            }
        }

        /// <summary>
        /// Add pre defined Item Property Value and words. 
        /// </summary>
        /// <param name="request">The ItemPropertyPostRequest.</param>
        public ItemProperty AddItemPropertyAndValueWord(ItemPropertyPostRequest request)
        {
            // Creates a property from the meta property's defaults, looking the definition up with
            // CheckInUse false. It returns null without writing anything when the type is not an
            // object type and DefaultWordValue is empty.
            MetaItemPropertyRequest requestMetaItemProperty = new MetaItemPropertyRequest
            {
                Id = request.MetaItemPropertyId,
                CheckInUse = false
            };

            var metaItemProperty = this.metaItemPropertyAction.Get(requestMetaItemProperty).MetaItemProperty;
            if (!this.metaItemPropertyAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemProperty.ValueType)) && string.IsNullOrEmpty(metaItemProperty.DefaultWordValue))
            {
                return null;
            }

            var repoItemProperty = new ItemProperty
            {
                ItemId = request.ItemId,
                MetaItemPropertyId = request.MetaItemPropertyId,
                Status = this.GetEntityStatusJson(EntityStatus.Created)
            };

            // The row is added first so that repoItemProperty.Id can be stored on the value word.
            // The row and the word are separate repository calls.
            this._itemPropertyRepository.Add(repoItemProperty);

            if (this.metaItemPropertyAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemProperty.ValueType)))
            {
                // An object-typed property with null DefaultObjectItems is created with no value
                // word at all.
                if (metaItemProperty.DefaultObjectItems != null)
                {
                    string defaultItemIds = this.GetJsonString(metaItemProperty.DefaultObjectItems);
                    this.AddItemPropertyValueWord(defaultItemIds, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, true);
                }
            }
            else
            {
                // A non-empty Password default is stored only as CryptorEngine.Encrypt output,
                // while an empty value is stored as is. Either way the word purpose is
                // PropertyDefaultValue.
                string defaultValue = metaItemProperty.DefaultWordValue ?? string.Empty;
                if ((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemProperty.ValueType) == (int)MetaItemPropertyValueType.Password && !string.IsNullOrEmpty(defaultValue))
                {
                    defaultValue = CryptorEngine.Encrypt(defaultValue, true);
                }
                this.AddItemPropertyValueWord(defaultValue, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, false);
            }
            return repoItemProperty;
        }

        /// <summary>
        /// Add new Item Property with its value word. 
        /// </summary>
        /// <param name="request">The ItemPropertyPutRequest.</param>
        private ItemProperty AddNewItemPropertyAndValueWord(ItemPropertyPutRequest request)
        {
            // Put's create path. It has the same shape as AddItemPropertyAndValueWord, but the
            // value comes from the request. The property row is written even when the value is
            // empty.
            MetaItemPropertyRequest requestMetaItemProperty = new MetaItemPropertyRequest
            {
                Id = request.MetaItemPropertyId
            };

            var metaItemProperty = this.metaItemPropertyAction.Get(requestMetaItemProperty).MetaItemProperty;
            var repoItemProperty = new ItemProperty
            {
                ItemId = request.ItemId,
                MetaItemPropertyId = request.MetaItemPropertyId,
                Status = this.GetEntityStatusJson(EntityStatus.Created)
            };

            this._itemPropertyRepository.Add(repoItemProperty);
            if (this.metaItemPropertyAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemProperty.ValueType)))
            {
                // ObjectItems is stored verbatim in ObjectItemId. A null or empty string adds no
                // word, leaving the new row without a value.
                if (!string.IsNullOrEmpty(request.ObjectItems))
                {
                    string defaultItemIds = request.ObjectItems;
                    this.AddItemPropertyValueWord(defaultItemIds, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, true);
                }

            }
            else
            {
                string defaultValue = request.ValueWord ?? string.Empty;
                if ((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemProperty.ValueType) == (int)MetaItemPropertyValueType.Password && !string.IsNullOrEmpty(defaultValue))
                {
                    defaultValue = CryptorEngine.Encrypt(defaultValue, true);
                }
                this.AddItemPropertyValueWord(defaultValue, repoItemProperty.Id, WordPurpose.PropertyDefaultValue, false);
            }

            return repoItemProperty;
        }

        /// <summary>
        /// Add pre defined Item Property words. 
        /// </summary>
        /// <param name="wordValue">The word value if objectitem string json else word.</param>
        /// <param name="itemPropertyId">The item property id.</param>
        /// <param name="wordPurpose">The word purpose.</param>
        /// <param name="IsObjectValueType">true/false</param>
        private void AddItemPropertyValueWord(string wordValue, int itemPropertyId, WordPurpose wordPurpose, bool IsObjectValueType)
        {
            // Object values keep the raw JSON in ObjectItemId with WordId null. Text values go
            // through AddItemPropertyWord, which links a word row instead.
            if (IsObjectValueType == true)
            {
                this._itemPropertyWordRepository.Add(new ItemPropertyWord
                {
                    ItemPropertyId = itemPropertyId,
                    WordId = null,
                    ObjectItemId = wordValue,
                    WordPurpose = (int)wordPurpose,
                    Status = this.GetWordStatusJson(WordStatus.Created)
                });
            }
            else
            {
                this.AddItemPropertyWord(wordValue, itemPropertyId, wordPurpose);
            }

        }

        /// <summary>
        /// Add new pre defined Item Property and value word. 
        /// </summary>
        /// <param name="wordValue">The word value.</param>
        /// <param name="itemPropertyId">The item property id.</param>
        /// <param name="wordPurpose">The word purpose.</param>
        private void AddItemPropertyWord(string wordValue, int itemPropertyId, WordPurpose wordPurpose)
        {
            // CreateUpdateWord supplies the WordId for wordValue through _wordRepository, with 32
            // passed as its second argument.
            this._itemPropertyWordRepository.Add(new ItemPropertyWord
            {
                ItemPropertyId = itemPropertyId,
                WordPurpose = (int)wordPurpose,
                Status = this.GetWordStatusJson(WordStatus.Created),
                WordId = this.CreateUpdateWord(wordValue, 32, this._wordRepository),
            });
        }

        /// <summary>
        /// Update Item Property Item words  by property id 
        /// </summary>
        /// <param name="request">The ItemPropertyPutRequest Object.</param>
        private void UpdateItemPropertyValueWord(ItemPropertyPutRequest request, int itemPropertyId)
        {
            // Each non-deleted word with PropertyValue purpose is passed with WordStatus.Deleted
            // to AppendAndGetWordStatusJson and saved, before the new value is added. The new word
            // is then written with PropertyDefaultValue purpose.
            foreach (var exiswords in this._itemPropertyWordRepository.GetAllWordsById(itemPropertyId).Where(ew => ew.WordPurpose.Equals((int)WordPurpose.PropertyValue) && !this.GetDtoListObject<StatusDto>(ew.Status).Any(s => s.Status.Equals((int)EntityStatus.Deleted))))
            {
                exiswords.Status = this.AppendAndGetWordStatusJson(WordStatus.Deleted, exiswords.Status);
                this._itemPropertyWordRepository.Update(exiswords);
            }

            // The value type is read from the stored rows by id rather than from the request,
            // which costs two lookups.
            var itempropertyValueType = this.GetMetaItemPropertyValueType(itemPropertyId);
            if (this.metaItemPropertyAction.GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), itempropertyValueType.ToString())))
            {
                // A null ObjectItems adds no word, but an empty string is still stored.
                if (request.ObjectItems != null)
                {
                    this.AddItemPropertyValueWord(request.ObjectItems, itemPropertyId, WordPurpose.PropertyDefaultValue, true);
                }
            }
            else
            {
                // A null ValueWord becomes an empty string and is still stored as a word. Only
                // non-empty Password values are encrypted.
                string defaultValue = request.ValueWord ?? string.Empty;
                if (itempropertyValueType == MetaItemPropertyValueType.Password && !string.IsNullOrEmpty(defaultValue))
                {
                    defaultValue = CryptorEngine.Encrypt(defaultValue, true);
                }
                this.AddItemPropertyValueWord(defaultValue, itemPropertyId, WordPurpose.PropertyDefaultValue, false);
            }
        }

        /// <summary>
        /// Get Meta Item Property Value Type
        /// </summary>
        /// <param name="itemPropertyId">The item property id.</param>
        private MetaItemPropertyValueType GetMetaItemPropertyValueType(int itemPropertyId)
        {
            // Reads the property row, then its meta property, and casts the stored numeric
            // ValueType to the enum. A missing row throws here, inside the caller's transaction.
            int metaItemPropertyId = this._itemPropertyRepository.GetById(itemPropertyId).MetaItemPropertyId;
            return (MetaItemPropertyValueType)this._metaItemPropertyRepository.GetById(metaItemPropertyId).ValueType;
        }
        #endregion
    }
}
