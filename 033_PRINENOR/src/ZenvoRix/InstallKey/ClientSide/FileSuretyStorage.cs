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
        /// <summary>
        /// Null means OnPersistSurety and OnRestoreSurety fall back to SuretyFileName, which is
        /// built from the keyset name.
        /// </summary>
        private string filePath;

        public FileSuretyStorage()
        {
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
        /// Writes beside the executing assembly, not at App.GetAbsoultePath, so a relative FilePath
        /// is resolved against the assembly folder here. An existing file is overwritten.
        /// </summary>
        protected override void OnPersistSurety(string surety)
        {
            FileStream fileStream = null;
            string filename = FilePath;
            if (filename == null)
                filename = SuretyFileName;
            try
            {
                // CodeBase is a URI, so the path is unescaped before use; a space arrives as %20.
                UriBuilder uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                fileStream = new FileStream(Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path)) + "\\" + //Notice: Backslash added here.
                filename, FileMode.Create, FileAccess.Write);
                WriteSurety(fileStream, surety);
                fileStream.Close();
                // Clearing the reference stops the finally block from closing the stream a second
                // time.
                fileStream = null;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
        }

        /// <summary>
        /// Returns null when no file exists, so callers must tell "no license" apart from an empty
        /// one.
        /// </summary>
        protected override string OnRestoreSurety()
        {
            FileStream fileStream = null;
            string surety;
            string filename = FilePath;
            if (filename == null)
                filename = SuretyFileName;

            // The path goes through App.GetAbsoultePath, which can differ from the folder
            // OnPersistSurety writes to.
            filename = App.GetAbsoultePath(filename);

            Log.Info("License filePath: " + filename);
            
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
