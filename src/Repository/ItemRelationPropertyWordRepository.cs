/*
 * Loads the ItemRelationPropertyWord rows for one ItemRelationPropertyId, optionally narrowed to a
 * WordPurpose, and skips rows whose Status contains the `":4,` pattern. Both queries run through
 * the base class _db, but only when the injected database also implements IDatabase. Otherwise
 * they return an empty list without querying.
 */
using Dapper;
using TestSyncLibrary.Common;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TestSyncLibrary.Repository
{
    public class ItemRelationPropertyWordRepository : AbstractRepository<ItemRelationPropertyWord, int>
    {
        /// <summary>
        /// Holds the same object as _db when it implements IDatabase, and null otherwise. The
        /// methods use it only for that check.
        /// </summary>
        IDatabase dbCon;
        public ItemRelationPropertyWordRepository(IGenericDatabase db) : base(db) 
        {
            dbCon = db as IDatabase;
        }
        public IEnumerable<ItemRelationPropertyWord> GetItemRelationPropertyWordById(int itemRelationPropertyId)
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("Select * from ItemRelationPropertyWord");
                query.Append(" WHERE Status NOT LIKE '%\":4,%' AND ItemRelationPropertyId = " + itemRelationPropertyId.ToString() );
                return _db.GetWordData<ItemRelationPropertyWord>(query.ToString());
            }
            return new List<ItemRelationPropertyWord>();
        }

        public IEnumerable<ItemRelationPropertyWord> GetItemRelationPropertyDefaultWordById(int itemRelationPropertyId, int WordPurpose)
        {
            if (dbCon != null)
            {
                var query = new StringBuilder("Select * from ItemRelationPropertyWord");
                // WordPurpose and the id are written into the SQL as digits, so purpose 1 for
                // property 12 gives WordPurpose = 1 AND ItemRelationPropertyId = 12.
                query.Append(" WHERE Status NOT LIKE '%\":4,%' AND WordPurpose = " + WordPurpose.ToString());
                query.Append(" AND ItemRelationPropertyId = " + itemRelationPropertyId.ToString());
                return _db.GetWordData<ItemRelationPropertyWord>(query.ToString());
            }
            return new List<ItemRelationPropertyWord>();
        }
    }
}
