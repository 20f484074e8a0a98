/*
 * Builds an enterprise perspective, a "List" meta item holding the items "Alpha" and "Beta", and a
 * "Lists" view over that meta item, then calls the actions SyncTool uses and checks the filter
 * strings, names and export files they produce. Each test gets its own database and temporary
 * directory, and Dispose removes both. The SharePoint tests reset the in-memory farm first because
 * its state is shared across the process and the "SharePoint" collection runs them one at a time.
 */
using ExportActions;
using Microsoft.SharePoint.Client;
using SharePointStandIn;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.SharePointSyncAction;
using TestSyncLibrary.Common;
using TestSyncLibrary.Repository;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// SyncTool's jobs: the action calls that SyncTool makes, on a database built as
    /// SyncTool.GetDataBaseConnection builds it (on the SQL Server stand-in); the SharePoint list
    /// through SyncTool itself on the in-memory SharePoint.
    /// </summary>
    [Collection("SharePoint")]
    public class SyncToolJobTests : IDisposable
    {
        private readonly TestDatabase _test = new TestDatabase();
        /// <summary>
        /// Export files land here under a tenant subfolder such as "t1"; Dispose deletes the whole
        /// tree recursively.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("synctool").FullName;
        private readonly int _enterprisePerspectiveId;
        private readonly int _listMetaItemId;
        /// <summary>
        /// Ids of "Alpha" and "Beta", in the order they were posted, so index 1 is "Beta".
        /// </summary>
        private readonly int[] _itemIds;

        public SyncToolJobTests()
        {
            // The perspective comes first: the meta item, the items and the view all need its id
            // or the meta item's id.
            _enterprisePerspectiveId = Seed.EnterprisePerspective(_test.Db, "Acme", "Portal", out _);
            _listMetaItemId = Seed.MetaItem(_test.Db, "List", Seed.MetaItemType(_test.Db, "Object"), _enterprisePerspectiveId);
            _itemIds = Seed.Items(_test.Db, _listMetaItemId, "Alpha", "Beta");
            // The view is looked up by this name "Lists" together with the perspective name
            // "Portal".
            Seed.View(_test.Db, "Lists", _listMetaItemId, _enterprisePerspectiveId);
        }

        public void Dispose()
        {
            _test.Dispose();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ViewRowsOfOneStartPointGoToAFile()
        {
            // Takes "Beta" as the start point; the returned string is the CAML filter and the rows
            // go to a file.
            string filter = new SharePointSyncAction(_test.Db, null, 0).GetViewDataByViewNameAndStartPoint(_itemIds[1], "Lists", "Portal", "job1", "t1", _dir);

            // The expected filter holds this same ItemId equality twice inside the And.
            string eq = $"<Eq><FieldRef Name='ItemId'/><Value Type='Text'>{_itemIds[1]}</Value></Eq>";
            Assert.Equal($"<View><Query><Where><And>{eq}{eq}</And></Where></Query><RowLimit>1000</RowLimit></View>", filter);
            // The file name is perspective, start item id and job name, e.g.
            // "Portal-<BetaId>-job1.txt", under the tenant folder.
            var lines = System.IO.File.ReadAllLines(Path.Combine(_dir, "t1", $"Portal-{_itemIds[1]}-job1.txt"));
            // A header row of the view's column names, then one row per item, with fields
            // separated by semicolons.
            Assert.Equal(new[] { "Name;ItemId", $"Beta;{_itemIds[1]}" }, lines);
        }

        [Fact]
        public void ItemNameById()
        {
            Assert.Equal("Alpha", new ItemAction(_test.Db, (MongoDatabase)null).Get(_itemIds[0]));
        }

        [Fact]
        public void WholeViewGoesToAFile()
        {
            new SharePointViewExportAction(_test.Db, null).GetView("Portal", "Lists", "job3", "t1", _dir);

            // Without a start point, the file name holds no item id: "Portal-job3.txt".
            var lines = System.IO.File.ReadAllLines(Path.Combine(_dir, "t1", "Portal-job3.txt"));
            Assert.Equal(new[] { "Name;ItemId", $"Alpha;{_itemIds[0]}", $"Beta;{_itemIds[1]}" }, lines);
        }

        [Fact]
        public void StartPointItemsAreTheLiveItemsOfTheMetaItem()
        {
            // "Gamma" belongs to another meta item and "Delta" gets the Deleted status, so neither
            // may be listed.
            int otherId = Seed.MetaItem(_test.Db, "Other", Seed.MetaItemType(_test.Db, "Other"), _enterprisePerspectiveId);
            Seed.Items(_test.Db, otherId, "Gamma");
            var items = new ItemRepository(_test.Db);
            var deleted = items.GetById(Seed.Items(_test.Db, _listMetaItemId, "Delta")[0]);
            deleted.Status = Seed.Deleted;
            items.Update(deleted);

            var response = new ItemAction(_test.Db, (MongoDatabase)null).Get(new ItemListByMetaItemRequest { Id = _listMetaItemId, IncludeChildItems = false, IncludeItemHeirarchy = false }, "");

            Assert.Equal("200", response.StatusCode);
            // Sorted before comparing so that the order of the response does not matter.
            Assert.Equal(new[] { "Alpha", "Beta" }, response.Items.Select(i => i.Name).OrderBy(n => n));
        }

        [Fact]
        public void SharePointListFromCsvHeader()
        {
            SharePointFarm.Reset();
            string site = SharePointFarm.AddSite("https://contoso.sharepoint.com/sites/sync");
            string csv = Path.Combine(_dir, "Employees.csv");
            // The expected field types are Text for "Full Name" and Number for "DepartmentID",
            // given the one data row "Ann;7".
            System.IO.File.WriteAllText(csv, "Full Name;DepartmentID\nAnn;7\n");

            new SyncTool().CreateSharePointList(site, csv);

            using var ctx = new ClientContext(site);
            var fields = ctx.Web.Lists.GetByTitle("Employees").Fields;
            ctx.Load(fields);
            ctx.ExecuteQuery();
            Assert.Equal(FieldType.Text, fields.Single(f => f.Title == "Full Name").FieldTypeKind);
            Assert.Equal(FieldType.Number, fields.Single(f => f.Title == "DepartmentID").FieldTypeKind);
        }

        [Fact]
        public void UnknownInputsEndInTheCodesOwnHandling()
        {
            // An unknown view: the action indexes an empty list (SyncTool.GetViewTest catches it and returns "").
            Assert.Throws<ArgumentOutOfRangeException>(() => new SharePointSyncAction(_test.Db, null, 0).GetViewDataByViewNameAndStartPoint(_itemIds[0], "No such view", "Portal", "job1", "t1", _dir));
            // An unknown item id gives an empty name.
            Assert.Equal("", new ItemAction(_test.Db, (MongoDatabase)null).Get(_itemIds[1] + 100));
            // A CSV file without a header line ends in the code's message.
            SharePointFarm.Reset();
            string site = SharePointFarm.AddSite("https://contoso.sharepoint.com/sites/sync");
            string csv = Path.Combine(_dir, "Empty.csv");
            // The file holds only a newline, so it has no header line.
            System.IO.File.WriteAllText(csv, "\n");
            var output = new StringWriter();
            // Restored in finally so that console output stays redirected only for this call, even
            // if it throws.
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                new SyncTool().CreateSharePointList(site, csv);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("CSV file does not contain headers.", output.ToString());
        }
    }
}
