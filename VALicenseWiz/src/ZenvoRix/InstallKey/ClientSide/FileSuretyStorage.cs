/*
 * Stores the surety string in a plain file. The path is the FilePath property when set, otherwise
 * the keyset-derived SuretyFileName, and it is passed through App.GetAbsoultePath for both writing
 * and reading. Reading returns null when the file does not exist, so a first run sees no surety
 * rather than an error.
 */
using SOLRELIO;
using SOLRELIO.Application;
using System;
using System.IO;
using System.Reflection;

namespace ZenvoRix.InstallKey.ClientSide
{
    /// <summary>
    ///     An implementation of <see cref = "StreamSuretyStorage" /> that can store and retrieve client surety from a
    ///     file.
    /// </summary>
    public class FileSuretyStorage : StreamSuretyStorage
    {
        private string filePath;

        public FileSuretyStorage()
        {
            // A null path means SuretyFileName is used, which requires Initialize to have set a
            // keyset name first.
            this.filePath = null;
        }

        public FileSuretyStorage(string filePath)
        {
            this.filePath = filePath;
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

        /// <summary>
        /// Writes to App.GetAbsoultePath of the file name, the same path OnRestoreSurety reads. An
        /// existing file is overwritten.
        /// </summary>
        protected override void OnPersistSurety(string surety)
        {
            FileStream fileStream = null;
            string filename = FilePath;
            if (filename == null)
                filename = SuretyFileName;
            try
            {
                fileStream = new FileStream(App.GetAbsoultePath(filename), FileMode.Create, FileAccess.Write);
                WriteSurety(fileStream, surety);
                // Closing inside the try and then nulling the variable means the finally block
                // closes the stream only when WriteSurety threw.
                fileStream.Close();
                fileStream = null;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
        }

        protected override string OnRestoreSurety()
        {
            FileStream fileStream = null;
            string surety;
            string filename = FilePath;
            if (filename == null)
                filename = SuretyFileName;

            filename = App.GetAbsoultePath(filename);

            // The resolved path is logged before the existence check, so the log shows where a
            // missing surety was looked for.
            Log.Info("License filePath: " + filename);
            
            // Only existence is checked here. A file that exists but cannot be opened still throws
            // from the FileStream constructor.
            if (!File.Exists(filename))
                return null;
            try
            {
                fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                surety = ReadSurety(fileStream);
                fileStream.Close();
                fileStream = null;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
            return surety;
        }
    }
}
