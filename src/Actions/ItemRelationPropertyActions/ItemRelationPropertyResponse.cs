/*
 * Response types for item relation property actions, all deriving from AbstractResponse: one
 * carries a single DTO, one a list, one only an id, and one the DTO after an update.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ItemRelationPropertyActions
{
    public class ItemRelationPropertyResponse : AbstractResponse
    {
        public ItemRelationPropertyDto ItemRelationProperty { get; set; }

        public ItemRelationPropertyResponse()
        {
            // The DTO stays null until set, so callers must check for null before use.
            ItemRelationProperty = null;
        }
    }

    public class ItemRelationPropertiesResponse : AbstractResponse
    {
        public IList<ItemRelationPropertyDto> ItemRelationProperties { get; set; }

        public ItemRelationPropertiesResponse()
        {
            // Starts empty, so callers can add to it or iterate it without a null check.
            ItemRelationProperties = new List<ItemRelationPropertyDto>();
        }
    }


    public class ItemRelationPropertyCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }

    public class ItemRelationPropertyPutResponse : AbstractResponse
    {
        public ItemRelationPropertyDto ItemRelationProperty { get; set; }
    }
}
