/*
 * Sets up the application's database, either a SQL Server Compact file or a SQL Server catalog
 * named "dlink", and reads column values back out of it. Both setup paths build their tables from
 * the same embedded scripts, split into batches on "GO", with the constraint script run only on
 * request. CreateSqlCeConnection creates the .sdf file, or opens it and rebuilds it if opening
 * fails, then ensures the schema and upgrades it. CreateNewSqlServerDatabase first connects with
 * the catalog blanked to issue the create statement, then runs the scripts against "dlink". The
 * methods share the ConnectionString, SqlCeConnection, SqlServerConnection and
 * DatabaseConnectionType members, and the read helpers go through GetAdapter, OpenConnection and
 * CloseConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using SOLRELIO;
using SOLRELIO.Application;
using SOLRELIO.Core;
using SOLRELIO.MessageBox;

namespace PRINENOR.Database
{
    public partial class SQLDatabase : DPIBase
    {
        #region Public Methods

        /// <summary>
        /// CreateSqlCeConnection
        /// </summary>
        public void CreateSqlCeConnection(bool isConstraintRequired)
        {
            // SqlCeException is caught apart from other errors so it can be logged with the
            // provider-mismatch text. Every error ends in a log entry and nothing is rethrown, so
            // callers cannot tell whether setup succeeded.
            try
            {
                DatabaseConnectionType = DatabaseConnectionType.SQLCeConnection;

                //Get the data source path
                var fileLocation = App.GetAbsoultePath("dlink.sdf");
                // For example, a resolved path of C:\app\dlink.sdf gives "Data
                // Source=C:\app\dlink.sdf". The engine, the connection and the later read helpers
                // all reuse this string.
                ConnectionString = "Data Source=" + fileLocation;

                //Check if File Already Exists
                if (!File.Exists(fileLocation))
                {
                    // Only the engine and the command are disposed by the using blocks; the
                    // connection stored in SqlCeConnection stays open after the block.
                    using (var engine = new SqlCeEngine(ConnectionString))
                    {
                        //Create SQLCE DB if file is not exists
                        engine.CreateDatabase();
                        SqlCeConnection = new SqlCeConnection(ConnectionString);
                        using (var cmd = new SqlCeCommand())
                        {
                            cmd.Connection = SqlCeConnection;
                            SqlCeConnection.Open();
                            // GetCommandsfromScript can return pieces that hold only whitespace
                            // between batches. Trimming and skipping empty pieces keeps them from
                            // being executed as commands.
                            foreach (var command in GetCommandsfromScript("VA.Database.SQLCEScript.sqlce"))
                            {
                                string c = command.Trim();
                                if (!string.IsNullOrEmpty(c))
                                {
                                    cmd.CommandText = c;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            // The constraint script always runs after every schema batch, on the
                            // same open connection and command.
                            if (isConstraintRequired)
                            {
                                foreach (var command in GetCommandsfromScript("VA.Database.ConstraintScript.sqlce"))
                                {
                                    string c = command.Trim();
                                    if (!string.IsNullOrEmpty(c))
                                    {
                                        cmd.CommandText = c;
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Any failure to open the existing file is treated as a corrupt or unknown
                    // database, whatever the cause.
                    try
                    {
                        SqlCeConnection = new SqlCeConnection(ConnectionString);
                        SqlCeConnection.Open();
                    }
                    catch
                    {
                        Log.Error("CreateSqlCeConnection:Corrupted or UnKnown SQLCE Database File Found");
                        // Keep a copy of the existing file before it is rebuilt. If the copy
                        // fails, the file is left untouched.
                        File.Copy(fileLocation, fileLocation + ".bak", true);
                        // The recursive call always passes true, so the rebuilt file gets the
                        // constraint script whatever the caller asked for. Once it returns, this
                        // call goes on to the table check, upgrade and save below, so those run
                        // after the rebuild as well.
                        File.Delete(fileLocation);
                        CreateSqlCeConnection(true);
                    }
                    // Introucded when new schema changes done with duplicate DB build script was causing failure on checkin
                    if (!CheckTableExist("Tag"))
                    {
                        // The Tag table serves as the marker. When selecting from it fails, the
                        // full schema is reapplied to the existing file using the caller's
                        // constraint flag.
                        ExecuteSchema(isConstraintRequired);
                    }
                    // The upgrade runs only on the existing-file path; a freshly created file gets
                    // only the scripts.
                    UpgradeDBtoNewSchema(true);
                }
                // This is reached only if no exception was raised above, so a failed setup saves
                // no configuration.
                SaveConfiguration();
            }
            catch (SqlCeException ex)
            {
                Log.Error(
                    "Possible file version mismatch detected between ADO.NET Provider and native binaries of SQL Server Compact which could result in an incorrect functionality. This could be due to the presence of multiple instances of SQL Server Compact of different versions or due to wrong binaries with same name as SQL Server Compact binaries. Please install SQL Server Compact binaries of matching version.\n Exception: " +
                    ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Run SQL CE Schema and Constraint script if no exceptions are raised
        /// </summary>
        /// <param name="isConstraintRequired"></param>
        private void ExecuteSchema(bool isConstraintRequired)
        {
            // Repeats the create-branch script sequence against a file that already exists,
            // replacing SqlCeConnection with a new open connection. No transaction is used, so if
            // one batch fails, the batches before it stay applied and the rest are skipped after
            // the error is logged.
            try
            {
                using (var engine = new SqlCeEngine(ConnectionString))
                {
                    SqlCeConnection = new SqlCeConnection(ConnectionString);
                    using (var cmd = new SqlCeCommand())
                    {
                        cmd.Connection = SqlCeConnection;
                        SqlCeConnection.Open();
                        foreach (var command in GetCommandsfromScript("VA.Database.SQLCEScript.sqlce"))
                        {
                            string c = command.Trim();
                            if (!string.IsNullOrEmpty(c))
                            {
                                cmd.CommandText = c;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        if (isConstraintRequired)
                        {
                            foreach (var command in GetCommandsfromScript("VA.Database.ConstraintScript.sqlce"))
                            {
                                string c = command.Trim();
                                if (!string.IsNullOrEmpty(c))
                                {
                                    cmd.CommandText = c;
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlCeException exSQLCe)
            {
                Log.Error(
                    "Possible file version mismatch detected between ADO.NET Provider and native binaries of SQL Server Compact which could result in an incorrect functionality. This could be due to the presence of multiple instances of SQL Server Compact of different versions or due to wrong binaries with same name as SQL Server Compact binaries. Please install SQL Server Compact binaries of matching version.\n Exception: " +
                    exSQLCe.Message);
            }
            catch (Exception exCommon)
            {
                Log.Error(exCommon.Message);
            }
        }

        /// <summary>
        /// Probes for a table by filling a DataSet with every row of SELECT * on it. Any exception,
        /// such as a missing table or a failed connection, returns false, so false does not tell
        /// those cases apart.
        /// </summary>
        public bool CheckTableExist(string tableName)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            string query = string.Format("SELECT * FROM {0}", tableName);
            try
            {
                using (dynamic adapter = GetAdapter(query))
                {
                    using (dynamic objCb = GetCommandBuilder(adapter))
                    {
                        OpenConnection();
                        adapter.Fill(ds);
                        CloseConnection();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get Commands from resource script
        /// </summary>
        /// <param name="scriptFile">Resource path to the script file</param>
        /// <returns>String Array of commands</returns>
        public string[] GetCommandsfromScript(string scriptFile)
        {
            // The name is the manifest resource name, such as "VA.Database.SQLCEScript.sqlce",
            // looked up in this assembly.
            string script;
            using (StreamReader reader = new StreamReader(
                    Assembly.GetExecutingAssembly().GetManifestResourceStream(scriptFile)))
            {
                //get the query
                script = reader.ReadToEnd();
            }
            //convert them into array
            string[] commands = script.Split(
                     new[] { "GO" }, System.StringSplitOptions.RemoveEmptyEntries);

            return commands;
        }

        /// <summary>
        /// SQL Server Database Creation with provided connection strings, sql server default directory
        /// </summary>
        /// <returns></returns>
        public bool CreateNewSqlServerDatabase(bool isConstraintRequired)
        {
            // Returns true only if the create statement and every script batch succeed. Any
            // exception is logged and returns false, with part of the schema possibly already
            // applied.
            try
            {
                // Blanking the catalog lets the login succeed before "dlink" exists. The create
                // query comes from a resource string with "dlink" formatted into it and is run
                // from master.
                var sqlConnection = new SqlConnection(ConnectionStringWithEmptyCatalogue());
                using (var cmd =
                    new SqlCommand(string.Format(ResourceProvider.GetString("res_CreateDBQuery"), "dlink"), sqlConnection))
                {
                    sqlConnection.Open();
                    sqlConnection.ChangeDatabase("master");
                    cmd.ExecuteNonQuery();
                    sqlConnection.Close();
                }
                SqlServerConnection = new SqlConnection(ConnectionString);
                using (var cmd = new SqlCommand())
                {
                    cmd.Connection = SqlServerConnection;
                    System.Threading.Thread.Sleep(5000);
                    SqlServerConnection.Open();
                    // Switching to "dlink" makes the scripts run in the new database whatever
                    // Initial Catalog the connection string names.
                    SqlServerConnection.ChangeDatabase("dlink");
                    foreach (var command in GetCommandsfromScript("VA.Database.SQLCEScript.sqlce"))
                    {
                        string c = command.Trim();
                        if (!string.IsNullOrEmpty(c))
                        {
                            cmd.CommandText = c;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    if (isConstraintRequired)
                    {
                        foreach (var command in GetCommandsfromScript("VA.Database.ConstraintScript.sqlce"))
                        {
                            string c = command.Trim();
                            if (!string.IsNullOrEmpty(c))
                            {
                                cmd.CommandText = c;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                SqlServerConnection.Close();
                return true;
            }
            catch (Exception ex)
            {
                Log.ErrorException("SQLDatabase::CreateNewSqlServerDatabase(): ", ex);
                return false;
            }
        }

        private string ConnectionStringWithEmptyCatalogue()
        {
            // Rebuilds the stored connection string with its catalog blanked. For example, "Data
            // Source=srv;Initial Catalog=dlink;Integrated Security=True" becomes "Data
            // Source=srv;Initial Catalog= ;Integrated Security=True".
            var nConnectionString = string.Empty;
            var arrayOfConnectionStringParameters = ConnectionString.Split(new[] { ';' });
            foreach (var parameter in arrayOfConnectionStringParameters)
            {
                // The match is case-sensitive and needs "=" directly after the key, so a
                // "Database=dlink" entry passes through unchanged.
                if (parameter.Contains("Initial Catalog="))
                {
                    nConnectionString += "Initial Catalog= ;";
                }
                else
                {
                    nConnectionString += parameter + ";";
                }
            }

            // A trailing ';' in the input splits off an empty last piece, which adds an extra ';'.
            // TrimEnd strips all trailing semicolons, so the result ends cleanly.
            return nConnectionString.TrimEnd(';');
        }

        public void CreateSqlServerConnection()
        {
            // Only records the connection type and saves it; no connection is opened and no
            // database is created here.
            DatabaseConnectionType = DatabaseConnectionType.SQLServerConncetion;
            SaveConfiguration();
        }
        public bool CheckDatabaseExistance(string dbName="dlink")
        {
            try
            {
                // The database exists when master's sysdatabases returns any row for the name.
                // Connection failures are logged and also return false, the same as a missing
                // database.
                bool result = false;
                var sqlConnection = new SqlConnection(ConnectionStringWithEmptyCatalogue());
                using (var cmd =
                    new SqlCommand(
                        "SELECT DBID FROM master.dbo.sysdatabases where name = @name",
                        sqlConnection))
                {
                    // A null name is sent as DBNull. "name = NULL" matches no row, so the result
                    // is false.
                    cmd.Parameters.AddWithValue("@name", (object)dbName ?? DBNull.Value);
                    sqlConnection.Open();
                    using (var sqlReader = cmd.ExecuteReader())
                    {
                        result = sqlReader.HasRows;
                        sqlReader.Close();
                    }
                    sqlConnection.Close();
                }
                sqlConnection = null;
                return result;
            }
            catch (Exception ex)
            {
                Log.ErrorException("SQLDatabase::CheckDatabaseExistance(): ", ex);
                return false;
            }
        }

        /// <summary>
        /// Read the column based on the table name and column name
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public List<string> ReadSingleColumnValues(string tableName, string columnName)
        {
            // The table and column names are formatted straight into the query text. Unlike
            // CheckTableExist, errors here are not caught and reach the caller.
            List<string> values = new List<string>();
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            string query = string.Format("SELECT {0} FROM {1}", columnName, tableName);
            using (dynamic adapter = GetAdapter(query))
            {
                using (dynamic objCb = GetCommandBuilder(adapter))
                {
                    OpenConnection();
                    adapter.Fill(ds);
                    CloseConnection();
                    // Fill puts the result in the DataSet's first table. A database NULL arrives
                    // as DBNull.Value, which passes the null check and is added as an empty
                    // string.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if (dr[columnName] != null)
                        {
                            values.Add(dr[columnName].ToString());
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Read the column based on the condition column name and value
        /// </summary>
        /// <param name="tableName">Table Name</param>
        /// <param name="columnName">Column Name which should be read</param>
        /// <param name="conditionColumn">Condition column name</param>
        /// <param name="columnValue">Value of the condition column</param>
        /// <returns>Column values specified</returns>
        public List<string> ReadColumnbyValue(string tableName, string columnName, string conditionColumn, string columnValue)
        {
            List<string> values = new List<string>();
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            //Note: Parameters is not allowed in this case as we are reading the value, hence instead of passing as parameter, it is passed with query
            string query = string.Format("SELECT {0} FROM {1} where {2} = @Value", columnName, tableName, conditionColumn);
            // Only the names are formatted into the text; the compared value goes in as @Value.
            // For example, ("Tag", "Name", "Id", "5") runs "SELECT Name FROM Tag where Id =
            // @Value" with @Value set to "5".
            using (dynamic command = GetCommand(query))
            {
                command.Parameters.AddWithValue("@Value", columnValue);
                using (dynamic adapter = GetAdapter(command))
                {
                    using (dynamic objCb = GetCommandBuilder(adapter))
                    {
                        OpenConnection();
                        adapter.Fill(ds);
                        CloseConnection();
                        // Rows are read in the order the provider returns them, with the same
                        // handling of database NULLs as ReadSingleColumnValues.
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            if (dr[columnName] != null)
                            {
                                values.Add(dr[columnName].ToString());
                            }
                        }

                    }
                }

            }
            return values;
        }

        #endregion Public Methods
    }
}
