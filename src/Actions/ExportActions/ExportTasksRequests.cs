/*
 * Declares the request shapes for export, column and mapping operations. Every type except
 * ColumnSeqeunce derives from AbstractRequest and holds only auto-implemented properties, so there
 * is no validation or behavior here. Unset values keep the language defaults: 0 for numbers, false
 * for flags, and null for strings and lists. Several requests repeat the same StatusId,
 * ApplicationIds and start-point id fields, so a type change to one of them should be matched in
 * the others.
 */
using System;
using System.Collections.Generic;
using TestSyncLibrary.Actions.CommonActions;

namespace TestSyncLibrary.Actions.ExportActions
{
    /// <summary>
    /// Unlike every other type here, this does not derive from AbstractRequest; it is a bare row of
    /// ints plus one flag, all zero or false until assigned.
    /// </summary>
    public class ColumnSeqeunce
    {
        public int Id { get; set; }
        public int MetaItemSequence { get; set; }
        public int ParentCTSequence { get; set; }
        public int OwnCTSequence { get; set; }
        public int CategoryId { get; set; }
        public bool CustomColumn { get; set; }
    }

    public class SharePointViewExportRequest : AbstractRequest
    {
        public int StartPointViewId { get; set; }
        /// <summary>
        /// Not initialized, so on a newly constructed request this list is null rather than empty,
        /// and code that iterates it has to allow for that.
        /// </summary>
        public List<int> ApplicationIds { get; set; }
        public int ItemId { get; set; }
        public int MetaItemId { get; set; }
        public string ViewName { get; set; }
        public bool DoNotExportListItems { get; set; }
        /// <summary>
        /// StatusId is declared long here and in every other request that carries it, while the
        /// remaining identifiers in this document are int.
        /// </summary>
        public long StatusId { get; set; }
        public string ListName { get; set; }
        /// <summary>
        /// Free text; nothing in this type limits its length or content.
        /// </summary>
        public string ColSep { get; set; }
    }

    public class RelatedListCombineViewRequest : AbstractRequest
    {
        public int StartPointViewId { get; set; }
        public bool SingleItemExport { get; set; }
        public long StatusId { get; set; }
        /// <summary>
        /// Null until assigned, as with the other ApplicationIds lists.
        /// </summary>
        public List<int> ApplicationIds { get; set; }
        public int MetaItemId { get; set; }
        public int ExportListItemId { get; set; }
    }

    public class ListViewExportStatusRequest : AbstractRequest
    {
        public int StartPointViewId { get; set; }
        public List<int> ApplicationIds { get; set; }
        public long StatusId { get; set; }
    }

    /// <summary>
    /// Has no fields of its own, so only what AbstractRequest defines is carried.
    /// </summary>
    public class CSVExportMetaItemListRequest : AbstractRequest
    {
    }

    public class XMLExportRequest : AbstractRequest
    {
        public int ViewId { get; set; }
        public string ExportOption { get; set; }
        public int ItemId { get; set; }
    }

    /// <summary>
    /// Carries nothing beyond the AbstractRequest base.
    /// </summary>
    public class XmlExportStatusRequest : AbstractRequest
    {
    }

    public class CSVExportRequest : AbstractRequest
    {
        public int ViewId { get; set; }
        public int ViewStartItemId { get; set; }
    }

    public class CustomGridExportRequest : AbstractRequest
    {
        public int ViewId { get; set; }
        public int ViewStartItemId { get; set; }
    }

    public class WebmethodGroupItemsRequest : AbstractRequest
    {
        public int WSApplicationItemId { get; set; }
    }

    public class RelatedItemListByItemIdRequest : AbstractRequest
    {
        public int Id { get; set; }
        public bool SingleItemExport { get; set; }
        public long StatusId { get; set; }
        /// <summary>
        /// Null until assigned, not an empty list.
        /// </summary>
        public List<int> ApplicationIds { get; set; }
    }

    public class SharePointItemExportRequest : AbstractRequest
    {
        public int StartPointItemId { get; set; }
        public List<int> ApplicationIds { get; set; }
        public bool SingleItemExport { get; set; }
        public bool DoNotImportItems { get; set; }
        public long StatusId { get; set; }
        public bool CTColumnSync { get; set; }
    }

    public class SharePointItemExportStatusRequest : AbstractRequest
    {
        public int StartPointItemId { get; set; }
        public List<int> ApplicationIds { get; set; }
        public long StatusId { get; set; }
    }

    /// <summary>
    /// Carries nothing beyond the AbstractRequest base.
    /// </summary>
    public class SharePointExportLogRequest : AbstractRequest
    {
    }

    public class ExportLogListDeleteRequest : AbstractRequest
    {
        /// <summary>
        /// A single string rather than a list, so how several file names are packed into it is left
        /// to the code that writes and reads it.
        /// </summary>
        public string ExportLogFiles { get; set; }
    }

    public class ClearItemExportStatusCacheRequest : AbstractRequest
    {
        public long StatusId { get; set; }
    }

    public class MetaItemPropertyListForSPColumnRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public bool IgnoreIsInUseCheck { get; set; }
        public bool IncludeCategoryName { get; set; }
    }

    public class SPColumnPostRequest : AbstractRequest
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public bool IsColumnExported { get; set; }
        public int CTColumnMgmtId { get; set; }
        public bool IsCustomColumn { get; set; }
        public bool Checked { get; set; }
        public bool IsHiddenColumn { get; set; }
        public bool EditFormDisableColumn { get; set; }
        public bool IsRequiredColumn { get; set; }
        public bool IsInheritedColumn { get; set; }
        public bool VisibleOnNewForm { get; set; }
        public bool IsMetaItem { get; set; }
        /// <summary>
        /// Every flag in this request defaults to false, so a flag that is left unset cannot be
        /// told apart from one set to false.
        /// </summary>
        public bool UseRelatedItemForColumn { get; set; }
    }

    public class SPColumnSequencePostRequest : AbstractRequest
    {
        /// <summary>
        /// Ids are held as strings, unlike the int Id fields elsewhere. The List keeps entries in
        /// the order they were added, and the list is null until assigned.
        /// </summary>
        public List<string> PropertyIds { get; set; }
        public int ItemId { get; set; }
        public bool IsCustomColumn { get; set; }
        public int CategoryId { get; set; }
    }

    public class SPCustomColumnSequencePostRequest : AbstractRequest
    {
        /// <summary>
        /// Same string-id list as in SPColumnSequencePostRequest, also null until assigned.
        /// </summary>
        public List<string> PropertyIds { get; set; }
        public int ItemId { get; set; }
        public int CategoryId { get; set; }
    }

    public class WebServiceApplicationItemRequest : AbstractRequest
    {
        public int Id { get; set; }
    }
    public class SyncAzureAdRequest : AbstractRequest
    {
        public int ItemId { get; set; }
        /// <summary>
        /// IsCompleteSync and IsItemSync are independent flags, so this type allows both to be set,
        /// or neither.
        /// </summary>
        public bool IsCompleteSync { get; set; }

        public bool IsItemSync { get; set; }

        public int ApplicationId { get; set; }
        public int MetaItemId { get; set; }
    }

    public class GetAzureADMappingRequest : AbstractRequest
    {
        public int ItemMetaItemRelationId { get; set; }
    }

    public class CreateAzureADMappingRequest:AbstractRequest
    {
        public string Name { get; set; }
        /// <summary>
        /// Kept as raw text; nothing in this type parses it or checks that it is valid JSON.
        /// </summary>
        public string MappingJson { get; set; }
        public int ItemMetaItemRelationId { get; set; }
    }

    public class UpdateMappingJsonRequest:AbstractRequest
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string MappingJson { get; set; }
    }

    /// <summary>
    /// Carries nothing beyond the AbstractRequest base.
    /// </summary>
    public class AzureADImportStatusRequest:AbstractRequest
    {
    }
}
