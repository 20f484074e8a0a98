using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.MetaItemRelationActions;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Seeds for the item jobs: a small meta model (what no action creates) for items to live in.
    /// </summary>
    public static partial class Seed
    {
        /// <summary>A root meta item "Application" with a child meta item "Module", in one enterprise perspective.</summary>
        public static (int app, int module) ItemModel(IGenericDatabase db)
        {
            int perspective = EnterprisePerspective(db, "Enterprise", "Perspective", out _);
            int type = MetaItemType(db, "Component");
            int app = MetaItem(db, "Application", type, perspective);
            return (app, MetaItem(db, "Module", type, perspective, app));
        }

        /// <summary>An item made through ItemAction.Post; returns its id.</summary>
        public static int PostedItem(IGenericDatabase db, int metaItemId, string name, int? parentId = null)
        {
            return new ItemAction(db, null, 1).Post(new ItemPostRequest { MetaItemId = metaItemId, Name = name, ParentId = parentId }).Id;
        }

        /// <summary>A meta item property made through MetaItemPropertyAction.Post; returns its id.</summary>
        public static int MetaItemProperty(IGenericDatabase db, int metaItemId, string name, MetaItemPropertyValueType type, string defaultValue = null)
        {
            return new MetaItemPropertyAction(db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = metaItemId, Name = name, ValueType = type.ToString(), DefaultWordValue = defaultValue }).GetAwaiter().GetResult().Id;
        }

        /// <summary>A meta item relation made through MetaItemRelationAction.Post; returns its id.</summary>
        public static int MetaItemRelation(IGenericDatabase db, int fromMetaItemId, int toMetaItemId)
        {
            return new MetaItemRelationAction(db, null).Post(new MetaItemRelationRequest { FromMetaItemId = fromMetaItemId, ToMetaItemId = toMetaItemId }).Id;
        }
    }
}
