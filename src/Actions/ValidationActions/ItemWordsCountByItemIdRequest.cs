/*
 * Request payload pairing one item id with a category string, extending AbstractRequest.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class ItemWordsCountByItemIdRequest : AbstractRequest
    {
        public int ItemId { get; set; }

        public string Category { get; set; }
    }
}
