/*
 * Finds the machine's serial ports through the Windows setup API and registry, and turns them into
 * name lists for individual protocols. GetPortInformation is the shared source. It walks the
 * present devices of the Ports class, keeps those whose PortName starts with COM, and records each
 * one's device description and a type flag. The per-protocol methods either pick names from that
 * list, or start from the framework's port names and drop entries by description. IsInUse probes
 * one port by opening it exclusively, and two helpers test network reachability and TCP listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Threading;
using System.Collections.ObjectModel;
using System.Reflection;

namespace SOLRELIO.Util
{
    public class ComPortHelper
    {
        #region Win32

        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        /// <summary>
        /// CreateFile's failure return. IsInUse compares it with the handle widened to 64 bits, so
        /// it matches in both 32-bit and 64-bit processes.
        /// </summary>
        private const Int32 INVALID_HANDLE_VALUE = -1;
        private const Int32 DIGCF_PRESENT = 2;
        private const Int32 SPDRP_DEVTYPE = 12;
        private const Int32 MAX_DEV_LEN = 1000;
        private const Int32 SPDRP_DEVICEDESC = 0; // DeviceDesc (R/W)
        private const Int32 DICS_FLAG_GLOBAL = 1;
        private const Int32 DICS_FLAG_CONFIGSPECIFIC = 2;
        private const Int32 DICS_FLAG_CONFIGGENERAL = 4;
        private const Int32 DIREG_DEV = 1;
        private const Int32 DIREG_DRV = 2;
        private const Int32 DIREG_BOTH = 4;
        private const Int32 KEY_QUERY_VALUE = 1;
        private const Int32 KEY_SET_VALUE = 2;
        private const Int32 KEY_CREATE_SUB_KEY = 4;

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            public Int32 cbSize;
            public Guid ClassGuid;
            public Int32 DevInst;
            public UInt64 Reserved;
        };

        #endregion

        #region Methods from Win32

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateFile(
        string filename,
        UInt32 access,
        UInt32 sharemode,
        UInt32 security_attributes,
        UInt32 creation,
        UInt32 flags,
        UInt32 template
        );

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, UInt32 Property, out UInt32 PropertyRegDataType, StringBuilder lpData, UInt32 PropertyBufferSize, out UInt32 RequiredSize);

        [DllImport("setupapi.dll")]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, UInt32 Enumerator, IntPtr hwndParent, UInt32 Flags);

        [DllImport("setupapi.dll")]
        private static extern bool SetupDiClassGuidsFromName(String ClassName, [Out] Guid[] ClassGuidList, Int32 ClassGuidListSize, out Int32 RequiredSize);

        [DllImport("setupapi.dll")]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr devInfoHandle, int MemberIndex, out SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll")]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("setupapi.dll")]
        private static extern IntPtr SetupDiOpenDevRegKey(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, UInt32 Scope, UInt32 HwProfile, UInt32 KeyType, UInt32 samDesired);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern Int32 RegQueryValueEx(IntPtr hKey, String lpValueName, Int32 lpReserved, out UInt32 lpType, StringBuilder lpData, ref UInt32 lpcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Int32 RegCloseKey(IntPtr hKey);

        #endregion

        /// <summary>
        /// Enumerates present devices of the Ports setup class and returns one PortInfo for each
        /// device whose PortName starts with COM. Any exception is logged and the list built so far
        /// is returned, so callers get a partial or empty list rather than an exception.
        /// </summary>
        public static List<PortInfo> GetPortInformation()
        {
            List<PortInfo> ports = new List<PortInfo>();

            try
            {
                int bytesReturned = 0;
                Guid[] guids = null;
                // The first call passes no array and a size of zero, only to learn how many class
                // GUIDs match the name Ports.
                SetupDiClassGuidsFromName("Ports", guids, 0, out bytesReturned);

                // With no matching setup class there is nothing to enumerate, so the empty list
                // goes back.
                if (bytesReturned == 0) { return ports; }

                guids = new Guid[bytesReturned];

                // The second call fills the sized array; only the first GUID is used below.
                SetupDiClassGuidsFromName("Ports", guids, bytesReturned, out bytesReturned);

                IntPtr hdevInfo = SetupDiGetClassDevs(ref guids[0], (UInt32)0, IntPtr.Zero, DIGCF_PRESENT);

                Int32 index = 0;
                bool hasMoreData = true;
                while (hasMoreData)
                {
                    SP_DEVINFO_DATA DeviceInfoData = new SP_DEVINFO_DATA();
                    // Two Int32 fields, a Guid and a pointer: 4 + 4 + 16 + 8 = 32 bytes in a
                    // 64-bit process, and 28 in a 32-bit one.
                    DeviceInfoData.cbSize = sizeof(Int32) * 2 + Marshal.SizeOf(typeof(Guid)) + IntPtr.Size;
                    // Returns false once index passes the last device in the set, which ends the
                    // loop.
                    hasMoreData = SetupDiEnumDeviceInfo(hdevInfo, index, out DeviceInfoData);
                    if (hasMoreData == true)
                    {
                        IntPtr hDeviceRegistryKey = SetupDiOpenDevRegKey(hdevInfo, ref DeviceInfoData, DICS_FLAG_GLOBAL, 0, DIREG_DEV, KEY_QUERY_VALUE);
                        if (hDeviceRegistryKey != IntPtr.Zero)
                        {
                            // Buffer size in bytes handed to RegQueryValueEx; it is reused below
                            // as the out parameter for the property's required size.
                            UInt32 nSize = 256;
                            UInt32 lpRegKeyType = 0;
                            StringBuilder sb = new StringBuilder();
                            RegQueryValueEx(hDeviceRegistryKey, "PortName", 0, out lpRegKeyType, sb, ref nSize);
                            string psPortName = sb.ToString();
                            // Only names with the COM prefix are kept, so for example LPT1 from
                            // the same class is left out.
                            if (psPortName.StartsWith("COM"))
                            {
                                PortInfo portInfo = new PortInfo();
                                portInfo.Name = psPortName;
                                portInfo.Type = 0;
                                portInfo.Description = psPortName;
                                UInt32 cbData = 1024;
                                UInt32 ulPropertyRegDataType = 0;
                                StringBuilder dataBuffer = new StringBuilder((Int32)cbData);
                                SetupDiGetDeviceRegistryProperty(hdevInfo, ref DeviceInfoData, SPDRP_DEVICEDESC, out ulPropertyRegDataType, dataBuffer, cbData, out nSize);
                                string friendlyName = dataBuffer.ToString();
                                portInfo.Description = friendlyName;
                                friendlyName = friendlyName.ToLower();
                                // The description is lowered first, so the test ignores case: USB
                                // Serial Port (COM5) becomes usb serial port (com5), contains usb,
                                // and gets Type 1.
                                if (friendlyName.Contains("usb") || friendlyName.Contains("viator") || friendlyName.Contains("microlink")) { portInfo.Type = 1; }
                                ports.Add(portInfo);
                            }
                            // The key is closed for every opened device, whether or not it was a
                            // COM port.
                            RegCloseKey(hDeviceRegistryKey);
                        }
                    }
                    index++;
                    // Caps the walk at indices 0 to 255, so at most 256 devices are examined even
                    // if enumeration keeps succeeding.
                    if (index > 255) { break; }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, @"Exception occurred in GetPortInformation", ex);
            }
            return ports;
        }


        /// <summary>
        /// Returns true when the port could be opened exclusively and closed again. Returns false
        /// when it could not, or when any step threw. PortStatusFinder maps this result to a port
        /// status.
        /// </summary>
        public static bool IsInUse(string fileName)
        {
            try
            {

                // A null or empty name throws here and is caught by the outer handler, which logs
                // it and returns false.
                Guard.ArgumentNotNullOrEmptyString(fileName, "fileName");
                // Uses the Win32 device namespace, so COM12 becomes \\.\COM12; names above COM9
                // cannot be opened without this prefix.
                string name = String.Format(@"\\.\{0}", fileName);
                IntPtr handle;
                try
                {
                    // Share mode 0 asks for exclusive access, so the call fails if another handle
                    // already has the port open.
                    handle = CreateFile(name, GENERIC_READ | GENERIC_WRITE, 0, 0, OPEN_EXISTING, 0, 0);
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
                {
                    // Where Kernel32 is missing (Mono on Linux) the port is probed by opening it
                    // for exclusive use through the framework's serial port.
                    using (System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort(fileName))
                    {
                        // If Open throws because the port is busy or absent, the outer handler
                        // logs the exception and returns false.
                        port.Open();
                        port.Close();
                    }
                    return true;
                }
                // A failed open is logged and reported as false; no handle exists to close.
                if (handle.ToInt64() == INVALID_HANDLE_VALUE)
                {
                    handle = IntPtr.Zero;
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "IsInUse Invalid COM port handle name = " + fileName);
                    return false;
                }

                CloseHandle(handle);
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, @"Exception occurred in IsInUse", ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Keeps the names of ports from GetPortInformation whose description contains hart or
        /// communications port, ignoring case.
        /// </summary>
        public static ObservableCollection<string> GetHartPorts()
        {
            ObservableCollection<string> hartPorts = new ObservableCollection<string>();
            List<PortInfo> portInformation = GetPortInformation();
            foreach (var port in portInformation)
            {
                if (port.Description.ToLower().Contains("hart") || port.Description.ToLower().Contains("communications port"))
                {
                    hartPorts.Add(port.Name);
                }
            }
            return hartPorts;
        }

        /// <summary>
        /// Framework port names that the setup API did not report are kept, because only entries
        /// matched by name in GetPortInformation can be removed.
        /// </summary>
        public static ObservableCollection<string> GetModbusPorts()
        {
            ObservableCollection<string> modbusPorts = new ObservableCollection<string>(System.IO.Ports.SerialPort.GetPortNames());
            // Assuming standard serial ports or USB converter ports;
            // Removing the hart serial port from the available ports
            List<PortInfo> portInformation = GetPortInformation();
            foreach (var port in portInformation)
            {
                if ((port.Description.ToLower().Contains("hart")) && modbusPorts.Contains(port.Name))
                {
                    modbusPorts.Remove(port.Name);
                }
            }
            return modbusPorts;
        }

        /// <summary>
        /// Same filtering as GetModbusPorts: every framework port name stays unless its setup-API
        /// description contains hart.
        /// </summary>
        public static ObservableCollection<string> GetXTERS232Ports()
        {
            ObservableCollection<string> xtePorts = new ObservableCollection<string>(System.IO.Ports.SerialPort.GetPortNames());
            // Assuming standard serial ports;
            // Removing the hart serial port from the available ports
            List<PortInfo> portInformation = GetPortInformation();
            foreach (var port in portInformation)
            {
                if ((port.Description.ToLower().Contains("hart")) && xtePorts.Contains(port.Name))
                {
                    xtePorts.Remove(port.Name);
                }
            }
            return xtePorts;
        }

        /// <summary>
        /// Starts from all framework port names and removes each one whose setup-API description is
        /// neither of the two accepted kinds. Names with no description entry stay.
        /// </summary>
        public static ObservableCollection<string> GetRTSACPPorts()
        {
            ObservableCollection<string> rtsACPPorts = new ObservableCollection<string>(System.IO.Ports.SerialPort.GetPortNames());
            // Keeping only USB serial device and bluetooth serial link ports
            List<PortInfo> portInformation = GetPortInformation();
            foreach (var port in portInformation)
            {
                // Example: COM4 described as Communications Port matches neither phrase and is
                // removed, while a port described as USB Serial Device (COM7) stays.
                if ((!(port.Description.ToLower().Contains("usb serial device") || port.Description.ToLower().Contains("standard serial over bluetooth link"))) && rtsACPPorts.Contains(port.Name))
                {
                    rtsACPPorts.Remove(port.Name);
                }
            }
            return rtsACPPorts;
        }

        /// <summary>
        /// Sends one ICMP echo with the default timeout and returns true only on a Success reply.
        /// </summary>
        public static bool PingHost(string nameOrAddress)
        {
            bool pingStatus = false;
            System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping();
            try
            {
                System.Net.NetworkInformation.PingReply reply = p.Send(nameOrAddress);
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    pingStatus = true;
                }
            }
            catch (System.Net.NetworkInformation.PingException ex)
            {
                // Only PingException is caught and logged, giving false; other exceptions reach
                // the caller.
                Log.ErrorException("Exception raised while pinging to TCP port.", ex);
            }
            return pingStatus;
        }

        /// <summary>
        /// Returns true when any active TCP listener on this machine, on any local address, uses
        /// the given port number, and false when none does.
        /// </summary>
        public static bool CheckAvailableTCPPort(int port)
        {
            bool isAvailable = false;
            System.Net.NetworkInformation.IPGlobalProperties ipGlobalProperties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();
            System.Net.IPEndPoint[] activeTcpListeners = ipGlobalProperties.GetActiveTcpListeners();
            foreach (System.Net.IPEndPoint endPoint in activeTcpListeners)
            {
                if (endPoint.Port == port)
                {
                    isAvailable = true;
                    break;
                }
            }
            return isAvailable;
        }
    }
}
