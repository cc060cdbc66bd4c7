/*
 * Serializable status code wrapping a 32-bit unsigned value, with equality and ordering operators,
 * conversions to and from uint and StatusCode, and tests on its bit flags. Zero means good, the
 * top bit 0x80000000 marks an error and bit 0x40000000 marks uncertain. As a result, 0xC0000000
 * tests as both an error and uncertain.
 */
using System;
using System.Runtime.Serialization;
using SOLRELIO.Common;
using Convert = System.Convert;

namespace SOLRELIO.WCFCore
{
    [DataContract]
    public class WcfStatusCode
    {
        private uint _Code;

        #region Constructor
        public WcfStatusCode()
        {
        }

        public WcfStatusCode(uint code)
        {
            _Code = code;
        }
        public WcfStatusCode(Exception e,uint code)
        {
            _Code = code;
        }
        #endregion

        #region Properties

        [DataMember]
        public uint Code
        {
            get { return _Code; }
            set { _Code = value; }
        }

        /// <summary>
        /// Each access creates a new instance, so compare with == or by Code rather than by
        /// reference.
        /// </summary>
        [DataMember]
        public static WcfStatusCode Good
        {
            get
            {
                return new WcfStatusCode(((uint)(0)));
            }
        }

        [DataMember]
        public static WcfStatusCode Bad
        {
            get
            {
                return new WcfStatusCode(((uint)(0x80000000)));
            }
        }
        #endregion

        #region Operators
        /// <summary>
        /// Equals and GetHashCode keep the reference-based behaviour of object; only the == and !=
        /// operators compare Code values.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public static bool operator !=(WcfStatusCode a, WcfStatusCode b)
        {
            return !(a == b);
        }
        public static bool operator !=(WcfStatusCode a, uint b)
        {
            return a._Code != b;
        }

        /// <summary>
        /// Two nulls are equal and a null never equals a non-null. Otherwise the codes decide, so
        /// Good == new WcfStatusCode(0) is true.
        /// </summary>
        public static bool operator ==(WcfStatusCode a, WcfStatusCode b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return ReferenceEquals(a, b);
            return a._Code == b._Code;
        }

        /// <summary>
        /// Reads a._Code directly, so the status code operand must not be null.
        /// </summary>
        public static bool operator ==(WcfStatusCode a, uint b)
        {
            return a._Code == b;
        }

        /// <summary>
        /// Unsigned comparison, so Bad (0x80000000) is greater than Good (0).
        /// </summary>
        public static bool operator <(WcfStatusCode a, WcfStatusCode b)
        {
            return a._Code < b._Code;
        }

        public static bool operator >(WcfStatusCode a, WcfStatusCode b)
        {
            return a._Code > b._Code;
        }

        public static explicit operator uint(WcfStatusCode code)
        {
            return ReferenceEquals(code, null) ? 0u : code._Code;
        }

        public static implicit operator WcfStatusCode(uint code)
        {
            return new WcfStatusCode(code);
        }
        #endregion

        #region Member Functions
        /// <summary>
        /// Reads Code directly, so a null argument throws; the uint overload takes the raw value
        /// instead.
        /// </summary>
        public static bool IsGood(WcfStatusCode code)
        {
            return (code.Code == 0);
        }

        public static bool IsGood(uint code)
        {
            return (code == 0);
        }
        /// <summary>
        /// Goes through the uint cast, so a null code becomes 0 and tests as not uncertain;
        /// 0x40000001 tests true.
        /// </summary>
        public static bool IsUncertain(WcfStatusCode code)
        {
            return ((((uint)(code)) & ((uint)(0x40000000))) == ((uint)(0x40000000)));
        }

        public static bool IsError(WcfStatusCode code)
        {
            return ((code.Code & ((uint)(0x80000000))) == ((uint)(0x80000000)));
        }
        #endregion

        public override string ToString()
        {
            return
                string.Format("Status Code = {0}", this._Code);
        }

        public StatusCode CloneToStatusCode()
        {
            return new StatusCode(this.Code);
        }

        public static WcfStatusCode CloneToWcfStatusCode(StatusCode status)
        {
            return new WcfStatusCode { Code = status.Code };
        }
    }
}
