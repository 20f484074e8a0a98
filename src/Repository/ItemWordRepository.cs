/*
 * Loads ItemWord rows by item, by purpose and by sets of items, and two methods also attach each
 * row's Word through a LEFT JOIN. The simple lookups concatenate integer ids into the SQL and run
 * it through _db. The joined lookups use Dapper multi-mapping directly on dbCon.Connection, which
 * exists only when the injected database also implements IDatabase. In those joined lookups, a
 * per-call dictionary keyed by ItemWord Id makes repeated rows resolve to one object, and Distinct
 * then drops the repeats.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class ItemWordRepository : AbstractRepository<ItemWord, int>
    {
        /// <summary>
        /// This is set by an as-cast in the constructor, so it is null when the database passed in
        /// does not implement IDatabase. The joined queries read its Connection.
        /// </summary>
        IDatabase dbCon;
        public ItemWordRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        public IEnumerable<ItemWord> GetWordByItemId(int itemId)
        {
            // The int is concatenated straight into the SQL; for 12 this gives WHERE ItemId = 12.
            // There is no Status filter, so every word row of the item is returned.
            StringBuilder query = new StringBuilder("SELECT * FROM ItemWord WHERE ItemId = " + itemId);
            return _db.GetWordData<ItemWord>(query.ToString());
        }

        public IEnumerable<ItemWord> GetWordByItemIdFilterDeleted(int itemId)
        {
            // This pattern has no double quote before the colon, so any Status containing :4,
            // excludes the row. That is a wider match than the other Status tests in this file.
            StringBuilder query = new StringBuilder("SELECT * FROM ItemWord WHERE ItemId = " + itemId + " AND Status NOT LIKE '%:4,%' ");
            return _db.GetWordData<ItemWord>(query.ToString());
        }

        public IEnumerable<ItemWord> GetWordByItemAndPurpose(int itemId, int wordPurpose)
        {
            StringBuilder query = new StringBuilder(@"select Id,ItemId,WordId,WordPurpose,Status from ItemWord ");
            query.Append(@"where ItemId = " + itemId);
            query.Append(@" and WordPurpose = " + wordPurpose);
            return _db.GetWordData<ItemWord>(query.ToString());
        }

        public IEnumerable<ItemWord> GetItemWordsByItemIds(List<int> itemIds)
        {
            StringBuilder query = new StringBuilder(@"select Id,ItemId,WordId,WordPurpose,Status from ItemWord ");
            query.Append(string.Format(@" where ItemId in {0}ids ", ParameterPrefix));
            // Purpose is fixed to 1 here, and the id list is bound as a Dapper list parameter
            // rather than concatenated.
            query.Append(@" and WordPurpose = 1 and Status not like '%"":4,%' ");

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { ids = itemIds.ToArray() });
            return _db.GetData<ItemWord>(query.ToString(), parameter);
        }

        public IEnumerable<ItemWord> GetWordByItemAndPurposeFilterDeleted(int itemId, int wordPurpose)
        {
            StringBuilder query = new StringBuilder(@"SELECT Id,ItemId,WordId,WordPurpose,Status FROM ItemWord WHERE Status NOT LIKE '%"":4,%' ");
            query.Append(@" AND ItemId = " + itemId);
            query.Append(@" AND WordPurpose = " + wordPurpose);
            return _db.GetWordData<ItemWord>(query.ToString());
        }

        public IEnumerable<ItemWord> GetItemWordWithWordByItemAndPurpose(List<int> itemIds, int wordPurpose, bool bRequireDeleted = false)
        {
            // An empty list, or a database without IDatabase, yields an empty list. The empty
            // check also keeps the IN clause below from becoming IN ().
            if (itemIds.Count > 0 && dbCon != null)
            {
                var lookup = new Dictionary<int, ItemWord>();
                StringBuilder sqlQuery = new StringBuilder(@"SELECT IW.Id, IW.ItemId, IW.WordId, IW.WordPurpose, IW.Status, W.Id AS WordId, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture ");
                sqlQuery.Append(@"FROM ItemWord IW ");
                sqlQuery.Append(@"LEFT JOIN Word W ON W.Id = IW.WordId WHERE ");

                if (!bRequireDeleted)
                {
                    // The Status test ends in AND and comes before the IN clause, so the WHERE
                    // stays valid whether or not it is added.
                    sqlQuery.Append(@" IW.Status NOT LIKE '%"":4,%' AND ");
                }
                // The ids are joined into the SQL text; for example, 3 and 7 become IN (3,7).
                sqlQuery.Append(" IW.ItemId IN (" + String.Join(",", itemIds) + ") ");
                sqlQuery.Append(@"AND IW.WordPurpose = " + wordPurpose);
                // Dapper searches for the split column from the right, so the split falls on W.Id
                // AS WordId, not on IW.WordId. The first five columns fill ItemWord and the rest
                // fill Word.
                return dbCon.Connection.Query<ItemWord, Word, ItemWord>(
                    sqlQuery.ToString()
                    , (IW, W) =>
                    {
                        ItemWord ITOD;

                        // When an Id repeats, the stored instance is returned, so Distinct,
                        // comparing by reference, can remove the duplicates.
                        if (!lookup.TryGetValue(IW.Id, out ITOD))
                        {
                            lookup.Add(IW.Id, ITOD = IW);
                        }
                        ITOD.Word = W;
                        return ITOD;
                    }
                    , splitOn: "WordId"
                ).Distinct();
            }

            return new List<ItemWord>();
        }

        public IEnumerable<ItemWord> GetByItemId_WithWord(int itemId, bool fetchDeleted = false)
        {
            StringBuilder sqlQuery = new StringBuilder(@"SELECT IW.Id, IW.ItemId, IW.WordId, IW.WordPurpose, IW.Status, ");
            sqlQuery.Append(@"W.Id As WordId, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture ");
            sqlQuery.Append(@"FROM ItemWord IW ");
            sqlQuery.Append(@"LEFT JOIN Word W ON W.Id = IW.WordId ");
            // A single id is wrapped in IN ( ), matching the list form above. fetchDeleted false
            // adds the Status filter.
            sqlQuery.Append(@" WHERE IW.ItemId IN (" + itemId + ")");
            if (!fetchDeleted)
            {
                sqlQuery.Append(@" AND IW.Status NOT LIKE '%"":4,%' ");
            }


            var lookup = new Dictionary<int, ItemWord>();
            return dbCon.Connection.Query<ItemWord, Word, ItemWord>(
                sqlQuery.ToString()
                , (IW, W) =>
                {
                    ItemWord ITOD;

                    if (!lookup.TryGetValue(IW.Id, out ITOD))
                    {
                        lookup.Add(IW.Id, ITOD = IW);
                    }
                    ITOD.Word = W;
                    // The Word's key arrives under the alias WordId, which does not match its Id
                    // property, so it is copied from the ItemWord's WordId. A LEFT JOIN row
                    // without a Word yields a null W, hence the check.
                    if (ITOD.Word != null) ITOD.Word.Id = ITOD.WordId;
                    return ITOD;
                }
                , splitOn: "WordId"
            ).Distinct();
        }
    }
}
