/*
 * Response holding a list of component DTOs; ComponentList has no initializer, so it defaults to
 * null.
 */
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class ComponentListResponse : AbstractResponse
    {
        public List<ComponentListDto> ComponentList { get; set; }
    }
}
