using Xunit;

namespace TestSyncLibrary.Tests
{
    /// <summary>
    /// Tests that use the in-memory SharePoint (process-wide state) run one after another;
    /// each calls SharePointFarm.Reset() first.
    /// </summary>
    [CollectionDefinition("SharePoint", DisableParallelization = true)]
    public class SharePointCollection
    {
    }
}
