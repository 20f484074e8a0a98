/*
 * Loads PermissionMetaItem rows joined to the Item named by ItemId and the MetaItem named by
 * MetaItemId. Each lookup appends its filters to the shared base SQL and uses Dapper multi-mapping
 * on dbCon.Connection to set the Item and MetaItem on each result. Without an IDatabase
 * connection, single lookups return null and list lookups return an empty list.
 */
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class PermissionMetaItemRepository : AbstractRepository<PermissionMetaItem, int>
    {
        /// <summary>
        /// Null unless the given database also implements IDatabase; every query method checks it
        /// first.
        /// </summary>
        private IDatabase dbCon;
        public PermissionMetaItemRepository(IGenericDatabase db) : base(db)
        {
            this.dbCon = db as IDatabase;
        }

        public PermissionMetaItem GetByItemIdAndMetaItemId(int itemId, int metaItemId)
        {
            if(dbCon != null)
            {
                var query = PrepareItemRelationBaseQuery();
                query.Append(" AND IR.ItemId = " + itemId);
                query.Append(" AND IR.MetaItemId = " + metaItemId);

                Dictionary<int, PermissionMetaItem> lookup = new Dictionary<int, PermissionMetaItem>();

                // The row splits at FromItem into the Item and at ToItem into the MetaItem;
                // FirstOrDefault gives null when nothing matches.
                return dbCon.Connection.Query<PermissionMetaItem, Item, MetaItem, PermissionMetaItem>(query.ToString(), (IR, FI, TI) =>
                {
                    PermissionMetaItem IRDto;
                    // Duplicate link Ids reuse the first instance, so the Item and MetaItem from
                    // the last such row are kept.
                    if (!lookup.TryGetValue(IR.Id, out IRDto))
                    {
                        // Add to map
                        lookup.Add(IR.Id, IR);
                        IRDto = IR;
                    }

                    IRDto.Item = FI;
                    IRDto.MetaItem = TI;

                    return IRDto;
                }, splitOn: "FromItem,ToItem").FirstOrDefault();
            }

            return null;
        }

        public IEnumerable<PermissionMetaItem> GetByItemId(int itemId)
        {
            if (dbCon != null)
            {
                var query = PrepareItemRelationBaseQuery();
                query.Append(" AND IR.ItemId = " + itemId);

                Dictionary<int, PermissionMetaItem> lookup = new Dictionary<int, PermissionMetaItem>();

                return dbCon.Connection.Query<PermissionMetaItem, Item, MetaItem, PermissionMetaItem>(query.ToString(), (IR, FI, TI) =>
                {
                    PermissionMetaItem IRDto;
                    if (!lookup.TryGetValue(IR.Id, out IRDto))
                    {
                        // Add to map
                        lookup.Add(IR.Id, IR);
                        IRDto = IR;
                    }

                    IRDto.Item = FI;
                    IRDto.MetaItem = TI;

                    return IRDto;
                }, splitOn: "FromItem,ToItem").Distinct();
            }

            return new List<PermissionMetaItem>();
        }

        public IEnumerable<PermissionMetaItem> GetByMetaItemId(int metaItemId)
        {
            if (dbCon != null)
            {
                var query = PrepareItemRelationBaseQuery();
                // Filters on the link's MetaItemId; the joined MetaItem carries the same id under
                // the ToItem alias.
                query.Append(" AND IR.MetaItemId = " + metaItemId);

                Dictionary<int, PermissionMetaItem> lookup = new Dictionary<int, PermissionMetaItem>();

                return dbCon.Connection.Query<PermissionMetaItem, Item, MetaItem, PermissionMetaItem>(query.ToString(), (IR, FI, TI) =>
                {
                    PermissionMetaItem IRDto;
                    if (!lookup.TryGetValue(IR.Id, out IRDto))
                    {
                        // Add to map
                        lookup.Add(IR.Id, IR);
                        IRDto = IR;
                    }

                    IRDto.Item = FI;
                    IRDto.MetaItem = TI;

                    return IRDto;
                }, splitOn: "FromItem,ToItem").Distinct();
            }

            return new List<PermissionMetaItem>();
        }

        /// <summary>
        /// No filter is appended, so this returns the first row of the whole joined result; the
        /// base SQL has no ORDER BY, so the database decides which row comes first.
        /// </summary>
        public PermissionMetaItem GetFirstNonDeletedRecord()
        {
            if (dbCon != null)
            {
                var query = PrepareItemRelationBaseQuery();

                Dictionary<int, PermissionMetaItem> lookup = new Dictionary<int, PermissionMetaItem>();

                return dbCon.Connection.Query<PermissionMetaItem, Item, MetaItem, PermissionMetaItem>(query.ToString(), (IR, FI, TI) =>
                {
                    PermissionMetaItem IRDto;
                    if (!lookup.TryGetValue(IR.Id, out IRDto))
                    {
                        // Add to map
                        lookup.Add(IR.Id, IR);
                        IRDto = IR;
                    }

                    IRDto.Item = FI;
                    IRDto.MetaItem = TI;

                    return IRDto;
                }, splitOn: "FromItem,ToItem").FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// The MetaItem group selects only its own columns (ParentId, Status, ClonedMetaItemId,
        /// Style) after the aliased Id. As in the item version, the Status tests on FI and TI
        /// remove links whose item or meta item is missing. Callers append their filters as " AND
        /// ..." clauses.
        /// </summary>
        private StringBuilder PrepareItemRelationBaseQuery()
        {
            var query = new StringBuilder("SELECT IR.Id, IR.ItemId, IR.MetaItemId, IR.Status, ");
            query.Append(" FI.Id AS FromItem,FI.IsHistoric,FI.MetaItemId,FI.ParentId,FI.Sequence,FI.Status, FI.Name,FI.ValidatedName, FI.Style ");
            query.Append(" ,TI.Id AS ToItem,TI.ParentId,TI.Status,TI.ClonedMetaItemId,TI.Style ");
            query.Append(" FROM PermissionMetaItem IR ");
            query.Append(" LEFT JOIN ITEM FI ON FI.Id = IR.ItemId  ");
            query.Append(" LEFT JOIN MetaItem TI ON TI.Id = IR.MetaItemId  ");
            query.Append(" WHERE IR.Status NOT LIKE '%\":4,%' ");
            query.Append(" AND FI.Status NOT LIKE '%\":4,%' ");
            query.Append(" AND TI.Status NOT LIKE '%\":4,%' ");
            return query;
        }
    }
}
