using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Library.SharePoint;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        #region Start processing.....
        /// <summary>
        /// Handles one item's columns for the service relation in relatedObject. parentExpLog must
        /// hold the content type's export log, because its ResponseData is dereferenced throughout.
        /// The method returns false on every path. Callers see the outcome through the application
        /// export logs it writes and the bExportCreatedCT and bExportNotRequired fields.
        /// </summary>
        private bool CreateSiteColumn(ItemDto item, MetaItem mappedMetaItem, ItemMetaitemRelation relatedObject,

            ApplicationExportLog parentExpLog, string serviceUniqueKey, 
            ItemDto serviceItem, Item applicationItem, ItemDto parentItem,string dynamicPart, int parentService)
        {
            // Any exception escaping the passes, including a failed Enum.Parse or a null Nullable
            // read further down, ends the whole method here and is only logged. Columns already
            // sent before the failure stay exported.
            try
            {
                WriteToLogFile(exportLogFile, $"Column are exporting");

                // Set only after a create or update result is logged, never for a delete. It
                // decides at the end whether the content type is published again.
                bool metaitempropertyserviceinsertstatus = false;
                // Declared outside both loops, so after the loops it holds the service object from
                // the last iteration that built one. The final publish step uses its BaseURL and
                // DynamicPart.
                ServiceInfo serviceInstance = null;

                // Reused by both passes and reset at the start of each iteration. It holds the
                // internal column name returned by SharePoint, or the name recorded in an earlier
                // export log.
                string siteColumnresult = string.Empty;

                // Collects one DTO per exported column from both passes. It is handed to
                // SyncColumnsforSPFA only once both passes have finished.
                List<MIPropertyToSharePointColumnDto> miPropDtoList = new List<MIPropertyToSharePointColumnDto>();

                // Loads every property of the item. The first pass matches each service relation
                // to one of these by MetaItemPropertyId.
                List<ItemPropertyDto> itemGeneralProperties = this.itemPropertyAction.Get(new ItemPropertyListRequest { Id = item.Id, GetAllProperties = true }).ItemProperties.ToList();
                // Service relations linking the item to the service in relatedObject.ItemId,
                // including their meta item property data. An empty result skips both passes and
                // leaves both bExport flags unset.
                List<ItemServiceRelation> itemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationByItemIdAndServiceIdWithMIProp(item.Id, relatedObject.ItemId).ToList();

                // Looks for the relation from the item to parentService. Its parenttype property,
                // if any, is used to find a parent item for the category sequence fallback further
                // down.
                ItemRelation itemRelation = _itemRelationRepository.GetItemRelationsByFromAndToItemIds(new List<int> { item.Id }, new List<int> { parentService }).FirstOrDefault();
                // Both stay at their defaults when there is no relation or no matching property. A
                // parentId of 0 then reaches the fallback lookup.
                string parenttype = string.Empty; int parentId = 0;
                if(itemRelation != null)
                {
                    // Only the first property whose meta item property is named parenttype is
                    // used. The loop breaks on it whether or not a value is found.
                    foreach (var prty in this.itemRelationPropertyAction.Get(new ItemRelationPropertyActions.ItemRelationPropertyListRequest { Id = itemRelation.Id, IsItemRelation = false }).ItemRelationProperties)
                    {
                        // The name is compared case-insensitively, so "ParentType" also matches.
                        if(prty != null && String.Compare(prty.ItemMetaItemProperty.Name, "parenttype", true) == 0)
                        {
                            // Takes the first selected value's name, else the first default
                            // object's name, else empty. For example, no selected values and a
                            // default object named "Plan" gives "Plan".
                            parenttype = prty.PropertyValueItems.Count > 0 ? prty.PropertyValueItems[0].Name : prty.ItemMetaItemProperty.DefaultObjectItems.Count > 0 ? prty.ItemMetaItemProperty.DefaultObjectItems[0].Name : string.Empty;
                            // An empty parenttype leaves parentId at 0.
                            if(string.IsNullOrEmpty(parenttype))
                            {
                                break;
                            }
                            // ItemIdParent of the first export log recorded for that parenttype.
                            // If there is none, FirstOrDefault gives 0.
                            parentId = (from obj in _appExportLogRepository.GetMetaItemPropertyExportLog(parenttype).ToList() select obj.ItemIdParent).FirstOrDefault();
                            break;
                        }
                    }
                }

                // A non-positive result skips the first lookup, so the list is filled only by the
                // fallback below.
                int parentMetaItemId = this.VerifyAndGetMetaItemId(mappedMetaItem.Id);
                List<PropertyCategorySequence> propCatSeqList = new List<PropertyCategorySequence>();
                if (parentMetaItemId > 0)
                {
                    // Category sequences defined for this item under the verified meta item.
                    propCatSeqList = this._propertyCategorySequenceRepository.GetPropertyByMetaItemIdAndItemId(parentMetaItemId, item.Id).ToList();
                }
                // Incase of canvas, category sequence is only Item Level, that too under tab. hence using the service's metaitem id and item id.
                if (propCatSeqList.Count == 0)
                {
                    // The same lookup with the parent item found through parenttype. With parentId
                    // 0 it uses item id 0.
                    propCatSeqList = this._propertyCategorySequenceRepository.GetPropertyByMetaItemIdAndItemId(parentMetaItemId, parentId).ToList();
                }
                // Both passes run only when at least one service relation exists.
                if (itemGeneralProperties != null && itemServiceRelations.Count > 0)
                {
                    //get the all service relation object and create csom object from it
                    if (itemServiceRelations.Count > 0)
                    {
                        // First pass: one site column per service relation that has a matching
                        // item property. Relations without a match are skipped silently.
                        foreach (var metaItemProperty in itemServiceRelations)
                        { 
                            // Cleared so that a result from the previous relation cannot be
                            // mistaken for this one's.
                            siteColumnresult = string.Empty;

                            // MetaItemPropertyId.Value throws for a relation with no property id,
                            // and the outer catch then ends the whole method.
                            var itemProp = itemGeneralProperties.Where(obj => obj.MetaItemPropertyId == metaItemProperty.MetaItemPropertyId.Value).FirstOrDefault();
                            if (itemProp != null)
                            {
                                var mpro = itemProp.MetaItemProperty;

                                // Overload taking the meta item property. appExportLog is the
                                // earlier export log for this column when one exists, and null
                                // otherwise; the checks below handle both cases.
                                serviceInstance = CreateServiceObject(item,mpro, serviceItem, applicationItem, parentItem, out ApplicationExportLog appExportLog, parentExpLog, dynamicPart);

                                if (serviceInstance != null)
                                {
                                    // create site object

                                    // Method decides the type of Service
                                    string serviceType = GetItemPropertyValue(serviceInstance.ServiceItem, "Type").ToLower();
                                    // An empty Type keeps the serviceType that CreateServiceObject
                                    // already set.
                                    if (!string.IsNullOrEmpty(serviceType))
                                    {
                                        // The lowered Type value replaces the service type. The
                                        // comparisons below ignore case anyway.
                                        serviceInstance.serviceType = serviceType;
                                    }
                                    // Column operations default to the content hub URL. Only the
                                    // site collection branch below replaces it.
                                    var appUrl = exportDto.ContentHubUrl;

                                    // && binds tighter than ||, so this reads as (create, and the
                                    // parent content type log says publishedToHub) or (update, and
                                    // this column's own log says publishedToHub). Create looks at
                                    // the parent log because the column has no log of its own yet.
                                    if (String.Compare(serviceInstance.serviceType, "create", true) == 0 && parentExpLog != null && parentExpLog.ResponseData2 != null && parentExpLog.ResponseData2 == "publishedToHub" || 
                                        (String.Compare(serviceInstance.serviceType, "update", true) == 0 && appExportLog != null && appExportLog.ResponseData2 != null && appExportLog.ResponseData2 == "publishedToHub"))
                                    {
                                        // Points the service call at the content hub. appUrl
                                        // already holds that URL.
                                        setContentHubURLasServiceURL(serviceInstance);

                                        // Recorded in a shared field so that later steps know
                                        // where this column was published.
                                        publishedToHubResult = "publishedToHub";
                                    }
                                    else if (String.Compare(serviceInstance.serviceType, "create", true) == 0 && parentExpLog != null && parentExpLog.ResponseData2 != null && parentExpLog.ResponseData2 == "publishedToSiteCollection" || 
                                        (String.Compare(serviceInstance.serviceType, "update", true) == 0 && appExportLog != null && appExportLog.ResponseData2 != null && appExportLog.ResponseData2 == "publishedToSiteCollection"))
                                    {
                                        // The returned URL becomes appUrl, so
                                        // ApplyColumnOnContentType and UpdateExtraColumnField
                                        // below target the site collection.
                                        appUrl = setSiteCollectionURLasServiceURL(serviceInstance, true);

                                        publishedToHubResult = "publishedToSiteCollection";
                                    }

                                    // Only create checks for an existing column. An update always
                                    // builds and sends new XML below.
                                    if (String.Compare(serviceInstance.serviceType, "create", true) == 0)
                                    {
                                        // when service type is publishtov2 and published content type already published as part of item.
                                        siteColumnresult = this.GetContentTypeColumnResponseAlreadyPublishedInHub(item, appExportLog, serviceInstance, mpro.Id, false);

                                        // A column that already exists is attached to the content
                                        // type instead of being created again. The non-empty
                                        // result then skips the build step below.
                                        if(!string.IsNullOrEmpty(siteColumnresult))
                                        {
                                            // ExportManager is built on appUrl, which is the hub
                                            // by default or the site collection after the branch
                                            // above.
                                            var cmManager = new ExportManager(appUrl, SpCredentials, exportDto);
                                            WriteToLogFile(exportLogFile, $"Update extra information for column: {mpro.Name}");
                                            // parentExpLog.ResponseData identifies the content
                                            // type the column is attached to.
                                            cmManager.ApplyColumnOnContentType(siteColumnresult, parentExpLog.ResponseData, appUrl);

                                            // Each flag comes from the first entry in PropertyJSON
                                            // and is false when the list is empty. The same JSON
                                            // is parsed once for each flag.
                                            var ishiddenFlag = false; ishiddenFlag = this.GetDtoListObject<PropertyJsonDto>(metaItemProperty.PropertyJSON).Select(w => w.IsHiddenColumn).FirstOrDefault();
                                            var requiredFlag = false; requiredFlag = this.GetDtoListObject<PropertyJsonDto>(metaItemProperty.PropertyJSON).Select(w => w.IsRequiredColumn).FirstOrDefault();
                                            // Extra field settings are sent only when at least one
                                            // of hidden, required or inherited is true.
                                            if (ishiddenFlag || requiredFlag || metaItemProperty.IsInheritedColumn) 
                                            { 
                                                cmManager.UpdateExtraColumnField(siteColumnresult, parentExpLog.ResponseData, ishiddenFlag, requiredFlag, metaItemProperty.IsInheritedColumn, exportDto); 
                                            }                                            
                                        }
                                    }

                                    // Builds and sends a new column definition when none was found
                                    // above, including every update.
                                    if (string.IsNullOrEmpty(siteColumnresult))
                                    {
                                        // The internal name is the meta item property's name. The
                                        // display name comes from the validated item property.
                                        var columnName = mpro.Name;
                                        var columnDisplayName = itemProp != null ? GetValidatedItemPropertyName(itemProp) : string.Empty;
                                        var columnType = string.Empty;
                                        var columnCustomXml = string.Empty;
                                        var dataType = MetaItemPropertyValueType.None;
                                        if (mpro != null)
                                        {
                                            // The text is matched case-insensitively against the
                                            // enum. Text that is not an enum member throws and
                                            // ends the method through the outer catch.
                                            dataType = (MetaItemPropertyValueType)Enum.Parse(typeof(MetaItemPropertyValueType), mpro.ValueType, true);
                                            // Maps the value type to a SharePoint field type. For
                                            // example, Date gives "DateTime", FreeValueMultiLine
                                            // and MultiLineEditor give "Note", Hyperlink and URL
                                            // give "URL", and any unlisted type gives "Text".
                                            switch (dataType)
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
                                                case MetaItemPropertyValueType.Object:
                                                    columnType = "Choice";
                                                    // Choice values are the names of the first-level
                                                    // items of the value meta item. Names are
                                                    // XML-escaped and concatenated. For example,
                                                    // items "A" and "B" give
                                                    // "<CHOICES><CHOICE>A</CHOICE><CHOICE>B</CHOICE></CHOICES>".
                                                    columnCustomXml = "<CHOICES>";
                                                    // Without a value meta item, the XML stays
                                                    // "<CHOICES></CHOICES>" with no choices.
                                                    if (mpro.ValueMetaItemId != null)
                                                    {
                                                        // Only first-level items become choices; their
                                                        // children are not listed.
                                                        var firstLevelItems = this.itemAction.Get(new FirstLevelItemListByMetaItemRequest { Id = mpro.ValueMetaItemId.Value }).Items;
                                                        if (firstLevelItems != null && firstLevelItems.Count > 0)
                                                        {
                                                            foreach (var choices in firstLevelItems)
                                                            {
                                                                columnCustomXml += "<CHOICE>" + System.Security.SecurityElement.Escape(choices.Name) + "</CHOICE>";
                                                            }
                                                        }
                                                    }
                                                    columnCustomXml += "</CHOICES>";
                                                    break;
                                                case MetaItemPropertyValueType.ObjectMultiSelect:
                                                    // Builds the same choice XML as the Choice case, but
                                                    // the field type lets the user pick several values.
                                                    columnType = "MultiChoice";
                                                    columnCustomXml = "<CHOICES>";
                                                    if (mpro.ValueMetaItemId != null)
                                                    {
                                                        var firstLevelItems = this.itemAction.Get(new FirstLevelItemListByMetaItemRequest { Id = mpro.ValueMetaItemId.Value }).Items;
                                                        if (firstLevelItems != null && firstLevelItems.Count > 0)
                                                        {
                                                            foreach (var choices in firstLevelItems)
                                                            {
                                                                columnCustomXml += "<CHOICE>" + System.Security.SecurityElement.Escape(choices.Name) + "</CHOICE>";
                                                            }
                                                        }
                                                    }
                                                    columnCustomXml += "</CHOICES>";
                                                    break;
                                                // User and UserMulti need no custom XML.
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
                                                    // Choices are built the same way as for Choice and
                                                    // MultiChoice.
                                                    columnType = "OutcomeChoice";
                                                    columnCustomXml = "<CHOICES>";
                                                    if (mpro.ValueMetaItemId != null)
                                                    {
                                                        var firstLevelItems = this.itemAction.Get(new FirstLevelItemListByMetaItemRequest { Id = mpro.ValueMetaItemId.Value }).Items;
                                                        if (firstLevelItems != null && firstLevelItems.Count > 0)
                                                        {
                                                            foreach (var choices in firstLevelItems)
                                                            {
                                                                columnCustomXml += "<CHOICE>" + System.Security.SecurityElement.Escape(choices.Name) + "</CHOICE>";
                                                            }
                                                        }
                                                    }
                                                    columnCustomXml += "</CHOICES>";
                                                    break;
                                                case MetaItemPropertyValueType.SharePointColumn:
                                                    // The value type's name is passed through unchanged
                                                    // as the field type.
                                                    columnType = "SharePointColumn";
                                                    break;
                                                default:
                                                    columnType = "Text";
                                                    break;
                                            }
                                        }

                                        // create csom object
                                        XElement createSiteColumn = GetXmlForCreateSiteColumn(serviceInstance.serviceType, appExportLog, mpro.Name, columnDisplayName, columnName, columnType, parentExpLog.ResponseData, mpro.CategoryName, columnCustomXml, dataType.ToString(), metaItemProperty.PropertyJSON, metaItemProperty.IsInheritedColumn, mpro.Description ,mpro.ShortName);
                                        // Stored in a shared field just before the CSOM call,
                                        // naming the relation whose column is being sent.
                                        currentItemServiceRelation = metaItemProperty.Id;

                                        // For an update, the column counts as changed if its
                                        // validated word changed. Otherwise the export log is
                                        // compared with the relation through IsUpdatedForExport.
                                        if (String.Compare(serviceInstance.serviceType, "update", true) == 0)
                                        {
                                            // This field is read again at the no-result branch
                                            // further down, which refreshes the log when nothing
                                            // changed.
                                            this.isUpdatedForExport = this.IsMetaItemPropertyValidatedWordUpdated(mpro, appExportLog);
                                            if (this.isUpdatedForExport == false && appExportLog != null)
                                                if (this.IsUpdatedForExport(appExportLog, metaItemProperty))
                                                    this.isUpdatedForExport = true;
                                        }

                                        // Logs the service method together with the item and
                                        // column names.
                                        WriteToLogFile(exportLogFile, string.Format("Service : {0}, Item : {1}, Column : {2}", serviceInstance.MethodName, item.Name, mpro.Name));
                                        // read result and create application log.
                                        siteColumnresult = createSiteColumn == null ? string.Empty : this.InvokeCSOMMethod(serviceInstance, serviceUniqueKey, createSiteColumn);
                                    }

                                    // A non-empty result means SharePoint returned an internal
                                    // name, either from an existing hub column or from the CSOM
                                    // call.
                                    if (!string.IsNullOrEmpty(siteColumnresult))
                                    {
                                        // Create Application Export Log.                                         
                                        ExportStatus exportStatus = ExportStatus.None;

                                        // Turns the service type into an export status. An
                                        // unrecognised type is logged as Created.
                                        switch (serviceInstance.serviceType.ToLower())
                                        {
                                            case "create":
                                                exportStatus = ExportStatus.Created;
                                                break;
                                            case "update":
                                                exportStatus = ExportStatus.Updated;
                                                break;
                                            case "delete":
                                                exportStatus = ExportStatus.Deleted;
                                                break;
                                            default:
                                                exportStatus = ExportStatus.Created;
                                                break;
                                        }

                                        if (exportStatus == ExportStatus.Created)
                                        {
                                            // A new log row is written for the column, recording
                                            // the meta item property and its PropertyJSON.
                                            WriteApplicationLog(null, applicationItem, parentItem, parentExpLog, siteColumnresult, string.Empty, exportStatus, serviceItem, mpro, metaItemProperty.PropertyJSON);
                                            metaitempropertyserviceinsertstatus = true;
                                        }
                                        else if (exportStatus == ExportStatus.Updated)
                                        {
                                            // An update changes the status of the existing log,
                                            // which appExportLog supplies.
                                            WriteApplicationUpdateStatusLog(appExportLog, exportStatus);
                                            metaitempropertyserviceinsertstatus = true;
                                        }
                                        else if (exportStatus == ExportStatus.Deleted)
                                        {
                                            // Deleted leaves the insert flag unset, so a delete
                                            // alone does not cause the content type to be
                                            // published again.
                                            WriteApplicationDeleteStatusLog(appExportLog, exportStatus);
                                        }
                                    }
                                    else
                                    {
                                        // Without a result, the internal name from the earlier
                                        // export log is reused so the SPFA DTO below can still be
                                        // built.
                                        if (appExportLog != null)
                                        {
                                            siteColumnresult = appExportLog.ResponseData;
                                            if(String.Compare(serviceInstance.serviceType, "update", true) == 0 && this.isUpdatedForExport == false)
                                            {
                                                // Update the expot log timestamp to make this column to sync during the next export if its updated.
                                                appExportLog.PropertyJSON = metaItemProperty.PropertyJSON;
                                                WriteApplicationUpdateStatusLog(appExportLog, ExportStatus.Updated);
                                            }
                                        }
                                    }

                                    // SPFA DTO failures are logged per column and do not stop the
                                    // loop.
                                    try
                                    {
                                        // Columns are collected for SPFA only when that export is
                                        // switched on and an internal name is known.
                                        if (bExportColumnForSPFA && !string.IsNullOrEmpty(siteColumnresult))
                                        {
                                            var miPropDto = new MIPropertyToSharePointColumnDto();
                                            miPropDto.Name = mpro.Name;
                                            // InternalName is the SharePoint result, not the
                                            // property name.
                                            miPropDto.InternalName = siteColumnresult;
                                            miPropDto.CategoryName = mpro.CategoryName;
                                            // Without PropertyJSON the DTO keeps default flags and
                                            // sequences.
                                            if (!string.IsNullOrEmpty(metaItemProperty.PropertyJSON))
                                            {
                                                miPropDto.IsHiddenColumn = this.GetDtoListObject<PropertyJsonDto>(metaItemProperty.PropertyJSON).Select(w => w.IsHiddenColumn).FirstOrDefault();
                                                miPropDto.EditFormDisableColumn = this.GetDtoListObject<PropertyJsonDto>(metaItemProperty.PropertyJSON).Select(w => w.EditFormDisableColumn).FirstOrDefault();
                                                miPropDto.Sequence = this.GetDtoListObject<PropertyJsonDto>(metaItemProperty.PropertyJSON).Select(w => w.Sequence).FirstOrDefault();
                                                // A sequence of 0 falls back to the sequence stored
                                                // on another column service relation for this item
                                                // and property.
                                                if (miPropDto.Sequence == 0)
                                                {
                                                    var idNew = _itemServiceRelationRepository.GetColumnItemServiceRelations(item.Id, metaItemProperty.Id, 0, false).FirstOrDefault();
                                                    if (idNew != null)
                                                    {
                                                        miPropDto.Sequence = this.GetDtoListObject<PropertyJsonDto>(idNew.PropertyJSON).Select(w => w.Sequence).FirstOrDefault();
                                                    }
                                                }                                         
                                                // When no sequence row has this category, the
                                                // property's own category sequence is used.
                                                miPropDto.CategorySequence = (propCatSeqList.Any(seq => seq.CategoryId == mpro.CategoryId) && mpro.CategoryId != null) ? propCatSeqList.Where(obj => obj.CategoryId == mpro.CategoryId).FirstOrDefault().Sequence : mpro.CategorySequence;
                                            }
                                            miPropDtoList.Add(miPropDto);
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        // The message names the SPFA step, while the outer catch
                                        // names CreateSiteColumn.
                                        Logger.Error("Export failed : ExecuteSyncColumnForSPFA ->", exc);
                                    }
                                }
                            }
                        }
                        // Get All parent column service relations which are created for columns from column library and remaining all for validated words
                        var allItemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(serviceItem.Id, null, item.Id).ToList();
                        // Second pass: relations that point to a related item or meta item rather
                        // than to one of the item's properties.
                        if (allItemServiceRelations != null && allItemServiceRelations.Count > 0)
                        {
                            // Ex : Stations and multiple stations, Plans and ... 
                            foreach (var itemServiceRelation in allItemServiceRelations.Where(obj => obj.RelatedItemId.HasValue))
                            {
                                // Cleared for each relation, as in the first pass.
                                siteColumnresult = string.Empty;

                                var baseObjName = string.Empty;
                                ApplicationExportLog appExportLog;
     
                                // The IsMetaitem flag in PropertyJSON decides whether
                                // RelatedItemId names a meta item or an item.
                                var isMetaItemObj = false; isMetaItemObj = this.GetDtoListObject<PropertyJsonDto>(itemServiceRelation.PropertyJSON).Select(w => w.IsMetaitem).FirstOrDefault();
                                var obj = new ItemDto();
                                if (isMetaItemObj)
                                {
                                    // Child meta items are loaded too, because the first child's
                                    // name goes into the description.
                                    var childMetaItem = this.metaItemAction.Get(new MetaItemActions.MetaItemRequest { Id = itemServiceRelation.RelatedItemId.Value, IncludeChildMetaItems = true }).MetaItem;
                                    if (childMetaItem != null)
                                    {
                                        // The meta item is wrapped as an ItemDto. It has no
                                        // ItemProperties, so its column gets no customization XML.
                                        obj = new ItemDto { Id = childMetaItem.Id, Name = childMetaItem.Name, Status = childMetaItem.Status };
                                        // ParentId.Value throws for a meta item without a parent,
                                        // which ends the method through the outer catch.
                                        var parMetaItem = this.metaItemAction.Get(new MetaItemActions.MetaItemRequest { Id = childMetaItem.ParentId.Value}).MetaItem;
                                        if(parMetaItem != null)
                                        {
                                            // For example, parent "P" and first child "C" give
                                            // "Parent:P, Child:C". A child alone gives "Child:C".
                                            // The result is passed to the column XML builder later
                                            // on.
                                            baseObjName = "Parent:" + parMetaItem.Name;
                                        }
                                        if(childMetaItem.ChildMetaItems != null && childMetaItem.ChildMetaItems.Count > 0)
                                        {
                                            if (baseObjName.Length > 0)
                                            {
                                                baseObjName += ", Child:" + childMetaItem.ChildMetaItems[0].Name;
                                            }
                                            else
                                            {
                                                baseObjName = "Child:" + childMetaItem.ChildMetaItems[0].Name;
                                            }
                                        }
                                        obj.Description = baseObjName;
                                    }
                                }
                                else
                                {
                                    // The item is loaded with its properties, which become the
                                    // customization XML below.
                                    obj = this.itemAction.Get(new ItemRequestById { Id = itemServiceRelation.RelatedItemId.Value, IncludeProperties = true }).Item;
                                }

                                if (obj != null)
                                {
                                    // Overload taking the related object without a meta item
                                    // property. Its final argument here is false.
                                    serviceInstance = CreateServiceObject(obj, serviceItem, applicationItem, parentItem, out appExportLog, parentExpLog, dynamicPart, false);
                                    // As in the first pass, the hub URL is the default target.
                                    var appUrl = exportDto.ContentHubUrl;

                                    if (serviceInstance != null)
                                    {
                                        // create site object

                                        // Method decides the type of Service
                                        string serviceType = GetItemPropertyValue(serviceInstance.ServiceItem, "Type").ToLower();
                                        // An empty Type keeps the service type set by
                                        // CreateServiceObject.
                                        if (!string.IsNullOrEmpty(serviceType))
                                        {
                                            serviceInstance.serviceType = serviceType;
                                        }

                                        // Same grouping as the first pass: create is decided by
                                        // the parent content type log, update by this column's own
                                        // log.
                                        if (String.Compare(serviceInstance.serviceType, "create", true) == 0 && parentExpLog != null && parentExpLog.ResponseData2 != null && parentExpLog.ResponseData2 == "publishedToHub" ||
                                            (String.Compare(serviceInstance.serviceType, "update", true) == 0 && appExportLog != null && appExportLog.ResponseData2 != null && appExportLog.ResponseData2 == "publishedToHub"))
                                        {
                                            // Points the service call at the content hub.
                                            setContentHubURLasServiceURL(serviceInstance);

                                            publishedToHubResult = "publishedToHub";
                                        }
                                        else if (String.Compare(serviceInstance.serviceType, "create", true) == 0 && parentExpLog != null && parentExpLog.ResponseData2 != null && parentExpLog.ResponseData2 == "publishedToSiteCollection" ||
                                            (String.Compare(serviceInstance.serviceType, "update", true) == 0 && appExportLog != null && appExportLog.ResponseData2 != null && appExportLog.ResponseData2 == "publishedToSiteCollection"))
                                        {
                                            // The returned URL is kept so extra field updates in
                                            // this pass go to the site collection.
                                            appUrl = setSiteCollectionURLasServiceURL(serviceInstance, true);

                                            publishedToHubResult = "publishedToSiteCollection";
                                        }

                                        // Only create checks for a column already in the hub.
                                        if (String.Compare(serviceInstance.serviceType, "create", true) == 0)
                                        {
                                            // when service type is publishtov2 and published content type already published as part of item.
                                            siteColumnresult = this.GetContentTypeColumnResponseAlreadyPublishedInHub(item, appExportLog, serviceInstance, obj.Id, true);

                                            // Unlike the first pass, the flags are read even when no
                                            // existing column was found; the update needs a name.
                                            var ishiddenFlag = false; ishiddenFlag = this.GetDtoListObject<PropertyJsonDto>(itemServiceRelation.PropertyJSON).Select(w => w.IsHiddenColumn).FirstOrDefault();
                                            var requiredFlag = false; requiredFlag = this.GetDtoListObject<PropertyJsonDto>(itemServiceRelation.PropertyJSON).Select(w => w.IsRequiredColumn).FirstOrDefault();
                                            // Unlike the first pass, an existing column is not
                                            // attached with ApplyColumnOnContentType. Only the
                                            // extra field settings are sent.
                                            if (!string.IsNullOrEmpty(siteColumnresult) && (ishiddenFlag || requiredFlag || itemServiceRelation.IsInheritedColumn))
                                            {
                                                // The manager is built only when there is something
                                                // to update, and it uses appUrl as chosen above.
                                                ExportManager sMngr = new ExportManager(appUrl, SpCredentials, exportDto);
                                                WriteToLogFile(exportLogFile, $"Update extra information for column: {obj.Name}");
                                                sMngr.UpdateExtraColumnField(siteColumnresult, parentExpLog.ResponseData, ishiddenFlag, requiredFlag, itemServiceRelation.IsInheritedColumn, exportDto);
                                            }
                                        }

                                        // A meta item uses its own name, while an item uses its
                                        // validated name. The name is also used for the SPFA DTO.
                                        var columnName = isMetaItemObj ? obj.Name : GetValidatedItemName(obj);
                                        if (string.IsNullOrEmpty(siteColumnresult))
                                        {
                                            // Whitespace is removed, so "Test Plan A" becomes
                                            // "TestPlanA". This value fills the argument slot
                                            // where the first pass passes the property name, and
                                            // the display-name slot is left empty.
                                            var columnDisplayName = System.Text.RegularExpressions.Regex.Replace(columnName, @"\s+", "");

                                            // An empty name sends nothing and leaves
                                            // siteColumnresult empty.
                                            if (!string.IsNullOrEmpty(columnName))
                                            {
                                                // A fixed type for these columns. It also becomes
                                                // the data type passed below when the object is an
                                                // item.
                                                var columnType = "SV Custom Column";

                                                var columnCustomXml = string.Empty;
                                                // Without properties the custom XML stays empty.
                                                if (obj.ItemProperties != null && obj.ItemProperties.Count > 0)
                                                {
                                                    // If no property has a word value, the XML is just
                                                    // "<Customization><ArrayOfProperty></ArrayOfProperty></Customization>".
                                                    columnCustomXml = "<Customization><ArrayOfProperty>";

                                                    // Only properties that have a word value are
                                                    // written. Names and values are XML-escaped before
                                                    // they are concatenated.
                                                    foreach (var prop in obj.ItemProperties.Where(obj => !string.IsNullOrEmpty(obj.PropertyValueWord)))
                                                    {
                                                        // The property's short name becomes the Name
                                                        // element.
                                                        var customName = prop.MetaItemProperty.ShortName;
                                                        var customValue = GetValidatedItemPropertyName(prop);
                                                        // This is to set an attribute that is used to validate the object message sent with these exported columns
                                                        columnCustomXml += "<Property><Name>" + System.Security.SecurityElement.Escape(customName) + "</Name><Value xmlns:q2=\"http://www.w3.org/2001/XMLSchema\" p4:type=\"q2:string\" xmlns:p4=\"http://www.w3.org/2001/XMLSchema-instance\">" + System.Security.SecurityElement.Escape(customValue) + @"</Value></Property>";
                                                    }
                                                    // Closes the wrapper opened above, even when no
                                                    // Property element was written.
                                                    columnCustomXml += "</ArrayOfProperty></Customization>";                                                    
                                                }
 
                                                // For example, a meta item sends "SharePointColumn"
                                                // and an item sends "SV Custom Column".
                                                var dataType = isMetaItemObj ? MetaItemPropertyValueType.SharePointColumn.ToString() : columnType;
                                                
                                                // create csom object
                                                XElement createSiteColumnForSV = GetXmlForCreateSiteColumn(serviceInstance.serviceType, appExportLog, columnName, string.Empty, columnDisplayName, obj.SignificantName, parentExpLog.ResponseData, "Generieke SinglePoint kolommen", columnCustomXml, dataType, itemServiceRelation.PropertyJSON, itemServiceRelation.IsInheritedColumn, baseObjName, string.Empty);
                                                // Shared field, set just before the CSOM call as in
                                                // the first pass.
                                                currentItemServiceRelation = itemServiceRelation.Id;

                                                if (String.Compare(serviceInstance.serviceType, "update", true) == 0)
                                                {
                                                    // A meta item column always counts as updated. An
                                                    // item counts as updated if its validated name
                                                    // changed or if IsUpdatedForExport reports a change.
                                                    this.isUpdatedForExport = isMetaItemObj ? true : IsItemValidatedNameUpdated(obj, appExportLog);
                                                    if (this.isUpdatedForExport == false && appExportLog != null)
                                                        if (this.IsUpdatedForExport(appExportLog, itemServiceRelation))
                                                            this.isUpdatedForExport = true;
                                                }

                                                // Logs the service method together with the item and
                                                // related object names.
                                                WriteToLogFile(exportLogFile, string.Format("Service : {0}, Item : {1}, Column : {2}", serviceInstance.MethodName, item.Name, obj.Name));

                                                // read result and create application log.
                                                siteColumnresult = createSiteColumnForSV == null ? string.Empty : this.InvokeCSOMMethod(serviceInstance, serviceUniqueKey, createSiteColumnForSV);
                                            }
                                        }

                                        // Status handling matches the first pass, with any
                                        // unrecognised type logged as Created.
                                        if (!string.IsNullOrEmpty(siteColumnresult))
                                        {
                                            // Create Application Export Log. 

                                            ExportStatus exportStatus = ExportStatus.None;

                                            switch (serviceInstance.serviceType.ToLower())
                                            {
                                                case "create":
                                                    exportStatus = ExportStatus.Created;
                                                    break;
                                                case "update":
                                                    exportStatus = ExportStatus.Updated;
                                                    break;
                                                case "delete":
                                                    exportStatus = ExportStatus.Deleted;
                                                    break;
                                                default:
                                                    exportStatus = ExportStatus.Created;
                                                    break;
                                            }

                                            if (exportStatus == ExportStatus.Created)
                                            {                                                
                                                // This log row records the related object and passes
                                                // no meta item property, unlike the first pass.
                                                this.WriteApplicationLog(obj, applicationItem, parentItem, parentExpLog, siteColumnresult, string.Empty, exportStatus, serviceItem, null, itemServiceRelation.PropertyJSON);
                                                metaitempropertyserviceinsertstatus = true;
                                            }
                                            else if (exportStatus == ExportStatus.Updated)
                                            {                                                
                                                // An update changes the status of this column's
                                                // existing log.
                                                this.WriteApplicationUpdateStatusLog(appExportLog, exportStatus);
                                                metaitempropertyserviceinsertstatus = true;
                                            }
                                            else if (exportStatus == ExportStatus.Deleted)
                                            {
                                                // A delete does not set the insert flag.
                                                this.WriteApplicationDeleteStatusLog(appExportLog, exportStatus);
                                            }
                                        }
                                        else
                                        {
                                            // Falls back to the earlier internal name, so the SPFA
                                            // DTO can still be built.
                                            if (appExportLog != null)
                                            {
                                                siteColumnresult = appExportLog.ResponseData;
                                                if(String.Compare(serviceInstance.serviceType, "update", true) == 0 && this.isUpdatedForExport == false)
                                                {                                                    
                                                    // An unchanged update copies the current
                                                    // PropertyJSON into the log and writes it back as
                                                    // Updated.
                                                    appExportLog.PropertyJSON = itemServiceRelation.PropertyJSON;
                                                    WriteApplicationUpdateStatusLog(appExportLog, ExportStatus.Updated);
                                                }
                                            }
                                        }

                                        try
                                        {
                                            // Collected only when SPFA export is on and an
                                            // internal name is known.
                                            if (bExportColumnForSPFA && !string.IsNullOrEmpty(siteColumnresult))
                                            {
                                                var miPropDto = new MIPropertyToSharePointColumnDto();
                                                miPropDto.Name = columnName;
                                                miPropDto.InternalName = siteColumnresult;
                                                // The default category name is replaced when a
                                                // category item is found below.
                                                miPropDto.CategoryName = "SV Custom Column";
                                                // Looks up the column service relation by related
                                                // item id rather than by property id. It is fetched
                                                // even when PropertyJSON is empty.
                                                var itemServiceRelationNew = _itemServiceRelationRepository.GetColumnItemServiceRelations(item.Id, 0, itemServiceRelation.RelatedItemId.Value, true).FirstOrDefault();
                                                if (!string.IsNullOrEmpty(itemServiceRelation.PropertyJSON))
                                                {
                                                    miPropDto.IsHiddenColumn = this.GetDtoListObject<PropertyJsonDto>(itemServiceRelation.PropertyJSON).Select(w => w.IsHiddenColumn).FirstOrDefault();
                                                    miPropDto.EditFormDisableColumn = this.GetDtoListObject<PropertyJsonDto>(itemServiceRelation.PropertyJSON).Select(w => w.EditFormDisableColumn).FirstOrDefault();
                                                    miPropDto.Sequence = this.GetDtoListObject<PropertyJsonDto>(itemServiceRelation.PropertyJSON).Select(w => w.Sequence).FirstOrDefault();
                                                    // A zero sequence or category falls back to the
                                                    // other relation's PropertyJSON.
                                                    if (miPropDto.Sequence == 0 && itemServiceRelationNew != null)
                                                    {
                                                        miPropDto.Sequence = this.GetDtoListObject<PropertyJsonDto>(itemServiceRelationNew.PropertyJSON).Select(w => w.Sequence).FirstOrDefault();
                                                    }
                                                    miPropDto.CategoryId = this.GetDtoListObject<PropertyJsonDto>(itemServiceRelation.PropertyJSON).Select(w => w.CategoryId).FirstOrDefault();
                                                    if (miPropDto.CategoryId == 0 && itemServiceRelationNew != null)
                                                    {
                                                        miPropDto.CategoryId = this.GetDtoListObject<PropertyJsonDto>(itemServiceRelationNew.PropertyJSON).Select(w => w.CategoryId).FirstOrDefault();
                                                    }
                                                    // Name and sequence are looked up only for a
                                                    // positive category id. Otherwise CategorySequence
                                                    // keeps its default.
                                                    if (miPropDto.CategoryId > 0)
                                                    {
                                                        // The category is itself an item, and its name
                                                        // becomes the DTO's category name.
                                                        var itemObj = _itemRepository.GetById(miPropDto.CategoryId.Value);
                                                        if (itemObj != null)
                                                        {
                                                            miPropDto.CategoryName = itemObj.Name;
                                                        }
                                                        // -1 marks a category that has no sequence,
                                                        // including one missing from the list.
                                                        miPropDto.CategorySequence = (propCatSeqList.Any(seq => seq.CategoryId == miPropDto.CategoryId) && miPropDto.CategoryId > 0) ? propCatSeqList.Where(obj => obj.CategoryId == miPropDto.CategoryId).FirstOrDefault().Sequence : -1;    
                                                    }                                                
                                                }                                             
                                                // Added even when PropertyJSON is empty, with
                                                // default flags.
                                                miPropDtoList.Add(miPropDto);
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                            // Errors in one column's DTO do not stop the pass.
                                            Logger.Error("Export failed : ExecuteSyncColumnForSPFA ->", exc);
                                        }
                                    }
                                }
                            }
                        }

                        // The content type is published again only when a column was created or
                        // updated and the environment is not online. In every other case the
                        // export is marked as not required.
                        if (metaitempropertyserviceinsertstatus && exportDto.IsOnlineEnvironment == false)
                        {
                            if (serviceInstance != null)
                            {
                                // It may not be required to wait for the timer job sync to happen to publish the content type created!                            
                                ExportManager SPCmngr = new ExportManager(serviceInstance.BaseURL + serviceInstance.DynamicPart, SpCredentials, exportDto);
                                WriteToLogFile(exportLogFile, serviceInstance.BaseURL + serviceInstance.DynamicPart);
                                WriteToLogFile(exportLogFile, $"Content type to publish after column addition: {parentExpLog.ResponseData}");
                                SPCmngr.CallCTManagerForPublish(parentExpLog.ResponseData, exportDto.ContentHubUrl);
                                // Shared flag reporting that the content type was published.
                                bExportCreatedCT = true;
                            }
                        }
                        else
                        {
                            // Also set when columns were created in an online environment.
                            bExportNotRequired = true;
                        }
                        
                        // Syncs all collected columns in one call, keyed by the item name and the
                        // content type from parentExpLog.
                        if (miPropDtoList.Count > 0)
                        {
                            this.SyncColumnsforSPFA(item.Name, parentExpLog.ResponseData, miPropDtoList);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The failure is only logged. Callers get the same false result as on success.
                Logger.Error("Export failed : CreateSiteColumn ->", exc);
            }
            // The only return statement, reached on every path.
            return false;
        }
        #endregion
    }
}
