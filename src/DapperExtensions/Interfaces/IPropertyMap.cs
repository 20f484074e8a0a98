/*
 * Maps one entity property to its column, with its reflection PropertyInfo, its key kind, and its
 * ignored and read-only flags.
 */
using System.Reflection;
using TestSyncLibrary.DapperExtensions.Enums;

namespace TestSyncLibrary.DapperExtensions.Interfaces
{
    public interface IPropertyMap
    {
        string Name { get; }
        string ColumnName { get; }
        bool Ignored { get; }
        bool IsReadOnly { get; }
        KeyType KeyType { get; }
        PropertyInfo PropertyInfo { get; }
    }
}
