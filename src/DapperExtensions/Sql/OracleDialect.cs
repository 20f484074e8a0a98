using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.DapperExtensions.Sql
{
    /// <summary>
    /// Oracle: "quoted" names and : parameters. It runs one statement per command, so an insert
    /// returns its key through RETURNING ... INTO instead of an identity query.
    /// </summary>
    public class OracleDialect : ISqlDialect
    {
        public char OpenQuote => '"';
        public char CloseQuote => '"';
        public char ParameterPrefix => ':';
        public bool SupportsMultipleStatements => false;

        public string GetIdentitySql(string tableName)
        {
            throw new NotSupportedException("Oracle returns the key with RETURNING ... INTO.");
        }
    }
}
