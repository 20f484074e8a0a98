/*
 * Drives the word-validation workflow on a fresh database. Items are seeded as posted words of a
 * process model, listed and counted as new, and validated. They are then modified or deleted, and
 * each change is resolved by rollback or by keeping history. ValidationAction works on the same
 * rows that ItemAction and ItemPropertyAction read, so each assertion checks a state left by an
 * earlier call, and the steps must run in the order written. The second test also checks which
 * malformed or unknown requests give 400 and which give 500.
 */
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ValidationActions;
using TestSyncLibrary.Common;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Word validation (P9): new, modified, deleted and validated words of items made through
    /// their actions, validated through ValidationAction.
    /// </summary>
    public class ValidationTests : IDisposable
    {
        /// <summary>
        /// A new database per test instance keeps the word states of one test out of the other.
        /// </summary>
        private readonly TestDatabase _test = new TestDatabase();

        public void Dispose() => _test.Dispose();

        [Fact]
        public void WordsAreListedCountedAndValidated()
        {
            var db = _test.Db;
            // ProcessModel supplies the ids used below: the Process and Role meta items and the
            // Owner property.
            var m = Seed.ProcessModel(db);
            int billing = Seed.PostedItem(db, m.Process, "Billing");
            int payroll = Seed.PostedItem(db, m.Process, "Payroll");
            int clerk = Seed.PostedItem(db, m.Role, "Clerk");
            Seed.SetProperty(db, payroll, m.Owner, "Bob");
            Seed.SetProperty(db, billing, m.Owner, "Alice");
            // This relation later appears in Billing's mind-map view and is validated by its
            // from-to id.
            Seed.Relate(db, billing, clerk);
            var validation = new ValidationAction(db, null, 1);

            // Ordering the names makes the assertion independent of the row order returned.
            Assert.Equal(new[] { "Billing", "Payroll" }, validation.Get(new NewItemWordListByMetaitemIdRequest { MetaItemId = m.Process }).NewItemWords.Select(w => w.ItemName).OrderBy(n => n));
            // Clerk sits under the Role meta item, so the new-word count for Process is 2, not 3.
            Assert.Equal(2, validation.Get(new ItemWordsCountByMetaitemIdRequest { MetaItemId = m.Process, Category = "All" }).ItemWordsCount.NewItemWordCount);
            // With isMindMap set and ViewType 2, the single Billing entry also carries its
            // property values and relations.
            var mindMap = Assert.Single(validation.Get(new NewItemWordListByItemIdRequest { ItemId = billing, isMindMap = true, ViewType = 2 }).NewItemWords);
            Assert.Equal("Alice", Assert.Single(mindMap.ItemProperties).PropertyValueWord);
            Assert.Equal("Clerk", Assert.Single(mindMap.ItemRelations).ToItemName);

            // Property ids take the form propertyId-itemId and relation ids fromItemId-toItemId.
            // Only Billing's Owner value and the Billing-Clerk link are validated, so Payroll's
            // Owner value stays pending.
            var validated = validation.Post(new ValidateItemWordListRequest { Ids = new List<int> { billing, payroll }, PropertyIds = new List<string> { $"{m.Owner}-{billing}" }, RelationIds = new List<string> { $"{billing}-{clerk}" } });
            Assert.Equal("200", validated.StatusCode);
            // Only Billing's Owner value was validated.
            var properties = new ItemPropertyAction(db, null);
            // With the flag set to true, Billing's list is empty while Payroll still shows its
            // unvalidated Owner value.
            Assert.Empty(properties.Get(new ItemPropertyListRequest { Id = billing }, true).ItemProperties);
            Assert.Equal("Bob", Assert.Single(properties.Get(new ItemPropertyListRequest { Id = payroll }, true).ItemProperties).PropertyValueWord);
            Assert.Empty(validation.Get(new NewItemWordListByMetaitemIdRequest { MetaItemId = m.Process }).NewItemWords);
            // Validated words are read from a property named DeletedItemWords, and both validated
            // items appear there.
            Assert.Equal(new[] { "Billing", "Payroll" }, validation.Get(new ValidatedMetaitemWordListByMetaitemIdRequest { MetaitemId = m.Process }).DeletedItemWords.Select(w => w.ItemName).OrderBy(n => n));

            var items = new ItemAction(db, null, 1);
            // Renaming a validated item makes it a modified word that keeps its last validated
            // name as OldValidatedWord.
            items.Put(new ItemPutRequest { Id = billing, Name = "Invoicing" });
            var modified = Assert.Single(validation.Get(new ModifiedItemWordListByMetaitemIdRequest { MetaItemId = m.Process }).ModifiedItemWords);
            Assert.Equal(("Invoicing", "Billing"), (modified.ItemName, modified.OldValidatedWord));
            Assert.Equal(1, validation.Get(new ItemWordsCountByItemIdRequest { ItemId = billing, Category = "Modified" }).ItemWordsCount.ModifiedItemWordCount);
            // Rollback restores the last validated name, so the item reads Billing again and drops
            // off the modified list.
            Assert.Equal("200", validation.Post(new ValidateItemWordListRequest { Ids = new List<int> { billing }, ModifyOption = "Rollback" }).StatusCode);
            Assert.Equal("Billing", items.Get(billing));
            Assert.Empty(validation.Get(new ModifiedItemWordListByItemIdRequest { ItemId = billing }).ModifiedItemWords);

            // Deleting a validated item lists it as a deleted word until the deletion is resolved.
            items.Delete(new ItemDeleteRequest { Id = payroll });
            Assert.Equal("Payroll", Assert.Single(validation.Get(new DeletedItemWordListByMetaitemIdRequest { MetaItemId = m.Process }).ItemWords).ItemName);
            Assert.Equal(1, validation.Get(new ItemWordsCountByMetaitemIdRequest { MetaItemId = m.Process, Category = "Deleted" }).ItemWordsCount.DeletedItemWordCount);
            // DeleteButKeepHistory confirms the deletion and clears the item from the deleted
            // list.
            Assert.Equal("200", validation.Post(new ValidateItemWordListRequest { Ids = new List<int> { payroll }, DeleteOption = "DeleteButKeepHistory" }).StatusCode);
            Assert.Empty(validation.Get(new DeletedItemWordListByItemIdRequest { ItemId = payroll }).ItemWords);
        }

        [Fact]
        public void DeletionRollsBackAndBadRequestsAreRefused()
        {
            var db = _test.Db;
            var m = Seed.ProcessModel(db);
            int billing = Seed.PostedItem(db, m.Process, "Billing");
            var validation = new ValidationAction(db, null, 1);
            // Billing is validated first so that deleting it produces a pending deleted word.
            validation.Post(new ValidateItemWordListRequest { Ids = new List<int> { billing } });
            new ItemAction(db, null, 1).Delete(new ItemDeleteRequest { Id = billing });

            // An unknown DeleteOption value gives 400.
            Assert.Equal("400", validation.Post(new ValidateItemWordListRequest { Ids = new List<int> { billing }, DeleteOption = "Purge" }).StatusCode);
            // A property id without the -itemId part gives 500, not 400.
            Assert.Equal("500", validation.Post(new ValidateItemWordListRequest { PropertyIds = new List<string> { "7" } }).StatusCode);
            // Meta item id 0 and an id that matches no meta item both give 400.
            Assert.Equal("400", validation.Get(new NewItemWordListByMetaitemIdRequest { MetaItemId = 0 }).StatusCode);
            Assert.Equal("400", validation.Get(new DeletedItemWordListByMetaitemIdRequest { MetaItemId = m.Process + 100 }).StatusCode);
            // Category matching is case-sensitive. Lower-case deleted still returns 200, but the
            // deleted count stays 0 even though one deletion is pending.
            var lowerCase = validation.Get(new ItemWordsCountByMetaitemIdRequest { MetaItemId = m.Process, Category = "deleted" });
            Assert.Equal(("200", 0), (lowerCase.StatusCode, lowerCase.ItemWordsCount.DeletedItemWordCount));

            // Rolling the deletion back clears it and brings Billing back into its meta item's
            // item list.
            Assert.Equal("200", validation.Post(new ValidateItemWordListRequest { Ids = new List<int> { billing }, DeleteOption = "Rollback" }).StatusCode);
            Assert.Empty(validation.Get(new DeletedItemWordListByItemIdRequest { ItemId = billing }).ItemWords);
            Assert.Equal("Billing", Assert.Single(new ItemAction(db, null, 1).Get(new ItemListByMetaItemRequest { Id = m.Process }).Items).Name);
        }
    }
}
