namespace TestSyncLibrary.DapperExtensions.Mappers
{
    /// <summary>
    /// Marks a property or field that is not a column of the entity's table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnorePropertyAttribute : Attribute
    {
        /// <summary>
        /// The models write [IgnoreProperty(true)] or [IgnoreProperty]; the mapper only checks
        /// that the attribute is there.
        /// </summary>
        public IgnorePropertyAttribute(bool ignore = true)
        {
        }
    }
}
