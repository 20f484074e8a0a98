using System.Runtime.Serialization;

namespace TestSyncLibrary.Actions.CommonActions
{
    /// <summary>
    /// Base class for already defined request
    /// </summary>
    public abstract class AbstractRequest<T> : ParentAbstractRequest
    {
    }

    /// <summary>
    /// Base class for direct inherit request
    /// </summary>
    public abstract class AbstractRequest : ParentAbstractRequest
    {
    }


    /// <summary>
    /// Shared fields for every request; TenantId is left out of data-contract serialization.
    /// </summary>
    public abstract class ParentAbstractRequest
    {
        [IgnoreDataMember]
        public string TenantId { get; set; }
        public int? ModifiedBy { get; set; }

        public int OrgId { get; set; }
        public string Culture { get; set; }
    }
}
