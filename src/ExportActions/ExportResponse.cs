/*
 * Response types returned by the export actions. Each one adds result data to the status code and
 * message carried by AbstractResponse. Most constructors start their collections empty, so a
 * response nobody fills still serializes an empty list rather than null. GetAzureADMappingResponse
 * has no constructor, so its three lists stay null until assigned. ExportLogAction.Get fills
 * SharePointExportLogResponse.
 */
#region Imports

using TestSyncLibrary.Actions.CommonActions;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using static Dapper.SqlMapper;

#endregion

namespace ExportActions
{
    public class CSVExportMetaItemListResponse : AbstractResponse
    {
        public string FilePath { get; set; }
    }
    /// <summary>
    /// Carries both a structured result list and a raw string. XmlResponse is a public field rather
    /// than a property and starts as an empty string.
    /// </summary>
    public class XMLExportResponse : AbstractResponse
    {
        public IList<XMLExportOptionsDto> XMLExportResult { get; set; }
        public string XmlResponse;
        public XMLExportResponse()
        {
            XMLExportResult = new List<XMLExportOptionsDto>();
            XmlResponse = string.Empty;
        }
    }
    /// <summary>
    /// IsXmlExportCompeted is false until set, and the per-item statuses start as an empty list.
    /// </summary>
    public class XmlExportStatusResponse : AbstractResponse
    {
        public XmlExportStatusResponse()
        {
            XmlExportStatuses = new List<ExportStatusDto>();
        }
        public bool IsXmlExportCompeted { get; set; }
        public List<ExportStatusDto> XmlExportStatuses { get; set; }
    }
    public class CSVExportResponse : AbstractResponse
    {
        public string CustomGridExportResult { get; set; }

        /// <summary>
        /// The result starts as an empty string, so callers reading it never get null unless it is
        /// assigned null.
        /// </summary>
        public CSVExportResponse()
        {
            CustomGridExportResult = string.Empty;
        }
    }
    public class CustomGridExportResponse : AbstractResponse
    {
        public IList<ViewItemDto> Items { get; set; }

        public CustomGridExportResponse()
        {
            Items = new List<ViewItemDto>();
        }
    }
    public class SharePointItemsResponse : AbstractResponse
    {
        public IList<FirstLevelItemDto> Items { get; set; }

        public SharePointItemsResponse()
        {
            Items = new List<FirstLevelItemDto>();
        }
    }
    public class WebMethodGroupItemListResponse : AbstractResponse
    {
        public IList<FirstLevelItemDto> Items { get; set; }

        public WebMethodGroupItemListResponse()
        {
            Items = new List<FirstLevelItemDto>();
        }
    }
    public class RelatedItemListByItemIdResponse : AbstractResponse
    {
        public IList<ExportStatusDto> Items { get; set; }

        public RelatedItemListByItemIdResponse()
        {
            Items = new List<ExportStatusDto>();
        }
    }
    public class SharePointItemExportResponse : AbstractResponse
    {
        public int Id { get; set; }
    }
    /// <summary>
    /// ExportPercentage is zero until set, and the status list starts empty.
    /// </summary>
    public class SharePointItemExportStatusResponse : AbstractResponse
    {
        public List<ExportStatusDto> WebServiceExportResult { get; set; }

        public int ExportPercentage { get; set; }

        public SharePointItemExportStatusResponse()
        {
            WebServiceExportResult = new List<ExportStatusDto>();
        }
    }
    public class SharePointExportLogResponse : AbstractResponse
    {
        public List<ExportLogDto> ExportLogs { get; set; }

        /// <summary>
        /// ExportLogAction.Get assigns ExportLogs on every path, including failure, so this
        /// starting list is always replaced before that response is returned.
        /// </summary>
        public SharePointExportLogResponse()
        {
            ExportLogs = new List<ExportLogDto>();
        }
    }
    public class MetaItemPropertiesForSPColumnResponse : AbstractResponse
    {
        public IList<MIPropertyToSharePointColumnDto> MetaItemProperties { get; set; }

        public MetaItemPropertiesForSPColumnResponse()
        {
            MetaItemProperties = new List<MIPropertyToSharePointColumnDto>();
        }
    }
    public class WebApplicationItemListResponse : AbstractResponse
    {
        public IList<WebApplcationItemDto> Items { get; set; }

        public WebApplicationItemListResponse()
        {
            Items = new List<WebApplcationItemDto>();
        }
    }

    /// <summary>
    /// Adds no members, so callers read only the inherited status code and message.
    /// </summary>
    public class SyncAzureADResponse : AbstractResponse
    {
      
    }


    /// <summary>
    /// Without a constructor, AzureData, MetaitemProperties and SpColumnMappings are null unless
    /// set, so callers must check them before iterating.
    /// </summary>
    public class GetAzureADMappingResponse : AbstractResponse
    {
        public List<AzureADData> AzureData { get; set; }
        public List<MetaItemPropertyInformation> MetaitemProperties { get; set; }
        public List<string> SpColumnMappings { get; set; }
        
    }

    /// <summary>
    /// Returns one integer Id alongside the inherited status fields.
    /// </summary>
    public class AzureMappingCRUDResponse : AbstractResponse
    {
        public int Id { get; set; }
    }
}
