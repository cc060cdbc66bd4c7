/*
 * Serializes a frame into a write request. It writes the start byte, zero byte, operation, data
 * length, object high and low bytes, then the whole Data payload, a checksum over everything
 * written so far, and the end byte. An IndexOutOfRangeException is logged, and whatever bytes were
 * written before it are returned; other exceptions propagate.
 */
using System;
using System.IO;
using SOLRELIO.Definitions;
using SOLRELIO.Util;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Builds an XTERS232 write request message.
    /// </summary>
    public class XTERS232WriteRequestMessageBuilder : IXTERS232MessageBuilder
    {
        #region Public & Protected Members

        /// <summary>
        /// Builds the XTERS232 message.
        /// </summary>
        /// <param name="frame">The frame to write.</param>
        /// <param name="isFirmwareRead">Not used for write requests.</param>
        /// <returns>
        /// Returns the bytes.
        /// </returns>
        public byte[] BuildMessage( XTERS232Frame frame, bool isFirmwareRead)
        {
            // Created before the try so the partial content can still be returned after the catch.
            var XTERS232Message = new MemoryStream();
            try
            {
                Guard.ArgumentNotNull(frame, "frame");

                XTERS232Message.WriteByte(frame.STX);
                XTERS232Message.WriteByte(frame.ConstantZero);
                XTERS232Message.WriteByte(frame.ReadWriteOperation);
                XTERS232Message.WriteByte(frame.DataLength);
                XTERS232Message.WriteByte(frame.ObjMSB);
                XTERS232Message.WriteByte(frame.ObjLSB);
                XTERS232Message.Write(frame.Data, 0, frame.Data.Length);
                // The checksum must be computed before it and ETX are appended; with two data
                // bytes it spans the six header bytes plus two, eight bytes in all.
                var computedCRC = XTERS232Helper.XTERS232ComputeCRC(XTERS232Message.ToArray(), 0, (int)XTERS232Message.Length);
                XTERS232Message.WriteByte(computedCRC);
                XTERS232Message.WriteByte(frame.ETX);
            }
            catch (System.IndexOutOfRangeException e)
            {
                Log.ErrorException("IndexOutOfRangeException", e);
            }

            return XTERS232Message.ToArray();
        }

        #endregion
    }
}
