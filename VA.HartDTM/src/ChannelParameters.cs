/*
 * Fills in and reads attributes of an FDT channel description held by the FdtXmlParser base: the
 * FDTChannel element, fdt:VersionInformation, fdt:SemanticInformation, and a ReadCommand with its
 * Reply list. Each setter runs its updates in a fixed order, logs every failed one and keeps
 * going, so one bad attribute does not stop the rest. Once the reply list is built, SetReadCommand
 * also appends an empty fdt:Ranges skeleton under FDTChannel through AddDummyFDTRanges.
 */
using System;
using System.Collections.Generic;

using SOLRELIO.Common;
using SOLRELIO.DTM;

namespace SOLRELIO.HartDTM
{
    public class ChannelParameters : FdtXmlParser
    {
        public ChannelParameters(string schemaPath) : base(schemaPath)
        {
        }        
        
        /// <summary>
        /// Returns the attribute as an int, or -1 when it is missing, empty or not an integer; for
        /// example "1" gives 1 and "yes" gives -1. A stored value of -1 cannot be told apart from a
        /// failure.
        /// </summary>
        public int GetProtectedByChannelAssignment()
        {
            var protectedByChannelAssignment            = -1;
            var strProtectedByChannelAssignment         = GetAttribute("protectedByChannelAssignment", "FDTChannel");
            if (string.IsNullOrEmpty(strProtectedByChannelAssignment))
            {
                Log.Error("ChannelParameters::GetProtectedByChannelAssignment: Failed to get protectedByChannelAssignment attribute,strProtectedByChannelAssignment attribute is NULL");
                return protectedByChannelAssignment;
            }
            if (!int.TryParse(strProtectedByChannelAssignment, out protectedByChannelAssignment))
            {
                // TryParse leaves 0 in the out variable on failure, so the -1 marker has to be
                // restored here or a bad value would read as 0.
                protectedByChannelAssignment                    = -1;
                Log.Error("ChannelParameters::GetProtectedByChannelAssignment: Failed to Parse strProtectedByChannelAssignment attribute");
            }
            return protectedByChannelAssignment;
        }
        
        /// <summary>
        /// Set the available FDT Channel
        /// </summary>        
        public bool SetFDTChannel(string tag, string id, int channelProtected, string dataType,int byteLength, string signalType)
        {
            // Six attributes are written in sequence on FDTChannel; a failure is only logged and
            // the remaining updates still run, so the document can end up partly updated.
            bool isSucceed                  = UpdateAttribute("fdt:tag", tag, "FDTChannel");
            if (!isSucceed)
            {
                Log.Error("ChannelParameters::SetFDTChannel: Failed to Update fdt:tag attribute");
            }
            isSucceed                       = UpdateAttribute("fdt:id", id, "FDTChannel");
            if (!isSucceed)
            {
                Log.Error("ChannelParameters::SetFDTChannel: Failed to Update fdt:id attribute");
            }
            // The int arguments are stored as their decimal text, so 1 becomes "1".
            isSucceed                       = UpdateAttribute("protectedByChannelAssignment", channelProtected.ToString(), "FDTChannel");
            if (!isSucceed)
            {
                Log.Error("ChannelParameters::SetFDTChannel: Failed to Update protectedByChannelAssignment attribute");
            }
            isSucceed                       = UpdateAttribute("fdt:dataType", dataType, "FDTChannel");
            if (!isSucceed)
            {
                Log.Error("ChannelParameters::SetFDTChannel: Failed to Update fdt:dataType attribute");
            }
            isSucceed                       = UpdateAttribute("byteLength", byteLength.ToString(), "FDTChannel");
            if (!isSucceed)
            {
                Log.Error("ChannelParameters::SetFDTChannel: Failed to Update byteLength attribute");
            }
            isSucceed                       = UpdateAttribute("fdt:signalType", signalType, "FDTChannel");
            if (!isSucceed)
            {
                Log.Error("ChannelParameters::SetFDTChannel: Failed to Update fdt:signalType attribute");
            }
            // The returned value reflects only the last update, fdt:signalType; earlier failures
            // show up in the log alone.
            return isSucceed;            
        }

        /// <summary>
        /// Set the Vendor Info of the DTM
        /// </summary>        
        public bool SetVendorInformation(string dtmName, string vendorName, string dtmVersion, string date)
        {
            // The four version attributes follow the same log-and-continue pattern, and the result
            // returned is that of the date update.
            bool isSucceed                  = UpdateAttribute("name", dtmName, "fdt:VersionInformation");
            if (!isSucceed)
            {
                Log.Error("ChannelParameters::SetVendorInformation: Failed to Update name attribute");
            }
            isSucceed                       = UpdateAttribute("vendor", vendorName, "fdt:VersionInformation");
            if (!isSucceed)
            {
                Log.Error("ChannelParameters::SetVendorInformation: Failed to Update vendor attribute");
            }
             isSucceed                      = UpdateAttribute("version", dtmVersion, "fdt:VersionInformation");
            if (!isSucceed)
            {
                Log.Error("ChannelParameters::SetVendorInformation: Failed to Update version attribute");
            }
            isSucceed                       = UpdateAttribute("date", date, "fdt:VersionInformation");
            if (!isSucceed)
            {
                Log.Error("ChannelParameters::SetVendorInformation: Failed to Update date attribute");
            }
            return isSucceed;
        }

        /// <summary>
        /// Set the semantic Info of the DTM
        /// </summary>        
        public bool SetSemanticInformation(string applicationDomain, string semanticID)
        {
            // The result returned is that of the semanticId update; an applicationDomain failure
            // is only logged.
            bool isUpdated                  = UpdateAttribute("applicationDomain", applicationDomain, "fdt:SemanticInformation");
            if (!isUpdated)
            {
                Log.Error("ChannelParameters::SetSemanticInformation: Failed to Update applicationDomain attribute");
            }
            isUpdated                       = UpdateAttribute("semanticId", semanticID, "fdt:SemanticInformation");
            if (!isUpdated)
            {
                Log.Error("ChannelParameters::SetSemanticInformation: Failed to Update semanticId attribute");
            }
            return isUpdated;
        }

        /// <summary>
        /// Set the Read Command
        /// </summary>        
        public bool SetReadCommand(int commandNumber, List<string> channelReferences)
        {
            // The ReadCommand element must exist before anything is written; without it the method
            // returns false with the document untouched.
            var readCommandElement          = GetElement("ReadCommand");
            if (readCommandElement == null)
            {
                Log.Error("ChannelParameters::SetReadCommand: readCommandElement attribute is NULL,Failed to get ReadCommand Element");
                return false;
            }
            // A failed commandNumber update is logged but does not stop the channel references
            // from being added.
            bool isUpdated                  = UpdateAttribute("commandNumber", commandNumber.ToString(), "ReadCommand");
            if (!isUpdated)
            {
                Log.Error("ChannelParameters::SetReadCommand: Failed to Update commandNumber attribute");
            }
            // A null list returns false after commandNumber has already been written.
            if (channelReferences == null)
            {
                Log.Error("ChannelParameters::SetReadCommand: Failed to set the Read command, channelReferences List is not Defined");
                return false;
            }
            var replyElement                = GetElement("Reply");
            // Each non-empty reference becomes one fdt:ChannelReference with an idref attribute,
            // appended to Reply in list order; empty or null entries are skipped and duplicates
            // are kept. For example ["A", "", "B"] adds two elements, idref A and idref B.
            foreach (var item in channelReferences)
            {
                if (string.IsNullOrEmpty(item)) continue;
                var channelReferenceElement = CreateElement("fdt:ChannelReference");
                if (channelReferenceElement == null)
                {
                    Log.Error("ChannelParameters::SetReadCommand: Failed to Create fdt:ChannelReference Element, channelReferenceElement is not Defined");
                    continue;
                }
                isUpdated                   = AddAttribute("idref", item, channelReferenceElement);
                if (!isUpdated)
                {
                    Log.Error("ChannelParameters::SetReadCommand: Failed to Add idref attribute");
                }
                // The element is attached even when adding idref failed, so Reply can hold a
                // reference without idref.
                replyElement.Add(channelReferenceElement);
            }
            // The method's result comes from AddDummyFDTRanges alone, so earlier attribute
            // failures do not change it.
            return AddDummyFDTRanges(); //THis is to get rid of the Intermittent issue
        }

        public void SetWriteCommand()
        {
        }

        /// <summary>
        /// THIS IS REQUIRED INCASE IF NO CHANNELS ARE PREESNT IN THE FDT
        /// </summary>
        private bool AddDummyFDTRanges()
        {
            // Builds FDTChannel/fdt:Ranges/fdt:Range with empty fdt:LowerRange and fdt:UpperRange
            // children. Each call appends another such block, so calling SetReadCommand twice
            // leaves two fdt:Ranges under FDTChannel.
            var channel = GetElement("FDTChannel");
            if (channel == null)
            {
                Log.Error("ChannelParameters::AddDummyFDTRanges: Failed to get FDTChannel element");
                return false;
            }

            var ranges = CreateElement("fdt:Ranges");
            if (ranges == null)
            {
                Log.Error("ChannelParameters::AddDummyFDTRanges: Failed to create Ranges");
                return false;
            }
            // Each node is attached to its parent as soon as it is created, so if a later
            // CreateElement fails the part already built stays in the document while false is
            // returned.
            channel.Add(ranges);

            var range = CreateElement("fdt:Range");
            if (range == null)
            {
                Log.Error("ChannelParameters::AddDummyFDTRanges: Failed to create Range");
                return false;
            }
            ranges.Add(range);

            var lowerRange = CreateElement("fdt:LowerRange");
            if (lowerRange == null)
            {
                Log.Error("ChannelParameters::AddDummyFDTRanges: Failed to create LowerRange");
                return false;
            }
            range.Add(lowerRange);

            var upperRange = CreateElement("fdt:UpperRange");
            if (upperRange == null)
            {
                Log.Error("ChannelParameters::AddDummyFDTRanges: Failed to create UpperRange");
                return false;
            }
            range.Add(upperRange);
            
            return true;
        }
    }
}
