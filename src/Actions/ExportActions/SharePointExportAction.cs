/*
 * Exports items to SharePoint target applications and reports on that export through
 * request/response methods that log exceptions; the methods that return a response turn an
 * exception into status "500". A caller first builds the export tree with
 * Get(RelatedItemListByItemIdRequest), which flattens item service relations into ExportStatusDto
 * rows and caches them, together with a progress value, under keys built from a StatusId.
 * Get(SharePointItemExportStatusRequest) reads those keys for polling,
 * Post(SharePointItemExportRequest) runs the export for each application and sets progress to 100,
 * and Post(ClearItemExportStatusCacheRequest) removes the keys. Per-run state lives in instance
 * fields, such as the log writer, the current application's authentication info and flags read
 * after the loop, and it carries over from one application to the next. The other Get overloads
 * list web method group items and web service applications with their hierarchy text.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using ExportActions;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
using TestSyncLibrary.Actions.ItemServiceRelationActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Cache;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Common.Interfaces;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Library.SharePoint;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using Resource = TestSyncLibrary.Resources.Resources.Resource;

namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        //actions
        private ItemAction itemAction;
        private ItemRelationAction itemRelationAction;
        private ItemPropertyAction itemPropertyAction;
        private ItemServiceRelationAction itemServiceRelationAction;
        private ItemRelationPropertyAction itemRelationPropertyAction;        
        private MetaItemAction metaItemAction;
        private MetaItemPropertyAction metaItemPropertyAction;
        
        //repositories
        private static ItemRepository _itemRepository;
        private MetaItemRepository _metaItemRepository;
        /// <summary>
        /// Static, so one value is shared by all instances of this class, unlike the instance
        /// repositories declared beside it.
        /// </summary>
        private static AppExportLogRepository _appExportLogRepository;
        private static ItemServiceRelationRepository _itemServiceRelationRepository;
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
        private MetaItemTypeRepository _metaItemTypeRepository;
        private ItemPropertyWordRepository _itemPropertyWordRepository;
        private ItemMetaitemRelationPropertyRepository _itemMetaitemRelationPropertyRepository;
        private ItemRelationRepository _itemRelationRepository;
        private ExportLogFilesRepository _exportLogFilesRepository;
        private ExportLogRepository _exportLogRepository;
        private MetaItemPropertyWordRepository _metaItemPropertyWordRepository;
        private PropertyCategorySequenceRepository _propertyCategorySequenceRepository;
        private ViewRepository _viewRepository;
        private WordRepository _wordRepository;

        /// <summary>
        /// Fallback credentials set through SetCredentials; SpCredentials returns them only while
        /// authenticationInfo is null.
        /// </summary>
        private SharePointCredentials _spCredentials;
        /// <summary>
        /// Accumulator filled by the recursive GetWebMethodGroupItems. It is an instance field that
        /// is appended to and not cleared in this code, so items from every call on the same
        /// instance remain in it.
        /// </summary>
        List<Repository.Models.Item> webMethodGroupItems = new List<Repository.Models.Item>();
        private bool isValidExport = true;
        private string inValidExportMessage = string.Empty;

        //constants
        public const string ConstManageSiteCollection = "managesitecollection";
        public const string ConstUniqueKey = "UniqueKey";
        public const string ConstManageSite = "managesite";
        public const string ConstManagePage = "managepage";

        /// <summary>
        /// Replaced by Post for each target application with the result of
        /// GetAuthenticationDetails. While it is non-null it takes precedence over _spCredentials
        /// in SpCredentials.
        /// </summary>
        private AuthenticationInfo authenticationInfo;
        private string contentHubUrl;

        string publishedToHubResult = string.Empty;
        Dictionary<ApplicationExportLog, ServiceInfo> dicDocumentSetContentType = new Dictionary<ApplicationExportLog, ServiceInfo>();
        private string baseURL;
        private string adminURL;
        private string serviceForbaseURL;
        private bool isItemPublishedToHub;
        private bool isItemPublishedToSiteCollection = false;
        private bool exportCompletedSucessfully;
        private bool isContentTypeAppliedToLibrary = false;
        private bool isContentTypeRemovedFromList = false;
        private bool isItemsPresentInList;
        private string Culture = "en-US";
        private List<String> lstDocumentSetContentTypeToDelete = new List<string>();
        private List<ExportedContentTypes> ctCacheList = new List<ExportedContentTypes>();

        private ItemDto startPointItem;
        /// <summary>
        /// Loaded by Post from all application export log rows ordered by Id, before any
        /// application is processed.
        /// </summary>
        private List<ApplicationExportLog> appExpLogs = null;
        private bool isUpdatedForExport = false;

        private int currentItemServiceRelation = 0;

        private const string ExportLogDirectory = "Log/Export";
        private const string ExportLogFileName = "ExportStatus.xml";
        /// <summary>
        /// Opened at the start of Post, also handed to exportDto.LogFile, written through
        /// WriteToLogFile and closed in Post's finally block.
        /// </summary>
        private StreamWriter exportLogFile;
        /// <summary>
        /// Taken from request.SingleItemExport in Post.
        /// </summary>
        private bool isSingleApplicationExport;

        private bool bContentTypeAsPoint = false;
        private bool bExportNotRequired;
        /// <summary>
        /// Read after the application loop in Post. Together with exportDto.ExecuteTimerJob it
        /// decides whether the timer job thread starts and which success message is returned.
        /// </summary>
        private bool bExportCreatedCT = false;
        /// <summary>
        /// Id of the ExportLogFiles row that Post inserts for the current application.
        /// </summary>
        private int exportLogFileId;
        private int exportedViewID;
        List<string> serviceNames = new List<string> { "contenttype management", "contenttype management sitecollectie" };
        /// <summary>
        /// Assigned in Post only when a "ContentType Management" relation is found for the
        /// WebMethodGroup meta item. Otherwise it keeps 0 or the value from an earlier application.
        /// </summary>
        private int iContentTypeMgmtId = 0;
        /// <summary>
        /// Taken from request.CTColumnSync in Post.
        /// </summary>
        private bool bExportColumnForSPFA = false;
        /// <summary>
        /// Taken from request.DoNotImportItems in Post.
        /// </summary>
        private bool DoNotExportItem = false;

        private List<ItemDto> childItemsToExport = new List<ItemDto>();

        private const string Hashtoken = "HASH_TOKEN_PLACEHOLDER";
        private const string WsdlDirectory = "webservicewsdl";

        /// <summary>
        /// Run-wide export settings. Post assigns its LogFile and later reads ExecuteTimerJob and
        /// IsOnlineEnvironment from it.
        /// </summary>
        ExportDto exportDto = new ExportDto();
        /// <summary>
        /// The methods below use the repository and action fields directly, with no null checks, so
        /// construction must leave them assigned.
        /// </summary>
        public SharePointExportAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase, int? userId)
            : base(TenantDbContext, MongoDatabase, userId)
        {
            InitializeRepositories();
        }


        /// <summary>
        /// Stored credentials are used only while no application's authentication info has been
        /// loaded; see SpCredentials.
        /// </summary>
        public void SetCredentials(SharePointCredentials spCredentials)
        {
            _spCredentials = spCredentials;
        }

        /// <summary>
        /// Resolved on each read. Once Post has loaded authenticationInfo, new credentials are
        /// built from it: if UseApplication is false they carry user name, password and domain; if
        /// it is true they are typed as Application and carry no domain. Otherwise the value given
        /// to SetCredentials is returned, which is null if that method was never called.
        /// </summary>
        private SharePointCredentials SpCredentials
        {
            get
            {
                if (authenticationInfo != null)
                {
                    if (!authenticationInfo.UseApplication)
                        return new SharePointCredentials(authenticationInfo.UserName, authenticationInfo.Password, authenticationInfo.Domain);
                    else
                        return new SharePointCredentials(authenticationInfo.UserName, authenticationInfo.Password, SharePointCredentialsType.Application);
                }
                else
                    return _spCredentials;
            }
        }

        /// <summary>
        /// Lists web method group items under the items related to a web service application, each
        /// with its hierarchy text. If the application has no relations, the response keeps its
        /// defaults and no status code is set.
        /// </summary>
        public WebMethodGroupItemListResponse Get(WebmethodGroupItemsRequest request)
        {
            WebMethodGroupItemListResponse response = new WebMethodGroupItemListResponse();

            try
            {
                // Relations in either direction; the loop below takes whichever end is not the
                // requested application.
                var itemRelations = _itemRelationRepository.GetItemRelationsByItemId(request.WSApplicationItemId).ToList();
                if (itemRelations != null && itemRelations.Count > 0)
                {
                    var metaItem = _metaItemRepository.GetMetaItemByName(SystemMetaItems.WebServiceMetaItem).Select(m => m.Id).FirstOrDefault();
                    var metaItemWebMethodGroup = _metaItemRepository.GetMetaItemByName("WebMethodGroup").Select(m => m.Id).FirstOrDefault();
                    foreach (var itemRelation in itemRelations)
                    {
                        if (metaItem == metaItem)
                        {
                            // For a relation 10→20 and a request for item 10, this gives 20; for
                            // 20→10 it also gives 20.
                            var itemIdToGet = itemRelation.FromItemId == request.WSApplicationItemId ? itemRelation.ToItemId : itemRelation.FromItemId;
                            // Appends to the webMethodGroupItems field rather than returning a
                            // list, so the loop below reads everything gathered so far, including
                            // items from earlier relations.
                            GetWebMethodGroupItems(metaItemWebMethodGroup, itemIdToGet);
                            var webservices = new List<FirstLevelItemDto>() { };
                            foreach (var item in webMethodGroupItems)
                            {
                                var itemHirarchy = itemAction.GetItemHirarchy(item.Id, item.Name);
                                webservices.Add(new FirstLevelItemDto() { Id = item.Id, MetaItemId = item.MetaItemId, Name = item.Name, BelongsTo = itemHirarchy, ParentId = item.ParentId });
                            }
                            // Overwritten on each relation, but from the accumulated list, so the
                            // last assignment holds every gathered item sorted by Id.
                            response.Items = webservices.OrderBy(o => o.Id).ToList();
                            response.StatusCode = "200";
                            response.StatusMessage = Resource.RequestCompletedSuccessfully;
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

        public RelatedItemListByItemIdResponse Get(RelatedItemListByItemIdRequest request)
        {
            RelatedItemListByItemIdResponse response = new RelatedItemListByItemIdResponse();
            try
            {
                // Fetches the relation tree for the item, restricted to the requested
                // applications; DocumentCTHierarchy asks for the document content type hierarchy
                // as well.
                var itemServiceRelations = itemServiceRelationAction.Get(new ItemServiceRelationListRequest()
                {
                    Id = request.Id,
                    DocumentCTHierarchy = true,
					ApplicationIds = request.ApplicationIds
				}).ItemServiceRelations.ToList();
				// An empty tree is answered as record not found with "500"; nothing is cached in
				// that case.
				if (itemServiceRelations != null && itemServiceRelations.Count() <= 0)
                {
                    response.StatusCode = "500";
                    response.StatusMessage = Resource.RecordNotFound;
                }
                else
                {
                    List<ExportStatusDto> itemServicesForExport = new List<ExportStatusDto>();
                    // Three cache entries keyed by StatusId track one export: the start point
                    // rows, the progress percentage and the relation tree. All three are deleted
                    // first, so rows from an earlier run with the same StatusId are replaced
                    // rather than mixed with this one.
                    string webServiceExportStartPointId = string.Format("WebServiceExportStartPointId_{0}", request.StatusId);
                    CacheManager cacheManager = new CacheManager(new MemoryCacher());
                    cacheManager.Delete(webServiceExportStartPointId);

                    string exportPercentageCacheName = string.Format("ExportPercentage_{0}", request.StatusId);
                    cacheManager.Delete(exportPercentageCacheName);

                    string itemServiceRelationsCacheName = string.Format("ExportItemServiceRelationTree_{0}", request.StatusId);
                    cacheManager.Delete(itemServiceRelationsCacheName);
                    // The raw tree is cached so later calls for the same StatusId can read it back
                    // without querying again.
                    cacheManager.Add(itemServiceRelationsCacheName, itemServiceRelations);

                    // Roots are visited in Id order, so rows appear in a stable order for the same
                    // data.
                    foreach (var itemServiceRelation in itemServiceRelations.OrderBy(i => i.Id))
                    {
                        FindChildItemServiceRelation(itemServicesForExport, itemServiceRelation, string.Empty, request.SingleItemExport, request.Id);
                    }

                    // When no row qualifies, Items stays unset and the response is still "200".
                    if (itemServicesForExport.Count > 0)
                    {
                        response.Items = itemServicesForExport;
                        if (itemServicesForExport.Count > 0 && !cacheManager.ContainsKey(webServiceExportStartPointId))
                        {
                            cacheManager.Add(webServiceExportStartPointId, itemServicesForExport);
                        }
                        if (!cacheManager.ContainsKey(exportPercentageCacheName))
                        {
                            // Seeded at 1 so a status poll shows the export as started; Post's
                            // finally block raises it to 100.
                            cacheManager.Add(exportPercentageCacheName, 1);
                        }
                    }
                    response.StatusCode = "200";
                    response.StatusMessage = Resource.RequestCompletedSuccessfully;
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
        /// Polling endpoint. It reads the rows and percentage cached for StatusId; missing keys
        /// leave WebServiceExportResult null and ExportPercentage at its default, and the call
        /// still returns "200".
        /// </summary>
        public SharePointItemExportStatusResponse Get(SharePointItemExportStatusRequest request)
        {
            SharePointItemExportStatusResponse response = new SharePointItemExportStatusResponse();
            try
            {
                List<ExportStatusDto> itemServicesForExport = new List<ExportStatusDto>();
                string webServiceExportStartPointId = string.Format("WebServiceExportStartPointId_{0}", request.StatusId);
                CacheManager cacheManager = new CacheManager(new MemoryCacher());
                if (cacheManager.ContainsKey(webServiceExportStartPointId))
                {
                    response.WebServiceExportResult = cacheManager.GetValue(webServiceExportStartPointId) as List<ExportStatusDto>;
                }

                string exportPercentageCacheName = string.Format("ExportPercentage_{0}", request.StatusId);
                if (cacheManager.ContainsKey(exportPercentageCacheName))
                {
                    // The stored value is the int 1 or 100 written by the other methods;
                    // Convert.ToInt16 narrows it to the response's type.
                    response.ExportPercentage = Convert.ToInt16(cacheManager.GetValue(exportPercentageCacheName));
                }

                response.StatusCode = "200";
                response.StatusMessage = Resource.RequestCompletedSuccessfully;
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
        /// Removes the same three StatusId keys that Get(RelatedItemListByItemIdRequest) creates.
        /// Errors are only logged, because this method returns nothing.
        /// </summary>
        public void Post(ClearItemExportStatusCacheRequest request)
        {
            try
            {
                string webServiceExportStartPointId = string.Format("WebServiceExportStartPointId_{0}", request.StatusId);
                CacheManager cacheManager = new CacheManager(new MemoryCacher());
                cacheManager.Delete(webServiceExportStartPointId);

                string exportPercentageCacheName = string.Format("ExportPercentage_{0}", request.StatusId);
                cacheManager.Delete(exportPercentageCacheName);

                string itemServiceRelationsCacheName = string.Format("ExportItemServiceRelationTree_{0}", request.StatusId);
                cacheManager.Delete(itemServiceRelationsCacheName);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Exports the start point item to each requested application in turn. response is
        /// overwritten for each application, but the finally block rewrites status code and message
        /// again from isExported, which stays false once any application has failed.
        /// </summary>
        public SharePointItemExportResponse Post(SharePointItemExportRequest request)
        {
            bool isExported = false;
            bool anyApplicationFailed = false;
            SharePointItemExportResponse response = new SharePointItemExportResponse();
            try
            {
                Logger.Info("SharePointItemExport Post() StartPointItemId:" + request.StartPointItemId);
                // A zero start point sets this message, but the finally block then replaces it
                // with ExportUnSucessful because isExported is still false; the status code stays
                // "500".
                if (request.StartPointItemId == 0)
                {
                    response.StatusCode = "500";
                    response.StatusMessage = Resource.StartPointIsNotSelected;
                }
                else
                {
                    // These request options are copied into fields, where the rest of the export
                    // reads them instead of the request.
                    Culture = request.Culture;
                    isSingleApplicationExport = request.SingleItemExport;
                    bExportColumnForSPFA = request.CTColumnSync;
                    DoNotExportItem = request.DoNotImportItems;
                    appExpLogs = _appExportLogRepository.GetAll().OrderBy(obj => obj.Id).ToList();
                    //*************************instantiate log variables*******************
                    if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + ExportLogDirectory))
                        Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + ExportLogDirectory);

                    // One text log per Post call, placed under the application base directory in
                    // Log/Export; GetDate supplies the name part.
                    string exportLogFileName = "Export_" + GetDate(DateTime.Now) + ".txt";
                    Logger.Info("SharePointItemExport Post() exportLogFileName:" + exportLogFileName);
                    exportLogFile = OpenFile(AppDomain.CurrentDomain.BaseDirectory + ExportLogDirectory + Path.DirectorySeparatorChar + exportLogFileName);
                    exportDto.LogFile = exportLogFile;
                    // With no ApplicationIds nothing is exported, isExported stays false and the
                    // finally block reports an unsuccessful export.
                    if (request.ApplicationIds != null)
                    {
                        var applications = _itemRepository.GetAllItemsByItemIds(request.ApplicationIds).ToList();
                        foreach (var application in applications)
                        {
                            var itemRequest = new ItemRequestById();
                            itemRequest.Id = application.Id;
                            itemRequest.IncludeChildItems = false;
                            itemRequest.IncludeProperties = true;
                            var applicationItem = itemAction.Get(itemRequest).Item;
                            // Replaces authenticationInfo for this application, so SpCredentials
                            // resolves to this application's account for everything that follows
                            // in this iteration.
                            authenticationInfo = GetAuthenticationDetails(applicationItem);

                            ItemRequestById _itemrequest = new ItemRequestById { Id = request.StartPointItemId, IncludeChildItems = false };
                            // The start point is loaded again for each application without child
                            // items, and the shared startPointItem field is reassigned.
                            startPointItem = itemAction.Get(_itemrequest).Item;

                            if (startPointItem == null)
                            {
                                response.StatusCode = "500";
                                response.StatusMessage = Resource.StartPointDoesNotExists;
                            }
                            else
                            {
                                Logger.Info("SharePointItemExport Post() startPointItem:" + startPointItem.Name);
                                // ModifiedBy must have a value: a null ModifiedBy throws
                                // InvalidOperationException here, which the catch block turns into
                                // a "500" response.
                                var modifiedBy = _itemRepository.GetById(request.ModifiedBy.Value);
                                WriteToLogFile(exportLogFile, "Export Started for Item -> " + startPointItem.Name + ", by user -> " + modifiedBy.Name + ", in application -> " + applicationItem.Name);
                                WriteToLogFile(exportLogFile, "Single Item export option -> " + request.SingleItemExport + ", Column export  -> " + request.CTColumnSync);

                                var exportlogFileForDb = new ExportLogFiles()
                                {
                                    ItemName = startPointItem.Name,
                                    ExportItemId = startPointItem.Id,
                                    FileName = exportLogFileName,
                                    Status = GetEntityStatusJson(EntityStatus.Created)
                                };
                                // The ExportLogFiles row is inserted in its own transaction, and
                                // its Id is kept in exportLogFileId for the rest of this
                                // application's export.
                                TenantDbContext.RunInTransaction(() =>
                                {
                                    exportLogFileId = _exportLogFilesRepository.Add(exportlogFileForDb).Id;
                                });

                                // Looks up the WebMethodGroup meta item and the item behind its
                                // first "ContentType Management" relation; a zero id skips the
                                // lookup.
                                var metaItemContentType = _metaItemRepository.GetMetaItemByName("WebMethodGroup").Select(m => m.Id).FirstOrDefault();
                                if (metaItemContentType > 0)
                                {
                                    var ctMgmt = _itemMetaitemRelationRepository.GetRelatedMetaItemsFromItem(metaItemContentType, "ContentType Management").FirstOrDefault();
                                    if (ctMgmt != null)
                                    {
                                        iContentTypeMgmtId = ctMgmt.ItemId;
                                    }
                                }
                                // Failure is sticky across applications. With three applications
                                // where the first succeeds, the second fails and the third
                                // succeeds, isExported becomes true, false and then false, because
                                // anyApplicationFailed was set by the second.
                                isExported = StartPointExportApplication(application, request.SingleItemExport, request.StatusId, applicationItem.ItemProperties) && !anyApplicationFailed;
                                if (!isExported)
                                    anyApplicationFailed = true;
                                // The response is rewritten for each application; only the last
                                // application's values survive, before the finally block overrides
                                // them again.
                                response.Id = request.StartPointItemId;

                                if (isExported == true)
                                {
                                    response.StatusCode = "200";
                                    response.StatusMessage = Resource.ExportSucessful;
                                }
                                else
                                {
                                    response.StatusCode = "500";
                                    response.StatusMessage = Resource.ExportUnSucessful;
                                }
                            }
                        }

                        // Invoke Timer Job on Demand
                        if (exportDto.ExecuteTimerJob && bExportCreatedCT && !exportDto.IsOnlineEnvironment)
                        {
                            // Started only when a timer job is requested, content types were
                            // created and the environment is not online. The thread is not joined,
                            // so Post can return while RunTimerJobOnDemand is still running.
                            var timerThread = new Thread(() =>
                            {
                                RunTimerJobOnDemand();
                            });
                            timerThread.Start();
                        }
                    }
                }                
            }            
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                // exportLogFile is null if the failure happened before it was opened.
                WriteToLogFile(exportLogFile, ex.Message);
            }
            finally
            {
                // Progress is set to 100 whether the export succeeded or failed, but only if the
                // key was seeded by Get(RelatedItemListByItemIdRequest).
                string exportPercentageCacheName = string.Format("ExportPercentage_{0}", request.StatusId);
                CacheManager cacheManager = new CacheManager(new MemoryCacher());
                if (cacheManager.ContainsKey(exportPercentageCacheName))
                {
                    cacheManager.Update(exportPercentageCacheName, 100);
                }

                // The final status comes from isExported alone and replaces whatever the loop or
                // catch block set. The timer-job message is used only when content types were
                // created and a timer job is requested.
                if (isExported)
                {
                    response.StatusCode = "200";
                    if (bExportCreatedCT)
                    {
                        if (exportDto.ExecuteTimerJob)
                        { 
                            response.StatusMessage = Resource.ExportSucessfulWithTimerJob;
                        }
                        else
                        {
                            response.StatusMessage = Resource.ExportSucessful;
                        }
                    }
                    else
                    {
                        response.StatusMessage = Resource.ExportSucessful;
                    }
                }
                else
                {
                    response.StatusCode = "500";
                    response.StatusMessage = Resource.ExportUnSucessful;
                    WriteToLogFile(exportLogFile, "Export is unsuccessful.");
                }

                // Runs on every path, including early exits, so the log is closed once per Post
                // call.
                CloseFile(exportLogFile);
            }
            return response;
        }

        /// <summary>
        /// Lists every web service application item and flags which ones count as exported for the
        /// item given by request.Id.
        /// </summary>
        public WebApplicationItemListResponse Get(WebServiceApplicationItemRequest request)
        {
            WebApplicationItemListResponse response = new WebApplicationItemListResponse();

            try
            {
                // Meta items of type WebServiceApplication are collected first; an empty result
                // leaves the response without items or status code.
                var webApplicationMetaItemIds = _metaItemRepository.GetMetaItemsByType("WebServiceApplication", 0).Select(s => s.Id).ToList();
                if (webApplicationMetaItemIds != null && webApplicationMetaItemIds.Count > 0)
                {
                    var webApplicationItems = _itemRepository.GetItemsByMetaItems(webApplicationMetaItemIds).ToList();
                    if (webApplicationItems != null && webApplicationItems.Count > 0)
                    {
                        var exportedApplicationIds = new List<int>();
                        // When request.Id is positive, the flags come from the export log's
                        // application ids for that item; a zero Id skips straight to the default
                        // below.
                        if (request.Id > 0)
                        {
                            var exportedApplicationLogs = _appExportLogRepository.GetExportedApplicationIds(request.Id).ToList();
                            if (exportedApplicationLogs.Count > 0)
                            {
                                exportedApplicationIds = exportedApplicationLogs.Select(o => o.ApplicationId.Value).ToList();
                            }
                            else if (webApplicationItems.Any(obj => obj.Name.ToLower().Contains("office365")))
                            {
                                // Fallback when the item has no export log: the first application
                                // whose name contains "office365", compared in lower case, is
                                // flagged only if it has a non-empty "adminurl" property.
                                var webApplicationItem = webApplicationItems.Where(obj => obj.Name.ToLower().Contains("office365")).FirstOrDefault();
                                if (webApplicationItem != null)
                                {
                                    var itemPropertiesResponse = itemPropertyAction.Get(new ItemPropertyListRequest() { Id = webApplicationItem.Id }, false, false);
                                    var itemPropertyList = itemPropertiesResponse.ItemProperties.ToList();
                                    var adminUrlProp = itemPropertyList.Where(p => p.Name.ToLower().Equals("adminurl")).FirstOrDefault();
                                    if (adminUrlProp != null && !string.IsNullOrEmpty(adminUrlProp.PropertyValueWord))
                                    {
                                        exportedApplicationIds.Add(webApplicationItem.Id);
                                    }
                                }
                            }
                        }
                        // When no rule flagged an application, the first item in the order
                        // returned by the repository is flagged, before the Id sort below.
                        if (exportedApplicationIds.Count == 0)
                        {
                            exportedApplicationIds.Add(webApplicationItems[0].Id);
                        }

                        var webApplications = new List<WebApplcationItemDto>() { };
                        foreach (var item in webApplicationItems)
                        {
                            var itemHirarchy = itemAction.GetItemHirarchy(item.Id, item.Name);

                            // Exported is true only for ids gathered above; every other
                            // application is listed as not exported.
                            webApplications.Add(new WebApplcationItemDto() { Id = item.Id, Name = item.Name, BelongsTo = itemHirarchy, Exported = exportedApplicationIds.Contains(item.Id) });
                        }
                        response.Items = webApplications.OrderBy(o => o.Id).ToList();
                        response.StatusCode = "200";
                        response.StatusMessage = Resource.RequestCompletedSuccessfully;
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
        /// Depth-first walk that adds every non-deleted item of the given meta item under ParentId,
        /// then repeats for each added item's children. For parent 5 with child 7, which has child
        /// 9, the list receives 7 and then 9.
        /// </summary>
        private void GetWebMethodGroupItems(int metaItemId, int ParentId)
        {
            try
            {
                var webMethodGroupItemsExported = _itemRepository.GetItemsByMetaItemAndParentItem(metaItemId, ParentId).ToList();
                // Items whose status list has any entry equal to EntityStatus.Deleted are dropped,
                // and their descendants are therefore not visited either.
                webMethodGroupItemsExported = webMethodGroupItemsExported.Where(w => !this.GetDtoListObject<TestSyncLibrary.Common.Dto.StatusDto>(w.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted))).ToList();

                if (webMethodGroupItemsExported != null && webMethodGroupItemsExported.Count > 0)
                {
                    foreach (var itemRelation in webMethodGroupItemsExported)
                    {
                        webMethodGroupItems.Add(itemRelation);
                        GetWebMethodGroupItems(metaItemId, itemRelation.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception only ends the current branch; items already added stay in
                // webMethodGroupItems.
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Walks one relation subtree and appends a row for each relation at or below the start
        /// point item. hierarchyPath carries the names from the root down to the parent.
        /// </summary>
        private void FindChildItemServiceRelation(List<ExportStatusDto> responseItems, ItemServiceRelationDto itemServiceRelation, string hierarchyPath, bool singleItemExport, int startPointItemId, bool addItemServiceRelation = false)
        {
            try
            {
                var childItem = _itemRepository.GetById(itemServiceRelation.ItemId);
                // Once the start point is reached the flag is passed down through recursion, so
                // every descendant is also included.
                if (!addItemServiceRelation && itemServiceRelation.ItemId == startPointItemId)
                    addItemServiceRelation = true;

                if (responseItems != null)
                {
                    if (!string.IsNullOrEmpty(hierarchyPath))
                    {
                        // The path lists the current item first. With root A and child B, A gets
                        // "A", and B turns "A" into "->A" and then "B->A".
                        hierarchyPath = "->" + hierarchyPath;
                    }
                    hierarchyPath = childItem.Name + hierarchyPath;
                    // Relations of the "ContentType for DocumentSets" service are not listed,
                    // compared ignoring case, but their children are still visited.
                    if (addItemServiceRelation && string.Compare(itemServiceRelation.ServiceName, "ContentType for DocumentSets", true) != 0)
                    {
                        responseItems.Add(new ExportStatusDto() { Name = childItem.Name, BelongsTo = hierarchyPath, Id = childItem.Id, ItemServiceRelationId = itemServiceRelation.Id, IsExported = false, Status = ExportProgressStatus.NotStarted });
                    }
                }

                // Children are visited while the start point has not yet been found, or in a full
                // export. In a single item export, the walk stops below the start point's row, so
                // only that row is listed.
                if (!addItemServiceRelation || !singleItemExport)
                {
                    foreach (var childItem1 in itemServiceRelation.Children.OrderBy(i => i.Id))
                    {
                        FindChildItemServiceRelation(responseItems, childItem1, hierarchyPath, singleItemExport, startPointItemId, addItemServiceRelation);
                    }
                }
            }
            catch (Exception ex)
            {
                // An error on one relation skips that subtree only; rows already added stay in
                // responseItems.
                Logger.Error(ex);
                WriteToLogFile(exportLogFile, ex.Message);
            }
        }
    }
}
