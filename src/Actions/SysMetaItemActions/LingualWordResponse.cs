/*
 * Response holding lingual words as a string-to-string dictionary, which is null until assigned.
 */
using TestSyncLibrary.Actions.CommonActions;
using System.Collections.Generic;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class LingualWordResponse : AbstractResponse
    {
        public Dictionary<string, string> LingualWords { get; set; }
    }
}
