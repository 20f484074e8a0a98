/*
 * Builds an export description of a stored view for a SharePoint export, and keeps per-item export
 * progress in a cache keyed by a status id. GetViewDetails resolves a view by name and requests
 * its columns and CSV data. It maps each column's property value type to a SharePoint field type
 * string, with choice XML where needed, and turns matched CSV rows into column-to-value
 * dictionaries keyed by an id that getUniqueID builds. When a previous export log belongs to the
 * same view, its stored list, view and item GUIDs and column internal names are carried into the
 * new result. SetExportStatusForItem and CalculateAndSetPercentage share two cache entries per
 * status id, one holding the status list and one the percentage, and a final status triggers a
 * percentage recount. GetServiceItemFromRoot climbs parent items until it finds a service item by
 * key, and IsItemValidatedNameUpdated compares an item's name status history with the last
 * exported status.
 */
using System.Data;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing.Internal;
using PnP.Framework.Utilities;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemServiceRelationActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.MetaItemRelationActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Cache;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;


namespace TestSyncLibrary.Actions.ExportActions
{

    public partial class SharePointExportAction : AbstractAction
    {

        /// <summary>
        /// Returns null only when no view with this name is found or its id is zero. In every other
        /// case it returns a DTO, which may be partly filled when a later step throws, because the
        /// outer catch logs the error and falls through to the return.
        /// </summary>
        private ListViewExportDto GetViewDetails(int MetaItemId, string listName, string viewName, bool DoNotExportListItems, ApplicationExportLog exportLog)
        {
            ListViewExportDto retViewExportDto = new ListViewExportDto();

            try
            {
                #region Export Columns

                #region Get CombineColumns from PreviousExport

                // Starts as an empty DTO and is replaced only when a matching previous log carries
                // ResponseData2. Later lookups check it and its collections for null and empty
                // before reading, so a deserialization that yields null is tolerated.
                var previewsCombineViewExportDetails = new ListViewExportDto();

                #endregion

                #region Get Columns

                // When several views share the name, only the first one returned is used.
                var icView = _viewRepository.GetViewsByName(viewName).ToList()
                    .FirstOrDefault();

                // An id of zero is treated the same as a missing view.
                int combineViewId = 0;
                if (icView != null)
                    combineViewId = icView.Id;

                if (combineViewId == 0)
                    return null;

                // StartPointMetaItemId.Value throws when the view has no start point. The outer
                // catch then returns the still-empty DTO instead of null.
                MetaItemDto parentMetaItemDto = metaItemAction.Get(new MetaItemRequest { Id = icView.StartPointMetaItemId.Value }).MetaItem;
                retViewExportDto.MetaItemId = icView.StartPointMetaItemId.Value;
                retViewExportDto.MetaItemName = parentMetaItemDto.Name;

                // Records the view id on the instance field before the item request, so the field
                // holds this id even if later steps fail.
                exportedViewID = combineViewId;

                // Asks for the view's items under the start-point meta item in CSV form. The
                // response supplies both Columns, used for column mapping, and Data, the
                // semicolon-separated rows parsed below.
                var listViewItemsResponce = itemAction.Get(new ItemByViewRequest
                {
                    ViewId = combineViewId,
                    Id = retViewExportDto.MetaItemId,
                    IsMetaItem = true,
                    IsCSVExport = true
                });
                var icViewFromDb = _viewRepository.GetById(combineViewId);

                #endregion

                // The status code is compared as a string. If the call did not return "200" or the
                // view row is gone, the DTO goes back with only MetaItemId and MetaItemName set.
                if (listViewItemsResponce.StatusCode == "200" && icViewFromDb != null)
                {
                    #region Export Columns from ViewJSON

                    // The deserialized view is used only as a gate for the column and item export
                    // below. None of its fields are read.
                    var viewJSONDeserialized = GetDtoObject<MetaItemViewDto>(icViewFromDb.ViewJSON);

                    #region Get CombineColumns from PreviousExport

                    ApplicationExportLog previewsItemExportLog = null;
                    if (exportLog != null)
                    {
                        // Only the first PropertyJSON entry is inspected. The log is reused only
                        // when that entry names this view as CategoryId and is flagged as a meta
                        // item. For example, an entry with CategoryId 12 is reused only while
                        // exporting view 12.
                        var propertyJsonDtoExp = exportLog != null && exportLog.PropertyJSON != null ? GetDtoListObject<PropertyJsonDto>(exportLog.PropertyJSON).FirstOrDefault() : new PropertyJsonDto();
                        if (propertyJsonDtoExp != null && propertyJsonDtoExp.CategoryId == combineViewId && propertyJsonDtoExp.IsMetaitem)
                        {
                            previewsItemExportLog = exportLog;
                        }
                    }

                    #endregion

                    if (viewJSONDeserialized != null)
                    {
                        // The meta item is loaded again so its own name stays available after
                        // MetaItemName may be replaced by listName. That name identifies the
                        // column that becomes Title in each row.
                        MetaItemDto metaItemDto = metaItemAction.Get(new MetaItemRequest { Id = retViewExportDto.MetaItemId }).MetaItem;

                        // A non-empty listName replaces the meta item name as the exported list
                        // name; the meta item itself is unchanged.
                        if (!string.IsNullOrEmpty(listName))
                        {
                            retViewExportDto.MetaItemName = listName;
                        }

                        WriteToLogFile(exportLogFile, "MetaItem Name -> " + metaItemDto.Name);

                        retViewExportDto.CombineViewId = icView.Id;
                        retViewExportDto.ListViewName = viewName;

                        WriteToLogFile(exportLogFile, "View Name -> " + viewName);

                        // ResponseData2 of the reused log is expected to hold a serialized
                        // ListViewExportDto from the earlier export. Copying its ListGuid and
                        // ViewGuid makes the new DTO refer to the same list and view.
                        if (previewsItemExportLog != null && (!string.IsNullOrEmpty(previewsItemExportLog.ResponseData2)))
                        {
                            previewsCombineViewExportDetails = (ListViewExportDto)Newtonsoft.Json.JsonConvert.DeserializeObject(previewsItemExportLog.ResponseData2, typeof(ListViewExportDto));

                            if (previewsCombineViewExportDetails != null)
                            {
                                retViewExportDto.ListGuid = previewsCombineViewExportDetails.ListGuid;
                                retViewExportDto.ViewGuid = previewsCombineViewExportDetails.ViewGuid;
                            }
                        }

                        if (listViewItemsResponce.Columns != null && listViewItemsResponce.Columns.Count > 0)
                        {
                            foreach (var columnHeader in listViewItemsResponce.Columns)
                            {
                                // Each column has its own try block. A column that throws, for
                                // example on an unrecognised ValueType in Enum.Parse, is logged
                                // and left out while the remaining columns are still processed.
                                try
                                {
                                    var combineViewColumn = new CombineColumnDto();

                                    // Meta item columns are always exported as plain Text columns
                                    // keyed by the meta item id, with no default value or choices.
                                    if (columnHeader.IsMetaItem)
                                    {
                                        combineViewColumn.ColumnId = columnHeader.MetaItemId; //key
                                        combineViewColumn.ColumnName = columnHeader.DisplayName;
                                        combineViewColumn.ColumnType = "Text";
                                        combineViewColumn.ColumnOriginalType = "FreeValue";
                                        combineViewColumn.DefaultValue = string.Empty;
                                        combineViewColumn.ChoiceXml = string.Empty;

                                        // The start-point meta item's own column, marked by
                                        // property id -1, is renamed Title so it lands in the
                                        // list's title field.
                                        if (((columnHeader.MetaItemId == retViewExportDto.MetaItemId) && (columnHeader.MetaItemId == retViewExportDto.MetaItemId)) &&
                                            columnHeader.MetaItemPropertyId == -1)
                                        {
                                            combineViewColumn.ColumnName = "Title";
                                        }
                                    }
                                    else
                                    {
                                        // Property columns are keyed by the property id. If the
                                        // property is not found, the column is still added with
                                        // only its Sequence set.
                                        var metaItemPropertyDto = metaItemPropertyAction.Get(new MetaItemPropertyRequest { Id = columnHeader.MetaItemPropertyId }).MetaItemProperty;

                                        if (metaItemPropertyDto != null)
                                        {
                                            var combineColumnType = string.Empty;
                                            var choiceXml = string.Empty;

                                            combineViewColumn.ColumnId = metaItemPropertyDto.Id; //key
                                            combineViewColumn.ColumnName = columnHeader.DisplayName;

                                            MetaItemPropertyValueType metaItemPropertyType = MetaItemPropertyValueType.None;
                                            // The parse ignores case, so "number" and "Number"
                                            // both map to Number. A null or unknown value throws
                                            // and drops the column through the per-column catch.
                                            metaItemPropertyType = (MetaItemPropertyValueType)Enum.Parse(typeof(MetaItemPropertyValueType), metaItemPropertyDto.ValueType, true);

                                            combineViewColumn.DefaultValue = metaItemPropertyDto.DefaultWordValue;
                                            combineViewColumn.ColumnOriginalType = metaItemPropertyDto.ValueType;
                                            // Several value types share a SharePoint type:
                                            // Hyperlink and URL both give "URL", and
                                            // FreeValueMultiLine and MultiLineEditor both give
                                            // "Note". None and any type not listed fall back to
                                            // "Text".
                                            switch (metaItemPropertyType)
                                            {
                                                case MetaItemPropertyValueType.Number:
                                                    combineColumnType = "Number";
                                                    break;
                                                case MetaItemPropertyValueType.Date:
                                                    combineColumnType = "DateTime";
                                                    break;
                                                case MetaItemPropertyValueType.Currency:
                                                    combineColumnType = "Currency";
                                                    break;
                                                case MetaItemPropertyValueType.FreeValue:
                                                    combineColumnType = "Text";
                                                    break;
                                                case MetaItemPropertyValueType.Hyperlink:
                                                case MetaItemPropertyValueType.URL:
                                                    combineColumnType = "URL";
                                                    break;
                                                case MetaItemPropertyValueType.Boolean:
                                                    combineColumnType = "Boolean";
                                                    break;
                                                case MetaItemPropertyValueType.FreeValueMultiLine:
                                                case MetaItemPropertyValueType.MultiLineEditor:
                                                    combineColumnType = "Note";
                                                    break;
                                                case MetaItemPropertyValueType.Object:
                                                    combineColumnType = "Choice";
                                                    // Choices are the names of the first-level items
                                                    // under the value meta item. Each name is escaped
                                                    // with SecurityElement.Escape so characters such as
                                                    // & or < cannot break the XML. For example, items
                                                    // "A&B" and "C" give
                                                    // <CHOICES><CHOICE>A&amp;B</CHOICE><CHOICE>C</CHOICE></CHOICES>.
                                                    // Without a ValueMetaItemId the result is just
                                                    // <CHOICES></CHOICES>.
                                                    choiceXml = "<CHOICES>";

                                                    if (metaItemPropertyDto.ValueMetaItemId.HasValue)
                                                    {
                                                        var choices = itemAction.Get(new FirstLevelItemListByMetaItemRequest
                                                        { Id = metaItemPropertyDto.ValueMetaItemId.Value }).Items;

                                                        if (choices != null && choices.Count > 0)
                                                        {
                                                            foreach (var choice in choices)
                                                            {
                                                                choiceXml = choiceXml + "<CHOICE>" + System.Security.SecurityElement.Escape(choice.Name) + "</CHOICE>";
                                                            }
                                                        }
                                                    }

                                                    choiceXml = choiceXml + "</CHOICES>";

                                                    break;
                                                case MetaItemPropertyValueType.ObjectMultiSelect:
                                                    combineColumnType = "MultiChoice";
                                                    // Built the same way as the single-choice list; only
                                                    // the column type differs.
                                                    choiceXml = "<CHOICES>";

                                                    if (metaItemPropertyDto.ValueMetaItemId.HasValue)
                                                    {
                                                        var choices = itemAction.Get(new FirstLevelItemListByMetaItemRequest
                                                        { Id = metaItemPropertyDto.ValueMetaItemId.Value }).Items;

                                                        if (choices != null && choices.Count > 0)
                                                        {
                                                            foreach (var choice in choices)
                                                            {
                                                                choiceXml = choiceXml + "<CHOICE>" + System.Security.SecurityElement.Escape(choice.Name) + "</CHOICE>";
                                                            }
                                                        }
                                                    }

                                                    choiceXml = choiceXml + "</CHOICES>";
                                                    break;
                                                case MetaItemPropertyValueType.User:
                                                    combineColumnType = "User";
                                                    break;
                                                case MetaItemPropertyValueType.UserMulti:
                                                    combineColumnType = "UserMulti";
                                                    break;
                                                case MetaItemPropertyValueType.Image:
                                                    combineColumnType = "Image";
                                                    break;
                                                case MetaItemPropertyValueType.Calculated:
                                                    combineColumnType = "Calculated";
                                                    break;
                                                case MetaItemPropertyValueType.OutcomeChoice:
                                                    combineColumnType = "OutcomeChoice";
                                                    // OutcomeChoice columns take their choices from the
                                                    // value meta item's first-level items, just as the
                                                    // Choice and MultiChoice cases do.
                                                    choiceXml = "<CHOICES>";

                                                    if (metaItemPropertyDto.ValueMetaItemId.HasValue)
                                                    {
                                                        var choices = itemAction.Get(new FirstLevelItemListByMetaItemRequest
                                                        { Id = metaItemPropertyDto.ValueMetaItemId.Value }).Items;

                                                        if (choices != null && choices.Count > 0)
                                                        {
                                                            foreach (var choice in choices)
                                                            {
                                                                choiceXml = choiceXml + "<CHOICE>" + System.Security.SecurityElement.Escape(choice.Name) + "</CHOICE>";
                                                            }
                                                        }
                                                    }

                                                    choiceXml = choiceXml + "</CHOICES>";

                                                    break;
                                                case MetaItemPropertyValueType.SharePointColumn:
                                                    combineColumnType = "SharePointColumn";
                                                    break;

                                                default:
                                                    combineColumnType = "Text";
                                                    break;
                                            }

                                            combineViewColumn.ColumnType = combineColumnType;
                                            combineViewColumn.ChoiceXml = choiceXml;
                                        }
                                    }

                                    // Sequence is set for both column kinds because, together with
                                    // ColumnId, it forms the key used to find the column in the
                                    // previous export.
                                    combineViewColumn.Sequence = columnHeader.Sequence;

                                    if (previewsCombineViewExportDetails != null && previewsCombineViewExportDetails.CombineViewColumns != null && previewsCombineViewExportDetails.CombineViewColumns.Count > 0)
                                    {
                                        // Matching needs both id and sequence. The same property
                                        // shown twice at different positions therefore keeps two
                                        // separate internal names from the earlier export.
                                        var exportedcomBineColumn = previewsCombineViewExportDetails.CombineViewColumns
                                           .Where(obj => obj.ColumnId == combineViewColumn.ColumnId &&
                                               obj.Sequence == combineViewColumn.Sequence).FirstOrDefault();

                                        if (exportedcomBineColumn != null)
                                        {
                                            combineViewColumn.InternalName = exportedcomBineColumn.InternalName;
                                        }
                                    }

                                    retViewExportDto.CombineViewColumns.Add(combineViewColumn);

                                    WriteToLogFile(exportLogFile, "combineViewColumn -> " + combineViewColumn.ToString());
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex);
                                    WriteToLogFile(exportLogFile, "In foreach of CombineViewColumns");
                                    WriteToLogFile(exportLogFile, ex.Message);
                                }
                            }
                        }

                        #endregion

                        #region Export Items From ViewJSON

                        // Rows are parsed only when the response has data and the caller has not
                        // asked to skip list items. Otherwise the DTO carries columns only.
                        if ((!string.IsNullOrEmpty(listViewItemsResponce.Data)) & !DoNotExportListItems)
                        {
                            try
                            {
                                #region ListItems

                                var responseReport = listViewItemsResponce.Data;
                                DataTable dt = new DataTable();

                                // Splitting on the characters \r and \n while dropping empty
                                // entries turns CRLF pairs and blank lines into nothing, so only
                                // real lines remain. The first line is the header. For example,
                                // "Name;Status\r\nAlpha;Open" gives columns Name and Status and
                                // one row Alpha, Open.
                                var reportRecords = responseReport.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                                dt.Columns.AddRange(reportRecords[0].Split(";".ToCharArray()).Select(cl => new DataColumn(cl)).ToArray());

                                // ToList forces the query so each Rows.Add runs; its result is
                                // discarded. A line with more fields than the header makes
                                // Rows.Add throw, which ends all row processing through the outer
                                // catch.
                                reportRecords.Skip(1).Select(st => dt.Rows.Add(st.Split(";".ToCharArray()))).ToList();

                                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                                {
                                    foreach (DataRow rrow in dt.Rows)
                                    {
                                        try
                                        {
                                            var spListItem = new SharePointListItemDto();

                                            // The first CSV field is taken as the item name and
                                            // looked up only within the start-point meta item.
                                            // When several items match, only the first is used.
                                            var item = _itemRepository.GetItemByNameAndMetaItemId(rrow[0].ToString(), retViewExportDto.MetaItemId).FirstOrDefault();
                                            if (item != null)
                                            {
                                                spListItem.ListItemId = item.Id;

                                                // Items with an empty name are logged as not
                                                // validated and are not added to the export.
                                                if (!string.IsNullOrEmpty(item.Name))
                                                {
                                                    var dicListItems = new Dictionary<string, string>();

                                                    foreach (DataColumn dcol in dt.Columns)
                                                    {
                                                        // Maps the CSV header back to the response column
                                                        // with the same display name. The column's name then
                                                        // becomes the dictionary key.
                                                        var columnName = listViewItemsResponce.Columns.Where(obj => obj.DisplayName == dcol.ColumnName).FirstOrDefault().DisplayName;
                                                        var colValue = rrow[dcol].ToString();

                                                        // The column named like the meta item, compared
                                                        // without regard to case, becomes Title. It carries
                                                        // the stored item name rather than the CSV text.
                                                        if (string.Compare(columnName, metaItemDto.Name, true) == 0)
                                                        {
                                                            columnName = "Title";
                                                            colValue = item.Name;
                                                        }

                                                        // When two headers resolve to the same key, such as
                                                        // two columns both becoming Title, only the first
                                                        // value is kept.
                                                        if (!dicListItems.Any(obj => obj.Key == columnName))
                                                        {
                                                            dicListItems.Add(columnName, colValue);
                                                        }
                                                    }

                                                    // The unique id comes from the ID-named columns of
                                                    // this row. It is the key used to find the same row
                                                    // in the previous export.
                                                    spListItem.uniqueID = getUniqueID(dicListItems);
                                                    spListItem.dicListItems = dicListItems;

                                                    // A previous item with the same unique id passes its
                                                    // ListItemGuid on. Rows with no match keep no GUID.
                                                    if (previewsCombineViewExportDetails != null && previewsCombineViewExportDetails.SharePointListItems != null && previewsCombineViewExportDetails.SharePointListItems.Count > 0)
                                                    {
                                                        var exportedcomBineColumn = previewsCombineViewExportDetails.SharePointListItems
                                                           .Where(obj => obj.uniqueID == spListItem.uniqueID).FirstOrDefault();

                                                        if (exportedcomBineColumn != null)
                                                        {
                                                            spListItem.ListItemGuid = exportedcomBineColumn.ListItemGuid;
                                                        }

                                                        WriteToLogFile(exportLogFile, "Item already exported -> " + spListItem.ToString());
                                                    }

                                                    retViewExportDto.SharePointListItems.Add(spListItem);
                                                    WriteToLogFile(exportLogFile, "listViewItems -> " + spListItem.ToString());
                                                }
                                                else
                                                {
                                                    WriteToLogFile(exportLogFile, "Item is not validated -> " + spListItem.ToString());
                                                }
                                            }
                                            else
                                            {
                                                WriteToLogFile(exportLogFile, "Item is not found -> Name: " + rrow[0].ToString() + " | MetaItemId: " + retViewExportDto.MetaItemId.ToString());
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Error(ex);
                                            WriteToLogFile(exportLogFile, "In foreach of SharePointListItems");
                                            WriteToLogFile(exportLogFile, ex.Message);
                                        }
                                    }
                                }

                                #endregion
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);
                                WriteToLogFile(exportLogFile, "In foreach of SharePointListItems outer");
                                WriteToLogFile(exportLogFile, ex.Message);
                            }
                        }

                        #endregion
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Errors here are only logged. The DTO built so far is returned instead of null,
                // so callers cannot tell a failed view from a partly exported one by a null check.
                Logger.Error(ex);
                WriteToLogFile(exportLogFile, "View Fetching failed - " + viewName);
                WriteToLogFile(exportLogFile, ex.Message);
            }


            return retViewExportDto;
        }


        /// <summary>
        /// Joins the values of every key that contains "ID" (case-sensitive) and is longer than two
        /// characters, separated by "-", in the dictionary's enumeration order. For example,
        /// {"Title":"X","ItemID":"5","RefID":"9"} gives "5-9". A key of exactly "ID" is ignored,
        /// and an empty dictionary gives an empty string.
        /// </summary>
        public string getUniqueID(Dictionary<string, string> dictValues)
        {

            var uniqueId = "";

            foreach (var key in dictValues.Keys)
            {

                if (key.Contains("ID") && key.Length > 2)
                {
                    // Empty values leave no separator at the start. For example,
                    // {"AID":"","BID":"7"} gives "7" rather than "-7".
                    if (String.IsNullOrEmpty(uniqueId))
                    {
                        uniqueId = dictValues[key];
                    }
                    else
                    {
                        uniqueId = uniqueId + "-" + dictValues[key];
                    }
                }

            }


            return uniqueId;


        }




        private void ProcessMultiValue(XElement xmlElement, ItemDto dtoSubItem, ItemDto item, string responseData, string responseData2, string parentResponseData, ItemDto serviceItem, ApplicationExportLog applicationExportLog, ItemMetaitemRelation relatedItemObject, ApplicationExportLog currentItemExportLog)
        {
        }

        /// <summary>
        /// Recomputes the export percentage from the cached status list for statusId. The result is
        /// written only when a percentage entry already exists for that id; it is never created
        /// here.
        /// </summary>
        private void CalculateAndSetPercentage(long statusId)
        {
            try
            {
                var cacheExportStatusKey = string.Format("WebServiceExportStartPointId_{0}", statusId);
                var cahceManager = new CacheManager(new MemoryCacher());
                var exportStatusList = new List<ExportStatusDto>();

                // Without a cached list, the empty list created above makes the count zero, and
                // nothing is written.
                if (cahceManager.ContainsKey(cacheExportStatusKey))
                {
                    exportStatusList = cahceManager.GetValue(cacheExportStatusKey) as List<ExportStatusDto>;
                }

                if (exportStatusList.Count > 0)
                {
                    // Multiplying before dividing, in long arithmetic, keeps the integer result
                    // accurate. For example, 3 exported out of 8 gives 300 / 8 = 37, truncated.
                    long percentage = 100L * exportStatusList.Where(obj => obj.IsExported).Count() / exportStatusList.Count;
                    cacheExportStatusKey = string.Format("ExportPercentage_{0}", statusId);

                    if (cahceManager.ContainsKey(cacheExportStatusKey))
                    {
                        cahceManager.Update(cacheExportStatusKey, percentage);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : CalculateAndSetPercentage ->", ex);
            }
        }
        /// <summary>
        /// Updates every cached status entry for this item and service relation, then recounts the
        /// percentage once the export has finished. Nothing changes when the status list for
        /// statusId is not cached.
        /// </summary>
        private void SetExportStatusForItem(ItemServiceRelation itemServicerelation, ItemDto item, bool isValidExport, bool exportStarted,
            long statusId, string exportResult = "")
        {
            try
            {
                var cacheExportStatusKey = string.Format("WebServiceExportStartPointId_{0}", statusId);
                var cahceManager = new CacheManager(new MemoryCacher());
                var exportStatusList = new List<ExportStatusDto>();

                if (cahceManager.ContainsKey(cacheExportStatusKey))
                {
                    exportStatusList = cahceManager.GetValue(cacheExportStatusKey) as List<ExportStatusDto>;

                    foreach (var exportItem in exportStatusList.Where(obj => obj.Id == item.Id && obj.ItemServiceRelationId == itemServicerelation.Id).ToList())
                    {
                        // The status is decided in order. A started export is ExportingInProgress.
                        // Otherwise bExportNotRequired gives ExportNotRequired. If neither
                        // applies, isValidExport chooses ExportSuccessful or ExportFailed.
                        exportItem.Status = !exportStarted ? bExportNotRequired ? ExportProgressStatus.ExportNotRequired : isValidExport ? ExportProgressStatus.ExportSuccessful : ExportProgressStatus.ExportFailed : ExportProgressStatus.ExportingInProgress;
                        // IsExported is set even for an in-progress status, so such entries
                        // already count as exported in the next percentage calculation.
                        exportItem.IsExported = true;
                        exportItem.ExportSuccessful = isValidExport;

                        // An empty result keeps any earlier ExportResult instead of clearing it.
                        if (!string.IsNullOrEmpty(exportResult))
                        {
                            exportItem.ExportResult = exportResult;
                        }

                        // The whole list is written back for each matching entry, so the cache
                        // holds the updated list even when several entries match.
                        cahceManager.Update(cacheExportStatusKey, exportStatusList);
                    }
                }

                // The percentage is recalculated only for final statuses, not when an export is
                // just starting.
                if (!exportStarted)
                {
                    CalculateAndSetPercentage(statusId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : SetExportStatusForItem ->", ex);
            }
        }
        /// <summary>
        /// Searches the children of parentServiceItemId, loaded with their properties, for the item
        /// whose unique key property, lower-cased, equals getFromRootService. If none matches, it
        /// climbs to the parent's parent and repeats. It returns null when the id is null, the item
        /// is missing, a child list is empty, or an exception is logged.
        /// </summary>
        private ItemDto GetServiceItemFromRoot(int? parentServiceItemId, string getFromRootService)
        {
            ItemDto serviceItem = null;
            try
            {
                if (parentServiceItemId.HasValue)
                {
                    var parentItem = _itemRepository.GetById(parentServiceItemId.Value);

                    if (parentItem != null)
                    {
                        var parentTree = itemAction.Get(new ChildItemsRequest { Id = parentServiceItemId.Value, IncludeProperties = true }).Items;

                        if (parentTree != null && parentTree.Any())
                        {
                            // Only the property value is lower-cased, so getFromRootService must
                            // already be lower case to match. For example, with item 10 under
                            // parent 4, a miss among 10's children leads to a search of 4's
                            // children, and so on until ParentId is null.
                            serviceItem = parentTree.FirstOrDefault(obj => GetItemPropertyValue(obj, ConstUniqueKey).ToLower().Equals(getFromRootService)) ??
                                GetServiceItemFromRoot(parentItem.ParentId, getFromRootService);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Export failed : GetServiceItemFromRoot ->", ex);
            }

            return serviceItem;
        }

        /// <summary>
        /// Returns true only when the item has a name word, an export log exists, the name's status
        /// history includes Validated, and StatusUpdated reports a change relative to the last
        /// exported status. In any other case it returns false.
        /// </summary>
        private bool IsItemValidatedNameUpdated(ItemDto item, ApplicationExportLog applicationExportLog)
        {
            var itemName = itemAction.GetItemWord(item.Id, WordPurpose.Name);
            if (itemName != null && applicationExportLog != null)
            {
                if (this.GetDtoListObject<StatusDto>(itemName.Status).Any(w => w.Status.Equals((int)WordStatus.Validated)))
                {
                    // Ordering by Status and taking the last entry picks the highest numeric
                    // status value in the log, not the most recently written one.
                    var exportedItemLastStatus = this.GetDtoListObject<StatusDto>(applicationExportLog.Status)
                        .OrderBy(obj => obj.Status).LastOrDefault();

                    if (StatusUpdated(itemName.Status, exportedItemLastStatus))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
