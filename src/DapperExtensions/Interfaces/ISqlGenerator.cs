/*
 * Declares how SQL text is built for a class map. In SqlGenerator, Select and Count pass their
 * parameters dictionary to the predicate, which adds its values there, so that same dictionary
 * must be sent with the returned text.
 */
using System.Collections.Generic;

namespace TestSyncLibrary.DapperExtensions.Interfaces
{
    /// <summary>
    /// Builds the SQL text for a class map and a predicate.
    /// </summary>
    public interface ISqlGenerator
    {
        IDapperExtensionsConfiguration Configuration { get; }

        string GetTableName(IClassMapper map);
        string GetColumnName(IClassMapper map, string propertyName, bool qualify);
        string Select(IClassMapper map, IPredicate predicate, IList<ISort> sort, IDictionary<string, object> parameters);
        string Count(IClassMapper map, IPredicate predicate, IDictionary<string, object> parameters);
        string Insert(IClassMapper map);
        string Update(IClassMapper map);
        string Delete(IClassMapper map);
        string IdentitySql(IClassMapper map);
    }
}
