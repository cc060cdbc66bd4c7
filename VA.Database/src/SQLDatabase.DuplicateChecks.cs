/*
 * Checks whether a table already holds a row matching one or two column values, and writes the
 * current connection settings back to the application configuration. Both checks run the same
 * steps: open the shared connection, build a command from GetAdapter and GetCommand, load the
 * matching rows into a DataTable, close the connection, and then report whether any row came back.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Serialization;
using SOLRELIO;
using SOLRELIO.Core;
using SOLRELIO.MessageBox;
using System.Data.Common;



namespace PRINENOR.Database
{
    public partial class SQLDatabase : DPIBase
    {

        #region Public Methods

        /// <summary>
        /// Returns true when at least one row's column equals the value. Any exception is logged
        /// and the method returns false, so a failed query looks the same as "no duplicate".
        /// </summary>
        public bool CheckDuplicateDatasetID(string tableName, string columnName, object value)
        {
            DataTable recordResult = new DataTable();
            bool availableData = false;
            try
            {
                // The table and column names go into the SQL text as given, and only the value is
                // bound as a parameter. For example, ("DataSets", "ID", 5) gives "SELECT * FROM
                // DataSets WHERE ID= @value" with @value set to 5.
                string query = string.Format("SELECT * FROM {0} WHERE {1}= @value", tableName, columnName);
                OpenConnection();
                using (var adapter = GetAdapter())
                {
                    using (var command = GetCommand(query))
                    {
                        command.Parameters.AddWithValue("@value", value);
                        adapter.SelectCommand = command;
                        using (var reader = adapter.SelectCommand.ExecuteReader())
                        {
                            if (reader != null)
                            {
                                // Every matching row is copied into recordResult, so the
                                // connection can be closed before the result is inspected.
                                recordResult.Load(reader);
                                reader.Close();
                            }
                        }
                    }
                }
                CloseConnection();

                // With no rows the loop body never runs and false is returned. Otherwise the first
                // pass returns true.
                foreach (DataRow row in recordResult.Rows)
                {
                    if (recordResult.Rows.Count > 0)       
                    {
                        availableData =true;
                        return availableData;
                    }
                }
            }
            catch (Exception ee)
            {
                Log.ErrorException("AddConfigurationDataSets() :: Exception occurred while getting row." + ee.StackTrace, ee);
            }
            return availableData;
        }


        /// <summary>
        /// Same as CheckDuplicateDatasetID, but a row counts as a duplicate only when both columns
        /// match their values, since the conditions are joined with AND.
        /// </summary>
        public bool CheckDuplicateWithTwoKeys(string tableName, string columnName1,string columnName2, object value1,object value2)
        {
            DataTable recordResult = new DataTable();
            bool availableData = false;
            try
            {
                string query = string.Format("SELECT * FROM {0} WHERE {1}= @value1 and {2}=@value2", tableName, columnName1, columnName2);
                OpenConnection();
                using (var adapter = GetAdapter())
                {
                    using (var command = GetCommand(query))
                    {
                        command.Parameters.AddWithValue("@value1", value1);
                        command.Parameters.AddWithValue("@value2",value2);
                        adapter.SelectCommand = command;
                        using (var reader = adapter.SelectCommand.ExecuteReader())
                        {
                            if (reader != null)
                            {
                                recordResult.Load(reader);
                                reader.Close();
                            }
                        }
                    }
                }
                CloseConnection();

                foreach (DataRow row in recordResult.Rows)
                {
                    if (recordResult.Rows.Count > 0)
                    {
                        availableData = true;
                        return availableData;
                    }
                }
            }
            catch (Exception ee)
            {
                Log.ErrorException("AddConfigurationDataSets() :: Exception occurred while getting row." + ee.StackTrace, ee);
            }
            return availableData;
        }

        /// <summary>
        /// Does nothing unless both the IsSQLServerConnected and ConnectionString keys already
        /// exist in AppSettings.
        /// </summary>
        public void SaveConfiguration()
        {
            
            if (Configuration.AppSettings.Settings["IsSQLServerConnected"] != null &&
                Configuration.AppSettings.Settings["ConnectionString"] != null)
            {
                // The flag is cleared first, so it is saved as empty for every connection type
                // except SQL Server. In that case the stored ConnectionString keeps its previous
                // value.
                Configuration.AppSettings.Settings["IsSQLServerConnected"].Value = string.Empty;
                if (DatabaseConnectionType.Equals(DatabaseConnectionType.SQLServerConncetion))
                {
                    Configuration.AppSettings.Settings["ConnectionString"].Value = ConnectionString;
                    Configuration.AppSettings.Settings["IsSQLServerConnected"].Value = "TRUE";
                }
                // Full mode writes every setting to the configuration file, not only the ones
                // changed here.
                Configuration.Save(ConfigurationSaveMode.Full);
            }
     
        }
        #endregion Public Methods
    }
}
