/*
 * Runs the import actions end to end against a fresh TestDatabase and a temporary folder whose
 * path is passed as the import UID. Seed helpers build the meta model, Mapping serializes a
 * MetaItemViewDto tree into mapping JSON, and ImportApps ties these together: it creates a
 * combined view and mapping, writes a CSV into the folder and posts the import. Assertions then
 * read results back through repositories and actions, so they see what the import stored rather
 * than what it answered. The log and rollback tests rely on the rows the import writes to the
 * import log, keyed by file name.
 */
using System.Text.Json;
using TestSyncLibrary.Actions.ImportActions;
using TestSyncLibrary.Actions.ImportLogActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.Repository;
using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Data import (P19): mappings, the CSV row import, its log and rollback, SharePoint column files, task import.
    /// The import status lives in a process-wide cache, so these tests run one after another (one class).
    /// </summary>
    public class ImportTests : IDisposable
    {
        private readonly TestDatabase _test = new TestDatabase();
        /// <summary>
        /// Each test instance gets its own temporary subdirectory with prefix "import"; Dispose
        /// deletes it recursively after the database.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("import").FullName;

        public void Dispose()
        {
            _test.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>The mapping of the test CSV: Application (name, Owner, Secret) with an Alias (a server item of that name) and a linked Server.</summary>
        private string Mapping(int applicationId, int serverId)
        {
            // Alias and Server both point at the server meta item: one fetched as a MetaItem
            // child, the other as a Link.
            var alias = new MetaItemViewDto { Id = serverId, FetchType = FetchType.MetaItem };
            // Id -1 is used for every column that carries an item's name rather than a stored
            // property; Owner and Secret take real property ids from Seed.PropertyId.
            alias.ViewProperties.Add(new MetaItemPropertyViewDto { Id = -1, CSVHeaderName = "Alias" });
            var server = new MetaItemViewDto { Id = serverId, FetchType = FetchType.Link };
            server.ViewProperties.Add(new MetaItemPropertyViewDto { Id = -1, CSVHeaderName = "Server" });
            // ViewMetaItems nests alias and server under application, so each CSV row feeds one
            // application and its related server items.
            var application = new MetaItemViewDto { Id = applicationId, FetchType = FetchType.MetaItem, ViewMetaItems = { alias, server } };
            application.ViewProperties.Add(new MetaItemPropertyViewDto { Id = -1, CSVHeaderName = "Application" });
            application.ViewProperties.Add(new MetaItemPropertyViewDto { Id = Seed.PropertyId(_test.Db, applicationId, "Owner"), CSVHeaderName = "Owner" });
            application.ViewProperties.Add(new MetaItemPropertyViewDto { Id = Seed.PropertyId(_test.Db, applicationId, "Secret"), CSVHeaderName = "Secret" });
            // Serialized with default System.Text.Json options, so property names keep their
            // declared casing in the stored mapping JSON.
            return JsonSerializer.Serialize(application);
        }

        /// <summary>Writes apps.csv and imports it through a new mapping; returns the import's response.</summary>
        private ImportResponse ImportApps(ImportAction import, out int applicationId, out int serverId)
        {
            // ImportModel returns the enterprise id and hands the application and server meta item
            // ids back through the out parameters the tests use for lookups.
            int enterpriseId = Seed.ImportModel(_test.Db, out applicationId, out serverId);
            int viewId = Seed.CombinedView(_test.Db, enterpriseId, "Applications", "{}");
            int mappingId = import.Post(new CreateImportMappingRequest { Name = "Apps", CombinedViewId = viewId, MappingJson = Mapping(applicationId, serverId) }).Id;
            // Header and two rows separated by ';' with \n line ends: CRM has Owner Ann, Secret
            // s3cret, an Alias of one space and Server srv1; ERP has Owner Bob, empty Secret and
            // Alias, and the same srv1.
            File.WriteAllText(Path.Combine(_folder, "apps.csv"), "Application;Owner;Secret;Alias;Server\nCRM;Ann;s3cret; ;srv1\nERP;Bob;;;srv1\n");
            // The file list names missing.csv ahead of apps.csv under one mapping, so the tests
            // see how an absent file is handled next to a present one.
            return import.Post(new ImportRequest
            {
                UID = _folder,
                FieldSeperator = ';',
                ImportFileList = JsonSerializer.Serialize(new[] { new ImportFileDto { MappingId = mappingId, FileName = "missing.csv" }, new ImportFileDto { MappingId = mappingId, FileName = "apps.csv" } })
            });
        }

        [Fact]
        public void MappingsOfACombinedViewAreCreatedRenamedAndDeleted()
        {
            int enterpriseId = Seed.ImportModel(_test.Db, out _, out _);
            // The view JSON {"Id":1} is checked later to come back unchanged from
            // GetCombinedViews.
            int viewId = Seed.CombinedView(_test.Db, enterpriseId, "Applications", "{\"Id\":1}");
            var import = new ImportAction(_test.Db, null);

            var created = import.Post(new CreateImportMappingRequest { Name = "Apps", CombinedViewId = viewId, MappingJson = "{}" });
            // Put replaces both the name and the mapping JSON of the created mapping.
            var renamed = import.Put(new ImportMappingJsonRequest { Id = created.Id, Name = "Apps 2", MappingJson = "{\"Id\":7}" });
            // A second mapping with a taken name (in another case) is refused.
            Assert.Equal("400", import.Post(new CreateImportMappingRequest { Name = "apps 2", CombinedViewId = viewId, MappingJson = "{}" }).StatusCode);

            Assert.Equal("200", renamed.StatusCode);
            Assert.Equal("{\"Id\":7}", import.GetImportMapping(new GetImportMappingRequest { MappingId = created.Id }).ImportMapping);
            var view = Assert.Single(import.GetCombinedViews(new GetCombinedViewsRequest { OrgId = enterpriseId }).Views);
            Assert.Equal(("Applications", "{\"Id\":1}"), (view.CombinedViewName, view.CombinedViewJson));
            // Each MappingName entry joins id and name with '|', so a mapping with id 3 would show
            // as "3|Apps 2".
            Assert.Equal(new[] { created.Id + "|Apps 2" }, view.MappingName);

            Assert.Equal("200", import.Delete(new ImportMappingDeleteRequest { Id = created.Id }).StatusCode);
            // After the delete the view itself remains with an empty mapping list, and the
            // mapping's JSON reads back as null.
            Assert.Empty(Assert.Single(import.GetCombinedViews(new GetCombinedViewsRequest { OrgId = enterpriseId }).Views).MappingName);
            Assert.Null(import.GetImportMapping(new GetImportMappingRequest { MappingId = created.Id }).ImportMapping);
        }

        [Fact]
        public void ImportingACsvCreatesItemsPropertiesRelationsAndLogRows()
        {
            var import = new ImportAction(_test.Db, null);

            var response = ImportApps(import, out int applicationId, out int serverId);

            // missing.csv is not in the folder: it is reported, and apps.csv is imported all the same.
            Assert.Equal("404", response.StatusCode);
            var items = new ItemRepository(_test.Db);
            // IncludeProperties makes ItemProperties carry each property's name and value word.
            var crm = new ItemAction(_test.Db, null).Get(new ItemRequest { Id = items.GetItemByNameAndMetaItemId("CRM", applicationId).Single().Id, IncludeProperties = true }).Item;
            var server = items.GetItemByNameAndMetaItemId("srv1", serverId).Single();
            Assert.Equal("Ann", crm.ItemProperties.Single(p => p.Name == "Owner").PropertyValueWord);
            string secret = crm.ItemProperties.Single(p => p.Name == "Secret").PropertyValueWord;
            // The stored Secret differs from the cell; decrypting it with CryptorEngine.Decrypt
            // and true gives back s3cret, so the value is kept encrypted.
            Assert.NotEqual("s3cret", secret);
            Assert.Equal("s3cret", CryptorEngine.Decrypt(secret, true));
            int erpId = items.GetItemByNameAndMetaItemId("ERP", applicationId).Single().Id;
            // One server, related to both applications: CRM's blank alias, which is not created, does not cut the link.
            var relations = new ItemRelationRepository(_test.Db);
            // The relation lookup takes the from id first, the server item here, and finds exactly
            // one relation to each application.
            Assert.All(new[] { crm.Id, erpId }, id => Assert.Single(relations.GetItemRelationsByFromAndToItemId(server.Id, id)));
            // Rows: 2 applications, 1 new and 1 existing server, 3 properties, 2 relations.
            var logs = new ImportLogRepository(_test.Db).GetLogsForRollback("apps.csv", false).ToList();
            // Counts per entity name: 4 Item rows (CRM, ERP and two server rows), 3 ItemProperty
            // rows matching the non-empty Owner and Secret cells (Ann, s3cret, Bob), and 2
            // ItemRelation rows, server to CRM and server to ERP.
            Assert.Equal(new[] { 4, 3, 2 }, new[] { "Item", "ItemProperty", "ItemRelation" }.Select(e => logs.Count(l => l.EntityName == e)));
            // The import leaves "done" in the cache; the status poll reports it once.
            var status = import.Post(new ImportStatusRequest { UID = _folder, FileNames = new List<string> { "apps.csv" } });
            // The status request names the same folder UID and file the import used.
            Assert.True(status.IsImportCompeted);
        }
    
        [Fact]
        public void RollbackOfAnImportedFileRemovesItsRelationsPropertiesAndItems()
        {
            var import = new ImportAction(_test.Db, null);
            // The import's response is not needed; rollback below targets apps.csv by file name
            // only.
            ImportApps(import, out int applicationId, out int serverId);
            var items = new ItemRepository(_test.Db);
            int crmId = items.GetItemByNameAndMetaItemId("CRM", applicationId).Single().Id;
            int serverItemId = items.GetItemByNameAndMetaItemId("srv1", serverId).Single().Id;
            var logs = new ImportLogAction(_test.Db, null);

            // The file name is matched without regard to case.
            logs.Rollback(new ImportRollbackRequest { FileName = "APPS.csv" });

            // The server-to-CRM relation is gone from the lookup entirely.
            Assert.Empty(new ItemRelationRepository(_test.Db).GetItemRelationsByFromAndToItemId(serverItemId, crmId));
            // Properties and items are deleted softly: Deleted joins their status.
            Assert.All(new ItemPropertyRepository(_test.Db).GetPropertiesByItemId(crmId), p => Assert.Contains("\"Status\":4,", p.Status));
            // Status holds JSON text; the test looks for the "Status":4, fragment on CRM and on
            // the server item made by the import.
            Assert.All(new[] { crmId, serverItemId }, id => Assert.Contains("\"Status\":4,", items.GetById(id).Status));
            // After the rollback no log rows remain for the file under the one-argument
            // GetLogsForRollback.
            Assert.Empty(new ImportLogRepository(_test.Db).GetLogsForRollback("apps.csv"));
        }

        [Fact]
        public void ImportLogRowsListTheImportedColumnsPerItem()
        {
            Seed.ImportModel(_test.Db, out int applicationId, out _);
            // CRM is created through ItemAction so its id is real; the log rows below refer to it
            // through CSVRowNo.
            int crmId = new ItemAction(_test.Db, null).Post(new ItemPostRequest { MetaItemId = applicationId, Name = "CRM" }).Id;
            var logs = new ImportLogAction(_test.Db, null);

            // CSVRowNo names the item and NewId the property made for the column.
            logs.Post(new CreateImportLogRequest { FIleName = "columns.csv", EntityName = "MetaItemProperty", CSVRowNo = crmId, NewId = Seed.PropertyId(_test.Db, applicationId, "Owner"), Comments = "Column", ItemName = "owner" });
            logs.Post(new CreateImportLogRequest { FIleName = "columns.csv", EntityName = "MetaItemProperty", CSVRowNo = crmId, NewId = Seed.PropertyId(_test.Db, applicationId, "Secret"), Comments = "Column", ItemName = "secret" });
            // A row whose item does not exist is left out.
            logs.Post(new CreateImportLogRequest { FIleName = "columns.csv", EntityName = "MetaItemProperty", CSVRowNo = 999, NewId = 1, Comments = "Column" });
            // The result for columns.csv groups these rows under the item that CSVRowNo names.
            var result = logs.Get(new ImportSPColumnResultRequest { FileName = "columns.csv" });

            var item = Assert.Single(result.ImportSpColumnResults);
            Assert.Equal((crmId, "CRM"), (item.ItemId, item.ItemName));
            // Children are listed in the order Owner, Secret, matching the order the rows were
            // posted.
            Assert.Equal(new[] { "Owner", "Secret" }, item.Children.Select(c => c.ItemName));
        }

        [Fact]
        public void SharePointColumnFilesAreReadAndColumnMappingsKept()
        {
            // Mappings are listed once the WebMethodGroup meta item of enterprise 1 exists.
            int enterprisePerspectiveId = Seed.EnterprisePerspective(_test.Db, "System", "Architecture", out _);
            // Creates the WebMethodGroup meta item on the enterprise-perspective link returned by
            // Seed.EnterprisePerspective.
            Seed.MetaItem(_test.Db, "WebMethodGroup", Seed.MetaItemType(_test.Db, "Object"), enterprisePerspectiveId);
            // The third header is a slash-separated pair: rows valued casetype get its first part,
            // document rows its second. Type DateTime becomes Date and Text becomes FreeValue in
            // the result.
            File.WriteAllText(Path.Combine(_folder, "columns.csv"),
                "DisplayName;Type;Zaaktype/Documentonderwerp\nStart date;DateTime;casetype\nStart date;DateTime;casetype\nStart date_0;Note;casetype\nAuthor;Text;document\n");
            // A non-CSV file in the same folder; the Single on Files below expects it to be passed
            // over.
            File.WriteAllText(Path.Combine(_folder, "notes.txt"), "not a column file");
            var columns = new ImportSPColumnsAction(_test.Db, null);

            var file = Assert.Single(columns.GetSPColumnImportedFile(new GetSPColumnImportedFileRequest { ImportPath = _folder, Culture = "en-US" }).Files);
            // The mapping list is read between Put and Delete, so it shows the renamed state; the
            // list after the delete is checked on the last line.
            var created = columns.Post(new CreateSpImportMappingRequest { Name = "Columns", MappingJson = "[]" });
            columns.Put(new UpdateMappingJsonRequest { Id = created.Id, Name = "Columns 2", MappingJson = "[1]" });
            var mappings = columns.GetSPColumnMapping(new GetSPColumnMappingColumnRequest { Culture = "en-US" }).SpColumnMappings;
            columns.Delete(new DeleteImportMappingRequest { Id = created.Id });

            Assert.Equal("columns.csv", file.FileName);
            // Rows repeat and the hidden "_0" twin of a note column is skipped: two columns remain, by name.
            Assert.Equal(new[] { ("Author", "Documentonderwerp", "FreeValue"), ("Start date", "Zaaktype", "Date") },
                file.Columns.Select(c => (c.ColumnName, c.ColumnMetaItem, c.ColumnTypeDisplayName)));
            // Each entry joins id, name and JSON with '|', so id 3 would give "3|Columns 2|[1]".
            Assert.Equal(new[] { created.Id + "|Columns 2|[1]" }, mappings);
            Assert.Empty(columns.GetSPColumnMapping(new GetSPColumnMappingColumnRequest { Culture = "en-US" }).SpColumnMappings);
        }

        [Fact]
        public void ImportingATaskCreatesTheTaskItsStepsPropertiesAndViews()
        {
            // TaskModel hands back the task and step meta item ids used for the lookups at the
            // end.
            int enterpriseId = Seed.TaskModel(_test.Db, out int taskMetaItemId, out int stepMetaItemId);
            // The component is sent as Item Box with ComponentId 99; after import the stored
            // ComponentId is expected to be the id of the Item Box item under UI Components
            // instead.
            var zone = new ZoneDto { Id = 1, Component = new ComponentDto { Name = "Item Box", ComponentId = 99, Views = new List<ViewDto>
            {
                new ViewDto { Name = "Task tree", MetaItemName = "Task", ViewType = "Tree View" },
                // A view of a meta item this enterprise lacks is dropped and named in the answer.
                new ViewDto { Name = "Orders", MetaItemName = "Order", ViewType = "Tree View" }
            } } };
            // The template's single step has Id 5 and name Define, matching ChildItems below;
            // after import the stored step carries the new step item's id.
            var template = new TemplateDataDto { Steps = new List<StepDto> { new StepDto { Id = 5, Name = "Define", PageLayout = new PageLayoutDto { Zones = new List<ZoneDto> { zone } } } } };

            // OrgId gives the enterprise; Json, ChildItems and ItemProperties are each sent as
            // serialized JSON strings.
            var response = new ImportAction(_test.Db, null).Post(new ImportTaskRequest
            {
                OrgId = enterpriseId,
                Name = "Onboarding",
                Json = JsonSerializer.Serialize(template),
                ChildItems = JsonSerializer.Serialize(new[] { new ItemDto { Id = 5, Name = "Define" } }),
                ItemProperties = JsonSerializer.Serialize(new[] { new ItemPropertyDto { Name = "PageName", PropertyValueWord = "OnboardingPage" } })
            });

            // The import still answers 200 even though a view was dropped; the message names
            // Orders.
            Assert.Equal("200", response.StatusCode);
            Assert.Contains("Orders", response.StatusMessage);
            var items = new ItemRepository(_test.Db);
            var task = items.GetItemByNameAndMetaItemId("Onboarding", taskMetaItemId).Single();
            var step = items.GetItemByNameAndMetaItemId("Define", stepMetaItemId).Single();
            // The step item is created as a child of the task item.
            Assert.Equal(task.Id, step.ParentId);
            var properties = new ItemPropertyAction(_test.Db, null).Get(new ItemPropertyListRequest { Id = task.Id }).ItemProperties;
            // Item properties sent with the request land on the task item itself.
            Assert.Equal("OnboardingPage", properties.Single(p => p.Name == "PageName").PropertyValueWord);
            // The stored template points at the new step, the component item and the imported view.
            var stored = JsonSerializer.Deserialize<TemplateDataDto>(items.GetById(task.Id).ItemJSON).Steps.Single();
            var component = stored.PageLayout.Zones.Single().Component;
            Assert.Equal(step.Id, stored.Id);
            Assert.Equal(items.GetItemByNameAndMetaItemId("Item Box", new MetaItemRepository(_test.Db).GetMetaItemByName("UI Components").Single().Id).Single().Id, component.ComponentId);
            // Only Task tree remains in the component's views, and its Id now refers to the view
            // saved under that name.
            Assert.Equal(new ViewRepository(_test.Db).GetViewsByName("Task tree").Single().Id, Assert.Single(component.Views).Id);
        }

        [Fact]
        public void CellsAreStoredByTheirPropertyType()
        {
            int enterpriseId = Seed.ImportModel(_test.Db, out int applicationId, out int serverId);
            var properties = new MetaItemPropertyAction(_test.Db, null);
            // Post returns a task; Wait makes each property exist before Seed.PropertyId looks up
            // its id below.
            properties.Post(new MetaItemPropertyPostRequest { MetaItemId = applicationId, Name = "Active", ValueType = "Boolean" }).Wait();
            properties.Post(new MetaItemPropertyPostRequest { MetaItemId = applicationId, Name = "Live", ValueType = "Date" }).Wait();
            // Host takes items of the server meta item as values, which is how srv9 becomes an
            // item rather than a word.
            properties.Post(new MetaItemPropertyPostRequest { MetaItemId = applicationId, Name = "Host", ValueType = "Object", ValueMetaItemId = serverId }).Wait();
            var application = new MetaItemViewDto { Id = applicationId, FetchType = FetchType.MetaItem };
            // The Name header uses Id -1, like the name columns of the first mapping.
            application.ViewProperties.Add(new MetaItemPropertyViewDto { Id = -1, CSVHeaderName = "Name" });
            foreach (string name in new[] { "Active", "Live", "Host" })
            {
                application.ViewProperties.Add(new MetaItemPropertyViewDto { Id = Seed.PropertyId(_test.Db, applicationId, name), CSVHeaderName = name });
            }
            var import = new ImportAction(_test.Db, null);
            // The mapping gets its own combined view named Types in the same enterprise.
            int mappingId = import.Post(new CreateImportMappingRequest { Name = "Types", CombinedViewId = Seed.CombinedView(_test.Db, enterpriseId, "Types", "{}"), MappingJson = JsonSerializer.Serialize(application) }).Id;
            // "Ja" is yes; "perhaps" is neither yes nor no and is not stored; an unknown host is created.
            File.WriteAllText(Path.Combine(_folder, "types.csv"), "Name,Active,Live,Host\nCRM,Ja,2024-03-05,srv9\nERP,perhaps,,\n");

            import.Post(new ImportRequest { UID = _folder, FieldSeperator = ',', ImportFileList = JsonSerializer.Serialize(new[] { new ImportFileDto { MappingId = mappingId, FileName = "types.csv" } }) });

            var items = new ItemRepository(_test.Db);
            var values = new ItemPropertyAction(_test.Db, null);
            var crm = values.Get(new ItemPropertyListRequest { Id = items.GetItemByNameAndMetaItemId("CRM", applicationId).Single().Id }).ItemProperties;
            var erp = values.Get(new ItemPropertyListRequest { Id = items.GetItemByNameAndMetaItemId("ERP", applicationId).Single().Id }).ItemProperties;
            // Ja is stored as "true" and 2024-03-05 as "2024-3-5", without leading zeros in month
            // and day.
            Assert.Equal(("true", "2024-3-5"), (crm.Single(p => p.Name == "Active").PropertyValueWord, crm.Single(p => p.Name == "Live").PropertyValueWord));
            // srv9 did not exist before the import; the Host value holds exactly one item with
            // that name.
            Assert.Equal("srv9", Assert.Single(crm.Single(p => p.Name == "Host").PropertyValueItems).Name);
            // ERP's cells perhaps, an empty date and an empty host leave every listed property
            // with no word and no items.
            Assert.All(erp, p => Assert.True(string.IsNullOrEmpty(p.PropertyValueWord) && p.PropertyValueItems.Count == 0));
        }
    }
}
