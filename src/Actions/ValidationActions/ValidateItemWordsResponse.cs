/*
 * Response carrying repository ItemWord models; no constructor sets the list, so it stays null
 * until assigned.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class ValidateItemWordsResponse : AbstractResponse
    {
        public List<ItemWord> ItemWords { get; set; }
    }
}
