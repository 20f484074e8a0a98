using Microsoft.SharePoint.Client;
using System.Net;

namespace TestSyncLibrary.Library.SharePoint
{
    /// <summary>
    /// Values start at 1, so a default value of 0 names no credential type.
    /// </summary>
    public enum SharePointCredentialsType
    {
        Password = 1,
        Token = 2,
        Application = 3
    }

    public interface ISharePointCredential
    {
        ClientContext CreateClientContext(string siteUrl);

        /// <summary>
        /// Sets the request credentials.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="siteUrl">The site URL.</param>
        void SetHttpRequest(ref HttpWebRequest request, string siteUrl);
    }
}
