/*
 * Implements ISuretyStorage by remembering the keyset name passed to Initialize and forwarding
 * PersistSurety and RestoreSurety to abstract hooks that subclasses implement over streams.
 * WriteSurety and ReadSurety move the surety text to and from a stream. SuretyFileName builds a
 * default file name from the keyset name, so Initialize must run before that name is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZenvoRix.InstallKey.ClientSide
{
    /// <summary>
    ///     An implementation of <see cref = "ISuretyStorage" /> that can store/restore a string using
    ///     a <see cref = "Stream" />
    /// </summary>
    public abstract class StreamSuretyStorage : ISuretyStorage
    {
        private string keysetName;

        protected StreamSuretyStorage()
        {
            keysetName = null;
        }

        #region ISuretyStorage Members

        public void Initialize(string keysetName)
        {
            this.keysetName = keysetName;
            // The name is stored before OnInitialize runs, so an override can already read
            // KeysetName.
            OnInitialize(keysetName);
        }

        protected virtual void OnInitialize(string keysetName)
        {
        }

        public void PersistSurety(string surety)
        {
            OnPersistSurety(surety);
        }

        public string RestoreSurety()
        {
            return OnRestoreSurety();
        }

        protected abstract void OnPersistSurety(string surety);

        protected abstract string OnRestoreSurety();
        #endregion

        protected string KeysetName
        {
            get
            {
                return this.keysetName;
            }
        }

        protected void WriteSurety(Stream stream, string surety)
        {
            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(stream);
                writer.Write(surety);
                writer.Flush();
                // Closing the writer also closes the stream that was passed in, so callers cannot
                // use that stream afterwards.
                writer.Close();
                writer = null;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        protected string ReadSurety(Stream stream)
        {
            TextReader reader = null;
            string surety;
            try
            {
                // StreamWriter and StreamReader both default to UTF-8, so text written by
                // WriteSurety reads back unchanged. Closing the reader also closes the stream.
                reader = new StreamReader(stream);
                surety = reader.ReadToEnd();
                reader.Close();
                reader = null;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return surety;
        }

        protected string SuretyFileName
        {
            get
            {
                List<char> invalidFileChars = new List<char>(Path.GetInvalidFileNameChars());
                StringBuilder stringBuilder = new StringBuilder();
                string name = KeysetName;
                // Each character the platform forbids in file names is dropped. For example, on
                // Windows the keyset My:Keyset/1 becomes MyKeyset1.dat. A null KeysetName makes
                // name.Length throw NullReferenceException.
                for (int index = 0, length = name.Length; index < length; ++index)
                {
                    char t = name[index];
                    if (!invalidFileChars.Contains(t))
                        stringBuilder.Append(t);
                }
                stringBuilder.Append(".dat");
                return stringBuilder.ToString();
            }
        }
    }
}
