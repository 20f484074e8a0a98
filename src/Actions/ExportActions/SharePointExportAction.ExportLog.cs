/*
 * Records and maintains the export log for SharePoint exports and collects the child items that
 * still need exporting. New ApplicationExportLog rows start with a Created status. Later changes
 * append entries to that status history, and deletes cascade down the chain of logs linked through
 * RelationId. After every write, the in-memory appExpLogs list is reloaded in Id order, so later
 * lookups such as LastOrDefault see the newest rows. Several methods share instance state,
 * including childItemsToExport, isUpdatedForExport, the publish flags and
 * currentItemServiceRelation, which must point at the relation being exported before a log is
 * written or deleted. Exceptions are logged and swallowed, so callers get empty, null or partial
 * results instead of an error.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text.Json;
using System.Xml.Linq;
using System.Xml.XPath;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ImportActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemServiceRelationActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        /// <summary>
        /// Fills the shared childItemsToExport list with the items linked under the content type,
        /// then exports them through ProcessItemsToExport. The percentage arguments and
        /// toBeCalculated are not passed on; the nested export always runs with 0, 0 and false.
        /// </summary>
        private void ProcessDocumentCT(ItemDto parentCT, ItemDto parentItem, ItemDto startService, Item applicationItem, MetaItem currentMappedMetaItem, ItemMetaitemRelation relatedObject, ApplicationExportLog applicationExpLog, ApplicationExportLog siteItemExport, ItemServiceRelation parentItemServiceRelation, string dynamicPart, int totalPercentage, int totalLastPercentage, bool toBeCalculated, ApplicationExportLog recusriveExportLog, long statusId)
        {
            try
            {
                FindDocumentChildMetaItem(parentCT, parentItem, startService, parentItemServiceRelation);
                if (childItemsToExport != null && childItemsToExport.Count > 0)
                {
                    ProcessItemsToExport(childItemsToExport, parentItem, startService, applicationItem, currentMappedMetaItem, relatedObject, applicationExpLog, siteItemExport, parentItemServiceRelation, dynamicPart, 0, 0, false, recusriveExportLog, statusId);
                    // Clearing the shared list here keeps the next content type from re-exporting
                    // these items, because FindDocumentChildMetaItem only appends to it.
                    childItemsToExport = new List<ItemDto>();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : ProcessDocumentCT ->", ex);
            }
        }

        /// <summary>
        /// Re-runs the CSOM method for every site-collection copy of the content type that was
        /// published under another service. Each call points serviceObject at that site
        /// collection's URL, and the matching log is then updated with the new response.
        /// </summary>
        private void ProcessCTExportedForSiteCollection(ItemDto contentTypeItem, ItemDto startService, Item applicationItem, ServiceInfo serviceObject, string serviceUniqueKey, XElement xmlElementMethodName)
        {
            // isUpdatedForExport is toggled around each call below, so its value from before this
            // method is kept here and put back at the end.
            bool prevSiteCollectionState = isUpdatedForExport;
            try
            {
                // find already exported items for CT
                List<ApplicationExportLog> ctAppExpLogs = appExpLogs.Where(obj => obj.ItemIdChild == contentTypeItem.Id
                && obj.ResponseData2 == "publishedToSiteCollection"
                && obj.ItemIdService != startService.Id
                && obj.ApplicationId == applicationItem.Id).ToList();

                if (ctAppExpLogs != null && ctAppExpLogs.Count > 0)
                {

                    // Each matching log carries the service in ItemIdService, the document item in
                    // ItemIdParent and the parent export log in RelationId. All three are needed
                    // to rebuild the site-collection target.
                    foreach (ApplicationExportLog contentTypeSCRelation in ctAppExpLogs)
                    {
                        Item exItem = _itemRepository.GetById(contentTypeSCRelation.ItemIdService.Value);

                        // Get Document MC -> ItemId
                        Item documentItemService = _itemRepository.GetById(contentTypeSCRelation.ItemIdParent);

                        // Logs whose service or document item can no longer be loaded are skipped
                        // without error.
                        if (exItem != null && documentItemService != null)
                        {
                            // Get CT - Document relation for service && content type
                            ItemServiceRelation itemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAAndItemId(exItem.ParentId.Value, documentItemService.Id).FirstOrDefault();

                            if (itemServiceRelations != null)
                            {
                                ItemDto siteCollectionServiceItem = itemAction.Get(new ItemRequestById() { Id = itemServiceRelations.ServiceId, IncludeChildItems = false, IncludeProperties = true }).Item;

                                // RelationId is the Id of the parent export log. Because
                                // appExpLogs is sorted by Id, LastOrDefault returns the newest log
                                // with that Id.
                                ApplicationExportLog contentTypeItemExpLog = appExpLogs.LastOrDefault(obj => obj.Id == contentTypeSCRelation.RelationId);

                                if (siteCollectionServiceItem != null && contentTypeItemExpLog != null)
                                {
                                    // The site-collection log's ResponseData is used as the base
                                    // URL for the call that follows.
                                    ApplicationExportLog siteCollectionExpLog = FindSiteItem(siteCollectionServiceItem, contentTypeItemExpLog, appExpLogs);

                                    // Prepare Service Object
                                    serviceObject.BaseURL = siteCollectionExpLog.ResponseData;
                                    serviceObject.DynamicPart = string.Empty;
                                    serviceObject.parentItemId = documentItemService.Id;
                                    setSiteCollectionURLasServiceURL(serviceObject, false);

                                    // The content type to update is named by the ResponseData
                                    // stored on this log when it was first published.
                                    xmlElementMethodName.SetElementValue("contentTypeId", contentTypeSCRelation.ResponseData);

                                    // The flag is true only for the length of this one call, so
                                    // other exports running through InvokeCSOMMethod keep their
                                    // normal mode.
                                    isUpdatedForExport = true;
                                    string exResult = InvokeCSOMMethod(serviceObject, serviceUniqueKey, xmlElementMethodName);
                                    isUpdatedForExport = false;
                                    List<string> exResultList = new List<string>() { exResult };

                                    // The list always holds exactly one entry, so this branch
                                    // always runs and ResponseData2 keeps its stored value.
                                    if (exResultList.Count > 0)
                                    {
                                        // Encoded spaces in the response are turned back into
                                        // literal spaces before the response is stored, for
                                        // example "My%20Type" becomes "My Type".
                                        contentTypeSCRelation.ResponseData = exResultList[0].Replace("%20", " ");
                                        contentTypeSCRelation.ResponseData2 = exResultList.Count == 2 ? exResultList[1].Replace("%20", " ") : contentTypeSCRelation.ResponseData2;

                                        WriteApplicationUpdateStatusLog(contentTypeSCRelation, ExportStatus.Updated);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : ProcessCTExportedForSiteCollection ->", ex);
            }

            // This line runs even after an exception, because the catch above swallows it, so the
            // flag is always restored.
            isUpdatedForExport = prevSiteCollectionState;
        }
        /// <summary>
        /// Walks the whole child tree under parentCT depth-first. For each descendant it adds the
        /// full item once for every relation that ties it to startService and the given parent
        /// relation. An item with two such relations is added twice.
        /// </summary>
        private void FindDocumentChildMetaItem(ItemDto parentCT, ItemDto parentItem, ItemDto startService, ItemServiceRelation parentItemServiceRelation)
        {
            try
            {
                var documentChilds = _itemRepository.GetChildItems(parentCT.Id, false, false, false);

                foreach (var docItem in documentChilds)
                {
                    // get all mapped child items of mappedParent
                    List<ItemServiceRelation> actionChildItems = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(startService.Id, parentItemServiceRelation.Id, docItem.Id).ToList();

                    if (actionChildItems != null && actionChildItems.Count > 0)
                    {
                        foreach (ItemServiceRelation actionChildItem in actionChildItems)
                        {
                            //Get Item  based on itemservicerelation
                            ItemDto relationChildItem = itemAction.Get(new ItemRequestById() { Id = docItem.Id }).Item;
                            childItemsToExport.Add(relationChildItem);
                        }
                    }

                    // Recursion happens for every child, related or not, so items deeper in the
                    // tree are found even when their parent has no relation. Only Id is read from
                    // the DTO, so an Id-only object is enough.
                    FindDocumentChildMetaItem(new ItemDto() { Id = docItem.Id }, parentItem, startService, parentItemServiceRelation);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the scan at this level only, and items already added stay in
                // childItemsToExport.
                Logger.Error("Export failed : ProcessDocumentCT ->", ex);
            }
        }
        /// <summary>
        /// Inserts a Created export log and marks currentItemServiceRelation as exported. It
        /// returns the new log, or null if it failed before the log was built. It can still return
        /// the log if a later step failed.
        /// </summary>
        private ApplicationExportLog WriteApplicationLog(ItemDto item, Item applicationItem, ItemDto parentItem, ApplicationExportLog applicationParentExpLog, string result, string result2, ExportStatus paramStatus, ItemDto serviceItem, MetaItemPropertyDto metaItemPropertyExported, string PropertyJson)
        {
            ApplicationExportLog applicationLog = null;
            try
            {
                if (isItemPublishedToHub)
                {
                    result2 = "publishedToHub";
                }

                // When both publish flags are set, the site-collection marker is the one stored,
                // because it is assigned last. ProcessCTExportedForSiteCollection later searches
                // logs by this marker.
                if (isItemPublishedToSiteCollection)
                {
                    result2 = "publishedToSiteCollection";
                }



                // The parent id falls back to the application item, and to 0 only when both are
                // null.
                applicationLog = new ApplicationExportLog
                {
                    ItemIdChild = item != null ? item.Id : null,
                    ItemIdParent = parentItem != null ? parentItem.Id : applicationItem != null ? applicationItem.Id : 0,
                    ItemIdService = serviceItem.Id,
                    MetaitemPropertyId = metaItemPropertyExported != null ? metaItemPropertyExported.Id : null,
                    RelationId = applicationParentExpLog != null ? applicationParentExpLog.Id : null,
                    MadeFromImport = 0,
                    ResponseData = result,
                    ResponseData2 = result2,
                    Status = GetEntityStatusJson(TestSyncLibrary.Common.Enums.EntityStatus.Created),
                    PropertyJSON = PropertyJson,
                    ApplicationId = applicationItem.Id

                };

                // The insert and the relation update run in separate transactions, so the log can
                // be stored even if marking the relation fails.
                TenantDbContext.RunInTransaction(() =>
                {
                    _appExportLogRepository.Add(applicationLog);
                });
                ItemServiceRelation itemServiceRelation = _itemServiceRelationRepository.GetById(currentItemServiceRelation);
                itemServiceRelation.IsExported = true;
                TenantDbContext.RunInTransaction(() =>
                {
                    _itemServiceRelationRepository.Update(itemServiceRelation);
                });

                // Reloading the cache makes the new row, with its generated Id, visible to lookups
                // in appExpLogs.
                appExpLogs = _appExportLogRepository.GetAll().OrderBy(i => i.Id).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : WriteApplicationLog ->", ex);
            }

            return applicationLog;
        }

        /// <summary>
        /// Loads the stored row, appends the status, and copies ResponseData, ResponseData2 and
        /// PropertyJSON from the given object before saving. The return value is the argument, not
        /// the reloaded row.
        /// </summary>
        private ApplicationExportLog WriteApplicationUpdateStatusLog(ApplicationExportLog applicationParentExpLog, ExportStatus paramStatus)
        {
            ApplicationExportLog repoItem = _appExportLogRepository.GetById(applicationParentExpLog.Id);

            try
            {
                repoItem.Status = AppendAndGetAppLogStatusJson(paramStatus, repoItem.Status);
                repoItem.ResponseData = applicationParentExpLog.ResponseData;
                repoItem.ResponseData2 = applicationParentExpLog.ResponseData2;
                repoItem.PropertyJSON = applicationParentExpLog.PropertyJSON;
                _appExportLogRepository.Update(repoItem);
                // Cache reload so later lookups see the updated response fields.
                appExpLogs = _appExportLogRepository.GetAll().OrderBy(i => i.Id).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : WriteApplicationUpdateStatusLog ->", ex);
            }

            return applicationParentExpLog;
        }
        /// <summary>
        /// Appends the status to the log, marks currentItemServiceRelation as export-deleted, and
        /// then repeats this for every log whose RelationId points to this one, recursing down the
        /// whole chain.
        /// </summary>
        private ApplicationExportLog WriteApplicationDeleteStatusLog(ApplicationExportLog applicationParentExpLog, ExportStatus paramStatus)
        {
            ApplicationExportLog repoItem = _appExportLogRepository.GetById(applicationParentExpLog.Id);

            try
            {
                repoItem.Status = AppendAndGetAppLogStatusJson(paramStatus, repoItem.Status);

                TenantDbContext.RunInTransaction(() =>
                {
                    _appExportLogRepository.Update(repoItem);
                });

                ItemServiceRelation itemServiceRelation = _itemServiceRelationRepository.GetById(currentItemServiceRelation);
                itemServiceRelation.IsExportDeleted = true;
                TenantDbContext.RunInTransaction(() =>
                {
                    _itemServiceRelationRepository.Update(itemServiceRelation);
                });

                appExpLogs = _appExportLogRepository.GetAll().OrderBy(i => i.Id).ToList();

                // Children are found in the freshly reloaded cache, so each level sees the status
                // updates made just above it.
                List<ApplicationExportLog> childAppLogs = appExpLogs.Where(obj => obj.RelationId != null && obj.RelationId == applicationParentExpLog.Id).ToList();

                if (childAppLogs.Count > 0)
                {
                    foreach (ApplicationExportLog childAppLog in childAppLogs)
                    {
                        // Each child gets the Deleted status whatever status the parent got, and
                        // its own children are handled in the same recursive call.
                        WriteApplicationDeleteStatusLog(childAppLog, ExportStatus.Deleted);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : WriteApplicationDeleteStatusLog ->", ex);
            }

            return applicationParentExpLog;
        }

        /// <summary>
        /// The status column holds a JSON list used as an append-only history. The existing entries
        /// are parsed, the new code is added at the end, and the list is serialized again.
        /// </summary>
        private string AppendAndGetAppLogStatusJson(ExportStatus wordStatus, string existingStatus)
        {
            List<StatusDto> statusList = GetDtoObject<List<StatusDto>>(existingStatus);
            statusList.Add(PrepareStatusDto((int)wordStatus));

            return GetJsonString(statusList);
        }

        /// <summary>
        /// The date is the local time, formatted by DateTime.ToString in the current culture.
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
        /// Returns the "webmethodgroup" children that have an "Order" property, sorted by that
        /// value as a number. Groups without Order are left out, and a group with more than one Order
        /// property appears more than once. On error, whatever was collected is returned, which is
        /// empty.
        /// </summary>
        private IEnumerable<ItemDto> FindServicesOfApplication(ItemDto service)
        {
            // Find Method Group related services
            List<ItemDto> methodGroupChildServices = new List<ItemDto>();

            try
            {
                // Pairs each child with each of its properties and keeps the pairs from
                // "webmethodgroup" items whose property is "Order". Numeric values sort first, and
                // anything that does not parse sorts as int.MaxValue, then by text. For example,
                // values "10", "2" and "x" order as 2, 10, x.
                List<ItemDto> methGrpChildServicesOrderList = service.ChildItems.Cast<ItemDto>().SelectMany(methodGroupItem => methodGroupItem.ItemProperties.Cast<ItemPropertyDto>(), (methodGroupItem, property) => new { methodGroupItem, property })
                                                  .Where(a => a.methodGroupItem.SignificantName.ToLower().Equals("webmethodgroup")
                                                                && a.property.MetaItemProperty.Name.Equals("Order")).OrderBy(s => int.TryParse(s.property.PropertyValueWord, out var orderValue) ? orderValue : int.MaxValue).ThenBy(s => s.property.PropertyValueWord).Select(a => a.methodGroupItem).ToList();

                if (methGrpChildServicesOrderList.Count > 0)
                {
                    methodGroupChildServices.AddRange(methGrpChildServicesOrderList);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : FindServicesOfApplication ->", ex);
            }

            return methodGroupChildServices;
        }

        /// <summary>
        /// Returns a property's display value, or an empty string if the item, the property or the
        /// value is missing.
        /// </summary>
        private string GetItemPropertyValue(ItemDto item, string propertyName)
        {
            string result = string.Empty;
            try
            {
                if (item != null && item.ItemProperties != null && item.ItemProperties.Count > 0)
                {
                    // The first property whose name matches exactly, with case, is used.
                    ItemPropertyDto itemProperty = item.ItemProperties.Where(obj => obj.Name.Equals(propertyName)).FirstOrDefault();

                    if (itemProperty != null)
                    {
                        // A property with a positive ValueMetaItemId refers to another item. The
                        // first referenced item's name is returned, unless that item's status
                        // history contains Deleted.
                        if (itemProperty.MetaItemProperty.ValueMetaItemId != null && itemProperty.MetaItemProperty.ValueMetaItemId > 0)
                        {
                            ObjectItemDto objectItemDto = itemProperty.PropertyValueItems.FirstOrDefault();

                            if (objectItemDto != null)
                            {
                                Item objItem = _itemRepository.GetById(objectItemDto.Id);

                                if (objItem != null)
                                {
                                    List<StatusDto> itemStatuses = GetDtoListObject<StatusDto>(objItem.Status).ToList();

                                    // Any Deleted entry in the history counts, even if other
                                    // entries were appended after it.
                                    if (!itemStatuses.Any(obj => obj.Status == (int)EntityStatus.Deleted))
                                    {
                                        result = objectItemDto.Name;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Plain properties return their raw word value, which may be null.
                            result = itemProperty.PropertyValueWord;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : GetItemPropertyValue ->", ex);
            }


            return result;
        }


        /// <summary>
        /// The result is always a one-element list holding the response unchanged, whatever the
        /// other arguments are.
        /// </summary>
        private List<string> GetResponseValue(string response, ItemDto resItem, string methodName, bool directResult)
        {
            List<string> resultList = new List<string>();
            resultList.Add(response);

            return resultList;
        }

        /// <summary>
        /// Lists the items under parentItemServiceRelation for this service whose meta item matches
        /// the mapped one, or its clone if one is set. It returns an empty list for column usage
        /// keys or on error.
        /// </summary>
        private List<ItemDto> FindItemsToExportForService(ItemDto startService, ItemDto parentItem, MetaItem mappedMetaItem, ItemServiceRelation parentItemServiceRelation)
        {
            List<ItemDto> itemListToAdd = new List<ItemDto>();
            try
            {
                // The usage key is read from the service's own property named by ConstUniqueKey.
                string usageKey = GetItemPropertyValue(startService, ConstUniqueKey);

                // ManageColumnForContentType is another usage key than ManageColumn and ManageSiteColumn. ManageColumnForContentType is added for creating something in site collection thats why it is added not to find anything from parent item.
                if (usageKey != "ManageColumn" && usageKey != "ManageSiteColumn" && usageKey != "ManageColumnForContentType")
                {
                    // Check ChildItems
                    MetaItem metaitemToSearch = mappedMetaItem.ClonedMetaItem == null ? mappedMetaItem : mappedMetaItem.ClonedMetaItem;
                    // Check service childs according to service
                    List<ItemServiceRelation> actionChildItems = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceId(startService.Id, parentItemServiceRelation.Id).ToList();
                    foreach (ItemServiceRelation actionChildItem in actionChildItems.Distinct())
                    {
                        ItemDto actionChildItemDetail = itemAction.Get(new ItemRequestById() { Id = actionChildItem.ItemId }).Item;

                        // An item is kept only if it loads, has the wanted meta item, has a
                        // non-empty name, and its relation is not marked export-deleted, which
                        // WriteApplicationDeleteStatusLog sets.
                        if (actionChildItemDetail != null && actionChildItemDetail.MetaItemId == metaitemToSearch.Id && !actionChildItem.IsExportDeleted && !string.IsNullOrEmpty(actionChildItemDetail.Name))
                        {
                            itemListToAdd.Add(actionChildItemDetail);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : FindItemsToExportForService ->", ex);
            }

            return itemListToAdd;
        }

    }
}
