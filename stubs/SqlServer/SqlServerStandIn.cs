// STAND-IN for SQL Server (no server can run here): a SQLite database through Microsoft.Data.Sqlite,
// holding the tables of src/Schema/*.sql. Connections handed out rewrite the few T-SQL forms that
// SQLite rejects and the repositories send, so the SQL in src stays as written.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace TestSyncLibrary.Stubs.SqlServer
{
    /// <summary>
    /// Stand-in for a SQL Server tenant database: a temporary SQLite file with the schema of
    /// src/Schema/*.sql, deleted on Dispose. Build the project's database on it exactly as SyncTool
    /// does: <c>new Database(standIn.OpenConnection(), new SqlGenerator(new
    /// DapperExtensionsConfiguration(typeof(AutoClassMapper&lt;&gt;), new List&lt;Assembly&gt;(),
    /// new SqlServerDialect())), true)</c>.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        private readonly string _connectionString;

        public SqlServerStandIn()
        {
            FilePath = Path.Combine(Path.GetTempPath(), $"sqlserver-standin-{Guid.NewGuid():N}.db");
            _connectionString = new SqliteConnectionStringBuilder { DataSource = FilePath, Pooling = false }.ToString();
            using var connection = new SqliteConnection(_connectionString);
            connection.Open();
            var folder = Path.Combine(Path.GetDirectoryName(typeof(SqlServerStandIn).Assembly.Location), "Schema");
            foreach (var file in Directory.GetFiles(folder, "*.sql").OrderBy(f => f, StringComparer.Ordinal))
            {
                using var command = connection.CreateCommand();
                command.CommandText = SchemaToSqlite(File.ReadAllText(file));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>The SQLite file that holds the database.</summary>
        public string FilePath { get; }

        /// <summary>
        /// A new open connection to the database (a DbConnection, so Dapper works on it); the
        /// caller owns it. It can be closed and opened again.
        /// </summary>
        public DbConnection OpenConnection()
        {
            var inner = new SqliteConnection(_connectionString);
            inner.CreateFunction("SCOPE_IDENTITY", () => SQLitePCL.raw.sqlite3_last_insert_rowid(inner.Handle));
            var connection = new StandInConnection(inner);
            connection.Open();
            return connection;
        }

        public void Dispose()
        {
            File.Delete(FilePath);
        }

        /// <summary>
        /// T-SQL DDL to SQLite: an INT IDENTITY key becomes an autoincrement rowid key, NVARCHAR
        /// columns become TEXT compared case-insensitively (SQL Server's default collation), and
        /// SET IDENTITY_INSERT is dropped (SQLite takes an explicit key as it is).
        /// </summary>
        private static string SchemaToSqlite(string ddl)
        {
            ddl = Regex.Replace(ddl, @"\bSET\s+IDENTITY_INSERT\s+\w+\s+(ON|OFF)\s*;", "", RegexOptions.IgnoreCase);
            ddl = Regex.Replace(ddl, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            return Regex.Replace(ddl, @"\bNVARCHAR\s*\(\s*(MAX|\d+)\s*\)", "TEXT COLLATE NOCASE", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Rewrites T-SQL that SQLite rejects or reads otherwise: SELECT TOP n ... becomes SELECT ... LIMIT n,
        /// IF ... SELECT ... ELSE SELECT ... becomes a CASE, '...' + x + '...' becomes ||, and ISNULL( becomes IFNULL(.
        /// </summary>
        private static string CommandToSqlite(string sql)
        {
            string limit = null;
            sql = Regex.Replace(sql, @"^(\s*SELECT\s+(?:DISTINCT\s+)?)TOP\s*\(?\s*(\d+)\s*\)?", m =>
            {
                limit = m.Groups[2].Value;
                return m.Groups[1].Value;
            }, RegexOptions.IgnoreCase);
            if (limit != null)
            {
                sql = sql.TrimEnd().TrimEnd(';') + " LIMIT " + limit;
            }
            // IF (<count query>) > 0 SELECT 1 ELSE SELECT 0  ->  SELECT CASE WHEN (<count query>) > 0 THEN 1 ELSE 0 END
            sql = Regex.Replace(sql, @"^\s*IF\s*(\(.*\)\s*[<>=!]+\s*\d+)\s*SELECT\s+(\S+)\s+ELSE\s+SELECT\s+(\S+)\s*$",
                "SELECT CASE WHEN $1 THEN $2 ELSE $3 END", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // String concatenation: '...' + x + '...' joins text in T-SQL, while SQLite adds numbers.
            sql = Regex.Replace(sql, @"('(?:[^']|'')*')\s*\+|\+\s*('(?:[^']|'')*')", m => m.Groups[1].Success ? m.Groups[1].Value + " ||" : "|| " + m.Groups[2].Value);
            return Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Gives each parameter the spelling its placeholder has in the text: SQL Server matches
        /// parameter names ignoring case, SQLite does not.
        /// </summary>
        private static void MatchParameterNames(SqliteCommand command)
        {
            var placeholders = Regex.Matches(command.CommandText, @"[@:$]([\p{L}_][\p{L}\p{N}_]*)")
                .Select(m => m.Groups[1].Value).Distinct().ToList();
            foreach (SqliteParameter parameter in command.Parameters)
            {
                var name = parameter.ParameterName.TrimStart('@', ':', '$');
                if (!placeholders.Contains(name))
                {
                    var spelling = placeholders.FirstOrDefault(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase));
                    if (spelling != null)
                    {
                        parameter.ParameterName = spelling;
                    }
                }
            }
        }

        /// <summary>Wraps a SqliteConnection so that its commands are adapted before they run.</summary>
        private sealed class StandInConnection : DbConnection
        {
            private readonly SqliteConnection _inner;

            public StandInConnection(SqliteConnection inner)
            {
                _inner = inner;
            }

            public override string ConnectionString { get => _inner.ConnectionString; set => _inner.ConnectionString = value; }
            public override string Database => _inner.Database;
            public override string DataSource => _inner.DataSource;
            public override string ServerVersion => _inner.ServerVersion;
            public override ConnectionState State => _inner.State;
            public override void ChangeDatabase(string databaseName) => _inner.ChangeDatabase(databaseName);
            public override void Close() => _inner.Close();
            public override void Open() => _inner.Open();
            protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _inner.BeginTransaction(isolationLevel);
            protected override DbCommand CreateDbCommand() => new StandInCommand(_inner.CreateCommand(), this);

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _inner.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>Wraps a SqliteCommand; the text and parameter names are adapted on execution.</summary>
        private sealed class StandInCommand : DbCommand
        {
            private readonly SqliteCommand _inner;

            public StandInCommand(SqliteCommand inner, DbConnection connection)
            {
                _inner = inner;
                DbConnection = connection;
            }

            public override string CommandText { get => _inner.CommandText; set => _inner.CommandText = value; }
            public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
            public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }
            public override bool DesignTimeVisible { get => _inner.DesignTimeVisible; set => _inner.DesignTimeVisible = value; }
            public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }
            protected override DbConnection DbConnection { get; set; }
            protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
            protected override DbTransaction DbTransaction { get => _inner.Transaction; set => _inner.Transaction = (SqliteTransaction)value; }
            public override void Cancel() => _inner.Cancel();
            public override void Prepare() => _inner.Prepare();
            protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Adapted().ExecuteReader(behavior);
            public override int ExecuteNonQuery() => Adapted().ExecuteNonQuery();
            public override object ExecuteScalar() => Adapted().ExecuteScalar();

            private SqliteCommand Adapted()
            {
                _inner.CommandText = CommandToSqlite(_inner.CommandText);
                MatchParameterNames(_inner);
                return _inner;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _inner.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
