/*
 * Reads SharePoint column definitions from CSV files in a folder, lists the existing meta item
 * properties those columns can be mapped onto, and creates, renames or soft-deletes saved column
 * mappings. The constructor builds every helper action and repository once over the tenant
 * database, and all public methods depend on those fields. Type names from a CSV pass through
 * mapType, and property value types pass through their enum names. Both are then translated
 * through the same culture-specific type list, so file columns and existing properties carry
 * comparable type keys. Each public method catches its own exceptions and reports them as
 * StatusCode "500" plus the exception message instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Microsoft.SharePoint.Client;
using TestSyncLibrary.Common;
using TestSyncLibrary.Actions.Common;
using TestSyncLibrary.Actions.ItemActions;
using TestSyncLibrary.Actions.ItemPropertyActions;
using TestSyncLibrary.Actions.MetaItemActions;
using TestSyncLibrary.Actions.MetaItemPropertyActions;
using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Repository;
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions.Interfaces;
using Dapper;
using TestSyncLibrary.Common.Util;
using Newtonsoft.Json.Linq;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.Resources;
using TestSyncLibrary.Actions.ValidationActions;

namespace TestSyncLibrary.Actions.ImportActions
{
    /// <summary>
    /// Request handlers for SharePoint column import, bound to the tenant database and Mongo
    /// database handed to the base class.
    /// </summary>
    public class ImportSPColumnsAction : AbstractAction
    {
        private MetaItemAction metaItemAction;
        private MetaItemPropertyAction metaItemPropertyAction;

        private MetaItemPropertyRepository _metaItemPropertyRepository;
        private MetaItemPropertyWordRepository _metaItemPropertyWordRepository;
        private ItemMetaitemRelationRepository _itemMetaitemRelationRepository;
        private ImportMappingRepository _importMappingRepository;
        private MetaItemRepository _metaItemRepository;
        private ItemRepository _itemRepository;

        private ItemAction itemAction;
        private ItemPropertyAction itemPropertyAction;
        private ItemPropertyRepository _itemPropertyRepository;
        private AppExportLogRepository _appExportLogRepository;
        private ItemServiceRelationRepository _itemServiceRelationRepository;
        private ImportLogRepository _importLogRepository;

        private ValidationAction validationAction;

        /// <summary>
        /// If TenantDbContext is null, InitializeRepositories returns before creating anything and
        /// every helper field stays null. Each public method would then fail inside its try block
        /// and come back as a 500 response.
        /// </summary>
        public ImportSPColumnsAction(IGenericDatabase TenantDbContext, TestSyncLibrary.Common.MongoDatabase MongoDatabase) : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        /// <summary>
        /// Returns one entry per .xls, .xlsx or .csv file found in the top level of ImportPath.
        /// Spreadsheet entries keep an empty column list; CSV entries get their distinct columns,
        /// sorted by name. The extension filter uses case-sensitive EndsWith, so a file ending in
        /// ".CSV" is not listed even though the switch below lowercases the extension.
        /// </summary>
        public GetImportedSpColumnFileResponse GetSPColumnImportedFile(GetSPColumnImportedFileRequest request)
        {
            var response = new GetImportedSpColumnFileResponse();
            try
            {
                // An empty path or a missing folder returns with only the invalid-request message
                // set. StatusCode is not touched here and Files stays unassigned.
                if (string.IsNullOrEmpty(request.ImportPath) || !Directory.Exists(request.ImportPath))
                {
                    response.StatusMessage = Resources.Resources.Resource.InvalidRequestMessage;
                    return response;
                }

                IEnumerable<string> filedetails = Directory.EnumerateFiles(request.ImportPath, "*.*", SearchOption.TopDirectoryOnly)
                                                           .Where(s => s.EndsWith(".xls") || s.EndsWith(".xlsx") || s.EndsWith(".csv"));
                // When the folder holds no matching file, Files is never assigned and no status is
                // set.
                if (filedetails.Any())
                {
                    response.Files = new List<ImportSpColumnFile>();
                    // The type list is fetched once for the request culture and reused for every
                    // file and row. Its entries pair a DataValue with the DataKey that ends up as
                    // the column type.
                    var types = metaItemPropertyAction.Get(new MetaItemPropertyTypesRequest() { Culture = request.Culture });

                    foreach (var currentfile in filedetails)
                    {
                        var filetoProcess = new ImportSpColumnFile() { FileName = Path.GetFileName(currentfile) };
                        // The entry is added before its rows are read, so a failure on a later
                        // file still leaves the earlier entries in Files next to the 500 status
                        // set in the catch.
                        response.Files.Add(filetoProcess);
                        filetoProcess.Columns = new List<ColumnInformation>();

                        switch (Path.GetExtension(currentfile).ToLowerInvariant())
                        {
                            case ".xls":
                            case ".xlsx":
                                // Exl file not supported for import functionality
                                break;
                            case ".csv":
                                // Rows are split on semicolons and each record is read by the
                                // header names DisplayName, Type and Zaaktype/Documentonderwerp.
                                var DefaultDefinition = new CsvDefinition
                                {
                                    FieldSeparator = ';'
                                };
                                var fileDetails = CsvFile.Read(currentfile, DefaultDefinition)
                                            .Select(lines => lines).ToList();

                                bool IsCustomType = false;
                                foreach (var currentrecord in fileDetails)
                                {
                                    IsCustomType = false; // always reset this variable for current iteration
                                    var displayName = currentrecord["DisplayName"].Trim();
                                    // Rows whose display name ends in "_0" are dropped entirely;
                                    // for example "Status_0" is skipped while "Status" is kept.
                                    if (!displayName.EndsWith("_0"))
                                    {
                                        // Known SharePoint type names become internal names, so
                                        // "Note" becomes "FreeValueMultiLine". An unrecognised
                                        // name comes back unchanged with IsCustomType set.
                                        var colType = mapType(currentrecord["Type"].Trim(), out IsCustomType);
                                        var type = colType;
                                        if (!IsCustomType)
                                        {
                                            // Only non-custom types go through the culture list,
                                            // where the first entry whose DataValue equals the
                                            // mapped name supplies its DataKey. If the list is
                                            // null or has no match, the mapped name is kept, and
                                            // custom types always keep their raw name.
                                            type = types.MetaItemPropertyTypes != null ? (types.MetaItemPropertyTypes.Where(o => o.DataValue == colType).FirstOrDefault()?.DataKey ?? colType) : colType;
                                        }
                                        // Only the trimmed value "casetype", in any case, maps to
                                        // "Zaaktype". Every other value, including an empty one,
                                        // maps to "Documentonderwerp".
                                        var metaitemName = currentrecord["Zaaktype/Documentonderwerp"].Trim().ToLower() == "casetype" ? "Zaaktype" : "Documentonderwerp";
                                        // ColumnTypeDisplayName is built from the raw CSV type
                                        // through mapSPType, independently of the DataKey lookup
                                        // above.
                                        var columnToAdd = new ColumnInformation()
                                        {
                                            ColumnName = displayName,
                                            ColumnType = type,
                                            ColumnMetaItem = metaitemName,
                                            IsCustomColumn = IsCustomType,
                                            ColumnTypeDisplayName = mapSPType(currentrecord["Type"].Trim(), request.Culture),
                                        };
                                        // A row counts as a duplicate only when name, resolved
                                        // type and meta item all match an earlier row. The same
                                        // name with another type or meta item is kept as a
                                        // separate column, and for true duplicates the first row's
                                        // IsCustomColumn and display type stay.
                                        if (!filetoProcess.Columns.Any(obj => obj.ColumnName == displayName
                                                                            && obj.ColumnType == type
                                                                            && obj.ColumnMetaItem == metaitemName))
                                        {
                                            filetoProcess.Columns.Add(columnToAdd);
                                        }
                                    }
                                }
                                // Sorting uses the default string comparer on ColumnName; the
                                // count check only skips rebuilding an empty list.
                                if (filetoProcess.Columns.Count > 0)
                                {
                                    filetoProcess.Columns = filetoProcess.Columns.OrderBy(obj => obj.ColumnName).ToList();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Lists the existing properties that file columns can be mapped onto. It finds the meta
        /// item named "WebMethodGroup" in org 1, follows its "ContentType Management" relations to
        /// related meta items, and emits one entry per property that has a Name-purpose word. It
        /// also returns all saved column mappings as strings.
        /// </summary>
        public GetMappingExistingColumnsResponse GetSPColumnMapping(GetSPColumnMappingColumnRequest request)
        {
            GetMappingExistingColumnsResponse response = new GetMappingExistingColumnsResponse();
            // Columns is assigned before the try, so callers get an empty list rather than null on
            // error or when nothing is found.
            response.Columns = new List<MetaItemPropertyInformation>();
            try
            {
                var types = metaItemPropertyAction.Get(new MetaItemPropertyTypesRequest() { Culture = request.Culture });
                int idMetaItem = metaItemAction.Get(new MetaItemIdByNameRequest() { Name = "WebMethodGroup", OrgId = 1 }).MetaItemId;
                // For a non-positive id, Columns stays empty and SpColumnMappings stays
                // unassigned.
                if (idMetaItem > 0)
                {
                    foreach (var itemMetaitemRelation in _itemMetaitemRelationRepository.GetRelatedMetaItemsFromItem(idMetaItem, "ContentType Management").ToList())
                    {
                        string metaItemName = string.Empty;
                        // MetaitemId.Value throws when a relation has no meta item id, which ends
                        // the whole request in the 500 path. Relations whose meta item lookup
                        // returns null are skipped.
                        var metaItem = metaItemAction.GetEnterpriseAndPerspectiveByMetaItemId(itemMetaitemRelation.MetaitemId.Value);
                        if (metaItem != null)
                        {
                            metaItemName = metaItem.Name;
                            foreach (var metaItemProperty in _metaItemPropertyRepository.GetMetaItemPropertiesByMetaItem(new List<int>() { itemMetaitemRelation.MetaitemId.Value }).ToList())
                            {
                                // Only the first word with the Name purpose becomes the column
                                // name. Properties without such a word, or whose Word is null, are
                                // left out.
                                var metaItemWordProperty = _metaItemPropertyWordRepository.GetByMetaItemPropertyId_WithWord(metaItemProperty.Id)
                                                                                          .Where(obj => obj.WordPurpose == (int)WordPurpose.Name)
                                                                                          .FirstOrDefault();
                                if (metaItemWordProperty != null && metaItemWordProperty.Word != null)
                                {
                                    // The numeric value type is turned into its
                                    // MetaItemPropertyValueType member name so it can be matched
                                    // against the same DataValue entries as the CSV types.
                                    var colType = Enum.GetName(typeof(MetaItemPropertyValueType), metaItemProperty.ValueType);
                                    // ColumnMetaItem checks "zaaktype" or "casetype" first, then
                                    // "document", ignoring case; for example "Document Casetype"
                                    // becomes "Zaaktype". Other names pass through unchanged.
                                    // ColumnDisplayName for word "Title", meta item "Contract",
                                    // enterprise "E" and perspective "P" reads "Title - Contract
                                    // (E/P)".
                                    var columnToAdd = new MetaItemPropertyInformation()
                                    {
                                        ColumnName = metaItemWordProperty.Word.Value,
                                        ColumnType = types.MetaItemPropertyTypes != null ? (types.MetaItemPropertyTypes.Where(o => o.DataValue == colType).FirstOrDefault()?.DataKey ?? colType) : colType,
                                        ColumnMetaItem = (metaItemName.ToLower().Contains("zaaktype") || metaItemName.ToLower().Contains("casetype")) ? "Zaaktype" :
                                                         (metaItemName.ToLower().Contains("document")) ? "Documentonderwerp" : metaItemName,

                                        ColumnDisplayName = metaItemWordProperty.Word.Value + " - " + metaItemName + " (" + metaItem.EnterpriseName
                                                            + "/" + metaItem.PerspectiveName + ")",
                                        ColumnMetaItemPropertyId = metaItemProperty.Id,
                                    };

                                    response.Columns.Add(columnToAdd);
                                }
                            }
                        }
                    }
                    if (response.Columns.Count > 0)
                    {
                        response.Columns = response.Columns.OrderBy(obj => obj.ColumnName).ToList();
                    }
                    // Each saved mapping is flattened to "Id|Name|ImportMappingJSON"; for example
                    // id 7 named "Main" gives "7|Main|" followed by its JSON.
                    response.SpColumnMappings = _importMappingRepository.GetSpColumnMapping()
                                                                        .Select(x => x.Id.ToString() + "|" + x.Name + "|"+ x.ImportMappingJSON).ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Creates a mapping once ValidateRequest confirms that Name and MappingJson are present
        /// and the name is unused. When validation fails, the validator has already filled
        /// StatusCode and message, so nothing more is set here. The new row gets a Created status
        /// and is flagged as a SharePoint column mapping.
        /// </summary>
        public ImportMappingCRUDResponse Post(CreateSpImportMappingRequest request)
        {
            var response = new ImportMappingCRUDResponse();
            try
            {
                if (ValidateRequest(request, response))
                {
                    var ImportMapping = new ImportMappings()
                    {
                        Name = request.Name,
                        ImportMappingJSON = request.MappingJson,
                        Status = GetEntityStatusJson(EntityStatus.Created),
                        SpColumnMapping = true,
                    };
                    TenantDbContext.RunInTransaction(() =>
                    {
                        _importMappingRepository.Add(ImportMapping);
                    });

                    // The Id read here is whatever Add left on the object. A positive value is
                    // reported as 200 with that id; anything else as 404 with the record-not-found
                    // message.
                    if (ImportMapping.Id > 0)
                    {
                        response.StatusCode = "200";
                        response.Id = ImportMapping.Id;
                    }
                    else
                    {
                        response.StatusCode = "404";
                        response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.ImportMappings);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Replaces the name and JSON of an existing mapping. Only the id is validated, so the name
        /// and JSON are written as given, without the checks Post applies.
        /// </summary>
        public ImportMappingCRUDResponse Put(UpdateMappingJsonRequest request)
        {
            var response = new ImportMappingCRUDResponse();
            try
            {
                if (ValidateRequest(request.Id, response))
                {
                    var ImportMapping = _importMappingRepository.GetMappingById(request.Id);
                    TenantDbContext.RunInTransaction(() =>
                    {
                        ImportMapping.ImportMappingJSON = request.MappingJson;
                        ImportMapping.Name = request.Name;
                        _importMappingRepository.Update(ImportMapping);
                    });
                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.ImportMappingUpdatedSuccessMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Soft delete: the row is kept and its status JSON is replaced by the result of
        /// AppendAndGetEntityStatusJson for Deleted.
        /// </summary>
        public ImportMappingCRUDResponse Delete(DeleteImportMappingRequest request)
        {
            var response = new ImportMappingCRUDResponse();
            try
            {
                if (ValidateRequest(request.Id, response))
                {
                    var ImportMapping = _importMappingRepository.GetMappingById(request.Id);
                    TenantDbContext.RunInTransaction(() =>
                    {
                        ImportMapping.Status = AppendAndGetEntityStatusJson(EntityStatus.Deleted, ImportMapping.Status);
                        _importMappingRepository.Update(ImportMapping);
                    });
                    response.Id = request.Id;
                    response.StatusCode = "200";
                    response.StatusMessage = Resources.Resources.Resource.ImportMappingDeletedSuccessMessage;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Builds every helper over the same tenant context, with the Mongo database added for the
        /// action helpers. It returns false without creating anything when the context is null, and
        /// the constructor ignores the return value.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (this.TenantDbContext == null)
            {
                return false;
            }

            metaItemAction = new MetaItemAction(this.TenantDbContext, this.MongoDatabase);
            metaItemPropertyAction = new MetaItemPropertyAction(this.TenantDbContext, this.MongoDatabase);
            itemAction = new ItemAction(this.TenantDbContext, this.MongoDatabase);
            itemPropertyAction = new ItemPropertyAction(TenantDbContext, MongoDatabase);

            _metaItemPropertyRepository = new MetaItemPropertyRepository(this.TenantDbContext);
            _itemMetaitemRelationRepository = new ItemMetaitemRelationRepository(this.TenantDbContext);
            _metaItemPropertyWordRepository = new MetaItemPropertyWordRepository(this.TenantDbContext);
            _importMappingRepository = new ImportMappingRepository(this.TenantDbContext);
            _metaItemRepository = new MetaItemRepository(this.TenantDbContext);
            _itemRepository = new ItemRepository(this.TenantDbContext);
            _itemPropertyRepository = new ItemPropertyRepository(TenantDbContext);
            _appExportLogRepository = new AppExportLogRepository(TenantDbContext);
            _itemServiceRelationRepository = new ItemServiceRelationRepository(TenantDbContext);
            _importLogRepository = new ImportLogRepository(TenantDbContext);

            validationAction = new ValidationAction(TenantDbContext, MongoDatabase);
            return true;
        }

        /// <summary>
        /// Maps a SharePoint field type name to an internal property type name. Matching is exact
        /// and case-sensitive, and fourteen names are known, several mapping to themselves.
        /// Anything else is returned unchanged with customType true, so "Lookup" gives "Lookup" and
        /// true.
        /// </summary>
        private string mapType(string type, out bool customType)
        {
            customType = false;
            string result = string.Empty;
            switch (type)
            {
                case "Text":
                    result = "FreeValue";
                    break;
                case "DateTime":
                    result = "Date";
                    break;
                case "Note":
                    result = "FreeValueMultiLine";
                    break;
                case "URL":
                    result = "URL";
                    break;
                case "Boolean":
                    result = "Boolean";
                    break;
                case "Currency":
                    result = "Currency";
                    break;
                case "Choice":
                    result = "Object";
                    break;
                case "MultiChoice":
                    result = "ObjectMultiSelect";
                    break;
                case "Number":
                    result = "Number";
                    break;
                case "User":
                    result = "User";
                    break;
                case "UserMulti":
                    result = "UserMulti";
                    break;
                case "OutcomeChoice":
                    result = "OutcomeChoice";
                    break;
                case "Image":
                    result = "Image";
                    break;
                case "Calculated":
                    result = "Calculated";
                    break;
                default:
                    result = type;
                    customType = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Gives the label shown for a type: Dutch labels when Culture is exactly "nl-NL",
        /// otherwise the same names mapType returns. Only nine types are handled, so User,
        /// UserMulti, OutcomeChoice, Image, Calculated and unknown names fall to the default and
        /// come back raw in both cultures. Choice and MultiChoice share one Dutch label.
        /// </summary>
        private string mapSPType(string type, string Culture)
        {
            string result = string.Empty;
            switch (type)
            {
                case "Text":
                    result = Culture == "nl-NL" ? "Eén tekstregel" : "FreeValue";
                    break;
                case "DateTime":
                    result = Culture == "nl-NL" ? "Datum en tijd" : "Date";
                    break;
                case "Note":
                    result = Culture == "nl-NL" ? "Meerdere tekstregels" : "FreeValueMultiLine";
                    break;
                case "URL":
                    result = Culture == "nl-NL" ? "URL" : "URL";
                    break;
                case "Boolean":
                    result = Culture == "nl-NL" ? "Ja/Nee" : "Boolean";
                    break;
                case "Currency":
                    result = Culture == "nl-NL" ? "Valuta" : "Currency";
                    break;
                case "Choice":
                    result = Culture == "nl-NL" ? "Keuze" : "Object";
                    break;
                case "MultiChoice":
                    result = Culture == "nl-NL" ? "Keuze" : "ObjectMultiSelect";
                    break;
                case "Number":
                    result = Culture == "nl-NL" ? "Getal" : "Number";
                    break;
                default:
                    result = type;
                    break;
            }
            return result;
        }

        /// <summary>
        /// StatusCode is preset to "400" so every early return already carries it. On success it is
        /// reset to null and the caller sets its own code. Exceptions are handled here as 500 and
        /// surface to the caller only as false.
        /// </summary>
        private bool ValidateRequest(CreateSpImportMappingRequest request, ImportMappingCRUDResponse response)
        {
            try
            {
                response.StatusCode = "400"; //Bad Request
                //Validation: Mandatory fields
                if (string.IsNullOrEmpty(request.Name) ||
                    string.IsNullOrEmpty(request.MappingJson))
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.RequiredFieldMessage);
                    return false;
                }

                //Validation: If mapping with same name already exist
                if (IsImportMappingNameAlreadyExist(request.Name))
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.ImportMappingNameAlreadyExist);
                    return false;
                }
                response.StatusCode = null; //No Exception found
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Same pattern for id-based requests. An id of zero or below fails with the required-field
        /// message, and an id with no stored mapping fails with record-not-found, both as 400.
        /// </summary>
        private bool ValidateRequest(int mappingId, ImportMappingCRUDResponse response)
        {
            try
            {
                response.StatusCode = "400"; //Bad Request
                //Validation: Mandatory fields
                if (mappingId <= 0)
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.RequiredFieldMessage);
                    return false;
                }

                //Validation: If mapping not exist with given id
                if (!IsMappingExists(mappingId))
                {
                    response.StatusMessage = string.Format(Resources.Resources.Resource.RecordNotFound, SystemMetaItems.ImportMappings);
                    return false;
                }
                response.StatusCode = null; //No Exception found
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                response.StatusCode = "500";
                response.StatusMessage = Resources.Resources.Resource.ResponseWithErrorMessage + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// True unless GetMappingById returns null for the id.
        /// </summary>
        private bool IsMappingExists(int mappingId)
        {
            bool isExist = true;
            var entity = _importMappingRepository.GetMappingById(mappingId);
            if (entity == null)
            {
                isExist = false;
            }

            return isExist;
        }

        /// <summary>
        /// True when GetMappingByName returns at least one mapping for the name.
        /// </summary>
        private bool IsImportMappingNameAlreadyExist(string mappingName)
        {
            bool isExist = false;
            var entity = _importMappingRepository.GetMappingByName(mappingName).FirstOrDefault();
            if (entity != null)
            {
                isExist = true;
            }

            return isExist;
        }

        /// <summary>
        /// Wraps the hidden, edit-form and required flags in a one-element PropertyJsonDto list
        /// before serialising it through GetJsonString.
        /// </summary>
        private string AppendAndGetPropertyJson(bool isHiddenColumn, bool editFormDisable, bool isRequired)
        {
            var colJson = new List<PropertyJsonDto>()
            {
                new PropertyJsonDto()
            };

            colJson[0].IsHiddenColumn = isHiddenColumn;
            colJson[0].EditFormDisableColumn = editFormDisable;
            colJson[0].IsRequiredColumn= isRequired;

            return this.GetJsonString(colJson);
        }

        /// <summary>
        /// Copies the Hidden, ShowInEditForm and Required attributes of a root Field element in the
        /// column's schema XML into the column's flags. bschemaXmlExist reports whether the XML
        /// loaded; when it did not, IsHiddenColumn is left false and the other two flags are not
        /// touched. Convert.ToBoolean accepts only "true" or "false" in any case, and other values
        /// such as "1" throw FormatException, which these XmlException handlers do not catch.
        /// </summary>
        private void parseFieldXML(string schemaXml, ColumnInformation currentColumn, out bool bschemaXmlExist)
        {
            XmlDocument doc = new XmlDocument();

            try
            {
                currentColumn.IsHiddenColumn = false;
                doc.LoadXml(schemaXml);
                bschemaXmlExist = true;
                // The path matches only when the document element is Field; any other root leaves
                // the flag false.
                XmlNode node = doc.SelectSingleNode("/Field/@Hidden");
                if (node != null)
                {
                    currentColumn.IsHiddenColumn = Convert.ToBoolean(node.Value);
                }

            }
            catch (XmlException ex)
            {
                bschemaXmlExist = false;
                Logger.Error("Schema xml is not present for column : " + currentColumn.ColumnName);
                Logger.Error(ex);

            }

            try
            {
                if (bschemaXmlExist)
                {
                    // ShowInEditForm is copied as is into EditFormDisableColumn, so a value of
                    // "TRUE" sets this flag to true.
                    currentColumn.EditFormDisableColumn = false;
                    XmlNode node = doc.SelectSingleNode("/Field/@ShowInEditForm");
                    if (node != null)
                    {
                        currentColumn.EditFormDisableColumn = Convert.ToBoolean(node.Value);
                    }
                }
            }
            catch (XmlException ex)
            {
                bschemaXmlExist = false;
                Logger.Error("Schema xml is not present for column : " + currentColumn.ColumnName);
                Logger.Error(ex);

            }

            try
            {
                if (bschemaXmlExist)
                {
                    currentColumn.IsRequiredColumn = false;
                    // The same string is parsed again before Required is read, giving the same
                    // document as the first load.
                    doc.LoadXml(schemaXml);
                    XmlNode node = doc.SelectSingleNode("/Field/@Required");
                    if (node != null)
                    {
                        currentColumn.IsRequiredColumn = Convert.ToBoolean(node.Value);
                    }
                }
            }
            catch (XmlException ex)
            {
                bschemaXmlExist = false;
                Logger.Error("Schema xml is not present for column : " + currentColumn.ColumnName);
                Logger.Error(ex);

            }
        }
    }

    /// <summary>
    /// Groups column names under one ZaakType, identified by name and a GUID string.
    /// </summary>
    public class ZaakColumnRelation
    {
        public string ZaakTypeName { get; set; }
        public string ZaakTypeGuid { get; set; }
        public List<string> Columns { get; set; }
    }
}
