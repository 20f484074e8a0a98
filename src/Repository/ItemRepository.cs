/*
 * Read-only queries over the Item table for an int-keyed repository. Each method builds SQL text
 * in a StringBuilder and filters rows with LIKE tests on fragments of the Status text. The SQL
 * then runs either through the inherited _db helper or directly through Dapper on
 * dbCon.Connection. The Dapper paths use multi-mapping: splitOn names the column where each
 * further mapped object begins, and a per-call dictionary keyed by item Id folds all joined rows
 * of one item into a single Item whose Words, ChildItems, EnterpriseWords or EnterpriseIds collect
 * the extra objects, after which Distinct drops the repeated references. The only instance state
 * is dbCon, set once in the constructor; most Dapper-based methods return an empty list or a blank
 * Item when it is null. The inherited isSql flag switches between two SQL dialect forms, such as
 * ISNULL against nvl, or + against || for string concatenation.
 */
using System.Data;
using System.Text;
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;
using Task = TestSyncLibrary.Repository.Models.Task;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Repository over Item keyed by int; every public method here runs a SELECT and none writes.
    /// </summary>
    public class ItemRepository : AbstractRepository<Item, int>
    {
        /// <summary>
        /// Same object as the constructor's db when that implements IDatabase, otherwise null; its
        /// Connection is where the multi-mapping queries run.
        /// </summary>
        private IDatabase dbCon;
        public ItemRepository(IGenericDatabase db) : base(db)
        {
            // The as cast yields null instead of throwing, which is why most Dapper-based methods
            // test dbCon before touching Connection.
            dbCon = db as IDatabase;
        }

        /// <summary>
        /// Runs a query supplied by the caller, which must refer to a parameter named itemIds;
        /// Dapper expands the array into one value per id, as an IN list needs. itemIds must not be
        /// null because ToArray is called on it.
        /// </summary>
        public IEnumerable<object> GetAllItemsByMetaItemView(string query, List<int> itemIds)
        {

            DynamicParameters parameters = new DynamicParameters();
            parameters.AddDynamicParams(new { itemIds = itemIds.ToArray() });
            return _db.GetData<object>(query.ToString(), parameters);
        }

        /// <summary>
        /// Loads one item with its ItemWord rows. getItemJson adds I.ItemJSON to the columns,
        /// fetchHistoric narrows the word join to WordPurpose 1 and adds the historic filter, and
        /// fetchValidated keeps only rows whose word Status contains the fragment ":2,". Returns
        /// null when nothing matches, and a new blank Item when dbCon is null.
        /// </summary>
        public Item GetItem(int itemId, bool fetchValidated = false, bool fetchHistoric = false, bool getItemJson = false)
        {
            if (dbCon != null)
            {
                // Columns up to MetaItemStyle fill the Item; from IWN.ItemId onward they fill the
                // ItemWord, matching splitOn "ItemId" below, so the ItemWord columns must stay
                // after all item columns.
                var query = new StringBuilder("select I.Id,I.IsHistoric, " + (getItemJson ? " I.ItemJSON, " : " ") + " I.MetaItemId,MIW.WordId as MetaItemWordId,I.ParentId,I.Sequence,I.Name, I.ValidatedName,I.Status,I.Style,MI.Style as MetaItemStyle" +
                   ",IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordPurpose,IWN.Status from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId " + (fetchHistoric ? " and IWN.WordPurpose=1 " : ""));
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id ");
                // The meta item's word comes from the meta item it was cloned from when
                // ClonedMetaItemId is set, and from the meta item itself otherwise, limited to
                // WordPurpose 1 and to statuses without ":4,"; the match feeds MetaItemWordId.
                query.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                query.Append($"where I.Id= {ParameterPrefix}Id");
                // These tests on IWN sit in WHERE, so an item with no matching ItemWord row fails
                // them, since a null Status never satisfies LIKE. A row passes if the item is
                // historic, or if it is non-historic with a word Status containing ":2," and
                // either its own Status contains ":4," while the word Status lacks it, or its own
                // Status lacks ":4,".
                if (fetchHistoric)
                {
                    query.Append(" and  ((I.IsHistoric = 0 AND I.Status like '%\":4,%' AND IWN.Status like '%\":2,%' and IWN.Status not like '%\":4,%' ) OR (I.IsHistoric = 1) OR (I.IsHistoric=0 and I.Status not like '%\":4,%' and IWN.Status like '%\":2,%'  ) ) ");
                }
                if (fetchValidated)
                {
                    query.Append(" and IWN.Status like '%\":2,%' ");
                }
                // Maps each item Id to the first Item instance Dapper built for it, so later rows
                // of the same item add to that instance instead of creating another.
                var lookup = new Dictionary<int, Item>();
                var item = dbCon.Connection.Query<Item, ItemWord, Item>(query.ToString(),
                    (I, IWN) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(I.Id, out itemEntry))
                        {
                            lookup.Add(I.Id, itemEntry = I);
                        }
                        // A left join with no word gives a null ItemWord, or one with WordId 0;
                        // neither is added.
                        if (IWN != null && IWN.WordId > 0)
                            itemEntry.Words.Add(IWN);
                        return itemEntry;
                    }, new { Id = itemId }, splitOn: "ItemId").Distinct().FirstOrDefault();
                return item;
            }
            // Reached only when dbCon is null: callers get a blank Item here, not null.
            return new Item();
        }
        /// <summary>
        /// Lists the direct children of itemId (ParentId equal to itemId), each with its words and
        /// the ids of its own children whose Status lacks ":4,". Word rows whose Status contains
        /// ":4," are dropped in the join itself; the three flags otherwise act as in GetItem.
        /// </summary>
        public IEnumerable<Item> GetChildItems(int itemId, bool fetchValidated = false, bool fetchHistoric = false, bool getItemJson = false)
        {
            if (dbCon != null)
            {
                // I1.Id, aliased ChildItemId, is the last column and starts the third mapped
                // object, so splitOn "ItemId,ChildItemId" yields an Item, an ItemWord and a child
                // Item that carries only ChildItemId.
                var query = new StringBuilder("select I.Id, I.Name, " + (getItemJson ? " I.ItemJSON, " : " ") + " I.IsHistoric,I.MetaItemId,MIW.WordId as MetaItemWordId,I.ParentId,I.Sequence,I.Status,I.Style,MI.Style as MetaItemStyle,MIT.TypeName as MetaItemTypeName,MIT.IsRecursive as IsRecursive" +
                   ",IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordPurpose,IWN.Status,I1.Id as ChildItemId from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId  and IWN.Status not like '%\":4,%' " + (fetchHistoric ? " and IWN.WordPurpose=1 " : ""));
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id left join MetaItemType MIT on MIT.Id = MI.Type ");
                query.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                // This join repeats the parent row once per qualifying child, so an item with two
                // such children appears in at least two rows, each adding one entry to ChildItems.
                query.Append("left join item I1 on I.Id=I1.ParentId and I1.Status not like '%\":4,%' ");
                query.Append($"where I.ParentId = {ParameterPrefix}Id");
                if (fetchHistoric)
                {
                    query.Append(" and  ((I.IsHistoric = 0 AND I.Status like '%\":4,%' AND IWN.Status like '%\":2,%') OR (I.IsHistoric = 1) OR (I.IsHistoric=0 and I.Status not like '%\":4,%' and IWN.Status like '%\":2,%'  ) ) ");
                }
                if (fetchValidated)
                {
                    query.Append(" and IWN.Status like '%\":2,%' ");
                }
                var lookup = new Dictionary<int, Item>();
                return dbCon.Connection.Query<Item, ItemWord, Item, Item>(query.ToString(),
                    (i, w, childItem) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        if (w != null && w.WordId > 0)
                            itemEntry.Words.Add(w);
                        // When the I1 join found no child the third object is null or has
                        // ChildItemId 0, and nothing is added.
                        if (childItem != null && childItem.ChildItemId > 0)
                            itemEntry.ChildItems.Add(childItem);
                        return itemEntry;
                    }, new { Id = itemId }, splitOn: "ItemId,ChildItemId").Distinct();
            }
            // Empty result when dbCon is null.
            return new List<Item>();

        }
        /// <summary>
        /// All items of one meta item whose Status lacks ":4,", with their words, meta item type
        /// name, IsRecursive flag and child ids, folded per item as in GetChildItems. getItemJson
        /// adds ItemJSON to the columns.
        /// </summary>
        public IEnumerable<Item> GetItemsByMetaItem(int metaItemId, bool getItemJson = false)
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("select I.Id,I.IsHistoric, " + (getItemJson ? " I.ItemJSON, " : " ") + " I.MetaItemId,MIW.WordId as MetaItemWordId,I.ParentId,I.Name,I.Sequence,I.Status,I.Style,MI.Style as MetaItemStyle,MIT.IsRecursive as IsRecursive, MIT.TypeName as MetaItemTypeName" +
                    ",IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordPurpose,IWN.Status,I1.Id as ChildItemId from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId and IWN.Status not like '%\":4,%' ");
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id left join MetaItemType MIT on MIT.Id = MI.Type ");
                query.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                query.Append("left join item I1 on I.Id=I1.ParentId and I1.Status not like '%\":4,%' ");
                // MId is bound from the anonymous object passed to Query below; ParameterPrefix
                // supplies the marker the driver expects before a parameter name.
                query.Append($"where I.MetaItemId = {ParameterPrefix}MId  and I.Status not like '%\":4,%' ");
                var lookup = new Dictionary<int, Item>();
                return dbCon.Connection.Query<Item, ItemWord, Item, Item>(query.ToString(),
                    (i, w, childItem) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        if (w != null && w.WordId > 0)
                            itemEntry.Words.Add(w);
                        if (childItem != null && childItem.ChildItemId > 0)
                            itemEntry.ChildItems.Add(childItem);
                        return itemEntry;
                    }, new { MId = metaItemId }, splitOn: "ItemId,ChildItemId").Distinct();
            }
            return new List<Item>();

        }
        /// <summary>
        /// Items of several meta items with each ItemWord carrying its Word (Id, Value, ExportId).
        /// metaItemIds goes in as an array for Dapper's IN-list expansion and must not be null.
        /// </summary>
        public IEnumerable<Item> GetItemsWithWordByMetaItems(List<int> metaItemIds)
        {
            if (dbCon != null)
            {
                // W.ID is selected again as ItemWordID so the Word object starts at that column:
                // splitOn "ItemId,ItemWordID" divides each row into Item, ItemWord and Word.
                var query = new StringBuilder("select I.Id,I.IsHistoric,I.MetaItemId,I.Name,I.ValidatedName, MIW.WordId as MetaItemWordId,I.ParentId,I.Sequence,I.Status,I.Style,MI.Style as MetaItemStyle,MIT.IsRecursive as IsRecursive, MIT.TypeName as MetaItemTypeName" +
                    ",IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordPurpose, IWN.Status, W.ID as ItemWordID, W.Id, W.Value, W.ExportId from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId and IWN.Status not like '%\":4,%' ");
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id left join MetaItemType MIT on MIT.Id = MI.Type ");
                query.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                query.Append($"left join Word W on IWN.WordId = W.Id ");
                query.Append($"where I.MetaItemId in {ParameterPrefix}MIds  and I.Status not like '%\":4,%' ");
                var lookup = new Dictionary<int, Item>();
                return dbCon.Connection.Query<Item, ItemWord, Word, Item>(query.ToString(),
                    (i, w, word) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        // Word is joined through IWN.WordId, so a row without an ItemWord has no
                        // Word either; the Word is attached only alongside a real ItemWord.
                        if (w != null && w.WordId > 0)
                        {
                            w.Word = word;
                            itemEntry.Words.Add(w);
                        }
                        return itemEntry;
                    }, new { MIds = metaItemIds.ToArray() }, splitOn: "ItemId,ItemWordID").Distinct();
            }
            return new List<Item>();

        }
        /// <summary>
        /// Finds items that own an ItemProperty whose ItemPropertyWord refers to itemId in its
        /// ObjectItemId text. For itemId 42 the pattern is %{"id":42}%, and the closing brace keeps
        /// 421 from matching. The pattern is lower-case, so the non-isSql form lowers ObjectItemId
        /// first; the isSql form compares it as stored.
        /// </summary>
        public IEnumerable<Item> GetAllObjectItemsByItemId(int itemId)
        {
            var finalItemId = $"%{{\"id\":" + itemId + "}%";
            var query = new StringBuilder("select distinct I.Id,I.IsHistoric,I.MetaItemId,I.Name, I.ValidatedName, I.ParentId,I.Sequence,I.Status,I.Style from ItemPropertyWord IPW ");
            query.Append($" inner join ItemProperty IP on IP.Id=IPW.ItemPropertyId and IP.STATUS NOT LIKE '%\":4,%' ");
            // Items whose Status lacks ":4," always qualify; items whose Status contains it
            // qualify only with a non-empty Name. The non-isSql form casts Name to varchar(4000)
            // before applying nvl.
            query.Append("inner join Item I On I.Id=IP.ItemId and (I.STATUS NOT LIKE '%\":4,%' or (I.STATUS LIKE '%\":4,%' " + (isSql ? " AND ISNULL(I.Name,'')!=''))" : " AND nvl(cast(I.Name as varchar(4000)),'')!=''))"));
            query.Append(" where " + (isSql ? "ObjectItemId" : "lower(ObjectItemId)") + " like '" + finalItemId + "' ");
            // Rows come ordered by MetaItemId, and select distinct removes repeats when several
            // properties of one item refer to the same id.
            query.Append(" AND IPW.STATUS NOT LIKE '%\":4,%' order by I.MetaItemId");
            return _db.GetWordData<Item>(query.ToString());

        }
        /// <summary>
        /// Items of one meta item with their words and child ids, folded per item as above. A
        /// parentItemId of 0 limits the result to items whose ParentId is null.
        /// </summary>
        public IEnumerable<Item> GetItemsByMetaItemAndParent(int metaItemId, int parentItemId)
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("select I.Id,I.IsHistoric,I.MetaItemId,MIW.WordId as MetaItemWordId,I.ParentId,I.Sequence,I.Status,I.Style,MI.Style as MetaItemStyle,MIT.TypeName as MetaItemTypeName" +
                    ",IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordPurpose,I1.Id as ChildItemId from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId and IWN.Status not like '%\":4,%' ");
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id left join MetaItemType MIT on MIT.Id = MI.Type ");
                query.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                query.Append("left join item I1 on I.Id=I1.ParentId and I1.Status not like '%\":4,%' ");
                if (parentItemId == 0)
                    query.Append($"where I.MetaItemId = {ParameterPrefix}MId  and I.ParentId is null and I.Status not like '%\":4,%' ");
                else
                    query.Append($"where I.MetaItemId = {ParameterPrefix}MId and I.Status not like '%\":4,%' ");

                var lookup = new Dictionary<int, Item>();
                return dbCon.Connection.Query<Item, ItemWord, Item, Item>(query.ToString(),
                    (i, w, childItem) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        if (w != null && w.WordId > 0)
                            itemEntry.Words.Add(w);
                        if (childItem != null && childItem.ChildItemId > 0)
                            itemEntry.ChildItems.Add(childItem);
                        return itemEntry;
                    }, new { MId = metaItemId, parentItemId }, splitOn: "ItemId,ChildItemId").Distinct();
            }
            return new List<Item>();


        }
        /// <summary>
        /// Items of a meta item that are non-historic, whose Status contains ":4,", and that have a
        /// WordPurpose 1 word whose Status contains ":2," but not ":4,". This is the same condition
        /// as the first branch of GetItem's historic filter.
        /// </summary>
        public IEnumerable<Item> GetDisconnectedItemsByMetaItem(int metaItemId)
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("select I.Id,I.IsHistoric,I.MetaItemId,MIW.WordId as MetaItemWordId,I.ParentId,I.Sequence,I.Status,I.Style,MI.Style as MetaItemStyle,MIT.TypeName as MetaItemTypeName" +
                    ",IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordPurpose,I1.Id as ChildItemId from Item I ");
                // Only WordPurpose 1 words are joined, so Words holds only those; the WHERE tests
                // on IWN.Status then drop items that have none.
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId and IWN.WordPurpose=1 ");
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id left join MetaItemType MIT on MIT.Id = MI.Type ");
                query.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                query.Append("left join item I1 on I.Id=I1.ParentId and I1.Status not like '%\":4,%' ");
                query.Append($"where I.MetaItemId = {ParameterPrefix}MId  and I.IsHistoric = 0 AND I.Status like '%\":4,%' AND IWN.Status like '%\":2,%' and IWN.Status not like '%\":4,%' ");
                var lookup = new Dictionary<int, Item>();
                return dbCon.Connection.Query<Item, ItemWord, Item, Item>(query.ToString(),
                    (i, w, childItem) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        if (w != null && w.WordId > 0)
                            itemEntry.Words.Add(w);
                        if (childItem != null && childItem.ChildItemId > 0)
                            itemEntry.ChildItems.Add(childItem);
                        return itemEntry;
                    }, new { MId = metaItemId }, splitOn: "ItemId,ChildItemId").Distinct();
            }
            return new List<Item>();
        }
        /// <summary>
        /// Flat mapping through _db.GetData of Id, IsHistoric, MetaItemId, ParentId, Sequence,
        /// Status and Style for items of one meta item whose Status lacks ":4,". Name and
        /// ValidatedName are not selected; GetNonDeletedItemsByMetaItem_New adds them.
        /// </summary>
        public IEnumerable<Item> GetNonDeletedItemsByMetaItem(int metaItemId)
        {
            var query = new StringBuilder("SELECT Id, IsHistoric,  MetaItemId, ParentId, Sequence, Status, Style as Style FROM Item ");
            query.Append($" WHERE MetaItemId = {ParameterPrefix}MId AND Status NOT LIKE '%\":4,%' ");
            DynamicParameters param = new DynamicParameters ();
            param.AddDynamicParams(new { MId = metaItemId });
            return _db.GetData<Item>(query.ToString(), param);

        }

        /// <summary>
        /// Non-historic items of a meta item whose Status contains ":4,", matched on Name with
        /// LIKE. itemName is lower-cased and used as the pattern as given, so the caller supplies
        /// any % or _ wildcards, and a null itemName throws on ToLower. The non-isSql form also
        /// lowers Name before comparing.
        /// </summary>
        public IEnumerable<Item> GetItemsPendingForApproval(int metaItemId, string itemName)
        {
            var query = new StringBuilder("SELECT Id,Name,ValidatedName, IsHistoric, MetaItemId, ParentId, Sequence, Status, Style as Style FROM Item ");
            query.Append($" WHERE MetaItemId = {ParameterPrefix}MId AND Status LIKE '%\":4,%'  AND IsHistoric = 0 ");
            if (isSql)
                query.Append($" AND Name like {ParameterPrefix}Name ");
            else
                query.Append($" AND lower(Name) like {ParameterPrefix}Name ");
            DynamicParameters param = new DynamicParameters();
            param.AddDynamicParams(new { MId = metaItemId });
            param.AddDynamicParams(new { Name = itemName.ToLower() });
            return _db.GetData<Item>(query.ToString(), param);

        }
        /// <summary>
        /// Same filter as GetNonDeletedItemsByMetaItem, with Name and ValidatedName in the columns.
        /// </summary>
        public IEnumerable<Item> GetNonDeletedItemsByMetaItem_New(int metaItemId)
        {
            var query = new StringBuilder("SELECT Id, IsHistoric, MetaItemId, ParentId, Sequence, Status, Style as Style, Name, ValidatedName FROM Item ");
            query.Append($" WHERE MetaItemId = {ParameterPrefix}MId AND Status NOT LIKE '%\":4,%' ");
            DynamicParameters param = new DynamicParameters();
            param.AddDynamicParams(new { MId = metaItemId });
            return _db.GetData<Item>(query.ToString(), param);

        }
        /// <summary>
        /// includeDeletedItem set to true drops the Status test and returns every item of the meta
        /// item; false keeps only items whose Status lacks ":4,".
        /// </summary>
        public IEnumerable<Item> GetAllItemsByMetaItem(int metaItemId, bool includeDeletedItem = false)
        {
            var query = new StringBuilder("SELECT Id, IsHistoric, MetaItemId, ParentId, Sequence, Status, Style as Style, Name, ValidatedName FROM Item ");
            query.Append($" WHERE MetaItemId = {ParameterPrefix}MId");
            if (!includeDeletedItem)
            {
                query.Append(" and Status not like '%\":4,%' ");
            }
            DynamicParameters param = new DynamicParameters();
            param.AddDynamicParams(new { MId = metaItemId });
            return _db.GetData<Item>(query.ToString(), param);

        }

        /// <summary>
        /// Items whose ParentId is in parentIds, whatever their Status. Dapper expands the list
        /// into the IN clause; a null ParentId never matches IN, so root items are never returned
        /// here.
        /// </summary>
        public IEnumerable<Item> GetAllItemsByParentIds(IList<int> parentIds)
        {
            var query = new StringBuilder("SELECT Id, IsHistoric, MetaItemId, ParentId, Sequence, Status, Style as Style, Name, ValidatedName FROM Item ");
            query.Append($" WHERE ParentId in {ParameterPrefix}pIds");
            DynamicParameters param = new DynamicParameters();
            param.AddDynamicParams(new { pIds = parentIds });
            return _db.GetData<Item>(query.ToString(), param);

        }

        /// <summary>
        /// Same columns, selected by item Id regardless of Status.
        /// </summary>
        public IEnumerable<Item> GetAllItemsByIds(IList<int> itemIds)
        {
            var query = new StringBuilder("SELECT Id, IsHistoric, MetaItemId, ParentId, Sequence, Status, Style as Style, Name, ValidatedName FROM Item ");
            query.Append($" WHERE Id in {ParameterPrefix}pIds");
            DynamicParameters param = new DynamicParameters();
            param.AddDynamicParams(new { pIds = itemIds });
            return _db.GetData<Item>(query.ToString(), param);

        }

        /// <summary>
        /// Items of a meta item whose WordPurpose 1 word, with Status lacking ":4,", has a Value
        /// matching name by LIKE. name is lower-cased and used as the pattern unchanged. The WHERE
        /// test on W.Value makes the word joins required.
        /// </summary>
        public IEnumerable<Item> GetItemByNameAndMetaItemId(string name, int metaItemId)
        {
            var query = new StringBuilder("SELECT I.Id, I.IsHistoric, I.MetaItemId, I.ParentId, I.Sequence, I.Status, I.Style as Style, I.Name, I.ValidatedName FROM Item I ");
            query.Append("left join ItemWord IWN on I.Id=IWN.ItemId and IWN.WordPurpose=1 and IWN.Status not like '%\":4,%' ");
            query.Append("LEFT JOIN Word W ON IWN.WordId = W.Id ");
            query.Append($" WHERE MetaItemId = {ParameterPrefix}MId and " + (isSql ? "W.Value" : "lower(W.Value)") + $" like {ParameterPrefix}name");
            DynamicParameters param = new DynamicParameters();
            param.AddDynamicParams(new { MId = metaItemId });
            param.AddDynamicParams(new { name = name.ToLower() });

            return _db.GetData<Item>(query.ToString(), param);
        }

        /// <summary>
        /// Items whose meta item has Type metaType and whose WordPurpose 1 word Value matches the
        /// lower-cased name by LIKE. Each item carries the HostEnterpriseIds reached through
        /// MetaItemEnterprisePerspective and EnterprisePerspective. The second mapped object is a
        /// dynamic row holding the columns from HostEnterpriseId onward.
        /// </summary>
        public IEnumerable<Item> GetItemByNameAndMetaType(string name, int metaType)
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("SELECT I.Id, I.IsHistoric, I.MetaItemId, I.ParentId, I.Sequence, I.Status, I.Style as Style, EP.HostEnterpriseId FROM Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId and IWN.WordPurpose=1 and IWN.Status not like '%\":4,%' ");
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id  and MI.Status not like '%\":4,%' ");
                query.Append("left join MetaItemEnterprisePerspective MEP on MEP.MetaItemId=MI.Id and MEP.Status not like '%\":4,%' ");
                query.Append("left join EnterprisePerspective EP on MEP.EnterprisePerspectiveId=EP.Id ");
                query.Append("LEFT JOIN Word W ON IWN.WordId = W.Id ");
                // The tests on W.Value here and on MI.Type below sit in WHERE, so those left joins
                // must match for an item to be returned.
                query.Append($"WHERE " + (isSql ? "W.Value" : "lower(W.Value)") + $" like {ParameterPrefix}name and I.Status not like '%\":4,%' ");
                query.Append($" and MI.Type = {ParameterPrefix}metatype ");

                var lookup = new Dictionary<int, Item>();
                var item = dbCon.Connection.Query<Item, dynamic, Item>(query.ToString(),
                    (i, w) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        // A null second object means the perspective joins found no enterprise for
                        // this row; the item is kept unchanged.
                        if (w == null)
                            return itemEntry;
                        // The dynamic row is read as a dictionary and copied with a
                        // case-insensitive comparer, so the key HOSTENTERPRISEID is found whatever
                        // case the provider reports for the column name.
                        var dynamicObject = new Dictionary<string, object>((IDictionary<string, object>)w, StringComparer.OrdinalIgnoreCase);
                        // Convert.ToInt32 accepts whichever numeric type the provider returns; a
                        // null value becomes 0 and is then skipped by the test below.
                        var enterpriseId = Convert.ToInt32(dynamicObject["HOSTENTERPRISEID"]);
                        if (enterpriseId > 0)
                        {
                            // EnterpriseIds is created here if it is still null, before the first
                            // id is added.
                            if (itemEntry.EnterpriseIds == null)
                            {
                                itemEntry.EnterpriseIds = new List<int>();
                            }
                            itemEntry.EnterpriseIds.Add(enterpriseId);
                        }
                        return itemEntry;
                    }, new { metatype = metaType, name = name.ToLower() }, splitOn: "HostEnterpriseId").Distinct();
                return item;
            }
            return new List<Item>();
        }

        /// <summary>
        /// Returns an empty list without querying unless dbCon is set and both ids are positive.
        /// Otherwise it returns the items of metaItemId directly under parentItemId, whatever their
        /// own Status, with their words whose Status lacks ":4,".
        /// </summary>
        public IEnumerable<Item> GetItemsByMetaItemAndParentItem(int metaItemId, int parentItemId)
        {
            if (dbCon != null && metaItemId > 0 && parentItemId > 0)
            {
                var query = new StringBuilder("select I.Id,I.IsHistoric,I.MetaItemId,MIW.WordId as MetaItemWordId,I.ParentId,I.Sequence,I.Status,I.Style,MI.Style as MetaItemStyle,I.Name" +
                    ",IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordPurpose from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId and IWN.Status not like '%\":4,%' ");
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id ");
                query.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                query.Append($" where I.MetaItemId = {ParameterPrefix}MId");
                query.Append($" and I.ParentId = {ParameterPrefix}Id");
                var lookup = new Dictionary<int, Item>();
                return dbCon.Connection.Query<Item, ItemWord, Item>(query.ToString(),
                    (i, w) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        if (w != null && w.WordId > 0)
                            itemEntry.Words.Add(w);
                        return itemEntry;
                    }, new { Id = parentItemId, MId = metaItemId }, splitOn: "ItemId").Distinct();
            }
            return new List<Item>();
        }

        /// <summary>
        /// Items whose MetaItemId is in metaItemIds and whose ParentId is in parentItemIds. An
        /// empty list on either side returns an empty result without querying, and a null list
        /// throws on Any().
        /// </summary>
        public IEnumerable<Item> GetItemsByMetaItemsAndParentItems(List<int> metaItemIds, List<int> parentItemIds)
        {
            if (dbCon != null && metaItemIds.Any() && parentItemIds.Any())
            {
                var query = new StringBuilder("select I.Id,I.IsHistoric,I.MetaItemId,MIW.WordId as MetaItemWordId,I.ParentId,I.Sequence,I.Status,I.Name, I.ValidatedName, I.Style,MI.Style as MetaItemStyle" +
                    ",IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordId,IWN.Status,IWN.WordPurpose from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId and IWN.Status not like '%\":4,%' ");
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id ");
                query.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                query.Append($" where I.MetaItemId in {ParameterPrefix}MId");
                query.Append($" and I.ParentId in {ParameterPrefix}Id");
                var lookup = new Dictionary<int, Item>();
                return dbCon.Connection.Query<Item, ItemWord, Item>(query.ToString(),
                    (i, w) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        if (w != null && w.WordId > 0)
                            itemEntry.Words.Add(w);
                        return itemEntry;
                    }, new { Id = parentItemIds.ToArray(), MId = metaItemIds.ToArray() }, splitOn: "ItemId").Distinct();
            }
            return new List<Item>();
        }

        /// <summary>
        /// Items used as CategoryId by a MetaItemProperty or MetaItemRelationProperty whose Status
        /// lacks ":4,". With both left joins plus the not-null test, an item qualifies if either
        /// table refers to it. An item referred to several times comes back once per joined row
        /// before Distinct is applied to the mapped results.
        /// </summary>
        public IEnumerable<Item> GetAllCategoryItems()
        {
            if (dbCon != null)
            {
                DynamicParameters param = new DynamicParameters();
                var query = new StringBuilder("select I.Id,I.IsHistoric,I.MetaItemId,I.ParentId,I.Sequence,I.Status,I.Style,I.Name from Item I ");
                query.Append("left join MetaItemProperty MP on MP.CategoryId=I.Id and MP.Status not like '%\":4,%'  ");
                query.Append("left join MetaItemRelationProperty MIRP on MIRP.CategoryId=I.Id and MIRP.Status not like '%\":4,%' ");
                query.Append("where I.Status not like '%\":4,%' and (MP.CategoryId is not null or MIRP.CategoryId is not null)");
                return _db.GetData<Item>(query.ToString(), param).Distinct();
            }
            return new List<Item>();
        }


        /// <summary>
        /// Direct children of parentId regardless of Status, without Name or ValidatedName.
        /// </summary>
        public IEnumerable<Item> GetItemsByParentItem(int parentId)
        {
            var query = new StringBuilder("SELECT Id, IsHistoric, MetaItemId, ParentId, Sequence, Status, Style as Style FROM Item ");
            query.Append($" WHERE ParentId = {ParameterPrefix}Id");
            DynamicParameters param = new DynamicParameters();
            param.AddDynamicParams(new { Id = parentId });
            return _db.GetData<Item>(query.ToString(), param);

        }

        /// <summary>
        /// Children of any of parentIds whose Status lacks ":4,"; GetItemsByParentItems_Delete
        /// returns the other side of the same split.
        /// </summary>
        public IEnumerable<Item> GetItemsByParentItems_New(IList<int> parentIds)
        {
            var query = new StringBuilder("SELECT Id, IsHistoric, MetaItemId, ParentId, Sequence, Status, Style as Style, Name, ValidatedName FROM Item ");
            query.Append($" WHERE ParentId in {ParameterPrefix}pIds and status not like '%\":4,%' ");
            DynamicParameters param = new DynamicParameters();
            param.AddDynamicParams(new { pIds = parentIds });
            return _db.GetData<Item>(query.ToString(), param);

        }

        /// <summary>
        /// Children of any of parentIds whose Status contains ":4,", the rows
        /// GetItemsByParentItems_New leaves out.
        /// </summary>
        public IEnumerable<Item> GetItemsByParentItems_Delete(IList<int> parentIds)
        {
            var query = new StringBuilder("SELECT Id, IsHistoric, MetaItemId, ParentId, Sequence, Status, Style as Style, Name, ValidatedName FROM Item ");
            query.Append($" WHERE ParentId in {ParameterPrefix}pIds and status like '%\":4,%' ");
            DynamicParameters param = new DynamicParameters();
            param.AddDynamicParams(new { pIds = parentIds });
            return _db.GetData<Item>(query.ToString(), param);
        }

        /// <summary>
        /// Children of one parent whose Status lacks ":4,", including Name and ValidatedName.
        /// </summary>
        public IEnumerable<Item> GetNonDeletedItemsByParentItem(int parentId)
        {
            var query = new StringBuilder("SELECT Id, IsHistoric, MetaItemId, ParentId, Sequence, Status, Style as Style, Name, ValidatedName FROM Item ");
            query.Append($" WHERE ParentId = {ParameterPrefix}Id AND Status NOT LIKE '%\":4,%' ");
            DynamicParameters param = new DynamicParameters();
            param.AddDynamicParams(new { Id = parentId });
            return _db.GetData<Item>(query.ToString(), param);

        }
        /// <summary>
        /// Children of parentId within one meta item, or that meta item's root items (ParentId IS
        /// NULL) when parentId has no value. Both ints are formatted straight into the SQL text.
        /// </summary>
        public IEnumerable<Item> GetNonDeletedItemsByParentItem2(int? parentId, int metaItemId)
        {
            var query = new StringBuilder("SELECT Id, IsHistoric, MetaItemId, ParentId, Sequence, Status, Style as Style, Name, ValidatedName FROM Item ");
            if (parentId.HasValue)
            {
                query.Append($" WHERE MetaItemId = {metaItemId} AND ParentId = {parentId.Value} AND Status NOT LIKE '%\":4,%' ");
            }
            else
            {
                query.Append($" WHERE MetaItemId = {metaItemId} AND ParentId IS NULL AND Status NOT LIKE '%\":4,%' ");
            }
            var param = new DynamicParameters();
            param.AddDynamicParams(new { Id = parentId });
            return _db.GetData<Item>(query.ToString(), param);
        }

        /// <summary>
        /// Items of several meta items with their ItemWord rows. metaItemIds is joined into the SQL
        /// text, so [3, 7] gives IN (3,7). The MetaItemWord join here uses the meta item's own Id
        /// only, without the ClonedMetaItemId alternative used by the other methods.
        /// </summary>
        public IEnumerable<Item> GetItemsByMetaItems(List<int> metaItemIds, bool fetchValidated = false, bool checkHistoric = false)
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("select I.Id,I.IsHistoric,I.MetaItemId,MIW.WordId as MetaItemWordId,I.ParentId,I.Sequence,I.Status,I.Style,I.Name, MI.Style as MetaItemStyle" +
                    ",IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordPurpose,IWN.Status from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId " + (checkHistoric ? " and IWN.WordPurpose=1 " : ""));
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id ");
                query.Append("left join MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                query.Append("where I.MetaItemId IN (" + string.Join(",", metaItemIds) + ")");
                // checkHistoric applies the same historic filter as GetItem. Otherwise both the
                // item and the word Status must lack ":4,", and because the word test sits in
                // WHERE, an item with no word row is left out.
                if (checkHistoric)
                {
                    query.Append(" and  ((I.IsHistoric = 0 AND I.Status like '%\":4,%' AND IWN.Status like '%\":2,%' and IWN.Status not like '%\":4,%' ) OR (I.IsHistoric = 1) OR (I.IsHistoric=0 and I.Status not like '%\":4,%' and IWN.Status like '%\":2,%'  ) ) ");
                }
                else
                {
                    query.Append(" and  I.Status not like '%\":4,%'  and IWN.Status not like '%\":4,%' ");
                }
                if (fetchValidated)
                {
                    query.Append(" and IWN.Status like '%\":2,%' ");
                }
                var lookup = new Dictionary<int, Item>();
                return dbCon.Connection.Query<Item, ItemWord, Item>(query.ToString(),
                    (i, w) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        // Every non-null ItemWord is added here, including one whose WordId is 0.
                        if (w != null)
                            itemEntry.Words.Add(w);
                        return itemEntry;
                    }, null, splitOn: "ItemId").Distinct();
            }
            return new List<Item>();

        }


        /// <summary>
        /// Items of one meta item under taskId, joined to ItemWord and Word by listing the tables
        /// in FROM, which works as inner joins, so an item without a word row is not returned. Both
        /// ints are written into the text, and SELECT * returns every column of all three tables
        /// for GetWordData to map.
        /// </summary>
        public IEnumerable<Item> GetStepsByTaskIdAndMetaItemId(int metaItemId, int taskId)
        {
            var query = new StringBuilder("SELECT * FROM Word W,ItemWord Iw, Item I WHERE Iw.WordId = w.Id AND I.Id =Iw.ItemId AND I.MetaItemId = " + metaItemId);
            query.Append(" AND I.ParentId IS NOT NULL AND I.ParentId = " + taskId);
            query.Append(" AND I.Status NOT LIKE '%\":4,%' ");
            return _db.GetWordData<Item>(query.ToString());
        }


        /// <summary>
        /// Items of the listed meta items with their ItemWord and Word columns in one flat row per
        /// word; both Status tests exclude ":4,", and the inner joins drop items with no word. The
        /// meta item filter is placed in the ON clause of the Word join, which for inner joins
        /// filters just as WHERE would.
        /// </summary>
        public IEnumerable<Item> GetAllTasks(List<int> metaItemIds)
        {
            var query = new StringBuilder("SELECT I.Id, MetaItemId, I.Style, I.Sequence, I.IsHistoric, IW.ItemId, IW.WordId, IW.WordPurpose,IW.Status, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture FROM Item I INNER JOIN ItemWord IW ON I.Id = IW.ItemId INNER JOIN Word W ON W.Id = IW.WordId AND I.MetaItemId in (" + string.Join(",", metaItemIds) + ")");
            query.Append(" AND I.Status NOT LIKE '%\":4,%' AND Iw.Status NOT LIKE '%\":4,%' ");
            return _db.GetWordData<Item>(query.ToString());
        }


        /// <summary>
        /// Every item whose Status contains ":3," and lacks ":4,", with ItemJSON, words, meta item
        /// type data and child ids, folded per item as in GetItemsByMetaItem. No parameters are
        /// sent.
        /// </summary>
        public IEnumerable<Item> GetAllPublished()
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("select I.Id,I.IsHistoric, I.ItemJSON, I.MetaItemId,MIW.WordId as MetaItemWordId,I.ParentId,I.Name,I.Sequence,I.Status,I.Style,MI.Style as MetaItemStyle,MIT.IsRecursive as IsRecursive, MIT.TypeName as MetaItemTypeName" +
                    ",IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordPurpose,IWN.Status,I1.Id as ChildItemId from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId and IWN.Status not like '%\":4,%' ");
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id left join MetaItemType MIT on MIT.Id = MI.Type ");
                query.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                query.Append("left join item I1 on I.Id=I1.ParentId and I1.Status not like '%\":4,%' ");
                query.Append($"where I.Status LIKE '%\":3,%' and I.Status not like '%\":4,%' ");
                var lookup = new Dictionary<int, Item>();
                return dbCon.Connection.Query<Item, ItemWord, Item, Item>(query.ToString(),
                    (i, w, childItem) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        if (w != null && w.WordId > 0)
                            itemEntry.Words.Add(w);
                        if (childItem != null && childItem.ChildItemId > 0)
                            itemEntry.ChildItems.Add(childItem);
                        return itemEntry;
                    }, splitOn: "ItemId,ChildItemId").Distinct();
            }
            return new List<Item>();

        }


        /// <summary>
        /// Flat columns, ItemJSON included, for items of the listed meta items whose Status lacks
        /// ":4,". The ids are joined into the text, so [5, 9] gives IN (5,9).
        /// </summary>
        public IEnumerable<Item> GetAllTaskItems(List<int> metaItemIds)
        {
            var query = new StringBuilder("SELECT I.Id, I.MetaItemId, I.Style, I.ItemJSON, I.Sequence, I.IsHistoric, I.Name ");
            query.Append(" FROM Item I where I.MetaItemId in (" + string.Join(",", metaItemIds) + ")");
            query.Append(" AND I.Status NOT LIKE '%\":4,%' ");
            return _db.GetWordData<Item>(query.ToString());
        }


        /// <summary>
        /// Items by Id with their words, whatever the Status of either. fetchValidated adds the
        /// ":2," word test to the join condition, not to WHERE, so items without such a word are
        /// still returned without those words. In GetItem the same flag removes such items instead.
        /// </summary>
        public IEnumerable<Item> GetAllItemsByItemIdsForSync(List<int> itemIds,bool fetchValidated=false)
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("select I.Id, I.IsHistoric, I.MetaItemId, I.Name, I.ValidatedName, MIW.WordId as MetaItemWordId, I.ParentId, I.Sequence, I.Status, I.Style, MI.Style as MetaItemStyle" +
                    ", IWN.ItemId, IWN.Id, IWN.WordId, IWN.WordPurpose, IWN.Status from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId ");
                if (fetchValidated)
                {
                    query.Append(" and IWN.Status like '%\":2,%' ");
                }
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id ");
                query.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                query.Append($"where I.Id in {ParameterPrefix}Ids ");
                var lookup = new Dictionary<int, Item>();
                return dbCon.Connection.Query<Item, ItemWord, Item>(query.ToString(),
                    (i, w) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        if (w != null && w.WordId > 0)
                            itemEntry.Words.Add(w);
                        return itemEntry;
                    }, new { Ids = itemIds.ToArray() }, splitOn: "ItemId").Distinct();
            }
            return new List<Item>();
        }

        /// <summary>
        /// SELECT * of the listed items, mapped by column name, with every Status included; itemIds
        /// must not be null.
        /// </summary>
        public IEnumerable<Item> GetItemsByItemIds(List<int> itemIds)
        {
            var query = $"select * from Item where Id in {ParameterPrefix}ids";
            DynamicParameters param = new DynamicParameters();
            param.AddDynamicParams(new { ids = itemIds.ToArray() });
            return _db.GetData<Item>(query, param);
        }

        /// <summary>
        /// Items by Id whose Status lacks ":4,", with their words whose Status lacks it too.
        /// fetchValidated further limits the joined words to those containing ":2,"; since that
        /// test is in the join condition, items without such a word are still kept.
        /// </summary>
        public IEnumerable<Item> GetAllItemsByItemIds(List<int> itemIds, bool fetchValidated=false)
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("select I.Id,I.IsHistoric,I.Name,I.MetaItemId,MIW.WordId as MetaItemWordId,I.ParentId,I.Sequence,I.Status,I.Style,MI.Style as MetaItemStyle" +
                    ",IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordPurpose, IWN.Status from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId and IWN.Status not like '%\":4,%' ");
                if (fetchValidated)
                {
                    query.Append(" and IWN.Status like '%\":2,%' ");
                }
                query.Append("left join MetaItem MI on I.MetaItemId=MI.Id ");
                query.Append("left join MetaItemWord MIW on ((MI.ClonedMetaItemId is null and MI.Id=MIW.MetaItemId) or (MI.ClonedMetaItemId is not null and MI.ClonedMetaItemId=MIW.MetaItemId)) and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
                query.Append($"where I.Id in {ParameterPrefix}Ids and I.Status not like '%\":4,%' ");
                var lookup = new Dictionary<int, Item>();
                return dbCon.Connection.Query<Item, ItemWord, Item>(query.ToString(),
                    (i, w) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        if (w != null && w.WordId > 0)
                            itemEntry.Words.Add(w);
                        return itemEntry;
                    }, new { Ids = itemIds.ToArray() }, splitOn: "ItemId").Distinct();
            }
            return new List<Item>();

        }

        /// <summary>
        /// Items whose meta item type name matches type by LIKE. Each carries its WordPurpose 1
        /// word and the WordPurpose 1 words of the host enterprises reached through the meta item's
        /// enterprise perspectives. type is lower-cased and used as the pattern as given.
        /// </summary>
        public IEnumerable<Item> GetAllItemsByType(string type)
        {
            if (dbCon != null)
            {
                // The select list runs Item (I.Id only), then ItemWord from IWN.ItemId, then the
                // enterprise word from EW.EnterpriseId. splitOn "ItemId,EnterpriseId" follows
                // those boundaries, and the Id, WordId and WordPurpose columns of EnterpriseWord
                // fill an ItemWord instance by name.
                var query = new StringBuilder("select I.Id, IWN.ItemId,IWN.Id,IWN.WordId,IWN.WordPurpose,EW.EnterpriseId,EW.Id,EW.WordId,EW.WordPurpose from Item I ");
                query.Append("left join ItemWord IWN on I.Id=IWN.ItemId and IWN.WordPurpose=1 and IWN.Status not like '%\":4,%' ");
                query.Append("left join MetaItem M on M.Id=I.MetaItemId and M.Status not like '%\":4,%' ");
                query.Append("left join MetaItemType MT on M.Type=MT.Id ");
                query.Append("left join MetaItemEnterprisePerspective MEP on MEP.MetaItemId=M.Id and MEP.Status not like '%\":4,%' ");
                query.Append("left join EnterprisePerspective EP on MEP.EnterprisePerspectiveId=EP.Id ");
                query.Append(" Left join Enterprise E on EP.HostEnterpriseId=E.id and E.Status not like '%\":4,%' ");
                query.Append("Left Join EnterpriseWord EW on E.Id=EW.EnterpriseId and EW.WordPurpose=1  and EW.Status not like '%\":4,%' ");
                query.Append($"Where " + (isSql ? "MT.TypeName" : "lower(MT.TypeName)") + $" like {ParameterPrefix}type and I.Status not like '%\":4,%' ");
                var lookup = new Dictionary<int, Item>();
                var item = dbCon.Connection.Query<Item, ItemWord, ItemWord, Item>(query.ToString(),
                    (i, w, ew) =>
                    {
                        Item itemEntry;

                        if (!lookup.TryGetValue(i.Id, out itemEntry))
                        {
                            lookup.Add(i.Id, itemEntry = i);
                        }
                        if (w != null && w.WordId > 0)
                            itemEntry.Words.Add(w);
                        // Enterprise words go to EnterpriseWords; they are skipped when the
                        // enterprise chain found no word.
                        if (ew != null && ew.WordId > 0)
                            itemEntry.EnterpriseWords.Add(ew);
                        return itemEntry;
                    }, new { type = type.ToLower() }, splitOn: "ItemId,EnterpriseId").Distinct();
                return item;
            }
            return new List<Item>();
        }

        /// <summary>
        /// Items of metaItemId that are the ToItemId of an ItemRelation whose FromItemId is
        /// fromItemId, with their WordPurpose 1 words. The WHERE test on IR makes that left join
        /// required. There is no dbCon check here, so the database given to the constructor must
        /// implement IDatabase.
        /// </summary>
        public IEnumerable<Item> GetItemsByRelationAndMetaItem(int fromItemId, int metaItemId)
        {
            var query = new StringBuilder("SELECT I.Id, I.ParentId, I.MetaItemId, I.Status, I.Style, I.Sequence, I.IsHistoric, ");
            query.Append(" IW.ItemId, IW.Id, IW.WordId, IW.WordPurpose, IW.Status ");
            query.Append(" FROM Item I ");
            query.Append(" LEFT JOIN ItemWord IW on I.Id=IW.ItemId and IW.WordPurpose=1 and IW.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN  MetaItem MI on I.MetaItemId=MI.Id ");
            query.Append(" LEFT JOIN  MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN ItemRelation IR ON IR.ToItemId = I.Id ");
            query.Append($" WHERE IR.FromItemId = {ParameterPrefix}fromItemId ");
            query.Append($" AND I.MetaItemId = {ParameterPrefix}metaItemId ");

            var lookup = new Dictionary<int, Item>();
            return dbCon.Connection.Query<Item, ItemWord, Item>(query.ToString(),
                (i, iw) =>
                {
                    Item itemEntry;

                    if (!lookup.TryGetValue(i.Id, out itemEntry))
                    {
                        lookup.Add(i.Id, itemEntry = i);
                    }
                    if (iw != null && iw.WordId > 0)
                        itemEntry.Words.Add(iw);
                    return itemEntry;
                }, new { fromItemId, metaItemId }, splitOn: "ItemId").Distinct();
        }

        /// <summary>
        /// Returns the source items of every relation whose MetaItemRelation goes from
        /// fromMetaItemId to toMetaItemId. The parameter names are written with ParameterPrefix.
        /// </summary>
        public IEnumerable<Item> GetItemsByMetaItemRelations(int fromMetaItemId, int toMetaItemId)
        {

            var query = new StringBuilder("SELECT I.Id, I.ParentId, I.MetaItemId, I.Status, I.Style, I.Sequence, I.IsHistoric, ");
            query.Append(" IW.ItemId, IW.Id, IW.WordId, IW.WordPurpose, IW.Status ");
            query.Append(" FROM Item I ");
            query.Append(" LEFT JOIN ItemWord IW on I.Id=IW.ItemId and IW.WordPurpose=1 and IW.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN  MetaItem MI on I.MetaItemId=MI.Id ");
            query.Append(" LEFT JOIN  MetaItemWord MIW on MI.Id=MIW.MetaItemId and MIW.WordPurpose=1 and MIW.Status not like '%\":4,%' ");
            query.Append(" LEFT JOIN ItemRelation IR ON IR.FromItemId = I.Id ");
            // The subquery picks the relation types going from FromMetaItemId to ToMetaItemId.
            // Testing MetaItemRelationId in WHERE drops items that are not the source of such a
            // relation, so the ItemRelation join becomes required. An item that is the source of
            // several matching relations yields several rows, which the lookup folds into one
            // instance.
            query.Append($" WHERE MetaItemRelationId IN (SELECT ID FROM MetaItemRelation WHERE  FromMetaItemId = {ParameterPrefix}FromMetaItemId AND ToMetaItemId = {ParameterPrefix}ToMetaItemId) ");

            var lookup = new Dictionary<int, Item>();
            // Like GetItemsByRelationAndMetaItem, this has no dbCon check and needs an IDatabase.
            return dbCon.Connection.Query<Item, ItemWord, Item>(query.ToString(),
                (i, iw) =>
                {
                    Item itemEntry;

                    if (!lookup.TryGetValue(i.Id, out itemEntry))
                    {
                        lookup.Add(i.Id, itemEntry = i);
                    }
                    if (iw != null && iw.WordId > 0)
                        itemEntry.Words.Add(iw);
                    return itemEntry;
                }, new { fromMetaItemId, toMetaItemId }, splitOn: "ItemId").Distinct();
        }


        /// <summary>
        /// Items of a meta item with a word whose Status lacks ":4," and whose Value contains
        /// searchText; each ItemWord carries its Word. searchText is lower-cased and wrapped in %,
        /// so "Pump" becomes %pump%, and any % or _ inside it still act as wildcards. Requires
        /// dbCon.
        /// </summary>
        public IEnumerable<Item> GetItemsBySearchTextAndMetaItem(int metaItemId, string searchText)
        {
            // W.Id is selected again as WordId so the Word segment begins at a column with the
            // second name in splitOn "ItemId,WordId".
            var query = new StringBuilder("SELECT I.Id,IW.ItemId, IW.WordId, IW.WordPurpose,W.Id AS WordId,W.Id, W.Value FROM Item I ");
            query.Append("left join ItemWord IW on I.Id=IW.ItemId and IW.Status not like '%\":4,%' ");
            query.Append("LEFT JOIN Word W ON IW.WordId = W.Id ");
            // W.Value is tested in WHERE, so only rows with a matching word survive; Words then
            // holds the matching words, not every word of the item.
            query.Append($" WHERE MetaItemId = {ParameterPrefix}MId and " + (isSql ? "W.Value" : "lower(W.Value)") + $" like {ParameterPrefix}name and I.Status not like '%\":4,%'");
            var lookup = new Dictionary<int, Item>();
            return dbCon.Connection.Query<Item, ItemWord, Word, Item>(query.ToString(),
                (i, iw, w) =>
                {
                    Item itemEntry;

                    if (!lookup.TryGetValue(i.Id, out itemEntry))
                    {
                        lookup.Add(i.Id, itemEntry = i);
                    }
                    if (iw != null && iw.WordId > 0)
                    {
                        // The Word is attached only when it has a positive Id.
                        if (w != null && w.Id > 0)
                        {
                            iw.Word = w;
                        }
                        itemEntry.Words.Add(iw);
                    }

                    return itemEntry;
                }, new { MId = metaItemId, name = "%" + searchText.ToLower() + "%" }, splitOn: "ItemId,WordId").Distinct();
        }

        /// <summary>
        /// Tasks of metaitemId related to roleId in either direction, gathered by two queries. The
        /// first finds items that are the ToItemId of a relation from roleId; the second finds
        /// items that are the FromItemId of a relation to roleId. Both ints are written into the
        /// SQL text.
        /// </summary>
        public IEnumerable<Task> GetTasksByRoleAndTask(int roleId, int metaitemId)
        {
            var query = new StringBuilder();
            query.Append(" select I.Id, I.MetaItemId, I.Style, I.ItemJSON, I.Sequence, I.IsHistoric, IW.ItemId, IW.WordId, IW.WordPurpose,IW.Status, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture ");
            query.Append(" FROM ITEM I ");
            query.Append(" LEFT JOIN ItemRelation IR on I.Id= IR.ToItemId AND IR.Status NOT LIKE '%\":4,%' ");
            query.Append(" LEFT JOIN ItemWord IW ON I.Id = IW.ItemId AND IW.Status NOT LIKE '%\":4,%' ");
            query.Append(" LEFT JOIN Word W ON W.Id = IW.WordId  ");
            // The test on IR.FromItemId sits in WHERE, which makes the ItemRelation left join
            // required.
            query.Append(" where I.MetaItemId=" + metaitemId + " and (IR.FromItemId = " + roleId + ") AND I.Status NOT LIKE '%\":4,%'");
           var  tasks = _db.GetWordData<Task>(query.ToString()).ToList();
            // The builder is cleared and reused for the mirrored second query.
            query.Clear();
            query.Append(" select I.Id, I.MetaItemId, I.Style, I.ItemJSON, I.Sequence, I.IsHistoric, IW.ItemId, IW.WordId, IW.WordPurpose,IW.Status, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture ");
            query.Append(" FROM ITEM I ");
            query.Append(" LEFT JOIN ItemRelation IR1 on I.Id = IR1.FromItemId AND IR1.Status NOT LIKE '%\":4,%' ");
            query.Append(" LEFT JOIN ItemWord IW ON I.Id = IW.ItemId AND IW.Status NOT LIKE '%\":4,%' ");
            query.Append(" LEFT JOIN Word W ON W.Id = IW.WordId  ");
            query.Append(" where I.MetaItemId=" + metaitemId + " and (IR1.ToItemId = " + roleId + ") AND I.Status NOT LIKE '%\":4,%'");
            // The second result is appended to the first without merging, so an item related both
            // ways appears in both parts.
            tasks.AddRange(_db.GetWordData<Task>(query.ToString()));
            return tasks;
        }

        /// <summary>
        /// One query for items of metaitemId linked to roleId at either end of a relation whose
        /// Status lacks ":4,". avoidJSONLoad leaves ItemJSON out of the select list; the two column
        /// lists are otherwise the same.
        /// </summary>
        public IEnumerable<Item> GetItemsByRoleAndTask(int roleId, int metaitemId, bool avoidJSONLoad)
        {
            var query = new StringBuilder();
            if (avoidJSONLoad)
            {
                query.Append(" select I.Id, I.MetaItemId, I.Style, I.Sequence, I.IsHistoric, I.Name, IW.ItemId, IW.WordId, IW.WordPurpose,IW.Status, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture ");
            }
            else
            {
                query.Append(" select I.Id, I.MetaItemId, I.Style, I.ItemJSON, I.Sequence, I.IsHistoric, I.Name, IW.ItemId, IW.WordId, IW.WordPurpose,IW.Status, W.Value, W.SemanticWordId, W.ExportId, W.LanguageCulture ");

            }
            query.Append(" FROM ITEM I ");
            // Joining on either end of the relation and then requiring roleId at either end covers
            // both directions in one pass, where GetTasksByRoleAndTask uses two queries.
            query.Append(" LEFT JOIN ItemRelation IR ON (I.Id= IR.ToItemId OR I.Id= IR.FromItemId) AND IR.Status NOT LIKE '%\":4,%' ");
            query.Append(" LEFT JOIN ItemWord IW ON I.Id = IW.ItemId AND IW.Status NOT LIKE '%\":4,%' ");
            query.Append(" LEFT JOIN Word W ON W.Id = IW.WordId  ");
            query.Append("WHERE I.Status NOT LIKE '%\":4,%' AND I.MetaItemId=" + metaitemId + " AND (IR.FromItemId = " + roleId + " OR IR.ToItemId = " + roleId + ")   ");
            
            return _db.GetWordData<Item>(query.ToString());
        }

        /// <summary>
        /// Reads one item's ItemJSON as TemplateData and returns Id again as TaskId. Returns null
        /// when the id is missing or the item's Status contains ":4,".
        /// </summary>
        public TaskTemplate GetTaskTemplate(int taskId)
        {
            var query = new StringBuilder("SELECT I.Id, I.Id as TaskId, I.ItemJSON as TemplateData ");
            query.Append("FROM item I ");
            query.Append(" WHERE I.Status NOT LIKE '%\":4,%' AND I.Id=" + taskId);
            return _db.GetWordData<TaskTemplate>(query.ToString()).Distinct().FirstOrDefault();
        }


        /// <summary>
        /// First item of a meta item under parentId, or among root items when parentId is null,
        /// whose Name matches itemName by LIKE; null when none match. itemName is lower-cased and
        /// used as the pattern as given, and must not be null.
        /// </summary>
        public Item GetItemByNameAndParentIdAndMetaitem(int metaItemId, int? parentId, string itemName)
        {
            DynamicParameters param = new DynamicParameters();
            var query = new StringBuilder("SELECT I.Id, I.IsHistoric, I.MetaItemId, I.ParentId, I.Sequence, I.Status, I.Style as Style, I.Name FROM Item I ");
            query.Append($" WHERE Status not like '%\":4,%' and MetaItemId = {ParameterPrefix}MId ");
            if (parentId.HasValue)
            {
                query.Append($" And ParentId = {ParameterPrefix}ParentId ");
            }
            else
            {
                query.Append(" And ParentId IS NULL ");
            }
            query.Append($" And " + (isSql ? "I.Name" : "lower(I.Name)") + $" like {ParameterPrefix}name");
            param.AddDynamicParams(new { MId = metaItemId });
            // ParentId is bound only in the branch whose SQL text refers to it, keeping the
            // parameter set in step with the query.
            if (parentId.HasValue)
            {
                param.AddDynamicParams(new { ParentId = parentId });
            }
            param.AddDynamicParams(new { name = itemName.ToLower() });
            return _db.GetData<Item>(query.ToString(), param).FirstOrDefault();
        }

        /// <summary>
        /// Items owning an ItemProperty with a WordPurpose 4 ItemPropertyWord whose ObjectItemId
        /// equals the text {"Id":N}, where N is the Id of an item named exactly itemName. Each
        /// single quote in itemName is doubled because the name is placed inside a SQL string
        /// literal.
        /// </summary>
        public IEnumerable<Item> GetByObjectItem(string itemName) {
            var safeItemName = itemName?.Replace("'", "''");
            var query = new StringBuilder("SELECT I.Id, I.IsHistoric, I.MetaItemId, I.ParentId, I.Sequence, I.Status, I.Style as Style, I.Name FROM Item I ");
            query.Append(" WHERE I.Status not like '%\":4,%'");
            query.Append("AND I.Id IN (SELECT IP.ItemId FROM ItemProperty IP ");
            query.Append("INNER JOIN ItemPropertyWord IPW ON IPW.ItemPropertyId = IP.Id ");
            query.Append("WHERE IPW.Status NOT LIKE '%\":4,%' AND IPW.WordPurpose = 4 ");
            if (isSql)
                query.Append("AND IPW.ObjectItemId IN (SELECT '{\"Id\":' + " + (isSql ? "CAST(I.ID AS VARCHAR(10))" : "I.ID") + " + '}'  FROM Item I WHERE I.Name = '" + safeItemName + "'))");
            else
                query.Append("AND IPW.ObjectItemId IN (SELECT '{\"Id\":' || " + (isSql ? "CAST(I.ID AS VARCHAR(10))" : "I.ID") + " || '}'  FROM Item I WHERE I.Name = '" + safeItemName + "'))");

            return _db.GetWordData<Item>(query.ToString());
        }
    }

}
