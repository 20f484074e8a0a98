namespace TestSyncLibrary.DapperExtensions
{
    /// <summary>
    /// Several predicates whose result sets are read in one round trip.
    /// </summary>
    public class GetMultiplePredicate
    {
    }
}
