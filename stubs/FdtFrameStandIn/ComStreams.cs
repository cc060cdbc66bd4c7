// Stand-in for the frame's persistence storage: an OLE stream (IStream) over memory and a property
// bag with its error log, as a frame hands them to IPersistStreamInit / IPersistPropertyBag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Jigfdt.COMInterop;

namespace FdtFrameStandIn
{
    /// <summary>The frame's storage stream for one DTM.</summary>
    public class FrameStream : UCOMIStream
    {
        private readonly MemoryStream _Memory = new MemoryStream();

        /// <summary>Puts the position back to the start, as a frame does before a load.</summary>
        public void Rewind()
        {
            _Memory.Position = 0;
        }

        public byte[] ToArray()
        {
            return _Memory.ToArray();
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = _Memory.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, read);
            }
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _Memory.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            long position = _Memory.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
            {
                Marshal.WriteInt64(plibNewPosition, position);
            }
        }

        public void SetSize(long libNewSize)
        {
            _Memory.SetLength(libNewSize);
        }

        public void CopyTo(UCOMIStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            byte[] buffer = new byte[cb];
            int read = _Memory.Read(buffer, 0, (int)cb);
            pstm.Write(buffer, read, pcbWritten);
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, read);
            }
        }

        public void Commit(int grfCommitFlags)
        {
        }

        public void Revert()
        {
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        /// <summary>Size is the whole stream.</summary>
        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG();
            pstatstg.type = 2;
            pstatstg.cbSize = _Memory.Length;
        }

        public void Clone(out UCOMIStream ppstm)
        {
            FrameStream clone = new FrameStream();
            byte[] bytes = _Memory.ToArray();
            clone._Memory.Write(bytes, 0, bytes.Length);
            clone._Memory.Position = _Memory.Position;
            ppstm = clone;
        }
    }

    /// <summary>The frame's property bag for one DTM. Reading a missing property fails.</summary>
    public class FramePropertyBag : UCOMIPropertyBag
    {
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public void Read(string pszPropName, out object pVar, UCOMIErrorLog pErrorLog)
        {
            if (!Properties.TryGetValue(pszPropName, out pVar))
            {
                FrameErrorLog log = pErrorLog as FrameErrorLog;
                if (log != null)
                {
                    log.Errors.Add(pszPropName);
                }
                throw new ArgumentException("No property " + pszPropName, "pszPropName");
            }
        }

        public void Write(string pszPropName, ref object pVar)
        {
            Properties[pszPropName] = pVar;
        }
    }

    /// <summary>The error log a frame hands to a property-bag load.</summary>
    public class FrameErrorLog : UCOMIErrorLog
    {
        public List<string> Errors { get; } = new List<string>();
    }
}
