using Dapper;
using TestSyncLibrary.Actions.ItemMetaitemRelationActions;
using TestSyncLibrary.Actions.ItemMetaitemRelationPropertyActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Seeds for the live list sync (P13): a portal list configured as SharePointSyncAction looks it up.
    /// </summary>
    public static partial class Seed
    {
        /// <summary>
        /// The meta item "WebMethodGroup" at id 24 (where the sync looks for the item "ListManagement Configuration
        /// Columns") and "WebServiceApplication", both named by meta item words; the application "EvveVo Office365"
        /// with its username and encrypted servicepassword; the list meta item "List" linked to the configuration
        /// item with the object property "ListViewName"; the list "Apps", related to the configuration item with
        /// the view "Apps view" as its ListViewName and exported to the portal at <paramref name="portalUrl"/>;
        /// the grid view "Apps view" over meta item "Application" (columns Application and ItemId).
        /// Returns the Application meta item id.
        /// </summary>
        public static int PortalListSync(IGenericDatabase db, string portalUrl)
        {
            int perspective = EnterprisePerspective(db, "Enterprise", "Perspective", out _);
            int component = MetaItemType(db, "Component");
            int webMethodGroup = MetaItemAt(db, 24, "WebMethodGroup", component, perspective);
            int webServiceApplication = MetaItemAt(db, 25, "WebServiceApplication", component, perspective);
            int application = MetaItem(db, "Application", component, perspective);
            int list = MetaItem(db, "List", component, perspective);
            int viewName = MetaItem(db, "View Name", component, perspective);
            MetaItem(db, "Views", component, perspective);
            int viewType = MetaItem(db, "ViewType", component, perspective);
            MetaItemRelation(db, list, webMethodGroup);

            // The application item's credentials.
            int userName = MetaItemProperty(db, webServiceApplication, "username", MetaItemPropertyValueType.FreeValue);
            int password = MetaItemProperty(db, webServiceApplication, "servicepassword", MetaItemPropertyValueType.Password);
            int office365 = PostedItem(db, webServiceApplication, "EvveVo Office365");
            var properties = new ItemPropertyAction(db, null);
            properties.Put(new ItemPropertyPutRequest { ItemId = office365, MetaItemPropertyId = userName, ValueWord = "sync@contoso.test" });
            properties.Put(new ItemPropertyPutRequest { ItemId = office365, MetaItemPropertyId = password, ValueWord = "s3cret" });

            // The configuration item names each list's view through the object property ListViewName.
            int configuration = PostedItem(db, webMethodGroup, "ListManagement Configuration Columns");
            int appsView = PostedItem(db, viewName, "Apps view");
            int link = new ItemMetaitemRelationAction(db, null).Post(new ItemMetaitemRelationPostRequest { ItemIds = configuration.ToString(), MetaitemId = list }).Id;
            new ItemMetaitemRelationPropertyAction(db, null).Post(new ItemMetaitemRelationPropertyPostRequest
            {
                ItemMetaitemRelationId = link, Name = "ListViewName", ValueType = "Object", ValueMetaItemId = viewName, DefaultObjectItemIds = "[{\"Id\":" + appsView + "}]"
            });
            int apps = PostedItem(db, list, "Apps");
            Relate(db, apps, configuration);

            // An earlier export put the portal and, under it, the list on SharePoint.
            var logs = new AppExportLogRepository(db);
            int portalLog = logs.Add(new ApplicationExportLog { ItemIdChild = 0, ResponseData = portalUrl, ApplicationId = office365, Status = Live }).Id;
            logs.Add(new ApplicationExportLog { ItemIdChild = apps, RelationId = portalLog, ResponseData = portalUrl + "/Lists/Apps", ApplicationId = office365, Status = Live });

            string json = "{\"Id\":" + application + ",\"Name\":\"Application\",\"FetchType\":4,\"ViewMetaItems\":[],\"ViewProperties\":["
                + "{\"Id\":-1,\"Name\":\"Name\",\"DisplayName\":\"Application\",\"Sequence\":1,\"IsSelected\":true,\"MetaItemId\":" + application + "},"
                + "{\"Id\":-2,\"Name\":\"ItemId\",\"DisplayName\":\"ItemId\",\"Sequence\":2,\"IsSelected\":true,\"MetaItemId\":" + application + "}]}";
            new ViewAction(db, null).Post(new ViewPostRequest { Name = "Apps view", TypeId = PostedItem(db, viewType, "CustomGridView"), StartPointMetaItemId = application, ViewJSON = json, OrgId = 1, ReturnDataInResponse = false });
            return application;
        }

        /// <summary>A meta item at a fixed id (the sync code names ids), named by a meta item word (semantic 24).</summary>
        private static int MetaItemAt(IGenericDatabase db, int id, string name, int typeId, int enterprisePerspectiveId)
        {
            ((IDatabase)db).Connection.Execute("INSERT INTO MetaItem (Id, ParentId, Type, Status, Style) VALUES (@id, 0, @typeId, @Live, '{}')", new { id, typeId, Live });
            int wordId = Word(db, name);
            var words = new WordRepository(db);
            var word = words.GetById(wordId);
            word.SemanticWordId = (int)SemanticWord.MetaItem;
            words.Update(word);
            new MetaItemWordRepository(db).Add(new MetaItemWord { MetaItemId = id, WordId = wordId, WordPurpose = (int)WordPurpose.Name, Status = Live });
            new MetaItemEnterprisePerspectiveRepository(db).Add(new MetaItemEnterprisePerspective { MetaItemId = id, EnterprisePerspectiveId = enterprisePerspectiveId, Status = Live });
            return id;
        }
    }
}
