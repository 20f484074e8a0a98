using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.MetaItemActions
{
    /// <summary>
    /// Reads meta items, the types that items are made from: one meta item by id or by name, the
    /// children of a meta item, the meta items of a meta item type, and a meta item's words,
    /// parent, enterprise and perspective. A cloned meta item takes its words from its source.
    /// </summary>
    public class MetaItemAction : AbstractAction
    {
        #region DECLARATION

        private MetaItemRepository _metaItemRepository;
        private MetaItemWordRepository _metaItemWordRepository;
        private WordRepository _wordRepository;
        private ItemRepository _itemRepository;
        private EnterprisePerspectiveRepository _enterprisePerspectiveRepository;
        private ViewRepository _viewRepository;

        /// <summary>
        /// Word ids are passed to GetAllWords in batches of at most this many, as in the sibling
        /// actions.
        /// </summary>
        private const int wordBatchSize = 999;

        #endregion DECLARATION

        #region CONSTRUCTOR

        public MetaItemAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        #endregion CONSTRUCTOR

        #region PUBLIC METHODS

        /// <summary>
        /// GET one live meta item by Id, with its direct children when IncludeChildMetaItems is set.
        /// </summary>
        /// <returns>MetaItemResponse with the meta item and 200; 400 for an Id below 1 and 404 when
        /// no live meta item has the Id, both with MetaItem null</returns>
        public MetaItemResponse Get(MetaItemRequest request)
        {
            MetaItemResponse response = new MetaItemResponse();
            try
            {
                if (request.Id <= 0)
                {
                    response.StatusCode = "400";
                    response.StatusMessage = Resource.InvalidRequestMessage;
                    return response;
                }
                SetMetaItem(response, GetRepoMetaItem(request.Id), request.IncludeChildMetaItems);
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.MetaItem = null;
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// GET one live meta item by its name (any case). IsSytemMetaItem limits the search to
        /// system meta items; OrgId above 0 limits it to meta items of that host enterprise.
        /// </summary>
        public MetaItemResponse Get(MetaItemByNameRequest request)
        {
            MetaItemResponse response = new MetaItemResponse();
            try
            {
                if (string.IsNullOrWhiteSpace(request.Name))
                {
                    response.StatusCode = "400";
                    response.StatusMessage = string.Format(Resource.RequiredFieldMessage, "Name");
                    return response;
                }
                int metaItemId = FindMetaItemIdByName(request.Name, request.IsSytemMetaItem, request.OrgId);
                SetMetaItem(response, metaItemId > 0 ? GetRepoMetaItem(metaItemId) : null, request.IncludeChildMetaItems);
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.MetaItem = null;
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// GET the Id of a live meta item by name, found as in Get(MetaItemByNameRequest).
        /// </summary>
        /// <returns>MetaItemIdResponse with the Id and 200, or Id 0 and 400/404</returns>
        public MetaItemIdResponse Get(MetaItemIdByNameRequest request)
        {
            MetaItemIdResponse response = new MetaItemIdResponse();
            try
            {
                if (string.IsNullOrWhiteSpace(request.Name))
                {
                    response.StatusCode = "400";
                    response.StatusMessage = string.Format(Resource.RequiredFieldMessage, "Name");
                    return response;
                }
                response.MetaItemId = FindMetaItemIdByName(request.Name, request.IsSytemMetaItem, request.OrgId);
                if (response.MetaItemId > 0)
                {
                    response.StatusCode = "200";
                }
                else
                {
                    response.StatusCode = "404";
                    response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItem);
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.MetaItemId = 0;
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// GET the live direct children of the meta item MetaItemId. A MetaItemTypeId above 0 is
        /// the type that meta item must have (the callers pass its own type); otherwise 404.
        /// </summary>
        public MetaItemListResponse Get(MetaItemChildrenRequest request)
        {
            MetaItemListResponse response = new MetaItemListResponse();
            try
            {
                if (request.MetaItemId <= 0)
                {
                    response.StatusCode = "400";
                    response.StatusMessage = Resource.InvalidRequestMessage;
                    return response;
                }
                MetaItem repoParent = GetRepoMetaItem(request.MetaItemId);
                if (repoParent == null || (request.MetaItemTypeId > 0 && repoParent.Type != request.MetaItemTypeId))
                {
                    response.StatusCode = "404";
                    response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItem);
                    return response;
                }
                response.MetaItems = MapChildMetaItems(repoParent.Id);
                response.StatusCode = "200";
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.MetaItems = null;
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Live meta items whose meta item type has the given name (e.g. "Task", "Step"),
        /// limited to one host enterprise when enterpriseId is above 0. Errors are logged and give
        /// an empty list.
        /// </summary>
        public IList<MetaItemDto> GetMetaItemByType(string metaItemType, int enterpriseId)
        {
            try
            {
                IEnumerable<MetaItem> repoMetaItems = _metaItemRepository.GetMetaItemsByType(metaItemType, enterpriseId) ?? Enumerable.Empty<MetaItem>();
                return repoMetaItems.Select(obj => MapMetaItem(obj, false)).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new List<MetaItemDto>();
            }
        }

        /// <summary>
        /// Id of the live meta item with this name, found as in Get(MetaItemByNameRequest) in any
        /// enterprise; 0 when there is none or the lookup fails.
        /// </summary>
        public int GetMetaItemIdByName(string name, bool isSystemMetaItem)
        {
            try
            {
                return string.IsNullOrWhiteSpace(name) ? 0 : FindMetaItemIdByName(name, isSystemMetaItem, 0);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// Text of the meta item's word of the given purpose (the source's word for a clone);
        /// an empty string when there is none or the lookup fails.
        /// </summary>
        public string GetMetaItemWordValue(int metaItemId, WordPurpose wordPurpose)
        {
            try
            {
                return GetMetaItemWordValue(metaItemId, wordPurpose, _metaItemWordRepository, _wordRepository, _metaItemRepository) ?? string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Id of the meta item's parent; 0 for a root meta item, an unknown Id or a failed lookup.
        /// </summary>
        public int GetParentMetaItem(int metaItemId)
        {
            try
            {
                MetaItem repoMetaItem = metaItemId > 0 ? _metaItemRepository.GetById(metaItemId) : null;
                return repoMetaItem != null ? repoMetaItem.ParentId : 0;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return 0;
            }
        }

        /// <summary>
        /// True when a meta item row has this Id (the same test as the sibling actions make, so a
        /// soft-deleted meta item counts); false on a failed lookup.
        /// </summary>
        public bool IsMetaItemExists(int metaItemId)
        {
            try
            {
                var predicate = Predicates.Field<MetaItem>(p => p.Id, Operator.Eq, metaItemId);
                return _metaItemRepository.Exists(predicate);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// The meta item of the ITEM itemId (its only caller, ValidationAction, passes an item id),
        /// with the meta item's name and its enterprise and perspective. Null when the item or its
        /// meta item is not found, or the lookup fails.
        /// </summary>
        public BaseMetaItemDto GetPerspectiveOfMetaItem(int itemId)
        {
            try
            {
                Item repoItem = itemId > 0 ? _itemRepository.GetById(itemId) : null;
                return repoItem != null ? MapBaseMetaItems(new List<int> { repoItem.MetaItemId }).FirstOrDefault() : null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Name, enterprise and perspective of each live meta item in the list; unknown ids are left
        /// out. Errors are logged and give an empty list.
        /// </summary>
        public List<BaseMetaItemDto> GetPerspectiveOfMetaItemByIds(List<int> metaItemIds)
        {
            try
            {
                return MapBaseMetaItems(metaItemIds);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new List<BaseMetaItemDto>();
            }
        }

        /// <summary>
        /// Name, enterprise and perspective of one live meta item; null when it is not found or the
        /// lookup fails.
        /// </summary>
        public BaseMetaItemDto GetEnterpriseAndPerspectiveByMetaItemId(int metaItemId)
        {
            try
            {
                return MapBaseMetaItems(new List<int> { metaItemId }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        #endregion PUBLIC METHODS

        #region HELPER METHODS

        private bool InitializeRepositories()
        {
            if (TenantDbContext == null) return false;
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _metaItemWordRepository = new MetaItemWordRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _enterprisePerspectiveRepository = new EnterprisePerspectiveRepository(TenantDbContext);
            _viewRepository = new ViewRepository(TenantDbContext);
            return true;
        }

        /// <summary>
        /// The live meta item with this Id, with its host enterprise and perspective; null when
        /// there is none.
        /// </summary>
        private MetaItem GetRepoMetaItem(int metaItemId)
        {
            IEnumerable<MetaItem> repoMetaItems = _metaItemRepository.GetMetaItems(new List<int> { metaItemId }, true, false);
            return repoMetaItems != null ? repoMetaItems.FirstOrDefault() : null;
        }

        /// <summary>
        /// Puts the mapped meta item on the response with 200, or 404 when there is none.
        /// </summary>
        private void SetMetaItem(MetaItemResponse response, MetaItem repoMetaItem, bool includeChildMetaItems)
        {
            if (repoMetaItem == null)
            {
                response.StatusCode = "404";
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.MetaItem);
                return;
            }
            response.MetaItem = MapMetaItem(repoMetaItem, includeChildMetaItems);
            response.StatusCode = "200";
        }

        /// <summary>
        /// Id of the first live meta item whose name word matches (any case). A system meta item
        /// is one whose name word has the root semantic word "MetaItem", as UserAction looks them
        /// up. With enterpriseId above 0 only meta items linked to that host enterprise count.
        /// 0 when none matches.
        /// </summary>
        private int FindMetaItemIdByName(string name, bool isSystemMetaItem, int enterpriseId)
        {
            List<int> metaItemIds = new List<int>();
            if (isSystemMetaItem)
            {
                // ViewRepository's lookup skips deleted rows and gives 0 when nothing matches;
                // MetaItemRepository's twin throws then.
                int systemMetaItemId = _viewRepository.GetSystemMetaItem(name, SystemMetaItems.MetaItem);
                if (systemMetaItemId > 0)
                {
                    metaItemIds.Add(systemMetaItemId);
                }
            }
            else
            {
                IEnumerable<MetaItem> repoMetaItems = _metaItemRepository.GetMetaItemByName(name) ?? Enumerable.Empty<MetaItem>();
                metaItemIds.AddRange(repoMetaItems.Select(obj => obj.Id).Distinct());
            }

            if (enterpriseId > 0)
            {
                metaItemIds = metaItemIds.Where(id => _enterprisePerspectiveRepository.GetByMetaItem(id).Any(ep => ep.HostEnterpriseId == enterpriseId)).ToList();
            }
            return metaItemIds.FirstOrDefault();
        }

        /// <summary>
        /// Maps a meta item row to its DTO. Words come from the source meta item for a clone; a
        /// missing word gives an empty string. ParentId is null for a root meta item. Children are
        /// mapped one level deep, and only when asked for.
        /// </summary>
        private MetaItemDto MapMetaItem(MetaItem repoMetaItem, bool includeChildMetaItems)
        {
            int wordMetaItemId = repoMetaItem.ClonedMetaItemId != null && repoMetaItem.ClonedMetaItemId > 0 ? repoMetaItem.ClonedMetaItemId.Value : repoMetaItem.Id;
            List<MetaItemWord> metaItemWords = (_metaItemWordRepository.GetByMetaItemId_WithWord(wordMetaItemId) ?? Enumerable.Empty<MetaItemWord>()).ToList();

            return new MetaItemDto
            {
                Id = repoMetaItem.Id,
                Name = GetWordValue(metaItemWords, WordPurpose.Name),
                ShortName = GetWordValue(metaItemWords, WordPurpose.ShortName),
                Description = GetWordValue(metaItemWords, WordPurpose.Description),
                DisplayName = GetWordValue(metaItemWords, WordPurpose.DisplayName),
                Type = repoMetaItem.Type,
                ParentId = repoMetaItem.ParentId > 0 ? repoMetaItem.ParentId : null,
                ClonedMetaItemId = repoMetaItem.ClonedMetaItemId,
                EnterpriseId = repoMetaItem.HostEnterpriseId,
                PerspectiveId = repoMetaItem.PerspectiveId,
                SortType = repoMetaItem.SortType ?? 0,
                Style = repoMetaItem.Style ?? string.Empty,
                Status = GetDtoListObject<StatusDto>(repoMetaItem.Status),
                ChildMetaItems = includeChildMetaItems ? MapChildMetaItems(repoMetaItem.Id) : null
            };
        }

        private List<MetaItemDto> MapChildMetaItems(int parentMetaItemId)
        {
            IEnumerable<MetaItem> repoChildren = _metaItemRepository.GetChildMetaItems(parentMetaItemId) ?? Enumerable.Empty<MetaItem>();
            return repoChildren.Select(obj => MapMetaItem(obj, false)).ToList();
        }

        private static string GetWordValue(List<MetaItemWord> metaItemWords, WordPurpose wordPurpose)
        {
            MetaItemWord metaItemWord = metaItemWords.FirstOrDefault(obj => obj.WordPurpose == (int)wordPurpose && obj.Word != null);
            return metaItemWord != null && metaItemWord.Word.Value != null ? metaItemWord.Word.Value : string.Empty;
        }

        /// <summary>
        /// Name, enterprise and perspective of the live meta items among the ids, read in one query
        /// with their name words (the source's for a clone) and the names of the enterprise and
        /// perspective they are linked to. A meta item linked to several takes the first.
        /// </summary>
        private List<BaseMetaItemDto> MapBaseMetaItems(List<int> metaItemIds)
        {
            List<BaseMetaItemDto> result = new List<BaseMetaItemDto>();
            if (metaItemIds == null || !metaItemIds.Any(id => id > 0))
            {
                return result;
            }
            List<MetaItem> repoMetaItems = _metaItemRepository.GetMetaItemsByIds(metaItemIds.Where(id => id > 0).ToList()).ToList();

            List<int> wordIds = repoMetaItems.SelectMany(obj => obj.Words.Select(w => w.WordId)
                .Concat(obj.PerspectiveWords.Select(w => w.WordId))
                .Concat(obj.EnterpriseWords.Select(w => w.WordId)))
                .Distinct().ToList();
            Dictionary<int, string> wordValues = GetWordValues(wordIds);

            foreach (MetaItem repoMetaItem in repoMetaItems)
            {
                MetaItemWord nameWord = repoMetaItem.Words.FirstOrDefault();
                PerspectiveWord perspectiveWord = repoMetaItem.PerspectiveWords.FirstOrDefault();
                EnterpriseWord enterpriseWord = repoMetaItem.EnterpriseWords.FirstOrDefault();
                result.Add(new BaseMetaItemDto
                {
                    Id = repoMetaItem.Id,
                    Name = nameWord != null ? GetWordValue(wordValues, nameWord.WordId) : string.Empty,
                    EnterpriseId = repoMetaItem.HostEnterpriseId,
                    EnterpriseName = enterpriseWord != null ? GetWordValue(wordValues, enterpriseWord.WordId) : string.Empty,
                    PerspectiveId = perspectiveWord != null ? perspectiveWord.PerspectiveId : 0,
                    PerspectiveName = perspectiveWord != null ? GetWordValue(wordValues, perspectiveWord.WordId) : string.Empty
                });
            }
            return result;
        }

        /// <summary>
        /// Word texts by word Id, read in batches of at most wordBatchSize ids.
        /// </summary>
        private Dictionary<int, string> GetWordValues(List<int> wordIds)
        {
            Dictionary<int, string> wordValues = new Dictionary<int, string>();
            for (int i = 0; i < wordIds.Count; i += wordBatchSize)
            {
                IEnumerable<Word> repoWords = _wordRepository.GetAllWords(wordIds.Skip(i).Take(wordBatchSize).ToList()) ?? Enumerable.Empty<Word>();
                foreach (Word repoWord in repoWords)
                {
                    wordValues[repoWord.Id] = repoWord.Value;
                }
            }
            return wordValues;
        }

        private static string GetWordValue(Dictionary<int, string> wordValues, int wordId)
        {
            return wordValues.TryGetValue(wordId, out string value) && value != null ? value : string.Empty;
        }

        #endregion HELPER METHODS
    }
}
