/*
 * Plain data holder for three string values describing an application, with the same property
 * shape as Applications.
 */
using TestSyncLibrary.Common.Constants;
using TestSyncLibrary.Common.Dto;
using Microsoft.SharePoint.Client;

namespace TestSyncLibrary.Library.SharePoint
{
    public class RERApplication
    {
        public string CalnolioApp { get; set; }
        public string AppTitle { get; set; }
        public string PackageName { get; set; }
    }
}
