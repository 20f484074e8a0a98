/*
 * Handles reading, creating and soft-deleting directed links between two perspectives, each stored
 * as a RelaventRelation row holding a from and a to perspective id. Each public method builds its
 * response and runs a matching validator, which sets StatusCode to "400" and a message on failure.
 * It then calls the link repository and maps rows to RelaventRelationDto through
 * MapPerspectiveRelation. Writes run inside TenantDbContext.RunInTransaction, and deletion updates
 * the row's Status instead of removing it. Any exception reaching a public method is turned into
 * InvalidRequestMessage followed by the exception text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.PerspectiveActions
{
    public class RelaventRelationAction : AbstractAction
    {
        /// <summary>
        /// Both repositories are built once from the tenant context by InitializeRepositories and
        /// stay null if that context is null.
        /// </summary>
        private PerspectiveRelationRepository _perspectiveRelationRepository;
        private PerspectiveRepository _perspectiveRepository;

        /// <summary>
        /// The result of InitializeRepositories is not checked here; with no context every later
        /// request fails inside its try block and returns through the catch message.
        /// </summary>
        public RelaventRelationAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            // Initialize repositories
            InitializeRepositories();
        }
        /// <summary>
        /// Here request.Id is a perspective id, and the response holds every link the repository
        /// returns for it.
        /// </summary>
        public PerspectiveRelationListResponse Get(RelaventRelationListRequest request)
        {
            var response = new PerspectiveRelationListResponse();
            try
            {
                // Validate the request 
                if (this.ValidateRequest(request, response))
                {
                    // The result is materialised with ToList because MapPerspectiveRelations takes
                    // an IList.
                    var repoPerspectiveRelations = _perspectiveRelationRepository.GetAllPerspectiveRelaventRelations(request.Id).ToList();
                    response.PerspectiveRelations = this.MapPerspectiveRelations(repoPerspectiveRelations);
                }

                return response;
            }
            catch (Exception ex)
            {
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Validation already requires the pair to exist, so the second lookup below is expected to
        /// find that same row.
        /// </summary>
        public PerspectiveRelationResponse Get(RelaventRelationRequest request)
        {
            var response = new PerspectiveRelationResponse();
            try
            {
                // Validate the request 
                if (this.ValidateRequest(request, response))
                {
                    var repoPerspectiveRelation = GetPerspectiveRelationEntity(request);
                    response.PerspectiveRelation = this.MapPerspectiveRelation(repoPerspectiveRelation);
                }

                return response;
            }
            catch (Exception ex)
            {
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }

        public PerspectiveRelationResponse Post(RelaventRelationRequest request)
        {
            var response = new PerspectiveRelationResponse();
            try
            {
                // Validate the request 
                if (this.ValidatePostRequest(request, response))
                {
                    // The starting value lets the variable be read after the lambda, since an
                    // assignment made inside a lambda does not count as assigned for the enclosing
                    // method; the lambda replaces it unless it throws.
                    RelaventRelation repoPerspectiveRelation = new RelaventRelation();
                    // Execute within a transaction
                    TenantDbContext.RunInTransaction(() =>
                    {
                        // Reuse an existing link for the pair so the pair keeps a single row, else add one
                        repoPerspectiveRelation = _perspectiveRelationRepository.GetPerspectiveRelations(request.FromId, request.ToId).FirstOrDefault()
                            ?? _perspectiveRelationRepository.Add(this.PreparePerspectiveRelationEntity(request));
                    });

                    // Map repo domains to dto
                    if (repoPerspectiveRelation.Id > 0) response.PerspectiveRelation = this.MapPerspectiveRelation(repoPerspectiveRelation);
                }

                // Post sets no success StatusCode, so callers see a filled PerspectiveRelation as
                // the sign that it worked.
                return response;
            }
            catch (Exception ex)
            {
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Validation passes only when exactly one row exists for the FromId and ToId pair, so the
        /// lookup below reads the row that delete will mark.
        /// </summary>
        public PerspectiveRelationResponse Delete(RelaventRelationRequest request)
        {
            var response = new PerspectiveRelationResponse();
            try
            {
                // Validate the request 
                if (this.ValidateRequest(request, response))
                {
                    // Get Perspective Relation Entity
                    var repoPerspectiveRelation = GetPerspectiveRelationEntity(request);

                    // Execute within a transaction
                    TenantDbContext.RunInTransaction(() =>
                    {
                        //Update Status
                        repoPerspectiveRelation.Status = this.AppendAndGetEntityStatusJson(EntityStatus.Deleted, repoPerspectiveRelation.Status);
                        // Update Perspective Relation repository
                        _perspectiveRelationRepository.Update(repoPerspectiveRelation);
                    });
                    // Map repo databse to response
                    response.PerspectiveRelation = this.MapPerspectiveRelation(repoPerspectiveRelation);
                    // Only this pair-based Delete reports "200" and a success message.
                    response.StatusCode = "200";
                    response.StatusMessage = Resource.DeleteSuccessMessage;
                }

                return response;
            }
            catch (Exception ex)
            {
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Here request.Id names a link row, not a perspective. On success StatusCode stays null as
        /// validation left it, and no success message is set.
        /// </summary>
        public PerspectiveRelationResponse Delete(RelaventRelationListRequest request)
        {
            var response = new PerspectiveRelationResponse();
            try
            {
                // Validate the request 
                if (this.ValidateRequest(request, response))
                {
                    // Get Perspective Relation Entity
                    var repoPerspectiveRelation = this._perspectiveRelationRepository.GetById(request.Id);

                    // Execute within a transaction
                    TenantDbContext.RunInTransaction(() =>
                    {
                        //Update Status
                        repoPerspectiveRelation.Status = this.AppendAndGetEntityStatusJson(EntityStatus.Deleted, repoPerspectiveRelation.Status);
                        // Update Perspective Relation repository
                        _perspectiveRelationRepository.Update(repoPerspectiveRelation);
                    });
                    // Map repo database to response
                    response.PerspectiveRelation = this.MapPerspectiveRelation(repoPerspectiveRelation);
                }

                return response;
            }
            catch (Exception ex)
            {
                response.StatusMessage = Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }

        #region Private methods

        /// <summary>
        /// Returns false without building repositories when there is no tenant context.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
                return false;

            _perspectiveRelationRepository = new PerspectiveRelationRepository(TenantDbContext);
            _perspectiveRepository = new PerspectiveRepository(TenantDbContext);
            return true;
        }

        /// <summary>
        /// Overload used by the list-shaped Delete: Id must be positive and name an existing
        /// link, which Delete then reads by that same Id.
        /// </summary>
        private bool ValidateRequest(RelaventRelationListRequest request, PerspectiveRelationResponse response)
        {
            // StatusCode is set to "400" first so that each early return already carries it; it is
            // cleared to null only after every check passes.
            response.StatusCode = "400"; // BAD Request 

            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            if (_perspectiveRelationRepository.GetById(request.Id) == null)
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "RelaventRelation");
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// This check leaves StatusCode unchanged. The pair-based ValidateRequest sets "400" before
        /// calling it, but Post calls it directly, so a failed Post keeps whatever StatusCode the
        /// new response had.
        /// </summary>
        private bool ValidatePostRequest(RelaventRelationRequest request, PerspectiveRelationResponse response)
        {
            // Validate Request
            if (request.FromId <= 0 || request.ToId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }
            // From and to are checked in separate queries and report the same message, so the
            // response does not say which id was missing.
            if (!IsPerspectiveExists(request.FromId))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Perspective");
                return false;
            }
            if (!IsPerspectiveExists(request.ToId))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "Perspective");
                return false;
            }
            return true;
        }

        private bool ValidateRequest(RelaventRelationRequest request, PerspectiveRelationResponse response)
        {
            response.StatusCode = "400"; // BAD Request

            if (!ValidatePostRequest(request, response))
            {
                return false;
            }

            // SingleOrDefault throws when more than one row matches the pair, and that exception
            // reaches the public method's catch as an error message.
            var repoRelation = _perspectiveRelationRepository.GetPerspectiveRelations(request.FromId, request.ToId).SingleOrDefault();
            if (repoRelation == null)
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, "RelaventRelation");
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Overload for the list response used by Get, where Id must be an existing perspective
        /// rather than a link.
        /// </summary>
        private bool ValidateRequest(RelaventRelationListRequest request, PerspectiveRelationListResponse response)
        {
            response.StatusCode = "400"; // BAD Request 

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
        /// Returns the first row matching the pair, or null when none matches or when the query
        /// throws, in which case the error is logged.
        /// </summary>
        private RelaventRelation GetPerspectiveRelationEntity(RelaventRelationRequest request)
        {
            try
            {
                var repoPerspectiveRelation = _perspectiveRelationRepository.GetPerspectiveRelations(request.FromId, request.ToId).FirstOrDefault();
                return repoPerspectiveRelation;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds an unsaved link whose Status starts with a Created entry; Post passes it to Add
        /// only when no row exists yet for the pair.
        /// </summary>
        private RelaventRelation PreparePerspectiveRelationEntity(RelaventRelationRequest request)
        {
            try
            {
                // Create Perspective repository
                var repoPerspectiveRelation = new RelaventRelation
                {
                    FromPerspectiveId = request.FromId,
                    ToPerspectiveId = request.ToId,
                    Status = this.GetEntityStatusJson(EntityStatus.Created)
                };
                return repoPerspectiveRelation;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// A null row maps to an empty DTO with default fields. Other errors are rethrown so they
        /// reach the public method's catch.
        /// </summary>
        private RelaventRelationDto MapPerspectiveRelation(RelaventRelation repoPerspectiveRelation)
        {
            try
            {
                if (repoPerspectiveRelation == null)
                {
                    return new RelaventRelationDto();
                }

                var dtoPerspectiveRelation = new RelaventRelationDto
                {
                    Id = repoPerspectiveRelation.Id,
                    FromPerspectiveId = repoPerspectiveRelation.FromPerspectiveId,
                    ToPerspectiveId = repoPerspectiveRelation.ToPerspectiveId,
                    Status = GetDtoListObject<StatusDto>(repoPerspectiveRelation.Status),
                };
                return dtoPerspectiveRelation;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// On any mapping error it logs and returns null, so the caller's PerspectiveRelations list
        /// becomes null rather than partly filled.
        /// </summary>
        private IList<RelaventRelationDto> MapPerspectiveRelations(IList<RelaventRelation> repoPerspectiveRelations)
        {
            try
            {
                IList<RelaventRelationDto> dtoPerspectiveRelations = new List<RelaventRelationDto>();
                foreach (RelaventRelation repoPerspectiveRelation in repoPerspectiveRelations)
                {
                    dtoPerspectiveRelations.Add(this.MapPerspectiveRelation(repoPerspectiveRelation));
                }

                return dtoPerspectiveRelations;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a DapperExtensions predicate of the form Id equals perspectiveId and asks the
        /// perspective repository whether any row matches it.
        /// </summary>
        private bool IsPerspectiveExists(int perspectiveId)
        {
            var predicate = Predicates.Field((Perspective p) => p.Id, Operator.Eq, perspectiveId);
            return _perspectiveRepository.Exists(predicate);
        }

        #endregion


    }
}
