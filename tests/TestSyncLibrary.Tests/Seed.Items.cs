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
    }
}
