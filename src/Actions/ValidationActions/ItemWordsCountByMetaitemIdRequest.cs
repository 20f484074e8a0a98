/*
 * Request payload pairing one meta item id with a category string, extending AbstractRequest.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class ItemWordsCountByMetaitemIdRequest : AbstractRequest
    {
        public int MetaItemId { get; set; }

        public string Category { get; set; }
    }
}
