/*
 * Reads ItemProperty rows by item id or by meta item property id. Simple lookups pass a SQL string
 * to the base class's GetWordData. List-parameter and multi-map queries run through Dapper on
 * dbCon.Connection. The two multi-map queries left join ItemPropertyWord rows with WordPurpose 4
 * and fold them into each property's Words, keeping one ItemProperty instance per Id. Several
 * queries exclude rows by LIKE patterns on the Status text.
 */
using Dapper;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class ItemPropertyRepository : AbstractRepository<ItemProperty, int>
    {
        /// <summary>
        /// Holds the constructor's db cast to IDatabase, or null when db is not one; the multi-map
        /// methods check for null and return an empty list.
        /// </summary>
        private IDatabase dbCon;

        public ItemPropertyRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        public IEnumerable<ItemProperty> GetPropertiesByItemId(int itemId)
        {
            // Has no Status filter, so every row for the item comes back; itemId is written into
            // the SQL text rather than bound.
            var strQuery = new StringBuilder("select Id,ItemId,MetaItemPropertyId,Status from ItemProperty ");
            strQuery.Append("where ItemId =" + itemId);
            return _db.GetWordData<ItemProperty>(strQuery.ToString());
        }

        /// <summary>
        /// When both flags are true, isXmlExport wins over isValidate, because its branch is tested
        /// first below.
        /// </summary>
        public IEnumerable<ItemProperty> GetPropertiesByItemIds(List<int> itemIds, bool isValidate = false, bool isXmlExport = false)
        {
            if (dbCon != null)
            {
                StringBuilder strQuery = new StringBuilder("select IP.Id,IP.ItemId,IP.MetaItemPropertyId,MP.ValueType as PropertyValueType,IP.Status,IPW.ItemPropertyId,IPW.Id,IPW.WordId,IPW.WordPurpose,IPW.ObjectItemId,IPW.Status from ItemProperty IP ");
                strQuery.Append(" left join ItemPropertyWord IPW on IP.Id=IPW.ItemPropertyId and IPW.WordPurpose=4 ");
                // Outside export this filter sits in the join condition, so a property whose word
                // row fails it still comes back, with nulls in the word columns.
                if (!isXmlExport)
                {
                    strQuery.Append(" and IPW.Status not like '%\":4,%' ");
                }
                strQuery.Append(" left join MetaItemProperty MP ON IP.MetaItemPropertyId = MP.Id and MP.Status not like '%\":4,%' ");
                if (isXmlExport)
                {
                    // These IPW.Status tests sit in WHERE, so a property with no matching word row
                    // has a null IPW.Status, NOT LIKE gives unknown, and that property is dropped.
                    strQuery.Append($" where ItemId in {ParameterPrefix}Ids and IP.Status not like '%\":4,%' and IPW.Status not like '%\":4,%' ");
                }
                else if (isValidate)
                {
                    // The validate branch tests only IPW.Status, on two patterns, and leaves
                    // IP.Status unfiltered; like the export branch, it drops properties with no
                    // matching word row.
                    strQuery.Append($" where ItemId in {ParameterPrefix}Ids and  IPW.Status not like '%\":4,%' and IPW.Status not like '%\":2,%' ");
                }
                else
                {
                    strQuery.Append($" where ItemId in {ParameterPrefix}Ids and IP.Status not like '%\":4,%' ");
                }

                // Each call gets a new lookup; the map runs while Query reads the rows, and it
                // maps Id to the first ItemProperty seen.
                var lookup = new Dictionary<int, ItemProperty>();
                // splitOn "ItemPropertyId" sends IP.Id through IP.Status to the ItemProperty and
                // IPW.ItemPropertyId onward to the ItemPropertyWord. Rows for the same Id return
                // the same instance, so Distinct collapses the repeats.
                return dbCon.Connection.Query<ItemProperty, ItemPropertyWord, ItemProperty>(strQuery.ToString(), (i, w) =>
                {
                    // A property with three word rows arrives three times. The first arrival is
                    // stored, and the later two reuse it, so all words land on one object.
                    if (!lookup.TryGetValue(i.Id, out var p))
                        lookup.Add(i.Id, p = i);
                    if (w != null)
                    {
                        // A word with WordId 0 and no ObjectItemId is skipped; one with WordId 7,
                        // or any non-empty ObjectItemId, is added.
                        if ((w.WordId.HasValue && w.WordId.Value > 0) || (!string.IsNullOrEmpty(w.ObjectItemId)))
                            p.Words.Add(w);
                    }
                    return p;
                }, new { Ids = itemIds.ToArray() }, splitOn: "ItemPropertyId").Distinct();
            }
            return new List<ItemProperty>();
        }

        /// <summary>
        /// Unlike the item-id version, this one filters on MP.Id in WHERE, so a property whose
        /// MetaItemProperty fails the MP status join has null MP.Id and is dropped. The word status
        /// join filter applies only when validating without export.
        /// </summary>
        public IEnumerable<ItemProperty> GetPropertiesByMetaItemPropertyIds(List<int> metaItemPropertyIds, bool isValidate, bool isXmlExport)
        {
            if (dbCon != null)
            {
                StringBuilder strQuery = new StringBuilder("select IP.Id,IP.ItemId,IP.MetaItemPropertyId,MP.ValueType as PropertyValueType,IP.Status,IPW.ItemPropertyId,IPW.Id,IPW.WordId,IPW.WordPurpose,IPW.ObjectItemId,IPW.Status from ItemProperty IP ");
                strQuery.Append(" left join ItemPropertyWord IPW on IP.Id=IPW.ItemPropertyId and IPW.WordPurpose=4 ");
                if (isValidate && !isXmlExport)
                {
                    strQuery.Append(" and IPW.Status not like '%\":4,%' ");
                }
                strQuery.Append(" left join MetaItemProperty MP ON IP.MetaItemPropertyId = MP.Id and MP.Status not like '%\":4,%' ");
                if (isXmlExport)
                {
                    strQuery.Append($" where MP.Id in {ParameterPrefix}Ids and IP.Status not like '%\":4,%' and IPW.Status not like '%\":4,%' ");
                }
                else if (isValidate)
                {
                    // The validate branch here tests IP.Status on two patterns, where the item-id
                    // version tests IPW.Status.
                    strQuery.Append($" where MP.Id in {ParameterPrefix}Ids and  IP.Status not like '%\":4,%' and IP.Status not like '%\":2,%' ");
                }
                else
                {
                    strQuery.Append($" where MP.Id in {ParameterPrefix}Ids and IP.Status not like '%\":4,%' ");
                }

                // The words are folded exactly as in GetPropertiesByItemIds.
                var lookup = new Dictionary<int, ItemProperty>();
                return dbCon.Connection.Query<ItemProperty, ItemPropertyWord, ItemProperty>(strQuery.ToString(), (i, w) =>
                {
                    if (!lookup.TryGetValue(i.Id, out var p))
                        lookup.Add(i.Id, p = i);
                    if (w != null)
                    {
                        if ((w.WordId.HasValue && w.WordId.Value > 0) || (!string.IsNullOrEmpty(w.ObjectItemId)))
                            p.Words.Add(w);
                    }
                    return p;
                }, new { Ids = metaItemPropertyIds.ToArray() }, splitOn: "ItemPropertyId").Distinct();
            }
            return new List<ItemProperty>();
        }

        public IEnumerable<ItemProperty> GetPropertiesByMetaItemPropertyId(int metaItemPropertyId)
        {
            // Has no Status filter; metaItemPropertyId is written into the SQL text.
            var strQuery = new StringBuilder("select Id,ItemId,MetaItemPropertyId,Status from ItemProperty ");
            strQuery.Append("where MetaItemPropertyId =" + metaItemPropertyId);
            return _db.GetWordData<ItemProperty>(strQuery.ToString());
        }

        public IEnumerable<ItemProperty> GetNonDeletedPropertiesByMetaItemPropertyId(int metaItemPropertyId)
        {
            // When isSql is false, Status is cast to VARCHAR(1000) in both halves. The two column
            // lists stay alike for the UNION, which also removes duplicate rows. In the first
            // half, the WHERE test on I.Status leaves only items whose Status lacks the pattern.
            // In the second half, the item's Status must contain it with IsHistoric 0, and that
            // item must have a purpose-1 ItemWord whose Status contains '2,'. Both halves return
            // only properties of this meta id.
            var strQuery =
                new StringBuilder("SELECT IP.Id, IP.ItemId, IP.MetaItemPropertyId," + (isSql ? " IP.Status " : " CAST(IP.Status AS VARCHAR(1000)) ") + "FROM ItemProperty IP " +
                                  "JOIN Item I ON I.Id = IP.ItemId AND (I.Status NOT LIKE '%4,%' OR (I.Status LIKE '%4,%' AND I.IsHistoric = 0)) " +
                                  "JOIN ItemWord IW ON IW.ItemId = I.Id AND IW.WordPurpose = 1 AND IW.Status NOT LIKE '%4,%' " +
                                  "WHERE IP.MetaItemPropertyId = " + metaItemPropertyId + " AND IP.Status NOT LIKE '%4,%' AND I.Status NOT LIKE '%4,%' " +
                                  "UNION " +
                                  "SELECT OIP.Id, OIP.ItemId, OIP.MetaItemPropertyId," + (isSql ? " OIP.Status " : " CAST(OIP.Status AS VARCHAR(1000)) ") + "FROM ItemProperty OIP " +
                                  "WHERE OIP.ItemId IN ( " +
                                  "SELECT DISTINCT OIW.ItemId FROM ItemWord OIW " +
                                  "WHERE OIW.ItemId IN (select IP.ItemId FROM ItemProperty IP " +
                                                       "JOIN Item I ON I.Id = IP.ItemId AND (I.Status NOT LIKE '%4,%' OR (I.Status LIKE '%4,%' AND I.IsHistoric = 0)) " +
                                                       "JOIN ItemWord IW ON IW.ItemId = I.Id AND IW.WordPurpose = 1 AND IW.Status NOT LIKE '%4,%' " +
                                                       "WHERE IP.MetaItemPropertyId = " + metaItemPropertyId + " AND IP.Status NOT LIKE '%4,%' AND I.Status LIKE '%4,%') " +
                                  "AND OIW.WordPurpose = 1 AND OIW.Status LIKE '%2,%' " +
                                  ") AND OIP.MetaItemPropertyId = " + metaItemPropertyId);

            return _db.GetWordData<ItemProperty>(strQuery.ToString());
        }

        public IEnumerable<ItemProperty> GetPropertiesByItemIdandMetaItemPropertyId(int metaItemPropertyId, int ItemId)
        {
            var strQuery = new StringBuilder("select Id,ItemId,MetaItemPropertyId,Status from ItemProperty ");
            // This pattern is ':4,' without the quote used in the other queries.
            strQuery.Append("where Status NOT LIKE '%:4,%' and MetaItemPropertyId =" + metaItemPropertyId + " and ItemId =" + ItemId);

            return _db.GetWordData<ItemProperty>(strQuery.ToString());
        }

        public IList<ItemProperty> GetPropertiesByMetaItemPropertyIds(IList<int> metaItemPropertyIds)
        {
            // dbCon is used here without a null check, so db must be an IDatabase. An IList
            // overload takes only the id list, with no status filter.
            StringBuilder strQuery = new StringBuilder("select Id,ItemId,MetaItemPropertyId,Status from ItemProperty ");
            strQuery.Append($"where MetaItemPropertyId in {ParameterPrefix}Ids");
            return dbCon.Connection.Query<ItemProperty>(strQuery.ToString(), new { Ids = metaItemPropertyIds.ToArray() }).ToList();

        }
    }
}
