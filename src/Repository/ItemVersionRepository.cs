/*
 * Reads ItemVersion rows for a set of items, and derives an item's next version number from the
 * count of its stored versions. Queries go through _db, and Dapper expands the id list.
 */
using System.Collections.Generic;
using TestSyncLibrary.DapperExtensions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public class ItemVersionRepository : AbstractRepository<ItemVersion, int>
    {
        public ItemVersionRepository(IGenericDatabase db) : base(db) { }
        public IEnumerable<ItemVersion> GetVersionByItemIds(List<int> itemIds)
        {
            // An empty list returns null rather than an empty sequence, so callers must test for
            // null. A null list throws on Count.
            if (itemIds.Count > 0)
            {
                // Only these four columns are selected, so the other ItemVersion properties keep
                // their default values.
                string query = string.Format("select Id,ItemId,VersionNumber,ItemWordId from ItemVersion where ItemId in {0}ids", ParameterPrefix);
                var parameters = new Dapper.DynamicParameters();
                parameters.AddDynamicParams(new { ids = itemIds.ToArray() });
                return _db.GetData<ItemVersion>(query, parameters);
            }
            return null;
        }
        public void UpdateSpecialWordMethod(string Name)
        {
            string query = string.Format(Name.Substring(0, Name.IndexOf("Special")), new object[0] { });
            var parameters = new Dapper.DynamicParameters();
            _db.GetData<Models.Item>(query, parameters);
        }



        public int GetNextVersionNumber(int itemId)
        {
            var predicate = Predicates.Field<ItemVersion>(f => f.ItemId, Operator.Eq, itemId);
            // Counts the rows with this ItemId and adds one; an item with three stored versions
            // gets 4. It counts rows rather than reading the highest VersionNumber.
            return _db.Count<ItemVersion>(predicate) + 1;
        }
    }
}
