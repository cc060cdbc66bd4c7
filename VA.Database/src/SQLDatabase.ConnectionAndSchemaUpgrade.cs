/*
 * Reads and writes the application's database through either a SQL Server Compact connection or a
 * SQL Server connection, chosen by DatabaseConnectionType, and upgrades an older database schema
 * to the running assembly's version. GetCommand and GetParameter return the matching provider
 * objects as dynamic, so callers can use either provider through the same calls. OpenConnection
 * and CloseConnection act only on the SQL Server connection and bracket each write.
 * UpgradeDBtoNewSchema compares the version stored in DBVer with the assembly version. It runs
 * embedded ALTER and CREATE scripts, adds missing columns, then drops or migrates columns
 * depending on the old version, and finally stores the new version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using SOLRELIO;
using SOLRELIO.Core;
using SOLRELIO.MessageBox;
using Microsoft.Practices.Composite.Logging;
using System.Data.SqlServerCe;
using System.Data;
using System.Data.SqlClient;


namespace PRINENOR.Database
{
    public partial class SQLDatabase : DPIBase
    {
        #region Public methods
        /// <summary>
        /// Get SQL Command
        /// </summary>
        /// <returns>SQL Command</returns>

        private dynamic GetCommand()
        {
            // The result is dynamic, so members such as Parameters.AddWithValue and
            // ExecuteNonQuery bind at run time to whichever command type was built.
            return DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection) ? new SqlCeCommand { Connection = SqlCeConnection } : new SqlCommand { Connection = SqlServerConnection };
        }

        /// <summary>
        /// Close SQL Connection
        /// </summary>

        public void CloseConnection()
        {
            // For SQL Server Compact this method does nothing.
            if (DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection))
                return;

            // Closing only when Open lets this be called after a failed or skipped open.
            if (SqlServerConnection.State == ConnectionState.Open)
            {
                SqlServerConnection.Close();
            }
        }

        /// <summary>
        /// Open DB Connection
        /// </summary>

        public void OpenConnection()
        {
            // Only the SQL Server connection is opened here; for SQL Server Compact the method
            // returns at once.
            if (DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection))
                return; 

            if (SqlServerConnection.State != ConnectionState.Open)
            {
                // A failed open is not returned to the caller: it is logged, a stop message is
                // shown, and the process exits with code 1.
                try
                {
                    SqlServerConnection.Open();
                }
                catch (Exception e)
                {
                    Log.Info(string.Format("Could not open the SQL connection: {0}", e));
                    SOLRELIOMessageBox.Show(ResourceProvider, ResourceProvider.GetString("res_DatabaseConnectionClosed"), ResourceProvider.GetString("res_ApplicationTitle"), SOLRELIOMessageBoxIcon.StopIcon);
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// Get SQL Server db parameter
        /// </summary>
        /// <param name="ParameterName"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private dynamic GetParameter(string ParameterName, SqlDbType type)
        {
            // The "@" prefix is added here, so callers pass the bare column name, e.g.
            // "CustomIconNumber" becomes "@CustomIconNumber".
            return DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection) ? new SqlCeParameter("@" + ParameterName, type) : new SqlParameter("@" + ParameterName, type);
        }

        /// <summary>
        /// Get Group name
        /// </summary>
        /// <param name="subGroupName"></param>
        /// <returns></returns>
        public string GetGroupName(string subGroupName)
        {
            // Resolves a subgroup label to its group label in two lookups, SubGroup to GroupNum
            // and then TagGroup to GroupLabel. It returns an empty string when a row is missing,
            // when GetColumn returns false, or when a value is DBNull.
            var groupName = string.Empty;
            var row = GetRow("SubGroup", "SubgroupLabel", subGroupName);
            if (row == null) return groupName;

            if (!GetColumn("SubGroup", "GroupNum")) return groupName;

            if (row["GroupNum"] == DBNull.Value) return groupName;

            var groupNum = row["GroupNum"].ToString();
            var gpRow = GetRow("TagGroup", "GroupNum", groupNum);
            if (gpRow == null) return groupName;

            if (!GetColumn("TagGroup", "GroupLabel")) return groupName;

            if (gpRow["GroupLabel"] == DBNull.Value) return groupName;

            groupName = gpRow["GroupLabel"].ToString();

            return groupName;
        }

        /// <summary>
        /// Gets DataTable based on query
        /// </summary>
        /// <param name="query">query</param>
        /// <returns>datatable</returns>
        public DataTable GetDataTablebyQuery(string query)
        {
            // Only the first result table is returned, so the query should produce one result set.
            var dataSet = new DataSet();
            using (var sqlDataAdapter = GetAdapter(query))
            using (var sqlCommandBuilder = GetCommandBuilder(sqlDataAdapter))
            {
                sqlDataAdapter.Fill(dataSet);
                return dataSet.Tables[0];
            }
        }

        /// <summary>
        /// Update the Complete row by Condition
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="values"></param>
        /// <param name="whereConditionColumn"></param>
        /// <param name="value"></param>
        public void UpdateCompleteRowbyCondition(string tableName, List<object> values, string whereConditionColumn, object value)
        {
            // Builds one UPDATE that sets every column of the table from a parameter of the same
            // name, e.g. columns A, B, C give "UPDATE T SET A = @A, B = @B, C = @C  WHERE key =
            // @value".
            var sb = new StringBuilder();
            var tblCustomIcon = GetDataTable(tableName);
            if (tblCustomIcon == null) return;

            sb.Append(string.Format("UPDATE {0} SET ", tableName));

            var count = 0;
            foreach (DataColumn col in tblCustomIcon.Columns)
            {
                count++;
                // For the Tag table, TagKey is left out of the SET list, but it still advances
                // count, which decides where the trailing comma is dropped.
                if (tableName.Equals("Tag") && col.ColumnName.Equals("TagKey"))
                    continue;
                var updateText = string.Empty;
                updateText = string.Format((count == tblCustomIcon.Columns.Count) ? "{0} = @{1} " : "{0} = @{1}, ", col.ColumnName, col.ColumnName);
                sb.Append(updateText);
            }

            sb.Append(string.Format(" WHERE {0} = @value", whereConditionColumn));

            var sqlString = sb.ToString();
            using (var sqlCommand = GetCommand(sqlString))
            {
                // values is read by column position, so it must hold one entry per column in table
                // order. For Tag, the TagKey slot is skipped but still uses up its index.
                count = 0;
                foreach (DataColumn col in tblCustomIcon.Columns)
                {
                    if (tableName.Equals("Tag") && col.ColumnName.Equals("TagKey"))
                    {
                        count++;
                        continue;
                    }
                    // An empty CustomIconNumber is sent as a typed Image parameter holding DBNull
                    // instead of an empty string.
                    if (col.ColumnName.Equals("CustomIconNumber") && string.IsNullOrEmpty(values[count].ToString()))
                    {
                        var sqlParameter = GetParameter(col.ColumnName, SqlDbType.Image);
                        sqlParameter.Value = DBNull.Value;
                        sqlCommand.Parameters.Add(sqlParameter);
                    }
                    else
                    {
                        // Every other value is sent as the text from ToString().
                        sqlCommand.Parameters.AddWithValue("@" + col.ColumnName, values[count].ToString());
                    }
                    count++;
                }
                // The WHERE value is passed as given, without conversion to text.
                sqlCommand.Parameters.AddWithValue("@value", value);
                OpenConnection();
                sqlCommand.ExecuteNonQuery();
                CloseConnection();
            }
        }
        #endregion

        #region Database Upgradation
        /// <summary>
        /// Upgrade database by Executing scripts
        /// </summary>
        /// <param name="isDefaultValueRequired"></param>
        public void UpgradeDBtoNewSchema(bool isDefaultValueRequired = true)
        {
            try
            {
                // With no DBVer row, or an empty first cell, no upgrade is tried.
                var dBFileDataTable = GetDataTable("DBVer");

                if (dBFileDataTable.Rows.Count == 0 ||
                    string.IsNullOrEmpty(Convert.ToString(dBFileDataTable.Rows[0][0])))
                {
                    return;
                }

                // The stored version is built from the first three cells of the first DBVer row.
                // The app version uses Major, Minor and Build of the executing assembly, e.g. a
                // database at 2.2.5 with an assembly at 2.3.0 goes on to upgrade.
                var dbVersion = new Version(Convert.ToInt32(dBFileDataTable.Rows[0][0].ToString()), Convert.ToInt32(dBFileDataTable.Rows[0][1].ToString()), Convert.ToInt32(dBFileDataTable.Rows[0][2].ToString()));
                var applicationVersion = new Version(Assembly.GetExecutingAssembly().GetName().Version.Major, Assembly.GetExecutingAssembly().GetName().Version.Minor, Assembly.GetExecutingAssembly().GetName().Version.Build);

                if (dBFileDataTable == null || dBFileDataTable.Rows.Count <= 0 || dbVersion >= applicationVersion)
                    return;

                Log.Info("DataBase Upgradation started from version - " + dbVersion + " to version - " +applicationVersion);

                // This snapshot of existing non-view tables is taken once, before any table is
                // created. Later steps use it to decide which tables are new and which need column
                // checks.
                var datatTable = GetDataTablebyQuery("select table_name from information_schema.tables where TABLE_TYPE <> 'VIEW'");

                var sqlCreateTables = new string[] { };

                var sqlAlterTables = new string[] { };

                var sqlDefaultValue = @"TagGroup,TagCustomIcon,Tag,UserManagement,SecurityGroups,TagConfigurationParams,TagIOParams,TagStatusConfigParams,TagSMTrendParams,TagStatusMonitorParams,TagAlarmLogsParams,TagWarningLogsParams,TagProfile,SchedulerTask,SchedulerHistory,Notes,Description,SubGroup,DBVer,TagConfigurationParams,TagIOParams,TagStatusConfigParams,TagSMTrendParams,TagStatusMonitorParams,TagAlarmLogsParams,TagWarningLogsParams,TagProfile,TagDiagnosticsTrendParams,Notes,Description,TagIOParams,TagStatusConfigParams,TagSMTrendParams,TagStatusMonitorParams,TagAlarmLogsParams,TagWarningLogsParams,TagProfile";

                if (sqlCreateTables == null || sqlCreateTables.Length == 0)
                {
                    // Both scripts are embedded resources split into single commands; create
                    // statements and their INSERT defaults come from the first, ALTER statements
                    // from the second.
                    sqlCreateTables = GetCommandsfromScript("VA.Database.SQLCEScript.sqlce");
                    sqlAlterTables = GetCommandsfromScript("VA.Database.ConstraintScript.sqlce");
                }

                #region Create Missing Tables with Pre Existing Records and/or Update the Table with new columns
                // Names repeat in this list, so a table's ALTER commands can run more than once.
                // Each failure is only logged and the loop carries on.
                var all_DefaultTables = sqlDefaultValue.Split(',');
                foreach (var tableToBeProcessed in all_DefaultTables)
                {
                    var currentTable = tableToBeProcessed;

                    #region Create Missing Tables and ADD New Columns 

                    try
                    {
                        #region Add New Columns
                        // The pattern matches any command that has the name somewhere after "Alter
                        // TABLE", so a short name such as Tag also matches commands for TagGroup
                        // or TagProfile.
                        var alter_commands = sqlAlterTables.Where(s => Regex.IsMatch(s, "Alter TABLE.*" + currentTable, RegexOptions.IgnoreCase));
                        foreach (var command in alter_commands)
                        {
                            ExecuteQuery(command);
                            Log.Info("ALTER Table: " + currentTable);
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        Log.Error("ALTER Table: " + currentTable + "Error Message: " + ex.Message);
                    }

                    try
                    {
                        #region Create Table & Insert Values
                        // If Whole Table is New
                        if (!datatTable.Select().Any(rows => rows[0].ToString() == currentTable))
                        {
                            // A table missing from the snapshot is created from the first CREATE
                            // TABLE statement that matches its name.
                            var create_missingTables = sqlCreateTables.Where(s => Regex.IsMatch(s, "CREATE TABLE.*" + currentTable, RegexOptions.IgnoreCase)).FirstOrDefault();
                            ExecuteQuery(create_missingTables);
                            Log.Info("Added New Table: " + currentTable);


                            // Default rows are inserted only for tables created in this run, using
                            // the first matching INSERT INTO statement.
                            if (isDefaultValueRequired)
                            {
                                var sql_defaultValue = sqlCreateTables.Where(s => Regex.IsMatch(s, "INSERT INTO.*" + currentTable, RegexOptions.IgnoreCase)).FirstOrDefault();
                                ExecuteQuery(sql_defaultValue);
                                Log.Info("INSERT INTO Table: " + currentTable);
                            }

                        }
                        #endregion
                    }
                    catch (Exception exception)
                    {
                        Log.ErrorException("Error while CREATE / ALTER/ INSERT INTO TABLE: " + currentTable, exception);
                    }
                    #endregion
                }
                #endregion

                #region Add Missing Columns
                // For each table already present, the expected column count is read from its
                // CREATE statement and compared with INFORMATION_SCHEMA.
                foreach (DataRow row in datatTable.Rows)
                {
                    var table = row[0].ToString();
                    //Check if any column is missing

                    var command = sqlCreateTables.Where(s => Regex.IsMatch(s, "CREATE TABLE.*" + table, RegexOptions.IgnoreCase)).FirstOrDefault();

                    if (!string.IsNullOrWhiteSpace(command))
                    {
                        // Strips line breaks, the "CREATE TABLE [name] ( " header and ");" so that
                        // only the column definitions remain.
                        command = string.Format(command.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("CREATE TABLE [" + table + "] ( ", string.Empty)
                            .Replace(");", string.Empty).Trim());

                        // Counts '[' characters as columns, e.g. "[Id] int, [Name] nvarchar(50)"
                        // splits into three pieces, giving 2.
                        var columnCount = command.Split('[').Count() - 1;

                        var actCount = GetDataTablebyQuery(string.Format("SELECT Count(*) FROM INFORMATION_SCHEMA.Columns where TABLE_NAME = '{0}'", table)).Rows[0][0].ToString();
                        var expCount = columnCount;

                        // Columns are compared one by one only when the counts differ. Each piece
                        // whose name is not present becomes an ALTER, e.g. "Name] nvarchar(50),"
                        // gives "Alter TABLE T Add [Name] nvarchar(50)".
                        if (Convert.ToInt32(actCount) != expCount)
                        {
                            var columns = GetDataTablebyQuery(string.Format("SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.Columns where TABLE_NAME = '{0}'", table));

                            var columnNames = command.Split('[');

                            foreach (var column in columnNames)
                            {
                                var col = column;
                                if (!string.IsNullOrWhiteSpace(col))
                                {
                                    // If Column is New
                                    if (!columns.Select().Any(rows => rows[0].ToString() == col.Split(']')[0]))
                                    {
                                        ExecuteQuery("Alter TABLE " + table + " Add [" + col.Trim().TrimEnd(','));
                                        Log.Info("Added New Column: " + col.Split(']')[0]);
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }

                // Exactly one of the next two calls does work: column drops for databases older
                // than 2.3, and column migrations for 2.3 or later. After them, DBVer is set to
                // the assembly's major, minor and build numbers.
                HandleDeletedColumnsOfEarlierRelease(dbVersion);

                HandleDatabaseModification(dbVersion);

                // Update Version
                ExecuteQuery(@"UPDATE DBVer SET MajorVer = " + applicationVersion.Major + " , MinorVer = " + applicationVersion.Minor + " , DBKey = " + applicationVersion.Build);

                Log.Info("DataBase Upgradation ended ");
            }
            catch (Exception e)
            {
                // Any exception that escapes the inner handlers ends the upgrade here. If it
                // happens before the DBVer update, the stored version stays as it was.
                Log.ErrorException("SqlDataBase :: UpgradeDBtoNewSchema ", e);
            }
        }

        /// <summary>
        /// Drops each column listed in dicDeletedColumnsInNewDesign, one statement per column, so a
        /// failed drop is logged and the next one still runs.
        /// </summary>
        private void HandleDeletedColumnsOfEarlierRelease(Version dbVersion)
        {
            // new Version("2.3") has no build part and compares below any 2.3.x, so 2.2.9 drops
            // columns and 2.3.0 does not.
            if (dbVersion.CompareTo(new Version("2.3")) < 0)
            {
                foreach (var tableColumn in dicDeletedColumnsInNewDesign)
                {
                    foreach (var columnName in tableColumn.Value)
                    {
                        try
                        {
                            ExecuteQuery("Alter TABLE " + tableColumn.Key + " Drop column [" + columnName + "]");
                            Log.Info("Dropped Column: " + columnName);
                        }
                        catch (Exception exception)
                        {
                            Log.ErrorException("Exception is raised while Dropping Column :: " + columnName, exception);
                        }
                    }
                }
            }
        }
        #endregion

         /// <summary>
         /// Applies each entry of _listColumnModifications, but only while its source column still
         /// exists, so entries whose column is already gone are skipped.
         /// </summary>
         private void HandleDatabaseModification(Version dbVersion)
        {
            // Runs for 2.3 and later, which is the reverse of the check in
            // HandleDeletedColumnsOfEarlierRelease.
            if (dbVersion.CompareTo(new Version("2.3")) >= 0)
            {
                // Initiate Data
                InitializaDatabsetable();

                // An entry with the same table and column but a different datatype becomes an
                // ALTER COLUMN. Any other entry copies the values from the source column into the
                // destination column within the source table.
                foreach (var singleEntry in _listColumnModifications)
                {
                    if (GetDataTablebyQuery(String.Format(@"SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.Columns where TABLE_NAME = '{0}'",
                                                          singleEntry.SourceColumn.Table)).Select().Any(rows => rows[0].ToString() == singleEntry.SourceColumn.Column))
                    {
                        try
                        {
                            // Only Data Type Change
                            if (singleEntry.SourceColumn.Table.Equals(singleEntry.DestinationColumn.Table)
                                && singleEntry.SourceColumn.Column.Equals(singleEntry.DestinationColumn.Column)
                                && !singleEntry.SourceColumn.Datatype.Equals(singleEntry.DestinationColumn.Datatype))
                            {
                                var createQuery = "ALTER TABLE [" + singleEntry.SourceColumn.Table + "] ALTER COLUMN " +
                                                  "[" + singleEntry.DestinationColumn.Column + "]" +
                                                  singleEntry.DestinationColumn.Datatype;
                                ExecuteQuery(createQuery);
                            }
                            else
                            {
                                // This UPDATE has no WHERE clause, so every row gets the copy; the
                                // destination column must already exist.
                                var insertQuery = "UPDATE [" + singleEntry.SourceColumn.Table + "] SET" +
                                                  " [" + singleEntry.DestinationColumn.Column + "] = " +
                                                  "[" + singleEntry.SourceColumn.Column + "];";
                                ExecuteQuery(insertQuery);
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failed change is logged under the destination column's name, and
                            // the other entries still run.
                            Log.ErrorException("Exception is raised while copying data for column :: " + singleEntry.DestinationColumn.Column, exception);
                        }
                    }
                }

            }
        }
    }
}
