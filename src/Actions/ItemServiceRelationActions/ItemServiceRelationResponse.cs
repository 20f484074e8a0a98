/*
 * Response shapes deriving from AbstractResponse. Each one that holds a list creates an empty list
 * in its constructor, so a new response reports zero items rather than null.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ItemServiceRelationActions
{
    public class ItemServiceRelationListResponse : AbstractResponse
    {
        public ItemServiceRelationListResponse()
        {
            ItemServiceRelations = new List<ItemServiceRelationDto>();
        }
        public List<ItemServiceRelationDto> ItemServiceRelations { get; set; }
    }
    public class ISRColumnPreviewListResponse : AbstractResponse
    {
        public ISRColumnPreviewListResponse()
        {
            ItemServiceRelations = new List<ISRColumnPreviewDto>();
        }
        public List<ISRColumnPreviewDto> ItemServiceRelations { get; set; }
    }
    /// <summary>
    /// Has no constructor, so PageData stays null until assigned.
    /// </summary>
    public class PageItemDataResponse : AbstractResponse
    {
        public EvveVoPageDto PageData { get; set; }

    }

    public class WebPartPropertiesResponse : AbstractResponse
    {
        public WebPartPropertiesResponse()
        {
           ItemProperties = new List<ItemPropertyDto>();
        }
        /// <summary>
        /// Typed as IList, so assigning it can replace the constructor's List with any IList
        /// implementation.
        /// </summary>
        public IList<ItemPropertyDto> ItemProperties { get; set; }
    }

}
