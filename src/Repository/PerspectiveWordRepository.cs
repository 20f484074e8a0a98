/*
 * Reads the live word links of one perspective, attaching each link's Word row through a Dapper
 * multi-map and folding repeated rows into one object per link id.
 */
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Interfaces;
using TestSyncLibrary.Repository.Models;
using System.Text;

namespace TestSyncLibrary.Repository
{
    public class PerspectiveWordRepository : AbstractRepository<PerspectiveWord, int>, IPerspectiveWordRepository
    {
        private IDatabase? dbCon;
        public PerspectiveWordRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }


        /// <summary>
        /// Get PerspectiveWord with word
        /// </summary>
        /// <param name="perspectiveId"></param>
        /// <returns>IEnumerable<PerspectiveWord></returns>
        public IEnumerable<PerspectiveWord?> Get_WithWord(int perspectiveId)
        {
            // The aliased W.Id AS WordId is the split column, so the Word part starts there and
            // receives its id under WordId rather than Id.
            var query = new StringBuilder("SELECT PW.Id, PW.PerspectiveId, PW.WordId, PW.WordPurpose, PW.Status, ");
            query.Append(" W.Id AS WordId, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture");
            query.Append(" FROM PerspectiveWord PW ");
            query.Append(" LEFT JOIN Word W ON W.Id = PW.WordId ");
            query.Append(" WHERE PW.Status NOT LIKE '%\":4,%' ");
            query.Append(" AND PW.PerspectiveId = " + perspectiveId.ToString());

            Dictionary<int, PerspectiveWord> lookup = new Dictionary<int, PerspectiveWord>();
            // The lookup keeps one instance per PerspectiveWord Id, and Distinct removes the
            // repeats the map returns for each row.
            return dbCon.Connection.Query<PerspectiveWord, Word, PerspectiveWord>(query.ToString(), (PW, W) =>
            {
                if (!lookup.TryGetValue(PW.Id, out var p))
                {
                    lookup.Add(PW.Id, PW);
                    p = PW;
                }
                p.Word = W;
                // The Word's own Id is not mapped, so it is copied from the link's WordId. The
                // check skips this when the left join found no Word.
                if (p.Word != null)
                    p.Word.Id = p.WordId;
                return p;
            }, splitOn: "WordId").Distinct();
        }
    }
}
