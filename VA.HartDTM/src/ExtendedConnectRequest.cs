/*
 * Wraps an FDT connect-request XML document and exposes typed accessors for the attributes scoped
 * to "ConnectRequest": the short address, long and short tags, five long-address bytes and the
 * addressing mode. Each getter reads through the inherited GetAttribute, and each setter writes
 * through UpdateAttribute. On failure a method logs an error and returns a sentinel or false
 * instead of throwing. The setters take strings, so callers format the byte and mode values
 * themselves, and this class keeps no state beyond what the base parser holds.
 */
using SOLRELIO.DTM;
using System.Diagnostics.CodeAnalysis;

namespace SOLRELIO.HartDTM
{
    public class ExtendedConnectRequest : FdtXmlParser
    {
        /// <summary>
        /// Both arguments go straight to the FdtXmlParser constructor, and this class adds no setup
        /// of its own.
        /// </summary>
        public ExtendedConnectRequest(string schemaPath, string protocolID)
            : base(schemaPath, protocolID) { }

        /// <summary>
        /// Returns -1 both when the attribute is missing or empty and when it is not an integer;
        /// for example "5" gives 5, while "abc" or "" gives -1, so callers must check for -1 before
        /// using the address.
        /// </summary>
        public int GetShortAddress()
        {
            int shortAddress = -1;
            string shortAddressStr = GetAttribute("shortAddress", "ConnectRequest");
            if (string.IsNullOrEmpty(shortAddressStr))
            {
                Log.Error("ExtendedConnectRequest::GetShortAddress: Failed to get shortAddress attribute, address attribute is NULL");
                return shortAddress;
            }
            if (int.TryParse(shortAddressStr, out shortAddress) == false)
            {
                // TryParse sets its out value to 0 when it fails, so the sentinel is restored
                // here; without this line an unparsable attribute would read as address 0.
                shortAddress = -1;
                Log.Error("ExtendedConnectRequest::GetShortAddress: Failed to Parse address attribute");
            }
            return shortAddress;
        }

        /// <summary>
        /// The int is written in its ToString form, so 7 is stored as "7"; a false return means the
        /// base update failed, and the error has already been logged here.
        /// </summary>
        public bool SetShortAddress(int shortAddress)
        {
            bool retval = UpdateAttribute("shortAddress", shortAddress.ToString(), "ConnectRequest");
            if (retval == false)
            {
                Log.Error("ExtendedConnectRequest::SetShortAddress: Failed to Update shortAddress attribute");
            }
            return retval;
        }


        /// <summary>
        /// A missing or empty tag is logged but still returned as it is, so the caller receives
        /// null or "" rather than a sentinel value.
        /// </summary>
        public string GetLongTag()
        {
            string longTag = GetAttribute("longTag", "ConnectRequest");
            if (string.IsNullOrEmpty(longTag))
            {
                Log.Error("ExtendedConnectRequest::GetLongTag: Failed to get fdt:tag attribute, tag attribute is NULL");
            }
            return longTag;
        }

        public bool SetLongTag(string tag)
        {
            bool retval = UpdateAttribute("longTag", tag, "ConnectRequest");
            if (retval == false)
            {
                Log.Error("ExtendedConnectRequest::SetLongTag: Failed to Update fdt:tag attribute");
            }
            return retval;
        }

        public string GetShortTag()
        {
            string shortTag = GetAttribute("shortTag", "ConnectRequest");
            if (string.IsNullOrEmpty(shortTag))
            {
                Log.Error("ExtendedConnectRequest::GetShortTag: Failed to get fdt:tag attribute, tag attribute is NULL");
            }
            return shortTag;
        }

        public bool SetShortTag(string tag)
        {
            bool retval = UpdateAttribute("shortTag", tag, "ConnectRequest");
            if (retval == false)
            {
                Log.Error("ExtendedConnectRequest::SetShortTag: Failed to Update fdt:tag attribute");
            }
            return retval;
        }

        /// <summary>
        /// Each of the five long-address byte setters writes one attribute and passes the caller's
        /// string through without validating or formatting it.
        /// </summary>
        public bool SetLongAddressByte1(string longAddressByte1)
        {
            bool retval = UpdateAttribute("longAddressByte1", longAddressByte1, "ConnectRequest");
            if (retval == false)
            {
                Log.Error("ExtendedConnectRequest::SetLongAddressByte1: Failed to Update fdt:tag attribute");
            }
            return retval;
        }

        public bool SetLongAddressByte2(string longAddressByte2)
        {
            bool retval = UpdateAttribute("longAddressByte2", longAddressByte2, "ConnectRequest");
            if (retval == false)
            {
                Log.Error("ExtendedConnectRequest::SetLongAddressByte2: Failed to Update fdt:tag attribute");
            }
            return retval;
        }

        public bool SetLongAddressByte3(string longAddressByte3)
        {
            bool retval = UpdateAttribute("longAddressByte3", longAddressByte3, "ConnectRequest");
            if (retval == false)
            {
                Log.Error("ExtendedConnectRequest::SetLongAddressByte3: Failed to Update fdt:tag attribute");
            }
            return retval;
        }

        public bool SetLongAddressByte4(string longAddressByte4)
        {
            bool retval = UpdateAttribute("longAddressByte4", longAddressByte4, "ConnectRequest");
            if (retval == false)
            {
                Log.Error("ExtendedConnectRequest::SetLongAddressByte4: Failed to Update fdt:tag attribute");
            }
            return retval;
        }

        public bool SetLongAddressByte5(string longAddressByte5)
        {
            bool retval = UpdateAttribute("longAddressByte5", longAddressByte5, "ConnectRequest");
            if (retval == false)
            {
                Log.Error("ExtendedConnectRequest::SetLongAddressByte5: Failed to Update fdt:tag attribute");
            }
            return retval;
        }

        /// <summary>
        /// Like the byte setters, this stores the mode string without checking it.
        /// </summary>
        public bool SetAddressingMode(string addressingMode)
        {
            bool retval = UpdateAttribute("addressingMode", addressingMode, "ConnectRequest");
            if (retval == false)
            {
                Log.Error("ExtendedConnectRequest::SetLongAddressByte5: Failed to Update fdt:tag attribute");
            }
            return retval;
        }
    }
}
