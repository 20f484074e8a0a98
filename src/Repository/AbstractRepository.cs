/*
 * Provides a generic repository base that routes single-entity reads, writes and counts to an
 * IGenericDatabase and exposes the whole table as an IQueryable. The constructor copies the
 * database's SQL flag, parameter prefix and clause delimiters so subclasses can build queries for
 * that dialect. Enumeration and the IQueryable members depend on the Entities property, which
 * GetAll fills by loading every row. ElementType, Expression, Provider and the non-generic
 * enumerator read Entities directly, so GetAll or the generic enumerator must run first.
 */
using System.Collections;
using System.Linq.Expressions;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository
{
    public abstract class AbstractRepository<T, IdType> : IRepository<T, IdType>, IQueryable<T> where T : EntityBase<IdType>
    {
        #region Protected Members
        protected IGenericDatabase _db;
        protected bool isSql = true;
        #endregion

        #region Public Methods
        public string ParameterPrefix { get; set; }
        public string OpenClause { get; set; }
        public string EndClause { get; set; }
        #endregion

        #region Constructor

        public AbstractRepository(IGenericDatabase db)
        {
            _db = db;
            isSql = db.isSql;
            ParameterPrefix = Convert.ToString(db.ParameterPrefix);
            OpenClause = Convert.ToString(db.OpenClause);
            EndClause = Convert.ToString(db.EndClause);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets Entity By ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public T GetById(IdType id)
        {
            return _db.Get<T>(id);
        }

        /// <summary>
        /// Gets All
        /// </summary>
        /// <returns></returns>
        public IQueryable<T> GetAll()
        {
            Entities = _db.GetList<T>().AsQueryable();
            return Entities;
        }

        /// <summary>
        /// Add eneity
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public T Add(T entity)
        {
            var id = _db.Insert<T>(entity);

            return (T)id;
        }

        /// <summary>
        /// Entities are inserted one call at a time, in enumeration order.
        /// </summary>
        public void Add(IEnumerable<T> entities)
        {
            foreach (var entity in entities)
            {
                Add(entity);
            }
        }

        public void Update(T entity)
        {
            _db.Update<T>(entity);
        }

        public void Update(IEnumerable<T> entities)
        {
            foreach (var entity in entities)
            {
                Update(entity);
            }
        }

        public void Delete(T entity)
        {
            _db.Delete<T>(entity);
        }

        public long Count(object predicate)
        {
            return _db.Count<T>(predicate);
        }

        public bool Exists(object predicate)
        {
            // Fetches every matching row and checks that there is at least one.
            return _db.GetList<T>(predicate).Count() > 0;
        }

        #endregion

        #region Protected Members

        protected IQueryable<T> Entities { get; set; }

        #endregion

        /// <summary>
        /// Because this is an iterator, GetAll runs only when enumeration begins, so each foreach
        /// over the repository reloads the table and replaces Entities.
        /// </summary>
        public IEnumerable<T> Events()
        {
            GetAll();
            foreach (var entity in Entities)
            {
                yield return entity;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Events().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Entities.GetEnumerator();
        }

        public Type ElementType => Entities.ElementType;

        public System.Linq.Expressions.Expression Expression => Entities.Expression;

        public IQueryProvider Provider => Entities.Provider;
    }
}
