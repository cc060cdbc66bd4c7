using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DwmNative;
using ZenvoRix.InstallKey.ClientSide;
using ZenvoRix.InstallKey.Common;

namespace PRINENOR.LorsaVan.LicenseWizardUtility
{
    /// <summary>
    /// Helpers of the licence wizard: key blocks, feature codes, the registration code.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Default identifier: the disk serial.
        /// </summary>
        private static COMPUTER_IDENTIFIER _usedIdentifier = COMPUTER_IDENTIFIER.UHD;

        /// <summary>
        /// Which machine identifier fills the first computer fragment of the registration code:
        /// UHD the disk serial (default), UBD the BIOS serial, UPD the processor id.
        /// </summary>
        public static COMPUTER_IDENTIFIER UsedIdentifier
        {
            get { return _usedIdentifier; }
            set { _usedIdentifier = value; }
        }

        /// <summary>
        /// MD5 of the UTF-8 text as lower-case hex (32 characters).
        /// </summary>
        public static string MD5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder builder = new StringBuilder(hash.Length * 2);
                foreach (byte value in hash)
                    builder.Append(value.ToString("x2", CultureInfo.InvariantCulture));
                return builder.ToString();
            }
        }

        /// <summary>
        /// Splits a licence key "XXXXXXXX XXXXXXXX XXXXXXXX XXXXXXXX" into its blocks, numbered
        /// from 1.
        /// </summary>
        public static void GetBlockString(string key, ref Dictionary<int, string> blocks)
        {
            // Entries are set by block number. Entries above the new block count keep their old
            // values.
            if (blocks == null)
                blocks = new Dictionary<int, string>();
            if (string.IsNullOrEmpty(key))
                return;
            // Runs of spaces count as one separator. Example: "AB  CD" gives {1:"AB", 2:"CD"}.
            string[] parts = key.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
                blocks[i + 1] = parts[i];
        }

        /// <summary>
        /// Decodes a feature code into features: one bit per feature, and the tag bits
        /// (0x20, 0x40, 0x80) together as one tag size.
        /// </summary>
        public static void GetLicensedFeatures(long featuresCode, ref List<Features> features)
        {
            if (features == null)
                features = new List<Features>();
            // 0xE0 covers the three tag bits 0x20, 0x40 and 0x80.
            const long tagMask = 0xE0;
            foreach (Features feature in Enum.GetValues(typeof(Features)))
            {
                long value = (long)feature;
                if ((value & tagMask) != 0)
                {
                    // A tag feature matches only when the whole tag field equals its value.
                    // Example: code 0x60 matches a tag value 0x60, not 0x20 or 0x40.
                    if ((featuresCode & tagMask) == value)
                        features.Add(feature);
                }
                else if ((featuresCode & value) == value)
                {
                    features.Add(feature);
                }
            }
        }

        /// <summary>
        /// Writes the registration details (the registry values of the wizard) into
        /// <paramref name="details"/> and returns the registration code of this machine. An existing
        /// registration code of the values is kept. The code has four groups, "dXXXXXXXXXX-XXXXXXXXXXX-
        /// XXXXXXXXXXX-XXXXXXXX": the parity of its first digit sets where the three computer
        /// fragments (disk, BIOS, processor) sit in groups 1 to 3.
        /// </summary>
        public static string ExportRegistrationDetailsAsString(ref StringBuilder details, Dictionary<string, string> registryValues, bool includeRegistrationCode)
        {
            if (details == null)
                details = new StringBuilder();

            string registrationCode;
            // A generated code is 11+1+11+1+11+1+8 = 44 characters. A stored code of at least that
            // length is reused, so this machine keeps its code. Shorter or missing codes are
            // replaced.
            if (registryValues != null && registryValues.ContainsKey("Registration code") && registryValues["Registration code"] != null && registryValues["Registration code"].Length >= 44)
                registrationCode = registryValues["Registration code"];
            else
                registrationCode = CreateRegistrationCode();

            // The date uses the invariant culture, so the month is an English abbreviation
            // whatever the UI culture.
            details.AppendLine("LorsaVan Registration Details - " + DateTime.Now.ToString("d MMM yyyy", CultureInfo.InvariantCulture));
            details.AppendLine();
            if (registryValues != null)
            {
                foreach (KeyValuePair<string, string> value in registryValues)
                {
                    // Both code entries are left out of the listing. The registration code is
                    // printed once at the end, and only when asked for.
                    if (value.Key != "Registration code" && value.Key != "Valid Registration Code")
                        details.AppendLine(value.Key + ": " + value.Value);
                }
            }
            if (includeRegistrationCode)
            {
                details.AppendLine();
                details.AppendLine("Registration code: " + registrationCode);
            }
            return registrationCode;
        }

        private static string CreateRegistrationCode()
        {
            string disk = GetFragmentSource(new DiskSerialFinder(), "DiskSerial");
            string bios = GetBiosFragmentSource();
            string processor = GetFragmentSource(new ProcessorIdFinder(), "ProcessorID");
            string first = disk;
            if (UsedIdentifier == COMPUTER_IDENTIFIER.UBD)
                first = bios;
            else if (UsedIdentifier == COMPUTER_IDENTIFIER.UPD)
                first = processor;

            // A single digit 0-9 that becomes group 1's first character. Even digits put the
            // fragments at offsets 5, 4, 4 and odd digits at 7, 6, 6. Example: 3 puts the first
            // fragment at characters 7-10.
            int position = new Random().Next(10);
            bool even = position % 2 == 0;

            // Substring throws if a hashed value is shorter than 4 characters (first fragment) or
            // 5 characters (BIOS and processor).
            string group1 = Place(position.ToString(CultureInfo.InvariantCulture), 11, even ? 5 : 7, first.Substring(0, 4));
            string group2 = Place(string.Empty, 11, even ? 4 : 6, bios.Substring(0, 5));
            string group3 = Place(string.Empty, 11, even ? 4 : 6, processor.Substring(0, 5));
            string group4 = RandomStringGenerator.GenerateRandomString(8);
            return group1 + "-" + group2 + "-" + group3 + "-" + group4;
        }

        /// <summary>
        /// A group of <paramref name="length"/> characters that starts with
        /// <paramref name="prefix"/>, holds <paramref name="fragment"/> at
        /// <paramref name="offset"/> and random characters elsewhere.
        /// </summary>
        private static string Place(string prefix, int length, int offset, string fragment)
        {
            char[] group = RandomStringGenerator.GenerateRandomString(length).ToCharArray();
            // The fragment must fit after the prefix. offset + fragment length must not exceed
            // length, or CopyTo throws. Example: 7 + 4 = 11.
            prefix.CopyTo(0, group, 0, prefix.Length);
            fragment.CopyTo(0, group, offset, fragment.Length);
            return new string(group);
        }

        private static string GetFragmentSource(IIdentifierFinder finder, string name)
        {
            try
            {
                IList<InstallIdentifier> identifiers = finder.GetIdentifiers();
                // Only the first identifier is used.
                if (identifiers != null && identifiers.Count > 0)
                    return identifiers[0].HashedValue;
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + ".Utilities.GetFragmentSource", name, ex);
            }
            // A failure or an empty result falls back to the hash of an empty value under this
            // name, so a code can still be built.
            return new InstallIdentifier(name, string.Empty).HashedValue;
        }

        private static string GetBiosFragmentSource()
        {
            string serial = string.Empty;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
                {
                    foreach (ManagementObject managementObject in searcher.Get())
                    {
                        // The first non-null serial wins and is trimmed. If none is found, the
                        // empty string is hashed.
                        if (managementObject["SerialNumber"] != null)
                        {
                            serial = managementObject["SerialNumber"].ToString().Trim();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + ".Utilities.GetBiosFragmentSource", "BIOS serial not available", ex);
            }
            return new InstallIdentifier("BIOSSerial", serial).HashedValue;
        }
    }
}
