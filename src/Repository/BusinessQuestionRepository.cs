/*
 * Reads business questions and their words, skipping rows whose Status matches the NOT LIKE
 * exclusion pattern. Name lookups join BusinessQuestionWord to Word and BusinessQuestion and pick
 * words by WordPurpose. They compare Word.Value with LIKE against a lowercased, bound name. When
 * isSql is false the column is lowercased as well, so both sides are compared in lower case, while
 * for SQL the column is compared as stored.
 */
using Dapper;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// BusinessQuestion repository
    /// </summary>
    public class BusinessQuestionRepository : AbstractRepository<BusinessQuestion, int>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="db"></param>
        public BusinessQuestionRepository(IGenericDatabase db) : base(db)
        {
        }

        /// <summary>
        /// This method is used to get BusinessQuestion
        /// </summary>
        /// <returns></returns>
        public IEnumerable<BusinessQuestion> GetBusinessQuestion(int businessQuestionId, bool isGetById)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM BusinessQuestion B WHERE B.Status NOT LIKE '%\":4,%'");
            // The id filter applies only when isGetById is true and the id is positive. Otherwise
            // every question not excluded by Status is returned, so both (5, false) and (0, true)
            // list them all.
            if (isGetById && businessQuestionId > 0)
            {
                query.Append(" AND B.Id = " + businessQuestionId);
            }
            return _db.GetWordData<BusinessQuestion>(query.ToString());
        }

        public IEnumerable<BusinessQuestionCustom> GetAllBusinessQuestions()
        {
            // HostEnterpriseId and EnterpriseId both take EBQ.EnterpriseId. A question linked to
            // several enterprises, or to several words with purpose 1 or 2, appears once per
            // combination.
            StringBuilder query = new StringBuilder("SELECT BQ.Id,BQW.WordPurpose, W.Value, EBQ.EnterpriseId as HostEnterpriseId, EBQ.EnterpriseId, BQ.Status FROM BusinessQuestionWord BQW ");
            query.Append("INNER JOIN Word W ON BQW.WordId = W.Id ");
            query.Append("INNER JOIN BusinessQuestion BQ ON BQW.BusinessQuestionId = BQ.Id ");
            query.Append("INNER JOIN EnterpriseBusinessQuestion EBQ ON BQ.Id = EBQ.BusinessQuestionId ");
            query.Append("WHERE BQW.WordPurpose IN (1,2) AND BQ.Status NOT LIKE '%\":4,%' ");
            return _db.GetWordData<BusinessQuestionCustom>(query.ToString());
        }

        public IEnumerable<BusinessQuestion> GetDuplicateBusinessQuestion(int wordPurpose, int businessQuestionId, string businessQuestionName)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM BusinessQuestionWord BQW INNER JOIN Word W ON BQW.WordId = W.Id INNER JOIN BusinessQuestion BQ ON BQW.BusinessQuestionId = BQ.Id WHERE BQW.WordPurpose = " + wordPurpose);
            // Leaves out the question being checked, so an existing question is not reported as
            // its own duplicate.
            query.Append(" AND BusinessQuestionId != " + businessQuestionId);
            query.Append(" AND BQW.Status NOT LIKE '%\":4,%'");
            // The bound name is not wrapped in wildcards, so LIKE must match the whole value
            // unless the caller's text contains % or _.
            query.Append(" AND " + (isSql ? "W.Value" : "lower(W.Value)") + " like " + ParameterPrefix + "name");
            query.Append(" AND BQ.Status NOT LIKE '%\":4,%' ");
            var sqlParameterCollection = new DynamicParameters();
            sqlParameterCollection.AddDynamicParams(new { name = businessQuestionName.ToLower() });
            return _db.GetData<BusinessQuestion>(query.ToString(), sqlParameterCollection);
        }

        public IEnumerable<BusinessQuestion> GetBusinessQuestionByName(int wordPurpose, string businessQuestionName)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM BusinessQuestionWord BQW INNER JOIN Word W ON BQW.WordId = W.Id INNER JOIN BusinessQuestion BQ ON BQW.BusinessQuestionId = BQ.Id WHERE BQW.WordPurpose = " + wordPurpose);
            query.Append(" AND BQW.Status NOT LIKE '%\":4,%'");
            query.Append(" AND " + (isSql ? "W.Value" : "lower(W.Value)") + " Like " + ParameterPrefix + "name");
            query.Append(" AND BQ.Status NOT LIKE '%\":4,%' ");
            var sqlParameterCollection = new DynamicParameters();
            sqlParameterCollection.AddDynamicParams(new { name = businessQuestionName.ToLower() });
            return _db.GetData<BusinessQuestion>(query.ToString(), sqlParameterCollection);
        }

    }
}
