using TestSyncLibrary.Common.Constants;
using TestSyncLibrary.Common.Dto;
using Microsoft.SharePoint.Client;

namespace TestSyncLibrary.Library.SharePoint
{
    /// <summary>
    /// Represents a utility class used to manage SharePoint folders
    /// </summary>
    public class FolderManager : EntityManager
    {
        /// <summary>
        /// Create an instance of FolderManager
        /// </summary>
        /// <param name="siteUrl">The URL of the SharePoint site</param>
        /// <param name="credentials">The SharePoint credentials</param>
        /// <param name="exportDto">The export data object</param>
        public FolderManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto) : base(siteUrl, credentials, exportDto)
        {

        }
    }
}
