// Stand-in for the PnP libraries (PnP.Framework with its CSOM extension methods, ALM app manager and site
// creation; PnP.Core client-side pages) over the in-memory farm. Sign-in is a plain stand-in that hands back
// a context for the URL. Namespaces that the library imports but takes nothing from hold one internal type.
using Microsoft.Online.SharePoint.TenantAdministration;
using PnP.Core.Model.SharePoint;
using PnP.Framework.Sites;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The PnP.Framework extension methods the library calls; like PnP they run at once.</summary>
    public static class PnPFrameworkExtensions
    {
        /// <summary>
        /// Runs the batch once with no retry. PnP's ExecuteQueryRetry waits and tries again when
        /// the server throttles the request.
        /// </summary>
        public static void ExecuteQueryRetry(this ClientRuntimeContext clientContext) => clientContext.ExecuteQuery();

        public static bool ListExists(this Web web, string listTitle)
        {
            web.Ctx.ExecuteQuery();
            return web.S.Lists.Any(l => string.Equals(l.Title, listTitle, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The list with that title, or null.</summary>
        public static List GetListByTitle(this Web web, string listTitle)
        {
            web.Ctx.ExecuteQuery();
            var s = web.S.Lists.FirstOrDefault(l => string.Equals(l.Title, listTitle, StringComparison.OrdinalIgnoreCase));
            return s == null ? null : new List(web.Ctx, () => s);
        }

        public static bool WebExistsFullUrl(this ClientRuntimeContext context, string webFullUrl) => Farm.FindWeb(webFullUrl) != null;

        /// <summary>The library "Site Assets" ("Siteactiva" on a Dutch web), created when missing.</summary>
        public static List EnsureSiteAssetsLibrary(this ListCollection lists)
        {
            var list = new List(lists.Ctx, () => null, "Site Assets");
            lists.Ctx.Q(() =>
            {
                var w = lists.WebState;
                list.Bind(w.Lists.FirstOrDefault(l => l.IsLibrary && l.Leaf.Equals("SiteAssets", StringComparison.OrdinalIgnoreCase))
                          ?? Farm.NewList(w, w.Language == 1043 ? "Siteactiva" : "Site Assets", 101, null, "SiteAssets"));
            });
            lists.Ctx.ExecuteQuery();
            return list;
        }

        /// <summary>The "Site Pages" library, created when missing; the web's saved pages are its files.</summary>
        public static List EnsureSitePagesLibrary(this ListCollection lists)
        {
            var list = new List(lists.Ctx, () => null, "Site Pages");
            lists.Ctx.Q(() => list.Bind(Farm.EnsureSitePages(lists.WebState)));
            lists.Ctx.ExecuteQuery();
            return list;
        }

        /// <summary>Creates the folders of a web-relative path inside a library that are missing.</summary>
        public static Folder EnsureFolderPath(this Web web, string webRelativeUrl)
        {
            var folder = new Folder(web.Ctx, () => null, "Folder " + webRelativeUrl);
            web.Ctx.Q(() => folder.Bind(Farm.EnsureFolderPath(web.S, webRelativeUrl)));
            web.Ctx.ExecuteQuery();
            return folder;
        }

        /// <summary>Creates a subfolder; its parent folders must exist.</summary>
        public static Folder CreateFolder(this Folder folder, string folderName)
        {
            var created = new Folder(folder.Ctx, () => null, "Folder " + folderName);
            folder.Ctx.Q(() => created.Bind(Farm.CreateFolder(folder.S, folderName)));
            folder.Ctx.ExecuteQuery();
            return created;
        }

        /// <summary>Links a site column (by internal name or title) to the content type and its children.</summary>
        public static void AddFieldByName(this ContentType contentType, string fieldName)
        {
            contentType.Ctx.Q(() =>
            {
                var ct = contentType.S;
                var fields = ct.Web.Chain().SelectMany(w => w.Fields).ToList();
                var f = fields.FirstOrDefault(x => x.InternalName == fieldName) ?? fields.FirstOrDefault(x => string.Equals(x.Title, fieldName, StringComparison.OrdinalIgnoreCase))
                        ?? throw Farm.Error("Field " + fieldName + " does not exist.", "System.ArgumentException");
                Farm.AddLink(ct, f, false);
                foreach (var d in Farm.Descendants(ct).ToList()) Farm.AddLink(d, f, false);
            });
            contentType.Ctx.ExecuteQuery();
        }

        /// <summary>
        /// The sandboxed flag and the polling interval are ignored. The feature id is only added to
        /// the site's set, so no feature receivers or element provisioning run as they would in
        /// SharePoint.
        /// </summary>
        public static void ActivateFeature(this Site site, Guid featureID, bool sandboxed = false, int pollingIntervalSeconds = 30)
        {
            site.Ctx.Q(() =>
            {
                if (!site.S.Features.Contains(featureID)) site.S.Features.Add(featureID);
            });
            site.Ctx.ExecuteQuery();
        }

        public static void DeactivateFeature(this Site site, Guid featureID, int pollingIntervalSeconds = 30)
        {
            site.Ctx.Q(() => site.S.Features.Remove(featureID));
            site.Ctx.ExecuteQuery();
        }

        /// <summary>The URL of the tenant app catalog (a site collection with the APPCATALOG template), or null.</summary>
        public static Uri GetAppCatalog(this Web web)
        {
            var host = new Uri(web.Ctx.Url).Host;
            var site = Farm.Sites.FirstOrDefault(s => s.RootWeb.WebTemplate.Equals("APPCATALOG", StringComparison.OrdinalIgnoreCase)
                                                      && new Uri(s.Url).Host.Equals(host, StringComparison.OrdinalIgnoreCase));
            return site == null ? null : new Uri(site.Url);
        }

        public static IPage AddClientSidePage(this Web web, string pageName = "", bool alreadyPersist = false)
        {
            var page = ClientSidePage.New(web.S, pageName);
            if (alreadyPersist) page.Save();
            return page;
        }

        public static IPage LoadClientSidePage(this Web web, string pageName) => ClientSidePage.Load(web.S, pageName);

        /// <summary>Creates a communication site at the given URL and returns a context for it.</summary>
        public static Task<ClientContext> CreateSiteAsync(this ClientContext clientContext, CommunicationSiteCollectionCreationInformation siteCollectionCreationInformation)
        {
            var info = siteCollectionCreationInformation;
            lock (Farm.Sync) Farm.CreateSite(info.Url, info.Title, (int)info.Lcid, "SITEPAGEPUBLISHING#0").RootWeb.Description = info.Description;
            return Task.FromResult(clientContext.ContextFor(info.Url));
        }

        /// <summary>Creates a group-connected team site under /sites/{Alias} of the tenant and returns a context for it.</summary>
        public static Task<ClientContext> CreateSiteAsync(this ClientContext clientContext, TeamSiteCollectionCreationInformation siteCollectionCreationInformation)
        {
            var info = siteCollectionCreationInformation;
            var admin = new Uri(clientContext.Url);
            var url = admin.Scheme + "://" + admin.Host.Replace("-admin.", ".") + "/sites/" + info.Alias;
            lock (Farm.Sync) Farm.CreateSite(url, info.DisplayName, 1033, "GROUP#0").RootWeb.Description = info.Description;
            return Task.FromResult(clientContext.ContextFor(url));
        }
    }

    /// <summary>PnP.Framework tenant extension methods.</summary>
    public static class TenantExtensions
    {
        /// <summary>Nothing removes site collections here, so the recycle bin is always empty.</summary>
        public static bool DeleteSiteCollectionFromRecycleBin(this Tenant tenant, string siteUrl, bool wait = true) => false;
    }
}

namespace PnP.Framework
{
    /// <summary>Sign-in stand-in: accepts the app registration and hands back a context for any URL.</summary>
    public class AuthenticationManager
    {
        AuthenticationManager()
        {
        }

        /// <summary>
        /// Every argument is ignored: the certificate file is not read and no token is requested.
        /// So a wrong client id, path, password or tenant id does not fail here as it would with
        /// PnP.Framework.
        /// </summary>
        public static AuthenticationManager CreateWithCertificate(string clientId, string certificatePath, string certificatePassword, string tenantId) => new();

        /// <summary>
        /// Returns a context for any URL with no sign-in, unlike PnP.Framework, which acquires an
        /// access token for the site.
        /// </summary>
        public Microsoft.SharePoint.Client.ClientContext GetContext(string siteUrl) => new(siteUrl);
    }
}

namespace PnP.Framework.ALM
{
    /// <summary>
    /// Only the site collection scope is defined here; PnP.Framework also has a Tenant value for
    /// the tenant app catalog.
    /// </summary>
    public enum AppCatalogScope
    {
        Sitecollection = 1,
    }

    /// <summary>An app in an app catalog and its version installed on the web.</summary>
    public class AppMetadata
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public Version AppCatalogVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public bool Deployed { get; set; }
    }

    /// <summary>
    /// The app catalog of the context's site collection: packages added, deployed, and installed on the
    /// context's web. Calls run at once.
    /// </summary>
    public class AppManager
    {
        readonly Microsoft.SharePoint.Client.ClientContext context;

        public AppManager(Microsoft.SharePoint.Client.ClientContext context)
        {
            this.context = context;
        }

        WebS Web => Farm.FindWeb(context.Url) ?? throw Farm.NotFound("Web " + context.Url);

        AppMetadata Meta(AppS app)
        {
            var web = Web;
            return new AppMetadata
            {
                Id = app.Id,
                Title = app.Title,
                AppCatalogVersion = app.Version,
                Deployed = app.Deployed,
                InstalledVersion = web.InstalledApps.TryGetValue(app.Id, out var v) ? v : null,
            };
        }

        AppS Find(AppMetadata app) => Web.Site.Apps.FirstOrDefault(a => a.Id == app?.Id) ?? throw Farm.Error("The app is not in the app catalog.", "System.ArgumentException");

        /// <summary>
        /// The scope argument is ignored in this stub, and every AppManager call reads the app
        /// catalog of the context's own site collection.
        /// </summary>
        public List<AppMetadata> GetAvailable(AppCatalogScope scope)
        {
            lock (Farm.Sync) return Web.Site.Apps.Select(Meta).ToList();
        }

        public AppMetadata GetAvailable(Guid id, AppCatalogScope scope) => GetAvailable(scope).FirstOrDefault(a => a.Id == id);

        public AppMetadata GetAvailable(string title, AppCatalogScope scope) =>
            GetAvailable(scope).FirstOrDefault(a => string.Equals(a.Title, title, StringComparison.OrdinalIgnoreCase));

        /// <summary>Uploads a package; its id, title and version come from its manifest.</summary>
        public AppMetadata Add(string filename, bool overwrite = false, AppCatalogScope scope = AppCatalogScope.Sitecollection, int timeoutSeconds = 200)
        {
            var package = Farm.ReadPackage(System.IO.File.ReadAllBytes(filename), Path.GetFileNameWithoutExtension(filename));
            lock (Farm.Sync)
            {
                var apps = Web.Site.Apps;
                var app = apps.FirstOrDefault(a => a.Id == package.Id);
                if (app != null && !overwrite) throw Farm.Error("A file with the name " + Path.GetFileName(filename) + " already exists.");
                if (app == null)
                {
                    app = new AppS { Id = package.Id, Title = package.Title };
                    apps.Add(app);
                }
                app.Version = package.Version;
                app.Deployed = !filename.EndsWith(".sppkg", StringComparison.OrdinalIgnoreCase);
                return Meta(app);
            }
        }

        /// <summary>
        /// skipFeatureDeployment is ignored, and Deploy only marks the app as deployed. In
        /// SharePoint, passing true makes the app available to all sites of the tenant without
        /// installing it on each one.
        /// </summary>
        public bool Deploy(AppMetadata appMetadata, bool skipFeatureDeployment = true, AppCatalogScope scope = AppCatalogScope.Sitecollection)
        {
            lock (Farm.Sync) Find(appMetadata).Deployed = true;
            return true;
        }

        public bool Install(AppMetadata appMetadata, AppCatalogScope scope = AppCatalogScope.Sitecollection)
        {
            lock (Farm.Sync)
            {
                var app = Find(appMetadata);
                if (!app.Deployed) throw Farm.Error("The app " + app.Title + " is not deployed.");
                Web.InstalledApps[app.Id] = app.Version;
            }
            return true;
        }

        public bool Upgrade(AppMetadata appMetadata, AppCatalogScope scope = AppCatalogScope.Sitecollection)
        {
            lock (Farm.Sync)
            {
                var app = Find(appMetadata);
                if (!Web.InstalledApps.ContainsKey(app.Id)) throw Farm.Error("The app " + app.Title + " is not installed.");
                Web.InstalledApps[app.Id] = app.Version;
            }
            return true;
        }
    }
}

namespace PnP.Framework.Sites
{
    public enum CommunicationSiteDesign
    {
        Topic = 0,
    }

    /// <summary>Parameters of a communication site.</summary>
    public class CommunicationSiteCollectionCreationInformation
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Owner { get; set; }
        public uint Lcid { get; set; }
        public bool ShareByEmailEnabled { get; set; }
        public CommunicationSiteDesign SiteDesign { get; set; }
    }

    /// <summary>Parameters of a group-connected team site.</summary>
    public class TeamSiteCollectionCreationInformation
    {
        public string Alias { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Classification { get; set; }
        public bool IsPublic { get; set; }
        public string[] Owners { get; set; }
    }
}

namespace PnP.Framework.Diagnostics
{
    internal static class DiagnosticsNamespaceMarker
    {
    }
}

namespace PnP.Framework.Utilities
{
    internal static class UtilitiesNamespaceMarker
    {
    }
}

namespace PnP.Framework.Enums
{
    internal static class EnumsNamespaceMarker
    {
    }
}

namespace PnP.Framework.Modernization.Transform
{
    internal static class TransformNamespaceMarker
    {
    }
}

namespace PnP.Core.Services
{
    internal static class ServicesNamespaceMarker
    {
    }
}

namespace PnP.Core.Model.Security
{
    internal static class SecurityNamespaceMarker
    {
    }
}

namespace PnP.Core.Model.SharePoint
{
    public enum CanvasSectionTemplate
    {
        OneColumn, OneColumnFullWidth, TwoColumn, ThreeColumn, TwoColumnLeft, TwoColumnRight,
    }

    public enum DefaultWebPart
    {
        ContentRollup, BingMap, ContentEmbed, DocumentEmbed, Image, ImageGallery, LinkPreview, NewsFeed, NewsReel,
        PowerBIReportEmbed, QuickChart, SiteActivity, VideoEmbed, YammerEmbed, Events, GroupCalendar, Hero, List,
        PageTitle, People, QuickLinks, ThirdParty, Sites,
    }

    public enum PageHeaderLayoutType
    {
        NoImage = 1,
    }

    public enum PageLayoutType
    {
        Article = 1,
    }

    /// <summary>A web part type that can be put on a page.</summary>
    public interface IPageComponent
    {
        string Name { get; }
        int ComponentType { get; }
    }

    /// <summary>A control on a page column.</summary>
    public interface ICanvasControl
    {
        int Order { get; }
    }

    /// <summary>A web part on a page.</summary>
    public interface IPageWebPart : ICanvasControl
    {
        string Title { get; set; }
        string PropertiesJson { get; set; }
        string WebPartId { get; }
    }

    /// <summary>A column of a page section.</summary>
    public interface ICanvasColumn
    {
        List<ICanvasControl> Controls { get; }
    }

    /// <summary>A section of a page.</summary>
    public interface ICanvasSection
    {
        float Order { get; }
        CanvasSectionTemplate Type { get; }
        List<ICanvasColumn> Columns { get; }
    }

    /// <summary>The header of a page.</summary>
    public interface IPageHeader
    {
        PageHeaderLayoutType LayoutType { get; set; }
        string ImageServerRelativeUrl { get; set; }
    }

    /// <summary>A modern page; changes stay on this object until Save, which stores it on its web.</summary>
    public interface IPage
    {
        string PageTitle { get; set; }
        PageLayoutType LayoutType { get; set; }
        IPageHeader PageHeader { get; }
        List<ICanvasSection> Sections { get; }
        void AddSection(CanvasSectionTemplate sectionTemplate, float order);
        void AddControl(ICanvasControl control, ICanvasColumn column, int order);
        List<IPageComponent> AvailablePageComponents(string name = null);
        IPageWebPart NewWebPart(IPageComponent clientSideComponent = null);
        IPageWebPart InstantiateDefaultWebPart(DefaultWebPart webPart);
        IPageWebPart GetImageWebPart(string serverRelativeUrl);
        void ClearPage();
        void DisableComments();
        string Save(string pageName = null);
        void Publish(string comment = null);
    }

    internal sealed class PageComponent : IPageComponent
    {
        public string Name { get; init; }
        public int ComponentType { get; init; }
        public string Title { get; init; }
        public DefaultWebPart Kind { get; init; }
    }

    internal sealed class PageWebPart : IPageWebPart
    {
        public int Order { get; set; }
        public string Title { get; set; }
        public string PropertiesJson { get; set; }
        public string WebPartId { get; init; }
        public PageWebPart Copy() => (PageWebPart)MemberwiseClone();
    }

    internal sealed class CanvasColumn : ICanvasColumn
    {
        public List<ICanvasControl> Controls { get; init; } = new();
    }

    internal sealed class CanvasSection : ICanvasSection
    {
        public float Order { get; init; }
        public CanvasSectionTemplate Type { get; init; }
        public List<ICanvasColumn> Columns { get; init; } = new();

        public CanvasSection Copy() => new()
        {
            Order = Order,
            Type = Type,
            Columns = Columns.Select(c => (ICanvasColumn)new CanvasColumn { Controls = c.Controls.Select(x => (ICanvasControl)((PageWebPart)x).Copy()).ToList() }).ToList(),
        };
    }

    internal sealed class PageHeader : IPageHeader
    {
        public PageHeaderLayoutType LayoutType { get; set; }
        public string ImageServerRelativeUrl { get; set; }
    }

    internal sealed class ClientSidePage : IPage
    {
        /// <summary>The built-in web parts: one component each, named by a fixed id.</summary>
        static readonly List<PageComponent> Catalog = Enum.GetValues<DefaultWebPart>()
            .Select(k => new PageComponent { Name = Farm.Fixed("webpart:" + k).ToString(), ComponentType = 1, Title = k.ToString(), Kind = k }).ToList();

        WebS web;
        string name;
        bool commentsDisabled, published;

        public string PageTitle { get; set; }
        public PageLayoutType LayoutType { get; set; }
        public IPageHeader PageHeader { get; private set; } = new PageHeader();
        public List<ICanvasSection> Sections { get; private set; } = new();

        internal static ClientSidePage Stored(string name) => new() { name = name };

        internal static ClientSidePage New(WebS web, string name)
        {
            if (string.IsNullOrEmpty(name)) name = "Page-" + Guid.NewGuid().ToString("N")[..8] + ".aspx";
            return new ClientSidePage { web = web, name = name.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) ? name : name + ".aspx" };
        }

        internal static ClientSidePage Load(WebS web, string name)
        {
            lock (Farm.Sync)
                return web.Pages.TryGetValue(name, out var p) ? ((ClientSidePage)p).Copy(web) : throw Farm.NotFound("Page " + name);
        }

        ClientSidePage Copy(WebS to) => new()
        {
            web = to,
            name = name,
            PageTitle = PageTitle,
            LayoutType = LayoutType,
            PageHeader = new PageHeader { LayoutType = PageHeader.LayoutType, ImageServerRelativeUrl = PageHeader.ImageServerRelativeUrl },
            Sections = Sections.Select(s => (ICanvasSection)((CanvasSection)s).Copy()).ToList(),
            commentsDisabled = commentsDisabled,
            published = published,
        };

        public void AddSection(CanvasSectionTemplate sectionTemplate, float order)
        {
            int columns = sectionTemplate switch
            {
                CanvasSectionTemplate.ThreeColumn => 3,
                CanvasSectionTemplate.TwoColumn or CanvasSectionTemplate.TwoColumnLeft or CanvasSectionTemplate.TwoColumnRight => 2,
                _ => 1,
            };
            Sections.Add(new CanvasSection { Order = order, Type = sectionTemplate, Columns = Enumerable.Range(0, columns).Select(_ => (ICanvasColumn)new CanvasColumn()).ToList() });
        }

        public void AddControl(ICanvasControl control, ICanvasColumn column, int order)
        {
            ((PageWebPart)control).Order = order;
            column.Controls.Add(control);
        }

        public List<IPageComponent> AvailablePageComponents(string name = null) =>
            Catalog.Where(c => name == null || c.Name == name).Cast<IPageComponent>().ToList();

        public IPageWebPart NewWebPart(IPageComponent clientSideComponent = null) =>
            new PageWebPart { WebPartId = clientSideComponent?.Name, Title = (clientSideComponent as PageComponent)?.Title };

        public IPageWebPart InstantiateDefaultWebPart(DefaultWebPart webPart) => NewWebPart(Catalog.First(c => c.Kind == webPart));

        public IPageWebPart GetImageWebPart(string serverRelativeUrl)
        {
            var part = InstantiateDefaultWebPart(DefaultWebPart.Image);
            part.PropertiesJson = System.Text.Json.JsonSerializer.Serialize(new { imageSource = serverRelativeUrl });
            return part;
        }

        public void ClearPage() => Sections.Clear();

        public void DisableComments() => commentsDisabled = true;

        public string Save(string pageName = null)
        {
            if (pageName != null) name = pageName;
            lock (Farm.Sync)
            {
                web.Pages[name] = Copy(null);
                Farm.EnsureSitePages(web);
            }
            return name;
        }

        /// <summary>
        /// The comment argument is ignored. Only the published flag is set, on this object and on a
        /// copy already saved under the same name. A page that was never saved stays unpublished in
        /// the web.
        /// </summary>
        public void Publish(string comment = null)
        {
            published = true;
            lock (Farm.Sync)
                if (web.Pages.TryGetValue(name, out var p)) ((ClientSidePage)p).published = true;
        }
    }
}
