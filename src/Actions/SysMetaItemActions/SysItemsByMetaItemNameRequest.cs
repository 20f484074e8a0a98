/*
 * Request carrying a name, culture, enterprise id and user id; its generic base is parameterized
 * with ItemsByMetaItemNameResponse, and the ids default to zero.
 */
using TestSyncLibrary.Actions.CommonActions;
using log4net;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Actions.SysMetaItemActions
{
    public class SysItemsByMetaItemNameRequest : AbstractRequest<ItemsByMetaItemNameResponse>
    {
        public string Name { get; set; }
        public string Culture { get; set; }
        public int EnterpriseId { get; set; }
        public int UserId { get; set; }
    }
}
