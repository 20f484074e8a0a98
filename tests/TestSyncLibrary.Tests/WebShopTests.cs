/*
 * Tests the onboarding and directory set-up actions against a fresh database and an in-memory
 * SharePoint farm held in static state. xUnit does not run tests of the same named collection in
 * parallel, so one test's Reset cannot clear sites that another test is reading. Login
 * verification checks each site's language and an optional app catalog site. MoveTasks moves a
 * product's host tasks and role values into the customer perspective. The AD connector and mapping
 * tests store their settings as item property values and mapping rows, then read them back through
 * other actions.
 */
using SharePointStandIn;
using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemMetaitemRelationActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.UserActions;
using TestSyncLibrary.Actions.WebShopActions;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Onboarding (P24) and the Azure AD set-up (P23): login checks on the in-memory SharePoint,
    /// moving a product's tasks, storing the directory connector settings.
    /// </summary>
    [Collection("SharePoint")]
    public class WebShopTests : IDisposable
    {
        /// <summary>
        /// The database is per test instance, while the SharePoint farm is shared and reset by each
        /// test that uses it.
        /// </summary>
        private readonly TestDatabase _test = new TestDatabase();

        public void Dispose() => _test.Dispose();

        [Fact]
        public void LoginVerifyChecksTheSiteLanguageAndTheAppCatalog()
        {
            // Reset clears sites left behind by earlier tests, since the farm is static.
            SharePointFarm.Reset();
            SharePointFarm.AddSite("https://contoso.example/", "Portal", 1043);
            // The extra argument marks this site as the app catalog. The team site is added
            // without it.
            SharePointFarm.AddSite("https://contoso.example/sites/appcatalog", "Apps", 1043, "APPCATALOG");
            SharePointFarm.AddSite("https://contoso.example/sites/team", "Team", 1043);
            var action = new WebShopAction(_test.Db, null, 1);
            // Language is matched regardless of case: NL here and nl below both pass against sites
            // with language 1043. The base URL also works with or without a trailing slash.
            var request = new LoginVerifyRequest { SharePointBaseUrl = "https://contoso.example", Username = "admin@contoso.example", Password = "pw", Language = "NL" };

            Assert.Equal("200", action.Post(request).StatusCode);
            var english = action.Post(new LoginVerifyRequest { SharePointBaseUrl = "https://contoso.example", Username = "admin@contoso.example", Password = "pw", Language = "en" });
            // A language that does not match the site gives 500, with the site's language number
            // in the message.
            Assert.Equal("500", english.StatusCode);
            Assert.Contains("1043", english.StatusMessage);
            // AppCatalog names a site under /sites/. The team site exists but is not an app
            // catalog.
            var notACatalog = action.Post(new LoginVerifyRequest { SharePointBaseUrl = "https://contoso.example/", Username = "admin@contoso.example", Password = "pw", Language = "nl", AppCatalog = "team" });
            Assert.Equal("500", notACatalog.StatusCode);
            Assert.Contains("Not APPCATALOG site", notACatalog.StatusMessage);
            // A catalog name that matches no site also gives 500.
            Assert.Equal("500", action.Post(new LoginVerifyRequest { SharePointBaseUrl = "https://contoso.example", Username = "admin@contoso.example", Password = "pw", Language = "nl", AppCatalog = "missing" }).StatusCode);
        }
    
        [Fact]
        public void MoveTasksMovesAProductsTasksToTheCustomerOrganisation()
        {
            var db = _test.Db;
            // The host perspective holds the products and the template tasks, and the customer
            // perspective receives the moved ones.
            int hostEp = Seed.EnterprisePerspective(db, "GM", "Main", out _);
            int customerEp = Seed.EnterprisePerspective(db, "Customer", "Main", out _);
            int taskType = Seed.MetaItemType(db, "Task"), objectType = Seed.MetaItemType(db, "Object");
            int hostTasks = Seed.MetaItem(db, "GM Tasks", taskType, hostEp);
            int customerTasks = Seed.MetaItem(db, "Tasks", taskType, customerEp);
            Seed.MetaItem(db, "Steps", Seed.MetaItemType(db, "Step"), customerEp);
            int products = Seed.MetaItem(db, "Products", objectType, hostEp);
            int roles = Seed.MetaItem(db, "Roles", Seed.MetaItemType(db, "SystemRole"), customerEp);
            int users = Seed.MetaItem(db, "Users", Seed.MetaItemType(db, "SystemUser"), customerEp);
            // TaskProperty adds object-valued properties to a task meta item that point at another
            // meta item. The customer Tasks meta item gets properties with the same two names, so
            // each value has a counterpart to move to.
            int hostProduct = Seed.TaskProperty(db, hostTasks, "GM product", products), hostRole = Seed.TaskProperty(db, hostTasks, "GM Role", roles);
            Seed.TaskProperty(db, customerTasks, "GM product", products);
            int customerRole = Seed.TaskProperty(db, customerTasks, "GM Role", roles);
            int advanced = Seed.Item(db, products, "Advanced"), basic = Seed.Item(db, products, "Basic");
            int manager = Seed.Item(db, roles, "Manager"), admin = Seed.Item(db, users, "Admin");
            var values = new ItemPropertyAction(db, null);
            // Creates a host task and sets its product and role values. Object values are JSON
            // holding the target item's id, for example {"Id":12} for item 12.
            int Task(string name, int product)
            {
                int id = Seed.Item(db, hostTasks, name);
                values.Put(new ItemPropertyPutRequest { ItemId = id, MetaItemPropertyId = hostProduct, ObjectItems = "{\"Id\":" + product + "}" });
                values.Put(new ItemPropertyPutRequest { ItemId = id, MetaItemPropertyId = hostRole, ObjectItems = "{\"Id\":" + manager + "}" });
                return id;
            }
            // Audit belongs to the Advanced product and Intake to Basic, so only Audit should
            // move.
            int audit = Task("Audit", advanced), intake = Task("Intake", basic);
            // The role-to-task and role-to-admin links need their meta item relations.
            var metaRelations = new TestSyncLibrary.Repository.MetaItemRelationRepository(db);
            // Both relations start from Roles, one to the customer Tasks and one to Users, and
            // both are marked primary and live.
            metaRelations.Add(new TestSyncLibrary.Repository.Models.MetaItemRelation { FromMetaItemId = roles, ToMetaItemId = customerTasks, IsPrimary = true, Status = Seed.Live });
            metaRelations.Add(new TestSyncLibrary.Repository.Models.MetaItemRelation { FromMetaItemId = roles, ToMetaItemId = users, IsPrimary = true, Status = Seed.Live });

            // The product is chosen by its item name, and AdminId is the customer user who is
            // given the task roles.
            var response = new WebShopAction(db, null, 1).Post(new MoveTasksRequest { Product = "Advanced", AdminId = admin });

            // A successful move leaves StatusCode null rather than 200.
            Assert.Null(response.StatusCode);
            var items = new ItemAction(db, null);
            // Audit's meta item becomes the customer Tasks, while Intake stays under the host task
            // meta item.
            Assert.Equal((customerTasks, hostTasks), (items.Get(new ItemRequest { Id = audit }).Item.MetaItemId, items.Get(new ItemRequest { Id = intake }).Item.MetaItemId));
            var moved = values.Get(new ItemPropertyListRequest { Id = audit }).ItemProperties;
            // The moved task's role value now sits under the customer GM Role property and still
            // points at Manager.
            Assert.Equal("Manager", Assert.Single(moved.Single(p => p.MetaItemPropertyId == customerRole).PropertyValueItems).Name);
            var userRoles = new UserAction(db, null, "tenant").Get(new UserRolesRequest { Id = admin, TenantId = "t1" }).Roles;
            // The admin user ends up with Favorite and then Manager, although no Favorite role is
            // seeded here.
            Assert.Equal(new[] { "Favorite", "Manager" }, userRoles.Select(r => r.Name));
            var rolesTasks = new UserAction(db, null, "tenant").Get(new RolesTasksRequest { TenantId = "t1" }).Roles;
            // Manager's task list holds only the moved Audit task.
            Assert.Equal("Audit", Assert.Single(rolesTasks.Single(r => r.Id == manager).Tasks).Name);
        }
    
        [Fact]
        public async System.Threading.Tasks.Task ADConnectorStoresTheSettingsOnTheSyncItem()
        {
            var db = _test.Db;
            int ep = Seed.EnterprisePerspective(db, "GM", "Main", out _);
            int type = Seed.MetaItemType(db, "Object");
            // The sync item's settings are stored as values of this meta item's properties.
            int services = Seed.MetaItem(db, "WebServiceApplication", type, ep);
            int gmRoles = Seed.MetaItem(db, "GM Role", type, ep);
            // The sync task is imported into enterprise 2 and linked from the configurator role.
            int taskMetaItem = Seed.ImportTarget(db, 2, gmRoles);
            var properties = new MetaItemPropertyAction(db, null);
            // These four string properties receive the client id, secret, tenant name and domain
            // id, as the assertion below shows.
            foreach (var name in new[] { "UserName", "ServicePassword", "BaseURL", "Domain" })
            {
                await properties.Post(new MetaItemPropertyPostRequest { MetaItemId = services, Name = name, ValueType = "String" });
            }
            var action = new WebShopAction(db, null, 1);
            var request = new ADConnectorRequest { ClientId = "client-1", ClientSecret = "secret", TenantName = "contoso", ADDomainId = "dom-9", preferredLanguage = "EN" };

            // Posting twice with a changed ClientId checks that the second call updates the same
            // sync item instead of adding another.
            action.Post(request);
            request.ClientId = "client-2";
            action.Post(request);

            var items = new TestSyncLibrary.Repository.ItemRepository(db);
            var sync = Assert.Single(items.GetItemByNameAndMetaItemId("AzureActiveDirectorySync", services));
            var values = new ItemPropertyAction(db, null).Get(new ItemPropertyListRequest { Id = sync.Id }).ItemProperties.ToDictionary(p => p.Name, p => p.PropertyValueWord);
            // UserName holds the latest ClientId, and the other three values are unchanged from
            // the first call.
            Assert.Equal(("client-2", "secret", "contoso", "dom-9"), (values["UserName"], values["ServicePassword"], values["BaseURL"], values["Domain"]));
            // Exactly one configurator item exists under GM Role after both calls.
            var configurator = Assert.Single(items.GetItemByNameAndMetaItemId("EvveVo webservice configurator", gmRoles));
            // The second call finds the task name taken, so the task is imported and linked once.
            var task = Assert.Single(items.GetItemByNameAndMetaItemId("Azure Ad Sync", taskMetaItem));
            var links = new ItemRelationAction(db, null).Get(new ItemRelationPostRequest { FromItemId = configurator.Id, ToItemId = task.Id });
            // Exactly one relation links the configurator to the imported task.
            Assert.Single(links.ItemRelations);
        }

        [Fact]
        public async System.Threading.Tasks.Task AzureADMappingsAreCreatedReadAndUpdated()
        {
            var db = _test.Db;
            int ep = Seed.EnterprisePerspective(db, "GM", "Main", out _);
            int type = Seed.MetaItemType(db, "Object");
            int employees = Seed.MetaItem(db, "Employee", type, ep);
            int services = Seed.MetaItem(db, "WebServiceApplication", type, ep);
            // Mail is Employee's only property, and it appears after the meta item name in the
            // mapping's column list.
            await new MetaItemPropertyAction(db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = employees, Name = "Mail", ValueType = "String" });
            int service = Seed.Item(db, services, "AzureActiveDirectorySync");
            // ItemIds is passed as a string. The single relation row created here is read back to
            // get its id.
            new ItemMetaitemRelationAction(db, null).Post(new ItemMetaitemRelationPostRequest { ItemIds = service.ToString(), MetaitemId = employees });
            int relationId = new TestSyncLibrary.Repository.ItemMetaitemRelationRepository(db).GetAll().Single().Id;
            var action = new SyncAzureADAction(db, null, 1);

            // MappingJson maps a key to a meta item property name, here mail to Mail.
            var created = action.Post(new CreateAzureADMappingRequest { Name = "ad users", MappingJson = "{\"mail\":\"Mail\"}", ItemMetaItemRelationId = relationId });
            Assert.Equal("200", created.StatusCode);
            // A second create with the same name on the same relation gives 400.
            Assert.Equal("400", action.Post(new CreateAzureADMappingRequest { Name = "ad users", MappingJson = "{}", ItemMetaItemRelationId = relationId }).StatusCode);
            Assert.Equal("200", action.Put(new UpdateMappingJsonRequest { Id = created.Id, Name = "ad users", MappingJson = "{\"mail\":\"Email\"}" }).StatusCode);
            // Updating an id that has no mapping gives 400.
            Assert.Equal("400", action.Put(new UpdateMappingJsonRequest { Id = created.Id + 1, Name = "x", MappingJson = "{}" }).StatusCode);

            var mapping = action.Get(new GetAzureADMappingRequest { ItemMetaItemRelationId = relationId });
            Assert.Equal(new[] { "Employee", "Mail" }, mapping.MetaitemProperties.Select(p => p.ColumnName));
            // Each mapping comes back as one string that joins id, name and JSON with '|', and it
            // shows the updated JSON.
            Assert.Equal(created.Id + "|ad users|{\"mail\":\"Email\"}", Assert.Single(mapping.SpColumnMappings));
            var status = action.Get(new AzureADImportStatusRequest());
            // No import has run, so the status reports false.
            Assert.Equal(("200", false), (status.StatusCode, status.IsXmlExportCompeted));
        }
    }
}
