namespace TestSyncLibrary.Common.Util
{
    /// <summary>
    /// Licence details of a tenant; Count is the number of licence entries, which is the number
    /// of users the tenant may have.
    /// </summary>
    public class LicenceInfo
    {
        public int Count { get; set; }
    }
}
