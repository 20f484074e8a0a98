/*
 * Holds meta item type names as string constants. Most values are the constant name without its
 * Metaitem, MetaItemType or MetaItem ending, as with TaskMetaitemType holding "Task".
 */
namespace TestSyncLibrary.Actions.CommonActions
{
    public static class MetaItemTypeConstants
    {
        public const string TaskMetaitemType = "Task";
        public const string StepMetaitemType = "Step";
        public const string TemplateMetaitemType = "Template";
        public const string SystemUserMetaitemType = "SystemUser";
        public const string SystemRoleMetaitemType = "SystemRole";
        public const string PageUrlMetaitemType = "PageUrl";
        public const string SystemMetaItemType = "System";
        public const string WebMethodMetaitemType = "WebMethod";
        public const string InputParameterMetaitemType = "InputParameter";
        public const string OutputParameterMetaitemType = "OutputParameter";
        public const string WebServiceApplicationMetaItem = "WebServiceApplication";
        /// <summary>
        /// Unlike the others, this value is not the name minus its suffix: ComponentMetaitemType
        /// holds "ComponentGroup".
        /// </summary>
        public const string ComponentMetaitemType = "ComponentGroup";
    }
}
