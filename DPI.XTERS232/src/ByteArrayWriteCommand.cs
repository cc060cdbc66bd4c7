/*
 * Writes one value into a device command made of byte arrays, patching only the bytes that the
 * command's bit items cover. Write first gets the distinct commands named by the bit items'
 * Numbers from GetXTERS232ItemCollection and reads their current arrays. It then encodes the value
 * for each bit item and copies the bytes into the array of its command at the item's Index. Last,
 * it writes the patched arrays back, either in one call when the command is continuous or one
 * array per call. A failed read, a missing definition or a ConfigurationException ends the call
 * with a non-good status.
 */
namespace SOLRELIO.XTERS232
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Common;
    using Configuration;
    using Data;
    using Definitions;

    /// <summary>
    /// Writes values into parts of byte array commands, after reading the current arrays from the device.
    /// </summary>
    public class ByteArrayWriteCommand : WriteCommand
    {
        public ByteArrayWriteCommand(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode status = StatusCode.Bad;
            // The out parameters get a fixed starting code here, so every early return below still
            // hands back a set result and diagnostic.
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 0x80000000u);
            diagnosticInfo = new DiagnosticInfo(0x80000000u);
            ItemValueResultCollection values = new ItemValueResultCollection();
            XTERS232ItemResult writeResult = null;
            try
            {
                 
                //read command byte array command first(as always for spec defiled requirements)
                XTERS232ItemCollection commands = GetXTERS232ItemCollection(itemToWrite, out values, out diagnosticInfo);
                DiagnosticInfoCollection d = null;
                XTERS232ItemValueResultCollection res = null;
                 
                 
                // The read comes before any patching, so the bytes that no bit item covers are
                // written back with the values the device returned.
                status = _DataSource.Read(context, commands, out res, out d);
                // If the read fails, nothing is patched or written and the read's status is
                // returned as it is.
                if (!StatusCode.IsGood(status))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, $"ByteArrayWriteCommand::Write: Read Item {itemToWrite.Name} before write is failed.");
                    return status;
                }
               // modify value in BAC
               List<XTERS232ItemValue> itemValues = new List<XTERS232ItemValue>();
               // The `as` cast yields null for a definition of another type, which ends the write
               // with Bad just like a definition without bit items.
               ByteArrayCommandDefinition byteArrayCommandDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(itemToWrite.Name) as ByteArrayCommandDefinition;
                if (byteArrayCommandDefinition == null || byteArrayCommandDefinition.BitItemDefinitions == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, $"ByteArrayWriteCommand::Write: XTERS232ByteArrayCommandDefinition is not defined for {itemToWrite.Name}.");
                    status = StatusCode.Bad;
                    return status;
                }

                byte[] originalBytes = null;
                foreach (BitItemDefinition bitItemDefinition in byteArrayCommandDefinition.BitItemDefinitions)
                {
                    // Bit items whose Number has no definition are skipped here, just as
                    // GetXTERS232ItemCollection left them out of the read.
                    XTERS232CommandDefinition registerDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(bitItemDefinition.Number.ToString());
                    if (registerDefinition == null)
                        continue;
                    // By default every bit item writes the client's value; only a byte-parsable
                    // ConstValue below replaces it.
                    object bitValue = itemToWrite.Value;
                            // Find item in values for this DM command
                           XTERS232ItemValue itemValue = itemValues.Where(I => I.Tag.Name == bitItemDefinition.Number.ToString()).FirstOrDefault(); 

                        // itemValues holds one entry per command number. Bit items that share a
                        // Number patch the same array in turn. Each later one builds on the
                        // earlier patches rather than on the fresh read.
                        if (itemValue == null)
                        {
                            itemValue = new XTERS232ItemValue(registerDefinition);
                            itemValues.Add(itemValue);
                            // This lookup relies on the read having returned a result whose tag
                            // name equals the command number collected for the read.
                            XTERS232ItemValueResult itemResult = res.Where(RC => RC.Tag.Name == bitItemDefinition.Number.ToString()).FirstOrDefault();
                            itemValue.Value = itemResult.Value;
                        }


                        // A ConstValue that parses as a byte replaces the value to write for this
                        // bit item only.
                        if (!string.IsNullOrEmpty(bitItemDefinition.ConstValue))
                        {
                            byte bits;
                            String strValue = Convert.ToString(bitItemDefinition.ConstValue);
                            // For example a ConstValue of "5" parses and becomes the value for
                            // this bit item, while "300" does not fit a byte and the client's
                            // value is kept.
                            if (Byte.TryParse(strValue, out bits))
                            {
                                bitValue = bitItemDefinition.ConstValue;
                            }
                        }
          
                        //modify orig byte array
                        //get orig byte array
                        originalBytes = itemValue.Value as byte[];
                        byte[] userByte = null;
                        var length = bitItemDefinition.Length;

                        // A length of 1 parses the value's text as a byte, so only 0 to 255 is
                        // accepted; other text makes byte.Parse throw.
                        if(length == 1)
                        {
                            userByte = new byte[1];
                            userByte[0] = byte.Parse(bitValue.ToString());
                        }
                        else if (length == 2)
                        {
                            // The Int16 bytes are put high byte first: 784 is 0x0310, GetBytes
                            // gives {0x10, 0x03} on a little-endian host, and the reverse gives
                            // {0x03, 0x10}.
                            userByte = BitConverter.GetBytes(Convert.ToInt16(bitValue)); //784->2byte
                            if (BitConverter.IsLittleEndian)
                                Array.Reverse(userByte);
                        }
                        else if (length == 3)
                        {
                            // A length of 3 uses the converter chosen by the whole command's
                            // DataType, so the number of bytes copied is whatever that converter
                            // writes.
                            IHostToDeviceConverter hostToDeviceConverter = _DataSource.GetHostToDeviceConvertor(byteArrayCommandDefinition.DataType);
                            XTERS232ItemValue itemValuew = new XTERS232ItemValue();
                            itemValuew.Value = bitValue;

                            MemoryStream elements = new MemoryStream();
                            hostToDeviceConverter.Convert(itemValuew, ref elements);
                            userByte = elements.ToArray();
                        }
                        // Copies userByte.Length bytes starting at Index, whatever Length says.
                        // Index plus that count must stay within originalBytes.
                        for (int i = bitItemDefinition.Index, j = 0; i < bitItemDefinition.Index + userByte.Length; i++, j++)
                        {
                            originalBytes[i] = userByte[j];
                        }
                        //equate the orig byte array in item value
                        itemValue.Value = originalBytes;
                }

                // A continuous command sends all patched arrays in a single Write call, and the
                // result takes that call's status and its first diagnostic.
                if (byteArrayCommandDefinition.IsContinuous)
                {
                    XTERS232ItemValueCollection writeValues = new XTERS232ItemValueCollection();
                    XTERS232ItemResultCollection writeResults = null;
                    DiagnosticInfoCollection diagnosticInfoCollection = null;
                    foreach (XTERS232ItemValue XtersItem in itemValues)
                    {
                        writeValues.Add(XtersItem);
                    }
                    status = _DataSource.Write(context, writeValues, out writeResults, out diagnosticInfoCollection);
                    result.StatusCode = status.Code;
                    diagnosticInfo = ((List<DiagnosticInfo>)diagnosticInfoCollection)[0];
                }
                else
                {
                    //Write
                    foreach (XTERS232ItemValue XtersItem in itemValues)
                    {
                        // The first failed write decides the status and result that are reported.
                        DiagnosticInfo writeDiagnostic;
                        // Otherwise each patched array is written by its own call, in the order
                        // its command was first met among the bit items.
                        StatusCode writeStatus = _DataSource.Write(context, XtersItem, out writeResult, out writeDiagnostic);
                        if (StatusCode.IsGood(status))
                        {
                            status = writeStatus;
                            result.StatusCode = writeResult.StatusCode;
                            diagnosticInfo = writeDiagnostic;
                        }

                    }
                }
                if (!StatusCode.IsGood(status))
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, $"ByteArrayWriteCommand::Write: Write is failed for {itemToWrite.Name}.");
            }
            catch (ConfigurationException configurationException)
            {
                // A ConfigurationException from a lookup or a converter sets the return value, the
                // result and the diagnostic from the exception; other exceptions leave the method.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception Captured:", configurationException);
                status = configurationException.StatusCode;
                result.StatusCode = configurationException.StatusCode;
                diagnosticInfo = configurationException.DiagnosticInfo;
            }
            return status;
        }


        /// <summary>
        /// Gets the items for the bit item definitions of the command.
        /// </summary>
        /// <param name="itemToRead">The item to read.</param>
        /// <param name="values">The values.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        /// <returns></returns>
        private XTERS232ItemCollection GetXTERS232ItemCollection(ItemValue itemToRead, out ItemValueResultCollection values, out DiagnosticInfo diagnosticInfo)
        {
            // Holds one item per distinct command tag among the bit items, so several bit items on
            // one command lead to a single read of it.
            XTERS232ItemCollection commands = new XTERS232ItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();
            // The cast here is direct, unlike the `as` cast in Write.
            XTERS232CommandDefinition byteArrayCommandDefinition = (XTERS232CommandDefinition)_DataSource.XTERS232Configuration.GetDataItemDefinition(itemToRead.Name);
            // This result and diag start as Good and change only when a ConfigurationException is
            // caught below.
            ItemValueResult itemValue = new ItemValueResult(new ItemIdentifier(itemToRead.Name), FDAStatusCodes.Good);
            DiagnosticInfo diag = new DiagnosticInfo(FDAStatusCodes.Good);
            itemValue.ClientHandle = itemToRead.ClientHandle;
            itemValue.ServerHandle = itemToRead.ServerHandle;
            foreach (BitItemDefinition bitItemDefinition in byteArrayCommandDefinition.GetChildren())
            {
                // Each child has its own try, so a bad definition does not stop the rest; when
                // several fail, the last one's status and diagnostic are kept.
                try
                {
                    XTERS232CommandDefinition registerDefinition = (XTERS232CommandDefinition)_DataSource.XTERS232Configuration.GetDataItemDefinition(bitItemDefinition.Number.ToString());
                    if (registerDefinition != null)
                    {
                        var item = new XTERS232Item(registerDefinition);
                        // The tag check drops a second item for a command already in the list.
                        if (commands.Find(p => p.Tag == item.Tag) == null)
                            commands.Add(item);
                    }
                    else
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, $"ByteArrayWriteCommand::GetXTERS232ItemCollection. XTERS232DataItemDefinition is not found for {bitItemDefinition.Number.ToString()} ");
                    }
                }
                catch (ConfigurationException configurationException)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Configuration Exception in Write:ByteArrayWriteCommand", configurationException);
                    itemValue.StatusCode = configurationException.StatusCode;
                    diag = configurationException.DiagnosticInfo;
                }
            }
            values.Add(itemValue);
            diagnosticInfo = diag;
            return commands;
        }

    }
}
