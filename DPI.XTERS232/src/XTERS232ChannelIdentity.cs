/*
 * Identifies a serial channel by connection type, port and address, joined with dots into
 * _UniqueKey. The hash is computed once from that key in the constructor. Equality and ToString
 * both use the same key.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.XTERS232
{
    public class XTERS232ChannelIdentity : ChannelIdentity
    {
        #region Constructor
        public XTERS232ChannelIdentity(NamedProperties properties)
        {
            // Properties must be non-null and non-empty before any key is read; CONNECTIONTYPE is
            // then read without a ContainsKey check.
            Guard.CollectionNotNullOrEmpty(properties, "properties");

            string port = "PORT";

            if (properties.ContainsKey("PORT"))
            {
                port = properties["PORT"];
            }

            var connectionType = properties["CONNECTIONTYPE"];
            string address = string.Empty;

            if (properties.ContainsKey("ADDRESS"))
            {
                address = Convert.ToString(properties["ADDRESS"]);
            }

            // A missing PORT falls back to the literal text PORT and a missing ADDRESS to an empty
            // string. For example, type RS232, port COM1 and address 5 give RS232.COM1.5, and
            // RS232 alone gives RS232.PORT.
            _UniqueKey = connectionType + "." + port + "." + address;
            _HashKey = _UniqueKey.GetHashCode();
        }
        #endregion

        #region Public & Protected Members

        public override int GetHashCode()
        {
            return _HashKey;
        }


        public override bool Equals(Object obj)
        {
            Guard.ArgumentNotNull(obj, "obj");

            // An object of any other type is never equal, even if its ToString text matches this
            // key.
            if (obj is XTERS232ChannelIdentity == false)
            {
                return false;
            }
            var reference = obj as XTERS232ChannelIdentity;

            if (_UniqueKey == reference._UniqueKey)
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return _UniqueKey;
        }

        #endregion
    }
}
