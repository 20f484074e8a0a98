using System.Text.Json;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;

namespace TestSyncLibrary.Tests
{
    public static partial class Seed
    {
        /// <summary>
        /// Meta model for the import tests: "Application" with a free-text "Owner" and a Password
        /// "Secret", and "Server", whose items may relate to applications. Returns the enterprise id.
        /// </summary>
        public static int ImportModel(IGenericDatabase db, out int applicationId, out int serverId)
        {
            int enterprisePerspectiveId = EnterprisePerspective(db, "Org", "Architecture", out int enterpriseId);
            int typeId = MetaItemType(db, "Object");
            applicationId = MetaItem(db, "Application", typeId, enterprisePerspectiveId);
            serverId = MetaItem(db, "Server", typeId, enterprisePerspectiveId);
            var properties = new MetaItemPropertyAction(db, null);
            properties.Post(new MetaItemPropertyPostRequest { MetaItemId = applicationId, Name = "Owner", ValueType = "FreeValue" }).Wait();
            properties.Post(new MetaItemPropertyPostRequest { MetaItemId = applicationId, Name = "Secret", ValueType = "Password" }).Wait();
            MetaItemRelation(db, serverId, applicationId);
            return enterpriseId;
        }

        /// <summary>
        /// A combined view ("CustomGridView" type) of the enterprise, made through ViewAction; returns its id.
        /// </summary>
        public static int CombinedView(IGenericDatabase db, int enterpriseId, string name, string viewJson)
        {
            int enterprisePerspectiveId = EnterprisePerspective(db, "System", "Views", out _);
            int typeId = MetaItemType(db, "System");
            MetaItem(db, "Views", typeId, enterprisePerspectiveId);
            int viewTypeId = MetaItem(db, "View Type", typeId, enterprisePerspectiveId);
            int customGridId = new ItemAction(db, null).Post(new ItemPostRequest { MetaItemId = viewTypeId, Name = "CustomGridView" }).Id;
            return new ViewAction(db, null).Post(new ViewPostRequest { Name = name, TypeId = customGridId, ViewJSON = viewJson, OrgId = enterpriseId, ReturnDataInResponse = false }).Id;
        }

        /// <summary>The id of the meta item property with this name.</summary>
        public static int PropertyId(IGenericDatabase db, int metaItemId, string name)
        {
            return new MetaItemPropertyAction(db, null).Get(new MetaItemPropertyListRequest { Id = metaItemId }).MetaItemProperties.Single(p => p.Name == name).Id;
        }

        /// <summary>
        /// Meta model for tasks in a new enterprise: "Task" (with a PageName property, "ContainerPage" by
        /// default, so every task gets one) and "Step", the "UI Components" item "Item Box", and what
        /// views need ("Views", "View Type" with "Tree View"). Returns the enterprise id.
        /// </summary>
        public static int TaskModel(IGenericDatabase db, out int taskMetaItemId, out int stepMetaItemId)
        {
            int enterprisePerspectiveId = EnterprisePerspective(db, "Org", "Tasks", out int enterpriseId);
            int objectTypeId = MetaItemType(db, "Object");
            taskMetaItemId = MetaItem(db, "Task", MetaItemType(db, "Task"), enterprisePerspectiveId);
            stepMetaItemId = MetaItem(db, "Step", MetaItemType(db, "Step"), enterprisePerspectiveId);
            MetaItemProperty(db, taskMetaItemId, "PageName", MetaItemPropertyValueType.FreeValue, "ContainerPage");
            var items = new ItemAction(db, null);
            items.Post(new ItemPostRequest { MetaItemId = MetaItem(db, "UI Components", objectTypeId, enterprisePerspectiveId), Name = "Item Box" });
            MetaItem(db, "Property Components", objectTypeId, enterprisePerspectiveId);
            MetaItem(db, "Views", objectTypeId, enterprisePerspectiveId);
            items.Post(new ItemPostRequest { MetaItemId = MetaItem(db, "View Type", objectTypeId, enterprisePerspectiveId), Name = "Tree View" });
            return enterpriseId;
        }

        /// <summary>
        /// A task (of TaskModel) with one step whose page shows a tree view of the Task meta item, its
        /// template stored as the task's and the step's JSON. Returns the task id.
        /// </summary>
        public static int Task(IGenericDatabase db, int enterpriseId, int taskMetaItemId, int stepMetaItemId, string name, out int stepId)
        {
            var items = new ItemAction(db, null);
            int viewTypeId = new ItemRepository(db).GetItemByNameAndMetaItemId("Tree View", new MetaItemRepository(db).GetMetaItemByName("View Type").Single().Id).Single().Id;
            int viewId = new ViewAction(db, null).Post(new ViewPostRequest { Name = name + " tree", TypeId = viewTypeId, StartPointMetaItemId = taskMetaItemId, OrgId = enterpriseId, ReturnDataInResponse = false }).Id;
            int taskId = items.Post(new ItemPostRequest { MetaItemId = taskMetaItemId, Name = name }).Id;
            stepId = items.Post(new ItemPostRequest { MetaItemId = stepMetaItemId, ParentId = taskId, Name = name + " step" }).Id;
            var component = new ComponentDto { Name = "Item Box", Views = new List<ViewDto> { new ViewDto { Id = viewId } } };
            var step = new StepDto { Id = stepId, MetaItemId = stepMetaItemId, PageLayout = new PageLayoutDto { Zones = new List<ZoneDto> { new ZoneDto { Id = 1, Component = component } } } };
            items.UpdateJson(stepId, JsonSerializer.Serialize(step));
            items.UpdateJson(taskId, JsonSerializer.Serialize(new TemplateDataDto { Steps = new List<StepDto> { step } }));
            return taskId;
        }

        /// <summary>
        /// An item of a new meta item of the given type (e.g. SystemRole, SystemUser) whose items may
        /// relate to tasks; returns the item id.
        /// </summary>
        public static int TaskHolder(IGenericDatabase db, string typeName, string itemName, int taskMetaItemId)
        {
            int metaItemId = MetaItem(db, typeName, MetaItemType(db, typeName), EnterprisePerspective(db, typeName, typeName, out _));
            MetaItemRelation(db, metaItemId, taskMetaItemId);
            return new ItemAction(db, null).Post(new ItemPostRequest { MetaItemId = metaItemId, Name = itemName }).Id;
        }
    }
}
