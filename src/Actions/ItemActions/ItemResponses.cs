using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ItemActions
{
    /// <summary>
    /// Result of a create, change, copy, move or delete: the Id of the item, and for a create
    /// or copy its name and meta item.
    /// </summary>
    public class ItemCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int MetaItemId { get; set; }
    }

    /// <summary>
    /// Item stays null when no item was found.
    /// </summary>
    public class ItemResponse : AbstractResponse
    {
        public ItemDto Item { get; set; }
    }

    public class ItemListResponse : AbstractResponse
    {
        public ItemListResponse()
        {
            // Starts empty so that items can be added and listed without a null check.
            Items = new List<ItemDto>();
        }
        public IList<ItemDto> Items { get; set; }
    }

    public class ItemListBySearchAndMetaItemResponse : AbstractResponse
    {
        public ItemListBySearchAndMetaItemResponse()
        {
            Items = new List<ItemNameDto>();
        }
        public IList<ItemNameDto> Items { get; set; }
    }

    /// <summary>
    /// Items rendered through a view: the view's columns and the rows as text (a table in JSON,
    /// or CSV).
    /// </summary>
    public class ItemByViewResponse : AbstractResponse
    {
        public List<ViewColumn> Columns { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// Items with a property value as a table: its columns and the rows as JSON text.
    /// </summary>
    public class ItemWithItemPropertyResponse : AbstractResponse
    {
        public List<ItemObjectColumn> Columns { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// ItemStatus is the item's status JSON after publishing.
    /// </summary>
    public class ItemPublishResponse : AbstractResponse
    {
        public string ItemStatus { get; set; }
    }

    /// <summary>
    /// Outcome of deleting a list of items: how many were and were not deleted, and the ids that
    /// were.
    /// </summary>
    public class ItemDeleteListResponse : AbstractResponse
    {
        public int SuccessCount { get; set; }
        public int FailedCount { get; set; }
        public string FailureMessage { get; set; }
        public List<int> DeletedItemIds { get; set; }
    }
}
