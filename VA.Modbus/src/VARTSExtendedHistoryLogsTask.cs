/*
 * Reads the register ranges of a configured export map task from a VA Modbus data source on a
 * background thread, then serializes the collected bytes for callers to fetch. Start allocates the
 * buffer, records the start time and launches Run. Run turns each range definition into a
 * RegisterInfoToRead through GetRegisterRangeList and reads each range in chunks through
 * ReadRegisterInChunk and BuildFrame. The whole buffer is then written with BinaryFormatter into
 * _DataStream, which GetDataLength and GetData read. _Status is shared between the task thread and
 * callers of GetTaskStatus and Stop; it moves from Running to NoData, Error or Results, and Stop
 * may set Stopping.
 */
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Modbus;
using SOLRELIO.Network;
using SOLRELIO.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using PRINENOR.Core;

namespace PRINENOR.Modbus
{
    internal class VARTSExtendedHistoryLogsTask : DPITask
    {
        Thread _TaskThread;
        IDataSource _DataSource = null;
        MemoryStream _DataStream = null;
        byte[] _DataBytes;
        ExportMapTaskDefinition _TaskDefinition = null;
        /// <summary>
        /// Filled by Run. Each entry covers an inclusive address range.
        /// </summary>
        List<RegisterInfoToRead> RegisterRangeList;
        DateTime _StatusRequestDateTime;

        public VARTSExtendedHistoryLogsTask(string taskName, IDataSource dataSource)
            : base(taskName)
        {
            _DataSource = dataSource;
        }

        public override bool Start()
        {
            base.Start();

            // Holds 8000 sixteen-bit registers. Each range follows the one before it in this
            // buffer.
            _DataBytes = new byte[16000];
            _Status = SOLRELIOTaskStatus.Running;
            // Taken when the task starts, before its thread runs. IsClientAlive measures one minute
            // from this moment, and the time is never refreshed.
            _StatusRequestDateTime = DateTime.Now;
            // Run works on its own thread, so Start returns before any register is read, and
            // callers poll GetTaskStatus.
            _TaskThread = new Thread(Run);
            _TaskThread.Start();
            return true;
        }

        void Run()
        {
            try
            {
                // Each of these cases ends with NoData and no data stream: a missing source, a
                // source that is not VAModbusDataSource, no configuration, no matching task, or no
                // ranges.
                if (_DataSource == null)
                {
                    _Status = SOLRELIOTaskStatus.NoData;
                    return;
                }

                VAModbusDataSource modbusDataSource = _DataSource as VAModbusDataSource;
                if (modbusDataSource == null || modbusDataSource.ModbusConfiguration == null)
                {
                    _Status = SOLRELIOTaskStatus.NoData;
                    return;
                }

                // The name given to the constructor selects the export map task, which needs at
                // least one child range.
                _TaskDefinition = modbusDataSource.ModbusConfiguration.GetTaskDefinition(base.Name) as ExportMapTaskDefinition;
                if (_TaskDefinition == null || _TaskDefinition.Children.Count == 0)
                {
                    _Status = SOLRELIOTaskStatus.NoData;
                    return;
                }

                // Allocated again so that each run starts from a zero-filled buffer.
                _DataBytes = new byte[16000];
                RegisterRangeList = GetRegisterRangeList(_TaskDefinition);
                if (RegisterRangeList.Count == 0)
                {
                    _Status = SOLRELIOTaskStatus.NoData;
                    return;
                }

                _Status = SOLRELIOTaskStatus.Running;
                int bufferRegisterIndex = 0;
                foreach (RegisterInfoToRead range in RegisterRangeList)
                {
                    // A per-transaction count at least as large as the range is replaced by 32 and
                    // then clamped below. For example, range 0 to 9 with 50 per transaction starts
                    // at 32 and is clamped to 10 registers in one request.
                    int resisterPerTransaction = range.RegisterPerTransaction >= (range.EndAddress - range.StartAddress + 1) ? 32 : range.RegisterPerTransaction;
                    int startAddress = range.StartAddress;
                    int endAddress = range.EndAddress;
                    int registerCountIndex = 0;
                    // Counts this range's registers already copied. bufferRegisterIndex counts those
                    // of all ranges; its value times two is the byte offset into _DataBytes for the
                    // next reply.
                    while (registerCountIndex < range.TotalRegisterCount)
                    {
                        ModbusFrame resFrame = null;
                        // Shortens the last chunk to what remains. For example, 100 to 199 with 40
                        // per transaction reads 100-139, 140-179, then 180-199 as 20 registers.
                        if (startAddress + resisterPerTransaction > endAddress)
                        {
                            resisterPerTransaction = endAddress - startAddress + 1;
                        }

                        if (ReadRegisterInChunk(modbusDataSource, startAddress, resisterPerTransaction, out resFrame))
                        {
                            // Copies the reply's data at the next free byte. If all ranges
                            // together exceed 8000 registers, Array.Copy throws and the catch sets
                            // Error.
                            Array.Copy(resFrame.Data, 0, _DataBytes, bufferRegisterIndex * 2, resFrame.Data.Length);
                            registerCountIndex = registerCountIndex + resisterPerTransaction;
                            bufferRegisterIndex = bufferRegisterIndex + resisterPerTransaction;
                            // After the last chunk the count is reduced and startAddress is not
                            // moved. The loop still ends because registerCountIndex has reached
                            // the total, for example 100 after the 180-199 chunk.
                            if ((startAddress + resisterPerTransaction) > endAddress)
                            {
                                resisterPerTransaction = endAddress - startAddress;
                            }
                            else
                            {
                                startAddress = startAddress + resisterPerTransaction;
                            }
                        }
                        else
                        {
                            // Only this range is abandoned. Later ranges are still read and packed
                            // right after the registers already copied, and the status stays
                            // Error.
                            _Status = SOLRELIOTaskStatus.Error;
                            break;
                        }
                    }
                }

                if (_DataStream == null)
                {
                    _DataStream = new MemoryStream();
                }

                // The full 16000-byte array is serialized even when fewer registers were read, so
                // unread places hold zeros.
                if ((_DataBytes != null) && (_DataBytes.Length > 0) && (_DataStream != null))
                {
                    Thread.Sleep(1000);
                    BinaryFormatter Formatter = new BinaryFormatter();
                    Formatter.Serialize(_DataStream, _DataBytes);
                    _DataStream.Flush();
                }

                // Stopping is also turned into Results, because Stop may be called from the read
                // path once a minute has passed. Stop leaves Error as it is.
                if (_Status == SOLRELIOTaskStatus.Running || _Status == SOLRELIOTaskStatus.Stopping)
                {
                    _Status = SOLRELIOTaskStatus.Results;
                }
            }
            catch (Exception ex)
            {
                _Status = SOLRELIOTaskStatus.Error;
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }

        private List<RegisterInfoToRead> GetRegisterRangeList(ExportMapTaskDefinition TaskDefinition)
        {
            List<RegisterInfoToRead> registersRangeList = new List<RegisterInfoToRead>();
            // Each child is cast to a register range definition. Any other element type throws
            // InvalidCastException, which Run's catch turns into Error.
            foreach (IConfigurationElement element in TaskDefinition.Children)
            {
                ModbusRegisterRangeDefinition registerRangeDefinition = (ModbusRegisterRangeDefinition)element;
                // TotalRegisterCount counts both ends, so 100 to 199 gives 100.
                registersRangeList.Add(new RegisterInfoToRead()
                {
                    RangeName = registerRangeDefinition.Name,
                    StartAddress = registerRangeDefinition.StartAddress,
                    EndAddress = registerRangeDefinition.EndAddress,
                    RegisterPerTransaction = registerRangeDefinition.RegistersPerTransaction,
                    TotalRegisterCount = registerRangeDefinition.EndAddress - registerRangeDefinition.StartAddress + 1
                });
            }
            return registersRangeList;
        }

        private bool ReadRegisterInChunk(VAModbusDataSource modbusDataSource, int StartAddress, int RegisterChunksToRead, out ModbusFrame resFrame)
        {
            try
            {
                // After one minute from Start this calls Stop, which disposes the data stream and
                // sets Stopping unless a read has failed. The read itself still goes ahead.
                var status = this.IsClientAlive();
                if (!status)
                {
                    this.Stop();
                }

                StatusCode resultStatus = StatusCode.Bad;
                DiagnosticInfo resultDiagnosticInfo = null;
                // The register count is passed as bytes and BuildFrame halves it again, so 20
                // registers become 40 bytes and then a quantity of 20.
                ModbusFrame frame = BuildFrame(modbusDataSource.Address, StartAddress, RegisterChunksToRead * 2);
                // Each read uses a fresh context. Any status other than good returns false and
                // makes Run abandon this range.
                if (StatusCode.IsGood(modbusDataSource.Read(new OperationContext(), frame, true, out resFrame, out resultDiagnosticInfo)))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised while reading registers from start address." + StartAddress.ToString() + " Number of registers to read-" + RegisterChunksToRead.ToString(), ex);
                // The out parameter must be assigned on every path, including this one.
                resFrame = null;
                return false;
            }
        }

        private ModbusFrame BuildFrame(int address, int register, int noOfBytes)
        {
            // The slave address keeps its low 8 bits and the register its low 16 bits. So 40000
            // goes out as the 16-bit pattern 0x9C40, even though the short is negative.
            ModbusFrame frame = new ModbusFrame() { SlaveAddress = (byte)address, FunctionCode = ModbusFunctionCode.ReadHoldingRegisters, Address = (short)(register & 0xFFFF) };
            // Rounds an odd byte count up to whole registers, so 5 bytes give 3.
            frame.Quantity += (short)((noOfBytes + 1) / 2);
            return frame;
        }
        private bool IsClientAlive()
        {
            TimeSpan timeGap = DateTime.Now - _StatusRequestDateTime;
            // The client counts as alive only up to one minute after Start, and exactly one minute
            // still counts.
            if (timeGap > new TimeSpan(0, 1, 0)) return false;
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
                // Reports the serialized stream's length, which includes the BinaryFormatter
                // header and so exceeds the 16000 raw bytes. After Stop has disposed the stream,
                // reading Length throws and the catch returns 0.
                if (_DataStream != null && _DataStream.Length > 0)
                {
                    return Convert.ToInt32((_DataStream.ToArray()).Length);
                }
                else
                {
                    return 0;
                }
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
                // The returned array always has the requested length. It stays all zeros when
                // there is no data yet or when the range reaches past the serialized bytes. A
                // negative length throws and ends in null.
                byte[] returnBytes = new byte[length];
                if (_DataStream != null && _DataStream.Length > 0)
                {
                    lock (_DataStream)
                    {

                        // ToArray copies the stream, so the caller's bytes do not change with
                        // later writes.
                        byte[] dataBytes = _DataStream.ToArray();
                        if (startingIndex + length <= dataBytes.Length)
                            Array.Copy(dataBytes, startingIndex, returnBytes, 0, length);
                    }
                }

                return returnBytes;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }

            return null;
        }

        public override bool Stop()
        {
            // Disposes the stream but keeps the reference, and the task thread keeps running.
            if (_DataStream != null)
            {
                _DataStream.Dispose();
            }

            // A failed read's Error is kept, so that Run does not turn it into Results.
            if (_Status != SOLRELIOTaskStatus.Error)
            {
                _Status = SOLRELIOTaskStatus.Stopping;
            }
            return true;
        }
    }
}
