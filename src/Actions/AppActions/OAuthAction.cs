using TestSyncLibrary.Actions.Common;

namespace TestSyncLibrary.Actions.AppActions
{
    /// <summary>
    /// OAuth action. WebShopAction only declares a field of this type and never creates or calls
    /// it, so the class has no members of its own.
    /// </summary>
    public class OAuthAction : AbstractAction
    {
    }
}
