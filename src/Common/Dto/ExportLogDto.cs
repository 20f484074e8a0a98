namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// An export log file with the item it was written for and the user who ran the export;
/// FileName is the file's time stamp, formatted for display.
/// </summary>
public class ExportLogDto
{
    public int Id { get; set; }
    public string FileName { get; set; }
    public string FilePath { get; set; }
    public string ItemName { get; set; }
    public string MetaItemName { get; set; }
    public string UserName { get; set; }
}

/// <summary>
/// Result of one XML export option, as listed by XMLExportResponse.
/// </summary>
public class XMLExportOptionsDto
{
}
