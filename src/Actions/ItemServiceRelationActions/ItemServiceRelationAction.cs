/*
 * Builds two tree-shaped responses from the tenant database around items and their item-service
 * relations. The first Get takes an item, climbs each of its relations through parent relations to
 * a root, and keeps only roots whose service item sits under a WebserviceType meta-item. It then
 * fills each kept branch downward through child relations, with optional document-set content-type
 * branches. The second Get builds a column preview for an item: it finds its content type
 * management and column management relations, completes and stores category sequences, and groups
 * columns under category nodes ordered by sequence. Several instance fields carry state from Get
 * into the recursive helpers, so the helpers depend on Get having set them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.ItemServiceRelationActions
{
	/// <summary>
	/// Item-service relation action. The helpers read and write the flag, id and list fields below
	/// as shared state while a request is processed. Repositories come from InitializeRepositories,
	/// which the constructor calls.
	/// </summary>
	public class ItemServiceRelationAction : AbstractAction
	{
		private ItemRepository _itemRepository;
		private ItemServiceRelationRepository _itemServiceRelationRepository;
		private MetaItemAction metaitemAction;
		/// <summary>
		/// Reset to false for every relation in the first Get and set when the relation's service
		/// is named ContentType For List or ContentType For Library. FindRootItemServiceRelation
		/// reads it to decide whether a Site or SiteCollection Management ancestor must be related
		/// to the item.
		/// </summary>
		bool bApplyContentType = false;
		private ItemRelationRepository _itemRelationRepository;
		/// <summary>
		/// Item id of the last Site or SiteCollection Management relation met in Get or
		/// FindRootItemServiceRelation. While it is greater than 0, FindChildItemServiceRelation
		/// only keeps list and library content-type children that are linked to this site item.
		/// </summary>
		private int iSiteItemId = 0;
		/// <summary>
		/// Service ids of ContentType Management relations seen so far, kept free of duplicates by
		/// Contains checks. No method in this class clears it, so ids gathered by earlier calls on
		/// the same instance stay in it.
		/// </summary>
		private List<int> iContentTypeMgmtIds = new List<int>();
		/// <summary>
		/// Set when a document-set relation passes the filter in Get. It is cleared only after
		/// FindDocumentContentType has run for such a relation.
		/// </summary>
		bool bContentTypeAsStartPoint = false;
		/// <summary>
		/// Every relation that got past the document-set filter in Get's loop. Later document-set
		/// relations search it for a content type management relation with the same item and parent
		/// relation.
		/// </summary>
		private List<ItemServiceRelation> contentTypeList = new List<ItemServiceRelation>();
		private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
		private AppExportLogRepository _appExportLogRepository;
		private ItemWordRepository _itemWordRepository;
		private MetaItemRepository _metaItemRepository;
		private MetaItemPropertyWordRepository _metaItemPropertyWordRepository;
		private MetaItemPropertyRepository _metaItemPropertyRepository;
		private PropertyCategorySequenceRepository _propertyCategorySequenceRepository;
		private Actions.ItemRelationPropertyActions.ItemRelationPropertyAction itemRelationPropertyAction;
		/// <summary>
		/// Copied from the request in the first Get. When non-empty, FindRootItemServiceRelation
		/// hides WebApplication Management roots exported under an application id that is not in
		/// this list.
		/// </summary>
		List<int> ApplicationIds = new List<int>();

		/// <summary>
		/// The return value of InitializeRepositories is not checked. With a null TenantDbContext
		/// every repository stays null, and the first repository call in Get throws, which its
		/// catch turns into a 500 response.
		/// </summary>
		public ItemServiceRelationAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase)
		: base(TenantDbContext, MongoDatabase)
		{
			InitializeRepositories();
		}

		/// <summary>
		/// Returns the relations of the requested item as trees. Each tree starts at the top
		/// relation reached by following ParentItemServiceId upward and is filled downward with
		/// child relations. Only trees whose root service item has a parent of the WebserviceType
		/// meta-item are returned.
		/// </summary>
		public ItemServiceRelationListResponse Get(ItemServiceRelationListRequest request)
		{
			ItemServiceRelationListResponse response = new ItemServiceRelationListResponse();
			try
			{
				if (ValidateRequest(request, response))
				{
					// Stored on the instance so that FindRootItemServiceRelation can filter
					// WebApplication roots without taking it as a parameter.
					ApplicationIds = request.ApplicationIds;
					int iWebMethodTypeId = 0;
					// If no WebserviceType meta-item exists, iWebMethodTypeId stays 0. The root
					// check below then rejects every relation, and the response is 200 with an
					// empty list.
					MetaItemDto metaItemDto = metaitemAction.GetMetaItemByType("WebserviceType", 1)
						.FirstOrDefault();
					if (metaItemDto != null)
					{
						iWebMethodTypeId = metaItemDto.Id;
						int iWebMethodGroupMetaItemInstanceTypeId = metaitemAction.Get(new MetaItemIdByNameRequest { Name = "WebMethodGroup", OrgId = 1 }).MetaItemId;
					}
					IEnumerable<ItemServiceRelation> listItemServiceRelation = _itemServiceRelationRepository.GetItemServiceRelationsByItemId(request.Id);
					bool isItemValidated;
					bool isItemModified = false;
					string oldValidatedName = string.Empty;
					// The requested item's name and validation state are read once and shared by
					// every relation DTO built for it in the loop.
					string itemName = GetItemName(request.Id, out isItemValidated, out oldValidatedName);
					List<ItemServiceRelationDto> ItemServicesList = new List<ItemServiceRelationDto>();
					foreach (var itemServiceRelation in listItemServiceRelation)
					{
						string serviceName = GetItemName(itemServiceRelation.ServiceId);
						// Reset on every pass so a content-type flag from the previous relation
						// cannot affect this relation's root search.
						bApplyContentType = false;
						// All service-name checks in this class call string.Compare with
						// ignoreCase true, so differences in letter case do not matter.
						if (string.Compare(serviceName, "ContentType For List", true) == 0
							|| string.Compare(serviceName, "ContentType For Library", true) == 0)
						{
							bApplyContentType = true;
						}
						else if (string.Compare(serviceName, "Site Management", true) == 0
							|| string.Compare(serviceName, "SiteCollection Management", true) == 0)
						{
							iSiteItemId = itemServiceRelation.ItemId;
						}
						if (string.Compare(serviceName, "ContentType Management", true) == 0
							|| string.Compare(serviceName, "ContentType Management sitecollectie", true) == 0)
						{
							if (!iContentTypeMgmtIds.Contains(itemServiceRelation.ServiceId))
							{
								iContentTypeMgmtIds.Add(itemServiceRelation.ServiceId);
							}
						}
						// A document-set relation is dropped unless the request asks for
						// DocumentCTHierarchy and an earlier relation in this loop has a content
						// type management service, the same item and the same parent relation.
						// Because of this, the matching management relation must be enumerated
						// first. A dropped relation is also kept out of contentTypeList.
						if (string.Compare(serviceName, "ContentType for DocumentSets", true) == 0)
						{
							if (!request.DocumentCTHierarchy || !contentTypeList.Any(obj => iContentTypeMgmtIds.Contains(obj.ServiceId)
							&& obj.ItemId == itemServiceRelation.ItemId
							&& obj.ParentItemServiceId == itemServiceRelation.ParentItemServiceId))
							{
								continue;
							}
							bContentTypeAsStartPoint = true;
						}
						// A relation counts as deleted when any entry in its status list has the
						// Deleted status, even if later entries have other statuses.
						bool IsDeleted = GetDtoListObject<StatusDto>(itemServiceRelation.Status).Any(w => w.Status.Equals((int)EntityStatus.Deleted));
						ItemServiceRelationDto itemServiceDto = new ItemServiceRelationDto
						{
							Id = itemServiceRelation.Id,
							IsValidated = isItemValidated,
							ItemId = request.Id,
							ItemName = itemName,
							ServiceId = itemServiceRelation.ServiceId,
							ServiceName = serviceName,
							IsDeleted = IsDeleted,
							IsModified = isItemModified,
							oldValidatedName = oldValidatedName
						};
						ItemServiceRelationDto rootItemServiceRelation = null;

						ItemServiceRelationDto parentItemServiceRelationDto = null;
						// For a child relation, FindRootItemServiceRelation builds a fresh chain
						// of parent DTOs up to the root. This DTO is hung under its direct parent
						// only when a parent was found and the chain passed its site checks.
						// Otherwise the relation itself becomes the root candidate.
						if (itemServiceRelation.ParentItemServiceId.HasValue)
						{
							bool validated = FindRootItemServiceRelation(itemServiceRelation, out rootItemServiceRelation, out parentItemServiceRelationDto, itemServiceRelation.ItemId);
							if (parentItemServiceRelationDto != null && validated)
							{
								// Rename detection for exported relations. It runs only when the
								// item has no pending old validated name and it has more than one
								// validated Name word. The repository's last Name word must itself
								// be validated, and its first Validated date must be later than
								// the date of the export log status entry with the highest status
								// value.
								if (itemServiceRelation.IsExported
									&& string.IsNullOrEmpty(oldValidatedName))
								{
									List<ItemWord> oldallItemWords = _itemWordRepository.GetItemWordWithWordByItemAndPurpose(new List<int> { request.Id }, (int)WordPurpose.Name).ToList();
									List<ItemWord> allItemWords = oldallItemWords.Where(obj => GetDtoListObject<StatusDto>(obj.Status)
										.Any(w => w.Status.Equals((int)WordStatus.Validated))).ToList();
									if (oldallItemWords != null && allItemWords.Count > 1)
									{
										ItemWord itemWordActive = oldallItemWords.LastOrDefault();
										ApplicationExportLog exportlog = _appExportLogRepository.GetChildExportLog(request.Id, itemServiceRelation.ServiceId, parentItemServiceRelationDto.ItemId).FirstOrDefault();
										if (itemWordActive != null && exportlog != null)
										{
											if (GetDtoListObject<StatusDto>(itemWordActive.Status).Any(w => w.Status.Equals((int)WordStatus.Validated)))
											{
												// Export log statuses are ordered by their Status
												// value, not by date. The entry with the highest
												// status value supplies the export date.
												System.Object obj = GetDtoListObject<StatusDto>(exportlog.Status).OrderBy(obj => obj.Status).LastOrDefault();
												if (itemWordActive != null && obj != null)
												{
													if (UtilConvert.ToDateTime((GetDtoListObject<StatusDto>(itemWordActive.Status)
														.Where(w => w.Status.Equals((int)WordStatus.Validated))).FirstOrDefault().Date) > UtilConvert.ToDateTime(((StatusDto)obj).Date))
													{
														itemServiceDto.IsModified = true;
														// Takes the second-newest validated word by Id. For
														// validated word Ids 5, 9 and 12, the descending
														// order gives 12, 9, 5, Take(2) keeps 12 and 9, and
														// Skip(1) leaves word 9. That word's value becomes
														// the previous name.
														itemServiceDto.oldValidatedName = allItemWords.OrderByDescending(s => s.Id).Take(2).Skip(1).FirstOrDefault().Word.Value;
														if (!string.IsNullOrEmpty(itemServiceDto.oldValidatedName))
														{
															itemServiceDto.oldValidatedName = itemServiceDto.oldValidatedName + " (" + Resource.Previous_word_value + ")";
														}
													}
												}
											}
										}
									}
								}
								// The parent DTO was newly built by FindRootItemServiceRelation,
								// so the root now holds the whole chain down to this relation.
								parentItemServiceRelationDto.Children.Add(itemServiceDto);
							}
							else
							{
								rootItemServiceRelation = itemServiceDto;
							}
						}
						else
						{
							rootItemServiceRelation = itemServiceDto;
						}
						// Added only after the document-set filter, so later document-set
						// relations in this loop can find it.
						contentTypeList.Add(itemServiceRelation);
						bool bAddChildItemServiceRelation = false;
						if (rootItemServiceRelation != null)
						{
							// The root is kept only if its service item's parent item is of the
							// WebserviceType meta-item. Otherwise the relation adds nothing to the
							// response, and its children are not loaded.
							Item ctItem = _itemRepository.GetById(rootItemServiceRelation.ServiceId);
							if (ctItem.ParentId.HasValue)
							{
								Item ctParentItem = _itemRepository.GetById(ctItem.ParentId.Value);
								if (iWebMethodTypeId > 0 && ctParentItem.MetaItemId == iWebMethodTypeId)
								{
									// Different relations of the same item can climb to the same
									// root relation. Matching by Id merges their chains into the
									// existing tree so the root appears only once.
									ItemServiceRelationDto rootItemRelationDto = ItemServicesList.FirstOrDefault(obj => obj.Id == rootItemServiceRelation.Id);
									if (rootItemRelationDto == null)
									{
										ItemServicesList.Add(rootItemServiceRelation);
									}
									else
									{
										MergeRootRelation(rootItemRelationDto, rootItemServiceRelation);
									}
									bAddChildItemServiceRelation = true;
								}
							}
						}
						if (bAddChildItemServiceRelation)
						{
							// Children are loaded under this relation's own DTO, which already
							// sits inside the root tree, so they appear in the response through
							// that tree.
							FindChildItemServiceRelation(itemServiceDto, itemServiceRelation, request.DocumentCTHierarchy);
						}
						if (bContentTypeAsStartPoint)
						{
							// The document-set expansion waits until a content type management
							// relation with the same item and parent is in contentTypeList. Until
							// then the flag stays set and is checked again for the following
							// relations.
							if (itemServiceRelation.ParentItemServiceId.HasValue && contentTypeList.Any(obj => iContentTypeMgmtIds.Contains(obj.ServiceId)
							&& obj.ItemId == itemServiceRelation.ItemId
							&& obj.ParentItemServiceId == itemServiceRelation.ParentItemServiceId))
							{
								// A null parent DTO means no entries are moved out of another
								// node's children here.
								FindDocumentContentType(itemServiceDto, itemServiceRelation, itemServiceRelation.ItemId, null);
								bContentTypeAsStartPoint = false;
							}
						}
					}
					response.ItemServiceRelations = ItemServicesList;
					response.StatusCode = "200";
					response.StatusMessage = Resource.RequestCompletedSuccessfully;
				}
			}
			catch (Exception ex)
			{
				// On any exception, ItemServiceRelations is not assigned, so the caller gets the
				// 500 status and message without a partial tree.
				Logger.Error(ex);
				response.StatusCode = "500";
				response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
			}
			return response;
		}

		/// <summary>
		/// Sorts by ServiceId and then ItemName at every level. Each level is returned as a new
		/// list, and each node's Children is replaced by its sorted copy, so every node needs a
		/// non-null Children list.
		/// </summary>
		private List<ItemServiceRelationDto> SortOverview(List<ItemServiceRelationDto> serviceRelationOverviewItems)
		{
			List<ItemServiceRelationDto> ownSortedlist = serviceRelationOverviewItems.OrderBy(obj => obj.ServiceId).ThenBy(obj => obj.ItemName).ToList();
			foreach (ItemServiceRelationDto ownSortedItem in ownSortedlist)
			{
				ownSortedItem.Children = SortOverview(ownSortedItem.Children);
			}
			return ownSortedlist;
		}
		/// <summary>
		/// Builds a column preview for one item. The root node is the column management relation.
		/// Category nodes sit under it, and column nodes sit under the categories, ordered by
		/// Sequence. Missing category sequences and inherited columns are written to the database
		/// along the way.
		/// </summary>
		public ISRColumnPreviewListResponse Get(SharePointColumnListRequest request)
		{
			ISRColumnPreviewListResponse response = new ISRColumnPreviewListResponse();
			try
			{
				List<ISRColumnPreviewDto> ItemServicesList = new List<ISRColumnPreviewDto>();
				MetaItem metaItemWebMethodGroup = _metaItemRepository.GetMetaItemByName("WebMethodGroup").FirstOrDefault();
				// Relations are fetched with the item id and the WebMethodGroup meta-item id. The
				// code below accepts the item on either the from side or the to side of each
				// relation.
				List<ItemRelation> itemRelations = _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(new List<int> { request.Id }, new List<int> { metaItemWebMethodGroup.Id }).ToList();
				int iDocLibraryId = 0;
				int contentTypeMgmtId = 0;
				// The item-side direction is tried first. If it is not found, the reverse
				// direction is tried. contentTypeMgmtId is always the id on the other side, or 0
				// if neither direction matches.
				ItemRelation itemRelationContentType = itemRelations.Where(obj => obj.FromItemId == request.Id && obj.ToItem != null
							&& string.Compare(obj.ToItem.Name, "contenttype management", true) == 0).FirstOrDefault();
				if (itemRelationContentType == null)
				{
					itemRelationContentType = itemRelations.Where(obj => obj.ToItemId == request.Id && obj.FromItem != null
								&& string.Compare(obj.FromItem.Name, "contenttype management", true) == 0).FirstOrDefault();
					if (itemRelationContentType != null)
					{
						contentTypeMgmtId = itemRelationContentType.FromItemId;
					}
				}
				else
				{
					contentTypeMgmtId = itemRelationContentType.ToItemId;
				}
				// The column management item must be a child of the content type management item
				// found above. With contentTypeMgmtId at 0, only a column management item whose
				// ParentId is 0 can match.
				ItemRelation itemRelationColumnManagement = itemRelations.Where(obj => obj.FromItemId == request.Id && obj.ToItem != null
								&& string.Compare(obj.ToItem.Name, "contenttype column management", true) == 0
								&& obj.ToItem.ParentId == contentTypeMgmtId).FirstOrDefault();
				if (itemRelationColumnManagement == null)
				{
					itemRelationColumnManagement = itemRelations.Where(obj => obj.ToItemId == request.Id && obj.FromItem != null
								&& string.Compare(obj.FromItem.Name, "contenttype column management", true) == 0
								&& obj.FromItem.ParentId == contentTypeMgmtId).FirstOrDefault();
					if (itemRelationColumnManagement != null)
					{
						iDocLibraryId = itemRelationColumnManagement.FromItemId;
					}
				}
				else
				{
					iDocLibraryId = itemRelationColumnManagement.ToItemId;
				}

				// Without a content type management relation, the response is 200 with an empty
				// list.
				if (itemRelationContentType != null)
				{
					int iDefaultParentMetaItemId = 0;
					var metaresponse = itemRelationPropertyAction.Get(new ItemRelationPropertyListRequest { Id = itemRelationContentType.Id, IsItemRelation = false });
					// The parenttype value is the name of the first selected value item, then the
					// first default object item, then empty. Its export log gives the default
					// parent id. If several parenttype properties exist, the last one wins. If
					// none resolves, the id stays 0.
					foreach (var itemRelationProperty in metaresponse.ItemRelationProperties)
					{
						if (itemRelationProperty != null && string.Compare(itemRelationProperty.ItemMetaItemProperty.Name, "parenttype", true) == 0)
						{
							string parentName = itemRelationProperty.PropertyValueItems.Count > 0 ? itemRelationProperty.PropertyValueItems[0].Name :
								itemRelationProperty.ItemMetaItemProperty.DefaultObjectItems.Count > 0 ? itemRelationProperty.ItemMetaItemProperty.DefaultObjectItems[0].Name : string.Empty;
							if (!string.IsNullOrEmpty(parentName))
							{
								iDefaultParentMetaItemId = _appExportLogRepository.GetMetaItemPropertyExportLog(parentName).ToList().Select(obj => obj.ItemIdParent).FirstOrDefault();
							}
						}
					}
					if (iDocLibraryId > 0)
					{
						Item item = _itemRepository.GetById(request.Id);
						// Property columns are later kept only when their property belongs to this
						// meta-item id, which is the cloned meta-item when one is set.
						int DocLibMetaitemid = VerifyAndGetMetaItemId(item.MetaItemId);
						List<PropertyCategorySequence> categorySequence = new List<PropertyCategorySequence>();
						bool isdocLibrary = true;
						//get the sequence from contenttype parent metaitem to include in other, in metaitem
						List<PropertyCategorySequence> listCategorySequence = _propertyCategorySequenceRepository.GetPropertyByMetaItemId(item.MetaItemId).ToList();
						// Sequences saved for this item take priority. If there are none, the
						// sequences saved under the default parent id are used instead, and
						// isdocLibrary becomes false, so new rows are also saved under that id.
						categorySequence = _propertyCategorySequenceRepository.GetPropertyByMetaItemIdAndItemId(item.MetaItemId, request.Id).ToList();
						if (categorySequence.Count == 0)
						{
							categorySequence = _propertyCategorySequenceRepository.GetPropertyByMetaItemIdAndItemId(item.MetaItemId, iDefaultParentMetaItemId).ToList();
							isdocLibrary = false;
						}
						// Categories defined for the meta-item but missing from the chosen
						// sequences are appended after the current maximum and saved. For existing
						// sequences 1, 2 and 4, two missing categories get 5 and 6.
						List<PropertyCategorySequence> list = listCategorySequence.Where(m => !categorySequence.Any(c => c.CategoryId == m.CategoryId)).ToList();
						if (list != null && list.Count > 0)
						{
							int sequence = categorySequence.Count > 0 ? categorySequence.Max(obj => obj.Sequence) + 1 : 1;
							foreach (PropertyCategorySequence propertyCategory in list)
							{
								PropertyCategorySequence newPropertyCategory = new PropertyCategorySequence
								{
									ItemId = isdocLibrary ? request.Id : iDefaultParentMetaItemId,
									Sequence = sequence,
									CategoryId = propertyCategory.CategoryId,
									MetaItemId = propertyCategory.MetaItemId
								};
								categorySequence.Add(newPropertyCategory);
								_propertyCategorySequenceRepository.Add(newPropertyCategory);
								sequence++;
							}
						}

						// With no category sequences the value is 1. Otherwise the
						// value is one past the last category, so the group of custom columns
						// without a category is placed last.
						int maxSequence = categorySequence.Count > 0 ? categorySequence.Max(obj => obj.Sequence) + 1 : 1;
						// The preview root uses the column management relation's id and the column
						// management item as its service.
						ISRColumnPreviewDto itemServicePreviewDto = new ISRColumnPreviewDto
						{
							Id = itemRelationColumnManagement.Id,
							ItemId = request.Id,
							ItemName = item.Name,
							ServiceId = iDocLibraryId,
							ServiceName = "Contenttype column management"
						};
						ItemServicesList.Add(itemServicePreviewDto);
						List<ItemServiceRelation> itemServiceRelations = _itemServiceRelationRepository.GetColumnISRForPreview(request.Id, iDocLibraryId).ToList();
						// Columns marked as inherited come from the nearest ancestor container
						// that has a column management relation.
						List<ItemServiceRelation> documentsetItemServiceRelations = GetParentContentTypesOfDocument(_itemRepository.GetById(request.Id)).Where(x => x.IsInheritedColumn == true).ToList();

						if (documentsetItemServiceRelations != null && documentsetItemServiceRelations.Count > 0)
						{
							foreach (ItemServiceRelation documentSetISR in documentsetItemServiceRelations)
							{
								bool isColumn = false;
								// An inherited column is treated as already present when a column
								// row has the same MetaItemPropertyId or, failing that, the same
								// RelatedItemId.
								if (documentSetISR.MetaItemPropertyId != null && itemServiceRelations.Any(o => o.MetaItemPropertyId == documentSetISR.MetaItemPropertyId))
								{
									isColumn = true;
								}
								else if ((documentSetISR.RelatedItemId != null) && itemServiceRelations.Any(o => o.RelatedItemId == documentSetISR.RelatedItemId))
								{
									isColumn = true;
								}
								if (!isColumn)
								{
									List<PropertyJsonDto> propertyJsonList = new List<PropertyJsonDto>();
									PropertyJsonDto propertyJson = new PropertyJsonDto
									{
										InheritedColumn = true
									};
									propertyJsonList.Add(propertyJson);
									// A missing inherited column is saved as a new Created
									// relation under this item and column management service. Its
									// PropertyJSON marks it as inherited, and it joins the rows
									// processed below.
									ItemServiceRelation itemServiceRelation = _itemServiceRelationRepository.Add(new ItemServiceRelation
									{
										ItemId = request.Id,
										ServiceId = iDocLibraryId,
										Status = GetEntityStatusJson(EntityStatus.Created),
										RelatedItemId = documentSetISR.RelatedItemId,
										MetaItemPropertyId = documentSetISR.MetaItemPropertyId,
										PropertyJSON = GetJsonString(propertyJsonList)
									});
									itemServiceRelations.Add(itemServiceRelation);
								}
							}
						}
						if (itemServiceRelations != null && itemServiceRelations.Count > 0)
						{

							foreach (ItemServiceRelation isrRow in itemServiceRelations)
							{
								// Rows with a positive MetaItemPropertyId are property columns. A
								// row is skipped when its property is missing, belongs to another
								// meta-item, is deleted, or has no Name word.
								if ((isrRow.MetaItemPropertyId != null) && (isrRow.MetaItemPropertyId > 0))
								{
									MetaItemProperty metaItemProperty = _metaItemPropertyRepository.GetById((int)isrRow.MetaItemPropertyId);
									if (metaItemProperty == null
										|| metaItemProperty.MetaItemId != DocLibMetaitemid)
									{
										continue;
									}
									if (GetDtoListObject<StatusDto>(metaItemProperty.Status).Any(obj => obj.Status == (int)EntityStatus.Deleted))
									{
										continue;
									}
									MetaItemPropertyWord metaAllword = _metaItemPropertyWordRepository.GetByMIPId_WithWordAndWordPurpose((int)isrRow.MetaItemPropertyId, (int)WordPurpose.Name);

									if (metaAllword == null)
									{
										continue;
									}
									// Only the first PropertyJSON entry is used. It supplies
									// sequence, hidden flag, inherited flag and category.
									PropertyJsonDto propertyJsonDto = isrRow != null && isrRow.PropertyJSON != null ? GetDtoListObject<PropertyJsonDto>(isrRow.PropertyJSON).FirstOrDefault() : new PropertyJsonDto();
									ISRColumnPreviewDto isrColumnPreview = new ISRColumnPreviewDto
									{
										Id = metaItemProperty.Id,
										ItemId = request.Id,
										ItemName = metaAllword.Word.Value,
										ServiceId = isrRow.ServiceId,
										IsColumn = true,
										Sequence = propertyJsonDto.Sequence,
										IsHidden = propertyJsonDto.IsHiddenColumn,
										IsInherited = propertyJsonDto.InheritedColumn,
									};
									// A category from PropertyJSON overrides the property's own
									// category. The property's CategoryId is used only when the
									// JSON category is 0.
									int iCategoryId = propertyJsonDto.CategoryId;
									if (iCategoryId == 0 && metaItemProperty.CategoryId != null)
									{
										iCategoryId = (int)metaItemProperty.CategoryId;
									}
									if (iCategoryId > 0)
									{
										// The category node's sequence is looked up by
										// metaItemProperty.CategoryId. It is 0 when no sequence
										// row exists for that category.
										int iCategorySequence = (categorySequence.Count > 0 && categorySequence.Any(obj => obj.CategoryId == metaItemProperty.CategoryId)) ? categorySequence.Where(obj => obj.CategoryId == metaItemProperty.CategoryId).FirstOrDefault().Sequence : 0;
										ISRColumnPreviewDto isrCategoryPreview = new ISRColumnPreviewDto
										{
											Id = iCategoryId,
											ItemId = iCategoryId,
											ItemName = _itemRepository.GetById(iCategoryId).Name,
											ServiceId = isrRow.ServiceId,
											IsCategory = true,
											Sequence = iCategorySequence
										};
										// If the category node already exists under the root, the
										// column joins it and that node's children are re-sorted.
										// Otherwise the new node is added and the root's children
										// are re-sorted by Sequence.
										ISRColumnPreviewDto isrCategory = itemServicePreviewDto.Children.Where(obj => obj.Id == iCategoryId).FirstOrDefault();
										if (isrCategory != null)
										{
											isrCategory.Children.Add(isrColumnPreview);
											isrCategory.Children = isrCategory.Children.OrderBy(p => p.Sequence).ToList();
											continue;
										}
										else
										{
											isrCategoryPreview.Children.Add(isrColumnPreview);
											isrCategoryPreview.Children = isrCategoryPreview.Children.OrderBy(p => p.Sequence).ToList();
											itemServicePreviewDto.Children.Add(isrCategoryPreview);
											itemServicePreviewDto.Children = itemServicePreviewDto.Children.OrderBy(p => p.Sequence).ToList();
										}
										continue;
									}
									// Property columns without a category go directly under the
									// root, and the root is not re-sorted for them.
									itemServicePreviewDto.Children.Add(isrColumnPreview);
								}
								else
								{
									bool isInherited = false;
									// IsInherited is taken from the row only when its Id matches
									// one of the ancestor relations. Otherwise it stays false.
									if (documentsetItemServiceRelations.Any(d => d.Id == isrRow.Id))
									{
										isInherited = isrRow.IsInheritedColumn;
									}

									PropertyJsonDto propertyJsonDto = isrRow != null && isrRow.PropertyJSON != null ? GetDtoListObject<PropertyJsonDto>(isrRow.PropertyJSON).FirstOrDefault() : new PropertyJsonDto();
									string propertyName = string.Empty;
									// Custom columns are named after a meta-item when PropertyJSON
									// says IsMetaitem, and after an item otherwise.
									if (propertyJsonDto.IsMetaitem)
									{
										MetaItemDto metaItem = metaitemAction.Get(new MetaItemRequest { Id = (int)isrRow.RelatedItemId })
											.MetaItem;
										if (metaItem != null)
										{
											propertyName = metaItem.Name;
										}
									}
									else
									{
										propertyName = _itemRepository.GetById((int)isrRow.RelatedItemId).Name;
									}
									ISRColumnPreviewDto isrColumnPreview = new ISRColumnPreviewDto
									{
										Id = (int)isrRow.RelatedItemId,
										ItemId = request.Id,
										ItemName = propertyName,
										ServiceId = isrRow.ServiceId,
										IsColumn = true,
										IsCustom = true,
										Sequence = propertyJsonDto.Sequence,
										IsHidden = propertyJsonDto.IsHiddenColumn,
										IsInherited = isInherited
									};
									int iCategoryId = propertyJsonDto.CategoryId;
									ISRColumnPreviewDto isrCategoryPreview = new ISRColumnPreviewDto();
									// A positive category gives a named category node whose
									// sequence comes from categorySequence, or 0 if none exists.
									if (iCategoryId > 0)
									{
										int iCategorySequence = (categorySequence.Count > 0 && categorySequence.Any(obj => obj.CategoryId == iCategoryId)) ? categorySequence.Where(obj => obj.CategoryId == iCategoryId).FirstOrDefault().Sequence : 0;
										propertyName = _itemRepository.GetById(iCategoryId).Name;
										isrCategoryPreview = new ISRColumnPreviewDto
										{
											Id = iCategoryId,
											ItemId = iCategoryId,
											ItemName = propertyName,
											ServiceId = isrRow.ServiceId,
											IsCategory = true,
											Sequence = iCategorySequence
										};
									}

									else if (iCategoryId == 0)
									{
										// Custom columns without a category gather in one node
										// with Id 0 and sequence maxSequence, which places that
										// node after every category.
										isrCategoryPreview = new ISRColumnPreviewDto
										{
											Id = 0,
											ItemId = iCategoryId,
											ItemName = "SV Custom Column",
											ServiceId = isrRow.ServiceId,
											IsCategory = true,
											Sequence = maxSequence,
										};
									}
									// For category 0 this finds the shared custom-column node by
									// its Id of 0, so every uncategorized custom column lands in
									// that one node.
									ISRColumnPreviewDto isrCategory = itemServicePreviewDto.Children.Where(obj => obj.Id == iCategoryId).FirstOrDefault();
									if (isrCategory != null)
									{
										isrCategory.Children.Add(isrColumnPreview);
										isrCategory.Children = isrCategory.Children.OrderBy(p => p.Sequence).ToList();
									}
									else
									{
										isrCategoryPreview.Children.Add(isrColumnPreview);
										isrCategoryPreview.Children = isrCategoryPreview.Children.ToList().OrderBy(p => p.Sequence).ToList();
										itemServicePreviewDto.Children.Add(isrCategoryPreview);
										itemServicePreviewDto.Children = itemServicePreviewDto.Children.OrderBy(p => p.Sequence).ToList();
									}
								}

							}
						}
					}
				}
				response.ItemServiceRelations = ItemServicesList;
				response.StatusCode = "200";
				response.StatusMessage = Resource.RequestCompletedSuccessfully;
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
		/// Depth-first walk down the relation tree. It loads the children of a relation, builds
		/// their DTOs, attaches the ones that pass the site check, and recurses into each child. An
		/// exception is logged and swallowed, leaving the children built so far in place.
		/// </summary>
		private void FindChildItemServiceRelation(ItemServiceRelationDto itemServiceDto, ItemServiceRelation itemServiceRelation, bool bDocumentCTHierarchy)
		{
			try
			{
				// Children are ordered by ItemId and then ServiceId. Their item and service names
				// are fetched in one batch.
				List<ItemServiceRelation> childItemServiceRelations = _itemServiceRelationRepository.GetItemServiceRelationsByParentItemServiceId(itemServiceRelation.Id).OrderBy(obj => obj.ItemId).ThenBy(obj => obj.ServiceId).ToList();
				if (childItemServiceRelations != null && childItemServiceRelations.Count > 0)
				{
					List<int> itemIds = childItemServiceRelations.Select(obj => obj.ItemId).ToList();
					itemIds.AddRange(childItemServiceRelations.Select(obj => obj.ServiceId).ToList());
					List<ItemNameDto> itemNames = GetItemNamesByItemIds(itemIds.Distinct().ToList());
					foreach (ItemServiceRelation childItemService in childItemServiceRelations)
					{
						ItemNameDto itemInfo = itemNames.FirstOrDefault(obj => obj.Id == childItemService.ItemId);
						ItemNameDto serviceInfo = itemNames.FirstOrDefault(obj => obj.Id == childItemService.ServiceId);
						// A child whose item or service name record is missing is skipped, and its
						// descendants are not visited.
						if (itemInfo != null && serviceInfo != null)
						{
							string itemName = itemInfo.Name;
							string ServiceName = serviceInfo.Name;
							bool IsDeleted = GetDtoListObject<StatusDto>(childItemService.Status).Any(w => w.Status.Equals((int)EntityStatus.Deleted));
							ItemServiceRelationDto childItemServiceRelationDto = new ItemServiceRelationDto
							{
								Id = childItemService.Id,
								IsValidated = itemInfo.IsValidated,
								ItemId = childItemService.ItemId,
								ItemName = itemName,
								ServiceId = childItemService.ServiceId,
								ServiceName = ServiceName,
								IsDeleted = IsDeleted,
								IsModified = itemInfo.IsModifed,
								oldValidatedName = itemInfo.OldValidatedName
							};
							bool blnProceed = true;
							if (string.Compare(ServiceName, "ContentType For List", true) == 0
								|| string.Compare(ServiceName, "ContentType For Library", true) == 0)
							{
								if (iSiteItemId > 0)
								{
									// A list or library content-type child is kept when the site
									// item has a relation to it. Otherwise, for each content type
									// management service, the child's parent or grandparent that
									// has a relation under that service must have a relation to
									// the site item. The checks stop once one succeeds.
									blnProceed = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(iSiteItemId, childItemService.ItemId).Count() > 0;
									foreach (int iContentTypeMgmtId in iContentTypeMgmtIds)
									{
										if (!blnProceed)
										{
											int? ParentId = _itemRepository.GetById(childItemService.ItemId).ParentId;
											var items = _itemServiceRelationRepository.GetItemServiceRelationsByServiceId(iContentTypeMgmtId);
											if (items.Any() && items.Any(obj => ParentId.HasValue && obj.ItemId == ParentId.Value))
											{
												blnProceed = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId((int)ParentId, iSiteItemId).Count() > 0;
											}
											else if (ParentId.HasValue)
											{
												Item parentItem = _itemRepository.GetById(ParentId.Value);
												if (items.Any() && items.Any(obj => parentItem.ParentId.HasValue && obj.ItemId == parentItem.ParentId.Value))
												{
													blnProceed = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId((int)parentItem.ParentId, iSiteItemId).Count() > 0;
												}
											}
										}
									}
								}
							}
							// A child that fails the site check is not attached here, but the
							// recursion below still builds its descendants under its unattached
							// DTO.
							if (blnProceed)
							{
								if (childItemService.IsExported
									&& string.IsNullOrEmpty(itemInfo.OldValidatedName))
								{
									List<ItemWord> oldallItemWords = _itemWordRepository.GetItemWordWithWordByItemAndPurpose(new List<int> { childItemService.ItemId }, (int)WordPurpose.Name).ToList();
									List<ItemWord> allItemWords = oldallItemWords.Where(obj => GetDtoListObject<StatusDto>(obj.Status)
										.Any(w => w.Status.Equals((int)WordStatus.Validated))).ToList();
									if (oldallItemWords != null && allItemWords.Count > 1)
									{
										ItemWord itemWordActive = oldallItemWords.LastOrDefault();
										// The export log is looked up with the child item, its
										// service and the parent DTO's item. The rename rule is
										// the same one Get applies to root-level relations.
										ApplicationExportLog exportlog = _appExportLogRepository.GetChildExportLog(childItemService.ItemId, childItemService.ServiceId, itemServiceDto.ItemId).FirstOrDefault();
										if (itemWordActive != null && exportlog != null)
										{
											if (GetDtoListObject<StatusDto>(itemWordActive.Status).Any(w => w.Status.Equals((int)WordStatus.Validated)))
											{
												System.Object obj = GetDtoListObject<StatusDto>(exportlog.Status).OrderBy(obj => obj.Status).LastOrDefault();
												if (itemWordActive != null && obj != null)
												{
													if (UtilConvert.ToDateTime((GetDtoListObject<StatusDto>(itemWordActive.Status)
														.Where(w => w.Status.Equals((int)WordStatus.Validated))).FirstOrDefault().Date) > UtilConvert.ToDateTime(((StatusDto)obj).Date))
													{
														childItemServiceRelationDto.IsModified = true;
														childItemServiceRelationDto.oldValidatedName = allItemWords.OrderByDescending(s => s.Id).Take(2).Skip(1).FirstOrDefault().Word.Value;
														if (!string.IsNullOrEmpty(childItemServiceRelationDto.oldValidatedName))
														{
															childItemServiceRelationDto.oldValidatedName = childItemServiceRelationDto.oldValidatedName + " (" + Resource.Previous_word_value + ")";
														}
													}
												}
											}
										}
									}
								}
								itemServiceDto.Children.Add(childItemServiceRelationDto);
							}
							// Content type management services found while descending are also
							// collected for the document-set checks.
							if (string.Compare(ServiceName, "ContentType Management", true) == 0
							|| string.Compare(ServiceName, "contenttype management sitecollectie", true) == 0)
							{
								if (!iContentTypeMgmtIds.Contains(childItemService.ServiceId))
								{
									iContentTypeMgmtIds.Add(childItemService.ServiceId);
								}
							}
							if (string.Compare(ServiceName, "ContentType for DocumentSets", true) == 0)
							{
								// A document-set child without the hierarchy option or without a
								// parent relation skips the rest of the loop body, including
								// recursion into its own children.
								if (!bDocumentCTHierarchy)
								{
									continue;
								}
								if (!childItemService.ParentItemServiceId.HasValue)
								{
									continue;
								}
								// Passing this node as the parent moves the matching relations out
								// of its children and under the document set.
								FindDocumentContentType(childItemServiceRelationDto, childItemService, childItemService.ItemId, itemServiceDto);
								bContentTypeAsStartPoint = false;
							}
							FindChildItemServiceRelation(childItemServiceRelationDto, childItemService, bDocumentCTHierarchy);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		/// <summary>
		/// Walks the item tree below parentId depth-first. At each level it collects the relations
		/// of the child items for every content type management service that shares a parent with
		/// this relation's service. All matches are added flat under itemServiceDto, and entries
		/// with the same Id are removed from parentItemServiceDto. The walk ends at items with no
		/// children, and exceptions are logged and swallowed.
		/// </summary>
		private void FindDocumentContentType(ItemServiceRelationDto itemServiceDto, ItemServiceRelation itemServiceRelation, int parentId, ItemServiceRelationDto? parentItemServiceDto)
		{
			try
			{
				List<Item> items = _itemRepository.GetChildItems(parentId).ToList();
				if (items.Any())
				{
					foreach (int iContentTypeMgmtId in iContentTypeMgmtIds)
					{
						Item item = _itemRepository.GetById(itemServiceRelation.ServiceId);
						Item itemContentTypeMgmt = _itemRepository.GetById(iContentTypeMgmtId);
						// Only management services whose item has the same parent as this
						// relation's service item are searched.
						if (item.ParentId == itemContentTypeMgmt.ParentId)
						{
							Dictionary<int, ItemServiceRelation> Dict_contentTypeDocumentSetList =
							_itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(iContentTypeMgmtId, itemServiceRelation.ParentItemServiceId, items.Select(obj => obj.Id).ToList()).GroupBy(o => o.ItemId).ToDictionary(obj => obj.Key, obj => obj.FirstOrDefault());
							List<int> itemIds = Dict_contentTypeDocumentSetList.Keys.ToList();
							itemIds.AddRange(Dict_contentTypeDocumentSetList.Values.Select(obj => obj.ServiceId).ToList());
							List<ItemNameDto> itemNames = GetItemNamesByItemIds(itemIds);
							foreach (int key in Dict_contentTypeDocumentSetList.Keys)
							{
								var rowItemService = Dict_contentTypeDocumentSetList[key];
								if (rowItemService != null)
								{
									var contenttypeDocumentSet = rowItemService;
									if (contenttypeDocumentSet != null)
									{
										ItemNameDto itemInfo = itemNames.FirstOrDefault(obj => obj.Id == contenttypeDocumentSet.ItemId);
										ItemNameDto serviceInfo = itemNames.FirstOrDefault(obj => obj.Id == contenttypeDocumentSet.ServiceId);
										string itemName = itemInfo.Name;
										string serviceName = serviceInfo.Name;
										bool IsDeleted = GetDtoListObject<StatusDto>(contenttypeDocumentSet.Status).Any(w => w.Status.Equals((int)EntityStatus.Deleted));
										// A relation whose item name is empty is not added, but it
										// is still removed from the parent's children below.
										if (!string.IsNullOrEmpty(itemName))
										{
											ItemServiceRelationDto childItemServiceRelationDto = new ItemServiceRelationDto
											{
												Id = rowItemService.Id,
												IsValidated = itemInfo.IsValidated,
												ItemId = rowItemService.ItemId,
												ItemName = itemName,
												ServiceId = contenttypeDocumentSet.ServiceId,
												ServiceName = serviceName,
												IsDeleted = IsDeleted,
												IsModified = itemInfo.IsModifed,
												oldValidatedName = itemInfo.OldValidatedName
											};
											itemServiceDto.Children.Add(childItemServiceRelationDto);
										}
										if (parentItemServiceDto != null)
										{
											ItemServiceRelationDto removeRelation = parentItemServiceDto.Children.Where(obj => obj.Id == contenttypeDocumentSet.Id).FirstOrDefault();
											if (removeRelation != null)
											{
												parentItemServiceDto.Children.Remove(removeRelation);
											}
										}
									}
								}
							}
						}
					}

					foreach (Item item in items)
					{
						// Recursion uses the same target node, so content types found deeper in
						// the item tree are added to the same flat list.
						FindDocumentContentType(itemServiceDto, itemServiceRelation, item.Id, parentItemServiceDto);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
		}

		/// <summary>
		/// Merges a new chain into an existing tree by relation Id. A child with a new Id is
		/// attached as a whole branch, and a child with a known Id is merged one level deeper. For
		/// example, merging A with child B and grandchild D into an existing A with child B and
		/// grandchild C leaves A with child B and grandchildren C and D.
		/// </summary>
		private void MergeRootRelation(ItemServiceRelationDto currentRelation, ItemServiceRelationDto rootItemServiceRelation)
		{
			foreach (ItemServiceRelationDto childRelation in rootItemServiceRelation.Children)
			{
				ItemServiceRelationDto nextCurrentRelation = currentRelation.Children.FirstOrDefault(obj => obj.Id == childRelation.Id);
				if (nextCurrentRelation == null)
				{
					currentRelation.Children.Add(childRelation);
				}
				else
				{
					MergeRootRelation(nextCurrentRelation, childRelation);
				}
			}
		}
		/// <summary>
		/// Climbs from a relation to its top ancestor. One new DTO is built per parent, and each is
		/// attached under the next higher one, so relations C, B, A (with A at the top) give root
		/// A, then child B, and Get attaches C under B. It returns false, with both outputs null,
		/// when a site check fails. When no parent relation is found, it returns true with both
		/// outputs null. Exceptions are logged, and the current result is returned.
		/// </summary>
		private bool FindRootItemServiceRelation(ItemServiceRelation itemServiceRelation, out ItemServiceRelationDto rootItemServiceRelation, out ItemServiceRelationDto? parentItemServiceRelationDto, int itemId)
		{
			bool blnProceed = true;
			parentItemServiceRelationDto = null;
			rootItemServiceRelation = null;
			try
			{
				ItemServiceRelation parentItemServiceRelation = _itemServiceRelationRepository.GetItemServiceRelationById((int)itemServiceRelation.ParentItemServiceId);
				if (parentItemServiceRelation != null)
				{
					bool blnParentItemValidated;
					bool blnIsModified = false;
					string parentoldValidatedName = string.Empty;
					string parentItemName = GetItemName(parentItemServiceRelation.ItemId, out blnParentItemValidated, out parentoldValidatedName);
					string parentServiceName = GetItemName(parentItemServiceRelation.ServiceId);
					bool IsDeleted = GetDtoListObject<StatusDto>(parentItemServiceRelation.Status).Any(w => w.Status.Equals((int)EntityStatus.Deleted));
					parentItemServiceRelationDto = new ItemServiceRelationDto
					{
						Id = parentItemServiceRelation.Id,
						IsValidated = blnParentItemValidated,
						ItemId = parentItemServiceRelation.ItemId,
						ItemName = parentItemName,
						ServiceId = parentItemServiceRelation.ServiceId,
						ServiceName = parentServiceName,
						IsDeleted = IsDeleted,
						IsModified = blnIsModified,
						oldValidatedName = parentoldValidatedName
					};
					ItemServiceRelationDto parentItemServiceRelationDto1 = null;
					if (parentItemServiceRelation.ParentItemServiceId.HasValue)
					{
						// itemId is the original item's id, passed unchanged through every level,
						// so site checks at any height test the starting item.
						blnProceed = true;
						if (string.Compare(parentServiceName, "SiteCollection Management", true) == 0
								|| string.Compare(parentServiceName, "Site Management", true) == 0)
						{
							if (bApplyContentType)
							{
								// Checks for a relation from the item to the site item first. If
								// none exists, it falls back to the parent or grandparent under a
								// content type management service, related to the site item. The
								// site item is recorded even when the check fails.
								blnProceed = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(itemId, parentItemServiceRelation.ItemId).Count() > 0;
								foreach (int iContentTypeMgmtId in iContentTypeMgmtIds)
								{
									if (!blnProceed)
									{
										int? ParentId = _itemRepository.GetById(itemId).ParentId;
										var items = _itemServiceRelationRepository.GetItemServiceRelationsByServiceId(iContentTypeMgmtId);
										if (items.Any() && items.Any(obj => ParentId.HasValue && obj.ItemId == ParentId.Value))
										{
											blnProceed = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId((int)ParentId, parentItemServiceRelation.ItemId).Count() > 0;
										}
										else if (ParentId.HasValue)
										{
											Item parentItem = _itemRepository.GetById(ParentId.Value);
											if (items.Any() && items.Any(obj => parentItem.ParentId.HasValue && obj.ItemId == parentItem.ParentId.Value))
											{
												blnProceed = _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId((int)parentItem.ParentId, parentItemServiceRelation.ItemId).Count() > 0;
											}
										}
									}
								}
								iSiteItemId = parentItemServiceRelation.ItemId;
							}
						}
						if (blnProceed)
						{
							blnProceed = FindRootItemServiceRelation(parentItemServiceRelation, out rootItemServiceRelation, out parentItemServiceRelationDto1, itemId);

							// Attaching this level's DTO under the next higher one builds the
							// chain from the root downward.
							if (parentItemServiceRelationDto1 != null)
							{
								parentItemServiceRelationDto1.Children.Add(parentItemServiceRelationDto);
							}
						}
						else
						{
							parentItemServiceRelationDto1 = null;
							rootItemServiceRelation = null;
							parentItemServiceRelationDto = null;
							blnProceed = false;
						}
					}
					else
					{
						bool displayItemService = true;
						ApplicationExportLog exportDetails = _appExportLogRepository.GetExportedApplicationIds(parentItemServiceRelationDto.ItemId).FirstOrDefault();
						// Only a top WebApplication Management relation with an export parent id
						// is filtered. An empty or null ApplicationIds list shows it regardless.
						if (string.Compare(parentServiceName, "WebApplication Management", true) == 0 && exportDetails != null && exportDetails.ItemIdParent > 0)
						{
							if (ApplicationIds != null && ApplicationIds.Count > 0)
							{
								if (!ApplicationIds.Contains(exportDetails.ItemIdParent))
								{
									displayItemService = false;
								}
							}
						}
						if (displayItemService)
						{
							// When the root is hidden, the result stays true but the root is null,
							// so Get attaches the relation under its parent yet adds nothing to
							// the list.
							rootItemServiceRelation = parentItemServiceRelationDto;
						}

					}
				}
				else
				{
					// No parent relation was found, so parentItemServiceRelationDto is still null
					// here and the root becomes null.
					rootItemServiceRelation = parentItemServiceRelationDto;
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}
			return blnProceed;
		}

		/// <summary>
		/// Returns false and creates nothing when there is no tenant database. Otherwise it creates
		/// every repository and both nested actions, each sharing the same database context.
		/// </summary>
		private bool InitializeRepositories()
		{
			if (base.TenantDbContext == null)
			{
				return false;
			}
			else
			{
				_itemRepository = new ItemRepository(base.TenantDbContext);
				_itemServiceRelationRepository = new ItemServiceRelationRepository(base.TenantDbContext);
				_itemRelationRepository = new(base.TenantDbContext);
				metaitemAction = new(base.TenantDbContext, base.MongoDatabase);
				_itemMetaitemRelationRepository = new(base.TenantDbContext);
				_appExportLogRepository = new(base.TenantDbContext);
				_itemWordRepository = new(base.TenantDbContext);
				_metaItemRepository = new(base.TenantDbContext);
                _metaItemPropertyWordRepository = new(base.TenantDbContext);
                _metaItemPropertyRepository = new(base.TenantDbContext);
                _propertyCategorySequenceRepository = new(base.TenantDbContext);
                itemRelationPropertyAction = new(base.TenantDbContext,base.MongoDatabase);
            }
            return true;
		}

		/// <summary>
		/// The status is set to 400 before any check so either failure returns it. On success it is
		/// cleared to null, and Get later sets 200.
		/// </summary>
		private bool ValidateRequest(ItemServiceRelationListRequest request, ItemServiceRelationListResponse response)
		{
			response.StatusCode = "400";
			if (request.Id <= 0)
			{
				response.StatusMessage = Resource.InvalidRequestMessage;
				return false;
			}
			if (!IsItemExists(request.Id))
			{
				response.StatusMessage = string.Format(Resource.RecordNotFound, CommonActions.SystemMetaItems.Item);
				return false;
			}
			response.StatusCode = null;
			return true;
		}

		public bool IsItemExists(int itemId)
		{
			// The predicate matches the item by Id for an existence check, without loading the
			// row.
			IFieldPredicate predicate = Predicates.Field<Item>(p => p.Id, Operator.Eq, itemId, false);
			return _itemRepository.Exists(predicate);
		}
		/// <summary>
		/// Naming rule: without a validated name, the plain name is returned as not validated. When
		/// the validated name differs from a non-empty name, ignoring case, the name is returned
		/// and the validated name is reported as the old value. Otherwise the validated name is
		/// returned as validated. For Name "Invoices" and ValidatedName "Invoice", it returns
		/// "Invoices" with old value "Invoice" and false. An item that is not found gives an empty
		/// name.
		/// </summary>
		private string GetItemName(int itemId, out bool isValidated, out string oldValidatedValue)
		{
			isValidated = false;
			string itemName = string.Empty;
			oldValidatedValue = string.Empty;
			Item itemInfo = _itemRepository.GetById(itemId);
			if (itemInfo != null)
			{
				if (!string.IsNullOrEmpty(itemInfo.ValidatedName))
				{
					if (!string.IsNullOrEmpty(itemInfo.Name) && string.Compare(itemInfo.ValidatedName, itemInfo.Name, true) != 0)
					{
						itemName = itemInfo.Name;
						oldValidatedValue = itemInfo.ValidatedName;
					}
					else
					{
						itemName = itemInfo.ValidatedName;
						isValidated = true;
					}
				}
				else
				{
					itemName = itemInfo.Name;
				}
			}
			return itemName;
		}
		/// <summary>
		/// Applies the same naming rule as GetItemName to a batch of items fetched in one call. It
		/// keeps the first entry per Id and leaves IsModifed at its default.
		/// </summary>
		private List<ItemNameDto> GetItemNamesByItemIds(List<int> itemIds)
		{
			List<ItemNameDto> items = new List<ItemNameDto>();
			var result = _itemRepository.GetAllItemsByIds(itemIds).ToList();
			if (result != null)
			{
				foreach (Item item in result)
				{
					bool blnIsValidated = false;
					string name = string.Empty;
					string oldValidatedName = string.Empty;
					if (!string.IsNullOrEmpty(item.ValidatedName))
					{
						if (!string.IsNullOrEmpty(item.Name) && string.Compare(item.ValidatedName, item.Name, true) != 0)
						{
							name = item.Name;
							oldValidatedName = item.ValidatedName;
						}
						else
						{
							name = item.ValidatedName;
							blnIsValidated = true;
						}
					}
					else
					{
						name = item.Name;
					}
					if (!items.Any(obj => obj.Id == item.Id))
					{
						items.Add(new ItemNameDto
						{
							Id = item.Id,
							Name = name,
							IsValidated = blnIsValidated,
							OldValidatedName = oldValidatedName
						});
					}
				}
			}
			return items;
		}
		/// <summary>
		/// Prefers the validated name and falls back to the plain name. It returns an empty string
		/// when the item is not found.
		/// </summary>
		private string GetItemName(int itemId)
		{
			string itemName = string.Empty;
			Item itemInfo = _itemRepository.GetById(itemId);
			if (itemInfo != null)
			{
				if (!string.IsNullOrEmpty(itemInfo.ValidatedName))
				{
					itemName = itemInfo.ValidatedName;
				}
				else
				{
					itemName = itemInfo.Name;
				}
			}
			return itemName;
		}

		/// <summary>
		/// Get the parent content types of a Document
		/// </summary>
		private List<ItemServiceRelation> GetParentContentTypesOfDocument(Item? DocumentItem)
		{
			bool bContainer=false;
			List<ItemServiceRelation> listISR = new List<ItemServiceRelation>();
			try
			{
				if (DocumentItem != null && DocumentItem.ParentId != null && DocumentItem.ParentId > 0)
				{
					// Checks the document's parent for relations whose service item is named
					// contenttype column management, compared in lower case. The column rows of
					// the last such relation with a non-empty result are used.
					foreach (ItemServiceRelation isrCTManagement in _itemServiceRelationRepository.GetItemServiceRelationsByItemId((int)DocumentItem.ParentId).Where(s => _itemRepository.GetById(s.ServiceId).Name.ToLower().Equals("contenttype column management")))
					{
						bContainer = true;
						List<ItemServiceRelation> CTColumnlist = _itemServiceRelationRepository.GetColumnISRForPreview((int)DocumentItem.ParentId, isrCTManagement.ServiceId).ToList();
						if (CTColumnlist != null && CTColumnlist.Count > 0)
						{
							listISR = CTColumnlist;
						}
					}
					// Only when the parent has no such relation at all does the search move up one
					// more level. A parent that has the relation but no column rows stops the
					// search with an empty list. Reaching an item without a positive ParentId also
					// gives an empty list.
					if (!bContainer)
					{
						var parentDocumentItem = _itemRepository.GetById((int)DocumentItem.ParentId);
						listISR = GetParentContentTypesOfDocument(parentDocumentItem);
					}
				}
			}
			catch (Exception ex)
			{
				// The error is logged, and whatever list was found before the exception is
				// returned.
				Logger.Error("Export failed : GetParentContentTypesOfDocument ->", ex);
			}
			return listISR;
		}

		/// <summary>
		/// Returns the cloned meta-item id when it is set and positive, otherwise the given id. The
		/// first is used when matching property columns in the preview.
		/// </summary>
		private int VerifyAndGetMetaItemId(int metaItemId)
		{
			var item = _metaItemRepository.GetById(metaItemId);
			if (item.ClonedMetaItemId != null && item.ClonedMetaItemId > 0)
			{
				return item.ClonedMetaItemId.Value;
			}
			return metaItemId;
		}
	}
}
