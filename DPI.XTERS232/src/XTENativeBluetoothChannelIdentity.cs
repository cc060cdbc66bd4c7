/*
 * Identifies a channel by connection type and Bluetooth destination device name, joined with a
 * hyphen into _UniqueKey. Equality compares only that key. The hash is the key's hash computed
 * once in the constructor, so identities built from equal properties match in hash-based
 * collections.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.XTERS232
{
    public class XTENativeBluetoothChannelIdentity : ChannelIdentity
    {
        public XTENativeBluetoothChannelIdentity(NamedProperties properties)
        {
            var connectionType = properties["CONNECTIONTYPE"];
            string btdestDeviceName = properties["BT_DEST_DEVICE_NAME"];

            _UniqueKey = connectionType + "-" + btdestDeviceName;
            _HashKey = _UniqueKey.GetHashCode();
        }

        public override int GetHashCode()
        {
            return _HashKey;
        }

        public override bool Equals(Object obj)
        {
            var reference = obj as XTENativeBluetoothChannelIdentity;
            if (reference == null)
                return false;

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
    }
}
