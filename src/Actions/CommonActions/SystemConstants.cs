/*
 * Fixed text keys for view and task properties. The view keys and the web service type are
 * compile-time constants, while the task keys are static fields that can be reassigned.
 */
namespace TestSyncLibrary.Actions.CommonActions
{
    public static class SystemConstants
    {
        public const string ViewProperty_ViewCategory = "View Category";
        public const string ViewProperty_StartPoint = "Start Point";
        public const string ViewProperty_ViewType = "View Type";
        public const string WebServiceMetaitemType = "WebserviceType";

        public static string TaskProperty_PageName = "PageName";
        public static string TaskProperty_PageUrl = "PageUrl";
        public static string TaskProperty_VideoUrl = "E-Learning";
        public static string TaskProperty_Role = "GM Role";
        public static string TaskProperty_Product = "GM product";

    }
}
