/*
 * Gives access to either a SQL Server or a SQL Server Compact database, choosing between them at
 * construction from the running executable's app settings. The constructor calls Initialize, which
 * reads the IsSQLServerConnected and ConnectionString settings and tests SQL Server by opening and
 * closing one connection. The query methods build SELECT statements and get their command, adapter
 * and builder through GetCommand, GetAdapter and GetCommandBuilder. Each fill or update runs
 * between OpenConnection and CloseConnection. InitializaDatabsetable builds a list of column type
 * changes between the two database kinds.
 */
using System;
using System.Data;
using SOLRELIO;
using SOLRELIO.UI;
using System.Data.SqlClient;
using Microsoft.Practices.Composite.Events;
using System.Collections.Generic;
using SOLRELIO.Core;
using SOLRELIO.Localization;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using System.Configuration;

namespace PRINENOR.Database
{
    public partial class SQLDatabase : DPIBase
    {
        #region Properties
        /// <summary>
        /// Filled by InitializaDatabsetable; each entry pairs a column's old name and type with its
        /// new name and type.
        /// </summary>
        List<DatabaseColumnModification> _listColumnModifications = new List<DatabaseColumnModification>();
        /// <summary>
        /// Keyed by table name, each value lists column names; only TagStatusMonitorParams has an
        /// entry, with four columns.
        /// </summary>
        Dictionary<string, List<string>> dicDeletedColumnsInNewDesign = new Dictionary<string, List<string>>(){
            {"TagStatusMonitorParams", new List<string>() { 
                "MaximumHydraulicCircuitPressure",
                 "MaximumSelfCalibrationPressure",
                 "EnableLostCOM1",
                 "EnableLostCOM2",
            }}};
        /// <summary>
        /// Set in Initialize from the configuration file of the running executable.
        /// </summary>
        Configuration Configuration { get; set; }

        public object[] NewRowValues { get; set; }

        public string ConnectionString { get; set; }

        public SqlCeConnection SqlCeConnection { get; set; }

        public IEventAggregator EventAggregator { get; set; }

        public SqlConnection SqlServerConnection { get; set; }

        public DatabaseConnectionType DatabaseConnectionType { get; set; }

        /// <summary>
        /// Starts true and is cleared only when the connection test in Initialize throws, so it
        /// also stays true in Compact mode.
        /// </summary>
        public bool _IsSQLServerAvailable = true;
        public bool IsSQLServerAvailable
        {
            get
            {
                return _IsSQLServerAvailable;
            }
            set
            {
                _IsSQLServerAvailable = value;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Initialize runs last, so the connection type and availability are settled before any
        /// query method can be called.
        /// </summary>
        public SQLDatabase(IDPIContainer unityContainer, IEventAggregator eventAggregator, IResourceProvider resourceProvider)
            : base(unityContainer, resourceProvider)
        {
            this.UnityContainer = unityContainer;
            this.EventAggregator = eventAggregator;
            this.ResourceProvider = resourceProvider;
            Initialize();
        }

        private void Initialize()
        {
            Configuration = ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
            // If either key is missing, the Compact path is taken. If both keys exist but the flag
            // is not "TRUE", compared case-insensitively through ToUpper, DatabaseConnectionType
            // keeps its enum default.
            if (Configuration.AppSettings.Settings["IsSQLServerConnected"] != null && Configuration.AppSettings.Settings["ConnectionString"] != null)
            {
                if (Configuration.AppSettings.Settings["IsSQLServerConnected"].Value.ToUpper() == "TRUE")
                {
                    DatabaseConnectionType = DatabaseConnectionType.SQLServerConncetion;
                    ConnectionString = Configuration.AppSettings.Settings["ConnectionString"].Value;
                    try
                    {
                        //Open and Close the SQL connection to check availabilty of SQL Server
                        SqlServerConnection = new SqlConnection(ConnectionString);
                        // Opening and closing at once only tests that the server is reachable;
                        // later queries open their own connections.
                        SqlServerConnection.Open();
                        SqlServerConnection.Close();
                    }
                    catch (SqlException exc)
                    {
                        // The exception is logged and not rethrown, so construction still succeeds
                        // with the connection set to null and the flag set to false.
                        Log.ErrorException("SQLDatabase::Initialize(): ", exc);
                        _IsSQLServerAvailable = false;
                        SqlServerConnection = null;
                    }
                    catch (Exception exc)
                    {
                        Log.ErrorException("SQLDatabase::Initialize(): ", exc);
                        _IsSQLServerAvailable = false;
                        SqlServerConnection = null;
                    }
                }
            }
            else
            {
                DatabaseConnectionType = DatabaseConnectionType.SQLCeConnection;
            }
        }
        #endregion
        
        #region Modify Database       
        /// <summary>
        /// Initializa Database table structure for compatibility between SQLServer and SQL Compact DB
        /// </summary>
        public void InitializaDatabsetable()
        {
            //TagConfigurationParams
            _listColumnModifications.Add(new DatabaseColumnModification(new SingleDBFeildInformation("TagConfigurationParams", "CloseSpeedControlONTime", "tinyint"),
                 new SingleDBFeildInformation("TagConfigurationParams", "CloseSpeedControl_ONTime", "real")));
            // Each call appends entries, so calling this method twice lists every change twice.
            // These four entries change tinyint to real and insert an underscore before the ON or
            // OFF part of the name.
            _listColumnModifications.Add(new DatabaseColumnModification(new SingleDBFeildInformation("TagConfigurationParams", "OpenSpeedControlONTime", "tinyint"),
                 new SingleDBFeildInformation("TagConfigurationParams", "OpenSpeedControl_ONTime", "real")));
            _listColumnModifications.Add(new DatabaseColumnModification(new SingleDBFeildInformation("TagConfigurationParams", "AntiWaterHammerONTime", "tinyint"),
                 new SingleDBFeildInformation("TagConfigurationParams", "AntiWaterHammer_ONTime", "real")));
            _listColumnModifications.Add(new DatabaseColumnModification(new SingleDBFeildInformation("TagConfigurationParams", "AntiWaterHammerSpeedControlOFFTime", "tinyint"),
                 new SingleDBFeildInformation("TagConfigurationParams", "AntiWaterHammerSpeedControl_OFFTime", "real")));

            //TagStatusMonitorParams
            _listColumnModifications.Add(new DatabaseColumnModification(new SingleDBFeildInformation("TagStatusMonitorParams", "AuxAnalogInput", "int"),
                 new SingleDBFeildInformation("TagStatusMonitorParams", "AuxAnalogInput", "real")));
            // Unlike the entries above, the two TagStatusMonitorParams entries keep the column
            // name and change only the type, from int to real.
            _listColumnModifications.Add(new DatabaseColumnModification(new SingleDBFeildInformation("TagStatusMonitorParams", "AuxAnalogInputmA", "int"),
                 new SingleDBFeildInformation("TagStatusMonitorParams", "AuxAnalogInputmA", "real")));
        }

        #endregion
        #region Overridden Functions
        /// <summary>
        /// Selects the rows where columnName equals value, overwrites every field of the first one
        /// with itemArray, and writes it back through the adapter using the commands generated by
        /// the builder. The value is sent as a parameter, but the table name, column name and
        /// condition are placed directly into the SQL text.
        /// </summary>
        public void UpdateRow(string tableName, string columnName, string value, object[] itemArray, string condition = "")
        {
            DataRow requiredRow = null;
            string query = string.Empty;
            DataSet dataSet = new DataSet();

            if (String.IsNullOrEmpty(condition))
            {
                query = string.Format("SELECT * FROM {0} WHERE {1}= @Value", tableName, columnName);
            }
            else
            {
                // The condition is appended after AND exactly as given. For example, "Active = 1"
                // gives "... WHERE Tag= @Value and Active = 1".
                query = string.Format("SELECT * FROM {0} WHERE {1}= @Value and {2}", tableName, columnName, condition);
            }

            using (dynamic command = GetCommand(query))
            {
                // The value is bound as a string, so the database converts it to the column's type
                // when it compares.
                command.Parameters.AddWithValue("@Value", value);

                using (dynamic adapter = GetAdapter(command))
                using (dynamic builder = GetCommandBuilder(adapter))
                {
                    OpenConnection();
                    adapter.Fill(dataSet);

                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        // A database null comes back from a DataRow as DBNull.Value, not null, so
                        // this test picks the first returned row.
                        if (row[columnName] != null)
                        {
                            requiredRow = row;
                            break;
                        }
                    }

                    // If no row matches, nothing is written and the method returns quietly.
                    if (requiredRow != null)
                    {
                        // itemArray must follow the column order and count of SELECT * on the
                        // table, because it replaces the whole row.
                        requiredRow.ItemArray = itemArray;
                        adapter.Update(dataSet.Tables[0]);
                    }
                    CloseConnection();
                }
            }
        }

        /// <summary>
        /// Loads every row of the table just to get its schema. The returned row is detached, and
        /// the caller must add it to a table before it can be saved.
        /// </summary>
        public DataRow EmptyRow(string tableName)
        {
            DataSet dataSet = new DataSet();
            DataTable dataTable = new DataTable();

            string query = String.Format("SELECT * FROM {0}", tableName);
            using (var adapter = GetAdapter(query))
            using (var builder = GetCommandBuilder(adapter))
            {
                OpenConnection();
                adapter.Fill(dataSet);

                dataTable = dataSet.Tables[0];
                CloseConnection();
                return dataTable.NewRow();
            }
        }

        /// <summary>
        /// Answers whether the table has the column by loading the full table and checking its
        /// columns. DataColumnCollection.Contains ignores case, so "tag" also matches "Tag".
        /// </summary>
        public bool GetColumn(string tableName, string columnName)
        {
            DataSet dataSet = new DataSet();
            DataTable dataTable = new DataTable();

            string query = String.Format("SELECT * FROM {0}", tableName);
            using (dynamic adapter = GetAdapter(query))
            using (dynamic builder = GetCommandBuilder(adapter))
            {
                OpenConnection();
                adapter.Fill(dataSet);

                dataTable = dataSet.Tables[0];
                CloseConnection();

                DataColumnCollection columns = dataTable.Columns;
                if (columns != null)
                {
                    if (columns.Contains(columnName))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true when at least one TAG row has this exact tag name. For example, a count of
        /// 0 gives false, and a count of 2 gives true.
        /// </summary>
        public bool CheckDuplicateTag(string tagNameToCheck)
        { 
            bool result = false;
            int tagCount;
            string query = "SELECT COUNT(*) FROM TAG WHERE TAG = @Tag";
            using (dynamic command = GetCommand(query))
            {
                command.Parameters.AddWithValue("@Tag", tagNameToCheck);
                OpenConnection();
                // ExecuteScalar returns an object; through dynamic it is converted to int at
                // runtime when it is assigned to tagCount.
                tagCount = command.ExecuteScalar();
                CloseConnection();

                if (tagCount == 0)
                    return result;
                else
                    return result = true;
            }

        }


        /// <summary>
        /// Returns the first table of a freshly filled DataSet, holding all rows; changes made to
        /// it are not saved by this method.
        /// </summary>
        public DataTable GetDataTable(string tableName)
        {
            DataSet dataSet = new DataSet();
            DataTable dataTable = new DataTable();

            string query = String.Format("SELECT * FROM {0}", tableName);
            using (dynamic adapter = GetAdapter(query))
            using (dynamic builder = GetCommandBuilder(adapter))
            {
                OpenConnection();
                adapter.Fill(dataSet);
                CloseConnection();

                return dataSet.Tables[0];
            }
        }

        #endregion

    }
}
