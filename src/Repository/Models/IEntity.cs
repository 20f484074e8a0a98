/*
 * Gives an entity an Id of whatever key type it chooses.
 */
namespace TestSyncLibrary.Repository.Models
{
    public interface IEntity<TKey>
    {
        TKey Id { get; set; }
    }
}
