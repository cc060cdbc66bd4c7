// Stand-in for IOEx.DriveListEx, the native drive-information wrapper that 033's
// DiskSerialFinder uses as its third way to read the disk serial number. Only the called
// members: Load(), the int indexer and Item.SerialNumber. It reads the serial numbers that the
// Linux kernel exposes under /sys/block/<disk>/device/serial; elsewhere the list stays empty
// (the caller handles an empty list).
using System.Collections.Generic;
using System.IO;

namespace IOEx
{
    /// <summary>
    /// The physical drives of this machine with their serial numbers.
    /// </summary>
    public class DriveListEx : List<DriveListEx.Item>
    {
        private const string BlockDevicesPath = "/sys/block";

        /// <summary>
        /// One physical drive.
        /// </summary>
        public class Item
        {
            public Item(string serialNumber)
            {
                SerialNumber = serialNumber;
            }

            public string SerialNumber { get; private set; }
        }

        /// <summary>
        /// Reads the drives again.
        /// </summary>
        public void Load()
        {
            Clear();
            if (!Directory.Exists(BlockDevicesPath))
                return;
            List<string> devices = new List<string>(Directory.GetDirectories(BlockDevicesPath));
            devices.Sort();
            foreach (string device in devices)
            {
                string serialFile = Path.Combine(Path.Combine(device, "device"), "serial");
                try
                {
                    if (File.Exists(serialFile))
                    {
                        string serial = File.ReadAllText(serialFile).Trim();
                        if (serial.Length > 0)
                            Add(new Item(serial));
                    }
                }
                catch (IOException)
                {
                }
                catch (System.UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
