/*
 * Turns a class map into SQL text for the configured dialect. Names are wrapped in the dialect's
 * quote characters, values appear only as prefix-plus-name placeholders, and ignored properties
 * are left out of the column lists. Select and Count build their WHERE clause from the predicate,
 * which adds its values to the caller's parameters dictionary. Insert, Update and Delete expect
 * the entity itself to supply parameters named after its properties.
 */
using TestSyncLibrary.DapperExtensions.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.DapperExtensions.Sql
{
    /// <summary>
    /// Builds SELECT, COUNT, INSERT, UPDATE and DELETE text for a class map in the configured
    /// dialect. Values always travel as parameters named after the properties.
    /// </summary>
    public class SqlGenerator : ISqlGenerator
    {
        public SqlGenerator(IDapperExtensionsConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IDapperExtensionsConfiguration Configuration { get; }

        private ISqlDialect Dialect => Configuration.Dialect;

        public string GetTableName(IClassMapper map)
        {
            return Quote(map.TableName);
        }

        public string GetColumnName(IClassMapper map, string propertyName, bool qualify)
        {
            // Single throws when no property, or more than one, has this name, so sort and
            // predicate names must match a mapped property name exactly; ignored properties are
            // still found.
            var property = map.Properties.Single(p => p.Name == propertyName);
            // With qualify, SQL Server gives [Person].[Name]; without it, [Name].
            return (qualify ? GetTableName(map) + "." : "") + Quote(property.ColumnName);
        }

        public string Select(IClassMapper map, IPredicate predicate, IList<ISort> sort, IDictionary<string, object> parameters)
        {
            var columns = string.Join(", ", Columns(map).Select(p => GetColumnName(map, p.Name, true)));
            var sql = $"SELECT {columns} FROM {GetTableName(map)}{Where(predicate, parameters)}";
            if (sort != null && sort.Count > 0)
            {
                sql += " ORDER BY " + string.Join(", ", sort.Select(s => GetColumnName(map, s.PropertyName, true) + (s.Ascending ? " ASC" : " DESC")));
            }
            return sql;
        }

        public string Count(IClassMapper map, IPredicate predicate, IDictionary<string, object> parameters)
        {
            return $"SELECT COUNT(*) AS {Quote("Total")} FROM {GetTableName(map)}{Where(predicate, parameters)}";
        }

        public string Insert(IClassMapper map)
        {
            // Identity keys are left out so the database generates them; e.g. int Id and Name give
            // INSERT INTO [T] ([Name]) VALUES (@Name).
            var columns = Columns(map).Where(p => p.KeyType != KeyType.Identity).ToList();
            return $"INSERT INTO {GetTableName(map)} ({string.Join(", ", columns.Select(p => Quote(p.ColumnName)))}) " +
                   $"VALUES ({string.Join(", ", columns.Select(p => Dialect.ParameterPrefix + p.Name))})";
        }

        public string Update(IClassMapper map)
        {
            // Only non-key columns are set, so the key never changes; it is matched in KeyWhere.
            var sets = Columns(map).Where(p => p.KeyType == KeyType.NotAKey).Select(p => $"{Quote(p.ColumnName)} = {Dialect.ParameterPrefix}{p.Name}");
            return $"UPDATE {GetTableName(map)} SET {string.Join(", ", sets)}{KeyWhere(map)}";
        }

        public string Delete(IClassMapper map)
        {
            return $"DELETE FROM {GetTableName(map)}{KeyWhere(map)}";
        }

        public string IdentitySql(IClassMapper map)
        {
            // With OracleDialect this throws NotSupportedException.
            return Dialect.GetIdentitySql(GetTableName(map));
        }

        private IEnumerable<IPropertyMap> Columns(IClassMapper map)
        {
            return map.Properties.Where(p => !p.Ignored);
        }

        private string KeyWhere(IClassMapper map)
        {
            // Single requires exactly one key property in the map, counting ignored ones; none or
            // several throw.
            var key = map.Properties.Single(p => p.KeyType != KeyType.NotAKey);
            return $" WHERE {Quote(key.ColumnName)} = {Dialect.ParameterPrefix}{key.Name}";
        }

        private string Where(IPredicate predicate, IDictionary<string, object> parameters)
        {
            // A null predicate adds no WHERE clause, so every row matches.
            return predicate == null ? "" : " WHERE " + predicate.GetSql(this, parameters);
        }

        private string Quote(string name)
        {
            return Dialect.OpenQuote + name + Dialect.CloseQuote;
        }
    }
}
