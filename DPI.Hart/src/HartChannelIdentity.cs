/*
 * Derives an equality key for a HART serial channel from its connection properties, so that
 * channel objects built from matching properties compare equal and hash alike. The constructor
 * builds the key string once; GetHashCode, Equals and ToString all read that same key and never
 * change it.
 */
using SOLRELIO.Common;
using SOLRELIO.Util;
using System;

namespace SOLRELIO.HART
{
    public class HartChannelIdentity : SOLRELIO.Network.ChannelIdentity
    {
        public HartChannelIdentity(NamedProperties properties)
        {
            Guard.CollectionNotNullOrEmpty(properties, "properties");

            string port = string.Empty;
            if (properties.ContainsKey(Constants.PORT))
            {
                port = properties[Constants.PORT];
            }

            string key = "solrelio.Hart.serial";

            //In case of RS485 multiplexer connection, port will be wrong for all hart devices, so port is not required for hash
            if (properties[Constants.CONNECTIONTYPE].ToString().Equals("solrelio.ams"))
            {
                key += properties.ContainsKey(Constants.DEVICETAG) ? properties[Constants.DEVICETAG].ToString() : string.Empty;
            }

            if (properties[Constants.CONNECTIONTYPE].ToString().Equals("solrelio.multiplexer.rs485"))
            {
                key += properties.ContainsKey(Constants.DEVICETAG) ? properties[Constants.DEVICETAG].ToString() : string.Empty;
            }

            // Example: connection type solrelio.multiplexer.rs485, device tag TT101 and port COM3
            // give solrelio.Hart.serialTT101.COM3. A connection type other than the two above
            // gives solrelio.Hart.serial.COM3, and a missing port leaves a trailing dot.
            _UniqueKey = key + "." + port;
            _HashKey = _UniqueKey.GetHashCode();
        }

        public override int GetHashCode()
        {
            return _HashKey;
        }

        public override bool Equals(Object obj)
        {
            Guard.ArgumentNotNull(obj, "obj");

            HartChannelIdentity other = obj as HartChannelIdentity;
            if (other == null)
            {
                return false;
            }

            if (_UniqueKey == other._UniqueKey)
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return _UniqueKey;
        }
    }
}
