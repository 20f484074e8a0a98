// Stand-in for the SharePoint client libraries beside core CSOM: taxonomy (term store, term sets), content type
// publishing, publishing navigation, document sets, sharing and web parts, over the in-memory farm. Namespaces
// that the library imports but takes nothing from hold one internal marker type.
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using SharePointStandIn;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    /// <summary>Entry point to the term store.</summary>
    public class TaxonomySession : ClientObject
    {
        TaxonomySession(ClientRuntimeContext ctx) : base(ctx, () => Farm.TermStoreId)
        {
        }

        public static TaxonomySession GetTaxonomySession(ClientRuntimeContext context) => new(context);
        public TermStore GetDefaultSiteCollectionTermStore() => new(Ctx);
    }

    /// <summary>Term sets and terms made through it are saved only by CommitAll and the next ExecuteQuery.</summary>
    public class TermStore : ClientObject
    {
        internal readonly List<Action> Uncommitted = new();

        internal TermStore(ClientRuntimeContext ctx) : base(ctx, () => Farm.TermStoreId)
        {
        }

        /// <summary>
        /// createIfMissing is ignored. The group here stands for the site collection itself and
        /// exists whenever the site does, unlike the real method, which creates a missing site
        /// collection group only when createIfMissing is true.
        /// </summary>
        public TermGroup GetSiteCollectionGroup(Site currentSite, bool createIfMissing) => new(Ctx, this, currentSite);

        public void CommitAll()
        {
            foreach (var a in Uncommitted) Ctx.Q(a);
            Uncommitted.Clear();
        }
    }

    /// <summary>The site collection's group: its term sets live with the site collection.</summary>
    public class TermGroup : ClientObject
    {
        readonly TermStore store;
        readonly Site site;
        TermSetCollection termSets;

        internal TermGroup(ClientRuntimeContext ctx, TermStore store, Site site) : base(ctx, () => site.S, "Site", true)
        {
            this.store = store;
            this.site = site;
        }

        public TermSetCollection TermSets => termSets ??= new TermSetCollection(Ctx, () => site.S, store);

        public TermSet CreateTermSet(string name, Guid newTermSetId, int lcid)
        {
            var set = new TermSetS { Id = newTermSetId, Name = name, Lcid = lcid };
            store.Uncommitted.Add(() =>
            {
                var sets = site.S.TermSets;
                if (sets.Any(s => s.Id == newTermSetId || s.Name == name)) throw Farm.Error("A term set named " + name + " already exists.");
                sets.Add(set);
            });
            return new TermSet(Ctx, () => set, store);
        }
    }

    /// <summary>The term sets of a site collection group.</summary>
    public class TermSetCollection : ClientObjectCollection<TermSet>
    {
        internal TermSetCollection(ClientRuntimeContext ctx, Func<object> site, TermStore store)
            : base(ctx, site, o => ((SiteS)o).TermSets.Select(s => new TermSet(ctx, () => s, store)), "Site", true)
        {
        }
    }

    /// <summary>A term set.</summary>
    public class TermSet : ClientObject
    {
        internal readonly TermStore Store;

        internal TermSet(ClientRuntimeContext ctx, Func<object> find, TermStore store) : base(ctx, find, "Term set")
        {
            Store = store;
        }

        internal TermSetS S => (TermSetS)Backing;
        public string Name => S.Name;
    }
}

namespace Microsoft.SharePoint.Client.Taxonomy.ContentTypeSync
{
    /// <summary>Publishes hub content types (a flag on the content type).</summary>
    public class ContentTypePublisher : ClientObject
    {
        public ContentTypePublisher(ClientRuntimeContext context, Site site) : base(context, () => site.S, "Site", true)
        {
        }

        public ClientResult<bool> IsPublished(ContentType contentType)
        {
            var result = new ClientResult<bool>();
            Ctx.Read(() => result.Value = (contentType ?? throw Farm.Error("No content type was given.", "System.ArgumentNullException")).S.Published);
            return result;
        }

        public void Publish(ContentType contentType, bool republish) => Ctx.Q(() =>
        {
            var ct = (contentType ?? throw Farm.Error("No content type was given.", "System.ArgumentNullException")).S;
            if (ct.Published && !republish) throw Farm.Error("The content type \"" + ct.Name + "\" is already published.");
            ct.Published = true;
        });
    }

    /// <summary>
    /// Pulls published content types into a site collection at once: each is copied (same id, name, group
    /// and field links) from the site collection that published it into the root web of siteUrl's site collection.
    /// </summary>
    public class ContentTypeSubscriber : ClientObject
    {
        public ContentTypeSubscriber(ClientRuntimeContext context, Site site) : base(context, () => site.S, "Site", true)
        {
        }

        public void SyncContentTypesFromHubSite2(string siteUrl, IList<string> contentTypeIds)
        {
            var ids = contentTypeIds.ToList();
            Ctx.Q(() =>
            {
                var target = (Farm.FindWeb(siteUrl) ?? throw Farm.NotFound("Site " + siteUrl)).Site.RootWeb;
                foreach (var id in ids)
                {
                    bool Match(CtS c) => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase);
                    if (target.ContentTypes.Any(Match)) continue;
                    var src = Farm.Sites.Where(s => s.RootWeb != target).SelectMany(s => s.RootWeb.ContentTypes).FirstOrDefault(c => c.Published && Match(c))
                              ?? throw Farm.Error("The content type " + id + " is not published by a hub.", "System.ArgumentException");
                    Farm.CopyCtToWeb(src, target);
                }
            });
        }
    }
}

namespace Microsoft.SharePoint.Client.Publishing.Navigation
{
    public enum NavigationLinkType
    {
        FriendlyUrl = 1,
    }

    public enum StandardNavigationSource
    {
        PortalProvider = 3,
    }

    /// <summary>A term set seen as web navigation.</summary>
    public class NavigationTermSet : ClientObject
    {
        readonly TermSet termSet;
        NavigationTermCollection terms;

        NavigationTermSet(ClientRuntimeContext ctx, TermSet termSet) : base(ctx, () => termSet.S, "Term set")
        {
            this.termSet = termSet;
        }

        /// <summary>
        /// web and siteMapProviderName are ignored, and the term set is simply wrapped. The real
        /// method resolves the term set as seen by that web.
        /// </summary>
        public static NavigationTermSet GetAsResolvedByWeb(ClientRuntimeContext context, TermSet termSet, Web web, string siteMapProviderName) => new(context, termSet);

        TermSetS S => (TermSetS)Backing;
        public bool IsNavigationTermSet { get => S.IsNavigation; set => Ctx.Q(() => S.IsNavigation = value); }
        public NavigationTermCollection Terms => terms ??= new NavigationTermCollection(Ctx, () => S);

        /// <summary>A new term, saved with the term store's next CommitAll.</summary>
        public NavigationTerm CreateTerm(string termName, NavigationLinkType linkType, Guid termId)
        {
            // linkType is ignored, and the term has no link until SimpleLinkUrl is set. In the
            // real library, linkType chooses between a friendly URL and a simple link.
            var term = new TermS { Id = termId, Name = termName };
            termSet.Store.Uncommitted.Add(() => S.Terms.Add(term));
            return new NavigationTerm(Ctx, () => term);
        }
    }

    /// <summary>The terms of a navigation term set.</summary>
    public class NavigationTermCollection : ClientObjectCollection<NavigationTerm>
    {
        internal NavigationTermCollection(ClientRuntimeContext ctx, Func<object> set)
            : base(ctx, set, o => ((TermSetS)o).Terms.Select(t => new NavigationTerm(ctx, () => t)), "Term set")
        {
        }
    }

    /// <summary>A navigation term and its link.</summary>
    public class NavigationTerm : ClientObject
    {
        internal NavigationTerm(ClientRuntimeContext ctx, Func<object> find) : base(ctx, find, "Term")
        {
        }

        TermS T => (TermS)Backing;
        public string TaxonomyName => T.Name;
        public string SimpleLinkUrl { get => T.SimpleLinkUrl; set => Ctx.Q(() => T.SimpleLinkUrl = value); }
    }

    /// <summary>The navigation settings of a web.</summary>
    public class WebNavigationSettings : ClientObject
    {
        public WebNavigationSettings(ClientRuntimeContext context, Web web) : base(context, () => web.S, "Web", true)
        {
            GlobalNavigation = new StandardNavigationSettings(context, web);
        }

        public StandardNavigationSettings GlobalNavigation { get; }
        public void Update(TaxonomySession taxonomySession) => GlobalNavigation.Commit();
    }

    /// <summary>Navigation source and term set of a web; changes are sent by WebNavigationSettings.Update.</summary>
    public class StandardNavigationSettings : ClientObject
    {
        StandardNavigationSource? source;
        Guid? termSetId, termStoreId;

        internal StandardNavigationSettings(ClientRuntimeContext ctx, Web web) : base(ctx, () => web.S, "Web", true)
        {
        }

        WebS W => (WebS)Backing;
        public StandardNavigationSource Source { get => source ?? (StandardNavigationSource)W.NavSource; set => source = value; }
        public Guid TermSetId { get => termSetId ?? W.NavTermSetId; set => termSetId = value; }
        public Guid TermStoreId { get => termStoreId ?? W.NavTermStoreId; set => termStoreId = value; }

        internal void Commit()
        {
            var (s, set, store) = (source, termSetId, termStoreId);
            Ctx.Q(() =>
            {
                var w = W;
                if (s != null) w.NavSource = (int)s.Value;
                if (set != null) w.NavTermSetId = set.Value;
                if (store != null) w.NavTermStoreId = store.Value;
            });
        }
    }
}

namespace Microsoft.SharePoint.Client.DocumentSet
{
    /// <summary>The document set settings of a document set content type (id under 0x0120D520).</summary>
    public class DocumentSetTemplate : ClientObject
    {
        readonly ContentType ct;

        DocumentSetTemplate(ClientRuntimeContext ctx, ContentType ct) : base(ctx, () => ct.S, "Content type")
        {
            this.ct = ct;
        }

        public static DocumentSetTemplate GetDocumentSetTemplate(ClientRuntimeContext context, ContentType ct) => new(context, ct);
        public ContentTypeIdCollection AllowedContentTypes => new(Ctx, ct);
        public SharedFieldCollection SharedFields => new(Ctx, ct);

        /// <summary>
        /// Does nothing in this stub, because Add on AllowedContentTypes and SharedFields already
        /// queue their own writes. In the real library, those changes are sent only when Update is
        /// called, and the flag pushes them to derived content types.
        /// </summary>
        public void Update(bool bPushChangesToDerivedContentTypes)
        {
        }

        internal static CtS DocumentSet(ContentType ct)
        {
            var c = ct.S;
            return c.Id.StartsWith("0x0120D520", StringComparison.OrdinalIgnoreCase) ? c : throw Farm.Error("The content type \"" + c.Name + "\" is not a document set.", "System.ArgumentException");
        }
    }

    /// <summary>The content types a document set allows.</summary>
    public class ContentTypeIdCollection : ClientObject
    {
        readonly ContentType ct;

        internal ContentTypeIdCollection(ClientRuntimeContext ctx, ContentType ct) : base(ctx, () => ct.S, "Content type")
        {
            this.ct = ct;
        }

        public void Add(ContentTypeId contentTypeId) => Ctx.Q(() =>
        {
            var set = DocumentSetTemplate.DocumentSet(ct);
            if (!set.AllowedContentTypes.Contains(contentTypeId.StringValue)) set.AllowedContentTypes.Add(contentTypeId.StringValue);
        });
    }

    /// <summary>The columns a document set shares with its documents.</summary>
    public class SharedFieldCollection : ClientObject
    {
        readonly ContentType ct;

        internal SharedFieldCollection(ClientRuntimeContext ctx, ContentType ct) : base(ctx, () => ct.S, "Content type")
        {
            this.ct = ct;
        }

        public void Add(Field field) => Ctx.Q(() =>
        {
            var set = DocumentSetTemplate.DocumentSet(ct);
            var id = field.S.Id;
            if (!set.SharedFields.Contains(id)) set.SharedFields.Add(id);
        });
    }
}

namespace Microsoft.SharePoint.Client.Sharing
{
    public enum Role
    {
        View = 1,
    }

    /// <summary>A user and the role to share a web with.</summary>
    public class UserRoleAssignment
    {
        public string UserId { get; set; }
        public Role Role { get; set; }
    }

    /// <summary>Shares webs with users.</summary>
    public static class WebSharingManager
    {
        /// <summary>Records who the web is shared with, and in which role.</summary>
        public static void UpdateWebSharingInformation(ClientRuntimeContext context, Web web, IList<UserRoleAssignment> userRoleAssignments,
            bool validateExistingPermissions, string customMessage, bool additiveMode, bool allowExternalSharing)
        {
            // Only the user and role pairs are recorded, each pair once.
            // validateExistingPermissions, customMessage, additiveMode and allowExternalSharing
            // are ignored, and nothing is returned, whereas the real method returns a sharing
            // result for each user.
            var entries = userRoleAssignments.Select(a => a.UserId + ":" + a.Role).ToList();
            context.Q(() =>
            {
                var w = web.S;
                foreach (var e in entries.Where(e => !w.Sharing.Contains(e))) w.Sharing.Add(e);
            });
        }
    }
}

namespace Microsoft.SharePoint.Client.WebParts
{
    public enum PersonalizationScope
    {
        User = 0,
        Shared = 1,
    }

    /// <summary>The web parts of a page file (a list's form pages hold one each).</summary>
    public class LimitedWebPartManager : ClientObject
    {
        internal LimitedWebPartManager(ClientRuntimeContext ctx, File file) : base(ctx, () => file.S, "File", true)
        {
            WebParts = new WebPartDefinitionCollection(ctx, () => file.S);
        }

        public WebPartDefinitionCollection WebParts { get; }
    }

    /// <summary>The web parts on a page.</summary>
    public class WebPartDefinitionCollection : ClientObjectCollection<WebPartDefinition>
    {
        internal WebPartDefinitionCollection(ClientRuntimeContext ctx, Func<object> file)
            : base(ctx, file, o => ((ItemS)o).WebParts.Select(w => new WebPartDefinition(ctx, w)), "File", true)
        {
        }
    }

    /// <summary>A web part on a page; property changes are sent by SaveWebPartChanges.</summary>
    public class WebPartDefinition : ClientObject
    {
        internal WebPartDefinition(ClientRuntimeContext ctx, WebPartS part) : base(ctx, () => part, "Web part")
        {
            WebPart = new WebPart(ctx, part);
        }

        public WebPart WebPart { get; }

        public void SaveWebPartChanges()
        {
            var changes = WebPart.Properties.Pending.ToList();
            WebPart.Properties.Pending.Clear();
            Ctx.Q(() =>
            {
                foreach (var kv in changes) Farm.Put(((WebPartS)Backing).Properties, kv.Key, kv.Value);
            });
        }
    }

    /// <summary>A web part and its properties.</summary>
    public class WebPart : ClientObject
    {
        internal WebPart(ClientRuntimeContext ctx, WebPartS part) : base(ctx, () => part, "Web part")
        {
            Properties = new PropertyValues(ctx, () => part.Properties);
        }

        public PropertyValues Properties { get; }
    }
}

namespace Microsoft.SharePoint.Client
{
    /// <summary>Named values; values set stay on the client (and read back) until their owner saves them.</summary>
    public class PropertyValues : ClientObject
    {
        internal readonly Dictionary<string, object> Pending = new();

        internal PropertyValues(ClientRuntimeContext ctx, Func<Dictionary<string, object>> values) : base(ctx, values, "Properties")
        {
        }

        public object this[string propertyName]
        {
            get => Pending.TryGetValue(propertyName, out var v) ? v : ((Dictionary<string, object>)Backing).GetValueOrDefault(propertyName);
            set => Pending[propertyName] = value;
        }
    }
}

namespace Microsoft.SharePoint.Client.Utilities
{
    internal static class UtilitiesNamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.Client.Publishing
{
    internal static class PublishingNamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.Client.Publishing.Portability
{
    internal static class PortabilityNamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.Client.Publishing.Internal
{
    internal static class PublishingInternalNamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.Client.DocumentManagement
{
    internal static class DocumentManagementNamespaceMarker
    {
    }
}
