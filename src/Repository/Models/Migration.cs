/*
 * Holds one migration's customer name, data source type and source and destination connection
 * strings, all as plain text.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class Migration : Entity 
    {
        public string CustomerName { get; set; }

        public string DataSourceType { get; set; }

        public string SourceConnectionString { get; set; }

        public string DestinationConnectionString { get; set; }
    }
}
