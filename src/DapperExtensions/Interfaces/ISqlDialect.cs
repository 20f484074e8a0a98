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
        /// <summary>
        /// True when the identity query can follow the INSERT in the same command
        /// (GetIdentitySql); otherwise the INSERT returns the key through an output parameter.
        /// </summary>
        bool SupportsMultipleStatements { get; }
        string GetIdentitySql(string tableName);
    }
}
