// Stand-in for a FOUNDATION Fieldbus H1 device behind the communication DTM: object dictionary
// entries addressed by index and subindex, read and written through FMS services.
using System.Collections.Generic;

namespace FdtFrameStandIn
{
    /// <summary>
    /// An FF device's object dictionary. Reading an entry that does not exist gives the FMS access
    /// error "object non-existent" (class 6, code 7).
    /// </summary>
    public class SimulatedFFDevice
    {
        private readonly object _Lock = new object();
        private readonly Dictionary<long, byte[]> _Objects = new Dictionary<long, byte[]>();

        /// <summary>Physical device tag, answered to SM Identify.</summary>
        public string Tag { get; set; } = "FV-201";

        /// <summary>Device ID, answered to SM Identify.</summary>
        public string DeviceId { get; set; } = "000000FF01";

        public const byte AccessErrorClass = 6;
        public const byte ObjectNonExistent = 7;

        private static long Key(int index, int subIndex)
        {
            return ((long)index << 16) | (uint)subIndex;
        }

        public void SetObject(int index, int subIndex, byte[] data)
        {
            lock (_Lock)
            {
                _Objects[Key(index, subIndex)] = data;
            }
        }

        public bool Read(int index, int subIndex, out byte[] data)
        {
            lock (_Lock)
            {
                return _Objects.TryGetValue(Key(index, subIndex), out data);
            }
        }

        public void Write(int index, int subIndex, byte[] data)
        {
            SetObject(index, subIndex, data);
        }
    }
}
