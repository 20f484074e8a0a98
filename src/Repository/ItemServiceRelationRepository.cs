/*
 * Reads ItemServiceRelation rows for a given service, item, parent relation, related item or meta
 * item property, always selecting whole rows from that one table. Each method builds its SQL in a
 * StringBuilder, writes placeholders as ParameterPrefix followed by a name, binds values under the
 * same names through Dapper DynamicParameters, and passes both to _db.GetData for the mapped rows.
 * Most queries share one visibility clause. That clause keeps a row when it is exported and not
 * export-deleted, or when its Status lacks a double quote followed by :4,. The remaining queries
 * use only the Status test, or no filter at all. The methods share no state besides _db, so they
 * can be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Every placeholder below is formed from ParameterPrefix, so the SQL follows whatever prefix
    /// the base class supplies for the database in use.
    /// </summary>
    public class ItemServiceRelationRepository : AbstractRepository<ItemServiceRelation, int>
    {
        public ItemServiceRelationRepository(IGenericDatabase db) : base(db) { }

        public IEnumerable<ItemServiceRelation> GetItemServiceRelationsByServiceId(int serviceId)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM ItemServiceRelation ");
            // A row passes if IsExported=1 and IsExportDeleted=0, or if its Status does not
            // contain a double quote followed by :4,. For example, an exported, not export-deleted
            // row is returned even when its Status holds that fragment, while an unexported row
            // with the fragment is dropped. The parentheses matter because AND binds tighter than
            // OR; without them, rows from other services could slip in through the Status test.
            query.Append(string.Format(@" WHERE ServiceId = {0}Id and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%' ) ", ParameterPrefix));

            var parameter = new Dapper.DynamicParameters();
            // Dapper binds by name, so the anonymous property Id must match the placeholder name
            // after ParameterPrefix. Renaming one without the other leaves the placeholder
            // unbound.
            parameter.AddDynamicParams(new { Id = serviceId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }


        public IEnumerable<ItemServiceRelation> GetItemServiceRelationsByItemId(int itemId)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM ItemServiceRelation ");
            query.Append(string.Format(@" WHERE ItemId = {0}Id and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%') ", ParameterPrefix));

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { Id = itemId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }


        /// <summary>
        /// No export or Status condition is applied, so every row with this ItemId comes back,
        /// including rows the visibility clause in the other lookups would hide.
        /// </summary>
        public IEnumerable<ItemServiceRelation> GetAllItemServiceRelationsByItemId(int itemId)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM ItemServiceRelation ");
            query.Append(string.Format(@" WHERE ItemId = {0}Id ", ParameterPrefix));

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { Id = itemId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }

        public IEnumerable<ItemServiceRelation> GetItemServiceRelationsByParentItemServiceId(int parentItemServiceId)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM ItemServiceRelation ");
            query.Append(string.Format(@" WHERE ParentItemServiceId = {0}Id and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%') ", ParameterPrefix));

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { Id = parentItemServiceId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }

        /// <summary>
        /// Two placeholders are bound here: serviceId for the service and Id for the parent
        /// relation.
        /// </summary>
        public IEnumerable<ItemServiceRelation> GetItemServiceRelationsByServiceIdAndParentItemServiceId(int serviceId, int? parentItemServiceId)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM ItemServiceRelation ");
            query.Append(string.Format(@" WHERE ServiceId = {0}serviceId and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%') ", ParameterPrefix));
            // A comparison with NULL is never true in SQL, so a null parentItemServiceId needs IS
            // NULL rather than a bound equality. With a value, only rows under that parent match.
            if (!parentItemServiceId.HasValue)
            {
                query.Append(" and ParentItemServiceId is null");
            }
            else
            {
                query.Append(string.Format(@" and ParentItemServiceId = {0}Id", ParameterPrefix));
            }

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { Id = parentItemServiceId });
            parameter.AddDynamicParams(new { serviceId = serviceId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }

        /// <summary>
        /// Adds an ItemId match to the service-and-parent lookup above. The visibility clause and
        /// the null-parent rule are unchanged.
        /// </summary>
        public IEnumerable<ItemServiceRelation> GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(int serviceId, int? parentItemServiceId, int itemId)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM ItemServiceRelation ");
            query.Append(string.Format(@" WHERE ItemId = {0}ItemId and ServiceId = {0}serviceId and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%' ) ", ParameterPrefix));
            if (!parentItemServiceId.HasValue)
            {
                query.Append(" and ParentItemServiceId is null");
            }
            else
            {
                query.Append(string.Format(@" and ParentItemServiceId = {0}Id", ParameterPrefix));
            }

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { Id = parentItemServiceId });
            parameter.AddDynamicParams(new { serviceId = serviceId });
            parameter.AddDynamicParams(new { ItemId = itemId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }
        /// <summary>
        /// Dapper expands an enumerable parameter placed after IN into a list of placeholders. For
        /// example, itemIds of 5 and 9 match rows whose ItemId is either 5 or 9.
        /// </summary>
        public IEnumerable<ItemServiceRelation> GetItemServiceRelationsByServiceIdAndParentItemServiceIdAndItemId(int serviceId, int? parentItemServiceId, List<int> itemIds)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM ItemServiceRelation ");
            query.Append(string.Format(@" WHERE ItemId In {0}ItemId and ServiceId = {0}serviceId and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%' ) ", ParameterPrefix));
            if (!parentItemServiceId.HasValue)
            {
                query.Append(" and ParentItemServiceId is null");
            }
            else
            {
                query.Append(string.Format(@" and ParentItemServiceId = {0}Id", ParameterPrefix));
            }

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { Id = parentItemServiceId });
            parameter.AddDynamicParams(new { serviceId = serviceId });
            parameter.AddDynamicParams(new { ItemId = itemIds });
            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }

        public ItemServiceRelation GetItemServiceRelationById(int id)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM ItemServiceRelation ");
            query.Append(string.Format(@" WHERE Id = {0}Id and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%' ) ", ParameterPrefix));

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { Id = id });
            // FirstOrDefault yields null when no row with this Id passes the visibility clause, so
            // a hidden row looks the same to callers as a missing one.
            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter).FirstOrDefault();
        }

        public IEnumerable<ItemServiceRelation> GetItemServiceRelationByMetaItemPropertyId(int metaItemPropertyId, int itemId, int serviceId)
        {
            StringBuilder query = new StringBuilder("select * from ItemServiceRelation ");
            // Only the Status test applies here, without the export exception. An exported row
            // whose Status holds the fragment is therefore excluded, unlike in the queries above.
            query.Append(string.Format(@" WHERE MetaItemPropertyId = {0}metaItemPropertyId and ItemId = {0}itemId and ServiceId = {0}serviceId and Status not like '%"":4,%'", ParameterPrefix));

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { metaItemPropertyId = metaItemPropertyId });
            parameter.AddDynamicParams(new { itemId = itemId });
            parameter.AddDynamicParams(new { serviceId = serviceId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }
        public IEnumerable<ItemServiceRelation> GetItemServiceRelationByItemIdAndServiceIdWithMIProp(int itemId, int serviceId)
        {
            StringBuilder query = new StringBuilder("select * from ItemServiceRelation ");
            // Keeps only the item's rows for this service that carry some meta item property,
            // filtered by Status alone.
            query.Append(string.Format(@" WHERE MetaItemPropertyId is not null and ItemId = {0}itemId and ServiceId = {0}serviceId  and Status not like '%"":4,%'", ParameterPrefix));

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { itemId = itemId });
            parameter.AddDynamicParams(new { serviceId = serviceId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }
        public IEnumerable<ItemServiceRelation> GetItemServiceRelationForRelationId(int itemId, int serviceId, int relatedItemId)
        {
            StringBuilder query = new StringBuilder("select * from ItemServiceRelation ");
            // Matches on the related item as well as the item and service, and ignores the export
            // flags like the two queries above.
            query.Append(string.Format(@" WHERE ItemId = {0}itemId and ServiceId = {0}serviceId and relatedItemId={0}relatedItemId and Status not like '%"":4,%'", ParameterPrefix));

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { itemId = itemId });
            parameter.AddDynamicParams(new { serviceId = serviceId });
            parameter.AddDynamicParams(new { relatedItemId = relatedItemId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }

        public IEnumerable<ItemServiceRelation> GetItemServiceRelationsByServiceIdAAndItemId(int serviceId, int itemId)
        {
            StringBuilder query = new StringBuilder("SELECT * FROM ItemServiceRelation ");
            // Uses the same ServiceId and ItemId match as the parent-aware lookup, but with no
            // ParentItemServiceId condition. Rows under any parent, or under none, are returned.
            query.Append(string.Format(@" WHERE ItemId = {0}itemId and ServiceId = {0}serviceId and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%' ) ", ParameterPrefix));

            var parameter = new Dapper.DynamicParameters();
            parameter.AddDynamicParams(new { serviceId = serviceId });
            parameter.AddDynamicParams(new { itemId = itemId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }

        //For getting Custom Column Items 
        public IEnumerable<ItemServiceRelation> GetColumnItemServiceRelations(int itemId, int metaItemPropertyId, int relatedItemId, bool isCustomColumn)
        {
            StringBuilder query = new StringBuilder("select * from ItemServiceRelation ");
            // The parameter set is created before the branch, so each branch binds only the
            // placeholders its own SQL names.
            var parameter = new Dapper.DynamicParameters();
            // The flag chooses the key. True matches rows with no meta item property and the given
            // relatedItemId, ignoring metaItemPropertyId. False matches the given
            // metaItemPropertyId, ignoring relatedItemId. Neither branch limits ServiceId, so the
            // item's rows from every service can come back.
            if (isCustomColumn)
            {
                query.Append(string.Format(@" WHERE MetaItemPropertyId is null and ItemId = {0}itemId and relatedItemId={0}relatedItemId  and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%' )", ParameterPrefix));
                parameter.AddDynamicParams(new { itemId = itemId });
                parameter.AddDynamicParams(new { relatedItemId = relatedItemId });
            }
            else
            {
                query.Append(string.Format(@" WHERE MetaItemPropertyId = {0}metaItemPropertyId and ItemId = {0}itemId and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%' )", ParameterPrefix));
                parameter.AddDynamicParams(new { metaItemPropertyId = metaItemPropertyId });
                parameter.AddDynamicParams(new { itemId = itemId });
            }


            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }

        public IEnumerable<ItemServiceRelation> GetColumnISRForPreview(int itemId, int serviceId)
        {
            StringBuilder query = new StringBuilder("select * from ItemServiceRelation ");
            var parameter = new Dapper.DynamicParameters();
            // A row qualifies when it has a meta item property, a related item, or both; rows with
            // neither are left out.
            query.Append(string.Format(@" WHERE (MetaItemPropertyId is not null or RelatedItemId is not null) and ItemId = {0}itemId and ServiceId = {0}serviceId  and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%' )", ParameterPrefix));
            parameter.AddDynamicParams(new { itemId = itemId });
            parameter.AddDynamicParams(new { serviceId = serviceId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }

        public IEnumerable<ItemServiceRelation> GetColumnISRForInheritedDocuments(int itemId, int serviceId)
        {
            StringBuilder query = new StringBuilder("select * from ItemServiceRelation ");
            var parameter = new Dapper.DynamicParameters();
            query.Append(string.Format(@" WHERE (MetaItemPropertyId is not null or RelatedItemId is not null) and ItemId = {0}itemId and ServiceId = {0}serviceId  and ((IsExported=1 and IsExportDeleted=0) or Status not like '%"":4,%' )", ParameterPrefix));
            // This is appended after the visibility clause and ANDs with it. LIKE does plain text
            // matching, so PropertyJSON must contain "InheritedColumn":true exactly as written,
            // with no space after the colon.
            query.Append(" and PropertyJSON like '%\"InheritedColumn\":true%' ");
            parameter.AddDynamicParams(new { itemId = itemId });
            parameter.AddDynamicParams(new { serviceId = serviceId });

            return _db.GetData<ItemServiceRelation>(query.ToString(), parameter);
        }
    }
}
