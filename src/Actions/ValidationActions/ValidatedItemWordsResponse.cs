/*
 * Response with one list of ValidateItemWordDto, named DeletedItemWords; no constructor sets it,
 * so it stays null until assigned.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class ValidatedItemWordsResponse : AbstractResponse
    {
        public List<ValidateItemWordDto> DeletedItemWords { get; set; }
    }
}
