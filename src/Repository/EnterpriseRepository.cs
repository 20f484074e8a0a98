/*
 * Loads enterprises with their words, and finds an enterprise's name word from an item or a meta
 * item. All four methods query dbCon's connection through Dapper. When the constructor's database
 * is not an IDatabase, three of them return null and GetEnterpriseNameByMetaItemId returns an
 * empty string. GetEnterprise and GetEnterprisesByIds use multi-mapping with a lookup dictionary,
 * so rows that share a key fold into one object.
 */
using System.Text;
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class EnterpriseRepository : AbstractRepository<Enterprise, int>
    {
        private IDatabase dbCon;

        public EnterpriseRepository(IGenericDatabase db)
            : base(db)
        {
            dbCon = db as IDatabase;
        }

        public IEnumerable<Enterprise> GetEnterprise(int enterpriseId, bool isGetById)
        {
            if (dbCon != null)
            {
                StringBuilder query = new StringBuilder("select E.Id,E.Style,E.Status, P.Id as PerspectiveId, EW.EnterpriseId, EW.WordId,EW.WordPurpose from Enterprise E");
                query.Append(" left join EnterpriseWord EW on E.Id=EW.EnterpriseId and EW.Status not like '%\":4,%' ");
                query.Append(" left join EnterprisePerspective EP on EP.HostEnterpriseId=E.Id ");
                query.Append(" left join Perspective P on P.Id=EP.PerspectiveId and P.Status not like '%\":4,%' ");
                query.Append(" where E.Status not like '%\":4,%' ");
                // Without isGetById, or with an id of 0 or less, every enterprise whose Status
                // lacks `":4,` is returned.
                if (isGetById && enterpriseId > 0)
                {
                    query.Append(" and E.Id = " + enterpriseId);
                }
                // The first row seen for an enterprise is the object that is kept, so this
                // ordering decides which PerspectiveId it carries; the direction differs between
                // SQL and other databases.
                query.Append(" order by EnterpriseId asc, PerspectiveId " + (isSql ? " desc " : " asc "));

                var lookup = new Dictionary<int, Enterprise>();
                // splitOn EnterpriseId puts Id, Style, Status and PerspectiveId into Enterprise,
                // and the columns from EW.EnterpriseId on into EnterpriseWord. For example,
                // enterprise 5 with words (10,1) and (11,2) and two perspectives yields four rows
                // but one Enterprise with two Words.
                return dbCon.Connection.Query<Enterprise, EnterpriseWord, Enterprise>(query.ToString(), (enterprise, word) =>
                {
                    Enterprise ef;
                    if (!lookup.TryGetValue(enterprise.Id, out ef))
                    {
                        lookup.Add(enterprise.Id, enterprise);
                        ef = enterprise;
                    }
                    // Avoid adding duplicate words
                    if (word != null && !ef.Words.Any(obj => obj.WordId == word.WordId && obj.WordPurpose == word.WordPurpose))
                    {
                        ef.Words.Add(word);
                    }
                    return ef;
                }, splitOn: "EnterpriseId").Distinct();
            }
            return null;
        }

        public IEnumerable<EnterpriseWord> GetEnterprisesByIds(List<int> enterpriseIds)
        {
            if (dbCon != null)
            {
                StringBuilder query = new StringBuilder(@"select EW.Id,EW.EnterpriseId,Ew.WordId,EW.WordPurpose,EW.Status,W.Value,W.Id,W.SemanticWordId,w.ExportId,W.LanguageCulture ");
                query.Append(" from EnterpriseWord EW ");
                // Only words with WordPurpose 1 are joined, and the inner join drops
                // EnterpriseWord rows that have no Word.
                query.Append(" inner join Word W on EW.WordId=W.Id and EW.WordPurpose=1 and EW.Status not like '%\":4,%' ");
                // Dapper expands the array bound to eIds into a value list; a null enterpriseIds
                // throws at ToArray before the query runs.
                query.Append(string.Format(" where EW.EnterpriseId in {0}eIds ", ParameterPrefix));

                var lookup = new Dictionary<int, EnterpriseWord>();
                return dbCon.Connection.Query<EnterpriseWord, Word, EnterpriseWord>(query.ToString(), (enterpriseWord, word) =>
                {
                    EnterpriseWord ef;
                    if (!lookup.TryGetValue(enterpriseWord.Id, out ef))
                    {
                        lookup.Add(enterpriseWord.Id, enterpriseWord);
                        ef = enterpriseWord;
                    }
                    ef.Word = word;
                    return ef;
                }, new { eIds = enterpriseIds.ToArray() }, splitOn: "Value").Distinct();
            }
            return null;
        }

        public string GetEnterpriseNameByItemId(int ItemId)
        {
            if (dbCon != null)
            {
                StringBuilder query = new StringBuilder("SELECT W.Value FROM Item I");
                query.Append(" INNER JOIN MetaItemEnterprisePerspective MIP ON MIP.MetaItemId=I.MetaItemId INNER JOIN EnterprisePerspective EP ON EP.Id=MIP.EnterprisePerspectiveId");
                query.Append(" INNER JOIN Enterprise E ON E.Id=EP.HostEnterpriseId INNER JOIN EnterpriseWord EW");
                query.Append(" ON EW.EnterpriseId=E.Id INNER JOIN Word W ON W.Id=EW.WordId where I.Id=" + ItemId);

                // The query has no ordering or purpose filter, so when the item reaches several
                // words the database decides which Value comes first.
                var list = dbCon.Connection.Query<string>(query.ToString());
                if (list != null)
                {
                    return list.FirstOrDefault() ?? string.Empty;
                }
                else
                {
                    return string.Empty;
                }
            }
            // Returns null when dbCon is not set, whereas GetEnterpriseNameByMetaItemId returns an
            // empty string in that case.
            return null;
        }

        public string GetEnterpriseNameByMetaItemId(int metaItemId)
        {
            string enterpriseName = string.Empty;
            if (dbCon != null)
            {
                StringBuilder query = new StringBuilder("select W.Value from MetaItemEnterprisePerspective MIP ");
                query.Append(" INNER JOIN EnterprisePerspective EP ON EP.Id=MIP.EnterprisePerspectiveId ");
                query.Append(" INNER JOIN Enterprise E ON E.Id=EP.HostEnterpriseId INNER JOIN EnterpriseWord EW ");
                query.Append(" ON EW.EnterpriseId=E.Id INNER JOIN Word W ON W.Id=EW.WordId where MIP.MetaItemId=" + metaItemId);

                var list = dbCon.Connection.Query<string>(query.ToString());
                if (list != null)
                {
                    enterpriseName = list.FirstOrDefault() ?? string.Empty;
                }
            }
            return enterpriseName;
        }
    }
}
