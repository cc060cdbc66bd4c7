/*
 * These methods remove rows from, and insert rows into, SQL tables named by the caller. Deletes
 * build a DELETE statement and run it as a non-query between OpenConnection and CloseConnection.
 * Inserts fill a DataSet with the table's current rows through a SELECT * adapter, append value
 * arrays as new rows, and call the adapter's Update while a command builder made from that adapter
 * is still alive. The delete methods log errors and swallow them. The insert methods log, close
 * the connection and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using SOLRELIO.Core;
using SOLRELIO;

namespace PRINENOR.Database
{
    public partial class SQLDatabase : DPIBase
    {
        /// <summary>
        /// To delete all rows from the sql table
        /// </summary>
        public void DeleteAllRows(string tableName)
        {
            // Any exception is logged and the connection closed but not rethrown, so the caller
            // cannot tell from this method whether rows were removed.
            try
            {
                // With no WHERE clause every row of the table is removed; the table name goes into
                // the text exactly as given.
                var deleteQuery = string.Format("DELETE FROM {0}", tableName);
                dynamic deleteCommand = GetCommand(deleteQuery);
                // The command is disposed when this block ends even if execution throws; in that
                // case CloseConnection runs from the catch instead.
                using (deleteCommand)
                {
                    OpenConnection();
                    deleteCommand.ExecuteNonQuery();
                    CloseConnection();
                }

            }
            catch (Exception e)
            {
                Log.ErrorException("SQLDatabase :: DeleteAllRows() :: Error occurred while adding Multiple rows " + e.StackTrace, e);
                CloseConnection();
            }
        }

        /// <summary>
        /// To delete the row based on column name
        /// </summary>
        public void DeleteRow(string tableName, string columnName, string value)
        {
            try
            {
                // A null or empty value returns before any query is built, so this method never
                // deletes rows matching an empty value.
                if (String.IsNullOrEmpty(value))
                    return;
                // The column name is placed in the text, while the value is sent through the
                // @Value parameter bound below.
                var deleteQuery = string.Format("Delete FROM {0} WHERE {1}=@Value", tableName, columnName);
                dynamic deleteCommand = GetCommand(deleteQuery);
                using (deleteCommand)
                {
                    // AddWithValue takes the parameter's type from the string argument.
                    deleteCommand.Parameters.AddWithValue("@Value", value);
                    OpenConnection();
                    deleteCommand.ExecuteNonQuery();
                    CloseConnection();

                }
            }
            catch (Exception e)
            {
                Log.ErrorException("SQLDatabase :: DeleteRow() :: Error occurred while deleting row." + e.StackTrace, e);
                CloseConnection();

            }
        }

        /// <summary>
        /// Adding the multiple rows into the particular table
        /// </summary>
        public void AddRows(string tableName, List<Object[]> rowList)
        {
            try
            {
                // dataTable is not used below; rows go into the table that Fill creates inside
                // dataset.
                DataSet dataset = new DataSet();
                DataTable dataTable = new DataTable();
                string selectquery = string.Format("SELECT * FROM {0}", tableName);

                // SELECT * gives the adapter the full column list; in ADO.NET a command builder
                // derives the insert command from the adapter's select command, so the builder
                // must stay alive through Update.
                dynamic sqlAdapter = GetAdapter(selectquery);

                using (sqlAdapter)
                {
                    using (dynamic commandBuilder = GetCommandBuilder(sqlAdapter))
                    {
                        OpenConnection();
                        // Fill loads the existing rows as unchanged, so Update sends only the rows
                        // added after this line.
                        sqlAdapter.Fill(dataset);
                        foreach (var objects in rowList)
                        {
                            // Each array must match the table's column order and count; a mismatch
                            // throws here, before Update runs. Example: for columns (Id, Name),
                            // the array {1, "a"} fits.
                            dataset.Tables[0].Rows.Add(objects);
                        }

                        // One Update call sends every row added by the loop above.
                        sqlAdapter.Update(dataset);
                        CloseConnection();
                    }
                }
            }
            catch (Exception e)
            {
                Log.ErrorException("SQLDatabase :: AddRows() :: Error occurred while adding rows. " + e.StackTrace, e);
                CloseConnection();
                // Unlike the delete methods, this rethrows after logging so the caller sees the
                // failure.
                throw;
            }

        }

        /// <summary>
        /// Adding the multiple rows into muliple tables
        /// </summary>
        public void AddRows(Dictionary<string, DataRow> tableDictionary)
        {
            try
            {
                // The connection is opened once for all tables and closed after the loop; each
                // table still gets its own DataSet, adapter and builder.
                OpenConnection();
                foreach (string tableName in tableDictionary.Keys)
                {
                    DataSet dataset = new DataSet();
                    string selectquery = string.Format("SELECT * FROM {0}", tableName);
                    dynamic sqlAdapter = GetAdapter(selectquery);
                    using (sqlAdapter)
                    {
                        using (dynamic commandBuilder = GetCommandBuilder(sqlAdapter))
                        {
                            sqlAdapter.Fill(dataset);
                            // This dictionary holds one DataRow per table. Its ItemArray gives
                            // values in the source row's column order, which must match the target
                            // table's columns.
                            var dataRow = tableDictionary[tableName];

                            var rowList = new List<object[]>();
                            // The one-item list goes through the same add loop that the other
                            // overloads use.
                            rowList.Add(dataRow.ItemArray);

                            foreach (var objects in rowList)
                            {
                                dataset.Tables[0].Rows.Add(objects);
                            }

                            // Each table is updated on its own, so tables written in earlier
                            // passes stay inserted if a later table fails.
                            sqlAdapter.Update(dataset);

                        }
                    }
                }

                CloseConnection();
            }
            catch (Exception e)
            {
                Log.ErrorException("SQLDatabase :: AddRows() :: Error occurred while adding rows "+ e.StackTrace, e);
                CloseConnection();
                throw;
            }
        }

        /// <summary>
        /// Adding the multiple rows into muliple tabels
        /// </summary>
        public void AddRowsWithPrimaryKeys(Dictionary<string, List<DataRow>> tableDictionary)
        {
            try
            {
                // As in the single-row overload, one connection spans every table in the
                // dictionary.
                OpenConnection();
                foreach (string tableName in tableDictionary.Keys)
                {
                    DataSet dataset = new DataSet();
                    string selectquery = string.Format("SELECT * FROM {0}", tableName);
                    dynamic sqlAdapter = GetAdapter(selectquery);
                    using (sqlAdapter)
                    {
                        using (dynamic commandBuilder = GetCommandBuilder(sqlAdapter))
                        {
                            sqlAdapter.Fill(dataset);
                            // An empty list for a table adds and updates nothing for that table
                            // after the Fill.
                            var dataRows = tableDictionary[tableName];
                            foreach (var dataRow in dataRows)
                            {
                                var rowList = new List<object[]>();
                                // ItemArray copies the row's values in its own column order, so
                                // the source row must share the target table's layout.
                                rowList.Add(dataRow.ItemArray);

                                foreach (var objects in rowList)
                                {
                                    dataset.Tables[0].Rows.Add(objects);
                                }

                                // Update runs once per row, so earlier rows of the same table are
                                // already stored if a later row fails; the catch logs and rethrows
                                // without undoing them.
                                sqlAdapter.Update(dataset);
                            }
                        }
                    }
                }

                CloseConnection();
            }
            catch (Exception e)
            {
                Log.ErrorException("SQLDatabase :: AddRowsWithPrimaryKeys() :: Error occurred while adding rows "+ e.StackTrace, e);
                CloseConnection();
                throw;
            }
        }


        /// <summary>
        /// Runs the same steps as AddRowsWithPrimaryKeys: one connection for all tables, a Fill for
        /// each table, then one added row and one Update per DataRow.
        /// </summary>
        public void AddMultipleRows(Dictionary<string, List<DataRow>> tableDictionary)
        {
            try
            {
                OpenConnection();
                foreach (var tableName in tableDictionary.Keys)
                {
                    DataSet dataset = new DataSet();
                    var selectQuery = string.Format("SELECT * FROM {0}", tableName);
                    dynamic sqlAdapter = GetAdapter(selectQuery);
                    using (sqlAdapter)
                    {
                        using (dynamic commandBuilder = GetCommandBuilder(sqlAdapter))
                        {
                            sqlAdapter.Fill(dataset);
                            // The extra braces below only add a scope and do not change behaviour.
                            List<DataRow> rowList = tableDictionary[tableName];
                            {
                                foreach(var row in rowList){
                                    var dataRowList = new List<object[]>();
                                    dataRowList.Add(row.ItemArray);

                                    foreach (var objects in dataRowList)
                                    {
                                        dataset.Tables[0].Rows.Add(objects);
                                    }

                                    // Update runs once per row; if a later row fails, earlier rows
                                    // of this table and all earlier tables remain inserted, as the
                                    // catch logs and rethrows without undoing them.
                                    sqlAdapter.Update(dataset);
                                }
                            }
                        }
                    }
                }
                // This is reached only when every table's updates succeed; on failure the catch
                // closes the connection instead.
                CloseConnection();
            }
            catch (Exception e)
            {
                Log.ErrorException("SQLDatabase :: AddMultipleRows() :: Error occurred while adding Multiple rows " + e.StackTrace, e);
                CloseConnection();
                // The exception is rethrown after logging, so callers must handle rows that were
                // partly inserted.
                throw;
            }

        }




    }



}
