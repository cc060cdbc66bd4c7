using System;

namespace PRINENOR.Hart
{
    /// <summary>
    /// Holds one register request for a Modbus transfer carried over HART. Nothing here checks the
    /// address or the data, so any range or length rule is left to the code that sends it.
    /// </summary>
    public class VAModbusOverHartRegister
    {
        /// <summary>
        /// Signed 16-bit, so values above 32767 cannot be stored as positive numbers and wrap to
        /// negative ones.
        /// </summary>
        private short _Address;
        /// <summary>
        /// <para>If you are accessing Holding(Read Write) or Input(Read Only) Type registers, set this to a 16-bit word.</para>
        /// <para>If you are accessing Coils or Descrete Input type registers, only sent the number of bits.</para>
        /// <para>In all cases the Register Address should be specified as a 1-relative address.</para>
        /// <para>For Example: If you are accessing Holding Register 45454, then you should set the Address property to 1.</para>
        /// </summary>
        public short Address
        {
            get { return _Address; }
            set { _Address = value; }
        }


        /// <summary>
        /// Holds the reference it is given and makes no copy, so later changes to that array show
        /// up here. It is null after the empty constructor.
        /// </summary>
        private byte[] _Data;
        /// <summary>
        /// The byte array to read/write
        /// </summary>
        public byte[] Data
        {
            get { return _Data; }
            set { _Data = value; }
        }


        /// <summary>
        /// Constructor for the Data Object
        /// </summary>
        /// <param name="address">The Register Address.   If you are accessing Holding(Read Write) or Input(Read Only) Type registers, set this to a 16-bit word. 
        /// If you are accessing Coils or Descrete Input type registers, only sent the number of bits.
        /// In all cases the Register Address should be specified as a 1-relative address.
        /// For Example: If you are accessing Holding Register 45454, then you should set the Address property to 1.</param>
        /// <param name="data">The byte array to read/write</param>
        public VAModbusOverHartRegister(short address, byte[] data)
        {
            // Both values are kept as given, with no check for null, length or range.
            _Address = address;
            _Data = data;
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public VAModbusOverHartRegister()
        {
        }

    }
}
