// SyncTool's jobs on the stand-ins: a tenant database on the SQL Server stand-in, built as
// SyncTool.GetDataBaseConnection builds it, and the in-memory SharePoint.
using System.Reflection;
using ExportActions;
using Microsoft.SharePoint.Client;
using SharePointStandIn;
using TestSyncLibrary;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.SharePointSyncAction;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Mappers;
using TestSyncLibrary.DapperExtensions.Sql;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Stubs.SqlServer;

// Seeds a tenant database with meta items, two items under a "List" meta item and a view over
// them, then runs four action calls against that data and prints what each returns or writes. It
// then has SyncTool build a SharePoint list from a CSV file and prints the list's fields. Every
// action shares the one `db` connection and the temporary directory `dir`, so seeding must come
// before jobs 1-4, and `dir` is removed only after the last job.
using var standIn = new SqlServerStandIn();
var db = new Database(standIn.OpenConnection(), new SqlGenerator(new DapperExtensionsConfiguration(typeof(AutoClassMapper<>), new List<Assembly>(), new SqlServerDialect())), true);
string dir = Directory.CreateTempSubdirectory("example").FullName;

// The model: meta items (no action creates them), two items and a view over them through the actions.
const string live = "[{\"Status\":1,\"Date\":\"2024-01-01\",\"UserId\":1}]";
int MetaItem(string name)
{
    // The meta item, its word and the link row are added in that order, because the link row needs
    // both new ids.
    int id = new MetaItemRepository(db).Add(new MetaItem { Status = live, Style = "{}" }).Id;
    int wordId = new WordRepository(db).Add(new Word { Value = name, LanguageCulture = "en-US" }).Id;
    new MetaItemWordRepository(db).Add(new MetaItemWord { MetaItemId = id, WordId = wordId, WordPurpose = 1, Status = live });
    return id;
}
// Every item made here gets Sequence 1.
int Item(int metaItemId, string name) => new ItemAction(db, null, 1).Post(new ItemPostRequest { MetaItemId = metaItemId, Name = name, Sequence = 1 }).Id;
int listId = MetaItem("List");
int alpha = Item(listId, "Alpha"), beta = Item(listId, "Beta");
MetaItem("Views");
string viewJson = "{\"Id\":" + listId + ",\"Name\":\"List\",\"FetchType\":\"MetaItem\",\"ViewProperties\":[{\"Id\":-1,\"Name\":\"Name\",\"DisplayName\":\"Name\",\"Sequence\":1},"
    + "{\"Id\":-2,\"Name\":\"ItemId\",\"DisplayName\":\"ItemId\",\"Sequence\":2}]}";
// The view's type is an item named "CustomGridView" under a new "View Type" meta item, and the
// view starts at the "List" meta item.
new ViewAction(db, null).Post(new ViewPostRequest { Name = "Lists", TypeId = Item(MetaItem("View Type"), "CustomGridView"), StartPointMetaItemId = listId, ViewJSON = viewJson });

// Jobs 1-4: the action calls that SyncTool.GetViewTest, GetItemName, GetView and GetStartPointItems make.
string filter = new SharePointSyncAction(db, null, 0).GetViewDataByViewNameAndStartPoint(beta, "Lists", "Portal", "job1", "tenant", dir);
// The action writes its file under dir/tenant, named after the item id; for a beta of 2 the file
// is Portal-2-job1.txt.
Console.WriteLine($"1. filter: {filter}\nPortal-{beta}-job1.txt:\n{System.IO.File.ReadAllText(Path.Combine(dir, "tenant", $"Portal-{beta}-job1.txt"))}");
Console.WriteLine($"2. item {alpha}: {new ItemAction(db, null).Get(alpha)}");
new SharePointViewExportAction(db, null).GetView("Portal", "Lists", "job3", "tenant", dir);
Console.WriteLine($"3. Portal-job3.txt:\n{System.IO.File.ReadAllText(Path.Combine(dir, "tenant", "Portal-job3.txt"))}");
var items = new ItemAction(db, null).Get(new ItemListByMetaItemRequest { Id = listId }, "").Items;
Console.WriteLine("4. items: " + string.Join(", ", items.Select(i => $"{i.Id} {i.Name}")));

// Job 5 through SyncTool itself, on the in-memory SharePoint.
string site = SharePointFarm.AddSite("https://contoso.sharepoint.com/sites/portal");
string csv = Path.Combine(dir, "Employees.csv");
// The file uses semicolons between columns, with a header row and one data row.
System.IO.File.WriteAllText(csv, "Full Name;DepartmentID\nAnn;7\n");
Console.WriteLine("5.");
new SyncTool().CreateSharePointList(site, csv);
using var context = new ClientContext(site);
var fields = context.Web.Lists.GetByTitle("Employees").Fields;
// CSOM fills the field collection only when ExecuteQuery runs after Load, so both calls must come
// before the fields are read.
context.Load(fields);
context.ExecuteQuery();
Console.WriteLine("   fields: " + string.Join(", ", fields.Select(f => $"{f.Title} ({f.FieldTypeKind})")));
Directory.Delete(dir, true);
