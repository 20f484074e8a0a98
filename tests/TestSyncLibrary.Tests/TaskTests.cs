/*
 * Exercises TaskAction over a seeded task meta model. Seed.TaskModel builds an enterprise with its
 * Task and Step meta items and returns the enterprise id, and Seed.Task adds a task item with one
 * step. The tests list tasks, steps, templates and the task tree, and link roles and users to
 * tasks. They also update a step's stored JSON, copy and move tasks to a second enterprise, and
 * import a template from the file shipped with the library. Each test builds its own TestDatabase,
 * so ids from one test never reach another.
 */
using System.Text.Json;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.MetaItemRelationActions;
using TestSyncLibrary.Actions.TaskActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Tasks and steps (P20) through TaskAction.
    /// </summary>
    public class TaskTests : IDisposable
    {
        private readonly TestDatabase _test = new TestDatabase();

        public void Dispose() => _test.Dispose();

        [Fact]
        public void TasksAreListedWithTheirStepsTemplateAndMetaItems()
        {
            // TaskModel gives back the enterprise id and, through the out parameters, the Task and
            // Step meta item ids; Task returns the task item id and the id of its one step.
            int enterpriseId = Seed.TaskModel(_test.Db, out int taskMetaItemId, out int stepMetaItemId);
            int taskId = Seed.Task(_test.Db, enterpriseId, taskMetaItemId, stepMetaItemId, "Onboarding", out int stepId);
            // The task's video link is a plain word, not an item.
            int video = Seed.MetaItemProperty(_test.Db, taskMetaItemId, "E-Learning", MetaItemPropertyValueType.FreeValue);
            new ItemPropertyAction(_test.Db, null).Put(new ItemPropertyPutRequest { ItemId = taskId, MetaItemPropertyId = video, ValueWord = "https://video.example/onboarding" });
            var tasks = new TaskAction(_test.Db, null);

            // Four separate reads of the same task: the enterprise's task list, the task's steps,
            // its template and the whole task tree.
            var task = Assert.Single(tasks.Get(new TaskListRequest { OrgId = enterpriseId }).Tasks);
            var step = Assert.Single(tasks.Get(new StepsByTaskRequest { Id = taskId, OrgId = enterpriseId }).Steps);
            var template = tasks.Get(new TaskTemplateRequest { Id = taskId }).TaskTemplate;
            var tree = tasks.Get(new TaskWiseMetaItemRequest()).Tasks;

            // (GetAllTasks selects no item name, so the list carries the id and page.)
            Assert.Equal((taskId, "ContainerPage"), (task.Id, task.PageName));
            Assert.Equal((stepId, "Onboarding step"), (step.Id, step.Name));
            // The path runs from the template's single step through its page layout's single zone
            // and that zone's component to the one view that Seed.Task stored.
            var view = Assert.Single(Assert.Single(template.TemplateData.Steps).PageLayout.Zones.Single().Component.Views);
            Assert.Equal(("Onboarding tree", "Task"), (view.Name, view.MetaItemName));
            // Enterprise > task > step > meta item of the step's view.
            Assert.Equal(new[] { "Org", "Onboarding", "Onboarding step", "Task" }, tree.OrderBy(n => n.key).Select(n => n.name));
            // A step is no task.
            Assert.Equal("404", tasks.Get(new TaskTemplateRequest { Id = stepId }).StatusCode);
        }

        [Fact]
        public void RolesAndFavouritesListTheirTasks()
        {
            int enterpriseId = Seed.TaskModel(_test.Db, out int taskMetaItemId, out int stepMetaItemId);
            int taskId = Seed.Task(_test.Db, enterpriseId, taskMetaItemId, stepMetaItemId, "Onboarding", out _);
            // TaskHolder makes a role item and a user item that can relate to Task items, so the
            // relations posted below are accepted.
            int roleId = Seed.TaskHolder(_test.Db, "SystemRole", "Editor", taskMetaItemId);
            int userId = Seed.TaskHolder(_test.Db, "SystemUser", "ann", taskMetaItemId);
            var relations = new ItemRelationAction(_test.Db, null);
            relations.Post(new ItemRelationPostRequest { FromItemId = roleId, ToItemId = taskId });
            // IsFavoriteTaskRelation marks the user's link as a favourite rather than a role
            // assignment.
            relations.Post(new ItemRelationPostRequest { FromItemId = userId, ToItemId = taskId, IsFavoriteTaskRelation = true });
            var tasks = new TaskAction(_test.Db, null);

            var forRole = Assert.Single(tasks.Get(new TaskListForRoleRequest { Id = roleId, EnterpriseId = enterpriseId }).Tasks);
            // Id -777 together with a UserId selects that user's favourite tasks instead of a
            // role's; the result reports RoleName "Favorite".
            var favourite = Assert.Single(tasks.Get(new TaskListForRoleRequest { Id = -777, UserId = userId }).Tasks);
            // "7#1#2" is no role#enterprise pair and is skipped.
            var all = tasks.Post(new RolewiseTaskListRequest { RoleIds = $"{roleId}#{enterpriseId},7#1#2,-777#0", UserId = userId });

            Assert.Equal((taskId, "Editor", "Task"), (forRole.Id, forRole.RoleName, forRole.MetaItemName));
            Assert.Equal((taskId, "Favorite"), (favourite.Id, favourite.RoleName));
            // RoleIds holds comma-separated "role#enterprise" pairs. The result has one entry for
            // each valid pair, in the order given, tagged with its RoleId; "-777#0" stands for the
            // favourites.
            Assert.Equal(new[] { (taskId, roleId), (taskId, -777) }, all.Select(t => (t.Id, t.RoleId)));
            // One role pair alone is a list too.
            Assert.Equal(taskId, Assert.Single(tasks.Post(new RolewiseTaskListRequest { RoleIds = $"{roleId}#{enterpriseId}", UserId = userId })).Id);
        }

        [Fact]
        public void AStepIsUpdatedAndTasksAreCopiedAndMovedToAnotherEnterprise()
        {
            int enterpriseId = Seed.TaskModel(_test.Db, out int taskMetaItemId, out int stepMetaItemId);
            int taskId = Seed.Task(_test.Db, enterpriseId, taskMetaItemId, stepMetaItemId, "Onboarding", out int stepId);
            var tasks = new TaskAction(_test.Db, null);
            var step = Assert.Single(tasks.Get(new TaskTemplateRequest { Id = taskId }).TaskTemplate.TemplateData.Steps);
            // The step read from the template gets a second zone and is serialized back as
            // TemplateData for the update.
            step.PageLayout.Zones.Add(new ZoneDto { Id = 2, Component = new ComponentDto { Name = "Notes" } });

            var updated = tasks.UpdateTaskJson(new StepPutRequest { TaskId = taskId, Id = stepId, TemplateData = JsonSerializer.Serialize(step) });
            // Without the step's data nothing is updated.
            Assert.Equal("300", tasks.UpdateTaskJson(new StepPutRequest { TaskId = taskId, Id = stepId }).StatusCode);

            // The update with data succeeds, and the template read back shows the new "Notes" zone
            // after the original "Item Box" zone.
            Assert.Equal("200", updated.StatusCode);
            var zones = Assert.Single(tasks.Get(new TaskTemplateRequest { Id = taskId }).TaskTemplate.TemplateData.Steps).PageLayout.Zones;
            Assert.Equal(new[] { "Item Box", "Notes" }, zones.Select(z => z.Component.Name));

            // A second TaskModel call creates another enterprise with its own Task and Step meta
            // items, the target of the copy and the move.
            int otherEnterpriseId = Seed.TaskModel(_test.Db, out int otherTaskMetaItemId, out int otherStepMetaItemId);
            var copied = tasks.Post(new CopyToEnterpriseRequest { Id = taskId, FromEnterpriseId = enterpriseId, ToEnterpriseId = otherEnterpriseId });
            // The copy leaves the original in the source enterprise, so the move that follows
            // still finds the same task id there.
            var moved = tasks.Post(new MoveToEnterpriseRequest { Id = taskId, FromEnterpriseId = enterpriseId, ToEnterpriseId = otherEnterpriseId });

            Assert.Equal(("200", "200"), (copied.StatusCode, moved.StatusCode));
            Assert.Empty(tasks.Get(new TaskListRequest { OrgId = enterpriseId }).Tasks);
            var items = new ItemRepository(_test.Db);
            Assert.Equal(2, tasks.Get(new TaskListRequest { OrgId = otherEnterpriseId }).Tasks.Count);
            // The moved step keeps its item id but now belongs to the target enterprise's Step
            // meta item.
            Assert.Equal(otherStepMetaItemId, items.GetById(stepId).MetaItemId);
            // The target ends up with two "Onboarding" tasks: the copy and the moved original.
            Assert.Equal(2, items.GetItemByNameAndMetaItemId("Onboarding", otherTaskMetaItemId).Count());
            // The copy took its step along.
            Assert.Equal(2, items.GetItemByNameAndMetaItemId("Onboarding step", otherStepMetaItemId).Count());
            // An enterprise without tasks cannot take the copy, and the copy fails.
            Assert.Equal("500", tasks.Post(new CopyToEnterpriseRequest { Id = taskId, FromEnterpriseId = otherEnterpriseId, ToEnterpriseId = otherEnterpriseId + 100 }).StatusCode);
        }

        [Fact]
        public void TaskTemplatesAreListedAndImportedFromTheShippedFile()
        {
            int enterpriseId = Seed.TaskModel(_test.Db, out _, out _);
            // Single asserts that TaskModel created exactly one "UI Components" meta item, the one
            // a component item has to belong to.
            int uiComponentsId = new MetaItemRepository(_test.Db).GetMetaItemByName("UI Components").Single().Id;
            int componentId = new ItemAction(_test.Db, null).Post(new ItemPostRequest { MetaItemId = uiComponentsId, Name = "Sync Azure AD" }).Id;
            // Nothing in the library registers components.
            new ComponentListRepository(_test.Db).Add(new ComponentList { ItemId = componentId, Path = "./SyncAzureAD" });
            var tasks = new TaskAction(_test.Db, null);
            // The same request is posted twice; the second post tests the refusal of a task name
            // that is already taken.
            var request = new ImportTaskTemplatePostRequest { Id = 34, EnterpriseId = enterpriseId, TaskName = "Azure Ad Sync", Culture = "en-US" };

            var offered = Assert.Single(tasks.Get(new TaskListForImportRequest { Culture = "en-US" }).Tasks);
            var imported = tasks.Post(request);
            // A second task of the same name is refused.
            var again = tasks.Post(request);

            // The offered template with id 34 has a display name that differs from the TaskName
            // given in the request.
            Assert.Equal((34, "Azure AD sync"), (offered.Id, offered.Name));
            Assert.Equal("200", imported.StatusCode);
            Assert.Equal("500", again.StatusCode);
            // The steps query gives a row per word of the step (here its name and display name).
            var step = Assert.Single(tasks.Get(new StepsByTaskRequest { Id = imported.Id, OrgId = enterpriseId }).Steps.DistinctBy(s => s.Id));
            Assert.Equal("Connect Azure AD", step.Name);
            // The stored template names the new step and the component.
            var stored = JsonSerializer.Deserialize<TemplateDataDto>(new ItemRepository(_test.Db).GetById(imported.Id).ItemJSON).Steps.Single();
            // Matching ids tie the stored template's zone to the step the import created and to
            // the component item registered above.
            Assert.Equal((step.Id, componentId), (stored.Id, stored.PageLayout.Zones.Single().Component.ComponentId));
        }
    }
}
