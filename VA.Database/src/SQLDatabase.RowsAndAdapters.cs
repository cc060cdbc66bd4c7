/*
 * Reads and updates single table rows through ADO.NET, picking SQL Server Compact or SQL Server
 * provider objects from the DatabaseConnectionType setting. The private factories return that
 * provider's adapter, command or command builder as dynamic, bound to SqlCeConnection or
 * SqlServerConnection, so the public methods run unchanged against either database. Each public
 * method builds a SELECT with its values passed as parameters, opens the connection, fills a
 * DataSet or loads a DataTable, closes the connection, and takes the first row found. UpdateColumn
 * then writes the changed row back through a command builder.
 */
using System.Windows;

namespace PRINENOR.Database
{
    public partial class SQLDatabase : SOLRELIO.Core.DPIBase
    {

        /// <summary>
        /// Updates the column.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="primaryKey">The primary key.</param>
        /// <param name="primaryKeyColumn">The primary key column.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="columnValue">The column value.</param>
        public void UpdateColumn(string tableName, object primaryKey, string primaryKeyColumn, string columnName, object columnValue)
        {
            System.Data.DataRow rowToUpdate = null;
            System.Data.DataSet dataSet = new System.Data.DataSet();
            System.Data.DataTable updateTable = new System.Data.DataTable();
            // Table and column names are placed straight into the SQL text, while the key travels
            // as the @primaryKey parameter.
            var updateQuery = string.Format("SELECT * FROM {0} WHERE {1}=@primaryKey", tableName, primaryKeyColumn);
            dynamic selectCommand = this.GetCommand(updateQuery);
            // A null key is sent as an empty string, so the query matches only rows whose key
            // column equals empty text.
            selectCommand.Parameters.AddWithValue("@primaryKey", primaryKey ?? string.Empty);
            dynamic adapter = this.GetAdapter(selectCommand);
            using (adapter)
            {
                // The command builder derives the UPDATE statement from the adapter's SELECT,
                // which needs the selected table to expose a primary key or unique column.
                dynamic commandBuilder = this.GetCommandBuilder(adapter);
                using (commandBuilder)
                {
                    this.OpenConnection();
                    // Fill names its result table "Table", which is the table that Update(dataSet)
                    // later writes back.
                    adapter.Fill(dataSet);
                    foreach (System.Data.DataRow row in dataSet.Tables[0].Rows)
                    {
                        // A DataRow indexer returns DBNull.Value rather than null for database
                        // NULLs, so this test passes for any row that has the column, and the
                        // first row returned is the one updated.
                        if (row[columnName] != null)
                        {
                            rowToUpdate = row;
                            break;
                        }
                    }
                    if (rowToUpdate != null)
                    {
                        // Only this single field is marked modified, so the generated UPDATE
                        // touches one row.
                        rowToUpdate[columnName] = columnValue;
                        adapter.Update(dataSet);
                    }
                    this.CloseConnection();
                }
            }
        }

        #region Public Methods



        /// <summary>
        /// Gets the row with multiple conditions.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="value">The value.</param>
        /// <param name="secondColumnName">Name of the second column.</param>
        /// <param name="secondValue">The second value.</param>
        /// <param name="thirdColumn">The third column.</param>
        /// <param name="thirdValue">The third value.</param>
        /// <returns>System.Data.DataRow.</returns>
        public System.Data.DataRow GetRowWithMultipleConditions(string tableName, string columnName, string value, string secondColumnName, string secondValue, string thirdColumn, int thirdValue)
        {
            System.Data.DataRow rowToReturn = null;
            System.Data.DataSet dataSet = new System.Data.DataSet();
            System.Data.DataTable table = new System.Data.DataTable();
            // All three conditions must hold; the third is compared as an integer, the first two
            // as strings.
            string query = string.Format("SELECT * FROM {0} WHERE {1}=@value and {2}=@secondValue and {3}=@thirdValue", tableName, columnName, secondColumnName, thirdColumn);
            dynamic selectCommand = this.GetCommand(query);
            selectCommand.Parameters.AddWithValue("@value", value ?? string.Empty);
            selectCommand.Parameters.AddWithValue("@secondValue", secondValue ?? string.Empty);
            selectCommand.Parameters.AddWithValue("@thirdValue", thirdValue);
            dynamic adapter = this.GetAdapter(selectCommand);
            using (adapter)
            {
                dynamic commandBuilder = this.GetCommandBuilder(adapter);
                using (commandBuilder)
                {
                    this.OpenConnection();
                    adapter.Fill(dataSet);
                    table = dataSet.Tables[0];
                    // The connection closes before the rows are read, because the filled DataSet
                    // already holds them in memory.
                    this.CloseConnection();
                    foreach (System.Data.DataRow row in table.Rows)
                    {
                        if (row[columnName] != null)
                        {
                            rowToReturn = row;
                            break;
                        }
                    }
                    // Returns null when the query matched no rows.
                    return rowToReturn;
                }
            }
        }

        /// <summary>
        /// Gets the sub groups.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>System.Collections.Generic.List&lt;System.String&gt;.</returns>
        public System.Collections.Generic.List<string> GetSubGroups(string groupName)
        {
            // Resolves the group name to its number through the TagGroup table's GroupLabel and
            // GroupNum columns, then lists SubgroupLabel values of SubGroup rows carrying that
            // number as text.
            int groupNum = this.GetPrimaryKey("TagGroup", "GroupLabel", "GroupNum", groupName);
            return this.ReadColumnbyValue("SubGroup", "SubgroupLabel", "GroupNum", groupNum.ToString());
        }

        /// <summary>
        /// Gets the row.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="value">The value.</param>
        /// <param name="condition">The condition.</param>
        /// <returns>System.Data.DataRow.</returns>
        public System.Data.DataRow GetRow(string tableName, string columnName, object value, string condition = "")
        {
            System.Data.DataTable dataTable = new System.Data.DataTable();
            try
            {
                string selectString = string.Empty;
                // The condition is appended raw after "and", so it must be a complete SQL
                // predicate: with "Active=1" the query becomes "SELECT * FROM T WHERE C= @value
                // and Active=1".
                if (!string.IsNullOrEmpty(condition))
                    selectString = string.Format("SELECT * FROM {0} WHERE {1}= @value and {2}", tableName, columnName, condition);
                else
                    selectString = string.Format("SELECT * FROM {0} WHERE {1}= @value", tableName, columnName);
                // The connection is opened by hand because ExecuteReader, unlike Fill, needs an
                // open connection.
                this.OpenConnection();
                // The adapter serves only as a holder for the select command; the rows come from a
                // reader, not from Fill.
                dynamic sqlAdapter = this.GetAdapter();
                using (sqlAdapter)
                {
                    dynamic selectCommand = this.GetCommand(selectString);
                    using (selectCommand)
                    {
                        selectCommand.Parameters.AddWithValue("@value", value);
                        sqlAdapter.SelectCommand = selectCommand;
                        dynamic reader = sqlAdapter.SelectCommand.ExecuteReader();
                        using (reader)
                        {
                            if (reader != null)
                            {
                                // Load reads the reader to its end and builds the table's columns
                                // from the result schema.
                                dataTable.Load(reader);
                                reader.Close();
                            }
                        }
                    }
                }
                this.CloseConnection();
                // As in the other lookups, DBNull values are not null, so the first loaded row is
                // returned.
                foreach (System.Data.DataRow row in dataTable.Rows)
                {
                    if (row[columnName] != null)
                        return row;
                }
            }
            catch (System.Exception exception)
            {
                // The exception is logged and not rethrown, so control falls through to the
                // fallback return below.
                SOLRELIO.Log.ErrorException("AddConfigurationDataSets() :: Exception occurred while getting row." + exception.StackTrace, exception);
            }
            // When nothing matched or an error occurred, callers get a new detached row rather
            // than null; if the failure came before Load, that row has no columns at all.
            return dataTable.NewRow();
        }

        #endregion Public Methods

        #region Private Methods



        /// <summary>
        /// Gets the adapter.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>dynamic.</returns>
        private dynamic GetAdapter(string query)
        {
            // Any connection type other than SQLCeConnection falls through to the SQL Server
            // adapter.
            if (this.DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection))
                return new System.Data.SqlServerCe.SqlCeDataAdapter(query, this.SqlCeConnection);
            return new System.Data.SqlClient.SqlDataAdapter(query, this.SqlServerConnection);
        }

        /// <summary>
        /// Gets the adapter.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>dynamic.</returns>
        private dynamic GetAdapter(dynamic command)
        {
            // Because the argument is dynamic, the constructor is chosen at run time, so the
            // command must belong to the same provider as the selected adapter type.
            if (this.DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection))
                return new System.Data.SqlServerCe.SqlCeDataAdapter(command);
            return new System.Data.SqlClient.SqlDataAdapter(command);
        }

        /// <summary>
        /// Gets the adapter.
        /// </summary>
        /// <returns>dynamic.</returns>
        private dynamic GetAdapter()
        {
            // Returns an adapter without a select command; callers must assign SelectCommand
            // before using it.
            if (this.DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection))
                return new System.Data.SqlServerCe.SqlCeDataAdapter();
            return new System.Data.SqlClient.SqlDataAdapter();
        }

        /// <summary>
        /// Gets the command builder.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        /// <returns>dynamic.</returns>
        private dynamic GetCommandBuilder(dynamic adapter)
        {
            // Creating the builder ties it to the adapter, so Update can generate INSERT, UPDATE
            // and DELETE commands from the adapter's SELECT.
            if (this.DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection))
                return new System.Data.SqlServerCe.SqlCeCommandBuilder(adapter);
            return new System.Data.SqlClient.SqlCommandBuilder(adapter);
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>dynamic.</returns>
        private dynamic GetCommand(string query)
        {
            // The command is bound to the connection field that matches the provider but does not
            // open it; callers handle OpenConnection and CloseConnection.
            if (this.DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection))
                return new System.Data.SqlServerCe.SqlCeCommand(query, this.SqlCeConnection);
            return new System.Data.SqlClient.SqlCommand(query, this.SqlServerConnection);
        }

        #endregion Private Methods



    }
}
