namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// Word perpose enum
    /// </summary>
    public enum WordPurpose
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Name
        /// </summary>
        Name = 1,

        /// <summary>
        /// Description
        /// </summary>
        Description = 2,

        /// <summary>
        /// DisplayName
        /// </summary>
        DisplayName = 3,

        /// <summary>
        /// PropertyDefaultValue
        /// </summary>
        PropertyDefaultValue = 4,

        /// <summary>
        /// ShortName
        /// </summary>
        ShortName = 5,

        /// <summary>
        /// PropertyType
        /// </summary>
        PropertyType = 6,
    }
}
