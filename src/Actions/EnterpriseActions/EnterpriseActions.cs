using System.Collections.Generic;
using log4net;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.EnterpriseActions
{

    #region Action Requests

    /// <summary>
    /// The generic argument binds this request to the response type its handler returns.
    /// </summary>
    public class EnterpriseRequest : AbstractRequest<EnterpriseResponse>
    {
        public int Id { get; set; }

        public EnterpriseRequest(){ }
    }

    public class EnterpriseDiagramRequest : AbstractRequest<EnterpriseDiagramResponse>
    {
        public int Id { get; set; }

        public EnterpriseDiagramRequest() { }
    }

    /// <summary>
    /// This request uses the non-generic base, so no response type is bound to it here. The diagram
    /// travels as raw JSON text and is stored as given.
    /// </summary>
    public class EnterpriseDiagramPostRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int EnterpriseId { get; set; }
        public string DiagramJSON { get; set; }
        public EnterpriseDiagramPostRequest() { }
    }

    public class PerspectiveRelationGetRequest : AbstractRequest<PerspectiveRelationResponse>
    {
        public int FromPerspectiveId { get; set; }
        public int ToPerspectiveId { get; set; }
        public int Type { get; set; }
        public PerspectiveRelationGetRequest() { }
    }

    public class EnterpriseListRequest : AbstractRequest<EnterpriseResponse>
    {
        public bool CheckPerspectives { get; set; }
        public EnterpriseListRequest() { }
    }

    public class EnterpriseAndPerspectiveListRequest : AbstractRequest
    {
        public EnterpriseAndPerspectiveListRequest() { }
    }

    public class EnterpriseStyleRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string Style { get; set; }
        public EnterpriseStyleRequest() { }
    }

    public class EnterpriseDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }

        public EnterpriseDeleteRequest() { }
    }

    /// <summary>
    /// Also uses the non-generic base, even though EnterpriseNameByItemIdResponse exists to carry
    /// the name.
    /// </summary>
    public class EnterpriseNameByItemId : AbstractRequest
    {
        public int ItemId { get; set; }

        public EnterpriseNameByItemId() { }
    }
    #endregion

    #region Action Responses

    public class EnterpriseResponse : AbstractResponse
    {
        public EnterpriseDto Enterprise { get; set; }

        /// <summary>
        /// Enterprise stays null until a handler assigns it, so readers must check it before use.
        /// </summary>
        public EnterpriseResponse()
        {

        }

    }
    public class EnterpriseCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }

        public EnterpriseCRUDResponse()
        {

        }

    }

    public class EnterpriseNameByItemIdResponse : AbstractResponse
    {
        public string Name { get; set; }

        public EnterpriseNameByItemIdResponse()
        {

        }

    }

    public class EnterpriseListResponse : AbstractResponse
    {
        /// <summary>
        /// Starts empty so an empty listing serializes as an empty array.
        /// </summary>
        public List<EnterpriseDto> Enterprises { get; set; }

        public EnterpriseListResponse()
        {
            // The list starts empty, so a response with no matches can be iterated without a null
            // check; the setter can still replace it, including with null.
            Enterprises = new List<EnterpriseDto>();
        }
    }
    public class EnterpriseDiagramResponse : AbstractResponse
    {
        public List<EnterpriseDiagramDto> EnterpriseDiagrams { get; set; }

        public EnterpriseDiagramResponse()
        {
            // Starts empty for the same reason: a diagram lookup with no results yields an empty
            // list, not null.
            EnterpriseDiagrams = new List<EnterpriseDiagramDto>();
        }
    }

    public class EnterpriseDiagramCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }

        public EnterpriseDiagramCRUDResponse()
        {

        }

    }
    public class PerspectiveRelationCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }

        public PerspectiveRelationCRUDResponse()
        {

        }

    }
    public class PerspectiveRelationResponse : AbstractResponse
    {
        public List<PerspectiveRelation> PerspectiveRelationList { get; set; }

        public PerspectiveRelationResponse()
        {
            // Starts empty so callers can enumerate relations even when none match the perspective
            // pair and type.
            PerspectiveRelationList = new List<PerspectiveRelation>();
        }
    }

    public class EnterprisePerspectiveResponse : AbstractResponse
    {
        public List<EnterprisePerspectiveDto> EnterprisePerspectiveList { get; set; }

        public EnterprisePerspectiveResponse()
        {
            // Starts empty so a response with no enterprise and perspective pairs can still be
            // enumerated.
            EnterprisePerspectiveList = new List<EnterprisePerspectiveDto>();
        }
    }

    #endregion
}
