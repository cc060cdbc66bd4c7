// Stand-in for Opc.ResultID of the OPC .NET API (OpcNetApi.dll): the result code an OPC server
// returns for each item of a read or write. Only the members the callers use are here.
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

        /// <summary>
        /// The operation succeeded.
        /// </summary>
        public static readonly ResultID S_OK = new ResultID("S_OK");

        public ResultID(string name)
        {
            _Name = name;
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
