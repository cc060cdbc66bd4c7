/*
 * Reads persisted properties either from a COM property bag, one call per property, or from a
 * stream that is read and parsed once when the object is built. The stream text is UTF-8 records
 * of the form name###value@@@, as WritePersistManager writes them. It is split into the
 * PersistAttributes dictionary, which later Read calls look up. Read uses the bag whenever one was
 * given and the dictionary otherwise.
 */
using Jigfdt.COMInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SOLRELIO.DTM
{
    public class ReadPersistManager : PersistManager
    {
        private Dictionary<String, String> _PersistAttributes;

        public Dictionary<String, String> PersistAttributes
        {
            get { return _PersistAttributes; }
            set { _PersistAttributes = value; }
        }

        public ReadPersistManager(UCOMIPropertyBag propertyBag, UCOMIErrorLog errorLog)
            : base(propertyBag, errorLog)
        {
        }

        public ReadPersistManager(UCOMIStream stream)
            : base(stream)
        {
        }

        protected override void InitializeIStream(UCOMIStream stream)
        {
            base.InitializeIStream(stream);

            // Called from the base constructor, so the dictionary is filled before
            // ReadPersistManager's own constructor body runs.
            _PersistAttributes = ReadPersistantAttributes();
        }

        public bool Read(string propertyName, ref Object value)
        {
            bool retValue = false;
            // Reset first, so a failed stream lookup leaves the caller with null.
            value = null;

            if (_PropertyBag != null)
            {
                retValue = ReadFromPersistPropertyBag(propertyName, ref value);
            }
            else
            {
                // Also taken when the bag constructor received a null bag; with no dictionary,
                // that read logs and returns false.
                retValue = ReadFromPersistStream(propertyName, ref value);
            }

            return retValue;
        }

        private bool ReadFromPersistPropertyBag(string propertyName, ref Object value)
        {
            // The bag records its errors in the error log and fails the call.
            try
            {
                _PropertyBag.Read(propertyName, out value, _ErrorLog);
            }
            catch (Exception exception)
            {
                // A COM failure from the bag surfaces here as an exception and becomes a false
                // result.
                Log.Error(string.Format("PersistManager::ReadFromPersistPropertyBag: IPersistPropertyBag threw error : {0}", exception.Message));
                return false;
            }

            return true;
        }

        private bool ReadFromPersistStream(string propertyName, ref Object value)
        {
            bool retValue = false;
            if (_PersistAttributes != null && _PersistAttributes.ContainsKey(propertyName))
            {
                // Stream values are always strings: a value written as 42 is read back as the
                // string 42.
                value = _PersistAttributes[propertyName];
                retValue = true;
            }
            else
            {
                Log.Error(string.Format("PersistManager::ReadFromPersistStream: Failed to read {0} from IPersistStream", propertyName));
            }

            return retValue;
        }

        private string ReadPersistStream()
        {
            String result = String.Empty;
            Byte[] pByte = new Byte[_IStreamSize];
            // Reads from the stream's current position into a buffer of the size found at
            // construction. Passing IntPtr.Zero means the count actually read is not reported, and
            // the whole buffer is decoded.
            _Stream.Read(pByte, _IStreamSize, IntPtr.Zero);
            using (MemoryStream memoryStream = new MemoryStream(pByte))
            {
                result = UTF8Encoding.UTF8.GetString(memoryStream.ToArray());

                if (String.IsNullOrEmpty(result))
                {
                    Log.Error(string.Format("PersistManager::ReadPersistStream: Unable to get the data from the Stream {0}", memoryStream));
                }

                memoryStream.Close();
            }

            return result;
        }

        private Dictionary<String, String> ReadPersistantAttributes()
        {
            Dictionary<String, String> keyValues = new Dictionary<String, String>();

            String streamData = ReadPersistStream();

            // StringSplitOptions.None keeps empty entries: A###1@@@B###2@@@ gives A###1, B###2 and
            // a trailing empty string, which the next check skips.
            string[] keyValuePairs = streamData.Split(new String[] { "@@@" }, StringSplitOptions.None);
            if (keyValuePairs == null)
            {
                Log.Error(string.Format("PersistManager::ReadPersistantAttributes: Couldn't split the streamData, keyValuePairs pointer is Null"));
            }
            else
            {
                foreach (string keyValue in keyValuePairs)
                {
                    if (!String.IsNullOrEmpty(keyValue) && !String.IsNullOrEmpty(keyValue))
                    {
                        string[] keyValuesSplit = keyValue.Split(new String[] { "###" }, StringSplitOptions.None);

                        // Entries without ### are skipped, and a repeated key keeps its first
                        // value. Text after a second ### is dropped, so A###x###y gives A = x.
                        if (keyValuesSplit != null && keyValuesSplit.Count() >= 2 && !keyValues.ContainsKey(keyValuesSplit[0]))
                        {
                            keyValues.Add(keyValuesSplit[0], keyValuesSplit[1]);
                        }
                    }
                }
            }

            return keyValues;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_PersistAttributes != null)
                {
                    _PersistAttributes.Clear();
                    // After disposal, stream reads fail and log because the dictionary is gone;
                    // the base then drops the COM references.
                    _PersistAttributes = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
