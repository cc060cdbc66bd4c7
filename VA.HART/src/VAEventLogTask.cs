namespace PRINENOR.Hart
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using SOLRELIO;
    using SOLRELIO.Common;
    using SOLRELIO.HART;
    using SOLRELIO.Network;
    using SOLRELIO.UI;
    using PRINENOR.Core;

    /// <summary>
    /// General purpose EventLog  task
    /// </summary>
    public class VAEventLogTask : DPITask
    {
        #region Protected Methods

        /// <summary>
        /// The _task definitionserial task
        /// </summary>
        private EventLogTaskDefinition _TaskDefinition;

        /// <summary>
        /// The _ data
        /// </summary>
        private MemoryStream _Data;

        /// <summary>
        /// Taken by Run around each change of _Data and by GetData around its swap
        /// </summary>
        private readonly object _DataLock = new object();

        /// <summary>
        /// The data source
        /// </summary>
        private IDataSource _DataSource;

        /// <summary>
        /// Writer for the export file
        /// </summary>
        private StreamWriter _Exportfile;

        /// <summary>
        /// Holds the device task thread
        /// </summary>
        private Thread taskThread;

        #endregion Protected Methods

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VAEventLogTask" /> class.
        /// </summary>
        /// <param name="taskName">Name of the task.</param>
        /// <param name="dataSource">The data source.</param>
        public VAEventLogTask(string taskName, IDataSource dataSource)
            : base(taskName)
        {
            this._DataSource = dataSource;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Starts the device by configuring and running the task
        /// </summary>
        /// <returns>
        /// Returns true always
        /// </returns>
        public override bool Start()
        {
            base.Start();
            this._Data = new MemoryStream();
            this._Status = SOLRELIOTaskStatus.Running;

            // This thread sits in a local, so the taskThread field stays null when started without
            // an export file.
            Thread taskThread = new Thread(Run);
            taskThread.Start();

            return true;
        }

        /// <summary>
        /// Starts the device by configuring and running the task
        /// </summary>
        /// <returns>
        /// Returns true always
        /// </returns>
        public override bool Start(string exportFile)
        {
            base.Start();
            this._Data = new MemoryStream();
            // Opens in append mode, so a new run adds lines after any earlier export in the same
            // file.
            this._Exportfile = new StreamWriter(exportFile, true);
            this._Status = SOLRELIOTaskStatus.Running;

            this.taskThread = new Thread(Run);
            this.taskThread.Start();

            return true;
        }

        /// <summary>
        /// Method used to write the configuration file
        /// </summary>
        /// <param name="data">data to be written in CSV File</param>
        /// <returns>Boolean success/Failure</returns>
        private bool WriteConfigFile(byte[] data)
        {
            bool retValue = false;

            // Reads register pairs; an odd data length makes Array.Copy throw on the last byte.
            for (int index = 0; index <= data.Length - 1; index += 2)
            {
                byte[] regValue = new byte[2];
                Array.Copy(data, index, regValue, 0, 2);

                if ((regValue != null) && (CheckForValidData(regValue) == true))
                {
                    ////reverse for converting to Little Endian form.
                    regValue = ReverseByteArray(regValue);

                    // The two bytes become the low half of a 4-byte buffer, so the value is an
                    // unsigned 16-bit number from 0 to 65535.
                    byte[] total = new byte[4];
                    Array.Copy(regValue, 0, total, 0, 2);
                    var registerValue = BitConverter.ToInt32(total, 0);
                    // Each line is "register,value" with five-digit zero padding; register 12
                    // holding 300 gives "00012,00300".
                    this._Exportfile.WriteLine(this.ExportedRegisterCount.ToString("00000") + "," + registerValue.ToString("00000"));
                    this.ExportedRegisterCount++;
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "_RegNumber in WriteConfigFile : " + this.ExportedRegisterCount.ToString());

                    // Stops when the register counter passes EndAddress, so the lines run from
                    // StartAddress to EndAddress inclusive.
                    if (this.ExportedRegisterCount > this._TaskDefinition.EndAddress)
                    {
                        retValue = true;
                        break;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method used to Reverse the Byte Array.
        /// </summary>
        /// <param name="data">byte array to be reversed</param>
        /// <returns>Reversed byte array</returns>
        private byte[] ReverseByteArray(byte[] data)
        {
            byte[] reversedData = new byte[data.Length];
            int index = 0;

            // Swaps each byte pair; input bytes 0x12,0x34 come out as 0x34,0x12, which
            // BitConverter on little-endian reads as 0x1234.
            for (int i = 2; i <= data.Length; i += 2)
            {
                byte[] temp = new byte[2];
                Array.Copy(data, i - 2, temp, 0, 2);
                Array.Reverse(temp);
                reversedData[index] = temp[0];
                index++;
                reversedData[index] = temp[1];
                index++;
            }

            return reversedData;
        }

        /// <summary>
        /// Method used to Check the validity of the Data.
        /// </summary>
        /// <param name="data">Data for whose validity is to be checked.</param>
        /// <returns>True if the data is valid, false if the data is not valid</returns>
        private bool CheckForValidData(byte[] data)
        {
            int count = 0;
            List<byte> regValue = data.ToList();
            if (regValue != null && regValue.Count > 0)
            {
                regValue.ForEach(D =>
                                  {
                                      if (D == 0x00FF)
                                      {
                                          count++;
                                      }
                                  });
            }

            // Only a run of 8 bytes all 0xFF counts as invalid; a 2-byte register can hold at most
            // two, so every register passes.
            return count != 8;
        }

        /// <summary>
        /// Thread entry function
        /// </summary>
        private void Run()
        {
            try
            {
                if (this._DataSource == null)
                {
                    this._Status = SOLRELIOTaskStatus.Failed;
                    return;
                }

                VAHartDataSource device = this._DataSource as VAHartDataSource;
                if ((device == null) || (string.IsNullOrEmpty(this.Name)) || (device.HartConfiguration == null))
                {
                    this._Status = SOLRELIOTaskStatus.Failed;
                    return;
                }

                this._TaskDefinition = device.HartConfiguration.GetTaskDefinition(this.Name) as EventLogTaskDefinition;

                if (this._TaskDefinition == null)
                {
                    this._Status = SOLRELIOTaskStatus.Failed;
                    return;
                }

                // This count excludes the end register; with start 100 and end 110 it is 10, and
                // the block length becomes 10.
                this.TotalRegisterCount = this._TaskDefinition.EndAddress - this._TaskDefinition.StartAddress;
                // Reads at most 32 registers per request; a smaller range uses one request
                // covering it.
                int length = this.TotalRegisterCount >= 32 ? 32 : this.TotalRegisterCount;
                // Starts one block ahead; startRegister marks the end of the block now being read
                // from lastRegReadSuccess.
                int startRegister = this._TaskDefinition.StartAddress + length;
                int lastRegReadSuccess;
                byte[] failedRegReadData;
                this.ExportedRegisterCount = this._TaskDefinition.StartAddress;
                lastRegReadSuccess = this.ExportedRegisterCount;
                // Filler for a failed block, zero bytes sized to one block.
                failedRegReadData = new byte[length * 2];

                while (lastRegReadSuccess < this._TaskDefinition.EndAddress && this._Status == SOLRELIOTaskStatus.Running)
                {
                    ModbusOverHartFrame msg = null;
                    DiagnosticInfo diagnosticInfo = null;
                    // The first read uses slave address 254, while the per-register retry below
                    // uses device.Address.
                    ModbusOverHartFrame frame = this.BuildFrame(254, lastRegReadSuccess, (startRegister - lastRegReadSuccess) * 2);
                    StatusCode result = device.Read(new OperationContext(), frame, out msg, out diagnosticInfo);

                    if (StatusCode.IsGood(result) && msg != null && msg.Data != null)
                    {
                        if (this._Exportfile != null)
                        {
                            lastRegReadSuccess = startRegister;
                            this.WriteConfigFile(msg.Data);
                            startRegister = this.GetAddress(startRegister + length);
                        }
                        else
                        {
                            lastRegReadSuccess = startRegister;
                            // Capacity grows exactly to the new length before each write, so the
                            // buffer never keeps spare space.
                            lock (this._DataLock)
                            {
                                this._Data.Capacity = (int)this._Data.Length + msg.Data.Length;
                                this._Data.Write(msg.Data, 0, msg.Data.Length);
                            }
                            startRegister = this.GetAddress(startRegister + length);
                        }
                    }
                    else
                    {
                        // An illegal address in a block while exporting is retried register by
                        // register so readable registers still get their values.
                        if (this._Exportfile != null && result.Code == SOLRELIO.Common.StatusCode.IllegalDataAddress.Code)
                        {
                            for (; lastRegReadSuccess <= startRegister; lastRegReadSuccess++)
                            {
                                ////last success read register as start address
                                length = 1;
                                ModbusOverHartFrame registerFrame = this.BuildFrame(device.Address, lastRegReadSuccess, length * 2);
                                StatusCode registerResult = device.Read(new OperationContext(), registerFrame, out msg, out diagnosticInfo);

                                if (StatusCode.IsGood(registerResult) && msg != null && msg.Data != null)
                                {
                                    if (this._Exportfile != null)
                                    {
                                        this.WriteConfigFile(msg.Data);
                                    }
                                }
                                else
                                {
                                    // A register that still fails is written as value 00000 so the
                                    // register numbering stays unbroken.
                                    this._Exportfile.WriteLine(this.ExportedRegisterCount.ToString("00000") + "," + "00000");
                                    this.ExportedRegisterCount++;
                                }
                            }

                            ////over once exported the empty register faced by due poll err.
                            length = 32;
                            startRegister = lastRegReadSuccess;
                            startRegister = this.GetAddress(startRegister + length);
                        }
                        else
                        {
                            // A lost connection ends the task as NotConnected instead of filling
                            // the buffer with empty data.
                            if (this._DataSource.GetCommunicationStatus() == CommunicationStatus.Failure)
                            {
                                this._Status = SOLRELIOTaskStatus.NotConnected;
                                break;
                            }

                            lock (this._DataLock)
                            {
                                this._Data.Capacity = (int)this._Data.Length + ((startRegister - lastRegReadSuccess) * 2);
                                if (result.Code == StatusCode.IllegalDataAddress.Code)
                                {
                                    // An illegal address, like any other failure, adds zeros for each
                                    // register of the block, so later registers keep their offsets.
                                    this._Data.Write(failedRegReadData, 0, (startRegister - lastRegReadSuccess) * 2);
                                }
                                else
                                {
                                    this._Data.Write(failedRegReadData, 0, (startRegister - lastRegReadSuccess) * 2);
                                }
                            }
                            if (this._Exportfile != null)
                            {
                                // Export writes the block's registers as value 00000, as the
                                // per-register retry does, so the register numbering stays unbroken.
                                this.WriteConfigFile(new byte[(startRegister - lastRegReadSuccess) * 2]);
                            }
                            lastRegReadSuccess = startRegister;

                            startRegister = this.GetAddress(startRegister + length);
                        }
                    }

                    // A short pause between requests; it also lets a Stopping status set by Stop
                    // be seen at the next loop check.
                    Thread.Sleep(2);
                }
            }
            catch (Exception ex)
            {
                this._Status = SOLRELIOTaskStatus.Failed;
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            finally
            {
                if (this._Exportfile != null)
                {
                    // The line "99999,99999" always ends the export, after failures and exceptions
                    // too, and the file is closed here.
                    this._Exportfile.WriteLine("99999,99999");
                    this._Exportfile.Flush();
                    this._Exportfile.Close();
                    this._Exportfile.Dispose();
                    this._Exportfile = null;
                }

                // Failed (also set when the run throws) and NotConnected stay as they are; only a
                // normal run or a stopped run becomes Completed.
                if (this._Status == SOLRELIOTaskStatus.Running || this._Status == SOLRELIOTaskStatus.Stopping)
                {
                    this._Status = SOLRELIOTaskStatus.Completed;
                }
            }
        }

        /// <summary>
        /// This method is used to get the address
        /// </summary>
        /// <param name="address">Address to be validated</param>
        /// <returns>Validated address</returns>
        private int GetAddress(int address)
        {
            int tempAddress = 0;

            try
            {
                // Addresses within range pass through; anything past the end is clamped to
                // EndAddress, so the last block ends there.
                if (address <= this._TaskDefinition.EndAddress)
                {
                    tempAddress = address;
                }
                else
                {
                    // Steps down one at a time with a 1 ms pause, so the wait grows with how far
                    // the address overshot the end.
                    while (address != this._TaskDefinition.EndAddress)
                    {
                        address--;
                        Thread.Sleep(1);
                    }

                    tempAddress = address;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }

            return tempAddress;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Stop method
        /// </summary>
        /// <returns>
        /// Returns true always
        /// </returns>
        public override bool Stop()
        {
            // Only sets a flag; the reading thread sees it at its next loop check and then becomes
            // Completed, so Stop can return first.
            this._Status = SOLRELIOTaskStatus.Stopping;
            Thread.Sleep(10);
            return true;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Builds a Modbus over HART frame that reads holding registers.
        /// </summary>
        /// <param name="address">The slave address.</param>
        /// <param name="register">The first register to read.</param>
        /// <param name="noOfBytes">The number of bytes to read.</param>
        /// <returns>
        /// The read frame.
        /// </returns>
        private ModbusOverHartFrame BuildFrame(int address, int register, int noOfBytes)
        {
            ModbusOverHartFrame frame = new ModbusOverHartFrame
            {
                SlaveAddress = (byte)(address),
                FunctionCode = new byte(),
                Address = new short(),
                Quantity = new short()
            };

            // Function code 3 reads holding registers.
            frame.FunctionCode = ModbusFunctionCode.ReadHoldingRegisters;
            // Keeps only the low 16 bits of the register number, so register 65536 is sent as 0.
            frame.Address = (short)(register & 0xFFFF);
            //// Quantity = number of registers * 16 bits.

            frame.Quantity = (short)(frame.Quantity + (short)((noOfBytes + 1) / 2));

            return frame;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Returns the Data.
        /// </summary>
        /// <returns>
        /// The polled data
        /// </returns>
        public override object GetData()
        {
            object retVal = null;
            if (this._Data != null && this._Data.Length > 0)
            {
                // The stream is swapped under the lock that the reading thread takes for each
                // write, so no block goes to a stream already handed over.
                lock (this._DataLock)
                {
                    // GetBuffer returns the whole internal array, which matches the data length
                    // only because capacity is kept equal to it while reading.
                    var rVal = this._Data.GetBuffer();
                    this._Data = new MemoryStream();
                    this._Data.Position = 0;
                    this._Data.SetLength(0);
                    retVal = rVal;
                }
            }
            else
            {
                return null;
            }

            return retVal;
        }

        /// <summary>
        /// Provides access to the task status.
        /// </summary>
        /// <returns>
        /// The task status
        /// </returns>
        public override SOLRELIOTaskStatus GetTaskStatus()
        {
            return this._Status;
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Dispose the specified disposable.
        /// </summary>
        /// <param name="isDisposable">if set to <c>true</c> [is disposable].</param>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (this._TaskDefinition != null)
                {
                    this._TaskDefinition.Dispose();
                    this._TaskDefinition = null;
                }

                if (this._Data != null)
                {
                    this._Data.Dispose();
                    this._Data = null;
                }

                this._DataSource = null;

                // Sets Stopping so a running reader thread leaves its loop; it may still touch
                // _Data, which has just been set to null.
                this._Status = SOLRELIOTaskStatus.Stopping;
            }

            base.Dispose(isDisposable);
        }

	#endregion Protected Methods
    }
}
