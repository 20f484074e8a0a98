/*
 * Reads PropertyCategorySequence rows for a meta item, either the item-independent rows, the rows
 * of one item or the row of one category. The SQL is built with the ids inlined and runs through
 * the inherited GetWordData helper, not dbCon.
 */
using Dapper;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Interfaces;
using TestSyncLibrary.Repository.Models;
using System.Text;

namespace TestSyncLibrary.Repository
{
    public class PropertyCategorySequenceRepository : AbstractRepository<PropertyCategorySequence, int>
    {
        private IDatabase? dbCon;
        public PropertyCategorySequenceRepository(IGenericDatabase db) : base(db)
        {
            dbCon = db as IDatabase;
        }

        public IEnumerable<PropertyCategorySequence>? GetPropertyByMetaItemId(int metaItemId)
        {
            // Null and 0 in ItemId both count as no item, so these are the meta item's general
            // rows.
            var query = new StringBuilder("SELECT * FROM PropertyCategorySequence WHERE MetaItemId = "+ metaItemId.ToString() + " And (ItemId is null or ItemId = 0)");
            return _db
                     .GetWordData<PropertyCategorySequence>(query.ToString());
        }

        public IEnumerable<PropertyCategorySequence>? GetPropertyByMetaItemIdAndItemId(int metaItemId, int itemId)
        {
            // Returns only rows tied to this item; the general rows with no item are not included.
            var query = new StringBuilder("SELECT * FROM PropertyCategorySequence WHERE MetaItemId = " + metaItemId.ToString() + " And ItemId = " + itemId.ToString());
            return _db
                     .GetWordData<PropertyCategorySequence>(query.ToString());
        }

        public PropertyCategorySequence? GetPropertyByMetaItemIdAndCategoryId(int metaItemId, int CategoryId)
        {
            // Returns the first matching row or null. With several matches the choice is undefined
            // because the query has no ORDER BY.
            var query = new StringBuilder("SELECT * FROM PropertyCategorySequence WHERE MetaItemId = " + metaItemId.ToString() + " And CategoryId = " + CategoryId.ToString());
            return _db
                     .GetWordData<PropertyCategorySequence>(query.ToString()).FirstOrDefault();
        }
    }
}
