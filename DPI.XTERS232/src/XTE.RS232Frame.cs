/*
 * Holds one protocol frame: the operation byte, the object number split into high and low bytes,
 * the data length and the data payload. It also holds the start, zero and end marker bytes that
 * the request builders write around those fields in a fixed order. ComputedCRC, FrameCRC,
 * ResponseDataFrame and IsErrorFrame are plain stored values with no logic in this class.
 * DataLength is stored as given and is not derived from Data.
 */
using SOLRELIO.Core;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// This class defines the structure of the XTE. RS232 data block
    /// </summary>
    public class XTERS232Frame : SOLRELIOBase
    {
        #region Constructor

        /// <summary>
        /// Leaves all backing fields at their defaults; STX, ConstantZero and ETX still receive
        /// their initializer values.
        /// </summary>
        public XTERS232Frame()
        {

        }

        /// <param name="readWriteOperation"></param>
        /// <param name="objMSB"></param>
        /// <param name="objLSB"></param>
        /// <param name="dataLength"></param>
        /// <param name="data"></param>
        public XTERS232Frame(byte readWriteOperation, byte objMSB, byte objLSB, byte dataLength, byte[] data)
        {
            // Values are stored as given. The builders write DataLength and Data side by side
            // without comparing them, so the caller must keep the two consistent.
            ReadWriteOperation = readWriteOperation;
            ObjMSB = objMSB;
            ObjLSB = objLSB;
            DataLength = dataLength;
            Data = data;
        }

        #endregion

        #region Destructor
        #endregion

        #region Public & Protected Members

        #region Private Members

        private byte[] _data;
        private byte _objMSB;
        private byte _objLSB;
        private byte _readWriteOperation;
        private byte _dataLength;
        private int _frameCRC;
        private byte _computedCRC;
        private byte[] _responseDataFrame;
        private bool _ErrorFrame = false;
        #endregion 

        /// <summary>
        /// STX and ConstantZero are writable per instance while ETX is readonly; the builders emit
        /// STX and ConstantZero first and ETX last.
        /// </summary>
        public byte STX = 0x02;
        public byte ConstantZero = 0x00;
        public readonly byte ETX = 0x03;

        /// <summary>
        /// the data needs to be written normally resgiter values
        /// then the single value needs to be written
        /// </summary>
        public byte[] Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        public bool IsErrorFrame
        {
            get
            {
                return _ErrorFrame;
            }
            set
            {
                _ErrorFrame = value;
            }
        }

        public byte ComputedCRC { get { return _computedCRC; } set { _computedCRC = value; } }
        public byte ObjLSB { get { return _objLSB; } set { _objLSB = value; } }
        public byte ObjMSB { get { return _objMSB; } set { _objMSB = value; } }
        public int FrameCRC { get { return _frameCRC; } set { _frameCRC = value; } }
        public byte ReadWriteOperation { get { return _readWriteOperation; } set { _readWriteOperation = value; } }
        public byte DataLength { get { return _dataLength; } set { _dataLength = value; } }
        public byte[] ResponseDataFrame { get { return _responseDataFrame; } set { _responseDataFrame = value; } }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only the payload reference is dropped before base disposal; ResponseDataFrame and the
        /// other fields keep their values.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                Data = null;
            }

            base.Dispose(isDisposable);
        }

        #endregion
    }
}
