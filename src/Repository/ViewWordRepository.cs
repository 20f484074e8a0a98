/*
 * Exposes the base repository operations for ViewWord rows keyed by int and adds no queries of its
 * own.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class ViewWordRepository : AbstractRepository<ViewWord, int>
    {
        public ViewWordRepository(IGenericDatabase db) : base(db)
        {
        }
    }
}
