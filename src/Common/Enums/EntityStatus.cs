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
        /// Published
        /// </summary>
        Published = 3,

        /// <summary>
        /// Deleted
        /// </summary>
        Deleted = 4,

        /// <summary>
        /// Disconnected
        /// </summary>
        Disconnected = 8,
    }
}
