// Stand-in for the SharePoint server behind the client libraries: an in-memory farm kept per process and
// keyed by site URL (site collections, webs, lists, fields, content types, views, items, folders and files,
// navigation, groups and roles, term sets, pages, app catalogs). Written from the calls the library makes.
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;

namespace SharePointStandIn
{
    /// <summary>
    /// Test hooks of the in-memory SharePoint: empty it between tests, create a site collection and
    /// register the logins that <c>Web.EnsureUser</c> can resolve.
    /// </summary>
    public static class SharePointFarm
    {
        /// <summary>Drops every site, user, term set and project.</summary>
        public static void Reset()
        {
            lock (Farm.Sync) Farm.Clear();
        }

        /// <summary>Creates a site collection at once (as the tenant does) and returns its URL.</summary>
        public static string AddSite(string url, string title = "Site", int lcid = 1033, string template = "STS#0")
        {
            lock (Farm.Sync) return Farm.CreateSite(url, title, lcid, template).Url;
        }

        /// <summary>Adds a login to the user directory.</summary>
        public static void AddUser(string loginName)
        {
            lock (Farm.Sync) Farm.Directory.Add(loginName);
        }

        /// <summary>Adds an enterprise custom field to a Project Web App and returns its internal name.</summary>
        public static string AddCustomField(string pwaUrl, string name, string internalName = null)
        {
            internalName ??= "Custom_" + Guid.NewGuid().ToString("N");
            lock (Farm.Sync) Farm.CustomFieldsOf(pwaUrl).Add(new CustomFieldS(name, internalName));
            return internalName;
        }

        /// <summary>The value a project holds for an enterprise custom field (by internal name), or null.</summary>
        public static object ProjectFieldValue(string pwaUrl, string projectName, string internalName)
        {
            lock (Farm.Sync)
                return Farm.ProjectsOf(pwaUrl).FirstOrDefault(p => p.Name == projectName)?.CustomFields.GetValueOrDefault(internalName);
        }
    }

    /// <summary>Property bag whose writes are undone when the batch that made them fails.</summary>
    internal class Node
    {
        Dictionary<string, object> p = new();
        internal T CloneNode<T>() where T : Node
        {
            var c = (T)MemberwiseClone();
            c.p = new Dictionary<string, object>(p);
            return c;
        }
        protected T G<T>([CallerMemberName] string k = null) => p.TryGetValue(k, out var v) && v != null ? (T)v : default;
        protected void S(object v, [CallerMemberName] string k = null) => Farm.Put(p, k, v);
    }

    /// <summary>Ordered collection whose changes are undone when the batch that made them fails.</summary>
    internal class Coll<T> : IEnumerable<T>
    {
        readonly List<T> l = new();
        public int Count => l.Count;
        public T this[int i] => l[i];
        public int IndexOf(T x) => l.IndexOf(x);
        public void Add(T x) => Insert(l.Count, x);
        public void Insert(int i, T x)
        {
            l.Insert(i, x);
            Farm.OnUndo(() => l.Remove(x));
        }
        public void Remove(T x)
        {
            int i = l.IndexOf(x);
            if (i < 0) return;
            l.RemoveAt(i);
            Farm.OnUndo(() => l.Insert(i, x));
        }
        public void Clear()
        {
            foreach (var x in l.ToList()) Remove(x);
        }
        public IEnumerator<T> GetEnumerator() => l.ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal class SiteS : Node
    {
        public string Url;
        public WebS RootWeb;
        public readonly Coll<Guid> Features = new();
        public readonly Coll<PrincipalS> Groups = new(), Users = new();
        public readonly Coll<AppS> Apps = new();
        public readonly Coll<TermSetS> TermSets = new();
        public bool IsHub { get => G<bool>(); set => S(value); }
        public string HubLogoUrl { get => G<string>(); set => S(value); }
        public string HubUrl { get => G<string>(); set => S(value); }
        public DenyAddAndCustomizePagesStatus DenyAddAndCustomizePages { get => G<DenyAddAndCustomizePagesStatus>(); set => S(value); }
    }

    internal class WebS : Node
    {
        public SiteS Site;
        public WebS Parent;
        public readonly Guid Id = Guid.NewGuid();
        public string Url, WebTemplate;
        public int Language;
        public string Title { get => G<string>(); set => S(value); }
        public string Description { get => G<string>(); set => S(value); }
        public string MasterUrl { get => G<string>(); set => S(value); }
        public string CustomMasterUrl { get => G<string>(); set => S(value); }
        public string SiteLogoUrl { get => G<string>(); set => S(value); }
        public bool UseShared { get => G<bool>(); set => S(value); }
        public bool UniquePerms { get => G<bool>(); set => S(value); }
        public int NavSource { get => G<int>(); set => S(value); }
        public Guid NavTermSetId { get => G<Guid>(); set => S(value); }
        public Guid NavTermStoreId { get => G<Guid>(); set => S(value); }
        public readonly Coll<WebS> Webs = new();
        public readonly Coll<ListS> Lists = new();
        public readonly Coll<FieldS> Fields = new();
        public readonly Coll<CtS> ContentTypes = new();
        public readonly Coll<RoleAssignmentS> RoleAssignments = new();
        public readonly Coll<NavS> QuickLaunch = new(), TopNav = new();
        public readonly Coll<Guid> Features = new();
        public readonly Coll<string> Sharing = new();
        public readonly Coll<string> AppInstances = new();
        public readonly Dictionary<string, object> Pages = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<Guid, Version> InstalledApps = new();
        public string ServerRelativeUrl => Farm.PathOf(Url);
        public IEnumerable<WebS> Chain()
        {
            for (var w = this; w != null; w = w.Parent) yield return w;
        }
        public IEnumerable<CtS> AvailableCts => Chain().SelectMany(w => w.ContentTypes);
        public FieldS SiteField(Guid id) => Chain().SelectMany(w => w.Fields).FirstOrDefault(f => f.Id == id);
        public Coll<RoleAssignmentS> EffectiveRoles => UniquePerms || Parent == null ? RoleAssignments : Parent.EffectiveRoles;
    }

    internal class ListS : Node
    {
        public WebS Web;
        public Guid Id;
        public int TemplateType;
        public string Leaf;
        public string Title { get => G<string>(); set => S(value); }
        public string Description { get => G<string>(); set => S(value); }
        public bool OnQuickLaunch { get => G<bool>(); set => S(value); }
        public bool EnableVersioning { get => G<bool>(); set => S(value); }
        public bool EnableMinorVersions { get => G<bool>(); set => S(value); }
        public bool EnableFolderCreation { get => G<bool>(); set => S(value); }
        public bool ContentTypesEnabled { get => G<bool>(); set => S(value); }
        public int NextId { get => G<int>(); set => S(value); }
        public Guid DefaultViewId { get => G<Guid>(); set => S(value); }
        public List<string> CtOrder { get => G<List<string>>(); set => S(value); }
        public readonly Coll<FieldS> Fields = new();
        public readonly Coll<CtS> ContentTypes = new();
        public readonly Coll<ViewS> Views = new();
        public readonly Coll<ItemS> Items = new();
        public readonly Coll<ItemS> Forms = new();
        public bool IsLibrary => TemplateType is 101 or 109 or 119;
        public string RootUrl => Farm.Combine(Web.ServerRelativeUrl, IsLibrary ? Leaf : "Lists/" + Leaf);
        public FieldS Field(string internalName) => Fields.FirstOrDefault(f => f.InternalName == internalName);
    }

    internal class FieldS : Node
    {
        public Guid Id;
        public string InternalName, TypeAsString, Description, LookupList, ShowField, DefaultValue;
        public FieldType Kind;
        public bool ReadOnly, Required;
        public List<string> Choices = new();
        public string Title { get => G<string>(); set => S(value); }
        public string Group { get => G<string>(); set => S(value); }
        public bool Hidden { get => G<bool>(); set => S(value); }
        public bool Indexed { get => G<bool>(); set => S(value); }
        public bool ShowInDisplayForm { get => G<bool>(); set => S(value); }
        public bool ShowInEditForm { get => G<bool>(); set => S(value); }
        public bool ShowInNewForm { get => G<bool>(); set => S(value); }
        public FieldS Copy()
        {
            var c = CloneNode<FieldS>();
            c.Choices = Choices.ToList();
            return c;
        }
    }

    internal class CtS : Node
    {
        public string Id, ParentId;
        public WebS Web;
        public ListS List;
        public string Name { get => G<string>(); set => S(value); }
        public string Group { get => G<string>(); set => S(value); }
        public string Description { get => G<string>(); set => S(value); }
        public string DocumentTemplate { get => G<string>(); set => S(value); }
        public bool ReadOnly { get => G<bool>(); set => S(value); }
        public bool Published { get => G<bool>(); set => S(value); }
        public readonly Coll<LinkS> Links = new();
        public readonly Coll<Action<CtS>> Pending = new();
        public readonly Coll<string> AllowedContentTypes = new();
        public readonly Coll<Guid> SharedFields = new();
    }

    internal class LinkS : Node
    {
        public Guid FieldId;
        public string Name;
        public bool Required { get => G<bool>(); set => S(value); }
    }

    internal class ViewS : Node
    {
        public Guid Id = Guid.NewGuid();
        public uint RowLimit;
        public string Title { get => G<string>(); set => S(value); }
        public string Query { get => G<string>(); set => S(value); }
        public readonly Coll<string> Fields = new();
    }

    internal class ItemS : Node
    {
        public int Id;
        public ListS List;
        public readonly Dictionary<string, object> Values = new();
        public byte[] Content { get => G<byte[]>(); set => S(value); }
        public readonly Coll<WebPartS> WebParts = new();
        public object this[string k]
        {
            get => k == "ID" ? Id : Values.TryGetValue(k, out var v) ? v : null;
            set => Farm.Put(Values, k, value);
        }
        public string FileRef => (string)this["FileRef"];
        public bool IsFolder => Equals(this["FSObjType"], 1);
    }

    internal class WebPartS
    {
        public readonly Dictionary<string, object> Properties = new();
    }

    internal class NavS : Node
    {
        public string Title { get => G<string>(); set => S(value); }
        public string Url { get => G<string>(); set => S(value); }
        public readonly Coll<NavS> Children = new();
    }

    internal class PrincipalS
    {
        public string LoginName, Title;
        public bool IsGroup;
        public readonly Coll<PrincipalS> Users = new();
    }

    internal class RoleAssignmentS
    {
        public PrincipalS Member;
        public readonly Coll<RoleType> Roles = new();
    }

    internal class TermSetS : Node
    {
        public Guid Id;
        public string Name;
        public int Lcid;
        public bool IsNavigation { get => G<bool>(); set => S(value); }
        public readonly Coll<TermS> Terms = new();
    }

    internal class TermS : Node
    {
        public Guid Id;
        public string Name;
        public string SimpleLinkUrl { get => G<string>(); set => S(value); }
    }

    internal class AppS : Node
    {
        public Guid Id;
        public string Title;
        public Version Version { get => G<Version>(); set => S(value); }
        public bool Deployed { get => G<bool>(); set => S(value); }
    }

    internal class ProjectS : Node
    {
        public Guid Id;
        public string Description;
        public readonly Dictionary<string, object> CustomFields = new();
        public string Name { get => G<string>(); set => S(value); }
        public string DraftName { get => G<string>(); set => S(value); }
        public bool CheckedOut { get => G<bool>(); set => S(value); }
    }

    internal sealed record CustomFieldS(string Name, string InternalName);

    /// <summary>The farm itself: state, batch undo, provisioning, field XML and CAML.</summary>
    internal static class Farm
    {
        internal static readonly object Sync = new();
        internal static readonly Coll<SiteS> Sites = new();
        internal static readonly HashSet<string> Directory = new(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, Coll<ProjectS>> Projects = new(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, Coll<CustomFieldS>> CustomFields = new(StringComparer.OrdinalIgnoreCase);
        internal static Guid TermStoreId = Guid.NewGuid();
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static List<Action> undo;

        internal static void Clear()
        {
            Sites.Clear();
            Directory.Clear();
            Projects.Clear();
            CustomFields.Clear();
            TermStoreId = Guid.NewGuid();
        }

        // ---- batches -------------------------------------------------------------------------

        internal static void OnUndo(Action a) => undo?.Add(a);

        internal static void Put(IDictionary<string, object> d, string k, object v)
        {
            if (undo != null)
            {
                bool had = d.TryGetValue(k, out var old);
                undo.Add(had ? () => d[k] = old : () => d.Remove(k));
            }
            d[k] = v;
        }

        /// <summary>Runs the writes of one batch; on the first error every change is undone.</summary>
        internal static void Apply(IEnumerable<Action> writes, Action afterwards)
        {
            // Writes of one batch are all or nothing here: when a write or a final load fails, the
            // undo log rolls back every change the batch made. SharePoint instead runs a CSOM
            // batch step by step without a transaction, so changes made before the failing step
            // stay on the server.
            undo = new List<Action>();
            try
            {
                foreach (var w in writes) w();
                afterwards();
            }
            catch
            {
                var log = undo;
                undo = null;
                for (int i = log.Count - 1; i >= 0; i--) log[i]();
                throw;
            }
            finally
            {
                undo = null;
            }
        }

        internal static ServerException Error(string message, string type = "Microsoft.SharePoint.SPException") => new(message, type);
        internal static ServerException NotFound(string what) => new(what + " does not exist.", "System.IO.FileNotFoundException");

        // ---- URLs -----------------------------------------------------------------------------

        internal static string Key(string url) => (url ?? "").Trim().TrimEnd('/').ToLowerInvariant();
        internal static bool Same(string a, string b) => string.Equals(NormPath(a), NormPath(b), StringComparison.OrdinalIgnoreCase);
        internal static string PathOf(string url)
        {
            var p = Uri.UnescapeDataString(new Uri(url).AbsolutePath).TrimEnd('/');
            return p.Length == 0 ? "/" : p;
        }
        internal static string Combine(string a, string b) => a.TrimEnd('/') + "/" + b.TrimStart('/');
        internal static string NormPath(string p)
        {
            if (p == null) return null;
            int start = p.IndexOf("://", StringComparison.Ordinal);
            start = start < 0 ? 0 : start + 3;
            var sb = new StringBuilder(p.Substring(0, start));
            for (int i = start; i < p.Length; i++)
                if (!(p[i] == '/' && sb.Length > 0 && sb[^1] == '/')) sb.Append(p[i]);
            var r = sb.ToString().TrimEnd('/');
            return r.Length == 0 ? "/" : r;
        }
        internal static string ParentOf(string path) => path.Substring(0, Math.Max(0, path.TrimEnd('/').LastIndexOf('/')));
        internal static string LeafOf(string path) => path.TrimEnd('/').Substring(path.TrimEnd('/').LastIndexOf('/') + 1);

        internal static IEnumerable<WebS> AllWebs(WebS w) => new[] { w }.Concat(w.Webs.SelectMany(AllWebs));
        internal static WebS FindWeb(string url)
        {
            var k = NormPath(Key(url));
            return Sites.SelectMany(s => AllWebs(s.RootWeb)).FirstOrDefault(w => NormPath(Key(w.Url)) == k);
        }
        internal static Coll<ProjectS> ProjectsOf(string pwaUrl) => Projects.TryGetValue(NormPath(Key(pwaUrl)), out var p) ? p : Projects[NormPath(Key(pwaUrl))] = new();
        internal static Coll<CustomFieldS> CustomFieldsOf(string pwaUrl) => CustomFields.TryGetValue(NormPath(Key(pwaUrl)), out var f) ? f : CustomFields[NormPath(Key(pwaUrl))] = new();

        internal static SiteS FindSite(string url)
        {
            var k = NormPath(Key(url));
            return Sites.FirstOrDefault(s => NormPath(Key(s.Url)) == k);
        }

        // ---- provisioning ---------------------------------------------------------------------

        internal static Guid Fixed(string name) => new(MD5.HashData(Encoding.UTF8.GetBytes("sharepoint-standin:" + name)));

        internal static SiteS CreateSite(string url, string title, int lcid, string template)
        {
            url = NormPath(url.Trim());
            if (FindWeb(url) != null) throw Error("A site already exists at URL " + url + ".");
            var site = new SiteS { Url = url };
            site.RootWeb = NewWeb(site, null, url, title, lcid, template);
            Sites.Add(site);
            return site;
        }

        internal static WebS NewWeb(SiteS site, WebS parent, string url, string title, int lcid, string template)
        {
            var web = new WebS { Site = site, Parent = parent, Url = url, Language = lcid == 0 ? 1033 : lcid, WebTemplate = (template ?? "STS").Split('#')[0] };
            bool nl = web.Language == 1043;
            web.Title = title;
            web.QuickLaunch.Add(new NavS { Title = "Home", Url = web.ServerRelativeUrl });
            web.TopNav.Add(new NavS { Title = "Home", Url = web.ServerRelativeUrl });
            web.Pages["Home.aspx"] = PnP.Core.Model.SharePoint.ClientSidePage.Stored("Home.aspx");
            if (parent != null)
            {
                parent.Webs.Add(web);
                return web;
            }
            web.UniquePerms = true;
            web.Fields.Add(NewField("Title", nl ? "Titel" : "Title", FieldType.Text));
            web.Fields.Add(NewField("FileLeafRef", nl ? "Naam" : "Name", FieldType.File));
            NewCt(web, "0x01", null, "Item", "List Content Types", "Title");
            NewCt(web, "0x0101", "0x01", "Document", "Document Content Types", "FileLeafRef", "Title");
            NewCt(web, "0x0120", "0x01", nl ? "Map" : "Folder", "Folder Content Types", "FileLeafRef", "Title");
            NewCt(web, "0x0120D520", "0x0120", nl ? "Documentset" : "Document Set", "Document Set Content Types", "FileLeafRef", "Title");
            var names = nl ? new[] { " - Eigenaars", " - Leden", " - Bezoekers" } : new[] { " Owners", " Members", " Visitors" };
            var roles = new[] { RoleType.Administrator, RoleType.Editor, RoleType.Reader };
            for (int i = 0; i < 3; i++)
            {
                var g = new PrincipalS { LoginName = title + names[i], Title = title + names[i], IsGroup = true };
                site.Groups.Add(g);
                var ra = new RoleAssignmentS { Member = g };
                ra.Roles.Add(roles[i]);
                web.RoleAssignments.Add(ra);
            }
            return web;
        }

        static FieldS NewField(string internalName, string title, FieldType kind, bool readOnly = false, bool hidden = false)
        {
            // Ids of the fields made here come from Fixed, a hash of the internal name. They stay
            // the same across Reset and between runs, but they are not the fixed ids that
            // SharePoint gives its own built-in fields such as Title or FileLeafRef.
            var f = new FieldS { Id = Fixed(internalName), InternalName = internalName, Kind = kind, TypeAsString = kind.ToString(), ReadOnly = readOnly };
            f.Title = title;
            f.Hidden = hidden;
            f.ShowInDisplayForm = f.ShowInEditForm = f.ShowInNewForm = true;
            return f;
        }

        static void NewCt(WebS web, string id, string parentId, string name, string group, params string[] fields)
        {
            var ct = new CtS { Id = id, ParentId = parentId, Web = web };
            ct.Name = name;
            ct.Group = group;
            foreach (var f in fields) ct.Links.Add(new LinkS { FieldId = Fixed(f), Name = f });
            web.ContentTypes.Add(ct);
        }

        static readonly (string Name, string Title, FieldType Kind, bool ReadOnly, bool Hidden)[] ListFields =
        {
            ("ID", "ID", FieldType.Counter, true, false), ("Title", "Title", FieldType.Text, false, false),
            ("Created", "Created", FieldType.DateTime, true, false), ("Modified", "Modified", FieldType.DateTime, true, false),
            ("Author", "Created By", FieldType.User, true, false), ("Editor", "Modified By", FieldType.User, true, false),
            ("ContentType", "Content Type", FieldType.Computed, false, false), ("ContentTypeId", "Content Type ID", FieldType.ContentTypeId, true, true),
            ("FileLeafRef", "Name", FieldType.File, false, false), ("FileRef", "URL Path", FieldType.Text, true, true),
            ("FSObjType", "Item Type", FieldType.Integer, true, true), ("LinkTitle", "Title", FieldType.Computed, true, false),
            ("LinkFilename", "Name", FieldType.Computed, true, false),
        };

        internal static ListS NewList(WebS web, string title, int template, string description, string urlLeaf = null)
        {
            if (web.Lists.Any(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)))
                throw Error("A list, survey, discussion board, or document library with the specified title already exists in this Web site.  Please choose another title.");
            var leaf = urlLeaf ?? new string((title ?? "").Where(char.IsLetterOrDigit).ToArray());
            if (leaf.Length == 0) leaf = "List";
            var baseLeaf = leaf;
            for (int n = 1; web.Lists.Any(l => string.Equals(l.Leaf, leaf, StringComparison.OrdinalIgnoreCase)); n++) leaf = baseLeaf + n;
            var list = new ListS { Web = web, Id = Guid.NewGuid(), TemplateType = template, Leaf = leaf };
            list.Title = title;
            list.Description = description;
            list.NextId = 1;
            bool nl = web.Language == 1043;
            foreach (var f in ListFields)
            {
                if (f.Name == "LinkFilename" && !list.IsLibrary) continue;
                var t = nl && f.Name is "Title" or "LinkTitle" ? "Titel" : f.Title;
                list.Fields.Add(NewField(f.Name, t, f.Kind, f.ReadOnly, f.Hidden));
            }
            foreach (var id in new[] { list.IsLibrary ? "0x0101" : "0x01", "0x0120" })
            {
                var ct = web.AvailableCts.FirstOrDefault(c => c.Id == id);
                if (ct != null) CopyCt(ct, list);
            }
            var view = new ViewS { Title = nl ? "Alle items" : "All Items", RowLimit = 30 };
            view.Fields.Add(list.IsLibrary ? "LinkFilename" : "LinkTitle");
            list.Views.Add(view);
            list.DefaultViewId = view.Id;
            foreach (var form in new[] { "DispForm.aspx", "EditForm.aspx", "NewForm.aspx" })
            {
                var page = new ItemS { List = list };
                page["FileRef"] = Combine(list.IsLibrary ? Combine(list.RootUrl, "Forms") : list.RootUrl, form);
                page["FileLeafRef"] = form;
                page.WebParts.Add(new WebPartS());
                list.Forms.Add(page);
            }
            web.Lists.Add(list);
            return list;
        }

        // ---- content types --------------------------------------------------------------------

        internal static CtS CreateCt(WebS web, CtS parent, string name, string group, string description)
        {
            var ct = new CtS { Id = parent.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant(), ParentId = parent.Id, Web = web };
            ct.Name = name;
            ct.Group = group;
            ct.Description = description;
            foreach (var l in parent.Links) ct.Links.Add(CopyLink(l));
            web.ContentTypes.Add(ct);
            return ct;
        }

        internal static CtS CopyCt(CtS src, ListS list)
        {
            var ct = new CtS { Id = src.Id + "00" + Guid.NewGuid().ToString("N").ToUpperInvariant(), ParentId = src.Id, Web = list.Web, List = list };
            ct.Name = src.Name;
            ct.Group = src.Group;
            ct.Description = src.Description;
            ct.DocumentTemplate = src.DocumentTemplate;
            foreach (var l in src.Links)
            {
                ct.Links.Add(CopyLink(l));
                EnsureListField(list, FieldOfLink(src, l));
            }
            list.ContentTypes.Add(ct);
            return ct;
        }

        /// <summary>Copies a content type into a root web under the same id, with the site columns it links.</summary>
        internal static CtS CopyCtToWeb(CtS src, WebS web)
        {
            var ct = new CtS { Id = src.Id, ParentId = src.ParentId, Web = web };
            ct.Name = src.Name;
            ct.Group = src.Group;
            ct.Description = src.Description;
            foreach (var l in src.Links)
            {
                ct.Links.Add(CopyLink(l));
                var f = FieldOfLink(src, l);
                if (f != null && web.SiteField(f.Id) == null) web.Fields.Add(f.Copy());
            }
            web.ContentTypes.Add(ct);
            return ct;
        }

        static LinkS CopyLink(LinkS l)
        {
            var c = new LinkS { FieldId = l.FieldId, Name = l.Name };
            c.Required = l.Required;
            return c;
        }

        internal static void EnsureListField(ListS list, FieldS f)
        {
            if (f != null && !list.Fields.Any(x => x.Id == f.Id || x.InternalName == f.InternalName)) list.Fields.Add(f.Copy());
        }

        internal static FieldS FieldOfLink(CtS ct, LinkS l) =>
            ct.List != null ? ct.List.Fields.FirstOrDefault(f => f.Id == l.FieldId) : ct.Web.SiteField(l.FieldId);

        internal static IEnumerable<FieldS> FieldsOf(CtS ct) => ct.Links.Select(l => FieldOfLink(ct, l)).Where(f => f != null);

        static readonly CtS SystemType = SystemCt();
        static CtS SystemCt()
        {
            var c = new CtS { Id = "0x" };
            c.Name = "System";
            return c;
        }

        internal static CtS ParentOf(CtS ct)
        {
            if (ct.ParentId == null) return ct.Id == "0x" ? null : SystemType;
            return ct.List?.ContentTypes.FirstOrDefault(c => c.Id == ct.ParentId) ?? ct.Web?.AvailableCts.FirstOrDefault(c => c.Id == ct.ParentId);
        }

        internal static IEnumerable<CtS> Descendants(CtS ct)
        {
            if (ct.Web == null) return Enumerable.Empty<CtS>();
            return AllWebs(ct.Web.Site.RootWeb).SelectMany(w => w.ContentTypes.Concat(w.Lists.SelectMany(l => l.ContentTypes)))
                .Where(c => c != ct && c.Id.Length > ct.Id.Length && c.Id.StartsWith(ct.Id, StringComparison.OrdinalIgnoreCase));
        }

        internal static void AddLink(CtS ct, FieldS f, bool failOnDuplicate)
        {
            if (ct.Links.Any(l => l.FieldId == f.Id))
            {
                if (failOnDuplicate) throw Error("A duplicate field name \"" + f.InternalName + "\" was found.");
                return;
            }
            ct.Links.Add(new LinkS { FieldId = f.Id, Name = f.InternalName });
            if (ct.List != null) EnsureListField(ct.List, f);
        }

        // ---- items, folders, files ------------------------------------------------------------

        internal static ItemS NewItem(ListS list, string folderUrl, string leaf, bool folder)
        {
            int id = list.NextId;
            list.NextId = id + 1;
            var it = new ItemS { Id = id, List = list };
            // Created and Modified take the local clock, while SharePoint reports these dates in
            // UTC through CSOM. Author and Editor are never filled, although SharePoint sets both
            // on every new item.
            it["Created"] = it["Modified"] = DateTime.Now;
            it["FSObjType"] = folder ? 1 : 0;
            leaf ??= id + "_.000";
            it["FileLeafRef"] = leaf;
            it["FileRef"] = Combine(folderUrl ?? list.RootUrl, leaf);
            var order = list.CtOrder;
            var ct = folder ? list.ContentTypes.FirstOrDefault(c => c.Id.StartsWith("0x0120"))
                : list.ContentTypes.FirstOrDefault(c => order != null && order.Count > 0 && c.Id == order[0]) ?? list.ContentTypes.FirstOrDefault(c => !c.Id.StartsWith("0x0120"));
            it["ContentTypeId"] = ct?.Id;
            if (folder) it["Title"] = leaf;
            list.Items.Add(it);
            return it;
        }

        internal static void SetValue(ItemS it, string name, object value)
        {
            var f = it.List.Field(name) ?? throw Error("Column '" + name + "' does not exist. It may have been deleted by another user.", "System.ArgumentException");
            if (name == "FileLeafRef")
            {
                Rename(it, Convert.ToString(value, Inv));
                return;
            }
            it[name] = Coerce(f, value, it.List.Web);
            it["Modified"] = DateTime.Now;
        }

        static void Rename(ItemS it, string leaf)
        {
            if (string.IsNullOrEmpty(leaf) || leaf.IndexOfAny(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|', '#', '%' }) >= 0)
                throw Error("The file or folder name \"" + leaf + "\" contains characters that are not permitted.");
            var oldRef = it.FileRef;
            var newRef = Combine(ParentOf(oldRef), leaf);
            if (!string.Equals(oldRef, newRef, StringComparison.Ordinal) && it.List.Items.Any(i => i != it && Same(i.FileRef, newRef)))
                throw Error("A file or folder with the name " + newRef + " already exists.");
            foreach (var d in it.List.Items.Where(i => i.FileRef.StartsWith(oldRef + "/", StringComparison.OrdinalIgnoreCase)))
                d["FileRef"] = newRef + d.FileRef.Substring(oldRef.Length);
            it["FileRef"] = newRef;
            it["FileLeafRef"] = leaf;
        }

        /// <summary>Converts a value to what the field type stores, or fails as the server does.</summary>
        static object Coerce(FieldS f, object v, WebS web)
        {
            if (v == null) return null;
            string s = v as string;
            switch (f.Kind)
            {
                case FieldType.Number:
                case FieldType.Currency:
                case FieldType.Integer:
                case FieldType.Counter:
                    if (s == "") return null;
                    // Integer and Counter values are stored as double, the same as Number and
                    // Currency, so reading them back gives a double. SharePoint returns Integer
                    // and Counter values as Int32. ID is not affected, because the indexer answers
                    // it from the int Id.
                    if (s == null && v is IConvertible && !(v is DateTime) && !(v is bool)) return Convert.ToDouble(v, Inv);
                    if (double.TryParse(s, NumberStyles.Float, Inv, out var d) || double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d)) return d;
                    throw Error("Invalid number value. A number field contains invalid data. Please check the value and try again.", "System.ArgumentException");
                case FieldType.DateTime:
                    if (v is DateTime dt) return dt;
                    if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out dt) || DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)) return dt;
                    throw Error("Invalid date/time value. A date/time field contains invalid data. Please check the value and try again.", "System.ArgumentException");
                case FieldType.Boolean:
                    if (v is bool b) return b;
                    if (s == "1" || s == "0") return s == "1";
                    if (bool.TryParse(s, out b)) return b;
                    throw Error("Invalid Boolean value.", "System.ArgumentException");
                case FieldType.Lookup:
                    if (s == "") return null;
                    int id = v is FieldLookupValue lv ? lv.LookupId : Convert.ToInt32(v, Inv);
                    var target = web.Lists.FirstOrDefault(l => Guid.TryParse(f.LookupList, out var g) && l.Id == g || string.Equals(l.Title, f.LookupList, StringComparison.OrdinalIgnoreCase));
                    var ti = target?.Items.FirstOrDefault(i => i.Id == id);
                    return new FieldLookupValue { LookupId = id, LookupValue = ti == null ? null : Convert.ToString(ti[f.ShowField ?? "Title"], Inv) };
                case FieldType.Invalid:
                    return v;
                default:
                    return v is string ? v : Convert.ToString(v, Inv);
            }
        }

        internal static ListS ListAt(WebS web, string serverRelativeUrl)
        {
            var p = NormPath(serverRelativeUrl);
            return AllWebs(web.Site.RootWeb).SelectMany(w => w.Lists)
                .Where(l => Same(p, l.RootUrl) || p.StartsWith(l.RootUrl + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(l => l.RootUrl.Length).FirstOrDefault();
        }

        /// <summary>A folder: the list's root folder when <c>Item</c> is null.</summary>
        internal sealed record FolderRef(ListS List, ItemS Item)
        {
            public string Url => Item == null ? List.RootUrl : Item.FileRef;
        }

        internal static FolderRef FindFolder(WebS web, string serverRelativeUrl)
        {
            var list = ListAt(web, serverRelativeUrl);
            if (list == null) return null;
            if (Same(serverRelativeUrl, list.RootUrl)) return new FolderRef(list, null);
            var it = list.Items.FirstOrDefault(i => i.IsFolder && Same(i.FileRef, serverRelativeUrl));
            return it == null ? null : new FolderRef(list, it);
        }

        /// <summary>A file of a library, or a form page (DispForm, EditForm, NewForm) of a list.</summary>
        internal static ItemS FindFile(WebS web, string serverRelativeUrl)
        {
            var list = ListAt(web, serverRelativeUrl);
            return list?.Items.FirstOrDefault(i => !i.IsFolder && list.IsLibrary && Same(i.FileRef, serverRelativeUrl))
                   ?? list?.Forms.FirstOrDefault(i => Same(i.FileRef, serverRelativeUrl));
        }

        /// <summary>The "Site Pages" library of a web, created when missing, with a file for each stored page.</summary>
        internal static ListS EnsureSitePages(WebS web)
        {
            var list = web.Lists.FirstOrDefault(l => l.TemplateType == 119) ?? NewList(web, "Site Pages", 119, null, "SitePages");
            foreach (var name in web.Pages.Keys.ToList().Where(n => FindFile(web, Combine(list.RootUrl, n)) == null))
                AddFile(new FolderRef(list, null), name, null, false);
            return list;
        }

        internal static FolderRef CreateFolder(FolderRef parent, string name)
        {
            var url = NormPath(Combine(parent.Url, name));
            var existing = FindFolder(parent.List.Web, url);
            if (existing != null) return existing;
            var p = FindFolder(parent.List.Web, ParentOf(url)) ?? throw NotFound("Folder " + ParentOf(url));
            if (p.List != parent.List) throw NotFound("Folder " + ParentOf(url));
            return new FolderRef(parent.List, NewItem(parent.List, p.Url, LeafOf(url), true));
        }

        internal static FolderRef EnsureFolderPath(WebS web, string webRelativeUrl)
        {
            var url = NormPath(Combine(web.ServerRelativeUrl, webRelativeUrl));
            var list = ListAt(web, url) ?? throw NotFound("List for " + url);
            var folder = new FolderRef(list, null);
            foreach (var part in url.Substring(list.RootUrl.Length).Split('/', StringSplitOptions.RemoveEmptyEntries))
                folder = CreateFolder(folder, part);
            return folder;
        }

        internal static ItemS AddFile(FolderRef folder, string url, byte[] content, bool overwrite)
        {
            var full = NormPath(url.StartsWith("/") ? url : Combine(folder.Url, url));
            if (!folder.List.IsLibrary) throw Error("Files can only be added to a document library.");
            var parent = FindFolder(folder.List.Web, ParentOf(full));
            if (parent == null || parent.List != folder.List) throw NotFound("Folder " + ParentOf(full));
            var existing = FindFile(folder.List.Web, full);
            if (existing != null)
            {
                if (!overwrite) throw Error("A file with the name " + full + " already exists.");
                existing.Content = content;
                existing["Modified"] = DateTime.Now;
                return existing;
            }
            var it = NewItem(folder.List, parent.Url, LeafOf(full), false);
            it.Content = content;
            return it;
        }

        internal static void DeleteItem(ItemS it)
        {
            foreach (var d in it.List.Items.Where(i => i.FileRef.StartsWith(it.FileRef + "/", StringComparison.OrdinalIgnoreCase)))
                it.List.Items.Remove(d);
            it.List.Items.Remove(it);
        }

        /// <summary>Id, title and version from an app package's AppManifest.xml (the file name when it has none).</summary>
        internal static (Guid Id, string Title, Version Version) ReadPackage(byte[] bytes, string fallbackTitle)
        {
            try
            {
                using var zip = new System.IO.Compression.ZipArchive(new MemoryStream(bytes));
                var entry = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith("AppManifest.xml", StringComparison.OrdinalIgnoreCase));
                if (entry != null)
                {
                    using var stream = entry.Open();
                    var x = XDocument.Load(stream).Root;
                    var title = x.Descendants().FirstOrDefault(e => e.Name.LocalName == "Title")?.Value ?? (string)x.Attribute("Name") ?? fallbackTitle;
                    return (Guid.TryParse((string)x.Attribute("ProductID"), out var id) ? id : Fixed("app:" + title), title,
                        Version.TryParse((string)x.Attribute("Version"), out var v) ? v : new Version(1, 0, 0, 0));
                }
            }
            catch (InvalidDataException)
            {
            }
            return (Fixed("app:" + fallbackTitle), fallbackTitle, new Version(1, 0, 0, 0));
        }

        // ---- field XML ------------------------------------------------------------------------

        /// <summary>
        /// Builds a field from its schema XML. The internal name comes from DisplayName (non-alphanumerics
        /// escaped as _xHHHH_, cut to 32 characters, a number added on a clash) unless the options ask to
        /// keep Name.
        /// </summary>
        internal static FieldS ParseField(string xml, IEnumerable<FieldS> existing, bool useName)
        {
            var x = XElement.Parse(xml);
            string A(string n) => (string)x.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals(n, StringComparison.OrdinalIgnoreCase));
            bool B(string n) => string.Equals(A(n), "TRUE", StringComparison.OrdinalIgnoreCase);
            var type = A("Type") ?? "Text";
            var display = A("DisplayName") ?? A("Name") ?? throw Error("The field schema has neither Name nor DisplayName.", "System.ArgumentException");
            var baseName = Encode(useName ? A("Name") ?? A("StaticName") ?? display : display);
            var taken = existing.Select(f => f.InternalName).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var name = baseName;
            for (int n = 0; taken.Contains(name); n++) name = baseName + n;
            var f = new FieldS
            {
                Id = Guid.TryParse(A("ID"), out var id) ? id : Guid.NewGuid(),
                InternalName = name,
                TypeAsString = type,
                Kind = Enum.TryParse<FieldType>(type, true, out var k) && Enum.IsDefined(k) ? k : FieldType.Invalid,
                Description = A("Description"),
                ReadOnly = B("ReadOnly"),
                Required = B("Required"),
                LookupList = A("List")?.Trim('{', '}'),
                ShowField = A("ShowField"),
                DefaultValue = (string)x.Elements().FirstOrDefault(e => e.Name.LocalName == "Default"),
            };
            f.Title = display;
            f.Group = A("Group");
            f.Hidden = B("Hidden");
            f.Indexed = B("Indexed");
            f.ShowInDisplayForm = f.ShowInEditForm = f.ShowInNewForm = true;
            f.Choices = x.Descendants().Where(e => e.Name.LocalName == "CHOICE").Select(e => e.Value).ToList();
            if (existing.Any(e => e.Id == f.Id)) throw Error("A duplicate field name \"" + f.Id + "\" was found.");
            return f;
        }

        static string Encode(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
                sb.Append(c < 128 && (char.IsLetterOrDigit(c) || c == '_') ? c.ToString() : "_x" + ((int)c).ToString("x4") + "_");
            var r = sb.ToString();
            return r.Length > 32 ? r.Substring(0, 32) : r;
        }

        // ---- CAML -----------------------------------------------------------------------------

        /// <summary>
        /// The items a CAML view selects: Where (Eq, Neq, Gt, Lt, Geq, Leq, Contains, BeginsWith, IsNull,
        /// IsNotNull, In, And, Or), OrderBy, RowLimit and Scope. An empty query reads the root folder.
        /// </summary>
        internal static List<ItemS> Query(ListS list, string viewXml)
        {
            IEnumerable<ItemS> items = list.Items;
            if (string.IsNullOrWhiteSpace(viewXml))
                return items.Where(i => Same(ParentOf(i.FileRef), list.RootUrl)).OrderBy(i => i.Id).ToList();
            var view = XElement.Parse(viewXml);
            if (view.Name.LocalName != "View") view = new XElement("View", view);
            var scope = (string)view.Attribute("Scope") ?? "";
            if (!scope.StartsWith("Recursive", StringComparison.OrdinalIgnoreCase))
                items = items.Where(i => Same(ParentOf(i.FileRef), list.RootUrl));
            else if (!scope.Equals("RecursiveAll", StringComparison.OrdinalIgnoreCase))
                items = items.Where(i => !i.IsFolder);
            var query = view.Element("Query");
            foreach (var fieldRef in query?.Descendants("FieldRef") ?? Enumerable.Empty<XElement>()) FieldOf(list, (string)fieldRef.Attribute("Name"));
            var where = query?.Element("Where")?.Elements().FirstOrDefault();
            // The filter runs over every item of the list, whatever the list's size or its indexed
            // columns. There is no list view threshold, which SharePoint enforces on large lists
            // by throttling queries that are not indexed.
            if (where != null) items = items.Where(i => Eval(list, where, i)).ToList();
            IOrderedEnumerable<ItemS> ordered = items.OrderBy(i => 0);
            foreach (var by in query?.Element("OrderBy")?.Elements("FieldRef") ?? Enumerable.Empty<XElement>())
            {
                var n = (string)by.Attribute("Name");
                bool desc = string.Equals((string)by.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                ordered = desc ? ordered.ThenByDescending(i => Sortable(i[n]), Comparer<object>.Create(CompareObjects))
                               : ordered.ThenBy(i => Sortable(i[n]), Comparer<object>.Create(CompareObjects));
            }
            var result = ordered.ThenBy(i => i.Id).ToList();
            if (int.TryParse((string)view.Element("RowLimit"), out var limit) && limit > 0) result = result.Take(limit).ToList();
            return result;
        }

        static FieldS FieldOf(ListS list, string name) =>
            list.Field(name) ?? throw Error("Field or property \"" + name + "\" does not exist.", "System.ArgumentException");

        static object Sortable(object v) => v is FieldLookupValue l ? l.LookupValue : v;
        static int CompareObjects(object a, object b) =>
            a == null ? (b == null ? 0 : -1) : b == null ? 1 : a.GetType() == b.GetType() && a is IComparable c ? c.CompareTo(b) : string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);

        static bool Eval(ListS list, XElement e, ItemS it)
        {
            switch (e.Name.LocalName)
            {
                case "And": return e.Elements().All(c => Eval(list, c, it));
                case "Or": return e.Elements().Any(c => Eval(list, c, it));
            }
            var fieldRef = e.Element("FieldRef") ?? throw Error("The CAML element " + e.Name.LocalName + " has no FieldRef.", "System.ArgumentException");
            var name = (string)fieldRef.Attribute("Name");
            var value = it[name];
            bool byId = string.Equals((string)fieldRef.Attribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            if (value is FieldLookupValue lv) value = byId ? lv.LookupId : lv.LookupValue;
            bool isNull = value == null || value as string == "";
            switch (e.Name.LocalName)
            {
                case "IsNull": return isNull;
                case "IsNotNull": return !isNull;
                case "In": return e.Element("Values")?.Elements("Value").Any(v => !isNull && Compare(value, v) == 0) ?? false;
            }
            var val = e.Element("Value");
            if (isNull) return e.Name.LocalName == "Neq";
            int? cmp = Compare(value, val);
            string sv = Convert.ToString(value, Inv), text = val?.Value ?? "";
            // Only the comparison elements in this switch and the ones above are evaluated. Other
            // CAML elements that SharePoint accepts, such as DateRangesOverlap, Membership or
            // Includes, fail here with an ArgumentException.
            return e.Name.LocalName switch
            {
                "Eq" => cmp == 0,
                "Neq" => cmp != 0,
                "Gt" => cmp > 0,
                "Lt" => cmp < 0,
                "Geq" => cmp >= 0,
                "Leq" => cmp <= 0,
                "Contains" => sv.Contains(text, StringComparison.OrdinalIgnoreCase),
                "BeginsWith" => sv.StartsWith(text, StringComparison.OrdinalIgnoreCase),
                _ => throw Error("The CAML element " + e.Name.LocalName + " is not supported.", "System.ArgumentException"),
            };
        }

        /// <summary>Compares a stored value with a CAML Value by its Type; null when they cannot be compared.</summary>
        static int? Compare(object stored, XElement value)
        {
            var type = (string)value?.Attribute("Type") ?? "Text";
            var text = value?.Value ?? "";
            if (type is "Number" or "Integer" or "Counter" or "Currency" || stored is double or int)
            {
                if (!double.TryParse(text, NumberStyles.Float, Inv, out var d)) return null;
                if (stored is string ss) return double.TryParse(ss, NumberStyles.Float, Inv, out var sd) ? sd.CompareTo(d) : null;
                return stored is double or int ? Convert.ToDouble(stored, Inv).CompareTo(d) : null;
            }
            if (type == "DateTime" || stored is DateTime)
            {
                if (!DateTime.TryParse(text, Inv, DateTimeStyles.None, out var d) || stored is not DateTime sd) return null;
                bool withTime = string.Equals((string)value.Attribute("IncludeTimeValue"), "TRUE", StringComparison.OrdinalIgnoreCase);
                return withTime ? sd.CompareTo(d) : sd.Date.CompareTo(d.Date);
            }
            if (type == "Boolean" || stored is bool)
                return Convert.ToBoolean(stored, Inv).CompareTo(text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase));
            return string.Compare(Convert.ToString(stored, Inv), text, StringComparison.OrdinalIgnoreCase);
        }
    }
}
