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
    }
}
