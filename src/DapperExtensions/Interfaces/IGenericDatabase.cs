/*
 * Declares the database operations that take no explicit transaction argument, together with
 * transaction control and per-instance dialect settings. Most query and write methods default the
 * command timeout to null. GetSet is the exception: it takes both the timeout and the buffered
 * flag with no defaults.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace TestSyncLibrary.DapperExtensions.Interfaces
{
    public interface IGenericDatabase
    {
        /// <summary>
        /// These four members are settable on each instance, unlike the read-only Dialect exposed
        /// by IDapperExtensionsConfiguration.
        /// </summary>
        bool isSql { get; set; }
        char ParameterPrefix { get; set; }
        char OpenClause { get; set; }
        char EndClause { get; set; }
        bool HasActiveTransaction { get; }
        IDbTransaction Transaction { get; }

        void Commit();
        void Rollback();

        /// <summary>
        /// One overload runs the action under a given transaction, one takes only the action, and
        /// the generic overload below returns the function's result.
        /// </summary>
        void RunInTransaction(IDbTransaction transaction, Action action);
        void RunInTransaction(Action action);

        T RunInTransaction<T>(Func<T> func);

        T Get<T>(object id, int? commandTimeout = null) where T : class;
        void Insert<T>(IEnumerable<T> entities, int? commandTimeout = null) where T : class;
        object Insert<T>(T entity, int? commandTimeout = null) where T : class;
        bool Update<T>(T entity, int? commandTimeout = null) where T : class;
        bool Delete<T>(T entity, int? commandTimeout = null) where T : class;
        /// <summary>
        /// Every parameter has a default, so GetList&lt;T&gt;() on its own is a valid call.
        /// </summary>
        IEnumerable<T> GetList<T>(object predicate = null, IList<ISort> sort = null, int? commandTimeout = null, bool buffered = true) where T : class;
        IEnumerable<T> GetPage<T>(object predicate, IList<ISort> sort, int page, int resultsPerPage, int? commandTimeout = null, bool buffered = true) where T : class;
        IEnumerable<T> GetSet<T>(object predicate, IList<ISort> sort, int firstResult, int maxResults, int? commandTimeout, bool buffered) where T : class;
        int Count<T>(object predicate, int? commandTimeout = null) where T : class;
        IMultipleResultReader GetMultiple(GetMultiplePredicate predicate, int? commandTimeout = null);
        /// <summary>
        /// These share their names and signatures with ClearCache and GetNextGuid on
        /// IDapperExtensionsConfiguration.
        /// </summary>
        void ClearCache();
        Guid GetNextGuid();

        IEnumerable<T> GetWordData<T>(string sql) where T : class;

        IEnumerable<T> GetData<T>(string sql, object dynamicParameter) where T : class;
    }
}
