/*
 * Exercises the two permission actions against a fresh test database: PermissionItemAction links
 * an item to an employee item, and PermissionMetaItemAction links an item to a meta item. Each
 * test seeds items through Seed and posts single and list create requests. It reads the links back
 * through the by-item, by-employee and by-meta-item queries, then deletes them one at a time and
 * by list. Status codes come back as strings: "200" on success, "400" for a single request on a
 * missing or deleted row, and "500" for a failing list request.
 */
using TestSyncLibrary.Actions.PermissionItemActions;
using TestSyncLibrary.Actions.PermissionMetaItemActions;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Access permissions (P22): item-to-employee and item-to-meta-item links.
    /// </summary>
    public class PermissionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own TestDatabase,
        /// which Dispose releases.
        /// </summary>
        private readonly TestDatabase _test = new TestDatabase();
        /// <summary>
        /// Both link queries filter by this id; in the item test it matches both of Anna's links.
        /// </summary>
        private readonly int _recordTypeId;
        /// <summary>
        /// Filtering by this id in the item test matches nothing; in the meta-item test the list
        /// request grants it.
        /// </summary>
        private readonly int _employeeTypeId;

        public PermissionTests()
        {
            // Both meta items need the perspective id; the out value is not used.
            int ep = Seed.EnterprisePerspective(_test.Db, "Host", "Main", out _);
            int type = Seed.MetaItemType(_test.Db, "Object");
            _recordTypeId = Seed.MetaItem(_test.Db, "Record", type, ep);
            _employeeTypeId = Seed.MetaItem(_test.Db, "Employee", type, ep);
        }

        public void Dispose() => _test.Dispose();

        [Fact]
        public void ItemPermissionsArePostedReadAndDeleted()
        {
            // Every test here passes null as the second constructor argument.
            var action = new PermissionItemAction(_test.Db, null);
            int file = Seed.Item(_test.Db, _recordTypeId, "File A");
            int other = Seed.Item(_test.Db, _recordTypeId, "File B");
            int anna = Seed.Item(_test.Db, _employeeTypeId, "Anna");

            // Posting the same pair twice must succeed both times and return the same Id, so a
            // duplicate create yields the existing link instead of adding a second one.
            var first = action.Post(new PermissionItemCreateRequest { ItemId = file, EmployeeItemId = anna });
            var again = action.Post(new PermissionItemCreateRequest { ItemId = file, EmployeeItemId = anna });
            // RelationArray is a JSON array string; with other = 5 and anna = 7 it reads
            // [{"ItemId":5,"EmployeeItemId":7}].
            var list = action.Post(new PermissionItemListCreateRequest { RelationArray = "[{\"ItemId\":" + other + ",\"EmployeeItemId\":" + anna + "}]" });

            Assert.Equal(("200", "200", "200"), (first.StatusCode, again.StatusCode, list.StatusCode));
            Assert.Equal(first.Id, again.Id);
            // Exactly one link must exist for File A despite the double post, and it carries the
            // resolved item and employee names.
            var byItem = Assert.Single(action.Get(new PermissionItemByItemIdRequest { ItemId = file }).PermissionList);
            Assert.Equal(("File A", "Anna"), (byItem.ItemName, byItem.EmployeeItemName));
            // This result is kept so the Id of the link created by the list request can be found
            // later.
            var byEmployee = action.Get(new PermissionItemByEmployeeItemIdRequest { ItemId = anna }).PermissionList;
            // The names are sorted first because the query's order is not part of the contract
            // being tested.
            Assert.Equal(new[] { "File A", "File B" }, byEmployee.Select(p => p.ItemName).OrderBy(n => n));
            Assert.Equal(2, action.Get(new PermissionItemByEmployeeAndMetaItemIdRequest { ItemId = anna, MetaItemId = _recordTypeId }).PermissionList.Count);
            Assert.Empty(action.Get(new PermissionItemByEmployeeAndMetaItemIdRequest { ItemId = anna, MetaItemId = _employeeTypeId }).PermissionList);

            // A single delete takes the link Id returned by the create.
            Assert.Equal("200", action.Delete(new PermissionItemDeleteRequest { Id = first.Id }).StatusCode);
            int otherId = byEmployee.Single(p => p.ItemId == other).Id;
            // A list delete names links by RelationId, not by item pairs.
            Assert.Equal("200", action.Delete(new PermissionItemDeleteListRequest { RelationArray = "[{\"RelationId\":" + otherId + "}]" }).StatusCode);
            Assert.Empty(action.Get(new PermissionItemByEmployeeItemIdRequest { ItemId = anna }).PermissionList);
        }

        [Fact]
        public void MetaItemPermissionsArePostedReadAndDeleted()
        {
            var action = new PermissionMetaItemAction(_test.Db, null);
            int anna = Seed.Item(_test.Db, _employeeTypeId, "Anna");

            var first = action.Post(new PermissionItemMetaItemCreateRequest { ItemId = anna, MetaItemId = _recordTypeId });
            var again = action.Post(new PermissionItemMetaItemCreateRequest { ItemId = anna, MetaItemId = _recordTypeId });
            // This list request adds the Employee meta item to Anna, so the by-item query returns
            // two meta items.
            var list = action.Post(new PermissionItemMetaItemListCreateRequest { RelationArray = "[{\"ItemId\":" + anna + ",\"MetaItemId\":" + _employeeTypeId + "}]" });

            Assert.Equal(("200", "200", "200"), (first.StatusCode, again.StatusCode, list.StatusCode));
            Assert.Equal(first.Id, again.Id);
            var byItem = action.Get(new PermissionItemMetaItemByItemIdRequest { ItemId = anna }).PermissionList;
            Assert.Equal(new[] { "Employee", "Record" }, byItem.Select(p => p.MetaItemName).OrderBy(n => n));
            // Only the single create targets Record, and its duplicate returned the same Id, so
            // exactly one link is expected.
            var byMetaItem = Assert.Single(action.Get(new PermissionItemMetaItemByMetaItemIdRequest { MetaItemId = _recordTypeId }).PermissionList);
            Assert.Equal("Anna", byMetaItem.ItemName);

            Assert.Equal("200", action.Delete(new PermissionItemMetaItemDeleteRequest { Id = first.Id }).StatusCode);
            // The Id of the list-created link comes from the earlier read, not from the list post
            // response.
            int otherId = byItem.Single(p => p.MetaItemId == _employeeTypeId).Id;
            Assert.Equal("200", action.Delete(new PermissionItemMetaItemDeleteListRequest { RelationArray = "[{\"RelationId\":" + otherId + "}]" }).StatusCode);
            Assert.Empty(action.Get(new PermissionItemMetaItemByItemIdRequest { ItemId = anna }).PermissionList);
        }

        [Fact]
        public void PermissionRequestsOnMissingOrDeletedRowsAreRefused()
        {
            var items = new PermissionItemAction(_test.Db, null);
            var metaItems = new PermissionMetaItemAction(_test.Db, null);
            int anna = Seed.Item(_test.Db, _employeeTypeId, "Anna");
            int file = Seed.Item(_test.Db, _recordTypeId, "File A");

            // anna + 100 is meant to name no item, so the single create is refused with "400".
            Assert.Equal("400", items.Post(new PermissionItemCreateRequest { ItemId = file, EmployeeItemId = anna + 100 }).StatusCode);
            // A list request with EmployeeItemId 0 fails as a whole with "500" rather than "400".
            Assert.Equal("500", items.Post(new PermissionItemListCreateRequest { RelationArray = "[{\"ItemId\":" + file + ",\"EmployeeItemId\":0}]" }).StatusCode);
            Assert.Equal("400", metaItems.Post(new PermissionItemMetaItemCreateRequest { ItemId = anna, MetaItemId = 999 }).StatusCode);

            // A valid link is created and deleted so that both kinds of delete can be tried on a
            // row that is already gone.
            int id = items.Post(new PermissionItemCreateRequest { ItemId = file, EmployeeItemId = anna }).Id;
            items.Delete(new PermissionItemDeleteRequest { Id = id });
            Assert.Equal("400", items.Delete(new PermissionItemDeleteRequest { Id = id }).StatusCode);
            // Deleting the same row through the list request reports "500", where the single
            // delete reported "400".
            Assert.Equal("500", items.Delete(new PermissionItemDeleteListRequest { RelationArray = "[{\"RelationId\":" + id + "}]" }).StatusCode);
        }
    }
}
