/*
 * Orders a service's item-service relations for export, finds earlier export log entries for items
 * and meta item properties, and walks up the parent chain of service items to find the site-level
 * or base-URL log entry. FindOrderedItemServiceRelation caches each service's properties and item
 * first, then uses IsParentExistInItemServiceRelations to choose the top-level relations and
 * groups same-parent siblings by their "Order" property. IsItemExportedToApplication searches the
 * shared appExpLogs list. FindSiteItem and SetbaseURL load each parent item through itemAction and
 * step to the parent log through RelationId. The rest are file-writing helpers, a timestamp
 * formatter and calls handed to a new ExportManager.
 */
using log4net;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint.Client.Publishing;
using Microsoft.SharePoint.Client.WebParts;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemServiceRelationActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.MetaItemRelationActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Library;
using TestSyncLibrary.Library.SharePoint;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using File = System.IO.File;
using System.Xml.Linq;
using System.Text.Json;

namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        /// <summary>
        /// Works in two passes. The first pass caches each ServiceId's properties and item. The
        /// second pass takes each relation whose parent chain is not in the input, adds its
        /// unordered same-parent siblings in "Order" sequence, and moves "managecontenttype"
        /// services ahead of the content type entries. On any exception the error is logged and the
        /// list built so far is returned.
        /// </summary>
        private List<ItemServiceRelation> FindOrderedItemServiceRelation(List<ItemServiceRelation> itemServiceRelations)
        {
            var orderList = new List<ItemServiceRelation>();
            Dictionary<int, IList<ItemPropertyDto>> serviceProperties = new();
            Dictionary<int, Item> serviceItems = new();
            var metaItemId = 0;
            var applyContentTypeUniqueKeys = new List<int>();

            try
            {

                foreach (var itemServiceRelation in itemServiceRelations)
                {
                    // Caching per ServiceId means each service's properties and item are fetched
                    // once, even when many relations share that service.
                    if (!serviceProperties.ContainsKey(itemServiceRelation.ServiceId))
                    {
                        serviceProperties.Add(itemServiceRelation.ServiceId, itemPropertyAction.Get(new ItemPropertyListRequest() { Id = itemServiceRelation.ServiceId }).ItemProperties);
                        serviceItems.Add(itemServiceRelation.ServiceId, _itemRepository.GetById(itemServiceRelation.ServiceId));
                        // This is overwritten for each new service, so the lookups below use the
                        // MetaItemId of the service being processed.
                        metaItemId = serviceItems[itemServiceRelation.ServiceId].MetaItemId;
                        var uniqueKeyProp = serviceProperties[itemServiceRelation.ServiceId].Where(s => s.MetaItemProperty.Name.Equals(ConstUniqueKey)).FirstOrDefault();
                        // The Count check means only the first "managecontenttype" service fills
                        // this list, in the order list entry then library entry. Later inserts are
                        // placed before whichever of these two item ids appears first in
                        // orderList.
                        if (String.Compare(uniqueKeyProp.PropertyValueWord, "managecontenttype", true) == 0 && applyContentTypeUniqueKeys.Count == 0)
                        {
                            //populate the order for the applyContentTypeUniqueKeys
                            applyContentTypeUniqueKeys.Add(itemAction.GetItemIdByName("ContentType For List", metaItemId));
                            applyContentTypeUniqueKeys.Add(itemAction.GetItemIdByName("ContentType For Library", metaItemId));
                        }
                    }
                }

                foreach (var itemServiceRelation in itemServiceRelations)
                {
                    var parentPresent = IsParentExistInItemServiceRelations(itemServiceRelation, itemServiceRelations);
                    // A relation whose parent relation is in the input can enter orderList earlier
                    // as a same-parent sibling. Removing it here keeps such child relations out of
                    // the result.
                    if (parentPresent && orderList.Count(obj => obj.Id == itemServiceRelation.Id) > 0)
                    {
                        orderList.Remove(itemServiceRelation);
                    }
                    if (!parentPresent)
                    {
                        // Collects the other relations that are not deleted, not yet ordered and
                        // have the same parent item, sorted by "Order" as a number, so "9" sorts
                        // before "10". The current relation is added last.
                        var temp = itemServiceRelations
                            .SelectMany(serviceRelation => serviceProperties[serviceRelation.ServiceId], (serviceRelation, property) => new
                            {
                                serviceRelation,
                                property
                            })
                            .Where(a => GetDtoListObject<StatusDto>(a.serviceRelation.Status).Any(e => e.Status.Equals((int)TestSyncLibrary.Common.Enums.EntityStatus.Deleted)) == false
                                        && !orderList.Contains(a.serviceRelation) && a.serviceRelation.ServiceId > 0
                                        && itemServiceRelation.ServiceId > 0
                                        && serviceItems[a.serviceRelation.ServiceId].ParentId == serviceItems[itemServiceRelation.ServiceId].ParentId
                                        && a.property.MetaItemProperty.Name.Equals("Order"))
                            .OrderBy(a => int.TryParse(a.property.PropertyValueWord, out var orderValue) ? orderValue : int.MaxValue)
                            .ThenBy(a => a.property.PropertyValueWord)
                            .Select(a => a.serviceRelation)
                            .ToList();
                        // The current relation usually also passes the sibling filter, so it can
                        // be in temp twice. The duplicate check below keeps only one copy.
                        temp.Add(itemServiceRelation);
                        foreach (ItemServiceRelation isr in temp)
                        {
                            // Entries are unique by the pair of ServiceId and ParentItemServiceId.
                            // A second relation with the same pair is skipped even if its Id
                            // differs.
                            if (orderList.Where(obj => obj.ServiceId == isr.ServiceId && obj.ParentItemServiceId == isr.ParentItemServiceId).Count() < 1)
                            {
                                List<ItemPropertyDto> temp2 = serviceProperties[isr.ServiceId].ToList();
                                if (temp2 != null && temp2.Count > 0)
                                {
                                    var uniqueKeyProp = temp2.Where(s => s.MetaItemProperty.Name.Equals(ConstUniqueKey)).FirstOrDefault();
                                    if (String.Compare(uniqueKeyProp.PropertyValueWord, "managecontenttype", true) == 0)
                                    {
                                        // Starting at Count means the relation is appended when no
                                        // content type entry is present yet. For example, if the
                                        // list entry's service is at index 4 and the library
                                        // entry's is at index 2, the relation is inserted at 2,
                                        // ahead of both.
                                        var minIndex = orderList.Count;
                                        foreach (int applycontenttypeId in applyContentTypeUniqueKeys)
                                        {
                                            int index = orderList.IndexOf(orderList.FirstOrDefault(s => s.ServiceId == applycontenttypeId));
                                            if (index > -1)
                                            {
                                                minIndex = index < minIndex ? index : minIndex;
                                            }
                                        }
                                        orderList.Insert(minIndex, isr);
                                    }
                                    else
                                    {
                                        orderList.Add(isr);
                                    }
                                }
                                else
                                {
                                    orderList.Add(isr);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Returns a partial order rather than throwing, so callers cannot tell a failure
                // from a short list.
                Logger.Error("Export failed : FindOrderedItemServiceRelation ->", e);
            }
            return orderList;
        }
        /// <summary>
        /// Returns true if the parent relation is in the given list. If not, it loads the first
        /// stored relation for the ParentItemServiceId and checks that relation's parent, recursing
        /// until one is found, the lookup returns nothing, or a relation has no
        /// ParentItemServiceId.
        /// </summary>
        private bool IsParentExistInItemServiceRelations(ItemServiceRelation itemServiceRelation, IEnumerable<ItemServiceRelation> itemServiceRelations)
        {
            bool result = false;
            if (itemServiceRelation != null)
            {
                if (itemServiceRelation.ParentItemServiceId != null && itemServiceRelations != null)
                {
                    var temp = itemServiceRelations.FirstOrDefault(obj => obj.Id == itemServiceRelation.ParentItemServiceId);
                    var temp1 = _itemServiceRelationRepository.GetItemServiceRelationsByItemId((int)itemServiceRelation.ParentItemServiceId).FirstOrDefault();
                    result = (temp != null) || IsParentExistInItemServiceRelations(temp1, itemServiceRelations);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the last matching entry in appExpLogs, or null. Without checkMiProp, it matches
        /// on child item, parent item and service item, and also on application when
        /// applicationItem is given. When parentExpLog is given, the entry's RelationId must equal
        /// its Id. An item equal to its own parent returns parentExpLog directly. With checkMiProp,
        /// it matches by meta item property instead, so metaItemProperty must be supplied. An empty
        /// appExpLogs yields null.
        /// </summary>
        private ApplicationExportLog IsItemExportedToApplication(ItemDto item, Item applicationItem, int parentitemId, ApplicationExportLog parentExpLog, bool checkMiProp, MetaItemPropertyDto metaItemProperty = null, int? serviceItemId = null)
        {
            ApplicationExportLog appLogDto = null;
            if (!checkMiProp && appExpLogs.Count > 0)
            {
                if (parentitemId > 0)//checking child item		
                {
                    if (applicationItem != null)
                    {
                        appLogDto = (item.Id == parentitemId) ? parentExpLog : appExpLogs.LastOrDefault(obj => (parentExpLog == null || (obj.RelationId != null && obj.RelationId == parentExpLog.Id)) &&
                        obj.ItemIdChild != null && obj.ItemIdChild == item.Id && obj.ItemIdParent == parentitemId && serviceItemId != null && obj.ItemIdService != null && serviceItemId == obj.ItemIdService && obj.ApplicationId != null && applicationItem.Id == obj.ApplicationId);
                    }
                    else
                    {
                        appLogDto = (item.Id == parentitemId) ? parentExpLog : appExpLogs.LastOrDefault(obj => (parentExpLog == null || (obj.RelationId != null && obj.RelationId == parentExpLog.Id)) &&
                        obj.ItemIdChild != null && obj.ItemIdChild == item.Id && obj.ItemIdParent == parentitemId && serviceItemId != null && obj.ItemIdService != null && serviceItemId == obj.ItemIdService);
                    }
                }
                else
                {
                    // For a top-level item, the application item stands in as the parent, so a
                    // null applicationItem never matches.
                    appLogDto = appExpLogs.LastOrDefault(obj => obj.ItemIdChild != null && applicationItem != null && obj.ItemIdChild == item.Id && obj.ItemIdParent == applicationItem.Id && serviceItemId != null && obj.ItemIdService != null && serviceItemId == obj.ItemIdService);
                }
                // A log whose status list contains Deleted counts as not exported, so the item is
                // exported again. The meta item property branch below does not apply this check.
                if (appLogDto != null && !string.IsNullOrEmpty(appLogDto.Status) && (GetDtoListObject<StatusDto>(appLogDto.Status).LastOrDefault(e => e.Status.Equals((int)TestSyncLibrary.Common.Enums.EntityStatus.Deleted)) != null))
                {
                    appLogDto = null;
                }
            }
            else if (checkMiProp && parentitemId > 0)
            {
                // The log must belong to the same service, so ItemIdService must equal
                // serviceItemId.
                appLogDto = appExpLogs.LastOrDefault(obj => (parentExpLog == null || (obj.RelationId != null && obj.RelationId == parentExpLog.Id)) && obj.MetaitemPropertyId != null && obj.MetaitemPropertyId == metaItemProperty.Id &&
               obj.ItemIdParent == parentitemId && obj.ItemIdService != null && serviceItemId == obj.ItemIdService);
            }
            return appLogDto;
        }

        /// <summary>
        /// Moves up one level per call, taking the parent service item and the log named by
        /// parentExpLog.RelationId. It stops at the first service whose unique key, lowercased, is
        /// the site or site collection constant. If a log has no RelationId or a parent item cannot
        /// be found, the result is null.
        /// </summary>
        private ApplicationExportLog FindSiteItem(ItemDto parentService, ApplicationExportLog parentExpLog, IEnumerable<ApplicationExportLog> appExpLogs)
        {
            ApplicationExportLog result = null;
            if (parentService != null && parentExpLog != null && appExpLogs != null)
            {
                string ItemUniqueKey = GetItemPropertyValue(parentService, ConstUniqueKey);
                if (ItemUniqueKey.ToLower().Equals(ConstManageSite) || ItemUniqueKey.ToLower().Equals(ConstManageSiteCollection))
                {
                    result = parentExpLog;
                }
                else if (parentExpLog.RelationId != null)
                {
                    // Requires parentService.ParentId to have a value once a RelationId exists.
                    // Otherwise .Value throws.
                    var parentServiceItem = itemAction.Get(new ItemRequestById { Id = parentService.ParentId.Value, IncludeProperties = true, IncludeChildItems = false }).Item;
                    if (parentServiceItem != null)
                    {
                        result = FindSiteItem(parentServiceItem, appExpLogs.FirstOrDefault(obj => obj.Id == parentExpLog.RelationId), appExpLogs);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same upward walk as FindSiteItem, but stops at the service whose unique key
        /// equals serviceForbaseURL. The comparison is case-sensitive and does not check RelationId
        /// before recursing.
        /// </summary>
        private ApplicationExportLog SetbaseURL(ItemDto parentService, ApplicationExportLog parentExpLog, IEnumerable<ApplicationExportLog> appExpLogs)
        {
            ApplicationExportLog result = null;
            if (parentService != null && parentExpLog != null && appExpLogs != null)
            {
                string ItemUniqueKey = GetItemPropertyValue(parentService, ConstUniqueKey);

                if (ItemUniqueKey.Equals(serviceForbaseURL))
                {
                    result = parentExpLog;
                }
                else
                {
                    var parentServiceItem = itemAction.Get(new ItemRequestById { Id = parentService.ParentId.Value, IncludeChildItems = false, IncludeProperties = true }).Item;
                    if (parentServiceItem != null)
                    {
                        result = SetbaseURL(parentServiceItem, appExpLogs.FirstOrDefault(obj => obj.Id == parentExpLog.RelationId), appExpLogs);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Passing false truncates any existing file instead of appending. The caller owns the
        /// writer and should release it through CloseFile.
        /// </summary>
        private StreamWriter OpenFile(string fileName)
        {
            return new StreamWriter(fileName, false);
        }
        /// <summary>
        /// Errors on close are swallowed, so a failed flush loses log lines without interrupting
        /// the export.
        /// </summary>
        private void CloseFile(StreamWriter file1)
        {
            try
            {
                file1.Close();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// A null writer or a write error is ignored, so a missing log file never stops the export.
        /// </summary>
        private void WriteToLogFile(StreamWriter file1, string content)

        {
            try
            {
                if (file1 != null)
                {
                    file1.WriteLine(content);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Builds a compact timestamp in the layout yyyyMMdd_HHmmss, with every part except the
        /// year padded to two digits. Names built from it therefore sort by time.
        /// </summary>
        private string GetDate(DateTime dateTime)
        {
            var builder = new StringBuilder(dateTime.Year.ToString());
            builder.Append(dateTime.Month.ToString("00"));
            builder.Append(dateTime.Day.ToString("00"));
            builder.Append("_");
            builder.Append(dateTime.Hour.ToString("00"));
            builder.Append(dateTime.Minute.ToString("00"));
            builder.Append(dateTime.Second.ToString("00"));
            return builder.ToString();
        }

        /// <summary>
        /// Does nothing when SharePointPublicUrl is empty. Otherwise it builds a new ExportManager
        /// for that URL to start the timer job.
        /// </summary>
        private void RunTimerJobOnDemand()
        {
            if (!string.IsNullOrEmpty(exportDto.SharePointPublicUrl))
            {
                ExportManager exportManager = new ExportManager(exportDto.SharePointPublicUrl, SpCredentials, exportDto);
                exportManager.CallTimerJob();
            }
        }

        /// <summary>
        /// Sends the content type's name, id and column mapping to the site collection at
        /// ProjectenSiteCollectionUrl. It is skipped when that URL is empty.
        /// </summary>
        private void SyncColumnsforSPFA(string CTName, string CTID, List<MIPropertyToSharePointColumnDto>columnToExport)
        {
            if (!string.IsNullOrEmpty(exportDto.ProjectenSiteCollectionUrl))
            {
                ExportManager exportManager = new ExportManager(exportDto.ProjectenSiteCollectionUrl, SpCredentials, exportDto);
                exportManager.SyncColumnsforSPFA(CTName, CTID, columnToExport);
            }
        }
    }
}
