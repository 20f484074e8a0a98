using System.Text.Json;
using TestSyncLibrary.Actions.DiagramActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.MetaItemRelationActions;
using TestSyncLibrary.Repository;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Diagrams (P12) through DiagramAction: stored diagrams, templates and palettes, and the
    /// diagram JSON generated from a view's template over items made through their actions.
    /// </summary>
    public class DiagramTests : IDisposable
    {
        private readonly TestDatabase _test = new TestDatabase();
        private readonly Seed.ViewModel _m;
        private readonly int _type;
        private readonly int _billing, _payroll, _clerk, _invoice;

        public DiagramTests()
        {
            var db = _test.Db;
            _m = Seed.ProcessModel(db);
            _type = Seed.ViewTypes(db, _m.Perspective, "CustomDiagramView")["CustomDiagramView"];
            _billing = Seed.NewItem(db, _m.Process, "Billing");
            _payroll = Seed.NewItem(db, _m.Process, "Payroll");
            _clerk = Seed.NewItem(db, _m.Role, "Clerk");
            _invoice = Seed.NewItem(db, _m.Step, "Invoice", _billing);
            Seed.Relate(db, _billing, _clerk);
        }

        public void Dispose() => _test.Dispose();

        private int View(string name, string template) => Seed.NewView(_test.Db, name, _type, _m.Process, template);

        private static string Values(params int[] ids) => "[" + string.Join(",", ids.Select(i => "{\"id\":" + i + "}")) + "]";

        private JsonElement Generate(int view, int startPoint, bool regenerate = false)
        {
            var response = new DiagramAction(_test.Db, null).Get(new DiagramByViewAndStartPointRequest { ViewId = view, StartPointId = startPoint, Regenerate = regenerate });
            Assert.Null(response.StatusMessage);
            return JsonDocument.Parse(response.Diagram.DiagramJson).RootElement;
        }

        private static IEnumerable<string> Texts(JsonElement nodes, string property = "text") =>
            nodes.EnumerateArray().Where(n => n.TryGetProperty(property, out _)).Select(n => n.GetProperty(property).ToString());

        [Fact]
        public void DiagramIsPostedReadChangedAndVersioned()
        {
            var db = _test.Db;
            var diagrams = new DiagramAction(db, null);

            var posted = diagrams.Post(new DiagramPostRequest { Name = "Flows", DiagramJson = "{\"nodes\":[]}" }).Diagram;
            Assert.Equal("{\"nodes\":[]}", diagrams.Get(new DiagramRequest { Id = posted.Id }).Diagram.DiagramJson);
            Assert.Equal("{\"links\":[]}", diagrams.Put(new DiagramPutRequest { Id = posted.Id, DiagramJson = "{\"links\":[]}" }).Diagram.DiagramJson);
            Assert.Equal("{\"links\":[]}", diagrams.Get(new DiagramRequest { Id = posted.Id }).Diagram.DiagramJson);
            Assert.Equal(1, diagrams.CreateNewDiagramVersion(new DiagramVersionPostRequest { Id = posted.Id, VersionJson = "{}" }).DiagramVersion.VersionNumber);
            Assert.Equal(2, diagrams.CreateNewDiagramVersion(new DiagramVersionPostRequest { Id = posted.Id, VersionJson = "{}" }).DiagramVersion.VersionNumber);

            // Templates of a type, and the palette items related to template items.
            new DiagramTemplateRepository(db).Add(new Repository.Models.DiagramTemplate { Name = "Swimlanes", DiagramJson = "{}", TypeId = _type });
            int system = Seed.MetaItemType(db, "Palette");
            int pallete = Seed.MetaItem(db, "Pallete", system, _m.Perspective);
            int templates = Seed.MetaItem(db, "Diagram Templates", system, _m.Perspective);
            new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = pallete, ToMetaItemId = templates });
            int shapes = Seed.NewItem(db, pallete, "Shapes");
            Seed.Relate(db, shapes, Seed.NewItem(db, templates, "Swimlanes"));
            int palleteView = View("Pallete View", "{}");
            var listed = diagrams.GetDiagramTemplates(new DiagramTemplateRequest { TypeId = _type });
            Assert.Equal("Swimlanes", Assert.Single(listed.DiagramTemplates).Name);
            var legenda = Assert.Single(listed.PallateList);
            Assert.Equal((shapes, "Shapes", palleteView), (legenda.Id, legenda.Name, legenda.ViewId));

            // A palette view lists the items of its legend meta items (pools, lanes) by category.
            int architecture = View("Architecture", "{\"type\":\"ArchitectDiagram\",\"mappings\":[]}");
            int paletteOfRoles = View("Roles", "{\"type\":\"ArchitectDiagram\",\"mappings\":[{\"property\":\"pool\",\"values\":" + Values(_m.Role) + "}],\"pallate\":{\"view\":" + architecture + ",\"viewItem\":0}}");
            // Palette items carry a style (set through ItemAction); its colour colours the node.
            new ItemAction(db, null).Put(new ItemStyleRequest { Id = _clerk, Style = "{\"Color\":\"#ff0000\"}" });
            var palette = JsonDocument.Parse(diagrams.Get(new PallateViewRequest { ViewId = paletteOfRoles, ItemId = _billing }).Diagram.DiagramJson).RootElement;
            var category = Assert.Single(palette.GetProperty("nodes").EnumerateArray());
            Assert.Equal("Role", category.GetProperty("text").GetString());
            Assert.Equal(new[] { "Clerk", "Role" }, Texts(category.GetProperty("objects")));
            Assert.Equal("#ff0000", category.GetProperty("objects")[0].GetProperty("color").GetString());
        }

        [Fact]
        public void ArchitectureDiagramKeepsTheDrawnItemsAndLinksTheirRelations()
        {
            int view = View("Architecture", "{\"type\":\"ArchitectDiagram\",\"mappings\":[{\"property\":\"items\",\"values\":" + Values(_m.Process, _m.Role) + "}]}");

            var fresh = Generate(view, _billing);
            Assert.Empty(fresh.GetProperty("nodes").EnumerateArray());
            // The meta relations between mapped meta items are offered (once per mapped end).
            var offered = fresh.GetProperty("property").EnumerateArray().Select(r => (r.GetProperty("FromMetaItemId").GetInt32(), r.GetProperty("ToMetaItemId").GetInt32())).Distinct();
            Assert.Equal((_m.Process, _m.Role), Assert.Single(offered));

            // The drawn canvas: the two items (info.id is their meta item), one node of an unmapped meta item, and the relation's link.
            var diagram = new DiagramAction(_test.Db, null).Get(new DiagramByViewAndStartPointRequest { ViewId = view, StartPointId = _billing }).Diagram;
            string drawn = "{\"nodes\":[" + Node(_billing, "Billing", _m.Process) + "," + Node(_clerk, "Clerk", _m.Role) + "," + Node(_invoice, "Invoice", _m.Step) + "],"
                + "\"links\":[{\"from\":\"" + _billing + "\",\"to\":\"" + _clerk + "\",\"info\":{\"type\":\"relation\"}}]}";
            new DiagramAction(_test.Db, null).Put(new DiagramPutRequest { Id = diagram.Id, DiagramJson = drawn });

            var merged = Generate(view, _billing);
            Assert.Equal(new[] { "Billing", "Clerk" }, Texts(merged.GetProperty("nodes")));
            var link = Assert.Single(merged.GetProperty("links").EnumerateArray());
            int relationId = new ItemRelationRepository(_test.Db).GetItemRelationsByFromAndToItemIds(new List<int> { _billing }, new List<int> { _clerk }).Single().Id;
            Assert.Equal((_billing.ToString(), _clerk.ToString(), relationId), (link.GetProperty("from").GetString(), link.GetProperty("to").GetString(), link.GetProperty("info").GetProperty("id").GetInt32()));
        }

        private static string Node(int key, string text, int metaItemId) => "{\"key\":\"" + key + "\",\"text\":\"" + text + "\",\"info\":{\"id\":" + metaItemId + ",\"type\":\"item\"}}";

        [Fact]
        public void HierarchicalDiagramIsTheTreeBelowTheStartItem()
        {
            int collect = Seed.NewItem(_test.Db, _m.Step, "Collect", _billing);
            int view = View("Tree", "{\"type\":\"HierarchicalDiagram\",\"mappings\":[{\"property\":\"startPoint\",\"values\":" + Values(_m.Process) + "}]}");

            var json = Generate(view, _billing);

            Assert.Equal(new[] { "Billing", "Invoice", "Collect" }, Texts(json.GetProperty("nodes")));
            Assert.Equal(new[] { $"{_billing}>{_invoice}", $"{_billing}>{collect}" }, json.GetProperty("links").EnumerateArray().Select(l => l.GetProperty("from").GetString() + ">" + l.GetProperty("to").GetString()));
            Assert.Equal("Process", json.GetProperty("properties")[0].GetProperty("name").GetString());
            Assert.Single(new DiagramRepository(_test.Db).GetDiagramByViewAndStartPoint(view, _billing));
        }

        [Fact]
        public void MatrixDiagramMarksRelatedRowAndColumnItems()
        {
            int view = View("Matrix", "{\"type\":\"MatrixDiagram\",\"mappings\":[{\"property\":\"row\",\"values\":" + Values(_m.Process) + "},{\"property\":\"column\",\"values\":" + Values(_m.Role) + "}]}");

            var cells = Generate(view, _billing).GetProperty("node").EnumerateArray()
                .Where(n => n.TryGetProperty("row", out _))
                .Select(n => (n.GetProperty("row").GetInt32(), n.GetProperty("col").GetInt32(), n.TryGetProperty("text", out var t) ? t.GetString() : "", n.GetProperty("category").GetString())).ToList();

            Assert.Contains((0, 2, "Clerk", "Cover"), cells);
            Assert.Contains((2, 0, "Billing", "Cover"), cells);
            Assert.Contains((3, 0, "Payroll", "Cover"), cells);
            Assert.Contains((2, 2, "", "ThinX"), cells);
            Assert.Contains((3, 2, "", "Cover"), cells);
        }

        [Fact]
        public void SequenceDiagramHasAMessagePerChildBetweenItsParticipants()
        {
            var db = _test.Db;
            int from = new MetaItemPropertyAction(db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = _m.Step, Name = "From", ValueType = "Object", ValueMetaItemId = _m.Role }).GetAwaiter().GetResult().Id;
            int to = new MetaItemPropertyAction(db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = _m.Step, Name = "To", ValueType = "Object", ValueMetaItemId = _m.Role }).GetAwaiter().GetResult().Id;
            int chef = Seed.NewItem(db, _m.Role, "Chef");
            void Message(int step, int sender, int receiver)
            {
                new ItemPropertyAction(db, null).Put(new ItemPropertyPutRequest { ItemId = step, MetaItemPropertyId = from, ObjectItems = "[{\"Id\":" + sender + "}]" });
                new ItemPropertyAction(db, null).Put(new ItemPropertyPutRequest { ItemId = step, MetaItemPropertyId = to, ObjectItems = "[{\"Id\":" + receiver + "}]" });
            }
            Message(_invoice, _clerk, chef);
            Message(Seed.NewItem(db, _m.Step, "Cook", _billing), chef, _clerk);
            int view = View("Sequence", "{\"type\":\"SequenceDiagram\",\"mappings\":[]}");

            var json = Generate(view, _billing);

            Assert.Equal(new[] { "Invoice:Clerk>Chef@2", "Cook:Chef>Clerk@4" }, json.GetProperty("link").EnumerateArray()
                .Select(l => $"{l.GetProperty("text").GetString()}:{l.GetProperty("from").GetString()}>{l.GetProperty("to").GetString()}@{l.GetProperty("time").GetInt32()}"));
            Assert.Equal(new[] { "Clerk", "Chef" }, Texts(json.GetProperty("node")));
        }
    }
}
