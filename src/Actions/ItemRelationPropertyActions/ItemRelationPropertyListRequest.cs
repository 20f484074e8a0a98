/*
 * List request typed by ItemRelationPropertyDto, filtered by an id and a user id, whose flag
 * starts true.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ItemRelationPropertyActions
{
    public class ItemRelationPropertyListRequest : AbstractRequest<ItemRelationPropertyDto>
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public bool IsItemRelation { get; set; }

        public ItemRelationPropertyListRequest()
        {
            // An object initializer runs after this constructor, so it can still set the flag to
            // false.
            IsItemRelation = true;
        }
    }
}
