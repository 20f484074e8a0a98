using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Actions.ItemServiceRelationActions;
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
            var m = Seed.ExportColumnModel(_test.Db);
            var columns = new MetaItemPropertyForSpColumnAction(_test.Db, null);

            Assert.Equal("200", columns.Post(new SPColumnPostRequest { Id = m.Owner, ItemId = m.Invoice, IsColumnExported = true }).StatusCode);
            Assert.Equal("200", columns.Post(new SPColumnPostRequest { Id = m.Reviewed, ItemId = m.Invoice, IsColumnExported = true }).StatusCode);
            Assert.Equal("200", columns.Post(new SPColumnPostRequest { Id = m.Owner, ItemId = m.Invoice, IsHiddenColumn = true, Checked = true }).StatusCode);
            Assert.Equal("200", columns.Post(new SPColumnSequencePostRequest { ItemId = m.Invoice, PropertyIds = new List<string> { "metaProperty_" + m.Reviewed, "metaProperty_" + m.Owner } }).StatusCode);

            var list = columns.Get(new MetaItemPropertyListForSPColumnRequest { Id = m.ContentType, ItemId = m.Invoice });
            Assert.Equal("200", list.StatusCode);
            var owner = list.MetaItemProperties.Single(c => c.Name == "Owner");
            var reviewed = list.MetaItemProperties.Single(c => c.Name == "Reviewed");
            Assert.True(owner.IsHiddenColumn && owner.ColumnOnlyForContentType);
            Assert.False(reviewed.IsHiddenColumn);
            Assert.Equal((2, 1), (owner.Sequence, reviewed.Sequence));

            var preview = Assert.Single(new ItemServiceRelationAction(_test.Db, null).Get(new SharePointColumnListRequest { Id = m.Invoice }).ItemServiceRelations);
            var category = Assert.Single(preview.Children);
            Assert.Equal("General", category.ItemName);
            Assert.Equal(new[] { "Reviewed", "Owner" }, category.Children.Select(c => c.ItemName));
        }
    }
}
