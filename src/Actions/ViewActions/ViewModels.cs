/*
 * Defines the request and response shapes for view operations: every request derives from
 * AbstractRequest and every response from AbstractResponse, carrying only ids, names, JSON text
 * and flags. Responses that return collections create empty lists in their constructors, and the
 * post and put requests default ReturnDataInResponse to true, so callers only set what differs
 * from these defaults.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.ViewActions
{
    /// <summary>
    /// Names one view by its numeric id; ViewDataAction builds one from its own request id to load
    /// the view before deciding how to shape its data.
    /// </summary>
    public class ViewRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Carries both the meta item id and the id of the view it belongs to; IsExisting reads false
    /// when it is not sent.
    /// </summary>
    public class ViewMetaItemRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int ViewId { get; set; }
        public bool IsExisting { get; set; }
    }

    /// <summary>
    /// Has no fields of its own; anything it needs comes from AbstractRequest.
    /// </summary>
    public class ViewListRequest : AbstractRequest
    {
    }

    public class ViewTypesWithViewsRequest : AbstractRequest
    {
    }

    public class ViewsBasedOnViewTypeRequest : AbstractRequest
    {
        public string ViewType { get; set; }
    }

    public class ViewsBasedOnViewTypeAndMetaItemRequest : AbstractRequest
    {
        public string ViewType { get; set; }
        public int MetaItemId { get; set; }
    }

    /// <summary>
    /// The view body travels as raw JSON text in ViewJSON, while TypeId and CategoryId are plain
    /// ints that read 0 when omitted.
    /// </summary>
    public class ViewPostRequest : AbstractRequest
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string ViewJSON { get; set; }
        public int TypeId { get; set; }
        public int CategoryId { get; set; }
        /// <summary>
        /// Nullable, so a view can be created without a start-point meta item, unlike the type and
        /// category ids.
        /// </summary>
        public int? StartPointMetaItemId { get; set; }
        public bool IsAutoCreated { get; set; }
        /// <summary>
        /// Initialized to true, so a request that never assigns ReturnDataInResponse, including one
        /// deserialized without that field, reads true.
        /// </summary>
        private bool _returnDataInResponse = true;
        public bool ReturnDataInResponse
        {
            set { this._returnDataInResponse = value; }
            get { return this._returnDataInResponse; }
        }

    }

    /// <summary>
    /// Unlike the post request, it names the view by Id and carries no type, category or start
    /// point; SetStartPointForViewPutRequest changes the start point on its own.
    /// </summary>
    public class ViewPutRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string ViewJSON { get; set; }

        private bool _returnDataInResponse = true;
        public bool ReturnDataInResponse
        {
            set { this._returnDataInResponse = value; }
            get { return this._returnDataInResponse; }
        }
    }

    public class SetStartPointForViewPutRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int StartPointId { get; set; }
    }

    public class ConfirmViewDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class ViewDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class ViewTemplatesByViewTypeRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

    public class ViewsBasedonMetaitemRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int TaskId { get; set; }
        public int StepId { get; set; }
        public int ZoneId { get; set; }
    }

    public class ViewJSONRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string ViewJSON { get; set; }
    }

    public class CombinedViewJSONRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string ViewJson { get; set; }
    }
    public class ViewDetailResponse : AbstractResponse
    {
        public ViewDto View { get; set; }
    }
    public class ViewMetaItemResponse : AbstractResponse
    {
        public MetaItemViewDto ViewMetaItem { get; set; }
        public int MaxSequence { get; set; }
    }
    /// <summary>
    /// The affected id, the view and an Error with a numeric code and message are all settable
    /// independently.
    /// </summary>
    public class ViewCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
        public ViewDto View { get; set; }
        public Error Error { get; set; }
    }
    public class Error
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Views starts as an empty list, so a response with no matches holds zero views instead of
    /// null and callers can add to it directly.
    /// </summary>
    public class ViewsResponse : AbstractResponse
    {
        public ViewsResponse()
        {
            this.Views = new List<ViewDto>();
        }

        public IList<ViewDto> Views { get; set; }
    }

    public class ViewsBaseResponse : AbstractResponse
    {
        public ViewsBaseResponse()
        {
            this.Views = new List<ViewBaseDto>();
        }

        public IList<ViewBaseDto> Views { get; set; }
    }

    /// <summary>
    /// All four lists start empty: the view types with their views, plus separate BPMN meta model
    /// lists for activities, gateways and documents.
    /// </summary>
    public class ViewTypesResponse : AbstractResponse
    {
        public ViewTypesResponse()
        {
            this.ViewTypes = new List<ViewTypeWithViewsDto>();
            this.BPMNActivityTypes = new List<BPMNMetaModelDto>();
            this.BPMNGatewayTypes = new List<BPMNMetaModelDto>();
            this.BPMNDocumentTypes = new List<BPMNMetaModelDto>();
        }

        public IList<ViewTypeWithViewsDto> ViewTypes { get; set; }
        public IList<BPMNMetaModelDto> BPMNActivityTypes { get; set; }
        public IList<BPMNMetaModelDto> BPMNGatewayTypes { get; set; }
        public IList<BPMNMetaModelDto> BPMNDocumentTypes { get; set; }
    }

    public class ViewsForToolBoxResponse : AbstractResponse
    {
        public ViewsForToolBoxResponse()
        {
            this.ViewTypes = new List<ViewTypeAndViewsDto>();
        }

        public IList<ViewTypeAndViewsDto> ViewTypes { get; set; }
    }

    public class ViewTypesBaseResponse : AbstractResponse
    {
        public ViewTypesBaseResponse()
        {
            this.ViewTypes = new List<ViewTypesWithBaseViewsDto>();
        }

        public IList<ViewTypesWithBaseViewsDto> ViewTypes { get; set; }
    }

    /// <summary>
    /// IsViewDeleteAllowed carries the answer, and ViewUsedBySitesList is a single string rather
    /// than a list.
    /// </summary>
    public class ConfirmViewDeleteResponse : AbstractResponse
    {
        public bool IsViewDeleteAllowed { get; set; }
        public string ViewUsedBySitesList { get; set; }
    }

    public class ViewDeleteResponse : AbstractResponse
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Unlike the other responses, ViewTemplates is one ViewTemplateDto created in the constructor,
    /// not a list.
    /// </summary>
    public class ViewTemplatesResponse : AbstractResponse
    {
        public ViewTemplatesResponse()
        {
            this.ViewTemplates = new ViewTemplateDto();
        }
        public ViewTemplateDto ViewTemplates { get; set; }
    }
}
