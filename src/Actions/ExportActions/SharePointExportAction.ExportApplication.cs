/*
 * Reads an application's export settings into shared fields and the shared `exportDto`, then
 * exports the start point item once for each of its item-service relations. Application properties
 * fill the URLs and the online flag. A related settings item, found through a meta item relation,
 * fills the paths, list names, group lists and flags. A relation tree cached under the status id
 * decides which of the start point item's relations are processed, and
 * `FindOrderedItemServiceRelation` sets their order. A relation with a parent is exported only
 * when that parent item was already exported to the application, and its site URL gives the base
 * URL and subsite; a relation without a parent is exported from its service item with no parent or
 * site. The method reads and writes many class-level fields (`baseURL`, `startPointItem`,
 * `appExpLogs`, `bContentTypeAsPoint`, `dicDocumentSetContentType`, `currentItemServiceRelation`),
 * so `startPointItem` and the cached tree must be in place before it is called.
 */
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemMetaitemRelationActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.ItemServiceRelationActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Cache;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using static System.Net.WebRequestMethods;

namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        /// <summary>
        /// Returns the shared `exportCompletedSucessfully` flag. `appItemProperties` may be null or
        /// empty; in that case all settings loading is skipped and only the relation export runs.
        /// `statusId` selects the cached relation tree, and `bSingleItemExport` is passed on
        /// unchanged to `FindChildItemServiceRelation`.
        /// </summary>
        private bool StartPointExportApplication(Item applicationItem, bool bSingleItemExport, long statusId, List<ItemPropertyDto> appItemProperties)
        {
            // One try block covers both the settings loading and the export, so any exception from
            // either stops the rest of the method and falls through to the catch at the end.
            try
            {
                Logger.Info("StartPointExportApplication ApplicationItem:" + applicationItem.Name);
                // Nothing in this method sets the flag back to true, so the returned value is
                // whatever the export calls below leave in the shared field.
                exportCompletedSucessfully = false;
                if (appItemProperties != null && appItemProperties.Count > 0)
                {
                    // Property names are matched case-insensitively by lowering them, and the
                    // first match wins if a name appears more than once. A value of "true" in any
                    // letter case takes the service route and fills `serviceForbaseURL`; any other
                    // value reads `baseURL` directly from its own property.
                    if (appItemProperties.Where(p => p.Name.ToLower().Equals("getbaseurlfromservice")).FirstOrDefault().PropertyValueWord.ToLower().Equals("true"))
                    {
                        serviceForbaseURL = appItemProperties.Where(p => p.Name.ToLower().Equals("serviceforbaseurl")).FirstOrDefault().PropertyValueWord;

                    }
                    else
                    {
                        // This value can be overwritten later for each parent relation by
                        // `SetbaseURL` and the site URL check below.
                        baseURL = appItemProperties.Where(p => p.Name.ToLower().Equals("baseurl")).FirstOrDefault().PropertyValueWord;

                    }
                    // `adminURL` and `contentHubUrl` are read on both branches. They are kept in
                    // fields, and the content hub URL is also copied into `exportDto` for the
                    // export calls.
                    adminURL = appItemProperties.Where(p => p.Name.ToLower().Equals("adminurl")).FirstOrDefault().PropertyValueWord;


                    contentHubUrl = appItemProperties.Where(p => p.Name.ToLower().Equals("contenthuburl")).FirstOrDefault().PropertyValueWord;
                    exportDto.ContentHubUrl = contentHubUrl;
                    // Optional properties are looked up first and checked for null, so a missing
                    // one leaves the existing `exportDto` value as it was.
                    var sharePointPublicUrl = appItemProperties.Where(p => p.Name.ToLower().Equals("sharepointpublicurl")).FirstOrDefault();
                    if (sharePointPublicUrl != null)
                    {
                        exportDto.SharePointPublicUrl = sharePointPublicUrl.PropertyValueWord;
                    }

                    var isOnlineEnvironment = appItemProperties.Where(p => p.Name.ToLower().Equals("office365 cloud")).FirstOrDefault();
                    if (isOnlineEnvironment != null)
                    {
                        bool isOnlineEnv = false;
                        // `TryParse` accepts "true" or "false" in any letter case. Any other text,
                        // such as "yes", leaves `isOnlineEnv` false, so the DTO gets false rather
                        // than an error.
                        bool.TryParse(isOnlineEnvironment.PropertyValueWord, out isOnlineEnv);
                        exportDto.IsOnlineEnvironment = isOnlineEnv;
                    }

                    // Credentials are copied only when `authenticationInfo` was set before this
                    // call; otherwise the DTO keeps its earlier credentials.
                    if (authenticationInfo != null)
                    {
                        exportDto.UseName = authenticationInfo.UserName;
                        exportDto.Password = authenticationInfo.Password;
                        exportDto.Domain = authenticationInfo.Domain;
                        exportDto.UseApplication = authenticationInfo.UseApplication;
                    }

                    #region new approach getting Item Relation
                    MetaItem miApplication;
                    // The first meta item name is tried first and the second is used only when the
                    // first lookup returns null. If both return null, the whole settings section
                    // below is skipped.
                    miApplication = _metaItemRepository.GetMetaItemByName("CalnoLio", 24, 1, 1);
                    if (miApplication == null)
                    {
                        miApplication = _metaItemRepository.GetMetaItemByName("SinglePointSolution", 24, 1, 1);
                    }
                    if (miApplication != null)
                    {
                        // Fetches this application item's relations to items of the meta item
                        // found above. The related item holds the export settings.
                        var appToAssignedProjectsRelations = itemRelationAction.Get(new ItemRelationListRequest
                        {
                            ItemId = applicationItem.Id,
                            ToMetaItemId = miApplication.Id,
                            Culture = Culture
                        });
                        var ProjectsToAssignedProjectsDataRelations = appToAssignedProjectsRelations.ItemRelations.ToList();
                        if (ProjectsToAssignedProjectsDataRelations != null && ProjectsToAssignedProjectsDataRelations.Count > 0)
                        {
                            // A relation may point either way, so the end whose meta item is
                            // `miApplication` gives the settings item id. For example, if
                            // `FromMetaItemId` equals `miApplication.Id`, `FromItemId` is used;
                            // otherwise `ToItemId` is used. Only the first relation in the list is
                            // read.
                            int exportSettings = ProjectsToAssignedProjectsDataRelations[0].FromMetaItemId == miApplication.Id ?
                                ProjectsToAssignedProjectsDataRelations[0].FromItemId : ProjectsToAssignedProjectsDataRelations[0].ToItemId;
                            // The settings item's own properties are loaded by its id; the two
                            // false flags are passed as they stand.
                            var exportSettingProperties = itemPropertyAction.Get(new ItemPropertyListRequest { Id = exportSettings  }, false, false).ItemProperties.ToList();
                            if (exportSettingProperties != null && exportSettingProperties.Count > 0)
                            {
                                  
                                    // These five settings are read without a null check, unlike
                                    // the optional ones that follow.
                                    exportDto.ProjectsPath = exportSettingProperties.Where(p => p.Name.ToLower().Equals("projectspath")).FirstOrDefault().PropertyValueWord;
                                    exportDto.EnterpriseProjectType = exportSettingProperties.Where(p => p.Name.ToLower().Equals("enterpriseprojecttype")).FirstOrDefault().PropertyValueWord;

                                    exportDto.CasesLibName = exportSettingProperties.Where(p => p.Name.ToLower().Equals("caseslibname")).FirstOrDefault().PropertyValueWord;
                                    exportDto.EcrSiteUrl = exportSettingProperties.Where(p => p.Name.ToLower().Equals("ecrsiteurl")).FirstOrDefault().PropertyValueWord;
                                    exportDto.ZakenGuidsListName = exportSettingProperties.Where(p => p.Name.ToLower().Equals("zakenguidslistname")).FirstOrDefault().PropertyValueWord;
                                    var masterPageName = exportSettingProperties.Where(p => p.Name.ToLower().Equals("masterpagename")).FirstOrDefault();
                                    if (masterPageName != null)
                                    {
                                        exportDto.MasterPageName = masterPageName.PropertyValueWord;
                                    }
                                    var zaakWorkFlowName = exportSettingProperties.Where(p => p.Name.ToLower().Equals("zaakworkflow name")).FirstOrDefault();
                                    if (zaakWorkFlowName != null)
                                    {
                                        exportDto.ZaakWorkFlowName = zaakWorkFlowName.PropertyValueWord;
                                    }
                                    var lezenGroup = exportSettingProperties.Where(p => p.Name.ToLower().Equals("lezen group")).FirstOrDefault();
                                    if (lezenGroup != null)
                                    {
                                        // The group value is passed through
                                        // `GetValidatedItemPropertyName` and then split on commas.
                                        // For example, "groupA,groupB" becomes a two-entry list.
                                        // Spaces around the commas are kept, and an empty result
                                        // leaves `LezenGroup` unchanged.
                                        var name = GetValidatedItemPropertyName(lezenGroup, false, null);
                                        if (name.Length > 0)
                                        {
                                            exportDto.LezenGroup = name.Split(',').ToList();
                                        }
                                    }
                                    var bijdragenGroup = exportSettingProperties.Where(p => p.Name.ToLower().Equals("bijdragen group")).FirstOrDefault();
                                    if (bijdragenGroup != null)
                                    {
                                        // Handled the same way as the first group: validated name,
                                        // comma split, and left unset when empty.
                                        var name = GetValidatedItemPropertyName(bijdragenGroup, false, null);
                                        if (name.Length > 0)
                                        {
                                            exportDto.BijdragenGroup = name.Split(',').ToList();
                                        }
                                    }
                                    var volledigGroup = exportSettingProperties.Where(p => p.Name.ToLower().Equals("volledig beheer group")).FirstOrDefault();
                                    if (volledigGroup != null)
                                    {
                                        // Same validation and comma split as the other group
                                        // settings, stored in `VolledigGroup`.
                                        var name = GetValidatedItemPropertyName(volledigGroup, false, null);
                                        if (name.Length > 0)
                                        {
                                            exportDto.VolledigGroup = name.Split(',').ToList();
                                        }
                                    }
                                    var executeTimerJob = exportSettingProperties.Where(p => p.Name.ToLower().Equals("executetimerjob")).FirstOrDefault();
                                    if (executeTimerJob != null)
                                    {
                                        bool executeTimerJob1 = false;
                                        // Parsed like the online flag: text that is not "true" or
                                        // "false" gives false.
                                        bool.TryParse(executeTimerJob.PropertyValueWord, out executeTimerJob1);
                                        exportDto.ExecuteTimerJob = executeTimerJob1;
                                    }
                                    var contenttypeSubscriber = exportSettingProperties.Where(p => p.Name.ToLower().Equals("content type subscriber")).FirstOrDefault();
                                    if (contenttypeSubscriber != null)
                                    {
                                        // Subscriber names use the same validated, comma-separated
                                        // format as the group settings.
                                        var name = GetValidatedItemPropertyName(contenttypeSubscriber, false, null);
                                        if (name.Length > 0)
                                        {
                                            exportDto.ContenttypeSubscribers = name.Split(',').ToList();
                                        }
                                    }
                                    var showDocumentOnLibrary = exportSettingProperties.Where(p => p.Name.ToLower().Equals("showdocumentonlibrary")).FirstOrDefault();
                                    if (showDocumentOnLibrary != null)
                                    {
                                        bool showDocumentOnLibrary1 = false;
                                        // Unparsable text gives false here as well.
                                        bool.TryParse(showDocumentOnLibrary.PropertyValueWord, out showDocumentOnLibrary1);
                                        exportDto.ShowDocumentOnLibrary = showDocumentOnLibrary1;
                                    }
                                    var checklistCTName = exportSettingProperties.Where(p => p.Name.ToLower().Equals("checklistcontenttypename")).FirstOrDefault();
                                    if (checklistCTName != null)
                                    {
                                        exportDto.ChecklistCTName = checklistCTName.PropertyValueWord;
                                    }

                                    var planningListGroupColumnName = exportSettingProperties.Where(p => p.Name.ToLower().Equals("planninglistgroupcolumnname")).FirstOrDefault();
                                    if (planningListGroupColumnName != null)
                                    {
                                        exportDto.PlanningListGroupColumnName = planningListGroupColumnName.PropertyValueWord;
                                    }
                                    var ctCategoryMappingList = exportSettingProperties.Where(p => p.Name.ToLower().Equals("ctcategorymappinglist")).FirstOrDefault();
                                    if (ctCategoryMappingList != null)
                                    {
                                        // Both category mapping list names are trimmed, so stray
                                        // spaces around the value do not reach the export.
                                        exportDto.CTCategoryMappingList = ctCategoryMappingList.PropertyValueWord.Trim();
                                    }
                                    var columnCategoryMappingList = exportSettingProperties.Where(p => p.Name.ToLower().Equals("columncategorymappinglist")).FirstOrDefault();
                                    if (columnCategoryMappingList != null)
                                    {
                                        exportDto.ColumnCategoryMappingList = columnCategoryMappingList.PropertyValueWord.Trim();
                                    }

                                    var projectenSiteCollectionUrl = exportSettingProperties.Where(p => p.Name.ToLower().Equals("projectensitecollectionurl")).FirstOrDefault();
                                    if (projectenSiteCollectionUrl != null)
                                    {
                                        // Trimmed like the mapping list names.
                                        exportDto.ProjectenSiteCollectionUrl = projectenSiteCollectionUrl.PropertyValueWord.Trim();
                                    }


                                    var syncSiteList = exportSettingProperties.Where(p => p.Name.ToLower().Equals("syncsitelist")).FirstOrDefault();
                                    if (syncSiteList != null)
                                    {
                                        exportDto.SyncSiteList = syncSiteList.PropertyValueWord;
                                    }
                                    var syncSiteUrl = exportSettingProperties.Where(p => p.Name.ToLower().Equals("syncsiteurl")).FirstOrDefault();
                                    if (syncSiteUrl != null)
                                    {
                                        // The "syncsiteurl" setting is stored in `StartPortalUrl`,
                                        // not in a field named after the setting.
                                        exportDto.StartPortalUrl = syncSiteUrl.PropertyValueWord;
                                    }
                                
                            }
                        }
                    }


                    #endregion
                }

                List<ItemServiceRelationDto> itemServiceRelationDtos;
                List<ExportStatusDto> responseItems = new List<ExportStatusDto>();
                // The key is built from the status id, so each export run reads its own tree. For
                // example, status id 42 reads "ExportItemServiceRelationTree_42".
                var tempCacheKey = $"ExportItemServiceRelationTree_{statusId}";
                var icm = new CacheManager(new MemoryCacher());
                // The `as` cast gives null when the key is missing or holds another type. In that
                // case no relation is processed and the method returns the flag reset above.
                itemServiceRelationDtos = icm.GetValue(tempCacheKey) as List<ItemServiceRelationDto>;
                if (itemServiceRelationDtos != null && itemServiceRelationDtos.Count > 0)
                {
                    if (itemServiceRelationDtos != null && itemServiceRelationDtos.Count() >= 0)
                    {
                        // Walks the cached relations in ascending id order, and
                        // `FindChildItemServiceRelation` appends the matching relations for the
                        // start point item into `responseItems`.
                        foreach (var itemServiceRelationDto in itemServiceRelationDtos.OrderBy(i => i.Id))
                        {
                            FindChildItemServiceRelation(responseItems, itemServiceRelationDto, string.Empty, bSingleItemExport, startPointItem.Id, false);
                        }
                    }

                    // All item-service relations of the start point item are loaded from the
                    // repository and then narrowed by the tree result.
                    var itemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(startPointItem.Id).ToList();
                    if (itemServiceRelations != null)
                    {
                        // When the tree walk produced entries, only relations whose ids appear in
                        // `responseItems` are kept. When it produced none, every relation of the
                        // start point item is processed.
                        if (responseItems.Count > 0)
                        {
                            itemServiceRelations = itemServiceRelations.Where(s => responseItems.Any(w => w.ItemServiceRelationId == s.Id)).ToList();
                        }
                        // `FindOrderedItemServiceRelation` decides the processing order. `ToList`
                        // takes a copy before the loop starts.
                        var orderedIS = FindOrderedItemServiceRelation(itemServiceRelations);
                        foreach (var appRelToProcess in orderedIS.ToList())
                        {
                            // The shared current-relation field is set before any export call, so
                            // code run for this relation can read which relation it belongs to.
                            currentItemServiceRelation = appRelToProcess.Id;
                            // A relation with a parent is exported under a parent that must
                            // already be in the application. A relation without one starts a fresh
                            // export from its service item in the else branch.
                            if (appRelToProcess.ParentItemServiceId != null)
                            {
                                var parentItemServiceRelation = _itemServiceRelationRepository.GetById(appRelToProcess.ParentItemServiceId.Value);

                                // A parent relation that cannot be found gives id 0, which skips
                                // this relation without logging.
                                var parentItemId = parentItemServiceRelation?.ItemId ?? 0;

                                if (parentItemId > 0)
                                {
                                    var parentItem = itemAction.Get(new ItemActions.ItemRequestById
                                    {
                                        Id = parentItemId,
                                        IncludeChildItems = false,
                                        IncludeProperties = false
                                    }).Item;
                                    // The third argument is the grandparent's item id, or 0 when
                                    // the parent relation has no parent. A null result means no
                                    // export record was found for the parent in this application.
                                    var exportedToApp = IsItemExportedToApplication(parentItem, applicationItem,
                                        (parentItemServiceRelation.ParentItemServiceId == null ? 0 : _itemServiceRelationRepository.GetById(parentItemServiceRelation.ParentItemServiceId.Value).ItemId), null, false, null, parentItemServiceRelation?.ServiceId ?? 0);
                                    var isItemNotExported = false;
                                    if (exportedToApp == null)
                                    {
                                        isItemNotExported = true;
                                        var serviceProperties = itemPropertyAction.Get(new ItemPropertyListRequest
                                        {
                                            Id = parentItemServiceRelation.ServiceId
                                        }, false, false).ItemProperties;
                                        if (serviceProperties != null)
                                        {
                                            // This is a fallback for recursive services. When the
                                            // parent item has a parent of its own and the
                                            // service's `IsRecursive` property is "true" in any
                                            // case, the latest matching entry in `appExpLogs` is
                                            // used instead. For example, parent item 7 with parent
                                            // 3 under service 12 matches the last log entry with
                                            // child 7, parent 3 and service 12.
                                            if (parentItem.ParentId > 0 && serviceProperties.Any(obj => obj.Name == "IsRecursive" &&
                                            !string.IsNullOrEmpty(obj.PropertyValueWord) &&
                                            obj.PropertyValueWord.ToLowerInvariant() == "true"))
                                            {
                                                exportedToApp = appExpLogs.LastOrDefault(obj => obj.ItemIdChild != null && obj.ItemIdChild == parentItemId &&
                                                obj.ItemIdParent == parentItem.ParentId &&
                                                obj.ItemIdService != null &&
                                                parentItemServiceRelation.ServiceId == obj.ItemIdService);

                                                if (exportedToApp != null)
                                                {
                                                    isItemNotExported = false;
                                                }
                                            }
                                        }
                                    }
                                    // The relation is skipped, with a note in the export log, when
                                    // neither lookup found the parent as exported. Processing then
                                    // moves on to the next relation.
                                    if (isItemNotExported)
                                    {
                                        WriteToLogFile(exportLogFile,
                                            $"Export fail for Item : {startPointItem.Name}, because Parent : {parentItem.Name}");
                                        continue;
                                    }

                                    var serviceItemId = appRelToProcess.ServiceId;
                                    var itemMetaitemId = startPointItem.MetaItemId;
                                    // One export pass runs for each relation between the
                                    // relation's service and the start point item's meta item.
                                    var relaions = _itemMetaitemRelationRepository.GetRelationsByItemAndMetaitem(serviceItemId, itemMetaitemId).ToList();
                                    foreach (ItemMetaitemRelation iMetaItemR in relaions)
                                    {
                                        // This loads the parent relation's service item, with its
                                        // properties, to find the site the parent was exported to.
                                        var item = itemAction.Get(new ItemActions.ItemRequestById
                                        {
                                            Id = parentItemServiceRelation.ServiceId,
                                            IncludeChildItems = false,
                                            IncludeProperties = true
                                        }).Item;

                                        if (item != null)
                                        {
                                            var exportedSiteItem = FindSiteItem(item, exportedToApp, appExpLogs);
                                            {
                                                // `baseURL` is reset for every pass from the
                                                // parent's service item and export record before the
                                                // site URL is compared with it.
                                                baseURL = SetbaseURL(item, exportedToApp, appExpLogs).ResponseData;
                                                try
                                                {
                                                    var siteUrl = exportedSiteItem?.ResponseData;
                                                    if (!string.IsNullOrEmpty(siteUrl) && !siteUrl.Contains(baseURL))
                                                    {
                                                        var urlSplits = siteUrl.Split('/');
                                                        if (urlSplits.Count() > 3)
                                                        {
                                                            baseURL = siteUrl.Substring(0, siteUrl.IndexOf(urlSplits[urlSplits.Count() - 2]));
                                                        }
                                                        
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A failure while rebuilding the base is logged to
                                                    // both outputs, and the export continues with
                                                    // whatever `baseURL` holds at that point.
                                                    Logger.Error("Public url changes : ProcessItemsToExport ->", ex);
                                                    WriteToLogFile(exportLogFile, ex.Message);
                                                }
                                                // The subsite is the part of the site URL after
                                                // `baseURL`. Continuing the example, it is "x/y".
                                                // Without a site URL it is empty.
                                                var subsite = !string.IsNullOrEmpty(exportedSiteItem?.ResponseData) ? exportedSiteItem.ResponseData.Substring(baseURL.Length) : string.Empty;
                                                MetaItem metaItem = iMetaItemR.MetaItem;
                                                // The export starts from a list holding only the
                                                // start point item.
                                                List<ItemDto> items = new List<ItemDto>() { startPointItem };
                                                // The relation's own service is loaded with children
                                                // and properties; the earlier lookup loaded the
                                                // parent relation's service instead.
                                                var serviceItem = itemAction.Get(new ItemActions.ItemRequestById
                                                {
                                                    Id = appRelToProcess.ServiceId,
                                                    IncludeChildItems = true,
                                                    IncludeProperties = true
                                                }).Item;
                                                // The shared content-type flag is set per service
                                                // before `ProcessItemsToExport` runs. Its value is
                                                // true only when the service's `ConstUniqueKey`
                                                // property equals "ManageContentType", ignoring
                                                // case.
                                                if (string.Compare(GetItemPropertyValue(serviceItem, ConstUniqueKey), "ManageContentType", true) == 0)
                                                {
                                                    bContentTypeAsPoint = true;
                                                }
                                                else
                                                {
                                                    bContentTypeAsPoint = false;
                                                }
                                                // The parent's export record is passed twice, along
                                                // with the parent relation, the site item and the
                                                // subsite computed above.
                                                ProcessItemsToExport(items, parentItem, serviceItem,
                                                                        applicationItem, metaItem, iMetaItemR,
                                                                        exportedToApp, exportedSiteItem,
                                                                        parentItemServiceRelation, subsite,
                                                                        0, 0, false, exportedToApp, statusId);
                                                if (bContentTypeAsPoint)
                                                {
                                                    // The extra document content type pass runs only for
                                                    // services flagged just above, and it gets the same
                                                    // arguments as the item export.
                                                    ProcessDocumentCT(startPointItem, parentItem, serviceItem,
                                                                     applicationItem, metaItem, iMetaItemR,
                                                                     exportedToApp, exportedSiteItem,
                                                                     parentItemServiceRelation, subsite,
                                                                     0, 0, false, exportedToApp, statusId);
                                                }
                                                // Document set content types that the export
                                                // collected are applied after each pass, but only
                                                // when the dictionary has entries.
                                                if (dicDocumentSetContentType.Count > 0)
                                                {
                                                    ApplyContentTypeForDocumentSetContentType();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A root relation has no parent to check. Its service item is
                                // loaded with children and properties and used directly.
                                var appMapItem = itemAction.Get(new ItemActions.ItemRequestById
                                {
                                    Id = appRelToProcess.ServiceId,
                                    IncludeChildItems = true,
                                    IncludeProperties = true
                                }).Item;
                                if (appMapItem != null)
                                {
                                    //new instance of iteration  to start from instance based on service metaitem type
                                    foreach (ItemMetaitemRelation iMetaItemRn in _itemMetaitemRelationRepository.GetRelationsByItemAndMetaitem(appMapItem.Id, startPointItem.MetaItemId).ToList())
                                    {
                                        List<ItemDto> items = new List<ItemDto>() { startPointItem };
                                        MetaItem metaItem = iMetaItemRn.MetaItem;
                                        // With no parent there is no parent item, export record,
                                        // site or parent relation, so those arguments are null and
                                        // the subsite is empty.
                                        ProcessItemsToExport(items, null, appMapItem, applicationItem,
                                               metaItem, iMetaItemRn, null, null, null, string.Empty,
                                               0, 0, false, null, statusId);
                                        if (dicDocumentSetContentType.Count > 0)
                                        {
                                            // As in the parent branch, any collected document set
                                            // content types are applied after each pass.
                                            ApplyContentTypeForDocumentSetContentType();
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
                // Any exception thrown anywhere in the method is written to the logger and to the
                // export log file. The method then returns the current flag instead of rethrowing.
                Logger.Error("Export failed : StartPointExportApplication ->", ex);
                WriteToLogFile(exportLogFile, ex.Message);
            }

            return exportCompletedSucessfully;

        }

    }

}
