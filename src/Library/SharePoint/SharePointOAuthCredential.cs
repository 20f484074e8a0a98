/*
 * Supplies bearer-token authentication: a caller-supplied delegate maps a site URL to an access
 * token. Each method writes "Bearer " plus that token into the Authorization header.
 */
using System;
using System.Net;
using Microsoft.SharePoint.Client;

namespace TestSyncLibrary.Library.SharePoint
{
    public class SharePointOAuthCredential : ISharePointCredential
    {
        public delegate string AccessTokenDelegate(string url);

        public ICredentials Credentials { get; set; }

        private AccessTokenDelegate Delegate { get; set; }

        #region ctors

        public SharePointOAuthCredential(AccessTokenDelegate del)
        {
            // A null delegate is accepted here, but fetching a token later then fails.
            this.Delegate = del;
        }

        #endregion ctors

        #region instance methods

        public ClientContext CreateClientContext(string siteUrl)
        {
            var context = new ClientContext(siteUrl);
            // The handler runs for each request the context executes, so the token is fetched
            // again every time rather than once at creation.
            context.ExecutingWebRequest += (sender, e) =>
            {
                e.WebRequestExecutor.RequestHeaders["Authorization"] = "Bearer " + Delegate(siteUrl);
            };
            return context;
        }

        public void SetHttpRequest(ref HttpWebRequest request, string siteUrl)
        {
            // Here the token is fetched once, when this method is called.
            request.Headers["Authorization"] = "Bearer " + this.Delegate(siteUrl);
        }

        #endregion instance methods
    }
}
