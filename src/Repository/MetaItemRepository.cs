/*
 * Reads meta items and their related words, child items, perspectives and enterprises from the
 * database, and each public method builds one SQL string and runs it. Flat results go through the
 * base repository's _db helpers. Nested results go straight through Dapper on dbCon's connection:
 * a per-call dictionary keyed by meta item Id keeps the first instance seen, each row's child
 * objects are attached to it, and Distinct then collapses the repeated references. Most queries
 * skip rows whose Status text matches the pattern '%\":4,%'. ParameterPrefix and isSql, inherited
 * from the base class, decide the parameter marker and whether text columns are wrapped in
 * lower().
 */
using System.Collections.Generic;
using System.Text;
using Dapper;
using System.Linq;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Repository for MetaItem rows keyed by int; _db, ParameterPrefix and isSql come from
    /// AbstractRepository.
    /// </summary>
    public class MetaItemRepository : AbstractRepository<MetaItem, int>
    {
        /// <summary>
        /// Set only when the constructor's database also implements IDatabase, which exposes the
        /// raw Connection needed for Dapper multi-mapping; the methods that test it return null
        /// when it is null.
        /// </summary>
        private IDatabase? dbCon;
        public MetaItemRepository(IGenericDatabase db) : base(db)
        {
            // The as cast yields null instead of throwing when db does not implement IDatabase.
            this.dbCon = db as IDatabase;
        }

        /// <summary>
        /// Loads meta items with their words and child Item rows attached. lstMetaItemId applies
        /// only when isGetById is true and the list is non-empty, bFirstLevelChild keeps only rows
        /// with ParentId 0, and enterpriseId above zero keeps only rows whose linked
        /// EnterprisePerspective has that host. Returns null when dbCon is null.
        /// </summary>
        public IEnumerable<MetaItem> GetMetaItemsWithItemsCount(List<int> lstMetaItemId, bool isGetById, bool bFirstLevelChild, int enterpriseId = 0)
        {
            if (dbCon != null)
            {
                int[]? metaItemIds = null;
                // Column order matters: MetaItem columns come first, then MIW.MetaItemId, WordId
                // and WordPurpose, then I.Id aliased as ChildItemId. The splitOn markers cut each
                // row at those names, so a column added to one object must stay inside its group.
                var query = new StringBuilder("select MI.Id,MI.Type,MI.ParentId,MI.SortType,MI.ClonedMetaItemId,MIW.WordId, MI.Status,MI.Style, EP.HostEnterpriseId, EP.PerspectiveId,MIW.MetaItemId,MIW.WordId,MIW.WordPurpose,I.Id as ChildItemId from MetaItem MI ");
                // The Status tests sit in each ON clause, so excluded word, link or item rows
                // become nulls rather than removing the meta item; only the WHERE test on
                // EP.HostEnterpriseId can drop meta items that have no link.
                query.Append("left join MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.Status not like '%\":4,%' ");
                query.Append("left join MetaItemEnterprisePerspective MEP on MEP.MetaItemId = MI.Id and MEP.Status not like '%\":4,%' ");
                query.Append("left join EnterprisePerspective EP on MEP.EnterprisePerspectiveId = EP.Id ");
                query.Append("left join Item I on I.MetaItemId = MI.Id and I.Status not like '%\":4,%' ");
                // The WHERE clause is built from the flags. First-level adds the ParentId = 0
                // test. The id list then either extends that clause with "and" or opens its own
                // clause. When no ids are used and first-level is off, a clause opens with only the
                // status and enterprise tests.
                if (bFirstLevelChild)
                {
                    query.Append($"where MI.Status not like '%\":4,%' and MI.ParentId = 0 {(enterpriseId > 0 ? $"and EP.HostEnterpriseId={ParameterPrefix}EId " : "")}");
                }
                // Example: bFirstLevelChild false, isGetById true, ids [3,5] and enterpriseId 7
                // give "where MI.Status not like … and  EP.HostEnterpriseId={prefix}EId and MI.Id
                // in {prefix}ids". With isGetById true but an empty list, the else-if branch runs
                // instead and no id filter is applied.
                if (isGetById && lstMetaItemId != null && lstMetaItemId.Count > 0)
                {
                    if (bFirstLevelChild)
                    {
                        query.Append("and ");
                    }
                    else
                    {
                        query.Append($"where MI.Status not like '%\":4,%' and {(enterpriseId > 0 ? $" EP.HostEnterpriseId={ParameterPrefix}EId and " : "")}");
                    }
                    query.Append($"MI.Id in {ParameterPrefix}ids");
                    // Dapper expands an enumerable parameter used with IN into one parameter per
                    // element; the array stays null whenever the SQL has no id filter.
                    metaItemIds = lstMetaItemId.ToArray();
                }
                else if (!bFirstLevelChild)
                {
                    query.Append($"where MI.Status not like '%\":4,%' {(enterpriseId > 0 ? $" and EP.HostEnterpriseId={ParameterPrefix}EId " : "")}");
                }
                // Created per call and captured by the map lambda. Dapper's default buffered query
                // runs the lambda for every row before returning, so all rows are merged before
                // the caller enumerates.
                var lookup = new Dictionary<int, MetaItem>();
                return dbCon.Connection.Query<MetaItem, MetaItemWord, Item, MetaItem>(query.ToString(), (metaitem, word, item) =>
                {
                    // The first row for an Id stores its MetaItem; later rows with the same Id
                    // discard their own MetaItem and attach their children to the stored one.
                    if (!lookup.TryGetValue(metaitem.Id, out var curObj))
                    {
                        lookup.Add(metaitem.Id, metaitem);
                        curObj = metaitem;
                    }

                    // With no matching word the left join gives a null object or a WordId of 0.
                    // Both are skipped, so a meta item without words ends up with an empty Words
                    // list.
                    if (word != null && word.WordId > 0)
                    {
                        curObj.Words.Add(word);
                    }

                    // Same guard for items: a meta item without child items keeps an empty Items
                    // list.
                    if (item != null && item.ChildItemId > 0)
                    {
                        curObj.Items.Add(item);
                    }

                    return curObj;
                },
                    new { ids = metaItemIds, EId = enterpriseId },
                    splitOn: "MetaItemId,ChildItemId").Distinct();
            }
            // Reached only when dbCon is null, so callers get null rather than an empty sequence.
            return null;
        }

        /// <summary>
        /// Uses the same filter arguments and WHERE construction as GetMetaItemsWithItemsCount but
        /// has no Item join, so only Words is filled on each meta item.
        /// </summary>
        public IEnumerable<MetaItem> GetMetaItems(List<int> lstMetaItemId, bool isGetById, bool bFirstLevelChild, int enterpriseId = 0)
        {
            if (dbCon != null)
            {
                int[]? metaItemIds = null;
                var query = new StringBuilder("select MI.Id,MI.Type,MI.ParentId,MI.SortType,MI.ClonedMetaItemId,MIW.WordId, MI.Status,MI.Style, EP.HostEnterpriseId, EP.PerspectiveId,MIW.MetaItemId,MIW.WordId,MIW.WordPurpose from MetaItem MI ");
                query.Append("left join MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.Status not like '%\":4,%' ");
                query.Append("left join MetaItemEnterprisePerspective MEP on MEP.MetaItemId = MI.Id and MEP.Status not like '%\":4,%' ");
                query.Append("left join EnterprisePerspective EP on MEP.EnterprisePerspectiveId = EP.Id ");
                // Example: bFirstLevelChild true, isGetById true, ids [2] and enterpriseId 0
                // append "where … and MI.ParentId = 0 " and then "and MI.Id in {prefix}ids".
                if (bFirstLevelChild)
                {
                    query.Append($"where MI.Status not like '%\":4,%' and MI.ParentId = 0 {(enterpriseId > 0 ? $"and EP.HostEnterpriseId={ParameterPrefix}EId " : "")}");
                }
                if (isGetById && lstMetaItemId != null && lstMetaItemId.Count > 0)
                {
                    if (bFirstLevelChild)
                    {
                        query.Append("and ");
                    }
                    else
                    {
                        query.Append($"where MI.Status not like '%\":4,%' and {(enterpriseId > 0 ? $" EP.HostEnterpriseId={ParameterPrefix}EId and " : "")}");
                    }
                    query.Append($"MI.Id in {ParameterPrefix}ids");
                    metaItemIds = lstMetaItemId.ToArray();
                }
                else if (!bFirstLevelChild)
                {
                    query.Append($"where MI.Status not like '%\":4,%' {(enterpriseId > 0 ? $" and EP.HostEnterpriseId={ParameterPrefix}EId " : "")}");
                }
                var lookup = new Dictionary<int, MetaItem>();
                // The single split on MetaItemId maps everything before MIW.MetaItemId to the
                // MetaItem and the rest to the MetaItemWord.
                return dbCon.Connection.Query<MetaItem, MetaItemWord, MetaItem>(query.ToString(), (metaitem, word) =>
                  {
                      if (!lookup.TryGetValue(metaitem.Id, out var curObj))
                      {
                          lookup.Add(metaitem.Id, metaitem);
                          curObj = metaitem;
                      }

                      if (word != null && word.WordId > 0)
                      {
                          curObj.Words.Add(word);
                      }

                      return curObj;
                  },
                  new { ids = metaItemIds, EId = enterpriseId },
                  splitOn: "MetaItemId").Distinct();
            }
            return null;
        }
        
        /// <summary>
        /// Lists top-level meta items that have more than one link row passing the Status filter.
        /// Each such link gives one result row, and the meta item, perspective and enterprise names
        /// are read from their WordPurpose 1 words.
        /// </summary>
        public IEnumerable<MetaItemPerspectiveEnterprise> GetAllClonedMetaItemsOfEnterprises()
        {
            var query = new StringBuilder("select MEP.Id,Mi.Id MetaItemId, W2.Value MetaItemName, P.Id PerspectiveId, W.Value PerspectiveName, E.Id EnterpriseId, W1.Value EnterpriseName from MetaItemEnterprisePerspective MEP ");
            query.Append("inner join EnterprisePerspective EP on MEP.EnterprisePerspectiveId=EP.Id ");
            query.Append("inner join Perspective P on P.Id=EP.PerspectiveId and P.Status not like '%\":4,%' ");
            query.Append("inner join PerspectiveWord PW on p.Id=PW.PerspectiveId and PW.WordPurpose=1 and PW.Status not like '%\":4,%' ");
            query.Append("inner join Word W on PW.WordId=W.Id ");
            query.Append("inner join Enterprise E on E.Id=EP.HostEnterpriseId and E.Status not like '%\":4,%' ");
            query.Append("inner join EnterpriseWord EW on E.Id=EW.EnterpriseId and EW.WordPurpose=1 and EW.Status not like '%\":4,%' ");
            query.Append("inner join Word W1 on EW.WordId=W1.Id ");
            query.Append("inner join MetaItem MI on MI.Id=MEP.MetaItemId and MI.Status not like '%\":4,%' ");
            // A cloned meta item reads its name word from the meta item it was cloned from; any
            // other meta item reads from its own words. Because these are inner joins, a link row
            // is dropped when the perspective, enterprise or meta item has no matching purpose-1
            // word.
            query.Append("inner JOIN MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
            query.Append("inner join Word W2 on MIW.WordId=W2.Id ");
            // The subquery counts link rows per meta item that pass the Status filter. Example:
            // links 8 and 9 both pointing at meta item 5 give a count of 2, so meta item 5
            // qualifies.
            query.Append("where MEP.Status not like '%\":4,%' and Mi.ParentId=0 and MI.Id in (select metaitemid from MetaItemEnterprisePerspective ");
            query.Append("where Status not like '%\":4,%' ");
            query.Append("group by metaitemid having count(id) > 1) ");
            // Parameters are null because the SQL has no placeholders.
            return _db.GetData<MetaItemPerspectiveEnterprise>(query.ToString(), null);
        }

        /// <summary>
        /// Returns the direct children of parentMetaItemId with their words attached, merged
        /// through the dictionary and Distinct; null when dbCon is null. Passing 0 returns the
        /// top-level meta items, which have ParentId 0.
        /// </summary>
        public IEnumerable<MetaItem> GetChildMetaItems(int parentMetaItemId)
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("select MI.Id,MI.Type,MI.ParentId,MI.SortType,MI.ClonedMetaItemId,MIW.WordId, MI.Status,MI.Style, EP.HostEnterpriseId, EP.PerspectiveId,MIW.MetaItemId,MIW.WordId,MIW.WordPurpose from MetaItem MI ");
                query.Append("left join MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.Status not like '%\":4,%' ");
                query.Append("left join MetaItemEnterprisePerspective MEP on MEP.MetaItemId = MI.Id and MEP.Status not like '%\":4,%' ");
                query.Append("left join EnterprisePerspective EP on MEP.EnterprisePerspectiveId = EP.Id ");
                query.Append($"where MI.Status not like '%\":4,%' and MI.ParentId = {ParameterPrefix}ParentId");
                var lookup = new Dictionary<int, MetaItem>();
                return dbCon.Connection.Query<MetaItem, MetaItemWord, MetaItem>(query.ToString(), (metaitem, word) =>
                {
                    if (!lookup.TryGetValue(metaitem.Id, out var curObj))
                    {
                        lookup.Add(metaitem.Id, metaitem);
                        curObj = metaitem;
                    }

                    if (word != null && word.WordId > 0)
                    {
                        curObj.Words.Add(word);
                    }

                    return curObj;
                }, new { ParentId = parentMetaItemId }, splitOn: "MetaItemId").Distinct();
            }
            return null;
        }

        /// <summary>
        /// Lighter variant: returns direct children with only the six selected MetaItem columns and
        /// no words, as flat rows through _db.GetData, so it does not depend on dbCon.
        /// </summary>
        public IEnumerable<MetaItem> GetChildMetaItemsByMetaItemId(int parentMetaItemId)
        {
            var query = new StringBuilder("select MI.Id,MI.Type,MI.ParentId,MI.SortType,MI.ClonedMetaItemId, MI.Status from MetaItem MI ");
            query.Append($"where MI.Status not like '%\":4,%' and MI.ParentId = {ParameterPrefix}ParentId");
            DynamicParameters dbArgs = new DynamicParameters();
            dbArgs.AddDynamicParams(new { ParentId = parentMetaItemId });
            return _db.GetData<MetaItem>(query.ToString(), dbArgs);
        }

        /// <summary>
        /// Loads meta items by Id with name words, perspective words and enterprise words attached.
        /// A null ids list throws from Distinct before any SQL is built.
        /// </summary>
        public IEnumerable<MetaItem> GetMetaItemsByIds(List<int> ids)
        {
            // Duplicates are removed so the IN list carries each id once; for example, [4,4,9]
            // becomes [4,9].
            ids = ids.Distinct().ToList();

            // MI.Id is selected again as MetaItemId and EP.HostEnterpriseId again as EnterpriseId
            // so that these aliases can serve as split markers. Each child object then receives
            // its key column plus the WordId that follows it.
            var query = new StringBuilder("select MI.Id, MI.Type, MI.Style,MI.ParentId,MI.SortType, MI.ClonedMetaItemId, MI.Status,EP.HostEnterpriseId,MI.Id as MetaItemId,MIW.WordId,MIW.WordPurpose, EP.PerspectiveId,PW.WordId, EP.HostEnterpriseId as EnterpriseId,EW.WordId  from MetaItem MI ");
            // Purpose-1 words come from the clone source whenever ClonedMetaItemId is set, so a
            // clone carries its source's name.
            query.Append(" LEFT JOIN MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN MetaItemEnterprisePerspective MEP ON MEP.MetaItemId = MI.Id and MEP.Status NOT LIKE '%\":4,%' ");
            query.Append(" LEFT JOIN EnterprisePerspective EP ON MEP.EnterprisePerspectiveId = EP.Id ");
            query.Append(" LEFT JOIN Perspective P ON EP.PerspectiveId=P.Id and P.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN PerspectiveWord PW ON P.Id=PW.PerspectiveId and PW.WordPurpose=1 and PW.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN Enterprise E ON EP.HostEnterpriseId=E.Id and E.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN EnterpriseWord EW ON E.Id=EW.EnterpriseId and EW.WordPurpose=1 and EW.Status not like '%\":4,%' ");

            query.Append(" where MI.Status not like '%\":4,%' ");
            query.Append($" and MI.Id IN {ParameterPrefix}ids ");

            var lookup = new Dictionary<int, MetaItem>();
            return dbCon.Connection.Query<MetaItem, MetaItemWord, PerspectiveWord, EnterpriseWord, MetaItem>(query.ToString(),
                (metaitem, word, perspectiveWord, enterpriseWord) =>
                {
                    if (!lookup.TryGetValue(metaitem.Id, out var curObj))
                    {
                        lookup.Add(metaitem.Id, metaitem);
                        curObj = metaitem;
                    }

                    if (word != null && word.WordId > 0)
                    {
                        curObj.Words.Add(word);
                    }

                    if (perspectiveWord != null && perspectiveWord.WordId > 0)
                    {
                        curObj.PerspectiveWords.Add(perspectiveWord);
                    }

                    if (enterpriseWord != null && enterpriseWord.WordId > 0)
                    {
                        curObj.EnterpriseWords.Add(enterpriseWord);
                    }

                    return curObj;
                },
                new { ids = ids.ToArray() },
                splitOn: "MetaItemId,PerspectiveId,EnterpriseId").Distinct();
        }

        /// <summary>
        /// Finds meta items that use wordId with the given purpose. Rows are mapped through
        /// _db.GetData rather than the multi-map merge used by the methods above.
        /// </summary>
        public IEnumerable<MetaItem> GetMetaItemByWordId(int wordId, int wordPurpose, int metaItemType = 0, int enterpriseId = 0)
        {
            var query = new StringBuilder("select MI.Id,MI.Type,MI.ParentId,MI.SortType,MI.ClonedMetaItemId,MIW.WordId, MI.Status,MI.Style, EP.HostEnterpriseId, W.Value as EnterpriseName, EP.PerspectiveId,MIW.MetaItemId,MIW.WordId,MIW.WordPurpose from MetaItem MI ");
            query.Append("left join MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.Status not like '%\":4,%' ");
            query.Append("left join MetaItemEnterprisePerspective MEP on MEP.MetaItemId = MI.Id and MEP.Status not like '%\":4,%' ");
            query.Append("left join EnterprisePerspective EP on MEP.EnterprisePerspectiveId = EP.Id ");
            query.Append(" LEFT JOIN Enterprise E ON EP.HostEnterpriseId=E.Id and E.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN EnterpriseWord EW ON E.Id=EW.EnterpriseId AND EW.WordPurpose = 1 AND EW.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN Word W ON EW.WordId=W.Id ");
            // The MIW tests are in WHERE, so a meta item with no matching word is dropped even
            // though the join is a left join.
            query.Append($"where MI.Status not like '%\":4,%' and MIW.WordId = {ParameterPrefix}WordId and MIW.WordPurpose = {ParameterPrefix}WordPurpose");
            DynamicParameters dbArgs = new DynamicParameters();
            dbArgs.Add("@WordId", wordId);
            dbArgs.Add("@WordPurpose", wordPurpose);

            // Zero, the default, means no type filter. The clause and its parameter are added
            // together so that the SQL and its arguments stay in step; the enterprise filter below
            // works the same way.
            if (metaItemType > 0)
            {
                query.Append($" and MI.Type = {ParameterPrefix}Type");
                dbArgs.Add("@Type", metaItemType);
            }

            if (enterpriseId > 0)
            {
                query.Append($" and EP.HostEnterpriseId = {ParameterPrefix}EId");
                dbArgs.Add("@EId", enterpriseId);
            }
            return _db.GetData<MetaItem>(query.ToString(), dbArgs);
        }

        /// <summary>
        /// Returns the Id of the first meta item that has a word matching wordValue, where that
        /// word's semantic word matches metaItemValue and has no semantic word of its own.
        /// </summary>
        public int GetSystemMetaItem(string wordValue, string metaItemValue)
        {
            StringBuilder query = new StringBuilder("SELECT M.*  ");
            query.Append("FROM MetaItem M  ");
            query.Append("LEFT JOIN MetaItemWord MW ON M.Id = MW.MetaItemId ");
            query.Append("LEFT JOIN Word W ON MW.WordId = W.Id ");
            query.Append("LEFT JOIN Word SW ON W.SemanticWordId = SW.Id ");
            query.Append("WHERE " + (isSql ? "SW.Value" : "lower(SW.Value)") + " like '" + metaItemValue.ToLower().Replace("'", "''") + "' AND SW.SemanticWordId IS NULL ");
            query.Append("AND " + (isSql ? "W.Value" : "lower(W.Value)") + " like '" + wordValue.ToLower().Replace("'", "''") + "'");
            // FirstOrDefault gives null on an empty result, so ?. and ?? turn no match into 0.
            return _db.GetWordData<MetaItem>(query.ToString()).FirstOrDefault()?.Id ?? 0;
        }

        /// <summary>
        /// Returns meta items of one type, limited to those linked to the given host enterprise
        /// when enterpriseId is above zero. Type is compared with LIKE against the integer
        /// parameter.
        /// </summary>
        public IEnumerable<MetaItem> GetMetaItemsByEnterpriseAndType(int enterpriseId, int metaItemType)
        {
            var query = new StringBuilder("select MI.* from MetaItem MI ");
            query.Append("left join MetaItemEnterprisePerspective MEP on MEP.MetaItemId = MI.Id and MEP.Status not like '%\":4,%' ");
            query.Append("left join EnterprisePerspective EP on MEP.EnterprisePerspectiveId = EP.Id ");
            query.Append($"where MI.Status not like '%\":4,%' and MI.Type like {ParameterPrefix}type ");
            DynamicParameters dbArgs = new DynamicParameters();
            if (enterpriseId > 0)
            {
                // Testing EP in WHERE drops meta items that have no link, which the left join
                // would otherwise keep with a null host.
                query.Append($" and EP.HostEnterpriseId = {ParameterPrefix}EId ");
                dbArgs.Add("@EId", enterpriseId);
            }

            dbArgs.Add("@type", metaItemType);
            return _db.GetData<MetaItem>(query.ToString(), dbArgs);
        }

        /// <summary>
        /// The query yields a row for each word of purpose 1 or 2 on meta items of the given type;
        /// enterpriseId above zero restricts it to that host enterprise.
        /// </summary>
        public IEnumerable<SenseMetaItem> GetSenseMetaItems(int enterpriseId, int metaItemType)
        {
            var query = new StringBuilder("SELECT MI.Id,MIW.WordPurpose,W.Value,EP.HostEnterpriseId, MI.Status FROM MetaItemWord MIW ");
            query.Append("INNER JOIN Word W ON MIW.WordId = W.Id ");
            query.Append("INNER JOIN MetaItem MI ON MIW.MetaItemId = MI.Id ");
            query.Append("LEFT JOIN MetaItemEnterprisePerspective MEP ON MEP.MetaItemId = MI.Id AND MEP.Status NOT LIKE '%\":4,%' ");
            query.Append("LEFT JOIN EnterprisePerspective EP ON MEP.EnterprisePerspectiveId = EP.Id ");
            // EP.HostEnterpriseId IS NOT NULL requires a link row to exist despite the left joins,
            // and EP.PerspectiveId IS NULL keeps only links with no perspective.
            query.Append($"WHERE MIW.WordPurpose IN (1,2) AND EP.HostEnterpriseId IS NOT NULL AND EP.PerspectiveId IS NULL AND MI.Status NOT LIKE '%\":4,%' and MI.Type like {ParameterPrefix}type ");

            DynamicParameters dbArgs = new DynamicParameters();
            if (enterpriseId > 0)
            {
                query.Append($" and EP.HostEnterpriseId = {ParameterPrefix}EId ");
                dbArgs.Add("@EId", enterpriseId);
            }

            dbArgs.Add("@type", metaItemType);
            return _db.GetData<SenseMetaItem>(query.ToString(), dbArgs);
        }

        /// <summary>
        /// Returns the meta items whose ClonedMetaItemId equals metaitemId, that is, the ones
        /// cloned from it.
        /// </summary>
        public IEnumerable<MetaItem> GetActualMetaItemsofCloneMetaItem(int metaitemId)
        {
            var query = new StringBuilder("select MI.* from MetaItem MI ");
            query.Append($"where MI.Status not like '%\":4,%' and MI.ClonedMetaItemId = {ParameterPrefix}Id ");
            DynamicParameters dbArgs = new DynamicParameters();

            dbArgs.Add("@Id", metaitemId);
            return _db.GetData<MetaItem>(query.ToString(), dbArgs);
        }

        /// <summary>
        /// Runs the same query as GetActualMetaItemsofCloneMetaItem: it returns the rows whose
        /// ClonedMetaItemId equals metaitemId.
        /// </summary>
        public IEnumerable<MetaItem> GetCloneMetaItemOfActualMetaItem(int metaitemId)
        {
            var query = new StringBuilder("select MI.* from MetaItem MI ");
            query.Append($"where MI.Status not like '%\":4,%' and MI.ClonedMetaItemId = {ParameterPrefix}Id ");
            DynamicParameters dbArgs = new DynamicParameters();

            dbArgs.Add("@Id", metaitemId);
            return _db.GetData<MetaItem>(query.ToString(), dbArgs);
        }

        /// <summary>
        /// Resolves an Id to the meta item it was cloned from. Example: row 10 with
        /// ClonedMetaItemId 4 gives 4, row 10 with no clone source gives 10, and no row passing the
        /// Status filter gives back the input unchanged.
        /// </summary>
        public int GetActualMetaItemIdFromCloneMetaItemId(int cloneMetaItemId)
        {
            var query = new StringBuilder("select MI.* from MetaItem MI ");
            query.Append($"where MI.Status not like '%\":4,%' and MI.Id = {ParameterPrefix}Id ");
            DynamicParameters dbArgs = new DynamicParameters();

            dbArgs.Add("@Id", cloneMetaItemId);
            var metaItem = _db.GetData<MetaItem>(query.ToString(), dbArgs).FirstOrDefault();
            return metaItem == null ? cloneMetaItemId : metaItem.ClonedMetaItemId ?? metaItem.Id;
        }

        /// <summary>
        /// Returns meta items whose MetaItemType name matches metaItemType through LIKE, with each
        /// word row carrying its Word; enterpriseId above zero restricts the result to that
        /// enterprise. Returns null when dbCon is null.
        /// </summary>
        public IEnumerable<MetaItem> GetMetaItemsByType(string metaItemType, int enterpriseId)
        {
            if (dbCon != null)
            {
                // MW.Id is selected twice, first as MWWordId so that it can mark where the Word
                // object starts; the MetaItemWord group runs from MIW.MetaItemId up to just before
                // it.
                var query = new StringBuilder("select MI.Id,MI.Type,MI.ParentId,MI.SortType,MI.ClonedMetaItemId,MIW.WordId, MI.Status,MI.Style, EP.HostEnterpriseId, W.Value as EnterpriseName, EP.PerspectiveId,MIW.MetaItemId,MIW.WordId,MIW.WordPurpose,MW.Id as MWWordId, MW.Id, MW.value from MetaItem MI ");
                query.Append("left join MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.Status not like '%\":4,%' ");
                query.Append("left join MetaItemEnterprisePerspective MEP on MEP.MetaItemId = MI.Id and MEP.Status not like '%\":4,%' ");
                query.Append("left join EnterprisePerspective EP on MEP.EnterprisePerspectiveId = EP.Id ");
                query.Append(" LEFT JOIN Enterprise E ON EP.HostEnterpriseId=E.Id and E.Status not like '%\":4,%' ");
                query.Append(" LEFT JOIN EnterpriseWord EW ON E.Id=EW.EnterpriseId AND EW.WordPurpose = 1 AND EW.Status not like '%\":4,%' ");
                query.Append(" LEFT JOIN Word W ON EW.WordId=W.Id ");
                query.Append(" LEFT JOIN MetaItemType MIT ON MI.Type = MIT.Id ");
                query.Append(" LEFT JOIN Word MW on MW.Id = MIW.WordId");
                // The argument is lowercased in C#; when isSql is false the column is lowercased
                // in SQL as well, so both sides are compared in the same case.
                query.Append(" where MI.Status not like '%\":4,%' and " + (isSql ? "MIT.TypeName" : "lower(MIT.TypeName)") + $" like {ParameterPrefix}typeName");
                if (enterpriseId > 0)
                {
                    // E comes from a left join that carries its own Status condition, so an
                    // enterprise whose Status matches the pattern yields no rows under this
                    // filter.
                    query.Append(" and  E.Id = " + enterpriseId.ToString());
                }
                var lookup = new Dictionary<int, MetaItem>();
                return dbCon.Connection.Query<MetaItem, MetaItemWord, Word, MetaItem>(query.ToString(), (metaitem, metaitemword, word) =>
                {
                    if (!lookup.TryGetValue(metaitem.Id, out var curObj))
                    {
                        lookup.Add(metaitem.Id, metaitem);
                        curObj = metaitem;
                    }

                    if (metaitemword != null && metaitemword.WordId > 0)
                    {
                        // Attaching the joined Word lets callers read the word text from each
                        // MetaItemWord without another query.
                        metaitemword.Word = word;
                        curObj.Words.Add(metaitemword);
                    }

                    return curObj;
                }, new { typeName = metaItemType.ToLower() }, splitOn: "MetaItemId, MWWordId").Distinct();
            }
            return null;
        }

        /// <summary>
        /// Returns meta items linked to the perspective through MetaItemEnterprisePerspective, with
        /// no Status test on any table; rows come from _db.GetWordData without parameters.
        /// </summary>
        public IEnumerable<MetaItem> GetMetaItemsByPerspective(int perspectiveId)
        {
            var query = new StringBuilder("SELECT MI.* FROM MetaItem MI ");
            query.Append("LEFT JOIN MetaItemEnterprisePerspective MEP ON MEP.MetaItemId = MI.Id  ");
            query.Append("LEFT JOIN EnterprisePerspective EP on MEP.EnterprisePerspectiveId = EP.Id ");
            query.Append("WHERE EP.PerspectiveId = " + perspectiveId.ToString());

            return _db.GetWordData<MetaItem>(query.ToString());
        }

        /// <summary>
        /// Returns meta items whose purpose-1 word value matches the argument through LIKE. The
        /// argument is lowercased, and the column is lowercased too when isSql is false.
        /// </summary>
        public IEnumerable<MetaItem> GetMetaItemByName(string WebServiceApplicationMetaItem)
        {
            var query = new StringBuilder("select MI.* from MetaItem MI ");
            query.Append(" left join MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
            query.Append(" left join Word W on MIW.WordId=W.Id ");
            query.Append($"where MI.Status not like '%\":4,%' and " + (isSql ? "W.Value" : "lower(W.Value)") + $" like {ParameterPrefix}name ");
            DynamicParameters dbArgs = new DynamicParameters();

            dbArgs.Add("@name", WebServiceApplicationMetaItem.ToLower());
            return _db.GetData<MetaItem>(query.ToString(), dbArgs);
        }

        /// <summary>
        /// Same name match as the overload above, restricted to the direct children of parentId.
        /// </summary>
        public IEnumerable<MetaItem> GetMetaItemByName(string name, int parentId)
        {
            var query = new StringBuilder("SELECT MI.* FROM MetaItem MI ");
            query.Append(" LEFT JOIN MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN Word W on MIW.WordId=W.Id ");
            query.AppendFormat("WHERE MI.Status NOT LIKE '%\":4,%' AND " + (isSql ? "W.Value" : "LOWER(W.Value)") + " LIKE {0}name ", ParameterPrefix);
            query.AppendFormat(" AND MI.ParentId = {0}parentId ", ParameterPrefix);
            DynamicParameters dbArgs = new DynamicParameters();

            dbArgs.Add("@name", name.ToLower());
            dbArgs.Add("@parentId", parentId);
            return _db.GetData<MetaItem>(query.ToString(), dbArgs);
        }

        /// <summary>
        /// Returns meta items of the given numeric type; the word joins produce one result row per
        /// matching purpose-1 word, or a single row when there is none.
        /// </summary>
        public IEnumerable<MetaItem> GetMetaItemByType(int type)
        {
            var query = new StringBuilder("SELECT MI.* FROM MetaItem MI ");
            query.Append(" LEFT JOIN MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN Word W on MIW.WordId=W.Id ");
            query.Append(" WHERE MI.Status NOT LIKE '%\":4,%' AND MI.Type= " + type.ToString());
            return _db.GetWordData<MetaItem>(query.ToString());
        }

        /// <summary>
        /// True when any Item whose Status does not match '%:4,%' belongs to this meta item or to a
        /// meta item cloned from it. The CASE yields 1 or 0, Dapper maps that to bool, and
        /// FirstOrDefault gives false when no row comes back.
        /// </summary>
        public bool IsMetaItemHasItems(int metaItemId)
        {
            StringBuilder query = new StringBuilder();
            query.Append(" SELECT CASE WHEN COUNT(Id) > 0 THEN 1 ELSE 0 END  FROM Item WHERE ");
            query.Append($"MetaItemId IN ( SELECT Id FROM MetaItem WHERE Id={ParameterPrefix}metaItemId OR ClonedMetaItemId={ParameterPrefix}metaItemId) AND Status NOT LIKE '%:4,%'");

            DynamicParameters args = new DynamicParameters();
            args.Add("@metaItemId", metaItemId);

            return dbCon.Connection.Query<bool>(query.ToString(), args).FirstOrDefault();
        }

        /// <summary>
        /// Loads every meta item that passes the Status filter, with its purpose-1 words attached
        /// (taken from the clone source for clones) and each word's Word row attached.
        /// </summary>
        public IEnumerable<MetaItem> GetAllMetaItems()
        {
            // MIW.Id and MW.Id are each selected twice, first under the aliases MetaItemWordId and
            // MWWordId, which splitOn uses as the starts of the MetaItemWord and Word groups.
            var query = new StringBuilder("select MI.Id, MI.Type, MI.Style,MI.ParentId,MI.SortType, MI.ClonedMetaItemId, MI.Status,MIW.Id as MetaItemWordId, MIW.Id, MIW.WordId, MIW.WordPurpose, MIW.Status, MW.Id as MWWordId, MW.Id, MW.value from MetaItem MI ");
            query.Append(" LEFT JOIN MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN Word MW on MW.Id = MIW.WordId");
            query.Append(" where MI.Status not like '%\":4,%' ");
            var lookup = new Dictionary<int, MetaItem>();
            return dbCon.Connection.Query<MetaItem, MetaItemWord, Word, MetaItem>(query.ToString(), (metaitem, metaitemword, word) =>
            {
                if (!lookup.TryGetValue(metaitem.Id, out var curObj))
                {
                    lookup.Add(metaitem.Id, metaitem);
                    curObj = metaitem;
                }

                if (metaitemword != null && metaitemword.WordId > 0)
                {
                    metaitemword.Word = word;
                    curObj.Words.Add(metaitemword);
                }

                // ToList runs the merge at once and returns a list, whereas the other multi-map
                // methods return the Distinct sequence directly.
                return curObj;
            }, splitOn: "MetaItemWordId, MWWordId").Distinct().ToList();
        }

        /// <summary>
        /// Returns the first meta item with a word of the given purpose whose semantic word is
        /// semanticWordId and whose value matches the lowercased name through LIKE, optionally
        /// restricted to a host enterprise. Returns null when nothing matches.
        /// </summary>
        public MetaItem GetMetaItemByName(string name, int semanticWordId, int wordPurpose, int enterpriseId) {
            var query = new StringBuilder("select MI.Id,MI.Type,MI.ParentId,MI.SortType,MI.ClonedMetaItemId,MIW.WordId, MIW.MetaItemId,MIW.WordId,MIW.WordPurpose from MetaItem MI ");
            query.Append("left join MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.Status not like '%\":4,%' ");
            query.Append("left join MetaItemEnterprisePerspective MEP on MEP.MetaItemId = MI.Id and MEP.Status not like '%\":4,%' ");
            query.Append("left join EnterprisePerspective EP on MEP.EnterprisePerspectiveId = EP.Id ");
            query.Append(" LEFT JOIN Enterprise E ON EP.HostEnterpriseId=E.Id and E.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN Word W ON MIW.WordId=W.Id ");
            query.Append($"where MI.Status not like '%\":4,%' and MIW.WordPurpose = {ParameterPrefix}WordPurpose");
            query.Append($" and W.SemanticWordId = {ParameterPrefix}semanticWordId");
            query.Append($" and "  + (isSql ? "Value" : "lower(Value)") + $" like {ParameterPrefix}Value");
            DynamicParameters dbArgs = new DynamicParameters();
            dbArgs.Add("@WordPurpose", wordPurpose);
            dbArgs.Add("@semanticWordId", semanticWordId);
            dbArgs.Add("@Value", name.ToLower());
            if (enterpriseId > 0)
            {
                query.Append($" and EP.HostEnterpriseId = {ParameterPrefix}EId");
                dbArgs.Add("@EId", enterpriseId);
            }
            return _db.GetData<MetaItem>(query.ToString(), dbArgs).FirstOrDefault();
        }

        /// <summary>
        /// Returns meta items that have a MetaItemProperty row whose CategoryId equals itemId. The
        /// WHERE test on MIP excludes meta items without such a row, and distinct removes repeats
        /// when several properties match.
        /// </summary>
        public IEnumerable<MetaItem> GetMetaItemByCategoryItem(int itemId)
        {
            var query = new StringBuilder("select distinct MI.* from MetaItem MI ");
            query.Append("left join Metaitemproperty MIP on MI.Id = MIP.MetaItemId and MIP.Status not like '%\":4,%'");
            query.Append($"where MI.Status not like '%\":4,%' and MIP.CategoryId = {ParameterPrefix}Id");
            DynamicParameters dbArgs = new DynamicParameters();

            dbArgs.Add("@Id", itemId);
            return _db.GetData<MetaItem>(query.ToString(), dbArgs);
        }
    }
}
