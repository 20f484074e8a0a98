/*
 * Loads perspectives together with their words and host enterprises, and checks whether a
 * perspective name is already taken. The list and single-perspective reads append a WHERE clause
 * to the shared select from GetPerspectiveQuery. They then pass the text to ExecuteSQL, which has
 * Dapper split each joined row into perspective, word and host parts and folds the rows into one
 * Perspective per id. The other methods build their own SQL, either on the IDatabase connection or
 * through the inherited _db helpers. Methods that need the direct connection check dbCon first and
 * skip the query when it is null.
 */
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Interfaces;
using TestSyncLibrary.Repository.Models;
using System.Data;
using System.Text;

namespace TestSyncLibrary.Repository
{
    public class PerspectiveRepository : AbstractRepository<Perspective, int>
    {
        /// <summary>
        /// Set only when the database passed in implements IDatabase; when it is null, the methods
        /// that check it return an empty Perspective, an empty list or null without querying.
        /// </summary>
        private IDatabase? dbCon;
        public PerspectiveRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }
        /// <summary>
        /// The joins give one row per word and host pair; ExecuteSQL folds them into a single
        /// object, so Distinct with FirstOrDefault yields that object, or null when no row has this
        /// id.
        /// </summary>
        public Perspective? GetPerspective(int perspectiveId)
        {
            if (dbCon != null)
            {
                var query = GetPerspectiveQuery();
                query.Append(" WHERE P.Id=" + perspectiveId.ToString());
                return ExecuteSQL(query).Distinct().FirstOrDefault();
            }
            return new Perspective();
        }
        public IEnumerable<Perspective>? GetPerspectivesByEnterprise(int enterpriseId)
        {
            if (dbCon != null)
            {
                var query = GetPerspectiveQuery();
                // Rows whose Status text matches this pattern are left out, here and in the other
                // status-filtered queries.
                query.Append(" WHERE P.STATUS NOT LIKE '%\":4,%' ");
                // Only ids above 1 filter by host. For example, 0 or 1 return every remaining
                // perspective, including ones with no EnterprisePerspective row, while 7 keeps
                // only perspectives hosted by enterprise 7.
                if (enterpriseId > 1)
                {
                    query.Append(" AND EP.HostEnterpriseId = " + enterpriseId.ToString());
                }
                return ExecuteSQL(query).Distinct();
            }
            return new List<Perspective>();
        }

        public IEnumerable<Perspective>? GetAllPerspective()
        {
            if (dbCon != null)
            {
                var query = GetPerspectiveQuery();
                // Requires at least one host link, so perspectives without an
                // EnterprisePerspective row are dropped, unlike GetPerspectivesByEnterprise called
                // with 1.
                query.Append(" WHERE P.STATUS NOT LIKE '%\":4,%' AND EP.HostEnterpriseId IS NOT NULL");
                return ExecuteSQL(query).Distinct();
            }
            return new List<Perspective>();
        }

        //This function is used for get all perspectives of particular enterprise
        public IEnumerable<Perspective>? GetPerspectivesOfEnterprise(int enterpriseId)
        {
            if (dbCon != null)
            {
                var query = GetPerspectiveQuery();
                query.Append(" WHERE P.STATUS NOT LIKE '%\":4,%' ");
                // Filters by host for every id, so 0 or 1 are matched literally rather than
                // meaning all.
                query.Append(" AND EP.HostEnterpriseId=" + enterpriseId.ToString());
                return ExecuteSQL(query).Distinct();
            }
            return new List<Perspective>();
        }

        public IEnumerable<PerspectiveWord?>? GetPerspectivesByIds(List<int> perspectiveIds)
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("select PW.Id,PW.PerspectiveId,PW.WordId,PW.WordPurpose,PW.Status,W.Value,W.Id,W.SemanticWordId,w.ExportId,W.LanguageCulture ");
                query.Append(" from PerspectiveWord PW ");
                // The inner join keeps only WordPurpose 1 links that are not status-excluded, so
                // perspectives lacking such a word add no rows.
                query.Append(" inner join Word W on PW.WordId=W.Id and PW.WordPurpose=1 and PW.Status not like '%\":4,%' ");
                // Dapper expands the pIds array into one parameter per element for the IN list;
                // ParameterPrefix supplies the provider's parameter marker.
                query.Append(string.Format(" where PW.PerspectiveId in {0}pIds ", ParameterPrefix));

                Dictionary<int, PerspectiveWord> lookup = new Dictionary<int, PerspectiveWord>();
                // Rows with the same PerspectiveWord Id reuse the first instance, and Distinct
                // collapses the repeats; splitting on Value hands W.Value and the columns after it
                // to the Word object.
                return dbCon.Connection.Query<PerspectiveWord, Word, PerspectiveWord>(query.ToString(), (perspectiveWord, word) =>
                {
                    if (!lookup.TryGetValue(perspectiveWord.Id, out var w))
                    {
                        lookup.Add(perspectiveWord.Id, perspectiveWord);
                        w = perspectiveWord;
                    }
                    w.Word = word;
                    return w;
                }, new { pIds = perspectiveIds.ToArray() }, splitOn: "Value").Distinct();
            }

            // Returns null rather than an empty list when there is no IDatabase connection.
            return null;
        }

        public bool IsPerspectiveExistsWithName(string perspectiveName, int perspectiveId, int enterpriseId)
        {
            var query = new StringBuilder();

            query.Append("SELECT P.Id ");
            query.Append("FROM Perspective P ");
            query.Append("LEFT JOIN PerspectiveWord PW ON P.Id = PW.PerspectiveId AND  PW.STATUS NOT LIKE '%\":4,%' ");
            query.Append("LEFT JOIN Word W ON PW.WordId = W.Id  ");
            query.Append("LEFT JOIN EnterprisePerspective EP ON EP.PerspectiveId = P.Id ");
            query.Append("WHERE P.STATUS NOT LIKE '%\":4,%' ");
            // The name is lowercased in C# either way; Lower is applied to the column only when
            // isSql is false. With LIKE, % or _ in the name act as wildcards.
            query.Append(string.Format("AND " + (isSql ? "W.Value" : "Lower(W.Value)") + " LIKE {0}PerspectiveName ", ParameterPrefix));
            // Skips the perspective being checked, so keeping its own name is not reported as a
            // clash.
            query.Append(string.Format("AND P.Id <> {0}PerspectiveId ", ParameterPrefix));
            query.Append(string.Format("AND EP.HostEnterpriseId = {0}EnterPriseId ", ParameterPrefix));
            
            var parameters = new DynamicParameters();
            parameters.AddDynamicParams(new { PerspectiveName = perspectiveName.ToLower() });
            parameters.AddDynamicParams(new { PerspectiveId = perspectiveId });
            parameters.AddDynamicParams(new { EnterPriseId = enterpriseId });
                        
            // Any returned row means another live perspective of this host enterprise already has
            // a word matching the name.
            return _db.GetData<object>(query.ToString(), parameters).Count() > 0;
        }

        public PerspectiveWord? GetPerspectiveWord(int perspectiveId, int wordPurpose)
        {
            var query = new StringBuilder();
            query.Append("SELECT PW.* ");
            query.Append("FROM Perspective P ");
            query.Append("LEFT JOIN PerspectiveWord PW ON P.Id = PW.PerspectiveId AND PW.STATUS NOT LIKE '%\":4,%' ");
            query.Append(" WHERE P.Id="+ perspectiveId.ToString());
            // Filtering on a PW column in WHERE drops perspectives without a matching word, so the
            // left join acts as an inner join here.
            query.Append(" AND PW.WordPurpose=" + wordPurpose.ToString());

            return _db
                   .GetWordData<PerspectiveWord>(query.ToString()).Distinct().FirstOrDefault();
        }

        /// <summary>
        /// The lookup lives only for one call, and Dapper runs the map for every row. The same
        /// Perspective is returned once per row, which is why callers apply Distinct. Words are
        /// added only if their Id is new, and host ids are added only if they are above zero and
        /// not yet listed.
        /// </summary>
        private IEnumerable<Perspective> ExecuteSQL(StringBuilder query)
        {
            Dictionary<int, Perspective> lookup = new Dictionary<int, Perspective>();
            return dbCon.Connection.Query<Perspective, PerspectiveWord, dynamic, Perspective>(query.ToString(), (P, PW, EP) =>
            {
                if (!lookup.TryGetValue(P.Id, out var p))
                {
                    lookup.Add(P.Id, P);
                    p = P;
                }
                if (!p.Words.Any(a => a.Id.Equals(PW.Id)))
                {
                    p.Words.Add(PW);
                }
                // The host part arrives as a dynamic row. Copying it into a case-insensitive
                // dictionary reads HostEnterpriseId whatever casing the provider gives the column
                // name, and a null part counts as 0.
                int hostIds = (object)EP == null ? 0 : Convert.ToInt32(((IDictionary<string, object>)new Dictionary<string, object>((IDictionary<string, object>)EP, StringComparer.OrdinalIgnoreCase))["HOSTENTERPRISEID"]);
                if (hostIds > 0 && !p.Enterprises.Contains(hostIds))
                {
                    p.Enterprises.Add(hostIds);
                }
                return p;
            }, splitOn: "PerspectiveId,HostEnterpriseId");
        }

        /// <summary>
        /// Column order matters: the PerspectiveId and HostEnterpriseId columns are where
        /// ExecuteSQL's splitOn starts the word and host parts. The text ends after the joins so
        /// callers can append their own WHERE.
        /// </summary>
        private StringBuilder GetPerspectiveQuery()
        {
            var query = new StringBuilder("SELECT P.Id, P.SelfEnterpriseId, P.Style, P.Id AS PerspectiveId, PW.WordId AS PerspectiveWordId, PW.PerspectiveId,PW.Id,PW.WordId, PW.WordPurpose,PW.Status, EP.HostEnterpriseId  ");
            query.Append("FROM Perspective P ");
            query.Append("LEFT JOIN PerspectiveWord PW ON P.Id=PW.PerspectiveId AND PW.STATUS NOT LIKE '%\":4,%' ");
            query.Append("LEFT JOIN EnterprisePerspective EP ON EP.PerspectiveId = P.Id AND EP.PerspectiveId IS NOT NULL  ");
            return query;
        }
        public IEnumerable<Perspective> GetPerspectivesByEnterpriseAndMetaitem(int enterpriseId, int metaitemId)
        {
           if (dbCon != null)
            {
                // Column aliases set where the word part starts (PerspectiveId) and where the Word
                // part starts (PerspectiveWordId), matching the splitOn below.
                var query = new StringBuilder("SELECT P.Id, P.SelfEnterpriseId, P.Style, P.Id AS PerspectiveId, PW.WordId, PW.PerspectiveId,PW.Id,PW.WordId, PW.WordPurpose,PW.Status, W.Id As PerspectiveWordId, W.Id, W.Value, W.ExportId  ");
                query.Append("FROM Perspective P ");
                query.Append("LEFT JOIN PerspectiveWord PW ON P.Id=PW.PerspectiveId AND PW.STATUS NOT LIKE '%\":4,%' ");
                query.Append("LEFT JOIN EnterprisePerspective EP ON EP.PerspectiveId = P.Id AND EP.PerspectiveId IS NOT NULL  ");
                query.Append("LEFT JOIN Word W on PW.WordId=W.Id and PW.WordPurpose=1 and PW.Status not like '%\":4,%' ");
                // The WHERE conditions on EP and MEP remove rows without a host or meta item link,
                // so only perspectives tied to both ids come back.
                query.Append("LEFT JOIN MetaItemEnterprisePerspective MEP ON EP.Id = MEP.EnterprisePerspectiveId ");
                query.Append(" WHERE P.STATUS NOT LIKE '%\":4,%' ");
                query.Append(string.Format(" AND EP.HostEnterpriseId = {0}EID ", ParameterPrefix));
                query.Append(string.Format(" AND MEP.MetaItemId = {0}MId ", ParameterPrefix));

                Dictionary<int, Perspective> lookup = new Dictionary<int, Perspective>();
                return dbCon.Connection.Query<Perspective, PerspectiveWord, Word, Perspective>(query.ToString(), (p, w, word) =>
                {
                    if (!lookup.TryGetValue(p.Id, out var p1))
                    {
                        lookup.Add(p.Id, p);
                        p1 = p;
                    }
                    // Rows without a linked word, or with WordId 0, still produce the perspective
                    // but add nothing to its Words.
                    if(w != null && w.WordId>0)
                    {
                        w.Word = word;
                        p1.Words.Add(w);
                    }
                    return p1;
                }, new { EID = enterpriseId, MId = metaitemId }, splitOn: "PerspectiveId,PerspectiveWordId").Distinct();
            }
            return new List<Perspective>();
        }
    }
}
