/*
 * Repository for ComponentList rows keyed by int, with no queries of its own beyond
 * AbstractRepository.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class ComponentListRepository : AbstractRepository<ComponentList, int>
    {
        public ComponentListRepository(IGenericDatabase db)
            : base(db)
        {
        }
    }
}
