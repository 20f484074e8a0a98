using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ImportActions
{
    /// <summary>
    /// Reports whether an import has finished and lists the status entries for it.
    /// </summary>
    public class ImportStatusResponse : AbstractResponse
    {
        /// <summary>
        /// The list is created up front, so callers can add entries without checking for null.
        /// </summary>
        public ImportStatusResponse() => ImportStatuses = new List<ImportStatusDto>();

        public bool IsImportCompeted { get; set; }
        public List<ImportStatusDto> ImportStatuses { get; set; }
    }
}
