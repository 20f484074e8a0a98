/*
 * Exercises the enterprise-frame actions against a fresh TestDatabase. Each test builds its
 * enterprises and perspectives through the real actions, then checks status codes, messages and
 * read-back values. The Enterprise and Perspective helpers pass every create through Ok, so a
 * refused setup stops the test with the action's own code and message instead of a later zero id.
 * A perspective needs an existing enterprise id, and a meta item needs an enterprise-perspective
 * link row, so setup runs in that order. Deletes come last in each test because they change what
 * later reads return.
 */
using TestSyncLibrary.Actions.BusinessQuestionActions;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.EnterpriseActions;
using TestSyncLibrary.Actions.GeaObjectPropertyActions;
using TestSyncLibrary.Actions.PerspectiveActions;
using TestSyncLibrary.Common.Cache;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Resources.Resources;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// The enterprise frame jobs (P8): enterprises, perspectives, relevant relations between
    /// perspectives, business questions and object properties, each through its own action.
    /// </summary>
    public class EnterpriseFrameTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own TestDatabase, and
        /// Dispose releases it after that test.
        /// </summary>
        private readonly TestDatabase _test = new TestDatabase();

        public void Dispose() => _test.Dispose();

        /// <summary>Asserts a 200 answer, showing the action's message otherwise.</summary>
        private static T Ok<T>(T response) where T : AbstractResponse
        {
            // The code is compared as the string "200". On failure the assertion message joins
            // code and text, as "400: ..." so the action's reason shows in the test output.
            Assert.True(response.StatusCode == "200", response.StatusCode + ": " + response.StatusMessage);
            return response;
        }

        /// <summary>
        /// Creates an enterprise with only a name. Ok fails the test before Id is read, so callers
        /// never receive the id of a refused post.
        /// </summary>
        private int Enterprise(string name) => Ok(new EnterpriseAction(_test.Db, null).Post(new EnterprisePostRequest { Name = name })).Id;

        /// <summary>
        /// The perspective is hosted by the given enterprise; the tests below find that hosting
        /// through the enterprise-perspective rows.
        /// </summary>
        private int Perspective(int enterpriseId, string name) => Ok(new PerspectiveAction(_test.Db, null).Post(new PerspectivePostRequest { Name = name, HostEnterpriseId = enterpriseId })).Id;

        [Fact]
        public void EnterpriseIsCreatedRenamedListedWithItsPerspectivesAndSoftDeleted()
        {
            var action = new EnterpriseAction(_test.Db, null);
            int acme = Ok(action.Post(new EnterprisePostRequest { Name = "Acme", ShortName = "AC", Description = "Makes things" })).Id;
            // Same name in other casing: the check ignores case and answers 400 with the SameName
            // message for "Enterprise".
            var twin = action.Post(new EnterprisePostRequest { Name = "ACME" });
            Assert.Equal(("400", string.Format(Resource.SameName_ValidationMessage, "Enterprise")), (twin.StatusCode, twin.StatusMessage));
            var read = Ok(action.Get(new EnterpriseRequest { Id = acme })).Enterprise;
            // An id 100 past the one just created does not exist in the fresh database, and Get
            // answers 400 rather than an empty 200.
            Assert.Equal("400", action.Get(new EnterpriseRequest { Id = acme + 100 }).StatusCode);
            Assert.Equal(("Acme", "AC", "Makes things"), (read.Name, read.ShortName, read.Description));

            int sales = Perspective(acme, "Sales & Service");
            // The meta item sits on the enterprise's own host row, which has no perspective.
            int perspectiveLink = new EnterprisePerspectiveRepository(_test.Db).GetEnterpriseAsPerRights(acme).Single(ep => ep.PerspectiveId == null).Id;
            // Seeds a meta item type, a meta item on the enterprise's host row and an item under
            // it; the name lookup by item id then has to walk back from the item to Acme.
            int item = Seed.Item(_test.Db, Seed.MetaItem(_test.Db, "Customer", Seed.MetaItemType(_test.Db, "Entity"), perspectiveLink), "Contoso");
            Assert.Equal("Acme", Ok(action.Get(new EnterpriseNameByItemId { ItemId = item })).Name);

            // A new name drops the tenant's cached roles and tasks.
            var cache = new CacheManager(new MemoryCacher());
            // A fresh GUID gives a tenant key that no other test writes, so the missing entry can
            // only be due to this Put.
            string tenant = Guid.NewGuid().ToString();
            cache.Add(string.Format(CacheKeys.RoleTaskKey, tenant), "roles");
            // ShortName and Description are sent again unchanged, so only the name differs from
            // the stored record; TenantId selects whose RoleTaskKey entry is expected to be
            // dropped.
            Ok(action.Put(new EnterprisePutRequest { Id = acme, Name = "Acme Corp", ShortName = "AC", Description = "Makes things", TenantId = tenant }));
            Assert.False(cache.ContainsKey(string.Format(CacheKeys.RoleTaskKey, tenant)));
            // The style is a JSON string and is read back exactly as sent.
            Ok(action.Put(new EnterpriseStyleRequest { Id = acme, Style = "{\"Color\":\"red\"}" }));
            Assert.Equal(("Acme Corp", "{\"Color\":\"red\"}"), (action.Get(new EnterpriseRequest { Id = acme }).Enterprise.Name, action.Get(new EnterpriseRequest { Id = acme }).Enterprise.Style));
            Assert.Contains("Acme Corp", Ok(action.Get(new EnterpriseListRequest())).Enterprises.Select(e => e.Name));
            // Single holds because this database has only Acme, with exactly one perspective; the
            // menu uses the new name.
            var menu = Assert.Single(action.Get(new EnterpriseAndPerspectiveListRequest()).EnterprisePerspectiveList);
            Assert.Equal(("Acme Corp", "Sales & Service"), (menu.EnterpriseName, Assert.Single(menu.Perspectives).Name));

            // An enterprise that still hosts a perspective stays; the HTML message encodes its name.
            var refused = action.Delete(new EnterpriseDeleteRequest { Id = acme });
            // Status 300, not 400, marks this refusal. The perspective name is appended inside a
            // ul/li list with & encoded as &amp;.
            Assert.Equal(("300", Resource.EnterpriseHasPerspectives + "<ul><li>Sales &amp; Service</li></ul>"), (refused.StatusCode, refused.StatusMessage));
            // Deleting the hosted perspective first is what lets the enterprise delete succeed.
            Ok(new PerspectiveAction(_test.Db, null).Delete(new PerspectiveDeleteRequest { Id = sales, EnterpriseId = acme }));
            Ok(action.Delete(new EnterpriseDeleteRequest { Id = acme }));
            // The deleted enterprise drops out of the list even though its row was not removed by
            // the test.
            Assert.DoesNotContain("Acme Corp", action.Get(new EnterpriseListRequest()).Enterprises.Select(e => e.Name));
        }

        [Fact]
        public void PerspectiveIsCreatedReadRenamedStyledAndSoftDeleted()
        {
            int acme = Enterprise("Acme");
            var action = new PerspectiveAction(_test.Db, null);
            int sales = Ok(action.Post(new PerspectivePostRequest { Name = "Sales", ShortName = "S", HostEnterpriseId = acme })).Id;
            int finance = Perspective(acme, "Finance");
            // A perspective that still holds a meta item stays; the HTML message encodes its name.
            int financeLink = new EnterprisePerspectiveRepository(_test.Db).GetListOfEnterprisePerspective(acme, finance).Single().Id;
            Seed.MetaItem(_test.Db, "P&L", Seed.MetaItemType(_test.Db, "Entity"), financeLink);
            // The refused delete leaves Finance in place, as the later lists still show it.
            Assert.Equal(Resource.PerspectiveHasMetaItems + "<ul><li>P&amp;L</li></ul>", action.Delete(new PerspectiveDeleteRequest { Id = finance, EnterpriseId = acme }).StatusMessage);

            var read = Ok(action.Get(new PerspectiveRequest { Id = sales })).Perspective;
            Assert.Equal(("Sales", "S"), (read.Name, read.ShortName));
            // Names come back in alphabetical order, not creation order: Finance before Sales
            // although Sales was created first.
            Assert.Equal(new[] { "Finance", "Sales" }, Ok(action.Get(new PerspectiveListByEnterpriseRequest { Id = acme })).Perspectives.Select(p => p.Name));

            Ok(action.Put(new PerspectivePutRequest { Id = sales, Name = "Marketing", ShortName = "M" }));
            Ok(action.Put(new PerspectiveStyleRequest { Id = sales, Style = "{\"Color\":\"blue\"}" }));
            read = action.Get(new PerspectiveRequest { Id = sales }).Perspective;
            Assert.Equal(("Marketing", "M", "{\"Color\":\"blue\"}"), (read.Name, read.ShortName, read.Style));
            // This list takes the enterprise as OrgId, while the by-enterprise request takes it as
            // Id.
            Assert.Contains("Marketing", Ok(action.Get(new PerspectiveListRequest { OrgId = acme })).Perspectives.Select(p => p.Name));

            // A perspective whose name word is missing is left out; the others are still listed.
            int audit = Perspective(acme, "Audit");
            // Deletes the word row behind Audit's name, found through the perspective's Words;
            // Single fails if the perspective had more than one word.
            new WordRepository(_test.Db).Delete(new WordRepository(_test.Db).GetById(new PerspectiveRepository(_test.Db).GetPerspective(audit).Words.Single().WordId));
            // Audit is skipped rather than failing the whole list, and the order is still by name.
            Assert.Equal(new[] { "Finance", "Marketing" }, Ok(action.Get(new PerspectiveListByEnterpriseRequest { Id = acme })).Perspectives.Select(p => p.Name));

            Ok(action.Delete(new PerspectiveDeleteRequest { Id = sales, EnterpriseId = acme }));
            Assert.Equal(new[] { "Finance" }, action.Get(new PerspectiveListByEnterpriseRequest { Id = acme }).Perspectives.Select(p => p.Name));
            // A second delete of the same id is not treated as a missing record: the answer is
            // RecordAlreadyDeleted naming "Perspective".
            var again = action.Delete(new PerspectiveDeleteRequest { Id = sales, EnterpriseId = acme });
            Assert.Equal(string.Format(Resource.RecordAlreadyDeleted, "Perspective"), again.StatusMessage);
        }

        [Fact]
        public void RelevantRelationLinksTwoPerspectivesUntilDeleted()
        {
            int acme = Enterprise("Acme");
            int sales = Perspective(acme, "Sales");
            int finance = Perspective(acme, "Finance");
            var action = new RelaventRelationAction(_test.Db, null);

            // Post is not passed through Ok here; only the returned relation's positive Id is
            // checked.
            var created = action.Post(new RelaventRelationRequest { FromId = sales, ToId = finance }).PerspectiveRelation;
            Assert.True(created.Id > 0);
            var read = action.Get(new RelaventRelationRequest { FromId = sales, ToId = finance }).PerspectiveRelation;
            // Get by the From/To pair returns the same row with its ends in the order they were
            // posted.
            Assert.Equal((created.Id, sales, finance), (read.Id, read.FromPerspectiveId, read.ToPerspectiveId));
            // Listing by the From side, sales, finds the one relation.
            Assert.Equal(created.Id, Assert.Single(action.Get(new RelaventRelationListRequest { Id = sales }).PerspectiveRelations).Id);
            // A perspective that does not exist cannot be linked.
            Assert.Equal(string.Format(Resource.RecordNotFound, "Perspective"), action.Post(new RelaventRelationRequest { FromId = sales, ToId = finance + 100 }).StatusMessage);

            // Delete is keyed by the same From/To pair, not by the relation id.
            Ok(action.Delete(new RelaventRelationRequest { FromId = sales, ToId = finance }));
            Assert.Empty(action.Get(new RelaventRelationListRequest { Id = sales }).PerspectiveRelations);
        }

        [Fact]
        public void BusinessQuestionIsCreatedReadRenamedStyledAndSoftDeleted()
        {
            int acme = Enterprise("Acme");
            var action = new BusinessQuestionAction(_test.Db, null);
            // The question is posted with an EnterpriseId, yet Get() without arguments lists
            // questions over all enterprises.
            int question = Ok(action.Post(new BusinessQuestionPostRequest { Name = "Who buys?", ShortName = "Buyers", EnterpriseId = acme })).Id;

            var read = Ok(action.Get(new BusinessQuestionRequest { Id = question })).BusinessQuestion;
            Assert.Equal(("Who buys?", "Buyers"), (read.Name, read.ShortName));
            Ok(action.Put(new BusinessQuestionPutRequest { Id = question, Name = "Who pays?", ShortName = "Payers" }));
            Ok(action.Put(new BusinessQuestionStyleRequest { Id = question, Style = "{\"Color\":\"green\"}" }));
            // Single holds because only this one question exists in the database.
            read = Assert.Single(Ok(action.Get()).BusinessQuestions);
            Assert.Equal(("Who pays?", "Payers", "{\"Color\":\"green\"}"), (read.Name, read.ShortName, read.Style));

            Ok(action.Delete(new BusinessQuestionDelRequest { BusinessQuestionId = question }));
            Assert.Empty(action.Get().BusinessQuestions);
            // Unlike perspectives, a second delete of a question answers 400 with RecordNotFound
            // naming "Business Question".
            var again = action.Delete(new BusinessQuestionDelRequest { BusinessQuestionId = question });
            Assert.Equal(("400", string.Format(Resource.RecordNotFound, "Business Question")), (again.StatusCode, again.StatusMessage));
        }

        [Fact]
        public void ObjectPropertyIsCreatedOnAnEnterpriseReadChangedAndDeleted()
        {
            int acme = Enterprise("Acme");
            var action = new GeaObjectPropertyAction(_test.Db, null);
            // A property is scoped by the pair GeaObjectId and SignificantName; Type and Value are
            // stored as strings.
            int size = Ok(action.Post(new GeaObjectPropertyPostRequest { GeaObjectId = acme, SignificantName = "Enterprise", Name = "Size", Type = "Number", Value = "10" })).Id;
            // The same name in other casing on the same object is refused with 400.
            var twin = action.Post(new GeaObjectPropertyPostRequest { GeaObjectId = acme, SignificantName = "Enterprise", Name = "size" });
            Assert.Equal("400", twin.StatusCode);
            // Another enterprise may have a property of the same name.
            int globexSize = Ok(action.Post(new GeaObjectPropertyPostRequest { GeaObjectId = Enterprise("Globex"), SignificantName = "Enterprise", Name = "Size" })).Id;

            var read = Ok(action.Get(new GeaObjectPropertyRequest { Id = size })).GeaObjectProperty;
            Assert.Equal(("Size", "Number", "10", acme, "Enterprise"), (read.Name, read.Type, read.Value, read.GeaObjectId, read.SignificantName));
            // Put sends Type and Value again with the new name, and the list read afterwards shows
            // both changes.
            Ok(action.Put(new GeaObjectPropertyPutRequest { Id = size, Name = "Headcount", Type = "Number", Value = "250" }));
            read = Assert.Single(Ok(action.Get(new GeaObjectPropertyListRequest { Id = acme, SignificantName = "Enterprise" })).GeaObjectProperties);
            Assert.Equal(("Headcount", "250"), (read.Name, read.Value));
            // Renaming Globex's property to Headcount, already used on Acme, succeeds: the name
            // check seen above applies per object.
            Ok(action.Put(new GeaObjectPropertyPutRequest { Id = globexSize, Name = "Headcount" }));

            // Delete takes the plain GeaObjectPropertyRequest with only the Id; the list for Acme
            // is then empty.
            Ok(action.Delete(new GeaObjectPropertyRequest { Id = size }));
            Assert.Empty(action.Get(new GeaObjectPropertyListRequest { Id = acme, SignificantName = "Enterprise" }).GeaObjectProperties);
        }
    }
}
