namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// Semantic word entity types
    /// </summary>
    public enum SemanticWord
    {
        // Sense: Semantic ids must be equals

        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// GeaObject
        /// </summary>
        GeaObject = 1,

        /// <summary>
        /// MetaItem
        /// </summary>
        MetaItem = 24,

        /// <summary>
        /// MetaItemType
        /// </summary>
        MetaItemType = 11,

        /// <summary>
        /// MetaItemPropertyType
        /// </summary>
        MetaItemPropertyType = 21,

        /// <summary>
        /// MetaItemProperty
        /// </summary>
        MetaItemProperty = 27,

        /// <summary>
        /// MetaItemRelationProperty
        /// </summary>
        MetaItemRelationProperty = 1501,

        /// <summary>
        /// ItemProperty
        /// </summary>
        ItemProperty = 32,

        /// <summary>
        /// ItemRelationProperty
        /// </summary>
        ItemRelationProperty = 1502,

        /// <summary>
        /// Template
        /// </summary>
        Template = 1312,

        /// <summary>
        /// GeaObjectProperty
        /// </summary>
        GeaObjectProperty = 1467,
    }
}
