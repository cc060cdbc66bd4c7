// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe.dll): commands, parameters, data
// adapter and command builder, handed on to Mono.Data.Sqlite. Only the members the callers use.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }

        public SqlDbType? SqlDbType { get; set; }

        public object Value { get; set; }

        internal SqliteParameter ToSqlite()
        {
            var parameter = new SqliteParameter(ParameterName);
            if (SqlDbType.HasValue)
            {
                parameter.DbType = ToDbType(SqlDbType.Value);
            }
            parameter.Value = Value ?? DBNull.Value;
            return parameter;
        }

        private static DbType ToDbType(SqlDbType type)
        {
            switch (type)
            {
                case System.Data.SqlDbType.Image:
                case System.Data.SqlDbType.VarBinary:
                case System.Data.SqlDbType.Binary:
                    return DbType.Binary;
                case System.Data.SqlDbType.Int:
                    return DbType.Int32;
                case System.Data.SqlDbType.BigInt:
                    return DbType.Int64;
                case System.Data.SqlDbType.SmallInt:
                    return DbType.Int16;
                case System.Data.SqlDbType.TinyInt:
                    return DbType.Byte;
                case System.Data.SqlDbType.Bit:
                    return DbType.Boolean;
                case System.Data.SqlDbType.Real:
                    return DbType.Single;
                case System.Data.SqlDbType.Float:
                    return DbType.Double;
                case System.Data.SqlDbType.DateTime:
                    return DbType.DateTime;
                // Types not listed here, such as Decimal, Money or UniqueIdentifier, reach SQLite
                // as strings in this stub; SQL Server Compact keeps each as its own type.
                default:
                    return DbType.String;
            }
        }
    }

    public sealed class SqlCeParameterCollection : List<SqlCeParameter>
    {
        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new SqlCeParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }
    }

    /// <summary>
    /// A statement in the SQL Server Compact dialect; it is translated to SQLite when it runs.
    /// </summary>
    public sealed class SqlCeCommand : IDisposable
    {
        public SqlCeCommand()
        {
            Parameters = new SqlCeParameterCollection();
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
            : this()
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public SqlCeConnection Connection { get; set; }

        public SqlCeParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            try
            {
                int affected;
                if (SqlCeDialect.TryRunAlterTable(Connection.Inner, CommandText, out affected))
                {
                    return affected;
                }
                using (SqliteCommand command = CreateSqliteCommand())
                {
                    return command.ExecuteNonQuery();
                }
            }
            catch (SqliteException exception)
            {
                throw new SqlCeException(exception.Message, exception);
            }
        }

        public DbDataReader ExecuteReader()
        {
            try
            {
                // The reader owns its command; both go when the reader is closed.
                return CreateSqliteCommand().ExecuteReader();
            }
            catch (SqliteException exception)
            {
                throw new SqlCeException(exception.Message, exception);
            }
        }

        /// <summary>
        /// An integer result that SQLite gives as a 64-bit value (COUNT(*) and other expressions)
        /// is returned as an int, the type SQL Server Compact gives for it.
        /// </summary>
        public object ExecuteScalar()
        {
            try
            {
                using (SqliteCommand command = CreateSqliteCommand())
                {
                    object result = command.ExecuteScalar();
                    if (result is long && (long)result >= int.MinValue && (long)result <= int.MaxValue)
                    {
                        return (int)(long)result;
                    }
                    return result;
                }
            }
            catch (SqliteException exception)
            {
                throw new SqlCeException(exception.Message, exception);
            }
        }

        internal SqliteCommand CreateSqliteCommand()
        {
            if (Connection == null)
            {
                throw new InvalidOperationException("The command has no connection.");
            }
            var command = new SqliteCommand(SqlCeDialect.Translate(CommandText), Connection.Inner);
            foreach (SqlCeParameter parameter in Parameters)
            {
                command.Parameters.Add(parameter.ToSqlite());
            }
            return command;
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike SQL Server Compact, which frees the command;
        /// each SQLite command here is disposed by the call or reader that used it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Fills data sets from a select command and writes changed rows back with the commands a
    /// SqlCeCommandBuilder derives.
    /// </summary>
    public sealed class SqlCeDataAdapter : IDisposable
    {
        private SqliteDataAdapter _Adapter;
        private SqliteCommandBuilder _Builder;

        public SqlCeDataAdapter()
        {
        }

        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
            : this(new SqlCeCommand(selectCommandText, selectConnection))
        {
        }

        public SqlCeCommand SelectCommand { get; set; }

        internal bool HasCommandBuilder { get; set; }

        public int Fill(DataSet dataSet)
        {
            return Run(() => GetAdapter().Fill(dataSet));
        }

        public int Fill(DataTable dataTable)
        {
            return Run(() => GetAdapter().Fill(dataTable));
        }

        public int Update(DataSet dataSet)
        {
            return Run(() => GetAdapter().Update(dataSet));
        }

        public int Update(DataTable dataTable)
        {
            return Run(() => GetAdapter().Update(dataTable));
        }

        private SqliteDataAdapter GetAdapter()
        {
            // The SQLite adapter is built only once. A SelectCommand or command builder set after
            // the first Fill or Update is not seen in this stub. ADO.NET adapters read
            // SelectCommand on each call.
            if (_Adapter == null)
            {
                _Adapter = new SqliteDataAdapter(SelectCommand.CreateSqliteCommand());
                if (HasCommandBuilder)
                {
                    _Builder = new SqliteCommandBuilder(_Adapter);
                }
            }
            return _Adapter;
        }

        private static int Run(Func<int> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException exception)
            {
                throw new SqlCeException(exception.Message, exception);
            }
        }

        public void Dispose()
        {
            if (_Builder != null)
            {
                _Builder.Dispose();
                _Builder = null;
            }
            if (_Adapter != null)
            {
                if (_Adapter.SelectCommand != null)
                {
                    _Adapter.SelectCommand.Dispose();
                }
                _Adapter.Dispose();
                _Adapter = null;
            }
        }
    }

    /// <summary>
    /// Lets the adapter derive INSERT, UPDATE and DELETE commands from its select command (the
    /// table needs a primary key for UPDATE and DELETE).
    /// </summary>
    public sealed class SqlCeCommandBuilder : IDisposable
    {
        public SqlCeCommandBuilder(SqlCeDataAdapter adapter)
        {
            adapter.HasCommandBuilder = true;
        }

        public void Dispose()
        {
        }
    }
}
