/*
 * A queryable repository that gets entities by key, returns all of them, and adds, updates or
 * deletes them one at a time or in batches.
 */
using System.Collections.Generic;
using System.Linq;

namespace TestSyncLibrary.Repository
{
    public interface IRepository<T, TKey> : IQueryable<T>
    {
        /// <summary>
        /// Get's single item by supplied id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        T GetById(TKey id);
        IQueryable<T> GetAll();

        T Add(T entity);
        void Add(IEnumerable<T> entities);
        void Update(T entity);
        void Update(IEnumerable<T> entities);
        void Delete(T entity);
        /// <summary>
        /// Count and Exists take an untyped predicate object, as the database-layer Count does.
        /// </summary>
        long Count(object predicate);
        bool Exists(object predicate);
    }
}
