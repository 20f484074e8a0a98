using Dapper;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// AspNetUsers repository
    /// </summary>
    public class AspNetUserRepository : AbstractRepository<AspNetUsers, string>
    {
        IDatabase dbCon;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="db"></param>
        public AspNetUserRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        /// <summary>
        /// This method is used to get ASP Net User by Email
        /// </summary>
        /// <returns></returns>
        public IList<AspNetUsers> GetUserByEmail(string email)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM AspNetUsers ");
            // The value is lowercased and compared with LIKE. When not using SQL the column is
            // lowercased too, so the match ignores case; % and _ in the email act as wildcards. A
            // null email throws.
            query.Append($" WHERE {(isSql ? "UserName" : "lower(UserName)")} like {ParameterPrefix}email");
            var sqlParameterCollection = new DynamicParameters();
            sqlParameterCollection.AddDynamicParams(new { email = email.ToLower() });
            return _db.GetData<AspNetUsers>(query.ToString(), sqlParameterCollection).ToList();
        }

        /// <summary>
        /// This method is used to delete ASP Net User 
        /// </summary>
        /// <returns></returns>
        public bool DeleteASPNetUser(string id)
        {
            string query = $"DELETE FROM AspNetUsers WHERE ID = {ParameterPrefix}Id";
            return dbCon.Connection.Execute(query, new { Id = id }) > 0;
        }

        /// <summary>
        /// This method is used to update the entity By Id
        /// </summary>
        /// <returns></returns>
        public bool UpdateASPNetUser(AspNetUsers aspUser)
        {
            int execute = 0;
            // The password hash is written only when one is supplied, so an empty hash keeps the
            // stored one.
            if (!string.IsNullOrEmpty(aspUser.PasswordHash))
            {
                // UserName is always set to the email, keeping the two in step.
                execute = dbCon.Connection.Execute($"update AspNetUsers set Name={ParameterPrefix}name,Email= {ParameterPrefix}email,TenantId={ParameterPrefix}tenant, PasswordHash={ParameterPrefix}passwordHash, UserName={ParameterPrefix}userName where Id={ParameterPrefix}id", new { name = aspUser.Name, email = aspUser.Email, tenant = aspUser.TenantId, passwordHash = aspUser.PasswordHash, id = aspUser.Id, userName = aspUser.Email });
            }
            else
            {
                execute = dbCon.Connection.Execute($"update AspNetUsers set Name={ParameterPrefix}name,Email= {ParameterPrefix}email,TenantId={ParameterPrefix}tenant, UserName={ParameterPrefix}userName where Id={ParameterPrefix}id", new { name = aspUser.Name, email = aspUser.Email, tenant = aspUser.TenantId, id = aspUser.Id, userName = aspUser.Email });
            }
            return execute > 0;
        }

        /// <summary>
        /// This method is used to get ASP Net User by Name and Tenant Id
        /// </summary>
        /// <returns></returns>
        public IList<AspNetUsers> GetUserByNameAndTenantId(string Name, string TenantId)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM AspNetUsers ");
            // Case handling works as in GetUserByEmail; the tenant match is exact.
            query.Append($" WHERE {(isSql ? "Name" : "lower(Name)")} like {ParameterPrefix}name and TenantId = {ParameterPrefix}tenantId");
            var sqlParameterCollection = new DynamicParameters();
            sqlParameterCollection.AddDynamicParams(new { name = Name.ToLower() });
            sqlParameterCollection.AddDynamicParams(new { tenantId = TenantId });
            return _db.GetData<AspNetUsers>(query.ToString(), sqlParameterCollection).ToList();
        }

        /// <summary>
        /// This method is used to get ASP Net User By Tenant Id
        /// </summary>
        /// <returns></returns>
        public IList<AspNetUsers> GetUserByTenantId(string TenantId)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM AspNetUsers ");
            query.Append($" WHERE TenantId = {ParameterPrefix}tenantId");
            var sqlParameterCollection = new DynamicParameters();
            sqlParameterCollection.AddDynamicParams(new { tenantId = TenantId });
            return _db.GetData<AspNetUsers>(query.ToString(), sqlParameterCollection).ToList();
        }
    }
}
