/*
 * Exports a meta-item view to SharePoint as a list, and repairs stored content-type IDs against a
 * live site, while keeping progress for web callers in a memory cache. The first Get walks item
 * service relations into a list of ExportStatusDto entries stored under
 * WebServiceExportStartPointId_{statusId}, with a percentage under ExportPercentage_{statusId}.
 * Post marks those entries Started and then Succeeded through SetExportStatusForItem, and the
 * second Get reads both keys back. Post builds a ListViewExportDto from the view's columns and CSV
 * rows, reuses identifiers from a matching earlier export log, and records the result in the
 * application export log. SharePointContentTypeUpdate is a console loop that rewrites logged
 * content-type IDs that differ from the site's.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemMetaitemRelationPropertyActions;
using TestSyncLibrary.Actions.ItemMetaitemRelationActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
using TestSyncLibrary.Actions.ItemServiceRelationActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Cache;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Library.SharePoint;
using AuthenticationInfo = TestSyncLibrary.Actions.ExportActions.AuthenticationInfo;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;
using TestSyncLibrary.Common.Util;

namespace ExportActions
{
    /// <summary>
    /// Combines reads from many repositories with SharePoint calls made through ExportManager; the
    /// repositories and actions are created once in the constructor and reused by every method.
    /// Fields such as exportLogFile and exportDto carry state between Post and its helpers for the
    /// length of one call. Two exports running on the same instance at once would therefore write
    /// through the same log writer and the same credential holder.
    /// </summary>
    public class SharePointContentTypeUpdateAction : AbstractAction
    {
        #region Private Methods

        /// <summary>
        /// Action objects wrap higher-level requests (item, meta-item, property and
        /// service-relation lookups). Like the repositories below, they stay null when the
        /// constructor received no tenant database context.
        /// </summary>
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
        /// Fallback credentials for Post, used only when GetAuthenticationDetails returns null for
        /// the exporting application; SharePointContentTypeUpdate builds its own credentials
        /// instead.
        /// </summary>
        private SharePointCredentials SpCredentials { get; set; }
        /// <summary>
        /// Relative log folder. Post appends it directly to AppDomain.CurrentDomain.BaseDirectory
        /// and creates the folder when it is missing, before opening a per-export text file inside
        /// it.
        /// </summary>
        const string ExportLogDirectory = "Log/Export";
        /// <summary>
        /// Writer for the current export's log, opened at the start of Post and closed in its
        /// finally block. Outside Post it is null or closed, and WriteToLogFile tolerates both by
        /// skipping or swallowing the write.
        /// </summary>
        StreamWriter exportLogFile = null;
        /// <summary>
        /// Receives the Id of the ExportLogFiles row that Post inserts, and is overwritten by each
        /// later insert.
        /// </summary>
        int exportLogFileId = 0;
        /// <summary>
        /// Settings holder passed to every ExportManager. GetAuthenticationDetails writes the user
        /// name, password, domain and cloud flag into it as a side effect, so it must run before
        /// Post constructs its ExportManager. SharePointContentTypeUpdate replaces it with a new
        /// instance for each site it processes.
        /// </summary>
        ExportDto exportDto = new ExportDto();

        public SharePointContentTypeUpdateAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            // Builds all repositories and actions from the tenant context. When that context is
            // null nothing is created, and the boolean result is not checked here, so callers need
            // a non-null context before using any other member.
            InitializeRepositories();
        }
        
        /// <summary>
        /// To find all child item service relation for a site.
        /// For Example:
        /// 1. First step is to find out item service relation entry for the start item.
        /// 2. Second step is to find child item service relation i.e. Item service relation entries that have the start item's relation as parent item service relation id
        /// 3. Similarly iterate over child till we find all item service relation entry linked to the site and also pick entry in sharepoint that needs to be exported.
        /// </summary>
        /// <param name="responseItems"></param>
        /// <param name="itemServiceRelation"></param>
        /// <param name="hierarchyPath"></param>
        /// <param name="singleItemExport"></param>
        private void FindChildItemServiceRelation(List<ExportStatusDto> responseItems, ItemServiceRelationDto itemServiceRelation, string hierarchyPath, bool singleItemExport, int startPointItemId, bool addItemServiceRelation)
        {
            // Walks one relation and its Children depth-first, in ascending Id order, and collects
            // ExportStatusDto entries into responseItems. Ancestors of the start item are visited
            // only to build the path and are never listed. Any exception in this relation or below
            // is logged and ends the walk of that subtree only; siblings handled by the caller
            // continue.
            try
            {
                #region Find child for site - start
                Item item = _itemRepository.GetById(itemServiceRelation.ItemId);
                // addItemServiceRelation flips to true on the relation whose ItemId equals
                // startPointItemId. Because it is a value parameter, it stays true for that
                // relation's whole subtree, while siblings at the caller's level keep their own
                // value.
                if (!addItemServiceRelation && itemServiceRelation.ItemId == startPointItemId)
                {
                    addItemServiceRelation = true;
                }

                if (responseItems != null)
                {
                    // hierarchyPath is built by prefixing, so it reads from the current item back
                    // to the root. Example: root "SiteA" yields "SiteA"; its child "Docs" receives
                    // "SiteA", which becomes "->SiteA" and then "Docs->SiteA", the value stored in
                    // BelongsTo.
                    if (!string.IsNullOrEmpty(hierarchyPath))
                        hierarchyPath = "->" + hierarchyPath;
                    hierarchyPath = item.Name + hierarchyPath;

                    // Relations whose ServiceName equals "ContentType for DocumentSets", compared
                    // ignoring case, are never listed. Their children are still visited below, so
                    // items under such a relation can still appear.
                    if (addItemServiceRelation &&
                        string.Compare(itemServiceRelation.ServiceName, "ContentType for DocumentSets", true) != 0)
                    {
                        responseItems.Add(new ExportStatusDto()
                        {
                            Name = item.Name,
                            BelongsTo = hierarchyPath,
                            Id = item.Id,
                            ItemServiceRelationId = itemServiceRelation.Id,
                            IsExported = false,
                            Status = ExportProgressStatus.NotStarted
                        });
                    }
                }

                //If single item export (Apart from documentset export, dont search for child item service relation)
                if (!(addItemServiceRelation && singleItemExport))
                {
                    // With singleItemExport, the walk stops at the first relation that gets
                    // listed, which is the start item itself, so only that one entry is produced.
                    // Before the start item is reached, or without singleItemExport, recursion
                    // continues into every child.
                    foreach (var child in itemServiceRelation.Children.OrderBy(i => i.Id))
                    {
                        FindChildItemServiceRelation(responseItems, child, hierarchyPath, singleItemExport, startPointItemId, addItemServiceRelation);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // WriteToLogFile ignores a null or failing writer, so when no export log is open
                // only Logger keeps the error.
                Logger.Error(ex);
                WriteToLogFile(exportLogFile, ex.Message);
            }
        }

        /// <summary>
        /// Prepares progress tracking for an export: it builds the list of items to export for
        /// request.ExportListItemId and stores it, with a starting percentage, under cache keys
        /// derived from request.StatusId. The stored list is the one later updated by
        /// SetExportStatusForItem during Post and returned by the status Get, so StatusId must be
        /// the same value across those calls.
        /// </summary>
        public RelatedItemListByItemIdResponse Get(RelatedListCombineViewRequest request)
        {
            RelatedItemListByItemIdResponse response = new RelatedItemListByItemIdResponse();
            try
            {
                // Relations come from itemServiceRelationAction with DocumentCTHierarchy false and
                // the request's application ids. Each top-level relation is walked in ascending Id
                // order with an empty path and addItemServiceRelation false, so listing starts
                // only once the walk reaches ExportListItemId.
                List<ExportStatusDto> responseItems = new List<ExportStatusDto>();

                // Step 1
                List<ItemServiceRelationDto> itemServiceRelations = itemServiceRelationAction
                    .Get(new ItemServiceRelationListRequest() { Id = request.ExportListItemId, DocumentCTHierarchy = false, ApplicationIds = request.ApplicationIds })
                    .ItemServiceRelations.ToList();
                // Step 2
                foreach (ItemServiceRelationDto itemServiceRelation in itemServiceRelations.OrderBy(i => i.Id))
                {
                    FindChildItemServiceRelation(responseItems, itemServiceRelation, string.Empty, request.SingleItemExport, request.ExportListItemId, false);
                }

                // An empty result, for example when the start item never appears under any
                // relation, yields a 500 with RecordNotFound. In that case any earlier cache
                // entries for this StatusId are left in place.
                if (responseItems.Count > 0)
                {
                    string statuskey = string.Format("WebServiceExportStartPointId_{0}", request.StatusId);
                    CacheManager cache = new CacheManager(new MemoryCacher());
                    // Both keys are deleted first, so a repeated call with the same StatusId
                    // starts from a fresh list and percentage rather than keeping earlier
                    // progress.
                    cache.Delete(statuskey);
                    string persentageKey = string.Format("ExportPercentage_{0}", request.StatusId);
                    cache.Delete(persentageKey);

                    response.Items = responseItems;
                    if (responseItems.Count > 0 && !cache.ContainsKey(statuskey))
                    {
                        cache.Add(statuskey, responseItems);
                    }

                    if (!cache.ContainsKey(persentageKey))
                    {
                        // The percentage is seeded with 1 rather than 0; SetExportStatusForItem
                        // and the finally block of Post later overwrite it with computed values or
                        // 100.
                        cache.Add(persentageKey, 1);
                    }

                    response.StatusCode = "200";
                    response.StatusMessage = Resource.RequestCompletedSuccessfully;
                }
                else
                {
                    response.StatusCode = "500";
                    response.StatusMessage = Resource.RecordNotFound;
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
        /// Reports progress for request.StatusId by reading the two cache keys written by the other
        /// Get and by Post. Missing keys are not an error: the response keeps its defaults for that
        /// field and still returns 200.
        /// </summary>
        public SharePointItemExportStatusResponse Get(ListViewExportStatusRequest request)
        {
            SharePointItemExportStatusResponse response = new SharePointItemExportStatusResponse();
            try
            {
                List<ExportStatusDto> responseItems = new List<ExportStatusDto>();

                string statuskey = string.Format("WebServiceExportStartPointId_{0}", request.StatusId);
                 CacheManager cache = new CacheManager(new MemoryCacher());

                if (cache.ContainsKey(statuskey))
                {
                    response.WebServiceExportResult = cache.GetValue(statuskey) as List<ExportStatusDto>;
                }

                string percentageKey = string.Format("ExportPercentage_{0}", request.StatusId);
                if (cache.ContainsKey(percentageKey))
                {
                    // The stored value may be the int seed 1, a long from
                    // CalculateAndSetPercentage or the int 100 from Post, so Convert.ToInt16 is
                    // used to accept any of them. Every value written under this key lies between
                    // 0 and 100.
                    response.ExportPercentage = Convert.ToInt16(cache.GetValue(percentageKey));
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
        /// Function that builds uniqueID from values
        /// </summary>
        /// <param name="dictValues"></param>
        /// <returns></returns>
        public string getUniqueID(Dictionary<string, string> dictValues)
        {
            // Joins with "-" the values of every key that contains "ID" (case-sensitive) and is
            // longer than two characters, in the dictionary's enumeration order. Example: keys
            // Title=A, OrderID=17, ID=5 and LineID=3 give "17-3"; "ID" alone fails the length
            // test, and a key like "Id" does not match. With no such keys the result is an empty
            // string. Post uses this value to recognise list items from an earlier export.
            string uniqueString = "";
            foreach (string key in dictValues.Keys)
            {
                if (key.Contains("ID") && key.Length > 2)
                {
                    if (string.IsNullOrEmpty(uniqueString))
                        uniqueString = dictValues[key];
                    else
                        uniqueString = uniqueString + "-" + dictValues[key];
                }
            }

            return uniqueString;
        }
        

        /// <summary>
        /// Exports one list item's view to SharePoint for every list-management web method group
        /// that has a relation to the item's meta item. For each such group it resolves the
        /// template and quick-launch settings and finds the sites the item is related to. It then
        /// builds columns and rows from the start-point view and sends them through
        /// ExportManager.CreateListFromCombineView. The result is recorded in the application
        /// export log, reusing list, view, column and item identifiers from a previous export when
        /// one matches.
        /// </summary>
        public SharePointItemExportResponse Post(SharePointViewExportRequest request)
        {
            SharePointItemExportResponse response = new SharePointItemExportResponse();
            try
            {
                // colSep defaults to ";" and is used for splitting the CSV below; the view request
                // below receives request.ColSep unchanged.
                string colSep = string.IsNullOrEmpty( request.ColSep)? ";" : request.ColSep;
                // Open the log file - start
                var exportLogFileName = "Export_" + GetDate(System.DateTime.Now) + ".txt";
                // The log file name carries the start time to the second (see GetDate), and
                // OpenFile overwrites an existing file. Two exports starting in the same second
                // therefore write to the same file, and the later one replaces the earlier
                // contents.
                var exportLogFilePath = AppDomain.CurrentDomain.BaseDirectory + ExportLogDirectory + System.IO.Path.DirectorySeparatorChar + exportLogFileName;
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + ExportLogDirectory))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + ExportLogDirectory);
                }
                exportLogFile = OpenFile(exportLogFilePath);
                // Open the log file - finish
                
                string templateId = "100";
                bool showOnQuickLaunch = true;

                // The start-point view is fetched once as CSV. It supplies both the Columns used
                // for list fields and the Data text parsed into rows, and its StatusCode must be
                // "200" for any export to happen.
                var startPointViewResponse = itemAction.Get(new ItemByViewRequest
                {
                    ViewId = request.StartPointViewId, Id = request.MetaItemId,
                    IsMetaItem = true, IsCSVExport = true, ColSep= request.ColSep
                });
                List<Item> listItem = new List<Item>();
                // The four named WebMethodGroup items are gathered in this fixed order, skipping
                // any that do not exist, and the final response reflects the last of them that has
                // a relation to the meta item. If no WebMethodGroup meta item exists, reading its
                // Id throws and the outer catch returns a 500.
                var webMethodGroupMetaItem = _metaItemRepository.GetMetaItemByName("WebMethodGroup").FirstOrDefault();
                var itemListManagement = _itemRepository.GetItemByNameAndMetaItemId("List Management", webMethodGroupMetaItem.Id).FirstOrDefault();
                if (itemListManagement != null)
                    listItem.Add(itemListManagement);
                
                var itemListManagementSC = _itemRepository.GetItemByNameAndMetaItemId("List Management sitecollectie", webMethodGroupMetaItem.Id).FirstOrDefault();
                if (itemListManagementSC != null)
                    listItem.Add(itemListManagementSC);

                
                var itemDocLibManagement = _itemRepository.GetItemByNameAndMetaItemId("Document Library Management", webMethodGroupMetaItem.Id).FirstOrDefault();
                if (itemDocLibManagement != null)
                    listItem.Add(itemDocLibManagement);

                
                var itemDocLibManagementSC = _itemRepository.GetItemByNameAndMetaItemId("Document Library Management sitecollectie", webMethodGroupMetaItem.Id).FirstOrDefault();
                if (itemDocLibManagementSC != null)
                    listItem.Add(itemDocLibManagementSC);
                

                // Get the Meta Item Id for Item Id
                int metaitemId = 0;
                // metaitemId stays 0 when request.ItemId does not resolve to an item, and the
                // relation lookup below then receives 0.
                var item = _itemRepository.GetById(request.ItemId);
                if (item != null)
                    metaitemId = item.MetaItemId;

                // Each group item is tried independently. Groups without an item-to-meta-item
                // relation only write a line to the log, and if no group has one, the response
                // status fields are never assigned.
                foreach (var itemobj in listItem)
                {
                    // found becomes true once a templateId or showOnQuickLaunch property resolves
                    // to an item with a validated name. Without it, the export for this group is
                    // skipped and a 500 naming the missing list configuration is set.
                    bool found = false;
                    ItemMetaitemRelation itemmetaitemRelation = _itemMetaitemRelationRepository.GetRelationsByItemAndMetaitem(itemobj.Id, metaitemId).FirstOrDefault();
                    if (itemmetaitemRelation != null)
                    {
                        // To fetch from word
                        var itemmetaitemrelationprops = _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationId(itemmetaitemRelation.Id).ToList();
                        // Each relation property is looked up again with its words attached. Only
                        // properties named templateId or showOnQuickLaunch, ignoring case, are
                        // used, and of their words only the one whose purpose is
                        // MetaItem_Promote_Object.
                        foreach (var itemmetaitemrelationprop in itemmetaitemrelationprops)
                        {
                            var itemMetaitemRelationProperty =
                                _itemMetaitemRelationPropertyRepository
                                .GetPropertiesByRelationIdWithWord(itemmetaitemrelationprop.Id, (int)itemmetaitemRelation.MetaitemId).FirstOrDefault();
                            if (itemMetaitemRelationProperty != null)
                            {
                                if (string.Compare(itemMetaitemRelationProperty.Name, "templateId", true) == 0 ||
                                    string.Compare(itemMetaitemRelationProperty.Name, "showOnQuickLaunch", true) == 0)
                                {
                                    var word = itemMetaitemRelationProperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.MetaItem_Promote_Object);

                                    if (word != null && word.ObjectItemId != null)
                                    {
                                        // ObjectItemId holds a serialized list of object
                                        // references; only the first entry is used, and its item's
                                        // ValidatedName becomes the setting's value.
                                        var objectItemLst = GetDeserializedObjectItems(word.ObjectItemId);
                                        if (objectItemLst != null && objectItemLst.Count > 0)
                                        {
                                            var objItem = _itemRepository.GetById(objectItemLst[0].Id);
                                            if (objItem != null && !string.IsNullOrEmpty(objItem.ValidatedName))
                                            {
                                                if (string.Compare(itemMetaitemRelationProperty.Name, "templateId", true) == 0)
                                                {
                                                    templateId = objItem.ValidatedName;
                                                }
                                                else if (string.Compare(itemMetaitemRelationProperty.Name, "showOnQuickLaunch", true) == 0)
                                                {
                                                    // Quick launch is enabled only when the trimmed,
                                                    // lowercased value equals "ja" or "yes"; any other
                                                    // text, including "true", disables it.
                                                    // GetAuthenticationDetails also accepts "true" for
                                                    // its own flag, so the two rules differ.
                                                    showOnQuickLaunch = objItem.ValidatedName.Trim().ToLower().Equals("ja") || objItem.ValidatedName.Trim().ToLower().Equals("yes");
                                                }
                                                found = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #region Export View
                        if (found)
                        {
                            var viewObj = _viewRepository.GetById(request.StartPointViewId);
                            // Besides found, the export needs a start-point view response of
                            // "200", an existing view row and the WebMethodGroup meta item.
                            if (startPointViewResponse.StatusCode == "200" && viewObj != null && webMethodGroupMetaItem != null)
                            {
                                // step 3 - Start
                                Item parentItemObj = _itemRepository.GetById((int)itemobj.ParentId);

                                // The group item's parent is looked up again by name among
                                // WebMethodGroup items, and the service relations whose service is
                                // that parent form the candidate site relations. A null ParentId
                                // makes the cast above throw, which ends the whole export through
                                // the outer catch.
                                var listParentItem = _itemRepository.GetItemByNameAndMetaItemId(parentItemObj.Name, webMethodGroupMetaItem.Id).FirstOrDefault();
                                if (listParentItem != null)
                                {
                                    var applicationItemServiceRelationItems  = _itemServiceRelationRepository.GetItemServiceRelationsByServiceId(listParentItem.Id).ToList();
                                    // For each service relation of the exported item, the site is
                                    // found by matching its ParentItemServiceId to one of the
                                    // candidate relations. Relations without a parent, or with a
                                    // parent outside the candidates, are skipped. Several matching
                                    // relations export the list once per relation.
                                    foreach (var itemServiceRelation in _itemServiceRelationRepository.GetItemServiceRelationsByItemId(request.ItemId).ToList()) //To Export
                                    {
                                        var applicationChildItemServiceRelation = applicationItemServiceRelationItems.Where(obj => obj.Id == itemServiceRelation.ParentItemServiceId && itemServiceRelation.ParentItemServiceId != null).FirstOrDefault();
                                        if (applicationChildItemServiceRelation != null)
                                        {
                                            ListViewExportDto listViewExportDto = new ListViewExportDto();
                                            listViewExportDto.ShowOnQuickLaunch = showOnQuickLaunch;
                                            ListViewExportDto updateListViewExportDto = new ListViewExportDto();
                                            Item siteItem = _itemRepository.GetById(applicationChildItemServiceRelation.ItemId);
                                            // The site's first application export log supplies
                                            // three things: the application id used for
                                            // credentials and naming, the site address passed to
                                            // ExportManager as ResponseData, and ItemIdChild,
                                            // stored as the parent on a new log. Without such a
                                            // log the site is skipped without any log line.
                                            var expApplicationLog = _appExportLogRepository.GetExportedApplicationIds(siteItem.Id).FirstOrDefault();

                                            if (expApplicationLog != null)
                                            {
                                                // The application item is loaded with its properties
                                                // because GetAuthenticationDetails reads credentials
                                                // from them; its Name also appears in the log.
                                                var appItemDto = itemAction.Get(new ItemRequest { Id = (int)expApplicationLog.ApplicationId, IncludeProperties = true }).Item;

                                                //// Step3 -End
                                                Item userItem = _itemRepository.GetById((int)request.ModifiedBy);

                                                // Start log file
                                                WriteToLogFile(exportLogFile, "Export Started for Item -> " + listViewExportDto.ViewGuid + ", by user -> " + userItem.Name + ", in application -> " + appItemDto.Name);
                                                WriteToLogFile(exportLogFile, "Do not export items -> " + request.DoNotExportListItems.ToString());
                                                // Up to here

                                                var metaItemView = GetDtoObject<MetaItemViewDto>(viewObj.ViewJSON);

                                                ExportStatus exportStatus = ExportStatus.Created;
                                                ApplicationExportLog applicationListItemLog = null;
                                                // Earlier logs for this item, group-relation item
                                                // and site decide between creating and updating. A
                                                // log whose first PropertyJSON entry has CategoryId
                                                // equal to StartPointViewId and IsMetaitem set marks
                                                // an update, and the last such log in the list is
                                                // the one used.
                                                var ListItemExportlog = _appExportLogRepository.GetChildExportLog(request.ItemId, itemmetaitemRelation.ItemId, siteItem.Id).ToList();
                                                    
                                                if (ListItemExportlog != null && ListItemExportlog.Count > 0)
                                                {
                                                    foreach (ApplicationExportLog applicationListItemLogitem in ListItemExportlog)
                                                    {
                                                        var propertyJsonDto = applicationListItemLogitem != null && applicationListItemLogitem.PropertyJSON != null ? GetDtoListObject<PropertyJsonDto>(applicationListItemLogitem.PropertyJSON).FirstOrDefault() : new PropertyJsonDto();
                                                        // Change listitem
                                                        if (propertyJsonDto != null && propertyJsonDto.CategoryId == request.StartPointViewId && propertyJsonDto.IsMetaitem)
                                                        {
                                                            applicationListItemLog = applicationListItemLogitem;
                                                            exportStatus = ExportStatus.Updated;
                                                        }
                                                    }
                                                }

                                                if (metaItemView != null)
                                                {
                                                    // The list name defaults to the meta item's name. It
                                                    // is replaced by request.ListName when given, and
                                                    // otherwise by the name of request.ItemId's item
                                                    // when ItemId is positive.
                                                    var metaitem = metaItemAction.Get(new MetaItemRequest { Id = request.MetaItemId }).MetaItem;
                                                    listViewExportDto.MetaItemId = request.MetaItemId;
                                                    listViewExportDto.MetaItemName = metaitem.Name;
                                                    if (!string.IsNullOrEmpty(request.ListName))
                                                    {
                                                        listViewExportDto.MetaItemName = request.ListName;
                                                    }
                                                    else if (request.ItemId > 0)
                                                    {
                                                        var itemresponse = itemAction.Get(new ItemRequestById { Id = request.ItemId });
                                                        if (itemresponse != null)
                                                        {
                                                            listViewExportDto.MetaItemName = itemresponse.Item.Name;
                                                        }
                                                    }
                                                    WriteToLogFile(exportLogFile, "MetaItem Name -> " + metaitem.Name);

                                                    listViewExportDto.CombineViewId = request.StartPointViewId;
                                                    listViewExportDto.ListViewName = request.ViewName;
                                                    WriteToLogFile(exportLogFile, "View Name -> " + request.ViewName);

                                                    // When updating, the result JSON saved by the
                                                    // previous export is read back as a
                                                    // ListViewExportDto, and its ListGuid and ViewGuid
                                                    // are copied so the same SharePoint list and view
                                                    // are targeted. When creating,
                                                    // updateListViewExportDto stays an empty instance.
                                                    if (applicationListItemLog != null && !string.IsNullOrEmpty(applicationListItemLog.ResponseData2))
                                                    {
                                                        updateListViewExportDto = (ListViewExportDto)JsonConvert.DeserializeObject(applicationListItemLog.ResponseData2, typeof(ListViewExportDto));
                                                        if (updateListViewExportDto != null)
                                                        {
                                                            listViewExportDto.ListGuid = updateListViewExportDto.ListGuid;
                                                            listViewExportDto.ViewGuid = updateListViewExportDto.ViewGuid;
                                                        }
                                                    }
                                                    #region Combine View Column
                                                    // Each view column becomes a CombineColumnDto inside
                                                    // its own try block. A failing column, such as one
                                                    // whose ValueType is not a MetaItemPropertyValueType
                                                    // name, is logged and left out while the rest are
                                                    // kept.
                                                    if (startPointViewResponse.Columns != null && startPointViewResponse.Columns.Count > 0)
                                                    {
                                                        foreach (ViewColumn clViewColumn in startPointViewResponse.Columns)
                                                        {
                                                            try
                                                            {
                                                                var combineViewColumn = new CombineColumnDto();
                                                                // A meta-item column is sent as plain text with no
                                                                // default or choices. The column of the exported
                                                                // meta item itself is renamed "Title" so it fills
                                                                // the list's title field.
                                                                if (clViewColumn.IsMetaItem)
                                                                {
                                                                    combineViewColumn.ColumnId = clViewColumn.MetaItemId;
                                                                    combineViewColumn.ColumnName = clViewColumn.DisplayName;
                                                                    combineViewColumn.ColumnType = "Text";
                                                                    combineViewColumn.ColumnOriginalType = "FreeValue";
                                                                    combineViewColumn.DefaultValue = string.Empty;
                                                                    combineViewColumn.ChoiceXml = string.Empty;

                                                                    if (clViewColumn.MetaItemId == request.MetaItemId && clViewColumn.MetaItemId == request.MetaItemId)
                                                                    {
                                                                        combineViewColumn.ColumnName = "Title";
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // A property column whose property cannot be found
                                                                    // is still added, with only its Sequence set,
                                                                    // because the fields below are assigned only for a
                                                                    // found property.
                                                                    var metaItemProperty = metaItemPropertyAction.Get(new MetaItemPropertyRequest
                                                                    { Id = clViewColumn.MetaItemPropertyId }).MetaItemProperty;
                                                                    if (metaItemProperty != null)
                                                                    {
                                                                        string columnType = string.Empty;
                                                                        string choiceXml = string.Empty;

                                                                        combineViewColumn.ColumnId = metaItemProperty.Id;
                                                                        combineViewColumn.ColumnName = clViewColumn.DisplayName;

                                                                        MetaItemPropertyValueType metaItemPropValueType = MetaItemPropertyValueType.None;
                                                                        // Enum.Parse ignores case but throws for an unknown
                                                                        // name, which the surrounding try turns into a
                                                                        // skipped column.
                                                                        metaItemPropValueType = (MetaItemPropertyValueType)Enum.Parse(typeof(MetaItemPropertyValueType),
                                                                            metaItemProperty.ValueType, true);

                                                                        combineViewColumn.DefaultValue = metaItemProperty.DefaultWordValue;
                                                                        combineViewColumn.ColumnOriginalType = metaItemProperty.ValueType;

                                                                        // Maps the stored value type to the field type name
                                                                        // handed to ExportManager. URL and Hyperlink share
                                                                        // "URL", the two multi-line types share "Note", and
                                                                        // any type not listed falls back to "Text".
                                                                        switch (metaItemPropValueType)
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
                                                                            case MetaItemPropertyValueType.URL:
                                                                            case MetaItemPropertyValueType.Hyperlink:
                                                                                columnType = "URL";
                                                                                break;
                                                                            case MetaItemPropertyValueType.Boolean:
                                                                                columnType = "Boolean";
                                                                                break;
                                                                            case MetaItemPropertyValueType.MultiLineEditor:
                                                                            case MetaItemPropertyValueType.FreeValueMultiLine:
                                                                                columnType = "Note";
                                                                                break;
                                                                            case MetaItemPropertyValueType.Object:
                                                                                columnType = "Choice";
                                                                                // Choice fields list the first-level items of the
                                                                                // value meta item, each name XML-escaped. Example:
                                                                                // items Red and A&B produce
                                                                                // <CHOICES><CHOICE>Red</CHOICE><CHOICE>A&amp;B</CHOICE></CHOICES>.
                                                                                // With no value meta item, or no items, the result
                                                                                // is <CHOICES></CHOICES>. The MultiChoice and
                                                                                // OutcomeChoice cases below build the same string.
                                                                                choiceXml = "<CHOICES>";
                                                                                if (metaItemProperty.ValueMetaItemId.HasValue)
                                                                                {
                                                                                    var choiceItems = itemAction.Get(new FirstLevelItemListByMetaItemRequest
                                                                                    { Id = metaItemProperty.ValueMetaItemId.Value }).Items;
                                                                                    if (choiceItems != null && choiceItems.Count > 0)
                                                                                    {
                                                                                        foreach (var choiceItem in choiceItems)
                                                                                        {
                                                                                            choiceXml += "<CHOICE>" + System.Security.SecurityElement.Escape(choiceItem.Name) + "</CHOICE>";
                                                                                        }
                                                                                    }
                                                                                }
                                                                                choiceXml += "</CHOICES>";
                                                                                break;
                                                                            case MetaItemPropertyValueType.ObjectMultiSelect:
                                                                                columnType = "MultiChoice";
                                                                                choiceXml = "<CHOICES>";
                                                                                if (metaItemProperty.ValueMetaItemId.HasValue)
                                                                                {
                                                                                    var choiceItems = itemAction.Get(new FirstLevelItemListByMetaItemRequest
                                                                                    { Id = metaItemProperty.ValueMetaItemId.Value }).Items;
                                                                                    if (choiceItems != null && choiceItems.Count > 0)
                                                                                    {
                                                                                        foreach (var choiceItem in choiceItems)
                                                                                        {
                                                                                            choiceXml += "<CHOICE>" + System.Security.SecurityElement.Escape(choiceItem.Name) + "</CHOICE>";
                                                                                        }
                                                                                    }
                                                                                }
                                                                                choiceXml += "</CHOICES>";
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
                                                                                choiceXml = "<CHOICES>";
                                                                                if (metaItemProperty.ValueMetaItemId.HasValue)
                                                                                {
                                                                                    var choiceItems = itemAction.Get(new FirstLevelItemListByMetaItemRequest
                                                                                    { Id = metaItemProperty.ValueMetaItemId.Value }).Items;
                                                                                    if (choiceItems != null && choiceItems.Count > 0)
                                                                                    {
                                                                                        foreach (var choiceItem in choiceItems)
                                                                                        {
                                                                                            choiceXml += "<CHOICE>" + System.Security.SecurityElement.Escape(choiceItem.Name) + "</CHOICE>";
                                                                                        }
                                                                                    }
                                                                                }
                                                                                choiceXml += "</CHOICES>";
                                                                                break;
                                                                            case MetaItemPropertyValueType.SharePointColumn:
                                                                                columnType = "SharePointColumn";
                                                                                break;
                                                                            default:
                                                                                columnType = "Text";
                                                                                break;
                                                                        }
                                                                        combineViewColumn.ColumnType = columnType;
                                                                        combineViewColumn.ChoiceXml = choiceXml;
                                                                    }
                                                                }
                                                                combineViewColumn.Sequence = clViewColumn.Sequence;

                                                                // InternalName is carried over from the previous
                                                                // export's column with the same ColumnId, so an
                                                                // updated list keeps addressing the fields
                                                                // SharePoint created before. New columns leave it
                                                                // unset.
                                                                if (updateListViewExportDto != null && updateListViewExportDto.CombineViewColumns != null && updateListViewExportDto.CombineViewColumns.Count > 0)
                                                                {
                                                                    var oldCombineViewColumn = updateListViewExportDto.CombineViewColumns.Where(obj => obj.ColumnId == combineViewColumn.ColumnId).FirstOrDefault();
                                                                    if (oldCombineViewColumn != null)
                                                                    {
                                                                        combineViewColumn.InternalName = oldCombineViewColumn.InternalName;
                                                                    }
                                                                }

                                                                listViewExportDto.CombineViewColumns.Add(combineViewColumn);
                                                                WriteToLogFile(exportLogFile, "combineViewColumn -> " + combineViewColumn.ToString());
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Logger.Error(ex);
                                                                WriteToLogFile(exportLogFile, "In foreach of CombineViewColumns");
                                                                WriteToLogFile(exportLogFile, ex.Message);
                                                            }
                                                        }
                                                    }
                                                    #endregion
                                                    #region SharePoint List ItemS
                                                    // Rows are built only when the view returned data
                                                    // and the request does not ask to skip list items.
                                                    // With DoNotExportListItems set, the list and its
                                                    // columns are still exported.
                                                    if (!string.IsNullOrEmpty(startPointViewResponse.Data) && !request.DoNotExportListItems)
                                                    {
                                                        try
                                                        {
                                                            string data = startPointViewResponse.Data;
                                                            Logger.Info(data);
                                                            DataTable dt = new DataTable();
                                                            // Splitting on the carriage-return and line-feed
                                                            // characters separately, with RemoveEmptyEntries,
                                                            // drops blank lines and handles both line-ending
                                                            // styles; the first remaining line is the header.
                                                            string[] lines = data.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                                                            // Header names are split on every character of
                                                            // colSep, so a multi-character separator acts as a
                                                            // set of single-character separators.
                                                            dt.Columns.AddRange(lines[0].Split(colSep.ToCharArray()).Select(cl => new DataColumn(cl)).ToArray());

                                                            // Select is lazy, so ToList is what actually adds
                                                            // the rows. Each row is split into at most as many
                                                            // parts as there are columns, which leaves extra
                                                            // separators inside the last field: with header
                                                            // Name;Price, the row A;1;x becomes A and 1;x.
                                                            lines
                                                                .Skip(1)
                                                                .Select(st => dt.Rows.Add(st.Split(colSep.ToCharArray(), (dt.Columns.Count))))
                                                                .ToList();

                                                            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                                                            {

                                                                foreach (DataRow dr in dt.Rows)
                                                                {
                                                                    try
                                                                    {
                                                                        var spListItem = new SharePointListItemDto();
                                                                        // The first column's value is taken as the item name
                                                                        // and looked up under request.MetaItemId; rows
                                                                        // without such an item are logged and left out.
                                                                        Item itemObj = _itemRepository.GetItemByNameAndMetaItemId(dr[0].ToString(), request.MetaItemId).FirstOrDefault();
                                                                        if (itemObj != null)
                                                                        {
                                                                            spListItem.ListItemId = itemObj.Id;
                                                                            if (!string.IsNullOrEmpty(itemObj.Name))
                                                                            {
                                                                                Dictionary<string, string> dictKeyPair = new Dictionary<string, string>();
                                                                                foreach (DataColumn column in dt.Columns)
                                                                                {
                                                                                    // Each CSV header is matched back to a view column
                                                                                    // by DisplayName. A header with no matching column
                                                                                    // makes FirstOrDefault return null, so the row fails
                                                                                    // in its try block and is logged and skipped.
                                                                                    string columnName = startPointViewResponse.Columns.Where(obj => obj.DisplayName == column.ColumnName).FirstOrDefault().DisplayName;
                                                                                    string columnValue = dr[column].ToString();
                                                                                    // The column named like the meta item becomes Title
                                                                                    // and takes the item's stored name rather than the
                                                                                    // CSV text.
                                                                                    if (string.Compare(columnName, metaitem.Name, true) == 0)
                                                                                    {
                                                                                        columnName = "Title";
                                                                                        columnValue = itemObj.Name;
                                                                                    }

                                                                                    // Only the first value for a repeated column name is
                                                                                    // kept, so a second column mapped to Title cannot
                                                                                    // override the first.
                                                                                    if (!dictKeyPair.Any(obj => obj.Key == columnName))
                                                                                    {
                                                                                        dictKeyPair.Add(columnName, columnValue);
                                                                                    }
                                                                                }

                                                                                // The dictionary handed to SharePoint maps column
                                                                                // names, with Title for the meta-item column, to the
                                                                                // row's text values.
                                                                                spListItem.uniqueID = getUniqueID(dictKeyPair);
                                                                                spListItem.dicListItems = dictKeyPair;

                                                                                // If the List Item already exported we need to check for uniqueID
                                                                                if (updateListViewExportDto != null && updateListViewExportDto.SharePointListItems != null && updateListViewExportDto.SharePointListItems.Count > 0)
                                                                                {
                                                                                    // Rows are matched to items of the previous export
                                                                                    // by uniqueID. A row whose ID-named columns are
                                                                                    // unchanged keeps its ListItemGuid and updates the
                                                                                    // existing SharePoint item; otherwise the item has
                                                                                    // no GUID and is sent as new.
                                                                                    var oldSharePointListItem = updateListViewExportDto.SharePointListItems.Where(obj => obj.uniqueID == spListItem.uniqueID).FirstOrDefault();
                                                                                    if (oldSharePointListItem != null)
                                                                                    {                                                        
                                                                                        spListItem.ListItemGuid = oldSharePointListItem.ListItemGuid;                                                      
                                                                                    }
                                                                                    WriteToLogFile(exportLogFile, "Item already exported -> " + spListItem.ToString());
                                                                                }
                                                                                listViewExportDto.SharePointListItems.Add(spListItem);
                                                                                WriteToLogFile(exportLogFile, "listViewItems -> " + spListItem.ToString());
                                                                            }
                                                                            else
                                                                            {
                                                                                WriteToLogFile(exportLogFile, "Item is not validated -> " + spListItem.ToString());
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            WriteToLogFile(exportLogFile, "Item is not found -> Name: " + dr[0].ToString() + " | MetaItemId: " + request.MetaItemId);
                                                                        }
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        Logger.Error(ex);
                                                                        WriteToLogFile(exportLogFile, "In foreach of SharePointListItems");
                                                                        WriteToLogFile(exportLogFile, ex.Message);
                                                                    }
                                                                    
                                                                }
                                                            }

                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Logger.Error(ex);
                                                            WriteToLogFile(exportLogFile, "In foreach of SharePointListItems outer");
                                                            WriteToLogFile(exportLogFile, ex.Message);
                                                        }

                                                    }
                                                    #endregion
                                                }

                                                // Log the Export File Created
                                                ExportLogFiles exportlogFileForDb = new ExportLogFiles()
                                                {
                                                    ItemName = listViewExportDto.MetaItemName,
                                                    ExportItemId = listViewExportDto.MetaItemId,
                                                    FileName = exportLogFileName,
                                                    Status = GetEntityStatusJson(EntityStatus.Created)
                                                };

                                                // A row in ExportLogFiles ties the log file name to
                                                // the exported item and is committed in its own
                                                // transaction before SharePoint is contacted.
                                                TenantDbContext.RunInTransaction(() =>
                                                {
                                                    exportLogFileId = _exportLogFilesRepository.Add(exportlogFileForDb).Id;
                                                }
                                                );
                                                // Marks the matching cached progress entry Started
                                                // before the SharePoint call. The entry must carry
                                                // the same item Id and relation Id that
                                                // FindChildItemServiceRelation recorded; otherwise
                                                // nothing in the cache changes.
                                                SetExportStatusForItem(itemServiceRelation.ItemId, itemServiceRelation.Id, true, true, request.StatusId);

                                                // Application credentials take precedence:
                                                // UseApplication selects application-key
                                                // credentials, and otherwise user name, password and
                                                // domain are used. GetAuthenticationDetails also
                                                // fills exportDto, which must happen before the
                                                // ExportManager below is created with it.
                                                var authDetails = GetAuthenticationDetails(appItemDto);
                                                SharePointCredentials spCred = null;
                                                if (authDetails != null)
                                                {
                                                    spCred = authDetails.UseApplication ? new SharePointCredentials(authDetails.UserName, authDetails.Password, SharePointCredentialsType.Application) : new SharePointCredentials(authDetails.UserName, authDetails.Password, authDetails.Domain);
                                                }
                                                else
                                                {
                                                    spCred = this.SpCredentials;
                                                }
                                                // ExportManager receives the site address from the
                                                // site's application export log, so each matched
                                                // site gets its own manager.
                                                var exportListManager = new ExportManager(expApplicationLog.ResponseData, spCred, exportDto);

                                                WriteToLogFile(exportLogFile, "Exporting view : " + listViewExportDto.ListViewName);

                                                // CreateListFromCombineView sends the list, view,
                                                // columns and items to SharePoint. Its return value
                                                // is serialized to JSON, the text that later runs
                                                // read back as the previous ListViewExportDto.
                                                string result = JsonConvert.SerializeObject(exportListManager.CreateListFromCombineView(listViewExportDto, Convert.ToInt32(templateId)));

                                                if (!string.IsNullOrEmpty(result))
                                                {
                                                    WriteToLogFile(exportLogFile, "View exported : " + result);
                                                    // Only a non-empty result is recorded. A new export
                                                    // writes a log with ResponseData holding ListGuid
                                                    // and ResponseData2 holding the result JSON, while
                                                    // an update stores the result on the matched log and
                                                    // appends an Updated status. When earlier logs exist
                                                    // but none matched this view, WriteApplicationLog
                                                    // updates the first of them instead of adding a row.
                                                    if (exportStatus == ExportStatus.Created)
                                                    {
                                                        WriteApplicationLog(request.ItemId, (int)expApplicationLog.ItemIdChild,
                                                                            itemmetaitemRelation.ItemId, expApplicationLog, listViewExportDto.ListGuid,
                                                                            result, ExportStatus.Created, appItemDto, string.Empty, request.StartPointViewId, ListItemExportlog);
                                                    }
                                                    else if (exportStatus == ExportStatus.Updated)
                                                    {
                                                        applicationListItemLog.ResponseData2 = result;
                                                        WriteApplicationUpdateStatusLog(applicationListItemLog, ExportStatus.Updated);
                                                    }
                                                    // The second status call marks the entry Succeeded
                                                    // and recomputes the percentage. With an empty
                                                    // result the entry stays Started, and only the
                                                    // finally block sets the percentage to 100.
                                                    SetExportStatusForItem(itemServiceRelation.ItemId, itemServiceRelation.Id, true, false, request.StatusId);
                                                }
                                            }
                                        }
                                    }
                                }
                            } 

                            // This status is set whenever found is true, whether or not a site,
                            // log or view allowed an export, and a later group in the outer loop
                            // can still overwrite it.
                            response.StatusCode = "200";
                            response.StatusMessage = Resource.ExportSucessful;
                        }
                        else
                        {
                            response.StatusCode = "500";
                            response.StatusMessage = Resource.ExportUnSucessful + Resource.Error_ListNotConfiguredForMetaItem;
                        }
                        #endregion
                    }
                    else
                    { 
                        WriteToLogFile(exportLogFile, Resource.ExportUnSucessful + Resource.Error_ListNotConfiguredForMetaItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any uncaught failure, including a missing WebMethodGroup meta item or a failed
                // SharePoint call, ends all remaining groups and sites and returns 500 with the
                // exception message.
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                
                WriteToLogFile(exportLogFile, ex.Message);
            }
            finally
            {
                // Runs on success and failure alike. An existing percentage entry is forced to 100
                // so status polling can end, and the log writer is closed; CloseFile swallows
                // errors, including those from a writer that was never opened.
                string key = string.Format("ExportPercentage_{0}", request.StatusId);

                CacheManager cache = new CacheManager(new MemoryCacher());
                if (cache.ContainsKey(key))
                {
                    cache.Update(key, 100);     // If Export fails due to exception percentage will be calculated
                }
                CloseFile(exportLogFile);
            }
            return response;
        }

        /// <summary>
        /// Interactive console routine that reconciles content-type IDs stored in application
        /// export logs with the IDs present on a chosen SharePoint site. It reads credentials from
        /// one application item, then loops: it asks for a site name, finds that site's export log
        /// and lists the site's content types. Each logged content type is classified as matching
        /// (1), differing (0) or missing (-1); ResponseData is rewritten for the differing ones,
        /// and all three groups are printed. Nothing happens when neither application item exists.
        /// </summary>
        public void SharePointContentTypeUpdate()
        {
            int serviceMetaItemId = metaItemAction.Get(new MetaItemIdByNameRequest { Name = "WebServiceApplication" , OrgId = 1}).MetaItemId;
            // Two application item names are tried in order under the WebServiceApplication meta
            // item with OrgId 1, the second only when the first is absent.
            Item itemApplication = _itemRepository.GetItemByNameAndMetaItemId("CalnoLio Office365", serviceMetaItemId).FirstOrDefault();
            if(itemApplication == null)
            {
                itemApplication = _itemRepository.GetItemByNameAndMetaItemId("EvveVo Office365", serviceMetaItemId).FirstOrDefault(); 
            }
            int applicationId = 0;
            if (itemApplication != null)
            {
                applicationId = itemApplication.Id;
            }

            // Service item ids for site-collection management and for site-collection content-type
            // management are looked up by name, with 24 as the second argument. They select which
            // export logs describe sites and which describe content types.
            int siteManagementSId = itemAction.GetItemIdByName("SiteCollection Management", 24);
            int contentTypeManagementSId = itemAction.GetItemIdByName("ContentType Management sitecollectie", 24);

            
            AuthenticationInfo authDetails = null;
            if (applicationId > 0)
            {
                var applicationItem = itemAction.Get(new ItemRequest { Id = applicationId, IncludeProperties = true }).Item;
                authDetails = GetAuthenticationDetails(applicationItem);


                // Credentials are built once for all sites; without application-key use they carry
                // an empty domain.
                SharePointCredentials spCreds = authDetails.UseApplication ? new SharePointCredentials(authDetails.UserName, authDetails.Password, SharePointCredentialsType.Application) : new SharePointCredentials(authDetails.UserName, authDetails.Password, "");
                bool loop = true;
                while (loop)
                {
                    ApplicationExportLog appExportLog = null;
                    Console.Clear();
                    Console.WriteLine("Enter the name of the portal whose content type needs to updated : ");
                    string siteName = Console.ReadLine();

                    // Every site-management export log is scanned, and the first whose lowercased
                    // ResponseData contains the typed text is used. The typed text itself is not
                    // lowercased, so it matches only when typed in lowercase. Console.Clear at the
                    // top of each pass removes the previous run's output.
                    var expApplicationLogs = _appExportLogRepository.GetExportLogByServiceId(siteManagementSId);
                    foreach (var appLog in expApplicationLogs)
                    {
                        if (appLog.ResponseData.ToLower().Contains(siteName))
                        {
                            appExportLog = appLog;
                            Console.WriteLine("Site used for updating content types - " + appLog.ResponseData);
                            Logger.Info("Site used for updating content types - " + appLog.ResponseData);
                            break;
                        }
                    }

                    if (appExportLog != null && authDetails != null)
                    {
                        Console.Write("Is Site URL is valid [Y/N]?");
                        string siteUrlStatus = Console.ReadLine();
                        // Only y or yes, in any case, continues; any other answer goes straight to
                        // the repeat prompt without changes.
                        if(siteUrlStatus.ToLower()=="y" || siteUrlStatus.ToLower()=="yes")
                        {
                            List<SharePointContentTypeInfo> sharePointContentTypeInfos = new List<SharePointContentTypeInfo>();
                            exportDto = new ExportDto();
                            var exportListManager = new ExportManager(appExportLog.ResponseData, spCreds, exportDto);
                            // The site's current content types are fetched once per run and used
                            // as the reference for every logged content type.
                            var availableContentTypes = exportListManager.GetSiteContentTypes(appExportLog.ResponseData);

                            // Content-type logs are those of the content-type management service
                            // whose parent is the site's ItemIdChild, and ResponseData in each
                            // holds the content-type ID recorded at export time. ItemIdChild.Value
                            // throws when the site log has no value there.
                            var appExportLogs = _appExportLogRepository.GetExportLogByServiceIdAndParentId(appExportLog.ItemIdChild.Value, contentTypeManagementSId);
                            if (appExportLogs != null && appExportLogs.Count() > 0)
                            {
                                foreach (var apContentTypeExportLog in appExportLogs)
                                {
                                    var itemResponse = itemAction.Get(new ItemRequestById { Id = apContentTypeExportLog.ItemIdChild.Value });
                                    if (itemResponse !=null)
                                    {
                                        // Logged items are paired with site content types by
                                        // exact, case-sensitive name, and the ID comparison then
                                        // uses string Equals on the recorded ResponseData.
                                        var availableContentType = availableContentTypes.FirstOrDefault(obj => obj.Name.Equals(itemResponse.Item.Name));
                                        if (availableContentType != null)
                                        {
                                            // Equal IDs give ValidStatus 1 (nothing to do) and
                                            // different IDs give 0 (to rewrite); both keep the
                                            // site's ID in SharePointContentTypeID.
                                            if(availableContentType.Id.Equals(apContentTypeExportLog.ResponseData))
                                            {
                                                sharePointContentTypeInfos.Add(new SharePointContentTypeInfo
                                                {
                                                    GCContentTypeID = apContentTypeExportLog.ResponseData,
                                                    SharePointContentTypeID = availableContentType.Id,
                                                    ItemName = itemResponse.Item.Name,
                                                    ItemID = itemResponse.Item.Id,
                                                    ApplicationExportID = apContentTypeExportLog.Id,
                                                    ValidStatus = 1

                                                });
                                            }
                                            else
                                            {
                                                sharePointContentTypeInfos.Add(new SharePointContentTypeInfo {
                                                    GCContentTypeID = apContentTypeExportLog.ResponseData,
                                                    SharePointContentTypeID = availableContentType.Id,
                                                    ItemName = itemResponse.Item.Name,
                                                    ItemID = itemResponse.Item.Id,
                                                    ApplicationExportID = apContentTypeExportLog.Id,
                                                    ValidStatus = 0

                                                });
                                            }                                           
                                        }
                                        else
                                        {
                                            
                                            // No content type with that name exists on the site,
                                            // so the entry gets ValidStatus -1 and the ternary
                                            // here yields "Not Present". Such entries are only
                                            // listed, never updated.
                                            sharePointContentTypeInfos.Add(new SharePointContentTypeInfo
                                            {
                                                GCContentTypeID = apContentTypeExportLog.ResponseData,
                                                SharePointContentTypeID = availableContentType == null ? "Not Present" : "Present",
                                                ItemName = itemResponse.Item.Name,
                                                ItemID = itemResponse.Item.Id,
                                                ApplicationExportID = apContentTypeExportLog.Id,
                                                ValidStatus = -1

                                            }) ;
                                        }
   
                                    }
                                    else
                                    {
                                        // Logs whose child item cannot be loaded are reported and
                                        // take no part in the classification.
                                        Console.WriteLine("Item not found for contenttype id - " + apContentTypeExportLog.ResponseData);
                                        Logger.Info("Item not found for contenttype id - " + apContentTypeExportLog.ResponseData);
                                    }
                                }

                                // Each group is printed sorted by the recorded content-type ID,
                                // with item names padded to 40 characters for alignment.
                                var alreadyUpdatedContenttypes = sharePointContentTypeInfos.Where(obj => obj.ValidStatus == 1).ToList();

                                if (alreadyUpdatedContenttypes != null && alreadyUpdatedContenttypes.Count() > 0)
                                {
                                    Logger.Info("INFO : Following Contenttypes has valid exported ID and not required to update - ");
                                    Console.WriteLine("INFO : Following Contenttypes has valid exported ID and not required to update - ");
                                    Console.WriteLine("");
                                    foreach (var contentType in alreadyUpdatedContenttypes.OrderBy(obj => obj.GCContentTypeID))
                                    {
                                        Console.WriteLine(contentType.ItemName.PadRight(40) + " : " + contentType.SharePointContentTypeID);
                                    }
                                    Console.WriteLine("-------------------------------------------------------------------------------------------------------");
                                }


                                // Each differing entry has its log reloaded and its ResponseData
                                // replaced by the site's current content-type ID. Every update
                                // runs in its own try block, so one failure does not stop the
                                // others, and the logger line keeps the old ID for reference.
                                var contenttypesToUpdate = sharePointContentTypeInfos.Where(obj => obj.ValidStatus == 0).ToList();

                                if (contenttypesToUpdate != null && contenttypesToUpdate.Count() > 0)
                                {
                                    Console.WriteLine("");
                                    Logger.Info("Following Contenttypes updated in ApplicationExportLog - ");
                                    Console.WriteLine("Following Contenttypes updated in ApplicationExportLog - ");
                                    Console.WriteLine("");
                                    foreach (var contentType in contenttypesToUpdate.OrderBy(obj => obj.GCContentTypeID))
                                    {
                                        Console.WriteLine(contentType.ItemName.PadRight(40) + " : " + contentType.SharePointContentTypeID);
                                        Logger.Info(contentType.ItemName.PadRight(40) + " : " + contentType.SharePointContentTypeID + " Old ID :- " + contentType.GCContentTypeID);
                                        try
                                        {
                                            var applicationExportLog = _appExportLogRepository.GetById(contentType.ApplicationExportID);
                                            if (applicationExportLog != null)
                                            {
                                                applicationExportLog.ResponseData = contentType.SharePointContentTypeID;
                                                _appExportLogRepository.Update(applicationExportLog);
                                            }                                            
                                        }
                                        catch(Exception ex)
                                        {
                                            Logger.Error(ex);
                                        }
                                    }
                                    Console.WriteLine("-------------------------------------------------------------------------------------------------------");
                                }



                                var notFoundContenttypes = sharePointContentTypeInfos.Where(obj => obj.ValidStatus == -1).ToList();

                                if (notFoundContenttypes != null && notFoundContenttypes.Count() > 0)
                                {
                                    Console.WriteLine("");
                                    Logger.Info("INFO : Following Contenttypes not available on site and cannot be updated - ");
                                    Console.WriteLine("INFO : Following Contenttypes not available on site and cannot be updated - ");
                                    Console.WriteLine("");

                                    foreach (var contentType in notFoundContenttypes.OrderBy(obj => obj.GCContentTypeID))
                                    {
                                        Console.WriteLine(contentType.ItemName);
                                    }

                                    Console.WriteLine("-------------------------------------------------------------------------------------------------------");
                                }
                                Console.WriteLine("");
                                Console.WriteLine("Content type updation completed for the site - " + appExportLog.ResponseData);
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine("No site found with given name. Update Cannot be performed.");
                    }
                    Console.WriteLine("");
                    Console.WriteLine("Do you want to perform update for another site [Y/N]? :");
                    string option = Console.ReadLine();
                    // The loop repeats only on y or yes, in any case; any other answer ends the
                    // routine.
                    loop = false;
                    if(option.ToLower() == "y" || option.ToLower() == "yes")
                    {
                        loop = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Check if the underlying database context is set.
        /// </summary>
        private bool InitializeRepositories()
        {
            // All repositories and actions are created together from the same TenantDbContext and
            // MongoDatabase, so they work against one tenant. With a null context every field
            // stays null and false is returned.
            if (TenantDbContext != null)
            {
                itemAction = new ItemAction(TenantDbContext, MongoDatabase);
                metaItemAction = new MetaItemAction(TenantDbContext, MongoDatabase);
                itemRelationPropertyAction = new ItemRelationPropertyAction(TenantDbContext, MongoDatabase);
                metaItemPropertyAction = new MetaItemPropertyAction(TenantDbContext, MongoDatabase);
                itemServiceRelationAction = new ItemServiceRelationAction(TenantDbContext, MongoDatabase);
                _itemRepository = new ItemRepository(TenantDbContext);
                _metaItemRepository = new MetaItemRepository(TenantDbContext);
                _permissionMetaItemRepository = new PermissionMetaItemRepository(TenantDbContext);
                _appExportLogRepository = new AppExportLogRepository(TenantDbContext);
                _viewRepository = new ViewRepository(TenantDbContext);
                _wordRepository = new WordRepository(TenantDbContext);
                _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
                _itemServiceRelationRepository = new ItemServiceRelationRepository(TenantDbContext);
                _itemMetaitemRelationPropertyRepository = new ItemMetaitemRelationPropertyRepository(TenantDbContext);
                _exportLogFilesRepository = new ExportLogFilesRepository(TenantDbContext);
                _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
                _itemRelationPropertyRepository = new ItemRelationPropertyRepository(TenantDbContext);
                _itemRelationPropertyWordRepository = new ItemRelationPropertyWordRepository(TenantDbContext);
                

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads connection settings from an application item's properties, matched by lowercased
        /// name: username, servicepassword, domain, useapplicationkey and a cloud-environment flag.
        /// Credentials are returned only when a user name is present; the result is null otherwise,
        /// for an item without properties, or when an exception is logged. As a side effect, the
        /// same values are copied into exportDto for ExportManager.
        /// </summary>
        private AuthenticationInfo GetAuthenticationDetails(ItemDto applicationItem)
        {
            AuthenticationInfo authenticationInfo = null;
            try
            {
                var appProperties = applicationItem.ItemProperties.ToList();
                if (appProperties.Count > 0)
                {
                    string userName = string.Empty;
                    var userNameProp = appProperties.Where(p => p.Name.ToLower().Equals("username")).FirstOrDefault();
                    if (userNameProp != null)
                    {
                        userName = userNameProp.PropertyValueWord;
                    }
                    if (!string.IsNullOrEmpty(userName))
                    {
                        this.exportDto.UseName = userName;
                        string password = string.Empty;
                        var passwordProp = appProperties.Where(p => p.Name.ToLower().Equals("servicepassword")).FirstOrDefault();
                        // The stored password is decrypted with CryptorEngine; if decryption
                        // throws, the stored text is used as it is.
                        try
                        {
                            if (passwordProp != null)
                            {
                                password = CryptorEngine.Decrypt(passwordProp.PropertyValueWord, true);
                            }
                        }
                        catch (Exception)
                        {
                            password = passwordProp.PropertyValueWord;
                        }
                        this.exportDto.Password = password;
                        string domain = string.Empty;
                        var domainProp = appProperties.Where(p => p.Name.ToLower().Equals("domain")).FirstOrDefault();
                        if (domainProp != null)
                        {
                            domain = domainProp.PropertyValueWord;
                        }   
                        this.exportDto.Domain = domain;
                        bool useApplication = false;
                        var applicationPropertyValue = appProperties.Where(p => p.Name.ToLower().Equals("useapplicationkey")).FirstOrDefault();
                        if (applicationPropertyValue != null)
                        {
                            string val = applicationPropertyValue.PropertyValueWord;
                            // Application-key use is enabled by "ja", "yes" or "true" in any case;
                            // anything else, including a missing property, leaves it false.
                            useApplication = val.ToLower() == "ja" || val.ToLower() == "yes" || val.ToLower() == "true";                            
                        }
                        

                        authenticationInfo = new AuthenticationInfo { UserName = userName, Password = password, Domain = domain, UseApplication = useApplication };
                    }

                    // The cloud flag is read even when no user name was found. bool.TryParse
                    // accepts only true or false, ignoring case, so other text such as "yes"
                    // leaves IsOnlineEnvironment false.
                    var isCloudEnvironment = appProperties.Where(p => p.Name.ToLower().Equals("office365 cloud")).FirstOrDefault();
                    if (isCloudEnvironment != null)
                    {
                        bool isOnlineEnvPropValue = false;
                        bool.TryParse(isCloudEnvironment.PropertyValueWord, out isOnlineEnvPropValue);
                        this.exportDto.IsOnlineEnvironment = isOnlineEnvPropValue;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return authenticationInfo;
        }


        /// <summary>
        /// Write the application log
        /// </summary>
        private ApplicationExportLog WriteApplicationLog(int listItemId, int siteItemId, int serviceId,
                                                ApplicationExportLog applicationParentExpLog, string result, string result2,
                                                ExportStatus paramStatus, ItemDto applicationItem, string PropertyJson, int viewId, List<ApplicationExportLog> appExportLogs)
        {
            // Adds a new export log only when no earlier logs were passed in; otherwise it updates
            // the first earlier log in place and returns null. The new log links to the parent
            // site log through RelationId and stores a PropertyJSON entry with IsMetaitem true and
            // CategoryId set to the view id. That entry is exactly what Post checks when it later
            // decides an export is an update.
            ApplicationExportLog applicationLog = null;
            if (appExportLogs == null || appExportLogs.Count == 0)
            {
                try
                {

                    int? ext = null;

                    applicationLog = new ApplicationExportLog
                    {
                        ItemIdChild = listItemId,
                        ItemIdParent = siteItemId,
                        ItemIdService = serviceId,
                        MetaitemPropertyId = ext,
                        RelationId = applicationParentExpLog != null ? applicationParentExpLog.Id : ext,
                        MadeFromImport = 0,
                        ResponseData = result,
                        ResponseData2 = result2,
                        Status = GetEntityStatusJson(EntityStatus.Created),
                        PropertyJSON = GetJsonString<PropertyJsonDto>(new PropertyJsonDto { IsMetaitem = true, CategoryId = viewId }),
                        ApplicationId = applicationItem.Id
                    };

                    // The insert runs in its own transaction; a failure is logged, and the method
                    // still returns the unsaved log object.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _appExportLogRepository.Add(applicationLog);
                    }
                    );
                }
                catch (Exception ex)
                {
                    Logger.Error("Export failed : WriteApplicationLog ->", ex);
                }
            }
            else
            {
                // Only the first earlier log is updated, whichever view it was created for; its
                // ResponseData2 and PropertyJSON are replaced before the status is appended.
                appExportLogs[0].ResponseData2 = result2;
                appExportLogs[0].PropertyJSON = GetJsonString<PropertyJsonDto>(new PropertyJsonDto { IsMetaitem = true, CategoryId = viewId });
                WriteApplicationUpdateStatusLog(appExportLogs[0], ExportStatus.Updated);
            }
            return applicationLog;
        }

        /// <summary>
        /// Write the application update log
        /// </summary>
        private ApplicationExportLog WriteApplicationUpdateStatusLog(ApplicationExportLog applicationParentExpLog, ExportStatus paramStatus)
        {
            // The log is reloaded by Id, and only Status, ResponseData2 and PropertyJSON are
            // copied from the given object before saving, so other changes made to the passed
            // instance are not persisted. A missing row makes the Status access throw, which is
            // logged. The method returns the passed instance, not the reloaded one.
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
        /// Status is kept as a JSON array of StatusDto entries. This deserializes the existing
        /// history, appends the new code with the current time and serializes the whole list again,
        /// so earlier entries are never removed.
        /// </summary>
        private string AppendAndGetAppLogStatusJson(ExportStatus wordStatus, string existingStatus)
        {
            List<StatusDto> status = GetDtoObject<List<StatusDto>>(existingStatus);
            status.Add(PrepareStatusDto((int)wordStatus));

            return GetJsonString<List<StatusDto>>(status);
        }

        /// <summary>
        /// Date uses DateTime.Now.ToString(), so its text follows the current culture of the
        /// process.
        /// </summary>
        private static StatusDto PrepareStatusDto(int statusCode)
        {
            return new StatusDto { Status = statusCode, Date = DateTime.Now.ToString() };
        }

        
        /// <summary>
        /// append is false, so an existing file with the same name is truncated and rewritten.
        /// </summary>
        private StreamWriter OpenFile(string fileName)
        {
            return new StreamWriter(fileName, false);
        }

        /// <summary>
        /// Errors from Close, including a null writer, are swallowed so the finally block in Post
        /// cannot throw.
        /// </summary>
        private void CloseFile(StreamWriter file1)
        {
            try
            {
                file1.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logging never fails the caller: a null writer is skipped and write errors are swallowed.
        /// </summary>
        private void WriteToLogFile(StreamWriter file1, string content)
        {
            try
            {
                if (file1 != null)
                    file1.WriteLine(content);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a sortable stamp of year, month, day, underscore, hour, minute and second, with
        /// each part after the year padded to two digits. For example, month 3 gives 03, and a time
        /// of 9:05:07 in the morning gives 090507.
        /// </summary>
        private string GetDate(DateTime dateTime)
        {
            StringBuilder strDateTime = new StringBuilder(dateTime.Year.ToString());
            strDateTime.Append(dateTime.Month.ToString("00"));
            strDateTime.Append(dateTime.Day.ToString("00"));
            strDateTime.Append("_");
            strDateTime.Append(dateTime.Hour.ToString("00"));
            strDateTime.Append(dateTime.Minute.ToString("00"));
            strDateTime.Append(dateTime.Second.ToString("00"));
            return strDateTime.ToString();
        }

        /// <summary>
        /// Sets the cached percentage to the share of progress entries marked IsExported, using
        /// integer division: 3 of 7 gives 300 / 7 = 42. Nothing is written when the list is missing
        /// or empty, or when the percentage key no longer exists.
        /// </summary>
        private void CalculateAndSetPercentage(long statusId)
        {
            try
            {
                string statuskey = string.Format("WebServiceExportStartPointId_{0}", statusId);
                CacheManager cache = new CacheManager(new MemoryCacher());
                List<ExportStatusDto> responseItems = new List<ExportStatusDto>();
                if (cache.ContainsKey(statuskey))
                {
                    responseItems = cache.GetValue(statuskey) as List<ExportStatusDto>;
                }

                if (responseItems.Count > 0)
                {
                    // 100L keeps the multiplication in long arithmetic before dividing, so the
                    // result is truncated toward zero and reaches 100 only when every entry is
                    // exported.
                    long percentage = 100L * responseItems.Where(obj => obj.IsExported).Count() / responseItems.Count;
                    string key = string.Format("ExportPercentage_{0}", statusId);

                    if (cache.ContainsKey(key))
                    {
                        cache.Update(key, percentage);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : CalculateAndSetPercentage ->", ex);
            }
        }

        /// <summary>
        /// Updates every cached progress entry with the given item Id and item-service-relation Id.
        /// IsExported becomes true on both calls, so entries already Started count toward the
        /// percentage. The percentage is recomputed only on the final call, where exportStarted is
        /// false.
        /// </summary>
        private void SetExportStatusForItem(int siteItemId, int siteListRelationId, bool isValidExport, bool exportStarted, long statusId) {
            try
            {
                string statuskey = string.Format("WebServiceExportStartPointId_{0}", statusId);
                CacheManager cache = new CacheManager(new MemoryCacher());
                List<ExportStatusDto> responseItems = new List<ExportStatusDto>();
                if (cache.ContainsKey(statuskey))
                {
                    responseItems = cache.GetValue(statuskey) as List<ExportStatusDto>;

                    foreach (var item in responseItems.Where(obj => obj.Id == siteItemId && obj.ItemServiceRelationId == siteListRelationId).ToList())
                    {
                        // exportStarted wins over isValidExport: true gives Started, and otherwise
                        // isValidExport chooses Succeeded or Failed.
                        item.Status = exportStarted ? ExportProgressStatus.Started : (isValidExport) ? ExportProgressStatus.Succeeded : ExportProgressStatus.Failed;
                        item.IsExported = true;
                        item.ExportSuccessful = isValidExport;
                        // The whole list is written back under the same key after each matched
                        // entry, so readers of the key see the updated statuses.
                        cache.Update(statuskey, responseItems);
                    }
                }

                if (!exportStarted)
                {
                    CalculateAndSetPercentage(statusId);
                }
                
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : SetExportStatusForItem ->", ex);
            }
        }

        #endregion

        /// <summary>
        /// One logged content type compared with the site. GCContentTypeID is the ID recorded in
        /// the export log, SharePointContentTypeID is the ID found on the site (or "Not Present"),
        /// and ApplicationExportID is the log row to rewrite. ValidStatus is 1 for matching, 0 for
        /// differing and -1 for absent on the site.
        /// </summary>
        private class SharePointContentTypeInfo
        {
            public string GCContentTypeID { get; set; }
            public string ItemName { get; set; }
            public int ItemID { get; set;  }
            public int ApplicationExportID { get; set; }
            public string SharePointContentTypeID { get; set; }
            public int ValidStatus { get; set; }
        }
    }

}
