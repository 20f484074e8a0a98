/*
 * Links a host enterprise to an optional perspective. The static strings give the table name, key
 * alias and column list, plus the two link column names, which match the property names.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class EnterprisePerspective : Entity
    {
        public static List<string> Fields = new List<string>() { "Id", "HostEnterpriseId", "PerspectiveId", "Status" };
        public static string PrimaryKeyAlias = "EnterprisePerspectiveID";
        public static string TableName = "EnterprisePerspective";
        public static string PerspectiveKey = "PerspectiveId";
        public static string EnterpriseKey = "HostEnterpriseId";
        public int? PerspectiveId { get; set; }
        public int HostEnterpriseId { get; set; }
        public string Status { get; set; }
    }
}
