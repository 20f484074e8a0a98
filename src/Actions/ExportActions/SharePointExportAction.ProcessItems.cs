/*
 * Exports a list of items through one configured service and then walks the service tree beneath
 * each item that succeeded. ProcessItemsToExport finds each item's service relation and builds a
 * service object. It runs or synthesizes the call, turns the raw response into a response list,
 * and records the outcome in application export logs, the status history and an ExportLog row. It
 * then calls itself for child services, clone metaitems and recursive services, passing down the
 * item as parent, the new export log and the URL path built so far. Class-level fields carry state
 * across items and recursion levels: baseURL, exportCompletedSucessfully, bExportNotRequired,
 * isItemPublishedToHub, the content type cache and the document set dictionaries.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;
using PnP.Framework.Modernization.Transform;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint.Client.DocumentManagement;
using PnP.Framework;
using PnP.Core.Model.SharePoint;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using IFormatProvider = System.IFormatProvider;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        #region "function"

        /// <summary>
        /// Each item gets the same sequence: look up its ItemServiceRelation, open its status with
        /// the 'true' call to SetExportStatusForItem, run or skip the service, close the status
        /// with the 'false' call, then recurse into child services. dynamicPart is the URL path
        /// inherited from the parent level. recusriveExportLog is the log handed to nested runs of
        /// the same recursive service. statusId is passed unchanged to every status write at every
        /// depth.
        /// </summary>
        private void ProcessItemsToExport(List<ItemDto> itemsToExport, ItemDto parentItem, ItemDto startService, Item applicationItem, MetaItem mappedMetaItem,
            ItemMetaitemRelation relatedObject, ApplicationExportLog applicationExpLog, ApplicationExportLog siteItemExport, ItemServiceRelation parentItemServiceRelation,
            string dynamicPart, int totalPercentage, int totalLastPercentage, bool toBeCalculated, ApplicationExportLog recusriveExportLog, long statusId)
        {
            // This outer catch only writes to Logger and not to the export log file, so a failure
            // while reading the start service's properties ends this whole level quietly. Per-item
            // failures are caught further down.
            try
            {
                // This holds the relation of the item currently being processed. Each loop pass
                // assigns it, and recursive calls receive it as the parent relation.
                ItemServiceRelation currentItemServServiceRelation = null;
                // This is the URL path for the children of the current item. It is filled from a
                // site URL returned or stored for ManageSite and ManageSiteCollection, and it
                // falls back to the incoming dynamicPart before recursion when still empty.
                string newDynamicPart = string.Empty;
                // The start service's unique name picks the branch throughout the method: base URL
                // service, content type column, site, site collection, page, or content type for a
                // library.
                string startServiceUniqueName = GetItemPropertyValue(startService, ConstUniqueKey);
                // When true, the same start service is run again on each item's children after its
                // own child services. See the block near the end of the loop.
                bool isRecursiveService = GetItemPropertyValue(startService, "IsRecursive").ToLower().Equals("true");

                // An empty list does nothing. No status is written and no recursion happens.
                if (itemsToExport.Any())
                {
                    foreach (ItemDto item in itemsToExport)
                    {
                        // exportCompleted starts as true. Only some branches lower it, so a path
                        // that sets nothing, such as an empty response after a successful metadata
                        // call, closes the status as completed.
                        bool exportCompleted = true;
                        string metitemType = string.Empty;
                        StatusDto statusItemServiceRelation = null;
                        // responseList holds the parsed output of the service call. Entry 0 is the
                        // main value, such as a site URL or content type id. When exactly two
                        // entries exist, entry 1 becomes ResponseData2.
                        List<string> responseList = new List<string>();
                        // ExcludeFromExport on the service means the call is skipped entirely and
                        // a site URL is built locally instead.
                        bool isExportOnlyMetadata = GetItemPropertyValue(startService, "ExcludeFromExport").ToLower().Equals("true");

                        // For the service named in serviceForbaseURL, the item's validated name
                        // becomes the class-level baseURL. All later URL building and slicing at
                        // this and deeper levels rely on it.
                        if (startServiceUniqueName.Equals(serviceForbaseURL))
                        {
                            baseURL = GetValidatedItemName(item, false);
                        }
                        // The relation is matched on the service id, the parent relation id (null
                        // at top level) and the item id. Only the first match is used.
                        currentItemServServiceRelation = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(startService.Id, parentItemServiceRelation == null ? null : parentItemServiceRelation.Id, item.Id).FirstOrDefault();

                        // Without a relation there is nowhere to record status, so the item is
                        // logged as failed and skipped. Its children are never visited.
                        if (currentItemServServiceRelation == null)
                        {
                            Logger.Error($"Export failed for Item '{item.Name}' -> Function GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId");
                            WriteToLogFile(exportLogFile, $"Export failed for Item '{item.Name}' -> Function GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId");
                            continue;
                        }

                        // This records the relation in a class-level field. Recursive calls
                        // overwrite it, so after a nested call returns it holds the last nested
                        // item's relation id, not this item's.
                        currentItemServiceRelation = currentItemServServiceRelation.Id;
                        // The status history is ordered by the numeric status value, not by time,
                        // and the highest value is taken. The item counts as already exported only
                        // when that highest value equals ExportStatus.Updated.
                        var status = this.GetDtoListObject<StatusDto>(currentItemServServiceRelation.Status).OrderBy(obj => obj.Status).LastOrDefault();

                        bool isItemAlreadyExported = status != null && status.Status == (int)ExportStatus.Updated;

                        // Content type columns bypass the service object and response handling.
                        // The status is opened and then closed as completed whether or not a
                        // column was created, and the loop moves on with no recursion.
                        if (startServiceUniqueName.Equals("ManageContentTypeColumn"))
                        {
                            SetExportStatusForItem(currentItemServServiceRelation, item, exportCompleted, true, statusId, "");
                            if (bExportColumnForSPFA)
                            {
                                // startService.ParentId.Value assumes the service item has a
                                // parent. A service without one throws here, and the outer catch
                                // ends this level.
                                CreateSiteColumn(item, mappedMetaItem, relatedObject, applicationExpLog, startServiceUniqueName, startService, applicationItem, parentItem, dynamicPart, startService.ParentId.Value);
                            }
                            else
                            {
                                // This sets the class-level flag that, further down, keeps content
                                // types out of dicDocumentSetContentType for the rest of the run.
                                bExportNotRequired = true;
                            }

                            SetExportStatusForItem(currentItemServServiceRelation, item, exportCompleted, false, statusId, "");
                            continue;
                        }

                        ApplicationExportLog exportLog;
                        // CreateServiceObject also returns, through exportLog, any existing
                        // application export log for this item. isItemAlreadyExported is passed in
                        // so it can tell a first export from a repeat.
                        ServiceInfo serviceObject = CreateServiceObject(item, startService, applicationItem, parentItem, out exportLog, applicationExpLog, dynamicPart, isItemAlreadyExported);

                        if (exportLog != null)
                        {
                            if (exportLog.ResponseData2 != null)
                            {
                                // When the existing log carries a ResponseData2 value, it becomes
                                // the class-level hub publishing result.
                                publishedToHubResult = exportLog.ResponseData2;
                            }

                            // As with the relation status, this takes the highest numeric status
                            // from the existing log's history. The delete branch below tests it.
                            statusItemServiceRelation = this.GetDtoListObject<StatusDto>(exportLog.Status).OrderBy(obj => obj.Status).LastOrDefault();
                        }

                        // This opens the item's status before the work. Each branch that follows
                        // is expected to close it with the false variant.
                        SetExportStatusForItem(currentItemServServiceRelation, item, exportCompleted, true, statusId, "");

                        // An item already exported as Updated whose relation is flagged
                        // IsExportDeleted only gets metitemType "Delete" here. No service call is
                        // made, and that value also stops child recursion further down.
                        if (statusItemServiceRelation != null && statusItemServiceRelation.Status == (int)ExportStatus.Updated && currentItemServServiceRelation.IsExportDeleted)
                        {
                            metitemType = "Delete";
                        }
                        else if(serviceObject == null &&  startServiceUniqueName.Equals(serviceForbaseURL))
                        {
                            exportCompleted = true;
                            ApplicationExportLog appExpAlreadyExist = IsItemExportedToApplication(item, applicationItem, parentItem != null ? parentItem.Id :0, applicationExpLog, false, null, startService.Id);
                            exportLog = appExpAlreadyExist != null ? appExpAlreadyExist: WriteApplicationLog(item, applicationItem, parentItem, applicationExpLog, baseURL, string.Empty, ExportStatus.Created, startService, null, string.Empty);
                            SetExportStatusForItem(currentItemServServiceRelation, item, exportCompleted, false, statusId, "");
                            // This sets the class-level success flag that the service branch below
                            // reads after ProcessServiceParameter.
                            exportCompletedSucessfully = true;
                        }
                        else if (serviceObject != null)
                        {
                            // The relation between the service and the item is stored in one
                            // direction or the other, so the opposite direction is tried when the
                            // first lookup finds none.
                            ItemRelationDto itemRelation = itemRelationAction.Get(new Actions.ItemRelationActions.ItemRelationPostRequest { FromItemId = startService.Id, ToItemId = item.Id }).ItemRelations.FirstOrDefault();
                            if (itemRelation == null)
                            {
                                itemRelation = itemRelationAction.Get(new Actions.ItemRelationActions.ItemRelationPostRequest { ToItemId = startService.Id, FromItemId = item.Id }).ItemRelations.FirstOrDefault();

                            }
                            // The service's Type property, lower-cased, for example "create",
                            // "update" or "delete", picks the URL handling and the response
                            // checks. The exact-case switch further down reads the raw property
                            // again.
                            string type = this.GetItemPropertyValue(serviceObject.ServiceItem, "Type").ToLower();
                            if (!string.IsNullOrEmpty(type))
                            {
                                if (startServiceUniqueName.ToLower().Equals(ConstManageSite) || startServiceUniqueName.ToLower().Equals(ConstManageSiteCollection))
                                {
                                    // For update and delete of a site or site collection, the
                                    // existing log's ResponseData is the site URL stored when it
                                    // was created. It is used to realign baseURL and to rebuild
                                    // the dynamic part the service call will use.
                                    if (type.Equals("delete") || type.Equals("update"))
                                    {
                                        string newURL = exportLog.ResponseData;
                                        // A missing stored URL marks the export as not completed:
                                        // the item is closed as a failure and no call is made.
                                        exportCompleted = !string.IsNullOrEmpty(newURL);
                                        if (!exportCompleted)
                                        {
                                            SetExportStatusForItem(currentItemServServiceRelation, item, exportCompleted, false, statusId, "");
                                            continue;
                                        }
                                        try
                                        {
                                            // String newURL get the new URL for public URL 
                                            if (exportCompleted && !newURL.Contains(baseURL))
                                            {

                                                string[] tempArray = newURL.Split('/');
                                                if (tempArray.Count() > 3)
                                                {
                                                    serviceObject.BaseURL = baseURL = newURL.Substring(0, newURL.IndexOf(tempArray[tempArray.Count() - 2]));
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Error("Public url changes : ProcessItemsToExport ->", ex);
                                            WriteToLogFile(exportLogFile, ex.Message);
                                        }
                                        newDynamicPart = newURL.Substring(baseURL.Length);
                                        serviceObject.DynamicPart = newDynamicPart + "/";
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(type))
                            {
                                serviceObject.serviceType = type.ToLower();
                            }

                            string response = string.Empty;
                            if (isExportOnlyMetadata)
                            {
                                response = baseURL + @"sites/" + GetValidatedItemName(item, false);
                                responseList.Add(response);
                            }
                            else
                            {
                                var isParentItemAppExist = true;
                                // A content type for a library is only sent when a relation exists
                                // from the item, or else from its parent or grandparent, to the
                                // site item recorded in siteItemExport.ItemIdChild. The ancestors
                                // are only checked when they are attached to the content type
                                // management service iContentTypeMgmtId.
                                if (startServiceUniqueName.ToLower().Equals("managecontenttypeforlibrary"))
                                {
                                    // siteItemExport.ItemIdChild.Value assumes a site export log
                                    // with a child item id has been passed down. Top-level calls
                                    // without one throw here and are caught per item.
                                    isParentItemAppExist = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(item.Id, siteItemExport.ItemIdChild.Value).Count() > 0;
                                    if (!isParentItemAppExist && iContentTypeMgmtId > 0)
                                    {
                                        var SiteCollectionId = _itemRepository.GetById(item.Id).ParentId;
                                        var listServiceContentMgmt = _itemServiceRelationRepository.GetItemServiceRelationsByServiceId(iContentTypeMgmtId);
                                        // This first checks whether the item's direct parent is
                                        // attached to the content type management service. Only if
                                        // it is not does the code move one level up.
                                        if (listServiceContentMgmt.Any() && listServiceContentMgmt.Any(obj => SiteCollectionId.HasValue && obj.ItemId == SiteCollectionId.Value))
                                        {
                                            isParentItemAppExist = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(SiteCollectionId.Value, siteItemExport.ItemIdChild.Value).Count() > 0;
                                        }
                                        else if (SiteCollectionId.HasValue)
                                        {
                                            Item topParentItem = _itemRepository.GetById(SiteCollectionId.Value);
                                            // This is the grandparent check, used when the parent
                                            // itself is not under the management service.
                                            if (listServiceContentMgmt.Any() && listServiceContentMgmt.Any(obj => topParentItem.ParentId.HasValue && obj.ItemId == topParentItem.ParentId.Value))
                                            {
                                                isParentItemAppExist = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(topParentItem.ParentId.Value, siteItemExport.ItemIdChild.Value).Count() > 0;
                                            }
                                        }
                                    }
                                }

                                if (isParentItemAppExist)
                                {
                                     // ProcessServiceParameter runs the actual service call and
                                     // returns its raw response text. When isParentItemAppExist is
                                     // false, response stays empty, and the empty-response branch
                                     // closes the status as not completed.
                                     response = ProcessServiceParameter(item,
                                                     parentItem,
                                                     serviceObject,
                                                     mappedMetaItem,
                                                     itemRelation,
                                                     startServiceUniqueName,
                                                     exportLog,
                                                     applicationExpLog,
                                                     siteItemExport,
                                                     applicationItem,
                                                     relatedObject,
                                                     startService,
                                                     recusriveExportLog);

                                }
                                // Completion also depends on the class-level flag exportCompleted
                                // Sucessfully as it stands after the call. This method only ever
                                // sets that flag to true, in the base URL branch, and never resets
                                // it per item.
                                exportCompleted = isParentItemAppExist && exportCompletedSucessfully;
                            }

                            // When set, this skips all response storage, logging and content type
                            // handling for the item, because its status has already been closed as
                            // a failure.
                            bool SkipCTasResponse = false;
                            if (!string.IsNullOrEmpty(response))
                            {
                                // The output definition is the child of the service item under the
                                // first metaitem of type "OutputParameter". Its properties and
                                // children decide how the raw response is parsed.
                                int metaitemIdOutput = this._metaItemRepository.GetMetaItemsByType("OutputParameter", 0).FirstOrDefault().Id;
                                ItemDto parentMetaItem = itemAction.Get(new Actions.ItemActions.ChildItemsFromParentMetaitemRequest
                                {
                                    Id = serviceObject.ServiceItem.Id,
                                    MetaItemId = metaitemIdOutput,
                                    IncludeChildItems = true
                                }).Items.FirstOrDefault();

                                // For site, site collection and page creation, an empty first
                                // parsed response means creation failed. When that happens,
                                // the status is closed as a failure, and logging and the
                                // ExportLog entry are skipped.
                                if (parentMetaItem != null && type != null && type.Equals("create"))
                                {
                                    if (startServiceUniqueName.ToLower().Equals(ConstManageSite) || startServiceUniqueName.ToLower().Equals(ConstManageSiteCollection) || startServiceUniqueName.ToLower().Equals(ConstManagePage))
                                    {
                                        var outputResult = parentMetaItem.ChildItems.FirstOrDefault();
                                        // If the output definition has a child, parsing uses that
                                        // child. Otherwise it uses the definition itself, with the
                                        // final flag set to true.
                                        responseList = outputResult != null ? GetResponseValue(response, outputResult, serviceObject.MethodName, false) : GetResponseValue(response, parentMetaItem, serviceObject.MethodName, true);
                                        if (string.IsNullOrEmpty(responseList[0]))
                                        {
                                            SkipCTasResponse = true;
                                            exportCompleted = false;
                                            SetExportStatusForItem(currentItemServServiceRelation, item, exportCompleted, false, statusId, "");
                                        }
                                    }
                                }

                                // Parsing here can run a second time for create services that were
                                // already parsed above, because responseList is rebuilt from the
                                // same raw response.
                                if (!SkipCTasResponse)
                                {
                                    if (!isExportOnlyMetadata && !string.IsNullOrEmpty(response))
                                    {
                                        if (parentMetaItem != null)
                                        {
                                            List<ItemPropertyDto> lstMetaItemProperties = itemPropertyAction.Get(new Actions.ItemPropertyActions.ItemPropertyListRequest { Id = parentMetaItem.Id }, false, false).ItemProperties.ToList();
                                            if (lstMetaItemProperties != null)
                                            {
                                                // When ItemAsResponseValue is "true", the stored
                                                // response is the item's validated name instead of
                                                // anything parsed from the call. An empty name is
                                                // stored as an empty string, not null.
                                                ItemPropertyDto itemAsRespValue = lstMetaItemProperties.Where(p => p.Name.Equals("ItemAsResponseValue")).FirstOrDefault();
                                                if (itemAsRespValue != null && itemAsRespValue.PropertyValueWord.ToLower().Equals("true"))
                                                {
                                                    string newResponse = GetValidatedItemName(item, false);
                                                    responseList.Add(newResponse == null ? string.Empty : newResponse);
                                                }
                                                else
                                                {
                                                    var outputResult = parentMetaItem.ChildItems.FirstOrDefault();
                                                    responseList = outputResult != null ? GetResponseValue(response, outputResult, serviceObject.MethodName, false) : GetResponseValue(response, parentMetaItem, serviceObject.MethodName, true);
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Without an output definition, the raw response is
                                            // stored unchanged as the single entry.
                                            responseList = new List<string>() { response };
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(type))
                                    {
                                        if (type.Equals("create") || type.Equals("update"))
                                        {
                                            if (startServiceUniqueName.ToLower().Equals(ConstManageSite) || startServiceUniqueName.ToLower().Equals(ConstManageSiteCollection))
                                            {
                                                // For site and site collection create or update, the
                                                // first response entry must be the site URL. An
                                                // empty list or an empty first entry closes the
                                                // status as not completed, although logs below may
                                                // still be written.
                                                exportCompleted = responseList.Count > 0 && !string.IsNullOrEmpty(responseList[0]);
                                                if (exportCompleted)
                                                {
                                                    string newURL = responseList[0];
                                                    try
                                                    {
                                                        // String newURL get the new URL for public URL 
                                                        if (!newURL.Contains(baseURL))
                                                        {
                                                            string[] tempArray = newURL.Split('/');
                                                            if (tempArray.Count() > 3)
                                                            {
                                                                // This is the same realignment as above. A returned
                                                                // URL outside the current baseURL moves baseURL to
                                                                // the new root, both for this service object and for
                                                                // every later item and level.
                                                                serviceObject.BaseURL = baseURL = newURL.Substring(0, newURL.IndexOf(tempArray[tempArray.Count() - 2]));
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Logger.Error("Public url changes : ProcessItemsToExport ->", ex);
                                                        WriteToLogFile(exportLogFile, ex.Message);
                                                    }
                                                    // This path is what child services receive as
                                                    // dynamicPart. For update it replaces the value
                                                    // computed from the stored URL before the call.
                                                    newDynamicPart = responseList[0].Substring(baseURL.Length);
                                                }
                                            }
                                        }
                                    }

                                    metitemType = this.GetItemPropertyValue(serviceObject.ServiceItem, "Type");
                                    ExportStatus requestCreateItemType;
                                    // This switch compares exact-case values. "SYNC" maps to
                                    // Updated, and any other spelling or casing, such as "create",
                                    // falls to None. With None no log is written, and no ExportLog
                                    // row is added.
                                    switch (metitemType)
                                    {
                                        case "Create":
                                            requestCreateItemType = ExportStatus.Created;
                                            break;
                                        case "Update":
                                            requestCreateItemType = ExportStatus.Updated;
                                            break;
                                        case "Delete":
                                            requestCreateItemType = ExportStatus.Deleted;
                                            break;
                                        case "SYNC":
                                            requestCreateItemType = ExportStatus.Updated;
                                            break;
                                        default:
                                            requestCreateItemType = ExportStatus.None;
                                            break;
                                    }
                                    switch (requestCreateItemType)
                                    {
                                        case ExportStatus.Created:
                                            if (responseList.Count > 0 && !string.IsNullOrEmpty(responseList[0]))
                                            {
                                                // "%20" is turned back into spaces before storing.
                                                // Entry 1 is only kept when the list has exactly two
                                                // entries. A Created log is written only when entry
                                                // 0 is non-empty.
                                                string responseData = responseList.Count > 0 ? responseList[0].Replace("%20", " ") : string.Empty;
                                                string responseData2 = responseList.Count == 2 ? responseList[1].Replace("%20", " ") : string.Empty;

                                                exportLog = WriteApplicationLog(item, applicationItem, parentItem, applicationExpLog, responseData, responseData2, requestCreateItemType, startService, null, string.Empty);

                                            }
                                            break;
                                        case ExportStatus.Updated:
                                            // A plain update overwrites the stored response values
                                            // in memory. It only persists them when
                                            // isUpdatedForExport is set. Otherwise exportLog keeps
                                            // the changed values unsaved and is still used below.
                                            if (!metitemType.ToLower().Equals("sync"))
                                            {
                                                if (responseList.Count > 0)
                                                {
                                                    exportLog.ResponseData = responseList[0].Replace("%20", " ");
                                                    exportLog.ResponseData2 = responseList.Count == 2 ? responseList[1].Replace("%20", " ") : exportLog.ResponseData2;
                                                }

                                                if (isUpdatedForExport)
                                                {
                                                    exportLog = WriteApplicationUpdateStatusLog(exportLog, requestCreateItemType);
                                                }
                                            }
                                            else
                                            {
                                                if (responseList.Count > 0)
                                                {
                                                    // A SYNC stores a property JSON that marks the log
                                                    // as a metaitem with the exported view id as
                                                    // category. The first response entry is stored as
                                                    // ResponseData2, and the log is always written.
                                                    exportLog.PropertyJSON = GetJsonString<PropertyJsonDto>(new PropertyJsonDto()
                                                    {
                                                        IsMetaitem = true,
                                                        CategoryId = exportedViewID
                                                    });
                                                    exportLog.ResponseData2 = responseList[0];
                                                }
                                                exportLog = WriteApplicationUpdateStatusLog(exportLog, requestCreateItemType);
                                            }
                                            break;
                                        case ExportStatus.Deleted:
                                            exportLog = WriteApplicationDeleteStatusLog(exportLog, requestCreateItemType);
                                            break;
                                    }
                                    if (serviceObject.MethodName.ToLower() == "createcontenttype" || serviceObject.MethodName.ToLower() == "updatecontenttype")
                                    {
                                        if (responseList != null && responseList.Count > 0)
                                        {

                                            // In SharePoint, content type ids beginning 0x0120D520
                                            // are document sets and 0x0101 are documents. A
                                            // document set is queued once per export log id. A
                                            // document content type queues its parent document set
                                            // log instead. Neither is queued once
                                            // bExportNotRequired is set.
                                            if (responseList[0].StartsWith("0x0120D520") && !dicDocumentSetContentType.Any(obj => obj.Key.Id == exportLog.Id) && !bExportNotRequired)
                                            {
                                                dicDocumentSetContentType.Add(exportLog, serviceObject);
                                            }
                                            else if (responseList[0].StartsWith("0x0101"))
                                            {
                                                Item itemDoc = _itemRepository.GetById(item.Id);
                                                ApplicationExportLog appLogDocumentSet = GetParentContentTypesOfDocument(itemDoc, exportLog);
                                                if (appLogDocumentSet != null && !dicDocumentSetContentType.Any(obj => obj.Key.Id == appLogDocumentSet.Id) && !bExportNotRequired)
                                                {
                                                    dicDocumentSetContentType.Add(appLogDocumentSet, serviceObject);
                                                }
                                            }
                                            // This sets the class-level flag showing that this run
                                            // created or updated a content type.
                                            if ((serviceObject.MethodName.ToLower() == "createcontenttype" || serviceObject.MethodName.ToLower() == "updatecontenttype" && isUpdatedForExport))
                                            {
                                                bExportCreatedCT = true;
                                            }
                                            // The cache is keyed on the returned id, item name and
                                            // metaitem, so repeated exports of the same content
                                            // type add one entry.
                                            if (!ctCacheList.Any(c => c.resultGuid == responseList[0] && c.ContentTypeName == item.Name && c.MetaItemId == item.MetaItemId))
                                            {
                                                ctCacheList.Add(new ExportedContentTypes
                                                {
                                                    resultGuid = responseList[0],
                                                    MetaItemId = item.MetaItemId,
                                                    ContentTypeName = item.Name,
                                                    PublishToHub = isItemPublishedToHub,
                                                    ApplicationId = applicationItem.Id
                                                });
                                            }
                                            // The hub-publishing flag is consumed by the first
                                            // content type cached after it was set, then cleared.
                                            isItemPublishedToHub = false;
                                        }
                                    }

                                    // Deleting a document content type queues its parent document
                                    // set for re-export. It also records the deleted id in
                                    // lstDocumentSetContentTypeToDelete.
                                    if (serviceObject.MethodName.ToLower() == "deletecontenttype" && exportLog != null && exportLog.ResponseData.StartsWith("0x0101"))
                                    {
                                        Item itemDoc = _itemRepository.GetById(item.Id);
                                        ApplicationExportLog appLogDocumentSet = GetParentContentTypesOfDocument(itemDoc, exportLog);
                                        if (appLogDocumentSet != null && !dicDocumentSetContentType.Any(obj => obj.Key.Id == appLogDocumentSet.Id) && !bExportNotRequired)
                                        {
                                            dicDocumentSetContentType.Add(appLogDocumentSet, serviceObject);
                                        }
                                        lstDocumentSetContentTypeToDelete.Add(exportLog.ResponseData);
                                    }

                                    string response2 = string.Empty;

                                    // For a completed site or site collection create, the new site
                                    // URL from the log is passed to the status record.
                                    if (string.Compare(type, "create", true) == 0 && exportCompleted)
                                    {
                                        if (startServiceUniqueName.ToLower().Equals(ConstManageSite) || startServiceUniqueName.ToLower().Equals(ConstManageSiteCollection))
                                        {
                                            response2 = exportLog.ResponseData;
                                        }
                                    }
                                    SetExportStatusForItem(currentItemServServiceRelation, item, exportCompleted, false, statusId, response2);
                                    // An ExportLog row is added only for completed items with a
                                    // known operation, an open export log file id above zero and a
                                    // log object. Response records "No action" when
                                    // isUpdatedForExport is false.
                                    if (exportCompleted && requestCreateItemType != ExportStatus.None && exportLogFileId > 0 && exportLog != null)
                                    {
                                        ExportLog exportlogDB = new ExportLog
                                        {
                                            ItemId = serviceObject.itemId,
                                            ExportLogFileId = exportLogFileId,
                                            ParentItemId = exportLog.ItemIdParent,
                                            ServiceItemId = exportLog.ItemIdService.Value,
                                            ServiceItemUniqueName = serviceObject.MethodName,
                                            Response = isUpdatedForExport ? exportLog.ResponseData : "No action",
                                        };

                                        // The insert runs inside a tenant database transaction of
                                        // its own, separate from the status and application log
                                        // writes above.
                                        TenantDbContext.RunInTransaction(() =>
                                        {
                                            _exportLogRepository.Add(exportlogDB);
                                        });
                                    }
                                }
                            }
                            else
                            {
                                // An empty response closes the status using exportCompleted.
                                SetExportStatusForItem(currentItemServServiceRelation, item, exportCompleted, false, statusId, string.Empty);
                            }
                        }
                        else // Metaitem is not a service
                        {
                            // For an item whose service has no service object, the existing
                            // application export log decides the outcome. With no log the item is
                            // not completed and bExportNotRequired is set, so its children are not
                            // visited.
                            ApplicationExportLog appExpAlreadyExist = IsItemExportedToApplication(item, applicationItem, parentItem != null ? parentItem.Id : 0, applicationExpLog, false, null, startService.Id);

                            if (appExpAlreadyExist == null)
                            {
                                exportCompleted = false;
                                bExportNotRequired = true;
                            }
                            else if (startServiceUniqueName.ToLower().Equals(ConstManageSite) || startServiceUniqueName.ToLower().Equals(ConstManageSiteCollection))
                            {
                                string newURL = appExpAlreadyExist.ResponseData;
                                exportCompleted = !string.IsNullOrEmpty(newURL);
                                // This throws if ResponseData is shorter than baseURL.
                                newDynamicPart = exportCompleted ? newURL.Substring(baseURL.Length) : newDynamicPart;
                            }
                            SetExportStatusForItem(currentItemServServiceRelation, item, exportCompleted, false, statusId, "");
                        }

                        // Child processing has its own catch. An exception in it, or in any
                        // earlier step of this item, is logged to Logger and to the export log
                        // file, and the loop moves on to the next item.
                        try
                        {
                            // Children are only visited for completed items, and only when the
                            // export is not limited to a single application.
                            if (exportCompleted && !isSingleApplicationExport)
                            {
                                if (parentItem == null || parentItem != null)
                                {
                                    if (metitemType != "Delete")
                                    {
                                        // These are the child services configured under the start
                                        // service. Each one is run for this item with the item as
                                        // parent and the current export log as the parent log.
                                        IEnumerable<ItemDto> listOfServices = FindServicesOfApplication(startService);
                                        newDynamicPart = (string.IsNullOrEmpty(newDynamicPart)) ? dynamicPart : newDynamicPart;
                                        if (listOfServices != null)
                                        {
                                            foreach (ItemDto childService in listOfServices)
                                            {
                                                string uniqueNameService = GetItemPropertyValue(childService, ConstUniqueKey);
                                                // Document set content type services are never run
                                                // as ordinary children. Document sets are collected
                                                // in dicDocumentSetContentType instead.
                                                if (string.IsNullOrEmpty(uniqueNameService) || string.Compare(uniqueNameService, "ManageContentTypeForDocumentSets", true) != 0)
                                                {
                                                    if (startServiceUniqueName.ToLower().Equals(ConstManageSite) || startServiceUniqueName.ToLower().Equals(ConstManageSiteCollection))
                                                    {
                                                        // Below a site or site collection, the site's own
                                                        // export log becomes siteItemExport. The library
                                                        // content type check uses it for all deeper levels.
                                                        siteItemExport = exportLog;
                                                    }
                                                    ItemPropertyDto serviceItemProperty = childService.ItemProperties.Where(obj => obj.MetaItemProperty.Name.Equals("UsePropertiesAsColumns")).FirstOrDefault();

                                                    // Services with UsePropertiesAsColumns set to "true"
                                                    // are skipped here, so their items are never
                                                    // exported through this recursion.
                                                    if (serviceItemProperty == null || !serviceItemProperty.PropertyValueWord.ToLower().Equals("true"))
                                                    {

                                                        ItemMetaitemRelation normalMRelationObj = relatedObject;
                                                        if (relatedObject.UseParentConfiguration)
                                                        {
                                                            normalMRelationObj = relatedObject;
                                                        }

                                                        List<ItemMetaitemRelation> childListOfMetaItem = _itemMetaitemRelationRepository.GetRelationsByItemId(childService.Id).ToList();

                                                        if (childListOfMetaItem.Count > 0)
                                                        {
                                                            foreach (ItemMetaitemRelation childmetaitemRelatedObj in childListOfMetaItem)
                                                            {
                                                                MetaItem _metaitem = childmetaitemRelatedObj.MetaItem;
                                                                // Each metaitem is expanded to the metaitems it is a
                                                                // clone of, plus itself, so items of every mapped
                                                                // type are looked up for the child service.
                                                                var _metaitemMappingList = _metaItemRepository.GetActualMetaItemsofCloneMetaItem(_metaitem.Id).ToList();
                                                                _metaitemMappingList.Add(_metaitem);
                                                                foreach (var _metaitemMapping in _metaitemMappingList)
                                                                {
                                                                    List<ItemDto> itemListToExport = FindItemsToExportForService(childService, item, _metaitemMapping, currentItemServServiceRelation);

                                                                    if (itemListToExport.Count > 0)
                                                                    {
                                                                        // The nested call receives this item as parent, the
                                                                        // child service as start service, and this item's
                                                                        // relation as parent relation. It also receives the
                                                                        // export log as both the parent log and the
                                                                        // recursive log, and the updated dynamic path. The
                                                                        // percentage arguments are zero and toBeCalculated
                                                                        // is false.
                                                                        ProcessItemsToExport(itemListToExport, item, childService, applicationItem, _metaitemMapping, childmetaitemRelatedObj, exportLog, siteItemExport, currentItemServServiceRelation, newDynamicPart, 0, 0, false, exportLog, statusId);
                                                                    }
                                                                }

                                                            }

                                                        }
                                                        else
                                                        {
                                                            // With no metaitem relations on the child service,
                                                            // the current level's mapped metaitem and relation
                                                            // object are reused for the lookup.
                                                            MetaItem _metaitem = mappedMetaItem;
                                                            var _metaitemMappingList = _metaItemRepository.GetActualMetaItemsofCloneMetaItem(_metaitem.Id).ToList();
                                                            _metaitemMappingList.Add(_metaitem);
                                                            foreach (var _metaitemMapping in _metaitemMappingList)
                                                            {
                                                                List<ItemDto> itemListToExport = FindItemsToExportForService(childService, item, _metaitemMapping, currentItemServServiceRelation);

                                                                if (itemListToExport.Count > 0)
                                                                {
                                                                    ProcessItemsToExport(itemListToExport, item, childService, applicationItem, _metaitemMapping, normalMRelationObj, exportLog, siteItemExport, currentItemServServiceRelation, newDynamicPart, 0, 0, false, exportLog, statusId);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // A recursive service is run again on this item's
                                        // children. The recursion ends where
                                        // FindItemsToExportForService returns no items.
                                        if (isRecursiveService)
                                        {
                                            ApplicationExportLog currentRecLog = recusriveExportLog;
                                            // If the mapped metaitem's type is itself recursive,
                                            // the same metaitem is followed downward. Otherwise
                                            // the metaitems related to the start service are used.
                                            MetaItemType itemType = _metaItemTypeRepository.GetById(mappedMetaItem.Type);
                                            if (itemType != null && itemType.IsRecursive)
                                            {
                                                MetaItem _metaitem = mappedMetaItem;
                                                List<ItemDto> itemListToExport = FindItemsToExportForService(startService, item, _metaitem, currentItemServServiceRelation);

                                                if (itemListToExport.Count > 0)
                                                {
                                                    // Unlike child services, the same recursive log
                                                    // passed into this call is handed down unchanged.
                                                    // exportLog is only passed as the parent log.
                                                    ProcessItemsToExport(itemListToExport, item, startService, applicationItem, _metaitem, relatedObject, exportLog, siteItemExport, currentItemServServiceRelation, newDynamicPart, 0, 0, false, currentRecLog, statusId);
                                                }
                                            }
                                            else
                                            {

                                                List<ItemMetaitemRelation> childListOfMetaItem = _itemMetaitemRelationRepository.GetRelationsByItemId(startService.Id).ToList();
                                                if (childListOfMetaItem.Count > 0)
                                                {
                                                    foreach (ItemMetaitemRelation childmetaitemRelatedObj in childListOfMetaItem)
                                                    {
                                                        MetaItem _metaitem = childmetaitemRelatedObj.MetaItem;
                                                        List<ItemDto> itemListToExport = FindItemsToExportForService(startService, item, _metaitem, currentItemServServiceRelation);

                                                        if (itemListToExport.Count > 0)
                                                        {
                                                            ProcessItemsToExport(itemListToExport, item, startService, applicationItem, _metaitem, childmetaitemRelatedObj, exportLog, siteItemExport, currentItemServServiceRelation, newDynamicPart, 0, 0, false, currentRecLog, statusId);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                            // Errors here are written both to Logger and to the export log file.
                            // The status already closed for this item is left as it is.
                            Logger.Error("Export failed : ProcessItemsToExport ->", ex);

                            WriteToLogFile(exportLogFile, ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch only sees failures outside the per-item try, such as reading the
                // start service's properties. These are not written to the export log file.
                Logger.Error("Export failed : ProcessItemsToExport ->", ex);
            }
        }
    }
    #endregion
}
