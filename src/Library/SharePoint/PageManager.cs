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
    /// Maps a template name from the page configuration to a section layout. Names are matched
    /// case-sensitively, and any unknown, empty or null name falls back to OneColumn instead of
    /// failing.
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
    /// Maps a web part name to a default web part instance. An unrecognised name yields a Hero web
    /// part, because that is what the variable starts as before the switch.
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
    /// Adds the page to the side navigation after the node titled previousNode. If no node has that
    /// title, PreviousNode is null and the position is left to SharePoint. Failures are logged and
    /// swallowed, so navigation problems never abort page creation.
    /// </summary>
    private void AddNode(string pageName, string previousNode)
    {
        try
        {
            Web web = clientContext.Web;
            clientContext.Load(web);
            clientContext.ExecuteQuery();

            // The node collection must be loaded before the duplicate-title check below can
            // enumerate it on the client.
            NavigationNodeCollection navigationNodes = clientContext.Web.Navigation.QuickLaunch;
            clientContext.Load(navigationNodes);
            clientContext.ExecuteQuery();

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
            navigationNode.Url = web.ServerRelativeUrl + "/SitePages/" + pageName + ".aspx";
            // When several nodes share the title, only the first is used as the anchor.
            navigationNode.PreviousNode = node.FirstOrDefault();
            // Skips adding a node if one with the same title exists, so running the same
            // configuration again does not create duplicate entries.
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
    /// Uploads an image from the JSLinkFiles folder next to the executable into the Images folder
    /// of Site Assets and returns its server-relative URL. Returns an empty string on failure.
    /// pagename is not used.
    /// </summary>
    public string UploadFile(string pagename, string fileName)
    {
        string relativeUrl = string.Empty;

        try
        {
            // Replaces the shared clientContext with a new one. Anything loaded on the previous
            // context is not reused after this call.
            this.clientContext = this.CreateClientContext(this.siteUrl);

            Web web = this.clientContext.Web;
            this.clientContext.Load(web);
            this.clientContext.ExecuteQuery();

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
    /// Builds and publishes one page from the configuration. Any failure is logged together with
    /// the serialized configuration and then swallowed, so a bad page does not stop later pages.
    /// </summary>
    public void CreatePage(PageConfig pageConfig)
    {
        try
        {
            Logger.Info($"CreatePage => Page: {pageConfig.Name}");

            // Placeholders are replaced before anything is created, so web parts receive real site
            // and service addresses.
            pageConfig.ApplySettings(GetSettings());

            // Site Assets is ensured once here and reused for every image uploaded on this page.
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
            // The Home page already exists, so it is cleared and rebuilt rather than added. Its
            // title and header image are left as they are.
            if (pageConfig.Name == "Home")
            {
                page = clientContext.Web.LoadClientSidePage("Home.aspx");
                page.ClearPage();
                page.Save();
                clientContext.ExecuteQuery();
            }
            else
            {
                // The page title falls back to the page name when no title is configured.
                page = clientContext.Web.AddClientSidePage(pageConfig.Name + ".aspx", true);
                page.PageTitle = string.IsNullOrEmpty(pageConfig.Title) ? pageConfig.Name : pageConfig.Title;
                page.LayoutType = PageLayoutType.Article;

                if (string.IsNullOrEmpty(pageConfig.Image))
                {
                    page.PageHeader.LayoutType = PageHeaderLayoutType.NoImage;
                }
                else
                {
                    // An upload failure gives an empty URL, and the header then has no image
                    // instead of failing.
                    page.PageHeader.ImageServerRelativeUrl = UploadFile(pageConfig.Name, pageConfig.Image);
                }
                page.Save();
                clientContext.ExecuteQuery();
            }

            var availableComponents = page.AvailablePageComponents().ToList();

            foreach (var sectionConfig in pageConfig.Sections)
            {
                CanvasSectionTemplate getSectionName = GetSectionName(sectionConfig.Template);

                // Sections are looked up again by Order just below. Two sections sharing an Order
                // would make the lookup return the first one, and a missing match leaves
                // canvasSection null.
                page.AddSection(getSectionName, sectionConfig.Order);
                clientContext.ExecuteQuery();

                ICanvasSection canvasSection = page.Sections.FirstOrDefault(x => x.Order == sectionConfig.Order);

                // columnId is the zero-based position of the column within the section. It is
                // matched against each web part's Column value, so a web part whose Column exceeds
                // the template's column count is never placed.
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

                                // The Hero web part title is always set to "Hero"; the configured
                                // title is only logged.
                                IPageWebPart webPart = page.InstantiateDefaultWebPart(DefaultWebPart.Hero);

                                webPart.Title = "Hero";

                                HeroProperty properties = new HeroProperty();

                                // Each hero entry uploads its own image. An upload failure stores
                                // an empty URL for that tile.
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

                                // Every definition whose instantiated title equals the configured
                                // name is added, so several matches add several web parts.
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

                                        // Loading the list by title makes a missing list throw
                                        // here, which aborts the whole page through the outer
                                        // catch.
                                        var list = clientContext.Web.Lists.GetByTitle(webPartConfig.Title);
                                        clientContext.Load(list);
                                        clientContext.ExecuteQuery();

                                        webparttype.Title = "List";
                                        page.AddControl(webparttype, column, webPartConfig.Order);
                                    }
                                }
                                break;

                            case "Image":

                                // Only the first definition titled "Image" is used, because of the
                                // inner break. The configured title is the image file name to
                                // upload.
                                foreach (var def in availableComponents.Where(wp => wp.ComponentType == webPartConfig.ComponentType))
                                {
                                    var webparttype = page.NewWebPart(def);
                                    if (webparttype != null && webparttype.Title == "Image")
                                    {
                                        Logger.Info($"CreatePage => {sectionConfig.Order}.{columnId} Image WebPart: {webPartConfig.Title}");

                                        string loc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JSLinkFiles", webPartConfig.Title);
                                        UploadFile(clientContext, siteAssets, loc, "Images");
                                        page.AddControl(webparttype, column, webPartConfig.Order);
                                        break;
                                    }
                                }
                                break;

                            default:
                                Logger.Info($"CreatePage => {sectionConfig.Order}.{columnId} Unknown WebPart");
                                break;
                        }
                    }
                    columnId++;
                }
            }

            // Comments are disabled and the page is saved before publishing, so the published
            // version carries every section added above.
            page.DisableComments();
            page.Save();
            page.Publish();

            //If page needs to be shown after
            if (!string.IsNullOrEmpty(pageConfig.ShowAfter))
            {
                AddNode(pageConfig.Name, pageConfig.ShowAfter);
            }
        }
        catch (Exception ex)
        {
            Logger.Info(JsonSerializer.Serialize(pageConfig));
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
