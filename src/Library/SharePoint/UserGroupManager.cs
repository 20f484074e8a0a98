using Microsoft.SharePoint.Client;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Library.SharePoint
{
    /// <summary>
    /// The manager class operating with the groups
    /// </summary>
    public class UserGroupManager : EntityManager
    {

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="credentials"></param>
        public UserGroupManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto)
            : base(siteUrl, credentials, exportDto)
        {
        }

        #endregion
    }
}
