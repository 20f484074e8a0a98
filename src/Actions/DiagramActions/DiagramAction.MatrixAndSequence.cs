/*
 * Builds JSON for two diagram kinds from stored items: a relation matrix and a sequence diagram.
 * For the matrix, template mappings pick the meta items whose items become the rows and columns of
 * two grids. Their relations fill each cell with either a named relation property value or a
 * marker. The second grid is laid over the same cell positions and edits the nodes the first grid
 * left in the shared nodes list, so it must run after the first. For the sequence diagram, each
 * child of a start item becomes a message between the objects its first two properties reference;
 * these are then turned into lanes, message times and activation bars.
 */
using System.Text.Json;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.DiagramActions;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Actions.ItemRelationPropertyActions;
using TestSyncLibrary.Common.Dto;


namespace TestSyncLibrary.Actions.DiagramActions
{
    public partial class DiagramAction : AbstractAction
    {
        /// <summary>
        /// Reads six template mappings: row and column meta items for each grid and a cell property
        /// name for each ("cell1" for the first grid, "cell2" for the second). Missing mappings
        /// become 0 or an empty name. Headers go in row 0 or 1 and column 0 or 1, and cells start
        /// at row 2, column 2. Nodes are appended to the class-level nodes list, and the result
        /// holds them with no links and an empty palette and property list.
        /// </summary>
        private string GetDiagram_Matrix(diagramTemplate diaTemplate, int startPointItemId, string dbJson = "")
        {
            int rowMetaItemId;
            int colMetaItemId;
            int rowRelMetaItemId;
            int colRelMetaItemId;
            string rowName;
            string colName;

            RepositoryHelper = _repositoryHelper;
            var startPoint = diaTemplate.mappings.FirstOrDefault(x => x.property == "startPoint");
            if (startPoint != null)
            {
                var startPointMetaItemId = startPoint.value;
            }

            var column1 = diaTemplate.mappings.FirstOrDefault(x => x.property == "column1" || x.property == "column");
            colMetaItemId = column1 != null ? column1.value : 0;

            var row1 = diaTemplate.mappings.FirstOrDefault(x => x.property == "row1" || x.property == "row");
            rowMetaItemId = row1 != null ? row1.value : 0;

            var cell1 = diaTemplate.mappings.FirstOrDefault(x => x.property == "cell1");
            // The cell name is the name of the mapping's first value, or empty when the mapping or
            // its values are missing.
            rowName = cell1 != null && cell1.values.FirstOrDefault() != null ? cell1.values.FirstOrDefault().name : string.Empty;

            var column2 = diaTemplate.mappings.FirstOrDefault(x => x.property == "column2");
            colRelMetaItemId = column2 != null ? column2.value : 0;

            var row2 = diaTemplate.mappings.FirstOrDefault(x => x.property == "row2");
            rowRelMetaItemId = row2 != null ? row2.value : 0;

            var cell2 = diaTemplate.mappings.FirstOrDefault(x => x.property == "cell2");
            colName = cell2 != null && cell2.values.FirstOrDefault() != null ? cell2.values.FirstOrDefault().name : string.Empty;

            // Every node of both grids is grouped under the start item's id as a string.
            var keyId = startPointItemId.ToString();

            var rowMetaitems = GetListOfItems(rowMetaItemId);
            var colMetaItems = GetListOfItems(colMetaItemId);

            // Both names are cleared together so the two grids always use the same cell mode:
            // property text when both are set, relation markers otherwise.
            if (string.IsNullOrEmpty(rowName) || string.IsNullOrEmpty(colName))
            {
                rowName = string.Empty;
                colName = string.Empty;
            }

            // Relations between the first grid's row and column items; GenerateRowNode matches
            // them in either direction.
            var relFirstRowitems = GetItemRelationsByItems(rowMetaitems.Select(obj => obj.Id).ToList(),
                colMetaItems.Select(obj => obj.Id).ToList());

            // Second-grid rows and columns come from their own meta items and have their own
            // relation set.
            var colRelRowitems = GetListOfItems(rowRelMetaItemId);

            var colRelColitems = GetListOfItems(colRelMetaItemId);

            var relSecondItems = GetItemRelationsByItems(colRelRowitems.Select(obj => obj.Id).ToList(),
                colRelColitems.Select(obj => obj.Id).ToList());

            // Property lookup runs only when at least one relation exists. The repository rows are
            // turned into DTOs that carry the Name and PropertyValueWord used for cell text.
            var relFirstItemIds = relFirstRowitems.Select(p => p.Id).Distinct().ToList();

            var relFirstItemProperties = new List<ItemRelationPropertyDto>();

            if (relFirstItemIds.Count > 0)
            {
                var relFirstItemProperties1 = _itemRelationPropertyRepository.GetItemPropertiesListByRelationId(relFirstItemIds).Distinct().ToList();
                relFirstItemProperties = _itemRelationPropertyaction.GetListOfItemRelationProperties(relFirstItemProperties1).ToList();
            }

            // First grid's column headers go in row 0.
            GenerateColNode(colMetaItems, keyId, "lightgreen", 0);

            var rowNodeHelper= new RowNodeHelper
            {
                rowMetaitems = rowMetaitems,
                colMetaItems = colMetaItems,
                itemRelationProperties= relFirstItemProperties,
                relationItems= relFirstRowitems,
                cellMetaitemName= rowName,
                keyId= keyId,
                isSecond=false,
                RowColor = "orange",
                CellColor = "lightblue"
            };

            // Row labels go in column 0. This pass creates every cell node that the second pass
            // looks up by position.
            GenerateRowNode(rowNodeHelper, 0);

            var relSecondItemIds = relSecondItems.Select(p => p.Id).Distinct().ToList();

            var relSecondItemProperties = new List<ItemRelationPropertyDto>();

            if (relSecondItemIds.Count > 0)
            {
                var relSecondItemProperties1 = _itemRelationPropertyRepository.GetItemPropertiesListByRelationId(relSecondItemIds).Distinct().ToList();
                relSecondItemProperties = _itemRelationPropertyaction.GetListOfItemRelationProperties(relSecondItemProperties1).ToList();
            }

            // Second grid's column headers go in row 1, so they sit under the first grid's
            // headers.
            GenerateColNode(colRelColitems, keyId, "yellow", 1);

            var rowNodeHelper1 = new RowNodeHelper
            {
                rowMetaitems = colRelRowitems,
                colMetaItems = colRelColitems,
                itemRelationProperties = relSecondItemProperties,
                relationItems = relSecondItems,
                cellMetaitemName = colName,
                RowColor = "#FFCC99",
                CellColor = "lightblue",
                keyId = keyId,
                isSecond = true
            };


            // Row labels go in column 1. Cells are matched to the first grid by row and column
            // index, not by item, so the nth row item of each grid shares a row.
            GenerateRowNode(rowNodeHelper1, 1);

            // Each node is turned into an expando object before serializing, so the output has a
            // dynamic shape for each node.
            var nodeArray = nodes.Select(x => x.GetExpando()).ToList();
            return JsonSerializer.Serialize(
                new
                {
                    type = diaTemplate.type,
                    node = nodeArray,
                    link = new List<link>(),
                    palette = new pallate(),
                    properties = new List<property>()
                }
            );
        }

        /// <summary>
        /// Emits a row label for each row item and one cell slot for each column item. For example,
        /// row items A and B with column items X and Y give labels at (2,col) and (3,col) and cells
        /// at columns 2 and 3. Only the first grid adds cells. The second grid only edits cells
        /// that already exist at the same position.
        /// </summary>
        private void GenerateRowNode(RowNodeHelper rowNodeHelper, int col)
        {
            // Each call adds a Pool group node keyed by keyId.
            nodes.Add(new node { key = rowNodeHelper.keyId, category = "Pool", isGroup = true, bordercolor = "white" });
            // Row numbering starts at 2, below the two header rows.
            int row = 2;

            foreach (var item in rowNodeHelper.rowMetaitems)
            {
                foreach (var x in item.Words)
                {
                    x.Word = _wordRepository.GetById(x.WordId);
                }

                // The label column comes from col (0 or 1), which keeps the two grids' row labels
                // side by side.
                nodes.Add(new node { text = GetItemName(item, WordPurpose.Name), category = "Cover", row = row, col = col, group = rowNodeHelper.keyId, color = rowNodeHelper.RowColor });
                var colpos = 2;
                if (!string.IsNullOrEmpty(rowNodeHelper.cellMetaitemName))
                {
                    foreach (var colitem in rowNodeHelper.colMetaItems)
                    {
                        // A pair counts as related whichever item is the relation's From end.
                        var checkRelation = rowNodeHelper.relationItems
                            .Where(p => (p.FromItemId == item.Id && p.ToItemId == colitem.Id)
                                    || (p.FromItemId == colitem.Id && p.ToItemId == item.Id));

                        if (checkRelation.Any())
                        {
                            // Only the first matching relation is used, together with its property
                            // whose Name equals the cell name exactly.
                            var checkProperty = rowNodeHelper.itemRelationProperties.Where(p => p.ItemRelationId == checkRelation.FirstOrDefault().Id)
                                .Where(p => p.Name.Equals(rowNodeHelper.cellMetaitemName)).FirstOrDefault();

                            if (checkProperty != null)
                            {
                                var word = checkProperty.PropertyValueWord;
                                // In the second grid, a non-empty value is appended as "existing /
                                // value" to the first grid's cell at the same slot. For example,
                                // "High" and "Low" give "High / Low".
                                if (rowNodeHelper.isSecond)
                                {
                                    var n = nodes.Where(p => p.row == row && p.col == colpos).FirstOrDefault();
                                    if (n != null)
                                    {
                                        if (!string.IsNullOrEmpty(word))
                                            n.text = n.text + " / " + word;
                                    }
                                }
                                else
                                {
                                    nodes.Add(new node { text = word, category = "Cover", row = row, col = colpos, group = rowNodeHelper.keyId, color = rowNodeHelper.CellColor });
                                }
                            }
                            else
                            {
                                // A first-grid pair without the property still gets an empty cell
                                // so the column positions stay filled.
                                if (!rowNodeHelper.isSecond)
                                    nodes.Add(new node { text = string.Empty, category = "Cover", row = row, col = colpos, group = rowNodeHelper.keyId, color = rowNodeHelper.CellColor });
                            }
                        }
                        else
                        {
                            if (!rowNodeHelper.isSecond)
                                nodes.Add(new node { text = string.Empty, category = "Cover", row = row, col = colpos, group = rowNodeHelper.keyId, color = rowNodeHelper.CellColor });

                        }
                        colpos++;
                    }
                }
                else
                {
                    // Marker mode, used when no cell property name is set. A related pair gets a
                    // "ThinX" cell in lightblue. In the second grid, a related pair replaces any
                    // existing node at the slot with a blue "ThinXX" cell. In the first grid,
                    // unrelated pairs get a plain "Cover" cell with no color.
                    foreach (var colitem in rowNodeHelper.colMetaItems)
                    {
                        var check2Relation = rowNodeHelper.relationItems
                            .Where(p => (p.FromItemId == item.Id && p.ToItemId == colitem.Id)
                                    || (p.FromItemId == colitem.Id && p.ToItemId == item.Id));

                        string nclass = "";
                        string ncolor = "";
                        if (check2Relation.Any())
                        {
                            if (rowNodeHelper.isSecond)
                            {
                                // Only slots the first grid filled are replaced. A related
                                // second-grid pair outside the first grid's range leaves no node.
                                var n1 = nodes.Where(p => p.row == row && p.col == colpos).FirstOrDefault();

                                if (n1 != null)
                                {
                                    nodes.Remove(n1);
                                    nclass = "ThinXX";
                                    ncolor = "blue";
                                    nodes.Add(new node { text = string.Empty, category = nclass, row = row, col = colpos, group = rowNodeHelper.keyId, color = ncolor });
                                }
                            }
                            else
                            {
                                nclass = "ThinX";
                                ncolor = "lightblue";
                            }
                        }
                        else
                        {
                            nclass = "Cover";
                        }

                        // Only the first grid adds the cell chosen above. In the first grid an
                        // unrelated pair gets category Cover with an empty color string.
                        if (!rowNodeHelper.isSecond)
                            nodes.Add(new node { text = string.Empty, category = nclass, row = row, col = colpos, group = rowNodeHelper.keyId, color = ncolor });
                        colpos++;
                    }
                }
                row++;
            }
        }

        /// <summary>
        /// Column headers start at column 2, so header n lines up with cell column n+2. The row
        /// argument keeps each grid's headers on its own row.
        /// </summary>
        private void GenerateColNode(IList<Item> colMetaitems, string keyId, string color, int row)
        {
            var colpos = 2;
            foreach (var item in colMetaitems)
            {
                foreach (var x in item.Words)
                {
                    x.Word = _wordRepository.GetById(x.WordId);
                }
                nodes.Add(new node { text = GetItemName(item, WordPurpose.Name), category = "Cover", row = row, col = colpos, group = keyId, color = color });
                colpos++;
            }
        }

        /// <summary>
        /// Fetches items of a meta item and drops any whose raw Status text contains the substring
        /// Status":4. Each item word then gets its Word loaded. The match is on raw text, so the
        /// JSON spacing must match exactly.
        /// </summary>
        private List<Item> GetListOfItems(int poolMetaItem)
        {
            List<Item> items = _itemRepository.GetItemsByMetaItem(poolMetaItem).Where(x => !x.Status.Contains("Status\":4")).ToList();
            foreach (var item in items)
            {
                foreach (var x in item.Words)
                {
                    x.Word = _wordRepository.GetById(x.WordId);
                }

            }
            return items;
        }

        /// <summary>
        /// Packs an item's id, meta item and parent into an info object tagged "item". Deletable
        /// defaults to true.
        /// </summary>
        private info GetInfo(Item item, bool deletable = true)
        {
            return new info { id = item.Id, type = "item", meta = item.MetaItemId, parent = item.ParentId, deletable = deletable };
        }

        /// <summary>
        /// Returns the Color from the item's Style JSON. The result is an empty string when there
        /// is no style or no color, and null when the stored color is "undefined".
        /// </summary>
        private string GetColor(Item item)
        {
            string color = string.Empty;
            if (!string.IsNullOrEmpty(item.Style))
            {
                ItemStyle itemStyle = JsonSerializer.Deserialize<ItemStyle>(item.Style);

                if (!string.IsNullOrEmpty(itemStyle.Color))
                {
                    color = itemStyle.Color;
                }
                if (color == "undefined") color = null;
            }
            return color;
        }

        /// <summary>
        /// Loads the start item's non-deleted children with their words, properties and the objects
        /// the property words reference. In sequence order, each usable child becomes a message,
        /// and each referenced object becomes a lane.
        /// </summary>
        private string GetDiagram_Sequence(diagramTemplate diaTemplate, int startItemId, string dbJson = "")
        {
            var items = _itemRepository.GetNonDeletedItemsByParentItem(startItemId);

            foreach (var item in items.OrderBy(x => x.Sequence))
            {
                item.Words = _itemWordRepository.GetByItemId_WithWord(item.Id, false).ToList();
                foreach (var word in item.Words)
                {
                    word.Word = _wordRepository.GetById(word.WordId);
                }

                item.ItemProperties = _itemPropertyRepository.GetPropertiesByItemId(item.Id).ToList();
                foreach (var property in item.ItemProperties)
                {
                    // Property words whose status list has a Deleted entry are dropped, using the
                    // same test as IsNotDeleted.
                    property.Words = _itemPropertyWordRepository.GetByItemPropertyId_WithWord(property.Id).Where(w =>
                        !this.GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted))
                        ).ToList();

                    foreach (var w in property.Words)
                    {
                        if (!string.IsNullOrEmpty(w.ObjectItemId))
                        {
                            // ObjectItemId holds a JSON list of object references. Their ids are
                            // loaded as full items so that the object names can be used as lane
                            // keys.
                            List<ObjectItemDto> objectItems = JsonSerializer.Deserialize<List<ObjectItemDto>>(w.ObjectItemId);
                            w.ObjectItems = _itemRepository.GetAllItemsByIds(objectItems.Select(x => x.Id).ToList()).ToList();
                        }
                    }
                }
            }

            // These locals shadow the class-level nodes list, so the matrix's shared state is left
            // untouched.
            var nodes = new List<node>();
            var links = new List<link>();

            var y = 0;
            foreach (var item in items.OrderBy(x => x.Sequence))
            {
                // A child is skipped unless it has at least two properties and each of the first
                // two has a first word referencing at least one object.
                if (item.ItemProperties.Count < 2 || item.ItemProperties.Take(2).Any(p => p.Words == null || !p.Words.Any()
                        || p.Words[0].ObjectItems == null || !p.Words[0].ObjectItems.Any()))
                    continue;
                var link = new link { text = item.Name };
                // The property with the lower MetaItemPropertyId is the sender. For example, ids 7
                // and 5 make property [1]'s first object the sender.
                if (item.ItemProperties[0].MetaItemPropertyId < item.ItemProperties[1].MetaItemPropertyId)
                {
                    link.from = item.ItemProperties[0].Words[0].ObjectItems[0].Name;
                    link.to = item.ItemProperties[1].Words[0].ObjectItems[0].Name;
                }
                else
                {
                    link.to = item.ItemProperties[0].Words[0].ObjectItems[0].Name;
                    link.from = item.ItemProperties[1].Words[0].ObjectItems[0].Name;
                }

                links.Add(link);

                // Every object of every word becomes a lane, even from properties past the first
                // two. The first lane is added at "000 0", the second at "100 0", and so on.
                foreach (var w in item.ItemProperties.SelectMany(x => x.Words))
                {
                    foreach (var objItem in w.ObjectItems ?? new List<Item>())
                    {
                        if (!nodes.Exists(x => x.key == objItem.Name))
                        {
                            nodes.Add(new node { key = objItem.Name,
                                text = objItem.Name ,
                                isGroup=true,
                                loc = y + "00 0" ,
                                duration=12});
                            y++;
                        }
                    }
                }
            }
            // Each message gets a time. A message that starts from either end of the previous
            // message advances by 2, and any other message advances by 3. For example, A→B, B→C
            // and D→A get times 2, 4 and 7.
            int time = -1;
            string prevFrom = "";
            string prevTo = "";

            foreach (var link in links)
            {
                if (link.from == prevFrom || link.from == prevTo)
                {
                    time += 2;
                }
                else
                {
                    time += 3;
                }
                link.time = time;
                prevFrom = link.from;
                prevTo = link.to;
            }

            var nodes2 = new List<node>();
            foreach (var groupNode in nodes)
            {
                // A lane's activation bar runs from its earliest message time to its latest. A
                // lane that is not an endpoint of any message gets no bar.
                if (!links.Any(x => x.from == groupNode.key || x.to == groupNode.key))
                    continue;
                // Following the example, lane A has messages at 2 and 7, so its bar starts at 2
                // with duration 5. Lane C has one message at 4, so its zero span becomes duration
                // 1.
                var startT = links.Where(x => x.from == groupNode.key || x.to == groupNode.key).OrderBy(x => x.time).FirstOrDefault().time;
                var endT = links.Where(x => x.from == groupNode.key || x.to == groupNode.key).OrderByDescending(x => x.time).FirstOrDefault().time;
                var duration = (endT - startT);
                if(duration == 0)
                {
                    duration = 1;
                }

                nodes2.Add(new node { group = groupNode.key, start = startT, duration = duration });
            }
            // Activation bars come before the lane group nodes in the output list.
            nodes2.AddRange(nodes);


            var nodes3 = new List<node>();
            nodes3.Add(new node { key = "Patron", text = "Patron", isGroup = true, loc = "0 0", duration = 9 });
            nodes3.Add(new node { key = "Waiter", text = "Waiter", isGroup = true, loc = "100 0", duration = 9 });
            nodes3.Add(new node { key = "Cook", text = "Cook", isGroup = true, loc = "200 0", duration = 9 });
            nodes3.Add(new node { key = "Cashier", text = "Cashier", isGroup = true, loc = "300 0", duration = 9 });

            nodes3.Add(new node { group = "Waiter", start = 1, duration = 2 });
            nodes3.Add(new node { group = "Cook", start = 2, duration = 3 });
            nodes3.Add(new node { group = "Patron", start = 3, duration = 1 });

            nodes3.Add(new node { group = "Waiter", start = 5, duration = 1 });
            nodes3.Add(new node { group = "Patron", start = 6, duration = 2 });
            nodes3.Add(new node { group = "Cashier", start = 8, duration = 1 });

            var links3 = new List<link>();
            links3.Add(new link { from = "Patron", to = "Waiter", text = "order", time = 1 });
            links3.Add(new link { from = "Waiter", to = "Cook", text = "order food", time = 2 });
            links3.Add(new link { from = "Waiter", to = "Patron", text = "serve drinks", time = 3 });
            links3.Add(new link { from = "Cook", to = "Waiter", text = "finish cooking", time = 5 });
            links3.Add(new link { from = "Waiter", to = "Patron", text = "serve food", time = 6 });
            links3.Add(new link { from = "Patron", to = "Cashier", text = "pay", time = 8 });
            
            // Only the built bars, lanes and messages are serialized.
            var nodeArray = nodes2.Select(x => x.GetExpando()).ToList();
            var linkArray = links.Select(x => x.GetExpando()).ToList();

            return JsonSerializer.Serialize(
                   new
                   {
                       type = diaTemplate.type,
                       node = nodeArray,
                       link = linkArray
                   }
               );
        }

        /// <summary>
        /// True unless the word's status list has an entry equal to EntityStatus.Deleted.
        /// </summary>
        private bool IsNotDeleted(ItemPropertyWord w)
        {
            return !this.GetDtoListObject<StatusDto>(w.Status)
                        .Any(e => e.Status.Equals((int)EntityStatus.Deleted));
        }


    }
}
