/*
 * Holds the default mapper type, the mapping assemblies and the read-only SQL dialect, and returns
 * the class map for an entity type given either as a Type or as a generic argument.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TestSyncLibrary.DapperExtensions.Interfaces
{
    public interface IDapperExtensionsConfiguration
    {
        Type DefaultMapper { get; }
        IList<Assembly> MappingAssemblies { get; }
        ISqlDialect Dialect { get; }

        IClassMapper GetMap(Type entityType);
        IClassMapper GetMap<T>() where T : class;
        void ClearCache();
        Guid GetNextGuid();
    }
}
