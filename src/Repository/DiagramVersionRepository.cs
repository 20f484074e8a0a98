using Dapper;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;
using System.Linq;

namespace TestSyncLibrary.Repository
{
    public class DiagramVersionRepository : AbstractRepository<DiagramVersion, int>, IDiagramVersionRepository<DiagramVersion, int>, IRepository<DiagramVersion, int>
    {
        public DiagramVersionRepository(IGenericDatabase db)
            : base(db)
        {
        }

        /// <summary>
        /// Calculates the next version number for a diagram based on existing versions
        /// </summary>
        /// <param name="diagramId">The ID of the diagram</param>
        /// <returns>The next version number to use</returns>
        public int GetNextVersionNumber(int diagramId)
        {
            // Create predicate to find all versions for this diagram
            IFieldPredicate fieldPredicate = Predicates.Field<DiagramVersion>(f => f.DiagramId, Operator.Eq, diagramId);

            // Get count of versions for this diagram
            int versionCount = _db.Count<DiagramVersion>(fieldPredicate);

            // Return next version number
            return versionCount + 1;
        }
    }
}
