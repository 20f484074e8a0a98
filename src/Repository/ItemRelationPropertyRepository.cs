/*
 * Builds SQL text for reads of item relation properties and hands it to the base repository's _db.
 * Some methods call GetData with Dapper DynamicParameters, and others call GetWordData with a
 * finished string. Most queries drop rows whose Status text contains the `":4,` pattern, and
 * several apply the same test to joined relations, words or items. Integer ids are either bound
 * through names built from ParameterPrefix or written into the SQL as digits. The two
 * GetItemsUsedAsProperty overloads work in two steps: they load property words, parse each word's
 * ObjectItemId JSON through GetDeserializedObjectItems, and then load the items with the collected
 * ids.
 */
using Dapper;
using TestSyncLibrary.Common;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace TestSyncLibrary.Repository
{
    public class ItemRelationPropertyRepository : AbstractRepository<ItemRelationProperty, int>
    {
        public ItemRelationPropertyRepository(IGenericDatabase db) : base(db) { }

        /// <summary>
        /// Matches MetaItemRelationPropertyId through an IN subquery on MetaItemRelationProperty,
        /// so a row comes back only when a MetaItemRelationProperty with that Id exists. The id is
        /// written into the text, so 7 gives WHERE Id = 7.
        /// </summary>
        public IEnumerable<ItemRelationProperty> GetIRPropertiesByMetaitemRelationId(int MetaitemRelationId)
        {
            var query = new StringBuilder("SELECT * FROM ItemRelationProperty");
            query.Append(" WHERE MetaItemRelationPropertyId IN( SELECT Id FROM MetaItemRelationProperty WHERE Id = "+ MetaitemRelationId.ToString() + ")");
            query.Append(" AND Status not like '%\":4,%' ");
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.AddDynamicParams(new { MId = MetaitemRelationId });
            return _db.GetData<ItemRelationProperty>(query.ToString(),dynamicParameters);
        }
        /// <summary>
        /// Same filter as the method above, but it compares MetaItemRelationPropertyId directly
        /// with the bound MId parameter and does not check that the id exists in
        /// MetaItemRelationProperty.
        /// </summary>
        public IEnumerable<ItemRelationProperty> GetIRPropertiesByMIRPId(int MetaitemRelationPropertyId)
        {
            var query = new StringBuilder("SELECT * FROM ItemRelationProperty");
            query.Append($" WHERE MetaItemRelationPropertyId  = {ParameterPrefix}MId ");
            query.Append(" AND Status not like '%\":4,%' ");
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.AddDynamicParams(new { MId = MetaitemRelationPropertyId });
            return _db.GetData<ItemRelationProperty>(query.ToString(), dynamicParameters);
        }

        /// <summary>
        /// Fills only the four selected columns, so other properties of each ItemRelationProperty
        /// keep their default values. A row survives only if its relation also passes the status
        /// pattern and both the from and to items have a non-null, non-empty Name.
        /// </summary>
        public IEnumerable<ItemRelationProperty> GetNonDeletedIRPropertiesByMIRPId(int MetaitemRelationPropertyId)
        {
            var query = new StringBuilder("SELECT IP.Id, IP.ItemRelationId, IP.MetaItemRelationPropertyId,IP.Status ");
            query.Append(" FROM ItemRelationProperty IP ");
            // Here the deleted filter is the same '":4,' pattern used by the other queries.
            query.Append(" Join ItemRelation IR on IP.ItemRelationId=IR.Id and IR.Status NOT LIKE '%\":4,%' ");
            query.Append(" JOIN Item I on I.Id = IR.FromItemId AND I.Name is not null and I.Name!='' ");
            query.Append(" JOIN Item I1 on I1.Id = IR.ToItemId AND I1.Name is not null and I1.Name!='' ");
            query.Append($" WHERE IP.MetaItemRelationPropertyId = {ParameterPrefix}MId AND IP.Status NOT LIKE '%\":4,%' ");
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.AddDynamicParams(new { MId = MetaitemRelationPropertyId });
            return _db.GetData<ItemRelationProperty>(query.ToString(), dynamicParameters);
        }

        /// <summary>
        /// Both ids are written into the SQL as digits. The first argument is compared with
        /// MetaItemRelationPropertyId and the second with ItemRelationId, so the result holds one
        /// relation's properties for one meta property.
        /// </summary>
        public IEnumerable<ItemRelationProperty> GetIRProperties(int MetaitemRelationId,int ItemRelationId)
        {
            var query = new StringBuilder("SELECT * FROM ItemRelationProperty");
            query.Append(" WHERE Status not like '%\":4,%' ");
            query.Append(" AND ItemRelationId = " + ItemRelationId.ToString());
            query.Append(" AND MetaItemRelationPropertyId = " + MetaitemRelationId.ToString() );
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.AddDynamicParams(new { MId = MetaitemRelationId });
            return _db.GetData<ItemRelationProperty>(query.ToString(), dynamicParameters);
        }
        /// <summary>
        /// Returns ItemRelation rows, not properties. A relation appears once for each of its
        /// properties with that MetaItemRelationPropertyId that has a word, where both the property
        /// and the word pass the status pattern. There is no DISTINCT, so the same relation can
        /// repeat.
        /// </summary>
        public IEnumerable<ItemRelation> GetIRProperties(int MetaitemRelationId)
        {
            var query = new StringBuilder("SELECT	IR.* FROM ItemRelation IR");
            query.Append(" INNER JOIN ItemRelationProperty IRP ON IR.Id = IRP.ItemRelationId");
            query.Append(" INNER JOIN ItemRelationPropertyWord IRPW ON IRPW.ItemRelationPropertyId = IRP.Id");
            query.Append(" WHERE IRP.Status not like '%\":4,%' ");
            query.Append(" AND IRPW.Status not like '%\":4,%'");
            query.Append(" AND IRP.MetaItemRelationPropertyId IN( SELECT Id FROM MetaItemRelationProperty WHERE Id = " + MetaitemRelationId.ToString() + ")" );
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.AddDynamicParams(new { MId = MetaitemRelationId });
            return _db.GetData<ItemRelation>(query.ToString(), dynamicParameters);
        }

        /// <summary>
        /// Filters on ItemMetaItemRelationPropertyId, not MetaItemRelationPropertyId. Dapper
        /// expands the Ids array into one parameter per element for the IN list, so [3, 8] becomes
        /// two bound values, and IRId limits the result to a single relation.
        /// </summary>
        public IEnumerable<ItemRelationProperty> GetIRPropertiesByItemMIRPId(List<int> itemMetaitemRelationPropertyIds, int itemRelationId)
        {
            var query = new StringBuilder("SELECT * FROM ItemRelationProperty");
            query.Append($" WHERE ItemMetaItemRelationPropertyId  in {ParameterPrefix}Ids ");
            query.Append(" AND Status not like '%\":4,%' ");
            query.Append($" AND ItemRelationId = {ParameterPrefix}IRId");
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.AddDynamicParams(new { Ids = itemMetaitemRelationPropertyIds.ToArray() });
            dynamicParameters.AddDynamicParams(new { IRId = itemRelationId});
            return _db.GetData<ItemRelationProperty>(query.ToString(), dynamicParameters);
        }



        /// <summary>
        /// Returns every property of one relation that passes the status pattern, with the relation
        /// id bound as a parameter.
        /// </summary>
        public IEnumerable<ItemRelationProperty> GetIRPropertiesWithId(int ItemRelationId)
        {
            var query = new StringBuilder("SELECT * FROM ItemRelationProperty");
            query.Append(" WHERE Status not like '%\":4,%' ");
            query.Append($" AND ItemRelationId = {ParameterPrefix}Id");
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.AddDynamicParams(new { Id = ItemRelationId });
            return _db.GetData<ItemRelationProperty>(query.ToString(), dynamicParameters);
        }
        /// <summary>
        /// The ids are joined into the IN list as text, so [4, 9] gives IN (4,9). The query goes
        /// through GetWordData with no parameter object.
        /// </summary>
        public IEnumerable<ItemRelationProperty> GetItemPropertiesListByRelationId(IList<int> ids)
        {
            var query = new StringBuilder("SELECT * FROM ItemRelationProperty");
            query.Append(" WHERE ItemRelationId IN (" + string.Join(",", ids) + ")");            
            query.Append(" AND Status NOT LIKE '%\":4,%' ");
            return _db.GetWordData<ItemRelationProperty>(query.ToString());
        }
        public IEnumerable<ItemRelationProperty> GetItemPropertiesListByMetaItemId(int MetaItemId)
        {
            // Collects the properties of relations whose MetaItemRelation has MetaItemId at either
            // end. It then numbers them within each MetaItemRelationPropertyId and keeps num = 1,
            // so the result has one row per meta property, not every property. Only the five
            // listed columns are filled.
            var query = new StringBuilder("SELECT * FROM (SELECT IRP.Id,IRP.ItemRelationId,IRP.MetaItemRelationPropertyId,IRP.ItemMetaItemRelationPropertyId,IRP.Status,ROW_NUMBER() OVER(PARTITION BY IRP.MetaItemRelationPropertyId ORDER BY IRP.MetaItemRelationPropertyId) num FROM ItemRelationProperty IRP ");
            query.Append("INNER JOIN ItemRelation IR ON IR.Id=IRP.ItemRelationId INNER JOIN MetaItemRelation MR ON MR.Id=IR.MetaItemRelationId ");
            query.Append(" WHERE (MR.FromMetaItemId =" + MetaItemId.ToString() + " OR MR.ToMetaItemId=" + MetaItemId.ToString() + ")");
            query.Append(" AND IRP.Status NOT LIKE '%\":4,%' ) inn where inn.num=1");
            return _db.GetWordData<ItemRelationProperty>(query.ToString());
        }

        /// <summary>
        /// Works in two steps. First it finds the item linked through a WordPurpose 1 ItemWord to
        /// the Word 'ListManagement Configuration Columns'. Then it looks for property words on
        /// that item's relations whose ObjectItemId names viewItemId. Returns "Record Found" when
        /// such a row exists, and an empty string otherwise, including when no such item is found.
        /// </summary>
        public string GetViewRelationWithItemRelationProperty(int viewItemId)
        {

            var query = new StringBuilder("SELECT I.*  ");
            query.Append("FROM Item I");
            query.Append(" LEFT JOIN ItemWord IW ON IW.ItemId=I.Id and IW.Status not like '%\":4,%'");
            query.Append(" LEFT JOIN Word W ON IW.WordId = W.Id ");
            // The WHERE tests on W.Value and IW.WordPurpose discard rows where the LEFT JOINs
            // found no match, so only items that have the matching word pass.
            query.Append(" WHERE W.Value='ListManagement Configuration Columns' AND IW.WordPurpose=1 AND I.Status NOT LIKE '%\":4,%'");

            // Only the first returned item is used, and an Id of 0 or less is handled the same as
            // no item.
            var item = _db.GetWordData<Item>(query.ToString()).FirstOrDefault();
            if(item!=null && item.Id>0 )
            {
                var queryIRP = new StringBuilder("SELECT * FROM ItemRelationProperty IRP");
                queryIRP.Append(" INNER JOIN ItemRelationPropertyWord IRPW ON IRPW.ItemRelationPropertyId=IRP.Id AND IRPW.Status NOT LIKE '%\":4,%'");
                queryIRP.Append(" WHERE IRP.ItemRelationId IN(");
                // ObjectItemId is matched as text: ':' followed by the view id and then ',' or '}'
                // in the string, so id 12 does not match a stored 123 or 1200.
                // The IRPW condition sits inside the subquery and refers to the outer join row.
                queryIRP.Append(" SELECT IR.Id FROM ItemRelation IR WHERE(IR.FromItemId=" + item.Id.ToString() + " OR IR.ToItemId=" + item.Id.ToString() + ") AND IR.Status NOT LIKE '%\":4,%' AND (IRPW.ObjectItemId LIKE '%:" + viewItemId.ToString() + ",%' OR IRPW.ObjectItemId LIKE '%:" + viewItemId.ToString() + "}%') )");
                var list = _db.GetWordData<ItemRelationProperty>(queryIRP.ToString()).ToList();
                if (list != null && list.Count > 0)
                {
                    return "Record Found";
                                             
                }
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Reads every ItemRelationPropertyWord under properties whose
        /// ItemMetaItemRelationPropertyId is in the list, with no status filter, and collects the
        /// ids from each word's ObjectItemId JSON array. For
        /// [{"Id":5,"Name":"A"},{"Id":9,"Name":"B"}], ids 5 and 9 are added. An id found on several
        /// words repeats in the IN list, which the query tolerates. Returns an empty list when
        /// there are no words or no ids.
        /// </summary>
        public IEnumerable<Item> GetItemsUsedAsProperty(List<int> itemMetaItemRelationPropertyIDs)
        {
            IEnumerable<Item> items = new List<Item>();
            var query = new StringBuilder($"SELECT * FROM ITEMRELATIONPROPERTYWORD");
            query.Append($" WHERE ITEMRELATIONPROPERTYID IN ( SELECT ID FROM ITEMRELATIONPROPERTY WHERE ITEMMETAITEMRELATIONPROPERTYID IN ("+ string.Join(",", itemMetaItemRelationPropertyIDs) +"))");
            List<int> itemIDs = new List<int>();
            IEnumerable<ItemRelationPropertyWord> allIRPWords = _db.GetWordData<ItemRelationPropertyWord>(query.ToString());
            if (allIRPWords != null && allIRPWords.Count() > 0)
            {
                foreach (var item in allIRPWords)
                {
                    List<int> tempList = GetDeserializedObjectItems(item.ObjectItemId).Select(obj => obj.Id).ToList();
                    itemIDs.AddRange(tempList);
                }
                query = new StringBuilder("SELECT * FROM ITEM");
                // If every word has an empty ObjectItemId, itemIDs stays empty and this query
                // is not sent.
                query.Append(" WHERE ID IN (" + string.Join(",", itemIDs) + ")");
                items = itemIDs.Count > 0 ? _db.GetWordData<Item>(query.ToString()) : items;
            }
            return items;
        }

        /// <summary>
        /// Same two-step lookup as the other overload, narrowed to one relation when itemRelationId
        /// is above zero. A value of 0 or below searches all relations.
        /// </summary>
        public IEnumerable<Item> GetItemsUsedAsProperty(int itemRelationId, List<int> itemMetaItemRelationPropertyIDs)
        {
            IEnumerable<Item> items = new List<Item>();
            var query = new StringBuilder($"SELECT * FROM ITEMRELATIONPROPERTYWORD");
            query.Append($" WHERE ITEMRELATIONPROPERTYID IN ( SELECT ID FROM ITEMRELATIONPROPERTY WHERE ITEMMETAITEMRELATIONPROPERTYID IN (" + string.Join(",", itemMetaItemRelationPropertyIDs) + ")");
            if (itemRelationId > 0)
            {
                query.Append(" AND ITEMRELATIONID = " + itemRelationId.ToString());
            }
            // This parenthesis closes the IN subquery. It must be appended after the optional
            // ITEMRELATIONID condition so that the condition lands inside the subquery.
            query.Append(")");
            List<int> itemIDs = new List<int>();
            IEnumerable<ItemRelationPropertyWord> allIRPWords = _db.GetWordData<ItemRelationPropertyWord>(query.ToString());
            if (allIRPWords != null && allIRPWords.Count() > 0)
            {
                foreach (var item in allIRPWords)
                {
                    List<int> tempList = GetDeserializedObjectItems(item.ObjectItemId).Select(obj => obj.Id).ToList();
                    itemIDs.AddRange(tempList);
                }
                query = new StringBuilder("SELECT * FROM ITEM");
                query.Append(" WHERE ID IN (" + string.Join(",", itemIDs) + ")");
                items = itemIDs.Count > 0 ? _db.GetWordData<Item>(query.ToString()) : items;
            }
            return items;
        }

        /// <summary>
        /// A null or empty string returns an empty list without calling the serializer. Otherwise
        /// the text must be a JSON array of objects, and because no options are passed, property
        /// names must match Id and Name exactly in case.
        /// </summary>
        private IList<ObjectItem> GetDeserializedObjectItems(string objectItems)
        {
            if(string.IsNullOrEmpty(objectItems))
            {
                return new List<ObjectItem>();
            }
            else
            {
                return JsonSerializer.Deserialize<List<ObjectItem>>(objectItems);
            }
        }

        /// <summary>
        /// Element shape of the ObjectItemId JSON arrays; the callers here take only Id.
        /// </summary>
        private class ObjectItem
        {
            public int Id { get; set; }
            public string Name { get; set; }

        }
    }
}
