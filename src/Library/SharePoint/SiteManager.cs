/*
 * Creates, renames, configures and deletes SharePoint webs. For the "pwa" template it creates
 * Project Web App projects, and PWA provisions their sites. Public methods work through the
 * inherited clientContext for the constructor's site URL. They open extra contexts with
 * CreateClientContext for a new web, its parent or a project site. Create either adds a subweb and
 * sets its navigation, master page, features and owner permissions in the same call, or hands off
 * to CreateProjectSite, which returns at once and lets a background thread run similar setup two
 * minutes later. Most methods catch and log their own failures, and several return them as
 * "<errorcode>" or "IControler Exception" strings that callers must inspect.
 */
using Microsoft.ProjectServer.Client;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.DocumentManagement;
using Microsoft.SharePoint.Client.Publishing.Navigation;
using Microsoft.SharePoint.Client.Taxonomy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using Dapper;
using File = Microsoft.SharePoint.Client.File;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.Online.SharePoint.TenantManagement;
using System.Text.RegularExpressions;

namespace TestSyncLibrary.Library.SharePoint
{
    public partial class SiteManager : EntityManager
    {
        public SiteManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto = null) : base(siteUrl, credentials, exportDto) { }
        /// <summary>
        /// Wait limit in seconds handed to WaitForQueue for the project create job and the
        /// enterprise-field publish. Update's rename publish waits only 10 seconds instead. Because
        /// the field is static, all instances share it.
        /// </summary>
        private static int timeoutSeconds = 1500;
        /// <summary>
        /// Static, so one ProjectContext is shared by every SiteManager. Each CreateProjectSite
        /// call replaces it before use.
        /// </summary>
        static ProjectContext prjContext;
        /// <summary>
        /// Returns true only for "en" with web language 1033 or "nl" with 1043. Any other code, or
        /// a mismatch, returns false with error naming the web's numeric language. A null code
        /// throws inside the try and comes back as false with the exception message.
        /// </summary>
        public bool CheckLanguage(string language, ref string error)
        {
            try
            {
                // Normalizes the code so " EN " and "en" both match.
                language = language.ToLower().Trim();
                var web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();

                if (language == "en" && web.Language == 1033)
                {
                    return true;
                }

                if (language == "nl" && web.Language == 1043)
                {
                    return true;
                }
                error = "Wrong language specified for SharePoint Online site. Expected: " +
                        web.Language;
                return false;
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                error = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the context URL resolves to a web whose WebTemplate equals
        /// template exactly, case included. Every failure, a missing web or a different template,
        /// becomes false with error set to "[url] message"; template "T" gives "[url] Not T site".
        /// Nothing is logged here.
        /// </summary>
        public bool ExistsWithTemplate(string template, ref string error)
        {
            bool ifExist = false;
            try
            {
                if (!clientContext.WebExistsFullUrl(clientContext.Url))
                {
                    throw new Exception("The app catalog cannot be found. Provide correct app catalog name to deploy the CalnoLio apps");
                }
                var web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();
                if (web.WebTemplate != template)
                {
                    throw new Exception("Not " + template + " site");
                }
                ifExist = true;
            }
            catch (Exception exception)
            {
                ifExist = false;
                error = string.Format("[{0}] {1}", clientContext.Url, exception.Message);
            }
            return ifExist;
        }
        /// <summary>
        /// Returns the new site's URL, or "&lt;errorcode&gt;message&lt;/errorcode&gt;" when any
        /// step throws. A templateName of "pwa" in any case routes to CreateProjectSite with
        /// baseUrl as the PWA address, and templateName, localeId and urlName then go unused. Every
        /// other template becomes a subweb of the context's web, configured in this call. A failure
        /// after the web is added still returns the error string although the web exists.
        /// </summary>
        public string Create(string title, string templateName, int localeId, string baseUrl, string urlName, string description, string optionToNavigation,
            List<Guid> FeaturesToActivate, ExportDto exportDto)
        {
            string siteUrl = string.Empty;
            try
            {
                #region Create Project website
                if (templateName.ToLower().Equals("pwa"))
                {
                    siteUrl = CreateProjectSite(baseUrl, title, description, optionToNavigation, exportDto, FeaturesToActivate);
                }
                else
                {
                    #region Create Team Site
                    // Spaces are removed from the URL segment, so "Team Alpha" becomes
                    // "TeamAlpha". Other characters pass through as given.
                    var newWebCreationInfo = new WebCreationInformation
                    {
                        Title = title,
                        WebTemplate = templateName,
                        Language = localeId,
                        Url = urlName.Replace(" ", ""),
                        Description = description
                    };
                    // Lifts the client-side request time limit so the long-running web creation
                    // call is not cut off.
                    clientContext.RequestTimeout = Int32.MaxValue;
                    var newWeb = clientContext.Web.Webs.Add(newWebCreationInfo);
                    clientContext.Load(newWeb);
                    // The add is only sent here, and newWeb.Url and Id are readable only after it.
                    clientContext.ExecuteQuery();
                    if (newWeb != null)
                    {
                        siteUrl = newWeb.Url;
                        var parentWeb = clientContext.Site.RootWeb;
                        clientContext.Load(parentWeb);
                        clientContext.ExecuteQuery();
                        // Navigation is set only when the new web is not the site collection's
                        // root web, compared by Id.
                        if (parentWeb.Id.ToString() != newWeb.Id.ToString())
                        {
                            // Codes are split on commas without trimming, so "101, 102" yields "
                            // 102", which matches no case. Sorting runs "101" before "102" and
                            // "103", which edit the parent's menus.
                            string[] option = optionToNavigation.Split(',');
                            Array.Sort(option);

                            SetNavigationForSite(newWeb.Title, newWeb.Url, newWeb, option);
                        }
                        //To change Master page
                        if (!string.IsNullOrEmpty(parentWeb.ServerRelativeUrl) && !string.IsNullOrEmpty(exportDto.MasterPageName))
                        {
                            // Takes the master page from the root web's gallery: root "/sites/a"
                            // and MasterPageName "Brand" give
                            // "/sites/a/_catalogs/masterpage/Brand.master". exportDto must be
                            // non-null here, or Create returns the error string.
                            string masterPagePath = string.Format("{0}/_catalogs/masterpage/{1}.master", parentWeb.ServerRelativeUrl, exportDto.MasterPageName);
                            newWeb.MasterUrl = masterPagePath;
                            newWeb.CustomMasterUrl = masterPagePath;
                            newWeb.Update();
                            clientContext.Load(newWeb);
                            clientContext.ExecuteQuery();
                        }
                        // The "IControler Exception" test screens out failure text that other
                        // methods of this class return in place of a URL. Each feature is
                        // activated in its own context, and failures are only logged.
                        if (FeaturesToActivate != null && !string.IsNullOrEmpty(siteUrl) && !siteUrl.Contains("IControler Exception"))
                        {
                            foreach (Guid featureGuid in FeaturesToActivate)
                            {
                                ActivateFeatures(featureGuid, siteUrl);
                            }
                        }
                        // Adds exportDto.VolledigGroup to the owner group, falling back to direct
                        // Full Control. Its return value is ignored.
                        AddUsersIntoOrgSiteGroups(newWeb.Url, newWeb.Title, exportDto);
                    }
                    #endregion
                }
                #endregion
            }
            catch (Exception exception)
            {
                siteUrl = "<errorcode>" + exception.Message + "</errorcode>";
                Logger.Error("Create site " + exception);

            }
            return siteUrl;
        }

        /// <summary>
        /// Adds each login in userCollection to site group groupName on the web at webUrl. With
        /// checkFullControl false, only an existing group is used, and a missing group means nobody
        /// is added. With checkFullControl true, a missing group, or a group whose role assignment
        /// holds a binding other than Administrator, switches to granting each user Administrator
        /// directly on the web. Failures are logged and nothing is returned.
        /// </summary>
        void AddUsersInGroup(string webUrl, string groupName, List<string> userCollection,
            bool checkFullControl)
        {
            try
            {
                bool isReadGroup = true;
                // A null URL or group name makes the whole call a no-op.
                if (webUrl != null && groupName != null)
                {
                    var ctx = CreateClientContext(webUrl);
                    var web = ctx.Web;
                    ctx.Load(web);
                    ctx.ExecuteQuery();
                    bool isGroupAvailable = false;
                    Microsoft.SharePoint.Client.Group group = null;
                    // A missing group throws here. The error is logged and isGroupAvailable stays
                    // false, which steers the branches below.
                    try
                    {
                        group = web.SiteGroups.GetByName(groupName);
                        ctx.Load(group);
                        ctx.ExecuteQuery();
                        isGroupAvailable = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("AddUsersInGroup : group not found " + ex);
                    }
                    if (isGroupAvailable && checkFullControl)
                    {
                        RoleAssignmentCollection roleAssignments = web.RoleAssignments;

                        // Loads only role assignments whose member login equals the group's, so
                        // the loop sees only that group's entries. group.LoginName comes from the
                        // previous query.
                        ctx.Load(web, w => w.RoleAssignments.Where(ra => ra.Member.LoginName == group.LoginName));
                        ctx.ExecuteQuery();
                        bool isFullPermissionAvail = false;
                        foreach (var roleAssignment in roleAssignments)
                        {
                            ctx.Load(roleAssignment.Member);
                            ctx.Load(roleAssignment.RoleDefinitionBindings);
                            ctx.ExecuteQuery();
                            foreach (var roleDefinition in roleAssignment.RoleDefinitionBindings)
                            {
                                ctx.Load(roleDefinition);
                                ctx.ExecuteQuery();
                                // Stops at the first binding whose kind is not Administrator.
                                // isReadGroup then becomes false, and users get direct Full
                                // Control below instead of membership.
                                if (roleDefinition.RoleTypeKind != RoleType.Administrator)
                                {
                                    isReadGroup = false;
                                    isFullPermissionAvail = true;
                                    break;
                                }
                            }
                            if (isFullPermissionAvail)
                                break;
                        }
                    }
                    // Membership is used when the group exists and the full-control check left
                    // isReadGroup true. With checkFullControl false, this is the only path.
                    if (isGroupAvailable && isReadGroup)
                    {
                        foreach (var ID in userCollection)
                        {
                            try
                            {
                                // Each user is sent in its own query, so an unresolved login is
                                // logged and skipped without losing the others.
                                var user = web.EnsureUser(ID);

                                group.Users.AddUser(user);
                                group.Update();
                                web.Update();
                                ctx.ExecuteQuery();
                            }
                            catch (Exception exception)
                            {
                                Logger.Error("AddUsersInGroup : user not exist" + exception);
                            }
                        }
                    }
                    else
                    {
                        if (checkFullControl)
                        {
                            foreach (var ID in userCollection)
                            {
                                try
                                {
                                    var user = web.EnsureUser(ID);
                                    ctx.ExecuteQuery();
                                    // Copies the parent's assignments and leaves child scopes
                                    // alone, so existing access stays. After the first user, the
                                    // web already has unique permissions.
                                    web.BreakRoleInheritance(true, false);
                                    var roleBindings = new RoleDefinitionBindingCollection(ctx);//to contain role definition to be assigned for a group
                                    var roleDefinition = web.RoleDefinitions.GetByType(RoleType.Administrator);//full Control
                                    roleBindings.Add(roleDefinition);
                                    web.RoleAssignments.Add(user, roleBindings);
                                    web.Update();
                                    ctx.ExecuteQuery();
                                }
                                catch (Exception exception)
                                {
                                    Logger.Error("AddUsersInGroup : user not exist" + exception);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                webUrl = "<errorcode>" + exception.Message + "</errorcode>";
                Logger.Error("AddUsersInGroup : " + exception);
            }
        }
        /// <summary>
        /// Applies option codes to the new web at url. "101" makes it share the parent's top bar
        /// and reuse the root web's global navigation term set. "102" and "103" add a link titled
        /// title to url in the parent web's quick launch or top bar. Unknown codes are ignored. An
        /// exception ends the loop, skipping later codes, and is logged.
        /// </summary>
        private void SetNavigationForSite(string title, string url, Microsoft.SharePoint.Client.Web newWeb, string[] option)
        {
            try
            {
                var ctx = CreateClientContext(url);
                var web = ctx.Web;
                ctx.Load(web);
                foreach (var op in option)
                {
                    switch (op)
                    {
                        case "101":
                            // Inherit navigation
                            web.Navigation.UseShared = true;
                            // Sends the queued web load together with the UseShared change.
                            ctx.ExecuteQuery();
                            // Copy the global navigation term set from the root web.
                            var taxSession = Microsoft.SharePoint.Client.Taxonomy.TaxonomySession.GetTaxonomySession(ctx);
                            var parentWeb = ctx.Site.RootWeb;
                            var childWeb = ctx.Web;
                            ctx.Load(parentWeb);
                            ctx.Load(childWeb);
                            ctx.ExecuteQuery();
                            // Get the root web navigation settings 
                            // and target (child) web navigation settings objects.
                            var parentNavSettings = new WebNavigationSettings(ctx, parentWeb);
                            ctx.Load(parentNavSettings.GlobalNavigation);
                            ctx.ExecuteQuery();
                            var childNavSettings = new WebNavigationSettings(ctx, childWeb);
                            ctx.Load(childNavSettings.GlobalNavigation);
                            ctx.ExecuteQuery();
                            childNavSettings.GlobalNavigation.Source = StandardNavigationSource.PortalProvider;
                            childNavSettings.GlobalNavigation.TermSetId = parentNavSettings.GlobalNavigation.TermSetId;
                            childNavSettings.GlobalNavigation.TermStoreId = parentNavSettings.GlobalNavigation.TermStoreId;
                            // Update needs the taxonomy session to save the PortalProvider source
                            // and the term set and store IDs copied from the root web.
                            childNavSettings.Update(taxSession);
                            childWeb.Update();
                            ctx.ExecuteQuery();

                            break;
                        case "102":
                            // Gives the URL of the context newWeb was created through, which is
                            // the web the subweb was added under.
                            string parentWebUrl = newWeb.ParentWeb.Context.Url;
                            var parentCtx = CreateClientContext(parentWebUrl);
                            var leftNavigationNode = parentCtx.Web.Navigation.QuickLaunch;
                            parentCtx.Load(leftNavigationNode);
                            parentCtx.ExecuteQuery();
                            // Requires at least two top-level quick launch nodes with at least one
                            // child under the second. The link is inserted after that child.
                            // Otherwise an index exception ends the option loop.
                            var leftNavProjects = leftNavigationNode[1].Children;
                            parentCtx.Load(leftNavProjects);
                            parentCtx.ExecuteQuery();
                            var leftNavCreateNew = new NavigationNodeCreationInformation();
                            leftNavCreateNew.PreviousNode = leftNavProjects[0];
                            leftNavCreateNew.Title = title;
                            leftNavCreateNew.Url = url;
                            leftNavProjects.Add(leftNavCreateNew);
                            parentCtx.ExecuteQuery();
                            break;
                        case "103":
                            string parentUrl = newWeb.ParentWeb.Context.Url;
                            var parentCtx1 = CreateClientContext(parentUrl);
                            var topNavigationNode = parentCtx1.Web.Navigation.TopNavigationBar;
                            parentCtx1.Load(topNavigationNode);
                            parentCtx1.ExecuteQuery();
                            // Same layout rule for the top bar, under the second top-level node,
                            // with AsLastNode set as well as PreviousNode.
                            var topNavProjects = topNavigationNode[1].Children;
                            parentCtx1.Load(topNavProjects);
                            parentCtx1.ExecuteQuery();
                            var topNavCreateNew = new NavigationNodeCreationInformation();
                            topNavCreateNew.PreviousNode = topNavProjects[0];
                            topNavCreateNew.Title = title;
                            topNavCreateNew.Url = url;
                            topNavCreateNew.AsLastNode = true;
                            topNavProjects.Add(topNavCreateNew);
                            parentCtx1.ExecuteQuery();
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("SetNavigationForSite " + exception);
            }

        }
        /// <summary>
        /// Activates one feature on the web at webUrl with the force flag on and
        /// FeatureDefinitionScope.None. The context is disposed afterwards. Errors are logged and
        /// swallowed, so callers cannot tell success from failure.
        /// </summary>
        public void ActivateFeatures(Guid featureGuid, string webUrl)
        {
            try
            {
                using (ClientContext cctx = CreateClientContext(webUrl))
                {

                    FeatureCollection features = cctx.Web.Features;
                    cctx.Load(features);
                    cctx.ExecuteQuery();
                    features.Add(featureGuid, true, FeatureDefinitionScope.None);
                    cctx.ExecuteQuery();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ActivateFeatures " + ex);
            }
        }

        /// <summary>
        /// Blocks the calling thread for span, then calls action with the remaining arguments
        /// unchanged. CreateProjectSite runs it on its own background thread so the caller is not
        /// held up.
        /// </summary>
        public static void RunAfterTimespan(
            Action<string, string, string, ExportDto, List<Guid>, List<string>> action,
            TimeSpan span, string siteUrl, string projectName, string optionToNavigation, ExportDto exportDto,
            List<Guid> FeaturesToActivate, List<string> enterpriseFields)
        {
            Thread.Sleep(span);
            action(siteUrl, projectName, optionToNavigation, exportDto, FeaturesToActivate,
                enterpriseFields);
        }
        /// <summary>
        /// Configures a PWA project site in this order: master page, enterprise fields, group
        /// members, navigation, removal of empty quick-launch lists, then features. Each step
        /// catches and logs its own failures, so later steps still run. Their returned strings are
        /// ignored.
        /// </summary>
        void SetExtrafeatureForSite(string siteUrl, string projectName, string optionToNavigation, ExportDto exportDto,
            List<Guid> FeaturesToActivate, List<string> enterpriseFields)
        {
            ApplyMasterPage(siteUrl, exportDto);
            ApplyEnterpriseFields(siteUrl, projectName, enterpriseFields);
            AddUsersIntoGroups(siteUrl, projectName, exportDto);
            SetNavigationForProjectSite(siteUrl, projectName, optionToNavigation, exportDto);
            DeleteExistingLists(siteUrl);
            if (FeaturesToActivate != null && !string.IsNullOrEmpty(siteUrl) && !siteUrl.Contains("IControler Exception"))
            {
                foreach (Guid featureGuid in FeaturesToActivate)
                {
                    ActivateFeatures(featureGuid, siteUrl);
                }
            }
        }
        /// <summary>
        /// Creates the project in Project Web App at pwaUrl; publishing it makes PWA provision the
        /// project site at pwaUrl/title, whose URL is returned. PWA builds that site in the
        /// background, so SetExtrafeatureForSite configures it on a background thread after two
        /// minutes, with the enterprise fields flattened as in Update. Failures reach the caller.
        /// </summary>
        private string CreateProjectSite(string pwaUrl, string title, string description, string optionToNavigation, ExportDto exportDto, List<Guid> FeaturesToActivate)
        {
            // Replaces the shared static context with one bound to the PWA URL, using the main
            // context's credentials.
            prjContext = new ProjectContext(pwaUrl);
            prjContext.Credentials = clientContext.Credentials;
            prjContext.Projects.Add(new ProjectCreationInformation { Id = Guid.NewGuid(), Name = title, Description = description });
            // Projects.Update queues the create job, and WaitForQueue blocks for up to
            // timeoutSeconds for it.
            prjContext.WaitForQueue(prjContext.Projects.Update(), timeoutSeconds);

            // Builds the URL rather than reading it back: pwaUrl ending "/pwa/" and title "Alpha"
            // give ".../pwa/Alpha", with the title unencoded.
            string siteUrl = pwaUrl.TrimEnd('/') + "/" + title;
            // Flattening happens now, so the later thread sees the fields as they were at
            // creation. A null EnterpriseFieldDtos throws here, after the project already exists
            // and before any thread starts.
            List<string> enterpriseFields = exportDto.EnterpriseFieldDtos.Select(f => f.FieldName + "," + f.Value + "," + f.FieldType).ToList();
            Thread thread = new Thread(() => RunAfterTimespan(SetExtrafeatureForSite, new TimeSpan(0, 2, 0), siteUrl, title, optionToNavigation, exportDto, FeaturesToActivate, enterpriseFields));
            // A background thread does not keep the process alive, so if the host exits within two
            // minutes the setup never runs.
            thread.IsBackground = true;
            thread.Start();
            return siteUrl;
        }
        /// <summary>
        /// Points the web's master and custom master page at a gallery file under
        /// exportDto.ProjectsPath: "sites/pwa" and "Brand" give
        /// "/sites/pwa/_catalogs/masterpage/Brand.master". A slash is prepended, and nothing
        /// changes when either value is empty. Returns "" on success or the "IControler Exception :
        /// ApplyMasterPage" text on failure.
        /// </summary>
        public string ApplyMasterPage(string projectSiteUrl, ExportDto exportDto)
        {
            string siteUrl = string.Empty;
            try
            {
                ClientContext projectCtx = CreateClientContext(projectSiteUrl);
                Web projectWeb = projectCtx.Web;
                projectCtx.Load(projectWeb);
                projectCtx.ExecuteQuery();
                if (!string.IsNullOrEmpty(exportDto.ProjectsPath) && !string.IsNullOrEmpty(exportDto.MasterPageName))
                {
                    string masterPagePath = string.Format("/{0}/_catalogs/masterpage/{1}.master",
                        exportDto.ProjectsPath, exportDto.MasterPageName);
                    projectWeb.MasterUrl = masterPagePath;
                    projectWeb.CustomMasterUrl = masterPagePath;
                    projectWeb.Update();
                    projectCtx.Load(projectWeb);
                    projectCtx.ExecuteQuery();
                }
            }
            catch (Exception exception)
            {
                siteUrl = "IControler Exception : ApplyMasterPage: " + exception.Message;
                Logger.Error("ApplyMasterPage -> Apply master page" + exception);
            }
            return siteUrl;
        }
        /// <summary>
        /// Fills three groups from exportDto: LezenGroup to visitors, BijdragenGroup to members,
        /// VolledigGroup to owners. For project "Alpha", language 1043 gives "Bezoekers van Alpha"
        /// and "Alpha leden", otherwise "Alpha Visitors" and "Alpha Members". The owner name is
        /// always "Eigenaren van Alpha". Only existing groups receive users. A null list throws on
        /// Count, skipping the remaining groups and returning the "IControler Exception" string.
        /// Otherwise "" is returned.
        /// </summary>
        public string AddUsersIntoGroups(string projectSiteUrl, string projectName, ExportDto exportDto)
        {
            string siteUrl = string.Empty;
            try
            {
                ClientContext projectCtx = CreateClientContext(projectSiteUrl);
                Web projectWeb = projectCtx.Web;
                projectCtx.Load(projectWeb);
                projectCtx.ExecuteQuery();

                List<string> tempUsersCollection = new List<string>();
                tempUsersCollection = exportDto.LezenGroup;
                string targetGroupName = string.Empty;
                if (projectWeb.Language == 1043)
                    targetGroupName = "Bezoekers van " + projectName;
                else
                    targetGroupName = projectName + " Visitors";
                if (tempUsersCollection.Count > 0)
                {
                    AddUsersInGroup(projectSiteUrl, targetGroupName, tempUsersCollection, false);
                }

                tempUsersCollection = exportDto.BijdragenGroup;
                if (projectWeb.Language == 1043)
                    targetGroupName = projectName + " leden";
                else
                    targetGroupName = projectName + " Members";
                if (tempUsersCollection.Count > 0)
                {
                    AddUsersInGroup(projectSiteUrl, targetGroupName, tempUsersCollection, false);
                }

                tempUsersCollection = exportDto.VolledigGroup;
                targetGroupName = "Eigenaren van " + projectName;
                if (tempUsersCollection.Count > 0)
                {
                    AddUsersInGroup(projectSiteUrl, targetGroupName, tempUsersCollection, false);
                }
            }
            catch (Exception exception)
            {
                siteUrl = "IControler Exception : AddUsersIntoGroups: " + exception.Message;
                Logger.Error("AddUsersIntoGroups :" + exception);
            }
            return siteUrl;
        }
        /// <summary>
        /// Puts exportDto.VolledigGroup into "Eigenaren SP site group" for language 1043, else
        /// "Owner SP site group". checkFullControl is on, so users get direct Full Control when
        /// that group is missing or holds other rights. Returns "" or the "IControler Exception"
        /// text.
        /// </summary>
        public string AddUsersIntoOrgSiteGroups(string siteUrl, string projectName, ExportDto exportDto)
        {
            string retSiteUrl = string.Empty;
            try
            {
                ClientContext projectCtx = CreateClientContext(siteUrl);
                Web projectWeb = projectCtx.Web;
                projectCtx.Load(projectWeb);
                projectCtx.ExecuteQuery();

                List<string> tempUsersCollection = new List<string>();
                tempUsersCollection = exportDto.VolledigGroup;
                string targetGroupName = projectWeb.Language == 1043 ? "Eigenaren SP site group" : "Owner SP site group";

                if (tempUsersCollection.Count > 0)
                {
                    AddUsersInGroup(siteUrl, targetGroupName, tempUsersCollection, true);
                }
            }
            catch (Exception exception)
            {
                retSiteUrl = "IControler Exception : AddUsersIntoGroups: " + exception.Message;
                Logger.Error("AddUsersIntoGroups :" + exception);
            }
            return retSiteUrl;
        }
        /// <summary>
        /// Applies option codes to a PWA project site. "101" shares the parent's top bar, copies
        /// the root web's global navigation term set, and with ChangeLeftNavigation also prunes the
        /// quick launch. "102" and "103" link the project from the parent web's quick launch or top
        /// bar unless a node with the same URL exists. An exception stops the remaining codes and
        /// is logged.
        /// </summary>
        public void SetNavigationForProjectSite(string projectSiteUrl, string projectName, string option, ExportDto exportDto)
        {
            try
            {
                ClientContext projectCtx = CreateClientContext(projectSiteUrl);
                Web projectWeb = projectCtx.Web;
                projectCtx.Load(projectWeb);
                projectCtx.ExecuteQuery();
                string[] optionForNavigation = option.Split(',');
                foreach (var op in optionForNavigation)
                {
                    switch (op)
                    {
                        case "101":
                            // Inherit navigation
                            projectWeb.Navigation.UseShared = true;

                            projectWeb.Update();
                            projectCtx.ExecuteQuery();
                            // Copy the global navigation term set from the root web.
                            var taxSession = Microsoft.SharePoint.Client.Taxonomy.TaxonomySession.GetTaxonomySession(projectCtx);
                            var parentWeb = projectCtx.Site.RootWeb;
                            var childWeb = projectCtx.Web;
                            projectCtx.Load(parentWeb);
                            projectCtx.Load(childWeb);
                            projectCtx.ExecuteQuery();
                            // Get the root web navigation settings 
                            // and target (child) web navigation settings objects.
                            var parentNavSettings = new WebNavigationSettings(projectCtx, parentWeb);
                            projectCtx.Load(parentNavSettings.GlobalNavigation);
                            projectCtx.ExecuteQuery();
                            var childNavSettings = new WebNavigationSettings(projectCtx, childWeb);
                            projectCtx.Load(childNavSettings.GlobalNavigation);
                            projectCtx.ExecuteQuery();
                            // Set the child (current) navigation to match the root web.
                            childNavSettings.GlobalNavigation.Source = StandardNavigationSource.PortalProvider;
                            childNavSettings.GlobalNavigation.TermSetId = parentNavSettings.GlobalNavigation.TermSetId;
                            childNavSettings.GlobalNavigation.TermStoreId = parentNavSettings.GlobalNavigation.TermStoreId;
                            childNavSettings.Update(taxSession);
                            childWeb.Update();
                            projectCtx.ExecuteQuery();
                            if (exportDto.ChangeLeftNavigation)
                            {
                                var leftNavigation = projectWeb.Navigation.QuickLaunch;
                                projectCtx.Load(leftNavigation);
                                projectCtx.ExecuteQuery();
                                // Iterates a copy so deletions do not disturb the loaded
                                // collection.
                                var tempNavNodes = leftNavigation.ToList();
                                foreach (var tempNavNode in tempNavNodes)
                                {
                                    // Compares titles case-insensitively, so Start, Planning,
                                    // Zaken and Projectdetails stay. Every other top-level node is
                                    // a candidate for removal.
                                    if (string.Compare(tempNavNode.Title.ToLower(), "start", true) != 0
                                        && string.Compare(tempNavNode.Title.ToLower(), "planning", true) != 0
                                        && string.Compare(tempNavNode.Title.ToLower(), "zaken", true) != 0
                                        && string.Compare(tempNavNode.Title.ToLower(), "projectdetails", true) != 0)
                                    {
                                        var navNodes = projectCtx.LoadQuery(leftNavigation.Where(n => n.Title == tempNavNode.Title));
                                        try
                                        {
                                            projectCtx.ExecuteQuery();
                                            // Deletes a node only when its title is unique, so two
                                            // nodes sharing a title are both kept. Each delete has
                                            // its own try, so one failure does not stop the rest.
                                            if (navNodes.Count() == 1)
                                            {
                                                navNodes.FirstOrDefault().DeleteObject();
                                            }
                                            projectCtx.ExecuteQuery();
                                        }
                                        catch (Exception exception)
                                        {
                                            Logger.Error("SetNavigationForProjectSite -> Delete nodes from left navigation : " + exception);
                                        }
                                    }
                                }
                            }
                            break;
                        case "102":
                            // Drops the last path segment after trimming a slash: ".../pwa/Alpha/"
                            // becomes ".../pwa/Alpha" with parent ".../pwa". projectSiteUrl keeps
                            // the trimmed value for later codes.
                            projectSiteUrl = projectSiteUrl.TrimEnd('/');
                            string parentProjectWebUrl = projectSiteUrl.Substring(0, projectSiteUrl.LastIndexOf('/'));
                            ClientContext projectParentCtx = CreateClientContext(parentProjectWebUrl);
                            projectParentCtx.Credentials = projectCtx.Credentials;
                            var leftNavSiteProjects = projectParentCtx.Web.Navigation.QuickLaunch;
                            projectParentCtx.Load(leftNavSiteProjects);
                            projectParentCtx.ExecuteQuery();
                            // Checks for an existing link by exact, case-sensitive equality with
                            // the trimmed project URL.
                            if (leftNavSiteProjects.Cast<NavigationNode>().FirstOrDefault(obj => obj.Url.Equals(projectSiteUrl)) == null)
                            {
                                var navNode = new NavigationNodeCreationInformation
                                {
                                    Title = projectName,
                                    Url = projectSiteUrl
                                };
                                leftNavSiteProjects.Add(navNode);
                                projectParentCtx.ExecuteQuery();
                            }
                            break;
                        case "103":
                            projectSiteUrl = projectSiteUrl.TrimEnd('/');
                            string parentProjectUrl = projectSiteUrl.Substring(0, projectSiteUrl.LastIndexOf('/'));
                            ClientContext projectParentCtx1 = CreateClientContext(parentProjectUrl);
                            projectParentCtx1.Credentials = projectCtx.Credentials;
                            var topNavSiteProjects = projectParentCtx1.Web.Navigation.TopNavigationBar;
                            projectParentCtx1.Load(topNavSiteProjects);
                            projectParentCtx1.ExecuteQuery();
                            // Applies the same duplicate check, and the new link goes at the end
                            // of the top bar.
                            if (topNavSiteProjects.Cast<NavigationNode>().FirstOrDefault(obj => obj.Url.Equals(projectSiteUrl)) == null)
                            {
                                var navNode = new NavigationNodeCreationInformation
                                {
                                    Title = projectName,
                                    Url = projectSiteUrl,
                                    AsLastNode = true
                                };
                                topNavSiteProjects.Add(navNode);
                                projectParentCtx1.ExecuteQuery();
                            }
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("SetNavigationForProjectSite " + exception);
            }
        }
        /// <summary>
        /// Writes each "Name,Value,Type" entry (as Update flattens them; the value is everything
        /// between the first and the last comma) to the enterprise custom field of that name on
        /// the project named projectName, then publishes the project with the check-out steps
        /// Update uses for a rename. Unknown fields are logged and skipped; failures are logged.
        /// </summary>
        public void ApplyEnterpriseFields(string projectSiteUrl, string projectName, List<string> enterpriseFields)
        {
            // A null or empty list returns before any PWA call, so no check-out happens.
            if (enterpriseFields == null || enterpriseFields.Count == 0)
                return;
            try
            {
                var projectContext = new ProjectContext(projectSiteUrl);
                projectContext.Credentials = clientContext.Credentials;
                // Finds the project by exact name and loads all custom fields in the same request.
                // First throws when no project has that name, which lands in the catch.
                var projects = projectContext.LoadQuery(projectContext.Projects.Where(p => p.Name == projectName));
                var customFields = projectContext.LoadQuery(projectContext.CustomFields);
                projectContext.ExecuteQuery();

                PublishedProject project = projects.First();
                // A project left checked out is force-checked-in first so the check-out below can
                // succeed.
                if (project.IsCheckedOut)
                {
                    project.Draft.CheckIn(true);
                    projectContext.ExecuteQuery();
                }
                var draft = project.CheckOut();
                projectContext.Load(draft);
                projectContext.ExecuteQuery();

                foreach (string enterpriseField in enterpriseFields)
                {
                    string[] parts = enterpriseField.Split(',');
                    var customField = customFields.FirstOrDefault(f => f.Name == parts[0]);
                    if (customField == null)
                    {
                        Logger.Info("ApplyEnterpriseFields -> field not found: " + parts[0]);
                        continue;
                    }
                    // "Budget,1,000,Number" splits into four parts, and Skip(1).Take(2) gives "1"
                    // and "000", rejoined as "1,000". The field is addressed by InternalName, and
                    // the type part is not used.
                    draft.SetCustomFieldValue(customField.InternalName, string.Join(",", parts.Skip(1).Take(parts.Length - 2)));
                }
                draft.Update();
                projectContext.ExecuteQuery();
                // Publish(true) also checks the project back in. WaitForQueue then waits up to
                // timeoutSeconds on the queued job.
                draft.Publish(true);
                projectContext.WaitForQueue(projectContext.Projects.Update(), timeoutSeconds);
            }
            catch (Exception exception)
            {
                Logger.Error("ApplyEnterpriseFields " + exception);
            }
        }
        /// <summary>
        /// Deletes the empty lists that the site template put on the quick launch, so the export
        /// builds its own lists there. Lists with items and lists off the quick launch (system
        /// lists, Site Assets, Site Pages) stay. A failed delete is logged and the rest go on.
        /// </summary>
        public void DeleteExistingLists(string projectSiteUrl)
        {
            try
            {
                ClientContext projectCtx = CreateClientContext(projectSiteUrl);
                ListCollection lists = projectCtx.Web.Lists;
                projectCtx.Load(lists);
                projectCtx.ExecuteQuery();
                // Iterates a copy so deletions do not disturb the loaded collection.
                foreach (List list in lists.ToList())
                {
                    if (list.OnQuickLaunch && list.ItemCount == 0)
                    {
                        try
                        {
                            list.DeleteObject();
                            projectCtx.ExecuteQuery();
                        }
                        catch (Exception exception)
                        {
                            Logger.Error("DeleteExistingLists -> " + exception);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("DeleteExistingLists " + exception);
            }
        }
        #region Update Functions
        /// <summary>
        /// Renames the context's web to title and, for a project site, renames its PWA project to
        /// match. It then writes exportDto's enterprise fields to the project named title. Returns
        /// the web URL after a rename, "" when the title is unchanged apart from case, or
        /// "IControler Exception : Update Site message" when the web part fails. Project rename
        /// failures are only logged.
        /// </summary>
        public string Update(string title, ExportDto exportDto)
        {
            string siteUrl = string.Empty;
            try
            {
                #region LoadWeb
                Web web = clientContext.Web;
                clientContext.Load(web);
                clientContext.ExecuteQuery();
                string onlyWebUrl = web.ServerRelativeUrl;
                // Keeps the parent path with its trailing slash: "/sites/pwa/Alpha" becomes
                // "/sites/pwa/".
                onlyWebUrl = onlyWebUrl.Substring(0, onlyWebUrl.LastIndexOf('/') + 1);
                #endregion
                #region Update Site
                string oldTitle = web.Title;
                web.Title = title;
                // Only a title change beyond letter case is saved. A case-only change sends
                // nothing.
                if (string.Compare(oldTitle, title, true) != 0)
                {
                    web.Update();
                    clientContext.Load(web);
                    clientContext.ExecuteQuery();
                    if (web != null)
                    {
                        #region Update PWA
                        siteUrl = web.Url;
                        // Treats the web as a project site when its template is PROJECTSITE in any
                        // case, or ProjectsPath plus "/" appears after index 0. ProjectsPath "pwa"
                        // in "/sites/pwa/" matches at index 7.
                        if (String.Compare(web.WebTemplate, "PROJECTSITE", true) == 0 || onlyWebUrl.IndexOf(exportDto.ProjectsPath + "/") > 0)
                        {
                            try
                            {
                                var projectContext = new ProjectContext(siteUrl);
                                projectContext.Credentials = clientContext.Credentials;
                                // Looks up the project by its old name, which PWA keeps until this
                                // rename is published.
                                var projects = projectContext.LoadQuery(projectContext.Projects.Where(p => p.Name == oldTitle));
                                projectContext.ExecuteQuery();
                                PublishedProject prjCheckout = projects.First();
                                // A leftover draft is force-checked-in so the check-out below can
                                // succeed.
                                if (prjCheckout.IsCheckedOut)
                                {
                                    prjCheckout.Draft.CheckIn(true);
                                    projectContext.ExecuteQuery();
                                }

                                var prjFinaled = prjCheckout.CheckOut();
                                projectContext.Load(prjFinaled);

                                projectContext.ExecuteQuery();

                                prjFinaled.Name = title;
                                prjFinaled.Update();

                                projectContext.Load(prjFinaled);
                                projectContext.ExecuteQuery();

                                projectContext.Projects.Update();
                                projectContext.ExecuteQuery();

                                prjFinaled.Publish(true);
                                // Publish(true) checks the project in, and the queue wait here is
                                // capped at 10 seconds.
                                projectContext.WaitForQueue(projectContext.Projects.Update(), 10);
                            }
                            catch (Exception exception)
                            {
                                Logger.Error("Update site -> " + exception);
                            }
                        }
                        #endregion
                    }
                }
                #region Update Enterprise fields
                // Runs whether or not the title changed. ApplyEnterpriseFields then looks the
                // project up by the new title and uses web.Url as the PWA URL. A null
                // EnterpriseFieldDtos throws into the outer catch.
                List<string> tempEnterpriseFields = new List<string>();
                foreach (var enterpriseField in exportDto.EnterpriseFieldDtos)
                {
                    string fieldDetail = enterpriseField.FieldName + "," + enterpriseField.Value + "," + enterpriseField.FieldType;
                    tempEnterpriseFields.Add(fieldDetail);
                }
                ApplyEnterpriseFields(web.Url, title, tempEnterpriseFields);
                #endregion
                #endregion
            }
            catch (Exception ex)
            {
                siteUrl = "IControler Exception : Update Site " + ex.Message;
                Logger.Error("Update site -> " + ex);
            }
            return siteUrl;
        }
        #endregion
        #region Delete Functions
        /// <summary>
        /// Deletes the context's web only when it holds no lists and no subwebs, and never when its
        /// URL contains exportDto.ProjectsPath. Returns "" after deletion, "Site is not empty" or
        /// "Not allowed to delete Project Site" wrapped in errorcode tags. An exception inside the
        /// check is logged and still returns "". Failures of the web load before the try reach the
        /// caller.
        /// </summary>
        public string Delete(string siteName, ExportDto exportDto)
        {
            string siteUrl = string.Empty;
            Web web = clientContext.Web;
            clientContext.Load(web);
            clientContext.ExecuteQuery();
            // Tests the project path as a plain substring of the absolute web URL.
            if (!web.Url.Contains(exportDto.ProjectsPath))
            {
                try
                {
                    bool isEmpty = true;
                    ListCollection resLists = clientContext.Web.Lists;
                    clientContext.Load(resLists);
                    clientContext.ExecuteQuery();
                    if (resLists.Count > 0)
                    {
                        isEmpty = false;
                    }
                    // Queries subwebs only once no lists are found, and both must be empty before
                    // DeleteObject is sent.
                    if (isEmpty)
                    {
                        WebCollection resWebs = clientContext.Web.Webs;
                        clientContext.Load(resWebs);
                        clientContext.ExecuteQuery();
                        if (resWebs.Count > 0)
                        {
                            isEmpty = false;
                        }
                        if (isEmpty)
                        {
                            web.DeleteObject();
                            clientContext.ExecuteQuery();
                        }
                    }
                    if (!isEmpty)
                    {
                        siteUrl = "<errorcode>Site is not empty</errorcode>";
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error("Delete site -> " + exception);
                }
            }
            else
            {
                siteUrl = "<errorcode>Not allowed to delete Project Site</errorcode>";
            }

            return siteUrl;
        }
        #endregion


    }
}
