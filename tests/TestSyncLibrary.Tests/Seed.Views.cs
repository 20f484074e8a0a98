using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.MetaItemRelationActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Seeds for the validation, view, export and diagram jobs: a meta model of "Process" with the
    /// child meta item "Step" and a "Process"-"Role" relation, items, property values and
    /// relations made through their actions, and views made through ViewAction.
    /// </summary>
    public static partial class Seed
    {
        public sealed class ViewModel
        {
            public int Perspective, Process, Step, Role, Owner, ViewType;
        }

        /// <summary>The meta model; no action creates meta items, so they are seeded.</summary>
        public static ViewModel ProcessModel(IGenericDatabase db)
        {
            var m = new ViewModel();
            m.Perspective = EnterprisePerspective(db, "Acme", "Operations", out _);
            int type = MetaItemType(db, "Component");
            m.Process = MetaItem(db, "Process", type, m.Perspective);
            m.Step = MetaItem(db, "Step", type, m.Perspective, m.Process);
            m.Role = MetaItem(db, "Role", type, m.Perspective);
            new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = m.Process, ToMetaItemId = m.Role });
            new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = m.Step, ToMetaItemId = m.Role });
            m.Owner = new MetaItemPropertyAction(db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = m.Process, Name = "Owner", ValueType = "FreeValue" }).GetAwaiter().GetResult().Id;
            return m;
        }

        /// <summary>An item made through ItemAction.Post; returns its id.</summary>
        public static int NewItem(IGenericDatabase db, int metaItemId, string name, int? parentId = null)
        {
            return new ItemAction(db, null, 1).Post(new ItemPostRequest { MetaItemId = metaItemId, Name = name, ParentId = parentId }).Id;
        }

        /// <summary>A property value set through ItemPropertyAction.Put.</summary>
        public static void SetProperty(IGenericDatabase db, int itemId, int metaItemPropertyId, string value)
        {
            new ItemPropertyAction(db, null).Put(new ItemPropertyPutRequest { ItemId = itemId, MetaItemPropertyId = metaItemPropertyId, ValueWord = value });
        }

        /// <summary>A relation made through ItemRelationAction.Post.</summary>
        public static void Relate(IGenericDatabase db, int fromItemId, int toItemId)
        {
            new ItemRelationAction(db, null).Post(new ItemRelationPostRequest { FromItemId = fromItemId, ToItemId = toItemId });
        }
    }
}
