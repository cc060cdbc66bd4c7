/*
 * Holds one register as a 16-bit address, its raw bytes and a modified flag that only callers set
 * through the property.
 */
namespace PRINENOR.RTSACP
{
    public class VARTSACPRegister
    {
        #region Variables

        private System.Int16 _Address;
        private byte[] _Data;
        private bool _IsModified;

        #endregion

        #region Public Properties

        public System.Int16 Address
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

        #endregion

        #region Constructors

        /// <summary>
        /// Keeps the caller's array itself rather than a copy, so later changes to that array show
        /// in Data; IsModified starts false.
        /// </summary>
        public VARTSACPRegister(System.Int16 address, byte[] data)
        {
            _Address = address;
            _Data = data;
        }

        /// <summary>
        /// Leaves Address at 0 and Data null until the properties are set.
        /// </summary>
        public VARTSACPRegister()
        {
        }

        #endregion
    }
}
