namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// ExportProgressStatus enum values
    /// </summary>
    public enum ExportProgressStatus
    {
        /// <summary>
        /// NotStarted enum value for ExportProgressStatus
        /// </summary>
        NotStarted = 0,

        /// <summary>
        /// Started enum value for ExportProgressStatus
        /// </summary>
        Started = 1,

        /// <summary>
        /// ExportSuccessful enum value for ExportProgressStatus
        /// </summary>
        ExportSucessful = 2,

        /// <summary>
        /// ExportUnuccessful enum value for ExportProgressStatus
        /// </summary>
        ExportUnSucessful = 3,

        /// <summary>
        /// ExportNotRequired enum value for ExportProgressStatus
        /// </summary>
        ExportNotRequired = 4,
    }
}
