/*
 * Supports the SharePoint export action with helpers for enterprise fields and site columns.
 * CalculateEnterpriseField reads an export request's template name and its earlier export log. It
 * then walks the properties configured under the "Enterprise Field Management" relation and
 * appends an EnterpriseFieldDto to the shared exportDto for each field whose value is newer than
 * the last export, raising the isUpdatedForExport flag when it does. GetXmlForCreateSiteColumn
 * builds the create, update or delete XML node for a site column, and IsUpdatedForExport compares
 * the status dates of a property and its export log. The other members resolve cloned metaitems,
 * encrypt strings with Triple DES, set up an admin-site page and carry data about services,
 * parameters, credentials and content types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Library.SharePoint;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using CommonItem = TestSyncLibrary.Repository.Models.Item;
using Item = TestSyncLibrary.Repository.Models.Item;

namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        /// <summary>
        /// Reports whether a property changed after it was last exported, by comparing the dates of
        /// the newest status entries on both sides. Any parse or conversion error is logged with
        /// both raw status strings and treated as "not updated".
        /// </summary>
        private bool IsUpdatedForExport(ApplicationExportLog exportLog, ItemServiceRelation metaItemProperty)
        {
            try
            {
                // Entries are ordered by their numeric Status and the last one is taken, so the
                // entry with the highest status code is compared, not the most recent date. For
                // entries with codes 1 and 3, the code-3 entry's Date is used.
                var expLogStat = GetDtoListObject<StatusDto>(exportLog.Status).OrderBy(obj => obj.Status).LastOrDefault();
                var enumExpStat = GetDtoListObject<StatusDto>(metaItemProperty.Status).OrderBy(obj => obj.Status).LastOrDefault();
                // If either side has no status entries, the result is false. Only a strictly later
                // property date counts, so equal dates also give false.
                if (expLogStat != null && enumExpStat != null && Convert.ToDateTime(enumExpStat.Date) > Convert.ToDateTime(expLogStat.Date))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Info("IsUpdatedForExport -> ApplicationExportLog.Status: " + exportLog.Status + " | MetaItemProperty.Status: " + metaItemProperty.Status);
                TestSyncLibrary.Common.Logger.Error("IsUpdatedForExport -> ", ex);
                return false;
            }
        }

        /// <summary>
        /// To Get Xml For Create Or Update SiteColumn
        /// </summary>
        /// <param name="serviceType">create, update or delete</param>
        /// <param name="exportLog">exporLog if the SiteColumn is already exported</param>
        /// <param name="displayName">DisplayName of the SiteColumn</param>
        /// <param name="defaultValue">defalt value of the SiteColumn</param>
        /// <param name="name">Name of the SiteColumn</param>
        /// <param name="siteColumnValueType">ValueType of the site column</param>
        /// <param name="CategoryName">GroupName in the xml create node</param>
        /// <returns>Xmlelement to export create/update SiteColumn</returns>
        private XElement GetXmlForCreateSiteColumn(string serviceType, ApplicationExportLog exportLog, string displayName, string defaultValue, string name,
                                                            string siteColumnValueType, string ContentTypeId, string CategoryName, string choiceXml, string propertyValueType, string PropertyJson,
                                                             bool isInheritedColumn, string description, string shortPropertyName)
        {
            // Stays null for an unknown serviceType, or for update/delete without an export log.
            // The method then returns null and callers get no node.
            XElement exportService = null;

            // ToLower makes the service type case-insensitive, so "Create" and "CREATE" both build
            // a NewFields node.
            if (serviceType.ToLower().Equals("create"))
            {
                //Adding the parent Export Node(NewFields) in the xml
                exportService = new XElement("NewFields");
                exportService.SetAttributeValue("Name", displayName);
                // The internal name falls back to the display name when no short property name is
                // given. For example, display name "Project Owner" with an empty short name gives
                // internalName "Project Owner".
                if (!string.IsNullOrEmpty(shortPropertyName))
                {
                    exportService.SetAttributeValue("internalName", shortPropertyName);
                }
                else
                {
                    exportService.SetAttributeValue("internalName", displayName);
                }
            }
            else if (serviceType.ToLower().Equals("update") || serviceType.ToLower().Equals("delete"))
            {
                // Update and delete address the column by the internal name stored as ResponseData
                // from the earlier export, so a column that was never exported cannot be updated
                // or deleted.
                if (exportLog != null)
                {
                        exportService = serviceType.ToLower().Equals("update") ? new XElement("UpdateFields") : new XElement("DeleteFields");
                        exportService.SetAttributeValue("internalName", exportLog.ResponseData);
                }
            }

            if (exportService == null)
            {
                return null;
            }

            //Settings attrubute for Create/Update
            exportService.SetAttributeValue("DisplayName", displayName);
            // XElement.SetAttributeValue removes or skips an attribute when the value is null, so
            // null arguments such as defaultValue or choiceXml leave that attribute out of the
            // node instead of writing it empty.
            exportService.SetAttributeValue("Type", siteColumnValueType);
            exportService.SetAttributeValue("ContentTypeId", ContentTypeId);
            exportService.SetAttributeValue("groupName", CategoryName);
            exportService.SetAttributeValue("defaultValue", defaultValue);
            exportService.SetAttributeValue("choiceXml", choiceXml);
            exportService.SetAttributeValue("propertyValueType", propertyValueType);
            bool checkIsHidden = false;
            // PropertyJson is parsed as a list, and only its first entry's flag is used. An empty
            // list yields false through FirstOrDefault.
            checkIsHidden = GetDtoListObject<PropertyJsonDto>(PropertyJson).Select(w => w.IsHiddenColumn).FirstOrDefault();
            exportService.SetAttributeValue("IsHiddenColumn", checkIsHidden);

            bool checkIsRequired = false;
            // PropertyJson is parsed a second time for the required flag, again reading only the
            // first entry, so both flags come from the same record.
            checkIsRequired = GetDtoListObject<PropertyJsonDto>(PropertyJson).Select(w => w.IsRequiredColumn).FirstOrDefault();
            exportService.SetAttributeValue("IsRequiredColumn", checkIsRequired);
            exportService.SetAttributeValue("IsInheritedColumn", isInheritedColumn);
            exportService.SetAttributeValue("Description", description);
          
            return exportService;
        }

        //Cloned Metaitem should be resolved to its source metaitem for export
        private int VerifyAndGetMetaItemId(int metaItemId)
        {
            // Resolution is a single step: a metaitem 7 cloned from 3 yields 3, and 3's own
            // ClonedMetaItemId is not followed further. A null or zero ClonedMetaItemId keeps the
            // given id.
            var metaItem = _metaItemRepository.GetById(metaItemId);
            if (metaItem.ClonedMetaItemId != null && metaItem.ClonedMetaItemId > 0)
            {
                return metaItem.ClonedMetaItemId.Value;
            }

            return metaItemId;
        }

        #region CalculateEnterpriseField
        /// <summary>
        /// Fills exportDto.EnterpriseFieldDtos for the item being exported. The item must have a
        /// ParentId; otherwise ParentId.Value throws inside the per-relation try, and that relation
        /// is only logged and skipped.
        /// </summary>
        private void CalculateEnterpriseField(ItemDto item, XElement xmlElementExport, ApplicationExportLog expData)
        {
            try
            {
                #region GetTemplateName
                string templateName = string.Empty;
                // The template name is read from a "templateName" child element of the export XML.
                // It stays empty when that element or the XML is absent.
                if (xmlElementExport != null && xmlElementExport.HasElements)
                {
                    if (xmlElementExport.Element("templateName") != null)
                        templateName = xmlElementExport.Element("templateName").Value;
                }

                StatusDto requestDate = null;
                if (expData != null)
                {
                    // As in IsUpdatedForExport, the status entry with the highest code supplies
                    // the date of the previous export request. With no export log, requestDate
                    // stays null, and no value is later blanked for being old.
                    requestDate = GetDtoListObject<StatusDto>(expData.Status).OrderBy(obj => obj.Status).LastOrDefault();
                }
                #endregion

                // Enterprise fields are handled only for "pwa" templates (compared
                // case-insensitively) or when the previous export's response data contains the
                // configured project site collection URL.
                if ((!string.IsNullOrEmpty(templateName) && string.Compare(templateName, "pwa", true) == 0) || (expData != null && expData.ResponseData.Contains(exportDto.ProjectenSiteCollectionUrl)))
                {
                    #region Enterprise Field Management
                    // Finds the item related to the WebMethodGroup metaitem under the name
                    // "Enterprise Field Management". Each of that item's metaitem relations then
                    // describes one enterprise field to calculate.
                    int webMethodId = _metaItemRepository.GetMetaItemByName("WebMethodGroup", ((int)SemanticWord.MetaItem), (int)WordPurpose.Name, ((int)SystemEnterprise.TestSync)).Id;

                    ItemMetaitemRelation properties = _itemMetaitemRelationRepository.GetRelatedMetaItemsFromItem(webMethodId, "Enterprise Field Management").FirstOrDefault();
                    foreach (ItemMetaitemRelation rel in _itemMetaitemRelationRepository.GetRelationsByItemId(properties.ItemId).ToList())
                    {
                        EnterpriseFieldDto fieldDto = new EnterpriseFieldDto();
                        // Each relation gets its own try, so an error while building one field is
                        // logged and the remaining fields are still processed.
                        try
                        {
                            #region Identify currentItem is Eventitem
                            int currentMetaitemId = 0;
                            int otherMetaitemId = 0;
                            Item parentItem = _itemRepository.GetById(item.ParentId.Value);
                            // A match means the item's parent is of the relation's metaitem type,
                            // so the parent's name can supply the field value.
                            if (parentItem != null && parentItem.MetaItemId == rel.MetaitemId)
                            {
                                currentMetaitemId = rel.MetaitemId.Value;
                            }
                            List<ItemRelation> itemRelations = _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(
                                                                                            new List<int> { item.Id },
                                                                                            new List<int> { rel.MetaitemId.Value }
                                                                                            ).ToList();
                            // A match here means the item links to an item of the relation's
                            // metaitem type. The first such linked item can supply the value when
                            // the parent does not match.
                            if (itemRelations != null && itemRelations.Count() > 0)
                            {
                                otherMetaitemId = rel.MetaitemId.Value;
                            }
                            #endregion

                            foreach (var metaProperty in _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationId(rel.Id).ToList())
                            {
                                // Each property's settings are taken from its word with purpose
                                // PropertyDefaultValue. The three branches below read FieldType,
                                // FieldName and UseMetaItemName from that word.
                                ItemMetaitemRelationPropWord defaultValueWord = metaProperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.PropertyDefaultValue);
                                if (metaProperty != null)
                                {
                                    //Check FieldType Word
                                    if (string.Compare(metaProperty.Name, "FieldType", true) == 0 && GetObjectPropertyValueTypes().Contains(metaProperty.ValueType))
                                    {
                                        // FieldType is stored as an object reference, and the
                                        // first referenced item's ValidatedName becomes the field
                                        // type.
                                        IList<ObjectItemDto> objectItem = GetDeserializedObjectItems(defaultValueWord.ObjectItemId);
                                        if (objectItem != null && objectItem.Count > 0)
                                        {
                                            var item1 = _itemRepository.GetById(objectItem[0].Id);
                                            if (item1 != null && !string.IsNullOrEmpty(item1.ValidatedName))
                                            {
                                                fieldDto.FieldType = item1.ValidatedName;
                                            }
                                        }
                                    }
                                    //Check FieldName Word
                                    else if (string.Compare(metaProperty.Name, "FieldName", true) == 0 && (defaultValueWord.WordId != null && defaultValueWord.WordId.Value > 0))
                                    {
                                        fieldDto.FieldName = _wordRepository.GetById(defaultValueWord.WordId.Value).Value;
                                    }
                                    else if (string.Compare(metaProperty.Name, "UseMetaItemName", true) == 0 && GetObjectPropertyValueTypes().Contains(metaProperty.ValueType))
                                    {
                                        IList<ObjectItemDto> objectItem = GetDeserializedObjectItems(defaultValueWord.ObjectItemId);
                                        if (objectItem != null && objectItem.Count > 0)
                                        {
                                            var item1 = _itemRepository.GetById(objectItem[0].Id);
                                            if (item1 != null)
                                            {
                                                //If "Use MetaItemName" is 'Yes' then use related metaItemName as the value.
                                                if (string.Compare(item1.Name, "yes", true) == 0 && rel.MetaItem != null && rel.MetaItem.Words != null && rel.MetaItem.Words.Count > 0)
                                                {
                                                    var metaitem_word = rel.MetaItem.Words.Where(obj => obj.WordPurpose == (int)WordPurpose.Name).FirstOrDefault();
                                                    if (metaitem_word != null)
                                                    {
                                                        int wordId = metaitem_word.WordId;
                                                        fieldDto.Value = _wordRepository.GetById(wordId).Value;
                                                        // The field is cleared when the name word's first
                                                        // status date is earlier than the previous request
                                                        // date, so unchanged names are not sent again.
                                                        // Otherwise the shared isUpdatedForExport flag is
                                                        // set.
                                                        if (requestDate != null && Convert.ToDateTime(GetDtoListObject<StatusDto>(metaitem_word.Status).FirstOrDefault().Date) < Convert.ToDateTime(requestDate.Date))
                                                        {
                                                            fieldDto.Value = string.Empty;
                                                        }
                                                        else
                                                        {
                                                            isUpdatedForExport = true;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The parent is preferred over a linked item when
                                                    // both match. itemId stays 0 when neither matches.
                                                    int itemId = 0;
                                                    if (currentMetaitemId > 0)
                                                    {
                                                        fieldDto.Value = parentItem.ValidatedName;
                                                        itemId = parentItem.Id;
                                                    }
                                                    else if (otherMetaitemId > 0)
                                                    {
                                                        fieldDto.Value = itemRelations[0].ToItem.ValidatedName;
                                                        itemId = itemRelations[0].ToItemId;
                                                    }

                                                    ItemWord i_word = itemAction.GetItemWord(itemId, WordPurpose.Name, -1);
                                                    if (i_word != null && requestDate != null)
                                                    {
                                                        // Only a name word that has a Validated status is
                                                        // checked against the previous request. The date of
                                                        // its first Validated entry decides whether the
                                                        // value is cleared or marks the export as updated.
                                                        if (GetDtoListObject<StatusDto>(i_word.Status).Any(w => w.Status.Equals((int)WordStatus.Validated)))
                                                        {
                                                            if (Convert.ToDateTime(GetDtoListObject<StatusDto>(i_word.Status).Where(w => w.Status.Equals((int)WordStatus.Validated)).FirstOrDefault().Date) < Convert.ToDateTime(requestDate.Date))
                                                            {
                                                                fieldDto.Value = string.Empty;
                                                            }
                                                            else
                                                            {
                                                                isUpdatedForExport = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // A field is queued only with a non-empty value, so cleared
                            // (unchanged) values and relations with no resolvable value produce no
                            // entry.
                            if (!string.IsNullOrEmpty(fieldDto.Value))
                            {
                                exportDto.EnterpriseFieldDtos.Add(fieldDto);
                            }
                        }
                        catch (Exception ex)
                        {
                            TestSyncLibrary.Common.Logger.Error("Export failed inner: CalculateEnterpriseField ->", ex);
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-relation loop, such as the lookups before it, end the
                // calculation and are only logged. Fields added so far stay in exportDto.
                TestSyncLibrary.Common.Logger.Error("Export failed outer: CalculateEnterpriseField ->", ex);
            }
        }
        #endregion

        #region EncryptionMethods
        /// <summary>
        /// Encrypts ASCII text with Triple DES. The key is the 16-byte MD5 hash of Hashtoken, and
        /// ECB mode is used with the provider's default PKCS7 padding, returned as Base64. A 5-byte
        /// input pads to one 8-byte block and yields 12 Base64 characters. An 8-byte input gains a
        /// full padding block, giving 16 bytes and 24 characters.
        /// </summary>
        private string EncryptUsingTripleDES(string sInputText)
        {
            TripleDESCryptoServiceProvider objProvider = new TripleDESCryptoServiceProvider();
            MD5CryptoServiceProvider objMDHashProvider = new MD5CryptoServiceProvider();
            objProvider.Key = objMDHashProvider.ComputeHash(Encoding.ASCII.GetBytes(Hashtoken));
            objProvider.Mode = CipherMode.ECB;
            ICryptoTransform objTransform = objProvider.CreateEncryptor();
            // ASCII encoding replaces non-ASCII characters with '?', so such characters do not
            // survive encryption and decryption.
            byte[] myBytes = Encoding.ASCII.GetBytes(sInputText);
            return Convert.ToBase64String(objTransform.TransformFinalBlock(myBytes, 0, myBytes.Length));
        }
        #endregion

        #region Verticals
        private void AddOrgCasesPage(string webUrl)
        {
            try
            {
                // The admin URL inserts "-admin" before the first dot, so host "abc.example"
                // becomes "abc-admin.example". A URL without a dot makes IndexOf return -1,
                // Substring throws, and the error is only logged.
                int counter = webUrl.IndexOf('.');
                string adminSiteUrl = webUrl.Substring(0, counter) + "-admin" + webUrl.Substring(counter);
                // The manager connects to the admin site because app installation goes through it,
                // while the page itself is created on the original web URL.
                ExportManager m = new ExportManager(adminSiteUrl, this._spCredentials, exportDto);
                //install app before creating page
                m.InstallAppIntoSite(adminSiteUrl, webUrl, "CalnoLio Cases", string.Empty);
                m.CreatePage(webUrl, "OrgCases", "EN");
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
            }
        }
        #endregion

        /// <summary>
        /// Static fields are shared by every SharePointExportAction instance and thread in the
        /// process.
        /// </summary>
        private static object lObj = new object();
        /// <summary>
        ///  StoresItemIDS of all selected items
        /// </summary>
        private static List<string> allChilItemIDs = new List<string>();
    }

    /// <summary>
    /// Credentials carrier. UseApplication is a flag kept alongside the user name, password and
    /// domain.
    /// </summary>
    public class AuthenticationInfo
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public bool UseApplication { get; set; }
    }

    /// <summary>
    /// Describes one service parameter by name, type text and the repository item that defines it.
    /// </summary>
    public class ParameterInfo
    {
        public CommonItem ParameterItem { get; set; }
        public string Parametertype { get; set; }
        public string ParameterName { get; set; }

        public ParameterInfo(string parameterName, string parameterType, CommonItem parameterItem)
        {
            this.ParameterName = parameterName;
            this.Parametertype = parameterType;
            this.ParameterItem = parameterItem;
        }
    }
    /// <summary>
    /// Describes a callable service: its URLs, method names, parameters and the item being exported
    /// through it.
    /// </summary>
    public class ServiceInfo
    {
        public string BaseURL { get; set; }
        public bool IsDynamic { get; set; }
        public string DynamicPart { get; set; }
        private string serviceURL;
        /// <summary>
        /// Service url, prefixed with the dynamic part when the service is dynamic
        /// </summary>
        public string ServiceURL
        {
            // Only the read side is prefixed, and the stored value stays as set. Setting "/svc"
            // with IsDynamic true and DynamicPart "x" reads back "x/svc". A null DynamicPart
            // leaves the URL unprefixed.
            get { return this.IsDynamic ? DynamicPart + this.serviceURL : this.serviceURL; }
            set { this.serviceURL = value; }
        }

        public string MethodName { get; set; }
        public string MethodFullName { get; set; }
        private List<ParameterInfo> parameters;
        public ItemDto ServiceItem { get; set; }
        public bool IsSharePointExport { get; set; }
        public string serviceType { get; set; }
        public List<ParameterInfo> Parameters
        {
            get
            {
                // The list is created on first read, so Parameters never returns null, even after
                // being set to null.
                if (this.parameters == null)
                {
                    this.parameters = new List<ParameterInfo>();
                }
                return parameters;
            }
            set { this.parameters = value; }
        }
        public int itemId { get; set; }
        public int parentItemId { get; set; }

        /// <summary>
        /// Holds text about a previous export of this service, kept alongside the current service
        /// data.
        /// </summary>
        public string oldExportData { get; set; }
    }

    /// <summary>
    /// Records one exported content type: its name, source metaitem, resulting GUID text,
    /// hub-publishing flag and owning application.
    /// </summary>
    public class ExportedContentTypes
    {
        public string ContentTypeName;
        public int MetaItemId;
        public string resultGuid;
        public bool PublishToHub;
        public int ApplicationId;
    }
}
