/*
 * Reads every register range of a task definition from a Modbus device on a worker thread and
 * turns the values into CSV text in an in-memory stream. The text is an "Address,Data" header, one
 * "address,value" line per register, then "99999,99999". Start creates the stream and its writer
 * and launches Run, which plans the ranges with GetListRegisterInfoToRead and reads them through
 * ReadRegistersInChunk and WriteToDataStream. Callers poll GetTaskStatus, which refreshes a
 * keep-alive time, and pull the text with GetDataLength and GetData(startingIndex, length). If
 * there has been no poll for over a minute, the next read calls Stop, which aborts the thread and
 * disposes the stream.
 */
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
    public class VAExportMapTask : DPITask
    {
        #region Member variables 
        /// <summary>
        /// Run sets this from the data source's configuration, looked up by this task's Name; a
        /// definition of another type leaves it null and ends the run as CommFailed.
        /// </summary>
        private ExportMapTaskDefinition _TaskDefinition;
        /// <summary>
        /// Holds the CSV bytes written through _DataStreamWriter; GetData(int, int) and
        /// GetDataLength read it, and Stop disposes it and sets it to null.
        /// </summary>
        private MemoryStream _Data;
        /// <summary>
        /// The thread running Run; Stop aborts it.
        /// </summary>
        private Thread _TaskThread = null;
        /// <summary>
        /// Supplies both the configuration and the reads; its Address becomes the slave address of
        /// every request frame.
        /// </summary>
        private IDataSource _DataSource;
        /// <summary>
        /// Writes text into _Data. Lines reach _Data only when the writer flushes: when its buffer
        /// fills, and in Run's finally. Until then GetDataLength can lag behind the lines written.
        /// </summary>
        private StreamWriter _DataStreamWriter;
        /// <summary>
        /// One entry per child range of the task definition, in the definition's order; Run reads
        /// them one after another.
        /// </summary>
        private List<RegisterInfoToRead> RegisterRangeToReadList = null;
        /// <summary>
        /// Time of the latest GetTaskStatus call, or of Start; IsClientAlive compares it with the
        /// clock before each read.
        /// </summary>
        private DateTime _StatusRequestDateTime;
        #endregion Member variables

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="taskName">Task Name</param>
        /// <param name="dataSource">DataSource Instance of DPITask</param>
        public VAExportMapTask(string taskName, IDataSource dataSource) : base(taskName)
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
            _DataStreamWriter = new StreamWriter(_Data);
            // Run's finally adds the closing 99999,99999 line even when Run returns early as
            // CommFailed, so a failed run still yields this header and the terminator.
            _DataStreamWriter.WriteLine("Address,Data");
            _Status = SOLRELIOTaskStatus.Running;
            // Set before the thread starts: Run checks it (IsClientAlive) on its first read.
            _StatusRequestDateTime = DateTime.Now;
            _TaskThread = new Thread(new ThreadStart(Run));
            _TaskThread.Start();
            return true;
        }

        public override bool Start(string exportFile)
        {
            base.Start();
            _Data = new MemoryStream();
            _DataStreamWriter = new StreamWriter(_Data);
            _DataStreamWriter.WriteLine("Address,Data");
            _Status = SOLRELIOTaskStatus.Running;
            // Set before the thread starts: Run checks it (IsClientAlive) on its first read.
            _StatusRequestDateTime = DateTime.Now;
            _TaskThread = new Thread(new ThreadStart(Run));
            _TaskThread.Start();
            return true;

        }

        private void WriteConfigFile(byte[] data)
        {
            for (int i = 0; i <= data.Length - 1; i = i + 2)
            {
                byte[] quadruplet = new byte[2];
                Array.Copy(data, i, quadruplet, 0, 2);
                if (quadruplet == null || CheckForValidData(quadruplet) == false)
                    continue;
                quadruplet = ReverseByteArray(quadruplet);

                byte[] indivData = new byte[4];
                Array.Copy(quadruplet, 0, indivData, 0, 2);
                int ConfigurationDataPoint = BitConverter.ToInt32(indivData, 0);
                ExportedRegisterCount++;

                Log.Info(Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name,
                        "_RegNumber in WriteConfigFile : " + ExportedRegisterCount.ToString());

                if (ExportedRegisterCount > _TaskDefinition.EndAddress)
                {
                    break;
                }
            }
        }


        /// <summary>
        /// Swaps the two bytes of each pair, so big-endian register bytes come out low byte first:
        /// 0x01 0x2C becomes 0x2C 0x01. An odd trailing byte is left as zero.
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
            // Counts the 0xFF bytes and reports the data invalid only when exactly eight are
            // found; an empty array counts zero and is valid.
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
        /// this task returns the values for all the ranges defined in the export task definition.
        /// </summary>
        private void Run()
        {          
            try
            {
            	// Each setup check below sets CommFailed and returns. The finally block keeps that
            	// status, because it only rewrites Running or StopRequest.
            	if (_DataSource == null) { _Status = SOLRELIOTaskStatus.CommFailed; return; }
                VAModbusDataSource modbusDataSource = _DataSource as VAModbusDataSource;
                if (modbusDataSource == null || string.IsNullOrEmpty(Name) || modbusDataSource.ModbusConfiguration == null)
                {
                    _Status = SOLRELIOTaskStatus.CommFailed; return;
                }
                _TaskDefinition = modbusDataSource.ModbusConfiguration.GetTaskDefinition(Name) as ExportMapTaskDefinition;
                if (_TaskDefinition == null)
                {
                    _Status = SOLRELIOTaskStatus.CommFailed; return;
                }
                if (_TaskDefinition != null && _TaskDefinition.Children.Count == 0)
                {
                    _Status = SOLRELIOTaskStatus.CommFailed; return;
                }
                // An exception thrown while building the plan, such as a failed cast of a child,
                // reaches the catch below and the run ends as Completed.
                RegisterRangeToReadList = GetListRegisterInfoToRead(_TaskDefinition);
                if (RegisterRangeToReadList.Count == 0)
                {
                    _Status = SOLRELIOTaskStatus.CommFailed; return;
                }
                _Status = SOLRELIOTaskStatus.Running;
                // Grows by every register handled, whether read or zero-filled, across all ranges
                // of this run.
                ExportedRegisterCount = 0;

                foreach (RegisterInfoToRead registerInfo in RegisterRangeToReadList)
                {
                    // A RegisterPerTransaction that covers the whole range is replaced by 32,
                    // which the clamp below trims to the range size. For range 100 to 109, a value
                    // of 16 becomes 32, then 10, so one read covers the range. A value of 4 reads
                    // chunks of 4, 4 and 2.
                    int maxRegisterToRead = registerInfo.RegisterPerTransaction >= (registerInfo.EndAddress - registerInfo.StartAddress + 1) ? 32 : registerInfo.RegisterPerTransaction;
                    int startAddress = registerInfo.StartAddress;
                    int endAddress = registerInfo.EndAddress;
                    byte[] EmptyData;
                    int currentRegisterCount = 0;

                    int actualRegistersRead = 0;
                    int startRegister = 0;
                    int nextRegister = 0;
                    int closingRegister = 0;

                    // The loop ends on the count of registers handled, not on startAddress, so the
                    // chunk that reaches endAddress ends the range without advancing startAddress.
                    while (currentRegisterCount < registerInfo.TotalRegisterCount)
                    {
                        ModbusFrame resFrame = null;

                        // Trims the last chunk to the registers left, counting endAddress itself:
                        // at start 108 with end 109 the chunk becomes 2.
                        if (startAddress + maxRegisterToRead > endAddress)
                        {
                            maxRegisterToRead = ((endAddress - startAddress) + 1);
                        }

                        if (ReadRegistersInChunk(modbusDataSource, startAddress, maxRegisterToRead, registerInfo.locationType, out resFrame))
                        {
                            actualRegistersRead = maxRegisterToRead;
                            currentRegisterCount = currentRegisterCount + actualRegistersRead;
                            ExportedRegisterCount = ExportedRegisterCount + actualRegistersRead;
                            // startAddress is the address written beside the first value of this
                            // chunk.
                            WriteToDataStream(resFrame.Data, startAddress);
                            // A chunk that ends at endAddress is the range's last one; the count
                            // then reaches TotalRegisterCount and the loop exits.
                            if ((startAddress + maxRegisterToRead) > endAddress)
                            {
                                maxRegisterToRead = endAddress - startAddress;
                            }
                            else
                            {
                                startAddress = startAddress + maxRegisterToRead;
                            }
                        }
                        else
                        {
                            // A failed chunk of fewer than 4 registers is not retried. Its
                            // registers are written as value 00000 and counted as handled.
                            if (maxRegisterToRead < 4)
                            {
                                actualRegistersRead = maxRegisterToRead;
                                currentRegisterCount = currentRegisterCount + actualRegistersRead;
                                ExportedRegisterCount = ExportedRegisterCount + actualRegistersRead;
                                // Zero bytes pass through WriteToDataStream as value 0, so each
                                // register gets an address,00000 line.
                                EmptyData = new byte[maxRegisterToRead * 2];
                                WriteToDataStream(EmptyData, startAddress);
                                if ((startAddress + maxRegisterToRead) > endAddress)
                                {
                                    maxRegisterToRead = endAddress - startAddress;
                                }
                                else
                                {
                                    startAddress = startAddress + maxRegisterToRead;
                                }
                            }
                            else
                            {
                                // A failed chunk of 4 or more registers is re-read in blocks of 4
                                // up to closingRegister, and each failed block is written as
                                // zeros. For a chunk of 10 at address 0 the blocks are 0-3, 4-7
                                // and 8-9. startAddress then equals 10, and the outer loop resumes
                                // there.
                                startRegister = 4;
                                nextRegister = 0;
                                closingRegister = startAddress + maxRegisterToRead;

                                for (; startAddress < closingRegister; startAddress = nextRegister)
                                {
                                    resFrame = null;
                                    if (ReadRegistersInChunk(modbusDataSource, startAddress, startRegister, registerInfo.locationType, out resFrame))
                                    {
                                        WriteToDataStream(resFrame.Data, startAddress);
                                    }
                                    else
                                    {
                                        EmptyData = new byte[startRegister * 2];
                                        WriteToDataStream(EmptyData, startAddress);
                                    }
                                    actualRegistersRead = startRegister;
                                    currentRegisterCount = currentRegisterCount + actualRegistersRead;
                                    ExportedRegisterCount = ExportedRegisterCount + actualRegistersRead;
                                    nextRegister = startAddress + startRegister;

                                    // Shrinks the final block to what is left before
                                    // closingRegister. After the last block it reaches 0 and the
                                    // for condition ends the pass.
                                    if ((nextRegister + startRegister) > closingRegister)
                                    {
                                        startRegister = closingRegister - nextRegister;
                                    }

                                }
                            }
                        }
                    }
                        
                }
            }

            
            catch (Exception ex)
            {
                // Only logged; _Status is left unchanged, so the finally below turns a Running run
                // into Completed.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
						Assembly.GetExecutingAssembly().GetName().Name + "."
						+ System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "."
						+ System.Reflection.MethodBase.GetCurrentMethod().Name,
						"Exception raised:" + ex.Message, ex);
            }
            finally
            {
                if (_DataStreamWriter != null)
                {
                    // Flushing pushes every buffered line into _Data, so GetDataLength now reports
                    // the full text.
                    _DataStreamWriter.WriteLine("99999,99999");
                    _DataStreamWriter.Flush();
                }

                // StopRequest also ends as Completed; only CommFailed is kept.
                if ((_Status == SOLRELIOTaskStatus.Running) || (_Status == SOLRELIOTaskStatus.StopRequest))
                    _Status = SOLRELIOTaskStatus.Completed;
            }

        }

        /// <summary>
        /// True while the last status poll is at most one minute old. A read 65 seconds after the
        /// last GetTaskStatus call finds the client gone.
        /// </summary>
        private bool IsClientAlive()
        {
            TimeSpan ts = DateTime.Now - _StatusRequestDateTime;
            if (ts > new TimeSpan(0, 1, 0))
                return false;
            else return true;



        }

        /// <summary>
        /// Writes one line per two-byte register, with addresses counting up from RegisterAddress.
        /// On a little-endian machine, bytes 0x01 0x2C at address 200 give 00200,00300.
        /// </summary>
        public void WriteToDataStream(byte[] data, int RegisterAddress)
        {
            for (int i = 0; i <= data.Length - 1; i = i + 2)
            {
                byte[] quadruplet = new byte[2];
                Array.Copy(data, i, quadruplet, 0, 2);
                if (quadruplet == null || CheckForValidData(quadruplet) == false)
                    continue;
                else
                    quadruplet = ReverseByteArray(quadruplet);

                // The swapped pair fills the low two bytes of a zeroed 4-byte buffer, so ToInt32
                // yields 0 to 65535, which fits the five-digit format.
                byte[] indivData = new byte[4];
                Array.Copy(quadruplet, 0, indivData, 0, 2);
                int ConfigurationDataPoint = BitConverter.ToInt32(indivData, 0);
                
                _DataStreamWriter.WriteLine(RegisterAddress.ToString("00000") + "," + ConfigurationDataPoint.ToString("00000"));
                RegisterAddress++;

            }
        }

        /// <summary>
        /// This method reads the register from given location
        /// </summary>
        /// <param name="modbusDataSource"></param>
        /// <param name="StartAddress"></param>
        /// <param name="RegisterChunksToRead"></param>
        /// <param name="resFrame"></param>
        /// <returns></returns>
        private bool ReadRegistersInChunk(VAModbusDataSource modbusDataSource, int StartAddress, int RegisterChunksToRead, LocationType locationType, out ModbusFrame resFrame)
        {
            try
            {
                // With no poll for over a minute, Stop runs on this worker thread: it sets
                // StopRequest, aborts the task thread and disposes the writer and stream.
                if (!IsClientAlive())
                    Stop();
                StatusCode statuscode = StatusCode.Bad;
                DiagnosticInfo diagnosticInfo = null;
                // The register count is passed as bytes, and BuildFrame turns it back into a
                // quantity.
                ModbusFrame req = BuildFrame(_DataSource.Address, StartAddress, RegisterChunksToRead * 2, locationType);
                OperationContext context = new OperationContext();
                // The retry count and delay travel to the data source's Read inside the context.
                context.NumberOfRetry = 3;
                context.SpecialRequiredDelay = 5000;
                statuscode = modbusDataSource.Read(context, req, true, out resFrame, out diagnosticInfo);
                // Only a good status counts as success; resFrame is handed on exactly as Read
                // returned it.
                if (StatusCode.IsGood(statuscode))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
						Assembly.GetExecutingAssembly().GetName().Name + "."
						+ System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "."
						+ System.Reflection.MethodBase.GetCurrentMethod().Name,
						"Exception raised while reading registers from start address." + StartAddress.ToString() + " Number of registers to read-" + RegisterChunksToRead.ToString(), ex);
                // Exceptions are logged and reported as a failed read, so Run zero-fills or splits
                // the chunk as it does for any other failure.
                resFrame = null;
                return false;
            }
        }

        /// <summary>
        /// This method returns a list of registers information to read.
        /// Using this info range will be iterated.
        /// </summary>
        /// <param name="TaskDefinition"></param>
        /// <returns></returns>
        private List<RegisterInfoToRead> GetListRegisterInfoToRead(ExportMapTaskDefinition TaskDefinition)
        {
            // TotalRegisterCount counts both ends of the range, so 100 to 109 gives 10.
            List<RegisterInfoToRead> RegisterInfoToReadList = new List<RegisterInfoToRead>();

            foreach (IConfigurationElement registerRange in TaskDefinition.Children)
            {
                // Every child must be a ModbusRegisterRangeDefinition; any other type throws
                // InvalidCastException here.
                ModbusRegisterRangeDefinition ConfigRangedef = (ModbusRegisterRangeDefinition)registerRange;
                RegisterInfoToReadList.Add(new RegisterInfoToRead()
                {
                    RangeName = ConfigRangedef.Name,
                    StartAddress = ConfigRangedef.StartAddress,
                    EndAddress = ConfigRangedef.EndAddress,
                    RegisterPerTransaction = ConfigRangedef.RegistersPerTransaction,
                    TotalRegisterCount = (int)ConfigRangedef.EndAddress - ConfigRangedef.StartAddress + 1,
                    locationType = GetLocationType(ConfigRangedef.LocationType)
                });
            }
            return RegisterInfoToReadList;
        }

        /// <summary>
        /// Matches the configured text case-insensitively: "inputregister" gives InputRegister, and
        /// null, empty or any other text gives HoldingRegister.
        /// </summary>
        private LocationType GetLocationType(string locationType)
        {
            LocationType Locationtype = LocationType.HoldingRegister;
            if (!string.IsNullOrEmpty(locationType))
            {
                switch (locationType.ToUpper())
                {
                    case "INPUTREGISTER":
                        Locationtype = LocationType.InputRegister;
                        break;
                    case "HOLDINGREGISTER":
                        Locationtype = LocationType.HoldingRegister;
                        break;
                    default:
                        Locationtype = LocationType.HoldingRegister;
                        break;
                }
            }
            return Locationtype;
        }

        private int GetTotalRegisterCount(List<RegisterInfoToRead> RegisterInfoList)
        {
            int Count = 0;
            foreach (RegisterInfoToRead registerInfo in RegisterInfoList)
            {
                Count = Count + (registerInfo.EndAddress - registerInfo.StartAddress + 1);
            }
            return Count;
        }
        /// <summary>
        /// this method is used to ensure, wheather the device is TEC2 or other devices
        /// because the flow control variable is RegisterChunksToRead, that variable value
        /// depends on devices flow control algorithm, so for TEC2 have different value comparing with other devices
        /// </summary>
        /// <returns></returns>
        private bool IsLastLineApplicable()
        {
            bool isLastLineApplicable = true;           
            if (_DataSource != null && _DataSource.ConnectionProperties.ContainsKey("DeviceModel") && _DataSource.ConnectionProperties["DeviceModel"].Equals(DeviceName.TEC2))
            {
                isLastLineApplicable = false;
            }
            else if (_DataSource != null && _DataSource.ConnectionProperties.ContainsKey("DeviceModel") && _DataSource.ConnectionProperties["DeviceModel"].Equals(DeviceName.Model500))
            {
                isLastLineApplicable = false;
            }
            else if (_DataSource != null && _DataSource.ConnectionProperties.ContainsKey("DeviceModel") && _DataSource.ConnectionProperties["DeviceModel"].Equals(DeviceName.EHO))
            {
                isLastLineApplicable = false;
            }
            else if (_DataSource != null && _DataSource.ConnectionProperties.ContainsKey("DeviceModel") && _DataSource.ConnectionProperties["DeviceModel"].Equals(DeviceName.M2CP))
            {
                isLastLineApplicable = false;
            }
            return isLastLineApplicable;
        }

        private int GetAddress(int address)
        {
            int returnaddress = 0;
            if (address > _TaskDefinition.EndAddress)
            {
                while (address != _TaskDefinition.EndAddress)
                {
                    address--;
                }
                returnaddress = address;
            }
            else
            {
                returnaddress = address;
            }

            return returnaddress;

        }

        /// <summary>
        /// The slave address comes from the data source and the function code from the range's
        /// location type.
        /// </summary>
        private ModbusFrame BuildFrame(int address, int register, int noOfBytes, LocationType locationType)
        {
            ModbusFrame byteFrame = new ModbusFrame();
            byteFrame.SlaveAddress = (byte)address;
            byteFrame.FunctionCode = GetFunctionCode(locationType);
            // Only the low 16 bits are kept and then read as signed, so address 40000 is stored as
            // -25536 with the same bit pattern.
            byteFrame.Address = (short)(register & 0xFFFF);
            // The byte count is halved and rounded up, so 8 bytes give 4 registers and 7 would
            // also give 4. The result is added to the new frame's initial Quantity.
            byteFrame.Quantity += (short)(((noOfBytes + 1) / 2));
            return byteFrame;
        }

        /// <summary>
        /// InputRegister selects Read Input Registers; HoldingRegister and any other value select
        /// Read Holding Registers.
        /// </summary>
        private byte GetFunctionCode(LocationType locationType)
        {
            switch (locationType)
            {
                case LocationType.InputRegister:
                    return ModbusFunctionCode.ReadInputRegisters;
                case LocationType.HoldingRegister:
                    return ModbusFunctionCode.ReadHoldingRegisters;
                default:
                    return ModbusFunctionCode.ReadHoldingRegisters;
            }
        }

        /// <summary>
        /// Stops the AC Task
        /// </summary>
        /// <returns></returns>
        public override bool Stop()
        {
            // Sets StopRequest and waits 10 ms before aborting the thread.
            _Status = SOLRELIOTaskStatus.StopRequest;
            Thread.Sleep(10);
            if (_TaskThread != null)
            {
                // Run's loops never test _Status, so Abort is what ends a running export.
                _TaskThread.Abort();
            }
            if (_DataStreamWriter != null)
            {
                // Closing the writer also closes _Data beneath it. Afterwards GetDataLength
                // returns 0 and GetData(int, int) returns zeros.
                _DataStreamWriter.Close();
                _DataStreamWriter.Dispose();
                _DataStreamWriter = null;
            }
            if (_Data != null)
            {
                _Data.Close();
                _Data.Dispose();
                _Data = null;
            }
            return true;
        }

        #region SOLRELIO.UI.IDPIService interface implementation
        /// <summary>
        /// Gets the AC Data
        /// </summary>
        /// <returns>Data, null if no data is available</returns>
        public override object GetData()
        {
            // Always null; the text is read through GetData(int, int) and GetDataLength instead.
            return null;
        }

        /// <summary>
        /// Returns exactly length bytes, copied from startingIndex of a snapshot of _Data. With no
        /// data, or a span running past the end, all bytes stay zero. For example, with 80 bytes
        /// buffered, asking for 100 from index 0 yields 100 zeros rather than 80 bytes of text.
        /// </summary>
        public override object GetData(int startingIndex, int length)
        {
            byte[] dataClone = new byte[length];
            if (_Data != null && 0 < _Data.Length)
            {
                lock (_Data)
                {
                    byte[] inputCloneData = _Data.ToArray();
                    if (startingIndex + length <= inputCloneData.Length)
                    {
                        Array.Copy(inputCloneData, startingIndex, dataClone, 0, length);
                    }
                }
            }
            return dataClone;
        }

        public override int GetDataLength()
        {
            if (_Data != null && 0 < _Data.Length)
            {
                // Length of a full copy of the stream, which equals _Data.Length.
                return Convert.ToInt32(_Data.ToArray().Length);
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Gets the Status of the Task
        /// </summary>
        /// <returns>Status of the Task</returns>
        public override SOLRELIOTaskStatus GetTaskStatus()
        {
            // Each poll shows a client is still reading; with no poll for over a minute, the next
            // read stops the task.
            _StatusRequestDateTime = DateTime.Now;
            return _Status;
        }
        #endregion SOLRELIO.UI.IDPIService interface implementation        
    }
    /// <summary>
    /// Read plan for one configured range. TotalRegisterCount counts StartAddress through
    /// EndAddress inclusive, and locationType picks the function code BuildFrame uses.
    /// </summary>
    public class RegisterInfoToRead
    {
        public int StartAddress
        {
            get;
            set;
        }
        public int EndAddress
        {
            get;
            set;
        }

        public string RangeName
        {
            get;
            set;
        }

        public int RegisterPerTransaction
        {
            get;
            set;
        }

        public int TotalRegisterCount
        {
            get;
            set;
        }

        public LocationType locationType
        {
            get;
            set;
        }

        /// <summary>
        /// Register kind as the history log task names it (set by VA.RTSACP).
        /// </summary>
        public string RegisterType
        {
            get;
            set;
        }
    }

}
