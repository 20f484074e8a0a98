// Stand-in for the SharePoint client object model (CSOM), namespace Microsoft.SharePoint.Client: sites, webs,
// navigation, groups, users, role assignments, features and app instances over the in-memory farm.
using SharePointStandIn;

namespace Microsoft.SharePoint.Client
{
    /// <summary>A site collection.</summary>
    public class Site : ClientObject
    {
        Web rootWeb;

        internal Site(ClientRuntimeContext ctx, Func<object> find) : base(ctx, find, "Site", true)
        {
        }

        internal SiteS S => (SiteS)Backing;
        public string Url => S.Url;
        public Web RootWeb => rootWeb ??= new Web(Ctx, () => S.RootWeb);
        public FeatureCollection Features => new(Ctx, () => S.Features);
    }

    /// <summary>A web (site); its state lives in the farm under its URL.</summary>
    public class Web : ClientObject
    {
        ListCollection lists;
        RoleAssignmentCollection roleAssignments;
        Navigation navigation;

        internal Web(ClientRuntimeContext ctx, Func<object> find) : base(ctx, find, "Web", true)
        {
        }

        internal WebS S => (WebS)Backing;
        public Guid Id => S.Id;
        public string Url => S.Url;
        public string ServerRelativeUrl => S.ServerRelativeUrl;
        public int Language => S.Language;
        public string WebTemplate => S.WebTemplate;
        public string Title { get => S.Title; set => Ctx.Q(() => S.Title = value); }
        public string MasterUrl { get => S.MasterUrl; set => Ctx.Q(() => S.MasterUrl = value); }
        public string CustomMasterUrl { get => S.CustomMasterUrl; set => Ctx.Q(() => S.CustomMasterUrl = value); }
        public string SiteLogoUrl { get => S.SiteLogoUrl; set => Ctx.Q(() => S.SiteLogoUrl = value); }
        public ListCollection Lists => lists ??= new ListCollection(Ctx, () => S);
        public FieldCollection Fields => new(Ctx, () => S);
        public ContentTypeCollection ContentTypes => new(Ctx, () => S, o => ((WebS)o).ContentTypes);
        public ContentTypeCollection AvailableContentTypes => new(Ctx, () => S, o => ((WebS)o).AvailableCts);
        public WebCollection Webs => new(Ctx, this);
        public Web ParentWeb => new(Ctx, () => S.Parent);
        public Navigation Navigation => navigation ??= new Navigation(Ctx, this);
        public GroupCollection SiteGroups => new(Ctx, () => S.Site);
        public RoleAssignmentCollection RoleAssignments => roleAssignments ??= new RoleAssignmentCollection(Ctx, this);
        public RoleDefinitionCollection RoleDefinitions => new(Ctx, () => S);
        public FeatureCollection Features => new(Ctx, () => S.Features);

        public File GetFileByServerRelativeUrl(string serverRelativeUrl) =>
            new(Ctx, () => Farm.FindFile(S, serverRelativeUrl), "File " + serverRelativeUrl);

        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl) =>
            new(Ctx, () => Farm.FindFolder(S, serverRelativeUrl), "Folder " + serverRelativeUrl);

        /// <summary>Resolves a login from the user directory (SharePointFarm.AddUser) into a site user.</summary>
        public User EnsureUser(string logonName)
        {
            var user = new User(Ctx, () => null, "User " + logonName);
            Ctx.Q(() =>
            {
                var site = S.Site;
                if (!Farm.Directory.Contains(logonName ?? ""))
                    throw Farm.Error("The specified user " + logonName + " could not be found.");
                var p = site.Users.FirstOrDefault(u => string.Equals(u.LoginName, logonName, StringComparison.OrdinalIgnoreCase));
                if (p == null)
                {
                    p = new PrincipalS { LoginName = logonName, Title = logonName };
                    site.Users.Add(p);
                }
                user.Bind(p);
            });
            return user;
        }

        /// <summary>
        /// clearSubscopes is ignored in this stub: child webs keep their own permissions. In
        /// SharePoint, passing true also resets every child object to inherit from this web.
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes) => Ctx.Q(() =>
        {
            var w = S;
            if (w.UniquePerms || w.Parent == null) return;
            if (copyRoleAssignments)
            {
                foreach (var ra in w.Parent.EffectiveRoles)
                {
                    var copy = new RoleAssignmentS { Member = ra.Member };
                    foreach (var r in ra.Roles) copy.Roles.Add(r);
                    w.RoleAssignments.Add(copy);
                }
            }
            w.UniquePerms = true;
        });

        /// <summary>Installs an app package on this web (recorded as an app instance).</summary>
        public AppInstance LoadAndInstallApp(Stream appPackageStream)
        {
            var ms = new MemoryStream();
            appPackageStream.CopyTo(ms);
            var package = Farm.ReadPackage(ms.ToArray(), (appPackageStream as FileStream)?.Name is string n ? Path.GetFileNameWithoutExtension(n) : "App");
            var app = new AppInstance(Ctx, () => null);
            Ctx.Q(() =>
            {
                S.AppInstances.Add(package.Title);
                app.Bind(package.Title);
            });
            return app;
        }

        /// <summary>
        /// This stub does nothing here, because each property setter on Web already queues its
        /// change through Ctx.Q. In SharePoint, setters only record the new values, and Web.Update
        /// is the call that queues them to be sent on the next ExecuteQuery.
        /// </summary>
        public void Update()
        {
        }

        public void DeleteObject() => Ctx.Q(() =>
        {
            var w = S;
            if (w.Parent == null) throw Farm.Error("The root web of a site collection cannot be deleted this way.");
            if (w.Webs.Count > 0) throw Farm.Error("Error deleting Web site \"" + w.ServerRelativeUrl + "\". You can't delete a site that has subsites.");
            w.Parent.Webs.Remove(w);
        });
    }

    /// <summary>The sub webs of a web.</summary>
    public class WebCollection : ClientObjectCollection<Web>
    {
        readonly Web parent;

        internal WebCollection(ClientRuntimeContext ctx, Web parent)
            : base(ctx, () => parent.S, o => ((WebS)o).Webs.Select(w => new Web(ctx, () => w)), "Web")
        {
            this.parent = parent;
        }

        public Web Add(WebCreationInformation parameters)
        {
            var (leaf, title, description, template, language) = (parameters.Url, parameters.Title, parameters.Description, parameters.WebTemplate, parameters.Language);
            var web = new Web(Ctx, () => null);
            Ctx.Q(() =>
            {
                var p = parent.S;
                var url = Farm.Combine(p.Url, leaf);
                if (Farm.FindWeb(url) != null) throw Farm.Error("The Web site address \"" + Farm.PathOf(url) + "\" is already in use.");
                var w = Farm.NewWeb(p.Site, p, url, title, language == 0 ? p.Language : language, template);
                w.Description = description;
                web.Bind(w);
            });
            return web;
        }
    }

    /// <summary>The navigation of a web.</summary>
    public class Navigation : ClientObject
    {
        NavigationNodeCollection quickLaunch, topNavigationBar;

        internal Navigation(ClientRuntimeContext ctx, Web web) : base(ctx, () => web.S, "Web", true)
        {
        }

        WebS W => (WebS)Backing;
        public NavigationNodeCollection QuickLaunch => quickLaunch ??= new NavigationNodeCollection(Ctx, () => W.QuickLaunch);
        public NavigationNodeCollection TopNavigationBar => topNavigationBar ??= new NavigationNodeCollection(Ctx, () => W.TopNav);
        public bool UseShared { get => W.UseShared; set => Ctx.Q(() => W.UseShared = value); }
    }

    /// <summary>Ordered nodes; a new node goes after PreviousNode, else last (AsLastNode) or first.</summary>
    public class NavigationNodeCollection : ClientObjectCollection<NavigationNode>
    {
        internal NavigationNodeCollection(ClientRuntimeContext ctx, Func<Coll<NavS>> nodes)
            : base(ctx, () => nodes(), o => ((Coll<NavS>)o).Select(n => new NavigationNode(ctx, n, (Coll<NavS>)o)), "Navigation")
        {
        }

        public NavigationNode Add(NavigationNodeCreationInformation parameters)
        {
            var (title, url, last, previous) = (parameters.Title, parameters.Url, parameters.AsLastNode, parameters.PreviousNode);
            var node = new NavigationNode(Ctx, null, null);
            Ctx.Q(() =>
            {
                var nodes = (Coll<NavS>)Backing;
                var n = new NavS { Title = title, Url = url };
                if (previous != null)
                {
                    int i = nodes.IndexOf((NavS)previous.Backing);
                    if (i < 0) throw Farm.Error("The previous node is not in this collection.", "System.ArgumentException");
                    nodes.Insert(i + 1, n);
                }
                else if (last) nodes.Add(n);
                else nodes.Insert(0, n);
                node.Bind(n);
                node.Parent = nodes;
            });
            return node;
        }
    }

    /// <summary>A navigation node.</summary>
    public class NavigationNode : ClientObject
    {
        internal Coll<NavS> Parent;

        internal NavigationNode(ClientRuntimeContext ctx, NavS node, Coll<NavS> parent) : base(ctx, () => node, "Navigation node")
        {
            Parent = parent;
        }

        NavS N => (NavS)Backing;
        public string Title => N.Title;
        public string Url => N.Url;
        public NavigationNodeCollection Children => new(Ctx, () => N.Children);
        public void DeleteObject() => Ctx.Q(() => Parent.Remove(N));
    }

    /// <summary>A user or group.</summary>
    public class Principal : ClientObject
    {
        internal Principal(ClientRuntimeContext ctx, Func<object> find, string what) : base(ctx, find, what)
        {
        }

        internal PrincipalS P => (PrincipalS)Backing;
        public string LoginName => P.LoginName;
        public string Title => P.Title;
    }

    /// <summary>A site user.</summary>
    public class User : Principal
    {
        internal User(ClientRuntimeContext ctx, Func<object> find, string what) : base(ctx, find, what)
        {
        }
    }

    /// <summary>A site group.</summary>
    public class Group : Principal
    {
        internal Group(ClientRuntimeContext ctx, Func<object> find, string what) : base(ctx, find, what)
        {
        }

        public UserCollection Users => new(Ctx, this);

        /// <summary>
        /// This Update does nothing in this stub. AddUser on the group's Users already queues its
        /// change. In SharePoint, Group.Update is the call that sends changed group properties to
        /// the server.
        /// </summary>
        public void Update()
        {
        }
    }

    /// <summary>The groups of a site collection.</summary>
    public class GroupCollection : ClientObjectCollection<Group>
    {
        internal GroupCollection(ClientRuntimeContext ctx, Func<object> site)
            : base(ctx, site, o => ((SiteS)o).Groups.Select(g => new Group(ctx, () => g, "Group")), "Site")
        {
        }

        public Group GetByName(string name) => new(Ctx, () => ((SiteS)Backing).Groups.FirstOrDefault(g => string.Equals(g.Title, name, StringComparison.OrdinalIgnoreCase)), "Group '" + name + "'");
    }

    /// <summary>The users of a group.</summary>
    public class UserCollection : ClientObjectCollection<User>
    {
        readonly Group group;

        internal UserCollection(ClientRuntimeContext ctx, Group group)
            : base(ctx, () => group.P, o => ((PrincipalS)o).Users.Select(u => new User(ctx, () => u, "User")), "Group")
        {
            this.group = group;
        }

        public User AddUser(User user)
        {
            Ctx.Q(() =>
            {
                var g = group.P;
                var u = user.P;
                if (!g.Users.Contains(u)) g.Users.Add(u);
            });
            return user;
        }
    }

    /// <summary>The role assignments of a web (its parent's while it inherits).</summary>
    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        readonly Web web;

        internal RoleAssignmentCollection(ClientRuntimeContext ctx, Web web)
            : base(ctx, () => web.S, o => ((WebS)o).EffectiveRoles.Select(r => new RoleAssignment(ctx, r)), "Web")
        {
            this.web = web;
        }

        /// <summary>Gives a principal roles on a web with its own permissions.</summary>
        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings)
        {
            var roles = roleBindings.Roles.ToList();
            var result = new RoleAssignment(Ctx, null);
            Ctx.Q(() =>
            {
                var w = web.S;
                if (!w.UniquePerms && w.Parent != null)
                    throw Farm.Error("This operation is not allowed on an object that inherits permissions.");
                var member = principal.P;
                var ra = w.RoleAssignments.FirstOrDefault(r => r.Member == member);
                if (ra == null)
                {
                    ra = new RoleAssignmentS { Member = member };
                    w.RoleAssignments.Add(ra);
                }
                foreach (var r in roles.Where(r => !ra.Roles.Contains(r))) ra.Roles.Add(r);
                result.Bind(ra);
            });
            return result;
        }
    }

    /// <summary>A principal and its roles.</summary>
    public class RoleAssignment : ClientObject
    {
        internal RoleAssignment(ClientRuntimeContext ctx, RoleAssignmentS ra) : base(ctx, () => ra, "Role assignment")
        {
        }

        RoleAssignmentS R => (RoleAssignmentS)Backing;
        public Principal Member => new(Ctx, () => R.Member, "Principal");
        public RoleDefinitionBindingCollection RoleDefinitionBindings => new(Ctx, R.Roles);
    }

    /// <summary>The roles given in one role assignment.</summary>
    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        internal readonly List<RoleType> Roles = new();

        public RoleDefinitionBindingCollection(ClientRuntimeContext context) : base(context, () => context, null)
        {
        }

        internal RoleDefinitionBindingCollection(ClientRuntimeContext context, IEnumerable<RoleType> roles) : this(context)
        {
            Roles.AddRange(roles);
        }

        internal override List<RoleDefinition> Snapshot() => Roles.Select(r => new RoleDefinition(Ctx, r)).ToList();

        public void Add(RoleDefinition roleDefinition) => Roles.Add(roleDefinition.RoleTypeKind);
    }

    /// <summary>A permission level.</summary>
    public class RoleDefinition : ClientObject
    {
        internal RoleDefinition(ClientRuntimeContext ctx, RoleType kind) : base(ctx, () => kind, "Role definition")
        {
            RoleTypeKind = kind;
        }

        public RoleType RoleTypeKind { get; }
    }

    /// <summary>The permission levels of a web.</summary>
    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        internal RoleDefinitionCollection(ClientRuntimeContext ctx, Func<object> web)
            : base(ctx, web, o => Enum.GetValues<RoleType>().Where(r => r != RoleType.None).Select(r => new RoleDefinition(ctx, r)), "Web", true)
        {
        }

        public RoleDefinition GetByType(RoleType roleType) => new(Ctx, roleType);
    }

    /// <summary>The activated features of a site or web.</summary>
    public class FeatureCollection : ClientObject
    {
        internal FeatureCollection(ClientRuntimeContext ctx, Func<object> features) : base(ctx, features, "Features", true)
        {
        }

        /// <summary>
        /// force and featdefScope are ignored, and an id that is already in the collection is kept
        /// silently. In SharePoint, activating a feature that is already active without force fails
        /// when the query runs. The SharePoint method also returns the activated Feature, while
        /// this one returns nothing.
        /// </summary>
        public void Add(Guid featureId, bool force, FeatureDefinitionScope featdefScope) => Ctx.Q(() =>
        {
            var features = (Coll<Guid>)Backing;
            if (!features.Contains(featureId)) features.Add(featureId);
        });
    }

    /// <summary>An app installed on a web.</summary>
    public class AppInstance : ClientObject
    {
        internal AppInstance(ClientRuntimeContext ctx, Func<object> find) : base(ctx, find, "App instance")
        {
        }
    }

    /// <summary>Lists the apps installed on a web.</summary>
    public static class AppCatalog
    {
        public static ClientObjectCollection<AppInstance> GetAppInstances(ClientRuntimeContext context, Web web) =>
            new(context, () => web.S, o => ((WebS)o).AppInstances.Select(a => new AppInstance(context, () => a)), "Web", true);
    }
}
