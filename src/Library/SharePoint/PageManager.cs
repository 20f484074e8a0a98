/*
 * Creates and fills modern SharePoint pages through the client context inherited from
 * EntityManager. CreatePage does most of the work: it replaces settings tokens, creates the page
 * or clears the Home page, uploads images, adds sections, columns and web parts, publishes, and
 * adds a Quick Launch link through AddNode when ShowAfter is set. The portal helpers build small
 * PageConfig objects with "English|Dutch" texts. They pass them to CreatePortalPage, which applies
 * the culture before calling CreatePage. Create and AddWebPart work on single pages directly.
 * CreatePage, Create, AddWebPart, AddNode and UploadFile log their failures and do not throw them;
 * GetPages lets them through.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;
using PnP.Core.Model.Security;
using PnP.Core.Model.SharePoint;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using Web = Microsoft.SharePoint.Client.Web;
using WebPart = Microsoft.SharePoint.Client.WebParts.WebPart;

namespace TestSyncLibrary.Library.SharePoint;

public class PageManager : EntityManager
{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="siteUrl"></param>
    /// <param name="credentials"></param>
    /// <param name="exportDto"></param>
    public PageManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto) : base(siteUrl, credentials, exportDto)
    {
    }

    /// <summary>
    /// Maps a config template name to a CanvasSectionTemplate. Any name not listed, null included,
    /// falls back to OneColumn.
    /// </summary>
    private CanvasSectionTemplate GetSectionName(string sectionName)
    {
        CanvasSectionTemplate sectionColumns = CanvasSectionTemplate.OneColumn;
        switch (sectionName)
        {
            case "OneColumn":
                sectionColumns = CanvasSectionTemplate.OneColumn;
                break;

            case "OneColumnFullWidth":
                sectionColumns = CanvasSectionTemplate.OneColumnFullWidth;
                break;

            case "TwoColumn":
                sectionColumns = CanvasSectionTemplate.TwoColumn;
                break;

            case "ThreeColumn":
                sectionColumns = CanvasSectionTemplate.ThreeColumn;
                break;

            case "TwoColumnLeft":
                sectionColumns = CanvasSectionTemplate.TwoColumnLeft;
                break;

            case "TwoColumnRight":
                sectionColumns = CanvasSectionTemplate.TwoColumnRight;
                break;
        }

        return sectionColumns;
    }

    /// <summary>
    /// Creates the default web part named by webPartName on the page. A name not listed gives a
    /// Hero web part.
    /// </summary>
    private IPageWebPart GetWebPart(IPage page, string webPartName)
    {
        IPageWebPart webPart = page.InstantiateDefaultWebPart(DefaultWebPart.Hero);

        switch (webPartName)
        {
            case "Hero":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.Hero);
                break;

            case "ThirdParty":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.ThirdParty);
                break;

            case "ContentRollup":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.ContentRollup);
                break;

            case "BingMap":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.BingMap);
                break;

            case "ContentEmbed":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.ContentEmbed);
                break;

            case "DocumentEmbed":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.DocumentEmbed);
                break;

            case "Image":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.Image);
                break;

            case "ImageGallery":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.ImageGallery);
                break;

            case "LinkPreview":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.LinkPreview);
                break;

            case "NewsFeed":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.NewsFeed);
                break;

            case "NewsReel":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.NewsReel);
                break;

            case "PowerBIReportEmbed":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.PowerBIReportEmbed);
                break;

            case "QuickChart":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.QuickChart);
                break;

            case "SiteActivity":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.SiteActivity);
                break;

            case "VideoEmbed":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.VideoEmbed);
                break;

            case "YammerEmbed":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.YammerEmbed);
                break;

            case "Events":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.Events);
                break;

            case "GroupCalendar":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.GroupCalendar);
                break;

            case "List":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.List);
                break;

            case "PageTitle":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.PageTitle);
                break;

            case "People":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.People);
                break;

            case "QuickLinks":
                webPart = page.InstantiateDefaultWebPart(DefaultWebPart.QuickLinks);
                break;
        }

        return webPart;
    }

    /// <summary>
    /// Adds a Quick Launch link to pageName's page, placed after the node titled previousNode. It
    /// needs three round trips: one to load the web for its ServerRelativeUrl, one to load the
    /// Quick Launch nodes, and one for the title lookup. If the lookup fails, the error is logged
    /// and the link is still added.
    /// </summary>
    private void AddNode(string pageName, string previousNode)
    {
        try
        {
            Web web = clientContext.Web;
            clientContext.Load(web);
            clientContext.ExecuteQuery();

            NavigationNodeCollection navigationNodes = clientContext.Web.Navigation.QuickLaunch;
            clientContext.Load(navigationNodes);
            clientContext.ExecuteQuery();

            // If several nodes share the title, FirstOrDefault below takes the first.
            var node = clientContext.LoadQuery(navigationNodes.Where(n => n.Title == previousNode));
            try
            {
                clientContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                Logger.Info("AddNode : Check previous node : ");
                Logger.Error(ex);
            }

            NavigationNodeCreationInformation navigationNode = new NavigationNodeCreationInformation();
            navigationNode.Title = pageName;
            // E.g. web "/sites/hr" and page "News" give "/sites/hr/SitePages/News.aspx".
            navigationNode.Url = web.ServerRelativeUrl + "/SitePages/" + pageName + ".aspx";
            navigationNode.PreviousNode = node.FirstOrDefault();
            // A node with the same title blocks the add, so a second run does not duplicate the
            // link and the ExecuteQuery below has nothing to send.
            if (!navigationNodes.Any(obj => obj.Title == pageName))
            {
                navigationNodes.Add(navigationNode);
            }

            try
            {
                clientContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                Logger.Info("AddNode : ");
                Logger.Error(ex);
            }
        }
        catch (Exception ex)
        {
            Logger.Info("AddNode : ");
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Replaces the shared clientContext with a new one for siteUrl, and later steps of CreatePage
    /// run on it. The file is read from the JSLinkFiles folder under the application base directory
    /// and uploaded to Site Assets with "Images". On failure the result is "".
    /// </summary>
    public string UploadFile(string pagename, string fileName)
    {
        string relativeUrl = string.Empty;

        try
        {
            this.clientContext = this.CreateClientContext(this.siteUrl);

            Web web = this.clientContext.Web;
            this.clientContext.Load(web);
            this.clientContext.ExecuteQuery();

            // The Site Assets library is ensured and its root folder loaded before the upload.
            List siteAssets = web.Lists.EnsureSiteAssetsLibrary();
            this.clientContext.Load(siteAssets.RootFolder);
            this.clientContext.ExecuteQuery();

            string loc = AppDomain.CurrentDomain.BaseDirectory + "JSLinkFiles\\" + fileName;
            relativeUrl = UploadFile(this.clientContext, siteAssets, loc, "Images");
        }
        catch (Exception ex)
        {
            Logger.Info("UploadFile : ");
            Logger.Error(ex);
        }

        return relativeUrl;
    }

    /// <summary>
    /// Builds one page from pageConfig, following the step list below. Any exception skips the
    /// remaining steps, including save and publish, and is logged with the whole config.
    /// </summary>
    public void CreatePage(PageConfig pageConfig)
    {
        try
        {
            Logger.Info($"CreatePage => Page: {pageConfig.Name}");

            // Tokens are replaced first, so web part property values hold real URLs. GetSettings
            // loads the web for this.
            pageConfig.ApplySettings(GetSettings());

            // siteAssets is used by the Hero and Image uploads further down.
            List siteAssets = clientContext.Web.Lists.EnsureSiteAssetsLibrary();
            clientContext.Load(siteAssets.RootFolder);
            clientContext.ExecuteQuery();

            /****************
             * Steps
             * 1. Get the page and set the details
             * 2. Get the available components
             * 3. Create Page
             * 4. Create Section
             * 5. Create Column
             * 6. Create Webpart
             * 7. Add webpart to column
             * **************/

            IPage page;
            // The Home page already exists. It is cleared and saved so the new sections replace
            // its content instead of being added after it. The name check is exact and
            // case-sensitive.
            if (pageConfig.Name == "Home")
            {
                page = clientContext.Web.LoadClientSidePage("Home.aspx");
                page.ClearPage();
                page.Save();
                clientContext.ExecuteQuery();
            }
            else
            {
                page = clientContext.Web.AddClientSidePage(pageConfig.Name + ".aspx", true);
                // With no title, the page name is used as the title.
                page.PageTitle = string.IsNullOrEmpty(pageConfig.Title) ? pageConfig.Name : pageConfig.Title;
                page.LayoutType = PageLayoutType.Article;

                if (string.IsNullOrEmpty(pageConfig.Image))
                {
                    page.PageHeader.LayoutType = PageHeaderLayoutType.NoImage;
                }
                else
                {
                    // The header image comes from JSLinkFiles; an empty upload result is set as
                    // the URL as is.
                    page.PageHeader.ImageServerRelativeUrl = UploadFile(pageConfig.Name, pageConfig.Image);
                }
                page.Save();
                clientContext.ExecuteQuery();
            }

            // Read once and reused by the Spfx, AddIn, List and Image cases.
            var availableComponents = page.AvailablePageComponents().ToList();

            foreach (var sectionConfig in pageConfig.Sections)
            {
                CanvasSectionTemplate getSectionName = GetSectionName(sectionConfig.Template);

                // The section is looked up by Order just below, so each section's Order should be
                // distinct; with duplicates the first matching section is taken.
                page.AddSection(getSectionName, sectionConfig.Order);
                clientContext.ExecuteQuery();

                ICanvasSection canvasSection = page.Sections.FirstOrDefault(x => x.Order == sectionConfig.Order);

                // Counts the section's columns from 0 in their order; a web part's Column is
                // matched against it, e.g. in TwoColumn, 0 is the first column and 1 the second.
                var columnId = 0;

                foreach (var column in canvasSection.Columns)
                {
                    Logger.Info($"CreatePage => {sectionConfig.Order}.{columnId}");

                    foreach (var webPartConfig in sectionConfig.WebParts.Where(x => x.Column == columnId))
                    {
                        Logger.Info($"CreatePage => {sectionConfig.Order}.{columnId} Type: {webPartConfig.Type}");

                        switch (webPartConfig.Type)
                        {
                            case "Hero":
                                Logger.Info($"CreatePage => {sectionConfig.Order}.{columnId} Hero WebPart: {webPartConfig.Title}");

                                // The Hero title is fixed to "Hero" whatever the config title is.
                                IPageWebPart webPart = page.InstantiateDefaultWebPart(DefaultWebPart.Hero);

                                webPart.Title = "Hero";

                                HeroProperty properties = new HeroProperty();

                                // Each hero entry uploads its image and adds one content item, in
                                // config order.
                                foreach (var heroProperty in webPartConfig.HeroProperties)
                                {
                                    //logo
                                    string loc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JSLinkFiles", heroProperty.Image);
                                    string logoUrl = UploadFile(clientContext, siteAssets, loc, "Images");

                                    properties.content.Add(new HeroContent
                                    {
                                        image = new HeroImage
                                        {
                                            url = logoUrl
                                        },
                                        callToActionText = heroProperty.CallToActionText,
                                        title = heroProperty.Title,
                                        link = heroProperty.Link
                                    });
                                }

                                // The properties are written with System.Text.Json as the web
                                // part's property JSON.
                                webPart.PropertiesJson = JsonSerializer.Serialize(properties);

                                page.AddControl(webPart, column, webPartConfig.Order);
                                break;

                            case "Spfx":

                                // Specify which web part to add

                                var spfxType = availableComponents.FirstOrDefault(wp => wp.ComponentType == webPartConfig.ComponentType && wp.Name == webPartConfig.Name);
                                if (spfxType != null)
                                {
                                    Logger.Info($"CreatePage => {sectionConfig.Order}.{columnId} Spfx WebPart: {webPartConfig.Name}");

                                    var webparttype = page.NewWebPart(spfxType);
                                    webparttype.Title = webPartConfig.Title;
                                    page.AddControl(webparttype, column, webPartConfig.Order);
                                }
                                else
                                {
                                    Logger.Error($"CreatePage => Spfx Component NOT Found {webPartConfig.Name}");
                                }
                                break;

                            case "AddIn":

                                // Each candidate is created and compared by title with the config
                                // Name. Every match is added, not only the first.
                                foreach (var def in availableComponents.Where(wp => wp.ComponentType == webPartConfig.ComponentType))
                                {
                                    var webparttype = page.NewWebPart(def);
                                    if (webparttype != null && webparttype.Title == webPartConfig.Name)
                                    {
                                        Logger.Info($"CreatePage => {sectionConfig.Order}.{columnId} AddIn WebPart: {webPartConfig.Name}");

                                        webparttype.Title = webPartConfig.Title;
                                        page.AddControl(webparttype, column, webPartConfig.Order);
                                    }
                                }
                                break;

                            case "List":
                                foreach (var def in availableComponents.Where(wp => wp.ComponentType == webPartConfig.ComponentType))
                                {
                                    var webparttype = page.NewWebPart(def);
                                    if (webparttype != null && webparttype.Title == webPartConfig.Name)
                                    {
                                        Logger.Info($"CreatePage => {sectionConfig.Order}.{columnId} List WebPart: {webPartConfig.Title}");

                                        // The list is looked up by the config Title. If no list
                                        // has that title, ExecuteQuery throws, and the outer catch
                                        // ends the page before save and publish.
                                        var list = clientContext.Web.Lists.GetByTitle(webPartConfig.Title);
                                        clientContext.Load(list);
                                        clientContext.ExecuteQuery();

                                        webparttype.Title = "List";
                                        page.AddControl(webparttype, column, webPartConfig.Order);
                                    }
                                }
                                break;

                            case "Image":

                                foreach (var def in availableComponents.Where(wp => wp.ComponentType == webPartConfig.ComponentType))
                                {
                                    var webparttype = page.NewWebPart(def);
                                    // Matched by the title "Image", not by Name. The config Title
                                    // is the image file name to upload.
                                    if (webparttype != null && webparttype.Title == "Image")
                                    {
                                        Logger.Info($"CreatePage => {sectionConfig.Order}.{columnId} Image WebPart: {webPartConfig.Title}");

                                        string loc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JSLinkFiles", webPartConfig.Title);
                                        string imageUrl = UploadFile(clientContext, siteAssets, loc, "Images");
                                        // If the upload gives no URL, the plain Image web part is
                                        // added instead of one pointing at the image.
                                        page.AddControl(string.IsNullOrEmpty(imageUrl) ? webparttype : page.GetImageWebPart(imageUrl), column, webPartConfig.Order);
                                        // Leaves the loop after the first Image web part, so each
                                        // config entry adds at most one.
                                        break;
                                    }
                                }
                                break;

                            default:
                                Logger.Info($"CreatePage => {sectionConfig.Order}.{columnId} Unknown WebPart");
                                break;
                        }
                    }
                    // Advanced per column so it stays in step with Columns order.
                    columnId++;
                }
            }

            // Comments are disabled, then the page is saved and published once, after all web
            // parts are added.
            page.DisableComments();
            page.Save();
            page.Publish();

            //If page needs to be shown after
            if (!string.IsNullOrEmpty(pageConfig.ShowAfter))
            {
                // ShowAfter is the title of the node to follow, already picked for the language by
                // ApplyLanguage.
                AddNode(pageConfig.Name, pageConfig.ShowAfter);
            }
        }
        catch (Exception ex)
        {
            // The whole config goes to the log with the error.
            Logger.Info(JsonSerializer.Serialize(pageConfig));
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Creates the page of the managepage service: pageName with one section laid out by
    /// pageLayoutInfo (a section template name as GetSectionName reads it, anything else gives
    /// OneColumn), saved and published like the pages of CreatePage. Returns the page's
    /// server-relative URL, or the error in errorcode tags.
    /// </summary>
    public string Create(string pageName, string pageLayoutInfo)
    {
        string pageUrl = string.Empty;
        try
        {
            Logger.Info($"Create => Page: {pageName}");
            Web web = clientContext.Web;
            clientContext.Load(web);
            clientContext.ExecuteQuery();

            IPage page = web.AddClientSidePage(pageName + ".aspx", true);
            page.PageTitle = pageName;
            page.LayoutType = PageLayoutType.Article;
            page.PageHeader.LayoutType = PageHeaderLayoutType.NoImage;
            // The new page has no sections yet, so the single section takes order 1.
            page.AddSection(GetSectionName(pageLayoutInfo), 1);
            page.Save();
            page.Publish();
            clientContext.ExecuteQuery();

            // Built from the name, not read back, e.g. "Intake" on web "/sites/hr" gives
            // "/sites/hr/SitePages/Intake.aspx".
            pageUrl = web.ServerRelativeUrl + "/SitePages/" + pageName + ".aspx";
        }
        catch (Exception ex)
        {
            pageUrl = "<errorcode>" + ex.Message + "</errorcode>";
            Logger.Info("Create : ");
            Logger.Error(ex);
        }

        return pageUrl;
    }

    /// <summary>
    /// Returns the items of the site pages library (at most 2000) with DisplayName loaded: the
    /// page file name without ".aspx", which is how callers find a page by name.
    /// </summary>
    public ListItemCollection GetPages()
    {
        List sitePages = clientContext.Web.Lists.EnsureSitePagesLibrary();
        // 2000 is the row limit of the all-items query.
        ListItemCollection pages = sitePages.GetItems(CamlQuery.CreateAllItemsQuery(2000));
        clientContext.Load(pages);
        clientContext.ExecuteQuery();

        foreach (ListItem page in pages)
        {
            // DisplayName is requested per item, and all of them are fetched in the single
            // ExecuteQuery that follows.
            clientContext.Load(page, p => p.DisplayName);
        }
        clientContext.ExecuteQuery();

        return pages;
    }

    /// <summary>
    /// The object portal: the pages that the caller uploads the object map images for, each with
    /// its image as the header.
    /// </summary>
    public void CreatePageObjectPortal(string culture)
    {
        // Names without a bar come out the same for every culture, because SplitValue only splits
        // at "|".
        CreatePortalPage(culture, "Objectenzoeken", "ObjectMap.jpg");
        CreatePortalPage(culture, "Objectenzaken", "ObjectMap1.png");
    }

    /// <summary>
    /// The employee portal: four pages titled for the culture, with the banners the caller uploads
    /// under the same titles. The two cases pages share one banner.
    /// </summary>
    public void CreateEmployeePortalPage(string culture)
    {
        CreatePortalPage(culture, "My cases|Mijn zaken", "MyZakenPage.png");
        CreatePortalPage(culture, "My profile|Mijn profiel", "EmployeeBanner.png");
        CreatePortalPage(culture, "Team cases|Team zaken", "MyZakenPage.png");
        CreatePortalPage(culture, "My apps|Mijn apps", "MyAppsPage.png");
    }

    /// <summary>
    /// The customer portal page, with the customer portal banner as the header.
    /// </summary>
    public void CreatePageKlantPortal(string culture)
    {
        CreatePortalPage(culture, "Customer portal|Klantportaal", "klantportaalbanner.png");
    }

    /// <summary>
    /// The status page, with the status banner the caller uploads as the header.
    /// </summary>
    public void CreateStatusPage(string culture)
    {
        CreatePortalPage(culture, "StatusPage", "StatusBanner.jpg");
    }

    /// <summary>
    /// Adds the Sites web part to the Home page.
    /// </summary>
    public void AddSitesWebPart()
    {
        AddWebPart("Home", DefaultWebPart.Sites, "Sites");
    }

    /// <summary>
    /// Creates the News page with the customer portal banner the caller uploads for it and adds
    /// the News web part, titled for the culture.
    /// </summary>
    public void AddNewsWebPart(string culture)
    {
        CreatePortalPage(culture, "News", "klantportaalbanner.png");
        // "News" has no bar, so AddWebPart finds News.aspx in every culture. The title is "News"
        // for "EN" in any case and "Nieuws" otherwise.
        AddWebPart("News", DefaultWebPart.NewsFeed, string.Compare(culture, "EN", true) == 0 ? "News" : "Nieuws");
    }

    /// <summary>
    /// Creates the process model (isBPMN) or organization chart page, titled for the culture as the
    /// caller expects, with the diagram image as header and in an Image web part.
    /// </summary>
    public void AddDiagramWebPart(bool isBPMN, string culture)
    {
        string fileName = isBPMN ? "Procesmodel.jpg" : "Organogram.png";
        // The Image web part's Title is the file name, which the Image case of CreatePage uploads
        // from JSLinkFiles.
        CreatePortalPage(culture, isBPMN ? "Process model|Procesmodel" : "Organization chart|Organogram", fileName,
            new WebPartConfig { Type = "Image", Title = fileName });
    }

    /// <summary>
    /// Builds a page from "English|Dutch" texts (the PageConfig file convention), picks the
    /// culture's text with ApplyLanguage ("EN" in any case is English) and creates it with
    /// CreatePage. Web parts, if any, go in one OneColumn section.
    /// </summary>
    private void CreatePortalPage(string culture, string name, string image, params WebPartConfig[] webParts)
    {
        // Image also goes through ApplyLanguage; the file names used here have no bar, so they are
        // only trimmed.
        PageConfig pageConfig = new PageConfig { Name = name, Image = image };
        if (webParts.Length > 0)
        {
            pageConfig.Sections.Add(new SectionConfig { Order = 1, Template = "OneColumn", WebParts = webParts.ToList() });
        }
        // CreatePage does not apply a language itself, so this must happen first.
        pageConfig.ApplyLanguage(culture);
        CreatePage(pageConfig);
    }

    /// <summary>
    /// Adds a default web part in a new OneColumn section below the existing ones of a page, then
    /// saves and publishes it. Nothing is added when the page already has a web part with that
    /// title, so a second run does not add it twice. Failures are logged and swallowed.
    /// </summary>
    private void AddWebPart(string pageName, DefaultWebPart defaultWebPart, string title)
    {
        try
        {
            Logger.Info($"AddWebPart => Page: {pageName} WebPart: {title}");
            IPage page = clientContext.Web.LoadClientSidePage(pageName + ".aspx");
            // The check covers every web part in every column of every section, matched by exact
            // title.
            if (page.Sections.SelectMany(s => s.Columns).SelectMany(c => c.Controls).OfType<IPageWebPart>().Any(w => w.Title == title))
            {
                return;
            }

            // E.g. a page with 2 sections gets the new section at order 3, below them.
            int order = page.Sections.Count + 1;
            page.AddSection(CanvasSectionTemplate.OneColumn, order);
            IPageWebPart webPart = page.InstantiateDefaultWebPart(defaultWebPart);
            webPart.Title = title;
            // A OneColumn section has a single column; the web part takes order 1 in it.
            page.AddControl(webPart, page.Sections.First(x => x.Order == order).Columns[0], 1);
            page.Save();
            page.Publish();
            clientContext.ExecuteQuery();
        }
        catch (Exception ex)
        {
            Logger.Info("AddWebPart : " + pageName);
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// Get a dictionary to replace values in the PageConfig json file
    /// </summary>
    /// <remarks>
    ///
    /// Dictionary:
    /// - SiteUrl              => [SiteUrl]
    /// - StartportalUrl       => [StartPortalUrl]
    /// - WebApiUrl            => [WebApiUrl]
    /// - WebApiUrl2           => [WebApiUrl2]
    /// - ObjectApiUrl         => [ObjectApiUrl]
    /// - IControlerUrl        => [IControlerUrl]
    ///
    /// </remarks>
    private Dictionary<string, string> GetSettings()
    {
        Web web = clientContext.Web;
        clientContext.Load(web);
        clientContext.ExecuteQuery();

        string siteUrl = web.Url;
        if (siteUrl.EndsWith("/")) siteUrl = siteUrl.TrimEnd('/');

        var index = siteUrl.LastIndexOf("/");
        string clientPortalUrl = siteUrl.Substring(0, (index + 1)) + "Startportal";

        Dictionary<string, string> settings = new Dictionary<string, string>
        {
            { "[SiteUrl]", siteUrl },
            { "[StartPortalUrl]", clientPortalUrl },
            { "[WebApiUrl]", ConfigurationManager.AppSettings["WebApiUrl"]! },
            { "[WebApiUrl2]", ConfigurationManager.AppSettings["WebApiUrl"] + "/api/" },
            { "[ObjectApiUrl]", ConfigurationManager.AppSettings["ObjectApiUrl"]! },
            { "[IControlerUrl]", ConfigurationManager.AppSettings["IControlerUrl"]! }
        };

        return settings;
    }
}
