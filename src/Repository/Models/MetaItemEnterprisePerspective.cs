/*
 * Links one meta item id to one enterprise-perspective id, with a status.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class MetaItemEnterprisePerspective : Entity 
    {
        public int MetaItemId { get; set; }

        public int EnterprisePerspectiveId { get; set; }

        public string Status { get; set; }
    }
}
