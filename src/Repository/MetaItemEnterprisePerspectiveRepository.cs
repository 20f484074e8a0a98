/*
 * Looks up MetaItemEnterprisePerspective rows by a set of enterprise perspective ids, by meta
 * item, or by both. Each query skips rows whose Status holds a double quote followed by :4,. The
 * list lookup also joins MetaItem and applies the same Status test to it. Results are mapped
 * through _db.GetData.
 */
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class MetaItemEnterprisePerspectiveRepository : AbstractRepository<MetaItemEnterprisePerspective, int>
    {
        public MetaItemEnterprisePerspectiveRepository(IGenericDatabase db) : base(db) { }
        public IEnumerable<MetaItemEnterprisePerspective> GetMetaItemListOnEnterprisePerspective(List<int> enterprisePerspectiveId)
        {
            if (enterprisePerspectiveId.Count > 0)
            {
                // The MI.Status test in WHERE turns the LEFT JOIN into an inner join in effect: a
                // row without a MetaItem has a NULL Status, NULL NOT LIKE is not true, and so the
                // row is dropped.
                string query = string.Format(@"select * from MetaItemEnterprisePerspective MEP LEFT JOIN MetaItem MI on MI.Id= MEP.MetaItemId where MEP.EnterprisePerspectiveId in {0}ids and MEP.Status not like '%"":4,%' and MI.Status not like '%"":4,%' ", ParameterPrefix);
                var parameters = new Dapper.DynamicParameters();
                parameters.AddDynamicParams(new { ids = enterprisePerspectiveId.ToArray() });
                return _db.GetData<MetaItemEnterprisePerspective>(query, parameters);
            }
            // An empty id list returns null rather than an empty sequence, so callers must test
            // for null.
            return null;
        }

        public IEnumerable<MetaItemEnterprisePerspective> GetEnterprisePerspectiveByMetaItem(int metaItemId)
        {
            string query = string.Format(@"select * from MetaItemEnterprisePerspective where MetaItemId = {0}MetaItemId and Status not like '%"":4,%' ", ParameterPrefix);
            var parameters = new Dapper.DynamicParameters();
            // Dapper's DynamicParameters drops a leading @ from the name, so this binds the
            // MetaItemId placeholder written with ParameterPrefix.
            parameters.Add("@MetaItemId", metaItemId);
            return _db.GetData<MetaItemEnterprisePerspective>(query, parameters);
        }
        public MetaItemEnterprisePerspective GetByMetaItemIdAndEPId(int mId, int epId)
        {
            string query = string.Format(@"select * from MetaItemEnterprisePerspective where MetaItemId = {0}MetaItemId and EnterprisePerspectiveId={0}epId and Status not like '%"":4,%' ", ParameterPrefix);
            var parameters = new Dapper.DynamicParameters();
            parameters.Add("@MetaItemId", mId);
            parameters.Add("@epId", epId);
            // FirstOrDefault gives null when no matching row passes the Status test. If several
            // rows match, it returns the first one the database yields.
            return _db.GetData<MetaItemEnterprisePerspective>(query, parameters).FirstOrDefault();
        }
    }
}
