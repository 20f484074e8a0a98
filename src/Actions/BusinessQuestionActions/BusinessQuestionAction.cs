/*
 * Handles reading, creating, renaming, restyling and soft-deleting business questions in a tenant
 * database, returning response objects with a status code instead of throwing. Most public methods
 * build a response and run a matching ValidateRequest overload, which sets StatusCode to "400" and
 * clears it to null on success; they then call the repositories and catch any exception into a
 * "500" response that carries its message. A business question row stores only status JSON and
 * style. Its Name, ShortName, Description and DisplayName are Word rows joined through
 * BusinessQuestionWord records keyed by WordPurpose. Multi-table writes run inside
 * TenantDbContext.RunInTransaction, and reads rebuild the DTO from those word links plus
 * StyleAction's style details.
 */
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TestSyncLibrary.Actions.BusinessQuestionActions
{
    public class BusinessQuestionAction : AbstractAction
    {
        #region Private Members

        /// <summary>
        /// The four repositories and styleAction are created only by InitializeRepositories. If
        /// TenantDbContext is null they stay null, and every public method then throws inside its
        /// try block and returns "500".
        /// </summary>
        private BusinessQuestionRepository _businessQuestionRepository;
        private BusinessQuestionWordRepository _businessQuestionWordRepository;
        private EnterpriseBusinessQuestionRepository _enterpriseBusinessQuestionRepository;
        private WordRepository _wordRepository;

        private StyleAction styleAction;
        #endregion

        #region Constructor

        public BusinessQuestionAction( IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase ) : base( TenantDbContext, MongoDatabase )
        {
            InitializeRepositories();
        }

        #endregion

        #region Get Method

        /// <summary>
        /// Returns one question by id. If validation fails, the response keeps the "400" code and
        /// message that ValidateRequest set, and BusinessQuestion stays unset.
        /// </summary>
        public BusinessQuestionResponse Get( BusinessQuestionRequest request )
        {
            var response = new BusinessQuestionResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    // This is the same query IsBusinessQuestionExists just ran, so a row is
                    // normally found. MapBusinessQuestion still turns a null into an empty DTO.
                    var repoBusinessQuestion = _businessQuestionRepository.GetBusinessQuestion(request.Id, true).FirstOrDefault();
                    response.BusinessQuestion = MapBusinessQuestion(repoBusinessQuestion);
                    response.StatusCode = "200";
                }
                return response;
            }
            catch ( Exception ex )
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Lists every question the repository returns for id 0 with flag false, without
        /// validation. Because MapBusinessQuestion logs and returns null on a per-row error, the
        /// list can contain null entries.
        /// </summary>
        public BusinessQuestionListResponse Get()
        {
            var response = new BusinessQuestionListResponse();
            try
            {               
                var repoBusinessQuestions = _businessQuestionRepository.GetBusinessQuestion(0, false).ToList();
                response.BusinessQuestions = MapBusinessQuestions(repoBusinessQuestions);
                response.StatusCode = "200";
                return response;                
            }
            catch ( Exception ex )
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = ex.Message;
                return response;
            }
        }
        #endregion

        #region Post Method

        /// <summary>
        /// Creates a question. Validation only rejects a Name that already matches an existing
        /// question word; no id check applies, since none exists yet.
        /// </summary>
        public BusinessQuestionCRUDResponse Post( BusinessQuestionPostRequest request )
        {
            var response = new BusinessQuestionCRUDResponse();
            try
            {           
                if (ValidateRequest( request,response ))
                {
                    // The new row starts with a single Created status entry. Its Id is read after
                    // Add, so the repository's Add is relied on to fill it in.
                    var repoBusinessQuestion = new TestSyncLibrary.Repository.Models.BusinessQuestion
                    {
                        Status = GetEntityStatusJson(EntityStatus.Created)
                    };

                    // The question row must be added first because its generated Id keys both the
                    // enterprise link and every word row. Running all of these in one transaction
                    // keeps a partly created question from remaining.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _businessQuestionRepository.Add(repoBusinessQuestion);
                        // The enterprise link row uses the word-status helper for its Created
                        // status, not the entity-status helper used for the question itself.
                        var _repobusinessQuestion = new EnterpriseBusinessQuestion
                        {
                            BusinessQuestionId = repoBusinessQuestion.Id,
                            EnterpriseId = request.EnterpriseId,
                            Status = GetWordStatusJson(WordStatus.Created)
                        };
                        _enterpriseBusinessQuestionRepository.Add(_repobusinessQuestion);
                        // Null or empty values are skipped by AddBusinessQuestionWord, so only the
                        // supplied texts get word links.
                        AddBusinessQuestionWord( request.Name, repoBusinessQuestion.Id,WordPurpose.Name );
                        AddBusinessQuestionWord( request.DisplayName, repoBusinessQuestion.Id,WordPurpose.DisplayName );
                        AddBusinessQuestionWord( request.Description, repoBusinessQuestion.Id,WordPurpose.Description );
                        AddBusinessQuestionWord( request.ShortName, repoBusinessQuestion.Id,WordPurpose.ShortName );                                                
                    });

                    // If Id is still 0 or less, none of these fields are set, and the response
                    // goes back with the null StatusCode left by ValidateRequest.
                    if (repoBusinessQuestion.Id > 0)
                    {
                        response.Id = repoBusinessQuestion.Id;
                        response.StatusCode = "200";
                        response.StatusMessage = String.Format(Resource.AddSuccessMessage);
                    }
                }
                return response;
            }
            catch ( Exception ex )
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        #endregion

        #region Put Method

        /// <summary>
        /// Renames a question. Validation requires a positive Id, a non-empty Name, an existing row
        /// and a Name not used by another question.
        /// </summary>
        public BusinessQuestionCRUDResponse Put( BusinessQuestionPutRequest request )
        {
            var response = new BusinessQuestionCRUDResponse();
            try
            {                
                if (ValidateRequest(request,response))
                {                   
                    // Each call replaces a word only when the stored text differs. For example, if
                    // ShortName is stored as "Q1" and the request sends "", the old link is marked
                    // Deleted and no new link is added.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        UpdateBusinessQuestionWord( request.Name,request.Id,WordPurpose.Name );                       
                        UpdateBusinessQuestionWord( request.ShortName, request.Id,WordPurpose.ShortName );
                        UpdateBusinessQuestionWord( request.Description, request.Id,WordPurpose.Description );
                        UpdateBusinessQuestionWord( request.DisplayName, request.Id,WordPurpose.DisplayName );
                    });

                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = String.Format(Resource.UpdateSuccessMessage);
                }
                return response;
            }
            catch ( Exception ex )
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Overload chosen by request type: it changes only the Style string and leaves the word
        /// links untouched.
        /// </summary>
        public BusinessQuestionCRUDResponse Put( BusinessQuestionStyleRequest request )
        {
            var response = new BusinessQuestionCRUDResponse();
            try
            {
                if (ValidateRequest(request,response))
                {
                    TenantDbContext.RunInTransaction(() =>
                    {
                        // The row is reloaded inside the transaction so that only Style changes on
                        // the current record before Update writes it back.
                        var repoBusinessQuestion = _businessQuestionRepository.GetBusinessQuestion(request.Id,true).FirstOrDefault();
                        repoBusinessQuestion.Style = request.Style;
                        _businessQuestionRepository.Update(repoBusinessQuestion);
                    });

                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = $"Business Question Updated Successfully.";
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

        #region Delete Method
        /// <summary>
        /// Soft-deletes by appending a Deleted entry to the row's status JSON; the row itself is
        /// kept.
        /// </summary>
        public BusinessQuestionCRUDResponse Delete(BusinessQuestionDelRequest request )
        {
            var response = new BusinessQuestionCRUDResponse();
            try
            {               
                if (ValidateRequest( request,response ))
                {
                    var repoBusinessQuestion = _businessQuestionRepository.GetBusinessQuestion(request.BusinessQuestionId,true).FirstOrDefault();
                    // Validation has already confirmed the row exists, so null here means it
                    // vanished between the two queries. That case is reported the same way as an
                    // already-deleted row.
                    if (repoBusinessQuestion != null)
                    {
                        // The status column holds a list of StatusDto entries. A question counts
                        // as deleted if any entry has the Deleted status, whatever other entries
                        // follow it.
                        var status = GetDtoListObject<StatusDto>(repoBusinessQuestion.Status);
                        var isdeleted = status.Any(w => w.Status.Equals((int)EntityStatus.Deleted));
                        if (!isdeleted)
                        {
                            repoBusinessQuestion.Status = AppendAndGetEntityStatusJson( EntityStatus.Deleted,repoBusinessQuestion.Status );
                            TenantDbContext.RunInTransaction(() =>
                            {
                                _businessQuestionRepository.Update(repoBusinessQuestion);
                            });
                            response.Id = request.BusinessQuestionId;
                            response.StatusCode = "200";
                            response.StatusMessage = String.Format(Resource.DeleteSuccessMessage);
                        }
                        else
                        {
                            // "300" marks a repeated delete, so it stays distinct from
                            // validation's "400" and the "500" used for exceptions.
                            response.StatusCode = "300";
                            response.StatusMessage = String.Format(Resource.RecordAlreadyDeleted, "Business Question");
                        }
                    }else
                    {
                        response.StatusCode = "300";
                        response.StatusMessage = String.Format(Resource.RecordAlreadyDeleted, "Business Question");
                    }
                    
                }
                return response;
            }
            catch ( Exception ex )
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Every repository, and styleAction too, is built on the same TenantDbContext that the
        /// public methods call RunInTransaction on.
        /// </summary>
        private Boolean InitializeRepositories()
        {
            if (TenantDbContext == null)
            {
                return false;
            }
            _businessQuestionRepository = new BusinessQuestionRepository(TenantDbContext);
            _businessQuestionWordRepository = new BusinessQuestionWordRepository(TenantDbContext);
            _enterpriseBusinessQuestionRepository = new EnterpriseBusinessQuestionRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            styleAction = new StyleAction(TenantDbContext, MongoDatabase);
            return true;
        }
        /// <summary>
        /// All ValidateRequest overloads follow one pattern. They preset "400" so every early
        /// return carries it, and they reset StatusCode to null on success so the caller sets the
        /// final code.
        /// </summary>
        private bool ValidateRequest(BusinessQuestionRequest request, BusinessQuestionCRUDResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            if (!IsBusinessQuestionExists(request.Id))
            {
                response.StatusMessage = String.Format(Resource.RecordNotFound, "Business Question");
                return false;
            }

            response.StatusCode = null;
            return true;
        }
     
        /// <summary>
        /// Same checks as the other id-based overloads, but it reads BusinessQuestionId, the field
        /// name the delete request uses.
        /// </summary>
        private bool ValidateRequest(BusinessQuestionDelRequest request, BusinessQuestionCRUDResponse response)
        {
            response.StatusCode = "400";
            if (request.BusinessQuestionId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            if (!IsBusinessQuestionExists(request.BusinessQuestionId))
            {
                response.StatusMessage = String.Format(Resource.RecordNotFound, "Business Question");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Overload used by Get(request); it differs from the one above only in the response type
        /// it fills in.
        /// </summary>
        private bool ValidateRequest( BusinessQuestionRequest request,BusinessQuestionResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            if (!IsBusinessQuestionExists(request.Id))
            {
                response.StatusMessage = String.Format(Resource.RecordNotFound, "Business Question");
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// The checks run in order: Id range, required Name, existence, then name uniqueness. The
        /// earlier checks keep a null Name from reaching ToLower.
        /// </summary>
        private bool ValidateRequest(BusinessQuestionPutRequest request, BusinessQuestionCRUDResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            if (string.IsNullOrEmpty(request.Name))
            {
                response.StatusMessage = Resource.RequiredFieldMessage;
                return false;
            }

            if (!IsBusinessQuestionExists(request.Id))
            {
                response.StatusMessage = String.Format(Resource.RecordNotFound, "Business Question");
                return false;
            }

            // A matching word is rejected only when it belongs to a different question. If
            // request.Id is 7 and the match's BusinessQuestionId is 7, validation passes; if the
            // match belongs to 9, it fails.
            var repoBusinessQuestionWords = _businessQuestionWordRepository.GetDuplicateBusinessQuestionWord(1,request.Id,request.Name.ToLower()).FirstOrDefault();
            if (repoBusinessQuestionWords != null && request.Id != repoBusinessQuestionWords.BusinessQuestionId)
            {
                response.StatusMessage = String.Format(Resource.SameName_ValidationMessage, "Business Question");
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Only the Id and existence are checked; a null or empty Style passes and is stored as is.
        /// </summary>
        private bool ValidateRequest(BusinessQuestionStyleRequest request,BusinessQuestionCRUDResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            if (!IsBusinessQuestionExists(request.Id))
            {
                response.StatusMessage = String.Format(Resource.RecordNotFound, "Business Question");
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        private bool ValidateRequest(BusinessQuestionPostRequest request, BusinessQuestionCRUDResponse response)
        {
            response.StatusCode = "400";           

            // Any match rejects the request, because a new question has no id of its own that
            // could be excluded as in the Put check.
            var repoBusinessQuestionWords = _businessQuestionWordRepository.GetBusinessQuestionWordByName(1, request.Name.ToLower()).FirstOrDefault();
            if (repoBusinessQuestionWords != null)
            {
                response.StatusMessage = String.Format(Resource.SameName_ValidationMessage, "Business Question");
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Existence is decided by whether the same id-and-true query used by Get returns a row.
        /// </summary>
        private bool IsBusinessQuestionExists( int Id )
        {
            var repoResult = _businessQuestionRepository.GetBusinessQuestion(Id,true).FirstOrDefault();
            if (repoResult == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each purpose's text is resolved to its Word value only when a link exists with a
        /// positive WordId; otherwise the text is an empty string. A null input gives an empty DTO,
        /// while any exception is logged and gives null.
        /// </summary>
        private BusinessQuestionDto MapBusinessQuestion( Repository.Models.BusinessQuestion repoBusinessQuestion )
        {
            try
            {
                if (repoBusinessQuestion == null)
                {
                    return new BusinessQuestionDto();
                }

                var businessQuestionName = GetBusinessQuestionWord( repoBusinessQuestion.Id, WordPurpose.Name );
                var businessQuestionShortName = GetBusinessQuestionWord( repoBusinessQuestion.Id, WordPurpose.ShortName );
                var businessQuestionDescription = GetBusinessQuestionWord( repoBusinessQuestion.Id, WordPurpose.Description );
                var businessQuestionDisplayName = GetBusinessQuestionWord( repoBusinessQuestion.Id, WordPurpose.DisplayName );

                string _businessQuestionName = string.Empty;
                string _businessQuestionShortName = string.Empty;
                string _businessQuestionDescription = string.Empty;
                string _businessQuestionDisplayName = string.Empty;

                if (businessQuestionName != null && businessQuestionName.WordId > 0)
                {
                    _businessQuestionName = _wordRepository.GetById( businessQuestionName.WordId ).Value;
                }

                if (businessQuestionShortName != null && businessQuestionShortName.WordId > 0)
                {
                    _businessQuestionShortName = _wordRepository.GetById( businessQuestionShortName.WordId ).Value;
                }

                if (businessQuestionDescription != null && businessQuestionDescription.WordId > 0)
                {
                    _businessQuestionDescription = _wordRepository.GetById( businessQuestionDescription.WordId ).Value;
                }

                if (businessQuestionDisplayName != null && businessQuestionDisplayName.WordId > 0)
                {
                    _businessQuestionDisplayName = _wordRepository.GetById( businessQuestionDisplayName.WordId ).Value;
                }
                // Null parts of the style details are replaced with empty defaults below, so
                // Image, Color, BorderColor, Shape and Style are never null in the returned DTO.
                var result = styleAction.GetStyleDetails( repoBusinessQuestion.Style );

                return new BusinessQuestionDto
                {
                    Id = repoBusinessQuestion.Id,                    
                    SignificantName = GeaObjectSemanticWord.BusinessQuestion.ToString(),
                    SignificantWordId = 1465,
                    Name = _businessQuestionName,
                    ShortName = _businessQuestionShortName,
                    Description = _businessQuestionDescription,
                    DisplayName = _businessQuestionDisplayName,
                    Image = result.Image != null ? result.Image : new ImageDto(),
                    Color = result.Color != null ? result.Color : String.Empty,
                    BorderColor = result.BorderColor != null ? result.BorderColor : String.Empty,
                    Shape = result.Shape != null ? result.Shape : new ShapeDto(),
                    Style = repoBusinessQuestion.Style != null ? repoBusinessQuestion.Style : String.Empty,                    
                    Status = GetDtoListObject<StatusDto>(repoBusinessQuestion.Status),
                };
            }
            catch ( Exception ex )
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Maps rows in input order. If an exception escapes, it returns the DTOs mapped so far
        /// rather than an empty list.
        /// </summary>
        private List<BusinessQuestionDto> MapBusinessQuestions( IList<Repository.Models.BusinessQuestion> repoBusinessQuestions )
        {
            var businessQuestionDtos = new List<BusinessQuestionDto>();
            try
            {
              
                foreach (var businessQuestion in repoBusinessQuestions)
                {
                    businessQuestionDtos.Add(MapBusinessQuestion(businessQuestion));                   
                }
                return businessQuestionDtos;
            }
            catch ( Exception ex )
            {
                Logger.Error(ex);
                return businessQuestionDtos;
            }
        }

        /// <summary>
        /// Creates a word link only for a non-empty value. CreateUpdateWord, from the base class,
        /// supplies the WordId for the text, so the link always points at a Word row.
        /// </summary>
        private void AddBusinessQuestionWord( string wordValue, int businessQuestionId,  WordPurpose wordPurpose )
        {
            if (!String.IsNullOrEmpty(wordValue))
            {
                var repoBusinessQuestionWord = new Repository.Models.BusinessQuestionWord
                {
                    BusinessQuestionId = businessQuestionId,
                    WordPurpose = (int)wordPurpose,
                    Status = GetEntityStatusJson(EntityStatus.Created),
                    WordId = CreateUpdateWord(wordValue, 1465, _wordRepository)                    
                };

                _businessQuestionWordRepository.Add( repoBusinessQuestionWord );
            }
        }

        /// <summary>
        /// String.Equals here is ordinal and case-sensitive, so changing "Sales" to "sales"
        /// replaces the word. A missing link reads as an empty string, so any non-empty new value
        /// is added.
        /// </summary>
        private void UpdateBusinessQuestionWord( string wordValue, int businessQuestionId,  WordPurpose wordPurpose )
        {
            var existingWordValue = GetBusinessQuestionWordValue( businessQuestionId, wordPurpose );

            if (!existingWordValue.Equals( wordValue ))
            {
                DeleteAndAddBusinessQuestionWord( wordValue, businessQuestionId, wordPurpose );
            }
        }

        /// <summary>
        /// The old link is not removed; a Deleted entry is appended to its status and the row is
        /// updated. The new link is added after it, or skipped if the new value is empty.
        /// </summary>
        private void DeleteAndAddBusinessQuestionWord( string wordValue, int businessQuestionId, WordPurpose wordPurpose )
        {
            var repoBusinessQuestionWord = GetBusinessQuestionWord( businessQuestionId,wordPurpose );
            if (repoBusinessQuestionWord != null)
            {
                repoBusinessQuestionWord.Status = AppendAndGetWordStatusJson( WordStatus.Deleted, repoBusinessQuestionWord.Status );
                _businessQuestionWordRepository.Update( repoBusinessQuestionWord );
            }                       
            AddBusinessQuestionWord( wordValue, businessQuestionId,  wordPurpose );
        }

        /// <summary>
        /// The repository call takes the purpose first and the id second. When several links match,
        /// only the first returned is used.
        /// </summary>
        private Repository.Models.BusinessQuestionWord GetBusinessQuestionWord( int businessQuestionId,WordPurpose wordPurpose )
        {
            return _businessQuestionWordRepository.GetBusinessQuestionWordById( (int)wordPurpose,businessQuestionId ).FirstOrDefault();
        }

        /// <summary>
        /// Returns an empty string rather than null when no link exists, so callers can call Equals
        /// on the result.
        /// </summary>
        private string GetBusinessQuestionWordValue( int businessQuestionId,  WordPurpose wordPurpose )
        {
            string wordValue = string.Empty;
            var businessQuestionWord = GetBusinessQuestionWord( businessQuestionId,wordPurpose );
            if (businessQuestionWord != null)
            {
                wordValue = _wordRepository.GetById( businessQuestionWord.WordId ).Value;
            }
            return wordValue;
        }
        #endregion
    }

    public class BusinessQuestionRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class BusinessQuestionListRequest : AbstractRequest
    {
    }

    public class BusinessQuestionAndPerspectivesRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class BusinessQuestionAndEnterpriseRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Name is lowercased for the duplicate check and stored as the Name word. Empty fields get no
    /// word link.
    /// </summary>
    public class BusinessQuestionPostRequest : AbstractRequest
    {
        public String Name { get; set; }
        public String ShortName { get; set; }                       
        public String Description { get; set; }              
        public String DisplayName { get; set; }

        public int EnterpriseId { get; set; }
    }

    public class BusinessQuestionPutRequest : AbstractRequest
    {
        public int Id { get; set; }
        
        public String Name { get; set; }
        public String ShortName { get; set; }       
        public String Description { get; set; }      
        public String DisplayName { get; set; }
    }

    /// <summary>
    /// Uses BusinessQuestionId instead of Id, which is why it has its own ValidateRequest overload.
    /// </summary>
    public class BusinessQuestionDelRequest : AbstractRequest
    {
        public int BusinessQuestionId { get; set; }
    }

    /// <summary>
    /// Style is saved as is and later passed to StyleAction.GetStyleDetails when the question is
    /// read.
    /// </summary>
    public class BusinessQuestionStyleRequest : AbstractRequest
    {
        public int Id { get; set; }
        public String Style { get; set; }
    }

    public class BusinessQuestionResponse : AbstractResponse
    {
        public BusinessQuestionDto BusinessQuestion { get; set; }
    }

    public class BusinessQuestionCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }

    public class BusinessQuestionListResponse : AbstractResponse
    {
        /// <summary>
        /// Starting with an empty list means a list response whose lookup threw still has a
        /// non-null BusinessQuestions.
        /// </summary>
        public BusinessQuestionListResponse()
        {
            BusinessQuestions = new List<BusinessQuestionDto>();
        }
        public List<BusinessQuestionDto> BusinessQuestions { get; set; }
    }
}
