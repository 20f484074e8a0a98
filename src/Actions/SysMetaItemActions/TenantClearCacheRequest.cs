/*
 * Request for clearing the tenant cache, adding no members to AbstractRequest.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class TenantClearCacheRequest : AbstractRequest
    {
    }
}
