/*
 * Looks up the label a word has in one culture, binding both values as parameters.
 */
using System.Text;
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class CultureDataRepository : AbstractRepository<CultureData, int>
    {
        public CultureDataRepository(IGenericDatabase db)
            : base(db)
        {
        }

        public CultureData GetCultureDataByWordId(int WordId, string Culture)
        {
            StringBuilder query = new StringBuilder("SELECT  Label FROM CultureData ");
            query.Append(string.Format("where WordId = {0}WordId", ParameterPrefix));
            // Culture is lowered in code, and when isSql is false the column is lowered too, so
            // "EN-us" finds "en-US"; with isSql the stored value is compared as it is.
            query.Append(string.Format(" and " + (isSql ? "Culture" : "lower(Culture)") + " = {0}Culture", ParameterPrefix));
            var arguments = new DynamicParameters();
            arguments.Add("@WordId", WordId);
            arguments.Add("@Culture", Culture.ToLower());
            // Only Label is selected, so other properties keep their defaults, and when no row
            // matches an empty CultureData is returned instead of null.
            return _db.GetData<CultureData>(query.ToString(), arguments).FirstOrDefault() ?? new CultureData();
        }
    }
}
