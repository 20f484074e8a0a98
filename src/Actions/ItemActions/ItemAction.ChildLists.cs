using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using Resource = TestSyncLibrary.Resources.Resources.Resource;

namespace TestSyncLibrary.Actions.ItemActions;

/// <summary>
/// Item lists asked for by parent item or by meta item: the children of an item (optionally of one
/// meta item only) and the first-level items of a meta item.
/// </summary>
public partial class ItemAction : AbstractAction
{
    /// <summary>
    /// The non-deleted direct children of item Id, in sequence order.
    /// </summary>
    public ItemListResponse Get(ChildItemsRequest request)
    {
        return GetChildItemList(request.Id, null, request.IncludeChildItems, request.IncludeProperties);
    }

    /// <summary>
    /// The non-deleted direct children of item Id that belong to meta item MetaItemId, in sequence
    /// order.
    /// </summary>
    public ItemListResponse Get(ChildItemsFromParentMetaitemRequest request)
    {
        return GetChildItemList(request.Id, request.MetaItemId, request.IncludeChildItems, request.IncludeProperties);
    }

    /// <summary>
    /// The non-deleted items of meta item Id whose parent is not an item of the same meta item,
    /// by name, each with its BelongsTo path.
    /// </summary>
    public global::ExportActions.SharePointItemsResponse Get(FirstLevelItemListByMetaItemRequest request)
    {
        var response = new global::ExportActions.SharePointItemsResponse();
        try
        {
            if (ValidateMetaItemRequest(request.Id, response))
            {
                var repoItems = _itemRepository.GetAllItemsByMetaItem(request.Id).ToList();
                var itemIds = repoItems.Select(i => i.Id).ToList();
                var firstLevelItems = repoItems.Where(i => i.ParentId == null || !itemIds.Contains(i.ParentId.Value)).OrderBy(i => i.Name).ToList();
                response.Items = MapFirstLevelItems(firstLevelItems);
                response.StatusCode = "200";
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            response.StatusCode = "500";
            response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
        }
        return response;
    }

    private ItemListResponse GetChildItemList(int parentItemId, int? metaItemId, bool includeChildItems, bool includeProperties)
    {
        var response = new ItemListResponse();
        try
        {
            if (ValidateBasicRequest(parentItemId, response))
            {
                var childItems = _itemRepository.GetChildItems(parentItemId)
                    .Where(i => (metaItemId == null || i.MetaItemId == metaItemId) && !GetDtoListObject<StatusDto>(i.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted)))
                    .ToList();
                response.Items = MapItemsInfo(childItems, includeChildItems, includeProperties).OrderBy(o => o.Sequence).ToList();
                response.StatusCode = "200";
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            response.StatusCode = "500";
            response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
        }
        return response;
    }
}
