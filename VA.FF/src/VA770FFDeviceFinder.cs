/*
 * Finds fieldbus devices reachable through a 770 server connection and publishes an identity for
 * each one found. Find starts the fieldbus services, restarts the server if it is down, and builds
 * a data source from the channel definition named by the CONNECTIONTYPE property. If
 * initialization reports a good status, Find subscribes to the data source's traffic event and
 * calls PollDevice. PollDevice visits each address in ADDRESSSET, waits for the host, looks the
 * device up under the host's segments, and reads items that yield a device type code.
 * UpdatePolledDevice turns that code into a DeviceIdentity through the registry, reads a tag and
 * an optional revision, and replaces any earlier entry for the same address and connection type.
 * The shared _IsStop flag is checked after each read, so a stop request can end polling early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.FF;
using SOLRELIO.Network;
using SOLRELIO.Util;

using Velledex.FoundationFieldbus;

using Device = Velledex.FoundationFieldbus.Device;

namespace PRINENOR.FF
{
    public class VA770FFDeviceFinder : FFDeviceFinder
    {
        #region Variables

        /// <summary>
        /// Holds ref of host available
        /// </summary>
        private Host _Host;

        #endregion Variables

        #region IDeviceFinder Members

        /// <summary>
        ///     Polls the configured addresses; when it finishes all found devices can be retrieved.
        /// </summary>
        public override void Find()
        {
            // Services are started and the server is checked before any state is reset, so both
            // happen even when the method then returns early because connection properties are
            // missing.
            Fieldbus.Instance.StartServices();

            if (!Cfg770.Is770ServerRunning())
            {
                Log.Debug("Find:: Service is not running");
                Cfg770.Restart770Server();
                Log.Debug("Find:: Service restarted");
            }

            // Errors from an earlier run are dropped and the stop flag is cleared, so a stop
            // request left over from before does not cancel this search.
            ErrorCollection.Clear();
            IsInProgres = true;
            _IsStop = false;

            if (_DataSource != null)
            {
                // A data source left from an earlier run has its address set to -1 before a new
                // one is built to replace it.
                _DataSource.Address = -1;
            }

            // Nothing can be looked up without connection properties, so the search ends with
            // IsInProgres cleared and no error recorded.
            if (ConnectionProperties == null)
            {
                IsInProgres = false;
                return;
            }

            string channelType = ConnectionProperties["CONNECTIONTYPE"];

            ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(channelType);

            if (channelDefinition == null)
            {
                Log.Debug(string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                IsInProgres = false;
                return;
            }

            // The data source type named by the channel definition is loaded and created with its
            // parameterless constructor. The as cast gives null when the created object does not
            // implement IFFDataSource.
            IFFDataSource dataSource = System.Activator.CreateInstance(TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType)) as IFFDataSource;
            if (dataSource == null)
            {
                Log.Debug("Failed to Initialize HartDataSource");
                IsInProgres = false;
                return;
            }

            DiagnosticInfo diagnosticInfo = null;
            // The configuration path, connection properties and identity are set before
            // InitializeFF, which builds the channel that is checked next.
            dataSource.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
            dataSource.ConnectionProperties = ConnectionProperties;
            dataSource.Identity = new DeviceIdentity(ConnectionProperties);

            diagnosticInfo = dataSource.InitializeFF();

            if (dataSource.Channel == null)
            {
                Log.Debug("Failed to create Chennel");
                IsInProgres = false;
                return;
            }

            // Polling starts only after a good initialization status and while no stop has been
            // requested. _DataSource is assigned first because PollDevice and UpdatePolledDevice
            // read through it. The traffic subscription forwards channel traffic to
            // OnTrafficUpdatedBackEvent.
            if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode) && !_IsStop)
            {
                _DataSource = dataSource;
                dataSource.Channel.OnTrafficUpdatedEvent += ChannelTrafficUpdatedEvent;
                PollDevice();
            }
            else
            {
                // A failed initialization is recorded for callers only when a diagnostic object
                // was returned.
                if (diagnosticInfo != null)
                {
                    ErrorCollection.Add(diagnosticInfo);
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread and sleeps between steps. It visits the
        /// configured addresses in order. Each address it reaches either has its stale DeviceList
        /// entry removed or is handed to UpdatePolledDevice. When the loop ends, or is left through
        /// break, the data source is disconnected and the traffic handler is detached.
        /// </summary>
        protected override void PollDevice()
        {
            string devAddressSet = null;
            ConnectionProperties.TryGetValue("ADDRESSSET", out devAddressSet);

            // ADDRESSSET is parsed into the address list. A missing key leaves devAddressSet null
            // when it is handed to the parser.
            _DeviceAddressList = ParseToStringList(Convert.ToString(devAddressSet));

            // There is a fixed two-second wait before the first address, and a 200 ms wait after
            // each address change before the host is checked.
            Thread.Sleep(2000);
            foreach (int address in _DeviceAddressList)
            {
                // The address is set on the shared data source, so the reads that follow for this
                // iteration are aimed at it.
                _DataSource.Address = address;
                Thread.Sleep(200);
                CheckForHostAvailability();
                // Without a host, the address is skipped and DeviceList is left untouched. Because
                // _Host is cached, later addresses reuse the host as soon as one has been found.
                if (_Host != null)
                {
                    Log.Debug("Received host of id " + _Host.DeviceId);
                }
                else
                {
                    Log.Error("Host is not available for port" + ConnectionProperties["PORT"]);
                    continue;
                }

                // A host with no segments cannot contain the device, so any entry already
                // published for this address is removed.
                if (_Host.Children == null || _Host.Children.Count <= 0)
                {
                    Log.Debug("Segments are not available for host id " + _Host.DeviceId);

                    // Entries are matched on both address and CONNECTIONTYPE, so a device at the
                    // same address on another connection type stays in the list. The same match is
                    // used at every removal in this file.
                    if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                    {
                        DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                    }
                }
                else
                {
                    Device device = GetFieldbusDevice(address);
                    if (device == null)
                    {
                        Log.Debug(string.Format("Device not found at the address {0} ", address));

                        if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                        {
                            DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                        }
                    }
                    else
                    {
                        // A stop request here ends the loop; control then falls through to the
                        // disconnect after it.
                        if (_IsStop)
                        {
                            IsInProgres = false;
                            break;
                        }
                        else
                        {
                            ((_DataSource.Channel as FF770ChannelMaster)).Device = device;
                            // The channel master was pointed at the found device on the line
                            // above. The polling address is recorded in the connection properties
                            // before any item is read.
                            ConnectionProperties["POLLINGADDRESS"] = address.ToString();

                            // Stays false unless the software version read published an identity.
                            // While it is false, the actuator type read below is tried instead.
                            bool bIsDevicePropertiesFound = false;
                            DiagnosticInfo diagnosticInfo = null;
                            ItemValueResult itemValueResult = null;
                            Item item = null;
                            StatusCode statusCode = StatusCode.Good;

                            // Devices whose FF id holds the Lantavo manufacturer id skip the
                            // software version read and go straight to the actuator type check.
                            if (!(_DataSource.Channel as FF770ChannelMaster).Device.DeviceId.Contains(VAFFConstants.LantavoSOLOFFManufacturerID))
                            {
                                // VA_SoftwareVersionID is read with no retries, and its value
                                // becomes the device type code passed to UpdatePolledDevice.
                                item = new Item("VA_SoftwareVersionID");
                                statusCode = _DataSource.Read(new OperationContext { NumberOfRetry = 0 }, item, out itemValueResult, out diagnosticInfo);

                                // The stop flag is checked again after each read. Break leaves the
                                // loop but still reaches the disconnect.
                                if (_IsStop)
                                {
                                    IsInProgres = false;
                                    break;
                                }

                                // A bad status, null value or unsuccessful result removes any
                                // stale entry and then falls through to the actuator type read.
                                if (!StatusCode.IsGood(statusCode) || itemValueResult.Value == null || !itemValueResult.IsSuccess())
                                {
                                    if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                                    {
                                        DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                                    }
                                    Log.Debug(string.Format("Device not found at the address {0} ", address));
                                }
                                else
                                {
                                    bIsDevicePropertiesFound = true;

                                    // The version value is passed as text and parsed to an int
                                    // inside UpdatePolledDevice.
                                    UpdatePolledDevice(address, itemValueResult.Value.ToString(), device);
                                }
                            }
                            // Reached for Lantavo devices, and also for other devices whose
                            // version read failed.
                            if (!bIsDevicePropertiesFound)
                            {                                
                                // The fallback read of VA_XTEActuatorType. Only the value "1"
                                // leads on to the size read. Any other successful value publishes
                                // nothing and removes no old entry.
                                item = new Item("VA_XTEActuatorType");
                                statusCode = _DataSource.Read(new OperationContext { NumberOfRetry = 0 }, item, out itemValueResult, out diagnosticInfo);

                                if (_IsStop)
                                {
                                    IsInProgres = false;
                                    break;
                                }

                                // If this read also fails, any stale entry is removed and the loop
                                // moves to the next address.
                                if (!StatusCode.IsGood(statusCode) || itemValueResult.Value == null || !itemValueResult.IsSuccess())
                                {
                                    if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                                    {
                                        DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                                    }
                                    Log.Debug(string.Format("Device not found at the address {0} ", address));
                                    continue;
                                }
                                else if (itemValueResult.Value.ToString().Equals(Convert.ToString(1)))
                                {
                                    // The actuator size decides the legacy id. Size text
                                    // containing XTE, such as "XTE 40", selects
                                    // XTE3KLegacyDeviceSoftwareVersionID (36864). Any other text,
                                    // an empty value or a failed read selects
                                    // ICON3KLegacyDeviceSoftwareVersionID (36865).
                                    Item actItem = new Item("VA_ActuatorSize");
                                    ItemValueResult actItemValueResult = null;
                                    statusCode = _DataSource.Read(new OperationContext { NumberOfRetry = 0 }, actItem, out actItemValueResult, out diagnosticInfo);

                                    if (_IsStop)
                                    {
                                        IsInProgres = false;
                                        Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Polling is stopped for port {0}", ConnectionProperties["PORT"]));
                                        // This stop check returns from PollDevice directly, so the
                                        // disconnect and handler removal after the loop are not
                                        // run on this path.
                                        return;
                                    }

                                    if (StatusCode.IsGood(statusCode) && actItemValueResult != null && actItemValueResult.Value != null && actItemValueResult.Value.ToString().Trim() != string.Empty && actItemValueResult.Value.ToString().Trim().Contains("XTE"))
                                    {
                                        UpdatePolledDevice(address, VAFFConstants.XTE3KLegacyDeviceSoftwareVersionID.ToString(), device);
                                    }
                                    else
                                    {
                                        UpdatePolledDevice(address, VAFFConstants.ICON3KLegacyDeviceSoftwareVersionID.ToString(), device);
                                    }
                                }
                            }                            
                        }
                    }
                }
            }

            // After the loop the data source is disconnected and the handler detached, so traffic
            // from this channel no longer reaches OnTrafficUpdatedBackEvent.
            _DataSource.Disconnect();

            if (_DataSource.Channel != null)
            {
                _DataSource.Channel.OnTrafficUpdatedEvent -= ChannelTrafficUpdatedEvent;
            }

            IsInProgres = false;
        }

        /// <summary>
        /// While no host is cached and no stop is requested, Fieldbus.Instance is searched for its
        /// first Host child every 60 ms. The count starts at 1 and the loop breaks once it passes
        /// 1000, which is about 60 seconds of sleeping before giving up with _Host still null.
        /// </summary>
        private void CheckForHostAvailability()
        {
            int count = 1;

            Log.Debug("Checking for host is initiated");
            while (_Host == null && !_IsStop)
            {
                _Host = Fieldbus.Instance.Children.Where(H => H is Host).FirstOrDefault() as Host;
                Thread.Sleep(60);
                count++;
                if (count > 1000)
                {
                    break;
                }
            }

            // A cached host whose segment list exists but is empty is looked up once more before
            // the caller inspects its children.
            if (_Host != null && _Host.Children != null && _Host.Children.Count <= 0)
            {
                _Host = Fieldbus.Instance.Children.Where(H => H is Host).FirstOrDefault() as Host;
                Thread.Sleep(60);
            }

            // Convert.ToBoolean accepts "true" or "false" in any case, or null, which gives false.
            // Any other text throws FormatException.
            if (Convert.ToBoolean(ConnectionProperties["ISPOWERMODEENABLED"]))
            {
                SetPowerSegment();
            }
        }

        /// <summary>
        /// Every segment that has children is searched until a device at the address is found.
        /// </summary>
        private Device GetFieldbusDevice(int address)
        {
            // Segments are searched in host order, and the first device with a matching address is
            // returned. Null is returned when there is no host, no segment has children, or
            // nothing matches.
            if (_Host != null && _Host.Children != null && _Host.Children.Count > 0)
            {
                foreach (Segment segment in _Host.Children)
                {
                    if (segment != null && segment.Children != null && segment.Children.Count > 0)
                    {
                        Device foundDevice = segment.Children.Where(D => D is Device && (D as Device).Address == address).FirstOrDefault() as Device;
                        if (foundDevice != null)
                        {
                            return foundDevice;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds and publishes the DeviceIdentity for one found device. The parsed code fills the
        /// type code, the software revision and the device code. The registry supplies the model, a
        /// tag is read or generated, and two kinds of device get an extra revision read. The
        /// identity then replaces any older entry for the address.
        /// </summary>
        private void UpdatePolledDevice(int address, string deviceTypeCodeResult, Device device)
        {
            StatusCode statusCode = StatusCode.Good;
            DeviceIdentity deviceIdentity = new DeviceIdentity(ConnectionProperties);
            deviceIdentity.Address = address;

            int deviceTypeCode = -1;
            // If the text does not parse, TryParse sets deviceTypeCode to 0, so the initial -1
            // never survives.
            Int32.TryParse(deviceTypeCodeResult, out deviceTypeCode);

            deviceIdentity.DeviceTypeCode = deviceTypeCode;
            // All three start from the same number; only DeviceCode may later be narrowed by
            // GetDeviceInformation.
            deviceIdentity.SoftwareRevision = deviceTypeCode;

            deviceIdentity.DeviceCode = deviceTypeCode;

            // GetDeviceInformation may rewrite DeviceCode to a family value such as 200, and
            // GetTagItem and the code checks below see that rewritten value.
            DeviceInformationDefinition deviceInfo = GetDeviceInformation(deviceIdentity);
            if (deviceInfo != null)
            {
                deviceIdentity.DeviceModel = deviceInfo.Name;
                deviceIdentity.IsSupported = true;
            }
            else
            {
                // An unregistered device gets "Unknown" as model and tag and is marked
                // unsupported. Because the model is not empty, it is still published when the tag
                // step ends with a good status.
                deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                deviceIdentity.IsSupported = false;
                Log.Info(string.Format("Device found at the address {0}. DeviceInformationDefinition is not defined in the DeviceRegistry ", address));
            }

            Item item = GetTagItem(deviceIdentity);
            ItemValueResult itemValueResult = null;
            // Family codes 200, 300, 400, 500 and 600 get an item with an empty name, so no tag is
            // read; the tag is built from model and address, and statusCode stays Good.
            if (item == null  || string.IsNullOrEmpty(item.Name))
            {
                deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
            }
            else
            {
                OperationContext context = new OperationContext { NumberOfRetry = 0 };
                DiagnosticInfo diagnosticInfo = null;

                // statusCode is overwritten here and later decides whether the identity is added.
                statusCode = _DataSource.Read(context, item, out itemValueResult, out diagnosticInfo);

                if (_IsStop)
                {
                    IsInProgres = false;
                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}", ConnectionProperties["PORT"], address));
                    return;
                }

                if (StatusCode.IsGood(statusCode) && itemValueResult != null && itemValueResult.Value != null && itemValueResult.Value.ToString().Trim() != string.Empty)
                {
                    // Only NUL characters are trimmed from the stored tag; whitespace was trimmed
                    // only for the emptiness check above.
                    deviceIdentity.DeviceTag = itemValueResult.Value.ToString().Trim((char)0x00);
                }
                else if (StatusCode.IsGood(statusCode) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                {
                    // A good read with an empty value falls back to the generated model_address
                    // tag.
                    deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                }
                else if (StatusCode.IsError(statusCode) && DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                {
                    // On an error status the old entry is removed. The identity is also not added
                    // below, because that needs a good status.
                    DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                }
            }
            deviceIdentity.FFDeviceID = device.DeviceId;

            // Device code 32771 gets an extra read of VA_LDMRevision, stored as the parameter set
            // version. A failed read leaves it unset and does not stop the device from being
            // published.
            if (deviceIdentity.DeviceCode == 32771)
            {
                Item parameterSetVersionItem = new Item("VA_LDMRevision");
                ItemValueResult parameterSetVersionItemValueResult = null;
                DiagnosticInfo diagnosticInfo = null;

                OperationContext context = new OperationContext { NumberOfRetry = 0 };
                StatusCode optionalStatus = _DataSource.Read(context, parameterSetVersionItem, out parameterSetVersionItemValueResult, out diagnosticInfo);

                if (_IsStop)
                {
                    IsInProgres = false;
                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}", ConnectionProperties["PORT"], address));
                    return;
                }
                if (StatusCode.IsGood(optionalStatus) && parameterSetVersionItemValueResult != null && parameterSetVersionItemValueResult.Value != null && deviceIdentity != null)
                {
                    Log.Info(string.Format("Parameter set version is: {0}", Convert.ToString(parameterSetVersionItemValueResult.Value)));
                    deviceIdentity.ParameterSetVersion = Convert.ToString(parameterSetVersionItemValueResult.Value);
                }
            }
            else if (deviceIdentity.DeviceModel.Equals("M2CP"))
            {
                // Get DevRevision
                Item devRevisionItem = new Item("VA_EIMDevRevision");
                // A device whose registry model name is M2CP gets VA_EIMDevRevision read and
                // converted to an int as DevRevision. A failed read leaves it unset.
                ItemValueResult devRevisionItemValueResult = null;
                DiagnosticInfo diagnosticInfo = null;

                OperationContext context = new OperationContext { NumberOfRetry = 0 };
                StatusCode optionalStatus = _DataSource.Read(context, devRevisionItem, out devRevisionItemValueResult, out diagnosticInfo);

                if (_IsStop)
                {
                    IsInProgres = false;
                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}", ConnectionProperties["PORT"], address));
                    return;
                }
                if (StatusCode.IsGood(optionalStatus) && devRevisionItemValueResult != null && devRevisionItemValueResult.Value != null && deviceIdentity != null)
                {
                    Log.Info(string.Format("Dev Revision is: {0}", Convert.ToString(devRevisionItemValueResult.Value)));
                    deviceIdentity.DevRevision = Convert.ToInt32(devRevisionItemValueResult.Value);
                }
            }

            // Any existing entry for this address and connection type is removed first, so the new
            // identity replaces it rather than sitting beside it.
            if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
            {
                DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
            }

            // statusCode holds the tag read result; the optional revision reads do not change it.
            if (StatusCode.IsGood(statusCode) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
            {
                // The identity is added only with a good tag status and a non-empty model; a 100
                // ms pause follows before the next address.
                AddDeviceList(deviceIdentity);
                Thread.Sleep(100);
                Log.Debug(string.Format("Device found at the address {0}, device model is {1} and device id is {2}", address, deviceIdentity.DeviceModel, device.DeviceId));
            }
        }

        /// <summary>
        /// The fallback tag is model, underscore, address; for example, model "Unknown" at address
        /// 20 gives "Unknown_20".
        /// </summary>
        private string GetDeviceTag(DeviceIdentity deviceIdentity)
        {
            return string.Format("{0}{1}{2}", deviceIdentity.DeviceModel, "_", deviceIdentity.Address);
        }

        /// <summary>
        /// Chooses the item that holds the device tag. The default is VA_Tag. An empty name,
        /// meaning no read, is used for family codes 200 to 600. VA_ICON_XTE_Tag is used for the
        /// two legacy software version ids. Codes narrowed to 352, 354 or 361 are not in the
        /// empty-name list, so they still read VA_Tag.
        /// </summary>
        private Item GetTagItem(DeviceIdentity deviceIdentity)
        {
            Item item = new Item("VA_Tag");

            if (deviceIdentity.DeviceCode == 200 ||
                deviceIdentity.DeviceCode == 300 ||
                deviceIdentity.DeviceCode == 400 ||
                deviceIdentity.DeviceCode == 500 ||
                deviceIdentity.DeviceCode == 600)
            {
                item.Name = string.Empty;
            }
            else if (deviceIdentity.DeviceCode == VAFFConstants.XTE3KLegacyDeviceSoftwareVersionID || deviceIdentity.DeviceCode == VAFFConstants.ICON3KLegacyDeviceSoftwareVersionID)
            {
                item = new Item("VA_ICON_XTE_Tag");
            }

            return item;
        }

        /// <summary>
        /// Looks up the registry by the exact device code first. On a miss, codes 200 to 699 use
        /// their hundreds family entry, and DeviceCode on the identity is rewritten even if that
        /// entry is also missing. In the 300 range, 361 and above become 361, 352 and 354 stay, and
        /// the rest become 300, but the lookup always uses "300". For example, 245 uses "200" and
        /// becomes 200, while 370 uses "300" and becomes 361. Other codes with no entry return
        /// null.
        /// </summary>
        private DeviceInformationDefinition GetDeviceInformation(DeviceIdentity deviceIdentity)
        {
            DeviceInformationDefinition deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation(deviceIdentity.DeviceCode.ToString());

            if (deviceInfo == null)
            {
                if (deviceIdentity.DeviceCode >= 200 && deviceIdentity.DeviceCode <= 299)
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("200");
                    deviceIdentity.DeviceCode = 200;
                }
                else if (deviceIdentity.DeviceCode >= 300 && deviceIdentity.DeviceCode <= 399)
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("300");

                    if (deviceIdentity.DeviceCode >= 361)
                        deviceIdentity.DeviceCode = 361;
                    else if (deviceIdentity.DeviceCode == 354)
                        deviceIdentity.DeviceCode = 354;
                    else if (deviceIdentity.DeviceCode == 352)
                        deviceIdentity.DeviceCode = 352;
                    else
                        deviceIdentity.DeviceCode = 300;
                }
                else if (deviceIdentity.DeviceCode >= 400 && deviceIdentity.DeviceCode <= 499)
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("400");
                    deviceIdentity.DeviceCode = 400;
                }
                else if (deviceIdentity.DeviceCode >= 500 && deviceIdentity.DeviceCode <= 599)
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("500");
                    deviceIdentity.DeviceCode = 500;
                }
                else if (deviceIdentity.DeviceCode >= 600 && deviceIdentity.DeviceCode <= 699)
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("600");
                    deviceIdentity.DeviceCode = 600;
                }
            }

            return deviceInfo;
        }

        /// <summary>
        /// Removes Devices found for the given port.
        /// </summary>
        /// <param name="port"></param>
        public override void RemoveDevices(string port)
        {
            // Walks DeviceList backwards so that removing an entry does not shift the indexes
            // still to be visited. Every entry whose Port equals the given port is dropped,
            // whatever its connection type.
            if (DeviceList == null || DeviceList.Count <= 0)
            {
                return;
            }

            for (int i = DeviceList.Count - 1; i >= 0; i--)
            {
                DeviceIdentity deviceIdentity = DeviceList[i];
                if (deviceIdentity != null && deviceIdentity.Port.Equals(port))
                {
                    DeviceList.Remove(deviceIdentity);
                }
            }
        }


        public override void ReleaseInstance()
        {
        }

        #endregion IDeviceFinder Members

        /// <summary>
        /// For each segment of the cached host, a node address accepted by Cfg770.IsVisitorAddress
        /// is moved to 252, and power is switched on if the segment does not report it. An
        /// exception on one segment is logged, and the loop goes on with the next segment.
        /// </summary>
        private void SetPowerSegment()
        {
            if (_Host != null && _Host.Children != null && _Host.Children.Count > 0)
            {
                for (int i = 0; i < _Host.Children.Count(); i++)
                {
                    try
                    {
                        Segment segment = _Host.Children[i] as Segment;

                        if (segment == null)
                        {
                            continue;
                        }

                        if (Cfg770.IsVisitorAddress(segment.GetNodeAddress()))
                        {
                            segment.SetNodeAddress(252);
                        }

                        if (!segment.IsPowerSegment())
                        {
                            segment.SetPowerSegment(true);
                            Log.Debug("Power is enabled for segment of id " + segment.DeviceId);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorException("VA770FFDeviceFinder:: SetPowerSegment(): Exception occured while SetPowerSegment function called ", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Raises network traffic debug event
        /// </summary>
        /// <param name="connectionProperties"></param>
        /// <param name="bufferData"></param>
        private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, SOLRELIO.DataAccess.IOBuffer bufferData)
        {
            // Channel traffic is passed on to subscribers of OnTrafficUpdatedBackEvent; with no
            // subscribers it is dropped.
            if (OnTrafficUpdatedBackEvent != null)
            {
                OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
            }
        }

        /// <summary>
        /// Delegate for network traffic updates
        /// </summary>
        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;
    }
}
