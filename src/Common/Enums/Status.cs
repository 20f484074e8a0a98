namespace TestSyncLibrary.Common.Enums
{
    /// <summary>
    /// Further states in the Status JSON of items and words. The numbers continue those of
    /// EntityStatus and WordStatus (1 Created ... 8 Disconnected), so a state keeps one number
    /// whichever enum names it.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Ready (a task step that is done)
        /// </summary>
        Ready = 9,

        /// <summary>
        /// Archived
        /// </summary>
        Archived = 10,
    }
}
