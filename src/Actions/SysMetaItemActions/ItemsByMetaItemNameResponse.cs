/*
 * Response pairing a meta item DTO with a list of item DTOs; neither property is initialized, so
 * both start as null.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;
using System.Collections.Generic;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class ItemsByMetaItemNameResponse : AbstractResponse
    {
        public IList<ItemDto> Items { get; set; }
        public MetaItemDto MetaItem { get; set; }
    }
}
