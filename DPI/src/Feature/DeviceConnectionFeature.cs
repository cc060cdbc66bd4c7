/*
 * Decides whether a feature expression applies to a device by matching its tokens against the
 * device's connection type and, for Modbus, its device name. The expression is split into
 * alternatives, and the method returns true as soon as any alternative is a token that the current
 * connection type accepts. Each connection type maps to one or two tokens, and anything unmatched
 * falls through to false.
 */
using System;
using System.Linq;
using SOLRELIO.Network;

namespace SOLRELIO.Feature
{
    public class DeviceConnectionFeature : FeatureBase
    {
        public DeviceConnectionFeature(string value, IDevice device) : base(value,device) { }

        /// <summary>
        /// Checks the feature flags against the device's connectionType strings.
        /// </summary>
        public override bool IsFeatureEnabled(string name)
        {
            // A null or empty expression enables nothing.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Only "OR" and "Or" separate alternatives, and lowercase "or" does not; each piece is
            // trimmed, then compared whole and case-sensitively. Example: "IsModbus Or IsHart"
            // gives ["IsModbus", "IsHart"], while "IsModbus or IsHart" stays one token that
            // matches nothing.
            var ss = name.Split(new string[] { "OR", "Or" }, StringSplitOptions.None).Select(item => item.Trim()).ToList();

            if (_Device.Identity.ConnectionType.Equals("solrelio.modbus.serial.rtuSlave") && ss.Contains("IsRDMSlave"))
            {
                return true;
            }
            if (_Device.Identity.ConnectionType.Equals("solrelio.xters232.serial.rs232")
                || _Device.Identity.ConnectionType.Equals("solrelio.xters232.serial.bluetooth"))
            {
                if (ss.Contains("IsXTERS232"))
                {
                    return true;
                }
            }
            if (_Device.Identity.ConnectionType.Equals("solrelio.rtsacp.serial.rtsacp")
                || _Device.Identity.ConnectionType.Equals("solrelio.rtsacp.serial.bluetooth"))
            {
                if (ss.Contains("IsRTSACP"))
                {
                    return true;
                }
            }
            // Devices named "RTS" follow their own Modbus rules: serial RTU and offline accept
            // IsModbus, TCP needs IsRTSModbusTCP instead, and Bluetooth Modbus matches nothing
            // here.
            if (_Device.Identity.DeviceName.Equals("RTS"))
            {
                if (_Device.Identity.ConnectionType.Equals("solrelio.modbus.serial.rtu") && ss.Contains("IsModbus"))
                {
                    return true;
                }
                if (_Device.Identity.ConnectionType.Equals("solrelio.modbus.serial.offline") && ss.Contains("IsModbus"))
                {
                    return true;
                }
                if (_Device.Identity.ConnectionType.Equals("solrelio.modbus.serial.tcp") && ss.Contains("IsRTSModbusTCP"))
                {
                    return true;
                }
            }
            else
            {
                // For devices not named "RTS", TCP accepts IsModbus along with RTU and Bluetooth.
                if (_Device.Identity.ConnectionType.Equals("solrelio.modbus.serial.rtu")
                    || _Device.Identity.ConnectionType.Equals("solrelio.modbus.serial.tcp")
                    || _Device.Identity.ConnectionType.Equals("solrelio.modbus.serial.bluetooth"))
                {
                    if (ss.Contains("IsModbus"))
                    {
                        return true;
                    }
                }
                // TCP also appears in the previous condition, so this check only adds the offline
                // case.
                if (_Device.Identity.ConnectionType.Equals("solrelio.modbus.serial.offline")
                    || _Device.Identity.ConnectionType.Equals("solrelio.modbus.serial.tcp"))
                {
                    if (ss.Contains("IsModbus"))
                    {
                        return true;
                    }
                }
            }
            // Four connection types, including the DTM and multiplexer ones, all answer to the
            // single IsHart token.
            if (_Device.Identity.ConnectionType.Equals("solrelio.DortaTro.Hart")
                || _Device.Identity.ConnectionType.Equals("solrelio.hart.serial.bel202")
                || _Device.Identity.ConnectionType.Equals("solrelio.multiplexer.rs485") || _Device.Identity.ConnectionType.Equals("solrelio.dtm.hart"))
            {
                if (ss.Contains("IsHart"))
                {
                    return true;
                }
            }

            // Fieldbus over these three connection types uses IsFFSOLO, while the DortaTro
            // Fieldbus below needs IsFFSNAPON.
            if (_Device.Identity.ConnectionType.Equals("solrelio.ni.ff")
                || _Device.Identity.ConnectionType.Equals("solrelio.velledex.ff") || _Device.Identity.ConnectionType.Equals("solrelio.dtm.ff"))
            {
                if (ss.Contains("IsFFSOLO"))
                {
                    return true;
                }
            }
            if (_Device.Identity.ConnectionType.Equals("solrelio.DortaTro.Fieldbus"))
            {
                if (ss.Contains("IsFFSNAPON"))
                {
                    return true;
                }
            }

            // No alternative matched a token accepted for this connection type.
            return false;
        }
    }
}
