/*
 * Request typed on MetaItemPropertyDto that carries only an integer Id.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertyInUseDeleteRequest : AbstractRequest<MetaItemPropertyDto>
    {
        public int Id { get; set; }
    }
}
