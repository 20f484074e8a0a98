/*
 * Builds the node and link lists for a swimlane process diagram from repository items, then merges
 * them with a previously saved layout. Load reads the mapping ids and fetches the process, its
 * statuses, the activity-like items under each status, and the lanes and pools. GenerateNodes
 * turns these into pool, lane, status, grid-cell ("Group") and activity nodes whose string keys
 * encode item ids, and GenerateLinks turns item relations into links. UpdateNodes,
 * UpdateNodes_Bpmn, UpdateLinks, AddEventLinks, AddBorderLines and RemoveInvalidLinks then change
 * those same shared lists. Load must therefore run first, and each later step works on what the
 * earlier ones left in Nodes and Links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.DiagramActions
{
    /// <summary>
    /// Each instance keeps the loaded items and the node and link lists between calls, so the
    /// public methods act on the state left by earlier calls rather than taking it as arguments.
    /// </summary>
    public class BpmnDiagramAction
    {
        //launch parameters
        IEnumerable<mapping> mappings;

        //program variables
        RepositoryHelper RepositoryHelper { get; set; }
        /// <summary>
        /// The process item; when the pool mapping is 0 it also becomes the default pool, so pool
        /// nodes are then keyed by the process id.
        /// </summary>
        Item processItem;
        /// <summary>
        /// Pool and lane lists as returned by SetRelatedItems; GenerateNodes searches their
        /// RelatedItems for a lane's or an activity's id to place it.
        /// </summary>
        List<Item> poolItems;
        List<Item> laneItems;
        /// <summary>
        /// Status items fetched under the process; each becomes a grid column, and
        /// GenerateStatusNodes adds every one of them to every pool.
        /// </summary>
        List<Item> statusItems;
        /// <summary>
        /// Activity, start point, gateway and document items from all statuses, each with Parent
        /// set to the status it was fetched under.
        /// </summary>
        List<Item> activityItems;
        List<Item> documentItems;
        /// <summary>
        /// Relations gathered in Load; the same query runs once per status item, so this list can
        /// hold repeats, which GenerateLinks drops by from/to pair.
        /// </summary>
        List<ItemRelation> activityRelations;

        //results
        List<node> nodes = new List<node>();
        List<link> links = new List<link>();

        /// <summary>
        /// Lane rows and status columns are numbered from one past these values, so with both at 1
        /// the first lane gets row 2 and the first status gets column 2.
        /// </summary>
        int rowStart = 1;
        int colStart = 1;

        /// <summary>
        /// Fallback lane for activities that no lane relates to; its Id of 0 shows up in keys, e.g.
        /// lane key "5-0" in pool 5.
        /// </summary>
        Item defaultLaneItem = new Item
        {
            Id = 0,
            Words = new List<ItemWord>
            {
                new ItemWord
                {
                    Word= new Word {Value = "Default"},
                    WordPurpose = (int)TestSyncLibrary.Common.Enums.WordPurpose.Name
                }
            }
        };
        /// <summary>
        /// Fallback pool for lanes that no pool relates to; Load replaces it with the process item
        /// when the pool mapping is 0.
        /// </summary>
        Item defaultPoolItem = new Item
        {
            Id = 0,
            Words = new List<ItemWord>
            {
                new ItemWord
                {
                    Word = new Word {Value = "Default"},
                    WordPurpose = (int)TestSyncLibrary.Common.Enums.WordPurpose.Name
                }
            }
        };

        /// <summary>
        /// Only the activity and relation lists are ready after construction; the status, lane and
        /// pool lists stay null until Load runs.
        /// </summary>
        public BpmnDiagramAction(RepositoryHelper repositoryHelper)
        {
            this.RepositoryHelper = repositoryHelper;
            activityItems = new List<Item>();
            documentItems = new List<Item>();
            activityRelations = new List<ItemRelation>();
        }

        /// <summary>
        /// These expose the live lists. GenerateNodes, ArrangeNodes, GenerateLinks and
        /// RemoveInvalidLinks replace them with new lists, so a reference read earlier does not see
        /// later results.
        /// </summary>
        public List<node> Nodes { get { return nodes; } }
        public List<link> Links { get { return links; } }

        #region "Load"

        /// <summary>
        /// Each mapping value is the meta item id for one kind of element, found by property name;
        /// a missing name gives 0.
        /// </summary>
        public void Load(IEnumerable<mapping> mappings, int processId)
        {
            // Stored so that GenerateNodes can read the activity, gateway and document ids from it
            // again.
            this.mappings = mappings;
            int startPoint = mappings.FirstOrDefault(x => x.property == "startPoint")?.value ?? 0;
            int activity = mappings.FirstOrDefault(x => x.property == "activity")?.value ?? 0;
            int gateway = mappings.FirstOrDefault(x => x.property == "gateway")?.value ?? 0;
            int document = mappings.FirstOrDefault(x => x.property == "document")?.value ?? 0;
            int status = mappings.FirstOrDefault(x => x.property == "status")?.value ?? 0;
            processItem = RepositoryHelper.GetItem(processId);
            // Statuses are fetched with the status id and the process id; the activity-like items
            // below are then fetched with each status's own id.
            statusItems = RepositoryHelper.GetItems(status, processId);

            foreach (Item item in statusItems)
            {
                List<Item> _activityItems = new List<Item>();
                // Four kinds are gathered per status; start points get no category of their own in
                // getCategory, so they are drawn as activities.
                _activityItems.AddRange(RepositoryHelper.GetItems(activity, item.Id));
                _activityItems.AddRange(RepositoryHelper.GetItems(startPoint, item.Id));
                _activityItems.AddRange(RepositoryHelper.GetItems(gateway, item.Id));
                _activityItems.AddRange(RepositoryHelper.GetItems(document, item.Id));
                // The arguments do not depend on the current status, so the same relations are
                // added again for every status.
                activityRelations.AddRange(RepositoryHelper.GetItemRelations(new int[] { activity, startPoint, gateway }));

                foreach (var _activityItem in _activityItems)
                {
                    // Parent ties each item to its status, and GenerateNodes uses it to pick the
                    // item's status column.
                    _activityItem.Parent = item;
                }

                activityItems.AddRange(_activityItems);
            }

            int lane = mappings.FirstOrDefault(x => x.property == "lane")?.value ?? 0;
            laneItems = RepositoryHelper.GetItems(lane);
            // Lanes are matched against activity items, so an activity's lane is found by
            // searching lane RelatedItems for its id.
            laneItems = RepositoryHelper.SetRelatedItems(laneItems, activityItems);

            int pool = mappings.FirstOrDefault(x => x.property == "pool")?.value ?? 0;
            poolItems = RepositoryHelper.GetItems(pool);
            // Pools are matched against lanes, not activities, so an activity reaches its pool
            // only through its lane.
            poolItems = RepositoryHelper.SetRelatedItems(poolItems, laneItems);
            //No pools are directly used in the process
            if (pool == 0)
            {
                // With no pool mapping, every lane without a pool lands in one pool keyed by the
                // process id.
                defaultPoolItem = processItem;
            }
        }

        #endregion

        #region "Nodes"

        /// <summary>
        /// For each activity this ensures its pool, lane and status nodes exist, then adds the
        /// activity inside the cell keyed pool-lane-status. It needs Load to have run first.
        /// </summary>
        public void GenerateNodes()
        {
            int activity = mappings.FirstOrDefault(x => x.property == "activity")?.value ?? 0;
            int gateway = mappings.FirstOrDefault(x => x.property == "gateway")?.value ?? 0;
            int document = mappings.FirstOrDefault(x => x.property == "document")?.value ?? 0;

            // Starting from an empty list makes the key checks in the Generate*Node helpers see
            // only nodes from this run.
            nodes = new List<node>();

            if (activityItems.Count == 0)
            {
                // With no activities the grid is still drawn: one default lane in the default pool
                // plus every status column.
                GenerateNodesAlt();
            }
            else
            {
                foreach (Item activityItem in activityItems)
                {
                    // The first lane whose related items contain the activity wins, so an activity
                    // related to several lanes appears only in the first.
                    Item laneItem = laneItems.FirstOrDefault(x => x.RelatedItems.Exists(y => y.Id == activityItem.Id));
                    if (laneItem == null)
                    {
                        laneItem = defaultLaneItem;
                    }

                    // The search uses the chosen lane's id, so an activity in the default lane (id
                    // 0) gets the default pool unless some pool relates to an item with id 0.
                    Item poolItem = poolItems.FirstOrDefault(x => x.RelatedItems.Exists(y => y.Id == laneItem.Id));
                    if (poolItem == null)
                    {
                        poolItem = defaultPoolItem;
                    }

                    Item statusItem = activityItem.Parent;

                    // Each helper returns early when its key already exists, so a pool, lane or
                    // status shared by many activities produces one node.
                    GeneratePoolNode(poolItem);
                    GenerateLaneNode(laneItem, poolItem.Id);
                    GenerateStatusNode(activityItem.Parent, poolItem.Id);

                    //get activity info
                    string groupKey = string.Format("{0}-{1}-{2}", poolItem.Id, laneItem.Id, statusItem.Id);

                    // For example, pool 5, lane 7 and status 9 give group "5-7-9", the same key
                    // GenerateGroupNode gives that cell. The key is the bare item id, which is
                    // what links use for from and to.
                    node activityNode = new node()
                    {
                        key = activityItem.Id.ToString(),
                        text = GetItemName(activityItem),
                        category = getCategory(activityItem.MetaItemId, activity, gateway, document),
                        group = groupKey,
                        color = GetColor(activityItem),
                        info = GetInfo(activityItem),
                    };
                    nodes.Add(activityNode);
                }
            }

            // Adds a cell for every lane-and-status pair in every pool, including empty cells.
            GenerateGroupNodes();
        }

        /// <summary>
        /// Gateway is tested before document, so if both mappings hold the same id the item counts
        /// as a gateway; any other meta id yields "activity". Example: with gateway 12 and document
        /// 15, meta 15 gives "documentType" and meta 20 gives "activity".
        /// </summary>
        private string getCategory(int metaItemID, int activtyMetaItem, int gateWayMetaItem, int documentMetaItem)
        {
            string returnValue = "activity";

            if (metaItemID == gateWayMetaItem)
            {
                returnValue = "gateway";
            }
            else if (metaItemID == documentMetaItem)
            {
                returnValue = "documentType";
            }

            return returnValue;
        }

        /// <summary>
        /// After the first pass the pool and lane calls return early because their keys exist, so
        /// only the status columns keep being added.
        /// </summary>
        private void GenerateNodesAlt()
        {
            foreach (Item statusItem in statusItems)
            {
                GeneratePoolNode(defaultPoolItem);
                GenerateLaneNode(defaultLaneItem, defaultPoolItem.Id);
                GenerateStatusNode(statusItem, defaultPoolItem.Id);
            }
        }

        /// <summary>
        /// Only pool nodes carrying item info are used, because info.id is the pool id the status
        /// and cell keys are built from.
        /// </summary>
        public void GenerateStatusNodes()
        {
            List<node> poolNodes = nodes
                .Where(x => x.category == "Pool" && x.info != null)
                .ToList();

            foreach (node poolNode in poolNodes)
            {
                foreach (Item statusItem in statusItems)
                {
                    GenerateStatusNode(statusItem, poolNode.info.id);
                }
            }

            GenerateGroupNodes();
        }

        /// <summary>
        /// Adds three nodes: the pool container, a Sider keyed "S" plus the pool id that carries
        /// the pool's name, and a keyless Cover at row 0, col 0 spanning 9999 rows. The existence
        /// check looks only at the pool key, so all three are added once, together.
        /// </summary>
        private void GeneratePoolNode(Item poolItem)
        {
            string keyId = poolItem.Id.ToString();
            if (nodes.Exists(x => x.key == keyId))
                return;

            //generate pool node
            nodes.Add(new node
            {
                key = keyId,
                category = "Pool",
                isGroup = true,
                color = GetColor(poolItem),
                info = GetInfo(poolItem, false)
            });

            //generate side left node
            nodes.Add(new node
            {
                text = GetItemName(poolItem),
                category = "Sider",
                group = keyId,
                key = $"S{keyId}"
            });

            //generate side top node
            nodes.Add(new node
            {
                row = 0,
                col = 0,
                rowSpan = 9999,
                text = "",
                category = "Cover",
                group = keyId
            });
        }

        /// <summary>
        /// Lane key is pool-lane, e.g. "5-7". The row is one past the highest lane row anywhere in
        /// the list, across all pools, or rowStart + 1 = 2 for the first lane; SetLaneRow renumbers
        /// rows per pool later.
        /// </summary>
        private void GenerateLaneNode(Item laneItem, int poolItemId)
        {
            string keyId = string.Format("{0}-{1}", poolItemId, laneItem.Id);
            if (nodes.Exists(x => x.key == keyId))
                return;

            node lastLaneNode = nodes.Where(x => x.category == "Lane").OrderByDescending(x => x.row).FirstOrDefault();
            int? laneRow = lastLaneNode == null ? rowStart + 1 : lastLaneNode.row + 1;

            //generate lane node
            node laneNode = new node
            {
                key = keyId,
                text = GetItemName(laneItem),
                group = poolItemId.ToString(),
                row = laneRow,
                category = "Lane",
                color = GetColor(laneItem),
                info = GetInfo(laneItem, false),
            };
            nodes.Add(laneNode);
        }

        /// <summary>
        /// Status key is pool-status, e.g. "5-9". The column is one past the highest status column
        /// anywhere, starting at colStart + 1 = 2; status nodes get no row.
        /// </summary>
        private void GenerateStatusNode(Item statusItem, int poolItemId)
        {
            string keyId = string.Format("{0}-{1}", poolItemId, statusItem.Id);
            if (nodes.Exists(x => x.key == keyId))
                return;

            node lastStatusNode = nodes.Where(x => x.category == "Status").OrderByDescending(x => x.col).FirstOrDefault();
            int? statusCol = lastStatusNode == null ? colStart + 1 : lastStatusNode.col + 1;

            //generate status node
            node statusNode = new node
            {
                key = keyId,
                text = GetItemName(statusItem),
                category = "Status",
                col = statusCol,
                group = poolItemId.ToString(),
                color = GetColor(statusItem),
                info = GetInfo(statusItem, false),
            };
            nodes.Add(statusNode);
        }

        /// <summary>
        /// For each pool with info, this asks for one cell per lane and status of that pool;
        /// existing cells are skipped, so repeated calls add only new combinations.
        /// </summary>
        private void GenerateGroupNodes()
        {
            List<node> newNodes = new List<node>();

            //get pools
            List<node> poolNodes = nodes
                .Where(x => x.category == "Pool" && x.info != null)
                .ToList();

            foreach (node poolNode in poolNodes)
            {
                // Lanes and statuses are matched by their group, which holds the pool key.
                List<node> laneNodes = nodes
                    .Where(x => x.category == "Lane" && x.info != null && x.group == poolNode.key)
                    .ToList();

                foreach (node laneNode in laneNodes)
                {
                    List<node> statusNodes = nodes
                        .Where(x => x.category == "Status" && x.info != null && x.group == poolNode.key)
                        .ToList();

                    foreach (node statusNode in statusNodes)
                    {
                        // Ids come from info rather than keys, so the default lane (info.id 0)
                        // produces cells such as "5-0-9".
                        GenerateGroupNode(poolNode.info.id, laneNode.info.id, statusNode.info.id);
                    }
                }
            }

            nodes.AddRange(newNodes);
        }

        /// <summary>
        /// Row comes from the lane node "pool-lane" and column from the status node "pool-status".
        /// Both must already be in nodes: if one is missing, FirstOrDefault returns null and
        /// reading .row or .col throws.
        /// </summary>
        private void GenerateGroupNode(int poolItemId, int laneItemId, int statusItemId)
        {
            string keyId = string.Format("{0}-{1}-{2}", poolItemId, laneItemId, statusItemId);
            if (nodes.Exists(x => x.key == keyId))
                return;

            int? row = nodes.FirstOrDefault(x => x.key == string.Format("{0}-{1}", poolItemId, laneItemId)).row;
            int? col = nodes.FirstOrDefault(x => x.key == string.Format("{0}-{1}", poolItemId, statusItemId)).col;

            node groupNode = new node()
            {
                key = keyId,
                group = poolItemId.ToString(),
                row = row,
                col = col,
                category = "Group",
                isGroup = true,
                color = "lightgreen"
            };
            nodes.Add(groupNode);
        }

        /// <summary>
        /// Merges the saved diagram dbNodes into the generated nodes. The order matters: saved
        /// structure is restored and saved looks copied first, then rows and columns are
        /// renumbered. Cells are then made to follow their lanes and statuses, and only after that
        /// is the list sorted by category.
        /// </summary>
        public void UpdateNodes(List<node> dbNodes)
        {
            AddDbNodes(dbNodes);
            UpdateNodeAttributes(dbNodes);
            // With nothing saved, every status is added to every pool, including pools that had no
            // activity in that status.
            if (dbNodes.Count == 0)
            {
                GenerateStatusNodes();
            }
            SetLaneRow(dbNodes);
            SetStatusColumn(dbNodes);
            SetGroupRowColumn();
            ArrangeNodes();
            // Saved "shape" nodes are appended last; the Contains check skips those AddDbNodes
            // already added.
            nodes.AddRange(dbNodes.Where(x => x.category == "shape" && !nodes.Contains(x)));
        }

        /// <summary>
        /// This regrouping keeps the existing order inside each category block. Category tests are
        /// exact and case-sensitive, so any other category, null included, falls into the last
        /// block.
        /// </summary>
        private void ArrangeNodes()
        {
            List<node> _nodes = new List<node>();
            _nodes.AddRange(nodes.Where(x => x.category == "Pool"));
            _nodes.AddRange(nodes.Where(x => x.category == "Lane"));
            _nodes.AddRange(nodes.Where(x => x.category == "Status"));
            _nodes.AddRange(nodes.Where(x => x.category == "Group"));
            _nodes.AddRange(nodes.Where(x => x.category == "Cover"));
            _nodes.AddRange(nodes.Where(x => x.category == "Cover1"));
            _nodes.AddRange(nodes.Where(x => x.category == "Sider"));
            _nodes.AddRange(nodes.Where(x => x.category != "Pool"
                                             && x.category != "Lane"
                                             && x.category != "Status"
                                             && x.category != "Group"
                                             && x.category != "Cover"
                                             && x.category != "Cover1"
                                             && x.category != "Sider"));

            // The field now points to a new list, so a Nodes reference taken before this call no
            // longer follows the order.
            nodes = _nodes;
        }

        /// <summary>
        /// Restores saved pools, lanes and statuses that were not generated, provided their item
        /// still exists and its Status text does not contain the fragment Status":4. Lanes and
        /// statuses are restored only when their pool, named by the saved group, is present.
        /// </summary>
        private void AddDbNodes(List<node> dbNodes)
        {
            foreach (node poolDbNode in dbNodes.Where(x => x.info != null && x.category == "Pool" && !nodes.Any(y => y.category == "Pool" && y.key == x.key )))
            {
                Item poolItem = RepositoryHelper.GetItem(poolDbNode.info.id);
                if (poolItem != null)
                {
                    if (poolItem.Status.Contains(@"Status"":4"))
                    {
                        continue;
                    }

                    GeneratePoolNode(poolItem);
                }
            }

            foreach (node laneDbNode in dbNodes.Where(x => x.info != null && x.category == "Lane" && !nodes.Any(y => y.category == "Lane" && y.key == x.key)))
            {
                Item laneItem = RepositoryHelper.GetItem(laneDbNode.info.id);
                if (laneItem != null)
                {
                    if (laneItem.Status.Contains(@"Status"":4"))
                    {
                        continue;
                    }

                    if (nodes.Exists(x => x.key == laneDbNode.group))
                    {
                        // The pool id is parsed from the saved group string; a non-numeric group
                        // makes Convert.ToInt32 throw FormatException.
                        GenerateLaneNode(laneItem, Convert.ToInt32(laneDbNode.group));
                    }
                }
            }

            foreach (node statusDbNode in dbNodes.Where(x => x.info != null && x.category == "Status" && !nodes.Any(y => y.category == "Status" && y.key == x.key)))
            {
                Item statusItem = RepositoryHelper.GetItem(statusDbNode.info.id);
                if (statusItem != null)
                {
                    if (statusItem.Status.Contains(@"Status"":4"))
                    {
                        continue;
                    }

                    if (nodes.Exists(x => x.key == statusDbNode.group))
                    {
                       GenerateStatusNode(statusItem, Convert.ToInt32(statusDbNode.group));
                    }
                }
            }

            // Restored lanes and statuses may need new cells, so the cells are filled in before
            // free nodes are checked against their groups.
            GenerateGroupNodes();

            // Saved nodes without item info, other than cover, side and cell decorations, are kept
            // only when the node named by their group exists now. Free nodes in a pool or cell
            // that no longer exists are therefore dropped.
            foreach (node dbNode in dbNodes.Where(x => x.info == null && x.category != "Cover" && x.category != "Sider" && x.category != "Group" && x.category != "Cover1"))
            {
                if (nodes.Exists(x => x.key == dbNode.group))
                {
                    nodes.Add(dbNode);
                }
            }
        }

        /// <summary>
        /// Copies the saved look onto generated nodes with the same key. Location is copied only
        /// when the group is unchanged, so a node moved to another cell is placed afresh but keeps
        /// its colours, size and font.
        /// </summary>
        private void UpdateNodeAttributes(List<node> dbNodes)
        {
            foreach (var node in nodes)
            {
                var dbNode = dbNodes.FirstOrDefault(x => x.key == node.key);
                if (dbNode != null)
                {
                    if (node.group == dbNode.group)
                    {
                        node.loc = dbNode.loc;
                    }
                    node.size = dbNode.size;
                    node.bordercolor = dbNode.bordercolor;
                    node.textColor = dbNode.textColor;
                    node.eventType = dbNode.eventType;
                    node.eventDimension = dbNode.eventDimension;
                    node.color = dbNode.color;
                    node.strokeDashArray = dbNode.strokeDashArray;
                    node.strokeWidth = dbNode.strokeWidth;
                    node.font = dbNode.font;
                    node.textAlign = dbNode.textAlign;
                    node.colortransparency = dbNode.colortransparency;
                    node.bordercolortransparency = dbNode.bordercolortransparency;
                    node.textColortransparency = dbNode.textColortransparency;
                }
            }
        }

        /// <summary>
        /// Per pool, lanes with a saved node keep the saved row, and new lanes follow the highest
        /// saved lane row of that pool, or rowStart when none is saved. Example: saved rows 2 and 3
        /// plus two new lanes give rows 4 and 5; with nothing saved the lanes get 2, 3 and so on.
        /// </summary>
        private void SetLaneRow(List<node> dbNodes)
        {
            // A null list is treated as empty.
            if (dbNodes == null)
            {
                dbNodes = new List<node>();
            }

            foreach (node poolNode in nodes.Where(x => x.category == "Pool"))
            {
                node lastDbLaneNode = dbNodes.Where(x => x.category == "Lane" && x.group == poolNode.key).OrderByDescending(x => x.row).FirstOrDefault();
                int? laneRow = lastDbLaneNode != null ? lastDbLaneNode.row : rowStart;
                foreach (node laneNode in nodes.Where(x => x.category == "Lane" && x.group == poolNode.key))
                {
                    node oldLaneNode = dbNodes.FirstOrDefault(x => x.key == laneNode.key);
                    if (oldLaneNode != null)
                    {
                        laneNode.row = oldLaneNode.row;
                    }
                    else
                    {
                        laneNode.row = laneRow + 1;
                        laneRow = laneRow + 1;
                    }
                }
            }

        }

        /// <summary>
        /// Uses the same scheme for status columns, walking statuses in current column order so new
        /// ones keep their relative order. Example: saved columns 2 to 4 plus new statuses
        /// currently at columns 3 and 6 give columns 5 and 6.
        /// </summary>
        private void SetStatusColumn(List<node> dbNodes)
        {
            if (dbNodes == null)
            {
                dbNodes = new List<node>();
            }

            foreach (node poolNode in nodes.Where(x => x.category == "Pool"))
            {
                node latestDbStatusNode = dbNodes.Where(x => x.category == "Status" && x.group == poolNode.key).OrderByDescending(x => x.col).FirstOrDefault();
                int? statusCol = latestDbStatusNode != null ? latestDbStatusNode.col : colStart;
                foreach (node statusNode in nodes.Where(x => x.category == "Status" && x.group == poolNode.key).OrderBy(x => x.col))
                {
                    node oldStatusNode = dbNodes.FirstOrDefault(x => x.key == statusNode.key);
                    if (oldStatusNode != null)
                    {
                        statusNode.col = oldStatusNode.col;
                    }
                    else
                    {
                        statusNode.col = statusCol + 1;
                        statusCol = statusCol + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Re-derives each cell's row and column from its key after renumbering: "5-7-9" takes the
        /// row of lane "5-7" and the column of status "5-9". Cells whose lane or status is gone
        /// keep their old values, and keys that do not split into three parts are left alone.
        /// </summary>
        private void SetGroupRowColumn()
        {
            List<node> groupNodes = nodes
                .Where(x => x.category == "Group")
                .ToList();

            foreach (node groupNode in groupNodes)
            {
                var keys = groupNode.key.Split('-');

                if (keys.Length == 3)
                {
                    node laneNode = nodes.FirstOrDefault(x => x.key == string.Format("{0}-{1}", keys[0], keys[1]));
                    if (laneNode != null)
                    {
                        groupNode.row = laneNode.row;
                    }

                    node statusNode = nodes.FirstOrDefault(x => x.key == string.Format("{0}-{1}", keys[0], keys[2]));
                    if (statusNode != null)
                    {
                        groupNode.col = statusNode.col;
                    }
                }
            }
        }

        /// <summary>
        /// Adds Cover strips per pool and belongs after rows and columns are final. Columns 1 and 2
        /// get one cover over rows 1 to 2 and one per further lane row, with the column-2 covers
        /// spanning 9999 columns. Every second status column gets a Cover1 spanning 9999 rows;
        /// existing covers are not checked, so each call adds another set.
        /// </summary>
        public void AddBorderLines()
        {
            List<node> newBorderNodes = new List<node>();

            //get pools
            List<node> poolNodes = nodes
                .Where(x => x.category == "Pool")
                .ToList();

            foreach (node poolNode in poolNodes)
            {
                int laneCount = nodes.Count(x => x.category == "Lane" && x.group == poolNode.key);
                if (laneCount > 0)
                {
                    newBorderNodes.Add(new node()
                    {
                        row = rowStart,
                        col = 1,
                        rowSpan = 2,
                        category = "Cover",
                        group = poolNode.key
                    });
                }
                // Example: 3 lanes give extra covers at rows 3 and 4, which lines up with lanes
                // numbered consecutively from row 2.
                for (int i = 1; i < laneCount; i++)
                {
                    newBorderNodes.Add(new node()
                    {
                        row = i + 2,
                        col = 1,
                        category = "Cover",
                        group = poolNode.key
                    });
                }
                if (laneCount > 0)
                {
                    newBorderNodes.Add(new node()
                    {
                        row = 1,
                        col = 2,
                        rowSpan = 2,
                        columnSpan = 9999,
                        category = "Cover",
                        group = poolNode.key
                    });
                }
                for (int i = 1; i < laneCount; i++)
                {
                    newBorderNodes.Add(new node()
                    {
                        row = i + 2,
                        col = 2,
                        columnSpan = 9999,
                        category = "Cover",
                        group = poolNode.key
                    });
                }

                int statusCount = nodes.Count(x => x.category == "Status" && x.group == poolNode.key);
                // Example: 5 statuses give i = 2 and 4, so Cover1 nodes go at columns 3 and 5, the
                // 2nd and 4th status columns when statuses start at column 2.
                for (int i = 2; i <= statusCount; i = i + 2)
                {
                    newBorderNodes.Add(new node()
                    {
                        row = rowStart,
                        col = i + 1,
                        columnSpan = 1,
                        rowSpan = 9999,
                        text = "",
                        category = "Cover1",
                        group = poolNode.key
                    });
                }
            }

            nodes.AddRange(newBorderNodes);
        }

        #endregion

        #region "Bpmn"

        /// <summary>
        /// Each activity, gateway or document node starts from taskType "0" and gatewayType 1. If a
        /// relation links it to a BPMN-type item, that item's properties then overwrite fields;
        /// only the first matching relation is used.
        /// </summary>
        public void UpdateNodes_Bpmn()
        {
            List<Item> bpmnItems = GetBpmnItems();
            List<MetaItemProperty> bpmnProperties = GetBpmnProperties();
            // Relations are fetched between the BPMN items and the loaded activity items, so this
            // needs Load and queries the repository on every call.
            List<ItemRelation> bpmnActivityRelations = RepositoryHelper.GetItemRelationsByItems(bpmnItems.Select(obj => obj.Id).ToList(), activityItems.Select(obj => obj.Id).ToList());

            foreach (node node in nodes)
            {
                if(node.category.Equals("activity")
                    || node.category.Equals("gateway")
                    || node.category.Equals("documentType"))
                {
                    node.taskType = "0";
                    node.gatewayType = 1;

                    ItemRelation bpmnActivityRelation = bpmnActivityRelations.Where(x => x.ToItemId.ToString() == node.key || x.FromItemId.ToString() == node.key).FirstOrDefault();

                    if (bpmnActivityRelation != null)
                    {
                        // The relation may point either way, so the BPMN item is whichever end is
                        // not this node.
                        int bpmnItemKey = bpmnActivityRelation.FromItemId.ToString() == node.key ? bpmnActivityRelation.ToItemId : bpmnActivityRelation.FromItemId;
                        var bpmnItem = bpmnItems.Where(obj => obj.Id == bpmnItemKey).FirstOrDefault();
                        if (bpmnItem != null)
                        {
                            UpdateNodeWithBpmnProperties(node, bpmnItem.ItemProperties, bpmnProperties);
                        }
                    }

                    // This is true only when the properties just set category to "subprocess",
                    // because the outer test admitted only the three activity categories.
                    if (node.category.Equals("subprocess"))
                    {
                        node.subprocessKey = node.key;
                    }
                }
            }
        }

        /// <summary>
        /// Each property is named by the lowercased first word of its meta property, and its value
        /// is the property's own first word. Unknown names are ignored and later properties
        /// overwrite earlier ones. Every flag except isgroup also forces isGroup true, even when
        /// its value is false; Convert.ToBoolean accepts only true/false text in any case and
        /// throws FormatException otherwise.
        /// </summary>
        private void UpdateNodeWithBpmnProperties(node node, List<ItemProperty> itemProperties, List<MetaItemProperty> metaItemProperties)
        {
            foreach (ItemProperty itemProperty in itemProperties)
            {
                // Expects each property's meta property to be in the list and both word lists to
                // be non-empty; otherwise this line throws.
                string attribute = metaItemProperties.Where(obj => obj.Id == itemProperty.MetaItemPropertyId).FirstOrDefault().Words[0].Word.Value.ToLower();
                switch (attribute)
                {
                    case "tasktype":
                        node.taskType = itemProperty.Words[0].Word.Value;
                        break;
                    case "documenttype":
                        node.documentType = itemProperty.Words[0].Word.Value;
                        break;
                    case "gatewaytype":
                        // The gatewaytype value must be an integer string, or Convert.ToInt32
                        // throws.
                        node.gatewayType = Convert.ToInt32(itemProperty.Words[0].Word.Value);
                        break;
                    case "item":
                        node.item = itemProperty.Words[0].Word.Value;
                        break;
                    case "isgroup":
                        node.isGroup = Convert.ToBoolean(itemProperty.Words[0].Word.Value);
                        break;
                    case "issubprocess":
                        node.isSubProcess = Convert.ToBoolean(itemProperty.Words[0].Word.Value);
                        node.isGroup = true;
                        break;
                    case "category":
                        node.category = itemProperty.Words[0].Word.Value;
                        break;
                    case "isadhoc":
                        node.isAdHoc = Convert.ToBoolean(itemProperty.Words[0].Word.Value);
                        node.isGroup = true;
                        break;
                    case "istransaction":
                        node.isTransaction = Convert.ToBoolean(itemProperty.Words[0].Word.Value);
                        node.isGroup = true;
                        break;
                    case "isparallel":
                        node.isParallel = Convert.ToBoolean(itemProperty.Words[0].Word.Value);
                        node.isGroup = true;
                        break;
                    case "isloop":
                        node.isLoop = Convert.ToBoolean(itemProperty.Words[0].Word.Value);
                        node.isGroup = true;
                        break;
                    case "iscall":
                        node.isCall = Convert.ToBoolean(itemProperty.Words[0].Word.Value);
                        node.isGroup = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Looks up the BPMN meta items by name under "BPMNType" (found with parent 0); the task,
        /// subprocess and gateway types must exist, while the document type is optional. Properties
        /// for all items come from one call and are then handed out by ItemId.
        /// </summary>
        private List<Item> GetBpmnItems()
        {
            MetaItem bpmnClassMetaItem = RepositoryHelper.GetMetaItem("BPMNType", 0);
            MetaItem bpmnTaskMetaItem = RepositoryHelper.GetMetaItem("BPMNTaskType", bpmnClassMetaItem.Id);
            MetaItem bpmnSubprocessMetaItem = RepositoryHelper.GetMetaItem("BPMNSubprocessType", bpmnClassMetaItem.Id);
            MetaItem bpmnGatewayMetaItem = RepositoryHelper.GetMetaItem("BPMNGatewayType", bpmnClassMetaItem.Id);
            MetaItem bpmnDocumentMetaItem = RepositoryHelper.GetMetaItem("BPMNDocumentType", bpmnClassMetaItem.Id);

            List<Item> items = RepositoryHelper.GetItems(bpmnTaskMetaItem.Id).ToList();
            items.AddRange(RepositoryHelper.GetItems(bpmnSubprocessMetaItem.Id).ToList());
            items.AddRange(RepositoryHelper.GetItems(bpmnGatewayMetaItem.Id).ToList());
            if (bpmnDocumentMetaItem != null)
            {
                items.AddRange(RepositoryHelper.GetItems(bpmnDocumentMetaItem.Id).ToList());
            }
            List<ItemProperty> itemProperties = RepositoryHelper.GetItemProperties(items.Select(obj => obj.Id).ToList());

            foreach (Item item in items)
            {
                item.ItemProperties = itemProperties.Where(x => x.ItemId == item.Id).ToList();
            }
            return items;
        }

        /// <summary>
        /// Collects the property definitions of the same BPMN meta items, so
        /// UpdateNodeWithBpmnProperties can turn property ids into names.
        /// </summary>
        private List<MetaItemProperty> GetBpmnProperties()
        {
            MetaItem bpmnClassMetaItem = RepositoryHelper.GetMetaItem("BPMNType", 0);
            MetaItem bpmnTaskMetaItem = RepositoryHelper.GetMetaItem("BPMNTaskType", bpmnClassMetaItem.Id);
            MetaItem bpmnSubprocessMetaItem = RepositoryHelper.GetMetaItem("BPMNSubprocessType", bpmnClassMetaItem.Id);
            MetaItem bpmnGatewayMetaItem = RepositoryHelper.GetMetaItem("BPMNGatewayType", bpmnClassMetaItem.Id);
            MetaItem bpmnDocumentMetaItem = RepositoryHelper.GetMetaItem("BPMNDocumentType", bpmnClassMetaItem.Id);

            List<MetaItemProperty> metaItemProperties = RepositoryHelper.GetMetaItemProperties(bpmnTaskMetaItem.Id);
            metaItemProperties.AddRange(RepositoryHelper.GetMetaItemProperties(bpmnSubprocessMetaItem.Id));
            metaItemProperties.AddRange(RepositoryHelper.GetMetaItemProperties(bpmnGatewayMetaItem.Id));
            if (bpmnDocumentMetaItem != null)
            {
                metaItemProperties.AddRange(RepositoryHelper.GetMetaItemProperties(bpmnDocumentMetaItem.Id));
            }

            return metaItemProperties;
        }

        #endregion

        #region "Links"

        /// <summary>
        /// Makes one link per loaded relation, keyed by the relation id, with from and to as item
        /// id strings that match activity node keys. When several relations share a from/to pair
        /// only the first is kept, which also removes the repeats Load collects.
        /// </summary>
        public void GenerateLinks()
        {
            links = new List<link>();

            foreach (ItemRelation activityRelation in activityRelations)
            {
                link link = new link()
                {
                    from = activityRelation.FromItemId.ToString(),
                    to = activityRelation.ToItemId.ToString(),
                    key = activityRelation.Id.ToString()
                };
                link.info = new info { id = activityRelation.Id, type = "relation" };

                //Only add the link if it does not exist yet
                if (!links.Exists(x => x.from == link.from && x.to == link.to))
                {
                    links.Add(link);
                }
            }
        }

        /// <summary>
        /// Saved links are matched by from/to pair rather than by key.
        /// </summary>
        public void UpdateLinks(List<link> dbLinks)
        {
            foreach (link link in links)
            {
                link dbLink = dbLinks.FirstOrDefault(x => x.from == link.from && x.to == link.to);
                if (dbLink != null)
                {
                    link.points = dbLink.points;
                    link.isDefault = dbLink.isDefault;
                    link.category = dbLink.category;
                    link.visible = dbLink.visible;
                    link.text = dbLink.text;
                    // Colours are copied only when a saved border colour is set; otherwise the
                    // generated values stay.
                    if (dbLink.bordercolor != null)
                    {
                        link.bordercolor = dbLink.bordercolor;
                        link.textColor = dbLink.textColor;
                    }
                    link.strokeDashArray = dbLink.strokeDashArray;
                    // A saved stroke width of 0 becomes 1.
                    link.strokeWidth = dbLink.strokeWidth == 0 ? 1 : dbLink.strokeWidth;
                    link.font = dbLink.font;
                    link.bordercolortransparency = dbLink.bordercolortransparency;
                    link.textColortransparency = dbLink.textColortransparency;
                }
            }
        }

        /// <summary>
        /// Adds saved links that touch a node without item info, such as a free node restored from
        /// the saved diagram, or a documentType node.
        /// </summary>
        public void AddEventLinks(List<link> dbLinks)
        {
            foreach (link dbLink in dbLinks)
            {
                //Adding event links. These are links between activity and event for instance
                if (nodes.Exists(x => (x.key == dbLink.from && x.info == null) || (x.key == dbLink.to && x.info == null)))
                {
                    links.Add(dbLink);
                }
                else if (nodes.Exists(x => (x.key == dbLink.from || x.key == dbLink.to) && x.category == "documentType"))
                {
                    links.Add(dbLink);
                }
            }
        }

        /// <summary>
        /// Keeps only links whose from and to keys both name a node, in their existing order, so it
        /// belongs after all node changes.
        /// </summary>
        public void RemoveInvalidLinks()
        {
            List<link> newLinks = new List<link>();
            //Checking if any of the links are invalid (point to nonexisting nodes)
            foreach (link link in links)
            {
                if (nodes.Exists(x => x.key == link.from) && nodes.Exists(x => x.key == link.to))
                {
                    newLinks.Add(link);
                }
            }
            links = newLinks;
        }

        #endregion

        #region "Helpers"

        /// <summary>
        /// Describes the seven mapping slots with their ids and meta item names; the "document"
        /// mapping is reported with type "documentType". An absent mapping gives value "0" and an
        /// empty name.
        /// </summary>
        public List<property> GetMetaData(IEnumerable<mapping> mappings)
        {
            int startPoint = mappings.FirstOrDefault(x => x.property == "startPoint")?.value ?? 0;
            int activity = mappings.FirstOrDefault(x => x.property == "activity")?.value ?? 0;
            int gateway = mappings.FirstOrDefault(x => x.property == "gateway")?.value ?? 0;
            int document = mappings.FirstOrDefault(x => x.property == "document")?.value ?? 0;
            int status = mappings.FirstOrDefault(x => x.property == "status")?.value ?? 0;
            int lane = mappings.FirstOrDefault(x => x.property == "lane")?.value ?? 0;
            int pool = mappings.FirstOrDefault(x => x.property == "pool")?.value ?? 0;

            return new List<property>
            {
                new property {type = "startPoint", value = startPoint.ToString(), name = GetMetaItemName(startPoint)},
                new property {type = "pool", value = pool.ToString(), name = GetMetaItemName(pool)},
                new property {type = "lane", value = lane.ToString(), name = GetMetaItemName(lane)},
                new property {type = "activity", value = activity.ToString(), name = GetMetaItemName(activity)},
                new property {type = "gateway", value = gateway.ToString(), name = GetMetaItemName(gateway)},
                new property {type = "status", value = status.ToString(), name = GetMetaItemName(status)},
                new property {type = "documentType", value = document.ToString(), name = GetMetaItemName(document)}
            };
        }

        /// <summary>
        /// Returns the id and name of each loaded status in load order; it needs Load first.
        /// </summary>
        public List<KeyValuePair<int, string>> GetStatusInfo()
        {
            List<KeyValuePair<int, string>> result = new List<KeyValuePair<int, string>>();
            foreach(Item item in statusItems)
            {
                result.Add(new KeyValuePair<int, string>(item.Id, GetItemName(item)));
            }
            return result;
        }

        /// <summary>
        /// The name is the first word with the Name purpose; an item with no words, or no such
        /// word, gives an empty string.
        /// </summary>
        private string GetItemName(Item item)
        {
            if (item.Words != null)
            {
                ItemWord itemword = item.Words.FirstOrDefault(x => x.WordPurpose == (int)TestSyncLibrary.Common.Enums.WordPurpose.Name);
                if (itemword != null && itemword.Word != null)
                {
                    return itemword.Word.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the Name-purpose word the same way GetItemName does.
        /// </summary>
        private string GetItemDescription(Item item)
        {
            if (item.Words != null)
            {
                ItemWord itemword = item.Words.FirstOrDefault(x => x.WordPurpose == (int)TestSyncLibrary.Common.Enums.WordPurpose.Name);
                if (itemword != null && itemword.Word != null)
                {
                    return itemword.Word.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Id 0 stands for an absent mapping and returns an empty string without a repository call.
        /// </summary>
        private string GetMetaItemName(int metaItemId)
        {
            string result = string.Empty;
            if (metaItemId != 0)
            {
                MetaItem metaItem = RepositoryHelper.GetMetaItem(metaItemId);
                if (metaItem.Words != null)
                {
                    MetaItemWord itemword = metaItem.Words.FirstOrDefault(x => x.WordPurpose == (int)TestSyncLibrary.Common.Enums.WordPurpose.Name);
                    if (itemword != null && itemword.Word != null)
                    {
                        result = itemword.Word.Value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Structural nodes pass deletable false, so only activity nodes are marked deletable.
        /// Elsewhere a node with null info is treated as a free node rather than an item-backed
        /// one.
        /// </summary>
        private info GetInfo(Item item, bool deletable = true)
        {
            return new info()
            {
                id = item.Id,
                type = "item",
                meta = item.MetaItemId,
                parent = item.ParentId,
                deletable = deletable
            };
        }

        /// <summary>
        /// Reads Color from the item's JSON Style. No style or no colour gives an empty string, the
        /// text "undefined" gives null, and malformed JSON makes the deserializer throw.
        /// </summary>
        private string GetColor(Item item)
        {
            string returnValue = string.Empty;
            if (!string.IsNullOrEmpty(item.Style))
            {
                ItemStyle style = System.Text.Json.JsonSerializer.Deserialize<ItemStyle>(item.Style);
                if (!string.IsNullOrEmpty(style.Color))
                {
                    returnValue = style.Color;
                }

                if (returnValue == "undefined")
                {
                    returnValue = null;
                }
            }

            return returnValue;
        }

        #endregion
    }
}
