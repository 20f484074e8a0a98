/*
 * Handles the get, list, create, update and soft-delete requests for properties attached to an
 * object, and returns a response DTO with a string status code instead of throwing. Each public
 * method first calls a ValidateRequest overload, which sets the code to 400 and clears it only on
 * success. It then calls the repositories, wrapping writes in TenantDbContext.RunInTransaction. A
 * property's name, type and default value are not columns: each is a separate property-word row
 * that points at a Word record, tagged with a WordPurpose. Reads gather these words through
 * GetWordList and the Map methods, and updates soft-delete the old link and add a new one. Any
 * exception is logged and turned into a 500 response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.GeaObjectPropertyActions
{
    /// <summary>
    /// Request handler for object properties. It shares TenantDbContext, Logger and the status-JSON
    /// and word helpers with AbstractAction.
    /// </summary>
    public class GeaObjectPropertyAction : AbstractAction
    {
        /// <summary>
        /// Repositories are built once in InitializeRepositories and shared by every call on this
        /// instance. They all use the same TenantDbContext, so writes made inside RunInTransaction
        /// take part in that transaction.
        /// </summary>
        private GeaObjectPropertyRepository _geaObjectPropertyRepository;
        private GeaObjectPropertyWordRepository _geaObjectPropertyWordRepository;
        private WordRepository _wordRepository;
        private EnterpriseRepository _enterpriseRepository;
        private PerspectiveRepository _perspectiveRepository;
        private MetaItemRepository _metaItemRepository;
        private BusinessQuestionRepository _businessQuestionRepository;
        private EnterprisePerspectiveRepository _enterprisePerspectiveRepository;
        private MetaItemEnterprisePerspectiveRepository _metaItemEPRepository;
        /// <summary>
        /// Repositories are created here. If TenantDbContext is null they stay null, and any later
        /// call fails with an exception that the public methods report as 500.
        /// </summary>
        public GeaObjectPropertyAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase)
          : base(TenantDbContext, MongoDatabase) => this.InitializeRepositories();
        #region Public methods
        #region Get method
        /// <summary>
        /// Returns one property with its name, type and default value resolved from its words. The
        /// property is looked up by request.Id.
        /// </summary>
        public GeaObjectPropertyResponse Get(GeaObjectPropertyRequest request)
        {
            var response = new GeaObjectPropertyResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    // GetGeaObjectPropertyById is used here rather than GetById because
                    // MapGeaObjectProperty reads geaObjectProperty.Words.
                    GeaObjectProperty geaObjectProperty = _geaObjectPropertyRepository.GetGeaObjectPropertyById(request.Id);
                    // MapGeaObjectProperty returns object, so the `as` cast gives null only if the
                    // result is not a GeaObjectPropertyDto.
                    response.GeaObjectProperty = MapGeaObjectProperty(geaObjectProperty) as GeaObjectPropertyDto;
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
        /// Lists the properties attached to one owner object. The owner is named by request.Id plus
        /// request.SignificantName, which is the name of a GeaObjectSemanticWord member.
        /// </summary>
        public GeaObjectPropertiesResponse Get(GeaObjectPropertyListRequest request)
        {
            var response = new GeaObjectPropertiesResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    List<GeaObjectProperty> repoGeaObjectProperties = new List<GeaObjectProperty>();
                    // Enum.Parse cannot fail here because IsValidObject has already checked the
                    // name with Enum.IsDefined. A null SignificantName throws inside that check
                    // instead and ends up as a 500.
                    repoGeaObjectProperties = _geaObjectPropertyRepository.GetGeaObjectProperty(request.Id, (int)Enum.Parse(typeof(GeaObjectSemanticWord), request.SignificantName)).ToList();
                    // MapGeaObjectProperties returns an IList built as a
                    // List<GeaObjectPropertyDto>, so the cast succeeds.
                    response.GeaObjectProperties = MapGeaObjectProperties(repoGeaObjectProperties) as List<GeaObjectPropertyDto>;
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
        #endregion
        #region POST method
        /// <summary>
        /// Creates a property on an owner object. The property row and its words are written in one
        /// transaction. Name is required, while Type and Value are optional.
        /// </summary>
        public GeaObjectPropertyCRUDResponse Post(GeaObjectPropertyPostRequest request)
        {
            var response = new GeaObjectPropertyCRUDResponse();
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    // Create new Object
                    GeaObjectProperty geaObjectProperty = new GeaObjectProperty
                    {
                        Sequence = this.GetGeaObjectPropertyNextSequence(request.GeaObjectId, request.SignificantName),
                        ObjectId = request.GeaObjectId,
                        ObjectSemanticWordId = (int)Enum.Parse(typeof(GeaObjectSemanticWord), request.SignificantName),
                        Status = GetEntityStatusJson(EntityStatus.Created)
                    };

                    // The property row is added first because its Id is read after Add to link
                    // each word. Empty Type or Value produces no word row, as
                    // AddGeaObjectPropertyWord skips empty strings.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _geaObjectPropertyRepository.Add(geaObjectProperty);
                        this.AddGeaObjectPropertyWord(request.Name, geaObjectProperty.Id, WordPurpose.Name);
                        this.AddGeaObjectPropertyWord(request.Type, geaObjectProperty.Id, WordPurpose.PropertyType);
                        this.AddGeaObjectPropertyWord(request.Value, geaObjectProperty.Id, WordPurpose.PropertyDefaultValue);
                    });                 
                    

                    // Check data added or not
                    if (geaObjectProperty.Id > 0)
                    {
                        // Reached only when Id is positive after the transaction. Otherwise a 404
                        // is reported with the property's Id.
                        response.StatusCode = "200";
                        response.Id = geaObjectProperty.Id; 
                        response.StatusMessage = "Object Created Successfully.";
                    }
                    else
                    {
                        response.StatusCode = "404";
                        response.StatusMessage = string.Format(Resources.Resources.Resource.IdNotFound_ValidationMessage, SemanticWord.GeaObjectProperty, geaObjectProperty.Id);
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
        #region PUT method
        /// <summary>
        /// Updates the name, type or default value of an existing property. Only fields that are
        /// non-empty and differ from the stored text are changed. An empty Type or Value therefore
        /// leaves the old one in place rather than clearing it.
        /// </summary>
        public GeaObjectPropertyCRUDResponse Put(GeaObjectPropertyPutRequest request)
        {
            var response = new GeaObjectPropertyCRUDResponse();
            try
            {
                if (this.ValidateRequest(request, response))
                {
                    // Fetch the existing geaObjectProperty based on id
                    GeaObjectProperty geaObjectProperty = _geaObjectPropertyRepository.GetGeaObjectPropertyById(request.Id);

                    // Get whole word list from DB   
                    List<Word> resultWords = this.GetWordList(geaObjectProperty);
                    //Get name word of the property
                    var geaObjectPropertyWordName = geaObjectProperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                    // Resolves the current text for each purpose from the loaded words. A purpose
                    // with no link yields an empty string, so any non-empty request value counts
                    // as a change. For example, if no type word exists and request.Type is "int",
                    // a type word is added.
                    var GeaObjectPropertyName = geaObjectPropertyWordName != null ? resultWords.FirstOrDefault(obj => obj.Id == geaObjectPropertyWordName.WordId).Value : string.Empty;

                    //Get type word of the property
                    var geaObjectPropertyWordType = geaObjectProperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.PropertyType);
                    var GeaObjectPropertyType = geaObjectPropertyWordType != null ? resultWords.FirstOrDefault(obj => obj.Id == geaObjectPropertyWordType.WordId).Value : string.Empty;

                    //Get default value word of the property
                    var geaObjectPropertyWordValue = geaObjectProperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.PropertyDefaultValue);
                    var GeaObjectPropertyValue = geaObjectPropertyWordValue != null ? resultWords.FirstOrDefault(obj => obj.Id == geaObjectPropertyWordValue.WordId).Value : string.Empty;

                    // begin transaction
                    TenantDbContext.RunInTransaction(() =>
                    {
                        // check request values with database values, if not same update the same
                        if (!string.IsNullOrEmpty(request.Name) && !GeaObjectPropertyName.Equals(request.Name))
                        {
                            // The fourth argument may be null when no word existed for that
                            // purpose. UpdateGeaObjectPropertyWord then only adds.
                            this.UpdateGeaObjectPropertyWord(request.Name, geaObjectProperty.Id, WordPurpose.Name, geaObjectPropertyWordName);
                        }
                        if (!string.IsNullOrEmpty(request.Type) && !GeaObjectPropertyType.Equals(request.Type))
                        {
                            this.UpdateGeaObjectPropertyWord(request.Type, geaObjectProperty.Id, WordPurpose.PropertyType, geaObjectPropertyWordType);
                        }
                        if (!string.IsNullOrEmpty(request.Value) && !GeaObjectPropertyValue.Equals(request.Value))
                        {
                            this.UpdateGeaObjectPropertyWord(request.Value, geaObjectProperty.Id, WordPurpose.PropertyDefaultValue, geaObjectPropertyWordValue);
                        }
                    });

                    // The response reports 200 whether or not any field actually changed.
                    response.StatusCode = "200";
                    response.Id = request.Id;
                    response.StatusMessage = "Object Updated Successfully.";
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
        #region DELETE method
        /// <summary>
        /// Soft-deletes a property. A Deleted entry is appended to its status JSON and the row is
        /// kept, so later Gets still find it by Id.
        /// </summary>
        public GeaObjectPropertyCRUDResponse Delete(GeaObjectPropertyRequest request)
        {
            var response = new GeaObjectPropertyCRUDResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    // Mark geaObjectProperty as deleted
                    var geaObjectProperty = _geaObjectPropertyRepository.GetById(request.Id);
                    TenantDbContext.RunInTransaction(() =>
                    {
                        // AppendAndGetEntityStatusJson receives the existing status so the new
                        // entry is added to it rather than replacing it.
                        geaObjectProperty.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, geaObjectProperty.Status);
                        _geaObjectPropertyRepository.Update(geaObjectProperty);
                    });                   
                    response.StatusCode = "200";
                    response.Id = request.Id;
                    response.StatusMessage = "Object Deleted Successfully.";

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
        #endregion
        #region Private methods
        #region Init methods
        /// <summary>
        /// Builds every repository on the shared TenantDbContext. When the context is null it
        /// returns false and leaves the fields null.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
            {
                return false;
            }
            //Initialize repositories
            _geaObjectPropertyRepository = new GeaObjectPropertyRepository(TenantDbContext);
            _geaObjectPropertyWordRepository = new GeaObjectPropertyWordRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _enterpriseRepository = new EnterpriseRepository(TenantDbContext);
            _perspectiveRepository = new PerspectiveRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _enterprisePerspectiveRepository = new EnterprisePerspectiveRepository(TenantDbContext);
            _metaItemEPRepository = new MetaItemEnterprisePerspectiveRepository(TenantDbContext);
            _businessQuestionRepository = new BusinessQuestionRepository(TenantDbContext);
            return true;
        }
        #endregion

        #region Validate methods
        /// <summary>
        /// Checks that significantName names a GeaObjectSemanticWord member and that a record with
        /// objectId exists for that kind of owner. On failure it sets responseMessage to the text
        /// the caller returns.
        /// </summary>
        private bool IsValidObject(int objectId, string significantName, out string responseMessage)
        {
            // Enum.IsDefined with a string matches member names only, case-sensitively. So
            // "enterprise" or a numeric string fails with RequiredFieldMessage.
            if (!Enum.IsDefined(typeof(GeaObjectSemanticWord), significantName))
            {
                responseMessage = Resource.RequiredFieldMessage;
                return false;
            }
            GeaObjectSemanticWord geaObjectSemanticWord = (GeaObjectSemanticWord)Enum.Parse(typeof(GeaObjectSemanticWord), significantName);
            switch (geaObjectSemanticWord)
            {
                case GeaObjectSemanticWord.Enterprise:
                    IFieldPredicate parameterEnterprise = Predicates.Field<Enterprise>((m => m.Id), Operator.Eq, objectId, false);
                    if (!_enterpriseRepository.Exists(parameterEnterprise))
                    {
                        responseMessage = string.Format(Resource.RecordNotFound, "Enterprise");
                        return false;
                    }
                    break;
                case GeaObjectSemanticWord.Perspective:
                    IFieldPredicate parameterPerspective = Predicates.Field<Perspective>((m => m.Id), Operator.Eq, objectId, false);
                    if (!_perspectiveRepository.Exists(parameterPerspective))
                    {
                        responseMessage = string.Format(Resource.RecordNotFound, "Perspective");
                        return false;
                    }
                    break;
                // A sense meta item must pass two checks: IsSenseMetaitemExists on the
                // enterprise-perspective repository, then a plain MetaItem row lookup. Either
                // failing gives the same message.
                case GeaObjectSemanticWord.SenseMetaItem:
                    if (!_enterprisePerspectiveRepository.IsSenseMetaitemExists(objectId))
                    {
                        responseMessage = string.Format(Resource.RecordNotFound, "SenseMetaItem");
                        return false;
                    }
                    IFieldPredicate parameterMetaitem = Predicates.Field<MetaItem>((m => m.Id), Operator.Eq, objectId, false);
                    if (!_metaItemRepository.Exists(parameterMetaitem))
                    {
                        responseMessage = string.Format(Resource.RecordNotFound, "SenseMetaItem");
                        return false;
                    }
                    break;
                case GeaObjectSemanticWord.BusinessQuestion:
                    if (!_businessQuestionRepository.Exists(Predicates.Field<BusinessQuestion>(m => m.Id, Operator.Eq, objectId))) { responseMessage = string.Format(Resource.RecordNotFound, "Business Question"); return false; };
                    break;
                // Any other defined member passes without an existence check.
                default:
                    break;
            }
            responseMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Validation for the list request. It needs a positive owner Id and a valid owner kind and
        /// record. StatusCode stays "400" on failure and is reset to null on success, so the caller
        /// can set 200.
        /// </summary>
        private bool ValidateRequest(GeaObjectPropertyListRequest request, GeaObjectPropertiesResponse response)
        {
            response.StatusCode = "400";
            string responseMessage = string.Empty;

            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!this.IsValidObject(request.Id, request.SignificantName, out responseMessage))
            {
                response.StatusMessage = responseMessage;
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// Validation for a single-property Get. It requires a positive Id and an existing
        /// GeaObjectProperty row, which may already be marked deleted.
        /// </summary>
        private bool ValidateRequest(GeaObjectPropertyRequest request, GeaObjectPropertyResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            IFieldPredicate parameter = Predicates.Field<GeaObjectProperty>((m => m.Id), Operator.Eq, request.Id, false);
            if (!_geaObjectPropertyRepository.Exists(parameter))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "GeaObjectProperty");
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// Same checks as the Get overload, but for the CRUD response type used by Delete.
        /// </summary>
        private bool ValidateRequest(GeaObjectPropertyRequest request, GeaObjectPropertyCRUDResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            IFieldPredicate parameter = Predicates.Field<GeaObjectProperty>((m => m.Id), Operator.Eq, request.Id, false);
            if (!_geaObjectPropertyRepository.Exists(parameter))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "GeaObjectProperty");
                return false;
            }
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// Validation for create. It requires GeaObjectId, Name and SignificantName, a valid owner,
        /// and no existing property with the same name under that owner. The name is lowercased
        /// before the duplicate check.
        /// </summary>
        private bool ValidateRequest(GeaObjectPropertyPostRequest request, GeaObjectPropertyCRUDResponse response)
        {
            response.StatusCode = "400";
            string responseMessage = string.Empty;
            if (request.GeaObjectId <= 0 || string.IsNullOrEmpty(request.Name) || string.IsNullOrEmpty(request.SignificantName))
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else
            {
                if (!this.IsValidObject(request.GeaObjectId, request.SignificantName, out responseMessage))
                {
                    response.StatusMessage = responseMessage;
                    return false;
                }
                int semanticWordId = (int)Enum.Parse(typeof(GeaObjectSemanticWord), request.SignificantName);
                // Passes 0 as the first argument, where the Put overload passes the property's own
                // Id.
                if (this._geaObjectPropertyRepository.IsGEAObjectPropertyExistsWithName(0, request.GeaObjectId, semanticWordId, request.Name.ToLower(), (int)WordPurpose.Name))
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.SameName_ValidationMessage, "Proeprty");
                    return false;
                }
            }
            response.StatusCode = null;
            return true;
        }
        /// <summary>
        /// Validation for update. It requires a positive Id and a Name, an existing row, and no
        /// clashing name among the properties of the same owner. The owner and kind come from the
        /// stored row, not the request.
        /// </summary>
        private bool ValidateRequest(GeaObjectPropertyPutRequest request, GeaObjectPropertyCRUDResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0 || string.IsNullOrEmpty(request.Name))
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            else
            {
                IFieldPredicate parameter = Predicates.Field<GeaObjectProperty>((m => m.Id), Operator.Eq, request.Id, false);
                if (!_geaObjectPropertyRepository.Exists(parameter))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, "GeaObjectProperty");
                    return false;
                }
                var repoProperty = _geaObjectPropertyRepository.GetById(request.Id);
                // The stored row's own Id is passed as the first argument, with the lowercased new
                // name.
                if (this._geaObjectPropertyRepository.IsGEAObjectPropertyExistsWithName(request.Id, repoProperty.ObjectId, repoProperty.ObjectSemanticWordId, request.Name.ToLower(), (int)WordPurpose.Name))
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.SameName_ValidationMessage, "Proeprty");
                    return false;
                }
            }

            response.StatusCode = null;
            return true;
        }
        #endregion
        #region Operation methods
        #region Property word operation methods
        /// <summary>
        /// Links a word to a property for one purpose. CreateUpdateWord returns the Word Id for
        /// wordValue under the GeaObjectProperty semantic word. A null or empty wordValue writes
        /// nothing.
        /// </summary>
        private void AddGeaObjectPropertyWord(string wordValue, int geaObjectPropertyId, WordPurpose wordPurpose)
        {
            if (!string.IsNullOrEmpty(wordValue))
            {
                _geaObjectPropertyWordRepository.Add(new GeaObjectPropertyWord()
                {
                    GeaObjectPropertyId = geaObjectPropertyId,
                    WordPurpose = (int)wordPurpose,
                    Status = GetEntityStatusJson(EntityStatus.Created),
                    WordId = CreateUpdateWord(wordValue, (int)(SemanticWord.GeaObjectProperty), _wordRepository)
                });
            }
        }
        /// <summary>
        /// Replaces the word for one purpose. The existing link, if any, is marked Deleted in its
        /// word status JSON and kept, then a new link row is added. After an update, a property can
        /// therefore hold several links for the same purpose, with only the newest not marked
        /// deleted.
        /// </summary>
        private void UpdateGeaObjectPropertyWord(string wordValue, int geaObjectPropertyId, WordPurpose wordPurpose, GeaObjectPropertyWord geaObjectPropertyWord)
        {
            // mark the existing word as deleted and add the new one
            if (geaObjectPropertyWord != null)
            {
                geaObjectPropertyWord.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, geaObjectPropertyWord.Status);
                _geaObjectPropertyWordRepository.Update(geaObjectPropertyWord);
            }
            AddGeaObjectPropertyWord(wordValue, geaObjectPropertyId, wordPurpose);
        }
        #endregion

        #region Map(repository model to Dto) methods
        /// <summary>
        /// Maps each property in order. MapGeaObjectProperty catches its own errors, so this catch
        /// covers failures of the loop itself. A null list, for example, returns an empty list.
        /// </summary>
        private IList<GeaObjectPropertyDto> MapGeaObjectProperties(List<GeaObjectProperty> repoGeaObjectProperties)
        {
            IList<GeaObjectPropertyDto> geaObjectPropertyDtos = new List<GeaObjectPropertyDto>();
            try
            {
                foreach (GeaObjectProperty repoGeaObjectProperty in repoGeaObjectProperties)
                {
                    geaObjectPropertyDtos.Add(MapGeaObjectProperty(repoGeaObjectProperty) as GeaObjectPropertyDto);
                }

                return geaObjectPropertyDtos;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return geaObjectPropertyDtos;
            }
        }
        /// <summary>
        /// Builds the DTO by resolving the name, type and default value words. It needs
        /// repoGeaObjectProperty.Words to be loaded. Null input, or any exception during lookup,
        /// returns an empty GeaObjectPropertyDto instead of throwing.
        /// </summary>
        private object MapGeaObjectProperty(GeaObjectProperty repoGeaObjectProperty)
        {
            try
            {
                if (repoGeaObjectProperty == null)
                {
                    return new GeaObjectPropertyDto();
                }
                // All linked words are fetched in batches up front, so each purpose below is found
                // in memory without a query per word.
                List<Word> resultWords = this.GetWordList(repoGeaObjectProperty);

                //Get name word of the property
                var GeaObjectPropertyWord = repoGeaObjectProperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                // FirstOrDefault picks the first link for the purpose in Words order, whatever its
                // status.
                var GeaObjectPropertyName = GeaObjectPropertyWord != null ? resultWords.FirstOrDefault(obj => obj.Id == GeaObjectPropertyWord.WordId).Value : string.Empty;


                //Get type word of the property
                var geaObjectPropertyWordType = repoGeaObjectProperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.PropertyType);
                var GeaObjectPropertyType = geaObjectPropertyWordType != null ? resultWords.FirstOrDefault(obj => obj.Id == geaObjectPropertyWordType.WordId).Value : string.Empty;

                //Get default value word of the property
                var geaObjectPropertyWordValue = repoGeaObjectProperty.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.PropertyDefaultValue);
                var GeaObjectPropertyValue = geaObjectPropertyWordValue != null ? resultWords.FirstOrDefault(obj => obj.Id == geaObjectPropertyWordValue.WordId).Value : string.Empty;


                // SignificantName is read by treating ObjectSemanticWordId, the enum's int value
                // stored by Post, as a Word Id.
                return new GeaObjectPropertyDto
                {
                    Id = repoGeaObjectProperty.Id,
                    Name = GeaObjectPropertyName,
                    Type = GeaObjectPropertyType,
                    Value = GeaObjectPropertyValue,
                    GeaObjectId = repoGeaObjectProperty.ObjectId,
                    SignificantName = _wordRepository.GetById(repoGeaObjectProperty.ObjectSemanticWordId).Value,
                    Sequence = repoGeaObjectProperty.Sequence,
                    Status = GetDtoListObject<StatusDto>(repoGeaObjectProperty.Status),

                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new GeaObjectPropertyDto();
            }
        }
        /// <summary>
        /// Collects the WordId of every link on the property, including links marked deleted, and
        /// loads those words. The ids are sent in chunks of 999 per GetAllWords call. For example,
        /// 2,500 ids are loaded as 999, 999 and 502. No words gives an empty list and no query.
        /// </summary>
        private List<Word> GetWordList(GeaObjectProperty repoGeaObjectProperty)
        {
            List<int> wordIds = new List<int>();
            List<int> batchWordIds = new List<int>();
            List<Word> resultWords = new List<Word>();
            //Get word Id's
            foreach (var geaObjectPropertyWords in repoGeaObjectProperty.Words)
            {
                wordIds.Add(geaObjectPropertyWords.WordId);
            }
            //Get Words
            var takeCount = 999;//Limit exceed for predicate list
            for (int i = 0; i < wordIds.Count; i += takeCount)
            {
                batchWordIds = wordIds.Skip(i).Take(takeCount).ToList();
                var repoWords = _wordRepository.GetAllWords(batchWordIds);
                resultWords.AddRange(repoWords);
            }

            return resultWords;
        }
        /// <summary>
        /// Maps one property-word row to its DTO and turns the stored WordPurpose int into the enum
        /// member's name. Any exception is logged and an empty DTO is returned.
        /// </summary>
        private GeaObjectPropertyWordDto MapGeaObjectPropertyWord(GeaObjectPropertyWord repoGeaObjectPropertyWord)
        {
            try
            {
                return new GeaObjectPropertyWordDto
                {
                    Id = repoGeaObjectPropertyWord.Id,
                    GeaObjectPropertyId = repoGeaObjectPropertyWord.Id,
                    WordId = repoGeaObjectPropertyWord.WordId,
                    WordPurpose = ((WordPurpose)repoGeaObjectPropertyWord.WordPurpose).ToString(),
                    Status = GetDtoListObject<StatusDto>(repoGeaObjectPropertyWord.Status)
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new GeaObjectPropertyWordDto();
            }
        }

        #endregion
        #endregion

        #region GEA model specific methods
        /// <summary>
        /// Asks the repository for the next sequence number among properties of the same owner and
        /// kind. Post calls it before its transaction starts, and it relies on significantName
        /// having passed IsValidObject so that Enum.Parse succeeds.
        /// </summary>
        private int GetGeaObjectPropertyNextSequence(int objectId, string significantName)
        {
            return _geaObjectPropertyRepository.GetGeaObjectPropertyNextSequence(objectId, (int)Enum.Parse(typeof(GeaObjectSemanticWord), significantName));
        }


        #endregion
        #endregion
    }
}
