/*
 * Models a tenant whose optional settings are kept as JSON text in SettingsJson and read through
 * IsPermissionOnMetaItemRequired and Settings. Both go through GetDtoObject, which deserializes
 * with Newtonsoft.Json. When the text is null or empty, GetDtoObject substitutes a default JSON
 * object with the flag false. Only the flag's setter writes SettingsJson back, and it reserializes
 * the whole settings object.
 */
using Newtonsoft.Json;
using TestSyncLibrary.DapperExtensions.Mappers;

namespace TestSyncLibrary.Repository.Models
{
    public class AspNetTenant : EntityBase<string>, IEntity<string>
    {
        public string TenantName { get; set; }
        public string ConnectionString { get; set; }
        public string MongoConnectionString { get; set; }
        public string MongoUserName { get; set; }
        public string MongoPassword { get; set; }
        public string SettingsJson { get; set; }
        [IgnoreProperty]
        public bool IsPermissionOnMetaItemRequired
        {
            // The backing field is reset to true on every read and then replaced by the settings
            // value. It therefore stays true only when deserialization yields null, as for the
            // JSON text "null". An empty SettingsJson gives false.
            get
            {
                isPermissionOnMetaItemRequired = true;
                var objOrg = GetDtoObject<ICTenantSettings>(SettingsJson);
                if (objOrg != null)
                {
                    isPermissionOnMetaItemRequired = objOrg.IsPermissionOnMetaItemRequired;
                }
                return isPermissionOnMetaItemRequired;
            }
            // With an empty SettingsJson the default object is built and serialized, so setting
            // the flag fills SettingsJson with a full settings object whose other fields are null.
            set
            {
                isPermissionOnMetaItemRequired = value;
                var objOrg = GetDtoObject<ICTenantSettings>(SettingsJson);
                if (objOrg != null)
                {
                    objOrg.IsPermissionOnMetaItemRequired = isPermissionOnMetaItemRequired;
                    SettingsJson = GetStringFromObject<ICTenantSettings>(objOrg);
                }
            }
        }
        private bool isPermissionOnMetaItemRequired = false;

        [IgnoreProperty]
        public ICTenantSettings Settings
        {
            // Returns a fresh object on each call and has no setter, so edits to it are lost. The
            // fallback with an empty SharePointUrl applies only when deserialization gives null.
            get
            {
                var objOrg = GetDtoObject<ICTenantSettings>(SettingsJson);
                if (objOrg != null)
                {
                    return objOrg;
                }
                return new ICTenantSettings() { IsPermissionOnMetaItemRequired = false, SharePointUrl = string.Empty };
            }
        }
        public override string ToString()
        {
            return string.Format("{0} => {1}", TenantName, ConnectionString);
        }
        private string GetStringFromObject<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
        private T GetDtoObject<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                //Set Default Option
                json = "{IsPermissionOnMetaItemRequired:false}";
            }
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
    public class ICTenantSettings
    {
        public bool IsPermissionOnMetaItemRequired { get; set; }
        public string SharePointUrl {  get; set; }
        public string SharePointLanguage {  get; set; }
        public string OrderId { get; set; }
    }
}
