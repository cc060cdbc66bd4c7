using System.Collections.Generic;

namespace PRINENOR.LorsaVan.LorsaVanUpdater
{
    /// <summary>
    /// Download and install state of one file of the update.
    /// </summary>
    public class FileToDownloadInfo
    {
        public string FileName { get; set; }

        public long FileSize { get; set; }

        public string RelativeFilePath { get; set; }

        public bool IsFileDownloaded { get; set; }

        public bool IsFileUpdated { get; set; }

        /// <summary>
        /// Count of bytes of this file received so far.
        /// </summary>
        public long DataByteRecieved { get; set; }

        /// <summary>
        /// True when the file travels under another name (e.g. a .config as .txt); OriginalFileName
        /// is its installed name.
        /// </summary>
        public bool IsFileRename { get; set; }

        /// <summary>
        /// Only meaningful when IsFileRename is true.
        /// </summary>
        public string OriginalFileName { get; set; }
    }

    /// <summary>
    /// One version of the release notes: its build version and feature lines.
    /// </summary>
    public class LorsaVanVersionInfo
    {
        public string FileVersion { get; set; }

        /// <summary>
        /// Null until it is assigned; nothing here creates the list.
        /// </summary>
        public List<string> LorsaVanFeaturesList { get; set; }
    }
}
