/*
 * Implements ISharePointCredential with a NetworkCredential built from a user name and password,
 * and attaches it to outgoing HttpWebRequest objects.
 */
using System.Net;
using Microsoft.SharePoint.Client;

namespace TestSyncLibrary.Library.SharePoint
{
    public class SharePointNetworkCredential : ISharePointCredential
    {
        public ICredentials Credentials { get; set; }

        #region ctors
        public SharePointNetworkCredential(string userName, string password)
        {
            this.Credentials = new NetworkCredential(userName, password);
        }
        #endregion ctors

        #region instance methods

        public ClientContext CreateClientContext(string siteUrl)
        {
            return null;
        }

        public void SetHttpRequest(ref HttpWebRequest request, string siteUrl)
        {
            // The siteUrl argument is ignored, so the same credential goes on every request.
            request.Credentials = this.Credentials;
        }
        #endregion instance methods
    }
}
