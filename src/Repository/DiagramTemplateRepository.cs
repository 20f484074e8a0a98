/*
 * Repository for diagram templates, adding one query that returns the templates of a given TypeId.
 */
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class DiagramTemplateRepository : AbstractRepository<DiagramTemplate, int>
    {
        public DiagramTemplateRepository(IGenericDatabase db)
            : base(db)
        {
        }

        public IEnumerable<DiagramTemplate> GetByTypeId(int typeId)
        {
            // No Status filter is applied, so every row with that TypeId is returned.
            string query = "SELECT * FROM DiagramTemplate DT WHERE DT.TypeId = " + typeId;
            return _db.GetWordData<DiagramTemplate>(query);
        }
    }
}
