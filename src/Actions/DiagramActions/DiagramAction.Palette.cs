/*
 * Builds a diagram palette as a JSON string from repository data. Both methods find the Category
 * meta item under the Pallete meta item, collect the meta items linked to it by relations, and
 * load each one's items with their properties, non-archived property words and name words.
 * GetPallateDiagram adds three built-in entries (Activity, Pool, Lane) with negative ids and
 * renders nodes through the diagram template's "objects" and "nodes" schemas with getDynamicNode.
 * GetPalletDiagram instead fills typed category and node objects from property names, leaves out
 * the BPMN subprocess type and appends the entries returned by GetDiagramPallate.
 */
using System.Data;
using System.Dynamic;
using System.Text.Json;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common.Constants;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.DiagramActions
{
    public partial class DiagramAction : AbstractAction
    {
        /// <summary>
        /// Get Pallete Node Diagram
        /// </summary>
        private string GetPallateDiagram(diagramTemplate diaTemplate, int startPoint, string dbJson = "")
        {
            // Collects one rendered node per schema of the "nodes" template and per category; it
            // stays empty when the Category meta item or its relations are not found.
            List<ExpandoObject> objects = new List<ExpandoObject>();

            //diagram pallete data get
            var pallateMetaItem = _metaItemRepository.GetMetaItemByName("Pallete", 0).FirstOrDefault();
            // Category is looked up with the palette meta item's Id as the second argument, while
            // Pallete itself is looked up with 0, so the Category meta item must sit under the
            // palette.
            var categoryMetaItem = _metaItemRepository.GetMetaItemByName("Category", pallateMetaItem.Id).FirstOrDefault();

            if (categoryMetaItem != null)
            {
                var CategoryId = categoryMetaItem.Id;
                var categoryMetaItemRelations = _metaItemRelationRepository.GetMetaItemRelationsByMetaItemId(CategoryId);
                if (categoryMetaItemRelations != null)
                {
                    // Each meta item in the metaItemRelations represents several categories in the Root-level like Task, SubProcess, etc. 
                    // We need to get the list of categories for each meta item
                    var category_ids_1 = categoryMetaItemRelations
                        .Where(obj => obj.FromMetaItemId != CategoryId)
                        .Select(obj => obj.FromMetaItemId).ToList();
                    // Each relation can name CategoryId on either end, so the opposite end is
                    // taken from both directions.
                    var category_ids_2 = categoryMetaItemRelations
                        .Where(obj => obj.ToMetaItemId != CategoryId)
                        .Select(obj => obj.ToMetaItemId).ToList();
                    // Union drops repeats: with CategoryId 10 and relations 5→10, 10→7 and 7→10,
                    // the from-side list is [5, 7], the to-side list is [7], and the result is [5,
                    // 7].
                    var category_ids = category_ids_1.Union(category_ids_2);

                    // The categories are used twice later: as the From side of the item relation
                    // lookup, and as the list that each "nodes" schema is rendered over.
                    var categories = GetCategories(CategoryId, startPoint);
                    List<Item> items = new List<Item>();
                    List<MetaItemProperty> properties = new List<MetaItemProperty>();
                    foreach (var category_id in category_ids)
                    {
                        // Properties from every category meta item go into one shared list, which
                        // getDynamicNode later searches to resolve each item property's meta
                        // property.
                        properties.AddRange(GetMetaItemPropertiesByMetaItemId(category_id));

                        // get all items related to pallete metaitems
                        var palleteItems = _itemRepository.GetItemsByMetaItem(category_id);
                        // Properties for all items of this meta item are fetched in one call and
                        // then split per item in memory below.
                        var palleteItemIds = palleteItems.Select(obj => obj.Id).ToList();
                        var palleteItemProperties = _itemPropertyRepository.GetPropertiesByItemIds(palleteItemIds);

                        // get all item properties
                        foreach (var item in palleteItems)
                        {
                            // Assigns each item only the properties whose ItemId matches it, out
                            // of the batch loaded above.
                            item.ItemProperties = palleteItemProperties.Where(x => x.ItemId == item.Id).ToList();
                            foreach (var itemProperty in item.ItemProperties)
                            {
                                // Each property's words are loaded one call at a time, and a word
                                // is dropped when its Status JSON holds any entry with the
                                // Archived status.
                                itemProperty.Words = _itemPropertyWordRepository.GetByItemPropertyId_WithWord(itemProperty.Id)
                                .Where(w => !GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals(Convert.ToInt32(Status.Archived)))).ToList();
                            }
                            // Item name words come with the item. Only their Word is filled here,
                            // with one repository lookup per word id.
                            foreach (var itemWord in item.Words)
                            {
                                itemWord.Word = _wordRepository.GetById(itemWord.WordId);
                            }
                        }
                        // Items from every category meta item end up in one flat list, so an item
                        // reachable under two meta items would appear twice.
                        items.AddRange(palleteItems);
                    }

                    // Append Nodes for each category
                    MetaItemProperty catgoryMetaItemPropertyKey = new MetaItemProperty
                    {
                        Id = -5001,
                        MetaItemId = -1001
                    };
                    // The "category" key property is identified by a Name-purpose word. The
                    // built-in items below point to it through MetaItemPropertyId -5001.
                    catgoryMetaItemPropertyKey.Words = new List<MetaItemPropertyWord>
                    {
                        new MetaItemPropertyWord
                        {
                            Id = -6001,
                            WordPurpose = (int)WordPurpose.Name,
                            Word = new Word { Id = -7001, Value = "category" }
                        }
                    };
                    // The "figure" property is set up the same way; built-in items point to it
                    // through MetaItemPropertyId -5002.
                    MetaItemProperty catgoryMetaItemPropertyFigure = new MetaItemProperty
                    {
                        Id = -5002,
                        MetaItemId = -1001
                    };
                    catgoryMetaItemPropertyFigure.Words = new List<MetaItemPropertyWord>
                    {
                        new MetaItemPropertyWord
                        {
                            Id = -6002,
                            WordPurpose = (int)WordPurpose.Name,
                            Word = new Word { Id = -7002, Value = "figure" }
                        }
                    };
                    // Both properties are added to the shared list so that getDynamicNode can
                    // match the built-in items' properties to a name.
                    properties.Add(catgoryMetaItemPropertyKey);
                    properties.Add(catgoryMetaItemPropertyFigure);
                    
                    
                    // First built-in item, Activity: its category value is "metaitem" and its
                    // figure value is RoundedRectangle.
                    Item item_1 = new Item
                    {
                        Id = -1002
                    };
                    item_1.Words = new List<ItemWord>
                    {
                        new ItemWord
                        {
                            Id = -2002,
                            WordPurpose = (int)WordPurpose.Name,
                            Word = new Word{Id = -3002, Value="Activity"}
                        }
                    };
                    // Each built-in item gets two properties, and their ItemId must equal the
                    // item's Id so the ids link back to the item.
                    List<ItemProperty> itemProperties_1 = new List<ItemProperty>()
                    {
                        new ItemProperty
                        {
                            Id = -8001,
                            ItemId = -1002,
                            MetaItemPropertyId = -5001,
                        },
                        new ItemProperty
                        {
                            Id = -8004,
                            ItemId = -1002,
                            MetaItemPropertyId = -5002,
                        }
                    };
                    // The first property (-5001, category) holds its value as a
                    // PropertyDefaultValue word.
                    itemProperties_1[0].Words = new List<ItemPropertyWord>
                    {
                        new ItemPropertyWord { 
                            Id = -9001,
                            ItemPropertyId = -8001,
                            WordPurpose = (int)WordPurpose.PropertyDefaultValue,
                            Word = new Word{ Id = -10001, Value="metaitem"}
                        }
                    };
                    // The second property (-5002, figure) holds the shape name.
                    itemProperties_1[1].Words = new List<ItemPropertyWord>
                    {
                        new ItemPropertyWord {
                            Id = -9004,
                            ItemPropertyId = -8004,
                            WordPurpose = (int)WordPurpose.PropertyDefaultValue,
                            Word = new Word{ Id = -10002, Value="RoundedRectangle"}
                        }
                    };
                    // The properties are attached before the item is added, so the node builders
                    // see a complete item.
                    item_1.ItemProperties = itemProperties_1;
                    items.Add(item_1);

                    // item_1 is reassigned rather than changed, so the Activity item already in
                    // the list is left as it is.
                    item_1 = new Item
                    {
                        Id = -1003
                    };
                    item_1.Words = new List<ItemWord>
                    {
                        new ItemWord
                        {
                            Id = -2003,
                            WordPurpose = (int)WordPurpose.Name,
                            Word = new Word{Id = -3003, Value="Pool"}
                        }
                    };
                    // Pool uses the same two meta properties, with its own item property ids -8002
                    // and -8005.
                    itemProperties_1 = new List<ItemProperty>()
                    {
                        new ItemProperty
                        {
                            Id = -8002,
                            ItemId = -1003,
                            MetaItemPropertyId = -5001,
                        },
                        new ItemProperty
                        {
                            Id = -8005,
                            ItemId = -1003,
                            MetaItemPropertyId = -5002,
                        }
                    };
                    // Word Id -10001 and the value "metaitem" repeat across all three built-in
                    // items, each as a separate Word object.
                    itemProperties_1[0].Words = new List<ItemPropertyWord>
                    {
                        new ItemPropertyWord {
                            Id = -9002,
                            ItemPropertyId = -8002,
                            WordPurpose = (int)WordPurpose.PropertyDefaultValue,
                            Word = new Word{ Id = -10001, Value="metaitem"}
                        }
                    };
                    // Pool's figure is Rectangle.
                    itemProperties_1[1].Words = new List<ItemPropertyWord>
                    {
                        new ItemPropertyWord {
                            Id = -9005,
                            ItemPropertyId = -8005,
                            WordPurpose = (int)WordPurpose.PropertyDefaultValue,
                            Word = new Word{ Id = -10003, Value="Rectangle"}
                        }
                    };
                    item_1.ItemProperties = itemProperties_1;
                    items.Add(item_1);

                    // Third built-in item, Lane, whose figure is Circle.
                    item_1 = new Item
                    {
                        Id = -1004
                    };
                    item_1.Words = new List<ItemWord>
                    {
                        new ItemWord
                        {
                            Id = -2004,
                            WordPurpose = (int)WordPurpose.Name,
                            Word = new Word{Id = -3004, Value="Lane"}
                        }
                    };
                    // Lane's item properties -8003 and -8006 finish the sequences -800x for
                    // category and -800x+3 for figure.
                    itemProperties_1 = new List<ItemProperty>()
                    {
                        new ItemProperty
                        {
                            Id = -8003,
                            ItemId = -1004,
                            MetaItemPropertyId = -5001,
                        },
                        new ItemProperty
                        {
                            Id = -8006,
                            ItemId = -1004,
                            MetaItemPropertyId = -5002,
                        }
                    };
                    itemProperties_1[0].Words = new List<ItemPropertyWord>
                    {
                        new ItemPropertyWord {
                            Id = -9003,
                            ItemPropertyId = -8003,
                            WordPurpose = (int)WordPurpose.PropertyDefaultValue,
                            Word = new Word{ Id = -10001, Value="metaitem"}
                        }
                    };
                    itemProperties_1[1].Words = new List<ItemPropertyWord>
                    {
                        new ItemPropertyWord {
                            Id = -9006,
                            ItemPropertyId = -8006,
                            WordPurpose = (int)WordPurpose.PropertyDefaultValue,
                            Word = new Word{ Id = -10004, Value="Circle"}
                        }
                    };
                    item_1.ItemProperties = itemProperties_1;
                    // After this point the items list holds the repository items followed by the
                    // three built-in ones.
                    items.Add(item_1);

                    // append fake relation items for each category
                    var ruteItemRelations = _itemRelationRepository.
                        GetItemRelationsByFromAndToItemIds(
                        categories.Select(obj => obj.Id).ToList(),
                        items.Select(obj => obj.Id).ToList()
                        );
                    // The lookup above also receives the negative built-in ids, so any stored
                    // relations to them are picked up as well.
                    List<ItemRelation> itemRelations = ruteItemRelations.ToList();
                    // These three relations make the built-in items children of category -1001
                    // only. Any other category gets them only through stored relations.
                    itemRelations.Add(new ItemRelation { FromItemId = -1001, ToItemId = -1002 });
                    itemRelations.Add(new ItemRelation { FromItemId = -1001, ToItemId = -1003 });
                    itemRelations.Add(new ItemRelation { FromItemId = -1001, ToItemId = -1004 });
                    // The variable is reassigned so that the getDynamicNode calls below see the
                    // stored and added relations together.
                    ruteItemRelations = itemRelations;

                    // Category Items => Make Category
                    var data_template = diaTemplate.templates.Where(obj => obj.name.Equals("objects")).FirstOrDefault();
                    // Maps each schema key to a map from item Id to that item's rendered node.
                    Dictionary<string, Dictionary<int, object>> dictSchemaNodes = new Dictionary<string, Dictionary<int, object>>();
                    if (data_template != null)
                    {
                        // Schemas are handled in template order, and the dictionary is passed to
                        // getDynamicNode while it is still being filled, so a schema can only see
                        // nodes from schemas before it.
                        foreach (var schema in data_template.schema)
                        {
                            Dictionary<int, object> dictNodes = new Dictionary<int, object>();
                            foreach (var item in items)
                            {
                                ExpandoObject obj = getDynamicNode(schema, item, properties, dictSchemaNodes, ruteItemRelations);
                                // Add throws ArgumentException on a repeated item Id, for example
                                // an item loaded under two category meta items.
                                dictNodes.Add(item.Id, obj);
                            }
                            // Add also throws if two schemas in the "objects" template share the
                            // same key.
                            dictSchemaNodes.Add(schema.key, dictNodes);
                        }
                    }


                    // Without an "objects" template the dictionary stays empty, but the "nodes"
                    // schemas are still rendered.
                    var node_template = diaTemplate.templates.Where(obj => obj.name.Equals("nodes")).FirstOrDefault();
                    if (node_template != null)
                    {
                        // The output is ordered schema first, then category: 2 schemas and 3
                        // categories give 6 objects, with all of schema 1's categories first.
                        foreach (var schema in node_template.schema)
                        {
                            foreach (var category in categories)
                            {
                                objects.Add(getDynamicNode(schema, category, properties, dictSchemaNodes, ruteItemRelations));
                            }
                        }
                    }
                }
            }
            // objects is still empty at this point when the Category meta item or its relations
            // were not found.
            aa<string, List<ExpandoObject>> node = new aa<string, List<ExpandoObject>>(diaTemplate.type, objects);                       
            return JsonSerializer.Serialize(node);
        }
        /// <summary>
        /// Does the same palette lookup as GetPallateDiagram but builds typed category and node
        /// objects directly from property names, without the template schemas or the built-in
        /// items. It then appends whatever GetDiagramPallate returns for the mappings and itemId.
        /// </summary>
        private string GetPalletDiagram(diagramTemplate diaTemplate, int startPoint, List<mapping> mappings, string diagramType, int itemId)
        {


            List<category> objects = new List<category>();

            //diagram pallete data get
            var pallateMetaItem = _metaItemRepository.GetMetaItemByName("Pallete", 0).FirstOrDefault();
            var categoryMetaItem = _metaItemRepository.GetMetaItemByName("Category", pallateMetaItem.Id).FirstOrDefault();

            if (categoryMetaItem != null)
            {
                var CategoryId = categoryMetaItem.Id;
                // The relation lookup and the collection of category ids match GetPallateDiagram.
                var categoryMetaItemRelations = _metaItemRelationRepository.GetMetaItemRelationsByMetaItemId(CategoryId);
                if (categoryMetaItemRelations != null)
                {
                    var category_ids_1 = categoryMetaItemRelations
                        .Where(obj => obj.FromMetaItemId != CategoryId)
                        .Select(obj => obj.FromMetaItemId).ToList();
                    var category_ids_2 = categoryMetaItemRelations
                        .Where(obj => obj.ToMetaItemId != CategoryId)
                        .Select(obj => obj.ToMetaItemId).ToList();

                    // Union removes meta item ids that appear on both sides of the relations.
                    var category_ids = category_ids_1.Union(category_ids_2);

                    var categories = GetCategories(CategoryId, startPoint);

                    var bpmnType = _metaItemRepository.GetMetaItemByName("BPMNType", 0).FirstOrDefault();
                    // BPMNSubprocessType is looked up under the BPMNType meta item, so BPMNType
                    // has to be found first.
                    var subprocessType = _metaItemRepository.GetMetaItemByName("BPMNSubprocessType", bpmnType.Id).FirstOrDefault();
                    // When no subprocess type is found the id becomes 0, and the skip below then
                    // only affects a category meta item whose id is 0.
                    int subprocessId = (subprocessType != null) ? subprocessType.Id : 0;

                    List<Item> items = new List<Item>();
                    List<MetaItemProperty> properties = new List<MetaItemProperty>();
                    foreach (var category_id in category_ids)
                    {
                        // Items of the subprocess type are never loaded, so relations that point
                        // to them find no item and are skipped further down.
                        if (category_id != subprocessId)
                        {
                            properties.AddRange(GetMetaItemPropertiesByMetaItemId(category_id));

                            // get all items related to pallete metaitems
                            var palleteItems = _itemRepository.GetItemsByMetaItem(category_id);
                            var palleteItemIds = palleteItems.Select(obj => obj.Id).ToList();
                            var palleteItemProperties = _itemPropertyRepository.GetPropertiesByItemIds(palleteItemIds);

                            // get all words for item's properties
                            foreach (var item in palleteItems)
                            {
                                // Each item gets only the properties that belong to it, taken from
                                // the batch loaded for this meta item.
                                item.ItemProperties = palleteItemProperties.Where(x => x.ItemId == item.Id).ToList();
                                foreach (var itemProperty in item.ItemProperties)
                                {
                                    // Property words marked Archived in their Status list are left
                                    // out, as in GetPallateDiagram.
                                    itemProperty.Words = _itemPropertyWordRepository.GetByItemPropertyId_WithWord(itemProperty.Id)
                                    .Where(w => !GetDtoListObject<StatusDto>(w.Status).Any(e => e.Status.Equals(Convert.ToInt32(Status.Archived)))).ToList();
                                }
                                foreach(var itemWord in item.Words)
                                {
                                    itemWord.Word = _wordRepository.GetById(itemWord.WordId);
                                }
                            }
                            // Only items from meta items that were not skipped are added here.
                            items.AddRange(palleteItems);
                        }
                    }

                    // With no categories the relation query is not run, and only the
                    // GetDiagramPallate entries are returned.
                    if(categories.Count > 0)
                    {
                        var ruteItemRelations = _itemRelationRepository.
                            GetItemRelationsByFromAndToItemIds(
                            categories.Select(obj => obj.Id).ToList(),
                            items.Select(obj => obj.Id).ToList()
                            );
                        foreach (var categoryItem in categories)
                        {
                            // Each category becomes one entry keyed by its item Id and labelled
                            // with its Name word.
                            category category = new category
                            {
                                key = categoryItem.Id,
                                text = GetItemName(categoryItem, WordPurpose.Name),
                                objects = new List<IDictionary<string, object>>()
                            };

                            // Only relations that start at this category are used, so an item is
                            // listed under every category that points to it.
                            var relations = ruteItemRelations.Where(obj => obj.FromItemId == categoryItem.Id);
                            foreach (var itemRelation in relations)
                            {
                                // Relations that point to an item not in the loaded list are
                                // ignored.
                                var item = items.FirstOrDefault(obj => obj.Id == itemRelation.ToItemId);
                                if (item != null)
                                {
                                    node node = new node();
                                    // The node key is the item Id as text, while the category key
                                    // stays numeric.
                                    node.key = item.Id.ToString();
                                    // The Name word is the default label; a "text" property below
                                    // replaces it.
                                    node.text = GetItemName(item, WordPurpose.Name);


                                    foreach (var itemProperty in item.ItemProperties)
                                    {
                                        // A property whose meta property is not in the collected
                                        // list is skipped without changing the node.
                                        var metaitemProperty = properties.FirstOrDefault(obj => obj.Id == itemProperty.MetaItemPropertyId);
                                        if (metaitemProperty != null)
                                        {
                                            // The meta property name is lowercased so the match
                                            // ignores case; names not listed below are ignored.
                                            switch (GetMetaItemPropertyName(metaitemProperty).ToLower())
                                            {
                                                case "item":
                                                    node.item = GetItemPropertyName(itemProperty);
                                                    break;
                                                case "text":
                                                    node.text = GetItemPropertyName(itemProperty);
                                                    break;
                                                case "documenttype":
                                                    node.documentType = GetItemPropertyName(itemProperty);
                                                    break;
                                                case "issubprocess":
                                                    // For a string value, Convert.ToBoolean accepts only
                                                    // true or false in any case and throws
                                                    // FormatException for any other text.
                                                    node.isSubProcess = Convert.ToBoolean(GetItemPropertyName(itemProperty));
                                                    break;
                                                case "tasktype":
                                                    node.taskType = GetItemPropertyName(itemProperty);
                                                    break;
                                                case "category":
                                                    node.category = GetItemPropertyName(itemProperty);
                                                    break;
                                                case "figure":
                                                    node.figure = GetItemPropertyName(itemProperty);
                                                    break;
                                                case "isloop":
                                                    node.isLoop = Convert.ToBoolean(GetItemPropertyName(itemProperty));
                                                    break;
                                                case "iscall":
                                                    node.isCall = Convert.ToBoolean(GetItemPropertyName(itemProperty));
                                                    break;
                                                case "isitem":
                                                    // Only a true value sets info; false leaves info
                                                    // unset rather than clearing it.
                                                    if (Convert.ToBoolean(GetItemPropertyName(itemProperty)))
                                                    {
                                                        node.info = new info { id = 0, type = "item" };
                                                    }
                                                    break;
                                                case "isgroup":
                                                    node.isGroup = Convert.ToBoolean(GetItemPropertyName(itemProperty));
                                                    break;
                                                case "isadhoc":
                                                    node.isAdHoc = Convert.ToBoolean(GetItemPropertyName(itemProperty));
                                                    break;
                                                case "title":
                                                    node.title = GetItemPropertyName(itemProperty);
                                                    break;
                                                case "eventtype":
                                                    // Convert.ToInt16 needs whole-number text from
                                                    // -32768 to 32767; text outside that range throws
                                                    // OverflowException.
                                                    node.eventType = Convert.ToInt16(GetItemPropertyName(itemProperty));
                                                    break;
                                                case "eventdimension":
                                                    node.eventDimension = Convert.ToInt16(GetItemPropertyName(itemProperty));
                                                    break;
                                                case "istransaction":
                                                    node.isTransaction = Convert.ToBoolean(GetItemPropertyName(itemProperty));
                                                    break;
                                                case "isparallel":
                                                    node.isParallel = Convert.ToBoolean(GetItemPropertyName(itemProperty));
                                                    break;
                                                case "gatewaytype":
                                                    node.gatewayType = Convert.ToInt16(GetItemPropertyName(itemProperty));
                                                    break;
                                            }
                                        }
                                    }
                                    // The node is converted with GetExpando before it is stored in
                                    // the category's objects list.
                                    category.objects.Add(node.GetExpando());
                                }
                            }
                            objects.Add(category);
                        }
                    }
                }
            }

            // GetDiagramPallate entries are added after the repository categories, and this
            // happens even when no Category meta item was found.
            objects.AddRange(GetDiagramPallate(mappings, startPoint, itemId));

            // The list now holds the repository categories first, followed by the mapping-based
            // entries.
            aa<string, List<category>> pallet = new aa<string, List<category>>(diaTemplate.type, objects);
            return JsonSerializer.Serialize(pallet);
        }
    }
}
