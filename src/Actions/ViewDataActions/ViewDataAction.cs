/*
 * Builds the data shown for one view around one starting item. Get validates the request, loads
 * the view and, by its view type, either returns a fixed JSON table or walks the item tree for a
 * hierarchical view; any exception becomes a 500 response. The hierarchical path parses the view's
 * stored definition into lists of meta item ids and meta item property ids. It then adds the start
 * item, plus every descendant reached through children of listed meta item types, as nodes. Those
 * id lists and the result object are instance fields reset at the start of each fetch and read by
 * the helpers that follow, so the helpers rely on that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.ViewActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Resources.Resources;

namespace TestSyncLibrary.Actions.ViewDataActions
{
    public class ViewDataAction : AbstractAction
    {
        /// <summary>
        /// Helper actions that share this action's tenant database context and Mongo database; they
        /// are created once, in the constructor.
        /// </summary>
        private ViewAction viewAction = null;
        private MetaItemAction metaItemAction = null;
        private ItemAction itemAction = null;
        private ItemPropertyAction itemPropertyAction = null;
        private MetaItemPropertyAction metaItemPropertyAction = null;

        /// <summary>
        /// Filled by PerceiveViewDefination from the view definition and read by ProcessNode,
        /// PrepareNode and ProcessTableColumns to limit output to the meta items and properties the
        /// view names.
        /// </summary>
        private List<int> viewMetaItemIds = null;
        private List<int> viewMetaItemPropertyIds = null;
        private ViewDataDto HierarchicalViewData = null;
        private TableDataDto TableViewData = null;

        public ViewDataAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase)
            : base(TenantDbContext, MongoDatabase)
        {
            this.InitializeRepositories();
        }

        /// <summary>
        /// Status comes from three places. A failed ValidateRequest leaves 400 with a message. On
        /// success, the response is replaced by the one FetchViewData builds and marked 200. Any
        /// exception yields 500, with its message appended to the resource text.
        /// </summary>
        public ViewDataResponse Get(ViewDataRequest request)
        {
            ViewDataResponse response = new ViewDataResponse();

            try
            {
                if (ValidateRequest(request, response))
                {
                    response = FetchViewData(request);
                    response.StatusCode = "200";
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
        /// Creates the helper actions only when a tenant context exists; the boolean reports which
        /// happened, though the constructor does not read it.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (this.TenantDbContext != null)
            {
                this.viewAction = new ViewActions.ViewAction(this.TenantDbContext, this.MongoDatabase);

                this.metaItemAction = new MetaItemActions.MetaItemAction(this.TenantDbContext, this.MongoDatabase);

                this.itemAction = new ItemActions.ItemAction(this.TenantDbContext, this.MongoDatabase);

                this.itemPropertyAction = new ItemPropertyActions.ItemPropertyAction(this.TenantDbContext, this.MongoDatabase);

                this.metaItemPropertyAction = new MetaItemPropertyActions.MetaItemPropertyAction(this.TenantDbContext, this.MongoDatabase);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dispatches on the view's ViewType string; only "Table View" and "HierarchicalView"
        /// assign objectData, and every other type, listed or not, returns the response without it.
        /// </summary>
        private ViewDataResponse FetchViewData(ViewDataRequest request)
        {
            ViewDataResponse response = new ViewDataResponse();
            string json = string.Empty;


            ViewActions.ViewRequest viewRequest = new ViewActions.ViewRequest
            {
                Id = request.Id
            };

            // ValidateRequest has already checked that the view exists; if Get still returns no
            // View, this dereference throws and Get reports 500.
            ViewDto view = this.viewAction.Get(viewRequest).View;

            switch (view.ViewType)
            {
                case "Table View":
                    response.objectData = FetchTempDataForTableView(view, request);
                    break;
                case "HierarchicalView":
                    response.objectData = FetchDataForHierarchicalView(view, request);
                    break;
                case "Accross Related View":
                    break;
                case "Related View":
                    break;
                case "DatabaseView":
                    break;
                case "Tree View":
                    break;
                case "CustomMatrixView":
                    break;
                case "GridView":
                    break;
                case "BPMNView":

                    break;
                case "ApplicationView":
                    break;
                case "DrawingBPMNView":
                    break;
                case "InfrastructureView":
                    break;
                case "BPMNSubProcessView":
                    break;
                case "Enterprise Mindmap":
                    break;
                case "ERView":
                    break;
                case "ERRelatedView":
                    break;
                case "InfrastructureRelatedView":
                    break;
                case "ApplicationRelatedView":
                    break;
                case "CustomGridView":
                    break;
                case "DynamicXMLView":
                    break;
                case "CustomDiagramView":
                    break;
                case "ContentEditorView":
                    break;
                case "MetaItemArchitectureView":
                    break;
            }
            return response;
        }
        /// <summary>
        /// Ignores its arguments and returns a constant JSON string holding a Headers array of name
        /// and type pairs and a Data array of three identical rows keyed by those header names.
        /// </summary>
        private object FetchTempDataForTableView(ViewDto view, ViewDataRequest request)
        {

            return "{\"Headers\": [{\"Name\": \"Task\",\"Type\": \"Item\"},{\"Name\": \"TaskID\",\"Type\": \"ItemID\"},{\"Name\": \"Prop1\",\"Type\": \"Property\"},{\"Name\": \"Prop1ID\",\"Type\": \"PropertyID\"},{\"Name\": \"Steps\",\"Type\": \"Item\"},{\"Name\": \"StepsID\",\"Type\": \"ItemID\"}],"
                + "\"Data\": [{\"Task\": \"Manage User\",\"TaskID\": \"101\",\"Prop1\": \"Teacher\",\"Prop1ID\": \"201\",\"Steps\": \"Sub Role\",\"StepsID\": \"301\"},"
                + "{\"Task\": \"Manage User\",\"TaskID\": \"101\",\"Prop1\": \"Teacher\",\"Prop1ID\": \"201\",\"Steps\": \"Sub Role\",\"StepsID\": \"301\"},"
                + "{\"Task\": \"Manage User\",\"TaskID\": \"101\",\"Prop1\": \"Teacher\",\"Prop1ID\": \"201\",\"Steps\": \"Sub Role\",\"StepsID\": \"301\"}]}";
        }
        private object FetchDataForTableView(ViewDto view, ViewDataRequest request)
        {
            this.viewMetaItemIds = new List<int>();
            this.viewMetaItemPropertyIds = new List<int>();
            this.TableViewData = new TableDataDto();
            ItemRequest itemRequest = new ItemRequest
            {
                Id = request.ItemId,
                IncludeChildItems = true
            };

            // A null StartPointMetaItemId boxes to null, so Equals is false and the .Value below
            // is never reached without a value.
            if (this.itemAction.Get(itemRequest, false, false).Item.MetaItemId.Equals(view.StartPointMetaItemId))
            {
                this.PerceiveViewDefination(view);

                this.ProcessTableColumns(view.StartPointMetaItemId.Value);
            }

            return HierarchicalViewData;
        }
        private void ProcessTableData(IList<TableColumnDto> columns, ItemDto item)
        {
        }
        /// <summary>
        /// Columns come in a fixed order: first the start meta item's pair, then, for each view
        /// meta item, its own pair followed by a pair for each of its properties that the view also
        /// lists. For example, start "Task" and one child "Steps" with property "Prop1" give Task,
        /// TaskID, Steps, StepsID, Prop1, Prop1ID.
        /// </summary>
        private IList<TableColumnDto> ProcessTableColumns(int StartMetaItemId)
        {
            List<TableColumnDto> columns = new List<TableColumnDto>();

            string metaItemName = this.metaItemAction.GetMetaItemWordValue(StartMetaItemId, WordPurpose.Name);
            columns.AddRange(this.PrepareTableColumn(metaItemName, "Item"));

            foreach (int metaItemId in this.viewMetaItemIds)
            {
                string childMetaItemName = this.metaItemAction.GetMetaItemWordValue(metaItemId, WordPurpose.Name);
                columns.AddRange(this.PrepareTableColumn(childMetaItemName, "Item"));

                foreach (var metaItemPropertyId in this.metaItemPropertyAction.GetMetaItemPropertyIds(metaItemId, this.viewMetaItemPropertyIds))
                {
                    string metaItemPropName = this.metaItemPropertyAction.GetMetaItemPropertyWordValue(metaItemPropertyId, WordPurpose.Name);
                    columns.AddRange(this.PrepareTableColumn(metaItemPropName, "Property"));
                }
            }
            return columns;
        }
        /// <summary>
        /// Every column comes as a pair, with "ID" appended to both the name and the type of the
        /// second, so ("Prop1", "Property") yields Prop1/Property and Prop1ID/PropertyID.
        /// </summary>
        private IList<TableColumnDto> PrepareTableColumn(string name, string type)
        {
            List<TableColumnDto> columns = new List<TableColumnDto>();
            TableColumnDto columnName = new TableColumnDto
            {
                Name = name,
                Type = type
            };
            columns.Add(columnName);

            TableColumnDto columnId = new TableColumnDto
            {
                Name = name + "ID",
                Type = type + "ID"
            };
            columns.Add(columnId);

            return columns;
        }

        /// <summary>
        /// Loads the start item with its children. Nodes are added only when that item's meta item
        /// is the view's start point and the definition parses; otherwise the result holds just the
        /// view id and type.
        /// </summary>
        private object FetchDataForHierarchicalView(ViewDto view, ViewDataRequest request)
        {
            this.viewMetaItemIds = new List<int>();
            this.viewMetaItemPropertyIds = new List<int>();
            HierarchicalViewData = new ViewDataDto();
            HierarchicalViewData.ViewId = view.Id;
            HierarchicalViewData.ViewType = view.ViewType;

            ItemRequest itemRequest = new ItemRequest
            {
                Id = request.ItemId,
                IncludeChildItems = true
            };

            ItemDto startpointItem = this.itemAction.Get(itemRequest, false, false).Item;

            if (startpointItem.MetaItemId.Equals(view.StartPointMetaItemId))
            {
                if (this.PerceiveViewDefination(view))
                {
                    this.ProcessNode(startpointItem, true);
                }
            }

            return HierarchicalViewData;
        }
        /// <summary>
        /// Depth-first, parent before children. Each child whose meta item id is in viewMetaItemIds
        /// is visited. A child of an unlisted type is skipped together with its whole subtree, even
        /// if deeper items have listed types. An empty id list yields only the start node.
        /// </summary>
        private void ProcessNode(ItemDto item, bool isStartPoint = false)
        {
            if (item != null)
            {
                HierarchicalViewData.Nodes.Add(this.PrepareNode(item, isStartPoint));
                foreach (ItemDto child in item.ChildItems.Where(w => this.viewMetaItemIds.Contains(w.MetaItemId)))
                {

                    this.ProcessNode(child);

                }
            }
        }
        /// <summary>
        /// Reads only the first DefinationView entry and parses each Data entry's MetaItemId and
        /// its properties' MetaItemPropertyId strings with int.Parse. For example, Data
        /// [{MetaItemId "12", Properties ["5","6"]}] gives meta ids [12] and property ids [5, 6]. A
        /// missing or empty definition still returns true, with both lists empty.
        /// </summary>
        private bool PerceiveViewDefination(ViewDto view)
        {
            try
            {
                if (view != null && !string.IsNullOrEmpty(view.Definiton))
                {
                    ViewDefinationDto viewDefinationDto = this.GetDtoObject<ViewDefinationDto>(view.Definiton);

                    if (viewDefinationDto.DefinationView != null && viewDefinationDto.DefinationView.Count > 0)
                    {
                        var defViewData = viewDefinationDto.DefinationView.FirstOrDefault().Data;
                        if (defViewData != null && defViewData.Count > 0)
                        {
                            this.viewMetaItemIds.AddRange(
                                defViewData.Select(s => int.Parse(s.MetaItemId)).ToList());

                            this.viewMetaItemPropertyIds.AddRange(defViewData.SelectMany(p => p.Properties.Select(c => int.Parse(c.MetaItemPropertyId))).ToList());
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Id and ItemId both take the item id. Group is 0 for the start point even if it has a
        /// parent, and the parent id for every other node.
        /// </summary>
        private NodeDto PrepareNode(ItemDto item, bool isStartPoint = false)
        {
            NodeDto node = new NodeDto();

            node.Id = item.Id;
            node.MetaItemId = item.MetaItemId;
            node.ItemId = item.Id;
            node.Group = isStartPoint ? 0 : (int)item.ParentId;
            node.NodeDetail.Text = item.Name;
            node.NodeDetail.Color = item.Color;
            node.NodeDetail.BorderColor = item.BorderColor;
            // A missing shape and a shape without an id both map to 0.
            node.NodeDetail.ShapeId = item.Shape == null || item.Shape.Id.HasValue == false ? 0 : item.Shape.Id.Value;
            // Passes the shared viewMetaItemPropertyIds, so only properties the view lists are
            // attached to the node.
            node.PropertyIds = this.itemPropertyAction.GetItemProeprtyIds(item.Id, this.viewMetaItemPropertyIds);

            return node;
        }

        /// <summary>
        /// Sets 400 up front, so both rejection paths return it. An id of zero or below is rejected
        /// before any lookup, and an unknown id gets the record-not-found message formatted with
        /// "Views". On success the status is cleared to null so Get can set 200.
        /// </summary>
        private bool ValidateRequest(ViewDataRequest request, ViewDataResponse response)
        {
            response.StatusCode = "400";

            if (request.Id <= 0)
            {
                response.StatusMessage = Resource.InvalidRequestMessage;
                return false;
            }

            if (!this.viewAction.IsViewExists(request.Id))
            {
                response.StatusMessage = String.Format(Resource.RecordNotFound, "Views");
                return false;
            }

            response.StatusCode = null;
            return true;
        }
    }
}
