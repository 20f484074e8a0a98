/*
 * Holds the two-level tree that Get returns. Each top-level ImportSpColumnResult is an item found
 * by a log's CSVRowNo. Its Children are the logged NewId targets with their display names. Both
 * constructors start with empty lists, so Get adds to them directly.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ImportLogActions
{
    public class ImportSpColumnListResponse : AbstractResponse
    {
        public ImportSpColumnListResponse()
        {
            ImportSpColumnResults = new List<ImportSpColumnResult>();
        }

        public List<ImportSpColumnResult> ImportSpColumnResults { get; set; }
    }

    public class ImportSpColumnResult
    {
        public ImportSpColumnResult()
        {
            Children = new List<ImportSpColumnResult>();
        }

        public int Id { get; set; }
        public int ItemId { get; set; }
        public string ItemName { get; set; }
        public List<ImportSpColumnResult> Children { get; set; }
        public bool IsValidated { get; set; }
    }
}
