/*
 * Reads RelaventRelation rows that link perspectives, either every relation touching one
 * perspective or those in one direction between two, skipping rows whose Status matches the shared
 * NOT LIKE pattern.
 */
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class PerspectiveRelationRepository : AbstractRepository<RelaventRelation, int>
    {
        public PerspectiveRelationRepository(IGenericDatabase db) : base(db)
        {
        }

        public IEnumerable<RelaventRelation> GetAllPerspectiveRelaventRelations(int perspectiveId)
        {
            // The parentheses group the two perspective tests before the Status condition; without
            // them, "A OR B AND C" parses as "A OR (B AND C)", so rows matching FromPerspectiveId
            // would return regardless of Status.
            StringBuilder query = new StringBuilder("SELECT * FROM RelaventRelation RR WHERE (RR.FromPerspectiveId = " + perspectiveId);
            query.Append(" OR RR.ToPerspectiveId = " + perspectiveId);
            query.Append(") AND RR.Status NOT LIKE '%\":4,%'");
            return _db.GetWordData<RelaventRelation>(query.ToString());
        }

        public IEnumerable<RelaventRelation> GetPerspectiveRelations(int fromPerspectiveId, int toPerspectiveId)
        {
            // Direction matters: only relations going from fromPerspectiveId to toPerspectiveId
            // match.
            StringBuilder query = new StringBuilder("SELECT * FROM RelaventRelation RR WHERE RR.FromPerspectiveId = " + fromPerspectiveId);
            query.Append(" AND RR.ToPerspectiveId = " + toPerspectiveId);
            query.Append(" AND RR.Status NOT LIKE '%\":4,%' ");
            return _db.GetWordData<RelaventRelation>(query.ToString());
        }
    }
}
