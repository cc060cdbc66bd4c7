/*
 * Static helpers that map device data-type names onto FDT data-type strings and convert byte
 * arrays to and from uppercase hex text without separators.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Windows.Controls;
using Jigfdt.Fdt100;
using C5;

namespace SOLRELIO.DTM
{
    public class Utility
    {
        public static string GetFdtDataType(string dtmDataType)
        {
            // Any name not listed, including null, falls through to the default and is reported as
            // "int" rather than rejected.
            switch (dtmDataType)
            {
                case "Bit": // BasicData
                case "Bool":
                case "Byte":
                case "UInt8":
                    return "byte";
                case "Int16": // SignedIntegerData
                case "Int24":
                case "Int32":
                case "UInt16":
                case "UInt24":
                case "UInt32":
                    return "int";
                case "Float": // SignedFloatingPoint
                    return "float";
                case "String": // Ascii - Visible String
                    return "ascii";
                case "Packed": // PackedAscii
                    return "packedAscii";
                case "Time":
                case "Time_Value":
                case "Duration":
                    return "time";
                case "Date":
                case "Date_Time":
                    return "date";
                case "BitString8":
                case "BitString16":
                case "BitString32":
                case "BitString64":
                    return "bitString";
                default:
                    return "int";
            }
        }

        public static string ByteArrayToHexString(byte[] data)
        {
            string result = string.Empty;
            if (data == null)
            {
                return result;
            }
            // BitConverter gives dash-separated uppercase pairs, so {0x0A, 0xFF} becomes "0A-FF"
            // and then "0AFF".
            result = BitConverter.ToString(data);
            result = result.Replace("-", "");
            return result;
        }

        public static byte[] HexStringToByteArray(string hexString)
        {
            // Null or empty input keeps -1, and -1 / 2 is 0 in integer division, so an empty array
            // is returned without entering the loop.
            int length = -1;
            if (!string.IsNullOrEmpty(hexString)) 
            {
                length = hexString.Length;
            }
            byte[] bytes = new byte[length / 2];
            for (int i = 0; i < length; i += 2)
            {
                // Each two-character slice is parsed as base 16, so "0AFF" gives {0x0A, 0xFF}; an
                // odd length makes the final Substring throw, as do non-hex characters in
                // Convert.ToByte.
                bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
}
