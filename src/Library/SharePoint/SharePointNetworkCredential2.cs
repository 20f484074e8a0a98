/*
 * Implements ISharePointCredential with a NetworkCredential whose domain is optional. The same
 * credential object is attached to new ClientContext instances and to raw HttpWebRequest objects.
 */
using System.Net;
using Microsoft.SharePoint.Client;

namespace TestSyncLibrary.Library.SharePoint
{
    public class SharePointNetworkCredential2 : ISharePointCredential
    {
        public ICredentials Credentials { get; set; }

        #region ctors
        public SharePointNetworkCredential2(string userName, string password, string domain = "")
        {
            // A null or empty domain selects the two-argument constructor, so the default
            // parameter leaves the domain unset.
            if (string.IsNullOrEmpty(domain))
                this.Credentials = new NetworkCredential(userName, password);
            else
                this.Credentials = new NetworkCredential(userName, password, domain);
        }
        #endregion ctors

        #region instance methods

        public ClientContext CreateClientContext(string siteUrl)
        {
            var ctx = new ClientContext(siteUrl);
            // Only a reference is assigned, so replacing Credentials later affects only contexts
            // created after the change.
            ctx.Credentials = this.Credentials;
            return ctx;
        }

        public void SetHttpRequest(ref HttpWebRequest request, string siteUrl)
        {
            request.Credentials = this.Credentials;
        }
        #endregion instance methods
    }
}
