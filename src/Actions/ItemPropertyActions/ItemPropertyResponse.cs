/*
 * Declares response types that carry one item property, a numeric Id, or a list of item
 * properties.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ItemPropertyActions
{
    public class ItemPropertyResponse : AbstractResponse
    {
        public ItemPropertyResponse()
        {
            // A new response holds an empty DTO rather than null until a caller replaces it.
            ItemProperty = new ItemPropertyDto();
        }

        public ItemPropertyDto ItemProperty { get; set; }
    }

    public class ItemPropertyCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }

    public class ItemPropertiesResponse : AbstractResponse
    {
        public ItemPropertiesResponse()
        {
            ItemProperties = new List<ItemPropertyDto>();
        }

        public IList<ItemPropertyDto> ItemProperties { get; set; }
    }
}
