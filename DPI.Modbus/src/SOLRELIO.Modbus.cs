/*
 * Turns generic item writes into Modbus writes and defines the contracts that the Modbus layer is
 * built on. ModbusDeviceQuery builds a channel key from the PORT and ADDRESS properties.
 * WriteCommand looks up each item's ModbusCommandDefinition in its data source's configuration,
 * wraps the value in a ModbusItemValue and passes it back to the same data source to write. The
 * batch write calls the single-item write once per item. The enums and interfaces cover
 * frame-processing states, converters between device bytes and item values, frame builders and
 * parsers, and the read and write contracts that commands and data sources share.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;
using System;
namespace SOLRELIO.Modbus
{
	public class ModbusDeviceQuery : ChannelIdentity
	{
		/// <summary>
		/// The key joins "MODBUS", the port and the address with Constants.PERIOD. For example,
		/// PORT "COM1" with ADDRESS "5" gives "MODBUS", "COM1" and "5" joined that way. With no
		/// ADDRESS the address part is empty, so the key ends in the separator.
		/// </summary>
		public ModbusDeviceQuery(NamedProperties properties)
		{
			string PortName = properties["PORT"];
			string Protocol = "MODBUS";
			object addressObj = String.Empty;
			if (properties.ContainsKey("ADDRESS"))
				addressObj = Convert.ToString(properties["ADDRESS"]);
			string address = addressObj.ToString();
			_UniqueKey = Protocol + Constants.PERIOD + PortName + Constants.PERIOD + address;
			// The hash is taken once here, so later GetHashCode calls return this stored value
			// rather than hashing the key again.
			_HashKey = base.UniqueKey.GetHashCode();
		}
		/// <summary>
		/// The hash comes from the key string, so two queries built from the same port and address
		/// hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return _HashKey;
		}
		public override string ToString()
		{
			return base.UniqueKey;
		}
	}
}
namespace SOLRELIO.Modbus
{
	using SOLRELIO.Common;
	using SOLRELIO.Configuration;
	using SOLRELIO.Core;
	using SOLRELIO.Data;
	using SOLRELIO.Definitions;
		using System.Reflection;
	using System.Threading;
	public class WriteCommand : Command, IWriteCommand
	{
		/// <summary>
		/// This is used for both the definition lookup and the write itself, and Dispose releases
		/// it.
		/// </summary>
		protected IModbusDataSource _DataSource;
		public WriteCommand(IModbusDataSource dataSource)
		{
			_DataSource = dataSource;
		}
		public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
		{
			// The returned status starts as Bad and stays Bad when no definition is found or a
			// ConfigurationException is thrown before the data source write. The item result
			// starts as Bad_WriteNotSupported.
			StatusCode writeStatus = StatusCode.Bad;
			result = new ItemResult(new ItemIdentifier(itemToWrite.Name));
			result.StatusCode = StatusCode.Bad_WriteNotSupported;
			diagnosticInfo = null;
			try
			{
				// A missing definition is logged here and the write returns the bad status
				// without reaching ModbusItemValue.
				ModbusCommandDefinition definition = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name);
				if (definition == null)
				{
					Log.Error(Thread.CurrentThread.ManagedThreadId,
								  Assembly.GetExecutingAssembly().GetName().Name + Constants.PERIOD +
								  MethodBase.GetCurrentMethod().DeclaringType.Name + Constants.PERIOD +
								  MethodBase.GetCurrentMethod().Name, string.Format("WriteCommand::Write: ModbusCommandDefinition is not found for {0}", itemToWrite.Name));
					return writeStatus;
				}
				// Only the value is copied from the incoming item. Register details come from the
				// definition passed to the constructor.
				ModbusItemValue modbusItemToWrite = new ModbusItemValue(definition) { Value = itemToWrite.Value };
				ModbusItemResult modbusWriteResult = null;
				writeStatus = _DataSource.Write(context, modbusItemToWrite, out modbusWriteResult, out diagnosticInfo);
				// When the data source hands back no result, the item result keeps
				// Bad_WriteNotSupported even if writeStatus is good.
				if (modbusWriteResult != null)
				{
					result.StatusCode = modbusWriteResult.StatusCode;
				}
				// A failure here is logged only, and the data source's status is returned
				// unchanged.
				if (!StatusCode.IsGood(writeStatus))
				{
					Log.Error(Thread.CurrentThread.ManagedThreadId,
					             Assembly.GetExecutingAssembly().GetName().Name + Constants.PERIOD +
					             MethodBase.GetCurrentMethod().DeclaringType.Name + Constants.PERIOD +
					             MethodBase.GetCurrentMethod().Name,
					             string.Format("WriteCommand::Write: Write item {0} is failed ", definition.Name));
				}
			}
			catch (ConfigurationException ex)
			{
				// The item result and diagnostics are taken from the exception. Exceptions of any
				// other type are not caught and reach the caller.
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
				                  Assembly.GetExecutingAssembly().GetName().Name + Constants.PERIOD +
				                  MethodBase.GetCurrentMethod().DeclaringType.Name + Constants.PERIOD +
				                  MethodBase.GetCurrentMethod().Name, "Configuration Exception in Write:WriteCommand", ex);
				result.StatusCode = ex.StatusCode;
				diagnosticInfo = ex.DiagnosticInfo;
			}
			return writeStatus;
		}
		/// <summary>
		/// Writes the items one by one through the single-item Write; the overall status is that of
		/// the first item that fails, else Good.
		/// </summary>
		public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
		{
			StatusCode overallStatus = StatusCode.Good;
			results = new ItemResultCollection();
			diagnosticInfos = new DiagnosticInfoCollection();
			// Results and diagnostics are added one per item in input order, so their indexes
			// match itemsToWrite. A diagnostic may be null, as when no definition was found.
			foreach (ItemValue itemToWrite in itemsToWrite)
			{
				ItemResult result;
				DiagnosticInfo diagnosticInfo;
				StatusCode status = Write(context, itemToWrite, out result, out diagnosticInfo);
				results.Add(result);
				diagnosticInfos.Add(diagnosticInfo);
				// The guard keeps the first failure. For example, statuses Good, then A, then B
				// give an overall status of A.
				if (StatusCode.IsGood(overallStatus) && !StatusCode.IsGood(status))
				{
					overallStatus = status;
				}
			}
			return overallStatus;
		}
		/// <summary>
		/// Builds Modbus items without writing them. Items whose lookup or construction throws are
		/// logged and left out, so the result can be shorter than the input.
		/// </summary>
		public ModbusItemValueCollection GetParameters(ItemValueCollection itemsToWrite)
		{
			ModbusItemValueCollection collection = new ModbusItemValueCollection();
			foreach (ItemValue itemToWrite in itemsToWrite)
			{
				try
				{
					ModbusCommandDefinition definition = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name);
					ModbusItemValue item = new ModbusItemValue(definition) { Value = itemToWrite.Value };
					// Items are compared by Tag and the first one wins. If two names resolve to
					// the same Tag, the second item and its value are dropped. The search is
					// linear, so the cost grows with the square of the item count.
					if (collection.Find(p => p.Tag == item.Tag) == null)
					{
						collection.Add(item);
					}
				}
				catch (ConfigurationException ex)
				{
					Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
							  Assembly.GetExecutingAssembly().GetName().Name + Constants.PERIOD +
							  MethodBase.GetCurrentMethod().DeclaringType.Name + Constants.PERIOD +
							  MethodBase.GetCurrentMethod().Name, string.Empty, ex);
				}
				catch (Exception ex)
				{
					Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
						  Assembly.GetExecutingAssembly().GetName().Name + Constants.PERIOD +
						  MethodBase.GetCurrentMethod().DeclaringType.Name + Constants.PERIOD +
						  MethodBase.GetCurrentMethod().Name, string.Empty, ex);
				}
			}
			return collection;
		}
		protected override void Dispose(bool isDisposable)
		{
			// Setting the field to null makes a second call skip disposing the data source.
			if (isDisposable && _DataSource != null)
			{
				_DataSource.Dispose();
				_DataSource = null;
			}
			base.Dispose(isDisposable);
		}
	}
}
namespace SOLRELIO.Modbus
{
	using System;
	using System.IO;
	using SOLRELIO.Common;
	using SOLRELIO.Definitions;
		using System.Reflection;
	/// <summary>
	/// Names the positions of a CCM frame as listed here, ending with CRC.
	/// </summary>
	public enum CCMFrameState
	{
		SlaveAddress,
		FunctionCode,
		Unlock_key_1,
		Unlock_key_2,
		Unlock_key_3,
		Unlock_key_4,
		DeviceAddress,
		MessagID,
		CRC
	}
	public enum CCMLDM { LDM, CCM }
	public enum DTRControlFlows
	{
		disable,
		enable,
		handshake
	}
	enum DaylightSavingEnum
	{
		Off,
		On,
		Auto
	}
	/// <summary>
	/// Completed, Failed and the device-error values report the outcome of processing a reply. More
	/// and NotEnoughData ask for further bytes.
	/// </summary>
	public enum FrameProcessStatus
	{
		None,
		More,
		NotEnoughData,
		Error,
		Completed,
		Failed,
		SlaveDeviceBusy,
		IllegalDataAddress,
		// States of the RDM slave and offline channels, which answer requests instead of
		// replies.
		CompleteFrame,
		IncompleteFrame,
		UnknownBytesSkipped,
		InvalidRequest,
		StoredInstructionAvailable,
	}
	/// <summary>
	/// Reads a device message from the stream and fills in the result item, which is passed by ref
	/// so an implementation may replace it.
	/// </summary>
	public interface IDeviceToHostConverter : IDisposable
	{
		void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem);
		void Initialize();
	}
	/// <summary>
	/// The stream is passed by ref, so an implementation may write into it or replace it with a new
	/// one.
	/// </summary>
	public interface IHostToDeviceConverter : IDisposable
	{
		void Convert(ModbusItemValue modbusItem, ref MemoryStream memStream);
		void Initialize();
	}
	/// <summary>
	/// Offers reads and writes at three levels: one item, a collection of items, and raw request
	/// and response frames. It also hands out the converters and commands looked up by name.
	/// </summary>
	public interface IModbusDataSource : SOLRELIO.Network.IDataSource, IDisposable
	{
		StatusCode Read(OperationContext context, ModbusItem item, out ModbusItemValueResult result, out DiagnosticInfo info);
		StatusCode Write(OperationContext context, ModbusItemValue item, out ModbusItemResult result, out DiagnosticInfo info);
		StatusCode Read(OperationContext context, ModbusItemCollection itemCollection, out ModbusItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection);
		StatusCode Write(OperationContext context, ModbusItemValueCollection itemCollection, out ModbusItemResultCollection resultCollection, out DiagnosticInfoCollection infoCollection);

		StatusCode Read(OperationContext context, ModbusFrame reqFrame, out ModbusFrame resFrame, out DiagnosticInfo diagnosticInfo);
		StatusCode Write(OperationContext context, ModbusFrame reqFrame, out ModbusFrame resFrame, out DiagnosticInfo diagnosticInfo);
		IHostToDeviceConverter GetHostToDeviceConvertor(string name);
		IDeviceToHostConverter GetDeviceToHostConvertor(string name);
		IReadCommand GetReadCommand(string name);
		IWriteCommand GetWriteCommand(string name);
		DiagnosticInfo Initialize();
		IModbusDeviceConfiguration ModbusConfiguration { get; }
		int Address { get; set; }
		CallingSource CallingSourceName { get; set; }
	}

	public interface IModbusDeviceConfiguration : SOLRELIO.Configuration.IConfiguration, IDisposable
	{
		void Initialize();
		ModbusCommandDefinition GetDataItemDefinition(string name);
		ModbusCommandDefinition GetDataItemDefinition(int address, LocationType locationType);
		TaskDefinition GetTaskDefinition(string taskName);
	}
	/// <summary>
	/// The builder and the parser are opposite steps: the builder turns a frame into bytes and the
	/// parser turns bytes back into a frame.
	/// </summary>
	public interface IModbusMessageBuilder
	{
		byte[] BuildMessage(ModbusFrame frame);
	}
	public interface IModbusMessageParser
	{
		ModbusFrame Parse(byte[] buffer);
		ModbusFrame ParseFC100(byte[] buffer);
	}
	public interface IModbusReadRequestFrameBuilder : IDisposable
	{
		ModbusFrame BuildFrame(int address, ModbusItem item);
		ModbusFrame BuildFrame(int address, ModbusItemCollection itemCollection);
	}
	/// <summary>
	/// Every builder method takes the device address first, so the frame targets that slave.
	/// </summary>
	public interface IModbusWriteRequestFrameBuilder : IDisposable
	{
		ModbusFrame BuildFrameForCCMFWD(int address, int RequestMsgId, int ProgramType);
		ModbusFrame BuildFrameForCCMFWDLoadBlock(int address, int RequestMsgId, byte[] loadblock, int nextAddress, bool dummyoperation, bool Upgrade);
		ModbusFrame BuildFrame(int address, ModbusItemValue item);
		ModbusFrame BuildFrame(int address, ModbusItemValueCollection itemCollection);
		ModbusFrame BuildFrame(byte address, Int16 registerAddress, byte numOfReg, int[] ModbusData);
	}
	/// <summary>
	/// Alongside the reads, this splits the work into building the Modbus items for a request
	/// (GetReadCommandParameters) and passing Modbus results back in (SetReadResult).
	/// </summary>
	public interface IReadCommand : IDisposable
	{
		StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult result, out DiagnosticInfo diagnosticInfo);
		StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection);
		ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead);
		void SetReadResult(ModbusItemValueResultCollection modbusResultcollection, DiagnosticInfoCollection readDiagInfoCollection);
	}
}
