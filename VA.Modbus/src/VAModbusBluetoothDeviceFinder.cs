/*
 * Finds one VA Modbus device over a Bluetooth connection and adds its identity to the device list.
 * Initialize reads the destination name, the hex address and the actuator's Modbus address from
 * the connection properties. Find then builds and initializes the data source named by the channel
 * definition, stores it in _DataSource, subscribes to its traffic and calls PollDevice. PollDevice
 * reads the software version register at the actuator address, maps the value to a registered
 * device definition through GetDeviceInformation, picks a tag register through GetTagItem and
 * disconnects. Stop sets the flag that Find checks after initializing the data source, and clears
 * the destination fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Modbus;
using SOLRELIO.Network;
using SOLRELIO.Util;
using InTheHand.Net;
using System.Diagnostics;
using SOLRELIO.DataAccess;

namespace PRINENOR.Modbus
{
    /// <summary>
    /// PollDevice reads _BTActuatorAddress, which only Initialize sets, so Initialize has to run
    /// before Find.
    /// </summary>
    public class VAModbusBluetoothDeviceFinder : ModbusBluetoothDeviceFinder
    {

        /// <summary>
        /// Created in Initialize and replaced with an empty list by Stop. Dispose clears it and
        /// sets it to null.
        /// </summary>
        List<string> _DeviceAddressList;
        /// <summary>
        /// Holds the Modbus slave address as text. PollDevice converts it with Convert.ToInt32 and
        /// uses it as the data source address for every read. It stays empty if Initialize fails
        /// before setting it.
        /// </summary>
        string _BTActuatorAddress = string.Empty;
        /// <summary>
        /// Raised by ChannelTrafficUpdatedEvent with the same arguments the channel passes.
        /// </summary>
        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;

        public VAModbusBluetoothDeviceFinder()
        { }

        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
            // The list is created before the try, so it exists even if a property lookup or parse
            // below throws.
            _DeviceAddressList = new List<string>();
            try
            {
                _Name = base.ConnectionProperties["BT_DEST_DEVICE_NAME"];
                // The address property is parsed as hexadecimal with no prefix, so a value with
                // "0x" or separators throws and is caught below. For example, "1A" gives 26.
                _Address = new BluetoothAddress(long.Parse(base.ConnectionProperties["BT_DEST_DEVICE_ADDRESS"], NumberStyles.HexNumber));
                _BTActuatorAddress = base.ConnectionProperties["BT_ACTUATOR_ADDRESS"];
            }
            catch (Exception ex)
            {
                // Failures are only logged. Fields assigned before the failing line keep their new
                // values, later ones keep their old values, and the caller is not told.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured while Initializing connectionProperties", ex);
            }
        }
        private string GetDeviceTag(ModbusDeviceIdentity deviceIdentity)
        {
            // Builds the fallback tag from the model, an underscore and the identity's
            // BT_DEST_DEVICE_NAME entry. For example, model "MPA" and name "N1" give "MPA_N1".
            return string.Format("{0}{1}{2}", deviceIdentity.DeviceModel, "_", deviceIdentity["BT_DEST_DEVICE_NAME"]);
        }

        private Item GetTagItem(ModbusDeviceIdentity deviceIdentity)
        {
            Item tagItem = null;
            // Picks the register item that holds the device's tag, based on the model name that
            // PollDevice set from GetDeviceInformation. Models not listed here, including
            // "Unknown", use VA_Tag.
            if (deviceIdentity.DeviceModel == "M2CP" || deviceIdentity.DeviceModel == "HQDCM33" || deviceIdentity.DeviceModel == "HQDCM32" || deviceIdentity.DeviceModel == "MPA")
            {
                tagItem = new Item("VA_M2CPTag");
            }
            else if (deviceIdentity.DeviceModel == "XTE3000" || deviceIdentity.DeviceModel == "ICON3000")
            {
                tagItem = new Item("VA_XTEModbusTag");
            }
            else
            {
                tagItem = new Item("VA_Tag");
            }

            // Tests DeviceTypeCode, the raw value read from the device, not the DeviceCode that
            // GetDeviceInformation may have rewritten. So only an exact 200 clears the name: 250
            // is looked up as 200 yet keeps its tag item. An empty name makes PollDevice skip the
            // tag read and use GetDeviceTag.
            if (deviceIdentity.DeviceTypeCode == 200)
            {
                tagItem.Name = string.Empty;
            }


            return tagItem;
        }

        private DeviceInformationDefinition GetDeviceInformation(ModbusDeviceIdentity deviceIdentity)
        {

            // Looks up the exact code first. The fallback below runs only when that lookup fails,
            // and it rewrites DeviceCode on the passed identity as a side effect, which PollDevice
            // keeps.
            var deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation(deviceIdentity.DeviceCode.ToString());
            if (deviceInfo == null)
            {
                // Each hundred from 200 to 699 falls back to the definition of its base code. A
                // code outside those ranges with no exact entry returns null, and PollDevice then
                // marks the device Unknown.
                if ((deviceIdentity.DeviceCode >= 200) && (deviceIdentity.DeviceCode <= 299))
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("200");
                    deviceIdentity.DeviceCode = 200;
                }
                else if ((deviceIdentity.DeviceCode >= 300) && (deviceIdentity.DeviceCode <= 399))
                {
                    // Every code in the 300 range uses the "300" definition, but DeviceCode is set
                    // differently: 361 and above become 361, 352 and 354 stay as they are, and the
                    // rest become 300. For example, 375 gives 361 and 310 gives 300.
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("300");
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
                        deviceIdentity.DeviceCode = 352 ;
                    }
                    else
                    {
                        deviceIdentity.DeviceCode = 300;
                    }
                }

                else if ((deviceIdentity.DeviceCode >= 400) && (deviceIdentity.DeviceCode <= 499))
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("400");
                    deviceIdentity.DeviceCode = 400;
                }

                else if ((deviceIdentity.DeviceCode >= 500) && (deviceIdentity.DeviceCode <= 599))
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("500");
                    deviceIdentity.DeviceCode = 500;
                    
                }
                else if ((deviceIdentity.DeviceCode >= 600) && (deviceIdentity.DeviceCode <= 699))
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("600");
                    deviceIdentity.DeviceCode = 600;
                }
            }

        

            return deviceInfo;
        }


        public override void Find()
        {
            try
            {
                // Marks the search as running, drops errors from an earlier search and clears a
                // stop left by an earlier Stop call.
                IsInProgres = true;
                ErrorCollection.Clear();
                _IsStop = false;


                if (ConnectionProperties == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Connection properties information not found.");
                    return;
                }


                DiagnosticInfo errorDiagnosticInfo = null;

                // The CONNECTIONTYPE property selects the channel definition, which supplies the
                // data source type and its configuration path.
                string connectionType = ConnectionProperties["CONNECTIONTYPE"];
                ChannelDefinition channelConfiguration = DeviceRegistry.Configuration.GetChannelDefinition(connectionType);

                if (channelConfiguration == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                    IsInProgres = false;
                    return;
                }

                // Creates the data source type named in the channel definition. A missing channel
                // definition or a type that does not cast is logged and ends the search.
                var modbusDataSource = Activator.CreateInstance(TypeLoader.LoadType(channelConfiguration.DeviceFinderDataSourceType)) as IModbusDataSource;
                if (modbusDataSource == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to Initialize ModbusDataSource");
                    IsInProgres = false;
                    return;
                }

                modbusDataSource.ConfigurationPath = channelConfiguration.DeviceFinderDataSourceConfigurationPath;
                modbusDataSource.ConnectionProperties = ConnectionProperties;
                // The data source gets its own identity from the same properties. PollDevice
                // builds a separate one for the device it reports.
                modbusDataSource.Identity = new ModbusDeviceIdentity(ConnectionProperties);

                errorDiagnosticInfo = modbusDataSource.Initialize();
                // Polling needs a non-null good result and no Stop since the search began.
                // _DataSource is set before PollDevice because PollDevice reads and disconnects
                // through it.
                if (errorDiagnosticInfo != null && StatusCode.IsGood(errorDiagnosticInfo.StatusCode) && !_IsStop)
                {
                    _DataSource = modbusDataSource;

                    // Forwards the channel's traffic events to this finder's subscribers through
                    // ChannelTrafficUpdatedEvent.
                    modbusDataSource.Channel.OnTrafficUpdatedEvent += new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);
                    PollDevice();
                }
                // A null result adds nothing to ErrorCollection and also skips polling, so the
                // search ends with no device and no error.
                if ((errorDiagnosticInfo != null) && StatusCode.IsError(errorDiagnosticInfo.StatusCode))
                {
                    ErrorCollection.Add(errorDiagnosticInfo);
                }
                // Also reset in the catch below when an exception occurs.
                IsInProgres = false;
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Find function not worked. Issue details: " + ex.Message);
                IsInProgres = false;
            }
        }


        private void ChannelTrafficUpdatedEvent(SOLRELIO.Common.NamedProperties connectionProperties, SOLRELIO.DataAccess.IOBuffer bufferData)
        {
            // Checking for subscribers avoids a NullReferenceException when nobody listens.
            if (OnTrafficUpdatedBackEvent != null)
            {
                OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
            }
        }

        public override void Stop()
        {
            // The assignment's value is true, so this one statement sets _IsStop to true and
            // IsInProgres to false.
            IsInProgres = !(_IsStop = true);
            _Name = string.Empty;
            _Address = null;
            _DeviceAddressList = new List<string>();
        }

        protected override void PollDevice()
        {
            try
            {
                // Starts from the connection properties. The fields set below describe the device
                // that answers.
                ModbusDeviceIdentity deviceIdentity = new ModbusDeviceIdentity(ConnectionProperties);

                OperationContext context = new OperationContext();
                // The version read and the tag read share this context, with three retries each.
                context.NumberOfRetry = 3;

                DiagnosticInfo diagInfo = null;

                Item modbusItem = new Item("VA_SoftwareVersionID");
                ItemValueResult swVersionNumberResult = null;
                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "21");
                // Every read below goes to the actuator address from Initialize. An empty or
                // non-numeric value throws here and ends in the catch, which disconnects.
                _DataSource.Address = Convert.ToInt32(_BTActuatorAddress);
                // The read counts as failed if the status is not good, the value is null or the
                // result reports no success. The device is then not added.
                if (!StatusCode.IsGood(_DataSource.Read(context, modbusItem, out swVersionNumberResult, out diagInfo)) || swVersionNumberResult.Value == null || !swVersionNumberResult.IsSuccess())
                {
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "First time reading R(44) failed...");
                }
                else
                {
                    deviceIdentity.Address = _DataSource.Address;
                    // The version value serves as the type code, the software revision and the
                    // device code. GetDeviceInformation may then change only DeviceCode.
                    deviceIdentity.DeviceTypeCode = Convert.ToInt32(swVersionNumberResult.Value);
                    deviceIdentity.SoftwareRevision = deviceIdentity.DeviceTypeCode;
                    deviceIdentity.DeviceCode = deviceIdentity.DeviceTypeCode;
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "22");
                    DeviceInformationDefinition deviceInfo = GetDeviceInformation(deviceIdentity);
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "23");
                    if (deviceInfo != null)
                    {
                        // The definition's name becomes the model that GetTagItem tests.
                        deviceIdentity.DeviceModel = deviceInfo.Name;
                        deviceIdentity.IsSupported = true;
                    }
                    else
                    {
                        deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                        deviceIdentity.IsSupported = false;
                    }
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "24");
                    Item tagItem = GetTagItem(deviceIdentity);
                    ItemValueResult tagValueResult = null;
                    if (!tagItem.Name.Equals(string.Empty))
                    {

                        if (StatusCode.IsGood(_DataSource.Read(context, tagItem, out tagValueResult, out diagInfo)) && tagValueResult != null)
                        {
                            // Null becomes empty, so the test below can call ToString without a
                            // null check.
                            tagValueResult.Value = tagValueResult.Value?.ToString().Trim() ?? string.Empty;
                            if ((tagValueResult.Value).ToString() != string.Empty)
                            {
                                // Control characters 0x01 to 0x1F become underscores, so "AB\x03C"
                                // gives "AB_C". The character 0x00 is outside the range and is
                                // kept.
                                deviceIdentity.DeviceTag = Regex.Replace(tagValueResult.Value.ToString().Trim(), @"[\x01-\x1F]", "_");
                            }
                            else
                            {
                                // An empty tag register, like a failed read below, falls back to
                                // the model and name from GetDeviceTag.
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
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "25");
                    // Hands the finished identity to the base class's list. Only a successful
                    // version read reaches this point.
                    AddBluetoothDeviceToDeviceList(deviceIdentity);
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "26");
                }
                // Disconnects after both a successful poll and a failed first read. After an
                // exception the catch below disconnects.
                _DataSource.Disconnect();
            }
            catch (Exception ex)
            {
                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Poll device not worked. Issue details: " + ex.Message);
                if (_DataSource != null)
                {
                    _DataSource.Disconnect();
                }
            }
        }

        public override void RemoveDevices(string port)
        {
            // Nothing to do on a null or empty list.
            if (DeviceList == null || DeviceList.Count <= 0) return;
            // Walks from the end so that removing an entry does not shift the entries still to
            // visit.
            for (int ii = (DeviceList.Count - 1); ii >= 0; ii--)
            {
                DeviceIdentity deviceIdentity = DeviceList[ii];

                if ((deviceIdentity != null) && deviceIdentity.ContainsKey("IPADDRESS") && deviceIdentity.ContainsKey("PORT"))
                {
                    if (deviceIdentity == null) continue;
                    // Matches when port equals the IPADDRESS entry followed directly by Port with
                    // no separator. For example, "A" and 502 give "A502".
                    if (port.Equals(deviceIdentity["IPADDRESS"] + deviceIdentity.Port)) DeviceList.Remove(deviceIdentity);
                }
            }
        }

        protected override void Dispose(bool isDisposable)
        {
            // Only an explicit dispose releases the address list. The base class is called in both
            // cases.
            if (isDisposable && _DeviceAddressList != null)
            {
                _DeviceAddressList.Clear();
                _DeviceAddressList = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
