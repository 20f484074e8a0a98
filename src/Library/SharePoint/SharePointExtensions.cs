/*
 * Extension methods on Web that look up a file or folder by server-relative URL and report a
 * missing one as false instead of an exception. Each loads the object and runs ExecuteQuery at
 * once, so every call costs a server round trip.
 */
using Microsoft.SharePoint.Client;
using TestSyncLibrary.Common;

namespace TestSyncLibrary.Library.SharePoint
{
    public static class SharePointExtensions
    {
        ///<summary>
        /// Overloaded method!
        /// Use like this web.GetFileByServerRelativeUrl("/host_list/SitePages/host_list_ac.aspx")
        /// Works with ServerException only.
        /// </summary>
        public static bool TryGetFileByServerRelativeUrl(this Web web, string serverRelativeUrl, out Microsoft.SharePoint.Client.File file)
        {
            var context = web.Context;
            try
            {
                file = web.GetFileByServerRelativeUrl(serverRelativeUrl);
                context.Load(file);
                context.ExecuteQuery();
                return true; 
            }
            catch (ServerException ex)
            {
                // Only a ServerException whose type name is FileNotFoundException counts as
                // missing; other server errors and any other exception reach the caller.
                if (ex.ServerErrorTypeName == "System.IO.FileNotFoundException")
                {
                    file = null;
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Same pattern for folders; a missing folder also comes back from the server as a
        /// FileNotFoundException.
        /// </summary>
        public static bool TryGetFolderByServerRelativeUrl(this Web web, string serverRelativeUrl,out Folder folder)
        {
            var context = web.Context;
            try
            {
                folder = web.GetFolderByServerRelativeUrl(serverRelativeUrl);
                context.Load(folder);
                context.ExecuteQuery();
                return true;
            }
            catch (ServerException ex)
            {
                if (ex.ServerErrorTypeName == "System.IO.FileNotFoundException")
                {
                    folder = null;
                    return false;
                }
                throw;
            }
        }

    }


}
