/*
 * Gathers a disk-derived identifier for the machine by trying up to four sources in turn. Each
 * source runs only while the shared identifier store is still empty after the earlier ones. The
 * first pass reads physical media serial numbers through the base class's WMI helper, the second
 * follows the system drive's first partition to its disk drive, the third uses IOEx.DriveListEx,
 * and the fourth takes a logical disk volume serial number. Each pass logs, rather than rethrows,
 * exceptions raised in its try block, so a failing source simply hands over to the next. The class
 * also declares two static members that hide same-named base members.
 */
using SOLRELIO;
using SOLRELIO.Application;
using IOEx;

using ZenvoRix.InstallKey.Common;
using ZenvoRix.InstallKey.ClientSide;

using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.Threading;

namespace DwmNative
{
    class DiskSerialFinder : IdentifierFinderBase
    {
        /// <summary>
        /// QueryWmiValues reads the column named between SELECT and the next space, which here is
        /// SerialNumber.
        /// </summary>
        string WMIQuerySerialMedia = "SELECT SerialNumber FROM Win32_PhysicalMedia WHERE SerialNumber IS NOT NULL";
        /// <summary>
        /// Used only by the fourth pass, which passes it straight to ManagementObjectSearcher and
        /// reads the VolumeSerialNumber column explicitly.
        /// </summary>
        string WMIQueryVolumeSerialNumber = "SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE VolumeSerialNumber IS NOT NULL";
        public DiskSerialFinder()
        {
        }

        public override void Collect()
        {
            // The query runs before the store is cleared. The base helper already drops empty and
            // duplicate values, and it logs WMI errors and returns whatever it gathered.
            List<String> serials = base.QueryWmiValues(WMIQuerySerialMedia);
            base.GetIdentifierStore().Clear();
            try
            {
                int Counter = 1;
                foreach (string serial in serials)
                {
                    Log.Info("Find()=> first attempt Counter " + Counter.ToString());
                    Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                                $"DiskSerial 1st Try: {serial}"
                    );
                    // Every distinct serial becomes its own DiskSerial identifier, so three
                    // physical media yield three identifiers and all later passes are skipped.
                    InstallIdentifier installIdentifier = new InstallIdentifier("DiskSerial", serial);
                    base.GetIdentifierStore().Add(installIdentifier);
                    Counter++;
                }
            }
            catch (Exception exception)
            {
                Log.Error("Error while fetching the Serial number of the Hard Disk" + exception.Message);
            }
            
            //start 2nd try
            if (base.GetIdentifierStore().Count == 0)
            {
                // Reached only when the first pass added nothing.
                try
                {
                    string hddSerialNumber = string.Empty;

                    // For example, a system directory of C:\Windows\System32 has the root C:\, and
                    // trimming the backslash gives C:, the DeviceID form that Win32_LogicalDisk
                    // uses.
                    String rootDiskDriveLetter = Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\');
                    using (var serction11Searcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + rootDiskDriveLetter + "'}" + " WHERE ResultClass=Win32_DiskPartition"))
                    {

                        int Counter = 1;
                        // Only the first partition is examined, because the unconditional break at
                        // the end of this loop body stops after one item.
                        foreach (ManagementBaseObject managementBaseObject in serction11Searcher.Get())
                        {
                            Log.Info("Find()=> second attempt Counter " + Counter.ToString());
                            Counter++;
                            int InnerCounter = 1;
                            // Without braces, the using statement's body is the inner foreach, so
                            // this searcher is disposed as soon as that loop ends.
                            using (var section12Searcher = new ManagementObjectSearcher(
                                "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + managementBaseObject["DeviceID"]?.ToString()
                                + "'} WHERE ResultClass=Win32_DiskDrive"))

                                foreach (ManagementBaseObject section12Object in section12Searcher.Get())
                                {
                                    Log.Info("Find()=> second attempt InnerCounter " + InnerCounter.ToString());
                                    InnerCounter++;
                                    // A null SerialNumber property makes ToString throw. The outer
                                    // catch logs the exception, and this pass stores nothing.
                                    hddSerialNumber = section12Object["SerialNumber"].ToString();

                                    // Both branches break, so only the first drive returned for
                                    // the partition is read. An empty serial leaves
                                    // hddSerialNumber empty, and nothing is stored.
                                    if (string.IsNullOrEmpty(hddSerialNumber))
                                        break;

                                    Log.Info(Thread.CurrentThread.ManagedThreadId,
                                        $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                                        $"Serial No 2nd Try: {hddSerialNumber}"
                                    );
                                    break;
                                }
                            break;
                        }

                    }
                    // The value is added only after both searchers are disposed, and only when it
                    // is non-empty.
                    if (!string.IsNullOrEmpty(hddSerialNumber))
                    {
                        base.GetIdentifierStore().Add(new InstallIdentifier("DiskSerial", hddSerialNumber));
                    }

                }
                catch (Exception exception)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                        $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                        "ASSOCIATORS OF {Win32_LogicalDisk.DeviceID=''} WHERE ResultClass=Win32_DiskPartition does not work",
                        exception);
                }
            }
            //end 2nd try

            //start 3rd try
            if (base.GetIdentifierStore().Count == 0)
            {
                // Reached only when neither earlier pass stored anything.
                string hddSerialNumber = string.Empty;
                try
                {
                    var driveListEx = new IOEx.DriveListEx();
                    driveListEx.Load();
                    // Only the first entry of the loaded drive list is read.
                    hddSerialNumber = driveListEx[0].SerialNumber;
                    Log.Info(Thread.CurrentThread.ManagedThreadId,
                        $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                        $"Find()=> Third attempt HDDSerialNumber: {hddSerialNumber}"
                    );

                    if (!String.IsNullOrEmpty(hddSerialNumber))
                    {
                        // This pass stores its result under the name SerialNumber, not DiskSerial
                        // as the first two passes do, so consumers can tell the sources apart.
                        InstallIdentifier installIdentifier = new InstallIdentifier("SerialNumber", hddSerialNumber);
                        base.GetIdentifierStore().Add(installIdentifier);
                        Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                                $"Success Volume Serial Number : {hddSerialNumber}"
                            );
                    }
                    else
                    {
                        Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                                $"Failed Volume Serial Number : {hddSerialNumber}"
                            );
                    }
                    Log.Info(Thread.CurrentThread.ManagedThreadId,
                            $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                            $"{hddSerialNumber}"
                        );
                }
                catch (Exception exception)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                        $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                        $"IOEx.DriveListEx does not work",
                        exception);
                }
            }
            //end 3rd try
            #region 4th try
            if (base.GetIdentifierStore().Count == 0)
            {
                // Last fallback, run only when all three earlier passes stored nothing.
                string wqlQuery = WMIQueryVolumeSerialNumber;

                try
                {
                    string volumeSerialNumber = string.Empty;
                    using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(wqlQuery))
                    {

                        using (ManagementObjectCollection managementObjects = managementObjectSearcher.Get())
                        {
                            int Counter = 1;
                            foreach (ManagementObject managementObject in managementObjects)
                            {
                                // A null VolumeSerialNumber makes ToString throw here. This inner
                                // catch logs the exception and moves on to the next disk instead
                                // of ending the pass.
                                try
                                {
                                    Log.Info("Find()=> last attempt Counter: " + Counter.ToString());
                                    Log.Info("GetHDDSerialNumber()=>Count: " + managementObjects.Count.ToString());
                                    // The loop breaks at the first non-empty value, so += only
                                    // ever appends to an empty string. The result is therefore the
                                    // first non-empty trimmed volume serial.
                                    volumeSerialNumber += managementObject["VolumeSerialNumber"].ToString().Trim();
                                    Counter++;
                                    if (!String.IsNullOrEmpty(volumeSerialNumber))
                                    {
                                        Log.Info(Thread.CurrentThread.ManagedThreadId,
                                            $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                                            $"Find()=> Volume Serial Number : {volumeSerialNumber}"
                                        );
                                        break;
                                    }
                                }
                                catch (Exception exception)
                                {
                                    string message = "";
                                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", message, exception);
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(volumeSerialNumber))
                        {
                            // Stored under the name VolumeSerialNumber, which marks this
                            // identifier as coming from the fourth pass.
                            InstallIdentifier installIdentifier = new InstallIdentifier("VolumeSerialNumber", volumeSerialNumber);
                            base.GetIdentifierStore().Add(installIdentifier);
                            Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                                $"Volume Serial Number : {volumeSerialNumber}"
                            );
                        }
                        else
                        {
                            Log.Info(Thread.CurrentThread.ManagedThreadId,
                                $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}",
                                $"Failed Volume Serial Number : {volumeSerialNumber}"
                            );
                        }
                    }

                }
                catch (Exception exception)
                {
                    string message = "";
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, $"{Assembly.GetExecutingAssembly().GetName().Name}.{MethodBase.GetCurrentMethod().DeclaringType.Name}.{MethodBase.GetCurrentMethod().Name}", message, exception);
                }
            }
            #endregion
        }

        /// <summary>
        /// 1. Remove 'hyphens'.
        /// 2. Convert every two characters to byte eg F6 = 0xF6, swapping each pair of bytes.
        /// 3. Do an ASCII TO UTF8 coversion of the bytes.
        /// 4. Remove 'white characters'.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static new string QueryWmiValues(string input)
        {
            input = input.Replace("-", "");

            // After hyphens are removed, an odd character count loses its last character, because
            // the byte count is Length / 2.
            byte[] bytes = new byte[input.Length / 2];

            for (int i = 0; i < bytes.Length; i++)
            {
                int convertIndex = i;
                /*Swap each pair of bytes, an unpaired last byte stays in place*/
                convertIndex = convertIndex % 2 == 1 ? convertIndex - 1 : convertIndex + 1;
                if (convertIndex >= bytes.Length)
                    convertIndex = i;

                // For example, 31-32-33-34 becomes 31323334. i=0 writes 0x31 to index 1, i=1
                // writes 0x32 to index 0, and so on, giving the bytes 32 31 34 33, which decode as
                // 2143. A pair that is not hex makes Convert.ToByte throw FormatException.
                bytes[convertIndex] = (Convert.ToByte(input.Substring(i * 2, 2), 16));
            }
            // Only tabs, NUL characters and spaces are trimmed, and only at the two ends of the
            // string.
            return System.Text.Encoding.UTF8.GetString(bytes).Trim('\t', '\0', ' ');
        }

        public static new bool GetIdentifierStore()
        {
            // Despite the name, this returns whether the current Windows account is in the
            // built-in Administrators role. Collect always writes through
            // base.GetIdentifierStore(), which bypasses this static member and reaches the
            // inherited list.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return (principal.IsInRole(WindowsBuiltInRole.Administrator));
        }
    }
}
