using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.MetaItemRelationActions;
using TestSyncLibrary.Actions.MetaItemRelationPropertyActions;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Resources.Resources;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// The meta-model jobs (P7): meta item properties, meta item relations and their properties,
    /// and the meta item reads, on meta items seeded for each test.
    /// </summary>
    public class MetaModelTests : IDisposable
    {
        private readonly TestDatabase _test = new TestDatabase();
        private readonly int _typeId;
        private readonly int _enterprisePerspectiveId;

        public MetaModelTests()
        {
            _enterprisePerspectiveId = Seed.EnterprisePerspective(_test.Db, "Acme", "Business", out _);
            _typeId = Seed.MetaItemType(_test.Db, "Entity");
        }

        public void Dispose() => _test.Dispose();

        /// <summary>Asserts a 200 answer, showing the action's message otherwise.</summary>
        private static T Ok<T>(T response) where T : AbstractResponse
        {
            Assert.True(response.StatusCode == "200", response.StatusCode + ": " + response.StatusMessage);
            return response;
        }

        private int MetaItem(string name, int parentId = 0) => Seed.MetaItem(_test.Db, name, _typeId, _enterprisePerspectiveId, parentId);

        [Fact]
        public async Task MetaItemPropertyIsCreatedChangedAndDeletedOnceNoItemUsesIt()
        {
            int customer = MetaItem("Customer");
            Seed.Item(_test.Db, customer, "Contoso");
            var action = new MetaItemPropertyAction(_test.Db, null);

            var created = await action.Post(new MetaItemPropertyPostRequest { MetaItemId = customer, Name = "Colour", ShortName = "Col", ValueType = "FreeValue", DefaultWordValue = "Blue" });
            Ok(created);
            // The second call after a save gives every item of the meta item the default.
            Ok(await action.Put(new MetaItemPropertyPutRequest { Id = created.Id, PostProcessing = true }));
            var read = action.Get(new MetaItemPropertyRequest { Id = created.Id }).MetaItemProperty;
            Assert.Equal(("Colour", "Col", "Blue", false), (read.Name, read.ShortName, read.DefaultWordValue, read.IsPropertyInUse));

            // A new default leaves the item holding the old one: the property is now in use.
            Ok(await action.Put(new MetaItemPropertyPutRequest { Id = created.Id, MetaItemId = customer, Name = "Color", ShortName = "Col", ValueType = "FreeValue", DefaultWordValue = "Red" }));
            read = Assert.Single(action.Get(new MetaItemPropertyListRequest { Id = customer }).MetaItemProperties);
            Assert.Equal(("Color", "Red", true), (read.Name, read.DefaultWordValue, read.IsPropertyInUse));

            var refused = action.Delete(new MetaItemPropertyDeleteRequest { Id = created.Id });
            Assert.Equal(("400", string.Format(Resource.MetaItemPropertyIsInUse, SystemMetaItems.MetaItemProperty)), (refused.StatusCode, refused.StatusMessage));

            Ok(action.Delete(new MetaItemPropertyInUseDeleteRequest { Id = created.Id }));
            Ok(action.Delete(new MetaItemPropertyDeleteRequest { Id = created.Id }));
            Assert.Empty(action.Get(new MetaItemPropertyListRequest { Id = customer }).MetaItemProperties);
        }
    }
}
