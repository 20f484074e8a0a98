/*
 * Keeps SharePoint site columns and two mapping lists in line with exported property definitions.
 * Create finds or adds a root-web site column and links it to a content type through
 * ApplyColumnOnContentType. It then hands off to Update for title, group, form visibility and the
 * required flag. Both return the internal name, or the exception message wrapped in errorcode
 * tags. SyncColumnsForSPFA works on a separate context for the projects site collection: it first
 * writes content-type/category items, then column/category items that point at them through a
 * CTName#Category key. The JSLink helpers fill a template script for a field and upload it to the
 * site assets library.
 */
using Microsoft.SharePoint.Client;
using System.Security;
using Microsoft.SharePoint.Client.Taxonomy;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Constants;
using TestSyncLibrary.Common.Dto;
using System.Data;

namespace TestSyncLibrary.Library.SharePoint
{
    /// <summary>
    /// This class is used to hold all the column related operations
    /// </summary>
    public class ColumnManager : EntityManager
    {
        #region Constructor

        /// <summary>
        /// Column manager constructor
        /// </summary>
        /// <param name="siteUrl">Site URL</param>
        /// <param name="credentials">SharePoint credentials</param>
        public ColumnManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto) : base(siteUrl, credentials, exportDto)
        {
        }

        #endregion

        #region Field level methods

        /// <summary>
        /// Creates the site column in the root web unless one with that internal name or title is
        /// there already, links it to the content type, and then sets title, group, hidden and
        /// required through Update. A new column is declared under internalName (or name when
        /// empty); Group and Description go on the field.
        /// </summary>
        /// <returns>Internal column name, or an error code</returns>
        public string Create(string name, string groupName, string type, string contentTypeId, ExportDto exportDto, string defaultValue, string choiceXml, string propertyValueType,
            bool isHiddenColumn, bool isRequiredColumn, string description, string internalName)
        {
            string newInternalName = string.Empty;

            try
            {
                Logger.Info("Create Column: " + name + " | Type: " + type + " | ContentTypeId: " + contentTypeId);
                var rootWeb = clientContext.Site.RootWeb;
                // The schema name is the internal name when one is given, else the display name;
                // for example name "Project Phase" with an empty internalName gives "Project
                // Phase".
                string schemaName = string.IsNullOrEmpty(internalName) ? name : internalName;
                // A match on either the schema name or the title counts as existing, so a column
                // whose title equals name is reused even if its internal name differs.
                var existingFields = clientContext.LoadQuery(rootWeb.Fields.Where(f => f.InternalName == schemaName || f.Title == name));
                clientContext.ExecuteQuery();

                Field field = existingFields.FirstOrDefault();
                if (field == null)
                {
                    // Values are escaped because they go inside single-quoted XML attributes; an
                    // apostrophe in a group name would otherwise end the attribute early.
                    string attributes = " Group='" + SecurityElement.Escape(groupName) + "' Description='" + SecurityElement.Escape(description) + "'";
                    // The true argument adds the field to the default view; the extra Group and
                    // Description attributes are handed to GetFieldXml along with the type data.
                    field = rootWeb.Fields.AddFieldAsXml(GetFieldXml(schemaName, type, defaultValue, choiceXml, propertyValueType, attributes), true, AddFieldOptions.DefaultValue);
                    clientContext.Load(field);
                    clientContext.ExecuteQuery();
                }

                // The field's own internal name is used from here on, so a column found by title
                // is linked and updated under its existing internal name.
                ApplyColumnOnContentType(field.InternalName, contentTypeId);
                // The result of Update is returned as is, so an error code from Update reaches the
                // caller even though this method did not throw.
                newInternalName = Update(field.InternalName, name, groupName, isHiddenColumn, contentTypeId, isRequiredColumn);
            }
            catch (Exception ex)
            {
                // Any failure, including one from the lookup or AddFieldAsXml, turns into an
                // errorcode-wrapped message instead of an exception.
                newInternalName = "<errorcode>" + ex.Message + "</errorcode>";

                Logger.Error("Create Column : " + ex.ToString());
            }

            return newInternalName;
        }

        /// <summary>
        /// Update column title and group, optionally show it on the display form only,
        /// and set whether it is required on the content type
        /// </summary>
        /// <param name="internalName">Internal name</param>
        /// <param name="title">Title</param>
        /// <param name="group">Group</param>
        /// <param name="hiddenColumn">Hidden column value</param>
        /// <param name="ContentTypeId">Content type id</param>
        /// <param name="isRequired">Required column value</param>
        /// <returns>Internal column name, or an error code</returns>
        public string Update(string internalName, string title, string group, bool hiddenColumn, string ContentTypeId, bool isRequired)
        {
            string newInternalName = string.Empty;

            try
            {
                var rootWeb = clientContext.Site.RootWeb;
                // GetByInternalNameOrTitle only queues the lookup; an unknown name fails at the
                // ExecuteQuery below and lands in the outer catch.
                var field = rootWeb.Fields.GetByInternalNameOrTitle(internalName);

                // Empty title or group leaves the current value untouched.
                if (!string.IsNullOrEmpty(title))
                {
                    field.Title = title;
                }

                if (!string.IsNullOrEmpty(group))
                {
                    field.Group = group;
                }
                field.Update();
                clientContext.Load(field);
                clientContext.ExecuteQuery();

                // From here the internal name counts as the result; failures in the two inner
                // blocks are only logged and do not change it.
                newInternalName = internalName;

                if (hiddenColumn)
                {
                    try
                    {
                        // A separate field handle is loaded (Id only) before the form visibility
                        // calls, which are then sent together with Update in one round trip.
                        var currField = rootWeb.Fields.GetByInternalNameOrTitle(newInternalName);
                        clientContext.Load(currField, f => f.Id);
                        clientContext.ExecuteQuery();

                        // The flag does not hide the column: it stays visible but shows only on
                        // the display form, not on the new or edit forms.
                        currField.Hidden = false;
                        currField.SetShowInDisplayForm(true);
                        currField.SetShowInEditForm(false);
                        currField.SetShowInNewForm(false);

                        currField.Update();
                        clientContext.ExecuteQuery();
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("Exception whilemaking column hidden : ");
                        Logger.Error(ex);
                    }

                }
                // Required is set on the content type's field link, not on the site column, so it
                // applies only within that content type.
                try
                {
                    var contentType = rootWeb.ContentTypes.GetById(ContentTypeId);

                    // Looking the field up through the content type resolves only when the column
                    // is linked to it, which Create ensures beforehand.
                    var currField = contentType.Fields.GetByInternalNameOrTitle(newInternalName);
                    clientContext.Load(currField, f => f.Id);
                    clientContext.ExecuteQuery();

                    if (contentType.FieldLinks.GetById(currField.Id) != null)
                    {
                        contentType.FieldLinks.GetById(currField.Id).Required = isRequired;
                        // Update(true) pushes the changed link down to content types that inherit
                        // from this one.
                        contentType.Update(true);
                        clientContext.ExecuteQuery();
                    }

                }
                catch (Exception ex)
                {
                    Logger.Info("Exception whilemaking column hidden : ");
                    Logger.Error(ex);
                }

            }
            catch (Exception ex)
            {
                newInternalName = "<errorcode>" + ex.Message + "</errorcode>";

                Logger.Error("Update Column : " + ex.ToString());
            }

            return newInternalName;
        }
        #endregion

        /// <summary>
        /// Order matters: the column mapping step looks up the category items that the first step
        /// creates, and skips columns whose category item is missing.
        /// </summary>
        public void SyncColumnsForSPFA(string CTName, string CTID, ExportDto exportDto, List<MIPropertyToSharePointColumnDto> columnToExport)
        {
            CreateItemsContentTypeCategoryMapping(exportDto, CTName, CTID, columnToExport);           
            CreateItemsColumnCategoryMapping(exportDto, CTName, CTID, columnToExport);
        }

        private void CreateItemsContentTypeCategoryMapping(ExportDto exportDto, string CTName, string CTID, List<MIPropertyToSharePointColumnDto> columnToExport)
        {
            try
            {
                // One row per input column with a non-empty category, so a category shared by
                // several columns appears several times; later rows just rewrite its sequence.
                DataTable dtCategory = GetCategoryDataTable(columnToExport);                               
                // The mapping lists live on the projects site collection, not on the site this
                // manager was built for, hence a separate context.
                ClientContext dcContext = CreateClientContext(exportDto.ProjectenSiteCollectionUrl);              
                List CategoryList = dcContext.Web.Lists.GetByTitle(exportDto.CTCategoryMappingList);

                foreach (DataRow category in dtCategory.Rows)
                {

                    CamlQuery categoryhQuery = new CamlQuery();
                    // The key joins content type and category, e.g. CTName "Contract" and category
                    // "Algemeen" give "Contract#Algemeen"; it is escaped because it sits inside
                    // CAML XML.
                    categoryhQuery.ViewXml = "<View><Query><Where><Eq><FieldRef Name ='CategorieMetInhoudstype'/><Value Type ='Text'>" + SecurityElement.Escape(CTName + "#" + category["CategoryName"]?.ToString()) + "</Value></Eq></Where></Query></View>";
                    ListItemCollection categotyItem = CategoryList.GetItems(categoryhQuery);
                    dcContext.Load(categotyItem);
                    dcContext.ExecuteQuery();

                    // A new item is queued only and is sent with the next ExecuteQuery, either the
                    // next row's query or the final call after the loop.
                    if (categotyItem.Count == 0)
                    {
                        ListItemCreationInformation listCreationInformation = new ListItemCreationInformation();
                        ListItem item = CategoryList.AddItem(listCreationInformation);

                        item["Title"] = CTName;
                        item["InhoudstypeNaam"] = CTName;
                        item["Categorie"] = category["CategoryName"];
                        item["CategorieVolgorde"] = category["CategorySeq"];
                        item["InhoudstypeGUID"] = CTID;
                        item["CategorieMetInhoudstype"] = CTName + "#" + category["CategoryName"]?.ToString();

                        item.Update();
                    }
                    else
                    {
                        // An existing item only gets its sequence refreshed; the other fields keep
                        // their stored values.
                        categotyItem[0]["CategorieVolgorde"] = category["CategorySeq"];
                        categotyItem[0].Update();
                        dcContext.ExecuteQuery();
                    }
                }

                dcContext.ExecuteQuery();               
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private void CreateItemsColumnCategoryMapping(ExportDto exportDto, string CTName, string CTID, List<MIPropertyToSharePointColumnDto> columnToExport)
        {
            try
            {
                DataTable dtColumn = GetColumnDataTable(columnToExport);
                ClientContext dcContext = CreateClientContext(exportDto.ProjectenSiteCollectionUrl);                
                List ColumnList = dcContext.Web.Lists.GetByTitle(exportDto.ColumnCategoryMappingList);

                foreach (DataRow column in dtColumn.Rows)
                {
                    // The category lookup runs again for every column row, one server round trip
                    // per column before the column query.
                    List CategoryList = dcContext.Web.Lists.GetByTitle(exportDto.CTCategoryMappingList);
                    CamlQuery categoryhQuery = new CamlQuery();

                    categoryhQuery.ViewXml = "<View><Query><Where><Eq><FieldRef Name ='CategorieMetInhoudstype'/><Value Type ='Text'>" + SecurityElement.Escape(CTName + "#" + column["CategoryName"]?.ToString()) + "</Value></Eq></Where></Query></View>";
                    ListItemCollection categotyItem = CategoryList.GetItems(categoryhQuery);
                    dcContext.Load(categotyItem);
                    dcContext.ExecuteQuery();
                    
                    // Columns without a matching category item, including those with an empty
                    // category, produce no column mapping item.
                    if (categotyItem.Count > 0)
                    {
                        FieldLookupValue CategoryValue = new FieldLookupValue();
                        // The Categorie lookup is set from the found item's Id, tying the column
                        // item to its content-type/category item.
                        CategoryValue.LookupId = categotyItem[0].Id;

                        // The same query object is reused with a new view: it matches on Categorie
                        // equal to the CTName#Category key and Title equal to the column's display
                        // name.
                        categoryhQuery.ViewXml = "<View><Query><Where><And><Eq><FieldRef Name ='Categorie'/><Value Type ='Text'>" + SecurityElement.Escape(CTName + "#" + column["CategoryName"]?.ToString()) + "</Value></Eq><Eq><FieldRef Name ='Title'/><Value Type ='Text'>" + SecurityElement.Escape(column["ColumnDisplayName"]?.ToString()) + "</Value></Eq></And></Where></Query></View>";
                        ListItemCollection columnItem = ColumnList.GetItems(categoryhQuery);
                        dcContext.Load(columnItem);
                        dcContext.ExecuteQuery();

                        // One item per category and display name pair: a missing one is created,
                        // otherwise the first match is overwritten with the current values.
                        if (columnItem.Count == 0)
                        {
                            ListItemCreationInformation listCreationInformation = new ListItemCreationInformation();
                            ListItem item = ColumnList.AddItem(listCreationInformation);

                            item["Title"] = column["ColumnDisplayName"];
                            item["KolomNaam"] = column["ColumnDisplayName"];
                            item["KolomInternNaam"] = column["ColumnInternalName"];
                            item["Categorie"] = CategoryValue;
                            item["KolomVolgorde"] = column["ColumnSeq"];                            
                            item["VerborgenNieuwFormulier"] = column["IsHidden"];
                            item["VerborgenBewerkenFormulier"] = column["IsDisabledOnEditForm"];

                            item.Update();
                            dcContext.ExecuteQuery();
                        }
                        else if (columnItem.Count > 0)
                        {
                            columnItem[0]["KolomNaam"] = column["ColumnDisplayName"];
                            columnItem[0]["KolomVolgorde"] = column["ColumnSeq"];
                            columnItem[0]["Categorie"] = CategoryValue;
                            columnItem[0]["VerborgenNieuwFormulier"] = column["IsHidden"];
                            columnItem[0]["VerborgenBewerkenFormulier"] = column["IsDisabledOnEditForm"];
                            columnItem[0]["KolomInternNaam"] = column["ColumnInternalName"];

                            columnItem[0].Update();
                            dcContext.ExecuteQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private DataTable GetColumnDataTable(List<MIPropertyToSharePointColumnDto> columnToExport)
        {
            // The columns are added without a type, so DataTable's default string type holds the
            // boolean and sequence values.
            DataTable Column = new DataTable();
            try
            {
                Column.Columns.Add("ColumnDisplayName");
                Column.Columns.Add("ColumnInternalName");
                Column.Columns.Add("IsHidden");
                Column.Columns.Add("IsDisabledOnEditForm");
                Column.Columns.Add("CategoryName");
                Column.Columns.Add("ColumnSeq");

                foreach (var data in columnToExport)
                {
                    // Every input item gets a row, including those without a category; the
                    // category filter happens later in CreateItemsColumnCategoryMapping.
                    Column.Rows.Add(data.Name , data.InternalName, data.IsHiddenColumn, data.EditFormDisableColumn, data.CategoryName, data.Sequence);
                }
            }
            catch (Exception ex )
            {
                Console.WriteLine(ex.Message);
            }

            return Column;
        }

        private static DataTable GetCategoryDataTable(List<MIPropertyToSharePointColumnDto> columnToExport)
        {
            DataTable Category = new DataTable();
            try
            {
                Category.Columns.Add("CategoryName");
                Category.Columns.Add("CategorySeq");

                for (int i = 0; i < columnToExport.Count; i++)
                {
                    // Items with a null or empty category are skipped, so an input with no
                    // categories yields an empty table and no category items.
                    if(!string.IsNullOrEmpty(columnToExport[i].CategoryName))
                    {
                        Category.Rows.Add(columnToExport[i].CategoryName, columnToExport[i].CategorySequence);
                    }                    
                }
            }
            catch (Exception ex )
            {
                Console.WriteLine(ex.Message);
            }

            return Category;
        }

        private void MakeFieldSpecificJSFile(string currFiledName, string childFieldName, string childOrParent, ClientContext clientContext)
        {
            try
            {
                // Templates and generated scripts share the JSLinkFiles folder under the
                // application's base directory.
                string jsLinkFileFolderPath = AppDomain.CurrentDomain.BaseDirectory + "JSLinkFiles\\";
                string jsFileName = string.Empty;
                // Only "parent" (any case) picks the parent template; null, empty or any other
                // value gets the child template.
                if (!string.IsNullOrEmpty(childOrParent) && childOrParent.ToLower().Equals("parent"))
                {
                    jsFileName = "SPFAParentFieldJSlink.js";
                }
                else
                {
                    jsFileName = "SPFAChildFieldJSlink.js";
                }

                var text = System.IO.File.ReadAllText(jsLinkFileFolderPath + jsFileName);
                text = text.Replace("{FieldName}", currFiledName);
                text = text.Replace("{ChildFieldName}", childFieldName);
                // Giving each script a namespace from the field name keeps the scripts of several
                // fields apart; e.g. field "Status" gets "StatusNameSpace".
                text = text.Replace("CurrentFieldNameSpace", currFiledName + "NameSpace");

                // The filled script is written next to the templates as fieldname + "JSlink.js",
                // overwriting any earlier copy, and that local path is uploaded.
                System.IO.File.WriteAllText(jsLinkFileFolderPath + currFiledName + "JSlink.js", text);

                UploadJSLinkFileToSiteAssets(jsLinkFileFolderPath + currFiledName + "JSlink.js", currFiledName + "JSlink.js", clientContext);
            }
            catch (Exception ex)
            {
                Logger.Info("MakeFieldSpecificJSFile : ");
                Logger.Error(ex);
            }
        }

        private void UploadJSLinkFileToSiteAssets(string fielPath, string fileName, ClientContext clientContext)
        {
            try
            {
                var web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();

                // The library title depends on the web's language: LCID 1043 (Dutch) uses the
                // Dutch title, every other language the English one.
                string siteAssetName = (web.Language == 1043) ? "Siteactiva" : "Site Assets";
                var imagesList = clientContext.Web.Lists.GetByTitle(siteAssetName);
                clientContext.Load(imagesList.RootFolder);
                clientContext.ExecuteQuery();

                // UploadFile returns the server-relative path that the list item lookup below
                // needs.
                string uploadFilePath = UploadFile(clientContext, imagesList, fileName, "Images");

                var FieldCollection = imagesList.Fields;
                clientContext.Load(FieldCollection);
                clientContext.ExecuteQuery();

                var imageFileItem = clientContext.Web.GetFileByServerRelativeUrl(uploadFilePath).ListItemAllFields;
                // The title is the text before the first dot, e.g. "StatusJSlink.js" becomes
                // "StatusJSlink".
                imageFileItem["Title"] = fileName.Split('.')[0];
                imageFileItem.Update();
                clientContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                Logger.Info("UploadJSLinkFileToSiteAssets : ");
                Logger.Error(ex);
            }
        }

        public void ApplyColumnOnContentType(string columnName, string contentTypeId)
        {
            try
            {
                var rootWeb = clientContext.Site.RootWeb;

                // With a null or empty content type id the method does nothing.
                if(!string.IsNullOrEmpty(contentTypeId))
                {
                    var field = rootWeb.Fields.GetByInternalNameOrTitle(columnName);
                    var cType = rootWeb.ContentTypes.GetById(contentTypeId);

                    // The check is by internal name, so the caller must pass the internal name for
                    // an existing link to be detected and not added twice.
                    var availableFields = clientContext.LoadQuery(cType.Fields.Where(f => f.InternalName == columnName));
                    clientContext.ExecuteQuery();

                    if (!availableFields.Any())
                    {
                        cType.FieldLinks.Add(new FieldLinkCreationInformation { Field = field });
                        cType.Update(true);
                        clientContext.ExecuteQuery();
                    }
                }
                
            }
            catch (Exception ex)
            {
                Logger.Info("ApplyColumnOnContentType : ");
                Logger.Error(ex);
            }
        }
    }
}
