namespace TestSyncLibrary.DapperExtensions.Interfaces
{
    /// <summary>
    /// Quoting, parameter prefix and identity retrieval of one database engine.
    /// </summary>
    public interface ISqlDialect
    {
        char OpenQuote { get; }
        char CloseQuote { get; }
        char ParameterPrefix { get; }
        string GetIdentitySql(string tableName);
    }
}
