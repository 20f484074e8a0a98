/*
 * Builds the node and link lists for a diagram from repository items, relations and properties, as
 * part of the DiagramAction partial class. The loaders fetch items of one meta item, drop those
 * whose Status text contains Status":4, and fill each attached word's Word from the word
 * repository so that names can be taken later. One node builder nests pools, lanes and activities
 * by following item relations. Another derives pool and lane groups from property values on each
 * activity and copies BPMN task settings from related items. Node keys are item, property or
 * relation ids turned into strings, and a node's group holds its container's key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Serilog;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.DiagramActions
{
    public partial class DiagramAction : AbstractAction
    {
        /// <summary>
        /// Builds the info block attached to each node: id is always 0, type is always "item" and
        /// meta takes the passed item's Id. With complete set, it also records ParentId and loads
        /// the MetaItemType by the Type id, storing it back on the passed object, so the caller's
        /// object changes. parentMeta2 is set to the item's own Id only when that type is
        /// recursive. Every call in this file passes false, so only the three base fields are
        /// filled here.
        /// </summary>
        private info GetNodeInfo(MetaItem metaItem, bool complete = false)
        {
            info nodeInfo = new info()
            {
                id = 0,
                type = "item",
                meta = metaItem.Id
            };

            if (complete)
            {
                nodeInfo.parentMeta1 = metaItem.ParentId;
                metaItem.MetaItemType = _metaItemTypeRepository.GetById(metaItem.Type);
                if (metaItem.MetaItemType.IsRecursive)
                {
                    nodeInfo.parentMeta2 = metaItem.Id;
                }
            }

            return nodeInfo;
        }
        /// <summary>
        /// Nests items by relations: pools become top-level groups, lanes are grouped under the
        /// pool found through poolRelations, and activities under the lane found through
        /// laneRelations. A relation matches in either direction, and its other end supplies the
        /// group key. Items without a matching relation are still added, only without a group. The
        /// list is built in pool, lane, activity order, so each container precedes its members.
        /// </summary>
        private List<node> GetNodes_ByItemRelation(List<Item> poolItems, 
            List<Item> laneItems, List<Item> activityItems, List<ItemRelation> poolRelations, List<ItemRelation> laneRelations
        ) {
            List<node> result = new List<node>();

            // Pools are emitted only when both relation lists are non-empty; with no lane
            // relations neither pools nor lanes appear, while activities are still added below.
            if (laneRelations.Count > 0 && poolRelations.Count > 0)
            {
                //add pool
                foreach (Item poolItem in poolItems)
                {
                    // Pools get no group, so they sit at the top level; the key is the item id as
                    // text, and text and item both hold the item's Name word.
                    node poolNode = new node()
                    {
                        key = poolItem.Id.ToString(),
                        text = GetItemName(poolItem, WordPurpose.Name),
                        item = GetItemName(poolItem, WordPurpose.Name),
                        isGroup = true,
                        category = "Pool",
                        info = GetNodeInfo(poolItem, false)
                    };
                    result.Add(poolNode);
                }
            }

            //add lanes
            if (laneRelations.Count > 0)
            {
                foreach (Item laneItem in laneItems)
                {
                    // Only the first relation touching this lane counts, so a lane linked to two
                    // pools goes under whichever comes first in poolRelations. Example: lane 12
                    // with a relation From 7 To 12 gets group "7", and a relation From 12 To 7
                    // gives the same "7".
                    ItemRelation? poolRelation = poolRelations.FirstOrDefault(x => x.ToItemId == laneItem.Id || x.FromItemId == laneItem.Id);
                    if (poolRelation != null)
                    {
                        int poolItemId = 0;
                        if (poolRelation.FromItemId == laneItem.Id)
                        {
                            poolItemId = poolRelation.ToItemId;
                        }
                        else 
                        { 
                            poolItemId = poolRelation.FromItemId; 
                        }

                        node laneNode = new node()
                        {
                            key = laneItem.Id.ToString(),
                            text = GetItemName(laneItem, WordPurpose.Name),
                            item = GetItemName(laneItem, WordPurpose.Name),
                            isGroup = true,
                            group = poolItemId.ToString(),//pool item id,
                            category = "Lane",
                            info = GetNodeInfo(laneItem, false)
                        };
                        result.Add(laneNode);
                    }
                    else
                    {
                        //add items to diagram even
                        //item does not have any pool
                        node laneNode = new node()
                        {
                            key = laneItem.Id.ToString(),
                            text = GetItemName(laneItem, WordPurpose.Name),
                            item = GetItemName(laneItem, WordPurpose.Name),
                            isGroup = true,
                            category = "Lane",
                            info = GetNodeInfo(laneItem, false)
                        };
                        // Without a pool relation the lane has no group and so shows at the top
                        // level.
                        result.Add(laneNode);
                    }
                }
            }

            //add activities
            foreach (Item activityItem in activityItems)
            {
                // Same direction-free lookup as for lanes, but against laneRelations; the group
                // key is built as a string straight away.
                ItemRelation activityRelation = laneRelations.FirstOrDefault(x => x.ToItemId == activityItem.Id || x.FromItemId == activityItem.Id);
                // If laneRelations is empty, every activity ends up in the branch below, without a
                // group.
                if (activityRelation != null)
                {
                    string laneItemId = "";
                    if (activityRelation.FromItemId == activityItem.Id)
                    {
                        laneItemId = activityRelation.ToItemId.ToString();
                    }
                    else
                    {
                        laneItemId = activityRelation.FromItemId.ToString();
                    }
                    node activityNode = new node()
                    {
                        key = activityItem.Id.ToString(),
                        text = GetItemName(activityItem, WordPurpose.Name),
                        item = GetItemName(activityItem, WordPurpose.Name),
                        isGroup = false,
                        group = laneItemId,
                        category = 
                        "activity",
                        info = GetNodeInfo(activityItem, false)
                    };
                    result.Add(activityNode);
                }
                else
                {
                    //add items to diagram even
                    //item does not have any lane
                    node activityNode = new node()
                    {
                        key = activityItem.Id.ToString(),
                        text = GetItemName(activityItem, WordPurpose.Name),
                        item = GetItemName(activityItem, WordPurpose.Name),
                        isGroup = false,
                        category = "activity",
                        info = GetNodeInfo(activityItem, false)
                    };
                    result.Add(activityNode);
                }
            }

            return result;
        }
        /// <summary>
        /// One link per relation, pointing from FromItemId to ToItemId; the relation's own Id is
        /// the link key, so keys stay unique as long as relation ids do. An empty list gives no
        /// links.
        /// </summary>
        private List<link> GetLinks(List<ItemRelation> activityRelations)
        {
            List<link> links = new List<link>();
            foreach (var activityRelation in activityRelations)
            {
                links.Add(new link()
                {
                    from = activityRelation.FromItemId.ToString(),
                    to = activityRelation.ToItemId.ToString(),
                    key = activityRelation.Id.ToString()
                });
            }

            return links;
        }
        /// <summary>
        /// Loads the items of categoryMetaItem under startPointItemId, skips those whose Status
        /// text contains Status":4, and fills each word's Word by its id.
        /// </summary>
        private List<Item> GetCategories(int categoryMetaItem, int startPointItemId)
        {
            //get categories
            var categories = _itemRepository.GetItemsByMetaItemAndParentItem(categoryMetaItem, startPointItemId)
                .Where(x => !x.Status.Contains("Status\":4"));

            // The filtered sequence is lazy, so it is enumerated here for word loading and again
            // by ToList below, and the Where filter runs both times.
            foreach (Item category in categories)
            {
                foreach (var word in category.Words)
                {
                    word.Word = this._wordRepository.GetById(word.WordId);
                }
            }

            return categories.ToList();
        }
        /// <summary>
        /// Same steps as GetCategories for the activity meta item under the start point.
        /// </summary>
        private List<Item> GetActivities(int activityMetaItem, int startPointItemId)
        {
            //get activities
            var activities = _itemRepository.GetItemsByMetaItemAndParentItem(activityMetaItem, startPointItemId)
                .Where(x => !x.Status.Contains("Status\":4"));

            if (activities != null)
            {
                foreach (Item activity in activities)
                {
                    foreach (var word in activity.Words)
                    {
                        word.Word = this._wordRepository.GetById(word.WordId);
                    }
                }
            }

            return activities.ToList();
        }
        /// <summary>
        /// Same steps as GetCategories for the gateway meta item under the start point.
        /// </summary>
        private List<Item> GetGateways(int gatewayMetaItem, int startPointItemId)
        {
            //get gateways
            var gateways = _itemRepository.GetItemsByMetaItemAndParentItem(gatewayMetaItem, startPointItemId)
                .Where(x => !x.Status.Contains("Status\":4"));

            if (gateways != null)
            {
                foreach (Item gateway in gateways)
                {
                    foreach (var word in gateway.Words)
                    {
                        word.Word = this._wordRepository.GetById(word.WordId);
                    }
                }
            }

            return gateways.ToList();
        }
        /// <summary>
        /// Fetches every pool of poolMetaItem through GetItemsByMetaItem rather than limiting them
        /// to a parent item, then applies the status filter and word loading; the list is
        /// materialized first, so the filter runs once.
        /// </summary>
        private List<Item> GetPools(int startPointItemId, int poolMetaItem)
        {
            //get pools
            var pools = _itemRepository.GetItemsByMetaItem(poolMetaItem, false).Where(x => !x.Status.Contains("Status\":4")).ToList();
            foreach (Item pool in pools)
            {
                foreach (var word in pool.Words)
                {
                    word.Word = this._wordRepository.GetById(word.WordId);
                }
            }

            return pools;
        }
        /// <summary>
        /// Same as GetPools for laneMetaItem: lanes come from GetItemsByMetaItem, filtered, and
        /// with words loaded.
        /// </summary>
        private List<Item> GetLanes(int startPointItemId, int laneMetaItem)
        {
            //get lanes
            var lanes = _itemRepository.GetItemsByMetaItem(laneMetaItem, false).Where(x => !x.Status.Contains("Status\":4")).ToList();
            foreach (Item lane in lanes)
            {
                foreach (var word in lane.Words)
                {
                    word.Word = this._wordRepository.GetById(word.WordId);
                }
            }

            return lanes;
        }
        /// <summary>
        /// General form of the two loaders above for any meta item id; the GetItems(int, int)
        /// overload instead loads child items together with their properties.
        /// </summary>
        private List<Item> GetItems(int metaItem)
        {
            //get items
            var items = _itemRepository.GetItemsByMetaItem(metaItem, false).Where(x => !x.Status.Contains("Status\":4")).ToList();
            foreach (Item item in items)
            {
                foreach (var word in item.Words)
                {
                    word.Word = this._wordRepository.GetById(word.WordId);
                }
            }

            return items;
        }
        /// <summary>
        /// Loads every item property with the given meta item property id and fills word text only
        /// for words that carry a WordId, so words without one keep a null Word.
        /// </summary>
        private List<ItemProperty> GetPoolProperties(int startPointItemId, int poolPropertyId)
        {
            //get pool properties
            var poolProperties = this._itemPropertyRepository.GetPropertiesByMetaItemPropertyId(poolPropertyId).ToList();
            foreach (var poolProperty in poolProperties)
            {
                foreach (var word in poolProperty.Words)
                {
                    if (word.WordId.HasValue)
                    {
                        word.Word = this._wordRepository.GetById(word.WordId.Value);
                    }
                }
            }

            return poolProperties;
        }

        /// <summary>
        /// Builds pool, lane and activity nodes from property values on each activity instead of
        /// from relations. Activities are the children of startPoint with meta item activity. An
        /// activity's property whose meta item property id equals pool or lane names its pool or
        /// lane. Groups are deduplicated by name within their category, so activities sharing a
        /// lane name share one lane node, keyed by the id of the first property seen with that
        /// name. BPMN settings come from items related to the activity through
        /// bpmnActivityTaskRelations.
        /// </summary>
        private List<node> GetNodes_ByItemProperty(int startPoint, int activity, int pool, int lane, int bpmn)
        {
            List<ItemRelation> bpmnActivityTaskRelations = GetLaneRelations(
                (startPoint), bpmn, activity);

            IEnumerable<MetaItemProperty> bpmnProperties = GetMetaItemPropertiesByMetaItemId(bpmn);

            IEnumerable<ItemProperty> bpmnActivityTaskProperties = GetBPMNProperties(bpmnActivityTaskRelations);

            // Each returned item already has its ItemProperties and their Words attached, which
            // the pool and lane lookups below rely on.
            List<Item> activityItems = GetItems(startPoint, activity);

            // Activities are laid out in one row: x starts at 100 and grows by 150 per activity,
            // while y stays at 10, so the first three get loc "100 10", "250 10" and "400 10".
            int top = 10;
            int left = 100;

            List<node> result = new List<node>();
            foreach (Item activityItem in activityItems)
            {
                // If an activity has several properties with the pool meta item property id, only
                // the first is used.
                ItemProperty? poolProperty = activityItem.ItemProperties.FirstOrDefault(x => x.MetaItemPropertyId == pool);
                node poolNode = null;
                if (poolProperty != null)
                {
                    string poolName = GetItemPropertyName(poolProperty);

                    // The name is the identity of a pool here; another property with the same name
                    // but a different id reuses the existing node.
                    poolNode = result.FirstOrDefault(x => x.category == "Pool" && x.text == poolName);
                    if (poolNode == null)
                    {
                        poolNode = new node()
                        {
                            key = poolProperty.Id.ToString(),
                            text = poolName,
                            isGroup = true,
                            category = "Pool"
                        };
                        result.Add(poolNode);
                    }
                }

                ItemProperty? laneProperty = activityItem.ItemProperties.FirstOrDefault(x => x.MetaItemPropertyId == lane);
                node laneNode = null;

                if (laneProperty != null)
                {
                    string laneName = GetItemPropertyName(laneProperty);

                    laneNode = result.FirstOrDefault(x => x.category == "Lane" && x.text == laneName);
                    if (laneNode == null)
                    {
                        // A lane's pool is fixed when the lane node is first created, and later
                        // activities in the same lane but another pool do not move it. If that
                        // first activity has no pool property, group is an empty string rather
                        // than null.
                        laneNode = new node()
                        {
                            key = laneProperty.Id.ToString(),
                            text = laneName,
                            isGroup = true,
                            category = "Lane",
                            group = poolNode != null ? poolNode.key : "" /*"key id of pool"*/
                        };

                        result.Add(laneNode);
                    }
                }



                // Fills the activity's own words before its name is taken below; GetItems loaded
                // only the property words.
                foreach (var word in activityItem.Words)
                    word.Word = this._wordRepository.GetById(word.WordId);


                node tempNode = new node()
                {
                    key = activityItem.Id.ToString(),
                    text = GetItemName(activityItem, WordPurpose.Name),
                    isGroup = false,
                    group = laneNode != null ? laneNode.key : "",//"key id of lane",
                    category = "activity",
                    loc = left.ToString() + " " + top.ToString()
                };

                // Only relations whose ToItemId is the activity count, so direction matters here,
                // unlike in GetNodes_ByItemRelation; the From item is the one whose properties are
                // read.
                ItemRelation? bpmnRelation = bpmnActivityTaskRelations.FirstOrDefault(x => x.ToItemId == activityItem.Id);
                if (bpmnRelation != null)
                {
                    // Each property of the related item is matched to its meta property, and the
                    // meta property's first word picks the target: "taskType" sets taskType,
                    // "item" sets item, and any other value is ignored. Both sides need at least
                    // one word with a loaded Word, or Words[0] throws.
                    foreach (ItemProperty bpmnActivityTaskProperty in bpmnActivityTaskProperties.ToList()
                        .Where(obj => obj.ItemId == bpmnRelation.FromItemId))
                    {
                        MetaItemProperty? bpmnProperty = bpmnProperties.Where(obj => obj.Id == bpmnActivityTaskProperty.MetaItemPropertyId).FirstOrDefault();
                        if (bpmnProperty != null)
                        {
                            if (bpmnProperty.Words[0].Word.Value == "taskType")
                            {
                                tempNode.taskType = bpmnActivityTaskProperty.Words[0].Word.Value;
                            }
                            else if (bpmnProperty.Words[0].Word.Value == "item")
                            {
                                tempNode.item = bpmnActivityTaskProperty.Words[0].Word.Value;
                            }

                        }
                    }

                }

                // The activity node is added after its pool and lane, and left advances only per
                // activity, so group nodes take no layout slot.
                result.Add(tempNode);
                left += 150;
            }

            // Reorders the nodes so that all pools come first, then lanes, then activities,
            // keeping the insertion order within each category; these three are the only
            // categories created above.
            List<node> sortedResult = new List<node>();
            sortedResult.AddRange(result.Where(x => x.category == "Pool").ToList());
            sortedResult.AddRange(result.Where(x => x.category == "Lane").ToList());
            sortedResult.AddRange(result.Where(x => x.category == "activity").ToList());

            return sortedResult;

        }
        /// <summary>
        /// Loads the activity children of startPoint, drops those whose Status text contains
        /// Status":4, and attaches their properties. Properties for all activities come from one
        /// repository call and are split by ItemId. Each property then gets its words, with Word,
        /// through a separate call per property. With no activities, the property query is still
        /// made, with an empty id list.
        /// </summary>
        private List<Item> GetItems(int startPoint, int activity)
        {
            List<Item> activityItems = _itemRepository.GetItemsByMetaItemAndParentItem(activity, startPoint).Where(x => !x.Status.Contains("Status\":4")).ToList();
            IEnumerable<int> ids = activityItems.Select(x => x.Id);
            IEnumerable<ItemProperty> itemProperties = _itemPropertyRepository.GetPropertiesByItemIds(ids.ToList());
            foreach (Item activityItem in activityItems)
            {
                activityItem.ItemProperties = itemProperties.Where(x => x.ItemId == activityItem.Id).ToList();
                foreach (ItemProperty itemProperty in activityItem.ItemProperties)
                {
                    itemProperty.Words = _itemPropertyWordRepository.GetByItemPropertyId_WithWord(itemProperty.Id).ToList();
                }
            }

            return activityItems;
        }
        /// <summary>
        /// Repeats the pool, lane, activity layout and BPMN steps of GetNodes_ByItemProperty, and
        /// also reads the property list of the template's pool schema entry.
        /// </summary>
        private List<ExpandoObject> GetNodes_ByPoolSchema(template nodeTemplate, int startPoint, int activity, int pool, int lane, int bpmn)
        {
            List<ItemRelation> bpmnActivityTaskRelations = GetLaneRelations(
                (startPoint), bpmn, activity);

            IEnumerable<MetaItemProperty> bpmnProperties = GetMetaItemPropertiesByMetaItemId(bpmn);

            IEnumerable<ItemProperty> bpmnActivityTaskProperties = GetBPMNProperties(bpmnActivityTaskRelations);

            int top = 10;
            int left = 100;

            List<node> result = new List<node>();
            List<Item> activityItems = GetItems(startPoint, activity);

            Dictionary<string, IDictionary<string, object>> keyValuePairs = new Dictionary<string, IDictionary<string, object>>();

            // First throws InvalidOperationException when the schema has no entry with key "pool",
            // so the template must define one before the activities are processed.
            List<property> nodeTemplateProperties = nodeTemplate.schema.First(x => x.key == "pool").properties;
            foreach (Item activityItem in activityItems)
            {
                ItemProperty? poolProperty = activityItem.ItemProperties.FirstOrDefault(x => x.MetaItemPropertyId == pool);
                node poolNode = null;
                if (poolProperty != null)
                {
                    string poolName = GetItemPropertyName(poolProperty);

                    poolNode = result.FirstOrDefault(x => x.category == "Pool" && x.text == poolName);
                    if (poolNode == null)
                    {
                        poolNode = new node()
                        {
                            key = poolProperty.Id.ToString(),
                            text = poolName,
                            isGroup = true,
                            category = "Pool"
                        };
                        result.Add(poolNode);
                        IDictionary<string, object> keyValues = new ExpandoObject();
                        foreach (var nodeTemplateProperty in nodeTemplateProperties)
                        {
                            // ExpandoObject keys must be unique, so two template properties with
                            // the same name make Add throw ArgumentException.
                            keyValues.Add(nodeTemplateProperty.name, GetValue(nodeTemplateProperty, activityItem));
                        }
                    }
                }

                ItemProperty? laneProperty = activityItem.ItemProperties.FirstOrDefault(x => x.MetaItemPropertyId == lane);
                node laneNode = null;

                if (laneProperty != null)
                {
                    string laneName = GetItemPropertyName(laneProperty);

                    laneNode = result.FirstOrDefault(x => x.category == "Lane" && x.text == laneName);
                    if (laneNode == null)
                    {
                        laneNode = new node()
                        {
                            key = laneProperty.Id.ToString(),
                            text = laneName,
                            isGroup = true,
                            category = "Lane",
                            group = poolNode != null ? poolNode.key : "" /*"key id of pool"*/
                        };

                        result.Add(laneNode);
                    }
                }

                foreach (var word in activityItem.Words)
                    word.Word = this._wordRepository.GetById(word.WordId);


                node tempNode = new node()
                {
                    key = activityItem.Id.ToString(),
                    text = GetItemName(activityItem, WordPurpose.Name),
                    isGroup = false,
                    group = laneNode != null ? laneNode.key : "",//"key id of lane",
                    category = "activity",
                    loc = left.ToString() + " " + top.ToString()
                };

                ItemRelation? bpmnRelation = bpmnActivityTaskRelations.FirstOrDefault(x => x.ToItemId == activityItem.Id);
                if (bpmnRelation != null)
                {
                    foreach (ItemProperty bpmnActivityTaskProperty in bpmnActivityTaskProperties.ToList()
                        .Where(obj => obj.ItemId == bpmnRelation.FromItemId))
                    {
                        MetaItemProperty? bpmnProperty = bpmnProperties.Where(obj => obj.Id == bpmnActivityTaskProperty.MetaItemPropertyId).FirstOrDefault();
                        if (bpmnProperty != null)
                        {
                            if (bpmnProperty.Words[0].Word.Value == "taskType")
                            {
                                tempNode.taskType = bpmnActivityTaskProperty.Words[0].Word.Value;
                            }
                            else if (bpmnProperty.Words[0].Word.Value == "item")
                            {
                                tempNode.item = bpmnActivityTaskProperty.Words[0].Word.Value;
                            }

                        }
                    }

                }

                result.Add(tempNode);
                left += 150;
            }

            List<node> sortedResult = new List<node>();
            sortedResult.AddRange(result.Where(x => x.category == "Pool").ToList());
            sortedResult.AddRange(result.Where(x => x.category == "Lane").ToList());
            sortedResult.AddRange(result.Where(x => x.category == "activity").ToList());

            return new List<ExpandoObject>();

        }
        /// <summary>
        /// Loads the meta item properties of bpmnMetaItem and fills each word's Word. Every word
        /// must carry a WordId, since .Value throws InvalidOperationException when it is null. The
        /// node builders read the first word of each to choose between taskType and item.
        /// </summary>
        private IEnumerable<MetaItemProperty> GetMetaItemPropertiesByMetaItemId(int bpmnMetaItem)
        {
            var bpmnProperties = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItemId(bpmnMetaItem);

            foreach (MetaItemProperty bpmnProperty in bpmnProperties)
            {
                foreach (MetaItemPropertyWord bpmnPropertyWord in bpmnProperty.Words)
                {
                    bpmnPropertyWord.Word = this._wordRepository.GetById(bpmnPropertyWord.WordId.Value);
                }
            }

            return bpmnProperties;
        }
        /// <summary>
        /// Collects the distinct FromItemId values, so an item related to several activities is
        /// queried once, and loads all their properties in one call before filling word text. As in
        /// the meta property loader, every word needs a WordId.
        /// </summary>
        private IEnumerable<ItemProperty> GetBPMNProperties(List<ItemRelation> bpmnActivityTaskRelations)
        {
            var bpmnTaskProperties = _itemPropertyRepository.GetPropertiesByItemIds(bpmnActivityTaskRelations.Select(x => x.FromItemId).Distinct().ToList());
            foreach (ItemProperty bpmnTaskProperty in bpmnTaskProperties)
            {
                foreach (var word in bpmnTaskProperty.Words)
                {
                    word.Word = _wordRepository.GetById(word.WordId.Value);
                }
            }

            return bpmnTaskProperties;
        }
        /// <summary>
        /// Returns the relations under startPointItemId for the given activity meta item ids as a
        /// list.
        /// </summary>
        private List<ItemRelation> GetActivityRelations(int startPointItemId, int[] activityMetaItem)
        {
            return _itemRelationRepository.GetItemRelationsByParentAndMetaItem(startPointItemId, activityMetaItem).ToList();
        }
        /// <summary>
        /// Same repository query as GetActivityRelations, differing only in the meta item ids
        /// passed.
        /// </summary>
        private List<ItemRelation> GetGatewayRelations(int startPointItemId, int[] gatewayMetaItem)
        {
            return _itemRelationRepository.GetItemRelationsByParentAndMetaItem(startPointItemId, gatewayMetaItem).ToList();
        }
        /// <summary>
        /// Queries relations under startPointItemId by both a pool and a lane meta item id through
        /// GetItemRelationsByParentAndMetaItemRelation2, and returns them as a list.
        /// </summary>
        private List<ItemRelation> GetPoolRelations(int startPointItemId, int poolMetaItem, int laneMetaItem)
        {
            return _itemRelationRepository.GetItemRelationsByParentAndMetaItemRelation2(startPointItemId, poolMetaItem, laneMetaItem).ToList();
        }
    }
}
