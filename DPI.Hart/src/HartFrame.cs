using System;
using SOLRELIO.Util;
using SOLRELIO.Core;

namespace SOLRELIO.HART
{
    /// <summary>
    /// One HART frame with fields for preamble, delimiter, address, command, byte count, data and
    /// checksum, and the code to pack and unpack it.
    /// </summary>
    public class HartFrame : SOLRELIOBase
    {
        #region Fields
        
        /// <summary>
        /// Hart Frame Type.
        /// </summary>
        private HartFrameType _FrameType = HartFrameType.Long;
      
        /// <summary>
        /// Delimiter.
        /// </summary>
        private HartDelimiter _Delimiter = 0;
     
        /// <summary>
        /// Hart command Data.
        /// </summary>
        protected byte[] _Data = null;

        /// <summary>
        /// Hart Preample Count.
        /// </summary>
        private byte _PreampleCount = 5;

        /// <summary>
        /// Address field of the frame.(Which includes Manucaturer ID, DeviceType, and DeviceId).
        /// </summary>
        private long _Address = 0;

        /// <summary>
        /// Manufactuer id.
        /// </summary>
        private byte _ManufactureID = 0x1F;

        /// <summary>
        /// DeviceTypeCode.
        /// </summary>
        private byte _DeviceTypeCode = 0;

        /// <summary>
        /// PollAddress.
        /// </summary>
        private byte _PollingAddress = 0;

        /// <summary>
        /// Device ID 
        /// </summary>
        private long _DeviceID = 0;

        /// <summary>
        /// Command id.
        /// </summary>
        private byte _Command = 0;

        /// <summary>
        ///Frame data length. 
        /// </summary>
        private byte _ByteCount = 0;

        /// <summary>
        /// Status Data 1
        /// </summary>
        private byte _Status1 = 0;

        /// <summary>
        /// Status Data 2
        /// </summary>
        private byte _Status2 = 0;

        /// <summary>
        /// DataSize.
        /// </summary>
        private byte _DataSize = 0;

        /// <summary>
        /// Check Sum for the Hart Frame.
        /// </summary>
        private byte _CheckSum = 0;

        /// <summary>
        /// Command data length.
        /// </summary>
        private byte _CommandDataLength;

        /// <summary>
        /// Master Type.
        /// </summary>
        private HartMasterType _MasterType;

        /// <summary>
        /// Status flag.
        /// </summary>
        private bool _Status = false;

        /// <summary>
        /// Checksum error.
        /// </summary>
        private bool _CheckSumError = false;

        /// <summary>
        /// IOData Index.
        /// </summary>
        private byte _Index = 0;

        /// <summary>
        /// Response code, copied by Clone but otherwise not set here.
        /// </summary>
        private byte _ErrorCode = 0;

        public static readonly byte _MaxDataSize = 0xFF;
        
        #endregion

        #region Public Properties

        public DateTime StartTime
        {
            get;
            set;
        }

        public DateTime EndTime
        {
            get;
            set;
        }
 
        /// <summary>
        /// IsCheckSumError.
        /// </summary>
        public bool CheckSumError
        {
            get { return _CheckSumError; }
            set { _CheckSumError = value; }
        }

        /// <summary>
        /// The polling address.
        /// </summary>
        public byte PollingAddress
        {
            get { return _PollingAddress; }
            set { _PollingAddress = value; }
        }

        /// <summary>
        /// Manufacturer id.
        /// </summary>
        public byte ManufactureID
        {
            get { return _ManufactureID; }
            set { _ManufactureID = value; }
        }

        /// <summary>
        /// Device type
        /// </summary>
        public byte DeviceTypeCode
        {
            get { return _DeviceTypeCode; }
            set { _DeviceTypeCode = value; }
        }

        /// <summary>
        /// Unique Device id.
        /// </summary>
        public long DeviceID
        {
            get { return _DeviceID; }
            set { _DeviceID = value; }
        }

        /// <summary>
        /// Gets and sets the FrameType;
        /// </summary>
        public HartFrameType FrameType
        {
            get { return _FrameType; }
            set { _FrameType = value; }
        }

        /// <summary>
        /// Sequence of 0xFF's. None short frames can have max 20.. 
        /// Short frames allow upto 5 preamble bytes.
        /// </summary>
        public byte PreampleCount
        {
            get { return _PreampleCount; }
            set { _PreampleCount = value; }
        }

        /// <summary>
        /// First byte in frame indicating the frame type and direction of the
        /// communication.
        /// </summary>
        public HartDelimiter Delimiter
        {
            get { return _Delimiter; }
            set { _Delimiter = value; }
        }

        /// <summary>
        /// Address with manufacturer ID, Device type, Device Id
        /// </summary>
        public long Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        /// <summary>
        /// Command id.
        /// </summary>
        public byte Command
        {
            get { return _Command; }
            set { _Command = value; }
        }

        /// <summary>
        /// Length of FDATA fields. Valid range 0-255.
        /// </summary>
        public byte ByteCount
        {
            get { return _ByteCount; }
            set { _ByteCount = value; }
        }

        /// <summary>
        /// Gets or sets the masterType.
        /// </summary>
        public HartMasterType MasterType
        {
            get { return _MasterType; }
            set { _MasterType = value; }
        }

        /// <summary>
        /// Gets the IsResponseToPrimaryMaster.
        /// </summary>
        public bool IsResponseToPrimaryMaster
        {
            get
            {
                // Bit 39 of a 5-byte long address or bit 7 of a short address marks the primary
                // master.
                return IsLongAddress ? ((549755813888 & _Address) == 549755813888) :
                    ((0x80 & _Address) == 0x80);
            }
        }

        /// <summary>
        /// Gets the IsSlaveInBurstMode.
        /// </summary>
        public bool IsSlaveInBurstMode
        {
            get
            {
                // Bit 38 of a long address or bit 6 of a short address marks burst mode.
                return IsLongAddress ? ((274877906944 & _Address) == 274877906944) :
                    ((0x40 & _Address) == 0x40);
            }
        }

        /// <summary>
        /// Gets the IsLongAddress.
        /// </summary>
        public bool IsLongAddress
        {
            get
            {
                // Only the long delimiters give a 5-byte address; every other delimiter is treated
                // as having a 1-byte address.
                return (_Delimiter == HartDelimiter.BurstFrameLong
                            || _Delimiter == HartDelimiter.MasterToSlaveLong
                            || _Delimiter == HartDelimiter.SlaveToMasterLong);
            }
        }

        /// <summary>
        /// Status flag.
        /// </summary>
        public bool HasStatus
        {
            get { return _Status; }
            set { _Status = value; }
        }

        /// <summary>
        /// Gets the IsErrorFrame.
        /// </summary>
        public bool IsErrorFrame
        {
            // Any nonzero first status byte counts as an error frame.
            get { return _Status1 != 0; }
        }

        /// <summary>
        /// Length of the Buffer.
        /// </summary>
        public byte DataSize
        {
            get { return _DataSize; }
            set { _DataSize = value; }
        }

        /// <summary>
        /// Status byte1 
        /// </summary>
        public byte Status1
        {
            get { return _Status1; }
            set { _Status1 = value; }
        }

        /// <summary>
        /// Status byte 2.
        /// </summary>
        public byte Status2
        {
            get { return _Status2; }
            set { _Status2 = value; }
        }

        /// <summary>
        /// The command Specific data.
        /// </summary>
        public byte[] Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
            }
        }

        /// <summary>
        /// Accepts checksum Value.
        /// </summary>
        public byte CheckSum
        {
            get { return _CheckSum; }
            set { _CheckSum = value; }
        }

        public byte CommandDataLength
        {
            get { return _CommandDataLength; }
            set { _CommandDataLength = value; }
        }

        /// <summary>
        /// Response code.
        /// </summary>
        public byte ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }     
    
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new Hart Frame.
        /// </summary>
        public HartFrame()
        {
        }

        /// <summary>
        /// Creates a new Hart Frame with given frame type.
        /// </summary>
        /// <param name="frameType">Represents the type of </param>
        public HartFrame(HartFrameType frameType)
        {
            Guard.ArgumentNotNull(frameType, "frameType");
            _FrameType = frameType;
        }       
   
        #endregion

        #region Public Methods

        public void AllocDataBuffer()
        {
            // The buffer is sized from DataSize, which must be set first. AppendBytes writes into
            // this buffer.
            _Data = new byte[_DataSize];
        }

        /// <summary>
        /// Appends data bytes to the command.
        /// </summary>
        /// <param name="data">A byte array that contains values to append.</param>
        public void AppendBytes(byte[] data)
        {
            AppendBytes(data, 0, (byte)data.Length);
        }

        /// <summary>
        /// Appends data bytes to the command.
        /// </summary>
        /// <param name="data">A byte array that contains values to append.</param>
        /// <param name="size">The total number of bytes.</param>
        public void AppendBytes(byte[] data, byte size)
        {
            AppendBytes(data, 0, size);
        }

        /// <summary>
        /// Appends data bytes to the command.
        /// </summary>
        /// <param name="data">A byte array that contains values to append.</param>
        /// <param name="offset">A index in the byte array.</param>
        /// <param name="size">The total number of bytes.</param>
        public void AppendBytes(byte[] data, int offset, byte size)
        {
            // Writing starts at _Index. The append throws once it would pass the allocated buffer.
            // A size over 255 wraps when cast to byte.
            Array.Copy(data, offset, _Data, _Index, size);
            // _Index is a byte, so more than 255 appended bytes in total would wrap it.
            _Index += size;
        }
        
        /// <summary>
        /// Clones the current object.
        /// </summary> 
        /// <returns></returns>
        public object Clone()
        {
            // Manufacturer ID, device type code, device ID, polling address and master type are
            // copied, so PackAddress rebuilds the same address.
            HartFrame copy = new HartFrame();
            copy._Address = _Address;
            copy._ManufactureID = _ManufactureID;
            copy._DeviceTypeCode = _DeviceTypeCode;
            copy._DeviceID = _DeviceID;
            copy._PollingAddress = _PollingAddress;
            copy._MasterType = _MasterType;
            copy._CheckSum = CheckSum;
            copy._Command = _Command;
            copy._ByteCount = _ByteCount;
            if (_Data != null)
                copy._Data = (byte[])_Data.Clone();
            copy._DataSize = _DataSize;
            copy._Delimiter = _Delimiter;
            copy._FrameType = _FrameType;
            copy._Index = _Index;
            copy._PreampleCount = _PreampleCount;
            copy.Status1 = Status1;
            copy.Status2 = Status2;
            copy.CheckSumError = CheckSumError;
            copy.ErrorCode = ErrorCode;
            return copy;
        }

        /// <summary>
        /// Clears the current instance.
        /// </summary>
        public void Clear()
        {
            // Preamble count goes to 0 here rather than back to the default of 5.
            _PreampleCount = 0;
            _Delimiter = 0;
            _Address = 0;
            _Command = 0;
            _ByteCount = 0;
            _DataSize = 0;
            _Status1 = 0;
            _Status2 = 0;
            _Data = null;
            _CheckSum = 0;
            _Index = 0;
        }

        /// <summary>
        /// This will pack the address into short or long bytes.
        /// </summary>
        private void PackAddress()
        {
            // The address is rebuilt from its parts each time, so a value set through Address is
            // overwritten. Its form follows the delimiter, as the address size Pack writes does.
            _Address = 0;
            if (IsLongAddress)
            {
                if (_MasterType == HartMasterType.PrimaryMaster)
                    _Address = 0x80;
                // For a long frame, the layout is master bit with manufacturer ID, then 8 bits of
                // device type, then 24 bits of device ID. A device ID wider than 24 bits overlaps
                // the higher fields.
                _Address += _ManufactureID;
                _Address <<= 8;
                _Address |= _DeviceTypeCode;
                _Address <<= 24;
                _Address |= _DeviceID;
            }
            else
            {
                if (_MasterType == HartMasterType.PrimaryMaster)
                    _Address = 0x80;
                // For a short frame, the master bit 0x80 is added to the polling address.
                _Address += _PollingAddress;
            }
        }

        
        /// <summary>
        /// Unpacks the Hart frame from given CommandPackage.
        /// </summary>
        /// <param name="commandBuffer"></param>
        public void Unpack(byte[] commandBuffer)
        {
            // Unpacking starts at the delimiter byte. No preamble bytes are skipped, since the
            // None and Preample states do not move the index.
            Guard.CollectionNotNullOrEmpty(commandBuffer, "commandBuffer");

            HartFrameState state = HartFrameState.None;
            int index = 0;
            while (index < commandBuffer.Length && state != HartFrameState.Ready)
            {
                switch (state)
                {
                    case HartFrameState.None:
                        state = HartFrameState.Preample;
                        break;
                    case HartFrameState.Preample:
                        state = HartFrameState.Delimiter;
                        break;
                    case HartFrameState.Delimiter:
                        Delimiter = (HartDelimiter)commandBuffer[index];
                        ++index;
                        state = HartFrameState.Address;
                        break;
                    case HartFrameState.Address:
                        // A short buffer is reported as a checksum error and ends parsing.
                        int AddressSize = IsLongAddress ? 5 : 1;
                        if (commandBuffer.Length - index < AddressSize)
                        {
                            CheckSumError = true;
                            index = commandBuffer.Length;
                            break;
                        }
                        // Address is combined with OR into its current value, so unpacking into a
                        // frame that already holds an address mixes the two.
                        Address |= commandBuffer[index];
                        ++index;
                        for (int i = 1; i < AddressSize; i++)
                        {
                            Address <<= 8;
                            Address |= commandBuffer[index];
                            ++index;
                        }
                        state = HartFrameState.Command;
                        break;
                    case HartFrameState.Command:
                        Command = commandBuffer[index];
                        ++index;
                        state = HartFrameState.ByteCount;
                        break;
                    case HartFrameState.ByteCount:
                        ByteCount = commandBuffer[index];
                        DataSize = ByteCount;
                        AllocDataBuffer();
                        ++index;
                        // A byte count of 0 goes straight to the check byte, so the status bytes
                        // are never read.
                        if (ByteCount == 0)
                            state = HartFrameState.CheckByte;
                        else
                            state = HartFrameState.Status;
                        break;
                    case HartFrameState.Status:
                        if (DataSize != 0)
                            state = HartFrameState.Data;
                        else
                            state = HartFrameState.CheckByte;
                        break;
                    case HartFrameState.Data:
                        if (commandBuffer.Length - index < DataSize)
                        {
                            CheckSumError = true;
                            index = commandBuffer.Length;
                            break;
                        }
                        byte[] data = new byte[DataSize];
                        Array.Copy(commandBuffer, index, data, 0, DataSize);
                        Data = data;
                        index += DataSize;
                        // The status bytes are the first two data bytes, and only when at least
                        // two are present.
                        if (data != null && data.Length > 1)
                        {
                            _Status1 = data[0];
                            _Status2 = data[1];
                        }
                        state = HartFrameState.CheckByte;
                        break;
                    case HartFrameState.CheckByte:
                        CheckSum = commandBuffer[index];
                        int checksum = 0;
                        // The checksum is the XOR of every byte from the first one parsed up to
                        // the check byte.
                        for (int i = 0; i < index; i++)
                            checksum ^= commandBuffer[i];
                        // When the buffer ends before the check byte, CheckSumError is set after
                        // the loop.
                        CheckSumError = false;
                        if (checksum != CheckSum)
                            CheckSumError = true; 
                        ++index;
                        state = HartFrameState.Ready;
                        break;
                    default:
                        break;
                }
            }
            if (state != HartFrameState.Ready)
                CheckSumError = true;
        }

        /// <summary>
        /// Packs the Hart frame into byte buffer.
        /// </summary>
        /// <see cref="HartFrame"/>
        /// <param name="masterType">Represnets the masterType</param>
        /// <returns></returns>
        public byte[] Pack(HartMasterType masterType)
        {
            Guard.ArgumentNotNull(masterType, "masterType");
            int index = 0;
            // The length is the preamble, then delimiter, address, command and byte count, then
            // the data, then the checksum. For example, a long frame with 5 preamble bytes and no
            // data is 5+1+5+1+1+1 = 14.
            int length = _PreampleCount + 1 + (IsLongAddress ? 5 : 1) + 1 + 1 + 1;
            if (this.Data != null)
            {
                length += this.Data.Length;
                // A data length over 255 wraps when cast to byte.
                ByteCount = (byte)this.Data.Length;
            }
            byte[] commandBuffer = new byte[length];
            for (; index < _PreampleCount; index++)
                commandBuffer[index] = 0xFF;
           
            commandBuffer[index] = (byte)_Delimiter;
            index++;

            int AddressSize = IsLongAddress ? 5 : 1;
            // This local master-adjusted address is not used after this point; PackAddress builds
            // what is written.
            long address = Address;
            if (masterType == HartMasterType.PrimaryMaster)
                address |= IsLongAddress ? (549755813888/*0X8000000000*/) : 0x80;

            int i = index + AddressSize - 1;
            byte checksum = 0;
            // The address is written big-endian by filling from the last address byte backward.
            PackAddress();
            for (int i1 = 0; i1 < AddressSize; i1++)
            {
                commandBuffer[i] = (byte)(_Address & 0xFF);
                --i;
                // _Address is shifted down to 0 as it is written, so it does not keep the packed
                // value after Pack.
                _Address >>= 8;
                ++index;
            }
          
            commandBuffer[index] = Command;
            ++index;

            commandBuffer[index] = ByteCount;
            ++index;

            if (this.Data != null)
            {
                Array.Copy(this.Data, 0, commandBuffer, index, this.Data.Length);
            }

            index += ByteCount;

            // The checksum starts after the preamble, covering delimiter through data.
            for (int ii = PreampleCount; ii < index; ii++)
                checksum ^= commandBuffer[ii];
            commandBuffer[index] = checksum;
            ++index;
            return commandBuffer;
        }

        #endregion               
    }
}
