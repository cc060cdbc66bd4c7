using SOLRELIO.Common;
using SOLRELIO.Util;
using System;

namespace SOLRELIO.FFDTM
{
    /// <summary>
    /// Identity of a DTM tunnelled FF channel: one channel per connection type and device tag.
    /// </summary>
    public class FFChannelIdentity : SOLRELIO.Network.ChannelIdentity
    {
        /// <summary>
        /// The key is the connection type, followed by "." and the device tag when the properties
        /// hold one; type "A" with tag "B" gives "A.B".
        /// </summary>
        public FFChannelIdentity(NamedProperties properties)
        {
            Guard.CollectionNotNullOrEmpty(properties, "properties");

            string key = properties.GetFailSafeString(Constants.CONNECTIONTYPE);
            if (properties.ContainsKey(Constants.DEVICETAG))
            {
                key += "." + properties[Constants.DEVICETAG];
            }

            _UniqueKey = key;
            // The hash and Equals both come from the key alone, so identities built from equal
            // type and tag count as the same channel.
            _HashKey = _UniqueKey.GetHashCode();
        }

        public override int GetHashCode()
        {
            return _HashKey;
        }

        public override bool Equals(Object obj)
        {
            FFChannelIdentity other = obj as FFChannelIdentity;
            if (other == null)
            {
                return false;
            }

            return _UniqueKey == other._UniqueKey;
        }

        public override string ToString()
        {
            return _UniqueKey;
        }
    }
}
