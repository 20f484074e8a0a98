using System.Configuration;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.UserActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    /// <summary>
    /// System reads that go beyond the tenant database. The tenant's licence is held in the
    /// tenant-management database (the encrypted "TenantMgmtConnection" connection string, where
    /// UserAction also counts the tenant's users), on the tenant's AspNetOrder: the number of users
    /// in its order info is the number of users the licence allows.
    /// </summary>
    public class SysMetaItemAction : AbstractAction
    {
        /// <summary>
        /// tenantName is taken because UserAction passes it; the licence is looked up by request.TenantId.
        /// </summary>
        public SysMetaItemAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase, string tenantName) : base(TenantDbContext, MongoDatabase)
        {
        }

        /// <summary>
        /// GET the licence of tenant request.TenantId: LicenceInfo.Count is the number of users it allows.
        /// There is no default: a licence that cannot be read (no connection string, no order or several,
        /// no positive number of users) throws, so the caller's own error handling refuses the request.
        /// </summary>
        public LicenceResponse Get(ValidateLicenceRequest request)
        {
            string connectionString = CryptorEngine.Decrypt(ConfigurationManager.ConnectionStrings["TenantMgmtConnection"].ToString(), true);
            using (var tenantMgmtDb = (IDatabase)UserAction.GetDataBaseConnection(connectionString))
            {
                AspNetOrder order = tenantMgmtDb.GetList<AspNetOrder>(Predicates.Field<AspNetOrder>(o => o.TenantId, Operator.Eq, request.TenantId)).Single();
                int allowedUsers = int.Parse(order.Info.Users);
                if (allowedUsers <= 0)
                {
                    throw new InvalidOperationException(string.Format("The order of tenant {0} gives no number of users.", request.TenantId));
                }
                return new LicenceResponse { StatusCode = "200", LicenceInfo = new LicenceInfo { Count = allowedUsers } };
            }
        }
    }
}
