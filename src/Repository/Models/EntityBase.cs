/*
 * Gives each model an Id of a chosen type; Entity fixes it to int.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class EntityBase<IdType> : IEntity<IdType>
    {
        public IdType Id { get; set; }
    }
    public class Entity : EntityBase<int>
    {
    }
}
