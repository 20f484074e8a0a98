/*
 * Request for a single item relation property by its Id, typed by ItemRelationPropertyDto.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ItemRelationPropertyActions
{
    public class ItemRelationPropertyRequest : AbstractRequest<ItemRelationPropertyDto>
    {
        public int Id { get; set; }
    }
}
