/*
 * Names of system meta items and related entity kinds, kept as strings for comparison with stored
 * names. Members declared const are copied into calling code at compile time, so callers must be
 * rebuilt to pick up a change. The static string fields are read at run time instead. Most members
 * hold a readable name such as "Task Templates", and the code relies on each value exactly as
 * written.
 */
namespace TestSyncLibrary.Actions.CommonActions
{
    public static class SystemMetaItems
    {
        public const string GeaObject = "GeaObject";
        public const string GeaObjectProperty = "GeaObjectProperty";
        public const string Enterprise = "Enterprise";
        public const string Perpsective = "Perspective";
        public const string Property = "Proeprty";
        public const string TaskTemplate = "Task Templates";
        public const string Tasks = "Tasks";
        public const string Steps = "Steps";
        public const string Views = "Views";
        public const string Roles_Generic = "Generic Roles";
        public const string Roles_Specific = "Specific Role";
        public const string Users = "Users";
        public const string SenseMetaItem = "SenseMetaItem";
        public const string RelaventRelation = "RelaventRelation";
        public const string BusinessQuestion = "Business Question";
        public const string GuidingStatement = "GuidingStatement";
        public const string MetaItem = "MetaItem";
        public const string Object = "Object";
        public const string MetaItemRelation = "MetaItemRelation";

        /// <summary>
        /// Unlike the constants around them, these are writable static fields, so an assignment
        /// anywhere changes the value for every later reader in the process.
        /// </summary>
        public static string MetaItemProperty = "MetaItemProperty";
        public static string MetaItemRelationProperty = "MetaItemRelationProperty";
        public static string Item = "Item";
        public static string ItemRelation = "ItemRelation";
        public static string ItemProperty = "ItemProperty";
        public static string ItemRelationProperty = "ItemRelationProperty";
        public static string WebServiceMetaItem = "WebService";
        public static string ImportMappings = "ImportMappings";
        public static string ImportLog = "ImportLog";

        /// <summary>
        /// Constants again, so each caller keeps the value it was compiled with.
        /// </summary>
        public const string ViewTemplates = "View Templates";
        public const string UI_Components = "UI Components";
        public const string Applicatie = "Applicatie";
        public const string WebMethodGroup = "WebMethodGroup";
    }
}
