/*
 * Builds the parts of a diagram model from repository data. These are palette categories of nodes
 * per mapping, node shapes and colours read from JSON style strings, node dictionaries shaped by a
 * template schema, and link lists merged with a saved diagram JSON. GetDiagramPallate turns
 * mappings into categories whose nodes take their colour from getMetaItemColor, their figure from
 * getMetaItemFigure and their info from GetNodeInfo. UpdateNodes and UpdateNodeWithBpmnProperties
 * copy BPMN item properties onto activity nodes. UpdateLinks, GetEventLinks and RemoveInvalidLinks
 * reconcile links with the saved JSON and with the set of node keys. Several methods change the
 * lists or items passed to them instead of copying them.
 */
using Serilog;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.DiagramActions
{
    public partial class DiagramAction : AbstractAction
    {
        /// <summary>
        /// Builds palette categories from the mappings, adding nothing for a mapping whose value is
        /// not positive. Each category collects node dictionaries (made by GetExpando) for the
        /// items of one meta item, and the mapping's isLegenda value picks how the categories are
        /// built. An empty mappings list gives an empty result.
        /// </summary>
        private List<category> GetDiagramPallate(List<mapping> mappings, int startPoint, int itemId)
        {
            List<category> categories = new List<category>();
            foreach (var mapping in mappings)
            {
                // Reset for each mapping and left empty unless the mapping is a positive lane
                // mapping, so only lane nodes can get the Pool entry set further down.
                List<ItemRelation> itemRelations = new List<ItemRelation>();
                
                // The category is lowered before comparing, so "Lane" and "LANE" also match.
                if (mapping.category.ToLower().Equals("lane") && mapping.value > 0)
                {
                    if(mappings.Any(obj => obj.category.ToLower().Equals("pool") && obj.value > 0))
                    {                       

                        // Uses the first positive pool mapping and the first positive lane mapping
                        // in the whole list, not necessarily the current one, so every lane
                        // mapping gets the same relations between pool item ids and lane item ids.
                        List<Item> poolItems = GetItems(mappings.FirstOrDefault(obj => obj.category.ToLower().Equals("pool")&&obj.value>0).value);
                        List<Item> laneItems = GetItems(mappings.FirstOrDefault(obj => obj.category.ToLower().Equals("lane")&&obj.value>0).value);
                        itemRelations = GetItemRelationsByItems(poolItems.Select(obj => obj.Id).ToList(),
                             laneItems.Select(obj => obj.Id).ToList());
                    }
                }

                // Every branch below needs a positive value; other mappings add no category.
                if (mapping.value > 0)
                {
                    // isLegenda 1 gives one category per meta item id in mapping.values: its items
                    // sorted by name, followed by one node for the meta item itself.
                    if (mapping.isLegenda == 1)
                    {
                        // Categories follow the order of mapping.values, and a repeated id
                        // produces a repeated category.
                        var metaItemIdList = mapping.values.Select(x => x.id).ToList();
                        foreach (var metaItemId in metaItemIdList)
                        {
                            var category = new category
                            {
                                key = metaItemId,
                                text = GetMetaItemName(metaItemId),
                                objects = new List<IDictionary<string, object>>()
                            };

                            var metaItem = GetMetaItem(metaItemId);

                            var items = new List<Item>();
                            // For a status mapping the items come from GetActivities, narrowed by
                            // the diagram's itemId, instead of all items of the meta item.
                            if (mapping.category.ToLower().Equals("status"))
                            {
                                items = GetActivities(metaItemId, itemId);
                            }
                            else
                            {
                                items = GetItems(metaItemId);
                            }

                            List<node> nodes = new List<node>();
                            foreach (var item in items)
                            {
                                var node = new node
                                {
                                    key = item.Id.ToString(),
                                    text = GetItemName(item, WordPurpose.Name),
                                    isGroup = mapping.isGroup,
                                    category = mapping.category,
                                    color = getMetaItemColor(mapping.color, metaItem, item),
                                    figure = getMetaItemFigure(mapping.figure, metaItem),
                                    info = GetNodeInfo(item)
                                };
                                node.info.deletable = false;

                                // node.category is mapping.category here, so this applies to every
                                // item of a lane mapping.
                                if (node.category.ToLower().Equals("lane"))
                                {
                                    // A relation may hold the lane at either end; the first match
                                    // wins.
                                    var itemRelation = itemRelations.FirstOrDefault(obj => obj.FromItemId == item.Id || obj.ToItemId == item.Id);
                                    if (itemRelation != null)
                                    {
                                        // Stores the id at the opposite end of the relation. For
                                        // example, a relation From 5 To 9 with lane item 9 gives
                                        // Pool 5.
                                        node.info.add("Pool", itemRelation.ToItemId == item.Id ? itemRelation.FromItemId : itemRelation.ToItemId);
                                    }
                                }
                                nodes.Add(node);
                            }
                            // OrderBy is stable, so items with the same name keep the order
                            // returned by GetItems or GetActivities.
                            foreach (var node in nodes.OrderBy(obj => obj.text))
                            {
                                category.objects.Add(node.GetExpando());
                            }

                            // Appended after the sorted items, so the meta item's own node is
                            // always last in the category. It has no key, and its info has id 0
                            // and meta set to the meta item id.
                            var categoryNode = new node
                            {
                                text = GetMetaItemName(metaItemId),
                                isGroup = mapping.isGroup,
                                category = mapping.category,
                                color = getMetaItemColor(mapping.color, metaItem),
                                figure = getMetaItemFigure(mapping.figure, metaItem),
                                info = new info
                                {
                                    id = 0,
                                    type = "item",
                                    meta = metaItemId
                                }
                            };
                            categoryNode.info.deletable = false;
                            category.objects.Add(categoryNode.GetExpando());
                            categories.Add(category);
                        }
                    }
                    // isLegenda 4 works like the branch above, but item styles do not affect
                    // colour, lane nodes get no Pool entry, and no node for the meta item itself
                    // is appended.
                    if(mapping.isLegenda == 4)
                    {
                        var metaItemIdList = mapping.values.Select(x => x.id).ToList();
                        foreach (var metaItemId in metaItemIdList)
                        {
                            var category = new category
                            {
                                key = metaItemId,
                                text = GetMetaItemName(metaItemId),
                                objects = new List<IDictionary<string, object>>()
                            };

                            var items = GetItems(metaItemId);
                            var metaItem = GetMetaItem(metaItemId);

                            List<node> nodes = new List<node>();
                            foreach (var item in items)
                            {
                                var node = new node
                                {
                                    key = item.Id.ToString(),
                                    text = GetItemName(item, WordPurpose.Name),
                                    isGroup = mapping.isGroup,
                                    category = mapping.category,
                                    color = getMetaItemColor(mapping.color, metaItem),
                                    figure = getMetaItemFigure(mapping.figure, metaItem),
                                    info = GetNodeInfo(item)
                                };
                                node.info.deletable = false;
                                nodes.Add(node);
                            }
                            foreach (var node in nodes.OrderBy(obj => obj.text))
                            {
                                category.objects.Add(node.GetExpando());
                            }

                            categories.Add(category);
                        }
                    }
                    else if (mapping.isLegenda == 2)
                    {
                        // isLegenda 2 takes the whole category from GetMetaItemsCategory.
                        categories.Add(GetMetaItemsCategory(mapping));
                    }
                }
            }

            return categories;
        }

        /// <summary>
        /// Returns a figure name for a meta item. The ShapeId in its JSON style indexes the figures
        /// array; otherwise the passed figure is kept. For example, ShapeId 7 gives "Circle" and
        /// ShapeId 0 gives "Rectangle".
        /// </summary>
        private string getMetaItemFigure(string figure, MetaItem metaItem)
        {
            // Stored ShapeId values are positions in this array, so inserting or reordering
            // entries changes the shape of every stored style. Several positions map to
            // "Rectangle".
            var figures = new[]{
                "Rectangle",
                "Rectangle",
                "Rectangle",
                "Rectangle",
                "Rectangle",
                "Rectangle",
                "RoundedRectangle",
                "Circle",
                "Diamond",
                "Ellipse",
                "Triangle",
                "Pentagon",
                "Hexagon",
                "Octagon",
                "Nonagon",
                "Actor",
                "Rectangle",
                "Rectangle",
                "Rectangle",
                "Square",
                "TriangleRight",
                "TriangleDown",
                "TriangleLeft",
                "Line1",
                "Line2",
                "LineH",
                "LineV",
                "Curve1",
                "Curve2",
                "Curve3",
                "Curve4",
                "Heptagon",
                "Decagon",
                "Dodecagon",
                "FivePointedStar",
                "SixPointedStar",
                "SevenPointedStar",
                "EightPointedStar",
                "NinePointedStar",
                "TenPointedStar",
                "FivePointedBurst",
                "SixPointedBurst",
                "SevenPointedBurst",
                "EightPointedBurst",
                "NinePointedBurst",
                "TenPointedBurst",
                "Cloud",
                "Crescent",
                "FramedRectangle",
                "HalfEllipse",
                "Heart",
                "Spade",
                "Club",
                "Ring",
                "YinYang",
                "Peace",
                "NotAllowed",
                "Fragile",
                "HourGlass",
                "Lightning",
                "Parallelogram1",
                "Output",
                "Parallelogram2",
                "ThickCross",
                "ThickX",
                "ThinCross",
                "ThinX",
                "RightTriangle",
                "RoundedIBeam",
                "Border",
                "SquareIBeam",
                "Trapezoid",
                "ManualOperation",
                "GenderMale",
                "GenderFemale",
                "PlusLine",
                "XLine",
                "AsteriskLine",
                "CircleLine",
                "Pie",
                "PiePiece",
                "StopSign",
                "LogicImplies",
                "LogicIff",
                "LogicNot",
                "LogicAnd",
                "LogicOr",
                "LogicXor",
                "LogicTruth",
                "LogicFalsity",
                "LogicThereExists",
                "LogicForAll",
                "LogicIsDefinedAs",
                "LogicIntersect",
                "LogicUnion",
                "Arrow",
                "Chevron",
                "DoubleArrow",
                "DoubleEndArrow",
                "IBeamArrow",
                "Pointer",
                "RoundedPointer",
                "SplitEndArrow",
                "SquareArrow",
                "Cone1",
                "Cone2",
                "Cube1",
                "Cube2",
                "Cylinder1",
                "Cylinder2",
                "Cylinder3",
                "Cylinder4",
                "Prism1",
                "Prism2",
                "Pyramid1",
                "Pyramid2",
                "Card",
                "Collate",
                "CreateRequest",
                "Database",
                "DataStorage",
                "DiskStorage",
                "Display",
                "DividedEvent",
                "DividedProcess",
                "Document",
                "ExternalOrganization",
                "ExternalProcess",
                "File",
                "Interrupt",
                "InternalStorage",
                "Junction",
                "LinedDocument",
                "LoopLimit",
                "MagneticTape",
                "ManualInput",
                "MessageFromUser",
                "MicroformProcessing",
                "MicroformRecording",
                "MultiDocument",
                "MultiProcess",
                "OfflineStorage",
                "OffPageConnector",
                "Or",
                "PaperTape",
                "PrimitiveFromCall",
                "PrimitiveToCall",
                "Procedure",
                "Process",
                "Sort",
                "Start",
                "Terminator",
                "TransmittalTape",
                "AndGate",
                "Buffer",
                "Clock",
                "Ground",
                "Inverter",
                "NandGate",
                "NorGate",
                "OrGate",
                "XnorGate",
                "XorGate",
                "Capacitor",
                "Resistor",
                "Inductor",
                "ACvoltageSource",
                "DCvoltageSource",
                "Diode",
                "Wifi",
                "Email",
                "Ethernet",
                "Power",
                "Fallout",
                "IrritationHazard",
                "ElectricalHazard",
                "FireHazard",
                "BpmnActivityLoop",
                "BpmnActivityParallel",
                "BpmnActivitySequential",
                "BpmnActivityAdHoc",
                "BpmnActivityCompensation",
                "BpmnTaskMessage",
                "BpmnTaskScript",
                "BpmnTaskUser",
                "BpmnEventConditional",
                "BpmnEventError",
                "BpmnEventEscalation",
                "BpmnEventTimer"
            };
            var metaitemFigure = figure;
            if(metaItem!=null)
            {
                // IsNullOrEmpty already covers null. A malformed style string makes Deserialize
                // throw a JsonException.
                if(metaItem.Style!=null && !string.IsNullOrEmpty(metaItem.Style))
                {
                    var mapItemStyle = JsonSerializer.Deserialize<ItemStyle>(metaItem.Style);
                    if(mapItemStyle!=null)
                    {
                        if(mapItemStyle.ShapeId.HasValue)
                        {
                            // A ShapeId at or above figures.Length leaves the passed figure in
                            // place.
                            if(mapItemStyle.ShapeId.Value<figures.Length)
                            {
                                metaitemFigure = figures[mapItemStyle.ShapeId.Value];
                            }
                        }
                    }
                }
            }
            return metaitemFigure;
        }

        /// <summary>
        /// Picks the colour for an item node and falls back to the two-argument overload when the
        /// item has no style or its style has no colour. For example, an item style with Color
        /// "#f00" gives "#f00"; an item style {} with a meta item style Color "blue" gives "blue".
        /// </summary>
        private string getMetaItemColor(string color, MetaItem metaItem, Item item)
        {
            var mapcolor = color;
            // An item with no style, or a JSON "null" style, falls back to the meta item colour.
            // Deserialize still throws on a malformed style string.
            var mapItemStyle = string.IsNullOrEmpty(item.Style) ? null : JsonSerializer.Deserialize<ItemStyle>(item.Style);
            if (mapItemStyle != null)
            {
                if (!string.IsNullOrEmpty(mapItemStyle.Color))
                {
                    mapcolor = mapItemStyle.Color;
                }
                else
                {
                    mapcolor = getMetaItemColor(color, metaItem);
                }
            }
            else
            {
                mapcolor = getMetaItemColor(color, metaItem);
            }
            return mapcolor;
        }
        /// <summary>
        /// Returns the meta item's style colour when one is set, otherwise the passed mapping
        /// colour.
        /// </summary>
        private string getMetaItemColor(string color, MetaItem metaItem)
        {
            var mapcolor = color;
            // Same rule as above for the meta item's style: an unknown meta item or one with no
            // style keeps the mapping colour, as the figure lookup does. An empty Color string in
            // the style counts as unset and keeps the mapping colour too.
            var mapItemStyle = metaItem == null || string.IsNullOrEmpty(metaItem.Style) ? null : JsonSerializer.Deserialize<ItemStyle>(metaItem.Style);
            if (mapItemStyle != null)
            {
                if (!string.IsNullOrEmpty(mapItemStyle.Color))
                {
                    mapcolor = mapItemStyle.Color;
                }
            }
            return mapcolor;
        }

        /// <summary>
        /// Fetches one meta item through the batch repository call. It returns null when nothing is
        /// found, and getMetaItemFigure and getMetaItemColor then keep the mapping values.
        /// </summary>
        private MetaItem GetMetaItem(int mappingId)
        {
            MetaItem metaItem = null;

            var metaItems = _metaItemRepository.GetMetaItemsByIds(new List<int> { mappingId }).ToList();
            if(metaItems.Count > 0)
            {
                metaItem = metaItems[0];
            }
            return metaItem;
        }

        /// <summary>
        /// Builds an ExpandoObject for an item. Every schema property is added first through
        /// GetValue. Then, when schema.useitemproperty is set, the item's own properties are added
        /// under the name of their meta item property.
        /// </summary>
        private ExpandoObject getDynamicNode(schema schema, Item item, List<MetaItemProperty> metaItemPropertyList, Dictionary<string, Dictionary<int, object>> schemaObjectDictionary,
            IEnumerable<ItemRelation> itemRelations)
        {
            ExpandoObject obj = new System.Dynamic.ExpandoObject();

            var objDictionary = (IDictionary<string, object>)obj;
            foreach (var property in schema.properties)
            {
                objDictionary.Add(property.name, GetValue(property, item, schemaObjectDictionary,itemRelations));
            }
            if (schema.useitemproperty)
            {
                foreach (ItemProperty itemProperty in item.ItemProperties)
                {
                    // Only the first word of each item property, and of each meta property name
                    // below, is read.
                    var prop = itemProperty.Words[0].Word.Value;
                    var metaItemProperty = metaItemPropertyList.Where(obj => obj.Id == itemProperty.MetaItemPropertyId).FirstOrDefault();
                    if (metaItemProperty != null)
                    {
                        var name = metaItemProperty.Words[0].Word.Value;
                        // A name already set by the schema or by an earlier item property is not
                        // overwritten, so the schema wins on a clash.
                        if (!objDictionary.ContainsKey(name))
                        {
                            // GetPropertyValue converts the raw word according to the meta
                            // property's ValueType.
                            objDictionary.Add(name, GetPropertyValue(metaItemProperty.ValueType, prop));
                        }
                        Console.Out.Write("MetaItemProperty : " + name + " ---->  Item Property" + prop);
                    }
                }
            }

            return obj;
        }

        /// <summary>
        /// Returns the Name-purpose word of a meta item. If the meta item has none and was cloned,
        /// it returns the Name word of its source meta item. Id 0, an unknown id, or no word found
        /// gives an empty string.
        /// </summary>
        private string GetMetaItemName(int metaItemId)
        {
            if (metaItemId != 0)
            {
                var metaItemWord = _metaItemWordRepository.GetByMetaItemId_WithWord(metaItemId).FirstOrDefault(x => x.WordPurpose == (int)WordPurpose.Name);
                if (metaItemWord == null)
                {
                    var metaItem = _metaItemRepository.GetById(metaItemId);
                    if (metaItem != null)
                    {
                        // Only one level of cloning is followed, so a clone of a clone with no
                        // name of its own yields an empty string.
                        if (metaItem.ClonedMetaItemId.HasValue)
                        {
                            metaItemWord = _metaItemWordRepository.GetByMetaItemId_WithWord(metaItem.ClonedMetaItemId.Value).FirstOrDefault(x => x.WordPurpose == (int)WordPurpose.Name);
                        }
                    }
                }

                if (metaItemWord != null)
                    return metaItemWord.Word.Value;

                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Changes the nodes in place and returns the same list. Only nodes whose category is
        /// exactly "activity" (case-sensitive) are touched.
        /// </summary>
        private List<node> UpdateNodes(List<node> nodes, string dbJson, List<Item> bpmnItem, List<ItemRelation> bpmnItemActivityRelations,
            List<MetaItemProperty> bpmnMetaItemProperties, List<ItemRelation> activityProcessRelations)
        {
            foreach (var node in nodes)
            {
                if (node.category.Equals("activity"))
                {
                    // Default task type, kept unless the BPMN item has a tasktype property.
                    node.taskType = "0";
                    // Node keys are strings, so relation ids are compared through ToString. The
                    // first relation holding the node at either end is used.
                    var bpmnActivityRelation = bpmnItemActivityRelations.Where(obj => obj.ToItemId.ToString() == node.key || obj.FromItemId.ToString() == node.key).FirstOrDefault();
                    if (bpmnActivityRelation != null)
                    {
                        UpdateNodeWithBpmnProperties(node, bpmnActivityRelation, bpmnItem, bpmnMetaItemProperties);
                    }
                    // Checked after the BPMN properties are applied, because a category property
                    // can change the node's category to "subprocess".
                    if(node.category.Equals("subprocess"))
                    {
                        node.subprocessKey = node.key;
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// Finds the BPMN item at the other end of the relation and copies its recognised
        /// properties onto the node, keyed by the lowercased meta property name. Unrecognised names
        /// are ignored, and if the BPMN item is not in the list the node is left unchanged.
        /// </summary>
        private void UpdateNodeWithBpmnProperties(node node, ItemRelation bpmnActivityRelation, List<Item> bpmnItems, List<MetaItemProperty> bpmnMetaItemProperties)
        {
            int bpmnItemKey = 0;
            Item bpmnItem = null;
            if (bpmnActivityRelation.FromItemId.ToString() == node.key)
            {
                bpmnItemKey = bpmnActivityRelation.ToItemId;
            }
            else
            {
                bpmnItemKey = bpmnActivityRelation.FromItemId;
            }
            bpmnItem = bpmnItems.Where(obj => obj.Id == bpmnItemKey).FirstOrDefault();

            if(bpmnItem != null)
            {
                foreach (var itemProperty in bpmnItem.ItemProperties)
                {
                    // Names are lowered before the switch, so "TaskType" matches "tasktype".
                    var metaItemPropertyName = bpmnMetaItemProperties.Where(obj => obj.Id == itemProperty.MetaItemPropertyId).FirstOrDefault().Words[0].Word.Value.ToLower();
                    if (metaItemPropertyName != null)
                    {
                        switch (metaItemPropertyName)
                        {
                            case "category":
                                node.category = itemProperty.Words[0].Word.Value; break;
                            case "tasktype":
                                node.taskType = itemProperty.Words[0].Word.Value; break;
                            case "gatewaytype":
                                // Convert.ToInt32 throws FormatException on non-numeric text.
                                // Convert.ToBoolean below accepts only "true" or "false" in any
                                // letter case and throws otherwise.
                                node.gatewayType = Convert.ToInt32(itemProperty.Words[0].Word.Value); break;
                            case "item":
                                node.item = itemProperty.Words[0].Word.Value; break;
                            case "isgroup":
                                node.isGroup = Convert.ToBoolean(itemProperty.Words[0].Word.Value); break;
                            case "issubprocess":
                                // Each of these flags also sets isGroup to true, even when its own
                                // value is false. Because properties apply in order, whichever of
                                // isgroup and these flags comes last decides isGroup.
                                node.isSubProcess = Convert.ToBoolean(itemProperty.Words[0].Word.Value); node.isGroup = true; break;
                            case "istransaction":
                                node.isTransaction = Convert.ToBoolean(itemProperty.Words[0].Word.Value); node.isGroup = true; break;
                            case "isloop":
                                node.isLoop = Convert.ToBoolean(itemProperty.Words[0].Word.Value); node.isGroup = true; break;
                            case "isparallel":
                                node.isParallel = Convert.ToBoolean(itemProperty.Words[0].Word.Value); node.isGroup = true; break;
                            case "isadhoc":
                                node.isAdHoc = Convert.ToBoolean(itemProperty.Words[0].Word.Value); node.isGroup = true; break;
                            case "iscall":
                                node.isCall = Convert.ToBoolean(itemProperty.Words[0].Word.Value); node.isGroup = true; break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies layout and display fields from the saved diagram JSON onto generated links with
        /// the same from and to, changing those link objects in place. An empty dbJson, or saved
        /// JSON without links, returns the list unchanged.
        /// </summary>
        private List<link> UpdateLinks(List<link> links, string dbJson)
        {
            if (string.IsNullOrEmpty(dbJson))
            {
                return links;
            }
            var dbLinks = JsonSerializer.Deserialize<diagram>(dbJson).links;
            if (dbLinks == null)
            {
                return links;
            }
            foreach (var link in links)
            {
                // Matching uses only the from/to pair. When the saved diagram holds several links
                // between the same two nodes, the first one is used for every match.
                var dbLink = dbLinks.FirstOrDefault(x => x.from == link.from && x.to == link.to);
                if (dbLink != null)
                {
                    link.points = dbLink.points;
                    link.isDefault = dbLink.isDefault;
                    link.category = dbLink.category;
                    link.visible = dbLink.visible;
                    link.text = dbLink.text;

                    // A null saved border colour keeps the generated one, unlike the fields above,
                    // which are copied even when null.
                    if (dbLink.bordercolor != null)
                    {
                        link.bordercolor = dbLink.bordercolor;
                    }
                }
            }
            return links;
        }

        /// <summary>
        /// Returns saved links from the stored diagram JSON that have an event or gateway node at
        /// either end. They are returned exactly as deserialised, not merged with generated links.
        /// An empty dbJson, or no saved links, gives an empty list.
        /// </summary>
        private List<link> GetEventLinks(List<node> nodes, string dbJson)
        {
            List<link> _links = new List<link>();
            if (string.IsNullOrEmpty(dbJson))
            {
                return _links;
            }
            // The whole saved diagram is deserialised just to read its links; malformed JSON
            // throws a JsonException.
            var dbLinks = JsonSerializer.Deserialize<diagram>(dbJson).links;
            if (dbLinks == null)
            {
                return _links;
            }

            foreach (var dbLink in dbLinks)
            {
                // Category checks are exact and case-sensitive, and a key match at one end is
                // enough.
                if (nodes.Exists(x => ((x.key == dbLink.from && (x.category == "event" || x.category == "gateway")) || (x.key == dbLink.to && (x.category == "event" || x.category == "gateway")))))
                {
                    _links.Add(dbLink);
                }
            }
            return _links;
        }

        /// <summary>
        /// Keeps, in their original order, the links whose from and to keys both belong to nodes in
        /// the list. An empty node list removes every link.
        /// </summary>
        private List<link> RemoveInvalidLinks(List<node> nodes, List<link> links)
        {
            List<link> _links = new List<link>();

            foreach (var link in links)
            {
                if (nodes.Exists(x => x.key == link.from) && nodes.Exists(x => x.key == link.to))
                {
                    _links.Add(link);
                }
            }
            return _links;
        }

        /// <summary>
        /// Builds flat node dictionaries in this order: pools, then lanes grouped under their pool,
        /// then activities grouped under their lane and placed left to right. The template schema
        /// must have entries keyed "pool", "lane" and "activity", or First throws
        /// InvalidOperationException.
        /// </summary>
        private List<ExpandoObject> GetNodes_Dynamic(template nodeTemplate, List<Item> poolItems, List<Item> laneItems, List<Item> activityItems, List<ItemRelation> poolRelations, List<ItemRelation> laneRelations)
        {
            List<ExpandoObject> expandoObjects = new List<ExpandoObject>();

            var poolProperties = nodeTemplate.schema.First(x => x.key == "pool").properties;
            // Pool dictionaries get only their schema properties, with no group or location.
            foreach (var poolItem in poolItems)
            {
                IDictionary<string, object> poolDictionary = new System.Dynamic.ExpandoObject();
                foreach (var property in poolProperties)
                {
                    poolDictionary.Add(property.name, GetValue(property, poolItem));
                }

                expandoObjects.Add((ExpandoObject)poolDictionary);
            }

            var laneProperties = nodeTemplate.schema.First(x => x.key == "lane").properties;
            foreach (var laneItem in laneItems)
            {
                // A pool relation runs from pool to lane, so the lane's group is the pool id, or 0
                // when no relation ends at the lane.
                var poolItemRelation = poolRelations.FirstOrDefault(x => x.ToItemId == laneItem.Id);
                var poolId = poolItemRelation != null ? poolItemRelation.FromItemId : 0;

                IDictionary<string, object> laneDictionary = new System.Dynamic.ExpandoObject();
                foreach (var property in laneProperties)
                {
                    laneDictionary.Add(property.name, GetValue(property, laneItem));
                }
                // Set after the schema properties, so it replaces any schema property named group.
                // Assigning through the indexer, unlike Add, cannot throw on a duplicate key.
                laneDictionary["group"] = poolId;

                expandoObjects.Add((ExpandoObject)laneDictionary);
            }

            var activityProperties = nodeTemplate.schema.First(x => x.key == "activity").properties;
            // Activity positions start at x 100 and move 150 to the right per activity, with y
            // fixed at 10. Three activities get "100 10", "250 10" and "400 10", whatever their
            // lane.
            int height = 10, width = 100;
            foreach (var activityItem in activityItems)
            {
                var laneItemRelation = laneRelations.FirstOrDefault(x => x.ToItemId == activityItem.Id);
                var laneId = laneItemRelation != null ? laneItemRelation.FromItemId : 0;

                IDictionary<string, object> activityDictionary = new System.Dynamic.ExpandoObject();
                foreach (var property in activityProperties)
                {
                    activityDictionary.Add(property.name, GetValue(property, activityItem));
                }
                activityDictionary["group"] = laneId;
                activityDictionary["loc"] = width.ToString() + " " + height.ToString();
                width = width + 150;
                expandoObjects.Add((ExpandoObject)activityDictionary);
            }

            return expandoObjects;
        }
        /// <summary>
        /// Builds node info from the item's ids. With complete set it also loads the meta item and
        /// its type onto the item, sets parentMeta1 from the meta item's parent, and sets
        /// parentMeta2 to the meta item id when the type is recursive.
        /// </summary>
        private info GetNodeInfo(Item item, bool complete = false)
        {
            var info = new info
            {
                id = item.Id,
                type = "item",
                meta = item.MetaItemId,
                parent = item.ParentId
            };
            if (complete)
            {
                // Assigns to the item itself, so the caller's item keeps the loaded meta item and
                // type afterwards.
                item.MetaItem = _metaItemRepository.GetById(item.MetaItemId);
                info.parentMeta1 = item.MetaItem.ParentId;

                item.MetaItem.MetaItemType = _metaItemTypeRepository.GetById(item.MetaItem.Type);
                if (item.MetaItem.MetaItemType.IsRecursive)
                {
                    info.parentMeta2 = item.MetaItem.Id;
                }
            }
            return info;
        }
    }
}
