/*
 * Drives the item-level action classes end to end against a database that each test builds for
 * itself. Each test seeds a small meta model through the Seed helpers, then calls one or more
 * actions (items, item properties, item relations, relation properties, item–meta-item links) and
 * checks the string status codes and the values read back. xUnit creates a new class instance for
 * every Fact, so the field initializer gives each test its own TestDatabase, and Dispose releases
 * it afterwards. Actions are built directly from the context with a null second argument;
 * ItemAction also takes user id 1, which the tree reads repeat as ModifiedBy.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemMetaitemRelationActions;
using TestSyncLibrary.Actions.ItemMetaitemRelationPropertyActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
using TestSyncLibrary.Actions.MetaItemRelationPropertyActions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Resources.Resources;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Common.Util;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Item jobs (P1-P6) through the action classes on the SQL Server stand-in.
    /// </summary>
    public class ItemJobTests : IDisposable
    {
        /// <summary>
        /// One database per test instance; every Seed call and action in a test reads and writes
        /// this context, so a test sees only what it seeded itself.
        /// </summary>
        private readonly TestDatabase _test = new TestDatabase();

        /// <summary>
        /// xUnit calls this after each test. The next test builds its own TestDatabase through the
        /// field initializer.
        /// </summary>
        public void Dispose() => _test.Dispose();

        [Fact]
        public void ItemIsCreatedReadRenamedPublishedAndDeleted()
        {
            // ItemModel returns a pair of meta items; this test needs only the first, which takes
            // root items.
            var (app, _) = Seed.ItemModel(_test.Db);
            Seed.MetaItemProperty(_test.Db, app, "Owner", MetaItemPropertyValueType.FreeValue, "Nobody");
            var items = new ItemAction(_test.Db, null, 1);

            var created = items.Post(new ItemPostRequest { MetaItemId = app, Name = "Billing", ShortName = "BILLING", Description = "Pays" });
            Assert.Equal("200", created.StatusCode);
            var read = items.Get(new ItemRequest { Id = created.Id, IncludeProperties = true }).Item;
            Assert.Equal(("Billing", "Billing", "Pays"), (read.Name, read.ShortName, read.Description));
            Assert.Equal("Nobody", Assert.Single(read.ItemProperties).PropertyValueWord);
            // The same item is read through the id-only request type, and the name must match the
            // full read.
            Assert.Equal("Billing", items.Get(new ItemRequestById { Id = created.Id }).Item.Name);
            Assert.Equal("Billing", Assert.Single(items.Get(new ItemListByMetaItemRequest { Id = app }).Items).Name);
            Assert.Equal("Billing", Assert.Single(items.GetItemsTree(new ItemListByMetaItemRequest { Id = app, ModifiedBy = 1 }).Items).Name);
            // A validated tree loads no draft items, as the flat list does.
            var validated = items.GetItemsTree(new ItemListByMetaItemRequest { Id = app, ModifiedBy = 1, Validated = true });
            Assert.Equal("200", validated.StatusCode);
            Assert.Empty(validated.Items);

            Assert.Equal("200", items.Put(new ItemPutRequest { Id = created.Id, Name = "Invoicing", ShortName = "Inv", Description = "Pays" }).StatusCode);
            Assert.Equal("Invoicing", items.Get(created.Id));

            var published = items.Publish(new ItemPublishRequest { Id = created.Id });
            Assert.Equal("200", published.StatusCode);
            // After one Publish, the published list holds exactly this item under its new name.
            Assert.Equal("Invoicing", Assert.Single(items.Get(new PublishedItemsRequest()).Items).Name);

            // Delete hides the item from the meta item's list. The last test shows that the row
            // stays in the repository with a longer status history.
            Assert.Equal("200", items.Delete(new ItemDeleteRequest { Id = created.Id }).StatusCode);
            Assert.Empty(items.Get(new ItemListByMetaItemRequest { Id = app }).Items);
        }

        [Fact]
        public void ItemIsCopiedWithRelationsAndDiagramsMovedAndReordered()
        {
            var (app, module) = Seed.ItemModel(_test.Db);
            Seed.MetaItemRelation(_test.Db, app, app);
            int owner = Seed.MetaItemProperty(_test.Db, app, "Owner", MetaItemPropertyValueType.FreeValue);
            int billing = Seed.PostedItem(_test.Db, app, "Billing");
            new ItemPropertyAction(_test.Db, null).Put(new ItemPropertyPutRequest { ItemId = billing, MetaItemPropertyId = owner, ValueWord = "Alice" });
            int payroll = Seed.PostedItem(_test.Db, app, "Payroll");
            int ledger = Seed.PostedItem(_test.Db, module, "Ledger", billing);
            Seed.PostedItem(_test.Db, module, "Journal", billing);
            Seed.PostedItem(_test.Db, module, "Entry", ledger);
            new ItemRelationAction(_test.Db, null).Post(new ItemRelationPostRequest { FromItemId = billing, ToItemId = payroll });
            new DiagramRepository(_test.Db).Add(new Diagram { Name = "Flows", StartPointItemId = billing, DiagramJson = "{\"nodes\":[],\"links\":[]}" });
            var items = new ItemAction(_test.Db, null, 1);

            // The request property is spelled DestinationMetaItemtId. The copy receives its own id
            // and the requested name.
            var copy = items.Copy(new ItemCopyRequest { Id = billing, DestinationMetaItemtId = app, ItemName = "Billing 2" });
            Assert.Equal("200", copy.StatusCode);
            var copied = items.Get(new ItemRequest { Id = copy.Id, IncludeProperties = true }).Item;
            Assert.Equal("Billing 2", copied.Name);
            Assert.Equal("Alice", Assert.Single(copied.ItemProperties).PropertyValueWord);
            // The copy carries the children and theirs.
            Assert.Equal(new[] { "Journal", "Ledger" }, copied.ChildItems.Select(c => c.Name).OrderBy(n => n));
            Assert.Equal("Entry", Assert.Single(copied.ChildItems.Single(c => c.Name == "Ledger").ChildItems).Name);
            // The same object copies the same item again.
            Assert.Equal("200", items.Copy(new ItemCopyRequest { Id = billing, DestinationMetaItemtId = app, ItemName = "Billing 4" }).StatusCode);

            // Unlike Copy, this variant also copies relations and diagrams. The result is checked
            // through the relation list and the diagram repository.
            var withDiagrams = items.CopyWithDiagrams(new ItemCopyWithDiagramsRequest { Id = billing, DestinationMetaItemtId = app, ItemName = "Billing 3" });
            Assert.Equal("200", withDiagrams.StatusCode);
            var relations = new ItemRelationAction(_test.Db, null).Get(new ItemRelationListByItemIdRequest { Id = withDiagrams.Id }).ItemRelations;
            var relation = Assert.Single(relations);
            // The copied relation starts at the new item but still ends at the original Payroll,
            // so only the "from" side is redirected.
            Assert.Equal(("Billing 3", "Payroll"), (relation.FromItemName, relation.ToItemName));
            Assert.Equal("Flows", Assert.Single(new DiagramRepository(_test.Db).GetDiagramsByStartPoint(withDiagrams.Id)).Name);
            Assert.Equal(new[] { "Journal", "Ledger" }, items.Get(new ChildItemsRequest { Id = withDiagrams.Id }).Items.Select(i => i.Name).OrderBy(n => n));

            // Ledger moves from Billing to Payroll, which leaves Journal as Billing's only earlier
            // child.
            Assert.Equal("200", items.Move(new ItemMoveRequest { Id = ledger, DestinationItemId = payroll }).StatusCode);
            Assert.Equal(payroll, items.Get(new ItemRequest { Id = ledger }).Item.ParentId);

            int audit = Seed.PostedItem(_test.Db, module, "Audit", billing);
            Assert.Equal("200", items.ReOrder(new ItemReOrderRequest { Id = audit, ParentId = billing, DestinationId = 0 }).StatusCode);
            Assert.Equal(new[] { "Audit", "Journal" }, items.Get(new ChildItemsRequest { Id = billing }).Items.Select(i => i.Name));
            // A root item is reordered among the root items of its meta item.
            Assert.Equal("200", items.ReOrder(new ItemReOrderRequest { Id = payroll, DestinationId = 0 }).StatusCode);
            // Moving Payroll to position 0 gives it Sequence 1 and pushes Billing down to 2.
            Assert.Equal(1, items.Get(new ItemRequest { Id = payroll }).Item.Sequence);
            Assert.Equal(2, items.Get(new ItemRequest { Id = billing }).Item.Sequence);
        }

        [Fact]
        public void ItemPropertyValuesAreAddedSetReadAndDeletedWithPasswordsEncrypted()
        {
            var (app, _) = Seed.ItemModel(_test.Db);
            int billing = Seed.PostedItem(_test.Db, app, "Billing");
            int owner = Seed.MetaItemProperty(_test.Db, app, "Owner", MetaItemPropertyValueType.FreeValue, "Nobody");
            int secret = Seed.MetaItemProperty(_test.Db, app, "Secret", MetaItemPropertyValueType.Password);
            var properties = new ItemPropertyAction(_test.Db, null);

            var posted = properties.Post(new ItemPropertyPostRequest { ItemId = billing, MetaItemPropertyId = owner });
            Assert.Equal("200", posted.StatusCode);
            Assert.Equal("Nobody", properties.Get(new ItemPropertyRequest { Id = posted.Id }).ItemProperty.PropertyValueWord);
            Assert.Equal("200", properties.Put(new ItemPropertyPutRequest { Id = posted.Id, ItemId = billing, MetaItemPropertyId = owner, ValueWord = "Alice" }).StatusCode);
            var password = properties.Put(new ItemPropertyPutRequest { ItemId = billing, MetaItemPropertyId = secret, ValueWord = "s3cret" });

            // The lookup is by item id plus meta property id. For a Password-type property the
            // stored word is not the plain text.
            var stored = properties.Get(new ItemPropertyByMetaItemPropertyIdRequest { Id = billing, MetaItemPropertyId = secret }).ItemProperty.PropertyValueWord;
            Assert.NotEqual("s3cret", stored);
            // Decrypting the stored word with the same CryptorEngine gives back the value that was
            // put.
            Assert.Equal("s3cret", CryptorEngine.Decrypt(stored, true));
            Assert.Equal("Alice", properties.Get(new ItemPropertyRequest { Id = posted.Id }).ItemProperty.PropertyValueWord);

            Assert.Equal("200", properties.Delete(new ItemPropertyRequest { Id = password.Id }).StatusCode);
            // Only the password value is gone; the list for the item is checked for the missing
            // Id, not for emptiness.
            Assert.DoesNotContain(properties.Get(new ItemPropertyListRequest { Id = billing }).ItemProperties, p => p.Id == password.Id);
        }

        [Fact]
        public void ItemRelationsArePostedOneAndAsListReadAndDeleted()
        {
            var (app, _) = Seed.ItemModel(_test.Db);
            Seed.MetaItemRelation(_test.Db, app, app);
            int billing = Seed.PostedItem(_test.Db, app, "Billing");
            int payroll = Seed.PostedItem(_test.Db, app, "Payroll");
            int ledger = Seed.PostedItem(_test.Db, app, "Ledger");
            var relations = new ItemRelationAction(_test.Db, null);

            var one = relations.Post(new ItemRelationPostRequest { FromItemId = billing, ToItemId = payroll });
            Assert.Equal("200", one.StatusCode);
            // RelationArray is a JSON array of objects with FromItemId and ToItemId, built here by
            // string concatenation around the two ids.
            Assert.Equal("200", relations.Post(new ItemRelationPostListRequest { RelationArray = "[{\"FromItemId\":" + billing + ",\"ToItemId\":" + ledger + "}]" }).StatusCode);
            var read = relations.Get(new ItemRelationByIdRequest { Id = one.Id }).ItemRelation;
            Assert.Equal(("Billing", "Payroll"), (read.FromItemName, read.ToItemName));
            // Both the single post and the list post produce relations from Billing, sorted here
            // by target name.
            Assert.Equal(new[] { "Ledger", "Payroll" }, relations.Get(new ItemRelationListByItemIdRequest { Id = billing }).ItemRelations.Select(r => r.ToItemName).OrderBy(n => n));

            Assert.Equal("200", relations.Delete(new ItemRelationDeleteRequest { Id = one.Id }).StatusCode);
            // Deleting one relation leaves only the one made from the JSON list.
            Assert.Equal("Ledger", Assert.Single(relations.Get(new ItemRelationListByItemIdRequest { Id = billing }).ItemRelations).ToItemName);
        }

        [Fact]
        public void FavouriteTasksAreCappedByTheSetting()
        {
            int perspective = Seed.EnterprisePerspective(_test.Db, "Enterprise", "Perspective", out _);
            int employee = Seed.MetaItem(_test.Db, "Employee", Seed.MetaItemType(_test.Db, "SystemUser"), perspective);
            int task = Seed.MetaItem(_test.Db, "Task", Seed.MetaItemType(_test.Db, "Task"), perspective);
            Seed.MetaItemRelation(_test.Db, employee, task);
            int alice = Seed.PostedItem(_test.Db, employee, "Alice");
            var relations = new ItemRelationAction(_test.Db, null);

            // App.config allows two favourites (MaxFavoriteTaskAllowed).
            var answers = new[] { "Plan", "Build", "Ship" }.Select(name => relations.Post(new ItemRelationPostRequest
            {
                FromItemId = alice,
                ToItemId = Seed.PostedItem(_test.Db, task, name),
                IsFavoriteTaskRelation = true
            })).ToList();

            Assert.Equal(new[] { "200", "200", "300" }, answers.Select(a => a.StatusCode));
            Assert.Equal(Resource.FavoriteMaxReached, answers[2].StatusMessage);
            // The count is 2, so the refused third relation was not stored.
            Assert.Equal(2, relations.GetUserAndTaskItemRelationList(alice, 0).Count);
        }

        [Fact]
        public void RelationPropertyValuesAreSetOnItemRelationsAndItemMetaItemLinks()
        {
            var (app, module) = Seed.ItemModel(_test.Db);
            int relation = Seed.MetaItemRelation(_test.Db, app, app);
            int billing = Seed.PostedItem(_test.Db, app, "Billing");
            int itemRelation = new ItemRelationAction(_test.Db, null).Post(new ItemRelationPostRequest { FromItemId = billing, ToItemId = Seed.PostedItem(_test.Db, app, "Payroll") }).Id;
            int role = new MetaItemRelationPropertyAction(_test.Db, null).Post(new MetaItemRelationPropertyPostRequest { MetaItemRelationId = relation, Name = "Role", ValueType = "FreeValue", DefaultWordValue = "Peer" }).Id;
            var irp = new ItemRelationPropertyAction(_test.Db, null);

            // Even so, the existing relation already holds one value for it, named "Role" with the
            // default "Peer".
            var derived = Assert.Single(irp.Get(new ItemRelationPropertyListRequest { Id = itemRelation }).ItemRelationProperties);
            Assert.Equal(("Role", "Peer"), (derived.Name, derived.PropertyValueWord));
            irp.Put(new ItemRelationPropertyPutRequest { ItemRelationId = itemRelation, MetaItemRelationPropertyId = role, ValueWord = "Feeds" });
            Assert.Equal("Feeds", irp.Get(new ItemRelationPropertyRequest { Id = derived.Id }).ItemRelationProperty.PropertyValueWord);
            Assert.Equal("200", irp.Delete(new ItemRelationPropertyRequest { Id = derived.Id }).StatusCode);
            Assert.Equal("200", irp.Post(new ItemRelationPropertyPostRequest { ItemRelationId = itemRelation, MetaItemRelationPropertyId = role }).StatusCode);
            Assert.Equal("Peer", irp.Get(new ItemRelationPropertyByMetaItemPropertyIdRequest { Id = itemRelation, ItemRelationPropertyId = role }).ItemRelationProperty.PropertyValueWord);

            // ItemIds is a string of item ids; here it holds a single id.
            int link = new ItemMetaitemRelationAction(_test.Db, null).Post(new ItemMetaitemRelationPostRequest { ItemIds = billing.ToString(), MetaitemId = module }).Id;
            var imrp = new ItemMetaitemRelationPropertyAction(_test.Db, null);
            // Link properties carry their own name, type and default word, here "10" for a Number.
            var budget = imrp.Post(new ItemMetaitemRelationPropertyPostRequest { ItemMetaitemRelationId = link, Name = "Budget", ValueType = "Number", DefaultWordValue = "10" });
            Assert.Equal("200", budget.StatusCode);
            Assert.Equal("200", imrp.Put(new ItemMetaitemRelationPropertyPutRequest { Id = budget.Id, Name = "Budget", ValueType = "Number", DefaultWordValue = "20" }).StatusCode);
            // A Put that carries no default keeps the stored one.
            Assert.Equal("200", imrp.Put(new ItemMetaitemRelationPropertyPutRequest { Id = budget.Id, Name = "Budget", ShortName = "B", ValueType = "Number" }).StatusCode);
            Assert.Equal("20", imrp.Get(new ItemMetaitemRelationPropertyRequest { Id = budget.Id }).ItemMetaitemRelationProperty.DefaultWordValue);
            // An item relation holds one value of each of the link's properties, and lists them for a user by name.
            Seed.MetaItemRelation(_test.Db, module, app);
            int feeds = new ItemRelationAction(_test.Db, null).Post(new ItemRelationPostRequest { FromItemId = Seed.PostedItem(_test.Db, module, "Ledger", billing), ToItemId = billing }).Id;
            int approver = imrp.Post(new ItemMetaitemRelationPropertyPostRequest { ItemMetaitemRelationId = link, Name = "Approver", ValueType = "FreeValue" }).Id;
            // Values for link properties are set through ItemMetaItemRelationPropertyId instead of
            // MetaItemRelationPropertyId.
            Assert.Equal("200", irp.Put(new ItemRelationPropertyPutRequest { ItemRelationId = feeds, ItemMetaItemRelationPropertyId = budget.Id, ValueWord = "30" }).StatusCode);
            Assert.Equal("200", irp.Put(new ItemRelationPropertyPutRequest { ItemRelationId = feeds, ItemMetaItemRelationPropertyId = approver, ValueWord = "Ann" }).StatusCode);
            // A second Post of a property that already has a value on this relation is refused
            // with "400".
            Assert.Equal("400", irp.Post(new ItemRelationPropertyPostRequest { ItemRelationId = feeds, ItemMetaItemRelationPropertyId = budget.Id }).StatusCode);
            var listed = irp.Get(new ItemRelationPropertyListRequest { Id = feeds, UserId = billing });
            Assert.Equal("200", listed.StatusCode);
            Assert.Equal(new[] { ("Approver", "Ann"), ("Budget", "30") }, listed.ItemRelationProperties.Select(p => (p.ItemMetaItemProperty.Name, p.PropertyValueWord)));
            Assert.Equal("200", imrp.Delete(new ItemMetaitemRelationPropertyDeleteRequest { Id = approver }).StatusCode);
            // A value is posted only on an item relation that exists.
            int notARelation = Seed.PostedItem(_test.Db, app, "Spare");
            // The id belongs to an item, not an item relation, so both the Post and the Get answer
            // "400".
            Assert.Equal("400", irp.Post(new ItemRelationPropertyPostRequest { ItemRelationId = notARelation, MetaItemRelationPropertyId = role }).StatusCode);
            Assert.Equal("400", irp.Get(new ItemRelationPropertyByMetaItemPropertyIdRequest { Id = notARelation, ItemRelationPropertyId = role }).StatusCode);
            var wrapped = new WrapperItemMetaItemRelationPropertyAction(_test.Db, null).Get(new WrapperItemMetaitemRelationPropertyRequest { Id = budget.Id }).ItemMetaitemRelationProperty;
            Assert.Equal(("Budget", "20"), (wrapped.Name, wrapped.PropertyValueWord));
            Assert.Equal("200", imrp.Delete(new ItemMetaitemRelationPropertyDeleteRequest { Id = budget.Id }).StatusCode);
            // Deleting both link properties leaves the link with none.
            Assert.Empty(imrp.Get(new ItemMetaitemRelationPropertyListRequest { Id = link }).ItemMetaitemRelationProperties);
        }

        [Fact]
        public void ItemsAreLinkedToMetaItemsReadAndUnlinked()
        {
            var (app, module) = Seed.ItemModel(_test.Db);
            int billing = Seed.PostedItem(_test.Db, app, "Billing");
            var links = new ItemMetaitemRelationAction(_test.Db, null);

            var posted = links.Post(new ItemMetaitemRelationPostRequest { ItemIds = billing.ToString(), MetaitemId = module });
            Assert.Equal("200", posted.StatusCode);
            // The link reads the same from either side, by item id and by meta item id.
            Assert.Equal(module, Assert.Single(links.Get(new ItemMetaitemRelationByItemIdRequest { ItemId = billing }).ItemMetaitemRelations).MetaitemId);
            Assert.Equal(billing, Assert.Single(links.Get(new ItemMetaitemRelationByMetaitemIdRequest { MetaitemId = module }).ItemMetaitemRelations).ItemId);
            int clone = Seed.ClonedMetaItem(_test.Db, module, new MetaItemRepository(_test.Db).GetById(module).Type, 0);
            int payroll = Seed.PostedItem(_test.Db, app, "Payroll");
            links.Post(new ItemMetaitemRelationPostRequest { ItemIds = payroll.ToString(), MetaitemId = module });

            Assert.Equal("200", links.Delete(new ItemMetaitemRelationDeleteRequest { Id = posted.Id }).StatusCode);
            Assert.Empty(links.Get(new ItemMetaitemRelationByItemIdRequest { ItemId = billing }).ItemMetaitemRelations);
            // Another item's link to the meta item's clone stays.
            Assert.Equal(payroll, Assert.Single(new ItemMetaitemRelationRepository(_test.Db).GetAllRelationByMetaItemId(clone)).ItemId);

            // A link whose web-method properties cannot be built (a web method, but no input-parameter meta item) is reported as failed.
            int webMethods = Seed.MetaItem(_test.Db, "Web methods", Seed.MetaItemType(_test.Db, "WebMethod"), new EnterprisePerspectiveRepository(_test.Db).GetAll().First().Id);
            int ledger = Seed.PostedItem(_test.Db, app, "Ledger");
            new ItemRepository(_test.Db).Add(new Item { MetaItemId = webMethods, ParentId = ledger, Name = "Get", Status = Seed.Live });
            // The failed link is answered "500", unlike the "400" answers for request mistakes.
            Assert.Equal("500", links.Post(new ItemMetaitemRelationPostRequest { ItemIds = ledger.ToString(), MetaitemId = module }).StatusCode);
        }

        [Fact]
        public void HarmlessMistakesAreAnsweredWithTheCodesOwnStatusAndMessage()
        {
            var (app, module) = Seed.ItemModel(_test.Db);
            int billing = Seed.PostedItem(_test.Db, app, "Billing");
            var items = new ItemAction(_test.Db, null, 1);
            // The expected text is the RecordNotFound template filled with the Item system meta
            // item. Some rows below prefix it with "Parent " or "StartPoint ".
            string itemNotFound = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
            // This first link makes the identical Post in the last row a duplicate.
            new ItemMetaitemRelationAction(_test.Db, null).Post(new ItemMetaitemRelationPostRequest { ItemIds = billing.ToString(), MetaitemId = module });

            // Each row pairs a call with its expected status and message. The rows cover a blank
            // name, a name clash that differs only in case, a child item posted without a parent,
            // a delete of an unknown id, a copy with no destination, reads of unknown ids, a
            // relation to an unknown item, and a duplicate link.
            var answers = new (AbstractResponse answer, string status, string message)[]
            {
                (items.Post(new ItemPostRequest { MetaItemId = app, Name = " " }), "400", Resource.InvalidRequestMessage),
                (items.Post(new ItemPostRequest { MetaItemId = app, Name = "billing" }), "400", Resource.ItemWithNameExists),
                (items.Post(new ItemPostRequest { MetaItemId = module, Name = "Ledger" }), "400", "Parent " + itemNotFound),
                (items.Delete(new ItemDeleteRequest { Id = 999 }), "400", itemNotFound),
                (items.Copy(new ItemCopyRequest { Id = billing, ItemName = "Billing 2" }), "400", Resource.CopyItemInvalidRequest),
                (new ItemPropertyAction(_test.Db, null).Get(new ItemPropertyRequest { Id = 999 }), "400", string.Format(Resource.RecordNotFound, SystemMetaItems.ItemProperty)),
                (new ItemRelationAction(_test.Db, null).Post(new ItemRelationPostRequest { FromItemId = billing, ToItemId = 999 }), "400", "StartPoint " + itemNotFound),
                (new ItemRelationPropertyAction(_test.Db, null).Get(new ItemRelationPropertyRequest { Id = 999 }), "400", string.Format(Resource.RecordNotFound, SystemMetaItems.ItemRelationProperty)),
                (new ItemMetaitemRelationAction(_test.Db, null).Post(new ItemMetaitemRelationPostRequest { ItemIds = billing.ToString(), MetaitemId = module }), "400", Resource.RelationAlreadyExists),
            };

            // Status and message are compared as one pair, so a failing row shows both values.
            Assert.All(answers, a => Assert.Equal((a.status, a.message), (a.answer.StatusCode, a.answer.StatusMessage)));
        }

        [Fact]
        public void StatusHistoriesAreListsThatPublishToggleAndDeleteAppend()
        {
            var (app, _) = Seed.ItemModel(_test.Db);
            int secret = Seed.MetaItemProperty(_test.Db, app, "Secret", MetaItemPropertyValueType.Password);
            int billing = Seed.PostedItem(_test.Db, app, "Billing");
            var items = new ItemAction(_test.Db, null, 1);
            var properties = new ItemPropertyAction(_test.Db, null);
            // Parses a JSON status history into the list of its Status numbers, in order.
            int[] Statuses(string json) => System.Text.Json.JsonSerializer.Deserialize<List<StatusDto>>(json).Select(s => s.Status).ToArray();

            // The first Publish gives the history [1, 3]; publishing again gives [1], so Publish
            // toggles.
            Assert.Equal(new[] { 1, 3 }, Statuses(items.Publish(new ItemPublishRequest { Id = billing }).ItemStatus));
            Assert.Equal(new[] { 1 }, Statuses(items.Publish(new ItemPublishRequest { Id = billing }).ItemStatus));

            int property = properties.Put(new ItemPropertyPutRequest { ItemId = billing, MetaItemPropertyId = secret, ValueWord = "first" }).Id;
            // The second Put on the same value id replaces the word. GetItemPropertyWords then
            // holds two entries: the old one's history grows to [1, 4] and the new one starts at
            // [1].
            properties.Put(new ItemPropertyPutRequest { Id = property, ItemId = billing, MetaItemPropertyId = secret, ValueWord = "second" });
            var words = properties.GetItemPropertyWords(property);
            Assert.Equal(new[] { new[] { 1, 4 }, new[] { 1 } }, words.Select(w => w.Status.Select(s => s.Status).ToArray()));
            Assert.Equal("second", CryptorEngine.Decrypt(properties.Get(new ItemPropertyRequest { Id = property }).ItemProperty.PropertyValueWord, true));

            items.Delete(new ItemDeleteRequest { Id = billing });
            Assert.Equal(new[] { 1, 4 }, Statuses(new ItemRepository(_test.Db).GetById(billing).Status));
            Assert.Equal("", items.Get(billing));
        }
    }
}
