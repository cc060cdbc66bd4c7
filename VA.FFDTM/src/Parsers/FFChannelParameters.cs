/*
 * Sets and reads attributes of an FDT channel description XML held by the FdtXmlParser base. Each
 * attribute is addressed by its name within a named element, through UpdateAttribute and
 * GetAttribute. Every setter writes several attributes one after another and logs each failure.
 * Most setters stop at the first failure, leaving the attributes written before it changed.
 */
using System;
using SOLRELIO.DTM;
using SOLRELIO.Util;

namespace SOLRELIO.FFDTM.Parsers
{
    public class FFChannelParameters : FdtXmlParser
    {
        #region Constructor

        public FFChannelParameters(String schemaPath) :
            base(schemaPath)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the communication reference, index and subindex onto the ParameterAddress element
        /// in that order and stops at the first failed update; index and subIndex are stored as
        /// decimal text.
        /// </summary>
        public bool SetParameterAddress(String communicationRef, int index,
            int subIndex)
        {
            bool bRetVal = false;
            bRetVal = UpdateAttribute("fftypes:communicationReference", communicationRef, "ParameterAddress");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetParameterAddress: Failed to Update the fftypes:communicationReference attribute");
                return bRetVal;
            }
            bRetVal = UpdateAttribute("index", index.ToString(), "ParameterAddress");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetParameterAddress: Failed to Update the index attribute");
                return bRetVal;
            }
            bRetVal = UpdateAttribute("subIndex", subIndex.ToString(), "ParameterAddress");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetParameterAddress: Failed to Update the subIndex attribute");
            }
            return bRetVal;
            
        }

        /// <summary>
        /// Returns the FDTChannel element's protectedByChannelAssignment as an integer, or -1 when
        /// the attribute is missing, empty or not an integer: "1" gives 1, while "yes" gives -1.
        /// </summary>
        public int GetProtectedByChannelAssignment()
        {
            int value = -1;
             
            String strProtectedByChannelAssignment = base.GetAttribute("protectedByChannelAssignment", "FDTChannel");
            if (String.IsNullOrEmpty(strProtectedByChannelAssignment))
            {
                Log.Error("FFChannelParameters::GetProtectedByChannelAssignment: strProtectedByChannelAssignment attribute is Null");
                return value;
            }
            // TryParse sets value to 0 on failure, so it is reset to -1 to keep a single error
            // value.
            if (!Int32.TryParse(strProtectedByChannelAssignment, out value))
            {
                value = -1;
                Log.Error("FFChannelParameters::GetProtectedByChannelAssignment:Failed to parse the strProtectedByChannelAssignment attribute");
            }

            return value;
        }
       
        /// <summary>
        /// Writes six FDTChannel attributes in the order tag, id, protectedByChannelAssignment,
        /// dataType, number, signalType, which differs from the parameter order. It stops at the
        /// first failure, leaving earlier attributes already updated.
        /// </summary>
        public bool SetFDTChannel(String tag, String id, int channelProtected,
            int number, String dataType, String signalType)
        {
            bool bRetVal = false;
            bRetVal = UpdateAttribute("fdt:tag", tag, "FDTChannel");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetFDTChannel: Failed to Update the fdt:tag attribute");
                return bRetVal;
            }
            bRetVal = UpdateAttribute("fdt:id", id, "FDTChannel");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetFDTChannel: Failed to Update the fdt:id attribute");
                return bRetVal;
            }
            bRetVal = UpdateAttribute("protectedByChannelAssignment", channelProtected.ToString(), "FDTChannel");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetFDTChannel: Failed to Update the protectedByChannelAssignment attribute");
                return bRetVal;
            }
            bRetVal = UpdateAttribute("fdt:dataType", dataType, "FDTChannel");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetFDTChannel: Failed to Update the fdt:dataType attribute");
                return bRetVal;
            }
            bRetVal = UpdateAttribute("number", number.ToString(), "FDTChannel");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetFDTChannel: Failed to Update the number attribute");
                return bRetVal;
            }
            bRetVal = UpdateAttribute("fdt:signalType", signalType, "FDTChannel");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetFDTChannel: Failed to Update the fdt:signalType attribute");
                return bRetVal;
            }

            return bRetVal;
        }

        /// <summary>
        /// Only a failed name update stops early. Failures for vendor, version and date are logged
        /// and the method goes on, so the return value reflects only the date update.
        /// </summary>
        public bool SetVersionInformation(String dtmName, String vendorName,
            String dtmVersion, String date)
        {

            bool bRetVal = false;
            bRetVal = UpdateAttribute("name",dtmName,"fdt:VersionInformation");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetVersionInformation: Failed to Update the name attribute");
                return bRetVal;
            }
            bRetVal = UpdateAttribute("vendor", vendorName, "fdt:VersionInformation");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetVersionInformation: Failed to Update the vendor attribute");
            }
            bRetVal = UpdateAttribute("version", dtmVersion, "fdt:VersionInformation");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetVersionInformation: Failed to Update the version attribute");
            }
            bRetVal = UpdateAttribute("date", date, "fdt:VersionInformation");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetVersionInformation: Failed to Update the date attribute");
            }
            return bRetVal;
        }



        /// <summary>
        /// Writes applicationDomain and then semanticId on the fdt:SemanticInformation element; a
        /// failed applicationDomain update skips the semanticId write.
        /// </summary>
        public bool SetSemanticInformation(String applicationDomain, String semanticID)
        {
            bool bRetVal = false;
            bRetVal = UpdateAttribute("applicationDomain", applicationDomain, "fdt:SemanticInformation");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetSemanticInformation: Failed to Update the applicationDomain attribute");
                return bRetVal;
            }
            bRetVal = UpdateAttribute("semanticId", semanticID, "fdt:SemanticInformation");
            if (!bRetVal)
            {
                Log.Error("FFChannelParameters::SetSemanticInformation: Failed to Update the semanticId attribute");
            }
            return bRetVal;
        }

        #endregion
    }
}
