// Stand-in for the plant behind an AMS OPC Data Access server: what Opc.Da.Server connects to in
// place of a DCOM OPC server. It is described by an XML file, named by the environment variable
// OPC_STANDIN_PLANT or else OpcStandIn.xml beside OpcNetApi.dll:
//
//   <OpcStandIn>
//     <Server name="PLANT1" />                                  host names whose server runs
//     <HartDevice path="/DeviceID/0123456789/Param/" offline="false" />
//     <Item id="/DeviceID/FF00112233/BLOCK/TB.ACT_TAG" type="String" value="XV-101" writable="true" offline="false" />
//   </OpcStandIn>
//
// FF items are read and written with their .NET type (System.<type>). A HART device answers on its
// item "<path>HART_Frame": a write of { command, byte count, data... } runs the command on the
// simulated field device and a read gives the reply { command, byte count, response code, device
// status, data... }. The device knows commands 0 (unique identifier), 13 (read tag, descriptor,
// date), 18 (write them) and 170 (a Modbus RTU request in the data, answered from the device's own
// register table); other commands get response code 64. A HART device path that is not listed is a
// device that is online. Offline devices and items make reads and writes throw
// ResultIDException(E_NETWORK_ERROR), as a broken network does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Opc.Da
{
    internal class SimulatedPlant
    {
        private const string HartFrameItem = "HART_Frame";
        private static readonly Dictionary<string, SimulatedPlant> Plants = new Dictionary<string, SimulatedPlant>(StringComparer.OrdinalIgnoreCase);

        private readonly object _Lock = new object();
        private readonly Dictionary<string, FFItem> _Items = new Dictionary<string, FFItem>(StringComparer.Ordinal);
        private readonly Dictionary<string, HartDevice> _HartDevices = new Dictionary<string, HartDevice>(StringComparer.Ordinal);

        public bool IsRunning { get; private set; }

        /// <summary>
        /// The plant server of the host, as the plant file describes it. The file is read again for a
        /// host not seen before.
        /// </summary>
        public static SimulatedPlant Get(string hostName)
        {
            lock (Plants)
            {
                SimulatedPlant plant;
                if (!Plants.TryGetValue(hostName ?? string.Empty, out plant))
                {
                    plant = Load(hostName);
                    Plants[hostName ?? string.Empty] = plant;
                }
                return plant;
            }
        }

        private static SimulatedPlant Load(string hostName)
        {
            SimulatedPlant plant = new SimulatedPlant();
            string file = Environment.GetEnvironmentVariable("OPC_STANDIN_PLANT");
            if (string.IsNullOrEmpty(file))
            {
                file = Path.Combine(Path.GetDirectoryName(typeof(SimulatedPlant).Assembly.Location), "OpcStandIn.xml");
            }
            if (!File.Exists(file))
            {
                return plant;
            }

            XmlDocument document = new XmlDocument();
            document.Load(file);
            foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                switch (element.Name)
                {
                    case "Server":
                        if (string.Equals(element.GetAttribute("name"), hostName, StringComparison.OrdinalIgnoreCase))
                        {
                            plant.IsRunning = true;
                        }
                        break;
                    case "HartDevice":
                        plant._HartDevices[element.GetAttribute("path")] = new HartDevice { Offline = element.GetAttribute("offline") == "true" };
                        break;
                    case "Item":
                        Type type = Type.GetType("System." + element.GetAttribute("type"), true);
                        plant._Items[element.GetAttribute("id")] = new FFItem
                        {
                            Type = type,
                            Value = Convert.ChangeType(element.GetAttribute("value"), type, System.Globalization.CultureInfo.InvariantCulture),
                            Writable = element.GetAttribute("writable") != "false",
                            Offline = element.GetAttribute("offline") == "true"
                        };
                        break;
                }
            }
            return plant;
        }

        public bool Exists(string itemName)
        {
            lock (_Lock)
            {
                return itemName != null && (_Items.ContainsKey(itemName) || itemName.EndsWith("/" + HartFrameItem, StringComparison.Ordinal));
            }
        }

        public ResultID Read(string itemName, out object value)
        {
            value = null;
            lock (_Lock)
            {
                FFItem item;
                if (itemName != null && _Items.TryGetValue(itemName, out item))
                {
                    if (item.Offline)
                    {
                        throw new ResultIDException(ResultID.E_NETWORK_ERROR, "No answer from the device of " + itemName);
                    }
                    value = item.Value;
                    return ResultID.S_OK;
                }

                HartDevice device = HartDeviceOf(itemName);
                if (device == null)
                {
                    return ResultID.Da.E_UNKNOWN_ITEM_NAME;
                }
                if (device.Offline)
                {
                    throw new ResultIDException(ResultID.E_NETWORK_ERROR, "No answer from the device of " + itemName);
                }
                if (device.Reply == null)
                {
                    return ResultID.E_FAIL;
                }
                value = device.Reply;
                return ResultID.S_OK;
            }
        }

        public ResultID Write(string itemName, object value)
        {
            lock (_Lock)
            {
                FFItem item;
                if (itemName != null && _Items.TryGetValue(itemName, out item))
                {
                    if (item.Offline)
                    {
                        throw new ResultIDException(ResultID.E_NETWORK_ERROR, "No answer from the device of " + itemName);
                    }
                    if (!item.Writable)
                    {
                        return ResultID.E_ACCESS_DENIED;
                    }
                    try
                    {
                        item.Value = Convert.ChangeType(value, item.Type, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        return ResultID.Da.E_BADTYPE;
                    }
                    return ResultID.S_OK;
                }

                HartDevice device = HartDeviceOf(itemName);
                if (device == null)
                {
                    return ResultID.Da.E_UNKNOWN_ITEM_NAME;
                }
                if (device.Offline)
                {
                    throw new ResultIDException(ResultID.E_NETWORK_ERROR, "No answer from the device of " + itemName);
                }
                byte[] request = value as byte[];
                if (request == null || request.Length < 2 || request.Length != 2 + request[1])
                {
                    return ResultID.Da.E_BADTYPE;
                }
                device.Reply = device.Answer(request[0], request, 2, request[1]);
                return ResultID.S_OK;
            }
        }

        private HartDevice HartDeviceOf(string itemName)
        {
            if (itemName == null || !itemName.EndsWith("/" + HartFrameItem, StringComparison.Ordinal))
            {
                return null;
            }
            string path = itemName.Substring(0, itemName.Length - HartFrameItem.Length);
            HartDevice device;
            if (!_HartDevices.TryGetValue(path, out device))
            {
                device = new HartDevice();
                _HartDevices[path] = device;
            }
            return device;
        }

        private class FFItem
        {
            public Type Type;
            public object Value;
            public bool Writable;
            public bool Offline;
        }

        /// <summary>
        /// A HART field device as it answers its commands.
        /// </summary>
        private class HartDevice
        {
            private const byte ManufacturerId = 55;
            private const byte DeviceType = 126;
            private const int DeviceId = 0x123456;
            private const int RegisterCount = 4096;

            private readonly byte[] _TagDescriptorDate = new byte[21];
            private readonly ushort[] _Registers = new ushort[RegisterCount];

            public bool Offline;
            public byte[] Reply;

            /// <summary>
            /// Runs the command and gives { command, byte count, response code, device status, data... }.
            /// </summary>
            public byte[] Answer(byte command, byte[] request, int offset, int count)
            {
                byte responseCode = 0;
                List<byte> data = new List<byte>();
                switch (command)
                {
                    case 0:
                        data.AddRange(new byte[] { 254, ManufacturerId, DeviceType, 5, 5, 1, 1, 0x08, 0,
                            (byte)(DeviceId >> 16), (byte)((DeviceId >> 8) & 0xFF), (byte)(DeviceId & 0xFF) });
                        break;
                    case 13:
                        data.AddRange(_TagDescriptorDate);
                        break;
                    case 18:
                        if (count < 21)
                        {
                            responseCode = 5;
                            break;
                        }
                        Array.Copy(request, offset, _TagDescriptorDate, 0, 21);
                        data.AddRange(_TagDescriptorDate);
                        break;
                    case 170:
                        byte[] modbusRequest = new byte[count];
                        Array.Copy(request, offset, modbusRequest, 0, count);
                        byte[] modbusReply = ModbusAnswer(modbusRequest);
                        if (modbusReply == null)
                        {
                            responseCode = 6;
                            break;
                        }
                        data.AddRange(modbusReply);
                        break;
                    default:
                        responseCode = 64;
                        break;
                }

                byte[] reply = new byte[4 + data.Count];
                reply[0] = command;
                reply[1] = (byte)(2 + data.Count);
                reply[2] = responseCode;
                reply[3] = 0;
                data.CopyTo(reply, 4);
                return reply;
            }

            /// <summary>
            /// Answers a Modbus RTU request (CRC included) from the register table; null when its CRC is wrong.
            /// </summary>
            private byte[] ModbusAnswer(byte[] request)
            {
                int length = request.Length;
                if (length < 4)
                {
                    return null;
                }
                ushort crc = Crc(request, length - 2);
                if (request[length - 2] != (crc & 0xFF) || request[length - 1] != (crc >> 8))
                {
                    return null;
                }

                byte function = request[1];
                int address = request[2] << 8 | request[3];
                int quantity = length >= 6 ? request[4] << 8 | request[5] : 0;
                List<byte> reply = new List<byte> { request[0], function };
                switch (function)
                {
                    case 3:
                    case 4:
                        if (length != 8 || quantity < 1 || quantity > 125)
                        {
                            reply = Exception(request, 3);
                        }
                        else if (address + quantity > RegisterCount)
                        {
                            reply = Exception(request, 2);
                        }
                        else
                        {
                            reply.Add((byte)(quantity * 2));
                            for (int i = 0; i < quantity; i++)
                            {
                                reply.Add((byte)(_Registers[address + i] >> 8));
                                reply.Add((byte)_Registers[address + i]);
                            }
                        }
                        break;
                    case 6:
                        if (length != 8)
                        {
                            reply = Exception(request, 3);
                        }
                        else if (address >= RegisterCount)
                        {
                            reply = Exception(request, 2);
                        }
                        else
                        {
                            _Registers[address] = (ushort)quantity;
                            reply = new List<byte>(request).GetRange(0, 6);
                        }
                        break;
                    case 16:
                        if (length < 9 || request[6] != quantity * 2 || length != 9 + quantity * 2)
                        {
                            reply = Exception(request, 3);
                        }
                        else if (address + quantity > RegisterCount)
                        {
                            reply = Exception(request, 2);
                        }
                        else
                        {
                            for (int i = 0; i < quantity; i++)
                            {
                                _Registers[address + i] = (ushort)(request[7 + 2 * i] << 8 | request[8 + 2 * i]);
                            }
                            reply = new List<byte>(request).GetRange(0, 6);
                        }
                        break;
                    default:
                        reply = Exception(request, 1);
                        break;
                }

                crc = Crc(reply.ToArray(), reply.Count);
                reply.Add((byte)(crc & 0xFF));
                reply.Add((byte)(crc >> 8));
                return reply.ToArray();
            }

            private static List<byte> Exception(byte[] request, byte code)
            {
                return new List<byte> { request[0], (byte)(request[1] | 0x80), code };
            }

            /// <summary>
            /// CRC-16 of Modbus RTU (polynomial 0xA001 reflected, start 0xFFFF); sent low byte first.
            /// </summary>
            private static ushort Crc(byte[] data, int length)
            {
                ushort crc = 0xFFFF;
                for (int i = 0; i < length; i++)
                {
                    crc ^= data[i];
                    for (int bit = 0; bit < 8; bit++)
                    {
                        crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                    }
                }
                return crc;
            }
        }
    }
}
