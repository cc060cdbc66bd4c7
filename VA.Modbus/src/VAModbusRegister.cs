/*
 * Pairs a Modbus register's short address with its raw bytes and an IsModified flag that starts
 * false and changes only when a caller sets it; assigning Data does not mark the register
 * modified.
 */
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Modbus;
using PRINENOR.Core;

namespace PRINENOR.Modbus
{
    public class VAModbusRegister
    {


        #region Member Functions

        private short _Address;
        private byte[] _Data;
        private bool _IsModified = false;

        public short Address
        {
            get { return _Address; }
            set { _Address = value; }
        }
        public byte[] Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public bool IsModified
        {
            get { return _IsModified; }
            set { _IsModified = value; }
        }
        public VAModbusRegister(short address, byte[] data)
        {
            _Address = address;
            _Data = data;
        }
        /// <summary>
        /// Leaves Address at zero and Data null until they are set.
        /// </summary>
        public VAModbusRegister()
        {
        }

        #endregion
    }
}
