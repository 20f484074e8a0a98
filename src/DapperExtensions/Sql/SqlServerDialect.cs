using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.DapperExtensions.Sql
{
    /// <summary>
    /// SQL Server: [quoted] names, @ parameters, identity read back with SCOPE_IDENTITY().
    /// </summary>
    public class SqlServerDialect : ISqlDialect
    {
        public char OpenQuote => '[';
        public char CloseQuote => ']';
        public char ParameterPrefix => '@';
        public bool SupportsMultipleStatements => true;

        public string GetIdentitySql(string tableName)
        {
            return "SELECT CAST(SCOPE_IDENTITY() AS BIGINT) AS [Id]";
        }
    }
}
