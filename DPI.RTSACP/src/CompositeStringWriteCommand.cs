/*
 * Writes a composite string item by spreading its characters over several device registers. Write
 * first gathers the distinct registers named by the item's byte definitions and reads them, so
 * bytes the string does not cover keep their current device content. It then walks the definitions
 * in order and starts one value per register from the bytes just read. Into each value it places a
 * slice of the string, either the whole register, one byte slot, or a five-character slice for
 * BCDDate. Each result is converted through the configured converter in GetHostValue. Finally the
 * registers are written in one batch when the definition is continuous, and one at a time
 * otherwise.
 */
namespace SOLRELIO.RTSACP
{
    using SOLRELIO.Common;
    using SOLRELIO.Data;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using SOLRELIO.Definitions;
    using System.Reflection;
    using System.Threading;

    public class CompositeStringWriteCommand : WriteCommand
    {
        public CompositeStringWriteCommand(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Write composite string to all member items
        /// </summary>
        /// <param name="context">Operation context</param>
        /// <param name="itemToWrite">Item value would be written to all member of the string item</param>
        /// <param name="result">Result of RTS-ACP Item written.</param>
        /// <param name="diagnosticInfo">diagnostic information</param>
        /// <returns>write sucess/failure</returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode returnStatus = StatusCode.Bad;

            result = new ItemResult(
                       new ItemIdentifier(itemToWrite.Name),
                       (uint)StatusCode.Bad);
            diagnosticInfo = new DiagnosticInfo((uint)StatusCode.Bad);

            // For storing the Internal/External item values.
            ItemValueResultCollection returnValues = new ItemValueResultCollection();

            // For holding the failure of the multitple write commands.
            RTSACPItemResult rtsItemResult = null;

            try
            {
                // Read the values before write in order to make sure that 
                // we can prevent one member write could not be handled.
                RTSACPItemCollection itemsToRead = this.GetRTSACPItemCollection(itemToWrite, out returnValues, out diagnosticInfo);
                DiagnosticInfoCollection nullDi = null;
                RTSACPItemValueResultCollection rtsReadResult = null;

                // The pre-read returns its results in the order the helper collected the
                // registers; the seeding step below depends on that order.
                returnStatus = this._DataSource.Read(context, itemsToRead, out rtsReadResult, out nullDi);

                // A failed read ends the call before anything is written, returning the read
                // status while result stays Bad.
                if (!StatusCode.IsGood(returnStatus))
                {
                    Log.Error(
                                Thread.CurrentThread.ManagedThreadId,
                                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                string.Format(
                                    "CompositeStringWriteCommand::Write: Read Item {0} before write is failed.",
                                    itemToWrite.Name));
                    return returnStatus;
                }

                List<RTSACPItemValue> rtsItemValueList = new List<RTSACPItemValue>();

                // The value must be a string; anything else makes inputString null, and the Length
                // access below then throws an exception that is not caught here.
                var inputString = itemToWrite.Value as string;

                int index = 0;
                int totalSize = 0;
                int startPosition;
                // startPosition is used only by the BCDDate branch; it starts four below the
                // length so that, after one step of 4, it equals the length and selects the tail
                // slice.
                startPosition = inputString.Length - 4;
                CompositeStringCommandDefinition compositeStringText = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToWrite.Name) as CompositeStringCommandDefinition;
                if (compositeStringText == null)
                {
                    Log.Error(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        string.Format("CompositeStringWriteCommand::Write: RTSACPCompositeStringDataItemDefinition is not defined for {0}.", itemToWrite.Name));
                    returnStatus = StatusCode.Bad;
                    return returnStatus;
                }
                foreach (ByteItemDefinition byteItemDefinition in compositeStringText.BitItemDefinitions)
                {
                    // Get the command from the configuration
                    RTSACPCommandDefinition rtsACPItem = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(byteItemDefinition.Number.ToString());

                    // initialize the commands
                    RTSACPItemValue rtsItemValue = rtsItemValueList.Where(I => ((SOLRELIO.Configuration.ConfigurationElement)I.Tag).Name == byteItemDefinition.Number).FirstOrDefault();
                    if (rtsItemValue == null)
                    {
                        rtsItemValue = new RTSACPItemValue(rtsACPItem);
                        rtsItemValueList.Add(rtsItemValue);
                        // Replace the bits read before write
                        byte[] bitsToReplace = rtsReadResult[rtsItemValueList.Count - 1].Value as byte[];
                        if (bitsToReplace != null)
                        {
                            rtsItemValue.Value = bitsToReplace.Reverse().ToArray();
                        }
                    }
                    // Get the 5 BCDDate character
                    byte[] byteValue = null;
                    if (compositeStringText.DataType.Equals("BCDDate"))
                    {
                        // For a 10-character input, the first definition gets characters 0 to 4
                        // and the second gets characters 5 to 9, because startPosition goes from 6
                        // to 10; later definitions get the first slice again. Inputs shorter than
                        // five characters make Substring throw.
                        string subString = inputString.Substring(0, inputString.Length - 4 - 1);
                        if (startPosition == inputString.Length)
                        {
                            subString = inputString.Substring(inputString.Length - 4 - 1, 5);
                        }

                        byteValue = System.Text.Encoding.UTF8.GetBytes(subString);
                        startPosition = startPosition + 4;
                    }
                    else
                    {
                        // Get the sub string to be written to the current item.
                        if ((totalSize < inputString.Length))
                        {
                            int length = ((inputString.Length - totalSize) >= byteItemDefinition.Length) ? byteItemDefinition.Length : (inputString.Length - totalSize);
                            string subString = inputString.Substring(totalSize, length);
                            if(string.IsNullOrEmpty(subString))
                            {
                                subString = "  ";
                            }
                            byteValue = System.Text.Encoding.UTF8.GetBytes(subString);
                        }
                        else
                        {
                            byteValue = System.Text.Encoding.UTF8.GetBytes("  ");
                        }

                        if(byteValue == null || byteValue.Length == 0)
                        {
                            byteValue = System.Text.Encoding.UTF8.GetBytes("  ");
                        }
                    }                   
                    var byteData = rtsItemValue.Value as byte[];
                    if (!compositeStringText.DataType.Equals("BCDDate"))
                    {
                        // A definition of Length 2 replaces the register's bytes with the slice,
                        // which may be a single byte for a one-character tail. Other lengths write
                        // only the slice's first byte, into slot 0 when Index is 0 and slot 1
                        // otherwise, and keep the pre-read byte in the other slot.
                        if (byteItemDefinition.Length == 2)
                        {
                            byteData = byteValue;
                        }
                        else
                        {
                            if (byteValue != null)
                            {
                                int index1 = byteItemDefinition.Index == 0 ? 0 : 1;
                                byteData[index1] = byteValue[0];
                            }
                        }
                    }
                    else
                    {
                        byteData = byteValue;
                    }
                    // The assembled bytes go through the converter named by HostToDeviceConverter,
                    // and the converted object is what gets written for this register.
                    rtsItemValue.Value = GetHostValue(byteData, compositeStringText.HostToDeviceConverter);
                    // Advances by the definition's full Length even when fewer characters were
                    // left, so the offset can pass the string length and send later definitions to
                    // the two-space branch.
                    totalSize = totalSize + byteItemDefinition.Length;
                    index++;
                }

                // Continuous definitions go out as one batch, and the diagnostic returned is the
                // first entry of the write's diagnostics.
                if (compositeStringText.IsContinuous)
                {
                    RTSACPItemValueCollection itemValuesWriteList = new RTSACPItemValueCollection();
                    RTSACPItemResultCollection writeResults = null;
                    DiagnosticInfoCollection writeDiagnostics = null;
                    foreach (RTSACPItemValue rtsItemValue in rtsItemValueList)
                    {
                        itemValuesWriteList.Add(rtsItemValue);
                    }

                    returnStatus = this._DataSource.Write(context, itemValuesWriteList, out writeResults, out writeDiagnostics);
                    result.StatusCode = (StatusCode)returnStatus.Code;
                    diagnosticInfo = writeDiagnostics.ToArray().ElementAt(0);
                }
                else
                {
                    // Each register is written separately; the final status and result reflect
                    // the first failed write, or the last write when all succeed.
                    foreach (RTSACPItemValue rtsItemValue in rtsItemValueList)
                    {
                        DiagnosticInfo writeDi;
                        StatusCode writeStatus = this._DataSource.Write(context, rtsItemValue, out rtsItemResult, out writeDi);
                        // returnStatus still holds the good read status on entry, so the first
                        // write is always recorded; writes after a failure are still sent but no
                        // longer change the outcome.
                        if (StatusCode.IsGood(returnStatus))
                        {
                            returnStatus = writeStatus;
                            result.StatusCode = (StatusCode)rtsItemResult.StatusCode;
                            diagnosticInfo = writeDi;
                        }
                    }
                }

                if (!StatusCode.IsGood(returnStatus))
                    Log.Error(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        string.Format("CompositeStringWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
            }
            catch (ConfigurationException ex)
            {
                Log.ErrorException(
                    Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Configuration Exception in Write:CompositeStringWriteCommand",
                    ex);
                // A configuration error sets the returned status, the result and the diagnostic
                // from the exception.
                returnStatus = (StatusCode)ex.StatusCode;
                result.StatusCode = (StatusCode)ex.StatusCode;
                diagnosticInfo = ex.DiagnosticInfo;
            }
            return returnStatus;
        }

        /// <summary>
        /// Converts Device data to Host Object
        /// </summary>
        /// <param name="data">Data from Device</param>
        /// <param name="deviceToHostConverter">Device To Host Converter object</param>
        /// <returns>object value to be written to host</returns>
        protected virtual object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            // The converter is looked up by name on the data source. The bytes are reversed before
            // conversion; null data skips the converter and returns the Value of a new,
            // unconverted result.
            IDeviceToHostConverter converter = this._DataSource.GetDeviceToHostConvertor(deviceToHostConverter);
            RTSACPItemValueResult result = new RTSACPItemValueResult();
            if (data != null)
            {
                MemoryStream stream = new MemoryStream(data.Reverse().ToArray()); 
                converter.Convert(stream, ref result);
            }
            return result.Value;
        }

        /// <summary>
        /// Builds the registers to pre-read: one RTSACPItem for each distinct register named by the
        /// children's Number, deduplicated by Tag and kept in the order first met, which Write
        /// relies on when matching read results. A missing register definition is only logged,
        /// while a configuration error sets the reported status and diagnostic and the loop goes
        /// on.
        /// </summary>
        private RTSACPItemCollection GetRTSACPItemCollection(SOLRELIO.Data.ItemValue itemToRead, out ItemValueResultCollection values, out DiagnosticInfo diagnosticInfo)
        {
            RTSACPItemCollection collection = new RTSACPItemCollection();

            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();

            RTSACPCommandDefinition compositeCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToRead.Name);
            ItemValueResult result = new ItemValueResult(new ItemIdentifier(itemToRead.Name), (uint)StatusCode.Good);
            DiagnosticInfo di = new DiagnosticInfo((uint)StatusCode.Good);

            result.ClientHandle = itemToRead.ClientHandle;
            result.ServerHandle = itemToRead.ServerHandle;

            // The children are cast to ByteItemDefinition, so a child of any other type throws
            // InvalidCastException.
            foreach (ByteItemDefinition byteItemDefinition in compositeCommandDefinition.GetChildren())
            {
                try
                {
                    RTSACPCommandDefinition rtsACPItem = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(byteItemDefinition.Number.ToString());

                    if (rtsACPItem != null)
                    {
                        var item = new RTSACPItem(rtsACPItem);
                        if (collection.Find(p =>
                        {
                            return p.Tag == item.Tag;
                        }) == null)
                            collection.Add(item);
                    }
                    else
                    {
                        Log.Debug(
                                    Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    string.Format(
                                        "CompositeStringWriteCommand::GetRTSACPItemCollection. rtsACPDataItemDefinition is not found for {0} ",
                                        byteItemDefinition.Name));
                    }
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        "Configuration Exception in Write:CompositeStringWriteCommand",
                        ex);

                    result.StatusCode = (StatusCode)ex.StatusCode; ;
                    di = ex.DiagnosticInfo;
                }
            }

            values.Add(result);
            diagnosticInfo = di;

            return collection;
        }
    }
}
