namespace TestSyncLibrary.DapperExtensions
{
    /// <summary>
    /// The two bounds of a between predicate.
    /// </summary>
    public struct BetweenValues
    {
        public object Value1 { get; set; }
        public object Value2 { get; set; }
    }
}
