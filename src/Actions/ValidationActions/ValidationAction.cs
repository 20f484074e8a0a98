/*
 * Tracks validation of item names: an item counts as new when it has no validated name, modified
 * when its validated name differs from a non-empty current name, and validated when the two match.
 * The Get overloads check the requested id and load a meta item's top-level items or one item.
 * They widen that set with descendants fetched level by level in batches bounded by digit length,
 * then turn it into counts or rows carrying meta item, perspective and last-editor details. Post
 * appends Validated or Deleted entries to the JSON status histories of requested properties,
 * relations and item name words, rolls back or removes items, and then reads sync settings. Each
 * Get and Post overload catches exceptions and reports them through StatusCode and StatusMessage.
 */
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.EnterpriseActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Constants;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Actions.ValidationActions
{
    /// <summary>
    /// Every repository and helper action below shares the tenant database context handed to the
    /// base class. All of them are created once in the constructor, so an instance stays bound to
    /// that one context for its lifetime.
    /// </summary>
    public class ValidationAction : AbstractAction
    {
        #region Declaration

        /// <summary>
        /// InitializeRepositories is the only place these fields are assigned, and they stay null
        /// when the tenant context is null. Every read and every update in the methods below goes
        /// through one of them.
        /// </summary>
        private WordRepository _wordRepository;
        private ItemWordRepository _itemWordRepository;
        private ItemRepository _itemRepository;
        private MetaItemRepository _metaItemRepository;
        private ItemServiceRelationRepository _itemServiceRelationRepository;
        private ItemPropertyWordRepository _itemPropertyWordRepository;
        private ItemPropertyRepository _itemPropertyRepository;
        private ItemRelationRepository _itemRelationRepository;
        private EnterpriseRepository _enterpriseRepository;
        /// <summary>
        /// Helper actions serve existence checks, word values, properties, relations, perspectives
        /// and enterprise names. They are built with the same TenantDbContext and MongoDatabase but
        /// without the user id given to this instance.
        /// </summary>
        private ItemAction itemAction;
        private ItemPropertyAction itemPropertyAction;
        private EnterpriseAction enterPriseAction;
        private MetaItemAction metaItemAction;
        private ItemRelationAction itemRelationAction;

        
        
        /// <summary>
        /// The count endpoints compare request.Category against these member names with an exact,
        /// case-sensitive string comparison, so a category of "new" matches no branch and leaves
        /// every count at its default. Elsewhere the value picks the word lookup in
        /// GetItemWordToValidate and the name filter applied by the descendant walks.
        /// </summary>
        public enum ValidationCategory
        {
            New = 0,
            Validated = 1,
            Modified = 2,
            Modified_Not_Validated = 3,
            Deleted = 4,
            All = 5
        }

        /// <summary>
        /// Upper bound on the summed decimal digit count of the ids in one batch; a batch closes as
        /// soon as the running total exceeds it. With five-digit ids the total first passes 999 at
        /// the 200th id (200 × 5 = 1000), so each batch holds 200 ids.
        /// </summary>
        const int recordCount = 999;

        #endregion

        #region Constructor

        /// <summary>
        /// The base constructor runs first and stores the contexts, so InitializeRepositories can
        /// read TenantDbContext here. A null tenant context leaves every repository and helper
        /// action unset.
        /// </summary>
        public ValidationAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase, int? userId = null)
               : base(TenantDbContext, MongoDatabase, userId)
        {
            InitializeRepositories();
        }

        #endregion Constructor

        #region Get

        /// <summary>
        /// Lists the new item words of a meta item. It loads the meta item's non-deleted items and
        /// drops any whose parent is in the same set, and GetNewOrModifiedWordList then adds
        /// descendants back, so each nested item is reached once through its ancestor. On an
        /// invalid or unknown meta item id, the 400 status set by ValidateMetaItemRequest is
        /// returned unchanged.
        /// </summary>
        public NewItemWordsResponse Get(NewItemWordListByMetaitemIdRequest request)
        {
            NewItemWordsResponse response = new NewItemWordsResponse();
            try
            {
                var lstNewItemWords = new List<ValidateItemWordDto>();
                if (ValidateMetaItemRequest(request.MetaItemId, response))
                {
                    // This query excludes deleted items, so items already carrying a deletion
                    // never appear in new or modified lists for the meta item.
                    IEnumerable<Item> repoItems = _itemRepository.GetNonDeletedItemsByMetaItem_New(request.MetaItemId);

                    // An item counts as nested when its parent id is among the loaded ids.
                    // Example: loaded ids 1, 2 (parent 1) and 3 (parent 9) give the nested list
                    // {2} and the top-level list {1, 3}; item 2 is found again by the descendant
                    // walk that starts from 1.
                    List<Item> filteredChildRepoItems = repoItems.Where(w => w.ParentId.HasValue && repoItems.Select(s => s.Id).Contains(Convert.ToInt32(w.ParentId))).ToList();
                    List<Item> filteredRepoItems = repoItems.Where(w => !filteredChildRepoItems.Select(s => s.Id).Contains(w.Id)).ToList();

                    // Seeds the list with top-level items lacking a validated name. The descendant
                    // walk then starts from every top-level item, whatever that item's own state,
                    // and adds the new descendants it finds.
                    lstNewItemWords = GetNewOrModifiedWordList(filteredRepoItems, ValidationCategory.New);
                    response.NewItemWords = lstNewItemWords;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Single-item variant. No parent filtering is needed because only the one item is loaded,
        /// and the list builders add its descendants. The isMindMap flag switches to the mind-map
        /// builder, which also returns validated and modified items and loads properties and
        /// relations for each one.
        /// </summary>
        public NewItemWordsResponse Get(NewItemWordListByItemIdRequest request)
        {
            NewItemWordsResponse response = new NewItemWordsResponse();
            try
            {
                var lstNewItemWords = new List<ValidateItemWordDto>();
                if (ValidateItemRequest(request.ItemId, response))
                {
                    Item item = _itemRepository.GetById(request.ItemId);

                    if (request.isMindMap)
                    {
                        // ViewType is passed on unchanged. In the mind-map builder, 2 sets the
                        // flag of the property and relation loads, and 3 also shows validated
                        // items that have no properties or relations.
                        lstNewItemWords = GetWordListForMindMap(new List<Item>() { item }, request.ViewType);
                    }
                    else
                    {
                        lstNewItemWords = GetNewOrModifiedWordList(new List<Item> { item }, ValidationCategory.New);
                    }
                    response.NewItemWords = lstNewItemWords;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Same flow as the new-word list for a meta item. Here the seed filter and the descendant
        /// filter keep items whose validated name is set and differs from a non-empty current name.
        /// </summary>
        public ModifiedItemWordsResponse Get(ModifiedItemWordListByMetaitemIdRequest request)
        {
            ModifiedItemWordsResponse response = new ModifiedItemWordsResponse();
            try
            {
                var lstModifiedItemWords = new List<ValidateItemWordDto>();
                if (ValidateMetaItemRequest(request.MetaItemId, response))
                {
                    IEnumerable<Item> repoItems = _itemRepository.GetNonDeletedItemsByMetaItem_New(request.MetaItemId);

                    List<Item> filteredChildRepoItems = repoItems.Where(w => w.ParentId.HasValue && repoItems.Select(s => s.Id).Contains(Convert.ToInt32(w.ParentId))).ToList();
                    List<Item> filteredRepoItems = repoItems.Where(w => !filteredChildRepoItems.Select(s => s.Id).Contains(w.Id)).ToList();


                    // Every top-level item, modified or not, starts the descendant walk, so a
                    // modified child under an unchanged parent is still listed.
                    lstModifiedItemWords = GetNewOrModifiedWordList(filteredRepoItems, ValidationCategory.Modified);
                    response.ModifiedItemWords = lstModifiedItemWords;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Single-item modified list. The item itself enters only when it is modified, while its
        /// modified descendants are added whatever the item's own state.
        /// </summary>
        public ModifiedItemWordsResponse Get(ModifiedItemWordListByItemIdRequest request)
        {
            ModifiedItemWordsResponse response = new ModifiedItemWordsResponse();
            try
            {
                var lstModifiedItemWords = new List<ValidateItemWordDto>();
                if (ValidateItemRequest(request.ItemId, response))
                {
                    Item item = _itemRepository.GetById(request.ItemId);

                    lstModifiedItemWords = GetNewOrModifiedWordList(new List<Item> { item }, ValidationCategory.Modified);
                    response.ModifiedItemWords = lstModifiedItemWords;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Deleted lists use GetAllItemsByMetaItem with its flag set to true, not the non-deleted
        /// query used for new and modified lists. GetDeletedWordList then keeps items whose status
        /// history has a Deleted entry and whose Name is still non-empty. Items blanked by either
        /// delete option therefore drop out.
        /// </summary>
        public DeletedItemWordsResponse Get(DeletedItemWordListByMetaitemIdRequest request)
        {
            DeletedItemWordsResponse response = new DeletedItemWordsResponse();
            try
            {
                var lstDeletedItemWords = new List<ValidateItemWordDto>();
                if (ValidateMetaItemRequest(request.MetaItemId, response))
                {
                    IEnumerable<Item> repoItems = _itemRepository.GetAllItemsByMetaItem(request.MetaItemId, true);

                    // The parent filtering is done on this wider set as well, so a deleted child
                    // whose parent is also loaded is reached only through the deleted descendant
                    // walk.
                    List<Item> filteredChildRepoItems = repoItems.Where(w => w.ParentId.HasValue && repoItems.Select(s => s.Id).Contains(Convert.ToInt32(w.ParentId))).ToList();
                    List<Item> filteredRepoItems = repoItems.Where(w => !filteredChildRepoItems.Select(s => s.Id).Contains(w.Id)).ToList();


                    lstDeletedItemWords = GetDeletedWordList(filteredRepoItems);
                    response.ItemWords = lstDeletedItemWords;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Single-item deleted list. The item is kept only if its own status has a Deleted entry
        /// and its name is non-empty, and deleted descendants are then added through
        /// GetAllItemsByParentIds batches.
        /// </summary>
        public DeletedItemWordsResponse Get(DeletedItemWordListByItemIdRequest request)
        {
            DeletedItemWordsResponse response = new DeletedItemWordsResponse();
            try
            {
                var lstDeletedItemWords = new List<ValidateItemWordDto>();
                if (ValidateItemRequest(request.ItemId, response))
                {
                    Item item = _itemRepository.GetById(request.ItemId);

                    lstDeletedItemWords = GetDeletedWordList(new List<Item> { item });
                    response.ItemWords = lstDeletedItemWords;
                    response.ItemWords = lstDeletedItemWords;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Category selects which counts are filled. A value matching none of All, New, Modified or
        /// Deleted still returns 200 with an empty ItemWordsCountDto, and a null Category throws
        /// and is reported as 500. MetaItemId echoes the request and ItemId is 0; the item variant
        /// does the reverse.
        /// </summary>
        public ItemWordsCountResponse Get(ItemWordsCountByMetaitemIdRequest request)
        {
            ItemWordsCountResponse response = new ItemWordsCountResponse();
            try
            {
                if (ValidateMetaItemRequest(request.MetaItemId, response))
                {
                    response.MetaItemId = request.MetaItemId;
                    response.ItemId = 0;

                    response.ItemWordsCount = new ItemWordsCountDto();
                    // All collects new and modified items in one list and splits the counts with
                    // the same two predicates. Example: top-level A with no validated name, B
                    // named x but validated as y, and C named and validated z, with no
                    // descendants, give lstAllData {A, B}. That yields NewItemWordCount 1 and
                    // ModifiedItemWordCount 1; C counts in neither.
                    if (request.Category.Equals(ValidationAction.ValidationCategory.All.ToString()))
                    {
                        var lstAllData = new List<Item>();
                        IEnumerable<Item> repoItems = _itemRepository.GetNonDeletedItemsByMetaItem_New(request.MetaItemId);

                        List<Item> filteredChildRepoItems = repoItems.Where(w => w.ParentId.HasValue && repoItems.Select(s => s.Id).Contains(Convert.ToInt32(w.ParentId))).ToList();
                        List<Item> filteredRepoItems = repoItems.Where(w => !filteredChildRepoItems.Select(s => s.Id).Contains(w.Id)).ToList();

                        //Modified & New
                        lstAllData.AddRange(filteredRepoItems.Where(obj => string.IsNullOrEmpty(obj.ValidatedName)));
                        lstAllData.AddRange(filteredRepoItems.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name != obj.ValidatedName));
                        // The All case of the walk appends new and then modified descendants to
                        // the same list, so the two Where counts below also cover every level of
                        // the tree.
                        GetItemdWordCountByMetaItem_New(ValidationCategory.All, filteredRepoItems, lstAllData);
                        response.ItemWordsCount.ModifiedItemWordCount = lstAllData.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name != obj.ValidatedName).Count();
                        response.ItemWordsCount.NewItemWordCount = lstAllData.Where(obj => string.IsNullOrEmpty(obj.ValidatedName)).Count();

                        //Deleted
                        repoItems = _itemRepository.GetAllItemsByMetaItem(request.MetaItemId, true);

                        filteredChildRepoItems = repoItems.Where(w => w.ParentId.HasValue && repoItems.Select(s => s.Id).Contains(Convert.ToInt32(w.ParentId))).ToList();
                        filteredRepoItems = repoItems.Where(w => !filteredChildRepoItems.Select(s => s.Id).Contains(w.Id)).ToList();

                        var lstDeletedData = new List<Item>();
                        // An item counts as deleted when any entry in its status history equals
                        // EntityStatus.Deleted and its Name is still non-empty.
                        lstDeletedData.AddRange(filteredRepoItems.Where(obj => this.GetDtoListObject<StatusDto>(obj.Status).Any(x => x.Status == (int)EntityStatus.Deleted) && !string.IsNullOrEmpty(obj.Name)));
                        GetItemdWordCountByMetaItem_Delete(filteredRepoItems, lstDeletedData);
                        response.ItemWordsCount.DeletedItemWordCount = lstDeletedData.Count;
                    }
                    else if (request.Category.Equals(ValidationAction.ValidationCategory.New.ToString()))
                    {
                        var lstNewData = new List<Item>();
                        // Each category branch runs its own top-level query, so a single-category
                        // request costs one query plus the batched descendant loads.
                        IEnumerable<Item> repoItems = _itemRepository.GetNonDeletedItemsByMetaItem_New(request.MetaItemId);

                        List<Item> filteredChildRepoItems = repoItems.Where(w => w.ParentId.HasValue && repoItems.Select(s => s.Id).Contains(Convert.ToInt32(w.ParentId))).ToList();
                        List<Item> filteredRepoItems = repoItems.Where(w => !filteredChildRepoItems.Select(s => s.Id).Contains(w.Id)).ToList();
                        lstNewData.AddRange(filteredRepoItems.Where(obj => string.IsNullOrEmpty(obj.ValidatedName)));

                        //New
                        GetItemdWordCountByMetaItem_New(ValidationCategory.New, filteredRepoItems, lstNewData);
                        response.ItemWordsCount.NewItemWordCount = lstNewData.Count;
                    }
                    else if (request.Category.Equals(ValidationAction.ValidationCategory.Modified.ToString()))
                    {
                        var lstModifiedData = new List<Item>();
                        IEnumerable<Item> repoItems = _itemRepository.GetNonDeletedItemsByMetaItem_New(request.MetaItemId);

                        List<Item> filteredChildRepoItems = repoItems.Where(w => w.ParentId.HasValue && repoItems.Select(s => s.Id).Contains(Convert.ToInt32(w.ParentId))).ToList();
                        List<Item> filteredRepoItems = repoItems.Where(w => !filteredChildRepoItems.Select(s => s.Id).Contains(w.Id)).ToList();

                        //Modified
                        lstModifiedData.AddRange(filteredRepoItems.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name != obj.ValidatedName));
                        GetItemdWordCountByMetaItem_New(ValidationCategory.Modified, filteredRepoItems, lstModifiedData);
                        response.ItemWordsCount.ModifiedItemWordCount = lstModifiedData.Count;
                    }
                    else if (request.Category.Equals(ValidationAction.ValidationCategory.Deleted.ToString()))
                    {
                        var lstDeletedData = new List<Item>();
                        IEnumerable<Item> repoItems = _itemRepository.GetAllItemsByMetaItem(request.MetaItemId, true);

                        List<Item> filteredChildRepoItems = repoItems.Where(w => w.ParentId.HasValue && repoItems.Select(s => s.Id).Contains(Convert.ToInt32(w.ParentId))).ToList();
                        List<Item> filteredRepoItems = repoItems.Where(w => !filteredChildRepoItems.Select(s => s.Id).Contains(w.Id)).ToList();
                        lstDeletedData.AddRange(filteredRepoItems.Where(obj => this.GetDtoListObject<StatusDto>(obj.Status).Any(x => x.Status == (int)EntityStatus.Deleted) && !string.IsNullOrEmpty(obj.Name)));

                        //Deleted
                        GetItemdWordCountByMetaItem_Delete(filteredRepoItems, lstDeletedData);
                        response.ItemWordsCount.DeletedItemWordCount = lstDeletedData.Count;
                    }

                    // Reached for any category, including one that matched no branch above.
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Item variant of the counts. The candidate set is the single item plus the descendants
        /// found by the batch walks. The same loaded item serves all four categories, including
        /// Deleted, without a second query for the item itself.
        /// </summary>
        public ItemWordsCountResponse Get(ItemWordsCountByItemIdRequest request)
        {
            ItemWordsCountResponse response = new ItemWordsCountResponse();
            try
            {
                if (ValidateItemRequest(request.ItemId, response))
                {
                    Item item = _itemRepository.GetById(request.ItemId);
                    IList<Item> filteredRepoItems = new List<Item>();
                    filteredRepoItems.Add(item);
                    response.MetaItemId = 0;
                    response.ItemId = request.ItemId; ;
                    response.ItemWordsCount = new ItemWordsCountDto();

                    if (request.Category.Equals(ValidationAction.ValidationCategory.All.ToString()))
                    {
                        var lstAllData = new List<Item>();
                        lstAllData.AddRange(filteredRepoItems.Where(obj => string.IsNullOrEmpty(obj.ValidatedName)));
                        lstAllData.AddRange(filteredRepoItems.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name != obj.ValidatedName));
                        GetItemdWordCountByMetaItem_New(ValidationCategory.All, filteredRepoItems, lstAllData);
                        response.ItemWordsCount.NewItemWordCount = lstAllData.Where(obj => string.IsNullOrEmpty(obj.ValidatedName)).Count();
                        response.ItemWordsCount.ModifiedItemWordCount = lstAllData.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name != obj.ValidatedName).Count();

                        // The list is rebuilt so deleted counting does not inherit the new and
                        // modified items. The deleted walk uses GetAllItemsByParentIds, a
                        // different child query from the one used for new and modified items.
                        lstAllData = new List<Item>();
                        lstAllData.AddRange(filteredRepoItems.Where(obj => this.GetDtoListObject<StatusDto>(obj.Status).Any(x => x.Status == (int)EntityStatus.Deleted) && !string.IsNullOrEmpty(obj.Name)));
                        GetItemdWordCountByMetaItem_Delete(filteredRepoItems, lstAllData);
                        response.ItemWordsCount.DeletedItemWordCount = lstAllData.Count;
                    }
                    else if (request.Category.Equals(ValidationAction.ValidationCategory.New.ToString()))
                    {
                        var lstNewData = new List<Item>();
                        lstNewData.AddRange(filteredRepoItems.Where(obj => string.IsNullOrEmpty(obj.ValidatedName)));
                        GetItemdWordCountByMetaItem_New(ValidationCategory.New, filteredRepoItems, lstNewData);
                        response.ItemWordsCount.NewItemWordCount = lstNewData.Count;
                    }
                    else if (request.Category.Equals(ValidationAction.ValidationCategory.Modified.ToString()))
                    {
                        var lstModifiedData = new List<Item>();
                        lstModifiedData.AddRange(filteredRepoItems.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name != obj.ValidatedName));
                        GetItemdWordCountByMetaItem_New(ValidationCategory.Modified, filteredRepoItems, lstModifiedData);
                        response.ItemWordsCount.ModifiedItemWordCount = lstModifiedData.Count;
                    }
                    else if (request.Category.Equals(ValidationAction.ValidationCategory.Deleted.ToString()))
                    {
                        var lstDeletedData = new List<Item>();
                        lstDeletedData.AddRange(filteredRepoItems.Where(obj => this.GetDtoListObject<StatusDto>(obj.Status).Any(x => x.Status == (int)EntityStatus.Deleted) && !string.IsNullOrEmpty(obj.Name)));
                        GetItemdWordCountByMetaItem_Delete(filteredRepoItems, lstDeletedData);
                        response.ItemWordsCount.DeletedItemWordCount = lstDeletedData.Count;
                    }                   

                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Validated words of a meta item are built one item at a time through
        /// GetItemWordToValidate in non-mind-map mode and placed in DeletedItemWords. Each row
        /// carries ModifiedBy and ModifiedOn taken from the word's last status entry.
        /// </summary>
        public ValidatedItemWordsResponse Get(ValidatedMetaitemWordListByMetaitemIdRequest request)
        {
            ValidatedItemWordsResponse response = new ValidatedItemWordsResponse();
            try
            {
                if (ValidateMetaItemRequest(request.MetaitemId, response))
                {
                    // Unlike the new and modified lists, this path calls the repository and the
                    // word lookups per item and per descendant, so its cost grows with the size of
                    // the tree.
                    response.DeletedItemWords = GetItemdWordsToValidateByMetaItem(request.MetaitemId, ValidationAction.ValidationCategory.Validated, false).ToList();
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.RequestCompletedSuccessfully;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Item variant of the validated list. The item and its descendants are returned sorted by
        /// ItemName, and success reports ItemValidatedSuccessMessage instead of the generic
        /// completion message.
        /// </summary>
        public ValidatedItemWordsResponse Get(ValidatedItemWordListByItemIdRequest request)
        {
            ValidatedItemWordsResponse response = new ValidatedItemWordsResponse();
            try
            {
                if (ValidateItemRequest(request.ItemId, response))
                {
                    response.DeletedItemWords = GetItemdWordsToValidateByItem(request.ItemId, ValidationAction.ValidationCategory.Validated, false).ToList();
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.ItemValidatedSuccessMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        #endregion    

        #region Post
        /// <summary>
        /// Steps run in this order: properties, relations, item ids, then the sync settings lookup.
        /// The response starts as 200, and any helper that finds nothing pending switches it to 400
        /// while the loops go on. A mixed request can therefore save some records and still report
        /// 400, because each save runs in its own transaction.
        /// </summary>
        public ValidateItemWordsResponse Post(ValidateItemWordListRequest request)
        {
            ValidateItemWordsResponse response = new ValidateItemWordsResponse();
            try
            {
                response.StatusCode = "200";
                response.StatusMessage = Resources.Resources.Resource.ItemValidatedSuccessMessage;

                IList<ItemPropertyWord> ItemProperties = new List<ItemPropertyWord>();
                IList<ItemWord> repoItemWords;
                if (request.PropertyIds != null)
                {
                    foreach (string PropertyId in request.PropertyIds)
                    {
                        // Each property id has the form metaItemPropertyId-itemId; for example
                        // "12-345" validates the pending default value word of meta item property
                        // 12 on item 345. A value without a dash makes the index 1 access throw,
                        // and the outer catch reports 500 after earlier entries were already
                        // saved.
                        int MetaItemPropertyId = Convert.ToInt32(PropertyId.Split('-')[0]);
                        int ItemId = Convert.ToInt32(PropertyId.Split('-')[1]);
                        ItemPropertyWord itemPropertyWordToValidate = GetActiveItemPropertyWordToValidate(MetaItemPropertyId, WordPurpose.PropertyDefaultValue, ItemId, out ItemProperties);
                        ValidateItemProperty(itemPropertyWordToValidate, response);
                    }
                }


                if (request.RelationIds != null)
                {
                    IList<ItemRelation> ItemRelations = new List<ItemRelation>();
                    foreach (string RelationId in request.RelationIds)
                    {
                        // Relation ids have the form fromItemId-toItemId. The first relation
                        // between the two items whose history has neither Validated nor Deleted
                        // gets a Validated entry.
                        int FromItemId = Convert.ToInt32(RelationId.Split('-')[0]);
                        int ToItemId = Convert.ToInt32(RelationId.Split('-')[1]);

                        ItemRelation itemRelatioanValidate = GetActiveItemRelationWordToValidate(FromItemId, ToItemId, out ItemRelations);
                        ValidateItemRelation(itemRelatioanValidate, response);
                    }
                }

                if (request.Ids != null)
                {
                    repoItemWords = new List<ItemWord>();
                    if (request.Ids != null)
                    {
                        foreach (int itemId in request.Ids)
                        {
                            // DeleteOption takes precedence: when it is set, ModifyOption is
                            // ignored for every id. A ModifyOption of Rollback is compared
                            // case-insensitively, and any other non-empty ModifyOption falls
                            // through to plain validation.
                            if (!string.IsNullOrEmpty(request.DeleteOption))
                            {
                                ValidateDeletedItemWord(itemId, request.DeleteOption, response);
                            }
                            else if (!string.IsNullOrEmpty(request.ModifyOption) && request.ModifyOption.ToLower().Equals(ModifyWordValidationOptions.Rollback.ToString().ToLower()))
                            {
                                // Rollback marks the pending name word Deleted and restores the
                                // newest earlier validated word. It then resets the item's Name to
                                // its ValidatedName, so the item no longer counts as modified.
                                ItemWord itemWordToValidate = GetActiveItemWordToValidate(itemId, WordPurpose.Name, out repoItemWords, false);
                                RollBackValidateItemWord(itemWordToValidate, repoItemWords, response);
                                Item repoItem = _itemRepository.GetById(itemId);
                                repoItem.Name = repoItem.ValidatedName;
                                TenantDbContext.RunInTransaction(() =>
                                {
                                    _itemRepository.Update(repoItem);
                                });
                            }
                            else
                            {
                                // Plain validation gives the pending name word a Validated entry
                                // and then copies Name into ValidatedName, so the item leaves both
                                // the new and the modified lists. The item update runs in a
                                // transaction separate from the word update.
                                ItemWord itemWordToValidate = GetActiveItemWordToValidate(itemId, WordPurpose.Name, out repoItemWords, false);
                                ValidateItemWord(itemWordToValidate, request.KeepExportId, repoItemWords, response);


                                Item repoItem = _itemRepository.GetById(itemId);

                                if (repoItem != null)
                                {
                                    repoItem.ValidatedName = repoItem.Name;
                                    TenantDbContext.RunInTransaction(() =>
                                    {
                                        _itemRepository.Update(repoItem);
                                    });
                                }
                                else
                                {
                                    // An id with no item row is only logged, together with the
                                    // full list of requested ids; the response status is left
                                    // unchanged.
                                    Logger.Info(string.Join(",", request.Ids.Select(x => x.ToString()).ToArray()) + " => " + itemId.ToString());
                                }
                            }
                        }

                        // After the ids are handled, the sync settings are read inside their own
                        // try block. Any failure is logged and leaves the response exactly as the
                        // validation steps set it.
                        string syncItemName = "", syncMetaItemProperty = "", syncSiteUrl = "";

                        try
                        {
                            // The application item is looked up by name under the meta item
                            // resolved by MetaItemIdByNameRequest. A second name is tried when the
                            // first finds nothing.
                            int nUpdateMetaItemId = this.metaItemAction.Get(new MetaItemIdByNameRequest() { Name = "WebServiceApplication", OrgId = 0 }).MetaItemId;
                            Item mSPSyncApplicationItem = _itemRepository.GetItemByNameAndMetaItemId("CalnoLio Office365", nUpdateMetaItemId).FirstOrDefault();

                            if(mSPSyncApplicationItem == null)
                            {
                                mSPSyncApplicationItem = _itemRepository.GetItemByNameAndMetaItemId("EvveVo Office365", nUpdateMetaItemId).FirstOrDefault();
                            }

                            // To get perspective meta item id
                            MetaItem mPerspectiveMetaItem = _metaItemRepository.GetMetaItemByName("CalnoLio", 24, 1, 1);

                            if(mPerspectiveMetaItem == null)
                            {
                                mPerspectiveMetaItem = _metaItemRepository.GetMetaItemByName("SinglePointSolution", 24, 1, 1);
                            }

                            // The relations of the application item to the perspective meta item
                            // are read only when a perspective meta item is found.
                            if (mPerspectiveMetaItem != null)
                            {
                                // To get perspective item
                                var itemRelationListResponse = itemRelationAction.Get(new ItemRelationListRequest()
                                {
                                    ItemId = mSPSyncApplicationItem.Id,
                                    ToMetaItemId = mPerspectiveMetaItem.Id,
                                    Culture = request.Culture
                                });

                                var itemRelation = itemRelationListResponse.ItemRelations.ToList();
                                if (itemRelation != null && itemRelation.Count > 0)
                                {
                                    // A relation can point either way, so the perspective item id
                                    // is taken from whichever end belongs to the perspective meta
                                    // item. Only the first relation returned is used.
                                    int perspectiveItemId = itemRelation[0].FromMetaItemId == mPerspectiveMetaItem.Id ? itemRelation[0].FromItemId : itemRelation[0].ToItemId;
                                    var itemProperties = itemPropertyAction.Get(new ItemPropertyListRequest() { Id = perspectiveItemId }, false, false).ItemProperties.ToList();

                                    if (itemProperties != null && itemProperties.Count > 0)
                                    {
                                        // Property names are matched after lowercasing. A missing
                                        // property leaves its value empty, and the application
                                        // item is loaded only when all three values are non-empty.
                                        syncMetaItemProperty = itemProperties.Exists(p => p.Name.ToLower().Equals("syncmetaitemfields")) ? itemProperties.Where(p => p.Name.ToLower().Equals("syncmetaitemfields")).FirstOrDefault().PropertyValueWord : string.Empty;
                                        syncItemName = itemProperties.Exists(p => p.Name.ToLower().Equals("syncmetaitemname")) ? itemProperties.Where(p => p.Name.ToLower().Equals("syncmetaitemname")).FirstOrDefault().PropertyValueWord : string.Empty;
                                        syncSiteUrl = itemProperties.Exists(p => p.Name.ToLower().Equals("syncsiteurl")) ? itemProperties.Where(p => p.Name.ToLower().Equals("syncsiteurl")).FirstOrDefault().PropertyValueWord : string.Empty;
                                    }
                                }
                            }


                            if (!string.IsNullOrEmpty(syncItemName) && !string.IsNullOrEmpty(syncMetaItemProperty) && !string.IsNullOrEmpty(syncSiteUrl))
                            {
                                // The application item is reloaded with its properties but without
                                // child items, so GetAuthenticationDetails can read its credential
                                // and flag properties.
                                var applicationItem = itemAction.Get(new ItemRequestById() { Id = mSPSyncApplicationItem.Id, IncludeChildItems = false, IncludeProperties = true }).Item;
                                GetAuthenticationDetails(syncSiteUrl, applicationItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Getting synchronization information for sharepoint sync failed to fetch " + ex.Message, ex);
                        }
                    }
                    else
                    {
                        response.StatusCode = "400";
                        response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Builds a pipe-separated string starting with siteUrl. When a non-empty username property
        /// exists, it appends the username, the service password, the domain and the
        /// use-application-key value, which defaults to "false". Example: site s and user u with no
        /// other properties give "s|u|||false". Property names are matched after lowercasing.
        /// </summary>
        private string GetAuthenticationDetails(string siteUrl, ItemDto applicationItem)
        {
            bool cloudAdmin = false;
            string itemPropValue = siteUrl;
            try
            {
                List<ItemPropertyDto> ApplicationProperties = applicationItem.ItemProperties.ToList();
                if (ApplicationProperties.Count > 0)
                {
                    string loginName = string.Empty;
                    ItemPropertyDto userNamePropertyDto = ApplicationProperties.Where(p => p.Name.ToLower().Equals("username")).FirstOrDefault();
                    if (userNamePropertyDto != null)
                    {
                        loginName = userNamePropertyDto.PropertyValueWord;
                    }

                    if (!string.IsNullOrEmpty(loginName))
                    {
                        itemPropValue = itemPropValue + "|" + loginName;
                        string servicePassword = string.Empty;
                        ItemPropertyDto properTyDto = ApplicationProperties.Where(p => p.Name.ToLower().Equals("servicepassword")).FirstOrDefault();
                        try
                        {
                            if (properTyDto != null)
                            {
                                // The stored service password is passed through
                                // CryptorEngine.Decrypt. If decryption throws, the stored text is
                                // used as it is.
                                servicePassword = CryptorEngine.Decrypt(properTyDto.PropertyValueWord, true);
                            }
                        }
                        catch (Exception)
                        {
                            servicePassword = properTyDto.PropertyValueWord;
                        }
                        itemPropValue = itemPropValue + "|" + servicePassword;

                        string domain = string.Empty;
                        ItemPropertyDto domainPropertyDto = ApplicationProperties.Where(p => p.Name.ToLower().Equals("domain")).FirstOrDefault();
                        if (domainPropertyDto != null)
                        {
                            domain = domainPropertyDto.PropertyValueWord;
                        }
                        itemPropValue = itemPropValue + "|" + domain;

                        string useAppKey = "false";
                        ItemPropertyDto useAppKeyPropertyDto = ApplicationProperties.Where(p => p.Name.ToLower().Equals("useapplicationkey")).FirstOrDefault();
                        if (useAppKeyPropertyDto != null)
                        {
                            useAppKey = useAppKeyPropertyDto.PropertyValueWord;
                        }
                        itemPropValue = itemPropValue + "|" + useAppKey;
                    }

                    // The cloud flag property must parse to true with bool.TryParse, which ignores
                    // case. Otherwise an empty string is returned even when the credential parts
                    // were built.
                    ItemPropertyDto cloudAdminPropertyDto = ApplicationProperties.Where(p => p.Name.ToLower().Equals("office365 cloud")).FirstOrDefault();
                    if (cloudAdminPropertyDto != null)
                    {
                        bool boolean = false;
                        bool.TryParse(cloudAdminPropertyDto.PropertyValueWord, out boolean);
                        cloudAdmin = boolean;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception before the flag is read leaves cloudAdmin false, so an error here
                // always produces an empty result after logging.
                Logger.Error(ex);
            }
            if (!cloudAdmin)
            {
                return "";
            }
            return itemPropValue;
        }  


        /// <summary>
        /// Handles one item under a delete option. Ids of zero or less are skipped without touching
        /// the response. Option names are compared case-insensitively against the
        /// DeleteWordValidationOptions names, and an unknown option sets 400.
        /// </summary>
        private void ValidateDeletedItemWord(int itemId, string deleteOption, ValidateItemWordsResponse response)
        {
            if (itemId > 0)
            {
                if (deleteOption.ToLower().Equals(DeleteWordValidationOptions.Rollback.ToString().ToLower()))
                {
                    // Rolling back a deletion rewrites the item's status JSON with the base
                    // class's remove helper and saves it. The item's name words and its service
                    // relations are left unchanged.
                    Item repoItem = _itemRepository.GetById(itemId);
                    repoItem.Status = RemoveAndGetEntityStatusJson(repoItem.Status);
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _itemRepository.Update(repoItem);
                    });
                }
                else if (deleteOption.ToLower().Equals(DeleteWordValidationOptions.DeleteWithHistory.ToString().ToLower()))
                {

                    // DeleteWithHistory gives every name word of the item a Deleted entry and
                    // blanks the item's Name in one transaction. The blank name removes the item
                    // from the deleted lists and counts, which require a non-empty Name. The item
                    // is updated only on the first word, so an item without name words keeps its
                    // name.
                    List<ItemWord> itemWordsToValidate = itemAction.GetItemWords(itemId, WordPurpose.Name);
                    Item repoItem = _itemRepository.GetById(itemId);
                    if (itemWordsToValidate != null && itemWordsToValidate.Any() && repoItem != null)
                    {
                        TenantDbContext.RunInTransaction(() =>
                        {
                            for (int i = 0; i < itemWordsToValidate.Count; i++)
                            {
                                itemWordsToValidate[i].Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, itemWordsToValidate[i].Status);
                                _itemWordRepository.Update(itemWordsToValidate[i]);
                                if (i == 0)
                                {
                                    repoItem.Name = string.Empty;
                                    _itemRepository.Update(repoItem);
                                }
                            }
                        });
                    }

                    // Service relations are then marked deleted with the export-deleted flag true,
                    // whether or not any name words were found.
                    DeleteItemServiceRelations(itemId, true);
                }
                else if (deleteOption.ToLower().Equals(DeleteWordValidationOptions.DeleteButKeepHistory.ToString().ToLower()))
                {
                    // DeleteButKeepHistory leaves the words untouched, flags the item historic and
                    // blanks its Name. GetDeletedItemWord skips historic items, and service
                    // relations are marked deleted with the export-deleted flag false.
                    Item repoItem = _itemRepository.GetById(itemId);
                    repoItem.IsHistoric = true;
                    repoItem.Name = string.Empty;
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _itemRepository.Update(repoItem);
                    });

                    DeleteItemServiceRelations(itemId, false);
                }
                else
                {
                    response.StatusCode = "400";
                    response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                }
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Returns whether the context was present; the constructor ignores the result.
        /// Repositories and helper actions are created together, so either all are set or none are.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext != null)
            {
                _itemWordRepository = new ItemWordRepository(TenantDbContext);
                _wordRepository = new WordRepository(TenantDbContext);
                _itemRepository = new ItemRepository(TenantDbContext);
                _metaItemRepository = new MetaItemRepository(TenantDbContext);
                _itemServiceRelationRepository = new ItemServiceRelationRepository(TenantDbContext);
                _itemPropertyWordRepository = new ItemPropertyWordRepository(TenantDbContext);
                _itemPropertyRepository = new ItemPropertyRepository(TenantDbContext);
                _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
                _enterpriseRepository = new EnterpriseRepository(TenantDbContext);
                itemAction = new ItemAction(TenantDbContext, MongoDatabase);
                itemPropertyAction = new ItemPropertyAction(TenantDbContext, MongoDatabase);
                metaItemAction = new MetaItemAction(TenantDbContext, MongoDatabase);
                itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
                enterPriseAction = new EnterpriseAction(TenantDbContext, MongoDatabase);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sets 400 first so every early return leaves a failure code. On success, StatusCode is
        /// cleared to null and the caller sets 200 after its own work. Ids of zero or below fail
        /// before any database call, and an unknown id gets the RecordNotFound message naming
        /// MetaItem.
        /// </summary>
        private bool ValidateMetaItemRequest(int MetaItemId, AbstractResponse response)
        {
            response.StatusCode = "400";
            if (MetaItemId <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            if (!metaItemAction.IsMetaItemExists(MetaItemId))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "MetaItem");
                return false;
            }

            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// Same contract as the meta item check, with IsItemExists deciding whether an item exists
        /// and the not-found message naming the item system meta item.
        /// </summary>
        private bool ValidateItemRequest(int ItemId, AbstractResponse response)
        {
            response.StatusCode = "400";
            if (ItemId <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            if (!itemAction.IsItemExists(ItemId))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Marks every service relation of the item deleted. Before each relation, its child
        /// relations are walked depth first, so children are updated before their parents.
        /// bRelationDeleted is written to IsExportDeleted only on relations already exported, and
        /// unexported ones keep their flag.
        /// </summary>
        private void DeleteItemServiceRelations(int itemId, bool bRelationDeleted)
        {
            var lstItemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(itemId);

            foreach (ItemServiceRelation relation in lstItemServiceRelations)
            {
                foreach (ItemServiceRelation parentRelation in _itemServiceRelationRepository.GetItemServiceRelationsByParentItemServiceId(relation.Id))
                {
                    DeleteChildItemServiceRelations(parentRelation, bRelationDeleted);
                }
                // A Deleted entry is appended to the existing status history, so earlier entries
                // stay in the JSON.
                relation.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, relation.Status);

                if (relation.IsExported)
                    relation.IsExportDeleted = bRelationDeleted;
	
                _itemServiceRelationRepository.Update(relation);
            }
        }

        /// <summary>
        /// Recursive step: a relation's whole subtree of child relations is marked deleted
        /// bottom-up before the relation itself.
        /// </summary>
        private void DeleteChildItemServiceRelations(ItemServiceRelation relation, bool bRelationDeleted)
        {
            foreach (ItemServiceRelation childRelation in _itemServiceRelationRepository.GetItemServiceRelationsByParentItemServiceId(relation.Id))
            {
                DeleteChildItemServiceRelations(childRelation, bRelationDeleted);
            }

            relation.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, relation.Status);

            if (relation.IsExported)
                relation.IsExportDeleted = bRelationDeleted;

            _itemServiceRelationRepository.Update(relation);
        }
        /// <summary>
        /// Builds a row for each top-level item of the meta item and then for each descendant,
        /// depth first, through GetChildItemWords. Duplicate item ids are skipped, and the result
        /// is sorted by ItemName. For Deleted, the query also returns deleted items, so deleted
        /// parents are still visited.
        /// </summary>
        private IList<ValidateItemWordDto> GetItemdWordsToValidateByMetaItem(int metaItemId, ValidationCategory validationCategory, bool isMindMap = false)
        {
            var repoItems = new List<Item>();

            if (validationCategory == ValidationCategory.Deleted)
            {
                repoItems = _itemRepository.GetAllItemsByMetaItem(metaItemId, true).ToList();
            }
            else
            {
                repoItems = _itemRepository.GetNonDeletedItemsByMetaItem(metaItemId).ToList();
            }

            // Nested items are removed here for the same reason as in the Get overloads: the child
            // walk reaches them from their ancestors, and the duplicate check would otherwise be
            // the only guard.
            var filteredChildRepoItems = repoItems.Where(w => w.ParentId.HasValue && repoItems.Select(s => s.Id).Contains(Convert.ToInt32(w.ParentId))).ToList();
            List<Item> filteredRepoItems = repoItems.Where(w => !filteredChildRepoItems.Select(s => s.Id).Contains(w.Id)).ToList();


            //get current data by iterating the current item structure
            IList<ValidateItemWordDto> validateItemWords = new List<ValidateItemWordDto>();
            foreach (int repoItemId in filteredRepoItems.Select(obj => obj.Id).ToList())
            {
                ValidateItemWordDto validateItemWord = GetItemWordToValidate(repoItemId, validationCategory, isMindMap);

                // A null row means the item has no word matching the category, and its descendants
                // are still walked.
                if (validateItemWord != null && !validateItemWords.Any(obj => obj.ItemId == validateItemWord.ItemId))
                {
                    validateItemWords.Add(validateItemWord);
                }

                GetChildItemWords(validationCategory, validateItemWords, repoItemId, isMindMap);
            }

            return validateItemWords.OrderBy(obj => obj.ItemName).ToList();
        }
        /// <summary>
        /// Same as the meta item variant for one item: the item itself, if it exists, followed by
        /// its descendants, sorted by ItemName. An unknown id gives an empty list.
        /// </summary>
        private IList<ValidateItemWordDto> GetItemdWordsToValidateByItem(int itemId, ValidationCategory validationCategory, bool isMindMap = false)
        {
            IList<ValidateItemWordDto> validateItemWords = new List<ValidateItemWordDto>();
            Item repoItem = _itemRepository.GetById(itemId);
            if (repoItem != null)
            {
                ValidateItemWordDto validateItemWord = GetItemWordToValidate(repoItem.Id, validationCategory, isMindMap);

                if (validateItemWord != null)
                {
                    validateItemWords.Add(validateItemWord);
                }

                GetChildItemWords(validationCategory, validateItemWords, repoItem.Id, isMindMap);
            }
            return validateItemWords.OrderBy(obj => obj.ItemName).ToList();
        }
        /// <summary>
        /// Picks the name word that matches the category and builds a row only when that word has a
        /// positive WordId and the item's current name value is non-empty; otherwise it returns
        /// null and the caller adds nothing. For Modified, OldValidatedWord carries the value of
        /// the newest validated word that is also marked deleted. All is not handled by the switch
        /// and always yields null.
        /// </summary>
        private ValidateItemWordDto GetItemWordToValidate(int repoItemId, ValidationCategory validationCategory, bool isMindMap = false)
        {
            ItemWord itemWordToValidate = null;
            string oldValidatedWord = string.Empty;
            switch (validationCategory)
            {
                case ValidationCategory.New:
                    itemWordToValidate = GetNewItemWord(repoItemId, WordPurpose.Name, isMindMap);
                    break;
                case ValidationCategory.Modified:
                    itemWordToValidate = GetModifiedItemWord(repoItemId, WordPurpose.Name);
                    if (itemWordToValidate != null)
                    {
                        ItemWord oldValidatedWordObj = GetOldValidatedItemWord(repoItemId, WordPurpose.Name);
                        if (oldValidatedWordObj != null)
                        {
                            oldValidatedWord = oldValidatedWordObj.Word.Value;
                        }
                    }
                    break;
                case ValidationCategory.Validated:
                    itemWordToValidate = GetValidatedItemWord(repoItemId, WordPurpose.Name);
                    break;
                case ValidationCategory.Deleted:
                    itemWordToValidate = GetDeletedItemWord(repoItemId, WordPurpose.Name);
                    break;
            }

            ValidateItemWordDto validateItemWord = null;
            if (itemWordToValidate != null && itemWordToValidate.WordId > 0 && !string.IsNullOrEmpty(itemAction.GetItemWordValue(repoItemId, WordPurpose.Name)))
            {
                // The perspective lookup is made per item here, unlike the bulk list builders,
                // which resolve perspectives once for all meta items.
                BaseMetaItemDto metaItemDto = metaItemAction.GetPerspectiveOfMetaItem(repoItemId);
                var ItemProperties = new List<ItemPropertyDto>();
                var ItemRelations = new List<ItemRelationDto>();
                string enterpriseName = string.Empty;
                bool isPropertyExist = false;

                // In mind-map mode, a word that already has a Validated entry is returned only
                // when the item has at least one property or relation. A word never validated is
                // always returned, with IsPropRel false even when properties exist; a validated
                // word without either yields null.
                if (isMindMap)
                {
                    ItemProperties = itemPropertyAction.Get(new ItemPropertyListRequest() { Id = repoItemId }, true, false).ItemProperties.ToList();
                    ItemRelations = itemRelationAction.Get(new ItemRelationListByItemIdRequest { Id = repoItemId }, true).ItemRelations.ToList();
                    enterpriseName = enterPriseAction.Get(new EnterpriseNameByItemId() { ItemId = repoItemId }).Name;


                    if (ItemProperties.Any() || ItemRelations.Any())
                    {
                        isPropertyExist = true;
                    }

                    if (this.GetDtoListObject<StatusDto>(itemWordToValidate.Status).Any(w => w.Status.Equals((int)WordStatus.Validated)) && isPropertyExist)
                    {
                        validateItemWord = new ValidateItemWordDto
                        {
                            ItemId = repoItemId,
                            ItemName = itemAction.GetItemWordValue(repoItemId, WordPurpose.Name),
                            MetaItemId = metaItemDto.Id,
                            MetaItemName = metaItemDto.Name,
                            UsedAs = Resources.Resources.Resource.Validation_UsedAsItem,
                            PerspectiveId = metaItemDto.PerspectiveId,
                            PerspectiveName = metaItemDto.PerspectiveName,
                            ItemProperties = ItemProperties,
                            EnterpriseName = enterpriseName,
                            ItemRelations = ItemRelations,
                            IsPropRel = isPropertyExist
                        };
                    }
                    else if (!this.GetDtoListObject<StatusDto>(itemWordToValidate.Status).Any(w => w.Status.Equals((int)WordStatus.Validated)))
                    {
                        validateItemWord = new ValidateItemWordDto
                        {
                            ItemId = repoItemId,
                            ItemName = itemAction.GetItemWordValue(repoItemId, WordPurpose.Name),
                            MetaItemId = metaItemDto.Id,
                            MetaItemName = metaItemDto.Name,
                            UsedAs = Resources.Resources.Resource.Validation_UsedAsItem,
                            PerspectiveId = metaItemDto.PerspectiveId,
                            PerspectiveName = metaItemDto.PerspectiveName,
                            ItemProperties = ItemProperties,
                            EnterpriseName = enterpriseName,
                            ItemRelations = ItemRelations,
                            IsPropRel = false
                        };
                    }
                }
                else
                {
                    // Outside mind-map mode, no properties, relations or enterprise name are
                    // loaded. ModifiedBy is the name value of the item whose id equals the UserId
                    // of the last status entry, and ModifiedOn is that entry's date text, both
                    // empty when the history is empty.
                    string modified_by = string.Empty;
                    string modified_on = string.Empty;
                    StatusDto latestStatus = this.GetDtoListObject<StatusDto>(itemWordToValidate.Status).LastOrDefault();
                    if (latestStatus != null)
                    {
                        if (latestStatus.UserId.HasValue)
                        {
                            modified_by = itemAction.GetItemWordValue((int)latestStatus.UserId, WordPurpose.Name);
                        }
                        modified_on = latestStatus.Date;
                    }

                    validateItemWord = new ValidateItemWordDto
                    {
                        ItemId = repoItemId,
                        ItemName = itemAction.GetItemWordValue(repoItemId, WordPurpose.Name),
                        MetaItemId = metaItemDto.Id,
                        MetaItemName = metaItemDto.Name,
                        UsedAs = Resources.Resources.Resource.Validation_UsedAsItem,
                        PerspectiveId = metaItemDto.PerspectiveId,
                        PerspectiveName = metaItemDto.PerspectiveName,
                        ItemProperties = ItemProperties,
                        EnterpriseName = enterpriseName,
                        ItemRelations = ItemRelations,
                        IsPropRel = isPropertyExist,
                        ModifiedBy = modified_by,
                        ModifiedOn = modified_on
                    };

                    // The old value is attached only when a previous validated word was found,
                    // which happens only in the Modified case.
                    if (!string.IsNullOrEmpty(oldValidatedWord))
                    {
                        validateItemWord.OldValidatedWord = oldValidatedWord;
                    }

                }
            }
            return validateItemWord;
        }
        /// <summary>
        /// Depth-first walk over child items. Each child's row is added unless its id is already
        /// present, and the walk then recurses into that child. A tree of n nodes costs n child
        /// queries and n GetItemWordToValidate calls.
        /// </summary>
        private void GetChildItemWords(ValidationCategory validationCategory, IList<ValidateItemWordDto> validateItemWords, int repoItemId, bool IsMindMap = false)
        {
            IList<Item> repoChildItems = new List<Item>();
            if (validationCategory == ValidationCategory.Deleted)
            {
                // Deleted walks use the child query that includes deleted items; every other
                // category sees only non-deleted children.
                repoChildItems = _itemRepository.GetItemsByParentItem(repoItemId).ToList();
            }
            else
            {
                repoChildItems = _itemRepository.GetNonDeletedItemsByParentItem(repoItemId).ToList();
            }
            foreach (Item childItem in repoChildItems)
            {
                ValidateItemWordDto validateChildItemWord = GetItemWordToValidate(childItem.Id, validationCategory, IsMindMap);
                if (validateChildItemWord != null && !validateItemWords.Any(obj => obj.ItemId == validateChildItemWord.ItemId))
                {
                    validateItemWords.Add(validateChildItemWord);
                }

                GetChildItemWords(validationCategory, validateItemWords, childItem.Id, IsMindMap);
            }
        }




        /// <summary>
        /// Mind-map descendant walk. It loads the items returned for each id batch, appends the
        /// new, validated and modified ones in that order per level, and recurses with all loaded
        /// items until a round returns none. Items with a validated name but an empty Name match
        /// none of the filters and are not added, though they still feed the next round.
        /// </summary>
        private void GetWordListByItems_Mindmap(List<Item> filteredRepoItems, List<Item> itemList)
        {
            List<int> lstItemIds = filteredRepoItems.Select(obj => obj.Id).ToList();
            int recordTotalCount = 0;
            int startIndex = 0;
            List<int> lstids = new List<int>();
            List<Item> lstItems = new List<Item>();
            // A batch closes when the running digit total exceeds recordCount or at the last id.
            // Example: 300 four-digit ids reach 1000 at index 249, so the first batch is ids 0 to
            // 249 and the second is ids 250 to 299, closed by the last-id check.
            for (int i = 0; i < lstItemIds.Count; i++)
            {
                recordTotalCount += lstItemIds[i].ToString().Length;
                if (recordTotalCount > recordCount || i == lstItemIds.Count - 1)
                {
                    lstids = lstItemIds.Skip(startIndex).Take(i + 1 - startIndex).ToList();
                    startIndex = i + 1;
                    recordTotalCount = 0;
                    IEnumerable<Item> repoChildItems = _itemRepository.GetItemsByParentItems_New(lstids);
                    lstItems.AddRange(repoChildItems);
                }
            }

            itemList.AddRange(lstItems.Where(obj => string.IsNullOrEmpty(obj.ValidatedName)));
            itemList.AddRange(lstItems.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name == obj.ValidatedName));
            itemList.AddRange(lstItems.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name != obj.ValidatedName));

            if (lstItems.Any())
                GetWordListByItems_Mindmap(lstItems, itemList);
        }


        /// <summary>
        /// Descendant walk for new and modified items. It gathers the items returned for the
        /// current level's ids and appends those matching the category, with All appending new then
        /// modified. It recurses on the whole loaded level, not only the matches, so a new item is
        /// found even under a validated parent. itemList is shared across levels and is the only
        /// output.
        /// </summary>
        private void GetItemdWordCountByMetaItem_New(ValidationCategory validationCategory, IList<Item> repoItems, List<Item> itemList)
        {
            List<int> lstItemIds = repoItems.Select(obj => obj.Id).ToList();
            int recordTotalCount = 0;
            int startIndex = 0;
            List<int> lstids = new List<int>();
            List<Item> lstItems = new List<Item>();
            for (int i = 0; i < lstItemIds.Count; i++)
            {
                recordTotalCount += lstItemIds[i].ToString().Length;
                if (recordTotalCount > recordCount || i == lstItemIds.Count - 1)
                {
                    lstids = lstItemIds.Skip(startIndex).Take(i + 1 - startIndex).ToList();
                    startIndex = i + 1;
                    recordTotalCount = 0;
                    IEnumerable<Item> repoChildItems = _itemRepository.GetItemsByParentItems_New(lstids);
                    lstItems.AddRange(repoChildItems);
                }
            }

            // A category without a case here, such as Validated, adds nothing but still walks
            // every level.
            switch (validationCategory)
            {
                case ValidationCategory.New:
                    itemList.AddRange(lstItems.Where(obj => string.IsNullOrEmpty(obj.ValidatedName)));
                    break;
                case ValidationCategory.Modified:
                    itemList.AddRange(lstItems.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name != obj.ValidatedName));
                    break;
                case ValidationCategory.All:
                    itemList.AddRange(lstItems.Where(obj => string.IsNullOrEmpty(obj.ValidatedName)));
                    itemList.AddRange(lstItems.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name != obj.ValidatedName));
                    break;
            }

            // Recursion ends when a level returns no items. An empty input list makes no
            // repository call at all, because the batching loop never runs.
            if (lstItems.Any())
                GetItemdWordCountByMetaItem_New(validationCategory, lstItems, itemList);

        }

        /// <summary>
        /// Deleted walk with the same batching and recursion, but through GetAllItemsByParentIds.
        /// An item is appended when its status has a Deleted entry and its Name is non-empty.
        /// </summary>
        private void GetItemdWordCountByMetaItem_Delete(IList<Item> repoItems, List<Item> itemList)
        {
            List<int> lstItemIds = repoItems.Select(obj => obj.Id).ToList();
            int recordTotalCount = 0;
            int startIndex = 0;
            List<int> lstids = new List<int>();
            List<Item> lstItems = new List<Item>();
            for (int i = 0; i < lstItemIds.Count; i++)
            {
                recordTotalCount += lstItemIds[i].ToString().Length;
                if (recordTotalCount > recordCount || i == lstItemIds.Count - 1)
                {
                    lstids = lstItemIds.Skip(startIndex).Take(i + 1 - startIndex).ToList();
                    startIndex = i + 1;
                    recordTotalCount = 0;
                    IEnumerable<Item> repoChildItems = _itemRepository.GetAllItemsByParentIds(lstids);
                    lstItems.AddRange(repoChildItems);
                }
            }

            itemList.AddRange(lstItems.Where(obj => this.GetDtoListObject<StatusDto>(obj.Status).Any(x => x.Status == (int)EntityStatus.Deleted) && !string.IsNullOrEmpty(obj.Name)));

            if (lstItems.Any())
                GetItemdWordCountByMetaItem_Delete(lstItems, itemList);
        }

        /// <summary>
        /// Rollback of a pending name word. The newest other word whose history holds both
        /// Validated and Deleted has its status rewritten by the base class's remove helper, and
        /// the pending word then gets a Deleted entry. The two updates run in separate
        /// transactions, and a null pending word sets 400 and changes nothing.
        /// </summary>
        private void RollBackValidateItemWord(ItemWord itemWordToValidate, IList<ItemWord> repoItemWords, ValidateItemWordsResponse response)
        {
            if (itemWordToValidate != null)
            {
                // Ordering by Id and taking the last picks the most recently created match; for
                // example, matches with ids 7 and 12 give 12.
                ItemWord previousValidatedItemWord = repoItemWords.Where(iw => iw.Id != itemWordToValidate.Id
                                                                    && (this.GetDtoListObject<StatusDto>(iw.Status).Any(w => w.Status.Equals((int)WordStatus.Validated))
                                                                   && this.GetDtoListObject<StatusDto>(iw.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted))))
                                                      .OrderBy(o => o.Id)
                                                      .LastOrDefault();
                if (previousValidatedItemWord != null)
                {
                    previousValidatedItemWord.Status = RemoveAndGetEntityStatusJson(previousValidatedItemWord.Status);
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _itemWordRepository.Update(previousValidatedItemWord);
                    });
                }

                itemWordToValidate.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, itemWordToValidate.Status);
                TenantDbContext.RunInTransaction(() =>
                {
                    _itemWordRepository.Update(itemWordToValidate);
                });
            }
            else
            {
                response.StatusCode = "400";
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
            }
        }

        /// <summary>
        /// Validates the pending name word. With KeepExportId, the Word behind the pending word
        /// takes the ExportId of the Word behind the newest validated-and-deleted item word, so the
        /// new value carries the previous export id. Without such an earlier word, or when the new
        /// Word row is missing, nothing is copied.
        /// </summary>
        private void ValidateItemWord(ItemWord itemWordToValidate, bool KeepExportId, IList<ItemWord> repoItemWords, ValidateItemWordsResponse response)
        {
            if (itemWordToValidate != null)
            {
                if (KeepExportId == true)
                {
                    ItemWord previousValidatedItemWord = repoItemWords.Where(iw => iw.Id != itemWordToValidate.Id
                                                                        && (this.GetDtoListObject<StatusDto>(iw.Status).Any(w => w.Status.Equals((int)WordStatus.Validated))
                                                                       && this.GetDtoListObject<StatusDto>(iw.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted))))
                                                          .OrderBy(o => o.Id)
                                                          .LastOrDefault();

                    if (previousValidatedItemWord != null)
                    {
                        Word newWord = _wordRepository.GetById(itemWordToValidate.WordId);
                        if (newWord != null)
                        {
                            newWord.ExportId = _wordRepository.GetById(previousValidatedItemWord.WordId).ExportId;
                            TenantDbContext.RunInTransaction(() =>
                            {
                                _wordRepository.Update(newWord);
                            });
                        }
                    }
                }
                // The Validated entry is appended after any export id copy, in its own
                // transaction, so the copy is kept even if this update fails.
                itemWordToValidate.Status = AppendAndGetWordStatusJson(WordStatus.Validated, itemWordToValidate.Status);
                TenantDbContext.RunInTransaction(() =>
                {
                    _itemWordRepository.Update(itemWordToValidate);
                });
            }
            else
            {
                response.StatusCode = "400";
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
            }
        }

        /// <summary>
        /// Appends a Validated entry to the pending property word's status. A null word, for
        /// instance from an id pair with no pending word, sets 400 without stopping the caller's
        /// loop.
        /// </summary>
        private void ValidateItemProperty(ItemPropertyWord itemPropertyValidate, ValidateItemWordsResponse response)
        {
            if (itemPropertyValidate != null)
            {
                itemPropertyValidate.Status = AppendAndGetWordStatusJson(WordStatus.Validated, itemPropertyValidate.Status);
                TenantDbContext.RunInTransaction(() =>
                {
                    _itemPropertyWordRepository.Update(itemPropertyValidate);
                });
            }
            else
            {
                response.StatusCode = "400";
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
            }
        }

        /// <summary>
        /// Same pattern for relations: a Validated entry is appended to the relation's own status
        /// history, and a null relation sets 400.
        /// </summary>
        private void ValidateItemRelation(ItemRelation itemRelationValidate, ValidateItemWordsResponse response)
        {
            if (itemRelationValidate != null)
            {
                itemRelationValidate.Status = AppendAndGetWordStatusJson(WordStatus.Validated, itemRelationValidate.Status);
                TenantDbContext.RunInTransaction(() =>
                {
                    _itemRelationRepository.Update(itemRelationValidate);
                });
            }
            else
            {
                response.StatusCode = "400";
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
            }
        }

        /// <summary>
        /// A word counts as new when it is the pending one and, outside mind-map mode, no other
        /// word of the item has ever been validated. In mind-map mode it must be the item's only
        /// word for that purpose. Every other case returns null, including when no pending word
        /// exists.
        /// </summary>
        public ItemWord GetNewItemWord(int itemId, WordPurpose wordPurpose, bool IsMindMap = false)
        {
            IList<ItemWord> repoItemWords;
            ItemWord repoNewItemWord = GetActiveItemWordToValidate(itemId, wordPurpose, out repoItemWords, IsMindMap);
            if (!IsMindMap)
            {
                if (repoNewItemWord != null && repoItemWords != null && !repoItemWords.Any(iw => iw.Id != repoNewItemWord.Id && this.GetDtoListObject<StatusDto>(iw.Status).Any(w => w.Status.Equals((int)WordStatus.Validated))))
                {
                    return repoNewItemWord;
                }
            }
            else
            {
                if (repoNewItemWord != null && repoItemWords != null && !repoItemWords.Any(iw => iw.Id != repoNewItemWord.Id))
                {
                    return repoNewItemWord;
                }
            }
            return null;
        }

        /// <summary>
        /// Modified is the complement of new outside mind-map mode: a pending word exists and at
        /// least one other word of the item has a Validated entry, whether deleted or not.
        /// </summary>
        public ItemWord GetModifiedItemWord(int itemId, WordPurpose wordPurpose)
        {
            IList<ItemWord> repoItemWords;
            ItemWord repoModifiedItemWord = GetActiveItemWordToValidate(itemId, wordPurpose, out repoItemWords);
            if (repoModifiedItemWord != null && repoItemWords != null && repoItemWords.Any(iw => iw.Id != repoModifiedItemWord.Id && this.GetDtoListObject<StatusDto>(iw.Status).Any(w => w.Status.Equals((int)WordStatus.Validated))))
            {
                return repoModifiedItemWord;
            }
            return null;
        }

        /// <summary>
        /// Returns the newest word, by Id, that was validated and later marked deleted, or null if
        /// there is none. The caller reads Word.Value from the result.
        /// </summary>
        public ItemWord GetOldValidatedItemWord(int itemId, WordPurpose wordPurpose)
        {
            var itemWords = _itemWordRepository.GetItemWordWithWordByItemAndPurpose(new List<int>() { itemId }, (int)wordPurpose, true).ToList().Where(obj => this.GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted)) && this.GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Validated)));

            return itemWords.OrderBy(o => o.Id).LastOrDefault();
        }

        /// <summary>
        /// A deleted word is reported only for a non-historic item whose status has a Deleted entry
        /// and that has at least one validated name word. It is chosen when the newest word's last
        /// entry is not Validated, or when that entry is Validated but the word has no Deleted
        /// entry.
        /// </summary>
        public ItemWord GetDeletedItemWord(int itemId, WordPurpose wordPurpose)
        {
            Item repoItem = _itemRepository.GetById(itemId);
            ItemWord repoDeletedItemWord = null;

            if (repoItem != null && !repoItem.IsHistoric && this.GetDtoListObject<StatusDto>(repoItem.Status).Any(its => its.Status.Equals((int)EntityStatus.Deleted)))
            {
                var repoItemWords = _itemWordRepository.GetWordByItemAndPurpose(repoItem.Id, (int)wordPurpose).ToList();

                if (repoItemWords != null)
                {
                    if (repoItemWords.Any(obj => this.GetDtoListObject<StatusDto>(obj.Status).Any(s => s.Status.Equals((int)WordStatus.Validated))))
                    {
                        if (!this.GetDtoListObject<StatusDto>(repoItemWords.LastOrDefault().Status).LastOrDefault().Status.Equals((int)WordStatus.Validated))
                        {
                            // In both branches the result is the last word that has any entry
                            // other than Validated, which may be null when every entry of every
                            // word is Validated.
                            repoDeletedItemWord = repoItemWords.LastOrDefault(obj => this.GetDtoListObject<StatusDto>(obj.Status).LastOrDefault(w => !w.Status.Equals((int)WordStatus.Validated)) != null);
                        }
                        else if (this.GetDtoListObject<StatusDto>(repoItemWords.LastOrDefault().Status).Count(s => s.Status.Equals((int)WordStatus.Deleted)) == 0)
                        {
                            repoDeletedItemWord = repoItemWords.LastOrDefault(obj => this.GetDtoListObject<StatusDto>(obj.Status).LastOrDefault(w => !w.Status.Equals((int)WordStatus.Validated)) != null);
                        }
                    }
                }
            }

            return repoDeletedItemWord;
        }

        /// <summary>
        /// Finds the pending word. Outside mind-map mode it is the first word of the purpose whose
        /// history has neither Validated nor Deleted; in mind-map mode it is the first without
        /// Deleted, so an already validated current word also qualifies. All words of the purpose
        /// are returned through ItemWords for the callers' comparisons.
        /// </summary>
        private ItemWord GetActiveItemWordToValidate(int itemId, WordPurpose wordPurpose, out IList<ItemWord> ItemWords, bool IsMindMap = false)
        {
            ItemWords = _itemWordRepository.GetWordByItemAndPurpose(itemId, (int)wordPurpose).ToList();

            ItemWord repoItemWordToValidate = null;
            if (!IsMindMap)
            {
                repoItemWordToValidate = ItemWords.Where(obj => !this.GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Validated) || w.Status.Equals((int)WordStatus.Deleted))).FirstOrDefault();
            }
            else
            {
                repoItemWordToValidate = ItemWords.Where(obj => !this.GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted))).FirstOrDefault();
            }
            return repoItemWordToValidate;
        }
        private ItemPropertyWord GetActiveItemPropertyWordToValidate(int MetaItemPropertyId, WordPurpose wordPurpose, int ItemId, out IList<ItemPropertyWord> ItemProperties)
        {
            // FirstOrDefault gives 0 when no item property matches the meta item property and item
            // pair, and that 0 is passed to the word query unchanged.
            int itemPropertyId = _itemPropertyRepository.GetPropertiesByItemIdandMetaItemPropertyId(MetaItemPropertyId, ItemId).Select(obj => obj.Id).FirstOrDefault();
            ItemProperties = _itemPropertyWordRepository.GetItemPropertyWordlst(itemPropertyId, (int)wordPurpose).ToList();

            // Only words with neither Validated nor Deleted in their history are pending; the
            // first one in repository order is returned.
            ItemPropertyWord repoItemWordToValidate = ItemProperties.Where(obj => !this.GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Validated) || w.Status.Equals((int)WordStatus.Deleted))).FirstOrDefault();
            return repoItemWordToValidate;
        }

        /// <summary>
        /// The out list holds every relation between the two items; only the first one with neither
        /// Validated nor Deleted is returned for validation.
        /// </summary>
        private ItemRelation GetActiveItemRelationWordToValidate(int FromItemId, int ToItemId, out IList<ItemRelation> ItemRelations)
        {
            ItemRelations = _itemRelationRepository.GetItemRelationsByFromAndToItemId(FromItemId, ToItemId).ToList();

            return ItemRelations.Where(obj => !this.GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Validated) || w.Status.Equals((int)WordStatus.Deleted))).FirstOrDefault();
        }

        /// <summary>
        /// The current validated word is the first word of the purpose with a Validated entry and
        /// no Deleted entry.
        /// </summary>
        public ItemWord GetValidatedItemWord(int itemId, WordPurpose wordPurpose)
        {
            return _itemWordRepository.GetWordByItemAndPurpose(itemId, (int)wordPurpose).ToList().Where(obj => !this.GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Deleted)) && this.GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Validated))).FirstOrDefault();
        }
        /// <summary>
        /// Builds new or modified rows in bulk. It seeds itemList from the top-level items and adds
        /// matching descendants, then loads item words in batches and perspectives, editor items
        /// and parent items with one call each instead of per item. Any category other than New is
        /// filtered as Modified at the seed step.
        /// </summary>
        private List<ValidateItemWordDto> GetNewOrModifiedWordList(IList<Item> filteredRepoItems, ValidationCategory validationCategory)
        {
            List<Item> itemList = new List<Item>();
            List<ValidateItemWordDto> resultList = new List<ValidateItemWordDto>();

            itemList.AddRange(validationCategory == ValidationCategory.New ? filteredRepoItems.Where(obj => string.IsNullOrEmpty(obj.ValidatedName)) : filteredRepoItems.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name != obj.ValidatedName));


            GetItemdWordCountByMetaItem_New(validationCategory, filteredRepoItems, itemList);

            List<ItemWord> repoItemWords = GetItemWordList(itemList.Select(obj => obj.Id).ToList());
            // Perspectives are requested once per distinct meta item id; items whose meta item is
            // missing from the result get zero ids and empty names.
            List<BaseMetaItemDto> metaItemDtos = metaItemAction.GetPerspectiveOfMetaItemByIds(itemList.Select(obj => obj.MetaItemId).Distinct().ToList());

            List<int> lstItems = new List<int>();

            // User ids from every status entry of every loaded word are collected, duplicates
            // included, and resolved to items in one call. ModifiedBy later uses that item's Name.
            foreach (IEnumerable<StatusDto> statusDto in repoItemWords.Select(obj => this.GetDtoListObject<StatusDto>(obj.Status).Where(x => x.UserId.HasValue)))
            {
                lstItems.AddRange(statusDto.Select(x => (int)x.UserId));
            }
            IList<Item> repoItems = new List<Item>();

            if (lstItems.Any())
            {
                repoItems = _itemRepository.GetItemsByItemIds(lstItems).ToList();
            }

            // Parent ids are joined into a comma list and parsed back. ParentId > 0 is false for a
            // null ParentId, so items without a parent add nothing, and an empty list skips the
            // query.
            string ids = string.Join(",", itemList.Where(o => o.ParentId > 0).Select(o => o.ParentId).Distinct());
            List<Item> parentItems = new List<Item>();
            if (!string.IsNullOrEmpty(ids))
            {
                List<int> idList = ids.Split(',').Select(x => int.Parse(x.Trim())).ToList();
                parentItems = _itemRepository.GetAllItemsByIds(idList).ToList();
            }

            foreach (Item item in itemList)
            {
                BaseMetaItemDto metaItemDto = metaItemDtos.FirstOrDefault(obj => obj.Id == item.MetaItemId);
                var ItemProperties = new List<ItemPropertyDto>();
                var ItemRelations = new List<ItemRelationDto>();
                string enterpriseName = string.Empty;
                bool isPropertyExist = false;

                // With several words per item, the last one in repository order supplies the
                // editor and the date. An item with no loaded word gets no row at all.
                ItemWord repoItemWord = repoItemWords.LastOrDefault(obj => obj.ItemId == item.Id);
                if (repoItemWord != null)
                {
                    string modifiedBy = string.Empty;
                    string modifiedOn = string.Empty;
                    StatusDto latestStatus = this.GetDtoListObject<StatusDto>(repoItemWord.Status).LastOrDefault();
                    if (latestStatus != null)
                    {
                        if (latestStatus.UserId.HasValue)
                        {
                            Item repoUserItem = repoItems.FirstOrDefault(obj => obj.Id == latestStatus.UserId.Value);
                            if (repoUserItem != null)
                            {
                                modifiedBy = repoUserItem.Name;
                            }
                        }
                        modifiedOn = latestStatus.Date;
                    }

                    // UsedAs shows the parent item's name when the parent was loaded, otherwise
                    // the default item label. Properties, relations and enterprise name stay empty
                    // in this list.
                    Item repoMetaItem = parentItems.FirstOrDefault(o => o.Id == item.ParentId);

                    ValidateItemWordDto validateItemWord = new ValidateItemWordDto
                    {
                        ItemId = item.Id,
                        ItemName = item.Name,
                        MetaItemId = metaItemDto != null ? metaItemDto.Id : 0,
                        MetaItemName = metaItemDto != null ? metaItemDto.Name : "",
                        UsedAs = repoMetaItem != null && repoMetaItem.Id > 0 ? repoMetaItem.Name : Resources.Resources.Resource.Validation_UsedAsItem,
                        PerspectiveId = metaItemDto != null ? metaItemDto.PerspectiveId : 0,
                        PerspectiveName = metaItemDto != null ? metaItemDto.PerspectiveName : "",
                        ItemProperties = ItemProperties,
                        EnterpriseName = enterpriseName,
                        ItemRelations = ItemRelations,
                        IsPropRel = isPropertyExist,
                        ModifiedBy = modifiedBy,
                        ModifiedOn = modifiedOn
                    };

                    // OldValidatedWord comes from the item's ValidatedName, so it stays unset for
                    // New rows.
                    if (!string.IsNullOrEmpty(item.ValidatedName))
                    {
                        validateItemWord.OldValidatedWord = item.ValidatedName;
                    }

                    resultList.Add(validateItemWord);
                }
            }

            return resultList;
        }
        /// <summary>
        /// Deleted rows follow the same bulk pattern. The seed and the descendant walk keep items
        /// with a Deleted status entry and a non-empty Name, and UsedAs is always the default
        /// label.
        /// </summary>
        private List<ValidateItemWordDto> GetDeletedWordList(IList<Item> filteredRepoItems)
        {
            List<Item> itemList = new List<Item>();

            itemList.AddRange(filteredRepoItems.Where(obj => this.GetDtoListObject<StatusDto>(obj.Status).Any(x => x.Status == (int)EntityStatus.Deleted) && !string.IsNullOrEmpty(obj.Name)));
            GetItemdWordCountByMetaItem_Delete(filteredRepoItems, itemList);

            List<ValidateItemWordDto> resultList = new List<ValidateItemWordDto>();
            List<ItemWord> repoItemWords = GetItemWordList(itemList.Select(obj => obj.Id).ToList());

            List<BaseMetaItemDto> metaItemDtos = metaItemAction.GetPerspectiveOfMetaItemByIds(itemList.Select(obj => obj.MetaItemId).Distinct().ToList());

            List<int> lstItems = new List<int>();

            foreach (IEnumerable<StatusDto> statusDto in repoItemWords.Select(obj => this.GetDtoListObject<StatusDto>(obj.Status).Where(x => x.UserId.HasValue)))
            {
                lstItems.AddRange(statusDto.Select(x => (int)x.UserId));
            }
            IList<Item> repoItems = new List<Item>();

            if (lstItems.Any())
            {
                repoItems = _itemRepository.GetItemsByItemIds(lstItems).ToList();
            }

            foreach (Item item in itemList)
            {
                BaseMetaItemDto metaItemDto = metaItemDtos.FirstOrDefault(obj => obj.Id == item.MetaItemId);
                var ItemProperties = new List<ItemPropertyDto>();
                var ItemRelations = new List<ItemRelationDto>();
                string enterpriseName = string.Empty;
                bool isPropertyExist = false;

                ItemWord repoItemWord = repoItemWords.LastOrDefault(obj => obj.ItemId == item.Id);
                if (repoItemWord != null)
                {
                    string modifiedBy = string.Empty;
                    string modifiedOn = string.Empty;
                    StatusDto latestStatus = this.GetDtoListObject<StatusDto>(repoItemWord.Status).LastOrDefault();
                    if (latestStatus != null)
                    {
                        // ModifiedOn is filled only when the last status entry carries a user id;
                        // an entry without one leaves both ModifiedBy and ModifiedOn empty.
                        if (latestStatus.UserId.HasValue)
                        {
                            if (latestStatus.UserId.HasValue)
                            {
                                Item repoUserItem = repoItems.FirstOrDefault(obj => obj.Id == latestStatus.UserId.Value);
                                if (repoUserItem != null)
                                {
                                    modifiedBy = repoUserItem.Name;
                                }
                            }
                            modifiedOn = latestStatus.Date;
                        }
                    }

                    ValidateItemWordDto validateItemWord = new ValidateItemWordDto
                    {
                        ItemId = item.Id,
                        ItemName = item.Name,
                        MetaItemId = metaItemDto.Id,
                        MetaItemName = metaItemDto.Name,
                        UsedAs = Resources.Resources.Resource.Validation_UsedAsItem,
                        PerspectiveId = metaItemDto.PerspectiveId,
                        PerspectiveName = metaItemDto.PerspectiveName,
                        ItemProperties = ItemProperties,
                        EnterpriseName = enterpriseName,
                        ItemRelations = ItemRelations,
                        IsPropRel = isPropertyExist,
                        ModifiedBy = modifiedBy,
                        ModifiedOn = modifiedOn
                    };
                    if (!string.IsNullOrEmpty(item.ValidatedName))
                    {
                        validateItemWord.OldValidatedWord = item.ValidatedName;
                    }
                    resultList.Add(validateItemWord);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Loads item words for the ids in digit-bounded batches and joins the results in batch
        /// order. An empty id list returns an empty list without a query.
        /// </summary>
        private List<ItemWord> GetItemWordList(List<int> itemIds)
        {
            int recordTotalCount = 0;
            int startIndex = 0;
            List<int> lstids = new List<int>();
            List<ItemWord> itemWords = new List<ItemWord>();
            for (int i = 0; i < itemIds.Count; i++)
            {
                recordTotalCount += itemIds[i].ToString().Length;
                if (recordTotalCount > recordCount || i == itemIds.Count - 1)
                {
                    lstids = itemIds.Skip(startIndex).Take(i + 1 - startIndex).ToList();
                    startIndex = i + 1;
                    recordTotalCount = 0;
                    IEnumerable<ItemWord> repoItems = _itemWordRepository.GetItemWordsByItemIds(lstids);
                    itemWords.AddRange(repoItems);
                }
            }
            return itemWords;
        }

        /// <summary>
        /// Mind-map rows. The list is seeded with new, validated and modified items in that order
        /// and descendants are added. Properties and relations are then loaded per item, with the
        /// boolean argument true only for viewType 2, and enterprise names once per meta item.
        /// </summary>
        private List<ValidateItemWordDto> GetWordListForMindMap(List<Item> filteredRepoItems, int viewType)
        {
            List<Item> itemList = new List<Item>();
            List<ValidateItemWordDto> resultList = new List<ValidateItemWordDto>();

            itemList.AddRange(filteredRepoItems.Where(obj => string.IsNullOrEmpty(obj.ValidatedName)));
            itemList.AddRange(filteredRepoItems.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name == obj.ValidatedName));
            itemList.AddRange(filteredRepoItems.Where(obj => !string.IsNullOrEmpty(obj.ValidatedName) && !string.IsNullOrEmpty(obj.Name) && obj.Name != obj.ValidatedName));

            GetWordListByItems_Mindmap(filteredRepoItems, itemList);

            List<BaseMetaItemDto> metaItemDtos = metaItemAction.GetPerspectiveOfMetaItemByIds(itemList.Select(obj => obj.MetaItemId).Distinct().ToList());

            Dictionary<int, string> enterprisesByItems = new Dictionary<int, string>();

            // Enterprise names are cached per meta item, so items sharing a meta item reuse one
            // lookup instead of one call each.
            foreach (BaseMetaItemDto metaItemDTO in metaItemDtos)
            {
                enterprisesByItems.Add(metaItemDTO.Id, _enterpriseRepository.GetEnterpriseNameByMetaItemId(metaItemDTO.Id));
            }

            foreach (Item item in itemList)
            {
                BaseMetaItemDto metaItemDto = metaItemDtos.FirstOrDefault(obj => obj.Id == item.MetaItemId);
                var ItemProperties = itemPropertyAction.Get(new ItemPropertyListRequest() { Id = item.Id }, viewType == 2, false).ItemProperties.ToList();
                var ItemRelations = itemRelationAction.Get(new ItemRelationListByItemIdRequest { Id = item.Id }, viewType == 2).ItemRelations.ToList();

                string enterpriseName = enterprisesByItems[item.MetaItemId];
                bool isPropertyExist = false;
                if (ItemProperties.Any() || ItemRelations.Any())
                {
                    isPropertyExist = true;
                }

                ValidateItemWordDto validateItemWord = null;
                // Row choice: a validated item, whose Name equals its ValidatedName, needs
                // properties or relations, unless viewType is 3, which shows it anyway with
                // IsPropRel true. A new item is always shown with IsPropRel false, and a modified
                // item is shown under its ValidatedName.
                if ((!string.IsNullOrEmpty(item.ValidatedName) && !string.IsNullOrEmpty(item.Name) && item.Name == item.ValidatedName) && isPropertyExist)
                {
                    validateItemWord = new ValidateItemWordDto
                    {
                        ItemId = item.Id,
                        ParentId = item.ParentId,
                        ItemName = item.Name,
                        MetaItemId = metaItemDto.Id,
                        MetaItemName = metaItemDto.Name,
                        UsedAs = Resources.Resources.Resource.Validation_UsedAsItem,
                        PerspectiveId = metaItemDto.PerspectiveId,
                        PerspectiveName = metaItemDto.PerspectiveName,
                        ItemProperties = ItemProperties,
                        EnterpriseName = enterpriseName,
                        ItemRelations = ItemRelations,
                        IsPropRel = isPropertyExist
                    };
                }
                else if (string.IsNullOrEmpty(item.ValidatedName))
                {
                    validateItemWord = new ValidateItemWordDto
                    {
                        ItemId = item.Id,
                        ParentId = item.ParentId,
                        ItemName = item.Name,
                        MetaItemId = metaItemDto.Id,
                        MetaItemName = metaItemDto.Name,
                        UsedAs = Resources.Resources.Resource.Validation_UsedAsItem,
                        PerspectiveId = metaItemDto.PerspectiveId,
                        PerspectiveName = metaItemDto.PerspectiveName,
                        ItemProperties = ItemProperties,
                        EnterpriseName = enterpriseName,
                        ItemRelations = ItemRelations,
                        IsPropRel = false
                    };
                }
                else if (!string.IsNullOrEmpty(item.ValidatedName) && !string.IsNullOrEmpty(item.Name) && item.Name != item.ValidatedName)
                {
                    validateItemWord = new ValidateItemWordDto
                    {
                        ItemId = item.Id,
                        ParentId = item.ParentId,
                        ItemName = item.ValidatedName,
                        MetaItemId = metaItemDto.Id,
                        MetaItemName = metaItemDto.Name,
                        UsedAs = Resources.Resources.Resource.Validation_UsedAsItem,
                        PerspectiveId = metaItemDto.PerspectiveId,
                        PerspectiveName = metaItemDto.PerspectiveName,
                        ItemProperties = ItemProperties,
                        EnterpriseName = enterpriseName,
                        ItemRelations = ItemRelations,
                        IsPropRel = isPropertyExist
                    };
                }
                else if (viewType == 3)
                {
                    validateItemWord = new ValidateItemWordDto
                    {
                        ItemId = item.Id,
                        ParentId = item.ParentId,
                        ItemName = item.Name,
                        MetaItemId = metaItemDto.Id,
                        MetaItemName = metaItemDto.Name,
                        UsedAs = Resources.Resources.Resource.Validation_UsedAsItem,
                        PerspectiveId = metaItemDto.PerspectiveId,
                        PerspectiveName = metaItemDto.PerspectiveName,
                        ItemProperties = ItemProperties,
                        EnterpriseName = enterpriseName,
                        ItemRelations = ItemRelations,
                        IsPropRel = true
                    };
                }

                if (validateItemWord != null)
                {
                    // IsValidated is true for validated and modified rows and false for new ones,
                    // because modified items also hold a validated name.
                    validateItemWord.IsValidated = !string.IsNullOrEmpty(item.ValidatedName) && !string.IsNullOrEmpty(item.Name) && item.Name == item.ValidatedName ? true : false;
                    if (!string.IsNullOrEmpty(item.ValidatedName) && !string.IsNullOrEmpty(item.Name) && item.Name != item.ValidatedName)
                    {
                        validateItemWord.IsValidated = true;
                    }
                    resultList.Add(validateItemWord);
                }
            }
            return resultList;
        }


        #endregion

    }
}
