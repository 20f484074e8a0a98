/*
 * Describes how an entity type maps to a schema, a table and a list of property maps.
 */
using System;
using System.Collections.Generic;

namespace TestSyncLibrary.DapperExtensions.Interfaces
{

    public interface IClassMapper
    {
        string SchemaName { get; }
        string TableName { get; }
        IList<IPropertyMap> Properties { get; }
        Type EntityType { get; }
    }
}
