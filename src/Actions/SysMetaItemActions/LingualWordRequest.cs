/*
 * Request that carries only a culture string on top of AbstractRequest.
 */
using log4net;
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class LingualWordRequest : AbstractRequest
    {
        public string Culture { get; set; }
    }
}
