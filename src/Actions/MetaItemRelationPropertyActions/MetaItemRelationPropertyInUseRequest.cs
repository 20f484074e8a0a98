/*
 * Request that carries only the Id of a relation property.
 */
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertyInUseRequest : AbstractRequest
    {
        public int Id { get; set; }
    }

}
