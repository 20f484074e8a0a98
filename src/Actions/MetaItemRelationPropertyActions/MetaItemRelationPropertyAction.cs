/*
 * Manages properties defined on a meta item relation, the word rows that hold each property's
 * name, short name, display name, description and default value, and the item relation property
 * rows that carry those values onto existing item relations. Reads validate the request, load the
 * entity and map it to a DTO by resolving each word row, then flag the property as in use when any
 * non-deleted item relation property holds a value other than the default. Post builds the entity
 * with the next sequence number, saves it and its words in one RunInTransaction call, then adds a
 * property row and default value to every item relation of that meta item relation. Put may change
 * the value type only while the property is not in use, replaces changed words and the default,
 * then rewrites item relation values that still equal the old default. Deletes only rewrite status
 * JSON, so rows are kept and marked Deleted. All repositories share TenantDbContext and are
 * created once in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    /// <summary>
    /// Public methods return response objects that carry a StatusCode and message instead of
    /// throwing; most of them catch every exception and copy its message into the response.
    /// </summary>
    public class MetaItemRelationPropertyAction : AbstractAction
    {
        /// <summary>
        /// All repositories below are bound to the same TenantDbContext and created in
        /// InitializeRepositories; when the context is null they stay null, so any later call
        /// throws a NullReferenceException that the public methods report as an Error response.
        /// </summary>
        MetaItemRelationPropertyRepository _metaItemRelationPropertyRepository;
        MetaItemRelationPropertyWordRepository _metaItemRelationPropertyWordRepository;
        WordRepository _wordRepository;
        MetaItemRelationRepository _metaItemRelationRepository;
        MetaItemWordRepository _metaItemWordRepository;
        ItemRelationRepository _itemRelationRepository;
        ItemRepository _itemRepository;
        ItemWordRepository _itemWordRepository;
        MetaItemEnterprisePerspectiveRepository _metaItemEnterprisePerspectiveRepository;
        EnterprisePerspectiveRepository _enterprisePerspectiveRepository;
        ItemRelationPropertyRepository _itemRelationPropertyRepository;
        ItemRelationPropertyWordRepository _itemRelationPropertyWordRepository;
        MetaItemRepository _metaItemRepository;


        /// <summary>
        /// The base constructor runs first and sets TenantDbContext, which InitializeRepositories
        /// needs before any repository can be built.
        /// </summary>
        public MetaItemRelationPropertyAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            // The bool result is ignored; with a null context the object is still built, just
            // without repositories.
            InitializeRepositories();
        }

        /// <summary>
        /// Returns one property by its own Id: validates the Id, loads the row, maps it to a DTO
        /// with an optional category name and computes IsPropertyInUse. Failures during validation
        /// keep StatusCode BadRequest; exceptions become Error with the exception text appended.
        /// </summary>
        public MetaItemRelationPropertyResponse Get(MetaItemRelationPropertyRequest request)
        {
            MetaItemRelationPropertyResponse response = new MetaItemRelationPropertyResponse();

            try
            {
                // On failure the validator has already set StatusCode to BadRequest and a message;
                // on success it leaves StatusCode null so the Success below is the only status
                // written.
                if (ValidateGetPropertyRequest(request, response))
                {
                    MetaItemRelationProperty repoProperty = _metaItemRelationPropertyRepository.GetById(request.Id);

                    // MapMetaItemRelationProperty returns object and returns null when it catches
                    // an exception, so the `as` cast gives null and the next line throws, which
                    // the catch below reports as Error.
                    response.MetaItemRelationProperty = MapMetaItemRelationProperty(repoProperty, request.IncludeCategoryName) as MetaItemRelationPropertyDto;
                    // The stored ValueType int is mapped to its enum name in the DTO, and that
                    // name is what IsPropertyInUse parses back; the check maps the property again
                    // and scans every non-deleted item relation property, so its cost grows with
                    // the number of item relations.
                    response.MetaItemRelationProperty.IsPropertyInUse = IsPropertyInUse(repoProperty, response.MetaItemRelationProperty.ValueType);
                    response.StatusCode = StatusCode.Success;
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
            }

            return response;
        }


        /// <summary>
        /// Returns all properties of one meta item relation, where request.Id is the meta item
        /// relation Id, each mapped to a DTO with IsPropertyInUse set, ordered by Name.
        /// </summary>
        public MetaItemRelationPropertiesResponse Get(MetaItemRelationPropertyListRequest request)
        {
            MetaItemRelationPropertiesResponse response = new MetaItemRelationPropertiesResponse();

            try
            {
                // This validator sets only StatusMessage, so on failure StatusCode keeps whatever
                // value the new response object started with.
                if (ValidateGetPopertyListRequest(request, response))
                {
                    // With the default property Id of 0 this selects every property of the
                    // relation rather than a single one.
                    IList<MetaItemRelationProperty> repoProperties = GetMetaItemRelationProperties(request.Id);

                    IList<MetaItemRelationPropertyDto> mappedProperties = new List<MetaItemRelationPropertyDto>();
                    // The empty list created above is replaced here; if mapping caught an
                    // exception it returns null and OrderBy then throws ArgumentNullException,
                    // which the catch turns into an Error response.
                    mappedProperties = MapMetaItemRelationProperties(repoProperties, request.IncludeCategoryName);
                    // Ordering is by Name with the default string comparer, not by Sequence, so
                    // callers that need the stored order have to sort again.
                    response.MetaItemRelationProperties = mappedProperties.OrderBy(o => o.Name).ToList();
                    response.StatusCode = StatusCode.Success;
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Finds one property of a meta item relation by its name: request.Id is the meta item
        /// relation Id, and the whole list is loaded through the list Get before filtering in
        /// memory.
        /// </summary>
        public MetaItemRelationPropertyResponse Get(MetaItemRelationPropertyByNameRequest request)
        {
            MetaItemRelationPropertyResponse response = new MetaItemRelationPropertyResponse();

            try
            {
                // This overload of ValidateRequest checks that the meta item relation exists, not
                // the property.
                if (ValidateRequest(request, response))
                {
                    // The braces after this line only scope the assignment; they are not an object
                    // initializer.
                    var MetaitemRelationPropertyRequest = new MetaItemRelationPropertyListRequest();
                    {
                        MetaitemRelationPropertyRequest.Id = request.Id;
                    };

                    // The match is case-sensitive String.Equals, unlike the lower-cased duplicate
                    // check on save, so "Owner" will not find "owner"; no match leaves the
                    // property null but still returns Success. If the list Get failed,
                    // MetaItemRelationProperties can be null and Where throws into the catch.
                    response.MetaItemRelationProperty = Get(MetaitemRelationPropertyRequest).MetaItemRelationProperties.Where(w => w.Name.Equals(request.Name)).FirstOrDefault();
                    response.StatusCode = StatusCode.Success;
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Builds a grid of item relation properties whose value differs from the property's
        /// default: a JSON row set plus column definitions whose middle column is titled from the
        /// two meta item names. When the property Id matches nothing, Data and Columns stay unset
        /// and the response is still Success.
        /// </summary>
        public ItemRelationPropertiesInUseResponse Get(MetaItemRelationPropertyInUseRequest request)
        {
            ItemRelationPropertiesInUseResponse response = new ItemRelationPropertiesInUseResponse();

            try
            {
                // Passing meta item relation Id 0 with a non-zero property Id routes
                // GetMetaItemRelationProperties to the single-property repository query.
                var repoProperty = GetMetaItemRelationProperties(0, request.Id).FirstOrDefault();
                if (repoProperty != null)
                {
                    // Stays empty unless both end meta items have a Name word; an empty value
                    // makes the column title fall back to the ItemRelation system name.
                    String MetaitemRelationName = String.Empty;
                    var Metaitemrelation = _metaItemRelationRepository.GetMetaItemRelationById(repoProperty.MetaItemRelationId).FirstOrDefault();
                    if (Metaitemrelation != null)
                    {
                        // Only the first word with the Name purpose is used for each end of the
                        // relation.
                        var fromMetaItemWord = _metaItemWordRepository.GetByMetaItemId_WithWord(Metaitemrelation.FromMetaItemId).FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                        var toMetaItemWord = _metaItemWordRepository.GetByMetaItemId_WithWord(Metaitemrelation.ToMetaItemId).FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);

                        if (fromMetaItemWord != null && toMetaItemWord != null)
                        {
                            // For example, from and to meta items named "Server" and "Application"
                            // give the title "Server - Application".
                            MetaitemRelationName = fromMetaItemWord.Word.Value + " - " + toMetaItemWord.Word.Value;
                        }
                    }

                    // The stored int ValueType is turned into its enum name because
                    // GetInUseProperties parses the name back to decide between object and word
                    // rules.
                    var properties = GetInUseProperties(repoProperty, Enum.GetName(typeof(MetaItemPropertyValueType), repoProperty.ValueType));
                    if (properties.Any())
                    {
                        // All item relations of the meta item relation are loaded once so the from
                        // and to item names can be resolved in one batch instead of one query per
                        // row.
                        var itemrelations = _itemRelationRepository.GetItemRelationsByMetaItemRelationId(repoProperty.MetaItemRelationId);
                        // Ids from both ends are gathered; the list is de-duplicated again on the
                        // next use because appended ToItemIds can repeat FromItemIds.
                        List<int> itemsIds = itemrelations.Select(obj => obj.FromItemId).Distinct().ToList();
                        itemsIds.AddRange(itemrelations.Select(obj => obj.ToItemId));

                        var items = _itemRepository.GetAllItemsByIds(itemsIds.Distinct().ToList());
                        foreach (var propItem in properties)
                        {
                            // PropertyDto.ItemId holds the item relation Id (set from
                            // ItemRelationId in GetInUseProperties), so it is matched against the
                            // relation's Id, not an item Id.
                            var currentItemRelation = itemrelations.FirstOrDefault(obj => obj.Id == propItem.ItemId);
                            if (currentItemRelation != null)
                            {
                                var fromItem = items.FirstOrDefault(obj => obj.Id == currentItemRelation.FromItemId);
                                var toItem = items.FirstOrDefault(obj => obj.Id == currentItemRelation.ToItemId);

                                if (fromItem != null && toItem != null)
                                {
                                    // Rows whose items are not both found keep ItemName unset,
                                    // which the default string ordering places before named rows.
                                    propItem.ItemName = fromItem.Name + " - " + toItem.Name;
                                }
                            }
                        }
                    }

                    // The same title string is passed as the row key here and used as the column
                    // name below; they must stay identical or the grid column will not find its
                    // values.
                    response.Data = ConvertDataTabletoString(properties.OrderBy(obj => obj.ItemName).ToList(),
                                                            String.IsNullOrEmpty(MetaitemRelationName) ? SystemMetaItems.ItemRelation.ToString() : MetaitemRelationName);
                    // The three column names line up with the three keys ConvertDataTabletoString
                    // writes into each row: "Id", the title, and "Value".
                    response.Columns = new List<ItemObjectColumn>();
                    response.Columns.Add(new ItemObjectColumn { Name = "Id", isKey = true });
                    response.Columns.Add(new ItemObjectColumn { Name = String.IsNullOrEmpty(MetaitemRelationName) ? SystemMetaItems.ItemRelation.ToString() : MetaitemRelationName, isKey = false });
                    response.Columns.Add(new ItemObjectColumn { Name = "Value", isKey = false });

                }

                // Reached on both the found and not-found paths, so Success does not imply that
                // Data is filled.
                response.StatusCode = StatusCode.Success;
            }
            catch (Exception ex)
            {
                // Unlike the other public methods, this one logs the exception and uses
                // ResponseWithErrorMessage as the message prefix.
                Logger.Error(ex);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// To ConvertDataTabletoString
        /// </summary>
        /// <param name="inUsePropertyList">inUsePropertyList</param>
        /// <returns></returns>
        private string ConvertDataTabletoString(IList<PropertyDto> inUsePropertyList, string columnName)
        {
            // Each PropertyDto becomes a dictionary keyed "Id", columnName and "Value", and the
            // list is serialized with GetJsonString. columnName has to differ from "Id" and
            // "Value", otherwise Dictionary.Add throws ArgumentException for a duplicate key.
            List<Dictionary<string, object>> valueList = new List<Dictionary<string, object>>();
            Dictionary<string, object> item;
            foreach (PropertyDto obj in inUsePropertyList)
            {
                item = new Dictionary<string, object>();
                item.Add("Id", obj.Id);
                item.Add(columnName, obj.ItemName);
                // Only the exact lower-case strings "true" and "false" are replaced by the
                // localized True_Value and False_Value texts; "True" or "FALSE" pass through
                // unchanged, and a null value also takes the last branch and is stored as null.
                if (Convert.ToString(obj.Value) == "true")
                {
                    item.Add("Value", Resource.True_Value);
                }
                else if (Convert.ToString(obj.Value) == "false")
                {
                    item.Add("Value", Resource.False_Value);
                }
                else
                {
                    item.Add("Value", obj.Value);

                }

                valueList.Add(item);
            }

            return GetJsonString(valueList);
        }


        /// <summary>
        /// Creates a property on a meta item relation: validates, builds the entity, saves it and
        /// its words in one RunInTransaction call, then adds the property with its default value to
        /// every existing item relation of that meta item relation.
        /// </summary>
        public MetaItemRelationPropertyCRUDResponse Post(MetaItemRelationPropertyPostRequest request)
        {
            MetaItemRelationPropertyCRUDResponse response = new MetaItemRelationPropertyCRUDResponse();

            try
            {
                if (ValidatePostRequest(request, response))
                {
                    // The entity is built before the transaction, so its Sequence is the next
                    // number as seen at this moment.
                    MetaItemRelationProperty repoProperty = PrepareMetaItemRelationPropertyEntity(request);

                    // The entity insert and all five word inserts run in the same RunInTransaction
                    // call.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        CreateMetaItemRelationProperty(request, repoProperty);
                    });

                    // Id is filled in by the repository Add; if it is still 0 the response keeps
                    // no StatusCode and no message.
                    if (repoProperty.Id > 0)
                    {
                        response.Id = repoProperty.Id;
                        response.StatusCode = StatusCode.Success;
                        response.StatusMessage = Resource.MIRelationPropertyCreatedSuccessMessage;
                        //Add the metaitemrelationproperty to all exisiting item's itemrelation
                        AddMetaItemRelationPropertyToItems(repoProperty.Id, repoProperty.MetaItemRelationId);

                    }
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Shared by Post and CopyMetaItemRelationProperties. Empty name, short name, display name
        /// and description are skipped by AddMetaItemRelationPropertyWord, while the default value
        /// step picks word or object storage from repoProperty.ValueType.
        /// </summary>
        private void CreateMetaItemRelationProperty(MetaItemRelationPropertyPostRequest request, MetaItemRelationProperty repoProperty)
        {
            // Must come first: the word rows below need the Id that this insert assigns to
            // repoProperty.
            _metaItemRelationPropertyRepository.Add(repoProperty);

            //Saving Property name
            AddMetaItemRelationPropertyWord(request.Name, repoProperty.Id, WordPurpose.Name);

            //Saving Property short name
            AddMetaItemRelationPropertyWord(request.ShortName, repoProperty.Id, WordPurpose.ShortName);

            //Saving Property display name
            AddMetaItemRelationPropertyWord(request.DisplayName, repoProperty.Id, WordPurpose.DisplayName);

            //Saving Property description
            AddMetaItemRelationPropertyWord(request.Description, repoProperty.Id, WordPurpose.Description);

            //Saving Property default value
            AddMetaItemRelationPropertyValueWord(request.DefaultObjectItemIds, request.DefaultWordValue, repoProperty);

        }

        /// <summary>
        /// Updates a property: the value type may change only while no item relation uses the
        /// property; ValueMetaItemId, IsMandatory and CategoryId are overwritten; changed words and
        /// the default are replaced inside one RunInTransaction call; afterwards item relation
        /// values that still equal the old default are moved to the new one.
        /// </summary>
        public MetaItemRelationPropertyCRUDResponse Put(MetaItemRelationPropertyPutRequest request)
        {
            MetaItemRelationPropertyCRUDResponse response = new MetaItemRelationPropertyCRUDResponse();

            try
            {
                // ValidatePutRequest validates a copied post request, so the clearing of
                // DefaultWordValue or DefaultObjectItemIds it performs touches only that copy;
                // this request keeps both fields and AddMetaItemRelationPropertyValueWord later
                // picks the one that matches the stored type.
                if (ValidatePutRequest(request, response))
                {
                    // The row was already loaded once during validation; it is loaded again here
                    // to be edited.
                    MetaItemRelationProperty repoProperty = _metaItemRelationPropertyRepository.GetById(request.Id);
                    // Enum.Parse accepts either a member name or a numeric string, and it is
                    // case-sensitive; an unknown name throws here and ends in the catch as Error.
                    if (repoProperty.ValueType != (int)Enum.Parse(typeof(MetaItemPropertyValueType), request.ValueType))
                    {
                        // The requested type name is passed, so existing item values are judged by
                        // the rules of the new type (object ids versus words) against the old
                        // defaults.
                        bool isPropertyInUse = IsPropertyInUse(repoProperty, request.ValueType);
                        if (!isPropertyInUse)
                        {
                            repoProperty.ValueType = (int)Enum.Parse(typeof(MetaItemPropertyValueType), request.ValueType);
                        }
                        else
                        {
                            // "300" is written as a literal, not through StatusCode, and the early
                            // return happens before any write, so nothing about the property
                            // changes.
                            response.StatusCode = "300";
                            response.StatusMessage = Resource.MetaItemRelationPropertyIsInUse;
                            return response;
                        }

                    }
                    // The value meta item is replaced whenever it differs, including being set to
                    // null.
                    if (repoProperty.ValueMetaItemId != request.ValueMetaItemId)
                    {
                        repoProperty.ValueMetaItemId = request.ValueMetaItemId;
                    }

                    repoProperty.IsMandatory = request.IsMandatory;


                    // A CategoryId of 0 means no category: 0 becomes null, 5 stays 5 and null
                    // stays null, the same rule PrepareMetaItemRelationPropertyEntity uses.
                    int? categoryId = request.CategoryId;
                    if (request.CategoryId.HasValue)
                    {
                        if (request.CategoryId.Value == 0)
                        {
                            categoryId = null;
                        }
                    }
                    if (repoProperty.CategoryId != categoryId)
                    {
                        repoProperty.CategoryId = categoryId;
                    }


                    // Assigned inside the lambda so the old default read during the transaction is
                    // still available after it for propagation.
                    string previousDefaultValue = string.Empty;
                    TenantDbContext.RunInTransaction(() =>
                    {
                        // Saves the ValueType, ValueMetaItemId, IsMandatory and CategoryId changes
                        // made above before the words are touched.
                        _metaItemRelationPropertyRepository.Update(repoProperty);

                        //Updating Property Name
                        UpdateMetaItemRelationPropertyWord(request.Name, request.Id, WordPurpose.Name);

                        //Updating Property Short Name
                        UpdateMetaItemRelationPropertyWord(request.ShortName, request.Id, WordPurpose.ShortName);

                        //Updating Property Description
                        UpdateMetaItemRelationPropertyWord(request.Description, request.Id, WordPurpose.Description);

                        //Updating Property Display Name
                        UpdateMetaItemRelationPropertyWord(request.DisplayName, request.Id, WordPurpose.DisplayName);

                        //Update Property Default Value
                        previousDefaultValue = UpdateMetaItemRelationPropertyValueWord(request, repoProperty);
                    });

                    // Runs outside the transaction; it logs and swallows its own exceptions, so
                    // Put reports success even when some item relations were not updated.
                    UpdateItemRelationPropertyValueWord(repoProperty.MetaItemRelationId, request.Id, repoProperty, previousDefaultValue);

                    response.Id = repoProperty.Id;
                    response.StatusCode = StatusCode.Success;
                    response.StatusMessage = Resource.MIRelationPropertyupdatedSuccessMessage;
                }
            }
            catch (Exception ex)
            {
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Soft-deletes a property: after checking the Id, it refuses when any item relation holds
        /// a value other than the default; otherwise it marks the property and all its item
        /// relation property rows Deleted in one RunInTransaction call.
        /// </summary>
        public MetaItemRelationPropertyCRUDResponse Delete(MetaItemRelationPropertyDeleteRequest request)
        {
            MetaItemRelationPropertyCRUDResponse response = new MetaItemRelationPropertyCRUDResponse();

            try
            {
                // This overload of ValidateRequest checks that the property itself exists.
                if (ValidateRequest(request, response))
                {
                    var repoProperty = _metaItemRelationPropertyRepository.GetById(request.Id);

                    // On refusal the helper sets StatusCode Error and the in-use message; on
                    // success it sets StatusCode to null, which the Success below replaces.
                    if (ValidateDeleteIfNotUsedInItem(request, repoProperty.MetaItemRelationId, response))
                    {


                        TenantDbContext.RunInTransaction(() =>
                        {
                            // The row is not removed; its status JSON is rewritten through
                            // AppendAndGetEntityStatusJson with EntityStatus.Deleted, and Update
                            // saves it.
                            repoProperty.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, repoProperty.Status);
                            _metaItemRelationPropertyRepository.Update(repoProperty);

                            // Only the ItemRelationProperty rows are marked; their value word rows
                            // are left as they are.
                            DeleteItemRelationProperties(repoProperty.Id);
                        });

                        response.StatusCode = StatusCode.Success;
                        response.StatusMessage = Resource.MIRelationPropertydeletedSuccessMessage;
                    }

                    // Set on both the deleted and the refused path.
                    response.Id = repoProperty.Id;
                }


            }
            catch (Exception ex)
            {
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Marks every item relation property of the given meta item relation property as Deleted,
        /// with no existence or in-use check and outside any transaction; request.Id is the meta
        /// item relation property Id and that property itself stays active.
        /// </summary>
        public MetaItemRelationPropertyCRUDResponse Delete(MetaItemRelationPropertyInUseDeleteRequest request)
        {
            MetaItemRelationPropertyCRUDResponse response = new MetaItemRelationPropertyCRUDResponse();
            try
            {
                DeleteItemRelationProperties(request.Id);
                response.Id = request.Id;
                response.StatusCode = StatusCode.Success;
                response.StatusMessage = Resource.InUsePropertyDeletedSuccessMessage;

            }
            catch (Exception exc)
            {

                Logger.Error(exc);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + exc.Message;
                return response;
            }

            return response;
        }

        /// <summary>
        /// Recreates every property of one meta item relation on another by reading DTOs through
        /// the list Get and feeding each into the same creation path as Post, but without
        /// validation, a transaction or propagation to item relations; CategoryId is not carried
        /// over.
        /// </summary>
        public void CopyMetaItemRelationProperties(int newMetaItemRelationId, int CopiedMetaItemRelationId)
        {
            var request = new MetaItemRelationPropertyListRequest();
            { request.Id = CopiedMetaItemRelationId; };

            // The list arrives ordered by Name and each copy is saved before the next Sequence is
            // computed, so copies get fresh Sequence numbers in name order instead of the source
            // values. If the list Get failed, this can be null and the loop throws to the caller,
            // as this method has no catch.
            var oldeMataItemRelationProperties = this.Get(request).MetaItemRelationProperties;
            foreach (var prop in oldeMataItemRelationProperties)
            {
                var postRequest = new MetaItemRelationPropertyPostRequest
                {
                    Name = prop.Name,
                    ShortName = prop.ShortName,
                    DisplayName = prop.DisplayName,
                    Description = prop.Description,
                    IsMandatory = prop.IsMandatory,
                    MetaItemRelationId = newMetaItemRelationId,
                    ValueType = prop.ValueType,
                    PropertyValueType = (MetaItemPropertyValueType)Enum.Parse(typeof(MetaItemPropertyValueType), prop.ValueType),
                    ValueMetaItemId = prop.ValueMetaItemId,
                    DefaultWordValue = prop.DefaultWordValue,
                    DefaultObjectItemIds = prop.DefaultObjectItemIds,
                };

                // Sequence is read from the new relation each time, after the previous copy was
                // inserted.
                MetaItemRelationProperty repoProperty = PrepareMetaItemRelationPropertyEntity(postRequest);
                CreateMetaItemRelationProperty(postRequest, repoProperty);
            }
        }

        /// <summary>
        /// Allows a delete when the item relation property query returns no rows; when rows exist,
        /// the full in-use comparison decides. request.Id, the property Id, is what is passed to
        /// GetIRPropertiesByMetaitemRelationId.
        /// </summary>
        private bool ValidateDeleteIfNotUsedInItem(MetaItemRelationPropertyDeleteRequest request, int metaItemRelationId, MetaItemRelationPropertyCRUDResponse response)
        {
            var properties = _itemRelationPropertyRepository.GetIRPropertiesByMetaitemRelationId(request.Id).ToList();

            if (properties.Count > 0)
            {
                // Passing both Ids makes AreMetaItemRelationPropertiesInUse check just this
                // property.
                if (AreMetaItemRelationPropertiesInUse(metaItemRelationId, request.Id))
                {
                    response.StatusCode = StatusCode.Error;
                    response.StatusMessage = string.Format(Resource.MetaItemRelationPropertyIsInUse, SystemMetaItems.MetaItemRelationProperty);
                    return false;
                }
            }
            // Clearing StatusCode lets Delete set Success without a leftover value.
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// To InitializeRepositories
        /// </summary>
        /// <returns></returns>
        private bool InitializeRepositories()
        {
            // Without a context nothing is created and the fields stay null.
            if (TenantDbContext == null)
            {
                return false;
            }

            _metaItemRelationPropertyRepository = new MetaItemRelationPropertyRepository(TenantDbContext);
            _metaItemRelationPropertyWordRepository = new MetaItemRelationPropertyWordRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _metaItemRelationRepository = new MetaItemRelationRepository(TenantDbContext);
            _metaItemWordRepository = new MetaItemWordRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
            _metaItemEnterprisePerspectiveRepository = new MetaItemEnterprisePerspectiveRepository(TenantDbContext);
            _enterprisePerspectiveRepository = new EnterprisePerspectiveRepository(TenantDbContext);
            _itemRelationPropertyRepository = new ItemRelationPropertyRepository(TenantDbContext);
            _itemRelationPropertyWordRepository = new ItemRelationPropertyWordRepository(TenantDbContext);
            _itemWordRepository = new ItemWordRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            return true;
        }

        #region Get
        /// <summary>
        /// To ValidateGetRequest
        /// </summary>
        /// <param name="request">MetaItemRelationPropertyRequest</param>
        /// <returns></returns>
        private bool ValidateGetPropertyRequest(MetaItemRelationPropertyRequest request, MetaItemRelationPropertyResponse response)
        {
            // BadRequest is set up front so both failure branches carry it; the success path
            // resets it to null.
            response.StatusCode = StatusCode.BadRequest; ;
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else if (!IsMetaItemRelationPropertyExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItemRelationProperty);
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// To ValidateGetPopertyListRequest
        /// </summary>
        /// <param name="request">MetaItemRelationPropertyListRequest</param>
        /// <returns></returns>
        private bool ValidateGetPopertyListRequest(MetaItemRelationPropertyListRequest request, MetaItemRelationPropertiesResponse response)
        {

            // Unlike ValidateGetPropertyRequest, this validator leaves StatusCode untouched on
            // failure.
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else if (!IsMetaItemRelationExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "MetaItemRelation");
                return false;
            }

            return true;
        }

        #endregion

        #region Post

        private bool ValidatePostRequest(MetaItemRelationPropertyPostRequest request, MetaItemRelationPropertyCRUDResponse response)
        {

            // Name and ValueType are required on create; ShortName, DisplayName and Description
            // are optional and skipped when empty.
            if (request.MetaItemRelationId <= 0 || string.IsNullOrEmpty(request.Name) || string.IsNullOrEmpty(request.ValueType))
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else if (!IsMetaItemRelationExists(request.MetaItemRelationId))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "MetaItemRelation");
                return false;
            }

            // Property Id 0 is passed so the duplicate check compares against the relation's
            // properties without excluding any saved one.
            return ValidatePostAndPutRequest(request, response, true);
        }

        /// <summary>
        /// Returns false when another property of the same meta item relation already has the name,
        /// comparing lower-cased text: an existing "Owner" blocks "owner". Each sibling costs a
        /// word lookup, and a sibling without a Name word is compared as an empty string.
        /// </summary>
        private bool CheckForDuplicateName(int metaItemRelationId, int metaItemRelationPropertyId, string name)
        {
            var repoMetaitemRelationProperties = _metaItemRelationPropertyRepository.GetMIRelationPropertiesExceptProperty(metaItemRelationId, metaItemRelationPropertyId).ToList();
            foreach (var metaitemRelationProperty in repoMetaitemRelationProperties)
            {
                string currentName = GetMetaItemRelationPropertyWordValue(metaitemRelationProperty.Id, WordPurpose.Name);
                // ToLower uses the current culture; a null name throws NullReferenceException
                // here, which the calling public method reports as Error.
                if (currentName.ToLower().Equals(name.ToLower()))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Put

        /// <summary>
        /// Shared checks for create and update; it also mutates the request so only one kind of
        /// default is kept: object value types lose DefaultWordValue, all other types lose
        /// DefaultObjectItemIds.
        /// </summary>
        private bool ValidatePostAndPutRequest(MetaItemRelationPropertyPostRequest request, MetaItemRelationPropertyCRUDResponse response, bool IsPostRequest, int metaItemRelationPropertyId = 0)
        {
            // metaItemRelationPropertyId excludes the property being edited, so an unchanged name
            // on Put is not reported as its own duplicate.
            if (!CheckForDuplicateName(request.MetaItemRelationId, metaItemRelationPropertyId, request.Name))
            {
                response.StatusMessage = Resource.MIRelationProperty_SameName_ValidationMessage;
                return false;
            }

            int val;
            // Only numeric strings are range-checked: a number such as "99" that matches no member
            // is rejected here, while a non-numeric unknown name reaches Enum.Parse below and
            // throws ArgumentException into the caller's catch.
            if (int.TryParse(request.ValueType, out val))
            {
                if (!Enum.IsDefined(typeof(MetaItemPropertyValueType), val))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, "ValueType"); ;
                    return false;
                }
            }

            MetaItemPropertyValueType valueType = (MetaItemPropertyValueType)Enum.Parse(typeof(MetaItemPropertyValueType), request.ValueType);
            // Object value types must point at an existing value meta item, and their default
            // items are checked for existence.
            if (GetObjectPropertyValueTypes().Contains((int)valueType))
            {
                if (request.ValueMetaItemId is null)
                {
                    response.StatusMessage = string.Format(Resource.MandatoryFieldMessage, "Value MetaItem");
                    return false;
                }
                if (request.ValueMetaItemId.HasValue)
                {
                    if (!IsMetaItemExists(request.ValueMetaItemId.Value))
                    {
                        response.StatusMessage = string.Format(Resource.RecordNotFound, "Value MetaItem");
                        return false;
                    }
                }

                // Object types store their default as item ids, so any word default sent with them
                // is discarded.
                request.DefaultWordValue = string.Empty;
                if (!string.IsNullOrEmpty(request.DefaultObjectItemIds))
                {
                    // Only entries with an Id above 0 are checked; entries with Id 0 or less are
                    // ignored here and also do not count as a default when saving.
                    var objDefualtitems = GetDeserializedObjectItems(request.DefaultObjectItemIds);
                    if (objDefualtitems != null && objDefualtitems.Count() > 0)
                    {
                        foreach (var objDefualtitem in objDefualtitems.Where(w => w.Id > 0))
                        {
                            if (!IsItemExists(objDefualtitem.Id))
                            {
                                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                                return false;
                            }
                        }
                    }
                }
            }
            else
            {
                // Word types store no object ids, so any that were sent are dropped.
                request.DefaultObjectItemIds = string.Empty;
            }

            return true;
        }



        /// <summary>
        /// Checks the Id and that the row exists, then copies the editable fields into a post
        /// request and runs the shared checks on that copy with the property's own Id excluded from
        /// the duplicate name search.
        /// </summary>
        private bool ValidatePutRequest(MetaItemRelationPropertyPutRequest request, MetaItemRelationPropertyCRUDResponse response)
        {

            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            var repoProperty = _metaItemRelationPropertyRepository.GetById(request.Id);
            if (repoProperty == null)
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItemRelationProperty);
                return false;
            }

            MetaItemRelationPropertyPostRequest MetaitemRelationPostRequest = new MetaItemRelationPropertyPostRequest();
            {
                MetaitemRelationPostRequest.Name = request.Name;
                MetaitemRelationPostRequest.Description = request.Description;
                MetaitemRelationPostRequest.ValueMetaItemId = request.ValueMetaItemId;
                MetaitemRelationPostRequest.ValueType = request.ValueType;
                MetaitemRelationPostRequest.IsMandatory = request.IsMandatory;
                MetaitemRelationPostRequest.DefaultWordValue = request.DefaultWordValue;
                MetaitemRelationPostRequest.DefaultObjectItemIds = request.DefaultObjectItemIds;
                // Taken from the stored row, so the duplicate name check runs against the
                // property's own meta item relation.
                MetaitemRelationPostRequest.MetaItemRelationId = repoProperty.MetaItemRelationId;
            };

            // The copy is what gets its default fields cleared; the Put request itself is not
            // changed by this call.
            if (!ValidatePostAndPutRequest(MetaitemRelationPostRequest, response, false, request.Id))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Delete

        /// <summary>
        /// Checks the property Id for Delete: positive and present in the repository.
        /// </summary>
        private bool ValidateRequest(MetaItemRelationPropertyDeleteRequest request, MetaItemRelationPropertyCRUDResponse response)
        {
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else if (!IsMetaItemRelationPropertyExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItemRelationProperty);
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// To ValidateRequest
        /// </summary>
        /// <param name="request">MetaItemRelationPropertyByNameRequest</param>
        /// <param name="response">MetaItemRelationPropertyResponse</param>
        /// <returns></returns>
        private bool ValidateRequest(MetaItemRelationPropertyByNameRequest request, MetaItemRelationPropertyResponse response)
        {
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else if (!IsMetaItemRelationExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "MetaItem");
                return false;
            }

            return true;
        }

        #region ExistValidation
        /// <summary>
        /// To IsMetaItemExists
        /// </summary>
        /// <param name="metaItemId">metaItemId</param>
        /// <returns></returns>
        private bool IsMetaItemExists(int metaItemId)
        {
            // Builds a single equality predicate on Id and asks the repository whether any row
            // matches.
            IFieldPredicate predicateMetaItem = Predicates.Field<MetaItem>(p => p.Id, Operator.Eq, metaItemId);
            return _metaItemRepository.Exists(predicateMetaItem);
        }

        /// <summary>
        /// To IsMetaItemRelationExists
        /// </summary>
        /// <param name="metaItemRelationId">metaItemRelationId</param>
        /// <returns></returns>
        private bool IsMetaItemRelationExists(int metaItemRelationId)
        {
            // Same single-field Id predicate, against meta item relations.
            IFieldPredicate predicateMetaItemRelation = Predicates.Field<MetaItemRelation>(p => p.Id, Operator.Eq, metaItemRelationId);
            return _metaItemRelationRepository.Exists(predicateMetaItemRelation);
        }

        /// <summary>
        /// To IsSenseMetaItem
        /// </summary>
        /// <param name="metaItemId">metaItemId</param>
        /// <returns></returns>
        private bool IsSenseMetaItem(int metaItemId)
        {
            // True when GetListOfSenseMetaitems returns at least one row for the meta item.
            bool isSenseMetaItem = false;
            if (_enterprisePerspectiveRepository.GetListOfSenseMetaitems(metaItemId).Count() > 0)
            {
                isSenseMetaItem = true;
            }
            return isSenseMetaItem;
        }

        /// <summary>
        /// To IsMetaItemRelationPropertyExists
        /// </summary>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <returns></returns>
        private bool IsMetaItemRelationPropertyExists(int metaItemRelationPropertyId)
        {
            // Same single-field Id predicate, against meta item relation properties.
            IFieldPredicate predicateMetaItemRelationProperty = Predicates.Field<MetaItemRelationProperty>(p => p.Id, Operator.Eq, metaItemRelationPropertyId);
            return _metaItemRelationPropertyRepository.Exists(predicateMetaItemRelationProperty);
        }

        #endregion

        #region PropertyValues

        /// <summary>
        /// To AddMetaItemRelationPropertyValueWord
        /// </summary>
        /// <param name="DefaultObjectItemIds">DefaultObjectItemIds</param>
        /// <param name="DefaultWordValue">DefaultWordValue</param>
        /// <param name="repoMetaItemRelationProperty">repoMetaItemRelationProperty</param>
        private void AddMetaItemRelationPropertyValueWord(string DefaultObjectItemIds, string DefaultWordValue, MetaItemRelationProperty repoMetaItemRelationProperty)
        {
            // Saves the default value in the storage that matches the property's stored ValueType.
            // Object types always get a row, whose ObjectItemId is empty when no id was given or
            // none of the given ids is above 0; word types get a row only when the text is not
            // empty.
            MetaItemPropertyValueType valueType = (MetaItemPropertyValueType)repoMetaItemRelationProperty.ValueType;
            if (GetObjectPropertyValueTypes().Contains((int)valueType))
            {
                if (string.IsNullOrEmpty(DefaultObjectItemIds))
                {
                    DefaultObjectItemIds = string.Empty;
                }
                else
                {
                    var dflObjItems = GetDeserializedObjectItems(DefaultObjectItemIds);
                    // For example, an input whose items all have Id 0 is stored as an empty string
                    // rather than as a list of unusable ids.
                    if (!dflObjItems.Any(a => a.Id > 0))
                    {
                        DefaultObjectItemIds = string.Empty;
                    }
                }
                AddMetaItemRelationPropertyValueWord(DefaultObjectItemIds, repoMetaItemRelationProperty.Id, WordPurpose.PropertyDefaultValue, true);
            }
            else
            {
                if (string.IsNullOrEmpty(DefaultWordValue))
                {
                    // An empty default word ends in no row at all, because
                    // AddMetaItemRelationPropertyWord skips empty values.
                    DefaultWordValue = string.Empty;
                }
                AddMetaItemRelationPropertyValueWord(DefaultWordValue, repoMetaItemRelationProperty.Id, WordPurpose.PropertyDefaultValue, false);
            }
        }

        /// <summary>
        /// To AddMetaItemRelationPropertyValueWord
        /// </summary>
        /// <param name="wordValue">wordValue</param>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <param name="wordPurpose">wordPurpose</param>
        /// <param name="IsObjectValueType">IsObjectValueType</param>
        private void AddMetaItemRelationPropertyValueWord(string wordValue, int metaItemRelationPropertyId, WordPurpose wordPurpose, bool IsObjectValueType)
        {
            // Object defaults are stored as the raw id string in ObjectItemId with WordId null, so
            // no Word row is created for them.
            if (IsObjectValueType)
            {
                _metaItemRelationPropertyWordRepository.Add(new MetaItemRelationPropertyWord
                {
                    MetaItemRelationPropertyId = metaItemRelationPropertyId,
                    WordId = null,
                    ObjectItemId = wordValue,
                    WordPurpose = (int)wordPurpose,
                    Status = GetWordStatusJson(WordStatus.Created)
                });
            }
            else
            {
                // Word defaults go through the same path as names, so an empty value writes
                // nothing.
                AddMetaItemRelationPropertyWord(wordValue, metaItemRelationPropertyId, wordPurpose);
            }
        }

        /// <summary>
        /// To UpdateMetaItemRelationPropertyValueWord
        /// </summary>
        /// <param name="request">request</param>
        /// <param name="repoMetaItemRelationProperty">repoMetaItemRelationProperty</param>
        /// <returns></returns>
        private string UpdateMetaItemRelationPropertyValueWord(MetaItemRelationPropertyPutRequest request, MetaItemRelationProperty repoMetaItemRelationProperty)
        {

            // Replaces the default value row and returns the old default as text or id string so
            // Put can find item relations that still carry it. ValueType has already been set to
            // the requested type, so after a type change the old value is read from the field that
            // matches the new type.
            string previousDefaultValue = string.Empty;

            // Only the first row returned for the PropertyDefaultValue purpose is replaced.
            var MetaItemRelationPropertyWord = _metaItemRelationPropertyWordRepository.GetMIRelationPropertyWord(repoMetaItemRelationProperty.Id, (int)WordPurpose.PropertyDefaultValue).FirstOrDefault();
            if (MetaItemRelationPropertyWord != null)
            {
                MetaItemPropertyValueType valueType = (MetaItemPropertyValueType)repoMetaItemRelationProperty.ValueType;
                if (GetObjectPropertyValueTypes().Contains((int)valueType))
                {
                    previousDefaultValue = MetaItemRelationPropertyWord.ObjectItemId;
                }
                else
                {
                    // A word row without a WordId, or one whose Word is missing, leaves the
                    // previous default as an empty string.
                    if (MetaItemRelationPropertyWord.WordId.HasValue)
                    {
                        var word = _wordRepository.GetById(MetaItemRelationPropertyWord.WordId.Value);
                        if (word != null)
                        {
                            previousDefaultValue = word.Value;
                        }
                    }
                }

                // The old row is kept with Deleted added to its status.
                MetaItemRelationPropertyWord.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, MetaItemRelationPropertyWord.Status);
                _metaItemRelationPropertyWordRepository.Update(MetaItemRelationPropertyWord);
            }


            // A new default row is added on every Put, even when the value did not change.
            AddMetaItemRelationPropertyValueWord(request.DefaultObjectItemIds, request.DefaultWordValue, repoMetaItemRelationProperty);

            return previousDefaultValue;
        }
        #endregion


        #region Property words

        /// <summary>
        /// Adds 1 to the Sequence of the first row GetMIRPropertyNextSequenceNo returns: a returned
        /// Sequence of 4 gives 5, and no row gives 1.
        /// </summary>
        private int GetMIRelationPropertyNextSequence(int metaItemRelationId)
        {
            MetaItemRelationProperty metaItemRelationPoperty =
                _metaItemRelationPropertyRepository.GetMIRPropertyNextSequenceNo(metaItemRelationId).FirstOrDefault();

            int nextSequence = (metaItemRelationPoperty != null ? metaItemRelationPoperty.Sequence : 0) + 1;
            return nextSequence;
        }

        /// <summary>
        /// To AddMetaItemRelationPropertyWord
        /// </summary>
        /// <param name="wordValue">wordValue</param>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <param name="wordPurpose">wordPurpose</param>
        private void AddMetaItemRelationPropertyWord(string wordValue, int metaItemRelationPropertyId, WordPurpose wordPurpose)
        {
            // Null or empty values write nothing; otherwise CreateUpdateWord supplies a WordId
            // tagged as a MetaItemRelationProperty word and a link row with Created status is
            // added.
            if (!string.IsNullOrEmpty(wordValue))
            {
                _metaItemRelationPropertyWordRepository.Add(new MetaItemRelationPropertyWord
                {
                    MetaItemRelationPropertyId = metaItemRelationPropertyId,
                    WordId = CreateUpdateWord(wordValue, (int)SemanticWord.MetaItemRelationProperty, _wordRepository),
                    ObjectItemId = null,
                    WordPurpose = (int)wordPurpose,
                    Status = GetWordStatusJson(WordStatus.Created)
                }); ;
            }
        }

        /// <summary>
        /// To UpdateMetaItemRelationPropertyWord
        /// </summary>
        /// <param name="wordValue">wordValue</param>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <param name="wordPurpose">wordPurpose</param>
        private void UpdateMetaItemRelationPropertyWord(string wordValue, int metaItemRelationPropertyId, WordPurpose wordPurpose)
        {
            // Replaces the word only when the stored text differs (case-sensitive). A stored
            // "Owner" with a request of "" marks the old row Deleted and adds nothing, which
            // clears the field; no stored row with a null request also reaches the replace step,
            // but there is nothing to mark and nothing is added.
            if (!GetMetaItemRelationPropertyWordValue(metaItemRelationPropertyId, wordPurpose).Equals(wordValue))
            {
                DeleteAndAddMetaItemRelationPropertyWord(wordValue, metaItemRelationPropertyId, wordPurpose);
            }
        }


        /// <summary>
        /// To GetMetaItemRelationPropertyWordValue
        /// </summary>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <param name="wordPurpose">wordPurpose</param>
        /// <returns></returns>
        public string GetMetaItemRelationPropertyWordValue(int metaItemRelationPropertyId, WordPurpose wordPurpose)
        {
            // Returns an empty string when no link row exists; the link row is expected to carry a
            // WordId, so it suits text purposes, not an object default row whose WordId is null.
            string metaItemRelationPropertyWord = string.Empty;
            MetaItemRelationPropertyWord repoMIRelationPropertyWord = GetMetaItemRelationPropertyWord(metaItemRelationPropertyId, wordPurpose);
            if (repoMIRelationPropertyWord != null)
            {
                metaItemRelationPropertyWord = _wordRepository.GetById(repoMIRelationPropertyWord.WordId.Value).Value;
            }
            return metaItemRelationPropertyWord;
        }

        /// <summary>
        /// To DeleteAndAddMetaItemRelationPropertyWord
        /// </summary>
        /// <param name="wordValue">wordValue</param>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <param name="wordPurpose">wordPurpose</param>
        private void DeleteAndAddMetaItemRelationPropertyWord(string wordValue, int metaItemRelationPropertyId, WordPurpose wordPurpose)
        {
            // The old link row is kept with Deleted added to its status before the new row is
            // added.
            MetaItemRelationPropertyWord repoMIRelationPropertyWord = GetMetaItemRelationPropertyWord(metaItemRelationPropertyId, wordPurpose);
            if (repoMIRelationPropertyWord != null)
            {
                repoMIRelationPropertyWord.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, repoMIRelationPropertyWord.Status);
                _metaItemRelationPropertyWordRepository.Update(repoMIRelationPropertyWord);
            }
            AddMetaItemRelationPropertyWord(wordValue, metaItemRelationPropertyId, wordPurpose);
        }
        #endregion


        #region MetaItemRelationProperty
        /// <summary>
        /// To GetMetaItemRelationProperties
        /// </summary>
        /// <param name="metaItemRelationId">metaItemRelationId</param>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <returns></returns>
        private IList<MetaItemRelationProperty> GetMetaItemRelationProperties(int metaItemRelationId, int metaItemRelationPropertyId = 0)
        {
            // A property Id of 0 returns every property of the meta item relation; any other value
            // uses GetMIRelationProperties with both Ids, which the in-use Get calls with a
            // relation Id of 0.
            IList<MetaItemRelationProperty> metaItemRelationProperties = new List<MetaItemRelationProperty>();

            if (metaItemRelationPropertyId.Equals(0))
            {
                metaItemRelationProperties = _metaItemRelationPropertyRepository.GetMetaItemRelationProperty(metaItemRelationId).ToList();
            }
            else
            {
                metaItemRelationProperties = _metaItemRelationPropertyRepository.GetMIRelationProperties(metaItemRelationId, metaItemRelationPropertyId).ToList();
            }

            return metaItemRelationProperties;
        }


        /// <summary>
        /// To MetaItemRelationPropertyIds
        /// </summary>
        /// <param name="metaItemRelationId">metaItemRelationId</param>
        /// <param name="checkMetaItemRelationPropertyIds">checkMetaItemRelationPropertyIds</param>
        /// <returns></returns>
        public List<int> GetMetaItemRelationPropertyIds(int metaItemRelationId, IList<int> checkMetaItemRelationPropertyIds)
        {
            // A null or empty filter returns every property Id of the relation; otherwise only Ids
            // present in both. For example, with properties 1, 2 and 3 and a filter of [2, 9] the
            // result is [2].
            List<int> metaitemRelationPropertyIds = new List<int>();

            if (checkMetaItemRelationPropertyIds != null && checkMetaItemRelationPropertyIds.Count > 0)
            {
                metaitemRelationPropertyIds = _metaItemRelationPropertyRepository.GetMetaItemRelationProperty(metaItemRelationId).Where(e => checkMetaItemRelationPropertyIds.Contains(e.Id)).Select(s => s.Id).ToList();
            }
            else
            {
                metaitemRelationPropertyIds = _metaItemRelationPropertyRepository.GetMetaItemRelationProperty(metaItemRelationId).Select(s => s.Id).ToList();
            }

            return metaitemRelationPropertyIds;
        }
        #region Mapping

        /// <summary>
        /// To MapMetaItemRelationPropertyDto
        /// </summary>
        /// <param name="repoMetaItemRelationProperties">repoMetaItemRelationProperties</param>
        /// <returns></returns>
        private IList<MetaItemRelationPropertyDto> MapMetaItemRelationProperties(IList<MetaItemRelationProperty> repoMetaItemRelationProperties, bool IncludeCategoryName)
        {
            // Maps each entity and sets IsPropertyInUse; any exception, including a null DTO from
            // a failed mapping, is logged and the whole result becomes null.
            try
            {
                IList<MetaItemRelationPropertyDto> metaItemRelationPropertyDtos = new List<MetaItemRelationPropertyDto>();
                foreach (MetaItemRelationProperty repoMetaItemRelationProperty in repoMetaItemRelationProperties)
                {
                    MetaItemRelationPropertyDto dto = MapMetaItemRelationProperty(repoMetaItemRelationProperty, IncludeCategoryName) as MetaItemRelationPropertyDto;
                    dto.IsPropertyInUse = IsPropertyInUse(repoMetaItemRelationProperty, dto.ValueType);
                    metaItemRelationPropertyDtos.Add(dto);
                }
                return metaItemRelationPropertyDtos;
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
                return null;
            }
        }

        /// <summary>
        /// To MapMetaItemRelationPropertyDto
        /// </summary>
        /// <param name="repoMetaitemRelationProperty">repoMetaitemRelationProperty</param>
        /// <returns></returns>
        private object MapMetaItemRelationProperty(MetaItemRelationProperty repoMetaitemRelationProperty, bool IncludeCategoryName = false)
        {
            // Returns object because the result varies: a MetaItemRelationPropertyDto normally, an
            // empty MetaItemRelationProperty entity for null input, and null after a logged
            // exception; callers cast with `as`, which turns both of the latter into null. Each
            // text word, the default value, the enterprise perspective and the optional category
            // cost separate repository reads.
            try
            {
                if (repoMetaitemRelationProperty is null)
                {
                    return new MetaItemRelationProperty();
                }

                MetaItemRelationPropertyWord repoMetaitemRelationPropertyWord = GetMetaItemRelationPropertyWord(repoMetaitemRelationProperty.Id, WordPurpose.Name);
                MetaItemRelationPropertyWord repoMetaitemRelationPropertyShortName = GetMetaItemRelationPropertyWord(repoMetaitemRelationProperty.Id, WordPurpose.ShortName);
                MetaItemRelationPropertyWord repoMetaitemRelationPropertyDescription = GetMetaItemRelationPropertyWord(repoMetaitemRelationProperty.Id, WordPurpose.Description);
                MetaItemRelationPropertyWord repoMetaitemRelationPropertyDisplayName = GetMetaItemRelationPropertyWord(repoMetaitemRelationProperty.Id, WordPurpose.DisplayName);
                string metaitemRelationPropertyWord = string.Empty;
                string metaitemRelationPropertyShortName = string.Empty;
                string metaitemRelationPropertyDescription = string.Empty;
                string metaitemRelationPropertyDisplayName = string.Empty;

                if (repoMetaitemRelationPropertyWord != null)
                {
                    // Only positive WordIds are resolved; otherwise the field stays an empty
                    // string.
                    if (repoMetaitemRelationPropertyWord.WordId.HasValue && repoMetaitemRelationPropertyWord.WordId > 0)
                    {
                        metaitemRelationPropertyWord = _wordRepository.GetById(repoMetaitemRelationPropertyWord.WordId.Value).Value;
                    }
                }

                if (repoMetaitemRelationPropertyShortName != null)
                {
                    if (repoMetaitemRelationPropertyShortName.WordId.HasValue && repoMetaitemRelationPropertyShortName.WordId > 0)
                    {
                        metaitemRelationPropertyShortName = _wordRepository.GetById(repoMetaitemRelationPropertyShortName.WordId.Value).Value;
                    }
                }

                if (repoMetaitemRelationPropertyDescription != null)
                {
                    if (repoMetaitemRelationPropertyDescription.WordId.HasValue && repoMetaitemRelationPropertyDescription.WordId > 0)
                    {
                        metaitemRelationPropertyDescription = _wordRepository.GetById(repoMetaitemRelationPropertyDescription.WordId.Value).Value;
                    }
                }

                if (repoMetaitemRelationPropertyDisplayName != null)
                {
                    if (repoMetaitemRelationPropertyDisplayName.WordId.HasValue && repoMetaitemRelationPropertyDisplayName.WordId > 0)
                    {
                        metaitemRelationPropertyDisplayName = _wordRepository.GetById(repoMetaitemRelationPropertyDisplayName.WordId.Value).Value;
                    }
                }

                string defaultWordValue = string.Empty;
                var objitems = new List<ObjectItemDto>();
                MetaItemRelationPropertyWord repoMetaitemRelationPropertyValue = GetMetaItemRelationPropertyWord(repoMetaitemRelationProperty.Id, WordPurpose.PropertyDefaultValue);
                string defaultObjectItemIds = string.Empty;
                if (repoMetaitemRelationPropertyValue != null)
                {
                    // Object types keep the raw id string and also expand it into items whose Name
                    // comes from each item's first Name word.
                    if (GetObjectPropertyValueTypes().Contains(repoMetaitemRelationProperty.ValueType))
                    {
                        objitems = GetDeserializedObjectItems(repoMetaitemRelationPropertyValue.ObjectItemId).ToList();
                        defaultObjectItemIds = repoMetaitemRelationPropertyValue.ObjectItemId;
                        foreach (var objItem in objitems)
                        {
                            ItemWord repoItemWordName = GetItemWord(objItem.Id, WordPurpose.Name);
                            if (repoItemWordName != null)
                            {
                                objItem.Name = _wordRepository.GetById(repoItemWordName.WordId).Value;
                            }
                        }
                    }
                    else if (repoMetaitemRelationPropertyValue.WordId.HasValue)
                    {
                        defaultWordValue = _wordRepository.GetById(repoMetaitemRelationPropertyValue.WordId.Value).Value;
                    }
                }


                int enterpriseId = 0;
                int? perspectiveId = null;
                // Both outputs stay 0 and null when there is no value meta item.
                GetEnterprisePerspectiveId(repoMetaitemRelationProperty.ValueMetaItemId, out enterpriseId, out perspectiveId);

                string categoryName = string.Empty;
                int? categoryMetaItemId = null;
                // The category is resolved only when requested; a CategoryId whose item is not
                // found makes itemCategory null, the next line throws, and the method returns
                // null.
                if (repoMetaitemRelationProperty.CategoryId.HasValue && IncludeCategoryName)
                {
                    var itemCategory = _itemRepository.GetById(repoMetaitemRelationProperty.CategoryId.Value);
                    categoryMetaItemId = itemCategory.MetaItemId;

                    // Takes the last Name word of the category item, while GetItemWord takes the
                    // first.
                    var itemCategoryWord = _itemWordRepository.GetWordByItemAndPurpose(repoMetaitemRelationProperty.CategoryId.Value, (int)WordPurpose.Name).LastOrDefault();
                    if (itemCategoryWord != null)
                    {
                        categoryName = _wordRepository.GetById(itemCategoryWord.WordId).Value;
                    }
                   
                }

                // A null ValueMetaItemId becomes 0, and ValueType is the enum name, which
                // Enum.GetName returns as null for a stored number that matches no member.
                return new MetaItemRelationPropertyDto
                {
                    Id = repoMetaitemRelationProperty.Id,
                    Name = metaitemRelationPropertyWord,
                    ShortName = metaitemRelationPropertyShortName,
                    Description = metaitemRelationPropertyDescription,
                    DisplayName = metaitemRelationPropertyDisplayName,
                    IsMandatory = repoMetaitemRelationProperty.IsMandatory,
                    MetaItemRelationId = repoMetaitemRelationProperty.MetaItemRelationId,
                    Sequence = repoMetaitemRelationProperty.Sequence,
                    ValueMetaItemId = repoMetaitemRelationProperty.ValueMetaItemId ?? 0,
                    ValueMetaItemEnterpriseId = enterpriseId,
                    ValueMetaItemPerspectiveId = perspectiveId,
                    ValueType = Enum.GetName(typeof(MetaItemPropertyValueType), repoMetaitemRelationProperty.ValueType),
                    DefaultWordValue = defaultWordValue,
                    Status = GetDtoListObject<StatusDto>(repoMetaitemRelationProperty.Status),
                    DefaultObjectItems = objitems,
                    DefaultObjectItemIds = defaultObjectItemIds,
                    CategoryId = repoMetaitemRelationProperty.CategoryId,
                    CategoryMetaItemId = categoryMetaItemId,
                    CategoryName = categoryName,
                };
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
                return null;
            }
        }

        /// <summary>
        /// To GetItemWord
        /// </summary>
        /// <param name="itemId">itemId</param>
        /// <param name="wordPurpose">wordPurpose</param>
        /// <returns></returns>
        public ItemWord GetItemWord(int itemId, WordPurpose wordPurpose)
        {
            // Returns the first word of the item with the given purpose, or null.
            return _itemWordRepository.GetWordByItemAndPurpose(itemId, (int)wordPurpose).FirstOrDefault();
        }

        /// <summary>
        /// To GetEnterprisePerspectiveId
        /// </summary>
        /// <param name="metaItemId">metaItemId</param>
        /// <param name="enterpriseId">enterpriseId</param>
        /// <param name="perspectiveId">perspectiveId</param>
        private void GetEnterprisePerspectiveId(int? metaItemId, out int enterpriseId, out int? perspectiveId)
        {
            // Outputs are set only when the meta item has an enterprise perspective with a
            // positive host enterprise and a perspective Id; host 7 with no perspective still
            // yields 0 and null.
            enterpriseId = 0;
            perspectiveId = null;
            if (metaItemId.HasValue)
            {
                var repoMetaItemEnterprisePerspective = _metaItemEnterprisePerspectiveRepository.GetEnterprisePerspectiveByMetaItem(metaItemId.Value).FirstOrDefault();
                if (repoMetaItemEnterprisePerspective != null)
                {
                    var repoEnterprisePerspective = _enterprisePerspectiveRepository.GetById(repoMetaItemEnterprisePerspective.EnterprisePerspectiveId);
                    if (repoEnterprisePerspective != null && repoEnterprisePerspective.HostEnterpriseId > 0)
                    {
                        if (repoEnterprisePerspective.PerspectiveId.HasValue)
                        {
                            perspectiveId = repoEnterprisePerspective.PerspectiveId;
                            enterpriseId = repoEnterprisePerspective.HostEnterpriseId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To GetMetaItemRelationPropertyWord
        /// </summary>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <param name="wordPurpose">wordPurpose</param>
        /// <returns></returns>
        private MetaItemRelationPropertyWord GetMetaItemRelationPropertyWord(int metaItemRelationPropertyId, WordPurpose wordPurpose)
        {
            // Returns the first link row with that purpose for the property, or null.
            return _metaItemRelationPropertyWordRepository.GetMIRelationPropertyWord(metaItemRelationPropertyId, (int)wordPurpose).FirstOrDefault();
        }

        #endregion


        /// <summary>
        /// To PrepareEntity
        /// </summary>
        /// <param name="request">request</param>
        /// <returns></returns>
        private MetaItemRelationProperty PrepareMetaItemRelationPropertyEntity(MetaItemRelationPropertyPostRequest request)
        {
            // Builds an unsaved entity from a post request; CategoryId 0 becomes null and
            // ValueType is parsed from name or number.
            int? categoryId = request.CategoryId;
            if (request.CategoryId.HasValue)
            {
                if (request.CategoryId.Value == 0)
                {
                    categoryId = null;
                }
            }
            // Created status JSON is set here; Id stays unset until the repository Add.
            return new MetaItemRelationProperty
            {
                Sequence = GetMIRelationPropertyNextSequence(request.MetaItemRelationId),
                IsMandatory = request.IsMandatory,
                MetaItemRelationId = request.MetaItemRelationId,
                ValueMetaItemId = request.ValueMetaItemId,
                ValueType = (int)Enum.Parse(typeof(MetaItemPropertyValueType), request.ValueType),
                Status = GetEntityStatusJson(EntityStatus.Created),
                CategoryId = categoryId
            };
        }

        #endregion

        /// <summary>
        /// To IsItemExists
        /// </summary>
        /// <param name="itemId">itemId</param>
        /// <returns></returns>
        private bool IsItemExists(int itemId)
        {
            // Single-field Id predicate against items, used for default object items.
            IFieldPredicate predicateItem = Predicates.Field<Item>(p => p.Id, Operator.Eq, itemId);
            return _itemRepository.Exists(predicateItem);
        }

        /// <summary>
        /// To GetItemRelationIdsByMetaItem
        /// </summary>
        /// <param name="metaItemRelationId"></param>
        /// <returns></returns>
        private IList<int> GetItemRelationIdsByMetaItem(int metaItemRelationId)
        {
            // Returns the Ids of all item relations built from the meta item relation, or an empty
            // list when the meta item relation is not found.
            IEnumerable<MetaItemRelation> MetaItmRelations = _metaItemRelationRepository.GetMetaItemRelationById(metaItemRelationId);

            IList<int> itemRelationIds = new List<int>();
            if (MetaItmRelations.Count() > 0)
            {
                itemRelationIds = _itemRelationRepository.GetItemRelationsByMetaItemRelationId(metaItemRelationId).Select(ir => ir.Id).ToList();
            }
            return itemRelationIds;
        }


        #region ItemRelationPropertyValues

        /// <summary>
        /// To UpdateItemRelationPropertyValueWord
        /// </summary>
        /// <param name="metaItemRelationId">metaItemRelationId</param>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <param name="repoMetaItemPoperty">repoMetaItemPoperty</param>
        /// <param name="previousDefaultValue">previousDefaultValue</param>
        private void UpdateItemRelationPropertyValueWord(int metaItemRelationId, int metaItemRelationPropertyId, MetaItemRelationProperty repoMetaItemPoperty, string previousDefaultValue)
        {
            // Moves item relations to the new default only where their current value still equals
            // the old one, so values set by users stay. With an old default "Low" and a new
            // "High", a relation holding "Low" gets "High" and one holding "Medium" keeps it. Any
            // exception is logged and the rest of the loop is skipped.
            IList<int> itemRelationIds = GetItemRelationIdsByMetaItem(metaItemRelationId);
            try
            {
                MetaItemPropertyValueType valueType = (MetaItemPropertyValueType)repoMetaItemPoperty.ValueType;
                bool IsObjectValueType = false;
                // Uses the saved ValueType, which Put has already set to the requested type.
                if (GetObjectPropertyValueTypes().Contains((int)valueType))
                {
                    IsObjectValueType = true;
                }

                foreach (var itemRelationId in itemRelationIds)
                {
                    // Item relations without a property row for this meta property are skipped.
                    var repoItemRelationProperty = _itemRelationPropertyRepository.GetIRProperties(metaItemRelationPropertyId, itemRelationId).FirstOrDefault();
                    if (repoItemRelationProperty != null)
                    {
                        // The newest value row, by highest Id, stands for the current value; rows
                        // are not filtered by status here.
                        var repoItemRelationPropertyValue = _itemRelationPropertyWordRepository.GetItemRelationPropertyWordById(repoItemRelationProperty.Id).OrderBy(l => l.Id).LastOrDefault();
                        // If property value was empty, skip the process
                        if (repoItemRelationPropertyValue != null)
                        {
                            if (IsObjectValueType)
                            {
                                // Ids are compared as raw strings, so the same ids in a different
                                // order or format do not count as equal.
                                if (repoItemRelationPropertyValue.ObjectItemId == previousDefaultValue)
                                {
                                    //Delete and update new default value
                                    DeleteItemRelationPropertyValueWord(repoItemRelationProperty.Id);
                                    // Re-reads the property through Get, so the default just saved
                                    // is the one written.
                                    AddItemRelationPropertyValue(metaItemRelationPropertyId, repoItemRelationProperty.Id);
                                }
                            }
                            else
                            {
                                if (repoItemRelationPropertyValue.WordId.HasValue)
                                {
                                    string propertyValueCurrentWord = string.Empty;
                                    var word = _wordRepository.GetById(repoItemRelationPropertyValue.WordId.Value);
                                    if (word != null)
                                    {
                                        propertyValueCurrentWord = word.Value;
                                    }

                                    // A missing Word counts as an empty string, which matches when
                                    // the old default was also empty.
                                    if (propertyValueCurrentWord == previousDefaultValue)
                                    {
                                        //Delete and update new default value
                                        DeleteItemRelationPropertyValueWord(repoItemRelationProperty.Id);
                                        AddItemRelationPropertyValue(metaItemRelationPropertyId, repoItemRelationProperty.Id);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc);

            }

        }

        /// <summary>
        /// To DeleteItemRelationPropertyValueWord
        /// </summary>
        /// <param name="propertyId">propertyId</param>
        private void DeleteItemRelationPropertyValueWord(int propertyId)
        {
            // Marks the last row in repository order as Deleted, without the Id ordering used when
            // the current value was chosen.
            var repoItemRelationPropertyWord = _itemRelationPropertyWordRepository.GetItemRelationPropertyWordById(propertyId).LastOrDefault();
            if (repoItemRelationPropertyWord != null)
            {
                repoItemRelationPropertyWord.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, repoItemRelationPropertyWord.Status);
                _itemRelationPropertyWordRepository.Update(repoItemRelationPropertyWord);
            }
        }

        /// <summary>
        /// To AddItemRelationPropertyValue
        /// </summary>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <param name="itemRelationPropertyId">itemRelationPropertyId</param>
        private void AddItemRelationPropertyValue(int metaItemRelationPropertyId, int itemRelationPropertyId)
        {
            // Writes the meta property's current default onto one item relation property, reading
            // it fresh through Get. If that Get fails, the DTO is null and the next line throws to
            // the caller.
            MetaItemRelationPropertyRequest request = new MetaItemRelationPropertyRequest();
            { request.Id = metaItemRelationPropertyId; };

            MetaItemRelationPropertyDto MetaitemRelationProperty = Get(request).MetaItemRelationProperty;

            // DefaultObjectItems is always a list after a successful mapping, so object types take
            // this branch even when the default list is empty.
            if (GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), MetaitemRelationProperty.ValueType)) && MetaitemRelationProperty.DefaultObjectItems != null)
            {
                string defualtObjectItemIds = MetaitemRelationProperty.DefaultObjectItemIds;
                AddItemRelationPropertyValueWord(defualtObjectItemIds, itemRelationPropertyId, WordPurpose.PropertyDefaultValue, true);
            }
            else
            {
                AddItemRelationPropertyValueWord(MetaitemRelationProperty.DefaultWordValue, itemRelationPropertyId, WordPurpose.PropertyDefaultValue, false);
            }
        }
        #endregion


        /// <summary>
        /// To DeleteItemRelationProperties
        /// </summary>
        /// <param name="metaItemRelationPropertyId">metaItemRelationProeprtyId</param>
        private void DeleteItemRelationProperties(int metaItemRelationPropertyId)
        {
            // Marks every item relation property of the meta property Deleted; their value word
            // rows are not touched.
            var repoItemRelationProperties = _itemRelationPropertyRepository.GetIRPropertiesByMIRPId(metaItemRelationPropertyId).ToList();

            foreach (var repoItemRelationProperty in repoItemRelationProperties)
            {
                repoItemRelationProperty.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, repoItemRelationProperty.Status);
                _itemRelationPropertyRepository.Update(repoItemRelationProperty);
            }
        }

        /// <summary>
        /// To AddMetaItemRelationPropertyToItems
        /// </summary>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <param name="metaItemRelationId">metaItemRelationId</param>
        private void AddMetaItemRelationPropertyToItems(int metaItemRelationPropertyId, int metaItemRelationId)
        {
            // One property row and one default value row per item relation, each insert run in its
            // own RunInTransaction call.
            foreach (var itemRelationId in GetItemRelationIdsByMetaItem(metaItemRelationId))
            {
                AddItemRelationPropertyAndValueWord(itemRelationId, metaItemRelationPropertyId);
            }
        }

        /// <summary>
        /// To AddItemRelationPropertyAndValueWord
        /// </summary>
        /// <param name="itemRelationId">itemRelationId</param>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        private void AddItemRelationPropertyAndValueWord(int itemRelationId, int metaItemRelationPropertyId)
        {
            // Adds one item relation property row for the new meta property and gives it the meta
            // property's default value, read through Get.
            MetaItemRelationPropertyRequest request = new MetaItemRelationPropertyRequest();
            { request.Id = metaItemRelationPropertyId; };

            MetaItemRelationPropertyDto MetaitemRelationProperty = Get(request).MetaItemRelationProperty;

            ItemRelationProperty repoitemRelationProperty = new ItemRelationProperty
            {
                ItemRelationId = itemRelationId,
                MetaItemRelationPropertyId = metaItemRelationPropertyId,
                Status = GetEntityStatusJson(EntityStatus.Created)
            };

            // The property row is inserted on its own, so the Id assigned by Add is available for
            // the value row below.
            TenantDbContext.RunInTransaction(() =>
            {
                _itemRelationPropertyRepository.Add(repoitemRelationProperty);
            });

            if (GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), MetaitemRelationProperty.ValueType)))
            {
                // Always true after a successful mapping, so object types get a value row even
                // with an empty id string.
                if (MetaitemRelationProperty.DefaultObjectItems != null)
                {
                    string defualtObjectItemIds = MetaitemRelationProperty.DefaultObjectItemIds;
                    AddItemRelationPropertyValueWord(defualtObjectItemIds, repoitemRelationProperty.Id, WordPurpose.PropertyDefaultValue, true);

                }
            }
            else
            {
                AddItemRelationPropertyValueWord(MetaitemRelationProperty.DefaultWordValue, repoitemRelationProperty.Id, WordPurpose.PropertyDefaultValue, false);
            }
        }


        /// <summary>
        /// Writes one value row for an item relation property in its own RunInTransaction call.
        /// Object values store the raw id string with WordId null; word values go through
        /// CreateUpdateWord tagged as ItemRelationProperty, with no empty-string guard, so an empty
        /// default is passed on as well.
        /// </summary>
        private void AddItemRelationPropertyValueWord(string wordValue, int itemRelationPropertyId, WordPurpose wordPurpose, bool IsObjectValueType)
        {
            if (IsObjectValueType)
            {
                TenantDbContext.RunInTransaction(() =>
                {
                    _itemRelationPropertyWordRepository.Add(new ItemRelationPropertyWord
                    {
                        ItemRelationPropertyId = itemRelationPropertyId,
                        WordId = null,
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

        /// <summary>
        /// To AreMetaItemRelationPropertiesInUse
        /// </summary>
        /// <param name="metaItemRelationId">metaItemRelationId</param>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <returns></returns>
        public bool AreMetaItemRelationPropertiesInUse(int metaItemRelationId, int metaItemRelationPropertyId = 0)
        {
            // With property Id 0 every property of the relation is checked; returns true at the
            // first one in use.
            IList<MetaItemRelationProperty> repoMetaItemRelationProperties = GetMetaItemRelationProperties(metaItemRelationId, metaItemRelationPropertyId);
            foreach (MetaItemRelationProperty repoMetaItemRelationProperty in repoMetaItemRelationProperties)
            {
                var isMetaItemRelationPropertyInUse = IsPropertyInUse(repoMetaItemRelationProperty, Enum.GetName(typeof(MetaItemPropertyValueType), repoMetaItemRelationProperty.ValueType));
                if (isMetaItemRelationPropertyInUse)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// To IsMetaItemRelationPropertyInUse
        /// </summary>
        /// <param name="repoMetaItemRelationProperty">repoMetaItemRelationProperty</param>
        /// <param name="valueType">valueType</param>
        /// <returns></returns>
        private bool IsPropertyInUse(MetaItemRelationProperty repoMetaItemRelationProperty, string valueType)
        {
            // A property is in use when any non-deleted item relation property holds a value other
            // than the default. Object types: any value item missing from the default items, or
            // any item at all when there is no default. With a default word: any value that
            // differs exactly. TrueFalse without a default: only "true" in any case. Other types
            // without a default: any non-empty value. For example, default "No" with a value "Yes"
            // is in use.
            MetaItemRelationPropertyDto itemProperty = MapMetaItemRelationProperty(repoMetaItemRelationProperty) as MetaItemRelationPropertyDto;

            // Exceptions while reading these rows give an empty list, so a failed read reports the
            // property as not in use.
            IList<ItemRelationProperty> repoItemRelationProperties = GetItemProeprties(repoMetaItemRelationProperty.Id);
            foreach (var repoItemRelationProperty in repoItemRelationProperties)
            {
                // The mapped DTO is passed so that no Get is needed per item relation.
                ItemRelationPropertyDto itemRelationProperty = MapItemRelationProperty(repoItemRelationProperty, itemProperty);

                // The valueType argument, not the stored type, picks the rules, which lets Put
                // test a type it has not saved yet.
                if (GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), valueType)))
                {
                    if (itemRelationProperty.PropertyValueItems != null && itemRelationProperty.PropertyValueItems.Count > 0)
                    {
                        if (MetaItemRelationPropertyHasDefaultValue(itemProperty))
                        {
                            foreach (var objItem in itemRelationProperty.PropertyValueItems)
                            {
                                if (!itemProperty.DefaultObjectItems.Select(s => s.Id).ToList().Contains(objItem.Id))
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

                    // Object types never reach the word rules below.
                    continue;
                }


                if (MetaItemRelationPropertyHasDefaultValue(itemProperty))
                {
                    // Both sides come from mapping and are empty strings when missing, so no value
                    // on the item side counts as different from a non-empty default.
                    if (!itemProperty.DefaultWordValue.Equals(itemRelationProperty.PropertyValueWord))
                    {
                        return true;
                    }
                }
                else if ((int)MetaItemPropertyValueType.TrueFalse == (int)Enum.Parse(typeof(MetaItemPropertyValueType), valueType))
                {
                    if (!string.IsNullOrEmpty(itemRelationProperty.PropertyValueWord))
                    {
                        if (itemRelationProperty.PropertyValueWord.ToLower().Equals("true"))
                        {
                            //No default value to compare, check values other than empty
                            return true;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(itemRelationProperty.PropertyValueWord))
                {
                    //No default value to compare, check values other than empty
                    return true;
                }
            }
            return false;
        }




        /// <summary>
        /// To GetInUseProperties
        /// </summary>
        /// <param name="repoMetaItemRelationProperty"> repoMetaItemRelationProperty</param>
        /// <param name="valueType">valueType</param>
        /// <returns></returns>
        private List<PropertyDto> GetInUseProperties(MetaItemRelationProperty repoMetaItemRelationProperty, string valueType)
        {

            // Applies the same in-use rules as IsPropertyInUse but gathers every matching row
            // instead of stopping at the first. Each PropertyDto holds the item relation property
            // Id, the property name, the display value and the item relation Id in ItemId.
            List<PropertyDto> propertyList = new List<PropertyDto>();

            MetaItemRelationPropertyDto itemProperty = MapMetaItemRelationProperty(repoMetaItemRelationProperty) as MetaItemRelationPropertyDto;

            IList<ItemRelationProperty> repoItemRelationProperties = GetItemProeprties(repoMetaItemRelationProperty.Id);


            foreach (ItemRelationProperty repoItemRelationProperty in repoItemRelationProperties)
            {
                bool isInUse = false;
                ItemRelationPropertyDto itemRelationProperty = MapItemRelationProperty(repoItemRelationProperty, itemProperty);

                // valueType is the stored type's name here, passed by the in-use Get.
                if (GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), valueType)))
                {
                    if (itemRelationProperty.PropertyValueItems != null && itemRelationProperty.PropertyValueItems.Count > 0)
                    {
                        if (MetaItemRelationPropertyHasDefaultValue(itemProperty))
                        {
                            foreach (var objItem in itemRelationProperty.PropertyValueItems)
                            {
                                if (!itemProperty.DefaultObjectItems.Select(s => s.Id).ToList().Contains(objItem.Id))
                                {
                                    isInUse = true;
                                }
                            }
                        }
                        else
                        {
                            isInUse = true;
                        }
                    }


                    if (isInUse)
                    {
                        // Keeps one row per item relation property Id.
                        if (!propertyList.Any(obj => obj.Id == repoItemRelationProperty.Id))
                        {
                            // Items whose status includes Deleted are left out of the shown text
                            // but still count toward being in use: values A (active) and B
                            // (deleted) display as "A".
                            var objValues = _itemRepository.GetAllItemsByIds(itemRelationProperty.PropertyValueItems.Select(s => s.Id).ToList()).Where(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)EntityStatus.Deleted)));
                            string itemName = string.Empty;

                            foreach (var item in objValues)
                            {
                                // Names are joined with ", ", so items "A" and "C" give "A, C".
                                itemName = string.IsNullOrEmpty(itemName) ? item.Name : itemName + ", " + item.Name;
                            }

                            propertyList.Add(new PropertyDto
                            {
                                Id = repoItemRelationProperty.Id,
                                Name = itemProperty.Name,
                                Value = itemName,
                                ItemId = repoItemRelationProperty.ItemRelationId
                            });
                        }
                    }
                }
                else
                {
                    if (MetaItemRelationPropertyHasDefaultValue(itemProperty))
                    {
                        if (!itemProperty.DefaultWordValue.Equals(itemRelationProperty.PropertyValueWord))
                        {
                            isInUse = true;
                        }
                    }
                    else if ((int)MetaItemPropertyValueType.TrueFalse == (int)Enum.Parse(typeof(MetaItemPropertyValueType), valueType))
                    {
                        if (!string.IsNullOrEmpty(itemRelationProperty.PropertyValueWord))
                        {
                            if (itemRelationProperty.PropertyValueWord.ToLower().Equals("true"))
                            {
                                //No default value to compare, check values other than empty
                                isInUse = true;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(itemRelationProperty.PropertyValueWord))
                    {
                        //No default value to compare, check values other than empty
                        isInUse = true;
                    }

                    if (isInUse)
                    {
                        // Word values are shown as stored; ConvertDataTabletoString later swaps
                        // "true" and "false" for their localized texts.
                        if (!propertyList.Any(obj => obj.Id == repoItemRelationProperty.Id))
                        {
                            propertyList.Add(new PropertyDto
                            {
                                Id = repoItemRelationProperty.Id,
                                Name = itemProperty.Name,
                                Value = itemRelationProperty.PropertyValueWord,
                                ItemId = repoItemRelationProperty.ItemRelationId
                            });
                        }
                    }
                }


            }
            return propertyList;
        }


        /// <summary>
        /// True when there is at least one default object item or a non-empty default word;
        /// &amp;&amp; binds tighter than ||, so the two checks are alternatives.
        /// </summary>
        private bool MetaItemRelationPropertyHasDefaultValue(MetaItemRelationPropertyDto metaItemRelationProperty)
        {
            if (metaItemRelationProperty.DefaultObjectItems != null && metaItemRelationProperty.DefaultObjectItems.Count() > 0
               || !string.IsNullOrEmpty(metaItemRelationProperty.DefaultWordValue))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// To MapItemRelationProperty
        /// </summary>
        /// <param name="repoItemRelationProperty">repoItemRelationProperty</param>
        /// <param name="metaItemRelationProperty"> metaItemRelationProperty</param>
        /// <returns></returns>
        private ItemRelationPropertyDto MapItemRelationProperty(ItemRelationProperty repoItemRelationPoperty, MetaItemRelationPropertyDto metaItemRelationProperty = null)
        {
            // Maps one item relation property and resolves its current value from the first
            // non-deleted row with the PropertyDefaultValue purpose. Object types give value items
            // named from their Name words; other types give the word text. Any exception returns
            // an empty DTO, so a failed mapping looks like an unused property to the in-use
            // checks.
            try
            {
                if (repoItemRelationPoperty is null)
                {
                    return new ItemRelationPropertyDto();
                }

                string valueWord = string.Empty;
                // Word rows of every status are loaded and filtered here by purpose and by the
                // absence of a Deleted entry.
                var repoItemRelationPropertyValue = GetItemRelationPropertyWords(repoItemRelationPoperty.Id).Where(w => w.WordPurpose.Equals((int)WordPurpose.PropertyDefaultValue)
                                                                                                                        && !w.Status.Any(s => s.Status.Equals((int)WordStatus.Deleted)))
                                                                                                                        .FirstOrDefault();

                if (metaItemRelationProperty == null)
                {
                    MetaItemRelationPropertyRequest request = new MetaItemRelationPropertyRequest();
                    { request.Id = repoItemRelationPoperty.MetaItemRelationPropertyId.Value; };

                    // Without a meta DTO it is loaded through Get; a null
                    // MetaItemRelationPropertyId makes .Value throw into the catch.
                    metaItemRelationProperty = Get(request).MetaItemRelationProperty;
                }

                var objValues = new List<ObjectItemDto>();
                // The object branch needs both a value row and an object value type; anything else
                // falls to the word path below.
                if (repoItemRelationPropertyValue != null && GetObjectPropertyValueTypes().Contains((int)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemRelationProperty.ValueType)))
                {
                    objValues = GetDeserializedObjectItems(repoItemRelationPropertyValue.ObjectItemIds).ToList();
                    foreach (var objValue in objValues)
                    {
                        ItemWord repoItemWordName = GetItemWord(objValue.Id, WordPurpose.Name);
                        if (repoItemWordName != null)
                        {
                            objValue.Name = _wordRepository.GetById(repoItemWordName.WordId).Value;
                        }
                    }
                }
                else
                {
                    if (repoItemRelationPropertyValue != null)
                    {
                        if (repoItemRelationPropertyValue.WordId.HasValue)
                        {
                            valueWord = _wordRepository.GetById(repoItemRelationPropertyValue.WordId.Value).Value;
                        }
                    }
                }


                // MetaItemRelationPropertyId and ItemMetaItemRelationPropertyId both take the same
                // Id.
                ItemRelationPropertyDto itemRelationProperty = new ItemRelationPropertyDto
                {
                    Id = repoItemRelationPoperty.Id,
                    Name = metaItemRelationProperty.Name,
                    ItemRelationId = repoItemRelationPoperty.ItemRelationId,
                    MetaItemRelationPropertyId = repoItemRelationPoperty.MetaItemRelationPropertyId,
                    ItemMetaItemRelationPropertyId = repoItemRelationPoperty.MetaItemRelationPropertyId,
                    MetaItemProperty = metaItemRelationProperty,
                    Status = GetDtoListObject<StatusDto>(repoItemRelationPoperty.Status),
                    PropertyValueWord = valueWord,
                    PropertyValueItems = objValues,
                };

                return itemRelationProperty;
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
                return new ItemRelationPropertyDto();
            }
        }



        #region ItemRelationProperties

        /// <summary>
        /// To GetItemProeprties
        /// </summary>
        /// <param name="metaItemRelationPropertyId">metaItemRelationPropertyId</param>
        /// <returns></returns>
        private IList<ItemRelationProperty> GetItemProeprties(int metaItemRelationPropertyId)
        {
            // Loads only non-deleted rows; any exception is swallowed and an empty list returned.
            IList<ItemRelationProperty> Itemproperties = new List<ItemRelationProperty>();
            try
            {
                Itemproperties = _itemRelationPropertyRepository.GetNonDeletedIRPropertiesByMIRPId(metaItemRelationPropertyId).ToList();
                return Itemproperties;
            }
            catch (Exception)
            {
                return Itemproperties;
            }
        }

        #endregion

        #region Itemp property words

        /// <summary>
        /// To GetItemRelationPropertyWords
        /// </summary>
        /// <param name="itemRelationPropertyId">itemRelationPropertyId</param>
        /// <returns></returns>
        private IList<ItemRelationPropertyWordDto> GetItemRelationPropertyWords(int itemRelationPropertyId)
        {
            // Loads the value rows of every purpose and status; callers filter them. Exceptions
            // are logged and give an empty list.
            IList<ItemRelationPropertyWordDto> itemRelationPropertyWords = new List<ItemRelationPropertyWordDto>();
            try
            {
                IList<ItemRelationPropertyWord> repoItemRelationPropertyWords = _itemRelationPropertyWordRepository.GetItemRelationPropertyWordById(itemRelationPropertyId).ToList();
                itemRelationPropertyWords = MapItemRelationPropertyWords(repoItemRelationPropertyWords);
                return itemRelationPropertyWords;
            }
            catch (Exception exc)
            {

                Logger.Error(exc);
                return itemRelationPropertyWords;
            }

        }

        /// <summary>
        /// On an exception the rows mapped so far are returned, so the list can be partial.
        /// </summary>
        private IList<ItemRelationPropertyWordDto> MapItemRelationPropertyWords(IList<ItemRelationPropertyWord> repoItemRelationPropertyWords)
        {
            IList<ItemRelationPropertyWordDto> itemRelationPropertyWords = new List<ItemRelationPropertyWordDto>();
            try
            {
                foreach (ItemRelationPropertyWord repoItemRelationPropertyWord in repoItemRelationPropertyWords)
                {
                    itemRelationPropertyWords.Add(MapItemRelationPropertyWord(repoItemRelationPropertyWord));
                }
                return itemRelationPropertyWords;
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
                return itemRelationPropertyWords;
            }
        }

        /// <summary>
        /// To MapItemRelationPropertyWord
        /// </summary>
        /// <param name="repoItemRelationPropertyword">repoItemRelationPropertyword</param>
        /// <returns></returns>
        private ItemRelationPropertyWordDto MapItemRelationPropertyWord(ItemRelationPropertyWord repoItemRelationPropertyWord)
        {
            // Copies the repository row, renaming ObjectItemId to ObjectItemIds and parsing the
            // status JSON into a list; on failure an empty DTO is returned, with Status left
            // unset.
            try
            {
                return new ItemRelationPropertyWordDto
                {
                    Id = repoItemRelationPropertyWord.Id,
                    ItemRelationPropertyId = repoItemRelationPropertyWord.ItemRelationPropertyId,
                    WordId = repoItemRelationPropertyWord.WordId,
                    WordPurpose = repoItemRelationPropertyWord.WordPurpose,
                    ObjectItemIds = repoItemRelationPropertyWord.ObjectItemId,
                    Status = GetDtoListObject<StatusDto>(repoItemRelationPropertyWord.Status).ToList()
                };
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
                return new ItemRelationPropertyWordDto();
            }
        }

        #endregion

    }
}
