/*
 * Adds no members of its own: it only hands the site URL, credentials and export settings to
 * EntityManager, so it gets the shared upload, folder and logging helpers.
 */
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantAdministration;
using Folder = Microsoft.SharePoint.Client.Folder;
using File = Microsoft.SharePoint.Client.File;
using System.IO;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Library.SharePoint
  {
    #region Details documents
    public class DocumentManager : EntityManager
    {
        public DocumentManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto)
           : base(siteUrl, credentials, exportDto) { }
    }
    #endregion Details documents
  }
