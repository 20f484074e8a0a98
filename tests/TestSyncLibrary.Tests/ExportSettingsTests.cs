/*
 * Drives the SharePoint export settings actions on a fresh database per test, with status codes
 * returned as strings. Seed helpers first build an item model and return the ids of its rows. The
 * actions are then called as a client would, each built with null as its second argument. Settings
 * are written through Post and Put and read back through Get on the same actions, so a test passes
 * only when the stored settings come back intact. The last test checks the refusals: a 500 or 400
 * code, or an empty preview.
 */
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.ExportActions;
using System.Text.Json;
using TestSyncLibrary.Actions.ItemServiceRelationActions;
using TestSyncLibrary.Common.Dto;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// SharePoint export settings (P17): the columns of a content type, the service tree and the
    /// page layout, on the SQL Server stand-in.
    /// </summary>
    public class ExportSettingsTests : IDisposable
    {
        private readonly TestDatabase _test = new TestDatabase();

        public void Dispose() => _test.Dispose();

        [Fact]
        public void ColumnsAreSelectedHiddenAndOrderedForAContentType()
        {
            // The returned ids (content type, invoice item, category, and the Owner and Reviewed
            // properties) feed every request below.
            var m = Seed.ExportColumnModel(_test.Db);
            var columns = new MetaItemPropertyForSpColumnAction(_test.Db, null);

            Assert.Equal("200", columns.Post(new SPColumnPostRequest { Id = m.Owner, ItemId = m.Invoice, IsColumnExported = true }).StatusCode);
            Assert.Equal("200", columns.Post(new SPColumnPostRequest { Id = m.Reviewed, ItemId = m.Invoice, IsColumnExported = true }).StatusCode);
            // Hiding needs the column selected first. ExportSettingMistakesAreRefused sends this
            // same request without a selection and gets 500.
            Assert.Equal("200", columns.Post(new SPColumnPostRequest { Id = m.Owner, ItemId = m.Invoice, IsHiddenColumn = true, Checked = true }).StatusCode);
            // Each id carries the "metaProperty_" prefix, and list order sets the sequence:
            // Reviewed gets 1 and Owner gets 2, as asserted below.
            Assert.Equal("200", columns.Post(new SPColumnSequencePostRequest { ItemId = m.Invoice, PropertyIds = new List<string> { "metaProperty_" + m.Reviewed, "metaProperty_" + m.Owner } }).StatusCode);

            var list = columns.Get(new MetaItemPropertyListForSPColumnRequest { Id = m.ContentType, ItemId = m.Invoice });
            Assert.Equal("200", list.StatusCode);
            var owner = list.MetaItemProperties.Single(c => c.Name == "Owner");
            var reviewed = list.MetaItemProperties.Single(c => c.Name == "Reviewed");
            // Owner was hidden with Checked set, and reads back both hidden and only for the
            // content type; Reviewed stays visible.
            Assert.True(owner.IsHiddenColumn && owner.ColumnOnlyForContentType);
            Assert.False(reviewed.IsHiddenColumn);
            Assert.Equal((2, 1), (owner.Sequence, reviewed.Sequence));
            // A value type that the culture's type list does not name is listed too.
            new MetaItemPropertyAction(_test.Db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = m.ContentType, Name = "Mail", ValueType = "Email", CategoryId = m.Category }).Wait();
            Assert.Contains("Mail", columns.Get(new MetaItemPropertyListForSPColumnRequest { Id = m.ContentType, ItemId = m.Invoice, Culture = "en-US" }).MetaItemProperties.Select(c => c.Name));

            // The invoice preview holds one node whose single child is the General category. Its
            // columns follow the sequence set above, Reviewed before Owner.
            var preview = Assert.Single(new ItemServiceRelationAction(_test.Db, null).Get(new SharePointColumnListRequest { Id = m.Invoice }).ItemServiceRelations);
            var category = Assert.Single(preview.Children);
            Assert.Equal("General", category.ItemName);
            Assert.Equal(new[] { "Reviewed", "Owner" }, category.Children.Select(c => c.ItemName));
        }

        [Fact]
        public void ServiceTreeShowsTheListUnderItsSite()
        {
            var m = Seed.ViewExportModel(_test.Db, "https://contoso.sharepoint.test/sites/portal");

            // The tree is asked for the list item and returns it under its parent site, one level
            // down. Each level carries its service name, and the list node's Id is the seeded
            // relation id.
            var tree = new ItemServiceRelationAction(_test.Db, null).Get(new ItemServiceRelationListRequest { Id = m.AppsList });

            Assert.Equal("200", tree.StatusCode);
            var site = Assert.Single(tree.ItemServiceRelations);
            Assert.Equal(("Portal", "Site Management"), (site.ItemName, site.ServiceName));
            var list = Assert.Single(site.Children);
            Assert.Equal(("Apps", "List Management", m.ListRelation), (list.ItemName, list.ServiceName, list.Id));
        }

        [Fact]
        public void PageLayoutGetsWebPartDefaultsAndKeepsAChangedProperty()
        {
            // Returns the page item id, the web part id and the id of the web part's title
            // property.
            var (home, webPart, title) = Seed.PageModel(_test.Db);
            var pages = new EvveVoPageAction(_test.Db, null);

            var page = pages.Get(new SharePointPageItemDataRequest { Id = home }).PageData;
            Assert.Equal("Home", page.Name);
            // The layout puts the web part in section 3 with an empty property list. Once Put
            // stores it, reading the part in zone 3 shows its one property filled with the default
            // Welcome.
            page.PageLayout = new EvveVoPageLayoutDto { Id = 1, Sections = new List<EvveVoSectionDto> { new EvveVoSectionDto { Id = 3, WebPart = new EvveVoWebPartDto { WebPartId = webPart, Properties = new List<ItemPropertyDto>() } } } };
            Assert.Equal("200", pages.Put(new SPPageLayoutPutRequest { Id = home, TemplateData = JsonSerializer.Serialize(page) }).StatusCode);
            Assert.Equal("Welcome", Assert.Single(pages.Get(new SPWebPartPropertiesRequest { Id = home, ZoneId = 3, WebPartId = webPart }).ItemProperties).PropertyValueWord);

            // The changed value must survive a later full read of the page. This shows it is
            // written into the stored layout, not only into the property list.
            Assert.Equal("200", pages.Put(new SPWebPartPropertyPutRequest { Id = home, ZoneId = 3, WebPartId = webPart, PropertyId = title, ValueWord = "Hello" }).StatusCode);

            var stored = pages.Get(new SharePointPageItemDataRequest { Id = home }).PageData;
            Assert.Equal("Hello", Assert.Single(Assert.Single(stored.PageLayout.Sections).WebPart.Properties).PropertyValueWord);
        }

        [Fact]
        public void ExportSettingMistakesAreRefused()
        {
            var m = Seed.ExportColumnModel(_test.Db);
            var columns = new MetaItemPropertyForSpColumnAction(_test.Db, null);

            // Hiding a column that was never selected, listing columns of an item without column management.
            Assert.Equal("500", columns.Post(new SPColumnPostRequest { Id = m.Owner, ItemId = m.Invoice, IsHiddenColumn = true, Checked = true }).StatusCode);
            // The category item has no column management, so listing its columns gives 500. An Id
            // of 0 is refused earlier, with 400.
            Assert.Equal("500", columns.Get(new MetaItemPropertyListForSPColumnRequest { Id = m.ContentType, ItemId = m.Category }).StatusCode);
            Assert.Equal("400", columns.Get(new MetaItemPropertyListForSPColumnRequest { Id = 0, ItemId = m.Invoice }).StatusCode);
            // No column was selected in this test, so the preview's single node has no children.
            Assert.Empty(new ItemServiceRelationAction(_test.Db, null).Get(new SharePointColumnListRequest { Id = m.Invoice }).ItemServiceRelations.Single().Children);
        }
    }
}
