/*
 * Response that returns the list of imported files along with the base status fields.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ImportActions
{
    public class GetImportedFilesResponse : AbstractResponse
    {
        public List<ImportFile> Files { get; set; }
    }
}
