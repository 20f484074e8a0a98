using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.MetaItemActions
{
    /// <summary>
    /// One meta item, answered to MetaItemRequest and MetaItemByNameRequest. MetaItem stays null
    /// when the meta item is not found, and callers test for that.
    /// </summary>
    public class MetaItemResponse : AbstractResponse
    {
        public MetaItemDto MetaItem { get; set; }
    }

    /// <summary>
    /// Id of the meta item found by name; 0 when there is none.
    /// </summary>
    public class MetaItemIdResponse : AbstractResponse
    {
        public int MetaItemId { get; set; }
    }

    /// <summary>
    /// Meta items answered to MetaItemChildrenRequest; null unless the request succeeded.
    /// </summary>
    public class MetaItemListResponse : AbstractResponse
    {
        public IList<MetaItemDto> MetaItems { get; set; }
    }
}
