/*
 * Probes each Modbus address listed in the ADDRESSSET connection property by reading a software
 * version item, and turns each answer into a ModbusDeviceIdentity whose device code is the value
 * read. Some codes trigger extra reads that confirm or rewrite the code, and code 32771 also gets
 * a dotted revision string. GetDeviceInformation resolves the code against DeviceRegistry, falling
 * back to hundreds families, and GetTagItem picks the register holding the device tag, with
 * GetDeviceTag as the model_address default. The old list entry for the address and connection
 * type is removed before the new identity is added. Stop sets the flag that the polling loop
 * checks between addresses.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Modbus;
using SOLRELIO.Network;
using System.Linq;
using PRINENOR.Core;
using System.Text.RegularExpressions;

namespace PRINENOR.Modbus
{
    /// <summary>
    /// This class serves as the device discovery mechanism for MODBUS RTU mode.The base
    /// class of this device finder is inherited from 'ModbusDeviceFinder' class.<br/>
    /// This class has two important methods which discovers the device with in range.
    /// </summary>
    public class VAModbusDeviceFinder : ModbusDeviceFinder
    {

        /// <summary>
        /// This function starts polling for the devices of given net work.
        /// </summary>
        protected override void PollDevice()
        {
            string _addressSet = null;
            ConnectionProperties.TryGetValue("ADDRESSSET", out _addressSet);
            _DeviceAddressList = ParseToStringList(Convert.ToString(_addressSet));

            foreach (int address in _DeviceAddressList)
            {
                // The stop flag is read only here, before each address, so a Stop during a read
                // takes effect at the next address; breaking out still reaches the Disconnect
                // after the loop.
                if (_IsStop)
                {
                    IsInProgres = false;
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Polling is stopped for port " + ConnectionProperties["PORT"] + " at address " + address + "");
                    break;
                }

                Thread.Sleep(25);
                // The address is published both in ConnectionProperties and on _DataSource.Address
                // before the probe read.
                ConnectionProperties["POLLINGADDRESS"] = address.ToString();
                OperationContext operation = new OperationContext();
                // A fresh context per address with zero retries makes the probe of an empty
                // address a single attempt; later reads for a found device raise retries to 3, and
                // that value stays on this context for the remaining reads of the same address.
                operation.NumberOfRetry = 0;
                DiagnosticInfo diagnosticInfo = null;

                Item item = new Item("VA_SoftwareVersionID");
                ItemValueResult itemValue = null;
                _DataSource.Address = address;

                StatusCode status = _DataSource.Read(operation, item, out itemValue, out diagnosticInfo);

                // Any failed probe (bad status, null value or unsuccessful result) drops an
                // earlier entry at this address on the same connection type, so a device that
                // stopped answering leaves the list.
                if (!(StatusCode.IsGood(status) && itemValue.Value != null && itemValue.IsSuccess()))
                {
                    //If any error has occured...
                    if ((DeviceList != null) && (DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null))
                        DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Device not found at the address " + address.ToString() + "");
                    continue;
                }

                ModbusDeviceIdentity _deviceIdentity = new ModbusDeviceIdentity(ConnectionProperties);
                _deviceIdentity.Address = address;
                // All three fields start equal to the probed value; the code-specific branches
                // below may rewrite all three, and GetDeviceInformation later may rewrite
                // DeviceCode alone.
                _deviceIdentity.DeviceTypeCode = _deviceIdentity.SoftwareRevision = _deviceIdentity.DeviceCode = Convert.ToInt32(itemValue.Value);
                
                // Stays true unless the 36864 or 36866 branch fails to recognise the device; false
                // marks it Unknown and unsupported.
                bool _isModelFound = true;

                if (_deviceIdentity.DeviceCode == 32778)
                {
                    itemValue = null;
                    item = new Item("VA_CurrentUserLevel");
                    // The user level is set only when this read succeeds with a value; otherwise
                    // it is not assigned here.
                    status = _DataSource.Read(operation, item, out itemValue, out diagnosticInfo);
                    if (StatusCode.IsGood(status) && itemValue != null && itemValue.Value != null)
                    {
                        _deviceIdentity.UserLevel = Convert.ToInt32(itemValue.Value);
                    }
                }
                else if (_deviceIdentity.DeviceCode == 36864)
                {
                    _isModelFound = false;
                    item = new Item("VA_XTEActuatorType");
                    itemValue = null;
                    operation.NumberOfRetry = 3;
                    // The actuator type text decides the model: text containing "XTE" keeps code
                    // 36864, text containing "ICO" or "IC3" switches all three codes to 36865, and
                    // anything else, including an empty or failed read, leaves the device
                    // unrecognised.
                    status = _DataSource.Read(operation, item, out itemValue, out diagnosticInfo);
                    if (StatusCode.IsGood(status) && itemValue != null && itemValue.Value != null &&
                       itemValue.Value.ToString().Trim() != string.Empty && itemValue.Value.ToString().Trim().Contains("XTE"))
                    {
                        _isModelFound = true;
                    }
                    else if (StatusCode.IsGood(status) && itemValue != null && itemValue.Value != null &&
                       itemValue.Value.ToString().Trim() != string.Empty && (itemValue.Value.ToString().Trim().Contains("ICO") || itemValue.Value.ToString().Trim().Contains("IC3")))
                    {
                        _deviceIdentity.SoftwareRevision = _deviceIdentity.DeviceTypeCode = _deviceIdentity.DeviceCode =36865;
                        _isModelFound = true;
                    }
                }
                else if (_deviceIdentity.DeviceCode == 36866)
                {
                     _isModelFound = false;
                    ItemValueResult itemValueResult = null;
                    Item userLevelItem = new Item("VA_UserLevelLogged");
                    // A good status is enough to take the value; on any other status the user
                    // level falls back to 1.
                    status = _DataSource.Read(operation, userLevelItem, out itemValueResult, out diagnosticInfo);
                    if (StatusCode.IsGood(status) && itemValueResult != null)
                    {
                        _deviceIdentity.UserLevel = Convert.ToInt32(itemValueResult.Value);
                    }
                    else
                    {
                        _deviceIdentity.UserLevel = 1;
                    }

                    Item manufacturerItem = new Item("VA_LogicCardManufacturer");
                    ItemValueResult manufacturerResult = null;
                    operation.NumberOfRetry = 3;
                    // The manufacturer text is tested for "1" first, so "10" keeps code 36866 even
                    // though it also contains "0"; text without "1" but with "ICO" or "0" becomes
                    // 36867, and other text or a failed read leaves the device unrecognised.
                    status = _DataSource.Read(operation, manufacturerItem, out manufacturerResult, out diagnosticInfo);
                    if (StatusCode.IsGood(status) && manufacturerResult != null && manufacturerResult.Value != null &&
                     manufacturerResult.Value.ToString().Trim() != string.Empty && manufacturerResult.Value.ToString().Trim().Contains("1"))
                    {
                        _isModelFound = true;
                    }
                    else if (StatusCode.IsGood(status) && manufacturerResult != null && manufacturerResult.Value != null &&
                        manufacturerResult.Value.ToString().Trim() != string.Empty)
                    {
                        if (manufacturerResult.Value.ToString().Trim().Contains("ICO") || manufacturerResult.Value.ToString().Trim().Contains("0"))
                        {
                            _deviceIdentity.SoftwareRevision = _deviceIdentity.DeviceTypeCode = _deviceIdentity.DeviceCode = 36867;
                            _isModelFound = true;
                        } 
                    }
                }

                // This is a separate check, not part of the chain above, and runs for any device
                // whose code is 32771 at this point.
                if (_deviceIdentity.DeviceCode == 32771)
                {
                    ItemCollection itemCollection = new ItemCollection();
                    itemCollection.Add(new Item("VA_LDMRevision1"));
                    itemCollection.Add(new Item("VA_LDMRevision2"));
                    itemCollection.Add(new Item("VA_LDMRevision3"));
                    ItemValueResult[] ldmItemValueResults = null;
                    DiagnosticInfo[] ldmDiagnosticInfos = null;
                    operation.NumberOfRetry = 3;
                    // The three revision items are read in one request with 3 retries; a bad
                    // status leaves ParameterSetVersion untouched.
                    status = _DataSource.Read(operation, itemCollection, out ldmItemValueResults, out ldmDiagnosticInfos);
                    if (StatusCode.IsGood(status))
                    {
                        string ldmRevision = string.Empty;
                        foreach (var itemValueResult in ldmItemValueResults)
                        {
                            if (itemValueResult != null && itemValueResult.Value != null)
                            {
                               // Null results are skipped, so values 1, null and 3 build "1.3."
                               // and the trailing dot is then cut to give "1.3".
                               ldmRevision = ldmRevision + itemValueResult.Value?.ToString() + "."; 
                            }
                        }

                        // Only the last dot is removed; if every result was null the string stays
                        // empty and is stored as empty.
                        if (!string.IsNullOrEmpty(ldmRevision))
                        {
                          ldmRevision=  ldmRevision.Remove(ldmRevision.LastIndexOf('.'), 1);
                        }
                       _deviceIdentity.ParameterSetVersion = ldmRevision;
                    }
                }

                if (_isModelFound)
                {

                    // Besides returning the definition, this call may rewrite DeviceCode to a
                    // family code, which GetTagItem below then sees.
                    DeviceInformationDefinition dIdentity = GetDeviceInformation(_deviceIdentity);
                    if (dIdentity != null)
                    {
                        _deviceIdentity.DeviceModel = dIdentity.Name;
                        _deviceIdentity.IsSupported = true;
                    }
                    else
                    {
                        // An unregistered code still goes on to the tag read below; GetTagItem
                        // maps model "Unknown" to VA_Tag, so a readable tag can replace the
                        // "Unknown" tag set here.
                        _deviceIdentity.DeviceModel = _deviceIdentity.DeviceTag = "Unknown";
                        _deviceIdentity.IsSupported = false;
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Device found at the address {0}. {1} DeviceInformationDefinition is not defined in the DeviceRegistry.", address, _deviceIdentity.DeviceCode));
                    }

                    Item tagItem = GetTagItem(_deviceIdentity);
                    ItemValueResult tagItemValue = null;

                    // A null item or an empty name (code 200) means no tag register is read and
                    // the model_address default is used.
                    if (tagItem == null || string.IsNullOrEmpty(tagItem.Name))
                    {
                        _deviceIdentity.DeviceTag = GetDeviceTag(_deviceIdentity);
                    }
                    else
                    {
                        operation.NumberOfRetry = 3;
                        status = _DataSource.Read(operation, tagItem, out tagItemValue, out diagnosticInfo);
                        if (StatusCode.IsGood(status) && tagItemValue != null && tagItemValue.Value != null && tagItemValue.Value.ToString().Trim() != string.Empty)
                        {
                            // Control characters U+0001 to U+001F become underscores and the tag
                            // is cut to 32 characters, so a 40-character tag keeps only its first
                            // 32.
                            string tagName=Regex.Replace(tagItemValue.Value.ToString().Trim(), @"[\u0001-\u001F]", "_");
                            _deviceIdentity.DeviceTag = tagName.Length > 32 ? tagName.Substring(0, 32) : tagName;
                        }
                        else if (StatusCode.IsGood(status) && !string.IsNullOrEmpty(_deviceIdentity.DeviceModel))
                        {
                            _deviceIdentity.DeviceTag = GetDeviceTag(_deviceIdentity);
                        }
                        else if (StatusCode.IsError(status))
                        {
                            _deviceIdentity.DeviceTag = GetDeviceTag(_deviceIdentity);
                            // Forcing status to Good after a failed tag read keeps the device
                            // eligible for the list below, carrying the default tag.
                            status = StatusCode.Good;
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while reading the Tag register. Hence applied default Tag name to device");
                        }
                    }

                }
                else
                {
                    // Both DeviceModel and DeviceTag become "Unknown"; since that is not empty,
                    // the device can still be added below when the last read status was good.
                    _deviceIdentity.DeviceModel = _deviceIdentity.DeviceTag = "Unknown";
                    _deviceIdentity.IsSupported = false;
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Device found. DeviceInformationDefinition is not defined in the DeviceRegistry.", new object[] { }));
                }

                // The previous entry for this address and connection type is removed whether or
                // not the new identity gets added.
                if ((DeviceList != null) && (DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault() != null))
                    DeviceList.Remove(DeviceList.Where(D => D.Address == address && D["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"]).FirstOrDefault());

                // status is whichever read ran last for this address, so a failed actuator type or
                // manufacturer read with no later tag read keeps the device out of the list.
                if (StatusCode.IsGood(status) && !string.IsNullOrEmpty(_deviceIdentity.DeviceModel))
                {
                    AddDeviceList(_deviceIdentity);
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Device found at the address {0} and Device Model is {1}", address, _deviceIdentity.DeviceModel));
                }
            }

            // Runs both after the end of the address list and after a Stop break.
            _DataSource.Disconnect();
            IsInProgres = false;
        }

        private string GetDeviceTag(ModbusDeviceIdentity deviceIdentity)
        {
            // The default tag joins model, underscore and address, e.g. model "MPA" at address 5
            // gives "MPA_5".
            return string.Format("{0}{1}{2}", deviceIdentity.DeviceModel, "_", deviceIdentity.Address);
        }

        private Item GetTagItem(ModbusDeviceIdentity deviceIdentity)
        {
            Item item = null;
            // The model name set from the registry decides which register holds the tag; any other
            // model, including "Unknown", uses VA_Tag.
            if (deviceIdentity.DeviceModel == "M2CP" ||
                deviceIdentity.DeviceModel == "HQDCM33" ||
                deviceIdentity.DeviceModel == "HQDCM32"||
                deviceIdentity.DeviceModel == "MPA")
            {
                item = new Item("VA_M2CPTag");

            }
            else if (deviceIdentity.DeviceModel == "XTE3000" || deviceIdentity.DeviceModel == "ICON3000")
            {
                item = new Item("VA_XTEModbusTag");
            }
            else if (deviceIdentity.DeviceModel == "RTS")
            {
                item = new Item("VA_ActuatorNumber");
            }
            else
            {
                item = new Item("VA_Tag");
            }

            // Code 200 is also what GetDeviceInformation assigns to unregistered codes 200–299, so
            // all of those get an empty item name and the default tag.
            if (deviceIdentity.DeviceCode == 200)
            {
                item.Name = string.Empty;
            }
            return item;

        }

        private DeviceInformationDefinition GetDeviceInformation(ModbusDeviceIdentity deviceIdentity)
        {
            // The exact code is tried first; the families below are used only when it has no
            // definition.
            DeviceInformationDefinition dIdentity = DeviceRegistry.Configuration.GetDeviceInformation(deviceIdentity.DeviceCode.ToString());

            if (dIdentity == null)
            {
                // An unregistered code falls into its hundreds family and uses the definition of
                // the family's base code, e.g. 250 loads "200" and becomes code 200; codes outside
                // 200–699 get no family fallback.
                if (deviceIdentity.DeviceCode >= 200 && deviceIdentity.DeviceCode <= 299)
                {
                    dIdentity = DeviceRegistry.Configuration.GetDeviceInformation("200");
                    deviceIdentity.DeviceCode = 200;
                }
                else if (deviceIdentity.DeviceCode >= 300 && deviceIdentity.DeviceCode <= 399)
                {
                    dIdentity = DeviceRegistry.Configuration.GetDeviceInformation("300");

                    // All 300-family codes share definition "300", but the code kept differs: 361
                    // and above become 361 (e.g. 375 gives 361), 352 and 354 keep their values,
                    // and the rest become 300.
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
                    dIdentity = DeviceRegistry.Configuration.GetDeviceInformation("400");
                    deviceIdentity.DeviceCode = 400;
                }
                else if (deviceIdentity.DeviceCode >= 500 && deviceIdentity.DeviceCode <= 599)
                {
                    dIdentity = DeviceRegistry.Configuration.GetDeviceInformation("500");
                    deviceIdentity.DeviceCode = 500;
                }
                else if (deviceIdentity.DeviceTypeCode >= 600 && deviceIdentity.DeviceCode <= 699)
                {
                    dIdentity = DeviceRegistry.Configuration.GetDeviceInformation("600");
                    deviceIdentity.DeviceCode = 600;
                }
            }
            return dIdentity;
        }

        /// <summary>
        /// This functions stops polling for devices of given network.
        /// </summary>
        public override void Stop()
        {
            // Sets _IsStop to true and IsInProgres to false in one statement.
            IsInProgres = !(_IsStop = true);
            // Only the rtuSlave serial connection is disconnected at once; with other connection
            // types the polling loop stops at its next address check and disconnects there.
            if (ConnectionProperties["CONNECTIONTYPE"].Equals("solrelio.modbus.serial.rtuSlave") && _DataSource != null)
            {
                _DataSource.Disconnect();
            }
        }

        public override void RemoveDevices(string port)
        {
            if (DeviceList != null && DeviceList.Count > 0)
            {
                // Walking backwards means each removal shifts only entries already visited.
                for (int i = DeviceList.Count - 1; i >= 0; i--)
                {
                    DeviceIdentity identity = DeviceList[i];
                    // Null entries are skipped, and a device is removed only when its Port string
                    // equals the given port exactly.
                    if (identity != null && identity.Port.Equals(port))
                    {
                        DeviceList.Remove(identity);
                    }
                }
            }
        }
    }
}
