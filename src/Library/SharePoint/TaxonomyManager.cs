/*
 * Declares a SharePoint entity manager whose constructor only forwards the site URL, credentials
 * and export data to its EntityManager base.
 */
using PnP.Framework.Diagnostics;
using System.Text.Json;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Library.SharePoint
{
    public class TaxonomyManager : EntityManager
    {
        public TaxonomyManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto)
            : base(siteUrl, credentials, exportDto)
        { 
        }
    }
}
