/*
 * Holds each database table name as a const string, so code can name a table by identifier rather
 * than by repeated text.
 */
namespace PRINENOR.Database
{
    public static class DbTableNames
    {
        /// <summary>
        /// Tag, Description and Notes share their text with constants in DbColumnNames. The table
        /// lists in DbConstants repeat these names as plain text, so a rename here does not reach
        /// them.
        /// </summary>
        public const string Tag = @"Tag";
        public const string TagGroup = @"TagGroup";
        public const string SubGroup = @"SubGroup";
        public const string Description = @"Description";
        public const string Notes = @"Notes";
        public const string TagProfile = @"TagProfile";
        public const string SchedulerHistory = @"SchedulerHistory";
        public const string SchedulerTask = @"SchedulerTask";
        public const string TagConfigurationParams = @"TagConfigurationParams";
        public const string TagIOParams = @"TagIOParams";
        public const string TagSMTrendParams = @"TagSMTrendParams";
        public const string TagStatusConfigParams = @"TagStatusConfigParams";
        public const string TagStatusMonitorParams = @"TagStatusMonitorParams";
        public const string TagCustomIcon = @"TagCustomIcon";
        public const string UserManagement = @"UserManagement";
        public const string SecurityGroups = @"SecurityGroups";
        public const string DBVer = @"DBVer";
        public const string TagAlarmLogsParams = @"TagAlarmLogsParams";
        public const string TagWarningLogsParams = @"TagWarningLogsParams";
        /// <summary>
        /// This is a regular literal rather than a verbatim one; the resulting string is the same.
        /// </summary>
        public const string TagDiagnosticsTrendParams = "TagDiagnosticsTrendParams";
    }
}
