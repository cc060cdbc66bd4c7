/*
 * Holds descriptive data about one DTM and its device type as plain get/set properties, along with
 * the languages it lists as numeric codes and the bus protocols it supports. Nothing here fills or
 * checks the values; other code sets them and reads them back. Dispose empties and drops the two
 * lists, which are the only non-string state.
 */
using System;
using System.Collections.Generic;

namespace SOLRELIO.DTM
{
    public class DtmInfo : IDisposable
    {
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public string Version
        {
            get { return _Version; }
            set { _Version = value; }
        }
        public string VendorName
        {
            get { return _VendorName; }
            set { _VendorName = value; }
        }
        public string Descriptor
        {
            get { return _Descriptor; }
            set { _Descriptor = value; }
        }
        public string Date
        {
            get { return _Date; }
            set { _Date = value; }
        }
        public string DeviceTypeID
        {
            get { return _DeviceTypeID; }
            set { _DeviceTypeID = value; }
        }
        public string ManufacturerID
        {
            get { return _ManufacturerID; }
            set { _ManufacturerID = value; }
        }
        public string DtmDevTypeID
        {
            get { return _DtmDevTypeID; }
            set { _DtmDevTypeID = value; }
        }
        public string DtmDevTypeIDVersion
        {
            get { return _DtmDevTypeIDVersion; }
            set { _DtmDevTypeIDVersion = value; }
        }
        public string ClassificationID
        {
            get { return _ClassificationID; }
            set { _ClassificationID = value; }
        }
          public string DeviceTypeInformation
        {
            get { return _DeviceTypeInformation; }
            set { _DeviceTypeInformation = value; }
        }
        public string DeviceImagePath
        {
            get { return _DeviceImagePath; }
            set { _DeviceImagePath = value; }
        }
        public System.Collections.Generic.List<long> SupportedLanguages
        {
            get { return _SupportedLanguages; }
            set { _SupportedLanguages = value; }
        }
        public System.Collections.Generic.List<SupportedProtocols> SupportedProtocols
        {
            get { return _SupportedProtocols; }
            set { _SupportedProtocols = value; }
        }
        string _Name = string.Empty;
        string _Version = string.Empty;
        string _VendorName = string.Empty;
        string _Descriptor = string.Empty;
        string _Date = string.Empty;
        /// <summary>
        /// Unlike the other string fields, these three start as null rather than empty, so readers
        /// of DeviceTypeID, ManufacturerID and DtmDevTypeID must handle null when nothing was
        /// assigned.
        /// </summary>
        string _DeviceTypeID;
        string _ManufacturerID;
        string _DtmDevTypeID;
        string _DtmDevTypeIDVersion = string.Empty;
        string _ClassificationID = string.Empty;
        string _DeviceTypeInformation = string.Empty;
        string _DeviceImagePath = string.Empty;
        /// <summary>
        /// Both lists start null and nothing here creates them, so a setter must assign a list
        /// before callers add items.
        /// </summary>
        List<long> _SupportedLanguages;
        List<SupportedProtocols> _SupportedProtocols;
        
        public DtmInfo()
        {

        }
        /// <summary>
        /// Public entry point; passes true so the list cleanup runs.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Clears each list before dropping it, so any other holder of the same list instance also
        /// sees it empty. The null checks make a second Dispose call do nothing.
        /// </summary>
        private void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_SupportedProtocols != null)
                {
                    _SupportedProtocols.Clear();
                    _SupportedProtocols = null;
                }
                if (_SupportedLanguages != null)
                {
                    _SupportedLanguages.Clear();
                    _SupportedLanguages = null;
                }
            }
        }
    }
    /// <summary>
    /// One entry of DtmInfo.SupportedProtocols: a bus category ID and name plus a communication
    /// type, each defaulting to an empty string.
    /// </summary>
    public class SupportedProtocols
    {
        public string BusCategoryID
        {
            get { return _BusCategoryID; }
            set { _BusCategoryID = value; }
        }
        public string BusCategoryName
        {
            get { return _BusCategoryName; }
            set { _BusCategoryName = value; }
        }
        public string CommunicationType
        {
            get { return _CommunicationType; }
            set { _CommunicationType = value; }
        }
        string _BusCategoryID = string.Empty;
        string _BusCategoryName = string.Empty;
        string _CommunicationType = string.Empty;
    }
}
