/*
 * Writes persisted properties either into a COM property bag or onto a stream as UTF-8 text
 * records of the form name###value@@@, which ReadPersistManager splits back into pairs. Write
 * picks the bag when one was given and the stream otherwise, and fails with a log if neither
 * exists.
 */
using Jigfdt.COMInterop;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SOLRELIO.DTM
{
    public class WritePersistManager : PersistManager
    {
        public WritePersistManager(UCOMIPropertyBag propertyBag, UCOMIErrorLog errorLog)
            : base(propertyBag, errorLog)
        {
        }

        public WritePersistManager(UCOMIStream stream)
            : base(stream)
        {
        }

        public bool Write(string propertyName, Object value)
        {
            bool retValue = false;

            if (_PropertyBag != null)
            {
                retValue = WriteToPersistPropertyBag(propertyName, value);
            }
            else if (_Stream != null)
            {
                retValue = WriteToPersistStream(propertyName, value);
            }
            else
            {
                Log.Error("PersistManager::Write: Write Operation failed");
            }

            return retValue;
        }

        private bool WriteToPersistPropertyBag(string propertyName, Object value)
        {
            if (value == null || string.IsNullOrEmpty(propertyName))
            {
                Log.Error(string.Format("PersistManager::WriteToPersistPropertyBag: Failed to Write the Value {0} to the {1},Returning False", value, propertyName));
                return false;
            }

            // There is no exception handling here, so a bag error reaches the caller of Write
            // rather than becoming false.
            _PropertyBag.Write(propertyName, ref value);
            return true;
        }

        private bool WriteToPersistStream(string propertyName, Object value)
        {
            if (value == null || string.IsNullOrEmpty(propertyName))
            {
                Log.Error(string.Format("PersistManager::WriteToPersistStream: Failed to Write the Value {0} to the {1},Returning False", value, propertyName));
                return false;
            }

            // Write with DeviceTag and 42 appends DeviceTag###42@@@, the value going in as its
            // ToString text. A name or value containing ### or @@@ will not split back into the
            // same pair.
            string attribute = string.Format("{0}###{1}@@@", propertyName, value.ToString());
            Byte[] bytesToWrite = UTF8Encoding.UTF8.GetBytes(attribute);
            // Each call appends at the stream's current position, so properties accumulate in call
            // order. If a name is written twice, the reader keeps the first.
            _Stream.Write(bytesToWrite, bytesToWrite.Length, IntPtr.Zero);

            return true;
        }
    }
}
