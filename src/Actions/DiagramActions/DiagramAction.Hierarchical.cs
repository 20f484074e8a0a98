/*
 * Builds the JSON for a hierarchical diagram rooted at one item. It collects that item and its
 * non-deleted descendants with their words, turns each into a node styled from the item's style or
 * its meta item's, and links each parent to its children. When saved diagram JSON is supplied,
 * saved link routes and node layout are laid over the generated nodes, saved nodes without info
 * are kept, and nodes still lacking a location are placed by walking down from the start node.
 * Name lookups read the Words collections that the loading methods fill, so loading must come
 * before naming. The other helpers turn template properties into typed values, query relations,
 * build meta item palette categories and read colors and images from style JSON.
 */
using TestSyncLibrary.Common;
using TestSyncLibrary.Repository;
using System.Text.Json;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Common.Constants;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Actions.Common;

namespace TestSyncLibrary.Actions.DiagramActions
{
    public partial class DiagramAction : AbstractAction
    {
        private RepositoryHelper RepositoryHelper { get; set; }

        /// <summary>
        /// Passes the three ids straight to the repository and materializes the result, so callers
        /// get a list they can enumerate repeatedly without a new query.
        /// </summary>
        private List<ItemRelation> GetLaneRelations(int startPointItemId, int laneMetaItem, int activityMetaItem)
        {
            return _itemRelationRepository.GetItemRelationsByParentAndMetaItemRelation(startPointItemId, laneMetaItem, activityMetaItem).ToList();
        }

        /// <summary>
        /// Returns an empty list without touching the repository when either id list is empty.
        /// Relations between the two sets are queried only when both lists have entries.
        /// </summary>
        private List<ItemRelation> GetItemRelationsByItems(List<int> fromIDs, List<int> toIDs)
        {
            List<ItemRelation> itemRelations = new();

            if (toIDs.Count > 0 && fromIDs.Count > 0)
            {
                itemRelations = _itemRelationRepository.GetItemRelationsByItems(fromIDs, toIDs).ToList();
            }

            return itemRelations;
        }

        /// <summary>
        /// Returns the first word whose purpose matches, defaulting to the display name. It gives
        /// an empty string when the words were not loaded or none matches, so the words and their
        /// Word objects must be filled in first, as the loaders in this file do.
        /// </summary>
        private string GetMetaItemName(MetaItem metaItem, WordPurpose wordPurpose = WordPurpose.Name)
        {
            if (metaItem.Words != null)
            {
                MetaItemWord metaItemWord = metaItem.Words.FirstOrDefault(x => x.WordPurpose == (int)wordPurpose);

                if (metaItemWord != null && metaItemWord.Word != null)
                {
                    return metaItemWord.Word.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same lookup as the meta item version but over an item's words. GetDiagram_Hierarchical
        /// calls it with Name, ShortName and Description, so a missing purpose just yields an empty
        /// text, title or description.
        /// </summary>
        private string GetItemName(Item item, WordPurpose wordPurpose = WordPurpose.Name)
        {
            if (item.Words != null)
            {
                ItemWord itemWord = item.Words.FirstOrDefault(x => x.WordPurpose == (int)wordPurpose);

                if (itemWord != null && itemWord.Word != null)
                {
                    return itemWord.Word.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Accepts either a Name or a Label word, whichever comes first. It skips words whose raw
        /// Status JSON contains the text Status":4; the check is a substring match on the
        /// serialized status, not a parsed field.
        /// </summary>
        private string GetItemPropertyName(ItemProperty itemProperty)
        {
            if (itemProperty.Words != null)
            {
                ItemPropertyWord itemPropertyWord = itemProperty.Words.FirstOrDefault(x => (x.WordPurpose == (int)WordPurpose.Name || x.WordPurpose == (int)WordPurpose.Label) && !x.Status.Contains("Status\":4"));

                if (itemPropertyWord != null && itemPropertyWord.Word != null)
                {
                    return itemPropertyWord.Word.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Unlike the item property version, only Name words count here; the same Status":4
        /// substring filter applies.
        /// </summary>
        private string GetMetaItemPropertyName(MetaItemProperty metaItemProperty)
        {
            if (metaItemProperty.Words != null)
            {
                MetaItemPropertyWord metaItemPropertyWord = metaItemProperty.Words.FirstOrDefault(x => x.WordPurpose == (int)WordPurpose.Name && !x.Status.Contains("Status\":4"));

                if (metaItemPropertyWord != null && metaItemPropertyWord.Word != null)
                {
                    return metaItemPropertyWord.Word.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// For object and meta item object types the value becomes a long, with 0 when it does not
        /// parse, so "42" gives 42 and "abc" gives 0. For every other type only the exact text
        /// "true" becomes a boolean; "false" or "True" come back as the original string.
        /// </summary>
        private object GetPropertyValue(int propertyValueType, string value)
        {
            switch (propertyValueType)
            {
                case (int)MetaItemPropertyValueType.Object:
                case (int)MetaItemPropertyValueType.MetaItemObject:
                    long number = 0;
                    long.TryParse(value, out number);
                    return number;
                default:
                    bool boolean;

                    if (value.Equals("true") && bool.TryParse(value, out boolean))
                    {
                        return boolean;
                    }

                    break;
            }

            return value;
        }

        /// <summary>
        /// Resolves a template property against an item. The placeholders {{id}} and {{name}}
        /// become the item's id or display name, and any other {{...}} text stays as the raw
        /// string. Plain values are converted by the declared type: an "int" that parses becomes a
        /// long, so "12" gives 12 while "1.5" stays a string. A "bool" that parses becomes a bool,
        /// and unknown types keep the string.
        /// </summary>
        private object GetValue(property property, Item item)
        {
            object result = property.value;

            if (property.value.StartsWith("{{") && property.value.EndsWith("}}"))
            {
                if (property.value == "{{id}}")
                {
                    result = item.Id;
                }

                if (property.value == "{{name}}")
                {
                    result = GetItemName(item);
                }
            }
            else
            {
                switch (property.type)
                {
                    case "int":
                        {
                            long temp;

                            if (long.TryParse(property.value, out temp))
                            {
                                result = temp;
                            }

                            break;
                        }
                    case "bool":
                        {
                            bool temp;

                            if (bool.TryParse(property.value, out temp))
                            {
                                result = temp;
                            }

                            break;
                        }
                }
            }

            return result;
        }

        /// <summary>
        /// Same conversions as the two-argument overload, plus an "object" type that gathers the
        /// schema objects related to the item through the given relations.
        /// </summary>
        private object GetValue(property property, Item item, Dictionary<string, Dictionary<int, object>> schemaObjectDictionary, IEnumerable<ItemRelation> itemRelations)
        {
            object result = property.value;

            if (property.value.StartsWith("{{") && property.value.EndsWith("}}"))
            {
                if (property.value == "{{id}}")
                {
                    result = item.Id;
                }

                if (property.value == "{{name}}")
                {
                    result = GetItemName(item);
                }
            }
            else
            {
                switch (property.type)
                {
                    case "int":
                        {
                            long temp;

                            if (long.TryParse(property.value, out temp))
                            {
                                result = temp;
                            }

                            break;
                        }
                    case "bool":
                        {
                            bool temp;

                            if (bool.TryParse(property.value, out temp))
                            {
                                result = temp;
                            }

                            break;
                        }
                    case "object":
                        {
                            List<object> tempObjects = new();

                            // The property value names the schema entry. If no key matches,
                            // FirstOrDefault yields a default pair with a null Value and the
                            // result is an empty list.
                            KeyValuePair<string, Dictionary<int, object>> tempSchemaObject = schemaObjectDictionary.Where(obj => obj.Key.Equals(property.value)).FirstOrDefault();

                            if (tempSchemaObject.Value != null)
                            {
                                foreach (KeyValuePair<int, object> tempObject in tempSchemaObject.Value)
                                {
                                    // A relation counts in either direction, since && binds
                                    // tighter than ||. Example: for item 7 and entry {3: a, 5: b},
                                    // a relation from 3 to 7 or from 7 to 3 adds a; b is added
                                    // only if 5 and 7 are related too.
                                    if (itemRelations.Where(obj => obj.FromItemId == tempObject.Key && obj.ToItemId == item.Id || obj.ToItemId == tempObject.Key && obj.FromItemId == item.Id).ToList().Count > 0)
                                    {
                                        tempObjects.Add(tempObject.Value);
                                    }
                                }
                            }

                            result = tempObjects;

                            break;
                        }
                }
            }

            return result;
        }

        /// <summary>
        /// Same rules as the item overload, but {{id}} and {{name}} read the item property's id and
        /// its Name or Label word.
        /// </summary>
        private object GetValue(property property, ItemProperty itemProperty)
        {
            object result = property.value;

            if (property.value.StartsWith("{{") && property.value.EndsWith("}}"))
            {
                if (property.value == "{{id}}")
                {
                    result = itemProperty.Id;
                }

                if (property.value == "{{name}}")
                {
                    result = GetItemPropertyName(itemProperty);
                }
            }
            else
            {
                switch (property.type)
                {
                    case "int":
                        {
                            long temp;

                            if (long.TryParse(property.value, out temp))
                            {
                                result = temp;
                            }

                            break;
                        }
                    case "bool":
                        {
                            bool temp;

                            if (bool.TryParse(property.value, out temp))
                            {
                                result = temp;
                            }

                            break;
                        }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the start item's subtree, turns it into nodes and parent-to-child links, then
        /// merges any saved diagram layout before serializing. The returned flag is true only when
        /// no saved JSON was given, marking the layout as freshly generated.
        /// </summary>
        private string GetDiagram_Hierarchical(diagramTemplate diaTemplate, int startItemId, string dbJson = "")
        {
            // The start point's meta item id comes from the template mapping for the meta item id
            // property, or 0 when the template has none. It is only echoed back in the startPoint
            // property.
            mapping temp = diaTemplate.mappings.FirstOrDefault(x => x.property == RecordInfo.META_ITEM_ID);
            int startPointMetaItemId = temp != null ? temp.value : 0;

            Item startPointItem = _itemRepository.GetById(startItemId);
            List<Item> tempList = new();

            tempList.Add(startPointItem);

            List<Item> items = new();

            // tempList holds just the start item. Its words are loaded here because GetChildren
            // only loads words for the descendants it fetches.
            foreach (Item item in tempList)
            {
                item.Words = _itemWordRepository.GetByItemId_WithWord(item.Id).ToList();

                foreach (ItemWord itemWord in item.Words)
                {
                    itemWord.Word = _wordRepository.GetById(itemWord.WordId);
                }

                List<Item> discoverItems = new() { item };

                // After this call discoverItems holds the start item first, followed by its
                // descendants, with each subtree's deeper levels appended before their parents.
                GetChildren(item.Id, ref discoverItems);

                items.AddRange(discoverItems);
            }

            List<node> nodes = new();
            List<link> links = new();

            foreach (Item item in items)
            {
                node node = new()
                {
                    key = item.Id.ToString(),
                    text = GetItemName(item),
                    title = GetItemName(item, WordPurpose.ShortName),
                    description = GetItemName(item, WordPurpose.Description),
                    parent = item.ParentId == null ? "0" : item.ParentId.ToString(),
                    category = "person"
                };

                node.info = GetNodeInfo(item, true);
                node.image = GetImage(item.Style);

                // Style values fall back in three steps: the item's own style, then its meta
                // item's style, then a fixed default of a white fill and black border. Images have
                // no fixed default and may stay empty.
                MetaItem metaItem = _metaItemRepository.GetById(item.MetaItemId);

                if (string.IsNullOrEmpty(node.image))
                {
                    node.image = GetImage(metaItem.Style);
                }

                node.color = GetColor(item.Style);

                if (string.IsNullOrEmpty(node.color))
                {
                    node.color = GetColor(metaItem.Style);

                    if (string.IsNullOrEmpty(node.color))
                    {
                        node.color = "white";
                    }
                }

                node.bordercolor = GetBorderColor(item.Style);

                if (string.IsNullOrEmpty(node.bordercolor))
                {
                    node.bordercolor = GetBorderColor(metaItem.Style);

                    if (string.IsNullOrEmpty(node.bordercolor))
                    {
                        node.bordercolor = "black";
                    }
                }

                // The start item gets a border width of 2 and every other node 1, which marks the
                // root in the drawing.
                node.borderwidth = item.Id == startItemId ? 2 : 1;

                nodes.Add(node);

                // Each item is linked to every collected item whose ParentId is its id, so links
                // exist only inside the collected subtree. The start item gets no link to its own
                // parent.
                foreach (Item item1 in items.Where(x => x.ParentId == item.Id))
                {
                    links.Add(new link()
                    {
                        from = item.Id.ToString(),
                        to = item1.Id.ToString(),
                        category = "person",
                        info = new info()
                        {
                            type = "item"
                        }
                    });
                }
            }

            // Saved layout is read only when dbJson is non-empty; otherwise every node and link
            // keeps its generated values.
            diagram diagram = string.IsNullOrEmpty(dbJson) ? null : JsonSerializer.Deserialize<diagram>(dbJson);

            if (diagram != null && diagram.links.Count > 0)
            {
                List<link> dbLinks = diagram.links;

                foreach (link link in links)
                {
                    // A saved route is reused only when from, to and both spots equal those on the
                    // generated link. A saved link whose spots differ from the generated ones is
                    // not matched.
                    link dbLink = dbLinks.Where(x => x.from == link.from && x.to == link.to && x.fromSpot == link.fromSpot && x.toSpot == link.toSpot).FirstOrDefault();

                    if (dbLink != null)
                    {
                        link.points = dbLink.points;
                        link.fromSpot = dbLink.fromSpot;
                        link.toSpot = dbLink.toSpot;
                    }
                }
            }

            if (diagram != null && diagram.nodes.Count > 0)
            {
                // Saved values also replace the generated colors and borders, so appearance edited
                // in the saved diagram wins over the item styles.
                nodes = UpdateNodes_Hierarchical(nodes, diagram.nodes);

                // The start item is always among the nodes, since the collected items begin with
                // it. When it has no saved location it is pinned at "0 0" so child placement has
                // an origin.
                node parent = nodes.FirstOrDefault(x => x.key == startItemId.ToString());

                if (string.IsNullOrEmpty(parent.loc))
                {
                    parent.loc = "0 0";
                }

                // Only nodes reachable through parent keys from the start node are positioned
                // here.
                UpdateChildNodesLocation(parent, nodes);
            }

            // Only the view and viewItem parts of the template's pallate are passed on. A missing
            // pallate is serialized as null.
            var pallate = diaTemplate.pallate != null ? new { diaTemplate.pallate.view, diaTemplate.pallate.viewItem } : null;

            List<property> properties = new() { new() { type = "startPoint", value = startPointMetaItemId.ToString(), name = GetMetaItemName(startPointMetaItemId) } };
            IEnumerable<IDictionary<string, object>> tempNodes = nodes.Select(d => d.GetExpando());
            bool flag = string.IsNullOrEmpty(dbJson);
            return JsonSerializer.Serialize(new { type = diaTemplate.type, nodes = tempNodes, links, pallate = pallate, properties, flag });
        }

        /// <summary>
        /// Copies saved layout and appearance fields onto each generated node whose key matches a
        /// saved one; nodes without a saved counterpart keep their generated values. The key order
        /// is string order, so "10" comes before "9", but each node is handled on its own. The list
        /// passed in is modified and returned.
        /// </summary>
        private List<node> UpdateNodes_Hierarchical(List<node> nodes, List<node> dbNodes)
        {
            foreach (node node in nodes.OrderBy(x => x.key))
            {
                node dbNode = dbNodes.FirstOrDefault(x => x.key == node.key);

                if (dbNode != null)
                {
                    node.loc = dbNode.loc;
                    node.size = dbNode.size;
                    node.color = dbNode.color;
                    node.bordercolor = dbNode.bordercolor;
                    node.textColor = dbNode.textColor;
                    node.strokeWidth = dbNode.strokeWidth;
                    node.strokeDashArray = dbNode.strokeDashArray;
                    node.colortransparency = dbNode.colortransparency;
                    node.bordercolortransparency = dbNode.bordercolortransparency;
                    node.textColortransparency = dbNode.textColortransparency;
                    node.font = dbNode.font;
                    node.zOrder = dbNode.zOrder;
                }
            }

            //Add more custom nodes which might be not existing in the self hierarchy
            nodes.AddRange(dbNodes.Where(x => x.info == null));

            return nodes;
        }

        /// <summary>
        /// Places each node that has a non-empty parent key but no location, by the same sibling
        /// rule as UpdateChildNodesLocation. Any exception ends the loop silently, leaving the
        /// remaining nodes without a location.
        /// </summary>
        private void UpdateNewNodesLocation(List<node> nodes)
        {
            try
            {
                // Locations set earlier in the loop are visible to later sibling lookups, so a
                // second new child of the same parent is placed to the right of the first.
                foreach (node node in nodes.Where(x => x.parent != "" && (x.loc == "" || x.loc == null)))
                {
                    node parent = nodes.FirstOrDefault(x => x.key == node.parent);

                    if (parent != null)
                    {
                        IEnumerable<node> children = nodes.Where(x => x.key != node.key && x.parent == parent.key && x.loc != "" && x.loc != null);

                        if (children.Count() > 0)
                        {
                            // The second OrderByDescending re-sorts the whole sequence, and the
                            // stable sort keeps the locX order as the tie-break. The chosen
                            // sibling is therefore the one with the largest locY, and among equals
                            // the largest locX.
                            node lastChild = children.OrderByDescending(y => y.locX).OrderByDescending(z => z.locY).FirstOrDefault();

                            // Example: a last sibling at "100 200" with sizeX 80 gives "380 200".
                            // With no placed sibling the node goes 100 below its parent, so a
                            // parent at "0 0" gives "0 100".
                            node.loc = string.Format("{0} {1}", lastChild.locX + lastChild.sizeX + 200, lastChild.locY);
                        }
                        else
                        {
                            node.loc = string.Format("{0} {1}", parent.locX, parent.locY + 100);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Walks the tree top-down from parent. Each child without a location is placed by the
        /// sibling rule, then its own children are placed relative to it. Each recursive call has
        /// its own try block, so a failure inside one child's subtree is swallowed there and this
        /// loop continues. A failure at this level stops the remaining siblings.
        /// </summary>
        private void UpdateChildNodesLocation(node parent, List<node> nodes)
        {
            try
            {
                foreach (node node in nodes.Where(x => x.parent == parent.key))
                {
                    // Nodes that already have a location keep it, but their children are still
                    // visited.
                    if (node.loc == "" || node.loc == null)
                    {
                        IEnumerable<node> children = nodes.Where(x => x.key != node.key && x.parent == parent.key && x.loc != "" && x.loc != null);

                        if (children.Count() > 0)
                        {
                            node lastChild = children.OrderByDescending(y => y.locX).OrderByDescending(z => z.locY).FirstOrDefault();

                            node.loc = string.Format("{0} {1}", lastChild.locX + lastChild.sizeX + 200, lastChild.locY);
                        }
                        else
                        {
                            node.loc = string.Format("{0} {1}", parent.locX, parent.locY + 100);
                        }
                    }

                    UpdateChildNodesLocation(node, nodes);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds a palette category keyed by the mapping's meta item id. It holds that meta item
        /// and its descendant meta items as nodes that share the mapping's isGroup, color and
        /// figure.
        /// </summary>
        private category GetMetaItemsCategory(mapping mapping)
        {
            int metaItemId = mapping.value;

            category category = new()
            {
                key = metaItemId,
                text = "Meta Items",
                objects = new List<IDictionary<string, object>>()
            };

            MetaItem metaItem = _metaItemRepository.GetById(metaItemId);
            // Words are loaded for the root here because the meta item GetChildren only loads them
            // for the children it fetches.
            metaItem.Words = _metaItemWordRepository.GetByMetaItemId_WithWord(metaItemId).ToList();

            foreach (MetaItemWord metaItemWord in metaItem.Words)
            {
                metaItemWord.Word = _wordRepository.GetById(metaItemWord.WordId);
            }

            List<MetaItem> discoverItems = new() { metaItem };

            GetChildren(metaItemId, ref discoverItems);

            // The root comes first; as in the item version, each child's descendants are appended
            // before the child itself.
            foreach (MetaItem item in discoverItems)
            {
                string tempCategory = "person";

                node node = new()
                {
                    key = item.Id.ToString(),
                    text = GetMetaItemName(item),
                    isGroup = mapping.isGroup,
                    category = tempCategory,
                    color = mapping.color,
                    figure = mapping.figure
                };

                node.info = GetNodeInfo(item, true);

                category.objects.Add(node.GetExpando());
            }

            return category;
        }

        /// <summary>
        /// Depth-first collection of non-deleted descendants. Words are loaded for each child, each
        /// child not already in the list is expanded, and only then are the children appended. For
        /// A with child B and grandchild C, starting from [A], the list ends as [A, C, B].
        /// </summary>
        private void GetChildren(int itemId, ref List<Item> items)
        {
            IEnumerable<Item> tempItems = _itemRepository.GetNonDeletedItemsByParentItem(itemId);

            foreach (Item item in tempItems)
            {
                item.Words = _itemWordRepository.GetByItemId_WithWord(item.Id).ToList();

                foreach (ItemWord itemWord in item.Words)
                {
                    itemWord.Word = _wordRepository.GetById(itemWord.WordId);
                }
            }

            foreach (Item item in tempItems)
            {
                // The Exists check sees only ids already collected: the start item and finished
                // subtrees, not children still waiting to be appended. A child whose id is already
                // listed is not expanded again, though it is still appended below.
                if (!items.Exists(x => x.Id == item.Id))
                {
                    GetChildren(item.Id, ref items);
                }
            }

            items.AddRange(tempItems);
        }

        /// <summary>
        /// Fetches items by the given item's ParentId and MetaItemId and loads their words and Word
        /// objects, so the name helpers work on the returned list.
        /// </summary>
        private List<Item> GetSiblingItems(Item item)
        {
            IEnumerable<Item> tempItems = _itemRepository.GetNonDeletedItemsByParentItem2(item.ParentId, item.MetaItemId);

            foreach (Item item1 in tempItems)
            {
                item1.Words = _itemWordRepository.GetByItemId_WithWord(item1.Id).ToList();

                foreach (ItemWord itemWord in item1.Words)
                {
                    itemWord.Word = _wordRepository.GetById(itemWord.WordId);
                }
            }

            return tempItems.ToList();
        }

        /// <summary>
        /// Same depth-first scheme as the item overload, over child meta items. Descendants are
        /// appended before their parents, and ids already listed are not expanded again.
        /// </summary>
        private void GetChildren(int metaItemId, ref List<MetaItem> metaItems)
        {
            IEnumerable<MetaItem> tempItems = _metaItemRepository.GetChildMetaItems(metaItemId);

            foreach (MetaItem item in tempItems)
            {
                item.Words = _metaItemWordRepository.GetByMetaItemId_WithWord(item.Id).ToList();

                foreach (MetaItemWord itemWord in item.Words)
                {
                    itemWord.Word = _wordRepository.GetById(itemWord.WordId);
                }
            }

            foreach (MetaItem metaItem in tempItems)
            {
                if (!metaItems.Exists(x => x.Id == metaItem.Id))
                {
                    GetChildren(metaItem.Id, ref metaItems);
                }
            }

            metaItems.AddRange(tempItems);
        }

        /// <summary>
        /// Reads Color from the style JSON. An empty style, a missing color or the literal
        /// "undefined" all give an empty string, which callers treat as absent and use to fall
        /// back. Invalid JSON makes the deserializer throw.
        /// </summary>
        private string GetColor(string itemStyle)
        {
            string color = string.Empty;

            if (!string.IsNullOrEmpty(itemStyle))
            {
                ItemStyle style = JsonSerializer.Deserialize<ItemStyle>(itemStyle);

                if (!string.IsNullOrEmpty(style.Color))
                {
                    color = style.Color;
                }

                if (color == "undefined")
                {
                    color = string.Empty;
                }
            }

            return color;
        }

        /// <summary>
        /// Same rules as GetColor, applied to the BorderColor field.
        /// </summary>
        private string GetBorderColor(string itemStyle)
        {
            string border = string.Empty;

            if (!string.IsNullOrEmpty(itemStyle))
            {
                ItemStyle style = JsonSerializer.Deserialize<ItemStyle>(itemStyle);

                if (!string.IsNullOrEmpty(style.BorderColor))
                {
                    border = style.BorderColor;
                }

                if (border == "undefined")
                {
                    border = string.Empty;
                }
            }

            return border;
        }

        /// <summary>
        /// Builds the image address as the stored URL, a slash and the file name, so URL "img" and
        /// name "a.png" give "img/a.png". An empty style, no ImageId or an image not found gives an
        /// empty string.
        /// </summary>
        private string GetImage(string itemStyle)
        {
            string image = string.Empty;

            if (!string.IsNullOrEmpty(itemStyle))
            {
                ItemStyle style = JsonSerializer.Deserialize<ItemStyle>(itemStyle);

                if (style.ImageId.HasValue)
                {
                    Image temp = _imageRepository.GetById(style.ImageId.Value);

                    if (temp != null)
                    {
                        image = temp.URL + "/" + temp.Name;
                    }
                }
            }

            return image;
        }

    }
}
