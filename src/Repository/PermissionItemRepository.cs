/*
 * Loads PermissionItem rows joined to two Item rows: the one named by ItemId and the one named by
 * EmployeeItemId. Every query starts from the shared base SQL, appends its own AND filters, and
 * maps each row into a PermissionItem with Item and EmployeeItem set through Dapper multi-mapping
 * on dbCon.Connection. When the database is not an IDatabase, the single lookup returns null and
 * the list lookups return empty lists.
 */
using Dapper;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;
using System.Text;

namespace TestSyncLibrary.Repository
{
    public class PermissionItemRepository : AbstractRepository<PermissionItem, int>
    {
        /// <summary>
        /// Set by an 'as' cast, so it is null unless the given database also implements IDatabase;
        /// each public method checks it before querying.
        /// </summary>
        private IDatabase dbCon;
        public PermissionItemRepository(IGenericDatabase db) : base(db)
        {
            this.dbCon = db as IDatabase;
        }

        public PermissionItem GetByItemIdAndEmployeeItemId(int itemId, int employeeItemId)
        {
            // Without an IDatabase connection, the method skips the query and returns null.
            if (dbCon != null)
            {
                var query = PrepareItemRelationBaseQuery();
                query.Append(" AND IR.ItemId = " + itemId);
                query.Append(" AND IR.EmployeeItemId = " + employeeItemId);

                Dictionary<int, PermissionItem> lookup = new Dictionary<int, PermissionItem>();

                // splitOn "FromItem,ToItem" divides each row at the aliased FI.Id and TI.Id
                // columns: the columns before FromItem become the PermissionItem, the next group
                // the item, and the last group the employee item. FirstOrDefault returns the first
                // mapped row, or null when none match.
                return dbCon.Connection.Query<PermissionItem, Item, Item, PermissionItem>(query.ToString(), (IR, FI, TI) =>
                {
                    PermissionItem IRDto;
                    // Rows with the same link Id reuse the first instance, and the item and
                    // employee item are reassigned on each such row.
                    if (!lookup.TryGetValue(IR.Id, out IRDto))
                    {
                        // Add to map
                        lookup.Add(IR.Id, IR);
                        IRDto = IR;
                    }

                    IRDto.Item = FI;
                    IRDto.EmployeeItem = TI;

                    return IRDto;
                }, splitOn: "FromItem,ToItem").FirstOrDefault();
            }

            return null;
        }

        public IEnumerable<PermissionItem> GetByItemId(int itemId)
        {
            if (dbCon != null)
            {
                var query = PrepareItemRelationBaseQuery();
                query.Append(" AND IR.ItemId = " + itemId);

                Dictionary<int, PermissionItem> lookup = new Dictionary<int, PermissionItem>();

                return dbCon.Connection.Query<PermissionItem, Item, Item, PermissionItem>(query.ToString(), (IR, FI, TI) =>
                {
                    PermissionItem IRDto;
                    if (!lookup.TryGetValue(IR.Id, out IRDto))
                    {
                        // Add to map
                        lookup.Add(IR.Id, IR);
                        IRDto = IR;
                    }

                    IRDto.Item = FI;
                    IRDto.EmployeeItem = TI;

                    return IRDto;
                }, splitOn: "FromItem,ToItem").Distinct();
            }

            return new List<PermissionItem>();
        }

        /// <summary>
        /// Same mapping as GetByItemId, but filtered on the employee side of the link.
        /// </summary>
        public IEnumerable<PermissionItem> GetByEmployeeItemId(int employeeItemId)
        {
            if (dbCon != null)
            {
                var query = PrepareItemRelationBaseQuery();
                query.Append(" AND IR.EmployeeItemId = " + employeeItemId);

                Dictionary<int, PermissionItem> lookup = new Dictionary<int, PermissionItem>();

                return dbCon.Connection.Query<PermissionItem, Item, Item, PermissionItem>(query.ToString(), (IR, FI, TI) =>
                {
                    PermissionItem IRDto;
                    if (!lookup.TryGetValue(IR.Id, out IRDto))
                    {
                        // Add to map
                        lookup.Add(IR.Id, IR);
                        IRDto = IR;
                    }

                    IRDto.Item = FI;
                    IRDto.EmployeeItem = TI;

                    return IRDto;
                }, splitOn: "FromItem,ToItem").Distinct();
            }

            return new List<PermissionItem>();
        }

        public IEnumerable<PermissionItem> GetByEmployeeAndMetaItemIds(int employeeItemId, List<int> metaItemIds)
        {
            if (dbCon != null)
            {
                var query = PrepareItemRelationBaseQuery();
                query.Append(" AND IR.EmployeeItemId = " + employeeItemId);
                // An empty metaItemIds list would yield "IN ()", which is invalid SQL, so it
                // returns no links. The ids are inlined, which works because they are ints.
                if (metaItemIds.Count == 0)
                {
                    return new List<PermissionItem>();
                }
                // The meta item filter applies to FI, the item named by ItemId, not to the
                // employee item.
                query.Append(" AND FI.MetaItemId IN (" + string.Join(",", metaItemIds) + ")");

                Dictionary<int, PermissionItem> lookup = new Dictionary<int, PermissionItem>();

                return dbCon.Connection.Query<PermissionItem, Item, Item, PermissionItem>(query.ToString(), (IR, FI, TI) =>
                {
                    PermissionItem IRDto;
                    if (!lookup.TryGetValue(IR.Id, out IRDto))
                    {
                        // Add to map
                        lookup.Add(IR.Id, IR);
                        IRDto = IR;
                    }

                    IRDto.Item = FI;
                    IRDto.EmployeeItem = TI;

                    return IRDto;
                }, splitOn: "FromItem,ToItem").Distinct();
            }

            return new List<PermissionItem>();
        }

        /// <summary>
        /// Builds the SELECT shared by every lookup: link columns first, then the two Item column
        /// groups, each led by its aliased Id so splitOn can find the boundaries. The WHERE already
        /// holds the Status conditions, so callers only append " AND ..." clauses. Since FI.Status
        /// and TI.Status are tested, links whose items are missing or match the pattern are
        /// excluded despite the LEFT JOINs.
        /// </summary>
        private StringBuilder PrepareItemRelationBaseQuery()
        {
            var query = new StringBuilder("SELECT IR.Id, IR.ItemId, IR.EmployeeItemId, IR.Status, ");
            query.Append(" FI.Id AS FromItem,FI.IsHistoric,FI.MetaItemId,FI.ParentId,FI.Sequence,FI.Status, FI.Name,FI.ValidatedName, FI.Style ");
            query.Append(" ,TI.Id AS ToItem,TI.IsHistoric,TI.MetaItemId,TI.ParentId,TI.Sequence,TI.Status, TI.Name,TI.ValidatedName, TI.Style ");
            query.Append(" FROM PermissionItem IR ");
            query.Append(" LEFT JOIN ITEM FI ON FI.Id = IR.ItemId  ");
            query.Append(" LEFT JOIN Item TI ON TI.Id = IR.EmployeeItemId  ");
            query.Append(" WHERE IR.Status NOT LIKE '%\":4,%' ");
            query.Append(" AND FI.Status NOT LIKE '%\":4,%' ");
            query.Append(" AND TI.Status NOT LIKE '%\":4,%' ");
            return query;
        }
    }
}
