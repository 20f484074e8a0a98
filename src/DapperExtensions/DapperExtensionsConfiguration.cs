/*
 * Turns an entity type into its class map and keeps one map per type, so the mapper class is built
 * only once for each type. GetMap closes the open generic DefaultMapper over the requested type
 * and creates it through Activator. For a type Word and a DefaultMapper of AutoClassMapper<>, the
 * map is a new AutoClassMapper<Word>. Later calls for the same type return that same instance.
 */
using System.Collections.Concurrent;
using System.Reflection;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.DapperExtensions
{
    /// <summary>
    /// Holds the dialect and hands out one cached class map per entity type, made by the default
    /// mapper (an open generic such as AutoClassMapper&lt;&gt;).
    /// </summary>
    public class DapperExtensionsConfiguration : IDapperExtensionsConfiguration
    {
        private readonly ConcurrentDictionary<Type, IClassMapper> _maps = new ConcurrentDictionary<Type, IClassMapper>();

        public DapperExtensionsConfiguration(Type defaultMapper, IList<Assembly> mappingAssemblies, ISqlDialect sqlDialect)
        {
            DefaultMapper = defaultMapper;
            // A null assembly list becomes an empty one, so readers of MappingAssemblies need no
            // null check.
            MappingAssemblies = mappingAssemblies ?? new List<Assembly>();
            Dialect = sqlDialect;
        }

        public Type DefaultMapper { get; }
        public IList<Assembly> MappingAssemblies { get; }
        public ISqlDialect Dialect { get; }

        public IClassMapper GetMap(Type entityType)
        {
            // GetOrAdd may run the factory more than once when threads race on a new type, but
            // only one of the maps is stored and returned.
            return _maps.GetOrAdd(entityType, t => (IClassMapper)Activator.CreateInstance(DefaultMapper.MakeGenericType(t)));
        }

        public IClassMapper GetMap<T>() where T : class
        {
            return GetMap(typeof(T));
        }

        public void ClearCache()
        {
            throw new NotImplementedException();
        }

        public Guid GetNextGuid()
        {
            throw new NotImplementedException();
        }
    }
}
