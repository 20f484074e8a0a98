/*
 * Exports a configured list view to SharePoint, reports its progress through a shared cache, and
 * offers console routines that push view data into existing SharePoint lists.
 * Get(RelatedListCombineViewRequest) flattens the item-service relation tree into ExportStatusDto
 * entries and seeds two cache entries keyed by StatusId. Post runs the export, marks entries
 * through SetExportStatusForItem and sets the percentage to 100 when it ends.
 * Get(ListViewExportStatusRequest) reads both entries back for polling. Post logs to a per-run
 * text file and records results in the application export log, so exporting the same view again
 * updates its entries.
 */
using System;
using System.IO;
using TestSyncLibrary.Common.Dto;
using System.Linq;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Cache;
using TestSyncLibrary.Library.SharePoint;
using AuthenticationInfo = TestSyncLibrary.Actions.ExportActions.AuthenticationInfo;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Repository.Models;
using System.Collections.Generic;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Common.Enums;
using Newtonsoft.Json;
using System.Data;
using TestSyncLibrary.Actions.ItemServiceRelationActions;
using System.Text;
using Microsoft.SharePoint.Client.Publishing;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
using Repository = TestSyncLibrary.Repository;
using Resources = TestSyncLibrary.Resources;

namespace ExportActions
{
    /// <summary>
    /// Holds every repository and action the export needs, all built once from the tenant database
    /// context. The only state that changes across calls is the shared exportDto, the credentials
    /// property, the current log writer and the log-file id.
    /// </summary>
    public class SharePointViewExportAction : AbstractAction
    {
        private ItemAction itemAction;
        private ItemServiceRelationAction itemServiceRelationAction;
        private MetaItemAction metaItemAction;
        private MetaItemPropertyAction metaItemPropertyAction;
        private ItemRelationPropertyAction itemRelationPropertyAction;
        private MetaItemRepository _metaItemRepository;
        private ItemRepository _itemRepository;
        private PermissionMetaItemRepository _permissionMetaItemRepository;
        private AppExportLogRepository _appExportLogRepository;
        private ViewRepository _viewRepository;
        private WordRepository _wordRepository;
        private ItemServiceRelationRepository _itemServiceRelationRepository;
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
        private ItemMetaitemRelationPropertyRepository _itemMetaitemRelationPropertyRepository;
        private ExportLogFilesRepository _exportLogFilesRepository;
        private ItemRelationRepository _itemRelationRepository;
        private ItemRelationPropertyRepository _itemRelationPropertyRepository;
        private ItemRelationPropertyWordRepository _itemRelationPropertyWordRepository;
        /// <summary>
        /// Shared DTO that GetAuthenticationDetails fills with user name, password, domain and
        /// flags. Post passes this same instance to ExportManager, so its contents are whatever the
        /// last authentication lookup on this instance set.
        /// </summary>
        private ExportDto exportDto = new ExportDto();
        /// <summary>
        /// Used as the credentials only when the application item yields no authentication info.
        /// </summary>
        private SharePointCredentials SpCredentials { get; set; }

        /// <summary>
        /// Relative folder under the application base directory; Post creates it on demand and
        /// writes one log file per export into it.
        /// </summary>
        private const string ExportLogDirectory = "Log/Export";
        /// <summary>
        /// Writer for the current export's log, opened at the start of Post and closed in its
        /// finally block. Every write goes through WriteToLogFile, which ignores a null writer, so
        /// helpers called outside Post can log without a file being open.
        /// </summary>
        StreamWriter exportLogFile;
        /// <summary>
        /// Receives the id of the ExportLogFiles row that Post inserts for each export.
        /// </summary>
        int exportLogFileId = 0;

        public SharePointViewExportAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            // The boolean result is not checked; with no tenant context every repository and
            // action field stays null.
            InitializeRepositories();
        }
        /// <summary>
        /// Depth-first walk that appends one ExportStatusDto per relation from the start item
        /// downwards. addItemServiceRelation turns true once the walk reaches the relation whose
        /// ItemId equals startPointItemId, and it is handed down to descendants. Because it is a
        /// value parameter, the flag does not carry over to siblings, so only the start item and
        /// its subtree are added. hierarchyPath is built by prefixing, so it reads from the current
        /// item back to the root: a root "Site" with a child "List" gives "List-&gt;Site" for the
        /// child.
        /// </summary>
        private void FindChildItemServiceRelation(List<ExportStatusDto> responseItems, ItemServiceRelationDto itemServiceRelation, string hierarchyPath, bool singleItemExport, int startPointItemId, bool addItemServiceRelation)
        {
            try
            {
                // A missing item makes itm null, so the name access below throws. The catch logs
                // it and this node's subtree is not walked, while the caller's loop carries on
                // with the next sibling.
                Item itm = this._itemRepository.GetById(itemServiceRelation.ItemId);
                if (!addItemServiceRelation && itemServiceRelation.ItemId == startPointItemId)
                {
                    addItemServiceRelation = true;
                }
                // With a null list the walk still recurses but records nothing.
                if (null != responseItems)
                {
                    if (!string.IsNullOrEmpty(hierarchyPath))
                    {
                        hierarchyPath = "->" + hierarchyPath;
                    }

                    hierarchyPath = itm.Name + hierarchyPath;
                    // Relations whose service is the document-set content type, compared ignoring
                    // case, are left out of the status list, but their children are still walked.
                    if (addItemServiceRelation && string.Compare(itemServiceRelation.ServiceName, "ContentType for DocumentSets", true) != 0)
                    {
                        // Entries start as not exported with status NotStarted.
                        // SetExportStatusForItem later finds them by Id and ItemServiceRelationId.
                        responseItems.Add((new ExportStatusDto()
                        {
                            Name = itm.Name,
                            BelongsTo = hierarchyPath,
                            Id = itm.Id,
                            ItemServiceRelationId = itemServiceRelation.Id,
                            IsExported = false,
                            Status = ExportProgressStatus.NotStarted
                        }));

                    }
                }
                // With singleItemExport the walk stops right after adding the start item, so that
                // item produces exactly one entry. Until the start item is found, descent
                // continues regardless of the flag.
                if (!(addItemServiceRelation && singleItemExport))
                {
                    // Children are visited in Id order so the status list comes out in a stable
                    // order between calls.
                    foreach (var childResource in itemServiceRelation.Children.OrderBy(i => i.Id))
                    {
                        FindChildItemServiceRelation(responseItems, childResource, hierarchyPath, singleItemExport, startPointItemId, addItemServiceRelation);
                    }
                }



            }
            catch (Exception ex)
            {
                // WriteToLogFile tolerates a null writer, as when no Post on this instance has
                // opened a log file.
                Logger.Error(ex);
                WriteToLogFile(exportLogFile, ex.Message);
            }
        }
        /// <summary>
        /// Builds the export plan for a request. It fetches the relation tree for ExportListItemId
        /// with the request's application ids, flattens it with FindChildItemServiceRelation, and
        /// publishes the result in the cache under StatusId so that Post and the status poll can
        /// share it. Returns 200 with the items, or 500 with RecordNotFound when the walk produced
        /// nothing.
        /// </summary>
        public RelatedItemListByItemIdResponse Get(RelatedListCombineViewRequest request)
        {
            RelatedItemListByItemIdResponse response = new RelatedItemListByItemIdResponse();

            try
            {
                List<ExportStatusDto> webServiceExportedItems = new List<ExportStatusDto>();
                // Asks for the relation tree of the export list item, passing the request's
                // application ids.
                ItemServiceRelationListResponse itemServiceRelationListResponse =
                        itemServiceRelationAction.Get(new ItemServiceRelationListRequest
                        {
                            Id = request.ExportListItemId,
                            DocumentCTHierarchy = false,
                            ApplicationIds = request.ApplicationIds
                        });
                var itemServiceRelations = itemServiceRelationListResponse.ItemServiceRelations.ToList();
                // Roots are taken in Id order, and each walk starts with the flag off and an empty
                // path. Entries therefore appear only after the start item is met inside a tree.
                foreach (var itemServiceRelation in itemServiceRelations.OrderBy(i => i.Id))
                {
                    this.FindChildItemServiceRelation(webServiceExportedItems, itemServiceRelation, string.Empty, request.SingleItemExport, request.ExportListItemId, false);
                }
                if (webServiceExportedItems.Count > 0)
                {
                    // Key shared by Post, SetExportStatusForItem, CalculateAndSetPercentage and
                    // the status Get. For StatusId 42 it is "WebServiceExportStartPointId_42".
                    var exported_cache_key = string.Format("WebServiceExportStartPointId_{0}", request.StatusId);
                    CacheManager cacher = new CacheManager(new MemoryCacher());
                    // Entries left from an earlier run with the same StatusId are removed first,
                    // so the ContainsKey checks below do not keep stale values.
                    cacher.Delete(exported_cache_key);
                    var exported_percentage_key = string.Format("ExportPercentage_{0}", request.StatusId);
                    cacher.Delete(exported_percentage_key);
                    response.Items = webServiceExportedItems;
                    if (webServiceExportedItems.Count > 0 && !cacher.ContainsKey(exported_cache_key))
                    {
                        cacher.Add(exported_cache_key, webServiceExportedItems);
                    }
                    if (!cacher.ContainsKey(exported_percentage_key))
                    {
                        // The percentage starts at 1, not 0. CalculateAndSetPercentage and Post's
                        // finally block only update this key when it already exists, so without
                        // this entry no progress would ever be reported.
                        cacher.Add(exported_percentage_key, 1);
                    }
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
                else
                {
                    response.StatusCode = "500";
                    response.StatusMessage = Resources.Resources.Resource.RecordNotFound;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + e.Message;
            }

            return response;
        }

        /// <summary>
        /// Polling endpoint that returns the cached status list and percentage for StatusId. Either
        /// field is left unassigned when its key is missing, and the call still reports 200.
        /// </summary>
        public SharePointItemExportStatusResponse Get(ListViewExportStatusRequest request)
        {
            SharePointItemExportStatusResponse response = new SharePointItemExportStatusResponse();

            try
            {
                List<ExportStatusDto> resultDetails = new List<ExportStatusDto>();
                var exported_cache_key = string.Format("WebServiceExportStartPointId_{0}", request.StatusId);
                CacheManager cacher = new CacheManager(new MemoryCacher());
                // The value is cast with as, so a cached value of another type yields null instead
                // of throwing.
                if (cacher.ContainsKey(exported_cache_key))
                {
                    response.WebServiceExportResult = cacher.GetValue(exported_cache_key) as List<ExportStatusDto>;
                }
                var exported_percentage_key = string.Format("ExportPercentage_{0}", request.StatusId);
                if (cacher.ContainsKey(exported_percentage_key))
                {
                    // The cache holds an int written by Get or Post, or a long written by
                    // CalculateAndSetPercentage. Convert.ToInt16 accepts both for the 0 to 100
                    // range stored here.
                    response.ExportPercentage = Convert.ToInt16(cacher.GetValue(exported_percentage_key));
                }
                response.StatusCode = "200";
                response.StatusMessage = Resources.Resources.Resource.RequestCompletedSuccessfully;

            }
            catch (Exception e)
            {
                Logger.Error(e);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + e.Message;
            }

            return response;
        }

        /// <summary>
        /// Joins the values of every key that contains "ID" and is longer than two characters,
        /// separated by "-", in the order the dictionary enumerates its keys. A key that is exactly
        /// "ID" is ignored, and the match is case-sensitive. Example:
        /// {"Title":"A","ListID":"5","SiteID":"7"} gives "5-7"; "ItemId" would not match.
        /// </summary>
        public string getUniqueID(Dictionary<string, string> dictValues)
        {
            string uniqueID = "";
            foreach (string key in dictValues.Keys)
            {
                if (key.Contains("ID") && key.Length > 2)
                {
                    if (string.IsNullOrEmpty(uniqueID))
                    {
                        uniqueID = dictValues[key].ToString();
                    }
                    else
                    {
                        uniqueID = uniqueID + "-" + dictValues[key].ToString();
                    }
                }
            }
            return uniqueID;
        }

        /// <summary>
        /// Exports one list view to SharePoint. It resolves list settings from up to four named
        /// configuration items and finds the application the list item belongs to. It then maps the
        /// view's columns to SharePoint field types, parses the view's CSV data into list items,
        /// hands the DTO to ExportManager and records the outcome in the application export log.
        /// Progress is reported through the cache entries set by Get, and each step writes to a
        /// per-run log file.
        /// </summary>
        public SharePointItemExportResponse Post(SharePointViewExportRequest request)
        {
            SharePointItemExportResponse response = new SharePointItemExportResponse();

            try
            {
                // Separator for parsing the view's CSV below. Every character of it acts as a
                // separator on its own, so ";|" splits on either character.
                var colSep = string.IsNullOrEmpty(request.ColSep) ? ";" : request.ColSep;
                // The base directory and the relative folder are joined by plain concatenation;
                // the folder is created only when it is absent.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + ExportLogDirectory))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + ExportLogDirectory);
                }
                // The name comes from GetDate in the form Export_yyyyMMdd_HHmmss.txt, with
                // one-second resolution. OpenFile overwrites a file of the same name.
                string filename = "Export_" + GetDate(DateTime.Now) + ".txt";

                // From here on each step writes to this file, which stays open until the finally
                // block closes it.
                exportLogFile = OpenFile(AppDomain.CurrentDomain.BaseDirectory + ExportLogDirectory + Path.DirectorySeparatorChar + filename);

                var exportItemId = request.ItemId != 0 ? request.ItemId : request.MetaItemId;

                // Defaults used when no config property overrides them. SubViewCount is later
                // converted with Convert.ToInt32 and handed to CreateListFromCombineView, so a
                // non-numeric override throws and ends the export through the outer catch.
                string SubViewCount = "100";
                bool ShowOnQuickLaunch = true;
                // Fetches the view's rows as CSV text plus column metadata for the meta item. Its
                // StatusCode must be "200" further down for the export to go ahead.
                ItemByViewResponse listViewItemResponse = this.itemAction.Get(new ItemByViewRequest
                {
                    ViewId = request.StartPointViewId,
                    Id = request.MetaItemId,
                    IsMetaItem = true,
                    IsCSVExport = true,
                    ColSep=request.ColSep
                });
                // Collects whichever of the four named configuration items exist under the
                // WebMethodGroup meta item; each is tried in turn below.
                List<Repository.Models.Item> configItems = new List<Repository.Models.Item>();
                // This meta item must exist, because every lookup below reads its Id.
                MetaItem webMethodGroup = this._metaItemRepository.GetMetaItemByName("WebMethodGroup").FirstOrDefault();
                Repository.Models.Item configListManagementItem = this._itemRepository.GetItemByNameAndMetaItemId("List Management", webMethodGroup.Id).FirstOrDefault();
                if (null != configListManagementItem)
                {
                    configItems.Add(configListManagementItem);
                }
                Repository.Models.Item configListManagementItemColl = this._itemRepository.GetItemByNameAndMetaItemId("List Management sitecollectie", webMethodGroup.Id).FirstOrDefault();
                if (null != configListManagementItemColl)
                {
                    configItems.Add(configListManagementItemColl);
                }
                Repository.Models.Item configDocListManagementItem = this._itemRepository.GetItemByNameAndMetaItemId("Document Library Management", webMethodGroup.Id).FirstOrDefault();
                if (null != configDocListManagementItem)
                {
                    configItems.Add(configDocListManagementItem);
                }
                Repository.Models.Item configDocListManagementItemColl = this._itemRepository.GetItemByNameAndMetaItemId("Document Library Management sitecollectie", webMethodGroup.Id).FirstOrDefault();
                if (null != configDocListManagementItemColl)
                {
                    configItems.Add(configDocListManagementItemColl);
                }

                int configMetaItemId = 0;
                // The meta item of the list item decides which configuration relation applies.
                // When the item is not found, configMetaItemId stays 0.
                Item currentListItem = _itemRepository.GetById(request.ItemId);
                if(null!= currentListItem)
                {
                    configMetaItemId = currentListItem.MetaItemId;
                }

                // SubViewCount and ShowOnQuickLaunch live outside this loop, so a value read for
                // one config item carries into the next. The status left on the response comes
                // from the last config item that has a relation to the meta item. Config items
                // without a relation only write to the log.
                foreach (Repository.Models.Item configItem in configItems)
                {
                    bool isValidConfigItem = false;

                    // Only the first relation between the config item and the meta item is used.
                    ItemMetaitemRelation itemMetaitemRelation = _itemMetaitemRelationRepository.GetRelationsByItemAndMetaitem(configItem.Id, configMetaItemId).FirstOrDefault();
                    if (null != itemMetaitemRelation)
                    {
                        foreach (ItemMetaitemRelationProperty itmRelationProps in _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationId(itemMetaitemRelation.Id).ToList())
                        {
                            // Reloads each relation property together with its words so that the
                            // default-value word can be read.
                            ItemMetaitemRelationProperty configProperty = _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationIdWithWord(itmRelationProps.Id, itemMetaitemRelation.MetaitemId.Value).FirstOrDefault();
                            if (null != configProperty)
                            {
                                if (string.Compare(configProperty.Name, "templateId", true) == 0 ||
                                        string.Compare(configProperty.Name, "showOnQuickLaunch", true) == 0)
                                {
                                    // The default-value word stores its chosen items as serialized
                                    // object items, and only the first one is used. Example:
                                    // templateId pointing at an item whose validated name is "250"
                                    // sets SubViewCount to "250".
                                    var configWord = configProperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.PropertyDefaultValue);
                                    string configWordItemIds = string.Empty;
                                    if (null != configWord && null != configWord.ObjectItemId)
                                    {
                                        IList<ObjectItemDto> configObjectItems = GetDeserializedObjectItems(configWord.ObjectItemId);
                                        if (null != configObjectItems && configObjectItems.Count > 0)
                                        {
                                            // The setting is the referenced item's ValidatedName,
                                            // not its Name; an empty validated name is ignored.
                                            Repository.Models.Item itm = _itemRepository.GetById(configObjectItems[0].Id);
                                            if (null != itm)
                                            {
                                                if (!string.IsNullOrEmpty(itm.ValidatedName))
                                                {
                                                    if (string.Compare(configProperty.Name, "templateId", true) == 0)
                                                    {
                                                        SubViewCount = itm.ValidatedName;
                                                    }
                                                    else if (string.Compare(configProperty.Name, "showOnQuickLaunch", true) == 0)
                                                    {
                                                        // The value is trimmed and lowercased before
                                                        // comparing, so " Yes " and "JA" both turn the
                                                        // setting on. Any other non-empty text turns it off.
                                                        ShowOnQuickLaunch = (itm.ValidatedName.Trim().ToLower().Equals("ja") || itm.ValidatedName.Trim().ToLower().Equals("yes"));
                                                    }
                                                    // A config item counts as valid only once at least
                                                    // one of the two properties has yielded a non-empty
                                                    // value. Otherwise the response becomes 500 with the
                                                    // not-configured message.
                                                    isValidConfigItem = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (isValidConfigItem)
                        {
                            ICView startPointView = _viewRepository.GetById(request.StartPointViewId);
                            // The export goes ahead only when the view exists, the CSV fetch
                            // succeeded and the group meta item was found. Otherwise nothing is
                            // exported, but the response below still reports success.
                            if (listViewItemResponse.StatusCode == "200" && startPointView != null && null != webMethodGroup)
                            {
                                // The config item's parent is taken as the site. The group item
                                // with the same name under WebMethodGroup is the service whose
                                // relations link list items to applications. ParentId must have a
                                // value here.
                                Repository.Models.Item siteItem = _itemRepository.GetById(configItem.ParentId.Value);
                                Repository.Models.Item groupItemForSite = _itemRepository.GetItemByNameAndMetaItemId(siteItem.Name, webMethodGroup.Id).FirstOrDefault();
                                if (null != groupItemForSite)
                                {
                                    List<ItemServiceRelation> itemServiceRelationsForSiteItem = new List<ItemServiceRelation>();
                                    var itemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByServiceId(groupItemForSite.Id).ToList();
                                    // A relation of the list item qualifies when its parent
                                    // relation is one of the site's service relations. The parent
                                    // relation's item is the application the list is exported to,
                                    // and one export runs for each qualifying relation.
                                    foreach (ItemServiceRelation itemServiceRelation in _itemServiceRelationRepository.GetItemServiceRelationsByItemId(request.ItemId).ToList())
                                    {
                                        // The ParentItemServiceId null check keeps top-level
                                        // relations of the list item from matching.
                                        var parentRelation = itemServiceRelations.Where(obj => obj.Id == itemServiceRelation.ParentItemServiceId && itemServiceRelation.ParentItemServiceId != null).FirstOrDefault();
                                        if (null != parentRelation)
                                        {
                                            // A fresh DTO is built for each relation, carrying the
                                            // quick-launch setting read from configuration.
                                            ListViewExportDto webServiceExportDto = new ListViewExportDto() { ShowOnQuickLaunch = ShowOnQuickLaunch };
                                            ListViewExportDto savedListViewsForWebService = new ListViewExportDto();
                                            Repository.Models.Item ApplicationItem = _itemRepository.GetById(parentRelation.ItemId);
                                            // The application must already have been exported. Its
                                            // export log supplies the ResponseData that
                                            // ExportManager later receives as its site, and the
                                            // application id used for credentials. Without such a
                                            // log, this relation is passed over.
                                            ApplicationExportLog applicationGuidLog = _appExportLogRepository.GetExportedApplicationIds(ApplicationItem.Id).FirstOrDefault();
                                            if (null != applicationGuidLog)
                                            {
                                                ItemDto applicationItem = itemAction.Get(new ItemRequest() { Id = applicationGuidLog.ApplicationId.Value, IncludeProperties = true }, false, false).Item;
                                                // ModifiedBy must have a value and name an existing
                                                // item, because its name is written to the log.
                                                Repository.Models.Item loggedInUser = _itemRepository.GetById(request.ModifiedBy.Value);
                                                WriteToLogFile(exportLogFile, "Export Started for Item -> " + webServiceExportDto.ViewGuid + ", by user -> " + loggedInUser.Name + ", in application -> " + applicationItem.Name);
                                                WriteToLogFile(exportLogFile, "Do not export items -> " + request.DoNotExportListItems.ToString());
                                                // The start view's stored JSON is its definition.
                                                // When that yields null, the column and item mapping
                                                // is skipped, but the export further down still runs
                                                // with an empty DTO.
                                                MetaItemViewDto currentSubView = GetDtoObject<MetaItemViewDto>(startPointView.ViewJSON);

                                                // The mode stays Created unless a matching earlier
                                                // export of this view is found below.
                                                ExportStatus exportWordStatus = ExportStatus.Created;
                                                ApplicationExportLog applicationWordParentExpLog = null;
                                                // Looks for an earlier export of this same view
                                                // among the child logs fetched for the list item,
                                                // the config item and the application. A log whose
                                                // first PropertyJSON entry has IsMetaitem set and a
                                                // CategoryId equal to the view id switches the run
                                                // to update mode. With several matches the last one
                                                // wins, because the loop does not stop early.
                                                List<ApplicationExportLog> existingExpoertLogs = _appExportLogRepository.GetChildExportLog(request.ItemId, itemMetaitemRelation.ItemId, ApplicationItem.Id).ToList();
                                                if (null != existingExpoertLogs && existingExpoertLogs.Count > 0)
                                                {
                                                    foreach (ApplicationExportLog expLog in existingExpoertLogs)
                                                    {
                                                        // Logs without PropertyJSON get a fresh
                                                        // PropertyJsonDto, which is then compared like any
                                                        // other.
                                                        var propJson = (expLog != null && expLog.PropertyJSON != null) ? (GetDtoListObject<PropertyJsonDto>(expLog.PropertyJSON).FirstOrDefault()) : (new PropertyJsonDto());
                                                        if (null != propJson && propJson.CategoryId == request.StartPointViewId && propJson.IsMetaitem == true)
                                                        {
                                                            applicationWordParentExpLog = expLog;
                                                            exportWordStatus = ExportStatus.Updated;
                                                        }
                                                    }
                                                }
                                                if (null != currentSubView)
                                                {
                                                    // The export name is chosen in this order: the
                                                    // request's ListName, then the name of the item with
                                                    // ItemId, then the meta item's name. Example: a
                                                    // ListName of "Projects" wins even when ItemId is
                                                    // set.
                                                    var metaItem = this.metaItemAction.Get(new MetaItemRequest() { Id = request.MetaItemId }).MetaItem;
                                                    webServiceExportDto.MetaItemId = request.MetaItemId;
                                                    webServiceExportDto.MetaItemName = metaItem.Name;
                                                    if (!string.IsNullOrEmpty(request.ListName))
                                                    {
                                                        webServiceExportDto.MetaItemName = request.ListName;
                                                    }
                                                    else if (request.ItemId > 0)
                                                    {
                                                        ItemResponse itemResponse = itemAction.Get(new ItemRequestById { Id = request.ItemId });
                                                        if (null != itemResponse)
                                                        {
                                                            webServiceExportDto.MetaItemName = itemResponse.Item.Name;
                                                        }
                                                    }
                                                    WriteToLogFile(exportLogFile, "MetaItem Name -> " + metaItem.Name);
                                                    webServiceExportDto.CombineViewId = request.StartPointViewId;
                                                    webServiceExportDto.ListViewName = request.ViewName;
                                                    WriteToLogFile(exportLogFile, "View Name -> " + request.ViewName);
                                                    // In update mode, the JSON saved by the previous run
                                                    // is read back. Its list and view GUIDs, column
                                                    // internal names and item GUIDs can then be copied
                                                    // onto this run's DTO.
                                                    if (null != applicationWordParentExpLog && !string.IsNullOrEmpty(applicationWordParentExpLog.ResponseData2))
                                                    {
                                                        savedListViewsForWebService = (ListViewExportDto)JsonConvert.DeserializeObject(applicationWordParentExpLog.ResponseData2, typeof(ListViewExportDto));
                                                        if (null != savedListViewsForWebService)
                                                        {
                                                            webServiceExportDto.ListGuid = savedListViewsForWebService.ListGuid;
                                                            webServiceExportDto.ViewGuid = savedListViewsForWebService.ViewGuid;
                                                        }
                                                    }
                                                    // Column definitions come from the same view fetch
                                                    // as the CSV data parsed further down.
                                                    if (null != listViewItemResponse.Columns && listViewItemResponse.Columns.Count > 0)
                                                    {
                                                        // Each column is mapped inside its own try, so one
                                                        // failing column is logged and left out while the
                                                        // rest continue.
                                                        foreach (ViewColumn col in listViewItemResponse.Columns)
                                                        {
                                                            try
                                                            {
                                                                CombineColumnDto combineViewColumn = new CombineColumnDto();
                                                                // IF CombineView`s column is MetaItem
                                                                if (col.IsMetaItem)
                                                                {
                                                                    // Meta-item columns carry no value type, so they are
                                                                    // exported as free-value text with no default and no
                                                                    // choices.
                                                                    combineViewColumn.ColumnId = col.MetaItemId;
                                                                    combineViewColumn.ColumnName = col.DisplayName;
                                                                    combineViewColumn.ColumnType = "Text";
                                                                    combineViewColumn.ColumnOriginalType = "FreeValue";
                                                                    combineViewColumn.DefaultValue = string.Empty;
                                                                    combineViewColumn.ChoiceXml = string.Empty;

                                                                    // IF CombineView`s column is the MetaItem for which the View has been created perform the mapping.
                                                                    if (col.MetaItemId == request.MetaItemId && col.MetaItemId == request.MetaItemId)
                                                                    {
                                                                        // Title is the standard SharePoint title field, so
                                                                        // the view's own meta-item column fills it.
                                                                        combineViewColumn.ColumnName = "Title";
                                                                    }


                                                                }
                                                                // IF CombineView`s column is not a MetaItem
                                                                else
                                                                {
                                                                    // Property columns take their type from the
                                                                    // property's value type, parsed ignoring case. A
                                                                    // value type outside the enum makes Enum.Parse
                                                                    // throw, and the catch drops that column. If the
                                                                    // property is not found, the column is still added
                                                                    // with only its sequence and any saved internal
                                                                    // name.
                                                                    MetaItemPropertyDto metaItemProperty = metaItemPropertyAction.Get(new MetaItemPropertyRequest { Id = col.MetaItemPropertyId }).MetaItemProperty;
                                                                    if (null != metaItemProperty)
                                                                    {

                                                                        string columnType = string.Empty;
                                                                        string choicesXml = string.Empty;

                                                                        combineViewColumn.ColumnId = metaItemProperty.Id;
                                                                        combineViewColumn.ColumnName = col.DisplayName;

                                                                        MetaItemPropertyValueType mpv = MetaItemPropertyValueType.None;
                                                                        mpv = (MetaItemPropertyValueType)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemProperty.ValueType, true);
                                                                        // The property's default word and raw value type
                                                                        // travel with the column alongside the mapped type.
                                                                        combineViewColumn.DefaultValue = metaItemProperty.DefaultWordValue;
                                                                        combineViewColumn.ColumnOriginalType = metaItemProperty.ValueType;
                                                                        // Maps each value type to a SharePoint field type
                                                                        // name; types without a case fall back to Text.
                                                                        switch (mpv)
                                                                        {
                                                                            case MetaItemPropertyValueType.Number:
                                                                                columnType = "Number";
                                                                                break;
                                                                            case MetaItemPropertyValueType.Date:
                                                                                columnType = "DateTime";
                                                                                break;

                                                                            case MetaItemPropertyValueType.Currency:
                                                                                columnType = "Currency";
                                                                                break;

                                                                            case MetaItemPropertyValueType.FreeValue:
                                                                                columnType = "Text";
                                                                                break;

                                                                            case MetaItemPropertyValueType.Hyperlink:
                                                                            case MetaItemPropertyValueType.URL:
                                                                                columnType = "URL";
                                                                                break;

                                                                            case MetaItemPropertyValueType.Boolean:
                                                                                columnType = "Boolean";
                                                                                break;

                                                                            case MetaItemPropertyValueType.FreeValueMultiLine:
                                                                            case MetaItemPropertyValueType.MultiLineEditor:
                                                                                columnType = "Note";
                                                                                break;

                                                                            // Choice columns list the names of the first-level
                                                                            // items of the value meta item, each escaped as XML
                                                                            // text. Items "A&B" and "C" give
                                                                            // <CHOICES><CHOICE>A&amp;B</CHOICE><CHOICE>C</CHOICE></CHOICES>.
                                                                            // With no value meta item, or no items, the result
                                                                            // is <CHOICES></CHOICES>.
                                                                            case MetaItemPropertyValueType.Object:
                                                                                columnType = "Choice";
                                                                                choicesXml = "<CHOICES>";
                                                                                if (metaItemProperty.ValueMetaItemId.HasValue)
                                                                                {
                                                                                    var choiceItemsData = itemAction.Get(new FirstLevelItemListByMetaItemRequest() { Id = metaItemProperty.ValueMetaItemId.Value }).Items;
                                                                                    if (null != choiceItemsData && choiceItemsData.Count > 0)
                                                                                    {
                                                                                        foreach (FirstLevelItemDto itm in choiceItemsData)
                                                                                        {
                                                                                            choicesXml = choicesXml + "<CHOICE>" + System.Security.SecurityElement.Escape(itm.Name) + "</CHOICE>";
                                                                                        }
                                                                                    }
                                                                                }
                                                                                choicesXml += "</CHOICES>";
                                                                                break;

                                                                            case MetaItemPropertyValueType.ObjectMultiSelect:
                                                                                // Builds the same choice list as the single-select
                                                                                // case, marked as a multi-choice field.
                                                                                columnType = "MultiChoice";
                                                                                choicesXml = "<CHOICES>";
                                                                                if (metaItemProperty.ValueMetaItemId.HasValue)
                                                                                {
                                                                                    var choiceItemsData = itemAction.Get(new FirstLevelItemListByMetaItemRequest() { Id = metaItemProperty.ValueMetaItemId.Value }).Items;
                                                                                    if (null != choiceItemsData && choiceItemsData.Count > 0)
                                                                                    {
                                                                                        foreach (FirstLevelItemDto itm in choiceItemsData)
                                                                                        {
                                                                                            choicesXml = choicesXml + "<CHOICE>" + System.Security.SecurityElement.Escape(itm.Name) + "</CHOICE>";
                                                                                        }
                                                                                    }
                                                                                }
                                                                                choicesXml += "</CHOICES>";
                                                                                break;

                                                                            case MetaItemPropertyValueType.User:
                                                                                columnType = "User";
                                                                                break;

                                                                            case MetaItemPropertyValueType.UserMulti:
                                                                                columnType = "UserMulti";
                                                                                break;

                                                                            case MetaItemPropertyValueType.Image:
                                                                                columnType = "Image";
                                                                                break;

                                                                            case MetaItemPropertyValueType.Calculated:
                                                                                columnType = "Calculated";
                                                                                break;

                                                                            case MetaItemPropertyValueType.OutcomeChoice:
                                                                                columnType = "OutcomeChoice";
                                                                                // Builds the same choice list again, under the
                                                                                // OutcomeChoice type name.
                                                                                choicesXml = "<CHOICES>";
                                                                                if (metaItemProperty.ValueMetaItemId.HasValue)
                                                                                {
                                                                                    var choiceItemsData = itemAction.Get(new FirstLevelItemListByMetaItemRequest() { Id = metaItemProperty.ValueMetaItemId.Value }).Items;
                                                                                    if (null != choiceItemsData && choiceItemsData.Count > 0)
                                                                                    {
                                                                                        foreach (FirstLevelItemDto itm in choiceItemsData)
                                                                                        {
                                                                                            choicesXml = choicesXml + "<CHOICE>" + System.Security.SecurityElement.Escape(itm.Name) + "</CHOICE>";
                                                                                        }
                                                                                    }
                                                                                }
                                                                                choicesXml += "</CHOICES>";
                                                                                break;

                                                                            case MetaItemPropertyValueType.SharePointColumn:
                                                                                columnType = "SharePointColumn";
                                                                                break;

                                                                            default:
                                                                                columnType = "Text";
                                                                                break;
                                                                        }
                                                                        combineViewColumn.ColumnType = columnType;
                                                                        combineViewColumn.ChoiceXml = choicesXml;
                                                                    }
                                                                }
                                                                // Sequence is copied for every column, whichever
                                                                // branch mapped it.
                                                                combineViewColumn.Sequence = col.Sequence;
                                                                // Reuses the internal name that the previous run
                                                                // stored for the column with the same ColumnId.
                                                                // Matching by id means the match survives a change
                                                                // of display name.
                                                                if (null != savedListViewsForWebService && null != savedListViewsForWebService.CombineViewColumns && savedListViewsForWebService.CombineViewColumns.Count > 0)
                                                                {
                                                                    var column = savedListViewsForWebService.CombineViewColumns.Where(obj => obj.ColumnId == combineViewColumn.ColumnId).FirstOrDefault();
                                                                    if (null != column)
                                                                    {
                                                                        combineViewColumn.InternalName = column.InternalName;
                                                                    }
                                                                }
                                                                webServiceExportDto.CombineViewColumns.Add(combineViewColumn);
                                                                WriteToLogFile(exportLogFile, "combineViewColumn -> " + combineViewColumn.ToString());
                                                            }
                                                            catch (Exception e)
                                                            {
                                                                Logger.Error(e);
                                                                WriteToLogFile(exportLogFile, "In foreach of CombineViewColumns");
                                                                WriteToLogFile(exportLogFile, e.Message);
                                                            }
                                                        }
                                                    }
                                                    // List items are built only when the view returned
                                                    // data and the request does not ask to skip them.
                                                    // Otherwise only the list and its columns are
                                                    // exported.
                                                    if (!string.IsNullOrEmpty(listViewItemResponse.Data) && !request.DoNotExportListItems)
                                                    {
                                                        try
                                                        {
                                                            // The raw CSV is also written to the application log
                                                            // through Logger.Info.
                                                            string data = listViewItemResponse.Data;
                                                            Logger.Info(data);
                                                            DataTable dt = new DataTable();

                                                            // Splits on CR and LF separately and drops empty
                                                            // entries, which removes blank lines and handles
                                                            // both line-ending styles. The first line is the
                                                            // header, and each later line becomes a row.
                                                            string[] lines = data.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                                            dt.Columns.AddRange(lines[0].Split(colSep.ToCharArray()).Select(cl => new DataColumn(cl)).ToArray());
                                                            // Each row is split into at most as many parts as
                                                            // there are columns, so extra separators stay in the
                                                            // last field. Example with ";" and header
                                                            // "Name;Code": "X;1;2" gives Name "X" and Code
                                                            // "1;2". The Select is lazy, so ToList is what
                                                            // actually adds the rows; without it, no row would
                                                            // be added.
                                                            lines.Skip(1).Select(st => dt.Rows.Add(st.Split(colSep.ToCharArray(), dt.Columns.Count))).ToList();

                                                            if (null != dt && null != dt.Rows && dt.Rows.Count > 0)
                                                            {
                                                                foreach (DataRow row in dt.Rows)
                                                                {
                                                                    try
                                                                    {
                                                                        SharePointListItemDto spListItem = new SharePointListItemDto();
                                                                        // The first column must hold an item name under the
                                                                        // request's meta item. Rows whose name matches no
                                                                        // item are logged as not found and skipped.
                                                                        Repository.Models.Item webMethodListItemForChildItem = _itemRepository.GetItemByNameAndMetaItemId(row[0].ToString(), request.MetaItemId).FirstOrDefault();
                                                                        if (null != webMethodListItemForChildItem)
                                                                        {
                                                                            spListItem.ListItemId = webMethodListItemForChildItem.Id;
                                                                            // Items with an empty name are logged as not
                                                                            // validated and left out.
                                                                            if (!string.IsNullOrEmpty(webMethodListItemForChildItem.Name))
                                                                            {

                                                                                Dictionary<string, string> hshValues = new Dictionary<string, string>();
                                                                                foreach (DataColumn column in dt.Columns)
                                                                                {
                                                                                    // Each header must match a view column's display
                                                                                    // name. A header with no match throws here, and the
                                                                                    // per-row catch logs it and drops the row. The
                                                                                    // column named after the meta item becomes Title,
                                                                                    // with the item's own name as its value.
                                                                                    string columnName = listViewItemResponse.Columns.Where(obj => obj.DisplayName == column.ColumnName).FirstOrDefault().DisplayName;
                                                                                    string columnValue = row[column].ToString();
                                                                                    if (string.Compare(columnName, metaItem.Name, true) == 0)
                                                                                    {
                                                                                        columnName = "Title";
                                                                                        columnValue = webMethodListItemForChildItem.Name;
                                                                                    }
                                                                                    // For duplicate column names, the first value read
                                                                                    // is kept.
                                                                                    if (!hshValues.Any(obj => obj.Key == columnName))
                                                                                    {
                                                                                        hshValues.Add(columnName, columnValue);
                                                                                    }
                                                                                }
                                                                                // The unique id built from the ID-like columns is
                                                                                // how this item is matched to its GUID from the
                                                                                // previous run.
                                                                                spListItem.uniqueID = getUniqueID(hshValues);
                                                                                spListItem.dicListItems = hshValues;
                                                                                if (null != savedListViewsForWebService && null != savedListViewsForWebService.SharePointListItems && savedListViewsForWebService.SharePointListItems.Count > 0)
                                                                                {
                                                                                    var savedListItem = savedListViewsForWebService.SharePointListItems.Where(obj => obj.uniqueID == spListItem.uniqueID).FirstOrDefault();
                                                                                    if (null != savedListItem)
                                                                                    {
                                                                                        spListItem.ListItemGuid = savedListItem.ListItemGuid;
                                                                                    }
                                                                                    WriteToLogFile(exportLogFile, "Item already exported -> " + spListItem.ToString());
                                                                                }
                                                                                // Each mapped row is added, whether or not a GUID
                                                                                // from a previous run was found.
                                                                                webServiceExportDto.SharePointListItems.Add(spListItem);
                                                                                WriteToLogFile(exportLogFile, "listViewItems -> " + spListItem.ToString());
                                                                            }
                                                                            else
                                                                            {
                                                                                WriteToLogFile(exportLogFile, "Item is not validated -> " + spListItem.ToString());
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            WriteToLogFile(exportLogFile, "Item is not found -> Name: " + row[0].ToString() + " | MetaItemId: " + request.MetaItemId.ToString());
                                                                        }
                                                                    }
                                                                    catch (Exception e)
                                                                    {
                                                                        // A failing row is logged and skipped, and the
                                                                        // remaining rows continue.
                                                                        Logger.Error(e);
                                                                        WriteToLogFile(exportLogFile, "In foreach of SharePointListItems");
                                                                        WriteToLogFile(exportLogFile, e.Message);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            // A failure while parsing the CSV as a whole drops
                                                            // all items, but the list and column export still
                                                            // goes ahead.
                                                            Logger.Error(e);
                                                            WriteToLogFile(exportLogFile, "In foreach of SharePointListItems outer");
                                                            WriteToLogFile(exportLogFile, e.Message);
                                                        }
                                                    }
                                                }
                                                // Records the log file for this export in the
                                                // database; the id of the new row is kept in
                                                // exportLogFileId.
                                                ExportLogFiles exportlogFileForDb = new ExportLogFiles()
                                                {
                                                    ItemName = webServiceExportDto.MetaItemName,
                                                    ExportItemId = webServiceExportDto.MetaItemId,
                                                    FileName = filename,
                                                    Status = GetEntityStatusJson(EntityStatus.Created)
                                                };
                                                TenantDbContext.RunInTransaction(() =>
                                                    exportLogFileId = _exportLogFilesRepository.Add(exportlogFileForDb).Id
                                                );
                                                // Marks the status entries for this list item and
                                                // relation as Running. The percentage is not
                                                // recalculated until the completion call below.
                                                this.SetExportStatusForItem(itemServiceRelation.ItemId, itemServiceRelation.Id, true, true, request.StatusId);
                                                // Credentials come from the application item's
                                                // properties. The same call also fills exportDto, so
                                                // it must run before ExportManager is built from
                                                // that DTO.
                                                AuthenticationInfo authenticationInfo = GetAuthenticationDetails(applicationItem);
                                                SharePointCredentials credentials = null;
                                                if (authenticationInfo != null)
                                                {
                                                    // Application-key credentials leave out the domain;
                                                    // user credentials pass it on.
                                                    credentials = authenticationInfo.UseApplication ? new SharePointCredentials(authenticationInfo.UserName, authenticationInfo.Password, SharePointCredentialsType.Application)
                            : new SharePointCredentials(authenticationInfo.UserName, authenticationInfo.Password, authenticationInfo.Domain);
                                                }
                                                else
                                                {
                                                    // Fallback used when the application item has no
                                                    // user name.
                                                    credentials = this.SpCredentials;
                                                }
                                                var exportManager = new ExportManager(applicationGuidLog.ResponseData, credentials, exportDto);
                                                WriteToLogFile(exportLogFile, "Exporting view : " + webServiceExportDto.ListViewName);
                                                // The export manager receives the application's
                                                // ResponseData as its site, plus the shared
                                                // exportDto. Its result is serialized to JSON, and
                                                // that JSON is what a later update-mode run reads
                                                // back. Newtonsoft serializes a null result as
                                                // "null", which is non-empty, so it is saved like
                                                // any other result.
                                                var exportedListViews = JsonConvert.SerializeObject(exportManager.CreateListFromCombineView(webServiceExportDto, Convert.ToInt32(SubViewCount)));
                                                if (!string.IsNullOrEmpty(exportedListViews))
                                                {
                                                    WriteToLogFile(exportLogFile, "View exported : " + exportedListViews);
                                                    // A first export of this view writes a new
                                                    // application log holding the list GUID and the JSON
                                                    // result. If child logs already exist, it refreshes
                                                    // the first of them instead. In update mode, the new
                                                    // JSON is stored on the matched log and an Updated
                                                    // status is appended.
                                                    if (exportWordStatus == ExportStatus.Created)
                                                    {
                                                        WriteApplicationLog(request.ItemId, applicationGuidLog.ItemIdChild.Value, itemMetaitemRelation.ItemId, applicationGuidLog, webServiceExportDto.ListGuid, exportedListViews, ExportStatus.Created, applicationItem, string.Empty, request.StartPointViewId, existingExpoertLogs);
                                                    }
                                                    else if (exportWordStatus == ExportStatus.Updated)
                                                    {
                                                        // Only ResponseData2 changes on the matched log;
                                                        // WriteApplicationUpdateStatusLog saves it with an
                                                        // appended Updated status.
                                                        applicationWordParentExpLog.ResponseData2 = exportedListViews;
                                                        WriteApplicationUpdateStatusLog(applicationWordParentExpLog, exportWordStatus);
                                                    }
                                                    // Only a non-empty result marks the entry Completed
                                                    // and recalculates the percentage. Otherwise the
                                                    // entry stays Running until the finally block sets
                                                    // the overall percentage to 100.
                                                    this.SetExportStatusForItem(itemServiceRelation.ItemId, itemServiceRelation.Id, true, false, request.StatusId);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Reports success whenever the config item is valid, whether or not
                            // any relation actually led to an export.
                            response.StatusCode = "200";
                            response.StatusMessage = Resources.Resources.Resource.ExportSucessful;
                        }
                        else
                        {
                            // A later config item with a relation can still overwrite this result.
                            response.StatusCode = "500";
                            response.StatusMessage = Resources.Resources.Resource.ExportUnSucessful + Resources.Resources.Resource.Error_ListNotConfiguredForMetaItem;
                        }
                    }
                    else
                    {
                        WriteToLogFile(exportLogFile, Resources.Resources.Resource.ExportUnSucessful + Resources.Resources.Resource.Error_ListNotConfiguredForMetaItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure not caught further in, such as a non-numeric SubViewCount, ends the
                // whole export with 500.
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                WriteToLogFile(exportLogFile, ex.Message);
            }
            finally
            {
                // Runs on success and failure alike. The percentage jumps to 100 if the key
                // exists, and closing the writer flushes the buffered log lines to disk.
                var exported_percentage_key = string.Format("ExportPercentage_{0}", request.StatusId);
                CacheManager cacher = new CacheManager(new MemoryCacher());
                if (cacher.ContainsKey(exported_percentage_key))
                {
                    cacher.Update(exported_percentage_key, 100);
                }
                CloseFile(exportLogFile);
            }
            return response;
        }

        /// <summary>
        /// Interactive console sync. It finds the web-service application item and its credentials,
        /// asks for a portal name and locates that portal among the site collection export logs. It
        /// then walks each list configured under the portal, asks per list whether to sync, and
        /// pushes the data of the list's configured view through ExportManager.SyncView. A final
        /// prompt can also sync the list of exported sites into a list the user names.
        /// </summary>
        public void SharePointViewSync()
        {
            // Set to the matched log's ResponseData and used as the site for every sync below.
            string portalToUse = "";

            var metaItemForWebServiceApplication = this.metaItemAction.Get(new MetaItemIdByNameRequest
            {
                Name = "WebServiceApplication",
                OrgId = 1
            }).MetaItemId;
            // The application item is looked up by one fixed name and, failing that, by a second
            // fixed name under the same meta item.
            Repository.Models.Item wsCalnoTra = _itemRepository.GetItemByNameAndMetaItemId("CalnoLio Office365", metaItemForWebServiceApplication).FirstOrDefault();
            if (null == wsCalnoTra)
            {
                wsCalnoTra = _itemRepository.GetItemByNameAndMetaItemId("EvveVo Office365", metaItemForWebServiceApplication).FirstOrDefault();
            }
            int wsCalnoTraApplicationId = 0;
            int startPortalItemID = 0;
            if (null != wsCalnoTra)
            {
                wsCalnoTraApplicationId = wsCalnoTra.Id;
            }
            // Resolves the service items for site collections, list collections and list
            // configuration columns, which select the relations walked below.
            int WebMethodSiteCollectionWebGuidItem = this.itemAction.GetItemIdByName("SiteCollection Management", 24);
            int listCollectionItem = this.itemAction.GetItemIdByName("List Management sitecollectie", 24);
            int webMethodListManagement = this.itemAction.GetItemIdByName("ListManagement Configuration Columns", 24);
            AuthenticationInfo info = null;
            if (wsCalnoTraApplicationId > 0)
            {
                ItemDto wsCalnoTraApplicationItem = this.itemAction.Get(new ItemRequest
                {
                    Id = wsCalnoTraApplicationId,
                    IncludeProperties = true
                }, false, false).Item;

                // Reads the credentials and, as a side effect, fills exportDto.
                info = GetAuthenticationDetails(wsCalnoTraApplicationItem);
                SharePointCredentials credentials = null;
                if (!info.UseApplication)
                {
                    credentials = new SharePointCredentials(info.UserName, info.Password);
                }
                else
                {
                    credentials = new SharePointCredentials(info.UserName, info.Password, SharePointCredentialsType.Application);
                }
                // Prompts on the console; every choice below is read from standard input.
                Console.Clear();
                Console.WriteLine("Enter the name of the portal whose list needs to sync : ");
                var portalName = Console.ReadLine();
                var applicationLogs = _appExportLogRepository.GetExportLogByServiceId(WebMethodSiteCollectionWebGuidItem).ToList();
                // The first log whose lowercased ResponseData contains the typed text wins. Only
                // the stored value is lowercased, so the typed name must be in lowercase to match.
                // That log's child item is the portal, and its ResponseData is the site used for
                // the sync.
                foreach (ApplicationExportLog log in applicationLogs)
                {
                    if (log.ResponseData.ToLower().Contains(portalName))
                    {
                        startPortalItemID = log.ItemIdChild.Value;
                        Console.WriteLine("Site used for synching list - " + log.ResponseData);
                        portalToUse = log.ResponseData;
                        break;
                    }
                }
            }
            // Continues only when a portal was matched and credentials were read.
            if (startPortalItemID > 0 && null != info)
            {
                // A fresh DTO is handed to this ExportManager.
                exportDto = new ExportDto();
                SharePointCredentials credentials = info.UseApplication ? new SharePointCredentials(info.UserName, info.Password, SharePointCredentialsType.Application)
                            : new SharePointCredentials(info.UserName, info.Password);
                var exportManager = new ExportManager(portalToUse, credentials, exportDto);
                var itemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByServiceId(WebMethodSiteCollectionWebGuidItem);
                if (null != itemServiceRelations)
                {
                    // The portal's relation under the site collection service is the one with a
                    // positive parent relation. Its child relations under the list collection
                    // service are the portal's lists.
                    var swPropertyForWebServiceApplication = itemServiceRelations.Where(obj => obj.ItemId == startPortalItemID
                                        && obj.ParentItemServiceId != null
                                        && obj.ParentItemServiceId.Value > 0).FirstOrDefault();

                    if (null != swPropertyForWebServiceApplication)
                    {
                        foreach (ItemServiceRelation listCollectionItemServiceRelation in _itemServiceRelationRepository.GetItemServiceRelationsByParentItemServiceId(swPropertyForWebServiceApplication.Id).ToList().Where(obj => obj.ServiceId == listCollectionItem))
                        {
                            // The list item's name is the SharePoint list name passed to SyncView.
                            string listName = itemAction.Get(new ItemRequestById { Id = listCollectionItemServiceRelation.ItemId }).Item.Name;
                            // A list takes part only if it has a relation to the
                            // configuration-columns item whose ListViewName property names a view.
                            ItemRelation itmRelation = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(listCollectionItemServiceRelation.ItemId, webMethodListManagement).FirstOrDefault();
                            if (null != itmRelation)
                            {
                                var itmPropertyList = itemRelationPropertyAction.Get(new ItemRelationPropertyListRequest { Id = itmRelation.Id }).ItemRelationProperties.ToList();
                                var itmProperty = itmPropertyList.Where(item => item.Name == "ListViewName").FirstOrDefault();

                                if (null != itmProperty)
                                {
                                    Console.WriteLine("");
                                    // Lists without a view name get only the separator line.
                                    if (itmProperty.PropertyValueItems.FirstOrDefault() != null && !string.IsNullOrEmpty(itmProperty.PropertyValueItems.FirstOrDefault().Name))
                                    {
                                        Console.WriteLine("Syncing List : " + listName + " using view : " + itmProperty.PropertyValueItems.FirstOrDefault().Name);
                                        Logger.Info("Syncing List : " + listName + " using view : " + itmProperty.PropertyValueItems.FirstOrDefault().Name);
                                        Console.WriteLine("Do you want to sync this list : [Y/N] ?");
                                        var response = Console.ReadLine();
                                        // Accepts "Y" exactly, or "yes" in any case; a lowercase
                                        // "y" counts as no here, unlike the site prompt below.
                                        if (response == "Y" || response.ToLower() == "yes")
                                        {
                                            /*Get list view for each list*/
                                            ICView view = this._viewRepository.GetViewsByName(itmProperty.PropertyValueItems.FirstOrDefault().Name).FirstOrDefault();
                                            // The view is looked up by name and the first match is
                                            // used; its start meta item must have a value.
                                            if (null != view)
                                            {
                                                try
                                                {
                                                    ItemByViewResponse listViewItemResponse = this.itemAction.Get(new ItemByViewRequest
                                                    {
                                                        ViewId = view.Id,
                                                        Id = view.StartPointMetaItemId.Value,
                                                        IsMetaItem = true,
                                                        IsCSVExport = true
                                                    });
                                                    // A failure for one list is printed and logged, and
                                                    // the loop moves on to the next list.
                                                    exportManager.SyncView(portalToUse, listName, listViewItemResponse.Data);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Console.WriteLine("Exception occured while performing syync for the list - " + listName);
                                                    Console.WriteLine(ex.Message);
                                                    Logger.Info("Exception occured while performing syync for the list - " + listName);
                                                    Logger.Info(ex.Message);
                                                }
                                            }
                                        }
                                    }
                                    Logger.Info("------------------------------------------------------------------------------------------------------------");
                                    Console.WriteLine("------------------------------------------------------------------------------------------------------------");
                                }
                            }
                        }
                    }
                }
                Console.WriteLine("Do you want to sync sites from ApplicationExport Log ?[Y/N");
                var response1 = Console.ReadLine();
                // Here a lowercase "y" is also accepted.
                if (response1 == "Y" || response1 == "y" || response1.ToLower().Equals("yes"))
                {
                    Console.WriteLine("Enter the name of siteUrl list : ");
                    var listName = Console.ReadLine();

                    Logger.Info("Syncing List : " + listName);

                    // The site list is built as semicolon-separated CSV from the site collection
                    // export logs and synced into the list the user named.
                    var exportLog = GetApplicationExportedSites(WebMethodSiteCollectionWebGuidItem);
                    exportManager.SyncView(portalToUse, listName, exportLog);
                    Logger.Info("------------------------------------------------------------------------------------------------------------");
                    Console.WriteLine("------------------------------------------------------------------------------------------------------------");
                }
                // Both outcomes wait for Enter before returning.
                Console.WriteLine("Sync completed ... Press any key to continue");
                Console.ReadLine();
            }
            else
            {
                Console.WriteLine("No portal found with given name");
                Console.ReadLine();
            }

        }
        /// <summary>
        /// Writes the CSV data of the first view with the given name to a file listName-jobID.txt
        /// under viewPath/tenantId. It creates the folder if needed and overwrites an existing
        /// file. Nothing happens when no view has that name, and errors are printed and logged
        /// instead of thrown.
        /// </summary>
        public void GetView(string listName, string viewName, string jobID, string tenantId, string viewPath)
        {
            ICView view = this._viewRepository.GetViewsByName(viewName).FirstOrDefault();
            if (null != view)
            {
                try
                {
                    ItemByViewResponse listViewItemResponse = this.itemAction.Get(new ItemByViewRequest
                    {
                        ViewId = view.Id,
                        Id = view.StartPointMetaItemId.Value,
                        IsMetaItem = true,
                        IsCSVExport = true
                    });
                    // One folder per tenant and one file per list and job.
                    string path = System.IO.Path.Combine(viewPath, tenantId);
                    string fileName = listName + "-" + jobID + ".txt";
                    string outFile = Path.Combine(path, fileName);
                    Directory.CreateDirectory(path);
                    System.IO.File.WriteAllText(outFile, listViewItemResponse.Data);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception occured while performing syync for the list - " + listName);
                    Console.WriteLine(ex.Message);
                    Logger.Info("Exception occured while performing syync for the list - " + listName);
                    Logger.Info(ex.Message);
                }
            }
        }

        /// <summary>
        /// Resolves the web-service application credentials and an ExportManager for siteUrl, then
        /// writes the CSV data of the named view to a text file named after the list in a fixed
        /// folder. Nothing is written when the application item or the view is not found.
        /// </summary>
        public void SharePointViewSync(string siteUrl, string listName, string viewName)
        {
            var metaItemForWebServiceApplication = this.metaItemAction.Get(new MetaItemIdByNameRequest
            {
                Name = "WebServiceApplication",
                OrgId = 1
            }).MetaItemId;
            // The same two-step name lookup as in the interactive sync.
            Repository.Models.Item wsCalnoTra = _itemRepository.GetItemByNameAndMetaItemId("CalnoLio Office365", metaItemForWebServiceApplication).FirstOrDefault();
            if (null == wsCalnoTra)
            {
                wsCalnoTra = _itemRepository.GetItemByNameAndMetaItemId("EvveVo Office365", metaItemForWebServiceApplication).FirstOrDefault();
            }
            int wsCalnoTraApplicationId = 0;
            if (null != wsCalnoTra)
            {
                wsCalnoTraApplicationId = wsCalnoTra.Id;
            }
            AuthenticationInfo info = null;
            if (wsCalnoTraApplicationId > 0)
            {
                ItemDto wsCalnoTraApplicationItem = this.itemAction.Get(new ItemRequest
                {
                    Id = wsCalnoTraApplicationId,
                    IncludeProperties = true
                }, false, false).Item;

                info = GetAuthenticationDetails(wsCalnoTraApplicationItem);
                exportDto = new ExportDto();
                SharePointCredentials credentials = info.UseApplication ? new SharePointCredentials(info.UserName, info.Password, SharePointCredentialsType.Application)
                            : new SharePointCredentials(info.UserName, info.Password);
                ExportManager exportManager = new ExportManager(siteUrl, credentials, exportDto);
                {
                    /*Get list view for each list*/
                    ICView view = this._viewRepository.GetViewsByName(viewName).FirstOrDefault();
                    if (null != view)
                    {
                        try
                        {
                            ItemByViewResponse listViewItemResponse = this.itemAction.Get(new ItemByViewRequest
                            {
                                ViewId = view.Id,
                                Id = view.StartPointMetaItemId.Value,
                                IsMetaItem = true,
                                IsCSVExport = true
                            });
                            // WriteAllText overwrites the file and needs the folder to exist
                            // already; any error is printed and logged.
                            System.IO.File.WriteAllText(@"D:\ToDelete\NewSync\" + listName + ".txt", listViewItemResponse.Data);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception occured while performing syync for the list - " + listName);
                            Console.WriteLine(ex.Message);
                            Logger.Info("Exception occured while performing syync for the list - " + listName);
                            Logger.Info(ex.Message);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Produces CSV with the header below and one line per export log of the service: the child
        /// item's name, the log's ResponseData and the item's id. Logs whose child item is missing
        /// or unnamed are left out. ItemIdChild must have a value on every log.
        /// </summary>
        private string GetApplicationExportedSites(int serviceID)
        {
            // Names the three semicolon-separated fields of each line.
            string ExportLogHeaders = "SiteName;SiteUrl;SiteID";

            var exportedLogs = _appExportLogRepository.GetExportLogByServiceId(serviceID);

            StringBuilder usersBuilder = new StringBuilder();
            usersBuilder.AppendLine(ExportLogHeaders);

            foreach (var Logs in exportedLogs)
            {
                // Loads only the item itself, without properties or children.
                var siteRecord = itemAction.Get(new ItemRequestById() { Id = Logs.ItemIdChild.Value, IncludeChildItems = false, IncludeProperties = false });
                if (siteRecord != null && siteRecord.Item != null)
                {
                    if (!string.IsNullOrEmpty(siteRecord.Item.Name))
                    {
                        usersBuilder.AppendLine(siteRecord.Item.Name.ToString() + ";" + Logs.ResponseData + ";" + siteRecord.Item.Id.ToString());
                    }
                }
            }
            return usersBuilder.ToString();
        }

        /// <summary>
        /// Builds every action and repository on the tenant context. With no context it returns
        /// false and leaves them all null.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (null != this.TenantDbContext)
            {
                itemAction = new ItemAction(this.TenantDbContext, this.MongoDatabase);
                this.metaItemAction = new MetaItemAction(this.TenantDbContext, this.MongoDatabase);
                itemRelationPropertyAction = new ItemRelationPropertyAction(this.TenantDbContext, this.MongoDatabase);
                metaItemPropertyAction = new MetaItemPropertyAction(this.TenantDbContext, this.MongoDatabase);
                this.itemServiceRelationAction = new ItemServiceRelationAction(this.TenantDbContext, this.MongoDatabase);
                _itemRepository = new ItemRepository(this.TenantDbContext);
                _metaItemRepository = new MetaItemRepository(this.TenantDbContext);
                _permissionMetaItemRepository = new PermissionMetaItemRepository(this.TenantDbContext);
                _appExportLogRepository = new AppExportLogRepository(this.TenantDbContext);
                _viewRepository = new ViewRepository(this.TenantDbContext);
                _wordRepository = new WordRepository(this.TenantDbContext);
                _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(this.TenantDbContext);
                _itemServiceRelationRepository = new ItemServiceRelationRepository(this.TenantDbContext);
                _itemMetaitemRelationPropertyRepository = new ItemMetaitemRelationPropertyRepository(this.TenantDbContext);
                _exportLogFilesRepository = new ExportLogFilesRepository(this.TenantDbContext);
                _itemRelationRepository = new ItemRelationRepository(this.TenantDbContext);
                _itemRelationPropertyRepository = new ItemRelationPropertyRepository(this.TenantDbContext);
                _itemRelationPropertyWordRepository = new ItemRelationPropertyWordRepository(this.TenantDbContext);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads credentials from the application item's properties, matched by lowercased name. A
        /// user name is required: without one the method returns null, though the cloud-environment
        /// flag may still be set. Each value found is also copied onto the shared exportDto, so
        /// calling this changes the DTO later handed to ExportManager. Any exception is logged, and
        /// the info built so far is returned.
        /// </summary>
        private AuthenticationInfo GetAuthenticationDetails(ItemDto applicationItem)
        {
            AuthenticationInfo authenticationInfo = null;
            try
            {
                // With no properties nothing is read and null is returned.
                var configParams = applicationItem.ItemProperties.ToList();
                if (configParams.Count > 0)
                {

                    string adminName = string.Empty;
                    // Property names are lowercased before comparing, so "UserName" and "username"
                    // both match; the first match is used.
                    var adminNamePrompt = configParams.Where(p => p.Name.ToLower().Equals("username")).FirstOrDefault();
                    if (null != adminNamePrompt)
                    {
                        adminName = adminNamePrompt.PropertyValueWord;
                    }
                    if (!string.IsNullOrEmpty(adminName))
                    {
                        this.exportDto.UseName = adminName;

                        string adminPassword = string.Empty;
                        var adminPasswordProperty = configParams.Where(p => p.Name.ToLower().Equals("servicepassword")).FirstOrDefault();
                        try
                        {
                            if (null != adminPasswordProperty)
                            {
                                // The password is stored encrypted. When decryption throws, the
                                // stored word is used as the password unchanged. Without the
                                // property, the password is left empty.
                                adminPassword = CryptorEngine.Decrypt(adminPasswordProperty.PropertyValueWord, true);
                            }
                        }
                        catch (Exception)
                        {
                            adminPassword = adminPasswordProperty.PropertyValueWord;
                        }
                        this.exportDto.Password = adminPassword;
                        string domain = string.Empty;
                        var domainPrompt = configParams.Where(p => p.Name.ToLower().Equals("domain")).FirstOrDefault();
                        if (null != domainPrompt)
                        {
                            domain = domainPrompt.PropertyValueWord;
                        }
                        this.exportDto.Domain = domain;
                        bool useApplication = false;
                        var applicationPrompt = configParams.Where(p => p.Name.ToLower().Equals("useapplicationkey")).FirstOrDefault();
                        if (null != applicationPrompt)
                        {
                            var val = applicationPrompt.PropertyValueWord;
                            // "ja", "yes" or "true" in any case selects application credentials;
                            // any other value selects user credentials.
                            useApplication = (val.ToLower() == "ja" || val.ToLower() == "yes" || val.ToLower() == "true");
                        }
                        this.exportDto.UseApplication = useApplication;
                        authenticationInfo = new AuthenticationInfo
                        {
                            UserName = adminName,
                            Password = adminPassword,
                            Domain = domain,
                            UseApplication = useApplication
                        };
                    }

                    // Read even when no user name was found.
                    var isOnlineEnvironmentPrompt = configParams.Where(p => p.Name.ToLower().Equals("office365 cloud")).FirstOrDefault();
                    if (null != isOnlineEnvironmentPrompt)
                    {
                        bool isOnlineEnvironment = false;
                        // TryParse accepts only "true" or "false" in any case; anything else, such
                        // as "yes", leaves the flag false.
                        bool.TryParse(isOnlineEnvironmentPrompt.PropertyValueWord, out isOnlineEnvironment);
                        exportDto.IsOnlineEnvironment = isOnlineEnvironment;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return authenticationInfo;
        }
        /// <summary>
        /// Adds a new application export log only when no existing logs were passed. Otherwise it
        /// rewrites the first of them with the new JSON and this view's id and appends an Updated
        /// status. It returns the new log, or null when it updated instead or the insert failed. A
        /// new log starts as Created, links to the parent log through RelationId, and keeps result
        /// in ResponseData and result2 in ResponseData2. Its PropertyJSON is tagged with the view
        /// id, so a later Post recognises this view.
        /// </summary>
        private ApplicationExportLog WriteApplicationLog(int listItemId, int siteItemId, int serviceId, ApplicationExportLog applicationParentExpLog,
            string result, string result2, ExportStatus paramStatus, ItemDto applicationItem, string PropertyJson, int viewId, List<ApplicationExportLog> appExportLogs)
        {
            ApplicationExportLog applicationLog = null;
            if (null == appExportLogs || appExportLogs.Count == 0)
            {
                try
                {
                    int? NullableInteger = new int? ();
                    applicationLog = new ApplicationExportLog()
                    {
                        ItemIdChild = new int? (listItemId),
                        ItemIdParent = siteItemId,
                        ItemIdService = new int? (serviceId),
                        MetaitemPropertyId = NullableInteger,
                        RelationId = applicationParentExpLog != null ? new int?(applicationParentExpLog.Id) : NullableInteger,
                        MadeFromImport = new int?(0),
                        ResponseData = result,
                        ResponseData2 = result2,
                        Status = GetEntityStatusJson(EntityStatus.Created),
                        PropertyJSON = GetJsonString(new PropertyJsonDto { IsMetaitem = true, CategoryId = viewId }),
                        ApplicationId = new int? (applicationItem.Id)
                    };
                    // The insert runs in a transaction; a failure is logged, and null is returned.
                    TenantDbContext.RunInTransaction(() => _appExportLogRepository.Add(applicationLog));
                }
                catch (Exception ex)
                {
                    Logger.Error("Export failed : WriteApplicationLog ->", ex);
                }
            }
            else
            {
                // After this, the first existing log's PropertyJSON names this view, whatever it
                // named before.
                appExportLogs[0].ResponseData2 = result2;
                appExportLogs[0].PropertyJSON = GetJsonString(new PropertyJsonDto { IsMetaitem = true, CategoryId = viewId });
                WriteApplicationUpdateStatusLog(appExportLogs[0], ExportStatus.Updated);
            }
            return applicationLog;
        }

        /// <summary>
        /// Reloads the stored log by id, appends the given status to its status history, copies
        /// ResponseData2 and PropertyJSON from the passed object, then saves. The passed object is
        /// returned, not the reloaded one. Failures are logged, not thrown.
        /// </summary>
        private ApplicationExportLog WriteApplicationUpdateStatusLog(ApplicationExportLog applicationParentExpLog, ExportStatus paramStatus)
        {

            // Reloading means the stored status history, not the caller's copy, is the one
            // extended.
            ApplicationExportLog applicationLog = _appExportLogRepository.GetById(applicationParentExpLog.Id);
            try
            {
                applicationLog.Status = AppendAndGetAppLogStatusJson(paramStatus, applicationLog.Status);
                applicationLog.ResponseData2 = applicationParentExpLog.ResponseData2;
                applicationLog.PropertyJSON = applicationParentExpLog.PropertyJSON;
                _appExportLogRepository.Update(applicationLog);
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : WriteApplicationUpdateStatusLog ->", ex);
            }
            return applicationParentExpLog;
        }
        /// <summary>
        /// Status is kept as a JSON list of StatusDto. Each call deserializes it, appends one entry
        /// and serializes it back, so the history grows by one entry per update.
        /// </summary>
        private string AppendAndGetAppLogStatusJson(ExportStatus wordStatus, string existingStatus)
        {
            List<StatusDto> statuses = GetDtoObject<List<StatusDto>>(existingStatus);
            statuses.Add(PrepareStatusDto((int)wordStatus));
            return GetJsonString<List<StatusDto>>(statuses);
        }
        private static StatusDto PrepareStatusDto(int statusCode)
        {
            // The date is local time, formatted with the current culture.
            return new StatusDto()
            {
                Status = statusCode,
                Date = DateTime.Now.ToString()
            };
        }
        private StreamWriter OpenFile(string fileName)
        {
            // append is false, so an existing file of the same name is truncated.
            return new StreamWriter(fileName, false);

        }
        private void CloseFile(StreamWriter file1)
        {
            // Errors on close are swallowed, including the null writer left when Post failed
            // before OpenFile returned.
            try
            {
                file1.Close();
            }
            catch
            {
            }
        }
        /// <summary>
        /// A null writer or a failed write is silently ignored, so logging never interrupts an
        /// export.
        /// </summary>
        private void WriteToLogFile(StreamWriter file1, string content)
        {
            try
            {
                if (null != file1)
                {
                    file1.WriteLine(content);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Builds yyyyMMdd_HHmmss from the given local time. The year is not padded; every other
        /// part has two digits.
        /// </summary>
        private string GetDate(DateTime dateTime)
        {
            StringBuilder dateString = new StringBuilder(dateTime.Year.ToString());
            dateString.Append(dateTime.Month.ToString("00"));
            dateString.Append(dateTime.Day.ToString("00"));
            dateString.Append("_");
            dateString.Append(dateTime.Hour.ToString("00"));
            dateString.Append(dateTime.Minute.ToString("00"));
            dateString.Append(dateTime.Second.ToString("00"));
            return dateString.ToString();
        }

        /// <summary>
        /// Recomputes the cached percentage from the status list stored under the same StatusId. It
        /// updates only an existing percentage key and does nothing for an empty list. Failures are
        /// logged, not thrown.
        /// </summary>
        private void CalculateAndSetPercentage(long statusId)
        {
            try
            {
                var exported_cache_key = string.Format("WebServiceExportStartPointId_{0}", statusId);
                CacheManager cacher = new CacheManager(new MemoryCacher());
                List<ExportStatusDto> resultDetails = new List<ExportStatusDto>();
                if (cacher.ContainsKey(exported_cache_key))
                {
                    resultDetails = cacher.GetValue(exported_cache_key) as List<ExportStatusDto>;
                }
                if (resultDetails.Count > 0)
                {
                    // The integer division happens first, so each exported entry is worth 100 /
                    // count. With 3 entries, 2 exported give 33 × 2 = 66, and all 3 give 99.
                    // Post's finally block then sets 100.
                    long percentageValue = (long)(100 / resultDetails.Count) * resultDetails.Where(obj => obj.IsExported == true).Count();
                    var exported_percentage_key = string.Format("ExportPercentage_{0}", statusId);
                    if (cacher.ContainsKey(exported_percentage_key))
                    {
                        cacher.Update(exported_percentage_key, percentageValue);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : CalculateAndSetPercentage ->", ex);
            }
        }
        /// <summary>
        /// Updates every cached status entry with this item and relation: Running while
        /// exportStarted is true, otherwise Completed or Failed depending on isValidExport.
        /// IsExported is set in every case, so a Running entry already counts toward the percentage
        /// the next time it is computed. Errors are logged, not thrown.
        /// </summary>
        private void SetExportStatusForItem(int siteItemId, int siteListRelationId, bool isValidExport, bool exportStarted, long statusId)
        {
            try
            {
                var exported_cache_key = string.Format("WebServiceExportStartPointId_{0}", statusId);
                CacheManager cacher = new CacheManager(new MemoryCacher());
                List<ExportStatusDto> resultDetails = new List<ExportStatusDto>();
                if (cacher.ContainsKey(exported_cache_key))
                {
                    resultDetails = cacher.GetValue(exported_cache_key) as List<ExportStatusDto>;
                    // ToList takes the matches before their fields change; the cache is written
                    // back once per matching entry.
                    foreach (ExportStatusDto exportResult in resultDetails.Where(obj => obj.Id == siteItemId && obj.ItemServiceRelationId == siteListRelationId).ToList())
                    {
                        exportResult.Status = exportStarted ? ExportProgressStatus.Running : isValidExport ? ExportProgressStatus.Completed : ExportProgressStatus.Failed;
                        exportResult.IsExported = true;
                        exportResult.ExportSuccessful = isValidExport;
                        cacher.Update(exported_cache_key, resultDetails);
                    }
                }
                // Only the finishing call recalculates the percentage.
                if (!exportStarted)
                {
                    this.CalculateAndSetPercentage(statusId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : SetExportStatusForItem ->", ex);
            }
        }

    }
}
