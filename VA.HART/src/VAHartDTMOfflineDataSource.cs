/*
 * Keeps HART parameter values as strings in an in-memory map keyed by parameter name, so reads and
 * writes are served from that map rather than from a device. The constructor finds a device
 * definition from the model name, loads its client configuration, then passes each upload item's
 * non-empty default value to a single-item Write overload. Read returns one result per named item;
 * GetParameterValue turns the stored string into a typed value using the data type of the item's
 * FDA variable definition. Write stores each value's ToString form. Dispose clears and drops the
 * map, after which GetParameterValue logs and returns null, so Read marks every item Bad.
 */
namespace PRINENOR.Hart
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SOLRELIO;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;
    using SOLRELIO.Network;

    /// <summary>
    ///  PRINENOR Hart DTM Offline Data Source Class
    /// </summary>
    public class VAHartDTMOfflineDataSource : VAHartDataSource
    {
        #region Private Methods

        /// <summary>
        /// Invariable to Store Variables present in FDA commands.
        /// </summary>
        private Dictionary<string, string> _OfflineDataMap = new Dictionary<string, string>();

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Offline Data Source
        /// </summary>
        /// <param name="deviceModel">Device Model</param>
        public VAHartDTMOfflineDataSource(string deviceModel)
        {
            this._OfflineDataMap = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(deviceModel))
            {
                // Only the part before the first underscore names the definition, so a model "X_Y"
                // looks up "X"; a model with no underscore is looked up whole.
                string[] deviceDefinitonName = deviceModel.Split('_');
                base.DeviceDefinition = SOLRELIO.Common.DeviceRegistry.Configuration.GetDeviceDefinition(deviceDefinitonName[0]);

                // A configuration object is created whenever a model is given, but it is loaded
                // only when both the definition and its client definition were found.
                base.DeviceConfiguration = new SOLRELIO.Common.FDADeviceConfiguration();
                if (base.DeviceDefinition != null && base.DeviceDefinition.ClientDeviceDefinition != null)
                {
                    base.DeviceConfiguration.Load(base.DeviceDefinition.ClientDeviceDefinition.ConfigurationPath);
                }
            }

            // Runs even when no model was given; if FDAConfiguration is then null it only logs and
            // returns, leaving the map empty.
            this.LoadDefaultConfiguration();
        }

        /// <summary>
        /// Read Method
        /// </summary>
        /// <param name="context">Operation Context</param>
        /// <param name="itemsToRead">Item Collection</param>
        /// <param name="values">Item value Result Collection</param>
        /// <param name="diagnosticInfos">Diagnostic Info Collection</param>
        /// <returns>Status Code</returns>
        public override SOLRELIO.Common.StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfos)
        {
            StatusCode retValue = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfos = new DiagnosticInfoCollection();

            // A null request is not an error: the result is Good with both output collections
            // empty.
            if (null == itemsToRead)
            {
                Log.Error("VAHartDTMOfflineDataSource:Read: No upload items found in FDA Configuration to read.");
                return retValue;
            }

            foreach (var eachItem in itemsToRead)
            {
                // Skipped items add no entry to either collection, so the outputs can be shorter
                // than the request, but values and diagnostics stay aligned with each other.
                if (eachItem == null || string.IsNullOrEmpty(eachItem.Name))
                {
                    continue;
                }

                ItemValueResult valueResult = new ItemValueResult
                {
                    Name = eachItem.Name,
                    StatusCode = StatusCode.Good.Code
                };

                DiagnosticInfo diagnosticInfo = new DiagnosticInfo()
                {
                    StatusCode = StatusCode.Good
                };

                valueResult.Value = this.GetParameterValue(eachItem.Name);
                // Null means the name is missing from the map, has no usable definition, has an
                // unknown data type, or parsed to nothing (empty string, or Time without a format
                // string).
                if (valueResult.Value == null)
                {
                    diagnosticInfo.StatusCode = StatusCode.Bad;
                    diagnosticInfo.AdditionalInfo = "Unable to find the offline data.";
                    valueResult.StatusCode = StatusCode.Bad;
                }

                values.Add(valueResult);
                diagnosticInfos.Add(diagnosticInfo);
            }

            // The overall status is Bad if any item's status is an error; an empty request gives
            // Good.
            retValue = values.Where(IRC => StatusCode.IsError(IRC.StatusCode)).FirstOrDefault() == null ? StatusCode.Good : StatusCode.Bad;

            return retValue;
        }

        /// <summary>
        /// Write method
        /// </summary>
        /// <param name="context">Context of the Write</param>
        /// <param name="itemsToWrite">Item collection</param>
        /// <param name="results">Item Result</param>
        /// <param name="diagnosticInfos">Diagnostic Information</param>
        /// <returns>Status Code</returns>
        public override SOLRELIO.Common.StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
        {
            StatusCode retValue = StatusCode.Good;

            // On a null request the results and diagnostics arrays are left as the caller passed
            // them.
            if (null == itemsToWrite)
            {
                Log.Error("VAHartDTMOfflineDataSource::Write: No upload items found in FDA Configuration to write.");
                return retValue;
            }

            results = new ItemResult[itemsToWrite.Count];
            diagnosticInfos = new DiagnosticInfo[itemsToWrite.Count];
            int eachItemIndex = 0;

            foreach (ItemValue eachitemValue in itemsToWrite)
            {
                // A null or unnamed item stops the loop: values stored before it stay in the map,
                // and its slot and all later slots in both arrays stay null.
                if (eachitemValue == null || string.IsNullOrEmpty(eachitemValue.Name))
                {
                    retValue = StatusCode.Bad;
                    break;
                }

                ItemResult result = new ItemResult
                {
                    Name = eachitemValue.Name,
                    StatusCode = StatusCode.Good.Code
                };

                results.SetValue(result, eachItemIndex);

                DiagnosticInfo diagnosticInfo = new DiagnosticInfo()
                {
                    StatusCode = StatusCode.Good
                };

                diagnosticInfos.SetValue(diagnosticInfo, eachItemIndex);
                eachItemIndex++;

                // A null value is reported Bad but does not stop the loop, and the map keeps any
                // earlier value for that name.
                if (eachitemValue.Value == null)
                {
                    result.StatusCode = StatusCode.Bad;
                    diagnosticInfo.StatusCode = StatusCode.Bad;
                    retValue = StatusCode.Bad;
                }
                else
                {
                    string itemName = eachitemValue.Name;
                    // Values are stored as text, so a later read must parse them back; number
                    // formatting follows the current culture of ToString.
                    string itemValue = eachitemValue.Value.ToString();
                    // A name written twice, even in one batch, keeps the last value.
                    if (this._OfflineDataMap.ContainsKey(itemName))
                    {
                        this._OfflineDataMap[itemName] = itemValue;
                    }
                    else
                    {
                        this._OfflineDataMap.Add(itemName, itemValue);
                    }
                }
            }

            return retValue;
        }
	#endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// This function returns formatted value for the given variable name.
        /// </summary>
        /// <param name="itemName">Variable name.</param>
        /// <returns>Formatted value.</returns>
        private object GetParameterValue(string itemName)
        {
            object retValue = null;

            // The map is null only after Dispose.
            if (this._OfflineDataMap == null)
            {
                Log.Error(string.Format("VAHartDTMOfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. OfflineDataMap is null.", itemName));
                return retValue;
            }

            // Names never written, including upload items with no default value, read back as null
            // and so are Bad in Read.
            if (!this._OfflineDataMap.ContainsKey(itemName))
            {
                return retValue;
            }

            string value = this._OfflineDataMap[itemName];

            if (base.FDAConfiguration == null)
            {
                Log.Error(string.Format("VAHartDTMOfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. FDAConfiguration object is null.", itemName));
                return retValue;
            }

            VariableDefinition variableDef = base.FDAConfiguration.GetVariableDefinition(itemName);
            if (variableDef == null)
            {
                return retValue;
            }

            string var3Type = variableDef.DataType;
            switch (var3Type)
            {
                case "Bool":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    // bool.TryParse accepts only "True" or "False" (any case), so the numeric
                    // forms are mapped first: "1" becomes True, "0" False.
                    if (value == "0" || value == "1")
                    {
                        value = value == "0" ? "False" : "True";
                    }

                    var booleanValue = false;
                    // A value that fails to parse returns the type's default (here false) rather
                    // than null, so Read reports it with a Good status; the same holds for the
                    // Byte, integer, unsigned, Float and Time cases below.
                    if (!bool.TryParse(value, out booleanValue))
                    {
                        Log.Error(string.Format("VAHartDTMOfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. Value {1} is not able to convert to bool type.", itemName, value));
                        return booleanValue;
                    }

                    retValue = booleanValue;
                    break;

                case "Byte":
                case "UInt8":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    byte byteValue = 0;
                    // Values outside 0 to 255, such as "256", fail to parse and return 0.
                    if (!byte.TryParse(value, out byteValue))
                    {
                        Log.Error(string.Format("OfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. Value {1} is not able to convert to byte type.", itemName, value));
                        return byteValue;
                    }

                    retValue = byteValue;
                    break;

                // All signed widths are parsed into a 32-bit int, so an Int8 value of "300" is
                // accepted unchanged.
                case "Int8":
                case "Int16":
                case "Int24":
                case "Int32":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    int intValue = 0;
                    if (!int.TryParse(value, out intValue))
                    {
                        Log.Error(string.Format("VAHartDTMOfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. Value {1} is not able to convert to integer type.", itemName, value));
                        return intValue;
                    }

                    retValue = intValue;
                    break;

                // All unsigned widths are parsed into a 32-bit uint; a negative value fails and
                // returns 0.
                case "UInt16":
                case "UInt24":
                case "UInt32":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    uint uintValue = 0;
                    if (!uint.TryParse(value, out uintValue))
                    {
                        Log.Error(string.Format("OfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. Value {1} is not able to convert to unsigned integer type.", itemName, value));
                        return uintValue;
                    }

                    retValue = uintValue;
                    break;

                case "String":
                    retValue = value;
                    break;

                // Each group of three characters is packed into 24 bits and re-emitted as four
                // 6-bit codes, so the output holds ((length + 2) / 3) * 4 characters; an empty
                // value gives an empty, non-null string.
                case "Packed":
                char[] resultStr = new char[((value.Length + 2) / 3) * 4];
                int resultIndex = 0;
                int srcIndex = 0;
                while (srcIndex < value.Length)
                {
                    int nLimit = srcIndex + 3;
                    uint encodedValue = 0x00;
                    // A short final group is padded with zero bytes; each character is OR-ed in as
                    // its full code, so characters above 0xFF would spill into neighbouring bits.
                    for (; srcIndex < nLimit; srcIndex++)
                    {
                        encodedValue <<= 8;
                        if (srcIndex < value.Length)
                        {
                            encodedValue |= value[srcIndex];
                        }
                    }

                    // The extra shift moves the 24 bits to the top of the word so that bits 26 to
                    // 31 always hold the next 6-bit code.
                    encodedValue <<= 8;
                    for (int shiftCount = 0; shiftCount < 4; shiftCount++)
                    {
                        byte index = (byte)((encodedValue & 0xfc000000) >> 26);
                        // Codes 0 to 31 gain 0x40 and become '@' to '_', while codes 32 to 63 stay
                        // as ' ' to '?'. For "A" (0x41) the word is 0x41000000, the codes are 16,
                        // 16, 0, 0, and the result is "PP@@".
                        index = (index & 0x20) == 0x20 ? index : (byte)(index | 0x40);
                        resultStr[resultIndex] = (char)(index & 0xFF);
                        encodedValue <<= 6;
                        resultIndex++;
                    }
                }

                // Trailing spaces, which come from code 32, are removed.
                retValue = new string(resultStr).TrimEnd();
                break;

                case "Float":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    float floatValue = 0F;
                    // Parsing uses the current culture, matching the culture that ToString used
                    // when the value was written.
                    if (!float.TryParse(value, out floatValue))
                    {
                        Log.Error(string.Format("VAHartDTMOfflineDataSource:GetFormattedValue: Failed to get formatted value for the variable {0}. Value {1} is not able to convert to float type.", itemName, value));
                        return floatValue;
                    }

                    retValue = floatValue;
                    break;

                case "Date":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    // Dates are returned as the stored text without parsing.
                    retValue = value;
                    break;

                case "Time":
                    if (string.IsNullOrEmpty(value))
                    {
                        break;
                    }

                    DateTime dateTimeValue;
                    // A failed parse returns DateTime's default value instead of null.
                    if (!DateTime.TryParse(value, out dateTimeValue))
                    {
                        Log.Error(string.Format("VAHartDTMOfflineDataSource :: GetFormattedValue : Failed to get formatted value for the variable {0} Value {1} is not able to convert to time type.", itemName, value));

                        return dateTimeValue;
                    }

                    // Without a format string a parsed time still yields null, so Read marks it
                    // Bad.
                    if (string.IsNullOrEmpty(variableDef.FormatString))
                    {
                        break;
                    }

                    retValue = dateTimeValue.ToString(variableDef.FormatString);
                    break;

                // Types not listed here, such as an unknown type name, always read as null.
                default:
                    retValue = null;
                    break;
            }

            return retValue;
        }
        #endregion Protected Methods

        #region Protected Methods

        /// <summary>
        /// This method writes the default values of the upload items into the offline data.
        /// </summary>
        protected void LoadDefaultConfiguration()
        {
            if (base.FDAConfiguration == null)
            {
                Log.Error("VAHartDTMOfflineDataSource::LoadDefaultConfiguration: Failed to Load default configuration. FDA Configuration object is null.");
                return;
            }

            // Only upload items receive defaults; other parameters start absent from the map.
            ItemCollection configItems = base.FDAConfiguration.GetUploadItemCollection();
            if (null == configItems)
            {
                Log.Info("VAHartDTMOfflineDataSource::LoadDefaultConfiguration: No upload items found in FDA Configuration. No default data is updated for offline database");
                return;
            }

            foreach (var eachItem in configItems)
            {
                if ((eachItem != null) && (!string.IsNullOrEmpty(eachItem.Name)))
                {
                    var fdaVariable = this.GetVariableDefinition(eachItem.Name);
                    if (null == fdaVariable)
                    {
                        Log.Error(string.Format("VAHartDTMOfflineDataSource::LoadDefaultConfiguration: FDAVariable definition is not found for the item {0}", eachItem.Name));
                        continue;
                    }

                    // Items without a default are left out of the map, so reading them fails until
                    // they are written.
                    if (!string.IsNullOrEmpty(fdaVariable.DefaultValue))
                    {
                        OperationContext context = new OperationContext();
                        ItemValue value = new ItemValue(eachItem.Name, fdaVariable.DefaultValue);
                        ItemResult result = null;
                        DiagnosticInfo diagnosticInfo = null;

                        // A failed write is only logged; the remaining items are still processed.
                        if (StatusCode.IsError(this.Write(context, value, out result, out diagnosticInfo)))
                        {
                            Log.Error(string.Format("VAHartDTMOfflineDataSource::LoadDefaultConfiguration: Failed to write to Offline Database. Parameter {0} , Default Value {1}", eachItem.Name, fdaVariable.DefaultValue));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The function will be called when the DataSource is Disposed
        /// </summary>
        /// <param name="disposing">Disposing value</param>
        protected override void Dispose(bool disposing)
        {
            // Clearing and nulling the map makes later reads report every item Bad with a log.
            if (disposing && (this._OfflineDataMap != null))
            {
                this._OfflineDataMap.Clear();
                this._OfflineDataMap = null;
            }

            base.Dispose(disposing);
        }

	#endregion Protected Methods
    }
}
