using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Seeds for the user, permission, web shop and utility tests.
    /// </summary>
    public static partial class Seed
    {
        /// <summary>
        /// A meta item property made through MetaItemPropertyAction, with the implementation term that
        /// the task move matches source and target properties by (nothing in the library writes one).
        /// </summary>
        public static int TaskProperty(IGenericDatabase db, int metaItemId, string name, int valueMetaItemId)
        {
            int id = new TestSyncLibrary.Actions.MetaItemPropertyActions.MetaItemPropertyAction(db, null).Post(new TestSyncLibrary.Actions.MetaItemPropertyActions.MetaItemPropertyPostRequest { MetaItemId = metaItemId, Name = name, ValueType = "Object", ValueMetaItemId = valueMetaItemId }).Result.Id;
            new MetaItemPropertyWordRepository(db).Add(new MetaItemPropertyWord { MetaItemPropertyId = id, WordId = Word(db, name), WordPurpose = (int)TestSyncLibrary.Common.Enums.WordPurpose.Implementation_term, Status = Live });
            return id;
        }

        /// <summary>
        /// A system meta item: a meta item whose name word has the root word "MetaItem" as its semantic word.
        /// </summary>
        public static int SystemMetaItem(IGenericDatabase db, string name, int typeId, int enterprisePerspectiveId)
        {
            int id = MetaItem(db, name, typeId, enterprisePerspectiveId);
            var words = new WordRepository(db);
            var root = words.GetWordByValue("MetaItem").FirstOrDefault(w => w.SemanticWordId == null);
            int rootId = root != null ? root.Id : Word(db, "MetaItem");
            var word = words.GetById(new MetaItemWordRepository(db).GetAll().Single(w => w.MetaItemId == id).WordId);
            word.SemanticWordId = rootId;
            words.Update(word);
            return id;
        }

        /// <summary>
        /// A new enterprise, which must get the given id, holding a Task meta item that items of
        /// fromMetaItemId may relate to (the target of a task import); returns the Task meta item id.
        /// </summary>
        public static int ImportTarget(IGenericDatabase db, int enterpriseId, int fromMetaItemId)
        {
            int ep = EnterprisePerspective(db, "Org", "Tasks", out int id);
            if (id != enterpriseId)
            {
                throw new InvalidOperationException("Seed enterprise got id " + id);
            }
            int taskMetaItemId = MetaItem(db, "Task", MetaItemType(db, "Task"), ep);
            MetaItemRelation(db, fromMetaItemId, taskMetaItemId);
            return taskMetaItemId;
        }

        /// <summary>
        /// Relates two items through ItemRelationAction, first adding the meta item relation that it
        /// requires (nothing in the library creates one without a meta-model editor).
        /// </summary>
        public static void Relation(IGenericDatabase db, int fromItemId, int toItemId)
        {
            var items = new ItemRepository(db);
            int fromMetaItemId = items.GetById(fromItemId).MetaItemId, toMetaItemId = items.GetById(toItemId).MetaItemId;
            var metaRelations = new MetaItemRelationRepository(db);
            if (!metaRelations.GetMetaItemRelationsByMetaItemIds(fromMetaItemId, toMetaItemId).Any())
            {
                metaRelations.Add(new MetaItemRelation { FromMetaItemId = fromMetaItemId, ToMetaItemId = toMetaItemId, IsPrimary = true, Status = Live });
            }
            var response = new ItemRelationAction(db, null).Post(new ItemRelationPostRequest { FromItemId = fromItemId, ToItemId = toItemId, TenantId = "t1" });
            if (response.StatusCode != "200")
            {
                throw new InvalidOperationException("Seed relation: " + response.StatusCode + " " + response.StatusMessage);
            }
        }
    }
}
