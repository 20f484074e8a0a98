namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// DeleteWordValidationOption enum class
    /// </summary>
    public enum DeleteWordValidationOptions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Rollback
        /// </summary>
        Rollback = 1,

        /// <summary>
        /// DeleteWithHistory
        /// </summary>
        DeleteWithHistory = 2,

        /// <summary>
        /// DeleteButKeepHistory
        /// </summary>
        DeleteButKeepHistory = 3,
    }
}
