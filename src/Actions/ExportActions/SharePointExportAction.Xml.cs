/*
 * Builds the XML payload for a SharePoint export by walking a template DTO tree. Each child
 * template item becomes an attribute or child element of a target XElement. Its value comes from
 * export-log responses, a constant, validated item or relation-property names, or a nested DTO
 * rendered by recursion. Along the way the code sets the shared fields isValidExport,
 * inValidExportMessage and isUpdatedForExport; once a required value is missing, no further
 * sibling items are processed. CreateXmlObjectForDto renders object-type DTOs as repeated elements
 * from a DataTable row set, and GetSubFolderPath assembles folder paths from chained export logs.
 */
using System;
using global::System.Collections.Generic;
using global::System.Data;
using global::System.Linq;
using global::System.Text;
using Dapper;
using global::System.Text.RegularExpressions;
using global::System.Xml.Linq;
using global::System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using Newtonsoft.Json;
using PnP.Framework;
using TestSyncLibrary;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Constants;
using TestSyncLibrary.Repository;
using global::System.Xml;
using TestSyncLibrary.Common.Dto;
using global::Microsoft.SharePoint.Client;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using global::Microsoft.SharePoint.Client.DocumentManagement;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.UserActions;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
using global::Microsoft.Data.SqlClient;
using TestSyncLibrary.Actions.MetaItemActions;

namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        /// <summary>
        /// Writes one attribute or element into xmlElement for each child of dto, in child order,
        /// and recurses for nested "Dto" children, passing most arguments through unchanged.
        /// responseData, responseData2 and parentResponseData are written verbatim by the
        /// export-log branches. relatedObject and item identify the item relation searched for
        /// runtime property values. Any exception is logged and swallowed, so xmlElement keeps
        /// whatever was added before the failure, and isValidExport is not changed by it.
        /// </summary>
        private void CreateXMLFromDTORelation(ItemDto dto, Repository.Models.MetaItem mappedMetaItem, ItemDto item, ItemDto parentItem, XElement xmlElement, ItemRelationDto relatedItem, string responseData, string responseData2, string parentResponseData, Repository.Models.ApplicationExportLog siteItemExport, Repository.Models.Item applicationItem, Repository.Models.ItemMetaitemRelation relatedObject, ItemDto serviceItem, Repository.Models.ApplicationExportLog applicationExportLog, Repository.Models.ApplicationExportLog currentItemExportLog)
        {
            try
            {
                // Children are handled in order, so attributes and elements appear in xmlElement
                // in the template's child order.
                foreach (var dtoSubItem in dto.ChildItems)
                {
                    // isValidExport is an instance field that a missing required value sets to
                    // false, possibly inside a recursive call. Breaking here stops the remaining
                    // siblings, but the authentication-data step after the loop still runs.
                    if (!isValidExport)
                    {
                        break;
                    }
                    // GetFromRoot and Type are lowered, so "True" and "TRUE" both count; a missing
                    // Type leaves dataType empty, which matches no switch case and writes nothing.
                    var isUniqueItem = GetItemPropertyValue(dtoSubItem, "GetFromRoot").ToLower().Equals("true");
                    var dataType = GetItemPropertyValue(dtoSubItem, "Type").ToLower();
                    var isIncludeValueFromExportLog = GetItemPropertyValue(dtoSubItem, "IncludeValueFromExportLog");
                    // An absent flag is normalised to "false" so the Convert.ToBoolean call below
                    // gets a parseable value; any other text that is not true/false makes
                    // Convert.ToBoolean throw, which ends this call through the catch.
                    if (string.IsNullOrEmpty(isIncludeValueFromExportLog))
                    {
                        isIncludeValueFromExportLog = "false";
                    }
                    var combineParent = GetItemPropertyValue(dtoSubItem, "Combine Parent");
                    var isCombineParent = !string.IsNullOrEmpty(combineParent) && combineParent.ToLower().Equals("true");
                    // The SignificantName overrides the Type property, so a "Dto" or "MultiValue"
                    // child is routed to its switch case whatever its Type says.
                    if (dtoSubItem.SignificantName.Equals("Dto"))
                    {
                        dataType = "dto";
                    }
                    else if (dtoSubItem.SignificantName.Equals("MultiValue"))
                    {
                        dataType = "multivalue";
                    }

                    // GetFromRoot items take their value from a root-level export log instead of
                    // from the item, and write nothing at all when siteItemExport is null.
                    if (isUniqueItem)
                    {
                        if (siteItemExport != null)
                        {
                            // Only the child id of the site export log is needed, so a bare
                            // ItemDto carries it into the export-log lookups.
                            var parentSiteItem = new ItemDto { Id = siteItemExport.ItemIdChild.Value };
                            var getFromRootService = GetItemPropertyValue(dtoSubItem, "GetFromRootService").ToLower();
                            var serviceExportLogData = string.Empty;
                            // With a named root service, the value comes from that service's
                            // export log; without one, it comes from the item's own log under the
                            // site.
                            if (!string.IsNullOrEmpty(getFromRootService))
                            {
                                var dtoService = GetServiceItemFromRoot(serviceItem.ParentId, getFromRootService);
                                if (dtoService != null)
                                {
                                    var isSiteUrl = false;
                                    if (dtoSubItem.Name.ToLower().Equals("weburl"))
                                    {
                                        // A "weburl" child under a site-collection or site service
                                        // reads the log of the site item itself rather than the
                                        // item's log for that service.
                                        if (getFromRootService.ToLower().Equals(ConstManageSiteCollection) || getFromRootService.ToLower().Equals(ConstManageSite))
                                        {
                                            var siteCollectionExportLog = IsItemExportedToApplication(parentSiteItem, null, parentSiteItem.Id, siteItemExport, false);
                                            if (siteCollectionExportLog != null && !string.IsNullOrEmpty(siteCollectionExportLog.ResponseData))
                                            {
                                                serviceExportLogData = siteCollectionExportLog.ResponseData;
                                            }
                                            isSiteUrl = true;
                                        }
                                    }
                                    // This also runs for "weburl" children whose root service is
                                    // some other service, using the item's log for dtoService.
                                    if (!isSiteUrl)
                                    {
                                        var serviceExportLog = IsItemExportedToApplication(item, null, parentSiteItem.Id, siteItemExport, false, null, dtoService.Id);
                                        if (serviceExportLog != null && !string.IsNullOrEmpty(serviceExportLog.ResponseData))
                                        {
                                            serviceExportLogData = serviceExportLog.ResponseData;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The item's own export log under the site item supplies the value
                                // when no root service is named.
                                var siteCollectionExportLog = IsItemExportedToApplication(item, null, parentSiteItem.Id, siteItemExport, false);
                                if (siteCollectionExportLog != null && !string.IsNullOrEmpty(siteCollectionExportLog.ResponseData))
                                {
                                    serviceExportLogData = siteCollectionExportLog.ResponseData;
                                }
                            }
                            // When no log or no ResponseData is found, serviceExportLogData stays
                            // empty and an empty attribute or element is still written.
                            if (GetItemPropertyValue(dtoSubItem, "IsAttribute").ToLower().Equals("true"))
                            {
                                xmlElement.SetAttributeValue(dtoSubItem.Name, serviceExportLogData);
                            }
                            else
                            {
                                var elementItemName = new XElement(dtoSubItem.Name);
                                elementItemName.SetValue(serviceExportLogData);
                                xmlElement.Add(elementItemName);
                            }
                        }
                    }
                    else if (Convert.ToBoolean(isIncludeValueFromExportLog) && !dtoSubItem.Name.ToLower().Equals("folderpath"))
                    {
                        // This branch is skipped for "folderpath" children, which fall through to
                        // the switch, where the same flag makes them build a sub-folder path
                        // instead. Combine Parent swaps in the parent's response.
                        var elementResponse = responseData;
                        if (isCombineParent)
                        {
                            elementResponse = parentResponseData;
                        }
                        if (GetItemPropertyValue(dtoSubItem, "IsAttribute").ToLower().Equals("true"))
                        {
                            xmlElement.SetAttributeValue(dtoSubItem.Name, elementResponse);
                        }
                        else
                        {
                            var elementResponseName = new XElement(dtoSubItem.Name);
                            elementResponseName.SetValue(elementResponse);
                            xmlElement.Add(elementResponseName);
                        }
                    }
                    else if (GetItemPropertyValue(dtoSubItem, "Include2ndResponseValueFromExportLog").ToLower().Equals("true"))
                    {

                        // Include2ndResponseValueFromExportLog writes responseData2 as it is, with
                        // no Combine Parent handling.
                        if (GetItemPropertyValue(dtoSubItem, "IsAttribute").ToLower().Equals("true"))
                        {
                            xmlElement.SetAttributeValue(dtoSubItem.Name, responseData2);
                        }
                        else
                        {
                            var elementResponseName = new XElement(dtoSubItem.Name);
                            elementResponseName.SetValue(responseData2);
                            xmlElement.Add(elementResponseName);
                        }
                    }
                    else
                    {
                        // Types other than int, string, double, datetime, bool, multivalue,
                        // constant and dto match no case and add nothing.
                        switch (dataType)
                        {
                            case "int":
                            case "string":
                            case "double":
                            case "datetime":
                            case "bool":
                                // value is built up by appending: an optional parent prefix, then
                                // a runtime relation-property value or its default, then the item
                                // name for "{{ItemName}}".
                                var value = String.Empty;
                                // Because the export-log branch above takes every other child with
                                // this flag set, this case is reached only by "folderpath"
                                // children. Example: a sub-folder path "B/C" gives the prefix
                                // "B/C/".
                                if (isCombineParent && isIncludeValueFromExportLog.ToLower().Equals("true"))
                                {
                                    value = GetSubFolderPath(applicationExportLog) + "/";
                                }
                                else if (isCombineParent && parentItem != null)
                                {
                                    // Example: with Combine Parent, a parent validated as "Docs"
                                    // and DefaultValue "{{ItemName}}" on item "Report", the final
                                    // value is "Docs/Report". The flag records that the parent's
                                    // validated name changed since currentItemExportLog, and once
                                    // true it is not re-checked.
                                    value = GetValidatedItemName(parentItem, false) + "/";
                                    if (!isUpdatedForExport)
                                    {
                                        isUpdatedForExport = IsItemValidatedNameUpdated(parentItem, currentItemExportLog);
                                    }
                                }

                                // The item relation is looked up in both directions,
                                // relatedObject's item to item first and then the reverse, taking
                                // the first match of each query.
                                var itemRelation = itemRelationAction.Get(new ItemRelationPostRequest { FromItemId = relatedObject.ItemId, ToItemId = item.Id }).ItemRelations.FirstOrDefault();
                                if (itemRelation == null)
                                {
                                    itemRelation = itemRelationAction.Get(new ItemRelationPostRequest { ToItemId = relatedObject.ItemId, FromItemId = item.Id }).ItemRelations.FirstOrDefault();
                                }

                                List<ItemRelationPropertyDto> itemRelationPropertyList = new List<ItemRelationPropertyDto>();
                                if (itemRelation != null)
                                {
                                    // With no relation the property list stays empty, so the
                                    // runtime-flag block below is skipped.
                                    itemRelationPropertyList = itemRelationPropertyAction.Get(new ItemRelationPropertyListRequest { Id = itemRelation.Id }).ItemRelationProperties.ToList();
                                }
                                // Runtime values are read only when the child has "Runtime Flag"
                                // set, relatedItem is supplied and the relation has at least one
                                // property.
                                if (itemRelationPropertyList != null && itemRelationPropertyList.Count > 0 && GetItemPropertyValue(dtoSubItem, "Runtime Flag").ToLower().Equals("true") && relatedItem != null && itemRelation != null)
                                {
                                    // These are the properties defined on the meta-item relation,
                                    // used below to find one the item relation has no value for.
                                    var relationProperties = _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationId(relatedObject.Id)
                                        .ToList();
                                    if (relationProperties != null)
                                    {
                                        var relationPropertyList = itemRelationPropertyAction.Get(new ItemRelationPropertyListRequest { Id = itemRelation.Id }).ItemRelationProperties;
                                        foreach (var property in relationPropertyList)
                                        {
                                            // Names are compared case-insensitively; the first
                                            // match supplies the value and the search stops.
                                            if (property != null && string.Compare(property.ItemMetaItemProperty.Name, dtoSubItem.Name, true) == 0)
                                            {
                                                if (dtoSubItem.Name.Equals("lcid"))
                                                {
                                                    value = value + GetValidatedItemPropertyName(null, false, property);
                                                }
                                                else
                                                {
                                                    value = value + GetValidatedItemPropertyName(null, false, property);
                                                }
                                                if (!isUpdatedForExport)
                                                {
                                                    isUpdatedForExport = IsItemPropertyValidatedWordUpdated(null, currentItemExportLog, property);
                                                }
                                                break;
                                            }
                                        }
                                        // An empty value here means the relation has no property
                                        // matching this child, and no Combine Parent prefix was
                                        // added, since a prefix makes value non-empty.
                                        if (string.IsNullOrEmpty(value))
                                        {
                                            // Picks the first meta-relation property with this
                                            // child's name whose id is absent from the item
                                            // relation's properties.
                                            var removedProperty = relationProperties.Select(w => {
                                                return w;
                                                }).Where(w => !relationPropertyList.Select(i => i.ItemMetaItemRelationPropertyId.Value).Contains(w.Id) && string.Compare(w.Name, dtoSubItem.Name, true) == 0).FirstOrDefault();
                                            if (removedProperty != null && removedProperty.Words != null)
                                            {
                                                // Only a word whose purpose is DefaultValue is used
                                                // as the fallback for the missing property.
                                                var relationPropWord = removedProperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)TestSyncLibrary.Common.Enums.WordPurpose.DefaultValue);
                                                if (relationPropWord != null)
                                                {
                                                    // The fallback applies only to object-valued
                                                    // property types; for other types value stays empty
                                                    // here.
                                                    if (GetObjectPropertyValueTypes().Contains(removedProperty.ValueType))
                                                    {
                                                        // Example: default objects whose validated names are
                                                        // "Sales" and "HR" give "Sales, HR"; objects with no
                                                        // item or an empty validated name are skipped.
                                                        var items = GetDeserializedObjectItems(relationPropWord.ObjectItemId);
                                                        foreach (var relatedItemProp in items)
                                                        {
                                                            var relatedObjItem = _itemRepository.GetById(relatedItemProp.Id);
                                                            if (relatedObjItem != null && !string.IsNullOrEmpty(relatedObjItem.ValidatedName))
                                                            {
                                                                if (string.IsNullOrEmpty(value))
                                                                {
                                                                    value = value + relatedObjItem.ValidatedName;
                                                                }
                                                                else
                                                                {
                                                                    value = value + ", " + relatedObjItem.ValidatedName;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // "{{ItemName}}" appends the item's validated name after any
                                // prefix and runtime value already in value, and updates
                                // isUpdatedForExport as for the parent.
                                if (GetItemPropertyValue(dtoSubItem, "DefaultValue").Equals("{{ItemName}}"))
                                {
                                    value = value + GetValidatedItemName(item, false);
                                    if (!isUpdatedForExport)
                                    {
                                        isUpdatedForExport = IsItemValidatedNameUpdated(item, currentItemExportLog);
                                    }
                                }
                                // For a site-collection service, the URL children need a non-empty
                                // name, which is turned into a full site URL, and "adminURL" is
                                // replaced by the adminURL field.
                                if (GetItemPropertyValue(serviceItem, ConstUniqueKey).ToLower().Equals(ConstManageSiteCollection))
                                {
                                    if (dtoSubItem.Name.Equals("urlName") || dtoSubItem.Name.Equals("Url"))
                                    {
                                        // Setting isValidExport false and continuing writes
                                        // nothing for this child; the next iteration then breaks
                                        // out of the loop.
                                        if (string.IsNullOrEmpty(value))
                                        {
                                            isValidExport = false;
                                            inValidExportMessage = string.Format("Required Property '{0}' is missing ", dtoSubItem.Name);
                                            continue;
                                        }
                                        // Example: a value "Team" becomes baseURL followed by
                                        // "sites/Team", so baseURL is expected to end with a
                                        // slash.
                                        value = baseURL + "sites/" + value;
                                    }
                                    else if (dtoSubItem.Name.Equals("adminURL"))
                                    {
                                        value = adminURL;
                                    }
                                }
                                // For a page service, an empty "pageLayoutInfo" value is filled
                                // with the PropertyJSON of the service relation recorded in
                                // currentItemServiceRelation.
                                if (GetItemPropertyValue(serviceItem, ConstUniqueKey).ToLower().Equals(ConstManagePage) && String.Compare(dtoSubItem.Name, "pageLayoutInfo", true) == 0 && string.IsNullOrEmpty(value))
                                {
                                    value = _itemServiceRelationRepository.GetById(currentItemServiceRelation).PropertyJSON;
                                }

                                // Here the "IsRequired" property keeps its flag in Name, so a Name
                                // of "true" marks the child as mandatory.
                                var isRequired = dtoSubItem.ItemProperties.FirstOrDefault(obj => obj.MetaItemProperty.Name.Equals("IsRequired"));
                                // A required child that still has an empty value ends the export
                                // with a message naming the child.
                                if (isRequired != null && isRequired.Name.ToLower().Equals("true") && string.IsNullOrEmpty(value))
                                {
                                    isValidExport = false;
                                    inValidExportMessage = string.Format("Required Property '{0}' is missing ", dtoSubItem.Name);
                                    continue;
                                }

                                // IsAttribute decides between an attribute and a child element;
                                // setting an attribute of the same name again replaces the earlier
                                // value.
                                if (GetItemPropertyValue(dtoSubItem, "IsAttribute").ToLower().Equals("true"))
                                {
                                    xmlElement.SetAttributeValue(dtoSubItem.Name, value);
                                }
                                else
                                {
                                    var element = new XElement(dtoSubItem.Name);
                                    element.SetValue(value);
                                    xmlElement.Add(element);
                                }
                                break;
                            case "multivalue":
                                // Multi-value children are handled by ProcessMultiValue with the
                                // same response strings, logs and relation.
                                ProcessMultiValue(xmlElement, dtoSubItem, item, responseData, responseData2, parentResponseData, serviceItem, applicationExportLog, relatedObject, currentItemExportLog);
                                break;
                            case "constant":
                                {
                                    // Constant children write their ConstantValue property
                                    // unchanged, whether empty or not.
                                    var staticvalue = GetItemPropertyValue(dtoSubItem, "ConstantValue");
                                    if (GetItemPropertyValue(dtoSubItem, "IsAttribute").ToLower().Equals("true"))
                                    {
                                        xmlElement.SetAttributeValue(dtoSubItem.Name, staticvalue);
                                    }
                                    else
                                    {
                                        var element = new XElement(dtoSubItem.Name);
                                        element.SetValue(staticvalue);
                                        xmlElement.Add(element);
                                    }
                                }
                                break;
                            case "dto":
                                // "Applications" and "RERApplication" children are rendered as
                                // repeated object elements from related items rather than by
                                // recursion.
                                if (dtoSubItem.Name.Equals("Applications"))
                                {
                                    CreateXmlObjectForDto(dtoSubItem, item, xmlElement, relatedItem, relatedObject, "objectmultiselect");
                                }
                                else if (dtoSubItem.Name.Equals("RERApplication"))
                                {
                                    CreateXmlObjectForDto(dtoSubItem, item, xmlElement, relatedItem, relatedObject, "object");
                                }
                                else if(GetItemPropertyValue(dtoSubItem, "IsList").ToLower().Equals("true"))
                                {
                                    // With IncludeAsListElement, a wrapper element named by the
                                    // child's "Name" property is created for list entries.
                                    XElement itemList = null;
                                    if (GetItemPropertyValue(dtoSubItem, "IncludeAsListElement").ToLower().Equals("true"))
                                    {
                                        itemList = new XElement(GetItemPropertyValue(dtoSubItem, "Name"));
                                    }
                                    // Only the first meta-item relation of the template child is
                                    // used.
                                    var itemMetaitemRelation = _itemMetaitemRelationRepository.GetRelationsByItemId(dtoSubItem.Id).FirstOrDefault();
                                    if (itemMetaitemRelation != null)
                                    {
                                        var itemList2 = new List<ItemDto>();
                                        var relatedMetaItem = itemMetaitemRelation.MetaItem;
                                        foreach (var objectItem in itemList2)
                                        {
                                            var dtoAppItem = _itemRepository.GetById(objectItem.Id);
                                            if (dtoAppItem != null && !string.IsNullOrEmpty(dtoAppItem.ValidatedName))
                                            {
                                                var userListName = GetItemPropertyValue(dtoSubItem, "Name");
                                                XElement userList = null;
                                                if (!string.IsNullOrEmpty(userListName))
                                                {
                                                    userList = new XElement(GetItemPropertyValue(dtoSubItem, "Name"));
                                                    CreateXMLFromDTORelation(dtoSubItem, relatedMetaItem, objectItem, item, userList, relatedItem, responseData, responseData2, parentResponseData, siteItemExport, applicationItem, itemMetaitemRelation, serviceItem, applicationExportLog, currentItemExportLog);
                                                }
                                                else
                                                {
                                                    CreateXMLFromDTORelation(dtoSubItem, relatedMetaItem, objectItem, item, xmlElement, relatedItem, responseData, responseData2, parentResponseData, siteItemExport, applicationItem, itemMetaitemRelation, serviceItem, applicationExportLog, currentItemExportLog);
                                                }
                                                if (itemList != null)
                                                {
                                                    itemList.Add(userList);
                                                }
                                                else if(xmlElement != null)
                                                {
                                                    if (userList != null)
                                                    {
                                                        xmlElement.Add(userList);
                                                    }
                                                }
                                            }
                                        }
                                        // The wrapper is added whenever a relation exists, even
                                        // when no entry element was placed in it.
                                        if (itemList != null)
                                        {
                                            xmlElement.Add(itemList);
                                        }
                                    }
                                    // Every IsList child also gets a regular element filled by
                                    // recursing on its own children with the same item and parent.
                                    var element = new XElement(dtoSubItem.Name);
                                    CreateXMLFromDTORelation(dtoSubItem, mappedMetaItem, item, parentItem, element, relatedItem, responseData, responseData2, parentResponseData, siteItemExport, applicationItem, relatedObject, serviceItem, applicationExportLog, currentItemExportLog);
                                    xmlElement.Add(element);
                                }
                                else
                                {
                                    // When the template child has a meta-item relation, the nested
                                    // call uses it as relatedObject, so nested relation lookups
                                    // start from that relation's item.
                                    var dtoRelation = _itemMetaitemRelationRepository.GetRelationsByItemId(dtoSubItem.Id).FirstOrDefault();
                                    if (dtoRelation != null)
                                    {
                                        var objectItem = new ItemDto();
                                        var element = new XElement(dtoSubItem.Name);
                                        if (objectItem != null)
                                        {
                                            CreateXMLFromDTORelation(dtoSubItem, mappedMetaItem, objectItem, parentItem, element, relatedItem, responseData, responseData2, parentResponseData, siteItemExport, applicationItem, dtoRelation, serviceItem, applicationExportLog, currentItemExportLog);
                                            xmlElement.Add(element);
                                        }
                                        else
                                        {
                                            CreateXMLFromDTORelation(dtoSubItem, mappedMetaItem, item, parentItem, element, relatedItem, responseData, responseData2, parentResponseData, siteItemExport, applicationItem, dtoRelation, serviceItem, applicationExportLog, currentItemExportLog);
                                            xmlElement.Add(element);
                                        }
                                    }
                                    else
                                    {
                                        // Without a relation, the nested element is filled from
                                        // the same item, parent and relatedObject as this level.
                                        var element = new XElement(dtoSubItem.Name);
                                        CreateXMLFromDTORelation(dtoSubItem, mappedMetaItem, item, parentItem, element, relatedItem, responseData, responseData2, parentResponseData, siteItemExport, applicationItem, relatedObject, serviceItem, applicationExportLog, currentItemExportLog);
                                        xmlElement.Add(element);
                                    }

                                }
                                
                                break;
                        }
                    }
                }
                // The parent of dto is loaded with its properties after the loop. This happens in
                // every recursive call, and also after an early break; a dto without ParentId
                // throws here and lands in the catch.
                var parentItem2 = itemAction.Get(new ItemRequestById { Id = dto.ParentId.Value, IncludeProperties = true }).Item;
                // With AddAuthenticationData set on that parent, an "authenticationData" element
                // from CreateAuthenticationData is appended after all child values.
                if (GetItemPropertyValue(parentItem2, "AddAuthenticationData").ToLower().Equals("true"))
                {
                    var authenticationData = new XElement("authenticationData");
                    authenticationData.SetValue(CreateAuthenticationData());
                    xmlElement.Add(authenticationData);
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller gets no signal beyond isValidExport, which
                // the catch does not change.
                TestSyncLibrary.Common.Logger.Error("Export failed : CreateXmlFromDtoRelation ->", ex);
            }
        }

        /// <summary>
        /// Builds a slash-separated path by following RelationId links between export logs while
        /// the linked log belongs to the same service, using each log's ResponseData as a segment.
        /// </summary>
        private string GetSubFolderPath(Repository.Models.ApplicationExportLog applicationExportLog)
        {
            var subPath = "";
            // A log without RelationId yields an empty path, even if it has ResponseData of its
            // own.
            if (applicationExportLog.RelationId != null)
            {
                var relatedItemExportLog = _appExportLogRepository.GetById((int)applicationExportLog.RelationId);
                if (applicationExportLog.RelationId != null)
                {
                    // Example: log C ("C") links to B ("B") of the same service, and B links to A
                    // of another service, giving "B/C"; if B had no RelationId the result would be
                    // "/C".
                    if (applicationExportLog.ItemIdService == relatedItemExportLog.ItemIdService)
                    {
                        subPath = GetSubFolderPath(relatedItemExportLog) + "/" +
                           (!string.IsNullOrEmpty(applicationExportLog.ResponseData) ? applicationExportLog.ResponseData : "");
                    }
                    else
                    {
                        // At a service boundary only this log's ResponseData is used, and the
                        // chain is not followed further.
                        subPath = !string.IsNullOrEmpty(applicationExportLog.ResponseData) ? applicationExportLog.ResponseData : "";
                    }
                }
            }
            // Returns an empty string when there is no relation; the caller appends "/" after the
            // result.
            return subPath;
        }

        /// <summary>
        /// Renders one element named dto.Name for each related object id, with one child element
        /// per collected column, each filled from the matching DataTable row. An exception aborts
        /// the loop but keeps elements already added to xmlElement.
        /// </summary>
        public void CreateXmlObjectForDto(ItemDto dto, ItemDto item, XElement xmlElement, ItemRelationDto relatedItem, Repository.Models.ItemMetaitemRelation relatedObject, string objectType)
        {
            try
            {
                // FilterName stays null when no child matches objectType, and the Add call below
                // then throws into the catch, so nothing is written.
                ItemDto FilterName = null;
                foreach (var objItem in dto.ChildItems)
                {
                    // The first child whose PropertyType matches objectType, ignoring case, names
                    // the property holding the related IDs. Its name also becomes the
                    // "CalnolioApp" column.
                    if (objItem.ItemProperties.Where(obj => obj.Name == "PropertyType" && obj.PropertyValueWord.ToLower() == objectType.ToLower()).FirstOrDefault() != null)
                    {
                        FilterName = objItem;
                        break;
                    }
                }
                // Keys become child element names and values are DataTable column names;
                // "CalnolioApp" reads the column named after the filter property.
                var columns = new Dictionary<string, string>();
                columns.Add("CalnolioApp", FilterName.Name);
                foreach (var objItem in dto.ChildItems)
                {
                    // Only children flagged GetValueFromMetaItemProperty with exactly "true"
                    // (case-sensitive) and having a DefaultValue add a column.
                    if (objItem.ItemProperties.Where(obj => obj.Name.Equals("GetValueFromMetaItemProperty") && obj.PropertyValueWord.Equals("true")).FirstOrDefault() != null)
                    {
                        var defaultValue = objItem.ItemProperties.Where(obj => obj.Name.Equals("DefaultValue")).FirstOrDefault();
                        if (defaultValue != null)
                        {
                            // Example: a child named "Display Name" with DefaultValue "Title" adds
                            // column key "DisplayName", read from the "Title" column. Two children
                            // whose names are equal without whitespace make Add throw.
                            var key = new string(objItem.Name.Where(c => !char.IsWhiteSpace(c)).ToArray());
                            var value = defaultValue.PropertyValueWord;
                            columns.Add(key, value);
                        }
                    }
                }
                int metaItemPropertyId = 0;
                // GetObjectIDs returns the related ids as a comma-separated string and sets
                // metaItemPropertyId through the ref parameter for the query below.
                string appRelatedItemIds = GetObjectIDs(FilterName, item, relatedItem, relatedObject, ref metaItemPropertyId);
                // The item list comes back as JSON, which Newtonsoft deserialises into a DataTable
                // whose "Id" column is read as long.
                var objectsList = (DataTable)JsonConvert.DeserializeObject(itemAction.Get(new ItemListWithPropertiesByMetaItemRequest { Id = metaItemPropertyId,
                        includeChildItems = "false", PropertyName = FilterName.Name
                    }).Data, typeof(DataTable));
                // Ids are used in the order listed, and a repeated id produces a repeated element.
                var relationIds = appRelatedItemIds.Split(',');
                for (int i = 0; i < relationIds.Length; i++)
                {
                    var objectId = relationIds[i];
                    // Each id is parsed with Convert.ToInt64 while rows are compared, so an empty
                    // or non-numeric id throws once any row is checked.
                    var appRelatedObjects = objectsList.AsEnumerable().Where(obj => obj.Field<long>("Id") == Convert.ToInt64(objectId)).Select(row => row);
                    var applicationRelated = appRelatedObjects.FirstOrDefault();
                    var userListName = dto.Name;
                    var userListElement = new XElement(userListName);
                    foreach (var column in columns)
                    {
                        var element = new XElement(column.Key);
                        // An id with no matching row leaves applicationRelated null, and indexing
                        // it throws; the catch then logs the error and stops the remaining ids.
                        element.SetValue(applicationRelated[columns[column.Key]].ToString());
                        userListElement.Add(element);
                    }
                    // Each object's element is appended straight to xmlElement, with no wrapper
                    // around the group.
                    xmlElement.Add(userListElement);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, and isValidExport is left unchanged.
                TestSyncLibrary.Common.Logger.Error("Export failed : CreateXmlObjectForDto ->", ex);
            }
        }
    }
}
