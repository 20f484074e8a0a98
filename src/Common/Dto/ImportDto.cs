/*
 * Groups plain data shapes for imports: tenant and client settings for a directory connection,
 * directory attribute and user records, the file picked for a mapping, progress counts and a
 * listed task. None has behavior; all state lives in auto-properties that callers fill and read.
 */
using static System.Net.WebRequestMethods;

namespace TestSyncLibrary.Common.Dto;

public class ImportDto
{
    /// <summary>
    /// Const members are compile-time values shared by every instance, not instance properties, so
    /// serializers that write instance properties leave them out.
    /// </summary>
    public const string AuthString = "https://login.microsoftonline.com/";
    public const string ResourceUrl = "https://graph.windows.net";
    public string TenantName { get; set; }
    public string TenantId { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
}
public class AzureADData
{
    public int Id { get; set; }
    public string PropertyName { get; set; }
    public string PropertyType { get; set; }
    /// <summary>
    /// Nullable, so a directory attribute can be carried with no mapped property id.
    /// </summary>
    public int? MappedMetaItemPropertyId { get; set; }

}
public class AzureADUser
{
    public string DisplayName { get; set; }
    public string Mail { get; set; }
    public bool AccountEnabled { get; set; }
    public string Mobile { get; set; }
    public string PreferredLanguage { get; set; }
    public string Surname { get; set; }
    public string TelephoneNumber { get; set; }
    public string UserPrincipalName { get; set; }
    public string JobTitle { get; set; }
    public string Department { get; set; }

}
public class ImportFileDto
{
    public int MappingId { get; set; }
    public string FileName { get; set; }
}
public class ImportStatusDto
{
    public string FileName { get; set; }
    public int TotalRecords { get; set; }
    public int ProcessedRecords { get; set; }
    public string Status { get; set; }
}
public class ImportTaskDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Image { get; set; }
    public bool bViewAdded { get; set; }
 }
