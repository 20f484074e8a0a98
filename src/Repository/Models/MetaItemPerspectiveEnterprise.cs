/*
 * A flat row that pairs a meta item, a perspective and an enterprise, each given as an id plus its
 * name.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class MetaItemPerspectiveEnterprise : Entity
    {
        public int MetaItemId { get; set; }

        public string MetaItemName { get; set; }

        public int PerspectiveId { get; set; }

        public string PerspectiveName { get; set; }

        public int EnterpriseId { get; set; }

        public string EnterpriseName { get; set; }
    }
}
