using System;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Identifies a serial or Bluetooth Modbus channel by connection type, port and address.
    /// </summary>
    public class ModbusChannelIdentity : ChannelIdentity
    {
        public ModbusChannelIdentity(NamedProperties properties)
        {
            Guard.CollectionNotNullOrEmpty(properties, "properties");
            // Without a PORT key, the literal text "PORT" is used, so every identity that has no
            // port shares that segment and the channel keyed by it.
            string port = properties.ContainsKey("PORT") ? properties["PORT"] : "PORT";
            string address = properties.ContainsKey("ADDRESS") ? Convert.ToString(properties["ADDRESS"]) : string.Empty;
            // For example, CONNECTIONTYPE "rtu", PORT "COM3" and ADDRESS "5" give "rtu.COM3.5".
            // Without ADDRESS the key ends in a dot, as in "rtu.COM3.".
            _UniqueKey = properties["CONNECTIONTYPE"] + "." + port + "." + address;
            // The hash is computed once from the finished key, so equal keys always give equal
            // hashes.
            _HashKey = _UniqueKey.GetHashCode();
        }

        public override int GetHashCode()
        {
            return _HashKey;
        }

        public override bool Equals(Object obj)
        {
            ModbusChannelIdentity other = obj as ModbusChannelIdentity;
            // The cast requires this exact class hierarchy, so a TCP identity never equals a
            // serial one even when both keys have the same text.
            return !(other is null) && _UniqueKey == other._UniqueKey;
        }

        public override string ToString()
        {
            return _UniqueKey;
        }
    }

    /// <summary>
    /// Identifies a Modbus TCP channel by connection type, IP address and TCP port.
    /// </summary>
    public class ModbusTCPChannelIdentity : ChannelIdentity
    {
        public ModbusTCPChannelIdentity(NamedProperties properties)
        {
            Guard.CollectionNotNullOrEmpty(properties, "properties");
            string ipAddress = properties.ContainsKey("IPADDRESS") ? properties["IPADDRESS"] : string.Empty;
            string tcpPort = properties.ContainsKey("TCPPORT") ? properties["TCPPORT"] : string.Empty;
            // A missing IPADDRESS or TCPPORT leaves that segment empty. For example, "tcp" with
            // only TCPPORT "502" gives "tcp..502".
            _UniqueKey = properties["CONNECTIONTYPE"] + "." + ipAddress + "." + tcpPort;
            _HashKey = _UniqueKey.GetHashCode();
        }

        public override int GetHashCode()
        {
            return _HashKey;
        }

        public override bool Equals(Object obj)
        {
            ModbusTCPChannelIdentity other = obj as ModbusTCPChannelIdentity;
            return !(other is null) && _UniqueKey == other._UniqueKey;
        }

        public override string ToString()
        {
            return _UniqueKey;
        }
    }
}
