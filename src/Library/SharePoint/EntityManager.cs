/*
 * Base class for the SharePoint managers: the constructor builds one ClientContext from the
 * credentials, and Dispose releases it. UploadFile first makes sure the target folder exists
 * through CheckAndCreateFolder, then adds the file under the list's root folder, and logs failures
 * instead of throwing. GetFieldXml builds field schema strings. SetHttpRequest authenticates raw
 * web requests the same way as the context, and WriteToLogFile writes to the export's log file
 * when one is set.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using TestSyncLibrary.Common;
using LookupEntryValue = Microsoft.ProjectServer.Client.LookupEntryValue;
using System.Net;
using System.IO;
using Microsoft.SharePoint.Client.Utilities;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using User = Microsoft.SharePoint.Client.User;
using TestSyncLibrary.Common.Dto;

namespace TestSyncLibrary.Library.SharePoint
{
    public abstract class EntityManager : IDisposable
    {
        protected string siteUrl;
        protected ClientContext clientContext;
        protected SharePointCredentials Credentials;
        public EntityManager(string siteUrl, SharePointCredentials spCredentials, ExportDto exportDto)
        {
            this.siteUrl = siteUrl;
            Credentials = spCredentials;
            clientContext = Credentials.CreateClientContext(siteUrl);
            _ExportDto = exportDto;
        }
        /// <summary>
        /// Returns a new context for any URL, separate from the owned clientContext, so the caller
        /// must dispose it.
        /// </summary>
        public ClientContext CreateClientContext(string siteUrl)
        {
            return this.Credentials.CreateClientContext(siteUrl);
        }
        public string UploadFile(ClientContext clientContext, List list, string filePath, string folder = @"Images")
        {
            try
            {
                // CheckAndCreateFolder logs and swallows folder creation errors, so the upload
                // still runs and can then fail into the catch below.
                if (!string.IsNullOrEmpty(folder))
                {
                    CheckAndCreateFolder(clientContext, list, folder);
                }
                FileInfo fileInfo = new FileInfo(filePath);
                // The whole file is read into memory and sent in one request; a missing path
                // throws here and ends in the catch.
                byte[] fileBytes = System.IO.File.ReadAllBytes(filePath);

                FileCreationInformation fileCreationInformation = new FileCreationInformation();
                fileCreationInformation.Content = fileBytes;
                // Overwrite replaces an existing file with the same name instead of failing.
                fileCreationInformation.Overwrite = true;
                // With an empty or null folder the file goes straight into the list root.
                fileCreationInformation.Url = (list.RootFolder.ServerRelativeUrl + "/" + (string.IsNullOrEmpty(folder) ? "" : folder + "/") + fileInfo.Name);
                Microsoft.SharePoint.Client.File fileUploaded = list.RootFolder.Files.Add(fileCreationInformation);
                clientContext.Load(fileUploaded);
                clientContext.ExecuteQuery();

                // The result is server-relative: root '/sites/a/Docs', folder 'Images' and file
                // 'pic.png' give '/sites/a/Docs/Images/pic.png'.
                return fileCreationInformation.Url;
            }
            catch (Exception exc)
            {
                Logger.Info( $"UploadFile filePath:{filePath} folder:{folder}") ;
                Logger.Error(exc);
                // Callers can only detect failure by this empty string, because the exception is
                // just logged.
                return string.Empty;
            }
        }

        private void CheckAndCreateFolder(ClientContext clientContext, List list, string folderName)
        {
            Folder folder;
            // Any server error other than not-found is thrown from here to the caller, which for
            // UploadFile is its catch.
            if (!clientContext.Web.TryGetFolderByServerRelativeUrl($"{list.RootFolder.ServerRelativeUrl}/{folderName}", out folder))
            {
                try
                {
                    Folder projectsFolder = list.RootFolder;
                    clientContext.Load(projectsFolder);
                    // The root folder is loaded in its own round trip. CreateFolder and Update are
                    // then sent together by the second ExecuteQuery.
                    clientContext.ExecuteQuery();
                    projectsFolder.CreateFolder(folderName);
                    projectsFolder.Update();
                    clientContext.ExecuteQuery();
                }
                catch (Exception exc)
                {
                    Logger.Info($"CheckAndCreateFolder {folderName}");
                    Logger.Error(exc);
                }
            }
        }
        /// <summary>
        /// Field schema for AddFieldAsXml. SharePoint takes the internal name from DisplayName, so
        /// the field is declared under the wanted internal name and callers set its title
        /// afterwards. A "Date" value type makes a date-only field; the choices (a CHOICES element)
        /// and a default go in as child elements, and attributes is appended to the Field element.
        /// </summary>
        protected static string GetFieldXml(string internalName, string type, string defaultValue, string choiceXml, string valueType, string attributes)
        {
            string name = System.Security.SecurityElement.Escape(internalName);
            string format = valueType == "Date" ? " Format='DateOnly'" : string.Empty;
            string defaultElement = string.IsNullOrEmpty(defaultValue) ? string.Empty : "<Default>" + System.Security.SecurityElement.Escape(defaultValue) + "</Default>";
            // type, choiceXml and attributes are inserted unescaped, and attributes is joined with
            // no separator, so it must start with a space. Example: ('Cost', 'Number', null, '',
            // 'Text', '') gives <Field Type='Number' Name='Cost' StaticName='Cost'
            // DisplayName='Cost'></Field>.
            return "<Field Type='" + type + "' Name='" + name + "' StaticName='" + name + "' DisplayName='" + name + "'" + format + attributes + ">" + choiceXml + defaultElement + "</Field>";
        }

        protected void SetHttpRequest(ref HttpWebRequest request, string siteUrl)
        {
            // Password credentials reuse the context's network credentials; every other type sends
            // a token for siteUrl in the Authorization header.
            switch (this.Credentials.Type)
            {
                case SharePointCredentialsType.Password:
                    request.Credentials = this.clientContext.Credentials;
                    break;
                default:
                    request.Headers["Authorization"] = this.Credentials.GetToken(siteUrl);
                    break;
            }
        }

        private ExportDto _ExportDto;
        /// <summary>
        /// Write to log file
        /// </summary>
        /// <param name="content"></param>
        protected void WriteToLogFile(string content)
        {
            try
            {
                // Does nothing when no export settings or log file were given. Write errors are
                // dropped so logging can't interrupt the caller.
                if (_ExportDto != null && _ExportDto.LogFile != null)
                {
                    _ExportDto.LogFile.WriteLine(content);
                }
            }
            catch
            {
                // Ignore exceptions writing to log file
            }
        }

        public void Dispose()
        {
            if (this.clientContext != null)
            {
                this.clientContext.Dispose();
            }
        }
    }
}
