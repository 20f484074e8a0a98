/*
 * Request for one relation property by Id, with an IncludeCategoryName flag.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertyRequest : AbstractRequest<MetaItemRelationPropertyDto>
    {
        public int Id { get; set; }
        public bool IncludeCategoryName { get; set; }
    }
}
