using System;
using System.IO;

using SOLRELIO.Util;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Reads four bytes and places each at the slot given by the selected byte order, so different
    /// device word orders all decode as one float.
    /// </summary>
    public class DeviceToHostFloatConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Protected Fields

        protected uint[] _FloatByteOrders;
        /// <summary>
        /// Nothing in this class changes it, so the first entry, full reversal, applies: read bytes
        /// 0x3F 0x80 0x00 0x00 become 1.0 on a little-endian host.
        /// </summary>
        protected int _FloatByteOrder = 0;

        #endregion Protected Fields

        #region Public Constructors

        public DeviceToHostFloatConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Must run before the first Convert; calling it again rebuilds the same table.
        /// </summary>
        public override void Initialize()
        {
            // Each entry packs four target indexes, one per byte, with the lowest byte for the
            // first byte read; 0x03020100 keeps the read order as is, 0x00010203 reverses it.
            _FloatByteOrders = new uint[] { 0x00010203, 0x02030001, 0x01000302, 0x03020100 };
        }

        /// <summary>
        /// Converts the message stream to an float value.
        /// </summary>
        /// <param name="messageStream">the message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult dataItem)
        {
            // For bytes b0 to b3 in read order the four entries build b3 b2 b1 b0, b1 b0 b3 b2, b2
            // b3 b0 b1 and b0 b1 b2 b3, the array BitConverter then reads.
            var FloatBytes = new byte[4];
            // Initialize must run before Convert, or the array is null; _FloatByteOrder must be
            // between 0 and 3.
            uint byteOrder = _FloatByteOrders[_FloatByteOrder];
            // ReadByte returns -1 at end of stream, which becomes 0xFF after the cast, so a short
            // message gives a wrong value and no exception.
            FloatBytes[(int)((byteOrder >> 0) & 0xff)] = (byte)messageStream.ReadByte();
            FloatBytes[(int)((byteOrder >> 8) & 0xff)] = (byte)messageStream.ReadByte();
            FloatBytes[(int)((byteOrder >> 16) & 0xff)] = (byte)messageStream.ReadByte();
            FloatBytes[(int)((byteOrder >> 24) & 0xff)] = (byte)messageStream.ReadByte();

            // BitConverter uses the host byte order, which is why the bytes are placed in order
            // first.
            dataItem.Value = BitConverter.ToSingle(FloatBytes, 0);
        }

        /// <summary>
        /// After Dispose the table is null, so a later Convert throws.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _FloatByteOrders = null;
            }

            base.Dispose(isDisposable);
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Any byte other than zero maps to true; end of stream (-1) is logged and also maps to true.
    /// </summary>
    public class DeviceToHostBoolConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostBoolConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the message stream to an bool value.
        /// </summary>
        /// <param name="messageStream">the message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult dataItem)
        {
            int iValue = messageStream.ReadByte();
            // The log text casts Tag to ConfigurationElement, so an empty stream with any other
            // Tag type throws instead of logging.
            if (iValue < 0) Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Device return negative value for " + ((SOLRELIO.Configuration.ConfigurationElement)dataItem.Tag).Name + " bit value = " + iValue);
            dataItem.Value = (iValue != 0) ? true : false;
        }

        #endregion Public Methods
    }

    public class DeviceToHostByteConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostByteConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the message stream to an byte value.
        /// </summary>
        /// <param name="messageStream">the message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult dataItem)
        {
            // At end of stream the -1 from ReadByte becomes 255.
            byte value = (byte)messageStream.ReadByte();
            dataItem.Value = value;
        }

        #endregion Public Methods
    }

    public class DeviceToHostSByteConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostSByteConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the message stream to an sbyte value.
        /// </summary>
        /// <param name="messageStream">the message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult dataItem)
        {
            // The sbyte cast keeps the sign (0xFF gives -1), but the value is stored as a short,
            // not an sbyte.
            short value = (sbyte)messageStream.ReadByte();
            dataItem.Value = value;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Big-endian: the first byte read is the high byte, so 0x01 0x2C gives 300.
    /// </summary>
    public class DeviceToHostInt16Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostInt16Converter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an int value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult dataItem)
        {
            short value = 0;

            for (int i = 0; i < 2; i++)
            {
                value <<= 8;
                // The (short) cast keeps ReadByte's int sign, so end of stream (-1) sets every bit
                // and the result is -1.
                value |= (short)messageStream.ReadByte();
            }

            // A high byte of 0x80 or above gives a negative value: 0xFF 0xFE gives -2.
            dataItem.Value = value;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Big-endian 24-bit value with no sign extension, so it ranges from 0 to 16,777,215; 0xFF 0xFF
    /// 0xFF gives 16,777,215, not -1.
    /// </summary>
    public class DeviceToHostInt24Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostInt24Converter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an int value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult dataItem)
        {
            int value = 0;

            for (int i = 0; i < 3; i++)
            {
                value <<= 8;
                // End of stream puts 0xFF in that place, the same as a real 0xFF byte.
                value |= (byte)messageStream.ReadByte();
            }

            // Stored as int; the value never exceeds 24 bits.
            dataItem.Value = value;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Big-endian; a first byte of 0x80 or above gives a negative int, so 0xFF 0xFF 0xFF 0xFE gives
    /// -2.
    /// </summary>
    public class DeviceToHostInt32Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostInt32Converter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an int value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult dataItem)
        {
            int value = 0;

            for (int i = 0; i < 4; i++)
            {
                value <<= 8;
                // Shifts never check for overflow, so the first byte's top bit lands in the sign
                // bit.
                value |= (byte)messageStream.ReadByte();
            }

            dataItem.Value = value;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// This class convert string value
    /// </summary>
    public class DeviceToHostStringConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostStringConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        /// <summary>
        /// Uses the whole buffer no matter where the stream position is, and reads it with code
        /// page 437.
        /// </summary>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult rtsACPItem)
        {
            byte[] buffer = messageStream.ToArray();
            string value = System.Text.Encoding.GetEncoding("437").GetString(buffer);
            // Embedded NUL characters are removed, so padded fields come back trimmed.
            rtsACPItem.Value = value.Replace("\0", string.Empty);
        }
        #endregion IDeviceToHostConverter Members
    }

    /// <summary>
    /// This class convert DateTime value
    /// </summary>
    public class DeviceToHostBCDDateConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostBCDDateConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }
        #region IDeviceToHostConverter Members

        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult rtsACPItem)
        {
            // Uses the whole buffer regardless of stream position, as the string converter does.
            byte[] buffer = messageStream.ToArray();
            int iResult = 0;
            string val = string.Empty;
            bool IsBinary = true;

            // A valid BCD byte never equals 0x2F, since its low nibble F is not a decimal digit,
            // so binary data cannot be mistaken for text.
            for (int i = 0; i < buffer.Length; i++)
            {
                // A '/' anywhere means the device sent the date as text; the bytes are reversed,
                // so the device sends the characters last to first.
                if (buffer[i].Equals((byte)47))  //47 Return is "/"
                {
                    Array.Reverse(buffer, 0, buffer.Length);
                    // The text keeps the device's characters; NULs are turned into spaces below.
                    val = System.Text.Encoding.ASCII.GetString(buffer);
                    IsBinary = false;
                    break;
                }
            }

            if (IsBinary)
            {
                // Fewer than three bytes throw IndexOutOfRangeException and a nibble above 9 fails
                // to parse, as 0x1A gives "1A"; both are caught and give an empty string.
                try
                {
                    // Each BCD byte's hex digits are read back as decimal: 0x24 gives 24. The year
                    // byte is at index 2 plus 2000, so bytes 0x15 0x06 0x24 give "06/15/2024".
                    iResult = (System.Convert.ToInt16(buffer[2].ToString("X")) + 2000);
                    //BCD to Date Time Format
                    val = System.Convert.ToInt16(buffer[1].ToString("X")).ToString("00") + "/" + System.Convert.ToInt16(buffer[0].ToString("X")).ToString("00") + "/" + (iResult.ToString());
                }
                catch
                { val = string.Empty; }
            }
            // NULs become spaces here, unlike the string converter, which removes them.
            rtsACPItem.Value = val.ToString().Replace("\0", " ");
        }
        #endregion IDeviceToHostConverter Members
    }

    /// <summary>
    /// This class convert Time value
    /// </summary>
    public class DeviceToHostBCDTimeConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        public DeviceToHostBCDTimeConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }
        #region IDeviceToHostConverter Members

        /// <summary>
        /// Three BCD bytes are read with seconds first and hours last; 0x30 0x15 0x09 gives
        /// "09:15:30".
        /// </summary>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult rtsACPItem)
        {
            // Uses the whole buffer regardless of stream position.
            byte[] buffer = messageStream.ToArray();
            int iResult = 0;
            string val = string.Empty;
            bool IsBinary = true;

            // A two-byte message has no hour; hours are shown as 00 and the bytes are read minutes
            // first, so 0x05 0x45 gives "00:05:45".
            if (messageStream.Length != 2)
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i].Equals((byte)47))  //47 Return is "/"
                    {
                        Array.Reverse(buffer, 0, buffer.Length);
                        val = System.Text.Encoding.ASCII.GetString(buffer);
                        IsBinary = false;
                        break;
                    }
                }

                if (IsBinary)
                {
                    try
                    {
                        // Hours come from the third byte, so a one-byte or empty message reaches
                        // the catch and gives an empty string.
                        iResult = System.Convert.ToInt16(buffer[2].ToString("X"));
                        //BCD to Date Time Format
                        val = iResult.ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[1].ToString("X")).ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[0].ToString("X")).ToString().PadLeft(2, '0');
                    }
                    catch
                    { val = string.Empty; }
                }
            }
            else
            {
                // This path never checks for '/', so two text digits such as "12" are read as
                // bytes 0x31 0x32 and give "00:31:32".
                try
                {
                    iResult = 0;
                    //BCD to Date Time Format
                    val = iResult.ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[0].ToString("X")).ToString().PadLeft(2, '0') + ":" + System.Convert.ToInt16(buffer[1].ToString("X")).ToString().PadLeft(2, '0');
                }
                catch
                { val = string.Empty; }
            }
            // NULs become spaces, matching the date converter.
            rtsACPItem.Value = val.ToString().Replace("\0", " ");
        }
        #endregion IDeviceToHostConverter Members
    }

    public class DeviceToHostUInt16Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostUInt16Converter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an int value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult dataItem)
        {
            // Big-endian unsigned: 0xFF 0xFE gives 65534. End of stream gives 0xFF through the
            // byte cast.
            ushort value = 0;

            for (int i = 0; i < 2; i++)
            {
                value <<= 8;
                value |= (byte)messageStream.ReadByte();
            }

            dataItem.Value = (UInt16)value;
        }

        #endregion Public Methods
    }

    public class DeviceToHostUInt32Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostUInt32Converter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an int value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult dataItem)
        {
            // Big-endian unsigned: 0x00 0x00 0x01 0x00 gives 256.
            uint value = 0;

            for (int i = 0; i < 4; i++)
            {
                value <<= 8;
                value |= (byte)messageStream.ReadByte();
            }

            dataItem.Value = (UInt32)value;
        }

        #endregion Public Methods
    }

    public class DeviceToHostDoubleConverter : DeviceToHostConverter, IDeviceToHostConverter
    {
        #region Public Constructors

        public DeviceToHostDoubleConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Converts the messaeStream to an double value.
        /// </summary>
        /// <param name="messageStream">The message stream to convert.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref RTSACPItemValueResult dataItem)
        {
            // Only seven bytes are read, into slots 7 down to 1; slot 0, the lowest byte on a
            // little-endian host, stays zero, so the value comes from the first seven big-endian
            // bytes.
            var DoubleBytes = new byte[8];
            int iDoubleBytes = 7;

            for (int i = 0; i < 7; i++)
            {
                // Any eighth byte in the stream is left unread; 0x3F 0xF0 followed by five zero
                // bytes gives 1.0.
                DoubleBytes[iDoubleBytes--] = (byte)messageStream.ReadByte();
            }

            dataItem.Value = BitConverter.ToDouble(DoubleBytes, 0);
        }

        #endregion Public Methods
    }
}
