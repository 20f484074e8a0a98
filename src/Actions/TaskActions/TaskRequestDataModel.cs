/*
 * Declares the request and response shapes for task operations, holding only settable properties
 * with no logic. Each generic request names, through its type argument to AbstractRequest, the
 * response type that answers it, so TaskListRequest, TaskListForRoleRequest and
 * RolewiseTaskListRequest all share TaskListResponse. Requests built on the non-generic
 * AbstractRequest name no response type here.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;


namespace TestSyncLibrary.Actions.TaskActions
{
    #region REQUEST
    /// <summary>
    /// Declares no properties, so it adds nothing beyond what its base type holds.
    /// </summary>
    public class TaskListRequest : AbstractRequest<TaskListResponse> { }

    public class TaskListForRoleRequest : AbstractRequest<TaskListResponse>
    {
        public int Id { get; set; }
        public int EnterpriseId { get; set; }
        public int UserId { get; set; }
        public bool AvoidJSONLoad { get; set; }
    }

    public class RolewiseTaskListRequest : AbstractRequest<TaskListResponse>
    {
        /// <summary>
        /// Role ids travel as one string rather than a list; this type sets no format for them.
        /// </summary>
        public string RoleIds { get; set; }
        public int UserId { get; set; }
        public bool IsFirstLoad { get; set; }
    }


    public class StepsByTaskRequest : AbstractRequest<StepsByTaskResponse>
    {
        public int Id { get; set; }
    }

    public class TaskListForImportRequest : AbstractRequest<ImportTaskListResponse>
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Answered by ImportTaskCRUDResponse, whose only property is an integer Id.
    /// </summary>
    public class ImportTaskTemplatePostRequest : AbstractRequest<ImportTaskCRUDResponse>
    {
        public int Id { get; set; }
        public int EnterpriseId { get; set; }
        public string TaskName { get; set; }
    }

    public class TaskTemplateRequest : AbstractRequest<TaskTemplateResponse>
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// TemplateData is a plain string, yet StepPutResponse returns a whole TaskTemplateDto rather
    /// than a single step.
    /// </summary>
    public class StepPutRequest : AbstractRequest<StepPutResponse>
    {
        public int TaskId { get; set; }
        public int Id { get; set; }
        public string TemplateData { get; set; }
    }

    public class TaskWiseMetaItemRequest : AbstractRequest {}

    /// <summary>
    /// Has the same three properties as MoveToEnterpriseRequest, so only the class type tells the
    /// two operations apart.
    /// </summary>
    public class CopyToEnterpriseRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int FromEnterpriseId { get; set; }
        public int ToEnterpriseId { get; set; }
    }

    public class MoveToEnterpriseRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int FromEnterpriseId { get; set; }
        public int ToEnterpriseId { get; set; }
    }

    #endregion

    #region RESPONSE
    public class TaskResponse : AbstractResponse
    {
        public TaskDto Task { get; set; }
    }

    public class StepsByTaskResponse : AbstractResponse
    {
        public IList<StepDto> Steps { get; set; }
    }

    public class TaskListResponse : AbstractResponse
    {
        public IList<TaskDto> Tasks { get; set; }
    }

    /// <summary>
    /// Its Tasks list holds TaskWiseMetaItem entries, not TaskDto as in TaskListResponse.
    /// </summary>
    public class TaskwiseMetaItemListResponse : AbstractResponse
    {
        public IList<TaskWiseMetaItem> Tasks { get; set; }
    }

    public class ImportTaskListResponse : AbstractResponse
    {
        public IList<ImportTaskDto> Tasks { get; set; }
    }

    public class ImportTaskCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }

    public class TaskTemplateResponse : AbstractResponse
    {
        public TaskTemplateDto TaskTemplate { get; set; }
    }

    public class StepPutResponse : AbstractResponse
    {
        public TaskTemplateDto TaskTemplate { get; set; }
    }
    #endregion
}
