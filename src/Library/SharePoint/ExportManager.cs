/*
 * Acts as a facade that turns export requests into SharePoint operations, handing each one to a
 * fresh ContentTypeManager, SiteCollectionManager, SiteManager, AppManager, PageManager,
 * ListManager or ColumnManager. Every manager gets the target URL, the credentials given to the
 * constructor and the same shared ExportDto, so state written to that object by one step (site
 * creation time, list view settings, the timer flag) is seen by later steps. CallCSOMMethod is the
 * XML-driven entry point: it dispatches on a service key and an operation name and reads its
 * parameters from an XElement through GetAttributeValue. Most entry points catch and log
 * exceptions and return an empty string or a partial list instead of throwing. The direct wrapper
 * methods do not catch and let manager exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Serilog;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using Newtonsoft.Json;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.SharePoint.Client.DocumentSet;

namespace TestSyncLibrary.Library.SharePoint
{
    public class ExportManager
    {
        /// <summary>
        /// Base URL fixed at construction; used by CreateListFromCombineView and the
        /// configurelistcolumns and managefolder branches instead of the per-call baseUrl.
        /// </summary>
        private string SiteUrl = string.Empty;

        /// <summary>
        /// Shared settings and state object, passed by reference to every manager created here;
        /// managers and this class both read and write its members.
        /// </summary>
        public ExportDto ExportDto;

        /// <summary>
        /// Credentials used for almost every connection; CallTimerJob and SyncColumnsforSPFA can
        /// build their own from ExportDto instead.
        /// </summary>
        private SharePointCredentials SpCredentials;

        /// <summary>
        /// Only stores the three values; no connection is opened until a method creates a manager.
        /// </summary>
        public ExportManager(string siteUrl, SharePointCredentials spCredentials, ExportDto exportDto)
        {
            SiteUrl = siteUrl;
            SpCredentials = spCredentials;
            ExportDto = exportDto;
        }

        /// <summary>
        /// contentHubUrl is used both to open the manager's connection and as an argument to the
        /// call, so the document content types are applied in the hub site.
        /// </summary>
        public void CallContentTypeManager(string contentTypeId, string contentHubUrl, List<string> childContentTypes, bool publishToSiteCollection, List<string> childContentTypesToDelete)
        {
            ContentTypeManager contentTypeManager = new ContentTypeManager(contentHubUrl, SpCredentials, ExportDto);
            contentTypeManager.Applydocumentcontenttypefordocumentset(contentTypeId, contentHubUrl, childContentTypes, ExportDto, publishToSiteCollection, childContentTypesToDelete);
        }

        /// <summary>
        /// Publishing from the hub passes ExportDto.SharePointPublicUrl as the third argument, so
        /// that value must be set before this call.
        /// </summary>
        public void CallCTManagerForPublish(string contentTypeId, string contentHubUrl)
        {
            ContentTypeManager contentTypeManager = new ContentTypeManager(contentHubUrl, SpCredentials, ExportDto);
            contentTypeManager.PublishContentTypes(contentTypeId, contentHubUrl, ExportDto.SharePointPublicUrl);
        }

        /// <summary>
        /// The manager connects to the admin URL, and webUrl names the site to register as a hub.
        /// </summary>
        public void CreateHubSite(string adminUrl, string webUrl)
        {
            SiteCollectionManager siteManager = new SiteCollectionManager(adminUrl, SpCredentials, ExportDto);
            siteManager.CreateHubSite(adminUrl, webUrl);
        }

        public void SetLogoForSite(string webUrl, string fileName)
        {
            SiteCollectionManager siteManager = new SiteCollectionManager(webUrl, SpCredentials, ExportDto);
            siteManager.SetLogoForSite(webUrl, fileName);
        }

        /// <summary>
        /// Connects to webUrl, which is expected to host the app catalog that the package is added
        /// to.
        /// </summary>
        public void AppIntoAppCatalog(string webUrl, string appName, string appId, string version, bool skipFeatureDeployment, string packageFileName)
        {
            AppManager manager = new AppManager(webUrl, SpCredentials, ExportDto);
            manager.Add(appName, appId, version, skipFeatureDeployment, packageFileName);
        }

        /// <summary>
        /// Connects through the admin URL but installs on webUrl; appId defaults to empty when the
        /// caller only knows the app name.
        /// </summary>
        public void InstallAppIntoSite(string adminUrl, string webUrl, string appName, string appId = "")
        {
            AppManager manager = new AppManager(adminUrl, SpCredentials, ExportDto);
            manager.InstallAppOnSite(webUrl, appName, appId);
        }

        /// <summary>
        /// Both images are uploaded to the site before the page itself is built, so the page
        /// creation step runs after they exist.
        /// </summary>
        public void CreatePageObjectPortal(string webUrl, string culture)
        {
            PageManager pageManager = new PageManager(webUrl, SpCredentials, ExportDto);
            pageManager.UploadFile("Objectenzoeken", "ObjectMap.jpg");
            pageManager.UploadFile("Objectenzaken", "ObjectMap1.png");
            pageManager.CreatePageObjectPortal(culture);
        }

        /// <summary>
        /// A culture equal to "EN" in any letter case selects the English names, and any other
        /// culture, including null, selects the Dutch ones. For example "en" gives "My cases",
        /// while "NL" gives "Mijn zaken". The "Team cases" entry reuses the same image file as "My
        /// cases".
        /// </summary>
        public void CreateEmployeePortalPage(string webUrl, string culture)
        {
            PageManager pageManager = new PageManager(webUrl, SpCredentials, ExportDto);
            pageManager.UploadFile(string.Compare(culture, "EN", true) == 0 ? "My cases" : "Mijn zaken", "MyZakenPage.png");
            pageManager.UploadFile(string.Compare(culture, "EN", true) == 0 ? "My profile" : "Mijn profiel", "EmployeeBanner.png");
            pageManager.UploadFile(string.Compare(culture, "EN", true) == 0 ? "Team cases" : "Team zaken", "MyZakenPage.png");
            pageManager.UploadFile(string.Compare(culture, "EN", true) == 0 ? "My apps" : "Mijn apps", "MyAppsPage.png");
            pageManager.CreateEmployeePortalPage(culture);
        }

        /// <summary>
        /// A page is built only when no existing page has a DisplayName equal to pageConfig.Name,
        /// when overwrite is true, or when the name is "Home", which is rebuilt on every call.
        /// Example: an existing page "News" with overwrite false is left alone.
        /// </summary>
        public void CreatePage(string webUrl, PageConfig pageConfig, bool overwrite = false)
        {
            PageManager pageManager = new PageManager(webUrl, SpCredentials, ExportDto);
            if (pageManager.GetPages().FirstOrDefault(o => o.DisplayName == pageConfig.Name) == null || overwrite || pageConfig.Name == "Home")
                pageManager.CreatePage(pageConfig);
        }

        /// <summary>
        /// Returns the page name on success, or an empty string when the JSON file is missing or
        /// any step throws; the exception is logged rather than rethrown.
        /// </summary>
        public string CreatePage(string webUrl, string name, string language)
        {
            // name is the name of the page that is exluding file path and extension
            try
            {
                Logger.Info("CreatePage WebUrl:" + webUrl + " | Name: " + name + " | Language: " + language);
                // The config file sits under JSLinkFiles\PageConfig beside the application base
                // directory, with backslash separators and a ".json" suffix added to name.
                string path = AppDomain.CurrentDomain.BaseDirectory + "JSLinkFiles\\PageConfig\\" + name + ".json";
                if (File.Exists(path))
                {
                    PageConfig pageConfig = JsonConvert.DeserializeObject<PageConfig>(File.ReadAllText(path));
                    // The language is applied to the deserialized config before the page is built,
                    // so the created page uses the localized values.
                    pageConfig.ApplyLanguage(language);
                    // Goes through the PageConfig overload with overwrite false, so an existing
                    // page of the same name is kept unless it is "Home".
                    CreatePage(webUrl, pageConfig);
                    return pageConfig.Name;
                }
            }
            catch (Exception ex)
            {
                Logger.Info("webUrl: " + webUrl + " name: " + name + " language: " + language);
                Logger.Error(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds one page per file in the named folder and returns the names of the pages
        /// processed. A missing folder yields an empty list.
        /// </summary>
        public List<string> CreatePages(string webUrl, string folder, string language)
        {
            List<string> list = new List<string>();
            // folder is the name of the folder that contains the page configs
            try
            {
                Logger.Info("CreatePage WebUrl:" + webUrl + " | folder: " + folder + " | Language: " + language);
                string path = AppDomain.CurrentDomain.BaseDirectory + "JSLinkFiles\\PageConfig\\" + folder;
                if (Directory.Exists(path))
                {
                    // Every file in the folder is deserialized as JSON, whatever its extension,
                    // and the processing order is whatever Directory.GetFiles returns.
                    var files = Directory.GetFiles(path);
                    foreach (var file in files)
                    {
                        // If one file fails to parse or build, the exception ends the loop; names
                        // already added stay in the returned list and the remaining files are
                        // skipped.
                        PageConfig pageConfig = JsonConvert.DeserializeObject<PageConfig>(File.ReadAllText(file));
                        pageConfig.ApplyLanguage(language);
                        CreatePage(webUrl, pageConfig);
                        list.Add(pageConfig.Name);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Info("webUrl: " + webUrl + " folder: " + folder + " language: " + language);
                Logger.Error(ex);
            }
            return list;
        }

        /// <summary>
        /// Same flow as the folder overload but with configs supplied in memory; a failure part way
        /// returns the names gathered so far.
        /// </summary>
        public List<string> CreatePages(string webUrl, List<PageConfig> pages, string language)
        {
            List<string> list = new List<string>();
            try
            {
                {
                    foreach (var page in pages)
                    {
                        page.ApplyLanguage(language);
                        CreatePage(webUrl, page);
                        list.Add(page.Name);
                    }
                }

            }
            catch (Exception ex)
            {
                // pages.Count is logged here, so this line assumes pages itself is not null.
                Logger.Info("webUrl: " + webUrl + " pagecount: " + pages.Count.ToString() + " language: " + language);
                Logger.Error(ex);
            }
            return list;
        }
        /// <summary>
        /// Delegates entirely to PageManager; unlike the other portal pages, no images are uploaded
        /// first.
        /// </summary>
        public void CreatePageKlantPortal(string webUrl, string culture)
        {
            PageManager pageManager = new PageManager(webUrl, SpCredentials, ExportDto);
            pageManager.CreatePageKlantPortal(culture);
        }

        /// <summary>
        /// List columns are created first, then the banner is uploaded, then the page is built, all
        /// against the same webUrl.
        /// </summary>
        public void CreateStatusPage(string webUrl, string listName, string culture)
        {
            ListManager listManager = new ListManager(webUrl, SpCredentials, ExportDto);
            listManager.CreateListColumns(listName);
            PageManager pageManager = new PageManager(webUrl, SpCredentials, ExportDto);
            pageManager.UploadFile("StatusPage", "StatusBanner.jpg");
            pageManager.CreateStatusPage(culture);
        }

        public void AddSitesWebPart(string webUrl)
        {
            PageManager pageManager = new PageManager(webUrl, SpCredentials, ExportDto);
            pageManager.AddSitesWebPart();
        }

        /// <summary>
        /// The banner image is uploaded under "News" before the news web part is added.
        /// </summary>
        public void AddNewsWebPart(string webUrl, string culture)
        {
            PageManager pageManager = new PageManager(webUrl, SpCredentials, ExportDto);
            pageManager.UploadFile("News", "klantportaalbanner.png");
            pageManager.AddNewsWebPart(culture);
        }

        public void AddDiagramWebPart(string webUrl, bool isBPMN, string culture)
        {
            PageManager pageManager = new PageManager(webUrl, SpCredentials, ExportDto);
            // Nested conditional: isBPMN chooses process model versus organization chart, then the
            // culture chooses English or Dutch. Example: isBPMN false with culture "en" gives
            // "Organization chart"; isBPMN true with "NL" gives "Procesmodel".
            string pageName = isBPMN ? string.Compare(culture, "EN", true) == 0 ? "Process model" : "Procesmodel" : string.Compare(culture, "EN", true) == 0 ? "Organization chart" : "Organogram";
            // The file name depends only on isBPMN, not on the culture.
            string fileName = isBPMN ? "Procesmodel.jpg" : "Organogram.png";
            pageManager.UploadFile(pageName, fileName);
            pageManager.AddDiagramWebPart(isBPMN, culture);
        }

        public void CreateListItems(string webUrl, string listName, Dictionary<string, string> dicListItems)
        {
            ListManager listManager = new ListManager(webUrl, SpCredentials, ExportDto);
            listManager.CreateListItems(listName, dicListItems);
        }

        public void DeleteAllListItems(string webUrl, string listName)
        {
            ListManager listManager = new ListManager(webUrl, SpCredentials, ExportDto);
            listManager.DeleteAllItems(listName);
        }

        /// <summary>
        /// With fullSync the list is emptied first and the DeleteAllItems result is not checked.
        /// With syncChild true, which is the default, child items are synced after the parent
        /// items.
        /// </summary>
        public void SyncListItems(string webUrl, string listName, string mapFields, List<Dictionary<string, string>> dicListItems, bool fullSync = false, bool syncChild = true)
        {
            ListManager listManager = new ListManager(webUrl, SpCredentials, ExportDto);
            if (fullSync)
            {
                // deleted all records and then compute to sync all the records from source to destination.
                listManager.DeleteAllItems(listName);
            }
            listManager.SyncListItems(listName, mapFields, dicListItems);
            if (syncChild)
            {
                // Runs with the same mapFields and item list as the parent sync, after it.
                listManager.SyncChildListItems(listName, mapFields, dicListItems);
            }
        }

        /// <summary>
        /// Replaces the list contents with the view data, but only when DeleteAllItems reports
        /// success; otherwise nothing is pushed and a message is written to the console.
        /// </summary>
        public void SyncView(string webUrl, string listName, string viewDetails)
        {
            ListManager listManager = new ListManager(webUrl, SpCredentials, ExportDto);
            if (listManager.DeleteAllItems(listName))
            {
                listManager.AddAllRecords(listName, viewDetails);
            }
            else
            {
                Console.WriteLine("Removal of items failed .... No new data pushed to the list");
            }
       }
        /// <summary>
        /// Handles one change for a single start point item. Action names are matched
        /// case-sensitively and exactly. Create actions push new records, update or validate
        /// actions update records selected by filter, and delete or "Invalid" actions remove them.
        /// Any other action does nothing.
        /// </summary>
        public void SyncViewForStartPoint(string webUrl, string listName, string viewDetails, string filter, string startPointItemName, string action)
        {
            try
            {
                Common.Logger.Info("Syncing view for startpoint item - [" + startPointItemName + "]" + "[" + action + "]");
                ListManager listManager = new ListManager(webUrl, SpCredentials, ExportDto);                
                if (action.Equals("ItemRelationCreate") || action.Equals("ItemCreate"))
                {
                    listManager.PushNewRecords(listName, viewDetails);
                }
                else if (action.Equals("ItemUpdate") || action.Equals("ItemValidate"))
                {
                    listManager.UpdateRecords(listName, viewDetails, filter);
                }
                else if (action.Equals("ItemRelationDelete") || action.Equals("ItemDelete") || action.Equals("Invalid"))
                {
                    // Deletion is skipped when filter is null or empty, so a delete action never
                    // runs without a filter.
                    if (!string.IsNullOrEmpty(filter))
                    {
                        listManager.DeleteRecords(listName, filter);
                    }

                }
            }
            catch (Exception ex)
            {
                // The exception is logged twice: first its message through Common.Logger, then the
                // full exception.
                Common.Logger.Error(ex.Message);
                Logger.Error(ex);
            }

        }

        public void AddLookupField(string webUrl, string listName, string refListName, string refFieldName)
        {
            ListManager listManager = new ListManager(webUrl, SpCredentials, ExportDto);
            listManager.AddLookupField(listName, refListName, refFieldName);
        }
      
        /// <summary>
        /// Runs the on-demand timer job for each subscriber site URL, then applies any queued
        /// content-type-to-library mappings. An exception stops all remaining steps and is logged.
        /// </summary>
        public void CallTimerJob()
        {
            try
            {
                // These credentials come from ExportDto, as an application login when
                // UseApplication is set or otherwise user, password and domain, and are used only
                // for the subscriber connections.
                SharePointCredentials spCredentials = ExportDto.UseApplication ? new SharePointCredentials(ExportDto.UseName, ExportDto.Password, SharePointCredentialsType.Application) : new SharePointCredentials(ExportDto.UseName, ExportDto.Password, ExportDto.Domain);

                foreach (var ctManagerSiteUrl in ExportDto.ContenttypeSubscribers)
                {
                    // The URL is trimmed for the connection, but the untrimmed value is what gets
                    // passed to RunTimerJobOnDemand.
                    ContentTypeManager ctManager = new ContentTypeManager(ctManagerSiteUrl.Trim(), spCredentials, ExportDto);
                    ctManager.RunTimerJobOnDemand(ExportDto, ctManagerSiteUrl);
                }

                // The flag is cleared only after every subscriber call has finished without
                // throwing.
                ExportDto.ExecuteTimerJob = false;

                if (ExportDto.ContentTypeToLibraryDtos.Count > 0)
                {
                    foreach (var ctl in ExportDto.ContentTypeToLibraryDtos)
                    {
                        // The library mappings connect with the instance credentials, not the ones
                        // built above, each to its own baseUrl.
                        ContentTypeManager ctManager = new ContentTypeManager(ctl.baseUrl, SpCredentials, ExportDto);
                        ctManager.ApplyContentTypeToLibrary(ctl.contentTypeId, ctl.listId, ExportDto);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Syncs columns for the content type into the site collection at
        /// ExportDto.ProjectenSiteCollectionUrl; errors are logged and not rethrown.
        /// </summary>
        public void SyncColumnsforSPFA(string CTName, string CTID, List<MIPropertyToSharePointColumnDto> columnToExport)
        {
            try
            {
                SharePointCredentials spCredentials;
                // Online environments reuse the constructor credentials. Others build credentials
                // from ExportDto in the same way CallTimerJob does.
                if (ExportDto.IsOnlineEnvironment)
                {
                    spCredentials = SpCredentials;
                }
                else
                {
                    spCredentials = ExportDto.UseApplication ? new SharePointCredentials(ExportDto.UseName, ExportDto.Password, SharePointCredentialsType.Application) : new SharePointCredentials(ExportDto.UseName, ExportDto.Password, ExportDto.Domain);
                }
                ColumnManager columnManagerSPFA = new ColumnManager(ExportDto.ProjectenSiteCollectionUrl.Trim(), spCredentials, ExportDto);
                columnManagerSPFA.SyncColumnsForSPFA(CTName, CTID, ExportDto, columnToExport);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
        
        /// <summary>
        /// The connection URL comes from the exportDto argument, while the manager and the update
        /// call get the instance's ExportDto.
        /// </summary>
        public void UpdateExtraColumnField(string internalName, string ContentTypeId, bool isHidden, bool isRequired, bool isInherited, ExportDto exportDto)
        {
         ContentTypeManager contentTypeManager = new ContentTypeManager(exportDto.ContentHubUrl, SpCredentials, ExportDto);
         contentTypeManager.UpdateExtraColumnField(internalName, ContentTypeId, isHidden,isRequired, isInherited, ExportDto);
    
        }
        public void ApplyColumnOnContentType(string internalName, string ContentTypeId, string siteCollectionUrl)
        {
            ColumnManager columnManager = new ColumnManager(siteCollectionUrl, SpCredentials, ExportDto);
            columnManager.ApplyColumnOnContentType(internalName, ContentTypeId);
        }
        /// <summary>
        /// Connects to the constructor's SiteUrl and passes empty Views and Indexes strings, so
        /// only the DTO and templateId shape the list.
        /// </summary>
        public ListViewExportDto CreateListFromCombineView(ListViewExportDto listViewExportDto, int templateId)
        {
            ListManager listManager = new ListManager(SiteUrl, SpCredentials, ExportDto);
            return listManager.CreateListWithView(listViewExportDto, templateId,string.Empty,string.Empty);
        }
        /// <summary>
        /// Blocks the calling thread for the whole span, then runs the action once; CallCSOMMethod
        /// runs it on its own thread so the request is not held up.
        /// </summary>
        public static void GiveAccessAfterTimespan(Action<string, string, ExportDto> action, TimeSpan span, string siteUrl, string title, ExportDto exportDto)
        {
            Thread.Sleep(span);
            action(siteUrl, title, exportDto);
        }
        /// <summary>
        /// Dispatches one XML-described request. serviceUniqueKey picks the manager, matched
        /// without regard to case, and serviceType picks the operation. The result is a site or
        /// list URL, a status or JSON string, or an error text with "&lt;errorcode&gt;" or
        /// "IControler Exception". Empty means no result or an exception, which is logged and not
        /// rethrown.
        /// </summary>
        public string CallCSOMMethod(string serviceUniqueKey, XElement xmlElementExport, string baseUrl, string serviceType)
        {
            // ServicePointManager is process-wide, so this protocol setting also applies to every
            // later connection made by the process, not only this call.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            bool RetResult = false;
            string retValue = string.Empty;
            try
            {
                TestSyncLibrary.Common.Logger.Info(string.Format("CallCSOMMethod: serviceUniqueKey:{0} serviceType:{1} xmlElementExport:{2}", serviceUniqueKey, serviceType, xmlElementExport));

                if (string.Compare(serviceUniqueKey.ToLower(), "managesitecollection", true) == 0)
                {
                    SiteCollectionManager siteManager = new SiteCollectionManager(baseUrl, SpCredentials, ExportDto);
                    AppManager manager = new AppManager(baseUrl, SpCredentials, ExportDto);

                    // Target for app installs further down; it starts as baseUrl and becomes the
                    // new site URL after an online create.
                    string webUrlPath = baseUrl;

                    // The switch compares serviceType by exact case, so "Create" matches no case
                    // here even though the app install condition below lowers the case.
                    switch (serviceType)
                    {
                        case "create":
                            // The template is read from "WebTemplate", and "templateName" is used
                            // only when that is empty.
                            string templateName = GetAttributeValue(xmlElementExport, "WebTemplate");
                            if (string.IsNullOrEmpty(templateName))
                            {
                                templateName = GetAttributeValue(xmlElementExport, "templateName");
                            }
                            string featuresToActivate = string.Empty;
                            if (xmlElementExport.HasElements && xmlElementExport.Element("featuresToActivate") != null)
                            {
                                // The whole featuresToActivate element, tags included, is passed
                                // on as XML text.
                                featuresToActivate = xmlElementExport.Element("featuresToActivate").ToString();
                            }
                            // When no adminURL is given, the request's baseUrl is used as the
                            // admin URL.
                            string AdminUrl = GetAttributeValue(xmlElementExport, "adminURL");
                            if (string.IsNullOrEmpty(AdminUrl))
                            {
                                AdminUrl = baseUrl;
                            }

                            string AddSitetoNavigation = string.Empty;
                            if (xmlElementExport.HasElements && xmlElementExport.Element("AddSitetoNavigation") != null)
                            {
                                AddSitetoNavigation = xmlElementExport.Element("AddSitetoNavigation").Value;
                            }

                            if (ExportDto.IsOnlineEnvironment)
                            {
                                // SiteExists gives back the URL of a matching site, or an empty
                                // string when none is found.
                                string existingSiteUrl = siteManager.SiteExists(GetAttributeValue(xmlElementExport, "Url"), AdminUrl, templateName);
                                if (string.IsNullOrEmpty(existingSiteUrl))
                                {
                                    retValue = siteManager.CreateSiteCollectionOnline(GetAttributeValue(xmlElementExport, "Url"), AdminUrl,
                                        GetAttributeValue(xmlElementExport, "OwnerLogin"), GetAttributeValue(xmlElementExport, "Title"),
                                        templateName, GetAttributeValue(xmlElementExport, "lcid"), featuresToActivate, ExportDto, GetAttributeValue(xmlElementExport, "HubSiteName"), GetAttributeValue(xmlElementExport, "fileName"), AddSitetoNavigation);
                                    // This timestamp is read by the list create branch, which
                                    // waits a minute when a list is created soon after a site.
                                    ExportDto.siteExportTime = DateTime.Now;
                                    //Giving delay of 2 minutes and then give access to administrator and hrmanager

                                    Action<string, string, ExportDto> ItemProcess = new Action<string, string, ExportDto>(siteManager.AddUsersIntoGroups);
                                    // Two minutes. The thread below captures retValue, the new
                                    // site URL, and the title, and then calls AddUsersIntoGroups
                                    // after that wait.
                                    var span = new TimeSpan(0, 0, 2, 0);

                                    Thread thread = new Thread(() => GiveAccessAfterTimespan(ItemProcess, span, retValue, GetAttributeValue(xmlElementExport, "Title"), ExportDto));
                                    // A new Thread is a foreground thread by default, so the
                                    // process stays alive until the delayed group assignment has
                                    // run.
                                    thread.Start();
                                }
                                else
                                {
                                    bool UseExistingSite = false;
                                    if (xmlElementExport.HasElements && xmlElementExport.Element("UseExistingSite") != null)
                                    {
                                        // Reuse requires a child element whose text equals "true"
                                        // in any letter case. An attribute of that name is not
                                        // read here.
                                        UseExistingSite = (xmlElementExport.Element("UseExistingSite").Value.ToLower().Equals("true"));
                                    }
                                    if (UseExistingSite)
                                    {
                                        retValue = existingSiteUrl;
                                        // A reused site gets the same features, hub association,
                                        // logo file and navigation option as a newly created one.
                                        siteManager.ActivateSiteFeatures(existingSiteUrl, featuresToActivate, AdminUrl, GetAttributeValue(xmlElementExport, "HubSiteName"), GetAttributeValue(xmlElementExport, "fileName"), AddSitetoNavigation);
                                    }
                                    else
                                    {
                                        // The error text becomes the return value and also
                                        // webUrlPath below.
                                        retValue = "IControler Exception : Site " + existingSiteUrl + " already exists";
                                    }
                                }

                                webUrlPath = retValue;
                                // Existence is checked again after creation or reuse. RetResult is
                                // true whenever a matching site is found, and it gates the app
                                // installation below.
                                if (!string.IsNullOrEmpty(siteManager.SiteExists(GetAttributeValue(xmlElementExport, "Url"), AdminUrl, templateName)))
                                {
                                    RetResult = true;
                                }

                            }
                            else
                            {
                                // The on-premises path passes the public URL and content database
                                // name and leaves RetResult false. Apps are installed only in
                                // online environments in any case.
                                retValue = siteManager.Create(GetAttributeValue(xmlElementExport, "Url"), AdminUrl, GetAttributeValue(xmlElementExport, "OwnerLogin"), GetAttributeValue(xmlElementExport, "Title"),
                                                      templateName, GetAttributeValue(xmlElementExport, "lcid"), featuresToActivate, ExportDto.SharePointPublicUrl, GetAttributeValue(xmlElementExport, "ContentDBName"));
                                webUrlPath = retValue;
                            }
                            break;
                        // Update acts only in online environments; otherwise retValue stays empty.
                        case "update":
                            if (ExportDto.IsOnlineEnvironment)
                            {
                                webUrlPath = baseUrl;
                                siteManager.Update(GetAttributeValue(xmlElementExport, "Title"));
                            }
                            break;
                        default:
                            break;
                    }

                    // Apps are installed only online, for an update or for a create whose site was
                    // confirmed, and only when a SiteApplications child exists.
                    if (ExportDto.IsOnlineEnvironment &&
                       ((serviceType.ToLower().Equals("create") && RetResult) || serviceType.ToLower().Equals("update")) && xmlElementExport.HasElements && xmlElementExport.Element("SiteApplications") != null)
                    {
                        ExportDto.LogFile.WriteLine("");
                        XElement xElementListApplicationss;
                        StringReader ReaderListApplications;
                        try
                        {
                            xElementListApplicationss = xmlElementExport.Element("SiteApplications");
                            // The SiteApplications element is deserialized as a list of
                            // Applications, with the element name as the root.
                            XmlSerializer SerializerListApplications = new XmlSerializer(typeof(List<Applications>), new XmlRootAttribute("SiteApplications"));
                            ReaderListApplications = new StringReader(xElementListApplicationss.ToString());
                            List<Applications> ListApplications = (List<Applications>)SerializerListApplications.Deserialize(ReaderListApplications);

                            // Each app is installed on its own; a failure is written to the log
                            // file and the loop goes on to the next app.
                            foreach (var listApp in ListApplications)
                            {
                                ExportDto.LogFile.WriteLine("Installing application ..." + listApp.AppTitle + " [Package Name : " + listApp.PackageName + "]");
                                try
                                {
                                    manager.InstallAppOnSite(webUrlPath, listApp.AppTitle);
                                    ExportDto.LogFile.WriteLine("Installed application  ..." + listApp.AppTitle);

                                }
                                catch (Exception ex)
                                {
                                    ExportDto.LogFile.WriteLine("Install application failed..." + listApp.AppTitle);
                                    ExportDto.LogFile.WriteLine(ex.Message);
                                }

                            }
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            xElementListApplicationss = xmlElementExport.Element("SiteApplications");
                            // The RER application is optional; it is read only when a
                            // RERApplication child sits under SiteApplications.
                            if (xElementListApplicationss.Element("RERApplication") != null)
                            {
                                XmlSerializer SerializerListRERApplications = new XmlSerializer(typeof(RERApplication), new XmlRootAttribute("RERApplication"));
                                ReaderListApplications = new StringReader(xElementListApplicationss.Element("RERApplication").ToString());
                                RERApplication objRERApp = (RERApplication)SerializerListRERApplications.Deserialize(ReaderListApplications);

                                try
                                {
                                    if (objRERApp != null)
                                    {
                                        ExportDto.LogFile.WriteLine("Installing RER application ..." + objRERApp.AppTitle + "  [Package Name : " + objRERApp.PackageName + "]");
                                        // Unlike the list apps, the RER install passes both the
                                        // package name and the title.
                                        manager.InstallRERAppOnSite(webUrlPath, objRERApp.PackageName, objRERApp.AppTitle);
                                        ExportDto.LogFile.WriteLine("Installed RER application   ..." + objRERApp.AppTitle);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ExportDto.LogFile.WriteLine("Install RER Application failed..." + objRERApp.AppTitle);
                                    ExportDto.LogFile.WriteLine(ex.Message);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                    }
                }
                else if (string.Compare(serviceUniqueKey.ToLower(), "managesite", true) == 0)
                {
                    // Subsites are handled by SiteManager, not SiteCollectionManager, connected to
                    // baseUrl.
                    SiteManager siteManager = new SiteManager(baseUrl, SpCredentials, ExportDto);
                    switch (serviceType)
                    {
                        case "create":
                            List<Guid> featureToActivate = new List<Guid>();
                            if (xmlElementExport.Element("featuresToActivate") != null)
                            {
                                // Each Features child may hold several comma-separated IDs. For
                                // example "a,,b" yields two entries, because empty pieces are
                                // skipped. A non-GUID piece throws and ends the whole request with
                                // an empty result.
                                foreach (var features in xmlElementExport.Element("featuresToActivate").Elements("Features"))
                                {
                                    foreach (var feature in GetAttributeValue(features, "featureId").Split(','))
                                    {
                                        if (!string.IsNullOrEmpty(feature))
                                        {
                                            featureToActivate.Add(new Guid(feature));
                                        }
                                    }

                                }
                            }

                            string siteTitle = GetAttributeValue(xmlElementExport, "Title");
                            string changeLeftNavigationText = GetAttributeValue(xmlElementExport, "ChangeLeftNavigation").ToLower();
                            // Left navigation changes default to on: an empty attribute or "yes"
                            // gives true, and any other value gives false.
                            ExportDto.ChangeLeftNavigation = string.IsNullOrEmpty(changeLeftNavigationText) || string.Compare(changeLeftNavigationText, "yes", true) == 0;
                            // Convert.ToInt16 throws on an empty lcid, so a request without lcid
                            // ends in the outer catch and returns an empty string.
                            retValue = siteManager.Create(siteTitle,
                                GetAttributeValue(xmlElementExport, "templateName"),
                                Convert.ToInt16(GetAttributeValue(xmlElementExport, "lcid")),
                                GetAttributeValue(xmlElementExport, "baseURL"),
                                GetAttributeValue(xmlElementExport, "urlName"),
                                GetAttributeValue(xmlElementExport, "Description"),
                               GetAttributeValue(xmlElementExport, "optionToNavigation"),
                                featureToActivate, ExportDto);
                            break;
                        case "update":
                            retValue = siteManager.Update(GetAttributeValue(xmlElementExport, "Title"), ExportDto);
                            // The URL is rebuilt only for a non-empty result that is not an error
                            // message.
                            if (!string.IsNullOrEmpty(retValue) && !retValue.Contains("IControler Exception"))
                            {
                                // Rebuilds the URL as the parent of baseUrl plus the last segment
                                // of the returned URL. Example: returned "/sites/a/new/" becomes
                                // segment "new". baseUrl "/sites/a/old/" loses its trailing slash
                                // and gives parent "/sites/a/", so the result is "/sites/a/new".
                                retValue = retValue.TrimEnd('/');
                                string strUrlFileName = retValue.Substring(retValue.LastIndexOf('/') + 1);
                                string strBaseUrl = string.Empty;
                                if (baseUrl.EndsWith("/"))
                                {
                                    // Only the final slash is removed here, so LastIndexOf on the
                                    // next line finds the slash before the last segment.
                                    baseUrl = baseUrl.Remove(baseUrl.LastIndexOf('/'), 1);
                                    strBaseUrl = baseUrl.Substring(0, baseUrl.LastIndexOf('/') + 1);
                                }
                                else
                                {
                                    strBaseUrl = baseUrl.Substring(0, baseUrl.LastIndexOf('/') + 1);
                                }

                                if (!string.IsNullOrEmpty(retValue))
                                    retValue = strBaseUrl + strUrlFileName;
                            }
                            break;
                        case "delete":
                            // An empty first argument is passed, so the target comes from the
                            // manager's baseUrl connection and ExportDto.
                            retValue = siteManager.Delete(string.Empty, ExportDto);
                            break;
                        default:
                            break;
                    }
                }
                else if (string.Compare(serviceUniqueKey.ToLower(), "managelist", true) == 0 || string.Compare(serviceUniqueKey.ToLower(), "managedocumentlibrary", true) == 0)
                {
                    ListManager listManager = new ListManager(baseUrl, SpCredentials, ExportDto);
                    string StrIsVersionEnabled = "";
                    bool documentType = false;
                    bool isVersionEnabled = false;
                    switch (serviceType)
                    {
                        case "create":
                            // A "managelist" key creates a plain list, and "managedocumentlibrary"
                            // sets documentType to true.
                            documentType = string.Compare(serviceUniqueKey.ToLower(), "managelist", true) == 0 ? false : true;
                            // Versioning defaults to on when the attribute is absent. Otherwise
                            // only "true", in any letter case, turns it on.
                            StrIsVersionEnabled = GetAttributeValue(xmlElementExport, "IsVersionEnabled").ToLower();
                            if (!string.IsNullOrEmpty(StrIsVersionEnabled))
                                isVersionEnabled = string.Compare(StrIsVersionEnabled, "true", true) == 0;
                            else
                                isVersionEnabled = true;

                            // Example: a site created 20 seconds ago gives a duration of 20, which
                            // is under 60, so the thread sleeps the full 60 seconds, not the
                            // remaining 40.
                            TimeSpan duration = DateTime.Now - ExportDto.siteExportTime;
                            if (duration.TotalSeconds < 60)
                            {
                                // to avoid deduplication of colname
                                Thread.Sleep(60000);
                            }
                            string showOnQuickLaunchText = GetAttributeValue(xmlElementExport, "showOnQuickLaunch").ToLower();
                            // Quick launch defaults to shown: empty or "yes" gives true.
                            bool showOnQuickLaunch = string.IsNullOrEmpty(showOnQuickLaunchText) || string.Compare(showOnQuickLaunchText, "yes", true) == 0;
                            string Views = GetAttributeValue(xmlElementExport, "Views");
                            string Indexes = GetAttributeValue(xmlElementExport, "Indexes");
                            // templateID goes through Convert.ToInt16, so a missing value throws
                            // and the request returns an empty string.
                            retValue = listManager.Create(GetAttributeValue(xmlElementExport, "listName"),
                                GetAttributeValue(xmlElementExport, "Description"),
                                Convert.ToInt16(GetAttributeValue(xmlElementExport, "templateID")),
                               isVersionEnabled, ExportDto, documentType, showOnQuickLaunch, Views, Indexes);
                            break;
                        case "update":
                            documentType = string.Compare(serviceUniqueKey.ToLower(), "managelist", true) == 0 ? false : true;
                            StrIsVersionEnabled = GetAttributeValue(xmlElementExport, "IsVersionEnabled").ToLower();
                            if (!string.IsNullOrEmpty(StrIsVersionEnabled))
                                isVersionEnabled = string.Compare(StrIsVersionEnabled, "true", true) == 0;
                            else
                                isVersionEnabled = true;

                            // Update requires a listProperties/List child. Without it the call
                            // throws and ends in the outer catch.
                            XElement updateXelemnt = xmlElementExport.Element("listProperties").Element("List");
                            string updateViews = GetAttributeValue(xmlElementExport, "Views");
                            string updateIndexes = GetAttributeValue(xmlElementExport, "Indexes");
                            // Here "listName" must hold the list's GUID, not its title; new Guid
                            // throws on any other format.
                            listManager.Update(new Guid(GetAttributeValue(xmlElementExport, "listName")), GetAttributeValue(updateXelemnt, "Title"),
                               isVersionEnabled, documentType, updateViews, updateIndexes);
                            break;
                        case "delete":
                            // Delete reports whatever ListManager.Delete returns; update leaves
                            // retValue empty.
                            retValue = listManager.Delete(GetAttributeValue(xmlElementExport, "listName"));
                            break;
                        default:
                            break;
                    }
                }
                else if (string.Compare(serviceUniqueKey.ToLower(), "managecontenttype", true) == 0)
                {
                    ContentTypeManager contentTypeManager = new ContentTypeManager(baseUrl, SpCredentials, ExportDto);
                    string strPublishToHub = GetAttributeValue(xmlElementExport, "PublishToHub").ToLower();
                    // Publishing to the hub is the default: an empty attribute or "yes" gives
                    // true. Hub publishing takes precedence over site collection, which takes
                    // precedence over a plain site.
                    bool isPublishToHub = string.IsNullOrEmpty(strPublishToHub) || string.Compare(strPublishToHub, "yes", true) == 0;
                    string strPublishToSiteCollection = GetAttributeValue(xmlElementExport, "PublishToSiteCollection").ToLower();
                    bool isPublishToSiteCollection = string.IsNullOrEmpty(strPublishToHub) || string.Compare(strPublishToSiteCollection, "yes", true) == 0;
                    // Online environments read the parent from "onlineParentType", and others from
                    // "parentType".
                    string parentContentType = ExportDto.IsOnlineEnvironment ? GetAttributeValue(xmlElementExport, "onlineParentType") : GetAttributeValue(xmlElementExport, "parentType");
                    string contentTypeDisplayName = GetAttributeValue(xmlElementExport, "DisplayName");
                    switch (serviceType)
                    {
                        case "create":
                            // When ExportDto.IsDocumentCT is set, a parent whose ID starts with
                            // this prefix is rejected with an error code before anything is
                            // created.
                            if (!string.IsNullOrEmpty(parentContentType) && ExportDto.IsDocumentCT && parentContentType.StartsWith("0x0120D520"))
                            {
                                retValue = "<errorcode>parentType is not correct for document contente type</errorcode>";
                                break;
                            }
                            if (string.IsNullOrEmpty(contentTypeDisplayName))
                            {
                                retValue = "<errorcode>Item(ContentType) Name is not validated</errorcode>";
                            }
                            else if (!string.IsNullOrEmpty(parentContentType))
                            {
                                // Group and Name come from the nested
                                // contentTypeProperties/ContentType element, while the display
                                // name comes from the request element itself.
                                XElement xElementNewCT = xmlElementExport.Element("contentTypeProperties").Element("ContentType");
                                if (isPublishToHub)
                                {
                                    retValue = contentTypeManager.CreateContentTypeInHub(GetAttributeValue(xmlElementExport, "DisplayName"), parentContentType,
                                        GetAttributeValue(xElementNewCT, "Group"), GetAttributeValue(xElementNewCT, "Name"), GetAttributeValue(xmlElementExport, "SourceSiteURL"), ExportDto);
                                }
                                else if (isPublishToSiteCollection)
                                {
                                    retValue = contentTypeManager.CreateContentTypeInSiteCollection(GetAttributeValue(xmlElementExport, "DisplayName"), parentContentType,
                                        GetAttributeValue(xElementNewCT, "Group"), GetAttributeValue(xElementNewCT, "Name"), baseUrl, ExportDto);
                                }
                                else
                                {
                                    retValue = contentTypeManager.CreateContentTypeInSite(GetAttributeValue(xmlElementExport, "DisplayName"), parentContentType,
                                        GetAttributeValue(xElementNewCT, "Group"), GetAttributeValue(xElementNewCT, "Name"), ExportDto);
                                }
                            }
                            else
                            {
                                retValue = "<errorcode>parentType is not configured</errorcode>";
                            }
                            break;

                        case "update":
                            string strID = GetAttributeValue(xmlElementExport, "contentTypeId");
                            XElement xElementCT = xmlElementExport.Element("contentTypeProperties").Element("ContentType");
                            string Group = GetAttributeValue(xElementCT, "Group");
                            string Name = GetAttributeValue(xElementCT, "Name");

                            retValue = contentTypeManager.Update(strID, Group, Name, ExportDto);
                            break;
                        case "delete":
                            // Deletion is reported as the bool text "True" or "False". The cases
                            // library name from ExportDto is passed along with the ID.
                            bool isDeleted = contentTypeManager.DeleteContentTypeFromSite(GetAttributeValue(xmlElementExport, "contentTypeId"), ExportDto.CasesLibName);
                            retValue = isDeleted.ToString();
                            break;
                        case "sync":
                            // Sync needs a PublishedContentTypeID child element; reading Value
                            // from a missing element throws into the outer catch.
                            string publishedContentTypeID = xmlElementExport.Element("PublishedContentTypeID").Value;
                            retValue = contentTypeManager.SyncPublishedContentTypeToSite(publishedContentTypeID, baseUrl, ExportDto.ContentHubUrl);
                            break;
                        default:
                            break;
                    }
                    
                }
                else if (string.Compare(serviceUniqueKey.ToLower(), "managecontenttypeforlist", true) == 0 || string.Compare(serviceUniqueKey.ToLower(), "managecontenttypeforlibrary", true) == 0)
                {
                    ContentTypeManager ctManager = new ContentTypeManager(baseUrl, SpCredentials, ExportDto);
                    switch (serviceType)
                    {
                        case "create":
                            // The listName value must be a GUID here as well.
                            retValue = ctManager.ApplyContentTypeToLibrary(GetAttributeValue(xmlElementExport, "contentTypeId"), new Guid(GetAttributeValue(xmlElementExport, "listName")), ExportDto);
                            break;
                        default:
                            break;
                    }
                }
                else if (string.Compare(serviceUniqueKey.ToLower(), "managecontenttypecolumn", true) == 0)
                {
                    ColumnManager colManager = new ColumnManager(baseUrl, SpCredentials, ExportDto);
                    switch (serviceType)
                    {
                        case "create":
                            {
                                // The hidden and required flags go through Convert.ToBoolean,
                                // which throws on an empty value, so both must be present as
                                // "true" or "false".
                                retValue = colManager.Create(GetAttributeValue(xmlElementExport, "Name"), GetAttributeValue(xmlElementExport, "groupName"),
                                GetAttributeValue(xmlElementExport, "Type"), GetAttributeValue(xmlElementExport, "ContentTypeId"), ExportDto,
                                GetAttributeValue(xmlElementExport, "defaultValue"), GetAttributeValue(xmlElementExport, "choiceXml"), GetAttributeValue(xmlElementExport, "propertyValueType"),
                                       Convert.ToBoolean(GetAttributeValue(xmlElementExport, "IsHiddenColumn")), Convert.ToBoolean(GetAttributeValue(xmlElementExport, "IsRequiredColumn")), GetAttributeValue(xmlElementExport, "Description"), GetAttributeValue(xmlElementExport, "internalName"));
                            }
                            //Added code to apply inherited column
                            if (!string.IsNullOrEmpty(retValue) && !retValue.ToLower().Contains("<errorcode>") && Convert.ToBoolean(GetAttributeValue(xmlElementExport, "IsInheritedColumn")))
                            {
                                ContentTypeManager contentTypeManager = new ContentTypeManager(baseUrl, SpCredentials, ExportDto);
                                // after create new column in case contentype is parent we will inherit this to children CT.
                                contentTypeManager.InheritColumnForDocument(GetAttributeValue(xmlElementExport, "ContentTypeId"), ExportDto.ContentHubUrl, new List<string> { retValue }, ExportDto);
                            }
                            break;
                        case "update":
                            retValue = colManager.Update(GetAttributeValue(xmlElementExport, "internalName"), GetAttributeValue(xmlElementExport, "DisplayName"),
                             GetAttributeValue(xmlElementExport, "groupName"), Convert.ToBoolean(GetAttributeValue(xmlElementExport, "IsHiddenColumn")), GetAttributeValue(xmlElementExport, "ContentTypeId"), Convert.ToBoolean(GetAttributeValue(xmlElementExport, "IsRequiredColumn")));
                            // Same inheritance step as create, using the value returned by Update.
                            if (!string.IsNullOrEmpty(retValue) && !retValue.ToLower().Contains("<errorcode>") && Convert.ToBoolean(GetAttributeValue(xmlElementExport, "IsInheritedColumn")))
                            {
                                ContentTypeManager contentTypeManager = new ContentTypeManager(baseUrl, SpCredentials, ExportDto);
                                contentTypeManager.InheritColumnForDocument(GetAttributeValue(xmlElementExport, "ContentTypeId"), ExportDto.ContentHubUrl, new List<string> { retValue }, ExportDto);
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (string.Compare(serviceUniqueKey.ToLower(), "managepage", true) == 0)
                {
                    PageManager pageManager = new PageManager(baseUrl, SpCredentials, ExportDto);
                    switch (serviceType)
                    {
                        case "create":
                            retValue = pageManager.Create(GetAttributeValue(xmlElementExport, "pageName"), GetAttributeValue(xmlElementExport, "pageLayoutInfo"));
                            break;
                        default:
                            break;
                    }
                }
                else if (string.Compare(serviceUniqueKey.ToLower(), "configurelistcolumns", true) == 0)
                {
                    switch (serviceType)
                    {
                        case "sync":
                            // This branch connects to the constructor's SiteUrl, not baseUrl, and
                            // fills the shared ListExportDto, creating it when it is null.
                            ListManager listManager = new ListManager(SiteUrl, SpCredentials, ExportDto);
                            if (ExportDto.ListExportDto == null)
                            {
                                ExportDto.ListExportDto = new ListViewExportDto();
                            }
                            ExportDto.ListExportDto.MetaItemName = GetAttributeValue(xmlElementExport, "listName");
                            ExportDto.ListExportDto.ListViewName = GetAttributeValue(xmlElementExport, "ListViewName");
                            string Views = GetAttributeValue(xmlElementExport, "Views");
                            string Indexes = GetAttributeValue(xmlElementExport, "Indexes");
                            ListViewExportDto retListViewExportDto = listManager.CreateListWithView(ExportDto.ListExportDto, 0, Views, Indexes);
                            // The resulting list and view DTO goes back to the caller as JSON
                            // text.
                            retValue = JsonConvert.SerializeObject(retListViewExportDto);
                            break;
                        default:
                            break;
                    }
                }
                else if (string.Compare(serviceUniqueKey.ToLower(), "managefolder", true) == 0)
                {
                    // Folders are also handled through the constructor's SiteUrl. listName must be
                    // a list GUID, and only create and update are handled.
                    ListManager listManager = new ListManager(SiteUrl, SpCredentials, ExportDto);
                    string listId = GetAttributeValue(xmlElementExport, "listName");
                    string parentFolderPath = GetAttributeValue(xmlElementExport, "folderPath");
                    string currentfolderName = GetAttributeValue(xmlElementExport, "folderName");
                    string oldfolderName = GetAttributeValue(xmlElementExport, "oldfolderName");
                    switch (serviceType)
                    {
                        case "create":
                            retValue = listManager.CreateFolder(new Guid(listId), string.Empty, parentFolderPath, currentfolderName);
                            break;
                        case "update":
                            // The update passes both the new and old folder names so ListManager
                            // can locate the existing folder.
                            retValue = listManager.UpdateFolder(new Guid(listId), string.Empty, parentFolderPath, currentfolderName, oldfolderName);
                            break;
                        default:
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
            }

            return retValue;
        }

        /// <summary>
        /// A child element with the given name takes precedence over an attribute of the same name.
        /// When neither exists, or the element is null or the name is empty, the result is an empty
        /// string, never null, which is why callers can call ToLower on it directly.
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

        /// <summary>
        /// Opens a manager at siteUrl and returns the content types that GetContentTypes reports;
        /// exceptions are not caught here.
        /// </summary>
        public List<GCContentType> GetSiteContentTypes(string siteUrl)
        {
            ContentTypeManager contentTypeManager = new ContentTypeManager(siteUrl, SpCredentials, ExportDto);
            return contentTypeManager.GetContentTypes();
        }
    }
}
