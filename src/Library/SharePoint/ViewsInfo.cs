/*
 * Pairs a view name with its column names; columns starts empty, not null.
 */
using Microsoft.SharePoint.Client;

namespace TestSyncLibrary.Library.SharePoint
{
    public class ViewsInfo
    {
        public string viewName { get; set; }
        public string[] columns { get; set; }

        public ViewsInfo()
        {
            columns = new string[] { };
        }
    }
}
