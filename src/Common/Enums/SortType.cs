namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// How the child items of a meta item are ordered (MetaItem.SortType).
    /// </summary>
    public enum SortType
    {
        /// <summary>
        /// By name; the value the code also compares as 1.
        /// </summary>
        Alphabetical = 1,
    }
}
