/*
 * Holds one frame handled on the slave side: master address, function code, block number, payload
 * bytes, a byte count, a checksum, and an error flag with its code. The properties store values
 * without any checks. Each constructor fills only some fields and leaves the rest at their
 * defaults. ToString joins the header fields in decimal with the payload in hex, and Dispose only
 * drops the payload reference.
 */
using System;
using System.Text;


namespace  PRINENOR.Modbus.Slave 
{
    public class VAModbusSlaveFrame : IDisposable
    {

        private byte _MasterAddress;           //Endereço do Master
        private byte _FunctionCode;            //Função 
        private byte _BlockNumber;             //Numero do Bloco - Apenas para Reset/Check
        private byte[] _Data;                  //Dados da Frame
        /// <summary>
        /// Kept apart from Data; nothing in this class sets it from the array length or checks it
        /// against that length.
        /// </summary>
        private int _DataCount;                //Contador de Bytes da Frame
        private int _CheckSum;                //Validação do Checksum
        private bool _ErrorFrame;              //Se a Frame esta correcta
        private byte _ErrorCode;

        #region Propriedades
        public byte MasterAddress
        {
            get { return _MasterAddress; }
            set { _MasterAddress = value; }
        }

        public byte FunctionCode
        {
            get { return _FunctionCode; }
            set { _FunctionCode = value; }
        }

        public byte BlockNumber
        {
            get { return _BlockNumber; }
            set { _BlockNumber = value; }
        }

        public byte[] Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public int DataCount
        {
            get { return _DataCount; }
            set { _DataCount = value; }
        }

        public int CheckSum
        {
            get { return _CheckSum; }
            set { _CheckSum = value; }
        }

        public bool IsErrorFrame
        {
            get { return _ErrorFrame; }
            set { _ErrorFrame = value; }
        }

        public byte ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        #endregion Propriedades
        #region Construtor

        public VAModbusSlaveFrame() { }

        /// <summary>
        /// Constructor for the Frame 
        /// </summary>
        public VAModbusSlaveFrame(byte masterAddress, byte functionCode, byte blockNumber)
        {
            _MasterAddress = masterAddress;
            FunctionCode = functionCode;
            BlockNumber = blockNumber;
        }

        /// <summary>
        /// Constructor for the Frame 
        /// </summary>
        public VAModbusSlaveFrame(byte masterAddress, byte functionCode, byte blockNumber,
                                     byte[] data, byte errorCode, bool frameError)
        {
            _MasterAddress = masterAddress;
            FunctionCode = functionCode;
            BlockNumber = blockNumber;
            Data = data;
            ErrorCode = errorCode;
            IsErrorFrame = frameError;
        }

        #endregion

        /// <summary>
        /// Numbers are written in decimal with no separators. For example, address 1, a non-map
        /// function 3 and data {0x0A, 0xFF} give "130aff".
        /// </summary>
        public override string ToString()
        {
            StringBuilder strData = new StringBuilder();

            strData.Append(MasterAddress.ToString());
            strData.Append(FunctionCode.ToString());

            // The block number is added only for the send-map and receive-map codes, so other
            // frames show only the address and the function.
            if (FunctionCode == VAModbusSlaveFunctionCodes.SendMapFunctionCode || FunctionCode == VAModbusSlaveFunctionCodes.ReceiveMapFunctionCode)
                strData.Append(BlockNumber.ToString());

            strData.Append(ByteArrayToString(_Data));

            return strData.ToString();
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff". A null array
        /// gives an empty string, not an exception.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            if (ba == null)
                return string.Empty;
            StringBuilder StrHex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                StrHex.AppendFormat("{0:x2}", b);
            return StrHex.ToString();
        }


        #region Dispose / Finalize

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose passes true. A call with false does nothing. The method is virtual so a subclass
        /// can release its own data.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _Data = null;
            }
        }

        #endregion Dispose / Finalize


    }
}
