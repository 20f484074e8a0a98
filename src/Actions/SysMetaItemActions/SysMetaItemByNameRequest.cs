/*
 * Request with a single name, whose generic base is parameterized with SysMetaItemResponse.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class SysMetaItemByNameRequest : AbstractRequest<SysMetaItemResponse>
    {
        public string Name { get; set; }
    }
}
