using System.Reflection;
using TestSyncLibrary.DapperExtensions.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.DapperExtensions.Mappers
{
    /// <summary>
    /// Convention mapper: the table is the class name, each public instance property is a column
    /// of the same name, and Id is the key (an identity when it is an int, assigned otherwise).
    /// Properties marked [IgnoreProperty] are mapped as ignored; fields are never mapped.
    /// </summary>
    public class AutoClassMapper<T> : IClassMapper where T : class
    {
        public AutoClassMapper()
        {
            Properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => (IPropertyMap)new PropertyMap(p))
                .ToList();
        }

        public string SchemaName => null;
        public string TableName => typeof(T).Name;
        public IList<IPropertyMap> Properties { get; }
        public Type EntityType => typeof(T);
    }

    /// <summary>
    /// One mapped property of an AutoClassMapper.
    /// </summary>
    public class PropertyMap : IPropertyMap
    {
        public PropertyMap(PropertyInfo propertyInfo)
        {
            PropertyInfo = propertyInfo;
            Ignored = propertyInfo.IsDefined(typeof(IgnorePropertyAttribute), true);
            if (propertyInfo.Name == "Id")
            {
                var type = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
                KeyType = type == typeof(int) || type == typeof(long) ? KeyType.Identity : KeyType.Assigned;
            }
        }

        public string Name => PropertyInfo.Name;
        public string ColumnName => PropertyInfo.Name;
        public bool Ignored { get; }
        public bool IsReadOnly => !PropertyInfo.CanWrite;
        public KeyType KeyType { get; }
        public PropertyInfo PropertyInfo { get; }
    }
}
