/*
 * Scans a configured list of HART polling addresses, works out which device answers at each one,
 * and keeps the inherited device list in step with what it finds. For each address, PollDevice
 * writes POLLINGADDRESS into ConnectionProperties and reads a fixed batch of identity items
 * through _DataSource. It then builds a DeviceIdentity with a hex unique ID, and picks a device
 * code from the device type plus at most one follow-up read. GetDeviceInformation resolves that
 * code against the DeviceRegistry, falling back to range-wide entries and sometimes rewriting the
 * code. GetTagItem and GetDeviceTag supply the tag item to read and the fallback tag text. The
 * _IsStop flag is checked after most reads, so a stop request ends the scan early and clears
 * IsInProgres.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Configuration;
using SOLRELIO.HART;
using System.Linq;
using SOLRELIO.Network;
using System.Reflection;
using System.Threading;


namespace PRINENOR.Hart
{
    /// <summary>
    /// Overrides only PollDevice. DeviceList, AddDeviceList, ConnectionProperties, _DataSource,
    /// _IsStop, IsInProgres and ParseToStringList are not declared here, so they come from
    /// HartDeviceFinder and are shared with it.
    /// </summary>
    public class VAHartDeviceFinder : HartDeviceFinder
    {
        /// <summary>
        /// Runs the whole scan synchronously on the calling thread, one address at a time, then
        /// disconnects the data source and clears IsInProgres. A device is added to DeviceList only
        /// when its final read is good and it has a non-empty model name.
        /// </summary>
        protected override void PollDevice()
        {
            string deviceAddress = null;
            // TryGetValue leaves deviceAddress null when ADDRESSSET is absent, so the parse below
            // must cope with a null or empty text.
            ConnectionProperties.TryGetValue("ADDRESSSET", out deviceAddress);
            _DeviceAddressList = ParseToStringList(Convert.ToString(deviceAddress));

            // The parsed list order is the scan order. Each address is handled independently, and
            // a break from any stop check skips all remaining addresses.
            foreach (int address in _DeviceAddressList)
            {
                // Short 2 ms pause before each address's first read.
                Thread.Sleep(2);

                // Stored in the shared connection properties before any read at this address. It
                // is not reset afterwards, so it still holds the last scanned address when the
                // loop ends.
                ConnectionProperties["POLLINGADDRESS"] = address.ToString();

                // One context is reused for every read at this address, with retries set to zero,
                // so each read is attempted once.
                OperationContext oc = new OperationContext { NumberOfRetry = 0 };

                ItemCollection deviceInfoItemCollection = new ItemCollection();
                // Requests six identity items in one batch. Their names are used again below as
                // keys into resultCollection, so the two lists must stay in step.
                deviceInfoItemCollection.AddItems(new string[] { "VA_DeviceType", "VA_DeviceId", "VA_ManufacturerId", "VA_MfgId", "VA_RevLevelUnivCmdDoc", "VA_RevLevelXmtrSpecificDoc" });

                ItemValueResultCollection resultCollection = null;
                DiagnosticInfoCollection diagnosticInfoCollection = null;                
                StatusCode result;

                // Identity batch read. Its status decides between the found-device path, the error
                // path that drops a stale list entry, and doing nothing.
                result = _DataSource.Read(oc, deviceInfoItemCollection, out resultCollection, out diagnosticInfoCollection);

                // Stop is checked only after the read returns, so a pending read always completes
                // before the scan halts. Break leaves the loop, so the disconnect after it still
                // runs.
                if (_IsStop)
                {
                    IsInProgres = false;

                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}"
                               , ConnectionProperties["PORT"], address));

                    break;
                }

                // Set only after the identity read, so every later read for this address runs with
                // the data source's Address already updated.
                _DataSource.Address = address;

                // Treats the address as occupied when the batch status is good and at least one
                // returned value is non-null. Values that are still null are converted below by
                // Convert, which turns null into 0.
                if (SOLRELIO.Common.StatusCode.IsGood(result) && resultCollection != null && resultCollection.Count > 0 && resultCollection.Any(vr => vr.Value != null))
                {
                    DeviceIdentity deviceIdentity = new DeviceIdentity(ConnectionProperties);

                    // The chained assignment writes the same value into both the new
                    // DeviceIdentity and the data source's own Identity.
                    deviceIdentity.DeviceTypeCode = _DataSource.Identity.DeviceTypeCode = Convert.ToInt32(resultCollection["VA_DeviceType"].Value);

                    // HartDeviceID is read as a 64-bit value and stored in both identities like
                    // the device type.
                    deviceIdentity.HartDeviceID = deviceIdentity.HartDeviceID = _DataSource.Identity.HartDeviceID = Convert.ToInt64(resultCollection["VA_DeviceId"].Value);

                    // The identity keeps the raw manufacturer value minus 128, for example raw 200
                    // gives 72. The unique ID below uses the raw value instead.
                    deviceIdentity.ManufacturerID = -128 + Convert.ToInt32(resultCollection["VA_ManufacturerId"].Value);
                    // Copies the adjusted manufacturer value into the data source identity as
                    // well.
                    deviceIdentity.ManufacturerID = _DataSource.Identity.ManufacturerID = deviceIdentity.ManufacturerID;

                    deviceIdentity.HartDeviceMfgID = _DataSource.Identity.HartDeviceMfgID = Convert.ToInt64(resultCollection["VA_MfgId"].Value);

                    // HARTRevision is taken from the universal command document revision item.
                    deviceIdentity.HARTRevision = _DataSource.Identity.HARTRevision = Convert.ToInt32(resultCollection["VA_RevLevelUnivCmdDoc"].Value);

                    // Concatenates uppercase hex fields: MfgId padded to 8, raw manufacturer
                    // unpadded, device type unpadded, revision padded to 4, device ID padded to 8,
                    // and transmitter document revision padded to 4. For example, MfgId 26,
                    // manufacturer 200, type 126, revision 5, ID 4660 and doc revision 3 give
                    // "0000001AC87E0005000012340003". Because two fields are unpadded, the length
                    // varies.
                    string uniqueID = _DataSource.Identity.HartDeviceMfgID.ToString("X").PadLeft(8, '0')
                                        + Convert.ToInt32(resultCollection["VA_ManufacturerId"].Value).ToString("X")
                                        + _DataSource.Identity.DeviceTypeCode.ToString("X")
                                        + _DataSource.Identity.HARTRevision.ToString("X").PadLeft(4, '0')
                                        + _DataSource.Identity.HartDeviceID.ToString("X").PadLeft(8, '0')
                                        + Convert.ToInt32(resultCollection["VA_RevLevelXmtrSpecificDoc"].Value).ToString("X").PadLeft(4, '0');
                                            
                    // Stored lowercased, so the example above becomes
                    // "0000001ac87e0005000012340003".
                    deviceIdentity.HARTUNIQUEID = uniqueID.ToLower();

                    DiagnosticInfo diagnosticInfo = null;

                    // For device type 126, the device code depends on the trimmed prefix of the
                    // VA_ActuatorSize value, not on a software version read.
                    if (deviceIdentity.DeviceTypeCode == 126)
                    {
                        Item actuatorSizeIDItem = new Item("VA_ActuatorSize");
                        ItemValueResult actuatorSizeIDResult = null;

                        // Single read reusing the retry-free context. Its status is the one tested
                        // by both prefix branches below.
                        result = _DataSource.Read(oc, actuatorSizeIDItem, out actuatorSizeIDResult, out diagnosticInfo);

                        // Stop check after the actuator read.
                        if (_IsStop)
                        {
                            IsInProgres = false;
                            Log.Info(Thread.CurrentThread.ManagedThreadId
                                        , Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                        , string.Format("Polling is stopped for port {0}", ConnectionProperties["PORT"]));

                            // Unlike the break used at other stop checks, this return exits
                            // PollDevice directly, so the disconnect after the loop does not run
                            // on this path.
                            return;
                        }

                        // Value trimmed and starting with "XTE" selects code 36864. For example, "
                        // XTE12 " passes, while "xte12" does not, because StartsWith is
                        // case-sensitive here.
                        if (SOLRELIO.Common.StatusCode.IsGood(result) && actuatorSizeIDResult != null && actuatorSizeIDResult.Value != null && actuatorSizeIDResult.Value.ToString().Trim() != string.Empty && actuatorSizeIDResult.Value.ToString().Trim().StartsWith("XTE"))
                        {
                            // Address, SoftwareRevision and DeviceCode are set only once a code
                            // has been chosen. On the fallback path below, Address stays unset.
                            deviceIdentity.Address = address;
                            deviceIdentity.SoftwareRevision = 36864;
                            deviceIdentity.DeviceCode = 36864;

                            Log.Info("1.actuatorSizeIDResult.Value.ToString(): " + actuatorSizeIDResult.Value.ToString());
                            Log.Info("1.deviceIdentity.DeviceCode: " + deviceIdentity.DeviceCode.ToString());

                            // GetDeviceInformation can rewrite DeviceCode for range codes. For
                            // 36864 it only changes which registry key is looked up.
                            DeviceInformationDefinition deviceInformationDefinition = GetDeviceInformation(deviceIdentity);

                            if (deviceInformationDefinition != null)
                            {
                                deviceIdentity.DeviceModel = deviceInformationDefinition.Name;
                                deviceIdentity.IsSupported = true;
                            }
                            else
                            {
                                // When the registry has no entry, both model and tag become
                                // "Unknown". The tag may still be replaced by the tag read below.
                                deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                                deviceIdentity.IsSupported = false;
                                Log.Error(string.Format("Device found at the address {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", address));
                            }

                            //VA_HartTag
                            Item tagItem = GetTagItem(deviceIdentity);

                            // GetTagItem as written always returns a VA_HartTag item with a name,
                            // so this branch takes the else path and reads the tag from the
                            // device.
                            if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                            {
                                // Fallback tag built from model and address, such as "Unknown_3".
                                deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                            }
                            else
                            {
                                ItemValueResult deviceTag = null;

                                // Overwrites result, so the later status checks and the final
                                // error log at the end of this iteration use the tag read's
                                // status.
                                result = _DataSource.Read(oc, tagItem, out deviceTag, out diagnosticInfo);

                                if (_IsStop)
                                {
                                    IsInProgres = false;
                                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}"
                                               , ConnectionProperties["PORT"], address));
                                    // This break sits inside nested ifs and ends the whole foreach
                                    // loop, not just this branch.
                                    break;
                                }

                                // A good, non-blank tag is trimmed before control characters are
                                // replaced.
                                if (SOLRELIO.Common.StatusCode.IsGood(result) && deviceTag != null && deviceTag.Value != null && deviceTag.Value.ToString().Trim() != string.Empty)
                                {
                                    // Each character from \x01 to \x1F becomes "_", so "PT\x01101"
                                    // becomes "PT_101". Trim has already removed leading and
                                    // trailing tabs and line breaks, and \x00 is left as is.
                                    deviceIdentity.DeviceTag = Regex.Replace(deviceTag.Value.ToString().Trim(), @"[\x01-\x1F]", "_");
                                }
                                else if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                                {
                                    // On a good read with a blank or null value, falls back to the
                                    // generated tag. On a bad read, the tag keeps whatever it held
                                    // before.
                                    deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                                }
                            }
                            // Any existing entry for the same address and connection type is
                            // removed first, so a rescan replaces rather than duplicates it. The
                            // lookup is evaluated twice with the same predicate.
                            if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                            {
                                DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                            }

                            // result here is the tag read's status. A device whose model is
                            // "Unknown" is still added, because that model string is non-empty,
                            // with IsSupported false.
                            if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                            {
                                AddDeviceList(deviceIdentity);
                                Log.Debug(string.Format("Device found at the address {0} and Device Model is {1}", address, deviceIdentity.DeviceModel));
                            }
                        }
                        else if (SOLRELIO.Common.StatusCode.IsGood(result) && actuatorSizeIDResult != null && actuatorSizeIDResult.Value != null && actuatorSizeIDResult.Value.ToString().Trim() != string.Empty 
                                && (actuatorSizeIDResult.Value.ToString().Trim().StartsWith("ICO") || actuatorSizeIDResult.Value.ToString().Trim().StartsWith("IC3")))
                        {
                            // A trimmed value starting with "ICO" or "IC3" selects code 36865.
                            // These assignments mirror the "XTE" branch.
                            deviceIdentity.Address = address;
                            deviceIdentity.SoftwareRevision = 36865;
                            deviceIdentity.DeviceCode = 36865;

                            Log.Info("2.actuatorSizeIDResult.Value.ToString(): " + actuatorSizeIDResult.Value.ToString());
                            Log.Info("2.deviceIdentity.DeviceCode: " + deviceIdentity.DeviceCode.ToString());

                            // Registry lookup for 36865. GetDeviceInformation does not change this
                            // code.
                            DeviceInformationDefinition deviceInformationDefinition = GetDeviceInformation(deviceIdentity);

                            if (deviceInformationDefinition != null)
                            {
                                deviceIdentity.DeviceModel = deviceInformationDefinition.Name;
                                deviceIdentity.IsSupported = true;
                            }
                            else
                            {
                                deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                                deviceIdentity.IsSupported = false;
                                Log.Error(string.Format("Device found at the address {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", address));
                            }

                            //VA_HartTag
                            Item tagItem = GetTagItem(deviceIdentity);

                            // Same tag handling as the "XTE" branch: the device tag is read, then
                            // sanitized or replaced by the fallback.
                            if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                            {
                                deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                            }
                            else
                            {
                                ItemValueResult deviceTag = null;

                                // The tag read status again becomes result for the list update and
                                // the error log.
                                result = _DataSource.Read(oc, tagItem, out deviceTag, out diagnosticInfo);

                                if (_IsStop)
                                {
                                    IsInProgres = false;
                                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}"
                                               , ConnectionProperties["PORT"], address));
                                    // Break ends the scan of all remaining addresses.
                                    break;
                                }

                                if (SOLRELIO.Common.StatusCode.IsGood(result) && deviceTag != null && deviceTag.Value != null && deviceTag.Value.ToString().Trim() != string.Empty)
                                {
                                    deviceIdentity.DeviceTag = Regex.Replace(deviceTag.Value.ToString().Trim(), @"[\x01-\x1F]", "_");
                                }
                                else if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                                {
                                    deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                                }
                            }

                            // Replaces any earlier entry at this address and connection type.
                            if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                            {
                                DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                            }
                            // Added only when the tag read was good and a model name exists.
                            if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                            {
                                AddDeviceList(deviceIdentity);
                                Log.Debug(string.Format("Device found at the address {0} and Device Model is {1}", address, deviceIdentity.DeviceModel));
                            }
                        }
                        else
                        {
                            // Reached on a bad status, a blank value or an unrecognized prefix.
                            // Convert.ToString tolerates a null Value here.
                            Log.Info("3.actuatorSizeIDResult.Value.ToString(): " + (actuatorSizeIDResult != null ? Convert.ToString(actuatorSizeIDResult.Value) : string.Empty));
                            Log.Info("3.deviceIdentity.DeviceCode: " + deviceIdentity.DeviceCode.ToString());

                            // The identity is marked unsupported but is neither added to
                            // DeviceList nor removed from it, so an entry from an earlier scan at
                            // this address stays.
                            deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                            deviceIdentity.IsSupported = false;
                            Log.Error(string.Format("Device found at the address {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", address));
                        }
                    }
                    else if (deviceIdentity.DeviceTypeCode == 127)
                    {
                        // For device type 127, a user level read comes first. This read is not
                        // followed by a stop check.
                        ItemValueResult UserLevelResult = null;
                        Item UserLevelItem = new Item("VA_UserLevelLogged");

                        result = _DataSource.Read(oc, UserLevelItem, out UserLevelResult, out diagnosticInfo);

                        if (SOLRELIO.Common.StatusCode.IsGood(result) && UserLevelResult != null)
                        {
                            // Stored only on a good status. A null value converts to 0.
                            deviceIdentity.UserLevel = Convert.ToInt32(UserLevelResult.Value);                            
                        }

                        // The prefix of VA_LogicCardManufacturer picks the code for this type. The
                        // variable name is reused from the type 126 branch.
                        Item actuatorSizeIDItem = new Item("VA_LogicCardManufacturer");
                        ItemValueResult actuatorSizeIDResult = null;

                        // Overwrites the status of the user level read. Only this status is tested
                        // below.
                        result = _DataSource.Read(oc, actuatorSizeIDItem, out actuatorSizeIDResult, out diagnosticInfo);

                        if (_IsStop)
                        {
                            IsInProgres = false;
                            Log.Info(Thread.CurrentThread.ManagedThreadId
                                        , Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name
                                        , string.Format("Polling is stopped for port {0}", ConnectionProperties["PORT"]));

                            // Returns directly like the type 126 stop check, skipping the
                            // disconnect after the loop.
                            return;
                        }

                        // A trimmed value starting with "1" selects code 36866.
                        // GetDeviceInformation looks this up under the 36864 registry entry.
                        if (SOLRELIO.Common.StatusCode.IsGood(result) && actuatorSizeIDResult != null && actuatorSizeIDResult.Value != null && actuatorSizeIDResult.Value.ToString().Trim() != string.Empty && actuatorSizeIDResult.Value.ToString().Trim().StartsWith("1"))
                        {
                            // Same identity assignments as the other branches, with code 36866.
                            deviceIdentity.Address = address;
                            deviceIdentity.SoftwareRevision = 36866;
                            deviceIdentity.DeviceCode = 36866;

                            Log.Info("1.actuatorSizeIDResult.Value.ToString(): " + actuatorSizeIDResult.Value.ToString());
                            Log.Info("1.deviceIdentity.DeviceCode: " + deviceIdentity.DeviceCode.ToString());

                            // May return null, in which case the model becomes "Unknown" below.
                            DeviceInformationDefinition deviceInformationDefinition = GetDeviceInformation(deviceIdentity);

                            if (deviceInformationDefinition != null)
                            {
                                deviceIdentity.DeviceModel = deviceInformationDefinition.Name;
                                deviceIdentity.IsSupported = true;
                            }
                            else
                            {
                                deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                                deviceIdentity.IsSupported = false;
                                Log.Error(string.Format("Device found at the address {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", address));
                            }

                            //VA_HartTag
                            Item tagItem = GetTagItem(deviceIdentity);

                            // The tag read and sanitizing follow the same rules as in the type 126
                            // branches.
                            if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                            {
                                deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                            }
                            else
                            {
                                ItemValueResult deviceTag = null;

                                // result now holds the tag read's status.
                                result = _DataSource.Read(oc, tagItem, out deviceTag, out diagnosticInfo);

                                if (_IsStop)
                                {
                                    IsInProgres = false;
                                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}"
                                               , ConnectionProperties["PORT"], address));
                                    // Break ends the scan, and the disconnect after the loop still
                                    // runs.
                                    break;
                                }

                                if (SOLRELIO.Common.StatusCode.IsGood(result) && deviceTag != null && deviceTag.Value != null && deviceTag.Value.ToString().Trim() != string.Empty)
                                {
                                    deviceIdentity.DeviceTag = Regex.Replace(deviceTag.Value.ToString().Trim(), @"[\x01-\x1F]", "_");
                                }
                                else if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                                {
                                    deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                                }
                            }
                            // Drops the old entry for this address and connection type before
                            // re-adding.
                            if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                            {
                                DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                            }
                            // result comes from the tag read, and the model may be "Unknown".
                            if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                            {
                                AddDeviceList(deviceIdentity);
                                Log.Debug(string.Format("Device found at the address {0} and Device Model is {1}", address, deviceIdentity.DeviceModel));
                            }
                        }
                        else if (SOLRELIO.Common.StatusCode.IsGood(result) && actuatorSizeIDResult != null && actuatorSizeIDResult.Value != null && actuatorSizeIDResult.Value.ToString().Trim() != string.Empty && (actuatorSizeIDResult.Value.ToString().Trim().StartsWith("ICO")
                            || actuatorSizeIDResult.Value.ToString().Trim().StartsWith("0")))
                        {
                            // Reached when the value starts with "ICO" or "0" and did not start
                            // with "1". It selects code 36867, which shares the 36865 registry
                            // entry.
                            deviceIdentity.Address = address;
                            deviceIdentity.SoftwareRevision = 36867;
                            deviceIdentity.DeviceCode = 36867;

                            Log.Info("2.actuatorSizeIDResult.Value.ToString(): " + actuatorSizeIDResult.Value.ToString());
                            Log.Info("2.deviceIdentity.DeviceCode: " + deviceIdentity.DeviceCode.ToString());

                            // Looks up 36867, then falls back to key "36865" when there is no
                            // exact entry.
                            DeviceInformationDefinition deviceInformationDefinition = GetDeviceInformation(deviceIdentity);

                            if (deviceInformationDefinition != null)
                            {
                                deviceIdentity.DeviceModel = deviceInformationDefinition.Name;
                                deviceIdentity.IsSupported = true;
                            }
                            else
                            {
                                deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                                deviceIdentity.IsSupported = false;
                                Log.Error(string.Format("Device found at the address {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", address));
                            }

                            //VA_HartTag
                            Item tagItem = GetTagItem(deviceIdentity);

                            // Same tag handling as above.
                            if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                            {
                                deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                            }
                            else
                            {
                                ItemValueResult deviceTag = null;

                                // Tag read; its status decides whether the device is added.
                                result = _DataSource.Read(oc, tagItem, out deviceTag, out diagnosticInfo);

                                if (_IsStop)
                                {
                                    IsInProgres = false;
                                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}"
                                               , ConnectionProperties["PORT"], address));
                                    // Break ends the loop over addresses.
                                    break;
                                }

                                if (SOLRELIO.Common.StatusCode.IsGood(result) && deviceTag != null && deviceTag.Value != null && deviceTag.Value.ToString().Trim() != string.Empty)
                                {
                                    deviceIdentity.DeviceTag = Regex.Replace(deviceTag.Value.ToString().Trim(), @"[\x01-\x1F]", "_");
                                }
                                else if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                                {
                                    deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                                }
                            }

                            // Removes the previous entry at this address and connection type.
                            if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                            {
                                DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                            }
                            // Adds the device only after a good tag read and a non-empty model.
                            if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                            {
                                AddDeviceList(deviceIdentity);
                                Log.Debug(string.Format("Device found at the address {0} and Device Model is {1}", address, deviceIdentity.DeviceModel));
                            }
                        }
                        else
                        {
                            // Fallback for a bad read or an unmatched value; nothing is added to
                            // or removed from DeviceList.
                            Log.Info("3.actuatorSizeIDResult.Value.ToString(): " + (actuatorSizeIDResult != null ? Convert.ToString(actuatorSizeIDResult.Value) : string.Empty));
                            Log.Info("3.deviceIdentity.DeviceCode: " + deviceIdentity.DeviceCode.ToString());

                            // Marks the identity unknown and unsupported; it is not stored
                            // anywhere afterwards.
                            deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                            deviceIdentity.IsSupported = false;
                            Log.Error(string.Format("Device found at the address {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", address));
                        }
                    }
                    else if (deviceIdentity.DeviceTypeCode == 114)
                    {
                        // Device type 114 needs no follow-up read; the code is fixed at 32778.
                        deviceIdentity.Address = address;
                        deviceIdentity.SoftwareRevision = 32778;
                        deviceIdentity.DeviceCode = 32778;

                        Log.Info("1.deviceIdentity.DeviceCode: " + deviceIdentity.DeviceCode.ToString());

                        // Looks up 32778 directly. The 16400 fallback in GetDeviceInformation also
                        // points at this registry key.
                        DeviceInformationDefinition deviceInformationDefinition = GetDeviceInformation(deviceIdentity);

                        if (deviceInformationDefinition != null)
                        {
                            deviceIdentity.DeviceModel = deviceInformationDefinition.Name;
                            deviceIdentity.IsSupported = true;
                        }
                        else
                        {
                            deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                            deviceIdentity.IsSupported = false;
                            Log.Error(string.Format("Device found at the address {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", address));
                        }

                        // Always yields the VA_HartTag item, so the device tag is read below.
                        Item tagItem = GetTagItem(deviceIdentity);

                        if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                        {
                           // Fallback tag from model and address.
                           deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                        }
                        else
                        {
                            ItemValueResult deviceTag = null;

                            // Tag read status becomes result for the checks below.
                            result = _DataSource.Read(oc, tagItem, out deviceTag, out diagnosticInfo);

                            if (_IsStop)
                            {
                                IsInProgres = false;
                                Log.Info(string.Format("Polling is stopped for port {0} at address {1}"
                                           , ConnectionProperties["PORT"], address));
                                // Break ends the whole scan.
                                break;
                            }

                            // Trims the tag and replaces control characters as in the other
                            // branches.
                            if (SOLRELIO.Common.StatusCode.IsGood(result) && deviceTag != null && deviceTag.Value != null && deviceTag.Value.ToString().Trim() != string.Empty)
                            {
                                deviceIdentity.DeviceTag = Regex.Replace(deviceTag.Value.ToString().Trim(), @"[\x01-\x1F]", "_");
                            }
                            else if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                            {
                                // Generated tag used when the read was good but blank.
                                deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                            }
                        }

                        // Replaces any earlier list entry for this address and connection type.
                        if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                        {
                            DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                        }

                        // Added only on a good tag read with a model name.
                        if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                        {
                            AddDeviceList(deviceIdentity);
                            Log.Debug(string.Format("Device found at the address {0} and Device Model is {1}", address, deviceIdentity.DeviceModel));
                        }
                    }
                    else
                    {
                        //VA_SoftwareVersionID
                        Item softwareVersionID = new Item("VA_SoftwareVersionID");
                        // For all other device types, the device's software version value becomes
                        // the device code.
                        ItemValueResult softwareVersionIDResult = null;
                        // This read's status decides whether the device is accepted at all.
                        result = _DataSource.Read(oc, softwareVersionID, out softwareVersionIDResult, out diagnosticInfo);

                        if (_IsStop)
                        {
                            IsInProgres = false;
                            Log.Info(string.Format("Polling is stopped for port {0} at address {1}"
                                       , ConnectionProperties["PORT"], address));
                            // Break ends the scan, and the disconnect still runs.
                            break;
                        }

                        // Rejects the device on a bad status, a missing result, a null value, or a
                        // result that does not report success itself.
                        if (!SOLRELIO.Common.StatusCode.IsGood(result) || softwareVersionIDResult == null || softwareVersionIDResult.Value == null || !softwareVersionIDResult.IsSuccess())
                        {
                            // A device that answered the identity read but failed this one is
                            // removed from DeviceList if present.
                            if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                            {
                                DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());                 
                            }
                        }
                        else
                        {
                            deviceIdentity.Address = address;
                            // The same numeric value is used as both SoftwareRevision and
                            // DeviceCode. For example, 352 gives a device code of 352 before the
                            // registry lookup.
                            deviceIdentity.SoftwareRevision = Convert.ToInt32(softwareVersionIDResult.Value);
                            deviceIdentity.DeviceCode = Convert.ToInt32(softwareVersionIDResult.Value);

                            Log.Info("4.deviceIdentity.DeviceCode: " + deviceIdentity.DeviceCode.ToString());

                            // May rewrite DeviceCode, for example 365 becomes 361, before the
                            // model is taken from the registry.
                            DeviceInformationDefinition deviceInformationDefinition = GetDeviceInformation(deviceIdentity);

                            if (deviceInformationDefinition != null)
                            {
                                deviceIdentity.DeviceModel = deviceInformationDefinition.Name;
                                deviceIdentity.IsSupported = true;
                            }
                            else
                            {
                                deviceIdentity.DeviceModel = deviceIdentity.DeviceTag = "Unknown";
                                deviceIdentity.IsSupported = false;
                                Log.Error(string.Format("Device found at the address {0}. DeviceInformationDefinition is not defined in the DeviceRegistry.", address));
                            }

                            //VA_HartTag
                            Item tagItem = GetTagItem(deviceIdentity);

                            // Same tag handling as the other branches.
                            if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                            {
                                deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                            }
                            else
                            {
                                ItemValueResult deviceTag = null;

                                // Tag read; result then reflects this read.
                                result = _DataSource.Read(oc, tagItem, out deviceTag, out diagnosticInfo);

                                if (_IsStop)
                                {
                                    IsInProgres = false;
                                    Log.Info(string.Format("Polling is stopped for port {0} at address {1}"
                                               , ConnectionProperties["PORT"], address));
                                    // Break ends the loop over addresses.
                                    break;
                                }

                                // A non-blank tag is trimmed and has its control characters
                                // replaced with "_".
                                if (SOLRELIO.Common.StatusCode.IsGood(result) && deviceTag != null && deviceTag.Value != null && deviceTag.Value.ToString().Trim() != string.Empty)
                                {
                                    deviceIdentity.DeviceTag = Regex.Replace(deviceTag.Value.ToString().Trim(), @"[\x01-\x1F]", "_");
                                }
                                else if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                                {
                                    // Fallback tag, which uses the possibly rewritten model name
                                    // and this address.
                                    deviceIdentity.DeviceTag = GetDeviceTag(deviceIdentity);
                                }
                            }
                            // Removes the earlier entry for this address and connection type.
                            if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                            {
                                DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                            }
                            // Added only after a good tag read and a non-empty model.
                            if (SOLRELIO.Common.StatusCode.IsGood(result) && !string.IsNullOrEmpty(deviceIdentity.DeviceModel))
                            {
                                AddDeviceList(deviceIdentity);
                                Log.Debug(string.Format("Device found at the address {0} and Device Model is {1}", address, deviceIdentity.DeviceModel));
                            }
                        }
                    }

                    // Of the branches above, only the software version path can leave DeviceCode
                    // at 32771, since the other branches assign fixed codes and
                    // GetDeviceInformation rewrites only the 200 to 699 ranges. This runs after
                    // AddDeviceList.
                    if (deviceIdentity.DeviceCode == 32771)
                    {
                        //VA_LDMRevision
                        Item parameterSetVersionItem = new Item("VA_LDMRevision");
                        ItemValueResult parameterSetVersionResult = null;
                        // Extra read of VA_LDMRevision for this device code only.
                        result = _DataSource.Read(oc, parameterSetVersionItem, out parameterSetVersionResult, out diagnosticInfo);

                        if (_IsStop)
                        {
                            IsInProgres = false;
                            Log.Info(string.Format("Polling is stopped for port {0} at address {1}"
                                       , ConnectionProperties["PORT"], address));
                            // Break ends the scan.
                            break;
                        }

                        // ParameterSetVersion is set only on a good read with a non-null value.
                        // Otherwise it is left unchanged.
                        if (SOLRELIO.Common.StatusCode.IsGood(result) && parameterSetVersionResult != null && parameterSetVersionResult.Value != null && deviceIdentity != null)
                        {
                            Log.Info(string.Format("Parameter set version is: {0}", Convert.ToString(parameterSetVersionResult.Value)));
                            // Stored as text via Convert.ToString, so a numeric value is kept as
                            // its decimal string.
                            deviceIdentity.ParameterSetVersion = Convert.ToString(parameterSetVersionResult.Value);
                        }
                    }
                }
                else if (SOLRELIO.Common.StatusCode.IsError(result))
                {                    
                    // On an error status from the identity read, any stale entry for this address
                    // is dropped. A non-error status that is not good, or a good status with all
                    // values null, leaves the list untouched.
                    if (DeviceList != null && DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null)
                    {
                        DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                    }
                }    

                // Tests whatever read last set result, so a found device whose later tag or
                // revision read errored is also logged as not found.
                if (SOLRELIO.Common.StatusCode.IsError(result))
                    Log.Error("Device not found at the address " + address.ToString());

                // 20 ms pause after each address before moving to the next.
                Thread.Sleep(20);

            }

            //Disconnect from Live Device
            _DataSource.Disconnect();

            // Also reached after a break from a stop check, so IsInProgres ends false on both
            // normal completion and a break.
            IsInProgres = false;
        }

        /// <summary>
        /// Gets the tag item.
        /// </summary>
        /// <param name="deviceIdentity">The device identity.</param>
        /// <returns></returns>
        private Item GetTagItem(DeviceIdentity deviceIdentity)
        {
            // Ignores deviceIdentity and always names the VA_HartTag item, so every caller reads
            // the tag from the device.
            return new Item("VA_HartTag");
        }

        /// <summary>
        /// Gets the name of the device tag.
        /// </summary>
        /// <param name="deviceIdentity">The device identity.</param>
        /// <returns></returns>
        private string GetDeviceTag(DeviceIdentity deviceIdentity)
        {
            // Joins model and address with an underscore. For example, model "Unknown" at address
            // 3 gives "Unknown_3".
            return string.Format("{0}{1}{2}", deviceIdentity.DeviceModel, "_", deviceIdentity.Address);
        }

        /// <summary>
        /// Gets the device information.
        /// </summary>
        /// <param name="deviceIdentity">The device identity.</param>
        /// <returns></returns>
        private DeviceInformationDefinition GetDeviceInformation(DeviceIdentity deviceIdentity)
        {
            // Tries an exact registry match on the decimal device code first. A match leaves
            // DeviceCode unchanged.
            DeviceInformationDefinition deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation(deviceIdentity.DeviceCode.ToString());

            if (deviceInformation == null)
            {
                // Codes 200 to 299 without an exact entry share the "200" entry, and DeviceCode is
                // rewritten to 200. For example, 245 becomes 200.
                if (deviceIdentity.DeviceCode >= 200 && deviceIdentity.DeviceCode <= 299)
                {
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("200");
                    deviceIdentity.DeviceCode = 200;
                }
                else if (deviceIdentity.DeviceCode >= 300 && deviceIdentity.DeviceCode <= 399)
                {
                    // The 300 range uses the "300" entry but keeps sub-codes. For example, 365
                    // becomes 361, 354 and 352 stay as they are, and 310 becomes 300.
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("300");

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
                    // The 400 range collapses to 400, like the 200 range.
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("400");
                    deviceIdentity.DeviceCode = 400;
                }
                else if (deviceIdentity.DeviceCode >= 500 && deviceIdentity.DeviceCode <= 599)
                {
                    // The 500 range collapses to 500.
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("500");
                    deviceIdentity.DeviceCode = 500;
                }
                else if (deviceIdentity.DeviceCode >= 600 && deviceIdentity.DeviceCode <= 699)
                {
                    // The 600 range collapses to 600.
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("600");
                    deviceIdentity.DeviceCode = 600;
                }
                else if (deviceIdentity.DeviceCode == 36864 || deviceIdentity.DeviceCode == 36866)
                {
                    // 36864 and 36866 share the "36864" entry, and DeviceCode is not rewritten.
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36864");
                }
                else if (deviceIdentity.DeviceCode == 36865 || deviceIdentity.DeviceCode == 36867)
                {
                    // 36865 and 36867 share the "36865" entry, with DeviceCode unchanged.
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("36865");
                }
                else if (deviceIdentity.DeviceCode == 16400)
                {
                    // 16400 is looked up under the "32778" entry, and DeviceCode stays 16400.
                    deviceInformation = DeviceRegistry.Configuration.GetDeviceInformation("32778");
                }

            }

            // May be null. Even then, a range code has already been rewritten, for example 245 has
            // become 200 with no entry found.
            return deviceInformation;
        }
    }
}
