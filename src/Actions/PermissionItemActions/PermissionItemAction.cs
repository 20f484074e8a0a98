/*
 * Manages permission relations between an item and an employee item, stored as PermissionItem rows
 * whose Status holds a JSON list of status entries. Each public method builds a response and runs
 * a matching validator, which sets a 400 code and message on failure or clears the code on
 * success. It then calls the repositories created in the constructor and sets 200, and any
 * exception is logged and returned as a 500 carrying the exception message. The list create and
 * list delete methods parse a JSON array and call the single-relation methods once per entry,
 * folding their results into one response. Deletion is soft: Deleted is added to Status and the
 * row is kept, and every validator treats such rows as not found.
 */
using System.Text.Json;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.PermissionItemActions
{
    public class PermissionItemAction : AbstractAction
    {
        /// <summary>
        /// Created by InitializeRepositories along with the other two repositories; all three stay
        /// null when no tenant database was supplied.
        /// </summary>
        private PermissionItemRepository _permissionItemRepository;
        private ItemRepository _itemRepository;
        private MetaItemRepository _metaItemRepository;

        /// <summary>
        /// Repositories are built here, so each action method needs a non-null TenantDbContext at
        /// construction; otherwise the first repository call throws a NullReferenceException inside
        /// the method's try and comes back as a 500.
        /// </summary>
        public PermissionItemAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase)
            : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        /// <summary>
        /// Creates one relation, or returns the Id of the one already stored for the same item and
        /// employee item pair.
        /// </summary>
        public PermissionItemCRUDResponse Post(PermissionItemCreateRequest request)
        {
            PermissionItemCRUDResponse response = new PermissionItemCRUDResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    // Looks the pair up first, so posting the same pair twice returns the first Id
                    // instead of adding a second row.
                    var existingPermission = _permissionItemRepository.GetByItemIdAndEmployeeItemId(request.ItemId, request.EmployeeItemId);
                    if (existingPermission == null)
                    {
                        // A new row starts with a status JSON holding a single Created entry.
                        existingPermission = new PermissionItem()
                        {
                            ItemId = request.ItemId,
                            EmployeeItemId = request.EmployeeItemId,
                            Status = GetEntityStatusJson(EntityStatus.Created),
                        };
                        TenantDbContext.RunInTransaction(() =>
                        {
                            // The stored entity returned by Add is assigned back, so the Id read
                            // below comes from the database.
                            existingPermission = _permissionItemRepository.Add(existingPermission);
                        });
                    }
                    // Reached for both a newly added and an already existing relation, and both
                    // report the same success message.
                    response.Id = existingPermission.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resource.ItemRelationCreatedSuccessMessage;
                }
                return response;
            }
            catch (Exception ex)
            {
                // Every public method ends the same way: the exception is logged and its message
                // is appended to the generic error text under status 500.
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Creates every relation in a JSON array. An empty or null array string, or an empty list,
        /// returns without setting any status code.
        /// </summary>
        public PermissionItemCRUDResponse Post(PermissionItemListCreateRequest request)
        {
            PermissionItemCRUDResponse response = new PermissionItemCRUDResponse();
            try
            {
                if (!string.IsNullOrEmpty(request.RelationArray))
                {
                    // Default System.Text.Json options are used, so property names must match
                    // PermissionItemPostDto's casing exactly; malformed JSON throws and ends in
                    // the 500 branch.
                    var relationList = JsonSerializer.Deserialize<List<PermissionItemPostDto>>(request.RelationArray);
                    if (relationList != null && relationList.Any())
                    {
                        bool isValidUpdate = false;
                        string errorMessage = string.Empty;
                        foreach (var relation in relationList)
                        {
                            var itemRelationCreateRequest = new PermissionItemCreateRequest()
                            {
                                ItemId = relation.ItemId,
                                EmployeeItemId = relation.EmployeeItemId,
                                OrgId = request.OrgId,
                                TenantId = request.TenantId,
                            };
                            // Each entry goes through the full single create, with its own
                            // validation and its own transaction, so the entries succeed or fail
                            // independently.
                            PermissionItemCRUDResponse createdItemRelationCreateResponse = Post(itemRelationCreateRequest);
                            if (createdItemRelationCreateResponse.StatusCode != "200")
                            {
                                errorMessage = createdItemRelationCreateResponse.StatusMessage;
                            }
                            if (createdItemRelationCreateResponse.StatusCode == "200")
                            {
                                isValidUpdate = true;
                            }
                        }
                        // The list succeeds if at least one entry returned 200. The saved error
                        // message belongs to the last failing entry and is reported only when none
                        // succeeded. Example: with three entries where the second fails, the
                        // result is 200 and the success message.
                        if (isValidUpdate)
                        {
                            response.StatusMessage = Resource.ItemRelationCreatedSuccessMessage;
                            response.StatusCode = "200";
                        }
                        else
                        {
                            response.StatusMessage = errorMessage;
                            response.StatusCode = "500";
                        }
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

        /// <summary>
        /// Soft-deletes every relation named by RelationId in a JSON array, going through the
        /// single delete for each one.
        /// </summary>
        public PermissionItemCRUDResponse Delete(PermissionItemDeleteListRequest request)
        {
            PermissionItemCRUDResponse response = new PermissionItemCRUDResponse();
            try
            {
                if (!string.IsNullOrEmpty(request.RelationArray))
                {
                    var relationList = JsonSerializer.Deserialize<List<PermissionItemPostDto>>(request.RelationArray);
                    if (relationList != null && relationList.Any())
                    {
                        // Unlike the create loop, this flag starts true and any single failure
                        // sets it false. The whole response becomes 500 with the last failure's
                        // message, while entries deleted in earlier iterations stay deleted.
                        bool isValidUpdate = true;
                        string errorMessage = string.Empty;
                        foreach (var relation in relationList)
                        {
                            var relationId = relation.RelationId;
                            // Entries without a positive RelationId are skipped and count as
                            // neither success nor failure, so an array made only of such entries
                            // yields 200.
                            if (relationId > 0)
                            {
                                var itemRelationDeleteRequest = new PermissionItemDeleteRequest()
                                {
                                    Id = relationId,
                                    OrgId = request.OrgId,
                                    TenantId = request.TenantId,
                                };
                                PermissionItemCRUDResponse createdItemRelationDeleteResponse = Delete(itemRelationDeleteRequest);
                                if (createdItemRelationDeleteResponse.StatusCode != "200")
                                {
                                    isValidUpdate = false;
                                    errorMessage = createdItemRelationDeleteResponse.StatusMessage;
                                }
                            }
                        }
                        if (isValidUpdate)
                        {
                            response.StatusMessage = Resource.ItemRelationDeletedSuccessMessage;
                            response.StatusCode = "200";
                        }
                        else
                        {
                            response.StatusMessage = errorMessage;
                            response.StatusCode = "500";
                        }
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

        /// <summary>
        /// Soft-deletes one relation by Id, returning 400 when the Id is invalid, missing or
        /// already deleted.
        /// </summary>
        public PermissionItemCRUDResponse Delete(PermissionItemDeleteRequest request)
        {
            PermissionItemCRUDResponse response = new PermissionItemCRUDResponse();
            try
            {
                if (ValidateDeletRequest(request, response))
                {
                    // The row is read again here after validation has already confirmed that it
                    // exists and is not deleted.
                    PermissionItem itemRelation = _permissionItemRepository.GetById(request.Id);
                    if (itemRelation != null)
                    {
                        // Guards against adding a second Deleted entry to a status list that
                        // already has one.
                        var status = GetDtoListObject<StatusDto>(itemRelation.Status).Any(s => s.Status.Equals((int)EntityStatus.Deleted));
                        if (!status)
                        {
                            // The row is updated with a status JSON built from Deleted and the
                            // previous Status, and is never removed.
                            TenantDbContext.RunInTransaction(() =>
                            {
                                // Set Entity Status as Delete.
                                itemRelation.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, itemRelation.Status);

                                _permissionItemRepository.Update(itemRelation);
                            });
                        }
                    }
                    // Echoes the requested Id back, since the row keeps its Id after a soft
                    // delete.
                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resource.ItemRelationDeletedSuccessMessage;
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
        /// Lists all permissions for one item after confirming that the item exists and is not
        /// deleted.
        /// </summary>
        public PermissionItemResponse Get(PermissionItemByItemIdRequest request)
        {
            PermissionItemResponse response = new PermissionItemResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    var permissions = _permissionItemRepository.GetByItemId(request.ItemId).ToList();
                    response.PermissionList = MapPermissions(permissions);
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
        /// Lists the permissions of one employee item; the request's ItemId is passed as the
        /// employee item id.
        /// </summary>
        public PermissionItemResponse Get(PermissionItemByEmployeeItemIdRequest request)
        {
            PermissionItemResponse response = new PermissionItemResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    var permissions = _permissionItemRepository.GetByEmployeeItemId(request.ItemId).ToList();
                    response.PermissionList = MapPermissions(permissions);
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
        /// Lists an employee item's permissions for a meta item, together with the meta items
        /// returned by GetCloneMetaItemOfActualMetaItem.
        /// </summary>
        public PermissionItemResponse Get(PermissionItemByEmployeeAndMetaItemIdRequest request)
        {
            PermissionItemResponse response = new PermissionItemResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    var metaItemIdList = _metaItemRepository.GetCloneMetaItemOfActualMetaItem(request.MetaItemId);
                    // The requested meta id always comes first. Example: MetaItemId 5 with
                    // returned meta items 8 and 9 queries permissions for the list [5, 8, 9].
                    var metaItemIds = new List<int>() { request.MetaItemId };
                    if (metaItemIdList.Any())
                    {
                        metaItemIds.AddRange(metaItemIdList.Select(obj => obj.Id));
                    }
                    var permissions = _permissionItemRepository.GetByEmployeeAndMetaItemIds(request.ItemId, metaItemIds).ToList();
                    response.PermissionList = MapPermissions(permissions);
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
        /// Returns false and leaves every repository null when there is no tenant database; the
        /// constructor ignores the returned value.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
            {
                return false;
            }
            _permissionItemRepository = new PermissionItemRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            return true;
        }

        /// <summary>
        /// Rejects the create request as invalid only when both ids are zero or negative. After
        /// that, each id must still resolve to a non-deleted row.
        /// </summary>
        private bool ValidateRequest(PermissionItemCreateRequest request, PermissionItemCRUDResponse response)
        {
            response.StatusCode = "400";

            if (request.ItemId <= 0 && request.EmployeeItemId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            // Both ids are looked up through the same item repository, so the employee side must
            // also be an existing, non-deleted item.
            var item = _itemRepository.GetById(request.ItemId);
            if (item == null || GetDtoListObject<StatusDto>(item.Status).Any(obj => obj.Status == (int)EntityStatus.Deleted))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }

            var employeeItem = _itemRepository.GetById(request.EmployeeItemId);
            if (employeeItem == null || GetDtoListObject<StatusDto>(employeeItem.Status).Any(obj => obj.Status == (int)EntityStatus.Deleted))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }

            // Clearing the preset 400 code marks success, and the caller then sets 200; on failure
            // the 400 code and message stay on the response.
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Requires a positive Id naming a relation that exists and is not yet marked Deleted.
        /// </summary>
        private bool ValidateDeletRequest(PermissionItemDeleteRequest request, PermissionItemCRUDResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            var entity = _permissionItemRepository.GetById(request.Id);
            if (entity == null || GetDtoListObject<StatusDto>(entity.Status).Any(obj => obj.Status == (int)EntityStatus.Deleted))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.ItemRelation);
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Requires a positive item id that resolves to a non-deleted item.
        /// </summary>
        private bool ValidateRequest(PermissionItemByItemIdRequest request, PermissionItemResponse response)
        {
            response.StatusCode = "400";
            if (request.ItemId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            var item = _itemRepository.GetById(request.ItemId);
            if (item == null || GetDtoListObject<StatusDto>(item.Status).Any(obj => obj.Status == (int)EntityStatus.Deleted))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Same checks as the item-id validator, applied to the employee item id carried in ItemId.
        /// </summary>
        private bool ValidateRequest(PermissionItemByEmployeeItemIdRequest request, PermissionItemResponse response)
        {
            response.StatusCode = "400";
            if (request.ItemId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            var item = _itemRepository.GetById(request.ItemId);
            if (item == null || GetDtoListObject<StatusDto>(item.Status).Any(obj => obj.Status == (int)EntityStatus.Deleted))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Both ids must be positive, and each must resolve to a non-deleted item and a non-deleted
        /// meta item respectively.
        /// </summary>
        private bool ValidateRequest(PermissionItemByEmployeeAndMetaItemIdRequest request, PermissionItemResponse response)
        {
            response.StatusCode = "400";
            if (request.ItemId <= 0 || request.MetaItemId <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            var item = _itemRepository.GetById(request.ItemId);
            if (item == null || GetDtoListObject<StatusDto>(item.Status).Any(obj => obj.Status == (int)EntityStatus.Deleted))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }

            var metaItem = _metaItemRepository.GetById(request.MetaItemId);
            if (metaItem == null || GetDtoListObject<StatusDto>(metaItem.Status).Any(obj => obj.Status == (int)EntityStatus.Deleted))
            {
                // The label here is a literal string, not a SystemMetaItems value.
                response.StatusMessage = string.Format(Resource.RecordNotFound, "MetaItem");
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Flattens each relation with the names of both linked items. A null Item or EmployeeItem
        /// throws here, and the calling method's catch turns that into a 500.
        /// </summary>
        private List<PermissionItemDto> MapPermissions(List<PermissionItem> permissions)
        {
            var permissionList = new List<PermissionItemDto>();
            foreach (var permission in permissions)
            {
                permissionList.Add(new PermissionItemDto()
                {
                    Id = permission.Id,
                    ItemId = permission.ItemId,
                    ItemName = permission.Item.Name,
                    EmployeeItemId = permission.EmployeeItemId,
                    EmployeeItemName = permission.EmployeeItem.Name
                });
            }
            return permissionList;
        }
    }
}
