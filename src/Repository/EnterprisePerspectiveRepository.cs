/*
 * Reads EnterprisePerspective rows, which pair a host enterprise with an optional perspective,
 * looked up by enterprise, by perspective or by meta item. The "Sense" queries select rows whose
 * PerspectiveId is null, reached through MetaItemEnterprisePerspective links. Most queries go
 * through _db, while IsSenseMetaitemExists runs raw SQL on dbCon's connection.
 */
using System.Text;
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class EnterprisePerspectiveRepository : AbstractRepository<EnterprisePerspective, int>
    {
        /// <summary>
        /// Set from the constructor's argument with an as-cast, so it is null when that database is
        /// not an IDatabase.
        /// </summary>
        private IDatabase dbCon;

        public EnterprisePerspectiveRepository(IGenericDatabase db)
            : base(db)
        {
            dbCon = db as IDatabase;
        }

        public IEnumerable<EnterprisePerspective> GetListOfEnterprisePerspective(int? enterpriseId, int? perspectiveId)
        {
            string query = string.Empty;
            var parameters = new DynamicParameters();
            // A null perspectiveId needs IS NULL because "= NULL" never matches in SQL; for
            // example, (7, null) returns host 7's rows that have no perspective. A null
            // enterpriseId is still bound and matches no row.
            if (perspectiveId.HasValue)
            {
                query = string.Format("select * from EnterprisePerspective where HostEnterpriseId = {0}EnterpriseId and PerspectiveId = {0}PerspectiveId", ParameterPrefix);
                parameters.Add("@EnterpriseId", enterpriseId);
                parameters.Add("@PerspectiveId", perspectiveId);
            }
            else
            {
                query = string.Format("select * from EnterprisePerspective where HostEnterpriseId = {0}EnterpriseId and PerspectiveId IS NULL", ParameterPrefix);
                parameters.Add("@EnterpriseId", enterpriseId);
            }
            return _db.GetData<EnterprisePerspective>(query, parameters);
        }

        public IEnumerable<EnterprisePerspective> GetListOfEnterpriseForSenseMetaItem()
        {
            string query = "select * from EnterprisePerspective where PerspectiveId is null";
            return _db.GetWordData<EnterprisePerspective>(query);
        }

        public IEnumerable<EnterprisePerspective> GetListOfSenseMetaitems(int metaitemId)
        {
            StringBuilder query = new StringBuilder("SELECT * from EnterprisePerspective WHERE PerspectiveId IS NULL");
            query.Append(" AND Id IN ( SELECT EnterprisePerspectiveId FROM MetaItemEnterprisePerspective");
            query.Append(" WHERE	Status NOT LIKE '%\":4,%' ");
            query.Append(" AND MetaitemId=" + metaitemId + ")");
            return _db.GetWordData<EnterprisePerspective>(query.ToString());
        }

        public bool IsSenseMetaitemExists(int metaitemId)
        {
            // T-SQL IF/ELSE that yields a single 1 or 0, which is read as a bool. Unlike
            // GetListOfSenseMetaitems, link rows are counted whatever their Status.
            StringBuilder query = new StringBuilder(" IF ( SELECT COUNT(1)  ");
            query.Append(" FROM EnterprisePerspective EP ");
            query.Append(" INNER JOIN MetaItemEnterprisePerspective MEP ON EP.Id = MEP.EnterprisePerspectiveId AND MetaitemId=" + metaitemId);
            query.Append(" WHERE PerspectiveId IS NULL");
            query.Append(" ) > 0 SELECT  1 ELSE SELECT  0 ");
            // Requires dbCon, which is set only when the constructor received an IDatabase.
            return dbCon.Connection.Query<bool>(query.ToString()).FirstOrDefault();
        }

        public IEnumerable<EnterprisePerspective> GetByMetaItem(int metaItemId)
        {
            // Same as GetListOfSenseMetaitems without the PerspectiveId IS NULL condition, so rows
            // both with and without a perspective are returned.
            StringBuilder query = new StringBuilder("SELECT * FROM EnterprisePerspective WHERE ");
            query.Append(" Id IN ( SELECT EnterprisePerspectiveId FROM MetaItemEnterprisePerspective");
            query.Append(" WHERE Status NOT LIKE '%\":4,%' ");
            query.Append(" AND MetaitemId=" + metaItemId + ")");

            return _db.GetWordData<EnterprisePerspective>(query.ToString());
        }

        public EnterprisePerspective GetEnterpriseIdFromPerspective(int perspectiveId)
        {
            StringBuilder query = new StringBuilder(string.Format("SELECT * FROM EnterprisePerspective WHERE PerspectiveId = {0}PerspectiveId", ParameterPrefix));
            var arguments = new DynamicParameters();
            arguments.AddDynamicParams(new { PerspectiveId = perspectiveId });
            // FirstOrDefault gives the first match, or null when no row has this perspective.
            return _db.GetData<EnterprisePerspective>(query.ToString(), arguments).FirstOrDefault();
        }

        public IEnumerable<EnterprisePerspective> GetEnterpriseAsPerRights(int EnterpriseId)
        {
            StringBuilder query = new StringBuilder("select * from EnterprisePerspective ");
            // Ids of 1 or less leave the query unfiltered, so every row is returned; an id of 4
            // returns only rows hosted by enterprise 4.
            if (EnterpriseId > 1)
            {
                query.Append(" WHERE HostEnterpriseId = " + EnterpriseId);
            }
            return _db.GetWordData<EnterprisePerspective>(query.ToString());
        }
    }
}
