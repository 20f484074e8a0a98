/*
 * Tests the meta-model actions on a fresh database per test instance. The constructor seeds one
 * enterprise perspective and one meta item type, and the MetaItem helper creates meta items under
 * both. Each test seeds its meta items and items, drives an action through Post, Put, Get and
 * Delete, and reads the effect back through that action's Get requests. Ok asserts a 200 answer
 * and returns the response, so Id or data can be read from the same call. Refusals are checked
 * against messages formatted from Resource, so a changed resource text changes what the tests
 * expect.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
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
        /// <summary>
        /// xUnit builds a new instance per test, so these fields and the seeded rows belong to a
        /// single test.
        /// </summary>
        private readonly TestDatabase _test = new TestDatabase();
        private readonly int _typeId;
        private readonly int _enterprisePerspectiveId;

        public MetaModelTests()
        {
            // The out value is discarded; only the returned perspective id is used to create meta
            // items.
            _enterprisePerspectiveId = Seed.EnterprisePerspective(_test.Db, "Acme", "Business", out _);
            _typeId = Seed.MetaItemType(_test.Db, "Entity");
        }

        public void Dispose() => _test.Dispose();

        /// <summary>Asserts a 200 answer, showing the action's message otherwise.</summary>
        private static T Ok<T>(T response) where T : AbstractResponse
        {
            // The message is built into the assertion, so a failing answer shows its code and the
            // action's StatusMessage.
            Assert.True(response.StatusCode == "200", response.StatusCode + ": " + response.StatusMessage);
            return response;
        }

        /// <summary>
        /// A parentId of 0 makes a top-level meta item, whose ParentId reads back as null in
        /// MetaItemsAreReadFromTheStoredMetaItems.
        /// </summary>
        private int MetaItem(string name, int parentId = 0) => Seed.MetaItem(_test.Db, name, _typeId, _enterprisePerspectiveId, parentId);

        [Fact]
        public async Task MetaItemPropertyIsCreatedChangedAndDeletedOnceNoItemUsesIt()
        {
            int customer = MetaItem("Customer");
            // An item of the meta item exists before the property is created, so the
            // post-processing Put has an item to give the default to.
            Seed.Item(_test.Db, customer, "Contoso");
            var action = new MetaItemPropertyAction(_test.Db, null);

            var created = await action.Post(new MetaItemPropertyPostRequest { MetaItemId = customer, Name = "Colour", ShortName = "Col", ValueType = "FreeValue", DefaultWordValue = "Blue" });
            Ok(created);
            // The second call after a save gives every item of the meta item the default.
            Ok(await action.Put(new MetaItemPropertyPutRequest { Id = created.Id, PostProcessing = true }));
            var read = action.Get(new MetaItemPropertyRequest { Id = created.Id }).MetaItemProperty;
            // Right after post-processing the item holds the property's own default, so the
            // property is not yet in use.
            Assert.Equal(("Colour", "Col", "Blue", false), (read.Name, read.ShortName, read.DefaultWordValue, read.IsPropertyInUse));

            // A new default leaves the item holding the old one: the property is now in use.
            Ok(await action.Put(new MetaItemPropertyPutRequest { Id = created.Id, MetaItemId = customer, Name = "Color", ShortName = "Col", ValueType = "FreeValue", DefaultWordValue = "Red" }));
            read = Assert.Single(action.Get(new MetaItemPropertyListRequest { Id = customer }).MetaItemProperties);
            Assert.Equal(("Color", "Red", true), (read.Name, read.DefaultWordValue, read.IsPropertyInUse));

            Assert.Equal(created.Id, Ok(action.Get(new MetaItemPropertyByNameRequest { Id = customer, Name = "Color" })).MetaItemProperty.Id);
            var inUse = Ok(action.Get(new MetaItemPropertyInUseRequest { Id = created.Id }));
            // The in-use report has an Id column, a column named after the meta item and a Value
            // column. Data is JSON text with one row per item still holding a value, here the item
            // and its old value Blue.
            Assert.Equal(new[] { "Id", "Customer", "Value" }, inUse.Columns.Select(c => c.Name));
            Assert.Contains("\"Customer\":\"Contoso\",\"Value\":\"Blue\"", inUse.Data);

            // Deleting the property is refused with 400 while an item uses it. After the in-use
            // values are deleted, the same request succeeds and the list is empty.
            var refused = action.Delete(new MetaItemPropertyDeleteRequest { Id = created.Id });
            Assert.Equal(("400", string.Format(Resource.MetaItemPropertyIsInUse, SystemMetaItems.MetaItemProperty)), (refused.StatusCode, refused.StatusMessage));

            Ok(action.Delete(new MetaItemPropertyInUseDeleteRequest { Id = created.Id }));
            Ok(action.Delete(new MetaItemPropertyDeleteRequest { Id = created.Id }));
            Assert.Empty(action.Get(new MetaItemPropertyListRequest { Id = customer }).MetaItemProperties);
        }

        [Fact]
        public async Task MetaItemPropertiesAreOrderedCopiedAndDeletedAsAList()
        {
            int order = MetaItem("Order");
            int category = MetaItem("Category");
            int general = Seed.Item(_test.Db, category, "General");
            int billing = Seed.Item(_test.Db, category, "Billing");
            var action = new MetaItemPropertyAction(_test.Db, null);
            // Amount and Date go into Billing and Note into General, so ordering is checked both
            // within a category and across categories.
            int amount = Ok(await action.Post(new MetaItemPropertyPostRequest { MetaItemId = order, Name = "Amount", ValueType = "Number", CategoryId = billing })).Id;
            int date = Ok(await action.Post(new MetaItemPropertyPostRequest { MetaItemId = order, Name = "Date", ValueType = "Date", CategoryId = billing })).Id;
            int note = Ok(await action.Post(new MetaItemPropertyPostRequest { MetaItemId = order, Name = "Note", ValueType = "FreeValue", CategoryId = general })).Id;

            // Only Date and Amount are listed, in that order. Below, Date reads sequence 1 and
            // Amount 2, while Note, left out of the list, reads 1.
            Ok(action.Post(new MetaItemPropertySequencePostRequest { MetaItemId = order, PropertyIds = new List<int> { date, amount } }));
            // Categories are ranked by their place in the list; the first keeps rank 0.
            Ok(action.Post(new MetaItemPropertyCategorySequencePostRequest { MetaItemId = order, CategoryIds = new List<int> { general, billing } }));

            var properties = Ok(action.Get(new MetaItemPropertyListRequest { Id = order, IncludeCategoryName = true })).MetaItemProperties;
            // Each tuple is the name, the category name (filled because IncludeCategoryName is
            // set), the sequence and the category rank.
            Assert.Equal(new[] { ("Amount", "Billing", 2, 1), ("Date", "Billing", 1, 1), ("Note", "General", 1, 0) },
                properties.Select(p => (p.Name, p.CategoryName, p.Sequence, p.CategorySequence)));
            // A new order ranks the first category too.
            Ok(action.Post(new MetaItemPropertyCategorySequencePostRequest { MetaItemId = order, CategoryIds = new List<int> { billing, general } }));
            // Sorted by name (Amount, Date, Note), the ranks read 0, 0, 1: Billing now has rank 0
            // and General has 1.
            Assert.Equal(new[] { 0, 0, 1 }, action.Get(new MetaItemPropertyListRequest { Id = order }).MetaItemProperties.OrderBy(p => p.Name).Select(p => p.CategorySequence));

            int invoice = MetaItem("Invoice");
            // The target comes first and the source second, so invoice receives the three
            // properties of order.
            action.CopyMetaItemPrperties(invoice, order);
            Assert.Equal(new[] { "Amount", "Date", "Note" }, action.Get(new MetaItemPropertyListRequest { Id = invoice }).MetaItemProperties.Select(p => p.Name).OrderBy(n => n));

            // All three properties are removed in one call by id, leaving order with none.
            action.DeleteList(new List<int> { amount, date, note });
            Assert.Empty(action.Get(new MetaItemPropertyListRequest { Id = order }).MetaItemProperties);
        }

        [Fact]
        public async Task MetaItemRelationIsReadFourWaysCopiedAndDeletedOnceUnused()
        {
            int customer = MetaItem("Customer");
            int order = MetaItem("Order");
            await new MetaItemPropertyAction(_test.Db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = order, Name = "Amount", ValueType = "Number" });
            var action = new MetaItemRelationAction(_test.Db, null);

            // A relation is stored once per pair of meta items. The reverse direction is refused
            // with RelationAlreadyExists, yet a Get with the reverse pair still finds the
            // original.
            int relation = Ok(action.Post(new MetaItemRelationRequest { FromMetaItemId = customer, ToMetaItemId = order })).Id;
            var again = action.Post(new MetaItemRelationRequest { FromMetaItemId = order, ToMetaItemId = customer });
            Assert.Equal(("400", Resource.RelationAlreadyExists), (again.StatusCode, again.StatusMessage));

            var pair = Assert.Single(Ok(action.Get(new MetaItemRelationRequest { FromMetaItemId = order, ToMetaItemId = customer })).MetaItemRelations);
            // The names come back in the stored direction, Customer to Order, although the request
            // asked for Order to Customer. The perspective and enterprise names are those seeded
            // in the constructor.
            Assert.Equal((relation, "Customer", "Order", "Business", "Acme"), (pair.Id, pair.FromMetaItemName, pair.ToMetaItemName, pair.ToPerspectiveName, pair.ToEnterpriseName));
            // The list of one meta item puts that meta item on the From side.
            var listed = Assert.Single(Ok(action.Get(new MetaItemRelationListByIdRequest { Id = order })).MetaItemRelations);
            Assert.Equal(("Order", "Customer"), (listed.FromMetaItemName, listed.ToMetaItemName));
            // The ER view for Customer has a node per meta item, each listing its property names
            // (none for Customer, Amount for Order), and one link from Customer to Order.
            var er = action.Get(new MetaItemRelationsERByIdRequest { Id = customer });
            Assert.Equal(new[] { "Customer:", "Order:Amount" }, er.nodeDataArray.Select(t => t.key + ":" + string.Join(",", t.items.Select(c => c.name))).OrderBy(k => k));
            Assert.Equal(("Customer", "Order"), (Assert.Single(er.linkDataArray).from, er.linkDataArray[0].to));

            int client = MetaItem("Client");
            var properties = new MetaItemRelationPropertyAction(_test.Db, null);
            // The relation gets a property before copying, so the copy can be checked for carrying
            // it.
            Ok(properties.Post(new MetaItemRelationPropertyPostRequest { MetaItemRelationId = relation, Name = "Role", ValueType = "FreeValue" }));
            // Copies Customer's relations, with their properties, to Client (target first, source
            // second); the copy links Client to Order.
            action.CopyMetaitemRelationsWithProperties(client, customer);
            var copy = Ok(action.Get(new MetaItemRelationRequest { FromMetaItemId = client, ToMetaItemId = order })).MetaItemRelations.Single();
            var copiedProperty = Assert.Single(properties.Get(new MetaItemRelationPropertyListRequest { Id = copy.Id }).MetaItemRelationProperties);
            Assert.Equal("Role", copiedProperty.Name);
            // There are now two relations: the original and the copy.
            Assert.Equal(2, Ok(action.Get(new AllMetaItemRelationListRequest())).MetaItemRelations.Count);

            // An item relation, or a relation property, keeps the relation in place.
            Seed.ItemRelation(_test.Db, Seed.Item(_test.Db, customer, "Contoso"), Seed.Item(_test.Db, order, "Order 1"), relation);
            // The original is held by the item relation and the copy by its copied property, and
            // each refusal names what holds it.
            Assert.Equal(string.Format(Resource.MetaItemRelationIsInUse, "MetaItemRelation"), action.Delete(new MetaItemRelationDeleteRequest { Id = relation }).StatusMessage);
            Assert.Equal(string.Format(Resource.MetaItemRelationIsInUse, SystemMetaItems.MetaItemRelationProperty), action.Delete(new MetaItemRelationDeleteRequest { Id = copy.Id }).StatusMessage);
            // Removing the copied property frees the copy, which then deletes, leaving the
            // original as the only relation.
            Ok(properties.Delete(new MetaItemRelationPropertyDeleteRequest { Id = copiedProperty.Id }));
            Ok(action.Delete(new MetaItemRelationDeleteRequest { Id = copy.Id }));
            Assert.Equal(relation, Assert.Single(action.Get(new AllMetaItemRelationListRequest()).MetaItemRelations).Id);
        }

        [Fact]
        public void MetaItemRelationPropertyIsCreatedOnItemRelationsChangedCopiedAndDeleted()
        {
            int customer = MetaItem("Customer");
            int order = MetaItem("Order");
            var relations = new MetaItemRelationAction(_test.Db, null);
            // The item relation exists before the property is created, so the property's default
            // has an item relation to land on.
            int relation = relations.Post(new MetaItemRelationRequest { FromMetaItemId = customer, ToMetaItemId = order }).Id;
            int itemRelation = Seed.ItemRelation(_test.Db, Seed.Item(_test.Db, customer, "Contoso"), Seed.Item(_test.Db, order, "Order 1"), relation);
            var action = new MetaItemRelationPropertyAction(_test.Db, null);

            int role = Ok(action.Post(new MetaItemRelationPropertyPostRequest { MetaItemRelationId = relation, Name = "Role", ShortName = "R", ValueType = "FreeValue", DefaultWordValue = "Buyer" })).Id;
            // A name that differs only in case is refused (with a message and no status code).
            var twin = action.Post(new MetaItemRelationPropertyPostRequest { MetaItemRelationId = relation, Name = "role", ValueType = "FreeValue" });
            // Id 0 shows nothing was stored for the name that differs only in case.
            Assert.Equal((0, Resource.MIRelationProperty_SameName_ValidationMessage), (twin.Id, twin.StatusMessage));
            var read = Ok(action.Get(new MetaItemRelationPropertyRequest { Id = role })).MetaItemRelationProperty;
            Assert.Equal(("Role", "R", "Buyer", false), (read.Name, read.ShortName, read.DefaultWordValue, read.IsPropertyInUse));
            // Unknown ids keep the refusal's status (the list and name lookups set none).
            Assert.Equal(("400", null, null), (action.Get(new MetaItemRelationPropertyRequest { Id = role + 100 }).StatusCode,
                action.Get(new MetaItemRelationPropertyListRequest { Id = relation + 100 }).StatusCode,
                action.Get(new MetaItemRelationPropertyByNameRequest { Id = relation + 100, Name = "Role" }).StatusCode));

            // The item relation holds the old default, and follows it to the new one.
            Ok(action.Put(new MetaItemRelationPropertyPutRequest { Id = role, Name = "Part", ShortName = "P", ValueType = "FreeValue", DefaultWordValue = "Payer" }));
            // Name, short name and default are all replaced by the Put, and the property still
            // reads as not in use.
            read = Assert.Single(Ok(action.Get(new MetaItemRelationPropertyListRequest { Id = relation })).MetaItemRelationProperties);
            Assert.Equal(("Part", "P", "Payer", false), (read.Name, read.ShortName, read.DefaultWordValue, read.IsPropertyInUse));
            // Id here is the item relation's id, with IsItemRelation set.
            var held = new ItemRelationPropertyAction(_test.Db, null).Get(new ItemRelationPropertyListRequest { Id = itemRelation, IsItemRelation = true });
            Assert.Equal("Payer", Assert.Single(Ok(held).ItemRelationProperties).PropertyValueWord);

            int client = MetaItem("Client");
            int copy = relations.Post(new MetaItemRelationRequest { FromMetaItemId = client, ToMetaItemId = order }).Id;
            // Target first, source second: the properties of relation are copied onto the Client
            // to Order relation.
            action.CopyMetaItemRelationProperties(copy, relation);
            Assert.Equal("Part", Assert.Single(action.Get(new MetaItemRelationPropertyListRequest { Id = copy }).MetaItemRelationProperties).Name);

            // The delete succeeds while the item relation still holds a value, since the property
            // reads as not in use.
            Ok(action.Delete(new MetaItemRelationPropertyDeleteRequest { Id = role }));
            Assert.Empty(action.Get(new MetaItemRelationPropertyListRequest { Id = relation }).MetaItemRelationProperties);
        }

        [Fact]
        public void MetaItemsAreReadFromTheStoredMetaItems()
        {
            int customer = MetaItem("Customer");
            // Address is created with Customer as its parent, giving Customer one child.
            int address = MetaItem("Address", customer);
            // The clone of Customer reads back with the name Customer, and it counts as a second
            // Customer in GetMetaItemByType.
            int clone = Seed.ClonedMetaItem(_test.Db, customer, _typeId, _enterprisePerspectiveId);
            int roles = Seed.SystemMetaItem(_test.Db, "Generic Roles", _typeId, _enterprisePerspectiveId);
            int contoso = Seed.Item(_test.Db, customer, "Contoso");
            // The enterprise id used by the OrgId lookups is the seeded perspective's
            // HostEnterpriseId.
            int acme = new TestSyncLibrary.Repository.EnterprisePerspectiveRepository(_test.Db).GetById(_enterprisePerspectiveId).HostEnterpriseId;
            var action = new MetaItemAction(_test.Db, null);

            var read = Ok(action.Get(new MetaItemRequest { Id = customer })).MetaItem;
            // ParentId reads as null for a meta item created with parent 0, and EnterpriseId is
            // the perspective's host enterprise.
            Assert.Equal(("Customer", _typeId, acme, (int?)null), (read.Name, read.Type, read.EnterpriseId, read.ParentId));
            Assert.Equal("Address", Assert.Single(read.ChildMetaItems).Name);
            Assert.Equal("Customer", Ok(action.Get(new MetaItemRequest { Id = clone, IncludeChildMetaItems = false })).MetaItem.Name);
            // Name lookups ignore case: "customer" finds Customer and "ADDRESS" finds Address.
            Assert.Equal(customer, Ok(action.Get(new MetaItemByNameRequest { Name = "customer", OrgId = acme })).MetaItem.Id);
            // System meta items are found by name with IsSytemMetaItem set and no OrgId.
            Assert.Equal(roles, Ok(action.Get(new MetaItemByNameRequest { Name = "Generic Roles", IsSytemMetaItem = true })).MetaItem.Id);
            Assert.Equal(address, Ok(action.Get(new MetaItemIdByNameRequest { Name = "ADDRESS" })).MetaItemId);
            // Children are filtered by type; with the seeded type, Address is the only child.
            Assert.Equal("Address", Assert.Single(Ok(action.Get(new MetaItemChildrenRequest { MetaItemId = customer, MetaItemTypeId = _typeId })).MetaItems).Name);

            // Every meta item of the type in the enterprise is listed, the clone and the system
            // meta item included, so Customer appears twice.
            Assert.Equal(new[] { "Address", "Customer", "Customer", "Generic Roles" }, action.GetMetaItemByType("Entity", acme).Select(m => m.Name).OrderBy(n => n));
            Assert.Equal(customer, action.GetMetaItemIdByName("Customer", false));
            Assert.Equal("Customer", action.GetMetaItemWordValue(clone, WordPurpose.Name));
            Assert.Equal(customer, action.GetParentMetaItem(address));
            Assert.True(action.IsMetaItemExists(address));
            // The argument is an item id; the answer is that item's meta item, with the enterprise
            // and perspective names.
            var perspective = action.GetPerspectiveOfMetaItem(contoso);
            Assert.Equal((customer, "Customer", "Acme", "Business"), (perspective.Id, perspective.Name, perspective.EnterpriseName, perspective.PerspectiveName));
            Assert.Equal("Customer", action.GetEnterpriseAndPerspectiveByMetaItemId(clone).Name);
            Assert.Equal(new[] { "Address", "Customer" }, action.GetPerspectiveOfMetaItemByIds(new List<int> { customer, address }).Select(m => m.Name).OrderBy(n => n));

            // The lookups that miss.
            Assert.Equal("400", action.Get(new MetaItemRequest { Id = 0 }).StatusCode);
            // Another enterprise id gives 404 for a name that exists elsewhere, while the
            // id-by-name lookup reports 0 instead of a code.
            Assert.Equal("404", action.Get(new MetaItemByNameRequest { Name = "Customer", OrgId = acme + 1 }).StatusCode);
            Assert.Equal(0, action.Get(new MetaItemIdByNameRequest { Name = "Generic Roles", IsSytemMetaItem = true, OrgId = acme + 1 }).MetaItemId);
            // A type id with no children under Customer gives 404.
            Assert.Equal("404", action.Get(new MetaItemChildrenRequest { MetaItemId = customer, MetaItemTypeId = _typeId + 1 }).StatusCode);
        }
    }
}
