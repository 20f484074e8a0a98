/*
 * Queries the ApplicationExportLog table, whose rows tie a child item to a parent item and a
 * service along with metadata property ids and response data. Each method builds a SELECT in one
 * of two ways. Integer ids are concatenated into the text and run through GetWordData, while
 * responseData is bound as a parameter named with the database's ParameterPrefix and run through
 * GetData. Several queries drop rows whose Status text contains the fragment in their NOT LIKE
 * clause, and the subqueries follow parent-child links one level.
 */
using Dapper;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// ApplicationExportLog repository
    /// </summary>
    public class AppExportLogRepository : AbstractRepository<ApplicationExportLog, int>
    {
        IDatabase dbCon;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="db"></param>
        public AppExportLogRepository(IGenericDatabase db) : base(db)
        {
            // The as cast leaves dbCon null when the database does not implement IDatabase.
            dbCon = db as IDatabase;
        }

        /// <summary>
        /// This method is used to get ApplicationExportLog
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ApplicationExportLog> GetLogs()
        {
            StringBuilder query = new StringBuilder("SELECT * FROM ApplicationExportLog ");
            return _db.GetWordData<ApplicationExportLog>(query.ToString());
        }

        public IEnumerable<ApplicationExportLog> GetParentItems(int contentTyepId)
        {
            // Goes up two levels: the subquery collects the parents of the given child, and the
            // outer query returns the log rows in which those parents are themselves children. For
            // example, if item 7 was logged under parents 2 and 3, the result is every row with
            // ItemIdChild 2 or 3.
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog where  ItemIdChild in (select ItemIdParent from ApplicationExportLog where ItemIdChild =" + contentTyepId + " ) ");
            return _db.GetWordData<ApplicationExportLog>(query.ToString());
        }

        /// <summary>
        /// This method is used to get Exported ApplicationExportLog
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ApplicationExportLog> GetChildExportLog(int childItemId, int serviceId, int parentId)
        {
            // All three ids must match, so the result is the log of one child exported under one
            // parent to one service.
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog where  ItemIdChild =" + childItemId + " AND ItemIdService = " + serviceId + " AND ItemIdParent = " + parentId);
            return _db.GetWordData<ApplicationExportLog>(query.ToString());
        }

        /// <summary>
        /// This method is used to get Exported ApplicationExportLog
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ApplicationExportLog> GetMetaItemPropertyExportLog(string responseData)
        {
            // The subquery finds the items whose log row carries this responseData, and the outer
            // query returns the metadata-property rows logged with those items as parent. A null
            // responseData is bound as an empty string instead of NULL.
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog where ItemIdParent in (select ItemIdChild from ApplicationExportLog where ResponseData = " + ParameterPrefix + "responseData) and MetaItemPropertyId is not null");
            var sqlParameterCollection = new DynamicParameters();
            sqlParameterCollection.AddDynamicParams(new { responseData = responseData ?? string.Empty });
            return _db.GetData<ApplicationExportLog>(query.ToString(), sqlParameterCollection);
        }

        /// <summary>
        /// This method is used to get Exported ApplicationExportLog
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ApplicationExportLog> GetExportLogByMetaItemPropertyId(int metaItemPropertyId)
        {
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog where MetaItemPropertyId = " + metaItemPropertyId);
            return _db.GetWordData<ApplicationExportLog>(query.ToString());
        }

        /// <summary>
        /// This method is used to get Exported ApplicationExportLog
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ApplicationExportLog> GetCustomColumnExportLogForParent(string responseData, int serviceId)
        {
            // Same lookup as the metadata-property version, but it keeps only rows without a
            // MetaItemPropertyId and limits them to one service, whose id is concatenated while
            // responseData stays bound.
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog where ItemIdParent in (select ItemIdChild from ApplicationExportLog where ResponseData = " + ParameterPrefix + "responseData) and MetaItemPropertyId is null and ItemIdService = " + serviceId);
            var sqlParameterCollection = new DynamicParameters();
            sqlParameterCollection.AddDynamicParams(new { responseData = responseData ?? string.Empty });
            return _db.GetData<ApplicationExportLog>(query.ToString(), sqlParameterCollection);
        }

        public IEnumerable<ApplicationExportLog> GetMetaItemPropertyExportLogByParenId(int parentId)
        {
            // Unlike GetMetaItemPropertyExportLog, the parent id is given directly instead of
            // being resolved from responseData.
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog where ItemIdParent = " + parentId + " AND MetaItemPropertyId is not null");
            return _db.GetWordData<ApplicationExportLog>(query.ToString());
        }

        /// <summary>
        /// This method is used to get Exported ApplicationExportLog
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ApplicationExportLog> GetExportLogByServiceId(int serviceId)
        {
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog where ItemIdService = " + serviceId);
            return _db.GetWordData<ApplicationExportLog>(query.ToString());
        }

        /// <summary>
        /// This method is used to get Exported ApplicationExportLog
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ApplicationExportLog> GetExportLogByResponseData(string responseData)
        {
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog where ResponseData = " + ParameterPrefix + "responseData");
            var sqlParameterCollection = new DynamicParameters();
            sqlParameterCollection.AddDynamicParams(new { responseData = responseData ?? string.Empty });
            return _db.GetData<ApplicationExportLog>(query.ToString(), sqlParameterCollection);
        }

        public IEnumerable<ApplicationExportLog> GetExportLogByServiceIdAndParentId(int parentId, int serviceId)
        {
            // The Status NOT LIKE filter, also used by the next three methods, is a plain
            // substring test on the stored Status text and removes any row containing the quoted
            // fragment.
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog where ItemIdService = " + serviceId + " AND ItemIdParent = " + parentId + " And Status not like '%\":4,%'");
            return _db.GetWordData<ApplicationExportLog>(query.ToString());
        }
        public IEnumerable<ApplicationExportLog> GetExportedApplicationIds(int itemId)
        {
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog where ItemIdChild = " + itemId + " And Status not like '%\":4,%'");
            return _db.GetWordData<ApplicationExportLog>(query.ToString());
        }
        public IEnumerable<ApplicationExportLog> GetContentTypeExportedToSC(int itemId, int metaItemId)
        {
            // The left join adds the Item row for the log's parent, but the WHERE test on
            // i.MetaItemId drops log rows with no matching item. It also drops rows whose item
            // fails the join's Status condition, so the result behaves like an inner join. Only
            // rows whose ResponseData2 is exactly publishedToSiteCollection are kept.
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog ape Left join Item i on i.Id = ape.ItemIdParent and i.Status not like '%\":4,%' where ItemIdChild = " + itemId + " And ape.Status not like '%\":4,%' and i.MetaItemId = " + metaItemId + " and ResponseData2 = 'publishedToSiteCollection'");
            return _db.GetWordData<ApplicationExportLog>(query.ToString());
        }

        /// <summary>
        /// This method is used to get Exported ApplicationExportLog
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ApplicationExportLog> GetContentTypeExportedToSiteCollection(int serviceId, int relationId)
        {
            // Selects by RelationId and service instead of by item ids.
            StringBuilder query = new StringBuilder("select * from ApplicationExportLog where RelationId = " + relationId + " And ItemIdService = " + serviceId + " And Status not like '%\":4,%'");
            return _db.GetWordData<ApplicationExportLog>(query.ToString());
        }

    }
}
