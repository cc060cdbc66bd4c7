/*
 * Writes one value into fields of device registers by read-modify-write. Write reads every
 * register that the item's bit definitions point to (the list comes from GetRTSACPItemCollection).
 * It then patches each field's bytes in the read buffers with the encoded value and writes the
 * buffers back: in one call for continuous definitions, or one call per register otherwise.
 * WriteAll runs Write for each item in a batch whose definition is a continuous byte-array
 * definition. A bit definition's Number, turned into a string, names a register in the
 * configuration, so the read list, the response lookup and the patch step all use that same key.
 */
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.IO;

namespace SOLRELIO.RTSACP
{
    public class ByteArrayWriteCommand : WriteCommand
    {
        public ByteArrayWriteCommand(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Returns the status of the last continuous item written, or Bad for an empty batch.
        /// result and diagnosticInfo come back empty, so callers get only the combined status. Only
        /// ConfigurationException is caught; any other exception, such as one from converting a
        /// non-numeric value at the top of the loop, reaches the caller.
        /// </summary>
        public virtual StatusCode WriteAll(OperationContext context, ItemValueCollection itemsToWriteMultiple,
                                        out RTSACPItemResultCollection result, out DiagnosticInfoCollection diagnosticInfo)
        {
            var retStatus = StatusCode.Bad;

            diagnosticInfo = new DiagnosticInfoCollection();

            result = new RTSACPItemResultCollection();

            ItemValueResultCollection values = new ItemValueResultCollection();

            RTSACPItemResult rtsACPtemResult = null;

            try
            {
                foreach (ItemValue itemValue in itemsToWriteMultiple)
                {
                    RTSACPCommandDefinition dataItemDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemValue.Name);

                    String value = itemValue.Value as String;

                    byte[] binArray = BitConverter.GetBytes(Convert.ToInt32(itemValue.Value));

                    BitArray bits = new BitArray(binArray);




                    ByteArrayCommandDefinition dataItemDefinitionByteDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemValue.Name) as ByteArrayCommandDefinition;

                    // A missing or non-byte-array definition ends the whole batch with Bad, even
                    // when earlier items were already written, and later items are not attempted.
                    if (dataItemDefinitionByteDefinition == null)
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name,
                                 "CompositeStringWriteCommand::Write: RTSACPCompositeStringDataItemDefinition is not defined for {0}.",
                                 itemValue.Name);
                        retStatus = StatusCode.Bad;
                        return retStatus;
                    }

                    // Only continuous definitions issue a write here, through Write: it reads the
                    // registers, patches the item's bytes with the value and writes them back in
                    // one write. Otherwise retStatus keeps its previous value.
                    if (dataItemDefinitionByteDefinition.IsContinuous)
                    {
                        ItemResult itemResult = null;
                        DiagnosticInfo itemDiagnostic = null;
                        retStatus = Write(context, itemValue, out itemResult, out itemDiagnostic);
                    }

                    // Because retStatus carries over between items, a non-continuous item after a
                    // failed one logs the earlier failure again under its own name.
                    if (!StatusCode.IsGood(retStatus))
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                 MethodBase.GetCurrentMethod().Name,
                                  "CompositeStringWriteCommand::Write: Write is failed for {0}.", itemValue.Name);
                }

            }
            catch (ConfigurationException cEx)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                   MethodBase.GetCurrentMethod().Name,
                                  "Configuration Exception in Write:CompositeStringWriteCommand", cEx);
            }

            return retStatus;
        }




        /// <summary>
        /// The read must succeed before any byte is patched, so fields of a register that this item
        /// does not cover keep the device's current values when the buffer is written back.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result,
                                        out DiagnosticInfo diagnosticInfo)
        {
            var retStatus = StatusCode.Bad;

            // Both start with code 0x80000000u, and the early returns hand result back unchanged;
            // diagnosticInfo is first replaced by the one from GetRTSACPItemCollection.
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 0x80000000u);
            diagnosticInfo = new DiagnosticInfo(0x80000000u);

            ItemValueResultCollection values = new ItemValueResultCollection();

            RTSACPItemResult rtsACPtemResult = null;

            try
            {
                // Builds the read list, one item per distinct register, and replaces
                // diagnosticInfo with that method's diagnostic.
                RTSACPItemCollection items = GetRTSACPItemCollection(itemToWrite, out values, out diagnosticInfo);
                DiagnosticInfoCollection diagnosticInfoNew = null;

                RTSACPItemValueResultCollection responseArgs = null;
                // All registers are read in a single call; responseArgs is matched to them by tag
                // name in the loop below.
                retStatus = _DataSource.Read(context, items, out responseArgs, out diagnosticInfoNew);

                if (!StatusCode.IsGood(retStatus))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                 MethodBase.GetCurrentMethod().Name,
                                  "ByteArrayWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name);
                    return retStatus;
                }


                // ldrData holds one value per register Number, so bit items that share a register
                // patch the same buffer and that register is written only once.
                List<RTSACPItemValue> ldrData = new List<RTSACPItemValue>();

                ByteArrayCommandDefinition dataItemDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToWrite.Name) as ByteArrayCommandDefinition;
                if (dataItemDefinition == null || dataItemDefinition.BitItemDefinitions == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                 MethodBase.GetCurrentMethod().Name,
                                  "ByteArrayWriteCommand::Write: RTSACPByteArrayCommandDefinition is not defined for {0}.", itemToWrite.Name);
                    retStatus = StatusCode.Bad;
                    return retStatus;
                }


                byte[] data = null;

                foreach (BitItemDefinition bitItemDefinition in dataItemDefinition.BitItemDefinitions)
                {

                    RTSACPCommandDefinition rTSACPCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(bitItemDefinition.Number.ToString());
                    RTSACPItemValue ldrDatum = ldrData.Where(I => I.Tag.Name == bitItemDefinition.Number.ToString()).FirstOrDefault();
                    if (ldrDatum == null)
                    {
                        ldrDatum = new RTSACPItemValue(rTSACPCommandDefinition);
                        ldrData.Add(ldrDatum);
                        // The first bit item of a register seeds its buffer from the read
                        // response, which must hold an entry whose tag name equals the Number.
                        RTSACPItemValueResult responseArg = responseArgs.Where(RC => RC.Tag.Name == bitItemDefinition.Number.ToString()).FirstOrDefault();
                        ldrDatum.Value = responseArg.Value;
                    }

                    // data is the register's buffer itself, so the copy below edits it in place
                    // and later bit items of the same register see earlier patches.
                    data = ldrDatum.Value as byte[];

                    byte[] subType = null;
                    // Every bit item is encoded from the same itemToWrite.Value; Length picks the
                    // encoding, and only 1, 2 and 3 produce bytes. Length 1 parses the value's
                    // text as one unsigned byte, so it must lie from 0 to 255.
                    if (bitItemDefinition.Length == 1)
                    {
                        subType = new byte[1];
                        subType[0] = byte.Parse(itemToWrite.Value.ToString());
                    }
                    else if (bitItemDefinition.Length == 2)
                    {
                        // Length 2 stores a 16-bit signed value big-endian: 300 is 0x012C,
                        // GetBytes gives 2C 01 on a little-endian host, and the reversal makes it
                        // 01 2C.
                        subType = BitConverter.GetBytes(Convert.ToInt16(itemToWrite.Value));
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(subType);
                    }
                    else if (bitItemDefinition.Length == 3)
                    {
                        // Length 3 hands the value to the converter chosen by the outer
                        // definition's DataType, and the patch is as long as whatever bytes the
                        // converter emits.
                        IHostToDeviceConverter hostToDeviceConvertor = _DataSource.GetHostToDeviceConvertor(dataItemDefinition.DataType);
                        RTSACPItemValue sourceItemToConvert = new RTSACPItemValue();
                        sourceItemToConvert.Value = itemToWrite.Value;
                        MemoryStream outputStream = new MemoryStream();
                        hostToDeviceConvertor.Convert(sourceItemToConvert, ref outputStream);
                        subType = outputStream.ToArray();
                    }

                    // Copies the encoded bytes into the buffer starting at Index: Index 4 with
                    // bytes 01 2C sets data[4] to 0x01 and data[5] to 0x2C. Index plus the byte
                    // count must stay within the buffer.
                    for (int i = bitItemDefinition.Index, j = 0; i < (bitItemDefinition.Index + subType.Length); i++, j++)
                    {
                        data[i] = subType[j];
                    }
                    ldrDatum.Value = data;
                }

                // Continuous definitions send all patched buffers in one write and take the first
                // diagnostic from the returned collection. Otherwise each buffer is written alone,
                // and retStatus, result and diagnosticInfo reflect only the last write.
                if (dataItemDefinition.IsContinuous)
                {
                    RTSACPItemValueCollection parameters = new RTSACPItemValueCollection();
                    RTSACPItemResultCollection resultLDR = null;
                    DiagnosticInfoCollection diagnosticInfoLDR = null;
                    foreach (RTSACPItemValue ldrDatum in ldrData)
                    {
                        parameters.Add(ldrDatum);
                    }
                    retStatus = _DataSource.Write(context, parameters, out resultLDR, out diagnosticInfoLDR);

                    result.StatusCode = (StatusCode)retStatus.Code;
                    diagnosticInfo = ((List<DiagnosticInfo>)diagnosticInfoLDR)[0];
                }
                else
                {
                    foreach (RTSACPItemValue ldrDatum in ldrData)
                    {
                        retStatus = _DataSource.Write(context, ldrDatum, out rtsACPtemResult, out diagnosticInfo);
                        result.StatusCode = (StatusCode)rtsACPtemResult.StatusCode;
                    }
                }



                if (!StatusCode.IsGood(retStatus))
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                 MethodBase.GetCurrentMethod().Name,
                                  "ByteArrayWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name);
            }
            catch (ConfigurationException cEx)
            {
                // A configuration error anywhere in the sequence sets the returned status, the
                // item result and the diagnostic from the exception.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                  MethodBase.GetCurrentMethod().Name,
                                  "Exception Captured:", cEx);
                retStatus = (StatusCode)cEx.StatusCode;
                result.StatusCode = (StatusCode)cEx.StatusCode;
                diagnosticInfo = cEx.DiagnosticInfo;
            }

            return retStatus;
        }

        /// <summary>
        /// Maps the item's child bit definitions to the registers to read, looking each one up by
        /// its Number as a configuration name. A null item definition gives an empty collection,
        /// and children without a definition are logged at debug level and skipped.
        /// </summary>
        private RTSACPItemCollection GetRTSACPItemCollection(ItemValue itemToRead, out ItemValueResultCollection values,
                                                              out DiagnosticInfo diagnosticInfo)
        {
            RTSACPItemCollection rtsACPItemCollection = new RTSACPItemCollection();

            values = new ItemValueResultCollection();

            diagnosticInfo = new DiagnosticInfo();

            RTSACPCommandDefinition dataItemDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToRead.Name);

            ItemValueResult itemValueResult = new ItemValueResult(new ItemIdentifier(itemToRead.Name), FDAStatusCodes.Good);

            DiagnosticInfo temp = new DiagnosticInfo(FDAStatusCodes.Good);

            itemValueResult.ClientHandle = itemToRead.ClientHandle;
            itemValueResult.ServerHandle = itemToRead.ServerHandle;

            if (dataItemDefinition != null)
            foreach (BitItemDefinition bitItemDefinition in dataItemDefinition.GetChildren())
            {
                // Each child has its own try, so a configuration error on one is logged and
                // recorded while the remaining children are still added.
                try
                {
                    RTSACPCommandDefinition byteRTSACPCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(bitItemDefinition.Number.ToString());

                    if (byteRTSACPCommandDefinition != null)
                    {
                        var rtsACPItem = new RTSACPItem(byteRTSACPCommandDefinition);

                        // An item whose Tag compares equal with == to one already in the list is
                        // skipped, so a register shared by several bit items is read once.
                        if (rtsACPItemCollection.Find(p => p.Tag == rtsACPItem.Tag) == null)
                            rtsACPItemCollection.Add(rtsACPItem);
                    }
                    else
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                   MethodBase.GetCurrentMethod().Name,
                                  "ByteArrayWriteCommand::GetRTSACPItemCollection. RTSACPDataItemDefinition is not found for {0} ", bitItemDefinition.Number.ToString());
                    }
                }
                catch (ConfigurationException cEx)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                  MethodBase.GetCurrentMethod().Name,
                                  "Configuration Exception in Write:ByteArrayWriteCommand", cEx);
                    // After errors, the item status and diagnostic hold those of the last failing
                    // child; with no errors they stay Good.
                    itemValueResult.StatusCode = (StatusCode)cEx.StatusCode;
                    temp = cEx.DiagnosticInfo;
                }
            }

            // values holds a single result for the whole item, carrying the caller's client and
            // server handles.
            values.Add(itemValueResult);
            diagnosticInfo = temp;

            return rtsACPItemCollection;
        }


    }
}
