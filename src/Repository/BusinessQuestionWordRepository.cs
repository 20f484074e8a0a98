/*
 * Reads BusinessQuestionWord rows for a word purpose, either by business question id or by
 * matching the linked word's text. Every query skips rows whose Status text contains the fragment
 * `":4,`. The name lookups apply that filter to both the link row and its business question, and
 * join Word to compare its Value. The name argument is lowercased before binding, and on a non-SQL
 * database the column is lowered as well, so the match ignores case there.
 */
using System.Text;
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class BusinessQuestionWordRepository : AbstractRepository<BusinessQuestionWord, int>
    {
        public BusinessQuestionWordRepository(IGenericDatabase db)
            : base(db)
        {
        }

        public IEnumerable<BusinessQuestionWord> GetBusinessQuestionWordById(int wordPurpose, int businessQuestionId)
        {
            // Both ints go straight into the SQL text and only purpose and question id are
            // matched, so one question can return several words.
            StringBuilder query = new StringBuilder("SELECT Id, BusinessQuestionId, WordId, WordPurpose, Status FROM BusinessQuestionWord WHERE WordPurpose = " + wordPurpose);
            query.Append(" AND BusinessQuestionId = " + businessQuestionId);
            query.Append(" AND Status NOT LIKE '%\":4,%' ");
            return _db.GetWordData<BusinessQuestionWord>(query.ToString());
        }

        public IEnumerable<BusinessQuestionWord> GetDuplicateBusinessQuestionWord(int wordPurpose, int businessQuestionId, string businessQuestionName)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM BusinessQuestionWord BQW INNER JOIN Word W ON BQW.WordId = W.Id INNER JOIN BusinessQuestion BQ ON BQW.BusinessQuestionId = BQ.Id WHERE BQW.WordPurpose = " + wordPurpose);
            query.Append(" AND BQW.Status NOT LIKE '%\":4,%' ");
            // No wildcards are added around the bound name, so LIKE matches the whole Value,
            // though any % or _ inside businessQuestionName still acts as a wildcard.
            query.Append(string.Format(" AND " + (isSql ? "W.Value" : "lower(W.Value)") + " LIKE {0}BusinessQuestionName", ParameterPrefix));
            query.Append(" AND BQ.Status NOT LIKE '%\":4,%' ");
            var arguments = new DynamicParameters();
            // A null businessQuestionName throws here, before any query runs.
            arguments.Add("@BusinessQuestionName", businessQuestionName.ToLower());
            return _db.GetData<BusinessQuestionWord>(query.ToString(), arguments);
        }

        public IEnumerable<BusinessQuestionWord> GetBusinessQuestionWordByName(int wordPurpose, string businessQuestionName)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM BusinessQuestionWord BQW INNER JOIN Word W ON BQW.WordId = W.Id INNER JOIN BusinessQuestion BQ ON BQW.BusinessQuestionId = BQ.Id WHERE BQW.WordPurpose = " + wordPurpose);
            query.Append(" AND BQW.Status NOT LIKE '%\":4,%' ");
            query.Append(string.Format(" AND " + (isSql ? "W.Value" : "lower(W.Value)") + " LIKE {0}BusinessQuestionName", ParameterPrefix));
            query.Append(" AND BQ.Status NOT LIKE '%\":4,%'");
            var arguments = new DynamicParameters();
            arguments.Add("@BusinessQuestionName", businessQuestionName.ToLower());
            return _db.GetData<BusinessQuestionWord>(query.ToString(), arguments);
        }
    }
}
