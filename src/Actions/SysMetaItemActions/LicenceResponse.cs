/*
 * Response that wraps a LicenceInfo object, which stays null unless it is assigned.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Util;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class LicenceResponse : AbstractResponse
    {
        public LicenceInfo LicenceInfo { get; set; }
    }
}
