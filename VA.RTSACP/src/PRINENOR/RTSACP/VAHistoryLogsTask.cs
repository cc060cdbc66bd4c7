/*
 * Reads configured register ranges from a VARTSACPDataSource on a background thread and keeps the
 * raw bytes for callers to fetch. Start launches Run. Run looks up this task's
 * ExportMapTaskDefinition by name and turns each range child into a RegisterInfoToRead. It then
 * sizes one buffer at two bytes per register and fills it chunk by chunk through
 * ReadRegisterInChunk and BuildFrame. _Status is shared between the worker thread and callers, so
 * Stop, GetTaskStatus, GetDataLength and GetData can run while Run is still writing. The
 * one-minute window that IsClientAlive checks starts when Start is called.
 */
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.RTSACP;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRINENOR.Core;
using PRINENOR.Modbus;

namespace PRINENOR.RTSACP
{
    class VAHistoryLogsTask : DPITask
    {
        private Thread _taskThread;
        private IDataSource _dataSource;
        /// <summary>
        /// Holds every range's registers back to back, two bytes each. It stays null until Run
        /// passes its checks, so GetDataLength and GetData treat it as empty before then.
        /// </summary>
        private byte[] _dataBytes;
        private ExportMapTaskDefinition _taskDefinition;
        List<RegisterInfoToRead> _registerRangeList;
        /// <summary>
        /// Set by Start; IsClientAlive measures its one-minute window from this moment.
        /// </summary>
        DateTime _StatusRequestDateTime;
        public VAHistoryLogsTask(string taskName, IDataSource dataSource)
            : base(taskName)
        {
            this._dataSource = dataSource; 
        }

        public override bool Start()
        {
            base.Start();
            this._Status = SOLRELIOTaskStatus.Active;
            // Run does the reading on its own thread, so Start returns true at once without
            // waiting for any register to be read.
            this._taskThread = new Thread(Run);
            this._taskThread.Start();
            this._StatusRequestDateTime = DateTime.Now;

            return true;
        }

        private void Run()
        {
            try
            {
                // Each setup failure below ends in Cancelled rather than Failed, so a missing or
                // empty configuration can be told apart from a failed read.
                if (_dataSource == null)
                {
                    this._Status = SOLRELIOTaskStatus.Cancelled;
                    return;
                }

                VARTSACPDataSource source = this._dataSource as VARTSACPDataSource;
                if (source == null || source.RTSACPConfiguration == null)
                {
                    this._Status = SOLRELIOTaskStatus.Cancelled;
                    return;
                }

                // A definition of another type makes the as-cast yield null, which cancels the
                // task.
                _taskDefinition = source.RTSACPConfiguration.GetTaskDefinition(this.Name) as ExportMapTaskDefinition;
                if (_taskDefinition == null || _taskDefinition.Children.Count == 0)
                {
                    this._Status = SOLRELIOTaskStatus.Cancelled;
                    return;
                }

                _registerRangeList = GetRegisterRangeList(_taskDefinition);
                if (_registerRangeList.Count == 0)
                {
                    this._Status = SOLRELIOTaskStatus.Cancelled;
                    return;
                }

                this._Status = SOLRELIOTaskStatus.Active;

                // Example: ranges 100..149 and 200..209 give 50 + 10 = 60 registers and a 120-byte
                // buffer.
                int totalregcount = _registerRangeList.Sum(Item => Item.TotalRegisterCount);
                this.TotalRegisterCount = totalregcount;

                _dataBytes = new byte[totalregcount * 2];
                this.ExportedRegisterCount = 0;

                foreach (RegisterInfoToRead item in _registerRangeList)
                {
                    // When the configured per-transaction count covers the whole range, 32 is used
                    // instead. For example, a 10-register range with 16 per transaction starts at
                    // 32, is clipped to 10 below, and is read in one request.
                    int regPerTransaction = item.RegisterPerTransaction >= (item.EndAddress - item.StartAddress + 1) ? 32 : item.RegisterPerTransaction;
                    int startAddress = item.StartAddress;
                    int endAddress = item.EndAddress;
                    int offSet = 0;
                    while (offSet < item.TotalRegisterCount)
                    {
                        RTSACPFrame resFrame = null;
                        // Clips the last chunk to what remains: range 100..149 with 20 per
                        // transaction reads at 100 (20), 120 (20), then at 140, where 160 > 149
                        // gives 149 - 140 + 1 = 10.
                        if ((startAddress + regPerTransaction) > endAddress)
                        {
                            regPerTransaction = endAddress - startAddress + 1;
                        }

                        if (ReadRegisterInChunk(source, startAddress, regPerTransaction, out resFrame))
                        {
                            // Each register is two bytes, so the count of registers read so far
                            // (all ranges) is doubled to give the byte position in the shared
                            // buffer; the ranges lie one after another.
                            Array.Copy(resFrame.Data, 0, _dataBytes, (this.ExportedRegisterCount * 2), resFrame.Data.Length);
                            offSet = offSet + regPerTransaction;
                            this.ExportedRegisterCount = this.ExportedRegisterCount + regPerTransaction;
                            // After the last chunk this shrinks the count instead of advancing,
                            // but offSet has then reached TotalRegisterCount, so the loop ends.
                            // Otherwise the next chunk starts right after this one.
                            if (startAddress + regPerTransaction > endAddress)
                            {
                                regPerTransaction = endAddress - startAddress;
                            }
                            else
                            {
                                startAddress = startAddress + regPerTransaction;
                            }
                        }
                        else
                        {
                            // break leaves only this range's loop; the foreach goes on to the next
                            // range, and Failed stays because nothing later sets it back.
                            this._Status = SOLRELIOTaskStatus.Failed;
                            break;
                        }
                    }
                }

                // Cancelling, set by Stop or by an expired IsClientAlive window, still ends as
                // Done because the loop ran to its end; Failed is left as it is.
                if(this._Status == SOLRELIOTaskStatus.Active || this._Status == SOLRELIOTaskStatus.Cancelling)
                {
                    this._Status = SOLRELIOTaskStatus.Done;
                }
            }
            catch (Exception ex)
            {
                this._Status = SOLRELIOTaskStatus.Failed;
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Makes one entry per child in the same order, so the buffer layout follows the configured
        /// order. TotalRegisterCount counts both ends, so 100..149 is 50. A child that is not a
        /// ModbusRegisterRangeDefinition throws an InvalidCastException, which Run catches and
        /// turns into Failed.
        /// </summary>
        private List<RegisterInfoToRead> GetRegisterRangeList(ExportMapTaskDefinition taskDefinition)
        {
            List<RegisterInfoToRead> list = new List<RegisterInfoToRead>();
            foreach (ModbusRegisterRangeDefinition item in taskDefinition.Children)
            {
                list.Add(new RegisterInfoToRead()
                {
                    RangeName = item.Name,
                    StartAddress = item.StartAddress,
                    EndAddress = item.EndAddress,
                    RegisterPerTransaction = item.RegistersPerTransaction,
                    TotalRegisterCount = item.EndAddress - item.StartAddress + 1,
                    RegisterType = item.RegisterType
                });
            }

            return list;
        }

        private bool ReadRegisterInChunk(VARTSACPDataSource rtsACPDataSource, int startAddress, int registerChunksToRead, out RTSACPFrame resFrame)
        {
            try
            {
                // Past the one-minute window this only marks the task Cancelling; the read below
                // still runs.
                if(!IsClientAlive())
                {
                    this.Stop();
                }

                DiagnosticInfo diagnosticInfo = null;
                RTSACPFrame requestFrame = BuildFrame(startAddress, registerChunksToRead);

                // Only a good status code counts as success; Run then copies resFrame.Data into
                // the buffer at the running byte position.
                if (StatusCode.IsGood(rtsACPDataSource.Read(new OperationContext(), requestFrame, true, out resFrame, out diagnosticInfo)))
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
                // Any exception is logged with the start address and count, and the chunk is
                // reported as a failed read with a null frame.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception raised while reading registers from start address." + startAddress.ToString() + " Number of registers to read-" + registerChunksToRead.ToString(), ex);
                resFrame = null;
                return false;
            }
        }


        RTSACPFrame BuildFrame(int StartRegNumber, int NoOfRegisters)
        {

            RTSACPFrame rtsACPFrame = new RTSACPFrame();
            // The request carries function code 0x01, the register count and encryption on, with
            // the start address and count packed into Data.
            rtsACPFrame.Function = 0x01;
            rtsACPFrame.Quantity = (short)NoOfRegisters;
            rtsACPFrame.IsEncryptionOn = true;
            rtsACPFrame.Data = new byte[4];
            // Start address and quantity are written high byte first: start 300 (0x012C) gives
            // 0x01, 0x2C, and quantity 20 gives 0x00, 0x14.
            rtsACPFrame.Data[0] = (byte)(StartRegNumber >> 8);
            rtsACPFrame.Data[1] = (byte)(StartRegNumber & 0xFF);
            rtsACPFrame.Data[2] = (byte)(rtsACPFrame.Quantity >> 8);
            rtsACPFrame.Data[3] = (byte)(rtsACPFrame.Quantity & 0xFF);

            return rtsACPFrame;
        }

        private bool IsClientAlive()
        {
            // Returns true for one minute after Start sets _StatusRequestDateTime; after that,
            // every chunk read calls Stop.
            if(DateTime.Now - _StatusRequestDateTime > new TimeSpan(0,1,0))
            {
                return false;
            }
            return true;
        }

        public override SOLRELIOTaskStatus GetTaskStatus()
        {
            return _Status;
        }

        public override Int32 GetDataLength()
        {
            // Reports the full buffer size as soon as Run allocates it, even while chunks are
            // still being read, and 0 before then.
            try
            {
                if (this._dataBytes == null)
                {
                    return 0;
                }

                if (this._dataBytes.Length == 0)
                {
                    return 0;
                }

                return this._dataBytes.Length;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                return 0;
            }
        }

        public override object GetData(Int32 startingIndex, Int32 length)
        {
            byte[] tempData = null;
            try
            {
                // The caller always gets length bytes, left as zeros when the buffer is missing or
                // the window runs past its end, such as index 100 with length 40 on a 120-byte
                // buffer. A negative length or index throws, and the method returns null.
                tempData = new byte[length];
                if (this._dataBytes == null)
                {
                    return tempData;
                }
                if (this._dataBytes.Length == 0)
                {
                    return tempData;
                }

                lock (this._dataBytes)
                {
                    if ((startingIndex + length) <= this._dataBytes.Length)
                    {
                        Array.Copy(this._dataBytes, startingIndex, tempData, 0, length);
                    }
                }

                return tempData;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Only flags cancellation; the read loop does not check this status, so reading continues.
        /// A failed read's Failed is kept, so that Run does not turn it into Done.
        /// </summary>
        public override bool Stop()
        {
            if (this._Status != SOLRELIOTaskStatus.Failed)
            {
                this._Status = SOLRELIOTaskStatus.Cancelling;
            }
            return true;
        }
    }
}
