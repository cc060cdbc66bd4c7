/*
 * Finds a device over a Bluetooth link. Initialize reads the target name and hexadecimal address
 * from the connection properties. Find creates a data source by reflection from the channel
 * definition named by CONNECTIONTYPE and initializes it; if that succeeds and no stop was
 * requested, it publishes the source as _DataSource and calls PollDevice. PollDevice checks the
 * major protocol version, starts encryption, sets the user level, reads the register map through
 * ACPMemoryClone and passes the identified device to AddBluetoothDeviceToDeviceList. Find then
 * keeps or releases the source based on the returned diagnostic. Stop sets a flag that Find checks
 * once, right after initialization.
 */
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.RTSACP;
using SOLRELIO.Util;
using InTheHand.Net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace PRINENOR.RTSACP
{
    public class VARTSACPBluetoothDeviceFinder : RTSACPBluetoothDeviceFinder
    {
        /// <summary>
        /// Created empty by Initialize, replaced with a new empty list by Stop, and cleared and set
        /// to null by Dispose(true).
        /// </summary>
        List<string> _DeviceAddressList;
        /// <summary>
        /// Raised by ChannelTrafficUpdatedEvent with the connection properties and buffer of each
        /// traffic update from the published source's channel.
        /// </summary>
        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;
        public override void Initialize(NamedProperties connectionProperties)
        {
            // The base initialization runs before the two keys are read back through
            // base.ConnectionProperties.
            base.Initialize(connectionProperties);
            _DeviceAddressList = new List<string>();
            try
            {
                // An exception from the name lookup also skips the address parse, since both sit
                // in one try block.
                _Name = base.ConnectionProperties["BT_DEST_DEVICE_NAME"];
                // The address property is parsed as hexadecimal. A parse failure is only logged,
                // leaving _Address unset.
                _Address = new BluetoothAddress(long.Parse(base.ConnectionProperties["BT_DEST_DEVICE_ADDRESS"], NumberStyles.HexNumber));
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception captured while Initializing connectionProperties", ex);
            }
        }

        private string GetDeviceTag(RTSACPDeviceIdentity deviceIdentity)
        {
            // Joins model and name with an underscore. Example: model "M" and name "N" give "M_N".
            return $"{deviceIdentity.DeviceModel}{"_"}{deviceIdentity["BT_DEST_DEVICE_NAME"]}";
        }

        private Item GetTagItem(RTSACPDeviceIdentity deviceIdentity)
        {
            // The identity argument is not consulted; each call returns a new item named
            // VA_RTSACPTag.
            return new Item("VA_RTSACPTag");
        }

        private DeviceInformationDefinition GetDeviceInformation(RTSACPDeviceIdentity deviceIdentity)
        {
            // DeviceCode is converted with ToString, so the code 32778 set in PollDevice is looked
            // up as "32778".
            DeviceInformationDefinition deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation(deviceIdentity.DeviceCode.ToString());
            // The fallback lookup with "0" repeats the first lookup whenever DeviceCode is already
            // 0, so a null result stays null.
            if (deviceInformation == null && deviceIdentity.DeviceCode == 0)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("0");
                deviceIdentity.DeviceCode = 0;
            }

            return deviceInformation;
        }

        public override void Find()
        {
            IRTSACPDataSource source = null;
            try
            {
                // Resets the progress flag, earlier errors and the stop flag at the start of each
                // call. Each early return below clears IsInProgres again.
                IsInProgres = true;
                this.ErrorCollection.Clear();
                _IsStop = false;

                if (ConnectionProperties == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Connection properties information not found.");
                    IsInProgres = false;
                    return;
                }
                DiagnosticInfo diagnosticInfo = null;

                // The CONNECTIONTYPE value selects the channel definition, which supplies both the
                // data source type and its configuration path.
                string connectionType = ConnectionProperties["CONNECTIONTYPE"];
                ChannelDefinition channelDefinition = null;
                channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(connectionType);
                if (channelDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                    IsInProgres = false;
                    return;
                }

                // The data source type comes from the channel definition and is created by
                // reflection. Anything that does not implement IRTSACPDataSource is rejected here.
                source = Activator.CreateInstance(TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType)) as IRTSACPDataSource;
                if (source == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, string.Format("Failed to Initialize RTSACPDataSource"));
                    IsInProgres = false;
                    return;
                }

                // The new source gets the finder's configuration path and shares this finder's
                // connection properties. It is marked as called from device finding, and its
                // identity is built from the same properties.
                source.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
                source.ConnectionProperties = base.ConnectionProperties;
                source.Identity = new RTSACPDeviceIdentity(base.ConnectionProperties);
                source.CallingSourceName = CallingSource.DeviceFind;

                // A null diagnostic skips polling and leaves diagnosticInfo null, so the source is
                // released below without an error being added.
                diagnosticInfo = source.Initialize();
                if (diagnosticInfo != null)
                {
                    // A Stop() that arrives during Initialize skips polling, and the source,
                    // not published, is released below.
                    if (StatusCode.IsGood(diagnosticInfo.StatusCode) && _IsStop == false)
                    {
                        // _DataSource has to be set before PollDevice, because every device
                        // exchange in PollDevice goes through _DataSource.
                        _DataSource = source;
                        // Channel traffic is passed on to OnTrafficUpdatedBackEvent by
                        // ChannelTrafficUpdatedEvent.
                        source.Channel.OnTrafficUpdatedEvent += new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);
                        diagnosticInfo = PollDevice();
                    }
                }



                // Only a failing diagnostic adds an error and disposes the source; a source that
                // was not published is disconnected as well. A null diagnostic from a failed
                // protocol read leaves no error recorded.
                bool failed = diagnosticInfo != null && !StatusCode.IsGood(diagnosticInfo.StatusCode);
                if (failed || source != _DataSource)
                {
                    if (failed) this.ErrorCollection.Add(diagnosticInfo);
                    if (source != null)
                    {
                        // On failure the published reference is cleared before the source is
                        // disconnected and disposed, so the finder does not keep a source that
                        // this call disposes.
                        if (_DataSource == source) _DataSource = null;
                        source.Disconnect();
                        // An unpublished source whose diagnostic is good or null, for example
                        // after a Stop() during Initialize, is disconnected but not disposed.
                        if (failed) source.Dispose();
                        source = null;
                    }
                }
                IsInProgres = false;
            }
            catch (Exception ex)
            {
                // Exceptions are logged as errors, the created source is released and
                // IsInProgres is cleared on this path.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Find function not worked.", ex);
                if (source != null)
                {
                    source.Disconnect();
                    source.Dispose();
                    source = null;
                }
                IsInProgres = false;
            }
        }

        private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer bufferData)
        {
            // Does nothing when no handler is attached.
            if (OnTrafficUpdatedBackEvent != null)
                OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
        }

        /// <summary>
        /// Sets _IsStop to true and IsInProgres to false, so a stopped finder no longer reports
        /// itself in progress.
        /// </summary>
        public override void Stop()
        {
            IsInProgres = !(_IsStop = true);
            // Clears the target name and address set by Initialize and starts a new, empty address
            // list.
            _Name = string.Empty;
            _Address = null;
            _DeviceAddressList = new List<string>();
        }

        /// <summary>
        /// Returns the diagnostic of the last step reached: the protocol-version read,
        /// StartEncryption, SetCurrentUserLevel, or a register-map or version error created here.
        /// Find decides from this value whether the source is kept.
        /// </summary>
        protected override DiagnosticInfo PollDevice()
        {
            DiagnosticInfo diagnosticInfo = null;

            try
            {
                // Built fresh from the connection properties. Only this local identity is filled
                // in and handed to AddBluetoothDeviceToDeviceList.
                RTSACPDeviceIdentity deviceIdentity = new RTSACPDeviceIdentity(base.ConnectionProperties);
                OperationContext operationContext = new OperationContext();
                // The protocol-version read is the first exchange with the device and is retried
                // up to three times.
                operationContext.NumberOfRetry = 3;
                Item item = new Item("VA_ProtocolVersion");
                ItemValueResult iTemValueResult = null;
                // Each of the three failures only logs. The diagnostic from Read is returned as
                // is, and no further step runs.
                if (!StatusCode.IsGood(_DataSource.Read(operationContext, item, out iTemValueResult, out diagnosticInfo)) || iTemValueResult.Value == null || !iTemValueResult.IsSuccess())
                {
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "First time reading: ProtocolVersion failed...");
                }
                else
                {
                    Version oldProtoVer = new Version("2.0");
                    // Version parsing needs at least a major and a minor part, so a reported value
                    // such as "2" throws and ends in the catch below.
                    Version protoVer = new Version(iTemValueResult.Value.ToString());

                    // Only the major number is compared, so any 2.x device is accepted and other
                    // majors get a not-compatible diagnostic.
                    if (oldProtoVer.Major == protoVer.Major)
                    {
                        // Encryption has to start before the user level is set and the register
                        // map is read. A failure at either step returns that diagnostic without
                        // disconnecting.
                        diagnosticInfo = _DataSource.StartEncryption();
                        if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                        {
                            diagnosticInfo = _DataSource.SetCurrentUserLevel();
                            if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                            {
                                // The address comes from the data source once the link is up,
                                // replacing whatever the identity took from the connection
                                // properties.
                                deviceIdentity.Address = _DataSource.Address;
                                // The type code is fixed rather than read from the device, and
                                // software revision and device code copy it. Device information is
                                // then looked up under this code.
                                deviceIdentity.DeviceTypeCode = 32778;
                                deviceIdentity.SoftwareRevision = deviceIdentity.DeviceTypeCode;
                                deviceIdentity.DeviceCode = deviceIdentity.DeviceTypeCode;


                                ACPMemoryClone acpMemClone = new ACPMemoryClone();
                                if (acpMemClone != null)
                                {
                                    // Only a true result from reading the register map through the
                                    // published source leads to identification. A false result
                                    // yields the register-map diagnostic below.
                                    if (acpMemClone.ReadAndUpdateXML(_DataSource))
                                    {
                                        DeviceInformationDefinition deviceInformation = GetDeviceInformation(deviceIdentity);
                                        if (deviceInformation != null)
                                        {
                                            deviceIdentity.DeviceModel = deviceInformation.Name;
                                            deviceIdentity.IsSupported = true;
                                        }
                                        else
                                        {
                                            deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                                            deviceIdentity.IsSupported = false;
                                        }
                                        Item item2 = GetTagItem(deviceIdentity);

                                        // Overwrites any tag set above, including "Unknown". It
                                        // takes 11 characters from index 9, so a name shorter than
                                        // 20 characters throws and is caught below.
                                        deviceIdentity.DeviceTag = deviceIdentity["BT_DEST_DEVICE_NAME"].Substring(9, 11);

                                        // Unsupported devices are still added, because DeviceModel
                                        // is "Unknown" rather than empty.
                                        if (!string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                                            AddBluetoothDeviceToDeviceList(deviceIdentity);
                                    }
                                    else
                                    {
                                        // Replaces the good user-level diagnostic, so Find records
                                        // an error and disposes the source.
                                        diagnosticInfo = new DiagnosticInfo()
                                        {
                                            StatusCode = StatusCode.DeviceRegisterMapReadingNotWorking,
                                            AdditionalInfo = "res_FailedToReadRegisterMap"
                                        };
                                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, string.Format("Failed To Read Register Map."));
                                    }
                                    // The link is closed whether or not the register map was read.
                                    _DataSource.Disconnect();
                                }
                                else
                                {
                                    deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                                    deviceIdentity.IsSupported = false;
                                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, string.Format("Read modbus memory and save them in the XML file."));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Example: a reported version "3.1" has major 3, not 2, and lands here.
                        // Find then records this diagnostic as an error.
                        diagnosticInfo = new DiagnosticInfo()
                        {
                            StatusCode = StatusCode.DeviceParameterSetVersionNotCompatible,
                            AdditionalInfo = "res_ParameterSetVersionNotCompatible"
                        };
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, string.Format("Parameter Set Version Not Compatible."));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Poll device not worked. Issue details: " + ex.Message);
                // Only a good diagnostic is replaced. An exception after a good step, such as the
                // Substring on a short name, becomes a register-map failure, so Find treats the
                // call as failed. A failing diagnostic is kept, and a null one stays null. The
                // Disconnect after the register-map read is skipped on this path.
                if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    diagnosticInfo = new DiagnosticInfo()
                    {
                        StatusCode = StatusCode.DeviceRegisterMapReadingNotWorking,
                        AdditionalInfo = "res_FailedToReadRegisterMap"
                    };
                }
            }
            return diagnosticInfo;
        }
        public override void RemoveDevices(string port)
        {
            // A null or empty device list returns at once.
            if (DeviceList == null || DeviceList.Count <= 0) return;

            // Runs backwards so that removing an entry does not skip the next one. The key is the
            // IP address joined directly to the port, with no separator.
            for (int i = DeviceList.Count - 1; i >= 0; i--)
            {
                DeviceIdentity item = DeviceList[i];
                if (item != null && item.ContainsKey("IPADDRESS") && item.ContainsKey("PORT"))
                {
                    // Example: IPADDRESS "hostA" and port 502 build the key "hostA502", which must
                    // equal the whole port argument.
                    if (item != null && port.Equals(item["IPADDRESS"] + item.Port))
                        DeviceList.Remove(item);
                }
            }
        }

        protected override void Dispose(bool isDisposable)
        {
            // The address list is cleared only on the disposing path. The base dispose runs in
            // both cases.
            if (isDisposable)
            {
                if (_DeviceAddressList != null)
                {
                    _DeviceAddressList.Clear();
                    _DeviceAddressList = null;
                }
            }

            base.Dispose(isDisposable);
        }
    }

}
