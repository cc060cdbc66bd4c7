/*
 * Reuses the composite read and write flow for text whose characters are spread over the bytes of
 * Modbus-over-FF registers. Each byte item takes one or two bytes of a register, chosen by Index,
 * instead of a bit field. Reads concatenate those bytes in definition order and convert them.
 * Writes do read-modify-write, placing the string's characters into the register bytes and then
 * writing in one request or one per register. Register byte arrays are reversed on arrival; the
 * write path converts through this class's GetHostValue, which reverses them back, while the read
 * path calls the inherited GetHostValue directly.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;
using Item = SOLRELIO.Data.Item;
#endregion

namespace SOLRELIO.FF
{
    /// <summary>
    /// Modbus Read Command
    /// </summary>    
    public class CompositeStringReadCommand : CompositeIntegerReadCommand
    {
        /// <summary>
        /// Index 0 selects byte offset 0 of the reversed register bytes; any other Index selects
        /// offset 1.
        /// </summary>
        private const int LowerByteIndex = 0;
        private const int UpperByteIndex = 1;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataSource">Data source</param>
        public CompositeStringReadCommand(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataSource">Data source</param>
        public CompositeStringReadCommand(IDataSource dataSource, ModbusOverFFCommandDefinition commandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, ffDeviceConfiguration, channel)
		{
		}

        /// <summary>
        /// Example: register bytes {0x12, 0x34} reverse to {0x34, 0x12}. Index 0 with Length 1
        /// stores {0x34}, Index 1 stores {0x12}, and Length 2 from Index 0 stores both bytes.
        /// </summary>
        protected override void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, ItemValueResult itemValueResult)
        {
            byte[] swapVal = SwapItemValueResult(itemValueResult);
            byte[] data = null;
            // A register value that is not a byte array leaves Data null, which the combine step
            // reports as Bad.
            if (swapVal == null)
            {
                bitItemDefinition.Data = data;
                Log.Error(string.Format("CompositeStringReadCommand::SetCompositeChildItemData: Failed to read register {0} ", bitItemDefinition.Register));
                return;
            }

            data = new byte[bitItemDefinition.Length];

            int index = (bitItemDefinition.Index == LowerByteIndex) ? LowerByteIndex : UpperByteIndex;
            Buffer.BlockCopy(swapVal, index, data, 0, bitItemDefinition.Length);

            bitItemDefinition.Data = data;
        }

        /// <summary>
        /// Returns a reversed copy, or null when the value is not a byte array.
        /// </summary>
        protected byte[] SwapItemValueResult(ItemValueResult itemValueResult)
        {
            byte[] bytes = (itemValueResult.Value as byte[]);
            if (bytes == null)
            {
                return bytes;
            }
            return bytes.Reverse().ToArray();            
        }

        protected override ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {

            ItemValueResult finalRes = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good
            };            

            // Each byte item's Data is copied end to end in definition order, into an array sized
            // by the total Length.
            byte[] combinedValue = new byte[compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Length)];
            int grandIndex = 0;
            foreach (BitItemDefinition nextBitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
            {
                if (nextBitItemDefinition.Data != null)
                {
                    Buffer.BlockCopy(nextBitItemDefinition.Data as byte[], 0, combinedValue, grandIndex, nextBitItemDefinition.Length);
                    grandIndex += nextBitItemDefinition.Length;
                }
                else
                {
                    finalRes.StatusCode = StatusCode.Bad;
                    // Unlike the integer version, this breaks instead of returning. A Bad result
                    // therefore still carries a value converted from the bytes gathered so far,
                    // with the rest left zero.
                    break;
                }
            }

            // base.GetHostValue bypasses this class's override, so these bytes are converted
            // without being reversed again.
            finalRes.Value = base.GetHostValue(combinedValue, compositeIntDataItemDef.DeviceToHostConverter);            
            return finalRes;
        }
        /// <summary>
        /// Write Composite String Item
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="itemToWrite">Item To Write</param>
        /// <param name="itemResult">result of Write</param>
        /// <param name="diagnosticInfo">diagnostic Info</param>
        /// <returns></returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {

            StatusCode status = StatusCode.Bad;
            itemResult = new ItemResult(new ItemIdentifier(itemToWrite.Name), StatusCode.BadCommFailure.Code);
            diagnosticInfo = new DiagnosticInfo(StatusCode.BadCommFailure);
            ModbusOverFFItemResult writeResult = null;
            try
            {

                // As in the integer Write, this replaces itemResult and diagnosticInfo with the
                // handle-carrying ones that GetModbusItemCollection builds.
                ModbusOverFFItemCollection mbItemCollection = GetModbusItemCollection(itemToWrite, out itemResult, out diagnosticInfo);

                DiagnosticInfoCollection diagInfoCollection = null;
                ModbusOverFFItemValueResultCollection readResultCollection = null;

                //Read Current values of Register belonging to Composite Data Item
                status = _FFDataSource.Read(context, mbItemCollection, out readResultCollection, out diagInfoCollection);

                // If the current register bytes cannot be read, nothing is written.
                if (!StatusCode.IsGood(status))
                {
                    Log.Error(string.Format("CompositeStringWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                    return status;
                }

				List<ModbusOverFFItemValue> mbItemValues = new List<ModbusOverFFItemValue>();
				// registerBytes keeps each register's byte form, because mbItemValue.Value is
				// replaced by a converted value after every byte item. Later byte items of the
				// same register edit these bytes.
				Dictionary<string, byte[]> registerBytes = new Dictionary<string, byte[]>();
				//Get Data to Write and Data Read
				string itemvalue = itemToWrite.Value as string;
				// Advances once per byte item and picks the read result by position, not by
				// register name as the integer Write does.
				int inputItemValueResultIndex = 0;
				// Position in the string of the next character to place.
				int inputDataIndex = 0;
				CompositeStringCommandDefinition stringBinCmdDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(itemToWrite.Name) as CompositeStringCommandDefinition;
				if (stringBinCmdDefinition == null)
				{
				    Log.Error(string.Format("CompositeStringWriteCommand::Write: ModbusCompositeStringDataItemDefinition is not defined for {0}.",itemToWrite.Name));
                    status = StatusCode.Bad;
					return status;
				}
				
				if (stringBinCmdDefinition.BitItemDefinitions == null)
				{
				    stringBinCmdDefinition.UpdateCompositeItemDefinitions();
				}
				foreach (ByteItemDefinition nextByteItemDefinition in stringBinCmdDefinition.BitItemDefinitions)
				{
					ModbusOverFFCommandDefinition modbusCmdDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(nextByteItemDefinition.Register);
					
					ModbusOverFFItemValue mbItemValue = mbItemValues.Where(I => I.Tag.Name == nextByteItemDefinition.Register).FirstOrDefault();

					//If Register Is Not Present in collection Then Create
					//Bit Item Value to contain connection Values of Register
					if (mbItemValue == null)
					{
					    mbItemValue = new ModbusOverFFItemValue(modbusCmdDefinition);
                        mbItemValues.Add(mbItemValue);
						
						byte[] bytes = null;
						if(readResultCollection[inputItemValueResultIndex].Value is byte[])
						{
							bytes = readResultCollection[inputItemValueResultIndex].Value as byte[];
						}
						else
						{
						    // A value that is not a byte array is turned into ASCII bytes, then
						    // zero-padded or cut to the item's Length.
						    bytes=new byte[nextByteItemDefinition.Length];
						    byte[] arr = Encoding.ASCII.GetBytes(readResultCollection[inputItemValueResultIndex].Value.ToString());
						    Array.Copy(arr, bytes, Math.Min(arr.Length, bytes.Length));
						}

					    if (bytes != null)
					    {
					        // Stored reversed, matching the order used on reads.
					        mbItemValue.Value = bytes.Reverse().ToArray();
					        registerBytes[mbItemValue.Tag.Name] = mbItemValue.Value as byte[];
					    }

					}
					
					byte[] dataToWrite=null;
					// Each byte item takes up to Length characters starting at inputDataIndex.
					// Example: "ABC" with items of Length 2, 1 and 2 yields "AB", then "C", then
					// two spaces once the text is used up.
					if(inputDataIndex <= itemvalue.Length)
					{
						int count=itemvalue.Length-inputDataIndex>=nextByteItemDefinition.Length?nextByteItemDefinition.Length:itemvalue.Length-inputDataIndex;
						string data=itemvalue.Substring(inputDataIndex,count);
						if(string.IsNullOrEmpty(data))
							data="  ";
						dataToWrite=Encoding.UTF8.GetBytes(data);
					}
					else
					{
					    dataToWrite = Encoding.UTF8.GetBytes("  ");
					}
					
					if (dataToWrite == null || dataToWrite.Length == 0)
					{
					    dataToWrite = Encoding.UTF8.GetBytes("  ");
					}

					byte[] finalData = registerBytes[mbItemValue.Tag.Name];
					
					// A two-byte item replaces the register's bytes with the encoded text. A
					// one-byte item puts the first encoded byte at offset 0 or 1 and keeps the
					// other byte as read.
					if (nextByteItemDefinition.Length == 2)
					{
					    finalData = dataToWrite;
					}
					else if (dataToWrite != null)
					{
					    int index = (nextByteItemDefinition.Index == LowerByteIndex) ? LowerByteIndex : UpperByteIndex;
					    finalData[index] = dataToWrite[0];
					}

				    registerBytes[mbItemValue.Tag.Name] = finalData;
				    // The accumulated bytes go through this class's GetHostValue, which reverses
				    // them and runs the converter named by HostToDeviceConverter.
				    mbItemValue.Value = GetHostValue(finalData, stringBinCmdDefinition.HostToDeviceConverter);

					inputDataIndex += nextByteItemDefinition.Length;
                    inputItemValueResultIndex++;
				}
				
				// A continuous composite is sent in one request; otherwise there is one request
				// per register, and the results of the last one are kept.
				if(stringBinCmdDefinition.IsContinuous)
				{
					//Write In a Single Write
					ModbusOverFFItemValueCollection mbItemValueCollection=new ModbusOverFFItemValueCollection();
					ModbusOverFFItemResultCollection mbItemresultCollection=null;					
					
					foreach(ModbusOverFFItemValue mbvalue in mbItemValues)
					{
						mbItemValueCollection.Add(mbvalue);
					}
					
					status=_FFDataSource.Write(context,mbItemValueCollection,out mbItemresultCollection,out diagInfoCollection);
                    itemResult.StatusCode = status.Code;
					diagnosticInfo = diagInfoCollection[0];
				}
				else
				{
					foreach(ModbusOverFFItemValue mbvalue in mbItemValues)
					{						
						status=_FFDataSource.Write(context,mbvalue,out writeResult,out diagnosticInfo);						
						itemResult.StatusCode = writeResult.StatusCode;
					}
				}
				if(!StatusCode.IsGood(status))
				{
					Log.Error(string.Format("CompositeStringWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
				}
            }
            catch (ConfigurationException e)
            {
                // Only configuration errors are caught; the item result and diagnostics take the
                // exception's status and details.
                Log.ErrorException("Configuration Exception in Write:CompositeStringWriteCommand", e);
                itemResult.StatusCode = e.StatusCode;
                diagnosticInfo = e.DiagnosticInfo;
            }
            
            return status;
        }

        /// <summary>
        /// Resolves the converter by name, feeds it the bytes reversed, and returns the converter
        /// result's Value. With null data, no conversion runs and the new result's Value is
        /// returned as is.
        /// </summary>
        protected override object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            ModbusOverFFItemValueResult converterResult=new ModbusOverFFItemValueResult();
            var convertor = _FFDataSource.GetDeviceToHostConvertor(deviceToHostConverter);
		    if (data != null)
		    {
		        using (var stream = new MemoryStream(data.Reverse().ToArray()))
		        {
		            convertor.Convert(stream, ref converterResult);
		        }
		    }
            return converterResult.Value;
        }

        /// <summary>
        /// Calls this class's single-item Write for each item and collects its result and
        /// diagnostics. The returned status is the last item's, or Bad when the collection is
        /// empty.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemValueCollection, out ItemResultCollection itemResultCollection, out DiagnosticInfoCollection diagnosticCollection)
        {
            StatusCode status = StatusCode.Bad;
            itemResultCollection = new ItemResultCollection();
            diagnosticCollection = new DiagnosticInfoCollection();
            
            foreach (ItemValue itemValue in itemValueCollection)
            {
                ItemResult itemResult = new ItemResult(new ItemIdentifier(itemValue.Name), StatusCode.BadCommFailure.Code);
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo(StatusCode.BadCommFailure); 

                status = Write(context, itemValue, out itemResult, out diagnosticInfo);

                itemResultCollection.Add(itemResult);
                diagnosticCollection.Add(diagnosticInfo);

            }

            return status;
			
        }
    }
}
