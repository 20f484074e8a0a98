using Dapper;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// AspNet Tenant repository
    /// </summary>
    public class AspNetTenantRepository : AbstractRepository<AspNetTenant, string>
    {
        IDatabase dbCon;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="db"></param>
        public AspNetTenantRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        /// <summary>
        /// This method is used to get ASP Net Tenant  by name
        /// </summary>
        /// <returns></returns>
        public IList<AspNetTenant> GetTenantByName(string Name)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM AspNetTenant ");
            // Exact match on TenantName; returns every match, so duplicate names all come back.
            query.Append($" WHERE TenantName = {ParameterPrefix}name");
            var sqlParameterCollection = new DynamicParameters();
            sqlParameterCollection.AddDynamicParams(new { name = Name });
            return _db.GetData<AspNetTenant>(query.ToString(), sqlParameterCollection).ToList();
        }
        /// <summary>
        /// This method is used to delete ASP Net Tenant 
        /// </summary>
        /// <returns></returns>
        public bool DeleteTenant(string id)
        {
            string query = $"DELETE FROM AspNetTenant WHERE ID = {ParameterPrefix}Id";
            // Returns true only if at least one row was deleted, so an unknown id gives false.
            return dbCon.Connection.Execute(query, new { Id = id }) > 0;
        }
    }
}
