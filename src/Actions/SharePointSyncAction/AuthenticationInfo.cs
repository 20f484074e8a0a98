/*
 * Holds a user name, password and domain as settable strings, with no validation.
 */
namespace TestSyncLibrary.Actions.SharePointSyncAction
{
    public class AuthenticationInfo
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }
    }
}
