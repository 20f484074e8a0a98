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
        /// "managesite" gives the base URL), the unique keys of "Site Management" (managesite) and "List
        /// Management" (managelist), the methods "Create list" (CreateList: listName = the item's name,
        /// templateID 100, a view "Apps overview" showing Title, Title indexed) and "Update list" (UpdateList: listName = the logged list id, listProperties/List
        /// Title = the item's name) with their input parameters, the validated list name "Apps", and the
        /// portal logged as exported by the application unless <paramref name="portalExported"/> is false.
        /// </summary>
        public static ExportModel ProvisioningModel(IGenericDatabase db, string siteUrl, bool portalExported = true)
        {
            var m = ViewExportModel(db, siteUrl);
            int component = MetaItemType(db, "Component");
            var properties = new ItemPropertyAction(db, null);
            void Set(int itemId, int propertyId, string value) => properties.Put(new ItemPropertyPutRequest { ItemId = itemId, MetaItemPropertyId = propertyId, ValueWord = value });
            int Property(int metaItemId, string name) => MetaItemProperty(db, metaItemId, name, MetaItemPropertyValueType.FreeValue);

            // The application: where the base URL comes from and the tenant's URLs.
            int wsa = new ItemRepository(db).GetById(m.Office365).MetaItemId;
            foreach (var (name, value) in new[] { ("getbaseurlfromservice", "true"), ("serviceforbaseurl", "managetenant"), ("baseurl", TenantUrl),
                ("adminurl", "https://contoso-admin.sharepoint.test"), ("contenthuburl", "https://contoso.sharepoint.test/sites/hub") })
            {
                Set(m.Office365, Property(wsa, name), value);
            }

            // The unique keys: the web service's names the tenant (its export log holds the base URL).
            Set(m.SharePoint, Property(new ItemRepository(db).GetById(m.SharePoint).MetaItemId, "UniqueKey"), "managetenant");
            int uniqueKey = Property(m.WebMethodGroup, "UniqueKey");
            Set(m.SiteManagement, uniqueKey, "managesite");
            Set(m.ListManagement, uniqueKey, "managelist");

            // Methods, their input parameters (Type, IsAttribute, DefaultValue, ConstantValue,
            // IncludeValueFromExportLog) and the output parameter type the code looks up.
            int method = MetaItem(db, "WebMethod", component, m.Perspective);
            int type = Property(method, "Type"), methodName = Property(method, "MethodName"), dynamicUrl = Property(method, "CreateDynamicURL");
            int input = MetaItem(db, "InputParameter", MetaItemType(db, "InputParameter"), m.Perspective);
            MetaItem(db, "OutputParameter", MetaItemType(db, "OutputParameter"), m.Perspective);
            int parameter = MetaItem(db, "Parameter", component, m.Perspective);
            int dto = MetaItem(db, "Dto", component, m.Perspective);
            var keys = new[] { "Type", "IsAttribute", "DefaultValue", "ConstantValue", "IncludeValueFromExportLog" };
            var parameterProperties = keys.ToDictionary(k => k, k => Property(parameter, k));
            int Parameter(int parentId, string name, params (string key, string value)[] values)
            {
                int id = PostedItem(db, parameter, name, parentId);
                foreach (var (key, value) in values.Append(("IsAttribute", "true")))
                {
                    Set(id, parameterProperties[key], value);
                }
                return id;
            }
            int Method(string name, string methodType, string fullName, int group)
            {
                int id = PostedItem(db, method, name, group);
                Set(id, type, methodType);
                Set(id, methodName, fullName);
                Set(id, dynamicUrl, "true");
                return PostedItem(db, input, "Parameters", id);
            }

            int create = Method("Create list", "Create", "CreateList", m.ListManagement);
            Parameter(create, "listName", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));
            Parameter(create, "templateID", ("Type", "constant"), ("ConstantValue", "100"));
            Parameter(create, "Views", ("Type", "constant"), ("ConstantValue", "[{\"viewName\":\"Apps overview\",\"columns\":[\"Title\"]}]"));
            Parameter(create, "Indexes", ("Type", "constant"), ("ConstantValue", "[\"Title\"]"));

            int update = Method("Update list", "Update", "UpdateList", m.ListManagement);
            Parameter(update, "listName", ("IncludeValueFromExportLog", "true"));
            int listProperties = PostedItem(db, dto, "listProperties", update);
            Parameter(PostedItem(db, dto, "List", listProperties), "Title", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));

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
    }
}
