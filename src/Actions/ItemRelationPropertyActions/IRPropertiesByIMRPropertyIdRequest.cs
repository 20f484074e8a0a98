/*
 * Request holding one relation id, deriving from no request base class.
 */
namespace TestSyncLibrary.Actions.ItemRelationPropertyActions
{
    public class IRPropertiesByIMRPropertyIdRequest
    {
        public int RelationId { get; set; }
    }
}
