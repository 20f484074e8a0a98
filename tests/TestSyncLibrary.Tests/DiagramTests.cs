/*
 * Tests DiagramAction against a seeded database. Each test gets a fresh TestDatabase with a
 * process model, a CustomDiagramView view type, the Process items Billing and Payroll, the Role
 * item Clerk, the Step item Invoice under Billing, and a Billing-to-Clerk relation, and deletes it
 * in Dispose. Most tests create a view whose template JSON names a diagram type and maps template
 * properties to meta item ids. They then call Generate, which requests the diagram for that view
 * and a start item and parses its JSON, and check the node, link and property arrays. The other
 * tests cover stored diagrams, versions, templates, palettes and refused requests.
 */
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
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test seeds and owns its
        /// own database, and Dispose removes it afterwards.
        /// </summary>
        private readonly TestDatabase _test = new TestDatabase();
        private readonly Seed.ViewModel _m;
        private readonly int _type;
        /// <summary>
        /// Ids of the items seeded in the constructor; the diagram expectations below are written
        /// in terms of these ids rather than fixed numbers.
        /// </summary>
        private readonly int _billing, _payroll, _clerk, _invoice;

        public DiagramTests()
        {
            var db = _test.Db;
            _m = Seed.ProcessModel(db);
            _type = Seed.ViewTypes(db, _m.Perspective, "CustomDiagramView")["CustomDiagramView"];
            _billing = Seed.PostedItem(db, _m.Process, "Billing");
            _payroll = Seed.PostedItem(db, _m.Process, "Payroll");
            _clerk = Seed.PostedItem(db, _m.Role, "Clerk");
            // The last argument places Invoice under Billing; the hierarchical test expects this
            // as the Billing to Invoice link, and the BPMN tests expect it as Billing's status or
            // activity.
            _invoice = Seed.PostedItem(db, _m.Step, "Invoice", _billing);
            // The only item relation seeded for every test; the architecture link, the matrix
            // ThinX cell and the lane of the BPMN activities all follow from it.
            Seed.Relate(db, _billing, _clerk);
        }

        public void Dispose() => _test.Dispose();

        /// <summary>
        /// Every view made here has the CustomDiagramView type and the Process meta item, and
        /// differs only in its name and template JSON.
        /// </summary>
        private int View(string name, string template) => Seed.NewView(_test.Db, name, _type, _m.Process, template);

        /// <summary>
        /// Builds the values array of a template mapping; for example, Values(5, 7) gives
        /// [{"id":5},{"id":7}].
        /// </summary>
        private static string Values(params int[] ids) => "[" + string.Join(",", ids.Select(i => "{\"id\":" + i + "}")) + "]";

        /// <summary>
        /// Fails the test if the action reports any status message, then returns the root of the
        /// diagram JSON, so callers can read nodes and links straight away.
        /// </summary>
        private JsonElement Generate(int view, int startPoint, bool regenerate = false)
        {
            var response = new DiagramAction(_test.Db, null).Get(new DiagramByViewAndStartPointRequest { ViewId = view, StartPointId = startPoint, Regenerate = regenerate });
            Assert.Null(response.StatusMessage);
            return JsonDocument.Parse(response.Diagram.DiagramJson).RootElement;
        }

        /// <summary>
        /// Nodes that lack the property are skipped rather than failing, so the result can be
        /// shorter than the node array; ToString also turns numbers into text.
        /// </summary>
        private static IEnumerable<string> Texts(JsonElement nodes, string property = "text") =>
            nodes.EnumerateArray().Where(n => n.TryGetProperty(property, out _)).Select(n => n.GetProperty(property).ToString());

        [Fact]
        public void DiagramIsPostedReadChangedAndVersioned()
        {
            var db = _test.Db;
            var diagrams = new DiagramAction(db, null);

            // Post stores the JSON as given, and the following Get and Put calls expect it back
            // unchanged.
            var posted = diagrams.Post(new DiagramPostRequest { Name = "Flows", DiagramJson = "{\"nodes\":[]}" }).Diagram;
            Assert.Equal("{\"nodes\":[]}", diagrams.Get(new DiagramRequest { Id = posted.Id }).Diagram.DiagramJson);
            Assert.Equal("{\"links\":[]}", diagrams.Put(new DiagramPutRequest { Id = posted.Id, DiagramJson = "{\"links\":[]}" }).Diagram.DiagramJson);
            Assert.Equal("{\"links\":[]}", diagrams.Get(new DiagramRequest { Id = posted.Id }).Diagram.DiagramJson);
            // Versions are numbered per diagram: the first CreateNewDiagramVersion call gives 1
            // and the second gives 2, whatever VersionJson holds.
            Assert.Equal(1, diagrams.CreateNewDiagramVersion(new DiagramVersionPostRequest { Id = posted.Id, VersionJson = "{}" }).DiagramVersion.VersionNumber);
            Assert.Equal(2, diagrams.CreateNewDiagramVersion(new DiagramVersionPostRequest { Id = posted.Id, VersionJson = "{}" }).DiagramVersion.VersionNumber);

            // Templates of a type, and the palette items related to template items.
            new DiagramTemplateRepository(db).Add(new Repository.Models.DiagramTemplate { Name = "Swimlanes", DiagramJson = "{}", TypeId = _type });
            // The palette setup is a Pallete meta item related to a Diagram Templates meta item,
            // with a Shapes item related to a Swimlanes template item and a view named Pallete
            // View; the assertion below expects Shapes to be listed with that view's id.
            int system = Seed.MetaItemType(db, "Palette");
            int pallete = Seed.MetaItem(db, "Pallete", system, _m.Perspective);
            int templates = Seed.MetaItem(db, "Diagram Templates", system, _m.Perspective);
            new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = pallete, ToMetaItemId = templates });
            int shapes = Seed.PostedItem(db, pallete, "Shapes");
            Seed.Relate(db, shapes, Seed.PostedItem(db, templates, "Swimlanes"));
            int palleteView = View("Pallete View", "{}");
            var listed = diagrams.GetDiagramTemplates(new DiagramTemplateRequest { TypeId = _type });
            Assert.Equal("Swimlanes", Assert.Single(listed.DiagramTemplates).Name);
            // legenda must be the only palette entry, which is Shapes, because Shapes is the only
            // item related to a template item.
            var legenda = Assert.Single(listed.PallateList);
            Assert.Equal((shapes, "Shapes", palleteView), (legenda.Id, legenda.Name, legenda.ViewId));

            // A palette view lists the items of its legend meta items (pools, lanes) by category.
            int architecture = View("Architecture", "{\"type\":\"ArchitectDiagram\",\"mappings\":[]}");
            // The pool mapping lists the Role meta item and 999, an id with no meta item behind
            // it, and the pallate object points at the architecture view with viewItem 0.
            int paletteOfRoles = View("Roles", "{\"type\":\"ArchitectDiagram\",\"mappings\":[{\"property\":\"pool\",\"values\":" + Values(_m.Role, 999) + "}],\"pallate\":{\"view\":" + architecture + ",\"viewItem\":0}}");
            // Palette items may carry a style (set through ItemAction); its colour colours the node.
            // An item without one, and an unknown meta item, keep the meta item's or mapping's colour.
            new ItemAction(db, null).Put(new ItemStyleRequest { Id = _clerk, Style = "{\"Color\":\"#ff0000\"}" });
            Seed.PostedItem(db, _m.Role, "Auditor");
            // The palette is requested for the Roles view with Billing as the item, and its JSON
            // is read in the same way as a generated diagram.
            var palette = JsonDocument.Parse(diagrams.Get(new PallateViewRequest { ViewId = paletteOfRoles, ItemId = _billing }).Diagram.DiagramJson).RootElement;
            var category = palette.GetProperty("nodes")[0];
            Assert.Equal("Role", category.GetProperty("text").GetString());
            // The Role category is expected to hold both Role items and a node named after the
            // meta item itself, in that order, so index 1 is Clerk, which carries the style
            // colour.
            Assert.Equal(new[] { "Auditor", "Clerk", "Role" }, Texts(category.GetProperty("objects")));
            Assert.Equal("#ff0000", category.GetProperty("objects")[1].GetProperty("color").GetString());
            // The unknown meta item has only its own, nameless category node.
            Assert.Equal(999, palette.GetProperty("nodes")[1].GetProperty("key").GetInt32());
            // The 999 category holds exactly one object, because no items belong to it.
            Assert.Single(palette.GetProperty("nodes")[1].GetProperty("objects").EnumerateArray());
        }

        [Fact]
        public void ArchitectureDiagramKeepsTheDrawnItemsAndLinksTheirRelations()
        {
            // The items mapping names Process and Role, so Billing and Clerk can be drawn on the
            // canvas while Step items such as Invoice cannot.
            int view = View("Architecture", "{\"type\":\"ArchitectDiagram\",\"mappings\":[{\"property\":\"items\",\"values\":" + Values(_m.Process, _m.Role) + "}]}");

            var fresh = Generate(view, _billing);
            // The first generation stores a diagram with no nodes for this view and Billing; the
            // Get below reads back that same stored diagram.
            Assert.Empty(fresh.GetProperty("nodes").EnumerateArray());
            // The meta relations between mapped meta items are offered (once per mapped end).
            var offered = fresh.GetProperty("property").EnumerateArray().Select(r => (r.GetProperty("FromMetaItemId").GetInt32(), r.GetProperty("ToMetaItemId").GetInt32())).Distinct();
            // Distinct folds the repeated pairs, so Single checks that Process to Role is the only
            // meta relation offered.
            Assert.Equal((_m.Process, _m.Role), Assert.Single(offered));

            // The drawn canvas: the two items (info.id is their meta item), one node of an unmapped meta item, and the relation's link.
            var diagram = new DiagramAction(_test.Db, null).Get(new DiagramByViewAndStartPointRequest { ViewId = view, StartPointId = _billing }).Diagram;
            // Invoice's node uses the Step meta item, which is not mapped; the assertions at 608
            // expect it to be dropped when the diagram is generated again.
            string nodes = "{\"nodes\":[" + Node(_billing, "Billing", _m.Process, "leftcenter") + "," + Node(_clerk, "Clerk", _m.Role, "middletop") + "," + Node(_invoice, "Invoice", _m.Step) + "],";
            string drawn = nodes + "\"links\":[{\"from\":\"" + _billing + "\",\"to\":\"" + _clerk + "\",\"info\":{\"type\":\"relation\"}}]}";
            // The relation row's id is looked up so that the generated link's info.id can be
            // compared with it.
            int relationId = new ItemRelationRepository(_test.Db).GetItemRelationsByFromAndToItemIds(new List<int> { _billing }, new List<int> { _clerk }).Single().Id;

            // A relation between two drawn items is linked whether or not the canvas saved its link.
            foreach (string canvas in new[] { drawn, nodes + "\"links\":[]}" })
            {
                // Each pass replaces the stored canvas, so the second pass generates from a canvas
                // whose links array is empty.
                new DiagramAction(_test.Db, null).Put(new DiagramPutRequest { Id = diagram.Id, DiagramJson = canvas });

                var merged = Generate(view, _billing);
                Assert.Equal(new[] { "Billing", "Clerk" }, Texts(merged.GetProperty("nodes")));
                // Named alignments become "x y" spots: left-center is x 0, y 0.5; middle-top is x 0.5, y 0.
                Assert.Equal(new[] { "0 0.5 0 0", "0.5 0 0 0" }, Texts(merged.GetProperty("nodes"), "textAlign"));
                var link = Assert.Single(merged.GetProperty("links").EnumerateArray());
                Assert.Equal((_billing.ToString(), _clerk.ToString(), relationId), (link.GetProperty("from").GetString(), link.GetProperty("to").GetString(), link.GetProperty("info").GetProperty("id").GetInt32()));
            }
        }

        /// <summary>
        /// For example, Node(3, "Clerk", 2, "middletop") gives
        /// {"key":"3","text":"Clerk","textAlign":"middletop","info":{"id":2,"type":"item"}}; the
        /// key is a string and textAlign is left out when null.
        /// </summary>
        private static string Node(int key, string text, int metaItemId, string textAlign = null) => "{\"key\":\"" + key + "\",\"text\":\"" + text + "\"," + (textAlign == null ? "" : "\"textAlign\":\"" + textAlign + "\",") + "\"info\":{\"id\":" + metaItemId + ",\"type\":\"item\"}}";

        [Fact]
        public void HierarchicalDiagramIsTheTreeBelowTheStartItem()
        {
            // Collect is a second Step child of Billing, posted after Invoice.
            int collect = Seed.PostedItem(_test.Db, _m.Step, "Collect", _billing);
            int view = View("Tree", "{\"type\":\"HierarchicalDiagram\",\"mappings\":[{\"property\":\"startPoint\",\"values\":" + Values(_m.Process) + "}]}");

            var json = Generate(view, _billing);

            // The test expects the start item first and then its children in the order they were
            // posted, with one parent-to-child link for each child.
            Assert.Equal(new[] { "Billing", "Invoice", "Collect" }, Texts(json.GetProperty("nodes")));
            Assert.Equal(new[] { $"{_billing}>{_invoice}", $"{_billing}>{collect}" }, json.GetProperty("links").EnumerateArray().Select(l => l.GetProperty("from").GetString() + ">" + l.GetProperty("to").GetString()));
            Assert.Equal("Process", json.GetProperty("properties")[0].GetProperty("name").GetString());
            // Generating the diagram is expected to store exactly one diagram for this view and
            // start item.
            Assert.Single(new DiagramRepository(_test.Db).GetDiagramByViewAndStartPoint(view, _billing));
        }

        [Fact]
        public void MatrixDiagramMarksRelatedRowAndColumnItems()
        {
            // Process items are the rows and Role items are the columns.
            int view = View("Matrix", "{\"type\":\"MatrixDiagram\",\"mappings\":[{\"property\":\"row\",\"values\":" + Values(_m.Process) + "},{\"property\":\"column\",\"values\":" + Values(_m.Role) + "}]}");

            // The matrix puts its cells under "node", not "nodes"; entries without a row are left
            // out, and a cell without text is read as an empty string.
            var cells = Generate(view, _billing).GetProperty("node").EnumerateArray()
                .Where(n => n.TryGetProperty("row", out _))
                .Select(n => (n.GetProperty("row").GetInt32(), n.GetProperty("col").GetInt32(), n.TryGetProperty("text", out var t) ? t.GetString() : "", n.GetProperty("category").GetString())).ToList();

            // In these expectations, headers sit in row 0 or column 0, and items begin at index 2:
            // Clerk is column 2, Billing is row 2 and Payroll is row 3.
            Assert.Contains((0, 2, "Clerk", "Cover"), cells);
            Assert.Contains((2, 0, "Billing", "Cover"), cells);
            Assert.Contains((3, 0, "Payroll", "Cover"), cells);
            // Billing and Clerk are related, so their crossing is expected to be ThinX; Payroll
            // and Clerk are not, so theirs stays Cover.
            Assert.Contains((2, 2, "", "ThinX"), cells);
            Assert.Contains((3, 2, "", "Cover"), cells);
        }

        [Fact]
        public void SequenceDiagramHasAMessagePerChildBetweenItsParticipants()
        {
            var db = _test.Db;
            // From and To are Object-valued properties of Step whose values must be Role items;
            // Post is async and is waited on here.
            int from = new MetaItemPropertyAction(db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = _m.Step, Name = "From", ValueType = "Object", ValueMetaItemId = _m.Role }).GetAwaiter().GetResult().Id;
            int to = new MetaItemPropertyAction(db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = _m.Step, Name = "To", ValueType = "Object", ValueMetaItemId = _m.Role }).GetAwaiter().GetResult().Id;
            int chef = Seed.PostedItem(db, _m.Role, "Chef");
            // Sets the sender and the receiver of one Step child through ItemPropertyAction; the
            // ObjectItems JSON uses "Id" with a capital letter.
            void Message(int step, int sender, int receiver)
            {
                new ItemPropertyAction(db, null).Put(new ItemPropertyPutRequest { ItemId = step, MetaItemPropertyId = from, ObjectItems = "[{\"Id\":" + sender + "}]" });
                new ItemPropertyAction(db, null).Put(new ItemPropertyPutRequest { ItemId = step, MetaItemPropertyId = to, ObjectItems = "[{\"Id\":" + receiver + "}]" });
            }
            Message(_invoice, _clerk, chef);
            // Cook is a new child of Billing, so Billing ends up with three children: Invoice,
            // Cook and Wait.
            Message(Seed.PostedItem(db, _m.Step, "Cook", _billing), chef, _clerk);
            // A child with a sender and no receiver is no message.
            new ItemPropertyAction(db, null).Put(new ItemPropertyPutRequest { ItemId = Seed.PostedItem(db, _m.Step, "Wait", _billing), MetaItemPropertyId = from, ObjectItems = "[{\"Id\":" + _clerk + "}]" });
            int view = View("Sequence", "{\"type\":\"SequenceDiagram\",\"mappings\":[]}");

            var json = Generate(view, _billing);

            // Each message link is read as text:from>to@time; the test expects time 2 for the
            // first message and 4 for the second, and no link for Wait.
            Assert.Equal(new[] { "Invoice:Clerk>Chef@2", "Cook:Chef>Clerk@4" }, json.GetProperty("link").EnumerateArray()
                .Select(l => $"{l.GetProperty("text").GetString()}:{l.GetProperty("from").GetString()}>{l.GetProperty("to").GetString()}@{l.GetProperty("time").GetInt32()}"));
            // Participants are expected in the order they first appear: Clerk sends first, then
            // Chef.
            Assert.Equal(new[] { "Clerk", "Chef" }, Texts(json.GetProperty("node")));
        }

        [Fact]
        public void BpmnDiagramPlacesTheActivitiesOfEachStatusInTheirLanes()
        {
            var db = _test.Db;
            // Task is an Activity meta item whose last argument is Step, and its items are posted
            // under Invoice.
            int task = Seed.MetaItem(db, "Task", Seed.MetaItemType(db, "Activity"), _m.Perspective, _m.Step);
            // The Task-to-Task meta relation allows the Send-to-Check relation, which becomes the
            // only link; the Task-to-Role one puts Send in Clerk's lane.
            new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = task, ToMetaItemId = task });
            new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = task, ToMetaItemId = _m.Role });
            int send = Seed.PostedItem(db, task, "Send", _invoice);
            int check = Seed.PostedItem(db, task, "Check", _invoice);
            Seed.Relate(db, send, check);
            Seed.Relate(db, send, _clerk);
            // The BPMN type classes the generator requires; a task type item related to an activity sets its task type.
            int bpmnType = Seed.MetaItem(db, "BPMNType", Seed.MetaItemType(db, "BPMN"), _m.Perspective);
            int taskType = Seed.MetaItem(db, "BPMNTaskType", Seed.MetaItemType(db, "BPMN task"), _m.Perspective, bpmnType);
            Seed.MetaItem(db, "BPMNSubprocessType", Seed.MetaItemType(db, "BPMN subprocess"), _m.Perspective, bpmnType);
            Seed.MetaItem(db, "BPMNGatewayType", Seed.MetaItemType(db, "BPMN gateway"), _m.Perspective, bpmnType);
            new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = task, ToMetaItemId = taskType });
            int userTask = Seed.PostedItem(db, taskType, "User task", Seed.PostedItem(db, bpmnType, "Types"));
            int taskTypeProperty = new MetaItemPropertyAction(db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = taskType, Name = "TaskType", ValueType = "FreeValue" }).GetAwaiter().GetResult().Id;
            // The TaskType property of User task is "1"; relating Send to User task gives Send the
            // taskType "1", while Check, which has no task type item, gets "0".
            Seed.SetProperty(db, userTask, taskTypeProperty, "1");
            Seed.Relate(db, send, userTask);
            // The process is the pool; its Step children are the status columns, their Task children the activities, Roles the lanes.
            int view = View("Swimlanes", "{\"type\":\"BPMNDiagram2\",\"mappings\":[{\"property\":\"status\",\"values\":" + Values(_m.Step) + "},"
                + "{\"property\":\"activity\",\"values\":" + Values(task) + "},{\"property\":\"lane\",\"values\":" + Values(_m.Role) + "}]}");

            var json = Generate(view, _billing);

            var nodes = json.GetProperty("nodes").EnumerateArray().ToList();
            var activities = nodes.Where(n => n.GetProperty("category").GetString() == "activity").Select(n => (n.GetProperty("text").GetString(), n.GetProperty("group").GetString()));
            // An activity's group is pool-lane-status: Send is in Billing's pool, Clerk's lane and
            // Invoice's column; Check has no role, so its lane part is 0.
            Assert.Equal(new[] { ("Send", $"{_billing}-{_clerk}-{_invoice}"), ("Check", $"{_billing}-0-{_invoice}") }, activities);
            Assert.Equal(new[] { "1", "0" }, nodes.Where(n => n.GetProperty("category").GetString() == "activity").Select(n => n.GetProperty("taskType").GetString()));
            var named = nodes.Where(n => n.TryGetProperty("key", out _) && n.TryGetProperty("text", out _)).Select(n => (n.GetProperty("key").GetString(), n.GetProperty("text").GetString())).ToList();
            // The named nodes are expected to be the pool with key S plus Billing's id, the lane
            // keyed pool-role, and the status keyed pool-step.
            Assert.Contains(($"S{_billing}", "Billing"), named);
            Assert.Contains(($"{_billing}-{_clerk}", "Clerk"), named);
            Assert.Contains(($"{_billing}-{_invoice}", "Invoice"), named);
            var link = Assert.Single(json.GetProperty("links").EnumerateArray());
            Assert.Equal((send.ToString(), check.ToString()), (link.GetProperty("from").GetString(), link.GetProperty("to").GetString()));
        }

        [Fact]
        public void OlderBpmnDiagramPutsTheActivitiesInTheirLanesInTheStartItemPool()
        {
            var db = _test.Db;
            // In the older generator the Step meta item itself is the activity, so a Step-to-Step
            // meta relation lets the Invoice-to-Collect relation become a link.
            new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = _m.Step, ToMetaItemId = _m.Step });
            int collect = Seed.PostedItem(db, _m.Step, "Collect", _billing);
            Seed.Relate(db, _invoice, collect);
            // Relating Invoice to Clerk puts Invoice in Clerk's lane; Collect has no role.
            Seed.Relate(db, _invoice, _clerk);
            int bpmnType = Seed.MetaItem(db, "BPMNType", Seed.MetaItemType(db, "BPMN"), _m.Perspective);
            foreach (string name in new[] { "BPMNTaskType", "BPMNSubprocessType", "BPMNGatewayType" })
                Seed.MetaItem(db, name, Seed.MetaItemType(db, name), _m.Perspective, bpmnType);
            // No pool mapping: the start item is the pool; its Step children are the activities, Roles the lanes.
            int view = View("Process", "{\"type\":\"BPMNDiagram\",\"mappings\":[{\"property\":\"startPoint\",\"value\":" + _m.Process + "},"
                + "{\"property\":\"activity\",\"value\":" + _m.Step + "},{\"property\":\"lane\",\"value\":" + _m.Role + "}]}");

            var json = Generate(view, _billing);

            // An activity without a lane goes into the lane "1" made for it.
            Assert.Equal(new[] { $"{_clerk}:Lane:{_billing}", $"{_invoice}:activity:{_clerk}", $"{collect}:activity:1", $"{_billing}:Pool:", $"1:Lane:{_billing}" }, json.GetProperty("nodes").EnumerateArray()
                .Select(n => n.GetProperty("key").GetString() + ":" + n.GetProperty("category").GetString() + ":" + (n.TryGetProperty("group", out var g) ? g.GetString() : "")));
            // Texts lists only four names for five nodes, so the lane "1" node is expected to have
            // no text.
            Assert.Equal(new[] { "Clerk", "Invoice", "Collect", "Billing" }, Texts(json.GetProperty("nodes")));
            var link = Assert.Single(json.GetProperty("links").EnumerateArray());
            Assert.Equal((_invoice.ToString(), collect.ToString()), (link.GetProperty("from").GetString(), link.GetProperty("to").GetString()));
        }

        [Fact]
        public void EnterprisePerspectiveDiagramGroupsThePerspectivesInTheirEnterprise()
        {
            var db = _test.Db;
            // The Process-to-Step and Step-to-Step meta relations let the item relations Billing
            // to Invoice and Invoice to Collect appear as links.
            new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = _m.Process, ToMetaItemId = _m.Step });
            new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = _m.Step, ToMetaItemId = _m.Step });
            int collect = Seed.PostedItem(db, _m.Step, "Collect", _billing);
            Seed.Relate(db, _invoice, collect);
            Seed.Relate(db, _billing, _invoice);
            int view = View("Enterprise", "{\"type\":\"EPDiagram\",\"mappings\":[{\"property\":\"startPoint\",\"values\":" + Values(_m.Process) + "},{\"property\":\"perspective\",\"values\":" + Values(_m.Step) + "}]}");

            var json = Generate(view, _billing);

            // Billing, the start item, is the Enterprise node; the Step items are SimpleNode
            // perspectives grouped under Billing's id.
            Assert.Equal(new[] { "Billing:Enterprise:", "Invoice:SimpleNode:" + _billing, "Collect:SimpleNode:" + _billing }, json.GetProperty("nodes").EnumerateArray()
                .Select(n => n.GetProperty("text").GetString() + ":" + n.GetProperty("category").GetString() + ":" + (n.TryGetProperty("group", out var g) ? g.GetString() : "")));
            // The test expects Invoice>Collect before Billing>Invoice, which is not the order in
            // which the relations were made.
            Assert.Equal(new[] { $"{_invoice}>{collect}", $"{_billing}>{_invoice}" }, json.GetProperty("links").EnumerateArray().Select(l => l.GetProperty("from").GetString() + ">" + l.GetProperty("to").GetString()));
            // content[1] is expected to name the perspective meta item Step.
            Assert.Equal("Step", json.GetProperty("content")[1].GetProperty("name").GetString());
        }

        [Fact]
        public void BadDiagramRequestsAreRefusedOrLeaveTheDiagramAsItWas()
        {
            var diagrams = new DiagramAction(_test.Db, null);
            int tree = View("Tree", "{\"type\":\"HierarchicalDiagram\",\"mappings\":[]}");

            // An unknown view id and an unknown start item id are each refused with status code
            // "400"; adding 100 to a seeded id gives an id no row has in this fresh database.
            Assert.Equal("400", diagrams.Get(new DiagramByViewAndStartPointRequest { ViewId = tree + 100, StartPointId = _billing }).StatusCode);
            Assert.Equal("400", diagrams.Get(new DiagramByViewAndStartPointRequest { ViewId = tree, StartPointId = _billing + 100 }).StatusCode);
            // An unknown diagram id gives the RecordNotFound resource message, formatted with
            // "Diagram".
            Assert.Equal(string.Format(Resources.Resources.Resource.RecordNotFound, "Diagram"), diagrams.Put(new DiagramPutRequest { Id = 999, DiagramJson = "{}" }).StatusMessage);

            // A hierarchical diagram saved with another item first is not stored.
            var stored = Generate(tree, _billing);
            int id = new DiagramRepository(_test.Db).GetDiagramByViewAndStartPoint(tree, _billing).Single().Id;
            string moved = "{\"diagramType\":\"HierarchicalDiagram\",\"nodes\":[{\"key\":\"" + _invoice + "\"}],\"links\":[]}";
            // The moved canvas has Invoice as its first node instead of Billing, the start item;
            // Put answers with diagram JSON that differs from what was sent.
            Assert.NotEqual(moved, diagrams.Put(new DiagramPutRequest { Id = id, DiagramJson = moved }).Diagram.DiagramJson);

            // A template of a type no generator knows gives an empty diagram with no type.
            var unknown = Generate(View("Other", "{\"type\":\"Gantt\",\"mappings\":[]}"), _billing);
            // Gantt is a type no generator handles, so the test expects an empty diagramType and a
            // node array of length 0.
            Assert.Equal(("", 0), (unknown.GetProperty("diagramType").GetString(), unknown.GetProperty("nodes").GetArrayLength()));
        }
    }
}
