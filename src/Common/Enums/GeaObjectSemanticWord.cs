namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// Semantic enterprise architecure object entinties type
    /// </summary>
    public enum GeaObjectSemanticWord
    {
        // db script: Id must be equals

        /// <summary>
        /// None
        /// </summary>
        None = 0,

        // Enterprise
        Enterprise = 2,

        // Perspective
        Perspective = 3,

        // Sense MI
        SenseMetaItem = 1463,

        // Relaven Relation
        RelaventRelation = 1464,

        //Business Question
        BusinessQuestion = 1465,

        // Guiding Statement
        GuidingStatement = 1466
    }
}
