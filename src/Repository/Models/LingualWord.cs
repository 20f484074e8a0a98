/*
 * A named text value for one culture string.
 */
namespace TestSyncLibrary.Repository.Models
{
    public class LingualWord : Entity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Culture { get; set; }

    }
}
