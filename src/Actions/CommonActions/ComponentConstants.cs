/*
 * Holds a single component label string, Item_Component.
 */
namespace TestSyncLibrary.Actions.CommonActions
{
    public static class ComponentConstants
    {
        public const string Item_Component = "Item List Modifications";
    }
}
