/*
 * Decides whether exported items, properties and columns need to be sent again, and sends export
 * requests to the remote application. The two validated-word checks compare word status dates with
 * the top status of an ApplicationExportLog. The two lookup methods pull earlier responses out of
 * appExpLogs so they can be reused. InvokeMethod posts a SOAP message through
 * ExecuteWebServiceRequest, and InvokeCSOMMethod hands XML to an ExportManager. Both report
 * through the shared exportCompletedSucessfully flag. A failed ApplyContentTypeToList call clears
 * isContentTypeAppliedToLibrary, and SetServiceTypeForEmptyResponse later reads that flag to turn
 * the same call into "None".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Library.SharePoint;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using System.Xml.Linq;
using System.IO;

namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        /// <summary>
        /// Returns true when a name word tied to the property has a date later than the log's top
        /// status. itemProperty is checked first, and itemRelationProperty is only looked at when
        /// itemProperty or the log is null. Every true result needs a non-null lastStatus, so a log
        /// with no status entries always gives false.
        /// </summary>
        private bool IsItemPropertyValidatedWordUpdated(ItemPropertyDto itemProperty,
           ApplicationExportLog applicationExportLog,
           ItemRelationPropertyDto itemRelationProperty)
        {
            try
            {
                if (itemProperty != null && applicationExportLog != null)
                {
                    // OrderBy sorts by status value, not by date, so this picks the entry with the
                    // highest status value. When several entries share that value, the last one in
                    // the list wins.
                    var lastStatus = GetDtoListObject<StatusDto>(applicationExportLog.Status).OrderBy(obj => obj.Status).LastOrDefault();

                    // Enum.Parse throws if ValueType is not a member name or number. The catch
                    // block then turns that into a false result.
                    var metaItemPropertyValueType = itemProperty.MetaItemProperty != null ? (int)Enum.Parse(typeof(MetaItemPropertyValueType), itemProperty.MetaItemProperty.ValueType) : 0;
                    // Object-valued properties need a value meta item and a value type listed by
                    // GetObjectPropertyValueTypes. For these, both the property's own name words
                    // and the name words of each referenced item are checked.
                    if (itemProperty.MetaItemProperty != null
                        && itemProperty.MetaItemProperty.ValueMetaItemId != null
                        && GetObjectPropertyValueTypes().Contains(metaItemPropertyValueType))
                    {
                        var ipwDtoList = itemPropertyAction.GetItemPropertyWords(itemProperty.Id).Where(obj => obj.WordPurpose == (int)WordPurpose.Name).ToList();
                        foreach (var ipw in ipwDtoList)
                        {
                            // In this branch the first status entry of the word is used, whatever
                            // its status value. If a word has no status entries, FirstOrDefault
                            // returns null, reading Date throws, and the catch makes the method
                            // return false.
                            if (lastStatus != null && Convert.ToDateTime(ipw.Status.FirstOrDefault().Date) > Convert.ToDateTime(lastStatus.Date))
                            {
                                return true;
                            }
                        }

                        // A null Name makes Trim throw, and a non-numeric Id makes Convert.ToInt32
                        // throw. Either one ends in the catch with a false result.
                        foreach (var item in itemProperty.PropertyValueItems)
                        {
                            if (!string.IsNullOrEmpty(item.Name.Trim()))
                            {
                                int itemId = Convert.ToInt32(item.Id);
                                // Items that the repository no longer returns are skipped, so they
                                // can never mark the property as updated.
                                var itemRepo = _itemRepository.GetById(itemId);
                                if (itemRepo != null)
                                {
                                    var itemWord = itemAction.GetItemWord(itemId, WordPurpose.Name, -1);
                                    if (itemWord != null && lastStatus != null)
                                    {
                                        // Only the status entry with value 2 is compared. A word
                                        // with no such entry is skipped.
                                        var wordLastStatus = GetDtoListObject<StatusDto>(itemWord.Status).Where(w => w.Status.Equals((int)WordStatus.Validated)).FirstOrDefault();

                                        // Example: the word was validated one day after the date
                                        // on the log's top status, so the later date makes the
                                        // property count as updated and the method returns true.
                                        if (wordLastStatus != null && Convert.ToDateTime(wordLastStatus.Date) > Convert.ToDateTime(lastStatus.Date))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // In this branch only the Validated status entry of each property word
                        // counts. Words that have never been validated are ignored.
                        var ipwDtoList = itemPropertyAction.GetItemPropertyWords(itemProperty.Id).Where(obj => obj.WordPurpose == (int)WordPurpose.Name).ToList();
                        foreach (var ipw in ipwDtoList)
                        {
                            if (lastStatus != null)
                            {
                                var ipLastStatus = ipw.Status.Where(obj => obj.Status == (int)WordStatus.Validated).FirstOrDefault();
                                if (ipLastStatus != null && Convert.ToDateTime(ipLastStatus.Date) > Convert.ToDateTime(lastStatus.Date))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                else if (itemRelationProperty != null && applicationExportLog != null)
                {
                    // The value type comes from MetaItemProperty first, then from
                    // ItemMetaItemProperty, and falls back to "0". Enum.Parse accepts "0" as a
                    // numeric string.
                    string valueType = itemRelationProperty.MetaItemProperty != null ? itemRelationProperty.MetaItemProperty.ValueType : itemRelationProperty.ItemMetaItemProperty != null ? itemRelationProperty.ItemMetaItemProperty.ValueType : "0";
                    // The same precedence is used here. A missing or null ValueMetaItemId becomes
                    // 0, so the object branch below needs a positive id rather than just a
                    // non-null one.
                    var valueMetaItemId = itemRelationProperty.MetaItemProperty == null ? itemRelationProperty.ItemMetaItemProperty == null ? 0 : itemRelationProperty.ItemMetaItemProperty.ValueMetaItemId ?? 0 : itemRelationProperty.MetaItemProperty.ValueMetaItemId ?? 0;
                    var lastStatus = GetDtoListObject<StatusDto>(applicationExportLog.Status).OrderBy(obj => obj.Status).LastOrDefault();

                    // This parse is not guarded as the itemProperty branch is. An unknown value
                    // type throws into the catch and yields false.
                    var metaItemPropertyValueType = (int)Enum.Parse(typeof(MetaItemPropertyValueType), valueType);
                    if (valueMetaItemId > 0 && GetObjectPropertyValueTypes().Contains(metaItemPropertyValueType))
                    {
                        var ipwDtoList = itemPropertyAction.GetItemPropertyWords(itemRelationProperty.Id).Where(obj => obj.WordPurpose == (int)WordPurpose.Name).ToList();
                        foreach (var ipw in ipwDtoList)
                        {
                            if (lastStatus != null && Convert.ToDateTime(ipw.Status.FirstOrDefault().Date) > Convert.ToDateTime(lastStatus.Date))
                            {
                                return true;
                            }
                        }

                        foreach (var item in itemRelationProperty.PropertyValueItems)
                        {
                            if (!string.IsNullOrEmpty(item.Name.Trim()))
                            {
                                int itemId = Convert.ToInt32(item.Id);
                                var itemRepo = _itemRepository.GetById(itemId);
                                if (itemRepo != null)
                                {
                                    var itemWord = itemAction.GetItemWord(itemId, WordPurpose.Name, -1);
                                    if (itemWord != null && lastStatus != null)
                                    {
                                        var wordLastStatus = GetDtoListObject<StatusDto>(itemWord.Status).Where(w => w.Status.Equals((int)WordStatus.Validated)).FirstOrDefault();

                                        if (wordLastStatus != null && Convert.ToDateTime(wordLastStatus.Date) > Convert.ToDateTime(lastStatus.Date))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        var ipwDtoList = itemPropertyAction.GetItemPropertyWords(itemRelationProperty.Id).Where(obj => obj.WordPurpose == (int)WordPurpose.Name).ToList();
                        foreach (var ipw in ipwDtoList)
                        {
                            if (lastStatus != null)
                            {
                                var ipLastStatus = ipw.Status.Where(obj => obj.Status == (int)WordStatus.Validated).FirstOrDefault();
                                if (ipLastStatus != null && Convert.ToDateTime(ipLastStatus.Date) > Convert.ToDateTime(lastStatus.Date))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers see false and treat the
                // property as not updated.
                Logger.Error("Export failed : IsItemPropertyValidatedWordUpdated ->", ex);
            }
            return false;
        }


        /// <summary>
        /// To check condition on Meta Item Property whether Property Value was validated newly or some of its word was validated newly
        /// </summary>
        /// <param name="metaItemProperty"></param>
        /// <param name="applicationExportLog"></param>
        /// <returns></returns>
        private bool IsMetaItemPropertyValidatedWordUpdated(MetaItemPropertyDto metaItemProperty, ApplicationExportLog applicationExportLog)
        {
            // metaItemProperty is dereferenced without a null check, and there is no try block, so
            // a null argument throws to the caller.
            if (applicationExportLog != null)
            {
                // Only the last word the repository returns is checked, so the result depends on
                // the order that repository gives.
                var metaItemPropertyWord = _metaItemPropertyWordRepository.GetByMetaItemPropertyId_WithWord(metaItemProperty.Id).LastOrDefault();
                if (metaItemPropertyWord != null)
                {
                    var lastStatus = GetDtoListObject<StatusDto>(applicationExportLog.Status).OrderBy(obj => obj.Status).LastOrDefault();
                    // The date comparison is left to StatusUpdated, which gets the word's status
                    // and the log's highest-valued status entry.
                    if (StatusUpdated(metaItemPropertyWord.Status, lastStatus))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates the soap message to be triggered to the application
        /// </summary>
        /// <param name="dtoString">The string containing the XML of the DTO object for the Item/Item Property/List/List Property, etc</param>
        /// <param name="methodName">Name of the method to be called on the application</param>
        /// <returns></returns>
        private string CreateSoapMessage(string dtoString, string methodName)
        {
            return string.Empty;
        }

        /// <summary>
        /// Posts soapMessage to BaseURL plus ServiceURL, with MethodFullName as the SOAP action,
        /// and writes the raw response to the export log file. It returns the response text, or an
        /// empty string when the request fails or the response carries an error.
        /// </summary>
        private string InvokeMethod(ServiceInfo serviceObject, string soapMessage)
        {
            string response = "";
            // The flag is reset on every call. It ends up false when the request fails or the
            // response carries an error, so each call reports its own outcome.
            exportCompletedSucessfully = true;
            try
            {
                response = ExecuteWebServiceRequest(serviceObject.BaseURL + serviceObject.ServiceURL,
               serviceObject.MethodFullName, soapMessage);

                WriteToLogFile(exportLogFile, response);
                string errorMessage = string.Empty;
                // An error is "IControler Exception" (case-sensitive) or any <errorcode> tag other
                // than the all-zero code. The errorcode test lowercases the response, so
                // <ErrorCode>0x00000000</ErrorCode> passes as success.
                if (response.Contains("IControler Exception") || (response.ToLower().Contains("<errorcode>") && !response.ToLower().Contains("<errorcode>0x00000000</errorcode>")))
                {
                    errorMessage = response;
                    // The full response is kept as the message only when it has the "IControler
                    // Exception" text and also the all-zero code. In every other error case the
                    // message is "Response With Error".
                    if (!response.ToLower().Contains("<errorcode>0x00000000</errorcode>"))
                        errorMessage = "Response With Error";

                    response = "";
                    exportCompletedSucessfully = false;
                    // The catch below handles this exception, so the caller never sees it. The
                    // caller gets an empty string and a false exportCompletedSucessfully.
                    throw new Exception("IControler error in Webservice.." + errorMessage);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Export failed : InvokeMethod ->", exception);
                exportCompletedSucessfully = false;
                // Clearing this flag makes SetServiceTypeForEmptyResponse return "None" for later
                // ApplyContentTypeToList calls in the same run.
                if (serviceObject.MethodFullName.Contains("ApplyContentTypeToList"))
                {
                    isContentTypeAppliedToLibrary = false;
                }
            }

            return response;
        }

        /// <summary>
        /// Sends xmlElementExport through an ExportManager when the service type or key needs an
        /// export. Otherwise it reuses oldExportData. It sets exportCompletedSucessfully and
        /// bExportNotRequired for the caller to read after the call.
        /// </summary>
        private string InvokeCSOMMethod(ServiceInfo serviceObject, string serviceUniqueKey, XElement xmlElementExport)
        {
            string response = "";
            exportCompletedSucessfully = true;
            // This flag is reset on every call. It only ends up true when the remote side answers
            // with a warning or when old export data is reused.
            bExportNotRequired = false;
      
            try
            {
                Logger.Info($"InvokeCSOMMethod {serviceObject.serviceType} | {serviceUniqueKey} | XmlElementExport: {xmlElementExport}");

                // When isUpdatedForExport is false, create, delete and sync calls are still
                // exported. Update calls are exported only for the site collection, list and
                // document library keys. Every comparison ignores case, so the case of
                // ConstManageSiteCollection does not matter.
                bool isExportRequired = isUpdatedForExport;
                if (!isUpdatedForExport)
                {
                    if (string.Compare(serviceObject.serviceType.ToLower(), "create", true) == 0
                        || string.Compare(serviceObject.serviceType.ToLower(), "delete", true) == 0
                        || string.Compare(serviceObject.serviceType.ToLower(), "sync", true) == 0)
                    {
                        isExportRequired = true;
                    }
                }
                if (string.Compare(serviceObject.serviceType.ToLower(), "update", true) == 0)
                {
                    if (string.Compare(serviceUniqueKey.ToLower(), ConstManageSiteCollection, true) == 0
                        || string.Compare(serviceUniqueKey.ToLower(), "managelist", true) == 0
                        || string.Compare(serviceUniqueKey.ToLower(), "managedocumentlibrary", true) == 0)
                    {
                        isExportRequired = true;
                    }
                }

                // If MethodName is null, or no export is needed and there is no oldExportData,
                // neither branch runs and the method returns an empty string.
                if (serviceObject.MethodName != null && isExportRequired)
                {
                    WriteToLogFile(exportLogFile, string.Format("Export Start at : {0}", DateTime.Now));
                    // A new ExportManager is built for each call, using the full site URL,
                    // SpCredentials and the shared exportDto.
                    ExportManager exportManager = new ExportManager(serviceObject.BaseURL + serviceObject.DynamicPart, SpCredentials, exportDto);
                    WriteToLogFile(exportLogFile, serviceObject.BaseURL + serviceObject.DynamicPart);
                    WriteToLogFile(exportLogFile, xmlElementExport.ToString());

                    response = exportManager.CallCSOMMethod(serviceUniqueKey, xmlElementExport, serviceObject.BaseURL + serviceObject.DynamicPart, serviceObject.serviceType);

                    WriteToLogFile(exportLogFile, string.Format("Export End at : {0}", DateTime.Now));
                    WriteToLogFile(exportLogFile, "Response from application:");
                    WriteToLogFile(exportLogFile, response);
                    string errorMessage = string.Empty;

                    // This uses the same error test as InvokeMethod. The throw below is caught in
                    // this method, so the caller only sees an empty response and a false flag.
                    if (response.Contains("IControler Exception") || (response.ToLower().Contains("<errorcode>") && !response.ToLower().Contains("<errorcode>0x00000000</errorcode>")))
                    {
                        errorMessage = response;
                        if (response.ToLower().Contains("<errorcode>0x00000000</errorcode>"))
                            errorMessage = "Response With Error";

                        response = "";
                        exportCompletedSucessfully = false;
                        throw new Exception("IControler error in Webservice.." + errorMessage);
                    }

                    // The text checks ignore case, and "warning" is tested first. A response with
                    // both words counts as a warning: it is treated as needing no export and is
                    // returned empty.
                    if (response.ToLower().Contains("warning"))
                    {
                        bExportNotRequired = true;
                        response = "";
                    }
                    else if(response.ToLower().Contains("information"))
                    {
                        response = "";
                    }
                }
                else if (!isExportRequired && !string.IsNullOrEmpty(serviceObject.oldExportData))
                {
                    // Data saved from an earlier export is returned as this call's response, and
                    // the call is marked as needing no export.
                    response = serviceObject.oldExportData;
                    bExportNotRequired = true;
                }
            }
            catch (Exception exception)
            {
                Logger.Info("Url: " + serviceObject.BaseURL + serviceObject.DynamicPart);
                Logger.Info("XmlElementExport: " + xmlElementExport.ToString());
                Logger.Error("Export failed : InvokeCSOMMethod ->", exception);
                exportCompletedSucessfully = false;
            }

            // The enterprise fields are replaced with an empty list after every call, whether it
            // succeeded or failed, so fields gathered for one call do not carry into the next.
            exportDto.EnterpriseFieldDtos = new List<EnterpriseFieldDto>();

            WriteToLogFile(exportLogFile, "\n");
            return response;
        }

        /// <summary>
        /// Creates the authentication data to be sent to the application
        /// </summary>
        /// <returns></returns>
        private string CreateAuthenticationData()
        {
            // Joins the user name, password and domain with character code 3 between them, then
            // passes the result to EncryptUsingTripleDES. A null authenticationInfo throws here.
            var sb = new System.Text.StringBuilder(authenticationInfo.UserName);
            sb.Append((char)0x3);
            sb.Append(authenticationInfo.Password);
            sb.Append((char)0x3);
            sb.Append(authenticationInfo.Domain);
            return EncryptUsingTripleDES(sb.ToString());
        }

        /// <summary>
        /// To get item response export log already published in Hub for an item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="applicationItem"></param>
        /// <param name="parentItem"></param>
        /// <param name="parentExpLog"></param>
        /// <param name="serviceItem"></param>
        /// <param name="serviceObject"></param>
        /// <returns></returns>
        private List<string> GetContentTypeResponseAlreadyPublishedInHub(ItemDto item,
            Item applicationItem, ItemDto parentItem, ApplicationExportLog parentExpLog, ItemDto serviceItem, ServiceInfo serviceObject)
        {
            // The list holds at most one response, and only when IsItemExportedToApplication finds
            // no existing log. The hub flag is checked before the site-collection flag, and logs
            // tied to the parent item are the fallback. serviceItem is dereferenced without a null
            // check.
            List<string> response = new List<string>();
            bool isCompletedExport = false;
            if (IsItemExportedToApplication(item, applicationItem, (parentItem != null ? parentItem.Id : 0),
                parentExpLog, false, null, serviceItem.Id) == null)
            {
                if (isItemPublishedToHub)
                {
                    // Takes the latest log for this child item that is marked "publishedToHub",
                    // has a non-empty response and belongs to the same application.
                    ApplicationExportLog itemExpLog = appExpLogs.LastOrDefault(obj => obj.ItemIdChild != null && obj.ItemIdChild == item.Id
                    && (!string.IsNullOrEmpty(obj.ResponseData) && obj.ResponseData2 == "publishedToHub")
                    && (applicationItem != null && obj.ApplicationId != null && applicationItem.Id == obj.ApplicationId));

                    if (itemExpLog != null)
                    {
                        var itemLastStatus = GetDtoListObject<StatusDto>(itemExpLog.Status).OrderBy(obj => obj.Status).LastOrDefault();
                        // A log whose highest-valued status is Deleted is treated as finished, so
                        // its response is not reused and the list stays empty.
                        if (itemLastStatus != null && itemLastStatus.Status == (int)ExportStatus.Deleted)
                        {
                            isCompletedExport = true;
                        }

                        if (!string.IsNullOrEmpty(itemExpLog.ResponseData) && !isCompletedExport)
                        {
                            response.Add(itemExpLog.ResponseData);
                        }
                    }
                }
                else if (isItemPublishedToSiteCollection)
                {
                    // Site-collection matches must also share the ItemIdParent of parentExpLog. A
                    // null parentExpLog matches nothing.
                    ApplicationExportLog itemExpLog = appExpLogs.LastOrDefault(obj => obj.ItemIdChild != null && obj.ItemIdChild == item.Id
                        && parentExpLog != null && obj.ItemIdParent == parentExpLog.ItemIdParent
                        && (!string.IsNullOrEmpty(obj.ResponseData) && obj.ResponseData2 == "publishedToSiteCollection")
                        && (applicationItem != null && obj.ApplicationId != null && applicationItem.Id == obj.ApplicationId));

                    if (itemExpLog != null)
                    {
                        var itemLastStatus = GetDtoListObject<StatusDto>(itemExpLog.Status).OrderBy(obj => obj.Status).LastOrDefault();
                        if (itemLastStatus != null && itemLastStatus.Status == (int)ExportStatus.Deleted)
                        {
                            isCompletedExport = true;
                        }

                        if (!string.IsNullOrEmpty(itemExpLog.ResponseData) && !isCompletedExport)
                        {
                            response.Add(itemExpLog.ResponseData);
                        }

                    }
                }
                else
                {
                    // Logs published to the hub are excluded here. As above, an entry whose last
                    // status is 4 is treated as completed, and its response is not reused.
                    ApplicationExportLog itemExpLog = appExpLogs.LastOrDefault(obj => obj.ItemIdChild != null && parentItem != null
                        && obj.ItemIdParent > 0 && obj.ItemIdParent == parentItem.Id && obj.ItemIdChild == item.Id
                        && !string.IsNullOrEmpty(obj.ResponseData) && obj.ResponseData2 != "publishedToHub"
                        && (applicationItem != null && obj.ApplicationId != null && applicationItem.Id == obj.ApplicationId));

                    if (itemExpLog != null)
                    {
                        var itemLastStatus = GetDtoListObject<StatusDto>(itemExpLog.Status).OrderBy(obj => obj.Status).LastOrDefault();
                        if (itemLastStatus != null && itemLastStatus.Status == (int)ExportStatus.Deleted)
                        {
                            isCompletedExport = true;
                        }

                        if (!string.IsNullOrEmpty(itemExpLog.ResponseData) && !isCompletedExport)
                        {
                            response.Add(itemExpLog.ResponseData);
                        }
                    }
                }
            }
            return response;
        }


        /// <summary>
        /// To get item column response export log already published in Hub for an item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="appExpLog"></param>
        /// <param name="serviceObject"></param>
        /// <param name="columnId"></param>
        /// <param name="isCustomColumn"></param>
        /// <returns></returns>
        private string GetContentTypeColumnResponseAlreadyPublishedInHub(ItemDto item, ApplicationExportLog appExpLog,
            ServiceInfo serviceObject,
            int columnId, bool isCustomColumn)
        {
            // When appExpLog is given, its ResponseData is returned as it is. Otherwise a hub log
            // is only searched for when DynamicPart is a substring of contentHubUrl. An empty
            // string means no reusable response.
            string response = string.Empty;
            bool isCompletedExport = false;
            if (appExpLog == null)
            {
                if (contentHubUrl.Contains(serviceObject.DynamicPart))
                {
                    ApplicationExportLog columnExportLog;
                    // Standard columns are matched on MetaitemPropertyId, and custom columns on
                    // ItemIdChild. Either way the latest matching "publishedToHub" entry wins.
                    if (!isCustomColumn)
                        columnExportLog = appExpLogs.LastOrDefault(obj => obj.MetaitemPropertyId != null &&
                            obj.MetaitemPropertyId == columnId &&
                            (!string.IsNullOrEmpty(obj.ResponseData) && obj.ResponseData2 == "publishedToHub"));
                    else
                        columnExportLog = appExpLogs.LastOrDefault(obj => obj.ItemIdChild != null && obj.ItemIdChild == columnId
                        && (!string.IsNullOrEmpty(obj.ResponseData) && obj.ResponseData2 == "publishedToHub"));

                    if (columnExportLog != null)
                    {
                        var itemLastStatus = GetDtoListObject<StatusDto>(columnExportLog.Status).OrderBy(obj => obj.Status).LastOrDefault();
                        if (itemLastStatus != null && itemLastStatus.Status == (int)ExportStatus.Deleted)
                        {
                            isCompletedExport = true;
                        }

                        if (!string.IsNullOrEmpty(columnExportLog.ResponseData) && !isCompletedExport)
                        {
                            response = columnExportLog.ResponseData;
                        }
                    }
                }
            }
            else
            {
                response = appExpLog.ResponseData;
            }
            return response;
        }

        /// <summary>
        /// Set Service Type to "None", if the service type is updated to Add but there are no existing records for response
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="responseList"></param>
        /// <param name="serviceObject"></param>
        /// <returns></returns>
        private string SetServiceTypeForEmptyResponse(string serviceType, List<string> responseList, ServiceInfo serviceObject)
        {
            // The five create methods listed become "None" when no earlier response exists. The
            // method name is uppercased first, so case does not matter.
            if (serviceObject.MethodName != null && responseList.Count() < 1)
            {
                string methodName = serviceObject.MethodName.ToUpper();
                if (methodName.Equals("CREATESITECOLLECTIONFORCUSTOMTEMPLATE") || methodName.Equals("CREATESITEFORCUSTOMTEMPLATE")
                    || methodName.Equals("CREATETAXONOMYGROUP") || methodName.Equals("CREATETAXONOMYTERM") || methodName.Equals("CREATETAXONOMYTERMSET"))
                {
                    serviceType = "None";
                }
            }
            // These checks run whether or not the create rule above applied, and only the first
            // one that matches takes effect. ApplyContentTypeToList is suppressed after a failed
            // apply. DeleteContentType on Lists.asmx is suppressed when the content type was not
            // removed. DeleteList on Lists.asmx is suppressed while items remain in the list.
            if (!isContentTypeAppliedToLibrary && serviceObject.MethodFullName.ToUpper().Contains("APPLYCONTENTTYPETOLIST"))
            {
                serviceType = "None";
            }
            else if (!isContentTypeRemovedFromList && serviceObject.MethodFullName.ToUpper().Contains("DELETECONTENTTYPE")
                && serviceObject.ServiceURL.ToUpper().Contains("LISTS.ASMX"))
            {
                serviceType = "None";
            }
            else if (isItemsPresentInList && serviceObject.MethodFullName.ToUpper().Contains("DELETELIST")
                && serviceObject.ServiceURL.ToUpper().Contains("LISTS.ASMX"))
            {
                serviceType = "None";
            }
            // When none of the rules match, the incoming serviceType is returned unchanged.
            return serviceType;
        }

        /// <summary>
        /// To send request with soapmessage to application
        /// </summary>
        /// <param name="requestServiceURL"></param>
        /// <param name="requestServiceMethodFullName"></param>
        /// <param name="soap"></param>
        /// <returns></returns>
        private string ExecuteWebServiceRequest(string requestServiceURL, string requestServiceMethodFullName, string soap)
        {
            // Sends a SOAP POST and returns the whole response body. It returns an empty string
            // when there is no response stream. Exceptions from GetResponse are not caught here
            // and reach the caller.
            string result = string.Empty;
            System.Net.HttpWebRequest webRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(requestServiceURL);
            webRequest.Headers.Add("SOAPAction", requestServiceMethodFullName);
            webRequest.ContentType = "text/xml; charset=UTF-8";
            webRequest.Method = "POST";
            // Asking for the identity encoding means the body arrives uncompressed and can be read
            // as plain text. The timeout is 165000 milliseconds, which is 165 seconds.
            webRequest.Headers.Add("Accept-Encoding", "identity");
            webRequest.Timeout = 165000;
            // Explicit network credentials are set only when authenticationInfo exists. Otherwise
            // the request keeps the default WebRequest credential behaviour.
            if (this.authenticationInfo != null)
            {
                webRequest.UseDefaultCredentials = false;
                webRequest.Credentials = new System.Net.NetworkCredential(this.authenticationInfo.UserName, this.authenticationInfo.Password, this.authenticationInfo.Domain);
            }

            using (System.IO.Stream stream = webRequest.GetRequestStream())
            {
                // StreamWriter writes UTF-8 by default, which matches the charset in the content
                // type. Disposing the writer also closes the request stream before GetResponse is
                // called.
                using (var streamWriter = new System.IO.StreamWriter(stream))
                {
                    streamWriter.Write(soap);
                }
            }

            using (System.IO.Stream responseStream = webRequest.GetResponse().GetResponseStream())
            {
                if (responseStream != null)
                {
                    System.IO.StreamReader responseReader = new System.IO.StreamReader(responseStream);
                    result = responseReader.ReadToEnd();
                }
            }

            return result;
        }

    }
}
