// Stand-in for Opc.ResultID of the OPC .NET API (OpcNetApi.dll): the result code an OPC server
// returns for each item of a read or write, with the HRESULT it carries. Only the members the callers use are here.
using System;

namespace Opc
{
    /// <summary>
    /// A named OPC result code; two results are equal when their names are equal.
    /// </summary>
    [Serializable]
    public struct ResultID
    {
        private readonly string _Name;
        private readonly int _Code;

        /// <summary>
        /// The operation failed.
        /// </summary>
        public static readonly ResultID E_FAIL = new ResultID("E_FAIL", unchecked((int)0x80004005));

        /// <summary>
        /// The server or the device behind it cannot be reached.
        /// </summary>
        public static readonly ResultID E_NETWORK_ERROR = new ResultID("E_NETWORK_ERROR", unchecked((int)0x8004100A));

        /// <summary>
        /// The server does not support the operation.
        /// </summary>
        public static readonly ResultID E_NOTSUPPORTED = new ResultID("E_NOTSUPPORTED", unchecked((int)0x80004021));

        /// <summary>
        /// The item may not be written.
        /// </summary>
        public static readonly ResultID E_ACCESS_DENIED = new ResultID("E_ACCESS_DENIED", unchecked((int)0x80070005));

        public ResultID(string name, int code)
        {
            _Name = name;
            _Code = code;
        }

        /// <summary>
        /// The HRESULT of the result (0 for S_OK).
        /// </summary>
        public int Code
        {
            get { return _Code; }
        }

        /// <summary>
        /// Data Access results.
        /// </summary>
        public class Da
        {
            /// <summary>
            /// The server knows no item of this name.
            /// </summary>
            public static readonly ResultID E_UNKNOWN_ITEM_NAME = new ResultID("E_UNKNOWN_ITEM_NAME", unchecked((int)0xC0040007));

            /// <summary>
            /// The value cannot be converted to the item's type.
            /// </summary>
            public static readonly ResultID E_BADTYPE = new ResultID("E_BADTYPE", unchecked((int)0xC0040004));
        }

        /// <summary>
        /// The operation succeeded.
        /// </summary>
        public static readonly ResultID S_OK = new ResultID("S_OK");

        public ResultID(string name)
        {
            _Name = name;
            _Code = 0;
        }

        public string Name
        {
            get { return _Name; }
        }

        public static bool operator ==(ResultID a, ResultID b)
        {
            return string.Equals(a._Name, b._Name, StringComparison.Ordinal);
        }

        public static bool operator !=(ResultID a, ResultID b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is ResultID && this == (ResultID)obj;
        }

        public override int GetHashCode()
        {
            return _Name == null ? 0 : _Name.GetHashCode();
        }

        public override string ToString()
        {
            return _Name;
        }
    }
}
