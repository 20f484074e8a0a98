using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// The SyncTool model: items created through ItemAction and a one-level view over a meta item
    /// (its item names and ids) created through ViewAction.
    /// </summary>
    public static partial class Seed
    {
        /// <summary>Creates one item per name of the meta item through ItemAction.Post; returns their ids.</summary>
        public static int[] Items(IGenericDatabase db, int metaItemId, params string[] names)
        {
            return names.Select(name => new ItemAction(db, null, 1).Post(new ItemPostRequest { MetaItemId = metaItemId, Name = name, Sequence = 1 }).Id).ToArray();
        }

        /// <summary>
        /// A view named viewName starting at the meta item, with the columns "Name" (the item name, Id -1)
        /// and "ItemId" (the item id, Id -2), created through ViewAction.Post.
        /// </summary>
        public static int View(IGenericDatabase db, string viewName, int metaItemId, int enterprisePerspectiveId)
        {
            // ViewAction.Post links the view's words to the "Views" meta item; its TypeId is a "View Type" item.
            int typeId = ViewTypes(db, enterprisePerspectiveId, "CustomGridView")["CustomGridView"];
            string json = "{\"Id\":" + metaItemId + ",\"Name\":\"List\",\"FetchType\":\"MetaItem\",\"ViewMetaItems\":[],\"ViewProperties\":["
                + "{\"Id\":-1,\"Name\":\"Name\",\"DisplayName\":\"Name\",\"Sequence\":1},{\"Id\":-2,\"Name\":\"ItemId\",\"DisplayName\":\"ItemId\",\"Sequence\":2}]}";
            var response = new ViewAction(db, null).Post(new ViewPostRequest { Name = viewName, TypeId = typeId, StartPointMetaItemId = metaItemId, ViewJSON = json, ReturnDataInResponse = false });
            if (response.StatusCode != "200")
            {
                throw new InvalidOperationException(response.StatusMessage);
            }
            return response.Id;
        }
    }
}
