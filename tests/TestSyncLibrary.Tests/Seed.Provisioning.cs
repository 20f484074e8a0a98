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
            foreach (var (name, value) in new[] { ("getbaseurlfromservice", "true"), ("serviceforbaseurl", "managesite"), ("baseurl", siteUrl),
                ("adminurl", "https://contoso-admin.sharepoint.test"), ("contenthuburl", "https://contoso.sharepoint.test/sites/hub") })
            {
                Set(m.Office365, Property(wsa, name), value);
            }

            // The method groups' unique keys.
            int uniqueKey = Property(m.WebMethodGroup, "UniqueKey");
            Set(m.SiteManagement, uniqueKey, "managesite");
            Set(m.ListManagement, uniqueKey, "managelist");

            // Methods, their input parameters (Type, IsAttribute, DefaultValue, ConstantValue,
            // IncludeValueFromExportLog) and the output parameter type the code looks up.
            int method = MetaItem(db, "WebMethod", component, m.Perspective);
            int type = Property(method, "Type"), methodName = Property(method, "MethodName");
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
            int Method(string name, string methodType, string fullName)
            {
                int id = PostedItem(db, method, name, m.ListManagement);
                Set(id, type, methodType);
                Set(id, methodName, fullName);
                return PostedItem(db, input, "Parameters", id);
            }

            int create = Method("Create list", "Create", "CreateList");
            Parameter(create, "listName", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));
            Parameter(create, "templateID", ("Type", "constant"), ("ConstantValue", "100"));
            Parameter(create, "Views", ("Type", "constant"), ("ConstantValue", "[{\"viewName\":\"Apps overview\",\"columns\":[\"Title\"]}]"));
            Parameter(create, "Indexes", ("Type", "constant"), ("ConstantValue", "[\"Title\"]"));

            int update = Method("Update list", "Update", "UpdateList");
            Parameter(update, "listName", ("IncludeValueFromExportLog", "true"));
            int listProperties = PostedItem(db, dto, "listProperties", update);
            Parameter(PostedItem(db, dto, "List", listProperties), "Title", ("Type", "string"), ("DefaultValue", "{{ItemName}}"));

            new Actions.ViewActions.ViewAction(db, null).ValidateWord(m.AppsList);
            // An earlier provisioning export by the application put the portal on SharePoint.
            if (portalExported)
            {
                new AppExportLogRepository(db).Add(new ApplicationExportLog { ItemIdChild = m.Portal, ItemIdParent = m.Office365, ItemIdService = m.SiteManagement, ResponseData = siteUrl, ApplicationId = m.Office365, Status = Live });
            }
            return m;
        }
    }
}
