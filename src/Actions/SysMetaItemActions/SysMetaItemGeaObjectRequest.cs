/*
 * Request for Gea objects that adds no members to AbstractRequest.
 */
using log4net;
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class SysMetaItemGeaObjectRequest : AbstractRequest
    {
    }
}
