using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository.Interfaces
{
    /// <summary>
    /// Perspective words with their Word records.
    /// </summary>
    public interface IPerspectiveWordRepository : IRepository<PerspectiveWord, int>
    {
    }
}
