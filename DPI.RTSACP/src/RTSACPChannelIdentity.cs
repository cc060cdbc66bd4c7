/*
 * Identifies a channel by the key CONNECTIONTYPE.PORT.ADDRESS, taken from the properties, and
 * caches the key's hash at construction; equality and ToString use the same key.
 */
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;

namespace SOLRELIO.RTSACP
{
    public class RTSACPChannelIdentity : ChannelIdentity
    {
        public RTSACPChannelIdentity(NamedProperties properties)
        {
            Guard.CollectionNotNullOrEmpty(properties, "properties");

            // Without a PORT entry the literal text PORT goes into the key, and without ADDRESS
            // that part is empty, so connection type X alone gives "X.PORT.".
            var portStr = "PORT";

            if (properties.ContainsKey("PORT"))
            {
                portStr = properties["PORT"];
            }
            
            var connectionType = properties["CONNECTIONTYPE"];
            string destinationDeviceIp = string.Empty;
            if (properties.ContainsKey("ADDRESS"))
            {
                destinationDeviceIp = Convert.ToString(properties["ADDRESS"]);
            }
            
            
            _UniqueKey = connectionType + "." + portStr + "." + destinationDeviceIp;
            // String hash codes are not guaranteed to match across processes, so this cached hash
            // is only meaningful in memory.
            _HashKey = _UniqueKey.GetHashCode();
        }

        public override int GetHashCode()
        {
            return _HashKey;
        }
        public override bool Equals(Object obj)
        {
            Guard.ArgumentNotNull(obj, "obj");
            RTSACPChannelIdentity other = obj as RTSACPChannelIdentity;
            if (other is null)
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
