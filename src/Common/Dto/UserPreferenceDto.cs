using System.Text.Json;
using System.Text.Json.Serialization;

namespace TestSyncLibrary.Common.Dto;

/// <summary>
/// A user's preferences, stored as JSON on the user's preference row. Entries this class does
/// not name are kept in ExtensionData, so they survive a read and write of the row.
/// </summary>
public class UserPreferenceDto
{
    public List<RolePreference> RolePreferences { get; set; }

    [JsonExtensionData]
    public Dictionary<string, JsonElement> ExtensionData { get; set; }
}

/// <summary>
/// How many times the user picked a role.
/// </summary>
public class RolePreference
{
    public int RoleId { get; set; }
    public int Count { get; set; }
}

/// <summary>
/// A property category that a user role may see.
/// </summary>
public class UserRoleCategoryPermissionDto
{
    public int Id { get; set; }
    public int ItemId { get; set; }
    public int CategoryId { get; set; }
    public string CategoryName { get; set; }
    public string UserName { get; set; }
}
