/*
 * Request carrying a name and a property name, built on the non-generic AbstractRequest.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class SysMetaItemByMetaItemTypeRequest : AbstractRequest
    {
        public string Name { get; set; }
        public string PropertyName { get; set; }
    }
}
