/*
 * Response carrying a single integer Id next to the base response fields.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertyCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }
}
