/*
 * Adds to the generic repository a lookup of the next version number for one diagram id.
 */
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public interface IDiagramVersionRepository<T, IdType> : IRepository<T, IdType>
                                                        where T : EntityBase<IdType>
    {
        int GetNextVersionNumber(int diagramId);
    }
}
