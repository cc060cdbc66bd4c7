using System;
using System.Collections.Generic;
using System.Collections;
using PRINENOR.Modbus.Base;

namespace PRINENOR.Modbus
{
    /// <summary>
    /// Represent the map of state that needs during decoding of Modbus Slave frame
    /// </summary>
    public class VAModbusSlaveFrameStateMap : Dictionary<int, List<VAModbusSlaveFrameState>>, IDisposable
    {
        /// <summary>
        /// Returns start pattern for generic RTU frame
        /// </summary>
        public static readonly int GenericRtuStartPattern = 256;

        /// <summary>
        /// Represents singleton object
        /// </summary>
        public static readonly VAModbusSlaveFrameStateMap _StateMap = new VAModbusSlaveFrameStateMap();

        /// <summary>
        /// Gets the state enumerator for function code 
        /// </summary>
        /// <param name="functionCode">Modbus function code</param>
        /// <returns>Enumerator for function code</returns>
        public static IEnumerator<VAModbusSlaveFrameState> GetEnumerator(int functionCode)
        {
            if (_StateMap.ContainsKey(functionCode))
            {
                return (IEnumerator<VAModbusSlaveFrameState>)_StateMap[functionCode].GetEnumerator();
            }
            else if ((functionCode & (int)VAModbusFrame.ModbusException) == (int)VAModbusFrame.ModbusException)
            {
                return (IEnumerator<VAModbusSlaveFrameState>)_StateMap[0xFF].GetEnumerator();
            }
            else
            {
                // Any other code without an entry is rejected, so callers must expect
                // NotImplementedException.
                throw new NotImplementedException("Function code " + Convert.ToInt32(functionCode).ToString() + " not implemeneted");
            }
        }

        /// <summary>
        /// Static field initializers run before this body, so _StateMap already exists when it is
        /// filled here.
        /// </summary>
        static VAModbusSlaveFrameStateMap()
        {
            // Fill mapps for specific function codes
            List<VAModbusSlaveFrameState> receiveMapStates = new List<VAModbusSlaveFrameState>(new VAModbusSlaveFrameState[] { VAModbusSlaveFrameState.BlockNumber, VAModbusSlaveFrameState.Data, VAModbusSlaveFrameState.CheckByte });
            List<VAModbusSlaveFrameState> sendMapStates = new List<VAModbusSlaveFrameState>(new VAModbusSlaveFrameState[] { VAModbusSlaveFrameState.BlockNumber, VAModbusSlaveFrameState.CheckByte });
            List<VAModbusSlaveFrameState> standardMapStates = new List<VAModbusSlaveFrameState>(new VAModbusSlaveFrameState[] { VAModbusSlaveFrameState.Data, VAModbusSlaveFrameState.CheckByte });
            // Same steps as standardMapStates but a separate list, so changing one code's sequence leaves the
            // other untouched.
            List<VAModbusSlaveFrameState> debugWriteStates = new List<VAModbusSlaveFrameState>(new VAModbusSlaveFrameState[] { VAModbusSlaveFrameState.Data, VAModbusSlaveFrameState.CheckByte});
            // Each list fixes the order in which the parsing steps run for that code.
            _StateMap[(int)VAModbusFrame.ReadRango01FunctionCode] = receiveMapStates;
            _StateMap[(int)VAModbusFrame.ReadRango02FunctionCode] = sendMapStates;
            _StateMap[(int)VAModbusFrame.ReadRango04FunctionCode] = standardMapStates;
            _StateMap[(int)VAModbusFrame.ReadHoldingRegInputFunctionCode] = debugWriteStates;
            // An exception reply carries one exception code byte after its function code.
            _StateMap[VAModbusSlaveFunctionCodes.Error] = new List<VAModbusSlaveFrameState>(new VAModbusSlaveFrameState[] { VAModbusSlaveFrameState.Data, VAModbusSlaveFrameState.CheckByte });

            // Fill mapps for generic RTU type. Because there is no function code so pattern is used.
            List<VAModbusSlaveFrameState> slaveId = new List<VAModbusSlaveFrameState>(new VAModbusSlaveFrameState[] { VAModbusSlaveFrameState.MasterAddress, VAModbusSlaveFrameState.FunctionCode });
            // 256 lies outside the one-byte range 0 to 255 of a function code, so this key cannot
            // collide with a real code.
            _StateMap[GenericRtuStartPattern] = slaveId;
        }

        #region IDisposable

        /// <summary>
        /// Disposes VAModbusSlaveFrameStateMap
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Executes disposing process
        /// </summary>
        /// <param name="isDisposable">Identifier that determines if disposing needs to be processed</param>
        protected virtual void Dispose(Boolean isDisposable)
        {
            if (isDisposable)
            {
                // Skipping itself prevents endless recursion when the singleton is disposed; the
                // shared singleton keeps its entries, as every caller looks codes up in it.
                if (_StateMap != null && !ReferenceEquals(_StateMap, this))
                {
                    _StateMap.Dispose();
                    this.Clear();
                }
            }
        }

        #endregion
    }
}
