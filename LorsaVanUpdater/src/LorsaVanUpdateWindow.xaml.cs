/*
 * Runs a WPF window that checks for, downloads and installs an update of an installed application,
 * or, for OFFLINE_UPDATEOTHERS, builds a password-protected zip package for another machine. The
 * constructor picks the base folder, loads the language file and user details, then starts a
 * BackgroundWorker that runs CheckForUpdate; OnWorkCompleted shows the result on the UI thread.
 * The install button calls DownloadFiles, which runs DownloadAndInstallFilesAsync on the thread
 * pool; once every file is flagged as downloaded, InstallUpdates verifies hashes and either
 * packages the files or replaces the installed ones, with a backup and a rollback.
 * FilesToBeDownloaded and FileInfoList are filled by CheckForUpdate and are then shared by the
 * download, progress and install steps, matched by relative path. SourceDirectoryInfo is set only
 * in DownloadFiles, so installing must follow downloading.
 */
using Ionic.Zip;
using Microsoft.Win32;
using SOLRELIO.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PRINENOR.LorsaVan.LorsaVanUpdater
{
    /// <summary>
    /// Interaction logic for LorsaVanUpdateWindow.xaml
    /// </summary>
    public partial class LorsaVanUpdateWindow : Window
    {
        #region Variables
        /// <summary>
        /// Starts as the remote base; the constructor replaces it with the offline folder for the
        /// offline self-update types and then appends the available version folder. Every server
        /// manifest, binary and release note is read from under this path.
        /// </summary>
        private string ServerBaseFolderPath = "https://downloads.example/LorsaVan_Software/";

        /// <summary>
        /// Path.GetTempPath returns a path that ends in a backslash, so the temp-relative constants
        /// below are joined to it by plain concatenation with no separator.
        /// </summary>
        private string TempFolderPath = Path.GetTempPath();

        /// <summary>
        /// Total download size expressed in DownloadSizeUnit and rounded to two decimals; it is
        /// also used as the progress bar maximum, so progress values must use the same unit.
        /// </summary>
        private double DownloadSize;
        /// <summary>
        /// Server manifest entries chosen by CheckForUpdate; stays null when manifest validation
        /// fails, and the download and install steps then do nothing.
        /// </summary>
        private List<UpdateInfoFileOperationFileInfo> FilesToBeDownloaded;
        /// <summary>
        /// Per-file download and install state, one entry for each FilesToBeDownloaded item, looked
        /// up by RelativeFilePath in the progress, completion, copy and backup code.
        /// </summary>
        private List<FileToDownloadInfo> FileInfoList;

        /// <summary>
        /// The installed application folder; every RelativeFilePath, which starts with a backslash,
        /// is appended to its FullName.
        /// </summary>
        private DirectoryInfo DestinationDirectoryInfo;
        /// <summary>
        /// Download target folder, the temp LorsaVan\Binaries path; assigned in DownloadFiles and
        /// read by verification, renaming and copying.
        /// </summary>
        private DirectoryInfo SourceDirectoryInfo;
        private DirectoryInfo BackupDirectoryInfo;

        /// <summary>
        /// Set to false by ValidationCallBack and not set back to true anywhere in this class, so
        /// after one invalid document every later ValidateXmlAgainstSchema call on this window also
        /// reports invalid.
        /// </summary>
        private bool _isXMLValid = true;

        /// <summary>
        /// Selects the flow: OFFLINE_UPDATEOTHERS builds a package, the OFFLINE_*_UPDATESELF types
        /// install from a local folder, and the remaining types install from the remote base.
        /// </summary>
        private ApplicationType _ApplicationType;
        /// <summary>
        /// Bound as the window DataContext; status text, colours and progress values are set on it
        /// from the UI thread and from the download task.
        /// </summary>
        private ProgressStatus _ProgressStatus;
        /// <summary>
        /// Runs CheckForUpdate once; OnWorkCompleted detaches its handlers, disposes it and sets it
        /// to null, and Window_Closing checks for that null.
        /// </summary>
        private BackgroundWorker _BWThread;
        /// <summary>
        /// Server manifest as last deserialized; read again after installing for the delete list
        /// and for the version written to the registry.
        /// </summary>
        private UpdateInfo ObjLatestUpdateInfo;
        private string UpdatedVersion = "0.0.0.0";
        private string CurrentVersion = "0.0.0.0";
        /// <summary>
        /// Folder given on the command side for offline work; for OFFLINE_UPDATEOTHERS it holds the
        /// user data file and receives the finished zip.
        /// </summary>
        private string LorsaVanOfflineUpdatePath = string.Empty;
        private string LorsaVanAvailableVersion = string.Empty;
        private const string LORSAVANSERVICE = "LorsaVanService";
        /// <summary>
        /// True while files are downloaded and installed; Window_Closing refuses to close the
        /// window while it is set.
        /// </summary>
        private bool IsUpdateInProgress;
        private DownloadUnit DownloadSizeUnit;
        /// <summary>
        /// User details keyed by the _keyList names, plus version, culture and date keys in offline
        /// data; used to fill the web form and to read the offline last-update date.
        /// </summary>
        private Dictionary<string, string> RegistryValues;
        private long TotalBytesDownloaded;
        /// <summary>
        /// Deserialized language resource; stays null when loading fails, and GetString then
        /// returns each lookup key unchanged.
        /// </summary>
        private configuration languageConfig;
        private string _cultureCode;

        /// <summary>
        /// Installed files with these extensions are copied under a .txt name, and .rdlc files
        /// under a .dll name, before hashing; the manifest entry records the new name, the original
        /// name and IsFileRenamed true.
        /// </summary>
        private List<string> FileExtensionsToZip = new List<string>()
        { ".config", ".ini", ".sqlce", ".winmd" };

        /// <summary>
        /// Cultures whose release notes are saved into the offline package; created with en-US
        /// before ReadLicenseData appends the user's culture from the offline data.
        /// </summary>
        private List<string> OfflineCultureCodeList;
        #endregion

        #region Constants
        /// <summary>
        /// Current-user registry key that holds the user details read by ReadRegistryData and
        /// receives InstallDate after a successful install.
        /// </summary>
        private const string REGISTRY_PATH = @"Software\CYTATIX Controls\LorsaVan\LorsaVan License Wizard\Setting";
        private const string RemoteUri = "https://downloads.example/LorsaVan_Software/";
        /// <summary>
        /// Leading and trailing backslashes matter in these constants because they are joined with
        /// + rather than Path.Combine.
        /// </summary>
        private const string BinariesFolder = @"\Binaries\";
        private const string FileInformationRelativePath = @"\FileInformation.xml";
        private const string FileInformationName = "FileInformation.xml";
        /// <summary>
        /// The culture suffix and ".xml" are appended to this, giving
        /// ReleaseNotes\LorsaVan_ReleaseNote_en-US.xml under the base folder for en-US.
        /// </summary>
        private const string LorsaVanReleaseNoteRelativePath = @"\\ReleaseNotes\LorsaVan_ReleaseNote";
        private const string LorsaVanUpdaterWithExtension = @"\LorsaVanUpdater.exe";
        /// <summary>
        /// Downloads land here under the temp folder, each file at its RelativePath.
        /// </summary>
        private const string TempFolderName = @"LorsaVan\Binaries";
        /// <summary>
        /// Holds copies of the installed files that are about to be replaced; RestoreBackUp copies
        /// them back.
        /// </summary>
        private const string TempBackUpFolderName = @"LorsaVan\BackUpBinaries";
        /// <summary>
        /// Scratch folder for the renamed copies made while building the local manifest; deleted at
        /// the end of CheckForUpdate.
        /// </summary>
        private const string TempZipFolder = @"LorsaVan\ZipTempFolder";
        /// <summary>
        /// Where the server manifest is saved online; being inside the download folder, it is
        /// copied into the installed folder by CopyAll together with the binaries.
        /// </summary>
        private const string FileInfoTempRelativePath = @"LorsaVan\Binaries\FileInformation.xml";
        /// <summary>
        /// Server manifest location for OFFLINE_UPDATEOTHERS, and the location of the locally
        /// generated manifest for the other types.
        /// </summary>
        private const string FileInfoOfflineTempRelativePath = @"LorsaVan\FileInformation.xml";
        private const string LorsaVanUpdaterRelativePath = @"LorsaVan\LorsaVanUpdater.exe";

        /// <summary>
        /// Uninstall entry read for the last-updated date and updated with the new version; the
        /// next key is tried only when this one cannot be opened in UpdateDisplayVersionNumber.
        /// </summary>
        private const string SubRegistryKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{85DA4977-2F9E-4C6A-9754-8C2A0F733F12}";
        private const string SubRegistryKey_29 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{252A28C9-6011-4E12-99C4-7DBD0D535323}";

        /// <summary>
        /// InstallDate values are stored in this compact year-month-day form and shown in the day,
        /// abbreviated month, year form below.
        /// </summary>
        private const string Reg_DateFormat = "yyyyMMdd";
        private const string LastUpdatedOn_DateFormat = "dd-MMM-yyyy";
        private const string LorsaVanUpdateDirName = "LorsaVanUpdate";
        private const string ApplicationFolderName = "LorsaVan";
        private const string OfflineFileInfoName = "OfflineLorsaVanUpdateInfo.txt";

        // login Details
        private static List<string> _keyList = new List<string>() { "Contact Name", "E-Mail ID", "Company", "Registration code", };
        private const string CONTACT_NAME = "Contact Name";
        private const string EMAIL = "E-Mail ID";
        /// <summary>
        /// Culture key found only in the offline data file; its value is added to
        /// OfflineCultureCodeList.
        /// </summary>
        private const string UICULTURECODE = "UICULTURECODE";
        private const string COMPANY_NAME = "Company";
        private const string REGISTRATION_CODE = "Registration code";
        /// <summary>
        /// Offline data key whose value becomes CurrentVersion, the version the package is compared
        /// against.
        /// </summary>
        private const string LORSAVAN_CURRENTVERSION = "LorsaVan Previous Version";

        /// <summary>
        /// The form page; webBrowser_LoadCompleted compares the browser's current address with this
        /// and the next two values to decide whether to fill the form or log the result.
        /// </summary>
        private const string SERVER_URL_STRING = "https://forms.example/LorsaVanUpdater";
        private const string SERVER_URL_SUCCESS = "https://forms.example/LorsaVanUserDetailsSubmitted";
        private const string SERVER_URL_FAILURE = "https://forms.example/LorsaVanUserDetailsFailure";
        /// <summary>
        /// Replaces the Install button caption for OFFLINE_UPDATEOTHERS; it is not looked up
        /// through GetString.
        /// </summary>
        private const string DOWNLOAD = "Download";
        private const string BACKSLASH = @"\";

        /// <summary>
        /// Element names read from a release note file: each Version element has a BuildVersion
        /// child and a Features child whose descendants are the feature lines.
        /// </summary>
        private const string VERSION = "Version";
        private const string BUILDVERSION = "BuildVersion";
        private const string FEATURES =  "Features";

        private const string OfflineTitle = "LorsaVan Offline Updater";
        private const string OnlineTitle = "LorsaVan Updater";

        private const string ZipFileExtension = ".zip";

        /// <summary>
        /// Offline data key holding the last install date in Reg_DateFormat.
        /// </summary>
        private const string LASTUPDATEDON = "LastUpdatedOn";

        /// <summary>
        /// Extension given to the renamed copies of the FileExtensionsToZip files.
        /// </summary>
        private const string MIMETypesExtension = ".txt";

        /// <summary>
        /// Attempts per DownloadFileWithRetryAsync call; each file gets one call and, if still not
        /// flagged as downloaded, a second one, so up to six attempts.
        /// </summary>
        private const int MaxRetryCount = 3;
        private const int BufferSize = 8192;

        /// <summary>
        /// Unit chosen by CheckForUpdate for DownloadSize; OnProgressChanged and GetDownloadUnit
        /// switch on it so the bar and labels share one scale.
        /// </summary>
        enum DownloadUnit
        {
            Bytes,
            KiloBytes,
            MegaBytes,
        }

        #endregion Constants

        /// <summary>
        /// Runs on the UI thread when the window is created; the order below matters because later
        /// steps read fields that earlier steps set.
        /// </summary>
        public LorsaVanUpdateWindow(ApplicationType _ApplicationType, string DestinationDirectoryPath, string LorsaVanAvailableVersion, string LorsaVanOfflineUpdatePath, string cultureCode)
        {
            InitializeComponent();
            this._ApplicationType = _ApplicationType;
            this.LorsaVanAvailableVersion = LorsaVanAvailableVersion;
            this._cultureCode = cultureCode;
            SetUIProperties();
            // Offline self-update reads the manifest and binaries from the local folder instead of
            // the remote base.
            if (_ApplicationType.Equals(ApplicationType.OFFLINE_SOLO_UPDATESELF) ||
                _ApplicationType.Equals(ApplicationType.OFFLINE_DORTATRO_UPDATESELF) ||
                _ApplicationType.Equals(ApplicationType.OFFLINE_DTM_UPDATESELF))
            {
                ServerBaseFolderPath = LorsaVanOfflineUpdatePath + @"\";
            }

            // Every type then appends the available version, so for offline self-update the base
            // becomes the offline folder, a backslash and the version folder; DeleteUnzippedFolder
            // later removes that folder's parent.
            ServerBaseFolderPath = ServerBaseFolderPath + LorsaVanAvailableVersion;

            Logs.Info("Launched LorsaVan Updater");
            Logs.Info("Version: " + Assembly.GetExecutingAssembly().GetName().Version?.ToString());
            Logs.Info(string.Format("Application Type: {0}, Destination Path: {1}", _ApplicationType, DestinationDirectoryPath));
            // Only the first five characters of the base path go to the log, and later messages
            // remove the base path from exception text.
            Logs.Info(string.Format("Server File base path: {0}", ServerBaseFolderPath.Substring(0,5)));

            // The language file has to be loaded before ApplyLabel and before any status text
            // below is looked up through GetString.
            SetCultureInfo(this._cultureCode);
            ApplyLabel();

            this._ProgressStatus = new ProgressStatus();
            this._ProgressStatus.Status = GetString(LanguageVariables.res_CalculateDownloadSize);
            this._ProgressStatus.TextForeground = Brushes.Black;
            // Green bar colour for normal progress; failures switch both text and bar to red.
            this._ProgressStatus.ProgressBarColor = new SolidColorBrush(Color.FromRgb(1, 211, 40));
            this.Lbl_CheckingForUpdate.Visibility = Visibility.Visible;
            this.DataContext = _ProgressStatus;
            this.DestinationDirectoryInfo = new DirectoryInfo(DestinationDirectoryPath);
            // Must be set before ReadLicenseData, which builds the offline data file path from
            // this field.
            this.LorsaVanOfflineUpdatePath = LorsaVanOfflineUpdatePath;
            // Package builders read user details from the offline data file; all other types read
            // them from the current-user registry.
            if (_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS))
            {
                OfflineCultureCodeList = new List<string>() { "en-US" };
                ReadLicenseData();
            }
            else
            {
                ReadRegistryData();
            }
            // The update check downloads and hashes files, so it runs off the UI thread;
            // RunWorkerCompleted is raised back on the UI thread, where OnWorkCompleted updates
            // the controls.
            _BWThread = new BackgroundWorker();
            _BWThread.WorkerSupportsCancellation = true;
            _BWThread.DoWork += OnDoWork;
            _BWThread.RunWorkerCompleted += OnWorkCompleted;
            _BWThread.RunWorkerAsync();
        }

        /// <summary>
        /// Sets every static label through GetString; with no language file loaded each label shows
        /// its lookup key instead.
        /// </summary>
        private void ApplyLabel()
        {
            TxtBlk_UpdateAvailable.Text = GetString(LanguageVariables.res_UpdatesAvailable);
            TxtBlk_UpdateVersion.Text = GetString(LanguageVariables.res_UpdateVersion);
            TxtBlk_DownloadSizeLabel.Text = GetString(LanguageVariables.res_DownloadSize);
            TxtBlkProgress.Text = GetString(LanguageVariables.res_Progress);
            TxtBlkReleaseNote.Header = GetString(LanguageVariables.res_ReleaseNote);
            LBL_CurrentVersion.Text = GetString(LanguageVariables.res_CurrentVersion);
            LBL_LastUpdated.Text = GetString(LanguageVariables.res_LastUpdated);
            TxtBlk_LastUpdated.Text = GetString(LanguageVariables.res_Unknown);
            Warning1.Text = GetString(LanguageVariables.res_LorsaVanCloseAutomaticallyDuringUpdate);
            Warning2.Text = GetString(LanguageVariables.res_RestartSystem);
            Run_Iagree.Text = GetString(LanguageVariables.res_IAgreeTo);
            btnClose.Content = GetString(LanguageVariables.res_Close);
            btnUpdate.Content = GetString(LanguageVariables.res_Install);
        }

        private void SetCultureInfo(string cultureCode)
        {
            // A null or empty culture falls back to en-US.
            if (string.IsNullOrEmpty(cultureCode))
            {
                cultureCode = "en-US";
            }
            // The culture's hyphen becomes an underscore in the embedded resource name, so "de-DE"
            // loads the resource ending in "Languages.de_DE.SoftwareUpdater.lang".
            var resourceStreamName = "VA.LorsaVan.LorsaVanUpdater.Languages." + cultureCode.Replace("-", "_") + ".SoftwareUpdater.lang";
            try
            {
                // A missing resource yields a null stream and deserialization then throws; the
                // catch below only logs, and languageConfig keeps its earlier value, null on the
                // first call.
                using (var stream = GetType().Assembly.GetManifestResourceStream(resourceStreamName))
                {
                    var serializer = new XmlSerializer(typeof(configuration));
                    languageConfig = (configuration)serializer.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                Logs.Info("Error - Exception while loading language file. Message: " + ex.Message);
            }
        }

        private string GetString(string lookupString)
        {
            // The key itself is the fallback result when there is no language data or no entry
            // with this ID.
            var result = lookupString;

            if ((languageConfig != null) && (languageConfig.textSection != null))
            {
                // Linear search that stops at the first entry whose ID equals the key, so a
                // duplicated ID always resolves to its first value.
                foreach (configurationTextSectionText varRecord in languageConfig.textSection.Text)
                {
                    if (varRecord.ID.Equals(lookupString))
                    {
                        result = varRecord.Value;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fx to set UI properties.
        /// </summary>
        private void SetUIProperties()
        {
            // Every offline type, including OFFLINE_UPDATEOTHERS, gets the offline title and a
            // fixed light background; only online types keep the default look.
            if (_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS) ||
                _ApplicationType.Equals(ApplicationType.OFFLINE_SOLO_UPDATESELF) ||
                _ApplicationType.Equals(ApplicationType.OFFLINE_DORTATRO_UPDATESELF) ||
                _ApplicationType.Equals(ApplicationType.OFFLINE_DTM_UPDATESELF))
            {
                this.Title = OfflineTitle;
                var bc = new BrushConverter();
                this.Background = (Brush)bc.ConvertFrom("#F6F6F6");
            }
            else
            {
                this.Title = OnlineTitle;
            }
        }

        /// <summary>
        /// Method to read client registry data
        /// </summary>
        private void ReadRegistryData()
        {
            // Starts empty so that, when the key is missing or reading fails, later ContainsKey
            // checks simply find nothing.
            RegistryValues = new Dictionary<string, string>();
            try
            {
                Logs.Info("Started Reading user License Data");
                RegistryKey currentUser;
                string regRootPath = string.Empty;

                // Opens the licence settings key under HKEY_CURRENT_USER; OpenSubKey returns null
                // when it does not exist, which the branch below handles.
                currentUser = Registry.CurrentUser.OpenSubKey(regRootPath).OpenSubKey(REGISTRY_PATH);
                if (currentUser != null)
                {

                    // Each of the four detail names is read; names with no value are left out of
                    // the dictionary, so the form filler and submit step skip them.
                    foreach (string key in _keyList)
                    {
                        if (RegistryValues != null)
                        {
                            if (!RegistryValues.ContainsKey(key) && currentUser.GetValue(key) != null)
                            {

                                RegistryValues.Add(key, currentUser.GetValue(key)?.ToString());
                            }
                        }
                        else
                        {
                            Logs.Info("No Registration details found");
                        }
                    }

                    // The key is closed only on the success path; an exception above skips this
                    // and goes to the catch.
                    currentUser.Close();
                }
                else
                {
                    Logs.Info("No Registration details found");
                }
                Logs.Info("Completed Reading user License Data");
            }
            catch (Exception ex)
            {
                Logs.Error("Error occured while reading user Registration details. Exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Method to read OFFLINE_HOSTED_ON client license data
        /// </summary>
        private void ReadLicenseData()
        {
            // Starts empty so that a missing or unreadable data file leaves an empty dictionary
            // rather than null.
            RegistryValues = new Dictionary<string, string>();
            try
            {
                Logs.Info("Started Reading Offline data.");
                // The data file sits directly in the offline folder, which is why the constructor
                // sets LorsaVanOfflineUpdatePath before calling this.
                string mOfflineFilePath = Path.Combine(LorsaVanOfflineUpdatePath, OfflineFileInfoName);
                if (File.Exists(mOfflineFilePath))
                {
                    using (FileStream fs = File.OpenRead(mOfflineFilePath))
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        // The binder limits deserialization to a string dictionary; any other type
                        // throws SerializationException, the catch logs it, and RegistryValues
                        // stays the empty dictionary because the assignment never completes.
                        binaryFormatter.Binder = new OfflineDataBinder();
                        RegistryValues = (Dictionary<string, string>)binaryFormatter.Deserialize(fs);
                        fs.Close();
                    }
                    if (RegistryValues.ContainsKey(LORSAVAN_CURRENTVERSION))
                    {
                        CurrentVersion = RegistryValues[LORSAVAN_CURRENTVERSION];
                    }
                    if (RegistryValues.ContainsKey(REGISTRATION_CODE)) 
                    {
                        // The registration code becomes the password of the zip that
                        // ZipOfflineUpdates writes.
                        ZipPassword = RegistryValues[REGISTRATION_CODE];
                    }
                    if (RegistryValues.ContainsKey(UICULTURECODE))
                    {
                        // When the stored culture is en-US the list holds it twice, and that
                        // release note is fetched and saved twice.
                        OfflineCultureCodeList.Add(RegistryValues[UICULTURECODE]);
                    }
                    Logs.Info("Completed Reading Offline data.");
                }
                else
                {
                    Logs.Info("Offline User data file does not exists.");
                }
            }
            catch (Exception ex)
            {
                Logs.Error("Error occured while reading offline User data. Exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// Limits the offline data file to string dictionaries: the dictionary, its entries and
        /// its default comparer, with string type arguments only.
        /// </summary>
        private sealed class OfflineDataBinder : SerializationBinder
        {
            /// <summary>
            /// A serialized string dictionary refers to the dictionary, its entry pair type, an
            /// array of pairs and the default string comparer's runtime type, so all of these are
            /// listed.
            /// </summary>
            private static readonly Type[] AllowedTypes = { typeof(string), typeof(Dictionary<string, string>),
                typeof(KeyValuePair<string, string>), typeof(KeyValuePair<string, string>[]), EqualityComparer<string>.Default.GetType() };

            /// <summary>
            /// Called for each type named in the stream; the name checks come first, then the
            /// resolved type must be one of AllowedTypes, otherwise the read stops with an
            /// exception.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName != null && typeName != null
                    && assemblyName.StartsWith("mscorlib", StringComparison.Ordinal)
                    && (typeName == "System.String" || typeName.StartsWith("System.Collections.Generic.", StringComparison.Ordinal)))
                {
                    // Type.GetType returns null for a name it cannot resolve, and null is not in
                    // AllowedTypes, so such names also reach the throw below.
                    Type type = Type.GetType(typeName + ", " + assemblyName);
                    if (Array.IndexOf(AllowedTypes, type) >= 0)
                        return type;
                }
                throw new SerializationException("Unexpected type in offline data: " + typeName);
            }
        }

        /// <summary>
        /// Upsert: creates the dictionary if needed, overwrites the value of an existing key and
        /// adds a new one otherwise.
        /// </summary>
        private void AddValuesToDictionary(string Key, string Value)
        {
            if (RegistryValues == null)
            {
                RegistryValues = new Dictionary<string, string>();
            }

            if (RegistryValues.ContainsKey(Key))
            {
                RegistryValues[Key] = Value;
                return;
            }

            RegistryValues.Add(Key, Value);
        }

        /// <summary>
        /// update the ''FileInformation.xml'' if any new file is added
        /// or any existing file will be removed in the new application build.
        /// </summary>
        /// <param name="LocalFileInfoPath"></param>
        /// <param name="ZipTempFolderPath"></param>
        private void CreateFileInformation(string LocalFileInfoPath, string ZipTempFolderPath)
        {
            // Describes the installed folder in the same UpdateInfo form as the server manifest so
            // GetFilesToUpdate can compare the two entry by entry; the StreamWriter creates or
            // overwrites the file at LocalFileInfoPath.
            UpdateInfo updateInfo = new UpdateInfo();
            updateInfo.Header = CreateHeader();
            updateInfo.FileOperation = CreateFileOperationNode(ZipTempFolderPath);

            var serializer = new XmlSerializer(typeof(UpdateInfo));

            using (var mStreamWriter = new StreamWriter(LocalFileInfoPath))
            {
                serializer.Serialize(mStreamWriter, updateInfo);
            }
        }
        // Create header for file information.
        private UpdateInfoHeader CreateHeader()
        {
            // The header version comes from the executable in the updater's own base directory,
            // not from DestinationDirectoryInfo; GetFilesToUpdate only lists files when the server
            // header version is greater than this one.
            UpdateInfoHeader headerNode = new UpdateInfoHeader();
            AssemblyName assembly = AssemblyName.GetAssemblyName(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"LorsaVan.exe"));
            headerNode.Version = Convert.ToString(assembly.Version);
            // Written with the invariant culture so the date text does not depend on the user's
            // regional settings.
            headerNode.UpdatedOn = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            return headerNode;
        }

        // Create File Node
        private UpdateInfoFileOperation CreateFileOperationNode(string ZipTempFolderPath)
        {
            // DeleteFiles gets one entry with every field empty; DeleteFiles skips entries whose
            // RelativePath is blank.
            UpdateInfoFileOperation fileOperationNode = new UpdateInfoFileOperation();

            fileOperationNode.UpdateFiles = GetAllUpdatedFiles(ZipTempFolderPath).ToArray();
            fileOperationNode.DeleteFiles = new UpdateInfoFileOperationFileInfo1[]
            {
                new UpdateInfoFileOperationFileInfo1()
                {
                    Name = string.Empty,
                    Version = string.Empty,
                    RelativePath = string.Empty,
                    md5  = string.Empty,
                    FileSizeInBytes = 0,
                    Description = string.Empty,
                    
                }

            };

            return fileOperationNode;
        }

        // Get all files which needs to be updated.
        private List<UpdateInfoFileOperationFileInfo> GetAllUpdatedFiles(string ZipTempFolderPath)
        {
            // Walks every file under the installed folder recursively and returns one manifest
            // entry per file; any path containing "FileInformation.xml" is left out so the
            // manifest never describes itself.
            List<UpdateInfoFileOperationFileInfo> fileOperationFileInfoList = new List<UpdateInfoFileOperationFileInfo>();

            // GetFileSystemEntries returns folders as well as files; the attribute check below
            // drops the folders.
            string[] files = System.IO.Directory.GetFileSystemEntries(DestinationDirectoryInfo.FullName, "*.*", SearchOption.AllDirectories);

            if (files != null && files.Count() > 0)
            {
                // Renamed copies are written here, so the folder must exist before the first
                // File.Copy.
                if (!Directory.Exists(ZipTempFolderPath))
                {
                    Directory.CreateDirectory(ZipTempFolderPath);
                }

                foreach (String RelativeFilePath in files)
                {
                    FileAttributes attributes = System.IO.File.GetAttributes(RelativeFilePath);

                    if (!attributes.HasFlag(System.IO.FileAttributes.Directory))
                    {
                        if (!RelativeFilePath.Contains(FileInformationName))
                        {
                            FileInfo fileInfo = new FileInfo(RelativeFilePath);
                            // Files with the listed extensions, and .rdlc files, are hashed as
                            // renamed copies; every other file is hashed in place.
                            if(FileExtensionsToZip.Contains(fileInfo.Extension) || fileInfo.Extension.Equals(".rdlc")) 
                            {
                                string targetFilePath = string.Empty;
                                if (fileInfo.Extension.Equals(".rdlc"))
                                {
                                    // "Report.rdlc" is copied as "Report.dll" into the scratch
                                    // folder.
                                    targetFilePath = Path.Combine(ZipTempFolderPath, fileInfo.Name.Replace(fileInfo.Extension, ".dll"));
                                }
                                else
                                {
                                    // "App.config" is copied as "App.txt" into the scratch folder;
                                    // the copy overwrites any earlier file of that name there.
                                    targetFilePath = Path.Combine(ZipTempFolderPath, fileInfo.Name.Replace(fileInfo.Extension, MIMETypesExtension));
                                }
                                System.IO.File.Copy(RelativeFilePath, targetFilePath, true);
                                FileInfo targetFileInfo = new FileInfo(targetFilePath);
                                if (fileInfo.Extension.Equals(".rdlc"))
                                {
                                    // For .rdlc entries RelativePath keeps the original location
                                    // and name, such as "\Reports\Report.rdlc", while Name is the
                                    // scratch copy's name, "Report.dll".
                                    string tempRelativePath = RelativeFilePath.Replace(DestinationDirectoryInfo.FullName, "");
                                    fileOperationFileInfoList.Add(GetFileInfo(targetFileInfo, ZipTempFolderPath, true, fileInfo.Name, tempRelativePath));
                                }
                                else 
                                {
                                // Here GetFileInfo derives RelativePath from the scratch copy, so
                                // "sub\App.config" is recorded as Name "App.txt" with RelativePath
                                // "\App.txt".
                                fileOperationFileInfoList.Add(GetFileInfo(targetFileInfo, ZipTempFolderPath, true, fileInfo.Name));
                                }
                            }
                            else 
                            {
                                // Plain files are recorded relative to the installed folder:
                                // "C:\App\sub\a.dll" gives Name "sub\a.dll" and RelativePath
                                // "\sub\a.dll".
                                fileOperationFileInfoList.Add(GetFileInfo(fileInfo, DestinationDirectoryInfo.FullName));
                            }
                        }
                    }
                }
            }
            return fileOperationFileInfoList;
        }

        private UpdateInfoFileOperationFileInfo GetFileInfo(FileInfo _FileInfo, string BaseDirectoryPath, bool IsFileRenamed = false, string OriginalFileName = "", string originalFileRelativePath = "")
        {
            // FileVersion is null for files without a version resource, such as text files; that
            // case becomes an empty string below.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(_FileInfo.FullName);

            UpdateInfoFileOperationFileInfo fileInfoNode = new UpdateInfoFileOperationFileInfo();
            // Name drops the base folder and its separator, so it has no leading backslash.
            fileInfoNode.Name = _FileInfo.FullName.ToString().Replace(BaseDirectoryPath + BACKSLASH, string.Empty);
            fileInfoNode.Version = versionInfo.FileVersion == null ? string.Empty : versionInfo.FileVersion;
            if (!string.IsNullOrEmpty(originalFileRelativePath))
            {
                fileInfoNode.RelativePath = originalFileRelativePath;
            }
            else 
            {
            // RelativePath drops only the base folder, so it keeps the leading backslash that
            // later code appends directly to folder paths.
            fileInfoNode.RelativePath = _FileInfo.FullName.ToString().Replace(BaseDirectoryPath, string.Empty);
            }
            fileInfoNode.FileSizeInBytes = _FileInfo.Length;
            // ComputeHash returns lower-case hex with no dashes, or an empty string if the file
            // cannot be read.
            fileInfoNode.md5 = ComputeHash(_FileInfo.FullName);
            fileInfoNode.Description = string.Empty;

            UpdateInfoFileOperationFileInfoIsFileRenamed isFileRename = new UpdateInfoFileOperationFileInfoIsFileRenamed();
            isFileRename.OriginalName = OriginalFileName;
            // Convert.ToString(bool) gives "True" or "False", which CreateFileInfoList turns back
            // into a bool with Convert.ToBoolean.
            isFileRename.Value = Convert.ToString(IsFileRenamed);
            fileInfoNode.IsFileRenamed = isFileRename;

            return fileInfoNode;
        }

        /// <summary>
        /// Fx - To Check if any updates available.
        /// </summary>
        private void OnDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; an exception from CheckForUpdate is not caught here and
            // arrives in OnWorkCompleted as e.Error.
            if (CheckForUpdate())
                e.Result = true;
            else
                e.Result = false;
        }

        /// <summary>
        /// Fx - Event when work done to check for updates.
        /// </summary>
        private void OnWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The Error check comes before any read of e.Result, because reading Result after a
            // failed run throws the stored exception again.
            if (e.Cancelled)
                return;

            if (e.Error != null)
            {
                // Every failure of the check is reported as a network issue, including schema or
                // file errors raised by the check.
                _ProgressStatus.Status = GetString(LanguageVariables.res_NetworkIssue);
                Logs.Error("Error while calculating Download Size. Error message: " + e.Error.Message.Replace(ServerBaseFolderPath, string.Empty));
            }

            else if (e.Result != null)
            {
                if (Convert.ToBoolean(e.Result))
                {
                    // Builds the release note view here on the UI thread; for OFFLINE_UPDATEOTHERS
                    // it also saves the notes into the temp package folder that InstallUpdates
                    // later copies.
                    GetReleaseNoteContent(_cultureCode);
                    Lbl_CheckingForUpdate.Visibility = Visibility.Collapsed;
                    Grd_UpdateDetails.Visibility = Visibility.Visible;
                    TxtBlk_UpdateToVersion.Text = UpdatedVersion;
                    TxtBlk_CurrentVersion.Text = CurrentVersion;
                    if (_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS))
                    {
                        TxtBlk_LastUpdated.Text = OfflineGetLastUpdatedDate();
                    }
                    else
                    {
                        TxtBlk_LastUpdated.Text = GetLastUpdatedDate();
                    }
                    // The number and its unit are shown separately, for example "1.5" and " MB".
                    TxtBlk_DownloadSize.Text = Convert.ToString(DownloadSize);
                    TxtBlk_DownloadSizeUnit.Text = GetDownloadUnit(DownloadSizeUnit);
                    _ProgressStatus.Status = GetString(LanguageVariables.res_None);

                    if (_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS))
                    {
                        // Package builders get no restart warning and a Download caption, because
                        // nothing is installed on this machine.
                        STK_AlertMessage.Visibility = Visibility.Collapsed;
                        btnUpdate.Content = DOWNLOAD;
                    }
                }
                else
                {
                    // No update was found, or the manifests could not be compared; only the
                    // wording differs between the offline and online types.
                    if (_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS))
                    {
                        _ProgressStatus.Status = GetString(LanguageVariables.res_UsingMostRecentVersion);
                    }
                    else
                    {
                        _ProgressStatus.Status = GetString(LanguageVariables.res_UsingRecentVersion);
                    }
                }
            }

            // By now the worker has finished, so IsBusy is false; handlers are detached and the
            // field is set to null so Window_Closing no longer cancels it.
            if (_BWThread != null)
            {
                if (_BWThread.IsBusy)
                    _BWThread.CancelAsync();

                _BWThread.DoWork -= OnDoWork;
                _BWThread.RunWorkerCompleted -= OnWorkCompleted;
                _BWThread.Dispose();
                _BWThread = null;
            }
        }

        /// <summary>
        /// Method to get last updated date value from registry
        /// </summary>
        /// <returns></returns>
        private string GetLastUpdatedDate()
        {
            // Starts with the localized Unknown text, which is returned when the key is missing or
            // cannot be opened.
            string LastUpdatedOnText = GetString(LanguageVariables.res_Unknown);
            string InstallDate = "InstallDate";

            try
            {
                DateTime dtLastUpdatedOn;
                // Opened with write access; when that access is denied the exception is caught
                // below and the Unknown text is returned.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(SubRegistryKey, true);
                if (key != null)
                {
                    // A missing InstallDate value becomes an empty string, which is returned as it
                    // is.
                    LastUpdatedOnText = Convert.ToString(key.GetValue(InstallDate));

                    // A value in Reg_DateFormat is shown in LastUpdatedOn_DateFormat with month
                    // names from the current culture; any other text is shown unchanged.
                    if (!string.IsNullOrEmpty(LastUpdatedOnText) && DateTime.TryParseExact(LastUpdatedOnText, Reg_DateFormat,
                            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dtLastUpdatedOn))
                    {
                        LastUpdatedOnText = dtLastUpdatedOn.ToString(LastUpdatedOn_DateFormat);
                    }
                }
            }
            catch (Exception ex)
            {
                Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name +
                                "Exception message: " + ex.Message);
            }
            return LastUpdatedOnText;
        }

        private string OfflineGetLastUpdatedDate()
        {
            // Same conversion as GetLastUpdatedDate, but the date comes from the LastUpdatedOn
            // entry of the offline data.
            string LastUpdatedOnText = GetString(LanguageVariables.res_Unknown);
            if (RegistryValues != null && RegistryValues.ContainsKey(LASTUPDATEDON))
            {
                LastUpdatedOnText = Convert.ToString(RegistryValues[LASTUPDATEDON]);
                DateTime dtLastUpdatedOn;
                if (!string.IsNullOrEmpty(LastUpdatedOnText) && DateTime.TryParseExact(LastUpdatedOnText, Reg_DateFormat,
                        System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dtLastUpdatedOn))
                {
                    LastUpdatedOnText = dtLastUpdatedOn.ToString(LastUpdatedOn_DateFormat);
                }
            }
            return LastUpdatedOnText;
        }


        /// <summary>
        /// The method to check if any updates available for the installed Application.
        /// </summary>
        /// <returns></returns>
        private bool CheckForUpdate()
        {
            // Fetches the server manifest, works out which files to download and their total size,
            // and sets DownloadSize and DownloadSizeUnit; any exception goes back through the
            // worker as e.Error.
            bool UpdateAvailable = false;
            Logs.Info("Checking for Update..");

            long TotalFileSizeToDownloadInBytes = 0;

            DownloadSize = 0;

            // The server manifest sits directly in the version folder under the base path.
            string LatestFilePath = ServerBaseFolderPath + FileInformationRelativePath;
            string LocalFilePath = TempFolderPath + FileInfoTempRelativePath;

            if (_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS))
            {
                LocalFilePath = TempFolderPath + FileInfoOfflineTempRelativePath;
            }

            // Removes the whole temp LorsaVan tree, including downloads and backups of an earlier
            // run, waits five seconds, then recreates the folder that receives the manifest.
            if (System.IO.Directory.Exists(TempFolderPath + ApplicationFolderName))
            {
                DeleteDirectory(TempFolderPath + ApplicationFolderName);
                Thread.Sleep(5000);
                Directory.CreateDirectory(Path.GetDirectoryName(LocalFilePath));
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LocalFilePath));
            }

            Logs.Info("Downloading Server FileInformation");
            using (WebClient webClient = new WebClient())
            {
                // SecurityProtocol and DefaultConnectionLimit are process-wide settings; they are
                // set again before every request in this class.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 9999;
                webClient.DownloadFile(LatestFilePath, LocalFilePath);
            }

            string TempZippedFolderPath = Path.GetTempPath() + TempZipFolder;

            // A package builder needs every server file, which GetListOfServerFiles returns, plus
            // the updater executable itself, which is saved in the temp LorsaVan folder and so
            // ends up in the package.
            if (_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS))
            {
                FilesToBeDownloaded = GetListOfServerFiles(LocalFilePath, out TotalFileSizeToDownloadInBytes);
                string LatestFilePathUpdater = ServerBaseFolderPath + LorsaVanUpdaterWithExtension;
                string LocalFilePathUpdater = TempFolderPath + LorsaVanUpdaterRelativePath;
                using (WebClient webClient = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    ServicePointManager.DefaultConnectionLimit = 9999;
                    webClient.DownloadFile(LatestFilePathUpdater, LocalFilePathUpdater);
                }
            }
            else
            {
                Logs.Info("Creating Local FileInformation");
                // The locally generated manifest is written beside the LorsaVan temp folder root,
                // apart from the server copy saved in Binaries.
                string LocalFileInfoPath = Path.GetTempPath() + FileInfoOfflineTempRelativePath;
                CreateFileInformation(LocalFileInfoPath, TempZippedFolderPath);
                Logs.Info("Calculating Download Size");
                FilesToBeDownloaded = GetFilesToUpdate(LocalFilePath, LocalFileInfoPath, out TotalFileSizeToDownloadInBytes);
            }
            // A total of zero leaves DownloadSize at 0 and FileInfoList unchanged, and the check
            // reports that no update is available.
            if (TotalFileSizeToDownloadInBytes > 0)
            {
                UpdateAvailable = true;
                CreateFileInfoList(FilesToBeDownloaded);
                // Up to 1024 bytes is shown in bytes, up to 1048576 in KB, and above that in MB:
                // 1536 bytes gives 1.5 KB and 3670016 bytes gives 3.5 MB.
                if (TotalFileSizeToDownloadInBytes <= 1024)
                {
                    DownloadSize = TotalFileSizeToDownloadInBytes;
                    DownloadSizeUnit = DownloadUnit.Bytes;
                }
                else if (TotalFileSizeToDownloadInBytes > 1024 && TotalFileSizeToDownloadInBytes <= 1048576)
                {
                    DownloadSize = Math.Round((((double)TotalFileSizeToDownloadInBytes) / (1024)), 2);
                    DownloadSizeUnit = DownloadUnit.KiloBytes;
                }
                else
                {
                    DownloadSize = Math.Round((((double)TotalFileSizeToDownloadInBytes) / (1024 * 1024)), 2);
                    DownloadSizeUnit = DownloadUnit.MegaBytes;
                }
            }

            Logs.Info("Download Size is " + TotalFileSizeToDownloadInBytes.ToString() + " Bytes.");

            // The scratch folder of renamed copies is only made for online and self-update runs;
            // it is deleted after a ten-second wait, and a failure there is only logged.
            if (!_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS))
            {
                try
                {
                    Logs.Info("Deleting Temporary Zipped Directory.");
                    Thread.Sleep(10000);
                    DeleteDirectory(TempZippedFolderPath);
                }
                catch (Exception ex)
                {
                    Logs.Error(string.Format("Error While deleting Directory: {0}. Exception message: {1}", TempZippedFolderPath, ex.Message));
                }
            }
            return UpdateAvailable;
        }

        /// <summary>
        /// Recursive delete of target_dir and everything in it; file attributes are reset first so
        /// read-only files can be deleted. It throws if target_dir does not exist, so callers check
        /// or catch.
        /// </summary>
        public static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            // Non-recursive delete is enough here because every file and subfolder has already
            // been removed above.
            Directory.Delete(target_dir, false);
        }

        /// <summary>
        /// Rebuilds the state list with every file marked as not downloaded and not updated; each
        /// entry must carry an IsFileRenamed element whose text Convert.ToBoolean accepts.
        /// </summary>
        private void CreateFileInfoList(List<UpdateInfoFileOperationFileInfo> filesToBeDownloaded)
        {
            FileInfoList = new List<FileToDownloadInfo>();
            foreach (UpdateInfoFileOperationFileInfo fileInfo in filesToBeDownloaded)
            {
                FileToDownloadInfo fileToDownloadInfo = new FileToDownloadInfo();
                fileToDownloadInfo.FileName = fileInfo.Name;
                fileToDownloadInfo.FileSize = fileInfo.FileSizeInBytes;
                fileToDownloadInfo.RelativeFilePath = fileInfo.RelativePath;
                fileToDownloadInfo.IsFileDownloaded = false;
                fileToDownloadInfo.IsFileUpdated = false;
                fileToDownloadInfo.DataByteRecieved = 0;
                fileToDownloadInfo.IsFileRename = Convert.ToBoolean(fileInfo.IsFileRenamed.Value);
                fileToDownloadInfo.OriginalFileName = fileInfo.IsFileRenamed.OriginalName;
                FileInfoList.Add(fileToDownloadInfo);
            }
        }

        private List<UpdateInfoFileOperationFileInfo> GetListOfServerFiles(string ServerFileInfoPath, out long TotalFileSizeToDownloadInBytes)
        {
            // Returns null when the manifest fails validation; otherwise a list, empty unless the
            // server version is greater than CurrentVersion.
            List<UpdateInfoFileOperationFileInfo> listOfUpdatedFiles = null;

            TotalFileSizeToDownloadInBytes = 0;

            if (ValidateXmlAgainstSchema(ServerFileInfoPath))
            {
                using (FileStream fileStrServerFileInfo = new FileStream(ServerFileInfoPath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer xmlSerServerFileInfo = new XmlSerializer(typeof(UpdateInfo));
                    //gets the file information from xml file in to UpdateInfo object
                    ObjLatestUpdateInfo = (UpdateInfo)xmlSerServerFileInfo.Deserialize(fileStrServerFileInfo);

                    if (ObjLatestUpdateInfo != null)
                    {
                        UpdatedVersion = ObjLatestUpdateInfo.Header.Version;
                    }
                    else
                    {
                        Logs.Error("Server file schema validation failed.");
                    }
                    fileStrServerFileInfo.Close();
                    listOfUpdatedFiles = new List<UpdateInfoFileOperationFileInfo>();
                }

                Version DownloadedVersion = new Version(CurrentVersion);
                Version LatestVersion = new Version(UpdatedVersion);

                // No per-file comparison is possible for another machine, so every server file is
                // listed and its size added to the total.
                if (_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS) && LatestVersion > DownloadedVersion)
                {
                    foreach (UpdateInfoFileOperationFileInfo ServerFileInfoNode in ObjLatestUpdateInfo.FileOperation.UpdateFiles)
                    {
                        TotalFileSizeToDownloadInBytes = TotalFileSizeToDownloadInBytes + ServerFileInfoNode.FileSizeInBytes;
                        listOfUpdatedFiles.Add(ServerFileInfoNode);
                    }
                }
            }
            return listOfUpdatedFiles;
        }

        /// <summary>
        /// method to get list of files to download from the server in case of Solo.
        /// </summary>
        /// <param name="LatestFilePath"></param>
        /// <param name="LocalFilePath"></param>
        /// <param name="TotalFileSizeToDownloadInBytes"></param>
        /// <returns></returns>
        private List<UpdateInfoFileOperationFileInfo> GetFilesToUpdate(string LatestFilePath, string LocalFilePath, out long TotalFileSizeToDownloadInBytes)
        {
            // The first path is the downloaded server manifest and the second the manifest just
            // generated from the installed folder; null is returned when either cannot be
            // validated or the versions do not call for an update.
            UpdateInfo ObjLocalFileInfo = null;

            List<UpdateInfoFileOperationFileInfo> listOfUpdatedFiles = null;

            TotalFileSizeToDownloadInBytes = 0;

            if (ValidateXmlAgainstSchema(LatestFilePath))
            {
                using (FileStream fileStrLatestFileInfo = new FileStream(LatestFilePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer xmlSerLatestFileInfo = new XmlSerializer(typeof(UpdateInfo));
                    //gets the file information from xml file in to UpdateInfo object
                    ObjLatestUpdateInfo = (UpdateInfo)xmlSerLatestFileInfo.Deserialize(fileStrLatestFileInfo);

                    // Taking the version here lets the UI show the server version even when no
                    // file ends up in the list.
                    if (ObjLatestUpdateInfo != null)
                    {
                        UpdatedVersion = ObjLatestUpdateInfo.Header.Version;
                    }
                    else
                    {
                        Logs.Error("Server file schema validation failed.");
                    }
                    fileStrLatestFileInfo.Close();
                }

                if (ValidateXmlAgainstSchema(LocalFilePath))
                {
                    using (FileStream fileStrLocalFileInfo = new FileStream(LocalFilePath, FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer xmlSerLocalFileInfo = new XmlSerializer(typeof(UpdateInfo));
                        //gets the file information from xml file in to UpdateInfo object
                        ObjLocalFileInfo = (UpdateInfo)xmlSerLocalFileInfo.Deserialize(fileStrLocalFileInfo);

                        if (ObjLocalFileInfo != null)
                        {
                            // CurrentVersion becomes the local header version, which is what the
                            // UI shows and what the release notes are filtered against.
                            CurrentVersion = ObjLocalFileInfo.Header.Version;
                        }
                        else
                        {
                            Logs.Error("Local file schema validation failed. ");
                        }
                        fileStrLocalFileInfo.Close();
                    }
                }

                // Files are only compared when the server header version is greater than the local
                // one; with equal versions nothing is listed, even if file contents differ.
                if (ObjLatestUpdateInfo != null && ObjLocalFileInfo != null
                    && ObjLatestUpdateInfo.FileOperation != null && ObjLocalFileInfo.FileOperation != null
                    && new Version(ObjLatestUpdateInfo.Header.Version) > new Version(ObjLocalFileInfo.Header.Version))
                {
                    listOfUpdatedFiles = new List<UpdateInfoFileOperationFileInfo>();
                    foreach (UpdateInfoFileOperationFileInfo ServerFileInfoNode in ObjLatestUpdateInfo.FileOperation.UpdateFiles)
                    {
                        // A server entry matches local entries by both Name and RelativePath.
                        List<UpdateInfoFileOperationFileInfo> filepath =
                            ObjLocalFileInfo.FileOperation.UpdateFiles.Where(fileInfo => fileInfo.Name.Equals(ServerFileInfoNode.Name) && fileInfo.RelativePath.Equals(ServerFileInfoNode.RelativePath)).ToList();

                        // A file the installed folder lacks is always downloaded.
                        if (filepath.Count() == 0)
                        {
                            TotalFileSizeToDownloadInBytes = TotalFileSizeToDownloadInBytes + ServerFileInfoNode.FileSizeInBytes;
                            listOfUpdatedFiles.Add(ServerFileInfoNode);
                        }
                        else
                        {
                            foreach (UpdateInfoFileOperationFileInfo LocalFileInfoNode in filepath)
                            {
                                // In effect a file is downloaded when its version text or its hash
                                // differs; the first part of the condition is already covered by
                                // the hash test after the OR.
                                if (string.IsNullOrEmpty(LocalFileInfoNode.Version) && !LocalFileInfoNode.md5.Equals(ServerFileInfoNode.md5)
                                    || (!LocalFileInfoNode.Version.Equals(ServerFileInfoNode.Version)
                                    || !LocalFileInfoNode.md5.Equals(ServerFileInfoNode.md5)))
                                {
                                    TotalFileSizeToDownloadInBytes = TotalFileSizeToDownloadInBytes + ServerFileInfoNode.FileSizeInBytes;
                                    listOfUpdatedFiles.Add(ServerFileInfoNode);
                                }
                            }
                        }
                    }
                }
            }
            return listOfUpdatedFiles;
        }

        private bool ValidateXmlAgainstSchema(string FullFilePath)
        {
            // Returns true only when the file exists and the embedded schema reports no error;
            // malformed XML throws from Read and is rethrown to the caller.
            bool validationResult = false;
            string ResourceStreamName = "VA.LorsaVan.LorsaVanUpdater.UpdateFileInfoSchema.xsd";
            try
            {
                if (File.Exists(FullFilePath))
                {
                    XmlSchema mXmlSchema;
                    // The schema comes from an embedded resource; its own errors go to
                    // SchemaValidationCallback, which throws.
                    using (StreamReader mschemaStreamReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceStreamName)))
                    {
                        mXmlSchema = XmlSchema.Read(mschemaStreamReader, SchemaValidationCallback);
                    }

                    XmlReaderSettings mReaderSettings = new XmlReaderSettings();
                    mReaderSettings.Schemas = new XmlSchemaSet();
                    mReaderSettings.Schemas.Add(mXmlSchema);
                    mReaderSettings.ValidationType = ValidationType.Schema;

                    // Document errors do not throw; they set _isXMLValid to false, and that flag
                    // is read once the whole document has been read.
                    mReaderSettings.ValidationEventHandler += ValidationCallBack;
                    using (XmlReader mReader = XmlReader.Create(FullFilePath, mReaderSettings))
                    {
                        // Reading to the end is what makes the reader validate every node.
                        while (mReader.Read())
                        {
                        };
                        if (_isXMLValid == true)
                        {
                            validationResult = true;
                        }
                        else
                        {
                            validationResult = false;
                        }
                    }
                    Thread.Sleep(100);
                }
                else
                {
                    // The log names the manifest file rather than the full path that was checked.
                    Logs.Error("File does not exist. File name: \"" + FileInformationRelativePath + "\"");
                }
            }
            catch
            {
                throw;
            }
            return validationResult;
        }

        private void SchemaValidationCallback(object sender, ValidationEventArgs e)
        {
            // Rethrows the error, so a faulty embedded schema stops validation instead of being
            // reported as an invalid document.
            throw e.Exception;
        }

        private void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            // Records that the document broke the schema; the flag stays false for the rest of the
            // window's life.
            _isXMLValid = false;
        }

        private List<LorsaVanVersionInfo> GetVersionList(string cultureCode)
        {
            XDocument xml = null;
            try
            {
                // The note for the window's _cultureCode is tried first; if it cannot be loaded,
                // the en-US note is loaded, and a failure there propagates to
                // GetReleaseNoteContent.
                xml = XDocument.Load(ServerBaseFolderPath + LorsaVanReleaseNoteRelativePath + "_" + this._cultureCode + ".xml");
            }
            catch 
            {
                Logs.Error("Release Note for culturecode " + this._cultureCode + " not found.");
                xml = XDocument.Load(ServerBaseFolderPath + LorsaVanReleaseNoteRelativePath + "_en-US" + ".xml");
            }

            // The query is bound to the document loaded above and runs at the final ToList, so
            // reassigning xml in the offline loop below does not change which notes are returned.
            var elements = from element in xml.Descendants(VERSION)
                           select new LorsaVanVersionInfo
                           {
                               // Each Version element needs BuildVersion and Features children; a
                               // missing one raises an exception when the query runs.
                               FileVersion = element.Element(BUILDVERSION).Value,
                               LorsaVanFeaturesList = (from versions in element.Element(FEATURES).Descendants()
                                                      select versions.Value).ToList()
                           };

            if (_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS))
            {
                // Release notes are saved under the temp LorsaVan folder, which InstallUpdates
                // copies whole into the package.
                string TempOfflineFolderpath = TempFolderPath + BACKSLASH + ApplicationFolderName;

                if (!System.IO.Directory.Exists(TempOfflineFolderpath))
                {
                    System.IO.Directory.CreateDirectory(TempOfflineFolderpath);
                }
                System.IO.Directory.CreateDirectory(TempOfflineFolderpath + @"\ReleaseNotes");

                // One note is saved per culture in OfflineCultureCodeList; a culture whose note
                // cannot be loaded is logged and skipped.
                foreach (var varCode in OfflineCultureCodeList)
                {
                    var varTempReleaseNoteRelativePath = LorsaVanReleaseNoteRelativePath + "_" + varCode + ".xml";
                    try
                    {
                        xml = XDocument.Load(ServerBaseFolderPath + varTempReleaseNoteRelativePath);
                        xml.Save(TempOfflineFolderpath + varTempReleaseNoteRelativePath);
                    }
                    catch
                    {
                        Logs.Error("For Offline update: Release Note for culturecode " + this._cultureCode + " not found.");
                    }
                }
            }

            return elements.ToList();
        }

        private bool GetReleaseNoteContent(string cultureCode)
        {
            // Shows, in the RichTextBox, only the notes whose BuildVersion is greater than
            // CurrentVersion; any failure is logged and the view is left empty.
            bool IsConatins = false;
            try
            {
                if (!string.IsNullOrEmpty(CurrentVersion))
                {
                    var DownloadedVersion = new Version(CurrentVersion);

                    List<LorsaVanVersionInfo> GetAllVersionAndDetails = GetVersionList(cultureCode);
                    List<LorsaVanVersionInfo> AllUpdatedVersions = new List<LorsaVanVersionInfo>();
                    if (GetAllVersionAndDetails != null && GetAllVersionAndDetails.Count > 0)
                    {
                        foreach (LorsaVanVersionInfo item in GetAllVersionAndDetails)
                        {
                            var currentFileVersion = new Version(item.FileVersion);
                            if (currentFileVersion.CompareTo(DownloadedVersion) > 0)
                            {
                                AllUpdatedVersions.Add(item);
                            }
                        }

                        if (AllUpdatedVersions.Count > 0)
                        {
                            FlowDocument flowDocument = new FlowDocument();
                            foreach (LorsaVanVersionInfo item in AllUpdatedVersions)
                            {
                                Paragraph paragraph = new Paragraph();
                                // Each version becomes one paragraph: a bold "Version: " header
                                // followed by its feature lines joined with newlines.
                                paragraph.Inlines.Add(new Bold(new Run("Version: " + item.FileVersion)));
                                paragraph.Inlines.Add(new Run(String.Join("\n", item.LorsaVanFeaturesList)));
                                flowDocument.Blocks.Add(paragraph);

                            }
                            RTxtBx_ReleaseNotes.Document = flowDocument;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name +
                                "Exception message: " + ex.Message.Replace(ServerBaseFolderPath, string.Empty));
            }
            return IsConatins;
        }

        /// <summary>
        /// method to perform files downloading.
        /// </summary>
        private void DownloadFiles()
        {
            // Runs on the UI thread from the install button; when there is nothing to download it
            // does nothing more, and the buttons disabled by the click stay disabled.
            Logs.Info("Started Downloading Files..");
            if (FilesToBeDownloaded != null && FilesToBeDownloaded.Count() > 0)
            {
                IsUpdateInProgress = true;
                _ProgressStatus.Status = GetString(LanguageVariables.res_DownloadingFiles);
                _ProgressStatus.ProgressBarValue = 0;
                PrgBar.Minimum = 0;
                // The bar uses the same unit as DownloadSize, so OnProgressChanged converts the
                // received bytes to that unit too.
                PrgBar.Maximum = DownloadSize;
                PrgBar.Visibility = Visibility.Visible;
                _ProgressStatus.ProgressBarText = GetProgressbarText(0, DownloadSize, DownloadSizeUnit);
                // Must be set before the download task starts, since verification, renaming and
                // copying read it.
                SourceDirectoryInfo = new DirectoryInfo(TempFolderPath + TempFolderName);
                
                // Not awaited: the click handler returns at once, and download, verification and
                // install all run on the thread pool.
                Task.Run(() => DownloadAndInstallFilesAsync(FilesToBeDownloaded));
                
            }
        }

        /// <summary>
        /// Downloads the files one at a time, retries any not flagged as downloaded, and installs
        /// only if every file is then flagged; otherwise it shows the failure and enables Close.
        /// </summary>
        private async Task DownloadAndInstallFilesAsync(List<UpdateInfoFileOperationFileInfo> FilesToBeDownloaded)
        {
            foreach (UpdateInfoFileOperationFileInfo fileinfo in FilesToBeDownloaded)
            {
                await DownloadFileWithRetryAsync(fileinfo);
            }

            try
            {
                // IsFileDownloaded is set by DownloadFileCompleted, so the second pass retries
                // only files whose transfer did not end successfully.
                List<FileToDownloadInfo> tmpFileList = FileInfoList.Where(x => x.IsFileDownloaded == false).ToList();
                foreach (FileToDownloadInfo fileInfo in tmpFileList)
                {
                    Logs.Info("Retry Download for File Relative Path = " + fileInfo.RelativeFilePath);
                    // The server entry is found again by RelativePath, the same key FileInfoList
                    // uses.
                    UpdateInfoFileOperationFileInfo file = FilesToBeDownloaded.Where(fileIn => fileIn.RelativePath.Equals(fileInfo.RelativeFilePath)).FirstOrDefault();
                    if (file != null)
                    {
                        await DownloadFileWithRetryAsync(file);
                    }
                }
            }
            catch (Exception ex)
            {
                Logs.Info("Exception Occurec While Retry for failed files. Exception Message = " + ex.Message);
            }

            // Each file must be flagged as downloaded; a single unflagged file skips
            // InstallUpdates entirely.
            if (FileInfoList.Where(x => x.IsFileDownloaded == false).Count() == 0)
            {
                _ProgressStatus.ProgressBarValue = DownloadSize;
                _ProgressStatus.ProgressBarText = GetProgressbarText(DownloadSize, DownloadSize, DownloadSizeUnit);
                _ProgressStatus.Status = GetString(LanguageVariables.res_DownloadCompleted);
                // Leaves the completed status on screen for three seconds before installing.
                Thread.Sleep(3000);
                InstallUpdates();
            }
            else
            {
                _ProgressStatus.Status = GetString(LanguageVariables.res_FailedToDownloadFiles);
                _ProgressStatus.TextForeground = Brushes.Red;
                _ProgressStatus.ProgressBarColor = Brushes.Red;
                IsUpdateInProgress = false;

                // Button state is changed through the dispatcher because this runs on a
                // thread-pool thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    btnClose.IsEnabled = true;
                }));
            }

        }

        private async Task DownloadFileWithRetryAsync(UpdateInfoFileOperationFileInfo _FileInfo)
        {
            // Makes up to MaxRetryCount attempts and never throws; after the last failure it
            // returns with the file still not flagged as downloaded.
            int retryCount = 0;

            // Pause before the next attempt: 5 seconds after the first failure, 10 seconds after
            // each later one, so three failures spend 25 seconds waiting.
            var timeout = TimeSpan.FromSeconds(5);

            // Source is the base path, "\Binaries\" and the file's RelativePath; the target is the
            // temp download folder plus that same RelativePath.
            string mCompleteRelativePath = ServerBaseFolderPath + BinariesFolder + _FileInfo.RelativePath;
            string minputpath = TempFolderPath + TempFolderName + _FileInfo.RelativePath;

            Logs.Info("File: " + _FileInfo.Name + " Download started.");
            if (!Directory.Exists(Path.GetDirectoryName(minputpath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(minputpath));
            }

            while (retryCount < MaxRetryCount)
            {
                try
                {
                    long existingFileBytes = 0;

                    // A file left by an earlier attempt is resumed from its current length instead
                    // of being fetched again.
                    if(File.Exists(minputpath))
                    {
                        existingFileBytes = new FileInfo(minputpath).Length;
                        Logs.Info("File Realtive path = " + _FileInfo.RelativePath + "  Exixting file Bytes = " + existingFileBytes.ToString());
                    }

                    using (RangeWebClient webClient = new RangeWebClient())
                    {
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        ServicePointManager.DefaultConnectionLimit = 9999;

                        if(existingFileBytes > 0)
                        {
                            webClient.RangeFrom = existingFileBytes;
                            Logs.Info("File Realtive path = " + _FileInfo.RelativePath + " Added Bytes to web client header.");
                        }

                        // These events feed the shared per-file state; with a ranged request
                        // BytesReceived counts only the new bytes, so the file's progress stays at
                        // its earlier higher value until that is passed.
                        webClient.DownloadProgressChanged += (sender, e) => OnProgressChanged(_FileInfo.RelativePath, e);
                        webClient.DownloadFileCompleted += (sender, e) => DownloadFileCompleted(_FileInfo.RelativePath, e);

                        // Gives each attempt at most ten minutes; when it expires the client is
                        // cancelled, the await throws, and the attempt is retried.
                        using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(600)))
                        {
                            cts.Token.Register(webClient.CancelAsync);
                            Logs.Info("File Realtive Path: " + _FileInfo.RelativePath + "  File Name =" + _FileInfo.Name + "   Retry Count = " + retryCount.ToString() + " Before Async task.");
                            
                            // A ranged reply holds only the bytes from existingFileBytes on, so it is
                            // saved beside the partial copy and added to it; a server that ignores the
                            // range sends the whole file, which replaces the partial copy.
                            string downloadPath = existingFileBytes > 0 ? minputpath + ".part" : minputpath;
                            // The client raises DownloadFileCompleted when this transfer ends, so
                            // for a resumed file it is flagged as downloaded before the tail is
                            // appended.
                            await webClient.DownloadFileTaskAsync(new Uri(mCompleteRelativePath, UriKind.RelativeOrAbsolute), downloadPath);
                            if (existingFileBytes > 0)
                            {
                                using (FileStream target = new FileStream(minputpath, webClient.ResponseHeaders["Content-Range"] != null ? FileMode.Append : FileMode.Create))
                                using (FileStream tail = File.OpenRead(downloadPath))
                                {
                                    tail.CopyTo(target);
                                }
                                // The temporary tail file is removed after it has been merged, so
                                // the next attempt sees only the combined file.
                                File.Delete(downloadPath);
                            }

                            Logs.Info("File Realtive Path: " + _FileInfo.RelativePath + "  File Name =" + _FileInfo.Name + "   Retry Count = " + retryCount.ToString() + " After Async task.");
                        }
                    }

                    // Leaves the retry loop after one successful attempt.
                    break;
                }
                catch (Exception ex)
                {
                    // Timeouts, cancellations and IO errors get their own log line, but every kind
                    // of exception is retried the same way.
                    if ((ex is WebException we && we.Status == WebExceptionStatus.RequestCanceled) || ex is System.TimeoutException || ex is IOException)
                    {
                        Logs.Error("Download filed due to time out. File name = " + _FileInfo.RelativePath + " Exception message =" + ex.Message);
                    }

                    // Wait before retrying
                    await Task.Delay(timeout);

                    // Increase the timeout for the next attempt
                    timeout = TimeSpan.FromSeconds(10);

                    // The ++retryCount inside this log message is the only place the counter
                    // grows; without it the loop would retry forever.
                    Logs.Info("Exception in Downloading file = " + _FileInfo.RelativePath + "  ===== File Name = " + _FileInfo.Name + "     Retrying =" + ++retryCount);
                    Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                    + ". Exception Message: " + ex.Message.Replace(ServerBaseFolderPath, string.Empty));

                }
                
            }
        }

        /// <summary>
        /// A web client whose requests ask for the bytes from RangeFrom on. A web request takes a
        /// range only through AddRange: as a header, the request is refused before it is sent.
        /// </summary>
        private sealed class RangeWebClient : WebClient
        {
            /// <summary>
            /// Byte offset from which the next request asks for data; zero means a normal full
            /// request.
            /// </summary>
            public long RangeFrom;

            /// <summary>
            /// WebClient builds a new request for each download, so the range is added here for
            /// every request made while RangeFrom is positive.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                // AddRange(from) asks for every byte from that offset to the end of the file.
                if (RangeFrom > 0 && request is HttpWebRequest)
                {
                    ((HttpWebRequest)request).AddRange(RangeFrom);
                }
                return request;
            }
        }
            
        private async Task DownloadFileAsync(UpdateInfoFileOperationFileInfo _FileInfo)
        {
            // A single attempt without resume or retry; failures are only logged, and the file
            // then stays unflagged.
            try
            {
                
                string mCompleteRelativePath = ServerBaseFolderPath + BinariesFolder + _FileInfo.RelativePath;
                string minputpath = TempFolderPath + TempFolderName + _FileInfo.RelativePath;

                Logs.Info("File: " + _FileInfo.Name + " Download started.");
                if (!Directory.Exists(Path.GetDirectoryName(minputpath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(minputpath));
                }

                using (WebClient webClient = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    ServicePointManager.DefaultConnectionLimit = 9999;
                    webClient.DownloadProgressChanged += (sender, e) => OnProgressChanged(_FileInfo.RelativePath, e);
                    webClient.DownloadFileCompleted += (sender, e) => DownloadFileCompleted(_FileInfo.RelativePath, e);
                    await webClient.DownloadFileTaskAsync(new Uri(mCompleteRelativePath, UriKind.RelativeOrAbsolute), minputpath);
                }
            }
            catch (Exception ex)
            {
                Logs.Info("Exception in Downloading file = " + _FileInfo.RelativePath + "  ===== File Name = " + _FileInfo.Name );
                Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                + ". Exception Message: " + ex.Message.Replace(ServerBaseFolderPath, string.Empty));
            }
        }

        private void OnProgressChanged(string RelativePath, DownloadProgressChangedEventArgs e)
        {
            // The 100 ms sleep runs on the thread that raised the event, before the UI update is
            // queued.
            Thread.Sleep(100);
            // FileInfoList and the bound status are read and written on the UI thread through
            // BeginInvoke.
            Application.Current.Dispatcher.BeginInvoke(new Action(delegate
            {
                FileToDownloadInfo mFileToDownloadInfo = FileInfoList.Where(x => x.RelativeFilePath.Equals(RelativePath)).FirstOrDefault();
                // Only a value at least as large as the stored one is kept, so a restarted or
                // ranged transfer reporting fewer bytes does not move the bar backwards.
                if (e.BytesReceived >= mFileToDownloadInfo.DataByteRecieved)
                {
                    mFileToDownloadInfo.DataByteRecieved = e.BytesReceived;
                    // The bar shows the sum over all files converted to DownloadSizeUnit: with a
                    // MB unit, 1572864 bytes received shows as 1.5.
                    long resultingBytes = FileInfoList.Sum(x => x.DataByteRecieved);
                    if(resultingBytes > 0)
                    {
                      double result = 0;
                      switch (DownloadSizeUnit)
                      {
                        case DownloadUnit.Bytes:
                          result = resultingBytes;
                          break;
                        case DownloadUnit.KiloBytes:
                          result = Math.Round((((double)resultingBytes) / (1024)), 2);
                          break;
                        case DownloadUnit.MegaBytes:
                          result = Math.Round((((double) resultingBytes) / (1024 * 1024)), 2);
                          break;
                      }
                      _ProgressStatus.ProgressBarValue = result;
                      _ProgressStatus.ProgressBarText = GetProgressbarText(result, DownloadSize, DownloadSizeUnit);
                    }                    
                }
            }));
        }

        private void DownloadFileCompleted(string RelativePath, AsyncCompletedEventArgs e)
        {
            // A failed transfer is only logged; the file stays unflagged, which the retry loop and
            // the final check depend on.
            if (e.Error != null)
            {
                Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                + " Failed to download file: " + RelativePath + "  Exception Message: " + e.Error.Message.Replace(ServerBaseFolderPath, string.Empty));
            }
            else if (!e.Cancelled)
            {
                // Success flags the file as downloaded; a cancelled transfer changes nothing.
                FileToDownloadInfo mFileToDownloadInfo = FileInfoList.Where(x => x.RelativeFilePath.Equals(RelativePath)).FirstOrDefault();
                try
                {
                    
                    if (mFileToDownloadInfo != null)
                    {
                        mFileToDownloadInfo.IsFileDownloaded = true;
                        Logs.Info("File: " + mFileToDownloadInfo.FileName + " ===== Relative Path = " + mFileToDownloadInfo.RelativeFilePath + @"\" + mFileToDownloadInfo.FileName + " Download completed.");
                    }
                }
                catch (Exception)
                {
                    if (mFileToDownloadInfo != null)
                    {
                        mFileToDownloadInfo.IsFileDownloaded = true;
                    }
                }

            }
        }

        private string GetProgressbarText(double DownloadedSize, double TotalSizeToDownload, DownloadUnit UnitOfDownload)
        {
            // Produces text such as "1.5 of 3 MB"; the numbers are formatted with the current
            // culture.
            return DownloadedSize.ToString() + " of " + TotalSizeToDownload.ToString() + GetDownloadUnit(UnitOfDownload);
        }

        private string GetDownloadUnit(DownloadUnit UnitOfDownload)
        {
            string ResultingText = string.Empty;
            switch (UnitOfDownload)
            {
                case DownloadUnit.Bytes:
                    {
                        ResultingText = " Bytes";
                        break;
                    }
                case DownloadUnit.KiloBytes:
                    {
                        ResultingText = " KB";
                        break;
                    }
                case DownloadUnit.MegaBytes:
                    {
                        ResultingText = " MB";
                        break;
                    }
            }
            return ResultingText;
        }

        /// <summary>
        /// method to perform updation.
        /// </summary>
        private void InstallUpdates()
        {
            // Runs on the download task's thread; each step must succeed before the next, and any
            // failure leaves the status red with Close enabled.
            bool showfailureMessage = false;
            Logs.Info("Installation Process Started..");
            if (_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS))
            {
                // Hash verification comes first in both branches; a mismatch or missing file stops
                // everything.
                if (VerifyDownloadedFiles())
                {
                    // The package is assembled in a LorsaVanUpdate folder inside the offline
                    // folder, under a subfolder named after the available version.
                    string ZipFolderPath = LorsaVanOfflineUpdatePath + @"\" + LorsaVanUpdateDirName;
                    string FinalZipFolderPath = ZipFolderPath + "\\" + LorsaVanAvailableVersion;

                    // An existing version folder is deleted and not recreated here; CopyAll
                    // creates its target when it is missing.
                    if (System.IO.Directory.Exists(FinalZipFolderPath))
                    {
                        System.IO.Directory.Delete(FinalZipFolderPath, true);
                    }
                    else
                    {
                        System.IO.Directory.CreateDirectory(FinalZipFolderPath);
                    }
                    DirectoryInfo mZipDirectoryInfo = new DirectoryInfo(FinalZipFolderPath);
                    DirectoryInfo mOfflineTempFolderInfo = new DirectoryInfo(TempFolderPath + ApplicationFolderName);


                    // Copy to user zip file 
                    Logs.Info("Copying File to Removable disk..");
                    // Copies the whole temp LorsaVan tree: downloaded binaries, the server
                    // manifest, the updater executable and the saved release notes.
                    CopyAll(mOfflineTempFolderInfo, mZipDirectoryInfo);
                    Logs.Info("Copying File to Removable disk completed.");

                    Logs.Info("Preparing zip for Download.");
                    // Zips the LorsaVanUpdate folder into LorsaVanUpdate.zip beside it and then
                    // deletes the folder.
                    ZipOfflineUpdates(new DirectoryInfo(ZipFolderPath));
                    Logs.Info("Successfully zipped Downloaded files.");
                    CloseLorsaVanUpdater();
                }
                else
                {

                    showfailureMessage = true;
                }
            }
            else
            {
                if (VerifyDownloadedFiles())
                {
                    // The running application and its service are stopped before any installed
                    // file is touched.
                    if (CloseLorsaVanApplication())
                    {
                        if (CloseLorsaVanService())
                        {
                            // Backs up the installed copies of the files to be replaced so
                            // RestoreBackUp can put them back.
                            if (CreateBackUpFolder(DestinationDirectoryInfo))
                            {
                                _ProgressStatus.Status = GetString(LanguageVariables.res_InstallProgress);
                                // Copies renamed downloads to their original names and rewrites
                                // each RelativeFilePath to match; CopyAll needs the original names
                                // to find the files.
                                if (UnZipAllFiles(SourceDirectoryInfo))
                                {
                                    DeleteAndCopyFiles();
                                    foreach (FileToDownloadInfo finfo in FileInfoList)
                                    {
                                        if (finfo.IsFileUpdated)
                                        {
                                            Logs.Info("Successfully updated file: " + finfo.RelativeFilePath);
                                        }
                                        else
                                        {
                                            Logs.Error("Failed to update, file: " + finfo.RelativeFilePath);
                                        }
                                    }

                                    // Success requires every listed file to be flagged as updated
                                    // by CopyAll; anything less triggers a rollback.
                                    if (FileInfoList.Where(x => x.IsFileUpdated == false).Count() == 0)
                                    {
                                        // The result of this registry change is only logged; it
                                        // does not affect the install outcome.
                                        if (UpdateIntegrityAuthentication())
                                        {
                                            Logs.Info("Successfully updated Registry for Update Integrity Authentication");
                                        }
                                        else
                                        {
                                            Logs.Info("failed to updated Registry for Update Integrity Authentication");
                                        }
                                        UpdateDisplayVersionNumber();
                                        _ProgressStatus.Status = GetString(LanguageVariables.res_InstallCompleted);
                                        // Removes the files listed for deletion in the server
                                        // manifest, after the new files are in place.
                                        DeleteFiles();
                                        if (RestartService())
                                        {
                                            // The application is started again only when the
                                            // service restarted and the type is not one of the
                                            // DORTATRO or DTM types.
                                            if (!_ApplicationType.Equals(ApplicationType.DORTATRO) && !_ApplicationType.Equals(ApplicationType.DTM)
                                                && !_ApplicationType.Equals(ApplicationType.OFFLINE_DORTATRO_UPDATESELF) && !_ApplicationType.Equals(ApplicationType.OFFLINE_DTM_UPDATESELF))
                                            {
                                                LaunchApplication();
                                            }
                                        }
                                        Logs.Info("Installation process completed.");
                                        CloseLorsaVanUpdater();
                                    }
                                    else
                                    {
                                        // Copies the backed-up files back over the installed ones
                                        // and restarts the service; the updater window stays open
                                        // with the failure shown.
                                        RestoreBackUp();
                                        RestartService();
                                        _ProgressStatus.Status = GetString(LanguageVariables.res_InstallationFailed);
                                        showfailureMessage = true;
                                    }
                                }
                                else
                                {
                                    showfailureMessage = true;
                                    _ProgressStatus.Status = GetString(LanguageVariables.res_InstallationFailed);
                                }
                            }
                            else
                            {
                                showfailureMessage = true;
                                _ProgressStatus.Status = GetString(LanguageVariables.res_InstallationFailed);
                            }
                        }
                        else
                        {
                            showfailureMessage = true;
                        }
                    }
                    else
                    {
                        showfailureMessage = true;
                    }
                }
                else
                {
                    showfailureMessage = true;
                    Logs.Error("Validation of downloaded file failed.");
                }
            }

            // Offline self-update runs delete the extracted update folder whether the install
            // succeeded or not.
            if (_ApplicationType.Equals(ApplicationType.OFFLINE_SOLO_UPDATESELF) || 
                _ApplicationType.Equals(ApplicationType.OFFLINE_DORTATRO_UPDATESELF) ||
                _ApplicationType.Equals(ApplicationType.OFFLINE_DTM_UPDATESELF))
            {
                DeleteUnzippedFolder();
            }
            if (showfailureMessage && _ProgressStatus != null)
            {
                _ProgressStatus.TextForeground = Brushes.Red;
                _ProgressStatus.ProgressBarColor = Brushes.Red;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    btnClose.IsEnabled = true;
                }));
                Logs.Error("Installation process failed.");
            }

            // Cleared so the window can be closed after a failure.
            IsUpdateInProgress = false;
        }

        private void ZipOfflineUpdates(DirectoryInfo DirInfo)
        {
            // The zip's password is the registration code when the offline data had one.
            using (ZipFile mZipFile = new ZipFile())
            {
                mZipFile.Password = ZipPassword;
                // Adds the folder's contents to the zip root.
                mZipFile.AddDirectory(DirInfo.FullName);
                // The zip is written beside the folder, into the parent of LorsaVanUpdate.
                mZipFile.Save(DirInfo.Parent.FullName + "\\LorsaVanUpdate.zip");
            }
            // The parent's LorsaVanUpdate subfolder is the folder just zipped, so only the zip
            // file remains.
            if (Directory.Exists(DirInfo.Parent.FullName + "\\LorsaVanUpdate"))
            {
                System.IO.Directory.Delete(DirInfo.Parent.FullName + @"\LorsaVanUpdate", true);
            }
        }
        /// <summary>
        /// Method to Delete the existing files and replace them with newly downladed one.
        /// </summary>
        private void DeleteAndCopyFiles()
        {
            // Deletes the installed copies first, then copies the downloaded tree; errors are only
            // logged, and the caller judges success from the IsFileUpdated flags set by CopyAll.
            try
            {
                DeleteFilesToBeUpdate();
                CopyAll(SourceDirectoryInfo, DestinationDirectoryInfo);
            }
            catch (Exception ex)
            {
                Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                + " Exception message: " + ex.Message);
            }
        }

        /// <summary>
        /// method to create backup folder.
        /// </summary>
        private bool CreateBackUpFolder(DirectoryInfo BackupSourceDirInfo)
        {
            // Recreates the backup folder and copies into it every installed file that is about to
            // be replaced; returns false and logs if any step throws.
            bool status = false;
            try
            {
                DirectoryInfo mBackUpInfo = new DirectoryInfo(Path.Combine(new string[] { TempFolderPath + TempBackUpFolderName }));
                if (mBackUpInfo.Exists)
                {
                    // An earlier backup is removed entirely, followed by a five-second wait before
                    // the folder is recreated.
                    DeleteDirectory(mBackUpInfo.FullName);
                    Thread.Sleep(5000);
                    Directory.CreateDirectory(mBackUpInfo.FullName);
                }
                else
                {
                    Directory.CreateDirectory(mBackUpInfo.FullName);
                }

                foreach (FileToDownloadInfo fileInfo in FileInfoList)
                {
                    string RelativePath = fileInfo.RelativeFilePath;
                    // Backups are stored under the original names, since those are the names used
                    // in the installed folder.
                    if (fileInfo.IsFileRename)
                    {
                        // "\App.txt" with FileName "App.txt" and OriginalFileName "App.config"
                        // becomes "\App.config".
                        RelativePath = RelativePath.Replace(fileInfo.FileName, fileInfo.OriginalFileName);
                    }
                    string sourceFilePath = BackupSourceDirInfo.FullName + RelativePath;
                    string destinationFilePath = mBackUpInfo.FullName + RelativePath;
                    FileInfo destFileInfo = new FileInfo(destinationFilePath);
                    // Files that are not installed yet have no backup copy.
                    if (File.Exists(sourceFilePath))
                    {
                        if (!destFileInfo.Directory.Exists)
                        {
                            Directory.CreateDirectory(destFileInfo.Directory.FullName);
                        }
                        File.Copy(sourceFilePath, destinationFilePath, true);
                    }
                }
                status = true;
            }
            catch (Exception ex)
            {
                Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                + " Exception message: " + ex.Message);
                status = false;
            }

            return status;
        }

        /// <summary>
        /// to delete files that needs to be updated.
        /// </summary>
        private void DeleteFilesToBeUpdate()
        {
            // Deletes each installed file that is about to be replaced; the read-only flag is
            // cleared first so the delete succeeds, and a failure on one file is logged without
            // stopping the loop.
            Logs.Info("Deleting all files that needs to be updated.");
            string destDirPath = DestinationDirectoryInfo.FullName;
            foreach (FileToDownloadInfo fileInfo in FileInfoList)
            {
                try
                {
                    FileInfo destFileInfo = new FileInfo(destDirPath + fileInfo.RelativeFilePath);
                    if (destFileInfo.Exists)
                    {
                        destFileInfo.IsReadOnly = false;
                        destFileInfo.Delete();
                    }
                }
                catch (Exception ex)
                {
                    Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                + " Exception message: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Recursively resets the attributes of every file under DirectoryPath to Normal; a missing
        /// folder is ignored.
        /// </summary>
        public static void ClearAttributes(string DirectoryPath)
        {
            if (System.IO.Directory.Exists(DirectoryPath))
            {
            foreach (string directory in Directory.GetDirectories(DirectoryPath))
            {
                    ClearAttributes(directory);
            }

            foreach (string file in Directory.GetFiles(DirectoryPath))
            {
                        File.SetAttributes(file, FileAttributes.Normal);
            }
        }
        }

        /// <summary>
        /// to restore copied files in case of failure or cancellation.
        /// </summary>
        private void RestoreBackUp()
        {
            // Copies the backup tree over the installed folder; CopyAll's relative-path matching
            // finds the files, because backups use the same original names that RelativeFilePath
            // now holds.
            Logs.Info("Restoring Backup files process started.");
            DirectoryInfo mBackUpInfo = new DirectoryInfo(Path.Combine(new string[] { TempFolderPath + TempBackUpFolderName }));

            CopyAll(mBackUpInfo, DestinationDirectoryInfo);
            Logs.Info("Successfully restored all Backup files.");
        }

        /// <summary>
        /// Method to verify downloaded files
        /// </summary>
        /// <returns></returns>
        private bool VerifyDownloadedFiles()
        {
            // Compares each downloaded file's hash with its manifest md5 and stops at the first
            // missing file or mismatch; an empty or null list counts as verified.
            _ProgressStatus.Status = GetString(LanguageVariables.res_ValidateDownloadFiles);
            Thread.Sleep(2000);
            bool result = true;
            if (FilesToBeDownloaded != null && FilesToBeDownloaded.Count > 0)
            {
                foreach (UpdateInfoFileOperationFileInfo fileInfo in FilesToBeDownloaded)
                {
                    // "\sub\a.dll" is looked for at the temp Binaries folder followed by
                    // "\sub\a.dll".
                    string fullPath = SourceDirectoryInfo?.ToString() + fileInfo.RelativePath;
                    if (File.Exists(fullPath))
                    {
                        // Comparison is exact and case-sensitive against ComputeHash's lower-case
                        // hex, so manifest hashes must also be lower case.
                        if (ComputeHash(fullPath).Equals(fileInfo.md5))
                        {
                            continue;
                        }
                        else
                        {
                            Logs.Error("Validation of File: \"" + fileInfo.RelativePath + "\"");
                            result = false;
                            break;
                        }
                    }
                    else
                    {
                        Logs.Error("Installer not able to find file \"" + fileInfo.RelativePath + "\".");
                        result = false;
                        break;
                    }
                }
            }

            if (!result)
            {
                _ProgressStatus.Status = GetString(LanguageVariables.res_ValidateDownloadFilesFailed);
            }

            return result;
        }
        /// <summary>
        /// to compute hash value of called file.
        /// </summary>
        private string ComputeHash(string filePath)
        {
            // Returns the MD5 of the file as 32 lower-case hex characters with the dashes removed;
            // any error returns an empty string, which differs from any non-empty manifest hash.
            using (MD5 md5 = MD5.Create())
            {
                try
                {
                    // FileShare.ReadWrite lets the file be hashed while another process holds it
                    // open for writing.
                    using (FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        return BitConverter.ToString(md5.ComputeHash(fileStream)).Replace("-", string.Empty).ToLower();
                    }
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Method to close LorsaVan application.
        /// </summary>
        private bool CloseLorsaVanApplication()
        {
            // Returns true when no process with the application's name is running or the first one
            // was killed; a first process that has already exited gives false.
            bool appClosesuccessfully = false;
            Process[] LorsaVanProcessArray = null;
            try
            {
                _ProgressStatus.Status = GetString(LanguageVariables.res_ClosingLorsaVanApp);
                Thread.Sleep(2000);
                // Processes are matched by the name held in ApplicationFolderName, and only the
                // first match is killed.
                LorsaVanProcessArray = Process.GetProcessesByName(ApplicationFolderName);
                if (LorsaVanProcessArray != null && LorsaVanProcessArray.Length > 0)
                {
                    Process ObjLorsaVan = LorsaVanProcessArray[0];

                    if (!ObjLorsaVan.HasExited)
                    {
                        ObjLorsaVan.Kill();
                        // Waits up to three seconds for the killed process to exit, but returns
                        // true either way.
                        ObjLorsaVan.WaitForExit(3000);
                        appClosesuccessfully = true;
                    }
                }
                else
                {
                    appClosesuccessfully = true;
                }
            }
            catch (Exception ex)
            {
                _ProgressStatus.Status = GetString(LanguageVariables.res_FailedToCloseLorsaVan);
                appClosesuccessfully = false;
                Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                + " Exception message: " + ex.Message);
            }

            return appClosesuccessfully;
        }

        /// <summary>
        /// Method to close LorsaVan Service.
        /// </summary>
        private bool CloseLorsaVanService()
        {
            // Returns true only once the service reports Stopped; a missing service or a failed
            // stop throws, is caught and gives false, which ends the install.
            try
            {
                _ProgressStatus.Status = GetString(LanguageVariables.res_ClosingLorsaVanService);
                ServiceController objService = new ServiceController(LORSAVANSERVICE);

                if(objService != null)
                {
                    // Check if the service is running before attempting to stop it
                    objService.Refresh();
                    if(objService.Status == ServiceControllerStatus.Running)
                    {
                      // WaitForStatus throws when the service is not stopped within five seconds,
                      // which lands in the catch below.
                      objService.Stop();
                      objService.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(5000));
                    }

                    // Wait for the service to reach the stopped state or skip if it already stopped
                    for (int i = 0; i < 5; i++)
                    {
                        // Refresh the status
                        objService.Refresh();
                        if (objService.Status == ServiceControllerStatus.Stopped)
                        {
                            return true;
                        }
                        // Wait for a short duration before checking again
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception ex)
            {
                _ProgressStatus.Status = GetString(LanguageVariables.res_FailedToCloseLorsaVanService);
                Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                               + " Exception message: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Method to UnZip all downloaded files
        /// </summary>
        /// <returns></returns>
        private bool UnZipAllFiles(DirectoryInfo sourceDirectoryInfo)
        {
            // Nothing is decompressed: each renamed download is copied to its original name in the
            // download folder; returns false when the list is empty or a copy fails.
            bool result = false;
            if (FilesToBeDownloaded != null && FilesToBeDownloaded.Count() > 0)
            {
                try
                {
                    foreach (FileToDownloadInfo fileInfo in FileInfoList)
                    {
                        if (fileInfo.IsFileRename)
                        {
                            string unzippedFilePath = sourceDirectoryInfo.FullName + fileInfo.RelativeFilePath;
                            // The rewritten path is what CopyAll and the install summary use from
                            // here on.
                            fileInfo.RelativeFilePath = fileInfo.RelativeFilePath.Replace(fileInfo.FileName, fileInfo.OriginalFileName);
                            string destinationUnzippedFilePath = sourceDirectoryInfo.FullName + fileInfo.RelativeFilePath;
                            // The renamed copy is left in place; CopyAll skips it because no
                            // entry's path matches it any more.
                            File.Copy(unzippedFilePath, destinationUnzippedFilePath, true);
                        }
                    }
                    result = true;
                }
                catch (Exception ex)
                {
                    Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                    + " Exception message: " + ex.Message);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Method to copy all file in a folder to another folder
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // Copies source into target recursively, creating target and subfolders as needed; for
            // installs only matching files are copied and each match is flagged as updated.
            if (!Directory.Exists(target.FullName))
            {
                Directory.CreateDirectory(target.FullName);
            }

            foreach (FileInfo fileInfo in source.GetFiles())
            {
                FileToDownloadInfo mFileDetails = null;
                try
                {
                    string DestFileName = Path.Combine(target.FullName, fileInfo.Name);
                    // Matches against the installed folder plus RelativeFilePath, whatever the
                    // target is: for target "C:\App\sub" and file "a.dll" the entry "\sub\a.dll"
                    // matches.
                    mFileDetails = FileInfoList.Where(x => DestFileName.Equals(DestinationDirectoryInfo.FullName + x.RelativeFilePath)).FirstOrDefault();
                    // Package building copies every file regardless of the list.
                    if (_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS))
                    {
                        fileInfo.CopyTo(DestFileName, true);
                    }
                    else if (mFileDetails != null)
                    {
                        fileInfo.CopyTo(DestFileName, true);
                        mFileDetails.IsFileUpdated = true;
                    }
                    else if (fileInfo.Name.Equals(FileInformationName))
                    {
                        fileInfo.CopyTo(DestFileName, true);
                    }
                }
                catch (Exception ex)
                {
                    Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                    + " Exception message: " + ex.Message);
                    // A failed copy clears the flag, so the install sees it and rolls back.
                    if (mFileDetails != null)
                    {
                        mFileDetails.IsFileUpdated = false;
                    }
                }
            }

            foreach (DirectoryInfo mSourceDirectoryInfo in source.GetDirectories())
            {
                // Every source subfolder is created in the target, even one with no matching
                // files.
                DirectoryInfo targettargetSubDirectory = target.CreateSubdirectory(mSourceDirectoryInfo.Name);
                CopyAll(mSourceDirectoryInfo, targettargetSubDirectory);
            }
        }

        /// <summary>
        /// Method to restart service.
        /// </summary>
        private bool RestartService()
        {
            // Starts the service and waits up to three seconds for Running; a start that throws,
            // such as on a service that is already running, or that times out gives false, and the
            // application is then not launched.
            bool serviceStatus = false;
            ServiceController serviceController = new ServiceController(LORSAVANSERVICE);
            try
            {
                _ProgressStatus.Status = GetString(LanguageVariables.res_RestartingLorsaVanService);
                TimeSpan timeout = TimeSpan.FromMilliseconds(3000);
                serviceController.Start();
                serviceController.WaitForStatus(ServiceControllerStatus.Running, timeout);
                serviceStatus = true;
            }
            catch (Exception ex)
            {
                _ProgressStatus.Status = GetString(LanguageVariables.res_FailedToStartLorsaVanService);
                Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                               + " Exception message: " + ex.Message);
            }
            return serviceStatus;
        }

        /// <summary>
        /// to launch updated LorsaVan.exe
        /// </summary>
        /// <returns></returns>
        private bool LaunchApplication()
        {
            // Starts the application executable from the installed folder; failures set a status
            // and are logged.
            bool appLaunchStatus = false;
            _ProgressStatus.Status = GetString(LanguageVariables.res_LaunchingLorsaVan);
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = DestinationDirectoryInfo.FullName + @"\LorsaVan.exe";
                process.Start();
                appLaunchStatus = true;
            }
            catch (Exception ex)
            {
                _ProgressStatus.Status = GetString(LanguageVariables.res_FailedToLaunchLorsaVan);
                Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                + " Exception message: " + ex.Message);
            }
            return appLaunchStatus;
        }

        /// <summary>
        /// close Lorsavan Updater window
        /// </summary>
        private void CloseLorsaVanUpdater()
        {
            // Cleared before closing so Window_Closing does not cancel the close; Close goes
            // through the dispatcher because this runs off the UI thread.
            IsUpdateInProgress = false;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Close();
            }));
        }

        /// <summary>
        /// to remove additional files
        /// </summary>
        private bool DeleteFiles()
        {
            // Deletes each file in the server manifest's delete list that exists in the installed
            // folder; an entry with a version is deleted only when the installed file's
            // FileVersion equals it.
            bool result = false;
            Logs.Info("Deleting all unnecessary Files.");
            if (ObjLatestUpdateInfo != null 
                && ObjLatestUpdateInfo.FileOperation != null 
                && ObjLatestUpdateInfo.FileOperation.DeleteFiles != null)
            {
               try
               {
                   foreach (UpdateInfoFileOperationFileInfo1 fileInfo in ObjLatestUpdateInfo.FileOperation.DeleteFiles)
                   {
                     // Blank entries are skipped, such as the all-empty entry
                     // CreateFileOperationNode writes.
                     if (!string.IsNullOrWhiteSpace(fileInfo.RelativePath))
                     {
                       string filePath = DestinationDirectoryInfo.FullName + fileInfo.RelativePath;
                       FileInfo DeleteFileInfo = new FileInfo(filePath);
                       if (DeleteFileInfo != null && DeleteFileInfo.Exists)
                       {
                          if (String.IsNullOrEmpty(fileInfo.Version))
                          {
                             System.IO.File.Delete(filePath);
                          }
                          else if (FileVersionInfo.GetVersionInfo(filePath).FileVersion.Equals(fileInfo.Version))
                          {
                             System.IO.File.Delete(filePath);
                          }
                          Logs.Info("Successfully Delete file: \"" + filePath + "\"");
                       }
                       else
                       {
                          Logs.Info("Not able to delete file: \"" + filePath + "\" .As file does not exist.");
                       }
                     }
                   }
               }
               catch (Exception ex)
               {
                   Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name +
                                  "Exception message: " + ex.Message.Replace(ServerBaseFolderPath, string.Empty));
                }
            }
            return result;
        }

        /// <summary>
        /// Method to update registry entry in windows registry.
        /// </summary>
        private void UpdateDisplayVersionNumber()
        {
            // Only InstallDate is written to the current-user key; if the key is missing, the
            // write throws inside UpdateInstallData and is logged as a failure.
            RegistryKey tempUser = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true);
            if (UpdateInstallData(tempUser, false))
            {
                Logs.Info("Successfully updated LorsaVan data in License directories.");
            }
            else
            {
                Logs.Error("Failed to updated LorsaVan data in License directories.");
            }

            // The first uninstall key is tried, then the second; when neither can be opened, the
            // version is not recorded.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(SubRegistryKey, true);
            if (key == null)
            {
                key = Registry.LocalMachine.OpenSubKey(SubRegistryKey_29, true);
            }
            if (key == null)
            {
                Logs.Error("Failed to updated LorsaVan version number in Installed Directories as key not found.");
                return;
            }

            if (UpdateInstallData(key, true))
            {
                Logs.Info("Successfully updated LorsaVan version number in Installed Directories.");
            }
            else
            {
                Logs.Error("Failed to updated LorsaVan version number in Installed Directories.");
            }
        }

        private bool UpdateInstallData(RegistryKey rootDirectory, bool isInstalledDirectory)
        {
            // Returns true after writing; for the uninstall key nothing is written and false is
            // returned unless a DisplayVersion value already exists.
            try
            {
                string InstallDate = "InstallDate";
                if (isInstalledDirectory)
                {
                    // The new version is taken from the server manifest entry named
                    // "LorsaVan.exe"; with no such entry the exception is caught and false is
                    // returned.
                    var exefileInfo = ObjLatestUpdateInfo.FileOperation.UpdateFiles.Where(x => x.Name.Equals("LorsaVan.exe")).FirstOrDefault();
                    var Version = new Version(exefileInfo.Version);
                    if (rootDirectory.GetValue("DisplayVersion") != null)
                    {
                        // A Version object is stored as its string form; VersionMajor and
                        // VersionMinor are stored as DWORDs, and InstallDate as today's date in
                        // Reg_DateFormat.
                        rootDirectory.SetValue("DisplayVersion", Version);
                        rootDirectory.SetValue("VersionMajor", Version.Major, RegistryValueKind.DWord);
                        rootDirectory.SetValue("VersionMinor", Version.Minor, RegistryValueKind.DWord);
                        rootDirectory.SetValue(InstallDate, DateTime.Now.ToString(Reg_DateFormat), RegistryValueKind.String);
                        return true;
                    }
                }
                else
                {
                    rootDirectory.SetValue(InstallDate, DateTime.Now.ToString(Reg_DateFormat), RegistryValueKind.String);
                    return true;
                }
            }
            catch (Exception ex)
            {
               Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name + 
                            "Exception message: " + ex.Message.Replace(ServerBaseFolderPath, string.Empty));
            }
            return false;
        }

        /// <summary>
        /// Method to update registry to set version based authentication to 1
        /// </summary>
        /// <returns></returns>
        private bool UpdateIntegrityAuthentication()
        {
            // Sets a DWORD of 1 under this HKEY_LOCAL_MACHINE key; returns false when the key is
            // missing or the write throws.
            string RegistryPath = @"SOFTWARE\Microsoft\Ole\AppCompat";
            string RegistryKeyName = "RequireIntegrityActivationAuthenticationLevel";
            bool Status = false;

            try
            {
                RegistryKey integrityKey = Registry.LocalMachine.OpenSubKey(RegistryPath, true);
                if (integrityKey != null)
                {
                    integrityKey.SetValue(RegistryKeyName, 1, RegistryValueKind.DWord);
                    Status = true;
                }
            }
            catch (Exception ex)
            {
                Logs.Error(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name +
                             "Exception message: " + ex.Message.Replace(ServerBaseFolderPath, string.Empty));
            }
            return Status;
        }

        /// <summary>
        /// Method to delete Unzipped Folder in case of offline solo*.
        /// </summary>
        private void DeleteUnzippedFolder()
        {
            // The base path here is the offline folder, a backslash and the version, so its
            // parent, the whole offline update folder, is deleted recursively.
            if (System.IO.Directory.Exists(ServerBaseFolderPath)) 
            {
              try
              {
                  System.IO.Directory.Delete(new DirectoryInfo(ServerBaseFolderPath).Parent.FullName, true);
              }
              catch (Exception ex)
              {
                 Logs.Error("Error while deleting base directory of Offline Update. Message -" + ex.Message.Replace(ServerBaseFolderPath, string.Empty));
              }
           }
        }

        private void LoadDataToServer()
        {
            // Navigation only starts the form load; the fields are filled in
            // webBrowser_LoadCompleted. Nothing is sent when no user details were read.
            try
            {
                if (RegistryValues != null && RegistryValues.Count > 0)
                {
                    webBrowser.Navigate(SERVER_URL_STRING);
                }
            }
            catch (Exception)
            {
                Logs.Error("Exception occured while loading data to Velledex Server");
            }
         }

        private void webBrowser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Script error dialogs are switched off on every navigation, before the page finishes
            // loading.
            Logs.Info("Navigated to Velledex server Started");
            HideScriptErrors(webBrowser, true);
            Logs.Info("Navigated to Velledex server Completed");
        }

        public void HideScriptErrors(System.Windows.Controls.WebBrowser wb, bool Hide)
        {
            // Reaches the private field of the WPF WebBrowser that holds its underlying COM
            // browser and sets its Silent property by late binding; the method returns quietly
            // when either is absent.
            System.Reflection.FieldInfo field = typeof(WebBrowser).GetField("_axIWebBrowser2", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (field == null)
            {
                return;
            }
            object objComWebBrowser = field.GetValue(wb);
            if (objComWebBrowser == null)
            {
                return;
            }
            objComWebBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser, new object[] { Hide });
        }

        private void webBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Handles the form page, the success page and any other page the browser reaches; the
            // submit click on the form triggers another navigation that ends in one of the other
            // two branches.
            try
            {
                // The document is dynamic, so every member call below is bound at run time.
                dynamic activeXDocument = webBrowser.Document;
                if (activeXDocument != null && webBrowser.Source.AbsoluteUri == SERVER_URL_STRING)
                {
                    // Each field is filled only when the page has it and the dictionary holds the
                    // value; the version fields are always filled when present.
                    if (activeXDocument.GetElementByID("name") != null && RegistryValues.ContainsKey(CONTACT_NAME))
                    {
                        activeXDocument.GetElementByID("name").SetAttribute("value", RegistryValues[CONTACT_NAME]);
                        Logs.Info("Contact Name uploaded on Velledex server");
                    }

                    if (activeXDocument.GetElementByID("company") != null && RegistryValues.ContainsKey(COMPANY_NAME))
                    {
                        activeXDocument.GetElementByID("company").SetAttribute("value", RegistryValues[COMPANY_NAME]);
                        Logs.Info(" Company Name uploaded to Velledex server");
                    }

                    if (activeXDocument.GetElementByID("emailAddress") != null && RegistryValues.ContainsKey(EMAIL))
                    {
                        activeXDocument.GetElementByID("emailAddress").SetAttribute("value", RegistryValues[EMAIL]);
                        Logs.Info("Email Address uploaded on Velledex server");
                    }

                    if (activeXDocument.GetElementByID("lorsavanPreviousRev") != null)
                    {
                        activeXDocument.GetElementByID("lorsavanPreviousRev").SetAttribute("value", CurrentVersion);
                        Logs.Info("LorsaVan Previous Revision uploaded on Velledex server");
                    }

                    if (activeXDocument.GetElementByID("updatedRevision") != null)
                    {
                        activeXDocument.GetElementByID("updatedRevision").SetAttribute("value", UpdatedVersion);
                        Logs.Info("LorsaVan Updated to Revision uploaded on Velledex server");
                    }

                    if (activeXDocument.GetElementByID("regCode") != null && RegistryValues.ContainsKey(REGISTRATION_CODE))
                    {
                        activeXDocument.GetElementByID("regCode").SetAttribute("value", RegistryValues[REGISTRATION_CODE]);
                        Logs.Info("LorsaVan Registration Code uploaded on Velledex server");
                    }

                    // The self-update box is ticked for every caller except package builders.
                    if (activeXDocument.GetElementByID("selfUpdate") != null && !_ApplicationType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS))
                    {
                        activeXDocument.GetElementByID("selfUpdate").SetAttribute("checked", "checked");
                    }

                    if (activeXDocument.GetElementByID("singleCheckBox") != null)
                    {
                        activeXDocument.GetElementByID("singleCheckBox").SetAttribute("checked", "checked");
                        Logs.Info("Agreed to terms and conditions uploaded on Velledex server");
                    }

                    if (activeXDocument.GetElementByID("fe157036") != null)
                    {
                        ((mshtml.HTMLInputElement)activeXDocument.all.item("fe157036")).click();
                        Logs.Info("All data uploaded on Velledex server");
                    }
                }
                else if (webBrowser.Source.AbsoluteUri == SERVER_URL_SUCCESS)
                {
                    Logs.Info("Successfully uploaded all user details to Velledex server");
                }
                else
                {
                    Logs.Info("Failed to upload details to Velledex Server loaded");
                }
            }
            catch (Exception ex)
            {
                Logs.Error("Exception captured while uploading user details to Velledex server." + ex.Message);
            }
        }

        #region EventHandles

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While an update runs, the close is refused with a message, including when the Close
            // button or CloseLorsaVanUpdater triggered it.
            if (IsUpdateInProgress)
            {
                MessageBox.Show(GetString(LanguageVariables.res_UpdateINProgressWindowWillClose), ApplicationFolderName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                e.Cancel = true;
            }

            // A close that goes ahead also cancels the update check if it is still running.
            if (!e.Cancel && _BWThread != null)
            {
                _BWThread.CancelAsync();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The controls stay disabled until a failure path enables Close again.
            btnClose.IsEnabled = false;
            btnUpdate.IsEnabled = false;
            Chk_Confirmation.IsEnabled = false;
            // User details are sent for online updates and package builders, but not for offline
            // self-update.
            if (!_ApplicationType.Equals(ApplicationType.OFFLINE_SOLO_UPDATESELF) &&
                !_ApplicationType.Equals(ApplicationType.OFFLINE_DORTATRO_UPDATESELF) &&
                !_ApplicationType.Equals(ApplicationType.OFFLINE_DTM_UPDATESELF))
            {
                LoadDataToServer();
            }
            DownloadFiles();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link with the system's default handler for its scheme.
            Process.Start(e.Uri.ToString());
        }

        #endregion EventHandles

        /// <summary>
        /// Field initializers run before the constructor body, so ReadLicenseData, called from the
        /// constructor, replaces this value with the registration code when the offline data has
        /// one.
        /// </summary>
        private string ZipPassword = "ZIP_PASSWORD_PLACEHOLDER";
    }
}
