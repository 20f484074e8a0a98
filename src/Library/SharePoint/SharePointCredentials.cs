/*
 * Wraps either a user name and password or a token callback, and turns it into a SharePoint
 * ClientContext for a given site URL. Password forms set the context's Credentials; the token form
 * instead adds a Bearer header to each outgoing request.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Net;

namespace TestSyncLibrary.Library.SharePoint
{
    public class SharePointCredentials
    {
        #region Properties

        private ICredentials Credentials { get; set; }
        private AccessTokenDelegate Delegate { get; set; }

        public SharePointCredentialsType Type { get; private set; }

        #endregion

        #region Constructors

        public SharePointCredentials(string userName, string? password, string domain = "")
        {
            Type = SharePointCredentialsType.Password;

            // A null or empty domain uses the two-argument NetworkCredential, so no domain is
            // attached.
            if (String.IsNullOrEmpty(domain))
            {
                Credentials = new NetworkCredential(userName, password);
            }
            else
            {
                Credentials = new NetworkCredential(userName, password, domain);
            }
        }

        /// <summary>
        /// The caller picks the type, and no domain is ever set here.
        /// </summary>
        public SharePointCredentials(string userName, string? password, SharePointCredentialsType type)
        {
            Type = type;
            Credentials = new NetworkCredential(userName, password);
        }

        /// <summary>
        /// Credentials stays unset, so CreateClientContext takes the token path.
        /// </summary>
        public SharePointCredentials(AccessTokenDelegate del)
        {
            Type = SharePointCredentialsType.Token;
            Delegate = del;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Needs an instance built with a callback; this simply returns the callback's result for
        /// the URL.
        /// </summary>
        public string GetToken(string siteUrl)
        {
            return Delegate(siteUrl);
        }

        public ClientContext CreateClientContext(string siteUrl)
        {
            // Password credentials sign the context itself; the SOAP posts read them back from
            // clientContext.Credentials.
            if (Delegate == null)
            {
                return new ClientContext(siteUrl) { Credentials = Credentials };
            }
            var context = new ClientContext(siteUrl);
            // The handler calls the callback on every request, so each request carries whatever
            // token it returns at that moment.
            context.ExecutingWebRequest += (sender, e) =>
            {
                e.WebRequestExecutor.RequestHeaders["Authorization"] = "Bearer " + Delegate(siteUrl);
            };
            return context;
        }

        #endregion

        #region Delegates

        public delegate string? AccessTokenDelegate(string url);

        #endregion
    }
}
