/*
 * Orders results by one property name, either ascending or descending.
 */
namespace TestSyncLibrary.DapperExtensions.Interfaces
{
    public interface ISort
    {
        string PropertyName { get; set; }
        bool Ascending { get; set; }
    }

}
