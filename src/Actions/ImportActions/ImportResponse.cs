/*
 * Import response with no fields beyond those inherited from AbstractResponse.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ImportActions
{
    public class ImportResponse : AbstractResponse
    {
    }
}
