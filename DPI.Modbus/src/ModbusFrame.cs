using SOLRELIO.Core;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// This class denotes a Modbus frame: the fields of a request that the message builders
    /// turn into bytes, and the fields of a reply that the channels and the parser fill in.
    /// Function code 100 (CCM firmware) frames use the unlock key, message id and firmware fields.
    /// </summary>
    public class ModbusFrame : SOLRELIOBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the slave (unit) address.
        /// </summary>
        public byte SlaveAddress { get; set; }

        /// <summary>
        /// Gets or sets the function code; bit 0x80 marks an exception reply.
        /// </summary>
        public byte FunctionCode { get; set; }

        /// <summary>
        /// Gets or sets the exception code of an exception reply.
        /// </summary>
        public byte ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the reply is an exception reply.
        /// </summary>
        public bool IsErrorFrame { get; set; }

        /// <summary>
        /// Gets or sets the start register or coil address.
        /// </summary>
        public short Address { get; set; }

        /// <summary>
        /// Gets or sets the number of registers or coils.
        /// </summary>
        public short Quantity { get; set; }

        /// <summary>
        /// Gets or sets the byte count of the data.
        /// </summary>
        public byte DataCount { get; set; }

        /// <summary>
        /// Gets or sets the data bytes.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets the checksum (CRC or LRC) received with the frame.
        /// </summary>
        public int CheckSum { get; set; }

        #endregion

        #region Read file record (function code 20)

        /// <summary>
        /// Gets or sets the byte length of the file record request.
        /// </summary>
        public byte ByteLength { get; set; }

        /// <summary>
        /// Gets or sets the reference type of the file record request.
        /// </summary>
        public byte ReferenceType { get; set; }

        /// <summary>
        /// Gets or sets the file number.
        /// </summary>
        public int FileNumber { get; set; }

        /// <summary>
        /// Gets or sets the first record number.
        /// </summary>
        public int StartRecordNumber { get; set; }

        /// <summary>
        /// Gets or sets the record length in registers.
        /// </summary>
        public int RecordLength { get; set; }

        /// <summary>
        /// Gets or sets the response data length of a file record reply.
        /// </summary>
        public byte MessageResponseLength { get; set; }

        /// <summary>
        /// Gets or sets the sub-request length of a file record reply.
        /// </summary>
        public byte SubRequestLength { get; set; }

        #endregion

        #region CCM firmware (function code 100)

        /// <summary>
        /// The four unlock key bytes of a function code 100 frame; Dispose leaves them as they are.
        /// </summary>
        public byte UNLOCK_KEY_1 { get; set; }
        public byte UNLOCK_KEY_2 { get; set; }
        public byte UNLOCK_KEY_3 { get; set; }
        public byte UNLOCK_KEY_4 { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the CCM itself is upgraded.
        /// </summary>
        public bool UpgradeCCM { get; set; }

        /// <summary>
        /// Gets or sets the message id (request 1, 3, 5; reply 2, 4, 6, 13).
        /// </summary>
        public byte MessageID { get; set; }

        /// <summary>
        /// SOLRELIOConstant holds a PacketTimeout of 2000 milliseconds under the same name.
        /// </summary>
        public int PacketTimeout { get; set; }
        public int ProgramType { get; set; }
        /// <summary>
        /// SOLRELIOConstant gives BlockCRC and NextAddress a length of 4 bytes each.
        /// </summary>
        public int BlockCRC { get; set; }
        public int NextAddress { get; set; }
        public bool DummyOperation { get; set; }
        public int UpgradeOperation { get; set; }
        public int Length { get; set; }
        /// <summary>
        /// Payload and Data are the only members Dispose clears; all value fields keep their last
        /// contents.
        /// </summary>
        public byte[] Payload { get; set; }

        /// <summary>
        /// Held apart from CheckSum; SOLRELIOConstant.FrameCRCLength gives a frame CRC of 2 bytes.
        /// </summary>
        public int ComputedCRC { get; set; }
        public int frameCRC { get; set; }

        /// <summary>
        /// Lengths from SOLRELIOConstant: ModeStatus is 3 bytes, or 4 in a response;
        /// BootloaderSize, ApplicationSize and PartID are 4 bytes each.
        /// </summary>
        public int ModeStatus { get; set; }
        public int BootloaderSize { get; set; }
        public int ApplicationSize { get; set; }
        public int PartID { get; set; }
        /// <summary>
        /// Kept as raw bytes; SOLRELIOConstant gives 13 bytes for a build date and 10 for a build
        /// time.
        /// </summary>
        public byte[] ApplicationBuildDate { get; set; }
        public byte[] BootloaderBuildDate { get; set; }
        public byte[] ApplicationBuildTime { get; set; }
        public byte[] BootloaderBuildTime { get; set; }
        /// <summary>
        /// The bootloader header CRC is 1 byte, or 2 in a response; the other three CRCs are 2
        /// bytes.
        /// </summary>
        public int BootloaderHeaderCRC { get; set; }
        public int BootloaderComputedCRC { get; set; }
        public int ApplicationHeaderCRC { get; set; }
        public int ApplicationComputedCRC { get; set; }
        /// <summary>
        /// FinalAddress is 3 bytes, or 4 in a response; PreviousAddress is 4 bytes; LoadBlockStatus
        /// is 1 byte.
        /// </summary>
        public int FinalAddress { get; set; }
        public int PreviousAddress { get; set; }
        public int NextLoadBlockAddress { get; set; }
        public int LoadBlockStatus { get; set; }

        #endregion

        /// <summary>
        /// Runs the base disposal last and on both paths, so the base class sees every call.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                Data = null;
                Payload = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
