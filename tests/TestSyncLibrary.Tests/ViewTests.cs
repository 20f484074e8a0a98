/*
 * Exercises views and their exports on a fresh database per test, seeded by Seed.ProcessModel and
 * by view-type items for the four type names. The model's ids in _m are Process, Step, Role, the
 * Owner property and the perspective. A test first builds a view, through ViewAction or
 * Seed.NewView, from a definition naming meta items and properties. It then posts items with their
 * properties and relations, and reads the result back as CSV rows, grid export rows or hierarchy
 * nodes. The ViewAction test changes one view step by step, so each assertion depends on the steps
 * before it. The last test checks how each action answers bad ids, names and definitions.
 */
using ExportActions;
using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.MetaItemRelationActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Actions.ViewDataActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Views (P10) and their tabular export (P11) through ViewAction, ViewDataAction,
    /// ItemAction.Get(ItemByViewRequest) and CustomGridExportAction, on items made through their actions.
    /// </summary>
    public class ViewTests : IDisposable
    {
        private readonly TestDatabase _test = new TestDatabase();
        /// <summary>
        /// Ids of the seeded process model, used as start points and in view definitions.
        /// </summary>
        private readonly Seed.ViewModel _m;
        /// <summary>
        /// Maps each view type name to its item id; the names are passed exactly as looked up
        /// later, spaces included.
        /// </summary>
        private readonly Dictionary<string, int> _types;

        public ViewTests()
        {
            _m = Seed.ProcessModel(_test.Db);
            _types = Seed.ViewTypes(_test.Db, _m.Perspective, "CustomGridView", "HierarchicalView", "Tree View", "Table View");
        }

        public void Dispose() => _test.Dispose();

        [Fact]
        public void ViewIsCreatedReadChangedImportedAndDeleted()
        {
            var db = _test.Db;
            // Views of a type that has a meta item of its name get an item there.
            Seed.MetaItem(db, "CustomGridView", Seed.MetaItemType(db, "Catalogue"), _m.Perspective);
            // One ViewAction is reused for every step, so later assertions see the changes made by
            // earlier ones.
            var views = new ViewAction(db, null);
            // The definition text is kept so the stored definition can be compared with it
            // exactly.
            string json = Seed.ProcessViewJson(_m);

            var created = views.Post(new ViewPostRequest { Name = "Processes", TypeId = _types["CustomGridView"], StartPointMetaItemId = _m.Process, ViewJSON = json });
            Assert.Equal("200", created.StatusCode);
            // MetaItemName is the start point meta item's name, and the definition is returned
            // unchanged.
            Assert.Equal(("Processes", "CustomGridView", json, "Process"), (created.View.Name, created.View.ViewType, created.View.Definiton, created.View.MetaItemName));
            Assert.Equal("Processes", Assert.Single(views.Get(new ViewListRequest { Culture = "en-US" }).Views).Name);
            // Views are grouped by type, so a single group holding the single view is expected.
            Assert.Equal("Processes", Assert.Single(views.Get(new ViewsBasedOnViewTypeRequest { ViewType = "CustomGridView" }).ViewTypes.Single().Views).Name);
            Assert.Equal("Processes", Assert.Single(views.Get(new ViewsBasedOnViewTypeAndMetaItemRequest { ViewType = "CustomGridView", MetaItemId = _m.Process }).ViewTypes.Single().Views).Name);
            var tree = views.Get(new ViewMetaItemRequest { Id = _m.Process }).ViewMetaItem;
            Assert.Contains("Owner", tree.ViewProperties.Select(p => p.Name));
            // The start meta item is filtered out; Role is reached as a link and Step as a child,
            // sorted by name for a stable order.
            Assert.Equal(new[] { ("Role", FetchType.Link), ("Step", FetchType.Child) }, tree.ViewMetaItems.Where(v => v.Id != _m.Process).Select(v => (v.Name, v.FetchType)).OrderBy(n => n.Name));

            Assert.Equal("200", views.Put(new ViewPutRequest { Id = created.Id, Name = "Process list" }).StatusCode);
            Assert.Equal("Process list", views.Get(new ViewRequest { Id = created.Id }).View.Name);
            string diagram = "{\"type\":\"BPMNDiagram\",\"mappings\":[{\"property\":\"startPoint\",\"value\":" + _m.Process + "},{\"property\":\"lane\",\"value\":0}]}";
            // The diagram maps startPoint and lane; the response is "200" yet carries error code
            // 100.
            var insufficient = views.Put(new ViewJSONRequest { Id = created.Id, ViewJSON = diagram });
            Assert.Equal(("200", 100), (insufficient.StatusCode, insufficient.Error.Code));
            // Despite that error the new definition was stored.
            Assert.Equal(diagram, views.Get(new ViewRequest { Id = created.Id }).View.Definiton);
            Assert.Equal("200", views.Put(new SetStartPointForViewPutRequest { Id = created.Id, StartPointId = _m.Role }).StatusCode);
            var moved = views.Get(new ViewRequest { Id = created.Id }).View;
            // Moving the start point clears the stored definition to null.
            Assert.Equal((_m.Role, null), (moved.StartPointMetaItemId, moved.Definiton));
            // The combined definition is the original with the Sequence 2 element deselected.
            string combined = json.Replace("\"Sequence\":2,\"UniqueId\":2,\"IsSelected\":true", "\"Sequence\":2,\"UniqueId\":2,\"IsSelected\":false");
            Assert.Equal("200", views.Post(new CombinedViewJSONRequest { Id = created.Id, ViewJson = combined }).StatusCode);
            var stored = System.Text.Json.JsonSerializer.Deserialize<MetaItemViewDto>(views.Get(new ViewRequest { Id = created.Id }).View.Definiton);
            // After combining, the stored definition keeps only the Process property and the Step
            // meta item.
            Assert.Equal(new[] { "Process" }, stored.ViewProperties.Select(p => p.Name));
            Assert.Equal("Step", Assert.Single(stored.ViewMetaItems).Name);

            // Import resolves the meta item and the view type by name.
            var imported = views.Import(new ViewDto { Name = "Imported", MetaItemName = "Process", ViewType = "HierarchicalView" }, 0);
            Assert.Equal("200", imported.StatusCode);
            // Importing the same name again creates no new view; the response carries the existing
            // one.
            Assert.Equal(imported.Id, views.Import(new ViewDto { Name = "Imported", MetaItemName = "Process", ViewType = "HierarchicalView" }, 0).View.Id);
            Assert.Equal("HierarchicalView", views.Get(new ViewRequest { Id = imported.Id }).View.ViewType);
            // The toolbox groups the views by type; by start meta item, views that are neither tree, table nor custom grid are "Specific View".
            Assert.Equal(new[] { "CustomGridView:Process list", "HierarchicalView:Imported" }, views.Get(new ViewTypesWithViewsRequest { Culture = "en-US" }).ViewTypes.Select(g => g.ViewType + ":" + Assert.Single(g.Views).Name));
            // Tree View and Table View appear even when they are empty; "Process list" is absent
            // because its start point was moved to Role earlier in this test.
            Assert.Equal(new[] { "Tree View:", "Table View:", "Specific View:Imported" }, views.Get(new ViewsBasedonMetaitemRequest { Id = _m.Process }).ViewTypes.Select(g => g.ViewType + ":" + string.Join(",", g.Views.Select(v => v.Name))));
            // The templates of a view type are the "View Templates" items related to its item.
            int templates = Seed.MetaItem(db, "View Templates", Seed.MetaItemType(db, "Template"), _m.Perspective);
            // Relates the "View Type" meta item to View Templates, so template items can be
            // related to view type items.
            new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = new ItemAction(db, null).GeMetatItemIdByName("View Type"), ToMetaItemId = templates });
            Seed.Relate(db, _types["CustomGridView"], Seed.PostedItem(db, templates, "Process grid"));
            var viewTemplates = views.Get(new ViewTemplatesByViewTypeRequest { Id = _types["CustomGridView"] }).ViewTemplates;
            // Name is the view type's own name, and the list holds the one template related to it.
            Assert.Equal(("CustomGridView", "Process grid"), (viewTemplates.Name, Assert.Single(viewTemplates.Templates).Name));

            var confirm = views.Delete(new ConfirmViewDeleteRequest { Id = created.Id });
            // Deleting is only attempted after the confirm call reports it allowed.
            Assert.True(confirm.StatusCode == "200" && confirm.IsViewDeleteAllowed);
            Assert.Equal("200", views.Delete(new ViewDeleteRequest { Id = created.Id }).StatusCode);
            // Only the imported view remains after the delete.
            Assert.Equal("Imported", Assert.Single(views.Get(new ViewListRequest { Culture = "en-US" }).Views).Name);
        }

        [Fact]
        public void ItemsByViewAreTheRowsOfTheView()
        {
            var db = _test.Db;
            // The view starts at Process and uses the same definition as the ViewAction test.
            int view = Seed.NewView(db, "Processes", _types["CustomGridView"], _m.Process, Seed.ProcessViewJson(_m));
            // Billing has owner Alice and two child steps; Payroll has no owner and no steps.
            int billing = Seed.PostedItem(db, _m.Process, "Billing");
            Seed.SetProperty(db, billing, _m.Owner, "Alice");
            Seed.PostedItem(db, _m.Step, "Invoice", billing);
            Seed.PostedItem(db, _m.Step, "Collect", billing);
            Seed.PostedItem(db, _m.Process, "Payroll");

            // IsMetaItem with the Process id asks for rows of every Process item, not of one item.
            var csv = new ItemAction(db, null).Get(new ItemByViewRequest { ViewId = view, Id = _m.Process, IsMetaItem = true, IsCSVExport = true });

            Assert.Equal("200", csv.StatusCode);
            // There is one row per step with the parent's cells repeated, Payroll gets empty
            // cells, and TrimEnd drops the final newline before splitting.
            Assert.Equal(new[] { "Process;Owner;Step", "Billing;Alice;Invoice", "Billing;Alice;Collect", "Payroll;;" }, csv.Data.TrimEnd().Split(Environment.NewLine));
            Assert.Equal(new[] { "Process", "Owner", "Step" }, csv.Columns.Select(c => c.DisplayName));
        }

        [Fact]
        public void HierarchicalViewDataFollowsTheChildItems()
        {
            var db = _test.Db;
            int billing = Seed.PostedItem(db, _m.Process, "Billing");
            int invoice = Seed.PostedItem(db, _m.Step, "Invoice", billing);
            // The definition lists Step with no properties, so the tree follows Billing's child
            // steps.
            int view = Seed.NewView(db, "Tree", _types["HierarchicalView"], _m.Process, Seed.DefinitionJson((_m.Step, new int[0])));

            var data = (ViewDataDto)new ViewDataAction(db, null).Get(new ViewDataRequest { Id = view, ItemId = billing }).objectData;

            // Group holds the parent item's id, 0 for the start item; Invoice's Group equals
            // Billing's id.
            Assert.Equal(new[] { (billing, "Billing", 0), (invoice, "Invoice", billing) }, data.Nodes.Select(n => (n.ItemId, n.NodeDetail.Text, n.Group)));
            // The id must name a view: an item's id that is no view's is refused.
            var refused = new ViewDataAction(db, null).Get(new ViewDataRequest { Id = invoice, ItemId = billing });
            // The message is the RecordNotFound resource filled with "Views".
            Assert.Equal(("400", string.Format(Resources.Resources.Resource.RecordNotFound, "Views")), (refused.StatusCode, refused.StatusMessage));
        }

        [Fact]
        public void GridExportOfAViewFromAStartItem()
        {
            var db = _test.Db;
            int billing = Seed.PostedItem(db, _m.Process, "Billing");
            Seed.SetProperty(db, billing, _m.Owner, "Alice");
            int clerk = Seed.PostedItem(db, _m.Role, "Clerk");
            Seed.Relate(db, billing, clerk);
            // The definition shows Owner on Process and Role with no properties; Billing is
            // related to Clerk.
            int view = Seed.NewView(db, "Grid", _types["CustomGridView"], _m.Process, Seed.DefinitionJson((_m.Process, new[] { _m.Owner }), (_m.Role, new int[0])));

            var csv = new CustomGridExportAction(db, null).Get(new CSVExportRequest { ViewId = view, ViewStartItemId = billing });
            Assert.Equal("200", csv.StatusCode);
            // Header and data cells are quoted, separated by semicolons and end with a trailing
            // separator; the header names carry numeric suffixes.
            Assert.Equal(new[] { "\"Process1\";\"Owner2\";\"Role2\";", "\"Billing\";\"Alice\";\"Clerk\";" }, csv.CustomGridExportResult.TrimEnd().Split(Environment.NewLine));

            var grid = new CustomGridExportAction(db, null).Get(new CustomGridExportRequest { ViewId = view, ViewStartItemId = billing });
            var row = Assert.Single(grid.Items);
            // The grid row holds the single Owner property and the related Clerk as a child.
            Assert.Equal(("Billing", "Alice", "Owner"), (row.Name, row.Properties.Single().Name, row.Properties.Single().SignificantName));
            Assert.Equal("Clerk", Assert.Single(row.ChildItems).Name);
        }

        [Fact]
        public void BadViewRequestsAreRefused()
        {
            var db = _test.Db;
            var views = new ViewAction(db, null);
            int view = Seed.NewView(db, "Processes", _types["CustomGridView"], _m.Process, Seed.ProcessViewJson(_m));

            // The name "Processes" is already taken by a view of another type, and the post is
            // refused with "500".
            Assert.Equal("500", views.Post(new ViewPostRequest { Name = "Processes", TypeId = _types["HierarchicalView"] }).StatusCode);
            // An empty name is refused with "400".
            Assert.Equal("400", views.Post(new ViewPostRequest { Name = "" }).StatusCode);
            // An id with no view behind it is refused with "400".
            Assert.Equal("400", views.Put(new ViewJSONRequest { Id = view + 100, ViewJSON = "{}" }).StatusCode);
            Assert.Equal("View Exists", views.Import(new ViewDto { Name = "Processes", MetaItemName = "Process", ViewType = "HierarchicalView" }, 0).StatusMessage);
            Assert.Equal("MetaItem Not Found", views.Import(new ViewDto { Name = "Other", MetaItemName = "Nowhere", ViewType = "HierarchicalView" }, 0).StatusMessage);
            // A BPMN diagram without a startPoint mapping fails validation with the no_mappings
            // message.
            Assert.Equal(Resources.Resources.Resource.no_mappings, views.validateDiagramView("{\"type\":\"BPMNDiagram\",\"mappings\":[{\"property\":\"pool\",\"value\":0}]}").Message);
            // A hierarchical diagram with no mappings passes, so null is returned.
            Assert.Null(views.validateDiagramView("{\"type\":\"HierarchicalDiagram\",\"mappings\":[]}"));
            // Rows come only for the view's own start point; a view id of 0 exports nothing.
            int role = Seed.PostedItem(db, _m.Role, "Clerk");
            // Clerk is not the view's start point and IsMetaItem is not set, so no CSV data is
            // produced.
            Assert.Null(new ItemAction(db, null).Get(new ItemByViewRequest { ViewId = view, Id = role, IsCSVExport = true }).Data);
            // A view id of 0 gives "404" from the grid export and "400" from the view data
            // request.
            Assert.Equal("404", new CustomGridExportAction(db, null).Get(new CSVExportRequest { ViewId = 0 }).StatusCode);
            Assert.Equal("400", new ViewDataAction(db, null).Get(new ViewDataRequest { Id = 0 }).StatusCode);
        }
    }
}
