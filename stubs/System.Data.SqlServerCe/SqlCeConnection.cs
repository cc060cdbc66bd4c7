// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe.dll), which no registry serves and
// whose engine is Windows-only. It hands every call on to SQLite through Mono.Data.Sqlite: the
// database file named by "Data Source=" is an SQLite file. Only the members the callers use.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to a database file. As with SQL Server Compact, opening a file that does not
    /// exist or is not a database fails with a SqlCeException (SQLite alone would create it).
    /// </summary>
    public sealed class SqlCeConnection : IDisposable
    {
        private SqliteConnection _Connection;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return _Connection == null ? ConnectionState.Closed : _Connection.State; }
        }

        internal SqliteConnection Inner
        {
            get
            {
                if (_Connection == null || _Connection.State != ConnectionState.Open)
                {
                    throw new InvalidOperationException("The connection is not open.");
                }
                return _Connection;
            }
        }

        internal string DataSource
        {
            get { return GetDataSource(ConnectionString); }
        }

        public void Open()
        {
            if (State == ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is already open.");
            }

            string file = DataSource;
            if (!File.Exists(file))
            {
                throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + file + " ]");
            }

            _Connection = new SqliteConnection("Data Source=" + file + ";Version=3;");
            try
            {
                _Connection.Open();
                // SQLite reads the file lazily: this first read finds a file that is not a database.
                using (var check = new SqliteCommand("SELECT count(*) FROM sqlite_master", _Connection))
                {
                    check.ExecuteScalar();
                }
                using (var foreignKeys = new SqliteCommand("PRAGMA foreign_keys = ON", _Connection))
                {
                    foreignKeys.ExecuteNonQuery();
                }
            }
            catch (SqliteException exception)
            {
                _Connection.Dispose();
                _Connection = null;
                throw new SqlCeException("The database file may be corrupted. [ Data Source = " + file + " ] " + exception.Message, exception);
            }
        }

        public void Close()
        {
            if (_Connection != null)
            {
                _Connection.Close();
                _Connection.Dispose();
                _Connection = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        internal static string GetDataSource(string connectionString)
        {
            var builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            object value;
            if (!builder.TryGetValue("Data Source", out value) || string.IsNullOrEmpty(Convert.ToString(value)))
            {
                throw new ArgumentException("The connection string has no Data Source.");
            }
            return Convert.ToString(value);
        }
    }

    /// <summary>
    /// Errors of the database engine.
    /// </summary>
    public class SqlCeException : DbException
    {
        public SqlCeException(string message)
            : base(message)
        {
        }

        public SqlCeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public enum RepairOption
    {
        DeleteCorruptedRows,
        RecoverAllOrFail,
        RecoverAllPossibleRows,
        RecoverCorruptedRows
    }

    /// <summary>
    /// File-level operations on a database: create, compact and repair.
    /// </summary>
    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; set; }

        /// <summary>
        /// Creates an empty database file; an existing file is refused.
        /// </summary>
        public void CreateDatabase()
        {
            string file = SqlCeConnection.GetDataSource(LocalConnectionString);
            if (File.Exists(file))
            {
                throw new SqlCeException("The database file already exists. [ Data Source = " + file + " ]");
            }
            SqliteConnection.CreateFile(file);
        }

        /// <summary>
        /// Reclaims unused space. A null or empty destination compacts the file in place;
        /// otherwise the compacted copy is written to the destination's data source.
        /// </summary>
        public void Compact(string destConnectionString)
        {
            string file = SqlCeConnection.GetDataSource(LocalConnectionString);
            if (!string.IsNullOrEmpty(destConnectionString))
            {
                string destination = SqlCeConnection.GetDataSource(destConnectionString);
                if (File.Exists(destination))
                {
                    throw new SqlCeException("The database file already exists. [ Data Source = " + destination + " ]");
                }
                File.Copy(file, destination);
                file = destination;
            }
            Run(file, "VACUUM");
        }

        /// <summary>
        /// Checks the file and rebuilds its indexes and pages; a file that still fails the
        /// integrity check afterwards is reported as an error.
        /// </summary>
        public void Repair(string destConnectionString, RepairOption option)
        {
            // The repair option is ignored in this stub; SQL Server Compact uses it to choose
            // which rows to keep.
            Compact(destConnectionString);
            string file = SqlCeConnection.GetDataSource(string.IsNullOrEmpty(destConnectionString) ? LocalConnectionString : destConnectionString);
            Run(file, "REINDEX");
            string result = Convert.ToString(Scalar(file, "PRAGMA integrity_check"));
            if (!string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase))
            {
                throw new SqlCeException("The database file cannot be repaired: " + result);
            }
        }

        public void Dispose()
        {
        }

        private static void Run(string file, string statement)
        {
            Scalar(file, statement);
        }

        private static object Scalar(string file, string statement)
        {
            if (!File.Exists(file))
            {
                throw new SqlCeException("The database file cannot be found. [ Data Source = " + file + " ]");
            }
            try
            {
                using (var connection = new SqliteConnection("Data Source=" + file + ";Version=3;"))
                {
                    connection.Open();
                    using (var command = new SqliteCommand(statement, connection))
                    {
                        return command.ExecuteScalar();
                    }
                }
            }
            catch (SqliteException exception)
            {
                throw new SqlCeException(exception.Message, exception);
            }
        }
    }
}
