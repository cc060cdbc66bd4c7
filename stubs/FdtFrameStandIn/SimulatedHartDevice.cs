// Stand-in for a HART field device behind the communication DTM: answers HART commands with
// response code and data bytes (no framing, which the communication DTM owns).
using System.Collections.Generic;

namespace FdtFrameStandIn
{
    /// <summary>
    /// A HART device: command 0 gives its identity; a command sent with data stores the data and
    /// echoes it (write); a command sent without data returns what was stored for it (read).
    /// </summary>
    public class SimulatedHartDevice
    {
        private readonly object _Lock = new object();
        private readonly Dictionary<int, byte[]> _CommandData = new Dictionary<int, byte[]>();

        public byte ManufacturerId { get; set; } = 0x26;
        public byte DeviceType { get; set; } = 0x7E;
        public byte Preambles { get; set; } = 5;
        public byte[] DeviceId { get; set; } = new byte[] { 0x00, 0x12, 0x34 };
        public int PollingAddress { get; set; }
        public byte DeviceStatus { get; set; }

        /// <summary>Commands the device answered, in order.</summary>
        public List<int> Commands { get; } = new List<int>();

        /// <summary>Sets what a read of the command returns.</summary>
        public void SetCommandData(int command, byte[] data)
        {
            lock (_Lock)
            {
                _CommandData[command] = data;
            }
        }

        public byte[] Execute(int command, byte[] data, out byte responseCode)
        {
            lock (_Lock)
            {
                Commands.Add(command);
                responseCode = 0;
                if (command == 0)
                {
                    return new byte[] { 254, ManufacturerId, DeviceType, Preambles, 5, 1, 1, 1, 0, DeviceId[0], DeviceId[1], DeviceId[2] };
                }
                if (data != null && data.Length > 0)
                {
                    _CommandData[command] = data;
                    return data;
                }
                byte[] stored;
                if (_CommandData.TryGetValue(command, out stored))
                {
                    return stored;
                }
                // Command not implemented.
                responseCode = 64;
                return new byte[0];
            }
        }
    }
}
