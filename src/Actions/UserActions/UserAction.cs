/*
 * Serves user queries and changes against a tenant database: finding users by name, listing them,
 * building a user-to-login report, working out each user's roles, role tasks and page permissions,
 * creating and renaming users, and counting how often a user picks each role. The constructor
 * builds every repository and helper action from the tenant context, and the handlers share them.
 * Role lists come from the system-role meta items, sometimes plus one extra host role, and several
 * handlers call the user-roles handler in turn. Most handlers return a response whose StatusCode
 * is a string such as "200", "300", "404", "400" or "500", and they log exceptions instead of
 * throwing.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Resources.Resources;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using System.Data;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Actions.SysMetaItemActions;
using System.Configuration;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.TaskActions;
using TestSyncLibrary.Common.Cache;
using Microsoft.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using TestSyncLibrary.DapperExtensions.Mappers;
using TestSyncLibrary.DapperExtensions.Sql;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Enums;

namespace TestSyncLibrary.Actions.UserActions
{
    /// <summary>
    /// Request handlers are overloads of Get, plus Put and Post, told apart by request type. The
    /// tenant database and Mongo database are passed to the base class, and the repository fields
    /// below are built from that database.
    /// </summary>
    public class UserAction : AbstractAction
	{
		#region | Private Properties |

		/// <summary>
		/// These repository and action fields are set in InitializeRepositories. When the tenant
		/// database is null they stay null, and any handler that uses them then throws into its own
		/// catch.
		/// </summary>
		private ItemRepository _itemRepository;
		private MetaItemRepository _metaItemRepository;

        private UserPreferenceRepository _userPreferenceRepository;
        private ItemAction itemAction;
		private ItemRelationAction itemRelationAction;
		private MetaItemAction metaitemAction;
		private MetaItemTypeRepository _metaItemTypeRepository;
		private StyleAction styleAction;
        private TaskAction taskAction;
        private MetaItemTypeRepository _typeRepository;
        private WordRepository _wordRepository;
        private ImageRepository _imageRepository;
        /// <summary>
        /// Not built with the others: the all-user details handler assigns it from TenantContext on
        /// each call, so it reads login users from that context rather than from the tenant
        /// database.
        /// </summary>
        private AspNetUserRepository _aspNetUserRepository;
        private ItemPropertyRepository _itemPropertyRepository;
        private MetaItemPropertyRepository _metaItemPropertyRepository;
		private PerspectiveRepository _perspectiveRepository;
        /// <summary>
        /// Created on demand in Post for the licence check, using the tenant name held by this
        /// instance.
        /// </summary>
        private SysMetaItemAction sysMetaitemAction;
        /// <summary>
        /// Only handed on to SysMetaItemAction in Post; nothing else in this class reads it.
        /// </summary>
        private string tenantName;
        /// <summary>
        /// Set by the caller before the all-user details handler runs. When it is null, that report
        /// keeps its columns but gets no rows.
        /// </summary>
        public IGenericDatabase TenantContext { get; set; }
        /// <summary>
        /// Batch size for word lookups in GetWords and IsItemExistsWithName. For example, 2500 word
        /// ids are fetched in three calls of 999, 999 and 502 ids.
        /// </summary>
        int recordCount = 999;
        #endregion

        /// <summary>
        /// The tenant name is stored after the repositories are built. InitializeRepositories does
        /// not read it, so this order does not matter.
        /// </summary>
        public UserAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase, string tenantName) : base(TenantDbContext, MongoDatabase)
        {
            // The boolean result is ignored, so an instance whose tenant database is null is still
            // built, with its repository fields left null.
            InitializeRepositories();
            this.tenantName = tenantName;
        }

        /// <summary>
        /// PROTOTYPE:
        /// GET /Users/{name}
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserResponse Get(UserRequest request)
        {
            // Finds the user in two steps: first the item whose name matches among
            // SystemUser-typed items, then the full item through the item action. The response
            // carries that item plus the enterprise ids from the first step.
            var response = new UserResponse();
            try
            {
                // With no SystemUser meta item type the handler answers 404 at once, without
                // querying items.
                var type = _typeRepository.GetMetaItemTypeId("SystemUser");
                if (!type.Any()) { response.StatusCode = "404"; return response; }

                // Only the first item with the given name is used when several items of the type
                // share it.
                var user = _itemRepository.GetItemByNameAndMetaType(request.Name, type.First().Id).FirstOrDefault();
                // A fresh response stands in when no user matches. The Item check below then
                // decides between 200 and 300, with the message taken from whichever response is
                // present.
                ItemResponse userResponse = new ItemResponse();
                if (user != null)
                    userResponse = itemAction.Get(new ItemRequest { Id = user.Id }, false, false);
                if (userResponse.Item != null)
                {
                    // The enterprise ids come from the repository row and overwrite whatever the
                    // item action returned.
                    userResponse.Item.EnterpriseIds = user.EnterpriseIds;
                    response.User = userResponse.Item;
                    response.StatusCode = "200";
                }
                else
                {
                    // A "300" status passes on the item action's message as it is.
                    response.StatusCode = "300";
                    response.StatusMessage = userResponse.StatusMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// GET /Users
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserListResponse Get(UserListRequest request)
        {
            var response = new UserListResponse();
            try
            {
                // Looks up the system meta item named "Users". If the lookup returns no MetaItem,
                // reading Id throws and the catch turns it into a 500.
                var userMetaId = metaitemAction.Get(new MetaItemByNameRequest { Name = "Users", IsSytemMetaItem = true }).MetaItem.Id;
                // When the id is zero or less, the response goes back with neither Users nor
                // StatusCode assigned here.
                if (userMetaId > 0)
                {
                    var userResponse = new ItemListResponse();
                    // Lists every item under that meta item for the requested tenant. The empty
                    // second argument is passed through unchanged.
                    userResponse = itemAction.Get(new ItemListByMetaItemRequest { Id = userMetaId, TenantId = request.TenantId }, "");
                    response.Users = new List<ItemDto>();
                    response.Users.AddRange(userResponse.Items);
                    response.StatusCode = "200";
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// GET /Users
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public AllUserDetailsResponse Get(AllUserDetailsRequest request)
        {
            var response = new AllUserDetailsResponse();
            try
            {
                // Reuses the all-users handler, so the report rows follow its order, sorted by
                // user name.
                var allUserResponse = Get(new AllUserListRequest { TenantId = request.TenantId, OrgId = request.OrgId, Culture = request.Culture });
                if (allUserResponse.StatusCode == "200")
                {
                    // The same list fills the DataTable columns and response.Columns. The column
                    // names are the keys in the serialized rows, and the display names come from
                    // the resource strings.
                    List<ViewColumn> columns = new List<ViewColumn>();
                    columns.Add(new ViewColumn { Name = "ICUser", DisplayName = Resource.TenantUser_ICUser });
                    columns.Add(new ViewColumn { Name = "Enterprise", DisplayName = Resource.TenantUser_Enterprise });
                    columns.Add(new ViewColumn { Name = "LoginEmail", DisplayName = Resource.TenantUser_LoginEmail });
                    columns.Add(new ViewColumn { Name = "NameInTenant", DisplayName = Resource.TenantUser_NameInTenant });
                    columns.Add(new ViewColumn { Name = "Roles", DisplayName = Resource.TenantUser_Roles });
                    columns.Add(new ViewColumn { Name = "EnterpriseRole", DisplayName = Resource.TenantUser_RoleEnterprise });

                    DataTable table = new DataTable();
                    foreach (ViewColumn item in columns)
                    {
                        table.Columns.Add(new DataColumn(item.Name));
                    }
                    var icUsers = allUserResponse.Users;
                    List<string> mappedTenantUsers = new List<string>();
                    if (TenantContext != null)
                    {
                        _aspNetUserRepository = new AspNetUserRepository(TenantContext);
                        // Login users for the tenant are loaded once, then matched against each
                        // system user in memory.
                        var tenantUsers = _aspNetUserRepository.GetUserByTenantId(request.TenantId).ToList();
                        foreach (var user in icUsers)
                        {
                            DataRow dr = table.NewRow();
                            table.Rows.Add(dr);
                            dr["ICUser"] = user.Name;
                            dr["Enterprise"] = user.EnterpriseName;

                            // Links a system user to a login only by exact, case-sensitive name
                            // equality, taking the first login with that name.
                            var tenantUser = tenantUsers.FirstOrDefault(obj => obj.Name == user.Name);
                            if (tenantUser != null)
                            {
                                // The linked login ids are recorded so that the loop after this
                                // one can add the logins no system user matched. The Contains
                                // check keeps an id from being recorded twice when two system
                                // users share a name.
                                if (!mappedTenantUsers.Contains(tenantUser.Id))
                                    mappedTenantUsers.Add(tenantUser.Id);
                                dr["LoginEmail"] = tenantUser.Email;
                                dr["NameInTenant"] = tenantUser.Name;
                            }
                            else
                            {
                                dr["LoginEmail"] = Resource.TenantUser_NotLinked;
                                dr["NameInTenant"] = Resource.TenantUser_NotLinked;
                            }

                            // Calls the roles handler once per user, so each user costs its own
                            // set of relation and item queries.
                            var userRoles = Get(new UserRolesRequest { Id = user.Id, Culture = request.Culture, OrgId = request.OrgId, TenantId = request.TenantId });
                            // A user with no roles gets null Roles and keeps the role columns empty.
                            if (userRoles.StatusCode == "200" && userRoles.Roles != null)
                            {
                                // Roles[0] is the "Favorite" pseudo entry and is skipped. The first
                                // role goes on the user's own row. Each further role gets a new row
                                // that fills only Roles and EnterpriseRole, so a user with three
                                // roles spans three rows.
                                for (int i = 1; i < userRoles.Roles.Count; i++)
                                {
                                    if (i > 1)
                                    {
                                        dr = table.NewRow();
                                        table.Rows.Add(dr);
                                    }
                                    dr["Roles"] = userRoles.Roles[i].Name;
                                    dr["EnterpriseRole"] = userRoles.Roles[i].EnterpriseName;
                                }
                            }
                        }
                        // Each login left unmatched gets its own row, marked "not linked" in the
                        // system-user columns and with no role columns filled.
                        var otherTenantUsers = tenantUsers.Where(obj => !mappedTenantUsers.Contains(obj.Id));
                        foreach (var user in otherTenantUsers)
                        {
                            DataRow dr = table.NewRow();
                            table.Rows.Add(dr);
                            dr["ICUser"] = Resource.TenantUser_NotLinked;
                            dr["Enterprise"] = Resource.TenantUser_NotLinked;
                            dr["LoginEmail"] = user.Email;
                            dr["NameInTenant"] = user.Name;
                        }
                    }
                    // Rows are turned into a JSON array of column-to-value maps. The table has no
                    // "Id" column, so every value keeps its text form.
                    response.Data = ConvertDataTabletoString(table);
                    response.Columns = columns;
                    response.StatusCode = "200";
                }
                else
                {
                    // A failure in the all-users call is passed on with its status and message
                    // unchanged.
                    response.StatusCode = allUserResponse.StatusCode;
                    response.StatusMessage = allUserResponse.StatusMessage;
                }
            }

            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// GET /Users
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserListResponse Get(AllUserListRequest request)
        {
            var response = new UserListResponse();
            try
            {
                // Loads every item of the SystemUser type and maps each to an id, name and
                // enterprise name.
                var repoItems = _itemRepository.GetAllItemsByType("SystemUser").ToList();
                // MapItems returns an empty list when it fails, so this handler can answer 200
                // with no users even after a mapping error.
                response.Users = MapItems(repoItems).OrderBy(obj => obj.Name).ToList();
                response.StatusCode = "200";
            }

            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// GET /Users/{id}/Permissions
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserPermissionsResponse Get(UserPermissionsRequest request)
        {
            UserPermissionsResponse response = new UserPermissionsResponse();
            try
            {
                // A request needs a positive user id and a non-empty tenant id; otherwise it gets
                // 300.
                if (ValidateRequest(request))
                {
					// Page items are found by object path. Their ids are compared below with the
					// ids of the tasks the user's roles grant.
					var manageTenants = _itemRepository.GetByObjectItem("./pages/ManageTenantsPage");
					var manageUsers = _itemRepository.GetByObjectItem("./pages/ManageUsersPage");
					List<Repository.Models.Task> tasks = new List<Repository.Models.Task>();
                    List<MetaItem> userRoleMetaitems = new List<MetaItem>();
                    bool isICAdministrator = false;
                    // The user's possible roles are the SystemRole meta items. For OrgId 1, the
                    // host-only role meta item found through its name word is added to them.
                    userRoleMetaitems = _metaItemRepository.GetMetaItemsByType("SystemRole", 0).ToList();
                    // System role specific to host.
                    if (request.OrgId == 1)
                    {
                        var wordId = _wordRepository.GetWordByValueAndSemanticId("Specific Role", 24).Select(s => s.Id).FirstOrDefault();
                        if (wordId > 0)
                        {
                            var specificRoleMetaItem = _metaItemRepository.GetMetaItemByWordId(wordId, 1, 0, request.OrgId).FirstOrDefault();
                            if (specificRoleMetaItem != null)
                            {
                                userRoleMetaitems.Add(specificRoleMetaItem);
                            }
                        }
                    }

                    if (userRoleMetaitems.Count > 0)
                    {
                        foreach (var userRoleMetaitem in userRoleMetaitems)
						{
							// Gets the relations between the user item and the items of this role
							// meta item.
							IList<ItemRelationDto> relatedItems = itemRelationAction.Get(new ItemRelationListRequest { ItemId = request.Id, ToMetaItemId = userRoleMetaitem.Id , TenantId = request.TenantId,Culture = request.Culture}).ItemRelations;

							foreach (var relatedItem in relatedItems.OrderBy(obj => obj.FromItemId))
							{
								// A relation can point either way, so the role id is taken from
								// whichever end belongs to the role meta item.
								var roleID = relatedItem.FromMetaItemId == userRoleMetaitem.Id ? relatedItem.FromItemId : relatedItem.ToItemId;
                                // Task meta items are fetched again for every relation. Each one
                                // is then queried for the tasks this role holds.
                                IList<MetaItemDto> metaItemDtos = this.metaitemAction.GetMetaItemByType("Task", 0);
                                if (metaItemDtos != null && metaItemDtos.Any())
                                {
                                    foreach (var metaItemDto in metaItemDtos)
                                    {
                                        // Tasks collect across all roles and may repeat. The
                                        // Intersect below removes duplicates before counting.
                                        tasks.AddRange(_itemRepository.GetTasksByRoleAndTask(roleID, metaItemDto.Id));
                                    }
                                }
								// The flag is set when any related role item carries this fixed
								// name, whichever end of the relation holds it.
								if ((relatedItem.FromMetaItemId == userRoleMetaitem.Id ? relatedItem.FromItemName : relatedItem.ToItemName) == "IC Administrator")
									isICAdministrator = true;
							}
						}

					}
					// Both conditions must hold. For example, a user whose roles grant the
					// manage-tenants page task but who has no role with the fixed name gets false.
					response.ManageTenants = isICAdministrator && tasks.Select(x => x.Id).Intersect(manageTenants.Select(y => y.Id)).Count() > 0;
					// Needs only a task whose id matches a manage-users page item; no particular
					// role is required.
					response.ManageUsers = tasks.Select(x => x.Id).Intersect(manageUsers.Select(y => y.Id)).Count() > 0;

					response.StatusCode = "200";
				}
                else
                {
                    response.StatusCode = "300";
                    response.StatusMessage = Resource.InvalidRequestMessage;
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
        /// GET /Users/{id}/Roles
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserRolesResponse Get(UserRolesRequest request)
        {
            UserRolesResponse response = new UserRolesResponse();
            try
            {
                Logger.Info($"UserRolesRequest /Users/{request.Id}/Roles");
                if (ValidateRequest(request))
                {
                    // Get enterprise specific system roles
                    List<MetaItem> userRoleMetaitems = new List<MetaItem>();
                    // Starts from the SystemRole meta items. The host-only role meta item is added
                    // only when OrgId is 1, the same as in the permissions handler.
                    userRoleMetaitems = _metaItemRepository.GetMetaItemsByType("SystemRole", 0).ToList();
                    // System role specific to host.
                    if (request.OrgId == 1)
                    {
                        var wordId = _wordRepository.GetWordByValueAndSemanticId("Specific Role", 24).Select(s => s.Id).FirstOrDefault();
                        if (wordId > 0)
                        {
                            var specificRoleMetaItem = _metaItemRepository.GetMetaItemByWordId(wordId, 1, 0, request.OrgId).FirstOrDefault();
                            if (specificRoleMetaItem != null)
                            {
                                userRoleMetaitems.Add(specificRoleMetaItem);
                            }
                        }
                    }

                    if (userRoleMetaitems.Count > 0)
                    {
                        ItemRelationListResponse relatedItems = new ItemRelationListResponse();
                        List<BaseItemDto> roles = new List<BaseItemDto>();
                        // A fallback image is looked up once by file name and given to any role
                        // that has no image id.
                        var image = _imageRepository.GetImageByName("role6.png").FirstOrDefault();
                        // The user's preference records are loaded once. Only the first record is
                        // used, and its JSON is deserialized again for every related role.
                        var userPreferences = _userPreferenceRepository.GetByUserId(request.Id).ToList();
                        bool anyUserRoleSelected = false;
                        foreach (MetaItem userRoleMetaitem in userRoleMetaitems)
                        {
                            List<int> enterpriseRolesIds = new List<int>();
                            List<ItemRelationDto> itemRelationDtos = new List<ItemRelationDto>();
                            // Relations are fetched per role meta item. A user linked to two roles
                            // under one meta item gives two relations here.
                            relatedItems = itemRelationAction.Get(new ItemRelationListRequest { ItemId = request.Id, ToMetaItemId = userRoleMetaitem.Id, TenantId = request.TenantId, Culture = request.Culture });

                            itemRelationDtos.AddRange(relatedItems.ItemRelations);
                            BaseItemDto userRole = null;
                            foreach (var relatedItem in itemRelationDtos.OrderBy(obj => obj.FromItemId))
                            {
                                // As in the permissions handler, the role id is taken from
                                // whichever end of the relation belongs to the role meta item.
                                var userRoleId = relatedItem.FromMetaItemId == userRoleMetaitem.Id ? relatedItem.FromItemId : relatedItem.ToItemId;

                                // The full role item is loaded for each relation. Its Id, rather
                                // than the relation's id, goes into the per-meta-item id list.
                                userRole = itemAction.Get(new ItemRequest { Id = userRoleId, TenantId = request.TenantId }, false, false).Item;
                                enterpriseRolesIds.Add(userRole.Id);
                                if (userPreferences != null && userPreferences.Any())
                                {
                                    var userPreference = System.Text.Json.JsonSerializer.Deserialize<UserPreferenceDto>(userPreferences.First().PreferenceJson);
                                    if (userPreference.RolePreferences != null)
                                    {
                                        var rolePreference = userPreference.RolePreferences.FirstOrDefault(x => x.RoleId == userRoleId);
                                        if (rolePreference != null)
                                        {
                                            anyUserRoleSelected = true;
                                            // The count is how many times the user has picked this
                                            // role, as recorded by the role-selected handler.
                                            userRole.SelectedRoleCount = rolePreference.Count;
                                        }
                                    }
                                }
                                // Enterprise data comes from the role meta item, so every role
                                // under one meta item reports the same enterprise.
                                userRole.EnterpriseId = userRoleMetaitem.HostEnterpriseId;
                                userRole.EnterpriseName = userRoleMetaitem.EnterpriseName;
                                // The replacement ImageDto carries only the fallback image's
                                // status list, converted by the base helper.
                                if (!userRole.Image.Id.HasValue && image != null)
                                {
                                    userRole.Image = new ImageDto
                                    {
                                        Status = GetDtoListObject<StatusDto>(image.Status)
                                    };
                                }
                                roles.Add(userRole);
                            }
                            if (anyUserRoleSelected)
                            {
                                roles = roles.OrderByDescending(x => x.SelectedRoleCount).ToList();
                            }
                        }

                        if (roles.Count > 0)
                        {
                            // The roles handed back are sorted by name, whatever order they were
                            // collected in.
                            roles = roles.OrderBy(x => x.Name).ToList();
                            // The pseudo entry and the role list are built only when at least one
                            // role was found; with no roles, Roles is not assigned here.
                            BaseItemDto favRoles = new BaseItemDto { Id = -777, Name = "Favorite" };
                            response.Roles = new List<BaseItemDto>();
                            response.Roles.Add(favRoles);
                            foreach (BaseItemDto role in roles)
                            {
                                response.Roles.Add(role);
                            }
                        }
                    }
                    // Success does not depend on finding roles: a valid request with no roles
                    // still gets 200.
                    response.StatusCode = "200";
                }
                else
                {
                    response.StatusCode = "300";
                    response.StatusMessage = Resource.InvalidRequestMessage;
                }
                Logger.Info("UserRolesRequest Ends");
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
        /// GET /Users/Roles/Tasks
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public RolesTasksResponse Get(RolesTasksRequest request)
        {
            RolesTasksResponse response = new RolesTasksResponse();
            try
            {
                Logger.Info("RolesTasksRequest Starts");
                if (ValidateRequest(request))
                {
                    // Get enterprise specific system roles
                    List<MetaItem> userRoleMetaitems = new List<MetaItem>();
                    // Unlike the user-roles handler, the host-only role below is looked up for
                    // every request, using the request's OrgId, with no OrgId 1 check.
                    userRoleMetaitems = _metaItemRepository.GetMetaItemsByType("SystemRole", 0).ToList();

                    // System role specific to host.
                    var wordId = _wordRepository.GetWordByValueAndSemanticId("Specific Role", 24).Select(s => s.Id).FirstOrDefault();
                    if (wordId > 0)
                    {
                        var specificRoleMetaItem = _metaItemRepository.GetMetaItemByWordId(wordId, 1, 0, request.OrgId).FirstOrDefault();
                        if (specificRoleMetaItem != null)
                        {
                            userRoleMetaitems.Add(specificRoleMetaItem);
                        }
                    }

                    if (userRoleMetaitems.Count > 0)
                    {
                        response.Roles = new List<BaseItemDto>();
                        foreach (MetaItem userRoleMetaitem in userRoleMetaitems)
                        {
                            // Lists the top-level role items of each role meta item, leaving child
                            // items out.
                            ItemListResponse roles = itemAction.Get(new ItemListByMetaItemRequest { Id = userRoleMetaitem.Id, IncludeChildItems= false, TenantId = request.TenantId,OrgId= request.OrgId  }, "");

                            BaseItemDto role = null;
                            if (roles.Items != null)
                            {
                                foreach (var item in roles.Items)
                                {
                                    // The listed item itself is changed and added, so its
                                    // enterprise fields and tasks are set on the object the item
                                    // action returned.
                                    role = item;
                                    role.EnterpriseId = userRoleMetaitem.HostEnterpriseId;
                                    role.EnterpriseName = userRoleMetaitem.EnterpriseName;
                                    // Loads the tasks of one role within its enterprise. This is
                                    // one call per role item.
                                    var tasks = taskAction.GetTasksForRole(new TaskListForRoleRequest { EnterpriseId = role.EnterpriseId, Id = role.Id, TenantId = request.TenantId, OrgId = request.OrgId });
                                    // Tasks is left as it was when the role has no tasks.
                                    if (tasks != null && tasks.Count > 0)
                                    {
                                        role.Tasks = tasks;
                                    }
                                    response.Roles.Add(role);
                                }
                            }

                        }
                    }
                }
                else
                {
                    response.StatusCode = "300";
                    response.StatusMessage = Resource.InvalidRequestMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }
            Logger.Info("RolesTasksRequest Ends");
            return response;
        }

        /// <summary>
        /// PUT /users/
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserCRUDResponse Put(UserPutRequest request)
        {
            // Starts as a success and changes only to 404 when the type or the user is missing.
            UserCRUDResponse response = new UserCRUDResponse { StatusCode = "200", StatusMessage = string.Empty };

            // This handler has no catch, so exceptions from the repositories or the item action
            // reach the caller instead of becoming a 500.
            var type = _typeRepository.GetMetaItemTypeId("SystemUser");
            if (!type.Any()) { response.StatusCode = "404"; return response; }
            // The user to rename is found by its current name among SystemUser-typed items.
            var user = _itemRepository.GetItemByNameAndMetaType(request.OldName, type.First().Id).FirstOrDefault();
            if (user != null)
            {
                // Writes the new name while keeping the user's parent and meta item.
                // IgnoreTenantUser is set to true for this write.
                ItemCRUDResponse itemResponse = itemAction.Put(new ItemPutRequest { Id = user.Id, ParentId = user.ParentId, MetaItemId = user.MetaItemId, Name = request.NewName, TenantId = request.TenantId,IgnoreTenantUser=true });
                response.Id = itemResponse.Id;
                // The returned user is built only from the item response's id, meta item id and
                // name.
                response.User = new ItemDto { Id = itemResponse.Id, MetaItemId = itemResponse.MetaItemId, Name = itemResponse.Name };
            }
            else
            {
                response.StatusCode = "404"; return response;
            }
            return response;
        }
        /// <summary>
        /// POST /Users
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserCRUDResponse Post(UserPostRequest request)
        {
            UserCRUDResponse response = new UserCRUDResponse();
            try
            {
                bool boolValue = false;
                // Rejects the name if any SystemUser meta item already has an item whose word
                // matches it, ignoring case. Every meta item is checked, even after a match.
                foreach (var userRoleMetaitem in _metaItemRepository.GetMetaItemsByType("SystemUser", 0).ToList())
                {
                    if (this.IsItemExistsWithName(userRoleMetaitem.Id, request.Name))
                    {
                        boolValue = true;
                        response.StatusCode = "500";
                        response.StatusMessage = "User is already exists for Enterprise I-Controler";
                    }
                }
                if (boolValue)
                { return response; }

				#region User Validation 
				// The licence action is created here, per call, with this instance's tenant name.
				sysMetaitemAction = new SysMetaItemAction(this.TenantDbContext, this.MongoDatabase, tenantName);
                var currentUserLimit = sysMetaitemAction.Get(new ValidateLicenceRequest { TenantId = request.TenantId }) as LicenceResponse;
                if (currentUserLimit != null && currentUserLimit.LicenceInfo != null && currentUserLimit.LicenceInfo.Count > 0)
                {
                    // The number of licence entries is the user limit. For example, five entries
                    // and five existing logins give 400; four logins let the user through.
                    short maxUserAllowed = Convert.ToInt16(currentUserLimit.LicenceInfo.Count);
                    // Users are counted in the tenant-management database rather than the tenant
                    // database.
                    if (GetUserCount(request.TenantId) >= maxUserAllowed)
                    {
                        response.StatusCode = "400";
                        response.StatusMessage = "Maximum allowed number of users exceeds the number specified in your license. ";
                        return response;
                    }	
                }
                #endregion
                // The second argument here is 1, while the duplicate check uses 0. If no meta item
                // comes back, reading Id throws and the catch answers 500.
                var metaitem = this._metaItemRepository.GetMetaItemsByType("SystemUser", 1).FirstOrDefault();
                int metaitemId = metaitem.Id;

                // A second, exact-name check against the chosen meta item, made before the item is
                // created.
                var view = _itemRepository.GetItemByNameAndMetaItemId(request.Name, metaitemId).FirstOrDefault();
                 if (view == null)
                {
                    // Creates the user item. An Id above zero is taken as the sign that it was
                    // created.
                    ItemCRUDResponse icresponse1 = itemAction.Post(new ItemPostRequest { MetaItemId = metaitemId, Name = request.Name, TenantId = request.TenantId });
                    if (icresponse1.Id > 0)
                    {
                        response.Id = icresponse1.Id;
                        var req = new UserRequest();
                        req.Id = response.Id;
                        // The lookup reads the request's Name.
                        req.Name = request.Name;
                        // The user is reloaded through the name-based lookup, so it has the same
                        // shape and enterprise ids as the GET handler's answer.
                        response.User = this.Get(req).User;

                    }


                    response.StatusCode = "200";
					response.StatusMessage = "User Created Successfully";
				}
                else
                {
                    response.StatusCode = "500";
                    response.StatusMessage = "User is already exists for Enterprise I-Controler";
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
        /// POST /Users/RoleSelected
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public AbstractResponse Get(UserRoleSelectedPostRequest request)
        {
            AbstractResponse response = new AbstractResponse();
            try
            {
                // Both ids must be positive; otherwise the handler answers 500 with "No role
                // found" and writes nothing.
                if (request.UserId > 0 && request.RoleId > 0)
                {
                    var list = _userPreferenceRepository.GetByUserId(request.UserId).ToList();
                    if (list != null && list.Any())
                    {
                        // Only the first preference record of the user is read and updated.
                        UserPreference userPreference = list.First();
                        var userPreferenceDto = System.Text.Json.JsonSerializer.Deserialize<UserPreferenceDto>(userPreference.PreferenceJson);
                        // A stored preference may have no role list yet, so one is created before
                        // it is searched.
                        if (userPreferenceDto.RolePreferences == null)
                        {
                            userPreferenceDto.RolePreferences = new List<RolePreference>();
                        }
                        // Counts are kept per role id. For example, picking role 12 three times
                        // leaves one entry for role 12 with Count 3.
                        var userRolePref = userPreferenceDto.RolePreferences.FirstOrDefault(x => x.RoleId == request.RoleId);
                        if (userRolePref == null)
                        {
                            userPreferenceDto.RolePreferences.Add(new RolePreference { RoleId = request.RoleId, Count = 1 });
                        }
                        else
                        {
                            userRolePref.Count += 1;
                        }
                        // The whole preference object is serialized again, so other settings in
                        // the stored JSON survive if the DTO models them.
                        userPreference.PreferenceJson = System.Text.Json.JsonSerializer.Serialize(userPreferenceDto);
                        _userPreferenceRepository.Update(userPreference);
                    }
                    else
                    {
                        // The first pick for a user creates a new record with a count of 1 for
                        // that role.
                        UserPreferenceDto userPreferenceDto = new UserPreferenceDto();
                        userPreferenceDto.RolePreferences = new List<RolePreference>();
                        userPreferenceDto.RolePreferences.Add(new RolePreference { RoleId = request.RoleId, Count = 1 });

                        UserPreference userPreference = new UserPreference
                        {
                            UserId = request.UserId,
                            PreferenceJson = System.Text.Json.JsonSerializer.Serialize(userPreferenceDto)
                        };

                        _userPreferenceRepository.Add(userPreference);
                    }

                    response.StatusCode = "200";
                    response.StatusMessage = "Role logged Successfully";
                }
                else
                {
                    response.StatusCode = "500";
                    response.StatusMessage = "No role found";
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
        /// POST /Users/Roles/Selected
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SystemMetaItemByUserResponse Get(SystemMetaItemByUserRequest request)
        {
            var response = new SystemMetaItemByUserResponse();
            try
            {
                List<MetaItemEnterpriseDto> metaItemEnterpriseDtos = new List<MetaItemEnterpriseDto>();
                // The user's roles come from the roles handler, so the list begins with its pseudo
                // entry, whose id is matched against the cache like any other.
                var userRoleResponse = Get(new UserRolesRequest { Id = request.UserId, TenantId = request.TenantId, OrgId = request.OrgId, Culture = request.Culture });
                if (userRoleResponse.Roles != null && userRoleResponse.Roles.Count > 0)
                {
                    var cacheManager = new CacheManager(new MemoryCacher());
                    // The cache key holds only the tenant id. Roles with tasks are shared by every
                    // user and org of that tenant for as long as the cache keeps them.
                    string key = string.Format("TenantRolesTasks_{0}", request.TenantId);
                    List<BaseItemDto> baseItemDtos = null;
                    if (cacheManager.ContainsKey(key))
                    {
                        baseItemDtos = cacheManager.GetValue(key) as List<BaseItemDto>;
                    }
                    else
                    {
                        // Built with only the tenant id, so OrgId keeps its default in the
                        // roles-and-tasks lookup.
                        var rolesTasksResponse = Get(new RolesTasksRequest { TenantId = request.TenantId });
                        if (rolesTasksResponse.Roles != null && rolesTasksResponse.Roles.Count > 0)
                        {
                            // Only a non-empty list is cached, so an empty result is fetched again
                            // on the next call.
                            cacheManager.Add(key, rolesTasksResponse.Roles);
                            baseItemDtos = rolesTasksResponse.Roles.ToList();
                        }
                    }

                    foreach (var roleItem in userRoleResponse.Roles)
                    {
                        bool boolValue = false;
                        // Each user role is matched by id to its cached copy, which carries the
                        // role's tasks.
                        BaseItemDto currentRole = baseItemDtos.FirstOrDefault(obj => obj.Id == roleItem.Id);
                        if (currentRole != null && currentRole.Tasks != null && currentRole.Tasks.Count > 0)
                        {
                            foreach (var taskItem in currentRole.Tasks)
                            {
                                // Only "Task" and "Template" can set the flag; any other meta item
                                // type leaves every role unmatched.
                                switch (request.MetaItemType)
                                {
                                    case "Task":
                                        boolValue = taskItem.IsTaskType;
                                        break;
                                    case "Template":
                                        boolValue = taskItem.IsTemplateType;
                                        break;
                                }
                                // The first task of the wanted kind is enough to qualify the role.
                                if (boolValue)
                                {
                                    break;
                                }
                            }

                            // One entry per enterprise: when two qualifying roles share an
                            // enterprise, the first role in the user's list supplies the entry.
                            if (boolValue && !metaItemEnterpriseDtos.Any(obj => obj.EnterpriseId == currentRole.EnterpriseId))
                            {
                                int metaItemId = 0;
                                string metaItemName = string.Empty;
                                int pespectiveId = 0;
                                string pespectiveName = string.Empty;
                                var metaItemType = _typeRepository.GetMetaItemTypeByName(new List<string> { request.MetaItemType }).FirstOrDefault();
                                if (metaItemType != null)
                                {
                                    // Takes the first meta item of the wanted type in the role's
                                    // enterprise. Its name word and perspective are then read.
                                    var metaItem = _metaItemRepository.GetMetaItemsByEnterpriseAndType(currentRole.EnterpriseId, metaItemType.Id).FirstOrDefault();
                                    if (metaItem != null)
                                    {
                                        metaItemId = metaItem.Id;
                                        metaItemName = metaitemAction.GetMetaItemWordValue(metaItemId, WordPurpose.Name);
                                        var perspective = _perspectiveRepository.GetPerspectivesByEnterpriseAndMetaitem(currentRole.EnterpriseId, metaItemId).FirstOrDefault();
                                        if (perspective != null)
                                        {
                                            pespectiveId = perspective.Id;
                                            // The perspective name is the value of the first word
                                            // attached to the perspective, if it has one.
                                            if (perspective.Words != null && perspective.Words.Count > 0 && perspective.Words[0].Word != null)
                                            {
                                                pespectiveName = perspective.Words[0].Word.Value;
                                            }
                                        }
                                    }
                                }

                                // The entry is added even when the type, meta item or perspective
                                // is missing, with zero ids and empty names in their place.
                                metaItemEnterpriseDtos.Add(new MetaItemEnterpriseDto
                                {
                                    EnterpriseId = currentRole.EnterpriseId,
                                    EnterpriseName = currentRole.EnterpriseName,
                                    MetaItemId = metaItemId,
                                    MetaItemName = metaItemName,
                                    PerspectiveId = pespectiveId,
                                    PerspectiveName = pespectiveName
                                });
                            }
                        }
                    }
                }

                response.Enterprises = metaItemEnterpriseDtos;
                response.StatusCode = "200";
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }
        #region | Private Methods |

        /// <summary>
        /// Copies only the display fields of the item into a BaseItemDto. Anything not listed here
        /// is left out.
        /// </summary>
        private static BaseItemDto PrepareBaseItemDto(ItemDto itemDto)
        {
            return new BaseItemDto
            {
                Id = itemDto.Id,
                Name = itemDto.Name,
                ShortName= itemDto.ShortName,
                MetaItemId = itemDto.MetaItemId,
                Description = itemDto.Description,
                DisplayName = itemDto.DisplayName,
                ParentId = itemDto.ParentId,
                Image = itemDto.Image,
                Color = itemDto.Color,
                BorderColor = itemDto.BorderColor,
                Shape = itemDto.Shape,
                Style = itemDto.Style
            };
        }


        /// <summary>
        /// This method converts a datatable to a JSON string.
        /// </summary>
        /// <param name="dt">datatable</param>
        /// <returns></returns>
        private string ConvertDataTabletoString(DataTable dt)
        {
            // Each row becomes a dictionary keyed by column name. GetJsonString then serializes
            // the list in table row order.
            List<Dictionary<string, object>> tableRows = new List<Dictionary<string, object>>();

            foreach (DataRow dr in dt.Rows)
            {
                Dictionary<string, object> rowValues = new Dictionary<string, object>();
                foreach (DataColumn col in dt.Columns)
                {
                    // A column named "Id", in any letter case, becomes an integer. An empty or
                    // DBNull cell gives 0, and "42" gives 42.
                    if (string.Compare(col.ColumnName, "Id", true) == 0)
                    {
                        rowValues.Add(col.ColumnName, string.IsNullOrEmpty(Convert.ToString(dr[col])) ? 0 : Convert.ToInt32(dr[col]));
                    }
                    else
                    {
                        // Empty and DBNull cells become an empty string; other values keep their
                        // type.
                        rowValues.Add(col.ColumnName, string.IsNullOrEmpty(Convert.ToString(dr[col])) ? string.Empty : dr[col]);
                    }
                }
                tableRows.Add(rowValues);
            }
            return GetJsonString(tableRows);
        }

        /// <summary>
        /// Resolves each item's name and enterprise name from word ids. All ids are gathered first,
        /// so the words are fetched in a few batched calls instead of one call per item.
        /// </summary>
        public List<ItemDto> MapItems(List<Repository.Models.Item> repoItems)
        {
            try
            {
                // An empty input returns at once, without querying any words.
                if (repoItems.Count == 0)
                    return new List<ItemDto>();
                List<int> wordIds = new List<int>();
                foreach (var repoItem in repoItems)
                {
                    // Ids are collected with repeats; the batches below may then fetch the same
                    // word more than once.
                    foreach (var word in repoItem.Words)
                    {
                        wordIds.Add(word.WordId);
                    }
                    foreach (var word in repoItem.EnterpriseWords)
                    {
                        wordIds.Add(word.WordId);
                    }
                }
                var words = GetWords(wordIds);
                List<ItemDto> items = new List<ItemDto>();
                foreach (var repoItem in repoItems)
                {
                    // Only words whose purpose is Name are used for the user name and the
                    // enterprise name.
                    var nameWord = repoItem.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                    // A name word id with no fetched word throws on .Value. The catch then returns
                    // an empty list for the whole input, not only for this item.
                    var name = nameWord != null ? words.FirstOrDefault(obj => obj.Id == nameWord.WordId).Value : string.Empty;

                    var enterpriseNameWord = repoItem.EnterpriseWords.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                    var enterpriseName = enterpriseNameWord != null ? words.FirstOrDefault(obj => obj.Id == enterpriseNameWord.WordId).Value : string.Empty;

                    // Only Id, Name and EnterpriseName are set on the mapped DTO.
                    ItemDto item = new ItemDto
                    {
                        Id = repoItem.Id,
                        Name = name,
                        EnterpriseName = enterpriseName
                    };

                    items.Add(item);
                }

                return items;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new List<ItemDto>();
            }
        }

        private List<Word> GetWords(List<int> wordIds)
        {
            var wordvalIds = new List<int>();
            var allWords = new List<Word>();
            // Steps through the ids recordCount at a time. For example, 1000 ids make two calls,
            // one with 999 ids and one with 1.
            for (int i = 0; i < wordIds.Count; i += recordCount)
            {
                wordvalIds = wordIds.Skip(i).Take(recordCount).ToList();
                var words = _wordRepository.GetAllWords(wordvalIds);
                allWords.AddRange(words);
            }
            return allWords;
        }

        /// <summary>
        /// Lists the roles from the system meta items named "Generic Roles" and "Specific Role",
        /// with generic roles sorted by id and followed by the specific ones in the order they are
        /// returned.
        /// </summary>
        public UserRolesResponse GetDummy(UserRolesRequest request)
        {
            UserRolesResponse response = new UserRolesResponse();
            try
            {
                if (ValidateRequest(request))
                {
                    //Get Generic Roles
                    var genericRolesMetaItem = metaitemAction.Get(new MetaItemByNameRequest() { Name = "Generic Roles", IsSytemMetaItem = true }).MetaItem;
                    //Get Specific Role
                    var specificRolesMetaItem = metaitemAction.Get(new MetaItemByNameRequest() { Name = "Specific Role", IsSytemMetaItem = true }).MetaItem;

                    if (genericRolesMetaItem != null && specificRolesMetaItem != null)
                    {
                        // These lists are requested without a tenant id.
                        var genericRoles = itemAction.Get(new ItemListByMetaItemRequest { Id = genericRolesMetaItem.Id }, "").Items;

                        var sortedRoles = genericRoles.OrderBy(i => i.Id).ToList();
                        // The specific-role items are cast to List<ItemDto> before they are
                        // appended.
                        sortedRoles.AddRange(itemAction.Get(new ItemListByMetaItemRequest { Id = specificRolesMetaItem.Id }, "").Items as List<ItemDto>);

                        response.Roles = new List<BaseItemDto>();
                        foreach (ItemDto item in sortedRoles)
                        {
                            response.Roles.Add(PrepareBaseItemDto(item));
                        }
                    }
                    else
                    {
                        // Failures are raised as exceptions and caught below. The catch sets only
                        // StatusMessage, so a failed call returns no StatusCode and no Roles.
                        throw new Exception(Resource.RecordNotFound);
                    }
                }
                else
                {
                    throw new Exception(Resource.InitializeRepositoriesFailed);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusMessage = ex.Message;
                return response;
            }

            return response;
        }


        /// <summary>
        /// The roles and permissions requests both need a positive user id and a non-empty tenant
        /// id. The roles-and-tasks request needs only the tenant id.
        /// </summary>
        private bool ValidateRequest(UserRolesRequest request)
        {
            return request.Id > 0 && !string.IsNullOrEmpty(request.TenantId);
        }
        private bool ValidateRequest(UserPermissionsRequest request)
        {
            return request.Id > 0 && !string.IsNullOrEmpty(request.TenantId);
        }
        private bool ValidateRequest(RolesTasksRequest request)
        {
            return !string.IsNullOrEmpty(request.TenantId);
        }

        private bool InitializeRepositories()
        {
            // Without a tenant database nothing is built, and false is returned; the constructor
            // ignores that result.
            if (TenantDbContext == null) return false;
            _itemRepository = new ItemRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);

            _userPreferenceRepository = new UserPreferenceRepository(TenantDbContext);
            itemAction = new ItemAction(TenantDbContext, MongoDatabase);
            itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
            metaitemAction = new MetaItemAction(TenantDbContext, MongoDatabase);
            _metaItemTypeRepository = new MetaItemTypeRepository(TenantDbContext);
            styleAction = new StyleAction(TenantDbContext, MongoDatabase);
            taskAction = new TaskAction(TenantDbContext, MongoDatabase);
            _typeRepository = new MetaItemTypeRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _imageRepository = new ImageRepository(TenantDbContext);
            _itemPropertyRepository = new ItemPropertyRepository(TenantDbContext);
            _metaItemPropertyRepository = new MetaItemPropertyRepository(TenantDbContext);
            _perspectiveRepository = new PerspectiveRepository(TenantDbContext);
            return true;
        }

        private int GetMetaItemIdByName(string metaItemName)
        {
            return _metaItemRepository.GetSystemMetaItem(metaItemName, "MetaItem");
        }
        /// <summary>
        /// Loads every item of the meta item and every word attached to those items, then reports
        /// whether any word equals the name, ignoring case.
        /// </summary>
        private bool IsItemExistsWithName(int metaItemId, string itemName)
        {
            try
            {
                var items = _itemRepository.GetItemsByMetaItem(metaItemId, false).ToList();
                List<int> wordIds = new List<int>();

                List<Word> words = new List<Word>();
                foreach (var repoItem in items)
                {
                    // All words of an item are collected, not only its Name words, so a match on
                    // any word counts as existing.
                    foreach (var word in repoItem.Words)
                    {
                        wordIds.Add(word.WordId);
                    }
                }

                var wordvalIds = new List<int>();
                // Same batching as GetWords, with up to recordCount ids per call.
                for (int i = 0; i < wordIds.Count; i += recordCount)
                {
                    wordvalIds = wordIds.Skip(i).Take(recordCount).ToList();
                    var batchWords = _wordRepository.GetAllWords(wordvalIds);
                    words.AddRange(batchWords);
                }
                // Both sides are lower-cased before comparing, so "Alice" and "ALICE" count as the
                // same name.
                return words.Any(obj => obj.Value.ToLower().Equals(itemName.ToLower()));

            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as "does not exist", so Post continues with
                // its other checks.
                Logger.Error(ex);
            }
            return false;
        }
        /// <summary>
        /// Counts the login users of the tenant in the tenant-management database. The connection
        /// string is read from configuration and decrypted before use.
        /// </summary>
        private int GetUserCount(string tenantId)
        {
            string connectionString = CryptorEngine.Decrypt(ConfigurationManager.ConnectionStrings["TenantMgmtConnection"].ToString(), true);
            // A separate database object is built here from that string, not taken from the tenant
            // context.
            AspNetUserRepository aspNetUserRepository = new AspNetUserRepository(GetDataBaseConnection(connectionString));
            var users = aspNetUserRepository.GetUserByTenantId(tenantId);
            return users.Count;
        }
        /// <summary>
        /// Builds a DapperExtensions database with automatic class mapping and no extra mapping
        /// assemblies. The SQL dialect matches the detected server.
        /// </summary>
        internal static IGenericDatabase GetDataBaseConnection(string ConnectionString)
        {
            // The server kind is guessed from the connection string alone, without opening a
            // connection.
            if (IsSqlServer(ConnectionString))
            {
                //Sql Server configuration
                var dbConnection = new SqlConnection(ConnectionString);
                var dapperExtensionsConfiguration = new DapperExtensionsConfiguration(typeof(AutoClassMapper<>), new List<Assembly>(), new SqlServerDialect());
                var sqlGenerator = new SqlGenerator(dapperExtensionsConfiguration);
                return new Database(dbConnection, sqlGenerator, true);
            }
            else
            {
                //Oracle Server configuration
                var dbConnection = new OracleConnection(ConnectionString);
                var dapperExtensionsConfiguration = new DapperExtensionsConfiguration(typeof(AutoClassMapper<>), new List<Assembly>(), new OracleDialect());
                var sqlGenerator = new SqlGenerator(dapperExtensionsConfiguration);
                return new Database(dbConnection, sqlGenerator, false);
            }
        }
        /// <summary>
        /// Treats a string as Oracle when an Oracle connection can be built from it. Any exception
        /// while building one makes the string count as SQL Server.
        /// </summary>
        private static bool IsSqlServer(string connectionString)
        {
            try
            {
                // The connection is only created and disposed, never opened, so this check does
                // not contact the database.
                using (var dbConnection = new OracleConnection(connectionString))
                {
                    return false;
                }
            }
            catch
            {
                return true;
            }
        }
        #endregion
    }
}
