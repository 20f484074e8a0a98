/*
 * Manages meta item properties, the typed field definitions attached to a meta item. Request
 * handlers read, create, update, soft-delete, copy and order them, and report "200", "300", "400"
 * or "500" in a status code. A property's name, short name, display name, description and default
 * value are not columns on the property row. Each is a separate MetaItemPropertyWord link to a
 * Word row, so reads batch-load those words through GetWordList and assemble a MetaItemPropertyDto
 * in MapMetaItemProperty. Writes add or update the property row first and then attach or replace
 * its links, and a replaced link is marked Deleted in its status JSON rather than removed. Object
 * value types (those in GetObjectPropertyValueTypes) keep a serialized item id list in
 * ObjectItemId, while other types keep a word. An in-use check compares each item's stored value
 * with the property's default, and it gates both type changes and deletes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using log4net;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.MetaItemPropertyActions
{
    using Common = TestSyncLibrary.Common;

    /// <summary>
    /// TenantDbContext, Logger and the status, word and JSON helpers used throughout are not
    /// declared in this class and come through AbstractAction. These include GetEntityStatusJson,
    /// AppendAndGetWordStatusJson, CreateUpdateWord, GetDeserializedObjectItems,
    /// GetObjectPropertyValueTypes and GetJsonString.
    /// </summary>
    public class MetaItemPropertyAction : AbstractAction
    {
        /// <summary>
        /// These repositories are built once per action instance by InitializeRepositories, and all
        /// of them share TenantDbContext. If that context is null they stay null, and a handler
        /// that touches them falls into its catch block with a "500".
        /// </summary>
        private MetaItemPropertyRepository _metaItemPropertyRepository;
        private MetaItemPropertyWordRepository _metaItemPropertyWordRepository;
        private WordRepository _wordRepository;
        private MetaItemRepository _metaItemRepository;
        private MetaItemWordRepository _metaItemWordRepository;
        private ItemRepository _itemRepository;
        private ItemWordRepository _itemWordRepository;
        private MetaItemEnterprisePerspectiveRepository _metaItemEnterprisePerspectiveRepository;
        private EnterprisePerspectiveRepository _enterprisePerspectiveRepository;

        /// <summary>
        /// These three reach item-level data: the values that individual items hold for a property,
        /// and the stored order of property categories.
        /// </summary>
        private ItemPropertyRepository _itemPropertyRepository;
        private ItemPropertyWordRepository _itemPropertyWordRepository;
        private PropertyCategorySequenceRepository _propertyCategorySequenceRepository;

        /// <summary>
        /// Both contexts go to AbstractAction first, because the repositories are built from the
        /// TenantDbContext it exposes.
        /// </summary>
        public MetaItemPropertyAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        #region Get Methods
        /// <summary>
        /// Gets the meta item property by id.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public MetaItemPropertyResponse Get(MetaItemPropertyRequest request)
        {
            // Validation writes "400" and a message into this response before the outcome is
            // known. The handler overwrites StatusCode only on the success path.
            var response = new MetaItemPropertyResponse();
            try
            {
                // ValidateRequest resets StatusCode to null when it passes, so a false result
                // leaves "400" and an invalid-id or not-found message in place.
                if (ValidateRequest(request, response))
                {
                    // The row's Words collection is what GetWordList walks to find which Word rows
                    // to fetch in bulk.
                    var repoMetaItemProperty = _metaItemPropertyRepository.GetMetaItemProperty(request.Id, 0);
                    // The empty list is only a placeholder. The out parameter replaces it with the
                    // items referenced by object-type defaults, which MapMetaItemProperty needs to
                    // name them.
                    var propertyObjectItems = new List<Item>();
                    var viewWordList = GetWordList(new List<MetaItemProperty>() { repoMetaItemProperty }, out propertyObjectItems);
                    response.MetaItemProperty = MapMetaItemProperty(repoMetaItemProperty, viewWordList, propertyObjectItems) as MetaItemPropertyDto;

                    // The in-use scan reads every live item property of this definition and their
                    // words, so it runs only when the caller asks for it.
                    if (request.CheckInUse)
                    {
                        response.MetaItemProperty.IsPropertyInUse = IsPropertyInUse(response.MetaItemProperty, repoMetaItemProperty.MetaItemId, response.MetaItemProperty.ValueType);
                    }

                    response.StatusCode = "200";
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                response.StatusCode = "500";
                // The exception text is appended to a localized prefix and returned to the caller
                // together with the "500".
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Gets the meta item properties.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public MetaItemPropertiesResponse Get(MetaItemPropertyListRequest request)
        {
            var response = new MetaItemPropertiesResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    // If the meta item is a clone (ClonedMetaItemId > 0), properties are read from
                    // the meta item it was cloned from, so a clone shows its source's property
                    // list.
                    var metaItemId = VerifyAndGetMetaItemId(request.Id);
                    // With metaItemPropertyId left at 0, GetMetaItemProperties returns every
                    // property of this single meta item.
                    var result = GetMetaItemProperties(metaItemId);
                    IList<MetaItemPropertyDto> viewMetaItemProperties = new List<MetaItemPropertyDto>();
                    // metaItemId is passed so MapMetaItemProperties can load the stored category
                    // sequences. IgnoreIsInUseCheck skips the per-property in-use scan, and
                    // IncludeCategoryName adds a category word lookup for each property.
                    viewMetaItemProperties = MapMetaItemProperties(result, request.IgnoreIsInUseCheck, request.IncludeCategoryName, metaItemId);
                    // Sorting is by category name, then by property name. When IncludeCategoryName
                    // is false every CategoryName is empty, so the order falls back to name alone.
                    response.MetaItemProperties = viewMetaItemProperties.OrderBy(o => o.CategoryName).ThenBy(obj => obj.Name).ToList();

                    response.StatusCode = "200";
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        
        /// <summary>
        /// Gets the in use properties.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public ItemPropertiesInUseResponse Get(MetaItemPropertyInUseRequest request)
        {
            var response = new ItemPropertiesInUseResponse();
            try
            {
                // With metaItemId 0 and this id, GetMetaItemProperties takes its single-property
                // branch, which wraps the GetMetaItemProperty result in a one-element list. No
                // request validation runs first.
                var repoMetaItemProperty = GetMetaItemProperties(0, request.Id).FirstOrDefault();
                // When the lookup gives null, the response goes back with StatusCode and Data
                // unset rather than a "400".
                if (repoMetaItemProperty != null)
                {
                    var propertyObjectItems = new List<Item>();
                    var viewWordList = GetWordList(new List<MetaItemProperty>() { repoMetaItemProperty }, out propertyObjectItems);
                    var metaItemProperty = MapMetaItemProperty(repoMetaItemProperty, viewWordList, propertyObjectItems) as MetaItemPropertyDto;

                    var headingText = string.Empty;
                    // The column heading is the Name word of the property's owning meta item. If
                    // the meta item has no Name word, the heading falls back to "ItemName".
                    var propertyTitleItemWord = _metaItemWordRepository.GetByMetaItemId_WithWord(metaItemProperty.MetaItemId).FirstOrDefault(obj => obj.WordPurpose == (int)Common.Enums.WordPurpose.Name);
                    if (propertyTitleItemWord != null)
                    {
                        headingText = propertyTitleItemWord.Word.Value;
                    }

                    // Only item properties whose stored value counts as in use come back here, one
                    // PropertyDto each. For most types that means differing from the default; for
                    // booleans it means holding "true".
                    var inUsePropertyList = GetInUseProperties(metaItemProperty, metaItemProperty.MetaItemId, metaItemProperty.ValueType);

                    if (inUsePropertyList.Any())
                    {
                        // Item names are fetched in one batch call for all in-use rows. A row
                        // whose item is not returned is left without a name.
                        var Items = _itemRepository.GetAllItemsByIds(inUsePropertyList.Select(obj => obj.ItemId).ToList());
                        foreach (var propItem in inUsePropertyList)
                        {
                            var item = Items.FirstOrDefault(obj => obj.Id == propItem.ItemId);
                            if (item != null)
                            {
                                propItem.ItemName = item.Name;
                            }
                        }
                    }

                    // Rows are ordered by item name before serializing. The same heading string is
                    // the row key here and the column name below, so each column matches its
                    // values.
                    var DataTableResponse = ConvertDataTabletoString(inUsePropertyList.OrderBy(obj => obj.ItemName).ToList(), string.IsNullOrEmpty(headingText) ? "ItemName" : headingText);

                    response.Data = DataTableResponse;

                    // The column definitions mirror the three keys written into each row: Id (the
                    // item property id, marked as key), the heading column and Value.
                    response.Columns = new List<ItemObjectColumn>();
                    response.Columns.Add(new ItemObjectColumn() { Name = "Id", isKey = true });
                    response.Columns.Add(new ItemObjectColumn() { Name = string.IsNullOrEmpty(headingText) ? "ItemName" : headingText, isKey = false });
                    response.Columns.Add(new ItemObjectColumn() { Name = "Value", isKey = false });
                    
                    response.StatusCode = "200";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Serializes the rows through GetJsonString as a list of dictionaries keyed Id, columnName
        /// and Value. If columnName is itself "Id" or "Value", the second Add hits an existing key
        /// and Dictionary throws, which the caller turns into a "500".
        /// </summary>
        private String ConvertDataTabletoString(IList<PropertyDto> inUsePropertyList, string columnName)
        {
            var resultValue = new List<Dictionary<string, object>>();
            Dictionary<string, object> row;
            foreach (var resp in inUsePropertyList)
            {
                row = new Dictionary<string, object>();
                row.Add("Id", resp.Id);
                row.Add(columnName, resp.ItemName);
                // Only the exact lowercase strings "true" and "false" are swapped for localized
                // labels. "True" or any other text is passed through unchanged. Convert.ToString
                // lets a non-string Value be compared by its text form.
                if (Convert.ToString(resp.Value) == "true")
                {
                    row.Add("Value", Resources.Resources.Resource.True_Value);
                }
                else if (Convert.ToString(resp.Value) == "false")
                {
                    row.Add("Value", Resources.Resources.Resource.False_Value);
                }
                else
                {
                    row.Add("Value", resp.Value);
                }
                resultValue.Add(row);
            }

            return GetJsonString(resultValue);
        }

        /// <summary>
        /// Gets the meta item property types.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public MetaItemPropertyTypesResponse Get(MetaItemPropertyTypesRequest request)
        {
            var response = new MetaItemPropertyTypesResponse();
            try
            {
                // The response object is replaced by the one PreparePropertyValueTypeList builds.
                // For a culture it does not handle, no type list is filled in, yet the status is
                // still "200".
                response = PreparePropertyValueTypeList(request.Culture);
                response.StatusCode = "200";
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        public MetaItemPropertyResponse Get(MetaItemPropertyByNameRequest request)
        {
            var response = new MetaItemPropertyResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    // Reusing the list handler means the lookup gets the same clone resolution and
                    // mapping as a normal list request. The in-use flags are also computed,
                    // because IgnoreIsInUseCheck is not set here.
                    var metaItemPropertyRequest = new MetaItemPropertyListRequest()
                    {
                        Id = request.Id
                    };
                    // Name matching uses string.Equals, so it is exact and case-sensitive. No
                    // match leaves MetaItemProperty null with status "200".
                    response.MetaItemProperty = Get(metaItemPropertyRequest).MetaItemProperties.Where(w => w.Name.Equals(request.Name)).FirstOrDefault();

                    response.StatusCode = "200";
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        #endregion

        #region Create, Update and Delete Methods
        /// <summary>
        /// Creates the meta item property.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public async Task<MetaItemPropertyCRUDResponse> Post(MetaItemPropertyPostRequest request)
        {
            var response = new MetaItemPropertyCRUDResponse();
            try
            {
                // Validation may rewrite the request. Object types have DefaultWordValue cleared
                // and other types have DefaultObjectItemIds cleared, so only one kind of default
                // reaches CreateMetaItemProperty.
                if (ValidateCreateRequest(request, response))
                {
                    // The entity is built before the transaction. This step reads the next
                    // sequence number and resolves clones but writes nothing, though it may still
                    // change request.ValueType.
                    var repoMetaItemProperty = PrepareMetaItemPropertyEntity(request);

                    // The property row and all its word links are written inside a single
                    // RunInTransaction call.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        CreateMetaItemProperty(request, repoMetaItemProperty);
                    });

                    // The Id is filled in by the repository's Add. If it stays 0, the "400"
                    // written by validation is still in place and the response goes back without a
                    // message.
                    if (repoMetaItemProperty.Id > 0)
                    {
                        // The row is re-read after the transaction, and only its Id is used in the
                        // response.
                        repoMetaItemProperty = _metaItemPropertyRepository.GetMetaItemProperty(repoMetaItemProperty.Id, 0);
                        response.Id = repoMetaItemProperty.Id;
                        response.StatusCode = "200";
                        response.StatusMessage = Resources.Resources.Resource.MIPropertyCreatedSuccessMessage;
                        
                    }
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        
        /// <summary>
        /// puts the meta item property.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public async Task<MetaItemPropertyCRUDResponse> Put(MetaItemPropertyPutRequest request)
        {
            var response = new MetaItemPropertyCRUDResponse();
            try
            {
                // This branch skips validation and RunInTransaction. It only spreads default
                // values to the items of the property's meta item.
                if (request.PostProcessing)
                {
                    var defaultWordValue = string.Empty;
                    var repoMetaItemPoperty = _metaItemPropertyRepository.GetMetaItemProperty(request.Id, 0);
                    // With AfterEdit, request.DefaultWordValue becomes the value to compare each
                    // item's stored default against. Items still holding it are reset to the
                    // property's current default, and items without a live item property get one.
                    if (request.AfterEdit)
                    {
                        defaultWordValue = request.DefaultWordValue;
                        if (!string.IsNullOrEmpty(defaultWordValue))
                        {
                            UpdateItemPropertyValueWord(repoMetaItemPoperty.Id, repoMetaItemPoperty, defaultWordValue);
                        }
                    }
                    else
                    {
                        // Without AfterEdit, the property's live default is read. Only when it is
                        // non-empty does AddMetaItemPropertyToItems add an item property carrying
                        // that default to every item of the meta item.
                        var propertyDefaultValueWord=GetPropertyDefaultValueWord(repoMetaItemPoperty);
                        if(!string.IsNullOrEmpty(propertyDefaultValueWord))
                            AddMetaItemPropertyToItems(repoMetaItemPoperty.Id, repoMetaItemPoperty.MetaItemId, repoMetaItemPoperty);
                    }
                    

                    response.Id = repoMetaItemPoperty.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.PropertyUpdatedSuccessMessage;

                    return response;
                }
                else
                { 
                    // ValidateUpdateRequest checks the id and existence, then reruns the create
                    // rules on a copy of the request.
                    if (ValidateUpdateRequest(request, response))
                    {
                        var repoMetaItemPoperty = _metaItemPropertyRepository.GetMetaItemProperty(request.Id, 0);

                        // Enum.Parse accepts either the member name or its numeric string, so both
                        // forms of request.ValueType compare correctly with the stored int. A
                        // change of type is allowed only when no item value is in use. Otherwise
                        // the update stops with "300" before anything is written.
                        if (!repoMetaItemPoperty.ValueType.Equals((int)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType), request.ValueType)))
                        {
                            var propertyObjectItems = new List<Item>();
                            var viewWordList = GetWordList(new List<MetaItemProperty>() { repoMetaItemPoperty }, out propertyObjectItems);
                            // The mapping still uses the stored (old) value type, so existing item
                            // values are judged under the type they were saved with.
                            var metaItemProperty = MapMetaItemProperty(repoMetaItemPoperty, viewWordList, propertyObjectItems) as MetaItemPropertyDto;
                            var metaitemPropertyCheck = IsPropertyInUse(metaItemProperty, repoMetaItemPoperty.MetaItemId, metaItemProperty.ValueType);
                            if (!metaitemPropertyCheck)
                            {
                                repoMetaItemPoperty.ValueType = (int)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType),request.ValueType);
                            }
                            else
                            {
                                response.StatusCode = "300";
                                response.StatusMessage = Resources.Resources.Resource.MetaItemPropertyIsInUse;
                                return response;
                            }
                        }

                        // Words are resolved again after a possible type change. The current name,
                        // short name, description and display name are looked up so that each one
                        // is replaced below only when the request changes it.
                        var propertyObjectItems1 = new List<Item>();
                        var viewWordList1 = GetWordList(new List<MetaItemProperty>() { repoMetaItemPoperty }, out propertyObjectItems1);

                        var metaItemPropertyWordName = repoMetaItemPoperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)Common.Enums.WordPurpose.Name);
                        var metaItemPropertyName = metaItemPropertyWordName != null ? viewWordList1.FirstOrDefault(obj => obj.Id == metaItemPropertyWordName.WordId).Value : string.Empty;

                        // When the property has no link for a purpose, the current text is empty.
                        // A non-empty request value then adds a word, an empty string matches and
                        // is left alone, and null goes through DeleteAndAdd, which adds nothing.
                        var metaItemPropertyWordShortName = repoMetaItemPoperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)Common.Enums.WordPurpose.ShortName);
                        var metaItemPropertyShortName = metaItemPropertyWordShortName != null ? viewWordList1.FirstOrDefault(obj => obj.Id == metaItemPropertyWordShortName.WordId).Value : string.Empty;


                        var metaItemPropertyWordDescription = repoMetaItemPoperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)Common.Enums.WordPurpose.Description);
                        var metaItemPropertyDescription = metaItemPropertyWordDescription != null ? viewWordList1.FirstOrDefault(obj => obj.Id == metaItemPropertyWordDescription.WordId).Value : string.Empty;


                        var metaItemPropertyWordDisplayName = repoMetaItemPoperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)Common.Enums.WordPurpose.DisplayName);
                        var metaItemPropertyDisplayName = metaItemPropertyWordDisplayName != null ? viewWordList1.FirstOrDefault(obj => obj.Id == metaItemPropertyWordDisplayName.WordId).Value : string.Empty;

                        // Assigned inside the lambda from UpdateMetaItemPropertyValueWord, which
                        // returns the default that was live before this edit.
                        var previousDefaultValue = string.Empty;

                        TenantDbContext.RunInTransaction(() =>
                        {
                            // Fields are set on the loaded row and saved with one Update. The
                            // comparisons only guard the assignments, so Update runs even when
                            // nothing changed.
                            if (repoMetaItemPoperty.ValueMetaItemId != request.ValueMetaItemId)
                            {
                                repoMetaItemPoperty.ValueMetaItemId = request.ValueMetaItemId;
                            }

                            // A category id of 0 from the client means no category and is stored
                            // as null, matching PrepareMetaItemPropertyEntity.
                            int? categoryId = request.CategoryId;
                            if (request.CategoryId.HasValue && request.CategoryId.Value == 0)
                            {
                                categoryId = null;
                            }
                        
                            if (repoMetaItemPoperty.CategoryId != categoryId) 
                            {
                                repoMetaItemPoperty.CategoryId = categoryId;
                            }

                            // IsMandatory is copied without comparison, since the Update below
                            // writes the whole row anyway.
                            repoMetaItemPoperty.IsMandatory = request.IsMandatory;
                       
                            _metaItemPropertyRepository.Update(repoMetaItemPoperty);

                            // Each text is compared case-sensitively with the stored text. A
                            // change marks the old link Deleted and adds a new link rather than
                            // editing the Word row.
                            if (!metaItemPropertyName.Equals(request.Name))
                            {
                                DeleteAndAddMetaItemPropertyWord(
                                    wordValue: request.Name,
                                    metaItemPropertyId: request.Id,
                                    wordPurpose: Common.Enums.WordPurpose.Name,
                                    metaItemPropertyWord: metaItemPropertyWordName
                                    );
                            }

                            if (!metaItemPropertyShortName.Equals(request.ShortName))
                            {
                                DeleteAndAddMetaItemPropertyWord(
                                    wordValue: request.ShortName,
                                    metaItemPropertyId: request.Id,
                                    wordPurpose: Common.Enums.WordPurpose.ShortName,
                                    metaItemPropertyWord: metaItemPropertyWordShortName
                                    );
                            }

                            if (!metaItemPropertyDescription.Equals(request.Description))
                            {
                                DeleteAndAddMetaItemPropertyWord(
                                    wordValue : request.Description,
                                    metaItemPropertyId : request.Id,
                                    wordPurpose : Common.Enums.WordPurpose.Description,
                                    metaItemPropertyWord : metaItemPropertyWordDescription
                                    );
                            }

                            if (!metaItemPropertyDisplayName.Equals(request.DisplayName))
                            {
                                DeleteAndAddMetaItemPropertyWord(
                                    wordValue: request.DisplayName, 
                                    metaItemPropertyId: request.Id,
                                    wordPurpose: Common.Enums.WordPurpose.DisplayName,
                                    metaItemPropertyWord: metaItemPropertyWordDisplayName
                                    );
                            }

                            // The default is replaced on every edit. Any live default link is
                            // marked Deleted, and AddMetaItemPropertyValueWord is then called with
                            // the request's values even if they did not change.
                            previousDefaultValue = UpdateMetaItemPropertyValueWord(request, repoMetaItemPoperty);

                        });

                        // The row is re-read after the transaction, and only its Id is copied to
                        // the response.
                        repoMetaItemPoperty = _metaItemPropertyRepository.GetMetaItemProperty(request.Id, 0);

                        response.Id = repoMetaItemPoperty.Id;
                        response.StatusCode = "200";
                        response.StatusMessage = Resources.Resources.Resource.PropertyUpdatedSuccessMessage;

                        

                    }
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Deletes the meta item property.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public MetaItemPropertyCRUDResponse Delete(MetaItemPropertyDeleteRequest request)
        {
            var response = new MetaItemPropertyCRUDResponse();
            try
            {
                if (ValidateDeleteRequest(request, response))
                {
                    // GetById supplies the row whose Status is rewritten below, and its MetaItemId
                    // scopes the in-use check.
                    var repoMetaItemProperty = _metaItemPropertyRepository.GetById(request.Id);
                    // Deletion is refused only when item properties exist and
                    // AreMetaItemPropertiesInUse finds one whose value is in use. Items that only
                    // hold the default do not block it, but booleans set to "true" do.
                    if (ValidateDeleteIfNotUsedInItem(request, repoMetaItemProperty.MetaItemId, response))
                    {
                        TenantDbContext.RunInTransaction(() =>
                        {
                            // Deletion is soft: a Deleted entry is appended to the status JSON,
                            // and the row and its word links stay in place.
                            repoMetaItemProperty.Status = AppendAndGetEntityStatusJson(Common.Enums.EntityStatus.Deleted, repoMetaItemProperty.Status);
                            _metaItemPropertyRepository.Update(repoMetaItemProperty);
                        });

                        response.StatusCode = "200";
                        response.StatusMessage = Resources.Resources.Resource.PropertyDeletedSuccessMessage;
                    }
                    // The id is echoed whenever basic validation passed, even if the in-use check
                    // refused the delete.
                    response.Id = repoMetaItemProperty.Id;
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Deletes the meta item property in use.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        public MetaItemPropertyCRUDResponse Delete(MetaItemPropertyInUseDeleteRequest request)
        {
            var response = new MetaItemPropertyCRUDResponse();
            try
            {
                // Marks every item property of this definition Deleted, along with each one's
                // default value link, whatever values they hold. The meta item property itself is
                // untouched. There is no validation, and the writes run one by one without
                // RunInTransaction.
                DeleteItemProperties(new List<int>() { request.Id });
                response.Id = request.Id;
                response.StatusCode = "200";
                response.StatusMessage = Resources.Resources.Resource.InUsePropertyDeletedSuccessMessage;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }

        /// <summary>
        /// Deletes the meta item property list.
        /// </summary>
        /// <param name="metaItemPropertyIds">The meta item property ids.</param>
        public void DeleteList(IList<int> metaItemPropertyIds)
        {
            try
            {
                // Each id gets its own RunInTransaction call, and no in-use check is made. An
                // exception ends the loop, leaving the ids before it already marked Deleted. It is
                // logged and swallowed, so the caller gets no signal.
                foreach (var metaItemPropertyId in metaItemPropertyIds)
                {
                    var repoMetaItemProperty = _metaItemPropertyRepository.GetById(metaItemPropertyId);

                    TenantDbContext.RunInTransaction(() =>
                    {
                        repoMetaItemProperty.Status = AppendAndGetEntityStatusJson(Common.Enums.EntityStatus.Deleted, repoMetaItemProperty.Status);
                        _metaItemPropertyRepository.Update(repoMetaItemProperty);
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        #endregion

        #region Copy Item Methods
        /// <summary>
        /// Copys the meta item prperties.
        /// </summary>
        /// <param name="newMetaItemId">The new meta item id.</param>
        /// <param name="CopiedMetaItemId">The copied meta item id.</param>
        public void CopyMetaItemPrperties(int newMetaItemId, int CopiedMetaItemId)
        {
            // The source list is read through the public list handler, so a cloned source meta
            // item yields the properties of the meta item it was cloned from.
            var request = new MetaItemPropertyListRequest()
            {
                Id = CopiedMetaItemId
            };

            // There is no try/catch and no transaction here. An exception from any step propagates
            // to the caller after the properties before it have already been created.
            var copiedMetaItemListResponse = Get(request);

            foreach (var copiedMetaItemProperty in copiedMetaItemListResponse.MetaItemProperties)
            {
                // Texts are copied as strings and go through CreateUpdateWord again. Object
                // defaults keep the same item id string, so copies point at the same default
                // items. CategoryId is not carried over, so copies land with no category.
                var postProperty = new MetaItemPropertyPostRequest()
                {
                    Name = copiedMetaItemProperty.Name,
                    ShortName = copiedMetaItemProperty.ShortName,
                    DisplayName = copiedMetaItemProperty.DisplayName,
                    Description = copiedMetaItemProperty.Description,
                    IsMandatory = copiedMetaItemProperty.IsMandatory,
                    MetaItemId = newMetaItemId,
                    ValueType = copiedMetaItemProperty.ValueType,
                    PropertyValueType = (Common.Enums.MetaItemPropertyValueType)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType), copiedMetaItemProperty.ValueType),
                    ValueMetaItemId = copiedMetaItemProperty.ValueMetaItemId,
                    DefaultWordValue = copiedMetaItemProperty.DefaultWordValue,
                    DefaultObjectItemIds = copiedMetaItemProperty.DefaultObjectItemIds
                };

                // Validation is skipped for copies. Each copy still gets the next free sequence,
                // because GetMetaItemPropertyNextSequence re-reads the properties on every call.
                var repoMetaItemProperty = PrepareMetaItemPropertyEntity(postProperty); ;
                CreateMetaItemProperty(postProperty, repoMetaItemProperty);
            }
        }
        #endregion

        #region Save Category Sequence
        public AbstractResponse Post(MetaItemPropertySequencePostRequest request) // used for saving sequence of properties at object level 
        {
            var response = new AbstractResponse();
            try
            {
                

                // Positions are 1-based. For PropertyIds [42, 7], property 42 gets Sequence 1 and
                // property 7 gets Sequence 2. An id that does not resolve is skipped but keeps its
                // place, so later ids keep their list position.
                for (int i = 1; i <= request.PropertyIds.Count; i++)
                {
                    var metaItemProperty = _metaItemPropertyRepository.GetById(request.PropertyIds[i - 1]);
                    if (metaItemProperty != null)
                    {
                        metaItemProperty.Sequence = i;
                        _metaItemPropertyRepository.Update(metaItemProperty);
                    }
                }

                response.StatusCode = "200";
                response.StatusMessage = Resources.Resources.Resource.SPColumnSeqenceSuccessMessage;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }

            return response;
        }

        public AbstractResponse Post(MetaItemPropertyCategorySequencePostRequest request)
        {
            AbstractResponse response = new AbstractResponse();

            try
            {
                // A meta item id of 0 or less stays 0 without a lookup. For a clone, the sequences
                // are stored under the source meta item.
                var metaItemId = request.MetaItemId > 0 ? VerifyAndGetMetaItemId(request.MetaItemId) : 0;
                var existingPropertyCategorySequences = new List<PropertyCategorySequence>();
                // Existing rows are loaded per item when ItemId > 0, and for the meta item
                // otherwise. With metaItemId 0 the list stays empty, so every category is inserted
                // as a new row.
                if (request.ItemId > 0 && metaItemId > 0)
                {
                    existingPropertyCategorySequences = _propertyCategorySequenceRepository.GetPropertyByMetaItemIdAndItemId(metaItemId, request.ItemId).ToList();
                }
                else if (metaItemId > 0)
                {
                    existingPropertyCategorySequences = _propertyCategorySequenceRepository.GetPropertyByMetaItemId(metaItemId).ToList();
                }

                // Positions here are 0-based, unlike the property sequence. CategoryIds [5, 0, 9]
                // give category 5 Sequence 0 and category 9 Sequence 2; the 0 entry is skipped but
                // keeps its slot.
                for (int i = 0; i < request.CategoryIds.Count; i++)
                {
                    var categoryId = request.CategoryIds[i];

                    if (categoryId > 0)
                    {
                        // Matching is by category id within the loaded rows. A match is updated in
                        // place; otherwise a new row is added with the request's ItemId.
                        var existingPropCategorySeq = existingPropertyCategorySequences.Where(obj => obj.CategoryId == categoryId).FirstOrDefault();
                        if (existingPropCategorySeq != null)
                        {

                            // MapMetaItemProperties ignores a stored Sequence of 0, so the first
                            // category in the list reads back as 0 either way.
                            existingPropCategorySeq.Sequence = i;
                            _propertyCategorySequenceRepository.Update(existingPropCategorySeq);
                        }
                        else
                        {
                            PropertyCategorySequence propertyCategorySequence = new PropertyCategorySequence {
                                MetaItemId = metaItemId,
                                ItemId = request.ItemId,
                                CategoryId = categoryId, 
                                Sequence = i  ,
                            };
                            _propertyCategorySequenceRepository.Add(propertyCategorySequence);
                        }
                    }



                }

                response.StatusCode = "200";
                response.StatusMessage = Resources.Resources.Resource.SPColumnCategorySeqenceSuccessMessage;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }
        #endregion

        #region private Methods

        #region Create Methods

        /// <summary>
        /// Writes the property row, then one link per non-empty text (name, short name, display
        /// name and description), then the default value link. The row goes first because every
        /// link is keyed by the Id its Add fills in. Post wraps this in a transaction, while
        /// CopyMetaItemPrperties does not.
        /// </summary>
        private void CreateMetaItemProperty(MetaItemPropertyPostRequest request, MetaItemProperty repoMetaItemProperty)
        {
            _metaItemPropertyRepository.Add(repoMetaItemProperty);
            AddMetaItemPropertyWord(request.Name, repoMetaItemProperty.Id, Common.Enums.WordPurpose.Name);
            AddMetaItemPropertyWord(request.ShortName, repoMetaItemProperty.Id, Common.Enums.WordPurpose.ShortName);
            AddMetaItemPropertyWord(request.DisplayName, repoMetaItemProperty.Id, Common.Enums.WordPurpose.DisplayName);
            AddMetaItemPropertyWord(request.Description, repoMetaItemProperty.Id, Common.Enums.WordPurpose.Description);
            // For object types, a default link is written even when there is no default, with an
            // empty ObjectItemId. For other types, an empty default writes nothing.
            AddMetaItemPropertyValueWord(request.DefaultObjectItemIds, request.DefaultWordValue, repoMetaItemProperty);
        }
        #endregion

        #region Repositories
        /// <summary>
        /// Initialize the repositories
        /// </summary>
        /// <returns></returns>
        private bool InitializeRepositories()
        {
            // Without a tenant context, nothing is created and false is returned.
            if (TenantDbContext == null)
            {
                return false;
            }

            _metaItemPropertyRepository = new MetaItemPropertyRepository(TenantDbContext);
            _metaItemPropertyWordRepository = new MetaItemPropertyWordRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _metaItemWordRepository = new MetaItemWordRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _metaItemEnterprisePerspectiveRepository = new MetaItemEnterprisePerspectiveRepository(TenantDbContext);
            _enterprisePerspectiveRepository = new EnterprisePerspectiveRepository(TenantDbContext);
            _itemPropertyRepository = new ItemPropertyRepository(TenantDbContext);
            _itemPropertyWordRepository = new ItemPropertyWordRepository(TenantDbContext);
            _itemWordRepository = new ItemWordRepository(TenantDbContext);
            _propertyCategorySequenceRepository = new PropertyCategorySequenceRepository(TenantDbContext);

            return true;
        }
        #endregion

        #region Validate Methods
        /// <summary>
        /// Validates the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        private bool ValidateRequest(MetaItemPropertyRequest request, MetaItemPropertyResponse response)
        {
            // Starts with "400" so each early return only needs a message. The code is reset to
            // null on success so the handler can set its own.
            response.StatusCode = "400";

            // Ids of 0 or below are rejected without a database call.
            if (request.Id <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            else if (!IsMetaItemPropertyExists(request.Id))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.MetaItemProperty);
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        private bool ValidateRequest(MetaItemPropertyListRequest request, MetaItemPropertiesResponse response)
        {
            // Same pattern as the single-property check, but the id is a meta item id. It is
            // checked before clone resolution, so the clone itself must exist.
            response.StatusCode = "400";

            if (request.Id <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            else if (!IsMetaItemExists(request.Id))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "MetaItem");
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates the create request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        private bool ValidateCreateRequest(MetaItemPropertyPostRequest request, MetaItemPropertyCRUDResponse response)
        {
            // Runs the shared rules with their defaults: the create form and property id 0. Unlike
            // the other validators, this path leaves StatusCode at "400" on success, and Post
            // overwrites it only once the new row has an id.
            return ValidatePostAndPutRequest(request, response);
        }

        /// <summary>
        /// Validates the post and put request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <param name="IsPostRequest">if set to <c>true</c> [is post request].</param>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <returns></returns>
        private bool ValidatePostAndPutRequest(MetaItemPropertyPostRequest request, MetaItemPropertyCRUDResponse response, bool IsPostRequest = true, int metaItemPropertyId = 0)
        {
            // StatusCode stays "400" on both outcomes here, and callers that need it cleared do so
            // themselves. On success the request is mutated: the default field that does not fit
            // the value type is emptied.
            response.StatusCode = "400";

            // Name and ValueType must be non-empty. ShortName, DisplayName and Description are
            // optional.
            if (request.MetaItemId <= 0 || string.IsNullOrEmpty(request.Name) || string.IsNullOrEmpty(request.ValueType))
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            else if (!IsMetaItemExists(request.MetaItemId))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "MetaItem");
                return false;
            }
            else if (!CheckForDuplicateName(request.MetaItemId, metaItemPropertyId, request.Name))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.SameName_ValidationMessage, SystemMetaItems.MetaItemProperty);
                return false;
            }

            // A numeric ValueType must be a defined member: a number passes only if some member
            // has that value. A non-numeric string skips this check and is parsed below, where
            // Enum.Parse is case-sensitive and throws on an unknown name. The caller then reports
            // "500" instead of "400".
            var intValueType = 0;
            var isParsed = int.TryParse(request.ValueType, out intValueType);
            if (isParsed)
            {
                if (!Enum.IsDefined(typeof(Common.Enums.MetaItemPropertyValueType), intValueType))
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "ValueType");
                    return false;
                }
            }

            var valueType = (Common.Enums.MetaItemPropertyValueType)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType), request.ValueType);
            // Object value types must name an existing value meta item, and every default item
            // with an Id above 0 must exist. Entries with Id 0 or less are not checked.
            if (GetObjectPropertyValueTypes().Contains((int)valueType))
            {
                if (!request.ValueMetaItemId.HasValue)
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.MandatoryFieldMessage, "Value MetaItem");
                    return false;
                }
                if (request.ValueMetaItemId.HasValue)
                {
                    if (!IsMetaItemExists(request.ValueMetaItemId.Value))
                    {
                        response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "Value MetaItem");
                        return false;
                    }
                }
                // Object types never keep a word default, whatever the client sent.
                request.DefaultWordValue = string.Empty;
                if (!string.IsNullOrEmpty(request.DefaultObjectItemIds))
                {
                    // Parses the DefaultObjectItemIds string into ObjectItemDto entries so each
                    // referenced item can be checked.
                    var objectItems = GetDeserializedObjectItems(request.DefaultObjectItemIds);
                    if (objectItems != null && objectItems.Count() > 0)
                    {
                        foreach (var objectItem in objectItems.Where(w => w.Id > 0))
                        {
                            if (!IsItemExists(objectItem.Id))
                            {
                                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.Item);
                                return false;
                            }
                        }
                    }
                }
            }
            else
            {
                // Non-object types drop any object default sent by the client.
                request.DefaultObjectItemIds = string.Empty;
            }

            return true;
        }

        /// <summary>
        /// Returns true when no other property of the meta item carries the name. The name is
        /// lower-cased before the lookup. metaItemPropertyId is 0 on create and the edited
        /// property's id on update.
        /// </summary>
        private bool CheckForDuplicateName(int metaItemId, int metaItemPropertyId, string name)
        {
            var property=_metaItemPropertyRepository.GetMetaItemPropertyByName(
                metaItemPropertyName: name.ToLower(),
                metaItemPropertyId: metaItemPropertyId,
                metaItemId: metaItemId
                );
            
            return property == null;
        }

        /// <summary>
        /// Validates the update request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        private bool ValidateUpdateRequest(MetaItemPropertyPutRequest request, MetaItemPropertyCRUDResponse response)
        {
            response.StatusCode = "400";

            if (request.Id <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            else if (!IsMetaItemPropertyExists(request.Id))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.MetaItemProperty);
                return false;
            }

            // Only the fields the shared rules look at are copied. Any clearing of
            // DefaultWordValue or DefaultObjectItemIds happens on this copy, so Put still sees
            // what the client sent. AddMetaItemPropertyValueWord later picks the relevant default
            // by value type anyway.
            var createRequest = new MetaItemPropertyPostRequest();
            createRequest.Name = request.Name;
            createRequest.Description = request.Description;
            createRequest.ValueMetaItemId = request.ValueMetaItemId;
            createRequest.ValueType = request.ValueType;
            createRequest.MetaItemId = request.MetaItemId;
            createRequest.IsMandatory = request.IsMandatory;
            createRequest.DefaultWordValue = request.DefaultWordValue;
            createRequest.DefaultObjectItemIds = request.DefaultObjectItemIds;

            // false and request.Id select the update form of the shared rules. The id is handed on
            // to the duplicate-name lookup.
            if (!ValidatePostAndPutRequest(createRequest, response, false, request.Id))
            {
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates the delete request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        private bool ValidateDeleteRequest(MetaItemPropertyDeleteRequest request, MetaItemPropertyCRUDResponse response)
        {
            // Same id and existence check as the read validator. It returns a null status on
            // success so Delete can go on to the in-use check.
            response.StatusCode = "400";

            if (request.Id <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            else if (!IsMetaItemPropertyExists(request.Id))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.MetaItemProperty);
                return false;
            }

            response.StatusCode = null;
            return true;
        }


        /// <summary>
        /// Vs the delete if not used in item.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        public bool ValidateDeleteIfNotUsedInItem(MetaItemPropertyDeleteRequest request,int MetaItemId,MetaItemPropertyCRUDResponse response)
        {
            // The count runs first, so the in-use scan happens only when at least one item
            // property is linked to this definition.
            int itemPropertyValuesCount = _itemPropertyRepository.GetPropertiesByMetaItemPropertyId(request.Id).Count();
            // MetaItemId comes from the stored row, not the request. Passing request.Id makes
            // AreMetaItemPropertiesInUse examine only this one property.
            if (itemPropertyValuesCount > 0 && AreMetaItemPropertiesInUse(MetaItemId,request.Id))
            {
                response.StatusCode = "400";
                response.StatusMessage = string.Format(Resources.Resources.Resource.MetaItemPropertyIsInUse, SystemMetaItems.MetaItemProperty);
                return false;
            }

            // The status code is cleared only on success. On refusal it is "400", and Delete
            // returns without touching the property.
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        private bool ValidateRequest(MetaItemPropertyByNameRequest request, MetaItemPropertyResponse response)
        {
            // Only the meta item id is validated; the name is not checked here.
            response.StatusCode = "400";

            if (request.Id <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            else if (!IsMetaItemExists(request.Id))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "MetaItem");
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Determines whether [is meta item exists] [the specified meta item id].
        /// </summary>
        /// <param name="metaItemId">The meta item id.</param>
        /// <returns></returns>
        private bool IsMetaItemExists(int metaItemId)
        {
            // Builds an Id-equals field predicate and asks the repository whether any row matches
            // it.
            var predicate = Predicates.Field<MetaItem>(p => p.Id, Operator.Eq, metaItemId);
            return _metaItemRepository.Exists(predicate);
        }

        /// <summary>
        /// Determines whether [is sense meta item] [the specified meta item id].
        /// </summary>
        /// <param name="metaItemId">The meta item id.</param>
        /// <returns></returns>
        private bool IsSenseMetaItem(int metaItemId)
        {
            // True when GetListOfSenseMetaitems returns at least one row for the meta item. The
            // list is materialized only to count it.
            bool response = false;
            var linkedCmsMetaItems = _enterprisePerspectiveRepository.GetListOfSenseMetaitems(metaItemId).ToList();
            if (linkedCmsMetaItems.Count() > 0)
            {
                response = true;
            }

            return response;
        }

        /// <summary>
        /// Determines whether [is meta item property exists] [the specified meta item property id].
        /// </summary>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <returns></returns>
        private bool IsMetaItemPropertyExists(int metaItemPropertyId)
        {
            // Same exact-id predicate check as IsMetaItemExists, applied to the property table.
            var predicate = Predicates.Field<MetaItemProperty>(p => p.Id, Operator.Eq, metaItemPropertyId);
            return _metaItemPropertyRepository.Exists(predicate);
        }
        #endregion

        #region Add Value
        /// <summary>
        /// Adds the meta item property value word.
        /// </summary>
        /// <param name="DefaultObjectItemIds">The default object item ids.</param>
        /// <param name="DefaultWordValue">The default word value.</param>
        /// <param name="repoMetaItemProperty">The repo meta item property.</param>
        private void AddMetaItemPropertyValueWord(string DefaultObjectItemIds, string DefaultWordValue, MetaItemProperty repoMetaItemProperty)
        {
            // The stored value type decides which default to keep: the object id list for object
            // types, the word otherwise. The other argument is ignored, so a default of the wrong
            // kind is dropped here even when validation worked on a copy.
            var valueType = (Common.Enums.MetaItemPropertyValueType)repoMetaItemProperty.ValueType;
            if (GetObjectPropertyValueTypes().Contains((int)valueType))
            {
                if (string.IsNullOrEmpty(DefaultObjectItemIds))
                {
                    DefaultObjectItemIds = string.Empty;
                }
                else
                {
                    // A list with no entry whose Id is above 0 counts as no default. A list
                    // holding only an entry with Id 0 is stored as an empty string.
                    var objectItems = GetDeserializedObjectItems(DefaultObjectItemIds);
                    if (!objectItems.Any(a => a.Id > 0))
                    {
                        DefaultObjectItemIds = string.Empty;
                    }
                }

                // For object types a link row is added even for an empty default.
                // AddItemPropertyValue and Put's post-processing step both skip an empty
                // ObjectItemId.
                AddMetaItemPropertyValueWord(DefaultObjectItemIds, repoMetaItemProperty.Id, Common.Enums.WordPurpose.PropertyDefaultValue, IsObjectValueType: true);
            
            }
            else
            {
                // Turning null into empty has no further effect, since AddMetaItemPropertyWord
                // writes nothing for empty text.
                if (string.IsNullOrEmpty(DefaultWordValue))
                {
                    DefaultWordValue = string.Empty;
                }
                
                AddMetaItemPropertyValueWord(DefaultWordValue, repoMetaItemProperty.Id, Common.Enums.WordPurpose.PropertyDefaultValue, IsObjectValueType: false);
            }
        }

        /// <summary>
        /// Adds the meta item property value word.
        /// </summary>
        /// <param name="wordValue">The word value.</param>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <param name="wordPurpose">The word purpose.</param>
        /// <param name="IsObjectValueType">if set to <c>true</c> [is object value type].</param>
        private void AddMetaItemPropertyValueWord(string wordValue, int metaItemPropertyId, Common.Enums.WordPurpose wordPurpose, bool IsObjectValueType)
        {
            // Object defaults are stored inline in ObjectItemId, with no Word row. Word defaults
            // go through AddMetaItemPropertyWord, which calls CreateUpdateWord for the text and
            // skips empty text.
            if (IsObjectValueType)
            {
                var repoMetaItemPropertyWord = new MetaItemPropertyWord
                {
                    MetaItemPropertyId = metaItemPropertyId,
                    WordId = null,
                    ObjectItemId = wordValue,
                    WordPurpose = (int)wordPurpose,
                    Status = GetWordStatusJson(Common.Enums.WordStatus.Created)
                };
                _metaItemPropertyWordRepository.Add(repoMetaItemPropertyWord);
            }
            else
            {
                AddMetaItemPropertyWord(wordValue, metaItemPropertyId, wordPurpose);
            }
        }

        /// <summary>
        /// Gets the property default value word.
        /// </summary>
        /// <param name="repoMetaItemProperty">The repo meta item property.</param>
        /// <returns></returns>
        private string GetPropertyDefaultValueWord(MetaItemProperty repoMetaItemProperty)
        {
            // Returns the live default as text: the raw id-list string for object types, or the
            // Word value for other types. It returns empty when there is no live link, the link
            // has no WordId, or the word is not found.
            var value = string.Empty;
            // Takes the first PropertyDefaultValue link whose status has no Deleted entry.
            // Replaced defaults are soft-deleted, so this skips them and finds the live one.
            var repoMetaItemPropertyValueWord = repoMetaItemProperty.Words.Where(ew => ew.MetaItemPropertyId == repoMetaItemProperty.Id && ew.WordPurpose.Equals((int)Common.Enums.WordPurpose.PropertyDefaultValue) && !GetDtoListObject<StatusDto>(ew.Status).Any(s => s.Status.Equals((int)Common.Enums.WordStatus.Deleted))).FirstOrDefault();
            if (repoMetaItemPropertyValueWord != null)
            {
                var valueType = (Common.Enums.MetaItemPropertyValueType)repoMetaItemProperty.ValueType;
                if (GetObjectPropertyValueTypes().Contains((int)valueType))
                {
                    value = repoMetaItemPropertyValueWord.ObjectItemId;
                }
                else
                {
                    if (repoMetaItemPropertyValueWord.WordId.HasValue)
                    {
                        var repoWord = _wordRepository.GetById(repoMetaItemPropertyValueWord.WordId.Value);
                        if (repoWord != null)
                        {
                            value = repoWord.Value;
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Updates the meta item property value word.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="repoMetaItemProperty">The repo meta item property.</param>
        /// <returns></returns>
        private string UpdateMetaItemPropertyValueWord(MetaItemPropertyPutRequest request, MetaItemProperty repoMetaItemProperty)
        {
            // Performs the same lookup as GetPropertyDefaultValueWord, then retires the link it
            // finds. The value is read before retiring, so the caller gets the previous default.
            var value = string.Empty;
            var repoMetaItemPropertyValueWord = repoMetaItemProperty.Words.Where(ew => ew.MetaItemPropertyId == repoMetaItemProperty.Id && ew.WordPurpose.Equals((int)Common.Enums.WordPurpose.PropertyDefaultValue) && !GetDtoListObject<StatusDto>(ew.Status).Any(s => s.Status.Equals((int)Common.Enums.WordStatus.Deleted))).FirstOrDefault();
            if (repoMetaItemPropertyValueWord != null)
            {
                var valueType = (Common.Enums.MetaItemPropertyValueType)repoMetaItemProperty.ValueType;
                if (GetObjectPropertyValueTypes().Contains((int)valueType))
                {
                    value = repoMetaItemPropertyValueWord.ObjectItemId;
                }
                else
                {
                    if (repoMetaItemPropertyValueWord.WordId.HasValue)
                    {
                        var repoWord = _wordRepository.GetById(repoMetaItemPropertyValueWord.WordId.Value);
                        if (repoWord != null)
                        {
                            value = repoWord.Value;
                        }
                    }
                }

                // Retiring appends Deleted to the link's status JSON and keeps the row.
                repoMetaItemPropertyValueWord.Status = AppendAndGetWordStatusJson(Common.Enums.WordStatus.Deleted, repoMetaItemPropertyValueWord.Status);
                _metaItemPropertyWordRepository.Update(repoMetaItemPropertyValueWord);
            }

            // The new default is written after the old link is retired. If at most one default
            // link was live before, at most one is live afterwards.
            AddMetaItemPropertyValueWord(request.DefaultObjectItemIds, request.DefaultWordValue, repoMetaItemProperty);

            return value;
        }
        #endregion

        #region Sequence Methods
        /// <summary>
        /// Gets the meta item property next sequence.
        /// </summary>
        /// <param name="metaItemId">The meta item id.</param>
        /// <returns></returns>
        private int GetMetaItemPropertyNextSequence(int metaItemId, int? categoryId)
        {
            // Numbering is per meta item and category, with a null category forming its own group.
            // It loads the properties through GetAll and filters them in memory.
            var repoMetaItemProperty = _metaItemPropertyRepository.GetAll().Where(w => w.MetaItemId.Equals(metaItemId) && w.CategoryId==categoryId).ToList();
            // Casting to int? makes Max return null on an empty group instead of throwing, so the
            // first property of a group gets 0 + 1 = 1. Sequences 1, 2 and 5 give 6.
            return repoMetaItemProperty.Max(i => (int?)i.Sequence).GetValueOrDefault() + 1;
        }
        #endregion

        #region Meta Item Property value word
        /// <summary>
        /// Adds the meta item property word.
        /// </summary>
        /// <param name="wordValue">The word value.</param>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <param name="wordPurpose">The word purpose.</param>
        private void AddMetaItemPropertyWord(string wordValue, int metaItemPropertyId, Common.Enums.WordPurpose wordPurpose)
        {
            // Empty or null text writes nothing, which is how optional fields such as ShortName
            // stay absent.
            if (!string.IsNullOrEmpty(wordValue))
            {
                // CreateUpdateWord returns the word id stored in WordId, tagged with the
                // MetaItemProperty semantic kind. The link then records which purpose the word
                // serves.
                var word = CreateUpdateWord(wordValue, (int)Common.Enums.SemanticWord.MetaItemProperty, _wordRepository);
                var repoMetaItemPropertyWord = new MetaItemPropertyWord
                {
                    MetaItemPropertyId = metaItemPropertyId,
                    WordId = word,
                    ObjectItemId = null,
                    WordPurpose = (int)wordPurpose,
                    Status = GetWordStatusJson(Common.Enums.WordStatus.Created)
                };
                _metaItemPropertyWordRepository.Add(repoMetaItemPropertyWord);
            }
        }

        /// <summary>
        /// Gets the meta item property word value.
        /// </summary>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <param name="wordPurpose">The word purpose.</param>
        /// <returns></returns>
        public string GetMetaItemPropertyWordValue(int metaItemPropertyId, Common.Enums.WordPurpose wordPurpose)
        {
            // Resolves the first link of this purpose on the freshly loaded property to its Word
            // text, or returns empty when there is none. Unlike GetPropertyDefaultValueWord, no
            // status filter is applied.
            var value = string.Empty;
            var metaItemWord = GetMetaItemPropertyWord(metaItemPropertyId, wordPurpose);
            if (metaItemWord != null)
            {
                value = _wordRepository.GetById(metaItemWord.WordId.Value).Value;
            }
            return value;
        }

        /// <summary>
        /// Deletes the and add meta item property word.
        /// </summary>
        /// <param name="wordValue">The word value.</param>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <param name="wordPurpose">The word purpose.</param>
        /// <param name="metaItemPropertyWord">The meta item property word.</param>
        private void DeleteAndAddMetaItemPropertyWord(string wordValue, int metaItemPropertyId, Common.Enums.WordPurpose wordPurpose, 
            MetaItemPropertyWord metaItemPropertyWord)
        {
            // Retires the old link, if any, and then adds a link for the new text. Empty new text
            // adds nothing, which is how a field is cleared.
            if (metaItemPropertyWord != null)
            {
                metaItemPropertyWord.Status = AppendAndGetWordStatusJson(Common.Enums.WordStatus.Deleted, metaItemPropertyWord.Status);
                _metaItemPropertyWordRepository.Update(metaItemPropertyWord);
            }
            AddMetaItemPropertyWord(wordValue, metaItemPropertyId, wordPurpose);
        }
        #endregion

        #region Meta Item Property Types
        /// <summary>
        /// Prepares the property value type list.
        /// </summary>
        /// <returns></returns>
        private static MetaItemPropertyTypesResponse PreparePropertyValueTypeList(string Culture)
        {
            // Static because it uses no instance state. Builds a fixed list of (label, enum name)
            // pairs for five hard-coded cultures and sorts it by label. Any other culture,
            // including null, returns a response with no types.
            MetaItemPropertyTypesResponse response = new MetaItemPropertyTypesResponse();
            IList<MetaItemPropertyTypeDto> viewMetaItemPropertyTypes = new List<MetaItemPropertyTypeDto>();
            // Matching is exact and case-sensitive, so "en-us" or "en" falls through to default.
            switch (Culture)
            {
                case "en-US":
                    // DataValue is the enum member name, which is what Post and Put later pass to
                    // Enum.Parse as ValueType.
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "FreeValue", DataValue = Common.Enums.MetaItemPropertyValueType.FreeValue.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "FreeValueMultiLine", DataValue = Common.Enums.MetaItemPropertyValueType.FreeValueMultiLine.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Date", DataValue = Common.Enums.MetaItemPropertyValueType.Date.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Hyperlink", DataValue = Common.Enums.MetaItemPropertyValueType.Hyperlink.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "URL", DataValue = Common.Enums.MetaItemPropertyValueType.URL.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "MultiLineEditor", DataValue = Common.Enums.MetaItemPropertyValueType.MultiLineEditor.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Boolean", DataValue = Common.Enums.MetaItemPropertyValueType.Boolean.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Number", DataValue = Common.Enums.MetaItemPropertyValueType.Number.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Currency", DataValue = Common.Enums.MetaItemPropertyValueType.Currency.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Time", DataValue = Common.Enums.MetaItemPropertyValueType.Time.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Object", DataValue = Common.Enums.MetaItemPropertyValueType.Object.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "ObjectMultiSelect", DataValue = Common.Enums.MetaItemPropertyValueType.ObjectMultiSelect.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Password", DataValue = Common.Enums.MetaItemPropertyValueType.Password.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "DocumentTemplateUrl", DataValue = Common.Enums.MetaItemPropertyValueType.DocumentTemplateUrl.ToString() });
                    // Several labels differ from the member names ("Person or Group" maps to User,
                    // for example), while DataValue keeps the name the server parses.
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Person or Group", DataValue = Common.Enums.MetaItemPropertyValueType.User.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Person or Group MultiSelect", DataValue = Common.Enums.MetaItemPropertyValueType.UserMulti.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Task Outcome", DataValue = Common.Enums.MetaItemPropertyValueType.OutcomeChoice.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Hyperlink or Picture", DataValue = Common.Enums.MetaItemPropertyValueType.Image.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Calculated", DataValue = Common.Enums.MetaItemPropertyValueType.Calculated.ToString() });
					viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "SharePoint Column", DataValue = Common.Enums.MetaItemPropertyValueType.SharePointColumn.ToString() });
                    // OrderBy on strings uses the current culture's comparison, so the display
                    // order follows the label text, not the enum order.
                    response.MetaItemPropertyTypes = viewMetaItemPropertyTypes.OrderBy(obj => obj.DataKey).ToList();
                    break;
                case "nl-NL":
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Vrije waarde", DataValue = Common.Enums.MetaItemPropertyValueType.FreeValue.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Meerregelige vrije waarde", DataValue = Common.Enums.MetaItemPropertyValueType.FreeValueMultiLine.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Datum", DataValue = Common.Enums.MetaItemPropertyValueType.Date.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Hyperlink", DataValue = Common.Enums.MetaItemPropertyValueType.Hyperlink.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "URL", DataValue = Common.Enums.MetaItemPropertyValueType.URL.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Meerregelige vrije waarde (met editor)", DataValue = Common.Enums.MetaItemPropertyValueType.MultiLineEditor.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Boolean", DataValue = Common.Enums.MetaItemPropertyValueType.Boolean.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Aantal", DataValue = Common.Enums.MetaItemPropertyValueType.Number.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Valuta", DataValue = Common.Enums.MetaItemPropertyValueType.Currency.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Tijd", DataValue = Common.Enums.MetaItemPropertyValueType.Time.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Objecten", DataValue = Common.Enums.MetaItemPropertyValueType.Object.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Meervoudige Objecten", DataValue = Common.Enums.MetaItemPropertyValueType.ObjectMultiSelect.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Wachtwoord", DataValue = Common.Enums.MetaItemPropertyValueType.Password.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Document sjabloon url", DataValue = Common.Enums.MetaItemPropertyValueType.DocumentTemplateUrl.ToString() });
                    // Email appears in the nl-NL, de-DE, es-ES and fr-FR lists but not in en-US.
                    // Each culture's list is written out by hand.
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "E-mailadres", DataValue = Common.Enums.MetaItemPropertyValueType.Email.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Persoon of groep", DataValue = Common.Enums.MetaItemPropertyValueType.User.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Meervoudige Persoon of groep", DataValue = Common.Enums.MetaItemPropertyValueType.UserMulti.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Beheerde metagegevens", DataValue = Common.Enums.MetaItemPropertyValueType.OutcomeChoice.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Hyperlink of afbeelding", DataValue = Common.Enums.MetaItemPropertyValueType.Image.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Berekend", DataValue = Common.Enums.MetaItemPropertyValueType.Calculated.ToString() });
					viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "SharePointkolom", DataValue = Common.Enums.MetaItemPropertyValueType.SharePointColumn.ToString() });
                    response.MetaItemPropertyTypes = viewMetaItemPropertyTypes.OrderBy(obj => obj.DataKey).ToList();
                    break;
                case "de-DE":
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "FreeValue", DataValue = Common.Enums.MetaItemPropertyValueType.FreeValue.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "FreeValueMultiLine", DataValue = Common.Enums.MetaItemPropertyValueType.FreeValueMultiLine.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Datum", DataValue = Common.Enums.MetaItemPropertyValueType.Date.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Hyperlink", DataValue = Common.Enums.MetaItemPropertyValueType.Hyperlink.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "URL", DataValue = Common.Enums.MetaItemPropertyValueType.URL.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "MultiLineEditor", DataValue = Common.Enums.MetaItemPropertyValueType.MultiLineEditor.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Boolean", DataValue = Common.Enums.MetaItemPropertyValueType.Boolean.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Nummer", DataValue = Common.Enums.MetaItemPropertyValueType.Number.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Währung", DataValue = Common.Enums.MetaItemPropertyValueType.Currency.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Zeit", DataValue = Common.Enums.MetaItemPropertyValueType.Time.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Objekt", DataValue = Common.Enums.MetaItemPropertyValueType.Object.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "ObjectMultiSelect", DataValue = Common.Enums.MetaItemPropertyValueType.ObjectMultiSelect.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Passwort", DataValue = Common.Enums.MetaItemPropertyValueType.Password.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "DocumentTemplateUrl", DataValue = Common.Enums.MetaItemPropertyValueType.DocumentTemplateUrl.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Emailaddress", DataValue = Common.Enums.MetaItemPropertyValueType.Email.ToString() }); 
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Person or Group", DataValue = Common.Enums.MetaItemPropertyValueType.User.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Person or Group MultiSelect", DataValue = Common.Enums.MetaItemPropertyValueType.UserMulti.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Task Outcome", DataValue = Common.Enums.MetaItemPropertyValueType.OutcomeChoice.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Hyperlink or Picture", DataValue = Common.Enums.MetaItemPropertyValueType.Image.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Calculated", DataValue = Common.Enums.MetaItemPropertyValueType.Calculated.ToString() });
					viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "SharePoint Column", DataValue = Common.Enums.MetaItemPropertyValueType.SharePointColumn.ToString() });
                    response.MetaItemPropertyTypes = viewMetaItemPropertyTypes.OrderBy(obj => obj.DataKey).ToList();
                    break;
                case "es-ES":
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "FreeValue", DataValue = Common.Enums.MetaItemPropertyValueType.FreeValue.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "FreeValueMultiLine", DataValue = Common.Enums.MetaItemPropertyValueType.FreeValueMultiLine.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Fecha", DataValue = Common.Enums.MetaItemPropertyValueType.Date.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Hiperenlace", DataValue = Common.Enums.MetaItemPropertyValueType.Hyperlink.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "URL", DataValue = Common.Enums.MetaItemPropertyValueType.URL.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "MultiLineEditor", DataValue = Common.Enums.MetaItemPropertyValueType.MultiLineEditor.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Boole", DataValue = Common.Enums.MetaItemPropertyValueType.Boolean.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Número", DataValue = Common.Enums.MetaItemPropertyValueType.Number.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Moneda", DataValue = Common.Enums.MetaItemPropertyValueType.Currency.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Hora", DataValue = Common.Enums.MetaItemPropertyValueType.Time.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Objeto", DataValue = Common.Enums.MetaItemPropertyValueType.Object.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "ObjectMultiSelect", DataValue = Common.Enums.MetaItemPropertyValueType.ObjectMultiSelect.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Contraseña", DataValue = Common.Enums.MetaItemPropertyValueType.Password.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "DocumentTemplateUrl", DataValue = Common.Enums.MetaItemPropertyValueType.DocumentTemplateUrl.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Emailaddress", DataValue = Common.Enums.MetaItemPropertyValueType.Email.ToString() }); 
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Person or Group", DataValue = Common.Enums.MetaItemPropertyValueType.User.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Person or Group MultiSelect", DataValue = Common.Enums.MetaItemPropertyValueType.UserMulti.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Task Outcome", DataValue = Common.Enums.MetaItemPropertyValueType.OutcomeChoice.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Hyperlink or Picture", DataValue = Common.Enums.MetaItemPropertyValueType.Image.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Calculated", DataValue = Common.Enums.MetaItemPropertyValueType.Calculated.ToString() });
					viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "SharePoint Column", DataValue = Common.Enums.MetaItemPropertyValueType.SharePointColumn.ToString() });
                    response.MetaItemPropertyTypes = viewMetaItemPropertyTypes.OrderBy(obj => obj.DataKey).ToList();
                    break;
                case "fr-FR":
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "FreeValue", DataValue = Common.Enums.MetaItemPropertyValueType.FreeValue.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "FreeValueMultiLine", DataValue = Common.Enums.MetaItemPropertyValueType.FreeValueMultiLine.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Date", DataValue = Common.Enums.MetaItemPropertyValueType.Date.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Hyperlink", DataValue = Common.Enums.MetaItemPropertyValueType.Hyperlink.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "URL", DataValue = Common.Enums.MetaItemPropertyValueType.URL.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "MultiLineEditor", DataValue = Common.Enums.MetaItemPropertyValueType.MultiLineEditor.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Boolean", DataValue = Common.Enums.MetaItemPropertyValueType.Boolean.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Nombre", DataValue = Common.Enums.MetaItemPropertyValueType.Number.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Devise", DataValue = Common.Enums.MetaItemPropertyValueType.Currency.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Temps", DataValue = Common.Enums.MetaItemPropertyValueType.Time.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Objet", DataValue = Common.Enums.MetaItemPropertyValueType.Object.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "ObjectMultiSelect", DataValue = Common.Enums.MetaItemPropertyValueType.ObjectMultiSelect.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Mot de passe", DataValue = Common.Enums.MetaItemPropertyValueType.Password.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "DocumentTemplateUrl", DataValue = Common.Enums.MetaItemPropertyValueType.DocumentTemplateUrl.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Emailaddress", DataValue = Common.Enums.MetaItemPropertyValueType.Email.ToString() }); 
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Person or Group", DataValue = Common.Enums.MetaItemPropertyValueType.User.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Person or Group MultiSelect", DataValue = Common.Enums.MetaItemPropertyValueType.UserMulti.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Task Outcome", DataValue = Common.Enums.MetaItemPropertyValueType.OutcomeChoice.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Hyperlink or Picture", DataValue = Common.Enums.MetaItemPropertyValueType.Image.ToString() });
                    viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "Calculated", DataValue = Common.Enums.MetaItemPropertyValueType.Calculated.ToString() });
					viewMetaItemPropertyTypes.Add(new MetaItemPropertyTypeDto() { DataKey = "SharePoint Column", DataValue = Common.Enums.MetaItemPropertyValueType.SharePointColumn.ToString() });
                    response.MetaItemPropertyTypes = viewMetaItemPropertyTypes.OrderBy(obj => obj.DataKey).ToList();
                    break;
                default:
                    break;
            }
            return response;
        }
        #endregion

        #region Mapping
        /// <summary>
        /// Gets the meta item properties.
        /// </summary>
        /// <param name="metaItemId">The meta item id.</param>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <returns></returns>
        public IList<MetaItemProperty> GetMetaItemProperties(int metaItemId, int metaItemPropertyId = 0, List<int> metaItemIds = null)
        {
            // Works in three modes. A property id returns that one property, with metaItemId
            // passed along. Otherwise a non-empty metaItemIds list returns the properties of all
            // those meta items, and otherwise a positive metaItemId returns its own. With all ids
            // 0 and no list, the result is empty.
            IList<MetaItemProperty> repoMetaItemProperties = new List<MetaItemProperty>();

            if (metaItemPropertyId.Equals(0))
            {
                // metaItemId is ignored whenever a list is supplied, so an empty non-null list
                // returns nothing even if metaItemId is set.
                if (metaItemIds == null && metaItemId > 0)
                {
                    metaItemIds = new List<int>();
                    metaItemIds.Add(metaItemId);
                    repoMetaItemProperties = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItem(metaItemIds).ToList();
                }
                else if(metaItemIds !=null && metaItemIds.Count > 0)
                {
                    repoMetaItemProperties = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItem(metaItemIds).ToList();
                }

            }
            else
            {
                // The single-property branch adds whatever GetMetaItemProperty returns, so callers
                // check the element for null, as the in-use Get does.
                repoMetaItemProperties.Add(_metaItemPropertyRepository.GetMetaItemProperty(metaItemPropertyId, metaItemId));
            }

            return repoMetaItemProperties;
        }

        /// <summary>
        /// Gets the meta item property ids.
        /// </summary>
        /// <param name="metaItemId">The meta item id.</param>
        public List<int> GetMetaItemPropertyIds(int metaItemId, IList<int> checkMetaItemPropertyIds)
        {
            // Returns the ids of the meta item's properties, narrowed to checkMetaItemPropertyIds
            // when that list is non-empty. Properties {3, 4, 5} with the filter [4, 9] give [4],
            // because 9 is not a property of this meta item.
            List<int> metaItemPropertyIds = new List<int>();

            if (checkMetaItemPropertyIds == null || checkMetaItemPropertyIds.Count == 0)
            {
                var properties = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItem(new List<int>() { metaItemId });
                metaItemPropertyIds = properties.Select(s => s.Id).ToList();
            }
            else
            {
                var properties = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItem(new List<int>() { metaItemId }).Where(w => checkMetaItemPropertyIds.Contains(w.Id));
                metaItemPropertyIds = properties.Select(s => s.Id).ToList();
            }

            return metaItemPropertyIds;
        }

        /// <summary>
        /// Maps the meta item properties.
        /// </summary>
        /// <param name="repoMetaItemProperties">The repo meta item properties.</param>
        /// <returns></returns>
        public IList<MetaItemPropertyDto> MapMetaItemProperties(IList<MetaItemProperty> repoMetaItemProperties, bool IgnoreIsInUseCheck = false, bool IncludeCategoryName = false, int metaItemId = 0)
        {
            // Maps a batch with one GetWordList call for all the properties, so words are fetched
            // in bulk instead of per property. If anything throws, it logs and returns null.
            IList<MetaItemPropertyDto> viewMetaItemProperties = new List<MetaItemPropertyDto>();
            try
            {
                var propertyObjectItems = new List<Item>();
                var viewWordList = GetWordList(repoMetaItemProperties, out propertyObjectItems);

                var propertyCategorySequences = new List<PropertyCategorySequence>();
                // Category sequences are loaded only when a meta item id is given. Otherwise every
                // property starts at 0 and takes the name-based fallback below.
                if (metaItemId > 0)
                {
                    propertyCategorySequences = _propertyCategorySequenceRepository.GetPropertyByMetaItemId(metaItemId).ToList();
                }

                foreach (MetaItemProperty repoMetaItemProperty in repoMetaItemProperties)
                {
                    var viewMetaItemProperty = MapMetaItemProperty(repoMetaItemProperty, viewWordList, propertyObjectItems, IncludeCategoryName) as MetaItemPropertyDto;

                    // The in-use scan reads item properties and their words for each property, so
                    // callers can skip it with IgnoreIsInUseCheck.
                    if (!IgnoreIsInUseCheck)
                    {
                        viewMetaItemProperty.IsPropertyInUse = IsPropertyInUse(
                            metaItemProperty: viewMetaItemProperty,
                            metaItemId: repoMetaItemProperty.MetaItemId,
                            valueType: viewMetaItemProperty.ValueType);
                    }
                    viewMetaItemProperty.CategorySequence = 0;
                    // A property's category sequence comes from the first stored row for its
                    // category. A missing row or a Sequence of 0 leaves it at 0.
                    var propertyCategorySequence = propertyCategorySequences.Where(obj => obj.CategoryId == repoMetaItemProperty.CategoryId).FirstOrDefault();
                    if (propertyCategorySequence != null && propertyCategorySequence.Sequence > 0)
                    {
                        viewMetaItemProperty.CategorySequence = propertyCategorySequence.Sequence;
                    }




                    viewMetaItemProperties.Add(viewMetaItemProperty);
                }

                // When no sequences are stored, categories are ranked by sorted name. Names "",
                // "Cost" and "Info" give 0, 1 and 2, with uncategorized properties (empty name)
                // first. Without IncludeCategoryName every name is empty, so all get 0.
                if (propertyCategorySequences.Count == 0)
                {
                    var cateogoryNames = viewMetaItemProperties.Select(i => i.CategoryName).Distinct().ToList();
                    cateogoryNames.Sort();
                    foreach (var prop in viewMetaItemProperties)
                    {
                        prop.CategorySequence = cateogoryNames.IndexOf(prop.CategoryName);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }

            return viewMetaItemProperties;
        }

        /// <summary>
        /// Maps the meta item property.
        /// </summary>
        /// <param name="repoMetaitemPoperty">The repo metaitem poperty.</param>
        /// <param name="viewWordList">The view word list.</param>
        /// <param name="propertyObjectItems">The property object items.</param>
        /// <returns></returns>
        private object MapMetaItemProperty(MetaItemProperty repoMetaitemPoperty, List<Word> viewWordList, List<Item> propertyObjectItems, bool IncludeCategoryName = false)
        {
            try
            {
                if (repoMetaitemPoperty == null)
                {
                    return new MetaItemProperty();
                }
                // Each text is resolved through the preloaded viewWordList. If a link's word is
                // missing from that list, FirstOrDefault gives null, .Value throws, and the catch
                // below returns null.
                MetaItemPropertyWord metaItemPropertyWordName = repoMetaitemPoperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)Common.Enums.WordPurpose.Name);
                string metaItemPropertyName = metaItemPropertyWordName != null ? viewWordList.FirstOrDefault(obj => obj.Id == metaItemPropertyWordName.WordId).Value : string.Empty;
                // ExportId is taken from the Name word's Word row.
                int metaItemPropertyNameExportId = metaItemPropertyWordName != null ? viewWordList.FirstOrDefault(obj => obj.Id == metaItemPropertyWordName.WordId).ExportId : 0;
                MetaItemPropertyWord metaItemPropertyWordShortName = repoMetaitemPoperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)Common.Enums.WordPurpose.ShortName);
                string metaItemPropertyShortName = metaItemPropertyWordShortName != null ? viewWordList.FirstOrDefault(obj => obj.Id == metaItemPropertyWordShortName.WordId).Value : string.Empty;
                MetaItemPropertyWord metaItemPropertyWordDescription = repoMetaitemPoperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)Common.Enums.WordPurpose.Description);
                string metaItemPropertyDescription = metaItemPropertyWordDescription != null ? viewWordList.FirstOrDefault(obj => obj.Id == metaItemPropertyWordDescription.WordId).Value : string.Empty;
                MetaItemPropertyWord metaItemPropertyWordDisplayName = repoMetaitemPoperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)Common.Enums.WordPurpose.DisplayName);
                string metaItemPropertyDisplayName = metaItemPropertyWordDisplayName != null ? viewWordList.FirstOrDefault(obj => obj.Id == metaItemPropertyWordDisplayName.WordId).Value : string.Empty;
                string defaultValueWord = string.Empty;
                IList<ObjectItemDto> defautltObjectItems = new List<ObjectItemDto>();
                // Unlike GetPropertyDefaultValueWord, this picks the first PropertyDefaultValue
                // link without checking its status.
                MetaItemPropertyWord defaultValueOptionWord = repoMetaitemPoperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)Common.Enums.WordPurpose.PropertyDefaultValue);
                string objectItemIds = string.Empty;
                if (defaultValueOptionWord != null)
                {
                    // Object defaults come back in two forms: the raw id string in
                    // DefaultObjectItemIds, and parsed ObjectItemDto entries named from the
                    // preloaded items and words.
                    if (GetObjectPropertyValueTypes().Contains(repoMetaitemPoperty.ValueType))
                    {
                        defautltObjectItems = GetDeserializedObjectItems(defaultValueOptionWord.ObjectItemId);
                        objectItemIds = defaultValueOptionWord.ObjectItemId;
                        foreach (var item in defautltObjectItems)
                        {
                            {
                                var currentItem = propertyObjectItems.FirstOrDefault(obj=>obj.Id == item.Id);
                                // An item's name is its last Name-purpose ItemWord resolved
                                // through viewWordList. Items that were not loaded, or that have
                                // no words, get an empty name.
                                item.Name = (currentItem != null && currentItem.Words != null && currentItem.Words.Count() > 0) ? viewWordList.FirstOrDefault(obj => obj.Id == currentItem.Words.LastOrDefault(e=>e.WordPurpose==(int)Common.Enums.WordPurpose.Name).WordId).Value : string.Empty;
                            }
                        }
                    }
                    else 
                    { 
                        if (defaultValueOptionWord.WordId.HasValue)
                        {
                            // Word defaults are read with a separate GetById call, outside the
                            // batched word list.
                            defaultValueWord = _wordRepository.GetById(defaultValueOptionWord.WordId.Value).Value;
                        }
                    }
                }

                // Looks up the enterprise and perspective for the value meta item. Both dto fields
                // are null when the lookup returns nothing.
                var metaItemEnterprisePerspective = _metaItemPropertyRepository.GetEnterpriseAndPerspectiveOfMetaItem(repoMetaitemPoperty.ValueMetaItemId);

                var categoryName = string.Empty;
                // The category name is the last Name word of the category item. It costs one
                // lookup per property and runs only when the caller asks for it.
                if (repoMetaitemPoperty.CategoryId.HasValue && IncludeCategoryName)
                {
                    var repoItemWord = _itemWordRepository.GetWordByItemAndPurpose(repoMetaitemPoperty.CategoryId.Value, (int)Common.Enums.WordPurpose.Name).LastOrDefault();
                    if(repoItemWord !=null)
                    {
                        categoryName=_wordRepository.GetById(repoItemWord.WordId).Value;
                    }
                }

                // A missing value meta item is reported as 0. ValueType becomes the enum member
                // name, which Enum.GetName returns as null for a number with no member.
                // CategorySequence is left at 0 for MapMetaItemProperties to fill in.
                var viewMetaItemProperty = new MetaItemPropertyDto
                {
                    Id = repoMetaitemPoperty.Id,
                    Name = metaItemPropertyName,
                    ShortName = metaItemPropertyShortName,
                    Description = metaItemPropertyDescription,
                    DisplayName = metaItemPropertyDisplayName,
                    IsMandatory = repoMetaitemPoperty.IsMandatory,
                    MetaItemId = repoMetaitemPoperty.MetaItemId,
                    Sequence = repoMetaitemPoperty.Sequence,
                    CategorySequence = 0,
                    ValueMetaItemId = (!repoMetaitemPoperty.ValueMetaItemId.HasValue) ? 0 : repoMetaitemPoperty.ValueMetaItemId,
                    ValueMetaItemPerspectiveId = metaItemEnterprisePerspective?.PerspectiveId,
                    ValueMetaItemEnterpriseId = metaItemEnterprisePerspective?.HostEnterpriseId,
                    ValueType = Enum.GetName(typeof(Common.Enums.MetaItemPropertyValueType), repoMetaitemPoperty.ValueType),
                    DefaultWordValue = defaultValueWord,
                    Status = GetDtoListObject<StatusDto>(repoMetaitemPoperty.Status),
                    DefaultObjectItems = defautltObjectItems,
                    DefaultObjectItemIds = objectItemIds,
                    CategoryId = repoMetaitemPoperty.CategoryId,
                    CategoryMetaItemId = repoMetaitemPoperty.CategoryMetaItemId,
                    CategoryName= categoryName,
                    ExportId = metaItemPropertyNameExportId,
                };
                return viewMetaItemProperty;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the word list.
        /// </summary>
        /// <param name="repoMetaItemProperties">The repo meta item properties.</param>
        /// <param name="propertyObjectItems">The property object items.</param>
        /// <returns></returns>
        private List<Word> GetWordList(IList<MetaItemProperty> repoMetaItemProperties, out List<Item> propertyObjectItems)
        {
            // Collects every word id the properties refer to. It then loads the items named by
            // object defaults and adds their word ids too, and fetches all the words in chunks.
            // The items go back through the out parameter and the words as the return value;
            // MapMetaItemProperty needs both.
            propertyObjectItems = new List<Item>();
            List<int> wordIds = new List<int>();
            List<int> targetIds = new List<int>();
            List<Word> viewWordList = new List<Word>();
            List<int> objectIds = new List<int>();

            foreach (MetaItemProperty repoMetaitemPropertyIndex in repoMetaItemProperties)
            {
                #region Word Fetch
                foreach (MetaItemPropertyWord repoMetaitemPoperttWord in repoMetaitemPropertyIndex.Words)
                {
                    // Links without a word (object defaults) or with WordId 0 are skipped.
                    if (repoMetaitemPoperttWord.WordId != null && repoMetaitemPoperttWord.WordId > 0)
                    {
                        wordIds.Add(repoMetaitemPoperttWord.WordId.Value);
                    }

                    foreach (MetaItemPropertyWord objectDefaultValue in repoMetaitemPropertyIndex.Words.Where(obj => !string.IsNullOrEmpty(obj.ObjectItemId)))
                    {
                        objectIds.AddRange(GetDeserializedObjectItems(objectDefaultValue.ObjectItemId).Select(obj => obj.Id));
                    }
                }
                #endregion
            }

            if (objectIds.Count > 0)
            {
                propertyObjectItems = _itemRepository.GetAllItemsByItemIds(objectIds, false).ToList();
                // The default items' word ids join the same list, so their names resolve from
                // viewWordList later.
                foreach (var item in propertyObjectItems)
                {
                    foreach (var wordEntity in item.Words)
                    {
                        wordIds.Add(wordEntity.WordId);
                    }
                }
            }

            // Ids are sent in chunks so no single GetAllWords call gets more than 999 of them.
            // 2,100 ids take three calls with 999, 999 and 102 ids.
            int takeCount = 999;
            for (int skipItem = 0; skipItem < wordIds.Count; skipItem += takeCount)
            {
                
                    targetIds = wordIds.Skip(skipItem)
                                     .Take(takeCount)
                                     .ToList();
                    List<Word> wordsInfo = _wordRepository.GetAllWords(targetIds).ToList();
                    viewWordList.AddRange(wordsInfo);
           
            }

            return viewWordList;
        }

        


        /// <summary>
        /// Gets the item word.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="wordPurpose">The word purpose.</param>
        /// <returns></returns>
        public ItemWord GetItemWord(int itemId, Common.Enums.WordPurpose wordPurpose)
        {
            // Wraps the batch repository call for a single item id and returns the first match, or
            // null.
            return _itemWordRepository.GetItemWordWithWordByItemAndPurpose(new List<int>() { itemId }, (int)wordPurpose).FirstOrDefault();
        }

        /// <summary>
        /// Gets the meta item property word.
        /// </summary>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <param name="wordPurpose">The word purpose.</param>
        /// <returns></returns>
        private MetaItemPropertyWord GetMetaItemPropertyWord(int metaItemPropertyId, Common.Enums.WordPurpose wordPurpose)
        {
            // Reloads the property with its links on each call and returns the first link of this
            // purpose, whatever its status, or null.
            return _metaItemPropertyRepository.GetMetaItemProperty(metaItemPropertyId, 0).Words.Where(obj => obj.MetaItemPropertyId.Equals(metaItemPropertyId) && obj.WordPurpose.Equals((int)wordPurpose)).FirstOrDefault();

        }

        /// <summary>
        /// Prepares the meta item property entity.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private MetaItemProperty PrepareMetaItemPropertyEntity(MetaItemPropertyPostRequest request)
        {
            //will set the data type to "FreeValue" for SENSE metaitem automatically when adding properties 
            if (IsSenseMetaItem(request.MetaItemId))
            {
                // The enum member name is written back into the request, so later Enum.Parse calls
                // see FreeValue.
                request.ValueType = Common.Enums.MetaItemPropertyValueType.FreeValue.ToString();
            }

            // When request.MetaItemId is a clone, the row is stored under the meta item it was
            // cloned from.
            var metaItemId = VerifyAndGetMetaItemId(request.MetaItemId);

            // CategoryId 0 is treated as no category and stored as null.
            int? CategoryId = request.CategoryId;
            if (request.CategoryId.HasValue)
            {
                if (request.CategoryId.Value == 0)
                {
                    CategoryId = null;
                }
            }

            // Status starts from GetEntityStatusJson(Created), and soft deletes later append to
            // this same field. Enum.Parse throws here on an unknown ValueType name.
            var repoMetaItemProperty = new MetaItemProperty
            {
                Sequence = GetMetaItemPropertyNextSequence(request.MetaItemId, CategoryId),
                IsMandatory = request.IsMandatory,
                MetaItemId = metaItemId,
                ValueMetaItemId = request.ValueMetaItemId,
                ValueType = (int)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType), request.ValueType),
                Status = GetEntityStatusJson(Common.Enums.EntityStatus.Created),
                CategoryId = CategoryId
            };

            return repoMetaItemProperty;
        }

        /// <summary>
        /// Verifies the and get meta item id.
        /// </summary>
        /// <param name="metaItemId">The meta item id.</param>
        /// <returns></returns>
        private int VerifyAndGetMetaItemId(int metaItemId)
        {
            // Resolves a clone to the meta item it was cloned from: a ClonedMetaItemId above 0
            // replaces the id, anything else keeps it. Meta item 12 cloned from 5 returns 5. Only
            // one level is followed, so if 5 is itself a clone, 5 is still returned.
            var repoMetaItem = _metaItemRepository.GetById(metaItemId);
            if (repoMetaItem.ClonedMetaItemId != null && repoMetaItem.ClonedMetaItemId > 0)
            {
                return repoMetaItem.ClonedMetaItemId.Value;
            }
            return metaItemId;
        }
        #endregion new
        #endregion

        #region Item Property
        /// <summary>
        /// Determines whether [is item exists] [the specified item id].
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <returns></returns>
        private bool IsItemExists(int itemId)
        {
            // Same Id-equals predicate check as the other existence helpers, applied to items.
            var predicate = Predicates.Field<Item>(p => p.Id, Operator.Eq, itemId);
            return _itemRepository.Exists(predicate);
        }

        /// <summary>
        /// Gets the item ids by meta item.
        /// </summary>
        /// <param name="metaItemId">The meta item id.</param>
        /// <returns></returns>
        private IList<int> GetItemIdsByMetaItem(int metaItemId)
        {
            // Returns the ids of all items the repository lists for the meta item.
            return _itemRepository.GetAllItemsByMetaItem(metaItemId, false).Select(s => s.Id).ToList();
        }

        /// <summary>
        /// Deletes the item properties.
        /// </summary>
        /// <param name="metaItemPropertyIds">The meta item property ids.</param>
        private void DeleteItemProperties(IList<int> metaItemPropertyIds)
        {
            // Soft-deletes each item property and its default value link, one Update per row, with
            // no transaction here.
            var properties = _itemPropertyRepository.GetPropertiesByMetaItemPropertyIds(metaItemPropertyIds);
            foreach (var property in properties)
            {
                property.Status = AppendAndGetEntityStatusJson(Common.Enums.EntityStatus.Deleted, property.Status);
                _itemPropertyRepository.Update(property);
                // Only the link GetItemPropertyWord returns for PropertyDefaultValue is retired,
                // and DeleteItemPropertyValueWord does nothing for a null link.
                var propertyValueWord = _itemPropertyWordRepository.GetItemPropertyWord(property.Id, (int)Common.Enums.WordPurpose.PropertyDefaultValue);
                DeleteItemPropertyValueWord(property.Id, propertyValueWord);
            }
        }

        /// <summary>
        /// Updates the meta item property value word.
        /// </summary>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <param name="repoMetaItemPoperty">The repo meta item poperty.</param>
        /// <param name="previousDefaultValue">The previous default value.</param>
        private void UpdateItemPropertyValueWord(int metaItemPropertyId, MetaItemProperty repoMetaItemPoperty, string previousDefaultValue)
        {
            // Brings item values in line with a new default. Items with a live item property are
            // reset to the current default only if they still hold previousDefaultValue; items
            // without one get a new row plus the default. Errors are logged and swallowed, so
            // Put's post-processing still reports "200".
            try
            {
                var itemIds = GetItemIdsByMetaItem(repoMetaItemPoperty.MetaItemId);
                var newItemIds = new List<int>();
                var propertyIds = new List<int>();
                var propertyDefaultValueWords = new List<ItemPropertyWord>();
                foreach (var itemId in itemIds)
                {
                    // For each item, the definition's item properties are listed and the first one
                    // for that item whose status has no Deleted entry is taken.
                    var itemProperty = _itemPropertyRepository.GetPropertiesByMetaItemPropertyId(repoMetaItemPoperty.Id).FirstOrDefault(w => w.ItemId.Equals(itemId) && !GetDtoListObject<StatusDto>(w.Status).Any(x => x.Status == (int)Common.Enums.EntityStatus.Deleted));
                    if (itemProperty != null)
                    {
                        var propertyDefaultValueWord = _itemPropertyWordRepository.GetItemPropertyWord(itemProperty.Id, (int)Common.Enums.WordPurpose.PropertyDefaultValue);
                        if (propertyDefaultValueWord != null)
                        {
                            propertyDefaultValueWords.Add(propertyDefaultValueWord);
                        }
                        propertyIds.Add(itemProperty.Id);
                    }
                    else
                    {
                        newItemIds.Add(itemId);
                    }
                }

                // The value type comes from the row passed in, which Put reloads from the
                // repository before calling.
                var valueType = (Common.Enums.MetaItemPropertyValueType)repoMetaItemPoperty.ValueType;
                bool IsObjectValue = false;
                if (GetObjectPropertyValueTypes().Contains((int)valueType))
                {
                    IsObjectValue = true;
                }
                foreach (var itemPropertyId in propertyIds)
                {
                    var propertyDefaultValueWord = propertyDefaultValueWords.Where(w => w.ItemPropertyId.Equals(itemPropertyId)).FirstOrDefault();
                    if (propertyDefaultValueWord != null)
                    {
                        if (IsObjectValue)
                        {
                            // Object defaults are compared as raw id-list strings, so the same ids
                            // in a different order or spacing count as different.
                            if (propertyDefaultValueWord.ObjectItemId == previousDefaultValue)
                            {
                                DeleteItemPropertyValueWord(itemPropertyId, propertyDefaultValueWord);
                                AddItemPropertyValue(metaItemPropertyId, itemPropertyId, repoMetaItemPoperty);
                            }
                        }
                        else
                        {
                            if (propertyDefaultValueWord.WordId.HasValue)
                            {
                                var currentValue = string.Empty;
                                var repoWord = _wordRepository.GetById(propertyDefaultValueWord.WordId.Value);
                                if (repoWord != null)
                                {
                                    currentValue = repoWord.Value;
                                }
                                // An empty previousDefaultValue resets every existing word value;
                                // otherwise only exact matches are reset. With previous "Open" and
                                // items holding "Open" and "Closed", only the "Open" item gets the
                                // new default.
                                if ((!string.IsNullOrEmpty(previousDefaultValue) && currentValue == previousDefaultValue) || string.IsNullOrEmpty(previousDefaultValue))
                                {
                                    DeleteItemPropertyValueWord(itemPropertyId, propertyDefaultValueWord);
                                    AddItemPropertyValue(metaItemPropertyId, itemPropertyId, repoMetaItemPoperty);
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(previousDefaultValue))
                    {
                        // An item property with no live default link receives the default only
                        // when a previous default was given.
                        AddItemPropertyValue(metaItemPropertyId, itemPropertyId, repoMetaItemPoperty);
                    }
                }
                // Items that had no live item property get a new row carrying the default.
                foreach (var itemId in newItemIds)
                {
                    AddItemPropertyAndValueWord(itemId, metaItemPropertyId, repoMetaItemPoperty);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Deletes the item property value word.
        /// </summary>
        /// <param name="itemPropertyId">The item property id.</param>
        /// <param name="repoItemPropertyWord">The repo item property word.</param>
        private void DeleteItemPropertyValueWord(int itemPropertyId, ItemPropertyWord repoItemPropertyWord)
        {
            // Retiring means appending Deleted to the link's status JSON; the row stays.
            if (repoItemPropertyWord != null)
            {
                repoItemPropertyWord.Status = AppendAndGetWordStatusJson(Common.Enums.WordStatus.Deleted, repoItemPropertyWord.Status);
                _itemPropertyWordRepository.Update(repoItemPropertyWord);
            }
        }

        /// <summary>
        /// Adds the item property value.
        /// </summary>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <param name="itemPropertyId">The item property id.</param>
        /// <param name="repoMetaItemPoperty">The repo meta item poperty.</param>
        private void AddItemPropertyValue(int metaItemPropertyId, int itemPropertyId, MetaItemProperty repoMetaItemPoperty)
        {
            // Copies the meta item property's live default onto one item property. Object types
            // add a link only for a non-empty id list. Word types always add a link, passing empty
            // text to CreateUpdateWord when there is no default.
            var request =new MetaItemPropertyRequest();
            request.Id = metaItemPropertyId;
            // Reads repoMetaItemPoperty.Words as the caller loaded them, so a default link written
            // after that load is not seen here.
            var valueType = (Common.Enums.MetaItemPropertyValueType)repoMetaItemPoperty.ValueType;
            if (GetObjectPropertyValueTypes().Contains((int)valueType))
            {
                // The object default is read with deleted words filtered out, as in the word
                // branch below.
                var defaultValue = repoMetaItemPoperty.Words.Where(w => w.WordPurpose.Equals((int)Common.Enums.WordPurpose.PropertyDefaultValue) && !GetDtoListObject<StatusDto>(w.Status).Any(s => s.Status.Equals((int)Common.Enums.WordStatus.Deleted))).FirstOrDefault();
                if (defaultValue != null && !string.IsNullOrEmpty(defaultValue.ObjectItemId))
                {
                    string objectItems = defaultValue.ObjectItemId;
                    AddItemPropertyValueWord(objectItems, itemPropertyId, Common.Enums.WordPurpose.PropertyDefaultValue, IsObjectValueType: true);
                } 
            }
            else
            {
                // The word default is resolved to text here, because the item link gets its own
                // Word through AddItemPropertyWord rather than sharing the meta item property's
                // link.
                var defaultValueWord = string.Empty;
                var defaultValue = repoMetaItemPoperty.Words.Where(w => w.WordPurpose.Equals((int)Common.Enums.WordPurpose.PropertyDefaultValue) && !GetDtoListObject<StatusDto>(w.Status).Any(s => s.Status.Equals((int)Common.Enums.WordStatus.Deleted))).FirstOrDefault();
                if (defaultValue != null)
                {
                    if (defaultValue.WordId.HasValue && defaultValue.WordId.Value > 0)
                    {
                        defaultValueWord = _wordRepository.GetById(defaultValue.WordId.Value).Value;
                    }
                }

                AddItemPropertyValueWord(defaultValueWord, itemPropertyId, Common.Enums.WordPurpose.PropertyDefaultValue, IsObjectValueType: false);
            }
        }

        /// <summary>
        /// Adds the meta item property to items.
        /// </summary>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <param name="metaItemId">The meta item id.</param>
        private void AddMetaItemPropertyToItems(int metaItemPropertyId, int metaItemId, MetaItemProperty repoMetaItemPoperty)
        {
            // Adds a new item property with the default to every item of the given meta item. It
            // does not check for item properties already present, so each call adds rows.
            var itemIds = GetItemIdsByMetaItem(metaItemId);
            foreach (var itemId in itemIds)
            {
                AddItemPropertyAndValueWord(itemId, metaItemPropertyId, repoMetaItemPoperty);
            }
        }

        /// <summary>
        /// Adds the item property and value word.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <param name="repoMetaItemPoperty">The repo meta item poperty.</param>
        private void AddItemPropertyAndValueWord(int itemId, int metaItemPropertyId, MetaItemProperty repoMetaItemPoperty)
        {
            // The item property is added before its value link, because the link is keyed by the
            // Id that Add fills in.
            var itemProperty = new ItemProperty()
            {
                ItemId = itemId,
                MetaItemPropertyId = metaItemPropertyId,
                Status = GetEntityStatusJson(Common.Enums.EntityStatus.Created)
            };
            _itemPropertyRepository.Add(itemProperty);
            AddItemPropertyValue(metaItemPropertyId, itemProperty.Id, repoMetaItemPoperty);
            
        }

        /// <summary>
        /// Adds the item property value word.
        /// </summary>
        /// <param name="wordValue">The word value.</param>
        /// <param name="itemPropertyId">The item property id.</param>
        /// <param name="wordPurpose">The word purpose.</param>
        /// <param name="IsObjectValueType">if set to <c>true</c> [is object value type].</param>
        private void AddItemPropertyValueWord(string wordValue, int itemPropertyId, Common.Enums.WordPurpose wordPurpose, bool IsObjectValueType)
        {
            // Mirrors AddMetaItemPropertyValueWord at item level: object ids are stored inline,
            // and anything else becomes a Word through AddItemPropertyWord.
            if (IsObjectValueType)
            {
                var repoItemPropertyWord = new ItemPropertyWord
                {
                    ItemPropertyId = itemPropertyId,
                    WordId = null,
                    ObjectItemId = wordValue,
                    WordPurpose = (int)wordPurpose,
                    Status = GetWordStatusJson(Common.Enums.WordStatus.Created)
                };
                _itemPropertyWordRepository.Add(repoItemPropertyWord);
            }
            else
            {
                AddItemPropertyWord(wordValue, itemPropertyId, wordPurpose);
            }
        }

        /// <summary>
        /// Adds the item property word.
        /// </summary>
        /// <param name="wordValue">The word value.</param>
        /// <param name="itemPropertyId">The item property id.</param>
        /// <param name="wordPurpose">The word purpose.</param>
        private void AddItemPropertyWord(string wordValue, int itemPropertyId, Common.Enums.WordPurpose wordPurpose)
        {
            // Unlike AddMetaItemPropertyWord, there is no empty-text check, so an empty value
            // still creates a link. The word is tagged with the ItemProperty semantic kind.
            var repoItemPropertyWord = new ItemPropertyWord
            {
                ItemPropertyId = itemPropertyId,
                WordPurpose = (int)wordPurpose,
                Status = GetWordStatusJson(Common.Enums.WordStatus.Created),
                WordId = CreateUpdateWord(wordValue, (int)Common.Enums.SemanticWord.ItemProperty, _wordRepository)
            };
            _itemPropertyWordRepository.Add(repoItemPropertyWord);
        }
        #endregion
        #region Validation
        /// <summary>
        /// Determines whether [are meta item properties in use] [the specified meta item id].
        /// </summary>
        /// <param name="metaItemId">The meta item id.</param>
        /// <returns>
        ///   <c>true</c> if [are meta item properties in use] [the specified meta item id]; otherwise, <c>false</c>.
        /// </returns>
        public bool AreMetaItemPropertiesInUse(int metaItemId, int metaItemPropertyId = 0)
        {
            // Returns true at the first property whose item values are in use, whether checking
            // all of the meta item's properties or the single one given. With metaItemPropertyId
            // set, GetMetaItemProperties takes its single-property branch.
            var repoMetaitemPoperties = GetMetaItemProperties(metaItemId, metaItemPropertyId);
            var propertyObjectItems = new List<Item>();
            var viewWordList = GetWordList(repoMetaitemPoperties, out propertyObjectItems);

            foreach (var repoMetaitemPoperty in repoMetaitemPoperties)
            {
                var metaItemProperty = MapMetaItemProperty(repoMetaitemPoperty, viewWordList, propertyObjectItems) as MetaItemPropertyDto;
                if (IsPropertyInUse(metaItemProperty, metaItemId, metaItemProperty.ValueType))
                {
                    return true;
                }
            }

            
            return false;
        }

        /// <summary>
        /// For object types, an item is in use when its live default link lists an id outside the
        /// property's default ids, or lists any id when there is no default. For word types the
        /// newest live word is checked: booleans count only "true" in any case, and other types
        /// count when they differ from the default, or when non-empty if there is no default.
        /// </summary>
        private bool IsPropertyInUse(MetaItemPropertyDto metaItemProperty, int metaItemId, string valueType)
        {

            var itemProperties = GetItemProeprties(metaItemProperty.Id);
            foreach (var repoItemProperty in itemProperties)
            {
                // LastOrDefault takes the newest live PropertyDefaultValue link in the order the
                // repository returns them.
                var repoItemPropertyWord = _itemPropertyWordRepository.GetAllWordsById(repoItemProperty.Id).Where(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)Common.Enums.WordStatus.Deleted)) && obj.WordPurpose == (int)Common.Enums.WordPurpose.PropertyDefaultValue).LastOrDefault();
                var itemDefaultValues = new List<ObjectItemDto>();
                if (repoItemPropertyWord != null)
                {
                    itemDefaultValues = GetDeserializedObjectItems(repoItemPropertyWord.ObjectItemId).ToList();
                }
                // valueType is the enum name produced by MapMetaItemProperty, and Enum.Parse turns
                // it back into the numeric type.
                var valueTypeEnum = (Common.Enums.MetaItemPropertyValueType)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType), valueType);
                if (GetObjectPropertyValueTypes().Contains((int)valueTypeEnum))
                {
                    if (itemDefaultValues != null && itemDefaultValues.Count > 0)
                    {
                        if (MetaItemPropertyHasDefaultValue(metaItemProperty))
                        {
                            foreach (var itemDefaultValue in itemDefaultValues)
                            {
                                // With property default ids [3, 8], item ids [8] are not in use,
                                // but [8, 11] are, because 11 is not a default.
                                if (!metaItemProperty.DefaultObjectItems.Select(s => s.Id).ToList().Contains(itemDefaultValue.Id))
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    string currentValue = string.Empty;
                    // For word types the newest live link of any purpose is used, not only
                    // PropertyDefaultValue.
                    var repoItemPropertyValueWord = GetItemPropertyWords(repoItemProperty.Id).LastOrDefault();
                    if (repoItemPropertyValueWord != null)
                    {
                        if (repoItemPropertyValueWord.WordId.HasValue)
                        {
                            currentValue = _wordRepository.GetById(repoItemPropertyValueWord.WordId.Value).Value;

                        }
                    }
                    if (MetaItemPropertyHasDefaultValue(metaItemProperty))
                    {
                        // A boolean set to "true" is in use even when the default is also "true",
                        // and "false" never is.
                        if (((int)Common.Enums.MetaItemPropertyValueType.Boolean).Equals((int)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType), valueType)))
                        {
                            if (!string.IsNullOrEmpty(currentValue) && currentValue.ToLower().Equals("true"))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // The comparison is exact and case-sensitive: a default of "Open"
                            // against a stored "open" counts as in use.
                            if (!metaItemProperty.DefaultWordValue.Equals(currentValue))
                            {
                                return true;
                            }
                        }

                    }
                    else if (((int)Common.Enums.MetaItemPropertyValueType.Boolean).Equals((int)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType), valueType)))
                    {
                        if (!string.IsNullOrEmpty(currentValue) && currentValue.ToLower().Equals("true"))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Without a default, any non-empty word marks the property in use.
                        if (!string.IsNullOrEmpty(currentValue))
                        {
                            return true;
                        }
                    }
                }
            }
           
            return false;
        }

        /// <summary>
        /// Applies the same tests as IsPropertyInUse, but it collects every matching item property
        /// as a PropertyDto with id, item id, property name and display value instead of stopping
        /// at the first.
        /// </summary>
        private List<PropertyDto> GetInUseProperties(MetaItemPropertyDto metaItemProperty, int metaItemId, string valueType)
        {
            List<PropertyDto> propertyList = new List<PropertyDto>();
            var itemProperties = GetItemProeprties(metaItemProperty.Id);
            foreach (var repoItemProperty in itemProperties)
            {
                bool InUseCheck = false;
                var repoItemPropertyWord = _itemPropertyWordRepository.GetAllWordsById(repoItemProperty.Id).Where(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)Common.Enums.WordStatus.Deleted)) && obj.WordPurpose == (int)Common.Enums.WordPurpose.PropertyDefaultValue).LastOrDefault();
                var itemDefaultValues = new List<ObjectItemDto>();
                if (repoItemPropertyWord != null)
                {
                    itemDefaultValues = GetDeserializedObjectItems(repoItemPropertyWord.ObjectItemId).ToList();
                }

                var valueTypeEnum = (Common.Enums.MetaItemPropertyValueType)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType), valueType);
                if (GetObjectPropertyValueTypes().Contains((int)valueTypeEnum))
                {
                    if (itemDefaultValues != null && itemDefaultValues.Count > 0)
                    {
                        if (MetaItemPropertyHasDefaultValue(metaItemProperty))
                        {
                            foreach (var itemDefaultValue in itemDefaultValues)
                            {
                                if (!metaItemProperty.DefaultObjectItems.Select(s => s.Id).ToList().Contains(itemDefaultValue.Id))
                                {
                                    // There is no early return here; the loop only raises the
                                    // flag, and the row is added after it.
                                    InUseCheck = true;
                                }
                            }
                        }
                        else
                        {
                            InUseCheck = true;
                        }
                    }
                    // The Any check keeps one row per item property. Object values are shown as
                    // the listed items' names joined with ", ", so items named A and B give "A,
                    // B"; items with a Deleted status entry are left out.
                    if (InUseCheck && !propertyList.Any(obj => obj.Id == repoItemProperty.Id))
                    {
                        var items = _itemRepository.GetAllItemsByIds(itemDefaultValues.Select(s => s.Id).ToList()).Where(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)Common.Enums.WordStatus.Deleted)));
                        var valueText = string.Empty;
                        foreach (var item in items)
                        {
                            valueText = string.IsNullOrEmpty(valueText) ? item.Name : valueText + ", " + item.Name;
                        }
                        propertyList.Add(new PropertyDto() { Id = repoItemProperty.Id, Name = metaItemProperty.Name, Value = valueText,ItemId =repoItemProperty.ItemId });
                    }
                }
                else
                {
                    string currentValue = string.Empty;
                    var repoItemPropertyValueWord = GetItemPropertyWords(repoItemProperty.Id).LastOrDefault();
                    if (repoItemPropertyValueWord != null)
                    {
                        if (repoItemPropertyValueWord.WordId.HasValue)
                        {
                            currentValue = _wordRepository.GetById(repoItemPropertyValueWord.WordId.Value).Value;

                        }
                    }
                    if (MetaItemPropertyHasDefaultValue(metaItemProperty))
                    {
                        if (((int)Common.Enums.MetaItemPropertyValueType.Boolean).Equals((int)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType), valueType)))
                        {
                            if (!string.IsNullOrEmpty(currentValue) && currentValue.ToLower().Equals("true"))
                            {
                                InUseCheck = true;
                            }
                        }
                        else
                        {
                            if (!metaItemProperty.DefaultWordValue.Equals(currentValue))
                            {
                                InUseCheck = true;
                            }
                        }

                    }
                    else if (((int)Common.Enums.MetaItemPropertyValueType.Boolean).Equals((int)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType), valueType)))
                    {
                        if (!string.IsNullOrEmpty(currentValue) && currentValue.ToLower().Equals("true"))
                        {
                            InUseCheck = true;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(currentValue))
                        {
                            InUseCheck = true;
                        }
                    }
                    if (InUseCheck && !propertyList.Any(obj => obj.Id == repoItemProperty.Id))
                    {
                        // Word values are stored as they are, and ConvertDataTabletoString later
                        // swaps exact "true" and "false" for localized labels.
                        propertyList.Add(new PropertyDto() { Id = repoItemProperty.Id, Name = metaItemProperty.Name, Value = currentValue, ItemId = repoItemProperty.ItemId });
                    }
                }
            }
            return propertyList;
        }

        /// <summary>
        /// Checks if the meta item property has default value.
        /// </summary>
        /// <param name="metaItemProperty"></param>
        /// <returns></returns>
        private bool MetaItemPropertyHasDefaultValue(MetaItemPropertyDto metaItemProperty)
        {
            // A default exists when there is at least one default object item or a non-empty
            // default word. A whitespace-only word still counts.
            if (((metaItemProperty.DefaultObjectItems != null && metaItemProperty.DefaultObjectItems.Count() > 0) || (!string.IsNullOrEmpty(metaItemProperty.DefaultWordValue))))
            {
                return true;
            }
            return false;
        }


        #endregion
        #region Mapping
        /// <summary>
        /// Maps the item property.
        /// </summary>
        /// <param name="repoItemPoperty">The repo item poperty.</param>
        /// <param name="metaItemProperty">The meta item property.</param>
        /// <returns></returns>
        private ItemPropertyDto MapItemProperty(ItemProperty repoItemPoperty, MetaItemPropertyDto metaItemProperty = null)
        {
            // Builds an ItemPropertyDto holding the item's current value: parsed and named object
            // items for object types, the word text otherwise. Without a supplied definition dto,
            // it fetches one through the single-property Get. Any exception is logged and yields
            // an empty ItemPropertyDto.
            try
            {
                if (repoItemPoperty == null)
                {
                    return new ItemPropertyDto();
                }

                var propertyValueWord = string.Empty;
                IList<ObjectItemDto> propertyValueItemList = new List<ObjectItemDto>();
                // Takes the first PropertyDefaultValue link whose mapped StatusDto list has no
                // Deleted entry.
                var repoItemPropertyWord = GetItemPropertyWords(repoItemPoperty.Id)
                                            .Where(w => w.WordPurpose.Equals((int)Common.Enums.WordPurpose.PropertyDefaultValue)
                                                && !w.Status.Any(s => s.Status.Equals((int)Common.Enums.WordStatus.Deleted)))
                                            .FirstOrDefault();

                if (metaItemProperty == null)
                {
                    var request = new MetaItemPropertyRequest() { Id = repoItemPoperty.MetaItemPropertyId };
                    metaItemProperty = Get(request).MetaItemProperty;
                }

                var valueType = (Common.Enums.MetaItemPropertyValueType)Enum.Parse(typeof(Common.Enums.MetaItemPropertyValueType), metaItemProperty.ValueType);
                if (repoItemPropertyWord != null && GetObjectPropertyValueTypes().Contains((int)valueType))
                {
                    propertyValueItemList = GetDeserializedObjectItems(repoItemPropertyWord.ObjectItemIds);
                    if (propertyValueItemList.Count > 0)
                    {
                        var objectItemWordList = _itemWordRepository.GetItemWordWithWordByItemAndPurpose(propertyValueItemList.Select(s => s.Id).ToList(), (int)Common.Enums.WordPurpose.Name);
                        foreach (var item in propertyValueItemList)
                        {
                            // Object item names come from their Name ItemWords, loaded in one
                            // batch query for all listed ids.
                            item.Name = objectItemWordList.Where(w => w.ItemId.Equals(item.Id)).FirstOrDefault().Word.Value;
                        }
                    }
                }
                else if (repoItemPropertyWord != null)
                {
                    if (repoItemPropertyWord.WordId.HasValue)
                    {
                        propertyValueWord = _wordRepository.GetById(repoItemPropertyWord.WordId.Value).Value;
                    }
                }

                var item_Property = new ItemPropertyDto
                {
                    Id = repoItemPoperty.Id,
                    Name = metaItemProperty.Name,
                    ItemId = repoItemPoperty.ItemId,
                    MetaItemPropertyId = repoItemPoperty.MetaItemPropertyId,
                    MetaItemProperty = metaItemProperty,
                    Status = GetDtoListObject<StatusDto>(repoItemPoperty.Status),
                    PropertyValueWord = propertyValueWord,
                    PropertyValueItems = propertyValueItemList
                };

                return item_Property;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new ItemPropertyDto();
            }
        }

        /// <summary>
        /// Gets the item proeprties.
        /// </summary>
        /// <param name="metaItemPropertyId">The meta item property id.</param>
        /// <returns></returns>
        private IList<ItemProperty> GetItemProeprties(int metaItemPropertyId)
        {
            // Returns the definition's item properties that have no Deleted status. On any
            // exception it returns an empty list without logging, which IsPropertyInUse then reads
            // as not in use.
            IList<ItemProperty> repoItemProperties = new List<ItemProperty>();
            try
            {
              
                repoItemProperties = _itemPropertyRepository.GetNonDeletedPropertiesByMetaItemPropertyId(metaItemPropertyId).ToList();
                return repoItemProperties;
            }
            catch (Exception)
            {
                return repoItemProperties;
            }
        }

        /// <summary>
        /// Gets the item property words.
        /// </summary>
        /// <param name="itemPropertyId">The item property id.</param>
        /// <returns></returns>
        private IList<ItemPropertyWordDto> GetItemPropertyWords(int itemPropertyId)
        {
            // Loads every link of the item property, drops those whose status has a Deleted entry,
            // and maps the rest to dtos. Errors are logged and produce an empty list.
            IList<ItemPropertyWordDto> viewItemPropertyWords = new List<ItemPropertyWordDto>();
            try
            {
                var repoItemPropertyWords =
                    _itemPropertyWordRepository.GetAllWordsById(itemPropertyId)
                        .Where(
                            e =>
                                !GetDtoListObject<StatusDto>(e.Status).Any(
                                    s => s.Status.Equals((int)Common.Enums.WordStatus.Deleted)))
                        .ToList();
                viewItemPropertyWords = MapItemPropertyWords(repoItemPropertyWords);
                return viewItemPropertyWords;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return viewItemPropertyWords;
            }
        }

        /// <summary>
        /// Maps the item property words.
        /// </summary>
        /// <param name="repoItemPropertyWords">The repo item property words.</param>
        /// <returns></returns>
        private IList<ItemPropertyWordDto> MapItemPropertyWords(IList<ItemPropertyWord> repoItemPropertyWords)
        {
            // A failure part-way returns the dtos mapped so far.
            IList<ItemPropertyWordDto> viewItemPropertyWords = new List<ItemPropertyWordDto>();
            try
            {
                foreach (var repoItemPropertyWord in repoItemPropertyWords)
                {
                    viewItemPropertyWords.Add(MapItemPropertyWord(repoItemPropertyWord));
                }
                return viewItemPropertyWords;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return viewItemPropertyWords;
            }
        }

        /// <summary>
        /// Maps the item property word.
        /// </summary>
        /// <param name="repoItemPropertyWord">The repo item property word.</param>
        /// <returns></returns>
        private ItemPropertyWordDto MapItemPropertyWord(ItemPropertyWord repoItemPropertyWord)
        {
            try
            {
                // ObjectItemId is exposed as ObjectItemIds on the dto, which MapItemProperty
                // parses for object values. The status JSON is parsed into a list so callers can
                // filter on it.
                var viewItemPropertyWord = new ItemPropertyWordDto
                {
                    Id = repoItemPropertyWord.Id,
                    ItemPropertyId = repoItemPropertyWord.ItemPropertyId,
                    WordId = repoItemPropertyWord.WordId,
                    WordPurpose = repoItemPropertyWord.WordPurpose,
                    ObjectItemIds = repoItemPropertyWord.ObjectItemId,
                    Status = GetDtoListObject<StatusDto>(repoItemPropertyWord.Status).ToList()
                };
                return viewItemPropertyWord;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new ItemPropertyWordDto();
            }
        }
        #endregion
    }
}
