/*
 * Holds entity names as string constants, mostly listed alphabetically. In most cases the value is
 * spelled the same as the constant name. Because the values are plain strings, any code matching
 * against them must use the exact text, including case, as String.Equals is ordinal by default.
 */
namespace TestSyncLibrary.Actions.CommonActions
{
    public static class NewIControler
    {
        public const string ApplicationExportLog = "ApplicationExportLog";
        /// <summary>
        /// BusinessQuestion, BusinessQuestionWord and EnterpriseBusinessQuestion name the same
        /// model types that BusinessQuestionAction writes through its repositories.
        /// </summary>
        public const string BusinessQuestion = "BusinessQuestion";
        public const string BusinessQuestionWord = "BusinessQuestionWord";
        public const string Diagram = "Diagram";
        public const string DiagramVersion = "DiagramVersion";
        public const string Enterprise = "Enterprise";
        public const string EnterpriseBusinessQuestion = "EnterpriseBusinessQuestion";
        public const string EnterprisePerspective = "EnterprisePerspective";
        public const string EnterpriseProperty = "EnterpriseProperty";
        public const string EnterprisePropertyWord = "EnterprisePropertyWord";
        public const string EnterpriseWord = "EnterpriseWord";
        public const string GeaObjectProperty = "GeaObjectProperty";
        public const string GeaObjectPropertyWord = "GeaObjectPropertyWord";
        public const string GuidingStatement = "GuidingStatement";
        public const string GuidingStatementWord = "GuidingStatementWord";
        public const string Image = "Image";
        public const string Item = "Item";
        public const string ItemMetaitemRelation = "ItemMetaitemRelation";
        public const string ItemMetaitemRelationProperty = "ItemMetaitemRelationProperty";
        /// <summary>
        /// The value is shorter than the constant name, so code that derives the string from the
        /// name, for example with nameof, would get ItemMetaitemRelationPropertyValue rather than
        /// this text.
        /// </summary>
        public const string ItemMetaitemRelationPropertyValue = "ItemMetaitemRelPropValue";
        /// <summary>
        /// Also shortened: the value uses "Prop" while the constant name spells out "Property".
        /// </summary>
        public const string ItemMetaitemRelationPropertyWord = "ItemMetaitemRelationPropWord";
        public const string ItemProperty = "ItemProperty";
        public const string ItemPropertyWord = "ItemPropertyWord";
        public const string ItemRelation = "ItemRelation";
        /// <summary>
        /// This entry breaks the alphabetical order, sitting between ItemRelation and
        /// ItemRelationProperty.
        /// </summary>
        public const string UserRoleCategoryPermission = "UserRoleCategoryPermission";
        public const string ItemRelationProperty = "ItemRelationProperty";
        public const string ItemRelationPropertyWord = "ItemRelationPropertyWord";
        public const string ItemVersion = "ItemVersion";
        public const string ItemWord = "ItemWord";
        public const string LingualWord = "LingualWord";
        public const string MetaItem = "MetaItem";
        public const string MetaItemEnterprisePerspective = "MetaItemEnterprisePerspective";
        public const string MetaItemProperty = "MetaItemProperty";
        public const string MetaItemPropertyWord = "MetaItemPropertyWord";
        public const string MetaItemRelation = "MetaItemRelation";
        public const string MetaItemRelationProperty = "MetaItemRelationProperty";
        public const string MetaItemRelationPropertyWord = "MetaItemRelationPropertyWord";
        public const string MetaItemType = "MetaItemType";
        public const string MetaItemWord = "MetaItemWord";
        public const string Migration = "Migration";
        public const string MigrationDetails = "MigrationDetails";
        public const string Perspective = "Perspective";
        public const string PerspectiveBusinessQuestion = "PerspectiveBusinessQuestion";
        public const string PerspectiveGuidingStatement = "PerspectiveGuidingStatement";
        public const string PerspectiveProperty = "PerspectiveProperty";
        public const string PerspectivePropertyWord = "PerspectivePropertyWord";
        public const string PerspectiveWord = "PerspectiveWord";
        public const string RelaventRelation = "RelaventRelation";
        public const string RelaventRelationWord = "RelaventRelationWord";
        public const string Shape = "Shape";
        public const string ShapeWord = "ShapeWord";
        public const string TaskTemplate = "TaskTemplate";
        public const string View = "View";
        public const string ViewWord = "ViewWord";
        public const string Word = "Word";
    }
}
