/*
 * Builds the XML request for one SharePoint export service call, sends it, and works out which
 * related item ids go into that request. ProcessServiceParameter finds the service's
 * input-parameter item and has CreateXMLFromDTORelation fill a root element named after the
 * service method. It then sends the request through CSOM or as a SOAP message, or reuses a cached
 * content type GUID. CheckForPublishToHub can redirect content type services to the hub or site
 * collection URL, and it fills exportDto. GetObjectIDs and GetValidatedObjectId turn relation
 * property values into comma-separated item ids and fix a meta item id through a ref parameter.
 * The methods share instance state: exportDto, isUpdatedForExport, isValidExport,
 * inValidExportMessage and ctCacheList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TestSyncLibrary.Actions;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using System.Text;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using PnP.Core.Model.SharePoint;

namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        /// <summary>
        /// GetObjectIDs
        /// </summary>
        /// <param name="dtoSubItem">dtoSubItem.</param>
        /// <param name="item">item.</param>
        /// <param name="relatedItem">relatedItem.</param>
        /// <param name="relatedObject">relatedObject.</param>
        /// <param name="metaItemID">metaItemID.</param>
        /// <returns>XML String.</returns>
        public string GetObjectIDs(ItemDto dtoSubItem, ItemDto item, ItemRelationDto relatedItem, ItemMetaitemRelation relatedObject, ref int metaItemID)
        {
            // Stays empty unless every guard below passes and a matching relation property yields
            // at least one id.
            string objectIDs = "";
            // Looks for a relation from relatedObject.ItemId to item.Id first and, failing that,
            // the reverse direction, so either direction counts; only the first relation found is
            // used.
            ItemRelationDto itemRelation = itemRelationAction.Get(new ItemRelationPostRequest() { FromItemId = relatedObject.ItemId, ToItemId = item.Id }).ItemRelations.FirstOrDefault();
            if (itemRelation == null)
            {
                itemRelation = itemRelationAction.Get(new ItemRelationPostRequest() { ToItemId = relatedObject.ItemId, FromItemId = item.Id }).ItemRelations.FirstOrDefault();
            }

            // Starts as an empty list so the count test below simply fails when no relation exists
            // in either direction.
            List<ItemRelationPropertyDto> itemRelationProperties = new List<ItemRelationPropertyDto>();
            if (itemRelation != null)
            {
                itemRelationProperties = itemRelationPropertyAction.Get(new ItemRelationPropertyListRequest() { Id = itemRelation.Id }).ItemRelationProperties.ToList();
            }

            // Ids are produced only when the relation has properties, dtoSubItem's "Runtime Flag"
            // property reads "true" in any letter case, and both relatedItem and the relation are
            // present.
            if (itemRelationProperties != null && itemRelationProperties.Count > 0 && GetItemPropertyValue(dtoSubItem, "Runtime Flag").ToLower().Equals("true") && relatedItem != null && itemRelation != null && _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationId(relatedObject.Id).ToList() != null)
            {
                foreach (ItemRelationPropertyDto itemRelationProperty in itemRelationPropertyAction.Get(new ItemRelationPropertyListRequest() { Id = itemRelation.Id }).ItemRelationProperties)
                {
                    // Matches a property whose meta item property name equals the sub item's name,
                    // ignoring case; the break means only the first match contributes ids.
                    if (itemRelationProperty != null && string.Compare(itemRelationProperty.ItemMetaItemProperty.Name, dtoSubItem.Name, true) == 0)
                    {
                        // metaItemID is passed by ref, so a meta item id fixed inside
                        // GetValidatedObjectId flows back to the caller of GetObjectIDs.
                        objectIDs += GetValidatedObjectId(itemRelationProperty, ref metaItemID);
                        break;
                    }
                }
            }

            return objectIDs;
        }

        /// <summary>
        /// GetValidatedObjectId
        /// </summary>
        /// <param name="itemRelationProperty">itemRelationProperty.</param>
        /// <param name="metaItemID">metaItemID.</param>
        /// <returns>XML String.</returns>
        private string GetValidatedObjectId(ItemRelationPropertyDto itemRelationProperty, ref int metaItemID)
        {
            // Result is a comma-separated id list for strong relations, a single id for weak
            // relations, and empty for any other value type or failure.
            string propertyValidatedValue = string.Empty;
            // Counts the ids appended so far, so that every id except the first gets a leading
            // comma.
            int count = 0;

            if (itemRelationProperty != null)
            {
                string type = itemRelationProperty.ItemMetaItemProperty.ValueType;
                int? valueMetaItemId = itemRelationProperty.ItemMetaItemProperty.ValueMetaItemId;
                // Enum.Parse throws when ValueType is not a MetaItemPropertyValueType member name,
                // and that exception is not caught in this method.
                MetaItemPropertyValueType itemPropertyValueType = (MetaItemPropertyValueType)Enum.Parse(typeof(MetaItemPropertyValueType), type);

                // Strong relations may reference several items, and they are handled only when the
                // property names a value meta item.
                if (itemPropertyValueType == MetaItemPropertyValueType.RelationObjectStrong && valueMetaItemId != null)
                {
                    // Values set on the relation property take precedence; the meta item
                    // property's default object items are used only when none are set.
                    List<ObjectItemDto> objectItems = itemRelationProperty.PropertyValueItems.ToList();
                    if (objectItems == null || objectItems.Count == 0)
                    {
                        objectItems = itemRelationProperty.ItemMetaItemProperty.DefaultObjectItems.ToList();
                    }

                    if (objectItems != null && objectItems.Count > 0)
                    {
                        try
                        {
                            // Loads all referenced items in one repository call, then matches each
                            // object item against that list in memory.
                            var allItems = _itemRepository.GetAllItemsByIds(objectItems.Select(obj => { return obj.Id; }).ToList());
                            foreach (ObjectItemDto objectItem in objectItems)
                            {
                                // Object items with an id of zero or less are skipped.
                                if (objectItem.Id > 0)
                                {
                                    int subItem = Convert.ToInt32(objectItem.Id);

                                    Item item = allItems.FirstOrDefault(obj => { return obj.Id == subItem; });
                                    if (item != null && !string.IsNullOrEmpty(item.ValidatedName))
                                    {
                                        // A metaItemID of 0 means no meta item is fixed yet, so
                                        // the first valid item fixes it and later items of another
                                        // meta item are left out. Example: items 11 (meta 5), 12
                                        // (meta 7) and 13 (meta 5) with metaItemID 0 give "11,13"
                                        // and metaItemID 5.
                                        metaItemID = metaItemID == 0 ? item.MetaItemId : metaItemID;

                                        if (metaItemID == item.MetaItemId)
                                        {
                                            string appendId = item.Id.ToString();

                                            // The post-increment makes the first appended id see
                                            // 0, so it gets no comma.
                                            if (count++ != 0)
                                            {
                                                appendId = "," + appendId;
                                            }

                                            propertyValidatedValue += appendId;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while building the list throws away ids already
                            // collected, so the caller gets an empty string rather than a partial
                            // list.
                            propertyValidatedValue = string.Empty;
                            Logger.Error("Export failed : GetValidatedItemPropertyName ->", ex);
                        }
                    }
                }
                else if (itemPropertyValueType == MetaItemPropertyValueType.RelationObjectWeak && valueMetaItemId != null)
                {
                    // A weak relation uses only the first value, with the first default object
                    // item as fallback.
                    ObjectItemDto objectItem = itemRelationProperty.PropertyValueItems.FirstOrDefault();
                    if (objectItem == null)
                    {
                        objectItem = itemRelationProperty.ItemMetaItemProperty.DefaultObjectItems.FirstOrDefault();
                    }

                    if (objectItem != null)
                    {
                        if (objectItem.Id > 0)
                        {
                            int weakItemID = Convert.ToInt32(objectItem.Id);
                            Item weakItemData = _itemRepository.GetById(weakItemID);
                            if (weakItemData != null)
                            {
                                // Archived items and items without a ValidatedName produce
                                // nothing. Unlike the strong branch, a match here always
                                // overwrites metaItemID with the item's meta item id.
                                if (!this.GetDtoListObject<StatusDto>(weakItemData.Status).Any(obj => obj.Status == (int)Status.Archived) && !string.IsNullOrEmpty(weakItemData.ValidatedName))
                                {
                                    propertyValidatedValue = weakItemData.Id.ToString();
                                    metaItemID = weakItemData.MetaItemId;
                                }
                            }
                        }
                    }
                }
            }

            return propertyValidatedValue;
        }

        /// <summary>
        /// verify with publish to hub option for update site custom properties.
        /// </summary>
        /// <param name="xmlString">xmlString.</param>
        /// <param name="serviceObject">serviceObject.</param>
        /// <param name="contentTypeItem">contentTypeItem.</param>
        /// <param name="exportLog">exportLog.</param>
        private void CheckForPublishToHub(string xmlString, ServiceInfo serviceObject, ItemDto contentTypeItem, ApplicationExportLog exportLog)
        {
            // Errors are logged and swallowed, so an export continues even when hub checks fail.
            try
            {
                // Applies only to services whose URL contains "webs.asmx" and only when a content
                // hub URL is configured.
                if (serviceObject.MethodName != null && serviceObject.ServiceURL.ToLower().Contains("webs.asmx") && !string.IsNullOrEmpty(contentHubUrl))
                {
                    // Clears the published-to-hub flag on exportDto before deciding the target for
                    // this call.
                    isItemPublishedToHub = false;
                    exportDto.IsItemPublishedToHub = isItemPublishedToHub;

                    if (serviceObject.MethodName.ToLower() == "createcontenttype")
                    {
                        // The target is chosen by a plain substring test on the serialized
                        // request; when both options read Yes, the hub wins.
                        if (xmlString.Contains("<PublishToHub>Yes</PublishToHub>"))
                        {
                            setContentHubURLasServiceURL(serviceObject);
                        }
                        else if (xmlString.Contains("<PublishToSiteCollection>Yes</PublishToSiteCollection>"))
                        {
                            setSiteCollectionURLasServiceURL(serviceObject, false);
                        }
                    }

                    if (serviceObject.MethodName.ToLower() == "updatecontenttype")
                    {
                        // For updates, the target comes from publishedToHubResult rather than the
                        // request XML; the two checks are independent.
                        if (publishedToHubResult == "publishedToHub")
                        {
                            setContentHubURLasServiceURL(serviceObject);
                        }
                        
                        if (publishedToHubResult == "publishedToSiteCollection")
                        {
                            setSiteCollectionURLasServiceURL(serviceObject, false);
                        }

                        if (contentTypeItem != null)
                        {
                            // Collects the ResponseData of each log returned by GetParentItems for
                            // this content type that contains "http", as sites related to the
                            // content type.
                            foreach (ApplicationExportLog relatedExportLog in _appExportLogRepository.GetParentItems(contentTypeItem.Id).ToList())
                            {
                                if (!string.IsNullOrEmpty(relatedExportLog.ResponseData) && relatedExportLog.ResponseData.Contains("http"))
                                {
                                    exportDto.RelatedSitesForContentType.Add(relatedExportLog.ResponseData);
                                }
                            }
                        }
                    }

                    // Reads the content type item's properties to find the first one typed
                    // DocumentTemplateUrl; its word value becomes exportDto.DocumentTemplateUrl.
                    List<ItemPropertyDto> itemProperties = itemPropertyAction.Get(new ItemPropertyListRequest() { Id = contentTypeItem.Id }, false, false).ItemProperties.ToList();
                    if (itemProperties != null && itemProperties.Count > 0)
                    {
                        if (itemProperties.Any(s => s.MetaItemProperty.ValueType.Equals(MetaItemPropertyValueType.DocumentTemplateUrl.ToString())))
                        {
                            ItemPropertyDto itemProperty = itemProperties.Where(s => s.MetaItemProperty.ValueType.Equals(MetaItemPropertyValueType.DocumentTemplateUrl.ToString())).FirstOrDefault();
                            if (itemProperty != null)
                            {
                                exportDto.DocumentTemplateUrl = itemProperty.PropertyValueWord;

                                // Check the ItemProperty Id & Export Item log Id to find out if the IP identify change or not 
                                if (exportLog != null)
                                {
                                    // Only the first record returned for this property is compared
                                    // below.
                                    IList<ItemPropertyWord> ipWord = _itemPropertyWordRepository.GetItemPropertyWordlst(itemProperty.Id, 4).ToList();

                                    // get Last Status
                                    StatusDto latestStatus = this.GetDtoListObject<StatusDto>(exportLog.Status).OrderBy(obj => obj.Status).LastOrDefault();
                                    // Flags the item for an update export when the property's
                                    // status date is later than the export log's latest status
                                    // date.
                                    if (ipWord != null && ipWord.Count > 0 && latestStatus != null && StatusUpdated(ipWord[0].Status, latestStatus))
                                    {
                                        this.isUpdatedForExport = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : CreateXmlFromDtoRelation ->", ex);
            }
        }

        /// <summary>
        /// StatusUpdated
        /// </summary>
        /// <param name="itemPropertyStatusList">itemPropertyStatusList.</param>
        /// <param name="latestStatus">latestStatus.</param>
        /// <returns>bool.</returns>
        private bool StatusUpdated(string itemPropertyStatusList, StatusDto latestStatus)
        {
            // Without a latest log status there is nothing to compare against, so no update is
            // reported.
            if (latestStatus == null)
            {
                return false;
            }

            bool isStatusUpdated = false;

            // Takes the Date of the property's highest-Status entry and the log status Date. The
            // result is true only if both parse and the property date is strictly later; equal
            // dates or an unparsable date give false.
            if (DateTime.TryParse(this.GetDtoListObject<StatusDto>(itemPropertyStatusList).OrderBy(obj => obj.Status).LastOrDefault().Date, out DateTime lProperyDate) && DateTime.TryParse(latestStatus.Date, out DateTime latestStatusDate) && lProperyDate > latestStatusDate)
            {
                isStatusUpdated = true;
            }

            return isStatusUpdated;
        }

        /// <summary>
        /// ProcessServiceParameter
        /// </summary>
        /// <param name="itm">itm.</param>
        /// <param name="parentItem">parentItem.</param>
        /// <param name="serviceObject">serviceObject.</param>
        /// <param name="mappedMetaItem">mappedMetaItem.</param>
        /// <param name="relatedItem">relatedItem.</param>
        /// <param name="serviceUniqueKey">serviceUniqueKey.</param>
        /// <param name="expData">expData.</param>
        /// <param name="parentExpLog">parentExpLog.</param>
        /// <param name="siteItemExport">siteItemExport.</param>
        /// <param name="applicationItem">applicationItem.</param>
        /// <param name="relatedObject">relatedObject.</param>
        /// <param name="serviceItem">serviceItem.</param>
        /// <param name="recursiveExportLog">recursiveExportLog.</param>
        /// <returns>result.</returns>
        private string ProcessServiceParameter(ItemDto itm, ItemDto parentItem, ServiceInfo serviceObject, MetaItem mappedMetaItem, ItemRelationDto relatedItem, string serviceUniqueKey, ApplicationExportLog expData, ApplicationExportLog parentExpLog, ApplicationExportLog siteItemExport, Item applicationItem, ItemMetaitemRelation relatedObject, ItemDto serviceItem, ApplicationExportLog recursiveExportLog)
        {
            // Holds the service response; it stays empty when nothing is sent or when a failure
            // happens before a call returns.
            string result = string.Empty;

            try
            {
                // Reset on each call so that an update flag from a previous item does not carry
                // over to this one.
                this.isUpdatedForExport = false;
                XDocument xDoc = new XDocument();
                string responseXML = string.Empty;
                string serviceItemId = string.Empty;
                string siteItemId = string.Empty;
                string contentTypeExportId = string.Empty;

                // The earlier export log of this item supplies the ids from its previous export:
                // ResponseData and ResponseData2.
                if (expData != null)
                {
                    serviceItemId = expData.ResponseData;
                    contentTypeExportId = expData.ResponseData2;
                }

                // The site id comes from the parent log when both logs refer to the same service
                // item (ItemIdService), otherwise from the recursive log.
                if (parentExpLog != null && recursiveExportLog != null)
                {
                    if (parentExpLog.ItemIdService == recursiveExportLog.ItemIdService)
                    {
                        siteItemId = parentExpLog.ResponseData;
                    }
                    else
                    {
                        siteItemId = recursiveExportLog.ResponseData;
                    }
                }

                // Root element named after the service method; CreateXMLFromDTORelation appends
                // the parameters to it.
                XElement xEle = new XElement(serviceObject.MethodName);

                // Id of the first "InputParameter" meta item, used to find the parameter child
                // item of the service item.
                int itemPropMetaItemId = _metaItemRepository.GetMetaItemsByType("InputParameter", 0).FirstOrDefault().Id;

                //// In Service Item, Find Sub Line of Items
                ItemDto parameterItem = itemAction.Get(new ChildItemsFromParentMetaitemRequest { Id = serviceObject.ServiceItem.Id, MetaItemId = itemPropMetaItemId, IncludeChildItems = true, IncludeProperties = true }).Items.FirstOrDefault();

                // Resets the validation state before building; CreateXMLFromDTORelation may change
                // it, and the message is written to the log file just after.
                isValidExport = true;
                inValidExportMessage = string.Empty;

                if (parameterItem != null)
                {
                    CreateXMLFromDTORelation(parameterItem, mappedMetaItem, itm, parentItem, xEle, relatedItem, serviceItemId, contentTypeExportId, siteItemId, siteItemExport, applicationItem, relatedObject, serviceItem, parentExpLog, expData);

                    WriteToLogFile(exportLogFile, string.Format("Service : {0}, Item : {1}", serviceObject.MethodName, itm.Name));
                    WriteToLogFile(exportLogFile, inValidExportMessage);

                    // A fresh list for each call; it is filled only for the ManageSite service
                    // key.
                    exportDto.EnterpriseFieldDtos = new List<EnterpriseFieldDto>();

                    if (string.Compare(serviceUniqueKey, ConstManageSite, true) == 0)
                    {
                        CalculateEnterpriseField(itm, xEle, expData);
                    }

                    // The request is sent here when it is valid and either the key is managetheme,
                    // the service type is not "update", or the item was flagged as updated.
                    // Otherwise the else branch below handles it.
                    if (isValidExport && (serviceUniqueKey.ToLower().Equals("managetheme") || !serviceObject.serviceType.ToLower().Equals("update") || this.isUpdatedForExport))
                    {
                        // AddGroup requests are not sent in this branch, so result stays empty.
                        if (!string.IsNullOrEmpty(serviceObject.MethodName) && !serviceObject.MethodName.Equals("AddGroup"))
                        {
                            xDoc.Add(xEle);
                            responseXML = xDoc.ToString();
                            // Keeps the original URL parts, because CheckForPublishToHub may
                            // repoint serviceObject; they are put back before the sync call below.
                            string baseURL = serviceObject.BaseURL;
                            string dynamicPart = serviceObject.DynamicPart;

                            //// Check to Publish to Hub, if Item Property Condition true
                            CheckForPublishToHub(responseXML, serviceObject, itm, expData);
                            // Set to true before any content type or list service runs in this
                            // branch.
                            this.isContentTypeAppliedToLibrary = true;
                            List<string> resultGuid = new List<string>();
                            if (serviceObject.MethodName.ToLower().Equals("createcontenttype"))
                            {
                                MetaItemType metaItemType = _metaItemTypeRepository.GetById(mappedMetaItem.Type);

                                if (metaItemType != null && metaItemType.TypeName == "Document")
                                {
                                    exportDto.IsDocumentCT = true;
                                }

                                // Save First and Reuse from there instead of rest call
                                ExportedContentTypes ctCacheItem = ctCacheList.Where(c => c.ContentTypeName == itm.Name && c.MetaItemId == itm.MetaItemId && c.PublishToHub && c.ApplicationId == applicationItem.Id).FirstOrDefault();
                                if (ctCacheItem != null)
                                {
                                    resultGuid.Add(ctCacheItem.resultGuid);
                                }
                                else
                                {
                                    resultGuid = GetContentTypeResponseAlreadyPublishedInHub(itm, applicationItem, parentItem, parentExpLog, serviceItem, serviceObject);
                                }

                                // No GUID known, so the content type is created through CSOM.
                                // Unless it targets the site collection, the original site URL is
                                // sent along as SourceSiteURL.
                                if (resultGuid.Count() <= 0)
                                {
                                    WriteToLogFile(exportLogFile, "Content type is not present in database, so check into content type hub or site collection:" + itm.Name);

                                    // If service gets executed 2nd time then export should check on hub only.
                                    // Because on site collecion export should not be triggered 2nd time.
                                    if (!GetAttributeValue(xEle, "PublishToSiteCollection").ToLower().Equals("yes"))
                                    {
                                        XElement xSourceSite = new XElement("SourceSiteURL");
                                        xSourceSite.SetValue(baseURL + dynamicPart);
                                        xEle.Add(xSourceSite);
                                    }

                                    result = InvokeCSOMMethod(serviceObject, serviceUniqueKey, xEle);
                                }
                                else if (resultGuid.Count() > 0 && !string.IsNullOrEmpty(resultGuid[0]))
                                {
                                    result = resultGuid[0];
                                    WriteToLogFile(exportLogFile, "Content type is already present in database, so do not check into content type hub or site collection:" + result);

                                    serviceObject.serviceType = "sync";
                                    serviceObject.BaseURL = baseURL;
                                    serviceObject.DynamicPart = dynamicPart;

                                    XElement publishContentTypeID = new XElement("PublishedContentTypeID");
                                    publishContentTypeID.SetValue(result);
                                    xEle.Add(publishContentTypeID);
                                    InvokeCSOMMethod(serviceObject, serviceUniqueKey, xEle);
                                    this.exportCompletedSucessfully = true;
                                }

                                // Cleared so the next service call does not inherit the document
                                // content type flag.
                                exportDto.IsDocumentCT = false;
                            }
                            else
                            {
                                // For list column sync, view details are placed on exportDto only
                                // for this call and cleared after the invoke; the local named
                                // exportDto shadows the field, hence the this. prefix.
                                if (serviceUniqueKey.ToLower().Equals("configurelistcolumns") && serviceObject.serviceType.ToLower().Equals("sync"))
                                {
                                    //// redesigned logic To Make list DropDownMetadataLookup properties
                                    ListViewExportDto exportDto = GetViewDetails(itm.MetaItemId, string.Empty, GetAttributeValue(xEle, "ListViewName"), this.DoNotExportItem, recursiveExportLog);
                                    this.exportDto.ListExportDto = exportDto;
                                }

                                // SharePoint exports go through CSOM; other services get a SOAP
                                // envelope.
                                if (serviceObject.IsSharePointExport)
                                {
                                    result = InvokeCSOMMethod(serviceObject, serviceUniqueKey, xEle);
                                }
                                else
                                {
                                    string soapMessage = CreateSoapMessage(responseXML, serviceObject.MethodName);
                                    result = InvokeMethod(serviceObject, soapMessage);
                                }

                                this.exportDto.ListExportDto = null;
                            }
                        }
                    }
                    else
                    {
                        // Contact, group and user management requests are not sent in this branch.
                        if (!serviceObject.MethodName.Equals("ManageContact") && !serviceObject.MethodName.Equals("ManageGroup") && !serviceObject.MethodName.Equals("ManageUser"))
                        {
                            xDoc.Add(xEle);
                            responseXML = xDoc.ToString();

                            //// Check to Publish to Hub, if Item Property Condition true
                            CheckForPublishToHub(responseXML, serviceObject, itm, expData);

                            // ApplyDocumentContentTypeForDocumentSet is always sent as SOAP, even
                            // for SharePoint exports.
                            if (serviceObject.IsSharePointExport && !serviceObject.MethodName.Equals("ApplyDocumentContentTypeForDocumentSet"))
                            {
                                result = InvokeCSOMMethod(serviceObject, serviceUniqueKey, xEle);
                            }
                            else
                            {
                                string soapMessage = CreateSoapMessage(responseXML, serviceObject.MethodName);
                                result = InvokeMethod(serviceObject, soapMessage);
                            }
                        }
                    }

                    // When an updated content type was previously published to a site collection
                    // and the new result differs from the logged one, the site collection copies
                    // are processed as well. This applies only when the item is not the start
                    // point item and the service item is "ContentType Management".
                    if (!String.IsNullOrEmpty(result) && serviceObject.MethodName.ToLower() == "updatecontenttype" && expData != null && expData.ResponseData != result && String.Compare(expData.ResponseData2, "publishedToSiteCollection", true) == 0 && startPointItem.Id != itm.Id)
                    {
                        if (String.Compare(serviceItem.Name, "ContentType Management", true) == 0)
                        {
                            ProcessCTExportedForSiteCollection(itm, serviceItem, applicationItem, serviceObject, serviceUniqueKey, xEle);
                        }
                    }

                    // After a site collection is created, and when a start portal URL and sync
                    // site list are set, a row for the new site is sent to the start point.
                    if ((String.Compare(serviceUniqueKey.ToLower(), SharePointExportAction.ConstManageSiteCollection, true) == 0) && (String.Compare(serviceObject.serviceType.ToLower(), "create", true) == 0) && (!String.IsNullOrEmpty(result)) && (!String.IsNullOrEmpty(exportDto.StartPortalUrl) && (!String.IsNullOrEmpty(exportDto.SyncSiteList))))
                    {
                        Library.SharePoint.ExportManager exportManager = new Library.SharePoint.ExportManager(serviceObject.BaseURL + serviceObject.DynamicPart, this.SpCredentials, this.exportDto);

                        string headerData = "SiteName;SiteUrl;SiteID";
                        // Example: item "Sales" with id 42 and result R gives a header line
                        // "SiteName;SiteUrl;SiteID" followed by "Sales;R;42".
                        string siteData = new StringBuilder().AppendLine(headerData).AppendLine(itm.Name + ";" + result + ";" + itm.Id.ToString()).ToString();

                        exportManager.SyncViewForStartPoint(exportDto.StartPortalUrl, exportDto.SyncSiteList, siteData, "", itm.Name, "ItemCreate");
                    }
                }
                else
                {
                    // Without a parameter item the document has no root element, so the SOAP
                    // message carries no parameters, and SOAP is used even for SharePoint exports.
                    responseXML = xDoc.ToString();
                    string webServiceResponse = CreateSoapMessage(responseXML, serviceObject.MethodName);

                    // Check to Publish to Hub, if Item Property Condition true
                    CheckForPublishToHub(responseXML, serviceObject, itm, expData);

                    result = InvokeMethod(serviceObject, webServiceResponse);
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; a result already returned by a service call is still
                // returned to the caller.
                Logger.Error("Export failed : ProcessServiceParameter ->", ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the value of a child element with the given name, or an attribute of that name
        /// when no such element exists, or an empty string. Example:
        /// &lt;CreateContentType&gt;&lt;PublishToSiteCollection&gt;Yes&lt;/PublishToSiteCollection&gt;&lt;/CreateContentType&gt;
        /// gives "Yes".
        /// </summary>
        private string GetAttributeValue(XElement xmlElementExport, string attributeName)
        {
            string attributeValue = string.Empty;

            if (xmlElementExport != null && !string.IsNullOrEmpty(attributeName))
            {
                if (xmlElementExport.HasElements && xmlElementExport.Element(attributeName) != null)
                {
                    attributeValue = xmlElementExport.Element(attributeName).Value;
                }
                else if (xmlElementExport.HasAttributes && xmlElementExport.Attribute(attributeName) != null)
                {
                    attributeValue = xmlElementExport.Attribute(attributeName).Value;
                }
            }

            return attributeValue;
        }
    }
}
