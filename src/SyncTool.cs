/*
 * Exposes entry points that each decrypt a connection string, build a Dapper-based SQL Server
 * database object and hand it to an export, sync or item action. Each returns the action's result,
 * or an empty value after logging a failure. The database object lives in one static field that
 * each database method overwrites, so all instances share whichever connection was built last. Two
 * other methods authenticate to SharePoint with a certificate and create a list whose columns come
 * from the header row of a CSV file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.SqlClient;
using Serilog;
using System.Reflection;
using ExportActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.SharePointSyncAction;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.DapperExtensions.Mappers;
using TestSyncLibrary.DapperExtensions.Sql;
using TestSyncLibrary.Common.Util;
using Microsoft.SharePoint.Client;
using PnP.Framework;
using TestSyncLibrary.Common;
using Path = System.IO.Path;

namespace TestSyncLibrary
{
    public class SyncTool
    {
        /// <summary>
        /// Static and reassigned by each database method, so it holds the connection built by the
        /// most recent call across all instances.
        /// </summary>
        static IGenericDatabase dbContext;
        /// <summary>
        /// Returns the view data text from SharePointSyncAction, or an empty string when
        /// decryption, connection setup or the action throws.
        /// </summary>
        public string GetViewTest(int startPointId, string jobId, string tenantId, string viewName, string listName, string connectionString, string viewDirectory)
        {
            string rec_msg = "";
            try
            {
                dbContext = GetDataBaseConnection(DecryptString(connectionString));
                SharePointSyncAction sharePointSyncAction = new SharePointSyncAction(dbContext, null, 0);
                rec_msg = sharePointSyncAction.GetViewDataByViewNameAndStartPoint(startPointId, viewName, listName, jobId, tenantId, viewDirectory);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception occured in getting view");
            }
            return rec_msg;
        }

        /// <summary>
        /// Returns the item text from ItemAction.Get, or an empty string after logging any
        /// exception.
        /// </summary>
        public string GetItemName(int itemId, string connectionString)
        {
            try
            {
                Log.Information("Getting the item for {@itemId}", itemId);
                dbContext = GetDataBaseConnection(DecryptString(connectionString));
                ItemAction itemAction = new ItemAction(dbContext, null);
                return itemAction.Get(itemId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception occured in getting view");
                return "";
            }
        }

        /// <summary>
        /// viewPath is passed through to the action; failures are only logged, so the caller gets
        /// no signal.
        /// </summary>
        public void GetView(string listName, string viewName, string jobID,string tenantId, string connectionString,string viewPath)
        {
            try
            {
                Log.Information("Getting the view for {@listName}-{@viewName}", listName, viewName);
                dbContext = GetDataBaseConnection(DecryptString(connectionString));
                SharePointViewExportAction sharePointViewExportAction = new SharePointViewExportAction(dbContext, null);
                sharePointViewExportAction.GetView(listName, viewName, jobID, tenantId, viewPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception occured in getting view");               
            }
        }

        /// <summary>
        /// Runs a fixed series of view syncs with an empty job id, in the order listed; there is no
        /// exception handling, so the first failure stops the rest.
        /// </summary>
        public void Test()
        {
            dbContext = GetDataBaseConnection(DecryptString(""));
            SharePointViewExportAction sharePointViewExportAction = new SharePointViewExportAction(dbContext, null);
            string jobId = "";


            sharePointViewExportAction.SharePointViewSync(jobId, "Medewerkerssites", "Medewerkerssites");
            sharePointViewExportAction.SharePointViewSync(jobId, "Casetypesite", "Casetypesite");
            sharePointViewExportAction.SharePointViewSync(jobId, "new List", "Medewerkerssites");
            sharePointViewExportAction.SharePointViewSync(jobId, "CasetypeTaken", "CasetypeTaken");
            sharePointViewExportAction.SharePointViewSync(jobId, "ZaaktypeTaken", "CasetypeTaken");
            sharePointViewExportAction.SharePointViewSync(jobId, "CasetypeDocumenten", "CasetypeDocumenten");
            sharePointViewExportAction.SharePointViewSync(jobId, "ZaakStatus", "WebApiCaseStatus");
            sharePointViewExportAction.SharePointViewSync(jobId, "ZaaktypeResulttype", "WebApiCaseResult");
            sharePointViewExportAction.SharePointViewSync(jobId, "Medewerkersorgsites", "WebApiOrgSite");
            sharePointViewExportAction.SharePointViewSync(jobId, "ZaaktypeOwners", "WebApiCaseOwner");
            sharePointViewExportAction.SharePointViewSync(jobId, "CasetypeDefaultSites", "WebApiCaseDefault");
            sharePointViewExportAction.SharePointViewSync(jobId, "CaseSoortTypes", "WebApiSoortType");
            sharePointViewExportAction.SharePointViewSync(jobId, "WebApiCaseTypes", "WebApiCaseTypes");
            sharePointViewExportAction.SharePointViewSync(jobId, "DocumentsoortList", "DocumentsoortList");
            sharePointViewExportAction.SharePointViewSync(jobId, "CasetypeBedrijfsproduct", "CasetypeBedrijfsproduct");
            sharePointViewExportAction.SharePointViewSync(jobId, "MedewerkersProject", "MedewerkersProject");
            sharePointViewExportAction.SharePointViewSync(jobId, "Bedrijfsproductmindmap", "Bedrijfsproductmindmap");
            sharePointViewExportAction.SharePointViewSync(jobId, "MedewerkerApprelations", "MedewerkerApprelations");
            sharePointViewExportAction.SharePointViewSync(jobId, "Birthdays", "Birthdays");
        }

        /// <summary>
        /// Builds a ClientContext for siteUrl with app-only certificate authentication through the
        /// PnP AuthenticationManager, using the client id, certificate file and tenant set below.
        /// </summary>
        private ClientContext GetContext(string siteUrl)
        {
            string clientId = "<client-id>";
            string certificatePath = @"E:\ZalreZo\Development\CalnoLio RER\NewCalnolioRER\CalnolioCaseManagement\Calnolio-certificate.pfx";
            string certificatePassword = "<certificate-password>";

            // Authenticate with certificate
            string tenantId = "calnolioacctest.onmicrosoft.com";

            var authenticationManager = AuthenticationManager.CreateWithCertificate(clientId, certificatePath, certificatePassword, tenantId);
            return authenticationManager.GetContext(siteUrl);
        }
        /// <summary>
        /// The list is created and committed before the CSV is read, so a file with an empty first
        /// line leaves an empty list behind. Only the header line is read, and each
        /// semicolon-separated header becomes one column.
        /// </summary>
        public void CreateSharePointList(string siteUrl, string csvFilePath)
        {
            string listName = Path.GetFileNameWithoutExtension(csvFilePath);

            using (var clientContext = GetContext(siteUrl))
            {             
                Web web = clientContext.Web;

                ListCreationInformation listInfo = new ListCreationInformation
                {
                    Title = listName,
                    TemplateType = (int)ListTemplateType.GenericList
                };
                List newList = web.Lists.Add(listInfo);
                clientContext.ExecuteQuery();
                Console.WriteLine($"List '{listName}' created successfully.");

                using (var reader = new StreamReader(csvFilePath))
                {
                    string headerLine = reader.ReadLine();
                    if (string.IsNullOrWhiteSpace(headerLine))
                    {
                        Console.WriteLine("CSV file does not contain headers.");
                        return;
                    }


                    // Each header is trimmed. The internal name drops spaces while the display
                    // name keeps them, and a header ending in ID (any case) becomes a Number
                    // column. Example: "Case ID" gives Name CaseID with Type Number, while "Title"
                    // gives Type Text.
                    string[] headers = headerLine.Split(';').Select(h => h.Trim()).ToArray();
                    foreach (var header in headers)
                    {
                        string fieldName = header.Replace(" ", "");
                        string fieldType = header.EndsWith("ID", StringComparison.OrdinalIgnoreCase) ? "Number" : "Text";
                        string fieldXml = $"<Field Name='{fieldName}' DisplayName='{header}' Type='{fieldType}' />";
                        try
                        {
                            // Each column is added in its own query and added to the default view,
                            // so a failure only skips that column; the closing message prints even
                            // when some were skipped.
                            newList.Fields.AddFieldAsXml(fieldXml, true, AddFieldOptions.DefaultValue);
                            clientContext.ExecuteQuery();
                            Console.WriteLine($"Added column: {header}");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Error adding column {header}: {ex.Message}");
                        }
                    }
                }
                Console.WriteLine("All columns added successfully.");
            }
        }

        /// <summary>
        /// Loads the items for metaItemID without child items or hierarchy; unlike the other
        /// database entry points there is no try block, so errors reach the caller.
        /// </summary>
        public ItemListResponse GetStartPointItems(int metaItemID, string connectionString)
        {
            dbContext = GetDataBaseConnection(DecryptString(connectionString));
            ItemAction itemAction = new ItemAction(dbContext, null);
            var request = new ItemListByMetaItemRequest
            {
                Id = metaItemID,
                IncludeChildItems = false,
                IncludeItemHeirarchy = false
            };
            return itemAction.Get(request, "");
        }
        /// <summary>
        /// Wraps a new SqlConnection in a Database using the SQL Server dialect and automatic class
        /// mapping with no extra mapping assemblies.
        /// </summary>
        static IGenericDatabase GetDataBaseConnection(string ConnectionString)
        {
            SqlConnection dbConnection = new SqlConnection(ConnectionString);
            var dapperImplementor = new SqlGenerator(new DapperExtensionsConfiguration(typeof(AutoClassMapper<>), new List<Assembly>(), new SqlServerDialect()));
            IGenericDatabase database = new Database(dbConnection, dapperImplementor, true);

            return database;
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise Encrypt=false is appended to the
        /// decrypted text, with a separator only when needed: "Server=a;Database=b" becomes
        /// "Server=a;Database=b;Encrypt=false;". A value already ending in ";" just gets
        /// "Encrypt=false;". If decryption throws, the exception is swallowed and the encrypted
        /// input is returned as it was.
        /// </summary>
        private static string DecryptString(string input)
        {
            try
            {
                if (!string.IsNullOrEmpty(input))
                {

                    input = CryptorEngine.Decrypt(input, true);
                    if (input.EndsWith(";"))
                    {
                        input += "Encrypt=false;";
                    }
                    else
                    {
                        input += ";Encrypt=false;";
                    }
                }

            }
            catch
            {
            }
            return input;
        }
    }
}
