/*
 * Records import log entries, undoes an import by deleting the records its logs point to, and
 * builds an item tree from an import's logs. Post stores one log per entity with a Created status.
 * Rollback loads the logs for a file and splits them by EntityName. It deletes each NewId through
 * the item relation, item property and item actions, marking each undone log Deleted. Get reads
 * the same logs and groups them by CSVRowNo under the matching item. It names each child from an
 * item name, a property word or the logged ItemName. All collaborators are built once in the
 * constructor over the tenant and Mongo databases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.ImportLogActions
{
    public class ImportLogAction : TestSyncLibrary.Actions.Common.AbstractAction
    {
        /// <summary>
        /// Set only by InitializeRepositories; all six stay null when no tenant database was given.
        /// </summary>
        private TestSyncLibrary.Repository.ImportLogRepository _importLogRepository;
        private TestSyncLibrary.Actions.ItemRelationActions.ItemRelationAction itemRelationAction;
        private TestSyncLibrary.Actions.ItemPropertyActions.ItemPropertyAction itemPropertyAction;
        private TestSyncLibrary.Actions.ItemActions.ItemAction itemAction;
        private TestSyncLibrary.Repository.ItemRepository _itemRepository;
        private TestSyncLibrary.Repository.MetaItemPropertyWordRepository _metaItemPropertyWordRepository;

        /// <summary>
        /// The same tenant and Mongo databases are handed to the item, property and relation
        /// actions, so rollback deletes go through the same tenant connection used for the logs.
        /// </summary>
        public ImportLogAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase)
          : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        public ImportLogCRUDResponse Post(CreateImportLogRequest request)
        {
            ImportLogCRUDResponse importLogCrudResponse = new ImportLogCRUDResponse();
            try
            {
                // The request's Status is not copied; every new log is stamped Created, and
                // Rollback later appends Deleted to that value.
                ImportLog importLog = new ImportLog()
                {
                    FIleName = request.FIleName,
                    EntityName = request.EntityName,
                    ItemName = request.ItemName,
                    IsExisting = request.IsExisting,
                    NewId = request.NewId,
                    CSVRowNo = request.CSVRowNo,
                    CSVHeaderName = request.CSVHeaderName,
                    Comments = request.Comments,
                    Status = this.GetEntityStatusJson(EntityStatus.Created)
                };
                // Success is judged by the entity's Id after Add runs in the transaction. For
                // example, Id 42 gives 200 with Id 42, while 0 or less gives 404 with a not-found
                // message.
                TenantDbContext.RunInTransaction(() => _importLogRepository.Add(importLog));
                if (importLog.Id > 0)
                {
                    importLogCrudResponse.StatusCode = "200";
                    importLogCrudResponse.Id = importLog.Id;
                }
                else
                {
                    importLogCrudResponse.StatusCode = "404";
                    importLogCrudResponse.StatusMessage = string.Format(Resource.RecordNotFound, SystemMetaItems.ImportLog);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including ones thrown inside the transaction, become a 500 whose
                // message is the resource text followed by the exception message.
                Logger.Error(ex);
                importLogCrudResponse.StatusCode = "500";
                importLogCrudResponse.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }
            return importLogCrudResponse;
        }

        public ImportLogRollbackResponse Rollback(ImportRollbackRequest request)
        {
            ImportLogRollbackResponse abstractResponse = new ImportLogRollbackResponse();
            try
            {
                // The filters below enumerate this sequence three times; logs whose EntityName is
                // none of ItemRelation, ItemProperty or Item are left untouched.
                IEnumerable<ImportLog> logsToRollback = _importLogRepository.GetLogsForRollback(request.FileName, true);
                // Each helper's result is stored before the combined check, so all three run even
                // if an earlier one failed. Relations are deleted first, then properties, then
                // items.
                bool relationsDone = RollbackItemRelation(logsToRollback.Where<ImportLog>(obj => obj.EntityName == "ItemRelation"));
                bool propertiesDone = RollbackItemProperty(logsToRollback.Where<ImportLog>(obj => obj.EntityName == "ItemProperty"));
                // A failed delete makes the response an error, and its log keeps its old status
                // so a later rollback retries it.
                bool itemsDone = RollbackItem(logsToRollback.Where<ImportLog>(obj => obj.EntityName == "Item"));
                // When every delete succeeded, nothing is written here, so the response keeps the
                // status code its type starts with.
                if (!(relationsDone && propertiesDone && itemsDone))
                {
                    abstractResponse.StatusCode = "500";
                    abstractResponse.StatusMessage = Resource.ResponseWithErrorMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                abstractResponse.StatusCode = "500";
                abstractResponse.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }
            return abstractResponse;
        }

        public ImportSpColumnListResponse Get(ImportSPColumnResultRequest request)
        {
            ImportSpColumnListResponse recordListResponse = new ImportSpColumnListResponse();
            IEnumerable<ImportLog> logsToRollback = _importLogRepository.GetLogsForRollback(request.FileName, true);
            try
            {
                List<ImportSpColumnResult> results = new List<ImportSpColumnResult>();
                // Caches keyed by NewId, so each custom item name or property word is fetched at
                // most once per call while several logs share it.
                Dictionary<int, string> customItemNames = new Dictionary<int, string>();
                Dictionary<int, string> wordValues = new Dictionary<int, string>();
                foreach (ImportLog columnRecord in logsToRollback)
                {
                    // CSVRowNo is used as the Id of the parent item; a log whose CSVRowNo matches
                    // no item is skipped entirely.
                    TestSyncLibrary.Repository.Models.Item item = _itemRepository.GetById(columnRecord.CSVRowNo);
                    string newWordValue = string.Empty;
                    if (item != null)
                    {
                        // Reuses the parent entry already built for this item, so several logs for
                        // one row share a single top-level result.
                        ImportSpColumnResult columnResult = results.Where<ImportSpColumnResult>(obj => obj.ItemId == columnRecord.CSVRowNo).FirstOrDefault<ImportSpColumnResult>();
                        // Logs whose Comments contain Custom take the child name from the item
                        // with Id NewId; all other logs look up a property word by NewId.
                        if (columnRecord.Comments.Contains("Custom"))
                        {
                            if (customItemNames.ContainsKey(columnRecord.NewId))
                            {
                                customItemNames.TryGetValue(columnRecord.NewId, out newWordValue);
                            }
                            else
                            {
                                // The name is cached even when empty; the ItemName fallback below
                                // still applies on every later hit.
                                newWordValue = _itemRepository.GetById(columnRecord.NewId).Name;
                                customItemNames.Add(columnRecord.NewId, newWordValue);
                            }
                        }
                        else if (wordValues.ContainsKey(columnRecord.NewId))
                        {
                            wordValues.TryGetValue(columnRecord.NewId, out newWordValue);
                        }
                        else
                        {
                            // Takes the last word returned for NewId. Only a found word is cached,
                            // so a miss is queried again for the next log with that NewId.
                            if (this._metaItemPropertyWordRepository.GetByMetaItemPropertyId_WithWord(columnRecord.NewId).LastOrDefault() is TestSyncLibrary.Repository.Models.MetaItemPropertyWord itemPropertyWord && itemPropertyWord.Word != null)
                            {
                                newWordValue = itemPropertyWord.Word.Value;
                                wordValues.Add(columnRecord.NewId, newWordValue);
                            }
                        }
                        // Falls back to the logged ItemName, for example when the property has no
                        // word.
                        if (string.IsNullOrEmpty(newWordValue))
                            newWordValue = columnRecord.ItemName;
                        // Example: logs (Id 1, CSVRowNo 7, NewId 10) and (Id 2, CSVRowNo 7, NewId
                        // 11) give one parent with Id 1 and ItemId 7, named after item 7. That
                        // parent holds children with ItemId 10 and 11.
                        if (columnResult == null)
                        {
                            columnResult = new ImportSpColumnResult()
                            {
                                Id = columnRecord.Id,
                                ItemId = columnRecord.CSVRowNo,
                                ItemName = item.Name,
                                IsValidated = true
                            };
                            columnResult.Children.Add(new ImportSpColumnResult()
                            {
                                Id = columnRecord.Id,
                                ItemId = columnRecord.NewId,
                                ItemName = newWordValue,
                                IsValidated = true
                            });
                            results.Add(columnResult);
                        }
                        else
                        {
                            columnResult.Children.Add(new ImportSpColumnResult()
                            {
                                Id = columnRecord.Id,
                                ItemId = columnRecord.NewId,
                                ItemName = newWordValue,
                                IsValidated = true
                            });
                        }
                    }
                }
                recordListResponse.ImportSpColumnResults = results;
                recordListResponse.StatusCode = "200";
                // An empty tree means no log resolved to an existing item; the call still returns
                // 200, but with the Column_Already_Exists message.
                if (results.Count == 0)
                    recordListResponse.StatusMessage = Resource.Column_Already_Exists;
                else
                    recordListResponse.StatusMessage = Resource.ColumnImportedSucessfully;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                recordListResponse.StatusCode = "500";
                recordListResponse.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
            }
            return recordListResponse;
        }

        /// <summary>
        /// Deletes each logged item by NewId through ItemAction. Only a 200 from the delete marks
        /// the log Deleted and saves it. Any other code makes the result false without stopping the
        /// loop.
        /// </summary>
        private bool RollbackItem(IEnumerable<ImportLog> itemsToRollback)
        {
            bool success = true;
            foreach (ImportLog importLog in itemsToRollback)
            {
                if (this.itemAction.Delete(new TestSyncLibrary.Actions.ItemActions.ItemDeleteRequest()
                {
                    Id = importLog.NewId
                }).StatusCode == "200")
                {
                    // The current status is passed in and the returned JSON replaces it before the
                    // log is saved.
                    importLog.Status = this.AppendAndGetWordStatusJson(WordStatus.Deleted, importLog.Status);
                    this._importLogRepository.Update(importLog);
                }
                else
                    success = false;
            }
            return success;
        }

        /// <summary>
        /// Same pattern as RollbackItem, deleting through ItemPropertyAction with the logged NewId.
        /// </summary>
        private bool RollbackItemProperty(IEnumerable<ImportLog> itemPropertiesToRollback)
        {
            bool success = true;
            foreach (ImportLog importLog in itemPropertiesToRollback)
            {
                if (this.itemPropertyAction.Delete(new TestSyncLibrary.Actions.ItemPropertyActions.ItemPropertyRequest()
                {
                    Id = importLog.NewId
                }).StatusCode == "200")
                {
                    importLog.Status = this.AppendAndGetWordStatusJson(WordStatus.Deleted, importLog.Status);
                    this._importLogRepository.Update(importLog);
                }
                else
                    success = false;
            }
            return success;
        }

        /// <summary>
        /// Same pattern as RollbackItem, deleting relations through ItemRelationAction with the
        /// logged NewId.
        /// </summary>
        private bool RollbackItemRelation(IEnumerable<ImportLog> itemRelationsToRollback)
        {
            bool success = true;
            foreach (ImportLog importLog in itemRelationsToRollback)
            {
                if (this.itemRelationAction.Delete(new TestSyncLibrary.Actions.ItemRelationActions.ItemRelationDeleteRequest()
                {
                    Id = importLog.NewId
                }).StatusCode == "200")
                {
                    importLog.Status = this.AppendAndGetWordStatusJson(WordStatus.Deleted, importLog.Status);
                    this._importLogRepository.Update(importLog);
                }
                else
                    success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns false and creates nothing when there is no tenant database. The constructor
        /// ignores the result, so the fields then stay null.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (this.TenantDbContext == null)
                return false;
            this._importLogRepository = new TestSyncLibrary.Repository.ImportLogRepository(this.TenantDbContext);
            this.itemRelationAction = new TestSyncLibrary.Actions.ItemRelationActions.ItemRelationAction(this.TenantDbContext, this.MongoDatabase);
            this.itemPropertyAction = new TestSyncLibrary.Actions.ItemPropertyActions.ItemPropertyAction(this.TenantDbContext, this.MongoDatabase);
            this.itemAction = new TestSyncLibrary.Actions.ItemActions.ItemAction(this.TenantDbContext, this.MongoDatabase);
            this._itemRepository = new TestSyncLibrary.Repository.ItemRepository(this.TenantDbContext);
            this._metaItemPropertyWordRepository = new TestSyncLibrary.Repository.MetaItemPropertyWordRepository(this.TenantDbContext);
            return true;
        }
    }
}
