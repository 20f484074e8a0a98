/*
 * Flattens a configured item view into rows of a DataTable, and builds the SQL select and join
 * clauses for the same nested view shape. It also validates item update and export-id correction
 * requests and opens tenant-management database connections. CreateDataTable walks the view tree
 * recursively, using GetPropertyValue to turn stored words or object-item references into display
 * text. GetAllColumns and GetQuery flatten the same ViewMetaItems tree. GetQuery shares a running
 * alias counter by reference and records the selected id columns in the selectIds field. Both
 * ValidateRequest overloads check in a fixed order and stop at the first failure, leaving the
 * message on the response.
 */
using Dapper;
using System.Runtime.InteropServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Common.Util;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.DapperExtensions.Mappers;
using TestSyncLibrary.DapperExtensions.Sql;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common;
using Item = TestSyncLibrary.Repository.Models.Item;
using ItemProperty = TestSyncLibrary.Repository.Models.ItemProperty;
using TestSyncLibrary.Resources.Resources;
using Microsoft.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;

namespace TestSyncLibrary.Actions.ItemActions
{
    public partial class ItemAction : AbstractAction
    {
        /// <summary>
        /// Fills one row per item, then recurses into child or linked items. The first child of a
        /// group writes into the parent's row; later children get their own rows. Column names are
        /// "Name_Sequence", so a property named Price with Sequence 3 writes to column "Price_3".
        /// The table must already contain every such column, or the DataRow indexer throws.
        /// </summary>
        private void CreateDataTable(MetaItemViewDto existingMetaItemView, Item item, List<Item> allItems, List<ItemProperty> allItemProperties, List<Item> propertyObjectItems, List<Word> wordList, DataTable table, bool isExistingRow, IList<MetaItem> mItemList, List<MetaItemPropertyViewDto> originalColumns, List<MetaItemPropertyViewDto> columns, int level = 0, DataRow row = null, bool IsCSVExport = false)
        {
            // A row is created and appended here only for a top-level call or a later non-CSV
            // sibling, which arrives with isExistingRow false and no row. A first child reuses its
            // parent's row.
            if (!isExistingRow && row == null)
            {
                row = table.NewRow();
                table.Rows.Add(row);
            }

            foreach (var property in existingMetaItemView.ViewProperties)
            {
                string columnName = string.Format("{0}_{1}", property.Name, property.Sequence);
                // When this view property is not itself in the flattened column list, the value
                // goes under the column whose ParentPropertyId points back to this property within
                // the same meta item view.
                if (!(columns.Any(p => p.UniqueId == property.UniqueId)))
                {
                    var columnDto = columns.FirstOrDefault(p => p.MetaItemId == existingMetaItemView.Id && p.ParentPropertyId == property.Id);
                    columnName = string.Format("{0}_{1}", columnDto.Name, columnDto.Sequence);
                }

                // Negative ids and zero are built-in fields read from the item itself. Only
                // positive ids look up a stored ItemProperty.
                if (property.Id == -1)
                    row[columnName] = item.Name;
                else if (property.Id == -6)
                    row[columnName] = item.ValidatedName != null ? item.ValidatedName : "";
                else if (property.Id == 0)
                {
                    // Falls back to "0" when the item has no words or no word with the ExportId
                    // purpose. When there are several, the last such word in the list wins.
                    string itemExportId = "0";
                    // get export id (current word is last from words)
                    if (item.Words.Count > 0)
                    {
                        ItemWord itemWord = item.Words.LastOrDefault(x => x.WordPurpose == (int)WordPurpose.ExportId);
                        if (itemWord != null)
                        {
                            itemExportId = Convert.ToString(wordList.FirstOrDefault(obj => obj.Id == itemWord.WordId).ExportId);
                        }
                    }
                    row[columnName] = itemExportId;
                }
                else if (property.Id == -2)
                    row[columnName] = item.Id;
                else if (property.Id == -3)
                    row[columnName] = property.Name.Replace("Type", "");
                else if (property.Id == -4)
                {
                    // Status is the Value of the last Status-purpose word. It stays empty if that
                    // word is absent from wordList.
                    string itemStatus = "";
                    ItemWord itemWord = item.Words.LastOrDefault(x => x.WordPurpose == (int)WordPurpose.Status);
                    if (itemWord != null)
                    {
                        Word word = wordList.FirstOrDefault(obj => obj.Id == itemWord.WordId);
                        if (word != null)
                        {
                            itemStatus = Convert.ToString(word.Value);
                        }
                    }
                    row[columnName] = itemStatus;
                }
                else if (property.Id == -5)
                    row[columnName] = item.Sequence;
                else if (property.Id == -6)
                    row[columnName] = item.ValidatedName != null ? item.ValidatedName : "";
                else if (property.Id == -7)
                    row[columnName] = item.ParentId != null ? Convert.ToString(item.ParentId) : "";
                else
                {
                    // Only the first property matching both the item id and the meta property id
                    // is used.
                    var currentProperty = allItemProperties.FirstOrDefault(p => p.ItemId == item.Id && p.MetaItemPropertyId == property.Id);
                    string propertyValue = string.Empty;
                    if (currentProperty != null)
                    {
                        propertyValue = GetPropertyValue(currentProperty, wordList, propertyObjectItems, allItems);
                        // For type 7, only the exact lowercase texts "true" and "false" are
                        // swapped for the localized resource strings, and only under the nl-NL UI
                        // culture. Other cultures keep the raw text.
                        if (currentProperty.PropertyValueType == 7)
                        {
                            if (propertyValue == "true" || propertyValue == "false")
                            {
                                var isDutch = Thread.CurrentThread.CurrentUICulture.Name == "nl-NL";
                                if (isDutch)
                                {
                                    propertyValue = propertyValue == "true" ? Resource.True_Value : Resource.False_Value;
                                }
                            }
                        }
                    }

                    row[columnName] = propertyValue;
                }
            }

            // clonedRow snapshots the parent's values after they have been filled. It is never
            // added to the table, and in CSV export each later sibling row copies it, so parent
            // columns repeat on every line.
            bool isFirstChild = true;
            DataRow clonedRow = table.NewRow();
            clonedRow.ItemArray = (row.ItemArray.Clone() as object[]);
            // Add throws if two view meta items share an Id, so ids must be unique within one
            // view.
            Dictionary<int, List<Item>> dictItemList = new Dictionary<int, List<Item>>();
            foreach (MetaItemViewDto metaItemView in existingMetaItemView.ViewMetaItems)
            {
                List<Item> addedItems = new List<Item>();
                switch (metaItemView.FetchType)
                {
                    case FetchType.Child:
                        var itms = allItems.Where(p => p.ParentId.HasValue && p.ParentId == item.Id);
                        MetaItem currentMetaItem = mItemList.FirstOrDefault(p => p.Id == metaItemView.Id);
                        if (currentMetaItem != null && currentMetaItem.SortType.HasValue)
                        {
                            // SortType 1 orders children by Name. Any other SortType, a missing
                            // SortType or an unknown meta item falls back to Sequence.
                            if (currentMetaItem.SortType == 1)
                            {
                                addedItems.AddRange(itms.OrderBy(p => p.Name));
                            }
                            else
                            {
                                addedItems.AddRange(itms.OrderBy(p => p.Sequence));
                            }
                        }
                        else
                        {
                            addedItems.AddRange(itms.OrderBy(p => p.Sequence));
                        }
                        break;
                    case FetchType.Link:
                        List<int> relatedItemIds = new List<int>();
                        // relatedItemsList maps an item id to the ids of its related items. An
                        // item with no entry gets no linked rows.
                        if (relatedItemsList.ContainsKey(item.Id))
                        {
                            relatedItemIds = relatedItemsList[item.Id];
                        }
                        
                        // Linked items are narrowed to the meta item of this view node, and an
                        // item id is added at most once.
                        foreach (Item itm in allItems.Where(p => relatedItemIds.Contains(p.Id) && p.MetaItemId == metaItemView.Id))
                        {
                            if (!addedItems.Any(p => p.Id == itm.Id))
                            {
                                addedItems.Add(itm);
                            }
                        }
                        break;
                    default:
                        break;
                }
                dictItemList.Add(metaItemView.Id, addedItems);
            }

            // Groups are processed in ascending view id order, not in the order they appear in
            // ViewMetaItems.
            foreach (KeyValuePair<int, List<Item>> dictItem in dictItemList.OrderBy(p => p.Key))
            {
                MetaItemViewDto metaItemView = existingMetaItemView.ViewMetaItems.FirstOrDefault(p => p.Id == dictItem.Key);

                if (!isFirstChild & IsCSVExport)
                {
                    var existingRow = table.NewRow();
                    existingRow.ItemArray = (clonedRow.ItemArray.Clone() as object[]);
                    row = existingRow;
                }

                List<Item> addedItems = new List<Item>();
                if (metaItemView != null)
                {
                    addedItems = dictItem.Value;
                }

                var itemCount = addedItems.Count;
                foreach (Item itm in addedItems)
                {
                    // Only while isFirstChild is true does the child share the current row.
                    // Otherwise it gets null here, and the recursive call creates a blank row,
                    // unless the CSV branch below supplies a copy of the parent.
                    DataRow exrow = isFirstChild ? row : null;
                    if (!isFirstChild & IsCSVExport)
                    {
                        var existingRow = table.NewRow();
                        existingRow.ItemArray = (clonedRow.ItemArray.Clone() as object[]);
                        exrow = existingRow;
                        table.Rows.Add(existingRow);
                    }

                    CreateDataTable(metaItemView, itm, allItems, allItemProperties, propertyObjectItems, wordList, table, isFirstChild, mItemList, originalColumns, columns, level + 1, exrow, IsCSVExport);
                    // After the first child of a multi-item group, every later child gets its own
                    // row. Example: a group of 3 children puts child 1 on the parent row and
                    // children 2 and 3 on new rows.
                    if (isFirstChild && itemCount > 1)
                    {
                        isFirstChild = false;
                    }
                    // When the flattened column list differs in size from the original one,
                    // sharing also stops after the first child, even if its group held a single
                    // item.
                    if (isFirstChild && columns.Count != originalColumns.Count)
                    {
                        isFirstChild = false;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the last word that has a WordId. If there is none, it uses the last word carrying
        /// serialized object-item ids. Returns an empty string when neither exists.
        /// </summary>
        private string GetPropertyValue(ItemProperty currentProperty, List<Word> wordList, List<Item> propertyObjectItems, List<Item> allItems)
        {
            string propertyValue = string.Empty;
            ItemPropertyWord valueWord = currentProperty.Words.LastOrDefault(obj => obj.WordId != null);
            if (valueWord != null)
            {
                // Type 13 values are never read from wordList and always show as "*****".
                propertyValue = currentProperty.PropertyValueType == 13 ? "*****" : wordList.FirstOrDefault(obj => obj.Id == valueWord.WordId.Value).Value;

                // Type 10 text is kept unchanged when Convert.ToDateTime can parse it under the
                // current culture, and blanked when it cannot.
                if (currentProperty.PropertyValueType == 10 && !string.IsNullOrEmpty(propertyValue))
                {
                    try
                    {
                        var value = Convert.ToDateTime(propertyValue);
                    }
                    catch
                    {
                        propertyValue = string.Empty;
                    }
                }
                else if (currentProperty.PropertyValueType == 1 && !string.IsNullOrEmpty(propertyValue))
                {
                    try
                    {
                        var dateTime = Convert.ToDateTime(propertyValue);
                        var isDutch = Thread.CurrentThread.CurrentUICulture.Name == "nl-NL";
                        if (isDutch)
                        {
                            propertyValue = dateTime.ToString("dd/MM/yyyy");
                        }
                        else
                        {
                            propertyValue = dateTime.ToString("MM/dd/yyyy");
                        }

                    }
                    catch
                    {
                        propertyValue = string.Empty;
                    }
                }
            }
            else
            {
                ItemPropertyWord itemPropOjectItemWord =
                    currentProperty.Words.LastOrDefault(obj => !string.IsNullOrEmpty(obj.ObjectItemId));
                if (itemPropOjectItemWord != null)
                {
                    var objectItems = GetDeserializedObjectItems(itemPropOjectItemWord.ObjectItemId);
                    // Each referenced object item's Name is appended with commas. Ids missing from
                    // propertyObjectItems are skipped, so ids 5 and 9 with only 9 known give just
                    // that item's name.
                    foreach (ObjectItemDto item in objectItems)
                    {
                        var objItem = propertyObjectItems.FirstOrDefault(obj => obj.Id == item.Id);
                        if (objItem != null)
                        {
                            propertyValue = string.Format(
                                string.IsNullOrEmpty(propertyValue) ? "{1}" : "{0},{1}", propertyValue, objItem.Name);
                        }
                    }
                }
            }

            return propertyValue;
        }

        private object ReflectPropertyValue(object source, string property)
        {
            // Copies a dictionary-shaped row, such as a Dapper dynamic row, into a
            // case-insensitive dictionary so "id" and "Id" both match. A missing key throws
            // KeyNotFoundException, and a source that is not a string-keyed dictionary makes the
            // constructor throw.
            return new Dictionary<string, object>(source as IDictionary<string, object>, StringComparer.OrdinalIgnoreCase)[property];
        }

        /// <summary>
        /// count is shared by reference across the recursion so every nested view gets a distinct
        /// alias I{n}. previousCount is the parent's alias number. Example: from count 0, children
        /// A (with child A1) and B become I1 joined to I0, I2 joined to I1, and I3 joined to I0.
        /// </summary>
        private void GetQuery(MetaItemViewDto existingMetaItemView, StringBuilder selectClause, StringBuilder fromClause, int previousCount, ref int count, bool isRelated)
        {

            foreach (MetaItemViewDto metaItemView in existingMetaItemView.ViewMetaItems)
            {
                count = count + 1;
                List<string> selectedColumns = new List<string>();
                if (metaItemView.FetchType == FetchType.Child)
                {
                    selectClause.Append(string.Format(" , I{0}.Id as Id{0}", count));
                    // LEFT JOIN keeps parent rows that have no children. The Status filter drops
                    // rows whose Status text contains the fragment ":4, quote included.
                    fromClause.Append(string.Format(" LEFT JOIN Item I{0} ON I{2}.Id = I{0}.ParentId and I{0}.MetaItemId = {1} AND I{0}.Status not like '%\":4,%' ", count, metaItemView.Id, previousCount));
                    selectedColumns.Add(string.Format("Id{0}", count));
                }
                else if (metaItemView.FetchType == FetchType.Link)
                {
                    selectClause.Append(string.Format(" , I{0}.Id as Id{0} ", count));
                    // A relation matches in either direction, so the parent may be the From or the
                    // To side. The item join then takes whichever end has this view's meta item.
                    fromClause.Append(string.Format(" LEFT JOIN ItemRelation IR{0} ON (I{1}.Id = IR{0}.FromItemId OR I{1}.Id = IR{0}.ToItemId) AND IR{0}.Status not like '%\":4,%' ", count, previousCount));
                    fromClause.Append(string.Format(" LEFT JOIN Item I{0} ON (I{0}.Id=IR{0}.FromItemId OR I{0}.Id=IR{0}.ToItemId) and I{0}.MetaItemId={1} AND I{0}.Status not like '%\":4,%' ", count, metaItemView.Id));
                    selectedColumns.Add(string.Format("Id{0}", count));
                }

                // selectIds is keyed by UniqueId, and Add throws if the same UniqueId appears
                // twice in the tree.
                selectIds.Add(metaItemView.UniqueId, selectedColumns);
                // isRelated becomes true for every descendant once any ancestor node is a Link.
                GetQuery(metaItemView, selectClause, fromClause, count, ref count, isRelated || metaItemView.FetchType == FetchType.Link);
            }
        }

        /// <summary>
        /// Returns properties depth-first, with a node's own properties before its children's. The
        /// new DTO is replaced by the view's own instance, so MetaItemId is set on the shared
        /// objects inside the view.
        /// </summary>
        private List<MetaItemPropertyViewDto> GetAllColumns(MetaItemViewDto existingMetaItemView, int level = 0)
        {
            List<MetaItemPropertyViewDto> columns = new List<MetaItemPropertyViewDto>();
            foreach (MetaItemPropertyViewDto item in existingMetaItemView.ViewProperties)
            {
                MetaItemPropertyViewDto temp = new MetaItemPropertyViewDto();
                temp = item;
                temp.MetaItemId = existingMetaItemView.Id;
                columns.Add(temp);
            }

            foreach (MetaItemViewDto viewMeta in existingMetaItemView.ViewMetaItems)
            {
                columns.AddRange(GetAllColumns(viewMeta, level + 1));
            }

            return columns;
        }

        private bool IsViewExists(int viewId)
        {
            IFieldPredicate predicate = Predicates.Field<ICView>(p => p.Id, Operator.Eq, viewId);
            return _viewRepository.Exists(predicate);
        }

        private bool ValidateRequest(ItemPutRequest request, ItemCRUDResponse response)
        {
            // Every early return below leaves status 400. Only full success clears it to null.
            response.StatusCode = "400"; //Bad Request

            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            if (!IsItemExists(request.Id))
            {
                response.StatusMessage = string.Format(Resource.RecordNotFound, CommonActions.SystemMetaItems.Item);
                return false;
            }

            if (string.IsNullOrEmpty(request.Name))
            {
                response.StatusMessage = string.Format(Resource.RequiredFieldMessage, "Name");
                return false;
            }

            string errorMessage = string.Empty;
            // The checks below require the item to exist, which the IsItemExists test above
            // guarantees, because GetById's result is used without a null check.
            List<MetaItem> systemUserMetaItemList = _metaItemRepository.GetMetaItemsByType("SystemUser", 0).ToList();
            var item = _itemRepository.GetById(request.Id);
            var destinationMetaItemId = item.MetaItemId;
            var originialItemName = GetItemWordValue(request.Id, WordPurpose.Name);
            // For items of a SystemUser meta item, the rename is refused whenever a tenant user
            // already exists under the item's current name for this tenant, whatever the new name
            // is. IgnoreTenantUser skips the lookup.
            if (!request.IgnoreTenantUser && systemUserMetaItemList.Any(obj => obj.Id == destinationMetaItemId))
            {
                // The tenant-management connection string is stored encrypted and must be
                // decrypted before GetDataBaseConnection can pick a dialect from it.
                var tenantConnectionString = ((ConnectionStringSettings)System.Configuration.ConfigurationManager.ConnectionStrings["TenantMgmtConnection"]).ToString();
                tenantConnectionString = CryptorEngine.Decrypt(tenantConnectionString, true);
                var aspNetUserRepository = new AspNetUserRepository(GetDataBaseConnection(tenantConnectionString));
                if (aspNetUserRepository.GetUserByNameAndTenantId(originialItemName, request.TenantId).FirstOrDefault() != null)
                {
                    response.StatusMessage = string.Format(Resource.UserNameCannotBeUpdated, "Name");
                    return false;
                }
            }

            if (!CheckForDuplicateItemName(request.Name, request.ParentId, destinationMetaItemId, request.Id, systemUserMetaItemList, out errorMessage))
            {
                response.StatusMessage = errorMessage;
                return false;
            }

            response.StatusCode = null;
            return true;
        }

        private bool ValidateRequest(ItemCorrectExportIdsRequest request, ItemCRUDResponse response)
        {
            response.StatusCode = "400"; //Bad Request

            // An empty id list fails. When Ids is null, Any throws instead of failing.
            if (!request.Ids.Any())
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            // Item, name and duplicate checks run only for a single id. Two or more ids pass with
            // no per-item checks.
            if (request.Ids.Count == 1)
            {
                var itemId = request.Ids.FirstOrDefault();
                if (!IsItemExists(itemId))
                {
                    response.StatusMessage = string.Format(Resource.RecordNotFound, CommonActions.SystemMetaItems.Item);
                    return false;
                }

                if (string.IsNullOrEmpty(request.Name))
                {
                    response.StatusMessage = string.Format(Resource.RequiredFieldMessage, "Name");
                    return false;
                }

                string errorMessage = string.Empty;
                List<MetaItem> systemUserMetaItemList = _metaItemRepository.GetMetaItemsByType("SystemUser", 0).ToList();
                var item = _itemRepository.GetById(itemId);
                var destinationMetaItemId = item.MetaItemId;
                // Without a ParentId in the request, the duplicate-name check uses the item's
                // stored parent.
                var parentId = request.ParentId ?? item.ParentId;
                var originialItemName = GetItemWordValue(itemId, WordPurpose.Name);
                // Unlike the update overload, this check cannot be skipped by the request.
                if (systemUserMetaItemList.Any(obj => obj.Id == destinationMetaItemId))
                {
                    var tenantConnectionString = ((ConnectionStringSettings)System.Configuration.ConfigurationManager.ConnectionStrings["TenantMgmtConnection"]).ToString();
                    tenantConnectionString = CryptorEngine.Decrypt(tenantConnectionString, true);
                    var aspNetUserRepository = new AspNetUserRepository(GetDataBaseConnection(tenantConnectionString));
                    if (aspNetUserRepository.GetUserByNameAndTenantId(originialItemName, request.TenantId).FirstOrDefault() != null)
                    {
                        response.StatusMessage = string.Format(Resource.UserNameCannotBeUpdated, "Name");
                        return false;
                    }
                }

                if (!CheckForDuplicateItemName(request.Name, parentId, destinationMetaItemId, itemId, systemUserMetaItemList, out errorMessage))
                {
                    response.StatusMessage = errorMessage;
                    return false;
                }
            }

            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Both branches use an empty assembly list, so mappings come from AutoClassMapper. Only
        /// the connection type, the SQL dialect and the third Database argument differ.
        /// </summary>
        private IGenericDatabase GetDataBaseConnection(string ConnectionString)
        {
            if (IsSqlServer(ConnectionString))
            {
                var sqlConnection = new SqlConnection(ConnectionString);
                var sqlGenerator = new SqlGenerator(new DapperExtensionsConfiguration(typeof(AutoClassMapper<>), new List<Assembly>(), new SqlServerDialect()));
                return new TestSyncLibrary.DapperExtensions.Database(sqlConnection, sqlGenerator, true);
            }
            else
            {
                var oracleConnection = new OracleConnection(ConnectionString);
                var sqlGenerator = new SqlGenerator(new DapperExtensionsConfiguration(typeof(AutoClassMapper<>), new List<Assembly>(), new OracleDialect()));
                return new TestSyncLibrary.DapperExtensions.Database(oracleConnection, sqlGenerator, false);
            }
        }

        private bool IsSqlServer(string connectionString)
        {
            // The choice depends only on whether the OracleConnection constructor throws for this
            // string. The connection is disposed without ever being opened.
            try
            {
                // Attempt to create an Oracle connection
                using (var oracleConnection = new OracleConnection(connectionString))
                {
                    return false; // If successful, it's an Oracle connection string
                }
            }
            catch (Exception)
            {
                return true; // If an exception occurs, assume it's a SQL Server connection string
            }
        }
    }
}
