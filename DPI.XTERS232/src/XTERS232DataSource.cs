/*
 * Drives a serial device through a channel. Initialize loads the configuration, opens the channel
 * and fills four name-keyed tables of read commands, write commands and converters. It builds each
 * of those through a small container that hands it this data source. Generic reads group the
 * requested items by their configured read command, read each distinct raw device item in its own
 * frame, then let each command convert its group from the shared raw results and map them back to
 * the caller's positions. Generic writes look up each item's configured write command and delegate
 * to it, while the frame-level Read and Write methods build a message, run it synchronously on the
 * channel, parse the reply and check its header fields against the request. Tasks named in the
 * configuration are created by type, kept in the shared task list and found again by ID.
 */
namespace SOLRELIO.XTERS232
{
    #region USING DIRECTIVES...
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;
    using SOLRELIO.Definitions;
    using SOLRELIO.Network;
    using SOLRELIO.UI;
    using SOLRELIO.Util;
    using InversionOfControl;
    using ItemCollection = SOLRELIO.Data.ItemCollection;
    using ItemValueResult = SOLRELIO.Data.ItemValueResult;
    using ItemValueResultCollection = SOLRELIO.Data.ItemValueResultCollection;

    #endregion

    /// <summary>
    /// XTERS232DataSource Data Source.
    /// </summary>
    public class XTERS232DataSource : DataSource, IXTERS232DataSource
    {
        #region Data Members

        /// <summary>
        /// Status codes used by the switches on channel responses and by item results. The switches
        /// match these exact values, so a response code that is not listed falls into their default
        /// branch and is returned as received.
        /// </summary>
        private const uint GoodStatus = 0x00000000;

        private const uint BadStatus = 0x80000000;

        private const uint BadCommunicationErrorStatus = 0x80050000;

        private const uint BadTimeoutStatus = 0x800A0000;

        private const uint BadConfigurationErrorStatus = 0x80890000;

        private const uint BadInsufficientDataStatus = 0x809D0000;

        private const uint BadUnknownItemNameStatus = 0x803B0000;

        /// <summary>
        /// Supplies the data item definitions, task definitions and named sections that Initialize
        /// and the lookups read. Initialize replaces whatever a constructor stored here with a new
        /// instance loaded from ConfigurationPath.
        /// </summary>
        protected IXTERS232DeviceConfiguration _XTERS232Configuration;

        /// <summary>
        /// Both frame builders stay null until Initialize succeeds with a good channel, so the
        /// item-level Read and Write methods depend on Initialize having completed first.
        /// </summary>
        protected IXTERS232ReadRequestFrameBuilder _ReadFrameBuilder = null;

        protected IXTERS232WriteRequestFrameBuilder _WriteFrameBuilder = null;

        /// <summary>
        /// Wraps a read frame into the bytes sent on the channel. The plain read overloads pass
        /// false to BuildMessage and the address read overload passes true.
        /// </summary>
        private IXTERS232MessageBuilder _ReadMessageBuilder = new XTERS232ReadRequestMessageBuilder();

        /// <summary>
        /// Used only by the frame-level Write, always with false.
        /// </summary>
        private IXTERS232MessageBuilder _WriteMessageBuilder = new XTERS232WriteRequestMessageBuilder();

        /// <summary>
        /// Turns a reply longer than three bytes into a frame whose header fields are then compared
        /// with the request frame's.
        /// </summary>
        private IXTERS232MessageParser _MessageParser = new XTERS232ResponseMessageParser();

        /// <summary>
        /// Lookup tables keyed by the names in the configuration sections. Registration assigns
        /// through the indexer, so a repeated name replaces the earlier entry without error, and
        /// each Get method throws ConfigurationException for a name that is not present.
        /// </summary>
        private Dictionary<string, IReadCommand> _ReadCommandDictionay = new Dictionary<string, IReadCommand>();

        private Dictionary<string, IWriteCommand> _WriteCommandDictionay = new Dictionary<string, IWriteCommand>();

        private Dictionary<string, IHostToDeviceConverter> _HostToDeviceConvertorDictionay = new Dictionary<string, IHostToDeviceConverter>();

        private Dictionary<string, IDeviceToHostConverter> _DeviceToHostConvertorDictionay = new Dictionary<string, IDeviceToHostConverter>();

        private int _ChannelNumber = 0;

        #endregion Data Members

        #region Constructors
        /// <summary>
        /// Leaves ConnectionProperties, Identity and the configuration to be set later. Initialize
        /// reads ConnectionProperties for its channel lookup.
        /// </summary>
        public XTERS232DataSource()
            : base()
        {
        }
        /// <summary>
        /// XTERS232DataSource ctor
        /// </summary>
        public XTERS232DataSource(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
            // The property set is checked first, because the identity built below and the channel
            // lookup in Initialize both read it.
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");
            this.ConnectionProperties = connectionProperties;
            this.Identity = new XTERS232DeviceIdentity(connectionProperties);
            // Every identity made by this constructor is marked PhysicalDevice. The other
            // constructor keeps whatever DeviceType the passed identity carries.
            this.Identity.DeviceType = "PhysicalDevice";

        }

        /// <summary>
        /// XTERS232DataSource ctor
        /// </summary>
        /// <param name="xteRS232DeviceConfiguration">
        /// The _XTERS232Configuration.
        /// </param>
        /// <param name="deviceIdentifier"></param>
        public XTERS232DataSource(IXTERS232DeviceConfiguration xteRS232DeviceConfiguration, DeviceIdentity deviceIdentifier)
        {
            Guard.ArgumentNotNull(xteRS232DeviceConfiguration, "xteRS232DeviceConfiguration");
            Guard.ArgumentNotNull(deviceIdentifier, "deviceIdentifier");
            Log.Info("Data Source created for " + deviceIdentifier);
            // This constructor sets no ConnectionProperties of its own; it only takes the identity
            // and configuration it is given.
            base.Identity = deviceIdentifier;
            // Initialize later overwrites this configuration with a new one loaded from
            // ConfigurationPath, so this value matters only for calls made before Initialize.
            this._XTERS232Configuration = xteRS232DeviceConfiguration;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Returns the configuration held by the data source; ExecuteTask reads task definitions
        /// through it, and it is null after disposal.
        /// </summary>
        public IXTERS232DeviceConfiguration XTERS232Configuration
        {
            get
            {
                return _XTERS232Configuration;
            }
        }
        /// <summary>
        /// Gets or sets the current device address
        /// </summary>
        int IXTERS232DataSource.Address { get => Address; set => Address = value; }

        public int ChannelNumber
        {
            get
            {
                return _ChannelNumber;
            }
            set
            {
                _ChannelNumber = value;

            }
        }

        public CallingSource CallingSourceName { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets up the data source in a fixed order. It gets the channel, and only when a channel
        /// exists and the factory reported a good status does it continue. It then calls
        /// RequestChannel, loads and initializes the configuration, creates the frame builders,
        /// registers read commands, write commands, device-to-host converters and host-to-device
        /// converters, and finally calls base.LoadFDAConfiguration. Any other outcome returns the
        /// factory's diagnostic with nothing registered, so later lookups throw
        /// ConfigurationException.
        /// </summary>
        public override DiagnosticInfo Initialize()
        {
            DiagnosticInfo retResult = null;
            // Created before the channel check, so even an Initialize that stops early leaves an
            // unloaded configuration in place of any configuration given to the constructor.
            this._XTERS232Configuration = new XTERS232DeviceConfiguration();
            // retResult comes back through the out parameter. A non-null channel with a null or
            // bad retResult still skips all of the setup below.
            this._Channel = ChannelFactory.GetChannel(new OperationContext(), this.ConnectionProperties, out retResult);
            if (this._Channel != null)
            {
                if (retResult != null && StatusCode.IsGood(retResult.StatusCode))
                {
                    this._Channel.RequestChannel(this as IDataSource);

                    // Load must come before Initialize, and both must come before the
                    // registrations, which read named sections of the loaded configuration.
                    this._XTERS232Configuration.Load(base.ConfigurationPath);

                    this._XTERS232Configuration.Initialize();

                    this._ReadFrameBuilder = new XTERS232ReadRequestFrameBuilder(this);
                    this._WriteFrameBuilder = new XTERS232WriteRequestFrameBuilder(this);
                    // Commands are registered first, then converters, which are initialized as
                    // they are registered. Each step throws a plain Exception on the first
                    // definition it cannot build; nothing here catches it, so the remaining steps
                    // and LoadFDAConfiguration are skipped.
                    this.ObjectReadHandler();
                    this.ObjectWriteHander();
                    this.ObjectDeviceToHostConverter();
                    this.ObjectHostToDeviceConvertor();
                    base.LoadFDAConfiguration();
                }
            }
            return retResult;
        }
        /// <summary>
        /// Looks the name up in the dictionary by exact match. A null name makes TryGetValue throw
        /// ArgumentNullException, and a missing name throws ConfigurationException with
        /// BadConfigurationErrorStatus. The three lookups that follow use the same pattern.
        /// </summary>
        public IHostToDeviceConverter GetHostToDeviceConvertor(string name)
        {
            IHostToDeviceConverter hostToDeviceConvertor;
            _HostToDeviceConvertorDictionay.TryGetValue(name, out hostToDeviceConvertor);
            if (hostToDeviceConvertor == null)
            {
                throw new ConfigurationException(BadConfigurationErrorStatus, name + " Host to Device Converter not found");
            }
            return hostToDeviceConvertor;
        }
        public IDeviceToHostConverter GetDeviceToHostConvertor(string name)
        {
            IDeviceToHostConverter deviceToHostConvertor;
            _DeviceToHostConvertorDictionay.TryGetValue(name, out deviceToHostConvertor);
            if (deviceToHostConvertor == null)
            {
                throw new ConfigurationException(BadConfigurationErrorStatus, name + " Device To Host Converter not found");
            }
            return deviceToHostConvertor;
        }
        /// <summary>
        /// Both generic Read overloads and GetXTERS232ItemsFromReadCommands call this outside any
        /// catch, so an unregistered command name aborts the whole read with this exception.
        /// </summary>
        public IReadCommand GetReadCommand(string name)
        {
            IReadCommand readCommand;
            this._ReadCommandDictionay.TryGetValue(name, out readCommand);
            if (readCommand == null)
            {
                throw new ConfigurationException(BadConfigurationErrorStatus, name + " Read handler not found");
            }
            return readCommand;
        }
        /// <summary>
        /// Maps an item name to the write command name in its data definition, then to the
        /// registered command. The second lookup throws ConfigurationException for an unregistered
        /// name, which both generic Write overloads catch per item.
        /// </summary>
        protected IWriteCommand GetWriteCommandForItem(string itemName)
        {
            XTERS232CommandDefinition commandDefinition = this._XTERS232Configuration.GetDataItemDefinition(itemName);
            return this.GetWriteCommand(commandDefinition.WriteCommand);
        }
        public IWriteCommand GetWriteCommand(string name)
        {
            IWriteCommand writeCommand;
            this._WriteCommandDictionay.TryGetValue(name, out writeCommand);
            if (writeCommand == null)
            {
                throw new ConfigurationException(BadConfigurationErrorStatus, name + " Write handler not found");
            }
            return writeCommand;
        }
        #region XTERS232 - Public Read Write Operations
        /// <summary>
        /// Wraps the item in a one-element collection and returns the first entry of each output.
        /// The collection overload adds one result and one diagnostic per item before it reads, so
        /// index 0 exists whenever that call returns.
        /// </summary>
        public StatusCode Read(OperationContext context, XTERS232Item item, out XTERS232ItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = new StatusCode(BadStatus);
            result = null;
            diagnosticInfo = null;
            XTERS232ItemCollection items = new XTERS232ItemCollection();
            DiagnosticInfoCollection infoCollection = null;
            XTERS232ItemValueResultCollection resultCollection = null;
            items.Add(item);
            statusCode = Read(context, items, out resultCollection, out infoCollection);
            // The diagnostic returned is the placeholder the collection read created, not the
            // diagnostic of the underlying frame read.
            diagnosticInfo = infoCollection[0];
            result = resultCollection[0];
            return statusCode;
        }

        /// <summary>
        /// Creates one result and one empty diagnostic per input item up front, then sends each
        /// item in its own request frame. For a good reply, the item's value is the first
        /// Tag.Length bytes of the response data; a failed read or a shorter reply leaves Value
        /// null. The returned status is that of the last request, and the diagnostics stay as the
        /// empty ones created here because each frame read's info is not stored.
        /// </summary>
        public virtual StatusCode Read(OperationContext context, XTERS232ItemCollection itemCollection, out XTERS232ItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection)
        {
            StatusCode statusCode = StatusCode.Bad;
            infoCollection = new DiagnosticInfoCollection();
            resultCollection = new XTERS232ItemValueResultCollection();

            foreach (XTERS232Item item in itemCollection)
            {
                resultCollection.Add(new XTERS232ItemValueResult(item.Tag));
                infoCollection.Add(new DiagnosticInfo());
            }

            List<XTERS232ItemCollection> requests = new List<XTERS232ItemCollection>();
            XTERS232ItemCollection xTERS232ItemCollection = null;
            // Each request collection holds exactly one item, so the slicing loop below always
            // starts at offset 0. Grouping several items into one frame would rely on itemStart
            // advancing by each Tag.Length.
            foreach (XTERS232Item item in itemCollection)
            {
                xTERS232ItemCollection = new XTERS232ItemCollection();
                requests.Add(xTERS232ItemCollection);
                xTERS232ItemCollection.Add(item);
            }

            foreach (XTERS232ItemCollection requestCollection in requests)
            {
                DiagnosticInfo info = null;
                XTERS232Frame resFrame = null;
                XTERS232Frame reqFrame = null;
                try
                {
                    // Only ConfigurationException is caught around building and reading; any other
                    // exception ends the whole call, and the results built so far are not
                    // returned.
                    reqFrame = this._ReadFrameBuilder.BuildFrame(requestCollection);
                    statusCode = this.Read(context, reqFrame, out resFrame, out info);

                    if (StatusCode.IsGood(statusCode) && resFrame != null && resFrame.Data != null)
                    {
                        int itemStart = 0;
                        foreach (XTERS232Item item in requestCollection)
                        {
                            MemoryStream ms = null;
                            try
                            {
                                //Load only the required data
                                ms = new MemoryStream(resFrame.Data, itemStart, item.Tag.Length);
                                // For example, a Tag.Length of 4 against 6 data bytes copies bytes
                                // 0 to 3. Against 2 bytes, the MemoryStream constructor throws
                                // ArgumentException before this line; that exception is logged and
                                // leaves ms null.
                                itemStart += item.Tag.Length;
                            }
                            catch (Exception ex)
                            {
                                Log.ErrorException("Item Tag : " + item.Tag, ex);
                            }
                            // Write the data from bytes to items.
                            XTERS232ItemValueResult res = resultCollection[resultCollection.IndexOf(item.Tag.Name)];
                            // ToArray copies the sliced bytes, so the stored value does not share
                            // the response buffer.
                            res.Value = ms == null ? null : ms.ToArray();
                        }
                    }
                }
                catch (ConfigurationException e)
                {
                    Log.ErrorException("Failed to Read Data:", e);
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Same flow as the overload without an address: group by read command, read the raw items,
        /// each from addressToRead, then let each read command convert them.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos, int addressToRead)
        {
            StatusCode statusCode = StatusCode.Bad;
            Guard.ArgumentNotNull(itemsToRead, "itemsToRead");
            // Both arrays are sized to the request. Slots for items whose definition lookup fails
            // in GetReadCommandItemsMap are never filled and stay null.
            values = new ItemValueResult[itemsToRead.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];
            // Divide the itemsToread into collections based on read command
            Dictionary<string, ItemCollection> readCommandItemCollectionMap = this.GetReadCommandItemsMap(itemsToRead);

            // get xters232 items from all the read commands
            XTERS232ItemCollection xTERS232ItemCollection = this.GetXTERS232ItemsFromReadCommands(readCommandItemCollectionMap);

            XTERS232ItemValueResultCollection resultCollection = new XTERS232ItemValueResultCollection();
            DiagnosticInfoCollection infoCollection = new DiagnosticInfoCollection();

            // read all the xters232 items from device, each one in its own frame for addressToRead
            foreach (XTERS232Item item in xTERS232ItemCollection)
            {
                // A value is copied only when the read is good and the response data holds at
                // least Tag.Length bytes. Otherwise it stays null; with 3 data bytes for a 4-byte
                // tag, for example, it stays null without any exception, because the length is
                // checked before slicing.
                XTERS232ItemValueResult result = new XTERS232ItemValueResult(item.Tag);
                XTERS232Frame resFrame = null;
                DiagnosticInfo info = null;
                // The frame is built for addressToRead and sent through the address overload of
                // Read, which builds its message with true. Nothing in this loop catches
                // exceptions, so a failure in building or reading reaches the caller.
                if (StatusCode.IsGood(this.Read(context, this._ReadFrameBuilder.BuildFrame(item, addressToRead), out resFrame, out info, addressToRead))
                    && resFrame != null && resFrame.Data != null && resFrame.Data.Length >= item.Tag.Length)
                    result.Value = new MemoryStream(resFrame.Data, 0, item.Tag.Length).ToArray();
                resultCollection.Add(result);
                // Each diagnostic is a fresh empty one and the read's info is dropped. Results are
                // appended in the same order as xTERS232ItemCollection, which is the order the
                // read commands' parameters were collected.
                infoCollection.Add(new DiagnosticInfo());
            }

            // The conversion stage matches the non-address generic Read: each command gets all raw
            // results, converts its own group, and the outputs land at the caller's indexes.
            foreach (KeyValuePair<string, ItemCollection> kvPair in readCommandItemCollectionMap)
            {
                ItemValueResultCollection keyValResults = null;
                DiagnosticInfoCollection keyValInfos = null;
                // GetReadCommand and readCommand.Read run outside the try below, so an exception
                // from either ends the call.
                IReadCommand readCommand = this.GetReadCommand(kvPair.Key);
                // set read result to the read command to convert them into system items
                readCommand.SetReadResult(resultCollection, infoCollection);

                statusCode = readCommand.Read(context, kvPair.Value, out keyValResults, out keyValInfos);
                try
                {
                    foreach (var item in kvPair.Value)
                    {
                        int requestIndex = itemsToRead.IndexOf(item);
                        int groupIndex = kvPair.Value.IndexOf(item);
                        // The status rules are the same as in the non-address generic Read further
                        // down.
                        if (keyValResults[groupIndex].Value == null && statusCode.Code == GoodStatus)
                            statusCode.Code = BadConfigurationErrorStatus;
                        if (keyValResults[groupIndex].Value != null &&
                            keyValResults[groupIndex].StatusCode != GoodStatus &&
                            statusCode.Code == GoodStatus)
                            statusCode.Code = keyValResults[groupIndex].StatusCode.Code;
                        //Set the item to the result
                        values.SetValue(keyValResults[groupIndex], requestIndex);
                        diagnosticInfos.SetValue(keyValInfos[groupIndex], requestIndex);
                    }
                }
                catch (Exception e)
                {
                    Log.ErrorException("Failed to load Item in keyvaluePair", e);
                }
            }

            return statusCode;
        }
        /// <summary>
        /// Sends one read request synchronously and judges the reply. The response code becomes the
        /// status first. A Good code is then kept only if the reply is longer than three bytes,
        /// parses, and matches the request's STX, ConstantZero, ReadWriteOperation, ObjMSB, ObjLSB
        /// and ETX in that order; the first mismatch is logged and turned into BadStatus. A
        /// response with no status code returns StatusCode.Bad with an empty diagnostic, and
        /// resFrame is set whenever parsing succeeds, even if a header check then fails.
        /// </summary>
        public StatusCode Read(OperationContext context, XTERS232Frame reqFrame, out XTERS232Frame resFrame, out DiagnosticInfo diagnosticInfo)
        {

            StatusCode statusCode = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            // Read timing comes from the base ReadDelay and RetryDelay; the write paths use
            // WriteDelay instead.
            IChannelQuery query = new ChannelQuery()
            {
                Context = context,
                Delay = base.ReadDelay,
                RetryDelay = base.RetryDelay
            };
            // The message is built before the channel check, so with a null channel the builder
            // still runs, and the method then returns Bad with a null resFrame.
            query.Data = _ReadMessageBuilder.BuildMessage(reqFrame, false);

            if (this._Channel == null)
                return statusCode;

            IChannelResponse response = this._Channel.ExecuteQuerySync(query);
            
            if (response.StatusCode != null)
            {
                // The response code is copied before the switch, so error codes reach the caller
                // as received. Only the Good case below replaces it.
                statusCode.Code = response.StatusCode.Code;
                diagnosticInfo = response.DiagnosticInfo;
                // Falls back to a diagnostic that carries the response code when the channel
                // supplies none.
                if (response.DiagnosticInfo == null)
                    diagnosticInfo = new DiagnosticInfo(statusCode);
                switch (response.StatusCode.Code)
                {
                    #region STATUS CODE GOOD
                    case GoodStatus:
                        {
                            // A Good code with null data, or with three bytes or fewer (for
                            // example a 3-byte reply), reports SetCommunicationStatus(1) and
                            // returns BadStatus without calling the parser.
                            if (response.Data == null)  
                            {
                                this.SetCommunicationStatus(1);
                                statusCode = new StatusCode(BadStatus);
                            }
                            else if (response.Data != null && response.Data.Length <= 3)
                            {
                                this.SetCommunicationStatus(1);
                                statusCode = new StatusCode(BadStatus);
                            }
                            else
                            {
                                try
                                {
                                    resFrame = this._MessageParser.Parse(response.Data);
                                    // Only header fields are compared here; the data bytes are not
                                    // checked against the request.
                                    if (reqFrame.STX == resFrame.STX)
                                    {
                                        if (reqFrame.ConstantZero == resFrame.ConstantZero)
                                        {
                                            if (reqFrame.ReadWriteOperation == resFrame.ReadWriteOperation)
                                            {
                                                if (reqFrame.ObjMSB == resFrame.ObjMSB)
                                                {
                                                    if (reqFrame.ObjLSB == resFrame.ObjLSB)
                                                    {
                                                        if (reqFrame.ETX == resFrame.ETX)
                                                        {
                                                            statusCode = new StatusCode(GoodStatus);
                                                        }
                                                        else
                                                        {
                                                            Log.Error("Failed to get data from device.. Invalid response. Received frame ETX is not matching with Transfer frame ETX");
                                                            statusCode = new StatusCode(BadStatus);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Log.Error("Failed to get data from device.. Invalid response. Received frame ObjLSB is not matching with Transfer frame ObjLSB");
                                                        statusCode = new StatusCode(BadStatus);
                                                    }
                                                }
                                                else
                                                {
                                                    Log.Error("Failed to get data from device.. Invalid response. Received frame ObjMSB is not matching with Transfer frame ObjMSB");
                                                    statusCode = new StatusCode(BadStatus);
                                                }
                                            }
                                            else
                                            {
                                                Log.Error("Failed to get data from device.. Invalid response. Received frame Read Operation is not matching with Transfer frame Read Operation");
                                                statusCode = new StatusCode(BadStatus);
                                            }
                                        }
                                        else
                                        {
                                            Log.Error("Failed to get data from device.. Invalid response. Received frame ConstantZero is not matching with Transfer frame ConstantZero");
                                            statusCode = new StatusCode(BadStatus);
                                        }
                                    }
                                    else
                                    {
                                        Log.Error("Failed to get data from device.. Invalid response. Received frame STX is not matching with Transfer frame STX");
                                        statusCode = new StatusCode(BadStatus);
                                    }
                                    // SetCommunicationStatus(0) runs once the comparisons finish,
                                    // whether they matched or not. It is skipped only when parsing
                                    // or a comparison throws.
                                    this.SetCommunicationStatus(0);
                                }
                                catch (Exception ex)
                                {
                                    // Any exception from parsing or comparing is logged with the
                                    // thread ID and method name and becomes BadStatus. resFrame
                                    // stays null if Parse itself threw.
                                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message, ex);
                                    statusCode = new StatusCode(BadStatus);
                                }
                            }
                            break;
                        }
                    #endregion
                    #region STATUS CODE ERROR
                    // The three listed error codes report communication status 1 and keep the
                    // received code. Any other code goes to default without changing the
                    // communication status.
                    case BadCommunicationErrorStatus:
                        {
                            this.SetCommunicationStatus(1);

                            break;
                        }
                    case BadTimeoutStatus:
                        {
                            this.SetCommunicationStatus(1);
                            break;
                        }
                    case BadInsufficientDataStatus:
                        {
                            this.SetCommunicationStatus(1);
                            break;
                        }
                    #endregion

                    default:
                        {
                            break;
                        }
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Sends the same request and runs the same validation as the three-argument read, with two
        /// differences. When ignoreCommunicationStatus is true, the failure-side
        /// SetCommunicationStatus(1) calls are skipped, and a 30 ms sleep follows every response
        /// that carries a status code. A parsed reply still reports 0 regardless of the flag.
        /// </summary>
        public StatusCode Read(OperationContext context, XTERS232Frame reqFrame, bool ignoreCommunicationStatus, out XTERS232Frame resFrame, out DiagnosticInfo diagnosticInfo)
        {

            StatusCode statusCode = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            IChannelQuery query = new ChannelQuery()
            {
                Context = context,
                Delay = base.ReadDelay,
                RetryDelay = base.RetryDelay
            };
            query.Data = _ReadMessageBuilder.BuildMessage(reqFrame, false);

            if (this._Channel == null)
                return statusCode;

            IChannelResponse response = this._Channel.ExecuteQuerySync(query);
            
            if (response.StatusCode != null)
            {
                statusCode.Code = response.StatusCode.Code;
                diagnosticInfo = response.DiagnosticInfo;
                if (response.DiagnosticInfo == null)
                    diagnosticInfo = new DiagnosticInfo(statusCode);
                // Blocks the calling thread for 30 ms before the reply is examined, for every
                // response with a status code, whether good or bad.
                Thread.Sleep(30);
                switch (response.StatusCode.Code)
                {
                    #region STATUS CODE GOOD
                    case GoodStatus:
                        {
                            if (response.Data == null)  
                            {
                                if (!ignoreCommunicationStatus)
                                {
                                    this.SetCommunicationStatus(1);
                                }
                                statusCode = new StatusCode(BadStatus);
                            }
                            else if (response.Data != null && response.Data.Length <= 3)
                            {
                                if (!ignoreCommunicationStatus)
                                {
                                    this.SetCommunicationStatus(1);
                                }
                                statusCode = new StatusCode(BadStatus);
                            }
                            else
                            {
                                try
                                {
                                    resFrame = this._MessageParser.Parse(response.Data);
                                    if (reqFrame.STX == resFrame.STX)
                                    {
                                        if (reqFrame.ConstantZero == resFrame.ConstantZero)
                                        {
                                            if (reqFrame.ReadWriteOperation == resFrame.ReadWriteOperation)
                                            {
                                                if (reqFrame.ObjMSB == resFrame.ObjMSB)
                                                {
                                                    if (reqFrame.ObjLSB == resFrame.ObjLSB)
                                                    {
                                                        if (reqFrame.ETX == resFrame.ETX)
                                                        {
                                                            statusCode = new StatusCode(GoodStatus);
                                                        }
                                                        else
                                                        {
                                                            Log.Error("Failed to get data from device.. Invalid response. Received frame ETX is not matching with Transfer frame ETX");
                                                            statusCode = new StatusCode(BadStatus);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Log.Error("Failed to get data from device.. Invalid response. Received frame ObjLSB is not matching with Transfer frame ObjLSB");
                                                        statusCode = new StatusCode(BadStatus);
                                                    }
                                                }
                                                else
                                                {
                                                    Log.Error("Failed to get data from device.. Invalid response. Received frame ObjMSB is not matching with Transfer frame ObjMSB");
                                                    statusCode = new StatusCode(BadStatus);
                                                }
                                            }
                                            else
                                            {
                                                Log.Error("Failed to get data from device.. Invalid response. Received frame Read Operation is not matching with Transfer frame Read Operation");
                                                statusCode = new StatusCode(BadStatus);
                                            }
                                        }
                                        else
                                        {
                                            Log.Error("Failed to get data from device.. Invalid response. Received frame ConstantZero is not matching with Transfer frame ConstantZero");
                                            statusCode = new StatusCode(BadStatus);
                                        }
                                    }
                                    else
                                    {
                                        Log.Error("Failed to get data from device.. Invalid response. Received frame STX is not matching with Transfer frame STX");
                                        statusCode = new StatusCode(BadStatus);
                                    }
                                    // Not governed by the flag: a parsed reply reports 0 even when
                                    // failure reports are suppressed.
                                    this.SetCommunicationStatus(0);
                                }
                                catch (Exception ex)
                                {
                                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message, ex);
                                    statusCode = new StatusCode(BadStatus);
                                }
                            }
                            break;
                        }
                    #endregion
                    #region STATUS CODE ERROR
                    case BadCommunicationErrorStatus:
                        {
                            if(!ignoreCommunicationStatus) this.SetCommunicationStatus(1);
                            break;
                        }
                    case BadTimeoutStatus:
                        {
                            if(!ignoreCommunicationStatus) this.SetCommunicationStatus(1);
                            break;
                        }
                    case BadInsufficientDataStatus:
                        {
                            if(!ignoreCommunicationStatus) this.SetCommunicationStatus(1);
                            break;
                        }
                    #endregion

                    default:
                        {
                            break;
                        }
                }
            }
            else
            {
                // Reached when the channel returns no status code. statusCode stays
                // StatusCode.Bad, yet with the flag set the communication status is reported as 0.
                if(ignoreCommunicationStatus)
                {
                    this.SetCommunicationStatus(0);
                }
            }
            return statusCode;
        }

        /// <summary>
        /// The address generic Read uses this variant. The message is built with true, and each
        /// failure path writes reqFrame.Data into its log text. Status handling and communication
        /// status reporting are the same as in the three-argument read.
        /// </summary>
        public StatusCode Read(OperationContext context, XTERS232Frame reqFrame, out XTERS232Frame resFrame, out DiagnosticInfo diagnosticInfo, int addressToRead)
        {

            StatusCode statusCode = StatusCode.Bad;
            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            IChannelQuery query = new ChannelQuery()
            {
                Context = context,
                Delay = base.ReadDelay,
                RetryDelay = base.RetryDelay
            };
            query.Data = _ReadMessageBuilder.BuildMessage(reqFrame, true);

            if (this._Channel == null)
                return statusCode;

            IChannelResponse response = this._Channel.ExecuteQuerySync(query);
            
            if (response.StatusCode != null)
            {
                statusCode.Code = response.StatusCode.Code;
                diagnosticInfo = response.DiagnosticInfo;
                if (response.DiagnosticInfo == null)
                    diagnosticInfo = new DiagnosticInfo(statusCode);
                switch (response.StatusCode.Code)
                {
                    #region STATUS CODE GOOD
                    case GoodStatus:
                        {
                            if (response.Data == null)  
                            {
                                Log.Error("Failed to get data from device for address " + reqFrame.Data?.ToString() + " .. Null data error");
                                this.SetCommunicationStatus(1);
                                statusCode = new StatusCode(BadStatus);
                            }
                            else if (response.Data != null && response.Data.Length <= 3)
                            {
                                this.SetCommunicationStatus(1);
                                Log.Error("Failed to get data from device for address " + reqFrame.Data?.ToString() + " .. Insufficient data error. Data received " + response.Data.Length.ToString());
                                statusCode = new StatusCode(BadStatus);
                            }
                            else
                            {
                                try
                                {
                                    resFrame = this._MessageParser.Parse(response.Data);
                                    if (reqFrame.STX == resFrame.STX)
                                    {
                                        if (reqFrame.ConstantZero == resFrame.ConstantZero)
                                        {
                                            if (reqFrame.ReadWriteOperation == resFrame.ReadWriteOperation)
                                            {
                                                if (reqFrame.ObjMSB == resFrame.ObjMSB)
                                                {
                                                    if (reqFrame.ObjLSB == resFrame.ObjLSB)
                                                    {
                                                        if (reqFrame.ETX == resFrame.ETX)
                                                        {
                                                            statusCode = new StatusCode(GoodStatus);
                                                        }
                                                        else
                                                        {
                                                            Log.Error("Failed to get data from device.. Invalid response. Received frame ETX is not matching with Transfer frame ETX");
                                                            statusCode = new StatusCode(BadStatus);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Log.Error("Failed to get data from device.. Invalid response. Received frame ObjLSB is not matching with Transfer frame ObjLSB");
                                                        statusCode = new StatusCode(BadStatus);
                                                    }
                                                }
                                                else
                                                {
                                                    Log.Error("Failed to get data from device.. Invalid response. Received frame ObjMSB is not matching with Transfer frame ObjMSB");
                                                    statusCode = new StatusCode(BadStatus);
                                                }
                                            }
                                            else
                                            {
                                                Log.Error("Failed to get data from device.. Invalid response. Received frame Read Operation is not matching with Transfer frame Read Operation");
                                                statusCode = new StatusCode(BadStatus);
                                            }
                                        }
                                        else
                                        {
                                            Log.Error("Failed to get data from device.. Invalid response. Received frame ConstantZero is not matching with Transfer frame ConstantZero");
                                            statusCode = new StatusCode(BadStatus);
                                        }
                                    }
                                    else
                                    {
                                        Log.Error("Failed to get data from device.. Invalid response. Received frame STX is not matching with Transfer frame STX");
                                        statusCode = new StatusCode(BadStatus);
                                    }
                                    this.SetCommunicationStatus(0);
                                }
                                catch (Exception ex)
                                {
                                    Log.ErrorException(string.Format("Exception while parsing XTERS232 frame data, for address {0}", reqFrame.Data), ex);
                                    statusCode = new StatusCode(BadStatus);
                                }
                            }
                            break;
                        }
                    #endregion
                    #region STATUS CODE ERROR
                    case BadCommunicationErrorStatus:
                        {
                            this.SetCommunicationStatus(1);
                            // Each error code writes its own log entry, and so does the default
                            // branch. No branch here changes the received code.
                            Log.Error("Failed to get data from device for address " + reqFrame.Data?.ToString() + " .. Error Code " + response.StatusCode.ToString());
                            break;
                        }
                    case BadTimeoutStatus:
                        {
                            this.SetCommunicationStatus(1);
                            Log.Error("Failed to get data from device for address " + reqFrame.Data?.ToString() + " due to timeout.. Error Code " + response.StatusCode.ToString());
                            break;
                        }
                    case BadInsufficientDataStatus:
                        {
                            this.SetCommunicationStatus(1);
                            Log.Error("Failed to get data from device for address " + reqFrame.Data?.ToString() + " due to insufficient data.. Error Code " + response.StatusCode.ToString());
                            break;
                        }
                    #endregion

                    default:
                        {
                            Log.Error("Failed to get data from device for address " + reqFrame.Data?.ToString() + " .. Error Code " + response.StatusCode.ToString());
                            break;
                        }
                }
            }
            return statusCode;

        }
        /// <summary>
        /// Builds the write frame outside the try, so an exception from the builder reaches the
        /// caller, while everything after it is caught. The result starts as BadStatus with the
        /// request frame attached and becomes Good only when the frame write returns a good status.
        /// The response frame is attached whenever the frame write returns, whether it succeeded or
        /// not.
        /// </summary>
        public StatusCode Write(OperationContext context, XTERS232ItemValue item, out XTERS232ItemResult result, out DiagnosticInfo info)
        {
            // This initial Good is always replaced, either by the frame write's status or by the
            // catch.
            StatusCode statusCode = StatusCode.Good;
            info = null;
            result = new XTERS232ItemResult(item.Tag, BadStatus);
            XTERS232Frame reqFrame = this._WriteFrameBuilder.BuildFrame(item);
            result.RequestFrame = reqFrame;
            try
            {
                XTERS232Frame resFrame = null;
                statusCode = this.Write(context, reqFrame, out resFrame, out info);
                result.ResponseFrame = resFrame;

                if (StatusCode.IsGood(statusCode))
                {
                    result.StatusCode = GoodStatus;
                }
            }
            catch (Exception e)
            {
                Log.ErrorException("Exception while writing ", e);
                // Any exception marks both the item result and the returned status as bad, so a
                // write that throws never reports Good.
                result.StatusCode = StatusCode.Bad.Code;
                statusCode = new StatusCode(BadStatus);
            }
            return statusCode;
        }


        /// <summary>
        /// Identical to the overload above except that the frame is built for addressToWrite. The
        /// frame-level Write still builds the message with false.
        /// </summary>
        public StatusCode Write(OperationContext context, XTERS232ItemValue item, out XTERS232ItemResult result, out DiagnosticInfo info, int addressToWrite)
        {
            StatusCode statusCode = StatusCode.Good;
            info = null;
            result = new XTERS232ItemResult(item.Tag, BadStatus);
            XTERS232Frame reqFrame = this._WriteFrameBuilder.BuildFrame(item, addressToWrite);
            result.RequestFrame = reqFrame;
            try
            {
                XTERS232Frame resFrame = null;
                statusCode = this.Write(context, reqFrame, out resFrame, out info);
                result.ResponseFrame = resFrame;

                if (StatusCode.IsGood(statusCode))
                {
                    result.StatusCode = GoodStatus;
                }
            }
            catch (Exception e)
            {
                Log.ErrorException("Exception while writing ", e);
                result.StatusCode = StatusCode.Bad.Code;
                statusCode = new StatusCode(BadStatus);
            }
            return statusCode;
        }

        /// <summary>
        /// Writes the items one object at a time; result and diagnostic i belong to item i. Returns
        /// Good when every write is good, else the status of the first failed write.
        /// </summary>
        public StatusCode Write(OperationContext context, XTERS232ItemValueCollection itemCollection, out XTERS232ItemResultCollection resultCollection, out DiagnosticInfoCollection infoCollection)
        {
            StatusCode statusCode = StatusCode.Good;
            resultCollection = new XTERS232ItemResultCollection();
            infoCollection = new DiagnosticInfoCollection();
            foreach (XTERS232ItemValue item in itemCollection)
            {
                XTERS232ItemResult result;
                DiagnosticInfo info;
                StatusCode itemStatus = this.Write(context, item, out result, out info);
                resultCollection.Add(result);
                // When no diagnostic comes back, one carrying the item's status is used instead,
                // so infoCollection always has one entry per item.
                infoCollection.Add(info ?? new DiagnosticInfo(itemStatus));
                if (StatusCode.IsGood(statusCode) && !StatusCode.IsGood(itemStatus))
                {
                    statusCode = itemStatus;
                }
            }
            return statusCode;
        }
        #endregion

        /// <summary>
        /// The task type comes from the configuration and is constructed with (task name, this data
        /// source). A missing definition, a missing type, or a type that is not a DPITask
        /// returns Bad, and no task is registered.
        /// </summary>
        public override DiagnosticInfo ExecuteTask(string taskName, string exportFile)
        {
            DiagnosticInfo result = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            TaskDefinition taskDefinition = this.XTERS232Configuration.GetTaskDefinition(taskName);
            if (taskDefinition == null || string.IsNullOrEmpty(taskDefinition.Type))
                return result;
            Type taskType = TypeLoader.LoadType(taskDefinition.Type);
            // Activator needs a constructor that accepts the task name and this data source. A
            // missing match throws MissingMethodException, which is not caught here.
            DPITask task = Activator.CreateInstance(taskType, new object[] { taskDefinition.Name, this }) as DPITask;
            if (task != null)
            {
                // The task joins the shared list before Start, so it stays registered even if
                // Start throws.
                this._Tasks.Add(task);
                task.Start(exportFile);
                // Callers pass this ID to GetData, GetTaskStatus, StopTask and CloseTask.
                result.Data = task.ID;
                result.StatusCode = StatusCode.Good;
            }
            return result;
        }

        /// <summary>
        /// Same steps as the export-file overload, but Start receives the IsExtractDeviceInfo flag.
        /// </summary>
        public override DiagnosticInfo ExecuteTask(string taskName, bool IsExtractDeviceInfo)
        {
            DiagnosticInfo result = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            TaskDefinition taskDefinition = this.XTERS232Configuration.GetTaskDefinition(taskName);
            if (taskDefinition == null || string.IsNullOrEmpty(taskDefinition.Type))
                return result;
            Type taskType = TypeLoader.LoadType(taskDefinition.Type);
            DPITask task = Activator.CreateInstance(taskType, new object[] { taskDefinition.Name, this }) as DPITask;
            if (task != null)
            {
                this._Tasks.Add(task);
                task.Start(IsExtractDeviceInfo);
                result.Data = task.ID;
                result.StatusCode = StatusCode.Good;
            }
            return result;
        }
        #region XTERS232 - Main Implementations
        /// <summary>
        /// Sends one write request and judges the reply. Only ConfigurationException is caught,
        /// from the message build, the query or the parser, and its own status and diagnostic are
        /// then returned. A Good reply is handled in one of three ways: null data gives BadStatus,
        /// and a quick-write command is judged by its first byte alone. Any other reply of three
        /// bytes or fewer gives BadInsufficientDataStatus, and a longer one is parsed and checked
        /// field by field like the reads.
        /// </summary>
        public StatusCode Write(OperationContext context, XTERS232Frame reqFrame, out XTERS232Frame resFrame, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;

            resFrame = null;
            diagnosticInfo = new DiagnosticInfo();
            IChannelQuery query = new ChannelQuery()
            {
                Context = context,
                Delay = base.WriteDelay,
                RetryDelay = base.RetryDelay
            };
            IChannelResponse response = null;
            try
            {
                query.Data = _WriteMessageBuilder.BuildMessage(reqFrame, false);
                response = this._Channel.ExecuteQuerySync(query);
                // A missing status code is replaced on both the response and statusCode with
                // StatusCode.Bad's code, so the switch below can still read response.StatusCode
                // and dispatches on that value.
                if (response.StatusCode == null)
                {
                    response.StatusCode = statusCode.Code = StatusCode.Bad.Code;
                }
                else
                {
                    statusCode.Code = response.StatusCode.Code;
                }
                diagnosticInfo = response.DiagnosticInfo;
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo(statusCode.Code);
                }
            }
            catch (ConfigurationException ex)
            {
                diagnosticInfo = ex.DiagnosticInfo;
                return ex.StatusCode;
            }
            switch (response.StatusCode.Code)
            {
                #region STATUS CODE GOOD
                case GoodStatus:
                    {
                        if(response.Data == null)
                        {
                            Log.Error("Device returned null data during write");
                            statusCode = new StatusCode(BadStatus);
                        }
                        else if (reqFrame.ObjMSB == (byte)XTERS232MeterObjects.QuickWriteMSB
                            && (reqFrame.ObjLSB == (byte)DeviceCommands.COMMAND_0 || 
                            reqFrame.ObjLSB == (byte)DeviceCommands.COMMAND_1 ||
                            reqFrame.ObjLSB == (byte)DeviceCommands.COMMAND_2 || 
                            reqFrame.ObjLSB == (byte)DeviceCommands.COMMAND_3 ||
                            reqFrame.ObjLSB == (byte)DeviceCommands.COMMAND_4 ||
                            reqFrame.ObjLSB == (byte)DeviceCommands.COMMAND_5 ||
                            reqFrame.ObjLSB == (byte)DeviceCommands.COMMAND_7))
                        {
                            // Quick writes have an ObjMSB of QuickWriteMSB and an ObjLSB of
                            // COMMAND_0 to COMMAND_5 or COMMAND_7; COMMAND_6 is not in the list.
                            // The reply is not parsed: Good requires the first data byte to equal
                            // 0x06, and resFrame then holds just that byte. The three-byte minimum
                            // does not apply on this path.
                            if (response.Data[0] == 0x06)
                            {
                                resFrame = new XTERS232Frame();
                                resFrame.Data = new byte[1];
                                resFrame.Data[0] = response.Data[0];
                                statusCode = new StatusCode(GoodStatus);
                            }
                            else
                            {
                                statusCode = new StatusCode(BadStatus);
                            }
                        }
                        else if (response.Data != null && response.Data.Length <= 3)
                        {
                            Log.Error("Device returned insufficient data during write Response length : " + response.Data.Length.ToString());
                            // Unlike the reads, a short reply on the write path returns
                            // BadInsufficientDataStatus rather than BadStatus; a 3-byte reply, for
                            // example, ends here.
                            statusCode = new StatusCode(BadInsufficientDataStatus);
                        }
                        else
                        {
                            try
                            {
                                // These checks mirror the reads, with ReadWriteOperation compared
                                // against the request's operation. Only ConfigurationException
                                // from the parser is caught, and its status is returned directly.
                                resFrame = this._MessageParser.Parse(response.Data);
                                if (reqFrame.STX == resFrame.STX)
                                {
                                    if (reqFrame.ConstantZero == resFrame.ConstantZero)
                                    {
                                        if (reqFrame.ReadWriteOperation == resFrame.ReadWriteOperation)
                                        {
                                            if (reqFrame.ObjMSB == resFrame.ObjMSB)
                                            {
                                                if (reqFrame.ObjLSB == resFrame.ObjLSB)
                                                {
                                                    if (reqFrame.ETX == resFrame.ETX)
                                                    {
                                                        statusCode = new StatusCode(GoodStatus);
                                                    }
                                                    else
                                                    {
                                                        Log.Error("Failed to get data from device.. Invalid response. Received frame ETX is not matching with Transfer frame ETX");
                                                        statusCode = new StatusCode(BadStatus);
                                                    }
                                                }
                                                else
                                                {
                                                    Log.Error("Failed to get data from device.. Invalid response. Received frame ObjLSB is not matching with Transfer frame ObjLSB");
                                                    statusCode = new StatusCode(BadStatus);
                                                }
                                            }
                                            else
                                            {
                                                Log.Error("Failed to get data from device.. Invalid response. Received frame data length is not correct");
                                                statusCode = new StatusCode(BadStatus);
                                            }
                                        }
                                        else
                                        {
                                            Log.Error("Failed to get data from device.. Invalid response. Received frame Write Operation is not matching with Transfer frame Write Operation");
                                            statusCode = new StatusCode(BadStatus);
                                        }
                                    }
                                    else
                                    {
                                        Log.Error("Failed to get data from device.. Invalid response. Received frame ConstantZero is not matching with Transfer frame ConstantZero");
                                        statusCode = new StatusCode(BadStatus);
                                    }
                                }
                                else
                                {
                                    Log.Error("Failed to get data from device.. Invalid response. Received frame STX is not matching with Transfer frame STX");
                                    statusCode = new StatusCode(BadStatus);
                                }
                            }
                            catch (ConfigurationException ex)
                            {
                                diagnosticInfo = ex.DiagnosticInfo;
                                return ex.StatusCode;
                            }
                        }
                        break;
                    }
                #endregion
                #region STATUS CODE ERROR
                // Error codes only write a log entry and keep the received code. The frame-level
                // write path never calls SetCommunicationStatus.
                case BadCommunicationErrorStatus:
                    {
                        Log.Error("Failed to write data to device.. Error Code " + response.StatusCode.ToString());
                        break;
                    }
                case BadTimeoutStatus:
                    {
                        Log.Error("Failed to write data to device due to timeout.. Error Code " + response.StatusCode.ToString());
                        break;
                    }
                case BadInsufficientDataStatus:
                    {
                        Log.Error("Failed to write data to device due to insufficient data.. Error Code " + response.StatusCode.ToString());
                        break;
                    }
                #endregion

                default:
                    {
                        Log.Error("Failed to write data to device.. Error Code " + response.StatusCode.ToString());
                        break;
                    }
            }
            return statusCode;
        }


        /// <summary>
        /// Sends caller-built bytes through ExecuteFreeFrameQuerySync and hands back the raw reply
        /// with no parsing or header checks. On Good, a non-null reply is returned as responseFrame
        /// along with the received status; null data gives BadStatus and a null responseFrame.
        /// </summary>
        public StatusCode Write(OperationContext context, byte[] requestFrame, out byte[] responseFrame, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;

            diagnosticInfo = new DiagnosticInfo();
            IChannelQuery query = new ChannelQuery()
            {
                Context = context,
                Delay = base.WriteDelay,
                RetryDelay = base.RetryDelay
            };
            IChannelResponse response = null;
            responseFrame = null;

            try
            {
                // The bytes go to the channel without passing through any message builder.
                query.Data = requestFrame;
                response = this._Channel.ExecuteFreeFrameQuerySync(query);
                if (response.StatusCode == null)
                {
                    // Unlike the frame write, a missing status code here is recorded as
                    // BadTimeoutStatus on both the response and the returned status, so the switch
                    // logs it through the timeout case.
                    response.StatusCode = statusCode.Code = BadTimeoutStatus;
                }
                else
                {
                    statusCode.Code = response.StatusCode.Code;
                }
                diagnosticInfo = response.DiagnosticInfo;
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo(statusCode.Code);
                }
            }
            catch (ConfigurationException ex)
            {
                diagnosticInfo = ex.DiagnosticInfo;
                return ex.StatusCode;
            }
            switch (response.StatusCode.Code)
            {

                #region STATUS CODE GOOD
                case GoodStatus:
                    {
                        if (response.Data == null)
                        {
                            Log.Error("Device returned null data during write");
                            statusCode = new StatusCode(BadStatus);
                        }
                        else
                        {
                            responseFrame = response.Data;
                        }
                        break;
                    }
                #endregion
                #region STATUS CODE ERROR
                case BadCommunicationErrorStatus:
                    {
                        Log.Error("Failed to write data to device.. Error Code " + response.StatusCode.ToString());
                        break;
                    }
                case BadTimeoutStatus:
                    {
                        Log.Error("Failed to write data to device due to timeout.. Error Code " + response.StatusCode.ToString());
                        break;
                    }
                case BadInsufficientDataStatus:
                    {
                        Log.Error("Failed to write data to device due to insufficient data.. Error Code " + response.StatusCode.ToString());
                        break;
                    }
                #endregion

                default:
                    {
                        Log.Error("Failed to write data to device.. Error Code " + response.StatusCode.ToString());
                        break;
                    }
            }
            return statusCode;
        }

        #endregion

        /// <summary>
        /// Same steps as the other ExecuteTask overloads, with Start called without arguments.
        /// </summary>
        public override DiagnosticInfo ExecuteTask(string taskName)
        {
            DiagnosticInfo result = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            TaskDefinition taskDefinition = this.XTERS232Configuration.GetTaskDefinition(taskName);
            if (taskDefinition == null || string.IsNullOrEmpty(taskDefinition.Type))
                return result;
            Type taskType = TypeLoader.LoadType(taskDefinition.Type);
            DPITask task = Activator.CreateInstance(taskType, new object[] { taskDefinition.Name, this }) as DPITask;
            if (task != null)
            {
                this._Tasks.Add(task);
                task.Start();
                result.Data = task.ID;
                result.StatusCode = StatusCode.Good;
            }
            return result;
        }

        /// <summary>
        /// Each task accessor looks the task up by ID. When it is not found, the accessors return
        /// null, 0 or false.
        /// </summary>
        public override object GetData(string taskID)
        {
            DPITask task = this.GetTask(taskID);
            return task == null ? null : task.GetData();
        }

        /// <summary>
        /// startingIndex and Length are passed to the task as given; no range check is made here.
        /// </summary>
        public override object GetData(string taskID, int startingIndex, int Length)
        {
            DPITask task = this.GetTask(taskID);
            return task == null ? null : task.GetData(startingIndex, Length);
        }

        public override int GetDataLength(string taskID)
        {
            DPITask task = this.GetTask(taskID);
            return task == null ? 0 : task.GetDataLength();
        }

        /// <summary>
        /// An unknown task ID returns the default SOLRELIOTaskStatus value.
        /// </summary>
        public override SOLRELIOTaskStatus GetTaskStatus(string taskID)
        {
            DPITask task = this.GetTask(taskID);
            return task == null ? default(SOLRELIOTaskStatus) : task.GetTaskStatus();
        }

        /// <summary>
        /// Searches the shared task list linearly by exact ID. A null or empty ID, or a null or
        /// empty list, returns null, and the first task with a matching ID wins.
        /// </summary>
        public override DPITask GetTask(string taskID)
        {
            if (!string.IsNullOrEmpty(taskID) && this._Tasks != null && this._Tasks.Count > 0)
            {
                foreach (DPITask task in this._Tasks)
                {
                    if (task.ID == taskID)
                        return task;
                }
            }
            return null;
        }

        public override bool StopTask(string taskID)
        {
            DPITask task = this.GetTask(taskID);
            return task != null && task.Stop();
        }

        /// <summary>
        /// Stops the task before removing it and ignores the result of Stop. It returns true
        /// whenever the ID was found, so a task whose Stop returns false is still removed.
        /// </summary>
        public override bool CloseTask(string taskID)
        {
            DPITask task = this.GetTask(taskID);
            if (task != null)
            {
                task.Stop();
                this._Tasks.Remove(task);
                return true;
            }
            else
                return false;
        }

        public void ObjectReadCommand(string name, IReadCommand readCommand)
        {
            _ReadCommandDictionay[name] = readCommand;
        }

        /// <summary>
        /// Builds a read command from its configured TargetType through a fresh container for each
        /// definition. This data source is registered as the IXTERS232DataSource instance, keyed by
        /// ToString, so the resolved type can be given it. Any failure is logged with the original
        /// exception and rethrown as a plain Exception that names the definition, without the
        /// original as inner exception.
        /// </summary>
        public void ObjectReadHandler(ElementTypeDefinition readCommandDefinition)
        {
            try
            {
                CompactContainer container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IXTERS232DataSource), this);
                container.AddComponent("type", readCommandDefinition.TargetType);
                IReadCommand readCommand = container.Resolve<IReadCommand>("type");
                this.ObjectReadCommand(readCommandDefinition.Name, readCommand);
            }
            catch (Exception e)
            {
                Log.ErrorException("ObjectReadHandler ", e);
                throw new Exception("Could not create ReadCommand type definition for " + readCommandDefinition.Name);
            }
        }

        /// <summary>
        /// A missing section is logged and skipped, leaving the table empty, and Initialize
        /// continues. Any later lookup of a read command then throws ConfigurationException.
        /// </summary>
        private void ObjectReadHandler()
        {
            Section readCommandSection = this._XTERS232Configuration.GetSection("readCommandSection");
            if (readCommandSection == null)
            {
                Log.Error("Could not find readCommandSection in configuration");
                return;
            }

            // The foreach casts each child to ElementTypeDefinition, so a child of another type
            // throws InvalidCastException, which Initialize does not catch.
            foreach (ElementTypeDefinition typeDefinition in readCommandSection.Children)
            {
                this.ObjectReadHandler(typeDefinition);
            }
        }

        public void ObjectWriteCommand(string name, IWriteCommand writeCommand)
        {
            _WriteCommandDictionay[name] = writeCommand;
        }

        /// <summary>
        /// Uses the same container steps as ObjectReadHandler. Like read commands, write commands
        /// get no Initialize call before registration.
        /// </summary>
        public void ObjectWriteHander(ElementTypeDefinition writeCommandDefinition)
        {
            try
            {
                CompactContainer container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IXTERS232DataSource), this);
                container.AddComponent("type", writeCommandDefinition.TargetType);
                IWriteCommand writeCommand = container.Resolve<IWriteCommand>("type");
                this.ObjectWriteCommand(writeCommandDefinition.Name, writeCommand);
            }
            catch (Exception e)
            {
                Log.ErrorException("Exception captured in ObjectWriteHander", e);
                throw new Exception("Could not create WriteCommand type definition for " + writeCommandDefinition.Name);
            }
        }

        /// <summary>
        /// A missing write section is logged and leaves the write table empty; each generic Write
        /// then records a ConfigurationException per item.
        /// </summary>
        private void ObjectWriteHander()
        {
            Section writeCommandSection = this._XTERS232Configuration.GetSection("writeCommandSection");
            if (writeCommandSection == null)
            {
                Log.Error("Could not find writeCommandSection in configuration");
                return;
            }
            foreach(ElementTypeDefinition typeDefinition in writeCommandSection.Children)
            {
                this.ObjectWriteHander(typeDefinition);
            }
        }

        public void ObjectHostToDeviceConvertor(string name, IHostToDeviceConverter hostToDeviceConvertor)
        {
            _HostToDeviceConvertorDictionay[name] = hostToDeviceConvertor;
        }

        /// <summary>
        /// Unlike the command handlers, a converter has Initialize called after it is resolved and
        /// before it is registered. A converter whose Initialize throws is therefore never
        /// registered, and the whole Initialize of the data source stops.
        /// </summary>
        public void ObjectHostToDeviceConvertor(ElementTypeDefinition hostToDeviceDefinition)
        {
            try
            {
                CompactContainer container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IXTERS232DataSource), this);
                container.AddComponent("type", hostToDeviceDefinition.TargetType);
                IHostToDeviceConverter hostToDeviceConvertor = container.Resolve<IHostToDeviceConverter>("type");
                hostToDeviceConvertor.Initialize();
                this.ObjectHostToDeviceConvertor(hostToDeviceDefinition.Name, hostToDeviceConvertor);
            }
            catch (Exception e)
            {
                Log.ErrorException("Exception captured in HostToDeviceConvertor", e);
                throw new Exception("Could not create HostToDeviceConvertor type definition for " + hostToDeviceDefinition.Name);
            }
        }

        /// <summary>
        /// A missing converter section is logged and leaves that table empty;
        /// GetHostToDeviceConvertor then throws for every name.
        /// </summary>
        private void ObjectHostToDeviceConvertor()
        {
            Section hostToDeviceConverSection = this._XTERS232Configuration.GetSection("hostToDeviceConverterSection");
            if (hostToDeviceConverSection == null)
            {
                Log.Error("Could not find hostToDeviceConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition typeDefinition in hostToDeviceConverSection.Children)
            {
                this.ObjectHostToDeviceConvertor(typeDefinition);
            }
        }

        public void ObjectDeviceToHostConverter(string name, IDeviceToHostConverter deviceToHostHandler)
        {
            _DeviceToHostConvertorDictionay[name] = deviceToHostHandler;
        }

        /// <summary>
        /// Same steps as the host-to-device converter registration, including the Initialize call
        /// before registration.
        /// </summary>
        public void ObjectDeviceToHostConverter(ElementTypeDefinition deviceToHostDefinition)
        {
            try
            {
                CompactContainer container = new CompactContainer();
                container.AddComponentInstance(this.ToString(), typeof(IXTERS232DataSource), this);
                container.AddComponent("type", deviceToHostDefinition.TargetType);
                IDeviceToHostConverter deviceToHostConvertor = container.Resolve<IDeviceToHostConverter>("type");
                deviceToHostConvertor.Initialize();
                this.ObjectDeviceToHostConverter(deviceToHostDefinition.Name, deviceToHostConvertor);
            }
            catch (Exception e)
            {
                Log.ErrorException("Exception captured at DeviceTo Host Converters", e);
                throw new Exception("Could not create DeviceToHost type definition for " + deviceToHostDefinition.Name);
            }
        }

        /// <summary>
        /// As with the other sections, absence is logged and the device-to-host table stays empty.
        /// </summary>
        private void ObjectDeviceToHostConverter()
        {
            Section deviceToHostConverSection = this._XTERS232Configuration.GetSection("deviceToHostConverterSection");
            if (deviceToHostConverSection == null)
            {
                Log.Error("Could not find deviceToHostConverterSection in configuration");
                return;
            }

            foreach (ElementTypeDefinition typeDefinition in deviceToHostConverSection.Children)
            {
                this.ObjectDeviceToHostConverter(typeDefinition);
            }
        }

        /// <summary>
        /// Groups the requested items by the ReadCommand named in each item's data definition. For
        /// example, items A and C defined with R1 and B defined with R2, requested as A, B, C, A,
        /// give R1: [A, C] and R2: [B]; the repeated A is dropped by Contains. An item whose
        /// definition lookup or key insertion throws is logged and left out, so its slot in the
        /// caller's results stays null. The later loops visit the groups in the dictionary's
        /// enumeration order.
        /// </summary>
        public Dictionary<string, ItemCollection> GetReadCommandItemsMap(ItemCollection itemsToRead)
        {
            Dictionary<string, ItemCollection> readCommandItemCollectionMap = new Dictionary<string, ItemCollection>();
            foreach (Item item in itemsToRead)
            {
                try
                {
                    XTERS232CommandDefinition commandDefinition = _XTERS232Configuration.GetDataItemDefinition(item.Name);
                    ItemCollection itemColletction = null;
                    readCommandItemCollectionMap.TryGetValue(commandDefinition.ReadCommand, out itemColletction);
                    if (itemColletction == null)
                    {
                        itemColletction = new ItemCollection();
                        itemColletction.Add(item);
                        readCommandItemCollectionMap.Add(commandDefinition.ReadCommand, itemColletction);
                    }
                    else
                    {
                        if (!itemColletction.Contains(item))
                            itemColletction.Add(item);
                    }
                }
                catch (Exception e)
                {
                    Log.ErrorException("Error occurred at GetReadItemCollectionMap for: " + item.Name + " + " + e.Message, e);
                }
            }

            return readCommandItemCollectionMap;
        }

        /// <summary>
        /// Collects the raw device items that every read command needs for its group. It keeps the
        /// first item for each Tag, compared with ==, so a tag shared by several commands is read
        /// from the device only once. An unregistered command name throws ConfigurationException
        /// from GetReadCommand.
        /// </summary>
        public XTERS232ItemCollection GetXTERS232ItemsFromReadCommands(Dictionary<string, ItemCollection> readCommandItemCollectionMap)
        {
            XTERS232ItemCollection itemCollection = new XTERS232ItemCollection();
            foreach (KeyValuePair<string, ItemCollection> kvPair in readCommandItemCollectionMap)
            {
                IReadCommand readCommand = this.GetReadCommand(kvPair.Key);
                if (readCommand != null)
                {
                    XTERS232ItemCollection readCommandParameters = readCommand.GetReadCommandParameters(kvPair.Value);
                    foreach (XTERS232Item readCommandParameter in readCommandParameters)
                    {
                        if (itemCollection.Find(delegate(XTERS232Item p)
                        { return p.Tag == readCommandParameter.Tag; }) == null)
                            itemCollection.Add(readCommandParameter);
                    }
                }
                else
                {
                    Log.Debug(string.Format("XTERS232DataSource::GetXTERS232ItemCollection: ReadCommand is not found for {0} ", kvPair.Key));
                }
            }
            return itemCollection;
        }

        #region Public Read-Write Operation

        /// <summary>
        /// Reads items in three stages: group them by read command, read every distinct raw device
        /// item once through the collection read, then let each command convert its group from the
        /// shared raw results. Converted results and diagnostics are written at each item's index
        /// in itemsToRead, and items with no usable definition keep null slots.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {
            StatusCode statusCode = StatusCode.Bad;
           
            Guard.ArgumentNotNull(itemsToRead, "itemsToRead");
            values = new ItemValueResult[itemsToRead.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];

            // Divide the itemsToread into collections based on read command
            Dictionary<string, ItemCollection> readCommandItemCollectionMap = this.GetReadCommandItemsMap(itemsToRead);

            // get xters232 items from all the read commands
            XTERS232ItemCollection xTERS232ItemCollection = this.GetXTERS232ItemsFromReadCommands(readCommandItemCollectionMap);

            // The raw read's own status is discarded. A failed raw read shows up only as null
            // values, which the commands then convert.
            XTERS232ItemValueResultCollection resultCollection = null;
            DiagnosticInfoCollection infoCollection = null;

            // read all the xters232 items from device
            this.Read(context, xTERS232ItemCollection, out resultCollection, out infoCollection);

            foreach (KeyValuePair<string, ItemCollection> kvPair in readCommandItemCollectionMap)
            {
                ItemValueResultCollection keyValResults = null;
                DiagnosticInfoCollection keyValInfos = null;
                // SetReadResult gives each command the whole raw result set before its Read, so
                // every command sees all raw items, not only the ones for its own group.
                IReadCommand readCommand = this.GetReadCommand(kvPair.Key);
                // set read result to the read command to convert them into system items
                readCommand.SetReadResult(resultCollection, infoCollection);

                // Each group's status replaces statusCode, and that group's items can then
                // downgrade it.
                statusCode = readCommand.Read(context, kvPair.Value, out keyValResults, out keyValInfos);
                try
                {
                    foreach (var item in kvPair.Value)
                    {
                        // IndexOf returns the first match, so for an item requested twice only its
                        // first slot is filled.
                        int requestIndex = itemsToRead.IndexOf(item);
                        int groupIndex = kvPair.Value.IndexOf(item);
                        // While statusCode is Good, a null converted value turns it into
                        // BadConfigurationErrorStatus, and a non-null value with a non-Good status
                        // copies that status. Once statusCode is no longer Good, later items in
                        // the group leave it alone. For example, a group status of Good with items
                        // X (value, Good) and Y (null) gives BadConfigurationErrorStatus.
                        if (keyValResults[groupIndex].Value == null && statusCode.Code == GoodStatus)
                            statusCode.Code = BadConfigurationErrorStatus;
                        if (keyValResults[groupIndex].Value != null && 
                            keyValResults[groupIndex].StatusCode != GoodStatus && 
                            statusCode.Code == GoodStatus)
                            statusCode.Code = keyValResults[groupIndex].StatusCode.Code;
                        //Set the item to the result
                        values.SetValue(keyValResults[groupIndex], requestIndex);
                        diagnosticInfos.SetValue(keyValInfos[groupIndex], requestIndex);
                    }
                }
                catch (Exception e)
                {
                    // An exception while mapping, such as a command returning fewer results than
                    // its group holds, is logged and skips the rest of that group only.
                    Log.ErrorException("Failed to load Item in keyvaluePair", e);
                }
            }

            return statusCode;
        }       

        /// <summary>
        /// Writes each item through the write command configured for its name and stores the result
        /// and diagnostic at the item's index in itemsToWrite, skipping indexes outside the
        /// caller's arrays. A ConfigurationException leaves a null result, which the second pass
        /// replaces with BadUnknownItemNameStatus; other exceptions reach the caller. The returned
        /// status is the first null or non-Good result in array order, and if every entry is Good
        /// it is the status of the last write command that ran.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Bad;
            foreach (ItemValue item in itemsToWrite)
            {
                ItemResult result = null;
                DiagnosticInfo info = null;
                try
                {
                    IWriteCommand writeCommand = this.GetWriteCommandForItem(item.Name);
                    statusCode = writeCommand.Write(context, item, out result, out info);
                }
                catch (ConfigurationException e)
                {
                    Log.Error(e + item.Name);
                    info = e.DiagnosticInfo;
                }

                // IndexOf finds the first equal item, so a repeated item writes its result into
                // the first slot again.
                int resultindex = itemsToWrite.IndexOf(item);
                if (resultindex != -1 && resultindex < results.Length)
                {
                    results[resultindex] = result;
                }
                if (resultindex != -1 && resultindex < diagnosticInfoCollection.Length)
                {
                    diagnosticInfoCollection[resultindex] = info;
                }
            }
            // Fills only the null slots that belong to an item. Slots beyond itemsToWrite.Count
            // stay null and are caught by the next loop.
            foreach (ItemValue setting in itemsToWrite)
            {
                int resultindex = itemsToWrite.IndexOf(setting);
                if (resultindex != -1 && resultindex < results.Length)
                {
                    if (results[resultindex] == null)
                    {
                        ItemResult nullResult = new ItemResult(new ItemIdentifier(setting.Name));
                        nullResult.StatusCode = BadUnknownItemNameStatus;
                        results[resultindex] = nullResult;
                    }
                }
            }

            // For example, two items with a three-slot results array leave slot 2 null. Unless
            // slot 0 or 1 is non-Good, the call then returns BadUnknownItemNameStatus.
            foreach (ItemResult result in results)
            {
                if (result == null)
                {
                    statusCode.Code = BadUnknownItemNameStatus;
                    break;
                }
                else if (result != null && result.StatusCode != GoodStatus)
                {
                    statusCode.Code = result.StatusCode.Code;
                    break;
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Makes the same three passes as the overload above, with addressToWrite passed to each
        /// write command.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfoCollection, int addressToWrite)
        {
            StatusCode statusCode = StatusCode.Bad;
            foreach (ItemValue item in itemsToWrite)
            {
                ItemResult result = null;
                DiagnosticInfo info = null;
                try
                {
                    IWriteCommand writeCommand = this.GetWriteCommandForItem(item.Name);
                    statusCode = writeCommand.Write(context, item, out result, out info, addressToWrite);
                }
                catch (ConfigurationException e)
                {
                    Log.Error(e + item.Name);
                    info = e.DiagnosticInfo;
                }

                int resultindex = itemsToWrite.IndexOf(item);
                if (resultindex != -1 && resultindex < results.Length)
                {
                    results[resultindex] = result;
                }
                if (resultindex != -1 && resultindex < diagnosticInfoCollection.Length)
                {
                    diagnosticInfoCollection[resultindex] = info;
                }
            }
            foreach (ItemValue setting in itemsToWrite)
            {
                int resultindex = itemsToWrite.IndexOf(setting);
                if (resultindex != -1 && resultindex < results.Length)
                {
                    if (results[resultindex] == null)
                    {
                        ItemResult nullResult = new ItemResult(new ItemIdentifier(setting.Name));
                        nullResult.StatusCode = BadUnknownItemNameStatus;
                        results[resultindex] = nullResult;
                    }
                }
            }

            foreach (ItemResult result in results)
            {
                if (result == null)
                {
                    statusCode.Code = BadUnknownItemNameStatus;
                    break;
                }
                else if (result != null && result.StatusCode != GoodStatus)
                {
                    statusCode.Code = result.StatusCode.Code;
                    break;
                }
            }
            return statusCode;
        }
        #endregion
        /// <summary>
        /// Acts on a key only when it is present in both the new properties and the current
        /// ConnectionProperties with a different value; a key missing from the current set is
        /// ignored. Identity entries are updated only when the identity already has the key. The
        /// base call runs last, after Address and Identity reflect the change.
        /// </summary>
        public override void SetConnectionParameters(NamedProperties properties)
        {
            if (properties.ContainsKey("ADDRESS") && ConnectionProperties.ContainsKey("ADDRESS") && properties["ADDRESS"] != ConnectionProperties["ADDRESS"])
            {
                // Convert.ToInt32 throws for non-numeric text. For example, a current ADDRESS of 3
                // and a new ADDRESS of 5 set Address to 5 and the identity's ADDRESS to 5 before
                // the base call.
                this.Address = Convert.ToInt32(properties["ADDRESS"]);
                if (this.Identity.ContainsKey("ADDRESS") && Identity["ADDRESS"] != properties["ADDRESS"]) 
                {
                    this.Identity["ADDRESS"] = properties["ADDRESS"];

                }
            }

            // BAUDRATE, PARITY and STOPBITS change only the identity here; everything else is left
            // to the base call.
            if (properties.ContainsKey("BAUDRATE") && ConnectionProperties.ContainsKey("BAUDRATE") && properties["BAUDRATE"] != ConnectionProperties["BAUDRATE"])
            {
                if (this.Identity.ContainsKey("BAUDRATE") && Identity["BAUDRATE"] != properties["BAUDRATE"])
                {
                    this.Identity["BAUDRATE"] = properties["BAUDRATE"];
                }
            }

            if (properties.ContainsKey("PARITY") && ConnectionProperties.ContainsKey("PARITY") && properties["PARITY"] != ConnectionProperties["PARITY"])
            {
                if (this.Identity.ContainsKey("PARITY") && Identity["PARITY"] != properties["PARITY"])
                {
                    this.Identity["PARITY"] = properties["PARITY"];
                }
            }

            if (properties.ContainsKey("STOPBITS") && ConnectionProperties.ContainsKey("STOPBITS") && properties["STOPBITS"] != ConnectionProperties["STOPBITS"])
            {
                if (this.Identity.ContainsKey("STOPBITS") && Identity["STOPBITS"] != properties["STOPBITS"])
                {
                    this.Identity["STOPBITS"] = properties["STOPBITS"];
                }
            }
            base.SetConnectionParameters(properties);
        }

        /// <summary>
        /// Releases the configuration and both frame builders, clears and nulls the four tables,
        /// and drops the message builders and parser before the base disposal. After this, lookups,
        /// registrations and frame reads or writes hit null references, so the instance must not be
        /// reused.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // The configuration is cast to IDisposable, so its type must implement that
                // interface or the cast throws InvalidCastException.
                if (_XTERS232Configuration != null)
                {
                    ((IDisposable)_XTERS232Configuration).Dispose();
                    _XTERS232Configuration = null;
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

                if (this._ReadCommandDictionay != null)
                {
                    this._ReadCommandDictionay.Clear();
                    this._ReadCommandDictionay = null;
                }

                if (this._WriteCommandDictionay != null)
                {
                    this._WriteCommandDictionay.Clear();
                    this._WriteCommandDictionay = null;
                }

                if (this._HostToDeviceConvertorDictionay != null)
                {
                    this._HostToDeviceConvertorDictionay.Clear();
                    this._HostToDeviceConvertorDictionay = null;
                }

                if (this._DeviceToHostConvertorDictionay != null)
                {
                    this._DeviceToHostConvertorDictionay.Clear();
                    this._DeviceToHostConvertorDictionay = null;
                }

                this._MessageParser = null;

                this._ReadMessageBuilder = null;

                this._WriteMessageBuilder = null;

            }
            base.Dispose(isDisposable);
        }
        #endregion
    }
}
