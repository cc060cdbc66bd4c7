/*
 * Works out a device's identity by reading named items from a DTM in online mode and filling a
 * DeviceIdentity with the values it finds. Find starts with every numeric identity field set to
 * -1, reads type, manufacturer and ID, and attaches the identity to the online device's data
 * source. For HART it also reads revision items and builds a lower-case hex unique ID. It then
 * picks a branch by device type code and protocol to set DeviceCode, SoftwareRevision and polling
 * address, and in one branch a parameter set version. ReadDeviceTag resolves the model through the
 * device registry, using GetDeviceInformation's range fallback, and then reads or builds a tag.
 */
using System;
using System.Linq;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.DTM;
using SOLRELIO.Util;

namespace PRINENOR.DTM
{
    /// <summary>
    /// Holds only the DTM passed to the constructor, so each Find call reads live values through
    /// that DTM and keeps no results between calls.
    /// </summary>
    public class DTMLorsaVanFinder
    {
        /// <summary>
        /// May be null; Find checks it first and returns null in that case.
        /// </summary>
        DeviceDTMBase _Dtm;

        public DTMLorsaVanFinder(DeviceDTMBase dtm)
        {
            this._Dtm = dtm;
        }

        /// <summary>
        /// Returns null only when no DTM was given. Otherwise it returns an identity even when
        /// reads fail, so fields left at -1 mean the value was not read.
        /// </summary>
        public DeviceIdentity Find()
        {
            if (_Dtm == null)
                return null;
            // -1 marks "not read". Later steps keep a field at -1 unless a read returns a non-null
            // value for it.
            DeviceIdentity deviceIdentity = new DeviceIdentity();
            deviceIdentity.ManufacturerID = -1;
            deviceIdentity.DeviceTypeCode = -1;
            deviceIdentity.HartDeviceID = -1;
            deviceIdentity.SoftwareRevision = -1;
            deviceIdentity.DeviceCode = -1;
            deviceIdentity.PollingAddress = -1;
            ItemValueResultCollection itemValueResults = null;
            DiagnosticInfoCollection diagnosticInfos = null;
            ItemCollection itemCollection = new ItemCollection();
            // Only these three items are asked for in the first read; a bad status here skips
            // every later step and logs the command zero failure.
            itemCollection.AddItems(new string[]{ "VA_DeviceType", "VA_ManufacturerId","VA_DeviceId" });

            OperationContext context = new OperationContext();
            // All reads in this method share this context; they read the device just connected.
            context.OperationMode = OperationMode.Online;
            // Read fills itemValueResults and diagnosticInfos through out parameters; every later
            // read in this method reuses the same two variables, so each read replaces the
            // previous results.
            StatusCode status = _Dtm.Read(context, itemCollection, out itemValueResults, out diagnosticInfos);
            if (StatusCode.IsGood(status))
            {
                // Without an online device and data source the method returns the all -1 identity,
                // even though the read itself succeeded.
                if (_Dtm != null && _Dtm.OnlineDevice != null && _Dtm.OnlineDevice.DataSource != null)
                {
                    // A good status with no result collection returns the -1 identity before
                    // anything is attached to the data source.
                    if (itemValueResults == null)
                        return deviceIdentity;

                    // Items are matched by name, not by position, so a missing item simply leaves
                    // its field at -1.
                    ItemValueResult result = itemValueResults.Where(I => I.Name == "VA_DeviceType").FirstOrDefault();
                    if (result != null && result.Value != null)
                        deviceIdentity.DeviceTypeCode = Convert.ToInt32(result.Value.ToString());
                    result = itemValueResults.Where(I => I.Name == "VA_ManufacturerId").FirstOrDefault();
                    if (result != null && result.Value != null)
                        deviceIdentity.ManufacturerID = Convert.ToInt32(result.Value.ToString());
                    result = itemValueResults.Where(I => I.Name == "VA_DeviceId").FirstOrDefault();
                    if (result != null && result.Value != null)
                        deviceIdentity.HartDeviceID = Convert.ToInt64(result.Value.ToString());
                    // The same object is assigned here, so all later changes in Find are also seen
                    // through the data source.
                    _Dtm.OnlineDevice.DataSource.Identity = deviceIdentity;
                    String uniqueDeviceId;
                    // Only the HART protocol gets the second read and the unique ID; other
                    // protocols go straight to the branch by device type.
                    if(_Dtm.ProtocolID == EnumUtility.GetEnumDescription(Protocols.HART))
                    {
                        itemCollection.Clear();
                        // Re-reads type, ID and manufacturer together with the manufacturer code
                        // and revision items; values found here overwrite those from the first
                        // read.
                        itemCollection.AddItems(new string[] { "VA_DeviceType", "VA_DeviceId", "VA_ManufacturerId", "VA_MfgId", "VA_RevLevelUnivCmdDoc", "VA_RevLevelXmtrSpecificDoc" });
                        status = StatusCode.Bad;
                        status = _Dtm.Read(context, itemCollection, out itemValueResults, out diagnosticInfos);

                        // All three checks must pass, and at least one value must be non-null, or
                        // the identity keeps the first-read values and gets no unique ID.
                        if (StatusCode.IsGood(status) && itemValueResults != null && itemValueResults.Count > 0)
                        {
                            if ( itemValueResults.Any(vr => vr.Value != null))
                            {
                                result = itemValueResults.Where(I => I.Name == "VA_DeviceType").FirstOrDefault();
                                if (result != null && result.Value != null)
                                    deviceIdentity.DeviceTypeCode = Convert.ToInt32(Convert.ToString(result.Value));
                                result = itemValueResults.Where(I => I.Name == "VA_DeviceId").FirstOrDefault();
                                if (result != null && result.Value != null)
                                    deviceIdentity.DeviceID = Convert.ToString(result.Value);
                                result = itemValueResults.Where(I => I.Name == "VA_ManufacturerId").FirstOrDefault();
                                if (result != null && result.Value != null)
                                    deviceIdentity.ManufacturerID = Convert.ToInt32(Convert.ToString(result.Value));
                                result = itemValueResults.Where(I => I.Name == "VA_MfgId").FirstOrDefault();
                                // When the item is present with a null value,
                                // Convert.ToInt32(null) gives 0; when the item is absent, the
                                // field becomes -1.
                                if (result != null && result.Value != null)
                                    deviceIdentity.HartDeviceMfgID = Convert.ToInt32(Convert.ToString(result.Value));
                                else
                                    // Device Manufacturer Code not found.
                                    deviceIdentity.HartDeviceMfgID = result != null ? Convert.ToInt32(result.Value) : -1;
                                // VA_RevLevelXmtrSpecificDoc is requested but not used below;
                                // HARTRevision is filled from VA_RevLevelUnivCmdDoc only.
                                result = itemValueResults.Where(I => I.Name == "VA_RevLevelUnivCmdDoc").FirstOrDefault();
                                if (result != null && result.Value != null)
                                    deviceIdentity.HARTRevision = Convert.ToInt32(result.Value.ToString());

                                // Example: MfgID 38 gives "00000026", ManufacturerID 38 gives
                                // "26", type 200 gives "C8", revision 7 gives "0007", HartDeviceID
                                // 4660 gives "00001234", then "0007" again. The result is
                                // "0000002626c80007000012340007" after ToLower. A field left at -1
                                // gives "FFFFFFFF" for that part.
                                uniqueDeviceId = String.Concat(
                                    deviceIdentity.HartDeviceMfgID.ToString("X").PadLeft(8, '0'),                                    
                                    deviceIdentity.ManufacturerID.ToString("X"),
                                    deviceIdentity.DeviceTypeCode.ToString("X"),
                                    deviceIdentity.HARTRevision.ToString("X").PadLeft(4, '0'),
                                    deviceIdentity.HartDeviceID.ToString("X").PadLeft(8, '0'),
                                    deviceIdentity.HARTRevision.ToString("X").PadLeft(4, '0'));
                                // ToLower makes the ID lower-case hex, whatever the case produced
                                // by the "X" format.
                                deviceIdentity.HARTUNIQUEID = uniqueDeviceId.ToLower();
                            }
                        }
                    }
                    // Clears the items from the earlier read so each branch below sends only its
                    // own items.
                    itemCollection.Clear();
                    // This branch is taken for either of the two XTE/ICON type codes, or for the
                    // CI protocol together with the listed DTM manufacturer ID string.
                    if (deviceIdentity.DeviceTypeCode == Constants.LegacyDeviceTypeCodeForXTEOrICON
                        || deviceIdentity.DeviceTypeCode == Constants.LatestDeviceTypeCodeForXTEOrICON
                        || (_Dtm.ProtocolID == EnumUtility.GetEnumDescription(Protocols.CI) && _Dtm.DtmInfo.ManufacturerID.Equals("4344134")))
                    {
                        // Under CI, the actuator type and size are read instead of the polling
                        // address.
                        if (_Dtm.ProtocolID == EnumUtility.GetEnumDescription(Protocols.CI))
                        {
                            itemCollection.AddItems(new string[] { "VA_XTEFFActuatorType", "VA_ActuatorSize" });
                        }
                        else
                        {
                            // The legacy type code reads actuator size; the latest type code reads
                            // the logic card manufacturer in its place. Both also read the polling
                            // address.
                            if (deviceIdentity.DeviceTypeCode == Constants.LegacyDeviceTypeCodeForXTEOrICON)
                            {
                                itemCollection.AddItems(new string[] { "VA_ActuatorSize", "VA_PollingAddress" });
                            }
                            else if (deviceIdentity.DeviceTypeCode == Constants.LatestDeviceTypeCodeForXTEOrICON)
                            {
                                itemCollection.AddItems(new string[] { "VA_LogicCardManufacturer", "VA_PollingAddress" });
                            }
                        }
                        // Any result collection from here on comes from this read only; a bad
                        // status logs the error and leaves DeviceCode and SoftwareRevision at -1.
                        status = _Dtm.Read(context, itemCollection, out itemValueResults, out diagnosticInfos);
                        if (StatusCode.IsGood(status))
                        {
                            // Picks the item that holds the model prefix: actuator size for the
                            // legacy code, logic card manufacturer otherwise.
                            ItemValueResult result2 = itemValueResults.Where(I => I.Name == (deviceIdentity.DeviceTypeCode == Constants.LegacyDeviceTypeCodeForXTEOrICON ? "VA_ActuatorSize" : "VA_LogicCardManufacturer")).FirstOrDefault();
                            // CI always uses VA_ActuatorSize, whatever the type code.
                            if (_Dtm.ProtocolID == EnumUtility.GetEnumDescription(Protocols.CI))
                            {
                                result2 = itemValueResults.Where(I => I.Name == "VA_ActuatorSize").FirstOrDefault();
                            }
                            // An empty or missing value skips the code mapping, the polling
                            // address and ReadDeviceTag, so the tag and model stay unset.
                            if (result2 != null && result2.Value != null && !String.IsNullOrEmpty(Convert.ToString(result2.Value)))
                            {
                                string actuatorSize = Convert.ToString(result2.Value).Trim();
                                // The first matching prefix wins and sets DeviceCode and
                                // SoftwareRevision to the same number; a value matching no prefix
                                // leaves both at -1.
                                if (actuatorSize.StartsWith("XTE"))
                                {
                                    //XTE Actuator
                                    deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36864;
                                }
                                else if (actuatorSize.StartsWith("1"))
                                {
                                    //XTE DVM
                                    deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36866;
                                }
                                else if (actuatorSize.StartsWith("ICO") || actuatorSize.StartsWith("IC3"))
                                {
                                    //XTE ICO
                                    deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36865;
                                }
                                else if (actuatorSize.StartsWith("0"))
                                {
                                    //XTE Acuvim
                                    deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = 36867;
                                }
                                // A missing item or a null value leaves PollingAddress at -1 and
                                // only logs an error.
                                result2 = itemValueResults.Where(I => I.Name == "VA_PollingAddress").FirstOrDefault();
                                if (result2 != null)
                                {
                                    if (result2.Value != null)
                                    {
                                        deviceIdentity.PollingAddress = Convert.ToInt32(result2.Value.ToString());
                                    }
                                    else
                                    {
                                        Log.Error(string.Format("DTMLorsaVanFinder :: Find : Failed to convert polling address"));
                                    }
                                }
                                else
                                {
                                    Log.Error("DTMLorsaVanFinder :: Find : Failed to read polling Address");
                                }
                                // Runs after the code mapping, because ReadDeviceTag looks the
                                // model up by SoftwareRevision and DeviceCode.
                                status = ReadDeviceTag(deviceIdentity, context, status);
                            }
                        }
                        else
                        {
                            Log.Error("DTMLorsaVanFinder :: Find : Status Code is Bad, reading parameters VA_ActuatorSize & VA_PollingAddress.");
                        }
                    }
                    else if (deviceIdentity.DeviceTypeCode == Constants.DeviceTypeCodeForRTS_HART)
                    {
                        // The RTS type code needs no extra read: its code and revision come from a
                        // constant, and its polling address is fixed at 0.
                        deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = Constants.RTSSoftwareRevision;
                        deviceIdentity.PollingAddress = 0;
                        status = ReadDeviceTag(deviceIdentity, context, status);
                    }
                    else
                    {
                        // Every other device type reads its software version ID and polling
                        // address and maps them through SetToDeviceIdentity.
                        itemCollection.AddItems(new string[]{ "VA_SoftwareVersionID", "VA_PollingAddress" });
                        status = _Dtm.Read(context, itemCollection, out itemValueResults, out diagnosticInfos);
                        if (StatusCode.IsGood(status))
                        {
                            // A good status with no results returns early, so no tag is read.
                            if (itemValueResults == null)
                                return deviceIdentity;

                            // The passed result is replaced inside the method, so what it held
                            // before does not matter.
                            SetToDeviceIdentity(deviceIdentity, itemValueResults, result);

                            // Only this one software revision also reads a parameter set version,
                            // and how it is read depends on the protocol.
                            if (deviceIdentity.SoftwareRevision == Constants.EHOSoftwareRevision)
                            {
                                itemCollection.Clear();
                                // CI gives the whole version as one item; other protocols give
                                // three parts that are joined with dots.
                                if (_Dtm.ProtocolID == EnumUtility.GetEnumDescription(Protocols.CI))
                                {
                                    itemCollection.AddItems(new string[]{ "VA_LDMRevision"});
                                    status = _Dtm.Read(context, itemCollection, out itemValueResults, out diagnosticInfos);
                                    if (StatusCode.IsGood(status))
                                    {
                                        if (itemValueResults != null && itemValueResults.Count > 0)
                                        {
                                            deviceIdentity.ParameterSetVersion =
                                            Convert.ToString(itemValueResults[0].Value);
                                        }
                                    }
                                }
                                else
                                {
                                    // Example: parts "1", "2" and "3" give ParameterSetVersion
                                    // "1.2.3".
                                    itemCollection.AddItems(new string[]{ "VA_LDMRevision1", "VA_LDMRevision2", "VA_LDMRevision3"});
                                    status = _Dtm.Read(context, itemCollection, out itemValueResults, out diagnosticInfos);
                                    if (StatusCode.IsGood(status))
                                    {
                                        // The three parts are taken by position, not by name, so
                                        // all three results must be present and the join follows
                                        // their order in the collection.
                                        if (itemValueResults != null && itemValueResults.Count > 2)
                                        {
                                            deviceIdentity.ParameterSetVersion =
                                            Convert.ToString(itemValueResults[0].Value) + "." +
                                            Convert.ToString(itemValueResults[1].Value) + "." +
                                            Convert.ToString(itemValueResults[2].Value);
                                        }
                                    }
                                }
                            }
                            // Runs even when the parameter set version read fails; that read's
                            // status is then replaced by the tag read's status.
                            status = ReadDeviceTag(deviceIdentity, context, status);
                        }
                        else
                        {
                            Log.Error("DTMLorsaVanFinder :: Find : Status Code is Bad, Device Validation failed.");
                        }
                    }
                }
            }
            else
            {
                Log.Error("DTMLorsaVanFinder :: Find : Status Code is Bad, Failed to read command zero.");
            }
            // The status from the last read is not returned; callers see failures only as fields
            // still at -1 and in the log.
            return deviceIdentity;
        }

        /// <summary>
        /// Fills DeviceCode, SoftwareRevision and PollingAddress from the software version and
        /// polling address results. A missing or unparsable value only logs an error and leaves the
        /// field as it was.
        /// </summary>
        private void SetToDeviceIdentity(DeviceIdentity deviceIdentity, ItemValueResultCollection itemValueResults, ItemValueResult result)
        {
            result = itemValueResults.Where(I => I.Name == "VA_SoftwareVersionID").FirstOrDefault();
            if (result != null)
            {
                int softwareRevision;
                // TryParse keeps a non-numeric version from throwing; Convert.ToString of the
                // value is parsed, so "205" gives 205.
                if (result.Value != null && Int32.TryParse(Convert.ToString(result.Value), out softwareRevision))
                {
                    deviceIdentity.DeviceCode = deviceIdentity.SoftwareRevision = softwareRevision;
                }
                else
                {
                    Log.Error(string.Format("DTMLorsaVanFinder :: Find : Failed to convert Software version ID "));
                }
            }
            else
            {
                Log.Error("DTMLorsaVanFinder :: Find : Failed to read Software Version ID");
            }
            // Unlike the version, the polling address is converted with Convert.ToInt32, so a
            // non-numeric value throws here.
            result = itemValueResults.Where(I => I.Name == "VA_PollingAddress").FirstOrDefault();
            if (result != null)
            {
                if (result.Value != null)
                {
                    deviceIdentity.PollingAddress = Convert.ToInt32(result.Value.ToString());
                }
                else
                {
                    Log.Error(string.Format("DTMLorsaVanFinder :: Find : Failed to convert polling address"));
                }
            }
            else
            {
                Log.Error("DTMLorsaVanFinder :: Find : Failed to read Device Type Code");
            }
        }

        /// <summary>
        /// Sets DeviceModel and DeviceTag, then returns the status of the tag read, or the incoming
        /// status when no read is made.
        /// </summary>
        private StatusCode ReadDeviceTag(DeviceIdentity identity, OperationContext context, StatusCode statusCode)
        {
            // The lookup may change DeviceCode to the start of its range; see
            // GetDeviceInformation.
            DeviceInformationDefinition deviceInformation = GetDeviceInformation(identity);
            if (deviceInformation != null)
            {
                identity.DeviceModel = deviceInformation.Name;
            }
            else
            {
                // With no registry match, both model and tag start as "Unknown"; a good tag read
                // below can still replace the tag.
                identity.DeviceModel = identity.DeviceTag = "Unknown";
            }
            // The item name depends on DeviceModel, so the model must be set before this call.
            Item it = GetTagItem(identity);
            ItemValueResult ivr = null;
            DiagnosticInfo di = null;
            if (it == null || String.IsNullOrEmpty(it.Name))
            {
                identity.DeviceTag = this.GetDeviceTag(identity);
            }
            else
            {
                // The incoming status is overwritten by this read's status, and that is what the
                // method returns.
                statusCode = _Dtm.Read(context, it, out ivr, out di);
                // A non-blank value is used as the tag. With a good status but a blank value, or
                // no result, the tag is built from the model and address instead. A bad status
                // leaves the tag as it was.
                if (StatusCode.IsGood(statusCode) && ivr != null
                    && ivr.Value != null && ivr.Value.ToString().Trim() != String.Empty)
                {
                    // Strips control characters except tab (U+0009), and every character above
                    // U+00FF, so only tab and U+0020 to U+00FF remain.
                    identity.DeviceTag = System.Text.RegularExpressions.Regex.Replace(
                         ivr.Value.ToString().Trim(), "[\\u0000-\\u0008\\u000A-\\u001F\\u0100-\\uFFFF]", "");
                }
                else if (StatusCode.IsGood(statusCode) && !String.IsNullOrEmpty(identity.DeviceModel))
                {
                    identity.DeviceTag = this.GetDeviceTag(identity);
                }
                else if (StatusCode.IsGood(statusCode) && ivr == null)
                {
                    identity.DeviceTag = this.GetDeviceTag(identity);
                }
            }
            // The caller stores this as its own status.
            return statusCode;
        }

        /// <summary>
        /// Builds a fallback tag as model, underscore, address; for example model "RTS" at polling
        /// address 0 gives "RTS_0".
        /// </summary>
        private string GetDeviceTag(DeviceIdentity deviceIdentity)
        {
            string tag = String.Empty;
            // HART uses the polling address read from the device; other protocols use the DTM's
            // bus address.
            if (_Dtm.ProtocolID == EnumUtility.GetEnumDescription(Protocols.HART))
            {
                tag = string.Format("{0}{1}{2}", deviceIdentity.DeviceModel, "_", deviceIdentity.PollingAddress);
            }
            else
            {
                tag = string.Format("{0}{1}{2}", deviceIdentity.DeviceModel, "_", _Dtm.DTMBusAddress);
            }
            return tag;
        }

        /// <summary>
        /// Gets the Device_Tag name to perform Read command.
        /// </summary>
        /// <param name="deviceIdentity"></param>
        /// <returns></returns>
        private Item GetTagItem(DeviceIdentity deviceIdentity)
        {
            Item it;
            // Matches the exact string "RTS", so it depends on the registry name set in
            // ReadDeviceTag.
            if (deviceIdentity.DeviceModel == "RTS")
            {
                it = new Item("VA_HartTag");
            }
            else
            {
                it = new Item("VA_Tag");
            }
            return it;
        }

        /// <summary>
        /// Looks up registry information by exact SoftwareRevision, then falls back to a code range
        /// or a shared XTE code. Returns null when neither matches.
        /// </summary>
        private DeviceInformationDefinition GetDeviceInformation(DeviceIdentity deviceIdentity)
        {
            // SoftwareRevision -1 is looked up as "-1" and falls through all ranges below, so the
            // result is null.
            DeviceInformationDefinition deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation(deviceIdentity.SoftwareRevision.ToString());
            // The fallback checks DeviceCode, not SoftwareRevision; both are set to the same value
            // in every branch of Find that sets them.
            if (deviceInformation == null)
            {
                //Search Range of SoftwareRevisionId if Direct Software revision is not found
                if (deviceIdentity.DeviceCode >= 200 && deviceIdentity.DeviceCode <= 299)
                {
                    //Valve range 200 to 299
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("200");
                    // Example: code 257 is not found directly, so "200" is looked up and
                    // DeviceCode becomes 200, while SoftwareRevision stays 257. The XTE branches
                    // below keep DeviceCode as it is.
                    deviceIdentity.DeviceCode = 200;
                }
                else if (deviceIdentity.DeviceCode >= 300 && deviceIdentity.DeviceCode <= 399)
                {
                    //Positioner range 300 to 399
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("300");
                    deviceIdentity.DeviceCode = 300;
                }
                else if (deviceIdentity.DeviceCode >= 400 && deviceIdentity.DeviceCode <= 499)
                {
                    //PST range 400 - 499
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("400");
                    deviceIdentity.DeviceCode = 400;
                }
                else if (deviceIdentity.DeviceCode >= 500 && deviceIdentity.DeviceCode <= 599)
                {
                    //Relay range 500 to 599
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("500");
                    deviceIdentity.DeviceCode = 500;
                }
                else if (deviceIdentity.DeviceCode >= 600 && deviceIdentity.DeviceCode <= 699)
                {
                    //ENP range 600 to 699
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("600");
                    deviceIdentity.DeviceCode = 600;
                }
                else if (deviceIdentity.DeviceCode == 36864 || deviceIdentity.DeviceCode == 36866)
                {
                    //For XTE firmware 36864 = Actuator, 36866 = DVM.  Both of FW code use GUI 36864
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36864");
                }
                else if (deviceIdentity.DeviceCode == 36865 || deviceIdentity.DeviceCode == 36867)
                {
                    //For XTE firmware 36865 = ICO, 36867 = Acuvim.  Both of FW code use GUI 36865
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36865");
                }
            }
            return deviceInformation;
        }
    }
}
