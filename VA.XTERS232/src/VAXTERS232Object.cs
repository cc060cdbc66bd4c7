namespace PRINENOR.XTERS232
{
    /// <summary>
    /// Object to hold the attributes of a PRINENOR Object
    /// ObjectID - To hold Object ID
    /// ParameterName - To hold PRINENOR Parameter Alias Name
    /// Data - To hold Object Data
    /// </summary>
    public class VAXTERS232Object
    {
        /// <summary>
        /// ObjectID defaults to 0, ParameterName to empty and Data to null when the parameterless
        /// constructor is used.
        /// </summary>
        private short _ObjectID = 0;
        private string _ParameterName = string.Empty;
        private byte[] _Data = null;

        /// <summary>
        /// To get or set Object ID
        /// </summary>
        public short ObjectID
        {
            get { return this._ObjectID; }
            set { this._ObjectID = value; }
        }

        /// <summary>
        /// To get or set Parameter Name
        /// </summary>
        public string ParameterName
        {
            get { return this._ParameterName; }
            set { this._ParameterName = value; }
        }

        /// <summary>
        /// To get or set Data
        /// </summary>
        public byte[] Data
        {
            get { return this._Data; }
            set { this._Data = value; }
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="objectID">To get Object ID</param>
        /// <param name="parameterName">To get Parameter Name</param>
        /// <param name="data">To get Data</param>
        public VAXTERS232Object(short objectID,string parameterName, byte[] data)
        {
            this._ObjectID = objectID;
            this._ParameterName = parameterName;
            this._Data = data;
        }

        public VAXTERS232Object( )
        {
        }
    }
}
