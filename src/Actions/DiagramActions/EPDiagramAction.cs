/*
 * Builds a diagram of nodes and links from repository items, starting at one item and walking down
 * through its child items that share its meta item. LoadDiagram reads meta item ids from the
 * template's mappings, then LoadEnterprise fills the item and relation lists recursively.
 * GenerateNodesAndLinks turns those lists into nodes and links, which Nodes and Links expose.
 * UpdateNodeAttributes copies stored layout and styling onto the generated nodes, so it only has
 * an effect after GenerateNodesAndLinks. LoadDiagram appends to the item lists without clearing
 * them, so a second call on the same instance adds to the first result.
 */
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.DiagramActions
{
    public class EPDiagramAction
    {
        private RepositoryHelper RepositoryHelper { get; set; }
        /// <summary>
        /// These return the current list objects, and GenerateNodesAndLinks replaces them, so a
        /// reference taken before regenerating still points at the old list.
        /// </summary>
        public List<node> Nodes => nodes;
        public List<link> Links => links;

        List<Item> enterpriseItems = new List<Item>();
        List<Item> perspectiveItems = new List<Item>();
        List<Item> senseItems = new List<Item>();
        List<Item> businessquestionItems = new List<Item>();
        /// <summary>
        /// Relations found under each loaded enterprise item for both the perspective and the
        /// business question meta items.
        /// </summary>
        List<ItemRelation> perspectiveRelations = new List<ItemRelation>();
        /// <summary>
        /// Relations between any loaded enterprise item and any loaded perspective item, set once
        /// at the end of LoadDiagram.
        /// </summary>
        List<ItemRelation> enterpriseperspectiveRelations = new List<ItemRelation>();

        List<node> nodes = new List<node>();
        List<link> links = new List<link>();

        public EPDiagramAction(RepositoryHelper repositoryHelper)
        {
            this.RepositoryHelper = repositoryHelper;
            enterpriseItems = new List<Item>();
            perspectiveItems = new List<Item>();
            senseItems = new List<Item>();
            businessquestionItems = new List<Item>();
            perspectiveRelations = new List<ItemRelation>();
        }

        public void LoadDiagram(diagramTemplate diaTemplate, int startPointItemId)
        {
            mapping startPointMapping = null;
            startPointMapping = diaTemplate.mappings.FirstOrDefault(x => x.property == "startPoint");
            if (startPointMapping != null)
            {
                int startPoint = startPointMapping.value;
            }

            mapping perspective = diaTemplate.mappings.FirstOrDefault(x => x.property == "perspective");
            // A missing mapping gives meta item id 0, and that 0 is still passed to the repository
            // queries in LoadEnterprise.
            int perspectiveMap = perspective != null ? perspective.value : 0;

            mapping senseItemsMapping = diaTemplate.mappings.FirstOrDefault(x => x.property == "senseitem");
            int senseItemsMap = senseItemsMapping != null ? senseItemsMapping.value : 0;

            mapping businessQuesItemsMapping = diaTemplate.mappings.FirstOrDefault(x => x.property == "businessquestion");
            int businessQuestionsMap = businessQuesItemsMapping != null ? businessQuesItemsMapping.value : 0;

            // The root of the walk comes from the caller's id, not from the template.
            Item startPointItem = RepositoryHelper.GetItem(startPointItemId);

            LoadEnterprise(startPointItem, perspectiveMap, senseItemsMap, businessQuestionsMap);

            // This runs after the recursion so that both id lists are complete, and it replaces
            // any earlier value instead of appending.
            this.enterpriseperspectiveRelations = RepositoryHelper.GetItemRelationsByItems(
                this.enterpriseItems.Select(obj => obj.Id).ToList(), this.perspectiveItems.Select(obj => obj.Id).ToList());
        }

        /// <summary>
        /// Depth-first: adds the item, collects its perspective, sense and business question
        /// children, then recurses into children with the item's own meta item; a root 1 whose
        /// child 5 has the same meta item gives enterpriseItems [1, 5].
        /// </summary>
        private void LoadEnterprise(Item enterpriseItem, int perspectiveMetaItem, int senseMetaItem, int businessQuestionMetaItem)
        {
            this.enterpriseItems.Add(enterpriseItem);
            perspectiveItems.AddRange(RepositoryHelper.GetItems(perspectiveMetaItem, enterpriseItem.Id));
            senseItems.AddRange(RepositoryHelper.GetItems(senseMetaItem, enterpriseItem.Id));
            businessquestionItems.AddRange(RepositoryHelper.GetItems(businessQuestionMetaItem, enterpriseItem.Id));
            perspectiveRelations.AddRange(RepositoryHelper.GetItemRelations(new[] { perspectiveMetaItem, businessQuestionMetaItem }, enterpriseItem.Id));

            // This local list shadows the field, which is why the Add above uses
            // this.enterpriseItems.
            List<Item> enterpriseItems = RepositoryHelper.GetItems(enterpriseItem.MetaItemId, enterpriseItem.Id);
            foreach (Item item in enterpriseItems)
            {
                LoadEnterprise(item, perspectiveMetaItem, senseMetaItem, businessQuestionMetaItem);
            }
        }

        /// <summary>
        /// Returns the first word with the requested purpose, or an empty string when the item has
        /// no words, none match, or the match has no Word.
        /// </summary>
        private string GetItemName(Item item, WordPurpose wordPurpose = WordPurpose.Name)
        {
            if (item.Words != null)
            {
                var word = item.Words.FirstOrDefault(x => x.WordPurpose == (int)wordPurpose);
                if (word != null && word.Word != null)
                {
                    return word.Word.Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Enterprise nodes pass false here; every other node is deletable.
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
        /// Matches generated nodes to stored ones by key; size and colours are always copied, but
        /// location only when the group is unchanged, so a node moved to another group keeps the
        /// null location it was generated with.
        /// </summary>
        public void UpdateNodeAttributes(List<node> dbNodes)
        {
            foreach (var node in nodes)
            {
                var dbNode = dbNodes.FirstOrDefault(x => x.key == node.key);
                if (dbNode != null)
                {
                    if (node.group == dbNode.group)
                    {
                        // A stored "NaN NaN" location is turned into null, leaving the node
                        // without a fixed position.
                        node.loc = dbNode.loc != null && dbNode.loc.Equals("NaN NaN") ? null : dbNode.loc;
                    }
                    node.size = dbNode.size;
                    node.bordercolor = dbNode.bordercolor;
                    node.textColor = dbNode.textColor;
                }
            }
        }

        /// <summary>
        /// Keys are item ids as strings and group is the parent id as a string, so each child nests
        /// inside whichever node has its parent's key.
        /// </summary>
        public void GenerateNodesAndLinks()
        {
            nodes = new List<node>();
            // Enterprise and sense items become group nodes; perspective and business question
            // items are plain nodes inside them.
            foreach (Item enterpriseItem in enterpriseItems)
            {
                nodes.Add(new node
                {
                    key = enterpriseItem.Id.ToString(),
                    category = "Enterprise",
                    isGroup = true,
                    figure = "Rectangle",
                    text = GetItemName(enterpriseItem, WordPurpose.Name),
                    info = GetInfo(enterpriseItem, false)
                });
            }

            foreach (var perspectiveItem in perspectiveItems)
            {
                nodes.Add(new node
                {
                    key = perspectiveItem.Id.ToString(),
                    category = "SimpleNode",
                    text = GetItemName(perspectiveItem, WordPurpose.Name),
                    figure = "Ellipse",
                    group = perspectiveItem.ParentId.ToString(),
                    info = GetInfo(perspectiveItem)
                });
            }

            foreach (Item senseItem in senseItems)
            {
                nodes.Add(new node
                {
                    key = senseItem.Id.ToString(),
                    category = "SenseItem",
                    isGroup = true,
                    text = GetItemName(senseItem, WordPurpose.Name),
                    group = senseItem.ParentId.ToString(),
                    info = GetInfo(senseItem)
                });
            }

            foreach (Item businessquestionItem in businessquestionItems)
            {
                nodes.Add(new node
                {
                    key = businessquestionItem.Id.ToString(),
                    category = "BusinessQuestion",
                    text = GetItemName(businessquestionItem, WordPurpose.Name),
                    group = businessquestionItem.ParentId.ToString(),
                    info = GetInfo(businessquestionItem)
                });
            }

            links = new List<link>();
            foreach (var itemRelation in perspectiveRelations)
            {
                var link = new link
                {
                    from = itemRelation.FromItemId.ToString(),
                    to = itemRelation.ToItemId.ToString(),
                    key = itemRelation.Id.ToString()
                };
                // Links are deduplicated by their from and to pair, and the first relation wins:
                // relations 10 and 11 both going 3 to 7 give one link with key "10".
                if (!links.Exists(x => x.from == link.from && x.to == link.to))
                {
                    links.Add(link);
                }
            }

            // These links are checked against the perspective links already added, so a pair that
            // appears in both lists is kept only once.
            foreach (var itemRelation in  enterpriseperspectiveRelations)
            {
                var link = new link
                {
                    from = itemRelation.FromItemId.ToString(),
                    to = itemRelation.ToItemId.ToString(),
                    key = itemRelation.Id.ToString()
                };
                if (!links.Exists(x => x.from == link.from && x.to == link.to))
                {
                    links.Add(link);
                }
            }
        }
    }
}
