/*
 * Holds cache key strings. Keys ending in _{0} are String.Format templates taking one argument,
 * while ImportDoneStatus and XmlExportDoneStatus are fixed values.
 */
namespace TestSyncLibrary.Actions.CommonActions
{
    public static class CacheKeys
    {
        public const string RoleTaskKey = "TenantRolesTasks_{0}";
        public const string ExportStatusStartPointKey = "WebServiceExportStartPointId_{0}";
        public const string ExportPercentageStartPointKey = "ExportPercentage_{0}";
        public const string ImportStatusKey = "ImportStatus_{0}";
        public const string ImportDoneStatus = "ImportDoneStatus";

        public const string XmlExport_Status = "XmlExport_{0}";
        public const string XmlExportDoneStatus = "XmlExportDoneStatus";
        public const string ExportItemServiceRelationTreeKey = "ExportItemServiceRelationTree_{0}";
    }
}
