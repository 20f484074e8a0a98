/*
 * Manages saved CSV import mappings, lists the combined views a mapping can target, runs CSV
 * imports into items, reports import progress, and imports task packages with their steps, views
 * and page properties. A CSV row is imported by walking the mapping's tree of meta items:
 * ImportData calls ImportItem for each node, and each created or found item id is pushed on
 * itemStack so the nodes below it take the stack top as their parent. itemDictionary keeps, per
 * name column, the last item id read from it, so a blank cell in a later row continues that item.
 * Created, reused and failed items, relations and properties are written to the import log, and
 * progress goes to a memory cache that Post(ImportStatusRequest) reads. The methods that return a
 * response catch exceptions and report them as status 500 with the message appended, rather than
 * throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using System.Transactions;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ImportLogActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Common.Cache;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ImportActions
{
    /// <summary>
    /// TenantDbContext and MongoDatabase come from the base class and are passed on to every
    /// repository and helper action that InitializeRepositories builds, so all of them work against
    /// the same tenant database.
    /// </summary>
    public class ImportAction : TestSyncLibrary.Actions.Common.AbstractAction
    {
        ViewRepository _viewRepository;
        ImportMappingRepository _importMappingRepository;
        WordRepository _wordRepository;
        MetaItemRepository _metaItemRepository;
        ItemRepository _itemRepository;
        ItemRelationRepository _itemRelationRepository;
        ItemAction itemAction;
        ViewAction viewAction;
        MetaItemPropertyAction metaItemPropertyAction;
        ItemPropertyAction itemPropertyAction;
        ItemRelationAction itemRelationAction;
        ImportLogAction importLogAction;
        MetaItemAction metaItemAction;

        /// <summary>
        /// Ids of the items on the current branch of the mapping tree for the row being imported;
        /// the top is the parent for the next node. ImportItem pushes, ImportData pops after each
        /// child subtree, and Post(ImportRequest) clears it after every row. It is a non-generic
        /// Stack, so ids are stored as boxed ints and cast back on Peek.
        /// </summary>
        Stack itemStack = new Stack();
        /// <summary>
        /// Maps a name column's CSV header to the id of the last item imported from that column. It
        /// lives on the instance and survives from row to row; it is cleared only when a row's root
        /// name cell is non-empty, which is what lets a blank cell carry on the item of an earlier
        /// row.
        /// </summary>
        Dictionary<string, int> itemDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Repositories and helper actions are built once here. If TenantDbContext is null they all
        /// stay null, because InitializeRepositories then returns false and that result is not
        /// checked.
        /// </summary>
        public ImportAction(IGenericDatabase TenantDbContext, TestSyncLibrary.Common.MongoDatabase MongoDatabase)
            : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        public GetCombinedViewsResponse GetCombinedViews(GetCombinedViewsRequest request)
        {
            GetCombinedViewsResponse response = new GetCombinedViewsResponse();
            try
            {
                // Only views of the CustomGridView type are offered as combined views for
                // mappings.
                IEnumerable<ICView> repoViews = _viewRepository.GetViews("CustomGridView");

                // With no views at all, Views is never assigned and the status fields are left as
                // the response created them.
                if (repoViews.Any())
                {
                    // Word values are fetched for every view before the organisation filter below,
                    // in one batched lookup, so each view's name can then be found in memory.
                    List<Word> wordList = GetWordList(repoViews);

                    response.Views = new List<CombinedViewWithMapping>();

                    // An OrgId above the TestSync enterprise value narrows the list to that
                    // enterprise's own views; an OrgId equal to or below it sees the views of all
                    // enterprises.
                    if (request.OrgId > (int)SystemEnterprise.TestSync)
                        repoViews = repoViews.Where(obj => obj.EnterpriseId == request.OrgId).ToList();

                    foreach (ICView view in repoViews)
                    {
                        // Views without JSON are left out of the response entirely, even if they
                        // have mappings.
                        if (!string.IsNullOrEmpty(view.ViewJSON))
                        {
                            // The display name is the word marked with the Name purpose; a view
                            // without such a word gets an empty name.
                            ViewWord viewNameWord = view.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);

                            string combinedViewName = viewNameWord != null ? wordList.FirstOrDefault(obj => obj.Id == viewNameWord.WordId).Value : string.Empty;

                            CombinedViewWithMapping combinedView = new CombinedViewWithMapping()
                            {
                                CombinedViewId = view.Id,
                                CombinedViewJson = view.ViewJSON,
                                CombinedViewName = combinedViewName
                            };
                            // Each mapping for this view becomes an "Id|Name" string, for example
                            // mapping 7 named Orders gives "7|Orders", so the caller can split the
                            // id from the name at the bar.
                            combinedView.MappingName = _importMappingRepository.GetMappingByCombinedViewId(view.Id).Select(x => x.Id + "|" + x.Name).ToList();

                            response.Views.Add(combinedView);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage +
                                                                ex.Message;
            }

            return response;
        }

        public GetImportMappingResponse GetImportMapping(GetImportMappingRequest request)
        {
            GetImportMappingResponse response = new GetImportMappingResponse();
            try
            {
                // A non-positive id returns only a message; no status code is set for this case.
                if (request.MappingId <= 0)
                {
                    response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.InvalidRequestMessage;
                    return response;
                }

                ImportMappings mapping = _importMappingRepository.GetMappingById(request.MappingId);

                // An unknown id leaves ImportMapping unset and is not reported as an error.
                if (mapping != null)
                {
                    response.ImportMapping = mapping.ImportMappingJSON;
                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage +
                                                                ex.Message;
            }
            return response;
        }

        public ImportMappingCRUDResponse Post(CreateImportMappingRequest request)
        {
            ImportMappingCRUDResponse response = new ImportMappingCRUDResponse();
            try
            {
                // When ValidateRequest returns false it has already put status 400 or 500 and a
                // message on the response, so nothing more is done here.
                if (ValidateRequest(request, response))
                {
                    // A new mapping starts with a status JSON that holds only the Created state;
                    // Delete later appends to it.
                    ImportMappings mapping = new ImportMappings()
                    {
                        Name = request.Name,
                        ViewId = request.CombinedViewId,
                        ImportMappingJSON = request.MappingJson,
                        Status = GetEntityStatusJson(EntityStatus.Created)
                    };

                    // The id check below relies on Add setting mapping.Id on the object passed in;
                    // an id of zero or less after the transaction is reported as 404.
                    TenantDbContext.RunInTransaction(() => _importMappingRepository.Add(mapping));
                    if (mapping.Id > 0)
                    {
                        response.StatusCode = "200";
                        response.Id = mapping.Id;
                    }
                    else
                    {
                        response.StatusCode = "404";
                        response.StatusMessage = string.Format(TestSyncLibrary.Resources.Resources.Resource.RecordNotFound, SystemMetaItems.ImportMappings);
                    }
                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage +
                                                                ex.Message;
            }

            return response;
        }

        public ImportMappingCRUDResponse Put(ImportMappingJsonRequest request)
        {
            ImportMappingCRUDResponse response = new ImportMappingCRUDResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    // The record is read again after validation has confirmed it exists; only the
                    // name and the mapping JSON change, the view it targets stays the same.
                    ImportMappings mapping = _importMappingRepository.GetMappingById(request.Id);
                    TenantDbContext.RunInTransaction(() =>
                    {
                        mapping.ImportMappingJSON = request.MappingJson;
                        mapping.Name = request.Name;
                        _importMappingRepository.Update(mapping);
                    });
                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ImportMappingUpdatedSuccessMessage;
                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage +
                                                                ex.Message;
            }

            return response;
        }

        public ImportMappingCRUDResponse Delete(ImportMappingDeleteRequest request)
        {
            ImportMappingCRUDResponse response = new ImportMappingCRUDResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    ImportMappings mapping = _importMappingRepository.GetMappingById(request.Id);
                    TenantDbContext.RunInTransaction(() =>
                    {
                        // Deleting is a soft delete: the Deleted state is appended to the
                        // mapping's current status JSON and the row itself is kept.
                        mapping.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, mapping.Status);
                        _importMappingRepository.Update(mapping);
                    });
                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ImportMappingDeletedSuccessMessage;
                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage +
                                                                ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Imports each listed file (ImportFileList: JSON of ImportFileDto) of the upload folder
        /// UID through its mapping, one ImportData per row; the progress goes to the cache keys
        /// that Post(ImportStatusRequest) reads.
        /// </summary>
        public ImportResponse Post(ImportRequest request)
        {
            ImportResponse response = new ImportResponse();
            // Progress and the done flag are written through a CacheManager over a MemoryCacher,
            // the same kind of cache Post(ImportStatusRequest) builds to read them.
            CacheManager cache = new CacheManager(new MemoryCacher());
            // The import is marked as running before any file is read; the matching true is
            // written after the catch, so the flag is set back even when the import ends with an
            // exception.
            cache.Update(CacheKeys.ImportDoneStatus, false);
            try
            {
                // The SystemUser meta items are loaded once for all files and rows and used by
                // CheckForDuplicateItemName.
                List<MetaItem> userMetaItem = _metaItemRepository.GetMetaItemsByType("SystemUser", 0).ToList();
                // The status starts at 200, and only a missing mapping or file (404) or an
                // exception (500) replaces it. A later file does not reset a 404, so one missing
                // file out of three still ends in 404 while the other two are imported.
                response.StatusCode = "200";
                foreach (ImportFileDto file in GetDtoListObject<ImportFileDto>(request.ImportFileList))
                {
                    string filePath = Path.Combine(request.UID, file.FileName);
                    ImportMappings mapping = _importMappingRepository.GetMappingById(file.MappingId);
                    // A missing mapping or file skips only that file; the loop goes on with the
                    // next one.
                    if (mapping == null || !IsFileExist(filePath))
                    {
                        response.StatusCode = "404";
                        response.StatusMessage = string.Format(TestSyncLibrary.Resources.Resources.Resource.RecordNotFound, file.FileName);
                        continue;
                    }
                    // The mapping JSON is the root MetaItemViewDto, and its ViewMetaItems form the
                    // tree that ImportData walks for every row.
                    MetaItemViewDto metaItemViewDto = GetDtoObject<MetaItemViewDto>(mapping.ImportMappingJSON);
                    // All rows are read into memory first so that the total count is known before
                    // progress is reported.
                    List<CSVRecord> records = CsvFile.Read(filePath, new CsvDefinition { FieldSeparator = request.FieldSeperator }).ToList();
                    ImportStatusDto status = new ImportStatusDto { FileName = file.FileName, TotalRecords = records.Count, Status = "InProgress" };
                    for (int i = 0; i < records.Count; i++)
                    {
                        ImportData(records[i], metaItemViewDto, userMetaItem, true, i + 1, file.FileName);
                        // Clearing after each row drops the root item id that ImportData leaves
                        // pushed, so the next row starts with no parent on the stack.
                        itemStack.Clear();
                        status.ProcessedRecords = i + 1;
                        // Progress is written after every row, under a key that embeds the UID
                        // folder and the file name joined by a backslash.
                        cache.Update(string.Format(CacheKeys.ImportStatusKey, request.UID + "\\" + file.FileName), status);
                    }
                    status.Status = "Completed";
                }
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            cache.Update(CacheKeys.ImportDoneStatus, true);
            return response;
        }

        public ImportStatusResponse Post(ImportStatusRequest request)
        {
            ImportStatusResponse response = new ImportStatusResponse();
            try
            {
                CacheManager cache = new CacheManager(new MemoryCacher());

                // With no flag in the cache the import counts as finished, so a poll before any
                // import, or after the cleanup below, reports completion.
                bool importStatus = true;

                // Check status
                if (cache.ContainsKey("ImportDoneStatus"))
                {
                    importStatus = (bool)cache.GetValue("ImportDoneStatus");
                }

                // While an import runs, statuses are returned only for requested files that
                // already have a cache entry, which exists once their first row is done.
                if (!importStatus)
                {
                    foreach (string fileName in request.FileNames)
                    {
                        string cacheKey = $"ImportStatus_{request.UID + "\\" + fileName}";
                        // Check cache for existing key
                        if (cache.ContainsKey(cacheKey))
                        {
                            // The as cast yields null when the cached value is not an
                            // ImportStatusDto, and that null is still added to the list.
                            response.ImportStatuses.Add(cache.GetValue(cacheKey) as ImportStatusDto);
                        }
                    }

                    response.IsImportCompeted = false;
                }
                else
                {
                    // On completion the done flag and the requested files' status keys are
                    // removed, so the completion response carries no statuses, and later polls
                    // take the no-flag path and also report completion.
                    response.IsImportCompeted = true;

                    // Remove all statuses from cache
                    cache.Delete("ImportDoneStatus");
                    foreach (string fileName in request.FileNames)
                    {
                        string cacheKey = $"ImportStatus_{request.UID + "\\" + fileName}";
                        // Check cache for existing key
                        if (cache.ContainsKey(cacheKey))
                        {
                            cache.Delete(cacheKey);
                        }
                    }
                }

                response.StatusCode = "200";
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage +
                                                                ex.Message;
            }

            return response;
        }

        public AbstractResponse Post(ImportTaskRequest request)
        {
            AbstractResponse response = new AbstractResponse();
            // Names of the views that failed to import; they are left out of the task JSON and
            // listed in the final message.
            List<string> errored = new List<string>();
            try
            {
                // Deserialize to TemplateDto so we have the data
                TemplateDataDto dto = JsonSerializer.Deserialize<TemplateDataDto>(request.Json);

                // Get the Task MetaItem
                MetaItemDto taskMetaItem = metaItemAction.GetMetaItemByType("Task", request.OrgId).FirstOrDefault();

                // A name that is null or only whitespace is rejected with 400 before anything is
                // created.
                if (string.IsNullOrWhiteSpace(request.Name?.Trim()))
                {
                    return new AbstractResponse()
                    {
                        StatusCode = "400",
                        StatusMessage = TestSyncLibrary.Resources.Resources.Resource.InvalidRequestMessage
                    };
                }

                // Check if we already have a Task with this name
                if (itemAction.IsItemExistsWithName(taskMetaItem.Id, request.Name, null))
                {
                    return new AbstractResponse()
                    {
                        StatusCode = "400",
                        StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ItemWithNameExists
                    };
                }

                TestSyncLibrary.Common.Logger.Info("ImportTaskRequest.Post Task: " + request.Name);

                // Create the Task
                ItemCRUDResponse importTaskResponse = itemAction.Post(new Actions.ItemActions.ItemPostRequest()
                {
                    MetaItemId = taskMetaItem.Id,
                    Name = request.Name,
                    ShortName = request.ShortName,
                    Description = request.Description,
                    DisplayName = request.DisplayName
                });

                // Set Style
                itemAction.Put(new Actions.ItemActions.ItemStyleRequest()
                {
                    Id = importTaskResponse.Id,
                    Style = request.Style
                });

                // Get the Step MetaItem
                MetaItemDto stepMetaItem = metaItemAction.GetMetaItemByType("Step", request.OrgId).FirstOrDefault();

                // ChildItems might be null
                List<TestSyncLibrary.Common.Dto.ItemDto> childItemsList = JsonSerializer.Deserialize<List<TestSyncLibrary.Common.Dto.ItemDto>>(request.ChildItems);

                // Create fill child Steps
                foreach (StepDto step in dto.Steps)
                {
                    // Only create if we have data, otherwise we just need the name
                    if (childItemsList != null && childItemsList.Exists(x => x.Id == step.Id))
                    {
                        // The step's own data comes from ChildItems by the template step's id;
                        // only its name fields are used, while the page layout comes from the
                        // template.
                        TestSyncLibrary.Common.Dto.ItemDto childItem = childItemsList.FirstOrDefault(x => x.Id == step.Id);

                        TestSyncLibrary.Common.Logger.Info("ImportTaskRequest.Post Step: " + step.Name);

                        // The step item is created as a child of the new task item.
                        ItemCRUDResponse chidItemResponse = itemAction.Post(new Actions.ItemActions.ItemPostRequest()
                        {
                            MetaItemId = stepMetaItem.Id,
                            ParentId = importTaskResponse.Id,           // Parent should be the task
                            Name = childItem.Name,
                            ShortName = childItem.ShortName,
                            Description = childItem.Description,
                            DisplayName = childItem.DisplayName
                        });
                        // The template step now carries the new item's id, so the JSON saved on
                        // the task below points at the created steps; steps with no data keep the
                        // ids they came with.
                        step.Id = chidItemResponse.Id;

                        // Go into the zones in the pages and update ids
                        foreach (ZoneDto zone in step.PageLayout.Zones)
                        {
                            TestSyncLibrary.Common.Logger.Info("ImportTaskRequest.Post ZoneComponent: " + zone.Component.Name);

                            // The component is looked up by its Name first and by ComponentName
                            // only when that finds nothing; if both fail, the ComponentId from the
                            // package is left unchanged.
                            int componentId = GetComponentId(zone.Component.Name);
                            if (componentId == 0)
                            {
                                componentId = GetComponentId(zone.Component.ComponentName);
                            }

                            if (componentId > 0)
                            {
                                zone.Component.ComponentId = componentId;
                            }

                            // This list replaces the zone's views and holds only those that Import
                            // accepted, in the form Import returned them.
                            List<ViewDto> updatedViews = new List<ViewDto>();

                            // Lets handle Views/Images, ignore others
                            foreach (ViewDto view in zone.Component.Views)
                            {
                                TestSyncLibrary.Common.Logger.Info("ImportTaskRequest.Post View: " + view.Name);

                                // Each view is imported for the request's organisation; a result
                                // other than 200 drops the view from the zone and records its
                                // name.
                                ViewCRUDResponse importViewResponse = viewAction.Import(view, request.OrgId);

                                if (importViewResponse.StatusCode == "200")
                                {
                                    // Update and add to new List
                                    updatedViews.Add(importViewResponse.View);
                                }
                                else
                                {
                                    errored.Add(view.Name);
                                }
                            }

                            // Overwrite the Views with the updated one
                            zone.Component.Views = updatedViews;
                        }
                    }
                    else
                    {
                        TestSyncLibrary.Common.Logger.Info("ImportTaskRequest.Post Step NOT Found: " + step.Name);
                    }
                }

                // Import the Propertes
                ImportProperties(importTaskResponse.Id, request.ItemProperties);

                // Convert to JSON
                string jsonDataUpdated = JsonSerializer.Serialize<TemplateDataDto>(dto);

                // Update Task Item
                itemAction.UpdateJson(importTaskResponse.Id, jsonDataUpdated);

                // The message is HTML: failed view names are HTML-encoded and joined into a list
                // after the two resource texts, so names A and B give
                // <ul><li>A</li><li>B</li></ul>. Property errors do not reach this point, since
                // ImportProperties swallows them.
                return new AbstractResponse()
                {
                    StatusCode = "200",
                    StatusMessage = errored.Count == 0
                        ? TestSyncLibrary.Resources.Resources.Resource.ImportMessage
                        : TestSyncLibrary.Resources.Resources.Resource.ImportMessage + ", " + TestSyncLibrary.Resources.Resources.Resource.ImportMessage2 + "<ul><li>" + string.Join("</li><li>", errored.Select(name => WebUtility.HtmlEncode(name)).ToArray()) + "</li></ul>"
                };
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                // Unlike the other handlers, this message puts " => " between the resource text
                // and the exception message.
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage +
                                                                " => " + ex.Message;
            }

            return response;
        }

        private void ImportProperties(int taskItemId, string propertyJson)
        {
            // Custom Task Properties :: PageName && PageUrl 
            // ~ We need the ids of the Pages and update them on the taskid.
            // ~ Get the Properties available the task
            // ~ PageName is Word Value
            // ~ PageUrl is a Page Item value

            try
            {
                // Get the List of Properties from the Created Task
                List<ItemPropertyDto> taskPropertyList = itemPropertyAction.Get(new Actions.ItemPropertyActions.ItemPropertyListRequest()
                {
                    Id = taskItemId
                }).ItemProperties.ToList();

                // Deserialize the properties from the Import Task package
                List<ItemPropertyDto> properties = JsonSerializer.Deserialize<List<ItemPropertyDto>>(propertyJson);

                // Get the PageUrl Prop
                ItemPropertyDto pagePropertyUrl = properties.FirstOrDefault(x => x.Name == "PageUrl");
                // Only the first value item of PageUrl is used, and only when it has a name; that
                // name is the name of a page item.
                if (pagePropertyUrl != null && pagePropertyUrl.PropertyValueItems.Count > 0 && !string.IsNullOrEmpty(pagePropertyUrl.PropertyValueItems[0].Name))
                {
                    string pageName = pagePropertyUrl.PropertyValueItems[0].Name;

                    // Now get the Existing Item for this value
                    ItemPropertyDto taskProperty = taskPropertyList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageUrl)).FirstOrDefault();

                    // A task without a PageUrl property is left alone.
                    if (taskProperty != null)
                    {
                        // The page is searched among items of the meta item that the task's
                        // PageUrl property points to; a page that does not exist is not created
                        // here, unlike the object lookups of the CSV import.
                        Repository.Models.Item itemPage = _itemRepository.GetItemByNameAndMetaItemId(pageName, taskProperty.MetaItemProperty.ValueMetaItemId.Value).FirstOrDefault();

                        if (itemPage != null)
                        {
                            // ObjectItems takes the same {"Id":n} JSON shape that GetPropertyValue
                            // builds for object properties, for example {"Id":42}.
                            string itemPageJson = "{\"Id\":" + itemPage.Id.ToString() + "}";

                            itemPropertyAction.Put(new ItemPropertyPutRequest()
                            {
                                Id = taskProperty.Id,
                                ObjectItems = itemPageJson,
                                ItemId = taskItemId,
                                MetaItemPropertyId = taskProperty.MetaItemPropertyId
                            });
                        }
                    }
                }

                // Get the PageName Prop
                ItemPropertyDto pageNameProp = properties.FirstOrDefault(x => x.Name == "PageName");
                // PageName is copied as a plain word value onto the task's own PageName property.
                if (pageNameProp != null && !string.IsNullOrEmpty(pageNameProp.PropertyValueWord))
                {
                    string pageName = pageNameProp.PropertyValueWord;

                    // Now get the Existing Item for this value
                    ItemPropertyDto taskProperty = taskPropertyList.Where(p => p.Name.Equals(SystemConstants.TaskProperty_PageName)).FirstOrDefault();

                    if (taskProperty != null)
                    {
                        ItemPropertyPutRequest putRequest = new ItemPropertyPutRequest
                        {
                            Id = taskProperty.Id,
                            ItemId = taskProperty.ItemId,
                            MetaItemPropertyId = taskProperty.MetaItemPropertyId,
                            ValueWord = pageName
                        };

                        itemPropertyAction.Put(putRequest);
                    }
                }
            }
            catch (Exception ex)
            {
                // The package JSON is logged together with the error so a failed property import
                // can be traced; the exception is swallowed and the task import still reports
                // success.
                TestSyncLibrary.Common.Logger.Info("ImportProperties: " + propertyJson);
                TestSyncLibrary.Common.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Get Component Id by Component Name
        /// Check the UI Components, and Property Components
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private int GetComponentId(string name)
        {
            // Only top-level items (parent null) of the UI Components meta item are searched
            // first, then those of Property Components. A return of 0 means neither has the name,
            // and the caller treats it as no match.
            MetaItem metaItemUIComponent = _metaItemRepository.GetMetaItemByName("UI Components").FirstOrDefault();
            Repository.Models.Item componentItem = _itemRepository.GetItemByNameAndParentIdAndMetaitem(metaItemUIComponent.Id, null, name);
            if (componentItem == null)
            {
                MetaItem metaItemPropertyComponent = _metaItemRepository.GetMetaItemByName("Property Components").FirstOrDefault();
                componentItem = _itemRepository.GetItemByNameAndParentIdAndMetaitem(metaItemPropertyComponent.Id, null, name);
            }
            if (componentItem == null)
            {
                TestSyncLibrary.Common.Logger.Error("Component NOT found: " + name);
                return 0;
            }

            return componentItem.Id;
        }

        #region Private Methods

        private bool InitializeRepositories()
        {
            // Without a database context no repository or action is created, and the false result
            // tells the caller so.
            if (TenantDbContext == null)
            {
                return false;
            }

            _viewRepository = new ViewRepository(TenantDbContext);
            _importMappingRepository = new ImportMappingRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
            itemAction = new ItemAction(TenantDbContext, MongoDatabase);
            itemPropertyAction = new ItemPropertyAction(TenantDbContext, MongoDatabase);
            itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
            metaItemPropertyAction = new MetaItemPropertyAction(TenantDbContext, MongoDatabase);
            importLogAction = new ImportLogAction(TenantDbContext, MongoDatabase);
            viewAction = new ViewAction(TenantDbContext, MongoDatabase);
            metaItemAction = new MetaItemAction(TenantDbContext, MongoDatabase);

            return true;
        }

        private List<Word> GetWordList(IEnumerable<ICView> repoViews)
        {
            // Collects the word ids of every view, duplicates included, and loads the words in
            // batches.
            List<int> wordIds = new List<int>();
            List<int> ids;
            const int itemPerPage = 999;
            List<Word> finalWords = new List<Word>();

            foreach (ICView view in repoViews)
            {
                foreach (ViewWord word in view.Words)
                {
                    wordIds.Add(word.WordId);
                }
            }

            // Each repository call gets at most 999 ids: with 2500 ids the loop runs for i = 0,
            // 999 and 1998, fetching 999, 999 and 502 ids.
            for (int i = 0; i < wordIds.Count; i += itemPerPage)
            {
                ids = wordIds.Skip(i).Take(itemPerPage).ToList();

                IEnumerable<Word> wordList = _wordRepository.GetAllWords(ids);
                finalWords.AddRange(wordList);
            }

            return finalWords;
        }
        #region Request Validation

        private bool ValidateRequest(ImportMappingJsonRequest request, ImportMappingCRUDResponse response)
        {
            try
            {
                // Starting from 400 means every early false return carries it; on success the code
                // is reset to null so the caller can set its own.
                response.StatusCode = "400";
                if (request.Id <= 0 || string.IsNullOrEmpty(request.MappingJson) || string.IsNullOrEmpty(request.Name))
                {
                    response.StatusMessage = string.Format(TestSyncLibrary.Resources.Resources.Resource.RequiredFieldMessage);
                    return false;
                }

                // The record must exist before an update is allowed; a missing id gives
                // RecordNotFound.
                ImportMappings record = _importMappingRepository.GetMappingById(request.Id);
                if (record == null)
                {
                    response.StatusMessage = string.Format(TestSyncLibrary.Resources.Resources.Resource.RecordNotFound, SystemMetaItems.ImportMappings);
                    return false;
                }

                // The uniqueness check runs only when the name changes, so saving a mapping under
                // its own name passes.
                if (record.Name != request.Name)
                {
                    if (IsImportMappingNameAlreadyExist(request.Name))
                    {
                        response.StatusMessage = string.Format(TestSyncLibrary.Resources.Resources.Resource.ImportMappingNameAlreadyExist);
                        return false;
                    }
                }

                response.StatusCode = null;
                return true;
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage +
                                                                ex.Message;

                return false;
            }
        }

        private bool ValidateRequest(ImportMappingDeleteRequest request, ImportMappingCRUDResponse response)
        {
            try
            {
                response.StatusCode = "400";
                // Only the id is checked for a delete; the mapping must exist, whatever its status
                // holds.
                if (request.Id <= 0)
                {
                    response.StatusMessage = string.Format(TestSyncLibrary.Resources.Resources.Resource.RequiredFieldMessage);
                    return false;
                }

                if (!IsMappingExists(request.Id))
                {
                    response.StatusMessage = string.Format(TestSyncLibrary.Resources.Resources.Resource.RecordNotFound, SystemMetaItems.ImportMappings);
                    return false;
                }

                response.StatusCode = null;
                return true;
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage +
                                                                ex.Message;

                return false;
            }
        }

        private bool ValidateRequest(CreateImportMappingRequest request, ImportMappingCRUDResponse response)
        {
            try
            {
                response.StatusCode = "400";
                if (string.IsNullOrEmpty(request.Name) || request.CombinedViewId <= 0 || string.IsNullOrEmpty(request.MappingJson))
                {
                    response.StatusMessage = string.Format(TestSyncLibrary.Resources.Resources.Resource.RequiredFieldMessage);
                    return false;
                }

                // Names must be unique across the mappings GetMappingByName returns; this runs
                // before the view check, so a duplicate name is reported even when the view is
                // also missing.
                if (IsImportMappingNameAlreadyExist(request.Name))
                {
                    response.StatusMessage = string.Format(TestSyncLibrary.Resources.Resources.Resource.ImportMappingNameAlreadyExist);
                    return false;
                }

                // The target view must exist by id; its type is not checked here.
                if (!IsViewExists(request.CombinedViewId))
                {
                    response.StatusMessage = string.Format(TestSyncLibrary.Resources.Resources.Resource.RecordNotFound, "View");
                    return false;
                }

                response.StatusCode = null;
                return true;
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage +
                                                                ex.Message;

                return false;
            }
        }

        private bool IsFileExist(string fileName)
        {
            // File.Exists returns false rather than throwing for a missing file, a null or invalid
            // path, or a path the process has no permission to read.
            bool fileExists = File.Exists(fileName);

            return fileExists;
        }

        private bool IsViewExists(int viewId)
        {
            bool exist = true;

            if (_viewRepository.GetView(viewId) == null)
            {
                exist = false;
            }

            return exist;
        }

        private bool IsImportMappingNameAlreadyExist(string mappingName)
        {
            bool exist = false;

            // Any mapping returned for the name counts as taken.
            if (_importMappingRepository.GetMappingByName(mappingName).FirstOrDefault() != null)
            {
                exist = true;
            }

            return exist;
        }

        private bool IsMappingExists(int mappingId)
        {
            bool exist = true;

            if (_importMappingRepository.GetMappingById(mappingId) == null)
            {
                exist = false;
            }

            return exist;
        }
        #endregion
        private Repository.Models.Item ImportData(CSVRecord csvRecordLine, MetaItemViewDto metaItemViewDto, List<MetaItem> userMetaItem, bool isNewLineStarted, int lineNo, string fileName)
        {
            // Imports one mapping node of the row and then, only if it produced an item, each
            // child node below it depth-first with isNewLineStarted false. For a root with
            // children A and B the stack goes: push root, push A, A's subtree, pop A, push B, B's
            // subtree, pop B; the root's id is left for Post to clear.
            Repository.Models.Item item = ImportItem(csvRecordLine, metaItemViewDto, userMetaItem, isNewLineStarted, lineNo, fileName);

            if (item != null)
            {
                foreach (MetaItemViewDto metaItem in metaItemViewDto.ViewMetaItems)
                {
                    Repository.Models.Item childItem = ImportData(csvRecordLine, metaItem, userMetaItem, false, lineNo, fileName);
                    if (childItem != null)
                    {
                        // A child that returned an item has pushed its id, so it is popped here
                        // once its subtree is done, leaving this node's id on top for the next
                        // sibling.
                        itemStack.Pop();
                    }
                }
            }

            return item;
        }

        private Repository.Models.Item GetChildItemsByName(string itemName, int? parentId, int metaItemId)
        {
            TestSyncLibrary.Common.Dto.ItemDto childItem = null;
            // Only a non-empty name under a real parent id (not null and not 0) is searched; only
            // the parent's direct children are loaded, and the name must match exactly, case
            // included.
            if (!string.IsNullOrEmpty(itemName) && parentId.HasValue && parentId != 0)
            {
                ItemListResponse itemListResponse = itemAction.Get(new ChildItemsRequest()
                {
                    Id = parentId.Value,
                    IncludeChildItems = false,
                    IncludeProperties = false
                });
                if (itemListResponse != null && itemListResponse.Items != null)
                {
                    childItem = itemListResponse.Items.Where(obj => obj.Name.Equals(itemName)).FirstOrDefault();
                }
            }
            if (childItem == null)
            {
                return null;
            }
            // Only Id and Name are filled in; the caller reads just the id.
            return new Repository.Models.Item()
            {
                Id = childItem.Id,
                Name = childItem.Name,
            };
        }

        private Repository.Models.Item ImportItem(CSVRecord csvRecordLine, MetaItemViewDto metaItemViewDto, List<MetaItem> userMetaItem, bool isNewLineStarted, int lineNo, string fileName)
        {
            ItemCRUDResponse createItemResponse = null;
            // The name column is the mapping property with Id -1; without it, or without a CSV
            // header for it, the node is only logged as unmapped.
            MetaItemPropertyViewDto nameProperty = GetNameProperty(metaItemViewDto);

            try
            {
                if (nameProperty != null && !string.IsNullOrEmpty(nameProperty.CSVHeaderName))
                {
                    // The cell in the name column decides whether this node produces an item for
                    // the row.
                    string itemName = csvRecordLine[nameProperty.CSVHeaderName];

                    // A blank name reuses the id stored for this column by an earlier row: rows
                    // "Alpha,Task1" then ",Task2" put Task2 under Alpha. The id is pushed like a
                    // new item so ImportData's pop stays balanced, and nothing is logged or
                    // re-imported for it.
                    if (string.IsNullOrEmpty(itemName))
                    {
                        if (itemDictionary.ContainsKey(nameProperty.CSVHeaderName))
                        {
                            itemStack.Push(itemDictionary[nameProperty.CSVHeaderName]);
                            createItemResponse = new ItemCRUDResponse() { Id = itemDictionary[nameProperty.CSVHeaderName], StatusMessage = "200" };
                            return new Repository.Models.Item() { Id = createItemResponse.Id };
                        }
                        // With no earlier value for the column, this node and its whole subtree
                        // are skipped for the row.
                        return null;
                    }

                    // Only a root node with a non-empty name clears the memory, so a row that
                    // starts a new root item never continues items of earlier rows.
                    if (isNewLineStarted)
                    {
                        itemDictionary.Clear();
                    }
                    bool isItemExisting = false;
                    // The parent is the nearest enclosing item already handled in this row, or
                    // null for the root node.
                    int? parentId = itemStack.Count > 0 ? (int?)itemStack.Peek() : null;
                    // MetaItem and Link nodes are matched by name across the whole meta item,
                    // ignoring case and deleted items; Child nodes are matched only among the
                    // parent's direct children.
                    if (metaItemViewDto.FetchType == TestSyncLibrary.Common.Enums.FetchType.MetaItem ||
                                metaItemViewDto.FetchType == TestSyncLibrary.Common.Enums.FetchType.Link)
                    {
                        // CheckForDuplicateItemName returns true when the name is free, hence the
                        // negation.
                        isItemExisting = !CheckForDuplicateItemName(itemName, metaItemViewDto.Id, userMetaItem);
                        if (isItemExisting)
                        {
                            // The id of the existing item is taken from the first item with this
                            // exact name in the meta item.
                            Repository.Models.Item existingItem = _itemRepository.GetItemByNameAndMetaItemId(itemName, metaItemViewDto.Id).FirstOrDefault();
                            {
                                if (existingItem != null)
                                {
                                    createItemResponse = new ItemCRUDResponse()
                                    {
                                        Id = existingItem.Id,
                                        StatusCode = "200"
                                    };
                                }
                            }
                        }
                    }
                    else if (metaItemViewDto.FetchType == TestSyncLibrary.Common.Enums.FetchType.Child && parentId.HasValue)
                    {
                        // An existing child with the same name is reused, so importing the same
                        // row twice does not duplicate children.
                        Repository.Models.Item childItem = GetChildItemsByName(itemName, parentId.Value, metaItemViewDto.Id);
                        if (childItem != null)
                        {
                            isItemExisting = true;
                            createItemResponse = new ItemCRUDResponse()
                            {
                                Id = childItem.Id,
                                StatusCode = "200"
                            };
                        }
                    }
                    // Anything not found is created. Link items get no parent because they are
                    // tied to it by a relation below, and items with no parent on the stack are
                    // created top-level.
                    if (!isItemExisting)
                    {
                        createItemResponse = itemAction.Post(new ItemPostRequest()
                        {
                            Name = itemName,
                            MetaItemId = metaItemViewDto.Id,
                            ParentId = !parentId.HasValue || metaItemViewDto.FetchType == TestSyncLibrary.Common.Enums.FetchType.Link ? null : parentId.Value,
                        });
                    }
                    // Reused and created items both carry status 200 here; a failed create is only
                    // logged and returns null, so its children are not imported.
                    if (createItemResponse.StatusCode == "200")
                    {
                        if (isItemExisting)
                        {
                            LogImportedData(new ImportLog()
                            {
                                Comments = "Existing Item",
                                CSVHeaderName = nameProperty.CSVHeaderName,
                                CSVRowNo = lineNo,
                                EntityName = "Item",
                                FIleName = fileName,
                                IsExisting = true,
                                ItemName = itemName,
                                NewId = createItemResponse.Id
                            });
                        }
                        else
                        {
                            LogImportedData(new ImportLog()
                            {
                                CSVHeaderName = nameProperty.CSVHeaderName,
                                CSVRowNo = lineNo,
                                EntityName = "Item",
                                FIleName = fileName,
                                IsExisting = false,
                                ItemName = itemName,
                                NewId = createItemResponse.Id
                            });
                        }
                        // Pushing here makes this item the parent for this node's children in
                        // ImportData; the latest id per name column is then recorded for blank
                        // cells in later rows.
                        itemStack.Push(createItemResponse.Id);
                        if (itemDictionary.ContainsKey(nameProperty.CSVHeaderName))
                        {
                            itemDictionary[nameProperty.CSVHeaderName] = createItemResponse.Id;
                        }
                        else
                        {
                            itemDictionary.Add(nameProperty.CSVHeaderName, createItemResponse.Id);
                        }
                        //item property import
                        ImportProperties(csvRecordLine, createItemResponse.Id, metaItemViewDto.ViewProperties.Where(obj => obj.Id > 0 && !string.IsNullOrEmpty(obj.CSVHeaderName)), lineNo, fileName);
                        // For Link nodes a relation from this item to the parent is added unless
                        // one already exists for the pair, and each outcome is logged; without a
                        // parent nothing is linked and that is logged instead.
                        if (metaItemViewDto.FetchType == TestSyncLibrary.Common.Enums.FetchType.Link)
                        {
                            if (parentId.HasValue)
                            {
                                ItemRelation existingRelation = GetExistingRelation(createItemResponse.Id, parentId.Value);
                                if (existingRelation == null)
                                {
                                    ItemRelationPostRequest createItemRelationRequest = new ItemRelationPostRequest()
                                    {
                                        FromItemId = createItemResponse.Id,
                                        ToItemId = parentId.Value
                                    };
                                    // The relation result decides only the log entry; a failed
                                    // relation does not undo the item or stop its children.
                                    ItemRelationCRUDResponse createItemRelationResponse = itemRelationAction.Post(createItemRelationRequest);
                                    if (createItemRelationResponse.StatusCode == "200")
                                    {
                                        LogImportedData(new ImportLog()
                                        {
                                            CSVHeaderName = nameProperty.CSVHeaderName,
                                            CSVRowNo = lineNo,
                                            EntityName = "ItemRelation",
                                            FIleName = fileName,
                                            IsExisting = false,
                                            ItemName = itemName,
                                            NewId = createItemRelationResponse.Id
                                        });
                                    }
                                    else
                                    {
                                        LogImportedData(new ImportLog()
                                        {
                                            Comments = createItemRelationResponse.StatusMessage,
                                            CSVHeaderName = nameProperty.CSVHeaderName,
                                            CSVRowNo = lineNo,
                                            EntityName = "ItemRelation",
                                            FIleName = fileName,
                                            ItemName = itemName
                                        });
                                    }
                                }
                                else
                                {
                                    LogImportedData(new ImportLog()
                                    {
                                        Comments = "Existin Item Relation",
                                        CSVHeaderName = nameProperty.CSVHeaderName,
                                        CSVRowNo = lineNo,
                                        EntityName = "ItemRelation",
                                        FIleName = fileName,
                                        IsExisting = true,
                                        ItemName = itemName,
                                        NewId = existingRelation.Id
                                    });
                                }
                            }
                            else
                            {
                                LogImportedData(new ImportLog()
                                {
                                    Comments = "No relation Created, From Item is not available",
                                    CSVHeaderName = nameProperty.CSVHeaderName,
                                    CSVRowNo = lineNo,
                                    EntityName = "ItemRelation",
                                    FIleName = fileName,
                                    ItemName = itemName
                                });
                            }
                        }
                    }
                    else
                    {
                        // A failed create is logged with the message the item action returned.
                        LogImportedData(new ImportLog()
                        {
                            Comments = createItemResponse.StatusMessage,
                            CSVHeaderName = nameProperty.CSVHeaderName,
                            CSVRowNo = lineNo,
                            EntityName = "Item",
                            FIleName = fileName,
                            ItemName = itemName
                        });
                    }
                }
                else
                {
                    // Unmapped nodes are logged under the name column's header, else its property
                    // name, else an empty string when there is no name property.
                    LogImportedData(new ImportLog()
                    {
                        Comments = "Either mapping is missing or column value is empty",
                        CSVHeaderName = nameProperty != null ? !string.IsNullOrEmpty(nameProperty.CSVHeaderName) ? nameProperty.CSVHeaderName : nameProperty.Name : string.Empty,
                        CSVRowNo = lineNo,
                        FIleName = fileName
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions go to the application log only, not to the import log.
                TestSyncLibrary.Common.Logger.Error(ex);
            }
            // A null createItemResponse covers both missing-mapping rows and exceptions, and a
            // failed create pushed nothing either. In both cases ImportData does not recurse and
            // the parent pops nothing for this call.
            if (createItemResponse == null || createItemResponse.StatusCode != "200")
            {
                return null;
            }
            return new Repository.Models.Item()
            {
                Id = createItemResponse.Id
            };
        }

        private ItemRelation GetExistingRelation(int fromItemId, int toItemId)
        {
            // Any relation row found for the two ids counts as existing; the first one returned is
            // used.
            return _itemRelationRepository.GetItemRelationsByItemIds(fromItemId, toItemId).FirstOrDefault();
        }

        public void LogImportedData(ImportLog log)
        {
            // Copies the log fields into a create request one to one.
            CreateImportLogRequest request = new CreateImportLogRequest()
            {
                Comments = log.Comments,
                CSVHeaderName = log.CSVHeaderName,
                CSVRowNo = log.CSVRowNo,
                EntityName = log.EntityName,
                FIleName = log.FIleName,
                IsExisting = log.IsExisting,
                ItemName = log.ItemName,
                NewId = log.NewId
            };
            // The result of the post is not checked, so a failed log write does not stop the
            // import.
            importLogAction.Post(request);
        }

        private void ImportProperties(CSVRecord csvRecordLine, int itemID, IEnumerable<MetaItemPropertyViewDto> properties, int lineNo, string fileName)
        {
            try
            {
                // Only mapped properties with a real id and a CSV header reach here, because
                // ImportItem filters them; the name property with Id -1 is never written as a
                // property.
                foreach (MetaItemPropertyViewDto propertyViewDTO in properties)
                {
                    string propertyValue = csvRecordLine[propertyViewDTO.CSVHeaderName];
                    MetaItemPropertyValueType metaItemPropertyValueType = MetaItemPropertyValueType.None;
                    // Only a non-empty cell is converted; an empty cell stays empty and is not
                    // written.
                    if (!string.IsNullOrEmpty(propertyValue))
                    {
                        propertyValue = GetPropertyValue(csvRecordLine[propertyViewDTO.CSVHeaderName], propertyViewDTO.Id, out metaItemPropertyValueType);
                    }
                    // A non-empty value after conversion means the cell was valid for its type;
                    // for example "maybe" for a Boolean property converts to empty and is not
                    // written.
                    if (!string.IsNullOrEmpty(propertyValue))
                    {
                        ItemPropertyByMetaItemPropertyIdRequest itemPropertyByMetaItemPropertyIdRequest = new ItemPropertyByMetaItemPropertyIdRequest()
                        {
                            Id = itemID,
                            MetaItemPropertyId = propertyViewDTO.Id
                        };
                        // The existing property id is looked up so that Put updates it; it stays 0
                        // when none exists, and that zero also marks the log entry as new.
                        ItemPropertyResponse itemPropertyResponse = itemPropertyAction.Get(itemPropertyByMetaItemPropertyIdRequest);
                        int itemPropertyID = 0;
                        if (itemPropertyResponse.StatusCode == "200")
                        {
                            itemPropertyID = itemPropertyResponse.ItemProperty.Id;
                        }
                        ItemPropertyPutRequest itemPropertyPutRequest = new ItemPropertyPutRequest()
                        {
                            Id = itemPropertyID,
                            ItemId = itemID,
                            MetaItemPropertyId = propertyViewDTO.Id,
                            // Put encrypts a password itself, so it gets the cell text; the log keeps the encrypted one.
                            ValueWord = (metaItemPropertyValueType == MetaItemPropertyValueType.Object || metaItemPropertyValueType == MetaItemPropertyValueType.ObjectMultiSelect) ? null : metaItemPropertyValueType == MetaItemPropertyValueType.Password ? csvRecordLine[propertyViewDTO.CSVHeaderName] : propertyValue,
                            ObjectItems = (metaItemPropertyValueType == MetaItemPropertyValueType.Object || metaItemPropertyValueType == MetaItemPropertyValueType.ObjectMultiSelect) ? propertyValue : null
                        };
                        // Object and ObjectMultiSelect values go in ObjectItems with ValueWord
                        // null; every other type goes in ValueWord.
                        ItemPropertyCRUDResponse itemPropertyCRUDResponse = itemPropertyAction.Put(itemPropertyPutRequest);
                        if (itemPropertyCRUDResponse.StatusCode == "200")
                        {
                            if (itemPropertyID == 0)
                            {
                                LogImportedData(new ImportLog()
                                {
                                    CSVHeaderName = propertyViewDTO.CSVHeaderName,
                                    CSVRowNo = lineNo,
                                    EntityName = "ItemProperty",
                                    FIleName = fileName,
                                    IsExisting = false,
                                    ItemName = propertyValue,
                                    NewId = itemPropertyCRUDResponse.Id
                                });
                            }
                            else
                            {
                                LogImportedData(new ImportLog()
                                {
                                    Comments = "Existing Property",
                                    CSVHeaderName = propertyViewDTO.CSVHeaderName,
                                    CSVRowNo = lineNo,
                                    EntityName = "ItemProperty",
                                    FIleName = fileName,
                                    IsExisting = true,
                                    ItemName = propertyValue,
                                    NewId = itemPropertyCRUDResponse.Id
                                });
                            }
                        }
                        else
                        {
                            LogImportedData(new ImportLog()
                            {
                                Comments = itemPropertyCRUDResponse.StatusMessage,
                                CSVHeaderName = propertyViewDTO.CSVHeaderName,
                                CSVRowNo = lineNo,
                                EntityName = "ItemProperty",
                                FIleName = fileName,
                                ItemName = propertyValue
                            });
                        }
                    }
                    else if (csvRecordLine.Field.Count(obj => obj.Name == propertyViewDTO.Name) > 0
                        && propertyValue != csvRecordLine[propertyViewDTO.Name])
                    {
                        // Reached when the value is empty while a column named like the property,
                        // not like its header, holds something else, for example a Date cell with
                        // text that fails to parse.
                        LogImportedData(new ImportLog()
                        {
                            Comments = "Data Validation Issue",
                            CSVHeaderName = propertyViewDTO.CSVHeaderName,
                            CSVRowNo = lineNo,
                            EntityName = "ItemProperty",
                            FIleName = fileName,
                            ItemName = propertyValue
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception skips the remaining properties of this item and is logged, but the
                // row and its children go on.
                TestSyncLibrary.Common.Logger.Error(ex);
            }
        }

        private string GetPropertyValue(string propertyValue, int metaItemPropertyID, out MetaItemPropertyValueType propertyValueType)
        {
            // An empty string is returned for any value that does not convert or whose meta item
            // property cannot be read, and callers skip empty results.
            string returnValue = "";
            MetaItemPropertyRequest metaItemPropertyRequest = new MetaItemPropertyRequest()
            {
                Id = metaItemPropertyID
            };
            MetaItemPropertyResponse metaItemPropertyResponse = metaItemPropertyAction.Get(metaItemPropertyRequest);
            propertyValueType = MetaItemPropertyValueType.None;
            if (metaItemPropertyResponse != null && metaItemPropertyResponse.StatusCode == "200")
            {
                MetaItemPropertyDto metaItemProperty = metaItemPropertyResponse.MetaItemProperty;
                // The ValueType text is parsed ignoring case; a name that is not in the enum
                // throws and ends the caller's property loop for this item.
                propertyValueType = (MetaItemPropertyValueType)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemProperty.ValueType, true);
                switch (propertyValueType)
                {
                    // Text-like types are stored exactly as the cell holds them.
                    case MetaItemPropertyValueType.None:
                    case MetaItemPropertyValueType.FreeValue:
                    case MetaItemPropertyValueType.FreeValueMultiLine:
                    case MetaItemPropertyValueType.Hyperlink:
                    case MetaItemPropertyValueType.URL:
                    case MetaItemPropertyValueType.MultiLineEditor:
                    case MetaItemPropertyValueType.Image:
                    case MetaItemPropertyValueType.Calculated:
                        returnValue = propertyValue;
                        break;
                    case MetaItemPropertyValueType.Password:
                        // A Password column is encrypted, so the import log never holds the cell
                        // text.
                        returnValue = CryptorEngine.Encrypt(propertyValue, true);
                        break;
                    case MetaItemPropertyValueType.Date:
                        DateTime date;
                        if (DateTime.TryParse(propertyValue, out date))
                        {
                            // Dates become year-month-day without zero padding, so month 3 and day
                            // 5 end in -3-5; the parse uses the current culture.
                            returnValue = string.Format("{0}-{1}-{2}", date.Year, date.Month, date.Day);
                        }
                        break;
                    case MetaItemPropertyValueType.Boolean:
                        // The upper-cased cell must equal one of these tokens; the No list is
                        // checked first, and anything in neither list converts to empty.
                        string[] arrYes = { "JA", "TRUE", "YES", "1" };
                        string[] arrNo = { "NEE", "FALSE", "NO", "0" };
                        if (arrNo.Contains(propertyValue.ToUpper()))
                        {
                            returnValue = "false";
                        }
                        else if (arrYes.Contains(propertyValue.ToUpper()))
                        {
                            returnValue = "true";
                        }
                        break;
                    case MetaItemPropertyValueType.Number:
                    case MetaItemPropertyValueType.Currency:
                        decimal number;
                        // The number is parsed and written back using the current culture's
                        // format.
                        if (Decimal.TryParse(propertyValue, out number))
                        {
                            returnValue = number.ToString();
                        }
                        break;
                    case MetaItemPropertyValueType.Time:
                        DateTime time;
                        if (DateTime.TryParse(propertyValue, out time))
                        {
                            // Times keep hour and minute only, without padding, so 09:05 gives
                            // 9:5.
                            returnValue = string.Format("{0}:{1}", time.Hour, time.Minute);
                        }
                        break;
                    case MetaItemPropertyValueType.Object:
                    case MetaItemPropertyValueType.User:
                    case MetaItemPropertyValueType.UserMulti:
                    case MetaItemPropertyValueType.OutcomeChoice:
                        // The cell is the name of an item of the property's value meta item; a
                        // missing item is created, so importing can add items of that type. The
                        // result is {"Id":n} JSON, or empty if the create fails.
                        Repository.Models.Item item = _itemRepository.GetItemByNameAndMetaItemId(propertyValue, metaItemProperty.ValueMetaItemId.Value).FirstOrDefault();
                        if (item != null)
                        {
                            returnValue = "{\"Id\":" + item.Id.ToString() + "}";
                        }
                        else
                        {
                            ItemCRUDResponse createRelatedItem = itemAction.Post(new ItemPostRequest
                            {
                                Name = propertyValue,
                                MetaItemId = metaItemProperty.ValueMetaItemId.Value
                            });
                            if (createRelatedItem.StatusCode == "200")
                            {
                                returnValue = "{\"Id\":" + createRelatedItem.Id + "}";
                            }
                        }
                        break;
                    case MetaItemPropertyValueType.ObjectMultiSelect:
                        // The cell holds comma-separated names, each trimmed and then found or
                        // created like a single object value.
                        string[] multiValues = propertyValue.Split(',');
                        string multiValue = "";
                        foreach (string value in multiValues)
                        {
                            string addValue = "";
                            Repository.Models.Item addItem = _itemRepository.GetItemByNameAndMetaItemId(value.Trim(), metaItemProperty.ValueMetaItemId.Value).FirstOrDefault();
                            if (addItem != null)
                            {
                                addValue = "{\"Id\":" + addItem.Id.ToString() + "}";
                            }
                            else
                            {
                                ItemCRUDResponse createItem = itemAction.Post(new ItemPostRequest
                                {
                                    Name = value.Trim(),
                                    MetaItemId = metaItemProperty.ValueMetaItemId.Value
                                });
                                if (createItem.StatusCode == "200")
                                {
                                    addValue = "{\"Id\":" + createItem.Id.ToString() + "}";
                                }
                            }
                            if (string.IsNullOrEmpty(multiValue))
                            {
                                multiValue = addValue;
                            }
                            else
                            {
                                multiValue = multiValue + "," + addValue;
                            }
                        }
                        // The {"Id":n} parts contain no comma, so a comma means more than one
                        // entry and the list is wrapped as a JSON array: "Red, Blue" becomes
                        // [{"Id":4},{"Id":9}], while "Red" alone stays {"Id":4}.
                        if (multiValue.Contains(','))
                        {
                            multiValue = "[" + multiValue + "]";
                        }
                        returnValue = multiValue;
                        break;
                }
            }
            return returnValue;
        }

        private bool CheckForDuplicateItemName(string itemName, int metaItemId, List<MetaItem> userMetaItem)
        {
            // Returns true when the name is free, and an empty name always counts as free.
            if (!string.IsNullOrEmpty(itemName))
            {
                if (IsItemExistsWithName(metaItemId, itemName))
                {
                    return false;
                }
                // When the meta item is one of the SystemUser meta items, the name must be free in
                // every one of them, so a name used in one user type blocks it in the others.
                if (userMetaItem.Any(i => i.Id == metaItemId))
                {
                    foreach (MetaItem i in userMetaItem)
                    {
                        if (IsItemExistsWithName(i.Id, itemName))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private bool IsItemExistsWithName(int metaItemId, string itemName)
        {
            try
            {
                // Items whose status JSON holds a Deleted entry are left out, so a deleted item's
                // name can be used again.
                List<Repository.Models.Item> itemList = _itemRepository.GetItemsByMetaItem(metaItemId, false).Where(w => !this.GetDtoListObject<StatusDto>(w.Status).Any(ws => ws.Status.Equals((int)EntityStatus.Deleted))).ToList();

                List<int> wordIds = new List<int>();
                List<int> ids;
                const int itemPerPage = 999;
                List<Word> finalWords = new List<Word>();

                foreach (Repository.Models.Item item in itemList)
                {
                    // Only words with the Name purpose are compared; other words of the item are
                    // ignored.
                    foreach (ItemWord obj in item.Words.Where(obj => obj.WordPurpose == (int)WordPurpose.Name))
                    {
                        wordIds.Add(obj.WordId);
                    }
                }

                // Words are loaded in batches of at most 999 ids, the same way GetWordList does.
                for (int i = 0; i < wordIds.Count; i += itemPerPage)
                {
                    ids = wordIds.Skip(i).Take(itemPerPage).ToList();

                    IEnumerable<Word> wordList = _wordRepository.GetAllWords(ids);
                    finalWords.AddRange(wordList);
                }

                // Both sides are lower-cased, so "Alpha" matches "ALPHA".
                return finalWords.Any(x => x.Value.ToLower().Equals(itemName.ToLower()));
            }
            catch (Exception ex)
            {
                // Any error is logged and reported as not existing, which makes
                // CheckForDuplicateItemName treat the name as free.
                TestSyncLibrary.Common.Logger.Error(ex);
            }
            return false;
        }

        private MetaItemPropertyViewDto GetNameProperty(MetaItemViewDto metaItemViewDto)
        {
            // The mapping marks the name column with Id -1; null comes back when there is no such
            // property or no property list at all.
            MetaItemPropertyViewDto metaitemViewDto = null;

            if (metaItemViewDto != null && metaItemViewDto.ViewProperties != null)
            {
                metaitemViewDto = metaItemViewDto.ViewProperties.FirstOrDefault(obj => obj.Id == -1);
            }
            return metaitemViewDto;
        }

        private bool RollbackImportedRecordForFile(string fileName)
        {
            ImportRollbackRequest request = new ImportRollbackRequest()
            {
                FileName = fileName
            };
            // Asks the import log action to undo what was logged under this file name; only status
            // 200 counts as success.
            ImportLogRollbackResponse importLogRollbackResponse = importLogAction.Rollback(request);

            if (importLogRollbackResponse.StatusCode == "200")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
