/*
 * Builds, stores and serves diagram JSON for the diagram endpoints. The public Get and Post
 * overloads log the request, validate it, fill a DiagramResponse, and turn any exception into a
 * status message instead of throwing. GetDiagram loads or creates the stored diagram for a view
 * and start point and refreshes its JSON; GetPallateView builds palette JSON from a view's
 * template. GetDiagram_Bpmn reads pools, lanes, activities and BPMN type items from the
 * repositories, links them through item relations and passes the nodes to UpdateNodes_Bpmn.
 * UpdateNodes_Bpmn either lays out fresh positions or, through UpdateNode_AddDefaultData, reuses
 * the layout from saved JSON. Every method relies on the repository fields that the constructor
 * sets through InitializeRepositories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.DiagramActions
{
    public partial class DiagramAction : Common.AbstractAction
    {
        /// <summary>
        /// Returns the serialized BPMN diagram for one start point item; dbJson is the saved
        /// diagram JSON, and an empty value means the layout is built from scratch.
        /// </summary>
        private string GetDiagram_Bpmn(diagramTemplate diaTemplate, int startPointItemId, string dbJson = "")
        {
            // Each role is looked up in the template mappings by property name; a role with no
            // mapping gets id 0 (for example, a template without "pool" gives poolMetaItemId 0,
            // which switches on the synthetic pool branch further down).
            var startPointMetaItem = diaTemplate.mappings.FirstOrDefault(x => x.property == "startPoint");
            var startPointMetaItemId = startPointMetaItem != null ? startPointMetaItem.value : 0;

            var poolMetaItem = diaTemplate.mappings.FirstOrDefault(x => x.property == "pool");
            var poolMetaItemId = poolMetaItem != null ? poolMetaItem.value : 0;

            var laneMetaItem = diaTemplate.mappings.FirstOrDefault(x => x.property == "lane");
            var laneMetaItemId = laneMetaItem != null ? laneMetaItem.value : 0;

            var activityMetaItem = diaTemplate.mappings.FirstOrDefault(x => x.property == "activity");
            var activityMetaItemId = activityMetaItem != null ? activityMetaItem.value : 0;

            var gatewayMetaItem = diaTemplate.mappings.FirstOrDefault(x => x.property == "gateway");
            var gatewayMetaItemId = gatewayMetaItem != null ? gatewayMetaItem.value : 0;

            var startPoint_item = _itemRepository.GetItem(startPointItemId, false, false, false);
            var pools = GetPools(startPointItemId, poolMetaItemId);
            var lanes = GetLanes(startPointItemId, laneMetaItemId);
            // Start point and gateway items are loaded with the same activity query and merged
            // into one list, so they all become activity nodes and can be matched by the lane and
            // BPMN relation lookups.
            var activities = GetActivities(activityMetaItemId, startPointItemId);

            activities.AddRange(GetActivities(startPointMetaItemId, startPointItemId));
            activities.AddRange(GetActivities(gatewayMetaItemId, startPointItemId));

            // The three BPMN type meta items are looked up as children of a "BPMNType" meta item,
            // which must exist because its Id is read directly.
            var bpmn_MetaItem = _metaItemRepository.GetMetaItemByName("BPMNType").FirstOrDefault();
            var bpmn_Task_MetaItem = _metaItemRepository.GetMetaItemByName("BPMNTaskType", bpmn_MetaItem.Id).FirstOrDefault();
            var bpmn_Subprocess_MetaItem = _metaItemRepository.GetMetaItemByName("BPMNSubprocessType", bpmn_MetaItem.Id).FirstOrDefault();
            var bpmn_Gateway_MetaItem = _metaItemRepository.GetMetaItemByName("BPMNGatewayType", bpmn_MetaItem.Id).FirstOrDefault();

            var bpmnMetaItemProperties = GetMetaItemPropertiesByMetaItemId(bpmn_Task_MetaItem.Id).ToList();
            bpmnMetaItemProperties.AddRange(GetMetaItemPropertiesByMetaItemId(bpmn_Subprocess_MetaItem.Id).ToList());
            bpmnMetaItemProperties.AddRange(GetMetaItemPropertiesByMetaItemId(bpmn_Gateway_MetaItem.Id).ToList());

            var bpmnItems = _itemRepository.GetItemsByMetaItem(bpmn_Task_MetaItem.Id).ToList();
            bpmnItems.AddRange(_itemRepository.GetItemsByMetaItem(bpmn_Subprocess_MetaItem.Id).ToList());
            bpmnItems.AddRange(_itemRepository.GetItemsByMetaItem(bpmn_Gateway_MetaItem.Id).ToList());

            // Properties for all BPMN items are fetched in one call and then split per item by
            // ItemId.
            var bpmnItemProperties = _itemPropertyRepository.GetPropertiesByItemIds(bpmnItems.Select(obj => obj.Id).ToList());
            foreach (var item in bpmnItems)
            {
                item.ItemProperties = bpmnItemProperties.Where(x => x.ItemId == item.Id).ToList();
                foreach (var itemProperty in item.ItemProperties)
                {
                    // Keeps only the property words whose status list has no Deleted entry.
                    itemProperty.Words = _itemPropertyWordRepository.GetByItemPropertyId_WithWord(itemProperty.Id).Where(w => !GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals((int)WordStatus.Deleted))).ToList();
                }
                foreach(var itemWord in item.Words)
                {
                    itemWord.Word = _wordRepository.GetById(itemWord.WordId);
                }
            }

            // These are the relations between BPMN type items and activities, and UpdateNodes_Bpmn
            // uses them to give each activity its BPMN properties.
            var bpmnItemActivityRelations = GetItemRelationsByItems(bpmnItems.Select(obj => obj.Id).ToList(), activities.Select(obj => obj.Id).ToList());

            _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(activities.Select(obj => obj.Id).ToList(), new List<int> { startPoint_item.MetaItemId });

            var activityProcessRelations = GetActivityRelations(startPointItemId, new[] { activityMetaItemId, startPointMetaItemId });
            var laneRelations = GetItemRelationsByItems(lanes.Select(obj => obj.Id).ToList(), activities.Select(obj => obj.Id).ToList());

            // Collects the lane end of each lane–activity relation in either direction: a relation
            // from lane 5 to activity 12 matches on ToItemId and adds 5. A lane that holds several
            // activities is added once per activity.
            var laneItemIDs = new List<int>();
            foreach (var itemRelation in laneRelations)
            {
                foreach (var obj in activities)
                {
                    if (itemRelation.FromItemId == obj.Id)
                    {
                        laneItemIDs.Add(itemRelation.ToItemId);

                    }
                    else if (itemRelation.ToItemId == obj.Id)
                    {
                        laneItemIDs.Add(itemRelation.FromItemId);
                    }
                }
            }

            // Pool relations are searched only against lanes that hold activities, so the pool ids
            // collected below come from the lanes in use.
            var poolRelations = GetItemRelationsByItems(pools.Select(obj => obj.Id).ToList(), laneItemIDs);

            var poolItemIDs = new List<int>();
            foreach (var itemRelation in poolRelations)
            {
                foreach (var obj in laneItemIDs)
                {
                    if (itemRelation.FromItemId == obj)
                    {
                        poolItemIDs.Add(itemRelation.ToItemId);
                    }
                    else if (itemRelation.ToItemId == obj)
                    {
                        poolItemIDs.Add(itemRelation.FromItemId);
                    }
                }
            }

            // Drops lanes with no activity and pools with none of those lanes, so empty containers
            // are not drawn.
            lanes = lanes.Where(obj => laneItemIDs.Contains(obj.Id)).ToList();
            pools = pools.Where(obj => poolItemIDs.Contains(obj.Id)).ToList();

            var nodes = GetNodes_ByItemRelation(pools, lanes, activities, poolRelations, laneRelations);
            // An empty relation list is passed as the last argument, and UpdateNodes_Bpmn does not
            // read that parameter.
            nodes = UpdateNodes_Bpmn(nodes, dbJson, bpmnItems.ToList(), bpmnItemActivityRelations, bpmnMetaItemProperties.ToList(), new List<ItemRelation>());

            // With no pool mapping, the start point item itself becomes the pool, with its item id
            // as key, and every lane is placed in it.
            if (poolMetaItemId == 0)
            {
                if (!nodes.Exists(x => x.category == "Pool" && x.key == startPointItemId.ToString()))
                {
                    // Loads the Word on each of the start point's word links before GetItemName
                    // reads the name and description from them.
                    foreach (var itemWord in startPoint_item.Words)
                    {
                        itemWord.Word = _wordRepository.GetById(itemWord.WordId);
                    }
                    nodes.Add(new node
                    {
                        key = startPointItemId.ToString(),
                        text = GetItemName(startPoint_item, WordPurpose.Name),
                        item = GetItemName(startPoint_item, WordPurpose.Description),
                        isGroup = true,
                        category = "Pool",
                        info = GetNodeInfo(startPoint_item, false)
                    });
                }
                foreach (var node in nodes.Where(x => x.category == "Lane"))
                {
                    node.group = startPoint_item.Id.ToString();
                }

                // Nodes still without a group are moved into a placeholder lane keyed "1" inside
                // the start point pool; the lane is created only once.
                if (nodes.Exists(x => x.category != "Lane" && x.category != "Pool" && x.group == ""))
                {
                    if (!nodes.Exists(x => x.category == "Lane" && x.key == "1"))
                    {
                        nodes.Add(new node
                        {
                            key = "1",
                            text = "",
                            item = "",
                            isGroup = true,
                            category = "Lane",
                            group = startPointItemId.ToString()
                        });
                    }
                    foreach (var node in nodes.Where(x => x.category != "Lane" && x.category != "Pool" && x.group == ""))
                    {
                        node.group = "1";
                    }

                }
            }

            // Links come from the activity relations, are then merged with the saved JSON, then
            // get event links added, and are finally checked against the completed node list, so
            // that check must come last.
            var links = GetLinks(activityProcessRelations);
            links = UpdateLinks(links, dbJson);
            links.AddRange(GetEventLinks(nodes, dbJson));
            links = RemoveInvalidLinks(nodes, links);

            // The palette settings are emitted only when the template has a palette; otherwise
            // palate serializes as null.
            var palate = diaTemplate.pallate != null ? new { view = diaTemplate.pallate.view, viewItem = diaTemplate.pallate.viewItem } : null;
            // Echoes each role's mapped meta item id and name back to the client; unmapped roles
            // appear with value "0".
            var properties = new List<property>
            {
                new property
                {
                    type = "startPoint",
                    value = startPointMetaItemId.ToString(),
                    name = GetMetaItemName(startPointMetaItemId)
                },
                new property
                {
                    type = "pool",
                    value = poolMetaItemId.ToString(),
                    name = GetMetaItemName(poolMetaItemId)
                },
                new property
                {
                    type = "lane",
                    value = laneMetaItemId.ToString(),
                    name = GetMetaItemName(laneMetaItemId)
                },
                new property
                {
                    type = "activity",
                    value = activityMetaItemId.ToString(),
                    name = GetMetaItemName(activityMetaItemId)
                },
                new property
                {
                    type = "gateway",
                    value = gatewayMetaItemId.ToString(),
                    name = GetMetaItemName(gatewayMetaItemId)
                }
            };

            var json = new
            {
                type = diaTemplate.type,
                nodes = nodes.Select(x => x.GetExpando()),
                links = links,
                palate = palate,
                properties = properties
            };
            return JsonSerializer.Serialize(json);
        }

        /// <summary>
        /// Merges freshly built nodes with a saved diagram. It is only reached with a non-empty
        /// dbJson, since deserializing an empty string would throw.
        /// </summary>
        private List<node> UpdateNode_AddDefaultData(List<node> nodes, string dbJson)
        {
            var dbDiagram = JsonSerializer.Deserialize<diagram>(dbJson);

            foreach (var node in nodes)
            {
                var dbNode = dbDiagram != null ? dbDiagram.nodes.FirstOrDefault(x => x.key == node.key) : null;

                // Node keys here are item ids and must be numeric, because Convert.ToInt32 throws
                // on anything else.
                var dbItem = _itemRepository.GetById(Convert.ToInt32(node.key));
                if (dbItem != null && !string.IsNullOrEmpty(dbItem.Style))
                {
                    // A colour stored in the item's Style JSON overrides the node colour, and a
                    // literal "undefined" colour is cleared to null.
                    var dbItemStyle = JsonSerializer.Deserialize<ItemStyle>(dbItem.Style);

                    if (!string.IsNullOrEmpty(dbItemStyle.Color))
                    {
                        node.color = dbItemStyle.Color;
                    }
                    if (node.color == "undefined")
                    {
                        node.color = null;
                    }
                }

                // A node that already exists in the saved diagram keeps its saved position, size,
                // border colour and event settings.
                if (dbNode != null)
                {
                    node.loc = dbNode.loc;
                    node.size = dbNode.size;
                    node.bordercolor = dbNode.bordercolor;

                    node.eventType = dbNode.eventType;
                    node.eventDimension = dbNode.eventDimension;
                }
                else if (node.category.Equals("activity"))
                {
                    // A new activity with no saved node takes the location of the first saved
                    // activity in the same group, or "300 300" if that group has none.
                    var maxNode = dbDiagram != null ? dbDiagram.nodes.Where(obj => (obj.category == "activity") && obj.group == node.group).FirstOrDefault() : null;
                    if (maxNode != null)
                    {
                        node.loc = maxNode.loc;
                    }
                    else
                    {
                        node.loc = "300 300";
                    }
                }
            }

            // Events, data objects and data stores exist only in the saved JSON, so they are
            // copied over unchanged; the category comparisons ignore case.
            if (dbDiagram != null)
            {
                nodes.AddRange(dbDiagram.nodes.Where(x => x.category.ToLower().Equals("event")));
                nodes.AddRange(dbDiagram.nodes.Where(x => x.category.ToLower().Equals("dataobject")));
                nodes.AddRange(dbDiagram.nodes.Where(x => x.category.ToLower().Equals("datastore")));

                // Saved pools and lanes that were not rebuilt from relations are re-added, and the
                // key check keeps a rebuilt one from being duplicated.
                foreach (var dbNode in dbDiagram.nodes.Where(obj => obj.category.ToLower().Equals("pool") ||
                obj.category.ToLower().Equals("lane")))
                {
                    if (!nodes.Any(obj => obj.key == dbNode.key))
                    {
                        nodes.Add(dbNode);
                    }
                }
            }

            return nodes;
        }
        /// <summary>
        /// Adds BPMN task data to activity nodes and then sets positions, either from a fixed grid
        /// or from the saved JSON.
        /// </summary>
        private List<node> UpdateNodes_Bpmn(List<node> nodes, string dbJson, List<Item> bpmnItem, List<ItemRelation> bpmnItemActivityRelations, List<MetaItemProperty> bpmnMetaItemProperties, List<ItemRelation> activityProcessRelations)
        {
            foreach (var node in nodes)
            {
                if (node.category.Equals("activity"))
                {
                    // Every activity starts with task type "0" and keeps it unless a BPMN relation
                    // is found for it.
                    node.taskType = "0";
                    // Takes the first BPMN relation that touches the activity from either side.
                    var bpmnItemActivityRelation = bpmnItemActivityRelations.Where(x => x.ToItemId == Convert.ToInt32(node.key) || x.FromItemId == Convert.ToInt32(node.key)).FirstOrDefault();
                    if (bpmnItemActivityRelation != null)
                    {
                        UpdateNodeWithBpmnProperties(node, bpmnItemActivityRelation, bpmnItem, bpmnMetaItemProperties);
                    }
                    if (node.category.Equals("subprocess")) node.subprocessKey = node.key;
                }
            }

            // With no saved JSON, nodes are laid out in a row at y 300, starting at x 300 and
            // stepping 225: the first three get "300,300", "525,300" and "750,300".
            if (string.IsNullOrEmpty(dbJson))
            {
                var lanes = nodes.Where(x => x.category.Equals("Lane")).ToList();
                if (lanes.Count > 0)
                {
                    // Each lane restarts at x 300, so nodes in different lanes share the same
                    // coordinates.
                    foreach (var lane in lanes)
                    {
                        var x = 300;
                        foreach (var node in nodes.Where(x => x.category != "Lane" && x.category != "Pool" && x.group == lane.key))
                        {
                            node.loc = $"{x},300";
                            x += 225;
                        }
                    }
                }
                else
                {
                    var x = 300;
                    foreach (var node in nodes.Where(x => x.category != "Lane" && x.category != "Pool"))
                    {
                        node.loc = $"{x},300";
                        x += 225;
                    }
                }

                return nodes;

            }

            // With saved JSON, positions come from it instead of the grid.
            nodes = UpdateNode_AddDefaultData(nodes, dbJson);

            return nodes;
        }
        List<node> nodes = new List<node>();
        /// <summary>
        /// Repositories are created from the tenant context before the helper and Mongo database
        /// are set; every other method uses the repository fields.
        /// </summary>
        public DiagramAction(IGenericDatabase TenantDbContext, MongoDatabase mongoDatabase) : base(TenantDbContext, mongoDatabase)
        {
            this.TenantDbContext = TenantDbContext;
            InitializeRepositories();
            this._repositoryHelper = new RepositoryHelper(TenantDbContext);
            this.MongoDatabase = mongoDatabase;
        }

        /// <summary>
        /// Returns false and creates no repositories when the tenant context is null, which leaves
        /// all repository fields unset.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
            {
                return false;
            }
            _diagramRepository = new DiagramRepository(TenantDbContext);
            _diagramVersionRepository = new DiagramVersionRepository(TenantDbContext);
            _itemVersionRepository = new ItemVersionRepository(TenantDbContext);
            _diagramTemplateRepository = new DiagramTemplateRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _itemPropertyRepository = new ItemPropertyRepository(TenantDbContext);
            _metaItemPropertyRepository = new MetaItemPropertyRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _metaItemTypeRepository = new MetaItemTypeRepository(TenantDbContext);
            _metaItemWordRepository = new MetaItemWordRepository(TenantDbContext);
            _metaItemRelationRepository = new MetaItemRelationRepository(TenantDbContext);
            _itemWordRepository = new ItemWordRepository(TenantDbContext);
            _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _viewRepository = new ViewRepository(TenantDbContext);
            _itemPropertyWordRepository = new ItemPropertyWordRepository(TenantDbContext);
            _imageRepository = new ImageRepository(TenantDbContext);
            _itemRelationPropertyRepository = new ItemRelationPropertyRepository(TenantDbContext);
            _itemRelationPropertyaction = new Actions.ItemRelationPropertyActions.ItemRelationPropertyAction(TenantDbContext, this.MongoDatabase);
            return true;
        }

        /// <summary>
        /// Returns the diagram with the requested id. If validation fails or no diagram is found,
        /// it falls back to the only stored diagram, and SingleOrDefault throws when there are
        /// several, which ends in the catch block.
        /// </summary>
        public DiagramResponse Get(DiagramRequest request)
        {
            DiagramResponse response = new DiagramResponse();
            try
            {
                Logger.Info(string.Format("Diagram.Get Id: {0}", request.Id));

                if (ValidateRequest(request, response))
                {
                    response.Diagram = MapDiagram(_diagramRepository.GetById(request.Id));
                }
                if (response.Diagram == null)
                {
                    response.Diagram = MapDiagram(_diagramRepository.GetDiagram().SingleOrDefault());
                }

                return response;
            }
            catch (Exception ex)
            {
                // The exception message is appended to the generic invalid-request text, so
                // callers get a response instead of an exception.
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Builds or refreshes the diagram for a view and start point; Regenerate discards the
        /// saved layout.
        /// </summary>
        public DiagramResponse Get(DiagramByViewAndStartPointRequest request)
        {
            DiagramResponse response = new DiagramResponse();
            try
            {
                Logger.Info(string.Format("Diagram.Get ViewId: {0}, StartPointItemId: {1}, Regenerate: {2}", request.ViewId, request.StartPointId, request.Regenerate));

                if (ValidateRequest(request, response))
                {
                    response.Diagram = MapDiagram(GetDiagram(request.ViewId, request.StartPointId, request.Regenerate));
                }

                return response;
            }
            catch (Exception ex)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Returns palette JSON for a view wrapped in an unsaved Diagram.
        /// </summary>
        public DiagramResponse Get(PallateViewRequest request)
        {
            DiagramResponse response = new DiagramResponse();
            try
            {
                Logger.Info(string.Format("Diagram.Get-Pallate ViewId: {0}, ItemId: {1}", request.ViewId, request.ItemId));

                if (ValidateRequest(request, response))
                {
                    response.Diagram = MapDiagram(GetPallateView(request.ViewId, request.ItemId));
                }

                return response;
            }
            catch (Exception ex)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }
        /// <summary>
        /// Returns an empty Diagram with no JSON when the view has no template; otherwise the
        /// template must have a palette, because pallate.view is read directly.
        /// </summary>
        private Repository.Models.Diagram GetPallateView(int view, int itemId)
        {
            Repository.Models.Diagram diagram = new Repository.Models.Diagram();

            var viewDiagramTemplate = GetDiagramTemplate(view);
            if (viewDiagramTemplate != null)
            {
                var startPointDiagramTemplate = GetDiagramTemplate(viewDiagramTemplate.pallate.view);
                // Legend entries are the mappings with a positive isLegenda value.
                var legendas = viewDiagramTemplate.mappings.Where(obj => obj.isLegenda > 0).ToList();

                // Enterprise perspective views use their own palette builder, which takes no
                // template data.
                if (viewDiagramTemplate.type.Equals("EPDiagram"))
                {
                    diagram.DiagramJson = GetPalletEnterprisePerspectiveDiagram();
                }
                else
                {
                    diagram.DiagramJson = GetPalletDiagram(startPointDiagramTemplate, viewDiagramTemplate.pallate.viewItem, legendas, viewDiagramTemplate.type, itemId);
                }
            }
            return diagram;
        }
        /// <summary>
        /// Finds the stored diagram for a view and start point, creating it when missing, and
        /// always saves freshly built JSON.
        /// </summary>
        private Repository.Models.Diagram GetDiagram(int viewId, int startPointItemId, bool regenerate)
        {
            var diagram = _diagramRepository.GetDiagramByViewAndStartPoint(viewId, startPointItemId).FirstOrDefault();
            if (diagram == null)
            {
                var newDiagram = new Repository.Models.Diagram
                {
                    ViewId = viewId,
                    StartPointItemId = startPointItemId
                };

                // A new diagram gets an empty dbJson, so its layout is built from scratch; it is
                // inserted and then updated with the JSON.
                var json = GetDiagramJson(viewId, startPointItemId, "");
                _diagramRepository.Add(newDiagram);

                newDiagram.DiagramJson = json;
                _diagramRepository.Update(newDiagram);

                return newDiagram;
            }

            // Passing "" when regenerate is true drops the saved positions; otherwise the stored
            // JSON is used to keep the existing layout.
            diagram.DiagramJson = GetDiagramJson(viewId, startPointItemId, regenerate ? "" : diagram.DiagramJson);
            _diagramRepository.Update(diagram);

            return diagram;
        }

        /// <summary>
        /// Stores a new named diagram with the JSON exactly as supplied and returns it.
        /// </summary>
        public DiagramResponse Post(DiagramPostRequest request)
        {
            DiagramResponse response = new DiagramResponse();
            try
            {
                Logger.Info(string.Format("Diagram.Post Name: {0}, DiagramJson: {1}", request.Name, request.DiagramJson));

                var repoDiagram = new Repository.Models.Diagram();
                // The insert runs inside the tenant transaction, and the Diagram returned by Add
                // replaces the local object so its Id can be checked afterwards.
                TenantDbContext.RunInTransaction(() =>
                {
                    repoDiagram = new Repository.Models.Diagram()
                    {
                        Name = request.Name,
                        DiagramJson = request.DiagramJson,
                    };

                    repoDiagram = _diagramRepository.Add(repoDiagram);

                });
                // An Id of 0 or less means the insert gave no key, and the response then carries a
                // record-not-found message.
                if (repoDiagram.Id > 0)
                {
                    response.Diagram = MapDiagram(repoDiagram);
                }
                else
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "Diagram");
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage + ex.Message;
                return response;
            }
        }
    }
}
