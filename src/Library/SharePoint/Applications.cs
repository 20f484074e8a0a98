/*
 * Plain data holder for three string values describing an application; it has no logic of its own.
 */
using TestSyncLibrary.Common.Constants;
using TestSyncLibrary.Common.Dto;
using Microsoft.SharePoint.Client;

namespace TestSyncLibrary.Library.SharePoint
{
    public class Applications
    {
        public string CalnolioApp { get; set; }
        public string AppTitle { get; set; }
        public string PackageName { get; set; }
    }
}
