/*
 * Exports a stored view either as semicolon-separated CSV text or as a list of grid items, each
 * with one level of related child items. Each public Get first reads the view definition into the
 * shared fields viewMetaItems, viewMetaItemProperties and MetaItemIdsIncludedInView. It then walks
 * the items of the first recorded root meta item, or one requested start item, together with each
 * item's non-deleted relations whose two endpoint meta items both belong to the view. Preparation
 * must run before generation, because generation reads only those fields. viewMetaItems is
 * replaced on every preparation, while the other two lists are only ever added to, so on a reused
 * instance they keep entries from earlier calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.ItemRelationActions;
using TestSyncLibrary.Actions.ExportActions;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Resources.Resources;
using System.Text;
using System.Xml;

namespace ExportActions
{
    /// <summary>
    /// Repository-style actions are built once in the constructor and shared by both export paths
    /// through the fields below.
    /// </summary>
    public class CustomGridExportAction : AbstractAction
    {
        #region Initialisations

        private IList<int> rootMetaItemsForView = new List<int>();
        /// <summary>
        /// Distinct top-level ancestors of the view's meta items, kept in the order they were first
        /// met. Generation uses only the first entry as the root whose items start the export.
        /// </summary>
        private IList<int> MetaItemIdsIncludedInView = new List<int>();
        private MetaItemAction metaItemAction;
        private MetaItemPropertyAction metaitemPropertyAction;
        private ItemAction itemAction;
        private ViewAction viewAction;
        /// <summary>
        /// Stays null until a preparation runs. IsMetaItemSelectedInView treats null as "every meta
        /// item selected", but treats an empty list as "none selected".
        /// </summary>
        private IList<MetaItemDto> viewMetaItems;
        private ItemPropertyAction itemPropertyAction;
        /// <summary>
        /// One flat list of selected property ids taken from every meta item in the view. A
        /// property id therefore matches no matter which meta item listed it, and duplicates are
        /// kept.
        /// </summary>
        private IList<int> viewMetaItemProperties = new List<int>();
        private ItemRelationAction itemRelationAction;

        #endregion Initialisations

        #region Constructor

        public CustomGridExportAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            // The boolean result is ignored. If TenantDbContext is null, the action fields stay
            // null, and a later Get fails inside its try block and answers with status 500.
            InitializeRepositories();
        }

        #endregion Constructor

        /// <summary>
        /// Produces CSV text: one header row, then one row per qualifying relation of each exported
        /// item.
        /// </summary>
        public CSVExportResponse Get(CSVExportRequest request)
        {
            CSVExportResponse response = new CSVExportResponse();
            try
            {
                // The && short-circuits, so a ViewId of 0 or less never touches the database. A
                // false result from preparation also lands in the 404 branch, which overwrites a
                // 500 set there but keeps its StatusMessage.
                if (request.ViewId > 0 && PrepareCSVViewAndViewContents(request.ViewId, response))
                {
                    string gridExportResult = GenerateCSVView(request.ViewId, request);
                    // An empty string leaves CustomGridExportResult unset, while the status is
                    // still 200.
                    if (!string.IsNullOrEmpty(gridExportResult))
                    {
                        response.CustomGridExportResult = gridExportResult;
                    }
                    response.StatusCode = "200";
                }
                else
                {
                    response.StatusCode = "404";
                    response.CustomGridExportResult = Resource.RecordNotFound;
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Produces the grid form: a list of root items, each carrying its view-selected properties
        /// and its related items as children.
        /// </summary>
        public CustomGridExportResponse Get(CustomGridExportRequest request)
        {
            CustomGridExportResponse response = new CustomGridExportResponse();
            // Items starts as an empty list, so 404 and 500 answers carry an empty collection
            // rather than null.
            response.Items = new List<ViewItemDto>();
            try
            {
                if (request.ViewId > 0 && PrepareCustomGridViewContents(request.ViewId, response))
                {
                    // When generation throws, this assignment never happens, and the catch below
                    // returns the empty list with status 500.
                    response.Items = GenerateCustomGridView(request.ViewId, request);
                    response.StatusCode = "200";
                }
                else
                {
                    response.StatusCode = "404";
                    response.StatusMessage = Resource.RecordNotFound;
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Creates all six actions on the same tenant context and Mongo database, or none of them
        /// when the context is null.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext != null)
            {
                metaItemAction = new MetaItemAction(TenantDbContext, MongoDatabase);
                metaitemPropertyAction = new MetaItemPropertyAction(TenantDbContext, MongoDatabase);
                itemAction = new ItemAction(TenantDbContext, MongoDatabase);
                viewAction = new ViewAction(TenantDbContext, MongoDatabase);
                itemPropertyAction = new ItemPropertyAction(TenantDbContext, MongoDatabase);
                itemRelationAction = new ItemRelationAction(TenantDbContext, MongoDatabase);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the view exists, has a non-empty definition, and its entries load
        /// without an exception. Meta items that are not found are skipped without making the
        /// result false.
        /// </summary>
        private bool PrepareCSVViewAndViewContents(int viewId, CSVExportResponse response)
        {
            ViewRequest viewRequest = new ViewRequest() { Id = viewId };
            ViewDto viewDto = viewAction.Get(viewRequest).View;
            // Replaced on each call, so meta items from an earlier view are dropped. The property
            // and root lists are not reset here.
            viewMetaItems = new List<MetaItemDto>();
            // A missing view or an empty definition returns false without setting any status, and
            // Get then reports 404.
            if (viewDto != null && !string.IsNullOrEmpty(viewDto.Definiton))
            {
                // Parsing runs outside the local try, so a definition that fails to parse reaches
                // Get's catch and gives 500 with the prefixed message. Errors inside the loop
                // return false instead.
                ViewDefinationDto viewDefinitonDto = GetDtoObject<ViewDefinationDto>(viewDto.Definiton);
                try
                {
                    foreach (var definitonView in viewDefinitonDto.DefinationView)
                    {
                        // Entries whose MetaItemId converts to 0 or less are skipped. A value that
                        // cannot be converted throws, and the local catch turns that into false.
                        foreach (var viewData in definitonView.Data.Where(t => (Convert.ToInt32(t.MetaItemId) > 0)))
                        {
                            int metaItemId = Convert.ToInt32(viewData.MetaItemId);
                            MetaItemRequest metaItemRequest = new MetaItemRequest() { Id = metaItemId, IncludeChildMetaItems = false };
                            MetaItemDto metaItemDto = metaItemAction.Get(metaItemRequest).MetaItem;
                            if (metaItemDto != null)
                            {
                                // The root is recorded before the meta item is added. The first
                                // entry whose ancestry resolves decides which root generation will
                                // use.
                                IncludedStartPointMetaItemInView(metaItemDto);
                                // A meta item listed twice in the definition is added twice, which
                                // gives it two header groups in the CSV.
                                viewMetaItems.Add(metaItemDto);
                                foreach (var mProperty in viewData.Properties)
                                {                                    
                                    int propertyId = 0;
                                    // Property ids that do not parse as integers, or that are 0 or
                                    // less, are dropped silently.
                                    if (int.TryParse(mProperty.MetaItemPropertyId, out propertyId) && propertyId > 0)
                                    {
                                        viewMetaItemProperties.Add(propertyId);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    response.StatusCode = "500";
                    response.StatusMessage = ex.Message;
                    return false;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the header from viewMetaItems and the selected properties, then delegates data
        /// rows to GetCSVViewItems for the root items. Any failure becomes the returned text
        /// instead of an exception.
        /// </summary>
        private string GenerateCSVView(int viewId, CSVExportRequest request)
        {
            StringBuilder finalResult = new StringBuilder();
            // The counter is appended to every header name, and it only increases before a
            // property column. Example: Task with Owner and Due, followed by Bug, gives
            // "Task1";"Owner2";"Due3";"Bug3";.
            int columnIndex = 1;
            try
            {
                MetaItemRequest rootMetaItemReq = null;

                foreach (var metaItem in viewMetaItems)
                {
                    if (metaItem != null)
                    {
                        finalResult.Append("\"" + metaItem.Name + columnIndex.ToString() + "\";");
                        // Only the properties of this meta item that also appear in the flat
                        // selected-id list become columns, in the order the property action
                        // returns them.
                        var metaItemProperties = metaitemPropertyAction.Get(new MetaItemPropertyListRequest { Id = metaItem.Id }).MetaItemProperties.ToList().Where(mp => viewMetaItemProperties.Any(vp => vp == mp.Id));
                        foreach (var metaItemProperty in metaItemProperties)
                        {
                            columnIndex++;
                            finalResult.Append("\"" + metaItemProperty.Name + columnIndex.ToString() + "\";");
                        }
                    }
                }
                // Ends the header row. Every data row that follows also ends with its own line
                // break.
                finalResult.AppendLine();

                // FirstOrDefault yields 0 when no root was recorded. If the lookup then finds no
                // meta item, the output is only the header row.
                var rootMetaItem = MetaItemIdsIncludedInView.FirstOrDefault();
                rootMetaItemReq = new MetaItemRequest() { Id = rootMetaItem };
                var rootmetaItemDto = metaItemAction.Get(rootMetaItemReq).MetaItem;
                if (rootmetaItemDto != null)
                {
                    // A positive start item exports just that item. A start item that is not found
                    // arrives as null and produces no rows.
                    if (request.ViewStartItemId > 0)
                    {
                        var itemRequest = new ItemRequest { Id = request.ViewStartItemId };
                        var itemDto = itemAction.Get(itemRequest, false, false).Item;
                        GetCSVViewItems(finalResult, itemDto, rootmetaItemDto);
                    }
                    else
                    {
                        ItemListByMetaItemRequest itemByMetaItemRequest = new ItemListByMetaItemRequest { Id = rootmetaItemDto.Id };
                        // Without a start item, every item of the root meta item is exported in
                        // the order returned.
                        foreach (var item in itemAction.Get(itemByMetaItemRequest, "").Items)
                        {
                            GetCSVViewItems(finalResult, item, rootmetaItemDto);
                        }
                    } 
                }
                return finalResult.ToString();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // The caller treats this text like any other result and still reports status 200.
                return "Error " + ex.Message;
            }
        }
       
        /// <summary>
        /// Writes one row per qualifying relation of the item, so an item without such relations
        /// writes nothing. Each row repeats the item's name and selected properties, then appends
        /// the related item's cells. The method does not recurse beyond that one level.
        /// </summary>
        private void GetCSVViewItems(StringBuilder viewResult, ItemDto item, MetaItemDto metaItem)
        {
            if (item != null && viewResult != null && IsMetaItemSelectedInView(item.MetaItemId))
            {
                ItemRelationListByItemIdRequest itemRequest = new ItemRelationListByItemIdRequest() { Id = item.Id };
                // A relation qualifies when none of its statuses is Deleted and both its From and
                // To meta items are in viewMetaItems. ToList materialises the set before any row
                // is written.
                foreach (var relatedItem in itemRelationAction.Get(itemRequest, false).ItemRelations.Where(w => !w.Status.Any(a => a.Status.Equals((int)EntityStatus.Deleted)) && viewMetaItems.Any(s => s.Id == w.FromMetaItemId) && viewMetaItems.Any(s => s.Id == w.ToMetaItemId)).ToList())
                {
                    var rootItemIdentifier = XmlConvert.EncodeName(metaItem.Name.Replace(" ", ""));
                    viewResult.Append("\"" + EscapeCsvValue(item.Name) + "\";");
                    IList<ItemPropertyDto> itemProperties = new List<ItemPropertyDto>();
                    ItemPropertyListRequest propertyRequest = new ItemPropertyListRequest { Id = item.Id };
                    // Values of MultiLineEditor properties are excluded before the selected-id
                    // filter is applied.
                    itemProperties = itemPropertyAction.Get(propertyRequest, false, false).ItemProperties.Where(w => w.MetaItemProperty.ValueType != MetaItemPropertyValueType.MultiLineEditor.ToString()).ToList();
                    foreach (var rootItemProperty in itemProperties.Where(ip => viewMetaItemProperties.Any(vip => vip == ip.MetaItemPropertyId)))
                    {
                        viewResult.Append("\"" + EscapeCsvValue(rootItemProperty.PropertyValueWord) + "\";");
                    }
                    // Takes the other end of the relation: with From 7 and To 12, item 7 yields 12
                    // and item 12 yields 7. If neither end matches the item, the result is 0 and
                    // the row holds only the item's own cells.
                    var relatedItemId = relatedItem.FromItemId.Equals(item.Id) ? relatedItem.ToItemId : relatedItem.ToItemId.Equals(item.Id) ? relatedItem.FromItemId : 0;
                    if (relatedItemId > 0)
                    {
                        ItemRequest relatedItemRequest = new ItemRequest { Id = relatedItemId, IncludeChildItems = false };
                        var relatedItemDto = itemAction.Get(relatedItemRequest, false, false).Item;
                        // A related item that is not found still ends the row, leaving only the
                        // item's cells on it.
                        if (relatedItemDto == null)
                        {
                            viewResult.AppendLine();
                            continue;
                        }
                        var relatedItemIdentifier = XmlConvert.EncodeName(metaItemAction.GetMetaItemWordValue(relatedItemDto.MetaItemId, WordPurpose.Name).Replace(" ", ""));
                        MetaItemRequest relatedMetaItemRequest = new MetaItemRequest() { Id = relatedItemDto.MetaItemId };
                        var relatedMetaItem = metaItemAction.Get(relatedMetaItemRequest).MetaItem;
                        // Related cells are written only when the related item's meta item is one
                        // of the view's meta items.
                        if (relatedMetaItem != null && viewMetaItems.Where(v => v.Id == relatedMetaItem.Id).Count() > 0)
                        {
                            propertyRequest = new ItemPropertyListRequest { Id = relatedItemDto.Id };
                            itemProperties = itemPropertyAction.Get(propertyRequest, false, false).ItemProperties.Where(w => w.MetaItemProperty.ValueType != MetaItemPropertyValueType.MultiLineEditor.ToString()).ToList();
                            viewResult.Append("\"" + EscapeCsvValue(relatedItemDto.Name) + "\";");
                            if (viewMetaItemProperties != null && itemProperties.Count() > 0)
                            {
                                foreach (var miProperty in itemProperties)
                                {
                                    if (viewMetaItemProperties.Any(w => w.Equals(miProperty.MetaItemPropertyId)))
                                    {
                                        // Values follow the order the property action returns. The
                                        // header order comes from the meta item property list, so
                                        // the two orders are not coordinated here.
                                        viewResult.Append("\"" + EscapeCsvValue(miProperty.PropertyValueWord) + "\";");
                                    }
                                }
                            }
                        }
                    }
                    // Ends the row for this relation, whether or not related cells were written.
                    viewResult.AppendLine();
                }
            }
        }

        /// <summary>
        /// Applies the same preparation rules as the CSV path, but records a loop failure on the
        /// grid response.
        /// </summary>
        private bool PrepareCustomGridViewContents(int viewId, CustomGridExportResponse response)
        {
            ViewRequest viewRequest = new ViewRequest() { Id = viewId };
            ViewDto viewDto = viewAction.Get(viewRequest).View;
            viewMetaItems = new List<MetaItemDto>();
            if (viewDto != null && !string.IsNullOrEmpty(viewDto.Definiton))
            {
                ViewDefinationDto viewDefinitonDto = GetDtoObject<ViewDefinationDto>(viewDto.Definiton);
                try
                {
                    foreach (var definitonView in viewDefinitonDto.DefinationView)
                    {
                        foreach (var viewData in definitonView.Data.Where(t => Convert.ToInt32(t.MetaItemId) > 0))
                        {
                            int metaItemId = Convert.ToInt32(viewData.MetaItemId);
                            MetaItemRequest metaItemRequest = new MetaItemRequest() { Id = metaItemId, IncludeChildMetaItems = false };
                            MetaItemDto metaItemDto = metaItemAction.Get(metaItemRequest).MetaItem;
                            if (metaItemDto != null)
                            {
                                IncludedStartPointMetaItemInView(metaItemDto);
                                viewMetaItems.Add(metaItemDto);
                                foreach (var mProperty in viewData.Properties)
                                {
                                    int propertyId = 0;
                                    if (int.TryParse(mProperty.MetaItemPropertyId, out propertyId) && propertyId > 0)
                                    {
                                        viewMetaItemProperties.Add(propertyId);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    response.StatusCode = "500";
                    response.StatusMessage = ex.Message;
                    return false;
                }
                return true;
            }

            return false;
        }
     
        /// <summary>
        /// Builds the grid list from the first recorded root meta item, or from the single
        /// requested start item.
        /// </summary>
        private List<ViewItemDto> GenerateCustomGridView(int viewId, CustomGridExportRequest request)
        {
            List<ViewItemDto> finalResult = new List<ViewItemDto>();
            try
            {
                // Works on a copy; a failure is rethrown, so no partial result is returned.
                var result = finalResult.ToList();
                // With no recorded root, the list comes back empty, and Get still reports 200.
                if (MetaItemIdsIncludedInView.Count() > 0)
                {
                    var rootMetaItem = MetaItemIdsIncludedInView.FirstOrDefault();
                    if (rootMetaItem > 0)
                    {
                        if (request.ViewStartItemId > 0)
                        {
                            var itemRequest = new ItemRequest { Id = request.ViewStartItemId };
                            var itemResponse = itemAction.Get(itemRequest, false, false);
                            if (itemResponse.Item != null)
                            {
                                GetCustomGridViewItems(result, itemResponse.Item);
                            }
                        }
                        else
                        {
                            ItemListByMetaItemRequest itemByMetaItemRequest = new ItemListByMetaItemRequest { Id = rootMetaItem };
                            foreach (var item in itemAction.Get(itemByMetaItemRequest, "").Items)
                            {
                                GetCustomGridViewItems(result, item);
                            }
                        }                      
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Rethrown so that Get's catch reports 500, rather than returning a partial list.
                throw;
            }
        }

        /// <summary>
        /// Adds at most one node per item id to viewResult. The node's children are the other ends
        /// of its qualifying relations, each carrying only its own selected properties and no
        /// further children.
        /// </summary>
        private void GetCustomGridViewItems(List<ViewItemDto> viewResult, ItemDto item)
        {
            if (item != null && viewResult != null && IsMetaItemSelectedInView(item.MetaItemId))
            {
                ItemRelationListByItemIdRequest itemRequest = new ItemRelationListByItemIdRequest() { Id = item.Id };
                var currentViewItem = new ViewItemDto
                {
                    Name = item.Name,
                    Id = item.Id,
                    MetaItemId = item.MetaItemId,
                    Description = item.Description,
                    SignificantName = item.SignificantName,
                    ParentId = item.ParentId,
                    ChildItems = new List<ViewItemDto>()
                };

                IEnumerable<ItemPropertyDto> itemProperties = new List<ItemPropertyDto>();
                ItemPropertyListRequest propertyRequest = new ItemPropertyListRequest { Id = item.Id };
                // The query is deferred, and it is enumerated once by the loop below.
                itemProperties = itemPropertyAction.Get(propertyRequest, false, false).ItemProperties.Where(ip => ip.MetaItemProperty.ValueType != MetaItemPropertyValueType.MultiLineEditor.ToString() && viewMetaItemProperties.Any(vip => vip == ip.MetaItemPropertyId));

                currentViewItem.Properties = new List<ViewItemPropertyDto>();
                foreach (var rootItemProperty in itemProperties)
                {
                    // Name carries the property's value, while SignificantName carries the
                    // property definition's name.
                    currentViewItem.Properties.Add(new ViewItemPropertyDto() { Name = rootItemProperty.PropertyValueWord, SignificantName = rootItemProperty.MetaItemProperty.Name, Id = rootItemProperty.Id });
                }
               
                ItemRequest relatedItemRequest = null;
                foreach (var relatedItem in itemRelationAction.Get(itemRequest, false).ItemRelations.Where(obj => !obj.Status.Any(a => a.Status.Equals((int)EntityStatus.Deleted)) && viewMetaItems.Any(m => m.Id == obj.FromMetaItemId) && viewMetaItems.Any(m => m.Id == obj.ToMetaItemId)).ToList())
                {
                    // Resolves the other end of the relation in the same way as the CSV path, and
                    // 0 skips the relation.
                    var relatedItemId = relatedItem.FromItemId.Equals(item.Id) ? relatedItem.ToItemId : relatedItem.ToItemId.Equals(item.Id) ? relatedItem.FromItemId : 0;
                    if (relatedItemId > 0)
                    {
                        relatedItemRequest = new ItemRequest { Id = relatedItemId, IncludeChildItems = false };
                        // A related item that no longer exists is skipped.
                        var relatedItemDto = itemAction.Get(relatedItemRequest, false, false).Item;
                        if (relatedItemDto == null)
                        {
                            continue;
                        }

                        var childItem = new ViewItemDto
                        {
                            Id = relatedItemDto.Id,
                            Name = relatedItemDto.Name,
                            MetaItemId = relatedItemDto.MetaItemId,
                            SignificantName = relatedItemDto.SignificantName,
                            ParentId = relatedItemDto.ParentId,
                            Description = relatedItemDto.Description,
                            ChildItems = new List<ViewItemDto>(),
                            Properties = new List<ViewItemPropertyDto>()
                        };
                        // The relation filter has already required both endpoint meta items to be
                        // in the view, so the child's meta item is not checked against
                        // viewMetaItems again here.
                        if (relatedItemDto.MetaItemId>0 && viewMetaItemProperties != null)
                        {
                            propertyRequest = new ItemPropertyListRequest { Id = relatedItemDto.Id };
                            itemProperties = itemPropertyAction.Get(propertyRequest, false, false).ItemProperties.Where(w => w.MetaItemProperty.ValueType != MetaItemPropertyValueType.MultiLineEditor.ToString() && viewMetaItemProperties.Where(vp => vp.Equals(w.MetaItemPropertyId)).Count() > 0).ToList();
                            if (itemProperties.Count() > 0)
                            {
                                childItem.Properties = new List<ViewItemPropertyDto>();
                                foreach (var mProperty in itemProperties)
                                {
                                    childItem.Properties.Add(new ViewItemPropertyDto()
                                    {
                                        Id = mProperty.Id,
                                        Name = !string.IsNullOrEmpty(mProperty.PropertyValueWord) ?  mProperty.PropertyValueWord : "",
                                        SignificantName = !string.IsNullOrEmpty(mProperty.MetaItemProperty.Name) ? mProperty.MetaItemProperty.Name : ""
                                    });
                                }
                            }

                        }
                        // Children are added even when they have no selected properties, and the
                        // same related item can appear once per qualifying relation.
                        currentViewItem.ChildItems.Add(childItem);
                    }
                }
                // Only the first node built for an item id is kept. A later duplicate is built in
                // full and then discarded.
                if (viewResult.Where(v => v.Id.Equals(currentViewItem.Id)).Count() == 0)
                {
                    viewResult.Add(currentViewItem);
                }
            }
        }        

        /// <summary>
        /// Records the top-level ancestor of the meta item once. A root id of 0 is ignored.
        /// </summary>
        private void IncludedStartPointMetaItemInView(MetaItemDto metaItem)
        {
            var rootMetaItem = GetRootMetaItem(metaItem.Id);
            if (rootMetaItem > 0 && !MetaItemIdsIncludedInView.Contains(rootMetaItem))
            {   
                MetaItemIdsIncludedInView.Add(rootMetaItem);
            }
        }

        // Returns the top-level parent of the given meta item
        private int GetRootMetaItem(int metaItemId)
        {
            // Climbs one parent at a time until GetParentMetaItem returns 0. Example: 30 → 20 → 10
            // → 0 returns 10, and a meta item with no parent returns itself.
            var parentItem = metaItemAction.GetParentMetaItem(metaItemId);
            while (parentItem != 0)
            {
                metaItemId = parentItem;
                parentItem = metaItemAction.GetParentMetaItem(metaItemId);
            }
            return metaItemId;
        }

        // Doubles embedded quotes so a value stays inside its quoted column
        private static string EscapeCsvValue(string value)
        {
            // A null value becomes an empty cell. He said "hi" becomes He said ""hi"" inside the
            // surrounding quotes.
            return (value ?? string.Empty).Replace("\"", "\"\"");
        }
        
        // Check Meta item is selected in view
        public bool IsMetaItemSelectedInView(int metaItemId)
        {
            // Returns true when no preparation has run yet. Otherwise it returns true only if the
            // id is in viewMetaItems.
            bool result = false;
            if (viewMetaItems == null)
            {
                result = true;
            }
            else if (viewMetaItems.Where(obj => obj.Id.Equals(metaItemId)).Count() > 0)
            {
                result = true;
            }
            return result;
        }
    }
}
