// Stand-in for the Windows Bluetooth stack behind 32feet.NET: the remembered (paired) devices and the
// link to each. A device is reached over TCP on 127.0.0.1 at the port the setting gives.
// Setting: appSettings key "BluetoothStandInDevices" or else the environment variable
// BLUETOOTH_STANDIN_DEVICES, entries "ADDRESS|Name|Port" separated by ';' (ADDRESS in hex, 12 digits).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;

namespace InTheHand.Net.Bluetooth
{
    internal sealed class StandInDevice
    {
        public BluetoothAddress Address;
        public string Name;
        public int Port;
    }

    internal static class StandInDevices
    {
        internal const string SettingName = "BluetoothStandInDevices";
        internal const string EnvironmentName = "BLUETOOTH_STANDIN_DEVICES";

        /// <summary>
        /// Reads the setting on every call, so a changed setting is seen by the next search.
        /// </summary>
        internal static List<StandInDevice> Load()
        {
            string setting = null;
            try
            {
                setting = ConfigurationManager.AppSettings[SettingName];
            }
            catch (ConfigurationErrorsException)
            {
            }
            if (string.IsNullOrEmpty(setting))
            {
                setting = Environment.GetEnvironmentVariable(EnvironmentName);
            }

            List<StandInDevice> devices = new List<StandInDevice>();
            if (string.IsNullOrEmpty(setting))
            {
                return devices;
            }
            foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('|');
                long address;
                int port;
                if (parts.Length != 3
                    || !long.TryParse(parts[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address)
                    || !int.TryParse(parts[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
                {
                    continue;
                }
                devices.Add(new StandInDevice { Address = new BluetoothAddress(address), Name = parts[1], Port = port });
            }
            return devices;
        }

        internal static StandInDevice Find(BluetoothAddress address)
        {
            return Load().Find(d => d.Address.Equals(address));
        }
    }
}
