namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// ModifyWordValidationOptions enum class
    /// </summary>
    public enum ModifyWordValidationOptions
    {
        /// <summary>
        /// Approve
        /// </summary>
        Approve = 0,

        /// <summary>
        /// Rollback
        /// </summary>
        Rollback = 1,
    }
}
