/*
 * Scans one IPv4 address, or a range that varies only the last octet, for Modbus TCP devices and
 * records an identity for each one that answers. Find builds the address list with
 * ParseToStringList, opens a data source for each address and calls PollDevice on success.
 * PollDevice probes a software version item, maps the returned code to a registry definition
 * through GetDeviceInformation, optionally reads revision and tag items, and replaces any earlier
 * list entry with the same polling address. _Address, _PollingIPAddress, _Source and
 * _useFC4ForRTSScanning carry state from Find into PollDevice and across addresses. Stop sets
 * _IsStop, which Find checks before each address.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.DataAccess;
using SOLRELIO.Modbus;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace PRINENOR.Modbus
{
    /// <summary>
    /// Represents the Modbus TCP Device Finder.
    /// </summary>
    public class VAModbusTCPDeviceFinder : ModbusTCPDeviceFinder
    {
        #region - Constructor & Destructor -
        public VAModbusTCPDeviceFinder() : base() {  }
        #endregion

        #region - Data Members -
        /// <summary>
        /// Full address currently being polled; it appears only in log messages.
        /// </summary>
        private string _PollingIPAddress = string.Empty;
        /// <summary>
        /// Addresses Find walks through. Initialize and Stop set it to an empty list, Find rebuilds
        /// it from the connection properties, and Dispose clears and nulls it.
        /// </summary>
        private List<string> _DeviceAddressList;
        /// <summary>
        /// Last octet of the current address as a number, so an address ending in .17 gives 17. It
        /// is the key for matching DeviceList entries by PollingAddress and is what
        /// GetCurrentPollAddress reports.
        /// </summary>
        private int _Address;

        //To keep track of the FC used for communication and poll the device accordingly
        private bool _useFC4ForRTSScanning = false;
        
        #endregion

        #region - Events -
        /// <summary>
        /// Raised whenever there is a transaction between the application and a device.
        /// </summary>
        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;
        #endregion

        #region - Implementing IDeviceFinder from DeviceConnectivity -
        /// <summary>
        /// Initializes any configuration, connection properties, communication details
        /// necessary to complete device finding operation.
        /// </summary>
        /// <param name="connectionProperties">
        /// It contains information as key/value pairs to establish communication.
        /// </param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            // The address list is reset here so a Find without a configured address walks an empty
            // list rather than a stale one.
            base.Initialize(connectionProperties);
            _DeviceAddressList = new List<string>();
            try
            {
                // A start address takes precedence, and IPADDRESS is used only when no
                // STARTIPADDRESS is given. If neither key has a value, _IPAddress keeps whatever
                // it held before.
                if (!string.IsNullOrEmpty(ConnectionProperties["IPADDRESS"]) && string.IsNullOrEmpty(ConnectionProperties["STARTIPADDRESS"]))
                {
                    // IPAddress.Parse throws on a malformed string. The catch below logs it and
                    // leaves _Address unchanged.
                    _IPAddress = IPAddress.Parse(ConnectionProperties["IPADDRESS"]);
                }
                else if (!string.IsNullOrEmpty(ConnectionProperties["STARTIPADDRESS"]))
                {
                    _IPAddress = IPAddress.Parse(ConnectionProperties["STARTIPADDRESS"]);
                }
                // Takes the fourth dot-separated part, so a start address ending in .20 gives 20.
                // An address without four dot parts throws here and is logged by the catch.
                _Address = Convert.ToInt16(_IPAddress.ToString().Split('.')[3]);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so Initialize does not throw from these
                // steps and Find still runs with whatever state was reached.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured while Initializing connectionProperties", ex);
            }
        }

        /// <summary>
        /// Gives the device tag which will be shown in the Device Finder UI.
        /// The Tag will be in the form of DeviceModel_IPAddress
        /// </summary>
        /// <param name="deviceIdentity">DeviceIdentity object</param>
        /// <returns>Device Tag</returns>
        private string GetDeviceTag(ModbusDeviceIdentity deviceIdentity)
        {
            // Fallback tag built from model and address joined by an underscore. A model of M2CP
            // gives "M2CP_" followed by the IPADDRESS value stored in the identity.
            return string.Format("{0}{1}{2}", deviceIdentity.DeviceModel, "_", deviceIdentity["IPADDRESS"]);
        }

        /// <summary>
        /// Gives the Tag Item which should be used to connect to the device and fetch the device tag.
        /// This Tag Item is device series specific.
        /// </summary>
        /// <param name="deviceIdentity">DeviceIdentity object</param>
        /// <returns>Returns Device Tag Item</returns>
        private Item GetTagItem(ModbusDeviceIdentity deviceIdentity)
        {
            Item tagItem = null;
            try
            {
                // These four models share the VA_M2CPTag item and every other model uses VA_Tag.
                // The comparison is exact and case-sensitive.
                if (deviceIdentity.DeviceModel == "M2CP" || deviceIdentity.DeviceModel == "HQDCM33" || deviceIdentity.DeviceModel == "HQDCM32" || deviceIdentity.DeviceModel == "MPA")
                {
                    tagItem = new Item("VA_M2CPTag");
                }
                else
                {
                    tagItem = new Item("VA_Tag");
                }
                //The device tag is not polled for device type code 200.
                if (deviceIdentity.DeviceTypeCode == 200)
                {
                    // An empty name is the signal PollDevice checks to skip the tag read. The test
                    // is on DeviceTypeCode, which keeps the raw value read from the device, so
                    // only a raw 200 is skipped, even though GetDeviceInformation rewrites
                    // DeviceCode to 200 for the whole 200–299 range.
                    tagItem.Name = string.Empty;
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }

            return tagItem;
        }

        /// <summary>
        /// Gives the device Information like structure, decorater and framework for the given deviceIdentity.
        /// </summary>
        /// <param name="deviceIdentity">Device ideneity</param>
        /// <returns>DeviceInformationDefinition</returns>
        private DeviceInformationDefinition GetDeviceInformation(ModbusDeviceIdentity deviceIdentity)
        {
            // Exact lookup first, by the decimal string of DeviceCode. The range fallbacks below
            // run only when no definition matches exactly.
            DeviceInformationDefinition deviceInformationDefinition = DeviceRegistry.Configuration.GetDeviceInformation(Convert.ToString(deviceIdentity.DeviceCode));

            if (deviceInformationDefinition == null)
            {
                // With no exact entry, a code from 200 to 299 uses the "200" definition and
                // DeviceCode is rewritten to 200, so 247 becomes 200. The rewrite is visible to
                // the caller, which later tests DeviceCode.
                if (deviceIdentity.DeviceCode >= 200 && deviceIdentity.DeviceCode <= 299)
                {
                    deviceInformationDefinition = DeviceRegistry.Configuration.GetDeviceInformation("200");
                    deviceIdentity.DeviceCode = 200;
                }
                else if (deviceIdentity.DeviceCode >= 300 && deviceIdentity.DeviceCode <= 399)
                {
                    // Every 300–399 code without an exact entry uses the "300" definition, but
                    // DeviceCode is set by sub-range. For example 375 becomes 361, 354 and 352
                    // stay as they are, and 340 becomes 300.
                    deviceInformationDefinition = DeviceRegistry.Configuration.GetDeviceInformation("300");
                    if (deviceIdentity.DeviceCode >= 361)
                    {
                        deviceIdentity.DeviceCode = 361;
                    }
                    else if (deviceIdentity.DeviceCode == 354)
                    {
                        deviceIdentity.DeviceCode = 354;
                    }
                    else if (deviceIdentity.DeviceCode == 352)
                    {
                        deviceIdentity.DeviceCode = 352;
                    }
                    else
                    {
                        deviceIdentity.DeviceCode = 300;
                    }
                }
                else if (deviceIdentity.DeviceCode >= 400 && deviceIdentity.DeviceCode <= 499)
                {
                    // The 400, 500 and 600 ranges follow the same pattern: the base definition is
                    // used and DeviceCode becomes the range base. Codes outside 200–699 are left
                    // unchanged and give null when no exact entry exists.
                    deviceInformationDefinition = DeviceRegistry.Configuration.GetDeviceInformation("400");
                    deviceIdentity.DeviceCode = 400;
                }
                else if (deviceIdentity.DeviceCode >= 500 && deviceIdentity.DeviceCode <= 599)
                {
                    deviceInformationDefinition = DeviceRegistry.Configuration.GetDeviceInformation("500");
                    deviceIdentity.DeviceCode = 500;
                }
                else if (deviceIdentity.DeviceCode >= 600 && deviceIdentity.DeviceCode <= 699)
                {
                    deviceInformationDefinition = DeviceRegistry.Configuration.GetDeviceInformation("600");
                    deviceIdentity.DeviceCode = 600;
                }
            }
            // Null means neither the exact code nor its range base is registered. PollDevice then
            // records the device as unsupported.
            return deviceInformationDefinition;
        }

        /// <summary>
        /// Method to poll the given device
        /// </summary>
        public override void Find()
        {
            // Marks the scan as running and clears errors from any earlier scan.
            IsInProgres = true;
            ErrorCollection.Clear();
            // Clearing the stop flag lets a new scan run after an earlier Stop.
            _IsStop = false;
            try
            {
                if (ConnectionProperties == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Connection properties information not found.");
                    return;
                }
                // A start/end pair takes precedence over a single IPADDRESS. With neither, the
                // list keeps its current contents, which is empty after Initialize or Stop.
                if (!string.IsNullOrEmpty(ConnectionProperties["STARTIPADDRESS"]) && !string.IsNullOrEmpty(ConnectionProperties["ENDIPADDRESS"]))
                {
                    _DeviceAddressList = ParseToStringList(ConnectionProperties["STARTIPADDRESS"], ConnectionProperties["ENDIPADDRESS"]);
                }
                else if (!string.IsNullOrEmpty(ConnectionProperties["IPADDRESS"]))
                {
                    _DeviceAddressList = ParseToStringList(ConnectionProperties["IPADDRESS"], string.Empty);
                }

                DiagnosticInfo diagInfo = null;
                // Stop replaces the field with a new list, but this loop keeps the list it started
                // with, so the _IsStop check is what actually ends the scan early.
                foreach (string deviceAddress in _DeviceAddressList)
                {
                    if (_IsStop)
                        break;
                    // Waits 100 ms before every address, including the first.
                    Thread.Sleep(100);
                    
                    // The current last octet is kept for PollDevice and GetCurrentPollAddress, so
                    // an address ending in .17 gives 17.
                    _Address = Convert.ToInt16(deviceAddress.Split('.')[3]);
                    // IPADDRESS is overwritten with each address so the data source and identity
                    // built below target it. After the scan it holds the last address tried.
                    ConnectionProperties["IPADDRESS"] = _PollingIPAddress = deviceAddress;
                    string connectionKey = ConnectionProperties["CONNECTIONTYPE"];

                    // The channel definition is looked up again for each address. If none is
                    // registered, that address is skipped with an error log and the scan moves on.
                    ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(connectionKey);
                    if (channelDefinition == null)
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                        continue;
                    }
                    // The data source type comes from the channel definition. An instance that is
                    // not an IModbusDataSource makes the cast yield null, and that address is
                    // skipped.
                    IModbusDataSource modbusDataSource = Activator.CreateInstance(TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType)) as IModbusDataSource;
                    if (modbusDataSource == null)
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to Initialize ModbusDataSource");
                        continue;
                    }
                    modbusDataSource.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
                    modbusDataSource.ConnectionProperties = ConnectionProperties;
                    modbusDataSource.Identity = new ModbusDeviceIdentity(ConnectionProperties);
                    // Opens the connection. Only a good status, with no stop requested meanwhile,
                    // leads to polling.
                    diagInfo = modbusDataSource.Initialize();   //Initialize connection
                    if (diagInfo != null && StatusCode.IsGood(diagInfo.StatusCode) && !_IsStop)
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Modbus TCP-IP channel is opened for IP {0} and Port {1}", deviceAddress, _Port));
                        // _Source is the handle PollDevice reads from and disconnects in its
                        // finally block.
                        _Source = modbusDataSource;
                        // Subscribe the traffic updated event from the data source.
                        modbusDataSource.Channel.OnTrafficUpdatedEvent += new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);

                        //Find Device
                        PollDevice();
                    }
                }

                // Only the result for the last address tried is checked. An error there is
                // reported even if earlier addresses succeeded, and an error on an earlier address
                // followed by a success is not reported.
                if (diagInfo != null && StatusCode.IsError(diagInfo.StatusCode))
                {
                    if (!string.IsNullOrEmpty(ConnectionProperties["STARTIPADDRESS"]) && !string.IsNullOrEmpty(ConnectionProperties["ENDIPADDRESS"]))
                    {
                        // For a range, the message describes the whole range and port instead of
                        // the single address.
                        diagInfo.AdditionalInfo = "No connection could be made because the target device actively refused for the given address range and the port";
                    }
                    ErrorCollection.Add(diagInfo);
                }

            }
            catch (Exception ex)
            {
                // Any exception here ends the whole scan, and the remaining addresses are not
                // tried.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            IsInProgres = false;
        }

        /// <summary>
        /// Fires when there is a transaction on the channel.
        /// </summary>
        /// <param name="connectionProperties">Connection properties information.</param>
        /// <param name="bufferData">The data stored in the buffer.</param>
        private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer bufferData)
        {
            // When nothing is subscribed, channel traffic is silently dropped.
            if (OnTrafficUpdatedBackEvent != null)
            {
                OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
            }
        }

        /// <summary>
        /// Builds the address list by varying only the last octet; the first three octets come from
        /// the start address and those of the end are ignored. A start ending in .10 and an end
        /// ending in .12 give .10, .11 and .12 on the start's prefix. An empty start gives an empty
        /// list, an empty end gives just the start, and an end octet below the start octet gives an
        /// empty list.
        /// </summary>
        public List<string> ParseToStringList(string startIPAddress, string endIPAddress)
        {
            List<string> _IpAddressList = new List<string>();
            var startHostNumber = 0;
            if (string.IsNullOrEmpty(startIPAddress))
            {
                return _IpAddressList;
            }

            if (!string.IsNullOrEmpty(startIPAddress) && string.IsNullOrEmpty(endIPAddress))
            {
                // A single address is returned as given, without being parsed.
                _IpAddressList.Add(startIPAddress);
                return _IpAddressList;
            }
            else
            {
                // The start octet is parsed only when an end exists. A non-numeric octet throws
                // FormatException to the caller, where Find's catch ends the scan.
                startHostNumber = Convert.ToInt16(startIPAddress.Split('.')[3]);
            }
            var endHostNumber = Convert.ToInt16(endIPAddress.Split('.')[3]);
            string[] addrStart = startIPAddress.Split('.');
            string connectionString = addrStart[0] + "." + addrStart[1] + "." + addrStart[2] + ".";

            // Both ends are inclusive.
            for (int i = startHostNumber; i <= endHostNumber; i++)
            {
                _IpAddressList.Add(connectionString + i.ToString());
            }
            return _IpAddressList;
        }

        /// <summary>
        /// Returns the value of the current modbus port address being polled.
        /// </summary>
        /// <returns>Current modbus port address</returns>
        public override int GetCurrentPollAddress()
        {
            // Last octet of the address being polled, or 0 after Stop.
            return this._Address;
        }

        /// <summary>
        /// Stops device finding operation.
        /// </summary>
        public override void Stop()
        {
            // One assignment sets _IsStop to true and IsInProgres to false.
            IsInProgres = !(_IsStop = true);
            _Address = 0;
            // Replaces the list instead of clearing it. A running Find keeps iterating its own
            // reference until it sees _IsStop.
            _DeviceAddressList = new List<string>();
        }

        /// <summary>
        /// 1.Read the software version register to verify the existence of device on this address.
        /// If the 'SoftwareRevision' has got a value then there is a modbus device already available at this address.
        /// 2.Generate DeviceIdentity to know the device user tag and it's identity.           
        /// </summary>
        protected override void PollDevice()
        {
            try
            {
                // The polling address is the last octet as a string. It is stored before the
                // identity is built from ConnectionProperties on the next line.
                ConnectionProperties["POLLINGADDRESS"] = _Address.ToString();
                ModbusDeviceIdentity deviceIdentity = new ModbusDeviceIdentity(ConnectionProperties);
                OperationContext operCtx = new OperationContext();
                // Each read below, including the revision and tag reads, uses up to three retries.
                operCtx.NumberOfRetry = 3;
                DiagnosticInfo diagInfo = null;

                //To get the Modbus communication with the device by sending FC4 instead of FC3
                Item item = new Item("VA_SoftwareVersionID");
                if (_useFC4ForRTSScanning == true)
                {
                    // The starting probe item follows the flag left by the previous address.
                    item = new Item("VA_SoftwareVersionIDFC4");
                }
                
                ItemValueResult itemValueResult = null;
                // Every probe is sent to unit address 254, and on success this value is copied
                // into the identity.
                _Source.Address = 254;
                StatusCode statusCode = _Source.Read(operCtx, item, out itemValueResult, out diagInfo);
                // If the device does not answer the current function code, the other one is tried
                // once before the address is treated as empty.
                if (!StatusCode.IsGood(statusCode) || itemValueResult == null || itemValueResult.Value == null || !itemValueResult.IsSuccess())
                {
                    // Tries the other item once. The flag is switched only when this alternate
                    // read succeeds, so the next address starts with the item that worked.
                    Item alternateItem = new Item(_useFC4ForRTSScanning ? "VA_SoftwareVersionID" : "VA_SoftwareVersionIDFC4");
                    statusCode = _Source.Read(operCtx, alternateItem, out itemValueResult, out diagInfo);
                    if (StatusCode.IsGood(statusCode) && itemValueResult != null && itemValueResult.Value != null && itemValueResult.IsSuccess())
                    {
                        _useFC4ForRTSScanning = !_useFC4ForRTSScanning;
                    }
                }
                // Reaching this branch means both probe items failed, so no device is taken to be
                // present at this address.
                if (!StatusCode.IsGood(statusCode) || itemValueResult == null || itemValueResult.Value == null || !itemValueResult.IsSuccess())
                {
                    //In MODBUS overlaping address issue Micom P30 version is read first instead of MC16 version
                    //To avoid the above issue from DeviceFinder, removing the previously identified MC16 device (if any) from DeviceList.

                    if (DeviceList != null && (DeviceList.Where(D => D.PollingAddress == _Address).FirstOrDefault() != null))
                    {
                        // A stale entry with the same polling address is dropped so an earlier
                        // scan's result does not survive an empty answer. Only the first match is
                        // removed.
                        DeviceList.Remove(DeviceList.Where(D => D.PollingAddress == _Address).FirstOrDefault());
                    }
                    Log.Info("deviceIdentity.IsSupported = false");
                    
                    //To keep track of the FC used for communication and poll the device accordingly
                    if (_useFC4ForRTSScanning != true)
                    {
                        // Inverts the flag even though both items have just failed, so the next
                        // address is probed first with the other item.
                        Log.Info("useFC4ForRTSScanning == false");
                        _useFC4ForRTSScanning = true;
                    }
                    else
                    {
                        Log.Info("useFC4ForRTSScanning == true");
                        _useFC4ForRTSScanning = false;
                    }

                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Device not found at the address " + _PollingIPAddress);
                }
                else
                {
                    // The probe value becomes the type code, software revision and device code
                    // alike. Only DeviceCode may later be rewritten by GetDeviceInformation.
                    deviceIdentity.Address = _Source.Address;
                    // A non-numeric value throws here. The catch logs it and the device is not
                    // added.
                    deviceIdentity.DeviceTypeCode = Convert.ToInt32(itemValueResult.Value);
                    deviceIdentity.SoftwareRevision = deviceIdentity.DeviceTypeCode;
                    deviceIdentity.DeviceCode = deviceIdentity.DeviceTypeCode;

                    //Find Device Model details by using Device Code / DeviceTypeCode
                    DeviceInformationDefinition deviceInformationDefinition = GetDeviceInformation(deviceIdentity);

                    if (deviceInformationDefinition != null)
                    {
                        int DeviceCode = deviceIdentity.DeviceCode;
                        Log.Info(DeviceCode.ToString());
                        Log.Info(deviceInformationDefinition.Name);
                        // The model name comes from the registry definition, which may be a
                        // range-base definition rather than an exact match.
                        deviceIdentity.DeviceModel = deviceInformationDefinition.Name;
                        deviceIdentity.IsSupported = true;
                    }
                    else
                    {
                        // Unregistered devices are still added to the list. The "Unknown" tag
                        // survives only when DeviceCode is 0, because any other code goes on to
                        // the tag read below, which overwrites it.
                        deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                        deviceIdentity.IsSupported = false;
                        Log.Info("deviceIdentity.IsSupported = false");
                        //To keep track of the FC used for communication and poll the device accordingly
                        if (_useFC4ForRTSScanning != true)
                        {
                            // Same flag inversion as for an empty address, applied when a device
                            // answers with an unregistered code.
                            Log.Info("useFC4ForRTSScanning == false");
                            _useFC4ForRTSScanning = true;
                        }
                        else
                        {
                            Log.Info("useFC4ForRTSScanning == true");
                            _useFC4ForRTSScanning = false;
                        }

                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Device found at the address {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", _PollingIPAddress));
                    }

                    // The extra revision read happens only for code 32771. GetDeviceInformation
                    // never rewrites codes outside 200–699, so this is the raw value read from the
                    // device.
                    if (deviceIdentity.DeviceCode == 32771)
                    {
                        ItemCollection itemCollection = new ItemCollection();
                        itemCollection.Add(new Item("VA_LDMRevision1"));
                        itemCollection.Add(new Item("VA_LDMRevision2"));
                        itemCollection.Add(new Item("VA_LDMRevision3"));
                        ItemValueResult[] itemValueResults = null;
                        DiagnosticInfo[] diagInfos = null;
                        // Reading version information.
                        operCtx.NumberOfRetry = 3;
                        statusCode = _Source.Read(operCtx, itemCollection, out itemValueResults, out diagInfos);
                        // A stop requested during the read returns before the device is added. The
                        // finally block still disconnects.
                        if (_IsStop)
                        {
                            IsInProgres = false;
                            Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Polling is stopped for port {0}", ConnectionProperties["PORT"]));
                            return;
                        }
                        // If the revision read fails, ParameterSetVersion is left unset.
                        if (StatusCode.IsGood(statusCode))
                        {
                            string ParameterVersion = string.Empty;
                            foreach (ItemValue itemValue in itemValueResults)
                            {
                                if (itemValue != null && itemValue.Value != null)
                                {
                                    // Non-null values are joined with a dot after each, so values
                                    // 1, 2 and 3 give "1.2.3." before trimming.
                                    ParameterVersion += (itemValue.Value)?.ToString() + ".";
                                }
                            }
                            if (!string.IsNullOrEmpty(ParameterVersion))
                            {
                                // Removes only the trailing dot. If every value was null, the
                                // string stays empty.
                                ParameterVersion = ParameterVersion.Remove(ParameterVersion.LastIndexOf('.'), 1);
                            }
                            deviceIdentity.ParameterSetVersion = ParameterVersion;
                        }
                    }

                    // A DeviceCode of 0 skips the tag step entirely, leaving DeviceTag as already
                    // set.
                    if (deviceIdentity.DeviceCode != 0)
                    {
                        //Fetch device tag from device
                        Item tagItem = GetTagItem(deviceIdentity);
                        ItemValueResult tagItemValueResult = null;
                        // An empty item name, set for raw type code 200, means no tag read is
                        // attempted and the fallback tag is used.
                        if (!tagItem.Name.Equals(string.Empty)) //If name is empty, don't connect
                        {
                            statusCode = _Source.Read(operCtx, tagItem, out tagItemValueResult, out diagInfo);

                            if (StatusCode.IsGood(statusCode) && tagItemValueResult != null)
                            {
                                // A null value becomes an empty string, so the checks below do not
                                // need a null case.
                                tagItemValueResult.Value = tagItemValueResult.Value?.ToString().Trim() ?? string.Empty;
                                if (tagItemValueResult.Value.ToString() != string.Empty)
                                {
                                    // Control characters from 0x01 to 0x1F left after trimming are
                                    // replaced with underscores. A tag with an embedded tab, such
                                    // as "P1\tX", becomes "P1_X".
                                    deviceIdentity.DeviceTag = System.Text.RegularExpressions.Regex.Replace(tagItemValueResult.Value.ToString().Trim(), "[\x01-\x1F]", "_");
                                }
                                else
                                {
                                    // Blank tags, failed reads and skipped reads all fall back to
                                    // the model_address form from GetDeviceTag.
                                    deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                                }
                            }
                            else
                            {
                                deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                            }
                        }
                        else
                        {
                            deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                        }
                    }

                    // Any earlier entry for the same last octet is replaced, so rescanning an
                    // address leaves a single entry for it.
                    if (DeviceList != null && DeviceList.Where(D => D.PollingAddress == _Address).FirstOrDefault() != null)
                    {
                        DeviceList.Remove(DeviceList.Where(D => D.PollingAddress == _Address).FirstOrDefault());
                    }
                    AddDeviceList(deviceIdentity);
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Device found at the IP address {0} and Device Model is {1}", _PollingIPAddress, deviceIdentity.DeviceModel));
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in polling is logged and the device is not added, but the
                // scan continues with the next address.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            finally
            {
                // Disconnect device connection after fetching the device information.
                _Source.Disconnect();
            }
        }

        /// <summary>
        /// Removes the device list for the given port name.
        /// </summary>
        /// <param name="port">Port name</param>
        public override void RemoveDevices(string port)
        {
            // Nothing to remove when the list is null or empty.
            if (DeviceList == null || DeviceList.Count <= 0)
                return;

            // Walks backwards so removing an entry does not shift entries still to be visited.
            for (int i = DeviceList.Count - 1; i >= 0; i--)
            {
                DeviceIdentity deviceIdentity = DeviceList[i];
                // The key is IPADDRESS and TCPPORT concatenated with no separator, so address
                // a.b.c.5 on port 502 matches "a.b.c.5502". A null port throws once a non-null
                // entry is reached.
                if (deviceIdentity != null && port.Equals(deviceIdentity["IPADDRESS"] + deviceIdentity["TCPPORT"]))
                    DeviceList.Remove(deviceIdentity);
            }
        }
        #endregion

        #region - Overriding DisposableObject -
        /// <summary>
        /// Implements actual cleanup actions of the inheriting class.
        /// This method is called by both the <see cref="Dispose()"/> 
        /// method and the destructor.
		/// When disposing==true, all managed resources should be disposed. 
		/// When disposing==false, only unmanaged resources should be released.
        /// </summary>
        /// <param name="isDisposable">
        /// True if managed resources need to be disposed.
        /// </param>
        protected override void Dispose(bool isDisposable)
        {
            // The address list is released only on a managed dispose. The base cleanup runs in
            // both cases.
            if (isDisposable && _DeviceAddressList != null)
            {
                _DeviceAddressList.Clear();
                _DeviceAddressList = null;
            }
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
