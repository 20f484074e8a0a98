namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// Export Status enum
    /// </summary>
    public enum ExportStatus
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
        /// Updated
        /// </summary>
        Updated = 2,

        /// <summary>
        /// Deleted
        /// </summary>
        Deleted = 4,
    }
}
