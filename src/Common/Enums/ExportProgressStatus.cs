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

        /// <summary>
        /// Running: same state as Started (SharePointViewExportAction)
        /// </summary>
        Running = Started,

        /// <summary>
        /// ExportingInProgress: same state as Started (SharePointExportAction)
        /// </summary>
        ExportingInProgress = Started,

        /// <summary>
        /// Completed: same state as ExportSucessful (SharePointViewExportAction)
        /// </summary>
        Completed = ExportSucessful,

        /// <summary>
        /// Succeeded: same state as ExportSucessful (SharePointContentTypeUpdateAction)
        /// </summary>
        Succeeded = ExportSucessful,

        /// <summary>
        /// ExportSuccessful: same state as ExportSucessful (SharePointExportAction)
        /// </summary>
        ExportSuccessful = ExportSucessful,

        /// <summary>
        /// Failed: same state as ExportUnSucessful
        /// </summary>
        Failed = ExportUnSucessful,

        /// <summary>
        /// ExportFailed: same state as ExportUnSucessful (SharePointExportAction)
        /// </summary>
        ExportFailed = ExportUnSucessful,
    }
}
