/*
 * Runs SharePointExportAction against an in-memory SharePoint farm and checks both the SharePoint
 * objects it creates and the records it leaves in the database. Each test seeds a provisioning
 * model, exports from a start item, and then reads the result back through a ClientContext.
 * ResponseData from the application export log serves as the site URL, list Guid, content type id,
 * folder name or page URL. Tests in the "SharePoint" collection do not run in parallel, which
 * matters because SharePointFarm is static. ExportLogAction lists the log files the export writes,
 * and the tests read these relative to the application base directory.
 */
using ExportActions;
using Microsoft.SharePoint.Client;
using SharePointStandIn;
using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Repository;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Provisioning export (P14): SharePointExportAction.Post walks the service tree of a start item and
    /// creates what the seeded web-method model asks for in the in-memory SharePoint.
    /// </summary>
    [Collection("SharePoint")]
    public class ProvisioningExportTests : IDisposable
    {
        /// <summary>
        /// ProvisioningModel records this URL as the portal's exported site, and the expected
        /// sub-site and page paths are built from it.
        /// </summary>
        private const string SiteUrl = "https://contoso.sharepoint.test/sites/portal";
        private readonly TestDatabase _test = new TestDatabase();

        public ProvisioningExportTests()
        {
            // Reset clears farm state left by an earlier test; AddSite then makes the portal exist
            // before any export refers to it.
            SharePointFarm.Reset();
            SharePointFarm.AddSite(SiteUrl, "Portal");
        }

        public void Dispose() => _test.Dispose();

        /// <summary>
        /// The Get on the same action instance always runs before Post, and its result is
        /// discarded. Each call passes a distinct statusId, only the Office365 application is
        /// targeted, and columns becomes CTColumnSync.
        /// </summary>
        private static SharePointItemExportResponse Export(SharePointExportAction export, Seed.ExportModel m, int startPoint, long statusId, bool columns = false)
        {
            export.Get(new RelatedItemListByItemIdRequest { Id = startPoint, StatusId = statusId });
            return export.Post(new SharePointItemExportRequest { StartPointItemId = startPoint, ApplicationIds = new List<int> { m.Office365 }, StatusId = statusId, ModifiedBy = m.User, CTColumnSync = columns });
        }

        /// <summary>
        /// Loads every list of the web and picks one by Id; Single throws if no list or more than
        /// one list has that Id.
        /// </summary>
        private static List ReadList(ClientContext context, Guid id)
        {
            context.Load(context.Web.Lists);
            context.ExecuteQuery();
            return context.Web.Lists.Single(l => l.Id == id);
        }

        [Fact]
        public void SiteCollectionSubSiteListAndPageAreCreatedAndTheListUpdated()
        {
            var m = Seed.ProvisioningModel(_test.Db, SiteUrl);

            var first = Export(new SharePointExportAction(_test.Db, null, m.User), m, m.AppsList, 21);
            // The item is renamed before the second export, which must update the existing list
            // instead of creating another: no list titled "Apps" may remain afterwards.
            new ItemAction(_test.Db, null, 1).Put(new ItemPutRequest { Id = m.AppsList, Name = "Applications" });
            new ViewAction(_test.Db, null).ValidateWord(m.AppsList);
            var second = Export(new SharePointExportAction(_test.Db, null, m.User), m, m.AppsList, 22);
            int team = Seed.SubSite(_test.Db, m, "Team");
            var site = Export(new SharePointExportAction(_test.Db, null, m.User), m, team, 24);
            var (tenant, projects) = Seed.SiteCollection(_test.Db, m, "Projects");
            var collection = Export(new SharePointExportAction(_test.Db, null, m.User), m, tenant, 25);
            int news = Seed.Page(_test.Db, m, "News", "TwoColumn");
            var page = Export(new SharePointExportAction(_test.Db, null, m.User), m, news, 26);

            Assert.Equal(("200", "200", "200", "200", "200"), (first.StatusCode, second.StatusCode, site.StatusCode, collection.StatusCode, page.StatusCode));
            var logs = new AppExportLogRepository(_test.Db).GetAll().ToList();
            // Only one log row may exist for the list under List Management, even though it was
            // exported twice.
            var log = Assert.Single(logs, l => l.ItemIdChild == m.AppsList && l.ItemIdService == m.ListManagement);
            // For a sub-site the log holds the new web's full URL, which is opened as a context of
            // its own.
            using (var teamContext = new ClientContext(Assert.Single(logs, l => l.ItemIdChild == team).ResponseData))
            {
                teamContext.Load(teamContext.Web);
                teamContext.ExecuteQuery();
                Assert.Equal(("Team", SiteUrl + "/Team"), (teamContext.Web.Title, teamContext.Web.Url));
            }
            // For a site collection the log holds the new collection's URL, a sibling of the
            // portal under /sites rather than a path below it.
            using (var projectsContext = new ClientContext(Assert.Single(logs, l => l.ItemIdChild == projects).ResponseData))
            {
                projectsContext.Load(projectsContext.Site);
                projectsContext.Load(projectsContext.Web);
                projectsContext.ExecuteQuery();
                Assert.Equal(("Projects", "https://contoso.sharepoint.test/sites/Projects"), (projectsContext.Web.Title, projectsContext.Site.Url));
            }
            using var context = new ClientContext(SiteUrl);
            // For a list the log holds the list's Guid as a string.
            var list = ReadList(context, new Guid(log.ResponseData));
            context.Load(list.Views);
            context.Load(list.Fields);
            context.ExecuteQuery();
            Assert.Equal("Applications", list.Title);
            var newsPage = context.Web.LoadClientSidePage("News.aspx");
            // The "TwoColumn" layout passed to Seed.Page is expected to produce one section with
            // two columns.
            Assert.Equal(("News", 2), (newsPage.PageTitle, Assert.Single(newsPage.Sections).Columns.Count));
            // For a page the log holds the server-relative URL under SitePages.
            Assert.Equal("/sites/portal/SitePages/News.aspx", Assert.Single(logs, l => l.ItemIdChild == news).ResponseData);
            Assert.DoesNotContain(context.Web.Lists, l => l.Title == "Apps");
            Assert.Contains(list.Views, v => v.Title == "Apps overview");
            Assert.True(list.Fields.Single(f => f.InternalName == "Title").Indexed);
            var files = new ExportLogAction(_test.Db).Get(new SharePointExportLogRequest()).ExportLogs;
            // Ordinal ordering puts the capitalised item names before the lowercase URL entry; one
            // log file is named by the tenant root URL instead of an item.
            Assert.Equal(new[] { "Applications", "Apps", "News", "Team", "https://contoso.sharepoint.test/" }, files.Select(f => f.ItemName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Contains("Service : CreatePage, Item : News", System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, files.Single(f => f.ItemName == "News").FilePath)));
        }

        [Fact]
        public void ContentTypeWithASiteColumnGoesToTheListAndAFolderToALibrary()
        {
            var m = Seed.ProvisioningModel(_test.Db, SiteUrl);
            var c = Seed.ContentTypes(_test.Db, m);

            var list = Export(new SharePointExportAction(_test.Db, null, m.User), m, m.AppsList, 31);
            // With columns set, CTColumnSync makes the export also create the site column for the
            // content type's property and log it.
            var contentType = Export(new SharePointExportAction(_test.Db, null, m.User), m, c.Invoice, 32, columns: true);
            var (documents, archive) = Seed.LibraryFolder(_test.Db, m, "Documents", "Archive");
            var library = Export(new SharePointExportAction(_test.Db, null, m.User), m, documents, 33);

            Assert.Equal(("200", "200", "200"), (list.StatusCode, contentType.StatusCode, library.StatusCode));
            var logs = new AppExportLogRepository(_test.Db).GetAll().ToList();
            string id = Assert.Single(logs, l => l.ItemIdChild == c.Invoice && l.ItemIdService == c.ContentTypeManagement).ResponseData;
            // The property's log row is keyed by MetaitemPropertyId and holds the column's
            // internal name.
            Assert.Equal("Owner", Assert.Single(logs, l => l.MetaitemPropertyId == c.Owner).ResponseData);
            using var context = new ClientContext(SiteUrl);
            var invoice = context.Web.ContentTypes.GetById(id);
            var apps = ReadList(context, new Guid(logs.Single(l => l.ItemIdChild == m.AppsList).ResponseData));
            context.Load(invoice);
            context.Load(invoice.Fields);
            context.Load(apps.ContentTypes);
            context.Load(context.Site.RootWeb.Fields);
            context.ExecuteQuery();
            Assert.Equal(("Invoice", "Provisioned"), (invoice.Name, invoice.Group));
            Assert.StartsWith("0x01", id);
            // The site column must exist in the root web, inside the content type, and the content
            // type must be added to the Apps list.
            Assert.Contains(context.Site.RootWeb.Fields, f => f.InternalName == "Owner");
            Assert.Contains(invoice.Fields, f => f.InternalName == "Owner");
            Assert.Contains(apps.ContentTypes, t => t.Name == "Invoice");
            var documentsLibrary = ReadList(context, new Guid(logs.Single(l => l.ItemIdChild == documents).ResponseData));
            context.Load(documentsLibrary.RootFolder);
            context.ExecuteQuery();
            // The folder's log row holds only its name, so the path is joined onto the library
            // root folder's server-relative URL.
            var archiveFolder = context.Web.GetFolderByServerRelativeUrl(documentsLibrary.RootFolder.ServerRelativeUrl + "/" + Assert.Single(logs, l => l.ItemIdChild == archive).ResponseData);
            context.Load(archiveFolder);
            context.ExecuteQuery();
            Assert.Equal("Archive", archiveFolder.Name);
        }

        [Fact]
        public void ListUnderAPortalTheApplicationNeverExportedIsNotCreated()
        {
            // With portalExported false, the model has no logged site URL for the portal, so the
            // list's parent has no target.
            var m = Seed.ProvisioningModel(_test.Db, SiteUrl, portalExported: false);

            var result = Export(new SharePointExportAction(_test.Db, null, m.User), m, m.AppsList, 23);

            // The export fails with "500", creates no list, writes no log row for the list, and
            // leaves one log file naming the parent "Portal" as the reason.
            Assert.Equal("500", result.StatusCode);
            using var context = new ClientContext(SiteUrl);
            context.Load(context.Web.Lists);
            context.ExecuteQuery();
            Assert.DoesNotContain(context.Web.Lists, l => l.Title == "Apps");
            Assert.DoesNotContain(new AppExportLogRepository(_test.Db).GetAll(), l => l.ItemIdChild == m.AppsList);
            var file = Assert.Single(new ExportLogAction(_test.Db).Get(new SharePointExportLogRequest()).ExportLogs).FilePath;
            Assert.Contains("because Parent : Portal", System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file)));
        }
    }
}
