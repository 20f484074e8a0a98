/*
 * Response wrapping a single meta item DTO, which stays null unless it is assigned.
 */
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class SysMetaItemResponse : AbstractResponse
    {
        public MetaItemDto MetaItem { get; set; }
    }
}
