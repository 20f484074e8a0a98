/*
 * Request that identifies by integer Id the relation property to delete.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertyDeleteRequest : AbstractRequest
    {
        public int Id { get; set; }
    }
}
