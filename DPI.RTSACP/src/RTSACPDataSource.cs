/*
 * Talks to a device over a channel from the network layer by exchanging request and response
 * frames. Initialize gets and requests the channel, loads the device configuration, and fills four
 * name-keyed registries of read commands, write commands and converters from configuration
 * sections. Host-level reads are grouped by read command, flattened into protocol items, sent one
 * frame per item, and handed back to each read command to convert. Host-level writes go through
 * the write command of the first item. Every raw exchange checks EncryptionStarted, so
 * StartEncryption must succeed before exchanges that expect encrypted payloads.
 */
namespace SOLRELIO.RTSACP
{
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;
    using SOLRELIO.Definitions;
    using SOLRELIO.Network;
    using SOLRELIO.UI;
    using SOLRELIO.Util;
    using InversionOfControl;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// The frame builders get this instance, and each command or converter is resolved from a
    /// container holding this instance as IRTSACPDataSource. Those objects can therefore reach back
    /// into the Read and Write overloads and the registries below.
    /// </summary>
    public class RTSACPDataSource : DataSource, IRTSACPDataSource
    {
        //Private Property

        public IRTSACPDeviceConfiguration RTSACPConfiguration
        {
            // Null until a constructor or Initialize sets it. Initialize always replaces it with a
            // freshly loaded configuration, and Dispose disposes it and sets it back to null.
            get { return _RTSACPConfiguration; }
        }

        public int ChannelNumber { get { return _ChannelNumber; } set { _ChannelNumber = value; } }
        public CallingSource CallingSourceName { get; set; }
        /// <summary>
        /// Every raw Read and Write overload checks this flag. When it is true, request data is
        /// encrypted before framing and response data is decrypted after parsing. StartEncryption
        /// sets it from the key exchange object's Initialized flag.
        /// </summary>
        public bool EncryptionStarted { get => _EncryptionStarted; set => _EncryptionStarted = value; }

        //Protected Property
        protected IRTSACPDeviceConfiguration _RTSACPConfiguration = null;

        /// <summary>
        /// One set of builders and one parser is shared by all raw exchanges. The read builder
        /// wraps read frames and the write builder wraps write frames into channel bytes. The
        /// parser turns channel bytes back into frames and re-parses frame payloads.
        /// </summary>
        private IRTSACPMessageBuilder _ReadMessageBuilder = new RTSACPReadRequestMessageBuilder();
        private IRTSACPMessageBuilder _WriteMessageBuilder = new RTSACPWriteRequestMessageBuilder();
        private IRTSACPMessageParser _MessageParser = new RTSACPResponseMessageParser();
        /// <summary>
        /// Created in Initialize only after the configuration has loaded, and both receive this
        /// data source. They stay null before Initialize and after Dispose, so every Read or Write
        /// that builds a frame needs a completed Initialize.
        /// </summary>
        protected IRTSACPReadRequestFrameBuilder _ReadFrameBuilder = null;
        protected IRTSACPWriteRequestFrameBuilder _WriteFrameBuilder = null;
        /// <summary>
        /// The four registries are keyed by each element's Name from the matching configuration
        /// section. They are filled by the Object* methods, where a later definition with the same
        /// name replaces an earlier one. Dispose clears them and sets them to null.
        /// </summary>
        private Dictionary<string, IReadCommand> _ReadCommandDictionay = new Dictionary<string, IReadCommand>();
        private Dictionary<string, IWriteCommand> _WriteCommandDictionay = new Dictionary<string, IWriteCommand>();
        private Dictionary<string, IHostToDeviceConverter> _HostToDeviceConvertorDictionay = new Dictionary<string, IHostToDeviceConverter>();
        private Dictionary<string, IDeviceToHostConverter> _DeviceToHostConvertorDictionay = new Dictionary<string, IDeviceToHostConverter>();
        /// <summary>
        /// Created by StartEncryption. The raw exchanges use it to encrypt and decrypt only while
        /// EncryptionStarted is true.
        /// </summary>
        private ECDHEncryptionDecryption _ECDHEncryptionDecryption = null;
        private bool _EncryptionStarted = false;
        /// <summary>
        /// Cached from connection properties by SetCurrentUserLevel and SetConnectionParameters.
        /// With the default level of 0, SetCurrentUserLevel sends nothing, because it only proceeds
        /// for levels 1 to 6 with a non-empty password.
        /// </summary>
        private string _UserEnteredPassword = string.Empty;
        private byte _UserLevel = 0;
        private int _ChannelNumber = 0;

        public RTSACPDataSource()
        {
        }

        /// <summary>
        /// Guard rejects a null or empty property set. The identity is built from the same
        /// properties and marked as a physical device. The channel and configuration stay unset
        /// until Initialize runs.
        /// </summary>
        public RTSACPDataSource(NamedProperties connectionProperties) : base(connectionProperties)
        {
            Guard.CollectionNotNullOrEmpty(connectionProperties, nameof(connectionProperties));

            ConnectionProperties = connectionProperties;

            Identity = new RTSACPDeviceIdentity(connectionProperties);
            Identity.DeviceType = "PhysicalDevice";
        }

        /// <summary>
        /// This constructor sets no ConnectionProperties, so Initialize, SetCurrentUserLevel and
        /// SetConnectionParameters all depend on the base class having them from elsewhere.
        /// </summary>
        public RTSACPDataSource(IRTSACPDeviceConfiguration rtsACPDeviceConfiguration, DeviceIdentity deviceIdentifier)
        {
            Guard.ArgumentNotNull(rtsACPDeviceConfiguration, nameof(rtsACPDeviceConfiguration));
            Guard.ArgumentNotNull(deviceIdentifier, nameof(deviceIdentifier));

            Log.Info("Data Source created for " + deviceIdentifier);
            Identity = deviceIdentifier;

            _RTSACPConfiguration = rtsACPDeviceConfiguration;
        }

        /// <summary>
        /// Initialize RTSACP configuration file
        /// </summary>
        public override DiagnosticInfo Initialize()
        {
            // Holds whatever the channel factory reports. It is returned unchanged on every path
            // except a configuration load failure. When the channel is null or its status is not
            // Good, nothing else is set up and the caller sees the factory's own diagnostic, which
            // may be null.
            DiagnosticInfo diagnosticInfo = null;
            _RTSACPConfiguration = new RTSACPDeviceConfiguration();
            _Channel = SOLRELIO.Network.ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, out diagnosticInfo);
            if (_Channel != null)
            {
                if (diagnosticInfo != null)
                {
                    // The channel is requested and the configuration loaded only when the factory
                    // reported a Good status. Any other status returns early with the registries
                    // still empty.
                    if (StatusCode.IsGood(diagnosticInfo.StatusCode))
                    {
                        // Request Serial Channel
                        _Channel.RequestChannel(this);

                        if (_RTSACPConfiguration.Load(ConfigurationPath))
                        {
                            // The XML attributes are modified only when both user keys are present
                            // and the device registry gives a mapping configuration path. This
                            // happens on the same configuration object, before
                            // _RTSACPConfiguration.Initialize runs on it.
                            if (ConnectionProperties.ContainsKey("USER_LEVEL") && ConnectionProperties.ContainsKey("USER_PASSWORD"))
                            {
                                DeviceDefinition deviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition(Identity);
                                if (deviceDefinition != null && deviceDefinition.DeviceRegistryMappingDefinition != null && !string.IsNullOrEmpty(deviceDefinition.DeviceRegistryMappingDefinition.ConfigurationPath))
                                {
                                    ModifyRTSACPXML modifyRTSACPXML = new ModifyRTSACPXML(_RTSACPConfiguration, deviceDefinition.DeviceRegistryMappingDefinition.ConfigurationPath, deviceDefinition.DeviceRegistryMappingDefinition.RegisterMapingFileName, deviceDefinition.DeviceRegistryMappingDefinition.RegisterMapingSchemaFileName);
                                    modifyRTSACPXML.ModifyAttributes();
                                }
                            }

                            // The order matters. The configuration is initialized first, then the
                            // frame builders are created with this instance, then the four
                            // registries are filled from configuration sections. A definition
                            // whose type cannot be resolved throws out of Initialize, and the
                            // later registries are not filled.
                            _RTSACPConfiguration.Initialize();
                            _ReadFrameBuilder = new RTSACPReadRequestFrameBuilder(this);
                            _WriteFrameBuilder = new RTSACPWriteRequestFrameBuilder(this);
                            ObjectReadHandler();
                            ObjectWriteHander();
                            ObjectDeviceToHostConverter();
                            ObjectHostToDeviceConvertor();
                            LoadFDAConfiguration();
                        }
                        else
                        {
                            Log.Error("Could not load configuration from " + ConfigurationPath);
                            diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                        }
                    }
                }
            }

            return diagnosticInfo;
        }

        /// <summary>
        /// Returns the preset failure diagnostic when the user keys are missing or the level is
        /// outside 1 to 6. byte.Parse throws for a level that is not a number between 0 and 255.
        /// </summary>
        public DiagnosticInfo SetCurrentUserLevel()
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.DeviceCommunicationEncryptionNotWorking, AdditionalInfo = "res_FailedToSetCurrentUserLevel" };
            if (ConnectionProperties.ContainsKey("USER_LEVEL") && ConnectionProperties.ContainsKey("USER_PASSWORD"))
            {
                _UserEnteredPassword = ConnectionProperties["USER_PASSWORD"];
                _UserLevel = byte.Parse(ConnectionProperties["USER_LEVEL"]);

                Log.Info($"{MethodBase.GetCurrentMethod().DeclaringType.Name}. Your preferred user level is: '{_UserLevel.ToString()}'");
            }
            if (_UserLevel > 0 && _UserLevel < 7 && !string.IsNullOrEmpty(_UserEnteredPassword))
            {
                byte[] passwordAscii = ConvertFormatedPassword(_UserEnteredPassword);
                // Payload layout is 12 bytes: byte 0 is zero, byte 1 is the level, and bytes 2 to
                // 11 are the 10 encoded password bytes from ConvertFormatedPassword. For level 3
                // the payload starts 0x00, 0x03.
                byte[] toSetUserLevel = new byte[12];

                toSetUserLevel[0] = 0x00;
                toSetUserLevel[1] = _UserLevel;
                int count = 0;
                for (int i = 2; i < toSetUserLevel.Length; i++)
                {
                    toSetUserLevel[i] = passwordAscii[count];
                    count++;
                }
                
                var context = new OperationContext();
                // The write goes through Write(item) with up to three retries in the context. The
                // item definition is looked up by its fixed name in the loaded configuration, so
                // Initialize must have run.
                context.NumberOfRetry = 3;
                RTSACPItemResult item = null;
                RTSACPCommandDefinition tag = RTSACPConfiguration.GetDataItemDefinition("VA_SetCurrentUserLevel");
                RTSACPItemValue itemCollection = new RTSACPItemValue() { Tag = tag, Value = toSetUserLevel };
                StatusCode response = Write(context, itemCollection, out item, out diagnosticInfo);
                // Success needs a Good write and a response with at least two data bytes, where
                // byte 1 echoes the requested level. For level 3, a response of {0x00, 0x03} gives
                // Good and {0x00, 0x02} gives the desired-level failure. The comparison is made on
                // the decimal strings of the two bytes.
                if (StatusCode.IsGood(response) && item != null && item.ResponseFrame != null && item.ResponseFrame.Data != null && !(item.ResponseFrame.Data.Length < 2))
                {
                    if (this._UserLevel.ToString().Equals(item.ResponseFrame.Data[1].ToString()))
                    {
                        diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Good };
                    }
                    else
                    {
                        diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.DeviceCommunicationEncryptionNotWorking, AdditionalInfo = "res_FailedToSetCurrentUserAtDesiredLevel" };
                    }
                }
                else
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.DeviceCommunicationEncryptionNotWorking, AdditionalInfo = "res_FailedToSetCurrentUserLevel" };
                }
            }

            return diagnosticInfo;
        }

        public DiagnosticInfo StartEncryption()
        {
            // Calling this again after success sends nothing and returns Good. After a failed
            // attempt the flag stays false, so the next call builds a new key exchange object.
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Good };
            if (!EncryptionStarted)
            {
                _ECDHEncryptionDecryption = new ECDHEncryptionDecryption(this);
                // The flag copies Initialized, so no exchange is encrypted unless the object
                // reports that it initialized.
                EncryptionStarted = _ECDHEncryptionDecryption.Initialized;
            }
            if (!EncryptionStarted)
            {
                diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.DeviceCommunicationEncryptionNotWorking, AdditionalInfo = "res_FailedToInitiateEncryption" };
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Failed To Initiate Encryption."));
            }

            return diagnosticInfo;
        }

        /// <summary>
        /// Formats bytes as space-separated hex pairs for TX and RX logging. For example, {0x0A,
        /// 0xFF} gives "0A FF". Null gives an empty string, and an empty array gives BitConverter's
        /// empty string.
        /// </summary>
        private string ConverToHexaValue(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }
            else
            {
                string hex = BitConverter.ToString(bytes);
                if (!string.IsNullOrEmpty(hex) && hex.Contains("-"))
                    hex = hex.Replace("-"," ");
                return hex;
            }

        }

        public byte[] ConvertFormatedPassword(string value)
        {
            // The text is uppercased first, so lowercase and uppercase letters encode the same.
            // Only the first 15 characters are used, and slots past the password's length stay
            // zero. An empty password therefore encodes to ten zero bytes, and a null password
            // throws on ToUpper.
            byte[] pwdAscii = Encoding.ASCII.GetBytes(value.ToUpper());
            byte[] pwdHex = new byte[15];
            for (int i = 0; i < pwdHex.Length; i++)
            {
                if (i < pwdAscii.Length)
                {
                    // Characters 0x2F to 0x39 map to 0 to 10, so '0' becomes 1 and '9' becomes 10.
                    // Every other character has 0x36 subtracted, so 'A' becomes 11 and 'Z' (0x5A)
                    // becomes 36.
                    if (pwdAscii[i] >= 0x2F && pwdAscii[i] <= 0x39)       //2F-0x2F ,0x30 - 2F=01
                    {
                        pwdHex[i] = (byte)(pwdAscii[i] - 0x2F);
                    }
                    else
                    {
                        pwdHex[i] = (byte)(pwdAscii[i] - 0x36);         //0x41 - 0x36 = 0x0B
                    }
                }
            }

            int count = 0;
            byte[] passwordAscii = new byte[10];
            // The 15 values are taken in five groups of three. Each group becomes d0*0x559 +
            // d1*0x25 + d2 (0x559 is 1369 and 0x25 is 37), stored as two bytes. For "AB1" that is
            // 11*1369 + 12*37 + 2 = 15505 = 0x3C91, written as 0x3C then 0x91. "ZZZ" gives 50652,
            // which still fits a ushort.
            for (int i = 0; i < passwordAscii.Length; i += 2)
            {
                ushort temp = (ushort)(pwdHex[count] * 0x559 + pwdHex[count + 1] * 0x25 + pwdHex[count + 2]);
                count += 3;
                var bytes = BitConverter.GetBytes(temp);
                // On a little-endian host GetBytes puts the low byte first. Taking bytes[1] first
                // therefore writes each pair high byte first.
                passwordAscii[i] = bytes[1];
                passwordAscii[i + 1] = bytes[0];
            }

            return passwordAscii;
        }

        /// <summary>
        /// Wraps one item in a collection and delegates to the collection overload. Index 0 of each
        /// output collection is this item's result and diagnostic.
        /// </summary>
        public StatusCode Read(OperationContext context, RTSACPItem item, out RTSACPItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;

            result = null;
            diagnosticInfo = null;
            RTSACPItemCollection itemCollection = new RTSACPItemCollection();
            DiagnosticInfoCollection responseInfoCollection = null;
            RTSACPItemValueResultCollection responseCollection = null;
            itemCollection.Add(item);
            statusCode = Read(context, itemCollection, out responseCollection, out responseInfoCollection);
            diagnosticInfo = responseInfoCollection[0];
            result = responseCollection[0];
            return statusCode;
        }

        /// <summary>
        /// Read data from RTS ACPRTS using RTS ACP Protocol
        /// </summary>
        public virtual StatusCode Read(
                OperationContext context,
                RTSACPItemCollection itemCollection,
                out RTSACPItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection)
        {
            // The returned code is the status of the last frame sent, so an earlier failed frame
            // can be hidden behind a later Good one. An empty collection returns Bad. Per-item
            // outcomes are in resultCollection and infoCollection.
            StatusCode responseCode = StatusCode.Bad;

            infoCollection = new DiagnosticInfoCollection();
            resultCollection = new RTSACPItemValueResultCollection();
            // This Dictionary  has locationtype as key .. if does not exists create collections
            Dictionary<LocationType, List<RTSACPItem>> LocationDictionary = new Dictionary<LocationType, List<RTSACPItem>>();
            foreach (RTSACPItem item in itemCollection)
            {
                // One result slot and one diagnostic slot are added per input item, in input
                // order, before any I/O. Slots are later found by tag name, so an item that is
                // never read keeps its default slot.
                resultCollection.Add(new RTSACPItemValueResult(item.Tag));
                infoCollection.Add(new DiagnosticInfo());

                // An exception here, such as from a null Tag, is logged. The item then has slots
                // but is never grouped, so it is never read.
                try
                {
                    // if dictionary does not have location type .. add
                    if (!LocationDictionary.ContainsKey(item.Tag.LocationType))
                    {
                        LocationDictionary.Add(item.Tag.LocationType, new List<RTSACPItem>());
                    }
                    // add item to location type. eg .. holding register passwords.. input register collections etc etc.
                    LocationDictionary[item.Tag.LocationType].Add(item);
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error in LocationDictionary", ex);
                }
            }
            //foreach location type (eg ::holding register passwords.. input register collections etc etc.)
            foreach (KeyValuePair<LocationType, List<RTSACPItem>> kvp in LocationDictionary)
            {
                List<RTSACPItemCollection> itemCollectionList = new List<RTSACPItemCollection>();
                RTSACPItemCollection subCollection = null;
                // Items are sorted by address within each location type, but each item gets its
                // own sub-collection. So one frame is sent per item, and the sort only fixes the
                // order frames go out.
                List<RTSACPItem> items = kvp.Value.OrderBy(item => item.Tag.Address).ToList();
                //for each item in that locationtype
                foreach (RTSACPItem rtsACPItem in items)
                {
                    subCollection = new RTSACPItemCollection();
                    itemCollectionList.Add(subCollection);
                    subCollection.Add(rtsACPItem);
                }
                int i = 0;
                //for each collections
                foreach (RTSACPItemCollection collection in itemCollectionList)
                {
                    DiagnosticInfo diagnosticInfo = null;
                    RTSACPFrame RTSACPRequestFrame = null;
                    RTSACPFrame RTSACPResponseFrame = null;
                    //attempt read
                    try
                    {
                        // The frame builder receives the encryption flag. The raw read below gets
                        // the whole original itemCollection for message building, not just this
                        // one-item sub-collection.
                        RTSACPRequestFrame = _ReadFrameBuilder.BuildFrame(collection, EncryptionStarted);

                        // attempt read
                        responseCode = Read(context, RTSACPRequestFrame, out RTSACPResponseFrame, out diagnosticInfo, itemCollection);
                        //on valid response
                        if (StatusCode.IsGood(responseCode) && RTSACPResponseFrame != null && RTSACPResponseFrame.Data != null)
                        {
                            // Each item takes Tag.Length bytes from the response data, starting
                            // where the previous one ended. With one item per frame this starts at
                            // 0. For 4 data bytes and Tag.Length 2, the first 2 bytes are copied.
                            // With Tag.Length 6 the MemoryStream constructor throws, which is
                            // logged, and the value is set to null.
                            int byteOffeset = 0;
                            //every itnems in refister collection
                            foreach (RTSACPItem rTSACPItem in collection)
                            {
                                MemoryStream stm = null;
                                try
                                {
                                    stm = new MemoryStream(RTSACPResponseFrame.Data, byteOffeset, rTSACPItem.Tag.Length);
                                    byteOffeset += rTSACPItem.Tag.Length;

                                }
                                catch (Exception ex)
                                {

                                    Log.ErrorException("Item Tag : " + rTSACPItem.Tag, ex);
                                }

                                RTSACPItemValueResult value = resultCollection[resultCollection.IndexOf(rTSACPItem.Tag.Name)];
                                // ToArray copies just the item's slice, so the stored value does
                                // not share the response buffer.
                                value.Value = (stm == null) ? null : stm.ToArray();
                                
                            }
                        }
                        else
                        {
                            // On a failed frame, the slots created for the frame's tags are
                            // marked Bad, found by tag name.
                            foreach (RTSACPItem failedItem in collection)
                            {
                                int failedIndex = resultCollection.IndexOf(failedItem.Tag.Name);
                                resultCollection[failedIndex].StatusCode = StatusCode.Bad.Code;
                                infoCollection[failedIndex].StatusCode = StatusCode.Bad;
                            }
                        }
                        i++;
                    }
                    catch (ConfigurationException ex)
                    {
                        Log.ErrorException("Failed to Read Data:", ex);

                    }
                }
            }

            return responseCode;
        }

        /// <summary>
        /// Raw call to read from RTS ACP.
        /// </summary>
        public StatusCode Read(OperationContext context, RTSACPFrame reqFrame, out RTSACPFrame resFrame, out DiagnosticInfo diagnosticInfo, RTSACPItemCollection collection)
        {
            // Returns Bad when _Channel is null and nothing is sent. Otherwise, for every channel
            // status except Good, the code returned is the channel's own status code.
            StatusCode responseCode = StatusCode.Bad;

            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            ChannelQuery channelQuery = new ChannelQuery() { Context = context };
            // Delays come from the base class, with ReadDelay for reads and RetryDelay between
            // retries.
            channelQuery.Delay = ReadDelay;
            channelQuery.RetryDelay = RetryDelay;

            // The TX log is written before encryption, so it shows the plain payload.
            // reqFrame.Data is replaced in place, so the caller's frame holds the encrypted data
            // afterwards. Firmware download frames are never encrypted by this overload.
            if (EncryptionStarted && !reqFrame.IsFirmwareDownloadFrame)
            {
                Log.Info("TX: Function Code:" + reqFrame.Function.ToString("X") + " Data byte: " + ConverToHexaValue(reqFrame.Data));
                reqFrame.Data = _ECDHEncryptionDecryption.Encrypt(reqFrame.Data);
            }
            channelQuery.Data = _ReadMessageBuilder.BuildMessage(reqFrame, collection);
            if (_Channel != null)
            { 
                IChannelResponse channelResponse = _Channel.ExecuteQuerySync(channelQuery);
                if (channelResponse != null && channelResponse.StatusCode != null)
                {
                    // The response code starts as the channel's code, and the Good branch below
                    // overwrites it with Good or Bad.
                    responseCode.Code = channelResponse.StatusCode.Code;
                    diagnosticInfo = channelResponse.DiagnosticInfo;
                    if (channelResponse.DiagnosticInfo == null)
                        diagnosticInfo = new DiagnosticInfo(responseCode);
                    switch (channelResponse.StatusCode.Code)
                    {
                        case FDAStatusCodes.Good:
                            if (channelResponse.Data == null)
                            {
                                //Default Min frame size is 3 bytes
                                Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Null data error");
                                SetCommunicationStatus(RTSCommunicationStatus.Error);
                                responseCode = new StatusCode(StatusCode.Bad.Code);
                            }
                            else if (channelResponse.Data != null && channelResponse.Data.Length <= 3)
                            {
                                SetCommunicationStatus(RTSCommunicationStatus.Error);
                                Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Insufficient data error. Data received " + channelResponse.Data.Length.ToString());
                                responseCode = new StatusCode(StatusCode.Bad.Code);
                            }
                            else
                            {
                                try
                                {
                                    resFrame = _MessageParser.ParseMessageFrame(channelResponse.Data);
                                    // When encrypted, the data is decrypted and then re-parsed
                                    // only for functions 0x03, 0x04 and 0x01. When not encrypted,
                                    // this overload always re-parses the data through
                                    // ParseMessageData.
                                    if (EncryptionStarted)
                                    {
                                        resFrame.Data = _ECDHEncryptionDecryption.DecryptData(resFrame.Data);
                                        if (resFrame.Function == 0x03 || resFrame.Function == 0x04 || resFrame.Function == 0x01)
                                        {
                                            resFrame.Data = _MessageParser.ParseMessageData(resFrame.Data, resFrame.Function);
                                        }
                                    }
                                    else
                                    {
                                        resFrame.Data = _MessageParser.ParseMessageData(resFrame.Data, resFrame.Function);
                                    }

                                    Log.Info("RX: Function Code:" + resFrame.Function.ToString("X") + " Data byte: " + ConverToHexaValue(resFrame.Data));
                                    // A device error frame becomes an RTSACPException. The catch
                                    // below turns it into Bad and communication status Error.
                                    if (resFrame.IsErrorFrame)
                                    {
                                        throw new RTSACPException(resFrame.ErrorCode);
                                    }

                                    // Good and communication status Normal need the reply's slave
                                    // address and function code to both match the request.
                                    if (resFrame.SlaveAddress == reqFrame.SlaveAddress)
                                    {
                                        if (resFrame.Function == reqFrame.Function)
                                        {
                                            responseCode = new StatusCode(StatusCode.Good);
                                            SetCommunicationStatus(RTSCommunicationStatus.Normal);
                                        }
                                        else
                                        {
                                            Log.Error("Failed to get data from device.. Invalid response. Received frame FunctionCode is not matching with Transfer frame functioncode");
                                            responseCode = new StatusCode(StatusCode.Bad.Code);
                                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                                        }
                                    }
                                    else
                                    {
                                        Log.Error("Failed to get data from device.. Invalid response. Received frame SlaveAddress is not matching with Transfer frame SlaveAddress");
                                        responseCode = new StatusCode(StatusCode.Bad.Code);
                                        SetCommunicationStatus(RTSCommunicationStatus.Error);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message, ex);
                                    responseCode = new StatusCode(StatusCode.Bad.Code);
                                    SetCommunicationStatus(RTSCommunicationStatus.Error);
                                }
                            }
                            break;
                        // Each failure case below sets communication status Error and logs it, and
                        // keeps the channel's own code as the return value.
                        case FDAStatusCodes.BadCommunicationError:
                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + channelResponse.StatusCode);
                            break;

                        case FDAStatusCodes.BadTimeout:
                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to timeout.. Error Code " + channelResponse.StatusCode);
                            break;

                        // A reply with too little data is logged as insufficient data.
                        case (uint)StatusCodeType.ExtendedStatusCodeDataFieldEmpty:
                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to insufficient data.. Error Code " + channelResponse.StatusCode);
                            break;

                        default:
                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + channelResponse.StatusCode);
                            break;
                    }
                }
                return responseCode;
            }
            return responseCode;
        }

        /// <summary>
        /// Raw call to read from RTS ACP.
        /// </summary>
        public StatusCode Read(OperationContext context, RTSACPFrame reqFrame, out RTSACPFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            // Follows the collection overload with three differences. It encrypts firmware
            // download frames too, builds the message without an item collection, and leaves
            // unencrypted response data as ParseMessageFrame produced it, without
            // ParseMessageData.
            StatusCode responseCode = StatusCode.Bad;

            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            ChannelQuery channelQuery = new ChannelQuery() { Context = context };
            channelQuery.Delay = ReadDelay;
            channelQuery.RetryDelay = RetryDelay;

            if (EncryptionStarted)
            {
                Log.Info("TX: Function Code:" + reqFrame.Function.ToString("X") + " Data byte: " + ConverToHexaValue(reqFrame.Data));
                reqFrame.Data = _ECDHEncryptionDecryption.Encrypt(reqFrame.Data);
            }
            channelQuery.Data = _ReadMessageBuilder.BuildMessage(reqFrame);
            if (_Channel != null)
            { 
                IChannelResponse channelResponse = _Channel.ExecuteQuerySync(channelQuery);
                if (channelResponse.StatusCode != null)
                {
                    responseCode.Code = channelResponse.StatusCode.Code;
                    diagnosticInfo = channelResponse.DiagnosticInfo;
                    if (channelResponse.DiagnosticInfo == null)
                        diagnosticInfo = new DiagnosticInfo(responseCode);
                    switch (channelResponse.StatusCode.Code)
                    {
                        case FDAStatusCodes.Good:
                            if (channelResponse.Data == null)
                            {
                                //Default Min frame size is 3 bytes
                                Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Null data error");
                                SetCommunicationStatus(RTSCommunicationStatus.Error);
                                responseCode = new StatusCode(StatusCode.Bad.Code);
                            }
                            else if (channelResponse.Data != null && channelResponse.Data.Length <= 3)
                            {
                                SetCommunicationStatus(RTSCommunicationStatus.Error);
                                Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Insufficient data error. Data received " + channelResponse.Data.Length.ToString());
                                responseCode = new StatusCode(StatusCode.Bad.Code);
                            }
                            else
                            {
                                try
                                {
                                    resFrame = _MessageParser.ParseMessageFrame(channelResponse.Data);
                                    if (EncryptionStarted)
                                    {
                                        resFrame.Data = _ECDHEncryptionDecryption.DecryptData(resFrame.Data);
                                        // With encryption on, only functions 0x03, 0x04 and 0x01
                                        // have their decrypted data re-parsed. Other functions
                                        // keep the raw decrypted bytes.
                                        if (resFrame.Function == 0x03 || resFrame.Function == 0x04 || resFrame.Function == 0x01)
                                        {
                                            resFrame.Data = _MessageParser.ParseMessageData(resFrame.Data, resFrame.Function);
                                        }
                                    }
                                    Log.Info("RX: Function Code:" + resFrame.Function.ToString("X") + " Data byte: " + ConverToHexaValue(resFrame.Data));
                                    if (resFrame.IsErrorFrame)
                                    {
                                        throw new RTSACPException(resFrame.ErrorCode);
                                    }

                                    if (resFrame.SlaveAddress == reqFrame.SlaveAddress)
                                    {
                                        if (resFrame.Function == reqFrame.Function)
                                        {
                                            responseCode = new StatusCode(StatusCode.Good);
                                            SetCommunicationStatus(RTSCommunicationStatus.Normal);
                                        }
                                        else
                                        {
                                            Log.Error("Failed to get data from device.. Invalid response. Received frame FunctionCode is not matching with Transfer frame functioncode");
                                            responseCode = new StatusCode(StatusCode.Bad.Code);
                                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                                        }
                                    }
                                    else
                                    {
                                        Log.Error("Failed to get data from device.. Invalid response. Received frame SlaveAddress is not matching with Transfer frame SlaveAddress");
                                        responseCode = new StatusCode(StatusCode.Bad.Code);
                                        SetCommunicationStatus(RTSCommunicationStatus.Error);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message, ex);
                                    responseCode = new StatusCode(StatusCode.Bad.Code);
                                    SetCommunicationStatus(RTSCommunicationStatus.Error);
                                }
                            }
                            break;
                        case FDAStatusCodes.BadCommunicationError:
                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + channelResponse.StatusCode);
                            break;

                        case FDAStatusCodes.BadTimeout:
                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to timeout.. Error Code " + channelResponse.StatusCode);
                            break;

                        case (uint)StatusCodeType.ExtendedStatusCodeDataFieldEmpty:
                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " due to insufficient data.. Error Code " + channelResponse.StatusCode);
                            break;

                        default:
                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Error("Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + channelResponse.StatusCode);
                            break;
                    }
                }
                return responseCode;
            }
            return responseCode;
        }

        /// <summary>
        /// Raw call to read from RTS ACP. (Ignore failing to set qmmunication status)
        /// </summary>
        public StatusCode Read(OperationContext context, RTSACPFrame reqFrame, bool ignoreCommunicationStatus, out RTSACPFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            // ignoreCommunicationStatus only suppresses the Error status for a reply of 3 bytes or
            // fewer and for the three named failure codes. Null data, parse failures, mismatches
            // and unknown codes still set Error. A match still sets Normal, and failures are
            // logged at Debug level instead of Error.
            StatusCode responseCode = StatusCode.Bad;

            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            ChannelQuery channelQuery = new ChannelQuery() { Context = context };
            channelQuery.Delay = ReadDelay;
            channelQuery.RetryDelay = RetryDelay;

            if (EncryptionStarted)
            {
                Log.Info("TX: Function Code:" + reqFrame.Function.ToString("X") + " Data byte: " + ConverToHexaValue(reqFrame.Data));
                reqFrame.Data = _ECDHEncryptionDecryption.Encrypt(reqFrame.Data);
            }
            channelQuery.Data = _ReadMessageBuilder.BuildMessage(reqFrame);
            if (_Channel != null)
            { 
                IChannelResponse channelResponse = _Channel.ExecuteQuerySync(channelQuery);
                if (channelResponse.StatusCode != null)
                {
                    responseCode.Code = channelResponse.StatusCode.Code;
                    diagnosticInfo = channelResponse.DiagnosticInfo;
                    if (channelResponse.DiagnosticInfo == null)
                        diagnosticInfo = new DiagnosticInfo(responseCode);
                    // Every reply is followed by a 30 ms pause before it is classified, whatever
                    // its status.
                    Thread.Sleep(30);
                    switch (channelResponse.StatusCode.Code)
                    {
                        case FDAStatusCodes.Good:
                            if (channelResponse.Data == null)
                            {
                                SetCommunicationStatus(RTSCommunicationStatus.Error);
                                responseCode = new StatusCode(StatusCode.Bad.Code);
                            }
                            else if (channelResponse.Data != null && channelResponse.Data.Length <= 3)
                            {
                                if (!ignoreCommunicationStatus)
                                {
                                    SetCommunicationStatus(RTSCommunicationStatus.Error);
                                }
                                responseCode = new StatusCode(StatusCode.Bad.Code);
                            }
                            else
                            {
                                try
                                {
                                    resFrame = _MessageParser.ParseMessageFrame(channelResponse.Data);
                                    if (EncryptionStarted)
                                    {
                                        resFrame.Data = _ECDHEncryptionDecryption.DecryptData(resFrame.Data);
                                        if (resFrame.Function == 0x03 || resFrame.Function == 0x04 || resFrame.Function == 0x01)
                                        {
                                            resFrame.Data = _MessageParser.ParseMessageData(resFrame.Data, resFrame.Function);
                                        }
                                    }
                                    Log.Info("RX: Function Code:" + resFrame.Function.ToString("X") + " Data byte: " + ConverToHexaValue(resFrame.Data));
                                    if (resFrame.IsErrorFrame)
                                    {
                                        throw new RTSACPException(resFrame.ErrorCode);
                                    }

                                    if (resFrame.SlaveAddress == reqFrame.SlaveAddress)
                                    {
                                        if (resFrame.Function == reqFrame.Function)
                                        {
                                            responseCode = new StatusCode(StatusCode.Good);
                                            SetCommunicationStatus(RTSCommunicationStatus.Normal);
                                        }
                                        else
                                        {
                                            Log.Error("Failed to get data from device.. Invalid response. Received frame FunctionCode is not matching with Transfer frame functioncode");
                                            responseCode = new StatusCode(StatusCode.Bad.Code);
                                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                                        }
                                    }
                                    else
                                    {
                                        Log.Error("Failed to get data from device.. Invalid response. Received frame SlaveAddress is not matching with Transfer frame SlaveAddress");
                                        responseCode = new StatusCode(StatusCode.Bad.Code);
                                        SetCommunicationStatus(RTSCommunicationStatus.Error);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message, ex);
                                    responseCode = new StatusCode(StatusCode.Bad.Code);
                                    SetCommunicationStatus(RTSCommunicationStatus.Error);
                                }
                            }
                            break;
                        case FDAStatusCodes.BadCommunicationError:
                            if (!ignoreCommunicationStatus)
                                SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + channelResponse.StatusCode);
                            break;

                        case FDAStatusCodes.BadTimeout:
                            if (!ignoreCommunicationStatus)
                                SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get data from device for register " + reqFrame.Address.ToString() + " due to timeout.. Error Code " + channelResponse.StatusCode);
                            break;

                        case (uint)StatusCodeType.ExtendedStatusCodeDataFieldEmpty:
                            if (!ignoreCommunicationStatus)
                                SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get data from device for register " + reqFrame.Address.ToString() + " due to insufficient data.. Error Code " + channelResponse.StatusCode);
                            break;

                        default:
                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to get data from device for register " + reqFrame.Address.ToString() + " .. Error Code " + channelResponse.StatusCode);
                            break;
                    }
                }
                return responseCode;
            }
            return responseCode;

        }

        /// <summary>
        /// Read(ItemCollection )
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {
            // The read runs in three stages. Requested items are grouped by read command, every
            // command's protocol items are gathered into one batched Read, and then each command
            // converts the shared results for its own items.
            StatusCode statusCode = StatusCode.Bad;
            // Records the first non-Good status among the read commands. If one is set, it is
            // returned instead of the last command's status.
            uint? failedCode = null;
            Guard.ArgumentNotNull(itemsToRead, "itemsToRead");
            values = new ItemValueResult[itemsToRead.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];
            // Items without a definition, or whose lookup threw, are left out of the map. Their
            // positions in values and diagnosticInfos stay null.
            Dictionary<string, ItemCollection> readItemCollectionMap = GetReadCommandItemsMap(itemsToRead);
            // Protocol items are de-duplicated by tag across commands, so a register needed by two
            // commands is read once.
            RTSACPItemCollection rtsACPitems = GetRTSACPItemsFromReadCommands(readItemCollectionMap);
            RTSACPItemValueResultCollection rtsAcpReadResultList = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;
            Read(context, rtsACPitems, out rtsAcpReadResultList, out diagnosticInfoCollection);

            foreach (KeyValuePair<string, ItemCollection> kvp in readItemCollectionMap)
            {
                ItemValueResultCollection itemValueResultCollection = null;
                DiagnosticInfoCollection infoCollection = null;
                IReadCommand readCommand = GetReadCommand(kvp.Key);
                // Each read command receives the whole batched result list and picks out what it
                // needs before its Read converts the group.
                readCommand.SetReadResult(rtsAcpReadResultList, diagnosticInfoCollection);
                statusCode = readCommand.Read(context, kvp.Value, out itemValueResultCollection, out infoCollection);
                try
                {
                    foreach (Item item in kvp.Value)
                    {
                        // requestIndex places each result back at the item's position in the
                        // caller's request, and groupIndex finds it in the command's output.
                        int requestIndex = itemsToRead.IndexOf(item);
                        int groupIndex = kvp.Value.IndexOf(item);
                        // A Good group whose item came back with a null value is set to the fixed
                        // code 0x80890000 below. Only the first such item changes the code,
                        // because the check needs the group to still be Good.
                        if (itemValueResultCollection[groupIndex].Value == null && statusCode.Code == StatusCode.Good.Code)
                        {
                            statusCode.Code = 0x80890000;
                        }
                        else if (itemValueResultCollection[groupIndex].Value != null && itemValueResultCollection[groupIndex].StatusCode != StatusCode.Good && statusCode.Code == StatusCode.Good.Code)
                        {
                            statusCode.Code = itemValueResultCollection[groupIndex].StatusCode.Code;
                        }
                        values.SetValue(itemValueResultCollection[groupIndex], requestIndex);
                        diagnosticInfos.SetValue(infoCollection[groupIndex], requestIndex);

                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Failed to load Item in keyvaluePair", ex);

                }
                if (!failedCode.HasValue && !StatusCode.IsGood(statusCode))
                {
                    failedCode = statusCode.Code;
                }
            }
            // For example, if command A returns Good, B returns bad code X and C returns Good, the
            // result is X. When every command is Good, the last command's Good status is returned.
            return failedCode.HasValue ? new StatusCode(failedCode.Value) : statusCode;
        }

        /// <summary>
        /// Write Item to device
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            // Only the first item's definition chooses the write command. GetWriteCommandForItem
            // throws if that command name is not registered.
            StatusCode statusCode = StatusCode.Bad;
            // All will have same command as these are seperated and passed
            RTSACPItemResultCollection rtsACPItemResultCollection = null;
            DiagnosticInfoCollection diagnosticInfoCollectionResponse = null;
            IWriteCommand writeCommand = GetWriteCommandForItem(itemsToWrite[0].Name);
            statusCode = writeCommand.WriteAll(context, itemsToWrite, out rtsACPItemResultCollection, out diagnosticInfoCollectionResponse);
            // On a non-Good status from WriteAll, the caller's results array is left untouched and
            // that status is returned.
            if (StatusCode.IsGood(statusCode))
            {
                // The caller must supply a results array at least as long as itemsToWrite, or
                // SetValue throws. Each result carries the item name, its status, and the response
                // frame as Result.
                foreach (ItemValue item in itemsToWrite)
                {
                    var index = itemsToWrite.IndexOf(item);
                    var response = rtsACPItemResultCollection[itemsToWrite.IndexOf(item)];
                    ItemResult result = new ItemResult() { Name = item.Name, StatusCode = response.StatusCode, Result = response.ResponseFrame };
                    results.SetValue(result, itemsToWrite.IndexOf(item));
                    diagnosticInfoCollectionResponse[itemsToWrite.IndexOf(item)] = diagnosticInfoCollectionResponse[index];
                }
                // A null slot gives BadNotWritable, and otherwise the first non-Good result gives
                // its own code. For example, results of Good, X and null return X.
                foreach (ItemResult result in results)
                {
                    if (result == null)
                    {
                        statusCode.Code = StatusCode.BadNotWritable.Code;
                        break;
                    }
                    else if (result != null && result.StatusCode != StatusCode.Good)
                    {
                        statusCode.Code = result.StatusCode.Code;
                        break;
                    }
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Raw call to write to RTSACP.
        /// </summary>
        public StatusCode Write(OperationContext context, RTSACPFrame reqFrame, out RTSACPFrame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            // Raw write of one frame. Function 0x05 is accepted once the channel answers, and
            // firmware frames use their own parser without decryption. Other replies must match
            // the request's slave address and function and pass a per-function data check.
            StatusCode responseCode = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            ChannelQuery channelQuery = new ChannelQuery() { Context = context };
            channelQuery.Delay = WriteDelay;
            channelQuery.RetryDelay = RetryDelay;
            IChannelResponse channelResponse = null;
            // tempData has the request's length. For non-firmware functions 0x04 and 0x02 it is
            // filled by parsing a copy of the plain request data, and otherwise it stays all
            // zeros. The echo comparison below uses it.
            byte[] tempData = new byte[reqFrame.Data.Length];

            try
            {
                if (!reqFrame.IsFirmwareDownloadFrame && (reqFrame.Function == 0x04 || reqFrame.Function == 0x02))
                {
                    // The copy is taken before encryption replaces reqFrame.Data, so the echo
                    // check compares against plain data.
                    Array.Copy(reqFrame.Data, 0, tempData, 0, reqFrame.Data.Length);
                    tempData = _MessageParser.ParseMessageData(tempData, reqFrame.Function);
                }

                if (EncryptionStarted && !reqFrame.IsFirmwareDownloadFrame)
                {
                    Log.Info("TX: Function Code:" + reqFrame.Function.ToString("X") + " Data byte: " + ConverToHexaValue(reqFrame.Data));
                    reqFrame.Data = _ECDHEncryptionDecryption.Encrypt(reqFrame.Data);
                }
                channelQuery.Data = _WriteMessageBuilder.BuildMessage(reqFrame);
                // Without a channel, Bad is returned and nothing is sent.
                if (_Channel == null)
                    return responseCode;
                channelResponse = _Channel.ExecuteQuerySync(channelQuery);
                // The channel's status and diagnostic are adopted only when the response, its
                // status and its diagnostic are all present. Otherwise the return value stays Bad.
                if (channelResponse != null && channelResponse.StatusCode != null && channelResponse.DiagnosticInfo != null)
                {
                    responseCode.Code = channelResponse.StatusCode.Code;
                    diagnosticInfo = channelResponse.DiagnosticInfo;
                    if (diagnosticInfo == null)
                    {
                        diagnosticInfo = new DiagnosticInfo(responseCode.Code);
                    }
                }
            }
            catch (ConfigurationException ex)
            {
                diagnosticInfo = ex.DiagnosticInfo;
                return (StatusCode)ex.StatusCode;
            }

            if (channelResponse != null && channelResponse.StatusCode != null)
            {
                // A non-firmware 0x05 request is reported Good with status Normal as soon as the
                // channel returned any status. Neither the status nor the reply data is checked.
                if (reqFrame.Function == 0x05 && !reqFrame.IsFirmwareDownloadFrame)
                {
                    responseCode = StatusCode.Good;
                    SetCommunicationStatus(RTSCommunicationStatus.Normal);
                    return responseCode;
                }
                switch (channelResponse.StatusCode.Code)
                {
                    case FDAStatusCodes.Good:
                        if (channelResponse.Data == null)
                        {
                            Log.Error("Device returned null data during write");
                            responseCode = new StatusCode(StatusCode.Bad.Code);
                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                        }
                        try
                        {
                            // Firmware download replies are parsed with the firmware parser and
                            // are never decrypted.
                            if(reqFrame.IsFirmwareDownloadFrame)
                            {
                                resFrame = _MessageParser.ParseFWMessageFrame(channelResponse.Data);
                            }
                            else
                            {
                                resFrame = _MessageParser.ParseMessageFrame(channelResponse.Data);
                            }
                            if (EncryptionStarted && !reqFrame.IsFirmwareDownloadFrame)
                            {
                                resFrame.Data = _ECDHEncryptionDecryption.DecryptData(resFrame.Data);
                                // After decryption, functions 0x03, 0x04, 0x02 and 0x01 have their
                                // data re-parsed. Other functions keep the decrypted bytes as they
                                // are.
                                if (resFrame.Function == 0x03 || resFrame.Function == 0x04 || resFrame.Function == 0x02 || resFrame.Function == 0x01)
                                {
                                    resFrame.Data = _MessageParser.ParseMessageData(resFrame.Data, resFrame.Function);
                                }
                            }
                            Log.Info("RX: Function Code:" + resFrame.Function.ToString("X") + " Data byte: " + ConverToHexaValue(resFrame.Data));
                            // A device error frame is rethrown as a ConfigurationException
                            // carrying the device's error code. The catch at the end of this
                            // branch returns that code with the exception's diagnostic.
                            if (resFrame.IsErrorFrame)
                            {
                                Log.Error(" We got an RTSACP exception" + reqFrame.Address.ToString());
                                throw new ConfigurationException((uint)resFrame.ErrorCode);
                            }
                            if (reqFrame.SlaveAddress == resFrame.SlaveAddress)
                            {
                                if (reqFrame.Function == resFrame.Function)
                                {
                                    // Some functions need an exact reply length. 0x06 needs 128
                                    // bytes (0x80) and gives Good without setting Normal, 0x08
                                    // needs exactly 2 bytes, and 0x09 needs none.
                                    if (resFrame.Function == 0x06)
                                    {
                                        if (resFrame.Data.Length == 0x80)
                                        {
                                            responseCode = new StatusCode(StatusCode.Good);
                                        }
                                        else
                                        {
                                            Log.Error("Failed to get data from device.. Invalid response. Received frame data is not matching with required data");
                                            responseCode = new StatusCode(StatusCode.Bad.Code);
                                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                                        }
                                    }
                                    else if (resFrame.Function == 0x08)//LOGIN
                                    {
                                        if (resFrame.Data.Length == 0x02)
                                        {
                                            responseCode = new StatusCode(StatusCode.Good);
                                            SetCommunicationStatus(RTSCommunicationStatus.Normal);
                                        }
                                        else
                                        {
                                            Log.Error("Failed to get data from device.. Invalid response. Received frame data is not matching with required data");
                                            responseCode = new StatusCode(StatusCode.Bad.Code);
                                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                                        }
                                    }
                                    else if (resFrame.Function == 0x09)//RTC
                                    {
                                        if (resFrame.Data.Length == 0x00)
                                        {
                                            responseCode = new StatusCode(StatusCode.Good);
                                            SetCommunicationStatus(RTSCommunicationStatus.Normal);
                                        }
                                        else
                                        {
                                            Log.Error("Failed to get data from device.. Invalid response. Received frame data is not matching with required data");
                                            responseCode = new StatusCode(StatusCode.Bad.Code);
                                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                                        }
                                    }
                                    else if (reqFrame.IsWriteCommand)
                                    {
                                        #region Should respond with 0x00 or 0x01 if the write is successful.
                                        byte[] byteSwap = null;
                                        int convertData = 0x02;

                                        // The reply is read as an integer that must be 0 or 1. On
                                        // a little-endian host the bytes are reversed first, so
                                        // {0x00, 0x01} becomes {0x01, 0x00}, which reads as 1 and
                                        // gives Good. {0x00, 0x02} reads as 2 and gives Bad.
                                        if (BitConverter.IsLittleEndian)
                                        {
                                            //This has been added to fix the issue where Little Endian was causing the Table's a b c command to have a mismatch in data in the response.
                                            byteSwap = resFrame.Data.Reverse().ToArray();
                                        }
                                        else
                                        {
                                            byteSwap = resFrame.Data.ToArray();
                                        }

                                        // Longer replies are read as Int32 from the first four
                                        // reversed bytes. For example, {0x00, 0x00, 0x00, 0x01}
                                        // reverses to {0x01, 0x00, 0x00, 0x00}, which is 1 and
                                        // gives Good.
                                        if (byteSwap.Length > 2)
                                        {
                                            convertData = BitConverter.ToInt32(byteSwap, 0);
                                        }
                                        else
                                        {
                                            convertData = BitConverter.ToInt16(byteSwap, 0);
                                        }

                                        if (convertData == 0x00 || convertData == 0x01)
                                        {
                                            responseCode = new StatusCode(StatusCode.Good);
                                        }
                                        else
                                        {
                                            responseCode = new StatusCode(StatusCode.Bad.Code);
                                        }
                                       
                                        #endregion
                                        SetCommunicationStatus(RTSCommunicationStatus.Normal);
                                    }
                                    else if (StructuralComparisons.StructuralEqualityComparer.Equals(tempData, resFrame.Data))
                                    {
                                        responseCode = new StatusCode(StatusCode.Good);
                                        SetCommunicationStatus(RTSCommunicationStatus.Normal);
                                    }
                                    else if (reqFrame.IsFirmwareDownloadFrame && !resFrame.IsErrorFrame)
                                    {
                                        responseCode = new StatusCode(StatusCode.Good);
                                        SetCommunicationStatus(RTSCommunicationStatus.Normal);
                                    }
                                    else
                                    {
                                        Log.Error("Failed to get data from device.. Invalid response. Received frame data is not matching with Transfer frame data");
                                        responseCode = new StatusCode(StatusCode.Bad.Code);
                                        SetCommunicationStatus(RTSCommunicationStatus.Error);
                                    }
                                }
                                else
                                {
                                    Log.Error("Failed to get data from device.. Invalid response. Received frame Function code is not matching with Transfer frame Function code");
                                    responseCode = new StatusCode(StatusCode.Bad.Code);
                                    SetCommunicationStatus(RTSCommunicationStatus.Error);
                                }
                            }
                            else
                            {
                                Log.Error("Failed to get data from device.. Invalid response. Received frame slave address is not matching with Transfer frame slave address");
                                responseCode = new StatusCode(StatusCode.Bad.Code);
                                SetCommunicationStatus(RTSCommunicationStatus.Error);
                            }
                        }
                        catch (ConfigurationException ce)
                        {
                            diagnosticInfo = ce.DiagnosticInfo;
                            return (StatusCode)ce.StatusCode;
                        }
                        break;
                    case FDAStatusCodes.BadCommunicationError:
                        SetCommunicationStatus(RTSCommunicationStatus.Error);
                        Log.Error("Failed to write data to device.. Error Code " + channelResponse.StatusCode);
                        break;

                    case FDAStatusCodes.BadTimeout:
                        SetCommunicationStatus(RTSCommunicationStatus.Error);
                        Log.Error("Failed to write data to device due to timeout.. Error Code " + channelResponse.StatusCode);
                        break;

                    case (uint)StatusCodeType.ExtendedStatusCodeDataFieldEmpty:
                        SetCommunicationStatus(RTSCommunicationStatus.Error);
                        Log.Error("Failed to write data to device due to insufficient data.. Error Code " + channelResponse.StatusCode);
                        break;

                    default:
                        SetCommunicationStatus(RTSCommunicationStatus.Error);
                        Log.Error("Failed to write data to device.. Error Code " + channelResponse.StatusCode);
                        break;
                }
            }
            return responseCode;
        }

        /// <summary>
        /// Writes one item and returns the raw status. A frame that cannot be built throws a
        /// ConfigurationException; otherwise result carries the request frame. It carries the
        /// response frame only if the raw write returned without throwing, and it is marked Good
        /// only on success.
        /// </summary>
        public StatusCode Write(OperationContext context, RTSACPItemValue item, out RTSACPItemResult result, out DiagnosticInfo info)
        {
            // The raw write's own status code is returned unchanged, so the caller sees the device
            // or channel code even when result only records Bad.
            StatusCode responseCode = StatusCode.Bad;
            info = null;
            result = new RTSACPItemResult(item.Tag, StatusCode.Bad.Code);
            //get the frame
            RTSACPFrame reqFrame = _WriteFrameBuilder.BuildFrame(item);
            result.RequestFrame = reqFrame;
            try
            {
                // Write to device
                RTSACPFrame resFrame = null;
                responseCode = Write(context, reqFrame, out resFrame, out info);
                result.ResponseFrame = resFrame;
                if (StatusCode.IsGood(responseCode))
                {
                    result.StatusCode = (uint)StatusCode.Good;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception while writing ", ex);
                result.StatusCode = StatusCode.Bad.Code;
            }

            return responseCode;
        }

        public StatusCode Write(OperationContext context, RTSACPItemValueCollection itemCollection, out RTSACPItemResultCollection rtsACPItemResultCollection, out DiagnosticInfoCollection info)
        {
            StatusCode responseCode = StatusCode.Bad;
            info = new DiagnosticInfoCollection();
            DiagnosticInfo diagnosticInfoResponse = null;
            rtsACPItemResultCollection = new RTSACPItemResultCollection();

            // One slot per item is pre-filled with BadNotWritable, so any item not updated below
            // reports not writable.
            foreach (RTSACPItemValue item in itemCollection)
            {
                rtsACPItemResultCollection.Add(new RTSACPItemResult(item.Tag) { StatusCode = StatusCode.BadNotWritable.Code});
                info.Add(new DiagnosticInfo() { StatusCode = (SOLRELIO.Common.StatusCode)StatusCode.BadNotWritable });
            }

            //get the frame
            RTSACPFrame reqFrame = _WriteFrameBuilder.BuildFrame(itemCollection);
            try
            {
                // Write to device
                RTSACPFrame resFrame = null;
                responseCode = Write(context, reqFrame, out resFrame, out diagnosticInfoResponse, itemCollection);
                // The private raw write hands back the parsed error frame through resFrame before
                // returning the device code. This loop then appends a second BadNotWritable slot
                // per item, doubling both collections. The lookup by name below still finds the
                // first set.
                if (resFrame != null && resFrame.IsErrorFrame)
                {
                    foreach (RTSACPItemValue item in itemCollection)
                    {
                        rtsACPItemResultCollection.Add(new RTSACPItemResult(item.Tag) { StatusCode = StatusCode.BadNotWritable.Code});
                        info.Add(new DiagnosticInfo() { StatusCode = (SOLRELIO.Common.StatusCode)StatusCode.BadNotWritable });
                    }
                }
                // Every item's slot gets the same response code and shares the same response
                // frame. Lookup is by tag name, so an index of -1 leaves that item unchanged.
                if (StatusCode.IsGood(responseCode) && resFrame != null && resFrame.Data != null)
                {

                    foreach (RTSACPItemValue item in itemCollection)
                    {
                        int index = rtsACPItemResultCollection.IndexOf(item.Tag.Name);
                        if (index > -1)
                        {
                            rtsACPItemResultCollection[index].StatusCode = responseCode.Code;
                            rtsACPItemResultCollection[index].ResponseFrame = resFrame;
                            info[index].StatusCode = (SOLRELIO.Common.StatusCode)responseCode;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception while writing ", ex);
            }

            return responseCode;
        }

        /// <summary>
        /// Raw call to write to RTSACP
        /// </summary>
        private StatusCode Write(OperationContext context, RTSACPFrame reqFrame, out RTSACPFrame resFrame, out DiagnosticInfo diagnosticInfo, RTSACPItemValueCollection itemCollection)
        {
            // Used for multi-item writes. Unlike the public raw write, it parses tempData and
            // encrypts regardless of the firmware flag, builds the message with the item
            // collection, and has no 0x05 or 0x06 special case.
            StatusCode responseCode = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            ChannelQuery channelQuery = new ChannelQuery() { Context = context };
            channelQuery.Delay = WriteDelay;
            channelQuery.RetryDelay = RetryDelay;
            IChannelResponse channelResponse = null;
            byte[] tempData = new byte[reqFrame.Data.Length];
            try
            {
                if (reqFrame.Function == 0x04 || reqFrame.Function == 0x02)
                {
                    Array.Copy(reqFrame.Data, 0, tempData, 0, reqFrame.Data.Length);
                    tempData = _MessageParser.ParseMessageData(tempData, reqFrame.Function);
                }

                if (EncryptionStarted)
                {
                    Log.Info("TX: Function Code:" + reqFrame.Function.ToString("X") + " Data byte: " + ConverToHexaValue(reqFrame.Data));
                    reqFrame.Data = _ECDHEncryptionDecryption.Encrypt(reqFrame.Data);
                }
                channelQuery.Data = _WriteMessageBuilder.BuildMessage(reqFrame, itemCollection);
                if (_Channel == null)
                    return responseCode;
                channelResponse = _Channel.ExecuteQuerySync(channelQuery);
                // The channel's code becomes the return value, so every non-Good case below
                // returns it unchanged.
                responseCode.Code = channelResponse.StatusCode.Code;
                diagnosticInfo = channelResponse.DiagnosticInfo;
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo(responseCode.Code);
                }
            }
            catch (ConfigurationException ex)
            {
                Log.Debug(ex.ToString() + reqFrame.Address.ToString());
                diagnosticInfo = ex.DiagnosticInfo;
                return (StatusCode)ex.StatusCode;
            }

            switch (channelResponse.StatusCode.Code)
            {
                case FDAStatusCodes.Good:
                    if (channelResponse.Data == null)
                    {
                        Log.Error("Device returned null data during write");
                        responseCode = new StatusCode(StatusCode.Bad.Code);
                    }
                    try
                    {
                        resFrame = _MessageParser.ParseMessageFrame(channelResponse.Data);
                        if (EncryptionStarted)
                        {
                            resFrame.Data = _ECDHEncryptionDecryption.DecryptData(resFrame.Data);
                            if (resFrame.Function == 0x03 || resFrame.Function == 0x04 || resFrame.Function == 0x02 || resFrame.Function == 0x01)
                            {
                                resFrame.Data = _MessageParser.ParseMessageData(resFrame.Data, resFrame.Function);
                            }
                        }
                        Log.Info("RX: Function Code:" + resFrame.Function.ToString("X") + " Data byte: " + ConverToHexaValue(resFrame.Data));
                        if (resFrame.IsErrorFrame)
                        {
                            Log.Error(" We got an RTSACP exception" + reqFrame.Address.ToString());
                            throw new ConfigurationException((uint)resFrame.ErrorCode);
                        }
                        if (reqFrame.SlaveAddress == resFrame.SlaveAddress)
                        {
                            if (reqFrame.Function == resFrame.Function)
                            {
                                // LOGIN (0x08) and RTC (0x09) need exact reply lengths. On success
                                // here the communication status is left as it was, and only a
                                // length mismatch sets Error.
                                if (resFrame.Function == 0x08)//LOGIN
                                {
                                    if (resFrame.Data.Length == 0x02)
                                    {
                                        responseCode = new StatusCode(StatusCode.Good);
                                    }
                                    else
                                    {
                                        Log.Error("Failed to get data from device.. Invalid response. Received frame data is not matching with required data");
                                        responseCode = new StatusCode(StatusCode.Bad.Code);
                                        SetCommunicationStatus(RTSCommunicationStatus.Error);
                                    }
                                }
                                else if (resFrame.Function == 0x09)//RTC
                                {
                                    if (resFrame.Data.Length == 0x00)
                                    {
                                        responseCode = new StatusCode(StatusCode.Good);
                                    }
                                    else
                                    {
                                        Log.Error("Failed to get data from device.. Invalid response. Received frame data is not matching with required data");
                                        responseCode = new StatusCode(StatusCode.Bad.Code);
                                        SetCommunicationStatus(RTSCommunicationStatus.Error);
                                    }
                                }
                                else if (reqFrame.IsWriteCommand)
                                {
                                    #region Write command response is successfull if response data is all zeros.
                                    // An all-zero reply is Good. Otherwise the reversed bytes are
                                    // read as Int16 and must equal 1. {0x00, 0x01} reads as 1 and
                                    // gives Good, {0x00, 0x02} reads as 2 and gives Bad, and
                                    // {0x01, 0x00} reads as 256 and gives Bad.
                                    if (resFrame.Data.All(item => item == 0x00))
                                        responseCode = new StatusCode(StatusCode.Good);
                                    else
                                    {
                                        byte[] byteSwap = resFrame.Data;
                                        if (BitConverter.IsLittleEndian)
                                        {
                                            //This has been added to fix the issue where Little Endian was causing the Table's a b c command to have a mismatch in data in the response.
                                            byteSwap = resFrame.Data.Reverse().ToArray();
                                        }
                                        int convertData = BitConverter.ToInt16(byteSwap, 0);
                                        if (convertData == 0x01)
                                        {
                                            responseCode = new StatusCode(StatusCode.Good);
                                        }
                                        else
                                        {
                                            responseCode = new StatusCode(StatusCode.Bad.Code);
                                        }

                                    }
                                    #endregion
                                    SetCommunicationStatus(RTSCommunicationStatus.Normal);
                                }
                                else if (StructuralComparisons.StructuralEqualityComparer.Equals(tempData, resFrame.Data))
                                {
                                    responseCode = new StatusCode(StatusCode.Good);
                                }
                                else
                                {
                                    Log.Error("Failed to get data from device.. Invalid response. Received frame data is not matching with Transfer frame data");
                                    responseCode = new StatusCode(StatusCode.Bad.Code);
                                    SetCommunicationStatus(RTSCommunicationStatus.Error);
                                }
                            }
                            else
                            {
                                Log.Error("Failed to get data from device.. Invalid response. Received frame Function code is not matching with Transfer frame Function code");
                                responseCode = new StatusCode(StatusCode.Bad.Code);
                                SetCommunicationStatus(RTSCommunicationStatus.Error);
                            }
                        }
                        else
                        {
                            Log.Error("Failed to get data from device.. Invalid response. Received frame slave address is not matching with Transfer frame slave address");
                            responseCode = new StatusCode(StatusCode.Bad.Code);
                            SetCommunicationStatus(RTSCommunicationStatus.Error);
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                        diagnosticInfo = ex.DiagnosticInfo;
                        return (StatusCode)ex.StatusCode;
                    }
                    break;
                case FDAStatusCodes.BadCommunicationError:
                    SetCommunicationStatus(RTSCommunicationStatus.Error);
                    Log.Error("Failed to write data to device.. Error Code " + channelResponse.StatusCode);
                    break;

                case FDAStatusCodes.BadTimeout:
                    SetCommunicationStatus(RTSCommunicationStatus.Error);
                    Log.Error("Failed to write data to device due to timeout.. Error Code " + channelResponse.StatusCode);
                    break;

                case (uint)StatusCodeType.ExtendedStatusCodeDataFieldEmpty:
                    SetCommunicationStatus(RTSCommunicationStatus.Error);
                    Log.Error("Failed to write data to device due to insufficient data.. Error Code " + channelResponse.StatusCode);
                    break;

                default:
                    SetCommunicationStatus(RTSCommunicationStatus.Error);
                    Log.Error("Failed to write data to device.. Error Code " + channelResponse.StatusCode);
                    break;
            }

            return responseCode;
        }

        public IHostToDeviceConverter GetHostToDeviceConvertor(string name)
        {

            // The dictionary indexer throws KeyNotFoundException for an unknown name. So the
            // ConfigurationException below only happens for a name registered with a null
            // converter, and the same holds for the other three getters.
            IHostToDeviceConverter hostToDeviceConvertor = _HostToDeviceConvertorDictionay[name];
            if (hostToDeviceConvertor == null)
            {
                throw new ConfigurationException(FDAStatusCodes.BadConfigurationError, name + " Host to Device Converter not found");
            }
            return hostToDeviceConvertor;
        }

        public IDeviceToHostConverter GetDeviceToHostConvertor(string name)
        {
            IDeviceToHostConverter deviceToHostConvertor = _DeviceToHostConvertorDictionay[name];
            if (deviceToHostConvertor == null)
            {
                throw new ConfigurationException(FDAStatusCodes.BadConfigurationError, name + " Device To Host Converter not found");
            }
            return deviceToHostConvertor;
        }

        public IReadCommand GetReadCommand(string name)
        {
            IReadCommand readCommand = _ReadCommandDictionay[name];
            if (readCommand == null)
            {
                throw new ConfigurationException(FDAStatusCodes.BadConfigurationError, name + " Read handler not found");
            }
            else
            {
                return readCommand;
            }
        }

        protected IWriteCommand GetWriteCommandForItem(string itemName)
        {
            // Chains item name to definition to WriteCommand name to registry. A null definition
            // throws when WriteCommand is read.
            RTSACPCommandDefinition rtsACPDataDefinition = _RTSACPConfiguration.GetDataItemDefinition(itemName);
            return GetWriteCommand(rtsACPDataDefinition.WriteCommand);
        }

        public IWriteCommand GetWriteCommand(string name)
        {
            IWriteCommand writeCommand = _WriteCommandDictionay[name];
            if (writeCommand == null)
            {
                throw new ConfigurationException(FDAStatusCodes.BadConfigurationError, name + " Write handler not found");
            }
            else
            {
                return writeCommand;
            }
        }

        /// <summary>
        /// Creates the task type named in the configuration, with constructor arguments (task name,
        /// this data source). The task is registered before it starts, so its ID can be looked up
        /// at once. The ID is returned in Data. An unknown task, a task without a type, or a type
        /// that is not a DPITask gives Bad.
        /// </summary>
        public override DiagnosticInfo ExecuteTask(string taskName, string exportFile)
        {
            // Activator.CreateInstance throws when the loaded type has no constructor that takes a
            // name and this data source. Such an exception propagates instead of producing the Bad
            // diagnostic.
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo()
            {
                StatusCode = StatusCode.Bad
            };

            TaskDefinition taskDefinition = this.RTSACPConfiguration.GetTaskDefinition(taskName);
            if (taskDefinition == null || string.IsNullOrEmpty(taskDefinition.Type))
                return diagnosticInfo;

            Type rtsacpTaskType = TypeLoader.LoadType(taskDefinition.Type);
            DPITask rtsacpTask = Activator.CreateInstance(rtsacpTaskType, taskDefinition.Name, this) as DPITask;
            if (rtsacpTask != null)
            {
                this._Tasks.Add(rtsacpTask);
                rtsacpTask.Start(exportFile);
                diagnosticInfo.Data = rtsacpTask.ID;
                diagnosticInfo.StatusCode = StatusCode.Good;
            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Same flow as the export-file overload, but the task is started with the device-info
        /// flag.
        /// </summary>
        public override DiagnosticInfo ExecuteTask(string taskName, bool IsExtractDeviceInfo)
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo()
            {
                StatusCode = StatusCode.Bad
            };

            TaskDefinition taskDefinition = this.RTSACPConfiguration.GetTaskDefinition(taskName);
            if (taskDefinition == null || string.IsNullOrEmpty(taskDefinition.Type))
                return diagnosticInfo;

            Type rtsacpTaskType = TypeLoader.LoadType(taskDefinition.Type);
            DPITask rtsacpTask = Activator.CreateInstance(rtsacpTaskType, taskDefinition.Name, this) as DPITask;
            if (rtsacpTask != null)
            {
                this._Tasks.Add(rtsacpTask);
                rtsacpTask.Start(IsExtractDeviceInfo);
                diagnosticInfo.Data = rtsacpTask.ID;
                diagnosticInfo.StatusCode = StatusCode.Good;
            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Same flow as the other overloads, but the task is started with no argument.
        /// </summary>
        public override DiagnosticInfo ExecuteTask(string taskName)
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo()
            {
                StatusCode = StatusCode.Bad
            };

            TaskDefinition taskDefinition = this.RTSACPConfiguration.GetTaskDefinition(taskName);
            if (taskDefinition == null || string.IsNullOrEmpty(taskDefinition.Type))
                return diagnosticInfo;

            Type rtsacpTaskType = TypeLoader.LoadType(taskDefinition.Type);

            DPITask rtsacpTask = Activator.CreateInstance(rtsacpTaskType, taskDefinition.Name, this) as DPITask;

            if (rtsacpTask != null)
            {
                this._Tasks.Add(rtsacpTask);
                rtsacpTask.Start();
                diagnosticInfo.Data = rtsacpTask.ID;
                diagnosticInfo.StatusCode = StatusCode.Good;
            }


            return diagnosticInfo;
        }

        /// <summary>
        /// Looks up the converter by data type name and converts the bytes into a fresh result
        /// item. With null data, the item's default value is returned. A missing converter or a
        /// conversion failure is logged and gives null.
        /// </summary>
        public override object GetRegisterValue(byte[] dataValueArray, string dataType)
        {
            object obj = null;
            try
            {
                IDeviceToHostConverter deviceToHostConvertor = this.GetDeviceToHostConvertor(dataType);
                RTSACPItemValueResult item = new RTSACPItemValueResult();
                if(dataValueArray!=null)
                {
                    MemoryStream memoryStream = new MemoryStream(dataValueArray);
                    deviceToHostConvertor.Convert(memoryStream, ref item);
                }
                
                obj = item.Value;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }

            return obj;
        }

        /// <summary>
        /// These three task lookups return null or 0 for an unknown ID instead of throwing.
        /// </summary>
        public override object GetData(string taskID)
        {
            DPITask task = GetTask(taskID);
            return (task == null ? null : task.GetData());
        }

        public override object GetData(string taskID, int startingIndex, int Length)
        {
            DPITask task = GetTask(taskID);
            return (task == null ? null : task.GetData(startingIndex, Length));
        }

        public override int GetDataLength(string taskID)
        {
            DPITask task = GetTask(taskID);
            return (task == null ? 0 : task.GetDataLength());
        }

        /// <summary>
        /// A task that is not found is reported as Stopped.
        /// </summary>
        public override SOLRELIOTaskStatus GetTaskStatus(string taskID)
        {
            DPITask task = GetTask(taskID);
            return (task == null ? SOLRELIOTaskStatus.Stopped : task.GetTaskStatus());
        }

        /// <summary>
        /// Returns the first task with an equal ID. A null or empty ID, or an empty or missing task
        /// list, gives null.
        /// </summary>
        public override DPITask GetTask(string taskID)
        {
            if (!string.IsNullOrEmpty(taskID) && _Tasks != null && _Tasks.Count > 0)
            {
                foreach (DPITask task in this._Tasks)
                {
                    if (task.ID == taskID)
                        return task;
                }
            }
            return null;
        }

        /// <summary>
        /// False when no task has the ID, and otherwise whatever the task's Stop returns.
        /// </summary>
        public override bool StopTask(string taskID)
        {
            DPITask task = GetTask(taskID);
            return (task != null && task.Stop());
        }

        /// <summary>
        /// Stops the task and removes it from the list. It returns true whenever the task was
        /// found, whatever Stop returned.
        /// </summary>
        public override bool CloseTask(string taskID)
        {
            DPITask task = GetTask(taskID);
            if (task != null)
            {
                task.Stop();
                _Tasks.Remove(task);

                return true;
            }
            else
                return false;
        }

        public void ObjectReadCommand(string name, IReadCommand readCommand)
        {
            // Assigning by indexer replaces any command already registered under the name.
            _ReadCommandDictionay[name] = readCommand;
        }

        /// <summary>
        /// Create a read Handler using the configuration.
        /// </summary>
        public void ObjectReadHandler(ElementTypeDefinition readCommandDefinition)
        {
            try
            {
                // A new container is made per definition, holding this instance as
                // IRTSACPDataSource. The configured target type is then resolved from it as
                // IReadCommand.
                CompactContainer container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IRTSACPDataSource), this);
                container.AddComponent("type", readCommandDefinition.TargetType);
                IReadCommand readCommand = container.Resolve<IReadCommand>("type");
                ObjectReadCommand(readCommandDefinition.Name, readCommand);
            }
            catch (Exception ex)
            {
                Log.ErrorException("ObjectReadHandler ", ex);
                // The original exception is only logged. The caller gets a plain Exception naming
                // the definition, which stops the section loop and leaves Initialize.
                throw new Exception("Could not create ReadCommand type definition for " + readCommandDefinition.Name);
            }
        }

        /// <summary>
        /// Create Read Handlers from the configuration.
        /// </summary>
        private void ObjectReadHandler()
        {
            // A missing section is logged and skipped, and Initialize carries on. Later lookups
            // for those command names then throw from the dictionary indexer.
            Section section = _RTSACPConfiguration.GetSection("readCommandSection");
            if (section == null)
            {
                Log.Error("Could not find readCommandSection in configuration");
                return;
            }
            foreach (ElementTypeDefinition readCommandSectionDefinition in section.Children)
            {
                ObjectReadHandler(readCommandSectionDefinition);
            }
        }

        public void ObjectWriteCommand(string name, IWriteCommand writeCommand)
        {
            _WriteCommandDictionay[name] = writeCommand;
        }

        /// <summary>
        /// Create a write Handler using the configuration.
        /// </summary>
        public void ObjectWriteHander(ElementTypeDefinition writeCommandDefinition)
        {
            // Same container pattern as the read handler, resolving the configured type as
            // IWriteCommand.
            try
            {
                CompactContainer container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IRTSACPDataSource), this);
                container.AddComponent("type", writeCommandDefinition.TargetType);
                IWriteCommand writeCommand = container.Resolve<IWriteCommand>("type");
                ObjectWriteCommand(writeCommandDefinition.Name, writeCommand);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception captured in ObjectWriteHander", ex);
                throw new Exception("Could not create WriteCommand type definition for " + writeCommandDefinition.Name);
            }
        }

        /// <summary>
        /// Create Write Handlers from the configuration.
        /// </summary>
        private void ObjectWriteHander()
        {
            // A missing section is logged and skipped. Writes through commands that were never
            // registered then throw at lookup.
            Section section = _RTSACPConfiguration.GetSection("writeCommandSection");
            if (section == null)
            {
                Log.Error("Could not find writeCommandSection in configuration");
                return;
            }
            foreach (ElementTypeDefinition writeCommandSectionDefinition in section.Children)
            {
                ObjectWriteHander(writeCommandSectionDefinition);
            }
        }

        public void ObjectHostToDeviceConvertor(string name, IHostToDeviceConverter hostToDeviceConvertor)
        {
            _HostToDeviceConvertorDictionay[name] = hostToDeviceConvertor;
        }

        /// <summary>
        /// Create a Host to Device converter handler.
        /// </summary>
        public void ObjectHostToDeviceConvertor(ElementTypeDefinition hostToDeviceDefinition)
        {
            try
            {
                CompactContainer container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IRTSACPDataSource), this);
                container.AddComponent("type", hostToDeviceDefinition.TargetType);
                IHostToDeviceConverter hostToDeviceConverter = container.Resolve<IHostToDeviceConverter>("type");
                // Converters are initialized before they are registered, unlike read and write
                // commands, which are registered as resolved.
                hostToDeviceConverter.Initialize();
                ObjectHostToDeviceConvertor(hostToDeviceDefinition.Name, hostToDeviceConverter);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception captured in HostToDeviceConvertor", ex);
                throw new Exception("Could not create HostToDeviceConvertor type definition for " + hostToDeviceDefinition.Name);
            }

        }

        private void ObjectHostToDeviceConvertor()
        {
            // A missing section is logged and skipped, leaving later converter lookups to throw.
            Section section = _RTSACPConfiguration.GetSection("hostToDeviceConverterSection");
            if (section == null)
            {
                Log.Error("Could not find hostToDeviceConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition hostToDeviceConvertorDefinition in section.Children)
            {
                ObjectHostToDeviceConvertor(hostToDeviceConvertorDefinition);
            }
        }

        public void ObjectDeviceToHostConverter(string name, IDeviceToHostConverter deviceToHostHandler)
        {
            _DeviceToHostConvertorDictionay[name] = deviceToHostHandler;
        }

        /// <summary>
        /// Create a Device to host converter handler.
        /// </summary>
        public void ObjectDeviceToHostConverter(ElementTypeDefinition deviceToHostDefinition)
        {
            try
            {
                CompactContainer container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IRTSACPDataSource), this);
                container.AddComponent("type", deviceToHostDefinition.TargetType);
                IDeviceToHostConverter deviceToHostConverter = container.Resolve<IDeviceToHostConverter>("type");
                // Initialized before registration. An Initialize failure is reported through the
                // catch below like a resolution failure.
                deviceToHostConverter.Initialize();
                ObjectDeviceToHostConverter(deviceToHostDefinition.Name, deviceToHostConverter);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception captured at DeviceTo Host Converters", ex);
                throw new Exception("Could not create DeviceToHost type definition for " + deviceToHostDefinition.Name);
            }
        }

        private void ObjectDeviceToHostConverter()
        {
            // A missing section is logged and skipped. GetRegisterValue then logs the failed
            // lookup and returns null.
            Section section = _RTSACPConfiguration.GetSection("deviceToHostConverterSection");
            if (section == null)
            {
                Log.Error("Could not find deviceToHostConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition deviceToHostConvertorDefinition in section.Children)
            {
                ObjectDeviceToHostConverter(deviceToHostConvertorDefinition);
            }

        }

        /// <summary>
        /// Map the itesm with in the <see cref="ItemCollection"/> to the read commands.
        /// 
        /// The keys are the read command names and each value is a list of items
        /// to be read by the respective read command.
        /// </summary>
        /// <param name="itemsToRead"> </param>
        /// <returns> </returns>
        public Dictionary<string, ItemCollection> GetReadCommandItemsMap(ItemCollection itemsToRead)
        {
            // Items whose definition is null are skipped. An item already in a group is not added
            // twice. A lookup exception is logged and the item left out.
            Dictionary<string, ItemCollection> dictionary = new Dictionary<string, ItemCollection>();

            foreach (Item item in itemsToRead)
            {
                try
                {
                    RTSACPCommandDefinition rtsACPDataDefinition = _RTSACPConfiguration.GetDataItemDefinition(item.Name);
                    ItemCollection collection = null;
                    if (rtsACPDataDefinition != null)
                    {
                        dictionary.TryGetValue(rtsACPDataDefinition.ReadCommand, out collection);
                        if (collection == null)
                        {
                            collection = new ItemCollection();
                            collection.Add(item);
                            dictionary.Add(rtsACPDataDefinition.ReadCommand, collection);
                        }
                        else
                        {
                            if (!collection.Contains(item))
                                collection.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {

                    Log.ErrorException("Error occurred at GetReadItemCollectionMap for: " + item.Name + " + " + ex.Message, ex);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Map the items within the <see cref="ItemCollection"/> to the write commands.
        /// 
        /// The keys are the write command names and each value is a list of items
        /// to be write by the respective write command.
        /// </summary>
        /// <param name="itemsToRead"> </param>
        /// <returns> </returns>
        public Dictionary<string, ItemCollection> GetWriteCommandItemsMap(ItemCollection itemsToRead)
        {
            // Unlike the read map, there is no null check here. A missing definition throws when
            // WriteCommand is read, the catch logs it, and the item is left out of the map.
            Dictionary<string, ItemCollection> dictionary = new Dictionary<string, ItemCollection>();
            foreach (Item item in itemsToRead)
            {
                try
                {
                    RTSACPCommandDefinition rtsACPDataDefinition = _RTSACPConfiguration.GetDataItemDefinition(item.Name);
                    ItemCollection collection = null;
                    dictionary.TryGetValue(rtsACPDataDefinition.WriteCommand, out collection);
                    if (collection == null)
                    {
                        collection = new ItemCollection();
                        collection.Add(item);
                        dictionary.Add(rtsACPDataDefinition.WriteCommand, collection);
                    }
                    else
                    {
                        if (!collection.Contains(item))
                            collection.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Error occurred at GetReadItemCollectionMap for: " + item.Name + " + " + ex.Message, ex);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Get all RTSACPItems from all read commands associated with provided items.
        /// </summary>
        /// <param name="readCommandItemCollectionMap"> dictionary containing read commands mapped from items to read </param>
        /// <returns>
        /// <see cref="RTSACPItemCollection"/> for given items to read.
        /// </returns>
        public RTSACPItemCollection GetRTSACPItemsFromReadCommands(Dictionary<string, ItemCollection> readCommandItemCollectionMap)
        {
            // Items from all commands are merged in map order. An item is added only when no item
            // already gathered has a Tag equal by ==, so shared registers are read once.
            RTSACPItemCollection r = new RTSACPItemCollection();

            foreach (KeyValuePair<string, ItemCollection> keyValuePair in readCommandItemCollectionMap)
            {
                IReadCommand readCommand = this.GetReadCommand(keyValuePair.Key);
                if (readCommand != null)
                {
                    RTSACPItemCollection rtsp = readCommand.GetReadCommandParameters(keyValuePair.Value);
                    foreach (RTSACPItem readCommandParameter in rtsp)
                    {
                        if (r.Find(p => p.Tag == readCommandParameter.Tag) == null)
                            r.Add(readCommandParameter);
                    }
                }
                else
                {
                    Log.Debug(string.Format("RTSACPDataSource::GetRTSACPItemCollection: ReadCommand is not found for {0} ", keyValuePair.Key));
                }
            }

            return r;
        }

        /// <summary>
        /// Sets connection properties. These properties provide information about how calls are to
        /// be made through the serial protocol. These properties can be changed after initialization
        /// in order to allow management of device configurations in a mult-plexed environment.
        /// </summary>
        /// <param name="properties"> </param>
        public override void SetConnectionParameters(NamedProperties properties)
        {
            // ADDRESS, BAUDRATE, PARITY and STOPBITS are only applied when both the new and the
            // current properties contain the key and the values differ. The comparison is made
            // against ConnectionProperties before the base call at the end. Identity is updated
            // only when it already has the key.
            if (properties.ContainsKey("ADDRESS"))
            {
                if (ConnectionProperties.ContainsKey("ADDRESS"))
                {
                    if (properties["ADDRESS"] != ConnectionProperties["ADDRESS"])
                    {
                        // Only ADDRESS also updates the Address property. Convert.ToInt32 throws
                        // for a non-numeric value before the base call runs.
                        Address = Convert.ToInt32(properties["ADDRESS"]);
                        if (Identity.ContainsKey("ADDRESS"))
                        {
                            if (Identity["ADDRESS"] != properties["ADDRESS"])
                            {
                                Identity["ADDRESS"] = properties["ADDRESS"];
                            }
                        }
                    }
                }
            }

            if (properties.ContainsKey("BAUDRATE"))
            {
                if (ConnectionProperties.ContainsKey("BAUDRATE"))
                {
                    if (properties["BAUDRATE"] != ConnectionProperties["BAUDRATE"])
                    {
                        if (Identity.ContainsKey("BAUDRATE"))
                        {
                            if (Identity["BAUDRATE"] != properties["BAUDRATE"])
                            {
                                Identity["BAUDRATE"] = properties["BAUDRATE"];
                            }
                        }
                    }
                }
            }

            if (properties.ContainsKey("PARITY"))
            {
                if (ConnectionProperties.ContainsKey("PARITY"))
                {
                    if (properties["PARITY"] != ConnectionProperties["PARITY"])
                    {
                        if (Identity.ContainsKey("PARITY"))
                        {
                            if (Identity["PARITY"] != properties["PARITY"])
                            {
                                Identity["PARITY"] = properties["PARITY"];
                            }
                        }
                    }
                }
            }

            if (properties.ContainsKey("STOPBITS"))
            {
                if (ConnectionProperties.ContainsKey("STOPBITS"))
                {
                    if (properties["STOPBITS"] != ConnectionProperties["STOPBITS"])
                    {
                        if (Identity.ContainsKey("STOPBITS"))
                        {
                            if (Identity["STOPBITS"] != properties["STOPBITS"])
                            {
                                Identity["STOPBITS"] = properties["STOPBITS"];
                            }
                        }
                    }
                }
            }

            // The password and level are overwritten only when both keys are present. A level that
            // byte.Parse rejects throws before the base call runs.
            if (properties.ContainsKey("USER_LEVEL") && properties.ContainsKey("USER_PASSWORD"))
            {
                _UserEnteredPassword = properties["USER_PASSWORD"];
                _UserLevel = byte.Parse(properties["USER_LEVEL"]);
            }
            base.SetConnectionParameters(properties);
        }

        protected override void Dispose(bool isDisposable)
        {
            // After disposal the configuration, frame builders, registries and parser are null, so
            // no read, write, lookup or task creation may run on this instance. The base class is
            // disposed last.
            if (isDisposable)
            {
                if (_RTSACPConfiguration != null)
                {
                    _RTSACPConfiguration.Dispose();
                    _RTSACPConfiguration = null;
                }
                if (_ReadFrameBuilder != null)
                {
                    _ReadFrameBuilder.Dispose();
                    _ReadFrameBuilder = null;
                }
                if (_WriteFrameBuilder != null)
                {
                    _WriteFrameBuilder.Dispose();
                    _WriteFrameBuilder = null;
                }
                if (_ReadCommandDictionay != null)
                {
                    _ReadCommandDictionay.Clear();
                    _ReadCommandDictionay = null;
                }
                if (_WriteCommandDictionay != null)
                {
                    _WriteCommandDictionay.Clear();
                    _WriteCommandDictionay = null;
                }
                if (_HostToDeviceConvertorDictionay != null)
                {
                    _HostToDeviceConvertorDictionay.Clear();
                    _HostToDeviceConvertorDictionay = null;
                }
                if (_DeviceToHostConvertorDictionay != null)
                {
                    _DeviceToHostConvertorDictionay.Clear();
                    _DeviceToHostConvertorDictionay = null;
                }
                _MessageParser = null;
                _ReadMessageBuilder = null;
                _WriteMessageBuilder = null;
            }
            base.Dispose(isDisposable);

        }
        /// <summary>
        /// Exposes the base Address through the interface. SetConnectionParameters also writes it
        /// when ADDRESS changes.
        /// </summary>
        int IRTSACPDataSource.Address { get => Address; set => Address = value; }
    }
}
