using Dapper;
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    /// <summary>
    /// Repository for relations between two meta items. Deleted relations are skipped. The queries
    /// "with words" also load FromMetaItem and ToMetaItem with their live words and their
    /// enterprise/perspective ids; the others return the plain rows.
    /// </summary>
    public class MetaItemRelationRepository : AbstractRepository<MetaItemRelation, int>
    {
        private readonly IDatabase dbCon;

        public MetaItemRelationRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        public IEnumerable<MetaItemRelation> GetAllMetaItemRelations()
        {
            return QueryWithWords("1 = 1", null);
        }

        public IEnumerable<MetaItemRelation> GetMetaItemRelationById(int id)
        {
            return Query($"MR.Id = {ParameterPrefix}Id", new { Id = id });
        }

        /// <summary>
        /// Relations stored in the given direction only, with words.
        /// </summary>
        public IEnumerable<MetaItemRelation> GetMetaItemRelationsByFromAndToMetaItemId(int fromMetaItemId, int toMetaItemId)
        {
            return QueryWithWords($"MR.FromMetaItemId = {ParameterPrefix}FromId AND MR.ToMetaItemId = {ParameterPrefix}ToId", new { FromId = fromMetaItemId, ToId = toMetaItemId });
        }

        /// <summary>
        /// Relations between the two meta items in either direction, without words.
        /// </summary>
        public IEnumerable<MetaItemRelation> GetMetaItemRelationsByMetaItemIds(int fromMetaItemId, int toMetaItemId)
        {
            return Query($"((MR.FromMetaItemId = {ParameterPrefix}FromId AND MR.ToMetaItemId = {ParameterPrefix}ToId) OR (MR.FromMetaItemId = {ParameterPrefix}ToId AND MR.ToMetaItemId = {ParameterPrefix}FromId))",
                new { FromId = fromMetaItemId, ToId = toMetaItemId });
        }

        /// <summary>
        /// Relations of the meta item at either end, with words.
        /// </summary>
        public IEnumerable<MetaItemRelation> GetMetaItemRelationsByMetaItemId(int metaItemId)
        {
            return GetMetaItemRelationsByMetaItemId2(metaItemId, false);
        }

        public IEnumerable<MetaItemRelation> GetMetaItemRelationsByMetaItemIdWithoutWords(int metaItemId)
        {
            return GetMetaItemRelationsByMetaItemId2(metaItemId, true);
        }

        /// <summary>
        /// Relations of the meta item at either end, with the other end in MetaItemRelatedId;
        /// withoutWords returns the plain rows.
        /// </summary>
        public IEnumerable<MetaItemRelation> GetMetaItemRelationsByMetaItemId2(int metaItemId, bool withoutWords)
        {
            string condition = $"(MR.FromMetaItemId = {ParameterPrefix}Id OR MR.ToMetaItemId = {ParameterPrefix}Id)";
            var relations = withoutWords ? Query(condition, new { Id = metaItemId }) : QueryWithWords(condition, new { Id = metaItemId });
            // MetaItemRelatedId is the other end from metaItemId (the diagram builders read it).
            return relations.Select(r => { r.MetaItemRelatedId = r.FromMetaItemId == metaItemId ? r.ToMetaItemId : r.FromMetaItemId; return r; }).ToList();
        }

        /// <summary>
        /// Relations that have a live property using the item as its category.
        /// </summary>
        public IEnumerable<MetaItemRelation> GetMetaItemByCategoryItem(int itemId)
        {
            return Query($"MR.Id IN (SELECT MRP.MetaItemRelationId FROM MetaItemRelationProperty MRP WHERE MRP.CategoryId = {ParameterPrefix}Id AND MRP.Status NOT LIKE '%\":4,%')", new { Id = itemId });
        }

        private IEnumerable<MetaItemRelation> Query(string condition, object parameters)
        {
            return _db.GetData<MetaItemRelation>($"SELECT MR.* FROM MetaItemRelation MR WHERE MR.Status NOT LIKE '%\":4,%' AND {condition}", new DynamicParameters(parameters));
        }

        /// <summary>
        /// The joins give one row per combination of end words and enterprise perspectives; the
        /// lookup folds them into one relation per Id.
        /// </summary>
        private IEnumerable<MetaItemRelation> QueryWithWords(string condition, object parameters)
        {
            var query = new StringBuilder("SELECT MR.Id, MR.FromMetaItemId, MR.ToMetaItemId, MR.IsPrimary, MR.Status, MR.IsSynchronizationRelation, ");
            query.Append(MetaItemColumns("FM", "FromMetaItem", "FromWord")).Append(", ").Append(MetaItemColumns("TM", "ToMetaItem", "ToWord"));
            query.Append(" FROM MetaItemRelation MR ");
            query.Append(MetaItemJoins("FM", "MR.FromMetaItemId")).Append(MetaItemJoins("TM", "MR.ToMetaItemId"));
            query.Append(" WHERE MR.Status NOT LIKE '%\":4,%' AND ").Append(condition);

            var lookup = new Dictionary<int, MetaItemRelation>();
            return dbCon.Connection.Query<MetaItemRelation, MetaItem, MetaItemWord, MetaItem, MetaItemWord, MetaItemRelation>(query.ToString(), (mr, fromMetaItem, fromWord, toMetaItem, toWord) =>
            {
                if (!lookup.TryGetValue(mr.Id, out var entry))
                {
                    lookup.Add(mr.Id, entry = mr);
                    entry.FromMetaItem = fromMetaItem;
                    entry.ToMetaItem = toMetaItem;
                }
                AddWord(entry.FromMetaItem, fromWord);
                AddWord(entry.ToMetaItem, toWord);
                return entry;
            }, new DynamicParameters(parameters), dbCon.Transaction, splitOn: "FromMetaItem,FromWord,ToMetaItem,ToWord").Distinct().ToList();
        }

        private static string MetaItemColumns(string a, string metaItemMarker, string wordMarker)
        {
            return $"{a}.Id AS {metaItemMarker}, {a}.Id, {a}.ParentId, {a}.Type, {a}.ClonedMetaItemId, {a}.Style, {a}.Status, {a}.SortType, {a}EP.HostEnterpriseId, {a}EP.PerspectiveId, "
                + $"{a}W.Id AS {wordMarker}, {a}W.Id, {a}W.MetaItemId, {a}W.WordId, {a}W.WordPurpose, {a}W.Status";
        }

        private static string MetaItemJoins(string a, string metaItemIdColumn)
        {
            return $" JOIN MetaItem {a} ON {a}.Id = {metaItemIdColumn} "
                + $" LEFT JOIN MetaItemEnterprisePerspective {a}MEP ON {a}MEP.MetaItemId = {a}.Id AND {a}MEP.Status NOT LIKE '%\":4,%' "
                + $" LEFT JOIN EnterprisePerspective {a}EP ON {a}EP.Id = {a}MEP.EnterprisePerspectiveId "
                + $" LEFT JOIN MetaItemWord {a}W ON {a}W.MetaItemId = {a}.Id AND {a}W.Status NOT LIKE '%\":4,%' ";
        }

        private static void AddWord(MetaItem metaItem, MetaItemWord word)
        {
            if (word != null && word.WordId > 0 && !metaItem.Words.Any(w => w.Id == word.Id))
            {
                metaItem.Words.Add(word);
            }
        }
    }
}
