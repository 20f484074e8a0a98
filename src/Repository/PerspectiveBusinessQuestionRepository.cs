/*
 * Gives PerspectiveBusinessQuestion the inherited repository operations over the given database,
 * with no queries of its own.
 */
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Repository
{
    public class PerspectiveBusinessQuestionRepository : AbstractRepository<PerspectiveBusinessQuestion, int>
    {
        public PerspectiveBusinessQuestionRepository(IGenericDatabase db) : base(db)
        {
        }
    }
}
