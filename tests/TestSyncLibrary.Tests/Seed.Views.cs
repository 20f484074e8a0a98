using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Seeds for the validation, view, export and diagram jobs: a meta model of "Process" with the
    /// child meta item "Step" and a "Process"-"Role" relation, items, property values and
    /// relations made through their actions, and views made through ViewAction.
    /// </summary>
    public static partial class Seed
    {
        public sealed class ViewModel
        {
            public int Perspective, Process, Step, Role, Owner, ViewType;
        }

        /// <summary>The meta model; no action creates meta items, so they are seeded.</summary>
        public static ViewModel ProcessModel(IGenericDatabase db)
        {
            var m = new ViewModel();
            m.Perspective = EnterprisePerspective(db, "Acme", "Operations", out _);
            int type = MetaItemType(db, "Component");
            m.Process = MetaItem(db, "Process", type, m.Perspective);
            m.Step = MetaItem(db, "Step", type, m.Perspective, m.Process);
            m.Role = MetaItem(db, "Role", type, m.Perspective);
            MetaItemRelation(db, m.Process, m.Role);
            MetaItemRelation(db, m.Step, m.Role);
            m.Owner = MetaItemProperty(db, m.Process, "Owner", MetaItemPropertyValueType.FreeValue);
            return m;
        }

        /// <summary>A property value set through ItemPropertyAction.Put.</summary>
        public static void SetProperty(IGenericDatabase db, int itemId, int metaItemPropertyId, string value)
        {
            new ItemPropertyAction(db, null).Put(new ItemPropertyPutRequest { ItemId = itemId, MetaItemPropertyId = metaItemPropertyId, ValueWord = value });
        }

        /// <summary>A relation made through ItemRelationAction.Post.</summary>
        public static void Relate(IGenericDatabase db, int fromItemId, int toItemId)
        {
            new ItemRelationAction(db, null).Post(new ItemRelationPostRequest { FromItemId = fromItemId, ToItemId = toItemId });
        }

        /// <summary>
        /// The "Views" and "View Type" meta items that ViewAction looks up by name, with one "View Type"
        /// item per type name (made through ItemAction); returns the type item ids by name.
        /// </summary>
        public static Dictionary<string, int> ViewTypes(IGenericDatabase db, int enterprisePerspectiveId, params string[] typeNames)
        {
            int system = MetaItemType(db, "System");
            MetaItem(db, "Views", system, enterprisePerspectiveId);
            int viewType = MetaItem(db, "View Type", system, enterprisePerspectiveId);
            return typeNames.ToDictionary(n => n, n => PostedItem(db, viewType, n));
        }

        /// <summary>A view made through ViewAction.Post; returns its id.</summary>
        public static int NewView(IGenericDatabase db, string name, int typeId, int startMetaItemId, string viewJson)
        {
            return new ViewAction(db, null).Post(new ViewPostRequest { Name = name, TypeId = typeId, StartPointMetaItemId = startMetaItemId, ViewJSON = viewJson, ReturnDataInResponse = false }).Id;
        }

        /// <summary>
        /// The JSON of a view over a start meta item (the MetaItemViewDto that ItemAction.Get(ItemByViewRequest)
        /// reads): the item name (-1), the property Owner and the child meta item Step with its name.
        /// </summary>
        public static string ProcessViewJson(ViewModel m)
        {
            return "{\"Id\":" + m.Process + ",\"Name\":\"Process\",\"FetchType\":\"MetaItem\",\"ViewProperties\":["
                + "{\"Id\":-1,\"Name\":\"Process\",\"DisplayName\":\"Process\",\"Sequence\":1,\"UniqueId\":1,\"IsSelected\":true},"
                + "{\"Id\":" + m.Owner + ",\"Name\":\"Owner\",\"DisplayName\":\"Owner\",\"Sequence\":2,\"UniqueId\":2,\"IsSelected\":true}],"
                + "\"ViewMetaItems\":[{\"Id\":" + m.Step + ",\"Name\":\"Step\",\"FetchType\":\"Child\",\"ViewMetaItems\":[],\"ViewProperties\":["
                + "{\"Id\":-1,\"Name\":\"Step\",\"DisplayName\":\"Step\",\"Sequence\":3,\"UniqueId\":3,\"IsSelected\":true,\"MetaItemId\":" + m.Step + "}]}]}";
        }

        /// <summary>The definition form of a view (ViewDefinationDto): meta items with their chosen properties.</summary>
        public static string DefinitionJson(params (int metaItemId, int[] propertyIds)[] metaItems)
        {
            return "{\"DefinationView\":[{\"Data\":[" + string.Join(",", metaItems.Select(mi => "{\"MetaItemId\":\"" + mi.metaItemId + "\",\"Properties\":["
                + string.Join(",", mi.propertyIds.Select(p => "{\"MetaItemPropertyId\":\"" + p + "\"}")) + "]}")) + "]}]}";
        }
    }
}
