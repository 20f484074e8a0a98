/*
 * Loads one item meta item relation property by id and returns it as a DTO inside a status-coded
 * response. Get checks the id against the property repository, and then MapProperty reads the
 * record again and builds the DTO from several repositories. It pulls words for name, short name,
 * description and display name, a default value that is either a word or a list of object items,
 * the enterprise and perspective of the value meta item, and, when asked, the category item. The
 * constructor creates all repositories once from the tenant database context, and every call
 * shares them. Exceptions inside Get come back as a logged 500 response instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class WrapperItemMetaItemRelationPropertyAction : AbstractAction
    {
        /// <summary>
        /// These repositories are all built from the same tenant context in InitializeRepositories,
        /// and they stay null if that context is null.
        /// </summary>
        private EnterprisePerspectiveRepository _enterprisePerspectiveRepository;
        private MetaItemEnterprisePerspectiveRepository _metaItemEnterprisePerspectiveRepository;

        private ItemMetaitemRelationPropertyRepository _itemMetaitemRelationPropertyRepository;
        private ItemMetaitemRelationPropertyWordRepository _itemMetaitemRelationPropertyWordRepository;
        private WordRepository _wordRepository;
        private ItemRepository _itemRepository;
        private ItemWordRepository _itemWordRepository;

        /// <summary>
        /// The Mongo database only goes to the base class, and repository setup uses the tenant
        /// context alone; the bool result of InitializeRepositories is ignored here.
        /// </summary>
        public WrapperItemMetaItemRelationPropertyAction(IGenericDatabase TenantDbContext, TestSyncLibrary.Common.MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        /// <summary>
        /// Returns 200 with the DTO, the 400 left by ValidateGetRequest for a non-positive or
        /// unknown id, or 500 with the exception text when anything throws.
        /// </summary>
        public WrapperItemMetaitemRelationPropertyResponse Get(WrapperItemMetaitemRelationPropertyRequest request)
        {
            WrapperItemMetaitemRelationPropertyResponse response = new WrapperItemMetaitemRelationPropertyResponse();
            try
            {
                // Validation pre-sets StatusCode to 400, so 200 has to be assigned after mapping
                // succeeds; on failure the 400 and its not-found message go back unchanged.
                if (ValidateGetRequest(request, response))
                {
                    // The record is read again here because the validation lookup does not hand
                    // its result back.
                    TestSyncLibrary.Repository.Models.ItemMetaitemRelationProperty repoItemMetaitemRelationProperty = _itemMetaitemRelationPropertyRepository.GetById(request.Id);
                    // MapProperty rethrows a mapping error, which then reaches the 500 branch
                    // below.
                    ItemMetaitemRelationPropertyDto itemMetaitemRelationPropertyDto = MapProperty(repoItemMetaitemRelationProperty, request.IncludeCategoryName) as ItemMetaitemRelationPropertyDto;
                    response.ItemMetaitemRelationProperty = itemMetaitemRelationPropertyDto;
                    response.StatusCode = "200";
                }

                return response;
            }
            catch (Exception ex)
            {
                // Example: if ex.Message is "timeout", StatusMessage becomes the
                // ResponseWithErrorMessage text directly followed by "timeout", with no separator
                // added here.
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Returns the first word link that the repository gives for the property and purpose, or
        /// null when there is none; the enum goes in as its int value.
        /// </summary>
        private ItemMetaitemRelationPropWord GetMetaItemRelationPropertyWord(int metaItemRelationPropertyId, WordPurpose wordPurpose)
        {
            return _itemMetaitemRelationPropertyWordRepository.GetWordByRelationPropertyId(metaItemRelationPropertyId, (int)wordPurpose).FirstOrDefault();
        }

        /// <summary>
        /// Returns the DTO or a placeholder model for a null record, and rethrows a logged
        /// exception; callers must handle all three.
        /// </summary>
        private object MapProperty(TestSyncLibrary.Repository.Models.ItemMetaitemRelationProperty repoPoperty, bool IncludeCategoryName)
        {
            object dtoPropertyToReturn;
            try
            {
                if (repoPoperty != null)
                {
                    // Each text field is looked up under its own WordPurpose, which costs one
                    // query per purpose plus one for each word that resolves.
                    ItemMetaitemRelationPropWord name = GetMetaItemRelationPropertyWord(repoPoperty.Id, WordPurpose.Name);
                    ItemMetaitemRelationPropWord shortName = GetMetaItemRelationPropertyWord(repoPoperty.Id, WordPurpose.ShortName);
                    ItemMetaitemRelationPropWord description = GetMetaItemRelationPropertyWord(repoPoperty.Id, WordPurpose.Description);
                    ItemMetaitemRelationPropWord displayName = GetMetaItemRelationPropertyWord(repoPoperty.Id, WordPurpose.DisplayName);


                    // The lifted comparison is false when the link is missing or its WordId is
                    // null, so a null name link, a null WordId or WordId 0 all give an empty Name
                    // with no word lookup.
                    string repoName = (name?.WordId > 0) ? _wordRepository.GetById(name.WordId.Value).Value : string.Empty;
                    string repoShortName = (shortName?.WordId > 0) ? _wordRepository.GetById(shortName.WordId.Value).Value : string.Empty;
                    string repoDescription = (description?.WordId > 0) ? _wordRepository.GetById(description.WordId.Value).Value : string.Empty;
                    string repoDisplayName = (displayName?.WordId > 0) ? _wordRepository.GetById(displayName.WordId.Value).Value : string.Empty;

                    string wordValue = string.Empty;
                    IList<ObjectItemDto> objectItems = new List<ObjectItemDto>();

                    // With no default link, both the word value and the object items stay empty,
                    // and DefaultObjectItemIds stays an empty string.
                    ItemMetaitemRelationPropWord defaultPropertyWord = GetMetaItemRelationPropertyWord(repoPoperty.Id, WordPurpose.PropertyDefaultValue);
                    string objectItemIds = string.Empty;
                    if (defaultPropertyWord != null)
                    {
                        // GetObjectPropertyValueTypes decides which ValueType values count as
                        // object types; for those, the WordId of the default link is never read.
                        if (GetObjectPropertyValueTypes().Contains(repoPoperty.ValueType))
                        {
                            // The same ObjectItemId string is deserialized into items here and is
                            // also returned raw as DefaultObjectItemIds.
                            objectItems = this.GetDeserializedObjectItems(defaultPropertyWord.ObjectItemId);
                            objectItemIds = defaultPropertyWord.ObjectItemId;

                            foreach (ObjectItemDto item in objectItems)
                            {
                                ItemWord itemWord = null;
                                // Each item's name comes from its DisplayName word, then falls
                                // back to its Name word; if neither exists, the deserialized name
                                // is kept.
                                itemWord = this.GetItemWord(item.Id, WordPurpose.DisplayName);

                                if (itemWord == null)
                                {
                                    itemWord = GetItemWord(item.Id, WordPurpose.Name);
                                }

                                if (itemWord != null)
                                {
                                    item.Name = _wordRepository.GetById(itemWord.WordId).Value;
                                }
                            }
                        }
                        else if (defaultPropertyWord.WordId != null)
                        {
                            // Reached only for non-object types with a non-null WordId; a null
                            // WordId leaves DefaultWordValue empty.
                            wordValue = _wordRepository.GetById(defaultPropertyWord.WordId.Value).Value;
                        }
                    }

                    // Both outputs stay 0 and null unless the value meta item resolves to an
                    // enterprise perspective with a host enterprise and a perspective.
                    int enterpriseId = 0;
                    int? perspectiveId = null;
                    this.GetEnterprisePerspectiveId(repoPoperty.ValueMetaItemId, out enterpriseId, out perspectiveId);

                    string repoCategoryName = string.Empty;
                    int? repoCategoryMetaitemId = null;
                    // The category is read only when requested and only for a positive CategoryId;
                    // otherwise CategoryName is empty and CategoryMetaItemId is null, while
                    // CategoryId is still copied.
                    if (IncludeCategoryName)
                    {
                        if (repoPoperty.CategoryId != null && repoPoperty.CategoryId > 0)
                        {
                            var repoCategory = _itemRepository.GetById(repoPoperty.CategoryId.Value);
                            repoCategoryMetaitemId = repoCategory.MetaItemId;
                            repoCategoryName = repoCategory.Name;

                        }
                    }

                    // A null ValueMetaItemId becomes 0 here. ValueType is the enum member name, or
                    // null when the stored value matches no member. wordValue fills both
                    // DefaultWordValue and PropertyValueWord.
                    ItemMetaitemRelationPropertyDto dtoProperty = new ItemMetaitemRelationPropertyDto
                    {
                        Id = repoPoperty.Id,
                        Name = repoName,
                        ShortName = repoShortName,
                        Description = repoDescription,
                        DisplayName = repoDisplayName,
                        IsMandatory = repoPoperty.IsMandatory,
                        ItemMetaitemRelationId = repoPoperty.ItemMetaitemRelationId,
                        Sequence = repoPoperty.Sequence,
                        ValueMetaItemId = repoPoperty.ValueMetaItemId != null ? repoPoperty.ValueMetaItemId : 0,
                        ValueType = Enum.GetName(typeof(MetaItemPropertyValueType), repoPoperty.ValueType),
                        ValueMetaItemEnterpriseId = enterpriseId,
                        ValueMetaItemPerspectiveId = perspectiveId,
                        DefaultWordValue = wordValue,
                        Status = this.GetDtoListObject<StatusDto>(repoPoperty.Status),
                        DefaultObjectItems = objectItems,
                        DefaultObjectItemIds = objectItemIds,
                        CategoryId = repoPoperty.CategoryId,
                        CategoryMetaItemId = repoCategoryMetaitemId,
                        CategoryName = repoCategoryName,
                        PropertyValueWord = wordValue
                    };

                    dtoPropertyToReturn = dtoProperty;
                }
                else
                {
                    // This placeholder is a repository model, not an
                    // ItemMetaitemRelationPropertyDto, so an as-cast by the caller yields null.
                    dtoPropertyToReturn = new TestSyncLibrary.Repository.Models.MetaItemRelationProperty();
                }
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original stack trace, and Get's handler then logs the
                // same exception a second time.
                Logger.Error(ex);
                throw;
            }

            return dtoPropertyToReturn;
        }

        /// <summary>
        /// With no tenant context every field stays null; Get then still answers 400 for ids of
        /// zero or less without touching a repository, but any other id fails as a 500.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (this.TenantDbContext == null)
            {
                return false;
            }

            _enterprisePerspectiveRepository = new EnterprisePerspectiveRepository(TenantDbContext);
            _metaItemEnterprisePerspectiveRepository = new MetaItemEnterprisePerspectiveRepository(this.TenantDbContext);
            _itemMetaitemRelationPropertyRepository = new ItemMetaitemRelationPropertyRepository(TenantDbContext);
            _itemMetaitemRelationPropertyWordRepository = new ItemMetaitemRelationPropertyWordRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _itemWordRepository = new ItemWordRepository(TenantDbContext);
            return true;
        }

        /// <summary>
        /// Returns the first word the item word repository gives for the item and purpose, or null
        /// when it returns none.
        /// </summary>
        public ItemWord GetItemWord(int itemId, WordPurpose wordPurpose)
        {
            return _itemWordRepository.GetWordByItemAndPurposeFilterDeleted(itemId, (int)wordPurpose).FirstOrDefault();
        }
        /// <summary>
        /// Sets 400 with the generic message first, then switches to the not-found message for a
        /// bad id; for example Id -3 fails without a query. On success the 400 code is left for Get
        /// to overwrite.
        /// </summary>
        private bool ValidateGetRequest(WrapperItemMetaitemRelationPropertyRequest request, WrapperItemMetaitemRelationPropertyResponse response)
        {
            response.StatusCode = "400";
            response.StatusMessage = Resource.InvalidRequestMessage;

            if (request.Id <= 0 || _itemMetaitemRelationPropertyRepository.GetById(request.Id) == null)
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, request.Id);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both outputs are set together: for example HostEnterpriseId 7 with PerspectiveId 4 gives
        /// 7 and 4, but a null PerspectiveId or HostEnterpriseId 0 leaves 0 and null.
        /// </summary>
        private void GetEnterprisePerspectiveId(int? metaItemId, out int enterpriseId, out int? perspectiveId)
        {
            enterpriseId = 0;
            perspectiveId = null;
            if (metaItemId != null)
            {
                // Only the first enterprise perspective link of the meta item is used.
                var repoMetaItemEP = _metaItemEnterprisePerspectiveRepository.GetEnterprisePerspectiveByMetaItem((int)metaItemId).FirstOrDefault();
                if (repoMetaItemEP != null)
                {
                    var repoEnterprisePerspective = _enterprisePerspectiveRepository.GetById(repoMetaItemEP.EnterprisePerspectiveId);
                    if (repoEnterprisePerspective != null && repoEnterprisePerspective.HostEnterpriseId > 0)
                    {
                        if (repoEnterprisePerspective.PerspectiveId != null)
                        {
                            perspectiveId = repoEnterprisePerspective.PerspectiveId;
                            enterpriseId = repoEnterprisePerspective.HostEnterpriseId;
                        }
                    }
                }
            }
        }
    }
}
