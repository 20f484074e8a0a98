// Stand-in for the SharePoint Online tenant administration client (Microsoft.Online.SharePoint.TenantAdministration)
// and the Project Server client (Microsoft.ProjectServer.Client), over the in-memory farm: site collections
// are created at once, hub sites are flags on them, projects are kept per project web URL.
using Microsoft.SharePoint.Client;
using SharePointStandIn;

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public enum DenyAddAndCustomizePagesStatus
    {
        Unknown = 0,
        Disabled = 1,
        Enabled = 2,
    }

    /// <summary>Parameters of Tenant.CreateSite.</summary>
    public class SiteCreationProperties
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string Owner { get; set; }
        public string Template { get; set; }
        public long StorageMaximumLevel { get; set; }
    }

    /// <summary>Tenant administration: site collections and hub sites.</summary>
    public class Tenant : ClientObject
    {
        public Tenant(ClientRuntimeContext context) : base(context, () => context, "Tenant")
        {
        }

        /// <summary>Creates the site collection when the batch runs; the operation is then complete.</summary>
        public SpoOperation CreateSite(SiteCreationProperties siteCreationProperties)
        {
            // Owner and StorageMaximumLevel are ignored and the locale is fixed at 1033.
            // SharePoint Online creates sites in the background, so the operation may be
            // incomplete after the first ExecuteQuery, while here it is complete as soon as the
            // batch runs.
            var (url, title, template) = (siteCreationProperties.Url, siteCreationProperties.Title, siteCreationProperties.Template);
            var op = new SpoOperation(Ctx);
            Ctx.Q(() =>
            {
                Farm.CreateSite(url, title, 1033, template);
                op.Done = true;
                Farm.OnUndo(() => op.Done = false);
            });
            return op;
        }

        /// <summary>
        /// includeDetail is ignored.
        /// </summary>
        public SiteProperties GetSitePropertiesByUrl(string url, bool includeDetail) => new(Ctx, () => Farm.FindSite(url), "Site " + url);

        public void RegisterHubSite(string siteUrl) => Ctx.Q(() =>
        {
            var site = Farm.FindSite(siteUrl) ?? throw Farm.NotFound("Site " + siteUrl);
            if (site.IsHub) throw Farm.Error("This site is already a HubSite.");
            site.IsHub = true;
        });

        public HubSiteProperties GetHubSitePropertiesByUrl(string hubSiteUrl) =>
            new(Ctx, () => Farm.FindSite(hubSiteUrl) is { IsHub: true } s ? s : null, "Hub site " + hubSiteUrl);

        public void ConnectSiteToHubSite(string siteUrl, string hubSiteUrl) => Ctx.Q(() =>
        {
            var site = Farm.FindSite(siteUrl) ?? throw Farm.NotFound("Site " + siteUrl);
            var hub = Farm.FindSite(hubSiteUrl);
            if (hub == null || !hub.IsHub) throw Farm.Error("The specified hub site " + hubSiteUrl + " does not exist.");
            site.HubUrl = hub.Url;
        });
    }

    /// <summary>A tenant operation; complete once its batch has run.</summary>
    public class SpoOperation : ClientObject
    {
        internal bool Done;

        internal SpoOperation(ClientRuntimeContext ctx) : base(ctx, () => ctx, "Operation")
        {
        }

        public bool IsComplete => Done;

        /// <summary>
        /// Does nothing here, because IsComplete already follows the batch; in the real client,
        /// RefreshLoad makes the next ExecuteQuery reload the operation.
        /// </summary>
        public void RefreshLoad()
        {
        }
    }

    /// <summary>Tenant-level properties of a site collection.</summary>
    public class SiteProperties : ClientObject
    {
        internal SiteProperties(ClientRuntimeContext ctx, Func<object> find, string what) : base(ctx, find, what, true)
        {
        }

        SiteS S => (SiteS)Backing;
        public string Url => S.Url;
        public DenyAddAndCustomizePagesStatus DenyAddAndCustomizePages { get => S.DenyAddAndCustomizePages; set => Ctx.Q(() => S.DenyAddAndCustomizePages = value); }

        /// <summary>
        /// Empty, because the setter queues its change itself; in the real client, changed site
        /// properties are sent only by Update.
        /// </summary>
        public void Update()
        {
        }
    }

    /// <summary>Properties of a hub site.</summary>
    public class HubSiteProperties : ClientObject
    {
        internal HubSiteProperties(ClientRuntimeContext ctx, Func<object> find, string what) : base(ctx, find, what, true)
        {
        }

        SiteS S => (SiteS)Backing;
        public string LogoUrl { get => S.HubLogoUrl; set => Ctx.Q(() => S.HubLogoUrl = value); }

        /// <summary>
        /// Empty, for the same reason as SiteProperties.Update.
        /// </summary>
        public void Update()
        {
        }
    }
}

namespace Microsoft.Online.SharePoint.TenantManagement
{
    internal static class TenantManagementNamespaceMarker
    {
    }
}

namespace Microsoft.ProjectServer.Client
{
    /// <summary>Context of a Project Web App; its projects are the ones kept for its URL.</summary>
    public class ProjectContext : ClientContext
    {
        ProjectCollection projects;

        public ProjectContext(string webFullUrl) : base(webFullUrl)
        {
        }

        public ProjectCollection Projects => projects ??= new ProjectCollection(this);

        /// <summary>The enterprise custom fields of the Project Web App (SharePointFarm.AddCustomField).</summary>
        public CustomFieldCollection CustomFields => new(this);

        /// <summary>Runs the queued project jobs.</summary>
        public void WaitForQueue(QueueJob job, int timeoutSeconds) => ExecuteQuery();
    }

    /// <summary>The published projects of a Project Web App.</summary>
    public class ProjectCollection : ClientObjectCollection<PublishedProject>
    {
        internal ProjectCollection(ProjectContext ctx)
            : base(ctx, () => Farm.Projects.TryGetValue(Farm.NormPath(Farm.Key(ctx.Url)), out var p) ? p : new Coll<ProjectS>(),
                   o => ((Coll<ProjectS>)o).Select(p => new PublishedProject(ctx, p)), "Project Web App")
        {
        }

        /// <summary>
        /// Submits nothing, because Add already queues the project; in Project Server, added
        /// projects are created only after Update and its queue job.
        /// </summary>
        public QueueJob Update() => new(Ctx);

        /// <summary>Adds a project when the batch runs; a name already taken fails.</summary>
        public PublishedProject Add(ProjectCreationInformation parameters)
        {
            var (id, name, description) = (parameters.Id, parameters.Name, parameters.Description);
            var project = new PublishedProject(Ctx, null);
            Ctx.Q(() =>
            {
                var projects = Farm.ProjectsOf(Ctx.Url);
                if (projects.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
                    throw Farm.Error("A project named " + name + " already exists.");
                var p = new ProjectS { Id = id, Description = description };
                p.Name = name;
                projects.Add(p);
                project.Bind(p);
            });
            return project;
        }
    }

    /// <summary>Parameters of ProjectCollection.Add.</summary>
    public class ProjectCreationInformation
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>The enterprise custom fields of a Project Web App.</summary>
    public class CustomFieldCollection : ClientObjectCollection<CustomField>
    {
        internal CustomFieldCollection(ProjectContext ctx)
            : base(ctx, () => Farm.CustomFieldsOf(ctx.Url), o => ((Coll<CustomFieldS>)o).Select(f => new CustomField(ctx, f)), "Project Web App")
        {
        }
    }

    /// <summary>An enterprise custom field.</summary>
    public class CustomField : ClientObject
    {
        internal CustomField(ClientRuntimeContext ctx, CustomFieldS field) : base(ctx, () => field, "Custom field")
        {
        }

        CustomFieldS F => (CustomFieldS)Backing;
        public string Name => F.Name;
        public string InternalName => F.InternalName;
    }

    /// <summary>A published project.</summary>
    public class PublishedProject : ClientObject
    {
        internal PublishedProject(ClientRuntimeContext ctx, ProjectS project) : base(ctx, () => project, "Project")
        {
        }

        internal ProjectS S => (ProjectS)Backing;
        public string Name => S.Name;
        public bool IsCheckedOut => S.CheckedOut;
        public DraftProject Draft => new(Ctx, this);

        public DraftProject CheckOut()
        {
            Ctx.Q(() =>
            {
                if (S.CheckedOut) throw Farm.Error("The project " + S.Name + " is checked out.");
                S.CheckedOut = true;
            });
            return new DraftProject(Ctx, this);
        }
    }

    /// <summary>The checked-out draft of a project.</summary>
    public class DraftProject : ClientObject
    {
        readonly PublishedProject project;

        internal DraftProject(ClientRuntimeContext ctx, PublishedProject project) : base(ctx, () => project.S, "Project")
        {
            this.project = project;
        }

        public string Name { get => project.S.DraftName ?? project.S.Name; set => Ctx.Q(() => project.S.DraftName = value); }

        /// <summary>Stores the value on the project; it must be checked out.</summary>
        public void SetCustomFieldValue(string internalName, object value) => Ctx.Q(() =>
        {
            var p = project.S;
            if (!p.CheckedOut) throw Farm.Error("The project " + p.Name + " is not checked out.");
            Farm.Put(p.CustomFields, internalName, value);
        });

        /// <summary>
        /// Empty, because the Name setter and SetCustomFieldValue queue their changes directly; in
        /// Project Server, draft changes are sent by Update.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// force is ignored.
        /// </summary>
        public QueueJob CheckIn(bool force)
        {
            Ctx.Q(() =>
            {
                project.S.CheckedOut = false;
                project.S.DraftName = null;
            });
            return new QueueJob(Ctx);
        }

        public QueueJob Publish(bool checkIn)
        {
            Ctx.Q(() =>
            {
                var p = project.S;
                if (p.DraftName != null) p.Name = p.DraftName;
                if (checkIn)
                {
                    p.CheckedOut = false;
                    p.DraftName = null;
                }
            });
            return new QueueJob(Ctx);
        }
    }

    /// <summary>A queued Project Server job.</summary>
    public class QueueJob : ClientObject
    {
        internal QueueJob(ClientRuntimeContext ctx) : base(ctx, () => ctx, "Queue job")
        {
        }
    }

    /// <summary>Parameters of a lookup table entry.</summary>
    public class LookupEntryCreationInformation
    {
        public Guid Id { get; set; }
        public LookupEntryValue Value { get; set; }
        public decimal SortIndex { get; set; }
    }

    /// <summary>The value of a lookup table entry.</summary>
    public class LookupEntryValue
    {
        public string TextValue { get; set; }
    }
}
