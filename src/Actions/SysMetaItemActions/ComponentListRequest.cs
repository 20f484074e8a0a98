/*
 * Request for the component list that adds no members to AbstractRequest.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class ComponentListRequest : AbstractRequest
    {
    }
}
