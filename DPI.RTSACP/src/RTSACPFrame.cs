using SOLRELIO.Util;
using SOLRELIO.Core;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// This class denotes an RTSACP frame
    /// </summary>
    public class RTSACPFrame : SOLRELIOBase
    {
        #region Fields

        /// <summary>
        /// The payload is held by reference. The setter neither copies it nor checks its length
        /// against DataLength or DataCount.
        /// </summary>
        private byte[] _data;
        /// <summary>
        /// DataCount is a byte, so it holds at most 255. DataLength is an int and is set
        /// independently of it.
        /// </summary>
        private byte _dataCount;
        private byte _readWriteOperation;
        private int _dataLength;
        /// <summary>
        /// The CRC is only stored here. Nothing in this class computes or checks it against Data.
        /// </summary>
        private uint _frameCRC;
        private byte _function;
        private short _address;
        /// <summary>
        /// The flags and codes below start at false or 0. A frame built by either constructor is
        /// therefore a non-error, unencrypted, non-firmware frame until told otherwise.
        /// </summary>
        private bool _ErrorFrame = false;
        private byte _SlaveAddress = 0;
        private short _quantity = 0;
        private bool _isEncryptionOn = false;
        private bool _isFirmwareDownloadFrame = false;
        /// <summary>
        /// ErrorCode is not tied to IsErrorFrame. Clearing the flag leaves the last code in place.
        /// </summary>
        private byte _errorCode = 0;
        private bool _IsWriteCommand=false;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Leaves ReadWriteOperation at 0, which the setter's assertion would reject.
        /// </summary>
        public RTSACPFrame()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPFrame"/> class.
        /// </summary>
        /// <param name="readWriteOperation">The read write operation.</param>
        /// <param name="objMSB">The object MSB.</param>
        /// <param name="objLSB">The object LSB.</param>
        /// <param name="dataLength">Length of the data.</param>
        /// <param name="data">The data.</param>
        public RTSACPFrame(byte readWriteOperation, byte objMSB, byte objLSB, byte dataLength, byte[] data)
        {
            // Setting the property rather than the field runs the debug assertion on the value
            // passed in.
            ReadWriteOperation = readWriteOperation;
            // The two object bytes form a big-endian 16-bit address. For example, MSB 0x12 and LSB
            // 0x34 give 0x1234 = 4660. Because the cast is to a signed short, MSB 0xFF and LSB
            // 0xFE give 0xFFFE, which is stored as -2.
            Address = (short)((objMSB << 8) | objLSB);
            // The byte widens to an int here, so DataLength from this constructor is always 0 to
            // 255.
            DataLength = dataLength;
            // The caller's array is kept as given. Later changes to it are visible through Data.
            Data = data;
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }
        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public short Address
        {
            // Addresses of 0x8000 and above read back as negative numbers, so cast to ushort
            // before comparing or printing them as unsigned.
            get { return _address; }
            set { _address = value; }
        }
        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>
        /// The quantity.
        /// </value>
        public short Quantity
        {
            // Quantity is a signed short, so counts above 32767 cannot be stored.
            get { return _quantity; }
            set { _quantity = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is error frame.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is error frame; otherwise, <c>false</c>.
        /// </value>
        public bool IsErrorFrame
        {
            get { return _ErrorFrame; }
            set { _ErrorFrame = value; }
        }



        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public byte ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        /// <summary>
        /// Gets or sets the error check.
        /// </summary>
        /// <value>
        /// The error check.
        /// </value>
        public uint FrameCRC
        {
            get
            {
                return _frameCRC;
            }

            set
            {
                _frameCRC = value;
            }
        }        

        /// <summary>
        /// RTSACP Read Write Operation
        /// </summary>
        public byte ReadWriteOperation
        {
            get
            {
                return _readWriteOperation;
            }
            set
            {
                // Only 0x01 and 0x02 are accepted, and only in debug builds.
                System.Diagnostics.Debug.Assert(value == 0x01 || value == 0x02);

                // In release builds the assertion is compiled out, so any byte, including 0, is
                // stored.
                _readWriteOperation = value;
            }
        }

        /// <summary>
        ///  RTSACP data length
        /// </summary>
        public int DataLength
        {
            get
            {
                return _dataLength;
            }

            set
            {
                _dataLength = value;
            }
        }

        /// <summary>
        /// Gets or sets the slave address.
        /// </summary>
        /// <value>
        /// The slave address.
        /// </value>
        public byte SlaveAddress
        {
            get
            {
                return _SlaveAddress;
            }

            set
            {
                _SlaveAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets the function.
        /// </summary>
        /// <value>
        /// The function.
        /// </value>
        public byte Function
        {
            get
            {
                return _function;
            }

            set
            {
                _function = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is encryption on.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is encryption on; otherwise, <c>false</c>.
        /// </value>
        public bool IsEncryptionOn
        {
            get
            {
                return _isEncryptionOn;
            }

            set
            {
                _isEncryptionOn = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is firmware download frame.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is firmware download frame; otherwise, <c>false</c>.
        /// </value>
        public bool IsFirmwareDownloadFrame
        {
            get
            {
                return _isFirmwareDownloadFrame;
            }

            set
            {
                _isFirmwareDownloadFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets the data count.
        /// </summary>
        /// <value>
        /// The data count.
        /// </value>
        public byte DataCount
        {
            get
            {
                return _dataCount;
            }

            set
            {
                _dataCount = value;
            }
        }

        /// <summary>
        /// IsWriteCommand is a separate flag. Nothing here keeps it in step with
        /// ReadWriteOperation.
        /// </summary>
        public bool IsWriteCommand
        {
            get
            {
                return _IsWriteCommand;
            }
            set
            {
                _IsWriteCommand = value;
            }
        }
        #endregion Properties

        #region Overrides

        /// <summary>
        /// Derived class should override this method to dispose/cleanup the resources allocated in the derived context.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Drops the payload reference on explicit dispose only.
                Data = null;
            }

            // The base dispose runs after Data has been released.
            base.Dispose(isDisposable);
        }

        #endregion Overrides

    }
}
