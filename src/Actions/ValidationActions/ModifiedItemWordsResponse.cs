/*
 * Response whose constructor starts ModifiedItemWords as an empty List, so a fresh instance
 * reports zero entries rather than null.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class ModifiedItemWordsResponse : AbstractResponse
    {
        public IList<ValidateItemWordDto> ModifiedItemWords { get; set; }

        public ModifiedItemWordsResponse()
        {
            this.ModifiedItemWords = new List<ValidateItemWordDto>();
        }
    }
}
