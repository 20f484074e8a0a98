/*
 * Defines the request and response shapes that the perspective and perspective-link actions
 * exchange, each deriving from AbstractRequest or AbstractResponse. Requests carry the ids and
 * text fields an action reads. Responses carry a single PerspectiveDto or RelaventRelationDto, a
 * list of them, or a bare Id.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common;
using TestSyncLibrary.Resources.Resources;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Actions.Common;
using System.Collections.Generic;

namespace TestSyncLibrary.Actions.PerspectiveActions
{
    #region Requests

    // Request
    public class PerspectiveRequest : AbstractRequest
    {
        public int Id { get; set; }
    }
    public class PerspectiveListRequest : AbstractRequest
    {
    }
    public class PerspectiveListByEnterpriseRequest : AbstractRequest
    {
        public int Id { get; set; }
    }
    public class PerspectivePostRequest : AbstractRequest
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public bool IsSelfEnterprise { get; set; }
        public int HostEnterpriseId { get; set; }
    }
    public class PerspectivePutRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
    }

    public class PerspectiveStyleRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string Style { get; set; }
    }
    /// <summary>
    /// RelaventRelationAction reads Id in two ways: Get treats it as a perspective id and lists
    /// that perspective's links, while the list-shaped Delete treats it as the id of one link row.
    /// </summary>
    public class RelaventRelationListRequest : AbstractRequest
    {
        public int Id { get; set; }
    }
    /// <summary>
    /// FromId and ToId are perspective ids; both must be positive and name existing perspectives
    /// before any link is read, created or deleted.
    /// </summary>
    public class RelaventRelationRequest : AbstractRequest
    {
        public int FromId { get; set; }
        public int ToId { get; set; }
    }
    public class PerspectiveDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int EnterpriseId { get; set; }
    }
    #endregion
    #region Response
    public class PerspectiveResponse : AbstractResponse
    {
        public PerspectiveDto Perspective { get; set; }
    }
    public class PerspectiveCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }
    public class PerspectiveListResponse : AbstractResponse
    {
        public IList<PerspectiveDto> Perspectives { get; set; }
    }
    /// <summary>
    /// PerspectiveRelation stays null when validation fails or when Post ends with a row whose Id
    /// is not positive.
    /// </summary>
    public class PerspectiveRelationResponse : AbstractResponse
    {
        public RelaventRelationDto PerspectiveRelation { get; set; }
    }

    public class PerspectiveRelationListResponse : AbstractResponse
    {
        /// <summary>
        /// Starting with an empty list means a failed validation returns an empty collection to
        /// callers, not null.
        /// </summary>
        public PerspectiveRelationListResponse()
        {
            PerspectiveRelations = new List<RelaventRelationDto>();
        }

        public IList<RelaventRelationDto> PerspectiveRelations { get; set; }
    }
    #endregion

}
