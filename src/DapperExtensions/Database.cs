/*
 * Runs entity CRUD and raw SQL against one connection through Dapper. The SQL comes from the
 * generator, which also supplies the class maps and the dialect. Every overload without a
 * transaction argument passes the current transaction on. So work done between BeginTransaction
 * and Commit or Rollback takes part in it. RunInTransaction wraps that sequence: it commits on
 * success and rolls back on an exception. Insert writes a generated identity back into the entity.
 * With multi-statement dialects it reads the identity through a second query; with other dialects
 * it uses an output parameter.
 */
using System.Data;
using Dapper;
using TestSyncLibrary.DapperExtensions.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;

namespace TestSyncLibrary.DapperExtensions
{
    /// <summary>
    /// The tenant database: a connection, the SQL generator for its dialect and the current
    /// transaction. CRUD runs generated SQL and raw SQL runs as given, both through Dapper and
    /// inside the current transaction when there is one.
    /// </summary>
    public class Database : IDatabase
    {
        private readonly ISqlGenerator _sqlGenerator;
        /// <summary>
        /// Null when no transaction is open. EndTransaction resets it, and that flips
        /// HasActiveTransaction back to false.
        /// </summary>
        private IDbTransaction _transaction;

        public Database(IDbConnection connection, ISqlGenerator sqlGenerator, bool isSql)
        {
            Connection = connection;
            _sqlGenerator = sqlGenerator;
            this.isSql = isSql;
            // True selects the @name and [column] markers, false selects :name and "column". This
            // class only stores these; its own SQL takes its markers from the generator's dialect.
            ParameterPrefix = isSql ? '@' : ':';
            OpenClause = isSql ? '[' : '"';
            EndClause = isSql ? ']' : '"';
        }

        public bool isSql { get; set; }
        public char ParameterPrefix { get; set; }
        public char OpenClause { get; set; }
        public char EndClause { get; set; }
        public IDbConnection Connection { get; }
        public IDbTransaction Transaction => _transaction;
        public bool HasActiveTransaction => _transaction != null;

        public void BeginTransaction(IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
        {
            // ADO.NET can only begin a transaction on an open connection, so a closed connection
            // is opened first.
            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }
            _transaction = Connection.BeginTransaction(isolationLevel);
        }

        public void Commit()
        {
            // Requires an active transaction, because _transaction is dereferenced directly.
            _transaction.Commit();
            EndTransaction();
        }

        public void Rollback()
        {
            _transaction.Rollback();
            EndTransaction();
        }

        private void EndTransaction()
        {
            // Disposing and clearing the field means later calls run without a transaction again.
            _transaction.Dispose();
            _transaction = null;
        }

        /// <summary>
        /// Runs the action in a new transaction: commits, or rolls back and rethrows. Inside an
        /// open transaction the action simply joins it.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            // Wrapping the action as a function returning true lets both overloads share one
            // implementation.
            RunInTransaction(() => { action(); return true; });
        }

        public T RunInTransaction<T>(Func<T> func)
        {
            // A nested call joins the outer transaction without committing. Its exception reaches
            // the outer call, which rolls back all the work.
            if (HasActiveTransaction)
            {
                return func();
            }
            BeginTransaction();
            try
            {
                var result = func();
                Commit();
                return result;
            }
            catch
            {
                // Func may itself have ended the transaction through Commit or Rollback. In that
                // case Rollback would dereference a null field and hide the original exception.
                if (HasActiveTransaction)
                {
                    Rollback();
                }
                throw;
            }
        }

        public void RunInTransaction(IDbTransaction transaction, Action action)
        {
            throw new NotImplementedException();
        }

        public T Get<T>(object id, int? commandTimeout = null) where T : class => Get<T>(id, _transaction, commandTimeout);

        public T Get<T>(object id, IDbTransaction transaction, int? commandTimeout = null) where T : class
        {
            // The key is the single mapped property that is not NotAKey. Single throws when the
            // map has no key or more than one key.
            var key = Map<T>().Properties.Single(p => p.KeyType != KeyType.NotAKey);
            var predicate = new FieldPredicate<T> { PropertyName = key.Name, Operator = Operator.Eq, Value = id };
            // Reuses GetList with an equality predicate. No matching row gives null, and two
            // matching rows throw.
            return GetList<T>(predicate, null, transaction, commandTimeout).SingleOrDefault();
        }

        public object Insert<T>(T entity, int? commandTimeout = null) where T : class => Insert(entity, _transaction, commandTimeout);

        /// <summary>
        /// Inserts the entity, writes a generated identity back into its Id and returns the entity.
        /// </summary>
        public object Insert<T>(T entity, IDbTransaction transaction, int? commandTimeout = null) where T : class
        {
            var map = Map<T>();
            // The identity column is generated by the database, so its value is not bound.
            var parameters = ParametersOf(map, entity, KeyType.Identity);
            var sql = _sqlGenerator.Insert(map);
            var key = map.Properties.SingleOrDefault(p => p.KeyType == KeyType.Identity);
            // Without an identity key, for example an assigned key, the entity is returned as it
            // was passed.
            if (key == null)
            {
                Connection.Execute(sql, parameters, transaction, commandTimeout);
                return entity;
            }
            var dialect = _sqlGenerator.Configuration.Dialect;
            object id;
            if (dialect.SupportsMultipleStatements)
            {
                // The identity query runs in the same command, so it sees the row that was just
                // inserted.
                id = Connection.Query<long>(sql + ";\n" + _sqlGenerator.IdentitySql(map), parameters, transaction, commandTimeout: commandTimeout).Single();
            }
            else
            {
                parameters.Add("IdOutParam", dbType: DbType.Int64, direction: ParameterDirection.Output);
                // With a ':' prefix, the SQL ends in RETURNING <key column> INTO :IdOutParam.
                Connection.Execute($"{sql} RETURNING {_sqlGenerator.GetColumnName(map, key.Name, false)} INTO {dialect.ParameterPrefix}IdOutParam", parameters, transaction, commandTimeout);
                // The output value is read as an object and parsed from text, so any numeric type
                // the provider returns becomes a long.
                id = long.Parse(parameters.Get<object>("IdOutParam").ToString());
            }
            // ChangeType fits the long to the key's type. For an int Id, 42L becomes 42, and a
            // value above int.MaxValue throws OverflowException.
            key.PropertyInfo.SetValue(entity, Convert.ChangeType(id, key.PropertyInfo.PropertyType));
            return entity;
        }

        public bool Update<T>(T entity, int? commandTimeout = null) where T : class => Update(entity, _transaction, commandTimeout);

        public bool Update<T>(T entity, IDbTransaction transaction, int? commandTimeout = null) where T : class
        {
            var map = Map<T>();
            // All mapped, non-ignored properties are bound, the key included. False means no row
            // matched the key.
            return Connection.Execute(_sqlGenerator.Update(map), ParametersOf(map, entity, null), transaction, commandTimeout) > 0;
        }

        public bool Delete<T>(T entity, int? commandTimeout = null) where T : class
        {
            var map = Map<T>();
            var key = map.Properties.Single(p => p.KeyType != KeyType.NotAKey);
            var parameters = new DynamicParameters();
            // Only the key value is bound. The entity's other properties do not affect the delete.
            parameters.Add(key.Name, key.PropertyInfo.GetValue(entity));
            return Connection.Execute(_sqlGenerator.Delete(map), parameters, _transaction, commandTimeout) > 0;
        }

        public IEnumerable<T> GetList<T>(object predicate = null, IList<ISort> sort = null, int? commandTimeout = null, bool buffered = true) where T : class
            => GetList<T>(predicate, sort, _transaction, commandTimeout, buffered);

        public IEnumerable<T> GetList<T>(object predicate, IList<ISort> sort, IDbTransaction transaction, int? commandTimeout = null, bool buffered = true) where T : class
        {
            var parameters = new Dictionary<string, object>();
            // The generator fills the parameter dictionary while it writes the SQL. A predicate
            // that is not an IPredicate fails this cast; a null predicate passes it.
            var sql = _sqlGenerator.Select(Map<T>(), (IPredicate)predicate, sort, parameters);
            // With buffered false, rows are read while the caller enumerates, so the connection
            // must stay open until then.
            return Connection.Query<T>(sql, new DynamicParameters(parameters), transaction, buffered, commandTimeout);
        }

        public int Count<T>(object predicate, int? commandTimeout = null) where T : class => Count<T>(predicate, _transaction, commandTimeout);

        public int Count<T>(object predicate, IDbTransaction transaction, int? commandTimeout = null) where T : class
        {
            var parameters = new Dictionary<string, object>();
            var sql = _sqlGenerator.Count(Map<T>(), (IPredicate)predicate, parameters);
            return Connection.Query<int>(sql, new DynamicParameters(parameters), transaction, commandTimeout: commandTimeout).Single();
        }

        public IEnumerable<T> GetWordData<T>(string sql) where T : class
        {
            // The SQL runs exactly as given, with no parameters, inside the current transaction if
            // there is one.
            return Connection.Query<T>(sql, null, _transaction);
        }

        public IEnumerable<T> GetData<T>(string sql, object dynamicParameter) where T : class
        {
            return Connection.Query<T>(sql, dynamicParameter, _transaction);
        }

        public IClassMapper GetMap<T>() where T : class => Map<T>();

        public void Dispose()
        {
            // Work that was never committed is rolled back before the connection closes.
            if (HasActiveTransaction)
            {
                Rollback();
            }
            Connection.Close();
        }

        private IClassMapper Map<T>() where T : class => _sqlGenerator.Configuration.GetMap<T>();

        /// <summary>
        /// The entity's mapped values by property name, leaving out the key of the given kind.
        /// </summary>
        private static DynamicParameters ParametersOf(IClassMapper map, object entity, KeyType? skipKey)
        {
            var parameters = new DynamicParameters();
            // KeyType is a non-nullable enum, so a null skipKey never matches and every key is
            // kept. Identity skips only identity keys.
            foreach (var property in map.Properties.Where(p => !p.Ignored && p.KeyType != skipKey))
            {
                parameters.Add(property.Name, property.PropertyInfo.GetValue(entity));
            }
            return parameters;
        }

        public void Insert<T>(IEnumerable<T> entities, int? commandTimeout = null) where T : class => throw new NotImplementedException();
        public void Insert<T>(IEnumerable<T> entities, IDbTransaction transaction, int? commandTimeout = null) where T : class => throw new NotImplementedException();
        public IEnumerable<T> GetPage<T>(object predicate, IList<ISort> sort, int page, int resultsPerPage, int? commandTimeout = null, bool buffered = true) where T : class => throw new NotImplementedException();
        public IEnumerable<T> GetPage<T>(object predicate, IList<ISort> sort, int page, int resultsPerPage, IDbTransaction transaction, int? commandTimeout = null, bool buffered = true) where T : class => throw new NotImplementedException();
        public IEnumerable<T> GetSet<T>(object predicate, IList<ISort> sort, int firstResult, int maxResults, int? commandTimeout, bool buffered) where T : class => throw new NotImplementedException();
        public IEnumerable<T> GetSet<T>(object predicate, IList<ISort> sort, int firstResult, int maxResults, IDbTransaction transaction, int? commandTimeout, bool buffered) where T : class => throw new NotImplementedException();
        public IMultipleResultReader GetMultiple(GetMultiplePredicate predicate, int? commandTimeout = null) => throw new NotImplementedException();
        public IMultipleResultReader GetMultiple(GetMultiplePredicate predicate, IDbTransaction transaction, int? commandTimeout = null) => throw new NotImplementedException();
        public void ClearCache() => throw new NotImplementedException();
        public Guid GetNextGuid() => throw new NotImplementedException();
    }
}
