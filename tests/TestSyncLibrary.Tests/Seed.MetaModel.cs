using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Seeds for the meta-model tests: items and item relations as the item jobs store them
    /// (those jobs have their own tests), written through the repositories.
    /// </summary>
    public static partial class Seed
    {
        /// <summary>A live item of the meta item, with its name word.</summary>
        public static int Item(IGenericDatabase db, int metaItemId, string name)
        {
            int id = new ItemRepository(db).Add(new Item { MetaItemId = metaItemId, Name = name, Status = Live, Style = "{}" }).Id;
            new ItemWordRepository(db).Add(new ItemWord { ItemId = id, WordId = Word(db, name), WordPurpose = (int)WordPurpose.Name, Status = Live });
            return id;
        }

        /// <summary>A live item relation of the meta item relation between two items.</summary>
        public static int ItemRelation(IGenericDatabase db, int fromItemId, int toItemId, int metaItemRelationId)
        {
            return new ItemRelationRepository(db).Add(new ItemRelation { FromItemId = fromItemId, ToItemId = toItemId, MetaItemRelationId = metaItemRelationId, IsPrimary = true, Status = Live }).Id;
        }

        /// <summary>A live clone of the meta item: it has no words of its own.</summary>
        public static int ClonedMetaItem(IGenericDatabase db, int sourceMetaItemId, int typeId, int enterprisePerspectiveId)
        {
            int id = new MetaItemRepository(db).Add(new MetaItem { Type = typeId, ClonedMetaItemId = sourceMetaItemId, Status = Live, Style = "{}" }).Id;
            new MetaItemEnterprisePerspectiveRepository(db).Add(new MetaItemEnterprisePerspective { MetaItemId = id, EnterprisePerspectiveId = enterprisePerspectiveId, Status = Live });
            return id;
        }
    }
}
