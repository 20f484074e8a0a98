/*
 * Gives PerspectiveGuidingStatement the inherited repository operations over the given database
 * and adds no queries.
 */
using TestSyncLibrary.Repository.Models;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.Repository
{
    public class PerspectiveGuidingStatementRepository : AbstractRepository<PerspectiveGuidingStatement, int>
    {
        public PerspectiveGuidingStatementRepository(IGenericDatabase db) : base(db)
        {
        }
    }
}
