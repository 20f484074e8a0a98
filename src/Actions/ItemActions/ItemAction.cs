/*
 * Builds item data for callers: it looks up an item's name, returns one item with optional
 * children and properties, and renders the items behind a saved view either as separated text or
 * as a converted data table. Get(ItemByViewRequest) picks the row items from the request, hands
 * them to GetData, and reads the shared columns list afterwards to describe and deduplicate the
 * output. GetRowGroup and GetRowGroup1 build the keys that keep one row per distinct set of
 * id-like values. The private meta item helpers turn a flat list of meta items into a clone-aware
 * start id, a parent-to-child subtree and the depth of a start node.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Actions.ItemActions
{
    public partial class ItemAction : AbstractAction
    {
        private ItemRepository _itemRepository;
        private ItemVersionRepository _itemVersionRepository;
        private ImageRepository _imageRepository;
        private ShapeRepository _shapeRepository;
        private ItemWordRepository _itemWordRepository;
        private WordRepository _wordRepository;
        private MetaItemRepository _metaItemRepository;
        private MetaItemWordRepository _metaItemWordRepository;
        private MetaItemPropertyRepository _metaItemPropertyRepository;
        private CommonActions.StyleAction styleAction;
        private ItemPropertyAction itemPropertyAction;
        private MetaItemPropertyActions.MetaItemPropertyAction metaItemPropertyAction;
        private ItemRelationRepository _itemRelationRepository;
        private ItemPropertyWordRepository _itemPropertyWordRepository;
        private ItemPropertyRepository _itemPropertyRepository;
        private EnterpriseRepository _enterpriseRepository;
        private CultureDataRepository _cultureDataRepository;
        private ImportLogRepository _importLogRepository;
        private ItemRelationActions.ItemRelationAction itemRelationAction;
        private ItemMetaitemRelationPropertyRepository _itemMetaitemRelationPropertyRepository;
        private ItemMetaitemRelationPropertyWordRepository _itemMetaitemRelationPropertyWordRepository;
        private ItemRelationPropertyRepository _itemRelationPropertyRepository;
        private ItemRelationPropertyWordRepository _irPropertyWordRepository;
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
        private ViewRepository _viewRepository;
        private ItemServiceRelationRepository _itemServiceRelationRepository;
        private MetaItemRelationRepository _metaItemRelationRepository;
        private PermissionMetaItemRepository _permissionMetaItemRepository;
        private PermissionItemRepository _permissionItemRepository;
        /// <summary>
        /// Instance state below the repositories stays in place for the lifetime of this
        /// ItemAction, so a single instance carries it from one call to the next.
        /// </summary>
        private int recordCount = 999;
        private string tenantId = string.Empty;
        private Dictionary<long, List<string>> selectIds;
        /// <summary>
        /// Get(ItemByViewRequest) reads this list right after calling GetData and turns it into the
        /// response columns, so it must hold the view's columns by then.
        /// </summary>
        private List<MetaItemPropertyViewDto> columns;
        private MetaItemTypeRepository _metaItemTypeRepository;
        private List<int> allItemIds = new List<int>();
        private Dictionary<int, List<int>> relatedItemsList = new Dictionary<int, List<int>>();
        private Dictionary<int, int> itemDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> itemRelationDictionary = new Dictionary<int, int>();
        public ItemAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            this.InitializeRepositories();
        }

        /// <summary>
        /// Passes the user id to the base action and records whether meta item permissions must be
        /// checked for this instance.
        /// </summary>
        public ItemAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase, int? userId, bool isPermissionOnMetaItemRequired = false) : base(TenantDbContext, MongoDatabase, userId)
        {
            this.InitializeRepositories();
            IsPermissionOnMetaItemRequired = isPermissionOnMetaItemRequired;
        }

        /// <summary>
        /// Maps the single loaded item through MapItems and returns its name. Any exception during
        /// loading or mapping yields an empty string, so an empty result can mean either a failure
        /// or an empty name.
        /// </summary>
        public string Get(int itemId)
        {
            try
            {
                var item = _itemRepository.GetItem(itemId);
                var itemDto = MapItems([item]).FirstOrDefault();
                return itemDto.Name;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Get item's CSV
        /// </summary>
        public ItemByViewResponse Get(ItemByViewRequest request)
        {
            var response = new ItemByViewResponse();
            try
            {


                // Everything below runs only when ValidateRequest accepts the request. The
                // separator defaults to ";" when the request gives none.
                if (ValidateRequest(request, response))
                {
                    string colsep = string.IsNullOrEmpty(request.ColSep) ? ";" : request.ColSep;
                    tenantId = request.TenantId;
                    var view = _viewRepository.GetById(request.ViewId);
                    int metaItemId = request.Id;
                    Repository.Models.Item item = null;
                    IList<Repository.Models.Item> allReqItem = new List<Repository.Models.Item>();
                    // When the request names an item rather than a meta item, request.Id is an
                    // item id. The item's meta item id is then used for the view check and that
                    // one item is the only row source. If no item is found, reading MetaItemId
                    // throws and the catch returns status 500.
                    if (!request.IsMetaItem)
                    {
                        item = _itemRepository.GetAllItemsByItemIds(new List<int> { request.Id }).FirstOrDefault();
                        metaItemId = item.MetaItemId;
                        allReqItem.Add(item);
                    }

                    // Rows are produced only when the view's start point equals the resolved meta
                    // item. Otherwise the response still gets status 200 but has no Data or
                    // Columns.
                    if (view.StartPointMetaItemId != null)
                    {
                        if (view.StartPointMetaItemId.Value == metaItemId)
                        {

                            var viewTemplate = GetDtoObject<MetaItemViewDto>(view.ViewJSON);
                            if (viewTemplate != null)
                            {
                                // A view property with Id 0 selects the repository call that also
                                // loads each item's words. Otherwise only the plain items of the
                                // meta item are fetched.
                                bool hasColumn = viewTemplate.ViewProperties.Any(obj => obj.Id == 0);
                                if (request.IsMetaItem)
                                {
                                    if (hasColumn)
                                    {
                                        allReqItem = _itemRepository.GetItemsWithWordByMetaItems([metaItemId]).ToList();
                                    }
                                    else
                                    {
                                        allReqItem = _itemRepository.GetAllItemsByMetaItem(metaItemId).ToList();
                                    }
                                    var allitemIds = allReqItem.Select(obj => obj.Id).ToList();
                                    // With an import file name, only items that appear as the
                                    // NewId of an import log entry whose entity name is "item" (in
                                    // any letter case) are kept. This limits the export to the
                                    // items created by that import.
                                    if (!String.IsNullOrEmpty(request.ImportFileName))
                                    {
                                        var importLogs = _importLogRepository.GetLogsForRollback(request.ImportFileName).ToList();
                                        allitemIds = allitemIds.Where(obj => importLogs.Any(imp => imp.EntityName.ToLower() == "item" && imp.NewId == obj)).ToList();
                                        allReqItem = allReqItem.Where(obj => importLogs.Any(imp => imp.EntityName.ToLower() == "item" && imp.NewId == obj.Id)).ToList();
                                    }
                                }
                                var dTable = GetData(viewTemplate, allReqItem.ToList(), request.IsCSVExport);


                                List<TestSyncLibrary.Common.Dto.ViewColumn> viewColumns = new List<TestSyncLibrary.Common.Dto.ViewColumn>();
                                List<MetaItemPropertyViewDto> viewPropertyColumns = new List<MetaItemPropertyViewDto>();
                                // Keeps the first column for each display name, so later columns
                                // that repeat a display name are dropped from the output columns.
                                foreach (var column in columns)
                                {
                                    if (!viewPropertyColumns.Any(obj => obj.DisplayName == column.DisplayName))
                                    {
                                        viewPropertyColumns.Add(column);
                                    }
                                }
                                foreach (var viewColumn in viewPropertyColumns)

                                {
                                    // The column name follows the name_sequence form used for the
                                    // data table fields, for example "Price" with sequence 3
                                    // becomes "Price_3". Ids of zero or below mark meta item
                                    // columns rather than properties.
                                    viewColumns.Add(new TestSyncLibrary.Common.Dto.ViewColumn()
                                    {
                                        Name = string.Format("{0}_{1}", viewColumn.Name, viewColumn.Sequence),
                                        DisplayName = viewColumn.DisplayName,
                                        IsMetaItem = viewColumn.Id <= 0,
                                        MetaItemPropertyId = viewColumn.Id,
                                        MetaItemId = viewColumn.MetaItemId,
                                        Sequence = viewColumn.Sequence
                                    });
                                }

                                // Only columns with a positive property id are looked up. Columns
                                // without a matching property keep the default ShowHyperLink
                                // value, and only URL and Hyperlink value types turn it on.
                                var propId = viewColumns.Where(obj => obj.MetaItemPropertyId > 0).Select(obj => obj.MetaItemPropertyId).ToList();
                                var properties = _metaItemPropertyRepository.GetPropertiesByMetaItemPropertyIds(propId);
                                foreach (var column in viewColumns)
                                {
                                    var property = properties.Where(obj => obj.Id == column.MetaItemPropertyId).FirstOrDefault();
                                    if (property != null)
                                    {
                                        if (property.ValueType == (int)MetaItemPropertyValueType.URL || property.ValueType == (int)MetaItemPropertyValueType.Hyperlink)
                                        {
                                            column.ShowHyperLink = true;
                                        }
                                        else
                                        {
                                            column.ShowHyperLink = false;
                                        }
                                    }
                                }

                                if (request.IsCSVExport || request.ExcludeColumnRepeat)
                                {
                                    StringBuilder csvContent = new StringBuilder();
                                    // Square brackets are removed from header names, so
                                    // "Parent[Id]" is written as "ParentId".
                                    string[] header = [.. viewColumns.Select(column =>
                                    {
                                        return column.DisplayName.Replace("[", "").Replace("]", "");
                                    })];
                                    csvContent.AppendLine(String.Join(colsep, header));

                                    bool addRow = true;
                                    // Id-like columns are those whose display name, in any letter
                                    // case, ends in "id" and is longer than two characters, or
                                    // ends in "[id]" and is longer than four. For example,
                                    // "ItemId" qualifies but "Id" alone does not. Only the
                                    // bracketed form gets a default value during grouping.
                                    var columnsWithIdInName = viewPropertyColumns.Where(obj => obj.DisplayName.ToLower().EndsWith("id") && obj.DisplayName.Length > 2 || obj.DisplayName.ToLower().EndsWith("[id]") && obj.DisplayName.Length > 4).ToList();
                                    var defaultValueColumns = viewPropertyColumns.Where(obj => obj.DisplayName.ToLower().EndsWith("[id]") && obj.DisplayName.Length > 4).ToList();
                                    if (columnsWithIdInName.Count > 0)
                                    {
                                        addRow = false;
                                        // Rows are grouped by their id-like values. Rows whose key
                                        // comes back empty are discarded and only the first row of
                                        // each key is kept. If no row has a complete key, addRow
                                        // stays false and only the header line is written.
                                        var groups = dTable.AsEnumerable().GroupBy(row => GetRowGroup(row, columnsWithIdInName, columnsWithIdInName.Count, defaultValueColumns)).Where(group => !String.IsNullOrEmpty(group.Key)).Select(group => group.First());
                                        if (groups.Any())
                                        {
                                            dTable = groups.CopyToDataTable();
                                            addRow = true;
                                        }
                                    }
                                    if (addRow == true)
                                    {
                                        foreach (DataRow row in dTable.Rows)
                                        {
                                            // Newline, carriage return and tab characters are
                                            // removed from every field so that each data row stays
                                            // on one line of the output.
                                            string[] fields = row.ItemArray.Select(field => field.ToString().Replace("\n", "").Replace("\r", "").Replace("\t", "")).ToArray();
                                            csvContent.AppendLine(String.Join(colsep, fields));
                                        }
                                    }

                                    // The header line is always appended before this point, so
                                    // Data is set whenever this branch runs, even when there are
                                    // no rows.
                                    if (!string.IsNullOrEmpty(csvContent.ToString()))
                                    {
                                        response.Data = csvContent.ToString();
                                    }
                                }
                                else
                                {
                                    // Without CSV export or column-repeat exclusion, the whole
                                    // table goes through ConvertDataTabletoString and no row
                                    // filtering happens.
                                    response.Data = ConvertDataTabletoString(dTable);
                                }
                                response.Columns = viewColumns;
                            }
                        }
                    }
                    response.StatusCode = "200";


                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as status 500, with the exception message
                // appended to the resource error text.
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Builds a key by joining the values of the id-like columns with "-". The key is returned
        /// only when every column contributes a non-empty value; otherwise an empty string is
        /// returned so the caller drops the row.
        /// </summary>
        private string GetRowGroup(DataRow row, List<MetaItemPropertyViewDto> uniqueColumns, int groupCount, List<MetaItemPropertyViewDto> defaultValueColumns)
        {
            int count = 0;
            var group = string.Empty;
            foreach (MetaItemPropertyViewDto column in uniqueColumns)
            {
                var field = column.Name + "_" + column.Sequence.ToString(); //format is name_sequence from view
                string fieldValue = row.Field<string>(field);
                if (string.IsNullOrEmpty(fieldValue))
                {
                    // An empty value is replaced by "0" when a default-value column's Name plus
                    // this column's sequence equals the field name. For example, values "12" and
                    // empty, where the second is a default-value column, give "12-0" with a count
                    // of 2. Without the default, the result is "12-" with a count of 1, so the key
                    // becomes empty.
                    if (defaultValueColumns.Any(obj => field.Equals(obj.Name + "_" + column.Sequence.ToString())))
                    {
                        fieldValue = "0";
                    }
                }
                if (string.IsNullOrEmpty(group))
                {
                    group = group + fieldValue;
                }
                else
                {
                    group = group + "-" + fieldValue;
                }
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    count++;
                }
            }
            if (count != groupCount)
            {
                group = "";
            }
            return group;
        }


        /// <summary>
        /// Works the same way as GetRowGroup, but the field names come from a semicolon-separated
        /// string and empty values get no default. For example, "A_1;B_2" with values "4" and "9"
        /// and a group count of 2 gives "4-9".
        /// </summary>
        private string GetRowGroup1(DataRow row, string groupString, int groupCount)
        {
            int count = 0;
            var group = string.Empty;
            foreach (string field in groupString.Split(';'))
            {
                if (string.IsNullOrEmpty(group))
                {
                    group = group + row.Field<string>(field);
                }
                else
                {
                    group = group + "-" + row.Field<string>(field);
                }
                if (!string.IsNullOrEmpty(row.Field<string>(field)))
                {
                    count++;
                }
            }
            if (count != groupCount)
            {
                group = "";
            }
            return group;
        }
        /// <summary>
        /// Loads the item with the requested validated, historic and JSON flags, then maps it with
        /// the request's version, child and property options. The first mapped result becomes the
        /// response item.
        /// </summary>
        public ItemResponse Get(ItemRequest request, bool getItemJson = false, bool getChildItemJson = false)
        {
            ItemResponse response = new ItemResponse();
            try
            {
                if (ValidateBasicRequest(request.Id, response))
                {
                    Repository.Models.Item item = _itemRepository.GetItem(request.Id, request.fetchValidated, request.fetchHistoric, getItemJson);
                    response.Item = MapItems([item], request.IncludeChildItems, request.VersionNumber, false, 1, "", request.IncludeProperties, request.fetchValidated, request.fetchHistoric, "", null, null, getChildItemJson).FirstOrDefault();
                    response.StatusCode = "200";
                }
                return response;
            }
            catch (Exception ex)
            {
                TestSyncLibrary.Common.Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        private List<Repository.Models.Item> _repoItemsWhilePost;

        /// <summary>
        /// Returns the meta item's clone source when ClonedMetaItemId holds a positive value, and
        /// otherwise the given id, including when the id is not in the list. For example, meta item
        /// 7 cloned from 3 gives 3.
        /// </summary>
        private int GetStartMetaItemID(int metaItemId, List<MetaItem> allMetaItems)
        {
            var startPointMetaItem = allMetaItems.Where(obj => obj.Id == metaItemId).FirstOrDefault();
            var updatedStartPointMetaitemID = metaItemId;

            if (startPointMetaItem != null)
            {
                if (startPointMetaItem.ClonedMetaItemId.HasValue)
                {
                    if (startPointMetaItem.ClonedMetaItemId.HasValue && startPointMetaItem.ClonedMetaItemId.Value > 0)
                        updatedStartPointMetaitemID = startPointMetaItem.ClonedMetaItemId.Value;
                }
            }

            return updatedStartPointMetaitemID;
        }

        /// <summary>
        /// Collects the subtree below the start id from the given list, then reloads those ids
        /// through the repository. The result therefore holds repository records, not the list's
        /// own objects. An id that is not in the list leads to an empty id list being passed to the
        /// repository.
        /// </summary>
        private IEnumerable<MetaItem> GetMetaItemWithChildMetaItems(int startMetaItemID, List<MetaItem> allMetaItems)
        {
            var metaItems = allMetaItems;
            var startMetaItem = metaItems.Where(obj => obj.Id == startMetaItemID).ToList();
            var childmetaitems = new List<MetaItem>();

            foreach (var metaitem in startMetaItem)
            {
                var childMetaItems = GetChildMetaItems(metaitem.Id, metaItems);
                childmetaitems.AddRange(childMetaItems);
            }
            metaItems = _metaItemRepository.GetMetaItemsByIds(childmetaitems.Select(obj => obj.Id).ToList()).ToList();
            return metaItems;
        }

        //get all child metaitem tree

        private IEnumerable<MetaItem> GetChildMetaItems(int metaItemID, List<MetaItem> allMetaItemList)
        {
            // Depth-first walk: the node itself is added first, even when it is not found and is
            // null, followed by each child's subtree in list order.
            var metaItems = new List<MetaItem>();
            var metaItem = allMetaItemList.Where(obj => obj.Id == metaItemID).FirstOrDefault();
            metaItems.Add(metaItem);


            if (metaItem != null)
            {
                try
                {
                    // A child is any meta item whose parent is this node or this node's clone
                    // source, so children of the original meta item are also gathered under a
                    // clone.
                    var childMetaItems = allMetaItemList.Where(obj => obj.ParentId == metaItem.Id ||
                                                                      obj.ParentId == metaItem.ClonedMetaItemId).ToList();

                    if (childMetaItems != null && childMetaItems.Count > 0)
                    {
                        foreach (var childMetaitem in childMetaItems)
                        {
                            var childChildMetaItems = GetChildMetaItems(childMetaitem.Id, allMetaItemList);
                            metaItems.AddRange(childChildMetaItems);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions raised while walking the children are logged, and the items
                    // collected so far are returned instead of failing the caller.
                    TestSyncLibrary.Common.Logger.Error(ex);
                }
            }
            return metaItems;
        }

        /// <summary>
        /// Maps the start id to its depth, counting itself as 1 and adding one for each ancestor
        /// until a ParentId of 0 is reached. For example, a start whose parent has ParentId 0 gets
        /// 2.
        /// </summary>
        private Dictionary<int, int> GetMetaItemPaths(int startMetaItemID, List<MetaItem> metaItems)
        {
            var cachedPathsId = new Dictionary<int, int>();
            foreach (MetaItem startPointMetaItem in metaItems.Where(obj => obj.Id == startMetaItemID).ToList())
            {
                int pathId = 1;
                var startPoint = metaItems.Where(obj => obj.Id == startPointMetaItem.Id).FirstOrDefault();
                var parentMetaItemId = startPoint.ParentId;
                // Every ancestor must be present in metaItems; if one is missing, startPoint
                // becomes null and reading ParentId throws.
                while (parentMetaItemId != 0)
                {
                    ++pathId;
                    startPoint = metaItems.Where(obj => obj.Id == parentMetaItemId).FirstOrDefault();
                    parentMetaItemId = startPoint.ParentId;
                }
                // Dictionary.Add throws when the list holds the start id more than once, because
                // the same key would be added twice.
                cachedPathsId.Add(startPointMetaItem.Id, pathId);
            }
            return cachedPathsId;
        }
    }
}
