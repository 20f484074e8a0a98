namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// Ids of the enterprises that the system itself provides.
    /// </summary>
    public enum SystemEnterprise
    {
        /// <summary>
        /// The system enterprise, which hosts the system meta items (WebMethodGroup, WebMethod,
        /// ...); organisations have higher ids.
        /// </summary>
        TestSync = 1,
    }
}
