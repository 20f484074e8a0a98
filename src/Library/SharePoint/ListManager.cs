/*
 * Creates, configures and fills SharePoint lists through the client object model: lists with their
 * versioning, content types and views, columns and lookups, folders, and list items that are
 * added, updated, synced or deleted from delimited text or dictionaries. Every operation goes
 * through the inherited clientContext, which queues requests until ExecuteQuery sends them, so
 * most failures surface at an ExecuteQuery rather than where the request was built. Several public
 * methods first replace clientContext with a new context for siteUrl, and later calls on the same
 * instance then use that new context. Create, Update and CreateListWithView finish by passing JSON
 * view and index settings through CreateViewAndIndex to CreateListViewsAndIndexFields. Most errors
 * are logged and swallowed; string results report failure with an empty string or an
 * "<errorcode>message</errorcode>" value.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using File = Microsoft.SharePoint.Client.File;
using Newtonsoft.Json.Linq;
using Microsoft.SharePoint.Client.WebParts;
using static Microsoft.SharePoint.Client.ExceptionHandlingScope;
using Microsoft.SharePoint.Client.DocumentManagement;
using System.Security.Policy;

namespace TestSyncLibrary.Library.SharePoint
{
    /// <summary>
    /// Holds no state of its own. Both clientContext and siteUrl are instance members reached
    /// through the EntityManager base, and methods that reassign clientContext change it for every
    /// later call on this object.
    /// </summary>
    public class ListManager : EntityManager
    {
        #region Constructor

        /// <summary>
        /// Everything is handed to the base constructor. The exportDto given here is separate from
        /// the exportDto parameter that Create takes, and Create reads only its parameter.
        /// </summary>
        public ListManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto)
            : base(siteUrl, credentials, exportDto)
        {
        }
        #endregion Constructor

        /// <summary>
        /// Create List
        /// </summary>
        /// <param name="listName"></param>
        /// <param name="description"></param>
        /// <param name="templateId"></param>
        /// <param name="enableVersioning"></param>
        /// <returns></returns>
        public string Create(string listName, string description, int templateId, bool enableVersioning, ExportDto exportDto, bool IsDocument, bool showOnQuickLaunch, string viewInformation, string indexInformation)
        {
            // The result is the list's GUID as text. It stays empty if the lookup or creation step
            // below fails, because that step's catch only logs, and it becomes the errorcode
            // wrapper if anything later escapes to the outer catch.
            string listId = string.Empty;
            try
            {
                Logger.Info("Create List: " + listName);
                Web web = clientContext.Web;

                ListCreationInformation listInfo = new ListCreationInformation();
                listInfo.Title = listName;
                listInfo.TemplateType = templateId;
                listInfo.Description = description;
                List list = null;

                try
                {
                    // Existence is checked on the site collection's root web, but a new list is
                    // added to clientContext.Web. An existing list is reused as is, and the
                    // settings below are then applied on top of it.
                    if (clientContext.Site.RootWeb.ListExists(listName))
                    {
                        list = clientContext.Site.RootWeb.GetListByTitle(listName);
                        listId = list.Id.ToString();
                    }
                    else
                    {
                        // Lists.Add only queues the creation. The Id can be read only after the
                        // ExecuteQuery below, which sends the request and loads the list.
                        list = web.Lists.Add(listInfo);
                        clientContext.Load(web);
                        clientContext.Load(list);
                        clientContext.ExecuteQuery();

                        if (list != null)
                        {
                            listId = list.Id.ToString();
                        }
                    }

                }
                catch (Exception ex)
                {
                    // If the lookup or creation fails, list stays null. The first setting made
                    // outside an empty catch then throws a NullReferenceException, and the outer
                    // catch turns it into the errorcode result.
                    Logger.Error(ex);
                }

                try
                {
                    // The match is case-insensitive because both sides are lowered. The web is
                    // loaded only when the list was just created; for a reused list, reading
                    // web.Title throws, and the empty catch skips both the record in the other
                    // site and the folder setting.
                    if (exportDto.CasesLibName != null && listName.ToLower().Equals(exportDto.CasesLibName.ToLower()))
                    {
                        string projectWebTitle = web.Title;
                        AddZakenGuidRecord(list.Id, projectWebTitle, exportDto.EcrSiteUrl, exportDto.ZakenGuidsListName);
                        list.EnableFolderCreation = false;
                    }

                }
                catch (Exception)
                {
                }

                try
                {
                    // Only switches the quick launch link on. A false value leaves the list's
                    // current setting unchanged, including on a reused list.
                    if (showOnQuickLaunch)
                    {
                        list.OnQuickLaunch = true;
                    }
                }
                catch (Exception)
                {
                }

                // Enable Content Type
                try
                {
                    // These property sets only change the local object. They reach the server
                    // together through the single list.Update and ExecuteQuery further down, so
                    // the empty catches here only guard against client-side errors such as a null
                    // list.
                    list.ContentTypesEnabled = true;
                }
                catch (Exception)
                {
                }

                ///
                /// Enable Versioning if requested
                ///

                if (enableVersioning)
                {
                    // Minor versions are turned on only for document libraries (IsDocument). With
                    // versioning off, this assignment sits outside any try, so a null list ends in
                    // the outer catch.
                    try
                    {
                        list.EnableVersioning = true;
                        if (IsDocument)
                        {
                            list.EnableMinorVersions = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    list.EnableVersioning = false;
                }
                // One Update and ExecuteQuery commits every property change made above, so a
                // server-side rejection of any of them fails the whole call and the outer catch
                // returns the errorcode string.
                list.Update();
                clientContext.ExecuteQuery();

                ///
                /// Specify Zaaken Workflow Content Type
                /// 

                if (exportDto.CasesLibName != null && listName.ToLower().Equals(exportDto.CasesLibName.ToLower()))
                {
                    try
                    {
                        // AvailableContentTypes includes content types from parent webs. LoadQuery
                        // with a Where filter asks the server only for types whose name equals
                        // ZaakWorkFlowName, so at most a short list comes back.
                        ContentTypeCollection ctCollection = web.AvailableContentTypes;
                        string ZaakWorkFlowNameLocal = exportDto.ZaakWorkFlowName;
                        bool ShowDocumentOnLibraryLocal = exportDto.ShowDocumentOnLibrary;

                        var matchingContentTypes = clientContext.LoadQuery(ctCollection.Where(ct => ct.Name == ZaakWorkFlowNameLocal));
                        clientContext.ExecuteQuery();

                        // When no content type carries that name, nothing is added and the
                        // new-item order is left untouched.
                        var siteContentType = matchingContentTypes.FirstOrDefault();

                        if (siteContentType != null)
                        {
                            // Links the existing site content type to the list. The ExecuteQuery
                            // that follows must finish before the list's content types are
                            // reloaded, so that the new type appears in the reload.
                            list.ContentTypes.AddExistingContentType(siteContentType);
                            list.Update();
                            clientContext.Load(list);
                            clientContext.ExecuteQuery();
                            // Reorder CT manual
                            ContentTypeCollection listCts2 = list.ContentTypes;
                            clientContext.Load(listCts2);
                            clientContext.ExecuteQuery();

                            // The menu order keeps each list content type except those named
                            // "Folder", "Map" and the literal "Zaak workflow", and drops
                            // "Document" when ShowDocumentOnLibrary is false. For example, a list
                            // with Document, Folder, Zaak workflow and Task, and
                            // ShowDocumentOnLibrary false, ends up with [Task].
                            List<ContentTypeId> onlyNecessaryCts = new List<ContentTypeId>();
                            foreach (var Ct in listCts2)
                            {
                                // Names are compared exactly and case-sensitively. The "Zaak
                                // workflow" literal is fixed and does not depend on
                                // ZaakWorkFlowName.
                                if (Ct.Name != "Folder" && Ct.Name != "Map" && Ct.Name != "Zaak workflow")
                                {
                                    bool attachCT = true;
                                    if (!ShowDocumentOnLibraryLocal && Ct.Name == "Document")
                                    {
                                        attachCT = false;
                                    }
                                    if (attachCT)
                                    {
                                        onlyNecessaryCts.Add(Ct.Id);
                                    }
                                }
                            }

                            // Set CT order 
                            list.RootFolder.UniqueContentTypeOrder = onlyNecessaryCts.Distinct().ToArray();
                            // UniqueContentTypeOrder on the root folder sets which content types
                            // the list's New menu offers and in what order. Distinct removes
                            // repeated ids before the array is assigned.
                            list.RootFolder.Update();
                            clientContext.ExecuteQuery();
                        }
                    }
                    catch (Exception ex)
                    { 
                        Logger.Info("Create List -> Apply ZaakWorkFlowName : ");
                        Logger.Error(ex);
                    }
                }
                else if (!IsDocument && String.Compare(listName, "Planning", true) == 0)
                {
                    // Add Checklist CT
                    if (!string.IsNullOrEmpty(exportDto.ChecklistCTName))
                    {
                        // ChecklistCTName holds several names separated by semicolons. Each name
                        // is looked up and attached on its own, so a name that fails is logged and
                        // the remaining names are still processed. For example, "A;B" makes two
                        // lookups.
                        string[] checklistCTItems = exportDto.ChecklistCTName.Split(';');
                        foreach (string checklistCTName in checklistCTItems)
                        {
                            try
                            {
                                ContentTypeCollection ctCollection = web.AvailableContentTypes;
                                // The loop variable is captured in the query expression, which is
                                // evaluated at the ExecuteQuery inside the same iteration, so each
                                // query uses the current name.
                                var matchingContentTypes = clientContext.LoadQuery(ctCollection.Where(ct => ct.Name == checklistCTName));
                                clientContext.ExecuteQuery();

                                var siteContentType = matchingContentTypes.FirstOrDefault();
                                if (siteContentType != null)
                                {
                                    list.ContentTypes.AddExistingContentType(siteContentType);
                                    list.Update();
                                    clientContext.Load(list);
                                    clientContext.ExecuteQuery();
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Info("Create List -> Apply ChecklistContentTypeName : ");
                                Logger.Error(ex);
                            }
                        }

                        try
                        {
                            // Reorder CT manual
                            ContentTypeCollection listCts2 = list.ContentTypes;
                            clientContext.Load(listCts2);
                            clientContext.ExecuteQuery();

                            // This order lists only the checklist content types, in the sequence
                            // given in ChecklistCTName. Every other type, such as the list's
                            // default Item type, is left out of the New menu. Names that were not
                            // attached are skipped.
                            List<ContentTypeId> onlyNecessaryCts = new List<ContentTypeId>();

                            int ctCnt = listCts2.Count;
                            foreach (string checklistCTName in checklistCTItems)
                            {
                                // Exact, case-sensitive match on the list content type's name
                                // against each configured name.
                                var checkListCT = listCts2.FirstOrDefault(obj => obj.Name.Equals(checklistCTName));
                                if (checkListCT != null)
                                {
                                    onlyNecessaryCts.Add(checkListCT.Id);
                                }
                            }

                            // Set CT order 
                            list.RootFolder.UniqueContentTypeOrder = onlyNecessaryCts.Distinct().ToArray();
                            list.RootFolder.Update();
                            clientContext.ExecuteQuery();
                        }
                        catch (Exception ex)
                        {
                            Logger.Info("Create List -> Apply ChecklistContentTypeName Reorder of content type failed: ");
                            Logger.Error(ex);
                        }
                    }

                    //// Update Group View
                    try
                    {
                        // Groups the default view of the list titled "Planning" by the first field
                        // found from the configured column or a fixed set of fallback names.
                        UpdateViewToDefaultGroup(exportDto.PlanningListGroupColumnName);
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("Create List -> JS Link Creation : ");
                        Logger.Error(ex);
                    }

                    //// Update planning script for zaaklink
                    try
                    {
                        // Points the Planning edit and display forms at a site-collection script
                        // through JSLink. Its failure is logged here so that view and index
                        // creation still runs.
                        AddCaseLinkToTask(web.Url);
                    }
                    catch (Exception ex)
                    {
                        Logger.Info("Create List -> JS Link Creation : ");
                        Logger.Error(ex);
                    }
                }

                // Runs for created and reused lists alike, after all content type work, so that
                // views and indexes see the final set of fields.
                CreateViewAndIndex(listName, list, viewInformation, indexInformation);
            }
            catch (Exception ex)
            {
                // Callers tell success from failure by this wrapper: a bare GUID, an empty string,
                // or "<errorcode>" plus the exception message.
                listId = "<errorcode>" + ex.Message + "</errorcode>";
                Logger.Info("Create List : ");
                Logger.Error(ex);
            }

            return listId;
        }
        /// <summary>
        /// Both inputs are JSON arrays. The index JSON is parsed only when view JSON is present, so
        /// an empty view setting skips indexes as well. A null or empty indexInformation next to a
        /// non-empty viewInformation makes the parse throw, which is logged as a parse failure.
        /// </summary>
        private void CreateViewAndIndex(string listName, List list, string viewInformation, string indexInfomation)
        {
            try
            {
                bool indxViwCreated = false;
                if (!string.IsNullOrEmpty(viewInformation))
                {
                    // JArray.Parse either returns an array or throws, so reaching the check below
                    // means both strings parsed as arrays.
                    var viewSetting = JArray.Parse(viewInformation);
                    var indexSetting = JArray.Parse(indexInfomation);
                    if (viewSetting != null || indexSetting != null)
                    {
                        indxViwCreated = true;
                        CreateListViewsAndIndexFields(listName, list, viewSetting, indexSetting);
                    }
                }

                // Logs to both the file log and Logger when there was no view information, so a
                // list with no settings leaves a trace in each.
                if (!indxViwCreated)
                {
                    WriteToLogFile("View / Index creation information not available for the list ..." + listName);
                    Logger.Info("View / Index creation information not available for the list ..." + listName);
                }
            }
            catch (Exception ex)
            {
                WriteToLogFile("Failed to parse the index/view creation information ..." + ex.Message);
                Logger.Info("Failed to parse the index/view creation information ..." + ex.Message);
            }
        }
        /// <summary>
        /// viewSetting becomes ViewsInfo objects (a view name plus column names) and indexSetting
        /// becomes a list of field titles. Indexes are set first, then each view is updated or
        /// created. Each stage has its own catch, so a failure in one stage does not stop the
        /// others.
        /// </summary>
        public void CreateListViewsAndIndexFields(string listName, List list, JToken viewSetting, JToken indexSetting)
        {
            try
            {
                // A JSON shape that doesn't match ViewsInfo or string lists throws here and is
                // caught by the outermost catch, so neither indexes nor views are made.
                List<ViewsInfo> viewList = viewSetting.ToObject<List<ViewsInfo>>();
                List<string> indxFldList = indexSetting.ToObject<List<string>>();

                try
                {
                    WriteToLogFile("Creating indexes for " + listName);
                    // Every index change is queued and then sent in one ExecuteQuery. An unknown
                    // title makes that call throw; the error is logged and view creation still
                    // goes ahead. Titles are trimmed, so " Status " matches the field titled
                    // "Status".
                    foreach (string fldTitle in indxFldList)
                    {
                        Field fld = list.Fields.GetByTitle(fldTitle.Trim());
                        fld.Indexed = true;
                        fld.Update();
                    }
                    // GetByTitle is resolved on the server only here, which is why a bad title
                    // surfaces at this call and not inside the loop.
                    clientContext.ExecuteQuery();
                }
                catch (Exception ex)
                {
                    WriteToLogFile(ex.Message);
                    Logger.Error(ex);
                }

                try
                {
                    //Create list views
                    foreach (var viewItem in viewList)
                    {
                        // GetByTitle for a view that doesn't exist throws at the ExecuteQuery
                        // below. The catch for this try treats any exception as "view not found"
                        // and creates the view.
                        try
                        {
                            WriteToLogFile("Creating View [ " + viewItem.viewName + " ] for " + listName);
                            View view = list.Views.GetByTitle(viewItem.viewName);
                            ViewFieldCollection viewFields = view.ViewFields;
                            FieldCollection fields = list.Fields;

                            clientContext.Load(view);
                            clientContext.Load(fields);
                            clientContext.Load(viewFields);
                            clientContext.ExecuteQuery();

                            List<string> newViewFields = new List<string>();
                            // Each configured column can be a display title or an internal name. A
                            // name already in the view is skipped. Otherwise the field is found by
                            // title and its internal name is added if missing. For example, the
                            // title "Due Date" with internal name "DueDate" adds "DueDate". A name
                            // that is neither in the view nor a field title is skipped.
                            foreach (var viewField in viewItem.columns)
                            {
                                if (!viewFields.Contains(viewField))
                                {
                                    // Title matching is exact and case-sensitive, and the first
                                    // field with that title is used.
                                    Field fld = fields.FirstOrDefault(obj => obj.Title.Equals(viewField));
                                    if (fld != null)
                                    {
                                        if (!viewFields.Contains(fld.InternalName))
                                        {
                                            newViewFields.Add(fld.InternalName);
                                        }
                                    }
                                }
                            }
                            try
                            {
                                // Errors while adding fields are caught right here, so they are
                                // logged and never fall through to the create-view path.
                                if (newViewFields.Count > 0)
                                {
                                    foreach (string newFld in newViewFields)
                                    {
                                        viewFields.Add(newFld);
                                    }
                                    view.Update();
                                    clientContext.ExecuteQuery();
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteToLogFile("Exception occured while adding fields to existing view :" + viewItem.viewName + " " + ex.Message);
                                Logger.Error("Exception occured while adding fields to existing view :" + viewItem.viewName + " " + ex.Message);
                            }
                        }
                        catch (Exception)
                        {
                            // The new view gets the configured column names exactly as given,
                            // without resolving titles to internal names as the update path does.
                            // If the earlier failure was not a missing view, this creation attempt
                            // also fails and is logged.
                            Logger.Info("View not exits. Creating new view");
                            try
                            {
                                ViewCollection collView = list.Views;
                                ViewCreationInformation viewInfo = new ViewCreationInformation();
                                viewInfo.Title = viewItem.viewName;
                                viewInfo.ViewTypeKind = ViewType.None;
                                // ViewTypeKind None leaves the type choice to the server's
                                // default. RowLimit and query are left unset.
                                viewInfo.ViewFields = viewItem.columns;

                                collView.Add(viewInfo);
                                clientContext.ExecuteQuery();
                            }
                            catch (Exception)
                            {
                                WriteToLogFile("Failed to create view: " + viewItem.viewName);
                                Logger.Error("Failed to create view : " + viewItem.viewName);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteToLogFile("Failed view creation: " + ex.Message);
                    Logger.Error(ex);
                }
            }
            catch (Exception ex)
            {
                WriteToLogFile("Failed view & index creation: " + ex.Message);
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Always works on the list titled "Planning" in clientContext.Web. The first candidate
        /// that matches a field wins, checked in order: groupColumnName when it is set, then
        /// ZaakNaam, ZaakTitel, Titel and Title. Errors are logged with the message only.
        /// </summary>
        private void UpdateViewToDefaultGroup(string groupColumnName)
        {
            try
            {
                    List list = clientContext.Web.Lists.GetByTitle("Planning");
                    View defaultView = list.DefaultView;
                    clientContext.Load(list.Fields);
                    clientContext.Load(defaultView);
                    clientContext.ExecuteQuery();

                    List<string> fieldColumnNames = new List<string>();
                    Field groupField = null;
                    if (!string.IsNullOrEmpty(groupColumnName))
                    {
                        fieldColumnNames.Add(groupColumnName);
                    }
                    // Example: with groupColumnName "Project" and a list that has no Project,
                    // ZaakNaam, ZaakTitel or Titel field, the standard Title field is chosen.
                    fieldColumnNames.AddRange(new List<string> { "ZaakNaam", "ZaakTitel", "Titel", "Title" });
                    groupField = GetGroupField(list.Fields, fieldColumnNames);

                    if (groupField != null)
                    {
                        // Replaces the whole view query with a collapsed GroupBy, 30 groups per
                        // page, sorted by ID, so any filter or sort the default view had before is
                        // removed. The internal name is used because FieldRef needs it.
                        string query = "<GroupBy Collapse=\"TRUE\" GroupLimit=\"30\"><FieldRef Name=\"" + groupField.InternalName + "\" /></GroupBy><OrderBy><FieldRef Name=\"ID\" /></OrderBy>";
                        defaultView.ViewQuery = query;
                        defaultView.Update();
                        clientContext.ExecuteQuery();
                    }
             }
            catch (Exception ex)
            {
                Logger.Error("UpdateViewToDefaultGroup " + ex.Message);
            }
        }
        /// <summary>
        /// Builds a composite key from a list item's values, in the order of fields. A field
        /// missing from FieldValues is skipped entirely, and a null value adds just "-". For
        /// example, fields [ZaakId, TaskID] with values 12 and null give "KEY-12-". When no field
        /// is present the result is the bare "KEY".
        /// </summary>
        private string GetKey(ListItem listItem, List<string> fields)
        {
            string key = "KEY";

            foreach (var field in fields)
            {
                // FieldValues holds only the fields the query returned, so an item's key depends
                // on which fields the view in filterValue brings back.
                if (listItem.FieldValues.ContainsKey(field))
                {
                    if (listItem[field] != null)
                    {
                        key = key + "-" + Convert.ToString(listItem[field]);
                    }
                    else
                    {
                        key = key + "-";
                    }
                }
            }

            return key;
        }
        /// <summary>
        /// The row-side counterpart of GetKey, so that a CSV row and a list item holding the same
        /// values produce identical keys.
        /// </summary>
        private string GetKey(System.Data.DataTable table, System.Data.DataRow row, List<string> fields)
        {
            string key = "KEY";

            foreach (var field in fields)
            {
                var fieldname = field;
                // "Title" is mapped to the table's first column, matching how the writers store
                // the first CSV column into Title.
                if (fieldname.Equals("Title"))
                {
                    fieldname = table.Columns[0].ColumnName;
                }
                if (table.Columns.Contains(fieldname))
                {
                    // A short CSV row leaves its trailing cells as DBNull rather than null, and
                    // Convert.ToString turns DBNull into an empty string. Such a cell gives "-",
                    // the same as a null value on the list side.
                    if (row[fieldname] != null)
                    {
                        key = key + "-" + Convert.ToString(row[fieldname]);
                    }
                    else
                    {
                        key = key + "-";
                    }
                }
            }

            return key;
        }
        /// <summary>
        /// Appends every row of viewDetails as a new item; nothing is matched against existing
        /// items. The first column always goes to Title whatever its header, and the other columns
        /// go to the field whose internal name is the header. Empty cells are not written. Items
        /// are sent in batches of 200 rows plus one final batch.
        /// </summary>
        public void AddAllRecords(string listName, string viewDetails)
        {
            List list = null;
            FieldCollection fields = null;
            Guid listId;
            string parentFolder = string.Empty;

            try
            {
                Web web = clientContext.Web;

                try
                {
                    // The ListExists result is discarded. What matters is whether the ExecuteQuery
                    // below fails. If it does, list and fields stay null, the empty catches hide
                    // that, and each row later logs "Add record failed".
                    clientContext.Site.RootWeb.ListExists(listName);
                    list = web.Lists.GetByTitle(listName);
                    clientContext.Load(list);
                    clientContext.Load(list.Fields);
                    clientContext.ExecuteQuery();

                    if (list != null)
                    {
                        listId = list.Id;
                        var folderName = listId.ToString();
                        fields = list.Fields;
                        Logger.Info("Total number of items in the list : [" + listName + "]" + list.ItemCount);
                        Console.WriteLine("Total number of items in the list : " + list.ItemCount);
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }

            // Splitting on both CR and LF with empty entries removed handles CRLF and bare LF line
            // endings alike. For example, "A;B\r\nx;y" gives ["A;B", "x;y"]. An empty viewDetails
            // leaves no header line, and indexing it throws outside any try, straight to the
            // caller.
            var sourceData = viewDetails.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var dt = new System.Data.DataTable();
            // Header names become the DataTable's column names and must be unique, or AddRange
            // throws.
            var headings = sourceData[0].Split(";".ToCharArray()).Select(cl => new System.Data.DataColumn(cl));
            dt.Columns.AddRange(headings.ToArray());

            // ToList forces the lazy Select to run, so the rows are actually added. A line with
            // more values than headers makes Rows.Add throw and aborts the method; a line with
            // fewer leaves its last cells DBNull.
            sourceData.Skip(1).Select(st => dt.Rows.Add(st.Split(";".ToCharArray()))).ToList();
            List<string> imageFields = new List<string>();
            foreach (var item in dt.Columns)
            {
                imageFields.Add(((System.Data.DataColumn)item).ColumnName);
            }

            Console.WriteLine("Total records to be inserted ..." + dt.Rows.Count);

            Logger.Info("Adding items");

            Console.WriteLine("Adding items");
            int commitCnt = 0;
            int cnt = 0;

            foreach (var dr in dt.Rows)
            {
                try
                {
                    commitCnt++;
                    ListItem listItem = null;

                    ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();
                    
                    listItem = list.AddItem(itemCreateInfo);

                    cnt++;
                    if (listItem != null)
                    {
                        string logData = cnt.ToString();
                        int indx = 0;
                        // The columns are walked in header order, and indx counts position so that
                        // only the first column is redirected to Title.
                        foreach (var item in imageFields)
                        {
                            var tempField = item;
                            // Example: headers "Name;Status" write Name's value into Title and
                            // Status's value into the Status field.
                            tempField = indx == 0 ? "Title" : item;
                            if (((System.Data.DataRow)dr)[item].Equals(""))
                            {
                                logData = logData + ",";
                            }
                            else
                            {
                                Boolean isDateTime = false;
                                // The field type is looked up by the header's internal name among
                                // the fields loaded earlier. A header that matches no field is
                                // treated as not a date, and its value is written as is.
                                var curField = fields.FirstOrDefault(obj => obj.InternalName.Equals(tempField));
                                if (curField != null)
                                {
                                    isDateTime = curField.FieldTypeKind.Equals(FieldType.DateTime);
                                }

                                // Date text is read day-first when the thread's UI culture is
                                // nl-NL and month-first under en-US otherwise, so the same text
                                // can give different dates depending on the machine running this.
                                if (isDateTime)
                                {
                                    var dateCulture = new System.Globalization.CultureInfo("en-US");
                                    if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "nl-NL")
                                    {
                                        dateCulture = new System.Globalization.CultureInfo("nl-NL");
                                    }
                                    listItem[tempField] = Convert.ToDateTime(((System.Data.DataRow)dr)[item], dateCulture);
                                }
                                else
                                {
                                    listItem[tempField] = ((System.Data.DataRow)dr)[item];
                                }
                                logData = logData + "," + listItem[tempField];
                            }
                            indx++;
                        }
                        listItem.Update();

                        Logger.Info(logData);
                    }

                    // commitCnt counts every row tried, including rows whose AddItem threw, so a
                    // batch holds at most 200 queued items. The counter is reset only after a
                    // successful send.
                    if (commitCnt >= 200)
                    {
                        Console.WriteLine("Total records inserted ... " + cnt);
                        clientContext.ExecuteQuery();
                        commitCnt = 0;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Add record failed : " + ex);
                }
            }

            // Sends the remainder. It sits outside any try, so a failure in the last batch reaches
            // the caller.
            if (commitCnt > 0)
            {
                clientContext.ExecuteQuery();
            }
            
            Logger.Info("Total records inserted ... " + cnt);
            Console.WriteLine("Total records inserted ... " + cnt);
        }
        /// <summary>
        /// filterValue is the whole CAML ViewXml, not just a Where clause. An empty filter deletes
        /// nothing, and a missing list is silently skipped because list stays null.
        /// </summary>
        public void DeleteRecords(string listName, string filterValue)
        {
            List list = null;

            string parentFolder = string.Empty;

            try
            {
                Web web = clientContext.Web;

                try
                {
                    clientContext.Site.RootWeb.ListExists(listName);
                    list = web.Lists.GetByTitle(listName);
                    clientContext.Load(list);
                    clientContext.ExecuteQuery();

                    if (list != null)
                    {
                        var listId = list.Id;
                        var folderName = listId.ToString();
                        Logger.Info("Total number of items in the list : " + list.ItemCount);
                    }
                }
                catch (Exception)
                { }
            }
            catch (Exception)
            { }

            if (list != null)
            {
                try
                {
                    // Without a filter the method does nothing, which prevents an empty CamlQuery
                    // from selecting every item for deletion.
                    if (!string.IsNullOrEmpty(filterValue))
                    {

                        CamlQuery camlQuery = new CamlQuery();
                        camlQuery.ViewXml = filterValue;

                        Logger.Info("Query for deleting items : " + filterValue);
                        ListItemCollection filteredItems = list.GetItems(camlQuery);
                        clientContext.Load(filteredItems);
                        clientContext.ExecuteQuery();

                        // ToList takes a snapshot because DeleteObject removes each item from the
                        // loaded collection, which would break enumeration of that collection.
                        var filterItemList = filteredItems.ToList();

                        foreach (ListItem filterItem in filterItemList)
                        {
                            Logger.Info("Deleting record : [" + listName + "] " + filterItem.Id);
                            filterItem.DeleteObject();
                        }

                        // All deletions are sent in one ExecuteQuery. A failure is logged with the
                        // query text and the exception.
                        clientContext.ExecuteQuery();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to delete records for query - " + filterValue + "\n" + ex.Message);
                    Logger.Error(ex);
                }
            }
        }
        /// <summary>
        /// Same text parsing and column rules as AddAllRecords, but values are written as plain
        /// strings with no date conversion, and no row has its own try. The first failing row, or a
        /// missing list, throws to the caller and leaves that batch unsent.
        /// </summary>
        public void PushNewRecords(string listName, string viewDetails)
        {
            List list = null;

            string parentFolder = string.Empty;

            try
            {
                Web web = clientContext.Web;

                try
                {
                    clientContext.Site.RootWeb.ListExists(listName);
                    list = web.Lists.GetByTitle(listName);
                    clientContext.Load(list);
                    clientContext.ExecuteQuery();

                    if (list != null)
                    {
                        var listId = list.Id;
                        var folderName = listId.ToString();
                        Logger.Info("Total number of items in the list : " + list.ItemCount);
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }

            var sourceData = viewDetails.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var dt = new System.Data.DataTable();
            var headings = sourceData[0].Split(";".ToCharArray()).Select(cl => new System.Data.DataColumn(cl));
            dt.Columns.AddRange(headings.ToArray());

            sourceData.Skip(1).Select(st => dt.Rows.Add(st.Split(";".ToCharArray()))).ToList();
            List<string> imageFields = new List<string>();
            foreach (var item in dt.Columns)
            {
                imageFields.Add(((System.Data.DataColumn)item).ColumnName);
            }

            int commitCnt = 0;
            int cnt = 0;

            // Batches are flushed every 200 rows, and the remainder after the loop.
            foreach (var dr in dt.Rows)
            {
                commitCnt++;
                ListItem listItem = null;

                ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();
                listItem = list.AddItem(itemCreateInfo);

                cnt++;
                if (listItem != null)
                {
                    string logData = cnt.ToString();
                    int indx = 0;
                    foreach (var item in imageFields)
                    {
                        var tempField = item;
                        tempField = indx == 0 ? "Title" : item;
                        if (((System.Data.DataRow)dr)[item].Equals(""))
                        {
                            logData = logData + ",";
                        }
                        else
                        {
                            listItem[tempField] = ((System.Data.DataRow)dr)[item];
                            logData = logData + "," + listItem[tempField];
                        }
                        indx++;
                    }
                    listItem.Update();

                    Logger.Info(logData);
                }

                // Each flush sends up to 200 queued AddItem and Update requests in one round trip.
                if (commitCnt >= 200)
                {
                    clientContext.ExecuteQuery();
                    commitCnt = 0;
                }
            }

            if (commitCnt > 0)
            {
                clientContext.ExecuteQuery();
            }

            Logger.Info("Total records inserted ... " + cnt);
        }
        /// <summary>
        /// Upserts CSV rows against the items returned by filterValue, matching on a key built from
        /// headers that contain "ID" or "Id". A matching item is rewritten only when some column
        /// differs, otherwise a new item is added. Batches go out every 201 rows, plus one final
        /// batch.
        /// </summary>
        public void UpdateRecords(string listName, string viewDetails, string filterValue)
        {
            List list = null;
            FieldCollection fields = null;
            Guid listId;
            string parentFolder = string.Empty;

            try
            {
                Web web = clientContext.Web;

                try
                {
                    clientContext.Site.RootWeb.ListExists(listName);
                    list = web.Lists.GetByTitle(listName);
                    clientContext.Load(list);
                    clientContext.Load(list.Fields);
                    clientContext.ExecuteQuery();

                    if (list != null)
                    {
                        listId = list.Id;
                        var folderName = listId.ToString();
                        fields = list.Fields;
                        Logger.Info("Total number of items in the list : " + list.ItemCount);
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }

            var sourceData = viewDetails.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var dt = new System.Data.DataTable();
            var headings = sourceData[0].Split(";".ToCharArray()).Select(cl => new System.Data.DataColumn(cl));
            dt.Columns.AddRange(headings.ToArray());

            sourceData.Skip(1).Select(st => dt.Rows.Add(st.Split(";".ToCharArray()))).ToList();

            List<string> keyFields = new List<string>();
            List<string> allFields = new List<string>();
            foreach (var item in dt.Columns)
            {
                allFields.Add(((System.Data.DataColumn)item).ColumnName);

                // Key columns are chosen by a case-sensitive substring test, so "ZaakId" and
                // "TaskID" qualify, and so does any header merely containing those letters. With
                // no such header every key is the bare "KEY", the item map stays empty, and every
                // row is added as new.
                if ((((System.Data.DataColumn)item).ColumnName.Contains("ID")) || (((System.Data.DataColumn)item).ColumnName.Contains("Id")))
                {
                    keyFields.Add(((System.Data.DataColumn)item).ColumnName);
                }
            }

            // Maps keys to existing items. Items whose key is the bare "KEY" (none of the key
            // fields present) are left out, and for a repeated key the first item wins.
            var dicListItems = new Dictionary<string, ListItem>();

            if (list != null)
            {
                CamlQuery camlQuery = new CamlQuery();
                camlQuery.ViewXml = filterValue;
                Logger.Info("Query for updating items : " + filterValue);
                ListItemCollection listItems = list.GetItems(camlQuery);
                clientContext.Load(listItems);
                clientContext.ExecuteQuery();

                foreach (var item in listItems)
                {
                    // The items come from the filterValue query, so list items outside its result
                    // can never be matched and get duplicated as new ones.
                    var key = GetKey(item, keyFields);
                    if (!key.Equals("KEY"))
                    {
                        if (!dicListItems.ContainsKey(key))
                        {
                            dicListItems.Add(key, item);
                        }
                    }
                }
            }

            Logger.Info("Updating or Adding items");

            int commitCnt = 0;
            int cnt = 0;
            int existingCnt = 0;
            int addCnt = 0;

            foreach (var dr in dt.Rows)
            {
                try
                {
                    bool updateRecord = false;
                    string logData = "";
                    commitCnt++;
                    ListItem listItem = null;

                    // Example: headers "Title;ZaakId;Status" and row "A;12;Open" give the key
                    // fields [ZaakId] and the key "KEY-12". A list item whose ZaakId is 12 has the
                    // same key, so it is updated.
                    var key = GetKey(dt, (System.Data.DataRow)dr, keyFields);
                    bool newRecord = false;

                    Logger.Info("Processing record : " + key + "                                          ");

                    // On a match the item is compared column by column, the first column against
                    // Title, as strings. newRecord then means "needs writing" rather than "is
                    // new".
                    if (dicListItems.ContainsKey(key))
                    {
                        listItem = dicListItems[key];
                        logData = "Update - " + listItem.Id;
                        var indx1 = 0;
                        foreach (var item1 in allFields)
                        {
                            var tempField = item1;
                            tempField = indx1 == 0 ? "Title" : item1;

                            // existingCnt grows once for each differing column, not once per item,
                            // so the "Updated Items" total counts changed values.
                            if (!Convert.ToString(listItem[tempField]).Equals(Convert.ToString(((System.Data.DataRow)dr)[item1])))
                            {
                                existingCnt++;
                                newRecord = true;
                            }
                            indx1++;
                        }
                        updateRecord = true;
                    }
                    else
                    {
                        ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();
                        listItem = list.AddItem(itemCreateInfo);
                        addCnt++;
                        newRecord = true;
                        logData = "Add - " + addCnt;
                    }

                    if (listItem != null)
                    {
                        var indx = 0;
                        // Both paths write every column. For a matched item whose values all
                        // compare equal, nothing is queued and only the log line is produced.
                        if (newRecord)
                        {
                            foreach (var item in allFields)
                            {
                                var tempField = item;
                                tempField = indx == 0 ? "Title" : item;

                                Boolean isDateTime = false;
                                var curField = fields.FirstOrDefault(obj => obj.InternalName.Equals(tempField));
                                if (curField != null)
                                {
                                    isDateTime = curField.FieldTypeKind.Equals(FieldType.DateTime);
                                }

                                // Empty cells are skipped for new items. On existing items they
                                // clear the field, but only when it currently holds a value.
                                if (((System.Data.DataRow)dr)[item].Equals(""))
                                {
                                    logData = logData + ",";
                                    if (updateRecord == true)
                                    {
                                        if (!string.IsNullOrEmpty(Convert.ToString(listItem[tempField])))
                                        {
                                            // Date fields are cleared with null and other fields
                                            // with an empty string.
                                            if (isDateTime)
                                            {
                                                listItem[tempField] = null;
                                            }
                                            else
                                            { 
                                                listItem[tempField] = ""; 
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (isDateTime)
                                    {
                                        var dateCulture = new System.Globalization.CultureInfo("en-US");
                                        if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "nl-NL")
                                        {
                                            dateCulture = new System.Globalization.CultureInfo("nl-NL");
                                        }
                                        var newDateValue = Convert.ToDateTime(((System.Data.DataRow)dr)[item], dateCulture);
                                        listItem[tempField] = newDateValue;
                                    }
                                    else
                                    {
                                        listItem[tempField] = ((System.Data.DataRow)dr)[item];
                                    }
                                    logData = logData + "," + Convert.ToString(listItem[tempField]);
                                }
                                indx++;
                            }

                            listItem.Update();
                        }

                        Logger.Info(logData);
                    }

                    // Uses greater-than, unlike the other bulk methods, so a batch holds 201 rows
                    // before it is sent.
                    if (commitCnt > 200)
                    {
                        clientContext.ExecuteQuery();
                        commitCnt = 0;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            if (commitCnt > 0)
            {
                clientContext.ExecuteQuery();
            }
            Logger.Info("New Items Added :  " + addCnt + "                                                 ");
            Logger.Info("Updated Items :  " + existingCnt + "                                                 ");
        }
        /// <summary>
        /// Adds a new web-level text column, named fieldName plus the current tick count so every
        /// call makes a distinct name, and links it to the site content type called
        /// contentTypeName. Update(true) pushes the change to lists and child types that use that
        /// content type. Errors are only logged.
        /// </summary>
        public void AddColumn(string listName, string contentTypeName, string fieldName)
        {
            try
            {
                Web web = clientContext.Web;
                FieldCollection fields = web.Fields;
                clientContext.Load(fields);
                clientContext.ExecuteQuery();

                // Example: fieldName "Amount" becomes "Amount" followed by the digits of
                // DateTime.Now.Ticks, which is also the display name.
                fieldName = fieldName + System.DateTime.Now.Ticks.ToString();
                Field temp = null;

                //Build .NET type /XML field Defination
                var fieldSchemaXML = "<Field ID='{" + Guid.NewGuid() + "}' Name='" + fieldName + "' DisplayName='" + fieldName + "' ReadOnly='False' Type='Text' Hidden='False' Group='Contoso Site Columns' Description='Contoso Text Field' />";

                //Add .NET field to Site column
                temp = fields.AddFieldAsXml(fieldSchemaXML, true, AddFieldOptions.DefaultValue);

                //Execute the Client Context and the field will be created
                clientContext.Load(temp);
                clientContext.ExecuteQuery();

                fields = web.Fields;
                clientContext.Load(fields);
                clientContext.ExecuteQuery();

                // Fetched again by internal name so the field object belongs to the reloaded
                // collection before it is linked.
                var bankField = fields.GetByInternalNameOrTitle(fieldName);
                clientContext.Load(bankField);
                clientContext.ExecuteQuery();

                ContentTypeCollection ctCollection = web.AvailableContentTypes;

                var matchingContentTypes = clientContext.LoadQuery(ctCollection.Where(ct => ct.Name == contentTypeName));
                clientContext.ExecuteQuery();

                var siteContentType = matchingContentTypes.FirstOrDefault();
                if (siteContentType != null)
                {
                    var myFields = siteContentType.Fields;
                    clientContext.Load(myFields);
                    clientContext.ExecuteQuery();

                    FieldLinkCollection linkcol = siteContentType.FieldLinks;
                    clientContext.Load(linkcol);
                    clientContext.ExecuteQuery();

                    // A FieldLink is what attaches a site column to a content type; the field
                    // itself already exists at web level.
                    var flInfo = new FieldLinkCreationInformation();
                    flInfo.Field = bankField;
                    siteContentType.FieldLinks.Add(flInfo);

                    siteContentType.ReadOnly = false;
                    siteContentType.Fields.Add(bankField);

                    // Update(true) also updates content types and lists that inherit from this
                    // one, so the new column appears wherever the type is in use.
                    siteContentType.Update(true);
                    clientContext.ExecuteQuery();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Looks the content type up by name in the list's parent web, attaches the field by name
        /// to it, and then adds the content type to the list. There is no try, so every failure
        /// reaches the caller.
        /// </summary>
        public void AddColumn1(string listName, string contentTypeName, string fieldName)
        {
            List list = clientContext.Web.Lists.GetByTitle(listName);
            clientContext.ExecuteQuery();

            ContentTypeCollection ctCollection = list.ParentWeb.AvailableContentTypes;

            var matchingContentTypes = clientContext.LoadQuery(ctCollection.Where(ct => ct.Name == contentTypeName));
            clientContext.ExecuteQuery();

            var ctype = matchingContentTypes.FirstOrDefault();
            if (ctype != null)
            { 
                ctype.AddFieldByName(fieldName);

                list.ContentTypes.AddExistingContentType(ctype);
                list.Update();
                clientContext.Load(list);
                clientContext.ExecuteQuery();
            }
        }
        /// <summary>
        /// The priority follows the order of groupFieldTitles, not the order of the fields. Each
        /// candidate is compared case-insensitively with every field's title and internal name, and
        /// the first field matched by the earliest candidate is returned. With no match the result
        /// is null.
        /// </summary>
        private Field GetGroupField(FieldCollection fields, List<string> groupFieldTitles)
        {
            Field fldColumn = null;
            foreach (var item in groupFieldTitles)
            {
                foreach (var item1 in fields)
                {
                    // ToLower on both sides makes "zaaknaam" match a field titled "ZaakNaam".
                    if (item1.Title.ToLower().Equals(item.ToLower()) || item1.InternalName.ToLower().Equals(item.ToLower()))
                    {
                        fldColumn = item1;
                        break;
                    }
                }
                if (fldColumn != null)
                {
                    break;
                }
            }
            return fldColumn;
        }
        /// <summary>
        /// Both Planning form pages get the same script, and a failure on either is logged here and
        /// not rethrown.
        /// </summary>
        private void AddCaseLinkToTask(string siteUrl)
        {
            string zaakNewFormUrl = "/Lists/Planning/EditForm.aspx";
            string zaakDetailFormUrl = "/Lists/Planning/DispForm.aspx";
            string scriptFileName = "~SiteCollection/SiteAssets/TaakZaakLink.js";

            try
            {
                // ServerRelativeUrl has to be loaded before SetJsLinkCustomization builds the form
                // page paths from it.
                clientContext.Load(clientContext.Web, w => w.ServerRelativeUrl);
                clientContext.ExecuteQuery();

                SetJsLinkCustomization(zaakNewFormUrl, clientContext, scriptFileName);
                SetJsLinkCustomization(zaakDetailFormUrl, clientContext, scriptFileName);
            }
            catch (Exception ex)
            {
                Logger.Info("Error : AddCaseLinkToTask : ");
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Sets the JSLink of the web parts on a list form page, so the form loads the script (a
        /// "~SiteCollection/..." URL). formUrl is relative to the web, whose ServerRelativeUrl the
        /// caller has loaded. Failures reach the caller.
        /// </summary>
        private void SetJsLinkCustomization(string formUrl, ClientContext clientContext, string jsLink)
        {
            // The web's relative URL is trimmed of a trailing slash before the form path is
            // appended, so the root web "/" plus "/Lists/..." doesn't produce a double slash.
            File form = clientContext.Web.GetFileByServerRelativeUrl(clientContext.Web.ServerRelativeUrl.TrimEnd('/') + formUrl);
            WebPartDefinitionCollection webParts = form.GetLimitedWebPartManager(PersonalizationScope.Shared).WebParts;
            clientContext.Load(webParts);
            clientContext.ExecuteQuery();

            // Two round trips are used: the first loads the web part definitions, the second loads
            // each web part's Properties, which can be requested only once the definitions are
            // known.
            foreach (WebPartDefinition webPart in webParts)
            {
                clientContext.Load(webPart.WebPart, w => w.Properties);
            }
            clientContext.ExecuteQuery();

            foreach (WebPartDefinition webPart in webParts)
            {
                // Every web part on the page gets this JSLink, and any earlier value is replaced.
                webPart.WebPart.Properties["JSLink"] = jsLink;
                webPart.SaveWebPartChanges();
            }
            clientContext.ExecuteQuery();
        }
    /// <summary>
    /// Records a case library's list GUID, with the project web's title, in a list on another site
    /// reached through its own context. No record is added when an item with that ZakenGuid already
    /// exists, so repeated calls for one list add only one record. Errors are only logged.
    /// </summary>
    private void AddZakenGuidRecord(Guid zakenGuid, string projectWebTitle, string ecrSiteUrl, string zakenGuidsListName)
    {
            try
            {
                Logger.Info("AddZakenGuidRecord ProjectWebTitle: " + projectWebTitle + " | EcrSiteUrl: " + ecrSiteUrl + " | ZakenGuidsListName:" + zakenGuidsListName);
                // This context is separate from clientContext, so work queued here never mixes
                // with the main site's pending requests.
                var ecrClientContext = this.CreateClientContext(ecrSiteUrl);
                Web web = ecrClientContext.Web;
                //check if the list is existed
                ecrClientContext.Site.RootWeb.ListExists(zakenGuidsListName);

                List itemList = web.Lists.GetByTitle(zakenGuidsListName);

                // The value is a GUID string of hex digits and dashes only, so it can go into the
                // CAML text without escaping.
                CamlQuery query = new CamlQuery
                {
                    ViewXml = $"<View><Query><Where><Eq><FieldRef Name='ZakenGuid' /><Value Type='Text'>" + zakenGuid.ToString() + "</Value></Eq></Where></Query></View>"
                };
                var controlNames = itemList.GetItems(query);
                ecrClientContext.Load(controlNames);
                ecrClientContext.ExecuteQuery();

                // Any existing record for this GUID ends the method without a change.
                if (controlNames != null && controlNames.Count > 0) return;

                ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();
                var item = itemList.AddItem(itemCreateInfo);
                item["Title"] = projectWebTitle;
                item["ZakenGuid"] = zakenGuid;

                item.Update();
                ecrClientContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Renames the list identified by listId to listName, sets versioning as Create does, then
        /// applies view and index settings. It returns the list GUID on success or the errorcode
        /// string on failure.
        /// </summary>
        public string Update(Guid listId, string listName, bool enableVersioning, bool IsDocument, string viewInformation, string indexInformation)
        {
            string listStatus = string.Empty;

            try
            {
                Logger.Info("Update List: " + listName);
                // GetById does not contact the server. An id with no list fails at the
                // ExecuteQuery below, and the outer catch returns the errorcode string.
                List list = clientContext.Web.Lists.GetById(listId);
                clientContext.Load(list);

                list.Title = listName;
                list.Update();
                clientContext.ExecuteQuery();

                if (list != null)
                {
                    // With versioning off the assignment is outside a try, but the list object
                    // here is always the one just loaded.
                    if (enableVersioning)
                    {
                        try
                        {
                            list.EnableVersioning = true;
                            if (IsDocument)
                            {
                                list.EnableMinorVersions = true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        list.EnableVersioning = false;
                    }

                    list.Update();
                    clientContext.ExecuteQuery();
                }

                if (list != null)
                {
                    listStatus = list.Id.ToString();
                }

                CreateViewAndIndex(listName, list, viewInformation, indexInformation);

            }
            catch (Exception ex)
            {
                listStatus = "<errorcode>" + ex.Message + "</errorcode>";
                Logger.Error("Update List : " + ex);
            }

            return listStatus;
        }
        /// <summary>
        /// Deletes the list only when it holds no items. The result is empty both after a deletion
        /// and after a logged failure, and "&lt;errorcode&gt;List is not empty&lt;/errorcode&gt;"
        /// when items remain.
        /// </summary>
        public string Delete(string listName)
        {
            string listStatus = string.Empty;

            try
            {
                Logger.Info("Delete List : " + listName);
                Web web = clientContext.Web;

                clientContext.Site.RootWeb.ListExists(listName);
                List list = web.Lists.GetByTitle(listName);

                ListItemCollection items = null;
                // GetByTitle returns a proxy object, so this branch always runs. A missing list
                // throws at the ExecuteQuery inside it and the result stays empty.
                if (list != null)
                {
                    CamlQuery camlQuery = new CamlQuery();
                    items = list.GetItems(camlQuery);
                    clientContext.Load(items);
                    clientContext.ExecuteQuery();
                }
                // Items are fetched with a default CamlQuery and only their count is used.
                if (items.Count <= 0)
                {
                    list.DeleteObject();
                    clientContext.ExecuteQuery();
                }
                else
                {
                    listStatus = "<errorcode>List is not empty</errorcode>";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return listStatus;
        }
        /// <summary>
        /// Gets or creates the list named MetaItemName, gets or creates the named view, adds the
        /// missing columns and writes each item. It returns the same DTO with ListGuid, ViewGuid,
        /// column InternalNames and item ListItemGuid values filled in. Errors are logged and the
        /// DTO comes back partly updated.
        /// </summary>
        public ListViewExportDto CreateListWithView(ListViewExportDto listViewExportDto, int templateId, string viewInformation, string indexInformation)
        {
            List list = null;

            string parentFolder = string.Empty;

            try
            {
                Logger.Info("CreateListWithView MetaItemName:" + listViewExportDto.MetaItemName + " | ListViewName: " + listViewExportDto.ListViewName);

                Web web = clientContext.Web;

                string listName = listViewExportDto.MetaItemName;

                var fieldXml = "";

                // Get List
                try
                {
                    // A list that isn't found leaves parentFolder empty, which is what triggers
                    // creation below.
                    clientContext.Site.RootWeb.ListExists(listName);
                    list = web.Lists.GetByTitle(listName);
                    clientContext.Load(list);
                    clientContext.ExecuteQuery();

                    if (list != null)
                    {
                        parentFolder = list.Id.ToString();
                    }
                }
                catch (Exception)
                {
                }

                // Create List
                if (string.IsNullOrEmpty(parentFolder) && templateId != 0)
                {
                    // A list is created only when the lookup failed and templateId is not zero.
                    // With templateId 0 and no list, the view loading below throws and the outer
                    // catch returns the DTO with an empty ListGuid.
                    ListCreationInformation listInfo = new ListCreationInformation();
                    listInfo.Title = listName;
                    listInfo.TemplateType = templateId;

                    list = web.Lists.Add(listInfo);
                    clientContext.Load(web);
                    clientContext.Load(list);
                    clientContext.ExecuteQuery();

                    if (list != null)
                    {
                        parentFolder = list.Id.ToString();
                    }

                    // OnQuickLaunch and Update are only queued here and reach the server with the
                    // next ExecuteQuery, the one that loads the views.
                    list.OnQuickLaunch = listViewExportDto.ShowOnQuickLaunch;
                    list.Update();
                }

                // ListGuid is set before any view work, so it is recorded even if a later step
                // fails.
                listViewExportDto.ListGuid = parentFolder;

                string viewName = listViewExportDto.ListViewName;
                ViewCollection collView = list.Views;
                clientContext.Load(collView);
                clientContext.ExecuteQuery();

                View view = null;
                // ViewGuid is compared with Guid.ToString(), which gives lower-case digits with
                // dashes and no braces. A stored id in any other format never matches, and a new
                // view is created.
                if (!string.IsNullOrEmpty(listViewExportDto.ViewGuid))
                {
                    view = collView.Where(obj=> obj.Id.ToString() == listViewExportDto.ViewGuid).FirstOrDefault();
                    if (view != null)
                    {
                        view.Title = viewName;
                        view.Update();
                    }
                }

                // A new view gets RowLimit 200 and becomes the list's default view.
                if (view == null)
                {
                    ViewCreationInformation viewInfo = new ViewCreationInformation();
                    viewInfo.Title = viewName;
                    viewInfo.RowLimit = 200;
                    viewInfo.ViewTypeKind = ViewType.None;
                    viewInfo.SetAsDefaultView = true;

                    collView.Add(viewInfo);
                    clientContext.ExecuteQuery();

                    // The collection is loaded again so the new view's server-assigned Id is
                    // available. The first view with that title is taken.
                    view = collView.Where(obj => obj.Title == viewName).FirstOrDefault();

                    // Update view Guids to export list
                    collView = list.Views;
                    clientContext.Load(collView);
                    clientContext.ExecuteQuery();
                    view = collView.Where(obj => obj.Title == viewName).FirstOrDefault();
                }
                listViewExportDto.ViewGuid = view.Id.ToString();

                if (view != null)
                {
                    ViewFieldCollection viewFields = view.ViewFields;
                    clientContext.Load(view.ViewFields);
                    clientContext.ExecuteQuery();

                    // Only columns without an InternalName are created. One that already has an
                    // InternalName is assumed to exist and is neither created nor added to the
                    // view.
                    foreach (CombineColumnDto colItem in listViewExportDto.CombineViewColumns)
                    {
                        if (string.IsNullOrEmpty(colItem.InternalName))
                        {
                            string fieldName = CreateColumn(colItem.ColumnName, colItem.ColumnType, colItem.DefaultValue, colItem.ChoiceXml, colItem.ColumnOriginalType, list, fieldXml, colItem.InternalName);

                            if (!string.IsNullOrEmpty(fieldName))
                            {
                                colItem.InternalName = fieldName;
                                // Title is added to the view as LinkTitle, the Title variant that
                                // links to the item.
                                if (string.Compare(fieldName, "Title", true) == 0)
                                {
                                    fieldName = "LinkTitle";
                                }

                                // Checks the view's schema text for Name="field". For example, a
                                // new column "Status" is added unless Name="Status" already
                                // appears. The schema was loaded once before the loop and is not
                                // reloaded.
                                string fieldCheck = "Name=\"" + fieldName + "\"";
                                if (!viewFields.SchemaXml.Contains(fieldCheck))
                                {
                                    view.ViewFields.Add(fieldName);
                                    view.Update();
                                    clientContext.ExecuteQuery();
                                }
                            }
                        }
                    }

                    // Create List Items
                    foreach (SharePointListItemDto listItem in listViewExportDto.SharePointListItems)
                    {
                        ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();

                        // The first 2000 items are reloaded for every DTO item. An existing id
                        // that is not among them is not found, and a new item is added instead.
                        var allListItemsQuery = CamlQuery.CreateAllItemsQuery(2000);
                        ListItemCollection itemCollInDtSource = list.GetItems(allListItemsQuery);
                        clientContext.Load(itemCollInDtSource);
                        clientContext.ExecuteQuery();

                        ListItem newItem = null;
                        bool isItemExisted = false;

                        // ListItemGuid holds a numeric item id. Zero or less, or an empty list,
                        // always means a new item.
                        if (listItem.ListItemGuid > 0 && itemCollInDtSource.Count > 0)
                        {
                            var items = itemCollInDtSource.Where(obj => obj.Id == listItem.ListItemGuid);
                            if (items != null)
                            {
                                newItem = items.FirstOrDefault();
                                if (newItem != null)
                                    isItemExisted = true;
                            }
                        }

                        if (newItem == null)
                        {
                            newItem = list.AddItem(itemCreateInfo);
                        }

                        // Every value is saved with its own Update and ExecuteQuery. The first
                        // call creates a new item, later calls update that same item, and a
                        // failure on one value is logged without stopping the rest.
                        foreach (KeyValuePair<string, string> dicItem in listItem.dicListItems)
                        {
                            try
                            {
                                CombineColumnDto colDto = listViewExportDto.CombineViewColumns.Where(obj => obj.ColumnName == dicItem.Key).FirstOrDefault();

                                if (colDto != null && !string.IsNullOrEmpty(colDto.InternalName))
                                {
                                    var newVal = dicItem.Value;
                                    // The value is converted by the column's source type: "Date"
                                    // keeps the date part only, "Boolean" is mapped as follows,
                                    // and every other type is written as the raw string.
                                    switch (colDto.ColumnOriginalType)
                                    {
                                        case "Date":
                                            newItem[colDto.InternalName] = Convert.ToDateTime(dicItem.Value).Date;
                                            break;
                                        // Empty, "Nee" and "false" become false, "Ja" and "true"
                                        // become true, with case ignored. Any other text makes
                                        // Convert.ToBoolean throw a FormatException, which is
                                        // logged for that value only.
                                        case "Boolean":
                                            if (string.IsNullOrEmpty(newVal))
                                            {
                                                newVal = "false";
                                            }
                                            else if (string.Compare(newVal,"Ja",true)==0)
                                            {
                                                newVal = "true";
                                            }
                                            else if (string.Compare(newVal,"Nee",true)==0)
                                            {
                                                newVal = "false";
                                            }
                                            newItem[colDto.InternalName] = Convert.ToBoolean(newVal);
                                            break;
                                        default:
                                            newItem[colDto.InternalName] = dicItem.Value;
                                            break;
                                    }                                
                                }

                                // Runs even when the key matches no column, so an unmapped key
                                // still produces a save and a round trip.
                                newItem.Update();
                                clientContext.ExecuteQuery();

                                if (!isItemExisted)
                                {
                                    // A new item's id is taken as the number of items loaded
                                    // before it was added, plus one. For example, 5 loaded items
                                    // give 6.
                                    listItem.ListItemGuid = itemCollInDtSource.Count + 1;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);
                            }
                        }
                    }
                }

                CreateViewAndIndex(listName, list, viewInformation, indexInformation);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return listViewExportDto;
        }
        /// <summary>
        /// Ensures a folder under the list's root folder. folderPath is relative to that root and
        /// must end with "/" when it is not empty. The method returns folderName whether or not the
        /// folder was made; errors are only logged.
        /// </summary>
        public string CreateFolder(Guid listId, string listName, string folderPath, string folderName)
        {
            string knowledgeLibGUID = string.Empty;

            try
            {
                Logger.Info("Manager Folder for List: " + listName);
                List list = clientContext.Web.Lists.GetById(listId);
                Folder folderItem = list.RootFolder;

                clientContext.Load(list);
                clientContext.Load(folderItem);
                clientContext.ExecuteQuery();

                // A path equal to "<listId>/" stands for the list root and becomes an empty path.
                if ((listId.ToString() + "/").ToString().Equals(folderPath))
                {
                    folderPath = "";
                }

                // Example: a root folder named "Docs", folderPath "A/" and folderName "B" give
                // "/Docs/A/B". The path starts from the root folder's Name, so it is resolved from
                // the web.
                var fullPath = "/" + folderItem.Name + "/" + folderPath + folderName;


                var newFsObject = clientContext.Web.EnsureFolderPath(fullPath);
                clientContext.Load(newFsObject);
                clientContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                var listStatus = "<errorcode>" + ex.Message + "</errorcode>";
                Logger.Error("Update List : " + ex);
            }

            // folderName is returned unchanged, so callers can't detect a failure from the result.
            return folderName;
        }
        /// <summary>
        /// Renames the folder at folderPath plus oldName to folderName by setting Title and
        /// FileLeafRef on the folder's list item. Its path rules match CreateFolder. It returns
        /// folderName in every case.
        /// </summary>
        public string UpdateFolder(Guid listId, string listName, string folderPath, string folderName, string oldName)
        {
            string knowledgeLibGUID = string.Empty;

            try
            {
                Logger.Info("Manager Folder for List: " + listName);
                List list = clientContext.Web.Lists.GetById(listId);
                Folder folderItem = list.RootFolder;

                clientContext.Load(list);
                clientContext.Load(folderItem);
                clientContext.ExecuteQuery();

                if ((listId.ToString() + "/").ToString().Equals(folderPath))
                {
                    folderPath = "";
                }

                // Example: root "Docs", folderPath "A/" and oldName "Old" resolve "/Docs/A/Old".
                var oldFolderFullPath = "/" + folderItem.Name + "/" + folderPath + oldName;

                var oldFolder = clientContext.Web.EnsureFolderPath(oldFolderFullPath);
                clientContext.Load(oldFolder);
                clientContext.ExecuteQuery();

                // FileLeafRef is the item's name in the URL, so setting it renames the folder
                // itself and Title only changes its display title.
                var oldFoldItem = oldFolder.ListItemAllFields;
                oldFoldItem["Title"] = folderName;
                oldFoldItem["FileLeafRef"] = folderName;
                oldFoldItem.Update();
                clientContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                var listStatus = "<errorcode>" + ex.Message + "</errorcode>";
                Logger.Error("Update List : " + ex);
            }

            return folderName;
        }
        /// <summary>
        /// Switches clientContext to a new context for siteUrl, finds the list by title and adds
        /// six fixed columns, each skipped if already present. It returns the list GUID, or an
        /// empty string when the lookup fails.
        /// </summary>
        public string CreateListColumns(string listName)
        {
            string listGuid = string.Empty;
            try
            {
                Logger.Info("CreateListColumns Site:" + siteUrl + " | List: " + listName);
                this.clientContext = this.CreateClientContext(siteUrl);
                Web web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();

                clientContext.Site.RootWeb.ListExists(listName);
                List itemList = web.Lists.GetByTitle(listName);
                clientContext.Load(itemList);
                clientContext.ExecuteQuery();

                if (itemList != null)
                {
                    listGuid = itemList.Id.ToString();
                }

                if (!string.IsNullOrEmpty(listGuid))
                {
                    // Lists normally already have a Title field, so this call usually finds it and
                    // adds nothing.
                    CreateColumn("Title", "Text", "", "", "FreeValue", itemList, "");
                    // The last argument is column-formatting JSON that CreateColumn escapes into
                    // the field's CustomFormatter attribute.
                    CreateColumn("Status", "Text", "", "", "FreeValue", itemList, "{  \"$schema\": \"https://developer.microsoft.com/json-schemas/sp/column-formatting.schema.json\",  \"debugMode\": true,  \"elmType\": \"div\",  \"attributes\": {    \"class\": \"=if(@currentField == 'Done', 'sp-field-severity--good', if(@currentField == 'In Progress', 'sp-field-severity--low' ,if(@currentField == 'Not Started','sp-field-severity--warning', if(@currentField == 'Blocked','sp-field-severity--blocked', ''))\"  },  \"children\": [    {      \"elmType\": \"span\",      \"style\": {        \"display\": \"inline-block\",        \"padding\": \"0 4px\"      },      \"attributes\": {        \"iconName\": \"=if(@currentField == 'Done','CheckMark', if(@currentField == 'In Progress', 'Forward', if(@currentField == 'Not Started', 'Error', if(@currentField == 'Has issues','Warning','')\"      }    },    {      \"elmType\": \"span\",      \"txtContent\": \"@currentField\"    }  ]}");
                    CreateColumn("Progress", "Number", "", "", "FreeValue", itemList, "{  \"$schema\": \"https://developer.microsoft.com/json-schemas/sp/column-formatting.schema.json\",  \"elmType\": \"div\",  \"txtContent\": \"@currentField\",  \"attributes\": {    \"class\": \"sp-field-dataBars\"  },  \"style\": {    \"width\": \"=if(@currentField > 95, '100%', toString(@currentField * 100 / 95) + '%'\"  }}");
                    CreateColumn("Description", "Text", "", "", "FreeValue", itemList, "");
                    CreateColumn("PortalUrl", "URL", "", "", "Hyperlink", itemList, "");
                    CreateColumn("CreatedDate", "DateTime", "", "", "Date", itemList, "");
                }
              
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return listGuid;
        }
        /// <summary>
        /// Switches clientContext to a new context for siteUrl and checks the site collection's
        /// root web for a list with this title.
        /// </summary>
        public bool Exists(string listName)
        {
            try
            {
                Logger.Info("Exists Site:" + siteUrl + " | List: " + listName);
                this.clientContext = this.CreateClientContext(siteUrl);
                Web web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();

                // Loading the web first makes a bad URL or credentials fail inside the try. That
                // failure is logged and reported as false, the same as a missing list.
                return clientContext.Site.RootWeb.ListExists(listName);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }
        /// <summary>
        /// Adds a column to the list unless one with that internal name or title is there already,
        /// and returns the column's internal name, or an empty string when it fails. A new column
        /// is declared under internalName (or name when empty) and then titled name; it is added
        /// to the default view. customFormatter is column-formatting JSON for the list views.
        /// </summary>
        private string CreateColumn(string name, string type, string defaultValue, string choiceXml, string valueType, List list, string customFormatter, string internalName = "")
        {
            string fieldName = string.Empty;
            try
            {
                // The server-side name comes from internalName when one is given. For example,
                // name "Due Date" with internalName "DueDate" declares "DueDate" and then titles
                // it "Due Date".
                string schemaName = string.IsNullOrEmpty(internalName) ? name : internalName;
                FieldCollection fields = list.Fields;
                clientContext.Load(fields);
                clientContext.ExecuteQuery();

                // A match on either the internal name or the title counts as existing, and then no
                // new column is made.
                Field field = fields.FirstOrDefault(f => f.InternalName == schemaName || f.Title == name);
                if (field == null)
                {
                    // SecurityElement.Escape XML-escapes the JSON (quotes, apostrophes, angle
                    // brackets, ampersands) so it fits inside the single-quoted CustomFormatter
                    // attribute.
                    string formatter = string.IsNullOrEmpty(customFormatter) ? string.Empty : " CustomFormatter='" + System.Security.SecurityElement.Escape(customFormatter) + "'";
                    field = fields.AddFieldAsXml(GetFieldXml(schemaName, type, defaultValue, choiceXml, valueType, formatter), true, AddFieldOptions.AddFieldToDefaultView);
                    clientContext.Load(field);
                    clientContext.ExecuteQuery();

                    // The title is set in a second round trip only when the created field's title
                    // doesn't already equal name.
                    if (field.Title != name)
                    {
                        field.Title = name;
                        field.Update();
                        clientContext.ExecuteQuery();
                    }
                }
                fieldName = field.InternalName;
            }
            catch (Exception ex)
            {
                Logger.Info("CreateColumn List column: " + name);
                Logger.Error(ex);
            }

            return fieldName;
        }
        /// <summary>
        /// Switches clientContext to a new context for siteUrl and adds one column with no default
        /// value, choices or formatting. It returns nothing and only logs errors.
        /// </summary>
        public void CreateColumn(string listName, string name, string type, string internalName)
        {
            try
            {
                Logger.Info("CreateColumn Site:" + siteUrl + " | List: " + listName + " | Column: " + name);
                this.clientContext = this.CreateClientContext(siteUrl);
                Web web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();

                clientContext.Site.RootWeb.ListExists(listName);
                List itemList = web.Lists.GetByTitle(listName);
                clientContext.Load(itemList);
                clientContext.ExecuteQuery();

                if (itemList != null)
                {
                    // Delegates the add-or-skip logic to the private CreateColumn, so an existing
                    // column with this internal name or title is left unchanged.
                    CreateColumn(name, type, "", "", "FreeValue", itemList, "", internalName);
                }
                else
                {
                    Logger.Info("CreateColumn Site:" + siteUrl + " | List: " + listName + " | NOT FOUND" );
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// dicListItems is one item's field-to-value map, matched on its "Title" value against the
        /// first 100 items. The outer loop runs once per entry, and each pass finds or adds that
        /// item and writes every entry again. For example, {Title: A, Status: Done} adds item A in
        /// the first pass and rewrites it in the second.
        /// </summary>
        public void CreateListItems(string listName, Dictionary<string, string> dicListItems)
        {
            try
            {
                Logger.Info("CreateListItems Site:" + siteUrl + " | List: " + listName);
                this.clientContext = this.CreateClientContext(siteUrl);
                Web web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();

                clientContext.Site.RootWeb.ListExists(listName);
                List itemList = web.Lists.GetByTitle(listName);
                clientContext.Load(itemList);
                clientContext.ExecuteQuery();

                // Each pass reloads the first 100 items, so an item added in an earlier pass is
                // found and not added twice.
                foreach (KeyValuePair<string, string> listItemSet in dicListItems)
                {
                    try
                    {
                        ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();

                        var allListItemsQuery = CamlQuery.CreateAllItemsQuery(100);
                        ListItemCollection itemCollInDtSource = itemList.GetItems(allListItemsQuery);
                        clientContext.Load(itemCollInDtSource);
                        clientContext.ExecuteQuery();

                        ListItem newListItem = null;

                        if (itemCollInDtSource.Count > 0)
                        {
                            // An item whose Title is missing or null makes this lookup throw,
                            // which is logged for that pass.
                            newListItem = itemCollInDtSource.Where(obj =>
                                                                     obj.FieldValues["Title"].ToString() ==
                                                                     dicListItems["Title"]).FirstOrDefault();
                        }

                        if (newListItem == null)
                        {
                            newListItem = itemList.AddItem(itemCreateInfo);
                        }

                        foreach (KeyValuePair<string, string> dicItem in dicListItems)
                        {
                            try
                            {
                                string fieldName = dicItem.Key;
                                // CreatedDate always gets the date part of the current time,
                                // whatever value was passed for it.
                                if (string.Compare(fieldName, "CreatedDate", true) == 0)
                                {
                                    newListItem[fieldName] = Convert.ToDateTime(DateTime.Now).Date;
                                }
                                else
                                {
                                    newListItem[fieldName] = dicItem.Value;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);
                            }
                        }

                        newListItem.Update();
                        clientContext.ExecuteQuery();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        
        /// <summary>
        /// Switches clientContext to a new context for siteUrl and deletes the first 100 items the
        /// all-items query returns, one round trip per item. A list with more items keeps the rest
        /// after a single call.
        /// </summary>
        public void DeleteAllListItems(string listName)
        {
            try
            {
                Logger.Info("DeleteAllListItems Site:" + siteUrl + " | List: " + listName);
                this.clientContext = this.CreateClientContext(siteUrl);
                Web web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();

                clientContext.Site.RootWeb.ListExists(listName);
                List itemList = web.Lists.GetByTitle(listName);
                clientContext.Load(itemList);
                clientContext.ExecuteQuery();

                var itemCreateInfo = new ListItemCreationInformation(); 

                // CreateAllItemsQuery searches folders recursively, so items inside folders count
                // toward the 100.
                var allListItemsQuery = CamlQuery.CreateAllItemsQuery(100);
                ListItemCollection itemCollInDtSource = itemList.GetItems(allListItemsQuery);
                clientContext.Load(itemCollInDtSource);
                clientContext.ExecuteQuery();

                var cnt = itemCollInDtSource.Count;
                if (cnt > 0)
                {
                    // Walks backwards because DeleteObject removes the item from the loaded
                    // collection. Going from the end keeps the indexes of the items not yet
                    // deleted valid.
                    for (int j = cnt - 1; j > -1; j--)
                    {
                        Logger.Info("DeleteAllListItems Item Id: " + itemCollInDtSource[j].Id);
                        itemCollInDtSource[j].DeleteObject();
                        clientContext.ExecuteQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// mapString has entries separated by semicolons, each "listColumn=sourceField" or a bare
        /// name that maps to itself. The result is the list column mapped to mongoField, or an
        /// empty string when none is. For example, "Code=ItemId;Title" with "ItemId" gives "Code",
        /// and with "Title" gives "Title".
        /// </summary>
        private string GetuniqueField(string mapString, string mongoField)
        {
            string uniqeField = "";

            var mapItems = mapString.Split(';');
            foreach (string mapItem in mapItems)
            {

                string colField = mapItem;
                string mngCol = mapItem;

                // Only the first two parts around '=' are used, so in "a=b=c" the list column is
                // "a" and the source field is "b".
                if (mapItem.Contains('='))
                {
                    colField = mapItem.Split('=')[1];
                    mngCol = mapItem.Split('=')[0];
                }

                // The first matching entry wins, and the match is exact and case-sensitive.
                if (colField.Equals(mongoField))
                {
                    uniqeField = mngCol;
                    break;
                }
            }

            return uniqeField;
        }

        /// <summary>
        /// For each dictionary, finds the items whose column mapped to ParentId equals its "Id" and
        /// sets their column mapped to ParentName to its "ItemName". Every dictionary gets its own
        /// query and its own save.
        /// </summary>
        public void SyncChildListItems(string listName, string mapString, List<Dictionary<string, string>> dicListItems)
        {
            try
            {
                Logger.Info("SyncListItems Site:" + siteUrl + " | List: " + listName);
                this.clientContext = this.CreateClientContext(siteUrl);
                Web web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();

                clientContext.Site.RootWeb.ListExists(listName);
                List itemList = web.Lists.GetByTitle(listName);
                clientContext.Load(itemList);
                clientContext.ExecuteQuery();

                // With no ParentId mapping nothing is looked up or changed, and each pass only
                // sends an empty ExecuteQuery.
                var idColumnName = GetuniqueField(mapString, "ParentId");
                var parentColumnName = GetuniqueField(mapString, "ParentName");

                foreach (Dictionary<string, string> listItemSet in dicListItems)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(idColumnName))
                        {
                            CamlQuery camlQuery = new CamlQuery();
                            // The Id is XML-escaped before going into the CAML, and it is compared
                            // as a Number. A dictionary without an "Id" key throws here and is
                            // logged for that entry only.
                            camlQuery.ViewXml = string.Format("<View><Query><Where><Eq><FieldRef Name='{0}'/><Value Type='Number'>{1}</Value></Eq></Where></Query></View>", idColumnName, System.Security.SecurityElement.Escape(listItemSet["Id"]));

                            ListItemCollection filteredItems = itemList.GetItems(camlQuery);
                            clientContext.Load(filteredItems);
                            clientContext.ExecuteQuery();

                            if (filteredItems.Count > 0)
                            {
                                foreach (var filterItem in filteredItems)
                                {
                                    filterItem[parentColumnName] = listItemSet["ItemName"];
                                    filterItem.Update();
                                }
                            }
                        }

                        // Saves all matching items for this dictionary in one round trip.
                        clientContext.ExecuteQuery();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        /// <summary>
        /// Deletes every item in the list, in pages of at most 1000, until ItemCount reaches zero.
        /// Each failure halves the page size, and each successful page doubles it up to 1200. Five
        /// failures in a row end the method with false. Example: page sizes 1200, 600, 300, 150 and
        /// 75 all failing stop it on the fifth.
        /// </summary>
        public bool DeleteAllItems(string listName)
        {
            var pagesize = 1200;
            int delay = 0;
            var status = true;
            var loopitems = true;

            try
            {
                Console.WriteLine("Deleting All Item From Site:" + siteUrl + " | List: " + listName);
                Logger.Info("Deleting All Item From Site:" + siteUrl + " | List: " + listName);
                this.clientContext = this.CreateClientContext(siteUrl);
                Web web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();

                clientContext.Site.RootWeb.ListExists(listName);
                List itemList = web.Lists.GetByTitle(listName);
                clientContext.Load(itemList);
                clientContext.ExecuteQuery();

                var totalitem = itemList.ItemCount;
                var itemsleft = totalitem;

                while (loopitems)
                {
                    try
                    {
                        while (itemsleft > 0)
                        {
                            // The page requested is min(pagesize, 1000), so after a doubling to
                            // 1200 each query still asks for 1000 items.
                            var allListItemsQuery = CamlQuery.CreateAllItemsQuery(Math.Min(pagesize, 1000));
                            ListItemCollection itemCollInDtSource = itemList.GetItems(allListItemsQuery);
                            clientContext.Load(itemCollInDtSource);
                            clientContext.ExecuteQuery();

                            Console.WriteLine("Deleting " + itemCollInDtSource.Count + " of " + totalitem + " items");
                            Logger.Info("Deleting " + itemCollInDtSource.Count + " of " + totalitem + " items");
                            totalitem = totalitem - itemCollInDtSource.Count;

                            var filterItemList = itemCollInDtSource.ToList();

                            foreach (ListItem filterItem in filterItemList)
                            {
                                filterItem.DeleteObject();
                            }
                            // All deletions of a page go in one round trip. The list is then
                            // reloaded so ItemCount shows what really remains.
                            clientContext.ExecuteQuery();

                            itemList = web.Lists.GetByTitle(listName);
                            clientContext.Load(itemList);
                            clientContext.ExecuteQuery();
                            totalitem = itemList.ItemCount;
                            itemsleft = totalitem;
                            // delay is reset after each successful page, so only consecutive
                            // failures count toward the limit of five.
                            pagesize = Math.Min(pagesize * 2, 1200);
                            delay = 0;
                        }
                        if (itemsleft == 0)
                            loopitems = false;
                        else
                            loopitems = true;

                    }
                    catch (Exception ex)
                    {
                        // After an exception itemsleft keeps its last count above zero, so the
                        // outer loop retries with the halved page size.
                        delay = delay + 1;
                        Console.WriteLine("Exeception occured while removing all items" + ex.Message);
                        Logger.Info("Exeception occured while removing all items" + ex.Message);
                        pagesize = pagesize / 2;
                        if (delay == 5)
                        {
                            status = false;
                            loopitems = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception occured ..." + ex.Message);
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Upserts each dictionary as one item. The item is matched on the list column mapped to
        /// "ItemId" (first match only) or added when there is none. Every mapped source field the
        /// dictionary contains is then copied. Everything queued goes out at the lookups and in one
        /// final ExecuteQuery.
        /// </summary>
        public void SyncListItems(string listName, string mapString, List<Dictionary<string, string>> dicListItems)
        {
            try
            {
                Logger.Info("SyncListItems Site:" + siteUrl + " | List: " + listName);
                this.clientContext = this.CreateClientContext(siteUrl);
                Web web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();

                clientContext.Site.RootWeb.ListExists(listName);
                List itemList = web.Lists.GetByTitle(listName);
                clientContext.Load(itemList);
                clientContext.ExecuteQuery();

                // With no ItemId mapping no lookup happens, and every dictionary becomes a new
                // item.
                var uniqueColumnName = GetuniqueField(mapString, "ItemId");

                foreach (Dictionary<string, string> listItemSet in dicListItems)
                {
                    try
                    {
                        ListItem newListItem = null;
                        if (!string.IsNullOrEmpty(uniqueColumnName))
                        {
                            CamlQuery camlQuery = new CamlQuery();
                            // Each lookup's ExecuteQuery also sends the updates queued for earlier
                            // dictionaries. An error from an earlier item can therefore surface
                            // here and be logged against the current one.
                            camlQuery.ViewXml = string.Format("<View><Query><Where><Eq><FieldRef Name='{0}'/><Value Type='Number'>{1}</Value></Eq></Where></Query><RowLimit>1</RowLimit></View>", uniqueColumnName, System.Security.SecurityElement.Escape(listItemSet["ItemId"]));

                            ListItemCollection filteredItems = itemList.GetItems(camlQuery);
                            clientContext.Load(filteredItems);
                            clientContext.ExecuteQuery();

                            if (filteredItems.Count > 0)
                            {
                                newListItem = filteredItems[0];
                            }
                        }

                        if (newListItem == null)
                        {
                            ListItemCreationInformation itemCreateInfo = new ListItemCreationInformation();
                            newListItem = itemList.AddItem(itemCreateInfo);
                        }

                        try
                        {
                            // Example: mapString "Code=ItemId;Title=Name" with {ItemId: "7", Name:
                            // "A"} sets Code to "7" and Title to "A". Source fields that are
                            // absent are left untouched.
                            var mapItems = mapString.Split(';');
                            foreach (string mapItem in mapItems)
                            {
                                string colField = mapItem;
                                string mngCol = mapItem;

                                if (mapItem.Contains("="))
                                {
                                    var mapField = mapItem.Split('=');
                                    mngCol = mapField[0];
                                    colField = mapField[1];
                                }

                                if (listItemSet.ContainsKey(colField))
                                {
                                    newListItem[mngCol] = listItemSet[colField].ToString();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }

                        newListItem.Update();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }

                // Sends the last dictionary's update together with anything still pending. A
                // failure here is logged by the outer catch.
                clientContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Adds a lookup column to listName that points at refListName and shows refFieldName. Its
        /// internal and static name is refListName followed by refFieldName, and its display name
        /// is refListName. For example, "Projects" and "Title" give internal name "ProjectsTitle",
        /// displayed as "Projects".
        /// </summary>
        public void AddLookupField(string listName, string refListName, string refFieldName)
        {
            try
            {
                List curList = clientContext.Web.Lists.GetByTitle(listName);
                FieldCollection flds = curList.Fields;
                
                List refList = clientContext.Web.Lists.GetByTitle(refListName);

                clientContext.Load(curList);
                clientContext.Load(flds);
                clientContext.Load(refList);
                clientContext.ExecuteQuery();

                //create the Source Lookup
                string xmlLkp = string.Format("<Field Type = 'Lookup' RelationshipDeleteBehavior='None' Required='FALSE' List='{0}' Name = '{1}{2}' StaticName = '{1}{2}' ShowField = '{2}' DisplayName = '{1}'/>", refList.Id, refListName, refFieldName);
                // The column is added to the default view. RelationshipDeleteBehavior None means
                // deleting a referenced item is neither blocked nor cascaded to the items that
                // point at it.
                var newFld = curList.Fields.AddFieldAsXml(xmlLkp, true, AddFieldOptions.AddFieldToDefaultView);
                clientContext.Load(newFld);
                // execute the changes
                clientContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                Logger.Info("AddLookupField: " + String.Format("{0} | {1} | {2}", listName, refListName, refFieldName));
                Logger.Error(ex);
            }
        }
    }
}
