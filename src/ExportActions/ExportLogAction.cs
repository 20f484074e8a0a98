/*
 * Lists and removes export log files for a tenant. The constructor builds every repository from
 * the tenant database context, and both Get and Delete depend on them. Get reads the log records,
 * turns each stored file name into a readable timestamp, adds the related meta item name and user
 * name, and returns the entries newest first. Delete removes each chosen file from the log folder
 * under the application base directory and marks its record as deleted, keeping the row. Both
 * methods report a caught exception as status code 500 with the exception message appended.
 */
#region Imports

using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;

#endregion

namespace ExportActions
{
    public class ExportLogAction : AbstractAction
    {
        /// <summary>
        /// This path is relative to the application base directory. Get and Delete put
        /// AppDomain.CurrentDomain.BaseDirectory in front of it to reach the folder on disk, while
        /// the FilePath returned to callers keeps the relative form.
        /// </summary>
        string ExportLogDirectory = @"Log" + Path.DirectorySeparatorChar + "Export";
        ExportLogFilesRepository _exportLogFilesRepository;
        MetaItemWordRepository _metaItemWordRepository;
        ItemRepository _itemRepository;
        WordRepository _wordRepository;
        MetaItemRepository _metaItemRepository;

        public ExportLogAction(IGenericDatabase TenantDbContext)
        {
            this.TenantDbContext = TenantDbContext;
            // When the context is null, the repositories stay unset. Delete then fails on first
            // use and reports 500, and Get does the same once the log folder exists.
            InitializeRepositories();
        }

        public SharePointExportLogResponse Get(SharePointExportLogRequest request)
        {
            SharePointExportLogResponse response = new SharePointExportLogResponse();
            var logs = new List<TestSyncLibrary.Common.Dto.ExportLogDto>();
            // When the log folder is missing, no records are read and the response is an empty
            // list with status 200.
            if (Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + ExportLogDirectory))
            {
                var files = _exportLogFilesRepository.GetExportLogFiles();
                try
                {
                    foreach (var item in files)
                    {
                        string fileName = item.FileName;
                        string itemName = item.ItemName;
                        string user = string.Empty;
                        // Replace removes every occurrence of each marker, not only the prefix and
                        // extension.
                        string fileNameToEdit = fileName.Replace("Export_", "").Replace(".txt", "");
                        string metaItemName = string.Empty;

                        if (item.ExportItemId > 0)
                        {
                            var exportItem = _itemRepository.GetById(item.ExportItemId);
                            if (exportItem != null)
                            {
                                metaItemName = GetMetaItemWordValue(exportItem.MetaItemId, WordPurpose.Name, _metaItemWordRepository, _wordRepository, _metaItemRepository);

                                var status = GetDtoListObject<StatusDto>(item.Status).FirstOrDefault();
                                // FirstOrDefault gives null when the status list is empty; the user
                                // name then stays empty.
                                if (status != null && status.UserId != null && status.UserId.HasValue && status.UserId > 0)
                                {
                                    // The user is looked up through the item repository, so the
                                    // user id must name an item row; a missing row leaves the
                                    // user name empty.
                                    user = _itemRepository.GetById((int)status.UserId)?.Name ?? string.Empty;
                                }
                            }
                        }
                        // The stripped name must hold the year in characters 0-3, the month in 4-5
                        // and the day in 6-7. Character 8 is skipped, the hour is in 9-10, the
                        // minute in 11-12 and the seconds run from 13 to the end. So a name shaped
                        // yyyyMMdd_HHmmss becomes yyyy-MM-dd HH:mm:ss. A name shorter than 13
                        // characters makes Substring throw, which lands in the catch below.
                        string fileNameWithStamp = string.Format("{0}-{1}-{2} {3}:{4}:{5}", fileNameToEdit.Substring(0, 4)
                            , fileNameToEdit.Substring(4, 2)
                            , fileNameToEdit.Substring(6, 2)
                            , fileNameToEdit.Substring(9, 2)
                            , fileNameToEdit.Substring(11, 2)
                            , fileNameToEdit.Substring(13)
                            );

                        logs.Add(new TestSyncLibrary.Common.Dto.ExportLogDto
                        {
                            Id = item.Id,
                            FileName = fileNameWithStamp,
                            FilePath = ExportLogDirectory + Path.DirectorySeparatorChar + fileName,
                            ItemName = itemName,
                            MetaItemName = metaItemName,
                            UserName = user,
                        }
                        ); ;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    response.StatusCode = "500";
                    response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                }
            }
            // Sorting the formatted stamp as text puts the newest first, because the leading
            // fields are fixed width and zero padded, so string order follows time order.
            response.ExportLogs = logs.OrderByDescending(s => s.FileName).ToList();
            // Status 200 is set only when the catch has not already marked the response as failed.
            if (response.StatusCode != "500")
            {
                response.StatusCode = "200";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.RequestCompletedSuccessfully;
            }
            return response;
        }

        public AbstractResponse Delete(ExportLogListDeleteRequest request)
        {
            AbstractResponse response = new AbstractResponse();
            try
            {
                // The request carries the record ids as a serialized list, which is turned into
                // integers before the loop.
                foreach (var item in GetDtoListObject<int>(request.ExportLogFiles).ToList())
                {
                    // A missing record leaves exportLogFile null, so the next line throws and the
                    // loop ends with status 500. Files and records handled earlier stay deleted,
                    // because each update ran in its own transaction.
                    var exportLogFile = _exportLogFilesRepository.GetById(item);
                    string filePath = AppDomain.CurrentDomain.BaseDirectory + ExportLogDirectory + Path.DirectorySeparatorChar + exportLogFile.FileName;
                    if (File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }
                    // The row is kept and Deleted is appended to its status JSON, while the file
                    // itself is removed from disk.
                    exportLogFile.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, exportLogFile.Status);
                    // Only the database update is inside the transaction, so the file deletion
                    // above is not undone if the update fails.
                    TenantDbContext.RunInTransaction(() => { _exportLogFilesRepository.Update(exportLogFile); });
                }
                response.StatusCode = "200";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.RequestCompletedSuccessfully;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = TestSyncLibrary.Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }
        /// <summary>
        /// Returns false without creating any repository when the context is null. The constructor
        /// ignores the result.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
                return false;
            _exportLogFilesRepository = new ExportLogFilesRepository(TenantDbContext);
            _metaItemWordRepository = new MetaItemWordRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            return true;
        }
    }
}
