using System;

namespace PRINENOR.FF
{
    /// <Summary>
    /// Represents the Register information associated with Modbus over FF protocol.
    /// </Summary>
    internal class VAModbusOverFFRegister
    {
        #region Variables
        /// <summary>
        /// Address is a signed 16-bit value, so addresses above 32767 appear as negative numbers.
        /// </summary>
        private short _Address;
        /// <summary>
        /// The array reference is stored as given, so changes the caller makes later are visible
        /// through Data.
        /// </summary>
        private Byte[] _Data;
        #endregion

        #region Properties
        /// <Summary>
        /// Gets or sets the address of the Register
        /// </Summary>
        public short Address
        {
            get
            {
                return _Address;
            }
            set
            {
                _Address = value;
            }
        }

        /// <Summary>
        /// Gets or sets the data byte array contained in the Register
        /// </Summary>
        public Byte[] Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }

        #endregion
        #region Constructors

        /// <Summary>
        /// Creates a new instance of the VAModbusOverFFRegister class.
        /// </Summary>
        /// <param name="address">Address of the Register</param>
        /// <param name="data">Byte array data contained in the Register</param>
        public VAModbusOverFFRegister(short address, Byte[] data)
        {
            _Address = address;
            _Data = data;
        }

        /// <Summary>
        /// Creates a new instance of the VAModbusOverFFRegister class.
        /// </Summary>
        public VAModbusOverFFRegister()
        {
        }
        #endregion
    }
}
