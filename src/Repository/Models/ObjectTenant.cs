/*
 * A tenant model with an int Id, a name, a connection string, a tenant id and a SharePoint URL.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class ObjectTenant:EntityBase<int>
    {
        public string Name { get; set; }
        public string ConnectionString { get; set; }
        public string TenantId { get; set; }
        public string SharePointUrl { get; set; }
        
    }
}
