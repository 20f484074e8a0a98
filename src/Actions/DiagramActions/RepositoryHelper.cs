/*
 * Loads meta items, items, relations and properties through a set of repositories, attaching the
 * Word record to each word link with one extra lookup per word. The constructor builds every
 * repository over the same tenant database object, so all calls go to that one database. Items,
 * and the words of a single item, are filtered out when their Status text contains the fragment
 * Status":4, before any words are loaded. SetRelatedItems uses GetItemRelationsByItems to link
 * loaded items to one another in memory.
 */
using TestSyncLibrary.Common.Constants;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.DiagramActions;

/// <summary>
/// A plain holder of lists and settings with no behaviour of its own.
/// </summary>
internal class RowNodeHelper
{
    public IList<Item> rowMetaitems { get; set; }
    public IList<ItemRelation> relationItems { get; set; }
    public IList<Item> colMetaItems { get; set; }
    public IList<ItemRelationPropertyDto> itemRelationProperties { get; set; }
    public string keyId { get; set; }
    public string cellMetaitemName { get; set; }
    public bool isSecond { get; set; }
    public string RowColor { get; set; }
    public string CellColor { get; set; }
}

public class RepositoryHelper
{
    private ItemRepository _itemRepository;
    private ItemRelationRepository _itemRelationRepository;
    private ItemPropertyRepository _itemPropertyRepository;
    private MetaItemRepository _metaItemRepository;
    private MetaItemTypeRepository _metaItemTypeRepository;
    private MetaItemPropertyRepository _metaItemPropertyRepository;
    private WordRepository _wordRepository;

    private ItemPropertyWordRepository _itemPropertyWordRepository;
    /// <summary>
    /// Each repository receives the same tenantDbContext, so they all share one database handle.
    /// </summary>
    public RepositoryHelper(DapperExtensions.Interfaces.IGenericDatabase tenantDbContext) {
        _metaItemRepository = new MetaItemRepository(tenantDbContext);
        _metaItemTypeRepository = new MetaItemTypeRepository(tenantDbContext);
        _metaItemPropertyRepository = new MetaItemPropertyRepository(tenantDbContext);
        _itemRepository = new ItemRepository(tenantDbContext);
        _itemPropertyRepository = new ItemPropertyRepository(tenantDbContext);
        _itemRelationRepository = new ItemRelationRepository(tenantDbContext);
        _itemPropertyWordRepository = new ItemPropertyWordRepository(tenantDbContext);
        _wordRepository = new WordRepository(tenantDbContext);
    }
        

    /// <summary>
    /// Expects an existing id, because the returned meta item's Words are read straight away. Each
    /// word costs one more GetById call.
    /// </summary>
    public MetaItem GetMetaItem(int metaItemId)
    {
        MetaItem metaItem = _metaItemRepository.GetById(metaItemId);
        foreach (var metaItemWord in metaItem.Words)
            metaItemWord.Word = _wordRepository.GetById(metaItemWord.WordId);
            
        return metaItem;
    }

    public MetaItem GetMetaItem(string name, int parentId)
    {
        return _metaItemRepository.GetMetaItemByName(name, parentId).FirstOrDefault();
    }

    public List<MetaItemProperty> GetMetaItemProperties(int metaItemId) {
        var result = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItemId(metaItemId).ToList();
        foreach (var prop in result) {
            foreach (var metaItemWord in prop.Words)
                metaItemWord.Word = _wordRepository.GetById(metaItemWord.WordId.Value);
        }

        return result;
    }

    public MetaItemType GetMetaItemType(int metaItemTypeId) {
        return _metaItemTypeRepository.GetById(metaItemTypeId);
    }

    public Item GetItem(int itemId)
    {
        Item result = null;

        // An id of 0 or below returns null without querying. A positive id is expected to exist,
        // because result.Words is read straight away.
        if(itemId > 0)
        {
            result = _itemRepository.GetItem(itemId, false, false, false);
            // Words are filtered before the Word lookups, so excluded words cost no query and are
            // dropped from the returned item.
            result.Words = result.Words
                .Where(obj => !obj.Status.Contains("Status\":4"))
                .ToList();

            foreach (var itemWord in result.Words)
                itemWord.Word = _wordRepository.GetById(itemWord.WordId);
        }

        return result;
    }
    public List<Item> GetItems(int metaItemId) {

        // This is a deferred query: the foreach enumerates it and ToList enumerates it again. The
        // Word values filled in the loop appear in the returned list only if the underlying
        // sequence yields the same Item objects both times.
        var result = _itemRepository.GetItemsByMetaItem(metaItemId).Where(x => !x.Status.Contains("Status\":4"));
        
        foreach (var item in result)
        {
            foreach (var word in item.Words)
                word.Word = _wordRepository.GetById(word.WordId);
        }

        return result.ToList();
    }

    public List<Item> GetItems(int metaItemId, int parentId) {

        var result = _itemRepository.GetItemsByMetaItemAndParentItem(metaItemId, parentId).Where(x => !x.Status.Contains("Status\":4"));

        if(result != null)
        {
            // Ordering by Sequence is applied before the loop, so the returned list follows
            // Sequence order.
            result = result.OrderBy(x => x.Sequence);
            foreach (var item in result)
            {
                foreach (var word in item.Words)
                    word.Word = _wordRepository.GetById(word.WordId);
            }
        }

        return result.ToList();
    }

    public List<ItemRelation> GetItemRelationsByItems(IEnumerable<int> fromIDs, IEnumerable<int> toIDs)
    {
        var result = new List<ItemRelation>();

        // If either id list is empty, the method returns an empty list without a query. Count()
        // enumerates each sequence, so projections passed in are evaluated more than once.
        if(toIDs.Count() > 0 && fromIDs.Count() > 0) {
            result = _itemRelationRepository.GetItemRelationsByItems(fromIDs.ToList(), toIDs.ToList()).ToList();
        }

        return result;
    }
    /// <summary>
    /// Replaces each item's RelatedItems with the items of relatedItems found at the other end of
    /// any relation touching it, then returns the same list. Example: for item 5, relation 5→9 adds
    /// item 9 if 9 is in relatedItems, while relation 3→5 adds nothing when 3 is absent.
    /// </summary>
    public List<Item> SetRelatedItems(List<Item> items, List<Item> relatedItems)
    {
        var itemRelations = GetItemRelationsByItems(items.Select(x => x.Id), relatedItems.Select(x => x.Id));

        foreach (var item in items)
        {
            item.RelatedItems = new List<Item>();
            foreach (var itemRelation in itemRelations.Where(x => x.FromItemId == item.Id || x.ToItemId == item.Id))
            {
                Item itemToAdd = null;
                if (itemRelation.FromItemId == item.Id)
                {
                    itemToAdd = relatedItems.FirstOrDefault(x => x.Id == itemRelation.ToItemId);
                }
                else if (itemRelation.ToItemId == item.Id)
                {
                    itemToAdd = relatedItems.FirstOrDefault(x => x.Id == itemRelation.FromItemId);
                }
                if (itemToAdd != null)
                {
                    item.RelatedItems.Add(itemToAdd);
                }
            }
        }

        return items;
    }
    public List<ItemRelation> GetItemRelations(int[] metaItemIds, int? parentId = null) {

        // A null parentId is passed straight to the repository, which decides how it filters.
        var result = _itemRelationRepository.GetItemRelationsByParentAndMetaItem(parentId, metaItemIds);
        return result.ToList();            
    }
    
    public List<ItemRelation> GetItemRelationsByFromItemIdAndToItemId(int fromId, int ToId) {

        return _itemRelationRepository.GetItemRelationsByFromItemIdAndToItemId(fromId, ToId).ToList();
    }

    public List<ItemProperty> GetItemProperties(List<int> itemIds) {
        var properties = _itemPropertyRepository.GetPropertiesByItemIds(itemIds).ToList();

        foreach (var property in properties)
        {
            // One repository call per property, so loading N properties makes N+1 queries.
            property.Words = _itemPropertyWordRepository.GetByItemPropertyId_WithWord(property.Id).ToList();

        }
        return properties;
    }
}
