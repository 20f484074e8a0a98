/*
 * Serves enterprise reads and writes for one tenant database. The request handlers validate input,
 * call repositories built in the constructor, and report the outcome in a response object,
 * catching exceptions instead of passing them on. An enterprise row holds only a status list and a
 * style. Its name, short name, description and display name are separate word records, linked
 * through enterprise-word rows tagged with a purpose, so reads gather those words and edits add or
 * supersede links. Deletion appends a status entry instead of removing the row, and several checks
 * skip entries whose status list holds a deleted flag. Multi-step writes run inside the tenant
 * context's RunInTransaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Cache;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.EnterpriseActions
{
    /// <summary>
    /// The request handlers share one pattern. A validator first sets a failure code and message on
    /// the response, and on success clears the code so the handler can write its own. Any exception
    /// is logged and turned into the Error code, with the exception text appended to a fixed
    /// message.
    /// </summary>
    public class EnterpriseAction : AbstractAction
    {
        /// <summary>
        /// Repositories over the tenant context. InitializeRepositories creates them all together,
        /// and they stay null when no context is supplied.
        /// </summary>
        private EnterpriseRepository _enterpriseRepository;
        private EnterpriseWordRepository _enterpriseWordRepository;
        private EnterprisePerspectiveRepository _enterprisePerspectiveRepository;
        private PerspectiveWordRepository _perspectiveWordRepository;
        private WordRepository _wordRepository;
        private StyleAction styleAction;
        private PerspectiveRepository _perspectiveRepository;

        /// <summary>
        /// The base stores the context and the Mongo database, which InitializeRepositories then
        /// reads. Its boolean result is not checked here.
        /// </summary>
        public EnterpriseAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        /// <summary>
        /// Returns one mapped enterprise. For a bad or unknown id, the validator's BadRequest code
        /// and message come back and Enterprise stays null.
        /// </summary>
        public EnterpriseResponse Get(EnterpriseRequest request)
        {
            EnterpriseResponse response = new EnterpriseResponse();
            try
            {
                if (ValidateRequest(request.Id, response))
                {
                    var repoEnterprices = _enterpriseRepository.GetEnterprise(request.Id, true).ToList();
                    // MapEnterprises keeps the repository order, so FirstOrDefault takes the first
                    // mapped row for the id, or null when there is none.
                    response.Enterprise = MapEnterprises(repoEnterprices).FirstOrDefault();
                    response.StatusCode = StatusCode.Success;
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        public EnterpriseListResponse Get(EnterpriseListRequest request)
        {
            EnterpriseListResponse response = new EnterpriseListResponse();
            try
            {
                // An OrgId of 1 or less falls back to 0. For example, OrgId 1 queries with 0 and
                // OrgId 7 queries with 7.
                var id = 0;
                if (request.OrgId > 1)
                {
                    id = request.OrgId;
                }
                var repoEnterice = _enterpriseRepository.GetEnterprise(id, true).ToList();
                // With CheckPerspectives set, only rows with a positive PerspectiveId are mapped.
                // The mapped list is then ordered by name.
                response.Enterprises = MapEnterprises(
                    request.CheckPerspectives ? repoEnterice.Where(obj => obj.PerspectiveId > 0).ToList() : repoEnterice).OrderBy(p => p.Name).ToList();
                response.StatusCode = StatusCode.Success;
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        public EnterpriseCRUDResponse Post(EnterprisePostRequest request)
        {
            Enterprise repoEnterprise;
            EnterpriseCRUDResponse response = new EnterpriseCRUDResponse();
            try
            {
                // Before the insert, the only check is name uniqueness. Empty fields are allowed
                // and simply get no word.
                if (ValidateRequest(request, response))
                {
                    repoEnterprise = new Enterprise()
                    {
                        Status = GetEntityStatusJson(EntityStatus.Created)
                    };
                    // The enterprise, its perspective link and its words are grouped in one
                    // RunInTransaction call. The link and the words take their enterprise id from
                    // repoEnterprise.Id as it stands after Add.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _enterpriseRepository.Add(repoEnterprise);
                        // The host link has a null PerspectiveId, so the new enterprise appears in
                        // the enterprise-perspective rows before any perspective is attached. The
                        // perspective menu later drops enterprises whose links carry no
                        // perspective.
                        _enterprisePerspectiveRepository.Add(new EnterprisePerspective()
                        {
                            PerspectiveId = null,
                            HostEnterpriseId = repoEnterprise.Id,
                        });
                        // Each call adds a word only for a non-empty value, so a request that
                        // carries just a name creates a single word link.
                        AddEnterpriseWord(request.Name, repoEnterprise.Id, WordPurpose.Name);
                        AddEnterpriseWord(request.DisplayName, repoEnterprise.Id, WordPurpose.DisplayName);
                        AddEnterpriseWord(request.Description, repoEnterprise.Id, WordPurpose.Description);
                        AddEnterpriseWord(request.ShortName, repoEnterprise.Id, WordPurpose.ShortName);
                    });

                    // A non-positive id after the transaction is reported as code "404", with the
                    // id placed in the message.
                    if (repoEnterprise.Id > 0)
                    {
                        response.StatusMessage = Resource.EnterpriseCreatedSucessfully;
                        response.StatusCode = StatusCode.Success;
                        response.Id = repoEnterprise.Id;
                    }
                    else
                    {
                        response.StatusCode = "404";
                        response.StatusMessage = string.Format(Resource.IdNotFound_ValidationMessage, "Enterprise", repoEnterprise.Id);
                    }
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        public EnterpriseCRUDResponse Put(EnterprisePutRequest request)
        {
            EnterpriseCRUDResponse response = new EnterpriseCRUDResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    // Each field goes through UpdateEnterpriseWord, which only touches purposes
                    // whose stored text differs from the request. The tenant id is used to clear a
                    // cached entry when the name changes.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        UpdateEnterpriseWord(request.Name, request.Id, WordPurpose.Name, request.TenantId);
                        UpdateEnterpriseWord(request.ShortName, request.Id, WordPurpose.ShortName, request.TenantId);
                        UpdateEnterpriseWord(request.Description, request.Id, WordPurpose.Description, request.TenantId);
                        UpdateEnterpriseWord(request.DisplayName, request.Id, WordPurpose.DisplayName, request.TenantId);
                    });
                    response.StatusCode = StatusCode.Success;
                    response.StatusMessage = Resource.EnterpriseUpdatedSuccessMessage;
                    response.Id = request.Id;
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        public EnterpriseCRUDResponse Put(EnterpriseStyleRequest request)
        {
            EnterpriseCRUDResponse response = new EnterpriseCRUDResponse();
            try
            {
                // The validator confirms that the id is positive and that the enterprise exists,
                // so GetById inside the transaction looks up a row already checked.
                if (ValidateRequest(request, response))
                {
                    TenantDbContext.RunInTransaction(() =>
                    {
                        var repoEnterprise = _enterpriseRepository.GetById(request.Id);
                        // The whole Style string is replaced with the request's value; nothing is
                        // merged with the old style.
                        repoEnterprise.Style = request.Style;
                        _enterpriseRepository.Update(repoEnterprise);
                    });
                    response.StatusMessage = Resource.EnterpriseUpdatedSuccessMessage;
                    response.StatusCode = StatusCode.Success;
                    response.Id = request.Id;
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        public EnterpriseCRUDResponse Delete(EnterpriseDeleteRequest request)
        {
            Enterprise repoEnterprise;
            EnterpriseCRUDResponse response = new EnterpriseCRUDResponse();
            try
            {
                // Besides checking the id, the validator refuses deletion while perspectives are
                // attached. When it returns false, its code and message stay on the response.
                if (ValidateDeleteRequest(request.Id, response))
                {
                    repoEnterprise = _enterpriseRepository.GetById(request.Id);
                    // An enterprise that already carries a deleted status entry gets code "300"
                    // instead of a second entry.
                    if (!(GetDtoListObject<StatusDto>(repoEnterprise.Status).Any(w => w.Status.Equals(StatusCode.IsDeleted))))
                    {
                        // The row is kept; a Deleted entry is appended to its existing status
                        // JSON.
                        repoEnterprise.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, repoEnterprise.Status);
                        TenantDbContext.RunInTransaction(() =>
                        {
                            _enterpriseRepository.Update(repoEnterprise);
                        });
                        response.StatusCode = StatusCode.Success;
                        response.Id = request.Id;
                        response.StatusMessage = Resource.EnterpriseDeletedSuccessMessage;
                    }
                    else
                    {
                        response.StatusCode = "300";
                        response.StatusMessage = string.Format(Resource.RecordAlreadyDeleted, "Enterprise");
                    }
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        public EnterpriseNameByItemIdResponse Get(EnterpriseNameByItemId request)
        {
            EnterpriseNameByItemIdResponse response = new EnterpriseNameByItemIdResponse();
            try
            {
                // With an ItemId of zero or less nothing is looked up, and no status code or name
                // is set on the response.
                if (request.ItemId > 0)
                {
                    response.Name = _enterpriseRepository.GetEnterpriseNameByItemId(request.ItemId);
                    response.StatusCode = StatusCode.Success;
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = StatusCode.Error;
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        #region Private Methods

        /// <summary>
        /// Builds every repository, and the StyleAction, on the same tenant context that the
        /// handlers call RunInTransaction on. It returns false, leaving all of them null, when
        /// there is no context.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
            {
                return false;
            }
            _enterpriseRepository = new EnterpriseRepository(TenantDbContext);
            _enterpriseWordRepository = new EnterpriseWordRepository(TenantDbContext);
            _enterprisePerspectiveRepository = new EnterprisePerspectiveRepository(TenantDbContext);
            _perspectiveWordRepository = new PerspectiveWordRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            styleAction = new StyleAction(TenantDbContext, MongoDatabase);
            _perspectiveRepository = new PerspectiveRepository(TenantDbContext);
            return true;
        }

        /// <summary>
        /// The predicate filters on Id alone, so the enterprise's status plays no part in this
        /// check.
        /// </summary>
        public bool IsEnterpriseExists(int enterpriseId)
        {
            var predicate = Predicates.Field<Enterprise>(e => e.Id, Operator.Eq, enterpriseId, false);
            return _enterpriseRepository.Exists(predicate);
        }

        /// <summary>
        /// Each id-based validator starts with BadRequest so that both early returns carry it. On
        /// success it sets the code to null for the caller to fill in.
        /// </summary>
        private bool ValidateRequest(EnterpriseStyleRequest request, EnterpriseCRUDResponse response)
        {
            response.StatusCode = StatusCode.BadRequest;
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsEnterpriseExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Enterprise");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        private bool ValidateRequest(EnterpriseRequest request, EnterpriseCRUDResponse response)
        {
            response.StatusCode = StatusCode.BadRequest;
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsEnterpriseExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Enterprise");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Used by the single-enterprise Get. It runs the same checks as the other id validators
        /// but writes to an EnterpriseResponse.
        /// </summary>
        private bool ValidateRequest(int requestId, EnterpriseResponse response)
        {
            response.StatusCode = StatusCode.BadRequest;
            if (requestId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsEnterpriseExists(requestId))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Enterprise");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Rejects a new name that equals, ignoring case, the current name of any live enterprise.
        /// A match needs four things in order: a Name-purpose link, no deleted flag on the link,
        /// matching word text, and no deleted flag on the owning enterprise. The conditions
        /// short-circuit, so words and enterprises are fetched one at a time, and only for links
        /// that pass the earlier tests.
        /// </summary>
        private bool ValidateRequest(EnterprisePostRequest request, EnterpriseCRUDResponse response)
        {

            response.StatusCode = StatusCode.BadRequest;

            if ((_enterpriseWordRepository.GetAll().Any(w => w.WordPurpose.Equals((int)WordPurpose.Name)
                && !GetDtoListObject<StatusDto>(w.Status).Any(s => s.Status.Equals(StatusCode.IsDeleted))
                && _wordRepository.GetById(w.WordId).Value.ToLower().Equals(request.Name.ToLower())
                && !GetDtoListObject<StatusDto>(_enterpriseRepository.GetById(w.EnterpriseId).Status).Any(s => s.Status.Equals(StatusCode.IsDeleted)))))
            {
                response.StatusMessage = string.Format(Resource.SameName_ValidationMessage, "Enterprise");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        private bool ValidateRequest(EnterprisePutRequest request, EnterpriseCRUDResponse response)
        {
            // The first failing check sets the message. An empty name is rejected before existence
            // is checked. The name check matches creation's, except that links of the enterprise
            // being edited are skipped, so saving an unchanged name passes.
            response.StatusCode = StatusCode.BadRequest;
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else if (string.IsNullOrEmpty(request.Name))
            {
                response.StatusMessage = Resource.RequiredFieldMessage;
                return false;
            }
            else if (!IsEnterpriseExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Enterprise");
                return false;
            }
            else if ((_enterpriseWordRepository.GetAll().Any(w => w.WordPurpose.Equals((int)WordPurpose.Name)
                && !w.EnterpriseId.Equals(request.Id)
                && !GetDtoListObject<StatusDto>(w.Status).Any(s => s.Status.Equals(StatusCode.IsDeleted))
                && _wordRepository.GetById(w.WordId).Value.ToLower().Equals(request.Name.ToLower())
                && !GetDtoListObject<StatusDto>(_enterpriseRepository.GetById(w.EnterpriseId).Status).Any(s => s.Status.Equals(StatusCode.IsDeleted)))))
            {
                response.StatusMessage = string.Format(Resource.SameName_ValidationMessage, "Enterprise");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Refuses with code "300" for a bad id, an unknown id, or any attached perspective. Only
        /// the success path sets StatusCode.Success and an empty message. An exception inside
        /// returns false with "300" and whatever message was set before it.
        /// </summary>
        private bool ValidateDeleteRequest(int requestId, EnterpriseCRUDResponse response)
        {
            bool isValid = false;
            response.StatusCode = "300";
            try
            {
                if (requestId <= 0)
                {
                    response.StatusMessage = Resource.InvalidRequestMessage;
                    isValid = false;
                    return isValid;
                }
                else if (!IsEnterpriseExists(requestId))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, "Enterprise");
                    isValid = false;
                    return isValid;
                }
                var perspectives = _perspectiveRepository.GetPerspectivesOfEnterprise(requestId);
                // For example, two attached perspectives named A and B give the
                // EnterpriseHasPerspectives text followed by a two-item HTML list of those names.
                if (perspectives.Count() > 0)
                {
                    var strErrorMessage = GetErrorMessage(perspectives);
                    response.StatusMessage = Resource.EnterpriseHasPerspectives + strErrorMessage;
                    isValid = false;
                }
                else
                {
                    response.StatusCode = StatusCode.Success;
                    response.StatusMessage = "";
                    isValid = true;
                }

            }
            catch (Exception)
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Collects the Name word text of each perspective. A perspective is left out when it has
        /// no words, has no Name-purpose word, or its word lookup returns null.
        /// </summary>
        private string GetErrorMessage(IEnumerable<Perspective> perspectives)
        {
            List<string> errors = new List<string>();
            foreach (var perspective in perspectives)
            {
                if (perspective.Words.Count > 0)
                {
                    var name = perspective.Words.FirstOrDefault(pw => pw.WordPurpose == (int)WordPurpose.Name);
                    if (name != null)
                    {
                        var enterprise = _wordRepository.GetById(name.WordId);
                        if (enterprise != null)
                        {
                            errors.Add(enterprise.Value);
                        }
                    }
                }
            }
            return CreateErrorMessage(errors);
        }

        private string CreateErrorMessage(List<string> errors)
        {
            // The names are HTML-encoded and wrapped as an HTML list for display. An empty list
            // still gives one empty item.
            return "<ul><li>" + string.Join("</li><li>", errors.Select(name => WebUtility.HtmlEncode(name)).ToArray()) + "</li></ul>";
        }

        /// <summary>
        /// Turns enterprise rows into DTOs in their original order, fetching word text in batches
        /// rather than once per word. Any exception is logged and null is returned in place of the
        /// list.
        /// </summary>
        private List<EnterpriseDto> MapEnterprises(List<Enterprise> repoEnterprises)
        {
            try
            {
                if (repoEnterprises.Count == 0)
                {
                    return new List<EnterpriseDto>();
                }
                // Word ids from all enterprises are pooled into one list. Duplicates are kept and
                // sent in the batches as they are.
                var wordIds = new List<int>();
                var dtoWords = new List<Word>();
                foreach (var enterprise in repoEnterprises)
                {
                    foreach (var word in enterprise.Words)
                    {
                        wordIds.Add(word.WordId);
                    }
                }
                // Ids are fetched 999 at a time. For example, 2,500 ids make three calls covering
                // 999, 999 and 502 ids.
                int pagingCount = 999;
                for (int i = 0; i < wordIds.Count; i += pagingCount)
                {
                    List<int> subWordIds = wordIds.Skip(i).Take(pagingCount).ToList();
                    var wordListResponse = _wordRepository.GetAllWords(subWordIds);
                    dtoWords.AddRange(wordListResponse);
                }
                List<EnterpriseDto> enterpriseList = new List<EnterpriseDto>();
                foreach (var enterprise in repoEnterprises)
                {
                    // For each purpose, the first linked word is taken, and a missing purpose
                    // yields an empty string. If a linked word id is absent from the fetched
                    // words, FirstOrDefault returns null and reading Value throws into the catch
                    // below.
                    var nameWord = enterprise.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                    string name = nameWord != null ? dtoWords.FirstOrDefault(obj => obj.Id == nameWord.WordId).Value : string.Empty;

                    var shortNameWord = enterprise.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.ShortName);
                    string shortName = shortNameWord != null ? dtoWords.FirstOrDefault(obj => obj.Id == shortNameWord.WordId).Value : string.Empty;

                    var descriptionWord = enterprise.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Description);
                    string description = descriptionWord != null ? dtoWords.FirstOrDefault(obj => obj.Id == descriptionWord.WordId).Value : string.Empty;

                    var displayNameWord = enterprise.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.DisplayName);
                    string displayName = displayNameWord != null ? dtoWords.FirstOrDefault(obj => obj.Id == displayNameWord.WordId).Value : string.Empty;


                    // Style details are parsed from the enterprise's Style string. Null parts are
                    // replaced below with empty objects or strings, so the DTO carries no null
                    // image, colour, border colour, shape or style.
                    StyleDetailDto styleDetail = styleAction.GetStyleDetails(enterprise.Style);

                    EnterpriseDto enterpriseDto = new EnterpriseDto()
                    {
                        Id = enterprise.Id,
                        SignificantName = GeaObjectSemanticWord.Enterprise.ToString(),
                        SignificantWordId = (int)GeaObjectSemanticWord.Enterprise,
                        Name = name,
                        ShortName = shortName,
                        Description = description,
                        DisplayName = displayName,
                        Image = styleDetail.Image != null ? styleDetail.Image : new ImageDto(),
                        Color = styleDetail.Color != null ? styleDetail.Color : string.Empty,
                        BorderColor = styleDetail.BorderColor != null ? styleDetail.BorderColor : string.Empty,
                        Shape = styleDetail.Shape != null ? styleDetail.Shape : new ShapeDto(),
                        Style = enterprise.Style != null ? enterprise.Style : string.Empty,
                        Status = GetDtoListObject<StatusDto>(enterprise.Status)
                    };
                    enterpriseList.Add(enterpriseDto);
                }
                return enterpriseList;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the text of the first link for the purpose, or an empty string when the
        /// enterprise has none. UpdateEnterpriseWord compares against this value.
        /// </summary>
        public string GetEnterpriseWordValue(int enterpriseId, WordPurpose wordPurpose)
        {
            string value = string.Empty;
            var repoWord = GetEnterpriseWord(enterpriseId, wordPurpose);
            if (repoWord != null)
            {
                value = _wordRepository.GetById(repoWord.WordId).Value;
            }
            return value;
        }

        /// <summary>
        /// Takes the first row the repository returns for the enterprise and purpose, or null when
        /// there is none.
        /// </summary>
        private EnterpriseWord GetEnterpriseWord(int enterpriseId, WordPurpose wordPurpose)
        {
            return _enterpriseWordRepository.GetEnterpriseWord(enterpriseId, (int)wordPurpose).FirstOrDefault();
        }

        /// <summary>
        /// Null or empty values are skipped, so an optional field adds no link. Otherwise a new
        /// link with a Created status is added, and its word id comes from CreateUpdateWord under
        /// the Enterprise semantic id.
        /// </summary>
        private void AddEnterpriseWord(string wordValue, int enterpriseId, WordPurpose wordPurpose)
        {
            if (!string.IsNullOrEmpty(wordValue))
            {
                _enterpriseWordRepository.Add(new EnterpriseWord()
                {
                    EnterpriseId = enterpriseId,
                    WordPurpose = (int)wordPurpose,
                    Status = GetEntityStatusJson(EntityStatus.Created),
                    WordId = CreateUpdateWord(wordValue, (int)GeaObjectSemanticWord.Enterprise, _wordRepository)
                });
            }
        }

        /// <summary>
        /// Replaces a field only when its text changed. Stored "Acme" with request "Acme Ltd" flags
        /// the old link deleted and links the new word. Request "" flags the old link and adds
        /// nothing, which clears the field. No stored word with request "" compares equal and does
        /// nothing. A null request never equals the stored string, so it also clears the field.
        /// </summary>
        private void UpdateEnterpriseWord(string wordValue, int enterpriseId, WordPurpose wordPurpose, string tenantId)
        {
            if (!GetEnterpriseWordValue(enterpriseId, wordPurpose).Equals(wordValue))
            {
                if (wordPurpose == WordPurpose.Name)
                {
                    // A name change removes any entry held under this tenant's TenantRolesTasks
                    // key in the memory cache.
                    var cacheManager = new CacheManager(new MemoryCacher());
                    var cacheKey = $"TenantRolesTasks_{tenantId}";
                    if (cacheManager.ContainsKey(cacheKey))
                    {
                        cacheManager.Delete(cacheKey);
                    }
                }
                var repoWord = GetEnterpriseWord(enterpriseId, wordPurpose);
                if (repoWord != null)
                {
                    // The old link is kept and marked with a deleted word status rather than
                    // removed, and the new link is added after it.
                    repoWord.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, repoWord.Status);
                    _enterpriseWordRepository.Update(repoWord);
                }
                AddEnterpriseWord(wordValue, enterpriseId, wordPurpose);
            }
        }

        #endregion

        #region EnterprisePerspectiveMenu
        /// <summary>
        /// Builds an enterprise-to-perspectives menu from the link rows allowed for OrgId. The
        /// first row for a host enterprise runs the single-enterprise Get, and an entry is created
        /// only when that returns an enterprise. Later rows for the same host add their
        /// perspectives directly. A host whose Get fails is retried on each of its rows and is
        /// never listed.
        /// </summary>
        public EnterprisePerspectiveResponse Get(EnterpriseAndPerspectiveListRequest request)
        {
            EnterprisePerspectiveResponse enterprisePerspectiveResponse = new EnterprisePerspectiveResponse();

            try
            {
                var listEnterprise = _enterprisePerspectiveRepository.GetEnterpriseAsPerRights(request.OrgId).ToList();

                // A separate EnterpriseAction instance serves the per-enterprise Get calls,
                // building its own repositories on the same context.
                EnterpriseAction enterpriseAction = new EnterpriseAction(TenantDbContext, MongoDatabase);
                foreach (var enterprisePerspective in listEnterprise)
                {
                    if (enterprisePerspectiveResponse.EnterprisePerspectiveList.Any(w => w.EnterpriseId == enterprisePerspective.HostEnterpriseId))
                    {
                        GetPerspective(enterprisePerspectiveResponse, enterprisePerspective);
                    }
                    else
                    {
                        EnterpriseRequest req = new EnterpriseRequest() { Id = enterprisePerspective.HostEnterpriseId };
                        var enterpriseResponse = enterpriseAction.Get(req);
                        if(enterpriseResponse.Enterprise != null) {
                            enterprisePerspectiveResponse.EnterprisePerspectiveList.Add(new EnterprisePerspectiveDto
                            {
                                EnterpriseId = enterprisePerspective.HostEnterpriseId,
                                EnterpriseName = GetEnterpriseWordValue(enterprisePerspective.HostEnterpriseId, WordPurpose.Name),
                                Perspectives = new List<PerspectiveDto>()
                            });
                            // The row that created the entry is processed as well, so its own
                            // perspective is also added.
                            GetPerspective(enterprisePerspectiveResponse, enterprisePerspective);
                        }
                    }
                }
                foreach (var obj in enterprisePerspectiveResponse.EnterprisePerspectiveList)
                {
                    obj.Perspectives = obj.Perspectives.OrderBy(obj => obj.Name).ToList();
                }
                // Enterprises left without live perspectives are removed. For example, rows (E1,
                // none), (E1, 5) and (E2, none) yield only E1 with perspective 5, because host
                // links added on creation carry no perspective.
                enterprisePerspectiveResponse.EnterprisePerspectiveList = enterprisePerspectiveResponse.EnterprisePerspectiveList.Where(x => x.Perspectives.Count > 0).OrderBy(obj => obj.EnterpriseName).ToList();
                return enterprisePerspectiveResponse;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // On failure only the message is set here; no status code is assigned.
                enterprisePerspectiveResponse.StatusMessage = ex.Message;
                return enterprisePerspectiveResponse;
            }
        }

        /// <summary>
        /// Adds the row's perspective to its host's entry when the perspective id is positive and
        /// the perspective row has no deleted status entry. A null or non-positive id adds nothing.
        /// The host entry must already be in the list.
        /// </summary>
        private void GetPerspective(EnterprisePerspectiveResponse enterprisePerspectiveResponse, EnterprisePerspective enterprisePerspective)
        {
            var enterpriseResponse = enterprisePerspectiveResponse.EnterprisePerspectiveList.Where(w => w.EnterpriseId == enterprisePerspective.HostEnterpriseId).FirstOrDefault();

            if (enterprisePerspective.PerspectiveId != null && enterprisePerspective.PerspectiveId > 0)
            {
                if (!(GetDtoListObject<StatusDto>(_perspectiveRepository.GetById((int)enterprisePerspective.PerspectiveId).Status)
                                .Any(s => s.Status.Equals(StatusCode.IsDeleted))))
                {
                    int pId = (int)enterprisePerspective.PerspectiveId;
                    enterpriseResponse.Perspectives.Add(new PerspectiveDto
                    {
                        Id = pId,
                        Name = GetPerspectiveName(pId),
                    });
                }
            }
        }

        /// <summary>
        /// Returns the text of the first Name word for the perspective whose link has no deleted
        /// flag, or an empty string. GetAll loads every perspective-word row and the filter runs in
        /// memory, so the cost grows with the whole table.
        /// </summary>
        private string GetPerspectiveName(int perspectiveId)
        {
            string perspectiveName = string.Empty;
            var pWord = _perspectiveWordRepository.GetAll().Where(obj => obj.PerspectiveId.Equals(perspectiveId)
                                            && obj.WordPurpose.Equals((int)WordPurpose.Name)
                                            && (!GetDtoListObject<StatusDto>(obj.Status)
                                            .Any(w => w.Status.Equals(StatusCode.IsDeleted)))).FirstOrDefault();
            if (pWord != null)
            {
                perspectiveName = _wordRepository.GetById(pWord.WordId).Value;
            }
            return perspectiveName;
        }

        #endregion
    }
}
