/*
 * Collects string keys and fixed values for the DTM channel code: an application domain name, a
 * VFD tag, request names, a selector name, connection property names and device property names,
 * plus the integer ReadQueryData. Every string constant except ApplicationDomain and VFDTag equals
 * its own field name, so each of those is used as a lookup key rather than as a display value.
 */
using System;

namespace SOLRELIO.FFDTM
{
    public class FFDTMConstants
    {
        public const string ApplicationDomain = "FDT_FoundationFieldbus";
        public const string VFDTag = "FB VFD";
        public const string GetSMIdentityRequest = "GetSMIdentityRequest";
        public const string GetFMSInitiateRequest = "GetFMSInitiateRequest";
        public const string VCRSelector = "VCRSelector";
        public const Int32 ReadQueryData = 8;

        #region Connection Property Names

        public const string NodeId = "NodeId";
        public const string ThisNode = "ThisNode";
        public const string ThisLink = "ThisLink";
        public const string LinkID = "LinkID";
        public const string SelectorID = "SelectorID";

        #region EDD Device Proerty Name Constants

        public const string DeviceID = "DeviceID";
        public const string DeviceTag = "DeviceTag";
        public const string PdTag = "PdTag";
        public const string ManufacturerId = "ManufacturerId";
        public const string DeviceTypeID = "DeviceTypeID";
        public const string DeviceTypeInformation = "DeviceTypeInformation";
        public const string DeviceTypeInformationPath = "DeviceTypeInformationPath";
        public const string DtmDevTypeID = "DtmDevTypeID";
        public const string DtmDevTypeIDVersion = "DtmDevTypeIDVersion";
        public const string DTMStorageState = "DTMStorageState";

        public const string SMIBDeviceID = "SMIBDeviceID";
        public const string VfdSelector = "VfdSelector";

        #endregion
        #endregion
    }
}
