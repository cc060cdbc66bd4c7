namespace PRINENOR.LorsaVan.LorsaVanUpdater
{
    /// <summary>
    /// Keys of the updater's texts in Languages/<culture>/SoftwareUpdater.lang.
    /// </summary>
    public static class LanguageVariables
    {
        /// <summary>
        /// Each value is looked for as the ID attribute of a Text element in the .lang file, so it
        /// has to match that attribute exactly. Keeping each value equal to its constant name keeps
        /// the code and the files readable side by side.
        /// </summary>
        public const string res_CalculateDownloadSize = "res_CalculateDownloadSize";
        public const string res_Close = "res_Close";
        public const string res_ClosingLorsaVanApp = "res_ClosingLorsaVanApp";
        public const string res_ClosingLorsaVanService = "res_ClosingLorsaVanService";
        public const string res_CurrentVersion = "res_CurrentVersion";
        public const string res_DownloadCompleted = "res_DownloadCompleted";
        public const string res_DownloadSize = "res_DownloadSize";
        public const string res_DownloadingFiles = "res_DownloadingFiles";
        public const string res_FailedToCloseLorsaVan = "res_FailedToCloseLorsaVan";
        public const string res_FailedToCloseLorsaVanService = "res_FailedToCloseLorsaVanService";
        public const string res_FailedToDownloadFiles = "res_FailedToDownloadFiles";
        public const string res_FailedToLaunchLorsaVan = "res_FailedToLaunchLorsaVan";
        public const string res_FailedToStartLorsaVanService = "res_FailedToStartLorsaVanService";
        public const string res_IAgreeTo = "res_IAgreeTo";
        public const string res_Install = "res_Install";
        public const string res_InstallCompleted = "res_InstallCompleted";
        public const string res_InstallProgress = "res_InstallProgress";
        public const string res_InstallationFailed = "res_InstallationFailed";
        public const string res_LastUpdated = "res_LastUpdated";
        public const string res_LaunchingLorsaVan = "res_LaunchingLorsaVan";
        public const string res_LorsaVanCloseAutomaticallyDuringUpdate = "res_LorsaVanCloseAutomaticallyDuringUpdate";
        public const string res_NetworkIssue = "res_NetworkIssue";
        public const string res_None = "res_None";
        public const string res_Progress = "res_Progress";
        public const string res_ReleaseNote = "res_ReleaseNote";
        public const string res_RestartSystem = "res_RestartSystem";
        public const string res_RestartingLorsaVanService = "res_RestartingLorsaVanService";
        public const string res_Unknown = "res_Unknown";
        /// <summary>
        /// The capital "IN" is part of the key; every .lang file has to spell it the same way for
        /// this text to be found.
        /// </summary>
        public const string res_UpdateINProgressWindowWillClose = "res_UpdateINProgressWindowWillClose";
        public const string res_UpdateVersion = "res_UpdateVersion";
        public const string res_UpdatesAvailable = "res_UpdatesAvailable";
        public const string res_UsingMostRecentVersion = "res_UsingMostRecentVersion";
        public const string res_UsingRecentVersion = "res_UsingRecentVersion";
        public const string res_ValidateDownloadFiles = "res_ValidateDownloadFiles";
        public const string res_ValidateDownloadFilesFailed = "res_ValidateDownloadFilesFailed";
    }
}
