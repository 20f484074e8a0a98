using Dapper;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// AspNet Order repository
    /// </summary>
    public class AspNetOrderRepository : AbstractRepository<AspNetOrder, string>
    {
        IDatabase dbCon;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="db"></param>
        public AspNetOrderRepository(IGenericDatabase db)
         : base(db)
        {
            dbCon = db as IDatabase;
        }

        /// <summary>
        /// This method is used to get ASP Net Order  by number
        /// </summary>
        /// <returns></returns>
        public AspNetOrder GetOrder(string number)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM AspNetOrder ");
            // Exact match on OrderNumber; if several rows match, only the first is returned, and
            // null when none match.
            query.Append($" WHERE OrderNumber = {ParameterPrefix}number");
            var sqlParameterCollection = new DynamicParameters();
            sqlParameterCollection.AddDynamicParams(new { number = number });
            return _db.GetData<AspNetOrder>(query.ToString(), sqlParameterCollection).FirstOrDefault();
        }
    }
}
