/*
 * Runs the repositories against a fresh test database for each test. xUnit builds a new instance
 * of this class per test and calls Dispose afterwards, so no rows carry over from one fact to the
 * next. Each test adds rows through a repository's Add, then reads them back through queries,
 * field predicates or RunInTransaction. The last test checks that the T-SQL forms the repositories
 * send (TOP, ISNULL, + joining text, IF ... ELSE) run and return the expected rows.
 */
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// The data layer through the repositories, as the actions call them, on the SQL Server stand-in.
    /// </summary>
    public class DataLayerTests : IDisposable
    {
        /// <summary>
        /// Status is stored as a JSON array of state entries. QueriesLeaveOutSoftDeletedRows shows
        /// that a row whose entry has Status 4 is left out of the queries, while Status 1 is kept.
        /// </summary>
        private const string Live = "[{\"Status\":1,\"Date\":\"2024-01-01\",\"UserId\":1}]";
        private const string Deleted = "[{\"Status\":4,\"Date\":\"2024-01-02\",\"UserId\":1}]";
        /// <summary>
        /// Built once per test instance, and released by Dispose below when xUnit finishes the
        /// test.
        /// </summary>
        private readonly TestDatabase _test = new TestDatabase();

        public void Dispose() => _test.Dispose();

        [Fact]
        public void AddedRowsComeBackByIdWithTheirIds()
        {
            var words = new WordRepository(_test.Db);
            var apple = new Word { Value = "Apple", LanguageCulture = "en-US" };
            // Add returns the very object it was given, with Id filled in from the insert;
            // Assert.Same and the Id comparison below check both.
            var added = words.Add(apple);
            var pear = words.Add(new Word { Value = "Pear" });

            Assert.Same(apple, added);
            // Ids come from an increasing key, so the second insert gets a larger id than the
            // first.
            Assert.True(apple.Id > 0 && pear.Id > apple.Id);
            Assert.Equal("Apple", words.GetById(apple.Id).Value);
            // GetAllWords sends "@ids" with a parameter named "Ids".
            Assert.Equal(new[] { "Apple", "Pear" }, words.GetAllWords(new List<int> { apple.Id, pear.Id }).Select(w => w.Value).OrderBy(v => v));
        }

        [Fact]
        public void QueriesLeaveOutSoftDeletedRows()
        {
            var images = new ImageRepository(_test.Db);
            var live = images.Add(new Image { Name = "Logo", URL = "a.png", Status = Live });
            images.Add(new Image { Name = "Logo", URL = "b.png", Status = Deleted });

            // The name is passed in lower case and still finds "Logo", so the comparison ignores
            // case.
            var found = images.GetImageByName("logo").ToList();

            // Both images share the name, and only the one whose status is Live comes back.
            Assert.Equal(live.Id, Assert.Single(found).Id);
        }

        [Fact]
        public void FieldPredicatesFindAndMiss()
        {
            var images = new ImageRepository(_test.Db);
            var image = images.Add(new Image { Name = "Logo", Status = Live });
            var versions = new DiagramVersionRepository(_test.Db);
            versions.Add(new DiagramVersion { DiagramId = 5, VersionNumber = 1 });
            versions.Add(new DiagramVersion { DiagramId = 5, VersionNumber = 2 });

            // Only one image exists, so its id matches and the next id does not.
            Assert.True(images.Exists(Predicates.Field<Image>(x => x.Id, Operator.Eq, image.Id)));
            Assert.False(images.Exists(Predicates.Field<Image>(x => x.Id, Operator.Eq, image.Id + 1)));
            // With versions 1 and 2 stored for diagram 5 the next number is 3; diagram 6 has no
            // versions and gets 1.
            Assert.Equal(3, versions.GetNextVersionNumber(5));
            Assert.Equal(1, versions.GetNextVersionNumber(6));
        }

        [Fact]
        public void RunInTransactionCommitsOrRollsBack()
        {
            var images = new ImageRepository(_test.Db);

            // The body throws after its insert. RunInTransaction lets the exception through and
            // the insert is rolled back, so GetAll then finds nothing.
            Assert.Throws<InvalidOperationException>(() => _test.Db.RunInTransaction(() =>
            {
                images.Add(new Image { Name = "Lost", Status = Live });
                throw new InvalidOperationException("fails after the insert");
            }));
            Assert.Empty(images.GetAll());

            // Without an exception the insert is committed, and it is the only image.
            _test.Db.RunInTransaction(() => images.Add(new Image { Name = "Kept", Status = Live }));
            Assert.Equal("Kept", Assert.Single(images.GetAll()).Name);
        }

        [Fact]
        public void TSqlFormsOfTheRepositoriesRunOnTheStandIn()
        {
            // SELECT TOP 1
            var diagrams = new DiagramRepository(_test.Db);
            // GetDiagram sends SELECT TOP 1, so with two diagrams exactly one comes back: the
            // first one added.
            var first = diagrams.Add(new Diagram { Name = "First" });
            diagrams.Add(new Diagram { Name = "Second" });
            Assert.Equal(first.Id, Assert.Single(diagrams.GetDiagram()).Id);

            // ISNULL(I.Name,''): a deleted item still counts when it has a name.
            var items = new ItemRepository(_test.Db);
            var named = items.Add(new Item { Name = "Named", Status = Deleted });
            var unnamed = items.Add(new Item { Status = Deleted });
            // Each item gets one live property with a word pointing at object item 42. The two
            // items therefore differ only in having a name.
            foreach (var item in new[] { named, unnamed })
            {
                var property = new ItemPropertyRepository(_test.Db).Add(new ItemProperty { ItemId = item.Id, Status = Live });
                new ItemPropertyWordRepository(_test.Db).Add(new ItemPropertyWord { ItemPropertyId = property.Id, Status = Live, ObjectItemId = "{\"Id\":42}" });
            }
            Assert.Equal(named.Id, Assert.Single(items.GetAllObjectItemsByItemId(42)).Id);

            // '{"Id":' + CAST(I.ID AS VARCHAR(10)) + '}' builds text, not a sum.
            var owner = items.Add(new Item { Name = "Owner", Status = Live });
            var holder = items.Add(new Item { Name = "Holder", Status = Live });
            var holderProperty = new ItemPropertyRepository(_test.Db).Add(new ItemProperty { ItemId = holder.Id, Status = Live });
            // ObjectItemId holds the owner's id in the {"Id":n} text form. GetByObjectItem looks
            // the owner up by its name and must return the holder, whose word carries that text.
            new ItemPropertyWordRepository(_test.Db).Add(new ItemPropertyWord { ItemPropertyId = holderProperty.Id, WordPurpose = 4, Status = Live, ObjectItemId = "{\"Id\":" + owner.Id + "}" });
            Assert.Equal(holder.Id, Assert.Single(items.GetByObjectItem("Owner")).Id);

            // IF (SELECT COUNT(1) ...) > 0 SELECT 1 ELSE SELECT 0
            var senses = new EnterprisePerspectiveRepository(_test.Db);
            // Meta item 3 has no link to a perspective yet, so the check is false. Once a live
            // link to a new perspective is added, it is true.
            Assert.False(senses.IsSenseMetaitemExists(3));
            var sense = senses.Add(new EnterprisePerspective { HostEnterpriseId = 1, Status = Live });
            new MetaItemEnterprisePerspectiveRepository(_test.Db).Add(new MetaItemEnterprisePerspective { MetaItemId = 3, EnterprisePerspectiveId = sense.Id, Status = Live });
            Assert.True(senses.IsSenseMetaitemExists(3));
        }
    }
}
