/*
 * Reads ItemPropertyWord rows by item property id, by word purpose or by an item id written into
 * ObjectItemId. The SQL strings run through the base class's GetWordData, dbCon.GetWordData or
 * Dapper on dbCon.Connection. GetItemPropertyWord returns an empty object when db is not an
 * IDatabase; the other dbCon methods need that cast to succeed. GetByItemPropertyId_WithWord maps
 * each link together with its Word row and keeps one instance per link Id.
 */
using Dapper;
using System.Text;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Repository
{
    public class ItemPropertyWordRepository : AbstractRepository<ItemPropertyWord, int>
    {

        /// <summary>
        /// Holds the constructor's db cast to IDatabase, or null when db is not one.
        /// </summary>
        private IDatabase dbCon;
        public ItemPropertyWordRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        public IEnumerable<ItemPropertyWord> GetAllObjectItems()
        {
            var strQuery = new StringBuilder("select Id,ItemPropertyId,WordId,WordPurpose,Status,ObjectItemId from ItemPropertyWord ");
            strQuery.Append("where ObjectItemId is not null");
            return _db.GetWordData<ItemPropertyWord>(strQuery.ToString());
        }

        public IEnumerable<ItemPropertyWord> GetAllObjectItemsByItemId(int itemId)
        {
            // For itemId 42 the pattern is %{"id":42}%. The closing brace keeps itemId 4 from
            // matching text holding {"id":42}.
            string ObjectItemIds = "%{\"id\":" + itemId + "}%";
            var strQuery = new StringBuilder("select IPW.Id,IPW.ItemPropertyId,IPW.WordId,IPW.WordPurpose,IPW.Status,IPW.ObjectItemId from ItemPropertyWord IPW ");
            strQuery.Append(" inner join ItemProperty IP on IP.Id=IPW.ItemPropertyId and IP.STATUS NOT LIKE '%\":4,%' ");
            // An item passes when its Status lacks the pattern, or when it has the pattern and a
            // non-empty Name. ISNULL or nvl with a cast is chosen by isSql.
            strQuery.Append("inner join Item I On I.Id=IP.ItemId and (I.STATUS NOT LIKE '%\":4,%' or (I.STATUS LIKE '%\":4,%' " + (isSql ? " AND ISNULL(I.Name,'')!=''))" : " AND nvl(cast(I.Name as varchar(4000)),'')!=''))"));
            if (isSql)
            {
                strQuery.Append(" where ObjectItemId" + " like '" + ObjectItemIds + "' ");
            }
            else
            {
                // When isSql is false, ObjectItemId is lowered before matching; the pattern holds
                // only digits and punctuation.
                strQuery.Append(" where lower(ObjectItemId" + ")" + " like '" + ObjectItemIds + "' ");
            }
            strQuery.Append(" AND IPW.STATUS NOT LIKE '%\":4,%' ");
            return _db.GetWordData<ItemPropertyWord>(strQuery.ToString());
        }

        public IEnumerable<ItemPropertyWord> GetAllWordsById(int itemPropertyId)
        {
            var strQuery = new StringBuilder("select Id,ItemPropertyId,WordId,WordPurpose,Status,ObjectItemId from ItemPropertyWord ");
            strQuery.Append("where ItemPropertyId = " + itemPropertyId);
            return _db.GetWordData<ItemPropertyWord>(strQuery.ToString());
        }

        public IEnumerable<ItemPropertyWord> GetItemPropertyWordlst(int itemPropertyId, int wordPurpose)
        {
            StringBuilder strQuery = new StringBuilder("SELECT * ");
            strQuery.Append(" FROM ItemPropertyWord I ");
            strQuery.Append(" WHERE I.ItemPropertyId=" + itemPropertyId);
            strQuery.Append(" AND I.WordPurpose=" + wordPurpose);
            strQuery.Append(" AND I.STATUS NOT LIKE '%\":4,%' ");

            // Uses dbCon without a null check, so db must be an IDatabase.
            return dbCon.GetWordData<ItemPropertyWord>(strQuery.ToString());
        }

        public ItemPropertyWord GetItemPropertyWord(int itemPropertyId, int wordPurpose)
        {
            if (dbCon != null)
            {
                StringBuilder strQuery = new StringBuilder("SELECT * ");
                strQuery.Append(" FROM ItemPropertyWord I ");
                strQuery.Append(" WHERE I.ItemPropertyId=" + itemPropertyId);
                strQuery.Append(" AND I.WordPurpose=" + wordPurpose);
                strQuery.Append(" AND I.STATUS NOT LIKE '%\":4,%' ");
                // FirstOrDefault gives null when no row matches. That differs from the empty
                // object returned when dbCon is null.
                return dbCon.Connection.Query<ItemPropertyWord>(strQuery.ToString()).Distinct().FirstOrDefault();
            }
            // Returns a new, empty object rather than null when db is not an IDatabase.
            return new ItemPropertyWord();
        }

        public IEnumerable<ItemPropertyWord> GetByItemPropertyId_WithWord(int itemPropertyId, int wordPurpose = 0)
        {
            StringBuilder strQuery = new StringBuilder("SELECT IW.Id, IW.ItemPropertyId, IW.WordId, IW.WordPurpose, IW.Status, IW.ObjectItemId, ");
            // W.Id is aliased to WordId, the name given as splitOn for the Word part.
            strQuery.Append("W.Id AS WordId, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture ");
            strQuery.Append(" FROM ItemPropertyWord IW ");
            strQuery.Append(" LEFT JOIN Word W ON W.Id = IW.WordId ");
            strQuery.Append(" WHERE IW.Status NOT LIKE '%\":4,%' ");
            // A wordPurpose of 0 or less skips the purpose filter, so every non-excluded purpose
            // for the item property is returned.
            if (wordPurpose > 0)
            {
                strQuery.Append(" AND IW.WordPurpose=" + wordPurpose);
            }
            strQuery.Append(" AND IW.ItemPropertyId IN (" + itemPropertyId + ")");

            var lookup = new Dictionary<int, ItemPropertyWord>();
            // No parameters are passed because the ids are written into the SQL. Rows with the
            // same link Id return one instance, and Distinct collapses the repeats. Each row
            // overwrites iw.Word, so the last Word read is kept.
            return dbCon.Connection.Query<ItemPropertyWord, Word, ItemPropertyWord>(strQuery.ToString(), (IW, W) => {
                if (!lookup.TryGetValue(IW.Id, out var iw))
                    lookup.Add(IW.Id, iw = IW);
                iw.Word = W;
                // Copies the link's WordId onto the Word, when the left join found one.
                if (iw.WordId != null && iw.Word != null)
                {
                    iw.Word.Id = (int)iw.WordId;
                }
                return iw;
            }, null, splitOn:"WordId").Distinct();
        }

        public IEnumerable<ItemPropertyWord> GetItemPropertyWordsByItemPropertyId(int itemPropertyId)
        {
            var strQuery = new StringBuilder("select Id,ItemPropertyId,WordId,WordPurpose,Status,ObjectItemId from ItemPropertyWord ");
            // Uses the same Status pattern as the other queries here, and the base GetWordData
            // rather than dbCon.
            strQuery.Append("where STATUS NOT LIKE '%\":4,%' AND ItemPropertyId = " + itemPropertyId);
            return _db.GetWordData<ItemPropertyWord>(strQuery.ToString());
        }

    }
}
