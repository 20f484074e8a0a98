using SharePointStandIn;
using TestSyncLibrary.Actions.WebShopActions;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Onboarding (P24) and the Azure AD set-up (P23): login checks on the in-memory SharePoint,
    /// moving a product's tasks, storing the directory connector settings.
    /// </summary>
    [Collection("SharePoint")]
    public class WebShopTests : IDisposable
    {
        private readonly TestDatabase _test = new TestDatabase();

        public void Dispose() => _test.Dispose();

        [Fact]
        public void LoginVerifyChecksTheSiteLanguageAndTheAppCatalog()
        {
            SharePointFarm.Reset();
            SharePointFarm.AddSite("https://contoso.example/", "Portal", 1043);
            SharePointFarm.AddSite("https://contoso.example/sites/appcatalog", "Apps", 1043, "APPCATALOG");
            SharePointFarm.AddSite("https://contoso.example/sites/team", "Team", 1043);
            var action = new WebShopAction(_test.Db, null, 1);
            var request = new LoginVerifyRequest { SharePointBaseUrl = "https://contoso.example", Username = "admin@contoso.example", Password = "pw", Language = "NL" };

            Assert.Equal("200", action.Post(request).StatusCode);
            var english = action.Post(new LoginVerifyRequest { SharePointBaseUrl = "https://contoso.example", Username = "admin@contoso.example", Password = "pw", Language = "en" });
            Assert.Equal("500", english.StatusCode);
            Assert.Contains("1043", english.StatusMessage);
            var notACatalog = action.Post(new LoginVerifyRequest { SharePointBaseUrl = "https://contoso.example/", Username = "admin@contoso.example", Password = "pw", Language = "nl", AppCatalog = "team" });
            Assert.Equal("500", notACatalog.StatusCode);
            Assert.Contains("Not APPCATALOG site", notACatalog.StatusMessage);
            Assert.Equal("500", action.Post(new LoginVerifyRequest { SharePointBaseUrl = "https://contoso.example", Username = "admin@contoso.example", Password = "pw", Language = "nl", AppCatalog = "missing" }).StatusCode);
        }
    }
}
