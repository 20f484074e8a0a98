/*
 * Response to building the tenant cache, adding no members to AbstractResponse.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class TenantBuildCacheResponse : AbstractResponse
    {
    }
}
