/*
 * Discovers one actuator over a Bluetooth-backed data source and records its identity in the
 * inherited device list. Initialize stores the connection properties and reads the target name and
 * address. Find then builds and initializes a data source from the channel definition named by
 * CONNECTIONTYPE, forwards its traffic, and hands off to PollDevice. PollDevice reads three
 * identity items, turns the type code, actuator name and base board revision into a device code,
 * looks up registry information, derives a tag and adds the identity. Stop sets the inherited
 * _IsStop flag, which Find and PollDevice check before doing work; both also share _DataSource and
 * IsInProgres.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.XTERS232;

namespace PRINENOR.XTERS232
{
    /// <summary>
    /// VAXTENativeBluetoothDeviceFinder finds devices through a native bluetooth connection
    /// </summary>
    public class VAXTENativeBluetoothDeviceFinder : XTENativeBluetoothDeviceFinder
    {


        #region Private attributes

        //To hold device addresses list
        private List<string> _DeviceAddressList;

        #endregion

        #region public event
        /// <summary>
        /// Raised while sending or receiving the data.
        /// </summary>
        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;

        /// <summary>
        /// This function allows the caller to initialize the specific <see cref="IDeviceFinder"/> the connection properties.
        /// </summary>
        public override void Initialize(NamedProperties connectionProperties)
        {
            //Call the parent instance initialization 
            base.Initialize(connectionProperties);

            //Initialize the device address list
            _DeviceAddressList = new List<string>();

            //Set the Name from the connection properties
            try
            {
                // The address text is parsed as hexadecimal, so "0A1B" becomes 2587 before it is
                // wrapped in a BluetoothAddress. If either lookup or the parse throws, the
                // exception is logged and swallowed, and Initialize still returns normally;
                // anything assigned before the failure stays assigned.
                _Name = ConnectionProperties["BT_DEST_DEVICE_NAME"];
                _Address = new BluetoothAddress(long.Parse(ConnectionProperties["BT_DEST_DEVICE_ADDRESS"],NumberStyles.HexNumber));
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                           Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name, "Exception captured while Initializing connectionProperties", exception);

            }

        }
        

        /// <summary>
        /// This function returns the device model followed by "_" and the bluetooth device name, limited to 32 characters.
        /// If the device name alone reaches 32 characters, only its first 32 characters are returned.
        /// </summary>
        /// <param name="deviceIdentity">This contains the device identity.</param>
        private string GetDeviceTag(XTERS232DeviceIdentity deviceIdentity)
        {
            // The tag must fit in 32 characters. A name of 32 or more characters is cut to its
            // first 32, with no model or underscore. Otherwise "_" plus the name is kept whole and
            // the model fills the remaining room. Example: name "Valve7" gives "_Valve7" (7
            // characters), leaving 25 for the model, so model "XYZ" yields "XYZ_Valve7". A
            // 31-character name leaves 0, so the tag is just "_" plus the name.
            string tag = deviceIdentity["BT_DEST_DEVICE_NAME"];
            if (tag.Length >= 32)
            {
                tag = tag.Substring(0, 32);
            }
            else
            {
                tag = "_" + tag;
                // Both the name and the DeviceModel must be non-null here. PollDevice sets
                // DeviceModel before calling this method.
                int devicemodelLength = 32 - tag.Length;
                tag = (deviceIdentity.DeviceModel.Length > devicemodelLength ? deviceIdentity.DeviceModel.Substring(0, devicemodelLength) : deviceIdentity.DeviceModel) + tag;
            }
            return tag;
        }

        /// <summary>
        /// This function returns the device tag information.
        /// </summary>
        /// <param name="deviceIdentity">This contains the device identity.</param>
        private Item GetTagItem(XTERS232DeviceIdentity deviceIdentity)
        {

            // The item name is fixed whatever identity is passed, so in PollDevice the name is
            // never empty and the tag read from the device is always attempted.
            Item deviceTagItem = new Item("VA_XTERS232Tag");
            return deviceTagItem;
        }

        /// <summary>
        /// This function returns the device information from the device registry.
        /// </summary>
        /// <param name="deviceIdentity">This contains the device identity.</param>
        private DeviceInformationDefinition GetDeviceInformation(XTERS232DeviceIdentity deviceIdentity)
        {
            DeviceInformationDefinition deviceInformation = null;

            // Codes in a pair share one registry entry: 36864 and 36866 both look up "36864",
            // 36865 and 36867 look up "36865", 36868 and 36869 look up "36869", and 36870 and
            // 36871 look up "36870". For example, 36867 resolves through "36865".
            if (deviceIdentity.DeviceCode == 36864 || deviceIdentity.DeviceCode == 36866)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36864");
            }
            else if (deviceIdentity.DeviceCode == 36865 || deviceIdentity.DeviceCode == 36867)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36865");
            }
            else if (deviceIdentity.DeviceCode == 36863)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36863");
            }
            else if (deviceIdentity.DeviceCode == 36868 || deviceIdentity.DeviceCode == 36869)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36869");
            }
            else if (deviceIdentity.DeviceCode == 36870 || deviceIdentity.DeviceCode == 36871)
            {
                deviceInformation =
                    DeviceRegistry.Configuration.GetDeviceInformation("36870");
            }
            else
            {
                // Any other code is looked up by its invariant-culture decimal text, so 5 looks up
                // "5". Formatting cannot vary with the machine's locale.
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation(deviceIdentity.DeviceCode.ToString(CultureInfo.InvariantCulture));
            }
            // When code 0 found nothing, the "0" lookup is made a second time; the result may
            // still be null, which the caller treats as an unsupported device.
            if (deviceInformation == null && deviceIdentity.DeviceCode == 0)
            {
                deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("0");
                deviceIdentity.DeviceCode = 0;
            }
            return deviceInformation;
        }

        /// <summary>
        /// This function finds all devices which are connected in particular port.
        /// </summary>
        public override void Find()
        {
            try
            {
                // The errors from any earlier run are cleared, and the stop flag is reset so that
                // a Stop issued during a previous run does not cancel this one. Every return path
                // below, including the catch, sets IsInProgres back to false.
                IsInProgres = true;
                ErrorCollection.Clear();
                _IsStop = false;

                // ConnectionProperties comes from Initialize, so calling Find before Initialize
                // ends here with only a log entry.
                if (ConnectionProperties == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                              MethodBase.GetCurrentMethod().Name, "Connection properties information not found.");

                    IsInProgres = false;
                    return;
                }

                DiagnosticInfo diagnosticInfo = null;

                string protocolName = ConnectionProperties["CONNECTIONTYPE"];
                // CONNECTIONTYPE selects the channel definition. That definition supplies both the
                // data source type name and its configuration path.
                ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(protocolName);

                if (channelDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                              MethodBase.GetCurrentMethod().Name, string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                    IsInProgres = false;
                    return;
                }

                // The type is created through its parameterless constructor. The "as" cast yields
                // null instead of throwing when the type does not implement IXTERS232DataSource,
                // and that null is caught by the check below.
                IXTERS232DataSource dataSource = Activator.CreateInstance(
                TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType)) as IXTERS232DataSource;

                if (dataSource == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                              Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                              MethodBase.GetCurrentMethod().Name, "Failed to Initialize XTERS232DataSource");
                    IsInProgres = false;
                    return;
                }
                // All four properties must be set before Initialize, because Initialize returns
                // the diagnostic that decides whether polling happens.
                dataSource.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
                dataSource.ConnectionProperties = ConnectionProperties;
                dataSource.Identity = new XTERS232DeviceIdentity(ConnectionProperties);
                dataSource.CallingSourceName = CallingSource.DeviceFind;
                diagnosticInfo = dataSource.Initialize();

                // Only a good status with no Stop request keeps the source in _DataSource and
                // polls. The traffic handler is attached before PollDevice so that reads made
                // during polling are forwarded. If Stop arrived while the source was initializing,
                // a good source is disconnected and disposed instead.
                if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode) && !_IsStop)
                {
                    _DataSource = dataSource;
                    dataSource.Channel.OnTrafficUpdatedEvent += ChannelTrafficUpdatedEvent;
                    PollDevice();
                }
                else if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    dataSource.Disconnect();
                    dataSource.Dispose();
                    dataSource = null;
                }
                // An error status is recorded in ErrorCollection for the caller, and a source that
                // is still held is closed and released. If a good source was already disposed
                // above, dataSource is null and this block skips it.
                if (diagnosticInfo != null && StatusCode.IsError(diagnosticInfo.StatusCode))
                {
                    ErrorCollection.Add(diagnosticInfo);
                    if (dataSource != null)
                    {
                        dataSource.Disconnect();
                        dataSource.Dispose();
                        dataSource = null;
                    }
                }
                IsInProgres = false;
            }
            catch (Exception exception)
            {
                // Exceptions are logged at debug level with the message only and are not rethrown.
                // The caller sees only that IsInProgres went false.
                Log.Debug(Thread.CurrentThread.ManagedThreadId,
                          Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                          MethodBase.GetCurrentMethod().Name, "Find function not worked. Issue details: " + exception.Message);
                IsInProgres = false;

            }

        }

        /// <summary>
        /// Triggered while sending or receiving the data
        /// </summary>
        /// <param name="connectionProperties"></param>
        /// <param name="bufferData"></param>
        private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer bufferData)
        {
            // Traffic from the channel is re-raised to this finder's subscribers with the same
            // properties and buffer. With no subscriber it is dropped.
            if (OnTrafficUpdatedBackEvent != null)
            {
                OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
            }
        }

        /// <summary>
        /// This function stops the polling in a single port with respect to the specific protocol.
        /// </summary>
        public override void Stop()
        {
            // One statement sets _IsStop to true and IsInProgres to false, since the assignment
            // yields true and is negated. The name, address and address list are reset, but the
            // data source is not disconnected here; a running Find or PollDevice notices the flag
            // at its next check.
            IsInProgres = !(_IsStop = true);
            _Name = string.Empty;
            _Address = null;
            _DeviceAddressList = new List<string>();
        }

        /// <summary>
        /// This function polls the device.
        /// </summary>
        protected override void PollDevice()
        {
            // The finally block disconnects _DataSource on every path out of this try, including
            // the stop return and any exception, so each poll ends with the connection closed
            // while _DataSource stays assigned.
            try
            {
                if (_IsStop)
                {
                    IsInProgres = false;
                    Log.Info(Thread.CurrentThread.ManagedThreadId,
                             Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                             MethodBase.GetCurrentMethod().Name,
                              string.Format("Polling is stopped for port {0}", ConnectionProperties["PORT"]));
                    return;
                }
                // A fresh identity is built from the connection properties and filled in below
                // only when all three reads succeed.
                XTERS232DeviceIdentity deviceIdentity = new XTERS232DeviceIdentity(ConnectionProperties);
                // Initialize the operation context
                OperationContext context = new OperationContext();
                // The retry count travels in the context and applies to both the batch read and
                // the later tag read.
                context.NumberOfRetry = 3;

                ItemCollection parameters = new ItemCollection();
                // The three items are read in one request. A bad status, a null result collection,
                // or any single failed item logs and skips registration entirely.
                parameters.Add(new Item("VA_SoftwareVersionID"));
                parameters.Add(new Item("VA_LantavoBettisActuatorType"));
                parameters.Add(new Item("VA_BaseBoardRevision"));
                StatusCode returnStatus = ((IDataSource)_DataSource).Read(context, parameters, out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection);
                if (!StatusCode.IsGood(returnStatus) || itemValueResultCollection == null || (itemValueResultCollection != null && itemValueResultCollection.Count(itemValue => (!itemValue.IsSuccess())) > 0))
                {
                    // something wrong
                    Log.Debug(Thread.CurrentThread.ManagedThreadId,
                             Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                             MethodBase.GetCurrentMethod().Name,
                              string.Format("First time reading object 148 failed..."));
                }
                else
                {
                    // Each result is found by exact item name; a missing one is null and fails the
                    // check below.
                    ItemValueResult softwareRevison = itemValueResultCollection.FirstOrDefault(itemValueResult => itemValueResult.Name.Equals("VA_SoftwareVersionID"));
                    ItemValueResult actuator = itemValueResultCollection.FirstOrDefault(itemValueResult => itemValueResult.Name.Equals("VA_LantavoBettisActuatorType"));
                    ItemValueResult parameterSetVersion = itemValueResultCollection.FirstOrDefault(itemValueResult => itemValueResult.Name.Equals("VA_BaseBoardRevision"));

                    int deviceTypeCode = -1;

                    // The software version value must parse as an int, because it becomes the
                    // device type code; for example, "3" gives 3. The base board revision must be
                    // non-empty text.
                    if (softwareRevison == null || actuator == null || parameterSetVersion == null ||
                        (softwareRevison != null && !Int32.TryParse(Convert.ToString(softwareRevison.Value), out deviceTypeCode)) || (parameterSetVersion != null && string.IsNullOrEmpty(Convert.ToString(parameterSetVersion.Value))))
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId,
                             Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                             MethodBase.GetCurrentMethod().Name,
                              string.Format("Failed to read values of initial parameters."));
                    }
                    else
                    {
                        // Version needs at least "major.minor". "9" alone throws, the outer catch
                        // logs it, and the device is not added. "9.50" compares as minor 50, at or
                        // above 9.44, while "9.5" is minor 5 and falls below it.
                        Version vaVersion = new Version(Convert.ToString(parameterSetVersion.Value));
                        string actuatorName = Convert.ToString(actuator.Value);
                        // The type code, software revision and device code all start as the raw
                        // type code. A type code with no case below, such as 5, therefore keeps
                        // that raw value as its device code.
                        deviceIdentity.Address = _DataSource.Address;
                        deviceIdentity.DeviceTypeCode = deviceTypeCode;
                        deviceIdentity.SoftwareRevision = deviceIdentity.DeviceTypeCode;
                        deviceIdentity.DeviceCode = deviceIdentity.DeviceTypeCode;
                        // Example: type 0 with actuator "XTE" gives 36866 at revision "9.44" and
                        // 36864 at "9.43". "IC3" gives 36867 or 36865, and any other name gives
                        // 36863. Name comparisons are ordinal and case-sensitive, so "xte" counts
                        // as another name.
                        switch (deviceTypeCode)
                        {
                            case 0:
                                if (actuatorName.Equals("XTE"))
                                {
                                    if ((vaVersion.CompareTo(new Version("9.44")) >= 0))
                                    {
                                        deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36866;
                                    }
                                    else
                                    {
                                        deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36864;
                                    }
                                }

                                else if (actuatorName.Equals("IC3"))
                                {
                                    if ((vaVersion.CompareTo(new Version("9.44")) >= 0))
                                    {
                                        deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36867;
                                    }
                                    else
                                    {
                                        deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36865;
                                    }
                                }
                                else
                                {
                                    deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36863;
                                }
                                break;
                            // Types 1 and 3 ignore the actuator name and depend only on the
                            // revision threshold.
                            case 1:
                                if ((vaVersion.CompareTo(new Version("9.44")) >= 0))
                                {
                                    deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36871;
                                }
                                else
                                {
                                    deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36870;
                                }
                                break;
                            case 3:
                                if ((vaVersion.CompareTo(new Version("9.44")) >= 0))
                                {
                                    deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36869;
                                }
                                else
                                {
                                    deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36868;
                                }
                                break;
                            // Types 2 and 4 share one branch and separate only "IC3" from every
                            // other actuator name.
                            case 2:
                            case 4:
                                if (actuatorName.Equals("IC3"))
                                {
                                    if ((vaVersion.CompareTo(new Version("9.44")) >= 0))
                                    {
                                        deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36867;
                                    }
                                    else
                                    {
                                        deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36865;
                                    }
                                }
                                else
                                {
                                    deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36863;
                                }
                                break;
                        }

                        // When the registry has an entry, its name becomes the model and the
                        // device is marked supported. Otherwise the model becomes "Unknown" and
                        // the device is unsupported. The "Unknown" tag set here is then replaced
                        // by the tag logic that follows.
                        DeviceInformationDefinition deviceInformation = GetDeviceInformation(deviceIdentity);
                        if (deviceInformation != null)
                        {
                            deviceIdentity.DeviceModel = deviceInformation.Name;
                            deviceIdentity.IsSupported = true;
                        }
                        else
                        {
                            deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = @"Unknown";
                            deviceIdentity.IsSupported = false;
                        }

                        Item deviceTagItem = GetTagItem(deviceIdentity);
                        ItemValueResult deviceTagValue = null;
                        // Update only if valid tag item is provided otherwise assign a default tag (device model + device name) for the device
                        if (!deviceTagItem.Name.Equals(string.Empty))
                        {
                            DiagnosticInfo returnDiagnostic;
                            // The tag value read from the device is trimmed, and each control
                            // character from U+0001 to U+001F becomes "_", so "AB\tC" turns into
                            // "AB_C". An empty value or a failed read falls back to the
                            // model-and-name tag.
                            if (StatusCode.IsGood(_DataSource.Read(context, deviceTagItem, out deviceTagValue, out returnDiagnostic)) && deviceTagValue != null)
                            {
                                deviceTagValue.Value = deviceTagValue.Value.ToString().Trim();
                                if (deviceTagValue.Value.ToString() != string.Empty)
                                { deviceIdentity.DeviceTag = Regex.Replace(deviceTagValue.Value.ToString().Trim(), @"[\u0001-\u001F]", "_"); }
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
                        else
                        {
                            // Assign a default tag (device model + device name) for the device
                            deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                        }


                        // For supported devices, the parameter set version is the same base board
                        // revision text read earlier.
                        if (deviceIdentity.IsSupported)
                        {
                            //read the struct version s01
                            deviceIdentity.ParameterSetVersion = Convert.ToString(parameterSetVersion.Value);
                        }
                        //Add the device to the device list
                        if (StatusCode.IsGood(returnStatus) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                        {
                            AddBluetoothDeviceToDeviceList(deviceIdentity);
                        }
                    }
                }
                
            }
            catch (Exception exception)
            {
                Log.Debug(Thread.CurrentThread.ManagedThreadId,
                          Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                          MethodBase.GetCurrentMethod().Name, "Poll device not worked. Issue details: " + exception.Message);
            }
            finally
            {
                ((IDataSource)_DataSource)?.Disconnect();
            }
        }
        /// <summary>
        /// this function will return the compose string that mirgth for log on
        /// </summary>
        /// <param name="passwordLevel"></param>
        /// <param name="OperaterID"></param>
        private byte[] GetConnectionLogBytes(string passwordLevel, string OperaterID)
        {
            // The buffer has 64 bytes: byte 0 holds the password level, bytes 1 to 24 a fixed
            // comment, bytes 25 to 48 the operator id, and the rest stay zero. A level that is not
            // numeric or is above 255 fails TryParse, which leaves it 0.
            byte[] log = new byte[64];
            byte password;
            byte.TryParse(passwordLevel, out password);
            log[0] = password;
            //24 bytes for comment
            Array.Copy(ConvertStringToByteArray("------ Test Bench ------", 24), 0, log, 1, 24);

            // Only the first 24 bytes are copied, so a longer operator id is cut off while a
            // shorter one arrives padded with spaces.
            Array.Copy(ConvertStringToByteArray(OperaterID, 24), 0, log, 25, 24);

            log[57] = 0;
            return log;
        }
        /// <summary>
        /// This function gets the input string and the fill the defined bytes with space.
        /// </summary>
        private byte[] ConvertStringToByteArray(string stringToConvert, int byteArraySize)
        {
            MemoryStream _memStream = new MemoryStream();
            // ASCIIEncoding turns each non-ASCII character into "?". Short input is padded with
            // spaces (byte 32) up to the requested size, so "AB" at size 5 gives 41 42 20 20 20 in
            // hex. Longer input comes back at its full length, and callers copy only the part they
            // need.
            byte[] bytes = new ASCIIEncoding().GetBytes(Convert.ToString(stringToConvert));
            _memStream.Write(bytes, 0, bytes.Length);

            if (bytes.Length < byteArraySize)
            {
                for (int i = bytes.Length; i < byteArraySize; i++)
                    _memStream.WriteByte(32);
            }

            return _memStream.ToArray();
        }

        /// <summary>
        /// Removes listed devices whose address key matches the given port string. An empty or null
        /// list makes it a no-op.
        /// </summary>
        public override void RemoveDevices(string port)
        {
            if ((DeviceList == null) || (DeviceList.Count <= 0))
            {
                return;
            }

            // Walking the list from the end keeps the indexes still to visit valid while entries
            // are removed.
            for (int iDevicesCounter = DeviceList.Count - 1; iDevicesCounter >= 0; iDevicesCounter--)
            {
                DeviceIdentity device = DeviceList[iDevicesCounter];
                // Only devices that carry both IPADDRESS and PORT keys are considered. The match
                // compares the argument with the IPADDRESS value followed directly by the device's
                // Port.
                if ((device != null) && (device.ContainsKey("IPADDRESS") && device.ContainsKey("PORT")))
                {
                    if (device != null && port.Equals(device["IPADDRESS"] + device.Port))
                    {
                        DeviceList.Remove(device);
                    }
                }
            }
        }
        /// <summary>
        /// Dispose the instance.
        /// </summary> 
        protected override void Dispose(bool isDisposable)
        {

            // The address list is released only on an explicit dispose, and base.Dispose always
            // runs afterwards to release the inherited state.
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
