using Dapper;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Object Tenant repository
    /// </summary>
    public class ObjectTenantRepository : AbstractRepository<ObjectTenant, int>
    {
        IDatabase dbCon;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="db"></param>
        public ObjectTenantRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        /// <summary>
        /// This method is used to get Object Tenant by name
        /// </summary>
        /// <returns></returns>
        public IList<ObjectTenant> GetTenantByName(string Name)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM ObjectTenant ");
            // Exact match on Name; returns every matching tenant, so duplicate names are all
            // listed.
            query.Append($" WHERE Name = {ParameterPrefix}name");
            var sqlParameterCollection = new DynamicParameters();
            sqlParameterCollection.AddDynamicParams(new { name = Name });
            return _db.GetData<ObjectTenant>(query.ToString(), sqlParameterCollection).ToList();
        }
        /// <summary>
        /// This method is used to delete Object Tenant 
        /// </summary>
        /// <returns></returns>
        public bool DeleteTenant(string id)
        {
            string query = $"DELETE FROM ObjectTenant WHERE ID = {ParameterPrefix}Id";
            // Returns true only when at least one row was removed.
            return dbCon.Connection.Execute(query, new { Id = id }) > 0;
        }
    }
}
