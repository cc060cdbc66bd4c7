/*
 * Builds the same dotted key as the serial channel identity from connection type, port and
 * address, and caches its hash. Port defaults to the text PORT and address to an empty string.
 * GetHashCode and ToString are overridden and read the key through the base's UniqueKey member,
 * while equality is left to the base class.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.XTERS232
{
    public class XTERS232DeviceQuery : ChannelIdentity
    {
        #region Constructor
        public XTERS232DeviceQuery(NamedProperties properties)
        {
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

            _UniqueKey = connectionType + "." + port + "." + address;
            _HashKey = UniqueKey.GetHashCode();
        }
        #endregion

        #region Public & Protected Members

        public override int GetHashCode()
        {
            return _HashKey;
        }


        public override string ToString()
        {
            return UniqueKey;
        }

        #endregion
    }
}
