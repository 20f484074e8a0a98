/*
 * Reads Diagram rows by view, by start point, or in bulk, placing the int arguments directly into
 * the SQL text.
 */
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class DiagramRepository : AbstractRepository<Diagram, int>
    {
        public DiagramRepository(IGenericDatabase db)
            : base(db)
        {
        }

        public IEnumerable<Diagram> GetDiagram()
        {
            // TOP 1 with no ORDER BY returns whichever row the database yields first, and TOP is
            // SQL Server syntax.
            string query = "SELECT TOP 1 * FROM DIAGRAM ";
            return _db.GetWordData<Diagram>(query);
        }

        public IEnumerable<Diagram> GetDiagramByViewAndStartPoint(int viewId, int startPointItemId)
        {
            // Both ids must match; for example, view 3 and start point 12 returns only diagrams
            // that have that exact pair.
            string query = "SELECT * FROM Diagram D WHERE D.ViewId = " + viewId + " AND D.StartPointItemId = " + startPointItemId;
            return _db.GetWordData<Diagram>(query);
        }
        public IEnumerable<Diagram> GetDiagramsByStartPoint(int startPointItemId)
        {
            string query = "SELECT * FROM Diagram WHERE StartPointItemId = " + startPointItemId;
            return _db.GetWordData<Diagram>(query);
        }

        public IEnumerable<Diagram> GetAll()
        {
            // Only ID is selected, so every other Diagram property keeps its default;
            // GetDiagramsForView does the same.
            string query = "SELECT ID FROM DIAGRAM ";
            return _db.GetData<Diagram>(query, null);
        }

        public IEnumerable<Diagram> GetDiagramsForView(int viewID)
        {
            string query = "SELECT ID FROM Diagram WHERE ViewId = " + viewID;
            return _db.GetWordData<Diagram>(query);
        }
    }
}
