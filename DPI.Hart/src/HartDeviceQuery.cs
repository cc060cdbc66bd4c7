/*
 * Builds a channel identity key of the form connection type, port and address, joined by dots, and
 * caches its hash.
 */
using System;
using SOLRELIO.Network;
using SOLRELIO.Common;

namespace SOLRELIO.HART
{
    public class HartDeviceQuery : ChannelIdentity
    {
        public HartDeviceQuery(NamedProperties properties)
        {

            // Without PORT the literal "PORT" is used, and without ADDRESS an empty string. For
            // example, type "x" with ADDRESS 3 gives "x.PORT.3".
            string strPort = "PORT";
            if (properties.ContainsKey("PORT"))
                strPort = properties["PORT"];

            string strConnectionType = properties["CONNECTIONTYPE"];
                string strAddress = string.Empty;
            
            if (properties.ContainsKey("ADDRESS"))
                strAddress = Convert.ToString(properties["ADDRESS"]);

            _UniqueKey = strConnectionType + "." + strPort+"."+ strAddress;
            // The hash is computed once here, so GetHashCode agrees for queries with equal keys.
            _HashKey = UniqueKey.GetHashCode();
        }

        public override int GetHashCode()
        {
            return _HashKey;
        }

        public override string ToString()
        {
            return UniqueKey;
        }
    }
}
