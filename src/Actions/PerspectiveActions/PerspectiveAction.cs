/*
 * Serves perspective records for one tenant: reading one or many, creating, renaming,
 * soft-deleting and restyling them, and reporting the outcome in response objects instead of
 * throwing. Each public action follows the same pattern: a matching ValidateRequest overload
 * presets a BadRequest (or Failed) status and clears it only on success. Then repository calls
 * run, writes inside TenantDbContext.RunInTransaction, and any exception is logged and turned into
 * an Error status with the exception text. Text fields (name, short name, description, display
 * name) are not columns on the perspective but separate word rows linked through PerspectiveWord
 * and tagged with a WordPurpose. Mapping back to a DTO therefore loads those words in batches and
 * joins them by id.
 */
using System.Net;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;

using TestSyncLibrary.Actions.CommonActions;

using TestSyncLibrary.Repository.Models;

using TestSyncLibrary.Resources.Resources;

using TestSyncLibrary.Common;

namespace TestSyncLibrary.Actions.PerspectiveActions
{
    /// <summary>
    /// Class having actions related to Perspectives. CRUD actions
    /// </summary>
    public class PerspectiveAction : AbstractAction
    {
        #region DECLARATION

        /// <summary>
        /// Repositories are created once per instance in InitializeRepositories and all share the
        /// tenant context passed to the constructor, so every write in one action can join the same
        /// transaction.
        /// </summary>
        PerspectiveRepository _perspectiveRepository;
        PerspectiveWordRepository _perspectiveWordRepository;
        EnterprisePerspectiveRepository _enterprisePerspectiveRepository;
        EnterpriseRepository _enterpriseRepository;
        EnterpriseWordRepository _enterpriseWordRepository;
        WordRepository _wordRepository;
        MetaItemRepository _metaItemRepository;
        /// <summary>
        /// Resolves the stored style string of a perspective into image, colour, border colour and
        /// shape when DTOs are built in MapPerspective.
        /// </summary>
        StyleAction styleAction;
        /// <summary>
        /// Appended to a perspective's name when a self enterprise is created for it, so "Sales"
        /// yields an enterprise named "Sales Enterprise".
        /// </summary>
        const string enterpriseSuffix = " Enterprise";
        /// <summary>
        /// Used only while validating a delete, to find meta items still attached to the
        /// perspective's enterprise link.
        /// </summary>
        MetaItemEnterprisePerspectiveRepository _metaItemEnterprisePerspectiveRepository;

        #endregion DECLARATION

        #region CONSTRUCTOR

        /// <summary>
        /// Both contexts are stored by the base class before InitializeRepositories runs, which is
        /// why the repositories can be built from TenantDbContext here.
        /// </summary>
        public PerspectiveAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            // The boolean result is ignored. With a null tenant context the repository fields stay
            // null, and each action's first repository call throws into its own catch block,
            // producing an Error response.
            InitializeRepositories();
        }

        #endregion CONSTRUCTOR

        #region PUBLIC METHODS

        /// <summary>
        /// GET action to fetch single Perspective
        /// </summary>
        /// <param name="request">requested object containing the id of Perspective</param>
        /// <returns>PerspectiveResponse containing perspective details if success, else error code and message</returns>
        /// 
        public PerspectiveResponse Get(PerspectiveRequest request)
        {
            // The response is created before the try so the catch block can fill in the same
            // object it would otherwise return.
            PerspectiveResponse response = new PerspectiveResponse();
            try
            {
                // On failed validation the response keeps the BadRequest status and message set by
                // ValidateRequest and is returned without touching the perspective.
                if (ValidateRequest(request, response))
                {
                    //Get Perspective Details repository object from database
                    Perspective repoPerspective = _perspectiveRepository.GetPerspective(request.Id);
                    // MapPerspective returns null when mapping throws, so a Success response can
                    // carry a null Perspective if one of its word rows cannot be resolved.
                    response.Perspective = MapPerspective(repoPerspective);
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

        /// <summary>
        /// GET action to fetch list of all Perspectives
        /// </summary>
        /// <param name="request">requested object containing the organisation id</param>
        /// <returns>PerspectiveResponse containing list of perspectives if success, else error code and message</returns>
        /// 
        public PerspectiveListResponse Get(PerspectiveListRequest request)
        {
            PerspectiveListResponse response = new PerspectiveListResponse();
            try
            {
                //Get list of Perspective repository objects based on search conditions
             
                IList<Perspective> repoPerspective = _perspectiveRepository.GetPerspectivesByEnterprise(request.OrgId).ToList();

                // Sorting happens after mapping because the name lives in a word row, not on the
                // entity. This overload does no validation, so any OrgId, including zero, goes
                // straight to the repository query.
                response.Perspectives = MapPerspectives(repoPerspective)
                            .OrderBy(p => p.Name).ToList();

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

        /// <summary>
        /// GET action to fetch list of Perspectives by enterprise
        /// </summary>
        /// <param name="request">requested object containing EnterpriseID</param>
        /// <returns>PerspectiveResponse containing list of Perspectives if success, else error code and message</returns>
        /// 
        public PerspectiveListResponse Get(PerspectiveListByEnterpriseRequest request)
        {
            PerspectiveListResponse response = new PerspectiveListResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    //Get list of Perspective repository objects based on search conditions
                    IList<Perspective> repoPerspective = _perspectiveRepository.GetPerspectivesOfEnterprise(request.Id).ToList();

                    // Perspectives that fail to map are dropped by MapPerspectives, so the list
                    // may be shorter than what the repository returned; ordering is by the
                    // resolved Name, with empty names first.
                    response.Perspectives = MapPerspectives(repoPerspective)
                                .OrderBy(p => p.Name).ToList();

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

        /// <summary>
        /// POST action to create new Perspective
        /// </summary>
        /// <param name="request">requested data model containing details</param>
        /// <returns>PerspectiveCRUDResponse containing resource id of successful Perspective creation else error code and message</returns>
        /// 
        public PerspectiveCRUDResponse Post(PerspectivePostRequest request)
        {
            PerspectiveCRUDResponse response = new PerspectiveCRUDResponse();
            try
            {
                // Validation needs a non-empty HostEnterpriseId and a name unique within that
                // enterprise; a null Name throws inside validation and reaches the catch below as
                // an Error response.
                if (ValidateRequest(request, response))
                {
                    var repoPerspective = new Perspective();
                    // The entity is prepared before the transaction starts, so a self enterprise
                    // requested through IsSelfEnterprise is created by a separate EnterpriseAction
                    // call outside this RunInTransaction block.
                    repoPerspective = PreparePerspectiveEntity(request);
                    // The perspective row, its enterprise link and up to four word rows are
                    // written as one unit; the link and word rows use repoPerspective.Id, so they
                    // depend on Add having assigned it first.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _perspectiveRepository.Add(repoPerspective);
                        // Failures inside this helper are logged and swallowed, so the perspective
                        // and its words are still written even if the enterprise link could not be
                        // added.
                        AddUpdatePerspectiveEnterprises(request.HostEnterpriseId, repoPerspective.Id);
                        // Each AddPerspectiveWord call skips null or empty values, so only the
                        // text fields actually supplied produce word rows.
                        AddPerspectiveWord(request.Name, repoPerspective.Id, WordPurpose.Name);
                        AddPerspectiveWord(request.DisplayName, repoPerspective.Id, WordPurpose.DisplayName);
                        AddPerspectiveWord(request.Description, repoPerspective.Id, WordPurpose.Description);
                        AddPerspectiveWord(request.ShortName, repoPerspective.Id, WordPurpose.ShortName);
                    });
                    // The id assigned by Add decides the outcome: a positive id is reported as
                    // created, otherwise a literal "404" status and a not-found message are
                    // returned.
                    if (repoPerspective.Id > 0)
                    {
                        response.Id = repoPerspective.Id;
                        response.StatusCode = StatusCode.Success;
                        response.StatusMessage = Resource.PerspectiveCreatedSuccessMessage;
                    }
                    else
                    {
                        response.StatusCode = "404";
                        response.StatusMessage = string.Format(Resource.RecordNotFound, "Perspective");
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

        /// <summary>
        /// PUT action to update Perspective details
        /// </summary>
        /// <param name="request">requested data model containing details</param>
        /// <returns>PerspectiveCRUDResponse containing resource id of successful Perspective updation else error code and message</returns>
        /// 
        public PerspectiveCRUDResponse Put(PerspectivePutRequest request)
        {
            PerspectiveCRUDResponse response = new PerspectiveCRUDResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    // All four text fields are compared and replaced as one unit, so a failure on
                    // any field rolls back the changes to the others as well.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        // UpdatePerspectiveWord replaces a word only when its value differs from
                        // the stored one. Sending an empty ShortName, Description or DisplayName
                        // therefore marks the existing word deleted and adds none, which clears
                        // that field.
                        UpdatePerspectiveWord(request.Name, request.Id, WordPurpose.Name);
                        UpdatePerspectiveWord(request.ShortName, request.Id, WordPurpose.ShortName);
                        UpdatePerspectiveWord(request.Description, request.Id, WordPurpose.Description);
                        UpdatePerspectiveWord(request.DisplayName, request.Id, WordPurpose.DisplayName);
                    });
                    // The id echoed back is the request id, since updating words never creates a
                    // new perspective row.
                    response.Id = request.Id;
                    response.StatusCode = StatusCode.Success;
                    response.StatusMessage = Resource.PerspectiveUpdatedSuccessMessage;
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

        /// <summary>
        /// DELETE action to delete Perspective
        /// </summary>
        /// <param name="request">requested object containing the id of Perspective</param>
        /// <returns>PerspectiveCRUDResponse containing response code and message</returns>
        ///
        public PerspectiveCRUDResponse Delete(PerspectiveDeleteRequest request)
        {
            PerspectiveCRUDResponse response = new PerspectiveCRUDResponse();
            try
            {
                if (ValidateDeleteRequest(request, response))
                {
                    // Deletion is a soft delete: the row stays and a Deleted entry is appended to
                    // its JSON status history.
                    Perspective repoPerspective = _perspectiveRepository.GetById(request.Id);
                    // The status column holds a JSON list of status entries; any one of them being
                    // Deleted counts as already deleted, regardless of what entries follow it.
                    IEnumerable<StatusDto> repoStatus = GetDtoListObject<StatusDto>(repoPerspective.Status);
                    if (!repoStatus.Any(w => w.Status.Equals((int)EntityStatus.Deleted)))
                    {
                        // The new Deleted entry is appended to the existing history rather than
                        // replacing it, so earlier Created and other entries remain visible in
                        // Status.
                        repoPerspective.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, repoPerspective.Status);
                        TenantDbContext.RunInTransaction(() =>
                        {
                            _perspectiveRepository.Update(repoPerspective);
                        });
                        response.Id = request.Id;
                        response.StatusCode = StatusCode.Success;
                        response.StatusMessage = Resource.PerspectiveDeletedSuccessMessage;
                    }
                    else
                    {
                        // A second delete of the same perspective is reported as Failed with the
                        // request id, not as an error, so callers can tell it apart from a
                        // database failure.
                        response.Id = request.Id;
                        response.StatusCode = StatusCode.Failed;
                        response.StatusMessage = string.Format(Resource.RecordAlreadyDeleted, "Perspective");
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

        /// <summary>
        /// PUT action to update the style of a perspective
        /// </summary>
        /// <param name="request">requested data model containing details</param>
        /// <returns>PerspectiveCRUDResponse containing resource id of successful Perspective updation else error code and message</returns>
        ///
        public PerspectiveCRUDResponse Put(PerspectiveStyleRequest request)
        {
            PerspectiveCRUDResponse response = new PerspectiveCRUDResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    // Reading and writing the perspective happen in the same transaction, so the
                    // style change is applied to the row as it stands at that point; only the
                    // Style column value is changed on the entity before saving.
                    TenantDbContext.RunInTransaction(() =>
                    {
                        var perspective = _perspectiveRepository.GetById(request.Id);
                        perspective.Style = request.Style;
                        _perspectiveRepository.Update(perspective);
                    });
                    response.Id = request.Id;
                    response.StatusCode = StatusCode.Success;
                    response.StatusMessage = Resource.PerspectiveUpdatedSuccessMessage;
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

        #endregion PUBLIC METHODS

        #region VALIDATION

        /// <summary>
        /// Instatiates all the required Repository objects
        /// </summary>
        /// <returns></returns>
        /// 
        private bool InitializeRepositories()
        {
            // Without a tenant context no repository can be built, so the method stops early and
            // leaves all repository fields null.
            if (TenantDbContext == null)
            {
                return false;
            }
            // Every repository receives the same TenantDbContext, so writes issued through
            // different repositories inside RunInTransaction share one transaction.
            _perspectiveRepository = new PerspectiveRepository(TenantDbContext);
            _enterprisePerspectiveRepository = new EnterprisePerspectiveRepository(TenantDbContext);
            _perspectiveWordRepository = new PerspectiveWordRepository(TenantDbContext);
            _enterpriseRepository = new EnterpriseRepository(TenantDbContext);
            _enterpriseWordRepository = new EnterpriseWordRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            // StyleAction is given both contexts, mirroring this action's own constructor, because
            // it is itself an action built on the same base class.
            styleAction = new StyleAction(TenantDbContext,MongoDatabase);
            _metaItemEnterprisePerspectiveRepository = new MetaItemEnterprisePerspectiveRepository(TenantDbContext);
            return true;
        }

        /// <summary>
        /// Validates the PUT action request to UPDATE Perspective details
        /// </summary>
        /// <param name="request">requested object containing data with which Perspective details has to be updated</param>
        /// <param name="response">response object containing status of object</param>
        /// <returns>returns ture if validation successful, else stops the execution returning the response</returns>
        /// 
        private bool ValidateRequest(PerspectivePutRequest request, PerspectiveCRUDResponse response)
        {
            // BadRequest is set first so every early return below leaves that status in place;
            // only a full pass clears it to null for the caller to overwrite with Success.
            response.StatusCode = StatusCode.BadRequest;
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
            if (!IsPerspectiveExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Perspective");
                return false;
            }
            // Name uniqueness is scoped to the host enterprise the perspective is linked to, so
            // the enterprise is looked up from the existing link rather than taken from the
            // request.
            var enterpriseId = _enterprisePerspectiveRepository.GetEnterpriseIdFromPerspective(request.Id);
            // The name is lowercased before the lookup and the perspective's own id is passed, so
            // renaming "Sales" to "SALES" on the same perspective does not count as a clash with
            // itself.
            if (_perspectiveRepository.IsPerspectiveExistsWithName(request.Name.ToLower(), request.Id, enterpriseId.HostEnterpriseId))
            {
                response.StatusMessage = string.Format(Resource.SameName_ValidationMessage, "Perspective");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// A plain existence check by primary key, used by every validator that receives a
        /// perspective id.
        /// </summary>
        public bool IsPerspectiveExists(int perspectiveId)
        {
            IFieldPredicate predicate = Predicates.Field<Perspective>(p => p.Id, Operator.Eq, perspectiveId);
            return _perspectiveRepository.Exists(predicate);
        }

        /// <summary>
        /// Used both in validation and before linking a new perspective to its host enterprise in
        /// AddUpdatePerspectiveEnterprises.
        /// </summary>
        public bool IsEnterpriseExists(int enterpriseId)
        {
            IFieldPredicate predicate = Predicates.Field<Enterprise>(e => e.Id, Operator.Eq, enterpriseId);
            return _enterpriseRepository.Exists(predicate);
        }

        /// <summary>
        /// Validates the POST action request to create new Perspective
        /// </summary>
        /// <param name="request">request object containing details using which new Perspective must be created</param>
        /// <param name="response">response object containing status of object</param>
        /// <returns>returns ture if validation successful, else stops the execution returning the response</returns>
        /// 
        private bool ValidateRequest(PerspectivePostRequest request, PerspectiveCRUDResponse response)
        {
            response.StatusCode = StatusCode.BadRequest;
            // A zero or negative host enterprise id is reported as a missing selection rather than
            // an invalid request.
            if (request.HostEnterpriseId <= 0)
            {
                response.StatusMessage = string.Format(Resource.PleaseSelectMessage, "Enterprise");
                return false;
            }
            // An exclude id of 0 means no existing perspective is skipped, so any perspective in
            // the host enterprise with the same lowercased name blocks the create.
            if (_perspectiveRepository.IsPerspectiveExistsWithName(request.Name.ToLower(), 0, request.HostEnterpriseId))
            {
                response.StatusMessage = string.Format(Resource.SameName_ValidationMessage, "Perspective");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates the GET action request to fetch Perspectives by enterprise
        /// </summary>
        /// <param name="request">requested object containing enterpriseId</param>
        /// <param name="response">response object containing status of object</param>
        /// <returns>returns ture if validation successful, else stops the execution returning the response</returns>
        private bool ValidateRequest(PerspectiveListByEnterpriseRequest request, PerspectiveListResponse response)
        {
            // Same preset-then-clear pattern as the other validators: the enterprise id must be
            // positive and must refer to an existing enterprise.
            response.StatusCode = StatusCode.BadRequest;
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            // The enterprise must exist before its perspectives are listed, so an unknown id
            // returns a not-found message instead of an empty list.
            if (!IsEnterpriseExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Enterprise");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates the GET action request to fetch Perspective by ID
        /// </summary>
        /// <param name="request">requested object containing ID of Perspective</param>
        /// <param name="response">response object containing status of object</param>
        /// <returns>returns ture if validation successful, else stops the execution returning the response</returns>
        /// 
        private bool ValidateRequest(PerspectiveRequest request, PerspectiveResponse response)
        {
            // Used by the single-perspective Get; the id must be positive and refer to an existing
            // perspective.
            response.StatusCode = StatusCode.BadRequest;
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsPerspectiveExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Perspective");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates a request carrying the ID of a Perspective.
        /// </summary>
        /// <param name="request">requested object containing ID of Perspective</param>
        /// <param name="response">response object containing status of object</param>
        /// <returns>returns ture if validation successful, else stops the execution returning the response</returns>
        /// 
        private bool ValidateRequest(PerspectiveRequest request, PerspectiveCRUDResponse response)
        {
            // Same id checks as the overload above, but writes into a PerspectiveCRUDResponse
            // instead of a PerspectiveResponse.
            response.StatusCode = StatusCode.BadRequest;
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsPerspectiveExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Perspective");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates the PUT action request to UPDATE Perspective details.
        /// </summary>
        /// <param name="request">requested object containing style details to be updated</param>
        /// <param name="response">response object containing status of object</param>
        /// <returns>returns ture if validation successful, else stops the execution returning the response</returns>
        /// 

        private bool ValidateRequest(PerspectiveStyleRequest request, PerspectiveCRUDResponse response)
        {
            // Only the id is checked; the Style value itself is stored as given without validation
            // here.
            response.StatusCode = StatusCode.BadRequest;
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            if (!IsPerspectiveExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Perspective");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        #endregion VALIDATION

        #region HELPER METHODS

        /// <summary>
        /// Validates the DELETE action request to delete Perspective
        /// </summary>
        /// <param name="request">requested object containing the details of Perspective</param>
        /// <param name="response">response object containing status of object</param>
        /// <returns>returns ture if validation successful, else stops the execution returning the response</returns>
        /// 
        private bool ValidateDeleteRequest(PerspectiveDeleteRequest request, PerspectiveCRUDResponse response)
        {
            // Unlike the other validators, success is not the default: result starts false and
            // becomes true only when an enterprise link is found and it has no meta items
            // attached.
            bool result = false;
            // Failed is preset rather than BadRequest, and it is only replaced by Success on the
            // path where the delete may go ahead.
            response.StatusCode = StatusCode.Failed;
            try
            {
                if (request.Id <= 0)
                {
                    response.StatusMessage = Resource.InvalidRequestMessage;
                    return false;
                }
                if (!IsPerspectiveExists(request.Id))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, "Perspective");
                    return false;
                }
                // The link is looked up for the specific enterprise named in the request; if none
                // is found, enterprisePerspectiveId is 0, result stays false and no message is set
                // on this path.
                int enterprisePerspectiveId = _enterprisePerspectiveRepository.GetListOfEnterprisePerspective(request.EnterpriseId, request.Id).Select(i => i.Id).FirstOrDefault();
                if (enterprisePerspectiveId > 0)
                {
                    // Meta items are found through the enterprise-perspective link id, not the
                    // perspective id, so only items attached via this enterprise block the delete.
                    IEnumerable<MetaItemEnterprisePerspective> metaItemEnterprisePerspectives = _metaItemEnterprisePerspectiveRepository.GetMetaItemListOnEnterprisePerspective( new List<int> { enterprisePerspectiveId } );
                    List<int> metaItemIds = metaItemEnterprisePerspectives.Select(s => s.MetaItemId).ToList();
                    // Any attached meta item blocks deletion; their names are listed in the
                    // message so the user can see which ones to remove first.
                    if (metaItemIds.Count() > 0)
                    {
                        string error = GetErrorMessage(metaItemIds);
                        response.StatusMessage = Resource.PerspectiveHasMetaItems + error;
                        result = false;
                    }
                    else
                    {
                        // StatusCode is set to Success here, and Delete later overwrites it again
                        // with Success after the soft delete is saved.
                        response.StatusCode = StatusCode.Success;
                        response.StatusMessage = string.Empty;
                        result = true;
                    }
                }
            }
            catch(Exception) { result = false; }
            // Exceptions from any lookup above are swallowed and yield false, leaving whatever
            // status and message had been set at that moment.
            return result;
        }

        /// <summary>
        /// Get Error Message
        /// </summary>
        /// <param name="metaItemIds">metaItemIds</param>
        /// <returns></returns>
        private string GetErrorMessage(IEnumerable<int> metaItemIds)
        {
            // Collects the display name of each blocking meta item; items with no words or no Name
            // word are skipped, so the list can be shorter than metaItemIds.
            List<string> errors = new List<string>();
            // The three extra arguments are passed through to the repository unchanged; the result
            // is materialised before the loop so each meta item is resolved once.
            foreach (var metaItem in _metaItemRepository.GetMetaItems(metaItemIds.ToList(), true, true, 0).ToList())
            {
                if (metaItem.Words != null && metaItem.Words.Count > 0)
                {
                    // Only the first word tagged with the Name purpose is used for each meta item.
                    var word = metaItem.Words.FirstOrDefault(miw => miw.WordPurpose == (int)WordPurpose.Name);
                    if (word != null)
                    {
                        // Each name costs one extra query by word id; a word id with no matching
                        // row is skipped rather than failing the whole message.
                        var repoWord = _wordRepository.GetById(word.WordId);
                        if (repoWord != null)
                        {
                            errors.Add(repoWord.Value);
                        }
                    }
                }
            }
            // Even with no names collected, an HTML list wrapper is still returned and appended to
            // the message.
            return CreateErrorMessage(errors);
        }

        /// <summary>
        /// Create error message
        /// </summary>
        /// <param name="errors">errors</param>
        /// <returns></returns>
        private string CreateErrorMessage(List<string> errors)
        {
            // Builds an HTML unordered list with one item per name, HTML-encoding each name first;
            // for example ["A","B&C"] becomes "<ul><li>A</li><li>B&amp;C</li></ul>", and an empty
            // list becomes "<ul><li></li></ul>".
            return "<ul><li>" + string.Join("</li><li>", errors.Select(name => WebUtility.HtmlEncode(name)).ToArray()) + "</li></ul>";
        }

        /// <summary>
        /// Adds one link row between the new perspective and its host enterprise. An unknown
        /// enterprise id adds nothing, and exceptions are logged but not rethrown, so the
        /// surrounding transaction is not aborted by this step.
        /// </summary>
        private void AddUpdatePerspectiveEnterprises(int hostEnterpriseId, int repoPerspectiveId)
        {
            try
            {
                // The enterprise is checked again even though Post validated the id as positive,
                // because positive does not guarantee the enterprise row exists.
                if (IsEnterpriseExists(hostEnterpriseId))
                {
                    _enterprisePerspectiveRepository.Add(new EnterprisePerspective { PerspectiveId = repoPerspectiveId, HostEnterpriseId = hostEnterpriseId });
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Creates a companion enterprise for a perspective through the enterprise action's own
        /// Post, returning its new id or 0 on any failure.
        /// </summary>
        private int AddEnterprise(string enterpriseName)
        {
            try
            {
                // The suffixed name is used for name, description and display name alike, so
                // "Sales" produces three fields all reading "Sales Enterprise".
                enterpriseName = enterpriseName + enterpriseSuffix;
                var enterprisePostRequest = new Actions.EnterpriseActions.EnterprisePostRequest
                {
                    Name = enterpriseName,
                    Description = enterpriseName,
                    DisplayName = enterpriseName,
                };
                // A new EnterpriseAction is built on the same tenant and Mongo contexts, so the
                // enterprise is written to the same tenant database but through that action's own
                // validation and transaction handling.
                var EnterpriseAction = new TestSyncLibrary.Actions.EnterpriseActions.EnterpriseAction(TenantDbContext,this.MongoDatabase) { TenantDbContext = TenantDbContext };
                var response = EnterpriseAction.Post(enterprisePostRequest);

                // The id comes from the enterprise response whatever its status; a rejected
                // enterprise post yields whatever id that response carries, and 0 here leaves the
                // perspective without a self enterprise.
                return response.Id;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return 0;
            }

        }
        /// <summary>
        /// Builds the unsaved perspective entity: a Created status JSON plus an optional self
        /// enterprise. Returns null if anything throws, after logging it.
        /// </summary>
        private Perspective PreparePerspectiveEntity(PerspectivePostRequest request)
        {
            try
            {
                // Status is stored as JSON produced by the base class, starting the history that
                // Delete later appends to.
                Perspective repoPerspective = new Perspective
                {
                    Status = GetEntityStatusJson(EntityStatus.Created)
                };

                int enterpriseId = 0;
                // Only when the request asks for a self enterprise is one created, named after the
                // perspective.
                if (request.IsSelfEnterprise)
                {
                    enterpriseId = AddEnterprise(request.Name);
                }
                // An id of 0, whether because no self enterprise was requested or because
                // AddEnterprise failed, is stored as null rather than 0, so the column never holds
                // a zero enterprise id.
                if (enterpriseId ==0)
                {
                    repoPerspective.SelfEnterpriseId = null;
                }
                else
                {
                    repoPerspective.SelfEnterpriseId = enterpriseId;
                }
                return repoPerspective;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Returning null makes Post's Add call receive no entity, and the resulting
                // exception is reported by Post's catch block.
                return null;
            }
        }


        /// <summary>
        /// Maps each entity independently so one bad perspective does not prevent the rest from
        /// being returned.
        /// </summary>
        private IList<PerspectiveDto> MapPerspectives(IList<Perspective> repoPerspectives)
        {
            IList<PerspectiveDto> perspectives = new List<PerspectiveDto>();

            try
            {
                // A perspective that fails to map (null) is left out, so the others are still
                // listed.
                foreach (Perspective repoPerspective in repoPerspectives)
                {
                    PerspectiveDto perspective = MapPerspective(repoPerspective);
                    if (perspective != null)
                    {
                        perspectives.Add(perspective);
                    }
                }
                return perspectives;
            }
            catch (Exception ex)
            {
                // If the enumeration itself throws, the DTOs mapped so far are returned rather
                // than an empty list.
                Logger.Error(ex);
                return perspectives;
            }
        }
        /// <summary>
        /// A null entity maps to an empty DTO. Any exception during mapping yields null, which
        /// MapPerspectives leaves out of list results.
        /// </summary>
        private PerspectiveDto MapPerspective(Perspective repoPerspective)
        {
            try
            {
                // A null entity produces a default DTO rather than null, so MapPerspectives keeps
                // it in list results while Get returns it as an empty perspective.
                if (repoPerspective == null)
                {
                    return new PerspectiveDto();
                }
                // All words of the perspective are fetched in one batched pass, so each text field
                // below is resolved in memory from wordList instead of by separate queries.
                List<Word> wordList = GetWordList(repoPerspective);
                PerspectiveWord perspectiveNameWord = repoPerspective.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                // Each text field takes the first PerspectiveWord with the matching purpose; a
                // missing link gives an empty string, but a link whose word id is absent from
                // wordList throws and makes the whole mapping return null.
                string name = perspectiveNameWord != null ? wordList.FirstOrDefault(obj => obj.Id == perspectiveNameWord.WordId).Value : string.Empty;
                PerspectiveWord perspectiveShortNameWord = repoPerspective.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.ShortName);
                string shortName = perspectiveShortNameWord != null ? wordList.FirstOrDefault(obj => obj.Id == perspectiveShortNameWord.WordId).Value : string.Empty;
                PerspectiveWord perspectiveDescriptionWord = repoPerspective.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Description);
                string description = perspectiveDescriptionWord != null ? wordList.FirstOrDefault(obj => obj.Id == perspectiveDescriptionWord.WordId).Value : string.Empty;
                PerspectiveWord perspectiveDisplayNameWord = repoPerspective.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.DisplayName);
                string displayName = perspectiveDisplayNameWord != null ? wordList.FirstOrDefault(obj => obj.Id == perspectiveDisplayNameWord.WordId).Value : string.Empty;

                // Style details are derived from the stored style string; each part that comes
                // back null is replaced below with an empty ImageDto, ShapeDto or empty string.
                var style = styleAction.GetStyleDetails(repoPerspective.Style);

                List<HostEnterprises> hostEnterprises = new List<HostEnterprises>();
                // Enterprises holds the linked enterprise ids, and each becomes one
                // HostEnterprises entry in the same order.
                hostEnterprises.AddRange(repoPerspective.Enterprises
                    .Select(s => new HostEnterprises { EnterpriseId = s }).ToList());

                // SignificantName and SignificantWordId both come from the Perspective member of
                // GeaObjectSemanticWord, so they are the same for every perspective.
                return new PerspectiveDto
                {
                    Id = repoPerspective.Id,
                    SelfEnterpriseId = repoPerspective.SelfEnterpriseId,
                    SignificantName = GeaObjectSemanticWord.Perspective.ToString(),
                    SignificantWordId = (int)GeaObjectSemanticWord.Perspective,
                    Name = name,
                    ShortName = shortName,
                    Description = description,
                    DisplayName = displayName,
                    Image = style.Image != null ? style.Image : new ImageDto(),
                    Color = style.Color != null ? style.Color : string.Empty,
                    BorderColor = style.BorderColor != null ? style.BorderColor : string.Empty,
                    Shape = style.Shape != null ? style.Shape : new ShapeDto(),
                    Style = repoPerspective.Style != null ? repoPerspective.Style : string.Empty,
                    HostEnterprises = hostEnterprises,
                    Status = GetDtoListObject<StatusDto>(repoPerspective.Status),
                };
            }
            catch (Exception ex)
            {
                // Any exception while mapping, including a missing word or a failing style lookup,
                // is logged and turns this perspective into null.
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Creates or reuses a word for the value and links it to the perspective with the given
        /// purpose; null or empty values are skipped entirely, so no empty word rows are created.
        /// </summary>
        private void AddPerspectiveWord(string wordValue, int perspectiveId, WordPurpose wordPurpose)
        {
            // This check is what lets Put clear a field: an empty value after the old word was
            // marked deleted leaves no active word of that purpose.
            if (!String.IsNullOrEmpty(wordValue))
            {
                _perspectiveWordRepository.Add(new PerspectiveWord
                {
                    PerspectiveId = perspectiveId,
                    WordPurpose = (int)wordPurpose,
                    Status = GetEntityStatusJson(EntityStatus.Created),
                    WordId = CreateUpdateWord(wordValue, (int)GeaObjectSemanticWord.Perspective, _wordRepository)
                });
            }
        }

        /// <summary>
        /// Compares the stored text with the requested text and rewrites only on a difference, so
        /// an unchanged field creates no new word rows or status entries.
        /// </summary>
        private void UpdatePerspectiveWord(string wordValue, int perspectiveId, WordPurpose wordPurpose)
        {
            // The stored value is never null (it defaults to an empty string), so Equals is safe
            // on it; a null request value never equals it and always goes through the
            // delete-and-add path, where nothing is added.
            if (!GetPerspectiveWordValue(perspectiveId, wordPurpose).Equals(wordValue))
            {
                DeleteAndAddPerspectiveWord(wordValue, perspectiveId, wordPurpose);
            }
        }

        /// <summary>
        /// Returns the current text for one purpose of a perspective, or an empty string when no
        /// word of that purpose is linked.
        /// </summary>
        public string GetPerspectiveWordValue(int perspectiveId, WordPurpose wordPurpose)
        {
            string wordValue = String.Empty;
            // The repository returns a single PerspectiveWord for the id and purpose, used both
            // here and in DeleteAndAddPerspectiveWord to find the current link.
            PerspectiveWord repoWord = _perspectiveRepository.GetPerspectiveWord(perspectiveId, (int)wordPurpose);
            if (repoWord != null)
            {
                // The link is followed to the Word row for its text; a link pointing to a missing
                // word row throws here.
                wordValue = _wordRepository.GetById(repoWord.WordId).Value;
            }
            return wordValue;
        }

        /// <summary>
        /// Words are not edited in place: the old link is marked deleted in its status JSON and a
        /// new link is added, so the history of earlier values is kept.
        /// </summary>
        private void DeleteAndAddPerspectiveWord(string wordValue, int perspectiveId, WordPurpose wordPurpose)
        {
            // When no link exists yet, nothing is marked deleted and the value is simply added as
            // a new word.
            PerspectiveWord existingPerspectiveWord = _perspectiveRepository.GetPerspectiveWord(perspectiveId, (int)wordPurpose);
            if (existingPerspectiveWord != null)
            {
                // The Deleted entry is appended to the link's existing status history using the
                // word status enum, not the entity status enum used for perspectives.
                existingPerspectiveWord.Status = AppendAndGetWordStatusJson(WordStatus.Deleted, existingPerspectiveWord.Status);
                _perspectiveWordRepository.Update(existingPerspectiveWord);
            }
            // AddPerspectiveWord skips empty values, so an empty new value leaves only the deleted
            // old link.
            AddPerspectiveWord(wordValue, perspectiveId, wordPurpose);
        }

        /// <summary>
        /// Loads every Word referenced by the perspective's word links, in batches, for
        /// MapPerspective to join against by id.
        /// </summary>
        private List<Word> GetWordList(Perspective repoPerspective)
        {
            List<int> wordIds = new List<int>();
            List<int> chunckWordIds = new List<int>();
            List<Word> Words = new List<Word>();

            // Word ids are collected in link order; duplicates are kept and passed to the
            // repository as they are.
            foreach (var perspectiveWord in repoPerspective.Words)
            {
                wordIds.Add(perspectiveWord.WordId);
            }

            // Each repository query receives at most 999 ids. For example, 2500 ids are fetched as
            // three batches of 999, 999 and 502.
            const int intervalCount = 999;
            // With no linked words the loop never runs and an empty list is returned, so
            // MapPerspective resolves every field to an empty string.
            for (int i = 0; i < wordIds.Count; i = i + intervalCount)
            {
                // Skip and Take are applied to the full id list on each pass, so batch i covers
                // ids from i up to i + 998.
                chunckWordIds = wordIds.Skip(i).Take(intervalCount).ToList();
                var repoWords = _wordRepository.GetAllWords(chunckWordIds);
                Words.AddRange(repoWords);
            }
            return Words;
        }
        #endregion HELPER METHODS
        public IEnumerable<object> metaItemEnterprisePerspectives { get; set; }
    }
}
