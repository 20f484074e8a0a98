/*
 * Response that groups the new, modified and deleted word counts in a separate ItemWordsCountDto
 * and carries an item id and a meta item id beside it.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class ItemWordsCountResponse : AbstractResponse
    {
        /// <summary>
        /// No constructor creates this object, so it is null until a caller sets it.
        /// </summary>
        public ItemWordsCountDto ItemWordsCount { get; set; }

        public int ItemId { get; set; }

        public int MetaItemId { get; set; }
    }

    public class ItemWordsCountDto
    {
        public int NewItemWordCount { get; set; }

        public int ModifiedItemWordCount { get; set; }

        public int DeletedItemWordCount { get; set; }
    }
}
