/*
 * Handles several setup requests through overloaded Post methods. These check SharePoint sign-in
 * against a language and an app catalog site, store directory sync settings and link a sync task
 * to them, move a product's tasks from the host-enterprise-1 task type to another task type, and
 * accept an export request. The constructor builds every helper action and repository over the
 * tenant database, and all handlers share them. The task move runs in a fixed order.
 * GetMovableTasks groups tasks by role and loads their steps, MoveTasksToOrgEnterprise retypes
 * tasks, steps and properties using GetMetaItemPropertyMapping, and then roles are related to
 * their tasks and to the admin. A handler error becomes a response with status "500" and the
 * exception message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemRelationActions;
using TestSyncLibrary.Actions.ValidationActions;
using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Actions.TaskActions;
using TestSyncLibrary.Actions.ItemMetaitemRelationPropertyActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using ExportActions;
using TestSyncLibrary.Library.SharePoint;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using TestSyncLibrary.Actions.AppActions;

namespace TestSyncLibrary.Actions.WebShopActions
{
    /// <summary>
    /// TenantDbContext, MongoDatabase and UserId come from AbstractAction through the constructor's
    /// base call, and every handler below reads them.
    /// </summary>
    public class WebShopAction : AbstractAction
    {
        /// <summary>
        /// Helper actions, each built once in InitializeRepositories over the same tenant context
        /// and Mongo handle and reused by every handler.
        /// </summary>
        ItemAction itemAction;
        ItemRelationAction itemRelationAction;
        ItemPropertyAction itemPropertyAction;
        
        MetaItemAction metaItemAction;
        SharePointExportAction sharePointExportAction;
        
        ItemRelationPropertyAction itemRelationPropertyAction;        
        TaskAction taskAction;
        ValidationAction validationAction;   
        
        ItemMetaitemRelationPropertyAction itemMetaitemRelationPropertyAction;
        MetaItemPropertyAction metaItemPropertyAction;
        SharePointViewExportAction sharePointViewExportAction;


        /// <summary>
        /// Repositories that take only the tenant context; the task-move methods use them to read
        /// and update items, properties and meta items directly.
        /// </summary>
        ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
        ItemRepository _itemRepository;
        ItemPropertyRepository _itemPropertyRepository;
        AppExportLogRepository _appExportLogRepository;
        MetaItemRelationRepository _metaItemRelationRepository;
        MetaItemRepository _metaItemRepository;
        ItemRelationRepository _itemRelationRepository;
        ItemServiceRelationRepository _itemServiceRelationRepository;
        MetaItemPropertyWordRepository _metaItemPropertyWordRepository;
        MetaItemPropertyRepository _metaItemPropertyRepository;
        ViewRepository _viewRepository;
        PermissionMetaItemRepository _permissionMetaItemRepository;

        /// <summary>
        /// Id of the directory sync service item, found or created by Post(ADConnectorRequest) and
        /// then used to read that item's properties; it stays on the instance after the call.
        /// </summary>
        private int applicationItemId;
        private int webapplicationId;
        private int StartportalId;
        private int OrganizationportalId;
        private int processportalId;
        private int projectportalId;
        private int externalcustomerportalId;
        private int powerapppId;
        private int zaaktypeId;
        private int zaakId;
        private int documentId;
        private int zaakworkflowId;
        private int enterpriseId;




        OAuthAction oAuthAtion;
        SharePointCredentials spCredential;



        /// <summary>
        /// The boolean result of InitializeRepositories is ignored, so with a null tenant context
        /// every helper field stays null; only the login and export handlers then work, since they
        /// touch none of those fields.
        /// </summary>
        public WebShopAction(IGenericDatabase TenantDbContext, MongoDatabase? MongoDatabase, int? userId) : base(TenantDbContext, MongoDatabase, userId)
        {

            InitializeRepositories();
        }

        /// <summary>
        /// Returns true after building all helpers, or false when there is no tenant context;
        /// actions receive the tenant context and the Mongo handle, while repositories receive only
        /// the tenant context.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext != null)
            {
                itemAction = new ItemAction(TenantDbContext, MongoDatabase);
                itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
                itemPropertyAction = new ItemPropertyAction(TenantDbContext, MongoDatabase);
                
                metaItemAction = new MetaItemAction(TenantDbContext, MongoDatabase);
                // The userId this action received is passed here and to ValidationAction below
                // as their third constructor argument.
                sharePointExportAction = new SharePointExportAction(TenantDbContext, MongoDatabase, UserId);
                
                validationAction = new ValidationAction(TenantDbContext, MongoDatabase, UserId);
                
                taskAction = new TaskAction(TenantDbContext, MongoDatabase);
                
                itemRelationPropertyAction = new ItemRelationPropertyAction(TenantDbContext, MongoDatabase);             
                
                itemMetaitemRelationPropertyAction = new ItemMetaitemRelationPropertyAction(TenantDbContext, MongoDatabase);
                metaItemPropertyAction = new MetaItemPropertyAction(TenantDbContext, MongoDatabase);
                sharePointViewExportAction = new SharePointViewExportAction(TenantDbContext, MongoDatabase);

             

                _itemRepository = new ItemRepository(TenantDbContext);
                _itemPropertyRepository = new ItemPropertyRepository(TenantDbContext);
              
                _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
                _appExportLogRepository = new AppExportLogRepository(TenantDbContext);
                _metaItemRelationRepository = new MetaItemRelationRepository(TenantDbContext);
                _metaItemRepository = new MetaItemRepository(TenantDbContext);
                _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
                _itemServiceRelationRepository = new ItemServiceRelationRepository(TenantDbContext);
                _metaItemPropertyRepository = new MetaItemPropertyRepository(TenantDbContext);
                _metaItemPropertyWordRepository = new MetaItemPropertyWordRepository(TenantDbContext);
                _viewRepository = new ViewRepository(TenantDbContext);
                _permissionMetaItemRepository =new PermissionMetaItemRepository (TenantDbContext);
               
                return true;
            }
            else
            {
                return false;
            }
        }

        #region Login
        /// <summary>
        /// Verifies SharePoint access with two checks: the site at SharePointBaseUrl must pass
        /// CheckLanguage for the requested language, and then the app catalog site must exist with
        /// the APPCATALOG template. Success gives status "200" with an empty message, a failed
        /// check gives "500" with the text written into errorMessage, and any exception gives "500"
        /// with its message.
        /// </summary>
        public AbstractResponse Post(LoginVerifyRequest request)
        {
            try
            {
                // UseApplication selects the application credential type; otherwise the
                // credentials are built with an empty string as their third argument.
                var credentials = request.UseApplication ? 
                    new SharePointCredentials(request.Username, request.Password, SharePointCredentialsType.Application) 
                    : new SharePointCredentials(request.Username, request.Password, "");

                var _objSiteManager = new SiteManager(request.SharePointBaseUrl, credentials);
                // Passed by ref to both checks, so whichever check fails leaves its reason here
                // for the response.
                string errorMessage = string.Empty;
                if (_objSiteManager.CheckLanguage(request.Language, ref errorMessage))
                {
                    // A null or empty AppCatalog is replaced with "appcatalog", and this changes
                    // the request object itself.
                    if (string.IsNullOrEmpty(request.AppCatalog))
                    {
                        request.AppCatalog = "appcatalog";
                    }
                    // A slash is inserted only when the base url lacks a trailing one, so a base
                    // url with or without a trailing "/" both end in "/sites/appcatalog" for the
                    // default catalog.
                    SiteManager _objAppCatalogSite =
                        new SiteManager(request.SharePointBaseUrl + (request.SharePointBaseUrl.EndsWith("/") ? "" : "/") + "sites/" + request.AppCatalog, credentials);
                    if (_objAppCatalogSite.ExistsWithTemplate("APPCATALOG", ref errorMessage))
                    {
                        return new AbstractResponse
                        {
                            StatusCode = "200",
                            StatusMessage = string.Empty
                        };
                    }
                    else
                    {
                        return new AbstractResponse
                        {
                            StatusCode = "500",
                            StatusMessage = errorMessage
                        };
                    }
                }
                else
                {
                    return new AbstractResponse
                    {
                        StatusCode = "500",
                        StatusMessage = errorMessage
                    };
                }
            }
            catch (Exception e)
            {
                return new AbstractResponse
                {
                    StatusCode = "500",
                    StatusMessage = e.Message
                };
            }
                
        }
        #endregion
        #region Binding AD
        /// <summary>
        /// Stores the directory sync connection settings on one service item, imports a sync task
        /// from a template and links the configurator role to it. Errors are logged and returned
        /// as "500" with the message.
        /// </summary>
        public AbstractResponse Post(ADConnectorRequest request)
        {
            // On success this response is returned as constructed, with no status set here; only
            // the catch writes a status and message.
            var serviceResponse = new AbstractResponse();
            // Step 1: Create a item to store the ad config info
            try {
                // The meta item named WebServiceApplication with OrgId 1 gives the type for the
                // sync service item looked up next.
                int webserviceMetaItemId = this.metaItemAction.Get(new MetaItemIdByNameRequest() { Name = "WebServiceApplication", OrgId = 1 }).MetaItemId;

                // 1.1 Update the serviceApplication ConnectorInfo
                Item? webServiceApplication = this._itemRepository.GetItemByNameAndMetaItemId("AzureActiveDirectorySync", webserviceMetaItemId).FirstOrDefault();
                // Find-or-create: an existing item named AzureActiveDirectorySync under that meta
                // item is reused, so repeated calls update one item instead of adding copies.
                if (webServiceApplication != null)
                {
                    this.applicationItemId = webServiceApplication.Id;
                }
                else
                {
                    this.applicationItemId = this.itemAction.Post(new ItemPostRequest
                    {
                        Name = "AzureActiveDirectorySync",
                        MetaItemId = webserviceMetaItemId,
                        DisplayName = "AzureActiveDirectorySync"
                    }).Id;

                }


                // Each of the four properties is matched by lower-cased name, so "UserName" and
                // "USERNAME" both match. username takes ClientId, servicepassword takes
                // ClientSecret, baseurl takes TenantName, and domain takes ADDomainId. A property
                // that is not found gives null, and processItemProperties then skips it.
                IList<ItemPropertyDto> appProperties = this.itemPropertyAction.Get(new ItemPropertyListRequest() { Id = this.applicationItemId }, false, false).ItemProperties;
                processItemProperties(appProperties.Where(obj => obj.Name.ToLower() == "username").FirstOrDefault(), request.ClientId);
                processItemProperties(appProperties.Where(obj => obj.Name.ToLower() == "servicepassword").FirstOrDefault(), request.ClientSecret);
                processItemProperties(appProperties.Where(obj => obj.Name.ToLower() == "baseurl").FirstOrDefault(), request.TenantName);
                processItemProperties(appProperties.Where(obj => obj.Name.ToLower() == "domain").FirstOrDefault(), request.ADDomainId);

                // The task is imported with template Id 34 and EnterpriseId 2. A preferredLanguage
                // of exactly "EN" selects en-US, and any other value, including null or "en",
                // selects nl-NL.
                int newTaskId = this.taskAction.Post(new ImportTaskTemplatePostRequest
                {
                    Id = 34,
                    TaskName = "Azure Ad Sync",
                    EnterpriseId = 2,
                    Culture = request.preferredLanguage == "EN" ? "en-US" : "nl-NL"
                }).Id;

                // 1.2 Need to check whether exist the webservice configurator item.
                int governserviceApplicationId = 0;
                // The configurator item is found or created under the "GM Role" meta item in the
                // same way as the service item, but this meta item lookup passes no OrgId.
                int grovermMetaItemId = this.metaItemAction.Get(new MetaItemIdByNameRequest() { Name = "GM Role" }).MetaItemId;
                Item? governserviceApplication = this._itemRepository.GetItemByNameAndMetaItemId("EvveVo webservice configurator", grovermMetaItemId).FirstOrDefault();
                if (governserviceApplication != null)
                {
                    governserviceApplicationId = governserviceApplication.Id;

                }
                else
                {
                    governserviceApplicationId = this.itemAction.Post(new ItemPostRequest
                    {
                        Name = "EvveVo webservice configurator",
                        MetaItemId = grovermMetaItemId,
                        DisplayName = "EvveVo webservice configurator"
                    }).Id;

                }

                // The relation runs from the configurator item to the new task, and it is posted
                // only when both ids are positive; for example, an import that returns task id 0
                // skips it.
                if (newTaskId > 0 && governserviceApplicationId > 0) {
                    this.itemRelationAction.Post(new ItemRelationPostRequest()
                    {
                        FromItemId = governserviceApplicationId,
                        ToItemId = newTaskId
                    });
                }

            }
            catch (Exception ex)
            {
                // The exception is logged before the response is marked "500", so the log and the
                // returned message describe the same error.
                Logger.Error(ex);
                serviceResponse.StatusCode = "500";
                serviceResponse.StatusMessage = ex.Message;
            }

            return serviceResponse;
        }


        /// <summary>
        /// Writes one value into an existing item property, and a null property does nothing.
        /// Object-typed properties get a reference to an item named after the value, and any other
        /// property stores the value as plain word text.
        /// </summary>
        private void processItemProperties(ItemPropertyDto itemProperty, string value)
        {
            if (itemProperty != null) 
            {
                // ValueType is parsed by name into MetaItemPropertyValueType, and its integer is
                // checked against the list from GetObjectPropertyValueTypes; a name that is not in
                // the enum makes Enum.Parse throw.
                if(GetObjectPropertyValueTypes().Contains((int) Enum.Parse(typeof(MetaItemPropertyValueType), itemProperty.MetaItemProperty.ValueType)))
                {
                    int itemRelationId = 0;
                    int relatedItemId = itemProperty.MetaItemProperty.ValueMetaItemId.Value;
                    // The property's ValueMetaItemId is passed as the meta item of an item named
                    // by value. A relatedItemId of 0 means no relation is posted, and a parentId
                    // of 0 is used if a new item has to be created.
                    int createdItem = createItemWithRelation(value, relatedItemId, 0, 0, out itemRelationId);
                    // Builds, for example, {"Id":42} for item 42. If creation failed,
                    // createItemWithRelation throws and no property is written.
                    string objectJson = @"{""Id"":" + createdItem.ToString() + "}"; 
                    // ValueWord is set to null so that the property holds only the object
                    // reference in ObjectItems.
                    ItemPropertyPutRequest newItemProperty = new ItemPropertyPutRequest()
                    {
                        Id = itemProperty.Id,
                        MetaItemPropertyId = itemProperty.MetaItemPropertyId,
                        ItemId = itemProperty.ItemId,
                        ValueWord = null,
                        ObjectItems = objectJson
                    };                 

                    this.itemPropertyAction.Put(newItemProperty);
                }
                else 
                {
                    // The plain branch sets ValueWord to the raw value and leaves ObjectItems
                    // unset.
                    ItemPropertyPutRequest newItemProperty = new ItemPropertyPutRequest()
                    {
                        Id = itemProperty.Id,
                        MetaItemPropertyId = itemProperty.MetaItemPropertyId,
                        ItemId = itemProperty.ItemId,
                        ValueWord = value,
                        
                    };
                    this.itemPropertyAction.Put(newItemProperty);
                }
                
            }
        }

        /// <summary>
        /// Finds an item by name and meta item, or creates it, then links it to relatedItemId when
        /// that id is positive. Failures are logged and rethrown.
        /// </summary>
        private int createItemWithRelation(string itemName, int metaItemId, int relatedItemId, int parentId, out int itemRelationId)
        {
            int createdItem = 0;
            itemRelationId = 0;
            try
            {                
                // An item with exactly this name under this meta item is reused, so repeated
                // values do not create duplicates, and a reused item is not validated again.
                Item foundItem = this._itemRepository.GetItemByNameAndMetaItemId(itemName, metaItemId).FirstOrDefault();
                if(foundItem != null)
                {
                    createdItem = foundItem.Id;
                }
                else
                {
                    createdItem = this.itemAction.Post(new ItemPostRequest
                    {
                        Name = itemName,
                        MetaItemId= metaItemId,
                        DisplayName = itemName,
                        ParentId = parentId
                    }).Id;
                    // Only a newly created item goes through the word-list validation.
                    validationAction.Post(new ValidateItemWordListRequest()
                    {
                        Ids = new List<int>() { createdItem }
                    });
                }
                
                // When relatedItemId is 0 or negative, no relation is posted and the out
                // itemRelationId stays 0.
                if (relatedItemId > 0) {
                    var response = this.itemRelationAction.Post(new ItemRelationPostRequest()
                    {
                        FromItemId = createdItem,
                        ToItemId = relatedItemId
                    });
                    itemRelationId = response.Id;
                }
                
            }
            catch(Exception ex)
            {
                // The error is logged here and rethrown, so the caller's catch turns it into a
                // "500" response.
                Logger.Error("createItemWithRelation : " + ex);
                throw;
            }
            return createdItem;

        }
        #endregion


        #region Move Advance Tasks

        public AbstractResponse Post(MoveTasksRequest request)
        {
            AbstractResponse response = new AbstractResponse();
            try
            {
                // Returns role id to task list for tasks of the requested product; GetMovableTasks
                // rethrows on failure, which lands in the catch below.
                Dictionary<int, List<Item>> roleToTaskDict = GetMovableTasks(request.Product);
                // An empty grouping skips all three steps, and the response returns with no status
                // set.
                if(roleToTaskDict.Count > 0)
                {
                    // Retyping must run before the relations are posted, and it relies on the
                    // ChildItems that GetMovableTasks attached to each task object.
                    MoveTasksToOrgEnterprise(roleToTaskDict);
                    AssignTasksToRoles(roleToTaskDict);
                    AssignRolesToAdmin(roleToTaskDict, request.AdminId);


                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Groups the tasks of the HostEnterpriseId 1 task meta item by their first role value.
        /// Only tasks whose first product value equals the product name are included. Errors are
        /// logged and rethrown.
        /// </summary>
        private Dictionary<int, List<Item>> GetMovableTasks( string product)
        {
            Dictionary<int, List<Item>> roleToTaskDict = new Dictionary<int, List<Item>>();
            try
            {
                var customOrgAllTaskMeta = _metaItemRepository.GetMetaItemsByType("Task", 0).ToList();
                // The meta item with host enterprise 1 is the source, and the first one with any
                // other host is the target. If no source exists, gmOrgTaskMeta is null and the
                // lookup below throws into the catch, which rethrows it.
                var gmOrgTaskMeta = customOrgAllTaskMeta.Where(x => x.HostEnterpriseId == 1).FirstOrDefault();
                var customOrgTaskMeta = customOrgAllTaskMeta.Where(x => x.HostEnterpriseId != 1).FirstOrDefault();



                // Only tasks under the host-enterprise-1 task meta item are scanned.
                List<Item> taskItems = _itemRepository.GetAllTaskItems(new List<int>() { gmOrgTaskMeta.Id }).ToList();
                foreach (var taskItem in taskItems)
                {
                    // Steps are loaded here and carried on the task objects, because
                    // MoveTasksToOrgEnterprise retypes them from ChildItems without reloading
                    // them.
                    taskItem.ChildItems = _itemRepository.GetChildItems(taskItem.Id).ToList();
                    var taskItemFullProperties = itemPropertyAction.Get(new ItemPropertyListRequest() { Id = taskItem.Id }).ItemProperties.ToList();
                    if(taskItemFullProperties.Count > 0)
                    {
                        ItemPropertyDto productProperty = taskItemFullProperties.Where(p => p.Name.Equals(SystemConstants.TaskProperty_Product)).FirstOrDefault();
                        // The match is exact, case-sensitive equality on the first product value
                        // only; later values of a multi-valued product property are ignored.
                        if (productProperty != null && productProperty.PropertyValueItems.Count > 0 && productProperty.PropertyValueItems[0].Name == product)
                        {
                            ItemPropertyDto roleProperty = taskItemFullProperties.Where(p => p.Name.Equals(SystemConstants.TaskProperty_Role)).FirstOrDefault();
                            if (roleProperty != null && roleProperty.PropertyValueItems.Count > 0)
                            {                                
                                // Only the first role value counts. For example, two tasks whose
                                // first role has Id 7 give {7: [task1, task2]}, and a task with no
                                // role value is left out of the grouping.
                                int roleId = roleProperty.PropertyValueItems[0].Id;
                                if(!roleToTaskDict.ContainsKey(roleId))
                                {
                                    roleToTaskDict.Add(roleId, new List<Item>());
                                }
                                roleToTaskDict[roleId].Add(taskItem);
                            }
                        }
                    }

                }
            }
       
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
            return roleToTaskDict;
        }


        /// <summary>
        /// Retypes each collected task to the first task meta item whose host enterprise is not 1,
        /// and each of its steps to the first such step meta item. It then remaps the task's
        /// properties through GetMetaItemPropertyMapping. Every update runs in its own
        /// RunInTransaction call instead of one shared transaction.
        /// </summary>
        private void MoveTasksToOrgEnterprise(Dictionary<int, List<Item>> advanceTasks)
        {
            var customOrgAllTaskMeta = _metaItemRepository.GetMetaItemsByType("Task", 0).ToList();            
            var customOrgTaskMeta = customOrgAllTaskMeta.Where(x => x.HostEnterpriseId != 1).FirstOrDefault();
            var customOrgAllStepMeta = _metaItemRepository.GetMetaItemsByType("Step", 0).ToList();
            var customOrgStepMeta = customOrgAllStepMeta.Where(x => x.HostEnterpriseId != 1).FirstOrDefault();
            // The property mapping is built once and applied to the properties of every task.
            Dictionary<int, int> propertyMapping = GetMetaItemPropertyMapping();
            // Loops over the task lists of all roles; the role keys are not needed here. Each task
            // sits in exactly one list, because GetMovableTasks files it under its first role
            // only, so each task is retyped once.
            foreach (var roleId in advanceTasks.Values)
            {
                foreach (var task in roleId)
                {
                    // The stored task is read fresh by id, and only its MetaItemId is changed
                    // before Update.
                    Item taskItem = _itemRepository.GetById(task.Id);
                    taskItem.MetaItemId = customOrgTaskMeta.Id;
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _itemRepository.Update(taskItem);
                    });
                    foreach (var step in task.ChildItems)
                    {
                        Item stepItem = _itemRepository.GetById(step.Id);
                        stepItem.MetaItemId = customOrgStepMeta.Id;
                        TenantDbContext.RunInTransaction(() =>
                        {
                            _itemRepository.Update(stepItem);
                        });
                    }

                    // A property whose meta item property id has no mapping entry keeps its old
                    // id. For example, with mapping {12: 57}, a property on 12 moves to 57, and
                    // one on 13 is left unchanged.
                    foreach(var property in _itemPropertyRepository.GetPropertiesByItemId(task.Id).ToList())
                    {
                        if (propertyMapping.ContainsKey(property.MetaItemPropertyId))
                        {
                            property.MetaItemPropertyId = propertyMapping[property.MetaItemPropertyId];
                            TenantDbContext.RunInTransaction(() =>
                            {
                                _itemPropertyRepository.Update(property);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps source task property ids to target task property ids by matching the
        /// implementation-term word value, for example source 12 to target 57 when both carry the
        /// same term. A property that has no such word is left out of the mapping.
        /// </summary>
        private Dictionary<int, int> GetMetaItemPropertyMapping()
        {
            Dictionary<int, int> metaItemPropertyMapping = new Dictionary<int, int>();
            var metaItems = _metaItemRepository.GetMetaItemsByType("Task", 0).ToList();
            var gmMetaItem = metaItems.Where(x => x.HostEnterpriseId == 1).FirstOrDefault();
            // Both meta items are taken as the first match by host enterprise; if either one is
            // missing, the member access throws up to the caller.
            gmMetaItem.MetaItemProperties = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItem(new List<int> { gmMetaItem.Id }).ToList();
            foreach (var property in gmMetaItem.MetaItemProperties)
            {
                // Each source property gets a one-element Words list holding its
                // implementation-term word, or null when it has none.
                MetaItemPropertyWord word = _metaItemPropertyWordRepository.GetByMetaItemPropertyId_WithWord(property.Id).Where(obj => obj.WordPurpose == (int)WordPurpose.Implementation_term).FirstOrDefault();
                property.Words = new List<MetaItemPropertyWord>() { word };
            }

            var customOrgTaskMeta = metaItems.Where(x => x.HostEnterpriseId != 1).FirstOrDefault();
            customOrgTaskMeta.MetaItemProperties = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItem(new List<int> { customOrgTaskMeta.Id }).ToList();

            foreach (var property in customOrgTaskMeta.MetaItemProperties)
            {
                MetaItemPropertyWord customOrgMetaitemPropertyWord = _metaItemPropertyWordRepository.GetByMetaItemPropertyId_WithWord(property.Id).Where(obj => obj.WordPurpose == (int)WordPurpose.Implementation_term).FirstOrDefault();
                property.Words = new List<MetaItemPropertyWord>() { customOrgMetaitemPropertyWord };
                // A target property matches the first source property whose word Value equals its
                // own; a null word on either side never matches.
                MetaItemProperty gmMetaItemProperty = gmMetaItem.MetaItemProperties.Where(x => x.Words.Any(y => y != null && customOrgMetaitemPropertyWord != null && y.Word.Value == customOrgMetaitemPropertyWord.Word.Value)).FirstOrDefault();
                if (gmMetaItemProperty != null)
                {
                    // Dictionary.Add throws if two target properties match the same source
                    // property, because the same source id would be added twice; the exception
                    // reaches the catch in Post(MoveTasksRequest).
                    metaItemPropertyMapping.Add(gmMetaItemProperty.Id, property.Id);
                }
            }

            return metaItemPropertyMapping;
        }

        /// <summary>
        /// Posts one relation from each role id to each of its tasks; for {7: [A, B]}, that is 7 to
        /// A and 7 to B.
        /// </summary>
        private void AssignTasksToRoles(Dictionary<int, List<Item>> advanceTasks)
        {
            foreach (var roleId in advanceTasks.Keys)
            {   
                foreach (var task in advanceTasks[roleId])
                {
                    itemRelationAction.Post(new ItemRelationPostRequest()
                    {
                        FromItemId = roleId,
                        ToItemId = task.Id
                    });
                }
            }
        }

        
        /// <summary>
        /// Relates each role in the grouping to the admin item, in the direction from role to
        /// admin; an adminId of 0 or less skips this step.
        /// </summary>
        private void AssignRolesToAdmin(Dictionary<int, List<Item>> advanceTasks, int adminId)
        {
            if(adminId > 0)
            {
                foreach (var roleId in advanceTasks.Keys)
                {
                    itemRelationAction.Post(new ItemRelationPostRequest()
                    {
                        FromItemId = roleId,
                        ToItemId = adminId
                    });
                    
                }
            }
            
        }

        #endregion
        #region One click

        /// <summary>
        /// Returns a new AbstractResponse and reads nothing from the request.
        /// </summary>
        public AbstractResponse Post(ExportStandardPortalRequest request)
        {
            return new AbstractResponse();
        }
        #endregion
    }
}
