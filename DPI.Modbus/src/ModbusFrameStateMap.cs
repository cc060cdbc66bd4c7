using System;
using System.Collections.Generic;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Represents the map of states a channel walks through while decoding a Modbus reply: a start
    /// pattern first, then the pattern of the received function code.
    /// </summary>
    public class ModbusFrameStateMap : Dictionary<int, List<ModbusFrameState>>, IDisposable
    {
        /// <summary>
        /// Start pattern of an RTU reply: slave address and function code.
        /// </summary>
        public static readonly int GenericRtuStartPattern = 256;

        /// <summary>
        /// Start pattern of a Modbus TCP reply: the MBAP header, then slave address and function code.
        /// </summary>
        public static readonly int GenericTcpPattern = 257;

        /// <summary>
        /// Start pattern of an ASCII reply: ':' delimiter, slave address and function code.
        /// </summary>
        public static readonly int GenericAsciiStartPattern = 258;

        /// <summary>
        /// End pattern of an ASCII reply: CR LF.
        /// </summary>
        public static readonly int GenericAsciiEndPattern = 259;

        /// <summary>
        /// Key of the exception reply pattern (function code with bit 0x80 set).
        /// </summary>
        private const int ExceptionPattern = 0x80;

        /// <summary>
        /// Represents singleton object
        /// </summary>
        public static readonly ModbusFrameStateMap _StateMap = new ModbusFrameStateMap();

        /// <summary>
        /// Gets the state enumerator for a function code or a pattern key.
        /// </summary>
        /// <param name="functionCode">Modbus function code or pattern key</param>
        /// <returns>Enumerator over the states</returns>
        public static IEnumerator<ModbusFrameState> GetEnumerator(int functionCode)
        {
            if (_StateMap.ContainsKey(functionCode))
            {
                // Several codes share one list instance, so callers must only enumerate it; each
                // call returns a fresh enumerator.
                return _StateMap[functionCode].GetEnumerator();
            }
            else if (functionCode < 256 && (functionCode & ExceptionPattern) == ExceptionPattern)
            {
                // Reached only by an unmapped one-byte code with bit 0x80 set, such as 0x83 or 255
                // (ModbusFunctionCode.Error).
                return _StateMap[ExceptionPattern].GetEnumerator();
            }
            else
            {
                // Pattern keys 256 to 259 are always present, so this throws for unmapped plain
                // codes such as 7, 8, 23 or 100, and for keys above 259.
                throw new NotImplementedException("Function code " + Convert.ToInt32(functionCode).ToString() + " not implemeneted");
            }
        }

        /// <summary>
        /// Static field initializers run before this body, so _StateMap already exists when it is
        /// filled.
        /// </summary>
        static ModbusFrameStateMap()
        {
            // Read coils, discrete inputs, holding and input registers: byte count, data, check.
            var read = new List<ModbusFrameState>(new[] { ModbusFrameState.ByteCount, ModbusFrameState.Data, ModbusFrameState.CheckByte });
            // One list backs all four keys; changing it changes the states of every read code.
            _StateMap[ModbusFunctionCode.ReadCoils] = read;
            _StateMap[ModbusFunctionCode.ReadDiscreteInputs] = read;
            _StateMap[ModbusFunctionCode.ReadHoldingRegisters] = read;
            _StateMap[ModbusFunctionCode.ReadInputRegisters] = read;

            // Write single coil or register: the echo of address and value.
            var writeSingle = new List<ModbusFrameState>(new[] { ModbusFrameState.Address, ModbusFrameState.Data, ModbusFrameState.CheckByte });
            _StateMap[ModbusFunctionCode.WriteSingleCoil] = writeSingle;
            _StateMap[ModbusFunctionCode.WriteSingleRegister] = writeSingle;

            // Write multiple coils or registers: the echo of address and quantity.
            var writeMultiple = new List<ModbusFrameState>(new[] { ModbusFrameState.Address, ModbusFrameState.RegisterCount, ModbusFrameState.CheckByte });
            _StateMap[ModbusFunctionCode.WriteMultipleCoils] = writeMultiple;
            _StateMap[ModbusFunctionCode.WriteMultipleRegisters] = writeMultiple;

            // Read file record: response length, sub-request length, data, check.
            _StateMap[ModbusFunctionCode.ReadLANTAVOFileRecord] = new List<ModbusFrameState>(new[] { ModbusFrameState.MessageResponseLength, ModbusFrameState.SubRequestLength, ModbusFrameState.Data, ModbusFrameState.CheckByte });

            // Exception reply: the exception code, then check.
            _StateMap[ExceptionPattern] = new List<ModbusFrameState>(new[] { ModbusFrameState.Exception, ModbusFrameState.Data, ModbusFrameState.CheckByte });

            // Start and end patterns use keys above the one-byte function code range.
            _StateMap[GenericRtuStartPattern] = new List<ModbusFrameState>(new[] { ModbusFrameState.SlaveAddress, ModbusFrameState.FunctionCode });
            // Identifier, protocol and length precede the unit address, in the order the MBAP
            // header carries them.
            _StateMap[GenericTcpPattern] = new List<ModbusFrameState>(new[] { ModbusFrameState.Identifier, ModbusFrameState.Protocol, ModbusFrameState.MessageLength, ModbusFrameState.SlaveAddress, ModbusFrameState.FunctionCode });
            _StateMap[GenericAsciiStartPattern] = new List<ModbusFrameState>(new[] { ModbusFrameState.Delimiter, ModbusFrameState.SlaveAddress, ModbusFrameState.FunctionCode });
            _StateMap[GenericAsciiEndPattern] = new List<ModbusFrameState>(new[] { ModbusFrameState.CRLF });
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            // The class declares no finalizer; the call only matters to a derived type that adds
            // one.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean isDisposable)
        {
            if (isDisposable)
            {
                // Clearing the shared _StateMap affects every user of it: afterwards GetEnumerator
                // throws KeyNotFoundException for codes with bit 0x80 set and
                // NotImplementedException for all others.
                this.Clear();
            }
        }

        #endregion
    }
}
