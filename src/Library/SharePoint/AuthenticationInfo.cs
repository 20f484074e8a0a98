/*
 * Holds a user name, password and domain as three settable strings.
 */
namespace TestSyncLibrary.Library.SharePoint;

public class AuthenticationInfo
{
    public string UserName { get; set; }
    public string Password { get; set; }
    public string Domain { get; set; }
}
