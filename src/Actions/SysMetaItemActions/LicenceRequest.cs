/*
 * Defines a licence request that carries a name and a description, plus a request with no members
 * for licence validation.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class LicenceRequest : AbstractRequest
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class ValidateLicenceRequest : AbstractRequest { }
}
