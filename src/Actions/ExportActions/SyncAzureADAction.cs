/*
 * Builds the data for mapping a metaitem's properties onto the property items found under a
 * service item's "OutputParameter" branch, saves and edits named mapping JSON records, and reports
 * export progress held in a memory cache. The mapping Get loads an item–metaitem relation, lists
 * the metaitem's property columns with translated type keys, then walks the service item's tree
 * through GetResponseItems, which fills the shared responseItems field, and turns each property
 * item's "Type" value into a type key through mapType. Post and Put each check their input with an
 * overload of ValidateRequest before writing inside a transaction. The constructor creates the
 * repositories and actions only when TenantDbContext is non-null; otherwise those fields stay
 * null, and a call that uses them throws into the method's catch block, which sets status "500".
 */
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Cache;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Text.Json;
using System.IO;
using Newtonsoft.Json.Linq;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.ItemMetaitemRelationActions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using log4net;

namespace TestSyncLibrary.Actions.ExportActions
{
    public class SyncAzureADAction : AbstractAction
    {
        const string ExportLogDirectory = "Log/Export";
        #region local properties
        
        private MetaItemAction metaItemAction;
        private MetaItemPropertyAction metaItemPropertyAction;
        private ItemAction itemAction;
        private ItemPropertyAction itemPropertyAction;
        private ItemRelationAction itemRelationAction;
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
        private ImportMappingRepository _importMappingRepository;
        private MetaItemPropertyWordRepository _metaItemPropertyWordRepository;
        private MetaItemPropertyRepository _metaItemPropertyRepository;
        private ItemRepository _itemRepository;
        private AppExportLogRepository _appExportLogRepository;
        private MetaItemRepository _metaItemRepository;
        private ItemPropertyRepository _itemPropertyRepository;
        /// <summary>
        /// Reloaded in full, ordered by Id, after each application log write, update or
        /// delete-status change.
        /// </summary>
        private List<ApplicationExportLog> appImpLogs = null;
        private StreamWriter importLogFile = null;
        private bool importCompletedSucessfully = false;
        private string Culture = "en-US";
        private string baseURL = null;
        private string adminURL = null;
        private string serviceForbaseURL = null;
        private int itemsProcessedCount;
        private int totalItemsCount;
        /// <summary>
        /// Filled by GetResponseItems and read by the mapping Get; nothing in this class clears it.
        /// </summary>
        List<ItemDto> responseItems = new List<ItemDto>();
        ImportDto importDto = new ImportDto();
        CacheManager cacheManager = new CacheManager(new MemoryCacher());
        #endregion
        /// <summary>
        /// The base class keeps the database contexts; the repositories built from them afterwards
        /// depend on TenantDbContext being non-null.
        /// </summary>
        public SyncAzureADAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase, int? userId) : base(TenantDbContext, MongoDatabase, userId)
        {
            InitializeRepositories();
        }

        /// <summary>
        /// Builds the mapping screen data. It returns an empty response if the relation's metaitem
        /// has no enterprise and perspective model. Otherwise MetaitemProperties holds the
        /// model-name column first and then the named properties sorted by column name. AzureData
        /// holds the property items under OutputParameter, sorted by name. SpColumnMappings holds
        /// the saved mappings for this relation.
        /// </summary>
        public global::ExportActions.GetAzureADMappingResponse Get(GetAzureADMappingRequest request)
        {
            global::ExportActions.GetAzureADMappingResponse response = new global::ExportActions.GetAzureADMappingResponse();
            response.MetaitemProperties = new List<MetaItemPropertyInformation>();
            response.AzureData = new List<AzureADData>();
            try
            {
                var relation = _itemMetaitemRelationRepository.GetById(request.ItemMetaItemRelationId);
                // The type list translates a type name (DataValue) into the key the client expects
                // (DataKey). It is read for each column below.
                var propertyType = metaItemPropertyAction.Get(new MetaItemPropertyTypesRequest() { Culture = request.Culture });
                var model = metaItemAction.GetEnterpriseAndPerspectiveByMetaItemId(relation.MetaitemId.Value);
                if (model != null)
                {
                    var propName = string.Empty;
                    propName = model.Name;
                    string propType = "FreeValue";
                    // The first column stands for the model itself, with the fixed type
                    // "FreeValue" and property id 0. Unlike the later lookups, this one has no
                    // fallback: if the list exists but has no "FreeValue" entry, the dereference
                    // throws and the catch returns "500".
                    MetaItemPropertyInformation mprop = new MetaItemPropertyInformation()
                    {
                        ColumnName = propName,
                        ColumnType = propertyType.MetaItemPropertyTypes != null ? propertyType.MetaItemPropertyTypes.Where(o => o.DataValue == propType).FirstOrDefault().DataKey : propType,
                        ColumnMetaItemPropertyId = 0
                    };
                    // Only properties that have a Name-purpose word become columns. The word's
                    // value is used as the column name.
                    var metaitemProperties = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItem(new List<int>() { model.Id }).ToList();
                    foreach (var mitemProperty in metaitemProperties)
                    {
                        var metaitemProperty = _metaItemPropertyWordRepository.GetByMetaItemPropertyId_WithWord(mitemProperty.Id).FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                        if (metaitemProperty != null && metaitemProperty.Word != null)
                        {
                            // The enum name of the value type is the lookup text. For example, a
                            // value type named "Date" gives the DataKey of the "Date" entry, or
                            // the plain text "Date" when no entry matches.
                            propType = Enum.GetName(typeof(MetaItemPropertyValueType), mitemProperty.ValueType);
                            MetaItemPropertyInformation prop = new MetaItemPropertyInformation()
                            {
                                ColumnName = metaitemProperty.Word.Value,
                                ColumnType = propertyType.MetaItemPropertyTypes != null ? (propertyType.MetaItemPropertyTypes.Where(o => o.DataValue == propType).FirstOrDefault()?.DataKey ?? propType) : propType,
                                ColumnMetaItemPropertyId = mitemProperty.Id
                            };
                            response.MetaitemProperties.Add(prop);
                        }
                    }
                    // to get service item for the metaitem selected
                    var item = itemAction.Get(new ItemRequest()
                    {
                        Id = relation.ItemId,
                        IncludeChildItems = true
                    }).Item;
                    // The first child of the service item is taken as the container of method
                    // groups. Only its child whose SignificantName is exactly "OutputParameter" is
                    // searched.
                    if (item != null && item.ChildItems != null && item.ChildItems.Count > 0)
                    {
                        var methodGroupItem = item.ChildItems[0].ChildItems.Cast<ItemDto>().Where(methodGroupItem => methodGroupItem.SignificantName.Equals("OutputParameter")).FirstOrDefault();
                        if (methodGroupItem != null)
                        {
                            // Collects every descendant marked "Property" at any depth, in
                            // depth-first order.
                            GetResponseItems(methodGroupItem.ChildItems);
                            foreach (var resItem in responseItems)
                            {
                                string resType = string.Empty;
                                // The first value item of the "Type" property gives the type name.
                                // If the property is absent, resType stays empty and mapType
                                // returns an empty string.
                                var resItemProperty = itemPropertyAction.Get(new ItemPropertyListRequest { Id = resItem.Id }).ItemProperties.ToList();
                                if (resItemProperty != null)
                                {
                                    var type = resItemProperty.Where(obj => obj.Name == "Type").FirstOrDefault();
                                    if (type != null && type.PropertyValueItems != null && type.PropertyValueItems.Count > 0)
                                    {
                                        resType = type.PropertyValueItems[0].Name;
                                    }
                                }
                                // For example, "DateTime " is trimmed to "DateTime". mapType turns
                                // that into "Date", which the next line turns into its DataKey.
                                propType = mapType(resType.Trim());
                                var ctype = propertyType.MetaItemPropertyTypes != null ? (propertyType.MetaItemPropertyTypes.Where(o => o.DataValue == propType).FirstOrDefault()?.DataKey ?? propType) : propType;
                                AzureADData azuredata = new AzureADData()
                                {
                                    Id = resItem.Id,
                                    PropertyName = resItem.Name,
                                    PropertyType = ctype
                                };
                                response.AzureData.Add(azuredata);
                            }
                        }
                    }
                    // Sorting happens before the insert so that the model-name column stays at
                    // index 0 regardless of its name.
                    if (response.MetaitemProperties.Count > 0)
                    {
                        response.MetaitemProperties = response.MetaitemProperties.OrderBy(obj => obj.ColumnName).ToList();
                    }
                    response.MetaitemProperties.Insert(0, mprop);
                    if (response.AzureData.Count > 0)
                    {
                        response.AzureData = response.AzureData.OrderBy(obj => obj.PropertyName).ToList();
                    }
                    // Each saved mapping is flattened to "Id|Name|JSON", for example
                    // "7|Users|{...}". The client must split on the first two bars, because the
                    // JSON may contain bars too.
                    response.SpColumnMappings = _importMappingRepository.GetAzureDataMapping(request.ItemMetaItemRelationId).Select(x => x.Id.ToString() + "|" + x.Name + "|" + x.ImportMappingJSON).ToList();

                }

            }
            catch (Exception ex)
            {
                // Lists filled before the failure are still returned along with the "500" status.
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Creates a mapping record once the name and JSON are present and the name is unused.
        /// ViewId stores the relation id, which is how the mapping Get later finds this record.
        /// </summary>
        public global::ExportActions.AzureMappingCRUDResponse Post(CreateAzureADMappingRequest request)
        {
            global::ExportActions.AzureMappingCRUDResponse response = new global::ExportActions.AzureMappingCRUDResponse();
            try
            {
                // On failure, ValidateRequest has already set the status code and message.
                if (ValidateRequest(request, response))
                {
                    ImportMappings importMapping = new ImportMappings
                    {
                        Name = request.Name,
                        ImportMappingJSON = request.MappingJson,
                        Status = GetEntityStatusJson(EntityStatus.Created),
                        SpColumnMapping = true,
                        ViewId=request.ItemMetaItemRelationId
                    };
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _importMappingRepository.Add(importMapping);
                    });
                    // A positive Id after Add is taken as proof that the row was stored. Otherwise
                    // the response reports "404" using the RecordNotFound text.
                    if (importMapping.Id > 0)
                    {
                        response.StatusCode = "200";
                        response.Id = importMapping.Id;
                    }
                    else
                    {
                        response.StatusCode = "404";
                        response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, CommonActions.SystemMetaItems.ImportMappings);
                    }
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
        /// Renames a mapping and replaces its JSON. The Status column is left untouched, and the
        /// new name is not checked for duplicates, unlike in Post.
        /// </summary>
        public global::ExportActions.AzureMappingCRUDResponse Put(UpdateMappingJsonRequest request)
        {
            global::ExportActions.AzureMappingCRUDResponse response = new global::ExportActions.AzureMappingCRUDResponse();
            try
            {
                if (ValidateRequest(request.Id, response))
                {
                    // The record is loaded again after the existence check so the update keeps all
                    // columns other than the two being changed.
                    ImportMappings importMapping = _importMappingRepository.GetMappingById(request.Id);
                    TenantDbContext.RunInTransaction(() =>
                    {
                        importMapping.ImportMappingJSON = request.MappingJson;
                        importMapping.Name = request.Name;
                        _importMappingRepository.Update(importMapping);
                    });
                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.ImportMappingUpdatedSuccessMessage;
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
        /// Polled for export progress. While the done flag is absent or false, it returns the
        /// current KnowledgeCard status with IsXmlExportCompeted false. Once the flag is true, it
        /// reports completion and deletes both cache keys, so the final status is handed out only
        /// once.
        /// </summary>
        public global::ExportActions.XmlExportStatusResponse Get(AzureADImportStatusRequest request)
        {
            global::ExportActions.XmlExportStatusResponse response = new global::ExportActions.XmlExportStatusResponse();
            try
            {
                CacheManager cacheManager = new CacheManager(new MemoryCacher());

                bool isXmlExportCompleted = false;
                if (cacheManager.ContainsKey("XmlExportDoneStatus"))
                {
                    isXmlExportCompleted = (bool)cacheManager.GetValue("XmlExportDoneStatus");
                }
                if (!isXmlExportCompleted)
                {
                    // For example, this gives "XmlExport_KnowledgeCard". The cached value is cast
                    // with "as", so a value of another type adds null to the list.
                    var knowledgeCardCacheKey = string.Format("XmlExport_{0}", XMLExportOptions.KnowledgeCard.ToString());
                    if (cacheManager.ContainsKey(knowledgeCardCacheKey))
                    {
                        response.XmlExportStatuses.Add(cacheManager.GetValue(knowledgeCardCacheKey) as ExportStatusDto);
                    }
                    response.IsXmlExportCompeted = false;
                }
                else
                {
                    response.IsXmlExportCompeted = true;
                    // The done flag is removed before the status is read, so the next poll starts
                    // again from "not completed".
                    cacheManager.Delete("XmlExportDoneStatus");
                    var knowledgeCardCacheKey = string.Format("XmlExport_{0}", XMLExportOptions.KnowledgeCard.ToString());
                    if (cacheManager.ContainsKey(knowledgeCardCacheKey))
                    {
                        response.XmlExportStatuses.Add(cacheManager.GetValue(knowledgeCardCacheKey) as ExportStatusDto);
                        cacheManager.Delete(knowledgeCardCacheKey);
                    }
                }

                response.StatusCode = "200";
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        #region privateFunction
        /// <summary>
        /// The constructor ignores the return value. False means every action and repository field
        /// is still null.
        /// </summary>
        private bool InitializeRepositories()
        {
            // Initialize database & repositories only when the DBContext is initialized, otherwise exceptions is thrown.
            if (TenantDbContext != null)
            {

                metaItemAction = new MetaItemAction(TenantDbContext, MongoDatabase);
                metaItemPropertyAction = new MetaItemPropertyAction(TenantDbContext, MongoDatabase);
                itemAction = new ItemAction(TenantDbContext, MongoDatabase);
                itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
                itemPropertyAction = new ItemPropertyAction(TenantDbContext, MongoDatabase);
                _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
                _importMappingRepository = new ImportMappingRepository(TenantDbContext);
                _metaItemPropertyWordRepository = new MetaItemPropertyWordRepository(TenantDbContext);
                _metaItemPropertyRepository = new MetaItemPropertyRepository(TenantDbContext);
                _itemRepository = new ItemRepository(TenantDbContext);
                _appExportLogRepository = new AppExportLogRepository(TenantDbContext);
                _metaItemRepository = new MetaItemRepository(TenantDbContext);
                _itemPropertyRepository = new ItemPropertyRepository(TenantDbContext);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the tree depth-first. It also descends into items that matched, so nested
        /// "Property" items are collected as well; the name comparison ignores case. A null or
        /// empty list ends that branch.
        /// </summary>
        private void GetResponseItems(List<ItemDto> childItems)
        {
            try
            {
                if (childItems != null && childItems.Count > 0)
                {
                    foreach (var itemProperty in childItems)
                    {
                        if (string.Compare(itemProperty.SignificantName, "Property",true)==0)
                        {
                            responseItems.Add(itemProperty);
                        }
                        GetResponseItems(itemProperty.ChildItems);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the whole walk, but items already added stay in
                // responseItems.
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Stores one export log row. The parent id is taken from parentItem, else from
        /// applicationItem, else 0. RelationId links the row to the parent log's Id. serviceItem
        /// and applicationItem are dereferenced without a check; if that throws, the error is
        /// logged and null is returned.
        /// </summary>
        private ApplicationExportLog WriteApplicationLog(ItemDto item, ItemDto applicationItem, ItemDto parentItem, ApplicationExportLog applicationParentExpLog, string result, string result2, ExportStatus paramStatus, ItemDto serviceItem, MetaItemPropertyDto metaItemPropertyExported, string PropertyJson)
        {
            ApplicationExportLog applicationLog = null;
            try
            {
                applicationLog = new ApplicationExportLog
                {
                    ItemIdChild = item == null ? null : item.Id,
                    ItemIdParent = parentItem == null ? (applicationItem == null ? 0 : applicationItem.Id) : parentItem.Id,
                    ItemIdService = serviceItem.Id,
                    MetaitemPropertyId = metaItemPropertyExported == null ? null : metaItemPropertyExported.Id,
                    RelationId = (applicationParentExpLog == null) ? null : applicationParentExpLog.Id,
                    MadeFromImport = 1,
                    ResponseData = result,
                    ResponseData2 = result2,
                    Status = GetEntityStatusJson(EntityStatus.Created),
                    PropertyJSON = PropertyJson,
                    ApplicationId = applicationItem.Id
                };
                TenantDbContext.RunInTransaction(() =>
                {
                    _appExportLogRepository.Add(applicationLog);
                });
                
                // If Add succeeded but this reload throws, the new row object is still returned.
                appImpLogs = _appExportLogRepository.GetAll().OrderBy(i => i.Id).ToList();             
            }
            catch (Exception ex)
            {
                Logger.Error("Import failed : WriteApplicationLog ->", ex);
            }
            return applicationLog;
        }
        /// <summary>
        /// Appends a status entry to the stored row and copies both response data fields and the
        /// property JSON from the passed log. It returns the passed object, not the reloaded row.
        /// The lookup is outside the try, so its exceptions reach the caller, while a null result
        /// fails inside the try and is only logged.
        /// </summary>
        private ApplicationExportLog WriteApplicationUpdateStatusLog(ApplicationExportLog applicationParentExpLog, ExportStatus paramStatus)
        {
            var repoItem = _appExportLogRepository.GetById(applicationParentExpLog.Id);
            try
            {
                repoItem.Status = AppendAndGetAppLogStatusJson(paramStatus, repoItem.Status);
                repoItem.ResponseData = applicationParentExpLog.ResponseData;
                repoItem.ResponseData2 = applicationParentExpLog.ResponseData2;
                repoItem.PropertyJSON = applicationParentExpLog.PropertyJSON;
                _appExportLogRepository.Update(repoItem);

                appImpLogs = _appExportLogRepository.GetAll().OrderBy(i => i.Id).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Import failed : WriteApplicationUpdateStatusLog ->", ex);
            }
            return applicationParentExpLog;
        }

        /// <summary>
        /// Like the update-status method, but it changes only the status history, and it does so
        /// inside a transaction.
        /// </summary>
        private ApplicationExportLog WriteApplicationDeleteStatusLog(ApplicationExportLog applicationParentExpLog, ExportStatus paramStatus)
        {
            var repoItem = _appExportLogRepository.GetById(applicationParentExpLog.Id);
            try
            {
                repoItem.Status = AppendAndGetAppLogStatusJson(paramStatus, repoItem.Status);
                TenantDbContext.RunInTransaction(() =>
                {
                    _appExportLogRepository.Update(repoItem);
                });
                appImpLogs = _appExportLogRepository.GetAll().OrderBy(i => i.Id).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Import failed : WriteApplicationDeleteStatusLog ->", ex);
            }
            return applicationParentExpLog;
        }
        /// <summary>
        /// The Status column holds a JSON array of StatusDto. For example, a row with one "Created"
        /// entry gets a second entry for wordStatus, so the full history is kept.
        /// </summary>
        private string AppendAndGetAppLogStatusJson(ExportStatus wordStatus, string existingStatus)
        {
            List<StatusDto> statuses = GetDtoObject<List<StatusDto>>(existingStatus);
            statuses.Add(PrepareStatusDto((int)wordStatus));
            return GetJsonString(statuses);
        }

        /// <summary>
        /// The date is local time, formatted as text by the current culture's default DateTime
        /// pattern.
        /// </summary>
        private static StatusDto PrepareStatusDto(int statusCode)
        {
            return new StatusDto()
            {
                Status = statusCode,
                Date = DateTime.Now.ToString()
            };
        }
        /// <summary>
        /// Matching is exact and case-sensitive. "String" gives "FreeValue", "DateTime" gives
        /// "Date" and lowercase "bool" gives "Boolean". Any other text, such as "string" or
        /// "Boolean", gives an empty string.
        /// </summary>
        private string mapType(string type)
        {
            string icType = String.Empty;

            switch (type) 
            {
                case "String":
                    icType = "FreeValue";
                    break;
                case "DateTime":
                    icType = "Date";
                    break;
                case "bool":
                    icType = "Boolean";
                    break;
                default:
                    icType = string.Empty;
                    break;
            }
            return icType;
        }

        /// <summary>
        /// The status starts as "400", so each early false return already carries it. It is set to
        /// null on success so that the caller decides the final code.
        /// </summary>
        private bool ValidateRequest(CreateAzureADMappingRequest request, global::ExportActions.AzureMappingCRUDResponse response)
        {
            try
            {
                response.StatusCode = "400";
                if (string.IsNullOrEmpty(request.Name) || string.IsNullOrEmpty(request.MappingJson))
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.RequiredFieldMessage);
                    return false;
                }
                // Any existing mapping with the same name blocks the create, whatever its view.
                if (IsImportMappingNameAlreadyExist(request.Name))
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.ImportMappingNameAlreadyExist);
                    return false;
                }
                response.StatusCode = null;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Only the first result of the name lookup is checked for null.
        /// </summary>
        private bool IsImportMappingNameAlreadyExist(string mappingName)
        {
            bool isMappingExist = false;
            if (_importMappingRepository.GetMappingByName(mappingName).FirstOrDefault() != null)
            {
                isMappingExist = true;
            }
            return isMappingExist;
        }
        /// <summary>
        /// Rejects ids of zero or below before the database is queried. It then checks that the
        /// mapping row exists. Status codes work as in the other overload.
        /// </summary>
        private bool ValidateRequest(int mappingId, global::ExportActions.AzureMappingCRUDResponse response)
        {
            try
            {
                response.StatusCode = "400";
                if (mappingId <= 0)
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.RequiredFieldMessage);
                    return false;
                }
                if (!IsMappingExists(mappingId))
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, CommonActions.SystemMetaItems.ImportMappings);
                    return false;
                }
                response.StatusCode = null;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return false;
            }
        }
        private bool IsMappingExists(int mappingId)
        {
            bool isMagningExists = true;
            if (_importMappingRepository.GetMappingById(mappingId) == null)
            {
                isMagningExists = false;
            }
            return isMagningExists;
        }

        /// <summary>
        /// The second argument is false, so an existing file is overwritten rather than appended
        /// to.
        /// </summary>
        private StreamWriter OpenFile(string fileName)
        {
            return new StreamWriter(fileName, false);
        }

        private void CloseFile(StreamWriter file1)
        {
            file1.Close();
        }

        private void WriteToLogFile(StreamWriter file1, string content)
        {
            if (file1 != null)
            {
                file1.WriteLine(content);
            }
        }
        /// <summary>
        /// Builds a sortable timestamp: year, then two-digit month and day, an underscore, and
        /// two-digit hour, minute and second. For example, the time 9:05:03 becomes "090503" after
        /// the underscore.
        /// </summary>
        private string GetDate(DateTime dateTime)
        {
            StringBuilder sb = new StringBuilder(dateTime.Year.ToString());
            sb.Append(dateTime.Month.ToString("00"));
            sb.Append(dateTime.Day.ToString("00"));
            sb.Append("_");
            sb.Append(dateTime.Hour.ToString("00"));
            sb.Append(dateTime.Minute.ToString("00"));
            sb.Append(dateTime.Second.ToString("00"));

            return sb.ToString();
        }
        /// <summary>
        /// Returns the text value of the named property, or an empty string if the item, the
        /// property or the value is missing, or if an exception occurs.
        /// </summary>
        private string GetItemPropertyValue(ItemDto item, string propertyName)
        {
            string propertyValue = string.Empty;

            try
            {
                if (item != null && item.ItemProperties != null && item.ItemProperties.Count > 0)
                {
                    var itemPropertyValue = item.ItemProperties.Where(obj => obj.Name.Equals(propertyName)).FirstOrDefault();

                    if (itemPropertyValue != null)
                    {
                        // A property that points to a metaitem stores an item reference. The name
                        // of that item is returned only if its status history has no Deleted
                        // entry.
                        if (itemPropertyValue.MetaItemProperty.ValueMetaItemId > 0)
                        {
                            var metaItemObjectValue = itemPropertyValue.PropertyValueItems.FirstOrDefault();
                            if (metaItemObjectValue != null)
                            {
                                var pvi = _itemRepository.GetById(metaItemObjectValue.Id);
                                if (pvi != null)
                                {
                                    var propertyItem = GetDtoListObject<StatusDto>(pvi.Status);
                                    if (!propertyItem.Any(obj => obj.Status == (int)ExportStatus.Deleted))
                                    {
                                        propertyValue = metaItemObjectValue.Name;
                                    }
                                }
                            }
                        }
                        else
                        {
                            propertyValue = itemPropertyValue.PropertyValueWord;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Import failed : GetItemPropertyValue ->", ex);
            }
            return propertyValue;
        }

        /// <summary>
        /// Returns the first child whose "Type" value equals methodType, ignoring case, or null if
        /// none does. Children with an empty Type are skipped. The caller must pass a non-null
        /// methodGroupItem with ChildItems set.
        /// </summary>
        private ItemDto GetServiceItem(ItemDto methodGroupItem, string methodType)
        {
            ItemDto serviceItem = null;
            foreach (ItemDto item in methodGroupItem.ChildItems)
            {
                string itemMethodType = GetItemPropertyValue(item, "Type").ToLower();
                if (!string.IsNullOrEmpty(itemMethodType) && itemMethodType.Equals(methodType.ToLower()))
                {
                    serviceItem = item;
                    if (serviceItem != null)
                    {
                        break;
                    }
                }
            }
            return serviceItem;

        }

        /// <summary>
        /// Only the response text is used. The result is always a one-element list holding it.
        /// </summary>
        private List<string> GetResponseValue(string response, ItemDto resItem, string methodName, bool directResult)
        {
            List<string> outputValue = new List<string>();
            outputValue.Add(response);
            return outputValue;
        }

        /// <summary>
        /// Writes propertyValue to the item property that the mapping gives for propertyName.
        /// Nothing is written when the name is unmapped, mapped to null or to zero, or when the
        /// value is empty.
        /// </summary>
        private void createItemProperty(int itemId, string propertyValue, Dictionary<string, int?> mapping, string propertyName)
        {
            try
            {
                int? propertyMetaitemPropertyId = 0;
                if (mapping.ContainsKey(propertyName))
                {
                    mapping.TryGetValue(propertyName, out propertyMetaitemPropertyId);
                }
                // Comparing a null int? with > 0 gives false, so a null mapping entry is skipped
                // here.
                if (propertyMetaitemPropertyId > 0 && !string.IsNullOrEmpty(propertyValue))
                {
                    int propertyId = 0;
                    // If a property already exists for this pair, its Id is sent so that Put
                    // changes it. Otherwise the request carries Id 0.
                    var propertyExist = _itemPropertyRepository.GetPropertiesByItemIdandMetaItemPropertyId((int)propertyMetaitemPropertyId, itemId).FirstOrDefault();
                    if (propertyExist != null)
                    {
                        propertyId = propertyExist.Id;
                    }
                    var itemPropertyPutRequest = new ItemPropertyPutRequest()
                    {
                        Id = propertyId,
                        ItemId = itemId,
                        MetaItemPropertyId = (int)propertyMetaitemPropertyId,
                        ValueWord = propertyValue
                    };
                    itemPropertyAction.Put(itemPropertyPutRequest);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Import failed : InvokeCSOMMethod ->", ex);
            }
        }

        #endregion
    }
}
