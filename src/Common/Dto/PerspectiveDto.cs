/*
 * Extends GeaObjectDto with a self-enterprise flag, an optional enterprise id and a list of host
 * enterprise ids.
 */
namespace TestSyncLibrary.Common.Dto;

public class PerspectiveDto : GeaObjectDto
{
    public bool IsSelfEnterprise { get; set; }
    public int? SelfEnterpriseId { get; set; }
    public List<HostEnterprises> HostEnterprises { get; set; }
}

public class HostEnterprises
{
    public int EnterpriseId { get; set; }
}
