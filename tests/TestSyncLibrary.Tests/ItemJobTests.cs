using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Common.Enums;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Item jobs (P1-P6) through the action classes on the SQL Server stand-in.
    /// </summary>
    public class ItemJobTests : IDisposable
    {
        private readonly TestDatabase _test = new TestDatabase();

        public void Dispose() => _test.Dispose();

        [Fact]
        public void ItemIsCreatedReadRenamedPublishedAndDeleted()
        {
            var (app, _) = Seed.ItemModel(_test.Db);
            new MetaItemPropertyAction(_test.Db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = app, Name = "Owner", ValueType = "FreeValue", DefaultWordValue = "Nobody" }).Wait();
            var items = new ItemAction(_test.Db, null, 1);

            var created = items.Post(new ItemPostRequest { MetaItemId = app, Name = "Billing", ShortName = "BILLING", Description = "Pays" });
            Assert.Equal("200", created.StatusCode);
            var read = items.Get(new ItemRequest { Id = created.Id, IncludeProperties = true }).Item;
            Assert.Equal(("Billing", "Billing", "Pays"), (read.Name, read.ShortName, read.Description));
            Assert.Equal("Nobody", Assert.Single(read.ItemProperties).PropertyValueWord);
            Assert.Equal("Billing", items.Get(new ItemRequestById { Id = created.Id }).Item.Name);
            Assert.Equal("Billing", Assert.Single(items.Get(new ItemListByMetaItemRequest { Id = app }).Items).Name);
            Assert.Equal("Billing", Assert.Single(items.GetItemsTree(new ItemListByMetaItemRequest { Id = app, ModifiedBy = 1 }).Items).Name);

            Assert.Equal("200", items.Put(new ItemPutRequest { Id = created.Id, Name = "Invoicing", ShortName = "Inv", Description = "Pays" }).StatusCode);
            Assert.Equal("Invoicing", items.Get(created.Id));

            var published = items.Publish(new ItemPublishRequest { Id = created.Id });
            Assert.Equal("200", published.StatusCode);
            Assert.Equal("Invoicing", Assert.Single(items.Get(new PublishedItemsRequest()).Items).Name);

            Assert.Equal("200", items.Delete(new ItemDeleteRequest { Id = created.Id }).StatusCode);
            Assert.Empty(items.Get(new ItemListByMetaItemRequest { Id = app }).Items);
        }
    }
}
