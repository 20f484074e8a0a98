/*
 * Pairs an item id with a Path string under an int Id.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class ComponentList : Entity
    {
        public int ItemId { get; set; }
        public string Path { get; set; }

    }
}
