/*
 * Discovers HART instruments behind one or more multiplexers on a connection and keeps the
 * inherited DeviceList in step with what answers. PollDevice walks the configured mux address
 * range and wakes each mux with an identity read. It asks ScanMux how many instruments that mux
 * reports, then reads a unique address and a loop number for each one. Every loop that maps to a
 * configured channel goes through PollChannel, SetDeviceIdentityValue and FindTransmitters, which
 * identify the instrument, look it up through GetDeviceInformation and replace any older record
 * through AddDeviceList. Most methods share _StatusCode, _ValueResultCollection, _ItemsToRead and
 * _OperationContext: each read leaves its outcome there for the caller to inspect, so the order of
 * reads matters. Stop sets _IsStop, which the loops check after their reads, and COMPortError
 * records a diagnostic and disconnects whenever a read returns one of two port-level status codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.HART;
using SOLRELIO.Network;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Reflection;

namespace PRINENOR.Hart
{
    /// <summary>
    /// HART Mux Finder
    /// </summary>
    public class VAHartMuxDeviceFinder : HartDeviceFinder
    {
        /// <summary>
        /// Status code
        /// </summary>
        private StatusCode _StatusCode = StatusCode.Bad;

        /// <summary>
        /// Results collection
        /// </summary>
        private ItemValueResultCollection _ValueResultCollection;

        /// <summary>
        /// Operation context
        /// </summary>
        private OperationContext _OperationContext = new OperationContext { NumberOfRetry = 0 };

        /// <summary>
        /// Diagnostic info
        /// </summary>
        private DiagnosticInfo _DiagnosticInfo = new DiagnosticInfo();

        /// <summary>
        /// Diagnostic info collection
        /// </summary>
        private DiagnosticInfoCollection _DiagnosticInfoCollection;

        /// <summary>
        /// Items
        /// </summary>
        private ItemCollection _ItemsToRead;

        /// <summary>
        /// MuxDeviceTypeCode 
        /// </summary>
        private int _MuxDeviceTypeCode;

        /// <summary>
        /// MuxManufactureId
        /// </summary>
        private int _MuxManufactureId;

        /// <summary>
        /// MuxHartDeviceId
        /// </summary>
        private long _MuxHartDeviceId;

        /// <summary>
        /// Mux reset count
        /// </summary>
        private int _MuxResetCount;

        /// <summary>
        /// Polling Method
        /// </summary>
        protected override void PollDevice()
        {
            // ADDRESSSET holds the configured channel numbers. Its first entry becomes the data
            // source address for the wake-up reads, so the set must parse to at least one entry or
            // the [0] index below throws.
            string connectionProperty = string.Empty;
            ConnectionProperties.TryGetValue("ADDRESSSET", out connectionProperty);
            _DeviceAddressList = ParseToStringList(Convert.ToString(connectionProperty));
            _DataSource.Address = _DeviceAddressList[0];
            // _MuxCount counts the mux addresses that answered during this pass. It starts again
            // from zero here and goes up once for each responding mux.
            _MuxCount = 0;

            // From here on _DeviceAddressList holds the mux address range, not the channel set.
            // The same field is reused for both lists, which is why the channel set is parsed
            // again wherever channels are walked.
            string muxAddressRange = string.Empty;
            ConnectionProperties.TryGetValue("MUXADDRESSRANGE", out muxAddressRange);
            _DeviceAddressList = ParseToStringList(Convert.ToString(muxAddressRange));

            // This one collection is cleared and refilled by nearly every later read in the pass,
            // including those in ScanMux, CheckSearchType and ReadPollingAddress. Its contents are
            // only valid until the next read.
            _ItemsToRead = new ItemCollection();

            //Wake up the multiplexer and scan corresponding to the address, each address will read different response from the multiplexer
            foreach (int muxAddress in _DeviceAddressList)
            {
                // Unique Id at Mux Address 
                string deviceUniqueId = string.Empty;

                //Sleep the thread
                Thread.Sleep(2);
                // Both properties carry the current mux address while it is scanned. The record
                // matches later in this method and in FindTransmitters compare stored records
                // against MUXADDRESS, so it must be set before any of them run.
                ConnectionProperties["POLLINGADDRESS"] = ConnectionProperties["MUXADDRESS"] = muxAddress.ToString();
                _ItemsToRead.Clear();
                // Keep VA_RevLevelXmtrSpecificDoc in this list, because its result is indexed
                // directly further down, with no Contains check, to build headerUniqueDevice.
                _ItemsToRead.AddItems("VA_DeviceType", "VA_DeviceId", "VA_ManufacturerId","VA_MfgId", "VA_RevLevelUnivCmdDoc", "VA_RevLevelXmtrSpecificDoc");
                //Issue Wake up multiplexer
                _StatusCode = _DataSource.Read(_OperationContext, _ItemsToRead, out _ValueResultCollection, out _DiagnosticInfoCollection);

                //Flag to stop executing further
                if (_IsStop) { IsInProgres = false; Log.Info(string.Format("Polling is stopped for port {0} at mux address {1}", ConnectionProperties["PORT"], muxAddress)); break; }

                //Check timeout
                if (StatusCode.IsGood(_StatusCode) && _ValueResultCollection != null && _ValueResultCollection.Count > 0)
                {
                    //Check Result is success
                    if (_ValueResultCollection.Any(vr => vr.Value != null))
                    {
                        //Show for MUX count 1
                        _MuxCount++;

                        //Get MUX parameters
                        if (_ValueResultCollection.Contains("VA_DeviceType"))
                        {
                            // Each mux value goes into a field and into both the Mux* and the
                            // plain identity properties of the data source. SetDeviceIdentityValue
                            // later overwrites the plain properties with each instrument's own
                            // values. The fields set here are what FindTransmitters stamps onto
                            // every instrument as the identity of its mux.
                            _MuxDeviceTypeCode = Convert.ToInt32(_ValueResultCollection["VA_DeviceType"].Value);
                            _DataSource.Identity.MuxDeviceTypeCode = _MuxDeviceTypeCode;
                            _DataSource.Identity.DeviceTypeCode = _MuxDeviceTypeCode;
                        }
                        if (_ValueResultCollection.Contains("VA_DeviceId"))
                        {
                            // The device id is read with Convert.ToInt64 because both the field
                            // and the identity properties hold it as a long.
                            _MuxHartDeviceId = Convert.ToInt64(_ValueResultCollection["VA_DeviceId"].Value);
                            _DataSource.Identity.MuxHartDeviceID = _MuxHartDeviceId;
                            _DataSource.Identity.HartDeviceID = _MuxHartDeviceId;
                        }
                        if (_ValueResultCollection.Contains("VA_ManufacturerId"))
                        {
                            _MuxManufactureId = Convert.ToInt32(_ValueResultCollection["VA_ManufacturerId"].Value);
                            _DataSource.Identity.MuxManufacturerID = _MuxManufactureId;
                            _DataSource.Identity.ManufacturerID = _MuxManufactureId;
                        }

                        //Try getting device unique id
                        int value = Convert.ToInt32(_ValueResultCollection["VA_RevLevelXmtrSpecificDoc"].Value);
                        // headerUniqueDevice is the transmitter-specific revision written as
                        // uppercase hex and padded to four digits. For example, 5 becomes "0005"
                        // and 300 becomes "012C". It forms the tail of every unique id string
                        // built in the channel loop below.
                        string headerUniqueDevice = (value.ToString("X").PadLeft(4, '0'));
                        // The count starts at zero. ScanMux hands back zero when a port error ends
                        // it early or when the count cannot be parsed, and zero sends this mux
                        // into the no-instruments branch.
                        ushort numberOfInstruments = 0;
                        //Get number of devices connected to the Multiplexer/HC200-E/XTend                       

                        numberOfInstruments = ScanMux(muxAddress, numberOfInstruments);

                        //Flag to stop executing further
                        if (_IsStop) { IsInProgres = false; Log.Info(string.Format("Polling is stopped for port {0} at mux address {1}", ConnectionProperties["PORT"], muxAddress)); break; }

                        //Written for while closing the FDM after changing connection settings
                        if (numberOfInstruments > 0)
                        {
                            // CheckSearchType runs before the per-instrument reads. A mux
                            // reporting search type 0 is therefore rewritten to 1 or 2 before its
                            // instruments are addressed.
                            CheckSearchType(muxAddress);
                            if (_IsStop)
                            {
                                IsInProgres = false;
                                Log.Info(string.Format("Polling is stopped for port {0} at mux address {1}", ConnectionProperties["PORT"], muxAddress));
                                break;
                            }

                            // Unique addresses and loop numbers are read as two parallel batches
                            // at positions 0 to N-1. The channel loop below uses the position
                            // suffix of each VA_Loop item to pick the matching unique-address
                            // result.
                            ItemValueResultCollection instUniqueAddressResults = ReadUniqueAddress(muxAddress, numberOfInstruments);

                            //Flag to stop executing further
                            if (_IsStop)
                            {
                                IsInProgres = false;
                                Log.Info(string.Format("Polling is stopped for port {0}", ConnectionProperties["PORT"]));
                                break;
                            }

                            ItemValueResultCollection instChannelInfoResults = ReadChannelInfo(muxAddress, numberOfInstruments);

                            //Flag to stop executing further
                            if (_IsStop)
                            {
                                IsInProgres = false;
                                Log.Info(string.Format("Polling is stopped for port {0}", ConnectionProperties["PORT"]));
                                break;
                            }

                            // Only the unique-address batch must be non-empty. An empty
                            // loop-number batch passes this test, but then no channel finds a
                            // match and every channel falls into the record-removal branch.
                            if (instUniqueAddressResults != null && instUniqueAddressResults.Count > 0 && instChannelInfoResults != null)
                            {
                                string addressSet = string.Empty;
                                ConnectionProperties.TryGetValue("ADDRESSSET", out addressSet);
                                // The channel set is parsed again because _DeviceAddressList
                                // currently holds the mux range. Reassigning the field does not
                                // disturb the outer foreach, which keeps its own enumerator over
                                // the list it started with.
                                _DeviceAddressList = ParseToStringList(Convert.ToString(addressSet));
                                foreach (int channelNumber in _DeviceAddressList)
                                {
                                    Thread.Sleep(65);
                                    // Loop numbers are zero-based while ADDRESSSET channels are
                                    // one-based. For example, a VA_Loop result whose value is 4
                                    // matches channel 5. Only the first matching result is used.
                                    var channelInfo = instChannelInfoResults.Where(c => (Convert.ToInt16(c.Value) + 1) == channelNumber).FirstOrDefault();
                                    if (channelInfo != null)
                                    {
                                        // Each matched loop number is added to the data source's
                                        // ChannelList once. The list is then kept in
                                        // _ChannelNumberList, which ScanMux uses on later passes
                                        // to restore the list and to pick the retrying count read.
                                        if (!(_DataSource as HartDataSource).ChannelList.Any(c => c == Convert.ToUInt16(channelInfo.Value)))
                                        {
                                            (_DataSource as HartDataSource).ChannelList.Add(Convert.ToUInt16(channelInfo.Value));
                                        }
                                        // Each item name is "VA_Loop" plus its batch position, so
                                        // Substring(7) drops the seven-character prefix.
                                        // "VA_Loop3" gives 3, which is used as the position in
                                        // instUniqueAddressResults. That pairs it with
                                        // VA_InstrumentUniqueAddress3 when the batch came back in
                                        // request order.
                                        var index = Convert.ToUInt16(channelInfo.Name.ToString().Substring(7));
                                        //set the channel number list 
                                        _ChannelNumberList = (_DataSource as HartDataSource).ChannelList;
                                        //Poll the channel for unique address
                                        PollChannel(instUniqueAddressResults[index], channelNumber);                                                           
                                        // hartDeviceIdentity and manufactureIdValue are fields
                                        // that SetDeviceIdentityValue fills inside PollChannel;
                                        // they change only when that method runs.
                                        // manufactureIdValue is the raw first byte of the unique
                                        // address, before the -128 offset that FindTransmitters
                                        // sees. So 183 here matches ManufacturerID 55 there, and
                                        // 160 matches 32.
                                        if(hartDeviceIdentity!=null)
                                        {
                                            // This rewrite of HARTUNIQUEID happens after
                                            // FindTransmitters has already passed the same
                                            // identity object to AddDeviceList. The
                                            // HartDeviceMfgID and HARTRevision values assigned
                                            // here also stay on the data source identity for the
                                            // channels polled after this one.
                                            if(manufactureIdValue == 226)
                                            {
                                                if(_DataSource.Identity.DeviceTypeCode == 140 || _DataSource.Identity.DeviceTypeCode == 139)
                                                {
                                                    _DataSource.Identity.HartDeviceMfgID = 24672;
                                                    _DataSource.Identity.HARTRevision = 7;
                                                    // Worked example for raw manufacturer 226, type 140
                                                    // and device id 0xABCD with header "0005":
                                                    // "00006060" + "E2" + "8C" + "0007" + "0000ABCD" +
                                                    // "0005". That gives "00006060E28C00070000ABCD0005",
                                                    // stored lowercased. The manufacturer and type parts
                                                    // are unpadded, so a type below 16 adds only one
                                                    // digit.
                                                    deviceUniqueId = (_DataSource.Identity.HartDeviceMfgID.ToString("X").PadLeft(8, '0') + manufactureIdValue.ToString("X") + _DataSource.Identity.DeviceTypeCode.ToString("X")
                                                        + _DataSource.Identity.HARTRevision.ToString("X").PadLeft(4, '0')
                                                        + _DataSource.Identity.HartDeviceID.ToString("X").PadLeft(8, '0') + headerUniqueDevice);
                                                   hartDeviceIdentity.HARTUNIQUEID = deviceUniqueId.ToLower();
                                                }
                                            }
                                            else if(manufactureIdValue  == 183)// for change the unique id for MANUFACTURERID : 183 and 04 so we can the result properly for Load Transducer(127) and Multi Sensor(126) 
                                            {
                                                // Either type test sees the instrument's type.
                                                // SetDeviceIdentityValue writes the same value into
                                                // _DataSource.Identity.DeviceTypeCode and
                                                // hartDeviceIdentity.DeviceTypeCode, and nothing
                                                // changes either one before this point.
                                                if(_DataSource.Identity.DeviceTypeCode == 126 || hartDeviceIdentity.DeviceTypeCode== 127)
                                                {
                                                    _DataSource.Identity.HartDeviceMfgID = 183;
                                                    _DataSource.Identity.HARTRevision = 7;
                                                    deviceUniqueId = (_DataSource.Identity.HartDeviceMfgID.ToString("X").PadLeft(8, '0') + manufactureIdValue.ToString("X") + _DataSource.Identity.DeviceTypeCode.ToString("X")
                                                        + _DataSource.Identity.HARTRevision.ToString("X").PadLeft(4, '0')
                                                        + _DataSource.Identity.HartDeviceID.ToString("X").PadLeft(8, '0') + headerUniqueDevice);
                                                    hartDeviceIdentity.HARTUNIQUEID = deviceUniqueId.ToLower();
                                                }
                                            }
                                            else if(manufactureIdValue == 160 && _DataSource.Identity.DeviceTypeCode == 114)// for change the unique id for MANUFACTURERID : 160 and device type 114
                                            {
                                                    _DataSource.Identity.HartDeviceMfgID = 160;
                                                    _DataSource.Identity.HARTRevision = 5;
                                                    // Worked example with device id 0x123456 and header
                                                    // "0301": "000000A0" + "A0" + "72" + "0005" +
                                                    // "00123456" + "0301". That gives
                                                    // "000000A0A0720005001234560301", stored as
                                                    // "000000a0a0720005001234560301".
                                                    deviceUniqueId = (_DataSource.Identity.HartDeviceMfgID.ToString("X").PadLeft(8, '0') + manufactureIdValue.ToString("X") + _DataSource.Identity.DeviceTypeCode.ToString("X")
                                                        + _DataSource.Identity.HARTRevision.ToString("X").PadLeft(4, '0')
                                                        + _DataSource.Identity.HartDeviceID.ToString("X").PadLeft(8, '0') + headerUniqueDevice);
                                                    hartDeviceIdentity.HARTUNIQUEID = deviceUniqueId.ToLower();               
                                            }
                                        }
                                        //Flag to stop executing further
                                        if (_IsStop)
                                        {
                                            // This break only leaves the channel loop. The outer
                                            // mux loop stops at its next stop check, which comes
                                            // after one more read.
                                            IsInProgres = false;
                                            Log.Info(string.Format("Polling is stopped for port {0} at mux address {1}", ConnectionProperties["PORT"], muxAddress));
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Code to delete repeated records 
                                        var dev = DeviceList.Where(D => (D.PollingAddress == channelNumber) && ConnectionProperties.ContainsKey("MUXADDRESS") && (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && ConnectionProperties.ContainsKey("CONNECTIONTYPE") && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"])).FirstOrDefault();
                                        if (dev != null)
                                        {
                                            DeviceList.Remove(dev);
                                        }
                                    }
                                    // After each channel the data source address is left set to
                                    // that channel number, so reads that follow the loop go to the
                                    // last channel visited.
                                    _DataSource.Address = channelNumber;                                   
                                }
                            }
                            else
                            {
                                Log.Error("Failed to read Instrument unique address parameter");
                                // If unique addresses or channel info are missing, the loop
                                // moves to the next mux and skips both the LDM revision read and
                                // the stale-record cleanup at 322.
                                continue;
                            }
                            
                        }
                        else
                        {
                            // The mux answered but reported no instruments. Each channel in
                            // ADDRESSSET is visited only to drop one stored record per channel for
                            // this mux and connection type; no instrument is read.
                            string addressstr = string.Empty;
                            ConnectionProperties.TryGetValue("ADDRESSSET", out addressstr);
                            _DeviceAddressList = ParseToStringList(Convert.ToString(addressstr));
                            foreach (int channelNumber in _DeviceAddressList)
                            {
                                //Poll channel
                                _DataSource.Address = channelNumber;                               
                                Thread.Sleep(65);
                                var dev = DeviceList.Where(D => (D.PollingAddress == channelNumber) && ConnectionProperties.ContainsKey("MUXADDRESS") && (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && ConnectionProperties.ContainsKey("CONNECTIONTYPE") && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"])).FirstOrDefault();
                                if (dev != null)
                                {
                                    Thread.Sleep(50);
                                    DeviceList.Remove(dev);
                                }
                            }
                           
                        }     
                        

                        //Xtend Support - Transfer the data into common inteface to update the LDM revision
                        if (_DataSource != null && _DataSource.Identity != null && _DataSource.Identity.DeviceCode == 32771)
                        {
                            //Create item
                            Item LDMRevisionItem = new Item("VA_LDMRevision");

                            //Create result
                            ItemValueResult LDMRevResult = null;

                            //Diagnostic info of the read
                            DiagnosticInfo ldmDiagnosticInfo = null;

                            //Set status code
                            _StatusCode = StatusCode.Bad;

                            //Read
                            _StatusCode = _DataSource.Read(_OperationContext, LDMRevisionItem, out LDMRevResult, out ldmDiagnosticInfo);

                            //Flag to stop executing further
                            if (_IsStop) { IsInProgres = false; Log.Info(string.Format("Polling is stopped for port {0} at mux address {1}", ConnectionProperties["PORT"], muxAddress)); break; }

                            //Guard
                            if (!StatusCode.IsGood(_StatusCode) || LDMRevResult == null || LDMRevResult.Value == null || _DataSource.Identity == null)
                                continue;

                            //Set value 
                            Log.Info(string.Format("Parameter set version is: {0}", Convert.ToString(LDMRevResult.Value)));
                            // ParameterSetVersion changes only after a good, non-null read. A
                            // failed read takes the guard's continue to the next mux and leaves
                            // the previous value in place.
                            _DataSource.Identity.ParameterSetVersion = Convert.ToString(LDMRevResult.Value);
                        }

                        //Mux responded, move on to the next mux address
                        continue;
                    }
                }

                // Code to delete repeated records for mux with no device connected
                var repeatedDevice = DeviceList.Where(D => (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"])).FirstOrDefault();
                if (repeatedDevice != null)
                {
                    DeviceList.Remove(repeatedDevice);
                }
            }

            //Disconnect data source
            _DataSource.Disconnect();

            //Set to false once polling is finished
            IsInProgres = false;
        }

        /// <summary>
        /// Resetting Multiplxer
        /// </summary>
        protected override void ResetMUX()
        {
            // The pass runs only while _MuxResetCount is 0. Each good reset read raises the count,
            // so once any mux has been reset, later calls do nothing until Stop sets the count
            // back to 0.
            if (_MuxResetCount == 0)
            {
                //Get connection properties
                string addressstr = string.Empty;
                ConnectionProperties.TryGetValue("ADDRESSSET", out addressstr);
                _DeviceAddressList = ParseToStringList(Convert.ToString(addressstr));
                // The setup matches PollDevice: the first ADDRESSSET entry becomes the data source
                // address, then _DeviceAddressList is replaced by the mux range. ADDRESSSET must
                // therefore parse to at least one entry.
                _DataSource.Address = _DeviceAddressList[0];
                _MuxCount = 0;

                string muxAddressRange = string.Empty;
                ConnectionProperties.TryGetValue("MUXADDRESSRANGE", out muxAddressRange);
                _DeviceAddressList = ParseToStringList(Convert.ToString(muxAddressRange));

                _ItemsToRead = new ItemCollection();

                //Wake up the multiplexer and scan corresponding to the address, each address will read different response from the multiplexer
                foreach (int muxAddress in _DeviceAddressList)
                {
                    //Sleep the thread
                    Thread.Sleep(2);
                    // The current mux address is written to both properties before the wake-up
                    // read, exactly as in PollDevice.
                    ConnectionProperties["POLLINGADDRESS"] = ConnectionProperties["MUXADDRESS"] = muxAddress.ToString();
                    _ItemsToRead.Clear();
                    // Only the three identity items are read here. No unique id is built in this
                    // pass, so the revision items are not needed.
                    _ItemsToRead.AddItems("VA_DeviceType", "VA_DeviceId", "VA_ManufacturerId");
                    //Issue Wake up multiplexer
                    _StatusCode = _DataSource.Read(_OperationContext, _ItemsToRead, out _ValueResultCollection, out _DiagnosticInfoCollection);

                    if (_IsStop) { IsInProgres = false; }
                    //Check timeout
                    if (StatusCode.IsGood(_StatusCode) && _ValueResultCollection != null && _ValueResultCollection.Count > 0)
                    {
                        //Check Result is success
                        if (_ValueResultCollection.Any(vr => vr.Value != null))
                        {
                            //Show for MUX count 1
                            _MuxCount++;

                            //Get MUX parameters
                            if (_ValueResultCollection.Contains("VA_DeviceType"))
                            {
                                // The same identity copying as in PollDevice. It leaves the fields
                                // and the data source identity describing the last mux that
                                // answered.
                                _MuxDeviceTypeCode = Convert.ToInt32(_ValueResultCollection["VA_DeviceType"].Value);
                                _DataSource.Identity.MuxDeviceTypeCode = _MuxDeviceTypeCode;
                                _DataSource.Identity.DeviceTypeCode = _MuxDeviceTypeCode;
                            }
                            if (_ValueResultCollection.Contains("VA_DeviceId"))
                            {
                                _MuxHartDeviceId = Convert.ToInt64(_ValueResultCollection["VA_DeviceId"].Value);
                                _DataSource.Identity.MuxHartDeviceID = _MuxHartDeviceId;
                                _DataSource.Identity.HartDeviceID = _MuxHartDeviceId;
                            }
                            if (_ValueResultCollection.Contains("VA_ManufacturerId"))
                            {
                                _MuxManufactureId = Convert.ToInt32(_ValueResultCollection["VA_ManufacturerId"].Value);
                                _DataSource.Identity.MuxManufacturerID = _MuxManufactureId;
                                _DataSource.Identity.ManufacturerID = _MuxManufactureId;
                            }
                            _ItemsToRead.Clear();
                            // Once a mux identifies itself, a read of VA_DeviceReset is issued on
                            // the same address and the same shared context.
                            _ItemsToRead.Add(new Item("VA_DeviceReset"));

                            _StatusCode = _DataSource.Read(_OperationContext, _ItemsToRead, out _ValueResultCollection, out _DiagnosticInfoCollection);

                            // A good status with a non-null collection counts as one reset. The
                            // value read is not inspected.
                            if (StatusCode.IsGood(_StatusCode) && _ValueResultCollection != null)
                            {
                                //Show for MUX count 1
                                _MuxResetCount++;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Poll channel
        /// </summary>
        /// <param name="uniqueAddressResult"></param>
        /// <param name="channelNumber"></param>
        private void PollChannel(ItemValueResult uniqueAddressResult, int channelNumber)
        {
            //Return if unique address result is null
            if (uniqueAddressResult == null)
                return;

            //Set the device identity value
            DeviceIdentity chDeviceIdentifier = SetDeviceIdentityValue(uniqueAddressResult);


            //Find transmitters
            FindTransmitters(chDeviceIdentifier, channelNumber);
        }

        /// <summary>
        /// Stops the polling
        /// </summary>
        public override void Stop()
        {
            //Resetting multiplexer reset count to 0 which verifies mux reset can scan
            _MuxResetCount = 0;
            // This sets _IsStop to true and IsInProgres to its negation, i.e. false. PollDevice
            // and FindTransmitters read _IsStop only after a read returns, so the request is seen
            // at their next check.
            IsInProgres = !(_IsStop = true);

            //Extra check for MultiplexerUSBtoRS485 connection
            if (ConnectionProperties["CONNECTIONTYPE"].Equals("solrelio.multiplexer.rs485") && _DataSource != null)
            {
                //Disconnect data source
                _DataSource.Disconnect();
            }
        }

        /// <summary>
        /// Reading polling address
        /// </summary>
        private void ReadPollingAddress()
        {
            Log.Info("FindTransmitters Step: 11-" + 1);
            _ItemsToRead.Clear();
            _ItemsToRead.AddItems("VA_PollingAddress");
            Log.Info("FindTransmitters Step: 11-" + 4);
            // The shared context is replaced with one that has no retries. It stays in
            // _OperationContext for every later read until another method replaces it.
            _OperationContext = new OperationContext { NumberOfRetry = 0 };
            if (_ValueResultCollection != null)
                _ValueResultCollection.Clear();
            Log.Info("FindTransmitters Step: 11-" + 3);
            // The outcome stays in _StatusCode and _ValueResultCollection and the method returns
            // nothing. Each caller checks for VA_PollingAddress itself after this call.
            _StatusCode = _DataSource.Read(_OperationContext, _ItemsToRead, out _ValueResultCollection, out _DiagnosticInfoCollection);
            Log.Info("FindTransmitters Step: 11-" + 4);
            // 0x80AE0000 and 0x80AC0000 are the two codes COMPortError reports as invalid port
            // state and timeout. Any other failure is left for the caller to judge from
            // _StatusCode.
            if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
            {
                Log.Info("FindTransmitters Step: 11-" + 5);
                COMPortError();
                Log.Info("FindTransmitters Step: 11-" + 6);
                return;
            }           
        }

        /// <summary>
        /// Builds one item per instrument, VA_InstrumentUniqueAddress0 to
        /// VA_InstrumentUniqueAddress{N-1}, and reads them in a single batch; for N = 3 the names
        /// end in 0, 1 and 2. After a port error COMPortError runs, but the collection is still
        /// returned, possibly null, so the caller null-checks it.
        /// </summary>
        private ItemValueResultCollection ReadUniqueAddress(int muxAddress, ushort numberOfInstruments)
        {
            ItemCollection items = new ItemCollection();
            // Adding 0 as default count as UL40 requires _il_LoopNumer +1 
            for (int j = 0; j <= (numberOfInstruments - 1); j++)
                items.AddItems(string.Format("VA_InstrumentUniqueAddress{0}", j));

            ItemValueResultCollection instUniqueAddressResults = null;

            // This read overwrites the shared _StatusCode and _DiagnosticInfoCollection but not
            // _ValueResultCollection. That field keeps the results of the previous read.
            _StatusCode = _DataSource.Read(_OperationContext, items, out instUniqueAddressResults, out _DiagnosticInfoCollection);
            if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
            {
                COMPortError();
                return instUniqueAddressResults;
            }

            //Return collection
            return instUniqueAddressResults;
        }

        /// <summary>
        /// Mirror of ReadUniqueAddress for the VA_Loop items. Their values are zero-based loop
        /// numbers, and each name's suffix is the batch position PollDevice uses to pair a loop
        /// with its unique address.
        /// </summary>
        private ItemValueResultCollection ReadChannelInfo(int muxAddress, ushort numberOfInstruments)
        {
           
            ItemCollection items = new ItemCollection();
            // Adding 0 as default count as UL40 requires _il_LoopNumer +1 
            for (int j = 0; j <= (numberOfInstruments - 1); j++)
                items.AddItems(string.Format("VA_Loop{0}", j));

            ItemValueResultCollection instChannelInfoResults = null;

            _StatusCode = _DataSource.Read(_OperationContext, items, out instChannelInfoResults, out _DiagnosticInfoCollection);
            if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
            {
                COMPortError();
                return instChannelInfoResults;
            }

            //Return collection
            return instChannelInfoResults;
        }

        /// <summary>
        /// Find/Add transmitters to collection
        /// </summary>
        /// <param name="hartDeviceIdentity"></param>
        /// <param name="channelNumber"></param>
        private void FindTransmitters(DeviceIdentity hartDeviceIdentity, int channelNumber)
        {
            //Diagnostic info of the reads
            DiagnosticInfo diagnosticInfo = null;

            //Handling specefic for UL40 case with current device family of PRINENOR.DPI.UL10
                                                                          
            if (hartDeviceIdentity.ManufacturerID == 55 && (hartDeviceIdentity.DeviceTypeCode == 126 || hartDeviceIdentity.DeviceTypeCode == 127))
            {
                // ManufacturerID arrives already offset by -128 in SetDeviceIdentityValue. This
                // branch covers ID 55 with type 126 or 127, and it reads the polling address
                // before anything else because GetDeviceTag builds fallback tags from Address.
                Log.Info("FindTransmitters Step: " + 1);
                ReadPollingAddress();
                Log.Info("FindTransmitters Step: " + 2);
                if (StatusCode.IsGood(_StatusCode) && _ValueResultCollection != null && _ValueResultCollection.Contains("VA_PollingAddress") && _ValueResultCollection["VA_PollingAddress"].Value != null)
                {
                    Log.Info("FindTransmitters Step: " + 3);
                    // Address holds the polling address the device reports. PollingAddress, set
                    // just below, holds the mux channel instead, so the two can differ. int.Parse
                    // requires the value's text to be a plain integer.
                    hartDeviceIdentity.Address = int.Parse(_ValueResultCollection["VA_PollingAddress"].Value.ToString());
                    Log.Info("FindTransmitters Step: " + 4);
                }
                else
                {
                    Log.Error("Read failed for Polling address parameter. Device not found at the channel number" + channelNumber);
                }
                //Assign polling and address value to the channel number
                _DataSource.Address = hartDeviceIdentity.PollingAddress = channelNumber;
                // Every instrument carries the identity of the mux it was found behind. These
                // values are copied from the fields PollDevice filled at wake-up.
                hartDeviceIdentity.MuxDeviceTypeCode = _MuxDeviceTypeCode;
                hartDeviceIdentity.MuxManufacturerID = _MuxManufactureId;
                hartDeviceIdentity.MuxHartDeviceID = _MuxHartDeviceId;
                Log.Info("FindTransmitters Step: " + 5);
                // This code is written for the new multiplexers which is Multiplexer with USB to rs485 and VA3 direct connection & other connections
                if (ConnectionProperties != null && ConnectionProperties.ContainsKey("MUXADDRESS"))
                {
                    Log.Info("FindTransmitters Step: " + 6);
                    // MuxAddress comes from the property PollDevice set for the current mux,
                    // parsed back to an int.
                    hartDeviceIdentity.MuxAddress = Convert.ToInt32(ConnectionProperties["MUXADDRESS"]);
                    Log.Info("FindTransmitters Step: " + 7);
                }
                Log.Info("FindTransmitters Step: " + 8);
                // Type 126 gives device code 36864 and type 127 gives 36866. SoftwareRevision gets
                // the same number because GetDeviceInformation looks up by SoftwareRevision first.
                hartDeviceIdentity.SoftwareRevision = hartDeviceIdentity.DeviceCode = (hartDeviceIdentity.DeviceTypeCode == 126) ? 36864 : 36866;
                // DEVICECODE is written into ConnectionProperties because the record matches below
                // compare each stored record's DEVICECODE with this property.
                ConnectionProperties["DEVICECODE"] = hartDeviceIdentity.DeviceCode.ToString();
                Log.Info("FindTransmitters Step: " + 9);
                // With no registry entry, model and tag become "Unknown" and IsSupported is false.
                // The device is still added later if the final status is good, since "Unknown" is
                // a non-empty model.
                DeviceInformationDefinition deviceInfo = GetDeviceInformation(hartDeviceIdentity);
                Log.Info("FindTransmitters Step: " + 10);
                //Gaurd
                if (deviceInfo != null)
                {
                    Log.Info("FindTransmitters Step: " + 11);
                    hartDeviceIdentity.DeviceModel = deviceInfo.Name;
                    hartDeviceIdentity.IsSupported = true;
                    Log.Info("FindTransmitters Step: " + 12);
                }
                else
                {
                    Log.Info("FindTransmitters Step: " + 13);
                    hartDeviceIdentity.DeviceModel = hartDeviceIdentity.DeviceTag = "Unknown";
                    hartDeviceIdentity.IsSupported = false;
                    Log.Error(string.Format("Device found at the Channel Number {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", channelNumber));
                }

                //Check actuator type in dpi.ul10
                Item item = new Item("VA_ActuatorSize");

                ItemValueResult Result = null;

                // VA_ActuatorSize picks the variant. "XTE" keeps 36864 or 36866, and "ICO" or
                // "IC3" switches to 36865 or 36867. Any other answer, or a failed read, ends the
                // method without adding a device or touching DeviceList.
                _StatusCode = _DataSource.Read(_OperationContext, item, out Result, out diagnosticInfo);

                if (_IsStop)
                {
                    IsInProgres = false;
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Polling is stopped for port {0}", ConnectionProperties["PORT"]));
                    // Returning here skips both the record replacement and the add for this
                    // channel. PollDevice then sees _IsStop after PollChannel and leaves its
                    // channel loop.
                    return;
                }

                if (StatusCode.IsGood(_StatusCode) && (Result != null) && (Result.Value != null) && (Result.Value.ToString().Trim() != string.Empty) && Result.Value.ToString().Trim().Equals("XTE"))
                {
                    Log.Info("FindTransmitters Step: " + 14);
                    // A tag item with a name leads to a device read of the tag. Without one, the
                    // tag is built locally by GetDeviceTag.
                    Item tagItem = GetTagItem(hartDeviceIdentity);
                    ItemValueResult tagResult = null;
                    //Check for NullReferenceException
                    Log.Info("FindTransmitters Step: " + 15);
                    if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                    {
                        Log.Info("FindTransmitters Step: " + 16);
                        hartDeviceIdentity.DeviceTag = GetDeviceTag(hartDeviceIdentity);
                        Log.Info("FindTransmitters Step: " + 17);
                    }
                    else
                    {
                        Log.Info("FindTransmitters Step: " + 18);
                        //Should not retry
                        _OperationContext = new OperationContext();

                        // The tag read uses a fresh default context. Its status stays in
                        // _StatusCode and decides both the record clean-up and whether
                        // AddDeviceList is called below.
                        _StatusCode = _DataSource.Read(_OperationContext, tagItem, out tagResult, out diagnosticInfo);
                        Log.Info("FindTransmitters Step: " + 19);
                        if (StatusCode.IsGood(_StatusCode) && tagResult != null && tagResult.Value != null && tagResult.Value.ToString().Trim() != string.Empty)
                        {
                            Log.Info("FindTransmitters Step: " + 20);
                            // Control characters 0x01 to 0x1F in the trimmed tag become
                            // underscores. For example, a tag with a 0x01 byte between "PT" and
                            // "101" becomes "PT_101".
                            hartDeviceIdentity.DeviceTag = Regex.Replace(tagResult.Value.ToString().Trim(), "[\\x01-\\x1F]", "_");
                            Log.Info("FindTransmitters Step: " + 21);
                        }
                        else if (StatusCode.IsGood(_StatusCode) && !string.IsNullOrEmpty(hartDeviceIdentity.DeviceModel))
                        {
                            Log.Info("FindTransmitters Step: " + 22);
                            // A good read that returned an empty tag falls back to model, "_" and
                            // Address. For example, model "Unknown" with Address 2 gives
                            // "Unknown_2".
                            hartDeviceIdentity.DeviceTag = GetDeviceTag(hartDeviceIdentity);
                        }

                        //Even if item is not found or an error is occurred, add device to collection
                        if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
                        {
                            Log.Info("FindTransmitters Step: " + 23);
                            // COMPortError has already disconnected the data source, so the method
                            // returns without changing DeviceList for this channel.
                            COMPortError();
                            return;
                        }
                        else if (StatusCode.IsError(_StatusCode) && DeviceList != null)
                        {
                            Log.Info("FindTransmitters Step: " + 24);
                            // After any other error status, the stored record for this channel,
                            // mux, connection type and device code is removed. The identical
                            // search just below then removes a second such record, if one exists.
                            var dev = DeviceList.Where(D => (D.PollingAddress == channelNumber) && (D.ContainsKey("MUXADDRESS")) && (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && (D.ContainsKey("CONNECTIONTYPE")) && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]) && (D.ContainsKey("DEVICECODE")) && (D["DEVICECODE"] == ConnectionProperties["DEVICECODE"])).FirstOrDefault();
                            Log.Info("FindTransmitters Step: " + 25);
                            if (dev != null)
                            {
                                Log.Info("FindTransmitters Step: " + 26);
                                DeviceList.Remove(dev);
                                Log.Info("FindTransmitters Step: " + 27);
                            }
                        }
                    }
                    Log.Info("FindTransmitters Step: " + 28);
                    // A stored record for this channel, mux, connection type and device code is
                    // dropped before the new identity is added, so a re-scan replaces the earlier
                    // record instead of adding a second. If the status is not good, the record is
                    // dropped and nothing replaces it.
                    var device = DeviceList.Where(D => (D.PollingAddress == channelNumber) && (D.ContainsKey("MUXADDRESS")) && (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && (D.ContainsKey("CONNECTIONTYPE")) && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]) && (D.ContainsKey("DEVICECODE")) && (D["DEVICECODE"] == ConnectionProperties["DEVICECODE"])).FirstOrDefault();
                    Log.Info("FindTransmitters Step: " + 29);
                    if (device != null)
                    {
                        Log.Info("FindTransmitters Step: " + 30);
                        DeviceList.Remove(device);
                        Log.Info("FindTransmitters Step: " + 31);
                    }

                    // Adding needs a good status from the last read and a non-empty model. Because
                    // the model is "Unknown" when the registry has no entry, an unsupported device
                    // is still listed.
                    if (StatusCode.IsGood(_StatusCode) && !string.IsNullOrEmpty(hartDeviceIdentity.DeviceModel))
                    {
                        Log.Info("FindTransmitters Step: " + 32);
                        AddDeviceList(hartDeviceIdentity);
                        Log.Info("FindTransmitters Step: " + 33);
                        //Sleep the thread
                        Thread.Sleep(65);

                        Log.Debug(string.Format("Device found at the Channel Number {0} and Device Model is {1}", channelNumber, hartDeviceIdentity.DeviceModel));
                        return;
                    }
                }
                else if (StatusCode.IsGood(_StatusCode) && (Result != null) && (Result.Value != null) && (Result.Value.ToString().Trim() != string.Empty) && ((Result.Value.ToString().Trim().Equals("ICO")) || (Result.Value.ToString().Trim().Equals("IC3"))))
                {
                    //Set device code
                    hartDeviceIdentity.SoftwareRevision = hartDeviceIdentity.DeviceCode = (hartDeviceIdentity.DeviceTypeCode == 126) ? 36865 : 36867;
                    // The device code changes after the first registry lookup, so DEVICECODE and
                    // the lookup are done again with the new value. The model and supported flag
                    // from the first lookup are replaced.
                    ConnectionProperties["DEVICECODE"] = hartDeviceIdentity.DeviceCode.ToString();


                    // When no entry matches the exact SoftwareRevision, GetDeviceInformation maps
                    // both 36865 and 36867 to the registry entry "36865".
                    deviceInfo = GetDeviceInformation(hartDeviceIdentity);
                    Log.Info("FindTransmitters Step: " + 34);
                    //Gaurd
                    if (deviceInfo != null)
                    {
                        
                        Log.Info("FindTransmitters Step: " + 35);
                        hartDeviceIdentity.DeviceModel = deviceInfo.Name;
                        hartDeviceIdentity.IsSupported = true;
                        Log.Info("FindTransmitters Step: " + 36);
                    }
                    else
                    {
                        Log.Info("FindTransmitters Step: " + 37);
                        hartDeviceIdentity.DeviceModel = hartDeviceIdentity.DeviceTag = "Unknown";
                        hartDeviceIdentity.IsSupported = false;
                        Log.Error(string.Format("Device found at the Channel Number {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", channelNumber));
                    }

                    //Transmitter registry specific
                    Item tagItem = GetTagItem(hartDeviceIdentity);
                    ItemValueResult tagResult = null;

                    //Check for NullReferenceException
                    if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                    {
                        hartDeviceIdentity.DeviceTag = GetDeviceTag(hartDeviceIdentity);
                    }
                    else
                    {
                        //Should not retry
                        _OperationContext = new OperationContext();

                        // The tag is read the same way as in the "XTE" path, with a new default
                        // context, and its status governs the steps below.
                        _StatusCode = _DataSource.Read(_OperationContext, tagItem, out tagResult, out diagnosticInfo);

                        if (StatusCode.IsGood(_StatusCode) && tagResult != null && tagResult.Value != null && tagResult.Value.ToString().Trim() != string.Empty)
                        {
                            hartDeviceIdentity.DeviceTag = Regex.Replace(tagResult.Value.ToString().Trim(), "[\\x01-\\x1F]", "_");
                        }
                        else if (StatusCode.IsGood(_StatusCode) && !string.IsNullOrEmpty(hartDeviceIdentity.DeviceModel))
                        {
                            hartDeviceIdentity.DeviceTag = GetDeviceTag(hartDeviceIdentity);
                        }

                        //Even if item is not found or an error is occurred, add device to collection
                        if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
                        {
                            COMPortError();
                            return;
                        }
                        else if (StatusCode.IsError(_StatusCode) && DeviceList != null)
                        {
                            var dev = DeviceList.Where(D => (D.PollingAddress == channelNumber) && (D.ContainsKey("MUXADDRESS")) && (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && (D.ContainsKey("CONNECTIONTYPE")) && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]) && (D.ContainsKey("DEVICECODE")) && (D["DEVICECODE"] == ConnectionProperties["DEVICECODE"])).FirstOrDefault();
                            if (dev != null)
                            {
                                DeviceList.Remove(dev);
                            }
                        }
                    }

                    // This is the same replace-then-add step as in the "XTE" path, now keyed on
                    // the updated device code 36865 or 36867.
                    var device = DeviceList.Where(D => (D.PollingAddress == channelNumber) && (D.ContainsKey("MUXADDRESS")) && (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && (D.ContainsKey("CONNECTIONTYPE")) && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]) && (D.ContainsKey("DEVICECODE")) && (D["DEVICECODE"] == ConnectionProperties["DEVICECODE"])).FirstOrDefault();
                    if (device != null)
                    {
                        DeviceList.Remove(device);
                    }


                    // The identity is added only after a good last read. Because the model cannot
                    // be empty at this point, status alone decides whether this variant is listed.
                    if (StatusCode.IsGood(_StatusCode) && !string.IsNullOrEmpty(hartDeviceIdentity.DeviceModel))
                    {
                        AddDeviceList(hartDeviceIdentity);

                        //Sleep the thread
                        Thread.Sleep(65);

                        Log.Debug(string.Format("Device found at the Channel Number {0} and Device Model is {1}", channelNumber, hartDeviceIdentity.DeviceModel));
                        return;
                    }
                }
            }
            //Handling specefic for UL40 case with current device family of PRINENOR.DPI.UL40
            else if (hartDeviceIdentity.ManufacturerID == 32 && hartDeviceIdentity.DeviceTypeCode == 114)
            {
                // Branch for ManufacturerID 32 (raw 160) with type 114. It follows the first
                // branch without the actuator check and uses a fixed device code.
                Log.Info("FindTransmitters Step: " + 1);
                ReadPollingAddress();
                Log.Info("FindTransmitters Step: " + 2);
                if (StatusCode.IsGood(_StatusCode) && _ValueResultCollection != null && _ValueResultCollection.Contains("VA_PollingAddress") && _ValueResultCollection["VA_PollingAddress"].Value != null)
                {
                    Log.Info("FindTransmitters Step: " + 3);
                    hartDeviceIdentity.Address = int.Parse(_ValueResultCollection["VA_PollingAddress"].Value.ToString());
                    Log.Info("FindTransmitters Step: " + 4);
                }
                else
                {
                    Log.Error("Read failed for Polling address parameter. Device not found at the channel number" + channelNumber);
                }
                //Assign polling and address value to the channel number
                _DataSource.Address = hartDeviceIdentity.PollingAddress = channelNumber;
                hartDeviceIdentity.MuxDeviceTypeCode = _MuxDeviceTypeCode;
                hartDeviceIdentity.MuxManufacturerID = _MuxManufactureId;
                hartDeviceIdentity.MuxHartDeviceID = _MuxHartDeviceId;
                Log.Info("FindTransmitters Step: " + 5);
                // This code is written for the new multiplexers which is Multiplexer with USB to rs485 and VA3 direct connection & other connections
                if (ConnectionProperties != null && ConnectionProperties.ContainsKey("MUXADDRESS"))
                {
                    Log.Info("FindTransmitters Step: " + 6);
                    hartDeviceIdentity.MuxAddress = Convert.ToInt32(ConnectionProperties["MUXADDRESS"]);
                    Log.Info("FindTransmitters Step: " + 7);
                }
                Log.Info("FindTransmitters Step: " + 8);
                // The fixed code 32778 lies outside every fallback range in GetDeviceInformation.
                // Only an exact registry entry for "32778" therefore yields a model; otherwise the
                // model becomes "Unknown".
                hartDeviceIdentity.SoftwareRevision = hartDeviceIdentity.DeviceCode = 32778;
                ConnectionProperties["DEVICECODE"] = hartDeviceIdentity.DeviceCode.ToString();
                Log.Info("FindTransmitters Step: " + 9);
                DeviceInformationDefinition deviceInfo = GetDeviceInformation(hartDeviceIdentity);
                Log.Info("FindTransmitters Step: " + 10);
                //Gaurd
                if (deviceInfo != null)
                {
                    Log.Info("FindTransmitters Step: " + 11);
                    hartDeviceIdentity.DeviceModel = deviceInfo.Name;
                    hartDeviceIdentity.IsSupported = true;
                    Log.Info("FindTransmitters Step: " + 12);
                }
                else
                {
                    Log.Info("FindTransmitters Step: " + 13);
                    hartDeviceIdentity.DeviceModel = hartDeviceIdentity.DeviceTag = "Unknown";
                    hartDeviceIdentity.IsSupported = false;
                    Log.Error(string.Format("Device found at the Channel Number {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", channelNumber));
                }


                //Transmitter registry specific
                Log.Info("FindTransmitters Step: " + 14);
                // From here the tag read, the record replacement and the add work exactly as in
                // the first branch.
                Item tagItem = GetTagItem(hartDeviceIdentity);
                ItemValueResult tagResult = null;

                //Check for NullReferenceException
                Log.Info("FindTransmitters Step: " + 15);
                if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                {
                    Log.Info("FindTransmitters Step: " + 16);
                    hartDeviceIdentity.DeviceTag = GetDeviceTag(hartDeviceIdentity);
                    Log.Info("FindTransmitters Step: " + 17);
                }
                else
                {
                    Log.Info("FindTransmitters Step: " + 18);
                    //Should not retry
                    _OperationContext = new OperationContext();

                    _StatusCode = _DataSource.Read(_OperationContext, tagItem, out tagResult, out diagnosticInfo);
                    Log.Info("FindTransmitters Step: " + 19);
                    if (StatusCode.IsGood(_StatusCode) && tagResult != null && tagResult.Value != null && tagResult.Value.ToString().Trim() != string.Empty)
                    {
                        Log.Info("FindTransmitters Step: " + 20);
                        hartDeviceIdentity.DeviceTag = Regex.Replace(tagResult.Value.ToString().Trim(), "[\\x01-\\x1F]", "_");
                        Log.Info("FindTransmitters Step: " + 21);
                    }
                    else if (StatusCode.IsGood(_StatusCode) && !string.IsNullOrEmpty(hartDeviceIdentity.DeviceModel))
                    {
                        Log.Info("FindTransmitters Step: " + 22);
                        hartDeviceIdentity.DeviceTag = GetDeviceTag(hartDeviceIdentity);
                    }

                    //Even if item is not found or an error is occurred, add device to collection
                    if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
                    {
                        Log.Info("FindTransmitters Step: " + 23);
                        COMPortError();
                        return;
                    }
                    else if (StatusCode.IsError(_StatusCode) && DeviceList != null)
                    {
                        Log.Info("FindTransmitters Step: " + 24);
                        var dev = DeviceList.Where(D => (D.PollingAddress == channelNumber) && (D.ContainsKey("MUXADDRESS")) && (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && (D.ContainsKey("CONNECTIONTYPE")) && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]) && (D.ContainsKey("DEVICECODE")) && (D["DEVICECODE"] == ConnectionProperties["DEVICECODE"])).FirstOrDefault();
                        Log.Info("FindTransmitters Step: " + 25);
                        if (dev != null)
                        {
                            Log.Info("FindTransmitters Step: " + 26);
                            DeviceList.Remove(dev);
                            Log.Info("FindTransmitters Step: " + 27);
                        }
                    }
                }
                Log.Info("FindTransmitters Step: " + 28);
                var device = DeviceList.Where(D => (D.PollingAddress == channelNumber) && (D.ContainsKey("MUXADDRESS")) && (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && (D.ContainsKey("CONNECTIONTYPE")) && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]) && (D.ContainsKey("DEVICECODE")) && (D["DEVICECODE"] == ConnectionProperties["DEVICECODE"])).FirstOrDefault();
                Log.Info("FindTransmitters Step: " + 29);
                if (device != null)
                {
                    Log.Info("FindTransmitters Step: " + 30);
                    DeviceList.Remove(device);
                    Log.Info("FindTransmitters Step: " + 31);
                }

                // _StatusCode here comes from the tag read, or from the polling-address read if no
                // tag item was built. Either one decides whether the identity is listed.
                if (StatusCode.IsGood(_StatusCode) && !string.IsNullOrEmpty(hartDeviceIdentity.DeviceModel))
                {
                    Log.Info("FindTransmitters Step: " + 32);
                    AddDeviceList(hartDeviceIdentity);
                    Log.Info("FindTransmitters Step: " + 33);
                    //Sleep the thread
                    Thread.Sleep(65);

                    Log.Debug(string.Format("Device found at the Channel Number {0} and Device Model is {1}", channelNumber, hartDeviceIdentity.DeviceModel));
                    return;
                }
            }
            else
            {
                //Generic handling
                //Read a device registry
                Item SoftwareVersionItem = new Item("VA_SoftwareVersionID");
                // Every other instrument is identified by VA_SoftwareVersionID, which becomes its
                // device code. The read uses a new context with no retries.
                ItemValueResult SoftWareVerResult = null;
                _OperationContext = new OperationContext { NumberOfRetry = 0 };
                _StatusCode = _DataSource.Read(_OperationContext, SoftwareVersionItem, out SoftWareVerResult, out diagnosticInfo);
                //Verify if the device is flaky and ignore values which it responds to non default channels

                if (!StatusCode.IsGood(_StatusCode) || SoftWareVerResult.Value == null || !SoftWareVerResult.IsSuccess())
                {
                    //Even if item is not found or an error is occurred, add device to collection
                    if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
                    {
                        COMPortError();
                        return;
                    }
                    else
                    {
                        // A failed version read drops one stored record for this channel and ends
                        // the search for it. This match uses the DEVICECODE property left by the
                        // previously identified device, because this path has not yet set its own.
                        var device = DeviceList.Where(D => (D.PollingAddress == channelNumber) && (D.ContainsKey("MUXADDRESS")) && (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && (D.ContainsKey("CONNECTIONTYPE")) && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]) && (D.ContainsKey("DEVICECODE")) && (D["DEVICECODE"] == ConnectionProperties["DEVICECODE"])).FirstOrDefault();
                        if (device != null)
                        {
                            DeviceList.Remove(device);
                        }
                        Log.Error("Read failed for Software Version parameter. Device not found at the channel number" + channelNumber);
                        return;
                    }
                }

                // The polling-address read comes after the version check, so a device that fails
                // the version read is never asked for its polling address.
                ReadPollingAddress();
                if (StatusCode.IsGood(_StatusCode) && _ValueResultCollection != null && _ValueResultCollection.Contains("VA_PollingAddress") && _ValueResultCollection["VA_PollingAddress"].Value != null)
                {
                    hartDeviceIdentity.Address = int.Parse(_ValueResultCollection["VA_PollingAddress"].Value.ToString());
                }
                else
                {
                    Log.Error("Read failed for Polling address parameter. Device not found at the channel number" + channelNumber);
                }
                //Assign polling and address value to the channel number
                _DataSource.Address = hartDeviceIdentity.PollingAddress = channelNumber;
                hartDeviceIdentity.MuxDeviceTypeCode = _MuxDeviceTypeCode;
                hartDeviceIdentity.MuxManufacturerID = _MuxManufactureId;
                hartDeviceIdentity.MuxHartDeviceID = _MuxHartDeviceId;
                // This code is written for the new multiplexers which is Multiplexer with USB to rs485 and VA3 direct connection & other connections
                if (ConnectionProperties != null && ConnectionProperties.ContainsKey("MUXADDRESS"))
                {
                    hartDeviceIdentity.MuxAddress = Convert.ToInt32(ConnectionProperties["MUXADDRESS"]);
                }
                // The version value becomes both DeviceCode and SoftwareRevision before DEVICECODE
                // is written. The registry lookup and the record matches then all key on this
                // number.
                hartDeviceIdentity.SoftwareRevision = hartDeviceIdentity.DeviceCode = Convert.ToInt32(SoftWareVerResult.Value);
                ConnectionProperties["DEVICECODE"] = hartDeviceIdentity.DeviceCode.ToString();
                // Worked example: version 372 with no registry entry "372" falls back to "300".
                // DeviceCode drops to 361, while SoftwareRevision stays 372 and the DEVICECODE
                // property stays "372".
                DeviceInformationDefinition deviceInfo = GetDeviceInformation(hartDeviceIdentity);
                //Gaurd
                if (deviceInfo != null)
                {
                    hartDeviceIdentity.DeviceModel = deviceInfo.Name;
                    hartDeviceIdentity.IsSupported = true;
                }
                else
                {
                    hartDeviceIdentity.DeviceModel = hartDeviceIdentity.DeviceTag = "Unknown";
                    hartDeviceIdentity.IsSupported = false;
                    Log.Error(string.Format("Device found at the Channel Number {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", channelNumber));
                }
                //Transmitter registry specific
                Item tagItem = GetTagItem(hartDeviceIdentity);
                ItemValueResult tagResult = null;

                //Check for NullReferenceException
                if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                {
                    hartDeviceIdentity.DeviceTag = GetDeviceTag(hartDeviceIdentity);
                }
                else
                {
                    //Should not retry
                    _OperationContext = new OperationContext();

                    // As in the other branches, the tag read's status is what the record clean-up
                    // and the add below depend on.
                    _StatusCode = _DataSource.Read(_OperationContext, tagItem, out tagResult, out diagnosticInfo);

                    if (StatusCode.IsGood(_StatusCode) && tagResult != null && tagResult.Value != null && tagResult.Value.ToString().Trim() != string.Empty)
                    {
                        hartDeviceIdentity.DeviceTag = Regex.Replace(tagResult.Value.ToString().Trim(), "[\\x01-\\x1F]", "_");
                    }
                    else if (StatusCode.IsGood(_StatusCode) && !string.IsNullOrEmpty(hartDeviceIdentity.DeviceModel))
                    {
                        hartDeviceIdentity.DeviceTag = GetDeviceTag(hartDeviceIdentity);
                    }

                    //Even if item is not found or an error is occurred, add device to collection
                    if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
                    {
                        COMPortError();
                        return;
                    }
                    else if (StatusCode.IsError(_StatusCode) && DeviceList != null)
                    {
                        var dev = DeviceList.Where(D => (D.PollingAddress == channelNumber) && (D.ContainsKey("MUXADDRESS")) && (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && (D.ContainsKey("CONNECTIONTYPE")) && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]) && (D.ContainsKey("DEVICECODE")) && (D["DEVICECODE"] == ConnectionProperties["DEVICECODE"])).FirstOrDefault();
                        if (dev != null)
                        {
                            DeviceList.Remove(dev);
                        }
                    }
                }

                // Dropping the existing record before the add keeps a re-scan from listing the
                // same channel and device code twice.
                var existingDevice = DeviceList.Where(D => (D.PollingAddress == channelNumber) && (D.ContainsKey("MUXADDRESS")) && (D["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]) && (D.ContainsKey("CONNECTIONTYPE")) && (D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]) && (D.ContainsKey("DEVICECODE")) && (D["DEVICECODE"] == ConnectionProperties["DEVICECODE"])).FirstOrDefault();
                if (existingDevice != null)
                {
                    DeviceList.Remove(existingDevice);
                }

                // Adding needs a good status from the tag read, or from the polling-address read
                // if no tag item was built, and a non-empty model.
                if (StatusCode.IsGood(_StatusCode) && !string.IsNullOrEmpty(hartDeviceIdentity.DeviceModel))
                {
                    AddDeviceList(hartDeviceIdentity);

                    //Sleep the thread
                    Thread.Sleep(65);

                    Log.Debug(string.Format("Device found at the Channel Number {0} and Device Model is {1}", channelNumber, hartDeviceIdentity.DeviceModel));
                }
            }
        }
        
        /// <summary>
        /// Checks for device existance
        /// </summary>
        /// <param name="deviceIdentifier"></param>
        /// <returns></returns>
        protected override bool CheckDeviceExist(DeviceIdentity deviceIdentifier)
        {
            // A stored identity counts as a match when its connection type, polling address and
            // device code equal the candidate's. Its MUXADDRESS is compared with the current mux's
            // property, not with the candidate's own. Null entries are skipped.
            foreach (DeviceIdentity dev in _DeviceList)
            {
                if (dev != null
                    && dev["CONNECTIONTYPE"] == deviceIdentifier["CONNECTIONTYPE"] //COM4
                    && dev["MUXADDRESS"] == ConnectionProperties["MUXADDRESS"]  //MUX
                    && dev["POLLINGADDRESS"] == deviceIdentifier["POLLINGADDRESS"] //pollingAddress
                    && dev["DEVICECODE"] == deviceIdentifier["DEVICECODE"] // device
                    )
                {
                    // The method returns on the first match; an empty list gives false.
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// SetDeviceIdentityValue sets this for the instrument being polled, and PollDevice reads
        /// it after PollChannel returns to rewrite HARTUNIQUEID. FindTransmitters receives the same
        /// object through a parameter of the same name.
        /// </summary>
        DeviceIdentity hartDeviceIdentity = null;
        /// <summary>
        /// The raw manufacturer byte parsed from the unique address, without the -128 offset
        /// applied to ManufacturerID. It stays 0 until the first instrument is parsed.
        /// </summary>
        int manufactureIdValue = 0;
        /// <summary>
        /// Gets DeviceIdentity object
        /// </summary>
        /// <param name="uniqueAddressResult"></param>
        /// <returns></returns>
        private DeviceIdentity SetDeviceIdentityValue(ItemValueResult uniqueAddressResult)
        {
            //Get device identity
            hartDeviceIdentity = new DeviceIdentity(ConnectionProperties);
            // The unique-address number is turned into hex with leading zeros stripped, then
            // sliced by position: two digits of manufacturer, two of device type, six of device
            // id. The slicing assumes at least ten digits. Example: hex "B77E123456" gives
            // manufacturer 0xB7 = 183, type 0x7E = 126 and device id 0x123456 = 1193046.
            string stringValue = HexaConversion(uniqueAddressResult.Value.ToString());


            //Parse manufacturer id
            string mftrId = stringValue.Substring(0, 2);
            // ManufacturerID is stored as the raw value minus 128, so 183 becomes 55 and 160
            // becomes 32. These are the values FindTransmitters tests against.
            manufactureIdValue = int.Parse(mftrId, NumberStyles.HexNumber);
            hartDeviceIdentity.ManufacturerID = -128;
            hartDeviceIdentity.ManufacturerID += manufactureIdValue;

            // The data source identity receives the same offset id, type and device id. Later
            // reads and the unique id rebuilt in PollDevice therefore use the instrument's values,
            // not the mux's.
            _DataSource.Identity.ManufacturerID = hartDeviceIdentity.ManufacturerID;
            //Parse device type code
            int deviceTypeCode = int.Parse(stringValue.Substring(2, 2), NumberStyles.HexNumber);
            _DataSource.Identity.DeviceTypeCode = hartDeviceIdentity.DeviceTypeCode = deviceTypeCode;

            //Parse device id
            long hartDeviceId = long.Parse(stringValue.Substring(4, 6), NumberStyles.HexNumber);
            _DataSource.Identity.HartDeviceID = hartDeviceIdentity.HartDeviceID = hartDeviceId;

            return hartDeviceIdentity;
        }

        /// <summary>
        /// Scan Mux
        /// </summary>
        /// <param name="muxAddress"></param>
        /// <param name="numberOfInstruments"></param>
        /// <returns></returns>
        private ushort ScanMux(int muxAddress, ushort numberOfInstruments)
        {
            // When an earlier pass left a channel list, it is written back to the data source.
            // Each channel in it is then selected through ChannelNumber and a VA_LoopNumber read
            // is issued for it. A port error ends the scan and returns 0.
            if (_ChannelNumberList != null && _ChannelNumberList.Count > 0 && _DataSource is HartDataSource && (_DataSource as HartDataSource).ChannelList != null)
            {
                //Resetting the xtend channel list only in case of change or modification to the list
                (_DataSource as HartDataSource).ChannelList = _ChannelNumberList;
                foreach (int channelNumber in _ChannelNumberList)
                {
                    _ItemsToRead.Clear();
                    _ItemsToRead.AddItems("VA_LoopNumber");
                    // Each per-channel read gets its own new context.
                    _OperationContext = new OperationContext();
                    (_DataSource as HartDataSource).ChannelNumber = channelNumber;
                    _StatusCode = _DataSource.Read(_OperationContext, _ItemsToRead, out _ValueResultCollection, out _DiagnosticInfoCollection);
                    if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
                    {
                        COMPortError();
                        return numberOfInstruments;
                    }
                }
            }
            // Check is new device list has been discovered, if yes then no need to go for other search technique
            // This has been done for the XTend
            if (_ChannelNumberList != null && _ChannelNumberList.Count > 0)
            {
                //Try to get number of instruments connected for 5 secs and on timeout, try default address
                _ItemsToRead.Clear();
                // With a known channel list the count read is retried up to eleven times (i from 0
                // to 10). Each attempt sits between two 300 ms sleeps, and the loop stops as soon
                // as a count above 0 parses.
                _ItemsToRead.AddItems("VA_NumberOfInstrumentsIL");
                
                // One context is shared by all retries of the count read.
                _OperationContext = new OperationContext();
                //Retry for at least 1 seconds to get device connected information
                for (int i = 0; i <= 10; i++)
                {
                    //Sleep the thread for 300 ms
                    Thread.Sleep(300);

                    _StatusCode = _DataSource.Read(_OperationContext, _ItemsToRead, out _ValueResultCollection, out _DiagnosticInfoCollection);
                    if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
                    {
                        COMPortError();
                        return numberOfInstruments;
                    }
                    // TryParse runs only when the value exists and is non-null. When it fails it
                    // writes 0 into numberOfInstruments, so a value that cannot be parsed counts
                    // as no instruments.
                    if (_ValueResultCollection.Contains("VA_NumberOfInstrumentsIL") && _ValueResultCollection["VA_NumberOfInstrumentsIL"].Value != null && !UInt16.TryParse(_ValueResultCollection["VA_NumberOfInstrumentsIL"].Value.ToString(), out numberOfInstruments))
                    {
                        Log.Error("Failed to typecast from string to UInt16.");
                    }

                    if (numberOfInstruments > 0)
                        break;

                    //Sleep 300 ms before trying again
                    Thread.Sleep(300);
                }
            }
            else
            {
                // With no channel list yet, a single count read is made, without retries.
                _ItemsToRead.Clear();
                _ItemsToRead.AddItems("VA_NumberOfInstrumentsIL");
                _OperationContext = new OperationContext();
                _StatusCode = _DataSource.Read(_OperationContext, _ItemsToRead, out _ValueResultCollection, out _DiagnosticInfoCollection);
                if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
                {
                    COMPortError();
                    return numberOfInstruments;
                }
            }
            // Final parse of whatever the last read returned, done only when its status is good;
            // in the retry path it repeats the loop's parse. A value of "4" returns 4, while "abc"
            // logs an error and returns 0.
            if (StatusCode.IsGood(_StatusCode) && _ValueResultCollection != null && _ValueResultCollection.Contains("VA_NumberOfInstrumentsIL") && _ValueResultCollection["VA_NumberOfInstrumentsIL"].Value != null && _ValueResultCollection["VA_NumberOfInstrumentsIL"].Value != null && !UInt16.TryParse(_ValueResultCollection["VA_NumberOfInstrumentsIL"].Value.ToString(), out numberOfInstruments))
            {
                Log.Error("Failed to typecast from string to UInt16.");
            }
            //Return number of instruments
            return numberOfInstruments;
        }

        /// <summary>
        /// COM port error
        /// </summary>
        private void COMPortError()
        {
            //Stop polling and handle exception
            IsInProgres = false;

            // Every caller checks _StatusCode for one of the two codes below before calling, so
            // message is always set from one of them. The method does not set _IsStop; each caller
            // decides what to do after it returns.
            _DiagnosticInfo.StatusCode = (StatusCode)FDAStatusCodes.BadCommunicationError;

            string message = string.Empty;
            Log.Info("FindTransmitters Step: 33-" + 1);
            if (_StatusCode.Code == 0x80AE0000)
            {
                Log.Info("FindTransmitters Step: 33-" + 2);
                //INVALID_STATE
                message = string.Format("Port {0} is in invalid state/doesn't exist.", ConnectionProperties["PORT"]);
            }
            else if (_StatusCode.Code == 0x80AC0000)
            {
                //TIMEOUT
                Log.Info("FindTransmitters Step: 33-" + 3);
                message = "Multiplexer delayed response is in active and given time is expired, please reset the multiplexer.";
            }
            Log.Info("FindTransmitters Step: 33-" + 4);
            // The same _DiagnosticInfo instance is filled and added to ErrorCollection on every
            // call.
            _DiagnosticInfo.Data = _DiagnosticInfo.AdditionalInfo = message;
            ErrorCollection.Add(_DiagnosticInfo);
            Log.Info("FindTransmitters Step: 33-" + 5);
            //Disconnect from data source once unrecoverable error is occurred
            _DataSource.Disconnect();
            Log.Info("FindTransmitters Step: 33-" + 6);
        }

        /// <summary>
        /// Set the search type if not as expected mux
        /// </summary>
        /// <param name="muxAddress"></param>
        private void CheckSearchType(int muxAddress)
        {
            //Re-veryfying search type for to overwrite 99 for address range-Issue-Mux addres range set 5 and connect to physical address of 5 but result shows one device
            _ItemsToRead.Clear();
            // The read reuses _ItemsToRead and the shared context. A non-good status that is not a
            // port error is ignored, and the scan continues.
            _ItemsToRead.Add(new Item("VA_SearchType"));
            //Verify search type, search type 0 show generic mux 0-14 and search type 1 show device at LSB, search type 2 show device at MSB
            _ValueResultCollection.Clear();
            //Issue wake up multiplexer
            _StatusCode = _DataSource.Read(_OperationContext, _ItemsToRead, out _ValueResultCollection, out _DiagnosticInfoCollection);
            if (StatusCode.IsGood(_StatusCode) && _ValueResultCollection != null && _ValueResultCollection.Count > 0 && _ValueResultCollection.Contains("VA_SearchType") && _ValueResultCollection["VA_SearchType"].Value != null)
            {
                // Only search type 0 is rewritten: to 2 when ISMULTIDROPENABLED converts to true,
                // otherwise to 1, including when the property is missing. Types 1 and 2 are left
                // as read.
                if (Convert.ToByte(_ValueResultCollection["VA_SearchType"].Value) == 0)
                {
                    ItemValueCollection ivCollection = new ItemValueCollection();
                    ItemResultCollection resultCollection = null;
                    DiagnosticInfoCollection diagnosticInfoCollection = null;
                    //For backward compatible DPI behavior where ISMULTIDROPENABLED is not set
                    ivCollection.Add(new ItemValue { Name = "VA_SearchType", Value = ConnectionProperties.ContainsKey("ISMULTIDROPENABLED") && Convert.ToBoolean(ConnectionProperties["ISMULTIDROPENABLED"]) ? 2 : 1 });
                    // Write is called through HartDataSource, so the data source must be one for
                    // this call to work. A failed write is only logged.
                    _StatusCode = (_DataSource as HartDataSource).Write(_OperationContext, ivCollection, out resultCollection, out diagnosticInfoCollection);
                    if (StatusCode.IsError(_StatusCode))
                    {
                        Log.Error("Failed to write Search Type Parameter");
                    }
                }
            }
            else
            {
                //Boundary cond
                if (_StatusCode.Code == 0x80AE0000 || _StatusCode.Code == 0x80AC0000)
                {
                    COMPortError();
                    return;
                }
            }
        }

        /// <summary>
        /// Gets Tag Item
        /// </summary>
        /// <param name="deviceIdentity"></param>
        /// <returns></returns>
        private Item GetTagItem(DeviceIdentity deviceIdentity)
        {
            // A new VA_HartTag item is built on each call; the identity argument does not affect
            // the result.
            return new Item("VA_HartTag");
        }

        /// <summary>
        /// Constructs Device Tag
        /// </summary>
        /// <param name="deviceIdentity"></param>
        /// <returns></returns>
        private string GetDeviceTag(DeviceIdentity deviceIdentity)
        {
            // The tag is the model, an underscore and the device's reported polling address. For
            // example, model "Unknown" with Address 2 gives "Unknown_2".
            return string.Format("{0}{1}{2}", deviceIdentity.DeviceModel, "_", deviceIdentity.Address);
        }

        /// <summary>
        /// Gets Device Information
        /// </summary>
        /// <param name="deviceIdentity"></param>
        /// <returns></returns>
        private DeviceInformationDefinition GetDeviceInformation(DeviceIdentity deviceIdentity)
        {
            DeviceInformationDefinition deviceInfo = null;

            // The exact lookup uses SoftwareRevision, which every caller in this class sets equal
            // to DeviceCode. The fallbacks below run only when that lookup finds nothing.
            deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation(deviceIdentity.SoftwareRevision.ToString());

            if (deviceInfo == null)
            {
                //Try to handle the interop between device type and device model
                if (deviceIdentity.DeviceCode >= 200 && deviceIdentity.DeviceCode <= 299)
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("200");
                    // Inside the fallback ranges DeviceCode is normalised to the range's code.
                    // SoftwareRevision and the DEVICECODE connection property keep the original
                    // number.
                    deviceIdentity.DeviceCode = 200;
                }
                else if (deviceIdentity.DeviceCode >= 300 && deviceIdentity.DeviceCode <= 399)
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("300");
                    // Within 300 to 399: 361 and above become 361, 354 and 352 keep their value,
                    // and the rest become 300. So 372 gives 361, 353 gives 300 and 310 gives 300.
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
                else if (deviceIdentity.DeviceCode == 36864 || deviceIdentity.DeviceCode == 36866)
                {
                    // Each pair of codes shares one registry entry, and DeviceCode keeps its own
                    // value.
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("36864");
                }
                else if (deviceIdentity.DeviceCode == 36865 || deviceIdentity.DeviceCode == 36867)
                {
                    deviceInfo = DeviceRegistry.Configuration.GetDeviceInformation("36865");
                }
            }
            // The result is null when neither the exact lookup nor a fallback finds an entry.
            // Codes outside the listed ranges get no fallback at all.
            return deviceInfo;
        }

        /// <summary>
        /// Turns a decimal number string into uppercase hex without leading zeros. For example,
        /// "4660" gives "1234".
        /// </summary>
        private string HexaConversion(string data)
        {
            string convert = string.Empty;
            //Convert to hexa
            try
            {
                // Trace on a little-endian machine: 4660 is 0x1234, so GetBytes yields 34 12 00 00
                // 00 00 00 00. Reversed, this gives "00-00-00-00-00-00-12-34", and removing the
                // dashes leaves "0000000000001234".
                convert = BitConverter.ToString(BitConverter.GetBytes(Convert.ToUInt64(data)).Reverse().ToArray()).Replace("-", string.Empty);
                // Leading zeros are stripped one at a time, so "0000000000001234" becomes "1234".
                // For 0 every digit is removed, the next Substring throws, and the catch returns
                // an empty string.
                while (convert.Substring(0, 1) == "0") { convert = convert.Substring(1); }
            }
            catch (Exception ex)
            {
                // Non-numeric text, negative numbers and values above UInt64.MaxValue make
                // Convert.ToUInt64 throw. The exception is logged and the partial result, possibly
                // empty, is returned.
                Log.ErrorException("VAHartMuxDeviceFinder :: Exception occurred while converting to hexa string.", ex);
            }
            return convert;
        }
    }
}
