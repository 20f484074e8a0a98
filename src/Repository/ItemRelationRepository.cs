using Dapper;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Repository for relations between two items. Every query skips deleted relations and returns
    /// each relation once, with FromItem and ToItem loaded: the item columns, the live item words
    /// and MetaItemWordId (the name word of the item's meta item, or of the meta item it was
    /// cloned from).
    /// </summary>
    public class ItemRelationRepository : AbstractRepository<ItemRelation, int>
    {
        private readonly IDatabase dbCon;

        public ItemRelationRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        public IEnumerable<ItemRelation> GetItemRelationsById(int id)
        {
            return Query($"IR.Id = {ParameterPrefix}Id", new { Id = id });
        }

        /// <summary>
        /// Relations stored in the given direction only.
        /// </summary>
        public IEnumerable<ItemRelation> GetItemRelationsByFromAndToItemId(int fromItemId, int toItemId)
        {
            return Query($"IR.FromItemId = {ParameterPrefix}FromId AND IR.ToItemId = {ParameterPrefix}ToId", new { FromId = fromItemId, ToId = toItemId });
        }

        /// <summary>
        /// Relations between the two items in either direction.
        /// </summary>
        public IEnumerable<ItemRelation> GetItemRelationsByItemIds(int fromItemId, int toItemId)
        {
            return Query($"((IR.FromItemId = {ParameterPrefix}FromId AND IR.ToItemId = {ParameterPrefix}ToId) OR (IR.FromItemId = {ParameterPrefix}ToId AND IR.ToItemId = {ParameterPrefix}FromId))",
                new { FromId = fromItemId, ToId = toItemId });
        }

        /// <summary>
        /// Same as GetItemRelationsByItemIds: callers look a pair up in either order, e.g. after
        /// creating the relation the other way round.
        /// </summary>
        public IEnumerable<ItemRelation> GetItemRelationsByFromItemIdAndToItemId(int fromItemId, int toItemId)
        {
            return GetItemRelationsByItemIds(fromItemId, toItemId);
        }

        /// <summary>
        /// Relations from one of fromItemIds to one of toItemIds, in that direction.
        /// </summary>
        public IEnumerable<ItemRelation> GetItemRelationsByFromAndToItemIds(List<int> fromItemIds, List<int> toItemIds)
        {
            return Query($"IR.FromItemId IN {ParameterPrefix}FromIds AND IR.ToItemId IN {ParameterPrefix}ToIds", new { FromIds = fromItemIds, ToIds = toItemIds });
        }

        /// <summary>
        /// Relations between one of fromIds and one of toIds, in either direction.
        /// </summary>
        public IEnumerable<ItemRelation> GetItemRelationsByItems(List<int> fromIds, List<int> toIds)
        {
            return Query($"((IR.FromItemId IN {ParameterPrefix}FromIds AND IR.ToItemId IN {ParameterPrefix}ToIds) OR (IR.FromItemId IN {ParameterPrefix}ToIds AND IR.ToItemId IN {ParameterPrefix}FromIds))",
                new { FromIds = fromIds, ToIds = toIds });
        }

        /// <summary>
        /// Relations of the given items (either end) whose other end is an item of one of the
        /// given meta items.
        /// </summary>
        public IEnumerable<ItemRelation> GetItemRelationsByFromAndToMetaItemIds(IList<int> fromItemIds, IList<int> toMetaItemIds)
        {
            return Query($"((IR.FromItemId IN {ParameterPrefix}ItemIds AND TI.MetaItemId IN {ParameterPrefix}MetaItemIds) OR (IR.ToItemId IN {ParameterPrefix}ItemIds AND FI.MetaItemId IN {ParameterPrefix}MetaItemIds))",
                new { ItemIds = fromItemIds, MetaItemIds = toMetaItemIds });
        }

        /// <summary>
        /// Relations of the item at either end; isValidate also leaves out validated relations.
        /// </summary>
        public IEnumerable<ItemRelation> GetItemRelationsByItemId(int itemId, bool isValidate = false)
        {
            return Query($"(IR.FromItemId = {ParameterPrefix}Id OR IR.ToItemId = {ParameterPrefix}Id)" + (isValidate ? " AND IR.Status NOT LIKE '%\":2,%'" : ""), new { Id = itemId });
        }

        public IEnumerable<ItemRelation> GetItemRelationsByMetaItemRelationId(int metaItemRelationId)
        {
            return Query($"IR.MetaItemRelationId = {ParameterPrefix}Id", new { Id = metaItemRelationId });
        }

        /// <summary>
        /// Relations whose two ends are items of the given meta items; with a parentId, one end
        /// must be a child of that item.
        /// </summary>
        public IEnumerable<ItemRelation> GetItemRelationsByParentAndMetaItem(int? parentId, int[] metaItemIds)
        {
            return Query($"FI.MetaItemId IN {ParameterPrefix}MetaItemIds AND TI.MetaItemId IN {ParameterPrefix}MetaItemIds"
                + (parentId.HasValue ? $" AND (FI.ParentId = {ParameterPrefix}ParentId OR TI.ParentId = {ParameterPrefix}ParentId)" : ""),
                new { MetaItemIds = metaItemIds, ParentId = parentId });
        }

        /// <summary>
        /// Relations from an item of fromMetaItemId to an item of toMetaItemId, one end being a
        /// child of parentId.
        /// </summary>
        public IEnumerable<ItemRelation> GetItemRelationsByParentAndMetaItemRelation(int parentId, int fromMetaItemId, int toMetaItemId)
        {
            return Query($"FI.MetaItemId = {ParameterPrefix}FromMetaId AND TI.MetaItemId = {ParameterPrefix}ToMetaId AND (FI.ParentId = {ParameterPrefix}ParentId OR TI.ParentId = {ParameterPrefix}ParentId)",
                new { ParentId = parentId, FromMetaId = fromMetaItemId, ToMetaId = toMetaItemId });
        }

        /// <summary>
        /// As GetItemRelationsByParentAndMetaItemRelation, in either direction.
        /// </summary>
        public IEnumerable<ItemRelation> GetItemRelationsByParentAndMetaItemRelation2(int parentId, int fromMetaItemId, int toMetaItemId)
        {
            return Query($"((FI.MetaItemId = {ParameterPrefix}FromMetaId AND TI.MetaItemId = {ParameterPrefix}ToMetaId) OR (FI.MetaItemId = {ParameterPrefix}ToMetaId AND TI.MetaItemId = {ParameterPrefix}FromMetaId))"
                + $" AND (FI.ParentId = {ParameterPrefix}ParentId OR TI.ParentId = {ParameterPrefix}ParentId)",
                new { ParentId = parentId, FromMetaId = fromMetaItemId, ToMetaId = toMetaItemId });
        }

        /// <summary>
        /// Relations that carry a live property of one of the given item-metaitem relation
        /// properties.
        /// </summary>
        public IEnumerable<ItemRelation> GetItemRelationsForPropertys(List<int> itemMetaItemRelationPropertyIds)
        {
            return Query($"IR.Id IN (SELECT IRP.ItemRelationId FROM ItemRelationProperty IRP WHERE IRP.ItemMetaItemRelationPropertyId IN {ParameterPrefix}Ids AND IRP.Status NOT LIKE '%\":4,%')",
                new { Ids = itemMetaItemRelationPropertyIds });
        }

        /// <summary>
        /// Runs the relation query with the given condition. The joins give one row per pair of
        /// from/to item words; the lookup folds them into one relation per Id.
        /// </summary>
        private IEnumerable<ItemRelation> Query(string condition, object parameters)
        {
            var query = new StringBuilder("SELECT IR.Id, IR.FromItemId, IR.ToItemId, IR.IsPrimary, IR.Status, IR.MetaItemRelationId, ");
            query.Append(ItemColumns("FI", "FromItem", "FromWord")).Append(", ").Append(ItemColumns("TI", "ToItem", "ToWord"));
            query.Append(" FROM ItemRelation IR ");
            query.Append(ItemJoins("FI", "IR.FromItemId")).Append(ItemJoins("TI", "IR.ToItemId"));
            query.Append(" WHERE IR.Status NOT LIKE '%\":4,%' AND ").Append(condition);

            var lookup = new Dictionary<int, ItemRelation>();
            return dbCon.Connection.Query<ItemRelation, Item, ItemWord, Item, ItemWord, ItemRelation>(query.ToString(), (ir, fromItem, fromWord, toItem, toWord) =>
            {
                if (!lookup.TryGetValue(ir.Id, out var entry))
                {
                    lookup.Add(ir.Id, entry = ir);
                    entry.FromItem = fromItem;
                    entry.ToItem = toItem;
                }
                AddWord(entry.FromItem, fromWord);
                AddWord(entry.ToItem, toWord);
                return entry;
            }, new DynamicParameters(parameters), dbCon.Transaction, splitOn: "FromItem,FromWord,ToItem,ToWord").Distinct().ToList();
        }

        /// <summary>
        /// Columns of one item end: a marker column named after the end starts the Item part and
        /// one named after its words starts the ItemWord part (splitOn).
        /// </summary>
        private static string ItemColumns(string a, string itemMarker, string wordMarker)
        {
            return $"{a}.Id AS {itemMarker}, {a}.Id, {a}.ParentId, {a}.MetaItemId, {a}.Status, {a}.Style, {a}.Name, {a}.ValidatedName, {a}.Sequence, {a}.IsHistoric, {a}MW.WordId AS MetaItemWordId, "
                + $"{a}W.Id AS {wordMarker}, {a}W.Id, {a}W.ItemId, {a}W.WordId, {a}W.WordPurpose, {a}W.Status";
        }

        private static string ItemJoins(string a, string itemIdColumn)
        {
            return $" JOIN Item {a} ON {a}.Id = {itemIdColumn} "
                + $" LEFT JOIN MetaItem {a}M ON {a}M.Id = {a}.MetaItemId "
                + $" LEFT JOIN MetaItemWord {a}MW ON {a}MW.MetaItemId = CASE WHEN {a}M.ClonedMetaItemId > 0 THEN {a}M.ClonedMetaItemId ELSE {a}M.Id END AND {a}MW.WordPurpose = 1 AND {a}MW.Status NOT LIKE '%\":4,%' "
                + $" LEFT JOIN ItemWord {a}W ON {a}W.ItemId = {a}.Id AND {a}W.Status NOT LIKE '%\":4,%' ";
        }

        private static void AddWord(Item item, ItemWord word)
        {
            if (word != null && word.WordId > 0 && !item.Words.Any(w => w.Id == word.Id))
            {
                item.Words.Add(word);
            }
        }
    }
}
