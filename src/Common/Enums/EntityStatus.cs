namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// Entity Status enum
    /// </summary>
    public enum EntityStatus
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
        /// Validated; the same number as WordStatus.Validated
        /// </summary>
        Validated = 2,

        /// <summary>
        /// Published
        /// </summary>
        Published = 3,

        /// <summary>
        /// Deleted
        /// </summary>
        Deleted = 4,

        /// <summary>
        /// Deleted by a direct request (not through its parent); a number of its own in the Status JSON
        /// </summary>
        DirectDeleted = 7,

        /// <summary>
        /// Disconnected
        /// </summary>
        Disconnected = 8,
    }
}
