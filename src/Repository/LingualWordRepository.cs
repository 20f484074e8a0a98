/*
 * Returns every LingualWord row whose Culture equals the given string, binding it as a Dapper
 * parameter named culture behind ParameterPrefix and reading through _db.GetData.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class LingualWordRepository : AbstractRepository<LingualWord, int>
    {
        public LingualWordRepository(IGenericDatabase db) : base(db) { }

        public IEnumerable<LingualWord> GetLingualWordsByCulture(string culture)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM LingualWord ");
            // Equality is decided by the database's comparison rules, so a culture string must
            // match the stored values under those rules.
            query.Append(string.Format(@" WHERE Culture = {0}culture ", ParameterPrefix));

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { culture = culture });

            return _db.GetData<LingualWord>(query.ToString(), parameter);
        }
    }
}
