/*
 * Extends IGenericDatabase with the open connection, a way to begin a transaction, and overloads
 * that take an explicit IDbTransaction; it is also disposable. These overloads match
 * IDapperImplementor's signatures without the connection argument, while the IGenericDatabase
 * versions leave out the transaction argument instead.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace TestSyncLibrary.DapperExtensions.Interfaces
{
    public interface IDatabase : IGenericDatabase, IDisposable
    {
        IDbConnection Connection { get;  }
        
        /// <summary>
        /// Pairs with Commit, Rollback, HasActiveTransaction and Transaction, which are declared on
        /// IGenericDatabase.
        /// </summary>
        void BeginTransaction(IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);

        T Get<T>(object id, IDbTransaction transaction, int? commandTimeout = null) where T : class;
        void Insert<T>(IEnumerable<T> entities, IDbTransaction transaction, int? commandTimeout = null) where T : class;
        object Insert<T>(T entity, IDbTransaction transaction, int? commandTimeout = null) where T : class;
        bool Update<T>(T entity, IDbTransaction transaction, int? commandTimeout = null) where T : class;

        IEnumerable<T> GetList<T>(object predicate, IList<ISort> sort, IDbTransaction transaction, int? commandTimeout = null, bool buffered = true) where T : class;
        IEnumerable<T> GetPage<T>(object predicate, IList<ISort> sort, int page, int resultsPerPage, IDbTransaction transaction, int? commandTimeout = null, bool buffered = true) where T : class;
        /// <summary>
        /// Unlike GetList and GetPage, commandTimeout and buffered have no defaults here, so every
        /// caller must pass both.
        /// </summary>
        IEnumerable<T> GetSet<T>(object predicate, IList<ISort> sort, int firstResult, int maxResults, IDbTransaction transaction, int? commandTimeout, bool buffered) where T : class;
        int Count<T>(object predicate, IDbTransaction transaction, int? commandTimeout = null) where T : class;
        IMultipleResultReader GetMultiple(GetMultiplePredicate predicate, IDbTransaction transaction, int? commandTimeout = null);

        /// <summary>
        /// Returns the class map for an entity type, giving its schema, table and property maps.
        /// </summary>
        IClassMapper GetMap<T>() where T : class;

        IEnumerable<T> GetWordData<T>(string sql) where T : class;

        IEnumerable<T> GetData<T>(string sql, object dynamicParameter) where T : class;
    }
}
