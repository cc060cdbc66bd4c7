using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Modbus;
using SOLRELIO.Network;
using SOLRELIO.UI;
using PRINENOR.Core;

namespace PRINENOR.Modbus
{
	/// <summary>
	/// Implements DPI.Core.IDPIService Interface and Runs as a service
	/// </summary>
	public class VAEventLogTask : DPITask
	{
		#region Member variables 
		/// <summary>
		/// Resolved by task name in Run. Its StartAddress and EndAddress bound every read.
		/// </summary>
		private EventLogTaskDefinition _TaskDefinition;
		/// <summary>
		/// Buffer for raw response bytes when no export file is given. GetData drains it and
		/// replaces it.
		/// </summary>
		private MemoryStream _Data;
		/// <summary>
		/// Taken by Run around each change of _Data and by GetData around its swap.
		/// </summary>
		private readonly object _DataLock = new object();
		private IDataSource _DataSource;
		/// <summary>
		/// Non-null only after Start(exportFile). Run checks it to choose between the file and the
		/// buffer, then closes it and sets it to null when done.
		/// </summary>
		private StreamWriter _Exportfile;
		private Thread taskThread = null;
		#endregion Member variables

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="taskName">Task Name</param>
		/// <param name="dataSource">DataSource Instance of DPITask</param>
		public VAEventLogTask(string taskName, IDataSource dataSource) : base(taskName)
		{
			_DataSource = dataSource;
		}
		/// <summary>
		/// Starts the Task to get configuration from the DataSource and build message to sent to ICM
		/// </summary>
		/// <returns>true if task is started successfully otherwise false</returns>
		public override bool Start()
		{           
			base.Start();
			_Data = new MemoryStream();
			_Status = SOLRELIOTaskStatus.Running;
			taskThread = new Thread(new ThreadStart(Run));
			taskThread.Start();			
			return true;
		}

		public override bool Start(string exportFile)
		{
			base.Start();
			_Data = new MemoryStream();
			// The file is opened for append, so several runs add to the same file, each ending
			// with its own "99999,99999" line.
			_Exportfile = new StreamWriter(exportFile, true);
			_Status = SOLRELIOTaskStatus.Running;
			taskThread = new Thread(new ThreadStart(Run));         
			taskThread.Start();
			return true;
		}

		/// <summary>
		/// Writes one "register,value" line per two-byte register, with both parts zero-padded to
		/// five digits. It returns true once the running register number passes EndAddress.
		/// </summary>
		private bool WriteConfigFile(byte[] data)
		{
            bool exitTask = false;
			for (int i = 0; i <= data.Length - 1; i = i + 2)
			{
				byte[] quadruplet = new byte[2];
				Array.Copy(data, i, quadruplet, 0, 2);
				if (quadruplet == null || CheckForValidData(quadruplet) == false)
					continue;
				else
					quadruplet = ReverseByteArray(quadruplet);

			// The swapped pair fills the low half of a 4-byte array. BitConverter on a
			// little-endian host then reads the big-endian Modbus word. For example, bytes 0x12
			// 0x34 give 4660.
			byte[] indivData = new byte[4];
			Array.Copy(quadruplet, 0, indivData, 0, 2);
			int ConfigurationDataPoint = BitConverter.ToInt32(indivData, 0);
			_Exportfile.WriteLine(ExportedRegisterCount.ToString("00000") + "," + ConfigurationDataPoint.ToString("00000"));
			ExportedRegisterCount++;

                Log.Info(Thread.CurrentThread.ManagedThreadId,
                       Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name,
                       "_RegNumber in WriteConfigFile : " + ExportedRegisterCount.ToString());

                // This stops a chunk from writing lines past the configured end address.
                if (ExportedRegisterCount > _TaskDefinition.EndAddress)
                {
                    exitTask = true;
                    break;
                }

            }

            return exitTask;

        }


        /// <summary>
        /// Swaps the bytes inside each two-byte pair. For example, {0x12,0x34,0x56,0x78} becomes
        /// {0x34,0x12,0x78,0x56}. A trailing odd byte is not copied, so it stays 0.
        /// </summary>
        private byte[] ReverseByteArray(byte[] data)
		{
			byte[] reverseArray = new byte[data.Length];

			int j = 0;
			for (int i = 2; i <= data.Length; i = i + 2)
			{
				byte[] tempByteArray = new byte[2];
				Array.Copy(data, i - 2, tempByteArray, 0, 2);
				Array.Reverse(tempByteArray);
				reverseArray[j] = tempByteArray[0];
				j = j + 1;
				reverseArray[j] = tempByteArray[1];
				j = j + 1;
			}

			return reverseArray;
		}
		/// <summary>
		/// this method FF headed invalid data 
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool CheckForValidData(byte[] data)
		{
			int count = 0;
			List<byte> dataList = data.ToList();
			if (dataList != null && dataList.Count > 0)
				dataList.ForEach(D =>
				{
					if (D == 0xFF)
						count++;
				});
			return count == 8 ? false : true;
		}

		/// <summary>
		/// Starts the Task to get configuration from the DataSource and build message to sent to ICM
		/// </summary>
		private void Run()
		{
			try
			{
				// Each early exit sets CommFailed before returning. The finally block then leaves
				// that status unchanged.
				if (_DataSource == null) { _Status = SOLRELIOTaskStatus.CommFailed; return; }

				VAModbusDataSource modbusDataSource = _DataSource as VAModbusDataSource;
				if (modbusDataSource == null || string.IsNullOrEmpty(Name) || modbusDataSource.ModbusConfiguration == null) { _Status = SOLRELIOTaskStatus.CommFailed; return; }

				_TaskDefinition = modbusDataSource.ModbusConfiguration.GetTaskDefinition(Name) as EventLogTaskDefinition;
				if (_TaskDefinition == null) { _Status = SOLRELIOTaskStatus.CommFailed; return; }


				// This count is End minus Start. Reads go in chunks of at most 32 registers.
				TotalRegisterCount = _TaskDefinition.EndAddress - _TaskDefinition.StartAddress;
				int maxRegisterToRead = 32;
				int registerToRead = TotalRegisterCount >= maxRegisterToRead ? maxRegisterToRead : TotalRegisterCount;
				// retRegister is the end of the current chunk. registerToExport is the start of
				// the next read.
				int retRegister = _TaskDefinition.StartAddress + registerToRead;
				int registerToExport = _TaskDefinition.StartAddress;
				ExportedRegisterCount = registerToExport;
				// Zero padding for one full chunk. It keeps buffer offsets aligned with register
				// numbers when a read fails.
				byte[] EmptyData = new byte[registerToRead * 2];
				// The loop ends once the next read would start at EndAddress; the last chunk, which
				// GetAddress clamps to EndAddress, is read first. Stop ends it through StopRequest.
				while (registerToExport < _TaskDefinition.EndAddress && _Status == SOLRELIOTaskStatus.Running)
				{
					ModbusFrame resFrame = null;
					DiagnosticInfo diagnosticInfo = null;
					ModbusFrame req = BuildFrame(_DataSource.Address, registerToExport, ((retRegister - registerToExport) * 2));


					StatusCode statuscode = modbusDataSource.Read(new OperationContext(), req, out resFrame, out diagnosticInfo);

					if (StatusCode.IsGood(statuscode) && resFrame != null && resFrame.Data != null)
					{

						if (_Exportfile == null)
						{
							registerToExport = retRegister;                     
							// Capacity grows before each write so the stream holds exactly the
							// bytes received so far.
							lock (_DataLock)
							{
								_Data.Capacity += resFrame.Data.Length;
								_Data.Write(resFrame.Data, 0, resFrame.Data.Length);
							}
							retRegister = GetAddress(retRegister + registerToRead);
						}
						else
						{
							registerToExport = retRegister;
							WriteConfigFile(resFrame.Data);
							retRegister = GetAddress(retRegister + registerToRead);
						}

					}
					else if (_Exportfile != null && statuscode.Code == StatusCode.IllegalDataAddress.Code)
					{
						// Fallback when a block contains an illegal address: read one register at
						// a time. A register that cannot be read is still written, as value 00000,
						// so the numbering in the file stays continuous.
						for (; registerToExport <= retRegister; registerToExport++)
						{
							registerToRead = 1;
							req = BuildFrame(_DataSource.Address, registerToExport, (registerToRead * 2));
							statuscode = modbusDataSource.Read(new OperationContext(), req, true, out resFrame, out diagnosticInfo);

							if (StatusCode.IsGood(statuscode) && resFrame != null && resFrame.Data != null)
							{
								if (_Exportfile != null)
								{
									WriteConfigFile(resFrame.Data);
								}
							}
							else
							{
								_Exportfile.WriteLine(ExportedRegisterCount.ToString("00000") + ",00000");
								ExportedRegisterCount++;
							}
						}
						// After the single-register pass, go back to 32-register chunks starting
						// just past the registers already handled.
						registerToRead = 32;
						retRegister = registerToExport;
						retRegister = GetAddress(retRegister + registerToRead);
					}
					else
					{
						// A nonzero communication status ends the task as CommFailed. Any other
						// failure pads the buffer and moves on to the next chunk.
						if (_DataSource.GetCommunicationStatus() != 0)
						{
							_Status = SOLRELIOTaskStatus.CommFailed;
							break;
						}
						lock (_DataLock)
						{
							_Data.Capacity = (int)_Data.Length + (retRegister - registerToExport) * 2;
							if (statuscode.Code == StatusCode.IllegalDataAddress.Code)
								_Data.Write(EmptyData, 0, (retRegister - registerToExport) * 2);
							else
								_Data.Write(EmptyData, 0, (retRegister - registerToExport) * 2);
						}
						// Export writes the chunk's registers as value 00000, as the single-register
						// pass does, so the numbering in the file stays continuous.
						if (_Exportfile != null)
							WriteConfigFile(new byte[(retRegister - registerToExport) * 2]);
						registerToExport = retRegister;

						retRegister = GetAddress(retRegister + registerToRead);
					}

					// A short pause between requests to the device.
					Thread.Sleep(2);
				}

			}
			catch (Exception ex)
			{
				_Status = SOLRELIOTaskStatus.CommFailed;
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
					Assembly.GetExecutingAssembly().GetName().Name + "."
					+ System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "."
					+ System.Reflection.MethodBase.GetCurrentMethod().Name,
					"Exception raised:" + ex.Message, ex);
			}
			finally
			{
				// "99999,99999" marks the end of the export, whether the run completed, failed or
				// threw.
				if (_Exportfile != null)
				{
					_Exportfile.WriteLine("99999,99999");
					_Exportfile.Flush();
					_Exportfile.Close();
					_Exportfile.Dispose();
					_Exportfile = null;
				}
				// A run that was not marked failed (an exception marks it CommFailed) ends as
				// Completed. This includes a run stopped by request.
				if ((_Status == SOLRELIOTaskStatus.Running) || (_Status == SOLRELIOTaskStatus.StopRequest))
					_Status = SOLRELIOTaskStatus.Completed;
			}
		}

		/// <summary>
		/// Clamps an address to EndAddress when the address goes past it. For example, with
		/// EndAddress 100, 128 becomes 100.
		/// </summary>
		private int GetAddress(int address)
		{
			int returnaddress = 0;
			try
			{
				if (address > _TaskDefinition.EndAddress)
				{
					while (address != _TaskDefinition.EndAddress)
					{
						address--;
						Thread.Sleep(1);
					}
					returnaddress = address;
				}
				else
				{
					returnaddress = address;
				}
			}
			catch (Exception ex)
			{
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
					Assembly.GetExecutingAssembly().GetName().Name + "."
					+ System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "."
					+ System.Reflection.MethodBase.GetCurrentMethod().Name,
					"Exception raised:" + ex.Message, ex);
			}
			return returnaddress;
		}
		/// <summary>
		/// Stops the AC Task
		/// </summary>
		/// <returns></returns>
		public override bool Stop()
		{
			// Stop only sets a flag. The reading thread notices it at the next loop check.
			_Status = SOLRELIOTaskStatus.StopRequest;
			Thread.Sleep(10);
			return true;
		}
		/// <summary>
		/// Builds a function-code-3 request for holding registers. The byte count is rounded up to
		/// registers, so 64 bytes asks for 32 registers. The register number is cut to 16 bits.
		/// </summary>
		private ModbusFrame BuildFrame(int address, int register, int noOfBytes)
		{
			ModbusFrame byteFrame = new ModbusFrame();
			byteFrame.SlaveAddress = (byte)address;
			byteFrame.FunctionCode = ModbusFunctionCode.ReadHoldingRegisters;
			byteFrame.Address = (short)(register & 0xFFFF);
			byteFrame.Quantity += (short)(((noOfBytes + 1) / 2));
			return byteFrame;
		}

		#region SOLRELIO.UI.IDPIService interface implementation
		/// <summary>
		/// Gets the AC Data
		/// </summary>
		/// <returns>Data, null if no data is available</returns>
		public override object GetData()
		{
			// Each call hands over what has been collected since the previous call and starts a
			// fresh stream. Run writes under the same lock, so no chunk goes to a stream already
			// handed over.
			if (_Data != null && _Data.Length > 0)
			{
				lock (_DataLock)
				{
					byte[] dataClone = _Data.GetBuffer();
					_Data = new MemoryStream();
					_Data.Position = 0;
					_Data.SetLength(0);
					return dataClone;
				}
			}
			else
			{
				return null;
			}
		}
		/// <summary>
		/// Gets the Status of the Task
		/// </summary>
		/// <returns>Status of the Task</returns>
		public override SOLRELIOTaskStatus GetTaskStatus()
		{
			return _Status;
		}
		#endregion SOLRELIO.UI.IDPIService interface implementation

		#region IDisposable interface implementation
		/// <summary>
		/// Executed when this object is disposed/deleted
		/// </summary>
		/// <param name="isDisposable">true if this object is being disposed; false if it is being deleted</param>
		protected override void Dispose(bool isDisposable)
		{
			// The data source is released here but not disposed, because this task does not create
			// it.
			if (isDisposable == true)
			{
				if (_TaskDefinition != null)
				{
					_TaskDefinition.Dispose();
					_TaskDefinition = null;
				}
				if (_Data != null)
				{
					_Data.Dispose();
					_Data = null;
				}
				_DataSource = null;
				_Status = SOLRELIOTaskStatus.StopRequest;
			}
			base.Dispose(isDisposable);
		}
		#endregion IDisposable interface implementation
	}
}
