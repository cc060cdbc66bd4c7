/*
 * Stores the surety string in isolated storage instead of at a file path. Each persist or restore
 * gets a store from GetIsoStorage and returns it through ReleaseIsoStorage. GetIsoStorage gives
 * the StorageFile property when it is set, or else a freshly opened machine-scoped,
 * domain-isolated store. ReleaseIsoStorage disposes only a store it opened itself. The file name
 * inside the store is FilePath when set, otherwise the keyset-derived SuretyFileName. A restore
 * returns null when that file is absent.
 */
using System.IO;
using System.IO.IsolatedStorage;

namespace ZenvoRix.InstallKey.ClientSide
{
    /// <summary>
    ///     An implementation of <see cref = "StreamSuretyStorage" /> that can store and retrieve client surety from
    ///     IsolatedStorage.
    /// </summary>
    public class IsolatedSuretyStorage : StreamSuretyStorage
    {
        private string filePath;
        /// <summary>
        /// When the caller sets this store, it is used as-is and never disposed here, so the caller
        /// keeps ownership of it.
        /// </summary>
        private IsolatedStorageFile storageFile;

        public IsolatedSuretyStorage()
        {
            storageFile = null;
            filePath = null;
        }
        
        public IsolatedStorageFile StorageFile
        {
            get
            {
                return this.storageFile;
            }
            set
            {
                this.storageFile = value;
            }
        }

        public string FilePath
        {
            get
            {
                return this.filePath;
            }
            set
            {
                this.filePath = value;
            }
        }

        private string GetActualFileName()
        {
            // Falling back to SuretyFileName requires Initialize to have supplied a keyset name
            // first.
            if (FilePath == null)
                return SuretyFileName;
            return FilePath;
        }

        protected override void OnPersistSurety(string surety)
        {
            IsolatedStorageFile isoFile = GetIsoStorage();
            try
            {
                Stream isoStream = null;
                try
                {
                    // FileMode.Create replaces an existing surety file in the store.
                    isoStream = new IsolatedStorageFileStream(GetActualFileName(), FileMode.Create, FileAccess.Write, isoFile);
                    WriteSurety(isoStream, surety);
                    isoStream.Close();
                    isoStream = null;
                }
                finally
                {
                    if (isoStream != null)
                        isoStream.Close();
                }
            }
            finally
            {
                // Releasing in an outer finally disposes an opened store even when creating or
                // writing the stream fails.
                ReleaseIsoStorage(isoFile);
            }
        }

        protected override string OnRestoreSurety()
        {
            IsolatedStorageFile isoFile = GetIsoStorage();
            try
            {
                string actualFile = GetActualFileName();

                string surety = null;
                // Checking presence first lets a missing file produce null instead of an exception
                // from FileMode.Open.
                if (IsSuretyFilePresent(isoFile, actualFile))
                {
                    Stream isoStream = null;
                    try
                    {
                        isoStream = new IsolatedStorageFileStream(actualFile, FileMode.Open, FileAccess.Read, isoFile);
                        surety = ReadSurety(isoStream);
                        isoStream.Close();
                        isoStream = null;
                    }
                    finally
                    {
                        if (isoStream != null)
                            isoStream.Close();
                    }
                }

                return surety;
            }
            finally
            {
                ReleaseIsoStorage(isoFile);
            }
        }

        private bool IsSuretyFilePresent(IsolatedStorageFile isoFile, string fileName)
        {
            // GetFileNames treats the name as a search pattern, so the file counts as present only
            // when there is exactly one match. A name with wildcards that matches several files
            // counts as absent.
            string[] fileNames = isoFile.GetFileNames(fileName);
            if (fileNames.Length == 1)
                return true;
            return false;
        }

        private IsolatedStorageFile GetIsoStorage()
        {
            if (StorageFile != null)
                return StorageFile;
            // Opened fresh for each call. ReleaseIsoStorage disposes it, because StorageFile is
            // null in this case.
            return IsolatedStorageFile.GetMachineStoreForDomain();
        }

        private void ReleaseIsoStorage(IsolatedStorageFile isoFile)
        {
            // The decision depends on StorageFile at release time. It matches the choice
            // GetIsoStorage made only as long as the property is not changed in between.
            if (StorageFile == null)
                isoFile.Dispose();
        }
    }
}
