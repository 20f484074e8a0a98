/*
 * Plain holder for a web's GUID, title and server-relative URL; it has no behaviour of its own.
 */
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Constants;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Library.SharePoint
{
    public class SPMyWeb
    {
        public string WebGUID { get; set; }
        public string Title { get; set; }
        public string ServerRelativeUrl { get; set; }
    }
}
