/*
 * Reads Word rows by id, by value, or through the word links of meta items, meta item properties
 * and item properties. Value lookups lower the input, match it with LIKE, and bind it as a
 * parameter through _db.GetData. Link lookups build SQL with the ids inlined and take the first
 * row from _db.GetWordData. GetMany can also attach each word's semantic word by running a second
 * query.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Repository
{
    public class WordRepository : AbstractRepository<Word, int>
    {
        private IDatabase dbCon;

        public WordRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        /// <summary>
        /// Returns the words with the given ids, or null rather than an empty sequence when wordIds
        /// is empty; a null list throws on Count.
        /// </summary>
        public IEnumerable<Word> GetAllWords(List<int> wordIds)
        {
            if (wordIds.Count > 0)
            {
                string wordStrSQL = string.Format("select Id,Value,SemanticWordId,ExportId,LanguageCulture from word where Id in {0}ids", ParameterPrefix);

                DynamicParameters queryParameters = new DynamicParameters();
                queryParameters.AddDynamicParams(new { Ids = wordIds.ToArray() });
                return _db.GetData<Word>(wordStrSQL, queryParameters);
            }
            return null;
        }

        /// <summary>
        /// Loads the words for the distinct ids. With recursive set, it makes one more,
        /// non-recursive call for the semantic words and attaches each by id, so only one level is
        /// resolved. For example, ids 5, 5, 9 query 5 and 9; if word 9 has SemanticWordId 2, a
        /// second query for 2 sets word 9's SemanticWord, and word 5, which has none, gets null.
        /// </summary>
        public IEnumerable<Word> GetMany(IEnumerable<int> wordIds, bool recursive = false)
        {
            wordIds = wordIds.Distinct();
            string wordStrSQL = string.Format("select Id,Value,SemanticWordId,ExportId,LanguageCulture from word where Id in {0}ids", ParameterPrefix);

            DynamicParameters queryParameters = new DynamicParameters();
            queryParameters.AddDynamicParams(new { Ids = wordIds.ToArray() });
            var result = _db.GetData<Word>(wordStrSQL, queryParameters).ToList();

            if (recursive)
            {
                var symanticWordIds = result.Where(x => x.SemanticWordId != null).Select(y => y.SemanticWordId.Value);
                var symanticWords = GetMany(symanticWordIds, false);
                foreach (var word in result)
                {
                    word.SemanticWord = symanticWords.FirstOrDefault(x => x.Id == word.SemanticWordId);
                }
            }

            return result;
        }
        /// <summary>
        /// Finds words whose value matches the lowered input as a LIKE pattern and whose
        /// SemanticWordId equals semanticWordId.
        /// </summary>
        public IEnumerable<Word> GetWordByValueAndSemanticId(string wordValue, int semanticWordId)
        {
            StringBuilder wordsStrSQL = new StringBuilder("select Id,Value,SemanticWordId,ExportId,LanguageCulture from word ");
            wordsStrSQL.Append(String.Format("where " + (isSql ? "Value" : "lower(Value)") + " like {0}Value", ParameterPrefix));
            wordsStrSQL.Append(String.Format(" and SemanticWordId is not null and SemanticWordId = {0}SemanticWordId", ParameterPrefix));

            DynamicParameters queryParameters = new DynamicParameters();
            queryParameters.Add("@Value", wordValue.ToLower());
            queryParameters.Add("@SemanticWordId", semanticWordId);
            return _db.GetData<Word>(wordsStrSQL.ToString(), queryParameters);
        }

        /// <summary>
        /// Returns every word, root or not, whose value matches the lowered input as a LIKE
        /// pattern.
        /// </summary>
        public IEnumerable<Word> GetWordByValue(string wordValue)
        {
            StringBuilder wordsStrSQL = new StringBuilder("select Id,Value,SemanticWordId,ExportId,LanguageCulture from word ");
            wordsStrSQL.Append(String.Format("where " + (isSql ? "Value" : "lower(Value)") + " like {0}Value", ParameterPrefix));

            DynamicParameters queryParameters = new DynamicParameters();
            queryParameters.Add("@Value", wordValue.ToLower());
            return _db.GetData<Word>(wordsStrSQL.ToString(), queryParameters);
        }

        /// <summary>
        /// Limited to root words, those with no SemanticWordId; returns the first match or null.
        /// </summary>
        public Word GetSymanticWordByValue(string wordValue)
        {
            StringBuilder wordsStrSQL = new StringBuilder("select Id,Value,SemanticWordId,ExportId,LanguageCulture from word ");
            wordsStrSQL.Append(String.Format("where SemanticWordId IS NULL and " + (isSql ? "Value" : "lower(Value)") + " like {0}Value", ParameterPrefix));

            DynamicParameters queryParameters = new DynamicParameters();
            queryParameters.Add("@Value", wordValue.ToLower());
            return _db.GetData<Word>(wordsStrSQL.ToString(), queryParameters).ToList().FirstOrDefault();
        }
        /// <summary>
        /// Returns the word linked to the meta item with the given purpose, reading the links of
        /// the cloned-from meta item when ClonedMetaItemId is set. The WHERE conditions on MW drop
        /// rows where no link matched, so no match gives null rather than an all-null word.
        /// </summary>
        public Word GetWordByMetaItemIdAndWordPurpose(int metaItemId, int wordPurposeId)
        {
            StringBuilder metaItemWordsStrSQL = new StringBuilder("SELECT W.Id, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture FROM MetaItem M ");
            metaItemWordsStrSQL.Append("LEFT JOIN MetaItemWord MW ON MW.MetaItemId = COALESCE(M.ClonedMetaItemId, M.Id) ");
            metaItemWordsStrSQL.Append("LEFT JOIN Word W ON W.Id = MW.WordId ");
            metaItemWordsStrSQL.Append("WHERE M.Id = " + metaItemId + " AND MW.WordPurpose = " + wordPurposeId + " AND MW.Status Not Like '%\":4,%' ");
            return _db.GetWordData<Word>(metaItemWordsStrSQL.ToString()).FirstOrDefault();
        }

        /// <summary>
        /// Same lookup for a meta item property, which uses its own links directly with no clone
        /// fallback.
        /// </summary>
        public Word GetWordByMetaItemPropertyIdAndWordPurpose(int metaItemPropertyId, int wordPurposeId)
        {
            StringBuilder metaItemWordsStrSQL = new StringBuilder("SELECT W.Id, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture FROM MetaItemProperty M ");
            metaItemWordsStrSQL.Append("LEFT JOIN MetaItemPropertyWord MW ON MW.MetaItemPropertyId = M.Id ");
            metaItemWordsStrSQL.Append("LEFT JOIN Word W ON W.Id = MW.WordId ");
            metaItemWordsStrSQL.Append("WHERE M.Id = " + metaItemPropertyId + " AND MW.WordPurpose = " + wordPurposeId + " AND MW.Status Not Like '%\":4,%' ");
            return _db.GetWordData<Word>(metaItemWordsStrSQL.ToString()).FirstOrDefault();
        }
        /// <summary>
        /// Same lookup for an item property's word links.
        /// </summary>
        public Word GetWordByItemPropertyIdAndWordPurpose(int itemPropertyId, int wordPurposeId)
        {
            StringBuilder metaItemWordsStrSQL = new StringBuilder("SELECT W.Id, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture FROM ItemProperty M ");
            metaItemWordsStrSQL.Append("LEFT JOIN ItemPropertyWord MW ON MW.ItemPropertyId = M.Id ");
            metaItemWordsStrSQL.Append("LEFT JOIN Word W ON W.Id = MW.WordId ");
            metaItemWordsStrSQL.Append("WHERE M.Id = " + itemPropertyId + " AND MW.WordPurpose = " + wordPurposeId + " AND MW.Status Not Like '%\":4,%' ");
            return _db.GetWordData<Word>(metaItemWordsStrSQL.ToString()).FirstOrDefault();
        }
    }
}
