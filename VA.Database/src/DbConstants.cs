/*
 * Collects the fixed strings and limits used by the database layer. These cover provider and file
 * names, SQL query text, a connection-string template filled by string formatting, date formats,
 * and comma-separated lists of table names.
 */
namespace PRINENOR.Database
{
    public static class DbConstants
    {
        public const string SQLCE = "SQLCE";
        public const string SQLSERVER = "SQL Server";
        public const string SQLCEsdfFileName = "dlink.sdf";
        public const string SQLServerDbFileName = "dlink.mdf";
        public const string DATASOURCE = "Data Source=";
        public const string ImageFilter = "Image Files (*.*)|*.*";
        /// <summary>
        /// The pattern is anchored at both ends around one character class repeated zero or more
        /// times. The whole input must consist of the listed characters, and an empty input also
        /// matches.
        /// </summary>
        public const string RegexTagName = "^[\\]a-zA-Z0-9\\@\\!\\@\\#\\$\\%\\^\\&\\*\\(\\)_\\`\\+\\=\\;\\:\"\\.\\/\\\\\\<\\>\\[\\?\\'-]*$";
        public const int TagGroupLowerLimit = 6;
        public const int TagGroupUpperLimit = 20;
        public const string SqlCeScriptPath = "VA.Database.SQLCEScript.sqlce";
        public const string ParameterType = "ParameterType";
        public const string StartTimeStamp = "StartTimeStamp";
        public const string EndTimeStamp = "EndTimeStamp";
        public const string ParameterValues = "ParameterValues";
        public const string New = "<new>";
        public const string DateTimeFormatter = "{0:dd MMM yyyy HH:mm:ss}";
        public const string DateTimeActualFormatter = "{0:dd MMM yyyy HH:mm:ss.fff}";
        /// <summary>
        /// GO is the batch separator of SQL Server tools and is not itself a SQL statement, so
        /// script text containing it has to be split on it before execution.
        /// </summary>
        public const string CommandSeparator = "GO";
        public const string SwitchtoDatabase = "SwitchtoDatabase";
        public const string IsSQLServerConnected = "IsSQLServerConnected";
        public const string ConnectionString = "ConnectionString";
        public const string TRUE = "TRUE";
        public const string SQLServerDataBaseName = "dlink";
        public const string NAME = "NAME";
        /// <summary>
        /// This is a composite format for string.Format, with {0} for the data source, {1} the
        /// catalog, {2} the user ID and {3} the password.
        /// </summary>
        public const string SQLSERVERCONNECTIONSTRING = "Data Source={0};Initial Catalog={1};Persist Security Info=True;User ID={2};Password={3}";
        public const string QueyforDataBaseExistance = "SELECT DBID FROM master.dbo.sysdatabases where name ='{0}'";
        public const string QueyforSQLCETableList = "select table_name from information_schema.tables where TABLE_TYPE <> 'VIEW'";
        public const string QueyforSQLSERVERTableList = "SELECT name FROM Sys.Tables";
        public const string MASTER = "master";
        public const string ConstraintScriptPath = "VA.Database.ConstraintScript.sqlce";
        /// <summary>
        /// This is a custom format, not wrapped in {0:...} like the two formatters above. Its
        /// quoted separators keep '-', 'T' and ':' fixed whatever the culture, and the output
        /// includes milliseconds.
        /// </summary>
        public const string DateTimeFomratterStirng = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff";


        /// <summary>
        /// Each list is one comma-separated string with no spaces, so splitting on ',' yields the
        /// names directly. The entries are plain text, not references to DbTableNames.
        /// </summary>
        public const string PrimaryKeyVerifyTables = "TagGroup,TagCustomIcon,Tag,UserManagement,SecurityGroups";
        public const string TagKeyTables = "TagConfigurationParams,TagIOParams,TagStatusConfigParams,TagSMTrendParams,TagStatusMonitorParams,TagAlarmLogsParams,TagWarningLogsParams,TagProfile,SchedulerTask,SchedulerHistory,Notes,Description";

        public const string ConstraintIndependentTables = "SubGroup,DBVer";
        public const string DataSetIdTables = "TagConfigurationParams,TagIOParams,TagStatusConfigParams,TagSMTrendParams,TagStatusMonitorParams,TagAlarmLogsParams,TagWarningLogsParams,TagProfile,TagDiagnosticsTrendParams,Notes,Description";

        public const string ThreePrimaryKeyTables = "TagIOParams,TagStatusConfigParams,TagSMTrendParams,TagStatusMonitorParams,TagAlarmLogsParams,TagWarningLogsParams,TagProfile";
        public const string DefaultValueTables = "UserManagement,SecurityGroups,TagGroup,DBVer";
    }
}
