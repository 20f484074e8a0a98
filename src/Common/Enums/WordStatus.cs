namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// Word status enum
    /// </summary>
    public enum WordStatus
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Created
        /// </summary>
        Created = 1,

        /// <summary>
        /// Validated
        /// </summary>
        Validated = 2,

        /// <summary>
        /// Deleted
        /// </summary>
        Deleted = 4,

        /// <summary>
        /// Active, the word in use; kept next to Validated in the status history
        /// </summary>
        Active = 5,

        /// <summary>
        /// Removed from use, unlike Deleted the row stays meaningful in the history
        /// </summary>
        Removed = 6,
    }
}
