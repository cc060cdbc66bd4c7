using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// COM stream over managed memory, used where the ole32 memory stream (CreateStreamOnHGlobal)
    /// is not available.
    /// </summary>
    internal class MemoryComStream : UCOMIStream
    {
        /// <summary>
        /// Read, Write and Seek share one position, as with an ole32 stream.
        /// </summary>
        private readonly MemoryStream _Memory = new MemoryStream();

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            // pcbRead may be null in COM, so the count is written only when a pointer is given. A
            // read at the end yields 0.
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
                // cb is reported in full, since MemoryStream.Write either writes all bytes or
                // throws.
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The cast relies on STREAM_SEEK_SET, CUR and END being 0, 1 and 2, the same values as
            // SeekOrigin Begin, Current and End.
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
            throw new NotSupportedException();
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

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG();
            // Type 2 is STGTY_STREAM. Only the type and size are filled in, and the other fields
            // stay at their defaults.
            pstatstg.type = 2;
            pstatstg.cbSize = _Memory.Length;
        }

        public void Clone(out UCOMIStream ppstm)
        {
            throw new NotSupportedException();
        }
    }
}
