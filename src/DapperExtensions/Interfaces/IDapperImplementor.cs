/*
 * Declares the data operations that take the connection, the transaction and a nullable command
 * timeout on every call. Each generic method is constrained to class types. The query methods
 * accept an untyped predicate object, and GetList, GetPage and GetSet also take a sort list and a
 * buffered flag.
 */
using System.Collections.Generic;
using System.Data;

namespace TestSyncLibrary.DapperExtensions.Interfaces
{
    public interface IDapperImplementor
    {
        /// <summary>
        /// Exposes the ISqlGenerator, the same type that IPredicate.GetSql receives when a
        /// predicate produces its SQL text.
        /// </summary>
        ISqlGenerator SqlGenerator { get; }

        //Get gets new instance of class given ID.
        T Get<T>(IDbConnection connection, object id, IDbTransaction transaction, int? commandTimeout) where T : class;
        void Insert<T>(IDbConnection connection, IEnumerable<T> entities, IDbTransaction transaction, int? commandTimeout) where T : class;
        /// <summary>
        /// Unlike the batch overload above, which returns nothing, the single-entity insert returns
        /// an object to the caller.
        /// </summary>
        object Insert<T>(IDbConnection connection, T entity, IDbTransaction transaction, int? commandTimeout) where T : class;
        bool Update<T>(IDbConnection connection, T entity, IDbTransaction transaction, int? commandTimeout) where T : class;

        bool Delete<T>(IDbConnection connection, T entity, IDbTransaction transaction, int? commandTimeout) where T : class;
        /// <summary>
        /// Deletes the rows matching an untyped predicate object rather than one loaded entity.
        /// </summary>
        bool Delete<T>(IDbConnection connection, object predicate, IDbTransaction transaction, int? commandTimeout) where T : class;

        IEnumerable<T> GetList<T>(IDbConnection connection, object predicate, IList<ISort> sort, IDbTransaction transaction, int? commandTimeout, bool buffered) where T : class;
        /// <summary>
        /// GetPage addresses results by page number and page size, while GetSet below takes a
        /// first-result offset and a maximum count.
        /// </summary>
        IEnumerable<T> GetPage<T>(IDbConnection connection, object predicate, IList<ISort> sort, int page, int resultsPerPage, IDbTransaction transaction, int? commandTimeout, bool buffered) where T : class;
        IEnumerable<T> GetSet<T>(IDbConnection connection, object predicate, IList<ISort> sort, int firstResult, int maxResults, IDbTransaction transaction, int? commandTimeout, bool buffered) where T : class;
        // Count returns the record count with the given predicate.
        int Count<T>(IDbConnection connection, object predicate, IDbTransaction transaction, int? commandTimeout) where T : class;
        IMultipleResultReader GetMultiple(IDbConnection connection, GetMultiplePredicate predicate, IDbTransaction transaction, int? commandTimeout);

        /// <summary>
        /// Data from Stored procedure
        /// spname must be ending name
        /// </summary>
        /// <typeparam name="T">Word</typeparam>
        /// <param name="connection"></param>
        /// <param name="sql" >SP Name</param>
        /// <param name="transaction"></param>
        /// <param name="commandTimeout"></param>
        /// <returns></returns>
        IEnumerable<T> GetWordData<T>(IDbConnection connection, string sql, IDbTransaction transaction, int? commandTimeout = null, bool buffered = true) where T : class;

        /// <summary>
        /// Unlike GetWordData, this takes a dynamic parameters object alongside the SQL text.
        /// </summary>
        IEnumerable<T> GetData<T>(IDbConnection connection, string sql, object dynamicParameters, IDbTransaction transaction, int? commandTimeout = null, bool buffered = true) where T : class;
    }
}
