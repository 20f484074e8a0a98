using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.WebShopActions
{
    /// <summary>
    /// A document-portal login to verify: the SharePoint site, the account (or, with
    /// UseApplication, the app id and secret), the site language and the app catalogue site name
    /// ("appcatalog" when empty).
    /// </summary>
    public class LoginVerifyRequest : AbstractRequest
    {
        public string SharePointBaseUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool UseApplication { get; set; }
        public string Language { get; set; }
        public string AppCatalog { get; set; }
    }

    /// <summary>
    /// Azure AD directory sync settings: the app registration, the tenant and the domain; the
    /// preferred language ("EN" or other) picks the culture of the sync task.
    /// </summary>
    public class ADConnectorRequest : AbstractRequest
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string TenantName { get; set; }
        public string ADDomainId { get; set; }
        public string preferredLanguage { get; set; }
    }

    /// <summary>
    /// Moves the advanced tasks of Product into the organisation and assigns their roles to the
    /// admin user AdminId.
    /// </summary>
    public class MoveTasksRequest : AbstractRequest
    {
        public string Product { get; set; }
        public int AdminId { get; set; }
    }

    /// <summary>
    /// Exports the standard portal; carries no fields.
    /// </summary>
    public class ExportStandardPortalRequest : AbstractRequest
    {
    }
}
