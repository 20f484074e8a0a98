namespace TestSyncLibrary.DapperExtensions.Interfaces
{
    /// <summary>
    /// Builds the SQL text for a class map and a predicate.
    /// </summary>
    public interface ISqlGenerator
    {
        IDapperExtensionsConfiguration Configuration { get; }
    }
}
