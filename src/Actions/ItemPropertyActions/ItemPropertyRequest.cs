/*
 * Declares request types made of plain settable properties; the read and list requests use the
 * generic base typed on ItemPropertyDto, while the rest use the non-generic base.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ItemPropertyActions
{
    public class ItemPropertyRequest : AbstractRequest<ItemPropertyDto>
    {
        public int Id { get; set; }
    }

    public class ItemPropertyListRequest : AbstractRequest<ItemPropertyDto>
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public bool GetAllProperties { get; set; }
    }

    public class ItemPropertyListAllRequest : AbstractRequest<ItemPropertyDto>
    {
        /// <summary>
        /// Ids has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public List<int> Ids { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Setting false here matches the C# default for bool, so it behaves the same as the unset
        /// flag in ItemPropertyListRequest.
        /// </summary>
        public bool GetAllProperties { get; set; } = false;
    }

    public class ItemPropertyPostRequest : AbstractRequest
    {
        public int MetaItemPropertyId { get; set; }
        public int ItemId { get; set; }
    }

    public class ItemPropertyByMetaItemPropertyIdRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int MetaItemPropertyId { get; set; }
    }

    public class ItemPropertyPutRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public int MetaItemPropertyId { get; set; }
        /// <summary>
        /// Both string fields are nullable, so a caller may leave either unset.
        /// </summary>
        public string? ValueWord { get; set; }
        public string? ObjectItems { get; set; }
    }
}
