/*
 * Response whose constructor starts NewItemWords as an empty List, so a fresh instance reports
 * zero entries rather than null.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class NewItemWordsResponse : AbstractResponse
    {
        public IList<ValidateItemWordDto> NewItemWords { get; set; }

        public NewItemWordsResponse()
        {
            this.NewItemWords = new List<ValidateItemWordDto>();
        }
    }
}
