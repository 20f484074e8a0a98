using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Seeds for the provisioning export (P14): the web-method model that SharePointExportAction.Post reads
    /// on top of <see cref="ViewExportModel"/>.
    /// </summary>
    public static partial class Seed
    {
        private const string TenantUrl = "https://contoso.sharepoint.test/";

        /// <summary>
        /// <see cref="ViewExportModel"/> plus: the application's URL settings (the portal's service
        /// "managesite" gives the base URL) and online mode ("office365 cloud"), the method group properties
        /// "UniqueKey" and "Order" (child groups with an order are walked), the unique keys of "Site Management" (managesite) and "List
        /// Management" (managelist), the methods "Create list" (CreateList: listName = the item's name,
        /// templateID 100, a view "Apps overview" showing Title, Title indexed) and "Update list" (UpdateList: listName = the logged list id, listProperties/List
        /// Title = the item's name) with their input parameters, the validated list name "Apps", and the
        /// portal logged as exported by the application unless <paramref name="portalExported"/> is false.
        /// </summary>
        public static ExportModel ProvisioningModel(IGenericDatabase db, string siteUrl, bool portalExported = true)
        {
            var m = ViewExportModel(db, siteUrl);
            int component = MetaItemType(db, "Component");
            void Set(int itemId, int propertyId, string value) => SetProperty(db, itemId, propertyId, value);
            int Property(int metaItemId, string name) => MetaItemProperty(db, metaItemId, name, MetaItemPropertyValueType.FreeValue);

            // The application: where the base URL comes from and the tenant's URLs.
            int wsa = new ItemRepository(db).GetById(m.Office365).MetaItemId;
            foreach (var (name, value) in new[] { ("getbaseurlfromservice", "true"), ("serviceforbaseurl", "managetenant"), ("baseurl", TenantUrl),
                ("adminurl", "https://contoso-admin.sharepoint.test"), ("contenthuburl", "https://contoso.sharepoint.test/sites/hub"), ("office365 cloud", "true") })
            {
                Set(m.Office365, Property(wsa, name), value);
            }

            // The unique keys: the web service's names the tenant (its export log holds the base URL).
            Set(m.SharePoint, Property(new ItemRepository(db).GetById(m.SharePoint).MetaItemId, "UniqueKey"), "managetenant");
            int uniqueKey = Property(m.WebMethodGroup, "UniqueKey");
            Property(m.WebMethodGroup, "Order");
            Set(m.SiteManagement, uniqueKey, "managesite");
            Set(m.ListManagement, uniqueKey, "managelist");

            // Methods, their input parameters (Type, IsAttribute, DefaultValue, ConstantValue,
            // IncludeValueFromExportLog, GetFromRoot, GetFromRootService, Combine Parent) and the output
            // parameter type the code looks up.
            int method = MetaItem(db, "WebMethod", component, m.Perspective);
            foreach (var name in new[] { "Type", "MethodName", "CreateDynamicURL" })
            {
                Property(method, name);
            }
            MetaItem(db, "InputParameter", MetaItemType(db, "InputParameter"), m.Perspective);
            MetaItem(db, "OutputParameter", MetaItemType(db, "OutputParameter"), m.Perspective);
            int parameter = MetaItem(db, "Parameter", component, m.Perspective);
            MetaItem(db, "Dto", component, m.Perspective);
            foreach (var key in new[] { "Type", "IsAttribute", "DefaultValue", "ConstantValue", "IncludeValueFromExportLog", "GetFromRoot", "GetFromRootService", "Combine Parent" })
            {
                Property(parameter, key);
            }
            int Method(string name, string methodType, string fullName, int group) => WebMethod(db, name, methodType, fullName, group);
            void Parameter(int parentId, string name, params (string key, string value)[] values) => WebParameter(db, parentId, name, values);

            int create = Method("Create list", "Create", "CreateList", m.ListManagement);
            Parameter(create, "listName", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));
            Parameter(create, "templateID", ("Type", "constant"), ("ConstantValue", "100"));
            Parameter(create, "Views", ("Type", "constant"), ("ConstantValue", "[{\"viewName\":\"Apps overview\",\"columns\":[\"Title\"]}]"));
            Parameter(create, "Indexes", ("Type", "constant"), ("ConstantValue", "[\"Title\"]"));

            int update = Method("Update list", "Update", "UpdateList", m.ListManagement);
            Parameter(update, "listName", ("IncludeValueFromExportLog", "true"));
            Parameter(Dto(db, Dto(db, update, "listProperties"), "List"), "Title", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));

            // "Create site" (CreateSite: a team site named after the item, under the site of its parent).
            int createSite = Method("Create site", "Create", "CreateSite", m.SiteManagement);
            Parameter(createSite, "Title", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));
            Parameter(createSite, "urlName", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));
            Parameter(createSite, "templateName", ("Type", "constant"), ("ConstantValue", "STS#3"));
            Parameter(createSite, "lcid", ("Type", "constant"), ("ConstantValue", "1033"));
            new ItemMetaitemRelationRepository(db).Add(new ItemMetaitemRelation { ItemId = m.SiteManagement, MetaitemId = new ItemRepository(db).GetById(m.Portal).MetaItemId, Status = Live });

            var views = new Actions.ViewActions.ViewAction(db, null);
            views.ValidateWord(m.AppsList);
            // An earlier provisioning export by the application put the portal on SharePoint.
            if (portalExported)
            {
                var logs = new AppExportLogRepository(db);
                int tenant = logs.Add(new ApplicationExportLog { ItemIdChild = m.SharePoint, ItemIdParent = m.Office365, ItemIdService = m.SharePoint, ResponseData = TenantUrl, ApplicationId = m.Office365, Status = Live }).Id;
                logs.Add(new ApplicationExportLog { ItemIdChild = m.Portal, ItemIdParent = m.Office365, ItemIdService = m.SiteManagement, RelationId = tenant, ResponseData = siteUrl, ApplicationId = m.Office365, Status = Live });
            }
            return m;
        }

        /// <summary>A site item with a validated name under the portal in the service tree ("Site Management"); returns its id.</summary>
        public static int SubSite(IGenericDatabase db, ExportModel m, string name)
        {
            int site = PostedItem(db, new ItemRepository(db).GetById(m.Portal).MetaItemId, name);
            new Actions.ViewActions.ViewAction(db, null).ValidateWord(site);
            new ItemServiceRelationRepository(db).Add(new ItemServiceRelation { ItemId = site, ServiceId = m.SiteManagement, ParentItemServiceId = m.SiteRelation, Status = Live });
            return site;
        }

        /// <summary>Ids of the content type model.</summary>
        public sealed class ContentTypeModel
        {
            public int ContentTypeManagement, Invoice, Owner;
        }

        /// <summary>
        /// On top of <see cref="ProvisioningModel"/>: the meta item "ContentType" with the property "Owner"; the method groups "ContentType Management"
        /// (managecontenttype, under "Site Management": CreateContentType named after the item, parent 0x01,
        /// group "Provisioned", in the site itself), its child "ContentType Column Management"
        /// (ManageContentTypeColumn: CreateColumn for the properties chosen as columns) and "ContentType For
        /// List" (managecontenttypeforlist, under "List Management": the content type logged under
        /// managecontenttype applied to the parent list); the content type "Invoice" under the portal, its
        /// columns and the list "Apps" in the service tree, with "Owner" chosen as its column.
        /// </summary>
        public static ContentTypeModel ContentTypes(IGenericDatabase db, ExportModel m)
        {
            var c = new ContentTypeModel();
            int contentType = MetaItem(db, "ContentType", MetaItemType(db, "Component"), m.Perspective);
            c.Owner = MetaItemProperty(db, contentType, "Owner", MetaItemPropertyValueType.FreeValue);
            int order = PropertyId(db, m.WebMethodGroup, "Order");
            int Group(string name, int parentId, string uniqueKey)
            {
                int id = PostedItem(db, m.WebMethodGroup, name, parentId);
                SetProperty(db, id, PropertyId(db, m.WebMethodGroup, "UniqueKey"), uniqueKey);
                SetProperty(db, id, order, "1");
                new ItemMetaitemRelationRepository(db).Add(new ItemMetaitemRelation { ItemId = id, MetaitemId = contentType, Status = Live });
                return id;
            }
            c.ContentTypeManagement = Group("ContentType Management", m.SiteManagement, "managecontenttype");
            int columns = Group("ContentType Column Management", c.ContentTypeManagement, "ManageContentTypeColumn");
            int forList = Group("ContentType For List", m.ListManagement, "managecontenttypeforlist");

            int create = WebMethod(db, "Create content type", "Create", "CreateContentType", c.ContentTypeManagement);
            WebParameter(db, create, "DisplayName", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));
            foreach (var (name, value) in new[] { ("onlineParentType", "0x01"), ("PublishToHub", "No"), ("PublishToSiteCollection", "No") })
            {
                WebParameter(db, create, name, ("Type", "constant"), ("ConstantValue", value));
            }
            int properties = Dto(db, Dto(db, create, "contentTypeProperties"), "ContentType");
            WebParameter(db, properties, "Group", ("Type", "constant"), ("ConstantValue", "Provisioned"));
            WebParameter(db, properties, "Name", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));
            WebMethod(db, "Create column", "Create", "CreateColumn", columns);
            int apply = WebMethod(db, "Apply content type", "Create", "ApplyContentTypeToList", forList);
            WebParameter(db, apply, "contentTypeId", ("GetFromRoot", "true"), ("GetFromRootService", "managecontenttype"));
            WebParameter(db, apply, "listName", ("IncludeValueFromExportLog", "true"), ("Combine Parent", "true"));

            c.Invoice = PostedItem(db, contentType, "Invoice");
            SetProperty(db, c.Invoice, c.Owner, "Finance");
            new Actions.ViewActions.ViewAction(db, null).ValidateWord(c.Invoice);
            var relations = new ItemRelationRepository(db);
            relations.Add(new ItemRelation { FromItemId = c.Invoice, ToItemId = c.ContentTypeManagement, Status = Live });
            relations.Add(new ItemRelation { FromItemId = c.Invoice, ToItemId = columns, Status = Live });
            new Actions.ExportActions.MetaItemPropertyForSpColumnAction(db, null).Post(new Actions.ExportActions.SPColumnPostRequest { Id = c.Owner, ItemId = c.Invoice, IsColumnExported = true });
            var tree = new ItemServiceRelationRepository(db);
            int site = tree.Add(new ItemServiceRelation { ItemId = c.Invoice, ServiceId = c.ContentTypeManagement, ParentItemServiceId = m.SiteRelation, Status = Live }).Id;
            tree.Add(new ItemServiceRelation { ItemId = c.Invoice, ServiceId = columns, ParentItemServiceId = site, Status = Live });
            tree.Add(new ItemServiceRelation { ItemId = c.Invoice, ServiceId = forList, ParentItemServiceId = m.ListRelation, Status = Live });
            return c;
        }

        /// <summary>
        /// A site collection under a tenant in the service tree: "Tenant Management" (managetenant, under the web
        /// service, no methods: its item's name is the base URL) with the tenant item named after the base URL, and
        /// below it "SiteCollection Management" (managesitecollection: CreateSiteCollection with Url and Title = the
        /// item's name, template STS#3, lcid 1033, the application's admin URL) with the item; returns (tenant, item).
        /// </summary>
        public static (int tenant, int collection) SiteCollection(IGenericDatabase db, ExportModel m, string name)
        {
            int uniqueKey = PropertyId(db, m.WebMethodGroup, "UniqueKey");
            int tenantManagement = PostedItem(db, m.WebMethodGroup, "Tenant Management", m.SharePoint);
            SetProperty(db, tenantManagement, uniqueKey, "managetenant");
            int management = PostedItem(db, m.WebMethodGroup, "SiteCollection Management", tenantManagement);
            SetProperty(db, management, uniqueKey, "managesitecollection");
            SetProperty(db, management, PropertyId(db, m.WebMethodGroup, "Order"), "1");
            int create = WebMethod(db, "Create site collection", "Create", "CreateSiteCollection", management);
            WebParameter(db, create, "Url", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));
            WebParameter(db, create, "Title", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));
            WebParameter(db, create, "templateName", ("Type", "constant"), ("ConstantValue", "STS#3"));
            WebParameter(db, create, "lcid", ("Type", "constant"), ("ConstantValue", "1033"));
            WebParameter(db, create, "adminURL", ("Type", "string"));

            int tenantMeta = MetaItem(db, "Tenant", MetaItemType(db, "Component"), m.Perspective);
            int site = new ItemRepository(db).GetById(m.Portal).MetaItemId;
            var configuration = new ItemMetaitemRelationRepository(db);
            configuration.Add(new ItemMetaitemRelation { ItemId = tenantManagement, MetaitemId = tenantMeta, Status = Live });
            configuration.Add(new ItemMetaitemRelation { ItemId = management, MetaitemId = site, Status = Live });
            int tenant = PostedItem(db, tenantMeta, TenantUrl);
            int collection = PostedItem(db, site, name);
            var views = new Actions.ViewActions.ViewAction(db, null);
            views.ValidateWord(tenant);
            views.ValidateWord(collection);
            var tree = new ItemServiceRelationRepository(db);
            int tenantRelation = tree.Add(new ItemServiceRelation { ItemId = tenant, ServiceId = tenantManagement, Status = Live }).Id;
            tree.Add(new ItemServiceRelation { ItemId = collection, ServiceId = management, ParentItemServiceId = tenantRelation, Status = Live });
            return (tenant, collection);
        }

        /// <summary>
        /// A page item under the portal in the service tree: "Page Management" (managepage, under "Site
        /// Management": CreatePage with pageName = the item's name and the layout <paramref name="layout"/>);
        /// returns the item's id.
        /// </summary>
        public static int Page(IGenericDatabase db, ExportModel m, string name, string layout)
        {
            int management = PostedItem(db, m.WebMethodGroup, "Page Management", m.SiteManagement);
            SetProperty(db, management, PropertyId(db, m.WebMethodGroup, "UniqueKey"), "managepage");
            int create = WebMethod(db, "Create page", "Create", "CreatePage", management);
            WebParameter(db, create, "pageName", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));
            WebParameter(db, create, "pageLayoutInfo", ("Type", "constant"), ("ConstantValue", layout));
            int pageMeta = MetaItem(db, "Page", MetaItemType(db, "Component"), m.Perspective);
            new ItemMetaitemRelationRepository(db).Add(new ItemMetaitemRelation { ItemId = management, MetaitemId = pageMeta, Status = Live });
            int page = PostedItem(db, pageMeta, name);
            new Actions.ViewActions.ViewAction(db, null).ValidateWord(page);
            new ItemServiceRelationRepository(db).Add(new ItemServiceRelation { ItemId = page, ServiceId = management, ParentItemServiceId = m.SiteRelation, Status = Live });
            return page;
        }

        /// <summary>
        /// A document library with a folder in the service tree: "Library Management" (managedocumentlibrary,
        /// under "Site Management": CreateList with listName = the item's name, template 101) with the library
        /// item <paramref name="library"/> under the portal, and "Folder Management" (managefolder, under it:
        /// CreateFolder with listName = the library's logged id, folderPath = the parent folder path from the
        /// export log, folderName = the item's name) with the folder item <paramref name="folder"/> under the
        /// library, so that exporting the library also creates the folder; returns (library, folder).
        /// </summary>
        public static (int library, int folder) LibraryFolder(IGenericDatabase db, ExportModel m, string library, string folder)
        {
            int uniqueKey = PropertyId(db, m.WebMethodGroup, "UniqueKey");
            int libraries = PostedItem(db, m.WebMethodGroup, "Library Management", m.SiteManagement);
            SetProperty(db, libraries, uniqueKey, "managedocumentlibrary");
            int createLibrary = WebMethod(db, "Create library", "Create", "CreateList", libraries);
            WebParameter(db, createLibrary, "listName", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));
            WebParameter(db, createLibrary, "templateID", ("Type", "constant"), ("ConstantValue", "101"));
            int folders = PostedItem(db, m.WebMethodGroup, "Folder Management", libraries);
            SetProperty(db, folders, uniqueKey, "managefolder");
            SetProperty(db, folders, PropertyId(db, m.WebMethodGroup, "Order"), "1");
            int createFolder = WebMethod(db, "Create folder", "Create", "CreateFolder", folders);
            WebParameter(db, createFolder, "listName", ("IncludeValueFromExportLog", "true"), ("Combine Parent", "true"));
            WebParameter(db, createFolder, "folderPath", ("Type", "string"), ("IncludeValueFromExportLog", "true"), ("Combine Parent", "true"));
            WebParameter(db, createFolder, "folderName", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));

            int folderMeta = MetaItem(db, "Folder", MetaItemType(db, "Component"), m.Perspective);
            var configuration = new ItemMetaitemRelationRepository(db);
            configuration.Add(new ItemMetaitemRelation { ItemId = libraries, MetaitemId = m.ListMeta, Status = Live });
            configuration.Add(new ItemMetaitemRelation { ItemId = folders, MetaitemId = folderMeta, Status = Live });
            int libraryItem = PostedItem(db, m.ListMeta, library);
            int folderItem = PostedItem(db, folderMeta, folder);
            var views = new Actions.ViewActions.ViewAction(db, null);
            views.ValidateWord(libraryItem);
            views.ValidateWord(folderItem);
            var tree = new ItemServiceRelationRepository(db);
            int libraryRelation = tree.Add(new ItemServiceRelation { ItemId = libraryItem, ServiceId = libraries, ParentItemServiceId = m.SiteRelation, Status = Live }).Id;
            tree.Add(new ItemServiceRelation { ItemId = folderItem, ServiceId = folders, ParentItemServiceId = libraryRelation, Status = Live });
            return (libraryItem, folderItem);
        }

        /// <summary>A web method (Type, MethodName, CreateDynamicURL) under a method group; returns its "Parameters" item.</summary>
        private static int WebMethod(IGenericDatabase db, string name, string methodType, string fullName, int groupId)
        {
            int method = MetaItemId(db, "WebMethod");
            int id = PostedItem(db, method, name, groupId);
            foreach (var (property, value) in new[] { ("Type", methodType), ("MethodName", fullName), ("CreateDynamicURL", "true") })
            {
                SetProperty(db, id, PropertyId(db, method, property), value);
            }
            return PostedItem(db, MetaItemId(db, "InputParameter"), "Parameters", id);
        }

        /// <summary>An input parameter (an attribute) with its settings under a method's parameters or a Dto.</summary>
        private static void WebParameter(IGenericDatabase db, int parentId, string name, params (string key, string value)[] values)
        {
            int parameter = MetaItemId(db, "Parameter");
            int id = PostedItem(db, parameter, name, parentId);
            foreach (var (key, value) in values.Append(("IsAttribute", "true")))
            {
                SetProperty(db, id, PropertyId(db, parameter, key), value);
            }
        }

        /// <summary>A Dto (a child element) under a method's parameters or another Dto; returns its id.</summary>
        private static int Dto(IGenericDatabase db, int parentId, string name) => PostedItem(db, MetaItemId(db, "Dto"), name, parentId);

        private static int MetaItemId(IGenericDatabase db, string name) => new MetaItemRepository(db).GetMetaItemByName(name).First().Id;
    }
}
