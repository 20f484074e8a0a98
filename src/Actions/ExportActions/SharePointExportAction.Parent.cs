/*
 * Reads an item's optional parent id as a plain int, and gives zero when the item is null or has
 * no parent id.
 */
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common;
using System.Runtime.CompilerServices;
namespace TestSyncLibrary.Actions.ExportActions
{
    public partial class SharePointExportAction : AbstractAction
    {
        private int GetParent(ItemDto item)
        {
            int iOut = 0;
            // For example, ParentId 7 returns 7, while a null item or null ParentId leaves zero.
            if (item != null) { if (item.ParentId.HasValue) { iOut = item.ParentId.Value; } }
            return iOut;
        }
    }
}
