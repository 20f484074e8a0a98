/*
 * Reads MetaItemWord link rows filtered by meta item, word or word purpose, and every query drops
 * rows whose Status text matches the same NOT LIKE pattern. The plain queries go through the
 * inherited _db. The two _WithWord queries join the Word table and use Dapper multi-mapping on
 * dbCon.Connection to attach a Word to each link. Numeric arguments are concatenated straight into
 * the SQL text.
 */
using Dapper;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class MetaItemWordRepository : AbstractRepository<MetaItemWord, int>
    {
        /// <summary>
        /// The same database object seen as IDatabase, or null when it does not implement that
        /// interface; only the join queries read its Connection.
        /// </summary>
        private IDatabase dbCon;
        public MetaItemWordRepository(IGenericDatabase db) : base(db)
        {
            this.dbCon = db as IDatabase;
        }
        public IEnumerable<MetaItemWord> GetMetaitemWordByMetaitemId(int MetaitemId, int WordPurpose)
        {
            // Both ints become part of the SQL text, so MetaitemId 7 and WordPurpose 2 give
            // "MetaitemId= 7 AND WordPurpose = 2".
            string query = "SELECT * FROM MetaitemWord where MetaitemId= " + MetaitemId + " AND WordPurpose = " + WordPurpose + " AND Status not like '%\":4,%' ";
            return _db.GetWordData<MetaItemWord>(query);

        }

        public IEnumerable<MetaItemWord> GetMetaitemWordsByWordId(int WordPurpose, int wordId)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM MetaitemWord where Status not like '%\":4,%' AND WordPurpose = " + WordPurpose);
            query.Append(" AND WordId = " + wordId);
            return _db.GetWordData<MetaItemWord>(query.ToString());

        }

        public IEnumerable<MetaItemWord> GetAllMetaitemWords(int WordPurpose)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM MetaitemWord where Status not like '%\":4,%' AND WordPurpose = " + WordPurpose);

            return _db.GetWordData<MetaItemWord>(query.ToString());

        }

        public IEnumerable<MetaItemWord> GetByMetaItemId_WithWord(int metaItemId)
        {
            StringBuilder query = new StringBuilder("SELECT IW.Id, IW.MetaItemId, IW.WordId, IW.WordPurpose, IW.Status, ");
            query.Append(" W.Id AS WordId, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture ");
            query.Append(" FROM MetaItemWord IW ");
            query.Append(" LEFT JOIN Word W ON W.Id = IW.WordId ");
            query.Append(" WHERE IW.Status NOT LIKE '%\":4,%' ");
            query.Append(" AND IW.MetaItemId = " + metaItemId);

            Dictionary<int, MetaItemWord> lookup = new Dictionary<int, MetaItemWord>();

            // splitOn marks the column where the Word part of each row starts, which is why W.Id
            // is aliased WordId. Because of that alias, the Word's Id is not filled from an Id
            // column, so it is copied from the link's WordId. A link with no matching word gets a
            // null Word.
            return dbCon.Connection.Query<MetaItemWord, Word, MetaItemWord>(query.ToString(), (IW, W) =>
            {
                MetaItemWord IWDto;
                // The lookup hands back the first instance seen for each link Id, so repeated rows
                // reuse it and the last row's Word wins; Distinct then drops the repeats.
                if (!lookup.TryGetValue(IW.Id, out IWDto))
                {
                    // Add to map
                    lookup.Add(IW.Id, IW);
                    IWDto = IW;
                }
                IWDto.Word = W;
                if (IWDto.Word != null)
                    IWDto.Word.Id = IWDto.WordId;
                return IWDto;
            }, splitOn: "WordId").Distinct();
        }

        public IEnumerable<MetaItemWord> GetByMetaItemName_WithWord_ByItemId(int itemId, int wordPurpose)
        {
            StringBuilder query = new StringBuilder("SELECT MW.Id, MW.MetaItemId, MW.WordId, MW.WordPurpose, MW.Status, W.Id AS WordId, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture  ");
            query.Append(" FROM Item I ");
            // The query starts from the Item row and reaches the links through the item's
            // MetaItemId.
            query.Append(" LEFT JOIN  MetaItemWord MW on Mw.MetaItemId = I.MetaItemId ");
            query.Append(" LEFT JOIN Word W ON W.Id = MW.WordId ");
            // These WHERE conditions are on MW columns, so rows where the left join found no link
            // are filtered out and only items with matching links return rows.
            query.Append(" WHERE MW.Status NOT LIKE '%\":4,%' AND MW.WordPurpose = " + wordPurpose);
            query.Append(" AND I.Id = " + itemId);

            Dictionary<int, MetaItemWord> lookup = new Dictionary<int, MetaItemWord>();

            return dbCon.Connection.Query<MetaItemWord, Word, MetaItemWord>(query.ToString(), (IW, W) =>
            {
                MetaItemWord IWDto;
                if (!lookup.TryGetValue(IW.Id, out IWDto))
                {
                    // Add to map
                    lookup.Add(IW.Id, IW);
                    IWDto = IW;
                }
                IWDto.Word = W;
                if (IWDto.Word != null)
                    IWDto.Word.Id = IWDto.WordId;
                return IWDto;
            }, splitOn: "WordId").Distinct();
        }



    }
}
