/*
 * Reads each register range in this task's export-map definition from a Modbus device on a
 * background thread and gathers the raw bytes into one buffer. Start launches Run. Run looks up
 * the definition by task name and turns its children into RegisterInfoToRead ranges. It then sends
 * read-holding-registers requests chunk by chunk through the VAModbusDataSource and appends each
 * reply after the one before. Progress shows in TotalRegisterCount and ExportedRegisterCount and
 * the outcome in _Status. Callers pull bytes through GetDataLength and GetData, which give zero or
 * zero-filled results until Run has allocated the buffer.
 */
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Modbus;
using SOLRELIO.Network;
using SOLRELIO.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRINENOR.Core;
namespace PRINENOR.Modbus
{
    internal class VARTSHistoryLogsTask : DPITask
    {
        #region Private variables
        private Thread _taskThread;
        private IDataSource _dataSource;  //Modbus Data Source
        /// <summary>
        /// Two bytes per register across all ranges, in range order; null until Run sizes it, which
        /// GetDataLength and GetData treat as no data.
        /// </summary>
        private byte[] _dataBytes;
        private ExportMapTaskDefinition _taskDefinition;
        private List<RegisterInfoToRead> _historyRangeList;
        /// <summary>
        /// Set only in Start, so IsClientAlive measures time since the task started, not since the
        /// last reply.
        /// </summary>
        private DateTime _statusRequestDateTime;
        #endregion
        public VARTSHistoryLogsTask(string taskName, IDataSource dataSource) : base(taskName)
        {
            _dataSource = dataSource;
        }
        public override bool Start()
        {
            base.Start();
            _Status = SOLRELIOTaskStatus.Running;
            _taskThread = new Thread(new ThreadStart(Run));
            _taskThread.Start();
            _statusRequestDateTime = DateTime.Now;
            return true;
        }

        private void Run()
        {
            try
            {
                if (_dataSource == null)
                {
                    _Status = SOLRELIOTaskStatus.Stopped;
                    return;
                }
                VAModbusDataSource modbusDataSource = _dataSource as VAModbusDataSource;
                if (modbusDataSource == null || modbusDataSource.ModbusConfiguration == null)
                {
                    _Status = SOLRELIOTaskStatus.Stopped;
                    return;
                }

                // The definition is looked up by this task's own name; a missing, wrongly typed or
                // childless one stops the task before any read.
                _taskDefinition = modbusDataSource.ModbusConfiguration.GetTaskDefinition(this.Name) as ExportMapTaskDefinition;
                if ((_taskDefinition == null) || (_taskDefinition.Children.Count == 0))
                {
                    _Status = SOLRELIOTaskStatus.Stopped;
                    return;
                }

                _historyRangeList = GetRegisterRangeList(_taskDefinition);
                if (_historyRangeList.Count == 0)
                {
                    _Status = SOLRELIOTaskStatus.Stopped;
                    return;
                }

                _Status = SOLRELIOTaskStatus.Running;
                // Example: ranges 100–149 and 200–209 give 50 + 10 = 60 registers, so the buffer
                // is 120 bytes.
                int totalNoOfregister = _historyRangeList.Sum(Item => Item.TotalRegisterCount);
                TotalRegisterCount = totalNoOfregister;
                _dataBytes = new byte[totalNoOfregister * 2];
                ExportedRegisterCount = 0;
                foreach (RegisterInfoToRead registerRange in _historyRangeList)
                {
                    // A per-transaction size that already covers the whole range is replaced by
                    // 32; otherwise it is used as is. Example: range 100–149 with 64 per
                    // transaction reads 32 registers (100–131), then 18 (132–149).
                    int chunkRegCount = registerRange.RegisterPerTransaction >= (registerRange.EndAddress - registerRange.StartAddress + 1) ? 32 : registerRange.RegisterPerTransaction;
                    int lastExportedRegister = registerRange.StartAddress;
                    int registerEndAddress = registerRange.EndAddress;
                    int maxCount = 0;
                    while (maxCount < registerRange.TotalRegisterCount)
                    {
                        ModbusFrame resFrame = null;
                        // Trims the last chunk so it ends on EndAddress. Example: start 100, end
                        // 149, 20 per transaction reads 100–119 and 120–139; then 140 + 20 passes
                        // 149, so the chunk becomes 10 (140–149) and maxCount reaches 50.
                        if (lastExportedRegister + chunkRegCount > registerEndAddress)
                        {
                            chunkRegCount = registerEndAddress - lastExportedRegister + 1;
                        }
                        if (ReadRegisterInChunk(modbusDataSource, lastExportedRegister, chunkRegCount, out resFrame))
                        {
                            // The offset is counted from the start of the buffer using the
                            // count exported so far, so each range follows the one before it.
                            Array.Copy(resFrame.Data, 0, _dataBytes, ExportedRegisterCount * 2, resFrame.Data.Length);
                            maxCount += chunkRegCount;
                            ExportedRegisterCount += chunkRegCount;
                            // After the final chunk the start address is not advanced; the while
                            // loop ends anyway because maxCount has reached the range's register
                            // count.
                            if (lastExportedRegister + chunkRegCount > registerEndAddress)
                            {
                                chunkRegCount = registerEndAddress - lastExportedRegister;
                            }
                            else
                            {
                                lastExportedRegister = lastExportedRegister + chunkRegCount;
                            }
                        }
                        else
                        {
                            // break leaves only this range's while loop; the foreach still goes on
                            // to the next range, and Error lasts to the end because only Running
                            // or StopRequested become Completed.
                            _Status = SOLRELIOTaskStatus.Error;
                            break;
                        }
                    }
                }
                if (_Status == SOLRELIOTaskStatus.Running || _Status == SOLRELIOTaskStatus.StopRequested)
                {
                    _Status = SOLRELIOTaskStatus.Completed;
                }
            }
            catch (Exception ex)
            {
                _Status = SOLRELIOTaskStatus.Error;
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }
        /// <summary>
        /// Each child becomes a range with an inclusive count: StartAddress 100 and EndAddress 149
        /// give 50. A child that is not a ModbusRegisterRangeDefinition makes the cast throw, and
        /// Run's catch turns that into Error.
        /// </summary>
        private List<RegisterInfoToRead> GetRegisterRangeList(ExportMapTaskDefinition taskDefinition)
        {
            List<RegisterInfoToRead> registerInfoToReadsList = new List<RegisterInfoToRead>();
            foreach (IConfigurationElement ele in taskDefinition.Children)
            {
                ModbusRegisterRangeDefinition modbusRegister = (ModbusRegisterRangeDefinition)ele;
                RegisterInfoToRead registerInfoToRead = new RegisterInfoToRead()
                {
                    RangeName = modbusRegister.Name,
                    StartAddress = modbusRegister.StartAddress,
                    EndAddress = modbusRegister.EndAddress,
                    RegisterPerTransaction = modbusRegister.RegistersPerTransaction,
                    TotalRegisterCount = modbusRegister.EndAddress - modbusRegister.StartAddress + 1
                };
                registerInfoToReadsList.Add(registerInfoToRead);
            }
            return registerInfoToReadsList;
        }
        private bool ReadRegisterInChunk(VAModbusDataSource modbusDataSource, int StartAddress, int RegisterChunksToRead, out ModbusFrame resFrame)
        {
            try
            {
                // Past one minute since Start this only marks the task StopRequested through Stop;
                // the read below still goes ahead.
                if (!IsClientAlive())
                {
                    Stop();
                }
                DiagnosticInfo resDiag = null;
                // The register count is passed as bytes and BuildFrame turns it back into
                // registers: 20 registers become 40 bytes, then (40 + 1) / 2 = 20.
                ModbusFrame reqModbusFrame = BuildFrame(modbusDataSource.Address, StartAddress, RegisterChunksToRead * 2);
                // Only StatusCode.IsGood of the returned status decides success; the diagnostic
                // output is not inspected.
                if (StatusCode.IsGood(modbusDataSource.Read(new OperationContext(), reqModbusFrame, true, out resFrame, out resDiag)))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised while reading registers from start address." + StartAddress.ToString() + " Number of registers to read-" + RegisterChunksToRead.ToString(), ex);
                resFrame = null;
                return false;
            }
        }
        /// <summary>
        /// The slave address keeps only its low 8 bits as a byte, and the register is masked to 16
        /// bits before the cast to short, so 40001 keeps its bit pattern but reads as -25535.
        /// </summary>
        private ModbusFrame BuildFrame(int address, int register, int noOfBytes)
        {
            ModbusFrame modbusFrame = new ModbusFrame()
            {
                SlaveAddress = (byte)address,
                FunctionCode = ModbusFunctionCode.ReadHoldingRegisters,
                Address = (short)(register & VAModbusConstants.MAX_REGISTER_VALUE),
            };

            // Odd byte counts round up to a whole register, e.g. 5 bytes request 3 registers; the
            // result is added to whatever Quantity the new frame already holds.
            modbusFrame.Quantity = (short)(modbusFrame.Quantity + ((noOfBytes + 1) / 2));
            return modbusFrame;
        }
        private bool IsClientAlive()
        {
            if (DateTime.Now - _statusRequestDateTime > new TimeSpan(0, 1, 0))
            {
                return false;
            }
            return true;
        }
        public override SOLRELIOTaskStatus GetTaskStatus()
        {
            return _Status;
        }
        public override int GetDataLength()
        {
            try
            {
                return _dataBytes != null && _dataBytes.Length > 0 ? _dataBytes.Length : 0;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                return 0;
            }
        }
        public override object GetData(int startingIndex, int length)
        {
            try
            {
                // The result always has the requested length and stays all zeros when no buffer
                // exists or the slice runs past it: with a 100-byte buffer, GetData(90, 20) needs
                // 110 bytes and returns 20 zeros. A negative length throws and gives null.
                byte[] dataBytes = new byte[length];
                if (_dataBytes != null && _dataBytes.Length > 0)
                {
                    lock (_dataBytes)
                    {
                        if (startingIndex + length <= _dataBytes.Length)
                        {
                            Array.Copy(_dataBytes, startingIndex, dataBytes, 0, length);
                        }
                    }
                }
                return dataBytes;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// The request is only recorded, and the read loop keeps going to the end. A failed read's
        /// Error is kept, so that Run does not turn it into Completed.
        /// </summary>
        public override bool Stop()
        {
            // Also reached from ReadRegisterInChunk once the one-minute limit has passed, so the
            // task's own reads can take this path.
            if (_Status != SOLRELIOTaskStatus.Error)
            {
                _Status = SOLRELIOTaskStatus.StopRequested;
            }
            return true;
        }

    }
}
