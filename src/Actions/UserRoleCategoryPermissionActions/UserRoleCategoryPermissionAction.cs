using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Resources.Resources;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.UserRoleCategoryPermissionActions
{
    /// <summary>
    /// Represents a request to retrieve a list of permissions associated with a user role category.
    /// </summary>
    public class UserRoleCategoryListRequest : AbstractRequest
    {
        /// <summary>
        /// Gets or sets the unique identifier of the list item to retrieve.
        /// </summary>
        public int Id { get; set; }
    }

    /// <summary>
    /// Represents a request to associate user role categories with an item.
    /// </summary>
    public class UserRoleCategoryPostRequest : AbstractRequest
    {
        /// <summary>
        /// Gets or sets the UserRoleCategoryPermissionItem id.
        /// </summary>
        public int ItemId { get; set; }
        /// <summary>
        /// Gets or sets the collection of category IDs.
        /// </summary>
        public List<int> CategoryIds { get; set; }
    }

    /// <summary>
    /// Represents a request to delete item relations.
    /// </summary>
    public class UserRoleCategoryDeleteRequest : AbstractRequest
    {
        /// <summary>
        /// Gets or sets the collection of unique identifiers.
        /// </summary>
        public List<int> Ids { get; set; }
    }

    /// <summary>
    /// Represents the response for Create,Delete.
    /// </summary>
    public class UserRoleCategoryCRUDResponse : AbstractResponse
    {
        /// <summary>
        /// Gets or sets the collection of unique identifiers.
        /// </summary>
        public List<int> Ids { get; set; }
    }

    /// <summary>
    /// Represents the response for UserRoleCategory list.
    /// </summary>
    public class UserRoleCategoryListResponse : AbstractResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserRoleCategoryListResponse"/> class.
        /// </summary>
        public UserRoleCategoryListResponse()
        {
            Categories = new List<UserRoleCategoryPermissionDto>();
        }
        /// <summary>
        /// Gets or sets the collection of user role category permission.
        /// </summary>
        public IList<UserRoleCategoryPermissionDto> Categories { get; set; }
    }
    /// <summary>
    /// Lists, adds and soft-deletes the category permissions of an item. Every public action
    /// returns "400" when validation fails, "200" on success and "500" with the exception message
    /// when anything throws; no exception escapes to the caller.
    /// </summary>
    public class UserRoleCategoryPermissionAction : AbstractAction
    {
        private ItemRepository _itemRepository;
        private UserRoleCategoryPermissionRepository _userRoleCategoryPermissionRepository;

        /// <summary>
        /// Repositories are built here from the tenant context; if that context is null they stay
        /// unset and any later action call fails with "500" through its catch block.
        /// </summary>
        public UserRoleCategoryPermissionAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        /// <summary>
        /// Retrieves a list of permissions associated with a specific item's role category.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserRoleCategoryListResponse Get(UserRoleCategoryListRequest request)
        {
            var response = new UserRoleCategoryListResponse();
            IList<UserRoleCategoryPermissionDto> categories = new List<UserRoleCategoryPermissionDto>();

            try
            {
                if (ValidateRequest(request, response))
                {
                    // Validation has already confirmed the item exists, so the lookup of its name
                    // below is not null-checked.
                    var itemCategoryPermission = _userRoleCategoryPermissionRepository.GetCategoriesbyItemId(request.Id);
                    var userName= _itemRepository.GetById(request.Id).Name;
                    var enabledCategoryItems = _itemRepository.GetAllCategoryItems();
                    foreach (var categoryPermission in itemCategoryPermission)
                    {
                        // Each category is fetched separately, so a list of N permissions makes N
                        // extra item lookups.
                        var categoryItem = _itemRepository.GetById(categoryPermission.CategoryId);
                         if(categoryItem != null)
                        {
                            // A category is kept only when no status entry equals 4 and it appears
                            // in the enabled category list. For example, a category whose status
                            // history holds 4 is dropped even if it is enabled.
                            if (!(GetDtoListObject<StatusDto>(categoryItem.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted)) || !enabledCategoryItems.Any(obj => obj.Id == categoryItem.Id)))
                            {
                                categories.Add(new UserRoleCategoryPermissionDto
                                {
                                    Id = categoryPermission.Id,
                                    ItemId = categoryPermission.ItemId,
                                    CategoryId = categoryPermission.CategoryId,
                                    UserName = userName,
                                    CategoryName = categoryItem.Name
                                });
                            }
                        }                        
                    }
                    //Sort the categories in ascending order based on Category Name
                    if (categories != null)
                        categories = categories.OrderBy(obj => obj.CategoryName).ToList();

                    response.Categories = categories;
                    // "200" is returned even when every category was filtered out, leaving an
                    // empty list.
                    response.StatusCode = "200";
                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Handles the POST request to associate user role category permission.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserRoleCategoryListResponse Post(UserRoleCategoryPostRequest request)
        {
            var response = new UserRoleCategoryListResponse();
            var categories = new List<UserRoleCategoryPermissionDto>();

            try
            {
                if (ValidateRequest(request, response))
                {
                    // The same category id sent twice is added only once, because the second pass
                    // finds the row the first one created.
                    foreach (var categoryId in request.CategoryIds)
                    {
                        // A row that already exists for this item and category is reused rather
                        // than added again.
                        var userRoleCategoryPermission = _userRoleCategoryPermissionRepository.GetCategoriesbyItemIdAndCategoryId(request.ItemId, categoryId).FirstOrDefault();
                        var isCreated = false;
                        if (userRoleCategoryPermission == null)
                        {
                            userRoleCategoryPermission = new UserRoleCategoryPermission
                            {
                                ItemId = request.ItemId,
                                CategoryId = categoryId,
                                Status = GetEntityStatusJson(EntityStatus.Created)
                            };
                            // Each insert gets its own transaction, so a failure partway through
                            // keeps the rows already added for earlier category ids.
                            TenantDbContext.RunInTransaction(() =>
                            {
                                _userRoleCategoryPermissionRepository.Add(userRoleCategoryPermission);
                            });
                            response.StatusMessage = Resource.CategoryPermissionCreatedSuccessMessage;
                            isCreated = true;
                        }
                        // This also runs for a freshly added row once it has an id; the message
                        // becomes RelationAlreadyExists only for a row that existed before. The
                        // message describes only the last id handled.
                        if (userRoleCategoryPermission.Id > 0)
                        {
                            categories.Add(
                            new UserRoleCategoryPermissionDto()
                            {
                                Id = userRoleCategoryPermission.Id,
                                ItemId = userRoleCategoryPermission.ItemId,
                                CategoryId = userRoleCategoryPermission.CategoryId
                            });
                            // The created message set above is kept for a row added in this pass.
                            if (!isCreated)
                                response.StatusMessage = Resource.RelationAlreadyExists;
                        }
                    }
                    response.StatusCode = "200";
                    response.Categories = categories;
                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Handles the DELETE request to delete item relations.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public UserRoleCategoryCRUDResponse Delete(UserRoleCategoryDeleteRequest request)
        {
            var response = new UserRoleCategoryCRUDResponse();
            var ids = new List<int>();

            try
            {
                if (ValidateRequest(request, response))
                {
                    // Ids that no longer resolve are skipped and left out of the returned Ids.
                    foreach (var id in request.Ids)
                    {
                        var userRoleCategoryPermission = _userRoleCategoryPermissionRepository.GetById(id);
                        if (userRoleCategoryPermission != null)
                        {
                            TenantDbContext.RunInTransaction(() =>
                            {
                                // This is a soft delete: the Deleted status is added to the
                                // existing status history and the row is kept.
                                userRoleCategoryPermission.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, userRoleCategoryPermission.Status);
                                _userRoleCategoryPermissionRepository.Update(userRoleCategoryPermission);
                            });
                            ids.Add(id);
                        }
                    }
                    response.Ids = ids;
                    response.StatusCode = "200";
                    response.StatusMessage = Resource.CategoryPermissionDeletedSuccessMessage;
                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }

            return response;
        }

        #region Private Methods

        /// <summary>
        /// Validates the specified request.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private bool ValidateRequest(UserRoleCategoryPostRequest request, UserRoleCategoryListResponse response)
        {
            // The status starts as "400" so that every early return reports a client error; it is
            // cleared to null only when all checks pass.
            response.StatusCode = "400";

            // A non-positive item id, a null category list or an empty category list are all
            // rejected before any database lookup.
            if (request.ItemId <= 0 || (request.CategoryIds == null || request.CategoryIds.Count == 0))
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            if (!IsItemExists(request.ItemId))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, nameof(SystemMetaItems.Item));
                return false;
            }

            foreach (var categoryId in request.CategoryIds)
            {
                // The first unknown category id rejects the whole request, so none of the
                // categories are added.
                if (!IsItemExists(categoryId))
                {
                    // The message names Item because categories are looked up as items.
                    response.StatusMessage = string.Format(Resource.RecordNotFound, nameof(SystemMetaItems.Item));
                    return false;
                }
            }

            // The duplicate check applies only to single-category requests. In a batch, existing
            // pairs are reused in Post instead of rejecting the request.
            if (request.CategoryIds.Count == 1 && IsUserRoleCategoryPermissionExists(request.ItemId, request.CategoryIds[0]))
            {
                response.StatusMessage = Resource.RelationAlreadyExists;
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates the specified request.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private bool ValidateRequest(UserRoleCategoryDeleteRequest request, UserRoleCategoryCRUDResponse response)
        {
            response.StatusCode = "400";

            if (request.Ids == null || request.Ids.Count == 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            foreach (var id in request.Ids)
            {
                // Every id must exist before any deletion, so one unknown id rejects the whole
                // batch.
                if (!IsUserRoleCategoryPermissionExists(id))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, nameof(SystemMetaItems.ItemRelation));
                    return false;
                }
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Validates the specified request.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        private bool ValidateRequest(UserRoleCategoryListRequest request, UserRoleCategoryListResponse response)
        {
            response.StatusCode = "400";

            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            if (!IsItemExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, nameof(SystemMetaItems.Item));
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Checks if the specified UserRoleCategoryPermission exists.
        /// </summary>
        /// <param name="id">ID of the UserRoleCategoryPermission.</param>
        /// <returns>True if the UserRoleCategoryPermission exists, otherwise false.</returns>
        private bool IsUserRoleCategoryPermissionExists(int id)
        {
            var predicate = Predicates.Field<UserRoleCategoryPermission>(p => p.Id, Operator.Eq, id);
            return _userRoleCategoryPermissionRepository.Exists(predicate);
        }

        /// <summary>
        /// Checks if the specified UserRoleCategoryPermission exists.
        /// </summary>
        /// <param name="itemId">ItemId.</param>
        /// <param name="categoryId">CategoryId.</param>
        /// <returns>True if the UserRoleCategoryPermission exists, otherwise false.</returns>
        private bool IsUserRoleCategoryPermissionExists(int itemId, int categoryId)
        {
            // Any existing row for the pair counts, whatever its status.
            return _userRoleCategoryPermissionRepository.GetCategoriesbyItemIdAndCategoryId(itemId, categoryId).FirstOrDefault() != null;
        }

        /// <summary>
        /// Check Item Exists
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        private bool IsItemExists(int itemId)
        {
            var predicate = Predicates.Field<Item>(p => p.Id, Operator.Eq, itemId);
            return _itemRepository.Exists(predicate);
        }

        /// <summary>
        /// Initializes repositories.
        /// </summary>
        /// <returns></returns>
        private bool InitializeRepositories()
        {
            // Returns false and leaves the repositories null when no tenant context is supplied.
            if (TenantDbContext == null)
                return false;

            _itemRepository = new ItemRepository(TenantDbContext);
            _userRoleCategoryPermissionRepository = new UserRoleCategoryPermissionRepository(TenantDbContext);

            return true;
        }

        #endregion

    }
}
