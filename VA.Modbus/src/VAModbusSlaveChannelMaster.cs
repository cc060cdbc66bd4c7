using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Collections;

using System.Reflection;

using SOLRELIO.Modbus;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.DataAccess;

using PRINENOR.Modbus.Slave;

namespace PRINENOR.Modbus
{
    /// <summary>
    /// This class is act as a modbus slave channel.
    /// Implements the slave communications layer as well as protocol handling.
    /// </summary>
    internal class VAModbusSlaveChannelMaster : ModbusSerialRTUChannel
    {

        #region Private Members

        //Coils
        private const short _OpenCmdCoilNo = 1028;
        private const short _CloseCmdCoilNo = 1029;
        private const short _StopCmdCoilNo = 1030;
        private const short _StopModeCoilNo = 1025;
        private const short _RemoteModeCoilNo = 1026;
        private const short _LocalModeCoilNo = 1024;
        private const short _SetupModeCoilNo = 1027;

        private const uint _TimeoutStatusCode = 0x800A0000;

        private bool _OpenCmdCoil = false;
        private bool _CloseCmdCoil = false;
        private bool _StopCmdCoil = false;
        private bool _StopModeCoil = false;
        private bool _RemoteModeCoil = true;
        private bool _LocalModeCoil = false;
        private bool _SetupModeCoil = false;

        private byte _BlockNumber = 0;

        private VAModbusRegisterCollection _RegisterMap = null;
        private VAModbusCoilCollection _CoilsMap = null;

        private object _GetMapLockObject = new object();

        private object _CoilMapLockObject = null;
        private object _RegisterMapLockObject = null;

        private int _HostRetryCount = 0;

        private bool _StopSlave = false;
        private bool _GetMap = true;
        private bool _SendMap = false;
        private bool _SetupModeHighRequired = false;
        private bool _IsValveOrActuatorModeCoilsChanged = false;
        private bool _ClearMap = false;
        private bool _WriteMapToDevice = false;
        #endregion

        #region ctor

        /// <summary>
        /// Creates a new modbus slave object.
        /// </summary>
        /// 
        public VAModbusSlaveChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
            _RegisterMap = new VAModbusRegisterCollection();
            _CoilsMap = new VAModbusCoilCollection();
            _CoilMapLockObject = new object();
            _RegisterMapLockObject = new object();
        }

        public VAModbusSlaveChannelMaster()
        {
            _RegisterMap = new VAModbusRegisterCollection();
            _CoilsMap = new VAModbusCoilCollection();
            _CoilMapLockObject = new object();
            _RegisterMapLockObject = new object();
        }
        #endregion

        #region Private Methods

        private bool GetMap
        {
            get
            {
                lock(_GetMapLockObject)
                {
                    return _GetMap;
                }
            }
            set
            {
                lock(_GetMapLockObject)
                {
                    _GetMap = value;
                }
            }
        }


        /// <summary>
        /// Listen for incoming requests and executes the request.
        /// </summary>
        protected override void Run()
        {
            try
            {

                _IsRunning = true;
                _ThreadStarted = true;

                while(GetMap)
                {
                    Thread.Sleep(50);
                }
                while (!_StopMaster)
                {
                    Thread.Sleep(1);
                    IChannelQuery request = GetNextRequest();

                    if (request != null && IsValidRequest(request))
                    {
                        CurrentRequest = request;
                        ModbusFrame modbusRequest = DecodeRequestQuery(CurrentRequest);

                        ExecuteRequest(modbusRequest);
                    }
                }

                _IsRunning = false;
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }

        private ModbusFrame DecodeRequestQuery(IChannelQuery query)
        {
            ModbusFrame frame = new ModbusFrame();

            byte[] ModbusData = query.Data as byte[];

            frame.SlaveAddress = ModbusData[0];
            frame.FunctionCode = ModbusData[1];
            frame.Address = (short)ModbusHelper.ConvertRtuToInt(ModbusData, 2, 2);
            switch (frame.FunctionCode)
            {
                case SOLRELIO.Modbus.FunctionCodes.ReadCoilStatus:
                case SOLRELIO.Modbus.FunctionCodes.ReadInputStatus:
                case SOLRELIO.Modbus.FunctionCodes.ReadMultipleHoldingRegisters:
                case SOLRELIO.Modbus.FunctionCodes.ReadInputRegisters:
                    {
                        frame.Quantity = (short)ModbusHelper.ConvertRtuToInt(ModbusData, 4, 2);
                        if (frame.Quantity < 0)
                        {
                            frame.IsErrorFrame = true;
                        }
                        frame.CheckSum = ModbusHelper.ConvertRtuToInt(ModbusData, ModbusData.Length - 2, 2);
                    }
                    break;
                case SOLRELIO.Modbus.FunctionCodes.ForceSingleCoil:
                case SOLRELIO.Modbus.FunctionCodes.PresetSingleRegister:
                    {
                        frame.Data = new byte[2];
                        frame.Quantity = 1;

                        Array.Copy(ModbusData, 4, frame.Data, 0, frame.Data.Length);
                        frame.CheckSum = ModbusHelper.ConvertRtuToInt(ModbusData, ModbusData.Length - 2, 2);
                    }
                    break;
                case SOLRELIO.Modbus.FunctionCodes.ForceMultipleCoils:
                    {
                        frame.Quantity = (short)ModbusHelper.ConvertRtuToInt(ModbusData, 4, 2);
                        if (frame.Quantity < 0 || 7 + (frame.Quantity + 7) / 8 > ModbusData.Length)
                        {
                            frame.IsErrorFrame = true;
                            frame.Quantity = 0;
                            frame.Data = new byte[0];
                        }
                        else
                        {
                            frame.Data = new byte[frame.Quantity];
                            for (int i = 0; i < frame.Quantity; i++)
                            {
                                frame.Data[i] = (byte)((ModbusData[7 + i / 8] >> (i % 8)) & 0x01);
                            }
                        }
                        frame.CheckSum = ModbusHelper.ConvertRtuToInt(ModbusData, ModbusData.Length - 2, 2);
                    }
                    break;
                case SOLRELIO.Modbus.FunctionCodes.PresetMuliRegister:
                    {
                        frame.Quantity = (short)ModbusHelper.ConvertRtuToInt(ModbusData, 4, 2);
                        if (frame.Quantity < 0 || 7 + frame.Quantity * 2 > ModbusData.Length)
                        {
                            frame.IsErrorFrame = true;
                            frame.Quantity = 0;
                            frame.Data = new byte[0];
                        }
                        else
                        {
                            frame.Data = new byte[frame.Quantity * 2];

                            Array.Copy(ModbusData, 7, frame.Data, 0, frame.Data.Length);
                        }
                        frame.CheckSum = ModbusHelper.ConvertRtuToInt(ModbusData, ModbusData.Length - 2, 2);
                    }
                    break;
            }

            return frame;
        }

        private void ExecuteRequest(ModbusFrame request)
        {
            try
            {
                ModbusFrame response = new ModbusFrame();
                response.SlaveAddress = request.SlaveAddress;
                response.FunctionCode = request.FunctionCode;
                byte[] responseData = null;
                FrameProcessStatus status = FrameProcessStatus.Error;
                if (!_ClearMap && !request.IsErrorFrame)
                {
                    switch (request.FunctionCode)
                    {
                        case FunctionCodes.ReadCoilStatus:
                        case FunctionCodes.ReadInputStatus:
                            {
                                status = ReadDataFromCoilMap(request.Address, request.Quantity, ref responseData);

                                break;
                            }
                        case FunctionCodes.ReadMultipleHoldingRegisters:
                        case FunctionCodes.ReadInputRegisters:
                            {
                                status = ReadDataFromRegisterMap(request.Address, request.Quantity, ref responseData);
                                break;
                            }
                        case FunctionCodes.ForceSingleCoil:
                        case FunctionCodes.ForceMultipleCoils:
                            {
                                status = FrameProcessStatus.CompleteFrame;
                                WriteDataToCoilMap(request.Address, request.Quantity, request.Data);
                            }
                            break;
                        case FunctionCodes.PresetSingleRegister:
                        case FunctionCodes.PresetMuliRegister:
                            {

                                status = FrameProcessStatus.CompleteFrame;
                                WriteDataToRegisterMap(request.Address, request.Quantity, request.Data);
                            }
                            break;
                    }
                }
                if (status == FrameProcessStatus.Error)
                {
                    request.IsErrorFrame = true;
                    response.Data = null;
                    response.DataCount = 0;
                }
                else
                {
                    response.Data = responseData;
                    response.DataCount = (responseData != null) ? (byte)responseData.Length : (byte)0;
                }


                byte[] responseBytes = GetBinaryResponse(response);

                AsyncQueryResult asyncQueryResult = CurrentRequest.AsyncResult as AsyncQueryResult;
                asyncQueryResult.Response.Data = responseBytes;
                asyncQueryResult.Response.StatusCode = StatusCode.Good;

                //Check for errors.
                if (asyncQueryResult.Response.Data == null ||
                    asyncQueryResult.Response.Data.Length < 5)
                {
                    asyncQueryResult.Response.DiagnosticInfo = new DiagnosticInfo(_TimeoutStatusCode);
                    asyncQueryResult.Response.StatusCode = _TimeoutStatusCode;
                    asyncQueryResult.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform Modbus IO Operation : Number of retries " +
                                                                        asyncQueryResult.RetryCount.ToString();
                }
                asyncQueryResult.IsCompleted = true;
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                AsyncQueryResult failedResult = (CurrentRequest != null) ? CurrentRequest.AsyncResult as AsyncQueryResult : null;
                if (failedResult != null)
                {
                    failedResult.Response.DiagnosticInfo = new DiagnosticInfo(_TimeoutStatusCode);
                    failedResult.Response.StatusCode = _TimeoutStatusCode;
                    failedResult.IsCompleted = true;
                }
            }
        }

        private FrameProcessStatus ReadDataFromCoilMap(short coilNO, int quantity, ref byte[] data)
        {
            FrameProcessStatus status = FrameProcessStatus.CompleteFrame;
            int bytesToexpect = quantity / 8;

            if ((quantity % 8) != 0)
            {
                ++bytesToexpect;
            }
            data = new byte[bytesToexpect];
            BitArray bits = new BitArray(quantity);
            int k = 0;
            while (quantity > 0)
            {
                Thread.Sleep(1);
                VAModbusCoil coil = GetCoil(coilNO);
                if (coil == null)
                {
                    status = FrameProcessStatus.Error;
                    break;
                }
                bits[k] = coil.Value.GetValueOrDefault();

                ++k;
                ++coilNO;

                --quantity;
            }

            bits.CopyTo(data, 0);

            return status;
        }

        private void WriteDataToCoilMap(short coilNO, int quantity, byte[] data)
        {
            int i = 0;
            while (quantity > 0)
            {
                Thread.Sleep(1);
                VAModbusCoil coil = GetCoil(coilNO);
                if (coil == null)
                {
                    SOLRELIO.Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("VAModbusSlaveChannelMaster::WriteDataToCoilMap::Coil {0} does not exist in the Coil's Map", coilNO));
                }
                else
                {
                    if (coil.CoilNO == _SetupModeCoilNo || coil.CoilNO == _StopModeCoilNo || coil.CoilNO == _LocalModeCoilNo || coil.CoilNO == _RemoteModeCoilNo)
                    {
                        UpdateActuatorModeCoils(coilNO);
                    }
                    if (coil.CoilNO == _CloseCmdCoilNo || coil.CoilNO == _StopCmdCoilNo || coil.CoilNO == _OpenCmdCoilNo)
                    {
                        UpdateValveCoils(coilNO);
                    }
                    if (coil.RegisterNo != 1000)
                    {// WEIRD WRITING to actuator buffer 1000.
                        coil.Value = Convert.ToBoolean(data[i]);
                        SetRegisterBitValue(coil.RegisterNo, coil.Position, coil.Value);
                    }
                }

                ++i;
                ++coilNO;
                --quantity;
            }
        }

        private void ResetValveCoils()
        {
            _CloseCmdCoil = false;
            _OpenCmdCoil = false;
            _StopCmdCoil = false;
        }
        private void ResetActuatorModeCoils()
        {
            _LocalModeCoil = false;
            _StopModeCoil = false;
            _SetupModeCoil = false;
            _RemoteModeCoil = false;
        }

        private void UpdateActuatorModeCoils(short coilNo)
        {
            ResetActuatorModeCoils();
            _IsValveOrActuatorModeCoilsChanged = true;
            switch (coilNo)
            {
                case _LocalModeCoilNo:
                    {
                        _LocalModeCoil = true;
                    }
                    break;
                case _RemoteModeCoilNo:
                    {
                        _RemoteModeCoil = true;
                    }
                    break;
                case _StopModeCoilNo:
                    {
                        _StopModeCoil = true;
                    }
                    break;
                case _SetupModeCoilNo:
                    {
                        _SetupModeCoil = true;
                    }
                    break;

            }
            SetRegisterBitValue(2000, 8, _LocalModeCoil);
            SetRegisterBitValue(2000, 9, _StopModeCoil);
            SetRegisterBitValue(2000, 10, _RemoteModeCoil);
            SetRegisterBitValue(2000, 11, _SetupModeCoil);

        }

        private void UpdateValveCoils(short coilNo)
        {
            ResetValveCoils();
            _IsValveOrActuatorModeCoilsChanged = true;
            switch (coilNo)
            {
                case _CloseCmdCoilNo:
                    _CloseCmdCoil = true;
                    break;
                case _OpenCmdCoilNo:
                    _OpenCmdCoil = true;
                    break;
                case _StopCmdCoilNo:
                    _StopCmdCoil = true;
                    break;
            }
        }

        private VAModbusRegister GetRegister(short address)
        {
            VAModbusRegister objRegister = null;
            lock(_RegisterMapLockObject)
            {
                objRegister = _RegisterMap.Where(R => R.Address == address).FirstOrDefault();
            }
            return objRegister;
        }

        private VAModbusCoil GetCoil(short coilNo)
        {
            VAModbusCoil coil = null;
            lock (_CoilMapLockObject)
            {
                coil = _CoilsMap.Where(R => R.CoilNO == coilNo).FirstOrDefault();
            }
            return coil;
        }

        private bool GetCoilData(short coilNo)
        {
            VAModbusCoil coil = GetCoil(coilNo);
            if (coil != null)
            {
                return coil.Value.Value;
            }
            return false;
        }
        private FrameProcessStatus ReadDataFromRegisterMap(short address, int quantity, ref byte[] data)
        {
            FrameProcessStatus status = FrameProcessStatus.CompleteFrame;
            data = new byte[quantity * 2];
            int k = 0;
            try
            {
                while (quantity > 0)
                {
                    Thread.Sleep(1);
                    VAModbusRegister objRegister = GetRegister(address);
                    if (objRegister == null || objRegister.Data == null)
                    {
                        status = FrameProcessStatus.Error;
                        break;
                    }
                    else
                    {
                        Array.Copy(objRegister.Data, 0, data, k, objRegister.Data.Length);
                    }
                    k += 2;
                    ++address;
                    --quantity;

                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return status;
        }

        private void WriteDataToRegisterMap(short address, int quantity, byte[] data)
        {
            int i = 0;
            while (quantity > 0)
            {
                Thread.Sleep(1);
                VAModbusRegister objRegister = GetRegister(address);
                if (objRegister == null || objRegister.Data == null)
                {
                    SOLRELIO.Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("VAModbusSlaveChannelMaster::WriteDataToRegisterMap::Register {0} does not exist in the Register's Map", address));
                }
                else
                {
                    Array.Copy(data, i, objRegister.Data, 0, objRegister.Data.Length);
                    objRegister.IsModified = true;
                }
                i += 2;
                ++address;
                --quantity;
            }
        }

        private byte[] GetBinaryResponse(ModbusFrame responseFrame)
        {
            MemoryStream stream = new MemoryStream();

            stream.WriteByte(responseFrame.SlaveAddress);

            stream.WriteByte((byte)((responseFrame.IsErrorFrame) ? 0xFF : responseFrame.FunctionCode));

            if (responseFrame.FunctionCode == FunctionCodes.ReadCoilStatus ||
                responseFrame.FunctionCode == FunctionCodes.ReadInputStatus ||
                responseFrame.FunctionCode == FunctionCodes.ReadMultipleHoldingRegisters ||
                responseFrame.FunctionCode == FunctionCodes.ReadInputRegisters)
            {
                if (responseFrame.DataCount > 0)
                {
                    stream.WriteByte(responseFrame.DataCount);
                }
                if (responseFrame.Data != null)
                {
                    stream.Write(responseFrame.Data, 0, responseFrame.Data.Length);
                }
            }
            else if (
                     responseFrame.FunctionCode == FunctionCodes.ForceSingleCoil ||
                     responseFrame.FunctionCode == FunctionCodes.ForceMultipleCoils ||
                     responseFrame.FunctionCode == FunctionCodes.PresetSingleRegister ||
                     responseFrame.FunctionCode == FunctionCodes.PresetMuliRegister)
            {
                stream.WriteByte((byte)(responseFrame.Address >> 8));
                stream.WriteByte((byte)(responseFrame.Address & 0XFF));

                if (responseFrame.Data != null)
                {
                    stream.Write(responseFrame.Data, 0, responseFrame.Data.Length);
                }
            }
            int checksum = ModbusHelper.ModbusComputeRTUCRC(stream.ToArray(), 0, (int)stream.Length);

            checksum &= 0xFFFF;

            stream.WriteByte((byte)(checksum >> 8));
            stream.WriteByte((byte)(checksum & 0xFF));

            return stream.ToArray();
        }

        #region ModbusCommand methods

        public override void Shutdown()
        {
            _IsRunning = false;
            _StopSlave = true;
            base.Shutdown();
        }

        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            StatusCode status = base.Connect(out diagnosticInfo);
            if (StatusCode.IsGood(status))
            {
                GetMap = true;
                Thread t = new Thread(new ThreadStart(PollSlaveData));
                t.IsBackground = true;
                t.Start();
            }
            else
            {
                SOLRELIO.Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("Connection failed"));
            }
            return status;
        }

        private void PollSlaveData()
        {
            try
            {
                UpdateRegisterData(2000, new byte[] { 0x04, 0x00 });

                Reset();
                VASlaveRequestState state = VASlaveRequestState.None;
                int length = _SerialPort.BytesToRead;
                int bytesRead = 0;
                if (length > 0)
                {
                    bytesRead = _SerialPort.Read(_DataBuffer, _CurrentPosition, length);
                    _CurrentPosition += bytesRead;
                }
                int deadBytesCounter = 0;
                while (!_StopSlave)
                {
                    try
                    {
                        switch (state)
                        {
                            case VASlaveRequestState.None:
                                {
                                    state = VASlaveRequestState.Receive;
                                }
                                break;

                            case VASlaveRequestState.Receive:
                                {
                                    _CurrTrafficData = new IOBuffer();
                                    FrameProcessStatus Status = default(FrameProcessStatus);
                                    do
                                    {

                                        Status = ProcessIncomingData();

                                        if (Status == FrameProcessStatus.IncompleteFrame)
                                        {
                                            if (_SerialPort != null && _SerialPort.IsOpen)
                                            {
                                                length = _SerialPort.BytesToRead;
                                                if ((_CurrentPosition + length) > _DataBuffer.Count())
                                                {
                                                    Reset();
                                                }
                                                if (length > 0)
                                                {
                                                    bytesRead = _SerialPort.Read(_DataBuffer, _CurrentPosition, length);
                                                    _CurrentPosition += bytesRead;
                                                    if (_ClearMap)
                                                    {
                                                        GetMap = true;
                                                        _ClearMap = false;
                                                    }
                                                    deadBytesCounter = 0;
                                                }
                                                else
                                                {
                                                    Thread.Sleep(50);
                                                    deadBytesCounter += 50;
                                                    if (deadBytesCounter > 200 * 6)// Greater than 6 slave scan time
                                                    {
                                                        ClearMap();
                                                        deadBytesCounter = 0;
                                                    }
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                _StopMaster = true;
                                                ClearMap();
                                                return;
                                            }
                                        }
                                    } while (Status != FrameProcessStatus.Error && Status != FrameProcessStatus.CompleteFrame);

                                    if (Status == FrameProcessStatus.CompleteFrame)
                                    {
                                        DecodeReceivedPacket();
                                        state = VASlaveRequestState.Send;
                                    }
                                    SetIOBufferResponse((Status == FrameProcessStatus.CompleteFrame && _SlaveResponseFrame.IsErrorFrame == false));
                                }
                                break;
                            case VASlaveRequestState.Send:
                                {
                                    state = VASlaveRequestState.Completed;
                                    ReplyAsRDM();
                                }
                                break;
                            case VASlaveRequestState.Completed:
                                {
                                    state = VASlaveRequestState.None;
                                    _SlaveFrameState = VAModbusSlaveFrameState.None;
                                }
                                break;


                        }
                    }
                    catch (Exception ex)
                    {
                        SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Failed to process the in comming data ", ex);
                        _SendState = default(ModbusMasterRequestState);
                    }
                }
                _SerialPort.Close();
                System.Threading.Thread.Sleep(500);
                _SerialPort.Dispose();
                _SerialPort = null;
            }
            catch(Exception ex)
            {
               SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);

            }
        }

        private void ClearMap()
        {
            if (_ClearMap)
            {
                return;
            }
            foreach (VAModbusRegister objRegister in _RegisterMap)
            {
                if (objRegister != null && objRegister.Address != 44 && objRegister.Address != 2000)
                {
                    objRegister.Data = null;
                }
            }
            GetMap = true;
            _ClearMap = true;
        }

        private void DecodeReceivedPacket()
        {
            //Repeated command
            if (_SlaveResponseFrame.MasterAddress == 0x03 && _SlaveResponseFrame.FunctionCode == VAModbusSlaveFunctionCodes.ReceiveMapFunctionCode)
            {
                GetMap = true;
            }

            if (_SlaveResponseFrame.MasterAddress != 0x00)
                return;

            if (_SlaveResponseFrame.FunctionCode == VAModbusSlaveFunctionCodes.StandardMapFunctionCode)
            {
                DecodeStandardPacket();
            }
            else if (_SlaveResponseFrame.FunctionCode == VAModbusSlaveFunctionCodes.ReceiveMapFunctionCode)
            {
                DecodeReceivedMapPacket();
            }
            else if (_SlaveResponseFrame.FunctionCode == VAModbusSlaveFunctionCodes.SendMapFunctionCode)
            {
                DecodeSendMapPacket();
            }

        }

        private void DecodeStandardPacket()
        {
            try
            {
                if (_SlaveResponseFrame != null && _SlaveResponseFrame.Data != null)
                {
                    byte[] data = ParseRegisterDataFromBuffer(_SlaveResponseFrame.Data, 0);
                    UpdateRegisterData(1000, data);

                    if (_IsValveOrActuatorModeCoilsChanged && _HostRetryCount > 3)
                    {
                        SetValveOrActuatorCoils();
                    }
                    else if (_IsValveOrActuatorModeCoilsChanged)
                    {
                        _HostRetryCount++;
                    }


                    data = ParseRegisterDataFromBuffer(_SlaveResponseFrame.Data, 2);
                    UpdateRegisterData(1001, data);

                    data = ParseRegisterDataFromBuffer(_SlaveResponseFrame.Data, 4);
                    UpdateRegisterData(1067, data);

                    if ((data != null) && (data.Count() > 1))
                    {
                        short torqueDemand = Convert.ToInt16(data.GetValue(1));
                        short torqueActual = Convert.ToInt16(data.GetValue(0));
                        byte[] torqueDemandData = BitConverter.GetBytes((short)((torqueDemand * 4095) / 100)).Reverse().ToArray();
                        byte[] torqueActualData = BitConverter.GetBytes((short)((torqueActual * 4095) / 100)).Reverse().ToArray();

                        UpdateRegisterData(1109, torqueDemandData);
                        UpdateRegisterData(1111, torqueActualData);
                    }
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }

        private void DecodeReceivedMapPacket()
        {
            try
            {
                if (_SlaveResponseFrame != null && _SlaveResponseFrame.Data != null)
                {
                    SOLRELIO.Log.WriteMessage(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("Decoding the Slave Receive command for Block Number {0}", _SlaveResponseFrame.BlockNumber));

                    short registerNo = (short)(1000 + (_SlaveResponseFrame.BlockNumber * 8));
                    short MaxRegisterNo = (short)(registerNo + 8);
                    int bufferPosition = 0;
                    for (; registerNo < MaxRegisterNo; registerNo++)
                    {
                        Thread.Sleep(1);
                        byte[] data = ParseRegisterDataFromBuffer(_SlaveResponseFrame.Data, bufferPosition);
                        UpdateRegisterData(registerNo, data);

                        bufferPosition += 2;
                    }

                    if (_SlaveResponseFrame.BlockNumber == 0x1F)
                    {
                        if (_BlockNumber == _SlaveResponseFrame.BlockNumber)
                        {// Reset the full Map with new map data
                            UpdateRegisterData(44, new byte[] { 0x80, 0x00 });
                            GetMap = false;
                            SOLRELIO.Log.WriteMessage(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Dummy memory is syncronized  with  the actuator data.");
                        }
                        _BlockNumber = 0x00;
                    }
                    else
                    {
                        ++_BlockNumber;
                    }

                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }

        }

        private void DecodeSendMapPacket()
        {

        }



        private byte[] ParseRegisterDataFromBuffer(byte[] buffer, int position)
        {
            byte[] data = new byte[2];
            Array.Copy(buffer, position, data, 0, data.Count());
            return data.Reverse().ToArray();
        }

        private bool GetRegisterBitValue(short address, int bitPosition)
        {
            VAModbusRegister objRegister = GetRegister(address);
            BitArray bits = new BitArray(objRegister.Data.Reverse().ToArray());
            return bits.Get(bitPosition);

        }

        private void SetRegisterBitValue(short address, int bitPosition, bool? value)
        {
            VAModbusRegister objRegister = GetRegister(address);
            if (objRegister == null || objRegister.Data == null)
            {
                SOLRELIO.Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("VAModbusSlaveChannelMaster::SetRegisterBitValue:: Register {0} does not exist in the register map.", address));
            }
            else
            {
                byte[] reversedData = objRegister.Data.Reverse().ToArray();
                BitArray bits = new BitArray(reversedData);
                bits.Set(bitPosition, value.Value);
                bits.CopyTo(reversedData, 0);
                objRegister.Data = reversedData.Reverse().ToArray();

                if (address != 2000)
                {
                    objRegister.IsModified = true;
                }
            }
        }
        //CallSequence: DecodeStandardPacket
        private void UpdateRegisterData(short address, byte[] data)
        {
            VAModbusRegister register = GetRegister(address);
            if (register == null)
            {
                register = new VAModbusRegister(address, data);
                lock (_RegisterMapLockObject)
                {
                    _RegisterMap.Add(register);
                }
            }
            else
            {
                if (register.IsModified == false)
                {
                    register.Data = data;
                }
            }

            UpdateCoilData(register);
        }

        //CallSequence: UpdateRegisterData->DecodeStandardPacket (And Map)
        private void UpdateCoilData(VAModbusRegister register)
        {
            lock (_CoilMapLockObject)
            {
                List<VAModbusCoil> coillist = _CoilsMap.Where(C => C.RegisterNo == register.Address).ToList();
                if (coillist == null)
                    return;
                foreach (VAModbusCoil coil in coillist)
                {
                    coil.Value = GetRegisterBitValue(register.Address, coil.Position);
                }
            }
        }

        private void ReplyAsRDM()
        {
            if (_SlaveResponseFrame.FunctionCode == VAModbusSlaveFunctionCodes.StandardMapFunctionCode && _SlaveResponseFrame.MasterAddress == 0x00)
            {
                SendStandardMap();
            }
            else if (_SlaveResponseFrame.FunctionCode == VAModbusSlaveFunctionCodes.ReceiveMapFunctionCode && _SlaveResponseFrame.MasterAddress == 0x00)
            {
                SendSlaveReceiveMap();
            }
            else if (_SlaveResponseFrame.FunctionCode == VAModbusSlaveFunctionCodes.SendMapFunctionCode && _SlaveResponseFrame.MasterAddress == 0x00)
            {
                SendSlaveMap();
            }
            else
            {// For Error frame, acknowledge the same frame is reported to Modbus channel
                EnqueueChannelTrafficData();
            }

        }

        private void SetValveOrActuatorCoils()
        {
            ResetActuatorModeCoils();
            ResetValveCoils();
            if (_HostRetryCount >= 3)
            {
                _IsValveOrActuatorModeCoilsChanged = false;
                _HostRetryCount = 0;
            }
            VAModbusCoil port = GetCoil(_LocalModeCoilNo);
            _LocalModeCoil = port.Value.Value;
            port = GetCoil(_StopModeCoilNo);
            _StopModeCoil = port.Value.Value;
            port = GetCoil(_RemoteModeCoilNo);
            _RemoteModeCoil = port.Value.Value;
            port = GetCoil(_SetupModeCoilNo);
            _SetupModeCoil = port.Value.Value;
        }

        private bool IsMapModified()
        {
            bool IsModified = false;
            if(GetMap)// If refresh is withit process, dont check modification. Also default Map will report as modified.
            {
                return IsModified;
            }

            lock (_RegisterMapLockObject)
            {
                IsModified = (_RegisterMap.Where(R => R.IsModified == true).Count() > 0);
            }
            return IsModified;
        }
        #endregion

        /// <summary>
        /// This method is called by applications. Requests that the modified map
        /// is written to the actuator.
        /// </summary>
        public void WriteRDMMapToDevice()
        {
            if(IsMapModified())
            {
                _WriteMapToDevice = true;
            }
        }
        public void GetRDMSlaveMapStatus(ref bool IsMapUpdated)
        {
            IsMapUpdated = IsMapModified();
            if (GetMap)
            {
                IsMapUpdated = true;
            }
        }
        #region Command specific methods
        /// <summary>
        /// Register 2000, 1006
        /// </summary>
        private void SendStandardMap()
        {
            try
            {
                bool isSetup = false;
                bool isStop = false;
                bool isLocal = false;
                bool isRemote = false;

                if (_SetupModeHighRequired)
                {
                    isSetup = true;
                    isStop = false;
                    isLocal = false;
                    isRemote = false;

                }
                else
                {
                    isLocal = GetRegisterBitValue(2000, 8);
                    isStop = GetRegisterBitValue(2000, 9);
                    isRemote = GetRegisterBitValue(2000, 10);
                    isSetup = GetRegisterBitValue(2000, 11);
                }


                byte[] command = null;

                MemoryStream stream = new MemoryStream();

                stream.WriteByte(0x00);
                stream.WriteByte(71);
                BitArray bits = new BitArray(8);
                bits[0] = isLocal;
                bits[1] = isStop;
                bits[2] = isRemote;
                bits[3] = isSetup;
                bits[4] = _OpenCmdCoil;
                bits[5] = _CloseCmdCoil;
                bits[6] = _StopCmdCoil;

                _SendMap = IsMapModified();
                bits[7] = _SendMap;

                //StatusByte 
                byte[] statusByte = new byte[bits.Length / 8];
                bits.CopyTo(statusByte, 0);
                stream.Write(statusByte, 0, statusByte.Length);

                // Map Status Byte
                VAModbusRegister objRegister = GetRegister(1006);
                BitArray mapBits = (objRegister.Data == null) ? new BitArray(16) : new BitArray(objRegister.Data.Reverse().ToArray());
                mapBits[14] = (_SendMap || GetMap == false);  // For reconfiguration, set this bit

                statusByte = new byte[mapBits.Length / 8];
                mapBits.CopyTo(statusByte, 0);

                stream.Write(statusByte, 0, statusByte.Length);

                stream.WriteByte(0x00);

                int checksum = ModbusHelper.ModbusComputeRTUCRC(stream.ToArray(), 0, (int)stream.Length);

                checksum &= 0xFFFF;

                stream.WriteByte((byte)(checksum >> 8));
                stream.WriteByte((byte)(checksum & 0xFF));

                command = stream.ToArray();
                Send(command);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }
        private void Send(byte[] data)
        {
            _SerialPort.Write(data, 0, data.Length);
            Thread.Sleep(10);

            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.RequestData.Data = data;
                _CurrTrafficData.RequestData.TimeStamp = DateTime.Now;
            }
            EnqueueChannelTrafficData();
        }

        protected override void SetIOBufferResponse(bool isValid = true)
        {
            byte[] responseFrameData;

            if (_TransmissionMode == ModbusTransmissionMode.Ascii)
            {
                //Only include the data, CRC and length but not the '\r'
                responseFrameData = ModbusHelper.ConvertAsciiToRtu(_DataBuffer, _FrameStart + 1, _ProcessCursorPosition - _FrameStart - 5);
            }
            else
            {
                //Only include the data, CRC and lernght
                responseFrameData = new byte[_ProcessCursorPosition - _FrameStart];
                Array.Copy(_DataBuffer, _FrameStart, responseFrameData, 0, _ProcessCursorPosition - _FrameStart);
            }
                
            lock (_TrafficeQueueLock)
            {
                _CurrTrafficData.ResponseData.Data = responseFrameData;
                _CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;

                _CurrTrafficData.ResponseData.IsValid = isValid;
            }
        }

        private void SendSlaveReceiveMap()
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                stream.WriteByte(0x00);
                stream.WriteByte(69);
                stream.WriteByte(_SlaveResponseFrame.BlockNumber);
                int checksum = ModbusHelper.ModbusComputeRTUCRC(stream.ToArray(), 0, (int)stream.Length);

                checksum &= 0xFFFF;

                stream.WriteByte((byte)(checksum >> 8));
                stream.WriteByte((byte)(checksum & 0xFF));


                byte[] command = stream.ToArray();
                Send(command);

                SOLRELIO.Log.WriteMessage(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, string.Format("Acknowledging the Slave Receive command for Block Number {0}", _SlaveResponseFrame.BlockNumber));

                if (_SlaveResponseFrame.BlockNumber == 0x1F)
                {
                    _SetupModeHighRequired = false;
                    SOLRELIO.Log.WriteMessage(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Slave Receive command completed.");
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }

        private void SendSlaveMap()
        {

            MemoryStream stream = new MemoryStream();
            stream.WriteByte(0x00);
            stream.WriteByte(70);
            stream.WriteByte(_SlaveResponseFrame.BlockNumber);

            short mapAddress = (short)(1000 + (_SlaveResponseFrame.BlockNumber * 8));
            short MaxMapAddress = (short)(mapAddress + 8);

            int k = 0;
            byte[] map = new byte[(MaxMapAddress - mapAddress) * 2];
            for (; mapAddress < MaxMapAddress;	mapAddress++)
            {
                Thread.Sleep(1);
                VAModbusRegister objRegister = GetRegister(mapAddress);
                if (objRegister != null && objRegister.Data != null)
                {
                    objRegister.IsModified = false;
                    Array.Copy(objRegister.Data.Reverse().ToArray(), 0, map, k, objRegister.Data.Length);
                }
                else
                {
                    return;
                }
                k += 2;

            }
            stream.Write(map, 0, map.Length);
            if (_SlaveResponseFrame.BlockNumber == 0x1F)
            {
                _SetupModeHighRequired = true;
                _SendMap = false;
                _WriteMapToDevice = false;
                GetMap = true;
                SOLRELIO.Log.WriteMessage(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Actuator data is syncronized  with  the dummy Memory.");
            }
            int checksum = ModbusHelper.ModbusComputeRTUCRC(stream.ToArray(), 0, (int)stream.Length);

            checksum &= 0xFFFF;

            stream.WriteByte((byte)(checksum >> 8));
            stream.WriteByte((byte)(checksum & 0xFF));

            byte[] command = stream.ToArray();


            Send(command);

        }
        #endregion
        #endregion

        #region Overrides

        #region Incoming and Outgoing Data/Response Processing Methods

        protected VAModbusSlaveFrameState _SlaveFrameState = VAModbusSlaveFrameState.None;
        protected IEnumerator<VAModbusSlaveFrameState> _SlaveFrameEnum = null;
        protected PRINENOR.Modbus.Slave.VAModbusSlaveFrame _SlaveResponseFrame = null;

        protected override FrameProcessStatus ProcessIncomingData()
        {
            try
            {
                {
                    switch (_SlaveFrameState)
                    {
                        case VAModbusSlaveFrameState.None:
                            {
                                _SlaveFrameEnum = VAModbusSlaveFrameStateMap.GetEnumerator(VAModbusSlaveFrameStateMap.GenericRtuStartPattern);
                                _SlaveFrameEnum.MoveNext();
                                _SlaveFrameState = _SlaveFrameEnum.Current;
                                _SlaveResponseFrame = new VAModbusSlaveFrame();
                                return FrameProcessStatus.UnknownBytesSkipped;
                            }
                        case VAModbusSlaveFrameState.MasterAddress:
                            {
                                if (HasRequiredData(1))
                                {
                                    _FrameStart = _ProcessCursorPosition;
                                    _SlaveResponseFrame.MasterAddress = _DataBuffer[_ProcessCursorPosition];

                                    ++_ProcessCursorPosition;

                                    _SlaveFrameEnum.MoveNext();
                                    _SlaveFrameState = _SlaveFrameEnum.Current;

                                    return FrameProcessStatus.UnknownBytesSkipped;
                                }
                                else
                                {
                                    return FrameProcessStatus.IncompleteFrame;
                                }
                            }
                        case VAModbusSlaveFrameState.FunctionCode:
                            {
                                if (HasRequiredData(1))
                                {
                                    byte fnCode = _DataBuffer[_ProcessCursorPosition];
                                    _SlaveResponseFrame.FunctionCode = fnCode;
                                    ++_ProcessCursorPosition;

                                    if (_SlaveResponseFrame.FunctionCode == VAModbusSlaveFunctionCodes.StandardMapFunctionCode)
                                    {
                                        _SlaveResponseFrame.DataCount = (byte)((_SlaveResponseFrame.MasterAddress == 0x00) ? 6 : 7);
                                    }
                                    else if (_SlaveResponseFrame.FunctionCode == VAModbusSlaveFunctionCodes.ReceiveMapFunctionCode)
                                    {
                                        _SlaveResponseFrame.DataCount = (byte)0x10;

                                    }
                                    else if (_SlaveResponseFrame.FunctionCode == VAModbusSlaveFunctionCodes.DebugWriteFunctionCode || _SlaveResponseFrame.FunctionCode == VAModbusSlaveFunctionCodes.SendMapFunctionCode)
                                    {
                                        _SlaveResponseFrame.DataCount = (byte)1;
                                    }
                                    else
                                    {
                                        fnCode = 0x00;
                                    }

                                    if (fnCode != 0x00)
                                    {
                                        _SlaveFrameEnum = VAModbusSlaveFrameStateMap.GetEnumerator(fnCode);
                                        _SlaveFrameEnum.MoveNext();
                                        _SlaveFrameState = _SlaveFrameEnum.Current;
                                    }
                                    else
                                    {
                                        // Error Frame
                                        _SlaveFrameEnum = VAModbusSlaveFrameStateMap.GetEnumerator(VAModbusSlaveFunctionCodes.Error);
                                        _SlaveFrameState = VAModbusSlaveFrameState.Exception;
                                    }

                                    return FrameProcessStatus.UnknownBytesSkipped;
                                }
                                else
                                {
                                    return FrameProcessStatus.IncompleteFrame;
                                }
                            }
                        case VAModbusSlaveFrameState.Exception:
                            {
                                if (HasRequiredData(1))
                                {
                                    _SlaveResponseFrame.DataCount = 1;

                                    _SlaveResponseFrame.IsErrorFrame = true;

                                    _SlaveFrameEnum.MoveNext();
                                    _SlaveFrameState = _SlaveFrameEnum.Current;

                                    return FrameProcessStatus.UnknownBytesSkipped;
                                }
                                else
                                {
                                    return FrameProcessStatus.IncompleteFrame;
                                }

                            }

                        case VAModbusSlaveFrameState.BlockNumber:
                            {
                                if (HasRequiredData(1))
                                {
                                    _SlaveResponseFrame.BlockNumber = _DataBuffer[_ProcessCursorPosition];

                                    _SlaveFrameEnum.MoveNext();
                                    _SlaveFrameState = _SlaveFrameEnum.Current;
                                    ++_ProcessCursorPosition;

                                    return FrameProcessStatus.UnknownBytesSkipped;
                                }
                                else
                                {
                                    return FrameProcessStatus.IncompleteFrame;
                                }
                            }
                        case VAModbusSlaveFrameState.Data:
                            {
                                if (HasRequiredData(_SlaveResponseFrame.DataCount))
                                {
                                    _SlaveResponseFrame.Data = new byte[_SlaveResponseFrame.DataCount];

                                    Array.Copy(_DataBuffer, _ProcessCursorPosition, _SlaveResponseFrame.Data, 0, _SlaveResponseFrame.DataCount);

                                    _ProcessCursorPosition += _SlaveResponseFrame.DataCount;

                                    _SlaveFrameEnum.MoveNext();
                                    _SlaveFrameState = _SlaveFrameEnum.Current;

                                    return FrameProcessStatus.UnknownBytesSkipped;
                                }
                                else
                                {
                                    return FrameProcessStatus.IncompleteFrame;
                                }
                            }
                        case VAModbusSlaveFrameState.CheckByte:
                            {
                                if (HasRequiredData(2))
                                {
                                    int calculatedChecksum = ModbusHelper.ModbusComputeRTUCRC(_DataBuffer, _FrameStart, (_ProcessCursorPosition - _FrameStart));

                                    _SlaveResponseFrame.CheckSum = ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                                    _ProcessCursorPosition += 2;

                                    if (calculatedChecksum != _SlaveResponseFrame.CheckSum)
                                    {
                                        _SlaveFrameState = VAModbusSlaveFrameState.Error;

                                        return FrameProcessStatus.Error;
                                    }

                                    _SlaveFrameState = VAModbusSlaveFrameState.Ready;

                                    return FrameProcessStatus.CompleteFrame;
                                }
                                else
                                {
                                    return FrameProcessStatus.IncompleteFrame;
                                }
                            }

                    }
                }

                _SlaveFrameState = VAModbusSlaveFrameState.None;
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return FrameProcessStatus.Error;
        }
        #endregion

        #region Disposable Members

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_RegisterMap != null)
                {
                    _RegisterMap.Dispose();
                    _RegisterMap = null;
                }
                if (_CoilsMap != null)
                {
                    _CoilsMap.Dispose();
                    _CoilsMap = null;
                }
                if (_SlaveFrameEnum != null)
                {
                    _SlaveFrameEnum.Dispose();
                    _SlaveFrameEnum = null;
                }
                if (_SlaveResponseFrame != null)
                {
                    _SlaveResponseFrame.Dispose();
                    _SlaveResponseFrame = null;
                }
            }

            base.Dispose(isDisposable);
        }

        #endregion

        #endregion

    }
}
