/*
 * Holds an order record whose extra details are kept as JSON text in InfoJson. The Info property
 * exposes that text as a typed OrderInfo: it serializes on set and deserializes on every get with
 * Newtonsoft.Json. OrderInfo also derives a database name and an email address from OrderNr.
 */
using Newtonsoft.Json;
using TestSyncLibrary.DapperExtensions.Mappers;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository.Models
{

    public class AspNetOrder : EntityBase<string>, IEntity<string>
    {
        public string TenantId { get; set; }
        public string OrderNumber { get; set; }
        public string OrderDate { get; set; }
        public string DatabaseVersion { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerName { get; set; }
        public string CompanyName { get; set; }
        public string ProductTitle { get; set; }
        public string InfoJson { get; set; }
        public int Status { get; set; }
        public string StatusText { get; set; }
        
        /// <summary>
        /// Each read deserializes InfoJson again, so changing a field on the returned OrderInfo
        /// leaves InfoJson unchanged. To keep an edit, read the object, change it and assign it
        /// back to Info. A null or empty InfoJson yields a blank OrderInfo instead of null.
        /// </summary>
        [IgnoreProperty]
        public OrderInfo Info
        {
            get
            {
                if (string.IsNullOrEmpty(InfoJson)) { return new OrderInfo(); }
                return JsonConvert.DeserializeObject<OrderInfo>(InfoJson);
            }
            set
            {
                InfoJson = JsonConvert.SerializeObject(value);
            }
        }

    }

    public class OrderInfo
    {
        public string OrderNr { get; set; }
        public string UserAgent { get; set; }
        public string IPAddress { get; set; }
        /// <summary>
        /// Removes every "ORDER" from OrderNr and puts "IC9_" in front, so "ORDER123" gives
        /// "IC9_123". OrderNr must be set, because Replace is called on it.
        /// </summary>
        public string DatabaseName { get { return "IC9_" + OrderNr.Replace("ORDER", string.Empty); } }
        /// <summary>
        /// Replaces "ORDER" with "SV" and appends a fixed domain, so "ORDER123" gives SV123 at that
        /// domain. Like DatabaseName, it needs OrderNr to be set.
        /// </summary>
        public string SuperEmail { get { return OrderNr.Replace("ORDER", "SV") + "@zalrezo.example"; } }
        public string CompanyName { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerName { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerLastName { get; set; }
        public string Product { get; set; }
        public string Language { get; set; }
        public string AdminEmail { get; set; }
        public string Users { get; set; }
        public string SharePointUrl { get; set; }
        public string AzureDirectoryId { get; set; }
        public string AzureClientId { get; set; }
        public string AzureClientSecret { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public string License { get; set; }
        public int LicenseMultr { get; set; } = 0;
    }

}
