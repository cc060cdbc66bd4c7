/*
 * Reads and writes HART settings in a DTM parameter XML held by the DtmParameter base: the
 * slaveAddress attribute, the exported variables, and a set of named variables kept in a child of
 * fdt:DtmVariables whose name attribute is FdtHartExtension. UpdateHartExtendedVariableList must
 * run first. It indexes those variables by name into _HartExtensionVariables, and every string
 * property finds its node through GetVariableNode from that index, so before the call each getter
 * returns an empty string and each setter writes nothing. Failures are reported only through
 * Log.Error and return values. Enum-backed setters write both an index and a name attribute, the
 * name taken from the Description of a member of the enumerations at the end of the file.
 */
#region Namespaces
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.ComponentModel;

using SOLRELIO.DTM;
using SOLRELIO.Util;
using SOLRELIO.Common;
#endregion

namespace SOLRELIO.HartDTM
{
    /// <summary>
    /// Adds HART handling to DtmParameter. Every XML access goes through the base helpers
    /// GetElement, GetAttribute, UpdateAttribute and RemoveElement, so this class holds no XML of
    /// its own apart from the element references in its index.
    /// </summary>
    public class HartDTMParameter : DtmParameter
    {
        #region Private Members
        /// <summary>
        /// Maps a HART extension variable's name attribute to its DtmVariable element. It is null
        /// until UpdateHartExtendedVariableList runs and null again after Dispose, and each rebuild
        /// replaces it with a new dictionary, so the references in it must match the XML currently
        /// held by the base.
        /// </summary>
        private Dictionary<string, XElement> _HartExtensionVariables;
        #endregion

        #region Constructor
        /// <summary>
        /// Passes every argument straight to the base. The HART variable index is not built here,
        /// so UpdateHartExtendedVariableList has to be called before any HART property is used.
        /// </summary>
        public HartDTMParameter(string schemaPath, int fdtReleaseVersion, FDADeviceConfiguration fdaConfiguration)
            : base(schemaPath, fdtReleaseVersion, fdaConfiguration)
        {

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the value of attribute slaveAddress
        /// </summary>
        /// <returns>Returns the slave Address of HartDTMParameter</returns>
        public int GetSlaveAddress()
        {
            // -1 is the one failure result for both a missing and an unparsable attribute, so
            // callers test for it instead of catching anything.
            int slaveAddress = -1;

            string strBuf = string.Empty;

            strBuf = GetAttribute("slaveAddress", "SlaveAddress");

            // An attribute that is absent or present but empty counts as missing and returns -1
            // without trying to parse.
            if (string.IsNullOrEmpty(strBuf))
            {
                Log.Error("HartDTMParameter::GetSlaveAddress: Failed to get slaveAddress attribute, address attribute is NULL");
                return slaveAddress;
            }
            // Int32.TryParse writes 0 to its out argument when parsing fails. Without the reset
            // below, a value such as "abc" would come back as address 0, which looks like a valid
            // address, instead of -1.
            if (!Int32.TryParse(strBuf, out slaveAddress))
            {
                slaveAddress = -1;
                Log.Error("HartDTMParameter::GetSlaveAddress: Failed to Parse address attribute, FdtXmlParser pointer is NULL");
            }

            return slaveAddress;
        }

        /// <summary>
        /// Sets the value of attribute slaveAddress
        /// </summary>
        /// <param name="slaveAddress">Slave Address</param>
        public bool SetSlaveAddress(int slaveAddress)
        {
            // Update Hart XML
            bool success = UpdateAttribute("slaveAddress", slaveAddress.ToString(), "SlaveAddress");

            // The result of UpdateAttribute is returned unchanged, so false tells the caller that
            // the XML still holds the old address.
            if (!success)
            {
                Log.Error(string.Format("HartDTMParameter::SetSlaveAddress: Failed to Update slaveAddress attribute"));
            }

            return success;            
        }

        /// <summary>
        /// This function returns the exported variable name and it's value from the DTM Parameter XML
        /// </summary>
        public override Dictionary<string, string> GetExportedVariables()
        {
            // This dictionary is returned even on failure, so callers always get one, possibly
            // empty. It is keyed by each variable's name attribute and holds the value as text.
            Dictionary<string, string> exportVariables = new Dictionary<string, string>();

            // Only the direct children of this element are examined as variables. Groups nested
            // below them are not descended into here.
            XElement dtmVars = GetElement("fdt:DtmVariables");
            if (ReferenceEquals(dtmVars, null) || ReferenceEquals(dtmVars.Elements(), null))
            {
                Log.Error("DtmParameter::GetExportedVariables: exportedVariables attribute is Null");
                return exportVariables;
            }

            XElement hartElement = dtmVars;
            string strBuf = string.Empty;
            string expVarValue = string.Empty;

            foreach (XElement parentElem in hartElement.Elements())
            {
                if (!ReferenceEquals(parentElem, null))
                {
                    // The HART extension group is skipped because its variables are read and
                    // written through the typed properties and _HartExtensionVariables instead.
                    string expVarName = GetAttribute("name", parentElem);
                    if (expVarName == "FdtHartExtension")
                        continue;
                    XElement variant = GetElement("fdt:Variant", parentElem);

                    if (!ReferenceEquals(variant, null))
                    {
                        // Only the first child of Variant is looked at. Its local name, not its
                        // namespace, picks which attribute is read. For example, <NumberData
                        // number="5"/> gives the entry name → "5", and StringData and TimeData
                        // read their string and time attributes the same way.
                        XElement variantKind = variant.Elements().FirstOrDefault();
                        if (null == variantKind)
                        {
                            // A Variant with no children leaves the variable out of the result
                            // entirely, not even as an empty entry.
                            continue;
                        }

                        strBuf = variantKind.Name.LocalName;
                        if (strBuf == "NumberData")
                        {
                            expVarValue = GetAttribute("number", variantKind);
                        }
                        else if (strBuf == "StringData")
                        {
                            expVarValue = GetAttribute("string", variantKind);
                        }
                        else if (strBuf == "TimeData")
                        {
                            expVarValue = GetAttribute("time", variantKind);
                        }
                        else
                        {
                            // Any other kind is treated as an enumerator. Its first child, then
                            // that child's first child, must be an EnumeratorEntry, whose index
                            // attribute becomes the value. If either level is missing, the
                            // variable is skipped.
                            XElement enumeratorVariable = variantKind.Elements().FirstOrDefault();
                            if (null == enumeratorVariable)
                            {
                                continue;
                            }

                            XElement enumeratorEntry = enumeratorVariable.Elements().FirstOrDefault();
                            if (null == enumeratorEntry)
                            {
                                continue;
                            }

                            // A first grandchild with any other local name gives no index read for
                            // this variable.
                            if (enumeratorEntry.Name.LocalName == "EnumeratorEntry")
                            {
                                expVarValue = GetAttribute("index", enumeratorEntry);
                            }
                        }

                    }
                    // When two variables share a name, the first one met in document order is kept
                    // and later ones are dropped without a log entry.
                    if (!exportVariables.ContainsKey(expVarName))
                        exportVariables.Add(expVarName, expVarValue);


                }
            }

            return exportVariables;
        }
        #endregion

        #region Hart DTM Variable Properties
        /// <summary>
        /// Gets/Sets the value of the variable HartVersion
        /// </summary>
        public string HartVersion
        {
            get
            {
                string hartVersion = string.Empty;

                // GetVariableNode already steps through Variant, and for enumerators into the
                // entry, so the number attribute is read straight off the returned element.
                XElement hartVersionNode = GetVariableNode("hartVersion");
                if (ReferenceEquals(hartVersionNode, null))
                {
                    Log.Error(string.Format("HartDTMParmater::HartVersion:Failed to get the HartVersion variable node"));
                    return hartVersion;
                }
                hartVersion = GetAttribute("number", hartVersionNode);
                // An empty attribute is logged but still returned as an empty string, so callers
                // cannot tell a missing attribute from an empty one or from a missing node.
                if(string.IsNullOrEmpty(hartVersion))
                {
                    Log.Error(string.Format("HartDTMParmater::HartVersion:Unable to get the number attribute of the HartVersion variable"));
                }
                
                return hartVersion;
            }
            set
            {
                XElement hartVersionNode = GetVariableNode("hartVersion");
                if (ReferenceEquals(hartVersionNode, null))
                {
                    Log.Error(string.Format("HartDTMParmater::HartVersion:Failed to get the HartVersion variable node"));
                    return ;
                }
                // The value is written as given, with no parsing or format check on the version
                // text.
                bool returnVal = UpdateAttribute("number", value, hartVersionNode);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::HartVersion:Unable to set the value for number attribute of HartVersion variable"));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the polling address range in terms of 0 to 15 or 0 to 63
        /// </summary>
        public string PollingAddressRange
        {
            get
            {
                string pollingAddressRange = string.Empty;

                XElement hartPAR = GetVariableNode("pollingAddressRange");
                if (ReferenceEquals(hartPAR, null))
                {
                    Log.Error(string.Format("HartDTMParmater::PollingAddressRange:Failed to get the PollingAddressRange variable node"));
                    return pollingAddressRange;
                }
                // The getter returns only the index attribute, not the name label the setter also
                // writes. Whatever text the setter stored is what comes back.
                pollingAddressRange = GetAttribute("index", hartPAR);
                if(string.IsNullOrEmpty(pollingAddressRange))
                {
                    Log.Error(string.Format("HartDTMParmater::PollingAddressRange:Unable to get the number attribute of the PollingAddressRange variable"));
                }
                return pollingAddressRange;
            }
            set
            {
                XElement hartPAR = GetVariableNode("pollingAddressRange");
                if (ReferenceEquals(hartPAR, null))
                {
                    Log.Error(string.Format("HartDTMParmater::PollingAddressRange:Failed to get the PollingAddressRange variable node"));
                    return ;
                }

                // The name is worked out before the index is written, so a value that is neither
                // a member name nor a number changes neither of them. Either is accepted: for
                // example, "1" gives Range0to63, whose description "0 to 63" becomes the name
                // attribute.
                PollingAddressRangeEnum pollingAddressRange;
                // Enum.TryParse also accepts a number that matches no member, such as "5", and it
                // is case-sensitive for names. Either way the value itself, not the parsed number,
                // is written to index, so passing "Range0to63" stores that text in index.
                if (!Enum.TryParse(value, out pollingAddressRange))
                {
                    Log.Error(string.Format("HartDTMParmater::PollingAddressRange:Failed to get name for the value {0}", value));
                    return;
                }
                // The two attributes are written separately. If this write succeeds and the name
                // write then fails, index holds the new value while name keeps its old text.
                var returnVal = UpdateAttribute("index", value, hartPAR);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::PollingAddressRange:Unable to set the value for number attribute of PollingAddressRange variable"));
                    return;
                }
                // The boxing cast lets the shared EnumUtility helper work on any enumeration. Here
                // it looks up the Description of the parsed member.
                returnVal = UpdateAttribute("name", EnumUtility.GetEnumDescription((Enum)pollingAddressRange), hartPAR);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::PollingAddressRange:Unable to set the value for number attribute of PollingAddressRange variable"));
                }

            }
        }

        /// <summary>
        /// Gets/Sets the Short tag string 
        /// </summary>
        public string ShortTag
        {
            get
            {
                string shortTag = string.Empty;

                XElement hartST = GetVariableNode("shortTag");
                if (ReferenceEquals(hartST, null))
                {
                    Log.Error(string.Format("HartDTMParmater::ShortTag:Failed to get the ShortTag variable node"));
                    return shortTag;
                }
                // Tags are kept in the string attribute, unlike the numeric variables, which use
                // number.
                shortTag = GetAttribute("string", hartST);
                if(string.IsNullOrEmpty(shortTag))
                {
                    Log.Error(string.Format("HartDTMParmater::ShortTag:Unable to get the number attribute of the ShortTag variable"));
                }
                return shortTag;
            }
            set
            {
                XElement hartST = GetVariableNode("shortTag");
                if (ReferenceEquals(hartST, null))
                {
                    Log.Error(string.Format("HartDTMParmater::ShortTag:Failed to get the ShortTag variable node"));
                    return;
                }
                // Length and characters are not checked here; the text goes into the XML exactly
                // as passed, including an empty string.
                bool returnVal = UpdateAttribute("string", value, hartST);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::ShortTag:Unable to set the value for number attribute of ShortTag variable"));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the long tag string
        /// </summary>
        public string LongTag
        {
            get
            {
                string tag = string.Empty;

                // Same pattern as ShortTag, but against the longTag variable; both read and write
                // the string attribute.
                XElement hartLT = GetVariableNode("longTag");
                if (ReferenceEquals(hartLT, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongTag:Failed to get the LongTag variable node"));
                    return tag;
                }
                tag = GetAttribute("string", hartLT);
                if(string.IsNullOrEmpty(tag))
                {
                    Log.Error(string.Format("HartDTMParmater::LongTag:Unable to get the number attribute of the LongTag variable"));
                 }
                return tag;
            }
            set
            {
                XElement hartLT = GetVariableNode("longTag");
                if (ReferenceEquals(hartLT, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongTag:Failed to get the LongTag variable node"));
                    return ;
                }
                bool returnVal = UpdateAttribute("string", value, hartLT);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::LongTag:Unable to set the value for number attribute of LongTag variable"));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the addressing mode in terms of short tag or long tag based on the target total address
        /// </summary>
        public string AddressingMode
        {
            get
            {
                string addressMode = string.Empty;

                XElement hartAM = GetVariableNode("addressingMode");
                if (ReferenceEquals(hartAM, null))
                {
                    Log.Error(string.Format("HartDTMParmater::AddressingMode:Failed to get the AddressingMode variable node"));
                    return addressMode;
                }
                // Returns the raw index text. For example, after setting "2" this reads "2", while
                // the name attribute holds "longTag" from the LongTag member.
                addressMode = GetAttribute("index", hartAM);
                if(string.IsNullOrEmpty(addressMode))
                {
                    Log.Error(string.Format("HartDTMParmater::AddressingMode:Unable to get the number attribute of the AddressingMode variable"));
                }
                return addressMode;
            }
            set
            {
             XElement hartAM = GetVariableNode("addressingMode");
                if (ReferenceEquals(hartAM, null))
                {
                    Log.Error(string.Format("HartDTMParmater::AddressingMode:Failed to get the AddressingMode variable node"));
                    return ;
                }

                // As with the polling range, the name is worked out before the index is written, so
                // a value that is neither a member name nor a number changes neither of them.
                AddressingMode addressingMode;
                // As with the polling range, a member name such as "ShortTag" also parses. In that
                // case index stores "ShortTag" and name stores "shortTag".
                if (!Enum.TryParse(value, out addressingMode))
                {
                    Log.Error(string.Format("HartDTMParmater::AddressingMode:Failed to get name for the value {0}",value));
                    return;
                }
                // If this write succeeds but the name write fails, the two attributes disagree
                // until a later set succeeds.
                var returnVal = UpdateAttribute("index", value, hartAM);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::AddressingMode:Unable to set the value for number attribute of AddressingMode variable"));
                    return;
                }
                returnVal = UpdateAttribute("name", EnumUtility.GetEnumDescription((Enum)addressingMode), hartAM);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::AddressingMode:Unable to set the value for number attribute of AddressingMode variable"));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the IPAddress as string
        /// </summary>
        public string IPAddress
        {
            get
            {
                string ipAddress = string.Empty;

                XElement hartIP = GetVariableNode("ipAddress");
                if (ReferenceEquals(hartIP, null))
                {
                    Log.Error(string.Format("HartDTMParmater::IPAddress:Failed to get the IPAddress variable node"));
                    return ipAddress;
                }
                // The address is kept as free text. No IP format check is made when reading or
                // writing.
                ipAddress = GetAttribute("string", hartIP);
                if (string.IsNullOrEmpty(ipAddress))
                {
                    Log.Error(string.Format("HartDTMParmater::IPAddress:Unable to get the number attribute of the IPAddress variable"));
                }
                return ipAddress;
            }
            set
            {
                XElement hartIP = GetVariableNode("ipAddress");
                if (ReferenceEquals(hartIP, null))
                {
                    Log.Error(string.Format("HartDTMParmater::IPAddress:Failed to get the IPAddress variable node"));
                    return ;
                }
                // IPAddress is not checked against IpProtocolVersion; the two variables are
                // written independently.
                bool returnVal = UpdateAttribute("string", value, hartIP);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::IPAddress:Unable to set the value for number attribute of IPAddress variable"));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the Port  as string
        /// </summary>
        public string Port
        {
            get
            {
                string port = string.Empty;

                XElement hartP = GetVariableNode("port");
                if (ReferenceEquals(hartP, null))
                {
                    Log.Error(string.Format("HartDTMParmater::Port:Failed to get the Port variable node"));
                    return port;
                }
                // The port lives in a number attribute but is handed out as text. Converting it
                // and checking its range are left to callers.
                port = GetAttribute("number", hartP);
                if(string.IsNullOrEmpty(port))
                {
                    Log.Error(string.Format("HartDTMParmater::Port:Unable to get the number attribute of the Port variable"));
                }
                return port;
            }
            set
            {
                XElement hartP = GetVariableNode("port");
                if (ReferenceEquals(hartP, null))
                {
                    Log.Error(string.Format("HartDTMParmater::Port:Failed to get the Port variable node"));
                    return ;
                }
                // Any text is accepted, including text that is not a number; only a failed
                // UpdateAttribute is logged.
                bool returnVal = UpdateAttribute("number", value, hartP);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::Port:Unable to set the value for number attribute of Port variable"));
                }
             
            }
        }

        /// <summary>
        /// Gets/Sets the IP protocol version as string
        /// </summary>
        public string IpProtocolVersion
        {
            get
            {
                string ipAddress = string.Empty;

                XElement hartAM = GetVariableNode("ipProtocolVersion");
                if (ReferenceEquals(hartAM, null))
                {
                    Log.Error(string.Format("HartDTMParmater::IPProtocolVersion:Failed to get the IPProtocolVersion variable node"));
                    return ipAddress;
                }
                // Reads the index attribute. For example, it reads "1" after the setter was given
                // "1", which parses to IPv6.
                ipAddress = GetAttribute("index", hartAM);
                if(string.IsNullOrEmpty(ipAddress))
                {
                    Log.Error(string.Format("HartDTMParmater::IPProtocolVersion:Unable to get the number attribute of the IPProtocolVersion variable"));
                }
                return ipAddress;
            }
            set
            {
                XElement hartAM = GetVariableNode("ipProtocolVersion");
                if (ReferenceEquals(hartAM, null))
                {
                    Log.Error(string.Format("HartDTMParmater::IPProtocolVersion:Failed to get the IPProtocolVersion variable node"));
                    return ;
                }

                // The version is worked out before the index is written, so a value that is
                // neither a member name nor a number changes neither of them. Once parsed, the
                // name attribute gets "IPv4" or "IPv6" from the member's Description.
                IPProtocolVersion ipProtocolVer;
                if (!Enum.TryParse(value, out ipProtocolVer))
                {
                    Log.Error(string.Format("HartDTMParmater::IPProtocolVersion:Failed to get the name for the value {0}", value));
                    return;
                }
                // If this write succeeds and the name write then fails, index and name no longer
                // describe the same version.
                var returnVal = UpdateAttribute("index", value, hartAM);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::IPProtocolVersion:Unable to set the value for number attribute of IPProtocolVersion variable"));
                    return;
                }
                returnVal = UpdateAttribute("name", EnumUtility.GetEnumDescription((Enum)ipProtocolVer), hartAM);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::IPProtocolVersion:Unable to set the value for number attribute of IPProtocolVersion variable"));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the network id as string
        /// </summary>
        public string NetworkID
        {
            get
            {
                string networdID = string.Empty;

                XElement hartNID = GetVariableNode("networkID");
                if (ReferenceEquals(hartNID, null))
                {
                    Log.Error(string.Format("HartDTMParmater::NetworkID:Failed to get the NetworkID variable node"));
                    return networdID;
                }
                // Stored in a number attribute and returned as text, like Port.
                networdID = GetAttribute("number", hartNID);
                if(string.IsNullOrEmpty(networdID))
                {
                    Log.Error(string.Format("HartDTMParmater::NetworkID:Unable to get the number attribute of the NetworkID variable"));
                }
                return networdID;
            }
            set
            {
                XElement hartNID = GetVariableNode("networkID");
                if (ReferenceEquals(hartNID, null))
                {
                    Log.Error(string.Format("HartDTMParmater::NetworkID:Failed to get the NetworkID variable node"));
                    return ;
                }
                // The value is written unchecked, so a non-numeric string lands in the number
                // attribute as is.
                bool returnVal = UpdateAttribute("number", value, hartNID);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::NetworkID:Unable to set the value for number attribute of NetworkID variable"));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the first byte of the long address as string
        /// </summary>
        public string LongAddressByte1
        {
            get
            {
                string longAddrbyte1 = string.Empty;

                XElement hartLAB1 = GetVariableNode("longAddressByte1");
                if (ReferenceEquals(hartLAB1, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte1:Failed to get the LongAddressByte1 variable node"));
                    return longAddrbyte1;
                }
                // Each of the five long-address bytes is kept in its own variable,
                // longAddressByte1 to longAddressByte5, as a number attribute. Nothing in this
                // class combines them or checks that the text fits in a byte.
                longAddrbyte1 = GetAttribute("number", hartLAB1);
                if(string.IsNullOrEmpty(longAddrbyte1))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte1:Unable to get the number attribute of the LongAddressByte1 variable"));
                }
                return longAddrbyte1;
            }
            set
            {
                XElement hartLAB1 = GetVariableNode("longAddressByte1");
                if (ReferenceEquals(hartLAB1, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte1:Failed to get the LongAddressByte1 variable node"));
                    return ;
                }
                // Writing one byte leaves the other four unchanged. A full address update needs
                // all five setters.
                bool returnVal = UpdateAttribute("number", value, hartLAB1);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte1:Unable to set the value for number attribute of LongAddressByte1 variable"));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the second byte of the long address as string
        /// </summary>
        public string LongAddressByte2
        {
            get
            {
                string longAddrbyte2 = string.Empty;

                XElement hartLAB2 = GetVariableNode("longAddressByte2");
                if (ReferenceEquals(hartLAB2, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte2:Failed to get the LongAddressByte2 variable node"));
                    return longAddrbyte2;
                }
                // Same lookup as LongAddressByte1, against longAddressByte2.
                longAddrbyte2 = GetAttribute("number", hartLAB2);
                if(string.IsNullOrEmpty(longAddrbyte2))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte2:Unable to get the number attribute of the LongAddressByte2 variable"));
                }
                return longAddrbyte2;
            }
            set
            {
                XElement hartLAB2 = GetVariableNode("longAddressByte2");
                if (ReferenceEquals(hartLAB2, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte2:Failed to get the LongAddressByte2 variable node"));
                    return ;
                }
                bool returnVal = UpdateAttribute("number", value, hartLAB2);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte2:Unable to set the value for number attribute of LongAddressByte2 variable"));
                } 
            }
        }

        /// <summary>
        /// Gets/Sets the third byte of the long address as string
        /// </summary>
        public string LongAddressByte3
        {
            get
            {
                string longAddrbyte3 = string.Empty;

                XElement hartLAB3 = GetVariableNode("longAddressByte3");
                if (ReferenceEquals(hartLAB3, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte3:Failed to get the LongAddressByte3 variable node"));
                    return longAddrbyte3;
                }
                // Same lookup as LongAddressByte1, against longAddressByte3.
                longAddrbyte3 = GetAttribute("number", hartLAB3);
                if(string.IsNullOrEmpty(longAddrbyte3))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte3:Unable to get the number attribute of the LongAddressByte3 variable"));
                }
                return longAddrbyte3;
            }
            set
            {
                XElement hartLAB3 = GetVariableNode("longAddressByte3");
                if (ReferenceEquals(hartLAB3, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte3:Failed to get the LongAddressByte3 variable node"));
                    return ;
                }
                bool returnVal = UpdateAttribute("number", value, hartLAB3);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte3:Unable to set the value for number attribute of LongAddressByte3 variable"));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the fourth byte of the long address as string
        /// </summary>
        public string LongAddressByte4
        {
            get
            {
                string longAddrbyte4 = string.Empty;

                XElement hartLAB4 = GetVariableNode("longAddressByte4");
                if (ReferenceEquals(hartLAB4, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte4:Failed to get the LongAddressByte4 variable node"));
                    return longAddrbyte4;
                }
                // Same lookup as LongAddressByte1, against longAddressByte4.
                longAddrbyte4 = GetAttribute("number", hartLAB4);
                if(string.IsNullOrEmpty(longAddrbyte4))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte4:Unable to get the number attribute of the LongAddressByte4 variable"));
                }
                return longAddrbyte4;
            }
            set
            {
                XElement hartLAB4 = GetVariableNode("longAddressByte4");
                if (ReferenceEquals(hartLAB4, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte4:Failed to get the LongAddressByte4 variable node"));
                    return ;
                }
                bool returnVal = UpdateAttribute("number", value, hartLAB4);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte4:Unable to set the value for number attribute of LongAddressByte4 variable"));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the fifth byte of the long address as string
        /// </summary>
        public string LongAddressByte5
        {
            get
            {
                string longAddrbyte5 = string.Empty;

                XElement hartLAB5 = GetVariableNode("longAddressByte5");
                if (ReferenceEquals(hartLAB5, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte5:Failed to get the LongAddressByte5 variable node"));
                    return longAddrbyte5;
                }
                // Same lookup as LongAddressByte1, against longAddressByte5.
                longAddrbyte5 = GetAttribute("number", hartLAB5);
                if(string.IsNullOrEmpty(longAddrbyte5))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte5:Unable to get the number attribute of the LongAddressByte5 variable"));
                }
                return longAddrbyte5;
            }
            set
            {
                XElement hartLAB5 = GetVariableNode("longAddressByte5");
                if (ReferenceEquals(hartLAB5, null))
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte5:Failed to get the LongAddressByte5 variable node"));
                    return ;
                }
                bool returnVal = UpdateAttribute("number", value, hartLAB5);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::LongAddressByte5:Unable to set the value for number attribute of LongAddressByte5 variable"));
                }
            }
        }

        /// <summary>
        /// Gets/Sets the active protocol id
        /// </summary>
        public string ActiveProtocolID
        {
            get
            {
                string protocolID = string.Empty;

                XElement hartAPID = GetVariableNode("activeProtocolId");
                if (ReferenceEquals(hartAPID, null))
                {
                    Log.Error(string.Format("HartDTMParmater::ActiveProtocolId:Failed to get the ActiveProtocolId variable node"));
                    return protocolID;
                }
                // Returns the index text as stored, not the name attribute that holds the
                // Description string.
                protocolID = GetAttribute("index", hartAPID);
                if(string.IsNullOrEmpty(protocolID))
                {
                    Log.Error(string.Format("HartDTMParmater::ActiveProtocolId:Unable to get the number attribute of the ActiveProtocolId variable"));
                }
                return protocolID;
            }
            set
            {
                XElement hartAPID = GetVariableNode("activeProtocolId");
                if (ReferenceEquals(hartAPID, null))
                {
                    Log.Error(string.Format("HartDTMParmater::ActiveProtocolId:Failed to get the ActiveProtocolId variable node"));
                    return ;
                }
                // The protocol is worked out before the index is written, so a value that is
                // neither a member name nor a number changes neither of them. For
                // ActiveProtocolID the name attribute gets the member's Description string rather
                // than a readable label.
                ActiveProtocolID protocolid;
                // For example, "5" parses to Hart_IP, so index becomes "5" and name takes that
                // member's Description. A number with no member, such as "9", also parses.
                if (!Enum.TryParse(value, out protocolid))
                {
                    Log.Error(string.Format("HartDTMParmater::ActiveProtocolId:Failed to get name for the value {0}", value));
                    return;
                }
                // A failed index write stops before name is touched. A failed name write after
                // this one leaves index already changed.
                bool returnVal = UpdateAttribute("index", value, hartAPID);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::ActiveProtocolId:Unable to set the value for number attribute of ActiveProtocolId variable"));
                    return;
                }
                returnVal = UpdateAttribute("name", EnumUtility.GetEnumDescription((Enum)protocolid), hartAPID);
                if (!returnVal)
                {
                    Log.Error(string.Format("HartDTMParmater::ActiveProtocolId:Unable to set the value for name attribute of ActiveProtocolId variable"));
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Removes the first element with local name DtmVariables found directly under the
        /// top-level fdt:DtmVariables; matching by local name ignores any namespace. If there is
        /// none, nothing changes and nothing is logged. _HartExtensionVariables is not rebuilt
        /// here, so it keeps the element references it held before until
        /// UpdateHartExtendedVariableList runs again.
        /// </summary>
        public void RemoveHartExtensionData()
        {

            XElement dtmVars = GetElement("fdt:DtmVariables");
            if (ReferenceEquals(dtmVars, null))
            {
                Log.Error("HartDtmParameter::RemoveHartExtensionData:Failed to get the DTMVariables element from the parameter xml");
                return;
            }

            XElement hartVariables = dtmVars.Elements().Where(E => E.Name.LocalName == "DtmVariables").FirstOrDefault();

            // The short-circuit keeps RemoveElement from being called with null. Only a failed
            // removal is logged.
            if (!ReferenceEquals(hartVariables, null) && !RemoveElement(hartVariables))
            {
                Log.Error("HartDtmParameter::RemoveHartExtensionData:Unable to remove the element Hart Extension DTMVariables from the parameter xml");
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Resolves a HART extension variable name to the element that carries its value attribute:
        /// from the DtmVariable to fdt:Variant to its first child, then for an EnumeratorVariable
        /// two more first-child steps down to the entry. It returns null and logs at any missing
        /// step. The exception is an enumerator with no child, where the EnumeratorVariable itself
        /// is returned.
        /// </summary>
        private XElement GetVariableNode(string name)
        {
            XElement variableNode = null;
            XElement node = null;
            // A null index means UpdateHartExtendedVariableList has not run or Dispose has, so
            // every property call fails here.
            if (null == _HartExtensionVariables)
            {
                Log.Error(string.Format("HartDtmParameter::GetVariableNode:Unable to get the variable node for the element {0}", name));
                return variableNode;
            }
            // TryGetValue leaves node null for an unknown name, which the next check reports.
            _HartExtensionVariables.TryGetValue(name, out node);

            if (node == null)
            {
                Log.Error(string.Format("HartDtmParameter::GetVariableNode:Variable node is null for the element {0}", name));
                return variableNode;
            }
            XElement variant = GetElement("fdt:Variant", node);
            if (ReferenceEquals(variant, null))
            {
                Log.Error(string.Format("HartDtmParameter::GetVariableNode:Failed to get the variant element for the variable {0}", name));
                return variableNode;
            }
            variableNode = variant.Elements().FirstOrDefault();
            if (ReferenceEquals(variableNode, null))
            {
                Log.Error(string.Format("HartDtmParameter::GetVariableNode:Unable to get the element of Variant node for the variable {0}", name));
                return variableNode;
            }
            // Enumerator values sit deeper. Callers read and write index and name on the entry,
            // which is the first child of the EnumeratorVariable's first child.
            if (variableNode.Name.LocalName == "EnumeratorVariable")
            {
                XElement value = variableNode.Elements().FirstOrDefault();
                if (ReferenceEquals(value, null))
                {
                    Log.Error(string.Format("HartDtmParameter::GetVariableNode:Unable to get the variable node for the Enumerator {0}", name));
                    // Here the EnumeratorVariable element itself is returned rather than null, so
                    // callers act on its attributes instead of an entry's.
                    return variableNode;
                }
                variableNode = value.Elements().FirstOrDefault();
                if (ReferenceEquals(variableNode, null))
                {
                    Log.Error(string.Format("HartDtmParameter::GetVariableNode:Unable to get the Enumerator entry node for the Enumerator {0}", name));
                    return variableNode;
                }
            }
            return variableNode;
        }

        /// <summary>
        /// Rebuilds _HartExtensionVariables from the current XML. Call it before using any HART
        /// property and again whenever the XML changes, since the dictionary holds element
        /// references. It scans every child of fdt:DtmVariables whose name attribute is
        /// FdtHartExtension. Inside, DtmVariable children are indexed directly, and any other child
        /// is treated as a group whose own children are indexed, one level deep.
        /// </summary>
        public void UpdateHartExtendedVariableList()
        {

            // A new dictionary is made first, so even when the lookup below fails the index is
            // empty rather than null, and earlier entries are gone.
            _HartExtensionVariables = new Dictionary<string, XElement>();
             XElement dtmVars = GetElement("fdt:DtmVariables");
            if (ReferenceEquals(dtmVars, null) || ReferenceEquals(dtmVars.Elements(), null))
            {
                Log.Error("HartDtmParameter::UpdateHartExtendedVariableList: exportedVariables attribute is Null");
                return;
            }

            foreach (XElement hartExtensionNode in dtmVars.Elements())
            {
                if (!ReferenceEquals(hartExtensionNode, null))
                {
                    string strValue = GetAttribute("name", hartExtensionNode);
                    // The group is matched by its name attribute, whereas RemoveHartExtensionData
                    // matches an element's local name.
                    if (strValue != "FdtHartExtension")
                        continue;
                    foreach (XElement parentNode in hartExtensionNode.Elements())
                    {
                        if (!ReferenceEquals(parentNode, null))
                        {
                             string variableName = string.Empty;
                            if (parentNode.Name.LocalName == "DtmVariable")
                            {
                                variableName = GetAttribute("name", parentNode);
                                // The first occurrence wins. A later variable with the same name,
                                // in this or another FdtHartExtension group, is ignored.
                                if (!_HartExtensionVariables.ContainsKey(variableName))
                                {
                                    _HartExtensionVariables.Add(variableName, parentNode);
                                }
                            }
                            else
                            {
                                // Children of a group are indexed by their name attribute without
                                // checking their element name. A child without that attribute is
                                // keyed by whatever GetAttribute returns for it.
                                foreach (XElement node in parentNode.Elements())
                                {
                                    if (!ReferenceEquals(node, null))
                                    {
                                        variableName = GetAttribute("name", node);
                                        if (!_HartExtensionVariables.ContainsKey(variableName))
                                        {
                                            _HartExtensionVariables.Add(variableName, node);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Dispose members and methods
        /// <summary>
        /// When called with true, it clears and drops the index, so GetVariableNode then logs and
        /// returns null. The base is disposed in both cases.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            //Release managed objects 
            if (isDisposable)
            {
                // Dispose of managed resources.
                if (null != _HartExtensionVariables)
                {
                    _HartExtensionVariables.Clear();
                    _HartExtensionVariables = null;
                }
               
            }

            base.Dispose(isDisposable);

        }
        #endregion
    }
    #region Hart Common Enumerations
    /// <summary>
    /// Enumeration for PollingAddressRangeEnum
    /// </summary>
    public enum PollingAddressRangeEnum
    {
        /// <summary>
        /// Gets the description for the enum  0,15
        /// </summary>
        [Description("0 to 15")]
        Range0to15 = 0,
        /// <summary>
        /// Gets the description for the enum  0,63
        /// </summary>
        [Description("0 to 63")]
        Range0to63 = 1
    }

    /// <summary>
    /// Enumeration for AddressingMode
    /// </summary>
    public enum AddressingMode
    {
        /// <summary>
        /// Gets the description for the enum ShortAddress 
        /// </summary>
        [Description("shortAddress")]
        ShortAddress = 0,
        /// <summary>
        /// Gets the description for the enum ShortTag 
        /// </summary>
        [Description("shortTag")]
        ShortTag = 1,
        /// <summary>
        /// Gets the description for the enum LongTag
        /// </summary>
        [Description("longTag")]
        LongTag = 2,
        /// <summary>
        /// Gets the description for the enum Long Address
        /// </summary>
        [Description("longAddress")]
        LongAddress = 3
    }

    /// <summary>
    /// Enumeration for IPProtocolVersion
    /// </summary>
    public enum IPProtocolVersion
    {
        /// <summary>
        /// Gets the description for the enum IPv4
        /// </summary>
        [Description("IPv4")]
        IPv4 = 0,
        /// <summary>
        /// Gets the description for the enum IPv6
        /// </summary>
        [Description("IPv6")]
        IPv6 = 1
    }

    /// <summary>
    /// Enumeration for ActiveProtocolID
    /// </summary>
    public enum ActiveProtocolID
    {
        /// <summary>
        /// Gets the description for the enum HART BASIC
        /// </summary>
        [Description("036D1498-387B-11D4-86E1-00E0987270B9")]
        Hart_Basic = 0,
        /// <summary>
        /// Gets the description for the enum HART FSK
        /// </summary>
        [Description("98503B8F-0FFB-4EB7-BB67-F4D6BD16DB8D")]
        Hart_FSK = 1,
        /// <summary>
        /// Gets the description for the enum HART Wireless
        /// </summary>
        [Description("74D29D22-F752-40EF-A747-ACA72C791155")]
        Hart_Wireless = 2,
        /// <summary>
        /// Gets the description for the enum HART RS485
        /// </summary>
        [Description("58001A08-C178-4A59-A76B-9EF9111CB83D")]
        Hart_RS485 = 3,
        /// <summary>
        /// Gets the description for the enum HART Infrared
        /// </summary>
        [Description("EF708CB7-A2A1-42AF-890C-15CEB680CC12")]
        Hart_Infrared = 4,
        /// <summary>
        /// Gets the description for the enum HART IP
        /// </summary>
        [Description("D122D172-F0C7-4B03-965B-512CD4C0871E")]
        Hart_IP = 5
    }
    #endregion
}
