/*
 * Creates and configures SharePoint site collections by two routes: Create hand-builds a SOAP
 * envelope for a custom WCF service under _vti_bin and posts it with encrypted credentials taken
 * from the inherited clientContext, while CreateSiteCollectionOnline uses the tenant admin API and
 * picks a communication, group or classic path by template. After creation, ActivateSiteFeatures
 * turns a Features XML fragment into GUIDs for SetExtrafeatureForSite, which trims quick-launch
 * navigation, activates features and connects the site to a hub. The authenticationInfo field is
 * filled by Create before its private helpers read it. Most failures are logged and swallowed, and
 * creation methods return an errorcode string instead of throwing.
 */
using Microsoft.SharePoint.Client;
using PnP.Core.Model.SharePoint;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using PnP.Framework;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Threading;
using System.Xml.Linq;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common;
using PnP.Framework.Sites;
using Microsoft.Online.SharePoint.TenantAdministration;
using PnP.Core.Services;
using SiteCreationProperties = Microsoft.Online.SharePoint.TenantAdministration.SiteCreationProperties;
using Microsoft.SharePoint.Client.Publishing.Portability;
using System.Security.Cryptography;
using System.Xml.XPath;

namespace TestSyncLibrary.Library.SharePoint
{
    /// <summary>
    /// Contains the methods used to manage SharePoint SiteCollections
    /// </summary>
    public class SiteCollectionManager : EntityManager
    {
        #region Variables

        /// <summary>
        /// Holds the user name, password and domain copied from clientContext at the start of
        /// Create. It stays null until Create runs; CreateAuthenticationData dereferences it
        /// without a check, while ExecuteWebServiceRequest only attaches credentials when it is
        /// non-null.
        /// </summary>
        TestSyncLibrary.Actions.ExportActions.AuthenticationInfo authenticationInfo;

        #endregion

        #region Constructors
        /// <summary>
        /// Passes every argument to the EntityManager base; clientContext and CreateClientContext,
        /// used throughout this class, are inherited rather than declared here.
        /// </summary>
        public SiteCollectionManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto) : base(siteUrl, credentials, exportDto)
        {
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Returns the text of the service's CreateSiteCollectionForCustomTemplateResult element,
        /// the raw response when that element is absent, a message containing "IControler
        /// Exception" when the response is empty, or "&lt;errorcode&gt;message&lt;/errorcode&gt;"
        /// when anything throws. featuresToActivate is XML whose Features children each hold a
        /// comma-separated featureId list. A non-empty SharePointPublicUrl replaces
        /// clientContext.Url as the base address of the service.
        /// </summary>
        public string Create(string url, string adminUrl, string ownerLogin, string title = null, string template = null, string localeId = null, string featuresToActivate = null, string SharePointPublicUrl = "", string contentDBName = "")
        {
            string retVal = string.Empty;

            try
            {
                // These assignments must come first: CreateAuthenticationData and
                // ExecuteWebServiceRequest both read the field later in this call. If
                // clientContext.Credentials is not a NetworkCredential, the cast throws and the
                // caller gets the errorcode string.
                this.authenticationInfo = new TestSyncLibrary.Actions.ExportActions.AuthenticationInfo();

                this.authenticationInfo.UserName = ((NetworkCredential)clientContext.Credentials).UserName;
                this.authenticationInfo.Password = ((NetworkCredential)clientContext.Credentials).Password;
                this.authenticationInfo.Domain = ((NetworkCredential)clientContext.Credentials).Domain;

                // A null or empty featuresToActivate becomes an empty root, so the loop below
                // finds no Features elements. Malformed XML throws here and ends in the catch
                // block.
                XElement element = XElement.Parse(string.IsNullOrEmpty(featuresToActivate) ? "<root />" : featuresToActivate);
                string siteFeaturesList = string.Empty;
                string siteAddIndsight = "";
                string networkcredential = "";
                string ownerlogincheck;
                string endpointAddress;
                string soap;
                string wsSiteAddress;
                string selectSingleNode = "";
                // Only direct children named Features are read. For example, a root holding one
                // Features element whose featureId is "a,b" yields two mic:Features blocks, both
                // with Site scope; empty segments, as from a trailing comma, are skipped.
                foreach (XElement featureElem in element.Elements("Features"))
                {
                    string featureId = string.Empty;

                    if (featureElem.HasElements && featureElem.Element("featureId") != null)
                        featureId = featureElem.Element("featureId").Value;

                    foreach (string item in featureId.Split(','))
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            siteFeaturesList = siteFeaturesList + "<mic:Features>" +
                                            "<mic:featureId>" + item + "</mic:featureId>" +
                                            "<mic:featureScope>Site</mic:featureScope>" +
                                            "</mic:Features>\r\n";
                        }
                    }
                }

                // The collected blocks are wrapped in a single featuresToActivate element.
                if (!string.IsNullOrEmpty(siteFeaturesList))
                {
                    siteAddIndsight = "<tem:featuresToActivate>" + siteFeaturesList + "</tem:featuresToActivate>";
                }
                else
                {
                    // With no feature IDs, one Features entry with empty featureId and
                    // featureScope is sent, so the element is never left without children.
                    siteAddIndsight = "<tem:featuresToActivate>" +
                                         "<mic:Features>" +
                                              "<mic:featureId></mic:featureId>" +
                                              "<mic:featureScope></mic:featureScope>" +
                                         "</mic:Features>" +
                                      "</tem:featuresToActivate>";
                }

                // Produces the encrypted credential string for the authenticationData element; it
                // depends on authenticationInfo having been filled above.
                networkcredential = CreateAuthenticationData();

                if (string.IsNullOrEmpty(ownerLogin))
                {
                    ownerLogin = authenticationInfo.Domain + @"\" + authenticationInfo.UserName;
                }

                // Trailing slashes are trimmed so appending "/_vti_bin/..." yields exactly one
                // slash at the join, whether the base came from clientContext.Url or
                // SharePointPublicUrl.
                ownerlogincheck = string.IsNullOrEmpty(SharePointPublicUrl) ? clientContext.Url.TrimEnd('/') : SharePointPublicUrl.TrimEnd('/');
                endpointAddress = ownerlogincheck + "/_vti_bin/SPCustomSite/CustomSiteWCF.svc";
                soap = string.Empty;

                // Only the scheme of the endpoint decides the envelope: https gets the SOAP 1.2
                // envelope namespace with a WS-Addressing header carrying To and Action, while
                // http gets the SOAP 1.1 namespace and an empty header.
                if (endpointAddress.StartsWith("https:"))
                {
                    soap = "<soapenv:Envelope xmlns:soapenv=\"http://www.w3.org/2003/05/soap-envelope\" " +
                                 "xmlns:tem=\"http://tempuri.org/\" xmlns:mic=\"http://Microsoft.ServiceModel.Samples/\">" +
                           "<soapenv:Header xmlns:wsa=\"http://www.w3.org/2005/08/addressing\"><wsa:To>http://fabrikam123.example/Purchasing</wsa:To><wsa:Action>http://tempuri.org/ISiteCustomTemplate/CreateSiteCollectionForCustomTemplate</wsa:Action></soapenv:Header>";
                }
                else
                {
                    soap = "<soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' " +
                                           "xmlns:tem='http://tempuri.org/' xmlns:mic='http://Microsoft.ServiceModel.Samples'>" + "<soapenv:Header></soapenv:Header>";
                }



                // url, title and ownerLogin go through SecurityElement.Escape, so characters such
                // as & and < become XML entities; description, imageName, imageContent and
                // secondaryAdmin are always sent empty. The features fragment built above sits
                // between imageContent and secondaryAdmin.
                soap = soap + "<soapenv:Body><tem:CreateSiteCollectionForCustomTemplate>" +
                          "<tem:adminURL>" + adminUrl + "</tem:adminURL>" +
                          "<tem:urlName>" + System.Security.SecurityElement.Escape(url) + "</tem:urlName>" +
                          "<tem:title>" + System.Security.SecurityElement.Escape(title) + "</tem:title>" +
                          "<tem:description></tem:description>" +
                          "<tem:templateName>" + template + "</tem:templateName>" +
                          "<tem:lcid>" + localeId + "</tem:lcid>" +
                          "<tem:ownerLogin>" + (string.IsNullOrEmpty(ownerLogin) ? string.Empty : System.Security.SecurityElement.Escape(ownerLogin)) + "</tem:ownerLogin>" +
                          "<tem:authenticationData>" + networkcredential + "</tem:authenticationData>" +
                          "<tem:imageName></tem:imageName>" +
                          "<tem:imageContent></tem:imageContent>" +
                           siteAddIndsight +
                          "<tem:secondaryAdmin></tem:secondaryAdmin>" +
                          "<tem:contentDBName>" + contentDBName + "</tem:contentDBName>" +
                          "</tem:CreateSiteCollectionForCustomTemplate></soapenv:Body></soapenv:Envelope>";

                // This is the same base address computed for endpointAddress, so the request goes
                // to that endpoint with the CreateSiteCollectionForCustomTemplate action.
                wsSiteAddress = string.IsNullOrEmpty(SharePointPublicUrl) ? clientContext.Url.TrimEnd('/') : SharePointPublicUrl.TrimEnd('/');
                retVal = ExecuteWebServiceRequest(wsSiteAddress + "/_vti_bin/SPCustomSite/CustomSiteWCF.svc",
                    "http://tempuri.org/ISiteCustomTemplate/CreateSiteCollectionForCustomTemplate", soap);

                // ExecuteWebServiceRequest returns either the response body or an errorcode
                // string. An errorcode string parses to a root named errorcode, the path below
                // finds nothing there, and retVal stays the error string. A response that is not
                // XML makes XDocument.Parse throw into the catch block.
                if (!string.IsNullOrEmpty(retVal))
                {
                    // local-name() matches elements whatever their namespace prefix, and the path
                    // is relative to the root, so it walks Envelope, Body, the response element
                    // and then the result element.
                    selectSingleNode = "*[local-name()='Body']/*[local-name()='CreateSiteCollectionForCustomTemplateResponse']/*[local-name()='CreateSiteCollectionForCustomTemplateResult']";

                    var xmlDocument = XDocument.Parse(retVal);
                    if (xmlDocument.Root != null)
                    {
                        var xmlNode = xmlDocument.Root.XPathSelectElement(selectSingleNode);
                        if (xmlNode != null)
                        {
                            retVal = xmlNode.Value;
                        }
                    }
                }
                else
                {
                    // The "IControler Exception" text is the marker that ActivateSiteFeatures and
                    // SetExtrafeatureForSite look for when deciding to skip feature activation.
                    retVal = "IControler Exception: Response is empty from webservice call";
                }



            }
            catch (Exception ex)
            {
                // The exception message is wrapped in the same errorcode form used by
                // ExecuteWebServiceRequest, so callers see one error shape.
                retVal = "<errorcode>" + ex.Message + "</errorcode>";
                Logger.Error("Create sitecollection : " + ex?.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Returns the URL of the site collection when found, otherwise an empty string. It first
        /// asks the tenant admin API; when that throws it opens the site directly with the caller's
        /// permissions. Creating the admin context happens outside the try, so a failure there
        /// reaches the caller.
        /// </summary>
        public string SiteExists(string url, string adminUrl, string template)
        {
            ClientContext context = CreateClientContext(adminUrl);
            var tenantContext = new Microsoft.Online.SharePoint.TenantAdministration.Tenant(context);
            string webUrl = "";
            try
            {
                //load the site properties object
                var webUrl1 = url;
                // For GROUP sites, spaces are stripped from the last path segment the same way
                // CreateSiteCollectionOnline builds the group alias. For example, ".../sites/My
                // Team/" loses its trailing slash, siteName is "My Team", and the lookup uses
                // ".../sites/MyTeam".
                if (string.Compare(template, "GROUP", true) == 0)
                {
                    if (url.EndsWith("/"))
                        url = url.Remove(url.LastIndexOf('/'), 1);

                    int lastSlash = url.LastIndexOf("/");
                    string siteName = url.Substring(lastSlash + 1);
                    var siteNameWithoutSpace = siteName.Replace(" ", string.Empty);
                    webUrl1 = url.Replace(siteName, siteNameWithoutSpace);
                }

                // The true argument asks for detailed site properties; the query is only sent by
                // the ExecuteQuery below, which throws if no site has that URL.
                var siteProperties = tenantContext.GetSitePropertiesByUrl(webUrl1, true);
                context.Load(siteProperties);
                //Execute the query
                context.ExecuteQuery();
                webUrl = siteProperties.Url;
            }
            catch (Exception ex)
            {
                // The fallback opens url itself, which may have lost a trailing slash above but
                // keeps its spaces, and reads Site.Url from the site's own context.
                Logger.Error("Failed to check site existence using admin", ex);
                try
                {
                    ClientContext context2 = CreateClientContext(url);
                    Web web = context2.Web;
                    context2.Load(web);
                    context2.Load(context2.Site);
                    context2.ExecuteQuery();
                    webUrl = context2.Site.Url;
                }
                catch (Exception exx)
                {
                    Logger.Error("Failed to check site existence using site permission", exx);
                }
            }

            return webUrl;
        }

        /// <summary>
        /// Collects feature GUIDs only when featuresToActivate and url are non-empty and url does
        /// not carry the "IControler Exception" marker. SetExtrafeatureForSite is called in every
        /// case, even with an empty list, so navigation and hub setup still run. A featureId that
        /// is not a GUID makes new Guid throw, and this method does not catch it.
        /// </summary>
        public void ActivateSiteFeatures(string url, string featuresToActivate, string adminUrl, string HubSiteName, string fileName, string setToNavbar)
        {
            string webUrl = url;
            List<Guid> featureList = new List<Guid>();

            if ((!string.IsNullOrEmpty(featuresToActivate)) && (!string.IsNullOrEmpty(webUrl)) && !(webUrl.Contains("IControler Exception")))
            {
                XElement element = XElement.Parse(featuresToActivate);

                foreach (XElement featureElem in element.Elements("Features"))
                {
                    string featureId = string.Empty;
                    if (featureElem.HasElements && featureElem.Element("featureId") != null)
                        featureId = featureElem.Element("featureId").Value;

                    foreach (string item in featureId.Split(','))
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            featureList.Add(new Guid(item));
                        }
                    }
                }
            }

            SetExtrafeatureForSite(url, featureList, adminUrl, HubSiteName, fileName, setToNavbar);
        }
        /// <summary>
        /// Chooses a path by template, ignoring case: SITEPAGEPUBLISHING creates a communication
        /// site, GROUP creates a group-connected team site, and any other value creates a classic
        /// site through Tenant.CreateSite. Returns the site URL on success, an empty string when a
        /// modern creation yields no URL, or "&lt;errorcode&gt;...&lt;/errorcode&gt;" when
        /// something throws. Creating the admin context happens outside the try.
        /// </summary>
        public string CreateSiteCollectionOnline(string url, string adminUrl, string ownerLogin, string title, string template, string localeId, string featuresToActivate, ExportDto exportDto, string HubSiteName, string fileName, string setToNavbar)
        {
            string retVal = string.Empty;
            bool isCommunication = false;

            ClientContext context = CreateClientContext(adminUrl);
            var tenantContext = new Microsoft.Online.SharePoint.TenantAdministration.Tenant(context);
            try
            {
                if (!isCommunication)
                {
                    if (string.Compare(template, "SITEPAGEPUBLISHING", true) == 0)
                    {
                        // When exportDto.UseApplication is set, the ownerLogin argument is the
                        // owner; otherwise exportDto.UseName is.
                        string userOrApp = (exportDto.UseApplication) ? ownerLogin : exportDto.UseName;
                        var siteStatus = CreateModernCommunicationSiteCollection(context, url, userOrApp, title, template, localeId);
                        // retVal becomes the requested url, not the URL returned by creation, and
                        // only then are features, navigation and hub applied.
                        if (!string.IsNullOrEmpty(siteStatus))
                        {
                            retVal = url;
                            ActivateSiteFeatures(retVal, featuresToActivate, adminUrl, HubSiteName, fileName, setToNavbar);

                        }
                    }
                    else if (string.Compare(template, "GROUP", true) == 0)
                    {
                        // The group alias is the last path segment with spaces removed. For
                        // example, ".../sites/Project X/" gives siteName "Project X", alias
                        // "ProjectX", and a returned URL ending in "/sites/ProjectX". The owner
                        // here is always the ownerLogin argument.
                        if (url.EndsWith("/"))
                            url = url.Remove(url.LastIndexOf('/'), 1);

                        int lastSlash = url.LastIndexOf("/");
                        string siteName = url.Substring(lastSlash + 1);
                        var siteNameWithoutSpace = siteName.Replace(" ", string.Empty);

                        var siteStatus = CreateModernTeamSiteCollection(context, siteNameWithoutSpace, ownerLogin, title, template, localeId);
                        if (!string.IsNullOrEmpty(siteStatus))
                        {
                            retVal = url.Replace(siteName, siteNameWithoutSpace);
                            ActivateSiteFeatures(retVal, featuresToActivate, adminUrl, HubSiteName, fileName, setToNavbar);


                        }
                    }
                    else
                    {
                        #region Default site
                        // The classic path always uses exportDto.UseName as owner and sets
                        // StorageMaximumLevel to 100.
                        var siteprop = new SiteCreationProperties();
                        siteprop.Url = url;
                        siteprop.Title = title;
                        siteprop.Owner = exportDto.UseName;
                        siteprop.Template = template;
                        siteprop.StorageMaximumLevel = 100;
                        var op = tenantContext.CreateSite(siteprop);
                        context.Load(tenantContext);
                        context.Load(op, i => i.IsComplete);
                        context.ExecuteQuery();
                        // The tenant creates the site asynchronously. Each pass waits one minute
                        // (60000 ms), re-queues IsComplete with RefreshLoad and sends the query
                        // again, so this call blocks for as long as creation takes.
                        while (!op.IsComplete)
                        {
                            Thread.Sleep(60000);
                            op.RefreshLoad();
                            context.ExecuteQuery();
                        }
                        // Classic sites activate features here one at a time through
                        // ActivateFeatures instead of through SetExtrafeatureForSite, so they get
                        // no navigation or hub step. A featureId that is not a GUID throws, is
                        // logged below, and stops the remaining activations.
                        retVal = url;
                        try
                        {
                            if ((!string.IsNullOrEmpty(featuresToActivate)) && (!string.IsNullOrEmpty(retVal)) && !(retVal.Contains("IControler Exception")))
                            {
                                XElement element = XElement.Parse(featuresToActivate);

                                foreach (XElement featureElem in element.Elements("Features"))
                                {
                                    string featureId = string.Empty;
                                    if (featureElem.HasElements && featureElem.Element("featureId") != null)
                                        featureId = featureElem.Element("featureId").Value;

                                    foreach (string item in featureId.Split(','))
                                    {
                                        if (!string.IsNullOrEmpty(item))
                                        {
                                            ActivateFeatures(new Guid(item), retVal);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Create sitecollection : activate feature" + ex?.ToString());
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // CreateModernCommunicationSiteCollection and CreateModernTeamSiteCollection
                // rethrow the exception from .Result, which is an AggregateException, so appending
                // the base exception's message adds the inner cause. For an exception with no
                // inner exception, GetBaseException returns the exception itself and the same
                // message appears twice.
                var msg = ex.Message;
                if (ex.GetBaseException() != null)
                    msg += ex.GetBaseException().Message;
                retVal = "<errorcode>" + msg + "</errorcode>";
                Logger.Error("Create sitecollection : " + ex?.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Adds the three user lists from exportDto to the site's visitor, member and owner groups
        /// in that order. A group is found by a title containing either of two keywords, ignoring
        /// case; when none matches or AddUsersInGroup returns false, a name built from projectName
        /// and web.Language is tried and that result is ignored. A null list makes Count throw,
        /// which skips every later list.
        /// </summary>
        public void AddUsersIntoGroups(string projectSiteUrl, string projectName, ExportDto exportDto)
        {
            try
            {
                ClientContext context = CreateClientContext(projectSiteUrl);
                Web web = context.Web;
                context.Load(web);
                context.ExecuteQuery();

                // Titles of all site groups are gathered once and searched for each of the three
                // lists below.
                List<string> adGroups = new List<string>();
                GroupCollection grps = web.SiteGroups;
                context.Load(grps);
                context.ExecuteQuery();
                foreach (var grp in grps)
                {
                    adGroups.Add(grp.Title);
                }
                List<string> users = new List<string>();
                users = exportDto.LezenGroup;
                string grpName = string.Empty;
                // FirstOrDefault returns null when no title matches; AddUsersInGroup then returns
                // false without any server call, which triggers the fallback name.
                grpName = adGroups.Where(obj => obj.ToUpper().Contains("BEZOEKERS") || obj.ToUpper().Contains("VISITORS")).FirstOrDefault();
                if (users.Count > 0)
                {
                    var status = AddUsersInGroup(projectSiteUrl, grpName, users, false);
                    if (!status)
                    {
                        // For example, with projectName "Alpha" and web.Language 1043 the fallback
                        // is "Alpha - Bezoekers"; for any other language it is "Alpha Visitors".
                        grpName = (web.Language == 1043) ? projectName + " - Bezoekers" : projectName + " Visitors";
                        AddUsersInGroup(projectSiteUrl, grpName, users, false);
                    }
                }

                users = exportDto.BijdragenGroup;
                grpName = adGroups.Where(obj => obj.ToUpper().Contains("LEDEN") || obj.ToUpper().Contains("MEMBERS")).FirstOrDefault();
                if (users.Count > 0)
                {
                    var status = AddUsersInGroup(projectSiteUrl, grpName, users, false);
                    if (!status)
                    {
                        // Same fallback rule as for visitors: " - Leden" when web.Language is
                        // 1043, otherwise " Members".
                        grpName = (web.Language == 1043) ? projectName + " - Leden" : projectName + " Members";
                        AddUsersInGroup(projectSiteUrl, grpName, users, false);
                    }
                }
                users = exportDto.VolledigGroup;
                grpName = adGroups.Where(obj => obj.ToUpper().Contains("EIGENAARS") || obj.ToUpper().Contains("OWNERS")).FirstOrDefault();
                if (users.Count > 0)
                {
                    var status = AddUsersInGroup(projectSiteUrl, grpName, users, false);
                    if (!status)
                    {
                        // Same fallback rule again: " - Eigenaars" when web.Language is 1043,
                        // otherwise " Owners".
                        grpName = (web.Language == 1043) ? projectName + " - Eigenaars" : projectName + " Owners";
                        AddUsersInGroup(projectSiteUrl, grpName, users, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("AddUsersIntoGroups :" + ex?.ToString());
            }

        }

        /// <summary>
        /// Blocks the calling thread for span, then calls action with the remaining arguments
        /// unchanged. The delegate's parameter list matches SetExtrafeatureForSite, so that method
        /// fits as the action.
        /// </summary>
        public static void RunAfterTimespan(Action<string, List<Guid>, string, string, string, string> action, TimeSpan span, string siteUrl, List<Guid> FeaturesToActivate, string adminUrl, string hubSiteName, string fileName, string setToNavbar)
        {
            Thread.Sleep(span);
            action(siteUrl, FeaturesToActivate, adminUrl, hubSiteName, fileName, setToNavbar);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true as soon as the group loads, whatever happens to individual users, and false
        /// when webUrl or groupName is null or the group lookup fails. Each user is added with its
        /// own ExecuteQuery, so one bad login is logged and the rest are still added.
        /// </summary>
        private bool AddUsersInGroup(string webUrl, string groupName, List<string> userCollection, bool checkFullControl)
        {
            bool groupExists = false;
            try
            {
                if (webUrl != null && groupName != null)
                {
                    ClientContext context = CreateClientContext(webUrl);
                    Web web = context.Web;
                    context.Load(web);
                    context.ExecuteQuery();

                    groupExists = false;
                    Microsoft.SharePoint.Client.Group group = null;
                    try
                    {
                        // GetByName only fails when ExecuteQuery runs; a missing group is logged
                        // and leaves groupExists false.
                        group = web.SiteGroups.GetByName(groupName);
                        context.Load(group);
                        context.ExecuteQuery();
                        groupExists = true;
                    }
                    catch (Exception exg)
                    {
                        Logger.Error("AddUsersInGroup : group not found : " + groupName + " " + exg?.ToString());
                    }

                    if (groupExists)
                    {
                        foreach (string userLogin in userCollection)
                        {
                            try
                            {
                                // EnsureUser resolves the login and adds it to the site's users if
                                // needed, so the user can then be added to the group.
                                Microsoft.SharePoint.Client.User user = web.EnsureUser(userLogin);
                                group.Users.AddUser(user);
                                group.Update();
                                web.Update();
                                context.ExecuteQuery();
                            }
                            catch (Exception exu)
                            {
                                Logger.Error("AddUsersInGroup : user not exist : " + userLogin + " " + exu?.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("AddUsersInGroup : " + ex?.ToString());
            }

            return groupExists;
        }

        /// <summary>
        /// Runs three steps in a fixed order: quick-launch cleanup and the DenyAddAndCustomizePages
        /// change, feature activation, then hub connection. Navigation runs even when siteUrl
        /// carries the "IControler Exception" marker; only the feature step checks it. The helpers
        /// log their own errors, so this catch mostly sees failures such as creating the admin
        /// context in SetHubSite.
        /// </summary>
        private void SetExtrafeatureForSite(string siteUrl, List<Guid> FeaturesToActivate, string adminUrl, string hubSiteName, string fileName, string setToNavbar)
        {
            try
            {
                SetNavigationForSiteCollection(siteUrl, adminUrl);

                if (FeaturesToActivate != null && !string.IsNullOrEmpty(siteUrl) && !(siteUrl.Contains("IControler Exception")))
                {
                    foreach (var item in FeaturesToActivate)
                    {
                        ActivateFeatures(item, siteUrl);
                    }
                }

                SetHubSite(adminUrl, siteUrl, hubSiteName, setToNavbar);
            }
            catch (Exception ex)
            {
                Logger.Error("Create SetExtrafeatureForSite : " + siteUrl + " : " + ex?.ToString());
            }

        }

        /// <summary>
        /// Joins user name, password and domain with the control character 0x03 between them, so
        /// "u", "p" and "d" become u, 0x03, p, 0x03, d, and returns that string encrypted and
        /// Base64-encoded. authenticationInfo must already be set or this throws
        /// NullReferenceException.
        /// </summary>
        private string CreateAuthenticationData()
        {
            //'Creating authentication token 
            StringBuilder sbCredentials = new StringBuilder(this.authenticationInfo.UserName);
            sbCredentials.Append((char)0x03);
            sbCredentials.Append(this.authenticationInfo.Password);
            sbCredentials.Append((char)0x03);
            sbCredentials.Append(this.authenticationInfo.Domain);

            string networkcredential = sbCredentials.ToString();

            return EncryptUsingTripleDES(networkcredential);
        }
        /// <summary>
        /// Passphrase whose MD5 hash becomes the TripleDES key in EncryptUsingTripleDES; changing
        /// it changes every credential string this class sends.
        /// </summary>
        private const string Hashtoken = "REPLACE_WITH_SHARED_HASH_TOKEN";
        /// <summary>
        /// The key is the MD5 hash of the passphrase's ASCII bytes, and ECB mode uses no IV, so the
        /// same input always gives the same output. Input is ASCII-encoded, so any non-ASCII
        /// character becomes '?'. With the default PKCS7 padding, a 10-character input pads to 16
        /// bytes and yields 24 Base64 characters.
        /// </summary>
        private string EncryptUsingTripleDES(string sInputText)
        {
            //' Step 1. We hash the passphrase using MD5
            //' We use the MD5 hash generator as the result is a 128 bit byte array
            //' which is a valid length for the TripleDES encoder we use below

            TripleDESCryptoServiceProvider objDes = new TripleDESCryptoServiceProvider();
            MD5CryptoServiceProvider objHashMD5 = new MD5CryptoServiceProvider();
            objDes.Key = objHashMD5.ComputeHash(Encoding.ASCII.GetBytes(Hashtoken));
            objDes.Mode = CipherMode.ECB;

            var objEncryptor = objDes.CreateEncryptor();
            byte[] dataToEncrypt = Encoding.ASCII.GetBytes(sInputText);

            return Convert.ToBase64String(objEncryptor.TransformFinalBlock(dataToEncrypt, 0, dataToEncrypt.Length));
        }
        /// <summary>
        /// Posts the envelope and returns the whole response body as text, an empty string when the
        /// response has no stream, or "&lt;errorcode&gt;message&lt;/errorcode&gt;" on any
        /// exception, including error status codes surfaced as WebException. Redirects are not
        /// followed and the connection is not kept alive.
        /// </summary>
        private string ExecuteWebServiceRequest(string requestServiceURL, string requestServiceMethodFullName, string soap)
        {
            string retval = string.Empty;

            try
            {
                HttpWebRequest nreq = (HttpWebRequest)WebRequest.Create(requestServiceURL);
                nreq.Headers.Add("SOAPAction", requestServiceMethodFullName);
                // The SOAP 1.2 media type is sent for both envelope variants built in Create.
                nreq.ContentType = "application/soap+xml; charset=utf-8";
                nreq.Method = "POST";
                nreq.Headers.Add("Accept-Encoding", "identity");
                // 900000 ms is 15 minutes, allowing for slow site creation on the server.
                nreq.Timeout = 900000;
                nreq.AllowAutoRedirect = false;
                nreq.KeepAlive = false;
                // The length is counted with the same BOM-free UTF-8 encoding the StreamWriter
                // uses below, so the declared ContentLength equals the bytes actually written.
                nreq.ContentLength = new UTF8Encoding(false).GetByteCount(soap);

                // Setting UseDefaultCredentials and then Credentials leaves the explicit
                // NetworkCredential in effect; PreAuthenticate lets later requests send it without
                // waiting for a challenge.
                if (this.authenticationInfo != null)
                {
                    nreq.PreAuthenticate = true;
                    nreq.UseDefaultCredentials = true;
                    nreq.Credentials = new NetworkCredential(this.authenticationInfo.UserName, this.authenticationInfo.Password, this.authenticationInfo.Domain);
                }

                using (Stream sw = nreq.GetRequestStream())
                {
                    using (StreamWriter sw1 = new StreamWriter(sw, new UTF8Encoding(false)))
                    {
                        sw1.Write(soap);
                    }
                }

                // The body is read to its end before returning; Create then parses it as XML.
                Stream receiveStream = nreq.GetResponse().GetResponseStream();
                if (receiveStream != null)
                {
                    StreamReader sr = new StreamReader(receiveStream);
                    retval = sr.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                retval = "<errorcode>" + ex.Message + "</errorcode>";
                Logger.Error("WebException in ExecuteWebServiceRequest in site " + ex?.ToString());
            }
            catch (Exception ex)
            {
                retval = "<errorcode>" + ex.Message + "</errorcode>";
                Logger.Error("Exception in ExecuteWebServiceRequest in site " + ex?.ToString());
            }

            return retval;
        }
        /// <summary>
        /// Uses its own context, disposed after the call, against the site at webUrl. Features are
        /// loaded before Add, which passes force true and scope None. Any failure is only logged,
        /// so callers cannot tell whether a feature was activated.
        /// </summary>
        private void ActivateFeatures(Guid featureGuid, string webUrl)
        {
            try
            {
                using (ClientContext context = CreateClientContext(webUrl))
                {
                    FeatureCollection siteFeatures = context.Site.Features;
                    context.Load(siteFeatures);
                    context.ExecuteQuery();
                    siteFeatures.Add(featureGuid, true, FeatureDefinitionScope.None);
                    context.ExecuteQuery();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ActivateFeatures " + ex?.ToString());
            }
        }

        /// <summary>
        /// Deletes every quick-launch node except those titled home, planning, zaken or
        /// projectdetails (ignoring case), then uses the tenant admin context to set
        /// DenyAddAndCustomizePages to Disabled for the site. The two stages have separate catch
        /// blocks, so the admin change still runs when node deletion fails.
        /// </summary>
        public void SetNavigationForSiteCollection(string siteCollectionUrl, string adminUrl)
        {
            try
            {
                ClientContext context = CreateClientContext(siteCollectionUrl);

                NavigationNodeCollection navNodes;
                navNodes = context.Web.Navigation.QuickLaunch;
                context.Load(navNodes);
                context.ExecuteQuery();

                // ToList takes a snapshot, so deleting nodes does not change the sequence being
                // enumerated.
                foreach (NavigationNode tempNavNode in navNodes.ToList())
                {
                    if (string.Compare(tempNavNode.Title.ToLower(), "home", true) != 0
                              && string.Compare(tempNavNode.Title.ToLower(), "planning", true) != 0
                              && string.Compare(tempNavNode.Title.ToLower(), "zaken", true) != 0
                              && string.Compare(tempNavNode.Title.ToLower(), "projectdetails", true) != 0)
                    {
                        // Each node is re-queried by title and deleted only when exactly one node
                        // has that title, so nodes sharing a title are left in place. Each
                        // deletion is its own round trip.
                        var navItem = context.LoadQuery(navNodes.Where(n => n.Title == tempNavNode.Title));

                        try
                        {
                            context.ExecuteQuery();
                            if (navItem.Count() == 1)
                            {
                                navItem.FirstOrDefault().DeleteObject();
                            }
                            context.ExecuteQuery();
                        }
                        catch (Exception exqp)
                        {
                            Logger.Error("SetNavigationForProjectSite -> Delete nodes from left navigation : " + exqp?.ToString());
                        }
                    }
                }

                try
                {
                    ClientContext tcc = CreateClientContext(adminUrl);
                    var tenant = new Microsoft.Online.SharePoint.TenantAdministration.Tenant(tcc);

                    var prop = tenant.GetSitePropertiesByUrl(siteCollectionUrl, true);
                    tcc.Load(prop);
                    tcc.ExecuteQuery();
                    // Disabled turns off the deny setting, which permits adding and customizing
                    // pages on the site; Update only takes effect with the following ExecuteQuery.
                    prop.DenyAddAndCustomizePages = DenyAddAndCustomizePagesStatus.Disabled;
                    prop.Update();
                    tcc.ExecuteQuery();
                }
                catch (Exception ex)
                {
                    Logger.Error("SetNavigationForSiteCollection " + ex?.ToString());
                }
            }
            catch (Exception exp)
            {
                Logger.Error("SetNavigationForSiteCollection " + exp?.ToString());
            }

        }
        /// <summary>
        /// The hub is assumed to be a sibling of webUrl: the last path segment is replaced by
        /// hubSiteName. For example, ".../sites/ProjectA" with hub "Portal" gives startPortalUrl
        /// ".../sites/Portal" and portalName "ProjectA". An empty hubSiteName only logs the values.
        /// Creating the admin context happens outside the try.
        /// </summary>
        private void SetHubSite(string adminUrl, string webUrl, string hubSiteName, string setToNavbar)
        {
            string startPortalUrl = string.Empty, portalName = string.Empty;

            ClientContext context = CreateClientContext(adminUrl);
            var tenantContext = new Microsoft.Online.SharePoint.TenantAdministration.Tenant(context);
            try
            {
                var restOfurl = webUrl;
                // The trailing slash is removed only for splitting; ConnectSiteToHubSite and the
                // navbar match below still use webUrl as given.
                if (restOfurl.EndsWith("/"))
                    restOfurl = restOfurl.TrimEnd('/');
                int lastSlash = restOfurl.LastIndexOf("/");
                // A URL with no slash after its first character leaves lastSlash at 0 or -1, and
                // nothing is done.
                if (lastSlash > 0)
                {
                    startPortalUrl = restOfurl.Substring(0, lastSlash + 1) + hubSiteName;
                    portalName = restOfurl.Substring(lastSlash + 1);

                    if (!string.IsNullOrEmpty(startPortalUrl) && !string.IsNullOrEmpty(portalName))
                    {
                        if (!string.IsNullOrEmpty(hubSiteName))
                        {
                            tenantContext.ConnectSiteToHubSite(webUrl, startPortalUrl);
                            context.ExecuteQuery();

                            ClientContext ccHub = CreateClientContext(startPortalUrl.ToString());
                            Web webHub = ccHub.Web;
                            ccHub.Load(webHub);
                            ccHub.ExecuteQuery();

                            Microsoft.SharePoint.Client.NavigationNodeCollection topNavBarNodes = ccHub.Web.Navigation.TopNavigationBar;

                            ccHub.Load(topNavBarNodes);
                            ccHub.ExecuteQuery();

                            // A top navigation node counts as existing only when its Url equals
                            // webUrl exactly, including case and any trailing slash.
                            var node = topNavBarNodes.Cast<NavigationNode>().FirstOrDefault(obj => obj.Url.Equals(webUrl));
                            // setToNavbar is compared to "true" ignoring case; a null value throws
                            // here after the hub connection has already been made, and the catch
                            // only logs it.
                            if (setToNavbar.ToLower() == "true" && node == null)
                            {
                                Microsoft.SharePoint.Client.NavigationNodeCreationInformation myNode = new Microsoft.SharePoint.Client.NavigationNodeCreationInformation()
                                {
                                    Title = portalName,
                                    Url = webUrl,
                                    AsLastNode = true
                                };
                                topNavBarNodes.Add(myNode);
                            }
                            // This query sends the new node when one was added, and is an empty
                            // round trip otherwise.
                            ccHub.ExecuteQuery();

                        }
                        else
                        {
                            Logger.Info("SetHubSite => startPortalUrl: " + startPortalUrl  + " | portalName: " + portalName + " | webUrl: " + webUrl + " | adminUrl: " + adminUrl+ " | hubSiteName: " + hubSiteName);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info("SetHubSite => startPortalUrl: " + startPortalUrl + " | portalName: " + portalName + " | webUrl: " + webUrl + " | adminUrl: " + adminUrl + " | hubSiteName: " + hubSiteName);
                Logger.Error("SetHubSite " + ex?.ToString());
            }
        }
        /// <summary>
        /// Registers webUrl as a hub, sets the hub logo, uploads a second logo, and builds or
        /// refreshes a Hero web part on Home.aspx. A failed registration is logged and the method
        /// goes on to read hub properties, which throws into the outer catch if the site is not a
        /// hub. Both image files are read from the JSLinkFiles folder under the application's base
        /// directory.
        /// </summary>
        public void CreateHubSite(string adminUrl, string webUrl)
        {
            try
            {
                Logger.Info("CreateHubSite AdminUrl: "+ adminUrl+ " | WebUrl: "+webUrl);


                ClientContext context = CreateClientContext(adminUrl);
                var tenantContext = new Microsoft.Online.SharePoint.TenantAdministration.Tenant(context);
                try
                {
                    tenantContext.RegisterHubSite(webUrl);
                    context.ExecuteQuery();
                }
                catch (Exception exx)
                {
                    Logger.Error("CreateHubSite " + exx?.ToString());
                }
                HubSiteProperties hubProps = tenantContext.GetHubSitePropertiesByUrl(webUrl);
                context.Load(hubProps);
                context.ExecuteQuery();



                ClientContext csomContext = CreateClientContext(webUrl);
                Web web = csomContext.Site.RootWeb;
                csomContext.Load(web);
                csomContext.ExecuteQuery();

                // EnsureSiteAssetsLibrary returns the Site Assets library, creating it when
                // absent; its root folder is loaded for UploadFile.
                Microsoft.SharePoint.Client.List spAssets = web.Lists.EnsureSiteAssetsLibrary();
                csomContext.Load(spAssets.RootFolder);
                csomContext.ExecuteQuery();

                string siteLogoFileName = System.AppDomain.CurrentDomain.BaseDirectory + "JSLinkFiles\\GMHubLogo.png";
                var logoUrl = UploadFile(csomContext, spAssets, siteLogoFileName, "__hubLogo__");
                // The tenant root is derived by removing "-admin" from adminUrl, so a host
                // x-admin.y becomes x.y; every occurrence of "-admin" in the URL is removed.
                string tenant = adminUrl.Replace("-admin", "");
                hubProps.LogoUrl = tenant + logoUrl;
                hubProps.Update();

                // The site context is flushed first, then the admin context sends the hub LogoUrl
                // update queued by hubProps.Update.
                web.Update();
                csomContext.ExecuteQuery();
                context.ExecuteQuery();

                string logoFileName = System.AppDomain.CurrentDomain.BaseDirectory + "JSLinkFiles\\GMlogo.png";
                UploadFile(csomContext, spAssets, logoFileName, "Images");

                // The page and web part types here come from the PnP page model loaded through the
                // site context, while Save and Publish are followed by ExecuteQuery on the
                // inherited clientContext.
                IPage homePage = csomContext.Web.LoadClientSidePage("Home.aspx");
                List<IPageComponent> availableComponents = homePage.AvailablePageComponents().ToList();
                var appInstances = AppCatalog.GetAppInstances(csomContext, csomContext.Web);
                csomContext.Load(appInstances);
                csomContext.ExecuteQuery();

                // Only a page with no sections gets the full-width section and a Hero web part
                // with fixed properties JSON, then a title, save and publish.
                if (homePage.Sections.Count == 0)
                {
                    homePage.AddSection(CanvasSectionTemplate.OneColumnFullWidth, 0);
                    homePage.Save();
                    clientContext.ExecuteQuery();

                    IPageWebPart heroWebPart = homePage.InstantiateDefaultWebPart(DefaultWebPart.Hero);
                    heroWebPart.Title = "Hero";
                    heroWebPart.PropertiesJson = "{'layoutCategory':1,'layout':5,'content':[{'id':'e38b7aa6-a9cd-47eb-9ef2-efb5f7084bcf','type':'Web Page','color':4,'image':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}','id':'7118eaf9-efcc-4b2b-8d18-cdaea2c03965','widthFactor':0.5,'minCanvasWidth':1},'description':'','showDescription':false,'showTitle':true,'imageDisplayOption':3,'isDefaultImage':false,'showCallToAction':true,'isDefaultImageLoaded':false,'isCustomImageLoaded':true,'previewImage':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'d30fceb2-0153-4b3a-90c4-9f2731afa1c9','widthFactor':0.5,'minCanvasWidth':32767},'showFeatureText':false},{'id':'8adee762-0dc5-48fd-94ef-eb391e8ec58f','type':'UrlLink','color':4,'image':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}','id':'7118eaf9-efcc-4b2b-8d18-cdaea2c03965','widthFactor':0.25,'minCanvasWidth':640},'description':'','showDescription':false,'showTitle':true,'imageDisplayOption':3,'isDefaultImage':false,'showCallToAction':false,'isDefaultImageLoaded':false,'isCustomImageLoaded':true,'previewImage':{'zoomRatio':1,'widthFactor':0.25,'minCanvasWidth':32767},'showFeatureText':false},{'id':'cc618d86-dc33-4742-9df0-e2f714df1f78','type':'UrlLink','color':4,'image':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}','id':'7118eaf9-efcc-4b2b-8d18-cdaea2c03965','widthFactor':0.25,'minCanvasWidth':640},'description':'','showDescription':false,'showTitle':true,'imageDisplayOption':3,'isDefaultImage':false,'showCallToAction':false,'isDefaultImageLoaded':false,'isCustomImageLoaded':true,'previewImage':{'zoomRatio':1,'widthFactor':0.25,'minCanvasWidth':32767},'showFeatureText':false},{'id':'a1098565-46ce-45a3-ad6f-e2c350cd2ddc','type':'UrlLink','color':4,'image':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}','id':'7118eaf9-efcc-4b2b-8d18-cdaea2c03965','widthFactor':0.25,'minCanvasWidth':640},'description':'','showDescription':false,'showTitle':true,'imageDisplayOption':3,'isDefaultImage':false,'showCallToAction':false,'isDefaultImageLoaded':false,'isCustomImageLoaded':true,'previewImage':{'zoomRatio':1,'widthFactor':0.25,'minCanvasWidth':32767},'showFeatureText':false},{'id':'9d2f7147-4b93-478a-8e2a-c1d7d20356b2','type':'UrlLink','color':4,'image':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}','id':'7118eaf9-efcc-4b2b-8d18-cdaea2c03965','widthFactor':0.25,'minCanvasWidth':640},'description':'','showDescription':false,'showTitle':true,'imageDisplayOption':3,'isDefaultImage':false,'showCallToAction':false,'isDefaultImageLoaded':false,'isCustomImageLoaded':true,'previewImage':{'zoomRatio':1,'widthFactor':0.25,'minCanvasWidth':32767},'showFeatureText':false}],'isFullWidth':true,'heroLayoutThreshold':640,'carouselLayoutMaxWidth':639}";
                    homePage.AddControl(heroWebPart, homePage.Sections[0].Columns[0], 0);
                    homePage.Save();
                    clientContext.ExecuteQuery();
                    homePage.PageTitle = "Home";
                    homePage.Save();
                    homePage.Publish();
                    clientContext.ExecuteQuery();
                }

                // Every control on the page is written to the console; web parts whose component
                // matches get the longer properties JSON and the page is saved and published again
                // for each such match.
                foreach (ICanvasSection section in homePage.Sections)
                {
                    foreach (ICanvasColumn column in section.Columns)
                    {
                        foreach (ICanvasControl control in column.Controls)
                        {
                            Console.WriteLine(section.Type);
                            Console.WriteLine(column);
                            Console.WriteLine(control.Order);
                            if (control is IPageWebPart webPart)
                            {
                                // A component matches when its ComponentType is 1 and its Name
                                // equals the web part's WebPartId; the Hero check reads the title
                                // of a new web part built from that component, not the title of
                                // the existing control.
                                IPageComponent component = availableComponents.Where(wp => wp.ComponentType == 1 && wp.Name == webPart.WebPartId).FirstOrDefault();
                                if (component != null && homePage.NewWebPart(component).Title == "Hero")
                                {
                                    webPart.PropertiesJson = "{'layoutCategory':1,'layout':5,'content':[{'id':'e38b7aa6-a9cd-47eb-9ef2-efb5f7084bcf','type':'Web Page','color':4,'image':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}','id':'7118eaf9-efcc-4b2b-8d18-cdaea2c03965','widthFactor':0.5,'minCanvasWidth':1},'description':'','showDescription':false,'showTitle':true,'imageDisplayOption':3,'isDefaultImage':false,'showCallToAction':true,'isDefaultImageLoaded':false,'isCustomImageLoaded':true,'previewImage':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'d30fceb2-0153-4b3a-90c4-9f2731afa1c9','widthFactor':0.5,'minCanvasWidth':32767},'showFeatureText':false},{'id':'8adee762-0dc5-48fd-94ef-eb391e8ec58f','type':'UrlLink','color':4,'image':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}','id':'7118eaf9-efcc-4b2b-8d18-cdaea2c03965','widthFactor':0.25,'minCanvasWidth':640},'description':'','showDescription':false,'showTitle':true,'imageDisplayOption':3,'isDefaultImage':false,'showCallToAction':false,'isDefaultImageLoaded':false,'isCustomImageLoaded':true,'previewImage':{'zoomRatio':1,'widthFactor':0.25,'minCanvasWidth':32767},'showFeatureText':false},{'id':'cc618d86-dc33-4742-9df0-e2f714df1f78','type':'UrlLink','color':4,'image':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}','id':'7118eaf9-efcc-4b2b-8d18-cdaea2c03965','widthFactor':0.25,'minCanvasWidth':640},'description':'','showDescription':false,'showTitle':true,'imageDisplayOption':3,'isDefaultImage':false,'showCallToAction':false,'isDefaultImageLoaded':false,'isCustomImageLoaded':true,'previewImage':{'zoomRatio':1,'widthFactor':0.25,'minCanvasWidth':32767},'showFeatureText':false},{'id':'a1098565-46ce-45a3-ad6f-e2c350cd2ddc','type':'UrlLink','color':4,'image':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}','id':'7118eaf9-efcc-4b2b-8d18-cdaea2c03965','widthFactor':0.25,'minCanvasWidth':640},'description':'','showDescription':false,'showTitle':true,'imageDisplayOption':3,'isDefaultImage':false,'showCallToAction':false,'isDefaultImageLoaded':false,'isCustomImageLoaded':true,'previewImage':{'zoomRatio':1,'widthFactor':0.25,'minCanvasWidth':32767},'showFeatureText':false},{'id':'9d2f7147-4b93-478a-8e2a-c1d7d20356b2','type':'UrlLink','color':4,'image':{'zoomRatio':1,'siteId':'fe0b9108-eae6-4770-9158-27163bb8cbc8','webId':'9c4c903f-50cb-4f83-8d22-2e8277aebd7d','listId':'{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}','id':'7118eaf9-efcc-4b2b-8d18-cdaea2c03965','widthFactor':0.25,'minCanvasWidth':640},'description':'','showDescription':false,'showTitle':true,'imageDisplayOption':3,'isDefaultImage':false,'showCallToAction':false,'isDefaultImageLoaded':false,'isCustomImageLoaded':true,'previewImage':{'zoomRatio':1,'widthFactor':0.25,'minCanvasWidth':32767},'showFeatureText':false}],'isFullWidth':true,'heroLayoutThreshold':640,'carouselLayoutMaxWidth':639,'webPartData':{'serverProcessedContent':{  'htmlStrings': {},  'searchablePlainTexts': {    'content[0].title': 'No Coding platform',    'content[1].title': 'EmployeePortal',    'content[2].title': 'OrganizationPortal',    'content[3].title': 'ProcessPortal',    'content[4].title': 'ProjectPortal',    'content[0].alternateText': '',    'content[1].alternateText': '',    'content[2].alternateText': '',    'content[3].alternateText': '',    'content[4].alternateText': '',    'content[0].callToActionText': 'Learn more',    'content[1].callToActionText': 'Learn more',    'content[2].callToActionText': 'Learn more',    'content[3].callToActionText': 'Learn more',    'content[4].callToActionText': 'Learn more'  },  'imageSources': {    'content[0].image.url': '/sites/Startportal2/SiteAssets/GMlogo.png',    'content[1].image.url': '/sites/Startportal2/SiteAssets/GMlogo.png',    'content[2].image.url': '/sites/Startportal2/SiteAssets/GMlogo.png',    'content[3].image.url': '/sites/Startportal2/SiteAssets/GMlogo.png',    'content[4].image.url': '/sites/Startportal2/SiteAssets/GMlogo.png',    'content[0].previewImage.url': 'https://tenant.example/sites/Startportal2/SitePages/Home.aspx',    'content[1].previewImage.url': 'https://tenant.example/sites/Procesportaal',    'content[2].previewImage.url': 'https://tenant.example/sites/Procesportaal',    'content[3].previewImage.url': 'https://tenant.example/sites/Procesportaal',    'content[4].previewImage.url': 'https://tenant.example/sites/Procesportaal'  },  'links': {    'content[0].link': 'https://tenant.example/sites/Startportal2/SitePages/Home.aspx',    'content[1].link': 'https://tenant.example/sites/Procesportaal',    'content[2].link': 'https://tenant.example/sites/Procesportaal',    'content[3].link': 'https://tenant.example/sites/Procesportaal',    'content[4].link': 'https://tenant.example/sites/Procesportaal',    'content[0].callToActionLink': 'https://tenant.example/sites/Startportal2/SitePages/Home.aspx'  },  'customMetadata': {    'content[0].image.url': {      'siteId': 'fe0b9108-eae6-4770-9158-27163bb8cbc8',      'webId': '9c4c903f-50cb-4f83-8d22-2e8277aebd7d',      'listId': '{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}',      'uniqueId': '7118eaf9-efcc-4b2b-8d18-cdaea2c03965',      'renderWidthRatio': 0.5,      'renderWidthRatioThreshold': 640,      'minCanvasWidth': 1    },    'content[1].image.url': {      'siteId': 'fe0b9108-eae6-4770-9158-27163bb8cbc8',      'webId': '9c4c903f-50cb-4f83-8d22-2e8277aebd7d',      'listId': '{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}',      'uniqueId': '7118eaf9-efcc-4b2b-8d18-cdaea2c03965',      'renderWidthRatio': 0.25,      'renderWidthRatioThreshold': 640,      'minCanvasWidth': 640    },    'content[2].image.url': {      'siteId': 'fe0b9108-eae6-4770-9158-27163bb8cbc8',      'webId': '9c4c903f-50cb-4f83-8d22-2e8277aebd7d',      'listId': '{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}',      'uniqueId': '7118eaf9-efcc-4b2b-8d18-cdaea2c03965',      'renderWidthRatio': 0.25,      'renderWidthRatioThreshold': 640,      'minCanvasWidth': 640    },    'content[3].image.url': {      'siteId': 'fe0b9108-eae6-4770-9158-27163bb8cbc8',      'webId': '9c4c903f-50cb-4f83-8d22-2e8277aebd7d',      'listId': '{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}',      'uniqueId': '7118eaf9-efcc-4b2b-8d18-cdaea2c03965',      'renderWidthRatio': 0.25,      'renderWidthRatioThreshold': 640,      'minCanvasWidth': 640    },    'content[4].image.url': {      'siteId': 'fe0b9108-eae6-4770-9158-27163bb8cbc8',      'webId': '9c4c903f-50cb-4f83-8d22-2e8277aebd7d',      'listId': '{BA44A5B3-2DD2-4B1E-BA10-31BDFEAE95B0}',      'uniqueId': '7118eaf9-efcc-4b2b-8d18-cdaea2c03965',      'renderWidthRatio': 0.25,      'renderWidthRatioThreshold': 640,      'minCanvasWidth': 640    },    'content[0].previewImage.url': {      'siteId': 'fe0b9108-eae6-4770-9158-27163bb8cbc8',      'webId': '9c4c903f-50cb-4f83-8d22-2e8277aebd7d',      'listId': 'd30fceb2-0153-4b3a-90c4-9f2731afa1c9',      'renderWidthRatio': 0.5,      'renderWidthRatioThreshold': 640,      'minCanvasWidth': 32767    },    'content[1].previewImage.url': {      'renderWidthRatio': 0.25,      'renderWidthRatioThreshold': 640,      'minCanvasWidth': 32767    },    'content[2].previewImage.url': {      'renderWidthRatio': 0.25,      'renderWidthRatioThreshold': 640,      'minCanvasWidth': 32767    },    'content[3].previewImage.url': {      'renderWidthRatio': 0.25,      'renderWidthRatioThreshold': 640,      'minCanvasWidth': 32767    },    'content[4].previewImage.url': {      'renderWidthRatio': 0.25,      'renderWidthRatioThreshold': 640,      'minCanvasWidth': 32767    },    'heroLayoutComponentId': {      'minCanvasWidth': 640    },    'carouselLayoutComponentId': {      'maxCanvasWidth': 639    } },  'componentDependencies': {    'heroLayoutComponentId': '9586b262-54de-4b27-9eb9-34c671400c33',    'carouselLayoutComponentId': '8ac0c53c-e8d0-4e3e-87d0-7449eb0d4027'  }}}}";
                                    homePage.Save();
                                    homePage.Publish();
                                    clientContext.ExecuteQuery();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CreateHubSite " + ex?.ToString());
            }
        }
        /// <summary>
        /// Uploads the local file filName to the root web's Site Assets library and sets the web's
        /// SiteLogoUrl to the returned URL only when it is non-empty. Failures are logged together
        /// with the two arguments.
        /// </summary>
        public void SetLogoForSite(string siteCollectionUrl, string filName)
        {
            try
            {
                ClientContext context = CreateClientContext(siteCollectionUrl);
                Web web = context.Site.RootWeb;
                context.Load(web);
                context.ExecuteQuery();

                Microsoft.SharePoint.Client.List spAssets = web.Lists.EnsureSiteAssetsLibrary();
                context.Load(spAssets.RootFolder);
                context.ExecuteQuery();
                string logoUrl = UploadFile(context, spAssets, filName, "__sitelogo__");

                if (!string.IsNullOrEmpty(logoUrl))
                {
                    web.SiteLogoUrl = logoUrl;
                    web.Update();
                    context.ExecuteQuery();
                }

            }
            catch (Exception ex)
            {
                Logger.Info("siteCollectionUrl: " + siteCollectionUrl + " | filName: " + filName);
                Logger.Error("SetLogoForSite " + ex?.ToString());
            }
        }


        /// <summary>
        /// First asks the tenant to remove any site at url from the recycle bin, logging and
        /// ignoring failure, so the URL can be reused. Then creates a communication site with the
        /// Topic design, blocks on the task with .Result, loads the new web and returns its URL.
        /// Creation failures are logged and rethrown.
        /// </summary>
        private string CreateModernCommunicationSiteCollection(ClientContext tenantContext, string url, string ownerLogin, string title, string template, string localeId)
        {
            var retval = string.Empty;
            try
            {
                TenantExtensions.DeleteSiteCollectionFromRecycleBin(new Tenant(tenantContext), url, true);
                tenantContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                Logger.Error("recyclebin : " + ex.Message);
            }
            try
            {
                var communicationSiteCollectionInfo = new CommunicationSiteCollectionCreationInformation
                {
                    Title = title,
                    Url = url,
                    SiteDesign = CommunicationSiteDesign.Topic, // required, can be Topic (=0), Showcase (=1), or Blank (=2)
                    Description = title,
                    Owner = ownerLogin, // required
                    ShareByEmailEnabled = true,
                    Lcid = Convert.ToUInt32(localeId)
                };
                var ctx = tenantContext.CreateSiteAsync(communicationSiteCollectionInfo).Result;
                tenantContext.ExecuteQuery();
                ctx.Load(ctx.Web);
                ctx.ExecuteQueryRetry();
                retval = ctx.Web.Url;
            }
            catch (Exception ex)
            {
                Logger.Error("CreateModernCommunicationSiteCollection : " + ex.Message);
                throw ex;
            }

            return retval;

        }

        /// <summary>
        /// Here url carries the group alias, not a full URL. Recycle-bin cleanup and the blocking
        /// creation follow the same pattern as the communication site, and failures are logged and
        /// rethrown.
        /// </summary>
        private string CreateModernTeamSiteCollection(ClientContext tenantContext, string url, string ownerLogin, string title, string template, string localeId)
        {
            var retval = string.Empty;
            try
            {
                TenantExtensions.DeleteSiteCollectionFromRecycleBin(new Tenant(tenantContext), url, true);
                tenantContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                Logger.Error("recyclebin : " + ex.Message);
            }
            try
            {
                var teamSiteCollectionInfo = new TeamSiteCollectionCreationInformation()
                {
                    Description = title,
                    DisplayName = title,
                    Alias = url,
                    IsPublic = false,
                    Classification = ""
                };

                // Several owners can be passed separated by semicolons, so "a;b" becomes two
                // owners; an empty ownerLogin leaves Owners unset.
                if (!string.IsNullOrEmpty(ownerLogin))
                    teamSiteCollectionInfo.Owners = ownerLogin.Split(';').ToArray();

                var ctx = tenantContext.CreateSiteAsync(teamSiteCollectionInfo).Result;
                tenantContext.ExecuteQuery();
                ctx.Load(ctx.Web);
                ctx.ExecuteQueryRetry();

                retval = ctx.Web.Url;
            }
            catch (Exception ex)
            {
                Logger.Error("CreateModernTeamSiteCollection : " + ex.Message);
                throw ex;
            }
            return retval;
        }
        /// <summary>
        /// Sets the title of the web behind the inherited clientContext. Any exception is swallowed
        /// without logging, so the caller gets no sign of failure.
        /// </summary>
        public void Update(string title)
        {
            try
            {
                clientContext.Load(clientContext.Web);
                clientContext.Web.Title = title;
                clientContext.Web.Update();
                clientContext.ExecuteQuery();


            }

            catch (Exception)
            {
            }
        }

        #endregion
    }
}
