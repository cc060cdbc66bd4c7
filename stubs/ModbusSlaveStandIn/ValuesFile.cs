// Part of the device stand-ins (Modbus, RTS-ACP and XTE slaves; the other two link this file): the values file given
// with --values, one entry a line ("KIND ADDRESS ..."); blank lines and lines starting with # are skipped.
using System;
using System.Collections.Generic;
using System.IO;

namespace ModbusSlaveStandIn
{
    internal static class ValuesFile
    {
        /// <summary>The file's entries, each split at spaces into at most four fields (the last is the rest of the line).</summary>
        public static IEnumerable<string[]> Entries(string file)
        {
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                yield return line.Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
