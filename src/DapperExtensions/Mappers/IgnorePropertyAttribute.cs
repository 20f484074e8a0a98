namespace TestSyncLibrary.DapperExtensions.Mappers
{
    /// <summary>
    /// Marks a property or field that is not a column of the entity's table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnorePropertyAttribute : Attribute
    {
        public IgnorePropertyAttribute(bool ignore = true)
        {
            Value = ignore;
        }

        public bool Value { get; private set; }
    }
}
