using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Seeds for the SharePoint export jobs: the web service with its method groups, a site that an
    /// earlier export put on SharePoint, and a list item whose combined view goes to a SharePoint list.
    /// </summary>
    public static partial class Seed
    {
        /// <summary>Ids of the export model.</summary>
        public sealed class ExportModel
        {
            public int Perspective, WebMethodGroup, Application, ListMeta, Owner;
            public int SharePoint, SiteManagement, ListManagement, Portal, AppsList, User, View, Office365;
            public int SiteRelation, ListRelation, ListConfigRelation;
            public string SiteUrl;
        }

        /// <summary>
        /// Meta items WebService (type WebserviceType) > WebMethodGroup, Site, List, Application (with an
        /// "Owner" property) and WebServiceApplication (of its own type, with a "username" property); method
        /// groups "Site Management" > "List Management" of the web service "SharePoint"; the site "Portal"
        /// exported to <paramref name="siteUrl"/> by the application "EvveVo Office365" (related to the web
        /// service); the list "Apps" under the portal in the service tree, and
        /// the applications "Billing" and "CRM" shown by the combined view "Apps view".
        /// </summary>
        public static ExportModel ViewExportModel(IGenericDatabase db, string siteUrl)
        {
            var m = new ExportModel { SiteUrl = siteUrl };
            m.Perspective = EnterprisePerspective(db, "Enterprise", "Perspective", out _);
            int component = MetaItemType(db, "Component");
            int webService = MetaItem(db, "WebService", MetaItemType(db, "WebserviceType"), m.Perspective);
            // The console tools look the method groups up under meta item 24.
            var metaItems = new MetaItemRepository(db);
            while (metaItems.Add(new MetaItem { Type = component, Status = Deleted, Style = "{}" }).Id < 23) { }
            m.WebMethodGroup = MetaItem(db, "WebMethodGroup", component, m.Perspective, webService);
            int site = MetaItem(db, "Site", component, m.Perspective);
            m.ListMeta = MetaItem(db, "List", component, m.Perspective);
            m.Application = MetaItem(db, "Application", component, m.Perspective);
            int wsa = MetaItem(db, "WebServiceApplication", MetaItemType(db, "WebServiceApplication"), m.Perspective);
            int answer = MetaItem(db, "Answer", component, m.Perspective);
            int user = MetaItem(db, "User", component, m.Perspective);
            MetaItem(db, "Views", component, m.Perspective);
            int viewType = MetaItem(db, "ViewType", component, m.Perspective);

            var properties = new MetaItemPropertyAction(db, null);
            properties.Post(new MetaItemPropertyPostRequest { MetaItemId = wsa, Name = "username", ValueType = "FreeValue", DefaultWordValue = "admin@contoso.test" }).Wait();
            properties.Post(new MetaItemPropertyPostRequest { MetaItemId = m.Application, Name = "Owner", ValueType = "FreeValue", DefaultWordValue = "Nobody" }).Wait();
            m.Owner = new MetaItemPropertyRepository(db).GetAll().Single(p => p.MetaItemId == m.Application).Id;

            var items = new ItemAction(db, null, 1);
            int Item(int metaItemId, string name, int parentId = 0) => items.Post(new ItemPostRequest { MetaItemId = metaItemId, Name = name, ParentId = parentId }).Id;
            int sharePoint = m.SharePoint = Item(webService, "SharePoint");
            m.SiteManagement = Item(m.WebMethodGroup, "Site Management", sharePoint);
            m.ListManagement = Item(m.WebMethodGroup, "List Management", m.SiteManagement);
            m.Portal = Item(site, "Portal");
            m.AppsList = Item(m.ListMeta, "Apps");
            Item(m.Application, "Billing");
            Item(m.Application, "CRM");
            int application = m.Office365 = Item(wsa, "EvveVo Office365");
            new ItemRelationRepository(db).Add(new ItemRelation { FromItemId = application, ToItemId = sharePoint, Status = Live });
            m.User = Item(user, "Tester");
            int yes = Item(answer, "Yes");
            var views = new ViewAction(db, null);
            views.ValidateWord(yes);

            // The service tree: the portal under "Site Management", the list under the portal.
            var relations = new ItemServiceRelationRepository(db);
            m.SiteRelation = relations.Add(new ItemServiceRelation { ItemId = m.Portal, ServiceId = m.SiteManagement, Status = Live }).Id;
            m.ListRelation = relations.Add(new ItemServiceRelation { ItemId = m.AppsList, ServiceId = m.ListManagement, ParentItemServiceId = m.SiteRelation, Status = Live }).Id;

            // "List Management" configures lists (meta item List): showOnQuickLaunch = Yes.
            m.ListConfigRelation = new ItemMetaitemRelationRepository(db).Add(new ItemMetaitemRelation { ItemId = m.ListManagement, MetaitemId = m.ListMeta, Status = Live }).Id;
            int quickLaunch = new ItemMetaitemRelationPropertyRepository(db).Add(new ItemMetaitemRelationProperty { ItemMetaitemRelationId = m.ListConfigRelation, Sequence = 1, ValueType = (int)MetaItemPropertyValueType.Object, ValueMetaItemId = answer, Status = Live }).Id;
            var propertyWords = new ItemMetaitemRelationPropertyWordRepository(db);
            propertyWords.Add(new ItemMetaitemRelationPropWord { ItemMetaitemRelationPropertyId = quickLaunch, WordId = Word(db, "showOnQuickLaunch"), WordPurpose = (int)WordPurpose.Name, Status = Live });
            propertyWords.Add(new ItemMetaitemRelationPropWord { ItemMetaitemRelationPropertyId = quickLaunch, ObjectItemId = "[{\"Id\":" + yes + "}]", WordPurpose = 4, Status = Live });

            // An earlier site export left the portal's URL in the export log.
            new AppExportLogRepository(db).Add(new ApplicationExportLog { ItemIdChild = m.Portal, ItemIdParent = 0, ItemIdService = m.SiteManagement, ResponseData = siteUrl, ApplicationId = application, Status = Live });

            // The combined view: applications with their name (the Title) and owner.
            string viewJson = "{\"Id\":" + m.Application + ",\"Name\":\"Application\",\"ViewProperties\":["
                + "{\"Id\":-1,\"Name\":\"Name\",\"DisplayName\":\"Application\",\"Sequence\":1,\"IsSelected\":true,\"MetaItemId\":" + m.Application + "},"
                + "{\"Id\":" + m.Owner + ",\"Name\":\"Owner\",\"DisplayName\":\"Owner\",\"Sequence\":2,\"IsSelected\":true,\"MetaItemId\":" + m.Application + "}]}";
            m.View = views.Post(new ViewPostRequest { Name = "Apps view", TypeId = Item(viewType, "CustomGridView"), StartPointMetaItemId = m.Application, ViewJSON = viewJson, OrgId = 1, ReturnDataInResponse = false }).Id;
            return m;
        }

        /// <summary>Ids of the column model.</summary>
        public sealed class ColumnModel
        {
            public int ContentType, Invoice, Owner, Reviewed, Category, ColumnManagement;
        }

        /// <summary>
        /// The content type meta item "ContentType" with the properties "Owner" and "Reviewed" in the category
        /// "General", and its item "Invoice", related to the method groups "ContentType Management" and its
        /// child "ContentType Column Management".
        /// </summary>
        public static ColumnModel ExportColumnModel(IGenericDatabase db)
        {
            var m = new ColumnModel();
            int perspective = EnterprisePerspective(db, "Enterprise", "Perspective", out _);
            int component = MetaItemType(db, "Component");
            int webMethodGroup = MetaItem(db, "WebMethodGroup", component, perspective);
            m.ContentType = MetaItem(db, "ContentType", component, perspective);
            var items = new ItemAction(db, null, 1);
            int Item(int metaItemId, string name, int parentId = 0) => items.Post(new ItemPostRequest { MetaItemId = metaItemId, Name = name, ParentId = parentId }).Id;
            m.Category = Item(MetaItem(db, "Category", component, perspective), "General");
            var properties = new MetaItemPropertyAction(db, null);
            properties.Post(new MetaItemPropertyPostRequest { MetaItemId = m.ContentType, Name = "Owner", ValueType = "FreeValue", CategoryId = m.Category }).Wait();
            properties.Post(new MetaItemPropertyPostRequest { MetaItemId = m.ContentType, Name = "Reviewed", ValueType = "FreeValue", CategoryId = m.Category }).Wait();
            var ids = new MetaItemPropertyRepository(db).GetAll().Where(p => p.MetaItemId == m.ContentType).OrderBy(p => p.Id).Select(p => p.Id).ToList();
            (m.Owner, m.Reviewed) = (ids[0], ids[1]);
            // The meta item's default category order (a category id of 0 is ignored).
            properties.Post(new MetaItemPropertyCategorySequencePostRequest { MetaItemId = m.ContentType, CategoryIds = new List<int> { 0, m.Category } });

            int management = Item(webMethodGroup, "ContentType Management");
            m.ColumnManagement = Item(webMethodGroup, "ContentType Column Management", management);
            m.Invoice = Item(m.ContentType, "Invoice");
            var relations = new ItemRelationRepository(db);
            relations.Add(new ItemRelation { FromItemId = m.Invoice, ToItemId = management, Status = Live });
            relations.Add(new ItemRelation { FromItemId = m.Invoice, ToItemId = m.ColumnManagement, Status = Live });
            return m;
        }

        /// <summary>
        /// A page "Home" under the method group "Page Management", and a web part meta item "Banner" whose
        /// property "Title text" defaults to "Welcome"; returns (page, web part, property).
        /// </summary>
        public static (int page, int webPart, int property) PageModel(IGenericDatabase db)
        {
            int perspective = EnterprisePerspective(db, "Enterprise", "Perspective", out _);
            int component = MetaItemType(db, "Component");
            int webPart = MetaItem(db, "Banner", component, perspective);
            new MetaItemPropertyAction(db, null).Post(new MetaItemPropertyPostRequest { MetaItemId = webPart, Name = "Title text", ValueType = "FreeValue", DefaultWordValue = "Welcome" }).Wait();
            var items = new ItemAction(db, null, 1);
            int pageManagement = items.Post(new ItemPostRequest { MetaItemId = MetaItem(db, "WebMethodGroup", component, perspective), Name = "Page Management" }).Id;
            int home = items.Post(new ItemPostRequest { MetaItemId = MetaItem(db, "Page", component, perspective), Name = "Home" }).Id;
            new ItemServiceRelationRepository(db).Add(new ItemServiceRelation { ItemId = home, ServiceId = pageManagement, Status = Live });
            return (home, webPart, new MetaItemPropertyRepository(db).GetAll().Single(p => p.MetaItemId == webPart).Id);
        }

        /// <summary>
        /// What the content-type console tool reads: the application "EvveVo Office365" (with a user name),
        /// the method groups "SiteCollection Management" and "ContentType Management sitecollectie" under
        /// meta item 24 (the id the console tools look them up by), the site "Portal" exported to
        /// <paramref name="siteUrl"/> and its content type "Invoice" logged with <paramref name="storedId"/>;
        /// returns the content type's export log id.
        /// </summary>
        public static int ContentTypeUpdateModel(IGenericDatabase db, string siteUrl, string storedId)
        {
            int perspective = EnterprisePerspective(db, "Enterprise", "Perspective", out _);
            int component = MetaItemType(db, "Component");
            var metaItems = new MetaItemRepository(db);
            while (metaItems.Add(new MetaItem { Type = component, Status = Deleted, Style = "{}" }).Id < 23) { }
            int webMethodGroup = MetaItem(db, "WebMethodGroup", component, perspective);
            int wsa = MetaItem(db, "WebServiceApplication", component, perspective);
            MetaItemProperty(db, wsa, "username", MetaItemPropertyValueType.FreeValue, "admin@contoso.test");
            var items = new ItemAction(db, null, 1);
            int Item(int metaItemId, string name) => items.Post(new ItemPostRequest { MetaItemId = metaItemId, Name = name }).Id;
            Item(wsa, "EvveVo Office365");
            int siteCollectionManagement = Item(webMethodGroup, "SiteCollection Management");
            int contentTypeManagement = Item(webMethodGroup, "ContentType Management sitecollectie");
            int portal = Item(MetaItem(db, "Site", component, perspective), "Portal");
            int invoice = Item(MetaItem(db, "ContentType", component, perspective), "Invoice");
            var logs = new AppExportLogRepository(db);
            logs.Add(new ApplicationExportLog { ItemIdChild = portal, ItemIdParent = 0, ItemIdService = siteCollectionManagement, ResponseData = siteUrl, Status = Live });
            return logs.Add(new ApplicationExportLog { ItemIdChild = invoice, ItemIdParent = portal, ItemIdService = contentTypeManagement, ResponseData = storedId, Status = Live }).Id;
        }

        /// <summary>
        /// The console view sync on top of <see cref="ViewExportModel"/>: the portal under "SiteCollection
        /// Management" (exported there), the list "Apps" under "List Management sitecollectie", and its
        /// relation to "ListManagement Configuration Columns" whose property "ListViewName" names "Apps view".
        /// </summary>
        public static void ViewSyncModel(IGenericDatabase db, ExportModel m)
        {
            var items = new ItemAction(db, null, 1);
            int Item(int metaItemId, string name, int parentId) => items.Post(new ItemPostRequest { MetaItemId = metaItemId, Name = name, ParentId = parentId }).Id;
            int siteCollectionManagement = Item(m.WebMethodGroup, "SiteCollection Management", m.SharePoint);
            int listManagement = Item(m.WebMethodGroup, "List Management sitecollectie", siteCollectionManagement);
            int configuration = Item(m.WebMethodGroup, "ListManagement Configuration Columns", m.SharePoint);
            int viewName = Item(m.ListMeta, "Apps view", 0);
            new AppExportLogRepository(db).Add(new ApplicationExportLog { ItemIdChild = m.Portal, ItemIdParent = 0, ItemIdService = siteCollectionManagement, ResponseData = m.SiteUrl, Status = Live });
            var relations = new ItemServiceRelationRepository(db);
            int site = relations.Add(new ItemServiceRelation { ItemId = m.Portal, ServiceId = siteCollectionManagement, ParentItemServiceId = m.SiteRelation, Status = Live }).Id;
            relations.Add(new ItemServiceRelation { ItemId = m.AppsList, ServiceId = listManagement, ParentItemServiceId = site, Status = Live });

            // The method group meta item is found by its name word as a meta item word.
            var words = new WordRepository(db);
            var groupWord = words.GetById(new MetaItemWordRepository(db).GetAll().First(w => w.MetaItemId == m.WebMethodGroup).WordId);
            groupWord.SemanticWordId = (int)SemanticWord.MetaItem;
            words.Update(groupWord);

            int configRelation = new ItemMetaitemRelationRepository(db).Add(new ItemMetaitemRelation { ItemId = configuration, MetaitemId = m.ListMeta, Status = Live }).Id;
            int listViewName = new ItemMetaitemRelationPropertyRepository(db).Add(new ItemMetaitemRelationProperty { ItemMetaitemRelationId = configRelation, Sequence = 1, ValueType = (int)MetaItemPropertyValueType.Object, ValueMetaItemId = m.ListMeta, Status = Live }).Id;
            new ItemMetaitemRelationPropertyWordRepository(db).Add(new ItemMetaitemRelationPropWord { ItemMetaitemRelationPropertyId = listViewName, WordId = Word(db, "ListViewName"), WordPurpose = (int)WordPurpose.Name, Status = Live });
            int itemRelation = new ItemRelationRepository(db).Add(new ItemRelation { FromItemId = m.AppsList, ToItemId = configuration, Status = Live }).Id;
            int property = new ItemRelationPropertyRepository(db).Add(new ItemRelationProperty { ItemRelationId = itemRelation, ItemMetaItemRelationPropertyId = listViewName, Status = Live }).Id;
            new ItemRelationPropertyWordRepository(db).Add(new ItemRelationPropertyWord { ItemRelationPropertyId = property, ObjectItemId = "[{\"Id\":" + viewName + "}]", WordPurpose = (int)WordPurpose.PropertyDefaultValue, Status = Live });
        }
    }
}
