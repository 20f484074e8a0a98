/*
 * Reads MetaItemProperty rows together with their MetaItemPropertyWord entries, and a few related
 * lookups, by composing SQL text and running it through either the inherited _db helpers or Dapper
 * on dbCon.Connection. The multi-mapped queries share one pattern: the LEFT JOIN yields one row
 * per word, Dapper splits each row at the MetaItemPropertyId column, and a per-call dictionary
 * keyed by property Id gathers the words onto a single property instance before Distinct removes
 * the repeats. Several queries reuse the column list and joins from GetQuery and then append their
 * own WHERE clause. Most queries leave out rows whose Status matches '%\":4,%'.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository;

public class MetaItemPropertyRepository : AbstractRepository<MetaItemProperty, int>
{
    /// <summary>
    /// Non-null only when the injected database also implements IDatabase; the methods that check
    /// it return an empty MetaItemProperty, an empty EnterprisePerspective or an empty list instead
    /// of querying.
    /// </summary>
    IDatabase dbCon;

    public MetaItemPropertyRepository(IGenericDatabase db) : base(db)
    {
        this.dbCon = db as IDatabase;
    }

    /// <summary>
    /// Returns null when no row matches, but a new empty MetaItemProperty when dbCon is null, so
    /// callers see different results for those two cases.
    /// </summary>
    public MetaItemProperty GetMetaItemProperty(int metaItemPropertyId, int metaItemId = 0)
    {
        if (dbCon != null)
        {
            StringBuilder queryBuilder = GetQuery();
            // GetQuery has no WHERE clause, so this opens one; no Status filter is added on MP
            // here, unlike GetMetaItemPropertiesByMetaItem.
            queryBuilder.Append(" WHERE MP.Id=" + metaItemPropertyId.ToString());
            // The default metaItemId of 0, or any negative value, skips the extra meta item
            // restriction.
            if (metaItemId > 0)
            {
                queryBuilder.Append(" AND MP.MetaItemId=" + metaItemId.ToString());
            }
            var lookup = new Dictionary<int, MetaItemProperty>();
            return dbCon.Connection.Query<MetaItemProperty, MetaItemPropertyWord, MetaItemProperty>(queryBuilder.ToString(),
                  (MP, MPW) =>
                  {
                      if (!lookup.TryGetValue(MP.Id, out MetaItemProperty metaItemPropertyEntry))
                      {
                          lookup.Add(MP.Id, metaItemPropertyEntry = MP);
                      }
                      // A row from the LEFT JOIN with no word carries null columns; it is kept
                      // only if it has a positive WordId or a non-empty ObjectItemId, so
                      // properties without words end up with an empty Words list.
                      if (MPW != null && ((MPW.WordId != null && MPW.WordId > 0) || !string.IsNullOrEmpty(MPW.ObjectItemId)))
                      {
                          metaItemPropertyEntry.Words.Add(MPW);
                      }
                      return metaItemPropertyEntry;
                  },
                 splitOn: "MetaItemPropertyId").Distinct().FirstOrDefault();
        }
        return new MetaItemProperty();
    }

    /// <summary>
    /// Only MP.Id and MP.CategoryId are selected for the property itself, so the other fields of
    /// each returned property stay at their defaults.
    /// </summary>
    public IEnumerable<MetaItemProperty> GetMetaItemPropertiesByMetaItemId(int metaItemId)
    {
        if (dbCon != null)
        {
            StringBuilder queryBuilder = new StringBuilder();

            queryBuilder.Append("select MP.Id, MP.CategoryId, MPW.MetaItemPropertyId, MPW.WordPurpose, MPW.Status, MPW.WordId from MetaItemProperty MP ");
            // Only WordPurpose 1 words are joined, and the Status filter sits in the ON clause so
            // properties without such words still return a row.
            queryBuilder.Append(" Left join MetaItemPropertyWord MPW on MP.Id=MPW.MetaItemPropertyId and MPW.WordPurpose=1 and MPW.Status not like '%\":4,%' ");
            queryBuilder.Append(string.Format(" where MP.Status not like '%\":4,%' and MP.MetaItemId={0}mId", ParameterPrefix));

            var lookup = new Dictionary<int, MetaItemProperty>();
            return dbCon.Connection.Query<MetaItemProperty, MetaItemPropertyWord, MetaItemProperty>(queryBuilder.ToString(),
                  (MP, MPW) =>
                  {
                      if (!lookup.TryGetValue(MP.Id, out MetaItemProperty metaItemPropertyEntry))
                      {
                          lookup.Add(MP.Id, metaItemPropertyEntry = MP);
                      }
                      // A null WordId makes this lifted comparison false, so word-less rows add
                      // nothing; ObjectItemId is not considered here because it is not selected.
                      if (MPW != null && MPW.WordId > 0)
                      {
                          metaItemPropertyEntry.Words.Add(MPW);
                      }
                      return metaItemPropertyEntry;
                  },
                 new { mId = metaItemId }, splitOn: "MetaItemPropertyId").Distinct();
        }
        return new List<MetaItemProperty>();
    }

    public IEnumerable<MetaItemProperty> GetMetaItemPropertiesByMetaItem(IList<int> metaItemIds)
    {
        if (dbCon != null)
        {
            // Returns early because an empty list would otherwise produce "IN ()", which is not
            // valid SQL.
            if (metaItemIds.Count == 0)
            {
                return new List<MetaItemProperty>();
            }
            StringBuilder queryBuilder = GetQuery();
            queryBuilder.Append(" WHERE MP.STATUS NOT LIKE '%\":4,%' ");
            // Ids are joined into a literal list, e.g. [3, 7] gives "MP.MetaItemId IN (3,7)".
            string conditionIds = string.Join(",", metaItemIds.Select(n => n.ToString()).ToArray());
            queryBuilder.Append(" AND MP.MetaItemId IN (" + conditionIds + ")");

            var lookup = new Dictionary<int, MetaItemProperty>();
            return dbCon.Connection.Query<MetaItemProperty, MetaItemPropertyWord, MetaItemProperty>(queryBuilder.ToString(),
                  (MP, MPW) =>
                  {
                      if (!lookup.TryGetValue(MP.Id, out MetaItemProperty metaItemPropertyEntry))
                      {
                          lookup.Add(MP.Id, metaItemPropertyEntry = MP);
                      }
                      if (MPW != null && ((MPW.WordId != null && MPW.WordId > 0) || !string.IsNullOrEmpty(MPW.ObjectItemId)))
                      {
                          metaItemPropertyEntry.Words.Add(MPW);
                      }
                      return metaItemPropertyEntry;
                  },
                  splitOn: "MetaItemPropertyId").Distinct();
        }
        return new List<MetaItemProperty>();
    }

    /// <summary>
    /// Shared SELECT for the multi-mapped property queries: "MP.Id AS MetaItemPropertyId" ends the
    /// property columns and opens the word section used as the split point, so the word columns
    /// must stay after it.
    /// </summary>
    private StringBuilder GetQuery()
    {
        StringBuilder queryBuilder = new StringBuilder();
        queryBuilder.Append("SELECT MP.Id, MP.MetaItemId, MP.Sequence,MP.ValueMetaItemId, MP.ValueType, MP.IsMandatory,MP.CategoryId,I.MetaItemId as CategoryMetaItemId, MP.Status, MP.Id AS MetaItemPropertyId, MPW.Id, MPW.ObjectItemId, MPW.WordId, MPW.WordPurpose, MPW.Status ");
        queryBuilder.Append("FROM MetaItemProperty MP ");
        queryBuilder.Append("LEFT JOIN MetaItemPropertyWord MPW ON MP.Id = MPW.MetaItemPropertyId AND  MPW.STATUS NOT LIKE '%\":4,%' ");
        // The category is an Item row; joining it supplies the category's own MetaItemId as
        // CategoryMetaItemId, left null when the category is missing or filtered out.
        queryBuilder.Append("LEFT JOIN Item I ON MP.CategoryId = I.Id AND  I.STATUS NOT LIKE '%\":4,%' ");
        return queryBuilder;
    }

    /// <summary>
    /// Returns the first perspective row for the meta item, null when none is found, or an empty
    /// EnterprisePerspective when metaItemId is null or dbCon is null.
    /// </summary>
    public EnterprisePerspective GetEnterpriseAndPerspectiveOfMetaItem(int? metaItemId)
    {
        if (dbCon != null && metaItemId != null)
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT EP.HostEnterpriseId, EP.PerspectiveId ");
            queryBuilder.Append("FROM MetaItemEnterprisePerspective MEP ");
            queryBuilder.Append(" LEFT JOIN EnterprisePerspective EP ON MEP.EnterprisePerspectiveId = EP.Id ");
            queryBuilder.Append(" WHERE MEP.STATUS NOT LIKE '%\":4,%' ");
            queryBuilder.Append("  AND MEP.MetaItemId = " + metaItemId.ToString());
            return dbCon.Connection.Query<EnterprisePerspective>(queryBuilder.ToString()).Distinct().FirstOrDefault();
        }
        return new EnterprisePerspective();
    }

    /// <summary>
    /// Finds another property of the same meta item whose WordPurpose 1 word matches the name,
    /// excluding metaItemPropertyId itself, and returns the first such property or null.
    /// </summary>
    public MetaItemProperty GetMetaItemPropertyByName(string metaItemPropertyName, int metaItemPropertyId, int metaItemId)
    {
        StringBuilder queryBuilder = new StringBuilder();
        queryBuilder.Append(" SELECT MP.Id, MP.MetaItemId, MP.Sequence,MP.ValueMetaItemId, MP.ValueType, MP.IsMandatory,MP.CategoryId ");
        queryBuilder.Append(" FROM MetaItemProperty MP ");
        queryBuilder.Append(" LEFT JOIN MetaItemPropertyWord MPW ON MP.Id = MPW.MetaItemPropertyId AND MPW.STATUS NOT LIKE '%\":4,%' AND MPW.WordPurpose = 1");
        queryBuilder.Append(" LEFT JOIN Word W ON MPW.WordId = W.Id  ");
        queryBuilder.Append(" WHERE MP.STATUS NOT LIKE '%\":4,%' ");
        // The name goes through LIKE, so % or _ inside it act as wildcards; when isSql is false
        // the stored value is lower-cased to match the lower-cased parameter, and when it is true
        // W.Value is compared as stored.
        queryBuilder.Append(string.Format(" AND " + (isSql ? "W.Value" : "Lower(W.Value)") + " LIKE {0}metaItemPropertyName ", ParameterPrefix));
        queryBuilder.Append(string.Format(" AND MP.Id <> {0}metaItemPropertyId  AND MP.MetaItemId = {0}metaItemId ", ParameterPrefix));
        var queryParams = new DynamicParameters();
        queryParams.Add("@metaItemPropertyName", metaItemPropertyName.ToLower());
        queryParams.Add("@metaItemPropertyId", metaItemPropertyId);
        queryParams.Add("@metaItemId", metaItemId);
        return _db.GetData<MetaItemProperty>(queryBuilder.ToString(), queryParams).FirstOrDefault();
    }

    public IEnumerable<MetaItemProperty> GetByMetaItemId(int metaItemId)
    {
        StringBuilder query = new StringBuilder("SELECT * FROM MetaItemProperty ");
        query.Append(" WHERE Status NOT LIKE '%\":4,%' ");
        query.Append(" AND MetaItemId = " + metaItemId.ToString());
        return _db.GetWordData<MetaItemProperty>(query.ToString());
    }

    /// <summary>
    /// The inner join keeps only properties having a WordPurpose 4 word with a WordId or an
    /// ObjectItemId, and returns just the MetaItemProperty columns.
    /// </summary>
    public IEnumerable<MetaItemProperty> GetByMetaItemIdWithDefaultValueOnly(int metaItemId)
    {
        StringBuilder query = new StringBuilder("select mp.* from MetaItemProperty mp ");
        // When isSql is true an empty ObjectItemId string does not count; otherwise any non-null
        // ObjectItemId does.
        query.Append(" JOIN MetaItemPropertyWord mpw on mp.Id = mpw.MetaItemPropertyId and mpw.WordPurpose=4 and (mpw.WordId is not null or (mpw.ObjectItemId is not null " + (isSql ? " and mpw.ObjectItemId != '' " : "") + ")) ");
        query.Append(" WHERE mp.Status NOT LIKE '%\":4,%' ");
        query.Append(" AND mp.MetaItemId = " + metaItemId.ToString());
        return _db.GetWordData<MetaItemProperty>(query.ToString());
    }


    /// <summary>
    /// Finds the properties whose ValueMetaItemId points at the given meta item, with their
    /// WordPurpose 1 words; only MP.Id is selected for the property itself.
    /// </summary>
    public IEnumerable<MetaItemProperty> GetByValueMetaItemId(int valueMetaItemId)
    {
        if (dbCon != null)
        {
            StringBuilder queryBuilder = new StringBuilder();

            queryBuilder.Append("select MP.Id, MPW.MetaItemPropertyId, MPW.WordPurpose, MPW.Status, MPW.WordId from MetaItemProperty MP ");
            queryBuilder.Append(" Left join MetaItemPropertyWord MPW on MP.Id=MPW.MetaItemPropertyId and MPW.WordPurpose=1 and MPW.Status not like '%\":4,%' ");
            queryBuilder.Append(string.Format(" where MP.Status not like '%\":4,%' and MP.ValueMetaItemId IS NOT NULL AND MP.ValueMetaItemId={0}mId", ParameterPrefix));

            var lookup = new Dictionary<int, MetaItemProperty>();
            return dbCon.Connection.Query<MetaItemProperty, MetaItemPropertyWord, MetaItemProperty>(queryBuilder.ToString(),
                  (MP, MPW) =>
                  {
                      if (!lookup.TryGetValue(MP.Id, out MetaItemProperty metaItemPropertyEntry))
                      {
                          lookup.Add(MP.Id, metaItemPropertyEntry = MP);
                      }
                      if (MPW != null && MPW.WordId > 0)
                      {
                          metaItemPropertyEntry.Words.Add(MPW);
                      }
                      return metaItemPropertyEntry;
                  },
                 new { mId = valueMetaItemId }, splitOn: "MetaItemPropertyId").Distinct();
        }
        return new List<MetaItemProperty>();
    }

    /// <summary>
    /// Same WordPurpose 4 filter as GetByMetaItemIdWithDefaultValueOnly, narrowed further to one
    /// category.
    /// </summary>
    public IEnumerable<MetaItemProperty> GetByMetaItemIdAndCategoryId(int metaItemId, int categoryId)
    {
        StringBuilder query = new StringBuilder("select mp.* from MetaItemProperty mp ");
        query.Append(" JOIN MetaItemPropertyWord mpw on mp.Id = mpw.MetaItemPropertyId and mpw.WordPurpose=4 and (mpw.WordId is not null or (mpw.ObjectItemId is not null " + (isSql ? " and mpw.ObjectItemId != '' " : "") + ")) ");
        query.Append(" WHERE mp.Status NOT LIKE '%\":4,%' ");
        query.Append(" AND mp.MetaItemId = " + metaItemId.ToString());
        query.Append(" AND mp.CategoryId = " + categoryId.ToString());
        return _db.GetWordData<MetaItemProperty>(query.ToString());
    }

    public IList<MetaItemProperty> GetPropertiesByMetaItemPropertyIds(IList<int> metaItemPropertyIds)
    {
        StringBuilder query = new StringBuilder("select Id,MetaItemId,ValueType,Status from MetaItemProperty ");
        // Dapper expands the array bound to Ids into a parenthesised value list, so no parentheses
        // are written in the SQL text.
        query.Append($"where Id in {ParameterPrefix}Ids");
        var queryParams = new DynamicParameters();
        queryParams.Add("@Ids", metaItemPropertyIds.ToArray());
        // The result is materialised into a list, which only includes Id, MetaItemId, ValueType
        // and Status for each property.
        return _db.GetData<MetaItemProperty>(query.ToString(), queryParams).ToList();
    }
}
