/*
 * Grants a list of users a sharing role on the current web through WebSharingManager.
 * ApplySiteUserPermission builds one role assignment per user and sends them all in a single
 * update. It logs the message of any exception instead of throwing.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Sharing;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using Role = Microsoft.SharePoint.Client.Sharing.Role;

namespace TestSyncLibrary.Library.SharePoint
{
    /// <summary>
    /// Class for managing SharePoint users.
    /// </summary>
    public class UserManager : EntityManager
    {
        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="credentials"></param>
        public UserManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto)
            : base(siteUrl, credentials, exportDto)
        {
        }
        #endregion

        #region Public APIs
        /// <summary>
        /// Each entry in userList is used unchanged as the UserId, and an empty list still sends an
        /// update with no assignments.
        /// </summary>
        public void ApplySiteUserPermission(List<string> userList, string role)
        {
            try
            {
                var rootWeb = clientContext.Web;
                clientContext.Load(rootWeb);
                clientContext.ExecuteQuery();
                List<UserRoleAssignment> roleAssignments = new List<UserRoleAssignment>();
                foreach (string u in userList)
                {
                    // Every user gets the role named by the role parameter, or Role.View if it is not recognised.
                    roleAssignments.Add(new UserRoleAssignment { UserId = u, Role = Enum.TryParse(role, true, out Role parsedRole) ? parsedRole : Role.View });
                }
                // The update is only queued here; the ExecuteQuery that follows sends it to the
                // server.
                WebSharingManager.UpdateWebSharingInformation(clientContext, clientContext.Web, roleAssignments, true, null, true, true);
                clientContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                Logger.Error("ApplySiteUserPermission : " + ex.Message);
            }
        }
        #endregion
    }
}
