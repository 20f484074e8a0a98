/*
 * Reads ItemMetaitemRelation rows, each linking an item to a meta item, by building SQL text in
 * StringBuilders and running it either through the inherited _db helpers or directly through
 * Dapper on dbCon.Connection. Most queries drop rows whose Status matches the NOT LIKE pattern
 * '%\":4,%', and apply the same pattern to joined tables inside their ON clauses.
 * PrepareItemMetaitemRelationBaseQuery and ExecuteItemMetaitemRelationsQuery work as a pair: the
 * first builds a joined SELECT ending in an open WHERE clause that callers extend with AND
 * conditions, and the second folds the flat joined rows back into relations carrying their Item,
 * MetaItem and word lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;


namespace TestSyncLibrary.Repository;

/// <summary>
/// Int-keyed repository over ItemMetaitemRelation; _db, isSql and ParameterPrefix are not declared
/// here and come from the generic base.
/// </summary>
public class ItemMetaitemRelationRepository : AbstractRepository<ItemMetaitemRelation, int>
{
    /// <summary>
    /// Holds the constructor's database only when it also implements IDatabase, and null otherwise;
    /// the methods that test it return an empty list instead of querying.
    /// </summary>
    IDatabase dbCon;
    public ItemMetaitemRelationRepository(IGenericDatabase db) : base(db)
    {
        this.dbCon = db as IDatabase;
    }
    public IEnumerable<ItemMetaitemRelation> GetAllRelationByMetaItemId(int metaItemId)
    {
        StringBuilder queryBuilder = new StringBuilder();

        queryBuilder.Append("select Id,ItemId,MetaItemId,MetaitemPropertyId,IsExportId,DependentId,DependentPath,UseParentConfiguration,Status from ItemMetaitemRelation ");
        // Unlike GetAllRelationsByMetaItemId further down, this variant filters out rows matching
        // the Status pattern.
        queryBuilder.Append("where Status NOT LIKE '%\":4,%' and MetaItemId = " + metaItemId.ToString());

        return _db.GetWordData<ItemMetaitemRelation>(queryBuilder.ToString());
    }
    public IEnumerable<ItemMetaitemRelation> GetRelationsByItemId(int itemId)
    {
        if (dbCon != null)
        {
            StringBuilder queryBuilder = PrepareItemMetaitemRelationBaseQuery();
            // The base query already ends in "WHERE ... " with a trailing space, so the extra
            // condition can start directly with AND.
            queryBuilder.Append("AND IMR.ItemId = " + itemId.ToString());

            return ExecuteItemMetaitemRelationsQuery(queryBuilder);
        }
        return new List<ItemMetaitemRelation>();
    }
    public IEnumerable<ItemMetaitemRelation> GetRelationsByMetaItemId(int metaItemId)
    {
        if (dbCon != null)
        {
            StringBuilder queryBuilder = PrepareItemMetaitemRelationBaseQuery();
            queryBuilder.Append("AND IMR.MetaItemId = " + metaItemId.ToString());

            return ExecuteItemMetaitemRelationsQuery(queryBuilder);
        }
        return new List<ItemMetaitemRelation>();
    }

    /// <summary>
    /// This method does not test dbCon, so it needs the constructor's database to implement
    /// IDatabase before ExecuteItemMetaitemRelationsQuery dereferences dbCon.Connection.
    /// </summary>
    public IEnumerable<ItemMetaitemRelation> GetRelationsByItemAndMetaitem(int itemId, int metaItemId)
    {
        StringBuilder queryBuilder = PrepareItemMetaitemRelationBaseQuery();
        queryBuilder.Append(" AND IMR.ItemId = " + itemId.ToString() + " AND IMR.MetaItemId = " + metaItemId.ToString());

        return ExecuteItemMetaitemRelationsQuery(queryBuilder);
    }

    /// <summary>
    /// Returns an unfinished query whose column order defines the multi-map split points: relation
    /// columns first, then an Item section opened by "I.Id AS Item", an ItemWord section opened by
    /// IW.ItemId, a MetaItem section opened by "MI.Id AS MetaItem", and a MetaItemWord section
    /// opened by MIW.MetaItemId.
    /// </summary>
    private StringBuilder PrepareItemMetaitemRelationBaseQuery()
    {
        StringBuilder queryBuilder = new StringBuilder();

        queryBuilder.Append("SELECT IMR.Id, IMR.ItemId, IMR.MetaItemId, IMR.MetaitemPropertyId, IMR.IsExportId, IMR.DependentId, IMR.DependentPath, IMR.UseParentConfiguration, IMR.Status ");
        queryBuilder.Append(", I.Id AS Item, I.Id,I.IsHistoric,I.MetaItemId,I.ParentId,I.Sequence,I.Status,I.Style AS Style,I.Name, IW.ItemId,IW.Id,IW.WordId,IW.WordPurpose,IW.Status ");
        queryBuilder.Append(", MI.Id AS MetaItem, MI.Id, MI.Type, MI.ParentId, MI.ClonedMetaItemId, MIW.WordId, MI.Style, MI.Status, MIW.MetaItemId, MIW.Id, MIW.WordId, MIW.WordPurpose,MIW.Status ");

        queryBuilder.Append("FROM ItemMetaitemRelation IMR ");
        queryBuilder.Append("LEFT JOIN Item I ON I.id = IMR.ItemId ");
        // The Status filter sits in the ON clause rather than the WHERE clause, so an item with no
        // matching words still yields a row with null word columns.
        queryBuilder.Append("LEFT JOIN ItemWord IW on IW.ItemId = I.Id and IW.Status NOT LIKE '%\":4,%' ");
        queryBuilder.Append("LEFT JOIN MetaItem MI ON MI.id = IMR.MetaItemId ");
        // Only meta item words with WordPurpose 1 are joined, so each MetaItem ends up with just
        // those words.
        queryBuilder.Append("LEFT JOIN MetaItemWord MIW ON MI.Id=MIW.MetaItemId AND MIW.Status NOT LIKE '%\":4,%' And MIW.WordPurpose=1  ");
        queryBuilder.Append("WHERE IMR.Status NOT LIKE '%\":4,%' ");

        return queryBuilder;
    }

    /// <summary>
    /// One relation with several item words and meta item words arrives as several rows, one per
    /// word combination; the lookup keeps a single instance per relation Id so every row adds to
    /// the same object.
    /// </summary>
    private IEnumerable<ItemMetaitemRelation> ExecuteItemMetaitemRelationsQuery(StringBuilder query)
    {

        var lookup = new Dictionary<int, ItemMetaitemRelation>();
        return dbCon.Connection.Query<ItemMetaitemRelation, Item, ItemWord, MetaItem, MetaItemWord, ItemMetaitemRelation>(query.ToString(),
            (IMR, I, IW, MI, MIW) =>
            {
                // The first row for an Id becomes the cached entry and gets its Item and MetaItem
                // attached; later rows for that Id reuse it and only contribute words.
                if (!lookup.TryGetValue(IMR.Id, out ItemMetaitemRelation itemMetaitemRelationEntry))
                {
                    lookup.Add(IMR.Id, itemMetaitemRelationEntry = IMR);
                    itemMetaitemRelationEntry.Item = I;
                    itemMetaitemRelationEntry.MetaItem = MI;
                }
                // Words are deduplicated by Id, because the join repeats each item word once per
                // meta item word; the ?. comparison also matches a null word against an existing
                // null entry.
                if (itemMetaitemRelationEntry.Item != null && !itemMetaitemRelationEntry.Item.Words.Any(w => w?.Id == IW?.Id))
                    itemMetaitemRelationEntry.Item.Words.Add(IW);

                if (!itemMetaitemRelationEntry.MetaItem.Words.Any(w => w?.Id == MIW?.Id))
                    itemMetaitemRelationEntry.MetaItem.Words.Add(MIW);

                return itemMetaitemRelationEntry;
            }, splitOn: "Item,ItemId,MetaItem,MetaItemId").Distinct();
    }




    /// <summary>
    /// Looks up the item with the given name under the meta item webMethodGroupId and returns the
    /// MetaitemId of its first relation, or 0 when no relation row comes back.
    /// </summary>
    public int GetRelatedMetaItemFromItem(int webMethodGroupId, string itemName)
    {
        StringBuilder queryBuilder = new StringBuilder();

        queryBuilder.Append("select * from ItemMetaitemRelation Where Status not like '%\":4,%' and ItemId = (SELECT  I.Id FROM Item I  ");
        queryBuilder.Append("LEFT JOIN ItemWord IWN on I.Id=IWN.ItemId and IWN.WordPurpose=1 and IWN.Status not like '%\":4,%' ");
        queryBuilder.Append("LEFT JOIN Word W ON IWN.WordId = W.Id ");
        // The name is lower-cased and each single quote doubled before being embedded, e.g. "It's"
        // becomes 'it''s'; when isSql is false the stored value is lower-cased too, while when it
        // is true W.Value is compared as stored.
        queryBuilder.Append("WHERE I.MetaItemId = " + webMethodGroupId.ToString() + " and " + (isSql ? "W.Value" : "lower(W.Value)") + " = '" + itemName.ToLower().Replace("'", "''") + "' and I.Status not like '%\":4,%') ");

        var firstOrDefaultOutput = _db.GetWordData<ItemMetaitemRelation>(queryBuilder.ToString()).FirstOrDefault();

        if (firstOrDefaultOutput != null)
        {
            return firstOrDefaultOutput.MetaitemId.Value;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// From one relation Id, finds the relations that attach the same item to any clone of that
    /// relation's meta item (a MetaItem whose ClonedMetaItemId points at it).
    /// </summary>
    public IEnumerable<ItemMetaitemRelation> GetRelationForCloneMetaItemFromRelation(int originalPropertyId)
    {
        StringBuilder queryBuilder = new StringBuilder();

        queryBuilder.Append("select imrclone.* from ItemMetaitemRelation imr ");
        queryBuilder.Append(" LEFT JOIN MetaItem mi on mi.Id = imr.MetaItemId and mi.STATUS NOT LIKE '%\":4,%' ");
        queryBuilder.Append(" LEFT JOIN MetaItem miclone on miclone.ClonedMetaItemId = mi.Id and miclone.STATUS NOT LIKE '%\":4,%'");
        // This is an inner join, so only clone meta items that already have a relation for the
        // same ItemId produce rows; an original without such clones returns nothing.
        queryBuilder.Append(" JOIN ItemMetaitemRelation imrclone on imrclone.MetaItemId = miclone.Id and imrclone.ItemId = imr.ItemId and imrclone.STATUS NOT LIKE '%\":4,%' ");
        queryBuilder.Append(" where imr.Status not like '%\":4,%'");
        queryBuilder.Append(string.Format(" AND imr.Id = {0}RId", ParameterPrefix));
        var queryParams = new DynamicParameters(new
        {
            RId = originalPropertyId
        });
        return _db.GetData<ItemMetaitemRelation>(queryBuilder.ToString(), queryParams);
    }   
    /// <summary>
    /// Returns every live relation attached to any clone of the given meta item, regardless of
    /// item.
    /// </summary>
    public IEnumerable<ItemMetaitemRelation> GetRelationForCloneMetaItemFromMetaItem(int originalMetaItemId)
    {
        StringBuilder queryBuilder = new StringBuilder();

        queryBuilder.Append("select imrclone.* from MetaItem mi ");
        queryBuilder.Append(" LEFT JOIN MetaItem miclone on miclone.ClonedMetaItemId = mi.Id and miclone.STATUS NOT LIKE '%\":4,%'");
        // Both joins here are LEFT joins, so an existing meta item without clones still yields one
        // row, in which all imrclone columns are null.
        queryBuilder.Append(" LEFT JOIN ItemMetaitemRelation imrclone on imrclone.MetaItemId = miclone.Id  and imrclone.STATUS NOT LIKE '%\":4,%' ");
        queryBuilder.Append(" where mi.Status not like '%\":4,%'");
        queryBuilder.Append(string.Format(" AND mi.Id = {0}RId", ParameterPrefix));
        var queryParams = new DynamicParameters(new
        {
            RId = originalMetaItemId
        });
        return _db.GetData<ItemMetaitemRelation>(queryBuilder.ToString(), queryParams);
    }


    /// <summary>
    /// Same lookup as GetRelatedMetaItemFromItem, but returns all matching relation rows instead of
    /// one meta item id.
    /// </summary>
    public IEnumerable<ItemMetaitemRelation> GetRelatedMetaItemsFromItem(int webMethodGroupId, string itemName)
    {
        StringBuilder queryBuilder = new StringBuilder();

        queryBuilder.Append("select * from ItemMetaitemRelation Where Status not like '%\":4,%' and ItemId = (SELECT  I.Id FROM Item I  ");
        queryBuilder.Append("LEFT JOIN ItemWord IWN on I.Id=IWN.ItemId and IWN.WordPurpose=1 and IWN.Status not like '%\":4,%' ");
        queryBuilder.Append("LEFT JOIN Word W ON IWN.WordId = W.Id ");
        queryBuilder.Append("WHERE I.MetaItemId = " + webMethodGroupId.ToString() + " and " + (isSql ? "W.Value" : "lower(W.Value)") + " = '" + itemName.ToLower().Replace("'", "''") + "' and I.Status not like '%\":4,%') ");


        return _db.GetWordData<ItemMetaitemRelation>(queryBuilder.ToString());

    }

    /// <summary>
    /// No Status filter is applied here, so rows matching the '%\":4,%' pattern are returned as
    /// well.
    /// </summary>
    public IEnumerable<ItemMetaitemRelation> GetAllRelationsByItemId(int itemId)
    {
        StringBuilder queryBuilder = new StringBuilder();

        queryBuilder.Append("select Id, ItemId, MetaItemId, MetaitemPropertyId, IsExportId, DependentId, DependentPath, UseParentConfiguration,Status from ItemMetaitemRelation ");
        queryBuilder.Append(" WHERE ItemId = " + itemId.ToString());
        return _db.GetWordData<ItemMetaitemRelation>(queryBuilder.ToString());
    }

    /// <summary>
    /// Like GetAllRelationsByItemId, this returns rows in every Status, unlike
    /// GetAllRelationByMetaItemId.
    /// </summary>
    public IEnumerable<ItemMetaitemRelation> GetAllRelationsByMetaItemId(int metaItemId)
    {
        StringBuilder queryBuilder = new StringBuilder();

        queryBuilder.Append("select Id, ItemId, MetaItemId, MetaitemPropertyId, IsExportId, DependentId, DependentPath, UseParentConfiguration,Status from ItemMetaitemRelation ");
        queryBuilder.Append(" WHERE MetaItemId = " + metaItemId.ToString());
        return _db.GetWordData<ItemMetaitemRelation>(queryBuilder.ToString());
    }
}
