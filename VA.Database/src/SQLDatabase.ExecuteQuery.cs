/*
 * Runs SQL statements and single-row lookups over a SQL Server Compact connection, using the
 * class's shared connection, command and adapter helpers. Each method opens the connection before
 * building commands and closes it after the database work. Both bind any supplied value as the
 * @value parameter.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;

using SOLRELIO.Core;

namespace PRINENOR.Database
{
    public partial class SQLDatabase : DPIBase
    {
        public void ExecuteQuery(string query, string value = "~")
        {
            if (!string.IsNullOrEmpty(query)) {
                OpenConnection();
                dynamic command = GetCommand();
                using (command) {
                    // The "~" default means no parameter is bound, while null binds DBNull so
                    // @value becomes SQL NULL.
                    if (value != "~") {
                        if (value == null) {
                            command.Parameters.AddWithValue("@value", DBNull.Value);
                        } else {
                            command.Parameters.AddWithValue("@value", value);
                        }
                    }

                    command.CommandText = query;
                    command.ExecuteNonQuery();
                }

                CloseConnection();
            }
        }

        public DataRow GetRowbyDataSetID(string tableName, string columnName, object value)
        {
            DataTable adapter = new DataTable();
            string query = string.Format("SELECT * FROM {0} WHERE {1}= @value", tableName, columnName);
            OpenConnection();

            dynamic dataAdapter = GetAdapter();
            using (dataAdapter) {
                dynamic command = GetCommand(query);
                using (command) {
                    // Here a null value is bound as an empty string, not DBNull as in
                    // ExecuteQuery.
                    command.Parameters.AddWithValue("@value", value ?? string.Empty);
                    dataAdapter.SelectCommand = command;
                    dynamic reader = dataAdapter.SelectCommand.ExecuteReader();
                    using (reader) {
                        if (reader != null) {
                            adapter.Load(reader);
                            reader.Close();
                        }
                    }
                }
            }

            CloseConnection();

            // DBNull.Value is not null in C#, so a database NULL in the column still makes that
            // row the result.
            foreach (DataRow row in adapter.Rows) {
                if (row[columnName] != null) {
                    return row;
                }
            }

            // With no matching row, this returns a detached blank row that has the loaded table's
            // columns.
            return adapter.NewRow();
        }
    }
}
