/*
 * Holds two string constants whose values are spelled exactly like their names.
 */
namespace TestSyncLibrary.Actions.CommonActions
{
    public static class GetInfoConstants
    {
        public const string GET_METAMODELTASKID = "GET_METAMODELTASKID";
        public const string GET_GUIDINGSTATEMENTTASKID = "GET_GUIDINGSTATEMENTTASKID";
    }
}
