/*
 * Response holding a list of ItemDto; the constructor starts it empty, so a new instance never
 * begins with a null list.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ValidationActions
{
    public class ValidateItemListResponse : AbstractResponse
    {
        public IList<ItemDto> Items { get; set; }

        public ValidateItemListResponse()
        {
            this.Items = new List<ItemDto>();
        }
    }
}
