/*
 * Serves meta-item relations: it looks them up, shapes them into DTOs or entity-relationship
 * diagram nodes and links, creates them, soft-deletes them, and copies them from one meta-item to
 * another. Almost every entry point first passes ids through GetMetaitemId, so a cloned meta-item
 * is always handled as its clone source. Relation rows from the repository go through
 * MapMetaItemRelations. That method resolves names, perspectives and enterprises by looking up
 * word, perspective and enterprise records in batches. The public Get, Post and Delete methods
 * share one pattern: validate (status 400 on failure), run the work (200 on success), and turn any
 * exception into a 500 with the exception message. The ER variant instead puts the exception
 * message after the invalid-request text.
 */
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.MetaItemRelationPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using EvvevanLanguage = TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.MetaItemRelationActions;

public class MetaItemRelationAction : AbstractAction
{
    /// <summary>
    /// Repositories are built over the tenant database in InitializeRepositories, which the
    /// constructor calls, so every method here assumes they were set there.
    /// </summary>
    private MetaItemRelationRepository _metaItemRelationRepository;
    private MetaItemRelationPropertyRepository _metaItemRelationPropertyRepository;
    private ItemRelationRepository _itemRelationRepository;
    private MetaItemRepository _metaItemRepository;
    private MetaItemPropertyRepository _metaItemPropertyRepository;
    private MetaItemWordRepository _metaItemWordRepository;
    private WordRepository _wordRepository;
    private EnterpriseRepository _enterpriseRepository;
    private PerspectiveRepository _perspectiveRepository;
    /// <summary>
    /// Used only when copying relations, to copy each source relation's properties onto the newly
    /// added relation.
    /// </summary>
    MetaItemRelationPropertyAction metaItemRelationPropertyAction;

    public MetaItemRelationAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase)
        : base(TenantDbContext, MongoDatabase)
    {
        // With a null tenant context, InitializeRepositories returns early and every repository
        // field stays null.
        InitializeRepositories();
    }

    public MetaItemRelationsResponse Get(MetaItemRelationRequest request)
    {
        MetaItemRelationsResponse response = new MetaItemRelationsResponse();
        try
        {
            if (ValidateGetRequest(request, response))
            {
                List<MetaItemRelation> repoMetaItemRelations = new List<MetaItemRelation>();
                // Relations are searched in both directions, so a relation stored as B→A is
                // returned for a request of A→B as well; the second call appends to the same list.
                GetMetaItemRelations(request.FromMetaItemId, request.ToMetaItemId, repoMetaItemRelations);
                GetMetaItemRelations(request.ToMetaItemId, request.FromMetaItemId, repoMetaItemRelations);
                response.MetaItemRelations = MapMetaItemRelations(repoMetaItemRelations);
                response.StatusCode = "200";
            }
            else
            {
                response.StatusCode = "400";
                response.StatusMessage = EvvevanLanguage.Resource.InvalidRequestMessage;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            response.StatusCode = "500";
            response.StatusMessage = EvvevanLanguage.Resource.ResponseWithErrorMessage + ex.Message;
        }
        return response;
    }

    public MetaItemRelationsResponse Get(MetaItemRelationListByIdRequest request)
    {
        MetaItemRelationsResponse response = new MetaItemRelationsResponse();
        try
        {
            if (ValidateGetListRequest(request, response))
            {
                List<MetaItemRelation> repoMetaItemRelations = new List<MetaItemRelation>();
                // The requested id is resolved to its clone source, so a cloned item lists the
                // relations of the item it was cloned from.
                int metaItemId = GetMetaitemId(request.Id);                
                repoMetaItemRelations.AddRange(_metaItemRelationRepository.GetMetaItemRelationsByMetaItemId(metaItemId).ToList());
                IList<MetaItemRelationDto> Dtorelations = MapMetaItemRelations(repoMetaItemRelations);

                foreach (MetaItemRelationDto relationObj in Dtorelations)
                {
                    int fromMeraitemId = relationObj.FromMetaItemId;
                    string? fromMetaitemName = relationObj.FromMetaItemName;
                    string? fromPerspective = relationObj.FromPerspectiveName;
                    string? fromEnterprise = relationObj.FromEnterpriseName;

                    // Orients each DTO so the requested item is always on the From side: when it
                    // is the To end, the names, perspective names and enterprise names of the two
                    // ends are swapped. For example, a relation 9→5 requested for item 5 is shown
                    // as 5→9. Only the id and name fields listed here are swapped.
                    if (relationObj.ToMetaItemId == metaItemId)
                    {
                        relationObj.FromMetaItemId = relationObj.ToMetaItemId;
                        relationObj.FromMetaItemName = relationObj.ToMetaItemName;
                        relationObj.FromPerspectiveName = relationObj.ToPerspectiveName;
                        relationObj.FromEnterpriseName = relationObj.ToEnterpriseName;

                        relationObj.ToMetaItemId = fromMeraitemId;
                        relationObj.ToMetaItemName = fromMetaitemName;
                        relationObj.ToPerspectiveName = fromPerspective;
                        relationObj.ToEnterpriseName = fromEnterprise;

                    }
                }

                // Sorted by the other end's name, which after the swap is always the To side.
                response.MetaItemRelations = Dtorelations.OrderBy(obj => obj.ToMetaItemName).ToList();
                response.StatusCode = "200";        
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            response.StatusCode = "500";
            response.StatusMessage = EvvevanLanguage.Resource.ResponseWithErrorMessage + ex.Message;
        }
        return response;

    }

    /// <summary>
    /// Builds a diagram model: one TableDto per related meta-item, with its property names as
    /// columns, and one RelationDto per relation linking table names. Unlike the other Get
    /// overloads, it sets no status code, and errors are not logged.
    /// </summary>
    public MetaItemRelationsERResponse Get(MetaItemRelationsERByIdRequest request)
    {
        MetaItemRelationsERResponse response = new MetaItemRelationsERResponse();
        IList<TableDto> tables = new List<TableDto>();
        IList<RelationDto> relations = new List<RelationDto>();
        try
        {

            List<MetaItemRelation> repoMetaItemRelations = new List<MetaItemRelation>();
            int metaItemId = GetMetaitemId(request.Id);
            repoMetaItemRelations.AddRange(_metaItemRelationRepository.GetMetaItemRelationsByMetaItemId2(metaItemId, true).ToList());
            // Gathers both ends of every relation and removes duplicates, so each meta-item and
            // its properties are loaded once.
            List<int> relatedMetaItemIds = repoMetaItemRelations.Select(obj => obj.FromMetaItemId).Distinct().ToList();
            relatedMetaItemIds.AddRange(repoMetaItemRelations.Select(obj => obj.ToMetaItemId).Distinct());
            relatedMetaItemIds = relatedMetaItemIds.Distinct().ToList();

            // With no relations the item still gets its own table, so its id is the only one
            // loaded.
            if (!relatedMetaItemIds.Any())
            {
                relatedMetaItemIds.Add(metaItemId);
            }

            IEnumerable<MetaItem> metaitemList = _metaItemRepository.GetMetaItemsByIds(relatedMetaItemIds);
            IEnumerable<MetaItemProperty> propertyList = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItem(relatedMetaItemIds);

            List<int> wordIds = new List<int>();

            // Word ids are collected for the item's own words and its perspective and enterprise
            // words, then for property words that have an id. Duplicates are not removed here.
            foreach (MetaItem obj in metaitemList)
            {
                foreach (MetaItemWord word in obj.Words)
                {
                    wordIds.Add(word.WordId);
                }
                foreach (PerspectiveWord perspectiveWord in obj.PerspectiveWords)
                {
                    wordIds.Add(perspectiveWord.WordId);
                }
                foreach (EnterpriseWord enterpriseWord in obj.EnterpriseWords)
                {
                    wordIds.Add(enterpriseWord.WordId);
                }
            }
            
            foreach (MetaItemProperty obj in propertyList)
            {
                foreach (MetaItemPropertyWord word in obj.Words)
                {
                    if (word.WordId.HasValue)
                    {
                        wordIds.Add(word.WordId.Value);
                    }
                }
            }

            List<int> list = new List<int>();
            List<Word> words = new List<Word>();
            // Words are fetched in batches of at most 999 ids per repository call. For example,
            // 2500 ids give calls at offsets 0, 999 and 1998 with 999, 999 and 502 ids.
            int maxListCount = 999;
            for (int i = 0; i < wordIds.Count; i += maxListCount)
            {
                list = wordIds.Skip(i).Take(maxListCount).ToList();
                var taskResult = _wordRepository.GetAllWords(list);
                words.AddRange(taskResult);
            }

            // Without relations only the single table is produced and the link list stays empty.
            if (!repoMetaItemRelations.Any())
            {
                AddTableDtoFromMetaItem(metaItemId, words, propertyList, metaitemList, tables);
            }
            else
            {
                foreach (MetaItemRelation obj in repoMetaItemRelations)
                {
                    // AddTableDtoFromMetaItem adds each table only once, so an item that appears
                    // in many relations still gives one node, while every relation still adds its
                    // own link.
                    string fromTableName = AddTableDtoFromMetaItem(obj.FromMetaItemId, words, propertyList, metaitemList, tables);
                    string toTableName = AddTableDtoFromMetaItem(obj.ToMetaItemId, words, propertyList, metaitemList, tables);
                    relations.Add(new RelationDto()
                    {
                        from = fromTableName,
                        to = toTableName,
                        text = string.Empty,
                        toText = string.Empty
                    });
                }
            }
            
            response.nodeDataArray = tables.ToList();
            response.linkDataArray = relations.ToList();
        }
        catch (Exception ex)
        {
            response.StatusMessage = EvvevanLanguage.Resource.InvalidRequestMessage + ex.Message;
        }
        return response;

    }

    /// <summary>
    /// Looks up the meta-item in the preloaded list and names its table after the word of its last
    /// Words entry, whatever that word's purpose. It returns that name, or an empty string when the
    /// item or word is not in the preloaded data. Tables are keyed by that name, so two items with
    /// the same name share one node and only the first one's columns are kept.
    /// </summary>
    private string AddTableDtoFromMetaItem(int metaItemId, List<Word> wordList, IEnumerable<MetaItemProperty> propertyList, IEnumerable<MetaItem> metaItemList, IList<TableDto> Tables)
    {
        int lastMetaItemId = metaItemId;
        string fromTableName = string.Empty;
        MetaItem? fromTable = metaItemList.FirstOrDefault(obj => obj.Id == lastMetaItemId);
        if (fromTable != null)
        {
            Word? fromTableName2Obj = wordList.FirstOrDefault(obj => obj.Id == fromTable.Words.LastOrDefault().WordId);
            if (fromTableName2Obj != null)
            {
                // A first sighting builds the table with columns; later sightings only return the
                // existing key.
                if (!Tables.Any(obj => obj.key == fromTableName2Obj.Value))
                {
                    fromTableName = fromTableName2Obj.Value;
                    TableDto fromTableDto = new TableDto()
                    {
                        key = fromTableName2Obj.Value,
                        items = new List<ColumnDto>()
                    };
                    foreach (MetaItemProperty property in propertyList.Where(obj => obj.MetaItemId == fromTable.Id).ToList())
                    {
                        // Each column name is the word of the property's last Name-purpose word;
                        // properties without such a word in the preloaded list are left out.
                        Word? propertyName = wordList.FirstOrDefault(w => w.Id == property.Words.LastOrDefault(w => w.WordPurpose == (int)WordPurpose.Name)?.WordId);
                        if (propertyName != null)
                        {
                            // Every column gets the same fixed styling and is never marked as a
                            // key.
                            fromTableDto.items.Add(new ColumnDto()
                            {
                                name = propertyName.Value,
                                color = "bluegrad",
                                figure = "Decision",
                                isKey = "false"
                            });
                        }

                    }
                    Tables.Add(fromTableDto);
                }
                else
                {
                    fromTableName = fromTableName2Obj.Value;
                }
            }
        }

        return fromTableName;
    }

    /// <summary>
    /// Returns every relation in the repository, mapped without any validation of the request.
    /// </summary>
    public MetaItemRelationsResponse Get(AllMetaItemRelationListRequest request)
    {
        MetaItemRelationsResponse response = new MetaItemRelationsResponse();
        try
        {
            List<MetaItemRelation> repoMetaItemRelations = new List<MetaItemRelation>();
            repoMetaItemRelations.AddRange(_metaItemRelationRepository.GetAllMetaItemRelations().ToList());
            response.MetaItemRelations = MapMetaItemRelations(repoMetaItemRelations);
            response.StatusCode = "200";

        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            response.StatusCode = "500";
            response.StatusMessage = EvvevanLanguage.Resource.ResponseWithErrorMessage + ex.Message;
        }
        return response;
    }

    public MetaItemRelationsCRUDResponse Post(MetaItemRelationRequest request)
    {
        MetaItemRelationsCRUDResponse response = new MetaItemRelationsCRUDResponse();
        try
        {
            if (ValidatePostRequest(request, response))
            {
                // Assigned inside the transaction lambda; the captured local is what the Id is
                // read from afterwards.
                MetaItemRelation? repoMetaItemRelation = new MetaItemRelation();

                TenantDbContext.RunInTransaction(() =>
                {

                    // PrepareMetaitemRelation resolves both ids to their clone sources and always
                    // marks relations made here as primary with a Created status.
                    repoMetaItemRelation = PrepareMetaitemRelation(request.FromMetaItemId, request.ToMetaItemId, true);
                    _metaItemRelationRepository.Add(repoMetaItemRelation);
                });
                response.Id = repoMetaItemRelation.Id;
                response.StatusCode = "200";
                response.StatusMessage = EvvevanLanguage.Resource.MetaItemRelationCreatedSuccessMessage;
            }

        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            response.StatusCode = "500";
            response.StatusMessage = EvvevanLanguage.Resource.ResponseWithErrorMessage + ex.Message;
        }
        return response;
    }

    /// <summary>
    /// A soft delete: the row is kept and a Deleted entry is added to its status JSON.
    /// </summary>
    public MetaItemRelationsCRUDResponse Delete(MetaItemRelationDeleteRequest request)
    {
        MetaItemRelationsCRUDResponse response = new MetaItemRelationsCRUDResponse();
        try
        {
            if (ValidateDeleteRequest(request, response))
            {
                MetaItemRelation metaItemRelation = _metaItemRelationRepository.GetById(request.Id);
                // The new status JSON is built from the current status before the transaction, so
                // only the assignment and update run inside it.
                String metaitemRelationStatus = AppendAndGetEntityStatusJson(EntityStatus.Deleted, metaItemRelation.Status);
                TenantDbContext.RunInTransaction(() =>
                {
                    metaItemRelation.Status = metaitemRelationStatus;
                    _metaItemRelationRepository.Update(metaItemRelation);
                });
                response.StatusCode = "200";
                response.StatusMessage = EvvevanLanguage.Resource.MetaItemRelationDeletedSuccessMessage;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            response.StatusCode = "500";
            response.StatusMessage = EvvevanLanguage.Resource.ResponseWithErrorMessage + ex.Message;
        }
        return response;
    }

    private bool InitializeRepositories()
    {
        if (TenantDbContext == null)
        {
            return false;
        }
        _metaItemRelationRepository = new MetaItemRelationRepository(TenantDbContext);
        _metaItemRelationPropertyRepository = new MetaItemRelationPropertyRepository(TenantDbContext);
        _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
        _metaItemRepository = new MetaItemRepository(TenantDbContext);
        _metaItemWordRepository = new MetaItemWordRepository(TenantDbContext);
        _metaItemPropertyRepository = new MetaItemPropertyRepository(TenantDbContext);
        _wordRepository = new WordRepository(TenantDbContext);
        _enterpriseRepository = new EnterpriseRepository(TenantDbContext);
        _perspectiveRepository = new PerspectiveRepository(TenantDbContext);
        metaItemRelationPropertyAction = new MetaItemRelationPropertyAction(TenantDbContext, MongoDatabase);

        return true;
    }

    /// <summary>
    /// Turns relation rows into DTOs and needs each row's FromMetaItem and ToMetaItem to be loaded
    /// with their Words. An empty input returns an empty list before any lookup. Ids in the DTO
    /// stay the relation's own ends, while names, perspectives and enterprises come from the clone
    /// source when an end is cloned.
    /// </summary>
    public IList<MetaItemRelationDto> MapMetaItemRelations(IList<MetaItemRelation> repoMetaItemRelations)
    {
        IList<MetaItemRelationDto> dtoMetaItemRelations = new List<MetaItemRelationDto>();
        try
        {
            if (repoMetaItemRelations.Count == 0)
            {
                return dtoMetaItemRelations;
            }
            // Enterprise and perspective ids are taken from the relations' loaded items and looked
            // up in one call each, instead of one call per relation.
            List<int> enterpriseIds = repoMetaItemRelations.Where(obj => obj.ToMetaItem != null).Select(obj => obj.ToMetaItem.HostEnterpriseId).Distinct().ToList();
            enterpriseIds.AddRange(repoMetaItemRelations.Where(obj => obj.FromMetaItem != null).Select(obj => obj.FromMetaItem.HostEnterpriseId));
            enterpriseIds = enterpriseIds.Distinct().ToList();

            List<int> perspectiveIds = repoMetaItemRelations.Where(obj => obj.ToMetaItem != null).Select(obj => obj.ToMetaItem.PerspectiveId).Distinct().ToList();
            perspectiveIds.AddRange(repoMetaItemRelations.Where(obj => obj.FromMetaItem != null).Select(obj => obj.FromMetaItem.PerspectiveId));
            perspectiveIds = perspectiveIds.Distinct().ToList();

            IEnumerable<EnterpriseWord> enterpriseWords = _enterpriseRepository.GetEnterprisesByIds(enterpriseIds);
            IEnumerable<PerspectiveWord> perspectiveWords = _perspectiveRepository.GetPerspectivesByIds(perspectiveIds);

            List<int> wordIds = new List<int>();

            foreach (MetaItemRelation repoMetaItemRelation in repoMetaItemRelations)
            {
                foreach (MetaItemWord word in repoMetaItemRelation.FromMetaItem.Words)
                {
                    wordIds.Add(word.WordId);
                }

                foreach (MetaItemWord word in repoMetaItemRelation.ToMetaItem.Words)
                {
                    wordIds.Add(word.WordId);
                }
            }

            List<int> list = new List<int>();
            List<Word> words = new List<Word>();
            int maxListCount = 999;
            // Same 999-id batching as the ER method: ceil(count / 999) repository calls.
            for (int i = 0; i < wordIds.Count; i += maxListCount)
            {
                list = wordIds.Skip(i).Take(maxListCount).ToList();
                var taskResult = _wordRepository.GetAllWords(list);
                words.AddRange(taskResult);
            }

            foreach (MetaItemRelation repoMetaItemRelation in repoMetaItemRelations)
            {
                MetaItem actualFromMetaItem = repoMetaItemRelation.FromMetaItem;                
                // For a cloned end, the clone source is loaded and its words are appended to the
                // shared list, so the name lookup below can find them.
                if (repoMetaItemRelation.FromMetaItem.ClonedMetaItemId != null && repoMetaItemRelation.FromMetaItem.ClonedMetaItemId > 0)
                {
                    actualFromMetaItem = _metaItemRepository.GetMetaItems(new List<int> { repoMetaItemRelation.FromMetaItem.ClonedMetaItemId.Value}, true, false, 0).FirstOrDefault();
                    words.AddRange(GetMetaItemWordList(new List<MetaItem> { actualFromMetaItem }));
                }               
                MetaItem actualToMetaItem = repoMetaItemRelation.ToMetaItem;
                if (repoMetaItemRelation.ToMetaItem.ClonedMetaItemId != null && repoMetaItemRelation.ToMetaItem.ClonedMetaItemId > 0)
                {
                    actualToMetaItem = _metaItemRepository.GetMetaItems(new List<int> { repoMetaItemRelation.ToMetaItem.ClonedMetaItemId.Value}, true, false, 0).FirstOrDefault();
                    words.AddRange(GetMetaItemWordList(new List<MetaItem> { actualToMetaItem }));
                }
                // Uses the first Name-purpose word; an end without one gets an empty name.
                MetaItemWord? fromNameWord = actualFromMetaItem.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                string? FromMetaItemName = fromNameWord != null ? words.FirstOrDefault(obj => obj.Id == fromNameWord.WordId).Value : string.Empty;
                MetaItemWord? toNameWord = actualToMetaItem.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                string? ToMetaItemName = toNameWord != null ? words.FirstOrDefault(obj => obj.Id == toNameWord.WordId).Value : string.Empty;
                string? ToPerspectiveName = string.Empty;
                // Perspective and enterprise names come only from the records fetched above, which
                // were keyed on the relation's loaded items. If an end resolves to a clone source
                // whose perspective or enterprise is not among them, or has an id of 0 or less,
                // the name stays empty.
                if(actualToMetaItem.PerspectiveId > 0)
                {
                    PerspectiveWord? word = perspectiveWords.FirstOrDefault(obj => obj.PerspectiveId == actualToMetaItem.PerspectiveId);
                    if(word != null)
                    {
                        ToPerspectiveName = word.Word.Value;
                    }
                }
                string? ToEnterpriseName = string.Empty;
                if (actualToMetaItem.HostEnterpriseId > 0)
                {
                    EnterpriseWord? word = enterpriseWords.FirstOrDefault(obj => obj.EnterpriseId == actualToMetaItem.HostEnterpriseId);
                    if (word != null)
                    {
                        ToEnterpriseName = word.Word.Value;
                    }
                }
                string? FromPerspectiveName = string.Empty;
                if (actualFromMetaItem.PerspectiveId > 0)
                {
                    PerspectiveWord? word = perspectiveWords.FirstOrDefault(obj => obj.PerspectiveId == actualFromMetaItem.PerspectiveId);
                    if (word != null)
                    {
                        FromPerspectiveName = word.Word.Value;
                    }
                }
                string? FromEnterpriseName = string.Empty;
                if (actualFromMetaItem.HostEnterpriseId > 0)
                {
                    EnterpriseWord? word = enterpriseWords.FirstOrDefault(obj => obj.EnterpriseId == actualFromMetaItem.HostEnterpriseId);
                    if (word != null)
                    {
                        FromEnterpriseName = word.Word.Value;
                    }
                }

                MetaItemRelationDto dtoMetaItemRelation = new MetaItemRelationDto()
                {
                    Id = repoMetaItemRelation.Id,
                    FromMetaItemId = repoMetaItemRelation.FromMetaItemId,
                    ToMetaItemId = repoMetaItemRelation.ToMetaItemId,
                    IsPrimary = repoMetaItemRelation.IsPrimary,
                    FromMetaItemName = FromMetaItemName,
                    ToMetaItemName = ToMetaItemName,
                    ToPerspectiveId = actualToMetaItem.PerspectiveId,
                    ToPerspectiveName = ToPerspectiveName,
                    ToEnterpriseId = actualToMetaItem.HostEnterpriseId,
                    ToEnterpriseName = ToEnterpriseName,
                    FromPerspectiveName = FromPerspectiveName,
                    FromEnterpriseName = FromEnterpriseName,
                    Status = GetDtoListObject<StatusDto>(repoMetaItemRelation.Status),
                    DomainRelationship = "Needs to be implement",
                };
                dtoMetaItemRelations.Add(dtoMetaItemRelation);
            }
        }
        catch (Exception)
        {
            throw;
        }
        return dtoMetaItemRelations;
    }

    /// <summary>
    /// Collects the word ids of the given meta-items and fetches the words in batches of at most
    /// 999 ids.
    /// </summary>
    private List<Word> GetMetaItemWordList(List<MetaItem> repoMetaItems)
    {
        List<int> wordIds = new List<int>();
        List<int> list = new List<int>();
        List<Word> words = new List<Word>();

        foreach (MetaItem metaitem in repoMetaItems)
        {
            foreach (MetaItemWord word in metaitem.Words)
            {
                wordIds.Add(word.WordId);
            }
        }

        int maxListCount = 999;
        for (int i = 0; i < wordIds.Count; i += maxListCount)
        {
            list = wordIds.Skip(i).Take(maxListCount).ToList();
            var taskResult = _wordRepository.GetAllWords(list);
            words.AddRange(taskResult);
        }
        return words;
    }

    /// <summary>
    /// Resolves the id to its clone source and returns that item's Name word value.
    /// </summary>
    private string GetMetaItemName(int metaItemId)
    {
        metaItemId = GetMetaitemId(metaItemId);
        return GetMetaItemWordValue(metaItemId, WordPurpose.Name, _metaItemWordRepository, _wordRepository, _metaItemRepository);
    }

    /// <summary>
    /// Both ends are resolved to clone sources, so a stored relation never points at a clone that
    /// has a positive ClonedMetaItemId. The status starts as a Created entry.
    /// </summary>
    private MetaItemRelation PrepareMetaitemRelation(int FromMetaitemId, int ToMetaitemId, Boolean isRelationPrimary)
    {
        FromMetaitemId = GetMetaitemId(FromMetaitemId);
        ToMetaitemId = GetMetaitemId(ToMetaitemId);
        return new MetaItemRelation()
        {
            FromMetaItemId = FromMetaitemId,
            ToMetaItemId = ToMetaitemId,
            IsPrimary = isRelationPrimary,
            Status = GetEntityStatusJson(EntityStatus.Created)
        };
    }

    /// <summary>
    /// Resolves one level of cloning: item 12 with ClonedMetaItemId 5 gives 5, while an item whose
    /// ClonedMetaItemId is null or 0, or an id not found, gives the input back unchanged.
    /// </summary>
    private int GetMetaitemId(int metaItemId)
    {
        int? clonedId = _metaItemRepository.GetById(metaItemId)?.ClonedMetaItemId;
        if (clonedId.HasValue && clonedId.Value > 0)
        {
            return clonedId.Value;
        }

        return metaItemId;
    }

    /// <summary>
    /// Resolves both ids and appends the relations found from the first to the second to the
    /// caller's list.
    /// </summary>
    private void GetMetaItemRelations(int fromMetaItemId, int toMetaItemId, List<MetaItemRelation> repoMetaItemRelations)
    {
        fromMetaItemId = GetMetaitemId(fromMetaItemId);
        toMetaItemId = GetMetaitemId(toMetaItemId);
        repoMetaItemRelations.AddRange(_metaItemRelationRepository.GetMetaItemRelationsByFromAndToMetaItemId(fromMetaItemId, toMetaItemId).ToList());
    }

    /// <summary>
    /// Resolves the id and appends every relation the repository returns for that item.
    /// </summary>
    private void GetMetaItemRelations(int metaItemId, List<MetaItemRelation> repoMetaItemRelations)
    {
        metaItemId = GetMetaitemId(metaItemId);
        repoMetaItemRelations.AddRange(_metaItemRelationRepository.GetMetaItemRelationsByMetaItemId(metaItemId).ToList());
    }

    /// <summary>
    /// Rejects outright only when both ids are 0 or less; a single such id falls through to the
    /// existence check and fails there. Existence is checked on the ids as given, not on their
    /// clone sources. On success StatusCode is cleared to null, and the caller sets the final
    /// status.
    /// </summary>
    private bool ValidateRequest(int fromMetaItemId, int toMetaItemId, AbstractResponse response)
    {
        response.StatusCode = "400";
        if (fromMetaItemId <= 0 && toMetaItemId <= 0)
        {
            response.StatusMessage = EvvevanLanguage.Resource.InvalidRequestMessage;
            return false;
        }

        IFieldPredicate fromMetaItemPredicate = Predicates.Field<MetaItem>(m => m.Id, Operator.Eq, fromMetaItemId);
        IFieldPredicate toMetaItemPredicate = Predicates.Field<MetaItem>(m => m.Id, Operator.Eq, toMetaItemId);
        // The not-found message is set before the check, so it is already in place when either
        // item is missing.
        response.StatusMessage = string.Format(EvvevanLanguage.Resource.RecordNotFound, "MetaItem");

        if (!_metaItemRepository.Exists(fromMetaItemPredicate) || !_metaItemRepository.Exists(toMetaItemPredicate))
        {
            return false;
        }
        response.StatusCode = null;

        return true;
    }


    /// <summary>
    /// Fails when IsRelationExists returns true, which happens when no relation links the two
    /// resolved ids.
    /// </summary>
    private bool ValidateGetRequest(MetaItemRelationRequest request, MetaItemRelationsResponse response)
    {
        response.StatusCode = "400";
        if (!ValidateRequest(request.FromMetaItemId, request.ToMetaItemId, response))
        {
            return false;
        }

        if (IsRelationExists(request.FromMetaItemId, request.ToMetaItemId))
        {
            response.StatusMessage = EvvevanLanguage.Resource.RecordNotFound;
            return false;
        }
        response.StatusCode = null;
        return true;
    }

    private bool ValidateGetListRequest(MetaItemRelationListByIdRequest request, MetaItemRelationsResponse response)
    {
        response.StatusCode = "400";
        if (request.Id <= 0)
        {
            response.StatusMessage = EvvevanLanguage.Resource.InvalidRequestMessage;
            return false;
        }

        IFieldPredicate fromMetaItemPredicate = Predicates.Field<MetaItem>(m => m.Id, Operator.Eq, request.Id);

        // Unlike the pair validation, only the id as given is checked, not its clone source.
        if (!_metaItemRepository.Exists(fromMetaItemPredicate))
        {
            response.StatusMessage = string.Format(EvvevanLanguage.Resource.RecordNotFound, "MetaItem");
            return false;
        }
        response.StatusCode = null;

        return true;
    }

    private bool ValidatePostRequest(MetaItemRelationRequest request, MetaItemRelationsCRUDResponse response)
    {
        response.StatusCode = "400";
        if (!ValidateRequest(request.FromMetaItemId, request.ToMetaItemId, response))
        {
            return false;
        }

        // Fails when IsRelationExists returns false, which happens when a relation already links
        // the resolved ids. This prevents duplicates in the stored direction.
        if (!IsRelationExists(request.FromMetaItemId, request.ToMetaItemId))
        {
            response.StatusCode = "400";
            response.StatusMessage = EvvevanLanguage.Resource.RelationAlreadyExists;
            return false;
        }
        response.StatusCode = null;
        return true;
    }

    /// <summary>
    /// Blocks deleting a relation that is missing, that is still referenced by item relations, or
    /// that still has relation properties. The StatusCode is left untouched on failure.
    /// </summary>
    private bool ValidateDeleteRequest(MetaItemRelationDeleteRequest request, MetaItemRelationsCRUDResponse response)
    {
        if (request.Id <= 0)
        {
            response.StatusMessage = EvvevanLanguage.Resource.InvalidRequestMessage;
            return false;
        }

        IFieldPredicate fromMetaItemRelationPredicate = Predicates.Field<MetaItemRelation>(m => m.Id, Operator.Eq, request.Id);
        if (!_metaItemRelationRepository.Exists(fromMetaItemRelationPredicate))
        {
            response.StatusMessage = string.Format(EvvevanLanguage.Resource.RecordNotFound, "MetaItemRelation");
            return false;
        }
        if (_itemRelationRepository.GetItemRelationsByMetaItemRelationId(request.Id).Count() > 0)
        {
            response.StatusMessage = string.Format(EvvevanLanguage.Resource.MetaItemRelationIsInUse, "MetaItemRelation");
            return false;
        }
        if (_metaItemRelationPropertyRepository.GetMetaItemRelationProperty(request.Id).Any())
        {
            response.StatusMessage = string.Format(EvvevanLanguage.Resource.MetaItemRelationIsInUse, CommonActions.SystemMetaItems.MetaItemRelationProperty);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Resolves both ids and returns false when the repository finds a relation between them, and
    /// true when it finds none.
    /// </summary>
    private bool IsRelationExists(int FromMetaItemId, int ToMetaItemId)
    {
        FromMetaItemId = GetMetaitemId(FromMetaItemId);
        ToMetaItemId = GetMetaitemId(ToMetaItemId);
        if (_metaItemRelationRepository.GetMetaItemRelationsByMetaItemIds(FromMetaItemId, ToMetaItemId).Any())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Copies every relation of the copied item's clone source onto the new item: the end equal to
    /// the copied id is replaced with the new id, and a self-relation has both ends replaced.
    /// IsPrimary is kept, the status starts fresh as Created, and the new item is itself resolved
    /// to its clone source by PrepareMetaitemRelation.
    /// </summary>
    public void CopyMetaitemRelationsWithProperties(int newMetaItemId, int CopiedMetaItemId)
    {
        List<MetaItemRelation> repoMetaItemRelations = new List<MetaItemRelation>();
        // Relations are looked up under the copied item's clone source, and the matching below
        // compares against that same resolved id.
        GetMetaItemRelations(CopiedMetaItemId, repoMetaItemRelations);
        CopiedMetaItemId = GetMetaitemId(CopiedMetaItemId);
        foreach (var item in repoMetaItemRelations)
        {
            MetaItemRelation repoMetaItemRelation = new MetaItemRelation();
            if (item.FromMetaItemId.Equals(CopiedMetaItemId) && item.ToMetaItemId.Equals(CopiedMetaItemId))
                repoMetaItemRelation = PrepareMetaitemRelation(newMetaItemId, newMetaItemId, item.IsPrimary);
            else if (item.FromMetaItemId.Equals(CopiedMetaItemId))
                repoMetaItemRelation = PrepareMetaitemRelation(newMetaItemId, item.ToMetaItemId, item.IsPrimary);
            else if (item.ToMetaItemId.Equals(CopiedMetaItemId))
                repoMetaItemRelation = PrepareMetaitemRelation(item.FromMetaItemId, newMetaItemId, item.IsPrimary);
            _metaItemRelationRepository.Add(repoMetaItemRelation);
            // Properties are copied from the source relation only after the add has produced a
            // positive id.
            if (repoMetaItemRelation.Id > 0)
                metaItemRelationPropertyAction.CopyMetaItemRelationProperties(repoMetaItemRelation.Id, item.Id);
        }
    }
}
