/*
 * Builds a fresh database for each test from the constructor, then drives UserAction and
 * UserRoleCategoryPermissionAction against it. The seed data is a host enterprise, the user Anna,
 * the roles IC Administrator and Editor, and a task "Manage users" whose PageUrl object property
 * points at a page item. Anna's permissions and task pages are derived through relations: Anna to
 * IC Administrator, then IC Administrator to Manage users. Results are checked through string
 * status codes and through reading the data back with the same action. xUnit makes a new instance
 * per test method, so every test starts from this seed, and Dispose releases the database
 * afterwards.
 */
using System.Configuration;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.UserActions;
using TestSyncLibrary.Actions.UserRoleCategoryPermissionActions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Users, roles and category permissions (P21), and the licence check in front of user creation.
    /// </summary>
    public class UserTests : IDisposable
    {
        /// <summary>
        /// Owned by this instance and disposed in Dispose, so no data leaks between tests.
        /// </summary>
        private readonly TestDatabase _test = new TestDatabase();
        /// <summary>
        /// Ids of the seeded items, kept for lookups and for comparing results.
        /// </summary>
        private readonly int _users, _anna, _admin, _editor, _manageUsers;

        /// <summary>
        /// A host enterprise with users, roles, tasks and pages: Anna holds the IC Administrator role,
        /// whose task "Manage users" opens the users page.
        /// </summary>
        public UserTests()
        {
            var db = _test.Db;
            // Every seeded meta item below is placed in the perspective whose id is returned here;
            // the out value is not needed.
            int ep = Seed.EnterprisePerspective(db, "Host", "Main", out _);
            // Users is the only meta item seeded through SystemMetaItem; the user lookups find
            // Anna and later Bob under it.
            _users = Seed.SystemMetaItem(db, "Users", Seed.MetaItemType(db, "SystemUser"), ep);
            int roles = Seed.MetaItem(db, "Generic Roles", Seed.MetaItemType(db, "SystemRole"), ep);
            int tasks = Seed.MetaItem(db, "Tasks", Seed.MetaItemType(db, "Task"), ep);
            int pages = Seed.MetaItem(db, "Pages", Seed.MetaItemType(db, "Object"), ep);
            _anna = Seed.Item(db, _users, "Anna");
            _admin = Seed.Item(db, roles, "IC Administrator");
            _editor = Seed.Item(db, roles, "Editor");
            _manageUsers = Seed.Item(db, tasks, "Manage users");
            int page = Seed.Item(db, pages, "./pages/ManageUsersPage");
            // Anna is related to IC Administrator, and IC Administrator to Manage users; the
            // permission and roles-with-tasks results are derived through this chain.
            Seed.Relation(db, _anna, _admin);
            Seed.Relation(db, _admin, _manageUsers);
            // PageUrl is an Object-valued property of Tasks whose values come from Pages; Post
            // returns a task, so Result blocks on it because a constructor cannot await.
            int pageUrl = new MetaItemPropertyAction(db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = tasks, Name = "PageUrl", ValueType = "Object", ValueMetaItemId = pages }).Result.Id;
            // ObjectItems is JSON holding the page's id, e.g. {"Id":7} when page is 7; the task's
            // PageName is later read from this link.
            new ItemPropertyAction(db, null).Put(new ItemPropertyPutRequest { ItemId = _manageUsers, MetaItemPropertyId = pageUrl, ObjectItems = "{\"Id\":" + page + "}" });
        }

        public void Dispose() => _test.Dispose();

        [Fact]
        public void UsersAreFoundListedRenamedAndTheirRoleChoicesCounted()
        {
            // A new action is built per test over this test's database.
            var action = new UserAction(_test.Db, null, "tenant");

            Assert.Equal(_anna, action.Get(new UserRequest { Name = "Anna", TenantId = "t1" }).User.Id);
            Assert.Equal("Anna", Assert.Single(action.Get(new UserListRequest { TenantId = "t1" }).Users).Name);
            var listed = Assert.Single(action.Get(new AllUserListRequest { TenantId = "t1" }).Users);
            // The tuple compares the name and the enterprise name in one assertion.
            Assert.Equal(("Anna", "Host"), (listed.Name, listed.EnterpriseName));

            // The rename keeps the item, so the same id is found under the new name.
            Assert.Equal("200", action.Put(new UserPutRequest { OldName = "Anna", NewName = "Anne", TenantId = "t1" }).StatusCode);
            Assert.Equal(_anna, action.Get(new UserRequest { Name = "Anne", TenantId = "t1" }).User.Id);
            // Renaming a user that does not exist gives "404" rather than an exception.
            Assert.Equal("404", action.Put(new UserPutRequest { OldName = "Nobody", NewName = "X", TenantId = "t1" }).StatusCode);

            // The first selection is not asserted; the second on the same pair still returns
            // "200", so a repeated selection is not refused.
            action.Get(new UserRoleSelectedPostRequest { UserId = _anna, RoleId = _admin });
            Assert.Equal("200", action.Get(new UserRoleSelectedPostRequest { UserId = _anna, RoleId = _admin }).StatusCode);
            // Role id 0 names no role and is answered with "500".
            Assert.Equal("500", action.Get(new UserRoleSelectedPostRequest { UserId = _anna, RoleId = 0 }).StatusCode);
            var roles = action.Get(new UserRolesRequest { Id = _anna, TenantId = "t1" }).Roles;
            // The list also holds a "Favorite" entry ahead of the real role.
            Assert.Equal(new[] { "Favorite", "IC Administrator" }, roles.Select(r => r.Name));
            // SelectedRoleCount is 2 because both selections made above were counted, not merged
            // into one.
            Assert.Equal(("Host", 2), (roles[1].EnterpriseName, roles[1].SelectedRoleCount));
        }

        [Fact]
        public void PermissionsRolesTasksAndDetailsOfUsers()
        {
            var action = new UserAction(_test.Db, null, "tenant");

            var permissions = action.Get(new UserPermissionsRequest { Id = _anna, TenantId = "t1" });
            // ManageUsers is true only through the seeded chain to the Manage users task;
            // ManageTenants is false because nothing grants it.
            Assert.Equal((true, false), (permissions.ManageUsers, permissions.ManageTenants));
            // Without a TenantId the request is answered with "300".
            Assert.Equal("300", action.Get(new UserPermissionsRequest { Id = _anna }).StatusCode);

            var rolesTasks = action.Get(new RolesTasksRequest { TenantId = "t1" }).Roles;
            // Editor has no related task, so its Tasks may be null or empty; the ?. and ?? false
            // accept either.
            Assert.False(rolesTasks.Single(r => r.Id == _editor).Tasks?.Any() ?? false);
            var task = Assert.Single(rolesTasks.Single(r => r.Id == _admin).Tasks);
            // PageName is the last segment of the linked page item's name
            // "./pages/ManageUsersPage".
            Assert.Equal(("Manage users", "ManageUsersPage"), (task.Name, task.PageName));
            Assert.Equal("200", action.Get(new SystemMetaItemByUserRequest { UserId = _anna, TenantId = "t1", MetaItemType = "Task" }).StatusCode);

            // The tenant logins come from the tenant-management database that the caller hands in.
            var logins = new AspNetUserRepository(_test.Db);
            // Anna's login matches the IC user Anna; Zoe's login below matches no IC user.
            logins.Add(new AspNetUsers { Id = "a", TenantId = "t1", Name = "Anna", Email = "anna@example.org" });
            logins.Add(new AspNetUsers { Id = "z", TenantId = "t1", Name = "Zoe", Email = "zoe@example.org" });
            // Here the test database serves as both the tenant database and the tenant-management
            // database.
            action.TenantContext = _test.Db;
            // A user with no role is listed too, with the role columns empty.
            Seed.Item(_test.Db, _users, "Bob");
            // Data is JSON text, so the assertions match field sequences as substrings.
            string data = action.Get(new AllUserDetailsRequest { TenantId = "t1" }).Data;
            // Anna's role stands on her own row; the "Favorite" group header is no role.
            Assert.Contains("\"ICUser\":\"Anna\",\"Enterprise\":\"Host\",\"LoginEmail\":\"anna@example.org\",\"NameInTenant\":\"Anna\",\"Roles\":\"IC Administrator\",\"EnterpriseRole\":\"Host\"", data);
            Assert.DoesNotContain("Favorite", data);
            // Bob has no matching login, so both login columns read "Not linked".
            Assert.Contains("\"ICUser\":\"Bob\",\"Enterprise\":\"Host\",\"LoginEmail\":\"Not linked\",\"NameInTenant\":\"Not linked\",\"Roles\":\"\"", data);
            // Zoe's login has no IC user, so the user and enterprise columns read "Not linked".
            Assert.Contains("\"ICUser\":\"Not linked\",\"Enterprise\":\"Not linked\",\"LoginEmail\":\"zoe@example.org\"", data);
        }

        [Fact]
        public void NoUserIsCreatedWhenTheLicenceCannotBeRead()
        {
            var action = new UserAction(_test.Db, null, "tenant");
            // The test host names no tenant-management database, so the licence cannot be read.
            Assert.Null(ConfigurationManager.ConnectionStrings["TenantMgmtConnection"]);

            // The missing connection string makes creation fail with "500".
            var refused = action.Post(new UserPostRequest { Name = "Bob", TenantId = "t1" });
            // Giving an OrgId does not get round the failed licence read.
            var refusedAgain = action.Post(new UserPostRequest { Name = "Bob", TenantId = "t1", OrgId = 1 });
            // A taken name (in any case) is refused before the licence is read.
            var duplicate = action.Post(new UserPostRequest { Name = "ANNA", TenantId = "t1" });

            Assert.Equal(("500", "500"), (refused.StatusCode, refusedAgain.StatusCode));
            // Id 0 shows that no item was created.
            Assert.Equal(0, refused.Id);
            Assert.Equal("500", duplicate.StatusCode);
            Assert.Contains("already exists", duplicate.StatusMessage);
            // After all three refusals only Anna is listed.
            Assert.Equal(new[] { "Anna" }, action.Get(new AllUserListRequest { TenantId = "t1" }).Users.Select(u => u.Name));
            var bob = action.Get(new UserRequest { Name = "Bob", TenantId = "t1" });
            // Looking up a user that does not exist gives "300" and no user object.
            Assert.Equal("300", bob.StatusCode);
            Assert.Null(bob.User);
        }

        [Fact]
        public async System.Threading.Tasks.Task CategoryPermissionsLimitTheItemPropertiesAUserSees()
        {
            var db = _test.Db;
            // A second enterprise perspective keeps this test's meta items apart from the
            // constructor's seed.
            int ep = Seed.EnterprisePerspective(db, "Other", "Side", out _);
            int type = Seed.MetaItemType(db, "Object");
            int application = Seed.MetaItem(db, "Application", type, ep);
            int categories = Seed.MetaItem(db, "Category", type, ep);
            // Two category items; meta item properties are filed under them below.
            int finance = Seed.Item(db, categories, "Finance"), technical = Seed.Item(db, categories, "Technical");
            var properties = new MetaItemPropertyAction(db, null);
            // Budget is in Finance, Server is in Technical, and Owner has no category.
            await properties.Post(new MetaItemPropertyPostRequest { MetaItemId = application, Name = "Budget", ValueType = "String", CategoryId = finance });
            await properties.Post(new MetaItemPropertyPostRequest { MetaItemId = application, Name = "Server", ValueType = "String", CategoryId = technical });
            await properties.Post(new MetaItemPropertyPostRequest { MetaItemId = application, Name = "Owner", ValueType = "String" });
            int crm = Seed.Item(db, application, "CRM");
            var action = new UserRoleCategoryPermissionAction(db, null);

            // The response lists the created permission rows, whose ids are used for the delete.
            var posted = action.Post(new UserRoleCategoryPostRequest { ItemId = _anna, CategoryIds = new List<int> { finance, technical } });
            Assert.Equal("200", posted.StatusCode);
            Assert.Equal(new[] { "Finance", "Technical" }, action.Get(new UserRoleCategoryListRequest { Id = _anna }).Categories.Select(c => c.CategoryName));
            int technicalPermission = posted.Categories.Single(c => c.CategoryId == technical).Id;
            // Deleting the Technical permission by its id leaves Finance as Anna's only granted
            // category.
            Assert.Equal("200", action.Delete(new UserRoleCategoryDeleteRequest { Ids = new List<int> { technicalPermission } }).StatusCode);

            var granted = Assert.Single(action.Get(new UserRoleCategoryListRequest { Id = _anna }).Categories);
            Assert.Equal(("Finance", "Anna"), (granted.CategoryName, granted.UserName));
            var seen = new ItemPropertyAction(db, null).Get(new ItemPropertyListRequest { Id = crm, UserId = _anna }).ItemProperties;
            // With a UserId, Budget (granted Finance) and the uncategorised Owner are returned and
            // Server is hidden; the names are sorted because the order is not asserted.
            Assert.Equal(new[] { "Budget", "Owner" }, seen.Select(p => p.Name).OrderBy(n => n));
            // Without a UserId no category filter applies, so all three properties come back.
            Assert.Equal(3, new ItemPropertyAction(db, null).Get(new ItemPropertyListRequest { Id = crm }).ItemProperties.Count);

            // The same single category again, an unknown category, an unknown permission id.
            Assert.Equal("400", action.Post(new UserRoleCategoryPostRequest { ItemId = _anna, CategoryIds = new List<int> { finance } }).StatusCode);
            // 999 names no category, so the post is refused with "400".
            Assert.Equal("400", action.Post(new UserRoleCategoryPostRequest { ItemId = _anna, CategoryIds = new List<int> { 999 } }).StatusCode);
            // 999 names no permission row, so the delete is also answered with "400".
            Assert.Equal("400", action.Delete(new UserRoleCategoryDeleteRequest { Ids = new List<int> { 999 } }).StatusCode);
        }
    }
}
