/*
 * Each test seeds an export model into its own TestDatabase and runs one of the export actions or
 * interactive console tools against the SharePoint farm. It then reads the site back through a
 * ClientContext to check the lists, fields, views and rows, and checks the stored export status
 * and log records. The constructor resets the farm and adds the portal site before every test.
 * Because the farm's state is shared by the whole process, the class joins the "SharePoint"
 * collection so these tests never overlap. WithConsole swaps Console input and output so the
 * console tools read scripted answers instead of waiting for a user.
 */
using ExportActions;
using Microsoft.SharePoint.Client;
using SharePointStandIn;
using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Repository;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Export to SharePoint (P14-P18) through the export actions, on the SQL Server stand-in and the
    /// in-memory SharePoint.
    /// </summary>
    [Collection("SharePoint")]
    public class SharePointExportTests : IDisposable
    {
        /// <summary>
        /// The one site the farm holds; the seeds and every ClientContext use this same URL, so the
        /// lists an export creates are found here.
        /// </summary>
        private const string SiteUrl = "https://contoso.sharepoint.test/sites/portal";
        /// <summary>
        /// xUnit builds a new instance of the class for each test and calls Dispose afterwards, so
        /// every test starts from its own database.
        /// </summary>
        private readonly TestDatabase _test = new TestDatabase();

        public SharePointExportTests()
        {
            // Reset has to come before AddSite: without it, lists such as "Apps" left by an
            // earlier test in the same process would still exist and break the "not contains" and
            // row-count asserts.
            SharePointFarm.Reset();
            SharePointFarm.AddSite(SiteUrl, "Portal");
        }

        public void Dispose() => _test.Dispose();

        /// <summary>
        /// Queues loads of the list, its fields and its views, then fetches them in one
        /// ExecuteQuery, the CSOM pattern that has to run before those properties may be read.
        /// </summary>
        private static List ReadList(ClientContext context, string title)
        {
            var list = context.Web.Lists.GetByTitle(title);
            context.Load(list);
            context.Load(list.Fields);
            context.Load(list.Views);
            context.ExecuteQuery();
            return list;
        }

        /// <summary>
        /// Posts the combined view export of the seeded "Apps" list item under the view name
        /// "Applications". statusId keys the progress record that the test reads back later, so
        /// each test passes its own id (7, 8, 13, 14).
        /// </summary>
        private static SharePointItemExportResponse ExportApps(SharePointViewExportAction export, Seed.ExportModel m, long statusId) =>
            export.Post(new SharePointViewExportRequest { StartPointViewId = m.View, ItemId = m.AppsList, MetaItemId = m.Application, ViewName = "Applications", StatusId = statusId, ModifiedBy = m.User });

        [Fact]
        public void CombinedViewBecomesAListWithItsColumnsViewAndRows()
        {
            var m = Seed.ViewExportModel(_test.Db, SiteUrl);
            var export = new SharePointViewExportAction(_test.Db, null);

            // The plan is fetched with the same StatusId as the Post that follows, so both the
            // plan and the export report progress under id 7, which the status request further
            // down reads.
            var plan = export.Get(new RelatedListCombineViewRequest { ExportListItemId = m.AppsList, StatusId = 7 });
            var result = ExportApps(export, m, 7);

            Assert.Equal("200", plan.StatusCode);
            Assert.Equal("200", result.StatusCode);
            using var context = new ClientContext(SiteUrl);
            var list = ReadList(context, "Apps");
            Assert.Contains(list.Fields, f => f.Title == "Owner");
            Assert.Contains(list.Views, v => v.Title == "Applications");
            var items = list.GetItems(CamlQuery.CreateAllItemsQuery(100));
            context.Load(items);
            context.ExecuteQuery();
            // The titles are sorted before comparing, so the test does not depend on the order the
            // list returns its rows in.
            Assert.Equal(new[] { "Billing", "CRM" }, items.Select(i => (string)i["Title"]).OrderBy(t => t));
            var status = export.Get(new ListViewExportStatusRequest { StatusId = 7 });
            Assert.Equal(100, status.ExportPercentage);
            Assert.True(Assert.Single(status.WebServiceExportResult).ExportSuccessful);
            // Exactly one child export log links the Apps list to the List Management group and
            // the Portal item.
            Assert.Single(new AppExportLogRepository(_test.Db).GetChildExportLog(m.AppsList, m.ListManagement, m.Portal));
        }

        [Fact]
        public void ContentTypeUpdateActionExportsTheCombinedViewTheSameWay()
        {
            var m = Seed.ViewExportModel(_test.Db, SiteUrl);
            var export = new SharePointContentTypeUpdateAction(_test.Db, null);

            // The content type update action takes the same plan-then-post sequence as the view
            // export action, here under status id 9.
            Assert.Equal("200", export.Get(new RelatedListCombineViewRequest { ExportListItemId = m.AppsList, StatusId = 9 }).StatusCode);
            var result = export.Post(new SharePointViewExportRequest { StartPointViewId = m.View, ItemId = m.AppsList, MetaItemId = m.Application, ViewName = "Applications", StatusId = 9, ModifiedBy = m.User });

            Assert.Equal("200", result.StatusCode);
            using var context = new ClientContext(SiteUrl);
            var list = ReadList(context, "Apps");
            var items = list.GetItems(CamlQuery.CreateAllItemsQuery(100));
            context.Load(items);
            context.ExecuteQuery();
            // Both exported rows carry the value "Nobody" in the Owner column, the column the
            // export added to the list.
            Assert.Equal(new[] { "Nobody", "Nobody" }, items.Select(i => (string)i["Owner"]));
            Assert.Equal(100, export.Get(new ListViewExportStatusRequest { StatusId = 9 }).ExportPercentage);
        }

        [Fact]
        public void ProvisioningExportIsPlannedAndItsProgressCleared()
        {
            var m = Seed.ViewExportModel(_test.Db, SiteUrl);
            var export = new SharePointExportAction(_test.Db, null, m.User);

            // The portal item offers one web service application, listed by name and flagged as
            // already exported; its two method groups follow in the order asserted.
            var application = Assert.Single(export.Get(new WebServiceApplicationItemRequest { Id = m.Portal }).Items);
            Assert.Equal(("EvveVo Office365", true), (application.Name, application.Exported));
            Assert.Equal(new[] { "Site Management", "List Management" }, export.Get(new WebmethodGroupItemsRequest { WSApplicationItemId = m.Office365 }).Items.Select(i => i.Name));
            var plan = export.Get(new RelatedItemListByItemIdRequest { Id = m.Portal, StatusId = 11 });
            // The plan has one entry for the portal and one for the Apps list under it, named
            // "child->parent" in BelongsTo.
            Assert.Equal(new[] { "Portal", "Apps->Portal" }, plan.Items.Select(i => i.BelongsTo));

            var status = export.Get(new SharePointItemExportStatusRequest { StatusId = 11 });
            // Planning alone puts the progress at 1 percent with two pending results; the clear
            // request then empties the results kept under status id 11.
            Assert.Equal(1, status.ExportPercentage);
            Assert.Equal(2, status.WebServiceExportResult.Count);
            export.Post(new ClearItemExportStatusCacheRequest { StatusId = 11 });
            Assert.Empty(export.Get(new SharePointItemExportStatusRequest { StatusId = 11 }).WebServiceExportResult);
        }

        [Fact]
        public void ExportLogsAreListedAndDeletedWithTheirFiles()
        {
            var m = Seed.ViewExportModel(_test.Db, SiteUrl);
            ExportApps(new SharePointViewExportAction(_test.Db, null), m, 8);
            var logs = new ExportLogAction(_test.Db);

            var log = Assert.Single(logs.Get(new SharePointExportLogRequest()).ExportLogs);
            // FilePath is relative, so the file is found under AppContext.BaseDirectory.
            string file = Path.Combine(AppContext.BaseDirectory, log.FilePath);
            Assert.Equal("Apps", log.ItemName);
            Assert.True(System.IO.File.Exists(file));
            Assert.Contains("View exported", System.IO.File.ReadAllText(file));

            // ExportLogFiles holds a JSON array of log ids as text, here a single id; deleting the
            // log removes both the row and its file.
            Assert.Equal("200", logs.Delete(new ExportLogListDeleteRequest { ExportLogFiles = "[" + log.Id + "]" }).StatusCode);
            Assert.False(System.IO.File.Exists(file));
            Assert.Empty(logs.Get(new SharePointExportLogRequest()).ExportLogs);
        }

        [Fact]
        public void ViewSyncForOneListWritesTheViewAsCsv()
        {
            var m = Seed.ViewExportModel(_test.Db, SiteUrl);
            // The tool writes to this fixed path named after the list. The file is deleted before
            // the run so the read below proves this run wrote it, and deleted again afterwards so
            // it does not linger.
            string file = @"D:\ToDelete\NewSync\Apps.txt";
            System.IO.File.Delete(file);

            new SharePointViewExportAction(_test.Db, null).SharePointViewSync(SiteUrl, "Apps", "Apps view");

            var lines = System.IO.File.ReadAllLines(file);
            System.IO.File.Delete(file);
            // Semicolon-separated output: a header row of the view's columns, then one row per
            // item.
            Assert.Equal(new[] { "Application;Owner", "Billing;Nobody", "CRM;Nobody" }, lines);
        }

        [Fact]
        public void ContentTypeConsoleToolRewritesAStoredIdThatDiffersFromTheSite()
        {
            using var context = new ClientContext(SiteUrl);
            var parent = context.Web.ContentTypes.GetById("0x01");
            // A content type is created on the site as a child of the parent fetched by id, so the
            // site holds a real id for "Invoice".
            var invoice = context.Web.ContentTypes.Add(new ContentTypeCreationInformation { Name = "Invoice", ParentContentType = parent });
            context.Load(invoice);
            context.ExecuteQuery();
            // The seeded log stores an id that differs from the site's. The scripted answers then
            // pass the tool's prompts one line each.
            int logId = Seed.ContentTypeUpdateModel(_test.Db, SiteUrl, "0x0100DEAD");
            WithConsole("portal\ny\nn\n", new SharePointContentTypeUpdateAction(_test.Db, null).SharePointContentTypeUpdate);

            // After the run, the log's ResponseData carries the id the site actually holds for
            // "Invoice".
            Assert.Equal(invoice.Id.StringValue, new AppExportLogRepository(_test.Db).GetById(logId).ResponseData);
        }

        /// <summary>
        /// Swaps Console.In for the scripted answers, one per line, and Console.Out for a
        /// StringWriter that swallows the prompts. The finally block restores both even when run
        /// throws, because Console is process-wide and later tests would otherwise read from the
        /// used-up reader.
        /// </summary>
        private static void WithConsole(string answers, Action run)
        {
            var (input, output) = (Console.In, Console.Out);
            Console.SetIn(new StringReader(answers));
            Console.SetOut(new StringWriter());
            try
            {
                run();
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
        }

        [Fact]
        public void ViewSyncConsoleToolReplacesTheListItemsByTheViewRows()
        {
            var m = Seed.ViewExportModel(_test.Db, SiteUrl);
            var export = new SharePointViewExportAction(_test.Db, null);
            // A first export creates the list with its two rows. The sync model and the extra item
            // "HR" are added only afterwards, so the sync has something new to bring over.
            ExportApps(export, m, 13);
            Seed.ViewSyncModel(_test.Db, m);
            new ItemAction(_test.Db, null, 1).Post(new ItemPostRequest { MetaItemId = m.Application, Name = "HR" });

            WithConsole("portal\nY\nN\n\n", export.SharePointViewSync);

            using var context = new ClientContext(SiteUrl);
            var items = ReadList(context, "Apps").GetItems(CamlQuery.CreateAllItemsQuery(100));
            context.Load(items);
            context.ExecuteQuery();
            Assert.Equal(new[] { "Billing", "CRM", "HR" }, items.Select(i => (string)i["Title"]).OrderBy(t => t));
            // All three rows have ids above the first export's two, showing that the sync deleted
            // the old rows and added every view row again rather than updating them.
            Assert.True(items.All(i => i.Id > 2));
        }

        [Fact]
        public void ExportMistakesAreRefusedOrSkipped()
        {
            var m = Seed.ViewExportModel(_test.Db, SiteUrl);
            var viewExport = new SharePointViewExportAction(_test.Db, null);

            // No start point chosen, no relation tree for the list's view, a portal name that is not exported.
            Assert.Equal("500", new SharePointExportAction(_test.Db, null, m.User).Post(new SharePointItemExportRequest { ApplicationIds = new List<int> { m.Office365 }, ModifiedBy = m.User }).StatusCode);
            Assert.Equal("500", viewExport.Get(new RelatedListCombineViewRequest { ExportListItemId = m.User, StatusId = 14 }).StatusCode);
            // The console sync gets a portal name that was never exported and ends on the empty
            // answer.
            WithConsole("intranet\n\n", viewExport.SharePointViewSync);
            using var context = new ClientContext(SiteUrl);
            context.Load(context.Web.Lists);
            context.ExecuteQuery();
            // No "Apps" list exists afterwards, showing that the refused sync created nothing on
            // the site.
            Assert.DoesNotContain(context.Web.Lists, l => l.Title == "Apps");
            // Renaming a content type that the site does not hold reports the error.
            var renamed = new TestSyncLibrary.Library.SharePoint.ExportManager(SiteUrl, new TestSyncLibrary.Library.SharePoint.SharePointCredentials("admin", "pw"), new TestSyncLibrary.Common.Dto.ExportDto()).CallCSOMMethod("managecontenttype",
                System.Xml.Linq.XElement.Parse("<ContentType contentTypeId=\"0x0100AA\" PublishToHub=\"No\"><contentTypeProperties><ContentType Group=\"Provisioned\" Name=\"Bill\" /></contentTypeProperties></ContentType>"), SiteUrl, "update");
            // The failed rename comes back as text starting with "<errorcode>" rather than as an
            // exception.
            Assert.StartsWith("<errorcode>", renamed);

            // A log whose file is already gone is still deleted.
            ExportApps(viewExport, m, 14);
            var logs = new ExportLogAction(_test.Db);
            var log = Assert.Single(logs.Get(new SharePointExportLogRequest()).ExportLogs);
            // The log file is removed first, so the Delete below must succeed with the file
            // already missing.
            System.IO.File.Delete(Path.Combine(AppContext.BaseDirectory, log.FilePath));
            Assert.Equal("200", logs.Delete(new ExportLogListDeleteRequest { ExportLogFiles = "[" + log.Id + "]" }).StatusCode);
            Assert.Empty(logs.Get(new SharePointExportLogRequest()).ExportLogs);
        }
    }
}
