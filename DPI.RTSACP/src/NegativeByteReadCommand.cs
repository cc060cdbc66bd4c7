/*
 * Reads composite items whose value is assembled from bit fields of other configured items.
 * GetReadCommandParameters expands each requested item into the child items that must be fetched.
 * Read expects those children's results in _RTSACPItemResultCollection and calls
 * GetItemValueResult for each item. SetCompositeChildItemData then cuts each child's field out of
 * its raw bytes and stores it on the child definition's Data. GetCompositeDataItemValueResult
 * joins these fields and converts them with the item's device-to-host converter, so child Data is
 * state shared between these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;

namespace SOLRELIO.RTSACP
{
	public class NegativeByteReadCommand : ReadCommand
	{
		public NegativeByteReadCommand(IRTSACPDataSource dataSource) : base(dataSource)
		{
		}

		public override RTSACPItemCollection GetReadCommandParameters(SOLRELIO.Data.ItemCollection itemsToRead)
		{
			// The parameter list is a shared field, cleared so each call starts fresh; every call
			// returns the same list instance.
			_ReadCommandParameters.Clear();

			foreach (var item in itemsToRead)
			{
				var commandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name);

				if (commandDefinition == null)
				{
					Log.Debug(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, string.Format("NegativeByteReadCommand::GetRTSACPItemCollection. RTSACPCommandDefinition is not found for {0} ", item.Name));
					continue;
				}

				SOLRELIO.RTSACP.RTSACPCommandDefinition commandChildDefinition;

				foreach (SOLRELIO.Common.BitItemDefinition bitItemDefintion in commandDefinition.GetChildren())
				{
					
					try
					{
						// Children are looked up by their Number as text, the same key
						// GetItemValueResult later uses to find their read results.
						commandChildDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(bitItemDefintion.Number.ToString());

						if (commandChildDefinition != null)
						{
							var rtsacpItem = new RTSACPItem(commandChildDefinition);

							// Tags are compared by reference, so a child already queued through
							// another composite item is not added twice. Equal but distinct Tag
							// objects are still both added.
							if (_ReadCommandParameters.Find(p => (object)p.Tag == (object)rtsacpItem.Tag) == null)
								_ReadCommandParameters.Add(rtsacpItem);
						}
						else
							Log.Debug(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, string.Format("NegativeByteReadCommand::GetReadParameters. RTSACPCommandDefinition is not found for {0} ", bitItemDefintion.Name));

					}
					catch (SOLRELIO.Definitions.ConfigurationException ex)
					{
						// A configuration error on one child is logged, and the loop moves on to
						// the next child.
						Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Problem to Read Command Parameters :", ex);
					}
				}
			}

			return _ReadCommandParameters;
		}

		public override SOLRELIO.Common.StatusCode Read(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResultCollection values, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfoCollection)
		{
			// Overall status stays Good unless an item's result carries an error status; the last
			// such error wins.
			SOLRELIO.Common.StatusCode readStatus = SOLRELIO.Common.StatusCode.Good;

			values = new SOLRELIO.Data.ItemValueResultCollection();
			diagnosticInfoCollection = new SOLRELIO.Common.DiagnosticInfoCollection();

			foreach (var item in itemsToRead)
			{
				SOLRELIO.Data.ItemValueResult itemValue = null;
				SOLRELIO.Common.DiagnosticInfo diagnosticInfo = new SOLRELIO.Common.DiagnosticInfo() { StatusCode = SOLRELIO.Common.StatusCode.Bad };

				try
				{
					var negativeIntDataItemDef = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name) as CompositeIntegerCommandDefinition;

					itemValue = GetItemValueResult(negativeIntDataItemDef);
					if (itemValue == null)
						itemValue = new SOLRELIO.Data.ItemValueResult() { StatusCode = (SOLRELIO.Common.StatusCode)SOLRELIO.Common.StatusCode.Bad.Code, Name = item.Name };
					diagnosticInfo.StatusCode = itemValue.StatusCode;

					if (SOLRELIO.Common.StatusCode.IsError(itemValue.StatusCode))
						readStatus = itemValue.StatusCode;
				}
				catch (SOLRELIO.Definitions.ConfigurationException ex)
				{
					diagnosticInfo = ex.DiagnosticInfo;

					itemValue = new SOLRELIO.Data.ItemValueResult() { StatusCode = (SOLRELIO.Common.StatusCode)SOLRELIO.Common.StatusCode.Bad.Code, Name = item.Name };

					Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Error :", ex);
				}
				finally
				{
					// Adding in finally keeps values and diagnostics parallel, with one entry each
					// per processed item.
					values.Add(itemValue);
					diagnosticInfoCollection.Add(diagnosticInfo);
				}
			}

			return readStatus;
		}

		protected virtual SOLRELIO.Data.ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
		{
			SOLRELIO.Data.ItemValueResult result = null;


			if (compositeIntDataItemDef == null)
				return null;

			// For every child with a matching read result, its Data is refreshed from that result.
			// Children without a result are not updated here.
			compositeIntDataItemDef.UpdateCompositeItemDefinitions();

			try
			{
				foreach (var bitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
				{
					int index = _RTSACPItemResultCollection.IndexOf(bitItemDefinition.Number.ToString());

					if (index >= 0)
					{
						//using ElementAt because it can be a problem if the collection used in ElementAt is modified inside the loop 
						RTSACPItemValueResult rtsacpItemValueResult = _RTSACPItemResultCollection.ElementAt(index);

						if (rtsacpItemValueResult == null || !SOLRELIO.Common.StatusCode.IsGood(rtsacpItemValueResult.StatusCode))
						{
							Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, string.Format("NegativeByteReadCommand::GetItemValueResult: Failed to read object {0} for  {1}", bitItemDefinition.Number.ToString(), compositeIntDataItemDef.Name));

							// The first child with a non-Good result ends the loop, and its status
							// becomes the composite's status.
							result = new SOLRELIO.Data.ItemValueResult(compositeIntDataItemDef.Name) { StatusCode = rtsacpItemValueResult.StatusCode };
							break;
						}
						else
							SetCompositeChildItemData(bitItemDefinition, rtsacpItemValueResult);
					}
				}

				//if result is null then here we know that all child items are read correctly
				if (result == null)
				{
					// Reached only when no child failed.
					result = GetCompositeDataItemValueResult(compositeIntDataItemDef);

					// mask the value according to the MaskValue configuration attribute
					if (compositeIntDataItemDef.MaskValue > 0 && result.Value != null)
					{
						int intval = Convert.ToInt32(result.Value);
						// The value is ANDed with the mask; 0x1234 with mask 0xFF gives 0x34.
						result.Value = intval & compositeIntDataItemDef.MaskValue;
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged and whatever result was built so far is returned, null
				// if none.
				Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
			}

			

			return result;
		}

		protected virtual BitArray GetRTSACPItemValueAsBitArray(SOLRELIO.Common.BitItemDefinition bitItemDefinition, RTSACPItemValueResult itemValueResult)
		{
			var value = itemValueResult.Value == null ? null : itemValueResult.Value as byte[];

			if (value == null)
				return null;

		
			// Non-Bool tags take Length bytes starting at Index from the raw value.
			if (itemValueResult.Tag.DataType != "Bool")
			{
				var reqarray = new byte[bitItemDefinition.Length];
				for (int i = 0; i < bitItemDefinition.Length; i++)
				{
					reqarray[i] = value[bitItemDefinition.Index + i];
				}

				
				// For two-byte fields the byte order is swapped before building bits. Raw
				// {0x12,0x34} gives bits over {0x34,0x12}, so bit 0 is the low bit of 0x34.
				return value == null ? null : bitItemDefinition.Length == 2 ? new BitArray(reqarray.Reverse().ToArray()) : new BitArray(reqarray);
			}
			else
			{
				// Bool tags yield a single bit, set when the first raw byte is non-zero.
				var bitarray = new BitArray(1);
				bitarray.Set(0, Convert.ToBoolean(value[0]));

				return bitarray;
			}
		}


		protected int GetBytesCount(int bitCount)
		{
			// Rounds up to whole bytes: 12 bits give 1 byte plus a remainder of 4, so 2; 0 bits
			// give 0.
			int intCount = (int)bitCount / 8;

			if (bitCount % 8 != 0)
				intCount++;

			return intCount;
		}

		protected virtual void SetCompositeChildItemData(SOLRELIO.Common.BitItemDefinition bitItemDefinition, RTSACPItemValueResult itemValueResult)
		{
			var bitArray = GetRTSACPItemValueAsBitArray(bitItemDefinition, itemValueResult);

			if (bitArray == null)
			{
				// Null Data later makes GetCompositeDataItemValueResult return Bad.
				bitItemDefinition.Data = null;
			}
			else
			{
				var bitArrayItem = new BitArray(bitItemDefinition.Size);

				// Copies Size bits starting at BitPosition to offset 0; BitPosition 4 and Size 3
				// move bits 4,5,6 into 0,1,2.
				for (int index = bitItemDefinition.BitPosition; index - bitItemDefinition.BitPosition < bitItemDefinition.Size; index++)
				{
					bitArrayItem.Set(index - bitItemDefinition.BitPosition, bitArray.Get(index));
				}
				bitItemDefinition.Data = bitArrayItem;

				
			}
		}

		protected virtual SOLRELIO.Data.ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
		{
			SOLRELIO.Data.ItemValueResult result = new SOLRELIO.Data.ItemValueResult()
			{
				Timestamp = DateTime.Now,
				TimestampSpecified = true,
				QualitySpecified = false,
				Name = compositeIntDataItemDef.Name,
				StatusCode = (SOLRELIO.Common.StatusCode)SOLRELIO.Common.StatusCode.Good.Code
			};

			int totalCount = (int)compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
			int totalCountInBytes = GetBytesCount(totalCount);

			byte[] result_bytes = new byte[totalCountInBytes];

			int startpos = 0;
			// Child fields are concatenated in definition order, each advancing the write position
			// by its Size.
			bool[] aggregatedBits = new bool[totalCount];

			try
			{
				foreach (var bitItemDef in compositeIntDataItemDef.BitItemDefinitions)
				{
					var bitItemValue = (bitItemDef.Data as BitArray);

					if (bitItemValue != null)
					{
						bitItemValue.CopyTo(aggregatedBits, startpos);
						startpos += bitItemDef.Size;
					}
					else
					{
						result.StatusCode = (SOLRELIO.Common.StatusCode)SOLRELIO.Common.StatusCode.Bad.Code;
						return result;
					}
				}

				var resultBitArray = new BitArray(aggregatedBits);

				resultBitArray.CopyTo(result_bytes, 0);

				if (result_bytes.Length == 2)
					result_bytes = result_bytes.Reverse().ToArray();

				result.Value = GetHostValue(result_bytes, compositeIntDataItemDef.DeviceToHostConverter);
			}
			catch (Exception ex)
			{
				// On an exception the result is returned as built so far, after logging.
				Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
			}

			return result;
		}
	}
}
