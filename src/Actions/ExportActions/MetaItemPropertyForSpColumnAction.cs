/*
 * Builds and edits the column list for an item's content type. Get combines three kinds of column
 * into one list of column DTOs: a metaitem's properties, items of the SV Custom Columns type, and
 * metaitems flagged as columns. Each Post overload records column mappings as item-service
 * relations whose ServiceId is a content type column management item. Get first finds that
 * management item through WebMethodGroup relations (FindContentTypeMgmt), then reads the parent
 * type from the relation's properties and the export logs for the parent and the item. It calls
 * the first Post overload to create any mapping that the logs or the parent imply but the item
 * lacks. Column order comes from sequences stored in each relation's PropertyJSON; the two
 * sequence Post overloads write them and AppendAndGetPropertyJson merges them field by field.
 */
namespace TestSyncLibrary.Actions.ExportActions
{
    using global::ExportActions;
    using TestSyncLibrary.Actions.CommonActions;
    using TestSyncLibrary.Actions.Common;
    using TestSyncLibrary.Actions.ItemActions;
    using TestSyncLibrary.Actions.ItemRelationPropertyActions;
    using TestSyncLibrary.Actions.MetaItemActions;
    using TestSyncLibrary.Actions.MetaItemPropertyActions;
    using TestSyncLibrary.Common;
    using TestSyncLibrary.Common.Dto;
    using TestSyncLibrary.Common.Enums;
    using TestSyncLibrary.DapperExtensions;
    using TestSyncLibrary.DapperExtensions.Interfaces;
    using TestSyncLibrary.Repository;
    using TestSyncLibrary.Repository.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Each public method wraps its work in a try block and reports failure through StatusCode and
    /// StatusMessage on the returned response instead of throwing. Get calls the first Post
    /// overload internally, so one Get can both read and write item-service relations.
    /// </summary>
    public class MetaItemPropertyForSpColumnAction : AbstractAction
    {
        #region Private Accessors
        /// <summary>
        /// Only InitializeRepositories assigns these fields. When the tenant context is null they
        /// all stay null, and the first repository call of any public method then throws inside its
        /// try block and comes back as a 500 response.
        /// </summary>
        private MetaItemRepository _metaItemRepository;
        private ItemRelationRepository _itemRelationRepository;
        private MetaItemPropertyAction metaItemPropertyAction;
        private ItemRelationPropertyAction itemRelationPropertyAction;
        private AppExportLogRepository _appExportLogRepository;
        public ItemServiceRelationRepository _itemServiceRelationRepository;
        private ItemAction itemAction;
        private CultureDataRepository _cultureDataRepository;
        private MetaItemTypeRepository _metaItemTypeRepository;
        private MetaItemPropertyRepository _metaItemPropertyRepository;
        private PropertyCategorySequenceRepository _propertyCategorySequenceRepository;
        private ItemRepository _itemRepository;
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
        private ItemMetaitemRelationPropertyRepository _itemMetaitemRelationPropertyRepository;
        private WordRepository _wordRepository;
        private MetaItemAction metaItemAction;
        #endregion

        #region Constructors

        /// <summary>
        /// InitializeRepositories reads the TenantDbContext and MongoDatabase members, so it must
        /// run after the base constructor; its bool result is not checked here.
        /// </summary>
        public MetaItemPropertyForSpColumnAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase)
            : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Returns one of four results: 200 with the column list for request.ItemId; 400 from
        /// ValidateRequest when the metaitem id is not positive or unknown; 500 with
        /// ItemNotConfiguredForColumns when no content type management pair is found; or 500 with
        /// the exception text. Along the way it may create or update relations through Post and may
        /// save new PropertyCategorySequence rows, so it is not read-only.
        /// </summary>
        public MetaItemPropertiesForSPColumnResponse Get(MetaItemPropertyListForSPColumnRequest request)
        {
            var response = new MetaItemPropertiesForSPColumnResponse();
            try
            {
               
                // On failure ValidateRequest leaves StatusCode at 400 with a message. On success
                // it clears StatusCode to null, so the branches below set their own status.
                if (ValidateRequest(request, response))
                {
                    // Properties are read from the id VerifyAndGetMetaItemId returns, which may
                    // differ from request.Id; ValidateRequest has already confirmed that
                    // request.Id exists.
                    int metaItemId = VerifyAndGetMetaItemId(request.Id);
                    // Three id lists drive the per-property flags below: properties exported for
                    // the parent type (cExportLogEntries), properties exported with this item as
                    // parent (metaItemPropertyListForItem), and properties this item already has a
                    // mapping for (updatesColumnForItemRelations).
                    var cExportLogEntries = new List<int>();
                    var metaItemPropertyListForItem = new List<int>();
                    var updatesColumnForItemRelations = new List<int>();
                    List<ItemServiceRelation> inheritedMetaItemProperties = new List<ItemServiceRelation>();
                    int contentTypeColumnMgmtId = 0;
                    ItemRelation contentTypeManagementRelation = null;
                    // The returned content type management id is discarded; only the column
                    // management id and the relation are used. An exception inside
                    // FindContentTypeMgmt leaves the id at 0, so that case also ends in the 500
                    // branch below.
                    FindContentTypeMgmt(request.ItemId, out contentTypeColumnMgmtId, out contentTypeManagementRelation);
                    // parentType stays empty and parentItemId stays 0 when no parenttype property
                    // or export log row exists; the later parent lookups then run with item id 0.
                    string parentType = string.Empty;
                    int parentItemId = 0;
                    // Both the management relation and a positive column management id are
                    // required; everything up to the final sort happens only inside this branch.
                    if (contentTypeManagementRelation != null && contentTypeColumnMgmtId > 0)
                    {
                        // Reads the properties attached to the content type management relation.
                        // The loop below uses only the first one named parenttype, compared
                        // case-insensitively, and then stops.
                        var itemRelProps = itemRelationPropertyAction.Get(new ItemRelationPropertyListRequest
                        {
                            Id = contentTypeManagementRelation.Id,
                            IsItemRelation = false
                        }).ItemRelationProperties;

                        foreach (var data in itemRelProps)
                        {
                            if (data != null)
                            {
                                if (string.Compare(data.ItemMetaItemProperty.Name, "parenttype", true) == 0)
                                {
                                    // The parent type name comes from the first value item, else
                                    // from the property's first default object item, else it is
                                    // empty. An empty name stops the scan without reading any
                                    // export log.
                                    parentType = data.PropertyValueItems.Count > 0 ? data.PropertyValueItems[0].Name : (data.ItemMetaItemProperty.DefaultObjectItems.Count > 0 ? data.ItemMetaItemProperty.DefaultObjectItems[0].Name : string.Empty);
                                    if (string.IsNullOrEmpty(parentType))
                                        break;
                                    // The export log rows for the parent type give the property
                                    // ids exported for the parent. The first row's ItemIdParent
                                    // becomes parentItemId (0 when there are no rows); that item's
                                    // mappings and category rows then stand in for the parent's.
                                    var cExportLogRow = _appExportLogRepository.GetMetaItemPropertyExportLog(parentType).ToList();
                                    cExportLogEntries = cExportLogRow.Select(obj => obj.MetaitemPropertyId.Value).ToList();
                                    parentItemId = cExportLogRow.Select(obj => obj.ItemIdParent).FirstOrDefault();
                                    break;
                                }
                            }
                        }
                        // Export log rows whose parent is this item list the properties already
                        // exported for it.
                        metaItemPropertyListForItem = _appExportLogRepository.GetMetaItemPropertyExportLogByParenId(request.ItemId).Select(obj => obj.MetaitemPropertyId.Value).ToList();
                        // These are the mappings this item already has under its column management
                        // item. Their property JSON supplies the per-column flags and own
                        // sequence, and their ids mark properties that must not be posted again.
                        inheritedMetaItemProperties = _itemServiceRelationRepository.GetItemServiceRelationByItemIdAndServiceIdWithMIProp(request.ItemId, contentTypeColumnMgmtId).ToList();
                        updatesColumnForItemRelations.AddRange(inheritedMetaItemProperties.Select(obj => obj.MetaItemPropertyId.Value).ToList());
                        var metaItemProperties = metaItemPropertyAction.GetMetaItemProperties(metaItemId);
                        var mipropertyToSharePointColumns = new List<MIPropertyToSharePointColumnDto>();
                        // MapMetaItemProperties turns the raw properties into the entries looped
                        // over below, receiving the request's IgnoreIsInUseCheck and
                        // IncludeCategoryName options.
                        var mapedMetaItemProperties = metaItemPropertyAction.MapMetaItemProperties(metaItemProperties, request.IgnoreIsInUseCheck, request.IncludeCategoryName, metaItemId);
                        List<PropertyCategorySequence> categorySequence = new List<PropertyCategorySequence>();
                        var categoryOnCTM = true;
                        // mipLits holds every category sequence row for the metaitem, whatever the
                        // item. categorySequence holds the rows for this item, or for the parent
                        // item when this item has none; categoryOnCTM records which, so new rows
                        // are saved under the same item.
                        var mipLits = _propertyCategorySequenceRepository.GetPropertyByMetaItemId(metaItemId).ToList();
                        categorySequence = _propertyCategorySequenceRepository.GetPropertyByMetaItemIdAndItemId(metaItemId, request.ItemId).ToList();
                        // With no rows for this item, the parent item's rows are used and any new
                        // category rows below are saved under parentItemId.
                        if (categorySequence.Count == 0)
                        {
                            categorySequence = _propertyCategorySequenceRepository.GetPropertyByMetaItemIdAndItemId(metaItemId, parentItemId).ToList();
                            categoryOnCTM = false;
                        }
                        // Categories of the metaitem that have no row in categorySequence are
                        // appended after the highest existing sequence and saved. Example: rows
                        // exist for categories 3 and 8 with sequences 1 and 2, and mipLits also
                        // lists categories 5 and 9; then 5 gets 3 and 9 gets 4.
                        var propertyCategorySequences = mipLits.Where(m => !categorySequence.Any(c => (c.CategoryId == m.CategoryId))).ToList();
                        if ((propertyCategorySequences != null) && (propertyCategorySequences.Count > 0))
                        {
                            // With no existing rows the first appended category gets sequence 1.
                            var sequecne = (categorySequence.Count > 0 ? (categorySequence.Max(obj => obj.Sequence)) + 1 : 1);

                            foreach (var mipCategory in propertyCategorySequences)
                            {
                                var psCategory = new PropertyCategorySequence() { ItemId = (categoryOnCTM ? request.ItemId : parentItemId), Sequence = sequecne, CategoryId = mipCategory.CategoryId, MetaItemId = mipCategory.MetaItemId };
                                // Each new row is also added to the in-memory list, so the
                                // CategorySequence lookups below see it without reading again.
                                categorySequence.Add(psCategory);
                                _propertyCategorySequenceRepository.Add(psCategory);
                                sequecne++;
                            }
                        }

                        var columnSequeneces = new List<ColumnSeqeunce>();
                        // The culture-specific property type list maps each property's ValueType
                        // (matched on DataValue) to the DataKey reported as the column Type. When
                        // the list is null, the raw ValueType is used.
                        var buildInProperties = metaItemPropertyAction.Get(new MetaItemPropertyTypesRequest() { Culture = request.Culture });
                        // The parent item's mappings under the same column management item supply
                        // ParentCTSequence, which is used when no column in a category has its own
                        // sequence.
                        var ctmItemRelations = _itemServiceRelationRepository.GetItemServiceRelationByItemIdAndServiceIdWithMIProp(parentItemId, contentTypeColumnMgmtId).ToList();

                        // One DTO and one ColumnSeqeunce entry per mapped built-in property.
                        // Sequence is left at 0 here and filled in by the grouping pass after all
                        // kinds of column are collected.
                        foreach (var metaItemProperty in mapedMetaItemProperties)
                        {
                            // ColumnOnlyForContentType is true when the property appears in any of
                            // the three id lists: exported for the parent type, exported for this
                            // item, or already mapped.
                            var columnOnlyForCT = (cExportLogEntries.Contains(metaItemProperty.Id) || metaItemPropertyListForItem.Contains(metaItemProperty.Id) || updatesColumnForItemRelations.Contains(metaItemProperty.Id));
                            var updatesColumnForItemRelation = inheritedMetaItemProperties.Where(obj => obj.MetaItemPropertyId == metaItemProperty.Id).FirstOrDefault();
                            var ctmItemRelation = ctmItemRelations.Where(obj => obj.MetaItemPropertyId == metaItemProperty.Id).FirstOrDefault();
                            // Flags come from the first entry of the item's own mapping JSON; when
                            // there is no mapping or no JSON, a fresh PropertyJsonDto supplies the
                            // defaults.
                            var propertyJsonObj = updatesColumnForItemRelation != null && updatesColumnForItemRelation.PropertyJSON != null ? GetDtoListObject<PropertyJsonDto>(updatesColumnForItemRelation.PropertyJSON).FirstOrDefault() : new PropertyJsonDto();
                            var columnSequeneceObj = new ColumnSeqeunce();
                            columnSequeneceObj.Id = metaItemProperty.Id;
                            // OwnCTSequence and ParentCTSequence are 0 when the matching mapping
                            // is absent, and the grouping pass reads 0 as no stored sequence.
                            columnSequeneceObj.OwnCTSequence = updatesColumnForItemRelation != null ? GetDtoListObject<PropertyJsonDto>(updatesColumnForItemRelation.PropertyJSON).Select(w => w.Sequence).FirstOrDefault() : 0;
                            columnSequeneceObj.ParentCTSequence = ctmItemRelation != null ? GetDtoListObject<PropertyJsonDto>(ctmItemRelation.PropertyJSON).Select(w => w.Sequence).FirstOrDefault() : 0;
                            columnSequeneceObj.MetaItemSequence = metaItemProperty.Sequence;
                            // A null category is recorded as 0, which the grouping pass treats as
                            // uncategorised and matches by Id alone.
                            columnSequeneceObj.CategoryId = (metaItemProperty.CategoryId == null ? 0 : metaItemProperty.CategoryId.Value);

                            columnSequeneces.Add(columnSequeneceObj);

                            // CategorySequence is the sequence of this property's category row in
                            // categorySequence. It is 0 when the property has no category or no
                            // row matches.
                            var miPropertyToSharePointColumn = new MIPropertyToSharePointColumnDto
                            {                               
                                Id = metaItemProperty.Id,
                                Name = metaItemProperty.Name,
                                Sequence = 0,
                                IsPropertyInUse = metaItemProperty.IsPropertyInUse,
                                CategoryMetaItemId = metaItemProperty.CategoryMetaItemId,
                                CategoryId = metaItemProperty.CategoryId,
                                CategoryName = metaItemProperty.CategoryName,
                                ColumnInheritedFromParent = cExportLogEntries.Contains(metaItemProperty.Id),
                                ColumnOnlyForContentType = columnOnlyForCT,
                                CTColumnMgmtId = contentTypeColumnMgmtId,
                                Type = buildInProperties.MetaItemPropertyTypes != null ? buildInProperties.MetaItemPropertyTypes.Where(o => o.DataValue == metaItemProperty.ValueType).Select(o => o.DataKey).FirstOrDefault() : metaItemProperty.ValueType,
                                IsCustomColumn = false,
                                IsExported = metaItemPropertyListForItem.Contains(metaItemProperty.Id),
                                IsHiddenColumn = propertyJsonObj.IsHiddenColumn,
                                EditFormDisableColumn = propertyJsonObj.EditFormDisableColumn,
                                CategorySequence =  (((categorySequence.Count > 0) && (metaItemProperty.CategoryId != null) && categorySequence.Any(obj => obj.CategoryId == metaItemProperty.CategoryId.Value)) ? categorySequence.Where(obj => obj.CategoryId == metaItemProperty.CategoryId.Value).FirstOrDefault().Sequence : 0),
                                IsRequiredColumn = propertyJsonObj.IsRequiredColumn,
                                IsInheritedColumn = updatesColumnForItemRelation != null ? updatesColumnForItemRelation.IsInheritedColumn : false,
                                VisibleOnNewForm = propertyJsonObj.VisibleOnNewForm,
                            };

                            mipropertyToSharePointColumns.Add(miPropertyToSharePointColumn);

                            // Exported for this item but not yet mapped, so Post creates a mapping
                            // marked as exported. The DTO above was built before this call, so the
                            // new mapping's flags show only on a later Get.
                            if (metaItemPropertyListForItem.Contains(metaItemProperty.Id) && !updatesColumnForItemRelations.Contains(metaItemProperty.Id))
                            {
                                Post(new SPColumnPostRequest
                                {
                                    Id = metaItemProperty.Id,
                                    ItemId = request.ItemId,
                                    IsColumnExported = true,
                                    CTColumnMgmtId = contentTypeColumnMgmtId,
                                    IsHiddenColumn = false,
                                });

                            }
                            // Exported only for the parent type and not mapped for this item, so
                            // Post creates a mapping not marked as exported. The three-way
                            // condition keeps this from firing together with the previous Post.
                            if (cExportLogEntries.Contains(metaItemProperty.Id) && !metaItemPropertyListForItem.Contains(metaItemProperty.Id) && !updatesColumnForItemRelations.Contains(metaItemProperty.Id))
                            {
                                Post(new SPColumnPostRequest
                                {
                                    Id = metaItemProperty.Id,
                                    ItemId = request.ItemId,
                                    IsColumnExported = false,
                                    CTColumnMgmtId = contentTypeColumnMgmtId,
                                    IsHiddenColumn = false,
                                });
                            }

                        }

                        // Parent mappings for inherited documents are read once and used twice:
                        // entries with a MetaItemPropertyId here, and entries with a RelatedItemId
                        // after the custom columns.
                        var inheritedWebProperties = _itemServiceRelationRepository.GetColumnISRForInheritedDocuments(parentItemId, contentTypeColumnMgmtId).ToList();
                        foreach (var inheritedColumn in inheritedWebProperties.Where(obj => obj.MetaItemPropertyId.HasValue))
                        {
                            // Only parent-inherited properties this item has not mapped yet are
                            // posted. Checked = true matters: where a mapping already exists on a
                            // content type, Post skips its removal branch and reaches the
                            // IsInheritedColumn branch, which sets IsInheritedColumn to true.
                            if (inheritedColumn.MetaItemPropertyId.HasValue && !updatesColumnForItemRelations.Contains(inheritedColumn.MetaItemPropertyId.Value))
                            {
                                Post(new SPColumnPostRequest
                                {
                                    Id = inheritedColumn.MetaItemPropertyId.Value,
                                    ItemId = request.ItemId,
                                    IsColumnExported = false,
                                    CTColumnMgmtId = contentTypeColumnMgmtId,
                                    IsCustomColumn = false,
                                    IsInheritedColumn = true,
                                    Checked = true,
                                });
                            }
                        }
                        
                        // Custom columns with no known category go one place after the highest
                        // category sequence seen so far. With no built-in properties mapped they
                        // start at 1.
                        var categoryId = mipropertyToSharePointColumns.Select(obj => obj.CategorySequence).DefaultIfEmpty(0).Max()+1;
                        // buildInprops will hold the custom column item ids exported for the
                        // parent type; it stays empty when parentType is empty.
                        var buildInprops = new List<int>();
                        // ctmpTypes are this item's mappings under the column management item with
                        // no parent item service; custom columns are matched against them by
                        // RelatedItemId.
                        var ctmpTypes = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(contentTypeColumnMgmtId, null, request.ItemId).ToList();
                        // Every item of the type named SV Custom Columns becomes a custom column
                        // in the result, mapped or not.
                        var metaItems = this.itemAction.Get(new ItemsByMetaItemTypeNameRequest { Name = "SV Custom Columns" }).Items;
                        // The default category name for custom columns is the label of that type's
                        // word in request.Culture, trimmed. When the type or its label is absent,
                        // the literal type name is used instead.
                        var metaItemType = _metaItemTypeRepository.GetMetaItemTypeByName(new List<string> { "SV Custom Columns" }).FirstOrDefault();
                        var cData = new CultureData();
                        if (metaItemType != null)
                        {
                            cData = _cultureDataRepository.GetCultureDataByWordId(metaItemType.WordId, request.Culture);
                        }
                        if (!string.IsNullOrEmpty(parentType))
                            buildInprops = _appExportLogRepository.GetCustomColumnExportLogForParent(parentType, contentTypeColumnMgmtId).Select(obj => obj.ItemIdChild.Value).ToList();
                        // The parent item's mappings give custom columns their ParentCTSequence
                        // and a fallback category.
                        var buildInctmpTypes = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(contentTypeColumnMgmtId, null, parentItemId).ToList();
                        foreach (var item in metaItems)
                        {
                            var propertyJsonObj = ctmpTypes.Where(obj => obj.RelatedItemId == item.Id).FirstOrDefault();
                            var builtInPropObj = buildInctmpTypes.Where(obj => obj.RelatedItemId == item.Id).FirstOrDefault();
                            // isCustomColumn becomes ColumnOnlyForContentType: true when the
                            // column was exported for the parent type or is mapped for this item.
                            var isCustomColumn = (buildInprops.Contains(item.Id) || ctmpTypes.Where(obj => obj.RelatedItemId == item.Id).Any());
                            var propertyJson = propertyJsonObj != null && propertyJsonObj.PropertyJSON != null ? GetDtoListObject<PropertyJsonDto>(propertyJsonObj.PropertyJSON).FirstOrDefault() : new PropertyJsonDto();
                            var category = (cData != null && cData.Label != null) ? cData.Label.Trim() : "SV Custom Columns";
                           
                            var categoryIdFromService = -1;
                            // Category resolution starts at -1 when the item has no mapping for
                            // this column, and otherwise takes the CategoryId from its JSON. A
                            // stored 0 is replaced by the parent mapping's category, or by -1
                            // without a parent mapping. Example: own CategoryId 0 and parent
                            // CategoryId 14 give 14, and the item's mapping is updated to 14.
                            categoryIdFromService = propertyJsonObj != null ? GetDtoListObject<PropertyJsonDto>(propertyJsonObj.PropertyJSON).Select(w => w.CategoryId).FirstOrDefault() : -1;
                            if (categoryIdFromService == 0)
                            {
                                categoryIdFromService = builtInPropObj != null ? GetDtoListObject<PropertyJsonDto>(builtInPropObj.PropertyJSON).Select(w => w.CategoryId).FirstOrDefault() : -1;
                                if (categoryIdFromService > 0 && propertyJsonObj != null)
                                {
                                    // AppendAndGetPropertyJson with every selector false and
                                    // sequence 0 leaves the stored Sequence and all flags as they
                                    // are and only sets CategoryId.
                                    propertyJsonObj.PropertyJSON = AppendAndGetPropertyJson(propertyJsonObj.PropertyJSON, false, false, false, 0, categoryIdFromService); ;
                                    _itemServiceRelationRepository.Update(propertyJsonObj);
                                }
                            }
                            

                            // A positive category id names an item whose Name replaces the default
                            // category label; if no such item exists, the label stays.
                            if (categoryIdFromService > 0)
                            {
                                var catItem = _itemRepository.GetById(categoryIdFromService);
                                if (catItem != null)
                                {
                                    category = catItem.Name;
                                }
                            }
                            var columnSequeneceObj = new ColumnSeqeunce();
                            columnSequeneceObj.Id = item.Id;
                            // The own sequence comes from the item's mapping and the parent
                            // sequence from the parent's mapping; each is 0 when its mapping is
                            // absent.
                            columnSequeneceObj.OwnCTSequence = propertyJsonObj != null ? GetDtoListObject<PropertyJsonDto>(propertyJsonObj.PropertyJSON).Select(w => w.Sequence).FirstOrDefault() : 0;
                            columnSequeneceObj.ParentCTSequence = builtInPropObj != null ? GetDtoListObject<PropertyJsonDto>(builtInPropObj.PropertyJSON).Select(w => w.Sequence).FirstOrDefault() : 0;
                            columnSequeneceObj.CategoryId = categoryIdFromService;
                            columnSequeneces.Add(columnSequeneceObj);
                            // Custom column DTOs always report IsPropertyInUse and IsCustomColumn
                            // as true, and IsExported comes from the item's first mapping for this
                            // column (false without one). CategorySequence uses the row for the
                            // resolved category, or else categoryId, one past the highest built-in
                            // CategorySequence.
                            var miPropertyToSharePointColumn = new MIPropertyToSharePointColumnDto
                            {
                                Id = item.Id,
                                Name = item.Name,
                                Sequence = 0,
                                IsPropertyInUse = true,
                                CategoryId = categoryIdFromService,
                                CategoryName = category,
                                ColumnInheritedFromParent = buildInprops.Contains(item.Id),
                                ColumnOnlyForContentType = isCustomColumn,
                                Type = item.SignificantName,
                                IsCustomColumn = true,
                                IsExported = ctmpTypes.Any(obj => obj.RelatedItemId == item.Id) ? ctmpTypes.Where(obj => obj.RelatedItemId == item.Id).FirstOrDefault().IsExported : false,
                                IsHiddenColumn = propertyJson.IsHiddenColumn,
                                EditFormDisableColumn = propertyJson.EditFormDisableColumn,
                                CategorySequence = (((categorySequence.Count > 0) && (categoryIdFromService > 0) && categorySequence.Any(obj => obj.CategoryId == categoryIdFromService)) ? categorySequence.Where(obj => obj.CategoryId == categoryIdFromService).FirstOrDefault().Sequence : categoryId),
                                IsRequiredColumn = propertyJson.IsRequiredColumn,
                                IsInheritedColumn = propertyJsonObj != null ? propertyJsonObj.IsInheritedColumn : false,
                                VisibleOnNewForm = propertyJson.VisibleOnNewForm,
                            };

                            mipropertyToSharePointColumns.Add(miPropertyToSharePointColumn);

                            // Exported for the parent type but not mapped for this item, so a
                            // custom column mapping is created that is not marked as exported.
                            if (buildInprops.Contains(item.Id) && !ctmpTypes.Any(obj => obj.RelatedItemId == item.Id))
                            {
                                Post(new SPColumnPostRequest
                                {
                                    Id = item.Id,
                                    ItemId = request.ItemId,
                                    IsColumnExported = false,
                                    CTColumnMgmtId = contentTypeColumnMgmtId,
                                    IsHiddenColumn = false,
                                    IsCustomColumn = true,
                                });
                            }
                        }

                        //Add Webmethod properties as custom columns
                       var wmColumnMetaItem = _metaItemRepository.GetMetaItemByName("WebMethodGroup",24,1, request.OrgId);
                       // When no WebMethodGroup metaitem is found for request.OrgId, metaitem
                       // columns are skipped and only an info line is logged.
                       int wmColumnMetaItemId = wmColumnMetaItem != null ? wmColumnMetaItem.Id : 0;
                        if(wmColumnMetaItemId > 0)
                        {
                            var ctmItems = new List<ItemMetaitemRelation>();
                            // Collects the metaitem relations of every item named ContentType
                            // Column Management under the WebMethodGroup metaitem; each relation's
                            // MetaitemId is a candidate column.
                            foreach (var wmColumnCtmItem in _itemRepository.GetItemByNameAndMetaItemId("ContentType Column Management", wmColumnMetaItemId).ToList())
                            {
                                ctmItems.AddRange(_itemMetaitemRelationRepository.GetRelationsByItemId(wmColumnCtmItem.Id).ToList());
                            }

                            foreach(var ctmItem in ctmItems)
                            {
                                // A relation property turns the related metaitem into a column
                                // only when it is named MetaItemAsColumn and its Value-purpose
                                // word reads true, both compared case-insensitively. Without that
                                // word the flag stays empty and the metaitem is skipped.
                                foreach (var ctmItemProperty in _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationId(ctmItem.Id))
                                {
                                    var ctmItemPropertyOfMetaitem = _itemMetaitemRelationPropertyRepository.GetPropertiesByRelationIdWithWord(ctmItemProperty.Id, ctmItem.MetaitemId.Value).FirstOrDefault();
                                    if (ctmItemPropertyOfMetaitem != null && string.Compare(ctmItemPropertyOfMetaitem.Name, "MetaItemAsColumn", true) == 0)
                                    {
                                        var ctmItemPropertyMeta = ctmItemPropertyOfMetaitem.Words.Where(obj => obj.WordPurpose == (int)WordPurpose.Value).FirstOrDefault();
                                        string ctmItemPropertyExportFlag = string.Empty;
                                        if (ctmItemPropertyMeta != null)
                                        {
                                            ctmItemPropertyExportFlag = _wordRepository.GetById(ctmItemPropertyMeta.WordId.Value).Value;
                                        }
                                        if (!string.IsNullOrEmpty(ctmItemPropertyExportFlag) && (string.Compare(ctmItemPropertyExportFlag, "true", true) == 0))
                                        {
                                            // The metaitem id takes the place an item id has for
                                            // custom columns: mappings are matched on
                                            // RelatedItemId, and the id is posted with
                                            // IsCustomColumn set.
                                            int? metaItemColumnId = ctmItem.MetaitemId.Value;
                                            var metaItemColumn = metaItemAction.Get(new MetaItemRequest { Id = metaItemColumnId.Value }).MetaItem;
                                            // buildInprops and buildInctmpTypes are read again,
                                            // with the same arguments as before the custom column
                                            // loop, once for each matching property.
                                            buildInprops = new List<int>();
                                            if (!string.IsNullOrEmpty(parentType))
                                                buildInprops = _appExportLogRepository.GetCustomColumnExportLogForParent(parentType , contentTypeColumnMgmtId).Select(obj => obj.ItemIdChild.Value).ToList();
                                            buildInctmpTypes = _itemServiceRelationRepository.GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(contentTypeColumnMgmtId, null, parentItemId).ToList();
                                            var propertyJsonObj = ctmpTypes.Where(obj => obj.RelatedItemId == metaItemColumnId).FirstOrDefault();
                                            var builtInPropObj = buildInctmpTypes.Where(obj => obj.RelatedItemId == metaItemColumnId).FirstOrDefault();
                                            var isCustomColumn = (buildInprops.Contains(metaItemColumnId.Value) || ctmpTypes.Where(obj => obj.RelatedItemId == metaItemColumnId).Any());
                                            var propertyJson = propertyJsonObj != null && propertyJsonObj.PropertyJSON != null ? GetDtoListObject<PropertyJsonDto>(propertyJsonObj.PropertyJSON).FirstOrDefault() : new PropertyJsonDto();
                                            var category = (cData != null && cData.Label != null) ? cData.Label.Trim() : "SV Custom Columns";
                                            // Category and sequence are resolved exactly as for SV
                                            // Custom Columns items, including writing a parent
                                            // category back into the item's mapping.
                                            var categoryIdFromService = -1;
                                            categoryIdFromService = propertyJsonObj != null ? GetDtoListObject<PropertyJsonDto>(propertyJsonObj.PropertyJSON).Select(w => w.CategoryId).FirstOrDefault() : -1;
                                            if (categoryIdFromService == 0)
                                            {
                                                categoryIdFromService = builtInPropObj != null ? GetDtoListObject<PropertyJsonDto>(builtInPropObj.PropertyJSON).Select(w => w.CategoryId).FirstOrDefault() : -1;
                                                if (categoryIdFromService > 0 && propertyJsonObj != null)
                                                {
                                                    propertyJsonObj.PropertyJSON = AppendAndGetPropertyJson(propertyJsonObj.PropertyJSON, false, false, false, 0, categoryIdFromService); ;
                                                    _itemServiceRelationRepository.Update(propertyJsonObj);
                                                }
                                            }
                                            if (categoryIdFromService > 0)
                                            {
                                                var catItem = _itemRepository.GetById(categoryIdFromService);
                                                if (catItem != null)
                                                {
                                                    category = catItem.Name;
                                                }
                                            }
                                            var columnSequeneceObj = new ColumnSeqeunce();
                                            columnSequeneceObj.Id = metaItemColumnId.Value;
                                            columnSequeneceObj.OwnCTSequence = propertyJsonObj != null ? GetDtoListObject<PropertyJsonDto>(propertyJsonObj.PropertyJSON).Select(w => w.Sequence).FirstOrDefault() : 0;
                                            columnSequeneceObj.ParentCTSequence = builtInPropObj != null ? GetDtoListObject<PropertyJsonDto>(builtInPropObj.PropertyJSON).Select(w => w.Sequence).FirstOrDefault() : 0;
                                            columnSequeneceObj.CategoryId = categoryIdFromService;
                                            columnSequeneces.Add(columnSequeneceObj);
                                            // Besides the custom column fields, this DTO sets
                                            // IsMetaItem and carries UseRelatedItemForColumn from
                                            // the item's mapping JSON.
                                            var miPropertyToSharePointColumn = new MIPropertyToSharePointColumnDto
                                            {
                                                Id = metaItemColumnId.Value,
                                                Name = metaItemColumn.Name,
                                                Sequence = 0,
                                                IsPropertyInUse = true,
                                                CategoryId = categoryIdFromService,
                                                CategoryName = category,
                                                ColumnInheritedFromParent = buildInprops.Contains(metaItemColumnId.Value),
                                                ColumnOnlyForContentType = isCustomColumn,
                                                Type = metaItemColumn.SignificantName,
                                                IsCustomColumn = true,
                                                IsExported = ctmpTypes.Any(obj => obj.RelatedItemId == metaItemColumnId) ? ctmpTypes.Where(obj => obj.RelatedItemId == metaItemColumnId).FirstOrDefault().IsExported : false,
                                                IsHiddenColumn = propertyJson.IsHiddenColumn,
                                                EditFormDisableColumn = propertyJson.EditFormDisableColumn,
                                                CategorySequence = (((categorySequence.Count > 0) && (categoryIdFromService > 0) && categorySequence.Any(obj => obj.CategoryId == categoryIdFromService)) ? categorySequence.Where(obj => obj.CategoryId == categoryIdFromService).FirstOrDefault().Sequence : categoryId),
                                                IsRequiredColumn = propertyJson.IsRequiredColumn,
                                                IsInheritedColumn = propertyJsonObj != null ? propertyJsonObj.IsInheritedColumn : false,
                                                VisibleOnNewForm = propertyJson.VisibleOnNewForm,
                                                IsMetaItem = true,
                                                UseRelatedItemForColumn = propertyJson.UseRelatedItemForColumn,
                                            };
                                            mipropertyToSharePointColumns.Add(miPropertyToSharePointColumn);
                                           
                                            // A parent-exported metaitem column with no mapping of
                                            // its own for this item gets one created as a custom
                                            // column.
                                            if (buildInprops.Contains(metaItemColumnId.Value) && !ctmpTypes.Any(obj => obj.RelatedItemId == metaItemColumnId))
                                            {
                                                Post(new SPColumnPostRequest
                                                {
                                                    Id = metaItemColumnId.Value,
                                                    ItemId = request.ItemId,
                                                    IsColumnExported = false,
                                                    CTColumnMgmtId = contentTypeColumnMgmtId,
                                                    IsHiddenColumn = false,
                                                    IsCustomColumn = true
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Logged at Info level; Get still goes on and returns the other
                            // columns with status 200.
                            Logger.Info("MetaItem with name 'WebMethodGroup' NOT FOUND");
                        }

                        
                        // Inherited parent mappings that point to a related item are posted as
                        // inherited custom columns when this item has no mapping for that id.
                        // Checked = true keeps Post off its removal branch on content types where
                        // a mapping exists.
                        foreach (var inheritedColumn in inheritedWebProperties.Where(obj => obj.RelatedItemId.HasValue))
                        {
                            if (inheritedColumn.RelatedItemId != null && !ctmpTypes.Any(obj => obj.RelatedItemId == inheritedColumn.RelatedItemId))
                            {
                                Post(new SPColumnPostRequest
                                {
                                    Id = inheritedColumn.RelatedItemId.Value,
                                    ItemId = request.ItemId,
                                    IsColumnExported = false,
                                    CTColumnMgmtId = contentTypeColumnMgmtId,
                                    IsCustomColumn = true,
                                    IsInheritedColumn = true,
                                    Checked = true,
                                });
                            }
                        }
                        // Sequencing pass, with one group per CategoryId. Within a group, the
                        // first source with any positive value sets every column in the group: own
                        // content type sequence, then parent sequence, then metaitem sequence.
                        // Example: column A has own 2, and column B has own 0 and parent 5; A gets
                        // 2 and B gets 0.
                        var groupedColumnSequeneces = columnSequeneces.GroupBy(prod => prod.CategoryId).Select(grouping => grouping);
                        foreach (var colSeqGroup in groupedColumnSequeneces)
                        {
                                if (colSeqGroup.Any(q => q.OwnCTSequence > 0))
                                {
                                    foreach (var colSeq in colSeqGroup)
                                    {
                                        // Category 0 columns are found by Id alone and categorised
                                        // ones by CategoryId and Id together; columns with a
                                        // negative category are not updated in this branch.
                                        if (colSeq.CategoryId == 0)
                                        {
                                            var columnToEdit = mipropertyToSharePointColumns.Where(o => o.Id == colSeq.Id).FirstOrDefault();
                                            if (columnToEdit != null)
                                            {
                                                columnToEdit.Sequence = colSeq.OwnCTSequence;
                                            }
                                        }
                                        else if (colSeq.CategoryId > 0)
                                        {
                                            var columnToEdit = mipropertyToSharePointColumns.Where(o => (o.CategoryId == colSeq.CategoryId) && (o.Id == colSeq.Id)).FirstOrDefault();
                                            if (columnToEdit != null)
                                            {
                                                columnToEdit.Sequence = colSeq.OwnCTSequence;
                                            }
                                        }
                                    }
                                // Columns in a group that has own sequences take only those; the
                                // parent and metaitem sources are not consulted for that group.
                                continue;
                                }
                                // In this branch any non-zero category, including -1, is matched
                                // by CategoryId and Id together.
                                if (colSeqGroup.Any(q => q.ParentCTSequence > 0))
                                {
                                    foreach (var colSeq in colSeqGroup)
                                    {
                                        if (colSeq.CategoryId == 0)
                                        {
                                            var columnToEdit = mipropertyToSharePointColumns.Where(o => o.Id == colSeq.Id).FirstOrDefault();
                                            if (columnToEdit != null)
                                            {
                                                columnToEdit.Sequence = colSeq.ParentCTSequence;
                                            }
                                        }
                                        else
                                        {
                                            var columnToEdit = mipropertyToSharePointColumns.Where(o => (o.CategoryId == colSeq.CategoryId) && (o.Id == colSeq.Id)).FirstOrDefault();
                                            if (columnToEdit != null)
                                            {
                                                columnToEdit.Sequence = colSeq.ParentCTSequence;
                                            }
                                        }
                                    
                                    
                                    }
                                continue;
                                }
                                // Group -1 holds columns whose category could not be resolved;
                                // when they have no stored sequences they keep Sequence 0 instead
                                // of taking MetaItemSequence.
                                if(colSeqGroup.Key != -1)
                            {
                                    foreach (var colSeq in colSeqGroup)
                                    {
                                        if (colSeq.CategoryId == 0)
                                        {
                                            var prop = mipropertyToSharePointColumns.Where(o => o.Id == colSeq.Id).FirstOrDefault();
                                            if(prop != null)
                                            {
                                                prop.Sequence = colSeq.MetaItemSequence;
                                            }
                                        
                                        }else if ( colSeq.CategoryId > 0)
                                        {
                                            var prop = mipropertyToSharePointColumns.Where(o => (o.CategoryId == colSeq.CategoryId) && (o.Id == colSeq.Id)).FirstOrDefault();
                                            if (prop != null)
                                            {
                                                prop.Sequence = colSeq.MetaItemSequence;
                                            }
                                        }                                      
                                    }
                            }                                                     
                        }

                        // The list is returned sorted by CategoryName, then Name; Sequence and
                        // CategorySequence are returned as values and are not applied to this
                        // order.
                        response.MetaItemProperties = (from o in mipropertyToSharePointColumns
                                                               orderby o.CategoryName, o.Name
                                                               select o).ToList();
                        response.StatusCode = "200";
                    }
                    else
                    {
                        // Reached when no content type management relation or no column management
                        // id was found for the item.
                        response.StatusCode = "500";
                        response.StatusMessage = Resources.Resources.Resource.ItemNotConfiguredForColumns;
                    }
                    
                }
                // When validation failed, the response carries the 400 status and message that
                // ValidateRequest set.
                return response;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Creates or updates this item's mapping for one column under each relevant column
        /// management item. request.Id is a metaitem property id, or a related item id when
        /// IsCustomColumn is set. The response reflects the last column management item processed;
        /// if none is found, or no branch applies, no status is set here.
        /// </summary>
        public AbstractResponse Post(SPColumnPostRequest request)
        {
            AbstractResponse response = new AbstractResponse();
            try
            {
                List<int> contentTypeList = new List<int>();
                // With no column management id given, column management items are collected under
                // two parents, each found through WebMethodGroup relations in either direction:
                // the content type management item and the sitecollectie management item. When a
                // parent is not found its id stays 0, and only column management items with
                // ParentId 0 match.
                if (request.CTColumnMgmtId == 0)
                {
                    // When no WebMethodGroup metaitem exists, this line throws and the catch
                    // reports a 500.
                    var webMethodGroupMetaItem = _metaItemRepository.GetMetaItemByName("WebMethodGroup").FirstOrDefault();
                    List<ItemRelation> webMethodGroupRels = _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(new List<int> { request.ItemId }, new List<int> { webMethodGroupMetaItem.Id }).ToList();
                    int ctManagementId = 0;
                    //find contentype management
                    var contentTypeManagementRelation = webMethodGroupRels.Where(obj => obj.FromItemId == request.ItemId && obj.ToItem != null && string.Compare(obj.ToItem.Name, "contenttype management", true) == 0).FirstOrDefault();
                    if (contentTypeManagementRelation == null)
                    {
                        contentTypeManagementRelation = webMethodGroupRels.Where(obj => obj.ToItemId == request.ItemId && obj.FromItem != null && string.Compare(obj.FromItem.Name, "contenttype management", true) == 0).FirstOrDefault();
                        if (contentTypeManagementRelation != null)
                        {
                            ctManagementId = contentTypeManagementRelation.FromItemId;
                        }
                    }
                    else
                    {
                        ctManagementId = contentTypeManagementRelation.ToItemId;
                    }
                    foreach (var webMethodGroupRel in webMethodGroupRels)
                    {
                        if (webMethodGroupRel.FromItemId == request.ItemId && webMethodGroupRel.ToItem != null && string.Compare(webMethodGroupRel.ToItem.Name, "contenttype column management", true) == 0 && webMethodGroupRel.ToItem.ParentId == ctManagementId)
                        {
                            contentTypeList.Add(webMethodGroupRel.ToItemId);
                        }
                        else if (webMethodGroupRel.ToItemId == request.ItemId && webMethodGroupRel.FromItem != null && string.Compare(webMethodGroupRel.FromItem.Name, "contenttype column management", true) == 0 && webMethodGroupRel.FromItem.ParentId == ctManagementId)
                        {
                            contentTypeList.Add(webMethodGroupRel.FromItemId);
                        }
                    }

                    //find contentype management sitecollection
                    ctManagementId = 0;
                    contentTypeManagementRelation = webMethodGroupRels.Where(obj => obj.FromItemId == request.ItemId && obj.ToItem != null && string.Compare(obj.ToItem.Name, "contenttype management sitecollectie", true) == 0).FirstOrDefault();
                    if (contentTypeManagementRelation == null)
                    {
                        contentTypeManagementRelation = webMethodGroupRels.Where(obj => obj.ToItemId == request.ItemId && obj.FromItem != null && string.Compare(obj.FromItem.Name, "contenttype management sitecollectie", true) == 0).FirstOrDefault();
                        if (contentTypeManagementRelation != null)
                        {
                            ctManagementId = contentTypeManagementRelation.FromItemId;
                        }
                    }
                    else
                    {
                        ctManagementId = contentTypeManagementRelation.ToItemId;
                    }
                    foreach (var webMethodGroupRel in webMethodGroupRels)
                    {
                        if (webMethodGroupRel.FromItemId == request.ItemId && webMethodGroupRel.ToItem != null && string.Compare(webMethodGroupRel.ToItem.Name, "contenttype column management", true) == 0 && webMethodGroupRel.ToItem.ParentId == ctManagementId)
                        {
                            contentTypeList.Add(webMethodGroupRel.ToItemId);
                        }
                        else if (webMethodGroupRel.ToItemId == request.ItemId && webMethodGroupRel.FromItem != null && string.Compare(webMethodGroupRel.FromItem.Name, "contenttype column management", true) == 0 && webMethodGroupRel.FromItem.ParentId == ctManagementId)
                        {
                            contentTypeList.Add(webMethodGroupRel.FromItemId);
                        }
                    }
                }
                else
                {
                    // With an explicit id, that item comes first. Column management items under
                    // the sitecollectie management item are then added unless already listed.
                    contentTypeList.Add(request.CTColumnMgmtId);
                    //find contenttype column management
                    var webMethodGroupMetaItem = _metaItemRepository.GetMetaItemByName("WebMethodGroup").FirstOrDefault();
                    List<ItemRelation> webMethodGroupRels = _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(new List<int> { request.ItemId }, new List<int> { webMethodGroupMetaItem.Id }).ToList();
                    int ctManagementId = 0;
                    //find contentype management sitecollection
                    ctManagementId = 0;
                    var contentTypeManagementRelation = webMethodGroupRels.Where(obj => obj.FromItemId == request.ItemId && obj.ToItem != null && string.Compare(obj.ToItem.Name, "contenttype management sitecollectie", true) == 0).FirstOrDefault();
                    if (contentTypeManagementRelation == null)
                    {
                        contentTypeManagementRelation = webMethodGroupRels.Where(obj => obj.ToItemId == request.ItemId && obj.FromItem != null && string.Compare(obj.FromItem.Name, "contenttype management sitecollectie", true) == 0).FirstOrDefault();
                        if (contentTypeManagementRelation != null)
                        {
                            ctManagementId = contentTypeManagementRelation.FromItemId;
                        }
                    }
                    else
                    {
                        ctManagementId = contentTypeManagementRelation.ToItemId;
                    }
                    foreach (var webMethodGroupRel in webMethodGroupRels)
                    {
                        if (webMethodGroupRel.FromItemId == request.ItemId && webMethodGroupRel.ToItem != null && string.Compare(webMethodGroupRel.ToItem.Name, "contenttype column management", true) == 0 && webMethodGroupRel.ToItem.ParentId == ctManagementId)
                        {
                            if (!contentTypeList.Contains(webMethodGroupRel.ToItemId))
                                contentTypeList.Add(webMethodGroupRel.ToItemId);
                        }
                        else if (webMethodGroupRel.ToItemId == request.ItemId && webMethodGroupRel.FromItem != null && string.Compare(webMethodGroupRel.FromItem.Name, "contenttype column management", true) == 0 && webMethodGroupRel.FromItem.ParentId == ctManagementId)
                        {
                            if (!contentTypeList.Contains(webMethodGroupRel.FromItemId))
                                contentTypeList.Add(webMethodGroupRel.FromItemId);
                        }
                    }
                }
                foreach (var ctListItem in contentTypeList)
                {
                    var existingMappings = new List<ItemServiceRelation>();
                    // Custom columns are looked up by related item id and built-in columns by
                    // metaitem property id, each within this item and this column management item.
                    if (request.IsCustomColumn)
                    {
                        existingMappings = _itemServiceRelationRepository.GetItemServiceRelationForRelationId(request.ItemId, ctListItem, request.Id).ToList();
                    }
                    else
                    {
                        existingMappings = _itemServiceRelationRepository.GetItemServiceRelationByMetaItemPropertyId(request.Id, request.ItemId, ctListItem).ToList();
                    }
                    // With no mapping yet, a hide request reports 500 and any other request
                    // creates the mapping. A later content type in the loop can overwrite this
                    // status.
                    if (existingMappings == null || existingMappings.Count() == 0)
                    {
                        if (request.IsHiddenColumn)
                        {
                            response.StatusCode = "500";
                            response.StatusMessage = "Column relation not exists";
                        }
                        else
                        {
                            // Exactly one of MetaItemPropertyId and RelatedItemId is set on a new
                            // mapping, chosen by IsCustomColumn.
                            int? metaItemPropertyId = null;
                            int? relatedItemId = null;
                            if (!request.IsCustomColumn)
                            {
                                metaItemPropertyId = request.Id;
                            }
                            else
                            {
                                relatedItemId = request.Id;
                            }
                            // New mappings start with a one-entry PropertyJSON list, the shape
                            // that AppendAndGetPropertyJson and Get read through entry [0].
                            List<PropertyJsonDto> propJsonDto = new List<PropertyJsonDto>();
                            PropertyJsonDto propJson = new PropertyJsonDto();
                            if (request.IsInheritedColumn)
                            {
                                propJson.InheritedColumn = true;
                            }
                            if (request.IsMetaItem)
                            {
                                propJson.IsMetaitem = true;
                            }
                            propJsonDto.Add(propJson);
                            // Status is the Created entity status JSON, and IsExported is copied
                            // from the request.
                            _itemServiceRelationRepository.Add(new ItemServiceRelation
                            {
                                ItemId = request.ItemId,
                                ServiceId = ctListItem,
                                Status = this.GetEntityStatusJson(EntityStatus.Created),
                                IsExported = request.IsColumnExported,
                                RelatedItemId = relatedItemId,
                                MetaItemPropertyId = metaItemPropertyId,
                                PropertyJSON = this.GetJsonString(propJsonDto)
                            });
                            response.StatusCode = "200";
                            response.StatusMessage = Resources.Resources.Resource.SPColumnCreatedSuccessMessage;
                        }
                    }
                    else if (existingMappings != null && existingMappings.Count() > 0)
                    {
                        // With a mapping present, the request flags are tried in a fixed order and
                        // only the first match is applied for this content type. A request that is
                        // not exported, not checked and not a hide request takes the removal
                        // branch. It adds a Deleted status instead of deleting rows.
                        if (!request.IsColumnExported && !request.Checked && !request.IsHiddenColumn)
                        {
                            // Only the first mapping's status changes, though the whole list is
                            // passed to Update.
                            existingMappings[0].Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, existingMappings[0].Status);
                            _itemServiceRelationRepository.Update(existingMappings);
                            response.StatusCode = "200";
                            response.StatusMessage = Resources.Resources.Resource.SPColumnRemovedSuccessMessage;
                            continue;
                        }

                        // Hiding sets IsHiddenColumn in the JSON to Checked and adds a Validated
                        // status; Checked also picks the message.
                        if (request.IsHiddenColumn)
                        {
                            existingMappings[0].PropertyJSON = AppendAndGetPropertyJson(existingMappings[0].PropertyJSON, true, false, request.Checked, 0);
                            existingMappings[0].Status = AppendAndGetWordStatusJson(WordStatus.Validated, existingMappings[0].Status);
                            _itemServiceRelationRepository.Update(existingMappings);
                            response.StatusCode = "200";
                            if (request.Checked)
                                response.StatusMessage = Resources.Resources.Resource.ColumnIsHidden;
                            else
                                response.StatusMessage = Resources.Resources.Resource.ColumnIsVisibleInForm;
                            continue;
                        }

                        // Same pattern for disabling on the edit form; only EditFormDisableColumn
                        // changes.
                        if (request.EditFormDisableColumn)
                        {
                            existingMappings[0].PropertyJSON = AppendAndGetPropertyJson(existingMappings[0].PropertyJSON, false, true, request.Checked, 0);
                            existingMappings[0].Status = AppendAndGetWordStatusJson(WordStatus.Validated, existingMappings[0].Status);
                            _itemServiceRelationRepository.Update(existingMappings);
                            response.StatusCode = "200";
                            if (request.Checked)
                                response.StatusMessage = Resources.Resources.Resource.ColumnIsDisableOnEditForm;
                            else
                                response.StatusMessage = Resources.Resources.Resource.ColumnIsEnableOnEditForm;
                            continue;
                        }

                        // The seventh positional argument selects IsRequiredColumn. Sequence and
                        // category are passed as 0, so the stored ones remain.
                        if (request.IsRequiredColumn)
                        {
                            existingMappings[0].PropertyJSON = AppendAndGetPropertyJson(existingMappings[0].PropertyJSON, false, false, request.Checked, 0, 0, true, false, false);
                            existingMappings[0].Status = AppendAndGetWordStatusJson(WordStatus.Validated, existingMappings[0].Status);
                            _itemServiceRelationRepository.Update(existingMappings);
                            response.StatusCode = "200";
                            if (request.Checked)
                                response.StatusMessage = Resources.Resources.Resource.ColumnIsRequired;
                            else
                                response.StatusMessage = Resources.Resources.Resource.ColumnIsNotRequired;
                            continue;
                        }

                        // Inheritance is stored on the relation's IsInheritedColumn field, not in
                        // PropertyJSON.
                        if (request.IsInheritedColumn)
                        {
                            existingMappings[0].IsInheritedColumn = request.Checked;
                            existingMappings[0].Status = AppendAndGetWordStatusJson(WordStatus.Validated, existingMappings[0].Status);
                            _itemServiceRelationRepository.Update(existingMappings);
                            response.StatusCode = "200";
                            if (request.Checked)
                                response.StatusMessage = Resources.Resources.Resource.ColumnIsInherited;
                            else
                                response.StatusMessage = Resources.Resources.Resource.ColumnIsNotInherited;
                            continue;
                        }
                        
                        // request.VisibleOnNewForm is true here, so it acts as the selector while
                        // Checked supplies the new value.
                        if (request.VisibleOnNewForm)
                        {
                            existingMappings[0].PropertyJSON = AppendAndGetPropertyJson(existingMappings[0].PropertyJSON, false, false, request.Checked, 0, 0, false, false, request.VisibleOnNewForm);
                            existingMappings[0].Status = AppendAndGetWordStatusJson(WordStatus.Validated, existingMappings[0].Status);
                            _itemServiceRelationRepository.Update(existingMappings);
                            response.StatusCode = "200";
                            if (request.Checked)
                                response.StatusMessage = Resources.Resources.Resource.ColumnIsVisibleOnNewForm;
                            else
                                response.StatusMessage = Resources.Resources.Resource.ColumnIsNotVisibleOnNewForm;
                            continue;
                        }
                        // UseRelatedItemForColumn follows the same selector and value pattern
                        // through the last argument. If no flag matches, for example an exported
                        // column that already has a mapping, nothing is written for this content
                        // type.
                        if (request.UseRelatedItemForColumn)
                        {
                            existingMappings[0].PropertyJSON = AppendAndGetPropertyJson(existingMappings[0].PropertyJSON, false, false, request.Checked, 0, 0, false, false, false, request.UseRelatedItemForColumn);
                            existingMappings[0].Status = AppendAndGetWordStatusJson(WordStatus.Validated, existingMappings[0].Status);
                            _itemServiceRelationRepository.Update(existingMappings);
                            response.StatusCode = "200";
                            if (request.Checked)
                                response.StatusMessage = Resources.Resources.Resource.UseRelatedItemForColumn;
                            else
                                response.StatusMessage = Resources.Resources.Resource.UseAllItemForColumn;
                            continue;
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }

        /// <summary>
        /// Stores column order for one category. The first 12 characters of each PropertyIds entry
        /// decide the kind of column, and the text from index 13 on is its id. Its position plus
        /// one becomes the Sequence in every matching mapping of the item. Example: a customcolumn
        /// key first and a property key second give the custom column sequence 1 and the property
        /// sequence 2.
        /// </summary>
        public AbstractResponse Post(SPColumnSequencePostRequest request)
        {
            AbstractResponse response = new AbstractResponse();
            try
            {
                for (int i = 0; i < request.PropertyIds.Count; i++)
                {
                    var columnName = request.PropertyIds[i];
                    // The id is parsed before the prefix check. A key shorter than 14 characters,
                    // or with non-numeric text from index 13, throws; the catch then returns 500
                    // with earlier positions already saved.
                    var id = Convert.ToInt32(columnName.Substring(13));
                    if (columnName.Substring(0, 12) == "customcolumn")
                    {
                        // Custom column keys update mappings found by related item id; any other
                        // key updates mappings found by metaitem property id.
                        var exitingMappings = _itemServiceRelationRepository.GetColumnItemServiceRelations(request.ItemId, 0, id, true).ToList();
                        foreach (var mapping in exitingMappings)
                        {
                            // The request's CategoryId overwrites the stored category only when it
                            // is positive. i + 1 is always positive, so the sequence is always
                            // written.
                            mapping.PropertyJSON = AppendAndGetPropertyJson(mapping.PropertyJSON, false, false, false, i + 1,request.CategoryId);
                            _itemServiceRelationRepository.Update(mapping);

                        }
                        continue;
                    }
                    var exitingMetaitemMappings = _itemServiceRelationRepository.GetColumnItemServiceRelations(request.ItemId, id, 0, false).ToList();
                    foreach (var mapping in exitingMetaitemMappings)
                    {
                        mapping.PropertyJSON = AppendAndGetPropertyJson(mapping.PropertyJSON, false, false, false, i + 1,request.CategoryId);
                        _itemServiceRelationRepository.Update(mapping);
                    }
                }
                response.StatusCode = "200";
                response.StatusMessage = Resources.Resources.Resource.SPColumnSequencedSuccessMessage;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }

        /// <summary>
        /// Same key format, lookups and error handling as the SPColumnSequencePostRequest overload,
        /// for requests of the custom column sequence type.
        /// </summary>
        public AbstractResponse Post(SPCustomColumnSequencePostRequest request)
        {
            AbstractResponse response = new AbstractResponse();
            try
            {
                // categorySequenceInPostRequestList starts at 1 and advances with i, so it always
                // equals i + 1; for the same input the stored values match the other sequence
                // overload.
                int categorySequenceInPostRequestList = 1;

                for (int i = 0; i < request.PropertyIds.Count; i++, categorySequenceInPostRequestList++)
                {
                    var columnName = request.PropertyIds[i];
                    var id = Convert.ToInt32(columnName.Substring(13));
                    if (columnName.Substring(0, 12) == "customcolumn")
                    {
                        var exitingMappings = _itemServiceRelationRepository.GetColumnItemServiceRelations(request.ItemId, 0, id, true).ToList();
                        foreach (var mapping in exitingMappings)
                        {
                            mapping.PropertyJSON = AppendAndGetPropertyJson(mapping.PropertyJSON, false, false, false, categorySequenceInPostRequestList, request.CategoryId);
                            _itemServiceRelationRepository.Update(mapping);

                        }
                        continue;
                    }
                    var exitingMetaitemMappings = _itemServiceRelationRepository.GetColumnItemServiceRelations(request.ItemId, id, 0, false).ToList();
                    foreach (var mapping in exitingMetaitemMappings)
                    {
                        mapping.PropertyJSON = AppendAndGetPropertyJson(mapping.PropertyJSON, false, false, false, categorySequenceInPostRequestList, request.CategoryId);
                        _itemServiceRelationRepository.Update(mapping);
                    }
                }
                response.StatusCode = "200";
                response.StatusMessage = Resources.Resources.Resource.SPColumnSequencedSuccessMessage;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return response;
            }
            return response;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns false and assigns nothing when there is no tenant context; otherwise it builds
        /// every repository and helper action on that same context.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null)
            {
                return false;
            }
         
            metaItemPropertyAction = new MetaItemPropertyAction(TenantDbContext, MongoDatabase);
            itemAction = new ItemAction(TenantDbContext, MongoDatabase);
            itemRelationPropertyAction = new ItemRelationPropertyAction(TenantDbContext, MongoDatabase);
            _metaItemRepository = new MetaItemRepository(TenantDbContext);
            _appExportLogRepository = new AppExportLogRepository(TenantDbContext);
            _itemRelationRepository = new ItemRelationRepository(TenantDbContext);
            _itemServiceRelationRepository = new ItemServiceRelationRepository(TenantDbContext);
            _cultureDataRepository = new CultureDataRepository(TenantDbContext);
            _metaItemTypeRepository = new MetaItemTypeRepository(TenantDbContext);
            _metaItemPropertyRepository = new MetaItemPropertyRepository(TenantDbContext);
            _propertyCategorySequenceRepository = new PropertyCategorySequenceRepository(TenantDbContext);
            _itemRepository = new ItemRepository(TenantDbContext);
            _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(TenantDbContext);
            _itemMetaitemRelationPropertyRepository = new ItemMetaitemRelationPropertyRepository(TenantDbContext);
            _wordRepository = new WordRepository(TenantDbContext);
            metaItemAction = new MetaItemAction(TenantDbContext, MongoDatabase);
           return true;
        }

        /// <summary>
        /// Validates the request before handling to DataLayer. If validation error occurs, method will set Errors property in response parameter.
        /// </summary>
        /// <param name="request">Get MetaItem request.</param>
        /// <param name="response">Error response that need to update, if required.</param>
        /// <returns>True if validation is success otherwise return false along with error updated in response parameter.</returns>
        private bool ValidateRequest(MetaItemPropertyListForSPColumnRequest request, MetaItemPropertiesForSPColumnResponse response)
        {
            // Status starts at 400 so both failure returns carry it; success resets it to null.
            response.StatusCode = "400";
            if (request.Id <= 0)
            {
                response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                return false;
            }

            if (!IsMetaItemExists(request.Id))
            {
                response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, "MetaItem");
                return false;
            }
            response.StatusCode = null;
            return true;
        }

        /// <summary>
        /// Returns ClonedMetaItemId when it holds a positive value. Example: metaitem 40 with
        /// ClonedMetaItemId 12 yields 12, and with null or 0 it yields 40. ValidateRequest has
        /// already checked that the metaitem exists.
        /// </summary>
        private int VerifyAndGetMetaItemId(int metaItemId)
        {
            var metaItem = _metaItemRepository.GetById(metaItemId);

            if ((metaItem.ClonedMetaItemId.HasValue) && ((metaItem.ClonedMetaItemId > 0) && (metaItem.ClonedMetaItemId != null)))
            {
                return metaItem.ClonedMetaItemId.Value;
            }

            return metaItemId;
        }

        /// <summary>
        /// Checks metaitem exits
        /// </summary>
        /// <param name="metaItemId">Meta Item Id</param>
        /// <returns>True if Meta Item exists</returns>
        private bool IsMetaItemExists(int metaItemId)
        {
            // Builds an equality predicate on Id and asks the repository whether any row matches.
            var p = Predicates.Field<MetaItem>(p => p.Id, Operator.Eq, metaItemId);
            return _metaItemRepository.Exists(p);
        }

        /// <summary>
        /// Merges changes into entry [0] of a stored PropertyJSON list and returns the JSON
        /// serialized again. Each boolean selector that is true sets its field to bChecked;
        /// sequence and categoryId are written only when positive. A null deserialized value starts
        /// a new one-entry list. Example: all selectors false, sequence 3 and categoryId 0 set only
        /// Sequence to 3.
        /// </summary>
        private string AppendAndGetPropertyJson(string existingStatus, bool isHiddenColumn, bool editFormDisable, bool bChecked, int sequence = 0, int categoryId = 0, bool isRequired = false, bool isInherited = false, bool visibleOnNewForm = false, bool useRelatedItemForColumn = false)
        {
            var propertyJsonObj = GetDtoObject<List<PropertyJsonDto>>(existingStatus);
            if (propertyJsonObj == null)
            {
                propertyJsonObj = new List<PropertyJsonDto>();
                var newPropertyObj = new PropertyJsonDto();
                propertyJsonObj.Add(newPropertyObj);
            }
            if (isHiddenColumn)
            {
                propertyJsonObj[0].IsHiddenColumn = bChecked;
            }
            if (editFormDisable)
            {
                propertyJsonObj[0].EditFormDisableColumn = bChecked;
            }
            if (sequence > 0)
            {
                propertyJsonObj[0].Sequence = sequence;
            }
            if (categoryId > 0)
            {
                propertyJsonObj[0].CategoryId = categoryId; 
            }
            if (isRequired)
            {
                propertyJsonObj[0].IsRequiredColumn = bChecked;
            }
            if (isInherited)
            {
                propertyJsonObj[0].InheritedColumn = bChecked;
            }
            if (visibleOnNewForm)
            {
                propertyJsonObj[0].VisibleOnNewForm = bChecked;
            }
            if (useRelatedItemForColumn)
            {
                propertyJsonObj[0].UseRelatedItemForColumn = bChecked;
            }

            return GetJsonString(propertyJsonObj);
        }

        /// <summary>
        /// Finds the content type management item linked to itemId through WebMethodGroup
        /// relations, trying itemId as FromItemId first and as ToItemId second. It then finds a
        /// column management item, preferring one whose ParentId is that management item, else the
        /// first such relation either way. An exception is only logged, leaving whatever was
        /// assigned.
        /// </summary>
        private int FindContentTypeMgmt(int itemId, out int contentTypeColumnMgmtId, out ItemRelation contentTypeRelation)
        {
            var contentTypeMgmtId = 0;
            contentTypeColumnMgmtId = 0;
            // Starts as a non-null placeholder. A failed search below replaces it with null, but
            // an exception before the search leaves the placeholder, which the caller then sees
            // with a column management id of 0.
            contentTypeRelation = new ItemRelation();
            try
            {
                var webMethodGroupMetaItem = _metaItemRepository.GetMetaItemByName("WebMethodGroup").FirstOrDefault();
                List<ItemRelation> webMethodGroupRels = _itemRelationRepository.GetItemRelationsByFromAndToMetaItemIds(new List<int> { itemId }, new List<int> { webMethodGroupMetaItem.Id }).ToList();
                
                //find contentype management
                contentTypeRelation = webMethodGroupRels.Where(obj => obj.FromItemId == itemId && obj.ToItem != null && string.Compare(obj.ToItem.Name, "contenttype management", true) == 0).FirstOrDefault();
                if (contentTypeRelation == null)
                {
                    contentTypeRelation = webMethodGroupRels.Where(obj => obj.ToItemId == itemId && obj.FromItem != null && string.Compare(obj.FromItem.Name, "contenttype management", true) == 0).FirstOrDefault();
                    if (contentTypeRelation != null)
                    {
                        contentTypeMgmtId = contentTypeRelation.FromItemId;
                    }
                }
                else
                {
                    contentTypeMgmtId = contentTypeRelation.ToItemId;
                }

                //find contenttype column management
                ItemRelation contentTypeColumnManagementRelation = webMethodGroupRels.Where(obj => obj.FromItemId == itemId && obj.ToItem != null && string.Compare(obj.ToItem.Name, "contenttype column management", true) == 0 && obj.ToItem.ParentId == contentTypeMgmtId).FirstOrDefault();
                // Example: item 7 is related to management item 20 and to column management item
                // 30, whose ParentId is 20; this returns 20 and sets contentTypeColumnMgmtId to
                // 30. If 30's ParentId were 21, the fallback below would still set 30.
                if (contentTypeColumnManagementRelation == null)
                {
                    contentTypeColumnManagementRelation = webMethodGroupRels.Where(obj => obj.ToItemId == itemId && obj.FromItem != null && string.Compare(obj.FromItem.Name, "contenttype column management", true) == 0 && obj.FromItem.ParentId == contentTypeMgmtId).FirstOrDefault();
                    if (contentTypeColumnManagementRelation != null)
                    {
                        contentTypeColumnMgmtId = contentTypeColumnManagementRelation.FromItemId;
                    }
                    else
                    {
                        contentTypeColumnManagementRelation = webMethodGroupRels.Where(obj => obj.FromItemId == itemId && obj.ToItem != null && string.Compare(obj.ToItem.Name, "contenttype column management", true) == 0).FirstOrDefault();
                        if (contentTypeColumnManagementRelation == null)
                        {
                            contentTypeColumnManagementRelation = webMethodGroupRels.Where(obj => obj.ToItemId == itemId && obj.FromItem != null && string.Compare(obj.FromItem.Name, "contenttype column management", true) == 0).FirstOrDefault();
                            if (contentTypeColumnManagementRelation != null)
                            {
                                contentTypeColumnMgmtId = contentTypeColumnManagementRelation.FromItemId;
                            }
                        }
                        else
                        {
                            contentTypeColumnMgmtId = contentTypeColumnManagementRelation.ToItemId;
                        }
                    }
                }
                else {
                    contentTypeColumnMgmtId = contentTypeColumnManagementRelation.ToItemId;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return contentTypeMgmtId;
        }
        #endregion
    }
}
