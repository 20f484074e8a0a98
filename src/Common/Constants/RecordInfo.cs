namespace TestSyncLibrary.Common.Constants
{
    /// <summary>
    /// Keys of the mappings in a diagram template.
    /// </summary>
    public static class RecordInfo
    {
        /// <summary>
        /// The mapping that holds the start point meta item, named as the other diagram actions
        /// look it up.
        /// </summary>
        public const string META_ITEM_ID = "startPoint";
    }
}
