/*
 * Identifies a Bluetooth channel by a key made of CONNECTIONTYPE, a hyphen and
 * BT_DEST_DEVICE_NAME. Equality, hash code and ToString all come from that key, so identities
 * built from the same two properties compare equal and hash alike.
 */
using System;

using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.RTSACP
{
    public class RTSACPBluetoothChannelIdentity: ChannelIdentity
    {
        public RTSACPBluetoothChannelIdentity(NamedProperties properties)
        {
            var connectionType = properties["CONNECTIONTYPE"];
            var destname = properties["BT_DEST_DEVICE_NAME"];
            _UniqueKey = connectionType + "-" + destname;
            _HashKey = _UniqueKey.GetHashCode();
        }
       public override int GetHashCode()
        {
            return _HashKey;
        }
        /// <summary>
        /// Compares keys case-sensitively; null or any other type, including RTSACPChannelIdentity,
        /// returns false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            RTSACPBluetoothChannelIdentity other = obj as RTSACPBluetoothChannelIdentity;
            if (other is null) return false;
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
