/*
 * Reads EnterpriseWord rows for one enterprise, either filtered by word purpose through _db or
 * joined with their Word through Dapper on dbCon's connection. Both methods skip rows whose Status
 * contains `":4,`.
 */
using System.Text;
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class EnterpriseWordRepository : AbstractRepository<EnterpriseWord, int>
    {
        private IDatabase dbCon;

        public EnterpriseWordRepository(IGenericDatabase db)
            : base(db)
        {
            dbCon = db as IDatabase;
        }

        public IEnumerable<EnterpriseWord> GetEnterpriseWord(int enterpriseId, int wordPurpose)
        {
            string query = string.Format("select * from EnterpriseWord where EnterpriseId = {0}EnterpriseId and WordPurpose = {0}WordPurpose and Status not like '%\":4,%' ", ParameterPrefix);
            var parameters = new DynamicParameters();
            parameters.Add("@EnterpriseId", enterpriseId);
            parameters.Add("@WordPurpose", wordPurpose);
            return _db.GetData<EnterpriseWord>(query, parameters);
        }

        public IEnumerable<EnterpriseWord> Get_WithWord(int enterpriseId)
        {
            StringBuilder query = new StringBuilder(@"SELECT EW.Id, EW.EnterpriseId, EW.WordId, EW.WordPurpose, EW.Status, ");
            query.Append(" W.Id AS WordId, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture");
            query.Append(" FROM EnterpriseWord EW ");
            query.Append(" LEFT JOIN Word W ON W.Id = EW.WordId ");
            query.Append(" WHERE EW.Status NOT LIKE '%\":4,%' ");
            // Needs dbCon, which is set only when the constructor received an IDatabase; the
            // enterprise id goes straight into the SQL text.
            query.Append(" AND EW.EnterpriseId = " + enterpriseId);


            var lookup = new Dictionary<int, EnterpriseWord>();
            // W.Id is aliased WordId, so splitOn WordId starts Word at that alias and W.Id never
            // reaches Word.Id. The mapper therefore copies EnterpriseWord.WordId into it. The left
            // join leaves Word null when no Word matches, which is why the copy is guarded.
            return dbCon.Connection.Query<EnterpriseWord, Word, EnterpriseWord>(query.ToString(), (EW, W) =>
            {
                EnterpriseWord ent;
                if (!lookup.TryGetValue(EW.Id, out ent))
                {
                    lookup.Add(EW.Id, EW);
                    ent = EW;
                }
                ent.Word = W;
                if (ent.Word != null)
                    ent.Word.Id = ent.WordId;
                return ent;
            }, splitOn: "WordId").Distinct();
        }
    }
}
