/*
 * Handles the SharePoint side of an export: it links exported document content types to their
 * document-set content types, points services at the content hub or a site collection, builds
 * export text for item and property values, and picks which create, update, delete or sync service
 * an item needs. ApplyContentTypeForDocumentSetContentType drains dicDocumentSetContentType. For
 * each entry it adjusts the service URL, resets allChilItemIDs, fills it through the recursive
 * GetChildContentTypesOfDocumentSet, and passes the list to ExportManager.CallContentTypeManager.
 * CreateServiceObject calls GetServiceToCallForItem, which calls GetServiceItem. Shared class
 * state (allChilItemIDs, the publish flags, exportDto, appExpLogs) is read and written across
 * these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Library.SharePoint;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using Item = TestSyncLibrary.Repository.Models.Item;


namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        /// <summary>
        /// Walks a document-set item's child tree depth first. For each child, it checks every
        /// service relation whose lowercased service name is in serviceNames and reads that child's
        /// export logs under docSetExportLog.ItemIdParent. From those logs it takes the first one
        /// whose ResponseData does not start with 0x0120D520 and appends that ResponseData to
        /// allChilItemIDs. The list builds up across calls, so the caller must reset it first. An
        /// exception is logged and swallowed, which can leave the list partly filled.
        /// </summary>
        void GetChildContentTypesOfDocumentSet(ItemDto DocumentSetItem, ApplicationExportLog docSetExportLog)
        {
            try
            {
                if (DocumentSetItem != null)
                {
                    foreach (var item in DocumentSetItem.ChildItems)
                    {
                        foreach (var item2 in _itemServiceRelationRepository.GetItemServiceRelationsByItemId(item.Id).Where(s => serviceNames.Contains(_itemRepository.GetById(s.ServiceId).Name.ToLower())))
                        {
                            var docExpLogs = _appExportLogRepository.GetChildExportLog(item.Id, item2.ServiceId, docSetExportLog.ItemIdParent).ToList();
                            if (docExpLogs != null && docExpLogs.Count > 0)
                            {
                                // This is the reverse of the filter in
                                // GetParentContentTypesOfDocument, which keeps only responses with
                                // this prefix. Only the first remaining log is used.
                                var docLogs = docExpLogs.Where(obj => !obj.ResponseData.StartsWith("0x0120D520")).ToList();
                                // The Contains check stops the same ID from being added twice when
                                // one document is reached through several services.
                                if (docLogs != null && docLogs.Count > 0 && !allChilItemIDs.Contains(docLogs[0].ResponseData))
                                {
                                    allChilItemIDs.Add(docLogs[0].ResponseData);
                                    WriteToLogFile(exportLogFile, "Document: " + item.Name + "  DocumentId: " + docLogs[0].ResponseData);
                                }
                            }
                        }
                        // Recursion runs after this child's own logs are handled, so grandchildren
                        // are collected too. The same docSetExportLog is passed down, which keeps
                        // every lookup scoped to the top-level parent.
                        GetChildContentTypesOfDocumentSet(item, docSetExportLog);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : GetParentContentTypesOfDocument ->", ex);
            }
        }

        /// <summary>
        /// Climbs from a document toward its ancestors to find the export log whose ResponseData
        /// starts with 0x0120D520. The search stops at the first parent that has any matching
        /// service relation. It returns the first matching log at that level, or null if there is
        /// none. Only a parent with no matching relation makes it recurse to the grandparent.
        /// Returns null for a null item, a ParentId of 0 or less, or any logged exception.
        /// </summary>
        ApplicationExportLog GetParentContentTypesOfDocument(Item DocumentItem, ApplicationExportLog docExportLog)
        {
            bool relationxist = false;
            ApplicationExportLog documentSetContentTypeLog = null;
            try
            {
                if (DocumentItem != null)
                {
                    // A null ParentId makes .Value throw InvalidOperationException; the catch
                    // below logs it and the method returns null.
                    int ParentID = DocumentItem.ParentId.Value;
                    if (ParentID > 0)
                    {
                        foreach (var item in _itemServiceRelationRepository.GetItemServiceRelationsByItemId(ParentID).Where(s => serviceNames.Contains(_itemRepository.GetById(s.ServiceId).Name.ToLower())))
                        {
                            // The flag is set even when no log matches. Example: the parent has a
                            // matching relation but none of its logs carry the prefix, so the
                            // method returns null and does not climb further.
                            relationxist = true;
                            var expLog = _appExportLogRepository.GetChildExportLog(ParentID, item.ServiceId, docExportLog.ItemIdParent).ToList();
                            if (expLog != null && expLog.Count > 0)
                            {
                                var log = expLog.Where(obj => obj.ResponseData.StartsWith("0x0120D520")).ToList();
                                if (log != null && log.Count > 0)
                                {
                                    documentSetContentTypeLog = log[0];
                                    // Stops at the first service that yields a matching log, even
                                    // if later services have one too.
                                    break;
                                }
                            }
                        }
                        if (!relationxist)
                        {
                            Item itemParent = _itemRepository.GetById(ParentID);
                            documentSetContentTypeLog = GetParentContentTypesOfDocument(itemParent, docExportLog);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : GetParentContentTypesOfDocument ->", ex);
            }
            return documentSetContentTypeLog;
        }

        void setContentHubURLasServiceURL(ServiceInfo serviceObject)
        {
            if (contentHubUrl.ToLower().Contains("/sites/"))
            {
                serviceObject.BaseURL = contentHubUrl.Substring(0, contentHubUrl.IndexOf("sites"));
                serviceObject.DynamicPart = contentHubUrl.Substring(contentHubUrl.IndexOf("sites"), contentHubUrl.Length - contentHubUrl.IndexOf("sites"));
            }
            else
            {
                serviceObject.BaseURL = contentHubUrl;
                serviceObject.DynamicPart = "";
            }
            isItemPublishedToHub = true;
            exportDto.IsItemPublishedToHub = isItemPublishedToHub;
        }
        /// <summary>
        /// Starts from BaseURL + DynamicPart and looks for the "Site Management" item under the
        /// "WebMethodGroup" meta item. Site-management export logs for the service's parent decide
        /// whether the service is moved to ProjectsPath. If so, ProjectenSiteCollectionUrl is
        /// returned instead of the original URL.
        /// </summary>
        string setSiteCollectionURLasServiceURL(ServiceInfo serviceObject, bool calculateSiteCollection = false)
        {
            string output = serviceObject.BaseURL + serviceObject.DynamicPart;

            var webMethodGroup = _metaItemRepository.GetMetaItemByName("WebMethodGroup").FirstOrDefault();
            if (webMethodGroup != null)
            {
                var siteMgmtItem = _itemRepository.GetItemByNameAndMetaItemId("Site Management", webMethodGroup.Id).FirstOrDefault();
                if (siteMgmtItem != null)
                {
                    List<ApplicationExportLog> siteMgmtExportLogs = new List<ApplicationExportLog>();
                    // LastOrDefault takes the last matching record in appExpLogs order.
                    var siteItemExportedRecord = appExpLogs.LastOrDefault(obj => obj.ItemIdChild == serviceObject.parentItemId && obj.ItemIdService == siteMgmtItem.Id);
                    // When calculateSiteCollection is false or no record is found, the else branch
                    // loads the logs from the repository. If a record exists but its related
                    // record does not, the list stays empty and no rewrite happens.
                    if (siteItemExportedRecord != null && siteItemExportedRecord.Id > 0 && calculateSiteCollection)
                    {
                        // The record linked by RelationId holds the site collection URL in its
                        // ResponseData, and that URL becomes the output.
                        var siteScriptOperationExportedRecord = appExpLogs.LastOrDefault(obj => obj.Id == siteItemExportedRecord.RelationId);
                        if (siteScriptOperationExportedRecord != null)
                        {
                            output = siteScriptOperationExportedRecord.ResponseData;
                            // Only the site-management record is added, so the ProjectsPath test
                            // below checks its ResponseData, not the related record's.
                            siteMgmtExportLogs.Add(siteItemExportedRecord);
                        }
                    }
                    else
                    {
                        siteMgmtExportLogs = _appExportLogRepository.GetExportLogByServiceIdAndParentId(serviceObject.parentItemId, siteMgmtItem.Id).ToList();
                    }
                    if (output.ToLower().Contains("/sites/") && siteMgmtExportLogs != null && siteMgmtExportLogs.Count > 0 && siteMgmtExportLogs.Any(obj => obj.ResponseData.Contains(exportDto.ProjectsPath)))
                    {
                        serviceObject.BaseURL = output.Substring(0, output.IndexOf("sites"));
                        serviceObject.DynamicPart = exportDto.ProjectsPath;
                        output = exportDto.ProjectenSiteCollectionUrl;
                    }
                }
            }
            // Both flags are set on every call that gets this far, even when the URL was not
            // rewritten.
            exportDto.IsItemPublishedToSiteCollection = isItemPublishedToSiteCollection = true;
            return output;
        }

        /// <summary>
        /// Processes each queued pair of document-set export log and service. ResponseData2 is
        /// compared without regard to case, choosing hub, site-collection or the plain service URL.
        /// The dictionary is emptied only after a full loop, so an exception leaves the queue in
        /// place.
        /// </summary>
        void ApplyContentTypeForDocumentSetContentType()
        {
            try
            {
                if (dicDocumentSetContentType.Count > 0)
                {
                    foreach (var item in dicDocumentSetContentType)
                    {
                        var applicationExportLog = item.Key;
                        ServiceInfo serviceObject = item.Value;

                        string baseURL = serviceObject.BaseURL + serviceObject.DynamicPart;
                        // This local hides the class field of the same name. Only the local goes
                        // to CallContentTypeManager, and only in the site-collection branch is it
                        // true.
                        var isItemPublishedToSiteCollection = false;
                        if (String.Compare(applicationExportLog.ResponseData2, "publishedToHub", true) == 0)
                        {
                            setContentHubURLasServiceURL(serviceObject);
                            // After the split in setContentHubURLasServiceURL, BaseURL +
                            // DynamicPart joins back into contentHubUrl, so both URLs point at the
                            // hub.
                            baseURL = contentHubUrl;
                        }
                        else if (String.Compare(applicationExportLog.ResponseData2, "publishedToSiteCollection", true) == 0)
                        {
                            // The return value is ignored; only the changes made to serviceObject
                            // are used on the next line.
                            setSiteCollectionURLasServiceURL(serviceObject, true);
                            baseURL = serviceObject.BaseURL + serviceObject.DynamicPart;
                            isItemPublishedToSiteCollection = true;
                        }

                        // Reset for each entry so the call below gets only this document set's
                        // children.
                        allChilItemIDs = new List<string>();

                        if (serviceObject.MethodName != null && applicationExportLog != null)
                        {
                            var exportManager = new ExportManager(serviceObject.BaseURL + serviceObject.DynamicPart, SpCredentials, exportDto);
                            WriteToLogFile(exportLogFile, serviceObject.BaseURL + serviceObject.DynamicPart);
                            WriteToLogFile(exportLogFile, "Apply document content type to documentset content type");
                            // IncludeChildItems must be true because
                            // GetChildContentTypesOfDocumentSet walks ChildItems recursively.
                            var item2 = itemAction.Get(new ItemRequestById { Id = (int)applicationExportLog.ItemIdChild, IncludeChildItems = true }).Item;
                            WriteToLogFile(exportLogFile, "Zaaktype: " + item2.Name + "  ZaaktypeId: " + applicationExportLog.ResponseData);
                            GetChildContentTypesOfDocumentSet(item2, applicationExportLog);
                            // If no child IDs were found, ExportManager is built but never called
                            // for this entry.
                            if (allChilItemIDs.Count > 0)
                            {
                                exportManager.CallContentTypeManager(applicationExportLog.ResponseData, baseURL, allChilItemIDs, isItemPublishedToSiteCollection, lstDocumentSetContentTypeToDelete);
                            }
                        }
                    }
                    // A new empty dictionary replaces the drained one, so the next call does not
                    // repeat these entries.
                    dicDocumentSetContentType = new Dictionary<ApplicationExportLog, ServiceInfo>();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : ApplyContentTypeForDocumentSteContentType ->", ex);
            }
        }

        /// <summary>
        /// Reads the item again from the repository by Id and returns its ValidatedName, or an
        /// empty string when the item or name is missing.
        /// </summary>
        string GetValidatedItemName(ItemDto item, bool fetchExportId = false)
        {
            string returnValue = string.Empty;
            TestSyncLibrary.Repository.Models.Item itemDetail = _itemRepository.GetById(item.Id);
            if (itemDetail != null && !string.IsNullOrEmpty(itemDetail.ValidatedName))
            {
                returnValue = itemDetail.ValidatedName;
            }
            return returnValue;
        }
        /// <summary>
        /// Builds the export text for a property value from itemProperty, or from
        /// itemRelationProperty when itemProperty is null. ValueType is parsed by name into
        /// MetaItemPropertyValueType, and an unknown name makes Enum.Parse throw to the caller.
        /// Returns an empty string when both inputs are null or nothing qualifies.
        /// </summary>
        string GetValidatedItemPropertyName(ItemPropertyDto itemProperty, bool fetchExportId = false, ItemRelationPropertyDto itemRelationProperty = null)
        {
            var returnValue = string.Empty;
            int count = 0;
            if (itemProperty != null || itemRelationProperty != null)
            {
                string itemPropertyValueType = itemProperty != null ? itemProperty.MetaItemProperty.ValueType : itemRelationProperty.ItemMetaItemProperty.ValueType;
                int? itemPropertyValueMetaItemId = itemProperty != null ? itemProperty.MetaItemProperty.ValueMetaItemId : itemRelationProperty.ItemMetaItemProperty.ValueMetaItemId;
                int valueType = (int)Enum.Parse(typeof(MetaItemPropertyValueType), itemPropertyValueType);

                // Many joins the validated names of the value items with commas, in list order.
                // Ids of 0 or less and items with no validated name are skipped. Example: ids 5
                // and 7 named "A" and "B" give "A,B".
                if (valueType == (int)MetaItemPropertyValueType.Many && itemPropertyValueMetaItemId != null)
                {
                    List<ObjectItemDto> propertyValueItems = itemProperty != null ? itemProperty.PropertyValueItems.ToList() : itemRelationProperty.PropertyValueItems.ToList();
                    // A relation property with no values falls back to the default items.
                    if (itemProperty == null && propertyValueItems.Count == 0)
                    {
                        propertyValueItems = itemRelationProperty.ItemMetaItemProperty.DefaultObjectItems.ToList();
                    }
                    if (propertyValueItems != null && propertyValueItems.Count > 0)
                    {
                        try
                        {
                            // One batch fetch serves all value items, so the loop below matches by
                            // Id in memory.
                            var selectedPropItems = _itemRepository.GetAllItemsByIds(propertyValueItems.Select(obj => obj.Id).ToList());
                            foreach (var selItem in propertyValueItems)
                            {
                                if (selItem.Id > 0)
                                {
                                    int tableItemId = Convert.ToInt32(selItem.Id);
                                    var fi = selectedPropItems.FirstOrDefault(obj => obj.Id == tableItemId);
                                    if (fi != null && !string.IsNullOrEmpty(fi.ValidatedName))
                                    {
                                        string value = fi.ValidatedName;
                                        // count rises only when a name is appended, so commas fall
                                        // only between appended names and never lead.
                                        if (count++ != 0)
                                        {
                                            value = "," + value;
                                        }
                                        returnValue += value;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure throws away the names gathered so far instead of
                            // returning a partial list.
                            returnValue = string.Empty;
                            Logger.Error("Export failed : GetValidatedItemPropertyName ->", ex);
                        }
                    }
                }
                else if (valueType == (int)MetaItemPropertyValueType.Exclusive && itemPropertyValueMetaItemId != null)
                {
                    // Exclusive uses only the first value item. A relation property without values
                    // falls back to its first default item.
                    ObjectItemDto propertyValueItems = itemProperty != null ? itemProperty.PropertyValueItems.FirstOrDefault() : itemRelationProperty.PropertyValueItems.FirstOrDefault();
                    if (itemProperty == null && propertyValueItems == null)
                    {
                        propertyValueItems = itemRelationProperty.ItemMetaItemProperty.DefaultObjectItems.FirstOrDefault();
                    }
                    if (propertyValueItems != null && propertyValueItems.Id > 0)
                    {
                        int itemid = Convert.ToInt32(propertyValueItems.Id);
                        var selItem = _itemRepository.GetById(itemid);
                        if (selItem != null)
                        {
                            // The value is dropped if any entry in the item's status list is
                            // Deleted, not only the latest one.
                            var state = (this.GetDtoListObject<StatusDto>(selItem.Status)).Any(obj => obj.Status == (int)EntityStatus.Deleted);
                            if (!state && !string.IsNullOrEmpty(selItem.ValidatedName))
                            {
                                returnValue = selItem.ValidatedName;
                            }
                        }
                    }
                }
                else if (valueType == (int)MetaItemPropertyValueType.Number || valueType == (int)MetaItemPropertyValueType.Yesno || valueType == (int)MetaItemPropertyValueType.Data)
                {
                    // Number, Yesno and Data values are passed through as their stored text.
                    string itempropvalue = itemProperty != null ? itemProperty.PropertyValueWord : itemRelationProperty.PropertyValueWord;
                    if (!string.IsNullOrEmpty(itempropvalue))
                    {
                        returnValue = itempropvalue.ToString();
                    }
                }
                else if (itemProperty != null)
                {
                    // Every other type on an item property reads the word stored for
                    // PropertyValue. It is used only if any of its statuses is Validated.
                    // fetchExportId picks the word's ExportId over its text.
                    TestSyncLibrary.Repository.Models.ItemPropertyWord wordItem = _itemPropertyWordRepository.GetByItemPropertyId_WithWord(itemProperty.Id, (int)WordPurpose.PropertyValue).FirstOrDefault();
                    if (wordItem != null)
                    {
                        var latestStatus = this.GetDtoListObject<StatusDto>(wordItem.Status).Any(w => w.Status.Equals((int)WordStatus.Validated));
                        if (latestStatus)
                        {
                            returnValue = fetchExportId ? wordItem.Word.ExportId.ToString() : wordItem.Word.Value;
                        }
                    }
                }
                else if (itemRelationProperty != null && valueType == (int)MetaItemPropertyValueType.OneLine)
                {
                    returnValue = itemRelationProperty.PropertyValueWord;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Wraps the service chosen by GetServiceToCallForItem in a ServiceInfo, or returns null
        /// when none is found. IsDynamic is true when CreateDynamicURL parses true, or when the
        /// start service is "webmethodgroup" and IsRecursive is "true". Only a dynamic service gets
        /// DynamicPart, with a slash added: "folder" becomes "folder/". MethodName is the text
        /// after the last "/": "api/lists/Create" gives "Create", and a name with no slash is kept
        /// whole.
        /// </summary>
        private ServiceInfo CreateServiceObject(ItemDto item, ItemDto startService, TestSyncLibrary.Repository.Models.Item applicationItem, ItemDto parentItem, out ApplicationExportLog oldExportLog, ApplicationExportLog prevExportLog, string dynamicPart, bool isInValidRelation)
        {
            ServiceInfo serviceObject = null;
            ItemDto serviceToCall = GetServiceToCallForItem(item, startService, applicationItem, parentItem, out oldExportLog, prevExportLog, isInValidRelation);
            if (serviceToCall != null)
            {
                serviceObject = new ServiceInfo
                {
                    ServiceItem = serviceToCall,
                    BaseURL = baseURL
                };
                serviceObject.itemId = item.Id;
                if (parentItem != null)
                {
                    serviceObject.parentItemId = parentItem.Id;
                }
                if (serviceToCall.ItemProperties != null)
                {
                    string isDynamicValue = GetItemPropertyValue(serviceToCall, "CreateDynamicURL");
                    serviceObject.IsDynamic = (!string.IsNullOrEmpty(isDynamicValue) && Convert.ToBoolean(isDynamicValue)) || (startService.SignificantName.ToLower().Equals("webmethodgroup")
                            && GetItemPropertyValue(serviceToCall, "IsRecursive").ToLower().Equals("true"));
                    serviceObject.DynamicPart = string.Empty;
                    if (serviceObject.IsDynamic)
                    {
                        serviceObject.DynamicPart = string.IsNullOrEmpty(dynamicPart) ? string.Empty : dynamicPart + "/";
                    }
                    serviceObject.IsSharePointExport = true;
                    serviceObject.ServiceURL = GetItemPropertyValue(serviceToCall, "SiteURL");
                    serviceObject.MethodFullName = GetItemPropertyValue(serviceToCall, "MethodName");
                    serviceObject.MethodName = serviceObject.MethodFullName.Substring(serviceObject.MethodFullName.LastIndexOf("/", StringComparison.Ordinal) + 1);
                }
                // oldExportData carries the earlier export response so an update or delete can
                // target what was exported.
                if (oldExportLog != null)
                {
                    serviceObject.oldExportData = oldExportLog.ResponseData;
                }
            }
            return serviceObject;
        }

        /// <summary>
        /// Overload for a meta item property. Unlike the item overload, it does not check
        /// ItemProperties. It leaves IsSharePointExport, itemId, parentItemId and oldExportData
        /// unset.
        /// </summary>
        private ServiceInfo CreateServiceObject(ItemDto item, MetaItemPropertyDto metaItemProperty, ItemDto startService, TestSyncLibrary.Repository.Models.Item applicationItem, ItemDto parentItem, out ApplicationExportLog oldExportLog, ApplicationExportLog prevExportLog, string dynamicPart)
        {
            ServiceInfo serviceObject = null;
            ItemDto serviceToCall = GetServiceToCallForItem(item, metaItemProperty, startService, applicationItem, parentItem, out oldExportLog, prevExportLog);
            if (serviceToCall != null)
            {
                serviceObject = new ServiceInfo
                {
                    ServiceItem = serviceToCall,
                    BaseURL = baseURL
                };
                string isDynamicValue = GetItemPropertyValue(serviceToCall, "CreateDynamicURL");
                serviceObject.IsDynamic = (!string.IsNullOrEmpty(isDynamicValue) && Convert.ToBoolean(isDynamicValue)) || (startService.SignificantName.ToLower().Equals("webmethodgroup")
                        && GetItemPropertyValue(serviceToCall, "IsRecursive").ToLower().Equals("true"));
                serviceObject.DynamicPart = string.Empty;
                if (serviceObject.IsDynamic)
                {
                    serviceObject.DynamicPart = string.IsNullOrEmpty(dynamicPart) ? string.Empty : dynamicPart + "/";
                }
                serviceObject.ServiceURL = GetItemPropertyValue(serviceToCall, "SiteURL");
                serviceObject.MethodFullName = GetItemPropertyValue(serviceToCall, "MethodName");
                serviceObject.MethodName = serviceObject.MethodFullName.Substring(serviceObject.MethodFullName.LastIndexOf("/", StringComparison.Ordinal) + 1);
            }
            return serviceObject;
        }

        /// <summary>
        /// Picks the method type for an item. When CheckExportLog is "true" and the latest status
        /// by Date is not Deleted, a group with one child uses that child directly; otherwise the
        /// choice between create and update rests on whether an export log exists. Without that
        /// setting, an exported item gets delete (latest status Deleted, or isInValidRelation) or
        /// else update. An unexported, non-deleted item gets create, and anything left unresolved
        /// falls back to sync. A null item always gets sync.
        /// </summary>
        private ItemDto GetServiceToCallForItem(ItemDto item, ItemDto methodGroupItem, TestSyncLibrary.Repository.Models.Item applicationItem, ItemDto parentItem, out ApplicationExportLog appExpLog, ApplicationExportLog prevExportLog, bool isInValidRelation)
        {
            ItemDto serviceToCall = null;
            appExpLog = null;
            if (item != null)
            {
                var statusOfItem = item.Status.OrderBy(obj => obj.Date).LastOrDefault();
                var checkExportLogValue = GetItemPropertyValue(methodGroupItem, "CheckExportLog");
                if (checkExportLogValue != null && checkExportLogValue.ToLower().Equals("true") && statusOfItem != null && statusOfItem.Status != ((int)EntityStatus.Deleted))
                {
                    if (methodGroupItem.ChildItems.Count == 1)
                    {
                        // The export log is not looked up here, so appExpLog stays null for the
                        // caller.
                        serviceToCall = methodGroupItem.ChildItems.FirstOrDefault();
                    }
                    else
                    {
                        appExpLog = IsItemExportedToApplication(item, applicationItem, parentItem != null ? parentItem.Id : 0, prevExportLog, false, null, methodGroupItem.Id);
                        serviceToCall = GetServiceItem(methodGroupItem, appExpLog == null ? "create" : "update");
                    }
                }
                else
                {
                    appExpLog = IsItemExportedToApplication(item, applicationItem, parentItem != null ? parentItem.Id : 0, prevExportLog, false, null, methodGroupItem.Id);
                    if (appExpLog != null)
                    {
                        serviceToCall = GetServiceItem(methodGroupItem, (statusOfItem != null && statusOfItem.Status == ((int)EntityStatus.Deleted)) || isInValidRelation ? "delete" : "update");
                    }
                    else if (statusOfItem != null && statusOfItem.Status != ((int)EntityStatus.Deleted))
                    {
                        serviceToCall = GetServiceItem(methodGroupItem, "create");
                    }
                    if (serviceToCall == null)
                    {
                        serviceToCall = GetServiceItem(methodGroupItem, "sync");
                    }
                }
            }
            else
            {
                serviceToCall = GetServiceItem(methodGroupItem, "sync");
            }
            return serviceToCall;
        }

        /// <summary>
        /// Meta-property variant. An existing export log chooses between delete and update. Its
        /// status is taken as the highest Status value, not the latest by date. Without a log,
        /// create is chosen only if the property's latest status by Date is not Deleted. There is
        /// no sync fallback, and a null metaItemProperty returns null. parentItem must not be null,
        /// because its Id is read.
        /// </summary>
        private ItemDto GetServiceToCallForItem(ItemDto item, MetaItemPropertyDto metaItemProperty, ItemDto methodGroupItem, TestSyncLibrary.Repository.Models.Item applicationItem, ItemDto parentItem, out ApplicationExportLog appExpLog, ApplicationExportLog parentExportLog)
        {
            ItemDto serviceToCall = null;
            appExpLog = null;
            if (metaItemProperty != null)
            {
                appExpLog = IsItemExportedToApplication(item, applicationItem, parentItem.Id, parentExportLog, true, metaItemProperty, methodGroupItem.Id);
                if (appExpLog != null)
                {
                    StatusDto appExportStatus = this.GetDtoListObject<StatusDto>(appExpLog.Status).OrderBy(obj => obj.Status).LastOrDefault();
                    serviceToCall = GetServiceItem(methodGroupItem, (appExportStatus != null && appExportStatus.Status == ((int)EntityStatus.Deleted) ? "delete" : "update"));
                }
                else
                {
                    StatusDto itemstatus = metaItemProperty.Status.OrderBy(obj => obj.Date).LastOrDefault();
                    if (itemstatus != null && itemstatus.Status != ((int)EntityStatus.Deleted))
                    {
                        serviceToCall = GetServiceItem(methodGroupItem, "create");
                    }
                }
            }
            return serviceToCall;
        }

        /// <summary>
        /// Returns the first child whose "Type" property equals methodType, ignoring case, or null
        /// if none does.
        /// </summary>
        private ItemDto GetServiceItem(ItemDto methodGroupItem, string methodType)
        {
            ItemDto serviceToCall = null;
            foreach (var childItem in methodGroupItem.ChildItems)
            {
                string type = GetItemPropertyValue(childItem, "Type").ToLower();
                if (!string.IsNullOrEmpty(type) && type.Equals(methodType.ToLower()))
                {
                    serviceToCall = childItem;
                    if (serviceToCall != null)
                    {
                        break;
                    }
                }
            }
            return serviceToCall;
        }
    }
}
