namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// XMLExportOptions enum class
    /// </summary>
    public enum XMLExportOptions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// KnowledgeCard
        /// </summary>
        KnowledgeCard = 1,

        /// <summary>
        /// MetaDataSchema
        /// </summary>
        MetaDataSchema = 2,

        /// <summary>
        /// FromItem
        /// </summary>
        FromItem = 3,
    }
}
