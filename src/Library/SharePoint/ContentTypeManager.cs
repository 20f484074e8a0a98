/*
 * Creates, renames, publishes and attaches SharePoint content types through CSOM for an export run
 * described by ExportDto. The create methods first look for an existing type by case-insensitive
 * name, in the current web, the hub's root web or the site collection's root web, and add one only
 * if none is found. They return the ID string, or the exception message wrapped in errorcode tags,
 * and never throw. Publishing runs through CSOM's ContentTypePublisher and ContentTypeSubscriber,
 * through SOAP posts to custom .svc endpoints sent by ExecuteWebServiceRequest, or by posting the
 * hub's publishing form. Document set children, shared columns, field flags and a library's
 * content type order are set afterwards, on types that already exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.DocumentSet;
using Microsoft.SharePoint.Client.Taxonomy;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using Field = Microsoft.SharePoint.Client.Field;
using List = Microsoft.SharePoint.Client.List;
using Microsoft.SharePoint.Client.Taxonomy.ContentTypeSync;
using LogManager = TestSyncLibrary.Common.Logger;
using LogCommon = TestSyncLibrary.Common;

namespace TestSyncLibrary.Library.SharePoint
{
    public partial class ContentTypeManager : EntityManager
    {
        /// <summary>
        /// Adds no state of its own; all three arguments go to the EntityManager base constructor.
        /// </summary>
        public ContentTypeManager(string siteUrl, SharePointCredentials credentials, ExportDto exportDto)
            : base(siteUrl, credentials, exportDto)
        {
        }

        /// <summary>
        /// Returns the ID of the child of parentContentTypeId in the current web whose name matches
        /// displayName, ignoring case. If there is no such child, it creates one. Only children of
        /// that parent are searched, so a same-named type under another parent is not a match, and
        /// a new type is added beside it. Any exception becomes the errorcode string that is
        /// returned.
        /// </summary>
        public string CreateContentTypeInSite(string displayName, string parentContentTypeId, string groupName, string description, ExportDto exportDto)
        {
            var contentTypeId = string.Empty;
            try
            {   
                LogCommon.Logger.Info("CreateContentTypeInSite DisplayName :" + displayName + " | ParentContentTypeId: " + parentContentTypeId + " | GroupName: " + groupName);
                // A null or empty group falls back to a fixed default group name.
                if (string.IsNullOrEmpty(groupName))
                {
                    groupName = "Inhoudstypen van documentsets";
                }

                var contentTypeCollection = clientContext.Web.ContentTypes;

                var ctsQuery = contentTypeCollection.Where(ct => ct.Parent.StringId == parentContentTypeId);
                // LoadQuery only registers the query; cts stays empty until the ExecuteQuery on
                // the next line sends it.
                var cts = clientContext.LoadQuery(ctsQuery);
                clientContext.ExecuteQuery();

                // Both sides are lowercased, so "Invoice" and "INVOICE" match. If several children
                // share the name, the first one wins.
                var filteredCts = cts.Where(ct => ct.Name.ToLower() == displayName.ToLower()).FirstOrDefault();
                if (filteredCts != null)
                {
                    contentTypeId = filteredCts.StringId;
                }
                else
                {
                    // The parent is fetched as an object because ContentTypeCreationInformation
                    // takes a ContentType, not an ID string.
                    var parentContentType = clientContext.LoadQuery(contentTypeCollection.Where(ct => ct.StringId == parentContentTypeId));
                    clientContext.ExecuteQuery();

                    var parentCT = parentContentType.FirstOrDefault();

                    ContentTypeCreationInformation newCt = new ContentTypeCreationInformation();
                    
                    newCt.Name = displayName;
                    newCt.ParentContentType = parentCT;
                    newCt.Group = groupName;
                    newCt.Description = description;

                    // Add only queues the creation. The Load and ExecuteQuery after it send the
                    // request and fill in the new type's Id.
                    var newCt1 = clientContext.Web.ContentTypes.Add(newCt);
                    clientContext.Load(newCt1);
                    clientContext.ExecuteQuery();

                    if (newCt1 != null)
                    {
                        contentTypeId = newCt1.Id.ToString();                       
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is returned as text rather than thrown, so callers have to look for
                // the errorcode tags to detect failure.
                contentTypeId = "<errorcode>" + ex.Message + "</errorcode>";
                LogManager.Info("CreateContentTypeInSite : ");
                LogManager.Error(ex);
            }
            return contentTypeId;
        }

        /// <summary>
        /// Runs the same lookup-or-create as CreateContentTypeInSite, but against the root web of
        /// the hub at exportDto.ContentHubUrl, through a separate client context. A newly created
        /// type then gets the optional document template and is published. Each of those steps has
        /// its own try, so a failure there is logged and the new ID is still returned. When
        /// sourceSiteUrl is given, the resulting type, found or created, is pulled into that site
        /// straight away.
        /// </summary>
        public string CreateContentTypeInHub(string displayName, string parentContentTypeId, string groupName, string description, string sourceSiteUrl, ExportDto exportDto)
        {
            var contentTypeId = string.Empty;
            try
            {
                LogCommon.Logger.Info("CreateContentTypeInHub DisplayName :" + displayName + " | ParentContentTypeId: " + parentContentTypeId + " | GroupName: " + groupName);
                // A fresh context is made on every call, so hub queries are never batched with
                // clientContext.
                var hubClientContext = CreateClientContext(exportDto.ContentHubUrl);
                var hubWeb = hubClientContext.Web;
                var contentTypeCollection = hubClientContext.Site.RootWeb.ContentTypes;

                var ctsQuery = contentTypeCollection.Where(ct => ct.Parent.StringId == parentContentTypeId);
                var cts = hubClientContext.LoadQuery(ctsQuery);
                hubClientContext.ExecuteQuery();

                var filteredCts = cts.Where(ct => ct.Name.ToLower() == displayName.ToLower()).FirstOrDefault();
                if (filteredCts != null)
                {
                    contentTypeId = filteredCts.StringId;
                }
                else
                {
                    var parentContentType = hubClientContext.LoadQuery(contentTypeCollection.Where(ct => ct.StringId == parentContentTypeId));
                    hubClientContext.ExecuteQuery();
                    
                    var parentCT = parentContentType.FirstOrDefault();

                    ContentTypeCreationInformation newCt = new ContentTypeCreationInformation();

                    newCt.Name = displayName;
                    newCt.ParentContentType = parentCT;
                    newCt.Group = groupName;
                    newCt.Description = description;

                    // Creation failures are caught here and turned into the errorcode result.
                    // Execution then carries on to the sourceSiteUrl step below.
                    try
                    {
                        var newCt1 = contentTypeCollection.Add(newCt);
                        hubClientContext.Load(newCt1);
                        hubClientContext.ExecuteQuery();
                        try
                        {
                            // The template is applied only when a template URL is configured, and
                            // only after ExecuteQuery has created the type it is set on.
                            if (!string.IsNullOrEmpty(exportDto.DocumentTemplateUrl))
                            {
                                ApplyDocumentTemplate(hubClientContext, newCt1, exportDto.DocumentTemplateUrl);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Info("CreateContentTypeInHub -> ApplyDocumentTemplate : ");
                            LogManager.Error(ex);
                        }

                        try
                        {                           
                            // On premises, publishing goes through the custom ZalreZoContentMgmt
                            // service; online, it goes through CSOM.
                            if (!exportDto.IsOnlineEnvironment)
                            {
                                // The on-premises path posts to the custom service at
                                // SharePointPublicUrl when that is set, otherwise at the hub URL.
                                PublishContentTypes(newCt1.StringId, exportDto.ContentHubUrl, exportDto.SharePointPublicUrl);
                            }
                            else
                            {
                                PublishOnlineContentTypeUsingCSOM(newCt1.StringId, exportDto.ContentHubUrl);
                            }                           
                        }
                        catch (Exception ex)
                        {
                            LogManager.Info("CreateContentTypeInHub -> PublishContentTypes : ");
                            LogManager.Error(ex);
                        }

                        // Assigned after publishing, so a failed publish still returns the new ID.
                        contentTypeId = newCt1.StringId;                      
                    }
                    catch (Exception ex)
                    {
                        contentTypeId = "<errorcode>" + ex.Message + "</errorcode>";
                        LogManager.Info("Create ContentTypeInHub : ");
                        LogManager.Error(ex);
                    }

                }

                // Runs for found and created types alike; an empty sourceSiteUrl skips the
                // immediate pull.
                if (!string.IsNullOrEmpty(sourceSiteUrl))
                {
                    SyncPublishedContentTypeToSite(contentTypeId, sourceSiteUrl, exportDto.ContentHubUrl);
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner creation block, such as building the hub
                // context or running the lookup query. The errorcode string replaces any ID set
                // earlier.
                contentTypeId = "<errorcode>" + ex.Message + "</errorcode>";
                LogManager.Info("CreateContentTypeInHub : ");
                LogManager.Error(ex);
            }
            return contentTypeId;
        }

        /// <summary>
        /// Runs lookup-or-create in the site collection's root web. Here the name match covers
        /// every content type there, not just children of the parent. If the parent is missing
        /// locally, it is first synced from the hub into sourceSiteUrl and then looked up again. If
        /// it is still missing, an exception with a fixed message is thrown and caught below, so
        /// the caller gets that message in errorcode tags.
        /// </summary>
        public string CreateContentTypeInSiteCollection(string displayName, string parentContentTypeId, string groupName, string description, string sourceSiteUrl, ExportDto exportDto)
        {
            var contentTypeId = string.Empty;
            try
            {
                LogCommon.Logger.Info("CreateContentTypeInSiteCollection DisplayName :" + displayName + " | ParentContentTypeId: " + parentContentTypeId + " | GroupName: " + groupName);
                var web = clientContext.Web;
                ContentTypeCollection contentTypeCollection = clientContext.Site.RootWeb.ContentTypes;
                // Every content type of the root web is loaded, so the name check below spans the
                // whole site collection whatever the parent.
                var cts = clientContext.LoadQuery(contentTypeCollection);
                clientContext.ExecuteQuery();

                var filteredCts = cts.Where(ct => ct.Name.ToLower() == displayName.ToLower()).FirstOrDefault();
                if (filteredCts != null)
                {
                    contentTypeId = filteredCts.StringId;
                }
                else
                {
                    var parentContentType = clientContext.LoadQuery(contentTypeCollection.Where(ct => ct.StringId == parentContentTypeId));
                    clientContext.ExecuteQuery();

                    var parentCT = parentContentType.FirstOrDefault();

                    if (parentCT == null)
                    {
                        // The sync's return string is not checked; the query that follows decides
                        // whether the parent has arrived.
                        SyncPublishedContentTypeToSite(parentContentTypeId, sourceSiteUrl, exportDto.ContentHubUrl);

                        parentContentType = clientContext.LoadQuery(contentTypeCollection.Where(ct => ct.StringId == parentContentTypeId));
                        clientContext.ExecuteQuery();

                        parentCT = parentContentType.FirstOrDefault();
                    }

                    if (parentCT != null)
                    {
                        ContentTypeCreationInformation contentTypeCreationInfo = new ContentTypeCreationInformation();
                        contentTypeCreationInfo.Name = displayName;
                        contentTypeCreationInfo.ParentContentType = parentCT;
                        contentTypeCreationInfo.Group = groupName;
                        contentTypeCreationInfo.Description = description;

                        var newCts = contentTypeCollection.Add(contentTypeCreationInfo);
                        clientContext.Load(newCts);
                        clientContext.ExecuteQuery();

                        // The ID is set before the template step, so a template failure leaves the
                        // result unchanged.
                        contentTypeId = newCts.StringId;

                        try
                        {
                            if (!string.IsNullOrEmpty(exportDto.DocumentTemplateUrl))
                            {
                                ApplyDocumentTemplate(clientContext, newCts, exportDto.DocumentTemplateUrl);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Info("CreateContentTypeInHub -> ApplyDocumentTemplate : ");
                            LogManager.Error(ex);
                        }
                    }
                    else
                        throw new Exception("Het inhoudstype van de ouder is niet beschikbaar. Kan inhoudstype niet maken");
                }
            }
            catch (Exception ex)
            {
                // Also receives the missing-parent exception thrown above; its message becomes the
                // errorcode result.
                contentTypeId = "<errorcode>" + ex.Message + "</errorcode>";
                LogManager.Info("CreateContentTypeInHub : ");
                LogManager.Error(ex);
            }
            return contentTypeId;
        }

        /// <summary>
        /// Returns the hub root web content type whose ID string equals parentContentTypeId
        /// exactly. It returns null when nothing matches or any call fails, and logs the failure.
        /// The whole collection is loaded in one round trip and filtered on the client.
        /// </summary>
        private ContentType GetParentContentTypeFromHub(string parentContentTypeId, string contentHubUrl)
        {
            //Loads the parent content type from the content type hub
            ContentType parentCT = null;
            try
            {
                var hubClientContext = CreateClientContext(contentHubUrl);
                var hubWeb = hubClientContext.Web;
                ContentTypeCollection contentTypeCollection = hubClientContext.Site.RootWeb.ContentTypes;
                var cts = hubClientContext.LoadQuery(contentTypeCollection);
                hubClientContext.ExecuteQuery();

                var existingCT = cts.Where(ct => ct.Id.StringValue == parentContentTypeId).FirstOrDefault();
                if (existingCT != null)
                {
                    parentCT = existingCT;
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Failed to find content type in content hub for Parent - " + parentContentTypeId + " " + ex.Message);
            }
            return parentCT;

        }

        /// <summary>
        /// Sets ct's document template to the server-relative URL of the file at FileUrl in the
        /// context's web. Update(false) means content types that inherit from ct keep their own
        /// template. The file is loaded first, so a missing file fails before the content type is
        /// touched. All errors are logged and swallowed here.
        /// </summary>
        private void ApplyDocumentTemplate(ClientContext hubClientContext, ContentType ct, string FileUrl)
        {
            try
            {
                // Load the current context web          
                Web _srcWeb = hubClientContext.Web;
                hubClientContext.Load(_srcWeb, website => website.ServerRelativeUrl);
                hubClientContext.ExecuteQuery();

                //get the doc file
                var _doucmentTemplateFile = _srcWeb.GetFileByServerRelativeUrl(FileUrl);
                hubClientContext.Load(_doucmentTemplateFile);
                hubClientContext.ExecuteQuery();
                // The loaded file's own ServerRelativeUrl is stored, so the template path is the
                // server's form of FileUrl.
                ct.DocumentTemplate = _doucmentTemplateFile.ServerRelativeUrl;
                ct.Update(false);
                hubClientContext.Load(ct);
                hubClientContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                LogManager.Info("ApplyDocumentTemplate : ");
                LogManager.Error(ex);
            }
        }

        /// <summary>
        /// Renames a content type and spreads the new name. The type is read from the hub context
        /// when IsItemPublishedToHub is set, otherwise from clientContext. It comes from the root
        /// web for hub or site collection items and from the current web otherwise. After a real
        /// name change, a hub item is republished through CSOM. Then, for each related site, the
        /// updated type is pulled and each list's copy is renamed, matched by the old name first
        /// and by ID prefix second. An unchanged name writes nothing.
        /// </summary>
        public string Update(string contentTypeId, string groupName, string updatedName, ExportDto exportDto)
        {
            string ContentTypeId = string.Empty;

            try
            {
                ClientContext clientHubContext1;
                // A hub item needs a context on the hub; other items use clientContext directly.
                if (exportDto.IsItemPublishedToHub)
                {
                    clientHubContext1 = CreateClientContext(exportDto.ContentHubUrl);
                }
                else
                {
                    clientHubContext1 = clientContext;
                }

                Web _web = clientHubContext1.Web;
                ContentType _contentType =
                    exportDto.IsItemPublishedToHub || exportDto.IsItemPublishedToSiteCollection
                        ? clientHubContext1.Site.RootWeb.ContentTypes.GetById(contentTypeId)
                        : _web.ContentTypes.GetById(contentTypeId);

                clientHubContext1.Load(_contentType);
                clientHubContext1.ExecuteQuery();
                if (_contentType != null)
                {
                    // The old name is kept because list copies are matched by it after the
                    // site-level type has been renamed.
                    string oldName = _contentType.Name;
                    ContentTypeId = _contentType.StringId;

                    if (_contentType.Name != updatedName)
                    {
                        _contentType.Name = updatedName;
                        // Update(true) also pushes the new name to content types that inherit from
                        // this one.
                        _contentType.Update(true);

                        clientHubContext1.ExecuteQuery();

                       
                            // A hub item is republished through CSOM here whether or not the
                            // environment is online.
                            if (exportDto.IsItemPublishedToHub)
                            {
                                PublishOnlineContentTypeUsingCSOM(_contentType.StringId, exportDto.ContentHubUrl);
                            }

                            if (exportDto.RelatedSitesForContentType != null && exportDto.RelatedSitesForContentType.Count > 0)
                            {
                                foreach (string relatedSite in exportDto.RelatedSitesForContentType)
                                {
                                    // Each related site has its own try, so one failing site does
                                    // not stop the rest.
                                    try
                                    {
                                        // The updated type is pulled from the hub into the related
                                        // site before its list copies are renamed.
                                        SyncPublishedContentTypeToSite(_contentType.StringId, relatedSite, exportDto.ContentHubUrl);
                                    
                                        //rename the content type in the lists of the related site
                                        ClientContext subcontext = CreateClientContext(relatedSite);
                                        ListCollection lists = subcontext.Web.Lists;
                                        subcontext.Load(lists);
                                        subcontext.ExecuteQuery();
                                    
                                        // Each list's content types take a separate round trip, so
                                        // the cost grows with the number of lists in the site.
                                        foreach (List lst in lists)
                                        {
                                            ContentTypeCollection subContentTypeCollection = lst.ContentTypes;
                                            subcontext.Load(subContentTypeCollection);
                                            subcontext.ExecuteQuery();
                                    
                                            // Despite the variable name, the match found here is
                                            // renamed, not deleted.
                                            var ctTobeDelete = subContentTypeCollection.FirstOrDefault(c => c.Name.Equals(oldName));
                                            if (ctTobeDelete == null)
                                            {
                                                // Fallback match by ID: a list copy's ID starts with
                                                // the site type's ID, so the first Min(both lengths)
                                                // characters are compared. Example: site type
                                                // 0x0100AB and copy 0x0100AB00CD both give
                                                // "0x0100AB" and match. A copy ID shorter than the
                                                // site ID matches only if the two are identical.
                                                ctTobeDelete = subContentTypeCollection.FirstOrDefault(c => c.Id.StringValue.Substring(0, Math.Min(_contentType.Id.StringValue.Length, c.Id.StringValue.Length)).Equals(_contentType.Id.StringValue));
                                            }
                                    
                                            if (ctTobeDelete != null)
                                            {
                                                // A read-only copy is unlocked for the rename and
                                                // locked again afterwards, which costs a second
                                                // round trip.
                                                var readOnly = ctTobeDelete.ReadOnly;
                                                if (readOnly)
                                                {
                                                    ctTobeDelete.ReadOnly = false;
                                                }
                                                ctTobeDelete.Name = updatedName;
                                                ctTobeDelete.Update(false);
                                                subcontext.ExecuteQuery();

                                                if (readOnly)
                                                {
                                                    ctTobeDelete.ReadOnly = readOnly;
                                                    ctTobeDelete.Update(false);
                                                    subcontext.ExecuteQuery();
                                                }
                                            }
                                    
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogCommon.Logger.Error(ex);
                                    }
                                }
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Info("UpdateContentType : ");
                LogManager.Error(ex);
                contentTypeId = "<errorcode>" + ex.Message + "</errorcode>";
            }

            // This returns the contentTypeId argument it was given, not the local ContentTypeId,
            // so callers get their own input back, or the error in errorcode tags.
            return contentTypeId;
        }

        /// <summary>
        /// Handles a rename by creating a new content type instead of renaming the existing one. An
        /// unchanged name only reapplies the document template and returns the given ID. Otherwise
        /// a type named updatedName, with that name as description too, is created under the same
        /// parent and group, in the hub, site collection or current web depending on the flags. For
        /// hub items the old type is then unpublished. Its copy, found by the old name, is deleted
        /// from the "Zaken" list of each related site. Returns the new ID, or errorcode text.
        /// </summary>
        public string UpdateOld(string contentTypeId, string groupName, string updatedName, ExportDto exportDto)
        {
            string ContentTypeId = string.Empty;

            try
            {
                ClientContext clientHubContext1;
                if (exportDto.IsItemPublishedToHub)
                {
                    clientHubContext1 = CreateClientContext(exportDto.ContentHubUrl);
                }
                else
                {
                    clientHubContext1 = clientContext;
                }

                Web web = clientHubContext1.Web;
                ContentType contentType =
                    exportDto.IsItemPublishedToHub || exportDto.IsItemPublishedToSiteCollection
                        ? clientHubContext1.Site.RootWeb.ContentTypes.GetById(contentTypeId)
                        : web.ContentTypes.GetById(contentTypeId);

                clientHubContext1.Load(contentType);
                clientHubContext1.ExecuteQuery();
                if (contentType != null)
                {
                    ContentTypeId = contentType.StringId;

                    if (contentType.Name == updatedName)
                    {
                        try
                        {
                            ApplyDocumentTemplate(clientHubContext1, contentType, exportDto.DocumentTemplateUrl);
                        }
                        catch (Exception ex)
                        {
                            LogManager.Info("Updatge contenttype -> ApplyDocumentTemplate : ");
                            LogManager.Error(ex);
                        }
                        // Early return with the caller's ID; no new type is created.
                        return contentTypeId;
                    }

                    if (!string.IsNullOrEmpty(updatedName))
                    {
                        // The parent is loaded for its Id, which becomes the parent of the
                        // replacement type.
                        clientHubContext1.Load(contentType.Parent);
                        clientHubContext1.ExecuteQuery();

                        if (exportDto.IsItemPublishedToHub)
                        {
                            // Passing an empty sourceSiteUrl makes CreateContentTypeInHub skip the
                            // immediate pull into a site.
                            ContentTypeId = CreateContentTypeInHub
                    (updatedName, contentType.Parent.Id.ToString(), contentType.Group, updatedName, "", exportDto);
                        }
                        else if (exportDto.IsItemPublishedToSiteCollection)
                        {
                            ContentTypeId = CreateContentTypeInSiteCollection
                                (updatedName, contentType.Parent.Id.ToString(), contentType.Group, updatedName, "", exportDto);
                        }
                        else
                        {
                            ContentTypeId = CreateContentTypeInSite
                                (updatedName, contentType.Parent.Id.ToString(), contentType.Group, updatedName, exportDto);
                        }

                        try
                        {
                            if (!string.IsNullOrEmpty(ContentTypeId))
                            {
                                if (exportDto.IsItemPublishedToHub)
                                {
                                    // The old ID, contentTypeId, is unpublished, not the newly
                                    // created one.
                                    UnPublishContentTypes(contentTypeId, exportDto.ContentHubUrl, exportDto.SharePointPublicUrl);
                                }
                            }

                            if (exportDto.RelatedSitesForContentType != null && exportDto.RelatedSitesForContentType.Count > 0)
                            {
                                foreach (string relatedSite in exportDto.RelatedSitesForContentType)
                                {
                                    try
                                    {
                                        ClientContext subcontext = CreateClientContext(relatedSite);
                                        // Only the list titled "Zaken" is searched in each related
                                        // site. A site without that list fails at ExecuteQuery,
                                        // and the failure is logged for that site alone.
                                        ContentTypeCollection relatedCList = subcontext.Web.Lists.GetByTitle("Zaken").ContentTypes;
                                        subcontext.Load(relatedCList);
                                        subcontext.ExecuteQuery();
                                        foreach (ContentType ctList in relatedCList)
                                        {
                                            //this is to delete the content type from any embeded list.
                                            if (ctList.Name == contentType.Name)
                                            {
                                                // Only the first copy whose name matches is unlocked
                                                // and deleted; break leaves the loop right after
                                                // that delete is sent.
                                                ctList.ReadOnly = false;
                                                ctList.DeleteObject();
                                                subcontext.ExecuteQuery();
                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogManager.Info("Updatge contenttype -> Delete contenttype attached to list from related site : ");
                                        LogManager.Error(ex);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Info("Updatge contenttype -> Delete contenttype from related sites : ");
                            LogManager.Error(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ContentTypeId = "<errorcode>" + ex.Message + "</errorcode>";
                LogManager.Info("Updatge contenttype : ");
                LogManager.Error(ex);
            }

            return ContentTypeId;
        }

        /// <summary>
        /// Removes from the named list every content type whose ID starts with contentTypeId. This
        /// covers the list's copies of that type, because a child's ID extends its parent's ID.
        /// Each match is unlocked and deleted in its own round trip. It returns true in every case;
        /// errors, including a list title that does not exist, are only logged.
        /// </summary>
        public bool DeleteContentTypeFromSite(String contentTypeId, string casesLibName)
        {
            List list = clientContext.Web.Lists.GetByTitle(casesLibName);
            try
            {
                ContentTypeCollection contentTypeCollection = list.ContentTypes;
                var ctsQuery = clientContext.LoadQuery(contentTypeCollection);
                clientContext.ExecuteQuery();

                foreach (var contenttype in ctsQuery)
                {
                    if (contenttype.Id.StringValue.StartsWith(contentTypeId))
                    {
                        contenttype.ReadOnly = false;
                        contenttype.DeleteObject();
                        clientContext.Load(list);
                        clientContext.ExecuteQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Info("DeleteContentTypeFromSite -> Delete contenttype from related sites : ");
                LogManager.Error(ex);
            }
            return true;
        }

        /// <summary>
        /// Adds an existing content type to list listId in the current web, then rebuilds the order
        /// of content types on the list's root folder. If the type is not available to this web
        /// yet, the request is either queued on exportDto.ContentTypeToLibraryDtos for the timer
        /// job or reported as a warning. The result is a Warning or Information message. It is
        /// empty when contentTypeId is empty or the add fails.
        /// </summary>
        public string ApplyContentTypeToLibrary(String contentTypeId, Guid listId, ExportDto exportDto)
        {
            string result = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(contentTypeId))
                {
                    Web web = clientContext.Web;
                    // AvailableContentTypes also includes types defined in parent webs, so a type
                    // defined at the root web is found from a subsite.
                    ContentType ct = web.AvailableContentTypes.GetById(contentTypeId);
                    clientContext.Load(ct);
                    clientContext.ExecuteQuery();

                    ContentTypeId id = null;

                    // An exception on reading Id is treated as the sign that the type is not
                    // available at this web.
                    try
                    {
                        id = ct.Id;
                    }
                    catch(Exception ex)
                    {
                        LogManager.Info("ApplyContentTypeToLibrary : content type is not availble at site level");
                        LogManager.Error(ex);

                        result = "Warning : content type is not availble at site level";
                    }

                    // With the timer job enabled, the request is stored together with the web URL
                    // for later. Without the timer job, the warning set above stays as the result.
                    if (id == null && exportDto.ExecuteTimerJob)
                    {
                        //postpone for content type timer job
                        clientContext.Load(web);
                        clientContext.ExecuteQuery();

                        ContentTypeToLibraryDto contentTypeToLibrary = new ContentTypeToLibraryDto
                        {
                            contentTypeId = contentTypeId,
                            listId = listId,
                            baseUrl = web.Url,
                        };

                        // ContentTypeToLibraryDtos must already be a list on exportDto; nothing
                        // here creates it.
                        exportDto.ContentTypeToLibraryDtos.Add(contentTypeToLibrary);
                        result = "Warning : PostPone due to timer job";
                    }
                    else if(id != null)
                    {
                        List li = web.Lists.GetById(listId);
                        // Content type management is switched on for the list in the same batch as
                        // the add.
                        li.ContentTypesEnabled = true;
                        try
                        {
                            // Any error in this block, including the type already being on the
                            // list, is logged and leaves result empty.
                            li.ContentTypes.AddExistingContentType(ct);
                            li.Update();

                            clientContext.Load(li);
                            clientContext.ExecuteQuery();

                            ContentTypeCollection contentTypeCollection = li.ContentTypes;
                            clientContext.Load(li.RootFolder);
                            clientContext.Load(li.RootFolder, r => r.UniqueContentTypeOrder);
                            clientContext.Load(contentTypeCollection);
                            clientContext.ExecuteQuery();

                            LogManager.Info("ApplyContentTypeToLibrary : Applied on Library");

                            bool showDocument = exportDto.ShowDocumentOnLibrary;

                            List<ContentTypeId> uniqueContentTypeOrderId = new List<ContentTypeId>();
                            List<LibraryContentType> orderedcontentTypes = new List<LibraryContentType>();

                            // With no unique order on the folder, the list stays empty, and only
                            // the newly applied type is kept below.
                            if (li.RootFolder.UniqueContentTypeOrder != null)
                                uniqueContentTypeOrderId = li.RootFolder.UniqueContentTypeOrder.ToList();

                            // Builds the new order. Folder, Map and Zaak workflow are always left
                            // out, and Document is left out when ShowDocumentOnLibrary is false.
                            // Of the rest, the newly applied type is kept, plus any type already
                            // in the old unique order.
                            foreach (ContentType ct2 in contentTypeCollection)
                            {
                                if (ct2.Name != "Folder" && ct2.Name != "Map" && ct2.Name != "Zaak workflow")
                                {
                                    bool addToOrder = true;

                                    if (!showDocument && ct2.Name == "Document")
                                    {
                                        addToOrder = false;
                                    }

                                    if (addToOrder == true)
                                    {
                                        // The match is by name, so any list type sharing ct's name
                                        // is kept as well.
                                        if (ct2.Name == ct.Name)
                                        {
                                            orderedcontentTypes.Add(new LibraryContentType { ContentTypeName = ct2.Name, Id = ct2.Id });
                                        }
                                        else if (uniqueContentTypeOrderId.FirstOrDefault(obj => obj.StringValue.Equals(ct2.Id.StringValue)) != null)
                                        {
                                            //if content type is added in folder earlier then add this also to maintain the sequence
                                            orderedcontentTypes.Add(new LibraryContentType { ContentTypeName = ct2.Name, Id = ct2.Id });
                                        }
                                    }
                                }
                            }

                            // The kept types are sorted by name, so only membership of the earlier
                            // order carries over, not its sequence. Example: an old order [Zaak B]
                            // plus a newly applied Zaak A gives [Zaak A, Zaak B].
                            li.RootFolder.UniqueContentTypeOrder = orderedcontentTypes.OrderBy(obj => obj.ContentTypeName).Select(obj => obj.Id).ToArray();
                            li.RootFolder.Update();
                            clientContext.ExecuteQuery();

                            result = "Information : Content type is applied to library";
                        }
                        catch (Exception ex)
                        {
                            LogManager.Info("ApplyContentTypeToLibrary : Already Exits");
                            LogManager.Error(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Info("ApplyContentTypeToLibrary : ");
                LogManager.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Asks the custom content management service to publish contentTypeId, by posting a
        /// hand-built SOAP envelope. An https endpoint gets a SOAP 1.2 envelope with WS-Addressing
        /// To and Action headers; http gets a SOAP 1.1 envelope with an empty header. The reply
        /// string is ignored, and transport errors are logged inside ExecuteWebServiceRequest.
        /// </summary>
        public  void PublishContentTypes(string contentTypeId, string contentHubUrl, string SharePointPublicUrl = "")
        {
            // The public URL wins over the hub URL when present. Trailing slashes are trimmed so
            // the service path joins with a single slash.
            string targetUrl = string.IsNullOrEmpty(SharePointPublicUrl) ? contentHubUrl.TrimEnd('/') : SharePointPublicUrl.TrimEnd('/');
            string requestServiceURL = targetUrl + "/_vti_bin/ZalreZoContentMgmt/ZalreZoContentMgmt.svc";

            string soap = string.Empty;
            if (requestServiceURL.StartsWith("https:"))
            {
                soap = "<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:tem=\"http://tempuri.org/\" xmlns:wsa=\"http://www.w3.org/2005/08/addressing\">" +
                     "<soap:Header>" +
                         "<wsa:To>http://fabrikam123.example/Purchasing</wsa:To>" +
                         "<wsa:Action>http://tempuri.org/ICustomContentType/PublishContentTypes</wsa:Action>" +
                     " </soap:Header>";
            }
            else
            {
                soap =
                  "<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/' xmlns:tem='http://tempuri.org/' xmlns:mic='http://Microsoft.ServiceModel.Samples'>" +
                   "<soap:Header></soap:Header>";
            }

            // The body is added after either header and always uses the "soap:" prefix; the "soap"
            // namespace is declared in both envelopes.
            soap = soap + "<soap:Body><tem:PublishContentTypes><tem:contentTypeId>" + contentTypeId + "</tem:contentTypeId><tem:CTHubUrl>" +
            contentHubUrl + "</tem:CTHubUrl><tem:publicSharePointUrl>" + SharePointPublicUrl + "/" + "</tem:publicSharePointUrl>" +
            "</tem:PublishContentTypes>" +
            "</soap:Body></soap:Envelope>";
            // A slash is always appended to publicSharePointUrl, so an empty SharePointPublicUrl
            // is sent as "/". Values are concatenated without XML escaping, so IDs and URLs must
            // not contain markup characters.
            ExecuteWebServiceRequest(requestServiceURL, "http://tempuri.org/ICustomContentType/PublishContentTypes", soap);
        }

        /// <summary>
        /// Mirrors PublishContentTypes for the UnPublishContentTypes operation. It uses the same
        /// endpoint choice, envelope selection by scheme and appended slash. UpdateOld calls it for
        /// the type being replaced.
        /// </summary>
        private  void UnPublishContentTypes(string contentTypeId, string contentHubUrl, string SharePointPublicUrl = "")
        {
            string targetUrl = string.IsNullOrEmpty(SharePointPublicUrl) ? contentHubUrl.TrimEnd('/') : SharePointPublicUrl.TrimEnd('/');
            string requestServiceURL = targetUrl + "/_vti_bin/ZalreZoContentMgmt/ZalreZoContentMgmt.svc";
            string soap = string.Empty;
            if (requestServiceURL.StartsWith("https:"))
            {
                soap = "<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:tem=\"http://tempuri.org/\" xmlns:wsa=\"http://www.w3.org/2005/08/addressing\">" +
                     "<soap:Header>" +
                         "<wsa:To>http://fabrikam123.example/Purchasing</wsa:To>" +
                         "<wsa:Action>http://tempuri.org/ICustomContentType/UnPublishContentTypes</wsa:Action>" +
                     " </soap:Header>";
            }
            else
            {
                soap =
                  "<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/' xmlns:tem='http://tempuri.org/' xmlns:mic='http://Microsoft.ServiceModel.Samples'>" +
                   "<soap:Header></soap:Header>";
            }

            soap = soap + "<soap:Body><tem:UnPublishContentTypes><tem:contentTypeId>" + contentTypeId + "</tem:contentTypeId><tem:CTHubUrl>" +
           contentHubUrl + "</tem:CTHubUrl><tem:publicSharePointUrl>" + SharePointPublicUrl + "/" + "</tem:publicSharePointUrl>" +
           "</tem:UnPublishContentTypes>" +
           "</soap:Body></soap:Envelope>";

            ExecuteWebServiceRequest(requestServiceURL, "http://tempuri.org/ICustomContentType/UnPublishContentTypes", soap);
        }

        /// <summary>
        /// Asks the same service to run its timer job for contentTypeSubscriberUrl. The envelope
        /// type is chosen from the untrimmed targetUrl, and the body carries only the subscriber
        /// URL, with no slash added.
        /// </summary>
        public  void RunTimerJobOnDemand(ExportDto exportDto, string contentTypeSubscriberUrl)
        {
            string targetUrl = string.IsNullOrEmpty(exportDto.SharePointPublicUrl) ? exportDto.ContentHubUrl : exportDto.SharePointPublicUrl;

            string soap = string.Empty;
            if (targetUrl.StartsWith("https:"))
            {
                soap = "<soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:tem=\"http://tempuri.org/\" xmlns:wsa=\"http://www.w3.org/2005/08/addressing\">" +
                     "<soap:Header>" +
                         "<wsa:To>http://fabrikam123.example/Purchasing</wsa:To>" +
                         "<wsa:Action>http://tempuri.org/ICustomContentType/RunTimerJobOnDemand</wsa:Action>" +
                     " </soap:Header>";
            }
            else
            {
                soap =
                  "<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/' xmlns:tem='http://tempuri.org/' xmlns:mic='http://Microsoft.ServiceModel.Samples'>" +
                   "<soap:Header></soap:Header>";
            }

            soap = soap + "<soap:Body><tem:RunTimerJobOnDemand><tem:publicSharePointUrl>" + contentTypeSubscriberUrl + "</tem:publicSharePointUrl>" +
            "</tem:RunTimerJobOnDemand>" +
            "</soap:Body></soap:Envelope>";

            // The endpoint is built after the envelope, but from the same targetUrl, so the scheme
            // check and the endpoint agree.
            string requestServiceURL = targetUrl.TrimEnd('/') + "/_vti_bin/ZalreZoContentMgmt/ZalreZoContentMgmt.svc";
            ExecuteWebServiceRequest(requestServiceURL, "http://tempuri.org/ICustomContentType/RunTimerJobOnDemand", soap);
        }

        /// <summary>
        /// Posts soap to requestServiceURL and returns the response body. On a WebException it
        /// returns the error response's body if there is one, otherwise an empty string. Other
        /// exception types are not caught here and reach the caller. Credentials are copied from
        /// clientContext, which must hold a NetworkCredential, since the casts below throw for any
        /// other credential type.
        /// </summary>
        private  string ExecuteWebServiceRequest(string requestServiceURL, string requestServiceMethodFullName, string soap)
        {
            string serviceResult = String.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestServiceURL);

                request.Headers.Add("SOAPAction", requestServiceMethodFullName);
                request.ContentType = "application/soap+xml; charset=utf-8";
                request.Method = "POST";
                request.Headers.Add("Accept-Encoding", "identity");
                request.Timeout = 15 * 60 * 1000; //15min
                // Redirects are not followed; a 3xx reply is returned as is, and its body becomes
                // the result.
                request.AllowAutoRedirect = false;
                // ContentLength is set from the UTF-8 byte count, matching what the writer
                // encodes.
                request.ContentLength = Encoding.UTF8.GetByteCount(soap);

                var userName = ((NetworkCredential)clientContext.Credentials).UserName;
                var password = ((NetworkCredential)clientContext.Credentials).Password;
                var domain = ((NetworkCredential)clientContext.Credentials).Domain;
                request.PreAuthenticate = true;
                request.UseDefaultCredentials = true;
                request.Credentials = new NetworkCredential(userName, password, domain);
                #region POST Soap Data
                

                using (Stream requestStream = request.GetRequestStream())
                using (StreamWriter streamWriter = new StreamWriter(requestStream))
                {
                    streamWriter.Write(soap);
                }
                #endregion

                #region GET Response

                Stream responseStream = request.GetResponse().GetResponseStream();
                if (responseStream != null)
                    serviceResult = new StreamReader(responseStream).ReadToEnd();
                #endregion

            }
            catch (WebException wex)
            {
                // Error bodies, such as SOAP faults, come back the same way as normal replies, so
                // callers must parse the result rather than rely on it being empty.
                if (wex.Response != null)
                    serviceResult = new StreamReader(wex.Response.GetResponseStream()).ReadToEnd();
                LogCommon.Logger.Info("ExecuteWebServiceRequest on contenttype : ");
                LogCommon.Logger.Error(wex);
            }
            return serviceResult;
        }

        /// <summary>
        /// Sets which content types a document set content type allows. Online, each ID in
        /// childContentTypes is added to the DocumentSetTemplate's allowed types, one round trip
        /// per child, and childContentTypesToDelete is not consulted. Unless
        /// publishToSiteCollection is set, the set is then published with
        /// OldPublishOnlineContentType. On premises, the children go to the custom document set
        /// service with a remove flag each, and the set is published only when the service answers
        /// true.
        /// </summary>
        public void Applydocumentcontenttypefordocumentset(string contentTypeId, string contentHubUrl, List<string> childContentTypes, ExportDto exportDto, bool publishToSiteCollection, List<string> childContentTypesToDelete)
        {
            try
            {
                string stringList = string.Empty;
                if (exportDto.IsOnlineEnvironment)
                {
                    Web web = clientContext.Web;
                    ContentType ct2 = web.AvailableContentTypes.GetById(contentTypeId);
                    clientContext.Load(ct2);
                    clientContext.ExecuteQuery();

                    foreach (var ctid in childContentTypes)
                    {
                        var child = web.AvailableContentTypes.GetById(ctid);
                        clientContext.Load(child);
                        clientContext.ExecuteQuery();

                        ContentTypeId id = child.Id;
                        // The template is fetched again from ct2 for each child. Each Add is
                        // committed by the ExecuteQuery at the end of the loop body.
                        DocumentSetTemplate t = DocumentSetTemplate.GetDocumentSetTemplate(clientContext, ct2);
                        t.AllowedContentTypes.Add(id);
                        t.Update(true);
                        ct2.Update(true);
                        clientContext.ExecuteQuery();
                    }

                    if (!publishToSiteCollection)
                        OldPublishOnlineContentType(contentTypeId, contentHubUrl);
                }
                else
                {

                    foreach (var child in childContentTypes)
                    {
                        bool removeCt = false;
                        if (childContentTypesToDelete.Contains(child))
                            removeCt = true;

                        // Example: children [A, B] with B in childContentTypesToDelete give two
                        // entries, A with False and B with True, since bool.ToString yields "True"
                        // or "False".
                        stringList += "<mic:SharePointContentType><mic:ContentType>" + child + "</mic:ContentType><mic:ToRemoveFromDocumentSet>" + removeCt.ToString() + "</mic:ToRemoveFromDocumentSet></mic:SharePointContentType>\r\n";
                    }

                    // An empty child list sends no request and publishes nothing.
                    if (childContentTypes.Count > 0)
                    {
                        string targetUrl = string.IsNullOrEmpty(exportDto.SharePointPublicUrl) ? contentHubUrl.TrimEnd('/') : exportDto.SharePointPublicUrl.TrimEnd('/');
                        string requestServiceURL = targetUrl + "/_vti_bin/SPCustomDocumentSetProject/CustomDocumentSetWCF.svc";
                        string soap = string.Empty;
                        if (requestServiceURL.StartsWith("https:"))
                        {
                            soap = "<soap:Envelope xmlns:soap='http://www.w3.org/2003/05/soap-envelope' xmlns:soap1='http://tempuri.org/' xmlns:mic='http://Microsoft.ServiceModel.Samples'>" +
                                 "<soap:Header xmlns:wsa=\"http://www.w3.org/2005/08/addressing\">" +
                                     "<wsa:To>http://fabrikam123.example/Purchasing</wsa:To>" +
                                     "<wsa:Action>http://tempuri.org/ICustomDocumentSet/ApplyDocumentContentTypeForDocumentSet</wsa:Action>" +
                                 "</soap:Header>";
                        }
                        else
                        {
                            soap =
                              "<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/' xmlns:tem='http://tempuri.org/' xmlns:soap1='http://tempuri.org/' xmlns:mic='http://Microsoft.ServiceModel.Samples'>" +
                               "<soap:Header></soap:Header>";
                        }

                        soap = soap + "<soap:Body><soap1:ApplyDocumentContentTypeForDocumentSet><soap1:url>" + contentHubUrl + "</soap1:url><soap1:documentSet>" + contentTypeId + "</soap1:documentSet>" +
                        "<soap1:documentContentTypes>" + stringList + "</soap1:documentContentTypes>" +
                        "</soap1:ApplyDocumentContentTypeForDocumentSet></soap:Body></soap:Envelope>";
                        // flag first holds the raw response, then the text of the Result element.
                        string flag = ExecuteWebServiceRequest(requestServiceURL, "http://tempuri.org/ICustomDocumentSet/ApplyDocumentContentTypeForDocumentSet", soap);

                        if (!string.IsNullOrEmpty(flag))
                        {
                            // The local-name() tests ignore namespace prefixes, so the path
                            // matches under both the SOAP 1.1 and the SOAP 1.2 envelope.
                            string xpathExp = "*[local-name()='Body']/*[local-name()='ApplyDocumentContentTypeForDocumentSetResponse']/*[local-name()='ApplyDocumentContentTypeForDocumentSetResult']";

                            // A non-XML reply makes Parse throw. The catch below handles only
                            // WebException, so that error reaches the caller.
                            XDocument XDoc = XDocument.Parse(flag);

                            if (XDoc.Root != null)
                            {
                                XElement result = XDoc.Root.XPathSelectElement(xpathExp);

                                if (result != null)
                                {
                                    flag = result.Value;

                                    // The comparison ignores case, so both "True" and "true"
                                    // trigger publishing.
                                    if (string.Compare(flag, "true", true) == 0)
                                    {
                                        if (!publishToSiteCollection)
                                            PublishContentTypes(contentTypeId, exportDto.ContentHubUrl, exportDto.SharePointPublicUrl);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                LogCommon.Logger.Info("Error in Applydocumentcontenttypefordocumentset : ");
                LogCommon.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Lists every content type of the site collection's root web as ID and name pairs. Errors
        /// are swallowed without logging, and the list is returned holding whatever was added
        /// before the failure.
        /// </summary>
        public List<GCContentType> GetContentTypes()
        {
            List<GCContentType> _contentTypes = new List<GCContentType>();
            try
            {
                LogCommon.Logger.Info("Getting the content types for site");
                var web = clientContext.Web;
                ContentTypeCollection contentTypeCollection = clientContext.Site.RootWeb.ContentTypes;
                var cts = clientContext.LoadQuery(contentTypeCollection);
                clientContext.ExecuteQuery();

                foreach (var ct in cts)
                {
                    _contentTypes.Add(new GCContentType
                    {
                        Id = ct.Id.StringValue,
                        Name = ct.Name,
                    });
                }
            }
            catch (Exception ex)
            {

            }

           return _contentTypes;
        }

        /// <summary>
        /// Makes columns shared fields of a document set content type. Online, each column is
        /// looked up on the type by internal name or title and added to the template's
        /// SharedFields, one commit per column, and nothing is published. On premises, the column
        /// names go to the custom service's SyncColumnForDocument, and a true answer publishes the
        /// set through PublishContentTypes.
        /// </summary>
        public void InheritColumnForDocument(string contentTypeId, string contentHubUrl, List<string> inheritedColumns, ExportDto exportDto)
        {
            try
            {
                string columnList = string.Empty;
                if (exportDto.IsOnlineEnvironment)
                {
                    ContentType documentSetCt = clientContext.Web.AvailableContentTypes.GetById(contentTypeId);
                    clientContext.Load(documentSetCt);
                    clientContext.ExecuteQuery();

                    DocumentSetTemplate template = DocumentSetTemplate.GetDocumentSetTemplate(clientContext, documentSetCt);
                    foreach (var column in inheritedColumns)
                    {
                        Field field = documentSetCt.Fields.GetByInternalNameOrTitle(column);
                        clientContext.Load(field);
                        clientContext.ExecuteQuery();

                        template.SharedFields.Add(field);
                        template.Update(true);
                        documentSetCt.Update(true);
                        clientContext.ExecuteQuery();
                    }
                }
                else if (inheritedColumns.Count > 0)
                {
                    foreach (var column in inheritedColumns)
                    {
                        columnList += "<mic:SharePointColumn><mic:Column>" + column + "</mic:Column></mic:SharePointColumn>\r\n";
                    }

                    // The public URL, when set, takes the place of the hub URL as the endpoint
                    // base; the hub URL is still sent in the body.
                    string targetUrl = string.IsNullOrEmpty(exportDto.SharePointPublicUrl) ? contentHubUrl.TrimEnd('/') : exportDto.SharePointPublicUrl.TrimEnd('/');
                    string requestServiceURL = targetUrl + "/_vti_bin/SPCustomDocumentSetProject/CustomDocumentSetWCF.svc";
                    string soap = string.Empty;
                    if (requestServiceURL.StartsWith("https:"))
                    {
                        soap = "<soap:Envelope xmlns:soap='http://www.w3.org/2003/05/soap-envelope' xmlns:soap1='http://tempuri.org/' xmlns:mic='http://Microsoft.ServiceModel.Samples'>" +
                             "<soap:Header xmlns:wsa=\"http://www.w3.org/2005/08/addressing\">" +
                                 "<wsa:To>http://fabrikam123.example/Purchasing</wsa:To>" +
                                 "<wsa:Action>http://tempuri.org/ICustomDocumentSet/SyncColumnForDocument</wsa:Action>" +
                             "</soap:Header>";
                    }
                    else
                    {
                        soap =
                          "<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/' xmlns:tem='http://tempuri.org/' xmlns:soap1='http://tempuri.org/' xmlns:mic='http://Microsoft.ServiceModel.Samples'>" +
                           "<soap:Header></soap:Header>";
                    }

                    soap = soap + "<soap:Body><soap1:SyncColumnForDocument><soap1:url>" + contentHubUrl + "</soap1:url><soap1:documentSet>" + contentTypeId + "</soap1:documentSet>" +
                    "<soap1:SPColumns>" + columnList + "</soap1:SPColumns>" +
                    "</soap1:SyncColumnForDocument></soap:Body></soap:Envelope>";
                    string flag = ExecuteWebServiceRequest(requestServiceURL, "http://tempuri.org/ICustomDocumentSet/SyncColumnForDocument", soap);

                    if (!string.IsNullOrEmpty(flag))
                    {
                        // Reads SyncColumnForDocumentResult the same way the document set method
                        // reads its result, ignoring namespace prefixes.
                        string xpathExp = "*[local-name()='Body']/*[local-name()='SyncColumnForDocumentResponse']/*[local-name()='SyncColumnForDocumentResult']";

                        XDocument XDoc = XDocument.Parse(flag);

                        if (XDoc.Root != null)
                        {
                            XElement result = XDoc.Root.XPathSelectElement(xpathExp);

                            if (result != null)
                            {
                                flag = result.Value;

                                if (string.Compare(flag, "true", true) == 0)
                                {
                                    PublishContentTypes(contentTypeId, exportDto.ContentHubUrl, exportDto.SharePointPublicUrl);
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                LogCommon.Logger.Info("Error in Applydocumentcontenttypefordocumentset : ");
                LogCommon.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Applies three independent flags to a column in the root web. Each of the first two steps
        /// has its own try, so one failure does not block the others. isInherited forwards to
        /// InheritColumnForDocument with just this column.
        /// </summary>
        public void UpdateExtraColumnField(string internalName, string ContentTypeId, bool isHidden, bool isRequired, bool isInherited, ExportDto exportDto)
        {
            try
            {
                Web rootWeb = clientContext.Site.RootWeb;
                if (isHidden)
                {
                    try
                    {
                        Field field = rootWeb.Fields.GetByInternalNameOrTitle(internalName);
                        clientContext.Load(field, f => f.Id);
                        clientContext.ExecuteQuery();

                        // With isHidden set, the field ends up with Hidden false, shown on the
                        // display form, and left off the edit and new forms.
                        field.Hidden = false;
                        field.SetShowInDisplayForm(true);
                        field.SetShowInEditForm(false);
                        field.SetShowInNewForm(false);
                        field.Update();
                        clientContext.ExecuteQuery();
                    }
                    catch (Exception ex)
                    {
                        LogManager.Info("Exception whilemaking column hidden : ");
                        LogManager.Error(ex);
                    }
                }

                if (isRequired)
                {
                    try
                    {
                        ContentType contentType = rootWeb.ContentTypes.GetById(ContentTypeId);
                        Field field = contentType.Fields.GetByInternalNameOrTitle(internalName);
                        clientContext.Load(field, f => f.Id);
                        clientContext.ExecuteQuery();

                        if (contentType.FieldLinks.GetById(field.Id) != null)
                        {
                            // Required is only ever set to true here, since this branch runs only
                            // when isRequired is true; clearing a requirement is not done by this
                            // method.
                            contentType.FieldLinks.GetById(field.Id).Required = isRequired;
                            contentType.Update(true);
                            clientContext.ExecuteQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Info("Exception whilemaking column hidden : ");
                        LogManager.Error(ex);
                    }
                }

                if (isInherited)
                {
                    InheritColumnForDocument(ContentTypeId, exportDto.ContentHubUrl, new List<string> { internalName }, exportDto);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error("Update Column : " + ex?.ToString());
            }
        }

        public string AddPlanningWebPart()
        {
            return string.Empty;
        }

        public string AddAccordionsScriptWebpart()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the ancestor chain of ctId, root first. It stops below either of two fixed base
        /// IDs, or at the first ancestor missing from contentTypes. Example: for C, whose parent B
        /// has one of the fixed IDs as its parent, it returns [B, C]. An unknown ctId yields an
        /// empty list. The collection and each Parent.Id must already be loaded.
        /// </summary>
        private static List<string> GetContentTypes(ContentTypeCollection contentTypes, string ctId)
        {
            List<string> contentTypeIds = new List<string>();
            if (!ctId.Equals("0x0120D520") && !ctId.Equals("0x0101"))
            {
                ContentType contentType = contentTypes.FirstOrDefault(obj => obj.Id.StringValue.Equals(ctId));
                if (contentType != null)
                {
                    contentTypeIds = GetContentTypes(contentTypes, contentType.Parent.Id.StringValue);
                    contentTypeIds.Add(ctId);
                }
            }
            return contentTypeIds;
        }

        /// <summary>
        /// Publishes the content type ctId from the web at hubUrl using ContentTypePublisher. The
        /// type is searched among that web's own content types, so hubUrl must point at the web
        /// that defines it. If none matches, FirstOrDefault yields null, and that null is handed to
        /// the publisher.
        /// </summary>
        public void PublishOnlineContentTypeUsingCSOM(string ctId, string hubUrl)
        {
            try
            {
                ClientContext hubClientContext = CreateClientContext(hubUrl);
                ContentTypeCollection contentTypes = hubClientContext.Web.ContentTypes;
                var ctsQuery = hubClientContext.LoadQuery(contentTypes.Where(ct => ct.StringId == ctId));
                hubClientContext.ExecuteQuery();

                ContentTypePublisher publisher = new ContentTypePublisher(hubClientContext, hubClientContext.Site);
                // IsPublished is asked first because Publish takes its answer as the republish
                // flag; Value can be read only after the ExecuteQuery that follows.
                ClientResult<bool> isAlreadyPublished = publisher.IsPublished(ctsQuery.FirstOrDefault());
                hubClientContext.ExecuteQuery();

                publisher.Publish(ctsQuery.FirstOrDefault(), isAlreadyPublished.Value);
                hubClientContext.ExecuteQuery();
            }
            catch(Exception ex)
            {
                LogManager.Error(ex);
            }
        }

        /// <summary>
        /// The subscriber side of PublishOnlineContentTypeUsingCSOM: pulls a content type that the
        /// hub has published into the site collection of siteUrl now, instead of waiting for the
        /// hub's sync job, so it can be used there under the same ID. Returns the content type ID,
        /// or the error in errorcode tags.
        /// </summary>
        public string SyncPublishedContentTypeToSite(string contentTypeId, string siteUrl, string contentHubUrl)
        {
            // result starts as the input ID, so a successful sync returns it unchanged.
            string result = contentTypeId;
            try
            {
                LogCommon.Logger.Info("SyncPublishedContentTypeToSite ContentTypeId: " + contentTypeId + " | Site: " + siteUrl + " | Hub: " + contentHubUrl);
                ClientContext siteClientContext = CreateClientContext(siteUrl);
                ContentTypeSubscriber subscriber = new ContentTypeSubscriber(siteClientContext, siteClientContext.Site);
                subscriber.SyncContentTypesFromHubSite2(siteUrl, new List<string> { contentTypeId });
                siteClientContext.ExecuteQuery();
            }
            catch (Exception ex)
            {
                result = "<errorcode>" + ex.Message + "</errorcode>";
                LogManager.Info("SyncPublishedContentTypeToSite : ");
                LogManager.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Publishes a content type by driving the hub's content type publishing page like a
        /// browser. It GETs the form and scrapes each input element's name and value with regular
        /// expressions. It picks the publish radio option, or republishButton when that option is
        /// disabled, and POSTs the collected fields back as a form. The POST response is closed
        /// without being read, and any error is logged only.
        /// </summary>
        public void OldPublishOnlineContentType(string ctId, string hubUrl)
        {
            try
            {
                bool publish = true;
                string action = "publishButton";
                if (!publish)
                {
                    action = "unpublishButton";
                }

                // hubUrl is joined without trimming, so it should not end with a slash.
                string uriGetTemplate = hubUrl + "/_layouts/15/managectpublishing.aspx" + "?ctype=" + ctId;
                HttpWebRequest getContentTypeListForm = clientContext.WebRequestExecutorFactory.CreateWebRequestExecutor(clientContext, uriGetTemplate).WebRequest;
                getContentTypeListForm.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                getContentTypeListForm.Accept = "application/json;odata=verbose";
                getContentTypeListForm.Method = "GET";
                getContentTypeListForm.ContentLength = 0;
                // With explicit credentials, SetHttpRequest prepares the GET; otherwise the
                // process identity is used.
                if (clientContext.Credentials != null)
                {
                    SetHttpRequest(ref getContentTypeListForm, hubUrl);
                }
                else
                {
                    getContentTypeListForm.UseDefaultCredentials = true;
                }

                HttpWebResponse getContentTypeListFormResponse = getContentTypeListForm.GetResponse() as HttpWebResponse;

                string responseResults;
                Stream getContentTypeListFormResponseStream = getContentTypeListFormResponse.GetResponseStream();

                // The body is wrapped in a decompressing stream when Content-Encoding names gzip
                // or deflate; any other encoding is read as is.
                if (!string.IsNullOrEmpty(getContentTypeListFormResponse.Headers["Content-Encoding"]))
                {
                    if (getContentTypeListFormResponse.Headers["Content-Encoding"].ToLower().Contains(("gzip")))
                    {
                        getContentTypeListFormResponseStream = new System.IO.Compression.GZipStream(getContentTypeListFormResponseStream, System.IO.Compression.CompressionMode.Decompress);
                    }
                    else if (getContentTypeListFormResponse.Headers["Content-Encoding"].ToLower().Contains(("deflate")))
                    {
                        getContentTypeListFormResponseStream = new System.IO.Compression.DeflateStream(getContentTypeListFormResponseStream, System.IO.Compression.CompressionMode.Decompress);
                    }
                }

                StreamReader getContentTypeListFormResponseStreamReader = new StreamReader(getContentTypeListFormResponseStream);

                responseResults = getContentTypeListFormResponseStreamReader.ReadToEnd();

                getContentTypeListFormResponseStreamReader.Close();
                getContentTypeListFormResponseStreamReader.Dispose();
                getContentTypeListFormResponseStream.Close();

                List<KeyValuePair<string, string>> parameterList = new List<KeyValuePair<string, string>>();

                // These patterns scan raw HTML. inputRegEx takes each input tag lazily up to the
                // first ">", and the others read the first double-quoted name, value and disabled
                // attributes inside it. Single-quoted or empty attributes are not captured.
                string inputRegEx = @"<input.+?\/??>";
                string nameRegEx = @"name=\""(.+?)\""";
                string valueRegEx = @"value=\""(.+?)\""";
                string disableRegEx = @"disabled=\""(.+?)\""";

                Regex inputregex = new Regex(inputRegEx,RegexOptions.IgnoreCase);
                Regex nameRegex = new Regex(nameRegEx, RegexOptions.IgnoreCase);
                Regex valueRegex = new Regex(valueRegEx, RegexOptions.IgnoreCase);
                Regex disableRegex = new Regex(disableRegEx, RegexOptions.IgnoreCase);

                Match matchs = inputregex.Match(responseResults);

                while (matchs.Success)
                {
                    string controlValue = string.Empty;
                    string controlName = string.Empty;
                    bool disableButton = false;

                    if (nameRegex.IsMatch(matchs.Value))
                    {
                        controlName = nameRegex.Match(matchs.Value).Groups[1].Value;
                    }
                    if (valueRegex.IsMatch(matchs.Value))
                    {
                        controlValue = valueRegex.Match(matchs.Value).Groups[1].Value;
                    }
                    // A disabled attribute with any value marks the input as disabled.
                    if (disableRegex.IsMatch(matchs.Value))
                    {
                        disableButton = true;
                    }


                    // Inputs with no captured name are skipped entirely.
                    if (String.IsNullOrEmpty(controlName))
                    {
                        matchs = matchs.NextMatch();
                        continue;
                    }
                    // From the action radio group, only the option whose value equals action is
                    // kept. Example: if the publishButton input carries disabled, the pair posted
                    // is the group name with republishButton.
                    if (controlName == "ctl00$PlaceHolderMain$actionSection$RadioGroupAction" && action == controlValue)
                    {
                        if (disableButton)
                        {
                            if (publish)
                            {
                                parameterList.Add(new KeyValuePair<string, string>(controlName, "republishButton"));
                            }
                        }
                        else
                        {
                            parameterList.Add(new KeyValuePair<string, string>(controlName, controlValue));
                        }
                    }
                    else if (controlName == "ctl00$PlaceHolderMain$actionSection$RadioGroupAction" && action != controlValue)
                    {
                        matchs = matchs.NextMatch();
                        continue;
                    }
                    else
                    {
                        // Other inputs are posted only when both name and value were captured.
                        if (controlName != "" && controlValue != "")
                        {
                            parameterList.Add(new KeyValuePair<string, string>(controlName, controlValue));
                        }
                    }
                    matchs = matchs.NextMatch();
                }

                string postParameters = "";

                // Pairs are sorted by key before encoding, and keys ending in iidIOGoBack are left
                // out. Each key and value is percent-escaped and joined with "&", and the trailing
                // "&" is trimmed afterwards.
                foreach (var parameter in parameterList.OrderBy(n => n.Key))
                {
                    if (String.IsNullOrEmpty(parameter.Key))
                    {
                        continue;
                    }

                    if (parameter.Key.EndsWith("iidIOGoBack"))
                    {
                        continue;
                    }

                    postParameters += Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value) + "&";
                }

                postParameters = postParameters.TrimEnd('&');

                // ContentLength below is taken from these UTF-8 bytes, so it matches exactly what
                // is written.
                var data = Encoding.UTF8.GetBytes(postParameters);

                // A second request to the same page URL carries the postback.
                HttpWebRequest publishRequest = clientContext.WebRequestExecutorFactory.CreateWebRequestExecutor(clientContext, uriGetTemplate).WebRequest;

                publishRequest.Method = "POST";
                publishRequest.Accept = "text/html, application/xhtml+xml, */*";
                publishRequest.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                publishRequest.ContentType = "application/x-www-form-urlencoded";
                publishRequest.ContentLength = data.Length;
                publishRequest.Headers["Cache-Control"] = "no-cache";
                publishRequest.Headers["Accept-Encoding"] = "gzip, deflate";
                publishRequest.Headers["Accept-Language"] = "fr-FR,en-US";

                // Here clientContext.Credentials is assigned directly, rather than through
                // SetHttpRequest as for the GET.
                if (clientContext.Credentials != null)
                {
                    publishRequest.Credentials = clientContext.Credentials;
                }
                else
                {
                    publishRequest.UseDefaultCredentials = true;
                }

                // The request stream reuses the variable that held the GET response stream, which
                // was already closed above.
                getContentTypeListFormResponseStream = publishRequest.GetRequestStream();
                getContentTypeListFormResponseStream.Write(data, 0, data.Length);
                getContentTypeListFormResponseStream.Close();
                getContentTypeListFormResponseStream.Dispose();

                HttpWebResponse publishcontentTyperesponse =
                (HttpWebResponse)publishRequest.GetResponse();

                publishcontentTyperesponse.Close();
                publishcontentTyperesponse.Dispose();
            }
            catch (Exception ex)
            {
                LogManager.Error(ex);
            }
        }
    }
}
