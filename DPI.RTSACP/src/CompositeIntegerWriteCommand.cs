/*
 * Turns each requested composite integer value into a byte image and spreads its bits over several
 * device registers, then writes all the registers in one batch through the data source. WriteAll
 * drives the process: for each item it looks up the definition and encodes the value as a packed
 * KKS code, a four-part dotted string, UTC seconds or a scaled 32-bit integer. It optionally
 * reorders those bytes into big-endian word order, then walks them bit by bit with a running
 * cursor, setting or clearing bits in register values that start at zero. After the batch write,
 * each requested item's result is first filled as not writable and is raised to the write status
 * only when the write succeeds. The GetRTSACPItemCollection overloads collect the distinct
 * registers that a composite definition refers to, without repeats by Tag.
 */
namespace SOLRELIO.RTSACP
{
    using SOLRELIO.Common;
    using SOLRELIO.Data;
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using SOLRELIO.Definitions;
    using System.Text;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// Declares no fields of its own and uses only the data source passed to the base, so each
    /// WriteAll call builds its own lists and nothing carries over between calls.
    /// </summary>
    public class CompositeIntegerWriteCommand : WriteCommand
    {
        public CompositeIntegerWriteCommand(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Returns Bad without writing anything when any requested item has no definition, or is
        /// not a composite integer definition with bit items, because both checks run inside the
        /// encoding loop before the batch write; result and diagnosticInfo then hold no entries.
        /// </summary>
        public override StatusCode WriteAll(OperationContext context, ItemValueCollection itemsToWriteMultiple, out RTSACPItemResultCollection result, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Stays Bad unless the data source write is reached; when a ConfigurationException is
            // caught below, it keeps whatever value it had at that point.
            StatusCode returnStatus = StatusCode.Bad;

            diagnosticInfo = new DiagnosticInfoCollection();
            result = new RTSACPItemResultCollection();

            // Cursor into the current item's encoded bits; it is reset to 0 for each item and
            // advanced once per placed bit, so the bit definitions consume the value from bit 0
            // upward in their listed order.
            int currBitIndex;
            CompositeIntegerCommandDefinition compositeIntegerDefinition;

            // For storing the Internal/External item values.
            ItemValueResultCollection returnValues = new ItemValueResultCollection();
            // Every register value created for every item, in creation order; this list is what
            // goes out in the single batch write.
            List<RTSACPItemValue> itemValuesToWrite = new List<RTSACPItemValue>();

            // Replaces diagnosticInfo with the helper's new collection, which comes back empty;
            // the loop after the encoding adds one entry per requested item.
            RTSACPItemCollection itemsToRead = this.GetRTSACPItemCollection(itemsToWriteMultiple, out returnValues, out diagnosticInfo);

            try
            {
                foreach (ItemValue item in itemsToWriteMultiple)
                {
                    RTSACPCommandDefinition dataItemDefinition = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name);
                    if (dataItemDefinition == null)
                    {
                        returnStatus = StatusCode.Bad;
                        return returnStatus;
                    }
                    byte[] byteVal = null;

                    // DataType picks the encoding; every branch leaves byteVal with an even
                    // length, 10 bytes for KKSNumber and 4 otherwise, which the pair swap for
                    // big-endian order relies on.
                    if (dataItemDefinition.DataType.Equals("KKSNumber"))
                    {
                        byteVal = this.GetKKSNumber(item.Value.ToString());
                    }
                    else if (dataItemDefinition.DataType.Equals("IPString"))
                    {
                        byteVal = this.GetIPString(item.Value.ToString());
                    }
                    else if (dataItemDefinition.DataType.Equals("UTCDateTime"))
                    {
                        DateTime dateTime = System.Convert.ToDateTime(item.Value, CultureInfo.InvariantCulture);
                        MemoryStream memoryStream = new MemoryStream();
                        // Whole seconds since the Unix epoch; the int cast drops fractions of a
                        // second.
                        int utcTime = (int)dateTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                        // The four writes put the seconds in big-endian order, and the copy below
                        // swaps the bytes inside each 16-bit half, so 0x12345678 is written as 12
                        // 34 56 78 and ends up as 34 12 78 56.
                        memoryStream.WriteByte((byte)(utcTime >> 24));
                        memoryStream.WriteByte((byte)((utcTime >> 16) & 0xFF));
                        memoryStream.WriteByte((byte)((utcTime >> 8) & 0xFF));
                        memoryStream.WriteByte((byte)(utcTime & 0xFF));
                        byte[] buffer = memoryStream.ToArray();
                        byteVal = new byte[buffer.Length];
                        byteVal[0] = buffer[1];
                        byteVal[1] = buffer[0];
                        byteVal[2] = buffer[3];
                        byteVal[3] = buffer[2];
                    }
                    else
                    {
                        if(!string.IsNullOrEmpty(dataItemDefinition.ParameterType) && dataItemDefinition.ParameterType.Equals("Float"))
                        {
                            // Float parameters are scaled before the integer conversion: a value
                            // of 12.5 with ScalingFactor 10 becomes 125.0 and then the int 125.
                            // Convert.ToInt32 rounds a fractional result to the nearest integer,
                            // ties to even, instead of truncating it. item.Value is overwritten,
                            // so the caller's ItemValue holds the scaled number afterwards.
                            var value = Convert.ToSingle(item.Value) * Convert.ToDouble(dataItemDefinition.ScalingFactor);
                            item.Value = Convert.ToDouble(value);
                        }
                        // BitConverter uses the machine's byte order, so on little-endian hardware
                        // byteVal[0] holds the least significant byte.
                        byteVal = BitConverter.GetBytes(System.Convert.ToInt32(item.Value));
                    }

                    // UTCDateTime is excluded because its bytes were already arranged above.
                    // Reversing the array and then swapping each byte pair reverses the order of
                    // the 16-bit words but keeps the byte order inside each word: b0 b1 b2 b3
                    // becomes b2 b3 b0 b1.
                    if (dataItemDefinition.IsBigEndian && !dataItemDefinition.DataType.Equals("UTCDateTime"))
                    {
                        byteVal = byteVal.Reverse().ToArray();
                        // The extra increment in the body makes the loop step two bytes at a time.
                        for (int index = 0; index < byteVal.Length; index ++)
                        {
                            Array.Reverse(byteVal, index, 2);
                            index ++;
                        }
                    }

                    // BitArray numbers its bits from the least significant bit of byteVal[0], so
                    // bit 8 is the lowest bit of byteVal[1].
                    BitArray Bits = new BitArray(byteVal);
                    currBitIndex = 0;
                    // Holds the register values created for this item only, so bit definitions of
                    // the same item that share a register add up into one value; another item that
                    // names the same register gets a separate value in the batch.
                    var currItemsToWrite = new List<RTSACPItemValue>();
                    // The definition is fetched again with a cast; a definition of another type
                    // gives null here and ends the call with Bad, after earlier items have been
                    // encoded but before anything is written.
                    compositeIntegerDefinition = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name) as CompositeIntegerCommandDefinition;
                    if (compositeIntegerDefinition == null || compositeIntegerDefinition.BitItemDefinitions == null)
                    {
                        Log.Error(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        string.Format("CompositeIntegerWriteCommand::Write: RTSACPCompositeIntegerCommandDefinition is not defined for {0}.", item.Name));
                        returnStatus = StatusCode.Bad;
                        return returnStatus;
                    }
                    foreach(BitItemDefinition bitItemDefinition in compositeIntegerDefinition.BitItemDefinitions)
                    {
                        RTSACPCommandDefinition rtsACPItem =
                            this._DataSource.RTSACPConfiguration.GetDataItemDefinition(bitItemDefinition.Register.ToString());
                        // Finds a value already started for this register by comparing the
                        // configured element name on its Tag.
                        RTSACPItemValue itemToBeWritten = currItemsToWrite.Where(I => ((SOLRELIO.Configuration.ConfigurationElement)I.Tag).Name == bitItemDefinition.Register.ToString()).FirstOrDefault();
                        if(itemToBeWritten == null)
                        {
                            itemToBeWritten = new RTSACPItemValue(rtsACPItem);
                            itemValuesToWrite.Add(itemToBeWritten);
                            currItemsToWrite.Add(itemToBeWritten);
                            // New registers start at 0, so any bit that no bit definition covers
                            // is written as 0.
                            itemToBeWritten.Value = 0;
                        }
                        // Places Size bits starting at bit Index of the register; for Index 4 and
                        // Size 3 the masks are 0x10, 0x20 and 0x40, filled from the next three
                        // encoded bits. Each bit is set when its source bit is 1 and cleared
                        // otherwise.
                        for (int subBitIndex = bitItemDefinition.Index; subBitIndex - bitItemDefinition.Index < bitItemDefinition.Size; subBitIndex++)
                        {
                            int bitMask = 1 << subBitIndex;
                            int regVal = System.Convert.ToInt32(itemToBeWritten.Value);
                            itemToBeWritten.Value =
                                (System.Convert.ToBoolean(Bits.Get(currBitIndex)) ? (regVal | bitMask) : (regVal & ~bitMask));
                            currBitIndex++;
                        }
                    }
                }

                RTSACPItemValueCollection itemValuesWriteList = new RTSACPItemValueCollection();
                foreach (RTSACPItemValue rtsItemValue in itemValuesToWrite)
                {
                    itemValuesWriteList.Add(rtsItemValue);
                }

                // Every entry is pre-filled with BadNotWritable so that anything not updated
                // after the write reports that status. Entry i belongs to requested item i.
                foreach(ItemValue item in itemsToWriteMultiple)
                {
                    result.Add(new RTSACPItemResult(this._DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name)) { StatusCode = FDAStatusCodes.BadNotWritable });
                    diagnosticInfo.Add(new SOLRELIO.Common.DiagnosticInfo() { StatusCode = (StatusCode)FDAStatusCodes.BadNotWritable });
                }

                DiagnosticInfoCollection diag = null;
                // The data source's collection has one entry per register written, not per
                // requested item, so it is kept apart from result.
                RTSACPItemResultCollection registerResults = null;
                // One batch write covers every register value of every item.
                returnStatus = this._DataSource.Write(context, itemValuesWriteList, out registerResults, out diag);
                foreach (ItemValue item in itemsToWriteMultiple)
                {
                    // Only a good overall status changes the entries; on failure every entry stays
                    // BadNotWritable.
                    if (StatusCode.IsGood(returnStatus))
                    {
                        int index = itemsToWriteMultiple.IndexOf(item);
                        if (index > -1)
                        {
                            result[index].StatusCode = returnStatus.Code;
                            // Each entry takes the response frame of the first register result,
                            // whichever registers its own item used.
                            result[index].ResponseFrame = registerResults[0].ResponseFrame;
                            diagnosticInfo[index].StatusCode = returnStatus;
                        }
                    }
                }

                if (!StatusCode.IsGood(returnStatus))
                    Log.Error(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        string.Format("CompositeIntegerWriteCommand::Write: Write is failed for {0}.", itemsToWriteMultiple));
            }
            catch (ConfigurationException ex)
            {
                // Only ConfigurationException is caught here; other exceptions, such as a format
                // error from Convert, reach the caller.
                Log.ErrorException(
                    Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception Captured:",
                    ex);
            }
            return returnStatus;
        }

        /// <summary>
        /// Packs up to 15 characters into 10 bytes. Each character becomes a number from 0 to 36:
        /// space and slash give 0, digits give 1 to 10, and letters, upper-cased first, give 11 to
        /// 36. Each group of three numbers becomes one 16-bit number in base 37, which fits because
        /// the largest case, 36*1369 + 36*37 + 36, is 50652. Characters past the fifteenth are
        /// ignored, and missing ones count as 0.
        /// </summary>
        private byte[] GetKKSNumber(string userEntry)
        {
            byte[] charactersOfKKSString = Encoding.ASCII.GetBytes(userEntry.ToUpper());
            byte[] charactersOfKKSModded = new byte[15];
            for(int index = 0; index < charactersOfKKSModded.Length; index ++)
            {
                if(index < charactersOfKKSString.Length)
                {
                    if(charactersOfKKSString[index] >= 47 && charactersOfKKSString[index] <= 57)
                    {
                        charactersOfKKSModded[index] = (byte)(charactersOfKKSString[index] - 47);
                    }
                    else if(charactersOfKKSString[index] == 32)
                    {
                        charactersOfKKSModded[index] = 0;
                    }
                    else
                    {
                        charactersOfKKSModded[index] = (byte)(charactersOfKKSString[index] - 54);
                    }
                }
            }
            byte[] packedKKS = new byte[10];
            ushort packed;
            byte[] packedBytes;
            var currOffset = 0;
            for(int index = 0; index < packedKKS.Length; index = index + 2)
            {
                // For "A1 " the three numbers are 11, 2 and 0, giving 11*1369 + 2*37 + 0 = 15133.
                packed = (ushort)((charactersOfKKSModded[currOffset] * 37 * 37) + (charactersOfKKSModded[currOffset + 1] * 37) + (charactersOfKKSModded[currOffset + 2]));
                currOffset = currOffset + 3;
                // The two bytes are copied in machine order, low byte first on little-endian
                // hardware.
                packedBytes = BitConverter.GetBytes(packed);
                packedKKS[index + 1] = packedBytes[1];
                packedKKS[index] = packedBytes[0];
            }
            return packedKKS;
        }

        /// <summary>
        /// Turns a four-part dotted string p0.p1.p2.p3 into the bytes p1, p0, p3, p2, swapped
        /// within each pair. An empty string, or a part count other than four, leaves all four
        /// bytes at 0. A part that is not a number from 0 to 255 makes Convert.ToByte throw.
        /// </summary>
        private byte[] GetIPString(string ipString)
        {
            byte[] finalBytes = new byte[4];
            if(!string.IsNullOrEmpty(ipString))
            {
                var bytes = ipString.Split('.').Select(s => Convert.ToByte(s)).ToArray();
                if (bytes != null && bytes.Length == 4)
                {
                    finalBytes[0] = bytes[1];
                    finalBytes[1] = bytes[0];
                    finalBytes[2] = bytes[3];
                    finalBytes[3] = bytes[2];
                }
            }
            return finalBytes;
        }

        /// <summary>
        /// Returns the collection of RTSACPItemsonComposite Items
        /// </summary>
        /// <param name="itemToRead">List of Items to Read</param>
        /// <param name="values">List of Item Name and Client Handles</param>
        /// <param name="diagnosticInfo">Diagnostic Information</param>
        /// <returns> Collection of RTSACPItems</returns>
        private RTSACPItemCollection GetRTSACPItemCollection(SOLRELIO.Data.ItemValue itemToRead, out ItemValueResultCollection values, out SOLRELIO.Common.DiagnosticInfo diagnosticInfo)
        {
            // Builds one RTSACPItem for each distinct register that the composite definition's
            // children name, skipping any whose Tag equals one already collected, and reports a
            // single result that carries the item's handles.
            RTSACPItemCollection collection = new RTSACPItemCollection();

            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();

            RTSACPCommandDefinition compositeCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToRead.Name);
            ItemValueResult result = new ItemValueResult(new ItemIdentifier(itemToRead.Name), (uint)StatusCode.Good);
            DiagnosticInfo di = new DiagnosticInfo((uint)StatusCode.Good);

            result.ClientHandle = itemToRead.ClientHandle;
            result.ServerHandle = itemToRead.ServerHandle;

            // The children are cast to BitItemDefinition, so a child of any other type throws
            // InvalidCastException.
            foreach (BitItemDefinition byteItemDefinition in compositeCommandDefinition.GetChildren())
            {
                try
                {
                    RTSACPCommandDefinition rtsACPItem = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(byteItemDefinition.Register.ToString());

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
                        // A register without a definition is only logged; the item's status stays
                        // Good.
                        Log.Debug(
                                    Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                    string.Format(
                                        "CompositeIntegerWriteCommand::GetRTSACPItemCollection. RTSACPDataItemDefinition is not found for {0} ",
                                        byteItemDefinition.Number.ToString()));
                    }
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        "Configuration Exception in Write:CompositeIntegerWriteCommand",
                        ex);

                    // The loop goes on after a configuration error, and the status and diagnostic
                    // of the last failing child are the ones kept.
                    result.StatusCode = (StatusCode)ex.StatusCode; ;
                    di = ex.DiagnosticInfo;
                }
            }

            values.Add(result);
            diagnosticInfo = di;

            return collection;
        }

        /// <summary>
        /// Returns the collection of RTSACPItemsonComposite Items
        /// </summary>
        /// <param name="itemsToRead">List of Items to Read</param>
        /// <param name="values">List of Item Name and Client Handles</param>
        /// <param name="diagnosticInfo">Diagnostic Information</param>
        /// <returns> Collection of RTSACPItems</returns>
        private RTSACPItemCollection GetRTSACPItemCollection(ItemValueCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            // Does the same work as the single-item overload, but across all requested items, so a
            // register shared by several items appears once; diagnosticInfo is returned as an
            // empty collection.
            RTSACPItemCollection collection = new RTSACPItemCollection();

            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();

            foreach (ItemValue item in itemsToRead)
            {
                RTSACPCommandDefinition compositeCommandDefinition = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name);
                ItemValueResult result = new ItemValueResult(new ItemIdentifier(item.Name), (uint)StatusCode.Good);
                DiagnosticInfo di = new DiagnosticInfo((uint)StatusCode.Good);

                result.ClientHandle = item.ClientHandle;
                result.ServerHandle = item.ServerHandle;

                // Without a definition, the item adds no registers but still gets a Good result
                // entry below.
                if (compositeCommandDefinition != null)
                foreach (BitItemDefinition byteItemDefinition in compositeCommandDefinition.GetChildren())
                {
                    try
                    {
                        RTSACPCommandDefinition rtsACPItem = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(byteItemDefinition.Register.ToString());

                        if (rtsACPItem != null)
                        {
                            var i = new RTSACPItem(rtsACPItem);
                            if (collection.Find(p =>
                            {
                                return p.Tag == i.Tag;
                            }) == null)
                                collection.Add(i);
                        }
                        else
                        {
                            Log.Debug(
                                Thread.CurrentThread.ManagedThreadId,
                                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                string.Format(
                                    "CompositeIntegerWriteCommand::GetRTSACPItemCollection. RTSACPDataItemDefinition is not found for {0} ",
                                    byteItemDefinition.Number.ToString()));
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                        Log.ErrorException(
                            Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            "Configuration Exception in Write:CompositeIntegerWriteCommand",
                            ex);

                        result.StatusCode = (StatusCode)ex.StatusCode; ;
                        di = ex.DiagnosticInfo;
                    }
                }

                values.Add(result);
            }

            return collection;
        }

        /// <summary>
        /// Converts into Int32 numbers
        /// </summary>
        /// <param name="data">Content of USINT/UDINT</param>
        /// <returns>Int32 equivalent of INT/UDINT</returns>
        private int ConvertToInteger(byte[] data)
        {
            // Folds the bytes in big-endian order: { 0x01, 0x02 } gives 0x0102, which is 258. With
            // more than four bytes the earliest ones are shifted out of the int, and an empty
            // array gives 0.
            int value = 0;
            for (int index = 0; index < data.Count(); index++)
            {
                value <<= 8;
                value |= data[index];
            }

            return value;
        }
    }
}
