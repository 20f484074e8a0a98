using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Seeds for the user, permission, web shop and utility tests: items made through ItemAction.
    /// </summary>
    public static partial class Seed
    {
        /// <summary>A top-level item of the meta item, created as a caller creates it; returns its id.</summary>
        public static int Item(IGenericDatabase db, int metaItemId, string name, int? parentId = null)
        {
            var response = new ItemAction(db, null).Post(new ItemPostRequest { MetaItemId = metaItemId, Name = name, ParentId = parentId, TenantId = "t1" });
            if (response.Id <= 0)
            {
                throw new InvalidOperationException("Seed item " + name + ": " + response.StatusCode + " " + response.StatusMessage);
            }
            return response.Id;
        }
    }
}
