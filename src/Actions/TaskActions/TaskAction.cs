/*
 * Answers task requests for one tenant: task lists (all of an enterprise, per role, per user
 * favorites, per batch of roles), a task's step template, a flat tree of enterprises, tasks, steps
 * and the meta items their views start from, creating a task and its steps from an XML template,
 * saving one step's JSON, and moving or copying a task to another enterprise. Public methods catch
 * exceptions, log them and report the outcome through string status codes such as "200", "300",
 * "404" and "500", while private helpers do the lookups and mapping. The helpers use action
 * objects and repositories that InitializeRepositories builds from one TenantDbContext, so
 * construction with a non-null context must come first. Task and step metadata are found by the
 * meta item type names "Task" and "Step" per enterprise, and steps are child items of the task
 * item whose layouts live in ItemJSON.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Resources;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Cache;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using Task = TestSyncLibrary.Repository.Models.Task;
using System.Xml;

namespace TestSyncLibrary.Actions.TaskActions
{
    public class TaskAction : Common.AbstractAction
    {
        /// <summary>
        /// All action helpers and repositories below are assigned only in InitializeRepositories,
        /// against the same TenantDbContext. When that context is null they all stay null, and any
        /// method that touches them throws; inside the public methods that ends as a "500"
        /// response.
        /// </summary>
        private ItemAction itemAction;
        private ItemRelationAction itemRelationAction;
        private MetaItemAction metaItemAction;
        private ItemPropertyAction itemPropertyAction;
        private ItemRelationRepository _itemRelationRepository;
        private ItemRepository _itemRepository;
        private StyleAction styleAction;
        private ComponentListRepository _componentListRepository;
        private ViewRepository _viewRepository;
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
        private ViewAction _viewAction;
        private MetaItemTypeRepository _metaItemTypeRepository;
        private MetaItemRepository _metaItemRepository;
        private MetaItemWordRepository _metaItemWordRepository;
        private EnterpriseWordRepository _enterpriseWordRepository;
        private MetaItemPropertyRepository _metaItemPropertyRepository;
        private MetaItemPropertyWordRepository _metaItemPropertyWordRepository;
        private ItemPropertyRepository _itemPropertyRepository;
        private ItemWordRepository _itemWordRepository;
        /// <summary>
        /// Folder from which Get(TaskListForImportRequest) and Post(ImportTaskTemplatePostRequest)
        /// read ImportDefaultTask.xml. It is joined to BaseDirectory by plain string concatenation,
        /// not Path.Combine, so the separator between the two comes from BaseDirectory itself.
        /// </summary>
        private string directoryPath = AppDomain.CurrentDomain.BaseDirectory + "ImportTask";

        /// <summary>
        /// The base constructor runs first and sets TenantDbContext and MongoDatabase, which
        /// InitializeRepositories then reads; an exception while building the helpers is logged and
        /// rethrown out of this constructor.
        /// </summary>
        public TaskAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }
        /// <summary>
        /// Lists every task item under any Task meta item of request.OrgId through the bulk mapper,
        /// ordered by Name. On failure Tasks stays unset, StatusCode becomes "500" and
        /// StatusMessage is the localized error prefix followed by the exception text; the other
        /// Get overloads below use the same error shape.
        /// </summary>
        public TaskListResponse Get(TaskListRequest request)
        {
            var response = new TaskListResponse();
            try
            {
                response.Tasks = GetTasksMappedInBulk(request.OrgId);
                response.StatusCode = "200";
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }
        /// <summary>
        /// Nothing in the request is read: the result is the flat node list that
        /// GetTasksWiseMetaItems builds from all Task meta items fetched with enterprise argument
        /// 0.
        /// </summary>
        public TaskwiseMetaItemListResponse Get(TaskWiseMetaItemRequest request)
        {
            var response = new TaskwiseMetaItemListResponse();
            try
            {
                response.Tasks = GetTasksWiseMetaItems();
                response.StatusCode = "200";
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }
        /// <summary>
        /// Returns a plain list instead of a response, so an error only shows in the log and the
        /// caller gets an empty list. The role name is passed as an empty string, so each returned
        /// TaskDto has RoleName "" and RoleId equal to request.Id; AvoidJSONLoad is forwarded
        /// unchanged to the repository query.
        /// </summary>
        public IList<TaskDto> GetTasksForRole(TaskListForRoleRequest request)
        {
            IList<TaskDto> tasks = new List<TaskDto>();
            try
            {
                tasks = GetTasksByRole(request.Id, request.EnterpriseId, "", request.AvoidJSONLoad);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return tasks;
        }
        /// <summary>
        /// Three cases by request.Id: a positive Id is a role item whose tasks are listed with its
        /// name; -777 with a positive UserId returns that user's favorites as tagged by
        /// GetFavoriteTaskList; anything else (zero, other negatives, or -777 without a UserId)
        /// matches neither branch, so Tasks and StatusCode keep their defaults. Example: Id 15 with
        /// EnterpriseId 3 lists the tasks related to role 15 under enterprise 3's Task meta items.
        /// </summary>
        public TaskListResponse Get(TaskListForRoleRequest request)
        {
            Logger.Info($"TaskListForRole /Roles/{ request.Id}/Tasks/{ request.EnterpriseId}");
            var response = new TaskListResponse();
            try
            {
                if (request.Id > 0)
                {
                    // The role item is read only to label the tasks with its Name; when it is not
                    // found the label becomes "" but the task lookup still runs for the Id.
                    // AvoidJSONLoad is false here, unlike the batch path in
                    // Post(RolewiseTaskListRequest), which sets it to true.
                    var role = itemAction.Get(new ItemRequest { Id = request.Id, TenantId = request.TenantId }, false, false).Item;
                    response.Tasks = GetTasksByRole(request.Id, request.EnterpriseId, role != null ? role.Name : "", false);
                    response.StatusCode = "200";
                }
                else if (request.Id == -777 && request.UserId > 0)
                {
                    var taskList = GetFavoriteTaskList(request.UserId);
                    // Both branches answer "200"; a user without favorites gets an empty list
                    // rather than null, so clients need no null check on this path.
                    if (taskList != null && taskList.Count > 0)
                    {
                        response.Tasks = taskList;
                        response.StatusCode = "200";
                    }
                    else
                    {
                        response.Tasks = new List<TaskDto>();
                        response.StatusCode = "200";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            Logger.Info("TaskListForRole Ends");
            return response;
        }
        /// <summary>
        /// Favorites are the tasks on the ToItemId side of the relations that
        /// GetUserAndTaskItemRelationList returns for the user. They are mapped in bulk and stamped
        /// with RoleName "Favorite" and RoleId -777, the same id that Get(TaskListForRoleRequest)
        /// and Post(RolewiseTaskListRequest) accept to ask for favorites. No relations, or no
        /// matching items, give an empty list, never null.
        /// </summary>
        private List<TaskDto> GetFavoriteTaskList(int userId)
        {
            var tasks = new List<TaskDto>();
            var relations = itemRelationAction.GetUserAndTaskItemRelationList(userId, 0);
            if (relations != null && relations.Count > 0)
            {
                var taskIds = relations.Select(o => o.ToItemId).ToList();
                var taskItems = _itemRepository.GetItemsByItemIds(taskIds).ToList();
                // MapTasksInBulk leaves out task items that have no properties, so the result can
                // hold fewer tasks than there are relations.
                if (taskItems.Count > 0)
                {
                    tasks = MapTasksInBulk(taskItems);
                    foreach (var task in tasks)
                    {
                        task.RoleName = "Favorite";
                        task.RoleId = -777;
                    }
                }
                return tasks;
            }
            return new List<TaskDto>();
        }
        /// <summary>
        /// RoleIds is a comma-separated list of "roleId#enterpriseId" pairs; tasks are appended in
        /// pair order, and a task listed under several roles appears once per role. Example:
        /// "15#3,-777#0" yields the tasks of role 15 in enterprise 3 followed by the user's
        /// favorites. If a pair is not numeric, Convert.ToInt32 throws, the catch logs it, and the
        /// tasks gathered from earlier pairs are still returned.
        /// </summary>
        public IList<TaskDto> Post(RolewiseTaskListRequest request)
        {
            var tasks = new List<TaskDto>();
            try
            {
                var roles = request.RoleIds;
                // The cache is only read here, under a per-tenant key; nothing in this class
                // writes it. When the key is missing, cacheValue stays an empty list and every
                // role is looked up in the database.
                var cache = new CacheManager(new MemoryCacher());
                var cacheKey = $"TenantRolesTasks_{request.TenantId}";
                var cacheValue = new List<BaseItemDto>();
                if (cache.ContainsKey(cacheKey))
                {
                    cacheValue = cache.GetValue(cacheKey) as List<BaseItemDto>;
                }

                // A single pair such as "12#3" is split into one entry.
                if (!string.IsNullOrEmpty(roles))
                {
                    var arrRoles = roles.Split(',');
                    foreach (var arr in arrRoles)
                    {
                        if (arr.Contains("#"))
                        {
                            var roleOrTask = arr.Split('#');
                            // A token with more than one '#' splits into more than two parts and
                            // is skipped, as is any token without '#'.
                            if (roleOrTask.Length == 2)
                            {
                                var roleId = Convert.ToInt32(roleOrTask[0]);
                                var enterpriseId = Convert.ToInt32(roleOrTask[1]);
                                // Only positive role ids use the cache or GetTasksForRole. A
                                // cached entry is used only when IsFirstLoad is set and the entry
                                // has at least one task; otherwise the role is queried fresh.
                                if (roleId > 0)
                                {
                                    var roleTasks = cacheValue.Where(o => o.Id == roleId).FirstOrDefault();
                                    if (request.IsFirstLoad && roleTasks != null && roleTasks.Id > 0 && roleTasks.Tasks != null && roleTasks.Tasks.Count > 0)
                                    {
                                        tasks.AddRange(roleTasks.Tasks);
                                        continue;
                                    }
                                    else
                                    {
                                        var taskListForRoleRequest = new TaskListForRoleRequest();
                                        taskListForRoleRequest.EnterpriseId = enterpriseId;
                                        taskListForRoleRequest.Id = roleId;
                                        // AvoidJSONLoad is forwarded to the repository query, and
                                        // because GetTasksForRole passes an empty role name, tasks
                                        // fetched here carry RoleName "" while cached ones carry
                                        // whatever the cache holds.
                                        taskListForRoleRequest.AvoidJSONLoad = true;
                                        taskListForRoleRequest.TenantId = request.TenantId;
                                        var currentRoleTasks = GetTasksForRole(taskListForRoleRequest).Distinct().ToList();
                                        if (currentRoleTasks.Count() > 0)
                                        {
                                            tasks.AddRange(currentRoleTasks);
                                            continue;
                                        }
                                    }
                                }
                                else if (roleId == -777 && request.UserId > 0)
                                {
                                    // -777 is honoured only with a positive UserId; zero and other
                                    // negative role ids add nothing to the result.
                                    var taskList = GetFavoriteTaskList(request.UserId);
                                    if (taskList.Count() > 0)
                                    {
                                        tasks.AddRange(taskList);
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }

                return tasks;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return tasks;
        }
        /// <summary>
        /// GetStepsForTask catches its own errors and returns null, so Steps can be null while
        /// StatusCode is still "200"; only exceptions outside that helper reach the "500" branch.
        /// request.Id is the task item and request.OrgId picks the enterprise whose Step meta item
        /// filters the children.
        /// </summary>
        public StepsByTaskResponse Get(StepsByTaskRequest request)
        {
            var response = new StepsByTaskResponse();
            try
            {
                response.Steps = GetStepsForTask(request.Id, request.OrgId);
                response.StatusCode = "200";
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }
        /// <summary>
        /// Reads the Task nodes under DefaultTaskTemplate/Tasks in ImportDefaultTask.xml and
        /// returns one ImportTaskDto per node, without touching the database. A missing folder or
        /// file gives "500" with its own message rather than an exception. Every node must carry
        /// Name, ConfigureView and Image attributes, because reading .Value of a missing attribute
        /// throws and the whole list fails with "500".
        /// </summary>
        public ImportTaskListResponse Get(TaskListForImportRequest request)
        {
            var response = new ImportTaskListResponse();
            try
            {
                response.Tasks = new List<ImportTaskDto>();
                if (Directory.Exists(directoryPath))
                {
                    string temppath = Path.Combine(this.directoryPath, "ImportDefaultTask.xml");
                    if (System.IO.File.Exists(temppath))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(temppath);
                        XmlNodeList nodeList = doc.SelectNodes("//DefaultTaskTemplate/Tasks/Task");
                        foreach (XmlNode no in nodeList)
                        {
                            var task = new ImportTaskDto();
                            // A missing or empty Id attribute gives 0; a non-numeric one throws
                            // and fails the whole request.
                            task.Id = no.Attributes["Id"] != null && !string.IsNullOrEmpty(no.Attributes["Id"].Value) ? Convert.ToInt32(no.Attributes["Id"].Value) : 0;
                            var taskname = no.Attributes["Name"].Value;
                            // The culture and ResourceManager are rebuilt for each node from
                            // request.Culture; an unknown culture name makes CreateSpecificCulture
                            // throw, which ends in "500".
                            var culture = System.Globalization.CultureInfo.CreateSpecificCulture(request.Culture);
                            System.Resources.ResourceManager manager = new System.Resources.ResourceManager("TestSyncLibrary.Resources.Resources.Resource", typeof(Resources.Resources.Resource).Assembly);
                            // The Name attribute is a resource key, not display text;
                            // ResourceManager.GetString returns null when the key is absent, so
                            // such a task gets a null Name.
                            task.Name = manager.GetString(taskname, culture);
                            // bViewAdded is true only when ConfigureView equals "no" ignoring
                            // case: "No" gives true, while "yes" or any other text gives false.
                            task.bViewAdded = string.Compare(no.Attributes["ConfigureView"].Value.ToLower(), "no", true) == 0;
                            task.Image = no.Attributes["Image"].Value;
                            response.Tasks.Add(task);
                        }
                        response.StatusCode = "200";
                    }
                    else
                    {
                        response.StatusCode = "500";
                        response.StatusMessage = Resources.Resources.Resource.Error_File_Not_Exists;
                    }

                }
                else
                {
                    response.StatusCode = "500";
                    response.StatusMessage = Resources.Resources.Resource.Error_Directory_Not_Exists;
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }
        /// <summary>
        /// Creates a task from the template node whose Id matches request.Id: a task item named
        /// request.TaskName under the enterprise's first Task meta item, its PageName and PageUrl
        /// properties from node attributes, one step child item per Steps/Step node, and finally
        /// the task's ItemJSON as {"Steps":[...]} built from each step's StepJson with placeholders
        /// filled in. Items are created one call at a time with no rollback, so a failure after the
        /// task item exists leaves that task and any steps made so far in place while the response
        /// reports "500".
        /// </summary>
        public ImportTaskCRUDResponse Post(ImportTaskTemplatePostRequest request)
        {
            var response = new ImportTaskCRUDResponse();
            try
            {
                if (Directory.Exists(directoryPath))
                {
                    string temppath = Path.Combine(this.directoryPath, "ImportDefaultTask.xml");
                    // The full component list is loaded once, before the file check, and every
                    // COMPID placeholder below is resolved against it by exact Path match.
                    var allComponent = _componentListRepository.GetAll().ToList();
                    var culture = System.Globalization.CultureInfo.CreateSpecificCulture(request.Culture);
                    System.Resources.ResourceManager manager = new System.Resources.ResourceManager("TestSyncLibrary.Resources.Resources.Resource", typeof(Resources.Resources.Resource).Assembly);
                    if (System.IO.File.Exists(temppath))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(temppath);
                        // request.Id is an integer, so the XPath predicate compares the Id
                        // attribute with a number; SelectSingleNode returns the first matching
                        // Task node or null.
                        XmlNode nodeById = doc.SelectSingleNode("//DefaultTaskTemplate/Tasks/Task[@Id=" + request.Id.ToString() + "]");
                        // isConfigureViewOnly only chooses between the two success messages at the
                        // end; it does not change what is created.
                        var isConfigureViewOnly = string.Compare(nodeById.Attributes["ConfigureView"].Value.ToLower(), "no", true) == 0;
                        if (nodeById != null)
                        {
                            var stepJsonString = "";
                            var taskMetaItem = metaItemAction.GetMetaItemByType("Task", request.EnterpriseId).FirstOrDefault();
                            // The task is created only with a Task meta item of positive Id and a
                            // non-empty TaskName; otherwise the response is "500" with
                            // Error_TaskMetaItemNotFound, and that same message is used when only
                            // TaskName is empty.
                            if (taskMetaItem != null && !String.IsNullOrEmpty(request.TaskName) && taskMetaItem.Id > 0)
                            {
                                var taskId = itemAction.Post(new ItemPostRequest
                                {
                                    Name = request.TaskName,
                                    MetaItemId = taskMetaItem.Id,
                                    DisplayName = request.TaskName
                                }).Id;
                                // The Id returned by ItemAction.Post decides the branch: a
                                // positive Id means the task was created and becomes response.Id,
                                // and 0 is handled further down.
                                if (taskId > 0)
                                {
                                    response.Id = taskId;
                                    // The new task's property list is read once and searched by
                                    // name for the PageName and PageUrl properties; if either
                                    // property is absent, its attribute is ignored.
                                    var currentTaskpropertiesList = itemPropertyAction.Get(new ItemPropertyListRequest
                                    {
                                        Id = taskId
                                    }, false).ItemProperties.ToList();
                                    // The PageName attribute must exist on the node, since a
                                    // missing one throws; a non-empty value is written as the
                                    // property's word, and an empty one leaves the property as
                                    // created.
                                    var pageName = nodeById.Attributes["PageName"].Value;
                                    if (!string.IsNullOrEmpty(pageName))
                                    {
                                        var pageNameProperty = currentTaskpropertiesList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageName)).FirstOrDefault();
                                        if (pageNameProperty != null && pageNameProperty.Id > 0)
                                        {
                                            var updatePageNameProperty = itemPropertyAction.Put(new ItemPropertyPutRequest
                                            {
                                                Id = pageNameProperty.Id,
                                                ValueWord = pageName
                                            });
                                        }
                                    }

                                    var pageUrl = nodeById.Attributes["PageUrl"].Value;
                                    if (!string.IsNullOrEmpty(pageUrl))
                                    {
                                        var pageUrlProperty = currentTaskpropertiesList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).FirstOrDefault();
                                        if (pageUrlProperty != null)
                                        {
                                            // The page component is the item named exactly like
                                            // the PageUrl attribute under the meta item the
                                            // property points to through ValueMetaItemId, stored
                                            // as object-items JSON. Example: a component item with
                                            // Id 42 produces {"Id":42}. If no such item exists the
                                            // property stays unset; a null ValueMetaItemId throws
                                            // at .Value.
                                            var pageComponentItem = _itemRepository.GetItemByNameAndMetaItemId(pageUrl, pageUrlProperty.MetaItemProperty.ValueMetaItemId.Value).FirstOrDefault();
                                            if (pageComponentItem != null)
                                            {
                                                var pageComponentJson = "{\"Id\":" + pageComponentItem.Id + "}";
                                                var updatePageUrlProperty = itemPropertyAction.Put(new ItemPropertyPutRequest
                                                {
                                                    Id = pageUrlProperty.Id,
                                                    ObjectItems = pageComponentJson,
                                                    ItemId = taskId,
                                                    MetaItemPropertyId = pageUrlProperty.MetaItemPropertyId
                                                });
                                            }

                                        }

                                    }
                                    // Steps are created only when the enterprise has a Step meta
                                    // item; otherwise stepJsonString stays empty and the task ends
                                    // with {"Steps":[]}.
                                    var stepMetaItem = metaItemAction.GetMetaItemByType("Step", request.EnterpriseId).FirstOrDefault();
                                    if (stepMetaItem != null)
                                    {
                                        foreach (XmlNode step in nodeById.SelectNodes("Steps/Step"))
                                        {
                                            // The Name attribute is a resource key translated with
                                            // the request culture. Each step item is created under
                                            // the new task through ParentId before its JSON is
                                            // built, because the new step Id goes into that JSON.
                                            var StepName = manager.GetString(step.Attributes["Name"].Value, culture);
                                            var StepId = itemAction.Post(new ItemPostRequest
                                            {
                                                Name = StepName,
                                                MetaItemId = stepMetaItem.Id,
                                                ParentId = taskId,
                                                DisplayName = StepName
                                            }).Id;
                                            // StepJson is a template string held on the node; its
                                            // placeholder tokens are replaced below with ids known
                                            // only now, such as the new step Id, the Step meta
                                            // item Id and component item ids.
                                            var sJString = step.Attributes["StepJson"].Value;

                                            //Removing static values and replacing with requested values
                                            sJString = sJString.Replace("STEPITEMID", StepId.ToString());
                                            // STEPITEMID, STEPNAME and STEPMIID are replaced
                                            // without an IndexOf check, so unlike the tokens below
                                            // they are also replaced at the very start of the
                                            // string. Example: with StepId 901 and Step meta item
                                            // 14, "'Id':STEPITEMID,'MetaItemId':STEPMIID" becomes
                                            // "'Id':901,'MetaItemId':14".
                                            sJString = sJString.Replace("STEPNAME", StepName);
                                            sJString = sJString.Replace("STEPMIID", stepMetaItem.Id.ToString());
                                            // Each token is replaced only when IndexOf is greater
                                            // than 0, so a token at the very start of the string
                                            // stays as it is. FirstOrDefault().ItemId throws when
                                            // no component has that Path, and the whole import
                                            // then fails with "500". The PERMISSION tokens contain
                                            // METAITEMCOMPID, RITEMCOMPID and ITEMCOMPID, so they
                                            // are handled first.
                                            if (sJString.IndexOf("PERMISSIONITEMCOMPID") > 0)
                                            {
                                                // Each of these blocks takes the first component
                                                // whose Path equals the literal and inserts its
                                                // ItemId; String.Replace changes every occurrence of
                                                // the token, so one lookup serves a token that
                                                // appears several times. Example: a component with
                                                // Path "./PermissionItem" and ItemId 77 turns each
                                                // PERMISSIONITEMCOMPID into 77.
                                                var PERMISSIONITEMCOMPID = allComponent.Where(obj => obj.Path.Equals("./PermissionItem")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("PERMISSIONITEMCOMPID", PERMISSIONITEMCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("PERMISSIONMETAITEMCOMPID") > 0)
                                            {
                                                var PERMISSIONMETAITEMCOMPID = allComponent.Where(obj => obj.Path.Equals("./PermissionMetaItem")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("PERMISSIONMETAITEMCOMPID", PERMISSIONMETAITEMCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("PERMISSIONRITEMCOMPID") > 0)
                                            {
                                                var PERMISSIONRITEMCOMPID = allComponent.Where(obj => obj.Path.Equals("./PermissionRelation")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("PERMISSIONRITEMCOMPID", PERMISSIONRITEMCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("PERMISSIONTASKMETAITEMCOMPID") > 0)
                                            {
                                                var PERMISSIONTASKMETAITEMCOMPID = allComponent.Where(obj => obj.Path.Equals("./PermissionTaskWiseMetaItem")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("PERMISSIONTASKMETAITEMCOMPID", PERMISSIONTASKMETAITEMCOMPID.ToString());
                                            }
                                            // METAITEMCOMPID itself contains ITEMCOMPID, so it is
                                            // replaced before the ITEMCOMPID check further down;
                                            // RITEMCOMPID and RCATEGORYCOMPID likewise come ahead
                                            // of ITEMCOMPID and CATEGORYCOMPID, which are
                                            // contained in them.
                                            if (sJString.IndexOf("METAITEMCOMPID") > 0)
                                            {
                                                var metaItemCompId = allComponent.Where(obj => obj.Path.Equals("../pages/MetaItemPage")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("METAITEMCOMPID", metaItemCompId.ToString());
                                            }
                                            if (sJString.IndexOf("MIPROPCOMPID") > 0)
                                            {
                                                var MIPROPCOMPID = allComponent.Where(obj => obj.Path.Equals("./MetaItemProperties")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("MIPROPCOMPID", MIPROPCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("RMICOMPID") > 0)
                                            {
                                                var RMICOMPID = allComponent.Where(obj => obj.Path.Equals("./MetaItemRelation")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("RMICOMPID", RMICOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("RITEMCOMPID") > 0)
                                            {
                                                var RITEMCOMPID = allComponent.Where(obj => obj.Path.Equals("./ItemRelation")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("RITEMCOMPID", RITEMCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("ITEMCOMPID") > 0)
                                            {
                                                var ITEMCOMPID = allComponent.Where(obj => obj.Path.Equals("./Item")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("ITEMCOMPID", ITEMCOMPID.ToString());
                                            }
                                            // ITEMPROPCOMPID, ITEMLISTCOMPID and
                                            // ITEMCHECKLISTCOMPID do not contain ITEMCOMPID as a
                                            // substring, so replacing ITEMCOMPID first leaves them
                                            // intact.
                                            if (sJString.IndexOf("ITEMPROPCOMPID") > 0)
                                            {
                                                var ITEMPROPCOMPID = allComponent.Where(obj => obj.Path.Equals("./ItemPropertyBox")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("ITEMPROPCOMPID", ITEMPROPCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("RCATEGORYCOMPID") > 0)
                                            {
                                                var RCATEGORYCOMPID = allComponent.Where(obj => obj.Path.Equals("./RelateCategoryUser")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("RCATEGORYCOMPID", RCATEGORYCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("CATEGORYCOMPID") > 0)
                                            {
                                                var CATEGORYCOMPID1 = allComponent.Where(obj => obj.Path.Equals("./Categories")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("CATEGORYCOMPID", CATEGORYCOMPID1.ToString());
                                            }
                                            if (sJString.IndexOf("CATPERCOMPID") > 0)
                                            {
                                                var CATPERCOMPID = allComponent.Where(obj => obj.Path.Equals("./CategoryPermissionUser")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("CATPERCOMPID", CATPERCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("ITEMLISTCOMPID") > 0)
                                            {
                                                var ITEMLISTCOMPID = allComponent.Where(obj => obj.Path.Equals("./ValidateItemList")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("ITEMLISTCOMPID", ITEMLISTCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("VALIDGRIDCOMPID") > 0)
                                            {
                                                var VALIDGRIDCOMPID = allComponent.Where(obj => obj.Path.Equals("./ValidateItem")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("VALIDGRIDCOMPID", VALIDGRIDCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("VALIDPNLCOMPID") > 0)
                                            {
                                                var VALIDPNLCOMPID = allComponent.Where(obj => obj.Path.Equals("./ValidateItemPanel")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("VALIDPNLCOMPID", VALIDPNLCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("XMLEXPCOMPID") > 0)
                                            {
                                                var XMLEXPCOMPID = allComponent.Where(obj => obj.Path.Equals("./XMLExportComponent")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("XMLEXPCOMPID", XMLEXPCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("XMLPREVCOMPID") > 0)
                                            {
                                                var XMLPREVCOMPID = allComponent.Where(obj => obj.Path.Equals("./XMLExportPreview")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("XMLPREVCOMPID", XMLPREVCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("CSVCOMBINECOMPID") > 0)
                                            {
                                                var CSVCOMBINECOMPID = allComponent.Where(obj => obj.Path.Equals("./ExportCSVCombine")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("CSVCOMBINECOMPID", CSVCOMBINECOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("EXPORTPREVCOMPID") > 0)
                                            {
                                                var EXPORTPREVCOMPID = allComponent.Where(obj => obj.Path.Equals("./ExportPreviewList")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("EXPORTPREVCOMPID", EXPORTPREVCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("SPEXPORTCOMPID") > 0)
                                            {
                                                // SPEXPORTCOMPID is not a substring of
                                                // SPLISTEXPORTCOMPID, since "LIST" sits between "SP"
                                                // and "EXPORT", so the order of these two blocks
                                                // does not matter.
                                                var SPEXPORTCOMPID = allComponent.Where(obj => obj.Path.Equals("./SharePointExport")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("SPEXPORTCOMPID", SPEXPORTCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("SPLISTEXPORTCOMPID") > 0)
                                            {
                                                var SPLISTEXPORTCOMPID = allComponent.Where(obj => obj.Path.Equals("./SharePointListExport")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("SPLISTEXPORTCOMPID", SPLISTEXPORTCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("EXPORTLOGCOMPID") > 0)
                                            {
                                                var EXPORTLOGCOMPID = allComponent.Where(obj => obj.Path.Equals("./ExportLog")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("EXPORTLOGCOMPID", EXPORTLOGCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("RTAGCOMPID") > 0)
                                            {
                                                var RTAGCOMPID = allComponent.Where(obj => obj.Path.Equals("./RelationWithTags")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("RTAGCOMPID", RTAGCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("ITEMCHECKLISTCOMPID") > 0)
                                            {
                                                var ITEMCHECKLISTCOMPID = allComponent.Where(obj => obj.Path.Equals("./ItemChecklist")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("ITEMCHECKLISTCOMPID", ITEMCHECKLISTCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("SPCOLUMNCOMPID") > 0)
                                            {
                                                var SPCOLUMNCOMPID = allComponent.Where(obj => obj.Path.Equals("./SharePointColumns")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("SPCOLUMNCOMPID", SPCOLUMNCOMPID.ToString());
                                            }
                                            if (sJString.IndexOf("SYNCAZUREADCOMPID") > 0)
                                            {
                                                var SYNCAZUREADCOMPID = allComponent.Where(obj => obj.Path.Equals("./SyncAzureAD")).FirstOrDefault().ItemId;
                                                sJString = sJString.Replace("SYNCAZUREADCOMPID", SYNCAZUREADCOMPID.ToString());
                                            }
                                            // AddDefaultViews and IsSharePointTask belong to the
                                            // task node and are read again for every step; both
                                            // attributes must exist, since a missing one throws,
                                            // and each compares with "Yes" ignoring case. When
                                            // AddDefaultViews is not "Yes", the view tokens stay
                                            // in the JSON as written.
                                            var addDefaultViews = string.Compare(nodeById.Attributes["AddDefaultViews"].Value, "Yes", true) == 0;
                                            var isSharePointTask = string.Compare(nodeById.Attributes["IsSharePointTask"].Value, "Yes", true) == 0;
                                            if (addDefaultViews)
                                            {
                                                if (isSharePointTask)
                                                {
                                                    // The WebMethodGroup meta item is resolved by name
                                                    // with OrgId fixed at 1, not request.EnterpriseId; a
                                                    // result of 0 or less skips all SharePoint view
                                                    // tokens.
                                                    var webMethodGroupMetaItem = metaItemAction.Get(new MetaItemIdByNameRequest
                                                    {
                                                        Name = "WebMethodGroup",
                                                        OrgId = 1
                                                    }).MetaItemId;
                                                    if (webMethodGroupMetaItem > 0)
                                                    {
                                                        //WebApp
                                                        if (sJString.IndexOf("WEBAPPVIEWIDID") > 0)
                                                        {
                                                            // Each SharePoint view token follows one pattern:
                                                            // take the meta item that GetRelatedMetaItemFromItem
                                                            // returns for the WebMethodGroup meta item and the
                                                            // given name, climb to its top ancestor with
                                                            // GetRootMetaItem, and insert the id of the tree
                                                            // view that starts there. When no related meta item
                                                            // comes back (0 or less), the token stays
                                                            // unreplaced.
                                                            var metaitemIdForViews = _itemMetaitemRelationRepository.GetRelatedMetaItemFromItem(webMethodGroupMetaItem, "WebApplication Management");
                                                            if (metaitemIdForViews > 0)
                                                            {
                                                                metaitemIdForViews = GetRootMetaItem(metaitemIdForViews);
                                                                // GetTreeViewIdFromStartPoint is asked for the view
                                                                // that starts at that meta item and whose "View
                                                                // Type" is "Tree View"; whatever number it returns
                                                                // is inserted as text.
                                                                var viewId = _viewRepository.GetTreeViewIdFromStartPoint(metaitemIdForViews, "MetaItem", "View Type", "Tree View");
                                                                sJString = sJString.Replace("WEBAPPVIEWIDID", viewId.ToString());
                                                            }
                                                        }

                                                        //SiteColl
                                                        if (sJString.IndexOf("SITECOLLVIEWIDID") > 0)
                                                        {
                                                            var metaitemIdForViews = _itemMetaitemRelationRepository.GetRelatedMetaItemFromItem(webMethodGroupMetaItem, "SiteCollection Management");
                                                            if (metaitemIdForViews > 0)
                                                            {
                                                                metaitemIdForViews = GetRootMetaItem(metaitemIdForViews);
                                                                var viewId = _viewRepository.GetTreeViewIdFromStartPoint(metaitemIdForViews, "MetaItem", "View Type", "Tree View");
                                                                sJString = sJString.Replace("SITECOLLVIEWIDID", viewId.ToString());
                                                            }
                                                        }

                                                        //Site
                                                        if (sJString.IndexOf("SITEVIEWID") > 0)
                                                        {
                                                            var metaitemIdForViews = _itemMetaitemRelationRepository.GetRelatedMetaItemFromItem(webMethodGroupMetaItem, "Site Management");
                                                            if (metaitemIdForViews > 0)
                                                            {
                                                                metaitemIdForViews = GetRootMetaItem(metaitemIdForViews);
                                                                var viewId = _viewRepository.GetTreeViewIdFromStartPoint(metaitemIdForViews, "MetaItem", "View Type", "Tree View");
                                                                sJString = sJString.Replace("SITEVIEWID", viewId.ToString());
                                                            }
                                                        }

                                                        //List
                                                        if (sJString.IndexOf("LISTVIEWID") > 0)
                                                        {
                                                            var metaitemIdForViews = _itemMetaitemRelationRepository.GetRelatedMetaItemFromItem(webMethodGroupMetaItem, "List Management");
                                                            if (metaitemIdForViews > 0)
                                                            {
                                                                metaitemIdForViews = GetRootMetaItem(metaitemIdForViews);
                                                                var viewId = _viewRepository.GetTreeViewIdFromStartPoint(metaitemIdForViews, "MetaItem", "View Type", "Tree View");
                                                                sJString = sJString.Replace("LISTVIEWID", viewId.ToString());
                                                            }
                                                        }

                                                        //DocLib
                                                        if (sJString.IndexOf("LIBRARYVIEWID") > 0)
                                                        {
                                                            var metaitemIdForViews = _itemMetaitemRelationRepository.GetRelatedMetaItemFromItem(webMethodGroupMetaItem, "Document Library Management");
                                                            if (metaitemIdForViews > 0)
                                                            {
                                                                metaitemIdForViews = GetRootMetaItem(metaitemIdForViews);
                                                                var viewId = _viewRepository.GetTreeViewIdFromStartPoint(metaitemIdForViews, "MetaItem", "View Type", "Tree View");
                                                                sJString = sJString.Replace("LIBRARYVIEWID", viewId.ToString());
                                                            }
                                                        }

                                                        //CT
                                                        if (sJString.IndexOf("CTVIEWID") > 0)
                                                        {
                                                            var metaitemIdForViews = _itemMetaitemRelationRepository.GetRelatedMetaItemFromItem(webMethodGroupMetaItem, "ContentType Management");
                                                            if (metaitemIdForViews > 0)
                                                            {
                                                                metaitemIdForViews = GetRootMetaItem(metaitemIdForViews);
                                                                var viewId = _viewRepository.GetTreeViewIdFromStartPoint(metaitemIdForViews, "MetaItem", "View Type", "Tree View");
                                                                sJString = sJString.Replace("CTVIEWID", viewId.ToString());
                                                            }
                                                        }

                                                        //WS
                                                        if (sJString.IndexOf("WEBSERVICEVIEWID") > 0)
                                                        {
                                                            // The web service view starts from the root of the
                                                            // WebMethodGroup meta item itself rather than from a
                                                            // related meta item.
                                                            var metaitemIdForViews = GetRootMetaItem(webMethodGroupMetaItem);
                                                            if (metaitemIdForViews > 0)
                                                            {
                                                                var viewId = _viewRepository.GetTreeViewIdFromStartPoint(metaitemIdForViews, "MetaItem", "View Type", "Tree View");
                                                                sJString = sJString.Replace("WEBSERVICEVIEWID", viewId.ToString());
                                                            }
                                                        }

                                                        //CC
                                                        if (sJString.IndexOf("CUSTOMCOLUMNVIEWID") > 0)
                                                        {
                                                            // Custom column views start from the first meta item
                                                            // of type "SV Custom Columns" fetched with
                                                            // enterprise argument 1, climbed to its root.
                                                            var metaitemIdForViews = _metaItemRepository.GetMetaItemsByType("SV Custom Columns", 1).FirstOrDefault();
                                                            if (metaitemIdForViews != null)
                                                            {
                                                                var metaitemId = GetRootMetaItem(metaitemIdForViews.Id);
                                                                if (metaitemId > 0)
                                                                {
                                                                    var viewId = _viewRepository.GetTreeViewIdFromStartPoint(metaitemId, "MetaItem", "View Type", "Tree View");
                                                                    sJString = sJString.Replace("CUSTOMCOLUMNVIEWID", viewId.ToString());
                                                                }
                                                            }
                                                        }

                                                    }
                                                }
                                                else
                                                {
                                                    // Without the SharePoint flag, three tree views are
                                                    // offered: from the enterprise's first SystemRole
                                                    // and SystemUser meta items and from the Task meta
                                                    // item found at the start; unlike the SharePoint
                                                    // tokens, these start points are not climbed to a
                                                    // root.
                                                    if (sJString.IndexOf("ROLETREEVIEW") > 0)
                                                    {
                                                        var metaitemIdForViews = metaItemAction.GetMetaItemByType("SystemRole", request.EnterpriseId).FirstOrDefault();
                                                        if (metaitemIdForViews != null)
                                                        {
                                                            var viewId = _viewRepository.GetTreeViewIdFromStartPoint(metaitemIdForViews.Id, "MetaItem", "View Type", "Tree View");
                                                            sJString = sJString.Replace("ROLETREEVIEW", viewId.ToString());
                                                        }

                                                    }
                                                    if (sJString.IndexOf("USERTREEVIEW") > 0)
                                                    {
                                                        var metaitemIdForViews = metaItemAction.GetMetaItemByType("SystemUser", request.EnterpriseId).FirstOrDefault();
                                                        if (metaitemIdForViews != null)
                                                        {
                                                            var viewId = _viewRepository.GetTreeViewIdFromStartPoint(metaitemIdForViews.Id, "MetaItem", "View Type", "Tree View");
                                                            sJString = sJString.Replace("USERTREEVIEW", viewId.ToString());
                                                        }
                                                    }
                                                    if (sJString.IndexOf("TASKTREEVIEW") > 0)
                                                    {
                                                        var viewId = _viewRepository.GetTreeViewIdFromStartPoint(taskMetaItem.Id, "MetaItem", "View Type", "Tree View");
                                                        sJString = sJString.Replace("TASKTREEVIEW", viewId.ToString());
                                                    }
                                                }
                                            }
                                            //replacing all the single quotes to double quotes
                                            sJString = sJString.Replace("'", "\"");

                                            // The single-to-double quote conversion just above
                                            // runs after all insertions, so it also affects quotes
                                            // inside the inserted step name. Fragments are joined
                                            // with commas: steps "{A}" then "{B}" give "{A},{B}",
                                            // wrapped at the end as {"Steps":[{A},{B}]}.
                                            if (String.IsNullOrEmpty(stepJsonString))
                                            {
                                                stepJsonString = sJString;
                                            }
                                            else
                                            {
                                                stepJsonString = stepJsonString + "," + sJString;
                                            }
                                        }
                                    }

                                    //Updating Steps in Task ITEMJSON
                                    if (taskId > 0)
                                    {
                                        // The assembled array replaces the task's ItemJSON in one
                                        // Put after all steps exist; a step that threw earlier
                                        // leaves the task without this JSON.
                                        var postJson = "{\"Steps\":[" + stepJsonString + "]}";
                                        var updatedTask = itemAction.Put(new ItemJSONRequest
                                        {
                                            Id = taskId,
                                            ItemJSON = postJson
                                        });
                                    }
                                    response.StatusCode = "200";
                                    // ConfigureView "no" selects
                                    // Success_Task_Created_Configure_Role; any other value selects
                                    // Success_Task_Created_Configure_Role_Views.
                                    if (isConfigureViewOnly)
                                    {
                                        response.StatusMessage = Resources.Resources.Resource.Success_Task_Created_Configure_Role;
                                    }
                                    else
                                    {
                                        response.StatusMessage = Resources.Resources.Resource.Success_Task_Created_Configure_Role_Views;
                                    }
                                }
                                else if (taskId == 0)
                                {
                                    // A 0 Id from ItemAction.Post is reported as a task with the
                                    // same name already existing; no steps or properties are
                                    // written in that case.
                                    response.StatusCode = "500";
                                    response.StatusMessage = Resources.Resources.Resource.Error_Same_Name_Task_Exists;
                                }
                            }
                            else
                            {
                                response.StatusCode = "500";
                                response.StatusMessage = Resources.Resources.Resource.Error_TaskMetaItemNotFound;
                            }
                        }
                    }

                    else
                    {
                        response.StatusCode = "500";
                        response.StatusMessage = Resources.Resources.Resource.Error_File_Not_Exists;
                    }
                }
                else
                {
                    response.StatusCode = "500";
                    response.StatusMessage = Resources.Resources.Resource.Error_Directory_Not_Exists;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }
        /// <summary>
        /// Loads the item with both flags set and answers "404" when it is missing or when its meta
        /// item's Type differs from the Task meta item type. When no "Task" meta item type exists,
        /// taskMetaitemTypeId stays 0 and only meta items with Type 0 pass. On success TemplateData
        /// comes from the ItemDto overload of GetTaskTemplateData, which may write ItemJSON for
        /// steps that lacked it.
        /// </summary>
        public TaskTemplateResponse Get(TaskTemplateRequest request)
        {
            var response = new TaskTemplateResponse();
            try
            {
                var taskItem = itemAction.Get(new ItemActions.ItemRequest
                {
                    Id = request.Id
                },
                    true,
                    true
                ).Item;

                if (taskItem == null)
                {
                    response.StatusCode = "404";
                    response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "Record");
                }
                else
                {
                    var taskMetaItem = metaItemAction.Get(new MetaItemRequest { Id = taskItem.MetaItemId }).MetaItem;
                    int taskMetaitemTypeId = 0;
                    var taskMetaItemTypesList = _metaItemTypeRepository.GetMetaItemTypeId("Task").FirstOrDefault();
                    if (taskMetaItemTypesList != null)
                    {
                        taskMetaitemTypeId = taskMetaItemTypesList.Id;
                    }
                    if (taskMetaItem.Type == taskMetaitemTypeId)
                    {
                        response.TaskTemplate = new TaskTemplateDto();
                        response.TaskTemplate.TaskItem = taskItem;
                        // The meta item's EnterpriseId is passed on; it selects which Step meta
                        // items are used to find the child steps.
                        response.TaskTemplate.TemplateData = GetTaskTemplateData(taskItem, taskMetaItem.EnterpriseId);
                        response.StatusCode = "200";
                    }
                    else
                    {
                        response.StatusCode = "404";
                        response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "Record");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }
        /// <summary>
        /// Replaces one step of a task with request.TemplateData and saves only that step's item
        /// JSON; the task's own ItemJSON is not changed. The response carries the whole rebuilt
        /// template with view details filled in. "300" means an empty TemplateData or a TaskId of 0
        /// or less; when the task or step cannot be found the answer is still "200", with no
        /// TaskTemplate.
        /// </summary>
        public StepPutResponse UpdateTaskJson(StepPutRequest request)
        {
            var response = new StepPutResponse();
            try
            {
                if (!string.IsNullOrEmpty(request.TemplateData) && request.TaskId > 0)
                {
                    var taskItem = itemAction.Get(new ItemActions.ItemRequest
                    {
                        Id = request.TaskId
                    },
                        true,
                        true
                    ).Item;

                    if (taskItem != null)
                    {
                        var repoItems = new List<StepDto>();
                        var contentJson = new TemplateDataDto();
                        contentJson.Steps = new List<StepDto>();
                        // The template is rebuilt from each child item's own ItemJson; children
                        // without JSON are left out, so they cannot be the target step.
                        if (taskItem.ChildItems.Count > 0)
                        {
                            contentJson.PageUrl = "./pages/ContainerPage";
                            foreach (var step in taskItem.ChildItems)
                            {

                                if (!string.IsNullOrEmpty(step.ItemJson))
                                {
                                    var templateData = GetDtoObject<StepDto>(step.ItemJson);
                                    contentJson.Steps.Add(templateData);
                                }

                            }
                        }
                        var templateDataDto = contentJson;
                        if (templateDataDto != null)
                        {
                            // The step's position is kept so the replacement goes into the same
                            // slot of the list.
                            var step = templateDataDto.Steps
                            .Select((Step, Index) => new { Step, Index })
                            .Where(p => p.Step.Id == request.Id)
                            .FirstOrDefault();

                            if (step != null)
                            {
                                // PopulateViewDetails swaps each view in the incoming JSON for the
                                // full view record before the JSON is turned back into a StepDto.
                                var templateData = PopulateViewDetails(request.TemplateData);
                                templateDataDto.Steps[step.Index] = GetDtoObject<StepDto>(templateData);

                                response.TaskTemplate = new TaskTemplateDto();
                                response.TaskTemplate.TaskItem = taskItem;
                                // Repository steps are fetched with the MetaItemId of the first
                                // step in the list, and only template steps found among them
                                // survive; duplicates by Id are dropped and the rest take the
                                // repository Sequence, with null becoming 0. Example: template
                                // steps 7, 8, 7 with sequences 2 and 1 become [8, 7].
                                var repoSteps = _itemRepository.GetStepsByTaskIdAndMetaItemId(templateDataDto.Steps[0].MetaItemId, request.TaskId).ToList();
                                var orderedSteps = new List<StepDto>();
                                foreach (var stp in templateDataDto.Steps)
                                {
                                    var repointem = repoSteps.FirstOrDefault(y => y.Id == stp.Id);
                                    if (repointem != null)
                                    {
                                        stp.Sequence = repointem.Sequence ?? 0;
                                        if (!orderedSteps.Any(obj => obj.Id == stp.Id))
                                        {
                                            orderedSteps.Add(stp);
                                        }
                                    }

                                }
                                //Order the Steps based on Item's Sequence
                                templateDataDto.Steps = orderedSteps.OrderBy(s => s.Sequence).ToList();

                                #region Get View Details before send
                                // PageUrl is resolved as elsewhere: the first value item name of
                                // the PageUrl property, else its word, else
                                // "./pages/ContainerPage". When the task has no properties at all,
                                // the ContainerPage value set while rebuilding, if any, stays.
                                var currentTaskpropertiesList = itemPropertyAction.Get(new ItemPropertyListRequest
                                {
                                    Id = request.TaskId
                                }, false).ItemProperties.ToList();
                                if (currentTaskpropertiesList.Count > 0)
                                {
                                    string pageUrl = "./pages/ContainerPage";
                                    if (currentTaskpropertiesList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).Count() > 0)
                                    {
                                        var pageUrlProperty = currentTaskpropertiesList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).FirstOrDefault();
                                        if (pageUrlProperty.PropertyValueItems.Count > 0)
                                        {
                                            pageUrl = pageUrlProperty.PropertyValueItems[0].Name;
                                        }
                                        else if (!string.IsNullOrEmpty(pageUrlProperty.PropertyValueWord))
                                        {
                                            pageUrl = pageUrlProperty.PropertyValueWord;
                                        }
                                    }
                                    templateDataDto.PageUrl = pageUrl;
                                }
                                
                                foreach (var step1 in templateDataDto.Steps)
                                {
                                    var viewIds = new List<int>();
                                    // Every step reaching here needs a PageLayout with a non-null
                                    // Zones list; a missing one throws and the update ends with
                                    // "500" before anything is saved.
                                    foreach (var zone in step1.PageLayout.Zones)
                                    {
                                        if (zone != null && zone.Component != null && zone.Component.Views != null && zone.Component.Views.Count > 0)
                                        {
                                            viewIds.AddRange(zone.Component.Views.Where(obj => obj.Id > 0).Select(obj => obj.Id));
                                        }
                                    }
                                    var allViewDetails = new List<ViewDto>();
                                    if (viewIds.Count > 0)
                                    {
                                        // View ids of one step are fetched in a single query and
                                        // mapped once, then matched per zone below.
                                        var partViewList = _viewRepository.GetViewsByIds(viewIds);
                                        allViewDetails.AddRange(_viewAction.MapViews(partViewList));
                                    }



                                    foreach (var zone in step1.PageLayout.Zones)
                                    {
                                        if (zone != null)
                                        {
                                            if (zone.Component != null && zone.Component.Views != null && zone.Component.Views.Count > 0)
                                            {
                                                System.Collections.Generic.IList<ViewDto> updateViewList = new List<ViewDto>();
                                                foreach (var view in zone.Component.Views)
                                                {


                                                    if (view.Id > 0)
                                                    {
                                                        // A view whose id is not among the fetched details
                                                        // is replaced by an empty ViewDto, and views with an
                                                        // id of 0 or less are dropped, so a zone's view list
                                                        // can shrink or gain blank entries.
                                                        var selectedView = allViewDetails.Where(obj => obj.Id == view.Id).FirstOrDefault() ?? new ViewDto();
                                                        // MetaItemName takes the last GroupType word of the
                                                        // view's start-point meta item and falls back to the
                                                        // last Name word when there is none or it is empty.
                                                        // A null StartPointMetaItemId converts to 0 through
                                                        // Convert.ToInt32. Example: words [Name "Customer",
                                                        // GroupType "Client"] give "Client"; words [Name
                                                        // "Customer"] alone give "Customer".
                                                        var metaItemWord = _metaItemWordRepository.GetByMetaItemId_WithWord(Convert.ToInt32(selectedView.StartPointMetaItemId)).ToList();
                                                        if (metaItemWord != null)
                                                        {
                                                            var woGroupType = metaItemWord.Where(w => w.WordPurpose == (int)WordPurpose.GroupType).LastOrDefault();
                                                            if (woGroupType != null)
                                                            {
                                                                selectedView.MetaItemName = woGroupType.Word.Value;
                                                            }
                                                            if (woGroupType == null || string.IsNullOrEmpty(selectedView.MetaItemName))
                                                            {
                                                                woGroupType = metaItemWord.Where(w => w.WordPurpose == (int)WordPurpose.Name).LastOrDefault();
                                                                if (woGroupType != null)
                                                                {
                                                                    selectedView.MetaItemName = woGroupType.Word.Value;
                                                                }
                                                            }
                                                        }
                                                        // The enterprise name is filled only for a positive
                                                        // StartPointEnterpriseId, from the first Name word
                                                        // of that enterprise.
                                                        if (selectedView.StartPointEnterpriseId > 0)
                                                        {
                                                            var enterpriseWord = _enterpriseWordRepository.Get_WithWord(selectedView.StartPointEnterpriseId).ToList();
                                                            if (enterpriseWord != null)
                                                            {
                                                                var entName = enterpriseWord.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                                                                if (entName != null && entName.Word != null)
                                                                {
                                                                    selectedView.StartPointEnterpriseName = entName.Word.Value;
                                                                }
                                                            }
                                                        }
                                                        updateViewList.Add(selectedView);
                                                    }
                                                }
                                                zone.Component.Views = new List<ViewDto>();
                                                zone.Component.Views = updateViewList;
                                            }

                                            var localComponentName = zone.Component.Name;

                                            // GetLocalizedComponentName returns the label for the
                                            // current UI culture and may also replace the
                                            // component name, through the ref argument, with the
                                            // component item's own Name.
                                            zone.Component.LocalizedComponentName = GetLocalizedComponentName(zone.Component.ComponentId, ref localComponentName);
                                            zone.Component.Name = localComponentName;
                                        }
                                    }
                                }

                                #endregion

                                response.TaskTemplate.TemplateData = templateDataDto;
                                // The saved step is the one with request.Id after reordering; if
                                // reordering dropped it, nothing is written. Only its ItemJSON
                                // changes, inside its own transaction.
                                var currentStep = templateDataDto.Steps.Where(o => o.Id == request.Id).FirstOrDefault();
                                if (currentStep != null)
                                {
                                    Repository.Models.Item stepItem = _itemRepository.GetById(currentStep.Id);
                                    stepItem.ItemJSON = this.GetJsonString(currentStep);
                                    TenantDbContext.RunInTransaction(() =>
                                    {
                                        _itemRepository.Update(stepItem);
                                    });
                                }
                            }
                        }
                    }

                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.TaskUpdatedSuccessMeesage;
                    return response;
                }

                response.StatusCode = "300";
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage + " : " + request.TaskId;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }
        /// <summary>
        /// Copies a task under its own meta item with a temporary name (the original name plus a
        /// new GUID), moves the copy to the target enterprise, and only then renames it back to the
        /// original name. If the move reports anything but "200", the response is "500" and the
        /// copy stays in place under the temporary name.
        /// </summary>
        public AbstractResponse Post(CopyToEnterpriseRequest request)
        {
            try
            {
                var taskItem = _itemRepository.GetById(request.Id);
                var itemName = taskItem.Name;
                var itemCopyResponse = itemAction.Copy(new ItemCopyRequest
                {
                    Id = taskItem.Id,
                    DestinationItemId = 0,
                    DestinationMetaItemtId = taskItem.MetaItemId,
                    ItemName = itemName + Guid.NewGuid().ToString()
                });

                // A failed move fails the copy.
                var response = Post(new MoveToEnterpriseRequest
                {
                    Id = itemCopyResponse.Id,
                    FromEnterpriseId = request.FromEnterpriseId,
                    ToEnterpriseId = request.ToEnterpriseId
                });
                if (response.StatusCode != "200")
                {
                    return new AbstractResponse
                    {
                        StatusCode = "500",
                        StatusMessage = Resources.Resources.Resource.ItemCopiedFailMessage
                    };
                }

                // The rename runs only after a successful move; its result is not checked.
                itemAction.Put(new ItemPutRequest
                {
                    Id = itemCopyResponse.Id,
                    Name = itemName
                });

                return new AbstractResponse
                {
                    StatusCode = "200",
                    StatusMessage = Resources.Resources.Resource.ItemCopiedSuccessMessage
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new AbstractResponse
                {
                    StatusCode = "500",
                    StatusMessage = Resources.Resources.Resource.ItemCopiedFailMessage
                };
            }
        }
        /// <summary>
        /// Moves a task to another enterprise by pointing the task item at the target's Task meta
        /// item and each child item at the target's Step meta item, then remapping each property
        /// whose meta item property has a same-named counterpart in the target. Each update runs in
        /// its own transaction, so an exception partway leaves earlier updates saved while the
        /// response reports "500". Properties without a counterpart keep their old
        /// MetaItemPropertyId.
        /// </summary>
        public  AbstractResponse Post(MoveToEnterpriseRequest request)
        {
            try
            {
                var taskPropertyMapping = GetMetaItemPropertyMapping("Task", request.FromEnterpriseId, request.ToEnterpriseId);
                var stepPropertyMapping = GetMetaItemPropertyMapping("Step", request.FromEnterpriseId, request.ToEnterpriseId);

                // Task and Step meta items are fetched with enterprise argument 0 and filtered by
                // HostEnterpriseId; if the target has no Task meta item, .Id throws before
                // anything has been changed.
                var taskMetaItem = _metaItemRepository.GetMetaItemsByType("Task", 0).ToList().Where(x => x.HostEnterpriseId == request.ToEnterpriseId).FirstOrDefault();
                var stepMetaItem = _metaItemRepository.GetMetaItemsByType("Step", 0).ToList().Where(x => x.HostEnterpriseId == request.ToEnterpriseId).FirstOrDefault();

                Repository.Models.Item taskItem = _itemRepository.GetById(request.Id);
                taskItem.MetaItemId = taskMetaItem.Id;
                TenantDbContext.RunInTransaction(() =>
                {
                    _itemRepository.Update(taskItem);
                });

                // Task properties are remapped with the task-level map and step properties with
                // the step-level map; both maps are built before any update.
                var taskProperties = _itemPropertyRepository.GetPropertiesByItemId(request.Id).ToList();
                foreach (var taskProperty in taskProperties)
                {
                    if (taskPropertyMapping.ContainsKey(taskProperty.MetaItemPropertyId))
                    {
                        taskProperty.MetaItemPropertyId = taskPropertyMapping[taskProperty.MetaItemPropertyId];
                        TenantDbContext.RunInTransaction(() =>
                        {
                            _itemPropertyRepository.Update(taskProperty);
                        });
                    }
                }
                // Every child item of the task is treated as a step here, whatever its current
                // meta item.
                var steps = _itemRepository.GetItemsByParentItem(taskItem.Id).ToList();
                foreach (var step in steps)
                {
                    Repository.Models.Item stepItem = _itemRepository.GetById(step.Id);
                    stepItem.MetaItemId = stepMetaItem.Id;
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _itemRepository.Update(stepItem);
                    });

                    var stepProperties = _itemPropertyRepository.GetPropertiesByItemId(step.Id).ToList();
                    foreach (var stepProperty in stepProperties)
                    {
                        if(stepPropertyMapping.ContainsKey(stepProperty.MetaItemPropertyId))
                        {
                            stepProperty.MetaItemPropertyId = stepPropertyMapping[stepProperty.MetaItemPropertyId];
                            TenantDbContext.RunInTransaction(() =>
                            {
                                _itemPropertyRepository.Update(stepProperty);
                            });
                        }
                    }

                }

                return new AbstractResponse
                {
                    StatusCode = "200",
                    StatusMessage = Resources.Resources.Resource.ItemMovedSuccessMessage
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new AbstractResponse
                {
                    StatusCode = "500",
                    StatusMessage = Resources.Resources.Resource.ItemMovedFailMessage
                };
            }
        }
        /// <summary>
        /// Builds a map from a property id of the source enterprise's meta item of the given type
        /// to the id of the target's property with the same Name word. Example: source "PageUrl"
        /// has id 10 and target "PageUrl" has id 55, giving {10: 55}. Only the first meta item per
        /// enterprise is used; if two target properties match one source property, Dictionary.Add
        /// throws on the duplicate key and the move fails.
        /// </summary>
        private Dictionary<int,int> GetMetaItemPropertyMapping(string metaitemType, int fromEnterpriseId, int toEnterpriseId)
        {
            var mipMap = new Dictionary<int, int>();
            var taskMetaItems = _metaItemRepository.GetMetaItemsByType(metaitemType, 0).ToList();
            var taskFromMetaItem = taskMetaItems.Where(x => x.HostEnterpriseId == fromEnterpriseId).FirstOrDefault();
            // Words are loaded first for every source property so the target loop can compare
            // names in memory; each property keeps only its first Name word.
            taskFromMetaItem.MetaItemProperties = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItem(new List<int>() { taskFromMetaItem.Id }).ToList();
            foreach (var metaItemProperty in taskFromMetaItem.MetaItemProperties)
            {
                var metaItemPropertyWord = _metaItemPropertyWordRepository.GetByMetaItemPropertyId_WithWord(metaItemProperty.Id).Where(obj => obj.WordPurpose == (int)WordPurpose.Name).FirstOrDefault();
                metaItemProperty.Words = new List<MetaItemPropertyWord>() { metaItemPropertyWord };
            }

            var taskToMetaItem = taskMetaItems.Where(x => x.HostEnterpriseId == toEnterpriseId).FirstOrDefault();
            taskToMetaItem.MetaItemProperties = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItem(new List<int>() { taskToMetaItem.Id }).ToList();

            foreach (var metaItemProperty in taskToMetaItem.MetaItemProperties)
            {
                var toMetaItemPropertyWord = _metaItemPropertyWordRepository.GetByMetaItemPropertyId_WithWord(metaItemProperty.Id).Where(obj => obj.WordPurpose == (int)WordPurpose.Name).FirstOrDefault();
                metaItemProperty.Words = new List<MetaItemPropertyWord>() { toMetaItemPropertyWord };
                // Matching is exact, case-sensitive equality of Word.Value, and the first source
                // property with that name wins.
                var matchedProperty = taskFromMetaItem.MetaItemProperties.Where(x => x.Words.Any(y => y.Word.Value == toMetaItemPropertyWord.Word.Value)).FirstOrDefault();
                if(matchedProperty != null)
                {
                    mipMap.Add(matchedProperty.Id, metaItemProperty.Id);
                }
            }
            return mipMap;
        }
        /// <summary>
        /// Collects a role's tasks across every Task meta item of the enterprise, one repository
        /// query per meta item, and stamps each with the role id, the given role name and that meta
        /// item's Name word. Tasks stay grouped by meta item, each group sorted by name by
        /// MapTasksInBulk, with no overall sort.
        /// </summary>
        private  IList<TaskDto> GetTasksByRole(int roleId, int enterpriseId, string roleName = "", bool avoidJSONLoad = false)
        {
            List<TaskDto> tasks = new List<TaskDto>();
            var taskMetaItems = metaItemAction.GetMetaItemByType("Task", enterpriseId);
            foreach (var taskMetaItem in taskMetaItems)
            {
                var taskMetaItemName = metaItemAction.GetMetaItemWordValue(taskMetaItem.Id, WordPurpose.Name);
                var repoTasks = _itemRepository.GetItemsByRoleAndTask(roleId, taskMetaItem.Id, avoidJSONLoad).ToList();
                List<TaskDto> currentTasks = new List<TaskDto>();
                if (repoTasks.Count > 0)
                {
                    currentTasks = MapTasksInBulk(repoTasks);
                }
                foreach (var ct in currentTasks)
                {
                    ct.RoleName = roleName;
                    ct.RoleId = roleId;
                    ct.MetaItemName = taskMetaItemName;
                }
                tasks.AddRange(currentTasks);
            }
            return tasks;
        }
        /// <summary>
        /// Uses only the first Task meta item of the enterprise, so an enterprise without one
        /// throws, and keeps the tasks that pass MapTaskAndRoleRelation's step checks, sorted by
        /// name. stepMetaItemId falls back to 0 when the enterprise has no Step meta item.
        /// </summary>
        private IList<TaskDto> GetTasksByRoleAndEnterprise(int roleId, int enterpriseId)
        {
            var taskMetaitemId = metaItemAction.GetMetaItemByType("Task", enterpriseId).FirstOrDefault().Id;
            var taskMetaItemName = metaItemAction.GetMetaItemWordValue(taskMetaitemId, WordPurpose.Name);
            var repoTasks = _itemRepository.GetTasksByRoleAndTask(roleId, taskMetaitemId).ToList();
            var stepMetaItem = metaItemAction.GetMetaItemByType("Step", enterpriseId).ToList().FirstOrDefault();
            int stepMetaItemId = 0;
            if (stepMetaItem != null)
            {
                stepMetaItemId = stepMetaItem.Id;
            }
            return MapTaskAndRoleRelation(repoTasks, roleId, taskMetaItemName, stepMetaItemId).OrderBy(t => t.Name).ToList();
        }
        /// <summary>
        /// Lists a task's steps under the enterprise's first Step meta item, with three word
        /// lookups per step for name, description and display name plus a style lookup for the
        /// image. Any error, including a missing Step meta item, is logged and null is returned,
        /// not an empty list.
        /// </summary>
        private IList<StepDto> GetStepsForTask(int taskId, int enterpriseId)
        {
            IList<StepDto> steps = new List<StepDto>();
            try
            {
                var stepMetaitemId = metaItemAction.GetMetaItemByType("Step", enterpriseId).FirstOrDefault().Id;
                var repoSteps = _itemRepository.GetStepsByTaskIdAndMetaItemId(stepMetaitemId, taskId).ToList();
                foreach (var step in repoSteps)
                {
                    var stepImage = styleAction.GetStyleDetails(step.Style);
                    var responseStep = new StepDto
                    {
                        Id = step.Id,
                        Name = itemAction.GetItemWordValue(step.Id, WordPurpose.Name),
                        Description = itemAction.GetItemWordValue(step.Id, WordPurpose.Description),
                        DisplayName = itemAction.GetItemWordValue(step.Id, WordPurpose.DisplayName),
                        Image = stepImage.Image != null ? stepImage.Image : new ImageDto(),
                        MetaItemId = step.MetaItemId
                    };
                    steps.Add(responseStep);
                }
                return steps;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// Builds a flat tree as a list of nodes linked by key and parent: enterprise nodes have
        /// parent 0, tasks point to their enterprise, steps to their task and meta items to their
        /// step. Only tasks whose PageUrl is "./pages/ContainerPage" are considered, and a node is
        /// added only if something below it was added, so children enter the list before their
        /// parents. Keys come from one counter that also advances for nodes later discarded, so
        /// keys can have gaps.
        /// </summary>
        private List<TaskWiseMetaItem> GetTasksWiseMetaItems()
        {
            var taskWiseMetaItems = new List<TaskWiseMetaItem>();
            var repoTaskMetaItems = _metaItemRepository.GetMetaItemsByType("Task", 0).ToList();
            var repoTasks = _itemRepository.GetAllTaskItems(repoTaskMetaItems.Select(i => i.Id).ToList()).ToList();
            // MapTaskItems drops tasks without properties, and the PageUrl it computes is what the
            // ContainerPage filter below tests.
            var taskDtos = MapTaskItems(repoTasks).OrderBy(t => t.Name).ToList();
            int key = 1;
            foreach (var taskMetaItem in repoTaskMetaItems)
            {
                //Add Enterprise if not added already
                var taskWiseMetaItem = taskWiseMetaItems.FirstOrDefault(obj => obj.Type == "Enterprise" && obj.MetaItemId == taskMetaItem.HostEnterpriseId);
                // An enterprise node already added for an earlier Task meta item of the same
                // enterprise is reused; otherwise a candidate with a fresh key is made and added
                // only at the end, when one of its tasks qualified.
                if (taskWiseMetaItem == null)
                {
                    taskWiseMetaItem = new TaskWiseMetaItem
                    {
                        key = key++,
                        MetaItemId = taskMetaItem.HostEnterpriseId,
                        Type = "Enterprise",
                        DisplayType = Resources.Resources.Resource.TaskwiseMetaItem_Enterprise,
                        parent = 0,
                        IsMetaItem = false,
                        name = taskMetaItem.EnterpriseName
                    };
                }

                //Add Tasks that are valid
                var tasks = taskDtos.Where(obj => obj.MetaItemId == taskMetaItem.Id && obj.PageUrl == "./pages/ContainerPage");
                if (tasks.Any())
                {
                    bool isParentToBeSaved = false;
                    foreach (var taskDto in tasks)
                    {
                        // The task is looked up again in repoTasks because GetTaskTemplateData
                        // takes the repository Item, not the TaskDto.
                        var taskItem = repoTasks.FirstOrDefault(obj => obj.Id == taskDto.Id);
                        if (taskItem != null)
                        {
                            var taskWiseRepoTask = new TaskWiseMetaItem
                            {
                                key = key++,
                                MetaItemId = taskItem.Id,
                                Type = "Task",
                                DisplayType = Resources.Resources.Resource.TaskwiseMetaItem_Task,
                                IsMetaItem = false,
                                name = taskItem.Name,
                                parent = taskWiseMetaItem.key
                            };

                            //Get all steps
                            var templateDataDto = GetTaskTemplateData(taskItem, taskMetaItem.HostEnterpriseId);
                            // GetTaskTemplateData returns null on any error, in which case the
                            // task is skipped without a node.
                            if (templateDataDto != null)
                            {
                                bool isTaskToBeSaved = false;
                                foreach (var responseStep in templateDataDto.Steps)
                                {
                                    // A step node is built for every step but added only when one
                                    // of its zones contributes a meta item node.
                                    var taskWiseRepoStep = new TaskWiseMetaItem
                                    {
                                        key = key++,
                                        MetaItemId = responseStep.Id,
                                        Type = "Step",
                                        DisplayType = Resources.Resources.Resource.TaskwiseMetaItem_Step,
                                        IsMetaItem = false,
                                        name = responseStep.Name,
                                        parent = taskWiseRepoTask.key
                                    };
                                    bool isStepToBeSaved = false;

                                    //Get metaitems in each step
                                    if (responseStep.PageLayout != null && responseStep.PageLayout.Zones != null && responseStep.PageLayout.Zones.Count > 0)
                                    {
                                        // Only the first view of each zone counts, and only when
                                        // it has a StartPointMetaItemId; each such view adds a
                                        // meta item node, even if the same meta item already
                                        // appears under that step.
                                        foreach (var zone in responseStep.PageLayout.Zones)
                                        {
                                            if (zone.Component != null && zone.Component.Views != null && zone.Component.Views.Count > 0)
                                            {
                                                var view = zone.Component.Views.FirstOrDefault();
                                                //Add metaItem

                                                if (view.StartPointMetaItemId != null)
                                                {
                                                    var tasWiseStepMetaItem = new TaskWiseMetaItem
                                                    {
                                                        key = key++,
                                                        MetaItemId = (int)view.StartPointMetaItemId,
                                                        Type = "MetaItem",
                                                        DisplayType = Resources.Resources.Resource.TaskwiseMetaItem_MetaItem,
                                                        IsMetaItem = true,
                                                        name = view.MetaItemName,
                                                        parent = taskWiseRepoStep.key
                                                    };
                                                    taskWiseMetaItems.Add(tasWiseStepMetaItem);
                                                    isStepToBeSaved = true;
                                                }
                                            }
                                        }
                                    }
                                    if (isStepToBeSaved)
                                    {
                                        taskWiseMetaItems.Add(taskWiseRepoStep);
                                        isTaskToBeSaved = true;
                                    }
                                }
                                if (isTaskToBeSaved)
                                {
                                    taskWiseMetaItems.Add(taskWiseRepoTask);
                                    isParentToBeSaved = true;
                                }

                            }
                        }
                    }
                    // The existence check stops a second node for an enterprise whose node was
                    // already added while processing an earlier Task meta item.
                    if (isParentToBeSaved && !taskWiseMetaItems.Any(obj => obj.Type == "Enterprise" && obj.MetaItemId == taskMetaItem.HostEnterpriseId))
                    {
                        taskWiseMetaItems.Add(taskWiseMetaItem);
                    }
                }
            }
            return taskWiseMetaItems;
        }
        /// <summary>
        /// Builds a task's template from the stored ItemJSON of a task item and syncs it with the
        /// current child steps. An empty ItemJSON is first generated from the step items and set on
        /// the passed object only, not saved. Steps get the repository name, sequence, description,
        /// color and video URL, are kept only while still children under the Step meta item, have
        /// their views decorated, and steps missing from the JSON are appended. A null task or any
        /// exception gives null.
        /// </summary>
        private TemplateDataDto? GetTaskTemplateData(Repository.Models.Item task, int enterpriseId)
        {
            try
            {
                if (task != null)
                {
                    if (string.IsNullOrEmpty(task.ItemJSON))
                    {
                        var newTemplateDataDto = new TemplateDataDto();
                        newTemplateDataDto.Steps = GetAllStepsForTask(task.Id, enterpriseId);
                        task.ItemJSON = this.GetJsonString<TemplateDataDto>(newTemplateDataDto);
                    }
                    if (task.ItemJSON != null)
                    {
                        var templateData = GetDtoObject<TemplateDataDto>(task.ItemJSON);
                        // The JSON is deserialized twice to get two independent objects:
                        // templateData is edited in place while templateDataUpdated receives the
                        // final step list.
                        var templateDataUpdated = GetDtoObject<TemplateDataDto>(task.ItemJSON);
                        var stepMetaItem = metaItemAction.GetMetaItemByType("Step", enterpriseId).FirstOrDefault();
                        var stepMetaItemId = 0;
                        if (stepMetaItem != null)
                        {
                            stepMetaItemId = stepMetaItem.Id;
                        }
                        // Child steps are filtered by the enterprise's first Step meta item;
                        // without one the id is 0 and the filter keeps only children whose
                        // MetaItemId is 0.
                        var childSteps = itemAction.Get(new ChildItemsRequest
                        {
                            Id = task.Id
                        }).Items.Where(w => w.MetaItemId == stepMetaItemId);
                        var repoItems = new List<ItemDto>();
                        repoItems.AddRange(childSteps.OrderBy(obj => obj.Sequence));
                        templateDataUpdated.Steps = new List<StepDto>();

                        if (templateData.Steps == null || templateData.Steps.Count == 0)
                        {
                            templateData.Steps = GetAllStepsForTask(task.Id, enterpriseId);
                        }
                        if (templateData != null && templateData.Steps != null)
                        {
                            foreach (var stp in templateData.Steps)
                            {
                                var repoItem = repoItems.FirstOrDefault(y => y.Id == stp.Id);
                                if (repoItem != null)
                                {
                                    stp.Sequence = repoItem.Sequence ?? 0;
                                    stp.Name = repoItem.Name;
                                    stp.Description = repoItem.Description;
                                    stp.InfoBoxStyle = repoItem.Color;
                                    stp.VideoUrl = GetStepVideoUrl(repoItem.Id);
                                }
                            }

                            // Only steps that still exist as children survive, ordered by
                            // repository sequence; a step whose item was deleted vanishes here
                            // even though the JSON still holds it.
                            templateDataUpdated.Steps = templateData.Steps.Where(x => repoItems.Any(y => y.Id == x.Id)).OrderBy(s => s.Sequence).ToList();

                            //Populating View Details in the response
                            foreach (var step in templateDataUpdated.Steps)
                            {
                                var viewIds = new List<int>();
                                // Each surviving step must have a PageLayout with Zones; a missing
                                // one throws, and the whole method returns null.
                                foreach (var zone in step.PageLayout.Zones)
                                {
                                    if (zone != null && zone.Component != null && zone.Component.Views != null && zone.Component.Views.Count > 0)
                                    {
                                        viewIds.AddRange(zone.Component.Views.Where(obj => obj.Id > 0).Select(obj => obj.Id));
                                    }
                                }
                                var allViewDetails = new List<ViewDto>();
                                if (viewIds.Count > 0)
                                {
                                    var partViewList = _viewRepository.GetViewsByIds(viewIds);
                                    allViewDetails.AddRange(_viewAction.MapViews(partViewList));
                                }

                                foreach (var zone in step.PageLayout.Zones)
                                {
                                    if (zone != null && zone.Component != null && zone.Component.Views != null && zone.Component.Views.Count > 0)
                                    {
                                        System.Collections.Generic.IList<ViewDto> updateViewList = new List<ViewDto>();
                                        foreach (var view in zone.Component.Views)
                                        {
                                            if (view.Id > 0)
                                            {
                                                var selectedView = allViewDetails.Where(obj => obj.Id == view.Id).FirstOrDefault() ?? new ViewDto();
                                                var metaItemWord = _metaItemWordRepository.GetByMetaItemId_WithWord(Convert.ToInt32(selectedView.StartPointMetaItemId)).ToList();
                                                if (metaItemWord != null)
                                                {
                                                    var woGroupType = metaItemWord.Where(w => w.WordPurpose == (int)WordPurpose.GroupType).LastOrDefault();
                                                    if (woGroupType != null)
                                                    {
                                                        selectedView.MetaItemName = woGroupType.Word.Value;
                                                    }
                                                    if (woGroupType == null || string.IsNullOrEmpty(selectedView.MetaItemName))
                                                    {
                                                        woGroupType = metaItemWord.Where(w => w.WordPurpose == (int)WordPurpose.Name).LastOrDefault();
                                                        if (woGroupType != null)
                                                        {
                                                            selectedView.MetaItemName = woGroupType.Word.Value;
                                                        }
                                                    }
                                                }
                                                if (selectedView.StartPointEnterpriseId > 0)
                                                {
                                                    var enterpriseWord = _enterpriseWordRepository.Get_WithWord(selectedView.StartPointEnterpriseId).ToList();
                                                    if (enterpriseWord != null)
                                                    {
                                                        var entName = enterpriseWord.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                                                        if (entName != null && entName.Word != null)
                                                        {
                                                            selectedView.StartPointEnterpriseName = entName.Word.Value;
                                                        }
                                                    }
                                                }
                                                updateViewList.Add(selectedView);
                                            }
                                        }
                                        zone.Component.Views = new List<ViewDto>();
                                        zone.Component.Views = updateViewList;
                                    }
                                }
                            }

                            //Add repo steps that are not in the template yet
                            foreach (var step in repoItems.Where(obj => !(templateDataUpdated.Steps.Any(x => x.Id == obj.Id))).ToList())
                            {
                                // Steps that exist as items but not in the JSON are appended with
                                // just Id, Name, MetaItemId and Sequence and no PageLayout, so
                                // readers of this result must check PageLayout for null, as
                                // GetTasksWiseMetaItems does.
                                templateDataUpdated.Steps.Add(new StepDto
                                {
                                    Id = step.Id,
                                    Name = step.Name,
                                    MetaItemId = stepMetaItemId,
                                    Sequence = step.Sequence ?? 0
                                });
                            }
                            // OrderBy is stable, so steps with equal Sequence keep their current
                            // order, with appended steps after the JSON steps.
                            templateDataUpdated.Steps = templateDataUpdated.Steps.OrderBy(s => s.Sequence).ToList();
                        }
                        return templateDataUpdated;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// Runs one property query per step; the result is the word of the VideoUrl property, or an
        /// empty string when the step has no properties or no such property.
        /// </summary>
        private string GetStepVideoUrl(int stepId)
        {
            string stepVideoUrl = string.Empty;
            var currentStepProperties_List = itemPropertyAction.Get(new ItemPropertyListRequest
            {
                Id = stepId
            }, false).ItemProperties.ToList();
            if (currentStepProperties_List.Count > 0)
            {
                var videoUrlProperty = currentStepProperties_List.Where(p => p.Name.Equals(SystemConstants.TaskProperty_VideoUrl)).FirstOrDefault();
                if (videoUrlProperty != null)
                {
                    stepVideoUrl = videoUrlProperty.PropertyValueWord;
                }
            }
            return stepVideoUrl;
        }
        /// <summary>
        /// Same as GetTasksMappedInBulk but maps each task on its own, with per-item queries.
        /// </summary>
        private List<TaskDto> GetTasks(int enterpriseId)
        {
            // Unlike the bulk path, MapTasks keeps an empty TaskDto for tasks without properties
            // and reads Name and Description from item words with separate queries per task.
            var repoTasksMetaItems = metaItemAction.GetMetaItemByType("Task", enterpriseId);
            var repoTasks = _itemRepository.GetAllTasks(repoTasksMetaItems.Select(i => i.Id).ToList()).ToList();
            return MapTasks(repoTasks).OrderBy(t => t.Name).ToList();
        }
        /// <summary>
        /// Same task query as GetTasks, but mapped with three batched queries; MapTasksInBulk
        /// already sorts by Name, so the OrderBy here keeps that order.
        /// </summary>
        private List<TaskDto> GetTasksMappedInBulk(int enterpriseId)
        {
            var repoTasksMetaItems = metaItemAction.GetMetaItemByType("Task", enterpriseId);
            var repoTasks = _itemRepository.GetAllTasks(repoTasksMetaItems.Select(i => i.Id).ToList()).ToList();
            return MapTasksInBulk(repoTasks).OrderBy(t => t.Name).ToList();
        }
        /// <summary>
        /// Fetches properties, description words and display-name words for all tasks in three
        /// batched queries, then joins them to each task in memory; only the style lookup still
        /// runs per task. Tasks with no properties are left out, and the result is sorted by Name.
        /// </summary>
        private List<TaskDto> MapTasksInBulk(IList<Repository.Models.Item> taskItems)
        {
            var itemProperties = itemPropertyAction.Get(new ItemPropertyListAllRequest
            {
                Ids = taskItems.Select(x => x.Id).ToList()
            }, false).ItemProperties.ToList();
            var taskPlainDesc = _itemWordRepository.GetItemWordWithWordByItemAndPurpose(taskItems.Select(i => i.Id).ToList(), (int)WordPurpose.Description, false).ToList();
            var taskPlainDisName = _itemWordRepository.GetItemWordWithWordByItemAndPurpose(taskItems.Select(i => i.Id).ToList(), (int)WordPurpose.DisplayName, false).ToList();
            Logger.Info("TaskListRequest ItemWords");

            List<TaskDto> response = new List<TaskDto>();
            foreach (var taskItem in taskItems)
            {
                var taskProps = itemProperties.Where(x => x.ItemId == taskItem.Id);
                if (taskProps.Count() > 0)
                {
                    // PageName starts as the PageName property's word, or "ContainerPage" when the
                    // property is absent, and is replaced by the text after the last '/' of
                    // PageUrl whenever PageUrl has a value. Example: "./pages/ReportPage" gives
                    // "ReportPage"; a URL with no '/' gives LastIndexOf -1, so the whole URL
                    // becomes the name.
                    var pageName = taskProps.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageName)).Count() > 0
                                    ? taskProps.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageName)).FirstOrDefault().PropertyValueWord
                                    : "ContainerPage";
                    string pageUrl = "./pages/ContainerPage";
                    if (taskProps.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).Count() > 0)
                    {
                        var pageUrlProperty = taskProps.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).FirstOrDefault();
                        // A value item on the PageUrl property takes precedence over its word;
                        // with neither, PageUrl stays "./pages/ContainerPage".
                        if (pageUrlProperty.PropertyValueItems.Count > 0)
                        {
                            pageUrl = pageUrlProperty.PropertyValueItems[0].Name;
                            pageName = pageUrl.Substring(pageUrl.LastIndexOf('/') + 1);
                        }
                        else if (!string.IsNullOrEmpty(pageUrlProperty.PropertyValueWord))
                        {
                            pageUrl = pageUrlProperty.PropertyValueWord;
                            pageName = pageUrl.Substring(pageUrl.LastIndexOf('/') + 1);
                        }
                    }
                    string videoUrl = string.Empty;
                    // VideoUrl uses the same precedence: the first value item name, then the word,
                    // else an empty string.
                    var videoUrlProperty = taskProps.FirstOrDefault(p => p.Name.Equals(SystemConstants.TaskProperty_VideoUrl));
                    if (videoUrlProperty != null && videoUrlProperty.PropertyValueItems.Count > 0)
                    {
                        videoUrl = videoUrlProperty.PropertyValueItems[0].Name;
                    }
                    else if (videoUrlProperty != null && !string.IsNullOrEmpty(videoUrlProperty.PropertyValueWord))
                    {
                        videoUrl = videoUrlProperty.PropertyValueWord;
                    }

                    var styleDetails = styleAction.GetStyleDetails(taskItem.Style);
                    ItemWord? taskPlainDescription = taskPlainDesc.Where(x => x.ItemId == taskItem.Id).FirstOrDefault();
                    ItemWord? taskPlainDisplayName = taskPlainDisName.Where(x => x.ItemId == taskItem.Id).FirstOrDefault();

                    // InfoBoxStyle passes through only the exact color "#FFBF00" and is null for
                    // any other or empty style color; ImageUrl joins the style image Url and Name
                    // with '/' when the style has a positive ImageId. Description and DisplayName
                    // are empty strings when no word exists.
                    response.Add(new TaskDto
                    {
                        Id = taskItem.Id,
                        Name = taskItem.Name,
                        Description = taskPlainDescription != null && taskPlainDescription.Word != null ? taskPlainDescription.Word.Value : string.Empty,
                        DisplayName = taskPlainDisplayName != null && taskPlainDisplayName.Word != null ? taskPlainDisplayName.Word.Value : string.Empty,
                        InfoBoxStyle = !String.IsNullOrEmpty(styleDetails.Color) && styleDetails.Color == "#FFBF00" ? styleDetails.Color : null,
                        ImageUrl = styleDetails.ImageId > 0 ? $"{styleDetails.Image.Url}/{styleDetails.Image.Name}" : "",
                        TaskStyle = "fa fa-tasks",
                        PageName = pageName,
                        PageUrl = pageUrl,
                        MetaItemId = taskItem.MetaItemId,
                        VideoUrl = videoUrl
                    });
                }
            }
            return response.OrderBy(x => x.Name).ToList();
        }
        /// <summary>
        /// Keeps each task once by Id, and only when it has ItemJSON whose Steps list is non-empty
        /// and at least one step item whose Status JSON holds no Ready entry. Kept tasks are mapped
        /// by MapTask and carry the role id, the meta item name and the relation id from the task
        /// row.
        /// </summary>
        private List<TaskDto> MapTaskAndRoleRelation(IList<Repository.Models.Task> repoTasks, int roleId, string metaItemName, int stepMetaItemId)
        {
            var tasks = new List<TaskDto>();
            foreach (var repoTask in repoTasks)
            {
                if (!tasks.Any(obj => obj.Id == repoTask.Id))
                {

                                        // The Task row is used as an Item for mapping; RelationId
                                        // is the extra value read from it below.
                                        Repository.Models.Item task = repoTask;
                                        if (task.ItemJSON != null)
                                        {
                                            var templateData = GetDtoObject<TemplateDataDto>(task.ItemJSON);
                                            // Step items of the given Step meta item under the
                                            // task are loaded and filtered by their Status list;
                                            // one step without a Ready status is enough for the
                                            // task to stay.
                                            var ss = _itemRepository.GetItemsByMetaItemAndParentItem(stepMetaItemId, task.Id).ToList()
                                                .Where(w =>
                                                        !this.GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals((int)TestSyncLibrary.Common.Enums.Status.Ready))
                                                )
                                                .ToList();

                                            if (templateData.Steps.Count > 0 && ss.Count > 0)
                                            {
                                                var response = MapTask(task);
                                                if (task.ItemJSON != null || string.Compare(response.PageUrl, "./pages/ContainerPage", true) != 0)
                                                {
                                                    response.RoleId = roleId;
                                                    response.MetaItemName = metaItemName;
                                                    response.RelationId = repoTask.RelationId;
                                                    tasks.Add(response);
                                                }
                                            }
                                        }
                }
            }
            return tasks;
        }
        /// <summary>
        /// Items for which MapTaskItem returns null, meaning those without properties, are left
        /// out.
        /// </summary>
        private List<TaskDto> MapTaskItems(IList<Repository.Models.Item> taskItems)
        {
            var response = new List<TaskDto>();
            foreach (var taskItem in taskItems)
            {
                var task = MapTaskItem(taskItem);
                if (task != null)
                {
                    response.Add(task);
                }
            }
            return response;
        }
        /// <summary>
        /// Unlike MapTaskItems, a task without properties still yields an entry: the empty TaskDto
        /// that MapTask returns, with Id 0.
        /// </summary>
        private List<TaskDto> MapTasks(IList<Repository.Models.Item> taskItems)
        {
            var response = new List<TaskDto>();
            foreach (var taskItem in taskItems)
            {
                response.Add(MapTask(taskItem));
            }
            return response;
        }
        /// <summary>
        /// Runs one property query per task and returns null when the task has no properties. The
        /// returned DTO holds only Id, Name, PageName, PageUrl, MetaItemId and VideoUrl, so
        /// description, style and image fields keep their defaults.
        /// </summary>
        private TaskDto? MapTaskItem(Repository.Models.Item taskItem)
        {
            var itemProperties = itemPropertyAction.Get(new ItemPropertyListRequest
            {
                Id = taskItem.Id
            }, false).ItemProperties.ToList();
            if (itemProperties.Count > 0)
            {
                var pageName = itemProperties.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageName)).Count() > 0
                                ? itemProperties.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageName)).FirstOrDefault().PropertyValueWord
                                : "ContainerPage";
                string pageUrl = "./pages/ContainerPage";
                if (itemProperties.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).Count() > 0)
                {
                    var pageUrlProperty = itemProperties.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).FirstOrDefault();
                    if (pageUrlProperty.PropertyValueItems.Count > 0)
                    {
                        pageUrl = pageUrlProperty.PropertyValueItems[0].Name;
                        pageName = pageUrl.Substring(pageUrl.LastIndexOf('/') + 1);
                    }
                    else if (!string.IsNullOrEmpty(pageUrlProperty.PropertyValueWord))
                    {
                        pageUrl = pageUrlProperty.PropertyValueWord;
                        pageName = pageUrl.Substring(pageUrl.LastIndexOf('/') + 1);
                    }
                }
                string videoUrl = string.Empty;
                var videoUrlProperty = itemProperties.FirstOrDefault(p => p.Name.Equals(SystemConstants.TaskProperty_VideoUrl));
                if (videoUrlProperty != null && videoUrlProperty.PropertyValueItems.Count > 0)
                {
                    videoUrl = videoUrlProperty.PropertyValueItems[0].Name;
                }
                else if (videoUrlProperty != null && !string.IsNullOrEmpty(videoUrlProperty.PropertyValueWord))
                {
                    videoUrl = videoUrlProperty.PropertyValueWord;
                }
                string Role = string.Empty;
                var roleProperty = itemProperties.FirstOrDefault(p => p.Name.Equals(SystemConstants.TaskProperty_Role));
                if (roleProperty != null && roleProperty.PropertyValueItems.Count > 0)
                {
                    Role = roleProperty.PropertyValueItems[0].Name;
                }
                return new TaskDto
                {
                    Id = taskItem.Id,
                    Name = taskItem.Name,
                    PageName = pageName,
                    PageUrl = pageUrl,
                    MetaItemId = taskItem.MetaItemId,
                    VideoUrl = videoUrl
                };
            }
            return null;
        }
        /// <summary>
        /// Maps a single task with per-item queries: style, properties, and two word lookups, so
        /// Name comes from the Name word rather than the item's Name column. VideoUrl here is only
        /// the property word, not a value item as in the bulk mapper. A task with no properties
        /// yields an empty TaskDto with Id 0.
        /// </summary>
        private TaskDto MapTask(Repository.Models.Item taskItem)
        {
            var styleDetails = styleAction.GetStyleDetails(taskItem.Style);
            var taskPropertiesList = new List<ItemPropertyDto>();
            taskPropertiesList = itemPropertyAction.Get(new ItemPropertyListRequest
            {
                Id = taskItem.Id
            }, false).ItemProperties.ToList();

            if (taskPropertiesList.Count > 0)
            {
                var pageName = taskPropertiesList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageName)).Count() > 0
                                ? taskPropertiesList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageName)).FirstOrDefault().PropertyValueWord
                                : "ContainerPage";
                string pageUrl = "./pages/ContainerPage";
                if (taskPropertiesList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).Count() > 0)
                {
                    var pageUrlProperty = taskPropertiesList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).FirstOrDefault();
                    if (pageUrlProperty.PropertyValueItems.Count > 0)
                    {
                        pageUrl = pageUrlProperty.PropertyValueItems[0].Name;
                        pageName = pageUrl.Substring(pageUrl.LastIndexOf('/') + 1);
                    }
                    else if (!string.IsNullOrEmpty(pageUrlProperty.PropertyValueWord))
                    {
                        pageUrl = pageUrlProperty.PropertyValueWord;
                        pageName = pageUrl.Substring(pageUrl.LastIndexOf('/') + 1);
                    }
                }
                string videoUrl = string.Empty;
                var videoUrlProperty = taskPropertiesList.FirstOrDefault(p => p.Name.Equals(SystemConstants.TaskProperty_VideoUrl));
                if (videoUrlProperty != null)
                {
                    videoUrl = videoUrlProperty.PropertyValueWord;
                }
                string Role = string.Empty;
                var roleProperty = taskPropertiesList.FirstOrDefault(p => p.Name.Equals(SystemConstants.TaskProperty_Role));
                if (roleProperty != null && roleProperty.PropertyValueItems.Count > 0)
                {
                    Role = roleProperty.PropertyValueItems[0].Name;
                }

                return new TaskDto
                {
                    Id = taskItem.Id,
                    Name = itemAction.GetItemWordValue(taskItem.Id, WordPurpose.Name),
                    Description = itemAction.GetItemWordValue(taskItem.Id, WordPurpose.Description),
                    InfoBoxStyle = !String.IsNullOrEmpty(styleDetails.Color) && styleDetails.Color == "#FFBF00" ? styleDetails.Color : null,
                    ImageUrl = styleDetails.ImageId > 0 ? $"{styleDetails.Image.Url}/{styleDetails.Image.Name}" : "",
                    TaskStyle = "fa fa-tasks",
                    PageName = pageName,
                    PageUrl = pageUrl,
                    MetaItemId = taskItem.MetaItemId,
                    VideoUrl = videoUrl
                };
            }
            return new TaskDto();
        }
        /// <summary>
        /// Builds every helper against the same TenantDbContext and MongoDatabase; a null context
        /// leaves them all null without any error. Exceptions while building are logged and
        /// rethrown out of the constructor.
        /// </summary>
        private void InitializeRepositories()
        {
            try
            {
                if (TenantDbContext != null)
                {
                    itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
                    itemAction = new ItemAction(TenantDbContext, MongoDatabase);
                    metaItemAction = new MetaItemAction(TenantDbContext, MongoDatabase);
                    itemPropertyAction = new ItemPropertyAction(TenantDbContext, MongoDatabase);
                    styleAction = new StyleAction(TenantDbContext, MongoDatabase);
                    _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
                    _itemRepository = new ItemRepository(TenantDbContext);
                    _componentListRepository = new ComponentListRepository(TenantDbContext);
                    _viewRepository = new ViewRepository(TenantDbContext);
                    _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
                    _viewAction = new ViewAction(TenantDbContext, MongoDatabase);
                    _metaItemTypeRepository = new MetaItemTypeRepository(TenantDbContext);
                    _metaItemRepository = new MetaItemRepository(TenantDbContext);
                    _metaItemWordRepository = new MetaItemWordRepository(TenantDbContext);
                    _enterpriseWordRepository = new EnterpriseWordRepository(TenantDbContext);
                    _metaItemPropertyRepository = new MetaItemPropertyRepository(TenantDbContext);
                    _metaItemPropertyWordRepository = new MetaItemPropertyWordRepository(TenantDbContext);
                    _itemPropertyRepository = new ItemPropertyRepository(TenantDbContext);
                    _itemWordRepository = new ItemWordRepository(TenantDbContext);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format(Resources.Resources.Resource.InitializeRepositoriesFailed), ex);
                throw ex;
            }
        }
        /// <summary>
        /// Builds a task DTO's template from its child items' own step JSON. A child without
        /// ItemJson gets a generated StepDto saved to its item in the database, so this read can
        /// write. Children are gathered for every Step meta item of the enterprise, enriched from
        /// the items, ordered, view-decorated and given localized component names; steps missing
        /// from the JSON are appended. The final JSON is set on task.ItemJson in memory, and null
        /// is returned for a null task or any exception.
        /// </summary>
        private TemplateDataDto? GetTaskTemplateData(ItemDto task, int enterpriseId)
        {
            try
            {
                if (task != null)
                {
                    var allSteps = new List<StepDto>();
                    var templateData = new TemplateDataDto();
                    templateData.Steps = new List<StepDto>();
                    string json = string.Empty;
                    if (task.ChildItems.Count > 0)
                    {
                        templateData.PageUrl = "./pages/ContainerPage";
                        foreach (var step in task.ChildItems)
                        {

                            if (!string.IsNullOrEmpty(step.ItemJson))
                            {
                                var templateDataDto = GetDtoObject<StepDto>(step.ItemJson);
                                templateData.Steps.Add(templateDataDto);
                            }
                            else
                            {
                                // GetAllStepsForTask is called lazily for the first child lacking
                                // JSON and reused after that; if it returns no steps, it is called
                                // again for the next such child.
                                if (allSteps.Count <= 0)
                                {
                                    allSteps = GetAllStepsForTask(task.Id, enterpriseId).ToList();
                                }
                                var stepDto = allSteps.Where(y => y.Id == step.Id).FirstOrDefault();
                                if (stepDto != null)
                                {
                                    // Each generated step JSON is saved in its own transaction and
                                    // read back through the same JSON round trip as stored steps.
                                    var stepItem = _itemRepository.GetById(step.Id);
                                    stepItem.ItemJSON = this.GetJsonString(stepDto);
                                    TenantDbContext.RunInTransaction(() =>
                                    {
                                        _itemRepository.Update(stepItem);
                                    });
                                    var tempStep = this.GetDtoObject<StepDto>(stepItem.ItemJSON);
                                    templateData.Steps.Add(tempStep);
                               }
                            }
                        }
                        json = this.GetJsonString(templateData);
                    }
                    else
                    {
                        // With no child items, the steps come straight from GetAllStepsForTask and
                        // nothing is saved.
                        templateData.Steps = GetAllStepsForTask(task.Id, enterpriseId).ToList();
                        json = this.GetJsonString(templateData);
                    }

                    if (json != null)
                    {
                        var templateDataDto = GetDtoObject<TemplateDataDto>(json);
                        var templateDataUpdated = GetDtoObject<TemplateDataDto>(json);
                        List<ItemDto> allRepoItems = new List<ItemDto>();
                        IList<MetaItemDto> repoStepMetaitems = metaItemAction.GetMetaItemByType("Step", enterpriseId);
                        foreach (var stepMetaItem in repoStepMetaitems)
                        {
                            // The child item request is repeated for each Step meta item and
                            // filtered to that meta item, so a child whose MetaItemId matches none
                            // of them is left out.
                            allRepoItems.AddRange(itemAction.Get(new ChildItemsRequest
                            {
                                Id = task.Id
                            }).Items.Where(w => w.MetaItemId == stepMetaItem.Id));
                        }

                        List<ItemPropertyDto> currentTaskpropertiesList = new List<ItemPropertyDto>();
                        currentTaskpropertiesList = itemPropertyAction.Get(new ItemPropertyListRequest
                        {
                            Id = task.Id
                        }, false).ItemProperties.ToList();
                        if (currentTaskpropertiesList.Count > 0)
                        {
                            string pageUrl = "./pages/ContainerPage";
                            if (currentTaskpropertiesList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).Count() > 0)
                            {
                                var pageUrlProperty = currentTaskpropertiesList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).FirstOrDefault();
                                if (pageUrlProperty.PropertyValueItems.Count > 0)
                                {
                                    pageUrl = pageUrlProperty.PropertyValueItems[0].Name;
                                }
                                else if (!string.IsNullOrEmpty(pageUrlProperty.PropertyValueWord))
                                {
                                    pageUrl = pageUrlProperty.PropertyValueWord;
                                }
                            }
                            templateDataUpdated.PageUrl = pageUrl;
                        }
                        var repoItems = new List<ItemDto>();
                        if (repoStepMetaitems.Count > 0)
                        {
                            // Only the first Step meta item's SortType is read: 1 orders the
                            // repository items by Name, any other value by Sequence.
                            if (repoStepMetaitems[0].SortType == 1)
                            {
                                repoItems.AddRange(allRepoItems.OrderBy(x => x.Name));
                            }
                            else
                            {
                                repoItems.AddRange(allRepoItems.OrderBy(x => x.Sequence));
                            }
                        }
                        else
                        {
                            repoItems.AddRange(allRepoItems.OrderBy(x => x.Sequence));
                        }


                        templateDataUpdated.Steps = new List<StepDto>();

                        if (templateDataDto.Steps == null || templateDataDto.Steps.Count == 0)
                        {
                            templateDataDto.Steps = GetAllStepsForTask(task.Id, enterpriseId);
                        }
                        if (templateDataDto != null && templateDataDto.Steps != null)
                        {
                            foreach (var stp in templateDataDto.Steps)
                            {
                                // Besides the fields the Item overload sets, this one also copies
                                // Meaning, ShortName and Image from the item.
                                var repoItem = repoItems.FirstOrDefault(y => y.Id == stp.Id);
                                if (repoItem != null)
                                {
                                    stp.Sequence = repoItem.Sequence ?? 0;
                                    stp.Name = repoItem.Name;
                                    stp.Meaning = repoItem.SignificantName;
                                    stp.ShortName = repoItem.ShortName;
                                    stp.Description = repoItem.Description;
                                    stp.InfoBoxStyle = repoItem.Color;
                                    stp.VideoUrl = GetStepVideoUrl(repoItem.Id);
                                    stp.Image = repoItem.Image;
                                }
                            }

                            templateDataUpdated.Steps = templateDataDto.Steps.Where(x => repoItems.Any(y => y.Id == x.Id)).OrderBy(s => s.Sequence).ToList();

                            //Populating View Details in the response
                            foreach (var step in templateDataUpdated.Steps)
                            {
                                var viewIds = new List<int>();
                                foreach (var zone in step.PageLayout.Zones)
                                {
                                    if (zone != null && zone.Component != null && zone.Component.Views != null && zone.Component.Views.Count > 0)
                                    {
                                        viewIds.AddRange(zone.Component.Views.Where(obj => obj.Id > 0).Select(obj => obj.Id));
                                    }
                                }
                                var allViewDetails = new List<ViewDto>();
                                if (viewIds.Count > 0)
                                {
                                    var partViewList = _viewRepository.GetViewsByIds(viewIds);
                                    allViewDetails.AddRange(_viewAction.MapViews(partViewList));
                                }

                                foreach (var zone in step.PageLayout.Zones)
                                {
                                    if (zone != null)
                                    {
                                        if (zone.Component != null && zone.Component.Views != null && zone.Component.Views.Count > 0)
                                        {
                                            System.Collections.Generic.IList<ViewDto> updateViewList = new List<ViewDto>();
                                            foreach (var view in zone.Component.Views)
                                            {
                                                if (view.Id > 0)
                                                {
                                                    var selectedView = allViewDetails.Where(obj => obj.Id == view.Id).FirstOrDefault() ?? new ViewDto();
                                                    var metaItemWord = _metaItemWordRepository.GetByMetaItemId_WithWord(Convert.ToInt32(selectedView.StartPointMetaItemId)).ToList();
                                                    if (metaItemWord != null)
                                                    {
                                                        var woGroupType = metaItemWord.Where(w => w.WordPurpose == (int)WordPurpose.GroupType).LastOrDefault();
                                                        if (woGroupType != null)
                                                        {
                                                            selectedView.MetaItemName = woGroupType.Word.Value;
                                                        }
                                                        if (woGroupType == null || string.IsNullOrEmpty(selectedView.MetaItemName))
                                                        {
                                                            woGroupType = metaItemWord.Where(w => w.WordPurpose == (int)WordPurpose.Name).LastOrDefault();
                                                            if (woGroupType != null)
                                                            {
                                                                selectedView.MetaItemName = woGroupType.Word.Value;
                                                            }
                                                        }
                                                    }
                                                    if (selectedView.StartPointEnterpriseId > 0)
                                                    {
                                                        var enterpriseWord = _enterpriseWordRepository.Get_WithWord(selectedView.StartPointEnterpriseId).ToList();
                                                        if (enterpriseWord != null)
                                                        {
                                                            var entName = enterpriseWord.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                                                            if (entName != null && entName.Word != null)
                                                            {
                                                                selectedView.StartPointEnterpriseName = entName.Word.Value;
                                                            }
                                                        }
                                                    }
                                                    updateViewList.Add(selectedView);
                                                }
                                            }
                                            zone.Component.Views = new List<ViewDto>();
                                            zone.Component.Views = updateViewList;
                                        }
                                        // A component named "item eigendom" in any letter case is
                                        // renamed to "Item Property" before localization.
                                        if (zone.Component != null && zone.Component.Name.ToLower() == "item eigendom")
                                        {
                                            zone.Component.Name = "Item Property";
                                        }
                                        var componentName = zone.Component.Name;
                                        // The localized label goes to LocalizedComponentName,
                                        // while Name may be replaced with the component item's own
                                        // Name through the ref argument.
                                        zone.Component.LocalizedComponentName = GetLocalizedComponentName(zone.Component.ComponentId, ref componentName);
                                        zone.Component.Name = componentName;
                                    }
                                }
                            }

                            //Add repo steps that are not in the template yet
                            foreach (var stp in repoItems.Where(obj => !(templateDataUpdated.Steps.Any(x => x.Id == obj.Id))).ToList())
                            {
                                templateDataUpdated.Steps.Add(new StepDto
                                {
                                    Id = stp.Id,
                                    Name = stp.Name,
                                    MetaItemId = stp.MetaItemId,
                                    Sequence = stp.Sequence ?? 0
                                });
                            }
                            templateDataUpdated.Steps = templateDataUpdated.Steps.OrderBy(s => s.Sequence).ToList();
                        }
                        // The resulting JSON is written only to the passed DTO; nothing here saves
                        // it to the task item.
                        task.ItemJson = this.GetJsonString(templateDataUpdated);
                        return templateDataUpdated;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// Looks up the component item and returns the word of its EN_Name property for the en-US
        /// UI culture or of NL_Name for nl-NL; any other culture, or no such property, gives "", so
        /// "nl-BE" gives "". If several properties match, the last one wins. When the item exists
        /// and has a non-empty Name, componentName is replaced with it. A non-positive id leaves
        /// componentName unchanged; an exception is logged and whatever was found before it is
        /// returned.
        /// </summary>
        private string GetLocalizedComponentName(int componentItemId, ref string componentName)
        {
            var retValue = string.Empty;
            // The thread's current UI culture picks the language, not a request field, so it must
            // be set for the request before this runs.
            var culture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            if (componentItemId > 0)
            {
                try
                {
                    var ItemDetails = itemAction.Get(new ItemActions.ItemRequest { Id = componentItemId, includeChildItems = "false", IncludeProperties = true }, false, false).Item;
                    if (ItemDetails != null)
                    {
                        foreach (var prop in ItemDetails.ItemProperties)
                        {
                            if (culture == "en-US" && prop.Name == "EN_Name" && !String.IsNullOrEmpty(prop.PropertyValueWord))
                            {
                                retValue = prop.PropertyValueWord;
                            }
                            else if (culture == "nl-NL" && prop.Name == "NL_Name" && !String.IsNullOrEmpty(prop.PropertyValueWord))
                            {
                                retValue = prop.PropertyValueWord;
                            }
                        }
                        componentName = !String.IsNullOrEmpty(ItemDetails.Name) ? ItemDetails.Name : componentName;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
            return retValue;
        }
        /// <summary>
        /// Deserializes one step, replaces views in each zone with the full record from ViewAction,
        /// fills MetaItemName from the start-point meta item's Name when the view has none, and
        /// serializes the step again. A step with Id 0 or less, or without zones, comes back
        /// re-serialized with its views as sent.
        /// </summary>
        private string PopulateViewDetails(string stepDataJson)
        {
            var data = this.GetDtoObject<StepDto>(stepDataJson);
            if (data.Id > 0 && data.PageLayout.Zones != null && data.PageLayout.Zones.Count > 0)
            {
                foreach (var zone in data.PageLayout.Zones.ToList())
                {
                    // The zone's index is found by Id so the write below goes into data's own
                    // list, while the loops walk ToList() copies of the lists being written.
                    var zoneDto = data.PageLayout.Zones
                        .Select((Zone, Index) => new { Zone, Index })
                        .Where(p => p.Zone.Id == zone.Id)
                        .FirstOrDefault();
                    if (zone.Component.Views != null && zone.Component.Views.Count > 0)
                    {
                        var iterator = 0;
                        foreach (var view in zone.Component.Views.ToList())
                        {
                            var rView = _viewAction.Get(new ViewActions.ViewRequest { Id = view.Id }).View;
                            if (rView != null)
                            {
                                if (rView.MetaItemName == null)
                                {
                                    var mi = metaItemAction.Get(new MetaItemActions.MetaItemRequest
                                    {
                                        Id = Convert.ToInt32(rView.StartPointMetaItemId)
                                    }).MetaItem;
                                    if (mi != null)
                                    {
                                        rView.MetaItemName = mi.Name;
                                    }
                                }

                                // iterator is the write position in Views; it advances only after
                                // a view was found and written.
                                data.PageLayout.Zones[zoneDto.Index].Component.Views[iterator++] = rView;
                            }
                        }
                    }

                }
            }
            return this.GetJsonString<StepDto>(data);
        }
        /// <summary>
        /// Lists the task's child items under the enterprise's first Step meta item, without
        /// grandchildren, as StepDto entries; a missing Step meta item throws. Steps without a
        /// color get "#FFBF00", the one color MapTasksInBulk passes through as InfoBoxStyle, and a
        /// null Sequence becomes 0.
        /// </summary>
        private IList<StepDto> GetAllStepsForTask(int taskId, int enterpriseId)
        {
            var steps = new List<StepDto>();
            var stepMetaitemId = metaItemAction.GetMetaItemByType("Step", enterpriseId).FirstOrDefault().Id;
            TestSyncLibrary.Actions.ItemActions.ChildItemsFromParentMetaitemRequest request = new TestSyncLibrary.Actions.ItemActions.ChildItemsFromParentMetaitemRequest
            {
                Id = taskId,
                MetaItemId = stepMetaitemId,
                IncludeChildItems = false
            };
            var childItems = itemAction.Get(request);
            foreach (var step in childItems.Items)
            {
                var responseStep = new StepDto
                {
                    Id = step.Id,
                    Name = step.Name,
                    Description = step.Description,
                    DisplayName = step.DisplayName,
                    Image = step.Image,
                    MetaItemId = step.MetaItemId,
                    Sequence = step.Sequence ?? 0,
                    InfoBoxStyle = !String.IsNullOrEmpty(step.Color) ? step.Color : "#FFBF00"
                };
                steps.Add(responseStep);
            }
            return steps;
        }
        /// <summary>
        /// Follows ParentId links until a meta item with ParentId 0 and returns its id, with one
        /// GetById per level. Example: 12 has parent 5 and 5 has parent 0, so the result is 5; a
        /// meta item whose ParentId is already 0 returns itself. The chain must end at 0, since the
        /// loop has no other stop.
        /// </summary>
        private int GetRootMetaItem(int metaItemId)
        {
            var parentId = _metaItemRepository.GetById(metaItemId).ParentId;
            while (parentId != 0)
            {
                metaItemId = parentId;
                parentId = _metaItemRepository.GetById(metaItemId).ParentId;
            }
            return metaItemId;
        }
    }
}
