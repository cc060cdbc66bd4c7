/*
 * Builds the ChannelBase for a device from configuration. The one-argument GetChannel takes the
 * channel type from ActuatorConfigurationManager.Ph_Channel, and the two-argument form dispatches
 * on the type it is given. Serial channels take the port name, baud rate, parity, data bits and
 * stop bits from configuration and do not use the device. Bluetooth channels choose a class by the
 * configured BtFramework string and, for FRANSON, by the device's connection type. Every channel
 * is created with hasTimer set to true, and each call returns a new instance.
 */
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Franson.BlueTools;
using System;
using System.IO.Ports;

namespace Belreto.Lantavo.SEHAManager.Domain.Communication
{
    public static class ChannelFactory
    {
        static ChannelFactory()
        {
        }

        public static ChannelBase GetChannel(IDeviceInfo device)
        {
            return GetChannel(GetChannelType(), device);
        }

        public static ChannelBase GetChannel(ChannelType channelType, IDeviceInfo device)
        {
            switch (channelType)
            {
                case ChannelType.Bluetooth:
                    return GetBluetoothChannel(device);
                case ChannelType.SerialPort232:
                    return GetSerialPort232Channel();
                case ChannelType.SerialPort485:
                    return GetSerialPort485Channel();
                default:
                    // Reached for any enum value without a case above, including integers cast to
                    // ChannelType that are outside the enum.
                    throw new ArgumentException(string.Format("ChannelType {0} unknown",
                                                                channelType.ToString()));
            }
        }

        private static ChannelType GetChannelType()
        {
            return ActuatorConfigurationManager.Ph_Channel;
        }

        private static ChannelBase GetSerialPort232Channel()
        {
            // Parity and stop bits are stored in configuration as numbers and cast straight to the
            // System.IO.Ports enums, so a value outside those enums is not rejected here.
            return new SerialPort232Channel(
                    ActuatorConfigurationManager.Flush_Timeout,
                    ActuatorConfigurationManager.Read_Timeout,
                    ActuatorConfigurationManager.Write_Timeout,
                    ActuatorConfigurationManager.Channel_Timeout,
                    ActuatorConfigurationManager.Com_Port_Display,
                    ActuatorConfigurationManager.Baud_Rate_232,
                    (Parity)ActuatorConfigurationManager.Com_Parity,
                    ActuatorConfigurationManager.Com_DataBits,
                    (StopBits)ActuatorConfigurationManager.Com_StopBits,
                    true);
        }

        private static ChannelBase GetSerialPort485Channel()
        {
            // Unlike the RS-232 channel, the read waiting time here is a constant rather than a
            // configuration value, and the baud rate comes from Baud_Rate_485.
            return new SerialPort485Channel(
                    ActuatorConfigurationManager.Flush_Timeout,
                    10,
                    ActuatorConfigurationManager.Write_Timeout,
                    ActuatorConfigurationManager.Channel_Timeout,
                    ActuatorConfigurationManager.Com_Port_Display,
                    ActuatorConfigurationManager.Baud_Rate_485,
                    (Parity)ActuatorConfigurationManager.Com_Parity,
                    ActuatorConfigurationManager.Com_DataBits,
                    (StopBits)ActuatorConfigurationManager.Com_StopBits,
                    true);
        }

        private static ChannelBase GetBluetoothChannel(IDeviceInfo device)
        {
            var btFramework = ActuatorConfigurationManager.BtFramework;
            switch (btFramework)
            {
                case "FRANSON":
                    // This path needs device to be a BluetoothDeviceInfo. For any other
                    // IDeviceInfo, such as NoDeviceInfo, the as-cast gives null and reading
                    // ConnectionType throws.
                    var connectionType = (device as BluetoothDeviceInfo).ConnectionType;
                    // Only the exact, case-sensitive string BLE selects BLEChannel, which is built
                    // from the address string. Null, empty or any other value falls through to the
                    // RemoteService-based channel.
                    if (!string.IsNullOrEmpty(connectionType) && connectionType.Equals("BLE"))
                    {
                        return new BLEChannel((device as BluetoothDeviceInfo).BLEDeviceAddress,
                                               ActuatorConfigurationManager.Flush_Timeout,
                                               ActuatorConfigurationManager.Read_Timeout,
                                               ActuatorConfigurationManager.Write_Timeout,
                                               ActuatorConfigurationManager.Channel_Timeout, true);
                    }

                    // A non-null getInfo() result that is not a RemoteService makes this cast
                    // throw InvalidCastException.
                    return new BluetoothChannel((RemoteService)device.getInfo(),
                                             ActuatorConfigurationManager.Flush_Timeout,
                                             ActuatorConfigurationManager.Read_Timeout,
                                             ActuatorConfigurationManager.Write_Timeout,
                                             ActuatorConfigurationManager.Channel_Timeout, true);
                case "WCL":
                    // Here getInfo() must hold a WCLAddressAndRadioDTO; a non-null object of
                    // another type makes the cast throw.
                    return new WCLBluetoothChannel((WCLAddressAndRadioDTO)device.getInfo(),
                                             ActuatorConfigurationManager.Flush_Timeout,
                                             ActuatorConfigurationManager.Read_Timeout,
                                             ActuatorConfigurationManager.Write_Timeout,
                                             ActuatorConfigurationManager.Channel_Timeout, true);
                default:
                    // BtFramework is matched case-sensitively against FRANSON and WCL; anything
                    // else, including null, ends here.
                    throw new NotImplementedException("btFramework for ChannelBase not valid.");
            }
        }
    }
}
