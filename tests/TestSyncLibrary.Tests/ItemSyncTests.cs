/*
 * Tests that creating, renaming and deleting an item through ItemAction keeps the "Apps" list of
 * an in-memory SharePoint portal in step. The constructor resets the farm and builds the portal
 * site and its list before each test, and Dispose releases that test's database. PortalRows reads
 * the list back through a fresh ClientContext, so each assertion sees the rows the sync wrote.
 */
using Microsoft.SharePoint.Client;
using SharePointStandIn;
using TestSyncLibrary.Actions.ItemActions;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Live list sync (P13): item changes reach the portal list in the in-memory SharePoint through
    /// SharePointSyncAction.SyncViewForItem, as ItemAction calls it.
    /// </summary>
    [Collection("SharePoint")]
    public class ItemSyncTests : IDisposable
    {
        private const string PortalUrl = "https://contoso.sharepoint.test/sites/startportal";
        private readonly TestDatabase _test = new TestDatabase();

        public ItemSyncTests()
        {
            SharePointFarm.Reset();
            SharePointFarm.AddSite(PortalUrl, "Start portal");
            using var context = new ClientContext(PortalUrl);
            // Template type 100 is SharePoint's generic custom list.
            var list = context.Web.Lists.Add(new ListCreationInformation { Title = "Apps", TemplateType = 100 });
            // The extra text column links a row to its item, holding the item id as text.
            list.Fields.AddFieldAsXml("<Field Type='Text' Name='ItemId' DisplayName='ItemId' />", true, AddFieldOptions.DefaultValue);
            context.ExecuteQuery();
        }

        public void Dispose() => _test.Dispose();

        private static List<(string title, string itemId)> PortalRows()
        {
            using var context = new ClientContext(PortalUrl);
            // The row limit of 100 is far above the single row these tests write.
            var items = context.Web.Lists.GetByTitle("Apps").GetItems(CamlQuery.CreateAllItemsQuery(100));
            context.Load(items);
            context.ExecuteQuery();
            // ItemId is read with ?. so a row without that field yields null instead of throwing.
            return items.Select(i => ((string)i["Title"], i["ItemId"]?.ToString())).ToList();
        }

        [Fact]
        public void CreatingAnItemAddsItsRowAndUpdatingReplacesIt()
        {
            int application = Seed.PortalListSync(_test.Db, PortalUrl);
            var items = new ItemAction(_test.Db, null, 1);

            int billing = items.Post(new ItemPostRequest { MetaItemId = application, Name = "Billing" }).Id;
            Assert.Equal(new[] { ("Billing", billing.ToString()) }, PortalRows());

            items.Put(new ItemPutRequest { Id = billing, Name = "Invoicing" });
            Assert.Equal(new[] { ("Invoicing", billing.ToString()) }, PortalRows());
            // The sync's text rows are split on ';': a ';' in a value reaches the list as ','.
            items.Put(new ItemPutRequest { Id = billing, Name = "Billing; Invoicing" });
            // Example: "Billing; Invoicing" becomes "Billing, Invoicing".
            Assert.Equal(new[] { ("Billing, Invoicing", billing.ToString()) }, PortalRows());

            items.Delete(new ItemDeleteRequest { Id = billing });
            // Deleting the item removes its row rather than leaving it behind.
            Assert.Empty(PortalRows());
        }
    }
}
