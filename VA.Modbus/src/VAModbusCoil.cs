/*
 * Carries one Modbus coil's state: a coil number, a register number, an int position, a nullable
 * value and an IsModified flag. No setter touches IsModified, so callers must set it themselves
 * when they change a coil.
 */
using SOLRELIO.Data;
using SOLRELIO.Modbus;
using PRINENOR.Core;


namespace PRINENOR.Modbus
{
    public class VAModbusCoil
    {

        #region Member Functions

        private short _CoilNO;
        private bool? _Value = false;
        private short _RegisterNo;
        private int _Position;
        public bool IsModified { get; set; }

        public short CoilNO
        {
            get { return _CoilNO; }
            set { _CoilNO = value; }
        }

        public bool? Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public short RegisterNo
        {
            get { return _RegisterNo; }
            set { _RegisterNo = value; }
        }
        public int Position
        {
            get { return _Position; }
            set { _Position = value; }
        }
        /// <summary>
        /// The constructor takes a non-null bool and always clears IsModified, so a new coil starts
        /// unmodified whatever its value.
        /// </summary>
        public VAModbusCoil(short coilNO, bool value, short RegisterNo, int position)
        {
            _Value = value;
            _CoilNO = coilNO;
            _Position = position;
            _RegisterNo = RegisterNo;
            IsModified = false;
        }


        #endregion
    }
}
