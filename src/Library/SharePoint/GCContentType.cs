/*
 * Plain data holder pairing an Id string with a Name string, with no logic.
 */
using TestSyncLibrary.Common.Constants;
using TestSyncLibrary.Common.Dto;
using Microsoft.SharePoint.Client;

namespace TestSyncLibrary.Library.SharePoint
{
    public class GCContentType
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
