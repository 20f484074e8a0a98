/*
 * Builds a tabular view of items from a stored view definition and pushes it to SharePoint lists.
 * A view definition is a JSON tree of meta items, with their columns and how their items are
 * fetched. SyncViewForItem is the main path: it takes changed items, finds the exported lists
 * whose view contains their meta items, and walks each item up to its start-point items. For each
 * start point it rebuilds the view through GetView, GetData and CreateDataTable, then flattens it
 * with ProcessTableData and narrows it with FilterDataTable. It then sends the text, with a CAML
 * filter where needed, to every site of the list. The columns and relatedItemsList fields carry
 * state from GetData into CreateDataTable and ProcessTableData, so those calls must run in that
 * order for one view at a time. ID lists are sent to repositories in batches bounded by
 * recordCount.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Dapper;
using Newtonsoft.Json;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Library.SharePoint;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using Object = System.Object;

namespace TestSyncLibrary.Actions.SharePointSyncAction
{
    /// <summary>
    /// Holds one repository per table it reads, all built on the same tenant database context, plus
    /// per-run state that the view-building methods share through fields rather than parameters.
    /// </summary>
    public class SharePointSyncAction : AbstractAction
    {
        /// <summary>
        /// Every repository is created in InitializeRepositories; when the tenant context is null
        /// they all stay null, and the methods below assume they were set.
        /// </summary>
        private ItemRepository _itemRepository;
        private AppExportLogRepository _appExportLogRepository;
        private ItemRelationRepository _itemRelationRepository;
        private ViewRepository _viewRepository;
        private MetaItemPropertyRepository _metaItemPropertyRepository;
        private ImportLogRepository _importLogRepository;
        private ItemPropertyRepository _itemPropertyRepository;
        private WordRepository _wordRepository;
        private MetaItemRepository _metaItemRepository;
        private MetaItemRelationPropertyRepository _metaItemRelationPropertyRepository;
        private ItemRelationPropertyRepository _itemRelationPropertyRepository;
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
        /// <summary>
        /// Flattened, sequence-ordered column list of the last view built by GetData;
        /// ProcessTableData reads it, so it must run after GetData for the same view on this
        /// instance.
        /// </summary>
        private List<MetaItemPropertyViewDto> columns;

        /// <summary>
        /// Batch limit for ID lists sent to repositories, measured as the total number of digits of
        /// the IDs in a batch, not as a count of IDs. A batch is flushed once the running digit
        /// count exceeds this value or the last ID is reached. With four-digit IDs, 250 IDs give
        /// 1000 digits, which is over 999, so each batch holds 250 IDs and the rest go into later
        /// batches.
        /// </summary>
        int recordCount = 999;
        /// <summary>
        /// Connection options handed to ExportManager; GetAuthenticationDetails fills user,
        /// password, domain and the online flag on it, and SyncViewForItem replaces it with a new
        /// instance at the start of each run.
        /// </summary>
        private ExportDto exportDto = new ExportDto();
        /// <summary>
        /// Repositories are created at once; a null tenant context leaves them unset instead of
        /// throwing, since the result of InitializeRepositories is ignored here.
        /// </summary>
        public SharePointSyncAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase, int? userId = null)
            : base(TenantDbContext, MongoDatabase, userId)
        {
            InitializeRepositories();
        }

        /// <summary>
        /// Returns false and creates nothing when there is no tenant context; otherwise builds all
        /// twelve repositories on the same context and returns true.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
                return false;

            _itemRepository = new ItemRepository(TenantDbContext);
            _appExportLogRepository = new AppExportLogRepository(TenantDbContext);
            _viewRepository = new ViewRepository(TenantDbContext);
            _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _itemPropertyRepository = new ItemPropertyRepository(TenantDbContext);
            _metaItemPropertyRepository = new MetaItemPropertyRepository(TenantDbContext);
            _importLogRepository = new ImportLogRepository(TenantDbContext);
            _metaItemRelationPropertyRepository = new MetaItemRelationPropertyRepository(TenantDbContext);
            _itemRelationPropertyRepository = new ItemRelationPropertyRepository(TenantDbContext);
            _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);

            return true;
        }
        /// <summary>
        /// Reads login settings from the application item's properties, matched by lower-cased
        /// name, and stores them both in the returned AuthenticationInfo and in exportDto. Returns
        /// null when the user name property is missing or empty; the cloud flag is read regardless
        /// of that. Any exception is logged and whatever was built before it is returned.
        /// </summary>
        private TestSyncLibrary.Actions.ExportActions.AuthenticationInfo GetAuthenticationDetails(ItemDto applicationItem)
        {
            TestSyncLibrary.Actions.ExportActions.AuthenticationInfo authentication = null;

            try
            {
                var itemProperties = applicationItem.ItemProperties.ToList();

                if (itemProperties.Count > 0)
                {
                    var userName = string.Empty;
                    // Names are compared after ToLower, so "UserName" and "USERNAME" both match;
                    // when several properties share the name, the first wins.
                    var userNameProperty = itemProperties.Where(p => p.Name.ToLower().Equals("username")).FirstOrDefault();

                    if (userNameProperty != null)
                        userName = userNameProperty.PropertyValueWord;

                    if (!string.IsNullOrEmpty(userName))
                    {
                        exportDto.UseName = userName;
                        var password = string.Empty;
                        var passwordProperty = itemProperties.Where(p => p.Name.ToLower().Equals("servicepassword")).FirstOrDefault();
                        // If decryption throws, the stored text is used as the password, so both
                        // encrypted and plain values are accepted; Decrypt is only reached when
                        // the property exists, so the catch never sees a null property.
                        try
                        {
                            if (passwordProperty != null)
                                password = CryptorEngine.Decrypt(passwordProperty.PropertyValueWord, true);
                        }
                        catch (Exception)
                        {
                            password = passwordProperty.PropertyValueWord;
                        }
                        
                        exportDto.Password = password;

                        var domain = string.Empty;

                        var domainProperty = itemProperties.Where(p => p.Name.ToLower().Equals("domain")).FirstOrDefault();

                        if (domainProperty != null)
                            domain = domainProperty.PropertyValueWord;

                        // Domain stays an empty string when the item has no domain property.
                        exportDto.Domain = domain;
                        authentication = new TestSyncLibrary.Actions.ExportActions.AuthenticationInfo()
                        {
                            UserName = userName,
                            Password = password,
                            Domain = domain
                        };
                    }

                    // The cloud flag is independent of the credentials and is set on exportDto
                    // even when no user name was found.
                    var office365CloudProperty = itemProperties
                        .Where(p => p.Name.ToLower().Equals("office365 cloud"))
                        .FirstOrDefault();

                    if (office365CloudProperty != null)
                    {
                        bool isOfficeOnlineCloud = false;
                        // TryParse accepts "true" or "false" in any letter case; any other text
                        // leaves the flag false, so an unreadable value turns online mode off
                        // rather than failing.
                        bool.TryParse(office365CloudProperty.PropertyValueWord, out isOfficeOnlineCloud);
                        exportDto.IsOnlineEnvironment = isOfficeOnlineCloud;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return authentication;
        }


        /// <summary>
        /// Returns the Id of the first item with that name under the given meta item, or 0 when
        /// none matches or the lookup throws; the exception is logged.
        /// </summary>
        public int GetItemIdByName(string itemName, int metaItemId)
        {
            try
            {
                var itemId = 0;
                var items = _itemRepository.GetItemByNameAndMetaItemId(itemName, metaItemId);
                var item = items.FirstOrDefault();

                if (item != null)
                {
                    itemId = item.Id;
                }

                return itemId;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return 0;
            }
        }
        /// <summary>
        /// Builds the named view for item startPointID, writes its filtered text to
        /// viewDirectory/tenantId/listName-startPointID-jobID.txt and returns a CAML query
        /// selecting the same rows. For list "Tasks", item 42 and job "j1" the file is
        /// Tasks-42-j1.txt. Only the first view with the name is used. The query is returned even
        /// when building or writing the file throws, because those errors are caught and dropped.
        /// </summary>
        public string GetViewDataByViewNameAndStartPoint(int startPointID, string viewName, string listName, string jobID,string tenantId,string viewDirectory)
        {
            string filter = "";
            var repoViews = _viewRepository.GetViewsByName(viewName);

            GetWordList(repoViews.ToList());

            var currentItem = _itemRepository.GetById(startPointID);

            // Requires at least one view with this name; indexing an empty list throws before any
            // try block is reached.
            var currentMetaItemView = repoViews.ToList()[0];


            var excludedColumnHiddenValue = "";

            var viewJson = GetDtoObject<SyncMetaItemViewDto>(currentMetaItemView.ViewJSON);

            // Parent links must be set before GetMetaItemInView and GetStartPointItemForItem,
            // because the start-point walk climbs ParentMetaItem.
            UpdateParentMetaItem(viewJson, null);
            // In the start-point node, the column with Id -2 is the one CreateDataTable fills with
            // the item Id; its display name becomes the field the CAML filter compares against the
            // start-point item's Id.
            var excludedMetaItem = GetMetaItemInView(viewJson,
                currentMetaItemView.StartPointMetaItemId.Value);

            if (excludedMetaItem != null)
            {
                
                var excludedCol = excludedMetaItem.ViewProperties
                    .FirstOrDefault(obj => obj.Id == -2);

                if (excludedCol != null)
                {
                     excludedColumnHiddenValue = excludedCol.DisplayName;
                }

            }
            var metaItemView = GetMetaItemInView(viewJson, currentItem.MetaItemId);

            // Walks from the item up the view tree to every start-point item it belongs to; only
            // the first one is used below.
            var startPointItemIDs = GetStartPointItemForItem(metaItemView, currentItem.MetaItemId, currentItem.Id);
            // The first column whose trimmed, lower-cased display name ends in "id" or "[id]" is
            // the filter column, so both "ProductId" and "Product [ID]" qualify.
            var startPointIDCol = metaItemView.ViewProperties
            .Where(obj => obj.DisplayName.ToLower().Trim().EndsWith("id") ||
                    obj.DisplayName.ToLower().Trim().EndsWith("[id]"))
                .FirstOrDefault();

            string startPointColumn = "";
            string startPointValue = "";
            if (startPointIDCol != null)
            {
                startPointColumn = startPointIDCol.DisplayName;
            }
            // The filter value is the item's own Id whether or not an ID column was found; with no
            // such column the filter column name stays empty.
            startPointValue = currentItem.Id.ToString();
            var selectedValue = "";


            // Requires the walk to have found at least one start point, since the first entry is
            // read directly.
            var startPointItem = _itemRepository.GetById(startPointItemIDs[0]);
            try
            {
                Logger.Info("Getting the view for startpoint - " + startPointItem.Name);
                if (startPointItem != null)
                {
                    Logger.Info("Getting the filter");
                    // Without relations the query is an And of two equality tests: the hidden Id
                    // column against the start point's Id, and the ID column against this item's
                    // Id, limited to 1000 rows.
                    string filterCaml = GetCamlFilterQuery(false, startPointItem.Name, startPointItem.Id, excludedColumnHiddenValue, startPointColumn, startPointValue, "", selectedValue);

                    filter = filterCaml;
                    Logger.Info("Retrived the filter - " + filterCaml);

                    try
                    {
                        DataTable tableForView = new DataTable();
                        // An empty DataTable lets GetData create the columns from the view
                        // definition.
                        var viewDataWithOutQuery = GetView(currentMetaItemView.Id,
                            startPointItem.Id, false, "", tableForView);
                        // The table is flattened to semicolon text and then cut down to the rows
                        // whose ID column equals this item's Id; the "ItemUpdate" action adds no
                        // further exclusion.
                        var viewCSV = ProcessTableData(viewDataWithOutQuery);
                        viewCSV = FilterDataTable(viewCSV, false, startPointColumn, startPointValue, "", selectedValue, "ItemUpdate");
                        
                        string directory = Path.Combine(viewDirectory, tenantId);
                        string fileName = listName + "-" + startPointID.ToString() + "-" + jobID + ".txt";
                        string filePath = Path.Combine(directory, fileName);

                        // CreateDirectory does nothing when the folder exists, and WriteAllText
                        // replaces any earlier file for the same list, item and job.
                        Directory.CreateDirectory(directory);

                        System.IO.File.WriteAllText(filePath, viewCSV);
                    }
                    catch (Exception cex)
                    {

                    }
                }
            }
            catch (Exception ex)
            {

            }

            return filter;
        }

        /// <summary>
        /// Returns a semicolon text table with header SiteName;SiteUrl;SiteID and one row per
        /// export log of the service whose child item exists and has a name, e.g.
        /// "Portal;&lt;ResponseData&gt;;17". The log's ResponseData fills the URL column. Each log
        /// must have ItemIdChild set, since its Value is read directly.
        /// </summary>
        private string GetApplicationExportedSites(int serviceID)
        {
            var result = "SiteName;SiteUrl;SiteID";

            var logs = _appExportLogRepository.GetExportLogByServiceId(serviceID);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(result);

            foreach (var log in logs)
            {
                var item = _itemRepository.GetItem(log.ItemIdChild.Value, false, false, false);
                if (item != null && !string.IsNullOrEmpty(item.Name))
                {
                    sb.AppendLine(string.Format("{0};{1};{2}", item.Name, log.ResponseData, item.Id));
                }
            }


            return sb.ToString();
        }

        /// <summary>
        /// Builds rows for a view. With IsMetaItem false, Id is an item and only that item's tree
        /// is built; with IsMetaItem true, Id is a meta item and each of its items becomes a root
        /// row. Nothing is added unless the view's start-point meta item equals that meta item.
        /// Errors are logged and the table passed in is returned, possibly still empty.
        /// </summary>
        public DataTable GetView(int ViewId, int Id, bool IsMetaItem, string ImportFileName, DataTable tableForView)
        {
            var table = tableForView;
            try
            {
                var view = _viewRepository.GetById(ViewId);
                var mItemId = Id;
                Item itemData = null;
                IList<Item> items = new List<Item>();
                if (!IsMetaItem)
                {
                    itemData = _itemRepository.GetById(Id);
                    // For a single item the view check below uses the item's meta item, so an item
                    // whose meta item is not the view's start point yields no rows.
                    mItemId = itemData.MetaItemId;
                    items.Add(itemData);
                }
                if (view.StartPointMetaItemId.HasValue)
                {
                    if (view.StartPointMetaItemId.Value == mItemId)
                    {
                        var existingMetaItemView = GetDtoObject<MetaItemViewDto>(view.ViewJSON);

                        if (existingMetaItemView != null)
                        {
                            // A column with Id 0 is filled from the item's validated name word, so
                            // items are loaded together with their words only when the view shows
                            // that column.
                            var isCreateNewViewAvailable = existingMetaItemView.ViewProperties.Any(obj => obj.Id == 0);
                            if (IsMetaItem)
                            {
                                if (isCreateNewViewAvailable)
                                {
                                    items = _itemRepository.GetItemsWithWordByMetaItems(new List<int> { mItemId }).ToList();
                                }
                                else
                                {
                                    items = _itemRepository.GetAllItemsByMetaItem(mItemId, false).ToList();
                                }

                                var itemIds = items.Select(obj => obj.Id).ToList();

                                //Condition for Validation

                                if (!string.IsNullOrEmpty(ImportFileName))
                                {
                                    var importLogs = _importLogRepository.GetLogsForRollback(ImportFileName, false).ToList();
                                    itemIds = itemIds.Where(obj =>
                                        importLogs.Any(imp => imp.EntityName.ToLower() == "item" && imp.NewId == obj)).ToList();
                                    items = items.Where(obj =>
                                        importLogs.Any(imp => imp.EntityName.ToLower() == "item" && imp.NewId == obj.Id)).ToList();
                                }

                            }
                            // The same DataTable is passed on, so GetData can add columns to it
                            // when it has none.
                            table = GetData(existingMetaItemView, items.ToList(), true, tableForView);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }


            return table;
        }

        /// <summary>
        /// Turns each row into a column-name to value dictionary and serialises the list as JSON. A
        /// column named Id, in any case, becomes an int, 0 when empty; the exact strings "true" and
        /// "false" become the resource texts for true and false; any other empty value becomes an
        /// empty string.
        /// </summary>
        private string ConvertDataTabletoString(DataTable dt)
        {
            var list = new List<Dictionary<string, object>>();
            foreach (DataRow row in dt.Rows)
            {
                var dict = new Dictionary<string, object>();
                foreach (DataColumn col in dt.Columns)
                {
                    if (String.Compare(col.ColumnName, "Id", true) == 0)
                    {
                        dict.Add(col.ColumnName,
                            (string.IsNullOrEmpty(Convert.ToString(row[col])) ? 0 : Convert.ToInt32(row[col])));
                    }
                    else if (Convert.ToString(row[col]) == "true")
                    {
                        dict.Add(col.ColumnName,
                            (string.IsNullOrEmpty(Convert.ToString(row[col]))
                                ? string.Empty
                                : Resources.Resources.Resource.True_Value));
                    }
                    else if (Convert.ToString(row[col]) == "false")
                    {
                        dict.Add(col.ColumnName,
                            (string.IsNullOrEmpty(Convert.ToString(row[col]))
                                ? string.Empty
                                : Resources.Resources.Resource.False_Value));
                    }
                    else
                    {
                        dict.Add(col.ColumnName, (string.IsNullOrEmpty(Convert.ToString(row[col])) ? string.Empty : row[col]));
                    }

                }

                list.Add(dict);
            }

            return (GetJsonString(list));
        }
        /// <summary>
        /// Joins a row's values in the ID-like columns with '-' into a grouping key. An empty value
        /// in a "[id]" column counts as "0". The key is returned only when every column contributed
        /// a non-empty value; otherwise the result is empty and ProcessTableData drops the row.
        /// Example: OrderId 5, empty Line [ID], ProductId 9 give "5-0-9" with three values, so it
        /// is kept; an empty ProductId gives "5-0-" with two values and returns "".
        /// </summary>
        private string GetRowGroup(DataRow row, List<MetaItemPropertyViewDto> uniqueColumns, int groupCount, List<MetaItemPropertyViewDto> defaultValueColumns)
        {
            var currentCount = 0;
            string group = "";
            foreach (var column in uniqueColumns)
            {
                var field = column.Name + "_" + column.Sequence;
                var cellData = row.Field<string>(field);
                if (string.IsNullOrEmpty(cellData) &&
                    defaultValueColumns.Any(obj => field.Equals(obj.Name + "_" + column.Sequence)))
                {
                    cellData = "0";
                }
                if (string.IsNullOrEmpty(group))
                {
                    group += cellData;
                }
                else
                {
                    group += ("-" + cellData);
                }
                if (!string.IsNullOrEmpty(cellData))
                {
                    currentCount++;
                }
            }

            if (currentCount != groupCount)
            {
                group = "";
            }
            return group;
        }
        /// <summary>
        /// Concatenates the row's values for the ';'-separated column names with no separator;
        /// columns "A;B" holding 1 and 23 give "123".
        /// </summary>
        private string GetRowGroup1(DataRow row, string groupString)
        {
            var groupText = "";

            foreach (var groupcol in groupString.Split(';'))
            {
                groupText += row.Field<string>(groupcol);
            }

            return groupText;
        }

        /// <summary>
        /// Loads everything the view needs in bulk and then builds the rows. It gathers linked and
        /// child items for the root items, their property values, the items that property values
        /// refer to, and the words, each fetched in digit-bounded batches. It then calls
        /// CreateDataTable once per root item in name order. It sets the columns field and resets
        /// relatedItemsList, both of which later calls read.
        /// </summary>
        private DataTable GetData(MetaItemViewDto existingMetaItemView, List<Item> items, bool IsCSVExport, DataTable tableForView)
        {
            var propertyMetaItemIds = GetMetaItemIdsForPropertyFetching(existingMetaItemView);
            var wordsToFetchMIIds = GetMetaItemIdsForWordFetching(existingMetaItemView);
            // Columns from every level of the view tree, ordered by Sequence; GetAllColumns also
            // stamps each with the Id of the node that owns it.
            columns = GetAllColumns(existingMetaItemView).OrderBy(obj => obj.Sequence).ToList();

            DataTable table = tableForView;

            // Columns sharing a display name at different levels share one table column; the first
            // in sequence order is kept, and CreateDataTable maps the others onto it.
            var distinctColumns = new List<MetaItemPropertyViewDto>();
            foreach (var column in columns)
            {
                if (!distinctColumns.Any(obj => obj.DisplayName == column.DisplayName))
                {
                    distinctColumns.Add(column);
                }
            }
            // Columns are added only when the caller's table is empty, each named Name_Sequence,
            // e.g. "Status_3"; a table that already has columns is reused unchanged.
            if (tableForView != null)
            {
                if (tableForView.Columns.Count == 0)
                {
                    table = new DataTable();
                    foreach (var column in distinctColumns)
                    {
                        table.Columns.Add(new DataColumn(string.Format("{0}_{1}", column.Name, column.Sequence)));
                    }
                    tableForView = table;
                }
            }
            
            var allItems = new List<Item>();
            allItems.AddRange(items);
            // Must be reset before the link lookup below fills it for this view, or relations from
            // an earlier view would leak into this one.
            relatedItemsList = new Dictionary<int, List<int>>();
            var linkedItems = GetItemsByItemIdsAndMetaItemView(allItems.Select(obj => obj.Id).ToList(), existingMetaItemView);
            if (linkedItems.Any())
            {
                allItems.AddRange(linkedItems);
            }
            var mItemIds = allItems.Select(obj => obj.MetaItemId).ToList();
            var mItemList = _metaItemRepository.GetMetaItemsByIds(mItemIds).ToList();
            var perCount = 0;
            var startCount = 0;
            var allItemProperties = new List<ItemProperty>();

            // Only items whose view node shows at least one real property column (Id above 0) need
            // their property rows loaded.
            var allItemIDs = allItems.Where(obj => propertyMetaItemIds.Contains(obj.MetaItemId)).Select(obj => obj.Id).Distinct().ToList();

            // The last partial batch is flushed when i reaches the final index, so every ID is
            // fetched exactly once.
            for (int i = 0; i < allItemIDs.Count; i++)
            {
                perCount += allItemIDs[i].ToString().Length;
                if (perCount > recordCount || i == allItemIDs.Count - 1)
                {
                    var currentItems = allItemIDs.Skip(startCount).Take(i + 1 - startCount).ToList();

                    startCount = i + 1;
                    perCount = 0;
                    var allPropertiesByItems =
                        _itemPropertyRepository.GetPropertiesByItemIds(currentItems, false, false)
                            .ToList();
                    allItemProperties.AddRange(allPropertiesByItems);
                }
            }

            allItemProperties = allItemProperties.Distinct().ToList();



            var allObjectIDs = new List<int>();
            var allItemsOfObject = new List<Item>();
            var wordIds = new List<int>();
            // Word ids come from two sources: the own words of items whose node shows an Id 0 or
            // -4 column, and every property value word.
            foreach (var currentItem in allItems.Where(obj => wordsToFetchMIIds.Contains(obj.MetaItemId)))
            {
                foreach (var singleItemWord in currentItem.Words)
                {
                    wordIds.Add(singleItemWord.WordId);
                }
            }
            foreach (var currentProperty in allItemProperties)
            {
                foreach (var singleWord in currentProperty.Words.Where(obj => obj.WordId.HasValue))
                {
                    wordIds.Add(singleWord.WordId.Value);
                }

                // Property values that refer to other items keep them as a serialised list; those
                // ids are collected so the referenced items, and their names, can be loaded.
                foreach (var singleObject in currentProperty.Words.Where(obj => !string.IsNullOrEmpty(obj.ObjectItemId)))
                {
                    allObjectIDs.AddRange(GetDeserializedObjectItems(singleObject.ObjectItemId).Select(obj => obj.Id));
                }
            }
            // Referenced items are loaded with the same digit-bounded batching, after duplicates
            // are removed.
            if (allObjectIDs.Count > 0)
            {
                perCount = 0;
                startCount = 0;
                var currentIds = new List<int>();
                allObjectIDs = allObjectIDs.Distinct().ToList();
                for (int i = 0; i < allObjectIDs.Count; i++)
                {
                    perCount += allObjectIDs[i].ToString().Length;
                    if (perCount > recordCount || i == allObjectIDs.Count - 1)
                    {
                        currentIds = allObjectIDs.Skip(startCount).Take(i + 1 - startCount).ToList();
                        startCount = i + 1;
                        perCount = 0;
                        var itemsData =
                           _itemRepository.GetAllItemsByItemIds(currentIds, false)
                               .ToList();
                        allItemsOfObject.AddRange(itemsData);
                    }
                }
            }



            wordIds = wordIds.Distinct().ToList();

            var words = GetWords(wordIds);


            // Root rows are produced in item name order; each item's descendant rows are added
            // right after its own row.
            foreach (var mainItem in items.OrderBy(obj => obj.Name))
            {
                CreateDataTable(existingMetaItemView, mainItem, allItems, allItemProperties, allItemsOfObject, words, table, false, mItemList, columns, distinctColumns, 0, null, IsCSVExport);
            }
            return table;
        }
       
        /// <summary>
        /// Depth-first flattening of the view tree's columns. The property objects from the view
        /// are returned themselves, not copies, and their MetaItemId is overwritten with the owning
        /// node's Id, so the view DTO is changed too.
        /// </summary>
        private List<MetaItemPropertyViewDto> GetAllColumns(MetaItemViewDto existingMetaItemView, int level = 0)
        {
            List<MetaItemPropertyViewDto> allMetaItemColums = new List<MetaItemPropertyViewDto>();
            foreach (var property in existingMetaItemView.ViewProperties)
            {
                var singleMetaItemColumn = new MetaItemPropertyViewDto();
                singleMetaItemColumn = property;
                singleMetaItemColumn.MetaItemId = existingMetaItemView.Id;
                allMetaItemColums.Add(singleMetaItemColumn);
            }
            foreach (var metaItemView in existingMetaItemView.ViewMetaItems)
            {
                allMetaItemColums.AddRange(GetAllColumns(metaItemView, level + 1));
            }

            return allMetaItemColums;

        }
        /// <summary>
        /// Collects the ids of nodes, at any depth, showing a column with Id 0 or -4;
        /// CreateDataTable fills those columns from the item's own words, so only these items'
        /// words are loaded.
        /// </summary>
        private List<int> GetMetaItemIdsForWordFetching(MetaItemViewDto existingMetaItemView)
        {
            var ids = new List<int>();

            if (existingMetaItemView.ViewProperties.Any(obj => obj.Id == 0 || obj.Id == -4))
            {
                ids.Add(existingMetaItemView.Id);
            }

            foreach (var metaItemView in existingMetaItemView.ViewMetaItems)
            {
                var childIds = GetMetaItemIdsForWordFetching(metaItemView);
                if (childIds.Any())
                {
                    ids.AddRange(childIds);
                }
            }

            return ids;
        }

        /// <summary>
        /// Collects the ids of nodes with at least one column whose Id is positive, i.e. a meta
        /// item property whose value must be read from item properties.
        /// </summary>
        private List<int> GetMetaItemIdsForPropertyFetching(MetaItemViewDto existingMetaItemView)
        {
            var ids = new List<int>();

            if (existingMetaItemView.ViewProperties.Any(obj => obj.Id > 0))
            {
                ids.Add(existingMetaItemView.Id);
            }

            foreach (var metaItemView in existingMetaItemView.ViewMetaItems)
            {
                var childIds = GetMetaItemIdsForPropertyFetching(metaItemView);
                if (childIds.Any())
                {
                    ids.AddRange(childIds);
                }
            }

            return ids;
        }


        /// <summary>
        /// Fills one row with the item's columns for this view node, then recurses into the child
        /// and linked items of each sub-node. The first descendant writes into the same row; once a
        /// sub-node yields more than one item, or display names were merged, later descendants get
        /// copies of the row as it stood after this node's own columns. Each row is thus one path
        /// through the tree. The columns parameter is the merged list and originalColumns the full
        /// one.
        /// </summary>
        private void CreateDataTable(MetaItemViewDto existingMetaItemView, Item item, List<Item> allItems,
            List<ItemProperty> allItemProperties, List<Item> propertyObjectItems, List<Word> wordList,
            DataTable table, bool isExistingRow, IList<MetaItem> mItemList,
            List<MetaItemPropertyViewDto> originalColumns, List<MetaItemPropertyViewDto> columns, int level = 0, DataRow row = null, bool IsCSVExport = false)
        {
            // A root call starts a new row and adds it to the table at once; recursive calls write
            // into the row they are given, or create one when none is passed.
            if (!isExistingRow && row == null)
            {
                row = table.NewRow();
                table.Rows.Add(row);
            }

            foreach (var property in existingMetaItemView.ViewProperties)
            {

                // Columns are found by Name_Sequence; a property dropped as a duplicate display
                // name writes into the kept column with the same display name, which always exists
                // because the merged list holds one column per display name.
                var columnName = string.Format("{0}_{1}", property.Name, property.Sequence);
                if (columns.Any(obj => obj.DisplayName == property.DisplayName && obj.Name == property.Name && obj.Sequence == property.Sequence))
                {
                    columnName = string.Format("{0}_{1}", property.Name, property.Sequence);
                }
                else
                {
                    var formattedColumn = columns.FirstOrDefault(obj => obj.DisplayName == property.DisplayName);

                    columnName = string.Format("{0}_{1}", formattedColumn.Name, formattedColumn.Sequence);

                }
                // Column Ids pick the source: -1 item name, -6 validated name, 0 export id of the
                // last validated name word, -2 item Id, -3 the property name, -4 last description
                // word, -5 sequence, -7 parent id; positive Ids read the item's property value.
                if (property.Id == -1)
                {
                    row[columnName] = item.Name;
                }
                else if (property.Id == -6)
                {
                    row[columnName] = item.ValidatedName != null ? item.ValidatedName : "";
                }
                else if (property.Id == 0)
                {
                    // Stays "0" when the item has no name word with a validated status.
                    string WordId = "0";
                    if (item.Words.Count > 0)
                    {
                        var itemWord = item.Words.LastOrDefault(obj1 => obj1.WordPurpose == (int)WordPurpose.Name && GetDtoListObject<StatusDto>(obj1.Status).Any(e => e.Status.Equals((int)WordStatus.Validated)));

                        if (itemWord != null)
                        {
                            // The word must be in wordList; it is loaded only when the node shows
                            // an Id 0 or -4 column, which is the case for this branch.
                            WordId = Convert.ToString(wordList.FirstOrDefault(obj => obj.Id == itemWord.WordId).ExportId);
                        }
                    }

                    row[columnName] = WordId;
                }
                else if (property.Id == -2)
                {
                    row[columnName] = item.Id;
                }
                else if (property.Id == -3)
                {
                    // Every "Type" is removed from the property name, so "ProductType" gives
                    // "Product".
                    row[columnName] = property.Name.Replace("Type", "");
                }
                else if (property.Id == -4)
                {
                    var itemWord = item.Words.LastOrDefault(obj1 => obj1.WordPurpose == (int)WordPurpose.Description);
                    string Word = "";
                    if (itemWord != null)
                    {
                        var word = wordList.FirstOrDefault(obj => obj.Id == itemWord.WordId);
                        if (word != null)
                        {
                            Word = Convert.ToString(word.Value);
                        }
                    }

                    row[columnName] = Word;
                }
                else if (property.Id == -5)
                {
                    row[columnName] = item.Sequence;
                }
                else if (property.Id == -7)
                {
                    // Root items without a parent get an empty string rather than a null cell.
                    row[columnName] = item.ParentId.HasValue ? Convert.ToString(item.ParentId) : "";
                }
                else
                {
                    // The property is matched on both item and meta item property, so an item
                    // without a value for that property gets an empty cell.
                    var valueItemProperty =
                        allItemProperties.FirstOrDefault(
                            obj => obj.ItemId == item.Id && obj.MetaItemPropertyId == property.Id);
                    row[columnName] = valueItemProperty != null ? GetPropertyValue(valueItemProperty, wordList,
                        propertyObjectItems, allItems) : string.Empty;
                }
            }
            // True while descendants still write into the current row instead of a copy.
            var originalRowAdded = true;

            var newRow = table.NewRow();
            // Snapshot of the row after this node's own columns, used as the template for every
            // extra row.
            newRow.ItemArray = row.ItemArray.Clone() as object[];
            var itemList = new Dictionary<int, List<Item>>();
            foreach (var metaItemView in existingMetaItemView.ViewMetaItems)
            {
                var itemsLost = new List<Item>();
                switch (metaItemView.FetchType)
                {
                    // Children are items whose ParentId is this item and whose meta item is the
                    // sub-node's. They are ordered by name when the meta item's SortType is 1, and
                    // by Sequence otherwise, including when the meta item is not in mItemList.
                    case FetchType.Child:
                        var childItems = allItems.Where(obj =>
                            obj.ParentId.HasValue && obj.ParentId.Value == item.Id &&
                            obj.MetaItemId == metaItemView.Id);
                            
                       var childMItem = mItemList.FirstOrDefault(obj => obj.Id == metaItemView.Id);
                        if (childMItem != null)
                        {
                            if (childMItem.SortType == 1)
                            {
                                itemsLost.AddRange(childItems.OrderBy(obj => obj.Name));
                            }
                            else
                            {
                                itemsLost.AddRange(childItems.OrderBy(obj => obj.Sequence));

                            }
                        }
                        else {
                            itemsLost.AddRange(childItems.OrderBy(obj => obj.Sequence));
                        }
                        break;
                    // Linked items come from relatedItemsList, filled by
                    // GetItemsByItemIdsAndMetaItemView, limited to the sub-node's meta item;
                    // repeated entries in allItems are skipped by Id.
                    case FetchType.Link:
                        var relatedItemIds = new List<int>();
                        if (relatedItemsList.ContainsKey(item.Id))
                        {
                            relatedItemIds = relatedItemsList[item.Id];
                        }
                        foreach (var itm in allItems.Where(obj => relatedItemIds.Contains(obj.Id) && obj.MetaItemId == metaItemView.Id))
                        {
                            if (!itemsLost.Any(obj => obj.Id == itm.Id))
                            {
                                itemsLost.Add(itm);
                            }
                        }
                        break;
                }

                // Each sub-node id must be unique within its parent, as Dictionary.Add rejects a
                // repeated key.
                itemList.Add(metaItemView.Id, itemsLost);
            }
            
            // Sub-nodes with fewer items go first, so single-item sub-nodes fill the shared row
            // before a multi-item one starts adding copies. Example: A with 1 item and B with 3: A
            // and B's first item fill the row, then B's second and third items each get a copy of
            // the snapshot, which holds this node's columns but not A's.
            foreach (var itemDict in itemList.OrderBy(obj => obj.Value.Count))
            {
                var metaItemView = existingMetaItemView.ViewMetaItems.FirstOrDefault(obj => obj.Id == itemDict.Key);


                if (!originalRowAdded & IsCSVExport)
                {
                    var cloneRow = table.NewRow();
                    cloneRow.ItemArray = newRow.ItemArray.Clone() as object[];
                    row = cloneRow;
                }
                var currentItems = new List<Item>();
                if (metaItemView != null)
                {
                    currentItems = itemDict.Value;
                }
                var itemCount = currentItems.Count;
                foreach (var currentItem in currentItems)
                {
                    DataRow newMetaDataRow = null;
                    if (originalRowAdded)
                    {
                        newMetaDataRow = row;
                    }

                    // Without IsCSVExport no copy is made, and the recursive call starts an empty
                    // new row for each later item instead.
                    if (!originalRowAdded & IsCSVExport)
                    {
                        var cloneRow = table.NewRow();
                        cloneRow.ItemArray = newRow.ItemArray.Clone() as object[];
                        newMetaDataRow = cloneRow;
                        table.Rows.Add(cloneRow);
                    }


                    CreateDataTable(metaItemView, currentItem, allItems, allItemProperties, propertyObjectItems, wordList, table, originalRowAdded, mItemList, originalColumns, columns,
                        level + 1, newMetaDataRow,IsCSVExport);

                    // After the first item of a multi-item sub-node, every later descendant goes
                    // into its own row.
                    if (originalRowAdded && itemCount > 1)
                    {
                        originalRowAdded = false;
                    }
                    // When display names were merged, the merged list is shorter than the full one
                    // and every later descendant also gets its own row.
                    if (originalRowAdded && columns.Count != originalColumns.Count)
                    {
                        originalRowAdded = false;
                    }

                }
            }

            
        }
        /// <summary>
        /// Maps an item Id to the ids of items related to it through the view's link sub-nodes, in
        /// either direction. GetData resets it, GetItemsByItemIdsAndMetaItemView fills it and
        /// CreateDataTable reads it for Link sub-nodes.
        /// </summary>
        private Dictionary<int, List<int>> relatedItemsList = new Dictionary<int, List<int>>();
        /// <summary>
        /// Returns the items reachable from the given ids through the view's sub-nodes, recursively
        /// down the tree: child items through parent ids and linked items through item relations.
        /// IDs are handled in digit-bounded batches. Relations bring in both of their ends, so the
        /// starting items can appear in the result as well.
        /// </summary>
        private List<Item> GetItemsByItemIdsAndMetaItemView(List<int> list, MetaItemViewDto existingMetaItemView)
        {
            var allItems = new List<Item>();
            var chunkIds = new List<int>();

            var newItems = new List<Item>();
            var relationItems = new List<Item>();

            var perCount = 0;
            var startCount = 0;
            for (int i = 0; i < list.Count; i++)
            {
                perCount += list[i].ToString().Length;
                if (perCount > recordCount || i == list.Count - 1)
                {
                    chunkIds = list.Skip(startCount).Take(i + 1 - startCount).ToList();

                    startCount = i + 1;
                    perCount = 0;
                    // The child and link sub-nodes of this node decide which lookups are made for
                    // each batch.
                    var childMetaitems = existingMetaItemView.ViewMetaItems.Where(obj => obj.FetchType == FetchType.Child);
                    if (childMetaitems.Any())
                    {
                        var childItems =
                             _itemRepository.GetItemsByMetaItemsAndParentItems(childMetaitems.Select(obj => obj.Id).ToList(),
                                 chunkIds).Where(obj => !GetDtoListObject<StatusDto>(obj.Status).Any(e => e.Status.Equals((int)EntityStatus.Deleted))).ToList();
                        if (childItems.Any())
                        {
                            allItems.AddRange(childItems);
                            newItems.AddRange(childItems);
                        }
                    }
                    var UnlinkedItems = new List<Item>();
                    var linkMetaitems = existingMetaItemView.ViewMetaItems.Where(obj => obj.FetchType == FetchType.Link);
                    if (linkMetaitems.Any())
                    {
                        // Relations for the batch and the link sub-nodes' meta items; both ends of
                        // each relation are kept as loaded items.
                        var itemRelations = _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(chunkIds, linkMetaitems.Select(obj => obj.Id).ToList());
                        UnlinkedItems.AddRange(itemRelations.Select(obj => obj.FromItem));
                        UnlinkedItems.AddRange(itemRelations.Select(obj => obj.ToItem));
                        if (UnlinkedItems.Any())
                        {
                            relationItems.AddRange(UnlinkedItems.Distinct());
                            allItems.AddRange(UnlinkedItems.Distinct());
                            // For each batch item, the other end of every relation touching it is
                            // appended to its list, which keeps growing across batches and
                            // recursion. Relations 5 to 8 and 9 to 5 give relatedItemsList[5] =
                            // [8, 9].
                            foreach (var id in chunkIds)
                            {
                                var relatedItems = new List<int>();
                                if (!relatedItemsList.ContainsKey(id))
                                {
                                    relatedItemsList.Add(id, relatedItems);
                                }
                                else
                                {
                                    relatedItems = relatedItemsList[id];
                                }
                                foreach(var relation in itemRelations.Where(obj => obj.FromItemId == id | obj.ToItemId == id))
                                {
                                    if(relation.FromItemId == id)
                                    {
                                        relatedItems.Add(relation.ToItemId);
                                    }
                                    else
                                    {
                                        relatedItems.Add(relation.FromItemId);
                                    }
                                }
                                if (relatedItems.Any())
                                {
                                    relatedItemsList[id] = relatedItems;
                                }
                            }
                        }
                    }
                }
            }

            // Recurses into each sub-node with the items found for it, so deeper levels are loaded
            // too; items already present by Id are not added again at this step.
            foreach (var mItem in existingMetaItemView.ViewMetaItems)
            {
                var itemIds = new List<int>();
                if (mItem.FetchType == FetchType.Child)
                {
                    itemIds = newItems.Where(obj => obj.MetaItemId == mItem.Id).Select(obj => obj.Id).ToList();
                }
                else
                {
                    itemIds = relationItems.Where(obj => obj.MetaItemId == mItem.Id).Select(obj => obj.Id).ToList();
                }
                if (itemIds.Any())
                {
                    foreach (var itm in GetItemsByItemIdsAndMetaItemView(itemIds, mItem).Distinct())
                    {
                        if (!allItems.Any(obj => obj.Id == itm.Id))
                        {
                            allItems.Add(itm);
                        }
                    }
                }
            }
            return allItems;
        }
        /// <summary>
        /// Produces the text for one property cell. With a word value it shows that word, masked as
        /// "*****" for passwords; DateTime values are kept as stored but blanked when unparseable;
        /// Date values are reformatted by UI culture. Without a word but with referenced items, it
        /// lists their names joined by commas.
        /// </summary>
        private string GetPropertyValue(ItemProperty currentProperty, List<Word> wordList, List<Item> propertyObjectItems, List<Item> allItems)
        {
            var PropertyValue = string.Empty;

            // Only the last word that has a WordId is used, so an earlier value is ignored.
            var valueWord = currentProperty.Words.LastOrDefault(obj => obj.WordId.HasValue);
            if (valueWord != null)
            {
                // The word must be in wordList; GetData loads every property value word, so this
                // lookup finds it.
                PropertyValue = (currentProperty.PropertyValueType == (int)MetaItemPropertyValueType.Password
                    ? "*****"
                    : wordList.FirstOrDefault(obj => obj.Id == valueWord.WordId.Value).Value);

                if (currentProperty.PropertyValueType == (int)MetaItemPropertyValueType.DateTime && !string.IsNullOrEmpty(PropertyValue))
                {
                    try
                    {
                        Convert.ToDateTime(PropertyValue);
                    }
                    catch
                    {
                        PropertyValue = string.Empty;
                    }
                }
                else if (currentProperty.PropertyValueType == (int)MetaItemPropertyValueType.Date && !string.IsNullOrEmpty(PropertyValue))
                {
                    try
                    {
                        var formatDate = Convert.ToDateTime(PropertyValue);
                        // Only the nl-NL UI culture gets day first; all others get month first.
                        // The '/' in the format is written as the current culture's date
                        // separator.
                        if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "nl-NL")
                        {
                            PropertyValue = formatDate.ToString("dd/MM/yyyy");
                        }
                        else
                        {
                            PropertyValue = formatDate.ToString("MM/dd/yyyy");
                        }
                    }
                    catch
                    {
                        PropertyValue = string.Empty;
                    }
                }
            }
            else
            {
                var objectItems = currentProperty.Words.LastOrDefault(obj => !string.IsNullOrEmpty(obj.ObjectItemId));
                if (objectItems != null)
                {
                    // Names are joined in the order of the stored list, skipping ids whose items
                    // were not loaded; items named A and B give "A,B", a single item gives just
                    // its name.
                    foreach (var item in GetDeserializedObjectItems(objectItems.ObjectItemId))
                    {
                        var itemData =
                        propertyObjectItems.FirstOrDefault(obj => obj.Id == item.Id);
                        if (itemData != null)
                        {
                            PropertyValue = string.Format(string.IsNullOrEmpty(PropertyValue) ? "{1}" : "{0},{1}", PropertyValue, itemData.Name);
                        }
                    }
                }
            }
            return PropertyValue;
        }
     
        
        /// <summary>
        /// Loads words by id in digit-bounded batches; an empty list makes no repository call and
        /// returns an empty list.
        /// </summary>
        private List<Word> GetWords(List<int> wordIds)
        {
            var subList = new List<int>();
            var wordList = new List<Word>();

            var perCount = 0;
            var startCount = 0;
            for (int i = 0; i < wordIds.Count; i++)
            {
                perCount += wordIds[i].ToString().Length;
                if (perCount > recordCount || i == wordIds.Count - 1)
                {
                    subList = wordIds.Skip(startCount).Take(i + 1 - startCount).ToList();

                    var wList = _wordRepository.GetAllWords(subList);
                    wordList.AddRange(wList);

                    startCount = i + 1;
                    perCount = 0;
                }
            }
            return wordList;

        }

        /// <summary>
        /// Reads SharePoint login settings from an application item. It finds the word
        /// "WebServiceApplication" with semantic id 24, the first meta item tied to it, and the
        /// first of two fixed item names under that meta item. Its properties, matched by their
        /// name word, give the user name, the decrypted password and an application-key flag.
        /// Anything not found leaves empty strings and no flag.
        /// </summary>
        public SharePointCredentials GetUserNamePassword()
        {
            string UserName = "";
            string Password = "";
            var useApplicationKey = false;

            // Yields 0 when no such word exists, which skips every lookup and returns empty
            // credentials.
            var appServiceWordID = _wordRepository.GetWordByValueAndSemanticId("WebServiceApplication", 24).Select(s => s.Id).FirstOrDefault();
            if (appServiceWordID > 0)
            {
                var metaItems = _metaItemRepository.GetMetaItemByWordId(appServiceWordID, 1, 0, 0).ToList();
                if (metaItems != null)
                {
                    var metaItem = metaItems.FirstOrDefault();
                    if (metaItem != null)
                    {
                        // The second name is tried only when the first finds no item.
                        var appitem = _itemRepository.GetItemByNameAndMetaItemId("CalnoLio Office365", metaItem.Id).FirstOrDefault();
                        if (appitem == null)
                        {
                            appitem = _itemRepository.GetItemByNameAndMetaItemId("EvveVo Office365", metaItem.Id).FirstOrDefault();
                        }
                        
                        if (appitem != null)
                        {
                            var itemPropertiesForMigration =
                                _itemPropertyRepository.GetPropertiesByItemIds(
                                    new List<int> { appitem.Id },
                                    false, false);

                            var metaItemProperties = _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItemId(metaItem.Id);

                            // Words without an id are mapped to 0 so every property word can be
                            // loaded in one call.
                            var metawordIDs = metaItemProperties.SelectMany(obj => obj.Words)
                            .Select(obj => (obj.WordId.HasValue == false ? 0 : obj.WordId.Value)).ToList();

                            var metaWords = _wordRepository.GetAllWords(metawordIDs);

                            foreach (var metaProperty in metaItemProperties)
                            {
                                foreach (var singleWord in metaProperty.Words)
                                {
                                    // Property words whose status text contains "status\":4" are
                                    // skipped.
                                    if (!singleWord.Status.ToLower().Contains("status\":4"))
                                    {
                                        var word = metaWords.FirstOrDefault(obj => obj.Id == singleWord.WordId);
                                        if (word != null)
                                        {
                                            if (word.Value.ToLower().Equals("username"))
                                            {
                                                var valueItemProperty =
                                                    itemPropertiesForMigration.Where(obj =>
                                                        obj.MetaItemPropertyId == metaProperty.Id).FirstOrDefault();

                                                if (valueItemProperty != null)
                                                {
                                                    var userNameWord =
                                                        valueItemProperty.Words.FirstOrDefault();

                                                    // The first word of the property value is used, and
                                                    // it must carry a WordId.
                                                    UserName = _wordRepository.GetById(userNameWord.WordId.Value).Value;

                                                }
                                            }
                                            else if (word.Value.ToLower().Equals("servicepassword"))
                                            {
                                                var valueItemProperty =
                                                    itemPropertiesForMigration.Where(obj =>
                                                        obj.MetaItemPropertyId == metaProperty.Id).FirstOrDefault();

                                                if (valueItemProperty != null)
                                                {
                                                    var userPasswordWord =
                                                        valueItemProperty.Words.FirstOrDefault();

                                                    // A decryption failure here goes to the caller, as
                                                    // nothing in this method catches it.
                                                    Password = CryptorEngine.Decrypt(_wordRepository
                                                        .GetById(userPasswordWord.WordId.Value).Value, true);

                                                }
                                            }
                                            else if (word.Value.ToLower().Equals("useapplicationkey"))

                                            {
                                                try
                                                {
                                                    var valueItemProperty =
                                                    itemPropertiesForMigration.Where(obj =>
                                                        obj.MetaItemPropertyId == metaProperty.Id).FirstOrDefault();

                                                    if (valueItemProperty != null)
                                                    {
                                                        var userPasswordWord =
                                                            valueItemProperty.Words.FirstOrDefault();

                                                        var boolWord = _wordRepository
                                                            .GetById(userPasswordWord.WordId.Value);

                                                        // The values "ja", "yes" or "true", in any case,
                                                        // turn on application-key mode; an error while
                                                        // reading this property leaves it off.
                                                        useApplicationKey = boolWord.Value.ToLower() == "ja" || boolWord.Value.ToLower() == "yes"
                                                            || boolWord.Value.ToLower() == "true";

                                                    }
                                                }
                                                catch (Exception ex)
                                                {

                                                }
                                            }
                                            



                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }

            // Without the flag the third argument is an empty string; with it,
            // SharePointCredentialsType.Application is passed instead.
            if (!useApplicationKey)
            {
                return new SharePointCredentials(UserName, Password, "");
            }
            else
            {
                return new SharePointCredentials(UserName, Password, SharePointCredentialsType.Application);
            }
        }

        /// <summary>
        /// Handles the other item of a relation change. If its meta item appears anywhere in the
        /// view, it sets filterField2 to its node's first ID-like column and returns its
        /// start-point items. Otherwise it returns an empty list and leaves filterField2 as it was.
        /// </summary>
        private List<int> GetRelatedItemStartPoints(Item relatedItem, ICView view, ref string filterField2)
        {
            var startPointItemIDs = new List<int>();

            if (IsViewUseMetaItem(view.ViewJSON, relatedItem.MetaItemId))
            {
                Logger.Info("MetaItem is used in the view for item - " + relatedItem.Name);
                var viewJson = GetDtoObject<SyncMetaItemViewDto>(view.ViewJSON);

                UpdateParentMetaItem(viewJson, null);
                var metaItemView = GetMetaItemInView(viewJson, relatedItem.MetaItemId);

                var filterCol2 = metaItemView.ViewProperties
                    .Where(obj => obj.DisplayName.ToLower().Trim().EndsWith("id") ||
                         obj.DisplayName.ToLower().Trim().EndsWith("[id]"))
                     .FirstOrDefault();
                if(filterCol2!= null)
                {
                    filterField2 = filterCol2.DisplayName;
                }
                startPointItemIDs = GetStartPointItemForItem(metaItemView, relatedItem.MetaItemId, relatedItem.Id);
            }

            return startPointItemIDs;

        }

        /// <summary>
        /// Parses the semicolon text from ProcessTableData, with the header on the first line. It
        /// keeps rows whose filterColumn1 equals filterValue1, and with relations and a second
        /// column also requires filterColumn2 to equal filterValue2. For ItemDelete it then keeps
        /// only rows where filterColumn1 differs, so the result is always empty and SyncViewForItem
        /// takes its delete branch.
        /// </summary>
        private string FilterDataTable(string viewDetails, bool useRelations, string filterColumn1, string filterValue1, string filterColumn2, string filterValue2, string syncAction)
        {
            var filterData = "";
            StringBuilder sb = new StringBuilder();
            // Brackets are stripped because ProcessTableData writes header names without them;
            // "Product [ID]" becomes "Product ID".
            filterColumn1 = filterColumn1.Replace("[", "").Replace("]","");
            filterColumn2 = filterColumn2.Replace("[", "").Replace("]","");

            var dt = new System.Data.DataTable();

            // Splitting on both '\r' and '\n' and removing empty entries treats CRLF as one break
            // and drops blank lines.
            var rowData = viewDetails
                .Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            var columns = rowData[0]
                .Split(";".ToCharArray())
                .Select(cl => new System.Data.DataColumn(cl));

            dt.Columns.AddRange(columns.ToArray());

            // Rows are added inside the Select, so ToList is what fills the table; field counts
            // match the header because ProcessTableData turns ';' inside values into ','.
            var rows = rowData.Skip(1).Select(st => dt.Rows.Add(st.Split(";".ToCharArray()))).ToList();
            EnumerableRowCollection<DataRow> query = null;
            var validFilter = false;

            // With relations but no second column, no query is built and the result is empty.
            if (!string.IsNullOrEmpty(filterColumn2) & useRelations)
            {
                    query = from r in dt.AsEnumerable()
                    where r.Field<string>(filterColumn1) == filterValue1 & r.Field<string>(filterColumn2) == filterValue2
                    select r;
                validFilter = true;
            }
            else if (!useRelations)
            {
                
                    query = from r in dt.AsEnumerable()
                    where r.Field<string>(filterColumn1) == filterValue1
                    select r;
                validFilter = true;

            }

            if(syncAction.Equals("ItemDelete"))
            {
                query = from r in query
                    where r.Field<string>(filterColumn1) != filterValue1
                    select r;

            }

            // When no row matches, the result is an empty string, not a header-only table.
            if (query != null && query.Any() & validFilter)
            {
                DataTable groupedResult = query.CopyToDataTable();
                var columnNames = dt.Columns.Cast<System.Data.DataColumn>().Select(x => x.ColumnName).ToArray();
                sb.AppendLine(string.Join(";", columnNames));

                foreach (System.Data.DataRow itemData in groupedResult.Rows)
                {
                    var addedFields = itemData.ItemArray.Select(field => field.ToString().Replace("\n", "").Replace("\r", "")).ToArray();
                    sb.AppendLine(string.Join(";", addedFields));
                }

                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    filterData = sb.ToString();
                }
            }


            return filterData;
        }


        /// <summary>
        /// Builds a CAML query on Title. With relations and a second field it combines Title equals
        /// title with either field1 equals value1 and field2 empty, or field2 equals value2 and
        /// field1 empty. Without relations it is Title equals title and field1 empty. With
        /// relations but no second field it returns an empty string.
        /// </summary>
        private string GetCamlDeleteQuery(bool useRelations, string title, string filterField1, string filterValue1, string filterField2, string filterValue2)
        {

            var qryString = "";
            string titleFieldQueryString = string.Format("<Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq>", "Title", title);
            string filter1FieldQueryString = "";
            string filter2FieldQueryString = "";

            filterField1 = filterField1.Replace("[", "").Replace("]", "");
            filterField2 = filterField2.Replace("[", "").Replace("]", "");
            if (!string.IsNullOrEmpty(filterField2) & useRelations)
            {
                filter1FieldQueryString = string.Format("<Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq>", filterField1, filterValue1);
                filter2FieldQueryString = string.Format("<IsNull><FieldRef Name='{0}'/></IsNull>", filterField2);
                string filter2FieldQueryString1 = string.Format("<Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq>", filterField2, filterValue2);
                string filter1FieldQueryString1 = string.Format("<IsNull><FieldRef Name='{0}'/></IsNull>", filterField1);

                qryString = "<View><Query><Where><And>" + titleFieldQueryString + "<Or><And>" + filter1FieldQueryString + filter2FieldQueryString + "</And><And>" + filter2FieldQueryString1 + filter1FieldQueryString1 + "</And></Or></Where></Query></View>";

            }
            else if (!useRelations)
            {
                filter1FieldQueryString = string.Format("<IsNull><FieldRef Name='{0}'/></IsNull>", filterField1, "");
                qryString = "<View><Query><Where><And>" + titleFieldQueryString + filter1FieldQueryString + "</And></Where></Query></View>";

            }

            return qryString;
        }

        /// <summary>
        /// Builds a CAML query for rows whose metaItemIdColumnName field equals startPointItemID
        /// and whose filterField1 equals filterValue1, with filterField2 equal to filterValue2 when
        /// relations are used. All values are compared as Text. Only the form without relations
        /// sets RowLimit 1000. With relations but no second field the result is empty.
        /// </summary>
        private string GetCamlFilterQuery(bool useRelations, string title, int startPointItemID, string metaItemIdColumnName, string filterField1, string filterValue1, string filterField2, string filterValue2)
        {

            var qryString = "";
            // The first test uses the column name as given; only the two filter fields have their
            // brackets stripped.
            string titleFieldQueryString = string.Format("<Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq>", metaItemIdColumnName, startPointItemID.ToString());
            string filter1FieldQueryString = "";
            string filter2FieldQueryString = "";

            filterField1 = filterField1.Replace("[", "").Replace("]", "");
            filterField2 = filterField2.Replace("[", "").Replace("]", "");

            if (!string.IsNullOrEmpty(filterField2) & useRelations)
            {
                filter1FieldQueryString = string.Format("<Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq>", filterField1, filterValue1);
                filter2FieldQueryString = string.Format("<Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq>", filterField2, filterValue2);

                qryString = "<View><Query><Where><And>" + titleFieldQueryString + "<And>" + filter1FieldQueryString + filter2FieldQueryString + "</And></And></Where></Query></View>";

            }
            else if (!useRelations)
            {
                filter1FieldQueryString = string.Format("<Eq><FieldRef Name='{0}'/><Value Type='Text'>{1}</Value></Eq>", filterField1, filterValue1);
                // Example: start point 12, column "StartId", field "[TaskId]" and value "40" give
                // an And of StartId equal to 12 and TaskId equal to 40.
                qryString = "<View><Query><Where><And>" + titleFieldQueryString + filter1FieldQueryString + "</And></Where></Query><RowLimit>1000</RowLimit></View>";
            }

            return qryString;
        }

        /// <summary>
        /// Pushes item changes to SharePoint lists. For every CustomGridView view that an exported
        /// list uses, each item whose meta item is in the view is traced to its start points. The
        /// view is rebuilt per start point, filtered to that item's rows and sent to every site of
        /// each exported entry with the same view name. Failures are logged, and one site or start
        /// point failing does not stop the others.
        /// </summary>
        public void SyncViewForItem(List<int> items, string syncAction)
        {
            try
            {
                var itemIDs = items.Select(obj => obj.ToString()).ToArray();
                Logger.Info("SyncViewForItemn | " + DateTime.Now.ToString() + " | " + syncAction + " | " + string.Join(";", itemIDs));

                var allItems = _itemRepository.GetAllItemsByIds(items).ToList();

                // Looks up the list configuration item under meta item 24; the result is 0 when it
                // does not exist.
                var listOfListsID = GetItemIdByName("ListManagement Configuration Columns", 24);

                var itemNames = allItems.Select(obj => obj.Name).ToArray();
                Logger.Info("SyncViewForItemn | " + DateTime.Now.ToString() + " | " + string.Join(";", itemNames));

                Item relationCreateItem = null;
                var IsRelationIDAvailable = false;
                // For relation actions, the last item returned by the repository is taken as the
                // relation's other end and removed from the items to sync.
                if (syncAction.Equals("ItemRelationDelete") || syncAction.Equals("ItemRelationCreate"))
                {
                    IsRelationIDAvailable = true;
                    relationCreateItem = allItems.LastOrDefault();
                    allItems.Remove(relationCreateItem);
                }

                var listMetaitemRelationProperties = _metaItemRelationPropertyRepository.GetMetaItemRelationProperty(listOfListsID, "ListViewName");
                if(listMetaitemRelationProperties != null && listMetaitemRelationProperties.Count()>0)
                {
                    var listMetaitemRelationPropertyIds = listMetaitemRelationProperties.Select(obj => obj.Id).ToList();

                    var listExportedView = GetListItemsExportedWithView(listOfListsID, listMetaitemRelationPropertyIds);

                    var repoViews = _viewRepository.GetViews("CustomGridView");

                    var wordList = GetWordList(repoViews.ToList());

                    // A new ExportDto per run; nothing below fills it, so it reaches ExportManager
                    // as created here.
                    exportDto = new ExportDto();

                    var authentication = GetUserNamePassword();
                    foreach (var sigleView in repoViews)
                    {
                        var viewNameWord = sigleView.Words.FirstOrDefault(obj => obj.WordPurpose == (int)WordPurpose.Name);
                        // A view without a name word gets an empty name and matches only a list
                        // entry with an empty view name.
                        var viewName = viewNameWord != null ? wordList.FirstOrDefault(obj => obj.Id == viewNameWord.WordId).Value : string.Empty;

                        // Only views that some exported list uses are synced; all other views are
                        // skipped.
                        var singleListView = listExportedView.FirstOrDefault(obj => obj.ViewName == viewName);

                        if (singleListView != null)
                        {
                            Logger.Info("View is matched with name - " + viewName);


                            foreach (var itemData in allItems)
                            {
                                // Skips items whose meta item does not appear anywhere in this
                                // view.
                                if(IsViewUseMetaItem(sigleView.ViewJSON, itemData.MetaItemId))
                                {
                                    var filterField2 = "";
                                    Logger.Info("MetaItem is used in the view for item - " + itemData.Name);
                                    var viewJson = GetDtoObject<SyncMetaItemViewDto>(sigleView.ViewJSON);

                                    UpdateParentMetaItem(viewJson, null);

                                    var excludedColumnHiddenValue = "";
                                    // Requires the view to have a start-point meta item, as its
                                    // Value is read directly.
                                    var excludedMetaItem = GetMetaItemInView(viewJson, sigleView.StartPointMetaItemId.Value);

                                    if (excludedMetaItem != null)
                                    {
                                        var excludedCol = excludedMetaItem.ViewProperties
                                            .FirstOrDefault(obj => obj.Id == -2);
                                        if (excludedCol != null)
                                        {
                                            excludedColumnHiddenValue = excludedCol.DisplayName;
                                        }

                                    }
                                    var metaItemView = GetMetaItemInView(viewJson, itemData.MetaItemId);

                                    var startPointItemIDs = GetStartPointItemForItem(metaItemView, itemData.MetaItemId, itemData.Id);

                                    // The first ID-like column of the item's node is the one the
                                    // rows are filtered on, with the item's own Id as the value.
                                    var startPointIDCol = metaItemView.ViewProperties.Where(obj => obj.DisplayName.ToLower().Trim().EndsWith("id") ||
                                            obj.DisplayName.ToLower().Trim().EndsWith("[id]")).FirstOrDefault();

                                    string startPointColumn = "";
                                    string startPointValue = "";
                                    if (startPointIDCol != null)
                                    {
                                        startPointColumn = startPointIDCol.DisplayName;
                                    }
                                    startPointValue = itemData.Id.ToString();
                                    var relatedItemID = "";

                                    // For ItemRelationCreate, start points are limited to those
                                    // shared with the related item, when it has any, so only rows
                                    // holding both ends change. For ItemRelationDelete the sets
                                    // are merged so every affected start point is refreshed. Start
                                    // points {1,2} and related {2,3} give {2} on create and
                                    // {1,2,3} on delete.
                                    if (IsRelationIDAvailable)
                                    {
                                        var relatedItemStartpoints = GetRelatedItemStartPoints(relationCreateItem, sigleView, ref filterField2);
                                        relatedItemID = relationCreateItem.Id.ToString();

                                        if (syncAction.Equals("ItemRelationCreate") && relatedItemStartpoints.Count > 0)
                                        {
                                            startPointItemIDs = startPointItemIDs.Intersect(relatedItemStartpoints).ToList();
                                        }
                                        else if (syncAction.Equals("ItemRelationDelete"))
                                        {
                                            startPointItemIDs = startPointItemIDs.Union(relatedItemStartpoints).ToList();

                                        }
                                    }

                                    if (startPointItemIDs.Count > 0)
                                    {

                                        // Distinct keeps a start point reached by several paths
                                        // from being synced twice.
                                        foreach (var startPointItemID in startPointItemIDs.Distinct())
                                        {
                                            var startPointItem = _itemRepository.GetById(startPointItemID);

                                            try
                                            {
                                                Logger.Info("Getting the view for startpoint - " + startPointItem.Name);
                                                DataTable tableForView = new DataTable();
                                                var viewDataWithOutQuery = GetView(sigleView.Id,
                                                    startPointItemID, false, "", tableForView);
                                                var viewCSV = ProcessTableData(viewDataWithOutQuery);
                                                // With relations the rows must also match the
                                                // related item's Id in its ID column.
                                                viewCSV = FilterDataTable(viewCSV, IsRelationIDAvailable, startPointColumn, startPointValue, filterField2, relatedItemID, syncAction);

                                                startPointItem = _itemRepository.GetById(startPointItemID);

                                                if (startPointItem != null)
                                                {

                                                    // Every exported entry with this view name is
                                                    // synced, each to all of its sites; log messages
                                                    // still show the first matching entry's list name.
                                                    foreach (var exportedView in listExportedView)
                                                    {
                                                        if (exportedView.ViewName == singleListView.ViewName)
                                                        {
                                                            foreach (var SiteURL in exportedView.SiteList)
                                                            {
                                                                try
                                                                {
                                                                    ExportManager exportManager = new ExportManager(SiteURL,
                                                                        authentication, exportDto);

                                                                    // With non-empty text, create actions add records
                                                                    // with no CAML filter, while validate and update
                                                                    // actions pass a filter that finds the existing
                                                                    // rows. Other action names with non-empty text send
                                                                    // nothing.
                                                                    if (!string.IsNullOrEmpty(viewCSV))
                                                                    {
                                                                        if (syncAction.Equals("ItemRelationCreate") || syncAction.Equals("ItemCreate"))
                                                                        {
                                                                            Logger.Info("Sync Site  : " + SiteURL + " List " + singleListView.ListName + " for adding records");
                                                                            exportManager.SyncViewForStartPoint(SiteURL, exportedView.ListName, viewCSV, "", startPointItem.Name, syncAction);


                                                                        }
                                                                        else if (syncAction.Equals("ItemValidate") || syncAction.Equals("ItemUpdate"))
                                                                        {
                                                                            Logger.Info("Sync Site  : " + SiteURL + " List " + singleListView.ListName + " for updating records");
                                                                            string filter = GetCamlFilterQuery(IsRelationIDAvailable, startPointItem.Name, startPointItem.Id, excludedColumnHiddenValue, startPointColumn, startPointValue, filterField2, relatedItemID);
                                                                            exportManager.SyncViewForStartPoint(SiteURL, exportedView.ListName, viewCSV, filter, startPointItem.Name, syncAction);


                                                                        }

                                                                    }
                                                                    else
                                                                    {
                                                                        // Empty text leads to an export only for delete
                                                                        // actions, with a filter that finds the rows to
                                                                        // remove; for other actions it is only logged.
                                                                        if (syncAction.Equals("ItemRelationDelete") || syncAction.Equals("ItemDelete"))
                                                                        {
                                                                            Logger.Info("Sync Site  : " + SiteURL + " List " + singleListView.ListName + " for deleting records");
                                                                            string filter = GetCamlFilterQuery(IsRelationIDAvailable, startPointItem.Name, startPointItem.Id, excludedColumnHiddenValue, startPointColumn, startPointValue, filterField2, relatedItemID);
                                                                            exportManager.SyncViewForStartPoint(SiteURL, exportedView.ListName, viewCSV, filter, startPointItem.Name, syncAction);

                                                                        }
                                                                        else
                                                                        {
                                                                            Logger.Info("View is empty for create action");
                                                                        }


                                                                    }


                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    Logger.Error("Failed to Sync Site : " + SiteURL + " for List " + singleListView.ListName);
                                                                    Logger.Error(ex);
                                                                }

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Error("Failed to sync for start point : " + startPointItem.Name + " and View - " + singleListView.ViewName);
                                                Logger.Error(ex);
                                            }


                                        }


                                    }
                                }



                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                Logger.Error("Sync Failed : " + ex.Message);
            }
        }
        /// <summary>
        /// One list exported with a view: the list item's Id and Name, the view name and the site
        /// addresses, taken from export response data, it was sent to.
        /// </summary>
        public class ListExportedView
        {
            public int Id;
            public string ListName;
            public string ViewName;
            public List<string> SiteList;

        }
        /// <summary>
        /// Finds lists that were exported with a view. It takes the items of every meta item mapped
        /// to the list configuration item, skipping mappings whose status contains "status\":4". It
        /// keeps those that appear in a relation with one of the given relation properties and
        /// reads the view item used as that property. Export logs whose response contains
        /// "startportal" or "startportaal" supply the sites; lists with no such site are left out.
        /// </summary>
        private List<ListExportedView> GetListItemsExportedWithView(int listColumnManagementItem, List<int> itemRelationPropertyIDs)
        {
            List<ListExportedView> listExportedView = new List<ListExportedView>();
            var mappedListItems = _itemMetaitemRelationRepository.GetAllRelationsByItemId(listColumnManagementItem);

            var itemRelProps = _itemRelationRepository.GetItemRelationsForPropertys(itemRelationPropertyIDs);

            var titems = new List<Item>();

            if (mappedListItems != null && mappedListItems.Count() > 0)
            {
                foreach (var mappedListItem in mappedListItems)
                {
                    if (!mappedListItem.Status.ToLower().Contains("status\":4"))
                    {
                        var items = _itemRepository.GetAllItemsByMetaItem(mappedListItem.MetaitemId.Value, false);

                        if (items != null)
                        {
                            titems.AddRange(items);
                        }
                    }
                }

                foreach (var titem in titems)
                {
                    // An item matches whether it sits on the from side or the to side of the
                    // relation.
                    if (itemRelProps.Select(obj => obj.FromItemId).Contains(titem.Id) ||
                        itemRelProps.Select(obj => obj.ToItemId).Contains(titem.Id))
                    {
                        var itemrels = itemRelProps.Where(obj => obj.FromItemId == titem.Id || obj.ToItemId == titem.Id);

                        if (itemrels != null && itemrels.Count() > 0)
                        {
                            // Only the first relation of the item is used to find the view name.
                            var itemrel = itemrels.FirstOrDefault();

                            var items = _itemRelationPropertyRepository.GetItemsUsedAsProperty(itemrel.Id, itemRelationPropertyIDs);

                            if (items != null && items.Count() > 0)
                            {
                                var exportLogs = _appExportLogRepository.GetExportedApplicationIds(titem.Id);

                                if (exportLogs != null && exportLogs.Count() > 0)
                                {
                                    var vendorPortals = new List<string>();
                                    foreach (var exportLog in exportLogs)
                                    {
                                        if (exportLog.RelationId.HasValue)
                                        {
                                            // The referenced export log must exist, and a log
                                            // whose status contains "status\":4" is ignored.
                                            var appExport = _appExportLogRepository.GetById(exportLog.RelationId.Value);
                                            if (!appExport.Status.ToLower().Contains("status\":4"))
                                            {
                                                if (appExport.ResponseData.ToLower().Contains("startportal")
                                                    || appExport.ResponseData.ToLower().Contains("startportaal"))
                                                {

                                                    vendorPortals.Add(appExport.ResponseData);
                                                }
                                            }
                                        }
                                    }

                                    if (vendorPortals.Count > 0)
                                    {
                                        listExportedView.Add(new ListExportedView()
                                        {
                                            Id = titem.Id,
                                            ListName = titem.Name,
                                            ViewName = items.FirstOrDefault().Name,
                                            SiteList = vendorPortals
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return listExportedView;
        }

        /// <summary>
        /// Turns the table from GetData into semicolon text: a header of display names without
        /// brackets, then one line per row. When both flags are false it returns JSON via
        /// ConvertDataTabletoString. It reads the columns field, so it must follow GetData for the
        /// same view.
        /// </summary>
        private string ProcessTableData(DataTable table, bool IsCSVExport = true, bool ExcludeColumnRepeat = false)
        {
            var result = "";
            var viewColumns = new List<ViewColumn>();
            var distinctColumns = new List<MetaItemPropertyViewDto>();
            // Merged the same way as in GetData, so header fields line up with the table's
            // columns.
            foreach (var column in columns)
            {
                if (!distinctColumns.Any(obj => obj.DisplayName == column.DisplayName))
                {
                    distinctColumns.Add(column);
                }
            }
            foreach (var column in distinctColumns)
            {
                viewColumns.Add(new ViewColumn()
                {
                    Name = string.Format("{0}_{1}", column.Name, column.Sequence),
                    DisplayName = column.DisplayName,
                    IsMetaItem = column.Id <= 0,
                    MetaItemPropertyId = column.Id,
                    MetaItemId = column.MetaItemId,
                    Sequence = column.Sequence
                });
            }
            var metaItemIds = viewColumns.Where(obj => obj.MetaItemPropertyId > 0).Select(obj => obj.MetaItemPropertyId).ToList();
            var previousGroupText = "";

            var allMetaItemPropertyIds = _metaItemPropertyRepository.GetPropertiesByMetaItemPropertyIds(metaItemIds);
            // Marks columns whose property is of URL or Hyperlink type.
            foreach (var column in viewColumns)
            {
                var metaItemProperty =
                    allMetaItemPropertyIds.FirstOrDefault(
                        obj => obj.Id == column.MetaItemPropertyId);
                if (metaItemProperty != null)
                {
                    column.ShowHyperLink = metaItemProperty.ValueType == (int)MetaItemPropertyValueType.URL || metaItemProperty.ValueType == (int)MetaItemPropertyValueType.Hyperlink;
                }

            }

            // Either flag selects the text format.
            if (IsCSVExport | ExcludeColumnRepeat)
            {
                StringBuilder sb = new StringBuilder();
                var columnNames = viewColumns.Select(column =>
                    column.DisplayName.Replace("[", "").Replace("]", "")).ToArray();
                sb.AppendLine(string.Join(";", columnNames));

                var groupColumns = new List<MetaItemPropertyViewDto>();
                


                // ID-like columns end in "id" with more than 2 characters, or in "[id]" with more
                // than 4, so a column named just "Id" or "[Id]" never groups rows.
                groupColumns = distinctColumns.Where(obj =>
                    (obj.DisplayName.ToLower().EndsWith("id") && obj.DisplayName.Length > 2) ||
                    (obj.DisplayName.ToLower().EndsWith("[id]") && obj.DisplayName.Length > 4)).ToList();

                // Only "[id]" columns treat an empty value as "0" when building the group key.
                var defaultValueColumns = distinctColumns.Where(obj => (obj.DisplayName.ToLower().EndsWith("[id]") && obj.DisplayName.Length > 4)).ToList();

                bool IsAvailable = true;
                if (groupColumns.Count != 0)
                {
                    IsAvailable = false;
                    // Rows are grouped by their ID values and only the first of each group is
                    // kept; rows with an incomplete key are dropped. Keys "5-9", "5-9", "6-9" and
                    // "" leave the first "5-9" row and the "6-9" row.
                    var groupingQuery = (from row in table.AsEnumerable()
                                         let currentGroupText = GetRowGroup(row, groupColumns, groupColumns.Count, defaultValueColumns)
                                         group row by currentGroupText into currentGroup
                                         where !string.IsNullOrEmpty(currentGroup.Key)
                                         select currentGroup.First());
                    // When no row has a complete key, only the header line is written.
                    if (groupingQuery.Any())
                    {
                        // CopyToDataTable keeps the original columns, so the row text still lines
                        // up with the header.
                        table = groupingQuery.CopyToDataTable();
                        IsAvailable = true;
                    }
                }

                if (IsAvailable)
                {
                    foreach (DataRow itemData in table.Rows)
                    {
                        // Line breaks inside a value are removed so the row stays on one line when
                        // it is split again, and a ';' becomes ',' so it does not start a new field.
                        var addedFields = itemData.ItemArray.Select(field => field.ToString().Replace("\n", "").Replace("\r", "").Replace(";", ",")).ToArray();
                        sb.AppendLine(string.Join(";", addedFields));
                    }
                }


                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    result = sb.ToString();
                }
            }
            else
            {
                result = ConvertDataTabletoString(table);
            }

            return result;
        }

        /// <summary>
        /// One column of a view node as read from view JSON; only Id and DisplayName are read in
        /// this class.
        /// </summary>
        public class SyncMetaItemPropertyViewDto
        {
            public int Id { get; set; }

            public string Name { get; set; }

            public string DisplayName { get; set; }

            public int Sequence { get; set; }

            public bool IsSelected { get; set; }

            public int CSVHeaderSeq { get; set; }

            public string CSVHeaderName { get; set; }

            public int MetaItemId { get; set; }
        }

        /// <summary>
        /// View tree node read from view JSON: a meta item Id with its columns and sub-nodes and
        /// how its items are fetched from the parent. ParentMetaItem is filled after parsing by
        /// UpdateParentMetaItem.
        /// </summary>
        public class SyncMetaItemViewDto
        {
            public SyncMetaItemViewDto()
            {
                ViewMetaItems = new List<SyncMetaItemViewDto>();
                ViewProperties = new List<SyncMetaItemPropertyViewDto>();

                ParentMetaItem = null;
            }

            public int Id { get; set; }

            public string Name { get; set; }

            public string DisplayName { get; set; }

            public string ColumnDisplayName { get; set; }

            /// <summary>
            /// When read with System.Text.Json, FetchType is accepted as the enum's name, such as
            /// "Child", as well as a number.
            /// </summary>
            [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]

            public FetchType FetchType { get; set; }

            public IList<SyncMetaItemViewDto> ViewMetaItems { get; set; }

            public IList<SyncMetaItemPropertyViewDto> ViewProperties { get; set; }

            public long UniqueId { get; set; }

            public SyncMetaItemViewDto ParentMetaItem { get; set; }

        }
        /// <summary>
        /// Depth-first search for the first node with the meta item id; returns null when the tree
        /// does not contain it.
        /// </summary>
        private SyncMetaItemViewDto GetMetaItemInView(SyncMetaItemViewDto metaItemView, int metaItemID)
        {
            SyncMetaItemViewDto matchedMetaItemView = null;

            if (metaItemView.Id == metaItemID)
            {
                matchedMetaItemView = metaItemView;
            }
            else
            {
                foreach (var metaItemSubView in metaItemView.ViewMetaItems)
                {
                    matchedMetaItemView = GetMetaItemInView(metaItemSubView, metaItemID);
                    if (matchedMetaItemView != null)
                    {
                        break;
                    }
                }
            }

            return matchedMetaItemView;
        }
        /// <summary>
        /// Walks from an item to the root items of the view it sits under. At a Child node it
        /// recurses with the parent item; at a Link node it recurses with every related item of the
        /// parent node's meta item. Example: task 30 under project 20, linked to portfolio roots 1
        /// and 2, gives [1, 2]. The list can repeat ids, and any error returns what was collected
        /// so far.
        /// </summary>
        public List<int> GetStartPointItemForItem(SyncMetaItemViewDto metaItemView, int metaItemID, int currentItemID)
        {

            var startPointIDs = new List<int>();

            try
            {
                if (metaItemView != null)
                {
                    var currentItem = _itemRepository.GetById(currentItemID);
                    // The root node, with no parent and FetchType MetaItem, makes the item its own
                    // start point when its meta item matches.
                    if (currentItem.MetaItemId == metaItemID && metaItemView.ParentMetaItem == null
                    && metaItemView.FetchType == FetchType.MetaItem)
                    {
                        startPointIDs.Add(currentItemID);
                    }
                    else
                    {
                        if (metaItemView.FetchType == FetchType.Child && currentItem.ParentId.HasValue)
                        {

                            var startPointItemIDs = GetStartPointItemForItem(metaItemView.ParentMetaItem,
                                metaItemView.ParentMetaItem.Id, currentItem.ParentId.Value);
                            startPointIDs.AddRange(startPointItemIDs);
                        }
                        if (metaItemView.FetchType == FetchType.Link)
                        {

                            // The other end of each relation is taken, in whichever direction it
                            // was stored.
                            foreach (var relatedItem in _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(new List<int>() { currentItem.Id }, new List<int>() { metaItemView.ParentMetaItem.Id }))
                            {
                                var startPointItemID = (relatedItem.ToItemId == currentItem.Id) ? relatedItem.FromItemId : relatedItem.ToItemId;

                                var startPointItemIDs = GetStartPointItemForItem(metaItemView.ParentMetaItem,
                                    metaItemView.ParentMetaItem.Id, startPointItemID);
                                startPointIDs.AddRange(startPointItemIDs);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return startPointIDs;
        }
        /// <summary>
        /// True when any node at any depth has the meta item id.
        /// </summary>
        private bool IsMetaItemSelected(SyncMetaItemViewDto metaItemView, int metaItemID)
        {
            bool isSelected = false;
            if (metaItemView.Id == metaItemID)
            {
                isSelected = true;
            }
            else
            {
                foreach (var metaItemSubView in metaItemView.ViewMetaItems)
                {
                    isSelected = IsMetaItemSelected(metaItemSubView, metaItemID);
                    if (isSelected)
                    {
                        break;
                    }
                }
            }

            return isSelected;
        }
        /// <summary>
        /// Sets each node's ParentMetaItem to the node above it, the root to null; it must run on a
        /// freshly parsed tree before GetStartPointItemForItem.
        /// </summary>
        private void UpdateParentMetaItem(SyncMetaItemViewDto metaItem, SyncMetaItemViewDto parentMetaItem)
        {

            metaItem.ParentMetaItem = parentMetaItem;

            foreach (var childMetaItem in metaItem.ViewMetaItems)
            {
                UpdateParentMetaItem(childMetaItem, metaItem);
            }
        }
        /// <summary>
        /// Parses the view JSON and reports whether the meta item appears at any depth; the parsed
        /// tree is then discarded.
        /// </summary>
        private bool IsViewUseMetaItem(string viewJson, int metaItemID)
        {
            var viewJsonObj = GetDtoObject<SyncMetaItemViewDto>(viewJson);

            UpdateParentMetaItem(viewJsonObj, null);
            return IsMetaItemSelected(viewJsonObj, metaItemID);
        }
        /// <summary>
        /// Loads every word the views refer to: their own words plus the type, category,
        /// perspective, enterprise and start meta item words when above zero. The loading uses
        /// digit-bounded batches, without removing duplicates first.
        /// </summary>
        private List<Word> GetWordList(List<ICView> repoViews)
        {
            var wordIds = new List<int>();

            foreach (var singleView in repoViews)
            {
                foreach (var viewWord in singleView.Words)
                {
                    wordIds.Add(viewWord.WordId);
                }

                if (singleView.TypeWordId > 0)
                {
                    wordIds.Add(singleView.TypeWordId);
                }
                if (singleView.CategoryWordId > 0)
                {
                    wordIds.Add(singleView.CategoryWordId);
                }
                // A null PerspectiveWordId compares as not greater than zero, so Value is only
                // read when it is set.
                if (singleView.PerspectiveWordId > 0)
                {
                    wordIds.Add(singleView.PerspectiveWordId.Value);
                }
                if (singleView.EnterpriseWordId > 0)
                {
                    wordIds.Add(singleView.EnterpriseWordId);
                }
                if (singleView.StartMetaItemWordId > 0)
                {
                    wordIds.Add(singleView.StartMetaItemWordId);
                }
            }

            var subList = new List<int>();
            var wordList = new List<Word>();

            var perCount = 0;
            var startCount = 0;
            for (int i = 0; i < wordIds.Count; i++)
            {
                perCount += wordIds[i].ToString().Length;
                if (perCount > recordCount || i == wordIds.Count - 1)
                {
                    subList = wordIds.Skip(startCount).Take(i + 1 - startCount).ToList();

                    var currentIds = _wordRepository.GetAllWords(subList);
                    wordList.AddRange(currentIds);
                    startCount = i + 1;
                    perCount = 0;
                }
            }
            return wordList;
        }
    }
}
