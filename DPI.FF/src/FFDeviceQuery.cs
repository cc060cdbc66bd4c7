/*
 * Builds a channel identity key from the connection type and port, so queries on the same channel
 * produce the same string and hash.
 */
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
    public class FFDeviceQuery: ChannelIdentity
    {
        public FFDeviceQuery(NamedProperties properties)
        {
            //ConnectionType - Port Number or IP address
            string key = "PORT";
            // Without a PORT property the literal PORT is used; for example, type A with port 1
            // gives the key A.1.
            if (properties.ContainsKey("PORT"))
                key = properties["PORT"];

            string connectionType = properties["CONNECTIONTYPE"];//channel properties
            _UniqueKey = connectionType + '.' + key;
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
