/*
 * Serves view records: it reads, creates, renames, re-points and soft-deletes views, and builds
 * and stores their meta-item column definitions. The public Get, Post, Put and Delete overloads
 * each wrap their work in a try/catch that logs the exception and returns status "500". Most of
 * them first call a matching private ValidateRequest overload, and all writes go through
 * repositories inside TenantDbContext.RunInTransaction. A view's name, short name, description and
 * display name are separate ViewWord rows pointing at Word rows, so reads collect word ids first
 * and fetch the Word values in batches. Creating, renaming or deleting a view also creates,
 * updates or deletes a mirror Item whose meta item has the same name as the view's type item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Resources.Resources;
using System.Text.Json;
using ViewActions;
using System.Data.SqlTypes;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.DiagramActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Actions.CommonActions;


namespace TestSyncLibrary.Actions.ViewActions
{
    /// <summary>
    /// Holds one set of repositories and helper actions per instance, all built over the tenant
    /// database passed to the constructor, plus the maxSequence counter, which survives between
    /// calls on the same instance.
    /// </summary>
    public class ViewAction : AbstractAction
    {
        #region Variables
        /// <summary>
        /// Used for the mirror-item calls (Post, Put, Delete, GetItemIdByName) and for reading item
        /// word values; it is built over the same tenant database and MongoDatabase as this class.
        /// </summary>
        ItemAction itemAction;
        ItemRelationAction itemRelationAction;
        ViewRepository _viewRepository;
        ViewWordRepository _viewWordRepository;
        ItemRepository? _itemRepository;
        ItemWordRepository? _itemWordRepository;
        WordRepository? _wordRepository;
        MetaItemWordRepository? _metaItemWordRepository;
        MetaItemRepository? _metaItemRepository;
        MetaItemRelationRepository? _metaItemRelationRepository;
        ItemRelationRepository? _itemRelationRepository;
        ItemRelationPropertyRepository? _itemRelationPropertyRepository;
        MetaItemTypeRepository? _metaItemTypeRepository;
        MetaItemEnterprisePerspectiveRepository? _metaItemEnterprisePerspectiveRepository;
        MetaItemPropertyRepository? _metaItemPropertyRepository;
        DiagramTemplateRepository? _diagramTemplateRepository;
        DiagramRepository? _diagramRepository;
        CultureDataRepository? _cultureDataRepository;
        /// <summary>
        /// Resolves a meta item's Style value into a StyleDetailDto; only its Image is used, when
        /// nodes of the view-definition tree are mapped.
        /// </summary>
        private StyleAction? styleAction;
        /// <summary>
        /// Raised by GetMetaItemViewList to the largest saved property Sequence it meets and read
        /// back into ViewMetaItemResponse.MaxSequence; nothing in this class resets it, so it keeps
        /// the highest value seen across every call made on this instance.
        /// </summary>
        int maxSequence;
        #endregion
        #region Constructor
        public ViewAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase)
            : base(TenantDbContext, MongoDatabase)
        {
            // The boolean result is ignored; when TenantDbContext is null every repository and
            // action field stays null, and the first repository call in any method throws into
            // that method's catch block.
            InitializeRepositories();
        }
        #endregion
        #region GetMethods
        /// <summary>
        /// Builds the editable column tree for a meta item, optionally pre-filled with the
        /// selection saved in an existing view's ViewJSON, and returns it together with the highest
        /// saved sequence.
        /// </summary>
        public ViewMetaItemResponse Get(ViewMetaItemRequest request)
        {
            ViewMetaItemResponse response = new ViewMetaItemResponse();
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    MetaItemViewDto dtoMetaItemView = null;
                    // ValidateRequest has already confirmed ViewId is positive and exists when
                    // IsExisting is set, so GetById is expected to return a row here.
                    if (request.IsExisting)
                    {
                        ICView view = _viewRepository.GetById(request.ViewId);
                        dtoMetaItemView = this.GetDtoObject<MetaItemViewDto>(view.ViewJSON);
                    }

                    // With a saved definition, the tree is rooted at the meta item stored in that
                    // JSON, not at request.Id; the saved DTO is passed in so its selected
                    // properties and children are merged into the fresh tree.
                    MetaItemViewDto metaItemView = GetMetaItemViewList(dtoMetaItemView, dtoMetaItemView != null ? dtoMetaItemView.Id : request.Id);
                    if (dtoMetaItemView != null)
                    {
                        // The saved root's UniqueId is carried over because the rebuilt tree gets
                        // new DTO objects; nested nodes get theirs inside GetMetaItemViewList.
                        metaItemView.UniqueId = dtoMetaItemView.UniqueId;
                    }
                    response.ViewMetaItem = metaItemView;
                    // The value is the largest Sequence among the saved properties that still
                    // matched a current property, or whatever larger value an earlier call on this
                    // instance left behind.
                    response.MaxSequence = maxSequence;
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
        /// <summary>
        /// Returns a single view mapped through MapView; an unknown or non-positive Id stops at
        /// ValidateRequest with "400" and a RecordNotFound or InvalidRequest message.
        /// </summary>
        public ViewDetailResponse Get(ViewRequest request)
        {
            ViewDetailResponse response = new ViewDetailResponse();
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    ICView repoView = _viewRepository.GetView(request.Id);
                    response.View = MapView(repoView);
                    response.StatusCode = "200";
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Lists every view of the enterprise that was not auto-created, ordered by the name
        /// MapBaseView picked (display name first, else name); there is no request validation on
        /// this path.
        /// </summary>
        public ViewsBaseResponse Get(ViewListRequest request)
        {
            ViewsBaseResponse response = new ViewsBaseResponse();
            try
            {
                response.Views = GetViewsByType(request.OrgId, request.Culture).OrderBy(p => p.Name).ToList();
                response.StatusCode = "200";
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Groups the enterprise's views by view type for a toolbox: one ViewTypeAndViewsDto per
        /// distinct type id, each holding its views ordered by name.
        /// </summary>
        public ViewsForToolBoxResponse Get(ViewTypesWithViewsRequest request)
        {
            ViewsForToolBoxResponse response = new ViewsForToolBoxResponse(); List<ViewTypeAndViewsDto> listViewTypes = new List<ViewTypeAndViewsDto>();
            try
            {
                // Any OrgId of 1 or less is passed to the repository as 0.
                IList<ViewBasicDto> views = GetViewsWithDetails(request.OrgId > 1 ? request.OrgId : 0, request.Culture);
                var viewTypeIds = views.Select(s => s.ViewTypeId).Distinct().ToList();
                foreach (int viewTypeId in viewTypeIds)
                {
                    // ViewType and Label are both taken from the first view of that type, so all
                    // views of one type are expected to share them; MapBasicViews has already
                    // dropped views whose name is empty.
                    ViewTypeAndViewsDto dto = new ViewTypeAndViewsDto { ViewTypeId = viewTypeId, ViewType = views.Where(w => w.ViewTypeId.Equals(viewTypeId)).Select(s => s.ViewTypeName).FirstOrDefault(), Label = views.Where(w => w.ViewTypeId.Equals(viewTypeId)).Select(s => s.Label).FirstOrDefault(), Views = views.Where(w => w.ViewTypeId.Equals(viewTypeId)).OrderBy(i => i.Name).ToList() };
                    listViewTypes.Add(dto);
                }
                // Groups are ordered by the culture label, which falls back to the raw type name
                // when no culture data label exists.
                response.ViewTypes = listViewTypes.OrderBy(i => i.Label).ToList();
                response.StatusCode = "200";
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Returns the requested view type (or all view types when ViewType is empty), each with
        /// the enterprise's views of that type mapped to ViewDto and ordered by name.
        /// </summary>
        public ViewTypesResponse Get(ViewsBasedOnViewTypeRequest request)
        {
            ViewTypesResponse response = new ViewTypesResponse();
            try
            {
                IList<ViewTypeDto> viewTypes = GetViewTypes(request.ViewType);
                List<ViewTypeWithViewsDto> ViewTypesWithViews = new List<ViewTypeWithViewsDto>();
                List<int> viewTypeIds = viewTypes.Select(obj => obj.ViewTypeId).ToList();
                // When no view types were found, null is passed as the type filter instead of an
                // empty list.
                List<ICView> views = _viewRepository.GetViews(request.OrgId, viewTypeIds.Any() ? viewTypeIds : null).ToList();
                IList<ViewDto> mappedViews = new List<ViewDto>();
                foreach (var item in views)
                {
                    mappedViews.Add(MapView(item));
                }
                foreach (ViewTypeDto viewType in viewTypes)
                {
                    // Types with no id or no name word get no entry in the response, even if views
                    // of that type exist.
                    if (viewType.ViewTypeId > 0 && !string.IsNullOrEmpty(viewType.ViewType))
                    {
                        ViewTypeWithViewsDto dto = new ViewTypeWithViewsDto();
                        dto.ViewTypeId = viewType.ViewTypeId;
                        dto.ViewType = viewType.ViewType;
                        dto.Views.AddRange(mappedViews.Where(w => w.TypeId.Equals(viewType.ViewTypeId)).OrderBy(p => p.Name).ToList());
                        ViewTypesWithViews.Add(dto);
                    }
                }
                response.ViewTypes = ViewTypesWithViews;
                response.StatusCode = "200";
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Like the view-type listing, but limited to views whose start point is
        /// request.MetaItemId, and the response also carries the BPMN activity, gateway and
        /// document type lists.
        /// </summary>
        public ViewTypesResponse Get(ViewsBasedOnViewTypeAndMetaItemRequest request)
        {
            ViewTypesResponse response = new ViewTypesResponse();
            try
            {
                // The literal type name "DiagramView" switches to GetDiagramViews, which groups by
                // diagram template type ids instead of view type items.
                if (request.ViewType == "DiagramView")
                {
                    return GetDiagramViews(request);
                }
                IList<ViewTypeDto> viewTypes = GetViewTypes(request.ViewType);
                List<ViewTypeWithViewsDto> ViewTypesWithViews = new List<ViewTypeWithViewsDto>();
                // Views are already selected by start point here; the filter below checks the
                // start point again along with the type id.
                List<ICView> views = _viewRepository.GetViewsByStartPoint(request.MetaItemId, EnterpriseId: request.OrgId).ToList();
                IList<ViewDto> mappedViews = new List<ViewDto>();
                foreach (var item in views)
                {
                    mappedViews.Add(MapView(item));
                }
                foreach (ViewTypeDto viewType in viewTypes)
                {
                    if (viewType.ViewTypeId > 0 && !string.IsNullOrEmpty(viewType.ViewType))
                    {
                        ViewTypeWithViewsDto dto = new ViewTypeWithViewsDto();
                        dto.ViewTypeId = viewType.ViewTypeId;
                        dto.ViewType = viewType.ViewType;
                        // Example: for MetaItemId 12, a view with TypeId 4 and
                        // StartPointMetaItemId 12 goes into the type-4 group; a view of type 4
                        // with start point 13 is left out.
                        dto.Views.AddRange(mappedViews.Where(w => w.TypeId.Equals(viewType.ViewTypeId) && w.StartPointMetaItemId == request.MetaItemId).OrderBy(p => p.Name).ToList());
                        ViewTypesWithViews.Add(dto);
                    }
                }
                response.ViewTypes = ViewTypesWithViews;
                // The three BPMN lists are built independently and each returns an empty or
                // partial list on error instead of failing the whole response.
                response.BPMNActivityTypes = GetBPMNActivityTypes();
                response.BPMNGatewayTypes = GetBPMNGatewayTypes();
                response.BPMNDocumentTypes = GetBPMNDocumentTypes();
                response.StatusCode = "200";

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Returns, in a single group with no type id or type name, every view that starts at
        /// request.MetaItemId and whose TypeId matches the TypeId of any diagram template.
        /// </summary>
        private ViewTypesResponse GetDiagramViews(ViewsBasedOnViewTypeAndMetaItemRequest request)
        {
            ViewTypesResponse response = new ViewTypesResponse();
            try
            {
                // Every diagram template is read once, and only its TypeId is kept for the
                // membership test below.
                List<int> diagramTemplateTypeIds = _diagramTemplateRepository.GetAll().Select(x => x.TypeId).ToList();
                List<ICView> views = _viewRepository.GetViewsByStartPoint(request.MetaItemId, EnterpriseId: request.OrgId).ToList();
                List<ViewDto> mappedViews = new List<ViewDto>();
                foreach (var itemView in views)
                {
                    // Both conditions must hold; a view of a template type that starts elsewhere,
                    // or a view of any other type that starts here, is skipped.
                    if (itemView.StartPointMetaItemId == request.MetaItemId && diagramTemplateTypeIds.Any(x => x == itemView.TypeId))
                    {
                        mappedViews.Add(MapView(itemView));
                    }
                }
                // Unlike the non-diagram path, this response carries no BPMN document types; only
                // activity and gateway types are filled.
                response.ViewTypes = new List<ViewTypeWithViewsDto> { new ViewTypeWithViewsDto { Views = mappedViews } };
                response.BPMNActivityTypes = GetBPMNActivityTypes();
                response.BPMNGatewayTypes = GetBPMNGatewayTypes();
                response.StatusCode = "200";

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        #endregion
        #region PostMethods
        /// <summary>
        /// Creates a view, its four word rows and, when its type maps to a meta item, a mirror Item
        /// whose name word is then validated; it optionally returns the stored view.
        /// </summary>
        public ViewCRUDResponse Post(ViewPostRequest request)
        {
            ViewCRUDResponse response = new ViewCRUDResponse();
            try
            {
                // The new row starts with a Created status entry and whatever ViewJSON the caller
                // sent, which may be null.
                ICView repoView = new ICView
                {
                    CategoryId = request.CategoryId,
                    TypeId = request.TypeId,
                    StartPointMetaItemId = request.StartPointMetaItemId,
                    Status = GetEntityStatusJson(EntityStatus.Created),
                    ViewJSON = request.ViewJSON,
                    EnterpriseId = request.OrgId,
                    IsAutoCreated = request.IsAutoCreated,
                };

                // The "Views" meta item's name word becomes the semantic word attached to every
                // Word created for this view; both lookups run before ValidateRequest, so they run
                // even for a request that is then rejected.
                int viewMetaItemId = GetMetaItemIdByName("Views");
                int semanticWordId = GetMetaItemWord(viewMetaItemId, WordPurpose.Name, _metaItemWordRepository, _metaItemRepository).WordId;

                if (this.ValidateRequest(request, response))
                {
                    // The view row and its words are written in one transaction block, and each
                    // AddViewWord takes repoView.Id as read after Add, so the word inserts must
                    // follow the view insert.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _viewRepository.Add(repoView);
                        // AddViewWord skips empty values, so only Name is guaranteed a word row;
                        // ShortName, Description and DisplayName get rows only when supplied.
                        AddViewWord(request.Name, repoView.Id, WordPurpose.Name, semanticWordId);
                        AddViewWord(request.ShortName, repoView.Id, WordPurpose.ShortName, semanticWordId);
                        AddViewWord(request.Description, repoView.Id, WordPurpose.Description, semanticWordId);
                        AddViewWord(request.DisplayName, repoView.Id, WordPurpose.DisplayName, semanticWordId);
                    });

                    // The mirror item is created outside the view transaction, under the meta item
                    // named like the item that request.TypeId points to; when no such meta item
                    // exists, no item is created.
                    MetaItem viewMetaItemType = GetViewMetaItemType(request.TypeId);
                    if (viewMetaItemType != null)
                    {
                        ItemCRUDResponse itemResponse = itemAction.Post(new ItemPostRequest()
                        {
                            Name = request.Name,
                            DisplayName = request.DisplayName,
                            Description = request.Description,
                            ShortName = request.ShortName,
                            Culture = request.Culture,
                            MetaItemId = viewMetaItemType.Id,
                            ParentId = 0
                        });
                        if (itemResponse != null)
                        {
                            // Marks the new item's name word as Validated and copies the item's
                            // Name into ValidatedName.
                            ValidateWord(itemResponse.Id);
                        }
                    }
                    // Id is set only when the insert produced a positive id; the response is still
                    // "200" either way.
                    if (repoView.Id > 0)
                    {
                        response.Id = repoView.Id;
                        if (request.ReturnDataInResponse)
                        {
                            ViewRequest viewRequest = new ViewRequest() { Id = response.Id };
                            // The created view is re-read through the public Get overload, so its
                            // words and joined names are loaded from storage exactly as a later
                            // read would see them.
                            response.View = Get(viewRequest).View;
                        }
                    }
                    response.StatusCode = "200";
                    response.StatusMessage = "View Created Successfully";
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Returns false when the name is already used by another view. For a new view (viewID 0),
        /// any existing view with that name conflicts; for an update, only views with a different
        /// Id do.
        /// </summary>
        private bool ValidViewName(string viewName, int viewID)
        {
            var viewsByName = _viewRepository.GetViewsByName(viewName).ToList();
            // Example: renaming view 7 to "Sales" passes when the only view named "Sales" is view
            // 7 itself, and fails when view 9 is also named "Sales".
            if (viewID > 0 && viewsByName.FirstOrDefault(obj => obj.Id != viewID) != null)
            {
                return false;
            }
            else if (viewID == 0 && viewsByName.Count > 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Validates the first name word of an item that is neither Validated nor Active, and
        /// copies the item's Name into ValidatedName; when every name word already has one of those
        /// statuses, nothing changes.
        /// </summary>
        public void ValidateWord(int itemId)
        {
            IList<ItemWord> ItemWords = new List<ItemWord>();
            // The out list receives every name ItemWord of the item; ValidateItemWord uses it to
            // find the previously validated word whose ExportId is carried over.
            ItemWord itemWordToValidate = GetActiveItemWordToValidate(itemId, WordPurpose.Name, out ItemWords);
            if (itemWordToValidate != null)
            {
                ValidateItemWord(itemWordToValidate, true, ItemWords);
                Item repoItem = _itemRepository.GetById(itemId);
                if (repoItem != null)
                {
                    // ValidatedName is updated only after the word's status has been written.
                    repoItem.ValidatedName = repoItem.Name;
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _itemRepository.Update(repoItem);
                    });
                }
            }
        }
        /// <summary>
        /// Soft-deletes every name ItemWord of the item by appending a Deleted status, and blanks
        /// the item's Name, all in one transaction; it does nothing for a non-positive id, a
        /// missing item or an item with no name words.
        /// </summary>
        private void DeleteValidatedViewItem(int itemId)
        {
            if (itemId > 0)
            {
                List<ItemWord>? itemWordsToValidate = itemAction.GetItemWords(itemId, WordPurpose.Name);
                Item repoItem = _itemRepository.GetById(itemId);
                if (itemWordsToValidate != null && itemWordsToValidate.Any() && repoItem != null)
                {
                    TenantDbContext.RunInTransaction(() =>
                    {
                        for (int i = 0; i < itemWordsToValidate.Count; i++)
                        {
                            itemWordsToValidate[i].Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, itemWordsToValidate[i].Status);
                            _itemWordRepository.Update(itemWordsToValidate[i]);
                            // The Name is cleared and the item updated on the first pass only, so
                            // the item row is written once however many name words exist.
                            if (i == 0)
                            {
                                repoItem.Name = string.Empty;
                                _itemRepository.Update(repoItem);
                            }
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Maps a view type item id to the meta item that has the same name: the type item's Name
        /// is read through itemAction, then the first meta item with that name is returned, or null
        /// when none matches.
        /// </summary>
        private MetaItem GetViewMetaItemType(int metaItemTypeId)
        {
            MetaItem metaItem = null;
            // Child items are not requested; only the item's Name is used.
            string metaitem_Name = itemAction.Get(new ItemRequest { Id = metaItemTypeId, IncludeChildItems = false }, false, false).Item.Name;
            var metaItemsByName = _metaItemRepository.GetMetaItemByName(metaitem_Name, 0);
            if (metaItemsByName != null && metaItemsByName.Count() > 0)
            {
                // When several meta items share the name, the first one the repository returns
                // wins.
                metaItem = metaItemsByName.ToList()[0];
            }
            return metaItem;
        }

        /// <summary>
        /// Creates a view from an exported ViewDto by resolving its meta item, type and category by
        /// name; an existing view with the same name, start point and type is returned as a success
        /// instead of being created again.
        /// </summary>
        public ViewCRUDResponse Import(ViewDto view, int enterpriseId)
        {
            try
            {
                var metaitemId = GetMetaItemIdByName(view.MetaItemName);
                // GetMetaItemIdByName returns 0 when no meta item has that name.
                if (metaitemId == 0)
                {
                    return new ViewCRUDResponse() { View = null, StatusCode = "500", StatusMessage = "MetaItem Not Found" };
                }
                var viewType = GetTypeId(view.ViewType);

                var ExistingView = _viewRepository.GetViewsByName(view.Name);
                // Any existing view with the same name blocks creation: a matching start point and
                // type returns that view with "200", anything else returns "500" with "View
                // Exists".
                if (ExistingView.Count() > 0)
                {
                    // Example: importing "Org Chart" for meta item 5 and type 3 when a view "Org
                    // Chart" with start point 5 and type 3 exists returns that view unchanged.
                    var result = ExistingView.FirstOrDefault(x => x.StartPointMetaItemId == metaitemId && x.TypeId == viewType);
                    if (result != null)
                    {
                        return new ViewCRUDResponse() { View = MapView(result), StatusCode = "200", StatusMessage = "View Created Successfully" };
                    }
                    return new ViewCRUDResponse() { View = null, StatusCode = "500", StatusMessage = "View Exists" };
                }
                view.TypeId = viewType;
                view.CategoryId = GetCategoryId(view.CategoryName);
                view.StartPointMetaItemId = metaitemId;
                // The incoming ViewJSON, Culture and ReturnDataInResponse are not passed on, so
                // the new view is created without a definition, and Post's own name check runs
                // again.
                return this.Post(new ViewPostRequest() { Name = view.Name, ShortName = view.ShortName, Description = view.Description, DisplayName = view.DisplayName, TypeId = view.TypeId, CategoryId = view.CategoryId, StartPointMetaItemId = view.StartPointMetaItemId, IsAutoCreated = false, OrgId = enterpriseId });
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new ViewCRUDResponse() { View = null, StatusCode = "500", StatusMessage = Resource.ResponseWithErrorMessage + ex.Message };
            }
        }

        /// <summary>
        /// View type ids are the ids of items under the meta item named "View Type", matched by the
        /// item's name.
        /// </summary>
        private int GetTypeId(string type)
        {
            var viewTypeMetaItemId = GetMetaItemIdByName("View Type");
            return GetItemIdByName(viewTypeMetaItemId, type);
        }

        /// <summary>
        /// Category ids are resolved the same way, under the meta item named "View Category".
        /// </summary>
        private int GetCategoryId(string category)
        {
            var viewCategoryMetaItemId = GetMetaItemIdByName("View Category");
            return GetItemIdByName(viewCategoryMetaItemId, category);
        }

        private int GetItemIdByName(int metaItemId, string itemName)
        {
            return itemAction.GetItemIdByName(itemName, metaItemId);
        }
        #endregion
        #region PutMethods
        /// <summary>
        /// Updates a view's four word values and then renames the mirror item; word changes run in
        /// one transaction, and the item update runs afterwards.
        /// </summary>
        public ViewCRUDResponse Put(ViewPutRequest request)
        {
            ViewCRUDResponse response = new ViewCRUDResponse();
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    int viewMetaItemId = GetMetaItemIdByName("Views");
                    ICView repoView = _viewRepository.GetView(request.Id);

                    // All Word values for the view's own words, type, category, perspective,
                    // enterprise and start meta item are fetched together, so each lookup below is
                    // an in-memory search.
                    List<Word> words = GetWordList(new List<ICView> { repoView });

                    ViewWord? viewNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                    // These current values are captured before any update; the mirror item is
                    // later found by this old name.
                    string viewName = viewNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewNameWord.WordId).Value : string.Empty;

                    ViewWord? viewShortNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.ShortName);
                    string viewShortName = viewShortNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewShortNameWord.WordId).Value : string.Empty;

                    ViewWord? viewDescriptionWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Description);
                    string viewDescription = viewDescriptionWord != null ? words.FirstOrDefault(obj => obj.Id == viewDescriptionWord.WordId).Value : string.Empty;

                    ViewWord? viewDisplayNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.DisplayName);
                    string viewDisplayName = viewDisplayNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewDisplayNameWord.WordId).Value : string.Empty;

                    // The same semantic word used at creation time is attached to any replacement
                    // words.
                    int semanticWordId = GetMetaItemWord(viewMetaItemId, WordPurpose.Name, _metaItemWordRepository, _metaItemRepository).WordId;

                    TenantDbContext.RunInTransaction(() =>
                    {
                        #region ViewWords CRUD
                        // An empty request Name never replaces the stored name, although
                        // ValidateRequest already rejects an empty Name.
                        if (!string.IsNullOrEmpty(request.Name) && !viewName.Equals(request.Name))
                        {
                            DeleteAndAddViewWord(request.Name, request.Id, WordPurpose.Name, viewMetaItemId, viewNameWord, semanticWordId);
                        }
                        // A null request value counts as a change because string.Equals(null) is
                        // false; it is turned into an empty string, and AddViewWord then skips the
                        // insert. Example: stored ShortName "" with no word row and a null
                        // request: the condition is true, ShortName becomes "", the null viewWord
                        // deletes nothing and nothing is added.
                        if (!viewShortName.Equals(request.ShortName))
                        {
                            if (request.ShortName == null)
                            {
                                request.ShortName = string.Empty;
                            }
                            DeleteAndAddViewWord(request.ShortName, request.Id, WordPurpose.ShortName, viewMetaItemId, viewShortNameWord, semanticWordId);
                        }
                        if (!viewDescription.Equals(request.Description))
                        {
                            if (request.Description == null)
                            {
                                request.Description = string.Empty;
                            }
                            DeleteAndAddViewWord(request.Description, request.Id, WordPurpose.Description, viewMetaItemId, viewDescriptionWord, semanticWordId);
                        }
                        if (!viewDisplayName.Equals(request.DisplayName))
                        {
                            if (request.DisplayName == null)
                            {
                                request.DisplayName = string.Empty;
                            }
                            DeleteAndAddViewWord(request.DisplayName, request.Id, WordPurpose.DisplayName, viewMetaItemId, viewDisplayNameWord, semanticWordId);
                        }
                        #endregion
                    });

                    // The response id is set whatever the word comparisons decided, including when
                    // nothing changed.
                    response.Id = request.Id;

                    if (request.ReturnDataInResponse)
                    {
                        ViewRequest viewRequest = new ViewRequest() { Id = response.Id };
                        // The returned view is read before the mirror item is updated, so it
                        // reflects the new words but not the item changes.
                        response.View = Get(viewRequest).View;
                    }

                    MetaItem viewMetaItemType = GetViewMetaItemType(repoView.TypeId);
                    if (viewMetaItemType != null)
                    {
                        Item item = null;
                        // The lookup uses the view's old name, because the mirror item still
                        // carries it; the first match under the type's meta item is the one
                        // updated.
                        var itemByNameAndMetaItemId = _itemRepository.GetItemByNameAndMetaItemId(viewName, viewMetaItemType.Id);
                        if (itemByNameAndMetaItemId != null && itemByNameAndMetaItemId.Count() > 0)
                        {
                            item = itemByNameAndMetaItemId.ToList()[0];
                        }
                        if (item != null)
                        {
                            ItemCRUDResponse itemResponse = itemAction.Put(new ItemPutRequest()
                            {
                                Id = item.Id,
                                Name = request.Name,
                                DisplayName = request.DisplayName,
                                Description = request.Description,
                                ShortName = request.ShortName
                            });
                            // The item's new name word is validated after the item update, the
                            // same way Post does after creation.
                            ValidateWord(itemResponse.Id);
                        }
                    }
                    response.StatusCode = "200";
                    response.StatusMessage = "View Updated Successfully";
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Points a view at a new start meta item; when the start point actually changes, the
        /// stored ViewJSON is cleared in the same update.
        /// </summary>
        public ViewCRUDResponse Put(SetStartPointForViewPutRequest request)
        {
            ViewCRUDResponse response = new ViewCRUDResponse();
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    int viewMetaItemId = GetMetaItemIdByName("Views");

                    TenantDbContext.RunInTransaction(() =>
                    {
                        ICView repoView = _viewRepository.GetById(request.Id);
                        // A view with no start point, or a different one, is updated; setting the
                        // same start point again leaves the row and its ViewJSON untouched.
                        if (!repoView.StartPointMetaItemId.HasValue || repoView.StartPointMetaItemId.Value != request.StartPointId)
                        {
                            repoView.StartPointMetaItemId = request.StartPointId;
                            // Clearing ViewJSON means the next Get for this view's meta-item tree
                            // has no saved selection to merge.
                            repoView.ViewJSON = null;

                            _viewRepository.Update(repoView);
                        }
                    });

                    response.Id = request.Id;

                    response.StatusCode = "200";
                    response.StatusMessage = "Start point successfully set to view.";
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        #endregion
        #region DeleteMethods
        /// <summary>
        /// Reports whether a view may be deleted without deleting anything: the mirror item's usage
        /// is read as a string list of sites, and deletion is allowed only when that list is empty
        /// or there is no mirror item.
        /// </summary>
        public ConfirmViewDeleteResponse Delete(ConfirmViewDeleteRequest request)
        {
            ConfirmViewDeleteResponse response = new ConfirmViewDeleteResponse();
            try
            {
                // This overload does its own checks instead of calling ValidateRequest, so every
                // rejection here uses "500" rather than "400".
                if (request.Id > 0)
                {
                    ICView? repoView = _viewRepository.GetView(request.Id);
                    if (repoView != null && repoView.Id > 0)
                    {
                        MetaItem viewMetaItemType = GetViewMetaItemType(repoView.TypeId);
                        if (viewMetaItemType != null)
                        {
                            List<Word> words = GetWordList(new List<ICView> { repoView });
                            ViewWord? viewNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                            string viewName = viewNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewNameWord.WordId).Value : string.Empty;
                            // The mirror item is found by the view's current name under the meta
                            // item named like its type item; 0 means no such item.
                            int itemIdByName = itemAction.GetItemIdByName(viewName, viewMetaItemType.Id);

                            if (itemIdByName > 0)
                            {
                                response.ViewUsedBySitesList = _itemRelationPropertyRepository.GetViewRelationWithItemRelationProperty(itemIdByName);
                                // Any non-empty usage string blocks deletion, and that string is
                                // returned unchanged in ViewUsedBySitesList.
                                response.IsViewDeleteAllowed = string.IsNullOrEmpty(response.ViewUsedBySitesList) ? true : false;
                                response.StatusCode = "200";
                            }
                            else
                            {
                                response.IsViewDeleteAllowed = true;
                                response.StatusCode = "200";
                            }
                        }
                        else
                        {
                            // A view whose type maps to no meta item is reported as not found,
                            // although the view row itself exists.
                            response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                            response.StatusCode = "500";
                        }
                    }
                    else
                    {
                        response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                        response.StatusCode = "500";
                    }
                }
                else
                {
                    response.StatusMessage = Resource.InvalidRequestMessage;
                    response.StatusCode = "500";
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Soft-deletes a view by appending a Deleted status; when a mirror item exists, it must
        /// first be deleted successfully through itemAction, and its name words are then marked
        /// deleted too.
        /// </summary>
        public ViewDeleteResponse Delete(ViewDeleteRequest request)
        {
            ViewDeleteResponse response = new ViewDeleteResponse();
            // Starts true so that views with no mirror item, or a type with no matching meta item,
            // are deleted without further checks.
            bool canDelete = true;
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    ICView repoView = _viewRepository.GetView(request.Id);
                    MetaItem viewMetaItemType = GetViewMetaItemType(repoView.TypeId);
                    if (viewMetaItemType != null)
                    {
                        List<Word> words = GetWordList(new List<ICView> { repoView });
                        ViewWord? viewNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                        string viewName = viewNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewNameWord.WordId).Value : string.Empty;
                        // The mirror item is found by the view's current name, as in the confirm
                        // overload.
                        int itemIdByName = itemAction.GetItemIdByName(viewName, viewMetaItemType.Id);
                        if (itemIdByName > 0)
                        {
                            canDelete = false;
                            // Only a "200" from the item deletion lets the view be deleted; any
                            // other status leaves the view untouched and returns "View in use.
                            // Cannot be deleted".
                            if (itemAction.Delete(new ItemDeleteRequest() { Id = itemIdByName }).StatusCode == "200")
                            {
                                canDelete = true;
                                DeleteValidatedViewItem(itemIdByName);
                            }
                        }
                    }

                    // The item deletion and the view status update run in separate steps, so the
                    // item can end up deleted while the view update fails.
                    if (canDelete)
                    {
                        _diagramRepository.GetDiagramsForView(request.Id);
                        // The row is kept and only its status history grows; the status JSON keeps
                        // earlier entries such as Created.
                        repoView.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, repoView.Status);
                        TenantDbContext.RunInTransaction(() =>
                        {
                            _viewRepository.Update(repoView);
                        });

                        response.Id = request.Id;
                        response.StatusCode = "200";
                        response.StatusMessage = Resource.ViewDeletedSuccessfully;
                    }
                    else
                    {
                        response.StatusCode = "500";
                        response.StatusMessage = "View in use. Cannot be deleted";
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        #endregion
        /// <summary>
        /// Lists the view templates linked to a view type item: the response takes the item's id
        /// and name, then one item for each relation to a meta item named "View Templates".
        /// </summary>
        public ViewTemplatesResponse Get(ViewTemplatesByViewTypeRequest request)
        {
            ViewTemplatesResponse response = new ViewTemplatesResponse();
            try
            {
                response.ViewTemplates.Id = request.Id;
                response.ViewTemplates.Name = itemAction.GetItemWordValue(request.Id, WordPurpose.Name);
                var viewTemplateTypeMetaItemId = GetMetaItemIdByName("View Templates");
                // Relations are requested from request.Id toward the "View Templates" meta item,
                // but each one is checked below for which end holds that meta item.
                ItemRelationListRequest itemRelationListRequest = new ItemRelationListRequest() { ItemId = request.Id, ToMetaItemId = viewTemplateTypeMetaItemId };
                var result = itemRelationAction.Get(itemRelationListRequest);
                foreach (ItemRelationDto itemRelationDto in result.ItemRelations)
                {
                    var viewMetaItemId = 0;
                    // The template is whichever end of the relation belongs to the "View
                    // Templates" meta item; a relation where neither end does leaves the id at 0
                    // and is skipped.
                    if (itemRelationDto.FromMetaItemId.Equals(viewTemplateTypeMetaItemId))
                    {
                        viewMetaItemId = itemRelationDto.FromItemId;
                    }
                    else if (itemRelationDto.ToMetaItemId.Equals(viewTemplateTypeMetaItemId))
                    {
                        viewMetaItemId = itemRelationDto.ToItemId;
                    }
                    if (viewMetaItemId > 0)
                    {
                        ItemRequest itemRequest = new ItemRequest()
                        {
                            Id = viewMetaItemId,
                        };
                        // Each template is loaded as a full item with the two boolean flags passed
                        // as false; the response keeps relation order.
                        response.ViewTemplates.Templates.Add(itemAction.Get(itemRequest, false, false).Item);
                    }
                }
                response.StatusCode = "200";

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Builds three toolbox groups for a meta item's views: Tree View, Table View, and a
        /// "Specific View" group with ViewTypeId 0 holding every other type except CustomGridView.
        /// </summary>
        public ViewsForToolBoxResponse Get(ViewsBasedonMetaitemRequest request)
        {
            ViewsForToolBoxResponse response = new ViewsForToolBoxResponse();
            try
            {
                List<ViewTypeAndViewsDto> listViewTypes = new List<ViewTypeAndViewsDto>();
                ViewTypeAndViewsDto treeViews = new ViewTypeAndViewsDto();
                // Each GetViewTypes call by name returns at most one type, and FirstOrDefault
                // takes it.
                var viewtypeTree = GetViewTypes("Tree View").FirstOrDefault();
                treeViews.ViewTypeId = viewtypeTree.ViewTypeId;
                treeViews.ViewType = viewtypeTree.ViewType;
                ViewTypeAndViewsDto tableViews = new ViewTypeAndViewsDto();
                var viewtypeTable = GetViewTypes("Table View").FirstOrDefault();
                tableViews.ViewTypeId = viewtypeTable.ViewTypeId;
                tableViews.ViewType = viewtypeTable.ViewType;
                var customGridViewType = GetViewTypes("CustomGridView").FirstOrDefault();
                ViewTypeAndViewsDto genericViews = new ViewTypeAndViewsDto();
                // Id 0 marks the catch-all group; it matches no real view type id.
                genericViews.ViewTypeId = 0;
                genericViews.ViewType = "Specific View";
                IList<int> viewIds = new List<int>();
                // The task filter applies only when TaskId, StepId and ZoneId are all positive;
                // otherwise every view starting at the meta item is listed.
                if (request.TaskId > 0 && request.StepId > 0 && request.ZoneId > 0)
                {
                    viewIds = GetViewsUsedForTask(request.TaskId, request.StepId, request.ZoneId);
                }
                // GetViewsUsedForTask may return null; GetViewsAssociatedWithMetaItem then treats
                // it like an empty list and lists every view starting at the meta item.
                IList<ViewBasicDto> Views = GetViewsAssociatedWithMetaItem(request.Id, viewIds);
                if (Views != null && Views.Count > 0)
                {
                    treeViews.Views.AddRange(Views.Where(w => w.ViewTypeId.Equals(treeViews.ViewTypeId)).ToList().OrderBy(v => v.Name));
                    tableViews.Views.AddRange(Views.Where(w => w.ViewTypeId.Equals(tableViews.ViewTypeId)).ToList().OrderBy(v => v.Name));
                    // Example: with tree type 10, table type 11 and custom grid type 12, views of
                    // type 13 go to "Specific View" while type-12 views appear in no group.
                    genericViews.Views.AddRange(Views.Where(w => !w.ViewTypeId.Equals(treeViews.ViewTypeId) && !w.ViewTypeId.Equals(tableViews.ViewTypeId) && !w.ViewTypeId.Equals(customGridViewType.ViewTypeId)).ToList().OrderBy(v => v.Name));
                }
                // All three groups are always returned in this order, even when empty.
                listViewTypes.Add(treeViews);
                listViewTypes.Add(tableViews);
                listViewTypes.Add(genericViews);
                response.ViewTypes = listViewTypes;
                response.StatusCode = "200";
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Stores a new ViewJSON for a view as sent, then validates it as a diagram definition and
        /// attaches any mapping problem as response.Error while still reporting "200".
        /// </summary>
        public ViewCRUDResponse Put(ViewJSONRequest request)
        {
            ViewCRUDResponse response = new ViewCRUDResponse();
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    int viewMetaItemId = GetMetaItemIdByName("Views");

                    TenantDbContext.RunInTransaction(() =>
                    {
                        // The view is re-read inside the transaction, and only its ViewJSON
                        // changes.
                        ICView repoView = _viewRepository.GetById(request.Id);
                        repoView.ViewJSON = request.ViewJSON;

                        _viewRepository.Update(repoView);
                    });

                    response.Id = request.Id;

                    // Validation runs after the transaction block, so the JSON is stored whatever
                    // the result; if deserialization throws here, the catch returns "500" although
                    // the new JSON was already written.
                    var diagramValidation = validateDiagramView(request.ViewJSON);
                    response.StatusCode = "200";
                    response.StatusMessage = "View Defination Updated Successfully";
                    if (diagramValidation != null)
                    {
                        response.Error = diagramValidation;
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Checks a diagram definition's mappings and returns an Error with Code 100 and a message,
        /// or null when there is nothing to report. Definitions with no mappings list, and the
        /// HierarchicalDiagram and ArchitectDiagram types, are not checked.
        /// </summary>
        public Error validateDiagramView(string viewJson)
        {
            Error error = null;
            var validationCode = 0;
            var message = "";
            diagramTemplate t = JsonSerializer.Deserialize<diagramTemplate>(viewJson);
            // The null-mappings check comes before the type check, so any definition without a
            // mappings array returns null.
            if (t.mappings == null)
            {
                return null;
            }
            if (t.type == "HierarchicalDiagram" || t.type == "ArchitectDiagram")
            {
                return null;
            }
            // A mapping counts as filled when its value is non-zero.
            int filled = t.mappings.Where(obj => obj.value != 0).Count();
            int total = t.mappings.Count();
            // total - filled == total means nothing is filled (code 1), including an empty
            // mappings list where 0 - 0 == 0; any other unfilled count gives code 2. Example: 4
            // mappings with 2 filled gives 4 - 2 = 2, which is neither 4 nor 0, so code 2.
            if (total - filled == total)
            {
                validationCode = 1;
            }
            else if (total - filled != 0)
            {
                validationCode = 2;
            }

            // The structural checks run only when every mapping is filled.
            if (validationCode == 0)
            {
                List<int> mapsIds = new List<int>();
                // The values of the startPoint, pool, lane and activity mappings are meta item
                // ids; a property missing from the list gives 0 and is left out of mapsIds.
                var spMapping = t.mappings.FirstOrDefault(x => x.property == "startPoint");
                var spValue = spMapping != null ? spMapping.value : 0;
                if (spValue != 0)
                {
                    mapsIds.Add(spValue);
                }
                spMapping = t.mappings.FirstOrDefault(x => x.property == "pool");
                var pool = spMapping != null ? spMapping.value : 0;
                if (pool != 0)
                {
                    mapsIds.Add(pool);
                }
                spMapping = t.mappings.FirstOrDefault(x => x.property == "lane");
                var lane = spMapping != null ? spMapping.value : 0;
                if (lane != 0)
                {
                    mapsIds.Add(lane);
                }
                spMapping = t.mappings.FirstOrDefault(x => x.property == "activity");
                var activity = spMapping != null ? spMapping.value : 0;
                if (activity != 0)
                {
                    mapsIds.Add(activity);
                }
                // Meta items and their relations are loaded only for the mapped ids; relations are
                // collected per id, so one relation can appear twice.
                var mappingMetaItems = _metaItemRepository.GetMetaItemsByIds(mapsIds);
                List<MetaItemRelation> allMetaItemRelation = new List<MetaItemRelation>();
                foreach (int item in mapsIds)
                {
                    allMetaItemRelation.AddRange(_metaItemRelationRepository.GetMetaItemRelationsByMetaItemId(item));
                }
                var activityMetaItem = mappingMetaItems.Where(obj => obj.Id == activity).FirstOrDefault();
                // The activity meta item's ParentId must equal the start point value; when the
                // activity meta item is not found, this check is skipped.
                if (activityMetaItem != null && activityMetaItem.ParentId != spValue)
                {
                    message = "<li>Activity meta-item should be child meta-item of Start Point meta-item</li>";
                }
                // The relation may run in either direction; with activity or lane missing (0),
                // this check looks for a relation involving id 0.
                if (allMetaItemRelation.Where(obj => (obj.FromMetaItemId == activity && obj.ToMetaItemId == lane) || (obj.FromMetaItemId == lane && obj.ToMetaItemId == activity)).FirstOrDefault() == null)
                {
                    message += "<li>Activity meta-item should be linked with Lane meta-item</li>";
                }
                if (allMetaItemRelation.Where(obj => (obj.FromMetaItemId == pool && obj.ToMetaItemId == lane) || (obj.FromMetaItemId == lane && obj.ToMetaItemId == pool)).FirstOrDefault() == null)
                {
                    message += "<li>Pool meta-item should be linked with Lane meta-item</li>";
                }
                // Each failed rule appends an HTML list item, and any message at all turns the
                // result into code 3.
                if (!string.IsNullOrEmpty(message))
                {
                    validationCode = 3;
                }
            }
            switch (validationCode)
            {
                case 1:
                    message = Resource.no_mappings;
                    break;
                case 2:
                    message = Resource.Insufficient_mapping;
                    break;
                case 3:
                    // The accumulated list items replace the "#message" placeholder in the
                    // localized template.
                    message = Resource.incorrect_mapping.Replace("#message", message);
                    break;
            }

            if (!string.IsNullOrEmpty(message))
            {
                // Code 100 is the only error code produced here; the message decides which case
                // was hit.
                error = new Error
                {
                    Code = 100,
                    Message = message,
                };
            }

            return error;
        }


        /// <summary>
        /// Stores a view definition sent as a MetaItemViewDto JSON after pruning it to the selected
        /// properties and the branches that contain them.
        /// </summary>
        public ViewCRUDResponse Post(CombinedViewJSONRequest request)
        {
            ViewCRUDResponse response = new ViewCRUDResponse();
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    int viewMetaItemId = GetMetaItemIdByName("Views");

                    TenantDbContext.RunInTransaction(() =>
                    {
                        ICView repoView = _viewRepository.GetById(request.Id);

                        // The incoming JSON is parsed with GetDtoObject, a helper not defined in
                        // this class, and re-serialized below, so only the pruned shape is stored.
                        MetaItemViewDto viewObj = GetDtoObject<MetaItemViewDto>(request.ViewJson);
                        // When nothing is selected anywhere in the tree, or the DTO is null, an
                        // empty string is stored instead of JSON.
                        repoView.ViewJSON = GetViewJSONFromMetaItemView(viewObj);

                        _viewRepository.Update(repoView);
                    });

                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = "View Defination Updated Successfully";
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Loads every ItemWord of the given purpose for the item into the out list and returns the
        /// first whose status history has neither Validated nor Active, or null when every one has
        /// one of them.
        /// </summary>
        private ItemWord GetActiveItemWordToValidate(int itemId, WordPurpose wordPurpose, out IList<ItemWord> ItemWords, bool IsMindMap = false)
        {
            ItemWords = _itemWordRepository.GetWordByItemAndPurpose(itemId, (int)wordPurpose).ToList();
            ItemWord itemWord = null;
            if (!IsMindMap)
            {
                // The status column is parsed as a list of StatusDto entries, and the check looks
                // at every entry, not only the latest.
                itemWord = ItemWords.Where(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Validated) || w.Status.Equals((int)WordStatus.Active))).FirstOrDefault();
            }
            else
            {
                // In mind-map mode a Validated but not Active word can still be returned; only
                // Active words are excluded.
                itemWord = ItemWords.Where(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals((int)WordStatus.Active))).FirstOrDefault();

            }
            return itemWord;
        }
        /// <summary>
        /// Appends a Validated status to the given ItemWord. With KeepExportId set, the ExportId of
        /// the most recent other word that is both Validated and Active is first copied onto the
        /// new word.
        /// </summary>
        private void ValidateItemWord(ItemWord itemWordToValidate, bool KeepExportId, IList<ItemWord> repoItemWords)
        {
            if (KeepExportId)
            {
                // Among earlier words that have both Validated and Active entries, the one with
                // the highest Id is taken as the word being replaced.
                var oldWord = repoItemWords
                    .Where(iw => iw.Id != itemWordToValidate.Id && GetDtoListObject<StatusDto>(iw.Status).Any(w => w.Status.Equals((int)WordStatus.Validated)) && GetDtoListObject<StatusDto>(iw.Status).Any(w => w.Status.Equals((int)WordStatus.Active)))
                    .OrderBy(o => o.Id)
                    .LastOrDefault();
                if (oldWord != null)
                {
                    Word newWord = _wordRepository.GetById(itemWordToValidate.WordId);
                    if (newWord != null)
                    {
                        // Only ExportId is carried across; the new Word keeps its own value.
                        newWord.ExportId = _wordRepository.GetById(oldWord.WordId).ExportId;
                        TenantDbContext.RunInTransaction(() =>
                        {
                            _wordRepository.Update(newWord);
                        });
                    }
                }
            }
            // The Validated entry is appended to the existing status JSON, so earlier entries stay
            // in the history.
            itemWordToValidate.Status = AppendAndGetWordStatusJson(WordStatus.Validated, itemWordToValidate.Status);
            TenantDbContext.RunInTransaction(() =>
            {
                _itemWordRepository.Update(itemWordToValidate);
            });
        }
        /// <summary>
        /// Creates every repository and helper action over the tenant database and returns whether
        /// it did so.
        /// </summary>
        private bool InitializeRepositories()
        {
            bool isInitialized = false;
            // With no tenant database nothing is created and false is returned; callers then hit
            // null fields.
            if (TenantDbContext != null)
            {
                _viewRepository = new ViewRepository(TenantDbContext);
                _viewWordRepository = new ViewWordRepository(TenantDbContext);
                _itemRepository = new ItemRepository(TenantDbContext);
                _itemWordRepository = new ItemWordRepository(TenantDbContext);
                _wordRepository = new WordRepository(TenantDbContext);
                _metaItemWordRepository = new MetaItemWordRepository(TenantDbContext);
                _metaItemRepository = new MetaItemRepository(TenantDbContext);
                _metaItemRelationRepository = new MetaItemRelationRepository(TenantDbContext);
                _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
                _itemRelationPropertyRepository = new ItemRelationPropertyRepository(TenantDbContext);
                _metaItemTypeRepository = new MetaItemTypeRepository(TenantDbContext);
                _metaItemEnterprisePerspectiveRepository = new MetaItemEnterprisePerspectiveRepository(TenantDbContext);
                _metaItemPropertyRepository = new MetaItemPropertyRepository(TenantDbContext);
                itemAction = new ItemAction(TenantDbContext, MongoDatabase);
                itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
                styleAction = new StyleAction(TenantDbContext, MongoDatabase);
                _diagramTemplateRepository = new DiagramTemplateRepository(TenantDbContext);
                _diagramRepository = new DiagramRepository(TenantDbContext);
                _cultureDataRepository = new CultureDataRepository(TenantDbContext);

                isInitialized = true;
            }
            return isInitialized;
        }
        /// <summary>
        /// Like the other ValidateRequest overloads, this one sets "400" first and clears
        /// StatusCode to null on success, so the caller's own "200" is the only success code; here
        /// Id must be positive and the view must exist.
        /// </summary>
        private bool ValidateRequest(ViewJSONRequest request, ViewCRUDResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsViewExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                return false;
            }
            // A null StatusCode signals success to the caller, which then sets "200" itself.
            response.StatusCode = null;
            return true;
        }
        private bool ValidateRequest(CombinedViewJSONRequest request, AbstractResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsViewExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        private bool ValidateRequest(SetStartPointForViewPutRequest request, ViewCRUDResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsViewExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// A new view needs a non-empty Name that no existing view uses.
        /// </summary>
        private bool ValidateRequest(ViewPostRequest request, ViewCRUDResponse response)
        {
            response.StatusCode = "400";
            if (string.IsNullOrEmpty(request.Name))
            {
                response.StatusMessage = string.Format(Resource.RequiredFieldMessage, request.Name);
                return false;
            }
            else if (!ValidViewName(request.Name, 0))
            {
                // A duplicate name is reported as "500", while a missing name stays at "400".
                response.StatusCode = "500";
                response.StatusMessage = string.Format(Resource.ItemWithNameExists);
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        private bool ValidateRequest(ViewDeleteRequest request, ViewDeleteResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsViewExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// An update needs a positive, existing Id and a non-empty Name not used by any other view;
        /// the view's own name does not count as a duplicate.
        /// </summary>
        private bool ValidateRequest(ViewPutRequest request, ViewCRUDResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsViewExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                return false;
            }
            if (string.IsNullOrEmpty(request.Name))
            {
                response.StatusMessage = string.Format(Resource.RequiredFieldMessage, request.Name);
                return false;
            }
            else if (!ValidViewName(request.Name, request.Id))
            {
                // The duplicate-name message here is a fixed English string, unlike the resource
                // text used for new views.
                response.StatusCode = "500";
                response.StatusMessage = string.Format("View with same name already exists");
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        private bool ValidateRequest(ViewRequest request, ViewDetailResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsViewExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// The request Id must be an existing meta item; ViewId is checked only when IsExisting is
        /// set, and then it must be positive and an existing view.
        /// </summary>
        private bool ValidateRequest(ViewMetaItemRequest request, ViewMetaItemResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsMetaItemExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                return false;
            }
            // Example: IsExisting with ViewId 0 fails as an invalid request before the existence
            // query runs.
            if (request.IsExisting && request.ViewId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else if (request.IsExisting && !IsViewExists(request.ViewId))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "View");
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// Checks existence with a field predicate on MetaItem.Id instead of loading the row.
        /// </summary>
        private bool IsMetaItemExists(int Id)
        {
            IFieldPredicate predicate = Predicates.Field<MetaItem>(m => m.Id, Operator.Eq, Id);
            return _metaItemRepository.Exists(predicate);
        }
        /// <summary>
        /// Returns the pruned definition as JSON, or an empty string when the DTO is null or
        /// nothing at the root survives pruning.
        /// </summary>
        private string GetViewJSONFromMetaItemView(MetaItemViewDto metaItemViewDto)
        {
            string json = string.Empty;
            if (metaItemViewDto != null)
            {
                metaItemViewDto = GetFilteredMetaItemView(metaItemViewDto);
                // Only the root's own lists decide; a root with no selected properties but a
                // surviving child branch is still stored.
                if (metaItemViewDto.ViewMetaItems.Count > 0 || metaItemViewDto.ViewProperties.Count > 0)
                {
                    json = GetJsonString(metaItemViewDto);
                }
            }
            return json;
        }
        /// <summary>
        /// Prunes the tree in place, bottom-up: each node keeps only properties with IsSelected set
        /// and only children that, after their own pruning, still have a property or a child.
        /// </summary>
        private MetaItemViewDto GetFilteredMetaItemView(MetaItemViewDto metaItemViewDto)
        {
            List<MetaItemViewDto> filteredMetaItemsViewDto = new List<MetaItemViewDto>();
            foreach (MetaItemViewDto item in metaItemViewDto.ViewMetaItems)
            {
                MetaItemViewDto filteredMetaItemViewDto = GetFilteredMetaItemView(item);
                // Children are pruned before their parent checks them, so a branch whose leaves
                // have no selected properties disappears entirely.
                if (filteredMetaItemViewDto.ViewProperties.Count > 0 || filteredMetaItemViewDto.ViewMetaItems.Count > 0)
                {
                    filteredMetaItemsViewDto.Add(filteredMetaItemViewDto);
                }
            }

            // Meta-item nodes are kept or dropped by content only; their own IsSelected flag is
            // not read here.
            List<MetaItemPropertyViewDto> filteredProperties = metaItemViewDto.ViewProperties.Where(obj => obj.IsSelected).ToList();

            metaItemViewDto.ViewProperties = filteredProperties;
            // This second filter repeats the test already applied when children were added, so it
            // keeps the same list.
            metaItemViewDto.ViewMetaItems = filteredMetaItemsViewDto.Where(obj => obj.ViewProperties.Count > 0 || obj.ViewMetaItems.Count > 0).ToList();

            return metaItemViewDto;
        }
        /// <summary>
        /// Returns the ClonedMetaItemId when the meta item has a positive one, otherwise the id it
        /// was given, including when the meta item does not exist.
        /// </summary>
        private int GetMetaitemId(int metaItemId)
        {
            MetaItem? metaItem = _metaItemRepository.GetById(metaItemId);
            if (metaItem?.ClonedMetaItemId > 0)
            {
                return metaItem.ClonedMetaItemId.Value;
            }
            return metaItemId;
        }
        /// <summary>
        /// Builds the column tree for a meta item and, when a saved tree is given, marks its saved
        /// properties selected and rebuilds each saved child branch recursively so it keeps its
        /// selection.
        /// </summary>
        private MetaItemViewDto GetMetaItemViewList(MetaItemViewDto existingMetaItemView, int metaItemId)
        {
            // Relations and children come from the clone source when there is one, while the tree
            // itself is rooted at the id passed in.
            int metaItemType = GetMetaitemId(metaItemId);
            IEnumerable<MetaItemRelation> metaItemRelations = _metaItemRelationRepository.GetMetaItemRelationsByMetaItemIdWithoutWords(metaItemType);
            IEnumerable<MetaItem> childMetaItemList = _metaItemRepository.GetChildMetaItemsByMetaItemId(metaItemType);
            MetaItemViewDto metaItemViewDto = MapMataItemView(metaItemId, metaItemRelations, childMetaItemList);
            if (existingMetaItemView != null)
            {
                // Saved properties are matched by Id; a saved property that no longer exists on
                // the meta item is dropped silently.
                foreach (MetaItemPropertyViewDto property in existingMetaItemView.ViewProperties)
                {
                    MetaItemPropertyViewDto metaItemPropertyView = metaItemViewDto.ViewProperties.FirstOrDefault(obj => obj.Id == property.Id);
                    if (metaItemPropertyView != null)
                    {
                        metaItemPropertyView.IsSelected = true;
                        metaItemPropertyView.Sequence = property.Sequence;
                        metaItemPropertyView.DisplayName = property.DisplayName;
                        // maxSequence is only raised, never lowered, so it ends as the largest
                        // saved sequence anywhere in the tree.
                        if (property.Sequence > maxSequence)
                        {
                            maxSequence = property.Sequence;
                        }
                    }
                }
                // For a recursive saved node, the "Child-" or "Parent-" prefix on the saved name
                // and display name is reapplied to the freshly built names, since MapMataItemView
                // builds them unprefixed.
                if (existingMetaItemView.IsRecursive)
                {
                    metaItemViewDto.IsRecursive = existingMetaItemView.IsRecursive;
                    metaItemViewDto.Name = existingMetaItemView.Name.StartsWith("Child-")
                        ? $"Child-{metaItemViewDto.Name}"
                        : (existingMetaItemView.Name.StartsWith("Parent-")
                        ? $"Parent-{metaItemViewDto.Name}"
                        : metaItemViewDto.Name);
                    metaItemViewDto.DisplayName = existingMetaItemView.DisplayName.StartsWith("Child-")
                        ? $"Child-{metaItemViewDto.DisplayName}"
                        : (existingMetaItemView.DisplayName.StartsWith("Parent-")
                        ? $"Parent-{metaItemViewDto.DisplayName}"
                        : metaItemViewDto.DisplayName);
                }
                // Saved children match fresh children on both Id and FetchType, so the Parent- and
                // Child- entries of a recursive meta item, which share one Id, are told apart.
                foreach (MetaItemViewDto metaItem in existingMetaItemView.ViewMetaItems)
                {
                    MetaItemViewDto metaItemView = metaItemViewDto.ViewMetaItems
                        .FirstOrDefault(obj => obj.Id == metaItem.Id && obj.FetchType == metaItem.FetchType);
                    if (metaItemView != null)
                    {
                        // The fresh child is replaced at the same index so the order from the
                        // fresh tree is kept.
                        int sequence = metaItemViewDto.ViewMetaItems.IndexOf(metaItemView);
                        metaItemViewDto.ViewMetaItems.Remove(metaItemView);
                        // The recursion rebuilds the child as a full tree rooted at its own id,
                        // with the saved child's selections merged in.
                        metaItemView = GetMetaItemViewList(metaItem, metaItemView.Id);
                        metaItemView.UniqueId = metaItem.UniqueId;
                        metaItemView.FetchType = metaItem.FetchType;
                        metaItemView.IsSelected = true;
                        metaItemViewDto.ViewMetaItems.Insert(sequence, metaItemView);
                    }
                }
            }
            return metaItemViewDto;
        }
        /// <summary>
        /// Reads IsRecursive from the meta item type record; a missing type record throws.
        /// </summary>
        private bool IsMetaItemRecursive(int metaItemType)
        {
            return _metaItemTypeRepository.GetById(metaItemType).IsRecursive;
        }

        /// <summary>
        /// Builds one tree level for a meta item: its name, display name, image, the related and
        /// child meta items as ViewMetaItems, and the column list as ViewProperties.
        /// </summary>
        private MetaItemViewDto MapMataItemView(int metaItemId, IEnumerable<MetaItemRelation> relatedMetaItemList, IEnumerable<MetaItem> childMetaItemList)
        {
            MetaItemViewDto metaItemViewDto = new MetaItemViewDto();
            // Properties are read for the clone source when the meta item is a clone.
            int metaItemType = GetMetaitemId(metaItemId);
            IEnumerable<MetaItemProperty> metaItemPropertyList = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItemId(metaItemType);
            // The id list covers the meta item itself, both ends of every relation and every
            // child, with duplicates removed below.
            List<int> listIds = new List<int> { metaItemId };
            if (relatedMetaItemList.Count() > 0)
            {
                listIds.AddRange(relatedMetaItemList.Select(obj => obj.FromMetaItemId));
                listIds.AddRange(relatedMetaItemList.Select(obj => obj.ToMetaItemId));
            }

            if (childMetaItemList.Count() > 0)
            {
                listIds.AddRange(childMetaItemList.Select(obj => obj.Id));
            }
            // Distinct keeps each meta item once even when it appears on several relations.
            listIds = listIds.Distinct().ToList();
            List<int> ids = new();
            List<MetaItem> metaItemList = new();
            // Meta items are fetched 999 ids per call; for example, 2500 ids take three calls, of
            // 999, 999 and 502 ids.
            int batch = 999;
            for (int i = 0; i < listIds.Count; i += batch)
            {
                ids = listIds.Skip(i).Take(batch).ToList();
                IEnumerable<MetaItem> listitems = _metaItemRepository.GetMetaItemsByIds(ids);
                metaItemList.AddRange(listitems);
            }
            List<int> metaItemWordList = new List<int>();
            // Word ids are collected for every meta item's name, perspective and enterprise words
            // and for every property's words that have a WordId.
            foreach (MetaItem metaItem in metaItemList)
            {
                metaItemWordList.AddRange(metaItem.Words.Select(obj => obj.WordId));
                metaItemWordList.AddRange(metaItem.PerspectiveWords.Select(obj => obj.WordId));
                metaItemWordList.AddRange(metaItem.EnterpriseWords.Select(obj => obj.WordId));
            }
            foreach (MetaItemProperty property in metaItemPropertyList)
            {
                metaItemWordList.AddRange(property.Words.Where(obj => obj.WordId != null).Select(obj => (int)obj.WordId));
            }
            List<int> words = new List<int>();
            List<Word> wordList = new List<Word>();
            // Words are fetched in batches of 999 ids the same way.
            int batch1 = 999;
            for (int i = 0; i < metaItemWordList.Count; i += batch1)
            {
                words = metaItemWordList.Skip(i).Take(batch1).ToList();
                IEnumerable<Word> listWords = _wordRepository.GetAllWords(words);
                wordList.AddRange(listWords);
            }
            // The root is looked up by the original id passed in, which must be among the fetched
            // meta items.
            MetaItem rootMetaItem = metaItemList.FirstOrDefault(obj => obj.Id == metaItemId);
            metaItemViewDto.Id = rootMetaItem.Id;
            metaItemViewDto.Name = rootMetaItem.Words.Count > 0 ? wordList.FirstOrDefault(obj => obj.Id == rootMetaItem.Words.FirstOrDefault().WordId).Value : string.Empty;
            string perspectiveName = rootMetaItem.PerspectiveWords.Count > 0 ? wordList.FirstOrDefault(obj => obj.Id == rootMetaItem.PerspectiveWords.FirstOrDefault().WordId).Value : string.Empty;
            string enterpriseName = rootMetaItem.EnterpriseWords.Count > 0 ? wordList.FirstOrDefault(obj => obj.Id == rootMetaItem.EnterpriseWords.FirstOrDefault().WordId).Value : string.Empty;
            // The display name reads "Name (Enterprise:Perspective)"; for example, a meta item
            // named Process in enterprise Acme and perspective Ops shows "Process (Acme:Ops)", and
            // missing words leave empty slots such as "Process (:)".
            metaItemViewDto.DisplayName = string.Format("{0} ({1}:{2})", metaItemViewDto.Name, enterpriseName, perspectiveName);
            metaItemViewDto.ColumnDisplayName = metaItemViewDto.Name;
            metaItemViewDto.FetchType = FetchType.MetaItem;
            // An image missing from the style becomes an empty ImageDto, so callers never see a
            // null Image.
            StyleDetailDto style = styleAction.GetStyleDetails(rootMetaItem.Style);
            metaItemViewDto.Image = style.Image != null ? style.Image : new ImageDto();
            // The children are built from the same fetched words and meta items, so no further
            // repository calls are made for names.
            List<MetaItemViewDto> metaItems = GetMetaItemViewList(metaItemViewDto, rootMetaItem.Type, wordList, metaItemList, relatedMetaItemList, childMetaItemList);
            metaItemViewDto.ViewMetaItems = metaItems;
            List<MetaItemPropertyViewDto> properties = GetMetaItemPropertyViewList(metaItemViewDto, metaItemPropertyList, wordList);
            metaItemViewDto.ViewProperties = properties;
            return metaItemViewDto;
        }
        /// <summary>
        /// Turns the meta item's properties into columns sorted by name, then puts eight fixed
        /// pseudo-columns in front of them.
        /// </summary>
        private List<MetaItemPropertyViewDto> GetMetaItemPropertyViewList(MetaItemViewDto metaItemViewDto, IEnumerable<MetaItemProperty> metaItemPropertyList, List<Word> wordList)
        {
            List<MetaItemPropertyViewDto> metaItemPropertyViewList = new List<MetaItemPropertyViewDto>();
            foreach (MetaItemProperty metaItemProperty in metaItemPropertyList)
            {
                metaItemPropertyViewList.Add(new MetaItemPropertyViewDto
                {
                    Id = metaItemProperty.Id,
                    Name = metaItemProperty.Words.Count > 0
                     ? wordList.FirstOrDefault(obj => obj.Id == metaItemProperty.Words.FirstOrDefault().WordId).Value
                     : string.Empty,
                    DisplayName = metaItemProperty.Words.Count > 0
                     ? wordList.FirstOrDefault(obj => obj.Id == metaItemProperty.Words.FirstOrDefault().WordId).Value
                     : string.Empty
                });
            }
            // Sorting happens before the pseudo-columns are inserted, so they stay ahead of the
            // real properties.
            metaItemPropertyViewList = metaItemPropertyViewList.OrderBy(obj => obj.Name).ToList();
            // Each Insert(0) pushes the earlier ones back, so the final order is Id -1 (name), 0
            // (ExportId), -2 (ID), -3 (Type), -6 (ValidWord), -4 (Description), -5 (Sequence), -7
            // (ParentID), then the real properties.
            metaItemPropertyViewList.Insert(0, new MetaItemPropertyViewDto { Id = -7, Name = metaItemViewDto.Name + "ParentID", DisplayName = metaItemViewDto.Name + "ParentID" });
            metaItemPropertyViewList.Insert(0, new MetaItemPropertyViewDto { Id = -5, Name = metaItemViewDto.Name + "Sequence", DisplayName = metaItemViewDto.Name + "Sequence" });
            metaItemPropertyViewList.Insert(0, new MetaItemPropertyViewDto { Id = -4, Name = metaItemViewDto.Name + "Description", DisplayName = metaItemViewDto.Name + "Description" });
            metaItemPropertyViewList.Insert(0, new MetaItemPropertyViewDto { Id = -6, Name = metaItemViewDto.Name + "ValidWord", DisplayName = metaItemViewDto.Name + "ValidWord" });
            metaItemPropertyViewList.Insert(0, new MetaItemPropertyViewDto { Id = -3, Name = metaItemViewDto.Name + "Type", DisplayName = metaItemViewDto.Name + "Type" });
            metaItemPropertyViewList.Insert(0, new MetaItemPropertyViewDto { Id = -2, Name = metaItemViewDto.Name + "ID", DisplayName = metaItemViewDto.Name + "ID" });
            metaItemPropertyViewList.Insert(0, new MetaItemPropertyViewDto { Id = 0, Name = "ExportId", DisplayName = metaItemViewDto.Name + "ExportId" });
            // This name column carries the meta item's bare name, while the ExportId column's Name
            // is the bare "ExportId" without the prefix.
            metaItemPropertyViewList.Insert(0, new MetaItemPropertyViewDto { Id = -1, Name = metaItemViewDto.Name, DisplayName = metaItemViewDto.Name });

            return metaItemPropertyViewList;
        }
        /// <summary>
        /// Maps the fetched meta items to child nodes, tagging each as Child when it is in the
        /// child list and as Link when it is on any relation, then adds Parent- and Child-
        /// self-entries when the root's type is recursive.
        /// </summary>
        private List<MetaItemViewDto> GetMetaItemViewList(MetaItemViewDto metaItemViewDto, int type, List<Word> wordList, List<MetaItem> metaItemList, IEnumerable<MetaItemRelation> relatedMetaItemList, IEnumerable<MetaItem> childMetaItemList)
        {
            List<MetaItemViewDto> metaItems = new List<MetaItemViewDto>();
            // Every fetched meta item except the root is listed; the root itself is listed only
            // when some relation names it at one end.
            foreach (MetaItem metaItem in metaItemList.Where(obj => obj.Id == metaItemViewDto.Id ? relatedMetaItemList.Any(obj1 => obj1.FromMetaItemId == metaItemViewDto.Id || obj1.ToMetaItemId == metaItemViewDto.Id) : true))
            {
                MetaItemViewDto metaItemView = new MetaItemViewDto
                {
                    Id = metaItem.Id,
                    Name = metaItem.Words.Count > 0
                     ? wordList.FirstOrDefault(obj => obj.Id == metaItem.Words.FirstOrDefault().WordId).Value
                     : string.Empty
                };
                string enterpriseName = metaItem.EnterpriseWords.Count > 0
                     ? wordList.FirstOrDefault(obj => obj.Id == metaItem.EnterpriseWords.FirstOrDefault().WordId).Value
                     : string.Empty;
                string perspectiveName = metaItem.PerspectiveWords.Count > 0
                     ? wordList.FirstOrDefault(obj => obj.Id == metaItem.PerspectiveWords.FirstOrDefault().WordId).Value
                     : string.Empty;

                metaItemView.DisplayName = string.Format("{0} ({1}:{2})", metaItemView.Name, enterpriseName, perspectiveName);
                metaItemView.ColumnDisplayName = metaItemView.Name;
                StyleDetailDto style = styleAction.GetStyleDetails(metaItem.Style);
                metaItemView.Image = style.Image != null ? style.Image : new ImageDto();
                metaItemView.IsRecursive = IsMetaItemRecursive(metaItem.Type);
                // Child wins over Link when a meta item is both a child and related; a meta item
                // that is neither keeps the default FetchType.
                if (childMetaItemList.Any(obj => obj.Id == metaItem.Id))
                {
                    metaItemView.FetchType = FetchType.Child;
                }
                else if (relatedMetaItemList.Any(obj => obj.FromMetaItemId == metaItem.Id || obj.ToMetaItemId == metaItem.Id))
                {
                    metaItemView.FetchType = FetchType.Link;
                }
                metaItems.Add(metaItemView);
            }
            // The recursive entries reuse the root's Id, Image and display name with a prefix, and
            // are told apart from each other only by FetchType.
            if (IsMetaItemRecursive(type))
            {
                MetaItemViewDto parentMetaItemView = new MetaItemViewDto
                {
                    Id = metaItemViewDto.Id,
                    Name = $"Parent-{metaItemViewDto.Name}",
                    DisplayName = $"Parent-{metaItemViewDto.DisplayName}",
                    FetchType = FetchType.Parent,
                    Image = metaItemViewDto.Image,
                    IsRecursive = true,
                };
                parentMetaItemView.ColumnDisplayName = parentMetaItemView.Name;
                metaItems.Add(parentMetaItemView);
                MetaItemViewDto childMetaItemView = new MetaItemViewDto
                {
                    Id = metaItemViewDto.Id,
                    Name = $"Child-{metaItemViewDto.Name}",
                    DisplayName = $"Child-{metaItemViewDto.DisplayName}",
                    FetchType = FetchType.Child,
                    Image = metaItemViewDto.Image,
                    IsRecursive = true,
                };
                childMetaItemView.ColumnDisplayName = childMetaItemView.Name;
                metaItems.Add(childMetaItemView);
            }
            return metaItems;
        }
        /// <summary>
        /// Marks the old word row deleted, if there is one, and then adds a new row for the new
        /// value; an empty new value leaves the purpose without an active word.
        /// </summary>
        private void DeleteAndAddViewWord(string wordValue, int viewId, WordPurpose wordPurpose, int metaItemId, ViewWord viewWord, int semanticWordId)
        {
            if (viewWord != null)
            {
                viewWord.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, viewWord.Status);
                _viewWordRepository.Update(viewWord);
            }
            AddViewWord(wordValue, viewId, wordPurpose, semanticWordId);
        }
        /// <summary>
        /// Inserts a ViewWord with Created status only for a non-empty value; the Word id comes
        /// from CreateUpdateWord, a helper not defined in this class.
        /// </summary>
        private void AddViewWord(string wordValue, int viewId, WordPurpose wordPurpose, int semanticWordId)
        {
            if (!string.IsNullOrEmpty(wordValue))
            {
                _viewWordRepository.Add(new ViewWord
                {
                    ViewId = viewId,
                    WordPurpose = (int)wordPurpose,
                    Status = GetEntityStatusJson(EntityStatus.Created),
                    WordId = CreateUpdateWord(wordValue, semanticWordId, _wordRepository)
                });
            }
        }
        /// <summary>
        /// Returns view types as items of the meta item named "View Type": one entry for the given
        /// name, or every such item when the name is empty.
        /// </summary>
        private IList<ViewTypeDto> GetViewTypes(string viewTypeName = "")
        {
            int viewTypeMetaItemId = GetMetaItemIdByName("View Type");
            IList<ViewTypeDto> viewTypes = new List<ViewTypeDto>();
            // A name lookup that finds no item reaches _itemRepository.GetById with the id
            // GetItemIdByName returned.
            if (!string.IsNullOrEmpty(viewTypeName))
            {
                int itemId = itemAction.GetItemIdByName(viewTypeName, viewTypeMetaItemId);
                Item item = _itemRepository.GetById(itemId);
                ViewTypeDto dto = new ViewTypeDto { ViewTypeId = item.Id, ViewType = itemAction.GetItemWordValue(item.Id, WordPurpose.Name) };
                viewTypes.Add(dto);
            }
            else
            {
                List<Item> repoItems = _itemRepository.GetItemsByMetaItem(viewTypeMetaItemId, false).ToList();
                foreach (var repoItem in repoItems)
                {
                    ViewTypeDto dto = new ViewTypeDto { ViewTypeId = repoItem.Id, ViewType = itemAction.GetItemWordValue(repoItem.Id, WordPurpose.Name) };
                    viewTypes.Add(dto);
                }
            }
            return viewTypes;
        }
        /// <summary>
        /// Returns the id of the first meta item with that name, or 0 when there is none.
        /// </summary>
        private int GetMetaItemIdByName(string metaItemName)
        {
            MetaItem metaItem = _metaItemRepository.GetMetaItemByName(metaItemName).FirstOrDefault();
            if (metaItem != null)
            {
                return metaItem.Id;
            }
            return 0;
        }
        /// <summary>
        /// Maps the enterprise's views for the plain list, skipping auto-created ones; an error
        /// part-way returns the views mapped so far.
        /// </summary>
        private IList<ViewBaseDto> GetViewsByType(int EnterpriseId, string Culture)
        {
            IList<ICView> repoViews = _viewRepository.GetViews(EnterpriseId).ToList();
            IList<ViewBaseDto> views = new List<ViewBaseDto>();
            try
            {
                foreach (ICView repoView in repoViews)
                {
                    // Views created with IsAutoCreated set never appear in this list.
                    if (!repoView.IsAutoCreated)
                    {
                        views.Add(MapBaseView(repoView, Culture));
                    }
                }
                return views;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return views;
            }
        }
        /// <summary>
        /// Returns the enterprise's views as ViewBasicDto, dropping views without a name word.
        /// </summary>
        private IList<ViewBasicDto> GetViewsWithDetails(int EnterpriseId, string Culture)
        {
            IList<ICView> repoViews = _viewRepository.GetViews(EnterpriseId).ToList();
            return MapBasicViews(repoViews, Culture).ToList();
        }
        /// <summary>
        /// Lists views starting at the meta item, limited to the given view ids when any are
        /// supplied; null and an empty list both mean no limit.
        /// </summary>
        private IList<ViewBasicDto> GetViewsAssociatedWithMetaItem(int metaItemId, IList<int> viewIds)
        {
            IList<ICView> repoViews = new List<ICView>();
            if (viewIds != null && viewIds.Count > 0)
            {
                repoViews = _viewRepository.GetViewsByStartPoint(metaItemId, viewIds).ToList();
            }
            else
            {
                repoViews = _viewRepository.GetViewsByStartPoint(metaItemId).ToList();
            }
            return MapBasicViews(repoViews).ToList();
        }
        /// <summary>
        /// Maps one view to a ViewDto with all its word values resolved; a null view or any error
        /// gives an empty ViewDto instead of null.
        /// </summary>
        public ViewDto MapView(ICView repoView)
        {
            try
            {
                if (repoView != null)
                {
                    // The words for this one view are fetched here; MapViews shares a single fetch
                    // across a whole list instead.
                    List<Word> words = GetWordList(new List<ICView> { repoView });

                    ViewWord? viewNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                    string viewName = viewNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewNameWord.WordId).Value : string.Empty;

                    ViewWord? viewShortNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.ShortName);
                    string viewShortName = viewShortNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewShortNameWord.WordId).Value : string.Empty;

                    ViewWord? viewDescriptionWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Description);
                    string viewDescription = viewDescriptionWord != null ? words.FirstOrDefault(obj => obj.Id == viewDescriptionWord.WordId).Value : string.Empty;

                    ViewWord? viewDisplayNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.DisplayName);
                    string viewDisplayName = viewDisplayNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewDisplayNameWord.WordId).Value : string.Empty;

                    // Type, category and perspective names are read only when their word ids are
                    // positive.
                    string typeName = repoView.TypeWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.TypeWordId).Value : string.Empty;

                    string categoryName = repoView.CategoryWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.CategoryWordId).Value : string.Empty;

                    string perspectiveName = repoView.PerspectiveWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.PerspectiveWordId).Value : string.Empty;

                    ViewDto dto = new ViewDto
                    {
                        Id = repoView.Id,
                        Name = viewName,
                        ShortName = viewShortName,
                        Description = viewDescription,
                        DisplayName = viewDisplayName,
                        Status = GetDtoListObject<StatusDto>(repoView.Status),
                        Definiton = repoView.ViewJSON,
                        CategoryId = repoView.CategoryId,
                        CategoryName = categoryName,
                        TypeId = repoView.TypeId,
                        ViewType = typeName,
                        StartPointMetaItemId = repoView.StartPointMetaItemId,
                        MetaItemId = GetMetaItemIdByName("Views"),
                        EnterpriseId = repoView.EnterpriseId,
                        PerspectiveId = repoView.PerspectiveId ?? 0,
                        PerspectiveName = perspectiveName,
                        StartPointEnterpriseId = repoView.StartPointEnterpriseId,
                    };
                    // MetaItemName is not set in the initializer above, so the start meta item's
                    // name is always looked up here; a null StartPointMetaItemId converts to 0.
                    if (dto.MetaItemName == null)
                    {
                        dto.MetaItemName = GetMetaItemWordValue(Convert.ToInt32(dto.StartPointMetaItemId), WordPurpose.Name, _metaItemWordRepository, _wordRepository, _metaItemRepository);
                    }
                    return dto;
                }
                // Callers get a non-null DTO with default values for a null view.
                return new ViewDto();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new ViewDto();
            }
        }
        /// <summary>
        /// Maps a list of views with one shared word fetch; an error part-way returns the views
        /// mapped so far.
        /// </summary>
        public List<ViewDto> MapViews(List<ICView> repoViews)
        {
            List<ViewDto> views = new List<ViewDto>();
            try
            {
                // Null or empty input returns an empty list without touching the repositories.
                if (repoViews == null || repoViews.Count == 0)
                {
                    return views;
                }
                // One GetWordList call covers every view in the list.
                List<Word> words = GetWordList(repoViews);

                int viewMetaItemId = GetMetaItemIdByName("Views");

                foreach (ICView repoView in repoViews)
                {
                    ViewWord? viewNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                    string viewName = viewNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewNameWord.WordId).Value : string.Empty;

                    ViewWord? viewShortNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.ShortName);
                    string viewShortName = viewShortNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewShortNameWord.WordId).Value : string.Empty;

                    ViewWord? viewDescriptionWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Description);
                    string viewDescription = viewDescriptionWord != null ? words.FirstOrDefault(obj => obj.Id == viewDescriptionWord.WordId).Value : string.Empty;

                    ViewWord? viewDisplayNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.DisplayName);
                    string viewDisplayName = viewDisplayNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewDisplayNameWord.WordId).Value : string.Empty;
                    string typeName = repoView.TypeWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.TypeWordId).Value : string.Empty;
                    string categoryName = repoView.CategoryWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.CategoryWordId).Value : string.Empty;
                    // The start meta item's name comes from the joined word id when present; the
                    // lookup below is a fallback.
                    string metaitemName = repoView.StartMetaItemWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.StartMetaItemWordId).Value : string.Empty;
                    string perspectiveName = repoView.PerspectiveWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.PerspectiveWordId).Value : string.Empty;
                    ViewDto dto = new ViewDto
                    {
                        Id = repoView.Id,
                        Name = viewName,
                        ShortName = viewShortName,
                        Description = viewDescription,
                        DisplayName = viewDisplayName,
                        Status = GetDtoListObject<StatusDto>(repoView.Status),
                        Definiton = repoView.ViewJSON,
                        CategoryId = repoView.CategoryId,
                        CategoryName = categoryName,
                        TypeId = repoView.TypeId,
                        ViewType = typeName,
                        StartPointMetaItemId = repoView.StartPointMetaItemId,
                        MetaItemId = viewMetaItemId,
                        EnterpriseId = repoView.EnterpriseId,
                        PerspectiveId = repoView.PerspectiveId ?? 0,
                        PerspectiveName = perspectiveName,
                        StartPointEnterpriseId = repoView.StartPointEnterpriseId,
                        MetaItemName = metaitemName
                    };
                    // The fallback runs only when no joined name was found, unlike MapView, which
                    // always looks it up.
                    if (string.IsNullOrEmpty(dto.MetaItemName))
                    {
                        dto.MetaItemName = GetMetaItemWordValue(Convert.ToInt32(dto.StartPointMetaItemId), WordPurpose.Name, _metaItemWordRepository, _wordRepository, _metaItemRepository);
                    }
                    views.Add(dto);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return views;
        }
        /// <summary>
        /// Maps views for toolbox lists, resolving names with a per-view word fetch and the type's
        /// culture label; views with an empty name are skipped and an error returns the views
        /// mapped so far.
        /// </summary>
        private IList<ViewBasicDto> MapBasicViews(IList<ICView> repoViews, string Culture = "en-US")
        {
            IList<ViewBasicDto> views = new List<ViewBasicDto>();
            try
            {
                foreach (ICView repoView in repoViews)
                {
                    List<Word> words = GetWordList(new List<ICView> { repoView });
                    ViewWord? viewNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                    string viewName = viewNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewNameWord.WordId).Value : string.Empty;
                    string typeName = repoView.TypeWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.TypeWordId).Value : string.Empty;
                    string perspectiveName = repoView.PerspectiveWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.PerspectiveWordId).Value : string.Empty;
                    string enterpriseName = repoView.EnterpriseWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.EnterpriseWordId).Value : string.Empty;
                    // The culture label for the type word falls back to the raw type name when it
                    // is empty.
                    string Label = _cultureDataRepository.GetCultureDataByWordId(repoView.TypeWordId, Culture).Label;
                    if (string.IsNullOrEmpty(Label))
                    {
                        Label = typeName;
                    }
                    // A view counts as a root meta-item view when its ParentMetaItemId is null or
                    // not positive.
                    bool isRootMetaItemView = repoView.ParentMetaItemId == null || repoView.ParentMetaItemId <= 0;
                    if (!string.IsNullOrEmpty(viewName))
                    {
                        string rootMetaItemName = string.Empty;
                        if (!isRootMetaItemView && repoView.ParentMetaItemId != null && repoView.ParentMetaItemId > 0)
                        {
                            // For non-root views, the name of the topmost ancestor meta item is
                            // looked up by walking ParentId links.
                            rootMetaItemName = GetRootMetaItemName((int)repoView.ParentMetaItemId);
                        }
                        ViewBasicDto dto = new ViewBasicDto
                        {
                            Id = repoView.Id,
                            Name = viewName,
                            ViewTypeId = repoView.TypeId,
                            ViewTypeName = typeName,
                            EnterPriseName = enterpriseName,
                            PerspectiveName = perspectiveName,
                            Label = Label,
                            IsRootMetaItemView = isRootMetaItemView,
                            RootMetaItemName = rootMetaItemName
                        };
                        views.Add(dto);
                    }
                }
                return views;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return views;
            }
        }
        /// <summary>
        /// Follows ParentId links up to the first meta item with no positive ParentId and returns
        /// that meta item's name word. Example: 30 with parent 20, and 20 with parent 0, returns
        /// the name of 20.
        /// </summary>
        private string GetRootMetaItemName(int mItemId)
        {
            string name = string.Empty;
            MetaItem? mItem = _metaItemRepository.GetById(mItemId);
            if (mItem != null && mItem.ParentId > 0)
            {
                name = GetRootMetaItemName(mItem.ParentId);
            }
            else
            {
                name = GetMetaItemWordValue(mItemId, WordPurpose.Name, _metaItemWordRepository, _wordRepository, _metaItemRepository);
            }
            return name;
        }
        /// <summary>
        /// Maps a view for the plain list: the name shown is the display name word when one exists,
        /// otherwise the name word.
        /// </summary>
        private ViewBaseDto MapBaseView(ICView repoView, string Culture)
        {
            try
            {
                if (repoView != null)
                {
                    List<Word> words = GetWordList(new List<ICView> { repoView });
                    ViewWord? displayNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.DisplayName);
                    string viewName = string.Empty;
                    // An existing DisplayName row wins even when its word value is empty.
                    if (displayNameWord != null)
                    {
                        viewName = words.FirstOrDefault(obj => obj.Id == displayNameWord.WordId).Value;
                    }
                    else
                    {
                        ViewWord? viewNameWord = repoView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                        viewName = viewNameWord != null ? words.FirstOrDefault(obj => obj.Id == viewNameWord.WordId).Value : string.Empty;
                    }
                    string typeName = repoView.TypeWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.TypeWordId).Value : string.Empty;
                    string perspectiveName = repoView.PerspectiveWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.PerspectiveWordId).Value : string.Empty;
                    string Label = _cultureDataRepository.GetCultureDataByWordId(repoView.TypeWordId, Culture).Label;
                    if (string.IsNullOrEmpty(Label))
                    {
                        Label = typeName;
                    }
                    string metaItemName = repoView.StartMetaItemWordId > 0 ? words.FirstOrDefault(obj => obj.Id == repoView.StartMetaItemWordId).Value : string.Empty;
                    ViewBaseDto dto = new ViewBaseDto
                    {
                        Id = repoView.Id,
                        Name = viewName,
                        ViewTypeId = repoView.TypeId,
                        ViewType = typeName,
                        Label = Label,
                        Perspective = perspectiveName,
                        StartMetaItemName = metaItemName
                    };
                    return dto;
                }
                return new ViewBaseDto();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new ViewBaseDto();
            }
        }
        /// <summary>
        /// Collects every word id a view refers to (its own words plus its type, category,
        /// perspective, enterprise and start meta item words) and fetches them in batches limited
        /// by the total digit count of the ids.
        /// </summary>
        private List<Word> GetWordList(List<ICView> repoViews)
        {
            List<int> wordIds = new List<int>();
            foreach (ICView item in repoViews)
            {
                foreach (ViewWord viewWord in item.Words)
                {
                    wordIds.Add(viewWord.WordId);
                }
                if (item.TypeWordId > 0)
                {
                    wordIds.Add(item.TypeWordId);
                }
                if (item.CategoryWordId > 0)
                {
                    wordIds.Add(item.CategoryWordId);
                }
                // PerspectiveWordId is nullable, so the ?? 0 only satisfies the int list type; the
                // positive check above already excludes null.
                if (item.PerspectiveWordId > 0)
                    wordIds.Add(item.PerspectiveWordId ?? 0);
                if (item.EnterpriseWordId > 0)
                {
                    wordIds.Add(item.EnterpriseWordId);
                }
                if (item.StartMetaItemWordId > 0)
                {
                    wordIds.Add(item.StartMetaItemWordId);
                }
            }
            List<int> ids = new List<int>();
            List<Word> wordList = new List<Word>();
            // Batches are cut by the combined character length of the ids, not by how many there
            // are.
            int totalLength = 0;
            int skipCount = 0;
            int batch = 999;
            for (int i = 0; i < wordIds.Count; i++)
            {
                totalLength += wordIds[i].ToString().Length;
                // A batch is flushed when the digit count goes past 999 or the last id is reached.
                // Example: with all ids five digits long, the count reaches 1000 at the 200th id,
                // so the first call fetches 200 ids.
                if (totalLength > batch || i == wordIds.Count - 1)
                {
                    // Take(i - skipCount + 1) includes index i, so the next batch starts at i + 1.
                    ids = wordIds.Skip(skipCount).Take(i - skipCount + 1).ToList();
                    IEnumerable<Word> listWords = _wordRepository.GetAllWords(ids);
                    wordList.AddRange(listWords);
                    skipCount = i + 1;
                    totalLength = 0;
                }
            }
            return wordList;
        }
        /// <summary>
        /// Checks existence with a field predicate on the view Id instead of loading the row.
        /// </summary>
        public bool IsViewExists(int viewId)
        {
            IFieldPredicate predicate = Predicates.Field<ICView>(p => p.Id, Operator.Eq, viewId);
            return _viewRepository.Exists(predicate);
        }
        /// <summary>
        /// Returns the view ids set on a task zone's component when that component is the "Item
        /// List Modifications" item under "UI Components"; any missing task template, step, zone or
        /// component, or a different component, returns null.
        /// </summary>
        private IList<int> GetViewsUsedForTask(int taskId, int stepId, int zoneId)
        {
            TaskTemplate taskRepoTemplate = _itemRepository.GetTaskTemplate(taskId);
            if (taskRepoTemplate != null && taskRepoTemplate.TemplateData != null)
            {
                TemplateDataDto templateData = GetDtoObject<TemplateDataDto>(taskRepoTemplate.TemplateData);
                if (templateData != null)
                {
                    StepDto step = templateData.Steps.Where(s => s.Id.Equals(stepId)).FirstOrDefault();
                    if (step != null)
                    {
                        ZoneDto zone = step.PageLayout.Zones.Where(z => z.Id.Equals(zoneId)).FirstOrDefault();
                        if (zone != null)
                        {
                            // Both ids are looked up by name on every call.
                            int ItemListComponentMetaItemId = itemAction.GeMetatItemIdByName("UI Components");
                            int ItemListComponentItemId = itemAction.GetItemIdByName("Item List Modifications", ItemListComponentMetaItemId);
                            if (zone.Component != null)
                            {
                                if (zone.Component.ComponentId.Equals(ItemListComponentItemId))
                                {
                                    // Only the ids of the component's views are returned, in the
                                    // component's order.
                                    return zone.Component.Views.Select(s => s.Id).ToList();
                                }
                            }
                        }
                    }
                }
            }
            // Null here means no task filter, and GetViewsAssociatedWithMetaItem then lists every
            // view starting at the meta item.
            return null;
        }

        /// <summary>
        /// Lists the items of the meta item whose word is "BPMNTaskType", each as its id and first
        /// word value; any failure is logged and the list built so far is returned.
        /// </summary>
        private IList<BPMNMetaModelDto> GetBPMNActivityTypes()
        {
            IList<BPMNMetaModelDto> bPMNActivityTypes = new List<BPMNMetaModelDto>();
            try
            {
                int TaskTypeWordId = _wordRepository.GetWordByValue("BPMNTaskType").FirstOrDefault().Id;
                if (TaskTypeWordId > 0)
                {
                    // The meta item is found through the first meta-item word row that links to
                    // the "BPMNTaskType" word.
                    int activityTypeMetaItemId = _metaItemWordRepository.GetMetaitemWordsByWordId(1, TaskTypeWordId).FirstOrDefault().MetaItemId;
                    if (activityTypeMetaItemId > 0)
                    {
                        List<Item> Types = _itemRepository.GetAllItemsByMetaItem(activityTypeMetaItemId, false).ToList();
                        foreach (var type in Types)
                        {
                            // Each item contributes its first word row from GetByItemId_WithWord,
                            // so the name depends on which row the repository returns first.
                            ItemWord itemWord = _itemWordRepository.GetByItemId_WithWord(type.Id, false).FirstOrDefault();
                            bPMNActivityTypes.Add(new BPMNMetaModelDto() { Id = itemWord.ItemId, Name = itemWord.Word.Value });
                        }
                    }
                }

                return bPMNActivityTypes;
            }
            catch (Exception ex)
            {
                // Because errors are caught here, the calling response still reports "200" with a
                // shorter or empty list.
                Logger.Error(ex);
                return bPMNActivityTypes;
            }
        }

        /// <summary>
        /// Same lookup as the activity types, keyed on the word "BPMNGatewayType"; failures are
        /// logged and the partial list returned.
        /// </summary>
        private IList<BPMNMetaModelDto> GetBPMNGatewayTypes()
        {
            IList<BPMNMetaModelDto> bPMNGatewayTypes = new List<BPMNMetaModelDto>();
            try
            {
                int TaskTypeWordId = _wordRepository.GetWordByValue("BPMNGatewayType").FirstOrDefault().Id;
                if (TaskTypeWordId > 0)
                {
                    int gatewayTypeMetaItemId = _metaItemWordRepository.GetMetaitemWordsByWordId(1, TaskTypeWordId).FirstOrDefault().MetaItemId;
                    if (gatewayTypeMetaItemId > 0)
                    {
                        List<Item> Types = _itemRepository.GetAllItemsByMetaItem(gatewayTypeMetaItemId, false).ToList();
                        foreach (var type in Types)
                        {
                            ItemWord itemWord = _itemWordRepository.GetByItemId_WithWord(type.Id, false).FirstOrDefault();
                            bPMNGatewayTypes.Add(new BPMNMetaModelDto() { Id = itemWord.ItemId, Name = itemWord.Word.Value });
                        }
                    }
                }

                return bPMNGatewayTypes;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return bPMNGatewayTypes;
            }
        }

        /// <summary>
        /// Same lookup keyed on the word "BPMNDocumentType"; only the non-diagram view-type
        /// response includes this list.
        /// </summary>
        private IList<BPMNMetaModelDto> GetBPMNDocumentTypes()
        {
            IList<BPMNMetaModelDto> bPMNDocumentTypes = new List<BPMNMetaModelDto>();
            try
            {
                int TaskTypeWordId = _wordRepository.GetWordByValue("BPMNDocumentType").FirstOrDefault().Id;
                if (TaskTypeWordId > 0)
                {
                    int documentTypeMetaItemId = _metaItemWordRepository.GetMetaitemWordsByWordId(1, TaskTypeWordId).FirstOrDefault().MetaItemId;
                    if (documentTypeMetaItemId > 0)
                    {
                        List<Item> Types = _itemRepository.GetAllItemsByMetaItem(documentTypeMetaItemId, false).ToList();
                        foreach (var type in Types)
                        {
                            ItemWord itemWord = _itemWordRepository.GetByItemId_WithWord(type.Id, false).FirstOrDefault();
                            bPMNDocumentTypes.Add(new BPMNMetaModelDto() { Id = itemWord.ItemId, Name = itemWord.Word.Value });
                        }
                    }
                }

                return bPMNDocumentTypes;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return bPMNDocumentTypes;
            }
        }

    }
}
