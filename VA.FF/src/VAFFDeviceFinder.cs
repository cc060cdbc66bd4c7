/*
 * Discovers fieldbus devices over a National Instruments FieldBus session and keeps DeviceList in
 * step with what answers at each configured address. Find builds a data source from the channel
 * definition for the connection type and initializes it. On success it subscribes to the channel's
 * traffic and runs PollDevice; on failure the diagnostic goes to ErrorCollection. PollDevice walks
 * ADDRESSSET, locates each address's device on the session's links through GetNIDevice, and
 * derives a device type code from one or two identification reads. UpdatePolledDevice resolves
 * that code against the registry, reads tag and revision items, and replaces the address's
 * DeviceList entry. The _IsStop flag is checked after each read, and channel traffic is forwarded
 * to OnTrafficUpdatedBackEvent while polling runs.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;

using NationalInstruments.FieldBus;

using SOLRELIO;
using SOLRELIO.Data;
using SOLRELIO.FF;
using SOLRELIO.Util;
using SOLRELIO.Network;
using SOLRELIO.DataAccess;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

using Device = NationalInstruments.FieldBus.Device;

namespace PRINENOR.FF
{
    public class VAFFDeviceFinder : FFDeviceFinder
    {
        /// <summary>
        /// Device found for the address being polled. GetNIDevice sets it in PollDevice, and it is
        /// passed to UpdatePolledDevice, which records its Id.
        /// </summary>
        private Device _NIDevice = null;
        /// <summary>
        /// Link on which the current device was found. GetNIDevice assigns it and sets it on the
        /// channel together with the session, device and VFD.
        /// </summary>
        private Link _NILink = null;
        /// <summary>
        /// First VFD of the current device, opened in GetNIDevice before it is set on the channel.
        /// </summary>
        private Vfd _NIVfd = null;
        /// <summary>
        /// Session taken from the initialized channel in Find. GetNIDevice enumerates its links, so
        /// PollDevice depends on Find having assigned it.
        /// </summary>
        private Session _NISession = null;

        /// <summary>
        /// Raised by ChannelTrafficUpdatedEvent with the channel's traffic while the finder is
        /// subscribed, which lasts from a successful Find until PollDevice detaches the handler.
        /// </summary>
        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;
        public override void Find()
        {
            // Resets the state left by a previous run: errors are cleared, a pending stop is
            // withdrawn and the finder reports itself busy. Each early return below clears
            // IsInProgres again.
            ErrorCollection.Clear();
            this._IsStop = false;
            this.IsInProgres = true;
            if (_DataSource != null)
            {
                _DataSource.Address = -1;
            }

            if (this.ConnectionProperties == null)
            {
                this.IsInProgres = false;
                return;
            }

            ///// Create description based on the channel type /////
            string connectionType = this.ConnectionProperties["CONNECTIONTYPE"];

            // The CONNECTIONTYPE value selects the channel definition, which names the data source
            // type and its configuration path. An unknown type ends the search with nothing found.
            ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(connectionType);
            if (channelDefinition == null)
            {
                Log.Debug(string.Format("Failed to Initialize the ChannelDefinition for the type {0}", this.ConnectionProperties["CONNECTIONTYPE"]));
                this.IsInProgres = false;
                return;
            }
            // The data source is created by reflection from the type named in the definition. A
            // type that does not implement IFFDataSource gives null from the as-cast, and the
            // search ends.
            IFFDataSource dataSource = Activator.CreateInstance(TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType)) as IFFDataSource;
            if (dataSource == null)
            {
                Log.Debug("Failed to Initialize HartDataSource");
                this.IsInProgres = false;
                return;
            }

            // Configuration path, connection properties and identity are set before InitializeFF.
            // Afterwards, a missing Channel ends the search.
            dataSource.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
            dataSource.ConnectionProperties = this.ConnectionProperties;
            
            dataSource.Identity = new DeviceIdentity(this.ConnectionProperties);
            DiagnosticInfo diagnosticInfo = dataSource.InitializeFF();
            if(dataSource.Channel==null)
            { 
                Log.Debug("Failed to create Chennel");                
                this.IsInProgres = false;
                return;
            }

            // Polling starts only when initialization reports a good status and no stop was
            // requested in the meantime. Only in that case does the new source replace
            // _DataSource.
            if (diagnosticInfo != null && SOLRELIO.Common.StatusCode.IsGood(diagnosticInfo.StatusCode) && !this._IsStop)
            {
                _DataSource = dataSource;

                // The channel is cast to NIFFChannelMaster, and its session is kept so that
                // GetNIDevice can walk the links.
                _NISession = ((_DataSource.Channel as NIFFChannelMaster).NISession as Session);
                // PollDevice removes this handler once the address loop is done.
                dataSource.Channel.OnTrafficUpdatedEvent += new OnTrafficUpdateDelegate(this.ChannelTrafficUpdatedEvent);
                PollDevice();
            }
            else
            {
                if (diagnosticInfo != null)
                {
                    this.ErrorCollection.Add(diagnosticInfo);
                }
            }
        }

        /// <summary>
        /// Polls the addresses from ADDRESSSET in order on the calling thread. After the loop it
        /// disconnects the data source and detaches the traffic handler.
        /// </summary>
        protected override void PollDevice()
        {
            string addressSet;
            this.ConnectionProperties.TryGetValue("ADDRESSSET", out addressSet);
            _DeviceAddressList = ParseToStringList(Convert.ToString(addressSet));

            foreach (int address in this._DeviceAddressList)
            {
                // The data source is pointed at the current address before any read for it.
                _DataSource.Address = address;

                _NIDevice = GetNIDevice(address);

                // An address with no matching device drops any DeviceList entry for the same
                // address and connection type, so a device that has gone offline disappears on the
                // next poll.
                if (_NIDevice == null)
                {
                    Thread.Sleep(150);
                    Log.Debug(string.Format("Device not found at the address {0} ", address));
                    // Device not found remove it from device list, if it already exist in the list due to previous online found.
                    if (this.DeviceList != null && this.DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                    {
                        this.DeviceList.Remove(this.DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                    }
                    continue;
                }


                // POLLINGADDRESS is written into the shared connection properties, which
                // UpdatePolledDevice passes to the DeviceIdentity it builds.
                this.ConnectionProperties["POLLINGADDRESS"] = address.ToString();
                OperationContext context = new OperationContext() { NumberOfRetry = 0 };
                DiagnosticInfo diagnosticInfo = null;
                ItemValueResult valueResult = null;
                bool deviceFound = false;
                Item addressItem = null;
                StatusCode statusCode = StatusCode.Good;
                //First Get the device type

                if (!(_DataSource.Channel as NIFFChannelMaster).NIDevice.Id.Contains("424946"))
                {
                    addressItem = new Item("VA_SoftwareVersionID");
                    statusCode = _DataSource.Read(new OperationContext() { NumberOfRetry = 0 }, addressItem, out valueResult, out diagnosticInfo);

                    // A stop request ends the loop; the disconnect after the loop still runs.
                    if (this._IsStop)
                    {
                        this.IsInProgres = false;
                        break;
                    }

                    // A failed read drops the address's entry but does not skip the actuator type
                    // read that follows.
                    if (!StatusCode.IsGood(statusCode) || valueResult.Value == null || !valueResult.IsSuccess())
                    {
                        if (this.DeviceList != null && this.DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                        {
                            this.DeviceList.Remove(this.DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                        }
                        Log.Debug(string.Format("Device not found at the address {0} ", address));
                    }
                    else
                    {
                        // The value is compared as text, so a reported 0 leaves deviceFound false
                        // and the actuator type read is tried next.
                        if (!valueResult.Value.ToString().Equals("0"))
                        {
                            deviceFound = true;
                            UpdatePolledDevice(address, valueResult.Value.ToString(), _NIDevice);
                        }
                    }
                }

                // Second identification path. When VA_XTEActuatorType equals 1, a size read
                // follows. A failed read drops the address's entry and moves on, and any other
                // value leaves the address without a new entry.
                if (!deviceFound)
                {
                    addressItem = null;
                    addressItem = new Item("VA_XTEActuatorType");
                    statusCode = _DataSource.Read(new OperationContext() { NumberOfRetry = 0 }, addressItem, out valueResult, out diagnosticInfo);

                    if (this._IsStop)
                    {
                        this.IsInProgres = false;
                        break;
                    }

                    if (!StatusCode.IsGood(statusCode) || valueResult.Value == null || !valueResult.IsSuccess())
                    {
                        if (this.DeviceList != null && this.DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                        {
                            this.DeviceList.Remove(this.DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                        }
                        Log.Debug(string.Format("Device not found at the address {0} ", address));
                        continue;
                    }
                    else if (valueResult.Value.ToString().Equals("1"))
                    {
                        Item sizeItem = new Item("VA_ActuatorSize");
                        ItemValueResult sizeResult;
                        statusCode = _DataSource.Read(new OperationContext() { NumberOfRetry = 0 }, sizeItem, out sizeResult, out diagnosticInfo);

                        if (this._IsStop)
                        {
                            this.IsInProgres = false;
                            Log.Info(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                string.Format("Polling is stopped for port {0}", this.ConnectionProperties["PORT"]));
                            return;
                        }

                        // An actuator size containing XTE maps to type code 36864. Anything else,
                        // including a failed or blank read, maps to 36865. GetTagItem gives both
                        // codes the VA_ICON_XTE_Tag item.
                        if (StatusCode.IsGood(statusCode) && sizeResult != null && sizeResult.Value != null && sizeResult.Value.ToString().Trim() != string.Empty && sizeResult.Value.ToString().Trim().Contains("XTE"))
                        {
                            UpdatePolledDevice(address, 36864.ToString(), _NIDevice);
                        }
                        else
                        {
                            UpdatePolledDevice(address, 36865.ToString(), _NIDevice);
                        }
                    }
                }
            }
            // Removing a new delegate instance detaches the earlier handler, because delegates for
            // the same target and method compare equal.
            _DataSource.Disconnect();
            if (_DataSource.Channel != null)
            {
                _DataSource.Channel.OnTrafficUpdatedEvent -= new OnTrafficUpdateDelegate(this.ChannelTrafficUpdatedEvent);
            }
            this.IsInProgres = false;
        }

        /// <summary>
        /// Finds the device at a node address across all links of the session, then opens it and
        /// its first VFD. Returns null when no device matches or the device has no VFDs.
        /// </summary>
        private Device GetNIDevice(int address)
        {

            Thread.Sleep(125);
            Device niDevice = null;
            for (int i = 0; i < _NISession.Links.Count; i++)
            {
                Link niLink = _NISession.Links[i] as Link;
                if (niLink != null)
                {
                    // Each link is opened before its device list is read. The search stops at the
                    // first link holding a device with this node address whose Id does not contain
                    // NIC.
                    niLink.Open();
                    niDevice = ((niLink.Devices.ToArray()).ToList().Where(D => !((Device)D).Id.Contains("NIC") && ((Device)D).NodeAddress == address)).FirstOrDefault() as Device;
                    if (niDevice != null)
                    {
                        _NILink = niLink;
                        break;
                    }
                }
            }

            if (niDevice == null)
            {
                return niDevice;
            }

            try
            {
                niDevice.Open();

                // A device with no VFDs is closed and disposed here, so the caller sees the
                // address as empty.
                if (niDevice.Vfds.Count <= 0)
                {
                    if (niDevice != null)
                    {
                        niDevice.Close();
                        niDevice.Dispose();
                        niDevice = null;
                    }

                    return niDevice;
                }

                _NIVfd = niDevice.Vfds[0] as Vfd;
                if (_NIVfd == null)
                {
                    niDevice = null;
                    return null;
                }

                // Once the VFD is open, session, link, device and VFD are set on the channel,
                // replacing those of the previously polled address.
                _NIVfd.Open();

                (_DataSource.Channel as NIFFChannelMaster).NISession = _NISession;
                (_DataSource.Channel as NIFFChannelMaster).NILink = _NILink;
                (_DataSource.Channel as NIFFChannelMaster).NIDevice = niDevice;
                (_DataSource.Channel as NIFFChannelMaster).NIVfd = _NIVfd;

            }
            catch (Exception)
            {
                Log.Debug("Failed to connect the device" + address.ToString());
            }

            return niDevice;
        }

        /// <summary>
        /// Turns a type code string into a DeviceIdentity and fills in its model, tag and revision
        /// details from the registry and from device reads. It then replaces the DeviceList entry
        /// for this address and connection type.
        /// </summary>
        private void UpdatePolledDevice(int address, string deviceTypeCodeResult, Device device)
        {
            StatusCode statusCode = StatusCode.Good;

            DeviceIdentity deviceIdentity = new DeviceIdentity(this.ConnectionProperties);
            deviceIdentity.Address = address;

            int deviceTypeCode;
            // A non-numeric code leaves deviceTypeCode at 0. All three fields get the raw code,
            // and GetDeviceInformation may then rewrite only DeviceCode. For example, a raw 215
            // with no definition of its own keeps DeviceTypeCode and SoftwareRevision at 215,
            // while DeviceCode becomes 200.
            Int32.TryParse(deviceTypeCodeResult, out deviceTypeCode);

            deviceIdentity.DeviceTypeCode = deviceTypeCode;
            deviceIdentity.SoftwareRevision = deviceTypeCode;
            deviceIdentity.DeviceCode = deviceTypeCode;

            DeviceInformationDefinition deviceInformationDefinition = GetDeviceInformation(deviceIdentity);
            
            // Without a definition the device is still processed, marked unsupported, with model
            // and tag set to Unknown.
            if (deviceInformationDefinition != null)
            {
                deviceIdentity.DeviceModel = deviceInformationDefinition.Name;
                deviceIdentity.IsSupported = true;
            }
            else
            {
                deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                deviceIdentity.IsSupported = false;
                Log.Info(string.Format("Device found at the address {0}. DeviceInformationDefinition is not defined in the DeviceRegistry ", address));
            }

            // Get device information    
            Item tagItem = GetTagItem(deviceIdentity);
            ItemValueResult valueResult = null;
            // GetTagItem never returns null. An empty name, given for DeviceCode 200, 300, 400,
            // 500 or 600, means no tag is read and the tag is built as model_address instead.
            if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
            {
                deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
            }
            else
            {
                OperationContext context = new OperationContext() { NumberOfRetry = 0 };                
                DiagnosticInfo diag = null;
                statusCode = _DataSource.Read(context, tagItem, out valueResult, out diag);
                if (this._IsStop)
                {
                    this.IsInProgres = false;
                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}", this.ConnectionProperties["PORT"], address));
                    return;
                }

                // A nonblank value becomes the tag, with NUL characters stripped from both ends. A
                // good read with a blank value falls back to model_address. An error read drops
                // any existing entry for the address.
                if (StatusCode.IsGood(statusCode) && valueResult != null && valueResult.Value != null && valueResult.Value.ToString().Trim() != string.Empty)
                {
                    deviceIdentity.DeviceTag = valueResult.Value.ToString().Trim('\0');
                }
                else if (StatusCode.IsGood(statusCode) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                {
                    deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                }
                else if (StatusCode.IsError(statusCode) && this.DeviceList != null && this.DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                {
                    this.DeviceList.Remove(this.DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                }
            }

            // The FF device Id comes from the device located on the link, not from the reads.
            deviceIdentity.FFDeviceID = device.Id;
            // DeviceCode 32771 gets its parameter set version from VA_LDMRevision, and model M2CP
            // gets DevRevision from VA_EIMDevRevision. A failed read here only leaves that field
            // unset.
            if (deviceIdentity.DeviceCode == 32771)
            {
                Item LDMAddressItem = new Item("VA_LDMRevision");
                ItemValueResult ldmAddressValue = null;
                DiagnosticInfo diag = null;
                StatusCode optionalStatus = _DataSource.Read(new OperationContext() { NumberOfRetry = 0 }, LDMAddressItem, out ldmAddressValue, out diag);
                if (this._IsStop)
                {
                    this.IsInProgres = false;
                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}", this.ConnectionProperties["PORT"], address));
                    return;
                }
                if (StatusCode.IsGood(optionalStatus) && ldmAddressValue != null && ldmAddressValue.Value != null && deviceIdentity != null)
                {
                    Log.Info(string.Format("Parameter set version is: {0}", Convert.ToString(ldmAddressValue.Value)));
                    deviceIdentity.ParameterSetVersion = Convert.ToString(ldmAddressValue.Value);
                }
            }
            else if(deviceIdentity.DeviceModel.Equals("M2CP"))
            {
                Item rawDevRevItem = new Item("VA_EIMDevRevision");
                ItemValueResult DevRevisionValue = null;
                DiagnosticInfo diag = null;
                StatusCode optionalStatus = _DataSource.Read(new OperationContext() { NumberOfRetry = 0 }, rawDevRevItem, out DevRevisionValue, out diag);
                if (this._IsStop)
                {
                    this.IsInProgres = false;
                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}", this.ConnectionProperties["PORT"], address));
                    return;
                }
                if (StatusCode.IsGood(optionalStatus) && DevRevisionValue != null && DevRevisionValue.Value != null && deviceIdentity != null)
                {
                    Log.Info(string.Format("Dev Revision is: {0}", Convert.ToString(DevRevisionValue.Value)));
                    deviceIdentity.DevRevision = Convert.ToInt32(DevRevisionValue.Value);
                }
            }



            // The old entry is removed before the add, so a polled device is replaced rather than
            // duplicated. When the tag read was not good, the address ends up with no entry at
            // all.
            if (this.DeviceList != null && this.DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
            {
                this.DeviceList.Remove(this.DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == this.ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
            }

            // statusCode holds the tag read result; the optional revision reads do not change it.
            if (StatusCode.IsGood(statusCode) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
            {
                this.AddDeviceList(deviceIdentity);
                Thread.Sleep(100);
                Log.Debug(string.Format("Device found at the address {0}, device model is {1} and device id is {2}", address, deviceIdentity.DeviceModel, device.Id));
            }
        }

        /// <summary>
        /// Builds a fallback tag from model and address; for example, model ABC at address 12 gives
        /// ABC_12.
        /// </summary>
        private string GetDeviceTag(DeviceIdentity deviceIdentity)
        {
            return string.Format("{0}{1}{2}", deviceIdentity.DeviceModel, "_", deviceIdentity.Address);          
        }


        /// <summary>
        /// Returns tagItem for a given device identity.
        /// Tag item will be different as per the device.
        /// If the device is defined as unsupported then tag item will be null.
        /// </summary>
        /// <param name="deviceIdentity">Device identity</param>
        /// <returns>Tag item or null in case of unknown device model </returns>
        private Item GetTagItem(DeviceIdentity deviceIdentity)
        {
            // Defaults to VA_Tag, and the item is never null. GetDeviceInformation has already
            // normalized DeviceCode, so the codes 352, 354 and 361 are not in this list and still
            // read VA_Tag.
            Item item = new Item("VA_Tag");
            if (deviceIdentity.DeviceCode == 200 || deviceIdentity.DeviceCode == 300 || deviceIdentity.DeviceCode == 400 || deviceIdentity.DeviceCode == 500 || deviceIdentity.DeviceCode == 600)
                {
                //For M3-Devices and Pacific device, tag is part of device information
                item.Name = string.Empty;

            }
            else if (deviceIdentity.DeviceCode == 36864 || deviceIdentity.DeviceCode == 36865)
            {
                item = new Item("VA_ICON_XTE_Tag");
            }
            
            return item;
        }
        /// <summary>
        /// Looks up the registry by the exact DeviceCode first. If that fails, a code from 200 to
        /// 699 falls back to its hundreds family definition, and DeviceCode is rewritten even when
        /// that family definition is also missing. Codes outside these ranges return null and stay
        /// unchanged.
        /// </summary>
        private DeviceInformationDefinition GetDeviceInformation(DeviceIdentity deviceIdentity)
        {
            DeviceInformationDefinition definition = DeviceRegistry.Configuration.GetDeviceInformation(deviceIdentity.DeviceCode.ToString());
            if (definition == null)
            {
                if (deviceIdentity.DeviceCode >= 200 && deviceIdentity.DeviceCode <= 299)
                {
                    definition = DeviceRegistry.Configuration.GetDeviceInformation("200");
                    deviceIdentity.DeviceCode = 200;
                }
                else if (deviceIdentity.DeviceCode >= 300 && deviceIdentity.DeviceCode <= 399)
                {
                    // In the 300 family, codes of 361 and above collapse to 361, 352 and 354 keep
                    // their value, and the rest become 300. For example, 375 becomes 361 and 310
                    // becomes 300, and all of them use the 300 definition.
                    definition = DeviceRegistry.Configuration.GetDeviceInformation("300");
                    if (deviceIdentity.DeviceCode >= 361) //0x169
                    {
                        deviceIdentity.DeviceCode = 361; //0x169
                    }
                    else if (deviceIdentity.DeviceCode == 354) //0x162
                    {
                        deviceIdentity.DeviceCode = 354; //0x162
                    }
                    else if (deviceIdentity.DeviceCode == 352) //0x160
                    {
                        deviceIdentity.DeviceCode = 352; //0x160
                    }
                    else
                    {
                        deviceIdentity.DeviceCode = 300;
                    }
                }
                else if (deviceIdentity.DeviceCode >= 400 && deviceIdentity.DeviceCode <= 499)
                {
                    definition = DeviceRegistry.Configuration.GetDeviceInformation("400");
                    deviceIdentity.DeviceCode = 400;
                }
                else if (deviceIdentity.DeviceCode >= 500 && deviceIdentity.DeviceCode <= 599)
                {
                    definition = DeviceRegistry.Configuration.GetDeviceInformation("500");
                    deviceIdentity.DeviceCode = 500;
                }
                else if (deviceIdentity.DeviceCode >= 600 && deviceIdentity.DeviceCode <= 699)
                {
                    definition = DeviceRegistry.Configuration.GetDeviceInformation("600");
                    deviceIdentity.DeviceCode = 600;
                }
            }
            return definition;
        }

        /// <summary>
        /// Removes devices from device list through which port open failed. 
        /// </summary>
        /// <param name="port">COM Port Name</param>
        public override void RemoveDevices(string port)
        {
            if (this.DeviceList == null || this.DeviceList.Count <= 0)
                return;

            // Walks backward so that removing an entry does not shift the ones still to be
            // checked. Port is matched by an exact, case-sensitive comparison.
            for (int i = this.DeviceList.Count - 1; i >= 0; i--)
            {
                DeviceIdentity deviceIdentity = this.DeviceList[i];
                if (deviceIdentity != null && deviceIdentity.Port.Equals(port))
                {
                    this.DeviceList.Remove(deviceIdentity);
                }
            }
        }

        /// <summary>
        /// Forwards channel traffic to OnTrafficUpdatedBackEvent when it has subscribers; otherwise
        /// the data is dropped.
        /// </summary>
        private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer bufferData)
        {
            if (this.OnTrafficUpdatedBackEvent != null)
            {
                this.OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
            }
        }

    }
}
