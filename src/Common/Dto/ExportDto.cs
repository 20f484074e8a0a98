using System.IO;

namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// Settings and running state of one SharePoint export: target URLs, credentials, the export
/// setting values read from the application item, and what the export collects on the way.
/// The lists start empty so that the export can add to them and the managers can read them
/// without a null check.
/// </summary>
public class ExportDto
{
    public ExportDto()
    {
        LezenGroup = new List<string>();
        BijdragenGroup = new List<string>();
        VolledigGroup = new List<string>();
        ContenttypeSubscribers = new List<string>();
        RelatedSitesForContentType = new List<string>();
        ContentTypeToLibraryDtos = new List<ContentTypeToLibraryDto>();
        EnterpriseFieldDtos = new List<EnterpriseFieldDto>();
    }

    #region Connection
    public string ContentHubUrl { get; set; }
    public string SharePointPublicUrl { get; set; }
    public string ProjectenSiteCollectionUrl { get; set; }
    public string StartPortalUrl { get; set; }
    public string EcrSiteUrl { get; set; }
    public bool IsOnlineEnvironment { get; set; }
    public string UseName { get; set; }
    public string Password { get; set; }
    public string Domain { get; set; }
    /// <summary>
    /// When true, UseName and Password are an app id and secret rather than a user account.
    /// </summary>
    public bool UseApplication { get; set; }
    #endregion

    #region Export settings
    public string ProjectsPath { get; set; }
    public string EnterpriseProjectType { get; set; }
    public string CasesLibName { get; set; }
    public string ZakenGuidsListName { get; set; }
    public string MasterPageName { get; set; }
    public string ZaakWorkFlowName { get; set; }
    public string ChecklistCTName { get; set; }
    public string PlanningListGroupColumnName { get; set; }
    public string CTCategoryMappingList { get; set; }
    public string ColumnCategoryMappingList { get; set; }
    public string SyncSiteList { get; set; }
    public List<string> LezenGroup { get; set; }
    public List<string> BijdragenGroup { get; set; }
    public List<string> VolledigGroup { get; set; }
    public List<string> ContenttypeSubscribers { get; set; }
    public bool ExecuteTimerJob { get; set; }
    public bool ShowDocumentOnLibrary { get; set; }
    public bool ChangeLeftNavigation { get; set; }
    #endregion

    #region Running state
    public StreamWriter LogFile { get; set; }
    public DateTime siteExportTime { get; set; }
    public bool IsItemPublishedToHub { get; set; }
    public bool IsItemPublishedToSiteCollection { get; set; }
    public bool IsDocumentCT { get; set; }
    public string DocumentTemplateUrl { get; set; }
    public List<string> RelatedSitesForContentType { get; set; }
    /// <summary>
    /// Content types to apply to libraries once the content type sync timer job has run.
    /// </summary>
    public List<ContentTypeToLibraryDto> ContentTypeToLibraryDtos { get; set; }
    public List<EnterpriseFieldDto> EnterpriseFieldDtos { get; set; }
    /// <summary>
    /// The list view being exported by an export definition entry; null when none is pending.
    /// </summary>
    public ListViewExportDto ListExportDto { get; set; }
    #endregion
}

/// <summary>
/// A SharePoint list built from a combined view: its columns, its rows and the list and view
/// ids that earlier exports gave it. Stored as JSON in the application export log.
/// </summary>
public class ListViewExportDto
{
    public ListViewExportDto()
    {
        CombineViewColumns = new List<CombineColumnDto>();
        SharePointListItems = new List<SharePointListItemDto>();
    }
    public int MetaItemId { get; set; }
    public string MetaItemName { get; set; }
    public int CombineViewId { get; set; }
    public string ListViewName { get; set; }
    public string ListGuid { get; set; }
    public string ViewGuid { get; set; }
    public bool ShowOnQuickLaunch { get; set; }
    public List<CombineColumnDto> CombineViewColumns { get; set; }
    public List<SharePointListItemDto> SharePointListItems { get; set; }
}

/// <summary>
/// One column of a combined-view list; InternalName is the SharePoint field name once created.
/// </summary>
public class CombineColumnDto
{
    public int ColumnId { get; set; }
    public string ColumnName { get; set; }
    public string ColumnType { get; set; }
    public string ColumnOriginalType { get; set; }
    public string DefaultValue { get; set; }
    public string ChoiceXml { get; set; }
    public string InternalName { get; set; }
    public int Sequence { get; set; }
}

/// <summary>
/// One row of a combined-view list: column values by name, a key built from them, and the
/// SharePoint list item id once the row exists there.
/// </summary>
public class SharePointListItemDto
{
    public int ListItemId { get; set; }
    public int ListItemGuid { get; set; }
    public string uniqueID { get; set; }
    public Dictionary<string, string> dicListItems { get; set; }
}

/// <summary>
/// An enterprise field value written to a project site.
/// </summary>
public class EnterpriseFieldDto
{
    public string FieldName { get; set; }
    public string FieldType { get; set; }
    public string Value { get; set; }
}

/// <summary>
/// A content type waiting to be applied to a library of a site.
/// </summary>
public class ContentTypeToLibraryDto
{
    public string contentTypeId { get; set; }
    public Guid listId { get; set; }
    public string baseUrl { get; set; }
}
