/*
 * Serializes one RTSACPItemValue at a time into a device's raw byte layout, with one converter
 * class per device data type. Each Convert reads item.Value, and for the string-like types also
 * item.Tag.Length, and converts it through System.Convert, BitConverter or ASCII encoding. It then
 * appends the bytes at the MemoryStream's current position, so the caller fixes field order by the
 * order of its calls. Most multi-byte integer converters write the most significant byte first,
 * while the float converter takes its byte order from a table built in Initialize, which has to
 * run before its Convert. Bad or out-of-range values surface as the framework's conversion
 * exceptions, which nothing here replaces.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using Ninject;

using SOLRELIO.Common;
using SOLRELIO.Util;
namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Returns Device Raw Float Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>

    public class HostToDeviceFloatConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region class variables

        /// <summary>
        /// Four byte-order patterns, one packed into each uint: byte k, counted from the low end,
        /// is the index into BitConverter's output that is written k-th. The array is null until
        /// Initialize runs and again after Dispose.
        /// </summary>
        protected uint[] _FloatByteOrders;
        /// <summary>
        /// Selects the _FloatByteOrders entry that Convert uses; 0 picks the fully reversed order,
        /// and a value outside 0–3 makes Convert throw IndexOutOfRangeException.
        /// </summary>
        protected int _FloatByteOrder = 0;

        #endregion class variables

        #region Ctors

        public HostToDeviceFloatConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }

        #endregion ctors

        #region IHostToDeviceConverter Members
        public override void Initialize()
        {
            // Decoded, the entries write source bytes [3,2,1,0], [1,0,3,2], [2,3,0,1] and
            // [0,1,2,3]; on a little-endian host entry 0 gives big-endian and entry 3 keeps
            // little-endian order.
            _FloatByteOrders = new uint[4] { (uint)0x00010203, (uint)0x02030001, (uint)0x01000302, (uint)0x03020100 };
        }

        /// <summary>
        /// Interpret float value of RTSACPItem as 4 byte data in the selected byte order
        /// </summary>
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
			// The value goes through ToSingle, so a double input is rounded to single precision
			// before its four IEEE 754 bytes are taken in host order.
			var localInt = BitConverter.GetBytes(System.Convert.ToSingle(rtsACPItem.Value));
			var byteOrder = _FloatByteOrders[_FloatByteOrder];
			// With order 0, 1.0f (host bytes 00 00 80 3F on a little-endian machine) is written as
			// 3F 80 00 00.
			memStream.WriteByte(localInt[byteOrder & 0xFF]);
			memStream.WriteByte(localInt[(byteOrder >> 8) & 0xFF]);
			memStream.WriteByte(localInt[(byteOrder >> 16) & 0xFF]);
			// No mask is needed here, since shifting a uint right by 24 leaves only its top byte.
			memStream.WriteByte(localInt[(byteOrder >> 24)]);
        }

        #endregion

        #region IDisposable Support
        /// <summary>
        /// Releases the byte-order table; Convert on a disposed instance fails with
        /// NullReferenceException until Initialize builds the table again.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _FloatByteOrders = null;
            }
        }
        #endregion
    }

    /// <summary>
    /// Returns Bool Device Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>

    public class HostToDeviceBoolConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region ctors
        public HostToDeviceBoolConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // The strings "1" and "0" are matched first because Convert.ToBoolean rejects them as
            // text. Everything else, such as "True", "false" or a non-zero number, goes through
            // Convert.ToBoolean, which throws FormatException for other text. A null Value fails
            // at ToString.
            if (rtsACPItem.Value.ToString() == "1" ||
                rtsACPItem.Value.ToString() == "0")
            {
                var value = rtsACPItem.Value.ToString() == "1" ? true : false;
                memStream.WriteByte(value ? (byte)1 : (byte)0);
            }
            else
            {
                memStream.WriteByte(System.Convert.ToBoolean(rtsACPItem.Value) ? (byte)1 : (byte)0);
            }
        }
        #endregion
    }

    /// <summary>
    /// Returns Byte Device Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>

    public class HostToDeviceByteConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region ctors
        public HostToDeviceByteConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // Accepts 0–255; larger or negative values throw OverflowException, and a fractional
            // value is rounded by Convert.ToByte.
            memStream.WriteByte(System.Convert.ToByte(rtsACPItem.Value));
        }
        #endregion
    }
    /// <summary>
    /// Returns 2 byte Int Device Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>

    public class HostToDeviceInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region ctors
        public HostToDeviceInt16Converter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // The value is formatted in base 2 and parsed back, which yields the same Int16: for
            // -2 the text is fifteen 1s followed by a 0, and parsing it gives -2 again. Inputs
            // outside -32768..32767 throw OverflowException at the first ToInt16.
            var bi = System.Convert.ToString(System.Convert.ToInt16(rtsACPItem.Value), 2);
            Int16 value = System.Convert.ToInt16(bi, 2);
            // High byte first; masking after the arithmetic shift keeps eight bits, so -2 is
            // written as FF FE and 0x1234 as 12 34.
            memStream.WriteByte((byte)((value >> 8) & 0xFF));
            memStream.WriteByte((byte)(value & 0xFF));
        }
        #endregion
    }

    public class HostToDeviceSByteConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region ctors
        public HostToDeviceSByteConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // Read through Int16, so any value from -32768 to 32767 is accepted. The byte cast
            // keeps only the low eight bits, giving FF for -1 and 2C for 300 rather than an
            // overflow error.
            Int16 bi = System.Convert.ToInt16(rtsACPItem.Value);
            memStream.WriteByte((byte)(bi));
        }
        #endregion
    }
    /// <summary>
    /// Returns 3 byte Int Device Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>

    public class HostToDeviceInt24Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region ctors
        public HostToDeviceInt24Converter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // Only the low 24 bits are sent, most significant first: 0x123456 becomes 12 34 56, -1
            // becomes FF FF FF, and any higher bits are dropped without an error.
            var value = System.Convert.ToInt32(rtsACPItem.Value);
            memStream.WriteByte((byte)((value >> 16) & 0xFF));
            memStream.WriteByte((byte)((value >> 8) & 0xFF));
            memStream.WriteByte((byte)(value & 0xFF));
        }
        #endregion
    }

    /// <summary>
    /// Returns 4 byte Int Device Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>
    public class HostToDeviceInt32Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region ctors
        public HostToDeviceInt32Converter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            var value = System.Convert.ToInt32(rtsACPItem.Value);
            // Big-endian order, where the byte cast alone keeps the low eight bits of each shift:
            // 0x01020304 is written 01 02 03 04 and -1 as FF FF FF FF.
            memStream.WriteByte((byte)((value >> 24)));
            memStream.WriteByte((byte)((value >> 16) & 0xFF));
            memStream.WriteByte((byte)((value >> 8) & 0xFF));
            memStream.WriteByte((byte)(value & 0xFF));
        }
        #endregion
    }
    public class HostToDeviceStringConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceStringConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // ASCIIEncoding turns characters outside 7-bit ASCII into '?', and Convert.ToString
            // makes a null Value an empty string.
            ASCIIEncoding asciiEnc = new ASCIIEncoding();
            byte[] data = asciiEnc.GetBytes(System.Convert.ToString(rtsACPItem.Value));
            // The text is written in full even when it is longer than Tag.Length, so only shorter
            // values end at the fixed field size; "AB" with a Tag.Length of 5 becomes 41 42 00 00
            // 00.
            memStream.Write(data, 0, data.Length);
			// Pad with zeros up to the fixed length of the tag
			if (data.Length < rtsACPItem.Tag.Length)
			{
				for (int memIndex = data.Length; memIndex < rtsACPItem.Tag.Length; memIndex++)
				{
					memStream.WriteByte((byte)0);
				} // End for
			}
		}
    }
    /// <summary>
    /// Need to reverse the bytes and get result, For ex: say incoming value 1234, the result is 34 12
    /// </summary>
    public class HostToDeviceSmartCodeStringConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceSmartCodeStringConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // GetSmartCode always returns 12 bytes holding six 16-bit numbers in host order. The
            // loop below swaps each pair, so on a little-endian host every number leaves high byte
            // first.
            byte[] smartCode = GetSmartCode(rtsACPItem.Value.ToString());
            
            byte[] bytesToAppendToStream = new byte[smartCode.Length];
            int bArrayIndx = 0;
            // Steps two bytes at a time; the 12-byte input never leaves an odd byte over.
            for (int count = 0; count <= smartCode.Length - 2; count += 2)
            {
                bytesToAppendToStream[bArrayIndx] = smartCode[count + 1];
                bytesToAppendToStream[bArrayIndx + 1] = smartCode[count];
                bArrayIndx += 2;
            }

            memStream.Write(bytesToAppendToStream, 0, bytesToAppendToStream.Length);

            // Pad with zeros up to the fixed length of the tag
            if (bytesToAppendToStream.Length < rtsACPItem.Tag.Length)
            {
                for (int memIndex = bytesToAppendToStream.Length; memIndex < rtsACPItem.Tag.Length; memIndex++)
                {
                    memStream.WriteByte((byte)0);
                }
            }
        }

        /// <summary>
        /// Packs 18 base-36 characters (0–9, then A–Z as 10–35) into six 16-bit numbers, three
        /// characters each. Shorter input is padded with leading zeros, and only the first 18
        /// characters of longer input are used.
        /// </summary>
        private byte[] GetSmartCode(string userEntry)
        {
            userEntry = userEntry.PadLeft(18, '0');
            string tempSmartCode = string.Empty;

            // Moves 3-character groups from the front of userEntry to the front of tempSmartCode,
            // which reverses group order: groups G1..G6 become G6 G5 G4 G3 G2 G1, while characters
            // inside each group keep their order.
            for (int i = 0; i < 6; i++)
            {
                tempSmartCode = userEntry.Substring(0, 3) + tempSmartCode;
                userEntry = userEntry.Substring(3);
            }

            // Upper-casing makes lower-case letters map like capitals; characters other than
            // digits and letters give values outside 0–35, because the subtraction wraps in the
            // byte cast.
            var SmartCodeChar = Encoding.ASCII.GetBytes(tempSmartCode.ToUpper());
            var smartCodeNum = new byte[18];
            for (int i = 0; i < smartCodeNum.Length; i++)
            {
                if (i < SmartCodeChar.Length)
                {
                    if (SmartCodeChar[i] >= 0x30 && SmartCodeChar[i] <= 0x39)
                    {
                        smartCodeNum[i] = (byte)(SmartCodeChar[i] - 0x30);
                    }
                    else
                    {
                        // 'A' (0x41) minus 0x37 gives 10, and 'Z' (0x5A) gives 35.
                        smartCodeNum[i] = (byte)(SmartCodeChar[i] - 0x37);
                    }
                }
            }
            var smartCode = new byte[12];
            var SCodeindex = 0;
            for (var i = 0; i < smartCode.Length; i += 2)
            {
                // 1296 is 36 squared, so each group is read as a three-digit base-36 number; the
                // largest, ZZZ, is 46655 and still fits a ushort. For input "1" the first reversed
                // group is "001", giving 1, which leaves as 00 01 after the swap in Convert.
                ushort num = (ushort)(1296 * smartCodeNum[SCodeindex]
                    + 36 * smartCodeNum[SCodeindex + 1]
                    + smartCodeNum[SCodeindex + 2]);
                SCodeindex += 3;

                // BitConverter uses host byte order, which puts the low byte first on
                // little-endian machines.
                var result = BitConverter.GetBytes(num);
                smartCode[i] = result[0];
                smartCode[i + 1] = result[1];
            }
            return smartCode;
        }
    }
    public class HostToDeviceKKSNumberConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceKKSNumberConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            ASCIIEncoding asciiEnc = new ASCIIEncoding();
            byte[] data = asciiEnc.GetBytes(System.Convert.ToString(rtsACPItem.Value));
            
            byte[] kksNum = new byte[15];
            // The raw ASCII text is always written. The packed form below is appended after it
            // only when the text is shorter than Tag.Length, and no zero padding follows.
            memStream.Write(data, 0, data.Length);
            if (data.Length < rtsACPItem.Tag.Length)
            {
                // Maps a 37-symbol alphabet to digits: '/' (0x2F) is 0, '0'–'9' are 1–10, and
                // 'A'–'Z' are 11–36 through the 0x36 offset. Only the first 15 characters are
                // used, positions past the end of shorter text stay 0, the same value as '/', and
                // lower-case letters land above 36.
                for (int i = 0; i < kksNum.Length; i++)
                {
                    if (i < data.Length)
                    {
                        if (data[i] >= 0x2f && data[i] <= 0x39)
                        {
                            kksNum[i] = (byte)(data[i] - 0x2f);
                        }
                        else
                        {
                            kksNum[i] = (byte)(data[i] - 0x36);
                        }
                    }
                }

                var SCodeindex = 0;
                var smartCode = new byte[10];
                for (var i = 0; i < smartCode.Length; i += 2)
                {
                    // 1369 is 37 squared, so each three symbols form one base-37 number of at most
                    // 50652, which fits a ushort. For "A" the first group is 11 * 1369 = 15059
                    // (0x3AD3).
                    ushort num = (ushort)(1369 * kksNum[SCodeindex]
                        + 37 * kksNum[SCodeindex + 1]
                        + kksNum[SCodeindex + 2]);
                    SCodeindex += 3;

                    // Unlike the smart-code converter, the host-order bytes are written unswapped
                    // and the groups keep their original order, so 15059 goes out as D3 3A on a
                    // little-endian host.
                    var result = BitConverter.GetBytes(num);
                    smartCode[i] = result[0];
                    smartCode[i + 1] = result[1];
                }

                for (int memIndex = 0; memIndex < smartCode.Length; memIndex++)
                {
                    memStream.WriteByte(smartCode[memIndex]);
                }


            }
        }
    }
    /// <summary>
    /// Returns BCD Date Device Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>
    public class HostToDeviceBCDDateConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region class variables
        string date1 = string.Empty;
        #endregion class variables
        #region ctors
        public HostToDeviceBCDDateConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue RTSACPItem, ref MemoryStream memStream)
        {
            string[] dateValues = null;
            int tempValue = 0;
            byte bcmValue1 = 0, bcmValue2 = 0, mergeByte = 0;
            var sValue = RTSACPItem.Value.ToString();
            // A string containing '/' is split into three fields. The second field is written
            // first, then the first field, then characters 3–4 of the third field, so the third
            // field needs at least four characters.
            if (!string.IsNullOrEmpty(sValue) && sValue.Contains("/"))
            {

                dateValues = sValue.Split('/').ToArray();
                tempValue = System.Convert.ToInt16(dateValues[1]);
                // Tens go to the high nibble and units to the low nibble, so 47 becomes 0x47. A
                // field must be 0–99 for a valid BCD byte; from 160 up the merged value exceeds
                // 255 and Convert.ToByte throws OverflowException.
                bcmValue1 = System.Convert.ToByte(tempValue / 10);
                bcmValue2 = System.Convert.ToByte(tempValue % 10);
                mergeByte = System.Convert.ToByte((bcmValue1 << 4) | bcmValue2);
                memStream.WriteByte(mergeByte);

                tempValue = System.Convert.ToInt16(dateValues[0]);
                bcmValue1 = System.Convert.ToByte(tempValue / 10);
                bcmValue2 = System.Convert.ToByte(tempValue % 10);
                mergeByte = System.Convert.ToByte((bcmValue1 << 4) | bcmValue2);
                memStream.WriteByte(mergeByte);

                var sDates = dateValues[2].Substring(2, 2);
                tempValue = System.Convert.ToInt16(sDates);
                bcmValue1 = System.Convert.ToByte(tempValue / 10);
                bcmValue2 = System.Convert.ToByte(tempValue % 10);
                mergeByte = System.Convert.ToByte((bcmValue1 << 4) | bcmValue2);
                memStream.WriteByte(mergeByte);
            }
            else
            {
                // Any other value, including an empty string, is cast to byte[], which throws
                // InvalidCastException for a non-array and needs at least three elements.
                var bytes = (byte[])RTSACPItem.Value;
                // Each byte's decimal text is reparsed as hex, which turns a plain 0–99 number
                // into BCD: 47 becomes 0x47. A byte above 99 gives a hex number over 255, and
                // Byte.Parse throws OverflowException. These bytes keep array order, with none of
                // the reordering done in the string branch.
                var bValue8 = Byte.Parse(bytes[0].ToString(), System.Globalization.NumberStyles.HexNumber);
                var bValue9 = Byte.Parse(bytes[1].ToString(), System.Globalization.NumberStyles.HexNumber);
                var bValue10 = Byte.Parse(bytes[2].ToString(), System.Globalization.NumberStyles.HexNumber);

                memStream.WriteByte(bValue8);
                memStream.WriteByte(bValue9);
                memStream.WriteByte(bValue10);
            }
        }
        #endregion
    }
    /// <summary>
    /// Returns BCD Time Device Raw Value (SS MM HH)
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>
    public class HostToDeviceBCDTimeConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region class variables
        string date1 = string.Empty;
        #endregion class variables
        #region ctors
        public HostToDeviceBCDTimeConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue RTSACPItem, ref MemoryStream memStream)
        {
            int tempValue = 0;
            var sValue = RTSACPItem.Value.ToString();
            byte bcmValue1 = 0, bcmValue2 = 0, mergeByte = 0;
            if (!string.IsNullOrEmpty(sValue) && sValue.Contains(":"))
            {
                // The text needs at least three ':'-separated parts, and they are written last
                // first, so "13:45:09" becomes 09 45 13; the same nibble packing and 0–99 range as
                // in the date converter apply.
                var timeValues = sValue.Split(':').ToArray();

                tempValue = System.Convert.ToInt16(timeValues[2]);
                bcmValue1 = System.Convert.ToByte(tempValue / 10);
                bcmValue2 = System.Convert.ToByte(tempValue % 10);
                mergeByte = System.Convert.ToByte((bcmValue1 << 4) | bcmValue2);
                memStream.WriteByte(mergeByte);

                tempValue = System.Convert.ToInt16(timeValues[1]);
                bcmValue1 = System.Convert.ToByte(tempValue / 10);
                bcmValue2 = System.Convert.ToByte(tempValue % 10);
                mergeByte = System.Convert.ToByte((bcmValue1 << 4) | bcmValue2);
                memStream.WriteByte(mergeByte);

                tempValue = System.Convert.ToInt16(timeValues[0]);
                bcmValue1 = System.Convert.ToByte(tempValue / 10);
                bcmValue2 = System.Convert.ToByte(tempValue % 10);
                mergeByte = System.Convert.ToByte((bcmValue1 << 4) | bcmValue2);
                memStream.WriteByte(mergeByte);

            }
            else
            {
                // Same raw three-byte path as the date converter: byte values 0–99 become BCD and
                // are written in array order.
                var bytes = (byte[])RTSACPItem.Value;
                var bValue8 = Byte.Parse(bytes[0].ToString(), System.Globalization.NumberStyles.HexNumber);
                var bValue9 = Byte.Parse(bytes[1].ToString(), System.Globalization.NumberStyles.HexNumber);
                var bValue10 = Byte.Parse(bytes[2].ToString(), System.Globalization.NumberStyles.HexNumber);

                memStream.WriteByte(bValue8);
                memStream.WriteByte(bValue9);
                memStream.WriteByte(bValue10);
            }
        }
        #endregion
    }
    /// <summary>
    /// Returns 2 byte Int Device Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>
    public class HostToDeviceUInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region ctors
        public HostToDeviceUInt16Converter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            try
            {
                // Accepts 0–65535 and throws OverflowException otherwise; written high byte first,
                // so 0x1234 becomes 12 34.
                UInt16 value = System.Convert.ToUInt16(rtsACPItem.Value);
                memStream.WriteByte((byte)((value >> 8) & 0xFF));
                memStream.WriteByte((byte)(value & 0xFF));
            }
            catch(Exception)
            {
                throw;
            }
        }
        #endregion
    }

    /// <summary>
    /// Returns 4 byte Int Device Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>
    public class HostToDeviceUInt32Converter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region ctors
        public HostToDeviceUInt32Converter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // Accepts 0–4294967295 and throws OverflowException otherwise; big-endian, so
            // 0x01020304 becomes 01 02 03 04.
            UInt32 value = System.Convert.ToUInt32(rtsACPItem.Value);
            memStream.WriteByte((byte)((value >> 24)));
            memStream.WriteByte((byte)((value >> 16) & 0xFF));
            memStream.WriteByte((byte)((value >> 8) & 0xFF));
            memStream.WriteByte((byte)(value & 0xFF));
        }
        #endregion
    }

    /// <summary>
    /// Returns 4 byte Int Device Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>
    public class HostToDeviceUTCDateTimeGMTConverter : DeviceToHostConverter, IHostToDeviceConverter
    {
        #region ctors
        public HostToDeviceUTCDateTimeGMTConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // Parses the text with the current culture and converts it to UTC, taking text without
            // an offset as local time. It then counts whole seconds since the Unix epoch, dropping
            // any fraction, and sends the count as a big-endian 32-bit value.
            Int32 length = (Int32)(DateTime.Parse(rtsACPItem.Value.ToString()).ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
            memStream.WriteByte((byte)((length >> 24)));
            memStream.WriteByte((byte)((length >> 16) & 0xFF));
            memStream.WriteByte((byte)((length >> 8) & 0xFF));
            memStream.WriteByte((byte)(length & 0xFF));
        }
        #endregion
    }
    public class HostToDeviceUTCDateTimeConverter : DeviceToHostConverter, IHostToDeviceConverter
    {
        #region ctors
        public HostToDeviceUTCDateTimeConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // Same encoding as HostToDeviceUTCDateTimeGMTConverter, so both produce identical
            // bytes for the same input.
            Int32 length = (Int32)(DateTime.Parse(rtsACPItem.Value.ToString()).ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
            memStream.WriteByte((byte)((length >> 24)));
            memStream.WriteByte((byte)((length >> 16) & 0xFF));
            memStream.WriteByte((byte)((length >> 8) & 0xFF));
            memStream.WriteByte((byte)(length & 0xFF));
        }
        #endregion
    }
    /// <summary>
    /// Returns 4 byte Big Endian Device Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>

    public class HostToDeviceUInt32BigEndianConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceUInt32BigEndianConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }

        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // Same layout as HostToDeviceUInt32Converter, most significant byte first.
            UInt32 value = System.Convert.ToUInt32(rtsACPItem.Value);
            memStream.WriteByte((byte)((value >> 24)));
            memStream.WriteByte((byte)((value >> 16) & 0xFF));
            memStream.WriteByte((byte)((value >> 8) & 0xFF));
            memStream.WriteByte((byte)(value & 0xFF));
        }
    }
    /// <summary>
    /// Returns 8 byte Double Device Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>
    public class HostToDeviceDoubleConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        #region ctors
        public HostToDeviceDoubleConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }
        #endregion
        #region IHostToDeviceConverter Members
        public void Convert(RTSACPItemValue rtsACPItem, ref MemoryStream memStream)
        {
            // BitConverter gives host order, and reversing it gives big-endian on a little-endian
            // host: 1.0 is written 3F F0 00 00 00 00 00 00.
            byte[] bytes = BitConverter.GetBytes(System.Convert.ToDouble(rtsACPItem.Value));
            var byteList = bytes.Reverse();
            foreach (byte byteValue in byteList)
            {
                memStream.WriteByte(byteValue);
            }
            
        }
        #endregion
    }
    /// <summary>
    /// Returns IPv4 Ip Devive Raw Value
    /// </summary>
    /// <exception cref="RTSACPException">Thrown if column is not found</exception>
    public class HostToDeviceIPStringConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceIPStringConverter(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }

        public void Convert(RTSACPItemValue rstACPItem, ref MemoryStream memStream)
        {
            // Exactly four bytes are always written; they stay zero for an empty value or when the
            // text does not split into four parts.
            var val = new byte[4];

            if (!string.IsNullOrEmpty(rstACPItem.Value.ToString()))
            {
                // Each dot-separated part goes through Convert.ToByte, so a part over 255, a
                // non-number or an empty part such as in "1..2.3" throws before any byte is
                // written.
                var ipBytes =
                    rstACPItem.Value.ToString().Split('.')
                    .Select((Func<string, byte>)((s) => System.Convert.ToByte(s))).ToArray();

                if (ipBytes != null && ipBytes.Length == 4)
                {
                    // Bytes are swapped within each pair, so text a.b.c.d is written as b, a, d,
                    // c.
                    val[0] = ipBytes[1];
                    val[1] = ipBytes[0];
                    val[2] = ipBytes[3];
                    val[3] = ipBytes[2];
                }
            }

            memStream.Write(val, 0, 4);
        }
    }
}
