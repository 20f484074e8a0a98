namespace TestSyncLibrary.Common
{
    /// <summary>
    /// Handle of the document database that the actions take in their constructors. No action
    /// queries it; callers pass null.
    /// </summary>
    public class MongoDatabase
    {
    }
}
