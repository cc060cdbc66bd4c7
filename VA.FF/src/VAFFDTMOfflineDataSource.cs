using System;
using System.Collections.Generic;

using Dt = System.Data;

using DE = SOLRELIO.Common;
using DA = SOLRELIO.Data;
using DN = SOLRELIO.Network;
using SOLRELIO.Common;
using System.Linq;
using SOLRELIO.Data;
using PRINENOR.Core;

namespace PRINENOR.FF
{
    /// <summary>
    /// Implementation of IDataSource interface for updating/reading the FF DTM offline database.
    /// </summary>   
    public class VAFFDTMOfflineDataSource : VAFFDataSource 
    {
        #region Variables
        /// <summary>
        /// Holds every offline value as a string keyed by item name. Values are converted to the
        /// variable's data type only when read, so anything written must parse as that type later.
        /// </summary>
        private Dictionary<string, string> _OfflineDataMap = new Dictionary<string, string>();
        #endregion

        #region Constructors
        /// <summary>
        /// Initialize a new instance of the VAFFDTMOfflineDataSource class.
        /// </summary>
        public VAFFDTMOfflineDataSource(string deviceModel)
        {
            _OfflineDataMap = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(deviceModel))
            {
                // Only the part before the first underscore selects the device definition. A model
                // with no underscore is used whole.
                string[] template = deviceModel.Split('_');

                // Create the Device registry and device definition
                DeviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition(template[0]);

                // Create the device configuration
                DeviceConfiguration = new FDADeviceConfiguration();

                // Load the device configuration
                if (DeviceDefinition != null && DeviceDefinition.ClientDeviceDefinition != null)
                {
                    // Without a device definition or its client definition, DeviceConfiguration is
                    // created but never loaded.
                    DeviceConfiguration.Load(DeviceDefinition.ClientDeviceDefinition.ConfigurationPath);
                    
                }
            }
            // Runs even when deviceModel is null or empty. In that case only what the base class
            // already provides is used to seed the defaults.
            LoadDefaultConfiguration();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Returns the value of one or more items.
        /// </summary>
        /// <param name="context">The session context that should be used to access the item.</param>
        /// <param name="itemsToRead">The collection of items that are to be read.</param>
        /// <param name="values">The collection of values that are returned. This value must always be returned even if the call fails for a particular reason.</param>
        /// <param name="diagnosticInfos">The collection that contains the diagnostic information for the operation. The caller must also inspect the StatusResult to determine whether the method was successfully completes for a particular element in the item collection. Diagnostic information is always returned if it is available, regardless of whether the method call succeeds. The callee must always allocate this object to the expected size for the returned results. The callee may choose to return diagnostic information.</param>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead,
                                              out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfos)
        {
            // The initial value is returned only when itemsToRead is null. Otherwise the result is
            // recomputed from the collected statuses.
            StatusCode returnValue = StatusCode.Good;
            // Both collections are allocated before any check, so callers always get non-null
            // collections, even for a null input.
            values = new  DA.ItemValueResultCollection();
            diagnosticInfos = new DE.DiagnosticInfoCollection();

            if (itemsToRead == null)
            {
                SOLRELIO.Log.Error("VAHartDTMOfflineDataSource:Read: No upload items found in FDA Configuration to read.");
                return returnValue;
            }

            foreach (DA.Item item in itemsToRead )
            {
                // Null or unnamed items are skipped without adding a result. The values collection
                // can therefore be shorter than itemsToRead.
                if ((item == null) || (string.IsNullOrEmpty(item.Name)))
                {
                    continue;
                }

                // Each item starts as Good and becomes Bad only when no value is found.
                DA.ItemValueResult result = new DA.ItemValueResult()
                {
                    Name = item.Name,
                    StatusCode = DE.StatusCode.Good.Code
                };

                DE.DiagnosticInfo diagnosticInfo = new DE.DiagnosticInfo();
                diagnosticInfo.StatusCode = DE.StatusCode.Good;

                //Get the formatted value
                result.Value = GetParameterValue(item.Name);
                // A null value means the item was never written, has no variable definition, has
                // an unknown data type, or had an empty string. It also covers a Time value with
                // no format string.
                if (result.Value == null)
                {
                    diagnosticInfo.StatusCode = DE.StatusCode.Bad;
                    diagnosticInfo.AdditionalInfo = "Unable to find the offline data.";
                    result.StatusCode = DE.StatusCode.Bad;
                }

                // A value and its diagnostic are always added together, so both collections keep
                // the same length and order.
                values.Add(result);
                diagnosticInfos.Add(diagnosticInfo);
            }

            // One bad item makes the whole read Bad, but every item's own status is still
            // returned.
            returnValue = values.Where(IRC => DE.StatusCode.IsError(IRC.StatusCode)).FirstOrDefault() != null ? DE.StatusCode.Bad : DE.StatusCode.Good;
            return returnValue;
        }

        /// <summary>
        ///Write the collection of item/value pairs.
        /// </summary>
        /// <param name="context">The session context that should be used to access the item.</param>
        /// <param name="itemsToWrite">The collection of item/value pairs to write.</param>
        /// <param name="results">The STATUS of each write operation for every item specified in the session. This parameter must be allocated by the caller. The callee may choose to return detailed status information. The callee must always allocate this object to the expected size for the returned results.</param>
        /// <param name="diagnosticInfos">The diagnostic information for the operation. The caller must also inspect the STATUS to determine whether the method is successful for a particular element in the item collection. Diagnostic information is always returned if it is available, regardless of whether the method call succeeds. The caller must allocate this object to the size indicated by the callee.</param>
        public override StatusCode Write(OperationContext context,
                                               ItemValueCollection itemsToWrite,
                                               ref ItemResult[] results,
                                               ref DiagnosticInfo[] diagnosticInfos)
        {
            StatusCode returnValue = StatusCode.Good;
            // The arrays are sized to the input count before any checks, so a null input yields
            // empty arrays rather than null.
            results = new ItemResult[itemsToWrite == null ? 0 : itemsToWrite.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToWrite == null ? 0 : itemsToWrite.Count];

            int i = 0;

            if (itemsToWrite == null)
            {
                SOLRELIO.Log.Error("VAHartDTMOfflineDataSource::Write: No upload items found in FDA Configuration to write.");
                return returnValue;
            }
            foreach (ItemValue value in itemsToWrite)
            {
                // Stops the whole write at the first null or unnamed item. Slots for it and later
                // items stay null, and items before it remain stored.
                if ((value == null) || (string.IsNullOrEmpty(value.Name)))
                {
                    returnValue = StatusCode.Bad;
                    break;
                }

                ItemResult result = new ItemResult()
                {
                    Name = value.Name,
                    StatusCode = DE.StatusCode.Good.Code
                };

                // The result is placed in the array before its status is final. Later changes to
                // the same object show up in the returned array.
                results.SetValue(result, i);

                DiagnosticInfo diagnosticInfo = new DiagnosticInfo();
                diagnosticInfo.StatusCode = DE.StatusCode.Good;
                diagnosticInfos.SetValue(diagnosticInfo, i);

                // i advances only for items that got a slot, so results[i] matches the input
                // position until an invalid item ends the loop.
                i++;

                // A null value is reported Bad, but the loop continues, so the remaining items are
                // still stored.
                if ((value.Value == null))
                {
                    result.StatusCode = DE.StatusCode.Bad;
                    diagnosticInfo.StatusCode = DE.StatusCode.Bad;

                    returnValue = DE.StatusCode.Bad;
                    continue;
                }

                string itemName = value.Name;
                // Stored as ToString text, so a bool true becomes "True", which the Bool case
                // parses back. Numbers are written and later parsed under the current culture.
                string itemValue = value.Value.ToString();
                // The last write wins for duplicate names, including duplicates within one call.
                if (_OfflineDataMap.ContainsKey(itemName))
                {
                    _OfflineDataMap[itemName] = itemValue;
                }
                else
                {
                    _OfflineDataMap.Add(itemName, itemValue);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the value of the parameter after converting it to the required data type
        /// </summary>
        /// <param name="itemName"></param>
        private object GetParameterValue(string itemName)
        {
            object returnValue = null;

            if (_OfflineDataMap == null)
            {
                SOLRELIO.Log.Error(string.Format("VAHartDTMOfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. OfflineDataMap is null.", itemName));
                return returnValue;
            }

            if (!_OfflineDataMap.ContainsKey(itemName))
            {
                return returnValue;
            }

            string value = _OfflineDataMap[itemName];

            // Every typed read needs FDAConfiguration, so values written while it is null are
            // stored but cannot be read back.
            if (FDAConfiguration == null)
            {
                SOLRELIO.Log.Error(string.Format("VAHartDTMOfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. FDAConfiguration object is null.", itemName));
                return returnValue;
            }

            //Variable Definition
            VariableDefinition variableDefinition = FDAConfiguration.GetVariableDefinition(itemName);
            // Without a variable definition a stored value is never returned, even for a String
            // item.
            if (variableDefinition == null)
            {
                return returnValue;
            }

            string variableDataType = variableDefinition.DataType;
            // Type names are matched exactly, including case. Any other name falls to default and
            // reads as missing.
            switch (variableDataType)
            {
                case "Bool":
                    // An empty stored string returns null, so the item is treated as missing
                    // rather than as false.
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    // Maps "0" to false and "1" to true, since bool.TryParse accepts only "True"
                    // or "False" in any case.
                    if (value == "0" || value == "1")
                    {
                        value = value == "0" ? "False" : "True";
                    }

                    bool boolValue = false;
                    if (!bool.TryParse(value, out boolValue))
                    {
                        SOLRELIO.Log.Error(string.Format("VAHartDTMOfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. Value {1} is not able to convert to bool type.", itemName, value));
                        // On a parse failure the default value (false, 0 or 0.0) is returned, not
                        // null. Read then reports the item as Good.
                        return boolValue;
                    }
                    else
                    {
                        returnValue = boolValue;
                    }
                    break;
                case "Byte":
                case "UInt8":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    byte byteValue = 0;
                    // byte.TryParse accepts only 0 to 255, so "256" or "-1" returns 0, not null.
                    if (!byte.TryParse(value, out byteValue))
                    {
                        SOLRELIO.Log.Error(string.Format("OfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. Value {1} is not able to convert to byte type.", itemName, value));
                        return byteValue;
                    }
                    else
                    {
                        returnValue = byteValue;
                    }
                    break;
                // Every signed width, including Int8 and Int16, comes back as int. A value outside
                // the declared width is not rejected.
                case "Int8":
                case "Int16":
                case "Int24":
                case "Int32":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    int iValue = 0;
                    if (!int.TryParse(value, out iValue))
                    {
                        SOLRELIO.Log.Error(string.Format("VAHartDTMOfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. Value {1} is not able to convert to integer type.", itemName, value));
                        return iValue;
                    }
                    else
                    {
                        returnValue = iValue;
                    }
                    break;
                // Every unsigned width up to 32 bits comes back as uint. Negative text fails to
                // parse and yields 0.
                case "UInt16":
                case "UInt24":
                case "UInt32":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    uint uiValue = 0;
                    if (!uint.TryParse(value, out uiValue))
                    {
                        SOLRELIO.Log.Error(string.Format("OfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. Value {1} is not able to convert to unsigned integer type.", itemName, value));
                        return uiValue;
                    }
                    else
                    {
                        returnValue = uiValue;
                    }
                    break;
                // String and Packed return an empty stored value as an empty string instead of
                // null.
                case "String":
                    returnValue = value;
                    break;
                case "Packed":
                    {
                        //param must be uppercase string with valid ASCII characters
                        char[] decodedChars = new char[(value.Length + 2) / 3 * 4];

                        // Write position in decodedChars. It advances by four per group of three
                        // input characters.
                        int i = 0;

                        // decodedChars holds four characters per started group of three, so 6
                        // input characters give 8 and 7 give 12.
                        for (int cnt = 0; cnt < value.Length; /*Nothing*/ )
                        {
                            // Each group reads exactly three characters. A value whose length is
                            // not a multiple of 3 is padded with zero bytes.
                            int processed = cnt + 3; 

                            // combine first three characters into 24 bits in target ulong
                            uint target = 0;

                            // Example: "ABC" packs to 0x414243 and is shifted to 0x41424300. Its
                            // 6-bit codes 0x10, 0x14, 0x09 and 0x03 decode to "PTIC".
                            for (/*Nothing*/; cnt < processed; ++cnt)
                            {
                                target <<= 8;
                                // Each char is ORed in whole. Only characters below 256 fit in the
                                // 8 bits that the shift leaves free.
                                if (cnt < value.Length)
                                {
                                    target |= value[cnt];
                                }
                            }
                            // shift extra 8 bits over so that all 32 are used
                            target <<= 8;

                            // decode this 32 bit quantity into 4 5-bit values
                            for (int mask = 0; mask < 4; ++mask)
                            {
                                // encoded character is top 6 bits
                                byte encodedChar = (byte)((target & 0xFC000000) >> 26);

                                // Each 6-bit code keeps its value when bit 5 is set, which gives
                                // the range 0x20 to 0x3F. Otherwise 0x40 is added. For example,
                                // code 0x01 becomes 0x41.
                                if ((encodedChar & 0x20) != 0x20) // high-order bit (of lower 6) not set
                                {
                                    encodedChar |= 0x40;  // bring encoded value back into ASCII range
                                }

                                // return decoded 5-bit value
                                decodedChars[i] = (char)encodedChar;

                                // After four 6-bit shifts the 24 packed bits are used up. The low
                                // 8 bits were only padding.
                                target <<= 6; // move to next group of 6 bits

                                ++i;
                            } //END for (int mask = 0; mask < 4; ++mask)
                        } //END for cnt

                        // Strips trailing whitespace, such as the padding that packed text often
                        // ends with.
                        returnValue = new string(decodedChars).TrimEnd(null);
                    } //END case packed
                    break;
                case "Float":
                    {
                        if (string.IsNullOrEmpty(value))
                        {
                            break;
                        }

                        float floatValue = 0;
                        // float.TryParse uses the current culture, so the same text can parse to a
                        // different number under another culture.
                        if (!float.TryParse(value, out floatValue))
                        {
                            SOLRELIO.Log.Error(string.Format("VAHartDTMOfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. Value {1} is not able to convert to float type.", itemName, value));
                            return floatValue;
                        }
                        else
                        {
                            returnValue = floatValue;
                        }
                    }
                    break;

                case "Date":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }
                    // Date text is returned unchanged, with no parsing or formatting.
                    returnValue = value;
                    break;
                case "Time":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    DateTime dateTimeValue;
                    // On failure, DateTime.MinValue is returned instead of null.
                    if (!DateTime.TryParse(value, out dateTimeValue))
                    {
                        SOLRELIO.Log.Error(string.Format("VAHartDTMOfflineDataSource :: GetFormattedValue : Failed to get formatted value for the variable {0} Value {1} is not able to convert to time type.", itemName, value));
                        return dateTimeValue;
                    }

                    // With no format string the value is not returned at all. The item reads as
                    // missing even though it parsed.
                    if (string.IsNullOrEmpty(variableDefinition.FormatString))
                    {
                        break;
                    }
                    // The format is applied under the current culture.
                    returnValue = dateTimeValue.ToString(variableDefinition.FormatString);
                    break;

                default:
                    returnValue = null;
                    break;
            }

            return returnValue;
        }


        /// <summary>
        /// Load Default configurations for offline database. 
        /// </summary>
        protected void LoadDefaultConfiguration()
        {
            // No defaults are loaded without FDAConfiguration, so every Read finds nothing until
            // values are written.
            if (FDAConfiguration == null)
            {
                SOLRELIO.Log.Error("VAHartDTMOfflineDataSource::LoadDefaultConfiguration: Failed to Load default configuration. FDA Configuration object is null.");
                return;
            }

            // Only upload items get defaults. Items outside this collection read as missing until
            // they are written.
            ItemCollection itemCollection = FDAConfiguration.GetUploadItemCollection();
            if (itemCollection == null)
            {
                SOLRELIO.Log.Info("VAHartDTMOfflineDataSource::LoadDefaultConfiguration: No upload items found in FDA Configuration. No default data is updated for offline database");
                return;
            }

            foreach (Item item in itemCollection)
            {
                if ((item == null) || (string.IsNullOrEmpty(item.Name)))
                {
                    continue;
                }

                //Variable Definition
                VariableDefinition variableDefinition = GetVariableDefinition(item.Name);
                if (variableDefinition == null)
                {
                    SOLRELIO.Log.Error(string.Format("VAHartDTMOfflineDataSource::LoadDefaultConfiguration: FDAVariable definition is not found for the item {0}", item.Name));
                    continue;
                }

                //Set Default configuration.
                if (string.IsNullOrEmpty(variableDefinition.DefaultValue))
                {
                    // Items with no default are not added to the map, so reading them returns null
                    // until they are written.
                    continue;
                }

                // A failed default write is only logged, and loading moves on to the next item.
                OperationContext context = new OperationContext();
                ItemValue itemValue = new ItemValue(item.Name, variableDefinition.DefaultValue);
                ItemResult result = null;
                DiagnosticInfo diagnosticInfo = null;
                
                // Write the Default value to Offline Database
                if (StatusCode.IsError(Write(context, itemValue, out result, out diagnosticInfo)))
                {
                    SOLRELIO.Log.Error(string.Format("VAHartDTMOfflineDataSource::LoadDefaultConfiguration: Failed to write to Offline Database. Parameter {0} , Default Value {1}", item.Name, variableDefinition.DefaultValue));
                }
            }
        }
        #endregion


        #region Destructor
        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="disposing">Flag as an indication for the resources distruction.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_OfflineDataMap != null)
                {
                    _OfflineDataMap.Clear();
                    // Nulling the map makes later reads log an error and return null instead of
                    // stale data.
                    _OfflineDataMap = null;
                }   
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
