/*
 * Turns a composite integer data item into reads and writes of the Modbus-over-FF registers that
 * its bit items point at. For a read, GetReadCommandParameters lists each register in the
 * inherited _ModbusOverFFReadItemCollection. Read then takes the register results found in the
 * inherited _ItemResultCollection and, through GetItemValueResult, cuts each bit item's field out
 * of its register, packs the fields into one byte array and converts it with GetHostValue. A write
 * is read-modify-write: the current register values are read, the requested integer's bits are
 * spread over the bit items' fields, and the registers are written either in one request or one at
 * a time. The protected virtual steps are the points a subclass overrides to handle other field
 * layouts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;
using Item = SOLRELIO.Data.Item;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Composite Read Command
    /// </summary>
    public class CompositeIntegerReadCommand : ModbusOverFFReadCommand
	{
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataSource">Data source</param>
        public CompositeIntegerReadCommand(IFFDataSource dataSource)
                        : base(dataSource)
		{
		}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataSource">Data source</param>
        public CompositeIntegerReadCommand(IDataSource dataSource, ModbusOverFFCommandDefinition commandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, ffDeviceConfiguration, channel)
		{
		}

        /// <summary>
        /// Get Modbus Item Collection for Reading
        /// </summary>
        /// <param name="itemsToRead">Items to Read</param>
        /// <returns>ModbusItemCollection</returns>
        public override ModbusOverFFItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            //clear the collection
            _ModbusOverFFReadItemCollection.Clear();
            // Each requested item expands into the registers named by its bit-item children. The
            // collection is cleared first so that registers from an earlier call do not carry
            // over.
            foreach (Data.Item nextItem in itemsToRead)
            {
                ModbusOverFFCommandDefinition modbusCmdDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(nextItem.Name);
                if (modbusCmdDefinition == null)
                {
                    Log.Debug(string.Format("CompositeIntegerReadCommand::GetModbusItemCollection. ModbusCommandDefinition is not found for {0} ", nextItem.Name));
                    continue;
                }
                foreach (ElementDefinition nextBitItemDefinition in modbusCmdDefinition.GetChildren())
                {
                    // Children of other element types are skipped, so only bit items contribute
                    // registers.
                    if (nextBitItemDefinition is BitItemDefinition)
                    {
                        try
                        {
                            // The bit item's Register is itself the name of a data item
                            // definition, and that definition gives the register to read.
                            ModbusOverFFCommandDefinition modbusBinCmdDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(((BitItemDefinition)nextBitItemDefinition).Register);
                            if (modbusBinCmdDefinition != null)
                            {
                                ModbusOverFFItem mbItem = new ModbusOverFFItem(modbusBinCmdDefinition);

                                // This is a reference comparison of Tag (it has no == operator), so
                                // a duplicate is dropped only when its Tag is the same instance.
                                if (_ModbusOverFFReadItemCollection.Find(p => p.Tag == mbItem.Tag) == null)
                                {
                                    _ModbusOverFFReadItemCollection.Add(mbItem);
                                }
                            }
                            else
                            {
                                Log.Debug(string.Format("CompositeIntegerReadCommand::GetReadParameters. ModbusCommandDefinition is not found for {0} ", nextBitItemDefinition.Name));
                            }
                        }
                        catch (ConfigurationException ex)
                        {
                            // A configuration error on one bit item is logged, and the loop goes
                            // on with the remaining children and items.
                            Log.ErrorException("Problem to Read Command Parameters :", ex);
                        }

                    }
                }

            }
            // The returned collection is the inherited field itself, so a later call to this
            // method clears and refills what callers hold.
            return _ModbusOverFFReadItemCollection;
        }

        /// <summary>
        /// Read DataItem that maps to a Composite Device Command
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="itemsToRead">Item To Read</param>       
        /// <param name="values">values</param>
        /// <param name="diagnosticInfoCollection">diagnosticInfoCollection</param>
        /// <returns></returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Status stays Good unless some item's result is an error; in that case it holds the
            // error code of the last such item.
            StatusCode status = StatusCode.Good;

            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (Item itemDef in itemsToRead)
            {
                ItemValueResult itemvalue = null;
                // Diagnostics start as Bad and take the item's own status only once a result has
                // been computed.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };
                try
                {
                    CompositeIntegerCommandDefinition compositeCommandDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(itemDef.Name) as CompositeIntegerCommandDefinition;

                    // Decoding works from register results already held in _ItemResultCollection;
                    // nothing is read from the device here.
                    itemvalue = GetItemValueResult(compositeCommandDefinition);

                    diagnosticInfo.StatusCode = itemvalue.StatusCode;
                    if (StatusCode.IsError(itemvalue.StatusCode))
                    {
                        status = itemvalue.StatusCode;
                    }
                }
                catch (ConfigurationException e)
                {
                    // The exception supplies the diagnostics, and a Bad result carrying the item's
                    // name stands in for the value.
                    diagnosticInfo = e.DiagnosticInfo;
                    itemvalue = new ItemValueResult
                                    {
                                        StatusCode = StatusCode.Bad,
                                        Name = itemDef.Name
                                    };
                    Log.ErrorException("Error :", e);
                }
                finally
                {
                    // Adding in finally keeps one entry per requested item in both values and
                    // diagnosticInfoCollection, in request order.
                    values.Add(itemvalue);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }


            }
            return status;
        }

        /// <summary>
        /// Write DataItem that Maps to a Composite Device Command
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">Item To Write</param>
        /// <param name="itemResult">Result</param> 
        /// <param name="diagnosticInfo">Diagnostic Info</param>
        /// <returns>Status Code</returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            // Status stays Bad until the register read runs, and the initial itemResult and
            // diagnostics mark a communication failure.
            StatusCode status = StatusCode.Bad;
            itemResult = new ItemResult(new ItemIdentifier(itemToWrite.Name), StatusCode.BadCommFailure.Code);
            diagnosticInfo = new DiagnosticInfo(StatusCode.BadCommFailure);
            ModbusOverFFItemResult writeResult = null;
            try
            {

                // This replaces itemResult and diagnosticInfo with the ones
                // GetModbusItemCollection builds, which start Good and carry the client and server
                // handles.
                ModbusOverFFItemCollection mbItemCollection = GetModbusItemCollection(itemToWrite, out itemResult, out diagnosticInfo);

                DiagnosticInfoCollection diagInfoCollection = null;
                ModbusOverFFItemValueResultCollection readResultCollection = null;

                //Read Current values of Register belonging to Composite Data Item
                status = _FFDataSource.Read(context, mbItemCollection, out readResultCollection, out diagInfoCollection);

                // The current register contents are needed so that bits outside the composite's
                // fields are written back unchanged; if the read is not good, nothing is written.
                if (!StatusCode.IsGood(status))
                {
                    Log.Error(string.Format("CompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.",itemToWrite.Name));
                    return status;
                }

                // The value becomes 32 bits from BitConverter's bytes. BitArray puts the lowest
                // bit of the first byte at index 0, so on a little-endian machine numIndex 0 is
                // the value's lowest bit. Bits are consumed in BitItemDefinitions order.
                BitArray numBitArray = new BitArray(BitConverter.GetBytes(Convert.ToInt32(itemToWrite.Value)));
                int numIndex = 0;
				List<ModbusOverFFItemValue> mbItemValues=new List<ModbusOverFFItemValue>();
				CompositeIntegerCommandDefinition modbusBinCmdDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(itemToWrite.Name) as CompositeIntegerCommandDefinition;
				
				if(modbusBinCmdDefinition==null)
				{
				    Log.Error(string.Format("CompositeIntegerWriteCommand::Write: ModbusCompositeIntegerCommandDefinition is not defined for {0}.",itemToWrite.Name));
                    status = StatusCode.Bad;
					return status;
				}
				
				// The bit item list is built on demand, only when it has not been built yet.
				if (modbusBinCmdDefinition.BitItemDefinitions == null)
				{
				    modbusBinCmdDefinition.UpdateCompositeItemDefinitions();
				}
				foreach (BitItemDefinition bitItemDefinition in modbusBinCmdDefinition.BitItemDefinitions)
				{					
					ModbusOverFFCommandDefinition modbusCmdDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(bitItemDefinition.Register);
					
					// Several bit items can share one register. The first one creates its value,
					// and later ones keep editing that same value.
					ModbusOverFFItemValue mbItemValue = mbItemValues.Where(I => I.Tag.Name == bitItemDefinition.Register).FirstOrDefault();
					
					//If Register Is Not Present in collection Then Create
					//Bit Item Value to contain connection Values of Register
					
					if(mbItemValue==null)
					{
					   
                        // Create a new mbItemValue 
						mbItemValue =new ModbusOverFFItemValue(modbusCmdDefinition);
						mbItemValues.Add(mbItemValue);

						// Get read result for modbus command definition
						ModbusOverFFItemValueResult readResult = readResultCollection.Where(RC => RC.Tag.Name == bitItemDefinition.Register).FirstOrDefault();

						// Convert as bytes
						byte[] bytVal = null;
						// A byte array is used as read. Any other value is taken as an unsigned
						// 16-bit number and turned into its BitConverter bytes, which
						// ConvertToInteger then folds with the first byte as most significant.
						if (readResult.Value is byte[]) {
							bytVal = readResult.Value as byte[];
						} else { 
							bytVal = BitConverter.GetBytes(Convert.ToUInt16(readResult.Value));
						}
						
						// Convert to int and setup as the mbvalue
						mbItemValue.Value=this.ConvertToInteger(bytVal);
					}
					
					// Each bit of the field, from Index up to Index + Size - 1, is set or cleared
					// from the next input bit. Example: with Index 4, Size 3 and next input bits
					// 1, 0, 1, bit 4 is set, bit 5 cleared and bit 6 set, and the other register
					// bits stay as read.
					for (int bitIndex = bitItemDefinition.Index; (bitIndex - bitItemDefinition.Index) < bitItemDefinition.Size ; bitIndex++)
					{
						int bitMask = 1 << bitIndex;
                        int registerValue = Convert.ToInt32(mbItemValue.Value);
						mbItemValue.Value = Convert.ToBoolean(numBitArray.Get(numIndex))?(registerValue|bitMask):(registerValue&~bitMask);
						numIndex++;
					}
				}

				// A continuous composite sends all touched registers in one request. itemResult
				// takes the overall status, and diagnosticInfo takes the first diagnostic
				// returned.
				if(modbusBinCmdDefinition.IsContinuous)
				{
					//Write In a Single Write
					ModbusOverFFItemValueCollection mbItemValueCollection=new ModbusOverFFItemValueCollection();
					ModbusOverFFItemResultCollection mbItemresultCollection=null;					
					
					foreach(ModbusOverFFItemValue mbvalue in mbItemValues)
					{
						mbItemValueCollection.Add(mbvalue);
					}
					
					//Write
					status=_FFDataSource.Write(context,mbItemValueCollection,out mbItemresultCollection,out diagInfoCollection);
                    itemResult.StatusCode = status.Code;
					diagnosticInfo = diagInfoCollection[0];
				}
				else
				{
					//Write in Seperate Transactions
					foreach(ModbusOverFFItemValue mbvalue in mbItemValues)
					{
						// Registers are written one at a time. Status, itemResult and
						// diagnosticInfo are overwritten on each pass, so in the end they describe
						// the last register written.
						status=_FFDataSource.Write(context,mbvalue,out writeResult,out diagnosticInfo);
                        itemResult.StatusCode = writeResult.StatusCode;
					}
				}

				if(!StatusCode.IsGood(status))
				{
                    Log.Error(string.Format("CompositeIntegerWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
				}
				

            }
            catch (ConfigurationException e)
            {
                // Only configuration errors are caught; the item result and diagnostics take the
                // exception's status and details.
                Log.ErrorException("Exception Captured:", e);
                itemResult.StatusCode = e.StatusCode;
                diagnosticInfo = e.DiagnosticInfo;
            }
            return status;
        }
        /// <summary>
        /// Writes ItemValue Collection Command Wrapped in Read-Modify-Write operation
        /// This Implementation does Single Write operation 
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="itemValueCollection">item value collection</param>
        /// <param name="itemResultCollection"></param>
        /// <param name="diagnosticCollection"></param>
        /// <returns>Result of the operation</returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemValueCollection, out ItemResultCollection itemResultCollection, out DiagnosticInfoCollection diagnosticCollection)
        {
            // Each item goes through the single-item Write, which is its own read-modify-write.
            // Results and diagnostics are collected per item. The returned status is the last
            // item's, or Bad for an empty collection.
            StatusCode status = StatusCode.Bad;
            itemResultCollection = new ItemResultCollection();
            diagnosticCollection = new DiagnosticInfoCollection();
            ItemValueResultCollection readResultCollection = new ItemValueResultCollection();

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
        /// <summary>
        /// Get Modbus Item Collection for the Composite Item
        /// </summary>
        /// <param name="itemToRead">Item To Read</param>
        /// <param name="itemResult">Result</param>
        /// <param name="diagnosticInfo">Diagnostic Info</param>
        /// <returns></returns>
        public ModbusOverFFItemCollection GetModbusItemCollection(ItemValue itemToRead, out ItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            // Unlike GetReadCommandParameters, each call builds a fresh collection and casts every
            // child to BitItemDefinition, and the inherited read collection is left untouched.
            diagnosticInfo = new DiagnosticInfo();
            ModbusOverFFItemCollection mbItemCollection = new ModbusOverFFItemCollection();
            ModbusOverFFCommandDefinition modbusCmdDefinition=_FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(itemToRead.Name);
            itemResult = new ItemResult(new ItemIdentifier(itemToRead.Name), StatusCode.Good.Code) { ClientHandle = itemToRead.ClientHandle, ServerHandle = itemToRead.ServerHandle };

            foreach (BitItemDefinition nextBitItemDefinition in modbusCmdDefinition.GetChildren())
            {
                try
                {
                    ModbusOverFFCommandDefinition modbusBinCmdDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(nextBitItemDefinition.Register);
                    if (modbusBinCmdDefinition != null)
                    {
                        ModbusOverFFItem mbItem = new ModbusOverFFItem(modbusBinCmdDefinition);

                        // Uses the same Tag reference comparison as GetReadCommandParameters to
                        // drop duplicates.
                        if (mbItemCollection.Find(p => p.Tag == mbItem.Tag) == null)
                        {
                            mbItemCollection.Add(mbItem);
                        }
                    }
                    else
                    {
                        Log.Debug(string.Format("CompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ", nextBitItemDefinition.Register));    
                    }
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException("Configuration Exception in Write:CompositeIntegerWriteCommand", ex);
                    // A configuration error is recorded on the item result and diagnostics and the
                    // loop continues, so the returned collection may lack that register.
                    itemResult.StatusCode = ex.StatusCode;
                    diagnosticInfo = ex.DiagnosticInfo;
                    
                } 
            }
            return mbItemCollection;
        }
        
        /// <summary>
        /// Folds bytes with the first byte as most significant: {0x12, 0x34} gives 0x1234. With
        /// more than four bytes, the earliest bytes are shifted out of the int; an empty array
        /// gives 0.
        /// </summary>
        private int ConvertToInteger(byte[] data)
        {
            int ret=0;
			for(int i=0; i<data.Count(); i++)
			{
				ret <<=8;
				ret |=data[i];
			}
			
			return ret;
        }
        /// <summary>
        /// Decodes one composite from the register results in _ItemResultCollection. The bit item
        /// list is rebuilt on every call. Each bit item whose register is present gets its field
        /// extracted, and a register missing from the collection is skipped.
        /// </summary>
        protected virtual ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult retResult = null;
			compositeIntDataItemDef.UpdateCompositeItemDefinitions();
			foreach (BitItemDefinition nextBitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
			{
				int idx = _ItemResultCollection.IndexOf(nextBitItemDefinition.Register);
				if(idx >= 0)
				{
					ItemValueResult nextItemVal = _ItemResultCollection.ElementAt(idx);

					// A null or non-good register result ends the decode at once; earlier bit
					// items may already hold fresh Data.
					if (nextItemVal == null || !StatusCode.IsGood(nextItemVal.StatusCode))
					{
                        Log.Error(string.Format("CompositeIntegerReadCommand::GetItemValueResult: Failed to read Register {0} for  {1}", nextBitItemDefinition.Register, compositeIntDataItemDef.Name));
                        // The failed register's status is passed on, or Bad when its result is
                        // null.
                        retResult = new ItemValueResult(compositeIntDataItemDef.Name) { StatusCode = nextItemVal != null ? nextItemVal.StatusCode : StatusCode.Bad };
                        return retResult;
					}
					SetCompositeChildItemData(nextBitItemDefinition, nextItemVal);
				}
			}

			retResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);
			
			// A positive MaskValue keeps only its bits: a value of 0x1F5 with mask 0xFF becomes
			// 0xF5. A zero or negative mask leaves the value alone.
			if(compositeIntDataItemDef.MaskValue>0 && retResult.Value!=null)
			{
				int intItemvalue=Convert.ToInt32(retResult.Value);
				retResult.Value=intItemvalue & compositeIntDataItemDef.MaskValue;
			}


            return retResult;
        }

        /// <summary>
        /// A byte array is reversed before conversion, so its last byte supplies bits 0 to 7:
        /// {0x12, 0x34} puts the low bit of 0x34 at index 0. Any other value becomes the 16 bits of
        /// an unsigned short.
        /// </summary>
        protected virtual BitArray GetModbusItemValueAsBitArray(ItemValueResult itemValueResult)
        {
            BitArray bitArray;

            if (itemValueResult.Value is byte[])
            {
                bitArray = new BitArray((itemValueResult.Value as byte[]).Reverse().ToArray());
            }
            else
            {
				bitArray = new BitArray(BitConverter.GetBytes(Convert.ToUInt16(itemValueResult.Value)));
            }            
            return bitArray;
        }

        /// <summary>
        /// Rounds a bit count up to whole bytes: 10 bits need 2, 16 bits need 2, and 0 bits need 0.
        /// </summary>
        protected int GetBytesCount(int bitCount)
        {
            int n = bitCount/8;
            if (bitCount%8 != 0)
                n++;
            return n;
        }

        /// <summary>
        /// Copies the Size bits starting at Index into a new BitArray indexed from 0 and stores it
        /// as the bit item's Data. With Index 4 and Size 3, register bits 4, 5 and 6 become bits 0,
        /// 1 and 2.
        /// </summary>
        protected virtual void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, ItemValueResult itemValueResult)
        {            
            BitArray bitArray = GetModbusItemValueAsBitArray(itemValueResult);

			// A null bit array leaves Data null, which GetCompositeDataItemValueResult reports as
			// Bad.
			if (bitArray == null)
			{
				bitItemDefinition.Data = null;
				return;
			}
			
			BitArray numFinal = new BitArray(bitItemDefinition.Size);
			
			for (int bitIndex = bitItemDefinition.Index; (bitIndex - bitItemDefinition.Index) < bitItemDefinition.Size; bitIndex++)
			{
				numFinal.Set(bitIndex - bitItemDefinition.Index, bitArray.Get(bitIndex));
			}

			bitItemDefinition.Data = numFinal;
        }

        protected virtual ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
			ItemValueResult finalRes = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good
            };
			
			// Fields are laid end to end in BitItemDefinitions order, with the first at the lowest
			// bits. Example: two 4-bit fields, 0xA then 0x5, pack into the single byte 0x5A.
			int nBits = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
			
			byte[] conbined = new byte[GetBytesCount(nBits)];
			int numIndex = 0;
		    
			bool[] bitarray = new bool[nBits];
            foreach (BitItemDefinition nextBitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
            {
                BitArray bitArray = nextBitItemDefinition.Data as BitArray;

                if (bitArray != null)
                {
                    bitArray.CopyTo(bitarray, numIndex);
                    numIndex += nextBitItemDefinition.Size;
                }
                else
                {
                    // One field without BitArray data makes the whole composite Bad, and it is
                    // returned without a Value.
                    finalRes.StatusCode = StatusCode.Bad;
                    return finalRes;
                }

            }

			BitArray remapping=new BitArray(bitarray);
			
			// BitArray.CopyTo puts bit 0 into the low bit of byte 0, so the bytes come out least
			// significant first. Reversing makes them most significant first: for 12 bits, [low 8
			// bits, high 4 bits] becomes [high, low].
			remapping.CopyTo(conbined,0);

			if(conbined.Length >1)
				conbined=conbined.Reverse().ToArray();
			
			// DeviceToHostConverter names the converter that turns the packed bytes into the host
			// value.
			finalRes.Value =  GetHostValue(conbined, compositeIntDataItemDef.DeviceToHostConverter);

			return finalRes;
        }
	}
}
