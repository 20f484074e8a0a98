/*
 * Two request types: one pairs an Id with a Name, and the other pairs an Id with an
 * IncludeCategoryName flag over relation property DTOs.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.MetaItemRelationPropertyActions
{
    public class MetaItemRelationPropertyByNameRequest : AbstractRequest
    {
        public int Id { get; set; }
        public string Name { get; set; }

    }

    public class MetaItemRelationPropertyListRequest : AbstractRequest<MetaItemRelationPropertyDto>
    {
        public int Id { get; set; }
        public bool IncludeCategoryName { get; set; }
    }
}
