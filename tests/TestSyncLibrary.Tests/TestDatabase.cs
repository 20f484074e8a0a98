using System.Reflection;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Mappers;
using TestSyncLibrary.DapperExtensions.Sql;
using TestSyncLibrary.Stubs.SqlServer;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// A fresh tenant database on the SQL Server stand-in, built exactly as SyncTool builds it.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        private readonly SqlServerStandIn _standIn = new SqlServerStandIn();

        public TestDatabase()
        {
            Db = new Database(_standIn.OpenConnection(), new SqlGenerator(new DapperExtensionsConfiguration(typeof(AutoClassMapper<>), new List<Assembly>(), new SqlServerDialect())), true);
        }

        public Database Db { get; }

        public void Dispose()
        {
            Db.Dispose();
            Db.Connection.Dispose();
            _standIn.Dispose();
        }
    }
}
