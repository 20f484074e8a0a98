/*
 * Creates links between items and meta items, soft-deletes them, and lists them by either side.
 * Each Post, Delete and Get catches exceptions, logs them and reports "500" in its response
 * instead of throwing. All work goes through the four repositories built in the constructor over
 * the shared TenantDbContext, and writes run inside TenantDbContext.RunInTransaction. The list
 * overloads of Post and Delete parse a JSON RelationArray and call the single-item overloads once
 * per entry, folding the results into one response. Private validators mark the response "400"
 * with a message, or clear the code on success so the public method can set "200". Deletion
 * appends a Deleted entry to the row's Status JSON rather than removing the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.PermissionMetaItemActions
{
    /// <summary>
    /// Uses TenantDbContext and Logger from AbstractAction; the MongoDatabase argument is only
    /// handed to the base constructor.
    /// </summary>
    public class PermissionMetaItemAction : AbstractAction
    {
        /// <summary>
        /// All four are created together in InitializeRepositories over the same TenantDbContext,
        /// and they stay null if that context is null.
        /// </summary>
        private PermissionMetaItemRepository _permissionMetaItemRepository;
        private ItemRepository _itemRepository;
        private MetaItemRepository _metaItemRepository;
        private MetaItemWordRepository _metaItemWordRepository;
        public PermissionMetaItemAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            // The boolean result is ignored, so a null TenantDbContext leaves every repository
            // null; later calls then throw, and each method's catch turns that into a "500"
            // response.
            InitializeRepositories();
        }

        /// <summary>
        /// Creates one item–meta-item link, or returns the Id of the link already stored for the
        /// same pair, so repeating the call does not insert a duplicate.
        /// </summary>
        public PermissionMetaItemCRUDResponse Post(PermissionItemMetaItemCreateRequest request)
        {
            PermissionMetaItemCRUDResponse response = new PermissionMetaItemCRUDResponse();
            try
            {
                // On failure the validator has already set "400" and a message, so the response is
                // returned unchanged.
                if (ValidateRequest(request, response))
                {
                    // Validation checked request.MetaItemId itself, but the link is looked up and
                    // stored under the id returned by GetActualMetaItemIdFromCloneMetaItemId.
                    var metaItemId = _metaItemRepository.GetActualMetaItemIdFromCloneMetaItemId(request.MetaItemId);
                    PermissionMetaItem existingPermission = _permissionMetaItemRepository.GetByItemIdAndMetaItemId(request.ItemId, metaItemId);
                    if (existingPermission == null)
                    {
                        // Status holds a JSON list of status entries; it starts with Created, and
                        // Delete later appends Deleted.
                        existingPermission = new PermissionMetaItem
                        {
                            ItemId = request.ItemId,
                            MetaItemId = metaItemId,
                            Status = GetEntityStatusJson(EntityStatus.Created)
                        };
                        // Only a new link is written, inside a transaction; the entity returned by
                        // Add replaces the local one so that response.Id carries the stored Id.
                        TenantDbContext.RunInTransaction(() =>
                        {
                            existingPermission = _permissionMetaItemRepository.Add(existingPermission);
                        });
                    }
                    // Reached for both a new and an existing link, so the caller gets the same
                    // success message either way.
                    response.Id = existingPermission.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.ItemRelationCreatedSuccessMessage;
                }
            }
            catch (Exception ex)
            {
                // The returned message is the resource error prefix followed by the exception
                // text; every catch below follows the same pattern.
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Bulk create: each entry's ItemId and MetaItemId go through the single-item Post together
        /// with the batch's OrgId and TenantId.
        /// </summary>
        public PermissionMetaItemCRUDResponse Post(PermissionItemMetaItemListCreateRequest request)
        {
            PermissionMetaItemCRUDResponse finalresponse = new PermissionMetaItemCRUDResponse();
            try
            {
                // A null or empty RelationArray, or an array with no entries, skips all work and
                // returns a response on which no status code is set here.
                if (!string.IsNullOrEmpty(request.RelationArray))
                {
                    // With default options System.Text.Json matches property names
                    // case-sensitively, so the JSON keys must read ItemId and MetaItemId;
                    // malformed JSON throws and ends in the catch as "500".
                    List<PermissionMetaItemPostDto> permissionMetaItemPostDto = JsonSerializer.Deserialize<List<PermissionMetaItemPostDto>>(request.RelationArray);
                    if (permissionMetaItemPostDto != null && permissionMetaItemPostDto.Any())
                    {
                        // The batch succeeds if at least one entry succeeds. For entries A fails,
                        // B succeeds, C fails, the result is "200" with the success message and
                        // both failure messages are dropped. Only when every entry fails is "500"
                        // returned, carrying the last failure's message.
                        bool isAny200 = false;
                        string errorMessage = string.Empty;
                        foreach (var item in permissionMetaItemPostDto)
                        {
                            PermissionItemMetaItemCreateRequest addRequest = new PermissionItemMetaItemCreateRequest
                            {
                                ItemId = item.ItemId,
                                MetaItemId = item.MetaItemId,
                                OrgId = request.OrgId,
                                TenantId = request.TenantId
                            };
                            // Each entry is written by its own RunInTransaction call, and this
                            // loop opens no enclosing transaction.
                            PermissionMetaItemCRUDResponse response = Post(addRequest);
                            if (response.StatusCode != "200")
                            {
                                errorMessage = response.StatusMessage;
                            }
                            if (response.StatusCode == "200")
                            {
                                isAny200 = true;
                            }
                        }
                        if (isAny200)
                        {
                            finalresponse.StatusMessage = Resources.Resources.Resource.ItemRelationCreatedSuccessMessage;
                            finalresponse.StatusCode = "200";
                        }
                        else
                        {
                            finalresponse.StatusMessage = errorMessage;
                            finalresponse.StatusCode = "500";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                finalresponse.StatusCode = "500";
                finalresponse.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return finalresponse;
        }


        /// <summary>
        /// Bulk soft-delete: only each entry's RelationId is read and passed to the single-item
        /// Delete.
        /// </summary>
        public PermissionMetaItemCRUDResponse Delete(PermissionItemMetaItemDeleteListRequest request)
        {
            PermissionMetaItemCRUDResponse finalresponse = new PermissionMetaItemCRUDResponse();
            try
            {
                if (!string.IsNullOrEmpty(request.RelationArray))
                {
                    List<PermissionMetaItemPostDto> permissionMetaItemPostDto = JsonSerializer.Deserialize<List<PermissionMetaItemPostDto>>(request.RelationArray);
                    if (permissionMetaItemPostDto != null && permissionMetaItemPostDto.Any())
                    {
                        // Unlike bulk create, this flag starts true and any failed entry flips it,
                        // so "200" means no attempted delete failed; the message kept is the last
                        // failure's.
                        bool isAny200 = true;
                        string errorMessage = string.Empty;
                        foreach (var item in permissionMetaItemPostDto)
                        {
                            var relationId = item.RelationId;
                            // Entries with a RelationId of zero or less are skipped without
                            // affecting the result, so an array holding only such entries still
                            // returns "200".
                            if (relationId > 0)
                            {
                                PermissionItemMetaItemDeleteRequest deleteRequest = new PermissionItemMetaItemDeleteRequest
                                {
                                    Id = relationId,
                                    OrgId = request.OrgId,
                                    TenantId = request.TenantId
                                };
                                PermissionMetaItemCRUDResponse response = Delete(deleteRequest);
                                if (response.StatusCode != "200")
                                {
                                    isAny200 = false;
                                    errorMessage = response.StatusMessage;
                                }
                            }
                        }
                        if (isAny200)
                        {
                            finalresponse.StatusMessage = Resources.Resources.Resource.ItemRelationDeletedSuccessMessage;
                            finalresponse.StatusCode = "200";
                        }
                        else
                        {
                            finalresponse.StatusMessage = errorMessage;
                            finalresponse.StatusCode = "500";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                finalresponse.StatusCode = "500";
                finalresponse.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return finalresponse;
        }

        /// <summary>
        /// Soft-deletes one link by appending a Deleted entry to its Status JSON; the row itself
        /// stays stored.
        /// </summary>
        public PermissionMetaItemCRUDResponse Delete(PermissionItemMetaItemDeleteRequest request)
        {
            PermissionMetaItemCRUDResponse response = new PermissionMetaItemCRUDResponse();
            try
            {
                // Validation rejects a non-positive Id and any link whose Status already contains
                // Deleted, so deleting the same Id twice gives "400" not-found the second time,
                // not "200".
                if (ValidateDeletRequest(request, response))
                {
                    var itemRelation = _permissionMetaItemRepository.GetById(request.Id);
                    if (itemRelation != null)
                    {
                        // A link counts as deleted if any Status entry equals
                        // EntityStatus.Deleted; this check keeps a second Deleted entry from being
                        // appended.
                        bool isPreviouslyDeleted = GetDtoListObject<StatusDto>(itemRelation.Status).Any(s => s.Status.Equals(Convert.ToInt32(TestSyncLibrary.Common.Enums.EntityStatus.Deleted)));
                        if (!isPreviouslyDeleted)
                        {
                            TenantDbContext.RunInTransaction(() =>
                            {
                                // The status change and the Update run together inside the
                                // transaction.
                                itemRelation.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, itemRelation.Status);
                                _permissionMetaItemRepository.Update(itemRelation);
                            });
                        }
                    }
                    // Echoes the requested Id; the updated row is not read back.
                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.ItemRelationDeletedSuccessMessage;
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Lists the links of one item. Validation rejects an ItemId of zero or less, and an item
        /// that is missing or has a Deleted status.
        /// </summary>
        public PermissionMetaItemResponse Get(PermissionItemMetaItemByItemIdRequest request)
        {
            PermissionMetaItemResponse response = new PermissionMetaItemResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    var permBuilder = _permissionMetaItemRepository.GetByItemId(request.ItemId);
                    // Materializes the repository result, since MapPermissions takes a List.
                    var permissions = permBuilder.ToList();
                    response.PermissionList = MapPermissions(permissions);
                    // On success only the code is set; StatusMessage is left as it was.
                    response.StatusCode = "200";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Validation checks request.MetaItemId as given, while the query uses the id returned by
        /// GetActualMetaItemIdFromCloneMetaItemId.
        /// </summary>
        public PermissionMetaItemResponse Get(PermissionItemMetaItemByMetaItemIdRequest request)
        {
            PermissionMetaItemResponse response = new PermissionMetaItemResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    var metaItemId = _metaItemRepository.GetActualMetaItemIdFromCloneMetaItemId(request.MetaItemId);
                    var permBuilder = _permissionMetaItemRepository.GetByMetaItemId(metaItemId);
                    var permissions = permBuilder.ToList();
                    response.PermissionList = MapPermissions(permissions);
                    response.StatusCode = "200";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
            {
                return false;
            }
            _permissionMetaItemRepository = new PermissionMetaItemRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _metaItemWordRepository = new MetaItemWordRepository(TenantDbContext);
            return true;
        }

        /// <summary>
        /// The early "400" fires only when both ids are zero or less; if only one is, that id goes
        /// on to the lookups below.
        /// </summary>
        private bool ValidateRequest(PermissionItemMetaItemCreateRequest request, PermissionMetaItemCRUDResponse response)
        {
            // Every validator sets "400" first so that each early return carries it, then resets
            // the code to null on success so the caller can set its own.
            response.StatusCode = "400";
            if (request.ItemId <= 0 && request.MetaItemId <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            MetaItem metaItem = _metaItemRepository.GetById(request.MetaItemId);
            // A record counts as absent when it is missing or any of its Status entries is
            // Deleted; the same test appears in each validator.
            if (metaItem == null || GetDtoListObject<StatusDto>(metaItem.Status).Any(obj => obj.Status == Convert.ToInt32(EntityStatus.Deleted)))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "MetaItem");
                return false;
            }
            Item item = _itemRepository.GetById(request.ItemId);
            if (item == null || GetDtoListObject<StatusDto>(item.Status).Any(obj => obj.Status == Convert.ToInt32(EntityStatus.Deleted)))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        private bool ValidateRequest(PermissionItemMetaItemByItemIdRequest request, PermissionMetaItemResponse response)
        {
            response.StatusCode = "400";
            if (request.ItemId <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            Item item = _itemRepository.GetById(request.ItemId);
            if (item == null || GetDtoListObject<StatusDto>(item.Status).Any(obj => obj.Status == Convert.ToInt32(EntityStatus.Deleted)))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.Item);
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        private bool ValidateRequest(PermissionItemMetaItemByMetaItemIdRequest request, PermissionMetaItemResponse response)
        {
            response.StatusCode = "400";
            if (request.MetaItemId <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            MetaItem metaItem = _metaItemRepository.GetById(request.MetaItemId);
            if (metaItem == null || GetDtoListObject<StatusDto>(metaItem.Status).Any(obj => obj.Status == Convert.ToInt32(EntityStatus.Deleted)))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "MetaItem");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        private bool ValidateDeletRequest(PermissionItemMetaItemDeleteRequest request, PermissionMetaItemCRUDResponse response)
        {
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }
            var permission = _permissionMetaItemRepository.GetById(request.Id);
            if (permission == null || GetDtoListObject<StatusDto>(permission.Status).Any(obj => obj.Status == Convert.ToInt32(EntityStatus.Deleted)))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.ItemRelation);
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Builds one DTO per link, in the order the repository returned them. ItemName reads
        /// relationship.Item, so the query must load Item, or a NullReferenceException reaches the
        /// caller's catch as "500". MetaItemName costs one word lookup per link.
        /// </summary>
        private List<PermissionMetaItemDto> MapPermissions(List<PermissionMetaItem> permissions)
        {
            List<PermissionMetaItemDto> permissionMetaItemDtos = new List<PermissionMetaItemDto>();
            foreach (var relationship in permissions)
            {
                permissionMetaItemDtos.Add(new PermissionMetaItemDto
                {
                    Id = relationship.Id,
                    ItemId = relationship.ItemId,
                    ItemName = relationship.Item.Name,
                    MetaItemId = relationship.MetaItemId,
                    MetaItemName = GetMetaItemName(relationship.MetaItemId, WordPurpose.Name),
                });
            }
            return permissionMetaItemDtos;
        }

        /// <summary>
        /// Returns the Value of the first word row for the meta item whose WordPurpose equals the
        /// enum's integer value and whose Status holds no Deleted entry. It returns an empty string
        /// when there is no such row or the row has no Word. Unlike the request methods, it does
        /// not catch exceptions.
        /// </summary>
        public string GetMetaItemName(int metaItemId, WordPurpose wordPurpose)
        {
            string metaItemName = string.Empty;
            var metaItem = _metaItemWordRepository.GetByMetaItemId_WithWord(metaItemId).Where(obj => obj.WordPurpose == Convert.ToInt32(wordPurpose)
             && !GetDtoListObject<StatusDto>(obj.Status).Any(w => w.Status.Equals(Convert.ToInt32(TestSyncLibrary.Common.Enums.EntityStatus.Deleted)))).FirstOrDefault();
            if (metaItem != null && metaItem.Word != null)
                metaItemName = metaItem.Word.Value;
            return metaItemName;
        }
    }
}
