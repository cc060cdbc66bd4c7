/*
 * Loads device definitions and per-device information from a configuration file and answers
 * lookups against them. A caller runs Load with a path and then Initialize. Initialize fills a
 * list of device definitions from the "deviceSection" and a dictionary of device information,
 * keyed by device code, from the "deviceInformationSection". Until then both fields stay null and
 * the list-based lookups throw. The GetDeviceDefinition overloads search that list by code, by
 * type code, by vendor and version range, or by label, while channel definitions are read straight
 * from the "channelSection" on each call; Dispose disposes every cached definition and drops both
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Configuration;
using System.Threading;
using Microsoft.Win32;
using SOLRELIO.Util;

namespace SOLRELIO.Common
{
    public class DeviceRegistryConfiguration : Configuration.Configuration
    {
        #region Fields

        /// <summary>
        /// Holds the definitions taken from the device section; null until InitialzeDeviceList
        /// builds it, and null again after Dispose.
        /// </summary>
        private List<DeviceDefinition> _DeviceDefinitionList = null;
        /// <summary>
        /// Maps a device code to its information entry; when two entries share a code, the later
        /// one in the section wins.
        /// </summary>
        private Dictionary<string, DeviceInformationDefinition> _DeviceInformationDictionary = null;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the live list, not a copy, so changes a caller makes affect later lookups.
        /// </summary>
        public List<DeviceDefinition> DeviceDefinitionList { get { return _DeviceDefinitionList; } }

        public Dictionary<string, DeviceInformationDefinition> DeviceInformationDictionary { get { return _DeviceInformationDictionary; } }

        #endregion

        #region Private Methods


        /// <summary>
        /// Builds the code-keyed dictionary, logging and swallowing any exception. A missing
        /// section fails after the empty dictionary is created, and an element of another type
        /// stops the loop but keeps the entries added before it.
        /// </summary>
        internal void InitializeDeviceInformation()
        {
            try
            {
                Configuration.Section deviceInformationSection = this.GetSection("deviceInformationSection");
                _DeviceInformationDictionary = new Dictionary<string, DeviceInformationDefinition>();
                foreach (DeviceInformationDefinition deviceInformation in deviceInformationSection.Children)
                {
                    _DeviceInformationDictionary[deviceInformation.DeviceCode] = deviceInformation;
                }
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
            }
        }

        /// <summary>
        /// Copies the device section's children into a fresh list; each child must be a
        /// DeviceDefinition or the cast in the loop throws.
        /// </summary>
        internal void InitialzeDeviceList()
        {
            Configuration.Section deviceConfigurationSectioin = this.GetSection("deviceSection");
            // When the section or its children are missing, the guard is invoked and the method
            // returns without building the list.
            if (deviceConfigurationSectioin == null || deviceConfigurationSectioin.Children == null)
            {
                Guard.ArgumentNotNull(deviceConfigurationSectioin, "deviceSection");
                return;
            }

            _DeviceDefinitionList = new List<DeviceDefinition>();

            foreach (DeviceDefinition definition in deviceConfigurationSectioin.Children)
            {
                _DeviceDefinitionList.Add(definition);
            }
        }

        #endregion

        #region Methods

        public override bool Load(string configurationFilePath)
        {
            Guard.ArgumentNotNullOrEmptyString(configurationFilePath, "configurationFilePath");
            return base.Load(configurationFilePath);
        }

        /// <summary>
        /// The list is built before the information dictionary, so an exception from the list step
        /// leaves the dictionary unbuilt.
        /// </summary>
        public override void Initialize()
        {
            InitialzeDeviceList();
            InitializeDeviceInformation();
        }

        /// <summary>
        /// Looks the code up directly first. On a miss, certain codes fall back to the entry stored
        /// under a shared code, so "36866" returns the "36864" entry when it has none of its own;
        /// codes outside these groups return null on a miss.
        /// </summary>
        public DeviceInformationDefinition GetDeviceInformation(string deviceCode)
        {
            DeviceInformationDefinition deviceInformation = null;
            if (_DeviceInformationDictionary != null && _DeviceInformationDictionary.ContainsKey(deviceCode))
            {
                deviceInformation = _DeviceInformationDictionary[deviceCode] as DeviceInformationDefinition;
            }
            // The fallback throws if the dictionary is null; an absent shared key leaves null.
            if (deviceInformation == null)
            {
                if ((deviceCode.Equals("36864")) || (deviceCode.Equals("36866")))
                {
                    _DeviceInformationDictionary.TryGetValue("36864", out deviceInformation);
                }
                else if ((deviceCode.Equals("36865")) || (deviceCode.Equals("36867")))
                {
                    _DeviceInformationDictionary.TryGetValue("36865", out deviceInformation);
                }
                else if (deviceCode.Equals("36863"))
                {
                    _DeviceInformationDictionary.TryGetValue("36863", out deviceInformation);
                }
                else if ((deviceCode.Equals("36868")) || (deviceCode.Equals("36869")))
                {
                    _DeviceInformationDictionary.TryGetValue("36868", out deviceInformation);
                }
                else if ((deviceCode.Equals("36870")) || (deviceCode.Equals("36871")))
                {
                    _DeviceInformationDictionary.TryGetValue("36870", out deviceInformation);
                }
            }
            return deviceInformation;
        }

        public DeviceDefinition GetDeviceDefinition(DeviceIdentity deviceIdentity)
        {
            return GetDeviceDefinition(deviceIdentity.DeviceCode);
        }

        /// <summary>
        /// Compares as strings, so the stored code must be in plain decimal form: 7 matches "7" but
        /// not "007". Returns the first match or null.
        /// </summary>
        public DeviceDefinition GetDeviceDefinition(int deviceCode)
        {
            return _DeviceDefinitionList.Where<DeviceDefinition>(D => D.DeviceCode == deviceCode.ToString()).FirstOrDefault();
        }

        /// <summary>
        /// Both values must match as decimal strings; the first matching definition in list order
        /// is returned.
        /// </summary>
        public DeviceDefinition GetDeviceDefinition(int deviceTypeCode, int deviceCode)
        {
            return _DeviceDefinitionList.Where<DeviceDefinition>(D => D.DeviceTypeCode == deviceTypeCode.ToString() && D.DeviceCode == deviceCode.ToString()).FirstOrDefault();
        }

        /// <summary>
        /// Searches for exactly one definition with the given vendor, type code and type whose
        /// MinVersion..MaxVersion range covers the version. It steps the version down by one until
        /// a match is found or the version drops below zero, and returns null if none matches.
        /// </summary>
        public DeviceDefinition GetDeviceDefinition(string vendor, string deviceTypeCode, string version, string DeviceType)
        {
            // A non-numeric version throws FormatException here, outside the try block.
            int versionNumber = Convert.ToInt32(version);
            do
            {
                string versionString = versionNumber.ToString();
                // Versions above 100 are divided by ten before searching. "250" is tried as 25,
                // then 24, down to 0. "1234" is tried as 123, then 122, which is divided again to
                // 12, then 11 down to 0.
                if (versionNumber > 100)
                {
                    versionString = (versionNumber / 10).ToString();
                }

                versionNumber = Convert.ToInt32(versionString);
                try
                {
                    // Single throws when no definition matches or when more than one does; both
                    // cases are logged and the loop tries the next lower version.
                    DeviceDefinition req = _DeviceDefinitionList.Where<DeviceDefinition>(definition => definition.VendorCode == vendor && definition.MinVersion <= versionNumber && definition.MaxVersion >= versionNumber && definition.DeviceTypeCode == deviceTypeCode && definition.DeviceType == DeviceType).Single();
                    return req;
                }
                catch (Exception e)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception Captured in GetDeviceDefinition()", e);
                }

                // A negative starting version gets only one attempt, since the decremented value
                // fails the loop test.
                versionNumber = versionNumber - 1;
            } while (versionNumber > -1);
            return null;
        }

        public DeviceDefinition GetDeviceDefinition(string deviceModel)
        {
            // Matches Label with ordinal string equality and returns the first match or null.
            return _DeviceDefinitionList.Where<DeviceDefinition>(D => D.Label == deviceModel).FirstOrDefault();
        }

        /// <summary>
        /// GetChannelDefinition
        /// </summary>
        public ChannelDefinition GetChannelDefinition(string name)
        {
            // The section is fetched anew on each call. Null is returned when the section is
            // missing, the name is absent or the element is not a ChannelDefinition.
            Configuration.Section channelSection = this.GetSection("channelSection");
            if (channelSection != null)
            {
                if (channelSection.ContainsElement(name))
                {
                    return channelSection.GetElement(name) as ChannelDefinition;
                }
            }
            return null;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes each definition and information entry, clears and nulls both collections, then
        /// calls the base. Any exception is logged and swallowed, so an element that throws leaves
        /// the later elements and the base disposal skipped.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            try
            {
                if (isDisposable)
                {
                    if (this._DeviceDefinitionList != null)
                    {
                        IEnumerator deviceDefinitionEnum = this._DeviceDefinitionList.GetEnumerator();
                        if (deviceDefinitionEnum != null)
                        {
                            while (deviceDefinitionEnum.MoveNext())
                            {
                                DeviceDefinition deviceDefinition = deviceDefinitionEnum.Current as DeviceDefinition;
                                if (deviceDefinition != null)
                                {
                                    deviceDefinition.Dispose();
                                    deviceDefinition = null;
                                }
                            }
                        }
                        this._DeviceDefinitionList.Clear();
                        this._DeviceDefinitionList = null;
                    }
                    if (this._DeviceInformationDictionary != null)
                    {
                        IEnumerator deviceInfoEnum = this._DeviceInformationDictionary.Values.GetEnumerator();
                        if (deviceInfoEnum != null)
                        { 
                            while (deviceInfoEnum.MoveNext())
                            {
                                DeviceInformationDefinition deviceInformationDefinition = deviceInfoEnum.Current as DeviceInformationDefinition;
                                if (deviceInformationDefinition != null)
                                {
                                    deviceInformationDefinition.Dispose();
                                    deviceInformationDefinition = null;
                                }
                            }
                        }
                        this._DeviceInformationDictionary.Clear();
                        _DeviceInformationDictionary = null;
                    }
                }
                // Runs for both true and false, after the managed collections are released.
                base.Dispose(isDisposable);
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }
        #endregion
    }
}
