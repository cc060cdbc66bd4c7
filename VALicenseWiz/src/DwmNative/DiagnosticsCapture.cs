/*
 * Builds a plain-text hardware and event report and writes it next to the executable.
 * WriteDiagnosticsLog opens the output file and hands a StringBuilder to GetDiagnostics, which
 * fills it section by section. For each of six WMI classes, GetDiagnostics calls GetInformation to
 * collect every property of every instance, and it then appends the recent warnings and errors
 * from the Application event log. Failures in the WMI query or in the file write are logged
 * through SOLRELIO.Log instead of being thrown to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using System.Windows.Forms;

namespace DwmNative
{
    class DiagnosticsCapture
    {
        public static bool WriteDiagnosticsLog()
        {
            // The flag is never changed, so the method returns true even when the catch ran, and a
            // failed write shows up only in the log.
            bool _success = true;
            try
            {
                // The file is overwritten on each run and is placed in the application's startup
                // folder, not the current working directory.
                using (StreamWriter writer = new StreamWriter(Application.StartupPath + "\\" + "Diagnostics.Log"))
                {
                    StringBuilder sb = new StringBuilder();
                    GetDiagnostics(ref sb);
                    // WriteLine on a StringBuilder writes its ToString() text followed by one
                    // extra newline.
                    writer.WriteLine(sb);
                }
            }
            catch (Exception e)
            {
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "", e);
            }
            return _success;
        }

        private static bool GetDiagnostics(ref StringBuilder sb)
        {
            // Stays true; a failed WMI query shows up as an empty section, not as a false result.
            bool _success = true;
            Dictionary<int, string> queryList = new Dictionary<int, string>();
            queryList.Add(1, "Win32_DiskDrive");
            queryList.Add(2, "Win32_OperatingSystem");
            queryList.Add(3, "Win32_Processor");
            queryList.Add(4, "Win32_ComputerSystem");
            queryList.Add(5, "Win32_StartupCommand");
            queryList.Add(6, "Win32_BIOS");
            foreach (var item in queryList)
            {
                // Each class gets a banner, a header row and one row per property, and a failed
                // query still produces the banner and headers.
                ArrayList _data = GetInformation(item.Value);
                sb.Append("======================================" + item.Value + "======================================" + Environment.NewLine);
                sb.Append("Name".PadRight(50));
                sb.Append("Value" + Environment.NewLine);
                sb.Append("----------------------------------------------------------------------------------------" + Environment.NewLine);
                // Properties of all instances are appended back to back, so a machine with two
                // disks shows two runs of Win32_DiskDrive rows with no separator between them.
                foreach (PropertyData val in _data)
                {
                    // Names are padded to 50 columns so values line up under the "Value" header,
                    // and a longer name pushes its value to the right. A null Value adds only the
                    // newline.
                    sb.Append(val.Name.PadRight(50));
                    sb.Append(val.Value + Environment.NewLine);
                }
                sb.Append(Environment.NewLine);
            }

            sb.Append(Environment.NewLine + "======================================Event Logs=======================================" + Environment.NewLine);
            sb.Append("Event ID".PadRight(20) + "Entry Type".PadRight(20) + "Message" + Environment.NewLine);

            string logname = "Application";
            // Reads the Application log on the local machine.
            EventLog log = new EventLog(logname, Environment.MachineName);
            int count = log.Entries.Count;

            // An empty log only prints a console note, and the section still gets its headers
            // because the loop below does not run.
            if (count <= 0)
            {
                Console.WriteLine("No Event Logs in the Log :" + logname);
            }

            // Reads the last ten entries from newest to oldest: with 25 entries it reads indices
            // 24 down to 15, and with 3 entries it reads 2 down to 0. Only the matching entries
            // among those ten are written, so fewer than ten rows may appear.
            for (int _currentEntry = log.Entries.Count - 1; _currentEntry >= Math.Max(count - 10, 0); _currentEntry--)
            {
                EventLogEntry entry = log.Entries[_currentEntry];
                // Information and SuccessAudit entries are skipped. The single | evaluates all
                // three comparisons but gives the same result as ||.
                if (entry.EntryType == EventLogEntryType.Error | entry.EntryType == EventLogEntryType.FailureAudit | entry.EntryType == EventLogEntryType.Warning)
                {
                    sb.Append(entry.InstanceId.ToString().PadRight(20));
                    sb.Append(entry.EntryType.ToString().PadRight(20));
                    sb.Append(entry.Message.PadRight(20) + Environment.NewLine);
                }
            }
            log.Close();
            sb.Append(Environment.NewLine + "=========================================END==========================================" + Environment.NewLine);
            return _success;
        }

        private static ArrayList GetInformation(string classType)
        {
            int counter = 0;
            ArrayList _data = new ArrayList();
            try
            {
                // The query is built by string concatenation, so classType must be a valid WMI
                // class name.
                ManagementObjectSearcher winQuery = new ManagementObjectSearcher("SELECT * FROM " + classType);
                foreach (ManagementObject managementObject in winQuery.Get())
                {
                    counter = counter + 1;
                    foreach (PropertyData val in managementObject.Properties) 
                    { 
                        // Properties are stored as PropertyData objects, and GetDiagnostics reads
                        // their Name and Value.
                        _data.Add(val); 
                    }
                }
            }
            catch (Exception e)
            {
                // If the query fails, the properties gathered so far are still returned, so a
                // section can be partial or empty.
                SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "", e);
            }
            return _data;
        }
    }
}
