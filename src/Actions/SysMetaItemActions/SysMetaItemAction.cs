using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Microsoft.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.DapperExtensions.Mappers;
using TestSyncLibrary.DapperExtensions.Sql;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    /// <summary>
    /// System reads that go beyond the tenant database. The tenant's licence is held in the
    /// tenant-management database (the encrypted "TenantMgmtConnection" connection string, the
    /// same one UserAction counts the tenant's users in), on the tenant's AspNetOrder: the number
    /// of users in its order info is the number of users the licence allows.
    /// </summary>
    public class SysMetaItemAction : AbstractAction
    {
        private const string TenantMgmtConnectionName = "TenantMgmtConnection";

        private string tenantName;

        public SysMetaItemAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase, string tenantName) : base(TenantDbContext, MongoDatabase)
        {
            this.tenantName = tenantName;
        }

        /// <summary>
        /// GET the licence of the tenant request.TenantId: LicenceInfo.Count is the number of users
        /// it allows, with 200. There is no default: when the licence cannot be read (no tenant,
        /// no tenant-management connection, no order or several, no positive number of users, any
        /// error) the answer carries no LicenceInfo and a 400/404/500 status, so it never reads as
        /// a licence.
        /// </summary>
        public LicenceResponse Get(ValidateLicenceRequest request)
        {
            LicenceResponse response = new LicenceResponse();
            try
            {
                if (request == null || string.IsNullOrWhiteSpace(request.TenantId))
                {
                    response.StatusCode = "400";
                    response.StatusMessage = Resource.InvalidRequestMessage;
                    return response;
                }
                string tenant = string.IsNullOrEmpty(tenantName) ? request.TenantId : tenantName;

                ConnectionStringSettings tenantMgmtConnection = ConfigurationManager.ConnectionStrings[TenantMgmtConnectionName];
                if (tenantMgmtConnection == null || string.IsNullOrWhiteSpace(tenantMgmtConnection.ConnectionString))
                {
                    response.StatusCode = "500";
                    response.StatusMessage = string.Format("The licence of tenant {0} cannot be read: the {1} connection string is not configured.", tenant, TenantMgmtConnectionName);
                    return response;
                }

                IGenericDatabase tenantMgmtDb = GetDataBaseConnection(CryptorEngine.Decrypt(tenantMgmtConnection.ToString(), true));
                try
                {
                    List<AspNetOrder> orders = tenantMgmtDb.GetList<AspNetOrder>(Predicates.Field<AspNetOrder>(o => o.TenantId, Operator.Eq, request.TenantId)).ToList();
                    if (orders.Count == 0)
                    {
                        response.StatusCode = "404";
                        response.StatusMessage = string.Format(Resource.RecordNotFound, "Licence");
                        return response;
                    }
                    if (orders.Count > 1)
                    {
                        // Which order's licence counts is not known, so none is taken.
                        response.StatusCode = "500";
                        response.StatusMessage = string.Format("The licence of tenant {0} cannot be read: the tenant has {1} orders.", tenant, orders.Count);
                        return response;
                    }

                    string users = orders[0].Info.Users;
                    if (!int.TryParse(users != null ? users.Trim() : null, out int allowedUsers) || allowedUsers <= 0)
                    {
                        response.StatusCode = "500";
                        response.StatusMessage = string.Format("The licence of tenant {0} cannot be read: order {1} gives no positive number of users.", tenant, orders[0].OrderNumber);
                        return response;
                    }

                    response.LicenceInfo = new LicenceInfo { Count = allowedUsers };
                    response.StatusCode = "200";
                    return response;
                }
                finally
                {
                    (tenantMgmtDb as IDisposable)?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.LicenceInfo = null;
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Opens the tenant-management database as UserAction does: SQL Server unless the string is
        /// one that OracleConnection accepts.
        /// </summary>
        private IGenericDatabase GetDataBaseConnection(string connectionString)
        {
            if (IsSqlServer(connectionString))
            {
                var dbConnection = new SqlConnection(connectionString);
                var dapperExtensionsConfiguration = new DapperExtensionsConfiguration(typeof(AutoClassMapper<>), new List<Assembly>(), new SqlServerDialect());
                return new Database(dbConnection, new SqlGenerator(dapperExtensionsConfiguration), true);
            }
            else
            {
                var dbConnection = new OracleConnection(connectionString);
                var dapperExtensionsConfiguration = new DapperExtensionsConfiguration(typeof(AutoClassMapper<>), new List<Assembly>(), new OracleDialect());
                return new Database(dbConnection, new SqlGenerator(dapperExtensionsConfiguration), false);
            }
        }

        private bool IsSqlServer(string connectionString)
        {
            try
            {
                using (var dbConnection = new OracleConnection(connectionString))
                {
                    return false;
                }
            }
            catch
            {
                return true;
            }
        }
    }
}
