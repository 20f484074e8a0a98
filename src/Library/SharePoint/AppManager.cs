/*
 * Manages app packages in a SharePoint site collection app catalog through the PnP Framework ALM
 * AppManager. Add uploads a package from the JSLinkFiles/Apps folder under the application base
 * directory and deploys .sppkg packages. InstallAppOnSite installs or upgrades a catalog app on a
 * web and polls until it is done. InstallRERAppOnSite installs a package file straight onto a web
 * while a site feature is switched on. Add and InstallAppOnSite return error text wrapped in
 * errorcode tags or an empty string, while InstallRERAppOnSite throws AppException on failure.
 * RERPackageDetail chooses the package file and title for a site URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;
using TestSyncLibrary.Common;
using PnP.Framework.Enums;
using PnP.Framework.ALM;
using System.Threading;
using Microsoft.SharePoint.Client.Publishing;
using System.Security.Principal;
using TestSyncLibrary.Common.Dto;
using Path = System.IO.Path;

namespace TestSyncLibrary.Library.SharePoint
{
    /// <summary>
    /// Relies on the inherited clientContext and CreateClientContext. The methods open their own
    /// contexts for the app catalog or the target web, and use clientContext only to find the
    /// catalog and to clean up the Quick Launch.
    /// </summary>
    public class AppManager : EntityManager
    {
        public AppManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto) :
        base(siteUrl, credentials, exportDto)
        {

        }
        /// <summary>
        /// Returns an empty string both on success and when nothing is done, that is when the
        /// package file is missing or the catalog is already at or above the requested version.
        /// Only a failed deployment or an exception yields errorcode text.
        /// </summary>
        public string Add(string appName, string appId, string version, bool skipFeatureDeployment, string packageFileName)
        {
            string add_msg = string.Empty;
            try
            {
                Logger.Info("Adding App: " + appName + "| Version: " + version);
                // The catalog location comes from the inherited context, and a separate context is
                // opened on it so the ALM calls below run against the catalog site rather than the
                // current web.
                string appCatalogTitle = clientContext.Web.GetAppCatalog().ToString();
                PnP.Framework.ALM.AppManager appManager = new PnP.Framework.ALM.AppManager(CreateClientContext(appCatalogTitle));

                // Packages are read from the JSLinkFiles/Apps folder beneath the application base
                // directory, so packageFileName is a file name relative to that folder.
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JSLinkFiles", "Apps", packageFileName);
                if (!System.IO.File.Exists(filePath))
                {
                    Logger.Error("File NOT Found: " + filePath);
                    return add_msg;
                }
                AppCatalogScope scope = AppCatalogScope.Sitecollection;
                int timeoutInMilliSecond = 2000;

                // check if app already exist with same version
                AppMetadata availableApp;
                // With no appId the app is found by name; otherwise appId must be a GUID, and a
                // malformed value makes Guid.Parse throw, which the outer catch turns into
                // errorcode text.
                availableApp = string.IsNullOrEmpty(appId) ? appManager.GetAvailable(appName, AppCatalogScope.Sitecollection) : appManager.GetAvailable(Guid.Parse(appId), AppCatalogScope.Sitecollection);
                if (availableApp != null && !string.IsNullOrEmpty(version) && availableApp.AppCatalogVersion.CompareTo((new Version(version))) >= 0)
                {
                    Logger.Info("Already Existing Version: " + availableApp.AppCatalogVersion?.ToString());
                    return add_msg;
                }

                // Uploads with overwrite set and the 2000 ms timeout; the returned metadata is
                // kept for the fallback lookup below.
                var appMetadata = appManager.Add(filePath, true, scope, timeoutInMilliSecond);

                if (filePath.EndsWith("sppkg"))
                {
                    // only SPPKG needs deployment after adding. Others will be deployed by default.
                    List<AppMetadata> availableApps = appManager.GetAvailable(AppCatalogScope.Sitecollection);
                    // The catalog list is read again after the upload, and the app is matched by
                    // exact title or by parsed appId, as in the version check.
                    AppMetadata app = string.IsNullOrEmpty(appId) ? availableApps.FirstOrDefault(a => a.Title == appName) : availableApps.FirstOrDefault(a => a.Id == Guid.Parse(appId));
                    if (app == null)
                    {
                        // Falls back to the Id reported by Add when neither the title nor appId
                        // matches a catalog entry.
                        app = availableApps.FirstOrDefault(a => a.Id == appMetadata.Id);
                    }

                    // try max 3 times for deployment
                    bool deployed = false;
                    // Attempts run back to back with no delay; a false result or an exception both
                    // lead to the next attempt, and the first true result ends the loop.
                    for (int i = 0; i < 3; i++)
                    {

                        try
                        {
                            if (deployed = appManager.Deploy(app, skipFeatureDeployment, AppCatalogScope.Sitecollection)) break;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }
                    // After three failed attempts the failure is reported as the result instead of
                    // being thrown.
                    if (!deployed)
                    {
                        add_msg = "<errorcode>App " + appName + " could not be deployed</errorcode>";
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in lookup, upload or deployment end here, and the exception message
                // becomes the returned errorcode text.
                add_msg = "<errorcode>" + ex.Message + "</errorcode>";
                Logger.Info("appName: " + appName + " | packageFileName: " + packageFileName);
                Logger.Error(ex);
            }
            return add_msg;
        }

        /// <summary>
        /// Returns an empty string on success. Failures leave the method as an AppException, either
        /// one raised below or one wrapping the underlying exception; that is why the outer catch
        /// blocks only rethrow or wrap.
        /// </summary>
        public string InstallRERAppOnSite(string webUrl, string packageFileName, string packageTitle)
        {
            string retMsg = string.Empty;
            try
            {
                Logger.Info("InstallRERAppOnSite Package: " + packageFileName);
                using (ClientContext ctx1 = this.CreateClientContext(webUrl))
                {
                    ctx1.Load(ctx1.Web);
                    // Site feature with this fixed id is activated before the install and
                    // deactivated in the finally block, so it stays on only while the install
                    // runs.
                    Guid featureIdforAppInstall = new Guid("AE3A1339-61F5-4f8f-81A7-ABD2DA956A7D");
                    string appFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                              "JSLinkFiles", "Apps", packageFileName);
                    Site site = ctx1.Site;
                    Web web = ctx1.Web;
                    // Feature activation sits inside this try so that its failure is also wrapped
                    // as an AppException by the catch below.
                    try
                    {
                        // activation of required feature for adding the application
                        site.ActivateFeature(featureIdforAppInstall, false, 30);
                        try
                        {
                            // check if app already exist
                            PnP.Framework.ALM.AppManager appManager = new PnP.Framework.ALM.AppManager(ctx1);
                            var availableApps = appManager.GetAvailable(AppCatalogScope.Sitecollection);
                            // Only apps with an installed version count. The catalog title is
                            // lowercased before an exact comparison, so packageTitle matches only
                            // when passed in lowercase, as the titles from RERPackageDetail are.
                            var installedApp = availableApps.Where(obj => obj.InstalledVersion != null).FirstOrDefault(obj => obj.Title.ToLower().Equals(packageTitle));
                            if (installedApp != null)
                            {
                                Logger.Error("App is already installed on the site " + webUrl);
                                // Raised with ShowError false so callers can treat an existing
                                // installation differently from other failures; the finally block
                                // still deactivates the feature.
                                throw new AppException("App is already installed on the site " + webUrl, false);
                            }

                            //The two lists (Zaken and Planning) are mandatory for our calnolio package. So checking if those lists exist before installing
                            try
                            {
                                List listCheck_Zaken = ctx1.Web.Lists.GetByTitle("Zaken");
                                List listCheck_Planning = ctx1.Web.Lists.GetByTitle("Planning");
                                ctx1.ExecuteQuery();
                                if ((listCheck_Zaken != null) && (listCheck_Planning != null))
                                {
                                    // The package file is streamed to LoadAndInstallApp; loading
                                    // the returned app and executing the query sends the install
                                    // request.
                                    var appFileStream = System.IO.File.OpenRead(appFilePath);
                                    var app = web.LoadAndInstallApp(appFileStream);
                                    ctx1.Load(app);
                                    ctx1.ExecuteQuery();
                                }
                                else
                                {
                                    Logger.Error("Either zaken lib not present or planning lib not present. App cannot be installed on site " + webUrl);
                                    throw new AppException("Either zaken lib not present or planning lib not present." +
                                                "App cannot be installed on site " + webUrl);
                                }
                            }
                            catch (AppException ex1)
                            {
                                // An AppException raised above passes through unchanged, keeping
                                // its message and ShowError flag; other exceptions are wrapped in
                                // the next catch.
                                throw ex1;
                            }
                            catch (Exception pex)
                            {
                                Logger.Error("Exception " + pex.Message + " App cannot be installed on site " + webUrl);
                                throw new AppException("Exception " + pex.Message + " App cannot be installed on site " + webUrl);
                            }
                        }
                        catch (AppException ex1)
                        {
                            throw ex1;
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("InstallRERAppOnSite App : " + packageFileName + " failed " + ex.Message);
                            // This plain Exception is caught by the enclosing catch and wrapped
                            // again in an AppException, so its text appears twice in the final
                            // message.
                            throw new Exception("InstallRERAppOnSite App : " + packageFileName + " failed "
                                + ex.Message);
                        }
                        finally
                        {
                            // after the App Installation, successful or not, deactivating the required feature.
                            site.DeactivateFeature(featureIdforAppInstall, 30);
                        }
                    }
                    catch (AppException apx)
                    {
                        throw apx;
                    }
                    catch (Exception te)
                    {
                        Logger.Error("InstallRERAppOnSite App : " + packageFileName + " failed " + te.Message);
                        // Turns failures from feature activation, from deactivation in the finally
                        // block and the plain Exception above into an AppException with ShowError
                        // true.
                        throw new AppException("InstallRERAppOnSite App : " + packageFileName + " failed "
                            + te.Message);
                    }
                }
            }
            catch (AppException apx)
            {
                throw apx;
            }
            catch (Exception ex)
            {
                Logger.Error("InstallRERAppOnSite App : " + packageFileName + " failed " + ex.Message);
                // Covers failures outside the feature block, such as opening the context for
                // webUrl.
                throw new AppException("InstallRERAppOnSite App : " + packageFileName + " failed " + ex.Message);
            }
            return retMsg;
        }

        /// <summary>
        /// Installs the app when it is not on the web and upgrades it when the installed version is
        /// lower than the catalog version. It then waits for the install and removes the app's
        /// entry under Recent in the Quick Launch. Returns an empty string unless an exception
        /// produces errorcode text.
        /// </summary>
        public string InstallAppOnSite(string webURL, string appName, string appId = "")
        {
            string add_msg = string.Empty;
            try
            {
                Logger.Info("Installing App: " + appName);
                using (ClientContext ctx1 = CreateClientContext(webURL))
                {
                    PnP.Framework.ALM.AppManager appManager = new PnP.Framework.ALM.AppManager(ctx1);
                    AppMetadata availableApp;

                    // check if app already installed
                    availableApp = string.IsNullOrEmpty(appId) ? appManager.GetAvailable(appName, AppCatalogScope.Sitecollection) : appManager.GetAvailable(Guid.Parse(appId), AppCatalogScope.Sitecollection);
                    if (availableApp != null)
                    {
                        if (availableApp.InstalledVersion == null)
                        {
                            // install
                            Logger.Info("Installing: " + appName);
                            appManager.Install(availableApp, AppCatalogScope.Sitecollection);
                        }
                        else if (availableApp.InstalledVersion.CompareTo(availableApp.AppCatalogVersion) < 0)
                        {
                            // upgrade
                            Logger.Info("Upgrading version: " + availableApp.InstalledVersion?.ToString() + " => " + availableApp.AppCatalogVersion?.ToString());
                            appManager.Upgrade(availableApp, AppCatalogScope.Sitecollection);
                        }
                        else
                        {
                            Logger.Info("Latest version: " + availableApp.InstalledVersion?.ToString());
                        }
                    }
                    else
                    {
                        Logger.Error("App NOT Found: " + appName);
                        // An app missing from the catalog is logged but returns an empty string,
                        // the same result as success.
                        return add_msg;
                    }



                    // check installation
                    for (int i = 1; i <= 100; i++)
                    {
                        // Re-reads the app up to 100 times with 10 seconds between checks, about
                        // 16 minutes at most, and stops once the installed version equals the
                        // catalog version. An exception only ends the wait, and running out of
                        // attempts is not reported, so the method goes on either way.
                        try
                        {
                            availableApp = string.IsNullOrEmpty(appId) ? appManager.GetAvailable(appName, AppCatalogScope.Sitecollection) : appManager.GetAvailable(Guid.Parse(appId), AppCatalogScope.Sitecollection);
                            if (availableApp != null && availableApp.InstalledVersion != null)
                            {
                                if (availableApp.InstalledVersion.CompareTo(availableApp.AppCatalogVersion) == 0)
                                {
                                    Logger.Info("Installation: Completed");
                                    break;
                                }
                            }
                            Logger.Info("Installation: In Progress");
                            Thread.Sleep(10 * 1000);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Installation: Error");
                            Logger.Error(ex);
                            break;
                        }
                    }

                    // This cleanup uses the inherited clientContext, not ctx1, so it edits the
                    // Quick Launch of that context's web, which may differ from webURL.
                    NavigationNodeCollection navNodeColl = clientContext.Web.Navigation.QuickLaunch;
                    clientContext.Load(navNodeColl);
                    clientContext.ExecuteQuery();

                    if (navNodeColl != null && navNodeColl.Count > 0)
                    {
                        // The Recent node's children are loaded in a second query, and only a
                        // child whose title exactly equals appName is deleted; with no Recent node
                        // or no match nothing changes.
                        NavigationNode recentNode = navNodeColl.Where(obj => obj.Title == "Recent").FirstOrDefault();
                        if (recentNode != null)
                        {
                            NavigationNodeCollection recentNodeCollection = recentNode.Children;
                            clientContext.Load(recentNodeCollection);
                            clientContext.ExecuteQuery();
                            if (recentNodeCollection != null && recentNodeCollection.Count > 0)
                            {
                                var nodeToBeDeleted = recentNodeCollection.Where(obj => obj.Title == appName).FirstOrDefault();
                                if (nodeToBeDeleted != null)
                                {
                                    nodeToBeDeleted.DeleteObject();
                                    clientContext.ExecuteQuery();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is also written through WriteToLogFile besides the logger.
                add_msg = "<errorcode>" + ex.Message + "</errorcode>";
                Logger.Info("Add App => WebURL: " + webURL + " | AppName: " + appName);

                Logger.Error(ex);

                WriteToLogFile("Install Application " + appName + " Failed - " + ex.Message);

            }
            return add_msg;
        }
    }
    /// <summary>
    /// Pairs a package file name with the title that InstallRERAppOnSite compares against installed
    /// apps.
    /// </summary>
    public class RERPackageDetail
    {
        public string? packageFileName { get; set; }
        public string? packageTitle { get; set; }
        /// <summary>
        /// Starts from the given file name and a default title, and replaces both with fixed values
        /// when the lowercased siteUrl contains one of three tenant host names. The first matching
        /// branch wins, and the passed file name is then ignored.
        /// </summary>
        public static RERPackageDetail GetPackageToDeploy(string siteUrl, string packageFileName)
        {
            var rer_package_detail = new RERPackageDetail
            {
                packageFileName = packageFileName,
                packageTitle = "calnolio casemanagement"
            };
            if (siteUrl.ToLower().Contains("zalrezo.sharepoint.com"))
            {
                rer_package_detail = new RERPackageDetail
                {
                    packageFileName = "calnolio-casemanagement-svinternal.app",
                    packageTitle = "svinternal calnolio casemanagement"
                };
            }
            else if (siteUrl.ToLower().Contains("calnolioacctest.sharepoint.com"))
            {
                rer_package_detail = new RERPackageDetail
                {
                    packageFileName = "calnolio-casemanagement-acceptance.app",
                    packageTitle = "acceptance calnolio casemanagement"
                };
            }
            else if (siteUrl.ToLower().Contains("calnoliodevtest.sharepoint.com"))
            {
                rer_package_detail = new RERPackageDetail
                {
                    packageFileName = "CalnolioCaseManagementRER Dev.app",
                    packageTitle = "calnoliocasemanagementrer devtest"
                };
            }
            return rer_package_detail;
        }
    }
    public class AppException : Exception
    {
        public bool ShowError { get; set; }

        /// <summary>
        /// ShowError defaults to true with this constructor.
        /// </summary>
        public AppException(string message) :
                base(message)
        {
            this.ShowError = true;
        }

        public AppException(string message, bool showError) :
                base(message)
        {
            this.ShowError = showError;
        }
    }

}
