/*
 * Holds the COM persistence target shared by the read and write managers: either a property bag
 * with its error log, or a stream, chosen by the constructor. Derived classes pick their backend
 * by which field is non-null. The stream constructor also records the stream's size.
 */
using Jigfdt.COMInterop;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SOLRELIO.DTM
{
    public class PersistManager : IDisposable
    {
        protected UCOMIPropertyBag _PropertyBag;
        protected UCOMIStream _Stream;
        protected UCOMIErrorLog _ErrorLog;
        protected int _IStreamSize;

        public PersistManager(UCOMIPropertyBag propertyBag, UCOMIErrorLog errorLog)
        {
            _PropertyBag = propertyBag;
            _ErrorLog = errorLog;
            _Stream = null;
        }

        public PersistManager(UCOMIStream stream)
        {
            _PropertyBag = null;
            _ErrorLog = null;
            // InitializeIStream is virtual and is called here, so a derived override runs before
            // the derived constructor body. ReadPersistManager parses the stream at this point.
            InitializeIStream(stream);
        }

        protected virtual void InitializeIStream(UCOMIStream stream)
        {
            _Stream = stream;

            // Get the Length of the Stream
            STATSTG stat = new STATSTG();
            
            _Stream.Stat(out stat, 0);
            // cbSize is narrowed to int, and ReadPersistManager uses this value as its read buffer
            // length.
            _IStreamSize = (int)stat.cbSize;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops the references; no COM release is made.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_ErrorLog != null)
                {
                    _ErrorLog = null;
                }

                if (_PropertyBag != null)
                {
                    _PropertyBag = null;
                }

                if (_Stream != null)
                {
                    _Stream = null;
                }
            }
        }
    }
}
