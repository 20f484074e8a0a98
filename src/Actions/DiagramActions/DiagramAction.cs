/*
 * Builds the JSON that a diagram canvas loads for three template kinds (architecture, BPMN and
 * EP), from a template's meta item mappings and, when given, a previously saved diagram JSON. Each
 * builder deserializes the saved diagram, produces nodes and links from repositories or a helper
 * action class, carries saved layout values such as figure, colour and link style onto them, and
 * serializes an anonymous object with type, nodes, links, pallate and a content list of mapped
 * meta items. The repository fields are shared by the builders in this class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.DiagramActions
{
    public partial class DiagramAction : AbstractAction
    {

        private DiagramRepository _diagramRepository;
        private DiagramVersionRepository _diagramVersionRepository;
        private ItemVersionRepository _itemVersionRepository;
        private DiagramTemplateRepository _diagramTemplateRepository;
        private ItemRepository _itemRepository;
        private ItemPropertyRepository _itemPropertyRepository;
        private MetaItemRepository _metaItemRepository;
        private MetaItemTypeRepository _metaItemTypeRepository;
        private MetaItemRelationRepository _metaItemRelationRepository;
        private MetaItemPropertyRepository _metaItemPropertyRepository;
        private ItemWordRepository _itemWordRepository;
        private WordRepository _wordRepository;
        private ItemRelationRepository _itemRelationRepository;
        private ViewRepository _viewRepository;
        private ItemPropertyWordRepository _itemPropertyWordRepository;
        private MetaItemWordRepository _metaItemWordRepository;
        private ItemRelationPropertyRepository _itemRelationPropertyRepository;
        private ItemRelationPropertyAction _itemRelationPropertyaction;
        private ImageRepository _imageRepository;
        /// <summary>
        /// Passed to BpmnDiagramAction; the EP builder uses the helper given as its parameter
        /// instead.
        /// </summary>
        RepositoryHelper _repositoryHelper;

        /// <summary>
        /// With saved JSON, only meta item ids under the "items" mapping feed the nodes, which come
        /// from the saved diagram plus hand-added nodes, and links are rebuilt from item relations
        /// and saved links. Without saved JSON, no nodes or links are produced and only the
        /// filtered meta item relations are returned.
        /// </summary>
        private string GetDiagram_Architecture(diagramTemplate diaTemplate, int startPoint, string dbJson = "")
        {
            
            List<node> currentNodeList = new List<node>();
            List<link> links = new List<link>();
            List<Item> itemList = new List<Item>();


            string result = "";

            List<MetaItemRelation> metaItemRelations = new List<MetaItemRelation>();

            List<int> metaItemIds = new List<int>();

            List<property> metaData = new List<property>();

            // Null when dbJson is empty; it is dereferenced only inside the branch below that
            // requires non-empty dbJson.
            var dbDiagram = string.IsNullOrEmpty(dbJson) ? null : JsonSerializer.Deserialize<diagram>(dbJson);

            // Only view and viewItem are copied out of the template palette; null when the
            // template has none.
            var pallate = diaTemplate.pallate == null ? null : new { view = diaTemplate.pallate.view, viewItem = diaTemplate.pallate.viewItem };

            if (!string.IsNullOrEmpty(dbJson))
            {
                foreach (var mapping in diaTemplate.mappings
                    .Where(x => x.property == "items")
                    .ToList())
                {

                    var mappingValues = mapping.values.Select(x => x.id).ToList();

                    foreach (var value in mappingValues)
                    {
                        // Zero or negative ids are skipped, so an unset mapping value adds no
                        // relations, items, nodes or content.
                        if (value > 0)
                        {

                            var mItem = GetMetaItem(value);

                            metaItemRelations.AddRange(_metaItemRelationRepository
                                .GetMetaItemRelationsByMetaItemIdWithoutWords(value));

                            metaItemIds.Add(value);

                            var newItems = GetItems(value);

                            itemList.AddRange(newItems);

                            var itemIds = newItems.Select(x => x.Id).ToList();


                            // Saved nodes are matched to this meta item through info.id, so a
                            // saved node whose meta item is no longer mapped under "items" is
                            // dropped from the result.
                            foreach (var dbNode in dbDiagram.nodes.Where(dbiagramNode => dbiagramNode.info.id == value).ToList())
                            {

                                // The figure is recomputed from the meta item on every load rather
                                // than taken as saved.
                                dbNode.figure = getMetaItemFigure(dbNode.figure, mItem);

                                // White counts as the default colour and is replaced by the meta
                                // item colour; any other saved colour is kept as the user set it.
                                if (dbNode.color == "#ffffff")
                                {
                                    dbNode.color = getMetaItemColor(dbNode.color, mItem);

                                }
                                else
                                {
                                    dbNode.color = dbNode.color;
                                }

                                currentNodeList.Add(dbNode);             
                            }

                            // Each mapped meta item goes into the "content" list as its id string
                            // and name.
                            metaData.Add(new property { type = "metaitems", value = value.ToString(), name=GetMetaItemName(value) });
                        }
                    }
                }


                // Nodes added by hand on the canvas carry info.type "add" and are always kept,
                // whatever the mappings hold.
                currentNodeList.AddRange(dbDiagram.nodes.Where(dbiagramNode => dbiagramNode.info.type == "add").ToList());




                // The same item id list is passed for both the from and the to side; the loop
                // below further drops any relation whose two ends are not both current nodes.
                IEnumerable<ItemRelation> relationList =_itemRelationRepository.GetItemRelationsByFromAndToItemIds(itemList.Select(x => x.Id).ToList(), itemList.Select(x => x.Id).ToList());

                // One saved link with hideLink true is enough to set hideLink on every relation
                // link in the result.
                bool hideLink = dbDiagram.links.Any(q => q.hideLink == true);

                foreach (var itemRelation in relationList)
                {
                    link link = new link { from = itemRelation.FromItemId.ToString(), to = itemRelation.ToItemId.ToString(), key=itemRelation.Id.ToString(), strokeWidth=1, category= "relationLink" };

                    link.info = new info
                    {
                        id = itemRelation.Id,
                        type = "relation"
                    };

                    link.hideLink = hideLink;

                    // Saved links are matched to a relation by from and to key strings, so a saved
                    // link keeps its stored styling; a stroke width of 0 becomes 1 and info is
                    // reset to the current relation id.
                    var dbLinkList = dbDiagram.links.Where(p =>
                         p.from == link.from
                         && p.to == link.to);

                    if (dbLinkList != null && dbLinkList.Count() > 0)
                    {

                        foreach (var dbLink in dbLinkList)
                        {
                            dbLink.hideLink = hideLink;
                            dbLink.strokeWidth = dbLink.strokeWidth==0?1:dbLink.strokeWidth;

                            dbLink.info = new info
                            {
                                id = itemRelation.Id,
                                type = "relation"
                            };

                            // Node keys are item ids as strings: for relation 5 to 9 the link is
                            // kept only if nodes "5" and "9" are both present, so links to dropped
                            // nodes vanish.
                            if (currentNodeList.Any(c => c.key == itemRelation.FromItemId.ToString()) && currentNodeList.Any(c => c.key == itemRelation.ToItemId.ToString()))
                            {
                                links.Add(dbLink);
                            }
                        }
                    }
                    else if (
                           currentNodeList.Any(c => c.key == link.from)
                           && currentNodeList.Any(c => c.key == link.to)
                           )
                    {

                        links.Add(link);
                    }
                }

                //Independet Links
                var independentLinks = dbDiagram.links.Where(p => (p.info == null || p.info.type != "relation")).ToList();

                foreach (var dbLink in independentLinks)
                {
                    if (currentNodeList.Any(c => c.key == dbLink.from) && currentNodeList.Any(c => c.key == dbLink.to))
                    {
                        links.Add(dbLink);
                    }
                }

                // Only relations pointing at another mapped meta item survive: with 3 and 4
                // mapped, a relation from 3 to 4 stays and one from 3 to 7 is dropped.
                var filteredMetaItemRelations = metaItemRelations.Where(p =>
                    metaItemIds.Contains(p.MetaItemRelatedId) && p.MetaItemRelatedId > 0);

                var diaData = new
                {
                    type = diaTemplate.type,
                    nodes = currentNodeList.Select(x => x.GetExpando()),
                    links = links,
                    pallate = pallate,
                    property = filteredMetaItemRelations,
                    content = metaData
                };

                result = JsonSerializer.Serialize(diaData);
            }
            else
            {

                // Here every mapping is read, not only "items", and the output has no content
                // list.
                foreach (var mapping in diaTemplate.mappings)
                {
                    var mappingValues = mapping.values.Select(x => x.id).ToList();

                    foreach (var value in mappingValues)
                    {
                        if (value > 0)
                        {
                            metaItemRelations.AddRange(_metaItemRelationRepository
                                .GetMetaItemRelationsByMetaItemIdWithoutWords(value));

                            metaItemIds.Add(value);
                        }



                    }
                }

                var filteredMetaItemRelations = metaItemRelations.Where(p =>
                    metaItemIds.Contains(p.MetaItemRelatedId) && p.MetaItemRelatedId > 0);

                // nodes and links are the empty lists created above, so the canvas gets only type,
                // palette and relations.
                result = JsonSerializer.Serialize(new { type = diaTemplate.type, nodes = currentNodeList, links = links, pallate = pallate, property = filteredMetaItemRelations });

            }
            
                return result;
        }

        /// <summary>
        /// Delegates to BpmnDiagramAction through a fixed sequence: load mappings, generate nodes,
        /// merge saved nodes, add border lines, apply BPMN node updates, generate links, merge
        /// saved and event links when any were saved, then RemoveInvalidLinks over the combined
        /// set.
        /// </summary>
        private string GetDiagram_Bpmn2(diagramTemplate diaTemplate, int processId, string dbJson = "")
        {
            var dbDiagram = string.IsNullOrEmpty(dbJson) ? null : JsonSerializer.Deserialize<diagram>(dbJson);

            var bpmn = new BpmnDiagramAction(_repositoryHelper);

            bpmn.Load(diaTemplate.mappings, processId);

            bpmn.GenerateNodes();
            // A missing saved diagram becomes an empty list, so UpdateNodes always receives a
            // list.
            bpmn.UpdateNodes(dbDiagram == null ? new List<node>() : dbDiagram.nodes);

            bpmn.AddBorderLines();
            bpmn.UpdateNodes_Bpmn();


            bpmn.GenerateLinks();

            // Saved links are applied only when both the diagram and its link list exist;
            // otherwise only generated links remain.
            if (dbDiagram != null && dbDiagram.links != null)
            {
                bpmn.UpdateLinks(dbDiagram.links);
                bpmn.AddEventLinks(dbDiagram.links);
            }

            bpmn.RemoveInvalidLinks();


            var pallate = diaTemplate.pallate == null ? null : new { view = diaTemplate.pallate.view, viewItem = diaTemplate.pallate.viewItem };


            List<property> metaData = bpmn.GetMetaData(diaTemplate.mappings);
            // Status labels as int and string pairs, serialized as an extra statusLabelList key
            // that the other builders do not produce.
            List<KeyValuePair<int, string>> statusLabelList = bpmn.GetStatusInfo();
            var nodes = bpmn.Nodes.Select(x => x.GetExpando()); 
            
            string result = JsonSerializer.Serialize (new
            {
                type = diaTemplate.type,
                nodes = nodes,
                links = bpmn.Links,
                pallate = pallate,
                content = metaData,
                statusLabelList = statusLabelList
            });

           
            return result;
        }



        /// <summary>
        /// Reads four single-value mappings, each defaulting to 0 when absent, and delegates node
        /// and link generation to EPDiagramAction.
        /// </summary>
        private string GetDiagram_EPDiagram(diagramTemplate diaTemplate, int startPointItemId, RepositoryHelper repositoryHelper, string dbJson = "")
        {
            var dbDiagram = string.IsNullOrEmpty(dbJson) ? null : JsonSerializer.Deserialize<diagram>(dbJson);

            mapping metaItemInfo = null;

            metaItemInfo = diaTemplate.mappings.FirstOrDefault(x => x.property == "startPoint");
            // Uses the mapping's single value field, unlike the values list read by the other
            // builders.
            var startPoint = metaItemInfo != null ? metaItemInfo.value : 0;

            metaItemInfo = diaTemplate.mappings.FirstOrDefault(x => x.property == "perspective");
            var perspective = metaItemInfo != null ? metaItemInfo.value : 0;

            metaItemInfo = diaTemplate.mappings.FirstOrDefault(x => x.property == "senseitem");
            var senseitem = metaItemInfo != null ? metaItemInfo.value : 0;

            metaItemInfo = diaTemplate.mappings.FirstOrDefault(x => x.property == "businessquestion");
            var businessquestion = metaItemInfo != null ? metaItemInfo.value : 0;




            var ep = new EPDiagramAction(repositoryHelper);

            // The caller's startPointItemId drives loading, separate from the startPoint mapping
            // value used only in the content list.
            ep.LoadDiagram(diaTemplate, startPointItemId);

            ep.GenerateNodesAndLinks();




            // Saved node attributes are applied after generation so they act on the freshly built
            // nodes; no saved links are read.
            ep.UpdateNodeAttributes(dbDiagram == null ? new List<node>() : dbDiagram.nodes);

            // The palette is always zeros here, whatever the template holds.
            var pallate = new { view = 0, viewItem = 0 };

            // All four entries are always listed in this order, including those whose value is 0.
            var propertyList = new List<property>()
            {
                new property (){type="startPoint" ,  value =startPoint.ToString(), name= GetMetaItemName(startPoint)},
                new property (){type="perspective" , value =  perspective.ToString(), name= GetMetaItemName(perspective)},
                new property (){type="senseitem" , value =  senseitem.ToString(), name= GetMetaItemName(senseitem)},
                new property (){type="businessquestion" , value = businessquestion.ToString(), name= GetMetaItemName(businessquestion)}
            };

            // The output carries no property key, unlike the architecture result.
            var result = JsonSerializer.Serialize(new
            {
                type = diaTemplate.type,
                nodes = ep.Nodes.Select(x => x.GetExpando()),
                links = ep.Links,
                pallate = pallate,
                content = propertyList
            });


            return result;
        }
    }

}
