/*
 * Data types for columns read from imported files, and the responses that return them.
 * ImportSpColumnFile groups the ColumnInformation entries under a file name. Each entry holds the
 * column's names, type, display flags and an optional id of a mapped property.
 * GetMappingExistingColumnsResponse returns existing property information together with column
 * mapping strings.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ImportActions
{
    public class ImportSpColumnFile
    {
        public string FileName { get; set; }
        public List<ColumnInformation> Columns { get; set; }
    }
    public class ColumnInformation
    {
        public string ColumnName { get; set; }
        public string ColumnType { get; set; }
        public string ColumnMetaItem { get; set; }
        /// <summary>
        /// Nullable, so a column that has no mapped property can have no id.
        /// </summary>
        public int? MappedMetaItemPropertyId { get; set; }
        public bool IsCustomColumn { get; set; }
        public bool IsHiddenColumn { get; set; }
        public bool EditFormDisableColumn { get; set; }
        public string PropertyJSON { get; set; }
        public string ColumnInternalName { get; set; }

        public string ColumnTypeDisplayName { get; set; }

        public bool IsRequiredColumn { get; set; }

    }

    public class GetImportedSpColumnFileResponse : AbstractResponse
    {
        public List<ImportSpColumnFile> Files { get; set; }
    }

    public class GetMappingExistingColumnsResponse : AbstractResponse
    {
        public List<MetaItemPropertyInformation> Columns { get; set; }
        public List<string> SpColumnMappings { get; set; }
    }
}
